using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using BellaRia.Database;
using BellaRia.OnlineClient;
using Xunit;

namespace BellaRia.Tests
{
    /// <summary>
    /// Routing of simulator-AI flights: the routing kind chosen with a right-click on rbSimAi
    /// (SelectRouting), the finder InitRouteFinder starts on closing it, and the .pln AiHandler writes
    /// from its result; then the rules the finders rest on.
    /// </summary>
    [Collection("program")]
    public class RoutingTests
    {
        // The program first: its profile and databases open only in the scratch folder it prepares.
        public RoutingTests() { App.Start(); }

        static Control Find(string name) { return App.Form.Controls.Find(name, true).Single(); }

        // An aircraft 8 NM north of LSZH at FL200, flying to EDDF, its type known, as the live feed
        // hands it to AiHandler.
        static AiAircraft Flight(string callsign)
        {
            var ac = new AiAircraft(callsign, callsign, 0, "Stand-in Airliner", new GeoLocation(47.60, 8.55, 20000, 0, 0, 0, 300));
            ac.fromICAO = "LSZH";
            ac.toICAO = "EDDF";
            ac.heading = 0;
            ac.flightnumber = "101";
            ac.displayedType = "A320";
            return ac;
        }

        static void AddAirport(string icao, double lat, double lon)
        {
            if (Definitions.Instance.rwDB.GetAirport(icao) == null)
                Definitions.Instance.rwDB.AddAirport(new AirportInformation { icao = icao, latitude = lat, longitude = lon, altitude = 300, rwlength = 10000, civillian = true });
        }

        // Waypoints of an airway in order; a point's name comes from its position, so airways that
        // cross share it, as in the scanned data.
        static void AddAirway(string airway, params double[] latLon)
        {
            for (int i = 0; i < latLon.Length / 2; i++)
                if (Definitions.Instance.routeDB.GetClosestWaypoint(new GeoLocation(latLon[2 * i], latLon[2 * i + 1]), 0.01)?.airway != airway)
                    Definitions.Instance.routeDB.InsertWaypoint(new Waypoint { airway = airway, sequence = i + 1, pointname = "P" + (int)Math.Round(latLon[2 * i] * 100) + "_" + (int)Math.Round(Math.Abs(latLon[2 * i + 1]) * 100), latitude = latLon[2 * i], longitude = latLon[2 * i + 1] });
        }

        /// <summary>
        /// Chooses the routing kind as the user does: right-click on rbSimAi opens SelectRouting, a
        /// radio button there, then Close. Then sim-AI mode without a live source, connected, and the
        /// flights dispatched one after the other; returns the .pln the program wrote for each, read
        /// before it is deleted.
        /// </summary>
        static string[] PlanFor(string routing, params AiAircraft[] flights)
        {
            App.Ui(() =>
            {
                AddAirport("LSZH", 47.4647, 8.5492);
                AddAirport("EDDF", 50.0333, 8.5706);
            });
            var rb = Find("rbSimAi");
            var down = new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0);
            App.Form.BeginInvoke((Action)(() => typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(rb, new object[] { down })));
            Assert.True(App.WaitFor(() => Application.OpenForms["SelectRouting"] != null));
            App.Ui(() =>
            {
                var dlg = Application.OpenForms["SelectRouting"];
                ((RadioButton)dlg.Controls[routing]).PerformClick();
                ((Button)dlg.Controls["bClose"]).PerformClick();
            });
            Assert.True(App.WaitFor(() => Application.OpenForms["SelectRouting"] == null));
            App.Ui(() =>
            {
                ((RadioButton)Find("rbNoDatasource")).Checked = true;
                ((RadioButton)Find("rbSimAi")).Checked = true;
                ((Button)Find("buttonConnect")).PerformClick();
            });
            Assert.True(App.WaitFor(() => App.Form.aiHandler != null && Find("buttonDisconnect").Enabled));
            // the finder window runs on its own thread; it takes the requests once it is up
            if (routing != "rbSimple") Assert.True(App.WaitFor(() => Application.OpenForms.OfType<RouteFinderSC>().Any(f => !f._StopMe)));
            var plans = new List<string>();
            foreach (var ac in flights)
            {
                Assert.True(App.Ui(() => App.Form.aiHandler.dispatchAiAircraft(ac)));
                Assert.True(App.WaitFor(() => ac.trafficState == TRAFFICSTATE.SIMAI_ENROUTE), ac.callsign + " got no plan");
                plans.Add(File.ReadAllText(ac.aifp.flightPlanFile));
            }
            App.Ui(() =>
            {
                ((Button)Find("buttonDisconnect")).PerformClick();
                ((RadioButton)Find("rbLiveLive")).Checked = true;
            });
            return plans.ToArray();
        }

