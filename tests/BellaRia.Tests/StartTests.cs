/*
 * Checks the main window just after start: the named controls are visible, non-empty and inside
 * the client area, only Connect of the two connection buttons is enabled, and a Connect click
 * against SimConnect.StandIn reaches the connected state and back.
 */
using System.Linq;
using System.Windows.Forms;
using LockheedMartin.Prepar3D.SimConnect;
using Xunit;

namespace BellaRia.Tests
{
    [Collection("program")]
    public class StartTests
    {
        /// <summary>
        /// searchAllChildren true finds nested controls; Single fails on a missing or repeated
        /// name.
        /// </summary>
        static Control Find(string name) { return App.Form.Controls.Find(name, true).Single(); }

        [Fact]
        public void MainWindowOpensWithItsControlsLaidOut()
        {
            App.Ui(() =>
            {
                var form = App.Form;
                Assert.True(form.Visible);
                foreach (var name in new[] { "buttonConnect", "buttonDisconnect", "buttonClose", "rbOpenSky", "rbRealTraffic", "rbLiveLive", "rbSimAi", "trBRange", "dataGridView1" })
                {
                    var c = Find(name);
                    Assert.True(c.Visible, name);
                    Assert.True(c.Width > 0 && c.Height > 0, name);
                    // The control's rectangle goes to screen and then to form client coordinates,
                    // so nesting in panels does not matter.
                    Assert.True(form.ClientRectangle.Contains(form.RectangleToClient(c.RectangleToScreen(c.ClientRectangle))), name + " lies outside the window");
                }
                Assert.Equal("Connect", Find("buttonConnect").Text);
                Assert.True(Find("buttonConnect").Enabled);
                Assert.False(Find("buttonDisconnect").Enabled);
            });
        }

        [Fact]
        public void ConnectReachesTheConnectedStateWithTheStandIn()
        {
            App.Ui(() => ((Button)Find("buttonConnect")).PerformClick());
            // Connected means Connect disabled and Disconnect enabled.
            Assert.True(App.WaitFor(() => !Find("buttonConnect").Enabled && Find("buttonDisconnect").Enabled));
            Assert.Contains(SimConnect.StandIn.CallLog, c => c.StartsWith("RequestDataOnSimObject"));
            App.Ui(() => ((Button)Find("buttonDisconnect")).PerformClick());
            Assert.True(App.WaitFor(() => Find("buttonConnect").Enabled && !Find("buttonDisconnect").Enabled));
        }
    }
}
