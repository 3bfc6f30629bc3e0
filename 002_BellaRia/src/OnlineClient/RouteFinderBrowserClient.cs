using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Net;
#if !LEVELD
#endif
using System.Threading;

namespace BellaRia.OnlineClient
{
    public partial class RouteFinderBrowserClient : BellaRia.OnlineClient.RouteFinderSC
    {
        private Definitions profile = Definitions.Instance;

        private Int64 sessionId = 1045713465;
        private string cycle = "1902";

        private string lastFromIcao = "LIRF";
        private string lastToIcao = "EGLL";

        private CultureInfo culture;
        private NumberFormatInfo numberFormat;

        private int requestCount = 0;

        public RouteFinderBrowserClient()
        {
            InitializeComponent();

            this.Load += RouteFinderBrowserClient_Load;

            webBrowser.DocumentCompleted += WebBrowser1_DocumentCompleted;

            culture = new CultureInfo("en-US");
            numberFormat = culture.NumberFormat;

            refreshTimer = new System.Windows.Forms.Timer();
            refreshTimer.Interval = 250;
            refreshTimer.Tick += RefreshTimer_Tick;
        }

        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            refreshTimer.Stop();

            if (_StopMe)
            {
                this.Close();
                return;
            }

            AiAircraft acObj = null;

            while (MainDialog.Instance._RouteRequestQueue.TryDequeue(out acObj))
            {
                if (acObj != null)
                {
                    acObj.RouteByRouteFinder = true;
                    GetRouteRF(acObj);
                    MainDialog.Instance._RouteResultQueue.Enqueue(acObj);
                }

                if (requestCount >= 5)
                {
                    requestCount = 0;

                    // get a new set of browser params, since this can crash Internet Explorer after some time
                    webBrowser.Navigate("http://rfinder.asalink.net/free/");

                    break; // wait for next tick
                }
            }


            refreshTimer.Start();
        }

        private void RouteFinderBrowserClient_Load(object sender, EventArgs e)
        {
            webBrowser.Navigate("http://rfinder.asalink.net/free/");
            refreshTimer.Start();
        }

        private void WebBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                webBrowser.Document.GetElementById("id1").InnerText = lastFromIcao;
                webBrowser.Document.GetElementById("id2").InnerText = lastToIcao;
                webBrowser.Document.GetElementById("minalt").InnerText = "FL200";
                webBrowser.Document.GetElementById("maxalt").InnerText = "FL420";

