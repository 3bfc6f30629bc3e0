/*
 * Resolves AI aircraft routes through a web route-finder service, driven by a Windows Forms timer.
 * Load points the embedded browser at the service page, and each page load refills the page's form
 * and scrapes a session value and a data cycle into fields. Each tick drains the shared request
 * queue, posts each aircraft's airport pair to the service, parses the returned waypoint table
 * into the flight plan, and enqueues the aircraft on the result queue. After five posts the page
 * is reloaded to refresh the session and cycle. An aircraft with fewer than two parsed points gets
 * a short fallback route built around its start location.
 */
namespace BellaRia.OnlineClient
{

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Windows.Forms;
    using System.Globalization;

    public partial class RouteFinderBrowserClient : RouteFinderSC
    {
        /// <summary>
        /// Shared settings object; its airport database supplies the endpoints for the fallback
        /// route.
        /// </summary>
        private Definitions profile = Definitions.Instance;
        /// <summary>
        /// A fixed en-US culture, so the minute and second fields of coordinates parse with a dot
        /// as the decimal separator whatever the machine's locale.
        /// </summary>
        private CultureInfo culture;
        private NumberFormatInfo numberFormat;
        /// <summary>
        /// Sent as the k form value; it is replaced whenever a loaded page carries a hidden k input
        /// whose value parses as a number.
        /// </summary>
        long sessionId = 1045713465;
        /// <summary>
        /// Sent as the dbid form value; it is replaced by four characters scraped near the page's
        /// dbid select list.
        /// </summary>
        string cycle = "1902";
        /// <summary>
        /// Airports written into the page's id1 and id2 fields on each load; GetRouteRF overwrites
        /// them with the last requested pair.
        /// </summary>
        string lastFromIcao = "LIRF";
        string lastToIcao = "EGLL";
        /// <summary>
        /// Posts since the last page reload; GetRouteRF increments it and the tick resets it once
        /// it reaches five.
        /// </summary>
        int requestCount = 0;
        public RouteFinderBrowserClient()
        {
            InitializeComponent();
            this.Load += new EventHandler(RouteFinderBrowserClient_Load);
            webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(WebBrowser1_DocumentCompleted);
            culture = new CultureInfo("en-US");
            numberFormat = culture.NumberFormat;
            this.refreshTimer = new Timer();
            this.refreshTimer.Interval = 250;  /* one time is all it takes, we renew the web connection after 5 requests */
            this.refreshTimer.Tick += this.RefreshTimer_Tick;
        }

        /// <summary>
        /// Stops the timer for the whole batch, so the next wait starts only after every dequeued
        /// aircraft has been routed.
        /// </summary>
        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            this.refreshTimer.Stop();

            if (this._StopMe)
            {
                this.Close();
                // Mono ignores Close while a modal window of any thread is open: the next tick tries again
                if (!this.IsDisposed) refreshTimer.Start();
            }
            else
            {
                AiAircraft newAc = null;
                // Each aircraft is routed synchronously and handed to the result queue with its
                // waypoints already replaced.
                while (MainDialog.Instance._RouteRequestQueue.TryDequeue(out newAc))
                {
                    if (newAc != null)
                    {
                        newAc.RouteByRouteFinder = true;
                        this.GetRouteRF(newAc);
                        MainDialog.Instance._RouteResultQueue.Enqueue(newAc);
                    }
                    // This check runs after every dequeue, even a null item. The reload completes
                    // only through the message loop, so breaking out leaves the rest of the queue
                    // for a later tick, after DocumentCompleted has had a chance to refresh the
                    // session and cycle.
                    if (requestCount >= 5)
                    {
                        requestCount = 0;
                        this.webBrowser.Navigate(ServiceAddress.Get("RouteFinderUrl"));
                        break;
                    }
                }
                this.refreshTimer.Start();
            }
        }

        private void RouteFinderBrowserClient_Load(object sender, EventArgs e)
        {
            // The first navigation starts the page load whose DocumentCompleted seeds the session
            // and cycle; the timer starts at once, so early requests use the field defaults.
            this.webBrowser.Navigate(ServiceAddress.Get("RouteFinderUrl"));
            this.refreshTimer.Start();
        }

