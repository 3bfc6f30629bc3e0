using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using BellaRia.Database;
using BellaRia.KML;
using LockheedMartin.Prepar3D.SimConnect;
using Xunit;

namespace BellaRia.Tests
{
    [Collection("program")]
    public class KmlTests
    {
        // the program starts (and empties its scratch home) before a test touches its profile
        public KmlTests() { App.Start(); }

        /// <summary>
        /// Searches the whole control tree. Single throws unless there is exactly one control with
        /// that name.
        /// </summary>
        static Control Find(string name) { return App.Form.Controls.Find(name, true).Single(); }

        static void Connect()
        {
            // The click runs on the UI thread. The wait for the Disconnect button to become
            // enabled shows that the connection is up.
            App.Ui(() => ((Button)Find("buttonConnect")).PerformClick());
            Assert.True(App.WaitFor(() => Find("buttonDisconnect").Enabled));
        }

        static void Disconnect()
        {
            App.Ui(() => ((Button)Find("buttonDisconnect")).PerformClick());
            Assert.True(App.WaitFor(() => Find("buttonConnect").Enabled));
        }

        /// <summary>Opens the globe-viewer dialog from the main window, as its button does (modal).</summary>
        static GoogleEarthStarter OpenStarter()
        {
            // BeginInvoke is used because the button shows the dialog modally. An Invoke would
            // block until the dialog closed, so the dialog is instead found among the open forms.
            App.Form.BeginInvoke(new Action(() => ((Button)Find("bGeLiveView")).PerformClick()));
            GoogleEarthStarter dialog = null;
            Assert.True(App.WaitFor(() => (dialog = Application.OpenForms.OfType<GoogleEarthStarter>().FirstOrDefault()) != null));
            return dialog;
        }

        static T In<T>(Form form, string name) where T : Control { return (T)form.Controls.Find(name, true).Single(); }

        static XElement[] Placemarks(XDocument doc, string folder)
        {
            return doc.Descendants("Folder").Where(f => (string)f.Element("name") == folder).Elements("Placemark").ToArray();
        }

        [Fact]
        public void LiveViewStartWritesTheLiveAndLoopFilesAndStopEndsIt()
        {
            // Both files are deleted first, so the later File.Exists checks prove they were
            // written by this run.
            string live = Path.Combine(Definitions.Instance.GeLivePath, "LLTX_Google_Earth_Live.kml");
            string loop = Path.Combine(Definitions.Instance.GeLivePath, "LLTX_Google_Earth_Loop.kml");
            File.Delete(live);
            File.Delete(loop);
            Connect();
            try
            {
                var dialog = OpenStarter();
                App.Ui(() =>
                {
                    // A one-second refresh shows up as refreshInterval 1 in the loop file.
                    In<NumericUpDown>(dialog, "nudKmlSeconds").Value = 1;
                    In<Button>(dialog, "bStart").PerformClick();
                });
                Assert.True(App.WaitFor(() => File.Exists(live) && File.Exists(loop)));
                Thread.Sleep(300);
                // The user's altitude of 1416 ft is written as 432 m (431.6 rounded).
                var user = Placemarks(XDocument.Load(live), "User position").Single();
                Assert.Equal("8.5556000000,47.4582000000,432", (string)user.Descendants("coordinates").Single());
                var link = XDocument.Load(loop).Descendants("Link").Single();
                Assert.Equal(live, (string)link.Element("href"));
                Assert.Equal("1", (string)link.Element("refreshInterval"));

                App.Ui(() => In<Button>(dialog, "bStop").PerformClick());
                Assert.Contains(SimConnect.StandIn.CallLog, c => c.StartsWith("RequestDataOnSimObject(GE_ONE_SECOND_LOOP") && c.Contains("NEVER"));
                Thread.Sleep(500);
                // After the stop, the write time must not change over 2.5 s. The refresh interval
                // was one second, so that is long enough to catch a write.
                DateTime written = File.GetLastWriteTimeUtc(live);
                Thread.Sleep(2500);
                Assert.Equal(written, File.GetLastWriteTimeUtc(live));
                Assert.False(App.Form.geLiveActive);
                App.Ui(() => In<Button>(dialog, "button1").PerformClick());
            }
            finally { Disconnect(); }
        }

