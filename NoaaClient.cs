/*
 * Fetches aviation weather over HTTP and turns the XML answer into Metar objects keyed by station
 * or aircraft ident. Each of the three public methods clears the caller's dictionary, builds a
 * query from a rounded longitude and latitude appended to the configured MetarUrl base, reads the
 * whole response synchronously, and walks the data nodes field by field, filling one new Metar per
 * node. A report is stored only under a key not yet in the dictionary, and the method returns the
 * report whose parsed position lies closest to the given location. RequestQNHMulti repeats this
 * for five sample centres and merges all of them into one dictionary. The only state kept between
 * calls is the random source used for visibility.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Xml;

namespace BellaRia
{
    /// <summary>
    /// Downloads weather station reports (METARs) and pilot reports from the aviation weather data
    /// server and parses the XML into Metar objects. Every request is synchronous and blocks the
    /// calling thread until the whole response is read.
    /// </summary>
    public class NoaaClient
    {
        /// <summary>
        /// Random source used only to replace the visibility cap in RequestStationReports with a
        /// varied value.
        /// </summary>
        private Random rnd = new Random();

        /// <summary>
        /// Fills AllMetars with every station reported within 120 miles of loc over the last hour
        /// and returns the station nearest to loc, or null when no report carries a usable
        /// position.
        /// </summary>
        public Metar RequestStationReports(GeoLocation loc, Dictionary<string, Metar> AllMetars)
        {
            List<string> stationSet = new List<string>();

            // The caller's dictionary is emptied first, so after any exception it holds only the
            // stations parsed before the failure.
            AllMetars.Clear();

            // nearestMetar stays null until a report with both coordinates parsed reaches the
            // distance check. nearestDist starts at 0, but it is never compared while nearestMetar
            // is null, because the null test comes first in the condition.
            Metar nearestMetar = null;
            double nearestDist = 0;

            // The coordinates are rounded to two decimals, about half a mile at most, so the query
            // string stays short.
            string latitude = Math.Round(loc.Latitude, 2).ToString();
            // The rounded text is used only to build the query. loc itself is not changed, so the
            // distance checks further down use the unrounded position. Math.Round with no mode
            // sends an exact halfway value to the even digit.
            string longitude = Math.Round(loc.Longitude, 2).ToString();

            // The server expects longitude first and a dot as the decimal separator. ToString uses
            // the current culture, which may write a comma, hence the Replace. Example: 48,35 and
            // 11,79 become "11.79,48.35".
            string sLatLon = longitude.Replace(',', '.') + "," + latitude.Replace(',', '.');
            // The base address from ServiceAddress is joined with no separator, so it must already
            // end where "httpparam" can follow directly. radialDistance takes the radius, a
            // semicolon and then the longitude,latitude pair. hoursBeforeNow=1 limits the answer
            // to the last hour, so one station can appear more than once, which the key check
            // further down deals with.
            string reqUriString = ServiceAddress.Get("MetarUrl") + "httpparam?dataSource=metars&requestType=retrieve&format=xml&radialDistance=120;" + sLatLon + "&hoursBeforeNow=1";

            // WebRequest.Create gives an HttpWebRequest only for http and https addresses. With
            // any other scheme in the configured base, the cast throws InvalidCastException before
            // any request is made.
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(reqUriString);
            webRequest.Method = "GET";
            // The GET carries no body, so the content length is zero and the content type only
            // labels an empty payload.
            webRequest.ContentLength = 0;
            webRequest.ContentType = "text/xml";

            // GetResponse already throws a WebException for most error statuses, so the status
            // check below only catches other non-OK results such as redirects that were not
            // followed.
            using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
            {
                // responseText stays empty when GetResponseStream returns null. Nothing is parsed
                // then, AllMetars stays empty and the method returns null.
                string responseText = string.Empty;

                if (webResponse.StatusCode != HttpStatusCode.OK)
                {
                    // Formatting the status enum writes its name, not its number. The throw leaves
                    // the using block, so the response is disposed before the exception reaches
                    // the caller.
                    string message = String.Format("Request failed. Received HTTP {0}", webResponse.StatusCode);
                    throw new ApplicationException(message);
                }

                string connectionDate = webResponse.Headers["date"]; // uhrzeit des servers

                // The stream and reader sit in nested using blocks inside the response block. All
                // three are disposed even when parsing or a later step throws.
                using (Stream s = webResponse.GetResponseStream())
                {
                    if (s != null)
                    {
                        // A StreamReader built from only a stream decodes UTF-8 unless a byte
                        // order mark at the start names another encoding.
                        using (StreamReader sr = new StreamReader(s))
                        {
                            // ReadToEnd buffers the whole answer in memory, so parsing starts only
                            // after the server has sent everything.
                            responseText = sr.ReadToEnd();

                            XmlDocument xmldoc = new XmlDocument();
                            // LoadXml throws on malformed XML. Nothing here catches it, so the
                            // exception reaches the caller.
                            xmldoc.LoadXml(responseText);

                            // The XPath "response" is evaluated from the document node, so it
                            // matches only a root element of that name. Any other root means no
                            // report is parsed, AllMetars stays empty and null is returned.
                            XmlNode responseNode = xmldoc.SelectSingleNode("response");
                            if (responseNode != null)
                            {
                                // Each field below is parsed in its own try block. A missing or
                                // unparsable field leaves its default value and never drops the
                                // rest of the report.
                                foreach (XmlNode dataNode in responseNode.SelectNodes("data/METAR"))
                                {
                                    // Each data/METAR element gets its own Metar. Any field whose
                                    // element is missing or fails to parse keeps whatever value a
                                    // new Metar starts with.
                                    Metar presentMetar = new Metar();

                                    XmlNode node = dataNode.SelectSingleNode("altim_in_hg");
                                    if (node != null)
                                    {
                                        try
                                        {
                                            // The altimeter text is parsed with the shared number
                                            // format from Definitions instead of the thread
                                            // culture, so a comma culture on this machine does not
                                            // break the dotted values in the XML.
                                            double inhg = double.Parse(node.InnerText, Definitions.Instance.numberFormat);
                                            // Converts inches of mercury to hectopascals, rounded
                                            // to the nearest whole number. Example: 29.92 inHg *
                                            // 33.86666 = 1013.29, which gives 1013.
                                            presentMetar.qnh = Convert.ToInt32(inhg * 33.86666);
                                        }
                                        catch { }
                                    }

                                    // The station_id text later becomes the dictionary key, so it
                                    // decides whether this report is stored or dropped as a
                                    // repeat.
                                    node = dataNode.SelectSingleNode("station_id");
                                    if (node != null)
                                    {
                                        try
                                        {
                                            presentMetar.station = node.InnerText;
                                        }
                                        catch { }
                                    }
                                    
                                    // The raw report text is copied exactly as given, with no
                                    // trimming or decoding.
                                    node = dataNode.SelectSingleNode("raw_text");
                                    if (node != null)
                                    {
                                        try
                                        {
                                            presentMetar.raw = node.InnerText;
                                        }
                                        catch { }
                                    }
                                    
                                    // In this method any wx_string is copied unchanged. The other
                                    // two methods keep it only when it reads CAVOK.
                                    node = dataNode.SelectSingleNode("wx_string");
                                    if (node != null)
                                    {
                                        try
                                        {
                                            presentMetar.wxstring = node.InnerText;
                                        }
                                        catch { }
                                    }
                                    
                                    node = dataNode.SelectSingleNode("temp_c");
                                    if (node != null)
                                    {
                                        try
                                        {
                                            // Temperatures are rounded to whole degrees.
                                            // Convert.ToInt32 rounds halves to even, so 2.5
                                            // becomes 2 and 3.5 becomes 4.
                                            presentMetar.temp = Convert.ToInt32(double.Parse(node.InnerText, Definitions.Instance.numberFormat));
                                        }
                                        catch { }
                                    }
                                    // Elevation is parsed as a double and then rounded to whole
                                    // metres the same way as temperature. For example "447.0"
                                    // gives 447, and "12.5" gives 12 because halves go to the even
                                    // number.
                                    node = dataNode.SelectSingleNode("elevation_m");
                                    if (node != null)
                                    {
                                        try
                                        {
                                            presentMetar.elevation_m = Convert.ToInt32(double.Parse(node.InnerText, Definitions.Instance.numberFormat));
                                        }
                                        catch { }
                                    }
                                    
                                    // Dew point is rounded like temperature, so -0.5 becomes 0 and
                                    // -1.5 becomes -2.
                                    node = dataNode.SelectSingleNode("dewpoint_c");
                                    if (node != null)
                                    {
                                        try
                                        {
                                            presentMetar.dewpoint = Convert.ToInt32(double.Parse(node.InnerText, Definitions.Instance.numberFormat));
                                        }
                                        catch { }
                                    }
                                    
                                    // A direction that is not a number makes double.Parse throw.
                                    // The catch swallows it, and winddir keeps its starting value
                                    // while the rest of the report is still read.
                                    node = dataNode.SelectSingleNode("wind_dir_degrees");
                                    if (node != null)
                                    {
                                        try
                                        {
                                            presentMetar.winddir = Convert.ToInt32(double.Parse(node.InnerText, Definitions.Instance.numberFormat));
                                        }
                                        catch { }
                                    }
                                    
                                    // Wind speed is rounded to a whole number of knots, e.g. 7.5
                                    // gives 8 and 8.5 gives 8.
                                    node = dataNode.SelectSingleNode("wind_speed_kt");
                                    if (node != null)
                                    {
                                        try
                                        {
                                            presentMetar.windspeed = Convert.ToInt32(double.Parse(node.InnerText, Definitions.Instance.numberFormat));
                                        }
                                        catch { }
                                    }
                                    
                                    // Only this method reads wind_gust_kt. The pilot report and
                                    // multi-sample parsers leave windgust at its starting value.
                                    node = dataNode.SelectSingleNode("wind_gust_kt");
                                    if (node != null)
                                    {
                                        try
                                        {
                                            presentMetar.windgust = Convert.ToInt32(double.Parse(node.InnerText, Definitions.Instance.numberFormat));
                                        }
                                        catch { }
                                    }
                                    
                                    node = dataNode.SelectSingleNode("observation_time");
                                    if (node != null)
                                    {// 2013-10-17T06:25:00Z -> 0625Z
                                        try
                                        {
                                            // The full timestamp is stored first because the
                                            // DateTime.Parse below needs the date part. The
                                            // shortening to hours and minutes comes after the
                                            // parse. In the other order, the parse would see only
                                            // a text like "0625Z", fail, and leave ObservationTime
                                            // unset.
                                            presentMetar.zuluObservationTime = node.InnerText;
                                            try
                                            {
                                                // DateTime.Parse converts a trailing "Z" time to
                                                // local time with Kind Local. It is not kept as UTC.
                                                DateTime tzulu = DateTime.Parse(presentMetar.zuluObservationTime);
                                                // The parse has its own try block. When it fails,
                                                // ObservationTime keeps its starting value, but
                                                // zuluObservationTime is still shortened below.
                                                presentMetar.ObservationTime = tzulu;
                                            }
                                            catch { }
                                            // Twenty characters fit the form yyyy-MM-ddTHH:mm:ssZ,
                                            // and Substring(11, 5) takes the hour and minute after
                                            // the "T". For example "2014-03-05T18:50:00Z" gives
                                            // "18:50", the colon is removed and "Z" is added,
                                            // giving "1850Z". A timestamp of any other length,
                                            // such as one with fractional seconds, is kept in
                                            // full.
                                            if (presentMetar.zuluObservationTime.Length == 20)
                                            {
                                                presentMetar.zuluObservationTime = presentMetar.zuluObservationTime.Substring(11, 5).Replace(":", "") + "Z";
                                            }
                                        }
                                        catch { }
                                    }
                                    
                                    node = dataNode.SelectSingleNode("visibility_statute_mi");
                                    if (node != null)
                                    {
                                        try
                                        {
                                            // The visibility value is stored as parsed, with no
                                            // unit conversion. The check below compares the exact
                                            // double, so only text that parses to 6.21 is
                                            // replaced.
                                            presentMetar.visibility = double.Parse(node.InnerText, Definitions.Instance.numberFormat);
                                            // The server reports unlimited visibility as the
                                            // capped value 6.21 miles. The cap is replaced with a
                                            // random value from 40.00 to 79.99 so that stations do
                                            // not all show the same figure.
                                            if (presentMetar.visibility == 6.21) presentMetar.visibility= (rnd.Next(4000, 8000) / 100.0);
                                        }
                                        catch { }
                                    }
                                    // SelectNodes never returns null on an XmlNode, so the null
                                    // check below has no effect.
                                    XmlNodeList skyConds = dataNode.SelectNodes("sky_condition");
                                    if (skyConds != null)
                                    {
                                        // Layers are read in document order, each in its own try
                                        // block, so one broken layer is skipped without stopping
                                        // the layers after it.
                                        foreach (XmlNode skyNode in skyConds)

                                        {
                                            try
                                            {
                                                // A new SkyCondition is made for every layer, so no
                                                // two entries in skyConditions share an object.
                                                SkyCondition skyCond = new SkyCondition();
                                                // If sky_cover is missing, Attributes["sky_cover"]
                                                // is null and .Value throws. The catch then skips
                                                // only this layer.
                                                skyCond.skyCover = skyNode.Attributes["sky_cover"].Value;
                                                // "OVX" (sky obscured) is stored as overcast so
                                                // later code only deals with the standard cover
                                                // codes.
                                                if (skyCond.skyCover.Equals("OVX")) skyCond.skyCover = "OVC";

                                                // The Attributes indexer returns null for a missing
                                                // attribute instead of throwing. That is why the
                                                // cloud base can be checked here, while a missing
                                                // sky_cover only fails when .Value is read.
                                                XmlAttribute at = skyNode.Attributes["cloud_base_ft_agl"];
                                                // A layer without a cloud base is never added, so
                                                // cover codes such as clear sky (which have no base)
                                                // leave skyConditions empty.
                                                if (at != null)
                                                {
                                                    // This parse uses the current culture, unlike the
                                                    // other fields, which use the shared number format.
                                                    skyCond.cloudBaseFt = double.Parse(at.Value);
                                                    // Layers are appended in the order the XML lists
                                                    // them. Any layers the report already had from a new
                                                    // Metar stay in front.
                                                    presentMetar.skyConditions.Add(skyCond);
                                                }
                                            }
                                            catch { }
                                        }
                                    }
                                    // A report without station_id leaves station null, and
                                    // ContainsKey(null) throws ArgumentNullException. That
                                    // exception is not caught and ends the whole request. For a
                                    // repeated station only the first report is kept.
                                    if (!AllMetars.ContainsKey(presentMetar.station))
                                    {
                                        // The report is stored before its position is parsed, so a
                                        // station can be in AllMetars with latitude and longitude
                                        // left at their defaults.
                                        AllMetars.Add(presentMetar.station, presentMetar);

                                        // The position is read only for a report that was just
                                        // stored under a new key. Longitude is read only after
                                        // latitude parses, so a bad latitude leaves both
                                        // coordinates at their starting values, and the report is
                                        // kept out of the nearest search.
                                        node = dataNode.SelectSingleNode("latitude");
                                        if (node != null)
                                        {
                                            try
                                            {
                                                presentMetar.latitude = double.Parse(node.InnerText, Definitions.Instance.numberFormat);
                                                // node is reused here for the longitude lookup. The
                                                // latitude node is not needed again once its value
                                                // has been parsed.
                                                node = dataNode.SelectSingleNode("longitude");
                                                if (node != null)
                                                {
                                                    try
                                                    {
                                                        presentMetar.longitude = double.Parse(node.InnerText, Definitions.Instance.numberFormat);
                                                        // A report takes part in the nearest-station search
                                                        // only when both latitude and longitude parse.
                                                        double dist = GeoCalc.distanceFeet(loc, new GeoLocation(presentMetar.latitude, presentMetar.longitude));
                                                        // The first located report is taken because
                                                        // nearestMetar is still null. After that a report
                                                        // wins only when it is strictly closer, so of two
                                                        // stations at the same distance the one listed first
                                                        // stays. Distances are compared in feet.
                                                        if (nearestMetar == null || dist < nearestDist)
                                                        {
                                                            nearestMetar = presentMetar;
                                                            nearestDist = dist;
                                                        }
                                                    }
                                                    catch { }
                                                }
                                            }
                                            catch { }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Null is returned when no stored report had both coordinates parsed. AllMetars can
            // still hold reports in that case, and the caller has to allow for both results.
            return nearestMetar;
        }

        /// <summary>
        /// Asks for pilot reports within 500 miles using the most recent entries only, parses the
        /// "data/AircraftReport" nodes, each keyed by its aircraft_ref, and returns the nearest.
        /// </summary>
        public Metar RequestAircraftReports(GeoLocation loc, Dictionary<string, Metar> AllMetars)
        {
            List<string> stationSet = new List<string>();

            // The caller's dictionary is emptied before the request, so pilot reports from this
            // call are never mixed with entries from an earlier call. After a failure it holds
            // only what was parsed so far.
            AllMetars.Clear();

            Metar nearestMetar = null;
            double nearestDist = 0;

            string latitude = Math.Round(loc.Latitude, 2).ToString();
            // Coordinates are rounded and turned into text exactly as in RequestStationReports,
            // and the comma-to-dot replace below is needed for the same culture reason.
            string longitude = Math.Round(loc.Longitude, 2).ToString();

            string sLatLon = longitude.Replace(',', '.') + "," + latitude.Replace(',', '.');
            // This query asks the aircraftreports source with a 500 radius. mostRecent=true takes
            // the place of the one-hour window used for METARs.
            string reqUriString = ServiceAddress.Get("MetarUrl") + "httpparam?dataSource=aircraftreports&requestType=retrieve&format=xml&radialDistance=500;" + sLatLon + "&mostRecent=true";

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(reqUriString);
            webRequest.Method = "GET";
            webRequest.ContentLength = 0;
            webRequest.ContentType = "text/xml";

            // As in RequestStationReports, most error statuses surface from GetResponse as a
            // WebException. Any other non-OK status is turned into an ApplicationException below.
            using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
            {
                string responseText = string.Empty;

                if (webResponse.StatusCode != HttpStatusCode.OK)
                {
                    string message = String.Format("Request failed. Received HTTP {0}", webResponse.StatusCode);
                    throw new ApplicationException(message);
                }

                string connectionDate = webResponse.Headers["date"]; // uhrzeit des servers

                using (Stream s = webResponse.GetResponseStream())
                {
                    if (s != null)
                    {
                        using (StreamReader sr = new StreamReader(s))
                        {
                            // The whole answer is buffered before any parsing, just like the
                            // station request.
                            responseText = sr.ReadToEnd();

                            XmlDocument xmldoc = new XmlDocument();
                            // Malformed XML makes LoadXml throw out to the caller, with AllMetars
                            // already cleared and left empty.
                            xmldoc.LoadXml(responseText);

                            // Only a root element named response is parsed. With any other root,
                            // the method returns null and leaves the dictionary empty.
                            XmlNode responseNode = xmldoc.SelectSingleNode("response");
                            if (responseNode != null)
                            {
                                // Apart from the wx_string filter, the missing gust and the raw
                                // visibility, this parsing matches RequestStationReports.
                                foreach (XmlNode dataNode in responseNode.SelectNodes("data/AircraftReport"))
                                {
                                    // One Metar is filled per data/AircraftReport element, with
                                    // the same field mapping used for station reports where the
                                    // element names match.
                                    Metar presentMetar = new Metar();

                                    XmlNode node = dataNode.SelectSingleNode("altim_in_hg");
                                    if (node != null)
                                    {
                                        try
                                        {
                                            double inhg = double.Parse(node.InnerText, Definitions.Instance.numberFormat);
                                            // The same inHg-to-hectopascal factor and the same
                                            // rounding as in the station parser are applied here.
                                            presentMetar.qnh = Convert.ToInt32(inhg * 33.86666);
                                        }
                                        catch { }
                                    }

                                    // aircraft_ref takes the place of station_id. It is written
                                    // into station, so it becomes the dictionary key.
                                    node = dataNode.SelectSingleNode("aircraft_ref");
                                    if (node != null)
                                    {
                                        try
                                        {
                                            presentMetar.station = node.InnerText;
                                        }
                                        catch { }
                                    }
                                    
                                    // The report text is stored unchanged, as with METARs.
                                    node = dataNode.SelectSingleNode("raw_text");
                                    if (node != null)
                                    {
                                        try
                                        {
                                            presentMetar.raw = node.InnerText;
                                        }
                                        catch { }
                                    }
                                    
                                    node = dataNode.SelectSingleNode("wx_string");
                                    if (node != null)
                                    {
                                        try
                                        {
                                            // wx_string is kept only when it reads CAVOK, in any
                                            // letter case. Any other weather string leaves
                                            // wxstring at its default.
                                            if (node.InnerText != null && node.InnerText.ToUpper().Equals("CAVOK")) presentMetar.wxstring = node.InnerText;
                                        }
                                        catch { }
                                    }
                                    
                                    node = dataNode.SelectSingleNode("temp_c");
                                    if (node != null)
                                    {
                                        try
                                        {
                                            // Temperature uses the same round-half-to-even
                                            // conversion as in the station parser.
                                            presentMetar.temp = Convert.ToInt32(double.Parse(node.InnerText, Definitions.Instance.numberFormat));
                                        }
                                        catch { }
                                    }
                                    node = dataNode.SelectSingleNode("elevation_m");
                                    if (node != null)
                                    {
                                        try
                                        {
                                            // Elevation is rounded to whole metres with the shared
                                            // number format.
                                            presentMetar.elevation_m = Convert.ToInt32(double.Parse(node.InnerText, Definitions.Instance.numberFormat));
                                        }
                                        catch { }
                                    }
                                    
                                    node = dataNode.SelectSingleNode("dewpoint_c");
                                    if (node != null)
                                    {
                                        try
                                        {
                                            // Dew point is rounded the same way as temperature.
                                            presentMetar.dewpoint = Convert.ToInt32(double.Parse(node.InnerText, Definitions.Instance.numberFormat));
                                        }
                                        catch { }
                                    }
                                    
                                    node = dataNode.SelectSingleNode("wind_dir_degrees");
                                    if (node != null)
                                    {
                                        try
                                        {
                                            // A direction that does not parse leaves winddir at
                                            // its starting value without dropping the report.
                                            presentMetar.winddir = Convert.ToInt32(double.Parse(node.InnerText, Definitions.Instance.numberFormat));
                                        }
                                        catch { }
                                    }
                                    
                                    node = dataNode.SelectSingleNode("wind_speed_kt");
                                    if (node != null)
                                    {
                                        try
                                        {
                                            // Wind speed is rounded to whole knots. No gust
                                            // element is read in this method.
                                            presentMetar.windspeed = Convert.ToInt32(double.Parse(node.InnerText, Definitions.Instance.numberFormat));
                                        }
                                        catch { }
                                    }
                                    
                                    node = dataNode.SelectSingleNode("observation_time");
                                    if (node != null)
                                    {// 2013-10-17T06:25:00Z -> 0625Z
                                        try
                                        {
                                            // Only the text form of the time is kept.
                                            // ObservationTime is never parsed here and keeps its
                                            // starting value.
                                            presentMetar.zuluObservationTime = node.InnerText;
                                            // The same twenty-character rule applies as in the
                                            // station parser. For example "2015-11-02T09:05:00Z"
                                            // becomes "0905Z", and any other length is kept in
                                            // full.
                                            if (presentMetar.zuluObservationTime.Length == 20)
                                            {
                                                presentMetar.zuluObservationTime = presentMetar.zuluObservationTime.Substring(11, 5).Replace(":", "") + "Z";
                                            }
                                        }
                                        catch { }
                                    }
                                    
                                    node = dataNode.SelectSingleNode("visibility_statute_mi");
                                    if (node != null)
                                    {
                                        try
                                        {
                                            // The visibility is kept as parsed, so a value of 6.21
                                            // is not replaced with a random figure here.
                                            presentMetar.visibility = double.Parse(node.InnerText, Definitions.Instance.numberFormat);
                                        }
                                        catch { }
                                    }
                                    // Sky layers are read exactly as in the station parser: a
                                    // layer without sky_cover is skipped, and a layer without a
                                    // cloud base is not added.
                                    XmlNodeList skyConds = dataNode.SelectNodes("sky_condition");
                                    if (skyConds != null)
                                    {
                                        foreach (XmlNode skyNode in skyConds)

                                        {
                                            try
                                            {
                                                SkyCondition skyCond = new SkyCondition();
                                                skyCond.skyCover = skyNode.Attributes["sky_cover"].Value;
                                                if (skyCond.skyCover.Equals("OVX")) skyCond.skyCover = "OVC";

                                                XmlAttribute at = skyNode.Attributes["cloud_base_ft_agl"];
                                                if (at != null)
                                                {
                                                    // As in the station parser, the cloud base is parsed
                                                    // with the current culture and not the shared number
                                                    // format.
                                                    skyCond.cloudBaseFt = double.Parse(at.Value);
                                                    presentMetar.skyConditions.Add(skyCond);
                                                }
                                            }
                                            catch { }
                                        }
                                    }
                                    // A pilot report has no station_id; its aircraft_ref stands in
                                    // as the station, and a report without it throws out of the method.
                                    if (!AllMetars.ContainsKey(presentMetar.station))
                                    {
                                        // Only the first report per aircraft_ref is stored. Later
                                        // reports with the same key are dropped before their
                                        // positions are read, so they never take part in the
                                        // nearest search.
                                        AllMetars.Add(presentMetar.station, presentMetar);

                                        // The position is read only for a newly stored report, and
                                        // longitude only after latitude parses.
                                        node = dataNode.SelectSingleNode("latitude");
                                        if (node != null)
                                        {
                                            try
                                            {
                                                presentMetar.latitude = double.Parse(node.InnerText, Definitions.Instance.numberFormat);
                                                node = dataNode.SelectSingleNode("longitude");
                                                if (node != null)
                                                {
                                                    try
                                                    {
                                                        presentMetar.longitude = double.Parse(node.InnerText, Definitions.Instance.numberFormat);
                                                        // The distance is measured from loc in feet, so the
                                                        // nearest report is judged relative to the caller's
                                                        // position over the whole 500 radius.
                                                        double dist = GeoCalc.distanceFeet(loc, new GeoLocation(presentMetar.latitude, presentMetar.longitude));
                                                        // The first located report is taken, and after that
                                                        // only a strictly closer one replaces it.
                                                        if (nearestMetar == null || dist < nearestDist)
                                                        {
                                                            nearestMetar = presentMetar;
                                                            nearestDist = dist;
                                                        }
                                                    }
                                                    catch { }
                                                }
                                            }
                                            catch { }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Null is returned when no stored pilot report had a usable position, even if the
            // dictionary is not empty.
            return nearestMetar;
        }

        /// <summary>
        /// Samples METARs within 40 miles of five points: loc itself, then points 45, 135, 225 and
        /// 315 units from loc on a bearing of 100. It makes five blocking requests in a row.
        /// AllMetars collects every station, and the return value is the station nearest to loc
        /// over all samples.
        /// </summary>
        public Metar RequestQNHMulti(GeoLocation loc, Dictionary<string, Metar> AllMetars)
        {
            // stationSet gathers each station key seen over all five samples, including stations
            // that were already stored from an earlier sample.
            List<string> stationSet = new List<string>();
            // The dictionary is cleared once before the loop, so it fills up across all samples. A
            // station inside two overlapping circles keeps the report from the earlier sample.
            AllMetars.Clear();
            double nearestDist = 0;
            // These two values persist across all five samples. They hold the nearest report to
            // loc found so far, with its distance in feet.
            Metar nearestMetar = null;

            // The distance grows by 90 after each sample, so the rings are spaced 90 apart,
            // starting at 45.
            double dist = 45.0;
            // gloc starts as a clone of loc, so the first request is centred on loc itself. Later
            // iterations assign a new point to gloc instead of changing it.
            GeoLocation gloc = loc.clone();
            // A failed request or bad XML throws out of the loop, and the samples that follow are
            // never fetched.
            for (int j = 0; j < 5; j++)
            {
                // The per-sample nearest values are reset at the start of each of the five
                // requests.
                double nearestDistF = 0;
                Metar nearestMetarF = null;

                // The current sample centre is rounded to two decimals for the query text only.
                // The distance checks use the unrounded gloc.
                string latitude = Math.Round(gloc.Latitude, 2).ToString();
                string longitude = Math.Round(gloc.Longitude, 2).ToString();

                string sLatLon = longitude.Replace(',', '.') + "," + latitude.Replace(',', '.');
                // Each sample asks for METARs within 40 of its centre from the last hour, a
                // smaller radius than the 120 used by RequestStationReports.
                string reqUriString = ServiceAddress.Get("MetarUrl") + "httpparam?dataSource=metars&requestType=retrieve&format=xml&radialDistance=40;" + sLatLon + "&hoursBeforeNow=1";

                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(reqUriString);
                webRequest.Method = "GET";
                webRequest.ContentLength = 0;
                webRequest.ContentType = "text/xml";

                // The response, stream and reader of each sample are disposed at the end of that
                // iteration, before the next request is built.
                using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
                {
                    string responseText = string.Empty;

                    if (webResponse.StatusCode != HttpStatusCode.OK)
                    {
                        string message = String.Format("Request failed. Received HTTP {0}", webResponse.StatusCode);
                        // A non-OK status ends the whole method here. Reports from earlier samples
                        // stay in AllMetars, but nothing is returned.
                        throw new ApplicationException(message);
                    }
                    using (Stream s = webResponse.GetResponseStream())
                    {
                        if (s != null)
                        {
                            using (StreamReader sr = new StreamReader(s))
                            {
                                responseText = sr.ReadToEnd();

                                XmlDocument xmldoc = new XmlDocument();
                                // Malformed XML in any sample throws out of the method in the same
                                // way, and later samples are never requested.
                                xmldoc.LoadXml(responseText);

                                XmlNode responseNode = xmldoc.SelectSingleNode("response");
                                if (responseNode != null)
                                {
                                    // Every METAR of this sample is parsed into its own new Metar
                                    // before the key and distance checks.
                                    foreach (XmlNode dataNode in responseNode.SelectNodes("data/METAR"))
                                    {
                                        Metar presentMetar = new Metar();

                                        XmlNode node = dataNode.SelectSingleNode("altim_in_hg");
                                        if (node != null)
                                        {
                                            try
                                            {
                                                double inhg = double.Parse(node.InnerText, Definitions.Instance.numberFormat);
                                                // The pressure is converted with the same factor and
                                                // rounding as in the other two methods.
                                                presentMetar.qnh = Convert.ToInt32(inhg * 33.86666);
                                            }
                                            catch { }
                                        }

                                        node = dataNode.SelectSingleNode("station_id");
                                        if (node != null)
                                        {
                                            try
                                            {
                                                // station_id becomes the key used for the dictionary
                                                // and for stationSet.
                                                presentMetar.station = node.InnerText;
                                            }
                                            catch { }
                                        }
                                        
                                        node = dataNode.SelectSingleNode("raw_text");
                                        if (node != null)
                                        {
                                            try
                                            {
                                                presentMetar.raw = node.InnerText;
                                            }
                                            catch { }
                                        }
                                        
                                        node = dataNode.SelectSingleNode("wx_string");
                                        if (node != null)
                                        {
                                            try
                                            {
                                                // As with pilot reports, only a CAVOK weather string
                                                // is kept. Any other text leaves wxstring at its
                                                // starting value.
                                                if (node.InnerText != null && node.InnerText.ToUpper().Equals("CAVOK")) presentMetar.wxstring = node.InnerText;
                                            }
                                            catch { }
                                        }
                                        
                                        node = dataNode.SelectSingleNode("temp_c");
                                        if (node != null)
                                        {
                                            try
                                            {
                                                // Temperature is rounded half to even, as in the
                                                // other parsers.
                                                presentMetar.temp = Convert.ToInt32(double.Parse(node.InnerText, Definitions.Instance.numberFormat));
                                            }
                                            catch { }
                                        }
                                        node = dataNode.SelectSingleNode("elevation_m");
                                        if (node != null)
                                        {
                                            try
                                            {
                                                presentMetar.elevation_m = Convert.ToInt32(double.Parse(node.InnerText, Definitions.Instance.numberFormat));
                                            }
                                            catch { }
                                        }
                                        
                                        node = dataNode.SelectSingleNode("dewpoint_c");
                                        if (node != null)
                                        {
                                            try
                                            {
                                                presentMetar.dewpoint = Convert.ToInt32(double.Parse(node.InnerText, Definitions.Instance.numberFormat));
                                            }
                                            catch { }
                                        }
                                        
                                        node = dataNode.SelectSingleNode("wind_dir_degrees");
                                        if (node != null)
                                        {
                                            try
                                            {
                                                // A direction that cannot be parsed leaves winddir
                                                // at its starting value.
                                                presentMetar.winddir = Convert.ToInt32(double.Parse(node.InnerText, Definitions.Instance.numberFormat));
                                            }
                                            catch { }
                                        }
                                        
                                        node = dataNode.SelectSingleNode("wind_speed_kt");
                                        if (node != null)
                                        {
                                            try
                                            {
                                                // Wind speed is rounded to whole knots. No gust is
                                                // read in this method.
                                                presentMetar.windspeed = Convert.ToInt32(double.Parse(node.InnerText, Definitions.Instance.numberFormat));
                                            }
                                            catch { }
                                        }
                                        
                                        node = dataNode.SelectSingleNode("observation_time");
                                        if (node != null)
                                        {// 2013-10-17T06:25:00Z -> 0625Z
                                            try
                                            {
                                                // Only the text form of the time is set, and
                                                // ObservationTime is not parsed here.
                                                presentMetar.zuluObservationTime = node.InnerText;
                                                if (presentMetar.zuluObservationTime.Length == 20)
                                                {
                                                    presentMetar.zuluObservationTime = presentMetar.zuluObservationTime.Substring(11, 5).Replace(":", "") + "Z";
                                                }
                                            }
                                            catch { }
                                        }
                                        
                                        node = dataNode.SelectSingleNode("visibility_statute_mi");
                                        if (node != null)
                                        {
                                            try
                                            {
                                                // The visibility is stored as parsed, with no
                                                // replacement of the 6.21 value.
                                                presentMetar.visibility = double.Parse(node.InnerText, Definitions.Instance.numberFormat);
                                            }
                                            catch { }
                                        }
                                        XmlNodeList skyConds = dataNode.SelectNodes("sky_condition");
                                        if (skyConds != null)
                                        {
                                            foreach (XmlNode skyNode in skyConds)

                                            {
                                                try
                                                {
                                                    SkyCondition skyCond = new SkyCondition();
                                                    // A layer missing sky_cover throws here and is
                                                    // skipped by the catch.
                                                    skyCond.skyCover = skyNode.Attributes["sky_cover"].Value;
                                                    if (skyCond.skyCover.Equals("OVX")) skyCond.skyCover = "OVC";

                                                    XmlAttribute at = skyNode.Attributes["cloud_base_ft_agl"];
                                                    if (at != null)
                                                    {
                                                        // The cloud base is parsed with the current culture,
                                                        // as in the other two methods.
                                                        skyCond.cloudBaseFt = double.Parse(at.Value);
                                                        presentMetar.skyConditions.Add(skyCond);
                                                    }
                                                }
                                                catch { }
                                            }
                                        }
                                        // Unlike the other two methods, a repeated station still
                                        // goes through the position and distance checks below.
                                        // Only its insert into AllMetars is skipped.
                                        if (!AllMetars.ContainsKey(presentMetar.station)) AllMetars.Add(presentMetar.station, presentMetar);

                                        // Position parsing runs for every report, repeats
                                        // included. For a repeated station the coordinates go onto
                                        // the new Metar, so nearestMetar can end up as an object
                                        // that is not the one stored in AllMetars under that key.
                                        node = dataNode.SelectSingleNode("latitude");
                                        if (node != null)
                                        {
                                            try
                                            {
                                                presentMetar.latitude = double.Parse(node.InnerText, Definitions.Instance.numberFormat);
                                                // Longitude is looked up only after latitude has
                                                // parsed, so both distance checks below need both
                                                // values.
                                                node = dataNode.SelectSingleNode("longitude");
                                                if (node != null)
                                                {
                                                    try
                                                    {
                                                        presentMetar.longitude = double.Parse(node.InnerText, Definitions.Instance.numberFormat);
                                                        // d is first the distance in feet from the current
                                                        // sample centre gloc, not from loc.
                                                        double d = GeoCalc.distanceFeet(gloc, new GeoLocation(presentMetar.latitude, presentMetar.longitude));
                                                        // The nearest station to the current sample point is
                                                        // tracked only among stations more than 40 NM from
                                                        // loc. That result is never used beyond this loop.
                                                        if (nearestMetarF == null || d < nearestDistF)
                                                        {
                                                            double dd = GeoCalc.distanceFeet(loc, new GeoLocation(presentMetar.latitude, presentMetar.longitude));
                                                            // The threshold is 40 nautical miles in feet. For
                                                            // example, a station 30 NM from loc is never taken
                                                            // as nearestMetarF, however close it is to the
                                                            // sample centre.
                                                            if (dd > 40.0 * Definitions.NmInFeet)
                                                            {
                                                                nearestDistF = d;
                                                                nearestMetarF = presentMetar;
                                                            }
                                                        }
                                                        // The nearest station to loc is tracked across all
                                                        // five samples, not only the first.
                                                        d = GeoCalc.distanceFeet(loc, new GeoLocation(presentMetar.latitude, presentMetar.longitude));
                                                        // d now holds the distance to loc. The first located
                                                        // report is taken, and after that only a strictly
                                                        // closer one replaces it, whichever sample it came
                                                        // from.
                                                        if (nearestMetar == null || d < nearestDist)
                                                        {
                                                            nearestDist = d;
                                                            nearestMetar = presentMetar;
                                                        }


                                                    }
                                                    catch { }
                                                }
                                            }
                                            catch { }
                                        }
                                        // stationSet only records which stations were seen. The
                                        // continue is the last statement of the loop body, so it
                                        // changes nothing.
                                        if (stationSet.Contains(presentMetar.station))
                                        {
                                            // A station already in stationSet is not added again,
                                            // so the list holds each key once.
                                            continue;
                                        }
                                        else
                                        {
                                            // The first sighting of a station is recorded here,
                                            // after its position has been handled.
                                            stationSet.Add(presentMetar.station);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // The next sample centre is measured from loc, not from the previous centre, so
                // the samples lie on one bearing at growing distances.
                gloc = GeoCalc.FindPointAtDistanceFrom(loc, dist, 100.0);
                // Traced through the loop, sample one is centred on loc and samples two to five on
                // the points built with 45, 135, 225 and 315 in turn.
                dist += 90;
            }
            // The result is the report closest to loc over all five samples, or null when no
            // sample gave a report with both coordinates parsed.
            return nearestMetar;
        }

    }
}
