using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BellaRia.Helpers;
using LockheedMartin.Prepar3D.SimConnect;
using Xunit;

namespace BellaRia.Tests
{
    /// <summary>The AI aircraft with the simulator stand-in: the row menu of the traffic grid, the
    /// simulator's own removals, and the simulator-AI fill-in.</summary>
    [Collection("program")]
    public class AiObjectTests
    {
        /// <summary>Right-clicks the aircraft's row (the handler the grid's MouseDown runs) and
        /// returns the menu's items.</summary>
        static string[] RightClick(AiAircraft ac)
        {
            return App.Ui(() =>
            {
                var grid = (DataGridView)Sim.Find("dataGridView1");
                // The row is found by the object id in its first cell; First throws if the grid
                // has no row for the aircraft yet.
                var row = grid.Rows.Cast<DataGridViewRow>().First(r => Convert.ToUInt32(r.Cells[0].Value) == ac.objectId);
                // A point two pixels inside the top-left corner of column 1 lies in that cell, so
                // MouseDown maps it back to this row.
                var cell = grid.GetCellDisplayRectangle(1, row.Index, false);
                Sim.Call("dataGridView1_MouseDown", grid, new MouseEventArgs(MouseButtons.Right, 1, cell.X + 2, cell.Y + 2, 0));
                var menu = (ContextMenuStrip)Sim.Get("listboxContextMenu");
                string[] items = menu.Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray();
                // The items are read first; the menu is then closed so it does not stay open over
                // the grid for the next click.
                menu.Close();
                return items;
            });
        }

        /// <summary>Clicks a menu item as the menu's ItemClicked does.</summary>
        static void Click(string item)
        {
            var menu = App.Ui(() => (ContextMenuStrip)Sim.Get("listboxContextMenu"));
            // Posted with BeginInvoke, not Invoke: an item such as Start AutoSpotting opens a
            // modal dialog, and Invoke would not return until that dialog closed, leaving the test
            // thread unable to find and close it.
            App.Form.BeginInvoke((Action)(() =>
                Sim.Call("listboxContextMenu_Click", menu, new ToolStripItemClickedEventArgs(menu.Items.Cast<ToolStripItem>().First(i => i.Text == item)))));
        }

        /// <summary>Starts AutoSpotting from the aircraft's row: its dialog, closed as it opens.</summary>
        static void StartAutoSpotting(AiAircraft ac)
        {
            RightClick(ac);
            Click("Start AutoSpotting");
            Form dialog = null;
            // The assignment runs inside the condition on the UI thread, so dialog holds the form
            // once the wait succeeds.
            Assert.True(App.WaitFor(() => (dialog = Application.OpenForms.OfType<AutoSpotSelection>().FirstOrDefault()) != null));
            App.Ui(() => dialog.Close());
            // Spotting is switched on only once the dialog has closed, so this wait follows the
            // Close.
            Assert.True(App.WaitFor(() => (bool)Sim.Get("autoSpottingOn")));
        }