        // The user waypoints of a .pln (between the two airports), as latitude/longitude.
        static List<GeoLocation> UserWaypoints(string plan)
        {
            var list = new List<GeoLocation>();
            foreach (Match m in Regex.Matches(plan, "<ATCWaypointType>User</ATCWaypointType>\\s*<WorldPosition>([NS])(\\d+)° (\\d+)' (\\d+)\",([EW])(\\d+)° (\\d+)' (\\d+)\""))
            {
                Func<int, double> dms = g => (int.Parse(m.Groups[g + 1].Value) + int.Parse(m.Groups[g + 2].Value) / 60.0 + int.Parse(m.Groups[g + 3].Value) / 3600.0) * (m.Groups[g].Value == "S" || m.Groups[g].Value == "W" ? -1 : 1);
                list.Add(new GeoLocation(dms(1), dms(5)));
            }
            return list;
        }

        static void Near(double lat, double lon, GeoLocation p)
        {
            Assert.InRange(GeoCalc.distanceFeet(new GeoLocation(lat, lon), p) / Definitions.NmInFeet, 0, 0.05);
        }

        [Fact]
        public void DirectRoutingWritesThePlanWithTheHandPlacedPoints()
        {
            string plan = PlanFor("rbSimple", Flight("RDIR1"))[0];
            Assert.Contains("<DepartureID>LSZH</DepartureID>", plan);
            Assert.Contains("<DestinationID>EDDF</DestinationID>", plan);
            var wps = UserWaypoints(plan);
            // 40 NM out from LSZH past the aircraft, the aircraft itself, 60 NM short of EDDF
            Assert.Equal(3, wps.Count);
            Assert.InRange(GeoCalc.distanceFeet(new GeoLocation(47.4647, 8.5492), wps[0]) / Definitions.NmInFeet, 39.9, 40.1);
            Near(47.60, 8.55, wps[1]);
            Assert.InRange(GeoCalc.distanceFeet(new GeoLocation(50.0333, 8.5706), wps[2]) / Definitions.NmInFeet, 59.9, 60.1);
        }

        [Fact]
        public void ComplexRoutingWritesTheAirwayWaypointsInOrder()
        {
            App.Ui(() => AddAirway("TJ1", 48.40, 8.56, 48.80, 8.57, 49.10, 8.58));
            var wps = UserWaypoints(PlanFor("rbComplex", Flight("RCPX1"))[0]);
            Assert.Equal(3, wps.Count);
            Near(48.40, 8.56, wps[0]);
            Near(48.80, 8.57, wps[1]);
            Near(49.10, 8.58, wps[2]);
        }

