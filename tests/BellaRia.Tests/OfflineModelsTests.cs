/*
 * Edits the offline traffic lists from sub-dialogs of the AI model database dialog and checks that
 * the program uses the edits. The first test scans a prepared simulator install, adds a helicopter
 * and a military model from the scanned tree, deletes the military one through the grid's
 * handlers, saves, and queries helicopters for LSZH. The second connects, adds and edits a virtual
 * helipad while connected, finds it with GetVirtualHelipadsInRange, then deletes it and finds
 * nothing. Livery walks the scanned tree three levels deep: category, aircraft, livery.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BellaRia.OfflineTraffic;
using Xunit;
using static BellaRia.Tests.ModelDialogs;

namespace BellaRia.Tests
{
    /// <summary>
    /// The lists of the offline GA, helicopter and military traffic and the virtual helipads,
    /// edited from the buttons of the AI model database dialog.
    /// </summary>
    [Collection("program")]
    public class OfflineModelsTests
    {
        static Definitions Profile { get { return Definitions.Instance; } }

        static TreeNode Livery(TreeView tree, string title)
        {
            // A livery node's text is the title followed by " | ". Single fails if the title
            // appears at no livery or at more than one.
            return tree.Nodes.Cast<TreeNode>().SelectMany(c => c.Nodes.Cast<TreeNode>()).SelectMany(a => a.Nodes.Cast<TreeNode>()).Single(n => n.Text.StartsWith(title + " | "));
        }

        [Fact]
        public void ScanSimulatorListsTheLiveriesAndTheChosenOnesAreAddedToTheListsAndSaved()
        {
            SetUpSimulatorInstall();
            var db = OpenAircraftDatabase();
            var hm = Open(db, "bHelMil", "HeliMilitaryManager");
            try
            {
                App.Ui(() =>
                {
                    var tree = (TreeView)Find(hm, "treeView1");
                    ((Button)Find(hm, "buttonScan")).PerformClick();
                    Assert.Equal(new[] { "Airplanes", "Rotorcraft" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
                    // Superset allows the tree to hold more aircraft than those listed.
                    Assert.Superset(new HashSet<string> { "AI Airbus A320", "AI Boeing 737-800", "AI Boeing 747-400F", "AI F-16 Falcon" }, new HashSet<string>(tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text)));
                    // Each livery title is the node text up to " | ".
                    Assert.Superset(new HashSet<string>(StandInLiveries), new HashSet<string>(tree.Nodes.Cast<TreeNode>().SelectMany(c => c.Nodes.Cast<TreeNode>()).SelectMany(a => a.Nodes.Cast<TreeNode>()).Select(n => n.Text.Substring(0, n.Text.IndexOf(" | ")))));

                    tree.SelectedNode = Livery(tree, "AI Eurocopter EC135 ADAC");
                    Find(hm, "tbIcaoCode").Text = "EC35";
                    Find(hm, "tbIcaoPref").Text = "LS";
                    ((Button)Find(hm, "buttonAddModel")).PerformClick();
                    var heli = Profile.offlineDB.helicopters.Last();
                    Assert.Equal(new object[] { "AI Eurocopter EC135 ADAC", "EC35", "LS", false }, new object[] { heli.title, heli.icaoCode, heli.icaoPreference, heli.isMilitary });
                    Assert.Equal("AI Eurocopter EC135 ADAC", ((DataGridView)Find(hm, "dgvModels")).Rows.Cast<DataGridViewRow>().Last().Cells["title"].Value);

                    ((RadioButton)Find(hm, "rbMilitary")).PerformClick();
                    tree.SelectedNode = Livery(tree, "AI F-16 Falcon USAF");
                    Find(hm, "tbIcaoCode").Text = "F16";
                    Find(hm, "tbIcaoPref").Text = "";
                    ((CheckBox)Find(hm, "cbMilitary")).Checked = true;
                    ((Button)Find(hm, "buttonAddModel")).PerformClick();
                    Assert.Equal("AI F-16 Falcon USAF", Profile.offlineDB.militaryplanes.Last().title);
                    Assert.True(Profile.offlineDB.militaryplanes.Last().isMilitary);

                    // Click on the new (last) military row, right-click it, then "Delete"
                    var grid = (DataGridView)Find(hm, "dgvModels");
                    int count = Profile.offlineDB.militaryplanes.Count, last = grid.Rows.Count - 1;
                    // The current cell marks the last row as the one the context menu acts on.
                    grid.CurrentCell = grid.Rows[last].Cells[0];
                    // The handlers are raised directly with a right-button event on the last row,
                    // then the menu click.
                    Raise(hm, "dgvModels_CellMouseUp", grid, new DataGridViewCellMouseEventArgs(0, last, 5, 5, new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0)));
                    Raise(hm, "contextMenuStrip1_Click", grid, EventArgs.Empty);
                    Assert.Equal(count - 1, Profile.offlineDB.militaryplanes.Count);
                    Assert.DoesNotContain(Profile.offlineDB.militaryplanes, m => m.title == "AI F-16 Falcon USAF");
                    Assert.Equal(count - 1, grid.Rows.Count);
                });
                Close(hm, "bClose");

                // Saved with the profile; the offline traffic at LSZH now takes the helicopter.
                App.Ui(() => Profile.WriteXML());
                // The file must hold the helicopter and no longer hold the deleted military model.
                string saved = File.ReadAllText(Profile.offlineModelsFile);
                Assert.Contains("AI Eurocopter EC135 ADAC", saved);
                Assert.DoesNotContain("AI F-16 Falcon USAF", saved);
                Assert.Equal(new[] { "AI Eurocopter EC135 ADAC" }, App.Ui(() => Profile.GetHelicoptersByIcao("LSZH").Select(m => m.title).ToArray()));
            }
            finally { CloseDialogs(); }
        }

        [Fact]
        public void VirtualHelipadsEditedWhileConnectedAreTheOnesTheOfflineTrafficUses()
        {
            // Connect first, since the test checks edits made while the program is connected.
            App.Ui(() => ((Button)Find(App.Form, "buttonConnect")).PerformClick());
            Assert.True(App.WaitFor(() => Find(App.Form, "buttonDisconnect").Enabled));
            var db = OpenAircraftDatabase();
            try
            {
                // The helipad button must be enabled while connected.
                App.Ui(() => Assert.True(Find(db, "bVirtualHelipads").Enabled));
                var vp = Open(db, "bVirtualHelipads", "ManageVirtualPads");
                int pads = App.Ui(() => Profile.offlineDB.virtualHelipads.Count);
                App.Ui(() =>
                {
                    var grid = (DataGridView)Find(vp, "dgvPads");
                    Assert.Equal(pads, grid.Rows.Count);
                    ((Button)Find(vp, "bAdd")).PerformClick();
                    Assert.Equal(pads + 1, grid.Rows.Count);
                    // The one-second loop of the connected program reads the new pad at once.
                    var unused = Profile.offlineDB.virtualHelipads.Last().Node;
                    var row = grid.Rows[grid.Rows.Count - 1];
                    // Edits columns 0, 1, 2 and 4 of the new row. The other columns keep their
                    // defaults.
                    foreach (var edit in new[] { Tuple.Create(0, "lszx"), Tuple.Create(1, "47.40"), Tuple.Create(2, "8.60"), Tuple.Create(4, "90") })
                    {
                        grid.CurrentCell = row.Cells[edit.Item1];
                        // BeginEdit, setting the text and EndEdit commit the edit as a user would,
                        // so "lszx" is stored upper-cased, as the next assertion checks.
                        grid.BeginEdit(true);
                        grid.EditingControl.Text = edit.Item2;
                        grid.EndEdit();
                    }
                    Assert.Equal("LSZX", row.Cells[0].Value);
                });
                Close(vp, "bClose");
                // The edited pad must be the only one found around 47.41, 8.60.
                var near = App.Ui(() => Profile.GetVirtualHelipadsInRange(new GeoLocation(47.41, 8.60), 0, 5, null));
                var pad = Assert.Single(near);
                Assert.Equal("LSZX", pad.StrId);
                Assert.Equal(8.60, pad.Point.Longitude, 6);
                Assert.Equal(90, pad.Point.Heading, 6);
                // Closing the dialog has saved the pad to the offline models file.
                Assert.Contains("<icao>LSZX</icao>", File.ReadAllText(Profile.offlineModelsFile));

                vp = Open(db, "bVirtualHelipads", "ManageVirtualPads");
                App.Ui(() =>
                {
                    var grid = (DataGridView)Find(vp, "dgvPads");
                    // The new pad is the last row, so Delete removes only it and leaves the
                    // original count.
                    grid.CurrentCell = grid.Rows[grid.Rows.Count - 1].Cells[0];
                    ((Button)Find(vp, "bDelete")).PerformClick();
                    Assert.Equal(pads, grid.Rows.Count);
                });
                Close(vp, "bClose");
                // After the deletion, the search around the same point finds nothing.
                Assert.Empty(App.Ui(() => Profile.GetVirtualHelipadsInRange(new GeoLocation(47.41, 8.60), 0, 5, null)));
            }
            finally
            {
                CloseDialogs();
                // Disconnects and waits for Connect, so later tests start disconnected.
                App.Ui(() => ((Button)Find(App.Form, "buttonDisconnect")).PerformClick());
                App.WaitFor(() => Find(App.Form, "buttonConnect").Enabled);
            }
        }
    }
}
