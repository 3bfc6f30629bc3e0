/*
 * Computes routes for queued AI aircraft from the local route database on a hidden form's UI
 * timer. Each 250 ms tick drains MainDialog's request queue, routes each aircraft with GetRoute
 * and puts it on the result queue. The timer is stopped while a batch runs, and a set _StopMe
 * closes the form on the next tick. GetRoute enters the airway network at a waypoint near a point
 * ahead of the aircraft towards its arrival airport, then follows airways and switches at
 * intersections until it is near the arrival. It then drops points lying exactly in line, and
 * builds a short synthetic route around the start location when fewer than two points remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using BellaRia.Database;

namespace BellaRia.OnlineClient
{
    public partial class RouteFinderInternal : BellaRia.OnlineClient.RouteFinderSC
    {
        /// <summary>
        /// Shared Definitions singleton; GetRoute reads its airport database, route database and
        /// logger.
        /// </summary>
        private Definitions profile = Definitions.Instance;


        public RouteFinderInternal()
        {
            InitializeComponent();

            // Load only minimizes the window; routing is driven by the timer started below.
            this.Load += RouteFinderBrowserClient_Load;

            refreshTimer = new System.Windows.Forms.Timer();
            refreshTimer.Interval = 250;
            refreshTimer.Tick += RefreshTimer_Tick;
            // Started in the constructor, so queued requests are processed as soon as the form's
            // message loop runs.
            refreshTimer.Start();
        }


        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            // Stopped for the batch and restarted at the end, so the 250 ms gap is counted from
            // when a batch finishes, not from when it started.
            refreshTimer.Stop();

            // Checked before dequeuing, so requests still queued when stopping are left in the
            // queue.
            if (_StopMe)
            {
                this.Close();
                return;
            }

            AiAircraft acObj = null;

            // Drains every queued request in this tick; null entries are dequeued and dropped
            // without a result.
            while (MainDialog.Instance._RouteRequestQueue.TryDequeue(out acObj))
            {
                if (acObj != null)
                {
                    // Marks the aircraft as not routed by RouteFinder.
                    acObj.RouteByRouteFinder = false;
                    GetRoute(acObj);
                    // Enqueued only after GetRoute has filled aifp.waypoints, so the consumer
                    // receives a finished route.
                    MainDialog.Instance._RouteResultQueue.Enqueue(acObj);
                }
            }


            refreshTimer.Start();
        }


        private void RouteFinderBrowserClient_Load(object sender, EventArgs e)
        {
            // Together with the 1x1 borderless layout and ShowInTaskbar false, this keeps the form
            // out of sight.
            this.WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// Keeps the text before the first space when the string is longer than four characters:
        /// "LIRF Rome" gives "LIRF". "EGLL", and " EGLL" whose space is at index 0, are only
        /// trimmed to "EGLL"; null stays null.
        /// </summary>
        public string CutIcaoFromString(string icao)
        {
            if (icao == null) { return null; }

            if (icao.Length > 4 && icao.IndexOf(" ") > 0)
            {
                return icao.Substring(0, icao.IndexOf(" ")).Trim();
            }

            return icao.Trim();
        }


        /// <summary>
        /// Appends airway waypoints to newAc.aifp.waypoints and compresses that list in place. The
        /// list is replaced with a fallback route when fewer than two points remain. The departure
        /// airport is used only for logging and for the fallback.
        /// </summary>
        public void GetRoute(AiAircraft newAc)
        {
            string fromIcao = CutIcaoFromString(newAc.fromICAO);
            string toIcao = CutIcaoFromString(newAc.toICAO);

            AirportInformation depInfo = profile.rwDB.GetAirport(fromIcao);
            AirportInformation arrInfo = profile.rwDB.GetAirport(toIcao);

            Double bearingToArr = GeoCalc.degreeBearing(newAc.startLoc, arrInfo.MyLocation);

            // The entry search point lies 50 along the bearing from the aircraft's start towards
            // the arrival; the closest route waypoint within 50 of it starts the airway walk.
            GeoLocation whyThisWptIsSoFarOut = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, bearingToArr, 50);
            Waypoint currentWpt = profile.routeDB.GetClosestWaypoint(whyThisWptIsSoFarOut, 50);
           


            // With no entry waypoint the walk is skipped, and only the compression and fallback
            // below run.
            if (currentWpt != null)
            {
                if (Definitions.logRoutes)
                {
                    profile.logIt("Dep " + depInfo.icao + " -> " + currentWpt.pointname + " " + currentWpt.airway + " Arr " + arrInfo.icao);

                }
                List<Airway> airways = profile.routeDB.GetAirwaysForPoint(currentWpt);

                
                Airway currAirway = airways[0];

                // With several airways through the entry point, keep the one whose next point is
                // nearer the arrival and whose bearing to it turns least from the entry point's.
                // Each pick also tightens AcDistToTarget, so the result depends on airway order.
                // With the entry 200 away, A next at 180 with 10° and B next at 190 with 5°, A
                // wins if listed first, because B then fails 190 < 180.
                if (airways.Count > 1)
                {
                    Double AcDistToTarget = GeoCalc.distanceFeet(currentWpt.MyLocation, arrInfo.MyLocation);
                    Double AcBearing = GeoCalc.degreeBearing(currentWpt.MyLocation, arrInfo.MyLocation);

                    Double AngleDifference = -1;
                    Airway bestAirway = currAirway;
                    foreach (Airway airw in airways)
                    {
                        airw.SetDirection(currentWpt, arrInfo.MyLocation);
                        Waypoint nextPoint = airw.PeekNextWaypoint();

                        if (nextPoint != null)
                        {
                            Double distToTarget = GeoCalc.distanceFeet(nextPoint.MyLocation, arrInfo.MyLocation);
                            Double bearingToTarget = GeoCalc.degreeBearing(nextPoint.MyLocation, arrInfo.MyLocation);
                            Double angleDifference = Math.Abs(GeoCalc.GetAngleBetween360(AcBearing, bearingToTarget));

                            if (distToTarget < AcDistToTarget)
                            {
                                if (AngleDifference == -1 || angleDifference < AngleDifference)
                                {
                                    AngleDifference = angleDifference;
                                    AcDistToTarget = distToTarget;
                                    bestAirway = airw;
                                }
                            }
                        }
                    }

                    if (!bestAirway.airwayName.Equals(currAirway.airwayName))
                    {
                        currAirway = bestAirway;
                    }
                }

                // Sets the chosen airway up again from the entry point towards the arrival, since
                // the loop above set every candidate's direction in order to peek.
                currAirway.SetDirection(currentWpt, arrInfo.MyLocation);

                Waypoint prevpoint = currentWpt;
                // distance always belongs to the last waypoint added. The first waypoint within 60
                // * NmInFeet of the arrival is therefore still added and then ends the walk. An
                // entry point already that close adds nothing.
                Double distance = GeoCalc.distanceFeet(currentWpt.MyLocation, arrInfo.MyLocation);

                // Names of waypoints already on the route. Candidates are matched by pointname
                // only, so the walk never revisits a name.
                List<string> alreadyListedWaypoints = new List<string>();

                while (distance > 60 * Definitions.NmInFeet && true)
                {
                    // Also ends the walk when the search below found no next waypoint.
                    if (currentWpt == null) { break; }

                    alreadyListedWaypoints.Add(currentWpt.pointname);

                    newAc.aifp.waypoints.Add(currentWpt.MyLocation);

                    if (Definitions.logRoutes)
                    {
                        profile.logIt(currentWpt.airway + " " + currentWpt.pointname + " " + currentWpt.latitude + ", " + currentWpt.longitude);
                    }

                    //check next point:
                    distance = GeoCalc.distanceFeet(currentWpt.MyLocation, arrInfo.MyLocation);
                    Double bearingToTarget = GeoCalc.degreeBearing(currentWpt.MyLocation, arrInfo.MyLocation);
                    // Holds the same value as the line above: bearingToTarget can be reassigned by
                    // the end-of-line search below, while bearingToTargetSave stays fixed for this
                    // pass.
                    Double bearingToTargetSave = GeoCalc.degreeBearing(currentWpt.MyLocation, arrInfo.MyLocation);

                    // do we pass an intersection?
                    if (profile.routeDB.IsIntersection(currentWpt))
                    {
                        if (Definitions.logRoutes)
                        {
                            profile.logIt("    Intersection " + currentWpt.pointname);
                        }

                        Double AngleDifference = -1;
                        Airway bestAirway = currAirway;
                        foreach (Airway airway in profile.routeDB.GetAirwaysForPoint(currentWpt))
                        {
                            airway.SetDirection(currentWpt, arrInfo.MyLocation);
                            Waypoint nextPoint = airway.PeekNextWaypoint();

                            if (nextPoint != null)
                            {
                                Double headingToTarget = GeoCalc.degreeBearing(currentWpt.MyLocation, nextPoint.MyLocation);
                                Double distToTarget = GeoCalc.distanceFeet(nextPoint.MyLocation, arrInfo.MyLocation);
                                Double bearingToTarget2 = GeoCalc.degreeBearing(nextPoint.MyLocation, arrInfo.MyLocation);
                                // Only logged; the choice uses angleDifference2.
                                Double angleDifference = Math.Abs(GeoCalc.GetAngleBetween360(bearingToTarget, bearingToTarget2));
                                Double angleDifference2 = Math.Abs(GeoCalc.GetAngleBetween360(headingToTarget, bearingToTargetSave));

                                if (Definitions.logRoutes)
                                {
                                    profile.logIt("    Check    " + airway.airwayName + " " + nextPoint.pointname + " " + angleDifference + ", " + angleDifference2);
                                }
                                if (!alreadyListedWaypoints.Contains(nextPoint.pointname) && angleDifference2 < 90)
                                {
                                    if (AngleDifference == -1 || angleDifference2 < AngleDifference)
                                    {
                                        if (Definitions.logRoutes)
                                        {
                                            profile.logIt("    Minimum");
                                        }

                                        AngleDifference = angleDifference2;
                                        bestAirway = airway;
                                    }
                                }

                            }

                        }

                        if (!bestAirway.airwayName.Equals(currAirway.airwayName))
                        {
                            currAirway = bestAirway;
                        }

                    }



                    // select next waypoint. if none is left on the current airway, use the closest waypoint towards the target. if we get no new point, exit
                    {
                        Waypoint oldpoint = currentWpt;
                        currentWpt = currAirway.GetNextWaypoint();

                        // An airway step that moves farther from the arrival than the current
                        // waypoint is discarded, and the search below looks for a replacement.
                        if (currentWpt != null && GeoCalc.distanceFeet(currentWpt.MyLocation, arrInfo.MyLocation) > distance)
                        {// sometimes there is a huge distance waypoint between the last and next one..
                            currentWpt = null;
                        }





                        // The search radius doubles after each miss: 50, 100, 200, 400, 800. At
                        // 1600 the loop stops with currentWpt null, which ends the walk.
                        Double distEndOfline = 50;
                        while (distEndOfline < 1000 && (currentWpt == null || alreadyListedWaypoints.Contains(currentWpt.pointname)))
                        {

                            if (Definitions.logRoutes)
                            {
                                profile.logIt("    EndOfLine " + currAirway.airwayName);
                            }
                            currentWpt = profile.routeDB.GetClosestWaypointToTarget(oldpoint.MyLocation, arrInfo.MyLocation, distEndOfline, bearingToTarget);

                            // Rejects a missing result, an already listed name, or a point at the
                            // old waypoint's exact coordinates.
                            if (currentWpt == null || alreadyListedWaypoints.Contains(currentWpt.pointname) || (currentWpt.latitude == oldpoint.latitude && currentWpt.longitude == oldpoint.longitude))
                            {
                                distEndOfline *= 2;
                                currentWpt = null;
                            }
                            else
                            {
                                // A new point was found, so its airway is chosen as for the entry
                                // point but measured from the new point. oldpoint is reused below
                                // for peeked points; the loop exits right after this branch, so
                                // its former value is not needed.
                                airways = profile.routeDB.GetAirwaysForPoint(currentWpt);
                                currAirway = airways[0];

                                if (airways.Count > 1)
                                {
                                    Double AcDistToTarget = GeoCalc.distanceFeet(currentWpt.MyLocation, arrInfo.MyLocation);
                                    bearingToTarget = GeoCalc.degreeBearing(currentWpt.MyLocation, arrInfo.MyLocation);

                                    Double AngleDifference = -1;
                                    Airway bestAirway = currAirway;
                                    foreach (Airway airw in airways)
                                    {
                                        airw.SetDirection(currentWpt, arrInfo.MyLocation);
                                        oldpoint = airw.PeekNextWaypoint();

                                        if (oldpoint != null)
                                        {
                                            Double distToTarget = GeoCalc.distanceFeet(oldpoint.MyLocation, arrInfo.MyLocation);
                                            Double nextBearingToTarget = GeoCalc.degreeBearing(oldpoint.MyLocation, arrInfo.MyLocation);
                                            Double angleDifference = Math.Abs(GeoCalc.GetAngleBetween360(bearingToTarget, nextBearingToTarget));

                                            if (distToTarget < AcDistToTarget)
                                            {
                                                if (AngleDifference == -1 || angleDifference < AngleDifference)
                                                {
                                                    AngleDifference = angleDifference;
                                                    AcDistToTarget = distToTarget;
                                                    bestAirway = airw;
                                                }
                                            }
                                        }
                                    }

                                    if (!bestAirway.airwayName.Equals(currAirway.airwayName))
                                    {
                                        currAirway = bestAirway;
                                    }
                                }


                                if (currentWpt != null)
                                {
                                    currAirway.SetDirection(currentWpt, arrInfo.MyLocation);
                                }
                            }
                        }
                    }

                }



            }



            // compression
            List<GeoLocation> compressedWpts = new List<GeoLocation>();
            int i;
            // Drops a waypoint when the bearing to it from the kept point before it exactly equals
            // the bearing to the point after it: for A, B, C with bearing(A,B) == bearing(A,C), A
            // and C are kept. The test is exact equality, so points only nearly in line stay. Near
            // the end, the inner loop adds the remaining points itself.
            for (i = 0; i < newAc.aifp.waypoints.Count - 2; i++)
            {
                compressedWpts.Add(newAc.aifp.waypoints[i]);
                Double headingToThirdWpt = GeoCalc.degreeBearing(newAc.aifp.waypoints[i], newAc.aifp.waypoints[i + 1]);
                Double headingToSecondWpt = GeoCalc.degreeBearing(newAc.aifp.waypoints[i], newAc.aifp.waypoints[i + 2]);
                while (headingToThirdWpt == headingToSecondWpt && i < newAc.aifp.waypoints.Count)
                {
                    i++;
                    if (i < newAc.aifp.waypoints.Count - 2)
                    {
                        headingToSecondWpt = GeoCalc.degreeBearing(newAc.aifp.waypoints[i], newAc.aifp.waypoints[i + 2]);
                    }
                    else if (i < newAc.aifp.waypoints.Count)
                    {
                        compressedWpts.Add(newAc.aifp.waypoints[i]);
                        headingToThirdWpt = headingToSecondWpt;
                    }
                }
            }


            // Adds the points the first loop did not reach, normally the last two; with one or two
            // waypoints it adds them all.
            for (; i < newAc.aifp.waypoints.Count; i++)
            {
                compressedWpts.Add(newAc.aifp.waypoints[i]);
            }

            // Two or more points replace the original list.
            if (compressedWpts.Count >= 2)
            {
                newAc.aifp.waypoints.Clear();
                newAc.aifp.waypoints.AddRange(compressedWpts);

                return;
            }

            // Fallback route of one to three points around the start location.
            newAc.aifp.waypoints.Clear();

            Double depdist = GeoCalc.distanceFeet(newAc.startLoc, depInfo.MyLocation);
            {
                Double arrdist = GeoCalc.distanceFeet(newAc.startLoc, arrInfo.MyLocation);

                // When the start is within 35 * NmInFeet of the departure airport, a point at
                // distance 40 from it, along its bearing to the start, comes first. If the arrival
                // test below also holds, three points result.
                if (depdist < 35 * Definitions.NmInFeet)
                {
                    Double headingToLoc = GeoCalc.degreeBearing(depInfo.MyLocation, newAc.startLoc);
                    GeoLocation farPointInHeading = GeoCalc.FindPointAtDistanceFrom(depInfo.MyLocation, headingToLoc, 40);
                    newAc.aifp.waypoints.Add(farPointInHeading);
                }

                newAc.aifp.waypoints.Add(newAc.startLoc);

                // When the start is more than 80 * NmInFeet from the arrival, a point at distance
                // 60 from the arrival, along its bearing to the start, comes last.
                if (arrdist > 80 * Definitions.NmInFeet)
                {
                    Double headingToLoc = GeoCalc.degreeBearing(arrInfo.MyLocation, newAc.startLoc);
                    GeoLocation farPointInHeading = GeoCalc.FindPointAtDistanceFrom(arrInfo.MyLocation, headingToLoc, 60);
                    newAc.aifp.waypoints.Add(farPointInHeading);
                }
            }

        }

    }

}