        [Fact]
        public void RouteFinderRoutingWritesTheSitesRoute()
        {
            string script = Path.GetDirectoryName(typeof(RoutingTests).Assembly.Location);
            while (!File.Exists(Path.Combine(script, "stubs", "routefinder", "routefinder.py"))) script = Path.GetDirectoryName(script);
            int port = FreePort();
            using (var site = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(script, "stubs", "routefinder", "routefinder.py") + "\" " + port) { UseShellExecute = false }))
            {
                try
                {
                    StandInProcess.SetAddress("RouteFinderUrl", "http://127.0.0.1:" + port + "/free/");
                    Assert.True(App.WaitFor(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } }));
                    // three flights one after the other: each answer must let its connection go,
                    // or the third request waits for one
                    foreach (string plan in PlanFor("rbRouteFinder", Flight("RRTF1"), Flight("RRTF2"), Flight("RRTF3")))
                    {
                        var wps = UserWaypoints(plan);
                        // the stand-in's route LSZH ZUNOR SWBLK KNEKA EDDF, airports left out
                        Assert.Equal(3, wps.Count);
                        Near(47.80, 8.56, wps[0]);
                        Near(48.20, 8.58, wps[1]);
                        Near(48.60, 8.60, wps[2]);
                    }
                }
                finally { site.Kill(); }
            }
        }

        [Fact]
        public void AirwayWalkTakesTheStraighterAirwayAndJumpsToThePointNearestTheDestination()
        {
            // far from the other test data: an aircraft at 47N 21.45W flying north to TWAR, 182 NM
            var ac = new AiAircraft("RWLK1", "RWLK1", 0, "x", new GeoLocation(47.0, -21.45, 20000, 0, 0, 0, 300));
            ac.fromICAO = "TWDP";
            ac.toICAO = "TWAR";
            ac.aifp = new AiFlightPlan("TWDP", 46.9, -21.45, "TWAR", 50.0333, -21.4294, 30000);
            var route = App.Ui(() =>
            {
                AddAirport("TWDP", 46.9, -21.45);
                AddAirport("TWAR", 50.0333, -21.4294);
                // TW1 reaches an intersection with TW2, then turns east; TW2 ends after one point;
                // TW3 lies ahead, its second point nearer the destination
                AddAirway("TW1", 47.80, -21.40, 48.15, -21.38, 48.50, -21.35, 48.60, -20.40);
                AddAirway("TW2", 48.50, -21.35, 48.85, -21.40);
                AddAirway("TW3", 49.20, -21.50, 49.50, -21.60);
                var finder = new RouteFinderInternal();
                finder._StopMe = true;
                finder.GetRoute(ac);
                return ac.aifp.waypoints.ToList();
            });
            Assert.Equal(5, route.Count);
            Near(47.80, -21.40, route[0]);  // the airway point nearest 50 NM ahead
            Near(48.15, -21.38, route[1]);
            Near(48.50, -21.35, route[2]);  // intersection: TW2 goes on north, TW1 turns east
            Near(48.85, -21.40, route[3]);  // TW2 ends here
            Near(49.50, -21.60, route[4]);  // nearest the destination within 50 NM, within 60 NM of it: the end
        }

        [Fact]
        public void RouteTableOfTheSiteIsParsedBetweenTheAirports()
        {
            const string page = "<html><body><pre>\n" +
                "ID     AWY   TRK DIST Coords                     Name/Remarks\n" +
                "TWDP   -     000    0 N46&deg;54'00\" W021&deg;27'00\" DEPARTURE\n" +
                "ALPHA  UA1   010   20 N47&deg;20'30\" W021&deg;10'15\" ALPHA\n" +
                "SHORT  UA1   010\n" +
                "BRAVO  UA1   010   20 S12&deg;30'36\" E005&deg;15'00\" BRAVO\n" +
                "TWAR   STAR  359   86 N50&deg;02'00\" W021&deg;25'46\" ARRIVAL\n" +
                "</pre><pre>Total distance 126 nm</pre></body></html>\n";
            int port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/free/");
            listener.Start();
            string posted = null;
            var server = new Thread(() =>
            {
                var ctx = listener.GetContext();
                posted = ctx.Request.Url.AbsolutePath + "?" + new StreamReader(ctx.Request.InputStream).ReadToEnd();
                byte[] body = Encoding.UTF8.GetBytes(page);
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            });
            server.Start();
            try
            {
                StandInProcess.SetAddress("RouteFinderUrl", "http://127.0.0.1:" + port + "/free/");
                var ac = new AiAircraft("RPRS1", "RPRS1", 0, "x", new GeoLocation(47.0, -21.45, 20000, 0, 0, 0, 300));
                ac.fromICAO = "TWDP";
                ac.toICAO = "TWAR";
                ac.aifp = new AiFlightPlan("TWDP", 46.9, -21.45, "TWAR", 50.0333, -21.4294, 30000);
                App.Ui(() =>
                {
                    AddAirport("TWDP", 46.9, -21.45);
                    AddAirport("TWAR", 50.0333, -21.4294);
                    using (var client = new RouteFinderBrowserClient()) client.GetRouteRF(ac);
                });
                Assert.True(server.Join(5000));
                Assert.StartsWith("/free/autoroute_rtx.php?id1=TWDP&", posted);
                Assert.Contains("&id2=TWAR&", posted);
                var wps = ac.aifp.waypoints;
                Assert.Equal(new[] { "ALPHA", "BRAVO" }, wps.Select(w => w.Icao.Trim()).ToArray());
                Assert.Equal(47 + 20 / 60.0 + 30 / 3600.0, wps[0].Latitude, 6);
                Assert.Equal(-(21 + 10 / 60.0 + 15 / 3600.0), wps[0].Longitude, 6);
                Assert.Equal(-(12 + 30 / 60.0 + 36 / 3600.0), wps[1].Latitude, 6);
                Assert.Equal(5.25, wps[1].Longitude, 6);
            }
            finally { listener.Close(); }
        }

        [Fact]
        public void AWaypointOrPadStandingAtTheSearchPointIsTheClosest()
        {
            App.Ui(() =>
            {
                // read first by name, the point at the search position is not replaced by the next
                AddAirway("TWX", 40.00, -30.00, 40.02, -30.00);
                Assert.Equal("P4000_3000", Definitions.Instance.routeDB.GetClosestWaypoint(new GeoLocation(40.00, -30.00), 50).pointname);
                Assert.Equal("P4000_3000", Definitions.Instance.routeDB.GetClosestWaypointToTarget(new GeoLocation(40.01, -30.00), new GeoLocation(40.00, -30.00), 50, 180).pointname);
            });
            var map = new Map();
            map.Helipads.Add(new Node { StrId = "1", Point = new GeoLocation(47.45, 8.55) });
            map.Helipads.Add(new Node { StrId = "2", Point = new GeoLocation(47.46, 8.55) });
            Assert.Equal("1", map.GetClosestHelipad(new GeoLocation(47.45, 8.55)).StrId);
        }

        [Fact]
        public void LatLonTextOfThePlanAndOfTheSite()
        {
            // plan: hemisphere letters, degrees minutes seconds truncated
            var fp = new AiFlightPlan("TWDP", -0.5, -8.25, "TWAR", 47.5125, 10.99999, 30000);
            fp.waypoints.Add(new GeoLocation(-33.75, 151.25));
            string text = File.ReadAllText(fp.writePlanToFile());
            File.Delete(fp.flightPlanFile);
            Assert.Contains("<DepartureLLA>S0° 30' 0\",W8° 15' 0\",+000000.00</DepartureLLA>", text);
            Assert.Contains("<DestinationLLA>N47° 30' 45\",E10° 59' 59\",+000000.00</DestinationLLA>", text);
            Assert.Contains("<WorldPosition>S33° 45' 0\",E151° 15' 0\",+000000.00</WorldPosition>", text);
            // site: entity degree sign, decimal seconds, leading zeros, S and W negative
            var parse = typeof(RouteFinderBrowserClient).GetMethod("ParseLLstr", BindingFlags.NonPublic | BindingFlags.Instance);
            var client = App.Ui(() => new RouteFinderBrowserClient());
            Func<string, double> ll = s => (double)parse.Invoke(client, new object[] { s });
            Assert.Equal(51.4775, ll("N51&deg;28'39\""), 6);
            Assert.Equal(-(27 / 60.0 + 41.5 / 3600.0), ll("W000&deg;27'41.5\""), 6);
            Assert.Equal(-(33 + 52 / 60.0 + 7 / 3600.0), ll("S33&deg;52'07\""), 6);
            App.Ui(() => client.Dispose());
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }
}
