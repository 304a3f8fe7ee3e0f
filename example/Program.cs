using System;
using AppServerClient;

// The calling program's part: dotnet run --project example -- HOST PORT USER [SQL]
KNmNosld server = new KNmNosld();
server.Set_Appserver(args[0], args[1]);
// Every other call needs a logged-in session, so they run only when ProgramLogin returned 0.
int login = server.ProgramLogin(new object[] { args[2], "" }, out _, out string loginError);
Console.WriteLine("ProgramLogin: " + login + " " + loginError);
if (login == 0)
{
    Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
    if (args.Length > 3)
    {
        int result = server.EjecutarSQL(new object[] { args[3] }, out object rows, out string error);
        Console.WriteLine("EjecutarSQL: " + result + " " + error);
        foreach (object row in (object[])rows)
        {
            Console.WriteLine(row);
        }
    }
}
server.Dispose();
