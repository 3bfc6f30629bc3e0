using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LockheedMartin.Prepar3D.SimConnect;
using Xunit;

namespace BellaRia.Tests
{
    /// <summary>
    /// Steps the tests of the simulator jobs share: the stand-in files of stubs/sim put where the
    /// program reads them, connect and disconnect from the main window, an AI aircraft brought in
    /// as the online clients hand one over, and the program's own private members.
    /// </summary>
    static class Sim
    {
        public static string Stubs
        {
            get
            {
                var dir = new DirectoryInfo(Path.GetDirectoryName(typeof(Sim).Assembly.Location));
                while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "sim"))) dir = dir.Parent;
                return Path.Combine(dir.FullName, "stubs");
            }
        }

        public static string UserAircraftFile
        {
            get { return Path.Combine(Stubs, "sim", "SimObjects", "Airplanes", "StandIn User", "aircraft.cfg"); }
        }

        /// <summary>cameras.cfg where the program looks for it with the stand-in (FSX folder of the
        /// roaming application data).</summary>
        public static string CamerasCfg
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "FSX", "cameras.cfg"); }
        }

        /// <summary>Puts the stand-in cameras.cfg in place, as start.sh does (patched: already
        /// made cyclable, so the connect shows no restart message), and the user aircraft.</summary>
        public static void PlaceSimFiles(bool patched = true)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(CamerasCfg));
            foreach (var f in Directory.GetFiles(Path.GetDirectoryName(CamerasCfg), "cameras.cfg*")) File.Delete(f);
            string text = File.ReadAllText(Path.Combine(Stubs, "sim", "cameras.cfg"));
            File.WriteAllText(CamerasCfg, patched ? text.Replace("CycleHidden = Yes", "CycleHidden = No") : text);
            Environment.SetEnvironmentVariable("BELLARIA_SIM_AIRCRAFT_FILE", UserAircraftFile);
            Environment.SetEnvironmentVariable("BELLARIA_SIM_STANDIN", null);
        }

        public static Control Find(string name) { return App.Form.Controls.Find(name, true).Single(); }

        public static bool Connected() { return !Find("buttonConnect").Enabled && Find("buttonDisconnect").Enabled; }

        /// <summary>No live source (no network), then a new Connect.</summary>
        public static void Connect()
        {
            PlaceSimFiles();
            App.Ui(() =>
            {
                ((RadioButton)Find("rbNoDatasource")).Checked = true;
                if (Connected()) ((Button)Find("buttonDisconnect")).PerformClick();
                ((Button)Find("buttonConnect")).PerformClick();
            });
            if (!App.WaitFor(Connected)) throw new TimeoutException("not connected; open: " + App.OpenWindows());
        }

        public static void Disconnect()
        {
            App.Ui(() => ((Button)Find("buttonDisconnect")).PerformClick());
            Assert.True(App.WaitFor(() => !Connected()));
        }

        public static object Get(string field)
        {
            return typeof(MainDialog).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(App.Form);
        }

        public static void Set(string field, object value)
        {
            typeof(MainDialog).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(App.Form, value);
        }

        public static object Call(string method, params object[] args)
        {
            return typeof(MainDialog).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(App.Form, args);
        }

        public static AiHandler Ai { get { return (AiHandler)Get("aiHandler"); } }

        /// <summary>Hands the program two positions of a live aircraft, as an online client does
        /// (MainDialog._aircraftList), with a model assigned to its transponder code, and waits
        /// until the program has created it in the simulator and shows it in the grid. Returns it.</summary>
        public static AiAircraft LiveAircraft(string icao24, string callsign, double north)
        {
            return LiveAircraft((icao24, callsign, north))[0];
        }

        /// <summary>The same for several aircraft handed over together, so that the program asks
        /// the simulator to create them one after the other before any reply arrives.</summary>
        public static AiAircraft[] LiveAircraft(params (string icao24, string callsign, double north)[] list)
        {
            foreach (var a in list)
            {
                App.Ui(() => Definitions.Instance.AddIcao24Assignment(a.icao24, "A320", "Stand-in A320 " + a.callsign));
                App.Form._aircraftList.Enqueue(new OnlineAircraft(a.icao24, a.callsign, new GeoLocation(47.4582 + a.north, 8.5556, 6000, 0, 0, 0, 250) { GroundSpeed = 250 }));
            }
            Assert.True(App.WaitFor(() => list.All(a => ((System.Collections.IDictionary)Get("createAiBuffer")).Contains(a.icao24))));
            foreach (var a in list)
                App.Form._aircraftList.Enqueue(new OnlineAircraft(a.icao24, a.callsign, new GeoLocation(47.4582 + a.north + 0.05, 8.5556, 6000, 0, 0, 0, 250) { GroundSpeed = 250 }));
            var grid = App.Ui(() => (DataGridView)Find("dataGridView1"));
            Assert.True(App.WaitFor(() => list.All(a =>
            {
                var ac = Ai.getAiAircraft(a.icao24);
                return ac != null && grid.Rows.Cast<DataGridViewRow>().Any(r => Convert.ToUInt32(r.Cells[0].Value) == ac.objectId);
            })));
            return App.Ui(() => list.Select(a => Ai.getAiAircraft(a.icao24)).ToArray());
        }

        /// <summary>The stand-in's call log entries of one method since the log was cleared.</summary>
        public static string[] Calls(string method)
        {
            return SimConnect.StandIn.CallLog.Where(c => c.StartsWith(method + "(")).ToArray();
        }
    }
}
