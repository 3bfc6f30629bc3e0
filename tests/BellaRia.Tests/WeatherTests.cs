/*
 * Tests the program's weather and time features against two local Python servers and against
 * SimConnect.StandIn, whose call log records what the program sends. A class fixture starts both
 * servers once for the test class and kills them afterwards. It writes the station data to a
 * temporary folder, starts the servers on free loopback ports and points the MetarUrl and TimeUrl
 * settings at them. UI tests drive the main window by control name on the UI thread, connect and
 * disconnect around each check, and switch automatic options back off. Two tests call NoaaClient
 * and Metar directly.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using LockheedMartin.Prepar3D.SimConnect;
using Xunit;

namespace BellaRia.Tests
{
    /// <summary>
    /// The weather stand-in (stubs/weather) twice on free ports: one serving METARs from a small data
    /// file on the machine's clock (setting MetarUrl), one whose clock starts at 2024-02-29 23:58 UTC
    /// (setting TimeUrl).
    /// </summary>
    public sealed class WeatherStandIn : IDisposable
    {
        /// <summary>
        /// There are four stations. LSZH and LSMD lie a few kilometres from the position the
        /// parsing test asks about. LFSB is in range, but its only report is 80 minutes old. KJFK
        /// is far away. The age_min value places each observation that many minutes before the
        /// server's clock.
        /// </summary>
        public const string Stations = @"{""stations"": [
  {""id"": ""LSZH"", ""lat"": 47.4647, ""lon"": 8.5492, ""elevation_m"": 432, ""observations"": [
    {""age_min"": 20, ""wind_dir"": 240, ""wind_kt"": 8, ""visibility_mi"": 6.21, ""sky"": [[""FEW"", 3000], [""BKN"", 4500]], ""temp_c"": 12, ""dewpoint_c"": 8, ""altim_in_hg"": 30.06},
    {""age_min"": 50, ""wind_dir"": 230, ""wind_kt"": 6, ""visibility_mi"": 6.21, ""sky"": [[""SCT"", 3500]], ""temp_c"": 11, ""dewpoint_c"": 8, ""altim_in_hg"": 30.04}]},
  {""id"": ""LSMD"", ""lat"": 47.3986, ""lon"": 8.6481, ""elevation_m"": 448, ""observations"": [
    {""age_min"": 35, ""wind_dir"": 250, ""wind_kt"": 12, ""gust_kt"": 22, ""visibility_mi"": 4.35, ""wx"": ""-RA BR"", ""sky"": [[""OVC"", 1200]], ""temp_c"": -2, ""dewpoint_c"": -3, ""altim_in_hg"": 29.92}]},
  {""id"": ""LFSB"", ""lat"": 47.5896, ""lon"": 7.5299, ""elevation_m"": 271, ""observations"": [
    {""age_min"": 80, ""wind_dir"": 180, ""wind_kt"": 5, ""visibility_mi"": 6.21, ""sky"": [[""CLR"", null]], ""temp_c"": 13, ""dewpoint_c"": 7, ""altim_in_hg"": 30.0}]},
  {""id"": ""KJFK"", ""lat"": 40.6398, ""lon"": -73.7789, ""elevation_m"": 4, ""observations"": [
    {""age_min"": 30, ""wind_dir"": 310, ""wind_kt"": 18, ""visibility_mi"": 10.0, ""sky"": [[""SCT"", 6000]], ""temp_c"": 3, ""dewpoint_c"": -6, ""altim_in_hg"": 30.12}]}]}";

        readonly List<Process> servers = new List<Process>();
        /// <summary>
        /// A GUID-named folder under the temp path holds the data file, and Dispose removes it with
        /// its contents.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "bellaria-weather-" + Guid.NewGuid().ToString("N"));

        public WeatherStandIn()
        {
            Directory.CreateDirectory(folder);
            string data = Path.Combine(folder, "stations.json");
            File.WriteAllText(data, Stations);
            // A null clock leaves the first server on the machine's clock. The second server is
            // given a fixed start instant for the time tests.
            string metar = Start(data, null);
            string clock = Start(data, "2024-02-29T23:58:00Z");
            StandInProcess.SetAddress("MetarUrl", metar + "/adds/dataserver_current/");
            StandInProcess.SetAddress("TimeUrl", clock + "/");
        }

        string Start(string data, string clock)
        {
            // Binding to port 0 lets the system pick a free port, which is read and then released
            // so the Python server can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string dir = Path.GetDirectoryName(typeof(WeatherStandIn).Assembly.Location);
            while (!File.Exists(Path.Combine(dir, "stubs", "weather", "weather.py"))) dir = Path.GetDirectoryName(dir);
            var p = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(dir, "stubs", "weather", "weather.py") + "\" " + port + " \"" + data + "\"" + (clock != null ? " " + clock : "")) { UseShellExecute = false });
            servers.Add(p);
            // Polls the port up to 100 times, 100 ms apart, for about ten seconds in all, until a
            // connection succeeds. The base URL is returned without a trailing slash, and the
            // constructor adds the path.
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) return "http://127.0.0.1:" + port; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new TimeoutException("the weather stand-in did not start");
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException for a process that has already exited.
            // Ignoring it lets the remaining servers still be killed and the folder deleted.
            foreach (var p in servers) { try { p.Kill(); } catch (InvalidOperationException) { } }
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// Sharing the program collection keeps these tests from running alongside the transponder
    /// tests, which drive the same program.
    /// </summary>
    [Collection("program")]
    public class WeatherTests : IClassFixture<WeatherStandIn>
    {
        // the program starts (and empties its scratch home) before a test touches its profile
        public WeatherTests() { App.Start(); }

        static Control Find(string name) { return App.Form.Controls.Find(name, true).Single(); }

        static void Click(string name) { App.Ui(() => ((Button)Find(name)).PerformClick()); }

        /// <summary>Ticks or unticks a check box and calls the Click handler the designer wires to it.</summary>
        static void Toggle(string name)
        {
            App.Ui(() =>
            {
                var box = (CheckBox)Find(name);
                box.Checked = !box.Checked;
                // Changing Checked in code raises no Click, which is why the handler is invoked
                // directly. A name with no matching handler makes GetMethod return null and Invoke
                // throw.
                typeof(MainDialog).GetMethod(name + "_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(App.Form, new object[] { box, EventArgs.Empty });
            });
        }

        static decimal Qnh { get { return App.Ui(() => ((NumericUpDown)Find("nudQnH")).Value); } }

        static void Connect()
        {
            Click("buttonConnect");
            // Connecting counts as done only once the Disconnect button becomes enabled.
            Assert.True(App.WaitFor(() => Find("buttonDisconnect").Enabled));
        }

        static void Disconnect()
        {
            Click("buttonDisconnect");
            Assert.True(App.WaitFor(() => Find("buttonConnect").Enabled));
        }

        /// <summary>
        /// True when any logged call starts with start and contains part. The empty default part
        /// matches every call.
        /// </summary>
        static bool Logged(string start, string part = "") { return SimConnect.StandIn.CallLog.Any(c => c.StartsWith(start) && c.Contains(part)); }

        [Fact]
        public void MetarButtonShowsTheReportOfTheNearestStation()
        {
            // Starting from 1000 makes the later change to 1018 proof that the reports were
            // fetched.
            App.Ui(() => ((NumericUpDown)Find("nudQnH")).Value = 1000);
            Connect();
            try
            {
                // the first user sample after connecting fetches the reports
                Assert.True(App.WaitFor(() => ((NumericUpDown)Find("nudQnH")).Value == 1018));
                // The click is queued with BeginInvoke instead of being run through App.Ui, so the
                // test thread stays free to poll for the report window the click opens.
                App.Form.BeginInvoke(new Action(() => ((Button)Find("bMetar")).PerformClick()));
                Form box = null;
                Assert.True(App.WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Current NOAA weather report")) != null));
                // The report text is read from the window's private string fields and joined with
                // a bar, so the regex finds it in whichever field holds it.
                string shown = App.Ui(() => string.Join("|", box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(box))));
                App.Ui(() => box.Close());
                // This is the newest LSZH report: wind from 240 at 8 kt, 6.21 miles shown as 9999,
                // and 30.06 inHg as Q1018 (30.06 × 33.864 ≈ 1017.9).
                Assert.Matches(@"LSZH \d{6}Z 24008KT 9999 FEW030 BKN045 12/08 Q1018", shown);
            }
            finally { Disconnect(); }
        }

        [Fact]
        public void SetWeatherSetsQnhAndSendsTheReportsToTheSimulator()
        {
            Connect();
            try
            {
                App.Ui(() => ((NumericUpDown)Find("nudQnH")).Value = 1000);
                // Clearing the log leaves only the calls made by this click.
                SimConnect.StandIn.ClearCallLog();
                Click("bSetWeather");
                // The QNH box changes before the click returns, so no wait is needed here.
                Assert.Equal(1018, Qnh);
                var weather = SimConnect.StandIn.CallLog.Where(c => c.StartsWith("Weather")).ToList();
                Assert.Equal("WeatherSetModeCustom()", weather[0]);
                // The global report is built from the nearest report, LSZH, with cloud bases
                // raised by the station's elevation. 432 m is about 1417 ft, so 3000 becomes
                // FEW044 and 4500 becomes BKN059.
                Assert.Matches(@"^WeatherSetObservation\(0, ""GLOB METAR \d{4}Z 240008KT&D1000.* FEW044 BKN059 12/08 Q1018""\)$", weather[1]);
                Assert.Contains(weather, c => c.StartsWith("WeatherSetObservation(0, \"LSZH METAR ") && c.EndsWith("12/08 Q1018\")"));
                Assert.Contains(weather, c => c.StartsWith("WeatherSetObservation(0, \"LSMD METAR ") && c.EndsWith("Q1013\")"));
                // There are four calls: the mode switch, the global report, and one each for LSZH
                // and LSMD. LFSB is too old and KJFK is out of range.
                Assert.Equal(4, weather.Count);
            }
            finally { Disconnect(); }
        }

        [Fact]
        public void AutomaticWeatherSetsTheWeatherOnConnectAndAgainWhenThePositionChanges()
        {
            // Automatic weather is turned on before connecting, so the connection itself must
            // trigger a weather update.
            Toggle("cbAutoWeather");
            try
            {
                SimConnect.StandIn.ClearCallLog();
                Connect();
                Assert.True(App.WaitFor(() => Logged("WeatherSetObservation", "GLOB METAR")));
                SimConnect.StandIn.ClearCallLog();
                // A position change event raised by SimConnect.StandIn must cause a second full
                // update.
                SimConnect.StandIn.RaiseSystemEvent("PositionChanged");
                Assert.True(App.WaitFor(() => Logged("WeatherSetModeCustom") && Logged("WeatherSetObservation", "GLOB METAR")));
            }
            finally
            {
                // Toggling back off in finally keeps later tests from connecting with automatic
                // weather on. The assertion after the block confirms the setting really was turned
                // off.
                Toggle("cbAutoWeather");
                Disconnect();
            }
            Assert.False(Definitions.Instance.AutoRefreshWeather);
        }

        [Fact]
        public void SetTimeSendsTheUtcDateOfTheTimeServer()
        {
            Connect();
            try
            {
                SimConnect.StandIn.ClearCallLog();
                Click("bSetTime");
                // Only client events whose names contain ZULU_ are kept, in the order they were
                // sent.
                var events = SimConnect.StandIn.CallLog.Where(c => c.StartsWith("TransmitClientEvent") && c.Contains("ZULU_")).ToList();
                Assert.Equal(4, events.Count);
                Assert.Contains("ZULU_YEAR_SET->ZULU_YEAR_SET\", 2024,", events[0]);
                // Day of year 60: the fixed instant falls on the last day of February in a leap
                // year, 31 + 29.
                Assert.Contains("ZULU_DAY_SET->ZULU_DAY_SET\", 60,", events[1]);
                Assert.Contains("ZULU_HOURS_SET->ZULU_HOURS_SET\", 23,", events[2]);
                // The server's clock starts at 23:58 and keeps running, so the minute may already
                // be 59.
                Assert.Matches("ZULU_MINUTES_SET->ZULU_MINUTES_SET\", 5[89],", events[3]);
            }
            finally { Disconnect(); }
        }

        [Fact]
        public void AutomaticTimeSetsTheClockOnConnect()
        {
            Toggle("cbAutoTime");
            try
            {
                SimConnect.StandIn.ClearCallLog();
                Connect();
                // Waiting is needed because the automatic time update runs on its own after the
                // connection rather than inside the click.
                Assert.True(App.WaitFor(() => Logged("TransmitClientEvent", "ZULU_YEAR_SET->ZULU_YEAR_SET\", 2024,")));
            }
            finally
            {
                Toggle("cbAutoTime");
                Disconnect();
            }
            // Confirms the finally block turned automatic time off again for later tests.
            Assert.False(Definitions.Instance.AutoRefreshTime);
        }

        [Fact]
        public void StationReportsAreParsedAndTheNearestStationIsChosen()
        {
            var all = new Dictionary<string, Metar>();
            var client = new NoaaClient();
            // The position is under a kilometre from LSZH and roughly 10 km from LSMD.
            Metar nearest = client.RequestStationReports(new GeoLocation(47.4582, 8.5556), all);

            // within 120 miles and the last hour: LSZH (newest report kept) and LSMD; LFSB is too old
            Assert.Equal(new[] { "LSMD", "LSZH" }, all.Keys.OrderBy(k => k).ToArray());
            // LSZH's 20-minute-old report won over its 50-minute-old one.
            Assert.Same(all["LSZH"], nearest);
            Assert.Equal(1018, nearest.qnh);                      // 30.06 inHg
            Assert.Equal(1013, all["LSMD"].qnh);                  // 29.92 inHg
            Assert.Matches(@"^LSZH \d{6}Z 24008KT", nearest.raw);
            Assert.Matches(@"^\d{4}Z$", nearest.zuluObservationTime);
            // The observation time follows the data's age_min of 20, with slack for the time the
            // test takes.
            Assert.InRange((DateTime.UtcNow - nearest.ObservationTime.ToUniversalTime()).TotalMinutes, 19, 22);
            // LSMD's 4.35 miles below shows that smaller values are kept as given.
            Assert.InRange(nearest.visibility, 40, 80);           // the 6.21 mile cap is replaced
            Assert.Equal(new[] { "FEW", "BKN" }, nearest.skyConditions.Select(s => s.skyCover));
            Assert.Equal(4500, nearest.skyConditions[1].cloudBaseFt);
            Metar lsmd = all["LSMD"];
            Assert.Equal(new[] { 250, 12, 22, -2, -3, 448 }, new[] { lsmd.winddir, lsmd.windspeed, lsmd.windgust, lsmd.temp, lsmd.dewpoint, lsmd.elevation_m });
            Assert.Equal(4.35, lsmd.visibility);
            Assert.Equal("-RA BR", lsmd.wxstring);

            // no station in range: nothing found
            Assert.Null(client.RequestStationReports(new GeoLocation(0, -150), all));
            // The call empties the dictionary it is given even when nothing is found, so earlier
            // results do not linger.
            Assert.Empty(all);
        }

        [Fact]
        public void SimMetarIsBuiltFromTheReport()
        {
            // The fields mirror the LSMD observation in the station data, filled by hand so this
            // test needs no server.
            var m = new Metar
            {
                station = "LSMD", raw = "LSMD 140332Z 25012G22KT 7000 -RA BR OVC012 M02/M03 Q1013", zuluObservationTime = "0332Z",
                winddir = 250, windspeed = 12, windgust = 22, visibility = 4.35, wxstring = "-RA BR", elevation_m = 448,
                temp = -2, dewpoint = -3, qnh = 1013
            };
            m.skyConditions.Add(new SkyCondition { skyCover = "OVC", cloudBaseFt = 1200 });

            string local = m.GetSimMetar(false);
            // surface wind with gust and its turbulence/shear, upper wind layers to 9998 m, variable range
            Assert.Matches(@"^LSMD METAR 0332Z 250012G22KT&D1000[OMHS][MSI] (\d{6}G\d{2,}KT&A\d{4}[NOMHS][GMSI] )+\d{3}V\d{3} ", local);
            Assert.Contains("&A9998", local);
            // visibility layers from 7001 m, the first weather token, cloud base raised by the elevation (1200 ft + 448 m)
            Assert.Matches(@" 7001M&B0001&D\d{4} .*-RA OVC027 -02/-03 Q1013$", local);
            // Only the first weather token, -RA, is kept; BR is dropped.
            Assert.DoesNotContain(" BR ", local);

            // Passing true replaces the station name with GLOB.
            Assert.StartsWith("GLOB METAR 0332Z ", m.GetSimMetar(true));
            // A report with no data besides its station yields no sim METAR at all.
            Assert.Equal("", new Metar { station = "LSMD" }.GetSimMetar(true));
        }
    }
}
