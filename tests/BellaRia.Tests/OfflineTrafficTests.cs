using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using BellaRia.Database;
using LockheedMartin.Prepar3D.SimConnect;
using Xunit;

namespace BellaRia.Tests
{
    /// <summary>Static parked aircraft and offline traffic at the airports of the scanned stand-in scenery.</summary>
    [Collection("program")]
    public class OfflineTrafficTests
    {
        static Control Find(string name) { return App.Form.Controls.Find(name, true).Single(); }

        static void SetChecked(string name, bool value)
        {
            var cb = (CheckBox)Find(name);
            if (cb.Checked == value) return;
            cb.Checked = value;
            typeof(MainDialog).GetMethod(name + "_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(App.Form, new object[] { null, EventArgs.Empty });
        }

        static string WaitForCall(Func<string, bool> match, int ms = 40000)
        {
            string found = null;
            App.WaitFor(() => (found = SimConnect.StandIn.CallLog.FirstOrDefault(match)) != null, ms);
            Assert.True(found != null, "no such simulator call");
            return found;
        }

        static double Number(string call, string field)
        {
            return double.Parse(Regex.Match(call, field + @"=([-0-9.E]+)").Groups[1].Value, CultureInfo.InvariantCulture);
        }

        static void Connect()
        {
            App.Ui(() => ((Button)Find("buttonConnect")).PerformClick());
            Assert.True(App.WaitFor(() => Find("buttonDisconnect").Enabled));
        }

        static void Disconnect()
        {
            App.Ui(() => { if (Find("buttonDisconnect").Enabled) ((Button)Find("buttonDisconnect")).PerformClick(); });
            Assert.True(App.WaitFor(() => Find("buttonConnect").Enabled));
        }

        [Fact]
        public void StaticAircraftParkOnTheGateTeeOfTheirAirlineAndGoPast30Nm()
        {
            SceneryTests.Scan();
            decimal percentage = 0;
            bool wasOn = false;
            App.Ui(() =>
            {
                // a model of the gates' airline, as the AI model database maps it
                Definitions.Instance.AddModelToDataBase("SWR A320", "Swiss", "Swiss", "SWR A320 Model", "A320", "SWR", "GATE");
                percentage = ((NumericUpDown)Find("nudStaticCount")).Value;
                wasOn = ((CheckBox)Find("cbStaticAc")).Checked;
                ((NumericUpDown)Find("nudStaticCount")).Value = 100;
                SetChecked("cbHeliMil", false);
                SetChecked("cbStaticAc", true);
            });
            SimConnect.StandIn.ClearCallLog();
            Connect();
            try
            {
                string created = WaitForCall(c => c.StartsWith("AICreateSimulatedObject(\"SWR A320 Model\"") && c.Contains("CREATE_STATIC_AIRCRAFT"));
                string id = Regex.Match(created, @"-> object (\d+)").Groups[1].Value;
                string moved = WaitForCall(c => c.StartsWith("SetDataOnSimObject(REPOSITION_STRUCT, " + id + ","));
                var at = new GeoLocation(Number(moved, "latitude"), Number(moved, "longitude"));
                // the stand-in's models span 100 ft: on a gate of 25 m radius that is the third tee (8 m)
                var gates = App.Ui(() => Definitions.Instance.rwDB.GetGatesForAirport("LSZH"));
                Assert.Contains(gates, g => g.airlineCodes.Contains("SWR")
                    && GeoCalc.distanceFeet(at, GeoCalc.FindPointAtDistanceFrom(new GeoLocation(g.latitude, g.longitude), g.heading, g.teeOffset_3 * Definitions.MetersInFeet / Definitions.NmInFeet)) < 2);

                // the user flies 40 NM away: the static aircraft is removed
                SimConnect.StandIn.SetUserPosition(48.125, 8.5556, 5000, 0, false);
                WaitForCall(c => c == "AIRemoveObject(" + id + ", NO_REQUEST)");
            }
            finally
            {
                Disconnect();
                SimConnect.StandIn.SetUserPosition(47.4582, 8.5556, 1416, 160, true);
                App.Ui(() => { ((NumericUpDown)Find("nudStaticCount")).Value = percentage; SetChecked("cbStaticAc", wasOn); });
            }
        }
        [Fact]
        public void OfflineTrafficParksAtTheAirportsDispatchesWithAFlightPlanAndPlacesVirtualPads()
        {
            SceneryTests.Scan();
            var pad = new BellaRia.OfflineTraffic.VirtualHelipad { icao = "ZH01", latitude = 47.43, longitude = 8.50, headingDegrees = 90, showPadObject = true };
            bool staticOn = false, offlineOn = false;
            App.Ui(() =>
            {
                // a virtual helipad near the user, as ManageVirtualPads adds one
                Definitions.Instance.offlineDB.virtualHelipads.Add(pad);
                staticOn = ((CheckBox)Find("cbStaticAc")).Checked;
                offlineOn = ((CheckBox)Find("cbHeliMil")).Checked;
                SetChecked("cbStaticAc", false);
                SetChecked("cbHeliMil", true);
            });
            SimConnect.StandIn.ClearCallLog();
            Connect();
            try
            {
                WaitForCall(c => c.StartsWith("AICreateSimulatedObject(\"LLTX_Helipad_Concrete\", {Latitude=47.43 Longitude=8.5 "));
                WaitForCall(c => c.StartsWith("AICreateParkedATCAircraft(") && c.Contains("\"LSMD\", CREATE_OFFLINE_AIRCRAFT"));
                WaitForCall(c => c.StartsWith("AICreateParkedATCAircraft(") && c.Contains("\"LSZH\", CREATE_OFFLINE_AIRCRAFT"));

                // the one-second loop dispatches a parked aircraft at random: take that step now
                AiAircraft parked = null;
                Assert.True(App.WaitFor(() => (parked = App.Form.aiHandler.offlineTraffic.FirstOrDefault(a => a.trafficState == TRAFFICSTATE.OUTBOUND && !a.isHelicopter && a.objectId != 0 && a.objectId != Definitions.createId)) != null));
                string plan = null;
                App.Ui(() =>
                {
                    parked.trafficState = TRAFFICSTATE.ENROUTE;
                    App.Form.aiHandler.DispatchOfflineTrafficOutbound(parked);
                    string call = SimConnect.StandIn.CallLog.LastOrDefault(c => c.StartsWith("AISetAircraftFlightPlan(" + parked.objectId + ", "));
                    Assert.NotNull(call);
                    plan = Regex.Match(call, "\"(.*)\"").Groups[1].Value;
                    plan = System.IO.File.Exists(plan) ? plan : plan + ".pln";
                    Assert.Contains("<DepartureID>" + parked.fromICAO.Substring(0, 4), System.IO.File.ReadAllText(plan));
                });
            }
            finally
            {
                Disconnect();
                App.Ui(() =>
                {
                    Definitions.Instance.offlineDB.virtualHelipads.Remove(pad);
                    SetChecked("cbHeliMil", offlineOn);
                    SetChecked("cbStaticAc", staticOn);
                });
            }
        }
    }
}
