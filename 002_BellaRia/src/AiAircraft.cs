/*
 * Holds the state of one live-traffic aircraft that is mirrored into the simulator through
 * SimConnect. This state covers its identity, its airports and airline, its traffic phase, the
 * last and next waypoints, the runway choice, taxi and conflict lists, and chaser data.
 * RefreshData and AddWaypoint take in each new OnlineAircraft report. AddWaypoint shifts
 * nextWaypoint into lastWaypoint, infers or advances trafficState, tracks a runwayPoint, builds a
 * new nextWaypoint, sets newData and appends currentLoc to the rolling currentRoute trail.
 * AddTouchDown replaces the next waypoint with an on-ground touchdown point. addToView and
 * removeFromView keep one grid row per objectId, and equality is keyed on icao24.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BellaRia.Database;
using System.Drawing;
using LockheedMartin.Prepar3D.SimConnect;
namespace BellaRia
{
    public class AiAircraft
    {
        /// <summary>
        /// Used only to pick the random 500–999 ms refresh interval of the grid row in addToView.
        /// </summary>
        private Random rnd = new Random();
        public uint objectId;
        public uint chaserObjectId = Definitions.createId;
        public string callsign;
        public string icao24;
        public string title;
        public string atcAirline;
        public AirlineCode airline;
        public string flightnumber;
        public int createCounter;
        public int refreshCounter;
        /// <summary>
        /// -1 means no data request is bound; boundDataRequest then returns NO_REQUEST instead of
        /// adding this offset to baseDataRequest.
        /// </summary>
        public int dataRequestOffset = -1;
        public bool isSimpleObject;
        public bool isCargoPlane;
        public bool isHelicopter;
        public bool gearDown;
        public bool isMilitary;
        public bool replaceObject;
        /// <summary>
        /// AddWaypoint moves this from NONE to TAXI_LIVE, ENROUTE, TAKEOFF or LANDING. AddTouchDown
        /// sets TOUCHDOWN_PREPARED. In TAXI_IN, PARKED, HOLD_FOR_AI and HOLD_FOR_USER, AddWaypoint
        /// ignores new reports.
        /// </summary>
        public TRAFFICSTATE trafficState;
        public Boolean lightsOn;    // ensure light is on.
        public bool requestCreate;
        public string displayedType;
        public int flightMode;
        public DateTime lastUpdate;
        public GeoLocation startLoc;
        public GeoLocation currentLoc;
        public GeoLocation realWorldLoc;
        public LockheedMartin.Prepar3D.SimConnect.SIMCONNECT_DATA_INITPOSITION startLocation;
        /// <summary>
        /// AddWaypoint copies nextWaypoint into lastWaypoint before building the new next one. A
        /// lastWaypoint latitude of 0 is read as "no previous waypoint yet".
        /// </summary>
        public SIMCONNECT_DATA_WAYPOINT lastWaypoint;
        public SIMCONNECT_DATA_WAYPOINT nextWaypoint;
        public DateTime nextWaypointSet;
        public bool createModel;
        /// <summary>
        /// Set to true by every accepted AddWaypoint and cleared by AddTouchDown.
        /// </summary>
        public bool newData;        // a new route is just available in our timeframe
        public bool highFrequency;  // first 30 sec or so, we update objects at higher rates
        public int bearing;
        /// <summary>
        /// -1 marks a heading that has not been set yet; the constructor sets it and AddWaypoint
        /// checks for it. addToView overwrites it with the rounded displayed heading.
        /// </summary>
        public int heading;
        public double distance;
        public double latitude;
        public double longitude;
        public double altitude;
        public bool liveryRequested;
        public double staticCgToGround;
        public double staticPitch;
        public double verticalSpeed;
        public int runwayLength;
        public int range;
        public int landingCounter;
        /// <summary>
        /// Reset to 0 on every AddWaypoint call, even a rejected one, and by AddTouchDown.
        /// </summary>
        public int obsoleteCount;
        public MainDialog.DATA_REQUESTS baseDataRequest;
        public MainDialog.DEFINITIONS boundDefinition;
        public string fromICAO;
        public string toICAO;
        public AiFlightPlan aifp;
        public DateTime CreateTimestamp;
        public int createErrorCounter;
        public bool isDefaultModel;
        public DateTime parkTimestamp;
        public SlewDataset slewSet;
        public MainDialog.acHeadingStruct headingStruct;
        public string landOnIcao;         // used near the end of the route
        public RunwayInformation runwayPoint;
        public List<GeoLocation> taxiRoute = new List<GeoLocation>();
        public List<GeoLocation> currentRoute = new List<GeoLocation>();
        public List<TaxiRouteConflict> routesTaken = new List<TaxiRouteConflict>();
        public List<TaxiRouteConflict> conflicts = new List<TaxiRouteConflict>();
        public Node departureGate;  // this gate has been assigned to us if route is local
        public Node arrivalGate;    // this gate has been assigned to us if route is local
        public double waypointHeading;
        public double pushbackOffsetX;
        public double pushbackOffsetY;
        public double pushbackOffsetZ;
        public int waypointIndex;
        public uint holdForPartnerId;
        public TaxiRouteConflict holdForConflict;
        public TRAFFICSTATE previousTrafficState;
        public DateTime AppendRouteCounter;
        public bool overrideAirports;
        /// <summary>
        /// Best runway candidate so far. The landing branch of AddWaypoint treats a negative value
        /// as "no candidate yet". The taxi branch instead checks runwayPoint for null.
        /// </summary>
        private double minRwpDist = -1;
        /// <summary>
        /// Heading difference of the current taxi runway candidate. The first candidate sets it to
        /// 180, so any better-aligned endpoint found later replaces it.
        /// </summary>
        private double minHedDiff = -1;
        public bool prepareFreeze;
        public bool isFrozen;
        public DateTime freezeTimestamp;
        public GeoLocation helipadLoc;
        public double hoverDistance;    // default standard distance from chaser
        public DateTime chaserTimer;
        public GeoLocation chaserPosition;
        public MainDialog.DATA_REQUESTS chaserCreateRequest;
        public MainDialog.DATA_REQUESTS chaserLoopRequest;
        public int currentWaypointIndex;
        public DateTime lastWaypointChange;
        // this is for velocity position change when the plane doesn't move as fast as we want
        public double horizontalVelocity;
        public double verticalVelocity;
        public double turnVelocity;
        public double pitchVelocity;
        public double bankVelocity;
        // throttle the display label a bit...
        public DateTime lastViewUpdate;
        /// <summary>
        /// Starts at 0, so the first addToView call always updates the row. After each update it is
        /// redrawn between 500 and 999 ms.
        /// </summary>
        private double updateMS;

        /// <summary>
        /// Starts with no traffic state, with heading -1 as the unset marker and no create or
        /// refresh counts. Both timestamps are set to now.
        /// </summary>
        public AiAircraft(string callsign, string icao24, int flightMode, string planeModel, GeoLocation startLoc)
        {
            this.callsign = callsign;
            this.icao24 = icao24;
            this.flightMode = flightMode;
            this.title = planeModel;
            
            displayedType = null;
            
            this.startLoc = startLoc.clone();
            this.realWorldLoc = startLoc.clone();
            
            requestCreate = false;
            highFrequency = false;
            trafficState = TRAFFICSTATE.NONE;
            liveryRequested = false;
            refreshCounter = 0;
            createCounter = 0;
            heading = -1;
            slewSet = new SlewDataset();
            CreateTimestamp = DateTime.Now;
            AppendRouteCounter = DateTime.Now;
        }

        /// <summary>
        /// Falls back to title when displayedType is null, empty or only whitespace.
        /// </summary>
        public String DisplayedType()
        {
            if (displayedType == null || displayedType.Trim().Length==0)
            {
                return title;
            }

            // use specific model's displayed Type substitute 
            return displayedType;
        }

        /// <summary>
        /// aircraft is already there.
        /// Caller ensures that the flight number can be found in the online aircraft dictionary
        /// </summary>
        /// <param name="ola"></param>
        ///
        public bool RefreshData(OnlineAircraft ola)
        {
            // Becomes true if the from airport, the to airport or the callsign changed, so the
            // caller can tell that the route needs rebuilding.
            bool routeAmended = false;

            // FROM and TO  airports
            if (!overrideAirports)
            {
                if (ola.from != null)
                {
                    // The stored value is whatever GetAirportForIcao returned, which can carry
                    // text after the code, as setAirportInfo shows. A prefix match against the
                    // reported code therefore counts as unchanged.
                    if (fromICAO == null || (fromICAO != null && !fromICAO.StartsWith(ola.from)))
                    {
                        fromICAO = Definitions.Instance.GetAirportForIcao(ola.from);
                        routeAmended = true;
                    }
                }
                if (ola.to != null)
                {
                    if (toICAO == null || (toICAO != null && !toICAO.StartsWith(ola.to)))
                    {
                        toICAO = Definitions.Instance.GetAirportForIcao(ola.to);
                        routeAmended = true;
                    }
                }
            }

            // AIRLINE
            if (callsign == null || !callsign.Equals(ola.callsign))
            {
                callsign = ola.callsign;
                airline = Definitions.Instance.GetAirlineForFlight(callsign);
                routeAmended = true;
            }

            return routeAmended;
        }

        /// <summary>
        /// Aircraft is already here.
        /// Caller ensures that flight number can be found in dictionary
        /// </summary>
        /// <param name="ola"></param>
        public bool AddWaypoint(OnlineAircraft ola)
        {
            // Cleared before any early return, so even a rejected or unchanged report counts as a
            // sign of life.
            obsoleteCount = 0;

            // global control
            if (trafficState == TRAFFICSTATE.TAXI_IN
                || trafficState == TRAFFICSTATE.PARKED
                || trafficState == TRAFFICSTATE.HOLD_FOR_AI
                || trafficState == TRAFFICSTATE.HOLD_FOR_USER
                )
            {
                return false;
            }

            // FROM and TO  airports
            if (ola.from != null)
            {
                if (fromICAO == null || (fromICAO != null && !fromICAO.StartsWith(ola.from)))
                {
                    fromICAO = Definitions.Instance.GetAirportForIcao(ola.from);
                }
            }
            if (ola.to != null)
            {
                if (toICAO == null || (toICAO != null && !toICAO.StartsWith(ola.to)))
                {
                    toICAO = Definitions.Instance.GetAirportForIcao(ola.to);
                }
            }

            // AIRLINE
            if (callsign == null || !callsign.Equals(ola.callsign))
            {
                callsign = ola.callsign;
                airline = Definitions.Instance.GetAirlineForFlight(callsign);
            }

            GeoLocation pos = ola.position;
            // Reduces the assumed speed by 2% per 1000 ft of altitude. For example, 35000 ft gives
            // 1 + 0.02 × 35 = 1.7.
            double altSlowDownFactor = 1.0 + (0.02 * (pos.Altitude / 1000));
            // The report is treated as too close when it lies nearer than 40% of the distance the
            // reduced airspeed covers in one MainRefreshClock period. The airspeed in knots is
            // divided by 3600 to get nautical miles per second and multiplied by NmInFeet to get
            // feet.
            double dist2move = pos.AirSpeed / altSlowDownFactor / 60 / 60 * Convert.ToDouble(Definitions.Instance.MainRefreshClock) * Definitions.NmInFeet * 0.4;

            if (currentLoc != null)
            {
                double cdist = GeoCalc.distanceFeet(currentLoc, pos);
                double chead = GeoCalc.degreeBearing(currentLoc, pos);
                // Only applies above 200 ft AGL. On the ground or close to it, even small moves
                // are accepted so that taxi and landing stay smooth.
                if (cdist < dist2move && currentLoc.AltAGL > 200)
                {
                    // the aircraft has not moved far enough since its last position, keep it as it is
                    return false;
                }
            }

            // A report at exactly the same coordinates as the pending waypoint adds nothing and is
            // dropped.
            if (nextWaypoint.Latitude == pos.Latitude && nextWaypoint.Longitude == pos.Longitude)
            {
                return false;
            }



            if (Definitions.logCreates)
            {
                Definitions.Instance.logIt(callsign + " add wp " + nextWaypoint.Latitude + " - " + pos.Latitude);
            }

            // Bearing from the previous target to the new position. The TAXI_LIVE branch uses it
            // as the heading for its runway endpoint lookup.
            waypointHeading = GeoCalc.degreeBearing(new GeoLocation(nextWaypoint.Latitude, nextWaypoint.Longitude), pos);
            // Copies each field so lastWaypoint keeps the old target after nextWaypoint is rebuilt
            // at the end.
            lastWaypoint.Altitude = nextWaypoint.Altitude;
            lastWaypoint.Flags = nextWaypoint.Flags;
            lastWaypoint.ktsSpeed = nextWaypoint.ktsSpeed;
            lastWaypoint.Latitude = nextWaypoint.Latitude;
            lastWaypoint.Longitude = nextWaypoint.Longitude;
            lastWaypoint.percentThrottle = nextWaypoint.percentThrottle;

            // On the first accepted report lastWaypoint is still all zero, so state inference is
            // skipped and only the new nextWaypoint is set.
            if (lastWaypoint.Latitude != 0)
            {
                // Vertical speed per minute since the last accepted report. For example, a 500 ft
                // climb over 30 s gives 500 / 30 × 60 = 1000.
                TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - this.lastUpdate.Ticks);
                double sec_diff = ts.TotalSeconds;
                if (sec_diff > 0)
                {
                    this.verticalSpeed = (pos.Altitude - lastWaypoint.Altitude) / sec_diff * 60.0;
                }

                // The segment start is moved to the previous target, with its heading pointed at
                // the new report.
                startLoc = LastWaypoint.clone();
                startLoc.Heading = GeoCalc.degreeBearing(startLoc, pos);

                if (heading == -1)
                {
                    // first run, kick off the bearing initialization
                    heading = Convert.ToInt32(GeoCalc.degreeBearing(startLoc, pos));
                    altitude = startLoc.Altitude;
                }

                // Classifies a newly seen aircraft. For example, |vs| under 300, ground speed
                // under 40, within 20 nm of the user and altitude exactly 0 gives TAXI_LIVE, and
                // any other level report gives ENROUTE. A vs of +1500 gives TAKEOFF and -1500
                // gives LANDING.
                if (trafficState == TRAFFICSTATE.NONE)
                {
                    // just identified, ground or enroute
                    // don't fool grounded because of missing vertical speed
                    if (Math.Abs(pos.VerticalSpeed) < 300.0)
                    {
                        // Distance from the user converted from feet to nautical miles for the 20
                        // nm taxi check.
                        double diff_in_dist = GeoCalc.distanceFeet(startLoc, MainDialog.Instance.userPosition) / Definitions.NmInFeet;

                        if (pos.GroundSpeed < 40 && diff_in_dist < 20 && pos.Altitude == 0.0)
                        {
                            trafficState = TRAFFICSTATE.TAXI_LIVE;
                        }
                        else
                        {
                            trafficState = TRAFFICSTATE.ENROUTE;
                        }
                    }
                    else if (pos.VerticalSpeed > 0)
                    {
                        trafficState = TRAFFICSTATE.TAKEOFF;
                    }
                    else
                    {
                        trafficState = TRAFFICSTATE.LANDING;
                    }

                    if (Definitions.logCreates)
                    {
                        Definitions.Instance.logIt(callsign + ": " + pos.Altitude + ", " + pos.VerticalSpeed + " -> " + trafficState);
                    }

                }
                else
                {
                    startLoc.Heading = GeoCalc.degreeBearing(startLoc, pos);

                    if (trafficState == TRAFFICSTATE.TAXI_LIVE)
                    {
                        // Refreshed on every taxi update while the aircraft is still on the
                        // ground.
                        CreateTimestamp = DateTime.Now;

                        GeoLocation loc = new GeoLocation(pos.Latitude, pos.Longitude);
                        loc.Heading = waypointHeading;

                        // Looks up the nearest runway endpoint within the 2.0 limit, using the
                        // taxi direction as the heading.
                        RunwayInformation runway = Definitions.Instance.rwDB.GetClosestRunwayEndpoint(loc, 2.0);
                        if (runway != null)
                        {
                            double dist = GeoCalc.distanceFeet(pos, runway.MyLocation);
                            if (this.runwayPoint == null)
                            {
                                this.minRwpDist = dist;
                                this.minHedDiff = 180;
                                this.runwayPoint = runway;
                            }
                            else
                            {
                                // select runway with closest orientation
                                // this prevents, approaching cross-traffic runways to be chosen first
                                double hed = GeoCalc.degreeBearing(LastWaypoint, pos);
                                // Alignment beats proximity. For example, if the best candidate is
                                // 12° off and a new one is 3° off, the new one wins at any
                                // distance. On an exact tie, the nearer endpoint wins.
                                double hedDiff = Math.Abs(GeoCalc.GetAngleBetween360(runway.heading, hed));
                                if ((hedDiff == this.minHedDiff && dist < this.minRwpDist) || hedDiff < this.minHedDiff)
                                {
                                    this.minRwpDist = dist;
                                    this.minHedDiff = hedDiff;
                                    this.runwayPoint = runway;
                                }
                            }
                        }

                        // write a quick check for taking off and then mutate the departure position
                        if (pos.Altitude > 500 && pos.GroundSpeed > 40)
                        {
                            if (Definitions.logCreates)
                            {
                                Definitions.Instance.logIt(callsign + " take off " + pos.Altitude + " " + pos.GroundSpeed);
                            }

                            trafficState = TRAFFICSTATE.TAKEOFF;
                            lightsOn = true; // ensure light is on.

                            if (Definitions.Instance.LiveTakeOff && this.runwayPoint != null)
                            {
                                // if the heading is different than runway head, make a taxi out to runway center
                                double hed = GeoCalc.degreeBearing(NextWaypoint, pos);
                                double hedDiff = Math.Abs(GeoCalc.GetAngleBetween(this.runwayPoint.heading, hed));

                                // If the climb-out track is more than 45° off the chosen runway,
                                // the live position is used as the start point instead of the
                                // runway.
                                if (this.runwayPoint == null || hedDiff > 45)
                                {
                                    if (Definitions.logCreates)
                                    {
                                        if (this.runwayPoint == null)
                                        {
                                            Definitions.Instance.logIt(callsign + " no runway point");
                                        }
                                        else
                                        {
                                            Definitions.Instance.logIt(callsign + " missed runway point " + this.runwayPoint.heading + " " + hed + " " + hedDiff);
                                        }
                                    }
                                    startLoc.Latitude = pos.Latitude;
                                    startLoc.Longitude = pos.Longitude;
                                    startLoc.Heading = hed;
                                    startLoc.Altitude = pos.Altitude;
                                    startLoc.AirSpeed = pos.AirSpeed;
                                    startLoc.OnGround = 0;
                                }
                                else
                                {
                                    if (Definitions.logCreates)
                                    {
                                        Definitions.Instance.logIt(callsign + " runway point set " + this.runwayPoint.heading + " " + hed + " " + hedDiff);
                                    }
                                    bool isSafeHere = true;

                                    // check that no one is actually landing or in process to taxi conditions at this very point
                                    foreach (AiAircraft act in MainDialog.Instance.aiHandler.liveAI)
                                    {
                                        // the behavior is only abused for landing and taxiing aircraft
                                        if (act.trafficState == TRAFFICSTATE.LANDING ||
                                            act.trafficState == TRAFFICSTATE.TOUCHDOWN_SET ||
                                            act.trafficState == TRAFFICSTATE.TAXI_IN)
                                        {
                                            // Another aircraft blocks the runway start when it is
                                            // within 6000 ft of the endpoint and nearly on the
                                            // runway axis, ahead or behind. For example, runway
                                            // heading 270 and bearing 95 give a difference of 175,
                                            // which counts as blocked.
                                            if (GeoCalc.distanceFeet(this.runwayPoint.MyLocation, act.currentLoc) < 6000)
                                            {
                                                double chead2act = GeoCalc.degreeBearing(this.runwayPoint.MyLocation, act.currentLoc);
                                                double hedDiff2Act = Math.Abs(GeoCalc.GetAngleBetween(this.runwayPoint.heading, chead2act));
                                                if (hedDiff2Act < 10 || hedDiff2Act > 170)
                                                {
                                                    startLoc.Latitude = pos.Latitude;
                                                    startLoc.Longitude = pos.Longitude;
                                                    startLoc.Heading = hed;
                                                    startLoc.Altitude = pos.Altitude;
                                                    startLoc.AirSpeed = pos.AirSpeed;
                                                    startLoc.OnGround = 0;

                                                    isSafeHere = false;
                                                    break;

                                                }
                                            }
                                        }
                                    }

                                    // With the runway clear, the start point is placed 150 ft
                                    // along the runway from the endpoint. The new target becomes a
                                    // point 5.0 ahead on the runway heading, at 200 kts and 5000
                                    // ft, off the ground.
                                    if (isSafeHere)
                                    {
                                        startLoc.Latitude = runwayPoint.latitude;
                                        startLoc.Longitude = runwayPoint.longitude;
                                        startLoc.Heading = runwayPoint.heading;

                                        // 150 ft is converted to nautical miles, the unit
                                        // FindPointAtDistanceFrom takes here.
                                        startLoc = GeoCalc.FindPointAtDistanceFrom(startLoc, runwayPoint.heading, 150 / Definitions.NmInFeet);
                                        startLoc.Altitude = 5000.0;
                                        startLoc.OnGround = 1;
                                        GeoLocation loc1 = GeoCalc.FindPointAtDistanceFrom(startLoc, startLoc.Heading, 5.0);

                                        // pos refers to ola.position, so these writes also change
                                        // the caller's report object.
                                        pos.Latitude = loc1.Latitude;
                                        pos.Longitude = loc1.Longitude;
                                        pos.AirSpeed = 200;
                                        pos.Altitude = 5000.0;
                                        pos.OnGround = 0;

                                    }
                                }
                            }
                        }
                    }

                    if (currentLoc != null)
                    {
                        // An en-route aircraft below 5000 ft AGL becomes LANDING once either the
                        // derived or the reported vertical speed is below -500 per minute.
                        if (trafficState == TRAFFICSTATE.ENROUTE && currentLoc.AltAGL < 5000)
                        {
                            if (verticalSpeed < -500.0 || pos.VerticalSpeed < -500.0)
                            {
                                trafficState = TRAFFICSTATE.LANDING;
                                if (Definitions.logCreates)
                                {
                                    Definitions.Instance.logIt(callsign + " LANDING");
                                }
                            }
                        }
                        if (trafficState == TRAFFICSTATE.LANDING)
                        {
                            if (Definitions.logDataStream)
                            {
                                Console.Write(callsign + "-a: ");
                            }

                            // Nearest runway endpoint in the direction of travel within 10.0 of
                            // the current simulator location.
                            RunwayInformation runway = Definitions.Instance.rwDB.GetClosestRunwayEndpointDirectional(currentLoc, 10.0);
                            if (runway != null)
                            {
                                double dist2runway = GeoCalc.distanceFeet(pos, runway.MyLocation);
                                // minDist is the number of minutes needed to lose the current AGL
                                // height at 1200 per minute. minDist2 is the ground, in feet,
                                // covered in that time. For example, 3000 ft AGL at 150 kts gives
                                // 2.5 min and 6.25 nm. Endpoints nearer than that are ignored
                                // because the aircraft could not descend in time.
                                double minDist = currentLoc.AltAGL / 1200.0;
                                double minDist2 = currentLoc.AirSpeed / 60.0 * minDist * Definitions.NmInFeet;

                                if (dist2runway > minDist2)
                                {
                                    // The first qualifying endpoint is taken as is. After that,
                                    // minRwpDist is only recorded and not compared.
                                    if (this.minRwpDist < 0)
                                    {
                                        this.minRwpDist = dist2runway;
                                        this.runwayPoint = runway;
                                    }
                                    else
                                    {
                                        // A different endpoint replaces the current one only if
                                        // the bearing to it lies closer to the aircraft's current
                                        // heading.
                                        if (runway.latitude != this.runwayPoint.latitude || runway.longitude != this.runwayPoint.longitude)
                                        {
                                            // find a runway end, which is in direction of the airplane
                                            double head = GeoCalc.degreeBearing(pos, runway.MyLocation);
                                            double hedDiff = Math.Abs(GeoCalc.GetAngleBetween(currentLoc.Heading, head));

                                            head = GeoCalc.degreeBearing(pos, this.runwayPoint.MyLocation);
                                            double hedDiff2 = Math.Abs(GeoCalc.GetAngleBetween(currentLoc.Heading, head));

                                            if (hedDiff < hedDiff2)
                                            {
                                                this.minRwpDist = dist2runway;
                                                this.runwayPoint = runway;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (Definitions.logCreates)
            {
                if (trafficState == TRAFFICSTATE.LANDING && currentLoc != null)
                {
                    Definitions.Instance.logIt("|" + callsign + "|curalt|" + Math.Round(currentLoc.Altitude) + "|wpalt|" + Math.Round(pos.Altitude) + "|altagl|" + Math.Round(currentLoc.AltAGL));
                }
            }



            // Scales the reported ground speed by the air-to-ground ratio seen in the simulator.
            // For example, simulator air 250 and ground 200 with a reported ground speed of 240
            // gives 300 kts.
            double CurrentSpeedKts = pos.AirSpeed;
            if (currentLoc != null && currentLoc.GroundSpeed != 0.0 && currentLoc.AirSpeed != 0.0)
            {
                CurrentSpeedKts = currentLoc.AirSpeed / currentLoc.GroundSpeed * pos.GroundSpeed;
            }

            nextWaypoint = new SIMCONNECT_DATA_WAYPOINT();
            // Asks the simulator to fly the target at the requested speed and to work out the
            // climb or descent rate itself.
            nextWaypoint.Flags = (uint)SIMCONNECT_WAYPOINT_FLAGS.SIMCONNECT_WAYPOINT_SPEED_REQUESTED |
                                 (uint)SIMCONNECT_WAYPOINT_FLAGS.SIMCONNECT_WAYPOINT_COMPUTE_VERTICAL_SPEED;
            nextWaypoint.Latitude = pos.Latitude;
            nextWaypoint.Longitude = pos.Longitude;
            nextWaypoint.Altitude = Math.Round(pos.Altitude, 0);
            // Below 10 kts the previous waypoint speed is reused, so a near-zero report does not
            // stall the aircraft.
            nextWaypoint.ktsSpeed = (CurrentSpeedKts > 10.0) ? CurrentSpeedKts : lastWaypoint.ktsSpeed;

            this.newData = true;
            this.lastUpdate = DateTime.Now;
            this.nextWaypointSet = DateTime.Now;
            // Each accepted report adds the current simulator position to the trail.
            AppendCurrentRoute();
            return true;
        }

        /// <summary>
        /// Keeps a rolling trail of simulator positions covering GeRouteTimelength minutes. For
        /// example, 10 minutes with a refresh clock of 5 gives a cap of 120 entries. Only one old
        /// entry is dropped per call.
        /// </summary>
        public void AppendCurrentRoute()
        {
            if (currentLoc != null)
            {
                currentRoute.Add(currentLoc.clone());
            }
            if (currentRoute.Count > (Definitions.Instance.GeRouteTimelength * 60 / Definitions.Instance.MainRefreshClock))
            {
                currentRoute.RemoveAt(0);
            }
        }

        /// <summary>
        /// we have to adjust the waypoints for touchdown if we know the route it's coming
        /// from and the very end cannot be regulated
        /// </summary>
        /// <param name="wpinf"></param>
        public void AddTouchDown(RunwayInformation wpinf, double rndTdFactor)
        {
            // Ignored once a touchdown has been prepared or set, so the touchdown point is not
            // recomputed on later calls.
            if (trafficState == TRAFFICSTATE.TOUCHDOWN_SET || trafficState == TRAFFICSTATE.TOUCHDOWN_PREPARED)
            {
                return;
            }

            this.trafficState = TRAFFICSTATE.TOUCHDOWN_PREPARED;
            // The pending target becomes the last waypoint, so the approach runs from there to the
            // runway.
            lastWaypoint = nextWaypoint;

            this.landOnIcao = wpinf.icao;
            this.runwayPoint = wpinf;
            // Touchdown lies rndTdFactor of the runway length beyond the endpoint along its
            // heading. For example, a 10000 ft runway with factor 0.1 gives a point 1000 ft in.
            GeoLocation touchDown = GeoCalc.FindPointAtDistanceFrom(
                        wpinf.MyLocation,
                        wpinf.heading,
                        wpinf.length * rndTdFactor / Definitions.NmInFeet);

            nextWaypoint = new SIMCONNECT_DATA_WAYPOINT();
            // Altitude 0 with ALTITUDE_IS_AGL and ON_GROUND puts the target on the runway surface.
            nextWaypoint.Flags = (uint)SIMCONNECT_WAYPOINT_FLAGS.SIMCONNECT_WAYPOINT_ON_GROUND |
                                 (uint)SIMCONNECT_WAYPOINT_FLAGS.SIMCONNECT_WAYPOINT_ALTITUDE_IS_AGL |
                                 (uint)SIMCONNECT_WAYPOINT_FLAGS.SIMCONNECT_WAYPOINT_COMPUTE_VERTICAL_SPEED |
                                 (uint)SIMCONNECT_WAYPOINT_FLAGS.SIMCONNECT_WAYPOINT_SPEED_REQUESTED;
            nextWaypoint.Latitude = touchDown.Latitude;
            nextWaypoint.Longitude = touchDown.Longitude;
            nextWaypoint.Altitude = 0;
            nextWaypoint.ktsSpeed = 165;    // nothing else must apply
            // Cleared so this touchdown target is not taken for a fresh live route.
            this.newData = false;
            this.obsoleteCount = 0;
        }

        /// <summary>
        /// Updates the aircraft's cached bearing, heading, altitude, distance and position from
        /// aiPos relative to refPos, then creates or refreshes its grid row. At most one update
        /// runs per random 500–999 ms interval, and nothing runs while the main dialog is
        /// suspended.
        /// </summary>
        public void addToView(AmxDataGridView dgview, GeoLocation refPos, GeoLocation aiPos)
        {
            if (MainDialog.Instance.suspended)
            {
                return;
            }

            DateTime current = DateTime.Now;
            TimeSpan sp = new TimeSpan(current.Ticks - this.lastViewUpdate.Ticks);


            if (sp.TotalMilliseconds < this.updateMS)
            {
                return;
            }
            this.lastViewUpdate = DateTime.Now;
            this.updateMS = rnd.Next(500, 1000);


            double bearing = GeoCalc.degreeBearing(refPos, aiPos);
            if (currentLoc == null)
            {
                // With no simulator location yet, refPos is copied in so later code finds a
                // non-null currentLoc.
                this.currentLoc = refPos.clone();
            }
            this.bearing = Convert.ToInt32(bearing);
            this.heading = Convert.ToInt32(aiPos.Heading);
            // Convert.ToInt32 rounds, so a heading of 359.6 becomes 360, which is folded back to
            // 0.
            if (heading >= 360) heading -= 360;
            this.altitude = aiPos.Altitude;
            this.distance = GeoCalc.distanceFeet(refPos, aiPos);
            this.latitude = aiPos.Latitude;
            this.longitude = aiPos.Longitude;

            DataGridViewRow row = null;
            // Rows are matched on objectId in column 0 by a linear scan. At most one row exists
            // per object.
            foreach (DataGridViewRow r in dgview.Rows)
            {
                if (r.Cells[0].Value.Equals(objectId))
                {
                    row = r;
                    break;
                }
            }


            if (row == null)
            {
                row = new DataGridViewRow();
                row.CreateCells(dgview);
                row.Cells[0].Value = objectId;
                row.Cells[1].Value = callsign;
                row.Cells[1].ToolTipText = trafficState.ToString();
                row.Cells[2].Value = DisplayedType();
                row.Cells[3].Value = (airline != null) ? airline.Name : "";
                setAirportInfo(row.Cells[4], fromICAO);
                setAirportInfo(row.Cells[5], toICAO);
                row.Cells[6].Value = new BearingHeading(bearing, heading);
                row.Cells[7].Value = new Distance(distance);
                row.Cells[8].Value = new Altitude(aiPos.Altitude);

                // Rows for default models are drawn in dark blue.
                if (isDefaultModel)
                {
                    foreach(DataGridViewCell cell in row.Cells)
                    {
                        cell.Style.ForeColor = Color.DarkBlue;
                    }
                }
                dgview.Rows.Add(row);
            }
            else
            {
                row.Cells[1].Value = callsign;
                row.Cells[1].ToolTipText = trafficState.ToString();
                row.Cells[2].Value = DisplayedType();
                row.Cells[3].Value = (airline != null) ? airline.Name : "";
                setAirportInfo(row.Cells[4], fromICAO);
                setAirportInfo(row.Cells[5], toICAO);
                row.Cells[6].Value = new BearingHeading(bearing, heading);
                row.Cells[7].Value = new Distance(distance);
                row.Cells[8].Value = new Altitude(aiPos.Altitude);

                if (isDefaultModel)
                {
                    foreach (DataGridViewCell cell in row.Cells)
                    {
                        cell.Style.ForeColor = Color.DarkBlue;
                    }
                }

            }
        }

        /// <summary>
        /// Shows "???" for an unknown airport. For a value such as "ABCD Some City" it shows the
        /// text after the first space, with the full value as a tooltip. A value without a space,
        /// or one that starts with a space, is shown whole.
        /// </summary>
        private void setAirportInfo(DataGridViewCell cell, String icaoNameStr)
        {
            if (icaoNameStr == null)
            {
                cell.Value = "???";
            }
            else
            {
                int idx = icaoNameStr.IndexOf(' ');
                if (idx > 0)
                {
                    cell.Value = icaoNameStr.Substring(idx + 1);
                    cell.ToolTipText = icaoNameStr;
                }
                else
                {
                    cell.Value = icaoNameStr;
                }
            }
        }

        /// <summary>
        /// accessor
        /// </summary>
        public GeoLocation LastWaypoint
        {
            // Builds a new GeoLocation on each call, so changing the result does not alter
            // lastWaypoint.
            get
            {
                GeoLocation tnp = new GeoLocation(lastWaypoint.Latitude, lastWaypoint.Longitude, lastWaypoint.Altitude);
                tnp.AirSpeed = lastWaypoint.ktsSpeed;
                return tnp;
            }
        }

        /// <summary>
        /// accessor
        /// </summary>
        public GeoLocation NextWaypoint
        {
            // Also built fresh on each call; ktsSpeed goes in as the speed argument.
            get
            {
                return new GeoLocation(nextWaypoint.Latitude, nextWaypoint.Longitude, nextWaypoint.Altitude, 0.0, 0.0, 0.0, nextWaypoint.ktsSpeed);
            }
        }

        /// <summary>
        /// moved to aiAircraft for individual indication
        /// </summary>
        public bool RouteByRouteFinder
        {
            // Can be read anywhere but only set from within the same assembly.
            get;
            internal set;
        }

        public void removeFromView(AmxDataGridView dgview)
        {
            foreach(DataGridViewRow row in dgview.Rows)
            {
                if (row.Cells[0].Value.Equals(objectId))
                {
                    dgview.Rows.Remove(row);
                    break;
                }
            }
        }

        /// <summary>
        /// Pads values below 10 with a leading zero, for example 7 becomes "07" and 12 stays "12".
        /// </summary>
        private String make2Digits(int val)
        {
            String txt = "" + val;
            if (val < 10) txt = "0" + txt;
            return txt;
        }

        /// <summary>
        /// returns the actual data request for this object, where initial scan base value has been regarded
        /// </summary>
        /// <returns></returns>
        public MainDialog.DATA_REQUESTS boundDataRequest()
        {
            // Request ids are base plus offset. For example, an offset of 3 yields the value three
            // above baseDataRequest.
            if (dataRequestOffset == -1)
            {
                return MainDialog.DATA_REQUESTS.NO_REQUEST;
            }
            return (MainDialog.DATA_REQUESTS)(((int)baseDataRequest) + dataRequestOffset);
        }

        /// <summary>
        /// our contract on equality to store us as key in dictionary is based on ICAO24 here...
        /// </summary>
        /// <param name="obj">  the object related to *this*</param>
        /// <returns>whether both objects are the same</returns>
        public override bool Equals(object obj)
        {
            // Two instances are equal when their icao24 strings match, whatever their other fields
            // hold, so dictionary and list lookups find an aircraft by icao24 alone.
            return (obj is AiAircraft) && icao24.Equals(((AiAircraft)obj).icao24);
        }


        /// <summary>
        /// must be because we have overridden equals... this is a little stupid in reflection, however we are using sting based comparison,
        /// so obtaining the same value comes with an overhead.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Kept in step with Equals so equal aircraft share a hash bucket.
            return icao24.GetHashCode();
        }

        /// <summary>
        /// Asks SimConnect for a non-ATC aircraft of the default chaser model, named after this
        /// callsign. It is placed at the user's position and heading, raised by altAdjust, airborne
        /// and with zero airspeed. The request id is stored in chaserCreateRequest.
        /// </summary>
        public void CreateChaser(LockheedMartin.Prepar3D.SimConnect.SimConnect simconnect, GeoLocation userPosition, MainDialog.DATA_REQUESTS createRequest, double altAdjust)
        {
            LockheedMartin.Prepar3D.SimConnect.SIMCONNECT_DATA_INITPOSITION init;
            init.Altitude = userPosition.Altitude + altAdjust;
            init.Latitude = userPosition.Latitude;
            init.Longitude = userPosition.Longitude;
            init.Pitch = 0.0;
            init.Bank = 0.0;
            init.Heading = userPosition.Heading;
            init.OnGround = 0;
            init.Airspeed = 0;

            simconnect.AICreateNonATCAircraft(Definitions.defaultChaserModel, callsign, init, createRequest);
            chaserCreateRequest = createRequest;
        }
    }
}
