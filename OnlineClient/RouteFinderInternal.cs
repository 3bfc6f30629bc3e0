/*
 * Builds AI aircraft routes from the local airway database, driven by the timer of a minimized
 * one-pixel form. Each tick drains the shared request queue, routes each aircraft and passes it to
 * the result queue. GetRoute takes an airway waypoint near a probe point ahead of the start toward
 * the destination. It then walks airways, switching at intersections or when an airway runs out,
 * until it adds a point within 60 nm of the destination. Points on an identical bearing are then
 * thinned out, and a route with fewer than two points is replaced by a short fallback built around
 * the start location.
 */
namespace BellaRia.OnlineClient
{

    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    public partial class RouteFinderInternal : RouteFinderSC
    {
        /// <summary>
        /// Shared settings: the airport database, the route database and route logging.
        /// </summary>
        private Definitions profile = Definitions.Instance;

        /// <summary>
        /// Polls the shared request queue every 250 ms on the finder's own thread. The form only
        /// hosts this timer, which starts in Load: Mono hands a timer started before its thread
        /// has a message loop to the next thread that activates a window.
        /// </summary>
        public RouteFinderInternal()
        {
            InitializeComponent();
            this.Load += new EventHandler(this.RouteFinderBrowserClient_Load);
            this.refreshTimer = new Timer();
            this.refreshTimer.Interval = 250;
            this.refreshTimer.Tick += this.RefreshTimer_Tick;
        }

        /// <summary>
        /// Stops the timer while the queue is drained. There is no request limit here, so every
        /// queued aircraft is handled within this tick.
        /// </summary>
        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            refreshTimer.Stop();

            if (this._StopMe)
            {
                this.Close();
                // Mono ignores Close while a modal window of any thread is open: the next tick tries again
                if (!this.IsDisposed) refreshTimer.Start();
            }
            else
            {
                AiAircraft newAc = null;
                while (MainDialog.Instance._RouteRequestQueue.TryDequeue(out newAc))
                {
                    if (newAc != null)
                    {
                        // Marks the aircraft as routed locally before its waypoints are built.
                        newAc.RouteByRouteFinder = false;
                        this.GetRoute(newAc);
                        MainDialog.Instance._RouteResultQueue.Enqueue(newAc);
                    }
                }

                refreshTimer.Start();
            }
        }

        private void RouteFinderBrowserClient_Load(object sender, EventArgs e)
        {
            // Minimizes the borderless one-pixel form so it stays out of view.
            this.WindowState = FormWindowState.Minimized;
            this.refreshTimer.Start();
        }



        /// <summary>
        /// The same reduction as in the browser client: "EDDF Frankfurt" gives "EDDF", short
        /// strings are only trimmed, and null stays null.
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

