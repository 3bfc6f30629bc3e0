/*
 * Runs simulator-AI mode end to end: each test registers airports where needed, chooses a live
 * source together with rbSimAi, connects, and checks what the program asked SimConnect.StandIn to
 * create, the flight plan files it wrote and the departure and destination columns of the grid.
 * OpenSky data comes from a Python process started by StandInProcess.OpenSky, and RealTraffic data
 * from realtraffic/feeder.py on port 10747. Each test restores what it changed (parking time,
 * route type, fill-in, source button) in a finally block, because all program tests share one
 * running window.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using BellaRia.Database;
using LockheedMartin.Prepar3D.SimConnect;
using Xunit;
using static BellaRia.Tests.LiveTrafficTests;

namespace BellaRia.Tests
{
    /// <summary>Simulator-AI mode: live aircraft become simulator AI flights between airports of the airport DB.</summary>
    [Collection("program")]
    public class SimAiTrafficTests
    {
        /// <summary>Writes the airports of the stand-in's flights (LSZH is in the DB from the start).</summary>
        static void AddAirports()
        {
            App.Ui(() =>
            {
                var db = Definitions.Instance.rwDB;
                // EDDF and KJFK are added only when GetAirport finds none, so repeated runs in the
                // same program keep one entry each.
                foreach (var a in new[] { new AirportInformation { icao = "EDDF", latitude = 50.0333, longitude = 8.5706, altitude = 364, rwlength = 13000, numpark = 100, civillian = true },
                                          new AirportInformation { icao = "KJFK", latitude = 40.6398, longitude = -73.7789, altitude = 13, rwlength = 14000, numpark = 100, civillian = true } })
                    if (db.GetAirport(a.icao) == null) db.AddAirport(a);
            });
        }

        [Fact]
        public void OpenSkyFlightsBecomeSimulatorAiWithFlightPlans()
        {
            AddAirports();
            using (StandInProcess.OpenSky())
            {
                Choose("rbOpenSky", "rbSimAi");
                // The parking time is saved and set to 0 so a parked arrival is removed at once
                // rather than minutes later; finally puts the saved value back.
                decimal parkingTime = App.Ui(() => ((NumericUpDown)Find("nudParked")).Value);
                App.Ui(() => ((NumericUpDown)Find("nudParked")).Value = 0);
                Connect();
                try
                {
                    // A parked creation shows as AICreateParkedATCAircraft with the callsign
                    // directly followed by the airport LSZH.
                    Func<bool> parked = () => SimConnect.StandIn.CallLog.Any(c => c.StartsWith("AICreateParkedATCAircraft(\"") && c.Contains("\"DLH4AB\", \"LSZH\""));
                    // Up to 60 s, since both the enroute SWR18 and the parked DLH4AB must appear;
                    // on failure the message lists the grid.
                    Assert.True(App.WaitFor(() => GridNames().Contains("SWR18") && parked(), 60000), "grid: " + string.Join(",", GridNames()));
                    // EDDF -> LSZH, 14 NM from LSZH: created parked at its destination (above), and removed
                    // when its parking time (0 minutes) is up
                    string parkedId = ObjectOf("DLH4AB");
                    // With 0 minutes of parking, the parked object must get an AIRemoveObject
                    // entry that starts with its id.
                    Assert.True(App.WaitFor(() => SimConnect.StandIn.CallLog.Any(c => c.StartsWith("AIRemoveObject(" + parkedId + ","))));
                    var log = SimConnect.StandIn.CallLog;
                    // LSZH -> KJFK from the stand-in's flights: an enroute AI flight with a written flight plan
                    var swr = Regex.Match(log.First(c => c.Contains("\"SWR18\"")), "^AICreateEnrouteATCAircraft\\(\"[^\"]+\", \"SWR18\", 18, \"([^\"]+)\"");
                    Assert.True(swr.Success);
                    // Reading the captured path means the plan must still exist on disk.
                    string plan = File.ReadAllText(swr.Groups[1].Value);
                    Assert.Contains("<DepartureID>LSZH</DepartureID>", plan);
                    Assert.Contains("<DestinationID>KJFK</DestinationID>", plan);
                    var row = App.Ui(() => ((DataGridView)Find("dataGridView1")).Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[1].Value == "SWR18"));
                    // Columns 4 and 5 hold the airport names, here a name starting with Zurich for
                    // LSZH and one containing Kennedy for KJFK.
                    Assert.StartsWith("Zurich", row.Cells[4].Value.ToString());
                    Assert.Contains("Kennedy", row.Cells[5].Value.ToString());
                }
                finally { Disconnect(); App.Ui(() => ((NumericUpDown)Find("nudParked")).Value = parkingTime); }
            }
        }

        [Fact]
        public void RealTrafficFlightsBecomeSimulatorAiWhereTheFeedHasThem()
        {
            AddAirports();
            // FRA -> ZRH, 30 NM north of the user at FL200: an enroute flight, its plan position on
            // the leg through the reported position
            string file = Path.Combine(Path.GetTempPath(), "bellaria-i11-feed.csv");
            // One feed line written fresh on every run, so the feeder sends only SWR301.
            File.WriteAllText(file, "4B1A01,47.9600,8.5500,20000,0,180,300,SWR301,A320,HBJLB,FRA,ZRH\n");
            Choose("rbRealTraffic", "rbSimAi");
            // The feeder starts only after Waiting holds, so the program is already waiting when
            // the first data arrives.
            BeginConnect();
            try
            {
                Assert.True(App.WaitFor(Waiting));
                // The file path is quoted because the temp folder may contain spaces.
                using (StandInProcess.Start("realtraffic/feeder.py", 10747, "10747", "49003", "\"" + file + "\""))
                {
                    Assert.True(App.WaitFor(() => GridNames().Contains("SWR301"), 30000), "grid: " + string.Join(",", GridNames()));
                    Assert.Contains(SimConnect.StandIn.CallLog, c => c.StartsWith("AICreateEnrouteATCAircraft(") && c.Contains("\"SWR301\""));
                    var row = App.Ui(() => ((DataGridView)Find("dataGridView1")).Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[1].Value == "SWR301"));
                    Assert.StartsWith("Frankfurt", row.Cells[4].Value.ToString());
                    Assert.StartsWith("Zurich", row.Cells[5].Value.ToString());
                    // currentLoc is read from the program's liveAI list entry for SWR301.
                    var at = App.Ui(() => App.Form.aiHandler.liveAI.First(a => a.callsign == "SWR301").currentLoc);
                    // Feet are turned into NM through Definitions.NmInFeet; being within 3 NM of
                    // 47.96, 8.55 shows the flight was placed on its leg at the reported point,
                    // not at an airport.
                    Assert.InRange(GeoCalc.distanceFeet(at, new GeoLocation(47.96, 8.55)) / Definitions.NmInFeet, 0, 3);
                }
            }
            finally { Disconnect(); App.Ui(() => ((RadioButton)Find("rbOpenSky")).Checked = true); }
        }

        [Fact]
        public void LiveModeClosesTheRouteFinderAlthoughTheWaitWindowOpensAtOnce()
        {
            // RouteType is saved for finally; COMPLEX is set so that a RouteFinderSC window opens
            // once connected.
            var routing = App.Ui(() => Definitions.Instance.RouteType);
            Func<bool> finder = () => Application.OpenForms.OfType<BellaRia.OnlineClient.RouteFinderSC>().Any();
            App.Ui(() => Definitions.Instance.RouteType = ROUTING_TYPE.COMPLEX);
            Choose("rbRealTraffic", "rbSimAi");
            BeginConnect();
            try
            {
                Assert.True(App.WaitFor(Waiting));
                using (StandInProcess.Start("realtraffic/feeder.py", 10747))
                {
                    // Connected once the route finder is open and the wait window is gone.
                    Assert.True(App.WaitFor(() => finder() && !Waiting(), 30000));
                    // connected, Live traffic disconnects, waits and connects again: the finder is told
                    // to stop, and the wait window, modal, opens right after
                    App.Form.BeginInvoke((Action)(() => ((RadioButton)Find("rbLiveLive")).Checked = true));
                    // Up to 30 s for mode LIVE, an enabled Disconnect and no wait window: the
                    // reconnect has finished.
                    Assert.True(App.WaitFor(() => Definitions.Instance.mode == OPERATION_MODE.LIVE && Find("buttonDisconnect").Enabled && !Waiting(), 30000));
                    // Then up to 5 s more for every RouteFinderSC window to close.
                    Assert.True(App.WaitFor(() => !finder(), 5000), "the route finder is still open");
                }
            }
            finally
            {
                Disconnect();
                App.Ui(() => { Definitions.Instance.RouteType = routing; ((RadioButton)Find("rbOpenSky")).Checked = true; });
            }
        }

        [Fact]
        public void WithoutFillInOnlyFlightsBetweenKnownAirportsAreCreated()
        {
            AddAirports();
            using (StandInProcess.OpenSky())
            {
                Choose("rbOpenSky", "rbSimAi");
                // cbAllowFillIn is unchecked and its private click handler invoked, since setting
                // Checked in code raises no Click.
                App.Ui(() => { var c = (CheckBox)Find("cbAllowFillIn"); c.Checked = false; typeof(MainDialog).GetMethod("cbAllowFillIn_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(App.Form, new object[] { c, EventArgs.Empty }); });
                Connect();
                try
                {
                    // LSZH -> KJFK is flown; LEMD -> EKCH (neither in the airport DB) is not made up
                    Assert.True(App.WaitFor(() => GridNames().Contains("SWR18"), 30000), "grid: " + string.Join(",", GridNames()));
                    // Once SWR18 shows, 3 s more gives RYR81XQ time to be created if it were going
                    // to be.
                    System.Threading.Thread.Sleep(3000);
                    // Any AICreate entry naming RYR81XQ, whatever its kind, fails the test.
                    Assert.DoesNotContain(SimConnect.StandIn.CallLog, c => c.StartsWith("AICreate") && c.Contains("\"RYR81XQ\""));
                }
                finally
                {
                    Disconnect();
                    // Fill-in is turned back on through its handler as well, for the tests that
                    // follow.
                    App.Ui(() => { var c = (CheckBox)Find("cbAllowFillIn"); c.Checked = true; typeof(MainDialog).GetMethod("cbAllowFillIn_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(App.Form, new object[] { c, EventArgs.Empty }); });
                }
            }
        }
    }
}
