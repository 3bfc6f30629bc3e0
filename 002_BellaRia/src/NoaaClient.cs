/*
 * Queries the aviationweather.gov ADDS data server for METARs or aircraft reports around a
 * position, parses the XML answer into Metar objects and returns the report nearest that position.
 * Each public method first clears the caller's dictionary. It then fills it with the first report
 * seen for each station or aircraft key, and tracks the closest report by the feet distance from
 * GeoCalc.distanceFeet. RequestStationReports makes one wide METAR query, RequestAircraftReports
 * makes one query for the latest aircraft reports, and RequestQNHMulti makes five narrower METAR
 * queries spread around the position. Parsing is lenient: each field has its own try/catch, so a
 * bad value leaves only that Metar member at its default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Xml;

namespace BellaRia
{
    /// <summary>
    /// Holds no state besides rnd. Each call makes its own blocking HTTP request, so the caller
    /// waits for the network and for the full XML to be read.
    /// </summary>
    public class NoaaClient
    {
        /// <summary>
        /// Used only by RequestStationReports, to fill in a visibility reading of exactly 6.21.
        /// </summary>
        Random rnd = new Random();

        /// <summary>
        /// Returns the located report nearest loc, or null when the answer has no data/METAR nodes
        /// or none of them has parseable latitude and longitude. The returned object is the same
        /// instance that is stored in AllMetars.
        /// </summary>
        public Metar RequestStationReports(GeoLocation loc, Dictionary<string, Metar> AllMetars)
        {
            List<string> Stations = new List<string>();
            // The dictionary is cleared before the request, so if GetResponse throws, the caller
            // is left with an empty dictionary rather than the old reports.
            AllMetars.Clear();

            Metar retval = null;
            // This value only matters once retval is set; the first located report is taken
            // whatever this holds.
            double minDistance = 0.0;

            // Rounded to two decimals. Under a decimal-comma culture this prints as "47,46", and
            // the comma is replaced on the next line.
            string tab_lat = Math.Round(loc.Latitude, 2).ToString();
            // Builds "lon,lat" with longitude first. Example: lat 47.456 and lon 8.5612 give
            // "8.56,47.46".
            string tab_long = Math.Round(loc.Longitude, 2).ToString().Replace(',', '.') + "," + tab_lat.Replace(',', '.');
            // radialDistance=120 sets the search radius around that point, and hoursBeforeNow=1
            // limits how old the returned reports may be.
            string url = "http://www.aviationweather.gov/adds/dataserver_current/httpparam?dataSource=metars&requestType=retrieve&format=xml&radialDistance=120;" + tab_long + "&hoursBeforeNow=1";
            // A plain GET with an empty body; no request data is sent beyond the query string.
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "GET";
            request.ContentLength = 0;
            request.ContentType = "text/xml";

            // GetResponse throws a WebException for error statuses, so the check below only
            // catches other answers that are not 200.
            using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
            {
                // confirm the response status code is OK
                String resultJson = String.Empty;
                if (response.StatusCode != HttpStatusCode.OK)
                    throw new ApplicationException(String.Format("Request failed. Received HTTP {0}", response.StatusCode));

                String date = response.Headers["date"];

                // A null stream skips all parsing, so the method returns null and leaves AllMetars
                // empty.
                using (var stream = response.GetResponseStream())
                {
                    if (stream != null)
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            // The whole body is read into memory before parsing, despite the
                            // variable name it holds XML text.
                            resultJson = reader.ReadToEnd();

                           XmlDocument doc = new XmlDocument();
                            // With no resolver set, LoadXml does not fetch external DTDs or
                            // entities that the response names.
                            doc.XmlResolver = null;
                            doc.LoadXml(resultJson);
                            // If the body has no response root element, this is null and the
                            // method returns null without error.
                            XmlNode root = doc.SelectSingleNode("response");

                            if (root != null)
                            {
                                // Each data/METAR node becomes one Metar filled field by field. A
                                // missing child node leaves that member at its Metar default.
                                foreach (XmlNode node in root.SelectNodes("data/METAR"))
                                {
                                    Metar metar = new Metar();

                                    XmlNode packetNode = node.SelectSingleNode("altim_in_hg");
                                    if (packetNode != null)
                                    {
                                        try
                                        {
                                            // Parsed with the shared number format rather than the
                                            // current culture, so "29.92" reads the same on every
                                            // machine.
                                            double h = Double.Parse(packetNode.InnerText, Definitions.Instance.numberFormat);
                                            // Example: 29.92 * 33.86666 = 1013.29, which
                                            // Convert.ToInt32 rounds to 1013.
                                            metar.qnh = Convert.ToInt32(h * 33.86666);
                                        }
                                        catch { }
                                    }

                                    packetNode = node.SelectSingleNode("station_id");
                                    if (packetNode != null)
                                    {
                                        try
                                        {
                                            // Kept exactly as given, because it becomes the
                                            // dictionary key further down.
                                            metar.station = packetNode.InnerText;
                                        }
                                        catch { }
                                    }

                                    packetNode = node.SelectSingleNode("raw_text");
                                    if (packetNode != null)
                                    {
                                        try
                                        {
                                            // The full report text is stored alongside the decoded
                                            // fields.
                                            metar.raw = packetNode.InnerText;
                                        }
                                        catch { }
                                    }

                                    packetNode = node.SelectSingleNode("wx_string");
                                    if (packetNode != null)
                                    {
                                        try
                                        {
                                            // Every wx_string is kept here; the other two methods
                                            // keep only CAVOK.
                                            metar.wxstring = packetNode.InnerText;
                                        }
                                        catch { }
                                    }

                                    packetNode = node.SelectSingleNode("temp_c");
                                    if (packetNode != null)
                                    {
                                        try
                                        {
                                            // Convert.ToInt32 rounds half to even, so "-3.5"
                                            // becomes -4 and "2.5" becomes 2.
                                            metar.temp =Convert.ToInt32(Double.Parse(packetNode.InnerText, Definitions.Instance.numberFormat));
                                        }
                                        catch { }
                                    }

                                    packetNode = node.SelectSingleNode("elevation_m");
                                    if (packetNode != null)
                                    {
                                        try
                                        {
                                            // Rounded to whole metres in the same way as the
                                            // temperatures.
                                            metar.elevation_m = Convert.ToInt32(Double.Parse(packetNode.InnerText, Definitions.Instance.numberFormat));
                                        }
                                        catch { }
                                    }



                                    packetNode = node.SelectSingleNode("dewpoint_c");
                                    if (packetNode != null)
                                    {
                                        try
                                        {
                                            metar.dewpoint = Convert.ToInt32(Double.Parse(packetNode.InnerText, Definitions.Instance.numberFormat));
                                        }
                                        catch { }
                                    }

                                   // Any non-numeric text fails Double.Parse and leaves winddir at
                                   // its default, without affecting the other fields.
                                   packetNode = node.SelectSingleNode("wind_dir_degrees");
                                    if (packetNode != null)
                                    {
                                        try
                                        {
                                            metar.winddir = Convert.ToInt32(Double.Parse(packetNode.InnerText, Definitions.Instance.numberFormat));
                                        }
                                        catch { }
                                    }

                                    packetNode = node.SelectSingleNode("wind_speed_kt");
                                    if (packetNode != null)
                                    {
                                        try
                                        {
                                            metar.windspeed = Convert.ToInt32(Double.Parse(packetNode.InnerText, Definitions.Instance.numberFormat));
                                        }
                                        catch { }
                                    }

                                    packetNode = node.SelectSingleNode("wind_gust_kt");
                                    if (packetNode != null)
                                    {
                                        try
                                        {
                                            // Gusts are read only by this method; the two others
                                            // leave windgust at its default.
                                            metar.windgust = Convert.ToInt32(Double.Parse(packetNode.InnerText, Definitions.Instance.numberFormat));
                                        }
                                        catch { }
                                    }



                                    packetNode = node.SelectSingleNode("observation_time");
                                    if (packetNode != null)
                                    {
                                        try
                                        {
                                            // The raw timestamp text is stored first, so it
                                            // survives even if the parse below fails.
                                            metar.zuluObservationTime = packetNode.InnerText;
                                            try
                                            {
                                                // DateTime.Parse uses the current culture and turns
                                                // a timestamp ending in Z into local time. If it
                                                // fails, ObservationTime stays unset but the text is
                                                // kept.
                                                metar.ObservationTime = DateTime.Parse(metar.zuluObservationTime);
                                            }
                                            catch { }
                                            // For the 20-character form yyyy-MM-ddTHH:mm:ssZ,
                                            // characters 11 to 15 are HH:mm. Dropping the colon
                                            // and adding Z turns "...T14:53:00Z" into "1453Z".
                                            // Text of any other length is kept as it is.
                                            if (metar.zuluObservationTime.Length == 20)
                                                metar.zuluObservationTime = metar.zuluObservationTime.Substring(11, 5).Replace(":", "") + "Z";
                                        }
                                        catch { }
                                    }

                                    packetNode = node.SelectSingleNode("visibility_statute_mi");
                                    if (packetNode != null)
                                    {
                                        try
                                        {
                                            metar.visibility = Double.Parse(packetNode.InnerText, Definitions.Instance.numberFormat);
                                            // rnd.Next(4000, 8000) returns 4000 to 7999, so the
                                            // substitute visibility lies between 40.00 and 79.99.
                                            if (metar.visibility == 6.21)        //for real visibility NOAA shows "> 6.21" which results in error. This fixes that.
                                                metar.visibility = ((double)rnd.Next(4000, 8000))/ 100.0;
                                        }
                                        catch { }
                                    }

                                    // Layers are stored in document order. Only layers that carry
                                    // cloud_base_ft_agl are kept.
                                    XmlNodeList skyConditions = node.SelectNodes("sky_condition");
                                    if (skyConditions != null)
                                    {
                                        foreach (XmlNode skyNode in skyConditions)
                                        {
                                            try
                                            {
                                                SkyCondition skyCondition = new SkyCondition();
                                                // A layer without a sky_cover attribute makes the
                                                // indexer return null and .Value throw, which drops
                                                // that layer alone.
                                                skyCondition.skyCover = skyNode.Attributes["sky_cover"].Value;
                                                if (skyCondition.skyCover.Equals("OVX"))    //showing up in NOAA, probably a 'clear view from above'
                                                    skyCondition.skyCover = "OVC";
                                                XmlAttribute cb = skyNode.Attributes["cloud_base_ft_agl"];
                                                if (cb != null)
                                                {
                                                    skyCondition.cloudBaseFt = Double.Parse(cb.Value);
                                                    metar.skyConditions.Add(skyCondition);
                                                }
                                            }
                                            catch { }
                                        }
                                    }

                                    // The first report per station wins. Later duplicates are
                                    // dropped before their coordinates are read, so they never
                                    // compete for nearest station.
                                    if (AllMetars.ContainsKey(metar.station))
                                        continue;                               //station already known
                                    // The station is added before its coordinates are parsed. A
                                    // station with a bad latitude or longitude is still listed,
                                    // but it can never be returned.
                                    AllMetars.Add(metar.station, metar);

                                    packetNode = node.SelectSingleNode("latitude");
                                    if (packetNode != null)
                                    {
                                        try
                                        {
                                            // Longitude is read only after latitude has parsed.
                                            // Either failure skips the distance check for this
                                            // report.
                                            metar.latitude = Double.Parse(packetNode.InnerText, Definitions.Instance.numberFormat);
                                            packetNode = node.SelectSingleNode("longitude");
                                            if (packetNode != null)
                                            {
                                                try
                                                {
                                                    metar.longitude = Double.Parse(packetNode.InnerText, Definitions.Instance.numberFormat);
                                                    GeoLocation stationLoc = new GeoLocation(metar.latitude, metar.longitude);
                                                    // Distance in feet from the requested position, not
                                                    // from any rounded query point.
                                                    double distFt = GeoCalc.distanceFeet(loc, stationLoc);
                                                    // The strict less-than keeps the earlier report when
                                                    // two distances tie.
                                                    if ((retval == null) || (distFt < minDistance))
                                                    {
                                                        retval = metar;
                                                        minDistance = distFt;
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
            // Null when no report had usable coordinates.
            return retval;
        }

        /// <summary>
        /// Same steps as RequestStationReports, but for aircraft reports within 500, most recent
        /// only. It reads data/AircraftReport nodes, keyed by aircraft_ref, and returns the nearest
        /// entry as a Metar.
        /// </summary>
        public Metar RequestAircraftReports(GeoLocation loc, Dictionary<string, Metar> AllMetars)
        { 
            List<string> Stations = new List<string>();
            // As in RequestStationReports, the old contents are gone before the request is made.
            AllMetars.Clear();

            Metar retval = null;
            double minDistance = 0.0;

            string tab_lat = Math.Round(loc.Latitude, 2).ToString();
            string tab_long = Math.Round(loc.Longitude, 2).ToString().Replace(',', '.') + "," + tab_lat.Replace(',', '.');
            // Same lon,lat centre, but with a 500 radius and mostRecent=true in place of
            // hoursBeforeNow.
            string url = "http://www.aviationweather.gov/adds/dataserver_current/httpparam?dataSource=aircraftreports&requestType=retrieve&format=xml&radialDistance=500;" + tab_long + "&mostRecent=true";
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "GET";
            request.ContentLength = 0;
            request.ContentType = "text/xml";

            using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
            {
                // confirm the response status code is OK
                String resultJson = String.Empty;
                // Same status handling as the METAR request: any code other than 200 becomes an
                // ApplicationException.
                if (response.StatusCode != HttpStatusCode.OK)
                    throw new ApplicationException(String.Format("Request failed. Received HTTP {0}", response.StatusCode));

                String date = response.Headers["date"];

                using (var stream = response.GetResponseStream())
                {
                    if (stream != null)
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            resultJson = reader.ReadToEnd();

                            XmlDocument doc = new XmlDocument();
                            doc.XmlResolver = null;
                            // The resolver is cleared before LoadXml, as in the other two methods.
                            doc.LoadXml(resultJson);
                            XmlNode root = doc.SelectSingleNode("response");

                            if (root != null)
                            {
                                // Only AircraftReport nodes are read; the child names below match
                                // those used for METARs.
                                foreach (XmlNode node in root.SelectNodes("data/AircraftReport"))
                                {
                                    Metar metar = new Metar();

                                    XmlNode packetNode = node.SelectSingleNode("altim_in_hg");
                                    if (packetNode != null)
                                    {
                                        try
                                        {
                                            // Example: 30.01 * 33.86666 = 1016.33, which rounds to
                                            // 1016.
                                            double h = Double.Parse(packetNode.InnerText, Definitions.Instance.numberFormat);
                                            metar.qnh = Convert.ToInt32(h * 33.86666);
                                        }
                                        catch { }
                                    }

                                    // aircraft_ref takes the place of station_id as the dictionary
                                    // key, so two reports from one aircraft keep only the first.
                                    packetNode = node.SelectSingleNode("aircraft_ref");
                                    if (packetNode != null)
                                    {
                                        try
                                        {
                                            metar.station = packetNode.InnerText;
                                        }
                                        catch { }
                                    }

                                    packetNode = node.SelectSingleNode("raw_text");
                                    if (packetNode != null)
                                    {
                                        try
                                        {
                                            metar.raw = packetNode.InnerText;
                                        }
                                        catch { }
                                    }

                                    packetNode = node.SelectSingleNode("wx_string");
                                    if (packetNode != null)
                                    {
                                        try
                                        {
                                            // Only a wx_string equal to CAVOK, in any case, is
                                            // kept, and it is kept in its original spelling. Every
                                            // other weather string leaves wxstring at its default.
                                            if ((packetNode.InnerText!= null) && packetNode.InnerText.ToUpper().Equals("CAVOK"))
                                                metar.wxstring = packetNode.InnerText;
                                        }
                                        catch { }
                                    }

                                    packetNode = node.SelectSingleNode("temp_c");
                                    if (packetNode != null)
                                    {
                                        try
                                        {
                                            // Rounded half to even, as with the METAR
                                            // temperatures.
                                            metar.temp = Convert.ToInt32(Double.Parse(packetNode.InnerText, Definitions.Instance.numberFormat));
                                        }
                                        catch { }
                                    }

                                    packetNode = node.SelectSingleNode("elevation_m");
                                    if (packetNode != null)
                                    {
                                        try
                                        {
                                            metar.elevation_m = Convert.ToInt32(Double.Parse(packetNode.InnerText, Definitions.Instance.numberFormat));
                                        }
                                        catch { }
                                    }


                                    packetNode = node.SelectSingleNode("dewpoint_c");
                                    if (packetNode != null)
                                    {
                                        try
                                        {
                                            metar.dewpoint = Convert.ToInt32(Double.Parse(packetNode.InnerText, Definitions.Instance.numberFormat));
                                        }
                                        catch { }
                                    }

                                    packetNode = node.SelectSingleNode("wind_dir_degrees");
                                    if (packetNode != null)
                                    {
                                        try
                                        {
                                            // Parsed and rounded like the METAR wind direction; no
                                            // gust field is read for these reports.
                                            metar.winddir = Convert.ToInt32(Double.Parse(packetNode.InnerText, Definitions.Instance.numberFormat));
                                        }
                                        catch { }
                                    }

                                    packetNode = node.SelectSingleNode("wind_speed_kt");
                                    if (packetNode != null)
                                    {
                                        try
                                        {
                                            metar.windspeed = Convert.ToInt32(Double.Parse(packetNode.InnerText, Definitions.Instance.numberFormat));
                                        }
                                        catch { }
                                    }

                                    packetNode = node.SelectSingleNode("observation_time");
                                    if (packetNode != null)
                                    {
                                        try
                                        {
                                            metar.zuluObservationTime = packetNode.InnerText;
                                            // Unlike RequestStationReports, ObservationTime is not
                                            // parsed here; only the shortened text such as "1453Z"
                                            // is set.
                                            if (metar.zuluObservationTime.Length == 20)
                                                metar.zuluObservationTime = metar.zuluObservationTime.Substring(11, 5).Replace(":", "") + "Z";
                                        }
                                        catch { }
                                    }

                                    packetNode = node.SelectSingleNode("visibility_statute_mi");
                                    if (packetNode != null)
                                    {
                                        try
                                        {
                                            // The 6.21 substitution is not applied here, so the
                                            // value stays as parsed.
                                            metar.visibility = Double.Parse(packetNode.InnerText, Definitions.Instance.numberFormat);
                                        }
                                        catch { }
                                    }

                                    // Same layer rules as for METARs: the cloud base is required
                                    // and the cover is mapped.
                                    XmlNodeList skyConditions = node.SelectNodes("sky_condition");
                                    if (skyConditions != null)
                                    {
                                        foreach (XmlNode skyNode in skyConditions)
                                        {
                                            try
                                            {
                                                SkyCondition skyCondition = new SkyCondition();
                                                skyCondition.skyCover = skyNode.Attributes["sky_cover"].Value;
                                                if (skyCondition.skyCover.Equals("OVX"))    //showing up in NOAA, probably a 'clear view from above'
                                                    skyCondition.skyCover = "OVC";
                                                XmlAttribute cb = skyNode.Attributes["cloud_base_ft_agl"];
                                                if (cb != null)
                                                {
                                                    skyCondition.cloudBaseFt = Double.Parse(cb.Value);
                                                    metar.skyConditions.Add(skyCondition);
                                                }
                                            }
                                            catch { }
                                        }
                                    }

                                    // A repeated aircraft_ref is skipped before its position is
                                    // read, so only the first report per aircraft can be returned.
                                    if (AllMetars.ContainsKey(metar.station))
                                        continue;                               //station already known
                                    // Like stations, an aircraft is listed even if its coordinates
                                    // later fail to parse.
                                    AllMetars.Add(metar.station, metar);

                                    packetNode = node.SelectSingleNode("latitude");
                                    if (packetNode != null)
                                    {
                                        try
                                        {
                                            metar.latitude = Double.Parse(packetNode.InnerText, Definitions.Instance.numberFormat);
                                            packetNode = node.SelectSingleNode("longitude");
                                            if (packetNode != null)
                                            {
                                                try
                                                {
                                                    metar.longitude = Double.Parse(packetNode.InnerText, Definitions.Instance.numberFormat);
                                                    GeoLocation stationLoc = new GeoLocation(metar.latitude, metar.longitude);
                                                    // Distance from the requested position, which may be
                                                    // up to the 500 query radius away.
                                                    double distFt = GeoCalc.distanceFeet(loc, stationLoc);
                                                    // The first located report is taken, then only
                                                    // strictly nearer ones replace it.
                                                    if ((retval == null) || (distFt < minDistance))
                                                    {
                                                        retval = metar;
                                                        minDistance = distFt;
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
            // Null when no aircraft report had parseable latitude and longitude.
            return retval;
        }

        /// <summary>
        /// Makes five METAR queries with radius 40. The first is centred on loc, and the next four
        /// lie 100 from loc on bearings 45, 135, 225 and 315. Every report goes into AllMetars, and
        /// the one nearest loc across all queries is returned.
        /// </summary>
        public Metar RequestQNHMulti(GeoLocation loc, Dictionary<string, Metar> AllMetars)
        {
            List<string> Stations = new List<string>();
            // Cleared once before the first round, so entries from all five rounds accumulate
            // together.
            AllMetars.Clear();

            double minDistance = 0.0;
            Metar retval = null;

            // This is the bearing for the second query. It rises by 90 after each round, so rounds
            // two to five use 45, 135, 225 and 315.
            double searchRange = 45;
            // Round one queries at loc itself; later rounds replace gl rather than changing loc.
            GeoLocation gl = loc.clone();
            // Each round makes one blocking request. An exception in any round leaves the method
            // with no return value, while AllMetars keeps what earlier rounds added.
            for (int i = 0; i < 5; i++)
            {
                double localMinDistance = 0.0;
                Metar localRetval = null;

                #region request
                string tab_lat = Math.Round(gl.Latitude, 2).ToString();
                string tab_long = Math.Round(gl.Longitude, 2).ToString().Replace(',', '.') + "," + tab_lat.Replace(',', '.');
                // Uses a 40 radius around this round's centre gl, with the same one-hour age limit
                // as RequestStationReports.
                string url = "http://www.aviationweather.gov/adds/dataserver_current/httpparam?dataSource=metars&requestType=retrieve&format=xml&radialDistance=40;" + tab_long + "&hoursBeforeNow=1";
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "GET";
                request.ContentLength = 0;
                request.ContentType = "text/xml";
                #endregion

                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    #region response
                    // confirm the response status code is OK
                    String resultJson = String.Empty;
                    // A bad status in any round aborts the remaining rounds.
                    if (response.StatusCode != HttpStatusCode.OK)
                        throw new ApplicationException(String.Format("Request failed. Received HTTP {0}", response.StatusCode));

                    using (var stream = response.GetResponseStream())
                    {
                        if (stream != null)
                        {
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                resultJson = reader.ReadToEnd();

                                XmlDocument doc = new XmlDocument();
                                doc.XmlResolver = null;
                                // The resolver is cleared before LoadXml, the same as in the
                                // single-query methods.
                                doc.LoadXml(resultJson);
                                XmlNode root = doc.SelectSingleNode("response");

                                if (root != null)
                                {
                                    // The same field parsing as RequestStationReports, except for
                                    // gusts, ObservationTime and the visibility substitution.
                                    foreach (XmlNode node in root.SelectNodes("data/METAR"))
                                    {
                                        Metar metar = new Metar();

                                        XmlNode packetNode = node.SelectSingleNode("altim_in_hg");
                                        if (packetNode != null)
                                        {
                                            try
                                            {
                                                double h = Double.Parse(packetNode.InnerText, Definitions.Instance.numberFormat);
                                                // Example: 29.53 * 33.86666 = 1000.08, which rounds
                                                // to 1000.
                                                metar.qnh = Convert.ToInt32(h * 33.86666);
                                            }
                                            catch { }
                                        }

                                        packetNode = node.SelectSingleNode("station_id");
                                        if (packetNode != null)
                                        {
                                            try
                                            {
                                                metar.station = packetNode.InnerText;
                                            }
                                            catch { }
                                        }

                                        packetNode = node.SelectSingleNode("raw_text");
                                        if (packetNode != null)
                                        {
                                            try
                                            {
                                                metar.raw = packetNode.InnerText;
                                            }
                                            catch { }
                                        }

                                        packetNode = node.SelectSingleNode("wx_string");
                                        if (packetNode != null)
                                        {
                                            try
                                            {
                                                // Only CAVOK is kept, as in RequestAircraftReports.
                                                if ((packetNode.InnerText != null) && packetNode.InnerText.ToUpper().Equals("CAVOK"))
                                                    metar.wxstring = packetNode.InnerText;
                                            }
                                            catch { }
                                        }

                                        packetNode = node.SelectSingleNode("temp_c");
                                        if (packetNode != null)
                                        {
                                            try
                                            {
                                                metar.temp = Convert.ToInt32(Double.Parse(packetNode.InnerText, Definitions.Instance.numberFormat));
                                            }
                                            catch { }
                                        }

                                        packetNode = node.SelectSingleNode("elevation_m");
                                        if (packetNode != null)
                                        {
                                            try
                                            {
                                                metar.elevation_m = Convert.ToInt32(Double.Parse(packetNode.InnerText, Definitions.Instance.numberFormat));
                                            }
                                            catch { }
                                        }


                                        packetNode = node.SelectSingleNode("dewpoint_c");
                                        if (packetNode != null)
                                        {
                                            try
                                            {
                                                metar.dewpoint = Convert.ToInt32(Double.Parse(packetNode.InnerText, Definitions.Instance.numberFormat));
                                            }
                                            catch { }
                                        }

                                        packetNode = node.SelectSingleNode("wind_dir_degrees");
                                        if (packetNode != null)
                                        {
                                            try
                                            {
                                                metar.winddir = Convert.ToInt32(Double.Parse(packetNode.InnerText, Definitions.Instance.numberFormat));
                                            }
                                            catch { }
                                        }

                                        packetNode = node.SelectSingleNode("wind_speed_kt");
                                        if (packetNode != null)
                                        {
                                            try
                                            {
                                                metar.windspeed = Convert.ToInt32(Double.Parse(packetNode.InnerText, Definitions.Instance.numberFormat));
                                            }
                                            catch { }
                                        }

                                        packetNode = node.SelectSingleNode("observation_time");
                                        if (packetNode != null)
                                        {
                                            try
                                            {
                                                metar.zuluObservationTime = packetNode.InnerText;
                                                // Only the shortened text is set; ObservationTime
                                                // stays unset in this method.
                                                if (metar.zuluObservationTime.Length == 20)
                                                    metar.zuluObservationTime = metar.zuluObservationTime.Substring(11, 5).Replace(":", "") + "Z";
                                            }
                                            catch { }
                                        }

                                        packetNode = node.SelectSingleNode("visibility_statute_mi");
                                        if (packetNode != null)
                                        {
                                            try
                                            {
                                                // No substitution is made for a 6.21 reading here.
                                                metar.visibility = Double.Parse(packetNode.InnerText, Definitions.Instance.numberFormat);
                                            }
                                            catch { }
                                        }

                                        // Cloud layers are kept only when they carry a base, as in
                                        // the other methods.
                                        XmlNodeList skyConditions = node.SelectNodes("sky_condition");
                                        if (skyConditions != null)
                                        {
                                            foreach (XmlNode skyNode in skyConditions)
                                            {
                                                try
                                                {
                                                    SkyCondition skyCondition = new SkyCondition();
                                                    skyCondition.skyCover = skyNode.Attributes["sky_cover"].Value;
                                                    if (skyCondition.skyCover.Equals("OVX"))    //showing up in NOAA, probably a 'clear view from above'
                                                        skyCondition.skyCover = "OVC";
                                                    XmlAttribute cb = skyNode.Attributes["cloud_base_ft_agl"];
                                                    if (cb != null)
                                                    {
                                                        skyCondition.cloudBaseFt = Double.Parse(cb.Value);
                                                        metar.skyConditions.Add(skyCondition);
                                                    }
                                                }
                                                catch { }
                                            }
                                        }

                                        // Unlike the other two methods, a repeated station does
                                        // not skip the rest of the loop body. The first Metar
                                        // stays in AllMetars, but a later copy still takes part in
                                        // the distance checks.
                                        if (!AllMetars.ContainsKey(metar.station))
                                            AllMetars.Add(metar.station, metar);

                                        // Reports without coordinates stay in AllMetars but cannot
                                        // become the returned report.
                                        packetNode = node.SelectSingleNode("latitude");
                                        if (packetNode != null)
                                        {
                                            try
                                            {
                                                metar.latitude = Double.Parse(packetNode.InnerText, Definitions.Instance.numberFormat);
                                                packetNode = node.SelectSingleNode("longitude");
                                                if (packetNode != null)
                                                {
                                                    try
                                                    {
                                                        metar.longitude = Double.Parse(packetNode.InnerText, Definitions.Instance.numberFormat);
                                                        GeoLocation stationLoc = new GeoLocation(metar.latitude, metar.longitude);
                                                        // This distance is measured from this round's centre
                                                        // gl.
                                                        double distFt = GeoCalc.distanceFeet(gl, stationLoc);
                                                        if ((localRetval == null) || (distFt < localMinDistance))
                                                        {
                                                            if (GeoCalc.distanceFeet(loc, stationLoc) > 40.0 * Definitions.NmInFeet)
                                                            {
                                                                localMinDistance = distFt;
                                                                localRetval = metar;
                                                            }
                                                        }

                                                        // Recomputed from loc, so retval is the station
                                                        // nearest the original position over all rounds, not
                                                        // the one nearest gl.
                                                        distFt = GeoCalc.distanceFeet(loc, stationLoc);
                                                        // A later round replaces retval only with a strictly
                                                        // nearer station, so a station seen again at the
                                                        // same distance keeps its first Metar.
                                                        if ((retval == null) || (distFt < minDistance))
                                                        {
                                                            minDistance = distFt;
                                                            retval = metar;
                                                        }
                                                    }
                                                    catch { }
                                                }
                                            }
                                            catch { }
                                        }
                                        if (!Stations.Contains(metar.station))
                                            Stations.Add(metar.station);
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion
                // The 100 is measured from loc, not from the previous gl, so the four outer
                // centres form a ring around loc.
                gl = GeoCalc.FindPointAtDistanceFrom(loc, searchRange, 100);
                searchRange += 90;
            }
            // Null only if no round returned a report with usable coordinates.
            return retval;
        }

    }
}
