/*
 * Drives the connection life cycle of the main window against SimConnect.StandIn: each test clicks
 * buttons or calls private MainDialog members through the Sim helpers, then checks the call log
 * SimConnect.StandIn keeps, files on disk and the window's state. All tests share one running
 * program through the "program" collection, so each one ends disconnected and restores what it
 * changed, such as auto-connect or BELLARIA_SIM_STANDIN. Where a test clears the call log after
 * connecting, Sim.Calls sees only the calls of that test's own steps.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using LockheedMartin.Prepar3D.SimConnect;
using Xunit;

namespace BellaRia.Tests
{
    /// <summary>The session jobs with the simulator stand-in: connect, auto-connect, disconnect,
    /// quit, the pause window, and what the program reads and patches on connect.</summary>
    [Collection("program")]
    public class SessionTests
    {
        [Fact]
        public void DisconnectRemovesEveryAiObjectTheProgramCreated()
        {
            Sim.Connect();
            // Cleared after the connect so the create and remove checks below see only calls
            // caused by this test.
            SimConnect.StandIn.ClearCallLog();
            // handed over together: both creates are sent before the first reply
            var both = Sim.LiveAircraft(("4b1801", "SWR18A", 0.2), ("4b1802", "SWR18B", -0.2));
            AiAircraft a = both[0], b = both[1];
            // Distinct ids show each reply went to its own aircraft rather than both aircraft
            // taking the first id.
            Assert.NotEqual(a.objectId, b.objectId);
            // the create replies were paired with the aircraft in call order
            var created = Sim.Calls("AICreateNonATCAircraft");
            // Exactly one create per aircraft: no retry or duplicate request for either one.
            Assert.Equal(2, created.Length);
            var log = SimConnect.StandIn.CallLog.ToList();
            // The second create is logged before the first SetDataOnSimObject(ACNAME...) entry, so
            // both creates went out before any per-object data was sent.
            Assert.True(log.IndexOf(created[1]) < log.FindIndex(c => c.StartsWith("SetDataOnSimObject(ACNAME")));
            // Each create entry ends with '-> object N")'; matching callsign and id in the same
            // entry checks the pairing, e.g. the SWR18A entry must end with a.objectId.
            Assert.Contains(created, c => c.Contains("\"SWR18A\"") && c.EndsWith("-> object " + a.objectId + "\")"));
            Assert.Contains(created, c => c.Contains("\"SWR18B\"") && c.EndsWith("-> object " + b.objectId + "\")"));

            Sim.Disconnect();
            // Takes N from each create entry's trailing '-> object N")', so removals are checked
            // against the ids the simulator handed out, not the ids stored in the program.
            var ids = created.Select(c => Regex.Match(c, @"-> object (\d+)""\)$").Groups[1].Value).ToList();
            var removed = Sim.Calls("AIRemoveObject");
            // Each created id needs an AIRemoveObject entry whose first argument is that id; the
            // trailing comma keeps id 1 from matching 12.
            Assert.All(ids, id => Assert.Contains(removed, r => r.StartsWith("AIRemoveObject(" + id + ",")));
            Assert.Null(SimConnect.StandIn.Current);
            // No aircraft may stay listed in the grid after the disconnect.
            Assert.Equal(0, App.Ui(() => ((DataGridView)Sim.Find("dataGridView1")).Rows.Count));
        }

        [Fact]
        public void QuitSavesTheProfileAndAutoConnectConnectsAtTheNextStart()
        {
            Sim.Connect();
            // The three paths are read from Definitions' fields by reflection, so the test deletes
            // and checks exactly the files the program writes.
            var files = new[] { "configFile", "icao24DbFile", "offlineModelsFile" }
                .Select(f => (string)typeof(Definitions).GetField(f, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(Definitions.Instance)).ToArray();
            App.Ui(() =>
            {
                var cb = (CheckBox)Sim.Find("cbAutoConnect");
                cb.Checked = true;
                // Checked is set first and the private click handler is then invoked by
                // reflection, because setting Checked in code raises no Click event.
                Sim.Call("cbAutoConnect_Click", cb, EventArgs.Empty);
            });
            // With the files deleted, finding them after the quit can only come from the save on
            // close.
            foreach (var f in files) File.Delete(f);
            var form = App.Form;
            // BeginInvoke instead of a blocking call, because the click opens a modal confirmation
            // box that would hold a synchronous call until answered.
            form.BeginInvoke((Action)(() => ((Button)Sim.Find("buttonClose")).PerformClick()));
            // "Do you really want to quit?"
            Form box = null;
            // The box is found by its type name MessageBoxForm and kept in box as a side effect of
            // the wait.
            Assert.True(App.WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm")) != null));
            // Setting DialogResult on the window's thread closes the modal box with Yes and lets
            // the quit go on.
            form.Invoke((Action)(() => box.DialogResult = DialogResult.Yes));
            // Up to 20 s for the main window to be disposed, which marks the quit as done.
            Assert.True(SpinWait.SpinUntil(() => form.IsDisposed, 20000));
            Assert.All(files, f => Assert.True(File.Exists(f), f));
            // files[0] is configFile; the saved profile must carry the auto-connect choice.
            Assert.Contains("<autoStart>true</autoStart>", File.ReadAllText(files[0]));

            // the next start connects by itself
            try
            {
                Assert.True(App.WaitFor(Sim.Connected));
            }
            finally
            {
                // Auto-connect is switched off in finally, even after a failed wait, so later
                // starts do not connect on their own.
                App.Ui(() =>
                {
                    var cb = (CheckBox)Sim.Find("cbAutoConnect");
                    cb.Checked = false;
                    Sim.Call("cbAutoConnect_Click", cb, EventArgs.Empty);
                });
            }
            Sim.Disconnect();
        }

        [Fact]
        public void ConnectRetriesWhileNoSimulatorRuns()
        {
            // Starts from a disconnected window whatever state the previous test left.
            if (App.Ui(Sim.Connected)) Sim.Disconnect();
            Sim.PlaceSimFiles();
            Environment.SetEnvironmentVariable("BELLARIA_SIM_STANDIN", "off");
            try
            {
                App.Ui(() => ((RadioButton)Sim.Find("rbNoDatasource")).Checked = true);
                App.Ui(() => ((Button)Sim.Find("buttonConnect")).PerformClick());
                // errorTimeout must read 1 right after the click, and the window must stay
                // unconnected.
                Assert.Equal(1, App.Ui(() => (int)Sim.Get("errorTimeout")));
                Assert.False(App.Ui(Sim.Connected));
                // Clearing the variable lets a later attempt of the connect timer succeed; the 12
                // s wait leaves room for two 5 s ticks.
                Environment.SetEnvironmentVariable("BELLARIA_SIM_STANDIN", null);
                // the connect timer tries again (every 5 s) and reaches the simulator
                Assert.True(App.WaitFor(Sim.Connected, 12000));
                // the user aircraft where the simulator holds it
                Assert.True(App.WaitFor(() => Math.Abs(App.Form.userPosition.Latitude - 47.4582) < 1e-6 && Math.Abs(App.Form.userPosition.Longitude - 8.5556) < 1e-6));
            }
            finally
            {
                // Cleared again in finally so a failing assertion cannot leave the simulator
                // unreachable for later tests.
                Environment.SetEnvironmentVariable("BELLARIA_SIM_STANDIN", null);
            }
            Sim.Disconnect();
        }

        [Fact]
        public void ConnectPatchesCamerasCfgAndReadsTheUserAircraftCfg()
        {
            if (App.Ui(Sim.Connected)) Sim.Disconnect();
            // patched: false keeps CycleHidden = Yes, so the connect has something to patch and
            // shows the restart message.
            Sim.PlaceSimFiles(patched: false);
            // a first air-traffic camera with no CycleHidden gets one before the next header
            File.WriteAllText(Sim.CamerasCfg, "[CameraDefinition.000]\r\nTitle = \"AI Planes Overview\"\r\n\r\n" + File.ReadAllText(Sim.CamerasCfg));
            App.Ui(() => ((RadioButton)Sim.Find("rbNoDatasource")).Checked = true);
            // Cleared before the click so the RequestSystemState wait sees only calls of this
            // connect.
            SimConnect.StandIn.ClearCallLog();
            App.Ui(() => ((Button)Sim.Find("buttonConnect")).PerformClick());
            // the patch asks for a simulator restart with a message box; once it is closed the
            // connect goes on and asks which aircraft is loaded (no Disconnect can come before)
            Assert.Contains("Cameras.cfg has been configured", ModelDialogs.Answer("OK"));
            Assert.True(App.WaitFor(() => Sim.Calls("RequestSystemState").Length > 0));
            string patched = File.ReadAllText(Sim.CamerasCfg);
            // [^\[]* keeps each match inside one section, so CycleHidden = No must come before the
            // next [ header.
            Assert.Matches(new Regex(@"Title = ""AI Planes""[^\[]*CycleHidden = No"), patched);
            // The added CameraDefinition.000 section must get CycleHidden = No right before the
            // [CameraDefinition.001] Cockpit header that follows it.
            Assert.Matches(new Regex(@"Overview""[^\[]*CycleHidden = No\s*\[CameraDefinition\.001\]\s*Title = ""Cockpit"""), patched);
            // The _orig copy keeps the unpatched text, and a _LLTXBAK file is written as well.
            Assert.Contains("CycleHidden = Yes", File.ReadAllText(Sim.CamerasCfg + "_orig"));
            Assert.True(File.Exists(Sim.CamerasCfg + "_LLTXBAK"));

            // the loaded aircraft's aircraft.cfg is read next to the file the simulator reports
            Assert.True(App.WaitFor(() => App.Form.selectedAircraftCfg != null));
            // fileName must be the path Sim.PlaceSimFiles put in BELLARIA_SIM_AIRCRAFT_FILE.
            Assert.Equal(Sim.UserAircraftFile, App.Form.selectedAircraftCfg.fileName);
            Assert.Contains("001: Virtual Cockpit Left Seat", Definitions.Instance.AircraftCameras);
            Assert.Contains("002: Wing View", Definitions.Instance.AircraftCameras);
            Sim.Disconnect();
        }

        [Fact]
        public void PauseWindowShowsWhileTheSimulatorIsPaused()
        {
            Sim.Connect();
            // Pause with 1 and then 0; both the PauseWindow and the private SimPaused flag must
            // follow each change.
            SimConnect.StandIn.RaiseSystemEvent("Pause", 1);
            Assert.True(App.WaitFor(() => Application.OpenForms.OfType<PauseWindow>().Any(f => f.Visible)));
            Assert.True(App.Ui(() => (bool)Sim.Get("SimPaused")));
            SimConnect.StandIn.RaiseSystemEvent("Pause", 0);
            // After the unpause no PauseWindow may stay open at all, hidden or not.
            Assert.True(App.WaitFor(() => !Application.OpenForms.OfType<PauseWindow>().Any()));
            Assert.False(App.Ui(() => (bool)Sim.Get("SimPaused")));
            Sim.Disconnect();
        }
    }
}