        [Fact]
        public void ViewAiAndAutoSpottingTurnTheCameraToTheAircraft()
        {
            Sim.Connect();
            var first = Sim.LiveAircraft("4b1811", "SWR11A", 0.15);
            var ac = Sim.LiveAircraft("4b1812", "SWR11B", -0.15);
            // The menu is opened only after the program counts the aircraft as viewable.
            Assert.True(App.WaitFor(() => ((List<uint>)Sim.Get("viewableAIObjectIds")).Contains(ac.objectId)));
            // The exact items and their order for an aircraft while AutoSpotting is off.
            Assert.Equal(new[] { "View AI", "Start AutoSpotting", "Show on FlightRadar24", "Change model", "Refresh data", "Delete" }, RightClick(ac));

            SimConnect.StandIn.ClearCallLog();
            Click("View AI");
            Assert.True(App.WaitFor(() => Sim.Calls("ChangeView").Length == 1));
            Assert.Equal("ChangeView(\"AI Planes\")", Sim.Calls("ChangeView")[0]);
            // the AI camera steps through the viewable aircraft in id order to this one
            int index = App.Ui(() => ((List<uint>)Sim.Get("viewableAIObjectIds")).IndexOf(ac.objectId));
            Assert.True(App.WaitFor(() => Sim.Calls("TransmitClientEvent").Any(c => c.Contains("MOUSE_LOOK_TOGGLE") && c.Contains(", 0, GROUP_VIEW"))));
            // The camera steps once per aircraft ahead of this one: at index 1, exactly one
            // NEXT_SUB_VIEW event is sent.
            Assert.Equal(index, Sim.Calls("TransmitClientEvent").Count(c => c.Contains("NEXT_SUB_VIEW->")));

            // Start AutoSpotting: its dialog, then the view goes to the aircraft and spotting runs
            SimConnect.StandIn.ClearCallLog();
            StartAutoSpotting(first);
            Assert.True(App.WaitFor(() => Sim.Calls("ChangeView").Length == 1));
            // The id is read back as uint, the type of the field it is stored in.
            Assert.Equal(first.objectId, App.Ui(() => (uint)Sim.Get("lastSelectedId")));
            Assert.Contains("Stop AutoSpotting", RightClick(first));
            // While spotting runs, the same menu offers Stop AutoSpotting in place of Start.
            Click("Stop AutoSpotting");
            Assert.True(App.WaitFor(() => !(bool)Sim.Get("autoSpottingOn")));
            Sim.Disconnect();
        }

        [Fact]
        public void AutoSpottingWithAnEmptyListLetsTrafficComeAfterAReconnect()
        {
            Sim.Connect();
            var ac = Sim.LiveAircraft("4b1851", "SWR51A", 0.2);
            StartAutoSpotting(ac);
            try
            {
                // AutoSpotting stays on through Disconnect; its switch time is over while the list is empty
                Sim.Disconnect();
                // DateTime.MinValue puts the last switch far in the past, so the switch is already
                // due after the reconnect while the list is still empty.
                App.Ui(() => Sim.Set("lastAiSwitch", DateTime.MinValue));
                Sim.Connect();
                // No assert follows: the test holds when this aircraft is still created while
                // spotting runs with an empty list and a due switch.
                Sim.LiveAircraft("4b1852", "SWR51B", -0.2);
            }
            finally
            {
                // Switched off through the field, so a failure above does not leave spotting on
                // for later tests sharing the program.
                App.Ui(() => Sim.Set("autoSpottingOn", false));
                Sim.Disconnect();
            }
        }

        [Fact]
        public void RefreshAndDeleteRemoveTheAircraftFromSimulatorAndGrid()
        {
            Sim.Connect();
            var refreshed = Sim.LiveAircraft("4b1821", "SWR21A", 0.1);
            var deleted = Sim.LiveAircraft("4b1822", "SWR21B", -0.1);
            SimConnect.StandIn.ClearCallLog();

            RightClick(refreshed);
            Click("Refresh data");
            // The comma after the id keeps an id such as 12 from matching a call for 123.
            Assert.True(App.WaitFor(() => Sim.Calls("AIRemoveObject").Any(c => c.StartsWith("AIRemoveObject(" + refreshed.objectId + ","))));
            // Refresh data also drops the aircraft from the AI handler, not only from the
            // simulator.
            Assert.True(App.WaitFor(() => Sim.Ai.getAiAircraft(refreshed.objectId) == null));

            RightClick(deleted);
            Click("Delete");
            Assert.True(App.WaitFor(() => Sim.Calls("AIRemoveObject").Any(c => c.StartsWith("AIRemoveObject(" + deleted.objectId + ","))));
            Assert.True(App.WaitFor(() => Sim.Ai.getAiAircraft(deleted.objectId) == null
                && !((DataGridView)Sim.Find("dataGridView1")).Rows.Cast<DataGridViewRow>().Any(r => Convert.ToUInt32(r.Cells[0].Value) == deleted.objectId)));
            // a deleted aircraft is not created again from the feed
            Assert.Contains("4b1822", App.Ui(() => (List<string>)Sim.Get("deletedAi")));
            Sim.Disconnect();
        }

