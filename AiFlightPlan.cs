/*
 * Builds an AI flight plan between a departure and an arrival airport and writes it as an AceXML
 * .pln file. Each plan gets a unique file name when it is created. writePlanToFile emits both
 * airports plus the user waypoints in list order and marks the file as existing.
 * SetLocationOnFlightplan splices the current position into the waypoint list and returns its
 * 1-based place. DeleteFile removes the file and tracks failures in a counter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;


namespace BellaRia
{
    public class AiFlightPlan
    {
        public String flightPlanFile;
        /// <summary>
        /// Arrival identifier and coordinates; the dicao/dplat/dplon fields hold the departure in
        /// the same form.
        /// </summary>
        public String aicao;
        public Double aplat;
        public Double aplon;
        public String dicao;
        public Double dplat;
        public Double dplon;
        public int cruiseAlt;
        public String icaoDep;
        public String icaoArr;
        /// <summary>
        /// Set by writePlanToFile and cleared by DeleteFile, or forced false once deletion has
        /// failed more than ten times.
        /// </summary>
        public bool fileExists;
        public int delErrorCount;
        public DateTime fileWritten;
        /// <summary>
        /// Intermediate points only; the departure and arrival airports are written from the fields
        /// above, not from this list.
        /// </summary>
        public List<GeoLocation> waypoints = new List<GeoLocation>();
        private Definitions profile = Definitions.Instance;
        public double fpPos = 0;
        public String lineColor = null;
        public String fillColor = null;
        public AiFlightPlan(String dicao, Double dplat, Double dplon, String aicao, Double aplat, Double aplon, int cruiseAlt)
        {
            this.dicao = dicao;
            this.dplat = dplat;
            this.dplon = dplon;
            this.aicao = aicao;
            this.aplat = aplat;
            this.aplon = aplon;
            this.cruiseAlt = cruiseAlt;

            // A new GUID makes each plan's file name unique. On a networked setup the stored path
            // is the remote location; otherwise it is the config folder.
            if (profile.LltxIsNetworked)
            {
                flightPlanFile = Path.Combine(profile.LltxRemotePath, (Guid.NewGuid().ToString() + ".pln"));
            }
            else
            {
                flightPlanFile = Path.Combine(profile.configPath, (Guid.NewGuid().ToString() + ".pln"));
            }
        }

        public String writePlanToFile()
        {
            String fnm = flightPlanFile;
            // When networked, the file is written under the local path with the same name. The
            // returned value is still the stored remote path, so the caller gets the name as seen
            // from the other side.
            if (profile.LltxIsNetworked)
            {
                FileInfo fi = new FileInfo(flightPlanFile);
                fnm = Path.Combine(profile.LltxLocalPath, fi.Name);
            }
            using (StreamWriter sw = new StreamWriter(fnm, false, Encoding.UTF8))
            {
                sw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                sw.WriteLine("");
                sw.WriteLine("<SimBase.Document Type=\"AceXML\" version=\"1,0\">");
                sw.WriteLine("<Descr>AceXML Document</Descr>");
                sw.WriteLine("<FlightPlan.FlightPlan>");
                sw.WriteLine("    <Title>" + dicao + " to " + aicao + "</Title>");
                sw.WriteLine("    <FPType>IFR</FPType>");
                sw.WriteLine("    <CruisingAlt>" + cruiseAlt + "</CruisingAlt>");
                sw.WriteLine("    <DepartureID>" + dicao + "</DepartureID>");
                sw.WriteLine("    <DepartureLLA>" + getlatLonStr(dplat, dplon, 0) + "</DepartureLLA>");
                sw.WriteLine("    <DestinationID>" + aicao + "</DestinationID>");
                sw.WriteLine("    <DestinationLLA>" + getlatLonStr(aplat, aplon, 0) + "</DestinationLLA>");
                sw.WriteLine("    <DepartureName>" + dicao + "</DepartureName>");
                sw.WriteLine("    <DestinationName>" + aicao + "</DestinationName>");
                sw.WriteLine("    <Descr>LLTX temp plan</Descr>");
                sw.WriteLine("        <ATCWaypoint id=\"" + dicao + "\">");
                sw.WriteLine("        <ATCWaypointType>Airport</ATCWaypointType>");
                sw.WriteLine("        <WorldPosition>" + getlatLonStr(dplat, dplon, 0) + "</WorldPosition>");
                sw.WriteLine("        <ICAO>");
                sw.WriteLine("        <ICAOIdent>" + dicao + "</ICAOIdent>");
                sw.WriteLine("        </ICAO>");
                sw.WriteLine("        </ATCWaypoint>");
                // User waypoints are numbered WP1, WP2 and so on, matching the 1-based positions
                // returned by SetLocationOnFlightplan.
                int wpc = 1;
                foreach (GeoLocation wp in waypoints)
                {
                    sw.WriteLine("        <ATCWaypoint id=\"WP" + (wpc++) + "\">");
                    sw.WriteLine("        <ATCWaypointType>User</ATCWaypointType>");
                    sw.WriteLine("        <WorldPosition>" + getlatLonStr(wp.Latitude, wp.Longitude, 0) + "</WorldPosition>");
                    sw.WriteLine("        </ATCWaypoint>");
                }
                sw.WriteLine("        <ATCWaypoint id=\"" + aicao + "\">");
                sw.WriteLine("        <ATCWaypointType>Airport</ATCWaypointType>");
                sw.WriteLine("        <WorldPosition>" + getlatLonStr(aplat, aplon, 0) + "</WorldPosition>");
                sw.WriteLine("        <ICAO>");
                sw.WriteLine("        <ICAOIdent>" + aicao + "</ICAOIdent>");
                sw.WriteLine("        </ICAO>");
                sw.WriteLine("        </ATCWaypoint>");
                sw.WriteLine("</FlightPlan.FlightPlan>");
                sw.WriteLine("</SimBase.Document>");
            }
            fileExists = true;
            fileWritten = DateTime.Now;
            return flightPlanFile;
        }

        /// <summary>
        /// Formats a position as hemisphere, degrees, minutes and truncated whole seconds, then a
        /// six-digit altitude. For example, lat -33.5 gives S33° 30' 0", and alt 0 gives
        /// +000000.00.
        /// </summary>
        private String getlatLonStr(Double lat, Double lon, double alt)
        {
            String latStr = "";
            String lonStr = "";
            String altStr = "";
            if (lat >= 0.0)
                latStr = "N";
            else
            {
                lat = Math.Abs(lat);
                latStr = "S";
            }


            // Truncation rather than rounding means the fractional seconds are dropped, e.g.
            // 10.9999° gives 10° 59' 59".
            Double degrees = Math.Truncate(lat);
            Double minDbl = 60.0 * (lat - degrees);
            Double minutes = Math.Truncate(minDbl);
            Double seconds = Math.Truncate(60.0 * (minDbl - minutes));

            latStr = latStr + degrees.ToString() + "° " +
            minutes.ToString() + "' " +
            seconds.ToString() + "\"";


            if (lon >= 0.0)
                lonStr = "E";
            else
            {
                lon = Math.Abs(lon);
                lonStr = "W";
            }

            degrees = Math.Truncate(lon);
            minDbl = 60.0 * (lon - degrees);
            minutes = Math.Truncate(minDbl);
            seconds = Math.Truncate(60.0 * (minDbl - minutes));

            lonStr = lonStr + degrees.ToString() + "° " +
            minutes.ToString() + "' " +
            seconds.ToString() + "\"";

            altStr = Math.Truncate(alt).ToString();

            // Left-pads with zeros to six digits, so 3500 becomes 003500.
            while (altStr.Length < 6)
                altStr = '0' + altStr;

            altStr = altStr + ".00";

            return latStr + "," + lonStr + ",+" + altStr;
        }

        public void DeleteFile()
        {
            try
            {
                if (File.Exists(flightPlanFile))
                    File.Delete(flightPlanFile);
                // Also reached when the file was already gone, so a missing file counts as
                // deleted.
                fileExists = false;
            }
            catch { delErrorCount++; }

            // After more than ten failed attempts, the plan stops reporting a file so callers can
            // give up retrying.
            if (delErrorCount > 10)
                fileExists = false;
        }

        /// <summary>
        /// Expects at least one waypoint, because waypoints[idIndex] is read after the loop.
        /// </summary>
        public double SetLocationOnFlightplan(GeoLocation currLoc)
        {
            //get the closest point:
            double dist = -1;
            int idIndex = 0;
            for (int i = 0; i < waypoints.Count; i++)
            {
                double d = GeoCalc.distanceFeet(currLoc, waypoints[i]);

                // Dist starts at -1 as a marker for the first waypoint. An exact match (distance
                // 0) returns that waypoint's 1-based position without inserting anything.
                if (dist == -1 || d < dist)
                {
                    dist = d;
                    idIndex = i;
                    if (d == 0)
                        return i + 1;
                }
            }
            //add that location into the List of waypoints, if it ist not at the same spot as one of the waypoints
            //figure out, if curr. poin in future...
            double curBearing = GeoCalc.degreeBearing(currLoc, waypoints[idIndex]);
            // If the nearest waypoint lies within 90° of the current heading, it is still ahead,
            // so the current point goes in before it.
            double diff = Math.Abs(GeoCalc.GetAngleBetween(currLoc.Heading, curBearing));
            if (diff < 90)
            {
                //we are ahead to next point, add new point
                waypoints.Insert(idIndex, currLoc.clone());
            }
            else
            {
                //check if we are behind last point, we also insert before last point if not...
                if (idIndex == waypoints.Count - 1)
                {
                    idIndex = waypoints.Count;
                    waypoints.Add(currLoc.clone());
                }
                else
                {
                    idIndex++;
                    waypoints.Insert(idIndex, currLoc.clone());
                }
            }

            // Converts the 0-based insert index to the 1-based position used by the WP numbering.
            return Convert.ToDouble(idIndex + 1);
        }
    }
}
