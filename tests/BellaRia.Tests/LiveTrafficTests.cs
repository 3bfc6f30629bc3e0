/*
 * Drives the main window through live-traffic scenarios and checks what reaches
 * SimConnect.StandIn's call log and the traffic grid. The helpers pick a data source and a mode,
 * connect or only begin connecting, close RealTraffic wait windows, disconnect, and read callsigns
 * or object ids. Control access goes through App.Ui on the UI thread. Clicks whose handlers open
 * modal windows are posted with BeginInvoke instead, so the test thread can keep polling. Each
 * test disconnects in finally, so the online client thread has ended before the next test in the
 * "program" collection connects.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using LockheedMartin.Prepar3D.SimConnect;
using Xunit;

namespace BellaRia.Tests
{
    /// <summary>Live traffic from the OpenSky and RealTraffic stand-ins, started from the main window.</summary>
    [Collection("program")]
    public class LiveTrafficTests
    {
        /// <summary>
        /// Single throws unless exactly one control with this name exists anywhere in the main
        /// form's tree, so a renamed or duplicated control fails the test here.
        /// </summary>
        internal static Control Find(string name) { return App.Form.Controls.Find(name, true).Single(); }

        /// <summary>
        /// Checks the source and mode radio buttons and shortens the fetch interval, all on the UI
        /// thread, then empties the call log.
        /// </summary>
        internal static void Choose(string source, string mode)
        {
            App.Ui(() =>
            {
                ((RadioButton)Find(source)).Checked = true;
                ((RadioButton)Find(mode)).Checked = true;
                Definitions.Instance.MainRefreshClock = 2; // a fetch every 3 s instead of every 16 s
            });
            // Clearing the log here means that log searches, such as ObjectOf's First, only see
            // aircraft created after this choice and not those created by an earlier test.
            SimConnect.StandIn.ClearCallLog();
        }

        /// <summary>
        /// App.WaitFor returns false when it gives up, and the assertion turns that into a failed
        /// connect.
        /// </summary>
        internal static void Connect()
        {
            App.Ui(() => ((Button)Find("buttonConnect")).PerformClick());
            Assert.True(App.WaitFor(() => Find("buttonDisconnect").Enabled));
        }

        /// <summary>Clicks Connect without waiting for the handler, which shows the modal RealTraffic wait window.</summary>
        internal static void BeginConnect()
        {
            // BeginInvoke returns at once, whereas App.Ui would block until the modal window
            // closes. The test thread stays free to poll Waiting and to start the feeder.
            App.Form.BeginInvoke((Action)(() => ((Button)Find("buttonConnect")).PerformClick()));
        }

        /// <summary>The open RealTraffic wait windows, copied so that closing one does not disturb the list;
        /// under the lock with which Mono's WinForms adds the online client's form from its own thread.</summary>
        static Form[] WaitWindows()
        {
            // ToArray finishes the enumeration inside the lock, so no form can be added halfway
            // through it. An empty array means that no wait window is open.
            lock (Application.OpenForms) return Application.OpenForms.Cast<Form>().Where(f => f.Name == "WaitForRealTraffic").ToArray();
        }

        internal static bool Waiting()
        {
            // True while at least one wait window is open. It can be polled from any thread,
            // because WaitWindows takes the lock itself.
            return WaitWindows().Any();
        }

        /// <summary>
        /// Closes a RealTraffic wait window (its X), clicks Disconnect and waits until the online
        /// client's thread has ended, as it has before a user's next Connect.
        /// </summary>
        internal static void Disconnect()
        {
            // The thread is read before Disconnect is clicked, so Join waits for the client of
            // this connection. A null value is taken as nothing to wait for.
            var client = (System.Threading.Thread)Sim.Get("onlineClientThread");
            // Closing the wait window ends the modal window shown by a click posted with
            // BeginConnect, before Disconnect is clicked.
            App.Ui(() => { foreach (var w in WaitWindows()) w.Close(); });
            // Disconnect is clicked only when it is enabled, so the helper also works in finally
            // blocks after the program has already disconnected.
            App.Ui(() => { if (Find("buttonDisconnect").Enabled) ((Button)Find("buttonDisconnect")).PerformClick(); });
            // Join waits at most 20000 ms and returns false if the thread is still running.
            Assert.True(client == null || client.Join(20000), "the online client did not end");
        }

        internal static string[] GridNames()
        {
            // Column 1 holds the callsign that the tests compare against. A cell holding a value
            // that is not a string would make the cast throw.
            return App.Ui(() => ((DataGridView)Find("dataGridView1")).Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[1].Value).ToArray());
        }

        /// <summary>The object id the stand-in gave to the aircraft created with this callsign.</summary>
        internal static string ObjectOf(string callsign)
        {
            // First returns the earliest create call that quotes the callsign, so after a
            // recreation this is still the first object's id. It throws if no such call was
            // logged.
            var create = SimConnect.StandIn.CallLog.First(c => c.StartsWith("AICreate") && c.Contains("\"" + callsign + "\""));
            // Captures the run of digits after "-> object " in the logged call.
            return Regex.Match(create, "-> object (\\d+)").Groups[1].Value;
        }

        [Fact]
        public void OpenSkyLiveTrafficIsCreatedMovedAndListed()
        {
            // The source process is disposed at the end of the using block, after the finally
            // block's Disconnect has already stopped the client.
            using (StandInProcess.OpenSky())
            {
                Choose("rbOpenSky", "rbLiveLive");
                Connect();
                try
                {
                    // Waits up to 30 s for both callsigns. The failure message lists what the grid
                    // held instead.
                    Assert.True(App.WaitFor(() => GridNames().Contains("SWR18") && GridNames().Contains("BAW713"), 30000), "grid: " + string.Join(",", GridNames()));
                    // created where the source reports it: on its 45 degree track from 47.31,8.42 (the stand-in
                    // moves it from its start on), at 3200 m = 10499 ft plus the QNH correction
                    string create = SimConnect.StandIn.CallLog.First(c => c.Contains("\"SWR18\""));
                    // Altitude=105\d\d accepts 10500 to 10599, the band left for the QNH
                    // correction added to 10499 ft. The coordinate groups accept only digits and
                    // dots.
                    var at = Regex.Match(create, "AICreateNonATCAircraft\\(\"[^\"]+\", \"SWR18\", \\{Latitude=([0-9.]+) Longitude=([0-9.]+) Altitude=105\\d\\d ");
                    Assert.True(at.Success, create);
                    var start = new GeoLocation(47.31, 8.42);
                    var created = new GeoLocation(double.Parse(at.Groups[1].Value, CultureInfo.InvariantCulture), double.Parse(at.Groups[2].Value, CultureInfo.InvariantCulture));
                    // Close to the start, a bearing is unreliable, so an aircraft within 0.05 NM
                    // passes on distance alone. Farther out, its bearing from the start must be
                    // within 1 degree of 45.
                    Assert.True(GeoCalc.distanceFeet(start, created) < 0.05 * Definitions.NmInFeet || Math.Abs(GeoCalc.degreeBearing(start, created) - 45) < 1, create);
                    // on the ground below the AGL limit: not created
                    Assert.DoesNotContain("SWR4TK", GridNames());
                    // moved along its track (45 degrees) as the source moves it
                    string id = ObjectOf("SWR18");
                    // At least two waypoint updates within 15 s show repeated moves and not a
                    // single placement. The comma after the id keeps, for example, id 12 from
                    // matching 123.
                    Assert.True(App.WaitFor(() => SimConnect.StandIn.CallLog.Count(c => c.StartsWith("SetDataOnSimObject(AIWAYPOINTS, " + id + ",")) >= 2, 15000));
                }
                finally { Disconnect(); }
            }
        }

        [Fact]
        public void RealTrafficFeederTrafficIsCreatedAfterTheWaitWindow()
        {
            // No feeder is running yet, so the RealTraffic connect has to wait.
            Choose("rbRealTraffic", "rbLiveLive");
            BeginConnect();
            try
            {
                // The wait window must appear while there is still no feeder to receive data from.
                Assert.True(App.WaitFor(Waiting));
                // The feeder is started only after the window is shown, and it is stopped at the
                // end of this using block, before the second connect.
                using (StandInProcess.Start("realtraffic/feeder.py", 10747))
                {
                    // The wait window closes once the client gets data from the feeder.
                    Assert.True(App.WaitFor(() => !Waiting()));
                    Assert.True(App.WaitFor(() => GridNames().Contains("SWR22") && GridNames().Contains("RYR2JK"), 30000), "grid: " + string.Join(",", GridNames()));
                    // level at 9000 ft: the feeder's altitude, which the client lowers and the intake raises by the same QNH correction
                    Assert.Contains(SimConnect.StandIn.CallLog, c => c.StartsWith("AICreateNonATCAircraft(") && c.Contains("\"SWR22\", {") && c.Contains(" Altitude=9000 "));
                    // Disconnect right after a fetch has told the wait window to close
                    Assert.True(App.WaitFor(() =>
                    {
                        // The poll returns false until the flag is set. Disconnect is clicked in
                        // the first poll that sees the flag, so the click comes at most one poll
                        // after the fetch that set it.
                        if (!App.Form._closeWaitDlg) return false;
                        ((Button)Find("buttonDisconnect")).PerformClick();
                        return true;
                    }));
                }
                // the next connection waits for a feeder of its own
                BeginConnect();
                // With the feeder gone, the second connect must show a wait window of its own.
                Assert.True(App.WaitFor(Waiting));
                // 3 s covers one fetch at the interval set by Choose. The window must still be
                // open after it, because no data arrives.
                System.Threading.Thread.Sleep(3000);
                Assert.True(App.Ui<bool>(Waiting));
            }
            finally { Disconnect(); }
        }

        [Fact]
        public void ChoosingTheSourceDisconnectsAndShowsItsLogo()
        {
            // With no data source chosen, pictureBox2 has no image.
            Choose("rbNoDatasource", "rbLiveLive");
            try
            {
                Assert.Null(App.Ui(() => ((PictureBox)Find("pictureBox2")).Image));
                Connect();
                // Choosing another source while connected must disconnect, which the next line
                // checks through the state of both buttons.
                App.Ui(() => ((RadioButton)Find("rbRealTraffic")).Checked = true);
                Assert.True(App.Ui(() => Find("buttonConnect").Enabled && !Find("buttonDisconnect").Enabled));
                Assert.Equal(DATASOURCE.REALTRAFFIC, Definitions.Instance.Datasource);
                Assert.NotNull(App.Ui(() => ((PictureBox)Find("pictureBox2")).Image));
                // The take-off check box is enabled for RealTraffic and disabled once OpenSky is
                // chosen.
                Assert.True(App.Ui(() => Find("cbTakeOff").Enabled));
                App.Ui(() => ((RadioButton)Find("rbOpenSky")).Checked = true);
                Assert.Equal(DATASOURCE.OPENSKY, Definitions.Instance.Datasource);
                Assert.NotNull(App.Ui(() => ((PictureBox)Find("pictureBox2")).Image));
                Assert.False(App.Ui(() => Find("cbTakeOff").Enabled));
            }
            finally { Disconnect(); }
        }

        [Fact]
        public void ChangeModelFromTheRowMenuKeepsTheChoiceAndRecreatesTheAircraft()
        {
            const string model = "Stand-in A320 Swiss";
            App.Ui(() =>
            {
                // The model is added only when absent, so repeated runs do not duplicate it. It
                // maps type A320 and airline SWR.
                if (!Definitions.Instance.aiDB.models.Any(m => m.modelName == model))
                    Definitions.Instance.aiDB.models.Add(new AiModel("StandIn A320", model, "Swiss International Air Lines", "", "") { typeMappings = new System.Collections.Generic.List<string> { "A320" }, airlineMapping = "SWR" });
            });
            using (StandInProcess.OpenSky())
            {
                Choose("rbOpenSky", "rbLiveLive");
                Connect();
                try
                {
                    Assert.True(App.WaitFor(() => GridNames().Contains("SWR18"), 30000));
                    // The first object's id is kept, to check after the model change that this
                    // object was removed.
                    string oldId = ObjectOf("SWR18");
                    // right-click the row, then "Change model" (the finder is modal: click without waiting)
                    App.Ui(() =>
                    {
                        var grid = (DataGridView)Find("dataGridView1");
                        int row = grid.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[1].Value == "SWR18").Index;
                        var cell = grid.GetCellDisplayRectangle(1, row, false);
                        // Calls the private handler by reflection with a right-button event 5 px
                        // inside the callsign cell. The menu read next is the grid's
                        // ContextMenuStrip after this handler has run.
                        typeof(MainDialog).GetMethod("dataGridView1_MouseDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                            .Invoke(App.Form, new object[] { grid, new MouseEventArgs(MouseButtons.Right, 1, cell.X + 5, cell.Y + 5, 0) });
                    });
                    var menu = App.Ui(() => ((DataGridView)Find("dataGridView1")).ContextMenuStrip);
                    // An exception in the posted call does not reach the test thread, so it is
                    // kept here and shown in the "no finder" message.
                    Exception failed = null;
                    App.Form.BeginInvoke((Action)(() =>
                    {
                        try
                        {
                            // Reflection's Invoke wraps an exception from the handler in a
                            // TargetInvocationException, which the catch block stores.
                            typeof(MainDialog).GetMethod("listboxContextMenu_Click", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                                .Invoke(App.Form, new object[] { menu, new ToolStripItemClickedEventArgs(menu.Items.Cast<ToolStripItem>().First(it => it.Text == "Change model")) });
                        }
                        catch (Exception e) { failed = e; }
                    }));
                    Assert.True(App.WaitFor(() => Application.OpenForms.Cast<Form>().Any(f => f is AircraftFinder)), "no finder: " + failed);
                    App.Ui(() =>
                    {
                        var finder = Application.OpenForms.Cast<Form>().OfType<AircraftFinder>().Single();
                        var list = (DataGridView)finder.Controls.Find("dgvAirPlanes", true).Single();
                        // Column 3 of the finder's list holds the model title. First throws if the
                        // added model is not listed.
                        var row = list.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[3].Value == model);
                        list.ClearSelection();
                        row.Selected = true;
                        // The submit handler is called directly with a null sender, and it acts on
                        // the selected row set just above.
                        typeof(AircraftFinder).GetMethod("buttonSubmit_Click", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(finder, new object[] { null, EventArgs.Empty });
                    });
                    // The choice is kept in the profile for this icao24 and is also written to the
                    // transponder database file.
                    Assert.Equal(model, Definitions.Instance.GetModelForIcao24("4b1801").title);
                    // Searches HOME recursively for the file. Single fails if there is no copy or
                    // more than one.
                    Assert.Contains(model, System.IO.File.ReadAllText(System.IO.Directory.GetFiles(Environment.GetEnvironmentVariable("HOME"), "BellaRia_TRANSPONDER_DB.XML", System.IO.SearchOption.AllDirectories).Single()));
                    // The aircraft must be created again under the new model's title. On failure,
                    // the message lists every create and remove call.
                    Assert.True(App.WaitFor(() => SimConnect.StandIn.CallLog.Any(c => c.StartsWith("AICreateNonATCAircraft(\"" + model + "\", \"SWR18\""))), string.Join("\n", SimConnect.StandIn.CallLog.Where(c => c.StartsWith("AICreate") || c.StartsWith("AIRemove"))));
                    // The comma after the old id keeps its check from matching a longer id.
                    Assert.Contains(SimConnect.StandIn.CallLog, c => c.StartsWith("AIRemoveObject(" + oldId + ","));
                }
                finally { Disconnect(); }
            }
        }
    }
}
