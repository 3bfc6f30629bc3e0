using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace BellaRia.Tests
{
    /// <summary>Starts the network stand-ins of stubs/ for a test and points the program's settings at them.</summary>
    public sealed class StandInProcess : IDisposable
    {
        readonly Process process;

        public int Port { get; private set; }

        StandInProcess(Process p, int port) { process = p; Port = port; }

        public static string Stubs
        {
            get
            {
                var dir = new DirectoryInfo(Path.GetDirectoryName(typeof(StandInProcess).Assembly.Location));
                while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent;
                return Path.Combine(dir.FullName, "stubs");
            }
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Runs python3 with the script (relative to stubs/) and its arguments.</summary>
        public static StandInProcess Start(string script, int port, params string[] args)
        {
            var psi = new ProcessStartInfo("python3", "\"" + Path.Combine(Stubs, script) + "\" " + string.Join(" ", args))
            { UseShellExecute = false, RedirectStandardOutput = true };
            var p = Process.Start(psi);
            p.StandardOutput.ReadLine(); // the stand-in says it listens (or that it runs)
            return new StandInProcess(p, port);
        }

        /// <summary>Starts the OpenSky stand-in with the data file (relative to stubs/) and points OpenSkyUrl at it.</summary>
        public static StandInProcess OpenSky(string data = "opensky/aircraft.csv")
        {
            App.Start(); // its start points the address at a closed port
            int port = FreePort();
            var s = Start("opensky/opensky.py", port, port.ToString(), "\"" + Path.Combine(Stubs, data) + "\"");
            SetAddress("OpenSkyUrl", "http://127.0.0.1:" + port + "/");
            return s;
        }

        /// <summary>Rewrites a service address in the BellaRia.exe.config the program reads.</summary>
        public static void SetAddress(string key, string value)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(typeof(MainDialog).Assembly.Location);
            config.AppSettings.Settings[key].Value = value;
            config.Save();
        }

        public void Dispose()
        {
            try { if (!process.HasExited) process.Kill(); } catch (InvalidOperationException) { }
            process.Dispose();
        }
    }
}