        [Fact]
        public void ExportTaxiMapsWritesTheMapsOfTheLoadedAirports()
        {
            string file = Path.Combine(Definitions.Instance.GeLivePath, "LLTX_Google_Earth_TaxiMaps.kml");
            File.Delete(file);
            // Read by reflection from the main window's private airportMaps field, so the test can
            // wait until the program has loaded LSZH. That airport is the one App places in the
            // database before the start.
            var maps = (Dictionary<string, Map>)typeof(MainDialog).GetField("airportMaps", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(App.Form);
            Connect();
            try
            {
                // the airports around the user are loaded by the program's one-second loop
                Assert.True(App.WaitFor(() => maps.ContainsKey("LSZH")));
                var dialog = OpenStarter();
                // The file is then handed to the desktop opener through Process.Start. Mono 6.8 finds the
                // stand-in opener (stubs/opener) on PATH but does not run it and throws: recorded, not asserted.
                Exception opening = Record.Exception(() => App.Ui(() => In<Button>(dialog, "bExportTaxi").PerformClick()));
                // Only a Win32Exception from the opener is accepted. Any other exception fails the
                // test.
                if (opening != null) Assert.IsType<Win32Exception>(opening.GetBaseException());
                var folders = XDocument.Load(file).Descendants("Folder").Select(f => (string)f.Element("name")).ToArray();
                Assert.Contains("Taxi map for LSZH", folders);
                // The dialog may already have closed after the export, so it is closed only if it
                // is still open.
                App.Ui(() => { if (!dialog.IsDisposed) dialog.Close(); });
            }
            finally { Disconnect(); }
        }

        [Fact]
        public void LiveKmlShowsTheUserAndTheAircraftAsChosen()
        {
            var profile = Definitions.Instance;
            string path = profile.GeLivePath, dir = Path.Combine(Path.GetTempPath(), "bellaria-kml-" + Guid.NewGuid().ToString("N"));
            // The current settings are saved here and put back in finally, so later tests see the
            // profile unchanged.
            bool showUser = profile.GeLiveShowUser, offline = profile.GeOfflineTraffic, routes = profile.GeLiveShowRoutes, all = profile.GeLiveShowAllRoutes;
            Directory.CreateDirectory(dir);
            try
            {
                // fromICAO has five letters and toICAO two. The expected description shows "LSZH"
                // for the first and nothing for the second.
                var flying = new AiAircraft("SWR12", "4b1801", 0, "Airbus A320", new GeoLocation(47.5, 8.6, 5000)) { objectId = 1001, fromICAO = "LSZHX", toICAO = "ED", airline = new AirlineCode("SWR", "SWISS", "Swiss") };
                flying.currentLoc = new GeoLocation(47.5, 8.6, 5000, 0, 0, 90, 250) { OnGround = 0 };
                flying.currentRoute.Add(new GeoLocation(47.4, 8.5, 4000));
                var parked = new AiAircraft("DLH3", "3c6444", 0, "Boeing 737", new GeoLocation(47.46, 8.55, 1416)) { objectId = 1002, trafficState = TRAFFICSTATE.PARKED };
                parked.currentLoc = new GeoLocation(47.46, 8.55, 1416);
                var heli = new AiAircraft("REGA1", "4b0001", 0, "Helicopter", new GeoLocation(47.3, 8.4, 3000)) { objectId = 1003 };
                heli.currentLoc = new GeoLocation(47.3, 8.4, 3000);
                var user = new GeoLocation(47.4582, 8.5556, 1416) { Heading = 160 };

                profile.GeLivePath = dir;
                profile.GeLiveShowUser = false;
                profile.GeOfflineTraffic = false;
                profile.GeLiveShowRoutes = true;
                profile.GeLiveShowAllRoutes = true;
                var kml = new KmlHandler();
                // The last argument is the selected object id. 1001 matches the flying aircraft,
                // which then gets its own icon colour.
                kml.KmlExportLive(user, new List<AiAircraft> { flying, parked }, new List<AiAircraft> { heli }, 1001);
                var doc = XDocument.Load(Path.Combine(dir, "LLTX_Google_Earth_Live.kml"));
                Assert.Empty(Placemarks(doc, "User position"));
                var traffic = Placemarks(doc, "Live Traffic");
                var swr = Assert.Single(traffic);                      // parked and offline aircraft left out
                Assert.Equal("SWR12", (string)swr.Element("name"));
                Assert.Equal("Swiss Airbus A320<BR>LSZH -  <BR>Alt: 5000ft", (string)swr.Element("description"));
                // 5000 ft becomes 1524 m in the coordinates.
                Assert.Equal("8.6000000000,47.5000000000,1524", (string)swr.Descendants("coordinates").Single());
                Assert.Equal("ff99FF99", (string)swr.Descendants("IconStyle").Single().Element("color"));   // the selected one
                var route = Assert.Single(Placemarks(doc, "Current Flightplans"));
                // The route line lists the stored route point first (4000 ft, 1219 m) and then the
                // current location.
                Assert.Equal("8.5000000000,47.4000000000,1219\n8.6000000000,47.5000000000,1524\n", (string)route.Descendants("coordinates").Single());
                Assert.Equal("20", (string)route.Descendants("width").Single());

                profile.GeLiveShowUser = true;
                profile.GeOfflineTraffic = true;
                profile.GeLiveShowRoutes = false;
                // With a selected id of 0, no aircraft matches, so every icon gets the same
                // colour. The offline list is now included, which adds REGA1 after SWR12.
                kml.KmlExportLive(user, new List<AiAircraft> { flying }, new List<AiAircraft> { heli }, 0);
                doc = XDocument.Load(Path.Combine(dir, "LLTX_Google_Earth_Live.kml"));
                Assert.Equal("8.5556000000,47.4582000000,432", (string)Placemarks(doc, "User position").Single().Descendants("coordinates").Single());
                traffic = Placemarks(doc, "Live Traffic");
                Assert.Equal(new[] { "SWR12", "REGA1" }, traffic.Select(p => (string)p.Element("name")));
                Assert.All(traffic, p => Assert.Equal("ffffffff", (string)p.Descendants("IconStyle").Single().Element("color")));
                Assert.Empty(Placemarks(doc, "Current Flightplans"));

                // the loop file links the live file, on the viewer's computer when networked
                bool networked = profile.GeIsNetworked;
                string remote = profile.GeRemotePath;
                profile.GeIsNetworked = true;
                profile.GeRemotePath = @"\\viewer\kml";
                try
                {
                    // When networked, the loop file's href uses GeRemotePath instead of the local
                    // folder. Path.Combine joins it with the live file's name.
                    var link = XDocument.Load(kml.KmlExportLiveLoop(user)).Descendants("Link").Single();
                    Assert.Equal(Path.Combine(@"\\viewer\kml", "LLTX_Google_Earth_Live.kml"), (string)link.Element("href"));
                }
                finally { profile.GeIsNetworked = networked; profile.GeRemotePath = remote; }
            }
            finally
            {
                profile.GeLivePath = path;
                profile.GeLiveShowUser = showUser; profile.GeOfflineTraffic = offline; profile.GeLiveShowRoutes = routes; profile.GeLiveShowAllRoutes = all;
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void TaxiMapKmlDrawsRunwayParkingAndTaxiEdges()
        {
            var profile = Definitions.Instance;
            string path = profile.GeLivePath, dir = Path.Combine(Path.GetTempPath(), "bellaria-kml-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var map = new Map { icao = "LSZH", Location = new GeoLocation(47.4647, 8.5492, 1416) };
                // Four edges are built: a to b, b to a, and two that touch the gate, a to gate and
                // gate to b. Each edge becomes one placemark.
                Node a = new Node { Index = 0, Point = new GeoLocation(47.46, 8.54) }, b = new Node { Index = 1, Point = new GeoLocation(47.47, 8.55) };
                Node gate = new Node { Index = 2, StrId = "GATE A 12", IcaoCodes = "SWR", Point = new GeoLocation(47.465, 8.56) };
                a.Connections.Add(new Edge { SourceNode = a, ConnectedNode = b, Type = 2 });
                a.Connections.Add(new Edge { SourceNode = a, ConnectedNode = gate, Type = 3 });
                b.Connections.Add(new Edge { SourceNode = b, ConnectedNode = a, Type = 1 });
                gate.Connections.Add(new Edge { SourceNode = gate, ConnectedNode = b, Type = 3 });
                map.Nodes.AddRange(new[] { a, b, gate });

                profile.GeLivePath = dir;
                string file = new KmlHandler().ExportTaxiMaps(new List<Map> { map });
                Assert.Equal(Path.Combine(dir, "LLTX_Google_Earth_TaxiMaps.kml"), file);
                var marks = Placemarks(XDocument.Load(file), "Taxi map for LSZH");
                // Both edges touching the gate are named by its StrId and carry its IcaoCodes as
                // the description.
                Assert.Equal(new[] { "GATE A 12", "GATE A 12", "runway point", "taxi point" }, marks.Select(p => (string)p.Element("name")));
                Assert.Equal(new[] { "7f00FF00", "7f00FF00", "7fFF0000", "7f00ffff" }, marks.Select(p => (string)p.Descendants("LineStyle").Single().Element("color")));
                Assert.Equal("SWR", (string)marks[0].Element("description"));
                // runway edge a-b at the airport's elevation plus 50 m
                Assert.Equal("8.5400000000,47.4600000000,482\n8.5500000000,47.4700000000,482\n", (string)marks[2].Descendants("coordinates").Single());
            }
            finally
            {
                // Restored even when an assertion fails, before the temporary folder is removed.
                profile.GeLivePath = path;
                Directory.Delete(dir, true);
            }
        }
    }
}
