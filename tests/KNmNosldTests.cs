using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using Xunit;

namespace AppServerClient.Tests
{
    /// <summary>
    /// Each job of KNmNosld as a calling program uses it, against the stub server.
    /// </summary>
    public class KNmNosldTests : IClassFixture<StubServer>
    {
        readonly StubServer stub;

        public KNmNosldTests(StubServer stub)
        {
            this.stub = stub;
        }

        static KNmNosld Connect(string port, bool login = true)
        {
            KNmNosld server = new KNmNosld();
            server.Set_Appserver("localhost", port);
            if (login)
            {
                // Logs in by default, since every call but ProgramLogin faults on a session that
                // has not logged in.
                Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "" }, out _, out _));
            }
            return server;
        }

        static object[] Sql(KNmNosld server, params object[] pDataIN)
        {
            Assert.Equal(0, server.EjecutarSQL(pDataIN, out object rows, out string error));
            return (object[])rows;
        }

        /// <summary>
        /// Makes each insert into table take about a second: a trigger counts a join of 400 rows
        /// three ways.
        /// </summary>
        static void SlowInserts(KNmNosld server, string table)
        {
            Sql(server, "create table " + table + "_filas (x)");
            // Fills the table with 1 to 400, so the trigger's three-way join counts 400 × 400 ×
            // 400 = 64,000,000 rows on each insert.
            Sql(server, "insert into " + table + "_filas with recursive c(x) as (select 1 union all select x + 1 from c limit 400) select x from c");
            Sql(server, "create table " + table + " (id, nombre)");
            Sql(server, "create trigger " + table + "_lento after insert on " + table + " begin select count(*) from " + table + "_filas a, " + table + "_filas b, " + table + "_filas c; end");
        }

        /// <summary>
        /// Gives the client's current channel a timeout of 200 ms. The stub under Mono opens no new
        /// session while it runs a call, so the test waits for the call to end before it goes on.
        /// </summary>
        static KNmNosld ShortTimeout(KNmNosld server)
        {
            ((IContextChannel)typeof(KNmNosld).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server)).OperationTimeout = TimeSpan.FromMilliseconds(200);
            return server;
        }

        [Fact]
        public void ConnectLoginAndGeneric()
        {
            using KNmNosld server = Connect(stub.Port, false);
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "" }, out object dataOut, out _));
            Assert.Equal(new object[] { "ana" }, dataOut);

            Assert.Equal(0, server.Generic(new object[] { "a", 1 }, out object generic));
            Assert.Equal(new object[] { "a", 1 }, generic);
            // The stub's Generic echoes its input, so this shows what the client sends for
            // DBNull.Value: one empty string.
            server.Generic(DBNull.Value, out generic);
            Assert.Equal(new object[] { "" }, generic);
        }

        [Fact]
        public void LoginRules()
        {
            using KNmNosld server = Connect(stub.Port, false);
            Assert.Equal(1, server.ProgramLogin(new object[] { "", "" }, out _, out string error));
            Assert.Equal("The user is empty", error);
            // A fault from the server reaches the caller as a COMException that carries the
            // fault's text.
            COMException fault = Assert.Throws<COMException>(() => server.Generic(DBNull.Value, out _));
            Assert.Equal("This session has not logged in", fault.Message);

            using KNmNosld nobody = Connect("1", false);
            Assert.Equal(1, nobody.ProgramLogin(new object[] { "ana", "" }, out object dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void EjecutarSQL()
        {
            using KNmNosld server = Connect(stub.Port);
            Sql(server, "create table sql_clientes (id, nombre)");
            Sql(server, "insert into sql_clientes values (@p1, @p2)", 1, "Luis");
            Sql(server, "insert into sql_clientes values (@p1, @p2)", 2, "Marta");
            Assert.Equal(new object[] { "1|Luis", "2|Marta" }, Sql(server, "select * from sql_clientes"));

            Assert.Equal(1, server.EjecutarSQL(new object[] { "selec 1" }, out _, out string error));
            Assert.Contains("syntax error", error);

            SlowInserts(server, "sql_lentas");
            Assert.Throws<COMException>(() => ShortTimeout(server).EjecutarSQL(new object[] { "insert into sql_lentas values (1, 'Luis')" }, out _, out _));
            // The server goes on with the insert after the client has given up. This wait lets it
            // end before the next call.
            Thread.Sleep(5000);
            // One row shows the insert was neither undone nor repeated by the call that timed out.
            Assert.Equal(new object[] { "1" }, Sql(server, "select count(*) from sql_lentas"));
        }

        [Fact]
        public void ProviderCalls()
        {
            using KNmNosld server = Connect(stub.Port);
            Sql(server, "create table prov_clientes (id, nombre)");
            object owner = null;
            object delta = new object[] { new object[] { 1, "Luis" }, new object[] { 2, "Marta" } };
            // The stub returns null when every row went in, and the client hands that on as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("prov_clientes", delta, 0, out int errors, ref owner));
            Assert.Equal(0, errors);
            Assert.Contains("prov_clientes", (object[])server.AS_GetProviderNames());
            Assert.Equal(new object[] { "id", "nombre" }, server.AS_GetParams("prov_clientes", ref owner));

            object parameters = DBNull.Value;
            object records = server.AS_GetRecords("prov_clientes", 1, out int recsOut, 0, null, ref parameters, ref owner);
            // Count 1 gives only the first row, and SQLite reads the integer back as a long.
            Assert.Equal(new object[] { new object[] { 1L, "Luis" } }, records);
            Assert.Equal(1, recsOut);
            // The DBNull.Value passed in as parameters comes back as an empty string.
            Assert.Equal("", parameters);

            // A single value that is not an array is bound as @p1.
            parameters = 1;
            server.AS_Execute("prov_clientes", "delete from prov_clientes where id = @p1", ref parameters, ref owner);
            parameters = DBNull.Value;
            records = server.AS_GetRecords("prov_clientes", 0, out recsOut, 0, "", ref parameters, ref owner);
            Assert.Equal(new object[] { new object[] { 2L, "Marta" } }, records);

            Assert.Equal(new object[] { "x" }, server.AS_DataRequest("prov_clientes", new object[] { "x" }));
            Assert.Equal("fila", server.AS_RowRequest("prov_clientes", "fila", 0, ref owner));

            SlowInserts(server, "prov_lentas");
            Assert.Throws<COMException>(() => ShortTimeout(server).AS_ApplyUpdates("prov_lentas", new object[] { new object[] { 1, "Luis" } }, 0, out errors, ref owner));
            Thread.Sleep(5000);
            Assert.Equal(new object[] { "1" }, Sql(server, "select count(*) from prov_lentas"));
        }

        [Fact]
        public void ProgramCalls()
        {
            using KNmNosld server = Connect(stub.Port);
            server.ActualizarSalidas("PRG01");
            server.AsignaEmpresa(new object[] { "PRG01", "EMP1" });
            Assert.Equal(0, server.GenerarRMT(new object[] { "2026", "12" }));
            // All sessions of this stub share llamadas, so this holds only while no other test on
            // the fixture records calls.
            Assert.Equal(new object[] { "ActualizarSalidas|PRG01", "AsignaEmpresa|PRG01|EMP1", "GenerarRMT|2026|12" },
                Sql(server, "select operacion, datos from llamadas"));

            server.BuscarPathProgramaArreglo(new object[] { "PRG01", 3 }, "params", "A", "ana", out object path);
            Assert.Equal(new object[] { "PRG01", "3", "params", "A", "ana" }, path);
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ReconnectAfterLostSession()
        {
            using StubServer own = new StubServer();
            using KNmNosld server = Connect(own.Port);
            // The restart drops the session, and the next call still succeeds.
            own.Restart();
            Assert.Equal(new object[] { "1|x" }, Sql(server, "select 1, 'x'"));

            own.Restart();
            // After the second restart the call faults, and the message ends with the client's
            // inactivity text.
            COMException lost = Assert.Throws<COMException>(() => server.BuscarFechaServidor());
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", lost.Message);
        }

        [Fact]
        public void CallAfterDispose()
        {
            KNmNosld server = Connect(stub.Port);
            server.Dispose();
            // Once the client is disposed, calls throw COMException.
            Assert.Throws<COMException>(() => server.Generic(DBNull.Value, out _));
        }
    }
}
