/*
 * Tracks one AI aircraft that is fed by online position reports and placed in the simulator
 * through SimConnect. It holds the aircraft's identity, traffic state, locations and a pair of
 * SimConnect waypoint structs. Each report goes through RefreshData, which flags identity or
 * airport changes that call for a replacement, and through AddWaypoint. AddWaypoint drops
 * positions that are too close or repeated, moves nextWaypoint into lastWaypoint, infers the
 * traffic state, picks a runway endpoint, then builds the next waypoint and extends the
 * currentRoute trail. AddTouchDown swaps the pending waypoint for a runway touchdown point, while
 * addToView and removeFromView keep one grid row per objectId. Equality and hashing use icao24
 * alone.
 */
using LockheedMartin.Prepar3D.SimConnect;
using BellaRia.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BellaRia {
    /// <summary>
    /// Mutable state bag plus per-report logic. Most fields are public and are read and written by
    /// other classes, so the meaning of sentinel values below matters outside this file too.
    /// </summary>
    public class AiAircraft {

        // properties
        public MainDialog.DATA_REQUESTS baseDataRequest = MainDialog.DATA_REQUESTS.NO_REQUEST;
        /// <summary>
        /// -1 means no request slot is bound; boundDataRequest then returns NO_REQUEST instead of
        /// adding the offset.
        /// </summary>
        public int dataRequestOffset = -1;
        // ident
        public uint objectId;
        public string callsign, icao24, title, atcAirline;
        public AirlineCode airline;
        public string flightnumber;
        public int createCounter;
        public int refreshCounter;
        public bool isSimpleObject;
        public bool isCargoPlane = false;
        public bool isHelicopter = false;
        public bool gearDown = false;
        public bool isMilitary = false;
        public bool replaceObject;
        /// <summary>
        /// Drives AddWaypoint: NONE triggers a first guess at the state, and TAXI_IN, PARKED and
        /// both HOLD states make it ignore new positions.
        /// </summary>
        public TRAFFICSTATE trafficState = TRAFFICSTATE.NONE;
        public bool lightsOn = false;
        public bool requestCreate;
        public string displayedType = null; // e.g. (A/C type) ICAO type, or given by callsign
        public int flightMode; // onlive mode - part of AI_AIRCRAFT constructor
        public DateTime lastUpdate;
        public GeoLocation startLoc; // current configured start position
        public GeoLocation currentLoc; // current position
        public GeoLocation realWorldLoc;
        public SIMCONNECT_DATA_INITPOSITION startLocation;
        /// <summary>
        /// Previous waypoint. A Latitude of 0 is read by AddWaypoint as "no earlier position yet".
        /// </summary>
        public SIMCONNECT_DATA_WAYPOINT lastWaypoint;
        /// <summary>
        /// Pending waypoint built from the latest accepted report; AddWaypoint shifts it into
        /// lastWaypoint before overwriting it.
        /// </summary>
        public SIMCONNECT_DATA_WAYPOINT nextWaypoint;
        public DateTime nextWaypointSet;
        // creation state
        public bool createModel;
        public bool newData;
        public bool highFrequency;
        public bool liveryRequested;
        /// <summary>
        /// Reset to 0 by AddWaypoint and AddTouchDown whenever the aircraft receives fresh waypoint
        /// data.
        /// </summary>
        public int obsoleteCount;
        // data
        public MainDialog.DEFINITIONS boundDefinition;
        public DateTime CreateTimestamp;
        public int bearing, heading;
        public double distance, latitude, longitude, altitude;
        public double staticCgToGround, staticPitch;
        public double verticalSpeed;
        public int runwayLength, range;
        public int landingCounter;
        public string fromICAO, toICAO;
        public List<GeoLocation> taxiRoute = new List<GeoLocation>();
        public AiFlightPlan aifp;
        /// <summary>
        /// Rolling trail of past currentLoc clones, capped in AppendCurrentRoute.
        /// </summary>
        public List<GeoLocation> currentRoute = new List<GeoLocation>();
        public int createErrorCounter;
        public bool isDefaultModel;
        public DateTime parkTimestamp;
        public SlewDataset slewSet; // for slewMode
        public MainDialog.acHeadingStruct headingStruct;
        public string landOnIcao;
        public Database.RunwayInformation runwayPoint;
        public Database.Node departureGate, arrivalGate;
        public double waypointHeading;
        public double pushbackOffsetX, pushbackOffsetY, pushbackOffsetZ;
        public int waypointIndex;
        public List<TaxiRouteConflict> routesTaken = new List<TaxiRouteConflict>();
        public uint holdForPartnerId;
        public TaxiRouteConflict holdForConflict;
        public List<TaxiRouteConflict> conflicts = new List<TaxiRouteConflict>();
        public TRAFFICSTATE previousTrafficState;
        public DateTime AppendRouteCounter;
        public bool overrideAirports;
        public bool prepareFreeze;
        public bool isFrozen;
        public DateTime freezeTimestamp;
        public GeoLocation helipadLoc;
        public double hoverDistance;
        public GeoLocation chaserPosition = null;
        /// <summary>
        /// Starts at Definitions.createId until a chaser object is assigned.
        /// </summary>
        public uint chaserObjectId = Definitions.createId;
        public DateTime chaserTimer;
        public MainDialog.DATA_REQUESTS chaserCreateRequest;
        public MainDialog.DATA_REQUESTS chaserLoopRequest;
        public int currentWaypointIndex;
        public DateTime lastWaypointChange;

        /// <summary>
        /// Best runway-endpoint match so far. minRwpDist &lt; 0 marks the first landing evaluation;
        /// in the taxi branch minHedDiff starts at 180 so any better-aligned endpoint wins.
        /// </summary>
        private double minRwpDist = -1, minHedDiff = -1; // distance/difference from rwp for landing. sentinel: -1        
        private Random rnd = new Random();

        /// <summary>
        /// Random grid-refresh interval in ms. It starts at 0, so the first addToView call always
        /// updates.
        /// </summary>
        private double updateMS;
        public double horizontalVelocity;
        public double verticalVelocity;
        public double turnVelocity;
        public double pitchVelocity;
        public double bankVelocity;

        public DateTime lastViewUpdate;

        /// <summary>
        /// startLoc and realWorldLoc each get their own clone() of the given location. heading is
        /// -1 until AddWaypoint or addToView sets it.
        /// </summary>
        public AiAircraft(string callsign, string icao24, int flightMode, string planeModel, GeoLocation startLoc) {
            this.callsign = callsign;
            this.icao24 = icao24;
            this.flightMode = flightMode;
            title = planeModel;
            displayedType = null; // (unknown => string null)
            this.startLoc = startLoc.clone();
            realWorldLoc = startLoc.clone();
            requestCreate = false;
            highFrequency = false; // on small distance change position often
            trafficState = TRAFFICSTATE.NONE;
            liveryRequested = false;
            refreshCounter = 0;
            createCounter = 0;
            // -1 tells AddWaypoint to take the initial heading and altitude from the first two
            // positions.
            heading = -1; // on default/not set
            slewSet = new SlewDataset();
            CreateTimestamp = DateTime.Now;
            AppendRouteCounter = DateTime.Now;
        }

        /// <summary>
        /// Falls back to title when displayedType is null, empty or whitespace only.
        /// </summary>
        public string DisplayedType() {
            if (displayedType == null || displayedType.Trim().Length == 0) {
                return title;
            } else {
                return displayedType;
            }
        }

        /// <summary>
        /// Returns true when departure, destination or callsign changed, so the caller can replace
        /// the aircraft. Airports are compared with StartsWith because the stored value comes from
        /// GetAirportForIcao. A stored "ABCD Name" therefore counts as unchanged when the report
        /// says "ABCD". With overrideAirports set, only the callsign is checked.
        /// </summary>
        public bool RefreshData(OnlineAircraft ola) {
            bool replaceAcRequired = false;
            if (!this.overrideAirports) {
                if (ola.from != null && (fromICAO == null || (fromICAO != null && !fromICAO.StartsWith(ola.from)))) {
                    this.fromICAO = Definitions.Instance.GetAirportForIcao(ola.from);
                    replaceAcRequired = true;
                }
                if (ola.to != null && (toICAO == null || (toICAO != null && !toICAO.StartsWith(ola.to)))) {
                    this.toICAO = Definitions.Instance.GetAirportForIcao(ola.to);
                    replaceAcRequired = true;
                }
            }
            if (callsign == null || !callsign.Equals(ola.callsign)) {
                this.callsign = ola.callsign;
                // Uses the callsign just assigned, so the airline always matches the new flight.
                this.airline = Definitions.Instance.GetAirlineForFlight(callsign);
                replaceAcRequired = true;
            }
            return replaceAcRequired;
        }

        /// <summary>
        /// Turns one online report into the next SimConnect waypoint and updates the traffic state.
        /// Returns true only when a new nextWaypoint was built. It returns false for ignored
        /// states, too-close or repeated positions, and taxi-in, parked or holding aircraft.
        /// </summary>
        public bool AddWaypoint(OnlineAircraft ola) {
            obsoleteCount = 0;
            // check if we need a waypoint to add
            if (trafficState != TRAFFICSTATE.TAXI_IN && trafficState != TRAFFICSTATE.PARKED
                && trafficState != TRAFFICSTATE.HOLD_FOR_AI && trafficState != TRAFFICSTATE.HOLD_FOR_USER) {
                // from, to and callsign set?
                if (ola.from != null && (fromICAO == null || (fromICAO != null && !fromICAO.StartsWith(ola.from)))) {
                    // Same airport and callsign update as RefreshData, but without reporting
                    // whether anything changed.
                    this.fromICAO = Definitions.Instance.GetAirportForIcao(ola.from);
                }
                if (ola.to != null && (toICAO == null || (toICAO != null && !toICAO.StartsWith(ola.to)))) {
                    this.toICAO = Definitions.Instance.GetAirportForIcao(ola.to);
                }
                if (callsign == null || !callsign.Equals(ola.callsign)) {
                    callsign = ola.callsign;
                    airline = Definitions.Instance.GetAirlineForFlight(callsign);
                }
                // now enough data to descide possibly another waypoint?
                GeoLocation newAiPosition = ola.position;
                // now check how far waypoints should be apart (depends speed)
                double atmCorrection = 1 + (0.02 * (newAiPosition.Altitude / (double)1000));
                // Minimum spacing in feet: 40% of the distance flown in one refresh interval,
                // treating MainRefreshClock as seconds. Example: 300 kt at 10000 ft is 250 kt
                // corrected; with a 10 s clock that is 0.694 nm, and 40% is about 0.28 nm
                // expressed in feet.
                double nextWpDistance = newAiPosition.AirSpeed / atmCorrection / 60 / 60 * Convert.ToDouble(Definitions.Instance.MainRefreshClock) * Definitions.NmInFeet * 0.4;
                if (currentLoc != null) {
                    double distanceToNext = GeoCalc.distanceFeet(currentLoc, newAiPosition);
                    double bearingToNext = GeoCalc.degreeBearing(currentLoc, newAiPosition);
                    // Close positions are skipped only when more than 200 ft above ground, so
                    // every update is kept near the ground, where precise paths matter.
                    if (distanceToNext < nextWpDistance && currentLoc.AltAGL > 200) {
                        return false;   // skip too close waypoints
                    }
                }
                // The same lat/lon as the pending waypoint would add a zero-length leg.
                if (nextWaypoint.Latitude == newAiPosition.Latitude && nextWaypoint.Longitude == newAiPosition.Longitude) {
                    return false; // skip same waypoint
                }
                if (Definitions.logCreates) Definitions.Instance.logIt(callsign + " add wp " + nextWaypoint.Latitude + " - " + newAiPosition.Latitude);
                // Direction from the old pending waypoint to the new report; the taxi branch uses
                // it as the heading for its runway lookup.
                waypointHeading = GeoCalc.degreeBearing(new GeoLocation(nextWaypoint.Latitude, nextWaypoint.Longitude), newAiPosition);
                // waypoint details
                lastWaypoint.Altitude = nextWaypoint.Altitude;
                lastWaypoint.Flags = nextWaypoint.Flags;
                lastWaypoint.ktsSpeed = nextWaypoint.ktsSpeed;
                lastWaypoint.Latitude = nextWaypoint.Latitude;
                lastWaypoint.Longitude = nextWaypoint.Longitude;
                lastWaypoint.percentThrottle = nextWaypoint.percentThrottle;
                // The first accepted report only fills nextWaypoint. From the second report on
                // there are two points, so speed, heading and state can be derived.
                if (lastWaypoint.Latitude != 0) {
                    // already some positions of aircraft given - recalc vertical speed
                    TimeSpan span = new TimeSpan(DateTime.Now.Ticks - lastUpdate.Ticks);
                    double seconds = span.TotalSeconds;
                    if (seconds > 0) {
                        // Altitude change per minute since the previous accepted report. Example:
                        // 600 ft gained over 30 s gives 1200.
                        this.verticalSpeed = (newAiPosition.Altitude - lastWaypoint.Altitude) / seconds * 60;
                    }
                    // The aircraft is (re)started from the previous waypoint, facing the new
                    // position.
                    startLoc = LastWaypoint.clone();
                    startLoc.Heading = GeoCalc.degreeBearing(startLoc, newAiPosition);
                    if (heading == -1) {
                        heading = Convert.ToInt32(GeoCalc.degreeBearing(startLoc, newAiPosition));
                        altitude = startLoc.Altitude;
                    }
                    // First classification. With a small reported vertical speed, the aircraft
                    // counts as taxiing only if slower than 40 kt, at altitude 0 and within 20 nm
                    // of the user; otherwise it is enroute. A larger vertical speed means takeoff
                    // when climbing and landing when descending.
                    if (trafficState == TRAFFICSTATE.NONE) {
                        // try an educated guess for other flight modes
                        if (Math.Abs(newAiPosition.VerticalSpeed) < 300) { // lasky fails to tell me a reasonable VS
                            double distReferenceToStart = GeoCalc.distanceFeet(startLoc, MainDialog.Instance.userPosition) / Definitions.NmInFeet;
                            if (newAiPosition.GroundSpeed < 40 && distReferenceToStart < 20 && newAiPosition.Altitude == 0) {
                                trafficState = TRAFFICSTATE.TAXI_LIVE;   // seems to be on ramp - do a startLocation !
                            } else {
                                trafficState = TRAFFICSTATE.ENROUTE;
                            }
                        } else { // lets check where we are and what speed the plane has - check flightmode and determine things such as gear up etc
                            if (newAiPosition.VerticalSpeed > 0) {
                                trafficState = TRAFFICSTATE.TAKEOFF;
                            } else {
                                trafficState = TRAFFICSTATE.LANDING;
                            }
                        }
                        if (Definitions.logCreates) Definitions.Instance.logIt(callsign + ": " + newAiPosition.Altitude + ", " + newAiPosition.VerticalSpeed + " -> " + trafficState);
                    } else {
                        startLoc.Heading = GeoCalc.degreeBearing(startLoc, newAiPosition);
                        // While taxiing, keep the runway endpoint (within the range passed to the
                        // lookup) whose heading best matches the movement from the last waypoint.
                        // Ties on angle go to the nearer endpoint.
                        if (trafficState == TRAFFICSTATE.TAXI_LIVE) {
                            // Refreshed on every taxi report, so the timeout measured from
                            // CreateTimestamp only runs once reports stop.
                            CreateTimestamp = DateTime.Now; // used to switch to null startpos after timeout
                            GeoLocation testLocation = new GeoLocation(newAiPosition.Latitude, newAiPosition.Longitude);
                            testLocation.Heading = waypointHeading;
                            Database.RunwayInformation rwp = Definitions.Instance.rwDB.GetClosestRunwayEndpoint(testLocation, 2);
                            if (rwp != null) {
                                double hDist = GeoCalc.distanceFeet(newAiPosition, rwp.MyLocation);
                                // The first candidate is taken unconditionally, with minHedDiff
                                // set to 180, so any later endpoint with a smaller angle replaces
                                // it.
                                if (runwayPoint == null) {
                                    minRwpDist = hDist;
                                    minHedDiff = 180;
                                    runwayPoint = rwp;
                                } else {
                                    double bearingFromLastWaypoint = GeoCalc.degreeBearing(LastWaypoint, newAiPosition);
                                    double tdHed = Math.Abs(GeoCalc.GetAngleBetween360(rwp.heading, bearingFromLastWaypoint));
                                    if ((tdHed == minHedDiff) && hDist < minRwpDist) {
                                        // nearer to rwp
                                        minRwpDist = hDist;
                                        minHedDiff = tdHed;
                                        runwayPoint = rwp;
                                    } else if (tdHed < minHedDiff) {
                                        // nearer to centerline
                                        minRwpDist = hDist;
                                        minHedDiff = tdHed;
                                        runwayPoint = rwp;
                                    }
                                }
                            }
                            // Above 500 ft and faster than 40 kt the taxiing aircraft is treated
                            // as airborne, which starts the takeoff handling.
                            if (newAiPosition.Altitude > 500 && newAiPosition.GroundSpeed > 40) {
                                if (Definitions.logCreates) Definitions.Instance.logIt(callsign + " take off " + newAiPosition.Altitude + " " + newAiPosition.GroundSpeed);
                                trafficState = TRAFFICSTATE.TAKEOFF;
                                lightsOn = true;
                                if (Definitions.Instance.LiveTakeOff && runwayPoint != null) {
                                    // NextWaypoint still holds the previous report here, because
                                    // nextWaypoint is only rebuilt further down.
                                    double tdHed = GeoCalc.degreeBearing(NextWaypoint, newAiPosition);
                                    double hedDiff = Math.Abs(GeoCalc.GetAngleBetween(runwayPoint.heading, tdHed));
                                    // check only runway centerline and ignore height above
                                    if (runwayPoint == null || hedDiff > 45) {
                                        if (Definitions.logCreates) {
                                            if (runwayPoint == null) {
                                                Definitions.Instance.logIt(callsign + " no runway point");
                                            } else {
                                                Definitions.Instance.logIt(callsign + " missed runway point " + runwayPoint.heading + " " + tdHed + " " + hedDiff); // in this case runwayPoint is closest rwp but outside of endpoints accepted
                                            }
                                        }
                                        startLoc.Latitude = newAiPosition.Latitude;
                                        startLoc.Longitude = newAiPosition.Longitude;
                                        startLoc.Heading = tdHed;
                                        startLoc.Altitude = newAiPosition.Altitude;
                                        startLoc.AirSpeed = newAiPosition.AirSpeed;
                                        startLoc.OnGround = 0;
                                        // lift off below start position
                                    } else { // do a lift off
                                        if (Definitions.logCreates) Definitions.Instance.logIt(callsign + " runway point set " + runwayPoint.heading + " " + tdHed + " " + hedDiff); // runway orientation, forward heading, deviation between both

                                        // start position for lift off
                                        bool setRwp = true;
                                        // The runway start is refused if any live aircraft that is
                                        // landing, has touchdown set or is taxiing in lies within
                                        // 6000 ft of the endpoint and within 10 degrees of the
                                        // runway axis in either direction (below 10 or above 170).
                                        foreach (AiAircraft aiac2 in MainDialog.Instance.aiHandler.liveAI) {
                                            if (aiac2.trafficState == TRAFFICSTATE.LANDING || aiac2.trafficState == TRAFFICSTATE.TOUCHDOWN_SET ||
                                                aiac2.trafficState == TRAFFICSTATE.TAXI_IN) {
                                                double distToAc = GeoCalc.distanceFeet(runwayPoint.MyLocation, aiac2.currentLoc);
                                                if (distToAc < 6000d) {
                                                    double distToAcBrg = GeoCalc.degreeBearing(runwayPoint.MyLocation, aiac2.currentLoc);
                                                    double brgToAcDiff = Math.Abs(GeoCalc.GetAngleBetween(runwayPoint.heading, distToAcBrg));
                                                    if (brgToAcDiff < 10d || brgToAcDiff > 170d) {
                                                        startLoc.Latitude = newAiPosition.Latitude;
                                                        startLoc.Longitude = newAiPosition.Longitude;
                                                        startLoc.Heading = tdHed;
                                                        startLoc.Altitude = newAiPosition.Altitude;
                                                        startLoc.AirSpeed = newAiPosition.AirSpeed;
                                                        startLoc.OnGround = 0;
                                                        setRwp = false;
                                                        // lift off below start position
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        // Start 150 ft down the runway from the endpoint, on the
                                        // ground, facing the runway heading. The reported position
                                        // is then moved to a point 5 nm ahead at 5000 ft and 200
                                        // kt, so the first leg is a climb-out along the
                                        // centreline.
                                        if (setRwp) {
                                            // start position for lift off
                                            startLoc.Latitude = runwayPoint.latitude;
                                            startLoc.Longitude = runwayPoint.longitude;
                                            startLoc.Heading = runwayPoint.heading;
                                            startLoc = GeoCalc.FindPointAtDistanceFrom(startLoc, runwayPoint.heading, 150.0 / Definitions.NmInFeet);
                                            startLoc.Altitude = 5000;
                                            startLoc.OnGround = 1;
                                            // first position at start of runway
                                            GeoLocation takeOffPoint = GeoCalc.FindPointAtDistanceFrom(startLoc, startLoc.Heading, 5);
                                            newAiPosition.Latitude = takeOffPoint.Latitude;
                                            newAiPosition.Longitude = takeOffPoint.Longitude;
                                            newAiPosition.AirSpeed = 200;
                                            newAiPosition.Altitude = 5000;
                                            newAiPosition.OnGround = 0;
                                        }
                                    }
                                }
                            }
                        }
                        // The landing checks only run once a current simulator position exists.
                        if (currentLoc != null) {
                            // An enroute aircraft below 5000 ft AGL that descends faster than 500
                            // per minute, by computed or by reported speed, switches to LANDING.
                            if (trafficState == TRAFFICSTATE.ENROUTE && currentLoc.AltAGL < 5000 && (verticalSpeed < -500 || newAiPosition.VerticalSpeed < -500)) {
                                trafficState = TRAFFICSTATE.LANDING;
                                if (Definitions.logCreates) Definitions.Instance.logIt(callsign + " LANDING");
                            }
                            if (trafficState == TRAFFICSTATE.LANDING) {
                                if (Definitions.logDataStream) Console.Write(callsign + "-a: ");
                                Database.RunwayInformation rwp = Definitions.Instance.rwDB.GetClosestRunwayEndpointDirectional(currentLoc, 10);
                                if (rwp != null) {
                                    double hDist = GeoCalc.distanceFeet(newAiPosition, rwp.MyLocation);
                                    // Assumes a descent of 1200 ft per minute. Example: at 3000 ft
                                    // AGL and 150 kt, x is 2.5 minutes, and distXmin is 6.25 nm
                                    // converted to feet. Endpoints closer than that cannot be
                                    // lined up for and are ignored.
                                    double x = currentLoc.AltAGL / (double)1200; // x is time in minutes that we are aligning with the runway - that is if you join the traffic pattern without final approach
                                    double distXmin = (currentLoc.AirSpeed / (double)60) * x * Definitions.NmInFeet; // this is distance covered in x minutes
                                    if (hDist > distXmin) {
                                        if (minRwpDist < 0) {
                                            // first loop
                                            minRwpDist = hDist;
                                            runwayPoint = rwp;
                                        } else {
                                            // same runway changed reference?
                                            if (rwp.latitude != runwayPoint.latitude || rwp.longitude != runwayPoint.longitude) {
                                                double hedToRwpNew = GeoCalc.degreeBearing(newAiPosition, rwp.MyLocation);
                                                double hedCurDiff = Math.Abs(GeoCalc.GetAngleBetween(currentLoc.Heading, hedToRwpNew));
                                                hedToRwpNew = GeoCalc.degreeBearing(newAiPosition, runwayPoint.MyLocation);
                                                double hedNewDiff = Math.Abs(GeoCalc.GetAngleBetween(currentLoc.Heading, hedToRwpNew));
                                                if (hedCurDiff < hedNewDiff) {
                                                    minRwpDist = hDist; // closest at the moment
                                                    runwayPoint = rwp;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (Definitions.logCreates && trafficState == TRAFFICSTATE.LANDING && currentLoc != null) Definitions.Instance.logIt("|" + callsign + "|curalt|" + Math.Round(currentLoc.Altitude) + "|wpalt|" + Math.Round(newAiPosition.Altitude) + "|altagl|" + Math.Round(currentLoc.AltAGL));

                // Adjust simVarToGroundSpeed
                double myGsInKnots = newAiPosition.AirSpeed;
                if (currentLoc != null && currentLoc.GroundSpeed != 0 && currentLoc.AirSpeed != 0) {
                    myGsInKnots = currentLoc.AirSpeed / currentLoc.GroundSpeed * newAiPosition.GroundSpeed;
                }

                nextWaypoint = new SIMCONNECT_DATA_WAYPOINT();
                nextWaypoint.Flags = (uint)(SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED | SIMCONNECT_WAYPOINT_FLAGS.COMPUTE_VERTICAL_SPEED);
                nextWaypoint.Latitude = newAiPosition.Latitude;
                nextWaypoint.Longitude = newAiPosition.Longitude;
                nextWaypoint.Altitude = Math.Round(newAiPosition.Altitude, 0);
                // Below 10 kt the previous waypoint speed is kept, so the aircraft is not asked to
                // crawl or stop.
                nextWaypoint.ktsSpeed = myGsInKnots > 10 ? myGsInKnots : lastWaypoint.ktsSpeed;
                // Set true whenever a new waypoint is built here; AddTouchDown sets it back to
                // false.
                newData = true;
                lastUpdate = DateTime.Now;
                nextWaypointSet = DateTime.Now;

                AppendCurrentRoute();
                return true;
            }
            return false;   // no new position
        }

        /// <summary>
        /// Adds the current location to the trail and keeps it near GeRouteTimelength minutes of
        /// samples at one per refresh. Example: 10 minutes with a 5 s clock caps it at 120 entries.
        /// Only one entry is dropped per call.
        /// </summary>
        public void AppendCurrentRoute() {
            if (currentLoc != null) currentRoute.Add(currentLoc.clone());
            if (currentRoute.Count > (Definitions.Instance.GeRouteTimelength * 60 / Definitions.Instance.MainRefreshClock))
                currentRoute.RemoveAt(0);
        }

        /// <summary>
        /// Replaces the pending waypoint with a point on the runway. Repeated calls are ignored
        /// once touchdown is prepared or set.
        /// </summary>
        public void AddTouchDown(Database.RunwayInformation wpinf, double rndTdFactor) {
            if (trafficState == TRAFFICSTATE.TOUCHDOWN_SET || trafficState == TRAFFICSTATE.TOUCHDOWN_PREPARED)
                return;
            trafficState = TRAFFICSTATE.TOUCHDOWN_PREPARED;
            lastWaypoint = nextWaypoint;
            this.landOnIcao = wpinf.icao;
            this.runwayPoint = wpinf;

            // Touchdown point along the runway heading at a fraction of the runway length,
            // converted to nm through NmInFeet. Example: an 8000 ft runway and factor 0.1 put it
            // 800 ft past the endpoint.
            GeoLocation pointOnRwp = GeoCalc.FindPointAtDistanceFrom(wpinf.MyLocation, wpinf.heading, (wpinf.length * rndTdFactor / Definitions.NmInFeet));
            nextWaypoint = new SIMCONNECT_DATA_WAYPOINT();
            // ON_GROUND with ALTITUDE_IS_AGL and altitude 0 puts the waypoint on the runway
            // surface; it is approached at a requested 165 kt.
            nextWaypoint.Flags = (uint)(SIMCONNECT_WAYPOINT_FLAGS.ON_GROUND | SIMCONNECT_WAYPOINT_FLAGS.ALTITUDE_IS_AGL | SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED | SIMCONNECT_WAYPOINT_FLAGS.COMPUTE_VERTICAL_SPEED);
            nextWaypoint.Latitude = pointOnRwp.Latitude;
            nextWaypoint.Longitude = pointOnRwp.Longitude;
            nextWaypoint.Altitude = 0;
            nextWaypoint.ktsSpeed = 165;
            newData = false;
            obsoleteCount = 0;
        }

        /// <summary>
        /// Updates this aircraft's grid row at most once per random 500–999 ms interval, and not at
        /// all while the dialog is suspended. The interval spreads refreshes of many aircraft over
        /// time.
        /// </summary>
        public void addToView(AmxDataGridView dgview, GeoLocation refPos, GeoLocation aiPos) {
            if (MainDialog.Instance.suspended) return;
            TimeSpan span = new TimeSpan(DateTime.Now.Ticks - lastViewUpdate.Ticks);
            if (span.TotalMilliseconds < updateMS) return;
            lastViewUpdate = DateTime.Now;
            updateMS = rnd.Next(500, 1000);

            double b = GeoCalc.degreeBearing(refPos, aiPos);
            // Without a simulator position yet, the reference position is used as currentLoc.
            if (currentLoc == null) currentLoc = refPos.clone();

            bearing = Convert.ToInt32(b);
            heading = Convert.ToInt32(aiPos.Heading);
            // A heading of exactly 360 is shown as 0.
            if (heading >= 360) heading -= 360;
            altitude = aiPos.Altitude;
            distance = GeoCalc.distanceFeet(refPos, aiPos);
            latitude = aiPos.Latitude;
            longitude = aiPos.Longitude;

            DataGridViewRow r = null;
            // Rows are matched by objectId in column 0; this is a linear search over all rows on
            // each update.
            foreach (DataGridViewRow existingRow in dgview.Rows) {
                if (existingRow.Cells[0].Value.Equals(this.objectId)) {
                    r = existingRow;
                    break;
                }
            }
            if (r == null) {
                r = new DataGridViewRow();
                r.CreateCells(dgview);
                r.Cells[0].Value = objectId;
                r.Cells[1].Value = callsign;
                r.Cells[1].ToolTipText = trafficState + "";
                r.Cells[2].Value = DisplayedType();
                r.Cells[3].Value = airline != null ? airline.Name : "";
                setAirportInfo(r.Cells[4], fromICAO);
                setAirportInfo(r.Cells[5], toICAO);
                r.Cells[6].Value = new BearingHeading(b, heading);
                r.Cells[7].Value = new Distance(distance);
                r.Cells[8].Value = new Altitude(aiPos.Altitude);
                // Aircraft using a default model are shown in dark blue.
                if (isDefaultModel) {
                    foreach (DataGridViewCell cell in r.Cells) cell.Style.ForeColor = System.Drawing.Color.DarkBlue;
                }
                dgview.Rows.Add(r);
            } else {
                r.Cells[1].Value = callsign;
                r.Cells[1].ToolTipText = trafficState + "";
                r.Cells[2].Value = DisplayedType();
                r.Cells[3].Value = airline != null ? airline.Name : "";
                setAirportInfo(r.Cells[4], fromICAO);
                setAirportInfo(r.Cells[5], toICAO);
                r.Cells[6].Value = new BearingHeading(b, heading);
                r.Cells[7].Value = new Distance(distance);
                r.Cells[8].Value = new Altitude(aiPos.Altitude);
                if (isDefaultModel) {
                    foreach (DataGridViewCell cell in r.Cells) cell.Style.ForeColor = System.Drawing.Color.DarkBlue;
                }
            }
        }

        /// <summary>
        /// Shows "???" for an unknown airport. If the text has a space after its first character,
        /// only the part after the first space is shown and the full text goes into the tooltip.
        /// Example: "ABCD Some Field" shows "Some Field".
        /// </summary>
        private void setAirportInfo(DataGridViewCell cell, string icaoNameStr) {
            if (icaoNameStr == null) {
                cell.Value = "???";
            } else {
                int i = icaoNameStr.IndexOf(' ');
                if (i > 0) {
                    cell.Value = icaoNameStr.Substring(i + 1);
                    cell.ToolTipText = icaoNameStr;
                } else {
                    cell.Value = icaoNameStr;
                }
            }
        }

        /// <summary>
        /// Builds a new GeoLocation on each read and carries the waypoint speed as AirSpeed.
        /// </summary>
        public GeoLocation LastWaypoint {
            get {
                GeoLocation newLoc = new GeoLocation(lastWaypoint.Latitude, lastWaypoint.Longitude, lastWaypoint.Altitude);
                newLoc.AirSpeed = lastWaypoint.ktsSpeed;
                return newLoc;
            }
        }

        public GeoLocation NextWaypoint {
            get {
                return new GeoLocation(nextWaypoint.Latitude, nextWaypoint.Longitude, nextWaypoint.Altitude, 0, 0, 0, nextWaypoint.ktsSpeed);
            }
        }

        public bool RouteByRouteFinder { get; internal set; }

        /// <summary>
        /// Removes only the first row with this objectId, then returns at once, so the loop never
        /// continues over a changed row collection.
        /// </summary>
        public void removeFromView(AmxDataGridView dgview) {
            foreach (DataGridViewRow r in dgview.Rows) {
                if (r.Cells[0].Value.Equals(this.objectId)) {
                    dgview.Rows.Remove(r);
                    return;
                }
            }
        }

        /// <summary>
        /// Adds a leading zero to values below 10, so 7 becomes "07" and 12 stays "12".
        /// </summary>
        private string make2Digits(int val) {
            string retStr = val + "";
            if (val < 10) {
                retStr = "0" + retStr;
            }
            return retStr;
        }

        /// <summary>
        /// Maps this aircraft onto its own request id, offset from a base value. Example: offset 3
        /// gives the enum value three above baseDataRequest.
        /// </summary>
        public MainDialog.DATA_REQUESTS boundDataRequest() {
            if (this.dataRequestOffset == -1) return MainDialog.DATA_REQUESTS.NO_REQUEST;
            return (MainDialog.DATA_REQUESTS)((int)this.baseDataRequest + this.dataRequestOffset);
        }

        /// <summary>
        /// Identity is icao24 alone, so List and dictionary lookups treat two instances with the
        /// same icao24 as one aircraft. GetHashCode follows the same rule.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj is AiAircraft)
                return this.icao24.Equals(((AiAircraft)obj).icao24);
            return false;
        }

        public override int GetHashCode() {
            return icao24.GetHashCode();
        }

        /// <summary>
        /// Spawns a non-ATC aircraft using the default chaser model under this callsign. It sits at
        /// the user's position and heading, raised by altAdjust, airborne and at 0 initial
        /// airspeed. The local startLocation shadows the field of the same name, which stays
        /// unchanged.
        /// </summary>
        public void CreateChaser(SimConnect simconnect, GeoLocation userPosition,
            MainDialog.DATA_REQUESTS createRequest, double altAdjust) {

            SIMCONNECT_DATA_INITPOSITION startLocation;
            startLocation.Altitude = userPosition.Altitude + altAdjust;
            startLocation.Latitude = userPosition.Latitude;
            startLocation.Longitude = userPosition.Longitude;
            startLocation.Pitch = 0;
            startLocation.Bank = 0;
            startLocation.Heading = userPosition.Heading;
            startLocation.OnGround = 0;  // 1=force to be on the ground
            startLocation.Airspeed = 0u; // INITPOSITION Airspeed (knots)

            simconnect.AICreateNonATCAircraft(Definitions.defaultChaserModel, this.callsign, startLocation, createRequest);
            // The request id is kept in chaserCreateRequest for later use.
            this.chaserCreateRequest = createRequest;
        }
    }
}
