/*
 * Drives the program's scenery scanner from its main window, then checks what the scan wrote into
 * the runway and route databases, the taxi path search, the database version check and the markers
 * the scenery display places through SimConnect. Scan runs the setup script and one full scan,
 * guarded by a lock and the scanned flag, so later calls from tests in the "program" collection
 * reuse the filled databases. Controls are touched only through App.Ui or BeginInvoke, and
 * App.WaitFor polls until the form's thread has acted before anything is asserted. One test clears
 * the flag to force a second scan after taking scenery.cfg away.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BellaRia.Database;
using LockheedMartin.Prepar3D.SimConnect;
using Xunit;

namespace BellaRia.Tests
{
    /// <summary>
    /// The scenery database jobs, from the main window, on the simulator install stand-in
    /// (stubs/sim/setup.sh: airports LSZH and LSMD, airways T52 and N8).
    /// </summary>
    [Collection("program")]
    public class SceneryTests
    {
        /// <summary>
        /// Set only after a scan has finished and the scanner has closed, and shared by every test
        /// of the class; clearing it makes the next Scan call run the script and the scan again.
        /// </summary>
        static bool scanned;
        static Definitions Profile { get { return Definitions.Instance; } }

        /// <summary>
        /// Searches nested controls too; Single throws when no control or more than one control has
        /// the name, so a renamed or duplicated control fails the test at once.
        /// </summary>
        static Control Find(string name) { return App.Form.Controls.Find(name, true).Single(); }

        static void CallHandler(string name)
        {
            // Calls the non-public handler by reflection with a null sender and empty event
            // arguments, as a click would; a handler name that does not match makes GetMethod
            // return null and the Invoke throw.
            typeof(MainDialog).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(App.Form, new object[] { null, EventArgs.Empty });
        }

        /// <summary>
        /// Returns null while no form of the type is open, so the same helper serves to wait both
        /// for a dialog to open and for it to close.
        /// </summary>
        static T OpenForm<T>() where T : Form { return Application.OpenForms.OfType<T>().FirstOrDefault(); }

        /// <summary>Installs the simulator stand-in and scans it as a user does: pictureBox1, nav option, "Scan".</summary>
        internal static void Scan([System.Runtime.CompilerServices.CallerFilePath] string source = "")
        {
            // Callers are serialised on the type object, so a second caller waits and then returns
            // at the flag check instead of scanning twice.
            lock (typeof(SceneryTests))
            {
                if (scanned) return;
                App.Start();
                // The caller's source path comes from CallerFilePath; the loop climbs parent
                // folders until one holds stubs/sim/setup.sh.
                string dir = Path.GetDirectoryName(source);
                while (!File.Exists(Path.Combine(dir, "stubs", "sim", "setup.sh"))) dir = Path.GetDirectoryName(dir);
                // The script path is quoted so folders with spaces reach bash as one argument; the
                // test waits for the script and requires exit code 0.
                var setup = Process.Start(new ProcessStartInfo("bash", "\"" + Path.Combine(dir, "stubs", "sim", "setup.sh") + "\"") { UseShellExecute = false });
                setup.WaitForExit();
                Assert.Equal(0, setup.ExitCode);

                // The scan is only started once the Connect button is enabled.
                Assert.True(App.WaitFor(() => Find("buttonConnect").Enabled));
                StartScan(true);
                // The scanner closes itself when it is done, so its absence after up to 60 seconds
                // means the scan finished.
                Assert.True(App.WaitFor(() => OpenForm<SceneryScanner>() == null, 60000), "the scanner did not finish");
                scanned = true;
            }
        }

        /// <summary>Opens the scanner (pictureBox1), sets the nav option and clicks "Scan".</summary>
        static void StartScan(bool navData)
        {
            // the scanner opens modally: click through BeginInvoke and drive the dialog
            App.Form.BeginInvoke((Action)(() => CallHandler("pictureBox1_Click")));
            // BeginInvoke returns before the modal dialog appears, so the test waits for it before
            // setting its controls.
            Assert.True(App.WaitFor(() => OpenForm<SceneryScanner>() != null));
            App.Ui(() =>
            {
                // The lookup runs on the UI thread, where the dialog's modal loop is pumping
                // messages.
                var scanner = OpenForm<SceneryScanner>();
                ((CheckBox)scanner.Controls.Find("cbNavData", true)[0]).Checked = navData;
                ((Button)scanner.Controls.Find("button1", true)[0]).PerformClick();
            });
        }

        internal static void Connect()
        {
            // Clicks Connect and waits until Disconnect becomes enabled.
            App.Ui(() => ((Button)Find("buttonConnect")).PerformClick());
            Assert.True(App.WaitFor(() => Find("buttonDisconnect").Enabled));
        }

        internal static void Disconnect()
        {
            // Clicks only while Disconnect is enabled, so it can be called whether or not a
            // connection is open.
            App.Ui(() => { if (Find("buttonDisconnect").Enabled) ((Button)Find("buttonDisconnect")).PerformClick(); });
            Assert.True(App.WaitFor(() => Find("buttonConnect").Enabled));
        }

        [Fact]
        public void ScanFillsAirportsRunwaysGatesTaxiwaysAndSequencedAirways()
        {
            Scan();
            App.Ui(() =>
            {
                var db = Profile.rwDB;
                Assert.Equal(4, db.GetNumberOfAirports());
                // two runways at LSZH, one at LSMD, LSGS and ETNS each, every one stored from both ends
                Assert.Equal(5, db.GetNumberOfRunways());
                var lszh = db.GetAirport("LSZH");
                Assert.InRange(lszh.latitude, 47.4646, 47.4648);
                Assert.Equal(12139, lszh.rwlength);
                Assert.True(lszh.civillian);
                Assert.False(lszh.military);
                Assert.Equal(6, lszh.numpark);
                var lsmd = db.GetAirport("LSMD");
                Assert.True(lsmd.military);
                Assert.False(lsmd.civillian);

                var gates = db.GetGatesForAirport("LSZH");
                Assert.Equal(6, gates.Count);
                // Airline codes are stored joined by "|" with a trailing separator.
                Assert.Contains(gates, g => g.description == "GATE 3" && g.airlineCodes == "SWR|DLH|" && g.teeOffset_4 == 10);
                Assert.Single(db.GetHelipadsForAirport("LSZH"));
                Assert.Equal(6, db.GetTaxiwayPointsForAirport("LSZH").Count);
                Assert.Equal(12, db.GetTaxiwayLinksForAirport("LSZH").Count);

                // the airway chains are numbered from their first point on
                var wps = Profile.routeDB.GetAllWaypointsSorted();
                Assert.Equal(new[] { "ABELO", "BIRGA", "HOMBI", "KOLTA" }, wps.Where(w => w.airway == "T52").Select(w => w.pointname));
                Assert.Equal(new[] { 1, 2, 3, 4 }, wps.Where(w => w.airway == "T52").Select(w => w.sequence));
                Assert.Equal(new[] { "HOMBI", "BIRGA" }, wps.Where(w => w.airway == "N8").Select(w => w.pointname));
            });

            // a scan that can't read scenery.cfg ends with a message; with it back a scan fills
            // the database again
            string cfg = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Microsoft", "FSX", "scenery.cfg");
            // Moving the file away makes the scan fail; the finally block puts it back even when
            // the assert throws.
            File.Move(cfg, cfg + ".away");
            try
            {
                StartScan(false);
                // The message box is answered with OK, and its text must name scenery.cfg.
                Assert.Contains("scenery.cfg", ModelDialogs.Answer("OK"));
            }
            finally { File.Move(cfg + ".away", cfg); }
            Assert.True(App.WaitFor(() => OpenForm<SceneryScanner>() == null));
            // Forces Scan to rerun, which shows that a scan after the failed one fills the
            // database again.
            scanned = false;
            Scan();
            Assert.Equal(4, App.Ui(() => Profile.rwDB.GetNumberOfAirports()));
        }

        [Fact]
        public void RunwayEndsAreStoredBothWaysAndFoundFromTheirFinal()
        {
            Scan();
            App.Ui(() =>
            {
                // on final half a mile out: north of 16/34 heading 160, south of it heading 340
                var final16 = GeoCalc.FindPointAtDistanceFrom(new GeoLocation(47.48033, 8.54876), 340, 0.5);
                final16.Heading = 160;
                var end16 = Profile.rwDB.GetClosestRunwayEndpointDirectional(final16, 1);
                Assert.Equal("16", end16.rwid);
                Assert.InRange(end16.heading, 159.5, 160.5);
                var final34 = GeoCalc.FindPointAtDistanceFrom(new GeoLocation(47.44907, 8.5656), 160, 0.5);
                final34.Heading = 340;
                var end34 = Profile.rwDB.GetClosestRunwayEndpointDirectional(final34, 1);
                Assert.InRange(end34.latitude, 47.4489, 47.4492);
                Assert.InRange(end34.heading, 339.5, 340.5);
                // no runway end lies ahead on a heading of 250
                final16.Heading = 250;
                // Changing only the heading to 250 leaves no runway end ahead, so the lookup
                // yields null.
                Assert.Null(Profile.rwDB.GetClosestRunwayEndpointDirectional(final16, 1));
                // The two ends lie about as far apart as LSZH's stored runway length of 12139
                // feet.
                Assert.InRange(GeoCalc.distanceFeet(end16.MyLocation, end34.MyLocation), 12100, 12180);
            });
            // across north: an end of heading 355 is found from its final on a heading of 2
            string file = Path.Combine(Path.GetTempPath(), "bellaria-north-" + Guid.NewGuid() + ".sqlite");
            try
            {
                using (var c = new System.Data.SQLite.SQLiteConnection("Data Source=" + file + ";Version=3;"))
                {
                    c.Open();
                    var db = new RunwayInformationDbHandler(c);
                    db.AddRunway(new RunwayInformation { icao = "TNTH", latitude = 10, longitude = -40, heading = 355, length = 8000, width = 45, rwid = "36" });
                    // Heading 355 and course 2 are 353 degrees apart by plain subtraction but only
                    // 7 once wrapped around 360, and the end must still be found.
                    var final = GeoCalc.FindPointAtDistanceFrom(new GeoLocation(10, -40), 182, 0.5);
                    final.Heading = 2;
                    Assert.Equal("36", db.GetClosestRunwayEndpointDirectional(final, 1)?.rwid);
                }
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void AirportQueriesFindTheAirportsInTheirBox()
        {
            Scan();
            App.Ui(() =>
            {
                var db = Profile.rwDB;
                var user = new GeoLocation(47.4582, 8.5556);
                // The result is sorted because the query's own order is not asserted.
                Assert.Equal(new[] { "LSMD", "LSZH" }, db.GetAirportsInRange(user, 30).OrderBy(s => s));
                Assert.Equal(new[] { "LSZH" }, db.GetAirportsInRange(user, 2));
                // a hub needs 1.5 times the runway length asked for and parkings
                Assert.Equal("LSZH", db.GetClosestHub(user, 30, 8000).icao);
                Assert.Null(db.GetClosestHub(user, 30, 8100));
                // LSMD lies about 5.4 NM away: inside a band of 5 +- 2 NM, outside 20 +- 2
                Assert.Equal("LSMD", db.GetHubInBox(user, 5, 2, 5000, true).icao);
                Assert.Null(db.GetHubInBox(user, 20, 2, 5000, true));
                Assert.Equal("LSMD", db.GetRandomHelipadInBox(user, 5, 2, true).icao);
            });
        }

        [Fact]
        public void TaxiRouteFromAGateToARunwayEndFollowsTheTaxiLinks()
        {
            Scan();
            App.Ui(() =>
            {
                // Builds the taxi graph of LSZH from the scanned gates, taxi points and links.
                var map = new MapFactory().GenerateMapForIcao("LSZH");
                var gate = map.Gates.Single(g => g.StrId == "GATE 3");
                Node point(int i) => map.Nodes.Single(n => n.Index == i);
                map.StartNode = gate;
                map.EndNode = point(4); // the north end of runway 16/34
                var route = new TaxiRouteSearcher().GetShortestPathMelbetra(map);
                // gate -> apron 3 -> taxiway 1 -> hold short 0 -> runway end 4, not over the runway (2, 5)
                Assert.Equal(new[] { gate, point(3), point(1), point(0), point(4) }, map.ShortestPath);
                Assert.Equal(5, route.Count);
                // The fourth route point is the hold short node 0, so the route follows the path
                // node for node.
                Assert.Equal(point(0).Point.Latitude, route[3].Latitude);
            });
        }

        [Fact]
        public void AnOlderDatabaseVersionIsRebuiltAndTheCurrentOneKept()
        {
            App.Start();
            string file = Path.Combine(Path.GetTempPath(), "bellaria-dbversion-" + Guid.NewGuid() + ".sqlite");
            try
            {
                using (var c = new System.Data.SQLite.SQLiteConnection("Data Source=" + file + ";Version=3;"))
                {
                    c.Open();
                    // Writes a database at version 9 holding one airport row, 'OLD'.
                    foreach (var sql in new[] { "create table dbversion(versionNumber int)", "insert into dbversion values (9)",
                        "create table airport(icao varchar(10), latitude real, longitude real, altitude real, rwlength INT, numpark INT, civillian INT, military INT)",
                        "insert into airport values ('OLD', 1, 2, 3, 4, 5, 1, 0)" })
                        new System.Data.SQLite.SQLiteCommand(sql, c).ExecuteNonQuery();
                    var db = new RunwayInformationDbHandler(c);
                    // A handler opening this file counts no airports, so the old tables were
                    // replaced.
                    Assert.Equal(0, db.GetNumberOfAirports());
                    db.AddAirport(new AirportInformation { icao = "NEW", latitude = 1, longitude = 2, rwlength = 5000 });
                    // A second handler on the same connection still counts the added airport, so a
                    // database at the current version is kept as it is.
                    Assert.Equal(1, new RunwayInformationDbHandler(c).GetNumberOfAirports());
                }
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void AStarTakesTheShortestLinkedRouteAndNoneWhenCutOff()
        {
            // a -> b -> d is short; a -> c -> d starts towards d but c's link to d is long
            var map = new Map();
            Node node(double lat, double lon) { var n = new Node { Point = new GeoLocation(lat, lon) }; map.Nodes.Add(n); return n; }
            // Each link adds an edge in both directions with the same length: the distance in feet
            // plus the optional extra.
            void link(Node x, Node y, double extra = 0)
            {
                double len = GeoCalc.distanceFeet(x.Point, y.Point) + extra;
                x.Connections.Add(new Edge { ConnectedNode = y, Length = len });
                y.Connections.Add(new Edge { ConnectedNode = x, Length = len });
            }
            // Node e gets no links, which leaves it unreachable.
            Node a = node(47.0, 8.0), b = node(47.002, 8.003), c = node(47.0, 8.003), d = node(47.0, 8.006), e = node(47.01, 8.01);
            // Legs a-b and b-d are each about 1040 feet, about 2090 in all; a-c and c-d are about
            // 750 feet each, but the 5000 extra makes a-c-d about 6500.
            link(a, b); link(b, d); link(a, c); link(c, d, 5000);
            map.StartNode = a;
            map.EndNode = d;
            var searcher = new TaxiRouteSearcher();
            Assert.Equal(3, searcher.GetShortestPathMelbetra(map).Count);
            Assert.Equal(new[] { a, b, d }, map.ShortestPath);
            // The search clears every Visited flag afterwards, which lets the same map be searched
            // again below.
            Assert.All(map.Nodes, n => Assert.False(n.Visited));

            map.EndNode = e;
            // An unreachable end gives an empty route, and ShortestPath is emptied instead of
            // keeping the earlier path.
            Assert.Empty(searcher.GetShortestPathMelbetra(map));
            Assert.Empty(map.ShortestPath);
        }

        [Fact]
        public void SceneryDisplayShowsTheRunwayEndsOfTheChosenAirportAsMarkers()
        {
            Scan();
            Connect();
            try
            {
                App.Ui(() => ((Button)Find("bScDisp")).PerformClick());
                Assert.True(App.WaitFor(() => OpenForm<SceneryDisplay>() != null));
                // The log is cleared once the display is open, so only calls made by the button
                // clicks are counted.
                SimConnect.StandIn.ClearCallLog();
                App.Ui(() =>
                {
                    var display = OpenForm<SceneryDisplay>();
                    var icaos = (ComboBox)display.Controls.Find("cbIcaos", true)[0];
                    Assert.Contains("LSZH", icaos.Items.Cast<string>());
                    // Display before an airport is chosen places nothing
                    ((Button)display.Controls.Find("button2", true)[0]).PerformClick();
                    // The selected item's string must match an entry of the combo box.
                    icaos.SelectedItem = "LSZH";
                    ((Button)display.Controls.Find("button2", true)[0]).PerformClick();
                    display.Close();
                });
                // Keeps only the log entries that create a placement marker object.
                var markers = SimConnect.StandIn.CallLog.Where(c => c.StartsWith("AICreateSimulatedObject(\"LWR_PLACEMENT_MARKER\"")).ToList();
                // Two runways at LSZH with two ends each give four markers, all from the second
                // click.
                Assert.Equal(4, markers.Count);
                // 47.4803 is the latitude of the north end of runway 16.
                Assert.Contains(markers, m => m.Contains("Latitude=47.4803"));
            }
            finally { Disconnect(); }
        }
    }
}
