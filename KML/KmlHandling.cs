/*
 * Builds KML documents from the simulator's traffic data and writes each one to a fixed file name
 * under profile.GeLivePath, replacing any earlier file. The live export holds the user marker,
 * virtual helipads, aircraft icons and route lines. The loop export holds a network link that
 * makes the viewer reload the live file on an interval. The taxi map export draws one line per
 * node connection. Each export fills an object tree built from the small classes at the end and
 * hands it to XmlSerializer, so public field names become KML element names. KmlExportLive passes
 * every aircraft to AddPlaneToFolder, which uses GetPlaceMarkRoute and getRandomColor, and all of
 * them read settings from the shared Definitions instance.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using BellaRia.Database;
using BellaRia.OfflineTraffic;

namespace BellaRia.KML
{
    public class KmlHandler
    {
        /// <summary>
        /// Both label styles are single instances shared by reference between placemarks, so
        /// changing a field on one restyles every placemark using it in the next serialized file.
        /// </summary>
        private LabelStyle labelStyle;
        private LabelStyle userLabelStyle;
        private Definitions profile = Definitions.Instance;

        private DateTime lastLoopUpdate = DateTime.Now;

        /// <summary>
        /// One generator for the handler's lifetime, used only by getRandomColor.
        /// </summary>
        private Random rnd = new Random();

        public KmlHandler()
        {
            labelStyle = new LabelStyle();
            labelStyle.color = "ff1478fa";
            labelStyle.colorMode = "normal";
            labelStyle.scale = 1;
            userLabelStyle = new LabelStyle();
            userLabelStyle.color = "ff99FF99";
            userLabelStyle.colorMode = "normal";
            userLabelStyle.scale = 1;
        }


        /// <summary>
        /// Overwrites the live file on every call. Folders go in this order: user (only when
        /// GeLiveShowUser), helipads, traffic, flight plans. aiAircraft is always walked, but
        /// offlineAircraft is read only when GeOfflineTraffic is set. selectedAircraft is matched
        /// against objectId to pick the highlighted aircraft.
        /// </summary>
        public void KmlExportLive(GeoLocation userPosition, List<AiAircraft> aiAircraft, List<AiAircraft> offlineAircraft, uint selectedAircraft)
        {
            String path = System.IO.Path.Combine(profile.GeLivePath, "LLTX_Google_Earth_Live.kml");
            
            kml kml = new kml();

            kml.Document = new Document();
            kml.Document.name = "BellaRia live view";
            kml.Document.folders = new List<Folder>();

            Folder userFolder = new Folder();
            // When the user is hidden, this Folder is never added and is replaced by the helipad
            // folder below.
            if (profile.GeLiveShowUser)
            {
                userFolder.name = "User position";
                userFolder.Placemarks = new List<Placemark>();

                //user position
                Placemark userPm = new Placemark();
                userPm.name = "User";
                userPm.description = "";
                userPm.Point = new Point();
                userPm.Point.altitudeMode = "absolute";
                // KML expects longitude, latitude, altitude in that order. Altitude is multiplied
                // by Definitions.FeetInMeters and rounded to a whole number. Numbers are formatted
                // with profile.culture, so that culture must write '.' as the decimal mark or the
                // commas between values become ambiguous.
                userPm.Point.coordinates = Math.Round(userPosition.Longitude, 10).ToString("F10", profile.culture) + ","
                    + Math.Round(userPosition.Latitude, 10).ToString("F10", profile.culture) + ","
                    + Math.Round(userPosition.Altitude*Definitions.FeetInMeters, 0).ToString("F0", profile.culture);
                userPm.Style = new Style();
                userPm.Style.LabelStyle = userLabelStyle;
                userPm.Style.IconStyle = new IconStyle();
                userPm.Style.IconStyle.color = "ff99FF99";
                userPm.Style.IconStyle.colorMode = "normal";
                userPm.Style.IconStyle.scale = 1;
                // A fractional hot spot of 0.5/0.5 puts the icon's centre on the position, so the
                // heading rotation turns the icon around the point itself.
                userPm.Style.IconStyle.hotSpot = new hotSpot();
                userPm.Style.IconStyle.hotSpot.x = 0.5;
                userPm.Style.IconStyle.hotSpot.y = 0.5;
                userPm.Style.IconStyle.hotSpot.xunits = "fraction";
                userPm.Style.IconStyle.hotSpot.yunits = "fraction";
                userPm.Style.IconStyle.heading = userPosition.Heading;
                userPm.Style.IconStyle.Icon = new Icon();
                userPm.Style.IconStyle.Icon.href = "http://maps.google.com/mapfiles/kml/shapes/airports.png";
                userFolder.Placemarks.Add(userPm);
                kml.Document.folders.Add(userFolder);
            }

            //Virtual Helipads
            userFolder = new Folder();
            userFolder.name = "Virtual helipads";
            userFolder.Placemarks = new List<Placemark>();
            // Each helipad gets an unlabelled placemark with its ICAO code in the description.
            // clampToGround makes the viewer ignore the fixed 1.0 altitude.
            foreach (VirtualHelipad vh in profile.offlineDB.virtualHelipads) {
                Placemark userPm = new Placemark();
                userPm.name = "";
                userPm.description = vh.icao;
                userPm.Point = new Point();
                userPm.Point.altitudeMode = "clampToGround";
                userPm.Point.coordinates = Math.Round(vh.longitude, 10).ToString("F10", profile.culture) + ","
                    + Math.Round(vh.latitude, 10).ToString("F10", profile.culture) + ",1.0";
                userPm.Style = new Style();
                userPm.Style.LabelStyle = userLabelStyle;
                userPm.Style.IconStyle = new IconStyle();
                userPm.Style.IconStyle.color = "99999900";
                userPm.Style.IconStyle.colorMode = "normal";
                userPm.Style.IconStyle.scale = 1;
                userPm.Style.IconStyle.hotSpot = new hotSpot();
                // A 0/0 fraction hot spot anchors the icon's lower-left corner at the helipad,
                // unlike the centred aircraft icons.
                userPm.Style.IconStyle.hotSpot.x = 0;
                userPm.Style.IconStyle.hotSpot.y = 0;
                userPm.Style.IconStyle.hotSpot.xunits = "fraction";
                userPm.Style.IconStyle.hotSpot.yunits = "fraction";
                userPm.Style.IconStyle.heading = vh.headingDegrees;
                userPm.Style.IconStyle.Icon = new Icon();
                userPm.Style.IconStyle.Icon.href = "http://maps.google.com/mapfiles/kml/shapes/hospitals.png";
                userFolder.Placemarks.Add(userPm);
            }
            // Added even when there are no helipads, so the folder always appears.
            kml.Document.folders.Add(userFolder);


            //AI+User Traffic
            Folder liveTrafficFolder = new Folder();
            liveTrafficFolder.name = "Live Traffic";
            liveTrafficFolder.Placemarks = new List<Placemark>();
            


            //Fphl
            Folder liveRouteFolder = new Folder();
            liveRouteFolder.name = "Current Flightplans";
            liveRouteFolder.Placemarks = new List<Placemark>();

            // Both aircraft lists feed the same two folders, so live and offline traffic are mixed
            // in one list and one set of routes.
            foreach(AiAircraft acft in aiAircraft) {
                AddPlaneToFolder(acft, liveTrafficFolder, liveRouteFolder, selectedAircraft);
            }

            if (profile.GeOfflineTraffic) {
                foreach (AiAircraft acft in offlineAircraft) {
                    AddPlaneToFolder(acft, liveTrafficFolder, liveRouteFolder, selectedAircraft);
                }
            }

            kml.Document.folders.Add(liveTrafficFolder);
            kml.Document.folders.Add(liveRouteFolder);



            // The whole tree is written in one pass, and fields left null are left out of the
            // output.
            XmlSerializer s = new XmlSerializer(typeof(kml));
            StreamWriter w = new StreamWriter(path);
            s.Serialize(w, kml);
            w.Close();
        }

        /// <summary>
        /// Skips aircraft with no current location and parked aircraft, so they get neither an icon
        /// nor a route. The description uses &lt;BR&gt; breaks. Origin and destination are cut to
        /// four characters, or left blank if shorter: "EDDF12" gives "EDDF" and "EDD" gives "". The
        /// description shows altitude in feet, while the coordinates use the converted value.
        /// </summary>
        private void AddPlaneToFolder(AiAircraft acft, Folder folder, Folder Fpfolder, uint selectedId) {
            if (acft.currentLoc != null && !(acft.trafficState == TRAFFICSTATE.PARKED)) {
                Placemark pm = new Placemark();
                pm.name = acft.callsign;
                pm.description = (acft.airline != null ? acft.airline.Name : "") + " " + acft.DisplayedType() + "<BR>"
                    + (acft.fromICAO != null && acft.fromICAO.Length >= 4 ? acft.fromICAO.Substring(0, 4) : "") + " - "
                    + (acft.toICAO != null && acft.toICAO.Length >= 4 ? acft.toICAO.Substring(0, 4) : "") + " <BR>"
                    + "Alt: " + (acft.currentLoc != null ? Math.Round(acft.currentLoc.Altitude) : 0) + "ft";
                pm.Point = new Point();
                pm.Point.altitudeMode = "absolute";
                pm.Point.coordinates = Math.Round(acft.currentLoc.Longitude, 10).ToString("F10", profile.culture) + ","
                    + Math.Round(acft.currentLoc.Latitude, 10).ToString("F10", profile.culture) + ","
                    + Math.Round(acft.currentLoc.Altitude * Definitions.FeetInMeters, 0).ToString("F0", profile.culture);
                pm.Style = new Style();
                pm.Style.IconStyle = new IconStyle();
                // The selected aircraft shares the user's label style and icon colour. Every other
                // aircraft gets the shared orange-style label and a plain icon tint.
                if (acft.objectId == selectedId) {
                    pm.Style.LabelStyle = userLabelStyle;
                    pm.Style.IconStyle.color = "ff99FF99";
                }
                else {
                    pm.Style.LabelStyle = labelStyle;
                    pm.Style.IconStyle.color = "ffffffff";
                }
                pm.Style.IconStyle.colorMode = "normal";
                pm.Style.IconStyle.scale = 1;
                pm.Style.IconStyle.hotSpot = new hotSpot();
                pm.Style.IconStyle.hotSpot.x = 0.5;
                pm.Style.IconStyle.hotSpot.y = 0.5;
                pm.Style.IconStyle.hotSpot.xunits = "fraction";
                pm.Style.IconStyle.hotSpot.yunits = "fraction";
                pm.Style.IconStyle.heading = acft.currentLoc.Heading;
                pm.Style.IconStyle.Icon = new Icon();
                pm.Style.IconStyle.Icon.href = "http://maps.google.com/mapfiles/kml/shapes/airports.png";
                folder.Placemarks.Add(pm);

                // A route is drawn only when routes are on and either all routes are shown or this
                // aircraft is the one chosen in MainDialog's menu. This test uses menuSelectedId,
                // while line width follows the selectedId parameter, so the two selections can
                // differ.
                if (profile.GeLiveShowRoutes && (profile.GeLiveShowAllRoutes || acft.objectId == MainDialog.Instance.menuSelectedId)) {
                    // Changes the aircraft itself: a placeholder flight plan is created only so
                    // the route colours have somewhere to live.
                    if (acft.aifp == null) acft.aifp = new AiFlightPlan("", 0.0, 0.0, "", 0.0, 0.0, 0);
                    // Colours are drawn once per flight plan and kept, so a route keeps the same
                    // colour across refreshes.
                    if (acft.aifp.lineColor == null) {
                        acft.aifp.lineColor = getRandomColor();
                        acft.aifp.fillColor = getRandomColor();
                    }
                    // currentRoute is walked by index in GetPlaceMarkRoute and must not be null.
                    Fpfolder.Placemarks.Add(GetPlaceMarkRoute(acft.currentRoute, acft.currentLoc,
                        acft.aifp.lineColor, acft.aifp.fillColor, acft.objectId == selectedId));
                }

            }
        }

        /// <summary>
        /// Writes the loop file and returns its path. The viewer opens this file once and then
        /// reloads the live file on its own. LookAt centres on the user, and GeFollowAltitude is
        /// multiplied by 1000, so a setting of 5 gives 5000.
        /// </summary>
        public String KmlExportLiveLoop(GeoLocation userPosition)
        {
            String path = System.IO.Path.Combine(profile.GeLivePath,"LLTX_Google_Earth_Loop.kml");
            
            kml kml = new kml();

            kml.Document = new Document();
            kml.Document.name = "BellaRia live loop";   
            kml.Document.LookAt = new LookAt();
            kml.Document.LookAt.latitude = userPosition.Latitude;
            kml.Document.LookAt.longitude = userPosition.Longitude;
            kml.Document.LookAt.altitude = profile.GeFollowAltitude * 1000;
            kml.Document.LookAt.altitudeMode = "relativeToGround";
            kml.Document.NetworkLink = new NetworkLink();
            kml.Document.NetworkLink.Link = new Link();
            String url = System.IO.Path.Combine(profile.GeLivePath,"LLTX_Google_Earth_Live.kml");
            // In networked mode the link points at GeRemotePath instead, so another machine can
            // fetch the live file. Only the href changes, and the loop file is still written
            // locally.
            if (profile.GeIsNetworked)
            {
                url = System.IO.Path.Combine(profile.GeRemotePath, "LLTX_Google_Earth_Live.kml");
            }
            kml.Document.NetworkLink.Link.href = url;
            kml.Document.NetworkLink.Link.refreshMode = "onInterval";
            // KML reads refreshInterval in seconds. The value is written as the plain string form
            // of GeLiveInterval.
            kml.Document.NetworkLink.Link.refreshInterval = ""+ profile.GeLiveInterval;

            XmlSerializer s = new XmlSerializer(typeof(kml));
            StreamWriter w = new StreamWriter(path);
            s.Serialize(w, kml);
            w.Close();

            return path;
        }

        /// <summary>
        /// Writes one folder per map. Each edge in a node's Connections list becomes a two-point
        /// line placemark. Edge type 2 is drawn as runway and type 3 as parking, and anything else
        /// is drawn as taxiway.
        /// </summary>
        public String ExportTaxiMaps(List<Map> aiportMaps)
        {
            String path = System.IO.Path.Combine(profile.GeLivePath,"LLTX_Google_Earth_TaxiMaps.kml");

            kml kml = new kml();

            kml.Document = new Document();
            kml.Document.name = "BellaRia taxi maps";
            kml.Document.folders = new List<Folder>();

            foreach(Map map in aiportMaps)
            {
                Folder fld = new Folder();
                fld.name = "Taxi map for "+map.icao;
                fld.Placemarks = new List<Placemark>();

                foreach (Node node in map.Nodes)
                {
                    foreach (Edge edge in node.Connections)
                    {
                        Placemark pm = new Placemark();
                        pm.Style = new Style();
                        pm.Style.LineStyle = new LineStyle();
                        // The alpha byte comes first in KML colour strings. Every branch sets a
                        // non-null name, which the sort below relies on.
                        if (edge.Type == 2) //Runway Edge
                        {
                            pm.Style.LineStyle.color = "7fFF0000";
                            pm.name = "runway point";
                            pm.description = "";

                        }
                        else if (edge.Type == 3) //ParkingLine
                        {
                            // A parking line takes the connected node's name when it has one and
                            // falls back to this node's. The ?? "" keeps both name and description
                            // non-null.
                            if (edge.ConnectedNode.StrId != null && edge.ConnectedNode.StrId.Length > 0) {
                                pm.name = edge.ConnectedNode.StrId ?? "";
                                pm.description = edge.ConnectedNode.IcaoCodes ?? "";
                            }
                            else {
                                pm.name = node.StrId ?? "";
                                pm.description = node.IcaoCodes ?? "";
                            }
                            pm.Style.LineStyle.color = "7f00FF00"; 
                        }
                        else
                        {
                            pm.Style.LineStyle.color = "7f00ffff";
                            pm.name = "taxi point";
                            pm.description = "";
                        }

                        pm.Style.LineStyle.width = 4;
                        pm.Style.PolyStyle = new PolyStyle();
                        pm.Style.PolyStyle.color = "7f00ff00"; 
                        pm.LineString = new LineString();
                        pm.LineString.altitudeMode = "absolute";
                        pm.LineString.tesselate = 1;
                        pm.LineString.extrude = 1;
                        // Both endpoints use the airport's altitude, converted with FeetInMeters
                        // and raised by 50 after conversion. An airport at 0 gives an altitude of
                        // "50" for both points. The endpoints are separated by a newline.
                        pm.LineString.coordinates =
                             Math.Round(node.Point.Longitude, 10).ToString("F10", profile.culture) + ","
                            + Math.Round(node.Point.Latitude, 10).ToString("F10", profile.culture) + ","
                            + Math.Round(map.Location.Altitude * Definitions.FeetInMeters + 50, 0).ToString("F0", profile.culture) + "\n"
                             + Math.Round(edge.ConnectedNode.Point.Longitude, 10).ToString("F10", profile.culture) + ","
                            + Math.Round(edge.ConnectedNode.Point.Latitude, 10).ToString("F10", profile.culture) + ","
                            + Math.Round(map.Location.Altitude * Definitions.FeetInMeters + 50, 0).ToString("F0", profile.culture) + "\n";
                        fld.Placemarks.Add(pm);
                    }
                    // Runs after each node, so the list is re-sorted many times. The end result is
                    // the same as one final sort: placemarks ordered by name, which groups runway,
                    // taxi and named parking lines together.
                    fld.Placemarks.Sort(delegate (Placemark pair1, Placemark pair2) {
                        return pair1.name.CompareTo(pair2.name);
                    });
                }


                kml.Document.folders.Add(fld);
            }

            XmlSerializer s = new XmlSerializer(typeof(kml));
            StreamWriter w = new StreamWriter(path);
            s.Serialize(w, kml);
            w.Close();

            return path;
        }



        /// <summary>
        /// Builds a styled polyline from a waypoint list. The six-digit colours get "af" line and
        /// "7f" fill alpha prefixes. absoluteAlt picks absolute or ground-relative heights. An
        /// empty list gives empty coordinates.
        /// </summary>
        private Placemark GetPlaceMarkLine(List<GeoLocation> wpList, double cruiseAlt, String lineColor, String polyColor, bool absoluteAlt)
        {
            Placemark userWpPm = new Placemark();
            userWpPm.name = "";
            userWpPm.description = "";
            userWpPm.Style = new Style();
            userWpPm.Style.LineStyle = new LineStyle();
            userWpPm.Style.LineStyle.color = "af" + lineColor;
            userWpPm.Style.LineStyle.width = 4;
            userWpPm.Style.PolyStyle = new PolyStyle();
            userWpPm.Style.PolyStyle.color = "7f" + polyColor;
            userWpPm.LineString = new LineString();
            if (absoluteAlt)
            {
                userWpPm.LineString.altitudeMode = "absolute";
            }
            else
            {
                userWpPm.LineString.altitudeMode = "relativeToGround";
            }
            userWpPm.LineString.tesselate = 1;
            userWpPm.LineString.extrude = 1;
            String lineCoord = "";
            foreach (GeoLocation gl in wpList)
            {
                lineCoord += Math.Round(gl.Longitude, 10).ToString("F10", profile.culture) + ","
                    + Math.Round(gl.Latitude, 10).ToString("F10", profile.culture) + ","
                    + Math.Round(gl.Altitude * Definitions.FeetInMeters, 0).ToString("F0", profile.culture) + "\n";
            }

            userWpPm.LineString.coordinates = lineCoord;
            return userWpPm;
        }

        /// <summary>
        /// Unlike GetPlaceMarkLine, this line has no extrusion or fill, and the selected aircraft's
        /// line is widened from 4 to 20 pixels.
        /// </summary>
        private Placemark GetPlaceMarkRoute(List<GeoLocation> wpList, GeoLocation currentLoc, String lineColor, String polyColor, bool isSelected)
        {
            Placemark userWpPm = new Placemark();
            userWpPm.name = "";
            userWpPm.description = "";
            userWpPm.Style = new Style();
            userWpPm.Style.LineStyle = new LineStyle();
            userWpPm.Style.LineStyle.color = "af" + lineColor;
            userWpPm.Style.LineStyle.width = 4;
            if (isSelected) userWpPm.Style.LineStyle.width = 20;
            userWpPm.LineString = new LineString();
            userWpPm.LineString.altitudeMode = "absolute";
            userWpPm.LineString.tesselate = 1;
            String lineCoord = "";
            for (int i = 0; i < wpList.Count; i++)
            {
                GeoLocation gl = wpList[i];
                lineCoord += Math.Round(gl.Longitude, 10).ToString("F10", profile.culture) + ","
                    + Math.Round(gl.Latitude, 10).ToString("F10", profile.culture) + ","
                    + Math.Round(gl.Altitude * Definitions.FeetInMeters, 0).ToString("F0", profile.culture) + "\n";
            }
            // The aircraft's own position is appended only when it is airborne (OnGround == 0), so
            // an airborne route ends at the aircraft.
            if (currentLoc.OnGround == 0)
            lineCoord += Math.Round(currentLoc.Longitude, 10).ToString("F10", profile.culture) + ","
                + Math.Round(currentLoc.Latitude, 10).ToString("F10", profile.culture) + ","
                + Math.Round(currentLoc.Altitude * Definitions.FeetInMeters, 0).ToString("F0", profile.culture) + "\n";

            

            userWpPm.LineString.coordinates = lineCoord;
            return userWpPm;
        }

        /// <summary>
        /// Each channel is 0 to 255 and is written as two lowercase hex digits, so 255, 0 and 16
        /// give "ff0010". Callers add the alpha prefix.
        /// </summary>
        private String getRandomColor()
        {
            int red = rnd.Next(0, 256);
            int green = rnd.Next(0, 256);
            int blue = rnd.Next(0, 256);

            return red.ToString("x2") + green.ToString("x2") + blue.ToString("x2");
        }
    }

    /// <summary>
    /// These classes only shape the XML. XmlSerializer writes each public field as a child element
    /// named exactly like the field, so renaming one changes the KML tag.
    /// </summary>
    public class LabelStyle
    {
        public String color;
        public String colorMode;
        public double scale;
    }
    public class LineString
    {
        /// <summary>
        /// Written as integers and set to 1 for line placemarks. A value of 1 asks the viewer to
        /// extrude and tesselate.
        /// </summary>
        public int extrude;
        public int tesselate;
        public String altitudeMode;
        public String coordinates; //lon,lat,alt
    }

    public class LineStyle
    {
        public String color;
        public int width; //in pixels
    }

    public class Link
    {
        public String href;
        public String refreshMode;
        /// <summary>
        /// Held as a string so any text the caller builds is written unchanged.
        /// </summary>
        public String refreshInterval;
    }

    public class LookAt
    {
        public double longitude;
        public double latitude;
        public double altitude;
        public String altitudeMode;
    }

    public class NetworkLink
    {
        public Link Link;
    }

    /// <summary>
    /// The exports set either Point or LineString, never both. The unused one stays null and is
    /// left out of the XML.
    /// </summary>
    public class Placemark
    {
        public String name;
        public String description;
        public Style Style;
        public Point Point;
        public LineString LineString;
    }
    public class Point
    {
        public String altitudeMode;
        public String coordinates; //lon,lat,alt
    }

    public class PolyStyle
    {
        public String color;
    }

    /// <summary>
    /// Each export fills only the parts it needs: icon and label styles for points, line and poly
    /// styles for lines.
    /// </summary>
    public class Style
    {
        public IconStyle IconStyle;
        public LabelStyle LabelStyle;
        public LineStyle LineStyle;
        public PolyStyle PolyStyle; 
    }
}
