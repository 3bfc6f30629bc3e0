/*
 * Turns on the separate LLTX path in the SimAiNetworked dialog, sets a remote path, and chooses
 * the local folder through a folder browser. It then writes a flight plan: the path it returns
 * uses the remote path, while the file itself lands in the local folder. Modal dialogs are opened
 * by posting clicks, and finally closes them and resets the three networked settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static BellaRia.Tests.ModelDialogs;

namespace BellaRia.Tests
{
    /// <summary>"Networked setup" of the AI model database dialog: where the flight plans go.</summary>
    [Collection("program")]
    public class NetworkedSetupTests
    {
        static Definitions Profile { get { return Definitions.Instance; } }

        [Fact]
        public void FlightPlansAreWrittenToTheLocalFolderAndHandedOnUnderTheRemotePath()
        {
            App.Start();
            string local = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "lltx-share");
            Directory.CreateDirectory(local);
            var db = OpenAircraftDatabase();
            try
            {
                var net = Open(db, "bSimAiNetworked", "SimAiNetworked");
                App.Ui(() =>
                {
                    // The remote path box stays disabled until the check box is checked.
                    Assert.False(Find(net, "tbRemotePath").Enabled);
                    ((CheckBox)Find(net, "cbLltxSeparate")).Checked = true;
                    Assert.True(Find(net, "tbRemotePath").Enabled);
                    Find(net, "tbRemotePath").Text = "/mnt/simpc/lltx";
                });
                // "Change" opens a folder browser; the folder is chosen in it.
                App.Form.BeginInvoke((Action)(() => ((Button)Find(net, "bChangeKml")).PerformClick()));
                Form browser = null;
                // The browser is found as any visible form that contains a TreeView, not by its
                // class name.
                Assert.True(App.WaitFor(() => (browser = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Controls.Cast<Control>().Any(c => c is TreeView))) != null));
                App.Ui(() =>
                {
                    // The dialog's private "owner" field gives the FolderBrowserDialog whose
                    // SelectedPath is set before OK is clicked.
                    var owner = (FolderBrowserDialog)browser.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(browser);
                    owner.SelectedPath = local;
                    browser.Controls.OfType<Button>().Single(b => b.Text.Replace("&", "") == "OK").PerformClick();
                });
                // The chosen folder appears in tbKMLPath once the browser has closed.
                Assert.True(App.WaitFor(() => Find(net, "tbKMLPath").Text == local));
                Close(net, "button1");

                var plan = App.Ui(() =>
                {
                    Assert.True(Profile.LltxIsNetworked);
                    var fp = new AiFlightPlan("LSZH", 47.4647, 8.5492, "LSGG", 46.2381, 6.1089, 24000);
                    // writePlanToFile returns the path that is handed on; the tuple carries it out
                    // of the UI call.
                    return Tuple.Create(fp.writePlanToFile(), fp.flightPlanFile);
                });
                Assert.StartsWith("/mnt/simpc/lltx/", plan.Item1);
                // The file name of the remote path, joined to the local folder, is where the file
                // must actually be.
                string written = Path.Combine(local, Path.GetFileName(plan.Item1));
                Assert.True(File.Exists(written));
                Assert.Contains("<DepartureID>LSZH</DepartureID>", File.ReadAllText(written));
            }
            finally
            {
                CloseDialogs();
                // Resets all three settings, so later tests write flight plans as before.
                App.Ui(() => { Profile.LltxIsNetworked = false; Profile.LltxRemotePath = ""; Profile.LltxLocalPath = ""; });
            }
        }
    }
}