        /// <summary>
        /// Appends waypoints to the aircraft's existing list without clearing it first, so earlier
        /// points also pass through the thinning step. If no airway waypoint lies near the probe
        /// point, the airway walk adds nothing.
        /// </summary>
        public void GetRoute(AiAircraft newAc)
        {
            string APFrom = CutIcaoFromString(newAc.fromICAO);
            string APTo = CutIcaoFromString(newAc.toICAO);
            Database.AirportInformation airportFrom = profile.rwDB.GetAirport(APFrom);
            Database.AirportInformation airportTo = profile.rwDB.GetAirport(APTo);
            // The probe point lies at distance 50 from the start toward the destination. The
            // closest database waypoint within radius 50 of it becomes the airway entry point.
            double brToDest = GeoCalc.degreeBearing(newAc.startLoc, airportTo.MyLocation);
            GeoLocation overheadPoint = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, brToDest, 50);
            Database.Waypoint AOp = profile.routeDB.GetClosestWaypoint(overheadPoint, 50);
            if (AOp != null)
            {
                if (Definitions.logRoutes) profile.logIt("Dep " + airportFrom.icao + " -> " + AOp.pointname + " " + AOp.airway + " Arr " + airportTo.icao);
                List<Database.Airway> airways = profile.routeDB.GetAirwaysForPoint(AOp);
                // The first airway through the entry point is the default. When there are several,
                // each is oriented toward the destination and judged by its next waypoint.
                Database.Airway activeAirway = airways[0];
                if (airways.Count > 1)
                {
                    // distAO starts as the entry point's own distance, so only an airway whose
                    // next point gains on the destination can replace the default.
                    double distAO = GeoCalc.distanceFeet(AOp.MyLocation, airportTo.MyLocation);
                    double brAO = GeoCalc.degreeBearing(AOp.MyLocation, airportTo.MyLocation);
                    double angleDiffMin = -1;
                    Database.Airway newAirway = activeAirway;
                    foreach (Database.Airway aw in airways)
                    {
                        aw.SetDirection(AOp, airportTo.MyLocation);
                        Database.Waypoint AOp2 = aw.PeekNextWaypoint();
                        if (AOp2 != null)
                        {
                            double distAO2 = GeoCalc.distanceFeet(AOp2.MyLocation, airportTo.MyLocation);
                            double brAO2 = GeoCalc.degreeBearing(AOp2.MyLocation, airportTo.MyLocation);
                            double angleDiff = Math.Abs(GeoCalc.GetAngleBetween360(brAO, brAO2));
                            // A candidate must end closer to the destination than the current best
                            // and have a destination bearing nearer the entry point's. distAO then
                            // takes its distance, so the choice is sequential: a later airway has
                            // to beat the last accepted one on both counts.
                            if (distAO2 < distAO && (angleDiffMin == -1 || angleDiff < angleDiffMin))
                            {
                                angleDiffMin = angleDiff;
                                distAO = distAO2;
                                newAirway = aw;
                            }
                        }
                    }
                    // newAirway starts as the default, so a swap happens only when the names
                    // differ; two airways with the same name count as one.
                    if (!newAirway.airwayName.Equals(activeAirway.airwayName))
                    {
                        activeAirway = newAirway;
                    }
                }


                // Sets the chosen airway's direction from the entry point again before it is
                // walked with GetNextWaypoint.
                activeAirway.SetDirection(AOp, airportTo.MyLocation);
                double bearingToDest = GeoCalc.degreeBearing(AOp.MyLocation, airportTo.MyLocation);
                Database.Waypoint currWaypoint = AOp;
                double distance = GeoCalc.distanceFeet(AOp.MyLocation, airportTo.MyLocation);
                List<string> names = new List<string>();
                // Distance is measured from the point just added, so the first point within 60 nm
                // of the destination is also the last one on the route. A null current point, left
                // by a failed search below, also ends the walk.
                while (distance > 60 * Definitions.NmInFeet)
                {
                    if (currWaypoint == null)
                    {
                        break;
                    }
                    // Visited names block revisits both at intersections and in the end-of-line
                    // search.
                    names.Add(currWaypoint.pointname);
                    newAc.aifp.waypoints.Add(currWaypoint.MyLocation);
                    if (Definitions.logRoutes) profile.logIt(currWaypoint.airway + " " + currWaypoint.pointname + " " + currWaypoint.latitude + ", " + currWaypoint.longitude);

                    distance = GeoCalc.distanceFeet(currWaypoint.MyLocation, airportTo.MyLocation);
                    // bearingToWp and bearingToTarget are the same bearing, from the current point
                    // to the destination; bearingToWp is also passed to the end-of-line search.
                    double bearingToWp = GeoCalc.degreeBearing(currWaypoint.MyLocation, airportTo.MyLocation);
                    double bearingToTarget = GeoCalc.degreeBearing(currWaypoint.MyLocation, airportTo.MyLocation);
                    // ungefähre Richtung anhand des bearing.
                    if (profile.routeDB.IsIntersection(currWaypoint))
                    {
                        if (Definitions.logRoutes) profile.logIt("    Intersection " + currWaypoint.pointname);
                        // possible route change?
                        double newDist = GeoCalc.distanceFeet(currWaypoint.MyLocation, airportTo.MyLocation);
                        double newAngleDev = -1;
                        double angleDiffMinNew = -1;
                        Database.Airway newAirway = activeAirway;
                        List<Database.Airway> airways2 = profile.routeDB.GetAirwaysForPoint(currWaypoint);
                        // Candidates already visited, or whose leg from here deviates by 90° or
                        // more from the direct bearing to the destination, are rejected, and the
                        // smallest deviation wins. Taking the angle between the two bearings, with
                        // the destination at 090° a leg toward 120° deviates by 30° and qualifies,
                        // while a leg toward 200° deviates by 110° and does not. Unlike the entry
                        // choice, the candidate need not end closer.
                        foreach (Database.Airway aw in airways2)
                        {
                            aw.SetDirection(currWaypoint, airportTo.MyLocation);
                            Database.Waypoint nextWp = aw.PeekNextWaypoint();
                            if (nextWp != null)
                            {
                                double bearingDev = GeoCalc.degreeBearing(currWaypoint.MyLocation, nextWp.MyLocation);
                                double distCand = GeoCalc.distanceFeet(nextWp.MyLocation, airportTo.MyLocation);
                                double bearingNext = GeoCalc.degreeBearing(nextWp.MyLocation, airportTo.MyLocation);
                                double angleDev = Math.Abs(GeoCalc.GetAngleBetween360(bearingToWp, bearingNext)); // Abweichung Bearing nachfolgender Wegpunkt gegen Ziel
                                double angleDiff = Math.Abs(GeoCalc.GetAngleBetween360(bearingDev, bearingToTarget)); // Abweichung Richtungsänderung
                                if (Definitions.logRoutes) profile.logIt("    Check    " + aw.airwayName + " " + nextWp.pointname + " " + angleDev + ", " + angleDiff);
                                if (names.Contains(nextWp.pointname) == false && angleDiff < 90)
                                {

                                    if (angleDiffMinNew == -1 || angleDiff < angleDiffMinNew)
                                    {
                                        if (Definitions.logRoutes) profile.logIt("    Minimum");
                                        newAngleDev = angleDev;
                                        angleDiffMinNew = angleDiff;
                                        newDist = distCand;
                                        newAirway = aw;
                                    }
                                }
                            }
                        }
                        if (!newAirway.airwayName.Equals(activeAirway.airwayName))
                        {
                            activeAirway = newAirway;
                        }
                    }

                    Database.Waypoint currBoundWaypoint = currWaypoint;
                    // GetNextWaypoint advances the active airway. A next point farther from the
                    // destination than the current one is discarded, which forces the search
                    // below.
                    currWaypoint = activeAirway.GetNextWaypoint();
                    if (currWaypoint != null)
                    {
                        double newDist = GeoCalc.distanceFeet(currWaypoint.MyLocation, airportTo.MyLocation);
                        if (newDist > distance) currWaypoint = null;
                    }

                    // Ende erreicht?
                    double searchDist = 50;
                    // Searches outward from the last added point toward the destination with radii
                    // 50, 100, 200, 400 and 800; at 1600 the loop ends with currWaypoint null, so
                    // the walk stops. A hit that is missing, already visited or at the exact
                    // coordinates of the last point doubles the radius.
                    while (searchDist < 1000 && (currWaypoint == null || names.Contains(currWaypoint.pointname)))
                    {
                        if (Definitions.logRoutes) profile.logIt("    EndOfLine " + activeAirway.airwayName);
                        currWaypoint = profile.routeDB.GetClosestWaypointToTarget(currBoundWaypoint.MyLocation, airportTo.MyLocation, searchDist, bearingToWp);
                        if (currWaypoint == null || names.Contains(currWaypoint.pointname) || (currWaypoint.latitude == currBoundWaypoint.latitude && currWaypoint.longitude == currBoundWaypoint.longitude))
                        {
                            searchDist *= 2;
                            currWaypoint = null;
                            continue;
                        }

                        // A found point picks its airway by the same closer-and-straighter rule as
                        // the entry point, and that airway is oriented toward the destination
                        // before the walk continues.
                        airways = profile.routeDB.GetAirwaysForPoint(currWaypoint);
                        activeAirway = airways[0];

                        if (airways.Count > 1)
                        {
                            double distAO = GeoCalc.distanceFeet(currWaypoint.MyLocation, airportTo.MyLocation);
                            bearingToWp = GeoCalc.degreeBearing(currWaypoint.MyLocation, airportTo.MyLocation);
                            double angleDiffMin = -1;
                            Database.Airway newAirway = activeAirway;
                            foreach (Database.Airway aw in airways)
                            {
                                aw.SetDirection(currWaypoint, airportTo.MyLocation);
                                // currBoundWaypoint is reused for the peeked point; the search
                                // loop exits right after a successful find, so the last point's
                                // value is no longer needed.
                                currBoundWaypoint = aw.PeekNextWaypoint();
                                if (currBoundWaypoint != null)
                                {
                                    double distAO2 = GeoCalc.distanceFeet(currBoundWaypoint.MyLocation, airportTo.MyLocation);
                                    double brAO2 = GeoCalc.degreeBearing(currBoundWaypoint.MyLocation, airportTo.MyLocation);
                                    double angleDiff = Math.Abs(GeoCalc.GetAngleBetween360(bearingToWp, brAO2));
                                    if (distAO2 < distAO && (angleDiffMin == -1 || angleDiff < angleDiffMin))
                                    {
                                        angleDiffMin = angleDiff;
                                        distAO = distAO2;
                                        newAirway = aw;
                                    }
                                }
                            }
                            if (!newAirway.airwayName.Equals(activeAirway.airwayName))
                            {
                                activeAirway = newAirway;
                            }
                        }
                        if (currWaypoint != null) activeAirway.SetDirection(currWaypoint, airportTo.MyLocation);
                    }
                }
            }
            // Remove unnecessary waypoints
            List<GeoLocation> newWps = new List<GeoLocation>();
            // Skips points lying on exactly the same bearing from point i as the point after them.
            // The last two points have no point after them to compare and are kept.
            for (int i = 0; i < newAc.aifp.waypoints.Count; i++)
            {
                newWps.Add(newAc.aifp.waypoints[i]);
                if (i >= newAc.aifp.waypoints.Count - 2) continue;
                // While i advances, the inner loop keeps comparing against the bearing from the
                // original point i to i+1. With points A to E, if A→B and A→C match, B is skipped
                // and B→D is then compared with A→B.
                double hdst1 = GeoCalc.degreeBearing(newAc.aifp.waypoints[i], newAc.aifp.waypoints[i + 1]);
                double hdst2 = GeoCalc.degreeBearing(newAc.aifp.waypoints[i], newAc.aifp.waypoints[i + 2]);
                while (hdst1 == hdst2 && i < newAc.aifp.waypoints.Count)
                {
                    i++;
                    if (i < newAc.aifp.waypoints.Count - 2)
                    {
                        hdst2 = GeoCalc.degreeBearing(newAc.aifp.waypoints[i], newAc.aifp.waypoints[i + 2]);
                    }
                    else
                    {
                        // Once i reaches the last two indices, each remaining point is added and
                        // hdst1 is set equal to hdst2. The loop then runs until i passes the end,
                        // and the outer loop ends as well.
                        if (i < newAc.aifp.waypoints.Count)
                        {
                            newWps.Add(newAc.aifp.waypoints[i]);
                            hdst1 = hdst2;
                        }
                    }
                }
            }