                {

                    HtmlElement elem = webBrowser.Document.GetElementById("usesid");
                    if (elem != null)
                    {
                        elem.InvokeMember("click");
                    }

                    elem = webBrowser.Document.GetElementById("usestar");
                    if (elem != null)
                    {
                        elem.InvokeMember("click");
                    }

                    {
                        for (int i = 1; i < webBrowser.Document.All.Count; i++)
                        {
                            HtmlElement el = webBrowser.Document.All[i];
                            string check = (el.InnerHtml != null ? el.InnerHtml.ToLower() : "");

                            if (check.StartsWith("<INPUT type=hidden".ToLower()) && check.Contains("name=k>".ToLower()))
                            {
                                int start = check.IndexOf("value=") + 6;
                                int len = check.IndexOf(" ", start);
                                try
                                {
                                    sessionId = Int64.Parse(check.Substring(start, len - start));
                                }
                                catch { }
                            }

                            if (check.Contains(("<select name=dbid>").ToLower()))
                            {
                                int start = check.IndexOf(("<select name=dbid>").ToLower()) + 41;
                                try
                                {
                                    cycle = check.Substring(start, 4);
                                }
                                catch { }
                            }

                        }

                    }
                }
            }
            catch { }
        }

        public string CutIcaoFromString(string icao)
        {
            if (icao == null) { return null; }

            if (icao.Length > 4 && icao.IndexOf(" ") > 0)
            {
                return icao.Substring(0, icao.IndexOf(" ")).Trim();
            }

            return icao.Trim();
        }


        public void GetRouteRF(AiAircraft newAc)
        {
            requestCount ++;
            string fromIcao = CutIcaoFromString(newAc.fromICAO);
            string toIcao = CutIcaoFromString(newAc.toICAO);

            List<GeoLocation> wayPoints = new List<GeoLocation>();
            string usedWaypoints = "AI Route: ";
            try
            {

                // if route could be found, add wpts to list
                lastFromIcao = fromIcao == null ? "" : fromIcao;
                lastToIcao = toIcao == null ? "" : toIcao;

#if !LEVELD
                webBrowser.Document.GetElementById("id1").InnerText = lastFromIcao;
                webBrowser.Document.GetElementById("id2").InnerText = lastToIcao;
#endif

                WebRequest request = System.Net.WebRequest.Create("http://rfinder.asalink.net/free/autoroute_rtx.php");

                
                string postData = "id1=" + fromIcao + "&ic1=&id2=" + toIcao + "&ic2=&minalt=FL200&maxalt=FL420&lvl=B&dbid=" + cycle + "&usesid=N&usestar=N&easet=Y&rnav=Y&tacan=N&nats=R&k=" + sessionId;


                // Create POST data and convert it to a byte array.
                byte[] byteArray = Encoding.Default.GetBytes(postData);

                // Set the Method property of the request to POST.
                request.Method = "POST";

                // Set the ContentType property of the WebRequest.
                request.ContentType = "application/x-www-form-urlencoded";

                // Set the ContentLength property of the WebRequest.
                request.ContentLength = byteArray.Length;

                // Get the request stream.
                Stream dataStream = request.GetRequestStream();

                // Write the data to the request stream.
                dataStream.Write(byteArray, 0, byteArray.Length);

                // Close the Stream object.
                dataStream.Flush();
                dataStream.Close();

                // Receive the response.
                WebResponse response = request.GetResponse();

                // Get the stream containing content returned by the server.
                dataStream = response.GetResponseStream();

                // Open the stream using a StreamReader for easy access.
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                reader.Close();
                response.Close();

                if (responseFromServer != null)
                {
                    int startSearch = responseFromServer.IndexOf("Name/Remarks") + ("Name/Remarks").Length;
                    int endSearch = responseFromServer.IndexOf("</pre>", startSearch);
                    if (startSearch > 0 && endSearch > 0 && endSearch > startSearch)
                    {
                        string flightPlan = responseFromServer.Substring(startSearch, endSearch - startSearch);

                        string[] fields = flightPlan.Split('\n');

                        if (fields.Length > 2)
                        {
                            for (int i = 0; i < fields.Length - 1; i++)
                            { // last element is empty
                                string[] fldPrep = fields[i].Split(' ');
                                if (!fldPrep[0].Equals(fromIcao) && !fldPrep[0].Equals(toIcao))
                                {
                                    ParseAndAdd(fldPrep, wayPoints);
                                    usedWaypoints += fldPrep[0] + " ";
                                }
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            if (wayPoints.Count > 5)
            {
                List<GeoLocation> routelist = new List<GeoLocation>();
                Int32 only_these = wayPoints.Count / wayPoints.Count;
                if (only_these == 0)
                {
                    only_these = 1;
                }
                usedWaypoints = "AI Route: ";
                routelist.Add(wayPoints[0]);
                usedWaypoints += wayPoints[0].Icao + " ";
                for (int j = 1; j < wayPoints.Count - 2; j++)
                {
                    if (j % only_these == 0)
                    {
                        routelist.Add(wayPoints[j]);
                        usedWaypoints += wayPoints[j].Icao + " ";
                    }
                }
                routelist.Add(wayPoints[wayPoints.Count - 1]);
                usedWaypoints += wayPoints[wayPoints.Count - 1].Icao + " ";
            }
            if (wayPoints.Count >= 2)
            {
                newAc.aifp.waypoints.Clear();
                newAc.aifp.waypoints.AddRange(wayPoints);

                return;
            }

            newAc.aifp.waypoints.Clear();

            AirportInformation depInfo = profile.rwDB.GetAirport(fromIcao);
            AirportInformation arrInfo = profile.rwDB.GetAirport(toIcao);


            Double depdist = GeoCalc.distanceFeet(newAc.startLoc, depInfo.MyLocation);
            Double arrdist = GeoCalc.distanceFeet(newAc.startLoc, arrInfo.MyLocation);


            if (depdist < 35 * Definitions.NmInFeet)
            {
                Double headingToLoc = GeoCalc.degreeBearing(depInfo.MyLocation, newAc.startLoc);
                GeoLocation farPointInHeading = GeoCalc.FindPointAtDistanceFrom(depInfo.MyLocation, headingToLoc, 40);
                newAc.aifp.waypoints.Add(farPointInHeading);
            }

            newAc.aifp.waypoints.Add(newAc.startLoc);

            if (arrdist > 80 * Definitions.NmInFeet)
            {
                Double headingToLoc = GeoCalc.degreeBearing(arrInfo.MyLocation, newAc.startLoc);
                GeoLocation farPointInHeading = GeoCalc.FindPointAtDistanceFrom(arrInfo.MyLocation, headingToLoc, 60);
                newAc.aifp.waypoints.Add(farPointInHeading);
            }
        }

        private bool ParseAndAdd(string[] fldPrep, List<GeoLocation> retList)
        {
            List<string> areaFld = new List<string>();
            foreach (string fldDesc in fldPrep)
            {
                if (fldDesc.Trim().Length > 0)
                {
                    areaFld.Add(fldDesc);
                }
            }
            if (areaFld.Count > 5)
            {
                string strLat = areaFld[areaFld.Count - 3];
                string strLong = areaFld[areaFld.Count - 2];
                try
                {
                    double Lat = ParseLLstr(strLat);
                    double Long = ParseLLstr(strLong);

                    GeoLocation nLoc = new GeoLocation(Lat, Long);
                    nLoc.Icao = fldPrep[0];

                    retList.Add(nLoc);

                    return true;
                }
                catch { }


            }

            return false;
        }

        private double ParseLLstr(string llstr)
        {
            string[] llPiece = llstr.Replace("&deg;", " ").Replace("'", " ").Replace("\"", " ").Split(' ');

            // word los dos pirmeros numeros sacados del string
            Double dValue = ParseNumerics(llPiece[0]);

            // los anyadimos con los minutos
            dValue += Convert.ToDouble(decimal.Parse(llPiece[1], culture)) / 60.0;
            if (llPiece.Length >= 3)
                dValue += Convert.ToDouble(decimal.Parse(llPiece[2], culture)) / 3600.0;

            // y añadimos el signo seguns o que sexa sur (south) a norte (north)
            if ((llPiece[0].StartsWith("S") || llPiece[0].StartsWith("W")))
                dValue *= -1;

            return dValue;
        }

        private Double ParseNumerics(string anyString)
        {
            String myServiceIdString = "";

            for (int i = 0; i < anyString.Length; i++)
            {

                // Loop through all characters, testing if the moving character is a number or not.
                if (isNumeric(anyString[i]))
                {
                    myServiceIdString += anyString[i].ToString();

                }
                else if (i + 1 < anyString.Length && myServiceIdString.Length > 0 && isNumeric(anyString[i + 1]))
                {
                    myServiceIdString += ".";
                }

            }

            return Double.Parse(myServiceIdString);
        }

        private bool isNumeric(char checkChr)
        {
            if (checkChr >= '0' && checkChr <= '9')
                return true;

            return false;
        }

    }

}
