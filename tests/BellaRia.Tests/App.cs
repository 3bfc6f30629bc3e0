using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BellaRia;
using BellaRia.Database;

namespace BellaRia.Tests
{
    /// <summary>
    /// Starts the program once per test run through its own Main, on a UI thread of its own, and
    /// runs test code on that thread. HOME and the XDG folders point at a scratch folder (see
    /// test.runsettings), which is emptied before the start.
    /// </summary>
    public static class App
    {
        static MainDialog form;
        static bool started;

        public static MainDialog Form { get { return Start(); } }

        static readonly AutoResetEvent nextStart = new AutoResetEvent(false);
        static readonly ManualResetEventSlim ready = new ManualResetEventSlim();
        static Exception failure;

        public static MainDialog Start()
        {
            lock (typeof(App))
            {
                if (form != null && !form.IsDisposed) return form;
                ready.Reset();
                if (started)
                {
                    // a start after Quit (a test of it), as in a new process: the profile and
                    // databases are opened again from the files the program saved. It runs on the
                    // same UI thread, since Mono's WinForms keeps some state with the first one.
                    Definitions.Instance.CloseDatabase();
                    typeof(Definitions).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
                    nextStart.Set();
                }
                else
                {
                    string home = Environment.GetEnvironmentVariable("HOME");
                    if (home != null && home.Contains("bellaria-tests") && Directory.Exists(home)) Directory.Delete(home, true);
                    Directory.CreateDirectory(home);
                    // no test reaches the real OpenSky service: until a test starts its stand-in, the address is a closed port here
                    StandInProcess.SetAddress("OpenSkyUrl", "http://127.0.0.1:9/");
                    started = true;
                    var ui = new Thread(RunProgram);
                    ui.SetApartmentState(ApartmentState.STA);
                    ui.IsBackground = true;
                    ui.Start();
                }
                if (!ready.Wait(60000)) throw new TimeoutException("the main window did not open");
                if (failure != null) throw new Exception("start failed", failure);
                return form;
            }
        }

        static void RunProgram()
        {
            Directory.SetCurrentDirectory(Path.GetDirectoryName(typeof(MainDialog).Assembly.Location));
            while (true)
            {
                try
                {
                    // the simulator stand-in's loaded aircraft and cameras.cfg, as stubs/start.sh sets them
                    Sim.PlaceSimFiles();
                    // An airport in the table keeps the start from asking for a scenery scan.
                    if (Definitions.Instance.rwDB.GetNumberOfAirports() == 0)
                        Definitions.Instance.rwDB.AddAirport(new AirportInformation { icao = "LSZH", latitude = 47.4647, longitude = 8.5492, altitude = 1416, rwlength = 12000, civillian = true });
                    EventHandler idle = null;
                    idle = (s, e) => { Application.Idle -= idle; form = MainDialog.Instance; ready.Set(); };
                    Application.Idle += idle;
                    typeof(MainDialog).Assembly.GetType("BellaRia.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
                }
                catch (Exception e) { failure = e; ready.Set(); return; }
                // the program has quit: the next start waits for a test to ask for it
                nextStart.WaitOne();
            }
        }

        public static T Ui<T>(Func<T> f) { return (T)Form.Invoke(f); }

        public static void Ui(Action a) { Form.Invoke(a); }

        /// <summary>The windows shown, with their texts: what keeps the main window from taking a click.</summary>
        public static string OpenWindows()
        {
            return Ui(() => string.Join(", ", Application.OpenForms.Cast<Form>().Where(f => f.Visible).Select(f => f.GetType().Name + " " + f.Text + " " + ModelDialogs.GetAllText(f) + " " + string.Join("/", f.Controls.Cast<Control>().Select(c => c.Text)))));
        }

        /// <summary>Waits, letting the UI thread run, until the condition (checked on the UI thread) holds.</summary>
        public static bool WaitFor(Func<bool> condition, int ms = 20000)
        {
            var until = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < until)
            {
                if (Ui(condition)) return true;
                Thread.Sleep(100);
            }
            return false;
        }
    }
}