            // Two or more points replace the list; fewer trigger the fallback: an optional
            // departure point, the start, and an optional arrival point.
            if (newWps.Count >= 2)
            {
                newAc.aifp.waypoints.Clear();
                newAc.aifp.waypoints.AddRange(newWps);
            }
            else
            {
                newAc.aifp.waypoints.Clear();

                // Both distances are in feet. A start within 35 nm of departure adds a point at
                // distance 40 from that airport toward the start. A destination beyond 80 nm adds,
                // after the start, a point at distance 60 from the destination toward the start.
                double distFrom = GeoCalc.distanceFeet(newAc.startLoc, airportFrom.MyLocation);
                double distTo = GeoCalc.distanceFeet(newAc.startLoc, airportTo.MyLocation);
                if (distFrom < 35 * Definitions.NmInFeet)
                {
                    double bearingFrom = GeoCalc.degreeBearing(airportFrom.MyLocation, newAc.startLoc);
                    GeoLocation departPoint = GeoCalc.FindPointAtDistanceFrom(airportFrom.MyLocation, bearingFrom, 40);
                    newAc.aifp.waypoints.Add(departPoint);
                }
                newAc.aifp.waypoints.Add(newAc.startLoc);

                if (distTo > 80 * Definitions.NmInFeet)
                {
                    double bearingTo = GeoCalc.degreeBearing(airportTo.MyLocation, newAc.startLoc);
                    GeoLocation arrivePoint = GeoCalc.FindPointAtDistanceFrom(airportTo.MyLocation, bearingTo, 60);
                    newAc.aifp.waypoints.Add(arrivePoint);
                }
            }
        }
    }
}