        private void WebBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // When an element is missing, GetElementById returns null and the next InnerText
            // access throws. The empty catch swallows that, which skips every later step,
            // including the scrape.
            try
            {
                this.webBrowser.Document.GetElementById("id1").InnerText = this.lastFromIcao;
                this.webBrowser.Document.GetElementById("id2").InnerText = this.lastToIcao;
                this.webBrowser.Document.GetElementById("minalt").InnerText = "FL200";
                this.webBrowser.Document.GetElementById("maxalt").InnerText = "FL420";
                // The usesid and usestar inputs are clicked only when the page has them.
                HtmlElement usesids3 = this.webBrowser.Document.GetElementById("usesid");
                if (usesids3 != null) usesids3.InvokeMember("click");
                usesids3 = this.webBrowser.Document.GetElementById("usestar");
                if (usesids3 != null) usesids3.InvokeMember("click");
                String aipCycle = DateTime.Now.Year + Definitions.make2Digits(DateTime.Now.Month) + Definitions.make2Digits(DateTime.Now.Day);
                // Scans every element except index 0, comparing lowercased inner HTML so the case
                // of tags in the page does not matter.
                for (int i = 1; i < this.webBrowser.Document.All.Count; i++)
                {
                    HtmlElement elm = this.webBrowser.Document.All[i];
                    String outer = elm.InnerHtml != null ? elm.InnerHtml.ToLower() : "";
                    if (outer.StartsWith("<INPUT type=hidden".ToLower()) && outer.Contains("name=k>".ToLower()))
                    {
                        // Takes the text after value= up to the next space: for <input type=hidden
                        // value=123 name=k> that is 123. A failed parse keeps the previous session
                        // value.
                        int xStart = outer.IndexOf("value=") + 6;
                        int xEnd = outer.IndexOf(" ", xStart);
                        try
                        {
                            this.sessionId = long.Parse(outer.Substring(xStart, xEnd - xStart));
                        }
                        catch { }

                    }
                    if (outer.Contains("<select name=dbid>".ToLower()))
                    {
                        // Reads four characters at a fixed offset of 41 from the start of the dbid
                        // select tag; if the text is too short, Substring throws and the previous
                        // cycle stays.
                        int xStart = outer.IndexOf("<select name=dbid>".ToLower()) + 41;
                        try
                        {
                            this.cycle = outer.Substring(xStart, 4);
                        }
                        catch { }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reduces an airport label to its code: "EDDF Frankfurt" gives "EDDF", and "EDDF" stays
        /// "EDDF". A string of four or fewer characters, or one whose first space is at index 0, is
        /// only trimmed, so " EDDF X" becomes "EDDF X". Null stays null.
        /// </summary>
        public string CutIcaoFromString(string icao)
        {
            if (icao == null) return null;
            else if (icao.Length > 4 && icao.IndexOf(" ") > 0)
            {
                return icao.Substring(0, icao.IndexOf(" ")).Trim();
            }
            else return icao.Trim();
        }

        public void GetRouteRF(AiAircraft newAc)
        {
            // The request counts toward the five-post reload even when it fails below.
            this.requestCount++;
            string APFrom = CutIcaoFromString(newAc.fromICAO);
            string APTo = CutIcaoFromString(newAc.toICAO);
            List<GeoLocation> aiRoute = new List<GeoLocation>();
            String result = "AI Route: ";

            // Any network or parsing exception ends the request silently and keeps whatever points
            // were parsed before it.
            try
            {
                // Remembered so the next page reload pre-fills the same pair; a null code is
                // stored as an empty string.
                this.lastFromIcao = APFrom ?? "";
                this.lastToIcao = APTo ?? "";
                // Without a loaded page (Mono's WebBrowser has no engine) the form is not refilled.
                if (webBrowser.Document != null)
                {
                    webBrowser.Document.GetElementById("id1").InnerText = this.lastFromIcao;
                    webBrowser.Document.GetElementById("id2").InnerText = this.lastToIcao;
                }

                // The endpoint is built by appending autoroute_rtx.php directly to the configured
                // address.
                WebRequest req = WebRequest.Create(ServiceAddress.Get("RouteFinderUrl") + "autoroute_rtx.php");
                // Form body with a fixed altitude band, level and option flags; the airport codes,
                // cycle and session value are concatenated without URL escaping.
                string postData =
                    "id1=" + APFrom + "&ic1=&id2=" + APTo + "&ic2=&minalt=FL200&maxalt=FL420&lvl=B&dbid=" + this.cycle + "&usesid=N&usestar=N&easet=Y&rnav=Y&tacan=N&nats=R&k=" +
                        this.sessionId.ToString();
                byte[] send = Encoding.Default.GetBytes(postData);//　転送するデータをEncodeする
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                req.ContentLength = send.Length;
                Stream stream = req.GetRequestStream();
                stream.Write(send, 0, send.Length);
                stream.Flush();
                stream.Close();
                // GetResponse blocks the form's thread until the service answers, so ticks and
                // page events wait meanwhile.
                WebResponse res = req.GetResponse();
                StreamReader sr = new StreamReader(res.GetResponseStream());
                string resource = sr.ReadToEnd();
                sr.Close();
                res.Close();
                if (resource != null)
                {
                    // The waypoint table is the text after the "Name/Remarks" header, which is 12
                    // characters long, up to the next </pre>.
                    int gefPos = resource.IndexOf("Name/Remarks") + 12;
                    int gefPosEnd = resource.IndexOf("</pre>", gefPos);
                    if (gefPos > 0 && gefPosEnd > 0 && gefPosEnd > gefPos)
                    {
                        string res1 = resource.Substring(gefPos, gefPosEnd - gefPos);
                        // Each line is one waypoint row. More than two lines are required, and the
                        // last piece, the text after the final newline, is never parsed.
                        string[] foldersPrep = res1.Split('\n');
                        if (foldersPrep.Length > 2)
                        {
                            for (int i = 0; i < foldersPrep.Length - 1; i++)
                            {
                                string row = foldersPrep[i];
                                string[] rowPrep = row.Split(' ');
                                // Rows whose first token is the departure or destination code are
                                // skipped, so the airports themselves never become waypoints.
                                if (!rowPrep[0].Equals(APFrom) && !rowPrep[0].Equals(APTo))
                                {
                                    ParseAndAdd(rowPrep, aiRoute);
                                    result += rowPrep[0] + " ";
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            if (aiRoute.Count > 5)
            {
                List<GeoLocation> newRoute = new List<GeoLocation>();
                int step = aiRoute.Count / aiRoute.Count;
                if (step == 0) step = 1;
                result = "AI Route: ";
                newRoute.Add(aiRoute[0]);
                result += aiRoute[0].Icao + " ";
                for (int i = 1; i < aiRoute.Count - 2; i++)
                {
                    if (i % step == 0)
                    {
                        newRoute.Add(aiRoute[i]);
                        result += aiRoute[i].Icao + " ";
                    }
                }
                newRoute.Add(aiRoute[aiRoute.Count - 1]);
                result += aiRoute[aiRoute.Count - 1].Icao + " ";
            }

            // Two or more parsed points replace the flight plan outright; otherwise a fallback is
            // built from the airport database.
            if (aiRoute.Count >= 2)
            {
                newAc.aifp.waypoints.Clear();
                newAc.aifp.waypoints.AddRange(aiRoute);
            }
            else
            {
                newAc.aifp.waypoints.Clear();

                Database.AirportInformation airportFrom = profile.rwDB.GetAirport(APFrom);
                Database.AirportInformation airportTo = profile.rwDB.GetAirport(APTo);
                // Distances are in feet, so the thresholds multiply nautical miles by NmInFeet.
                double distFrom = GeoCalc.distanceFeet(newAc.startLoc, airportFrom.MyLocation);
                double distTo = GeoCalc.distanceFeet(newAc.startLoc, airportTo.MyLocation);
                // A start within 35 nm of departure gets, before it, a point at distance 40 from
                // the departure airport on the bearing from that airport toward the start.
                if (distFrom < 35 * Definitions.NmInFeet)
                {
                    double bearingFrom = GeoCalc.degreeBearing(airportFrom.MyLocation, newAc.startLoc);
                    GeoLocation departPoint = GeoCalc.FindPointAtDistanceFrom(airportFrom.MyLocation, bearingFrom, 40);
                    newAc.aifp.waypoints.Add(departPoint);
                }
                newAc.aifp.waypoints.Add(newAc.startLoc);

                // A destination more than 80 nm away adds a final point at distance 60 from it on
                // the bearing toward the start. For example, a start 20 nm from departure and 300
                // nm from the destination yields three points: the departure point, the start and
                // the arrival point.
                if (distTo > 80 * Definitions.NmInFeet)
                {
                    double bearingTo = GeoCalc.degreeBearing(airportTo.MyLocation, newAc.startLoc);
                    GeoLocation arrivePoint = GeoCalc.FindPointAtDistanceFrom(airportTo.MyLocation, bearingTo, 60);
                    newAc.aifp.waypoints.Add(arrivePoint);
                }
            }
        }

        /// <summary>
        /// Keeps only non-empty tokens, because runs of spaces split into empty strings. A row
        /// needs more than five of them; latitude is third from last and longitude second from
        /// last. Returns false, leaving retList unchanged, when there are too few fields or a parse
        /// fails.
        /// </summary>
        private bool ParseAndAdd(string[] fldPrep, List<GeoLocation> retList)
        {
            List<string> fld = new List<string>();
            foreach (string item in fldPrep)
            {
                if (item.Trim().Length > 0) fld.Add(item);
            }
            if (fld.Count > 5)
            {
                string latStr = fld[fld.Count - 3];
                string lonStr = fld[fld.Count - 2];

                try
                {
                    // "S 38&deg; 19' 1&quot; W 59&deg; 19' 41
                    GeoLocation gl = new GeoLocation(ParseLLstr(latStr), ParseLLstr(lonStr));
                    // The name comes from the raw first token, which is empty when the row begins
                    // with a space.
                    gl.Icao = fldPrep[0];
                    retList.Add(gl);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Converts a degree-minute-second token to signed decimal degrees. &amp;deg;, apostrophes
        /// and double quotes become spaces, and the pieces are then degrees, minutes and optional
        /// seconds: N50&amp;deg;2'30 gives 50 + 2/60 + 30/3600 = 50.0417. An S or W prefix on the
        /// degrees piece negates the total. A missing minutes piece or an empty piece throws, and
        /// ParseAndAdd catches that.
        /// </summary>
        private double ParseLLstr(string llstr)
        {
            string[] fld = llstr.Replace("&deg;", " ").Replace("'", " ").Replace("\"", " ").Split(' ');
            double deg = ParseNumerics(fld[0]);
            deg += Convert.ToDouble(decimal.Parse(fld[1], culture)) / (double)60;
            if (fld.Length >= 3) deg += Convert.ToDouble(decimal.Parse(fld[2], culture)) / (double)3600;
            if (fld[0].StartsWith("S") || fld[0].StartsWith("W")) deg *= -1;
            return deg;
        }

        /// <summary>
        /// Collects the digits of a string, and turns a non-digit that sits between two digits into
        /// a decimal point. So "N50" gives 50 and "12,5" becomes the text "12.5". Leading and
        /// trailing non-digits are dropped, and a string with no digits leaves an empty string that
        /// double.Parse rejects.
        /// </summary>
        private double ParseNumerics(string anyString)
        {
            string sValue = "";
            for (int i = 0; i < anyString.Length; i++)
            {
                if (isNumeric(anyString[i]))
                {
                    sValue += anyString[i];
                }
                else
                {
                    if (i + 1 < anyString.Length)
                    {
                        if (sValue.Length > 0)
                        {
                            if (isNumeric(anyString[i + 1]))
                            {
                                sValue += ".";
                            }
                        }
                    }
                }
            }

            return double.Parse(sValue);
        }

        /// <summary>
        /// Only ASCII 0 to 9 count; any other character, including other Unicode digits, is treated
        /// as a separator.
        /// </summary>
        private bool isNumeric(char checkChr)
        {
            if (checkChr >= '0' && checkChr <= '9') return true;
            else return false;
        }
    }
}
