using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace AppServerClient.Tests
{
    /// <summary>
    /// Runs the stub application server under Mono on a free loopback port, and ends it by its own
    /// handle.
    /// </summary>
    public class StubServer : IDisposable
    {
        Process process;

        public string Port { get; }

        public StubServer()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 makes the system pick a free loopback port. The listener is stopped so that
            // the stub can bind that port.
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Start();
        }

        void Start()
        {
            // tests/bin/CONFIG/net10.0/ beside stubs/AppServer/bin/CONFIG/net48/.
            DirectoryInfo output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));
            // From tests/bin/CONFIG/net10.0, four parents lead to the folder that holds tests and
            // stubs. output.Parent.Name is the CONFIG folder.
            string exe = Path.Combine(output.Parent.Parent.Parent.Parent.FullName, "stubs", "AppServer", "bin", output.Parent.Name, "net48", "AppServer.exe");
            ProcessStartInfo info = new ProcessStartInfo("mono", exe + " " + Port) { RedirectStandardOutput = true };
            process = Process.Start(info);
            // The stub writes one line once it listens. A null means its output ended before that
            // line.
            if (process.StandardOutput.ReadLine() == null)
            {
                throw new InvalidOperationException("The stub server did not start");
            }
        }

        public void Restart()
        {
            Dispose();
            // Starts again on the same port, so clients keep their address.
            Start();
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
