/*
 * Drives the main dialog through its controls and private handlers, connects to the simulator, and
 * checks the simulator's recorded call log for static parked aircraft and offline traffic. Each
 * test saves the options it changes on the UI thread, then sets them. It clears the call log
 * before Connect, so every match belongs to that session. After Disconnect, a finally block
 * restores the saved options. The tests share the "program" collection, so they run one at a time
 * against the same form.
 */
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
        /// <summary>
        /// Searches nested containers too; Single throws unless exactly one control in the whole
        /// form has that name.
        /// </summary>
        static Control Find(string name) { return App.Form.Controls.Find(name, true).Single(); }

        static void SetChecked(string name, bool value)
        {
            var cb = (CheckBox)Find(name);
            // Only a real change runs the handler, so restoring a box to the value it already
            // holds does nothing.
            if (cb.Checked == value) return;
            cb.Checked = value;
            // Setting Checked in code does not raise Click. The non-public handler named after the
            // box plus "_Click" is therefore found by reflection and called with a null sender.
            typeof(MainDialog).GetMethod(name + "_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(App.Form, new object[] { null, EventArgs.Empty });
        }

        /// <summary>
        /// The caller's line number goes into the failure message, so a timed-out wait points at
        /// the test line that made it.
        /// </summary>
        static string WaitForCall(Func<string, bool> match, int ms = 40000, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
        {
            string found = null;
            // found is assigned inside the condition, so the first matching entry is kept once
            // polling stops, for up to ms milliseconds.
            App.WaitFor(() => (found = SimConnect.StandIn.CallLog.FirstOrDefault(match)) != null, ms);
            Assert.True(found != null, "no such simulator call (line " + line + ")");
            return found;
        }

        static double Number(string call, string field)
        {
            // Reads name=number, allowing minus, dot and E exponents, with the invariant culture
            // so the dot parses on any locale; "latitude=47.4582" gives 47.4582. A missing field
            // leaves the group empty, and Parse throws.
            return double.Parse(Regex.Match(call, field + @"=([-0-9.E]+)").Groups[1].Value, CultureInfo.InvariantCulture);
        }

        static void Connect() { SceneryTests.Connect(); }

        static void Disconnect() { SceneryTests.Disconnect(); }

        [Fact]
        public void StaticAircraftParkOnTheGateTeeOfTheirAirlineOrStayOnTheirPadAndGoPast30Nm()
        {
            SceneryTests.Scan();
            // Hold the user's count and checkbox so the finally block can put them back.
            decimal percentage = 0;
            bool wasOn = false;
            App.Ui(() =>
            {
                // a model of the gates' airline, as the AI model database maps it
                Definitions.Instance.AddModelToDataBase("SWR A320", "Swiss", "Swiss", "SWR A320 Model", "A320", "SWR", "GATE");
                percentage = ((NumericUpDown)Find("nudStaticCount")).Value;
                wasOn = ((CheckBox)Find("cbStaticAc")).Checked;
                ((NumericUpDown)Find("nudStaticCount")).Value = 100;
                // Offline traffic off and static aircraft on, so this session's created objects
                // come from the static option.
                SetChecked("cbHeliMil", false);
                SetChecked("cbStaticAc", true);
            });
            // Calls logged by earlier tests would otherwise satisfy the waits below.
            SimConnect.StandIn.ClearCallLog();
            Connect();
            try
            {
                // the first of them that finds a free gate (gates of earlier sessions may still be taken)
                Func<string, bool> created = c => c.StartsWith("AICreateSimulatedObject(\"SWR A320 Model\"") && c.Contains("CREATE_STATIC_AIRCRAFT");
                // A reposition counts only if its object id, the second comma-separated part, was
                // returned by a static create of this model. For example,
                // "SetDataOnSimObject(REPOSITION_STRUCT, 12, ..." matches a create ending in "->
                // object 12\")".
                string moved = WaitForCall(c => c.StartsWith("SetDataOnSimObject(REPOSITION_STRUCT, ")
                    && SimConnect.StandIn.CallLog.Where(created).Any(k => k.EndsWith("-> object " + c.Split(',')[1].Trim() + "\")")));
                string id = moved.Split(',')[1].Trim();
                var at = new GeoLocation(Number(moved, "latitude"), Number(moved, "longitude"));
                // the stand-in's models span 100 ft: on a gate of 25 m radius that is the third tee (8 m)
                var gates = App.Ui(() => Definitions.Instance.rwDB.GetGatesForAirport("LSZH"));
                // The placed point must lie within 2 ft of a gate with the airline's code, moved
                // along the gate heading by its third tee offset. The offset is in meters, so it
                // is turned into feet and then into NM, the unit FindPointAtDistanceFrom is given
                // here.
                Assert.Contains(gates, g => g.airlineCodes.Contains("SWR")
                    && GeoCalc.distanceFeet(at, GeoCalc.FindPointAtDistanceFrom(new GeoLocation(g.latitude, g.longitude), g.heading, g.teeOffset_3 * Definitions.MetersInFeet / Definitions.NmInFeet)) < 2);
                // a model whose pushback contact (in feet) lies 100 ft back is placed 100 ft back
                var tee = new Node { Point = new GeoLocation(47.45, 8.55) { Heading = 90 }, Radius = 20 };
                // With a tee facing east and a contact 100 ft back, the returned parking point
                // must be 99 to 101 ft from the tee point.
                Assert.InRange(GeoCalc.distanceFeet(tee.Point, (GeoLocation)Sim.Call("GetParkingPoint", tee, 0.0, 100.0)), 99, 101);
                // a helicopter static made for the LSZH helipad stays there, and the pad records it
                Node pad = null;
                // Polls until some LSZH helipad has a nonzero OccupiedById, the test's sign of an
                // occupied pad.
                Assert.True(App.WaitFor(() => (pad = ((Map)Sim.Call("GetAirportMap", "LSZH")).Helipads.FirstOrDefault(n => n.OccupiedById != 0)) != null), "no static on the LSZH pad");
                Assert.True(pad.Static);
                // The occupant must be an object made by a static create, and it must not have
                // been removed afterwards.
                Assert.Contains(SimConnect.StandIn.CallLog, c => c.EndsWith("CREATE_STATIC_AIRCRAFT, \"-> object " + pad.OccupiedById + "\")"));
                Assert.DoesNotContain(SimConnect.StandIn.CallLog, c => c.StartsWith("AIRemoveObject(" + pad.OccupiedById + ","));

                // the user flies 40 NM away: the static aircraft is removed
                SimConnect.StandIn.SetUserPosition(48.125, 8.5556, 5000, 0, false);
                // 48.125 N is about two thirds of a degree, roughly 40 NM, north of the start.
                // Only the gate aircraft's removal is awaited.
                WaitForCall(c => c == "AIRemoveObject(" + id + ", NO_REQUEST)");
            }
            finally
            {
                Disconnect();
                // Returns the user to the starting position so later tests in the collection begin
                // there.
                SimConnect.StandIn.SetUserPosition(47.4582, 8.5556, 1416, 160, true);
                App.Ui(() => { ((NumericUpDown)Find("nudStaticCount")).Value = percentage; SetChecked("cbStaticAc", wasOn); });
            }
        }
        [Fact]
        public void OfflineTrafficParksAtTheAirportsDispatchesWithAFlightPlanAndPlacesVirtualPads()
        {
            SceneryTests.Scan();
            // With showPadObject set, a helipad model is expected at the pad's coordinates once
            // connected.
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
                // The logged longitude drops the trailing zero, so 8.50 appears as 8.5.
                WaitForCall(c => c.StartsWith("AICreateSimulatedObject(\"LLTX_Helipad_Concrete\", {Latitude=47.43 Longitude=8.5 "));
                // military traffic at LSMD and GA traffic at LSZH: parked for departure (made in the
                // simulator at once) or waiting for an inbound flight
                Assert.True(App.WaitFor(() => new[] { "LSMD", "LSZH" }.All(icao => App.Form.aiHandler.offlineTraffic.Any(a => !a.isHelicopter && a.fromICAO.StartsWith(icao)))));
                var log = SimConnect.StandIn.CallLog;
                // Every outbound fixed-wing aircraft must have had a parked ATC aircraft created
                // at its departure code.
                foreach (var a in App.Ui(() => App.Form.aiHandler.offlineTraffic.Where(a => a.trafficState == TRAFFICSTATE.OUTBOUND && !a.isHelicopter).ToList()))
                    Assert.Contains(log, c => c.StartsWith("AICreateParkedATCAircraft(\"" + a.title + "\", ") && c.Contains("\"" + a.fromICAO.Substring(0, 4) + "\", CREATE_OFFLINE_AIRCRAFT"));

                // the one-second loop dispatches at random: take that step now for one of them
                AiAircraft ai = null;
                // An outbound aircraft qualifies only with an objectId other than 0 and
                // Definitions.createId, because its plan call is looked up by that id.
                Assert.True(App.WaitFor(() => (ai = App.Form.aiHandler.offlineTraffic.FirstOrDefault(a => !a.isHelicopter && (a.trafficState == TRAFFICSTATE.INBOUND
                    || a.trafficState == TRAFFICSTATE.OUTBOUND && a.objectId != 0 && a.objectId != Definitions.createId))) != null));
                App.Ui(() =>
                {
                    string icao = ai.fromICAO.Substring(0, 4), call;
                    if (ai.trafficState == TRAFFICSTATE.OUTBOUND)
                    {
                        // The state is changed before dispatching, as the loop's own step would,
                        // and then the newest plan call for this aircraft is read.
                        ai.trafficState = TRAFFICSTATE.ENROUTE;
                        App.Form.aiHandler.DispatchOfflineTrafficOutbound(ai);
                        call = SimConnect.StandIn.CallLog.LastOrDefault(c => c.StartsWith("AISetAircraftFlightPlan(" + ai.objectId + ", "));
                    }
                    else
                    {
                        ai.trafficState = TRAFFICSTATE.LANDING;
                        App.Form.aiHandler.DispatchOfflineTrafficInbound(ai);
                        call = SimConnect.StandIn.CallLog.LastOrDefault(c => c.StartsWith("AICreateEnrouteATCAircraft(") && c.Contains("\"" + ai.callsign + "\""));
                    }
                    Assert.NotNull(call);
                    // The plan path is the first quoted string starting with a slash. If no file
                    // exists there, ".pln" is added, and the plan must name the departure airport
                    // in an ID element.
                    string plan = Regex.Match(call, "\"(/[^\"]*)\"").Groups[1].Value;
                    plan = System.IO.File.Exists(plan) ? plan : plan + ".pln";
                    Assert.Contains("ID>" + icao + "</", System.IO.File.ReadAllText(plan));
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
        static void RightClick(string checkBox, string handler)
        {
            // BeginInvoke posts the handler without waiting, so the test can go on and find the
            // dialog it opens. The right button is passed with the checkbox as sender.
            App.Form.BeginInvoke((Action)(() => typeof(MainDialog).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(App.Form, new object[] { Find(checkBox), new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0) })));
        }

        [Fact]
        public void RightClickChoicesTakeStaticAirlinesFromTrafficAndLeaveOutMilitaryAndHelicopters()
        {
            SceneryTests.Scan();
            bool byGateCodes = true, staticOn = false, offlineOn = false;
            decimal percentage = 0, mil = 0, heli = 0;
            App.Ui(() =>
            {
                Definitions.Instance.AddModelToDataBase("SWR A320", "Swiss", "Swiss", "SWR A320 Model", "A320", "SWR", "GATE");
                // Saved because the dialogs below change these values, and the finally block puts
                // them back.
                byGateCodes = Definitions.Instance.StaticByGateCodes;
                staticOn = ((CheckBox)Find("cbStaticAc")).Checked;
                offlineOn = ((CheckBox)Find("cbHeliMil")).Checked;
                percentage = ((NumericUpDown)Find("nudStaticCount")).Value;
            });
            RightClick("cbStaticAc", "cbStaticAc_MouseDown");
            // In the ParkingSourceChoice form, rbTraffic picks the traffic source and button1
            // confirms it.
            Assert.True(App.WaitFor(() => Application.OpenForms.OfType<BellaRia.Helpers.ParkingSourceChoice>().Any()));
            App.Ui(() =>
            {
                var choice = Application.OpenForms.OfType<BellaRia.Helpers.ParkingSourceChoice>().Single();
                ((RadioButton)choice.Controls.Find("rbTraffic", true)[0]).PerformClick();
                ((Button)choice.Controls.Find("button1", true)[0]).PerformClick();
            });
            RightClick("cbHeliMil", "cbHeliMil_MouseClick");
            Assert.True(App.WaitFor(() => Application.OpenForms.OfType<BellaRia.OfflineTraffic.OfflineTrafficPercentages>().Any()));
            App.Ui(() =>
            {
                var shares = Application.OpenForms.OfType<BellaRia.OfflineTraffic.OfflineTrafficPercentages>().Single();
                // The old shares are kept before both are set to zero, so no military or
                // helicopter offline aircraft are expected.
                mil = ((NumericUpDown)shares.Controls.Find("nudMilPerc", true)[0]).Value;
                heli = ((NumericUpDown)shares.Controls.Find("nudHeliPerc", true)[0]).Value;
                ((NumericUpDown)shares.Controls.Find("nudMilPerc", true)[0]).Value = 0;
                ((NumericUpDown)shares.Controls.Find("nudHeliPerc", true)[0]).Value = 0;
                ((Button)shares.Controls.Find("bClose", true)[0]).PerformClick();
                ((NumericUpDown)Find("nudStaticCount")).Value = 100;
                SetChecked("cbStaticAc", true);
                SetChecked("cbHeliMil", true);
            });
            SimConnect.StandIn.ClearCallLog();
            Connect();
            try
            {
                // Choosing the traffic source must have cleared StaticByGateCodes.
                App.Ui(() => Assert.False(Definitions.Instance.StaticByGateCodes));
                // the first pass over the airports in range runs in the first one-second loop, which
                // begins with the airport list request: wait for the second loop
                Assert.True(App.WaitFor(() => SimConnect.StandIn.CallLog.Count(c => c.StartsWith("RequestFacilitiesList(")) >= 2));
                var log = SimConnect.StandIn.CallLog;
                // The gate-mapped model is not made when statics come from traffic. LSMD military
                // traffic and "Bell " helicopter titles are absent at zero shares.
                Assert.DoesNotContain(log, c => c.Contains("\"SWR A320 Model\""));
                Assert.DoesNotContain(log, c => c.Contains("\"LSMD\", CREATE_OFFLINE_AIRCRAFT"));
                Assert.DoesNotContain(log, c => c.Contains("CREATE_OFFLINE_AIRCRAFT") && c.Contains("\"Bell "));
            }
            finally
            {
                Disconnect();
                App.Ui(() =>
                {
                    // The dialogs are closed by now, so the saved shares are written straight to
                    // Definitions.
                    Definitions.Instance.StaticByGateCodes = byGateCodes;
                    Definitions.Instance.OfflineTrafficPercentMil = (double)mil;
                    Definitions.Instance.OfflineTrafficPercentHelo = (double)heli;
                    ((NumericUpDown)Find("nudStaticCount")).Value = percentage;
                    SetChecked("cbStaticAc", staticOn);
                    SetChecked("cbHeliMil", offlineOn);
                });
            }
        }
    }
}
