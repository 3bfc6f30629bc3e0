/*
 * Builds KML documents from simulator data and writes them to disk with XmlSerializer, using the
 * field-only classes at the end of the file as the XML shape. KmlExportLiveLoop writes a small
 * loader file whose network link points at the live file and tells the viewer to reload it on an
 * interval. KmlExportLive rewrites that live file with the user position, virtual helipads, moving
 * traffic and optional route lines, so repeated calls are what keep the view current.
 * ExportTaxiMaps writes a separate file holding each airport's taxi network as lines. Coordinates
 * are written as longitude,latitude,altitude in KML order, with altitudes converted from feet by
 * Definitions.FeetInMeters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
#pragma warning disable 1591

namespace BellaRia.KML
{
    public class KmlHandler
    {
        private Definitions profile = Definitions.Instance;
        /// <summary>
        /// Label style for ordinary traffic. One instance is shared by every unselected aircraft
        /// placemark, so changing it changes them all.
        /// </summary>
        private LabelStyle labelStyle;
        /// <summary>
        /// Shared label style for the user placemark, the helipads and the selected aircraft.
        /// </summary>
        private LabelStyle userLabelStyle;
        private DateTime lastLoopUpdate = DateTime.Now;

        /// <summary>
        /// A single generator per handler feeds getRandomColor for route colours.
        /// </summary>
        Random rnd = new Random();

        /// <summary>
        /// KML colour strings are hex in aabbggrr order, and a leading ff means fully opaque.
        /// </summary>
        public KmlHandler()
        {
            labelStyle = new LabelStyle();
            labelStyle.color = "ff1478fa";
            labelStyle.colorMode = "normal";
            labelStyle.scale = 1.0;

            userLabelStyle = new LabelStyle();
            userLabelStyle.color = "ff99FF99";
            userLabelStyle.colorMode = "normal";
            userLabelStyle.scale = 1.0;
        }

        /// <summary>
        /// Creates a KML file that shows what LLT sees. This file is to be loaded into Google Earth,
        /// it will update on a regular interval.
        /// </summary>
        /// <param name="userPosition">user position</param>
        /// <param name="aiAircraft">currently connected AI aircraft</param>
        /// <param name="offlineAircraft">offline aircraft if offline traffic is enabled</param>
        /// <param name="selectedAircraft">currently selected aircraft</param>
        public void KmlExportLive(GeoLocation userPosition, List<AiAircraft> aiAircraft,
            List<AiAircraft> offlineAircraft, UInt32 selectedAircraft)
        {

            // The file name is fixed, and KmlExportLiveLoop links to the same name, so the two
            // must stay in step. The document is rebuilt from scratch on every call; only route
            // colours stored on the aircraft carry over.
            string filePathLive = Path.Combine(profile.GeLivePath, "LLTX_Google_Earth_Live.kml");

            kml kml = new kml();
            kml.Document = new Document();
            kml.Document.name = "BellaRia live view";
            kml.Document.folders = new List<Folder>();

            // One Folder variable is reused for the user, helipad and traffic folders. Each folder
            // is added to the document before the variable is replaced, and when GeLiveShowUser is
            // false this first folder is simply dropped.
            Folder AircraftFolder = new Folder();

            //Add userAircraft
            if (profile.GeLiveShowUser)
            {
                AircraftFolder.name = "User position";
                AircraftFolder.Placemarks = new List<Placemark>();
                Placemark plmUser = new Placemark();
                plmUser.name = "User";
                plmUser.description = "";
                plmUser.Point = new Point();
                plmUser.Point.altitudeMode = "absolute";
                // For example, longitude 8.5 is rounded to ten places and written as 8.5000000000
                // under a culture that uses a point separator. The altitude is converted from feet
                // and rounded to a whole number.
                plmUser.Point.coordinates =
                    Math.Round(userPosition.Longitude, 10).ToString("F10", profile.culture) + ","
                    + Math.Round(userPosition.Latitude, 10).ToString("F10", profile.culture) + ","
                    + Math.Round(userPosition.Altitude * Definitions.FeetInMeters, 0).ToString("F0", profile.culture);
                plmUser.Style = new Style();
                plmUser.Style.LabelStyle = userLabelStyle;
                plmUser.Style.IconStyle = new IconStyle();
                plmUser.Style.IconStyle.color = "ff99FF99";
                plmUser.Style.IconStyle.colorMode = "normal";
                plmUser.Style.IconStyle.scale = 1.0;
                plmUser.Style.IconStyle.hotSpot = new hotSpot();
                plmUser.Style.IconStyle.hotSpot.x = 0.5;
                plmUser.Style.IconStyle.hotSpot.y = 0.5;
                plmUser.Style.IconStyle.hotSpot.xunits = "fraction";
                plmUser.Style.IconStyle.hotSpot.yunits = "fraction";
                // The heading rotates the icon to match the user's heading.
                plmUser.Style.IconStyle.heading = userPosition.Heading;
                plmUser.Style.IconStyle.Icon = new Icon();
                plmUser.Style.IconStyle.Icon.href = "http://maps.google.com/mapfiles/kml/shapes/airports.png";
                AircraftFolder.Placemarks.Add(plmUser);

                //Print userAircraft
                kml.Document.folders.Add(AircraftFolder);
            }


           
            AircraftFolder = new Folder();
            AircraftFolder.name = "Virtual helipads";
            AircraftFolder.Placemarks = new List<Placemark>();

            #region add virtual helipads

            // One icon is made per virtual helipad in the offline database. The name is left empty
            // so no label is drawn, and the ICAO code appears only in the description balloon.
            foreach (OfflineTraffic.VirtualHelipad helipad in profile.offlineDB.virtualHelipads)
            {
                Placemark plmUser = new Placemark();
                plmUser.name = "";
                plmUser.description = helipad.icao;
                plmUser.Point = new Point();
                // With clampToGround the viewer ignores the fixed altitude of 1.0 and places the
                // icon on the terrain.
                plmUser.Point.altitudeMode = "clampToGround";
                plmUser.Point.coordinates =
                    Math.Round(helipad.longitude, 10).ToString("F10", profile.culture) + ","
                    + Math.Round(helipad.latitude, 10).ToString("F10", profile.culture) + ","
                    + "1.0";
                plmUser.Style = new Style();
                plmUser.Style.LabelStyle = userLabelStyle;
                plmUser.Style.IconStyle = new IconStyle();
                plmUser.Style.IconStyle.color = "99999900";
                plmUser.Style.IconStyle.colorMode = "normal";
                plmUser.Style.IconStyle.scale = 1.0;
                plmUser.Style.IconStyle.hotSpot = new hotSpot();
                // Unlike the aircraft icons, this hotspot is the icon's lower-left corner (0,0 in
                // fraction units), so that corner sits on the helipad position.
                plmUser.Style.IconStyle.hotSpot.x = 0.0;
                plmUser.Style.IconStyle.hotSpot.y = 0.0;
                plmUser.Style.IconStyle.hotSpot.xunits = "fraction";
                plmUser.Style.IconStyle.hotSpot.yunits = "fraction";
                plmUser.Style.IconStyle.heading = helipad.headingDegrees;
                plmUser.Style.IconStyle.Icon = new Icon();
                plmUser.Style.IconStyle.Icon.href = "http://maps.google.com/mapfiles/kml/shapes/hospitals.png";
                AircraftFolder.Placemarks.Add(plmUser);
            }

            //Print helipads
            kml.Document.folders.Add(AircraftFolder);

            #endregion

            //add traffic aircraft
            AircraftFolder = new Folder();
            AircraftFolder.name = "Live Traffic";
            AircraftFolder.Placemarks = new List<Placemark>();

            //Add AI aircraft
            Folder fpFolder = new Folder();
            fpFolder.name = "Current Flightplans";
            fpFolder.Placemarks = new List<Placemark>();

            // Connected AI aircraft, and offline aircraft when GeOfflineTraffic is on, go into the
            // same two folders. AddPlaneToFolder filters out parked aircraft and aircraft without
            // a position.
            foreach (AiAircraft acft in aiAircraft)
            {
                AddPlaneToFolder(acft, AircraftFolder, fpFolder, selectedAircraft);
            }

            if (profile.GeOfflineTraffic)
            {
                // print offline aircraft
                foreach (AiAircraft acft in offlineAircraft)
                {
                    AddPlaneToFolder(acft, AircraftFolder, fpFolder, selectedAircraft);
                }
            }


            //Print AI aircraft
            kml.Document.folders.Add(AircraftFolder);
            // The flight plan folder is added even when it has no placemarks, so both traffic
            // folders are always present in the document.
            kml.Document.folders.Add(fpFolder);

            // A StreamWriter opened on a path overwrites the previous file, so each call replaces
            // the whole live view that the viewer reloads.
            XmlSerializer serializer = new XmlSerializer(typeof(kml));

            //Write live KML
            StreamWriter writerLive = new StreamWriter(filePathLive);
            serializer.Serialize(writerLive, kml);
            writerLive.Close();

        }

		/// <summary>
		/// We want to add a plane to the kml result, but only if it is not in PARKED state.
		/// The reason is that if we have 15h of simulation, there might be up to 15 * 60 = 900 planes sitting at an apron.
		/// </summary>
		/// <param name="acft">aircraft to add</param>
		/// <param name="folder">the traffic folder</param>
		/// <param name="Fpfolder">the flightplans folder</param>
		/// <param name="selectedId">the selected aircraft</param>
		private void AddPlaneToFolder(AiAircraft acft, Folder folder, Folder Fpfolder, UInt32 selectedId)
        {
            // Aircraft with no position or in PARKED state are skipped entirely, route included.
            if (acft.currentLoc != null && acft.trafficState != TRAFFICSTATE.PARKED)
            {
                Placemark plmAi = new Placemark();
                plmAi.name = acft.callsign;
                // Only the first four characters of each airport code are shown, and codes shorter
                // than four become empty. For example, fromICAO EDDF12 and toICAO EG give "EDDF -
                // ". The <BR> tags are HTML line breaks in the balloon, and the altitude here
                // stays in feet.
                plmAi.description = (acft.airline != null ? acft.airline.Name : "") + " " + acft.DisplayedType() +
                                    "<BR>" +
                                    (acft.fromICAO != null && acft.fromICAO.Length >= 4
                                        ? acft.fromICAO.Substring(0, 4)
                                        : "") + " - " +
                                    (acft.toICAO != null && acft.toICAO.Length >= 4
                                        ? acft.toICAO.Substring(0, 4)
                                        : "")
                                    + " <BR>Alt: " + (acft.currentLoc != null ? Math.Round(acft.currentLoc.Altitude) : 0) + "ft";
                plmAi.Point = new Point();
                plmAi.Point.altitudeMode = "absolute";
                plmAi.Point.coordinates =
                    Math.Round(acft.currentLoc.Longitude, 10).ToString("F10", profile.culture) + ","
                    + Math.Round(acft.currentLoc.Latitude, 10).ToString("F10", profile.culture) + ","
                    + Math.Round(acft.currentLoc.Altitude * Definitions.FeetInMeters, 0).ToString("F0",
                                                                                                  profile.
                                                                                                      culture);
                plmAi.Style = new Style();
                plmAi.Style.IconStyle = new IconStyle();
                //Highlight selected aircraft
                if (acft.objectId == selectedId)
                {
                    plmAi.Style.LabelStyle = userLabelStyle;
                    plmAi.Style.IconStyle.color = "ff99FF99";
                }
                else
                {
                    plmAi.Style.LabelStyle = labelStyle;
                    plmAi.Style.IconStyle.color = "ffffffff";
                }
                plmAi.Style.IconStyle.colorMode = "normal";
                plmAi.Style.IconStyle.scale = 1.0;
                plmAi.Style.IconStyle.hotSpot = new hotSpot();
                plmAi.Style.IconStyle.hotSpot.x = 0.5;
                plmAi.Style.IconStyle.hotSpot.y = 0.5;
                plmAi.Style.IconStyle.hotSpot.xunits = "fraction";
                plmAi.Style.IconStyle.hotSpot.yunits = "fraction";
                plmAi.Style.IconStyle.heading = acft.currentLoc.Heading;
                plmAi.Style.IconStyle.Icon = new Icon();
                plmAi.Style.IconStyle.Icon.href = "http://maps.google.com/mapfiles/kml/shapes/airports.png";
                folder.Placemarks.Add(plmAi);

                //Show flightplans
                if (profile.GeLiveShowRoutes)
                {
                    // A route is drawn when route display is on and either all routes are
                    // requested or this aircraft is the one selected in the main dialog's menu.
                    if (profile.GeLiveShowAllRoutes || acft.objectId == MainDialog.Instance.menuSelectedId)
                    {
                        //create new empty flight plan if it does not exist yet and set colors
                        if (acft.aifp == null)
                        {
                            // An empty flight plan is attached only as a place to keep the route
                            // colours on the aircraft.
                            acft.aifp = new AiFlightPlan("", 0, 0, "", 0, 0, 0);
                        }
                        // Colours are picked once per aircraft and reused on every later export,
                        // so a route keeps its colour between reloads.
                        if (acft.aifp.lineColor == null)
                        {
                            acft.aifp.lineColor = getRandomColor();
                            acft.aifp.fillColor = getRandomColor();
                        }
                        // Flightplan
                        Fpfolder.Placemarks.Add(
                            GetPlaceMarkRoute(acft.currentRoute, acft.currentLoc, acft.aifp.lineColor,
                                              acft.aifp.fillColor, acft.objectId == selectedId));
                    }
                }

            }
        }

		//this loop is triggered as a KML loader, theoretically only run once
		public string KmlExportLiveLoop(GeoLocation userPosition)
        {

            // Writes the loader file that a viewer opens. It holds no traffic, only a starting
            // view and a network link, and its path is returned to the caller.
            string filePathLoop = Path.Combine(profile.GeLivePath, "LLTX_Google_Earth_Loop.kml");

            kml kml = new kml();
            kml.Document = new Document();
            kml.Document.name = "BellaRia live loop";
            kml.Document.LookAt = new LookAt();
            // The camera starts over the user position at call time. GeFollowAltitude is
            // multiplied by 1000, so 5 becomes 5000, measured above ground because of
            // relativeToGround.
            kml.Document.LookAt.latitude = userPosition.Latitude;
            kml.Document.LookAt.longitude = userPosition.Longitude;
            kml.Document.LookAt.altitude = profile.GeFollowAltitude * 1000;
            kml.Document.LookAt.altitudeMode = "relativeToGround";
            kml.Document.NetworkLink = new NetworkLink();
            kml.Document.NetworkLink.Link = new Link();

            string filePathLive = Path.Combine(profile.GeLivePath, "LLTX_Google_Earth_Live.kml");
            if (profile.GeIsNetworked)
            {
                // In networked mode the link points into GeRemotePath, while KmlExportLive still
                // writes into GeLivePath. Both paths must reach the same file for the view to
                // update.
                filePathLive = Path.Combine(profile.GeRemotePath, "LLTX_Google_Earth_Live.kml");
            }
            kml.Document.NetworkLink.Link.href = filePathLive;
            kml.Document.NetworkLink.Link.refreshMode = "onInterval";
            // The interval is turned into a string by concatenation, so 2 becomes "2". onInterval
            // makes the viewer re-read the live file at that period, which KML counts in seconds.
            kml.Document.NetworkLink.Link.refreshInterval = profile.GeLiveInterval + "";

            XmlSerializer serializer = new XmlSerializer(typeof(kml));

            //Write loop KML
            StreamWriter writerLoop = new StreamWriter(filePathLoop);
            serializer.Serialize(writerLoop, kml);
            writerLoop.Close();

            return filePathLoop;
        }

		/// <summary>
		/// Export all taxiMaps of all loaded airports to gmaps or google earth
		/// </summary>
		public string ExportTaxiMaps(List<Database.Map> aiportMaps)
        {
            // Writes one folder per airport map to a fixed file under GeLivePath and returns that
            // path.
            string filename = Path.Combine(profile.GeLivePath, "LLTX_Google_Earth_TaxiMaps.kml");
            kml kml = new kml();
            kml.Document = new Document();
            kml.Document.name = "BellaRia taxi maps";
            kml.Document.folders = new List<Folder>();

            foreach (Database.Map map in aiportMaps)
            {
                Folder fol = new Folder();
                fol.name = "Taxi map for " + map.icao;
                fol.Placemarks = new List<Placemark>();
                foreach (Database.Node n in map.Nodes)
                {
                    // Each connection becomes its own two-point line from this node to the
                    // connected node. If a connection is listed on both of its nodes, it is drawn
                    // twice.
                    foreach (Database.Edge e in n.Connections)
                    {
                        Placemark plm = new Placemark();
                        plm.Style = new Style();
                        plm.Style.LineStyle = new LineStyle();
                        // Type 2 edges are coloured and named as runway pieces. Type 3 edges are
                        // labelled with a gate identifier, and every other type is a plain taxi
                        // piece.
                        if (e.Type == 2) //Runway
                        {
                            plm.Style.LineStyle.color = "7fFF0000";
                            plm.name = "runway point";
                            plm.description = "";
                        }
                        else if (e.Type == 3) //Pushback
                        {
                            // The gate name comes from the connected node when its StrId is
                            // non-empty, and from the current node otherwise. The ?? guards keep
                            // name non-null.
                            if (e.ConnectedNode.StrId != null && e.ConnectedNode.StrId.Length > 0)
                            {
                                plm.name = e.ConnectedNode.StrId ?? "";
                                plm.description = e.ConnectedNode.IcaoCodes ?? "";
                            }
                            else
                            {
                                plm.name = n.StrId ?? "";
                                plm.description = n.IcaoCodes ?? "";
                            }
                            plm.Style.LineStyle.color = "7f00FF00";
                        }
                        else
                        {
                            plm.Style.LineStyle.color = "7f00ffff";
                            plm.name = "taxi point";
                            plm.description = "";
                        }
                        // Lines are 4 wide. Because extrude is set and altitude is absolute, each
                        // line is drawn with a wall down to the ground, filled in the PolyStyle
                        // colour.
                        plm.Style.LineStyle.width = 4;
                        plm.Style.PolyStyle = new PolyStyle();
                        plm.Style.PolyStyle.color = "7f00ff00";

                        plm.LineString = new LineString();
                        plm.LineString.altitudeMode = "absolute";
                        plm.LineString.tesselate = 1;
                        plm.LineString.extrude = 1;
                        // Both endpoints use the airport's single reference altitude rather than
                        // per-node heights, so the whole map lies on one flat level above the
                        // field.
                        plm.LineString.coordinates =
                            Math.Round(n.Point.Longitude, 10).ToString("F10", profile.culture) + ","
                            + Math.Round(n.Point.Latitude, 10).ToString("F10", profile.culture) + ","
                            + Math.Round(map.Location.Altitude * Definitions.FeetInMeters + 50, 0).ToString("F0", profile.culture) +
                            "\n"; //50 has been added for mistakes in rwys

                        plm.LineString.coordinates += ""
                            + Math.Round(e.ConnectedNode.Point.Longitude, 10).ToString("F10", profile.culture) + ","
                            + Math.Round(e.ConnectedNode.Point.Latitude, 10).ToString("F10", profile.culture) + ","
                            + Math.Round(map.Location.Altitude * Definitions.FeetInMeters + 50, 0).ToString("F0", profile.culture) +
                            "\n"; //50 has been added for mistakes in rwys
                        fol.Placemarks.Add(plm);
                    }
                    //sort the gatenames for readability in google earth
                    fol.Placemarks.Sort(delegate (Placemark pair1, Placemark pair2) { return pair1.name.CompareTo(pair2.name); });
                }
                // The placemarks are re-sorted by name after each node's edges, so the last pass
                // leaves the folder in alphabetical order. Every name set above is non-null, which
                // CompareTo needs.
                kml.Document.folders.Add(fol);
            }

            // As with the live export, the target file is overwritten on each call.
            XmlSerializer serializer = new XmlSerializer(typeof(kml));
            //Write taxi map KML
            StreamWriter writer = new StreamWriter(filename);
            serializer.Serialize(writer, kml);
            writer.Close();

            return filename;
        }

        /// <summary>
        /// Builds a line placemark through every point of wpList, in list order. The line and fill
        /// colours get alpha prefixes af and 7f. absoluteAlt chooses between absolute heights and
        /// heights above ground, and extrude draws walls down to the ground.
        /// </summary>
        private Placemark GetPlaceMarkLine(List<GeoLocation> wpList, double cruiseAlt, string lineColor, string polyColor, bool absoluteAlt)
        {
            Placemark plm = new Placemark();

            plm.name = "";
            plm.description = "";
            plm.Style = new Style();
            plm.Style.LineStyle = new LineStyle();
            plm.Style.LineStyle.color = "af" + lineColor;
            plm.Style.LineStyle.width = 4;
            plm.Style.PolyStyle = new PolyStyle();
            plm.Style.PolyStyle.color = "7f" + polyColor;

            plm.LineString = new LineString();
            if (absoluteAlt)
            {
                plm.LineString.altitudeMode = "absolute";
            }
            else
            {
                plm.LineString.altitudeMode = "relativeToGround";
            }
            plm.LineString.tesselate = 1;
            plm.LineString.extrude = 1;
            string coordinates = "";
            foreach (GeoLocation geo in wpList)
            {
                coordinates = coordinates
                              + Math.Round(geo.Longitude, 10).ToString("F10", profile.culture) + ","
                              + Math.Round(geo.Latitude, 10).ToString("F10", profile.culture) + ","
                              + Math.Round(geo.Altitude * Definitions.FeetInMeters, 0).ToString("F0", profile.culture) + "\n";
            }
            plm.LineString.coordinates = coordinates;
            return plm;
        }

        /// <summary>
        /// Builds one aircraft's route line: the waypoints in order, then the aircraft's own
        /// position only while airborne (OnGround == 0). A flying aircraft's line therefore ends
        /// where it is now. The selected aircraft gets a width of 20 instead of 4 so it stands out.
        /// </summary>
        private Placemark GetPlaceMarkRoute(List<GeoLocation> wpList, GeoLocation currentLoc, string lineColor, string polyColor, bool isSelected)
        {
            Placemark plm = new Placemark();

            plm.name = "";
            plm.description = "";

            plm.Style = new Style();
            plm.Style.LineStyle = new LineStyle();
            // lineColor must be six hex digits, as getRandomColor produces, so the af alpha prefix
            // makes a full eight-digit KML colour.
            plm.Style.LineStyle.color = "af" + lineColor;
            plm.Style.LineStyle.width = 4;
            if (isSelected)
            {
                plm.Style.LineStyle.width = 20;
            }

            plm.LineString = new LineString();
            plm.LineString.altitudeMode = "absolute";
            plm.LineString.tesselate = 1;
            string coordinates = "";
            for (int i = 0; i < wpList.Count; i++)
            {
                GeoLocation geo = wpList[i];
                // Each waypoint adds one "lon,lat,alt" line, with the altitude converted from feet
                // and rounded.
                coordinates = coordinates
                              + Math.Round(geo.Longitude, 10).ToString("F10", profile.culture) + ","
                              + Math.Round(geo.Latitude, 10).ToString("F10", profile.culture) + ","
                              + Math.Round(geo.Altitude * Definitions.FeetInMeters, 0).ToString("F0", profile.culture) + "\n";
            }
            //add current location
            if (currentLoc.OnGround == 0)
            {
                coordinates = coordinates
                              + Math.Round(currentLoc.Longitude, 10).ToString("F10", profile.culture) + ","
                              + Math.Round(currentLoc.Latitude, 10).ToString("F10", profile.culture) + ","
                              + Math.Round(currentLoc.Altitude * Definitions.FeetInMeters, 0).ToString("F0", profile.culture) +
                              "\n";
            }
            plm.LineString.coordinates = coordinates;
            return plm;
        }

        /// <summary>
        /// Returns six lowercase hex digits, two per channel. Each value comes from 0 to 255
        /// because Next excludes its upper bound; for example, 255, 16 and 0 give "ff1000". Callers
        /// prepend a two-digit alpha, and since all three bytes are random, KML's blue-green-red
        /// order makes no difference.
        /// </summary>
        private string getRandomColor()
        {
            int r = rnd.Next(0, 256);
            int g = rnd.Next(0, 256);
            int b = rnd.Next(0, 256);
            string red = r.ToString("x2");
            string green = g.ToString("x2");
            string blue = b.ToString("x2");
            return red + green + blue;
        }
    }

    /// <summary>
    /// The classes below are plain field holders for XmlSerializer. Each public field becomes a
    /// child element of the same name, so renaming a field changes the KML written.
    /// </summary>
    public class LabelStyle
    {
        public string color;
        public string colorMode;
        public double scale;
    }

    public class LineString
    {
        /// <summary>
        /// These flags are written as 0 or 1, and when left unset they serialize as 0.
        /// </summary>
        public int extrude;
        public int tesselate;
        public string altitudeMode;
        /// <summary>
        /// Holds "lon,lat,alt" tuples separated by newlines, built by the methods above.
        /// </summary>
        public string coordinates;
    }

    public class LineStyle
    {
        public string color;
        public int width;
    }

    public class Link
    {
        public string href;
        public string refreshMode;
        /// <summary>
        /// Kept as a string; KmlExportLiveLoop fills it by concatenating the configured interval.
        /// </summary>
        public string refreshInterval;
    }

    public class LookAt
    {
        public double longitude;
        public double latitude;
        /// <summary>
        /// Filled by KmlExportLiveLoop with GeFollowAltitude times 1000.
        /// </summary>
        public double altitude;
        public string altitudeMode;
    }

    public class NetworkLink
    {
        public Link Link;
    }

    public class Placemark
    {
        public string name;
        public string description;
        public Style Style;
        public Point Point;
        /// <summary>
        /// Callers set either Point for an icon or LineString for a line. XmlSerializer omits a
        /// reference field left null, so only the one that is set appears.
        /// </summary>
        public LineString LineString;
    }

    public class Point
    {
        public string altitudeMode;
        public string coordinates;
    }

    public class PolyStyle
    {
        public string color;
    }

    public class Style
    {
        /// <summary>
        /// Only the style parts a placemark sets are written; the others stay null and produce no
        /// element.
        /// </summary>
        public IconStyle IconStyle;
        public LabelStyle LabelStyle;
        public LineStyle LineStyle;
        public PolyStyle PolyStyle;
    }
}