        [Fact]
        public void AnAircraftTheSimulatorRemovesLeavesTheGridAndMayComeBack()
        {
            Sim.Connect();
            var ac = Sim.LiveAircraft("4b1841", "SWR41A", 0.25);
            SimConnect.StandIn.RaiseSystemEvent("ObjectRemoved", ac.objectId);
            Assert.True(App.WaitFor(() => Sim.Ai.getAiAircraft(ac.objectId) == null
                && !((DataGridView)Sim.Find("dataGridView1")).Rows.Cast<DataGridViewRow>().Any(r => Convert.ToUInt32(r.Cells[0].Value) == ac.objectId)));
            // not held back: the feed may create it again
            Assert.DoesNotContain("4b1841", App.Ui(() => (List<string>)Sim.Get("removedAi")));
            Sim.Disconnect();
        }

        [Fact]
        public void ShowOnWebMapHandsTheAddressAheadOfTheAircraftToTheOpener()
        {
            // A fresh file name per run keeps a file left over from an earlier run from satisfying
            // the wait.
            string opened = Path.Combine(Path.GetTempPath(), "bellaria-opened-" + Guid.NewGuid().ToString("N") + ".txt");
            Environment.SetEnvironmentVariable("BELLARIA_OPENED", opened);
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Sim.Stubs, "opener") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Sim.Connect();
            var ac = Sim.LiveAircraft("4b1831", "SWR31A", 0.3);
            RightClick(ac);
            Click("Show on FlightRadar24");
            // Mono 6.8 of this machine finds the opener but does not start it (README): the
            // program then says so; where it starts, the opener records the address
            Form box = null;
            // Either outcome ends the wait: the opener wrote the address, or the program showed
            // its message box.
            Assert.True(App.WaitFor(() => File.Exists(opened)
                || (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm")) != null));
            // Setting DialogResult on the modal box closes it, as pressing OK would.
            if (box != null) App.Ui(() => box.DialogResult = DialogResult.OK);
            else Assert.Matches(@"^https://www\.flightradar24\.com/47\.\d\d,8\.\d\d/11$", File.ReadAllLines(opened)[0]);
            Sim.Disconnect();
        }

        [Fact]
        public void SimulatorAiFillsInBelowTheThresholdAltitude()
        {
            SimConnect.StandIn.SetUserPosition(47.4582, 8.5556, 1416, 160, true);
            Sim.Connect();
            SimConnect.StandIn.ClearCallLog();
            App.Ui(() =>
            {
                ((NumericUpDown)Sim.Find("nudAIThresholdAlt")).Value = 3000;
                ((NumericUpDown)Sim.Find("nudAiPercentage")).Value = 40;
                ((CheckBox)Sim.Find("cbShowAiTraffic")).Checked = true;
            });
            try
            {
                // on the ground: below the threshold, the airline density is the percentage
                Assert.True(App.WaitFor(() => Sim.Calls("SetTrafficSettings").Any(c => c.StartsWith("SetTrafficSettings(40,"))));
                // climbing through the threshold: the simulator's airline traffic goes
                SimConnect.StandIn.SetUserPosition(47.4582, 8.5556, 6000, 160, false);
                Assert.True(App.WaitFor(() => Sim.Calls("SetTrafficSettings").LastOrDefault()?.StartsWith("SetTrafficSettings(0,") == true));
                SimConnect.StandIn.SetUserPosition(47.4582, 8.5556, 1416, 160, true);
                Assert.True(App.WaitFor(() => Sim.Calls("SetTrafficSettings").LastOrDefault()?.StartsWith("SetTrafficSettings(40,") == true));
                // Three calls in all (40, then 0, then 40 again): the density is set only when the
                // side of the threshold changes, not on each position report.
                Assert.Equal(3, Sim.Calls("SetTrafficSettings").Length);
            }
            finally
            {
                // switched off: the simulator's airline traffic is set to 0
                App.Ui(() => ((CheckBox)Sim.Find("cbShowAiTraffic")).Checked = false);
            }
            // The wait sits after the finally, so it checks the 0 that unchecking the box sends.
            Assert.True(App.WaitFor(() => Sim.Calls("SetTrafficSettings").LastOrDefault()?.StartsWith("SetTrafficSettings(0,") == true));
            Sim.Disconnect();
        }
    }
}
