/*
 * Checks the live-traffic filters of the main window: each test serves the four aircraft of
 * Aircraft through the OpenSky process, sets filter controls by clicks or private handlers,
 * connects, and reads which callsigns SimConnect.StandIn was asked to create or remove. Rounds
 * within a test disconnect and clear the call log first, so Created sees only that round's
 * creates. Every test puts its controls and the user position back in finally, since all program
 * tests share one window.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using LockheedMartin.Prepar3D.SimConnect;
using Xunit;
using static BellaRia.Tests.LiveTrafficTests;

namespace BellaRia.Tests
{
    /// <summary>The live-traffic filters of the main window, against the OpenSky stand-in with aircraft of this file.</summary>
    [Collection("program")]
    public class TrafficFilterTests
    {
        // near the user (47.4582,8.5556, 1416 ft on the ground): 300 ft, 4000 ft, 20000 ft, and 20000 ft 46 NM away
        const string Aircraft =
            "aa0001,SWR101,Switzerland,47.5000,8.6000,91,false,70,90,0,,,\n" +
            "aa0002,SWR102,Switzerland,47.5500,8.4500,1220,false,120,0,0,,,\n" +
            "aa0003,SWR103,Switzerland,47.3500,8.7000,6100,false,200,180,0,,,\n" +
            "aa0004,SWR104,Switzerland,48.1000,9.2000,6100,false,200,45,0,,,\n";

        static StandInProcess OpenSky()
        {
            // The four aircraft go to a temp file, which the OpenSky process serves in place of
            // its default data.
            string file = Path.Combine(Path.GetTempPath(), "bellaria-i4-filters.csv");
            File.WriteAllText(file, Aircraft);
            return StandInProcess.OpenSky(file);
        }

        /// <summary>
        /// Calls the protected Control.OnClick, which raises Click and, for a CheckBox with
        /// AutoCheck, toggles it as a user click would.
        /// </summary>
        static void Click(Control c) { typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { EventArgs.Empty }); }

        /// <summary>
        /// Invokes a private MainDialog handler with a null sender.
        /// </summary>
        static void Handler(string name) { typeof(MainDialog).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(App.Form, new object[] { null, EventArgs.Empty }); }

        /// <summary>Connects, waits until the aircraft named are listed and a fetch more has passed, and returns the callsigns created.</summary>
        static string[] Created(params string[] listed)
        {
            Connect();
            Assert.True(App.WaitFor(() => listed.All(GridNames().Contains), 30000), "grid: " + string.Join(",", GridNames()));
            // One more fetch may pass in 1.5 s, so aircraft meant to stay out have had their
            // chance to be created.
            Thread.Sleep(1500);
            // Group 1 is the second quoted argument, the callsign: AICreateNonATCAircraft("model",
            // "SWR101", ... gives SWR101.
            return SimConnect.StandIn.CallLog.Where(c => c.StartsWith("AICreateNonATCAircraft(")).Select(c => Regex.Match(c, "\"[^\"]*\", \"([^\"]*)\"").Groups[1].Value).ToArray();
        }

        [Fact]
        public void AglLimitTakeOffAndQnhDecideWhichLowAircraftAreCreatedAndWhere()
        {
            using (OpenSky())
            {
                try
                {
                    Choose("rbOpenSky", "rbLiveLive");
                    // QNH 1000 and an AGL limit of 0 let every aircraft through and shift reported
                    // altitudes by the pressure difference.
                    App.Ui(() => { ((NumericUpDown)Find("nudQnH")).Value = 1000; ((NumericUpDown)Find("nudAltAgl")).Value = 0; });
                    // Clicked only when unchecked, so the click can never turn take-off off.
                    App.Ui(() => { if (!((CheckBox)Find("cbTakeOff")).Checked) Click(Find("cbTakeOff")); });
                    var created = Created("SWR102");
                    Assert.Contains("SWR101", created);
                    // baro altitude 1220 m = 4003 ft, plus 363 ft for QNH 1000 hPa
                    Assert.Matches("\"SWR102\", \\{Latitude=47\\.55\\d* Longitude=8\\.45\\d* Altitude=436[56] ", SimConnect.StandIn.CallLog.First(c => c.Contains("\"SWR102\"")));
                    Disconnect();

                    // without take-off, nothing at or below 400 ft (306 ft at QNH 1013)
                    App.Ui(() => { Click(Find("cbTakeOff")); ((NumericUpDown)Find("nudQnH")).Value = 1013; });
                    Assert.False(Definitions.Instance.LiveTakeOff);
                    SimConnect.StandIn.ClearCallLog();
                    // Waiting for SWR102 and SWR103 makes the round complete; SWR101 at 91 m must
                    // stay out.
                    created = Created("SWR102", "SWR103");
                    Assert.DoesNotContain("SWR101", created);
                    Disconnect();

                    // nothing below the AGL limit
                    App.Ui(() => ((NumericUpDown)Find("nudAltAgl")).Value = 5000);
                    // An AGL limit of 5000 disables cbTakeOff.
                    Assert.False(App.Ui(() => Find("cbTakeOff").Enabled));
                    SimConnect.StandIn.ClearCallLog();
                    // Only SWR103 at 6100 m is expected; SWR101 and SWR102 lie under the limit.
                    created = Created("SWR103");
                    Assert.DoesNotContain("SWR102", created);
                    Assert.DoesNotContain("SWR101", created);
                }
                finally
                {
                    Disconnect();
                    // Restores QNH 1013, AGL 200 and take-off on.
                    App.Ui(() => { ((NumericUpDown)Find("nudQnH")).Value = 1013; ((NumericUpDown)Find("nudAltAgl")).Value = 200; if (!((CheckBox)Find("cbTakeOff")).Checked) Click(Find("cbTakeOff")); });
                }
            }
        }

        [Fact]
        public void AutoRangeShrinksTheRangeAndAircraftOutsideItAreRemoved()
        {
            using (OpenSky())
            {
                try
                {
                    Choose("rbOpenSky", "rbLiveLive");
                    // Range 80 through its scroll handler, so SWR104 at 46 NM is fetched before
                    // auto range is tried.
                    App.Ui(() => { ((TrackBar)Find("trBRange")).Value = 80; Handler("trBRange_Scroll"); Definitions.Instance.MainRefreshClock = 1; });
                    Created("SWR103", "SWR104");
                    string far = ObjectOf("SWR104");
                    // on the ground the auto range is 15 NM: SWR104 (46 NM) is no longer fetched and is removed
                    App.Ui(() => Click(Find("cbAutoRange")));
                    // Both the trackbar and RadarRange must read 15.
                    Assert.True(App.WaitFor(() => ((TrackBar)Find("trBRange")).Value == 15 && Definitions.Instance.RadarRange == 15));
                    // Up to 45 s for SWR104 to leave the grid.
                    Assert.True(App.WaitFor(() => !GridNames().Contains("SWR104"), 45000));
                    // The log is joined with line breaks so one Contains covers every entry; the
                    // trailing comma pins the exact id.
                    Assert.Contains("AIRemoveObject(" + far + ",", string.Join("\n", SimConnect.StandIn.CallLog));
                    Assert.Contains("SWR103", GridNames());
                }
                finally
                {
                    Disconnect();
                    App.Ui(() => { if (((CheckBox)Find("cbAutoRange")).Checked) Click(Find("cbAutoRange")); ((TrackBar)Find("trBRange")).Value = 80; Handler("trBRange_Scroll"); });
                }
            }
        }

        [Fact]
        public void LowAltitudeLimitLeavesOutTrafficFarBelowTheUser()
        {
            using (OpenSky())
            {
                try
                {
                    Choose("rbOpenSky", "rbLiveLive");
                    // The user goes to 30000 ft; finally puts it back at 1416 ft with true as the
                    // last argument.
                    SimConnect.StandIn.SetUserPosition(47.4582, 8.5556, 30000, 160, false);
                    App.Ui(() => Click(Find("cbLowAltLimit")));
                    // 15000 ft below the user at 30000 ft: SWR102 at 4000 ft stays out, SWR103 at 20000 ft comes in
                    var created = Created("SWR103");
                    // SWR102 at 1220 m, about 4000 ft, lies more than 15000 ft below the user.
                    Assert.DoesNotContain("SWR102", created);
                }
                finally
                {
                    Disconnect();
                    SimConnect.StandIn.SetUserPosition(47.4582, 8.5556, 1416, 160, true);
                    App.Ui(() => { if (((CheckBox)Find("cbLowAltLimit")).Checked) Click(Find("cbLowAltLimit")); });
                }
            }
        }

        [Fact]
        public void SuspendWhenUnfocusedFreezesTheGridUntilTheWindowIsActiveAgain()
        {
            Choose("rbNoDatasource", "rbLiveLive");
            try
            {
                App.Ui(() => ((CheckBox)Find("cbSuspend")).Checked = true);
                Connect();
                var grid = Find("dataGridView1");
                // The protected OnDeactivate and OnActivated are invoked by reflection, so focus
                // changes without another window taking it.
                App.Ui(() => typeof(Form).GetMethod("OnDeactivate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(App.Form, new object[] { EventArgs.Empty }));
                Assert.False(App.Ui(() => grid.Enabled));
                // While deactivated the grid is disabled and the suspended flag is set.
                Assert.True(App.Form.suspended);
                App.Ui(() => typeof(Form).GetMethod("OnActivated", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(App.Form, new object[] { EventArgs.Empty }));
                Assert.True(App.Ui(() => grid.Enabled));
                Assert.False(App.Form.suspended);
            }
            finally
            {
                Disconnect();
                App.Ui(() => ((CheckBox)Find("cbSuspend")).Checked = false);
                App.Ui(() => ((RadioButton)Find("rbOpenSky")).Checked = true);
            }
        }

        [Fact]
        public void RemoveDefaultModelsCreatesOnlyAircraftWithAModelFromTheModelDatabase()
        {
            const string model = "Stand-in A320 Swiss";
            App.Ui(() =>
            {
                // The model is added only when none of that name exists, so repeated runs keep one
                // entry.
                if (!Definitions.Instance.aiDB.models.Any(m => m.modelName == model))
                    Definitions.Instance.aiDB.models.Add(new AiModel("StandIn A320", model, "Swiss International Air Lines", "", "") { typeMappings = new System.Collections.Generic.List<string> { "A320" }, airlineMapping = "SWR" });
            });
            Choose("rbRealTraffic", "rbLiveLive");
            App.Ui(() => ((CheckBox)Find("cbRemoveDefault")).Checked = true);
            BeginConnect();
            try
            {
                // The feeder starts only after Waiting holds.
                Assert.True(App.WaitFor(Waiting));
                using (StandInProcess.Start("realtraffic/feeder.py", 10747))
                {
                    // the feeder's A320 of SWR gets the model DB's model; its A321, B738 and A319 would get default models
                    Assert.True(App.WaitFor(() => GridNames().Contains("SWR22"), 30000), "grid: " + string.Join(",", GridNames()));
                    // 3 s after SWR22 appears, so any other aircraft would have been created by
                    // then.
                    Thread.Sleep(3000);
                    // The create must name the aiDB model as first argument and SWR22 as callsign.
                    Assert.Contains(SimConnect.StandIn.CallLog, c => c.StartsWith("AICreateNonATCAircraft(\"" + model + "\", \"SWR22\""));
                    // No AICreate of any kind may name the other three callsigns.
                    Assert.DoesNotContain(SimConnect.StandIn.CallLog, c => c.StartsWith("AICreate") && (c.Contains("\"DLH5CX\"") || c.Contains("\"RYR2JK\"") || c.Contains("\"EZY22TB\"")));
                }
            }
            finally
            {
                Disconnect();
                // Default models are allowed again and the source set back to OpenSky.
                App.Ui(() => { ((CheckBox)Find("cbRemoveDefault")).Checked = false; ((RadioButton)Find("rbOpenSky")).Checked = true; });
            }
        }
    }
}
