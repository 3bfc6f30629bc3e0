/*
 * Builds a temporary AceXML flight plan from a departure airport, optional intermediate waypoints
 * and an arrival airport, and writes it to a .pln file with a GUID name. The constructor fixes the
 * file path from the shared Definitions profile: the remote path when networked, the config path
 * otherwise. writePlanToFile emits the waypoints list as numbered user waypoints, so
 * SetLocationOnFlightplan and any other changes to that list must come before writing to appear in
 * the file. fileExists and delErrorCount carry write and delete state between calls to
 * writePlanToFile and DeleteFile.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace BellaRia
{
    public class AiFlightPlan
    {
        public string flightPlanFile;
        public string aicao;
        public double aplat;
        public double aplon;
        public string dicao;
        public double dplat;
        public double dplon;
        public int cruiseAlt;
        public string icaoDep;
        public string icaoArr;
        /// <summary>
        /// Set true after a write, and false after a successful delete or once deletes have failed
        /// more than 10 times.
        /// </summary>
        public bool fileExists;
        /// <summary>
        /// Incremented on each failed DeleteFile call.
        /// </summary>
        public int delErrorCount;
        public DateTime fileWritten;

        public double fpPos;
        public string lineColor;
        public string fillColor;

        /// <summary>
        /// Intermediate points, in flight order, written between the departure and arrival airport
        /// entries.
        /// </summary>
        public List<GeoLocation> waypoints = new List<GeoLocation>();
        private Definitions profile = Definitions.Instance;

        public AiFlightPlan(string dicao, double dplat, double dplon,
                string aicao, double aplat, double aplon, int cruiseAlt)
        {
            this.dicao = dicao;
            this.dplat = dplat;
            this.dplon = dplon;
            this.aicao = aicao;
            this.aplat = aplat;
            this.aplon = aplon;
            this.cruiseAlt = cruiseAlt;

            // The GUID name gives each instance its own file, so plans created at the same time do
            // not overwrite each other.
            if (profile.LltxIsNetworked)
            {
                // This is a networked path
                flightPlanFile = Path.Combine(profile.LltxRemotePath, Guid.NewGuid().ToString() + ".pln");
            }
            else
            {
                flightPlanFile = Path.Combine(profile.configPath, Guid.NewGuid().ToString() + ".pln");
            }
        }

        /// <summary>
        /// Writes rudimentary flight plan to text file
        /// </summary>
        /// <returns>flight plan file path</returns>
        public string writePlanToFile()
        {
            string writeFile = flightPlanFile;

            if (profile.LltxIsNetworked)
            {
                // We need to convert the file we actually want to write to to local
                FileInfo fi = new FileInfo(flightPlanFile);
                // The file is written under the local path with the same name, while the remote
                // path stays in flightPlanFile and is what the method returns. For example,
                // remote\abc.pln is written to local\abc.pln.
                writeFile = Path.Combine(profile.LltxLocalPath, fi.Name);
            }

            // The false argument overwrites any existing file of that name instead of appending.
            using (System.IO.StreamWriter file = new System.IO.StreamWriter(writeFile, false, Encoding.UTF8))
            {
                file.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                file.WriteLine("");
                file.WriteLine("<SimBase.Document Type=\"AceXML\" version=\"1,0\">");
                file.WriteLine("<Descr>AceXML Document</Descr>");
                file.WriteLine("<FlightPlan.FlightPlan>");

                file.WriteLine("    <Title>" + dicao + " to " + aicao + "</Title>");
                file.WriteLine("    <FPType>IFR</FPType>");
                file.WriteLine("    <CruisingAlt>" + cruiseAlt + "</CruisingAlt>");
                file.WriteLine("    <DepartureID>" + dicao + "</DepartureID>");
                // Altitude is passed as 0, so the position ends in +000000.00.
                file.WriteLine("    <DepartureLLA>" + getlatLonStr(dplat, dplon, 0) + "</DepartureLLA>");
                file.WriteLine("    <DestinationID>" + aicao + "</DestinationID>");
                file.WriteLine("    <DestinationLLA>" + getlatLonStr(aplat, aplon, 0) + "</DestinationLLA>");
                file.WriteLine("    <DepartureName>" + dicao + "</DepartureName>");
                file.WriteLine("    <DestinationName>" + aicao + "</DestinationName>");
                file.WriteLine("    <Descr>LLTX temp plan</Descr>");

                file.WriteLine("        <ATCWaypoint id=\"" + dicao + "\">");
                file.WriteLine("        <ATCWaypointType>Airport</ATCWaypointType>");
                file.WriteLine("        <WorldPosition>" + getlatLonStr(dplat, dplon, 0) + "</WorldPosition>");
                file.WriteLine("        <ICAO>");
                file.WriteLine("        <ICAOIdent>" + dicao + "</ICAOIdent>");
                file.WriteLine("        </ICAO>");
                file.WriteLine("        </ATCWaypoint>");

                // User waypoints get ids WP1, WP2 and so on, in list order.
                int i = 1;
                foreach (var wpt in waypoints)
                {
                    file.WriteLine("        <ATCWaypoint id=\"WP" + i++ + "\">");
                    file.WriteLine("        <ATCWaypointType>User</ATCWaypointType>");
                    file.WriteLine("        <WorldPosition>" + getlatLonStr(wpt.Latitude, wpt.Longitude, 0) + "</WorldPosition>");
                    file.WriteLine("        </ATCWaypoint>");
                }

                file.WriteLine("        <ATCWaypoint id=\"" + aicao + "\">");
                file.WriteLine("        <ATCWaypointType>Airport</ATCWaypointType>");
                file.WriteLine("        <WorldPosition>" + getlatLonStr(aplat, aplon, 0) + "</WorldPosition>");
                file.WriteLine("        <ICAO>");
                file.WriteLine("        <ICAOIdent>" + aicao + "</ICAOIdent>");
                file.WriteLine("        </ICAO>");
                file.WriteLine("        </ATCWaypoint>");

                file.WriteLine("</FlightPlan.FlightPlan>");
                file.WriteLine("</SimBase.Document>");
            }

            fileExists = true;
            fileWritten = DateTime.Now;

            return flightPlanFile;
        }

        /// <summary>
        /// Converts decimal degrees to a degrees, minutes and seconds string, with seconds
        /// truncated rather than rounded. For example, lat -33.5 and lon 151.25 give S33° 30'
        /// 0",E151° 15' 0",+000000.00.
        /// </summary>
        private string getlatLonStr(double lat, double lon, double alt)
        {
            string latDir;
            string lonDir;
            string alts;

            if (lat >= 0)
                latDir = "N";
            else
            {
                lat = System.Math.Abs(lat);
                latDir = "S";
            }

            double latWd = System.Math.Truncate(lat);
            double partialLat = (lat - latWd) * 60;
            double latMin = System.Math.Truncate(partialLat);
            double latSec = System.Math.Truncate(60 * (partialLat - latMin));
            latDir = latDir + latWd + "° " + latMin + "' " + latSec + "\"";

            if (lon >= 0)
                lonDir = "E";
            else
            {
                lon = System.Math.Abs(lon);
                lonDir = "W";
            }

            double lonWd = System.Math.Truncate(lon);
            double partialLon = (lon - lonWd) * 60;
            double lonMin = System.Math.Truncate(partialLon);
            double lonSec = System.Math.Truncate(60 * (partialLon - lonMin));
            lonDir = lonDir + lonWd + "° " + lonMin + "' " + lonSec + "\"";

            // The whole-number altitude is zero-padded to six characters, so 350 becomes
            // 000350.00.
            alts = System.Math.Truncate(alt) + "";
            while (alts.Length < 6)
                alts = "0" + alts;

            alts = alts + ".00";

            return (latDir + "," + lonDir + ",+" + alts);
        }

        public void DeleteFile()
        {
            try
            {
                // A failing File.Delete throws into the catch block, which leaves fileExists
                // unchanged and counts the failure.
                if (File.Exists(flightPlanFile))
                    File.Delete(flightPlanFile);

                fileExists = false;
            }
            catch
            {
                delErrorCount++;
            }
            // Once more than 10 deletes have failed, the file is treated as gone even though it
            // may still be on disk.
            if (delErrorCount > 10)
                fileExists = false;
        }

        /// <summary>
        /// Add the internal position to the flightplan with flightplan waypoint index.
        /// </summary>
        /// <param name="currLoc">internal position</param>
        /// <returns>added flightplan waypoint index</returns>
        public double SetLocationOnFlightplan(GeoLocation currLoc)
        {
            // -1 marks that no distance has been recorded yet, since real distances are never
            // negative.
            double minDist = -1;
            int closestWaypoint = 0;
            for (int i = 0; i < waypoints.Count; i++)
            {
                var distance = GeoCalc.distanceFeet(currLoc, waypoints[i]);
                if (minDist == -1 || distance < minDist)
                {
                    minDist = distance;
                    closestWaypoint = i;
                    // A waypoint at exactly the current position is reused: its 1-based index is
                    // returned and nothing is inserted.
                    if (distance == 0)
                    {
                        return i + 1;
                    }
                }
            }

            // There must be at least one waypoint, because with an empty list waypoints[0] throws
            // ArgumentOutOfRangeException.
            var closestBearing = GeoCalc.degreeBearing(currLoc, waypoints[closestWaypoint]);
            // If the closest waypoint lies within 90 degrees of the current heading, it is still
            // ahead, so the position is inserted before it. With A, B, C and B closest and ahead,
            // the position goes in at index 1 and the method returns 2.
            if (Math.Abs(GeoCalc.GetAngleBetween(currLoc.Heading, closestBearing)) < 90)
            {
                waypoints.Insert(closestWaypoint, currLoc.clone());
            }
            else if (closestWaypoint == waypoints.Count - 1)
            {
                closestWaypoint = waypoints.Count;
                waypoints.Add(currLoc.clone());
            }
            else
            {
                // Otherwise the position goes right after the waypoint just passed. With B closest
                // and behind, it is inserted at index 2 and the method returns 3.
                closestWaypoint += 1;
                waypoints.Insert(closestWaypoint, currLoc.clone());
            }
            // Returns the 1-based position of the inserted point in the waypoints list.
            return Convert.ToDouble(closestWaypoint + 1);
        }
    }
}
