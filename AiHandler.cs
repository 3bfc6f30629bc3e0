/*
 * Creates, tracks and removes AI aircraft in the simulator through SimConnect, and steers them
 * with waypoints, flight plans or slew rates. In live mode dispatchAiAircraft asks SimConnect for
 * a non-ATC aircraft at once. In flight-plan mode it picks airports, builds an AiFlightPlan and
 * queues a route request, and RouteFinderTimer_Tick later creates enroute ATC aircraft from the
 * results. Every create call here pushes the aircraft onto MainDialog.createAiFIFO, and
 * createWaypointsForAi, assignIdToAi and HandleCreateError each pop its head, so answers must
 * arrive in request order. Tracked aircraft sit in three lists, each holding a data request slot
 * that is cancelled before removal.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LockheedMartin.Prepar3D.SimConnect;
using BellaRia.Database;

namespace BellaRia
{
    /// <summary>
    /// Manages the creation and movement of all AI aircraft.
    /// </summary>
    public class AiHandler
    {
        // List of all managed AI aircraft.
        public List<AiAircraft> liveAI = new List<AiAircraft>();
        /// <summary>
        /// Aircraft whose data loop was stopped by MakeAiStatic; they stay searchable by
        /// getAiAircraft and are removed by RemoveAllAi.
        /// </summary>
        public List<AiAircraft> staticAircraft = new List<AiAircraft>();
        /// <summary>
        /// Keyed by icao24; createWaypointsForAi and assignIdToAi delete an aircraft's entry once
        /// its creation succeeds, so an entry left here means no successful creation has been seen
        /// for that aircraft.
        /// </summary>
        public Dictionary<string, int> UnableToCreate = new Dictionary<string, int>();
        /// <summary>
        /// Each flight plan sent with AICreateEnrouteATCAircraft in RouteFinderTimer_Tick is
        /// appended here, and its count is written to the create log.
        /// </summary>
        public List<AiFlightPlan> flightPlanFiFo = new List<AiFlightPlan>();
        public List<AiFlightPlan> createdPlans = new List<AiFlightPlan>();

        /// <summary>
        /// Offline traffic (aircraft and helicopters); ActiveAircraft counts only the ones landing
        /// or enroute, and the offline and helicopter data request offsets are checked against this
        /// list.
        /// </summary>
        public List<AiAircraft> offlineTraffic = new List<AiAircraft>();

        /// <summary>
        /// Passed as the mode argument to the AiAircraft constructor in GetNewAiAircraft.
        /// </summary>
        public static int AI_REC_WP = 0;
        public static int AI_REC_WP_PARK = 1;

        /// <summary>
        /// Upper bound checked by GetNewAiAircraft against liveAI only; static and offline aircraft
        /// are not counted toward it.
        /// </summary>
        public static int max_AI = 100;

        // Shortcut from MainDialog.
        public SimConnect simconnect;
        public List<MainDialog.DATA_REQUESTS> createRequestsInUse;

        /// <summary>
        /// Set from outside to end the route timer; the next tick stops the timer instead of
        /// creating aircraft.
        /// </summary>
        public bool _StopMe;

        /// <summary>
        /// Shared generator for search ranges, cruise altitudes and helipad choices, so successive
        /// calls on one handler draw different values.
        /// </summary>
        private Random rnd = new Random();

        /// <summary>
        /// Cached singleton holding the operation mode, data source, airport database and user
        /// options read throughout this class.
        /// </summary>
        Definitions profile;

        /// <summary>
        /// Constructor, takes SimConnect object from MainDialog.
        /// </summary>
        /// <param name="simconnect">SimConnect object from MainDialog.</param>
        public AiHandler(SimConnect simconnect)
        {
            // Every SimConnect call in this class goes through this object, so it must be
            // connected before any dispatch or removal method is used.
            this.simconnect = simconnect;
            profile = Definitions.Instance;

            // Dispatch aircraft whose routes have been found
            routeFinderTimer = new Timer();
            // A Windows Forms timer raises Tick on the UI thread, so route results are turned into
            // aircraft at most four times a second on the same thread as the rest of the dialog.
            routeFinderTimer.Interval = 250;
            routeFinderTimer.Tick += new System.EventHandler(RouteFinderTimer_Tick);
            // The timer starts running as soon as the handler is constructed and only stops
            // through _StopMe or a lost connection.
            routeFinderTimer.Start();
        }

        /// <summary>
        /// Number of currently active aircraft.
        /// </summary>
        public int ActiveAircraft
        {
            get
            {
                // Offline aircraft that are parked, taxiing or in any other state are left out of
                // the count.
                int landingOrFlying = 0;
                foreach (AiAircraft aic in offlineTraffic)
                {
                    if (aic.trafficState == TRAFFICSTATE.LANDING || aic.trafficState == TRAFFICSTATE.ENROUTE) landingOrFlying++;
                }
                // Example: 40 live aircraft plus 3 offline aircraft in LANDING or ENROUTE gives
                // 43.
                return liveAI.Count + landingOrFlying;
            }
        }

        /// <summary>
        /// Creates a new aiAircraft.
        /// </summary>
        /// <param name="mode">Creation mode passed from traffisource</param>
        /// <param name="startLocation">Startlocation of aircraft</param>
        /// <param name="callsign">Callsign</param>
        /// <param name="icao24">Hex ICAO unique identifier</param>
        /// <param name="type">Plane type string</param>
        /// <param name="airline">Our airline object</param>
        /// <param name="flightnumber">Flight number string</param>
        /// <returns></returns>
        public AiAircraft GetNewAiAircraft(int mode, GeoLocation startLocation,
                string callsign, string icao24, string type, AirlineCode airline, string flightnumber)
        {
            // Returns null once max_AI or more live aircraft exist.
            if (liveAI.Count >= max_AI) return null;
            else
            {
                // The aircraft gets no flight plan here; dispatchAiAircraft decides later whether
                // it is created directly or routed first.
                AiAircraft ac = new AiAircraft(callsign, icao24, AI_REC_WP, null, startLocation);
                ac.airline = airline;
                ac.flightnumber = flightnumber;
                ac.displayedType = type;
                // Fresh aircraft start with obsoleteCount 0; SendWaypointsToPlane resets it to 0
                // as well.
                ac.obsoleteCount = 0;

                return ac;
            }
        }

        /// <summary>
        /// Dispatch new AI aircraft from SimConnect
        /// </summary>
        /// <param name="newAc">AiAircraft object</param>
        /// <returns>To be created in Live Traffic or SimConnect</returns>
        public bool dispatchAiAircraft(AiAircraft newAc)
        {
            // Logged only when create logging is switched on in Definitions.
            if (Definitions.logCreates) profile.logIt("this.aiHandler.dispatchAiAircraft");
            // Any mode other than LIVE goes through the flight-plan path, which returns false when
            // no usable airports are found.
            if (profile.mode == OPERATION_MODE.LIVE)
            {
                return dispatchLive(newAc);
            }
            else
            {
                return dispatchWithFlightPlan(newAc);
            }
        }

        /// <summary>
        /// Dispatch new live traffic AI aircraft.
        /// </summary>
        /// <param name="newAc">AiAircraft object</param>
        /// <returns>To be created in SimConnect</returns>
        private bool dispatchLive(AiAircraft newAc)
        {
            // A heading of exactly 0 is treated as missing and replaced by the bearing from the
            // start point to the next waypoint.
            if (newAc.startLoc.Heading == 0) {
                newAc.startLoc.Heading = GeoCalc.degreeBearing(newAc.startLoc, newAc.NextWaypoint);
            }
            // An altitude of exactly 0 is treated as missing: the aircraft is placed at 20000 with
            // OnGround set to 1.
            if (newAc.startLoc.Altitude == 0) {
                newAc.startLoc.Altitude = 20000;
                newAc.startLoc.OnGround = 1;
            }

            // Copies the working location into the structure handed to AICreateNonATCAircraft,
            // rounding altitude to whole units and converting the on-ground flag and airspeed to
            // unsigned integers.
            newAc.startLocation.Altitude = Math.Round(newAc.startLoc.Altitude, 0);
            newAc.startLocation.Latitude = newAc.startLoc.Latitude;
            newAc.startLocation.Longitude = newAc.startLoc.Longitude;
            newAc.startLocation.Pitch = newAc.startLoc.Pitch;
            newAc.startLocation.Bank = newAc.startLoc.Bank;
            newAc.startLocation.Heading = newAc.startLoc.Heading;
            newAc.startLocation.OnGround = Convert.ToUInt32(newAc.startLoc.OnGround);
            // Convert.ToUInt32 rounds to the nearest integer and throws on a negative value, so
            // startLoc.AirSpeed must not be negative.
            newAc.startLocation.Airspeed = Convert.ToUInt32(newAc.startLoc.AirSpeed);
            // A missing callsign becomes "N/A" so that the length check and the create call never
            // see null.
            if (newAc.callsign == null) newAc.callsign = "N/A";
            // Callsigns are cut to 10 characters, the same limit CutToLength applies to the ATC id
            // after creation.
            if (newAc.callsign.Length > 10) newAc.callsign = newAc.callsign.Substring(0, 10);

            // Debug-only trace of the values sent to SimConnect.
            if (Definitions.logCreates) profile.logIt("live 1 <"+ newAc.title + "> <"+newAc.callsign+">" + newAc.startLocation.Latitude + " " + newAc.startLocation.Longitude + " "+ newAc.startLocation.Altitude + " " + newAc.startLocation.Airspeed + " "+ newAc.startLocation.Heading);
            // The create log shown by MainDialog receives an entry in every case, whether or not
            // debug logging is on.
            MainDialog.Instance.AddToCreateLog("live <" + newAc.title + "> <" + newAc.callsign + "> <" + newAc.startLocation.Latitude + " " + newAc.startLocation.Longitude + " " + newAc.startLocation.Altitude + " " + newAc.startLocation.Airspeed + " " + newAc.startLocation.Heading + ">");

            // Try to Dispatch with SimConnect ...
            simconnect.AICreateNonATCAircraft(newAc.title, newAc.callsign, newAc.startLocation, MainDialog.DATA_REQUESTS.CREATE_LIVE_AIRCRAFT);
            // ... and log creation activity globally.
            MainDialog.Instance.createAiFIFO.Enqueue(newAc);
            // Only the enqueue above matters for pairing; this line is a debug trace.
            if (Definitions.logCreates) Console.WriteLine("Live enqueue: " + newAc.callsign);
            // Reports success once the request is sent; the actual result arrives later and is
            // handled by createWaypointsForAi or HandleCreateError.
            return true;
        }

        /// <summary>
        /// Chooses departure and destination airports for an aircraft seen in flight, builds an
        /// AiFlightPlan with a cruise altitude from the route length, and either creates a parked
        /// aircraft at the destination or queues a route request. Returns true when a request was
        /// made and false when no departure or destination could be found or an exception occurred.
        /// </summary>
        private bool dispatchWithFlightPlan(AiAircraft newAc)
        {
            try
            {
                // Source airport codes may carry trailing text; CutIcaoFromString keeps the part
                // before the first space.
                string fromAirport = CutIcaoFromString(newAc.fromICAO);
                string toAirport = CutIcaoFromString(newAc.toICAO);

                if (Definitions.logCreates) Console.WriteLine("Dispatch: "+ newAc.callsign+" "+ fromAirport + " - "+ toAirport);

                // Reverse heading used to look for a departure airport behind the aircraft; for
                // example heading 90 gives 270 and heading 30 gives -150, corrected below to 210.
                double heading = newAc.heading- 180;
                if (heading < 0) heading += 360;

                // Stays 0 unless the level-flight branch below sets it; the destination search for
                // level aircraft then looks this many nautical miles ahead.
                double offsetDestination = 0;

                // Use existing airport database to get departure airport.
                Database.AirportInformation fromAp = profile.rwDB.GetAirport(fromAirport);
                // With RealTraffic data, a departure code of four or more characters that the
                // database does not know sets overrideAirports.
                if (profile.Datasource == DATASOURCE.REALTRAFFIC && fromAp == null && fromAirport != null && fromAirport.Length >= 4)
                    newAc.overrideAirports = true;

                // Looking for a departure airport, if nothing found by ICAO code from traffic source, at least allow a RW length longer than 2000
                if (newAc.range == 0) {
                    // A range of 0 is replaced by 2000 with a minimum runway of 6000, which both
                    // the departure and destination searches use.
                    newAc.range = 2000;
                    newAc.runwayLength = 6000;
                }
                // Always use AI radar range as limitation when creating artificial AI
                if (fromAp == null && profile.AllowArtificialAi && newAc.range > 0)
                {
                    // Long range flight if no airport found, extra signs that mean towards long range:
                    if (newAc.verticalSpeed > 1000)
                    {
                        // Climb drastically, we may presume long range, set departure airport to 100% of 30000
                        double searchRange = (newAc.altitude / 30000.0) * 100.0;
                        // searchRange scales with altitude: an aircraft at 15000 gets 15000 /
                        // 30000 * 100 = 50 nautical miles behind it.
                        GeoLocation pointInSearchRange = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, heading, searchRange);
                        fromAp = profile.rwDB.GetClosestHub(pointInSearchRange, 2000, newAc.runwayLength);
                    } 
                    else if (newAc.verticalSpeed < -1000)
                    {
                        // Descend drastically, we may presume short range, set departure airport to 75% range
                        var searchRange = rnd.Next(Convert.ToInt32(newAc.range * 0.25), Convert.ToInt32(newAc.range * 0.75));
                        // With range 2000 the search distance is a random whole number from 500 to
                        // 1499 nautical miles behind the aircraft.
                        GeoLocation pointInSearchRange = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, heading, searchRange);
                        fromAp = profile.rwDB.GetClosestHub(pointInSearchRange, 2000, newAc.runwayLength);
                    }
                    else
                    {
                        // Level ac, might be a feeder flight, guess a range and find random departure airport within that range
                        var toRange = rnd.Next(Convert.ToInt32(newAc.range * 0.25), Convert.ToInt32(newAc.range * 0.75));
                        // fromRange is drawn from 50 up to toRange; Random.Next throws when
                        // toRange is below 50, and the catch at the end of the method then makes
                        // it return false.
                        var fromRange = rnd.Next(50, toRange);
                        // Example: toRange 900 and fromRange 300 give offsetDestination 600, so
                        // the destination is looked for 600 nautical miles ahead.
                        offsetDestination = toRange - fromRange;
                        GeoLocation pointInSearchRange = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, heading, fromRange);
                        fromAp = profile.rwDB.GetClosestHub(pointInSearchRange, 2000, newAc.runwayLength);
                    }
                        
                    // If no hub is found near the guessed point, any hub within a box of range by
                    // half range around the aircraft is tried.
                    if (fromAp == null) fromAp = profile.rwDB.GetHubInBox(newAc.startLoc, (newAc.range), (newAc.range* 0.5), newAc.runwayLength, false);
                }

                // Without a departure airport nothing is created and the method falls through to
                // return false.
                if (fromAp != null)
                {
                    // Airport is known, update RealTraffic to use it.
                    newAc.fromICAO = profile.GetAirportForIcao(fromAp.icao);

                    // The destination lookup runs only after a departure is known, because a
                    // flight plan needs both ends.
                    Database.AirportInformation toAp = profile.rwDB.GetAirport(toAirport);
                    // Same RealTraffic rule as for the departure: an unknown code of four or more
                    // characters sets overrideAirports.
                    if (profile.Datasource == DATASOURCE.REALTRAFFIC && toAp == null && toAirport != null && toAirport.Length >= 4)
                      newAc.overrideAirports = true;

                    // Always use AI radar range as limitation when creating artificial AI
                    if (toAp == null && profile.AllowArtificialAi)
                    {
                        // Fake the approach procedure pointInSearchRange
                        if (newAc.verticalSpeed > 1000) {
                            // Climbing outbound, choose a point ahead that will at least give a 2000ft+ RW
                            offsetDestination = rnd.Next(Convert.ToInt32(newAc.range * 0.25), Convert.ToInt32(newAc.range * 0.75));
                            // Climbing aircraft get a destination 25 to 75 percent of their range
                            // ahead along their real heading.
                            GeoLocation pointInSearchRange = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, newAc.heading, offsetDestination);
                            toAp = profile.rwDB.GetClosestHub(pointInSearchRange, 2000, newAc.runwayLength);
                        } else if (newAc.verticalSpeed < - 1000) {
                            // Descending outbound, choose a smaller point ahead
                            double searchRange = (newAc.altitude / 30000.0) * 100.0;
                            // Descending aircraft use the same altitude-based distance as the
                            // climb case on the departure side, for example 6000 gives 20 nautical
                            // miles ahead.
                            GeoLocation pointInSearchRange = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, newAc.heading, searchRange);
                            // Here the second search argument is 200 rather than the 2000 used
                            // elsewhere.
                            toAp = profile.rwDB.GetClosestHub(pointInSearchRange, 200, newAc.runwayLength);
                        } else {
                            // Level aircraft look ahead by offsetDestination, which is 0 when the
                            // departure was found without the level-flight branch, so the search
                            // then starts at the aircraft's own position.
                            GeoLocation pointInSearchRange = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, newAc.heading, offsetDestination);
                            toAp = profile.rwDB.GetClosestHub(pointInSearchRange, 2000, newAc.runwayLength);
                        }
                        
                        // Same box fallback as for the departure airport.
                        if (toAp == null) toAp = profile.rwDB.GetHubInBox(newAc.startLoc, (newAc.range), (newAc.range * 0.5), newAc.runwayLength, false);
                    }

                    // Without a destination the method returns false, even though fromICAO may
                    // already have been updated above.
                    if (toAp != null)
                    {
                        // Destination found, update RealTraffic to use it.
                        newAc.toICAO = profile.GetAirportForIcao(toAp.icao);

                        if (Definitions.logCreates)
                        {
                            profile.logIt("plan <" + newAc.title + "> <" + newAc.callsign + ">");
                        }

                        // Both codes are set again here from the chosen airports, so the create
                        // and flight plan calls below see consistent values.
                        newAc.fromICAO = profile.GetAirportForIcao(fromAp.icao);
                        newAc.toICAO = profile.GetAirportForIcao(toAp.icao);

                        // Distance from the aircraft to its destination decides whether it is
                        // shown parked there instead of flying.
                        double distToStart = GeoCalc.distanceFeet(newAc.startLoc, toAp.MyLocation);
                        // Aircraft closer than 20 nautical miles to the destination are created
                        // parked at it, unless AutoAdjustRange is on.
                        if (distToStart < 20 * Definitions.NmInFeet && !profile.AutoAdjustRange)
                        {
                            newAc.trafficState = TRAFFICSTATE.PARKED;
                            newAc.parkTimestamp = DateTime.Now;
                            // A parked ATC aircraft needs only the airport code, so no flight plan
                            // or route request is made.
                            simconnect.AICreateParkedATCAircraft(newAc.title, newAc.callsign, toAp.icao, MainDialog.DATA_REQUESTS.CREATE_SIMAI_AIRCRAFT);
                            if (Definitions.logCreates) profile.logIt("CreatePlaneParked: " + newAc.icao24 + " " + newAc.callsign + " " + newAc.fromICAO.Substring(0, 4) + " " + newAc.toICAO.Substring(0, 4));
                            // Enqueued after the create call, like every other create in this
                            // class, so the head of the queue matches the next answer.
                            MainDialog.Instance.createAiFIFO.Enqueue(newAc);
                            if (Definitions.logCreates) Console.WriteLine("SimAiParked enqueue: " + newAc.callsign);
                            return true;
                        }

                        int SimcAlt = Convert.ToInt32(newAc.startLoc.Altitude);

                        if (newAc.startLoc.AirSpeed < 30 || newAc.startLoc.Altitude < 5000)
                        {
                            Random rnd = new Random();
                            SimcAlt = 20000 + rnd.Next(20000);
                        }

                        var fromDist = GeoCalc.distanceFeet(newAc.startLoc, fromAp.MyLocation);
                        var toDist = GeoCalc.distanceFeet(newAc.startLoc, toAp.MyLocation);

                        // Choose a cruise altitude from the total route distance.
                        double maxScanDistance = (fromDist + toDist) / Definitions.NmInFeet;
                        // Short routes climb about 1000 per 7 nautical miles: for 140 nautical
                        // miles 140 / 7 = 20 gives 20000, and for 100 nautical miles 14.29 rounds
                        // to 14 giving 14000.
                        if (maxScanDistance <= 280)
                        {
                            SimcAlt = Convert.ToInt32(maxScanDistance / 7) * 1000;
                        } else
                        {
                            Random rnd = new Random();

                            // Routes of 280 to 500 nautical miles cruise between 20000 and 29999
                            // when range is below 1000, otherwise between 30000 and 34999.
                            if (maxScanDistance < 500)
                            {
                                if (newAc.range < 1000)
                                {
                                    SimcAlt = 20000 + rnd.Next(10000);
                                }
                                else
                                {
                                    SimcAlt = 30000 + rnd.Next(5000);
                                }
                            }
                            else
                            {
                                // Routes of 500 nautical miles or more cruise between 30000 and
                                // 39999.
                                SimcAlt = 30000 + rnd.Next(10000);
                            }
                        }

                        // Rounds to the nearest thousand, for example 27600 becomes 28000 and
                        // 34400 becomes 34000.
                        SimcAlt = (Convert.ToInt32(Convert.ToDouble(SimcAlt) / 1000) * 1000);

                        // The plan's cruise altitude comes only from the distance rules above,
                        // since every branch there assigns SimcAlt.
                        newAc.aifp = new AiFlightPlan(fromAp.icao, fromAp.latitude, fromAp.longitude, 
                                                        toAp.icao, toAp.latitude, toAp.longitude, SimcAlt);

                        // Straight routing, and every flight from OpenSky data, replaces the
                        // plan's own waypoints with a short list built from the aircraft position.
                        if (profile.RouteType == ROUTING_TYPE.STRAIGHT || Definitions.Instance.Datasource == DATASOURCE.OPENSKY)
                        {
                            newAc.aifp.waypoints.Clear();

                            // An aircraft within 35 nautical miles of its departure first gets a
                            // point 40 nautical miles out from that airport on the side where the
                            // aircraft is.
                            if (fromDist < 35 * Definitions.NmInFeet) {
                                var bearing = GeoCalc.degreeBearing(fromAp.MyLocation, newAc.startLoc);
                                GeoLocation nextRunwayPlane = GeoCalc.FindPointAtDistanceFrom(fromAp.MyLocation, bearing, 40);
                                newAc.aifp.waypoints.Add(nextRunwayPlane);
                            }
                            // The aircraft's current position is always a waypoint in this
                            // straight route, so the plan passes where the aircraft was seen.
                            newAc.aifp.waypoints.Add(newAc.startLoc);
                            // Destinations more than 80 nautical miles away get a last point 60
                            // nautical miles short of them, on the line back toward the aircraft.
                            if (toDist > 80 * Definitions.NmInFeet)
                            {
                                var bearing = GeoCalc.degreeBearing(toAp.MyLocation, newAc.startLoc);
                                GeoLocation nextRunwayPlane = GeoCalc.FindPointAtDistanceFrom(toAp.MyLocation, bearing, 60);
                                newAc.aifp.waypoints.Add(nextRunwayPlane);
                            }
                        }

                        // Enqueue route finder request so that the route is dispatched from the timer run
                        MainDialog.Instance.EnqueueRouteRequest(newAc);
                        // The aircraft is created later in RouteFinderTimer_Tick once its route
                        // comes back from MainDialog's result queue.
                        return true;
                    }
                }
            } catch (Exception ex)
            {
                // Any exception is logged with its stack trace and the method returns false; a
                // partly updated aircraft is left as it is.
                profile.logIt("dispatchWithFlightPlan: Exception " + ex.Message+" "+ex.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// Dispatches outbound offline traffic AI (aircraft and helicopters).
        /// </summary>
        /// <param name="aiac">AiAircraft object</param>
        public void DispatchOfflineTrafficOutbound(AiAircraft aiac)
        {
            Database.AirportInformation departureAirport = null;
            if (aiac.isHelicopter && aiac.departureGate != null && aiac.departureGate.isVirtualHelipad) {
                // Create a faked AirportInformation object so that we can use it for required IATA / ICAO code.
                departureAirport = new Database.AirportInformation();
                departureAirport.icao = aiac.departureGate.StrId;
                departureAirport.latitude = aiac.departureGate.Point.Latitude;
                departureAirport.longitude = aiac.departureGate.Point.Longitude;
                departureAirport.altitude = aiac.departureGate.Point.Altitude;
                departureAirport.rwlength = 3000;
                departureAirport.numpark = 1;
                departureAirport.civillian = !aiac.departureGate.isMilitary;
                departureAirport.military = aiac.departureGate.isMilitary;
                // The helicopter's start location is moved onto the virtual helipad, so later
                // range searches start there.
                aiac.startLoc = departureAirport.MyLocation.clone();
            } else {
                // Fixed-wing aircraft and helicopters at real airports look up their departure by
                // the cut ICAO code; an unknown code leaves the aircraft unchanged.
                departureAirport = profile.rwDB.GetAirport(CutIcaoFromString(aiac.fromICAO));
            }

            // Nothing is planned or sent when the departure airport cannot be resolved.
            if (departureAirport != null)
            {
                aiac.fromICAO = profile.GetAirportForIcao(departureAirport.icao);

                if (aiac.isHelicopter) {
                    // Look for a vrtual helipad if available that is within 10NM range
                    double toFlatten = 0;
                    Database.Node virtualHelipad = null;
                    // Virtual helipads within 10 nautical miles of the start, excluding the
                    // departure airport, are candidates for the arrival.
                    List<Database.Node> handyHelipads = profile.GetVirtualHelipadsInRange(aiac.startLoc, 10, 250, departureAirport.icao);
                    if (handyHelipads.Count > 0) {
                        // Pick up this or any other virtual helipad (override to airport data).
                        virtualHelipad = handyHelipads[rnd.Next(handyHelipads.Count)];
                        // A military helicopter only accepts a military virtual helipad; otherwise
                        // it drops the candidate and lands at a normal airport or helipad.
                        if (aiac.isMilitary && virtualHelipad.isMilitary == false) virtualHelipad = null; // discard, we want a military hub
                    }

                    Database.Node virtualArrival = null;
                    GateInformation helipad = null;
                    // Look for airport information, try same mil/priv value first
                    AirportInformation arrivalAirport = null;
                    // Airport helipads are tried in a 150 by 100 box with the aircraft's military
                    // flag first, and military helicopters fall back to civilian ones.
                    helipad = profile.rwDB.GetRandomHelipadInBox(aiac.startLoc, 150, 100, aiac.isMilitary);
                    if (helipad == null) { if (aiac.isMilitary) helipad = profile.rwDB.GetRandomHelipadInBox(aiac.startLoc, 150, 100, false); }
                    if (helipad != null) {
                        arrivalAirport = profile.rwDB.GetAirport(helipad.icao);
                    } else { 
                        // When no helipad is found, a random hub in the same box with the last
                        // argument 10 is used instead, and one of its gates becomes the landing
                        // spot.
                        arrivalAirport = profile.rwDB.GetRandomHubInBox(aiac.startLoc, 150, 100, 10, aiac.isMilitary);
                        if (arrivalAirport != null) {
                            List<GateInformation> arrivalGates = profile.rwDB.GetGatesForAirport(arrivalAirport.icao);
                            foreach (GateInformation helipadCandidate in arrivalGates) {
                                // Each gate whose description contains PARK is taken with a 10
                                // percent chance, so later PARK gates are picked less often than
                                // the first ones.
                                if (helipadCandidate.description.Contains("PARK") && rnd.Next(100) < 10) { helipad = helipadCandidate; break;  }
                            }
                            // If no PARK gate was taken, any gate of the arrival airport is picked
                            // at random, provided the airport has at least one.
                            if (helipad == null && arrivalGates.Count > 0) helipad = arrivalGates[rnd.Next(arrivalGates.Count)];
                        }
                    }
                    // rnd.Next(10) returns 0 to 9, so values 0 to 5 select the virtual helipad: 6
                    // out of 10 cases.
                    if (virtualHelipad != null && rnd.Next(10) < 6)  {
                        // 60 percent virtual helipad
                        virtualArrival = virtualHelipad;
                        // toFlatten holds the helipad elevation and is added to every approach
                        // altitude below, so heights stay relative to the pad.
                        toFlatten = virtualHelipad.Point.Altitude;
                        // Create a faked AirportInformation object so that we can use it for required IATA / ICAO code.
                        arrivalAirport = new Database.AirportInformation();
                        arrivalAirport.icao = virtualHelipad.StrId;
                        arrivalAirport.latitude = virtualHelipad.Point.Latitude;
                        arrivalAirport.longitude = virtualHelipad.Point.Longitude;
                        arrivalAirport.altitude = virtualHelipad.Point.Altitude;
                        arrivalAirport.rwlength = 3000;
                        arrivalAirport.numpark = 1;
                        arrivalAirport.civillian = !virtualHelipad.isMilitary;
                        arrivalAirport.military = virtualHelipad.isMilitary;
                    }
                    // Without an arrival airport the helicopter gets no plan and no data request.
                    if (arrivalAirport != null) {
                        if (aiac.isMilitary) {
                            aiac.airline = Definitions.milCode;
                        }
                        else {
                            aiac.airline = Definitions.privCode;
                        }
                        aiac.toICAO = profile.GetAirportForIcao(arrivalAirport.icao);
                        double bearing = GeoCalc.degreeBearing(departureAirport.MyLocation, arrivalAirport.MyLocation);
                        double distance = GeoCalc.distanceFeet(departureAirport.MyLocation, arrivalAirport.MyLocation) / Definitions.NmInFeet;
                        // Entry height is 100 per nautical mile of distance, capped at 11000: 45
                        // nautical miles gives 4500, 150 nautical miles gives 11000.
                        int entryHeight = Convert.ToInt32(distance * 100);
                        if (entryHeight > 11000) entryHeight = 11000;
                        aiac.aifp = new AiFlightPlan(departureAirport.icao, departureAirport.latitude, departureAirport.longitude, 
                            arrivalAirport.icao, arrivalAirport.latitude, arrivalAirport.longitude, entryHeight);

                        // Takeoff
                        GeoLocation waypoint = GeoCalc.FindPointAtDistanceFrom(aiac.departureGate.Point, aiac.departureGate.Point.Heading, 50 / Definitions.NmInFeet);

                        // With the simulator's helicopter flight model the takeoff point is 200
                        // high at 25 knots, otherwise 70 high with zero speed.
                        if (profile.UseSimHeliFlightModel) {
                            waypoint.Altitude = 200;
                            waypoint.AirSpeed = 25;
                        }
                        else {
                            waypoint.Altitude = 70;
                            waypoint.AirSpeed = 0;
                        }

                        // First enroute point 10NM away at cruise altitude, then every 5NM towards the destination.

                        aiac.aifp.waypoints.Add(waypoint.clone());
                        // The first enroute point is 10 nautical miles from the departure airport
                        // on the direct bearing to the arrival.
                        waypoint = GeoCalc.FindPointAtDistanceFrom(departureAirport.MyLocation, bearing, 10);
                        waypoint.Altitude = aiac.aifp.cruiseAlt;
                        waypoint.AirSpeed = 90;

                        // Each pass adds the current point and moves 5 nautical miles on,
                        // re-aiming at the arrival each time; the point that ends the loop, within
                        // 20 nautical miles, is not added but serves as reference for the
                        // approach.
                        while (distance > 20) {
                            aiac.aifp.waypoints.Add(waypoint.clone());
                            waypoint = GeoCalc.FindPointAtDistanceFrom(waypoint, bearing, 5);
                            waypoint.Altitude = aiac.aifp.cruiseAlt;
                            waypoint.AirSpeed = 90;
                            // Bearing and distance are recomputed from the new point so that the
                            // track keeps converging on the arrival.
                            bearing = GeoCalc.degreeBearing(waypoint, arrivalAirport.MyLocation);
                            distance = GeoCalc.distanceFeet(waypoint, arrivalAirport.MyLocation) / Definitions.NmInFeet;
                        }

                        // The step-by-step approach is built only for virtual helipads; airport
                        // helipads just get their landing position set below.
                        if (virtualArrival != null) {
                            // when arriving to the helipad, turn in to final heading to stay as close to the helipad as possible
                            aiac.arrivalGate = virtualArrival;
                            aiac.helipadLoc = new GeoLocation(virtualArrival.Point.Latitude, virtualArrival.Point.Longitude);
                            aiac.helipadLoc.Heading = virtualArrival.Point.Heading;
                            
                            // end point of air part of flight
                            // between airport and helipad
                            double convergenceApproxNM = aiac.aifp.cruiseAlt / 300;
                            // The convergence point lies cruiseAlt / 300 nautical miles from the
                            // pad toward the last enroute point, for example 15 nautical miles for
                            // a cruise altitude of 4500.
                            double convergenceBearing = GeoCalc.degreeBearing(aiac.helipadLoc, waypoint);
                            GeoLocation convergencePoint = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, convergenceBearing, convergenceApproxNM);
                            convergencePoint.Altitude = aiac.aifp.cruiseAlt;
                            convergencePoint.AirSpeed = 90;
                            aiac.aifp.waypoints.Add(convergencePoint);

                            // helipad approach
                            convergenceBearing = aiac.helipadLoc.Heading + 180;
                            // Reciprocal of the pad heading, so the approach points lie behind the
                            // pad and the helicopter arrives on the pad's heading; a heading of
                            // 270 gives 90.
                            if (convergenceBearing > 360) convergenceBearing -= 360;

                            GeoLocation previousPoint = null;

                            // Approach points at 2, 1.5, 1, 0.75, 0.5, 0.25 and 0.05 nautical
                            // miles descend from 1000 to 150 above the pad while speed falls from
                            // 60 to 20 knots.
                            waypoint = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, convergenceBearing, 2);
                            waypoint.AirSpeed = 60;
                            waypoint.Altitude = 1000 + toFlatten;
                            aiac.aifp.waypoints.Add(waypoint);
                            previousPoint = waypoint;

                            waypoint = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, convergenceBearing, 1.5);
                            waypoint.AirSpeed = 30;
                            waypoint.Altitude = 800 + toFlatten;
                            aiac.aifp.waypoints.Add(waypoint);
                            previousPoint = waypoint;

                            waypoint = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, convergenceBearing, 1);
                            waypoint.AirSpeed = 30;
                            waypoint.Altitude = 500 + toFlatten;
                            aiac.aifp.waypoints.Add(waypoint);
                            previousPoint = waypoint;

                            waypoint = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, convergenceBearing, .75);
                            waypoint.AirSpeed = 30;
                            waypoint.Altitude = 350 + toFlatten;
                            aiac.aifp.waypoints.Add(waypoint);
                            previousPoint = waypoint;

                            waypoint = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, convergenceBearing, .5);
                            waypoint.AirSpeed = 30;
                            waypoint.Altitude = 250 + toFlatten;
                            aiac.aifp.waypoints.Add(waypoint);
                            previousPoint = waypoint;

                            waypoint = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, convergenceBearing, .25);
                            waypoint.AirSpeed = 25;
                            waypoint.Altitude = 200 + toFlatten;

                            aiac.aifp.waypoints.Add(waypoint);
                            previousPoint = waypoint;

                            waypoint = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, convergenceBearing, .05);
                            waypoint.AirSpeed = 20;
                            waypoint.Altitude = 150 + toFlatten;

                            aiac.aifp.waypoints.Add(waypoint);
                            previousPoint = waypoint;

                            // Last waypoint is the helipad itself; without the sim flight model an extra point 100ft before it is added.
                            if (profile.UseSimHeliFlightModel) {
                                aiac.helipadLoc.AirSpeed = 15;
                                aiac.helipadLoc.Altitude = 100 + toFlatten;
                            }
                            else {
                                // Without the sim flight model an extra point 100 feet before the
                                // pad is flown at 5 knots, 100 above the pad, before the final
                                // point at zero height and speed.
                                waypoint = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, convergenceBearing, 100 / Definitions.NmInFeet);
                                waypoint.AirSpeed = 5;
                                waypoint.Altitude = 100 + toFlatten;
                                aiac.aifp.waypoints.Add(waypoint);
                                aiac.helipadLoc.AirSpeed = 0;
                                aiac.helipadLoc.Altitude = 0;
                            }
                            // The pad itself is the last waypoint; a clone is added so later
                            // changes to helipadLoc do not alter the plan.
                            aiac.aifp.waypoints.Add(aiac.helipadLoc.clone());
                        }
                        else {
                            // Use the airport helipad position as landing position.
                            if (helipad != null) {
                                // The landing position comes from the airport helipad gate chosen
                                // above, if any was found.
                                aiac.helipadLoc = new GeoLocation(helipad.latitude, helipad.longitude);
                                aiac.helipadLoc.Heading = helipad.heading;
                            }
                        }

                        // Bind a data request for the helicopter
                        if (profile.UseSimHeliFlightModel)
                        {
                            // Normal full loop request
                            int offlineDataRequest = GetFreeOfflineDataRequestOffset();
                            // GetFreeOfflineDataRequestOffset returns -1 when no request id up to
                            // 5999 is free; in that case no base, offset or definition is bound
                            // here.
                            if (!(offlineDataRequest == -1))
                            {
                                aiac.baseDataRequest = MainDialog.DATA_REQUESTS.OFFLINE_AI_DATA_BASE;
                                aiac.dataRequestOffset = offlineDataRequest;
                                aiac.boundDefinition = MainDialog.DEFINITIONS.AI_DATASTRUCT;
                            }
                            // Helicopters created as replacement objects hover before departure.
                            if (aiac.replaceObject == true)
                            {
                                // Helicopters created as replacement objects after a failed create
                                // (see HandleCreateError) are polled every visual frame, and their
                                // plan is not sent here.
                                aiac.trafficState = TRAFFICSTATE.HOVER_TO_DEPART_PREPARED;
                                simconnect.RequestDataOnSimObject(
                                            aiac.boundDataRequest(),
                                            MainDialog.DEFINITIONS.AI_DATASTRUCT,
                                            aiac.objectId,
                                            SIMCONNECT_PERIOD.VISUAL_FRAME,
                                            0,
                                            0,
                                            0,
                                            0);
                            }
                            else
                            {
                                // Normal helicopters are put enroute at once, get their flight
                                // plan file and are polled once per second.
                                aiac.trafficState = TRAFFICSTATE.ENROUTE;
                                string fltPlan = aiac.aifp.writePlanToFile();
                                simconnect.AISetAircraftFlightPlan(aiac.objectId, fltPlan, MainDialog.DATA_REQUESTS.SET_FLIGHTPLAN);
                                simconnect.RequestDataOnSimObject(
                                                aiac.boundDataRequest(),
                                                MainDialog.DEFINITIONS.AI_DATASTRUCT,
                                                aiac.objectId,
                                                SIMCONNECT_PERIOD.SECOND,
                                                0,
                                                0,
                                                0,
                                                0);
                            }
                        }
                        else
                        {
                            // Simple helicopter traffic uses its own data request range.
                            aiac.CreateTimestamp = DateTime.Now;

                            // Simple helicopter traffic uses the separate range checked against
                            // 6999 and is polled every visual frame.
                            int offlineDataRequest = GetFreeFsxHeloDataRequestOffset();
                            if (!(offlineDataRequest == -1))
                            {
                                aiac.baseDataRequest = MainDialog.DATA_REQUESTS.FSX_HELO_DATA_BASE;
                                aiac.dataRequestOffset = offlineDataRequest;
                                aiac.boundDefinition = MainDialog.DEFINITIONS.AI_DATASTRUCT;
                                simconnect.RequestDataOnSimObject(
                                    aiac.boundDataRequest(),
                                    MainDialog.DEFINITIONS.AI_DATASTRUCT,
                                    aiac.objectId,
                                    SIMCONNECT_PERIOD.VISUAL_FRAME,
                                    0,
                                    0,
                                    0,
                                    0);
                            }
                        }
                    }
                }
                else {
                    // Fixed-wing offline departures: military aircraft fly to a distant military
                    // hub, all others to a GA airfield; if neither is found the aircraft gets no
                    // plan.
                    if (aiac.isMilitary) {
                        // Try a range of 300-500nm
                        
                        int newRange = rnd.Next(300, 500);
                        // The box is centered on the aircraft with a random range of 300 to 499
                        // nautical miles, other arguments 150 and 100, and the last argument true
                        // selecting military hubs.
                        AirportInformation extArr = profile.rwDB.GetRandomHubInBox(aiac.startLoc, newRange, 150, 100, true);

                        if (extArr != null) {
                            aiac.trafficState = TRAFFICSTATE.ENROUTE;
                            aiac.airline = Definitions.milCode;

                            aiac.toICAO = profile.GetAirportForIcao(extArr.icao);
                            aiac.aifp = new AiFlightPlan(departureAirport.icao, departureAirport.latitude, departureAirport.longitude, 
                                extArr.icao, extArr.latitude, extArr.longitude, 25000 + rnd.Next(15000));

                            // Waypoints 40NM out of the departure and 60NM before the arrival airport.
                            double bearing = GeoCalc.degreeBearing(departureAirport.MyLocation, extArr.MyLocation);
                            // Two waypoints are added: 40 nautical miles out from the departure
                            // toward the arrival, and 60 nautical miles short of the arrival on
                            // the line toward the aircraft's start.
                            GeoLocation waypoint = GeoCalc.FindPointAtDistanceFrom(departureAirport.MyLocation, bearing, 40);
                            aiac.aifp.waypoints.Add(waypoint);
                            bearing = GeoCalc.degreeBearing(extArr.MyLocation, aiac.startLoc);
                            waypoint = GeoCalc.FindPointAtDistanceFrom(extArr.MyLocation, bearing, 60);
                            aiac.aifp.waypoints.Add(waypoint);

                            // The flight plan is written to a file and its path is handed to
                            // SimConnect for the existing object id.
                            string fltPlan = aiac.aifp.writePlanToFile();
                            simconnect.AISetAircraftFlightPlan(aiac.objectId, fltPlan, MainDialog.DATA_REQUESTS.SET_FLIGHTPLAN);

                            // A data request slot is bound only when a free offset exists; the
                            // definition is recorded after the request is sent.
                            int offlineDataRequest = GetFreeOfflineDataRequestOffset();
                            if (!(offlineDataRequest == -1))
                            {
                                aiac.baseDataRequest = MainDialog.DATA_REQUESTS.OFFLINE_AI_DATA_BASE;
                                aiac.dataRequestOffset = offlineDataRequest;
                                simconnect.RequestDataOnSimObject(
                                                aiac.boundDataRequest(),
                                                MainDialog.DEFINITIONS.AI_DATASTRUCT,
                                                aiac.objectId,
                                                SIMCONNECT_PERIOD.SECOND,
                                                0,
                                                0,
                                                0,
                                                0);
                                aiac.boundDefinition = MainDialog.DEFINITIONS.AI_DATASTRUCT;
                            }
                        }
                    } else {
                        // Try to find a nice GA airfield destination
                        AirportInformation gaArr = profile.rwDB.GetRandomGAAirfieldInBox(aiac.startLoc, 200, 150);
                        // GA flights cruise between 5000 and 14999 and use the same two-waypoint
                        // pattern as the military branch.
                        if (gaArr != null) {
                            aiac.trafficState = TRAFFICSTATE.ENROUTE;
                            aiac.airline = Definitions.privCode;

                            aiac.toICAO = profile.GetAirportForIcao(gaArr.icao);
                            aiac.aifp = new AiFlightPlan(departureAirport.icao, departureAirport.latitude, departureAirport.longitude, 
                                gaArr.icao, gaArr.latitude, gaArr.longitude, 5000 + rnd.Next(10000));

                            // Waypoints 40NM out of the departure and 60NM before the arrival airport.
                            double bearing = GeoCalc.degreeBearing(departureAirport.MyLocation, gaArr.MyLocation);
                            GeoLocation waypoint = GeoCalc.FindPointAtDistanceFrom(departureAirport.MyLocation, bearing, 40);
                            aiac.aifp.waypoints.Add(waypoint);
                            bearing = GeoCalc.degreeBearing(gaArr.MyLocation, aiac.startLoc);
                            waypoint = GeoCalc.FindPointAtDistanceFrom(gaArr.MyLocation, bearing, 60);
                            aiac.aifp.waypoints.Add(waypoint);

                            string fltPlan = aiac.aifp.writePlanToFile();
                            simconnect.AISetAircraftFlightPlan(aiac.objectId, fltPlan, MainDialog.DATA_REQUESTS.SET_FLIGHTPLAN);

                            int offlineDataRequest = GetFreeOfflineDataRequestOffset();
                            if (!(offlineDataRequest == -1))
                            {
                                aiac.baseDataRequest = MainDialog.DATA_REQUESTS.OFFLINE_AI_DATA_BASE;
                                aiac.dataRequestOffset = offlineDataRequest;
                                simconnect.RequestDataOnSimObject(
                                                aiac.boundDataRequest(),
                                                MainDialog.DEFINITIONS.AI_DATASTRUCT,
                                                aiac.objectId,
                                                SIMCONNECT_PERIOD.SECOND,
                                                0,
                                                0,
                                                0,
                                                0);
                                aiac.boundDefinition = MainDialog.DEFINITIONS.AI_DATASTRUCT;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds an inbound flight for an offline aircraft whose arrival is its assigned airport
        /// or virtual helipad: it chooses an origin, builds a plan that starts at an entry point
        /// inside radar range and sends the create request for that point. Helicopters get the
        /// detailed helipad approach; fixed-wing aircraft get a single entry waypoint and an
        /// enroute ATC aircraft. arrivalGate must be set, since every branch that creates an
        /// aircraft reads its position.
        /// </summary>
        public void DispatchOfflineTrafficInbound(AiAircraft aiac)
        {
            double toFlatten = 0;
            Database.AirportInformation arrivalAirport = null;
            if (aiac.isHelicopter && aiac.arrivalGate != null && aiac.arrivalGate.isVirtualHelipad) {
                // Create a faked AirportInformation object so that we can use it for required IATA / ICAO code.
                arrivalAirport = new Database.AirportInformation();
                arrivalAirport.icao = aiac.arrivalGate.StrId;
                arrivalAirport.latitude = aiac.arrivalGate.Point.Latitude;
                arrivalAirport.longitude = aiac.arrivalGate.Point.Longitude;
                arrivalAirport.altitude = aiac.arrivalGate.Point.Altitude;
                arrivalAirport.rwlength = 3000;
                arrivalAirport.numpark = 1;
                arrivalAirport.civillian = !aiac.arrivalGate.isMilitary;
                arrivalAirport.military = aiac.arrivalGate.isMilitary;
            } else {
                // The arrival airport is resolved from the code in fromICAO.
                arrivalAirport = profile.rwDB.GetAirport(CutIcaoFromString(aiac.fromICAO));
            }

            // No plan is made when the arrival airport cannot be resolved.
            if (arrivalAirport != null) {
                aiac.toICAO = profile.GetAirportForIcao(arrivalAirport.icao);

                if (aiac.isHelicopter) {
                    // Look for a vrtual helipad if available that is within 10NM range
                    Database.Node virtualHelipad = null;
                    // Virtual helipads within 10 nautical miles of the aircraft, excluding the
                    // arrival airport, are candidates for the origin.
                    List<Database.Node> handyHelipads = profile.GetVirtualHelipadsInRange(aiac.startLoc, 10, 250, arrivalAirport.icao);
                    if (handyHelipads.Count > 0) {
                        // Pick up this or any other virtual helipad (override to airport data).
                        virtualHelipad = handyHelipads[rnd.Next(handyHelipads.Count)];
                        if (aiac.isMilitary && virtualHelipad.isMilitary == false) virtualHelipad = null; // discard, we want a military hub
                    }

                    GateInformation helipad = null;
                    // Look for airport information, try same mil/priv value first
                    AirportInformation departureAirport = null;
                    // Origin search mirrors the outbound case: a helipad matching the military
                    // flag, a civil helipad for military aircraft, then a random hub.
                    helipad = profile.rwDB.GetRandomHelipadInBox(aiac.startLoc, 150, 100, aiac.isMilitary);
                    if (helipad == null) { if (aiac.isMilitary) helipad = profile.rwDB.GetRandomHelipadInBox(aiac.startLoc, 150, 100, false); }
                    if (helipad != null) {
                        departureAirport = profile.rwDB.GetAirport(helipad.icao);
                    } else { 
                        departureAirport = profile.rwDB.GetRandomHubInBox(aiac.startLoc, 150, 100, 10, aiac.isMilitary);
                    }
                    // In 6 out of 10 cases a chosen virtual helipad becomes the origin, replacing
                    // both the helipad and the departure airport found above.
                    if (virtualHelipad != null && rnd.Next(10) < 6)  {
                        // 60 percent virtual helipad
                        helipad = new Database.GateInformation();
                        helipad.icao = virtualHelipad.StrId;
                        helipad.latitude = virtualHelipad.Point.Latitude;
                        helipad.longitude = virtualHelipad.Point.Longitude;
                        helipad.heading = virtualHelipad.Point.Heading;
                        // This elevation is overwritten below by the arrival gate's elevation,
                        // which is the one the approach heights use.
                        toFlatten = virtualHelipad.Point.Altitude;
                        // Create a faked AirportInformation object so that we can use it for required IATA / ICAO code.
                        departureAirport = new Database.AirportInformation();
                        departureAirport.icao = virtualHelipad.StrId;
                        departureAirport.latitude = virtualHelipad.Point.Latitude;
                        departureAirport.longitude = virtualHelipad.Point.Longitude;
                        departureAirport.altitude = virtualHelipad.Point.Altitude;
                        departureAirport.rwlength = 3000;
                        departureAirport.numpark = 1;
                        departureAirport.civillian = !virtualHelipad.isMilitary;
                        departureAirport.military = virtualHelipad.isMilitary;
                    }
                    // Nothing is created when no origin could be found.
                    if (departureAirport != null) {
                        if (aiac.isMilitary) {
                            aiac.airline = Definitions.milCode;
                        }
                        else {
                            aiac.airline = Definitions.privCode;
                        }
                        aiac.fromICAO = profile.GetAirportForIcao(departureAirport.icao);
                        // The landing point is a copy of the arrival gate position, so setting its
                        // speed and altitude below leaves the gate unchanged.
                        aiac.helipadLoc = aiac.arrivalGate.Point.clone();
                        // Approach heights are raised by the gate elevation only for virtual
                        // helipads; airport gates use a base of 0.
                        toFlatten = aiac.arrivalGate.isVirtualHelipad ? aiac.arrivalGate.Point.Altitude : 0;
                        double distance = GeoCalc.distanceFeet(arrivalAirport.MyLocation, departureAirport.MyLocation) / Definitions.NmInFeet;
                        double bearing = GeoCalc.degreeBearing(arrivalAirport.MyLocation, departureAirport.MyLocation);
                        // The distance is capped at RadarRange and then cut to 25 to 99 percent,
                        // so the helicopter appears inside radar range.
                        if (distance > profile.RadarRange) distance = profile.RadarRange;
                        // Random distance 25% to 100%
                        distance = distance * ((double)rnd.Next(25, 100) / 100.0);
                        // Example: origin 80 nautical miles away with RadarRange 60 gives 60,
                        // times a draw of 40 percent gives 24 nautical miles and an entry height
                        // of 2400.
                        int entryHeight = Convert.ToInt32(distance * 100);
                        aiac.aifp = new AiFlightPlan(departureAirport.icao, departureAirport.latitude, departureAirport.longitude, 
                            arrivalAirport.icao, arrivalAirport.latitude, arrivalAirport.longitude, entryHeight);

                        // Entry point
                        GeoLocation waypoint = GeoCalc.FindPointAtDistanceFrom(aiac.arrivalGate.Point, bearing, distance);
                        // The entry point, on the line from the arrival gate toward the origin, is
                        // the first waypoint and also the spawn position.
                        waypoint.Altitude = aiac.aifp.cruiseAlt;
                        waypoint.AirSpeed = 90;
                        aiac.aifp.waypoints.Add(waypoint);
                        // Kept for the create call at the end, because waypoint is reused while
                        // the route is built.
                        GeoLocation entryPoint = waypoint;

                        // From the entry point the route heads back toward the arrival airport.
                        bearing = GeoCalc.degreeBearing(waypoint, arrivalAirport.MyLocation);
                        double distanceOriginToTarget = GeoCalc.distanceFeet(waypoint, arrivalAirport.MyLocation) / Definitions.NmInFeet;

                        // The second point lies 10 nautical miles toward the arrival and is only
                        // added if more than 20 nautical miles remain from the entry point.
                        waypoint = GeoCalc.FindPointAtDistanceFrom(waypoint, bearing, 10);
                        waypoint.Altitude = aiac.aifp.cruiseAlt;
                        waypoint.AirSpeed = 90;

                        // Points are added every 5 nautical miles until within 20 nautical miles;
                        // the last point computed is not added but sets the direction of the
                        // convergence point.
                        while (distanceOriginToTarget > 20) {
                            aiac.aifp.waypoints.Add(waypoint);

                            waypoint = GeoCalc.FindPointAtDistanceFrom(waypoint, bearing, 5);
                            waypoint.Altitude = aiac.aifp.cruiseAlt;
                            waypoint.AirSpeed = 90;
                            bearing = GeoCalc.degreeBearing(waypoint, arrivalAirport.MyLocation);
                            distanceOriginToTarget = GeoCalc.distanceFeet(waypoint, arrivalAirport.MyLocation) / Definitions.NmInFeet;
                        }
                        
                        // between airport and helipad
                        double convergenceApproxNM = aiac.aifp.cruiseAlt / 300;
                        // Same convergence rule as outbound: cruiseAlt / 300 nautical miles from
                        // the pad toward the last computed point.
                        double convergenceBearing = GeoCalc.degreeBearing(aiac.helipadLoc, waypoint);
                        GeoLocation convergencePoint = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, convergenceBearing, convergenceApproxNM);
                        convergencePoint.Altitude = aiac.aifp.cruiseAlt;
                        convergencePoint.AirSpeed = 90;
                        aiac.aifp.waypoints.Add(convergencePoint);

                        // helipad approach
                        convergenceBearing = aiac.helipadLoc.Heading + 180;
                        // A pad heading of 180 gives 360, which the check leaves as is and which
                        // equals north.
                        if (convergenceBearing > 360) convergenceBearing -= 360;

                        GeoLocation previousPoint = null;

                        // Same seven-step descending approach as the outbound virtual-helipad
                        // case, with heights above the arrival gate elevation.
                        waypoint = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, convergenceBearing, 2);
                        waypoint.AirSpeed = 60;
                        waypoint.Altitude = 1000 + toFlatten;
                        aiac.aifp.waypoints.Add(waypoint);
                        previousPoint = waypoint;

                        waypoint = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, convergenceBearing, 1.5);
                        waypoint.AirSpeed = 30;
                        waypoint.Altitude = 800 + toFlatten;
                        aiac.aifp.waypoints.Add(waypoint);
                        previousPoint = waypoint;

                        waypoint = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, convergenceBearing, 1);
                        waypoint.AirSpeed = 30;
                        waypoint.Altitude = 500 + toFlatten;
                        aiac.aifp.waypoints.Add(waypoint);
                        previousPoint = waypoint;

                        waypoint = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, convergenceBearing, .75);
                        waypoint.AirSpeed = 30;
                        waypoint.Altitude = 350 + toFlatten;
                        aiac.aifp.waypoints.Add(waypoint);
                        previousPoint = waypoint;

                        waypoint = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, convergenceBearing, .5);
                        waypoint.AirSpeed = 30;
                        waypoint.Altitude = 250 + toFlatten;
                        aiac.aifp.waypoints.Add(waypoint);
                        previousPoint = waypoint;

                        waypoint = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, convergenceBearing, .25);
                        waypoint.AirSpeed = 25;
                        waypoint.Altitude = 200 + toFlatten;

                        aiac.aifp.waypoints.Add(waypoint);
                        previousPoint = waypoint;

                        waypoint = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, convergenceBearing, .05);
                        waypoint.AirSpeed = 20;
                        waypoint.Altitude = 150 + toFlatten;

                        aiac.aifp.waypoints.Add(waypoint);
                        previousPoint = waypoint;

                        // Last waypoint is the helipad itself; without the sim flight model an extra point 100ft before it is added.
                        if (profile.UseSimHeliFlightModel) {
                            aiac.helipadLoc.AirSpeed = 15;
                            aiac.helipadLoc.Altitude = 100 + toFlatten;
                        }
                        else {
                            // Without the sim flight model an extra point 100 feet before the pad
                            // at 5 knots precedes a final point at zero height and speed.
                            waypoint = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, convergenceBearing, 100 / Definitions.NmInFeet);
                            waypoint.AirSpeed = 5;
                            waypoint.Altitude = 100 + toFlatten;
                            aiac.aifp.waypoints.Add(waypoint);
                            aiac.helipadLoc.AirSpeed = 0;
                            aiac.helipadLoc.Altitude = 0;

                        }
                        // A clone of the pad is the last waypoint, so later changes to helipadLoc
                        // do not alter the plan.
                        aiac.aifp.waypoints.Add(aiac.helipadLoc.clone());

                        // Dispatch at the entry point
                        SIMCONNECT_DATA_INITPOSITION initPos = new SIMCONNECT_DATA_INITPOSITION();
                        initPos.Latitude = entryPoint.Latitude;
                        initPos.Longitude = entryPoint.Longitude;
                        // The spawn heading points from the entry point straight to the landing
                        // pad.
                        initPos.Heading = GeoCalc.degreeBearing(entryPoint, aiac.helipadLoc);

                        initPos.Altitude = entryPoint.Altitude;    // as requested
                        // Altitude is the entry point's cruise height, with OnGround 1 passed to
                        // SimConnect.
                        initPos.OnGround = 1;

                        // Here the aircraft is queued before the create call, unlike the other
                        // create paths in this class; the head still pairs with this request as
                        // long as no other create runs in between.
                        MainDialog.Instance.createAiFIFO.Enqueue(aiac);

                        // With the sim flight model create a non-ATC aircraft, otherwise a simulated object
                        // that will then be transformed into air traffic by a client event
                        if (profile.UseSimHeliFlightModel) {
                            // With the sim flight model a non-ATC aircraft is created, which later
                            // gets this plan through its data request handling.
                            simconnect.AICreateNonATCAircraft(aiac.title, aiac.callsign, initPos, MainDialog.DATA_REQUESTS.CREATE_OFFLINE_ENROUTE_AIRCRAFT);
                        }
                        else {
                            // prepareFreeze marks simulated objects created here for the
                            // conversion that follows their creation.
                            aiac.prepareFreeze = true;
                            simconnect.AICreateSimulatedObject(aiac.title, initPos, MainDialog.DATA_REQUESTS.CREATE_OFFLINE_ENROUTE_AIRCRAFT);
                        }
                    }
                }
                else {
                    // Fixed-wing offline traffic
                    if (aiac.isMilitary) {
                        // Try create a military aircraft with long flight plan
                        var bearing = rnd.Next(300, 500);
                        // The random number 300 to 499 is passed as the box range around the
                        // aircraft, and military hubs are requested.
                        AirportInformation extArr = profile.rwDB.GetRandomHubInBox(aiac.startLoc, bearing, 150, 100, true);

                        if (extArr != null) {
                            aiac.airline = Definitions.milCode;
                            aiac.fromICAO = profile.GetAirportForIcao(extArr.icao);
                            aiac.toICAO = profile.GetAirportForIcao(arrivalAirport.icao);
                            aiac.aifp = new AiFlightPlan(extArr.icao, extArr.latitude, extArr.longitude, 
                                arrivalAirport.icao, arrivalAirport.latitude, arrivalAirport.longitude, 25000 + rnd.Next(15000));
                            // The entry waypoint is placed like the helicopter entry point:
                            // distance capped at RadarRange, then 25 to 99 percent of it.
                            double distance = GeoCalc.distanceFeet(arrivalAirport.MyLocation, extArr.MyLocation) / Definitions.NmInFeet;
                            double bearer = GeoCalc.degreeBearing(arrivalAirport.MyLocation, extArr.MyLocation);
                            if (distance > profile.RadarRange) distance = profile.RadarRange;
                            // Random distance 25% to 100%
                            distance = distance * ((double)rnd.Next(25, 100) / 100.0);
                            // The waypoint starts from the arrival gate and points toward the
                            // origin hub.
                            GeoLocation waypoint = GeoCalc.FindPointAtDistanceFrom(aiac.arrivalGate.Point, bearer, distance);
                            waypoint.Altitude = aiac.aifp.cruiseAlt;
                            waypoint.AirSpeed = 90;
                            aiac.aifp.waypoints.Add(waypoint);

                            // The plan file carries the origin, this single entry waypoint and the
                            // arrival.
                            string fltPlan = aiac.aifp.writePlanToFile();

                            MainDialog.Instance.createAiFIFO.Enqueue(aiac);
                            // int.Parse needs flightnumber to be a whole number; the value 1
                            // passed before false is the flight plan position at which the
                            // aircraft starts.
                            simconnect.AICreateEnrouteATCAircraft(aiac.title, aiac.callsign, int.Parse(aiac.flightnumber), fltPlan, 1, false, MainDialog.DATA_REQUESTS.CREATE_OFFLINE_ENROUTE_AIRCRAFT);
                        }
                    } else {
                        // Civilian aircraft start from a random GA airfield in a 200 by 150 box
                        // around the aircraft.
                        AirportInformation gaDep = profile.rwDB.GetRandomGAAirfieldInBox(aiac.startLoc, 200, 150);
                        if (gaDep != null) {
                            aiac.airline = Definitions.privCode;
                            aiac.fromICAO = profile.GetAirportForIcao(gaDep.icao);
                            aiac.toICAO = profile.GetAirportForIcao(arrivalAirport.icao);
                            aiac.aifp = new AiFlightPlan(gaDep.icao, gaDep.latitude, gaDep.longitude, 
                                arrivalAirport.icao, arrivalAirport.latitude, arrivalAirport.longitude, 5000 + rnd.Next(10000));

                            double distance = GeoCalc.distanceFeet(arrivalAirport.MyLocation, gaDep.MyLocation) / Definitions.NmInFeet;
                            double bearing = GeoCalc.degreeBearing(arrivalAirport.MyLocation, gaDep.MyLocation);
                            if (distance > profile.RadarRange) distance = profile.RadarRange;
                            // Random distance 50% to 100%
                            distance = distance *  ((double)rnd.Next(50, 100) / 100.0);
                            // GA entry points lie 50 to 99 percent of the capped distance out from
                            // the arrival gate, never closer than half.
                            GeoLocation waypoint = GeoCalc.FindPointAtDistanceFrom(aiac.arrivalGate.Point, bearing, distance);
                            waypoint.Altitude = aiac.aifp.cruiseAlt;
                            waypoint.AirSpeed = 90;
                            aiac.aifp.waypoints.Add(waypoint);

                            string fltPlan = aiac.aifp.writePlanToFile();

                            MainDialog.Instance.createAiFIFO.Enqueue(aiac);

                            // Same create pattern as the military branch, again queued before the
                            // create call.
                            simconnect.AICreateEnrouteATCAircraft(aiac.title, aiac.callsign, int.Parse(aiac.flightnumber), fltPlan, 1, false, MainDialog.DATA_REQUESTS.CREATE_OFFLINE_ENROUTE_AIRCRAFT);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Given two locations, create a list where the distance between waypoints is a maximum
        /// of the estimated distance traveled in 15s at current speed.
        /// </summary>
        /// <param name="start">Start location with airspeed.</param>
        /// <param name="end">End location with airspeed.</param>
        /// <returns></returns>
        private List<GeoLocation> FillUpRoute(GeoLocation start, GeoLocation end)
        {
            // Splits the line from start to end into steps of speed times 15, in the units
            // distanceFeet returns, with speed and altitude interpolated linearly along the way.
            List<GeoLocation> route = new List<GeoLocation>();

            // The start point itself is the first entry; the list always ends with end, so it
            // holds at least two points.
            route.Add(start);
            GeoLocation point = start.clone();
            double speed = start.AirSpeed;
            double alt = start.Altitude;

            double totalDistance = GeoCalc.distanceFeet(start, end);
            double currentDistance = totalDistance;
            // The step length follows the current speed, for example 200 knots gives 3000 per
            // step.
            double maxDistance = speed * 15;

            // Once the remaining distance fits in one step the loop ends and end is added
            // directly.
            while (currentDistance > maxDistance)
            {
                double bearing = GeoCalc.degreeBearing(point, end);
                point = GeoCalc.FindPointAtDistanceFrom(point, bearing, maxDistance / Definitions.NmInFeet);
                currentDistance = GeoCalc.distanceFeet(point, end);

                // scalar is the fraction of the route still to fly, 1 at the start and 0 at the
                // end.
                double scalar = (currentDistance / totalDistance);
                // Example: 200 knots at start, 100 at end, halfway (scalar 0.5) gives 200 - 100 *
                // 0.5 = 150 knots.
                speed = start.AirSpeed - (start.AirSpeed - end.AirSpeed) * (1 - scalar);
                point.AirSpeed = speed;
                alt = start.Altitude - (start.Altitude - end.Altitude) * (1 - scalar);
                point.Altitude = alt;
                route.Add(point);

                // The next step uses the interpolated speed, so steps shorten as the aircraft
                // slows.
                maxDistance = speed * 15;
            }
            route.Add(end);

            return route;
        }

        /// <summary>
        /// Converts a helicopter's flight plan into a SimConnect waypoint list, adds the landing
        /// pad, turns on its systems and engine, and sends the list as waypoint data. Does nothing
        /// when the aircraft has no flight plan; helipadLoc must be set.
        /// </summary>
        public void ChangeFlightplanIntoWpListAGL(AiAircraft aircraft)
        {
            if (aircraft.aifp != null)
            {
                List<SIMCONNECT_DATA_WAYPOINT> waypoints = new List<SIMCONNECT_DATA_WAYPOINT>();
                SIMCONNECT_DATA_WAYPOINT wp = new SIMCONNECT_DATA_WAYPOINT();

                for (int i = 0; i < aircraft.aifp.waypoints.Count; i++)
                {
                    GeoLocation loc = aircraft.aifp.waypoints[i];
                    wp = new SIMCONNECT_DATA_WAYPOINT();
                    // Plan altitudes are sent as heights above ground, each with a requested
                    // speed.
                    wp.Flags = (uint)(SIMCONNECT_WAYPOINT_FLAGS.ALTITUDE_IS_AGL | SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED);
                    wp.Latitude = loc.Latitude;
                    wp.Longitude = loc.Longitude;
                    wp.Altitude = loc.Altitude;
                    wp.ktsSpeed = loc.AirSpeed;
                    waypoints.Add(wp);
                }

                // The final point over the landing pad has no AGL flag, so its altitude 0 is read
                // as sea level, with speed 0.
                wp = new SIMCONNECT_DATA_WAYPOINT();
                wp.Flags = (uint)(SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED);
                wp.Latitude = aircraft.helipadLoc.Latitude;
                wp.Longitude = aircraft.helipadLoc.Longitude;
                wp.Altitude = 0;
                wp.ktsSpeed = 0;
                waypoints.Add(wp);
                
                SIMCONNECT_DATA_WAYPOINT[] wa = new SIMCONNECT_DATA_WAYPOINT[waypoints.Count];

                int j = 0;
                if (Definitions.logCreates) Console.WriteLine(aircraft.callsign+ " wps:");
                foreach (SIMCONNECT_DATA_WAYPOINT swp in waypoints)
                {
                    if (j == wa.Length)
                    {
                        break;
                    }
                    wa[j++] = swp;
                    if (Definitions.logCreates)
                    {
                        double dist = GeoCalc.distanceFeet(new GeoLocation(swp.Latitude, swp.Longitude), aircraft.helipadLoc);
                        Console.WriteLine(" " + (j-1) +" "+ swp.Altitude + " " + swp.ktsSpeed +" "+ dist);
                    }
                }

                // SetDataOnSimObject takes an object array, so the waypoint structs are copied
                // into one.
                object[] wp_array = new object[wa.Length];
                wa.CopyTo(wp_array, 0);

                // Battery, strobe, beacon, nav lights, engine start and gear up are each sent with
                // value 1 before the waypoints, so the helicopter is ready when it starts moving.
                simconnect.TransmitClientEvent(aircraft.objectId, MainDialog.EVENTS.TOGGLE_MASTER_BATTERY_ALTERNATOR, 1, MainDialog.NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                simconnect.TransmitClientEvent(aircraft.objectId, MainDialog.EVENTS.STROBE_TOGGLE, 1, MainDialog.NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                simconnect.TransmitClientEvent(aircraft.objectId, MainDialog.EVENTS.BEACON_TOGGLE, 1, MainDialog.NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                simconnect.TransmitClientEvent(aircraft.objectId, MainDialog.EVENTS.NAV_TOGGLE, 1, MainDialog.NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                simconnect.TransmitClientEvent(aircraft.objectId, MainDialog.EVENTS.ENGINE_START, 1, MainDialog.NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                simconnect.TransmitClientEvent(aircraft.objectId, MainDialog.EVENTS.GEAR_UP, 1, MainDialog.NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                // Waypoints are sent last, after the events above.
                simconnect.SetDataOnSimObject(MainDialog.DEFINITIONS.AIWAYPOINTS, aircraft.objectId, 0, wp_array);
            }
        }

        /// <summary>
        /// Created and started in the constructor; stopped by _StopMe or a COMException in the tick
        /// handler.
        /// </summary>
        private Timer routeFinderTimer;

        /// <summary>
        /// Drains every finished route result on each tick and creates each aircraft as an enroute
        /// ATC aircraft at the matching flight plan position.
        /// </summary>
        private void RouteFinderTimer_Tick(System.Object sender, EventArgs e)
        {
            // Stopping here, rather than where _StopMe is set, keeps the timer from being touched
            // outside its own tick.
            if (this._StopMe)
            {
                routeFinderTimer.Stop();
                return;
            }
            else
            {
                AiAircraft aic;

                // Dispatch new aircraft.
                while (MainDialog.Instance._RouteResultQueue.TryDequeue(out aic))
                {
                    if (aic != null)
                    {
                        try
                        {
                            // An aircraft within 10 nautical miles of its departure starts at plan
                            // position 0, so it flies the whole plan.
                            double distToStart = GeoCalc.distanceFeet(aic.startLoc, new GeoLocation(aic.aifp.dplat, aic.aifp.dplon));
                            if (distToStart < (10 * Definitions.NmInFeet))
                            {
                                aic.aifp.fpPos = 0d;
                            }
                            else
                            {
                                // Farther away, the aircraft's position on the plan is computed so
                                // it starts mid-route instead of back at the departure.
                                aic.aifp.fpPos = aic.aifp.SetLocationOnFlightplan(aic.startLoc);
                            }

                            // Flight numbers that do not parse as integers fall back to 1.
                            int fNumber = 1;
                            try
                            {
                                fNumber = int.Parse(aic.flightnumber);
                            }
                            catch { }

                            string fltPlan = aic.aifp.writePlanToFile();
                            // The create request uses fpPos so the new ATC aircraft starts at that
                            // point of its plan.
                            simconnect.AICreateEnrouteATCAircraft(aic.title, aic.callsign, fNumber, fltPlan, aic.aifp.fpPos, false, MainDialog.DATA_REQUESTS.CREATE_SIMAI_AIRCRAFT);
                            // The plan is recorded; its count appears in the create log below.
                            flightPlanFiFo.Add(aic.aifp);
                            // Queued after the create call so assignIdToAi or HandleCreateError
                            // can match it with the answer.
                            MainDialog.Instance.createAiFIFO.Enqueue(aic);
                            if (Definitions.logCreates) Console.WriteLine("SimAi enroute enqueue: " + aic.callsign);
                          
                            // The state is set before the answer arrives.
                            aic.trafficState = TRAFFICSTATE.SIMAI_ENROUTE;
                            int fpPosInt = Convert.ToInt32(aic.aifp.fpPos);
                            // These distances feed only the log line below.
                            double distToOwn = GeoCalc.distanceFeet(MainDialog.Instance.userPosition, aic.startLoc);
                            double distToPrevious = GeoCalc.distanceFeet(new GeoLocation(aic.aifp.dplat, aic.aifp.dplon), aic.startLoc);
                            double distToNext = GeoCalc.distanceFeet(new GeoLocation(aic.aifp.dplat, aic.aifp.dplon), MainDialog.Instance.userPosition);
                            // For a position inside the plan, the distances use the waypoint
                            // before fpPos and the leg to the next one; past the last waypoint
                            // both use the arrival airport.
                            if (fpPosInt > 0)
                            {
                                if (fpPosInt < aic.aifp.waypoints.Count)
                                {
                                    GeoLocation prevWp = aic.aifp.waypoints[fpPosInt - 1];
                                    distToPrevious = GeoCalc.distanceFeet(prevWp, aic.startLoc);
                                    distToNext = GeoCalc.distanceFeet(prevWp, aic.aifp.waypoints[fpPosInt]);
                                }
                                else
                                {
                                    // Both values are computed against the arrival airport when
                                    // fpPos is at or beyond the waypoint count.
                                    distToPrevious = GeoCalc.distanceFeet(new GeoLocation(aic.aifp.aplat, aic.aifp.aplon), aic.startLoc);
                                    distToNext = GeoCalc.distanceFeet(new GeoLocation(aic.aifp.aplat, aic.aifp.aplon), aic.startLoc);
                                }
                            }

                            if (Definitions.logCreates) profile.logIt("CreatePlane: " + aic.icao24 + " " + aic.callsign + " " + aic.fromICAO.Substring(0, 4) + " " + aic.toICAO.Substring(0, 4) + " fppos: " + aic.aifp.fpPos + " in " + (aic.aifp.waypoints.Count + 2) + " cdist: " + Math.Round(distToNext / Definitions.NmInFeet, 0) + " adist: " + Math.Round(distToPrevious / Definitions.NmInFeet, 0) + " mydist: " + Math.Round(distToOwn / Definitions.NmInFeet, 0) + " alt: " + Math.Round(aic.startLoc.Altitude, 0) + " altfp: " + aic.aifp.cruiseAlt + " "+aic.title+" "+ aic.aifp.flightPlanFile);
                            MainDialog.Instance.AddToCreateLog("plan enroute <" + aic.title + "> <" + aic.callsign + "> <" + fltPlan + "> <" + aic.aifp.icaoDep + " - " + aic.aifp.icaoArr + "> <" + MainDialog.Instance.createAiFIFO.Count + "> <" + flightPlanFiFo.Count + "> <" + 1 + ">");

                        }
                        catch (System.Runtime.InteropServices.COMException)
                        {
                            // Connection lost, stop the timer
                            routeFinderTimer.Stop();
                        } catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the text before the first space when the string is longer than four characters,
        /// otherwise the trimmed string, for example "EDDF Frankfurt" gives "EDDF" and "KJFK "
        /// gives "KJFK"; null gives null.
        /// </summary>
        public string CutIcaoFromString(string icao)
        {
            // Null passes through, so GetAirport and the other callers receive null instead of an
            // exception.
            if (icao == null) return null;
            else if (icao.Length > 4 && icao.IndexOf(" ") > 0)
            {
                // A leading space (index 0) does not count, so such a string is only trimmed.
                return icao.Substring(0, icao.IndexOf(" ")).Trim();
            }
            else return icao.Trim();
        }

        /// <summary>
        /// Dispatch existing AI-aircraft in new live traffic mode
        /// </summary>
        /// <param name="newAc">AiAircraft object</param>
        public void RecreateAiAircraft(AiAircraft newAc)
        {
            // Live mode creates the aircraft again at its last known position; SIMAI mode sends it
            // through flight-plan dispatch; other modes do nothing.
            if (profile.mode == OPERATION_MODE.LIVE)
            {
                // The heading is the bearing from the original start point to the next waypoint,
                // not the aircraft's current heading.
                double bearing = GeoCalc.degreeBearing(newAc.startLoc, newAc.NextWaypoint);

                // Position, attitude, ground flag and speed come from currentLoc, the last
                // position reported for the aircraft.
                newAc.startLocation.Altitude = Math.Round(newAc.currentLoc.Altitude, 0);
                newAc.startLocation.Latitude = newAc.currentLoc.Latitude;
                newAc.startLocation.Longitude = newAc.currentLoc.Longitude;
                newAc.startLocation.Pitch = newAc.currentLoc.Pitch;
                newAc.startLocation.Bank = newAc.currentLoc.Bank;
                newAc.startLocation.Heading = bearing;
                newAc.startLocation.OnGround = Convert.ToUInt32(newAc.currentLoc.OnGround);
                newAc.startLocation.Airspeed = Convert.ToUInt32(newAc.currentLoc.AirSpeed);

                if (newAc.callsign == null) newAc.callsign = "N/A";
                if (newAc.callsign.Length > 10) newAc.callsign = newAc.callsign.Substring(0, 10);


                if (Definitions.logCreates)
                {
                    profile.logIt("rca<" + newAc.title + "> <" + newAc.callsign + ">");
                    profile.logIt(newAc.startLocation.Latitude + " " + newAc.startLocation.Longitude + " " + newAc.startLocation.Altitude + " " + newAc.startLocation.Airspeed + " " + newAc.startLocation.Heading);
                }
                MainDialog.Instance.AddToCreateLog("live 2 <" + newAc.title + "> <" + newAc.callsign + "> <" + newAc.startLocation.Latitude + " " + newAc.startLocation.Longitude + " " + newAc.startLocation.Altitude + " " + newAc.startLocation.Airspeed + " " + newAc.startLocation.Heading + ">");
                simconnect.AICreateNonATCAircraft(newAc.title, newAc.callsign, newAc.startLocation, MainDialog.DATA_REQUESTS.CREATE_LIVE_AIRCRAFT);
                MainDialog.Instance.createAiFIFO.Enqueue(newAc);
                if (Definitions.logCreates) Console.WriteLine("recreate enqueue: " + newAc.callsign);
            }

            // The flight-plan path may fail quietly; its return value is ignored here.
            if (profile.mode == OPERATION_MODE.SIMAI)
            {
                dispatchWithFlightPlan(newAc);
            }
        }

        /// <summary>
        /// Remove and dispatch an existing AI aircraft again in live traffic mode
        /// </summary>
        /// <param name="objectId">The SimConnect objectId of the Aircraft.</param>
        public void reDispatchAi(uint objectId)
        {
            // objectId must belong to a tracked aircraft, since the result is used without a null
            // check.
            AiAircraft newAc = getAiAircraft(objectId);

            // Removing first stops the data loops, frees the gates and drops the aircraft from its
            // list; the object is then created again from its start location.
            removeAI(newAc.objectId);
            // As in RecreateAiAircraft, the heading is the bearing from the start point to the
            // next waypoint.
            double bearing = GeoCalc.degreeBearing(newAc.startLoc, newAc.NextWaypoint);

            newAc.startLocation.Altitude = Math.Round(newAc.startLoc.Altitude, 0);
            newAc.startLocation.Latitude = newAc.startLoc.Latitude;
            newAc.startLocation.Longitude = newAc.startLoc.Longitude;
            newAc.startLocation.Pitch = newAc.startLoc.Pitch;
            newAc.startLocation.Bank = newAc.startLoc.Bank;
            newAc.startLocation.Heading = bearing;
            newAc.startLocation.OnGround = Convert.ToUInt32(newAc.startLoc.OnGround);
            newAc.startLocation.Airspeed = Convert.ToUInt32(newAc.startLoc.AirSpeed);
            if (Definitions.logCreates)
            {
                profile.logIt("<" + newAc.title + "> <" + newAc.callsign + ">");
                profile.logIt(newAc.startLocation.Latitude + " " + newAc.startLocation.Longitude + " " + newAc.startLocation.Altitude + " " + newAc.startLocation.Airspeed + " " + newAc.startLocation.Heading);
            }
            MainDialog.Instance.AddToCreateLog("live 3 <" + newAc.title + "> <" + newAc.callsign + "> <" + newAc.startLocation.Latitude + " " + newAc.startLocation.Longitude + " " + newAc.startLocation.Altitude + " " + newAc.startLocation.Airspeed + " " + newAc.startLocation.Heading + ">");
            // The new object id is set when createWaypointsForAi takes this aircraft off the
            // queue.
            simconnect.AICreateNonATCAircraft(newAc.title, newAc.callsign, newAc.startLocation, MainDialog.DATA_REQUESTS.CREATE_LIVE_AIRCRAFT);
            MainDialog.Instance.createAiFIFO.Enqueue(newAc);
            if (Definitions.logCreates) Console.WriteLine("redispatch enqueue: " + newAc.callsign);
        }

        /// <summary>
        /// Set AI-aircraft plans via flightplan or SetDataOnSimObject();
        /// </summary>
        /// <param name="objectId">The SimConnect objectId of the Aircraft.</param>
        /// <returns>Plan done</returns>
        //      LIVE TRAFFIC
        public string createWaypointsForAi(uint objectId)
        {
            AiAircraft ac;
            // The queue head is the aircraft whose live create request this answer belongs to; an
            // empty queue returns null and nothing is changed.
            if (MainDialog.Instance.createAiFIFO.TryDequeue(out ac))
            {
                // From here on the aircraft is addressed in SimConnect by this id.
                ac.objectId = objectId;
                // A successful create clears any earlier failure entry for the same icao24.
                if (UnableToCreate.ContainsKey(ac.icao24)) UnableToCreate.Remove(ac.icao24);

                if (Definitions.logCreates) Console.WriteLine("live dequeue "+ac.callsign);

                // The optional flight plan needs the object id set above, so it cannot move before
                // that line.
                if (profile.AddFlightInfo) SetFlightPlanForLiveAi(ac);

                MainDialog.nameStruct nameStruct = new MainDialog.nameStruct();
                // ATC id, airline name and flight number are cut to 10, 50 and 6 characters; null
                // values stay null.
                nameStruct.atcId = CutToLength(ac.callsign, 10);
                if (ac.airline != null && ac.airline.Name != null) nameStruct.atcAirline = CutToLength(ac.airline.Name, 50);
                // When long airline names are off, a short ATC airline name, if present, replaces
                // the full name in upper case.
                if (!profile.UseLongAirlineNames && ac.atcAirline != null && ac.atcAirline.Length > 0)
                    nameStruct.atcAirline = CutToLength(ac.atcAirline, 50).ToUpper();
                nameStruct.flightNumber = CutToLength(ac.flightnumber, 6);
                if (Definitions.logCreates)
                {
                    profile.logIt("<"+nameStruct.atcId+"><"+nameStruct.atcAirline+"><"+nameStruct.flightNumber+">");
                }

                // The names are written to the new object before its waypoints are sent.
                simconnect.SetDataOnSimObject(MainDialog.DEFINITIONS.ACNAME, objectId, 0, nameStruct);

                liveAI.Add(ac);
                // Mode 0 is used for live creations; assignIdToAi passes 1.
                MainDialog.Instance.RemoveFromCreateBuffer(ac.icao24, 0);
                // Parked aircraft get no waypoints, so they stay where they were created.
                if (ac.trafficState != TRAFFICSTATE.PARKED) SendWaypointsToPlane(ac);
                
                // Force data request
                int dataRequestOffset = GetFreeDataRequestOffset();
                // The aircraft is polled once per second only if a free request id up to 2999
                // exists.
                if (!(dataRequestOffset == -1))
                {
                    ac.baseDataRequest = MainDialog.DATA_REQUESTS.NATIVE_AI_DATA_BASE;
                    ac.dataRequestOffset = dataRequestOffset;
                    simconnect.RequestDataOnSimObject(
                                    ac.boundDataRequest(),
                                    MainDialog.DEFINITIONS.AI_DATASTRUCT,
                                    ac.objectId,
                                    SIMCONNECT_PERIOD.SECOND,
                                    0,
                                    0,
                                    0,
                                    0);
                    ac.boundDefinition = MainDialog.DEFINITIONS.AI_DATASTRUCT;
                }
                // The icao24 of the aircraft now bound to objectId is returned.
                return ac.icao24;
            }
            else
                return null;
        }

        /// <summary>
        /// Associate a callsign of Live Traffic to an SimAi objectId
        /// </summary>
        /// <param name="objectId">The SimConnect objectId of the Aircraft.</param>
        public string assignIdToAi(uint objectId)
        {
            AiAircraft aiac;
            // Pairs an answer for a SimAI create request with the queue head; an empty queue
            // returns null.
            if (MainDialog.Instance.createAiFIFO.TryDequeue(out aiac))
            {
                if (Definitions.logCreates) Console.WriteLine("SimAi dequeue " + aiac.callsign);
                aiac.objectId = objectId;
                // A successful create clears any earlier failure entry for this icao24.
                if (UnableToCreate.ContainsKey(aiac.icao24)) UnableToCreate.Remove(aiac.icao24);
                MainDialog.nameStruct nameStruct = new MainDialog.nameStruct();
                nameStruct.atcId = CutToLength(aiac.callsign, 10);
                // CutToLength passes a null airline name through unchanged.
                if (aiac.airline != null) nameStruct.atcAirline = CutToLength(aiac.airline.Name, 50);
                if (!profile.UseLongAirlineNames && aiac.atcAirline != null && aiac.atcAirline.Length > 0)
                    nameStruct.atcAirline = CutToLength(aiac.atcAirline, 50).ToUpper();
                nameStruct.flightNumber = CutToLength(aiac.flightnumber, 6);
                if (Definitions.logCreates)
                {
                    profile.logIt("<" + nameStruct.atcId + "><" + nameStruct.atcAirline + "><" + nameStruct.flightNumber + ">");
                }

                simconnect.SetDataOnSimObject(MainDialog.DEFINITIONS.ACNAME, objectId, 0, nameStruct);
                if (Definitions.logCreates) profile.logIt("Assigned "+aiac.callsign+" to " + aiac.icao24);
                // Mode 1 marks this as a SimAI creation when removing the aircraft from
                // MainDialog's create buffer.
                MainDialog.Instance.RemoveFromCreateBuffer(aiac.icao24, 1);

                // SimAI aircraft fly their own flight plan, so no waypoints are sent here, unlike
                // createWaypointsForAi.
                liveAI.Add(aiac);

                // Force data request
                int dataRequestOffset = GetFreeDataRequestOffset();
                if (!(dataRequestOffset == -1))
                {
                    aiac.baseDataRequest = MainDialog.DATA_REQUESTS.NATIVE_AI_DATA_BASE;
                    aiac.dataRequestOffset = dataRequestOffset;
                    simconnect.RequestDataOnSimObject(
                                    aiac.boundDataRequest(),
                                    MainDialog.DEFINITIONS.AI_DATASTRUCT,
                                    aiac.objectId,
                                    SIMCONNECT_PERIOD.SECOND,
                                    0,
                                    0,
                                    0,
                                    0);
                    aiac.boundDefinition = MainDialog.DEFINITIONS.AI_DATASTRUCT;
                }
                return aiac.icao24;
            }
            else
                return null;
        }
        
        /// <summary>
        /// Wrapper for sending a waypoint to an AI-aircraft specified via the objectId.
        /// </summary>
        /// <param name="objectId">The SimConnect objectId of the Aircraft.</param>
        /// <param name="point">The waypoint.</param>
        public void SendSingleWaypointToPlane(uint objectId, GeoLocation point)
        {
            // Sends one ground waypoint: the altitude is read as height above ground and the
            // point's airspeed as the requested speed.
            SIMCONNECT_DATA_WAYPOINT[] wa = new SIMCONNECT_DATA_WAYPOINT[1];
            SIMCONNECT_DATA_WAYPOINT wa0 = new SIMCONNECT_DATA_WAYPOINT();
            wa0.Flags = (uint)SIMCONNECT_WAYPOINT_FLAGS.ON_GROUND | (uint)SIMCONNECT_WAYPOINT_FLAGS.ALTITUDE_IS_AGL | (uint)SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED;
            wa0.Altitude = point.Altitude;
            wa0.Latitude = point.Latitude;
            wa0.Longitude = point.Longitude;
            wa0.ktsSpeed = point.AirSpeed;
            wa[0] = wa0;
            // SetDataOnSimObject takes an object array, so the single struct is boxed into one.
            object[] wa_array = new object[wa.Length];
            wa.CopyTo(wa_array, 0);

            simconnect.SetDataOnSimObject(MainDialog.DEFINITIONS.AIWAYPOINTS, objectId, 0, wa_array);
        }

        /// <summary>
        ///  Sends waypoints for taxiing AI-aircraft specified via their objectId.
        /// </summary>
        /// <param name="objectId">The SimConnect objectId of the Aircraft.</param>
        public void SendTaxiInWaypointsToPlane(uint objectId, List<GeoLocation> route, double distToStart, double turnOffDegrees)
        {
            // Turns a taxi route into ground waypoints with speeds that fall as the aircraft nears
            // the end; an empty route sends an empty list.
            List<SIMCONNECT_DATA_WAYPOINT> waypoints = new List<SIMCONNECT_DATA_WAYPOINT>();

            int i = 0;

            foreach (GeoLocation point in route)
            {
                SIMCONNECT_DATA_WAYPOINT wp = new SIMCONNECT_DATA_WAYPOINT();
                wp.Flags = (uint)(SIMCONNECT_WAYPOINT_FLAGS.ON_GROUND | SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED);
                wp.Altitude = 0;
                wp.Latitude = point.Latitude;
                wp.Longitude = point.Longitude;
                // The first waypoint sets the speed leaving the runway.
                if (i == 0)
                {
                    // 25 knots when the aircraft is under 2500 feet from the start or must turn
                    // more than 45 degrees, otherwise 50 knots.
                    if (distToStart < 2500 || turnOffDegrees > 45)
                    {
                        wp.ktsSpeed = 25;
                    }
                    else
                    {
                        wp.ktsSpeed = 50;
                    }
                }
                else
                {
                    // Later waypoints slow by distance to the last point of the route: 20 knots
                    // normally, 10 knots inside 600 feet, 5 knots inside 200 feet, including the
                    // last point itself.
                    double distToDest = GeoCalc.distanceFeet(point, route[route.Count - 1]);
                    if (distToDest < 600)
                    {
                        wp.ktsSpeed = 10;
                        if (distToDest < 200)
                        {
                            wp.ktsSpeed = 5;
                        }
                    }
                    else
                    {
                        wp.ktsSpeed = 20;
                    }
                }
                waypoints.Add(wp);
                i++;
            }

            // The list becomes an array and then an object array because SetDataOnSimObject takes
            // object data.
            SIMCONNECT_DATA_WAYPOINT[] wa = new SIMCONNECT_DATA_WAYPOINT[waypoints.Count];

            int j = 0;
            foreach (SIMCONNECT_DATA_WAYPOINT swp in waypoints)
            {
                wa[j++] = swp;
            }

            object[] wa_array = new object[wa.Length];
            wa.CopyTo(wa_array, 0);

            simconnect.SetDataOnSimObject(MainDialog.DEFINITIONS.AIWAYPOINTS, objectId, 0, wa_array);
        }

        /// <summary>
        /// General call SetDataOnSimObject for Live Traffic AI.
        /// </summary>
        /// <param name="aiac">The AiAircraft object.</param>
        public void SendWaypointsToPlane(AiAircraft aiac)
        {
            // Sending waypoints resets obsoleteCount.
            aiac.obsoleteCount = 0;
            // During takeoff and enroute, a next waypoint below 1500 is not sent at all.
            if (aiac.trafficState == TRAFFICSTATE.TAKEOFF || aiac.trafficState == TRAFFICSTATE.ENROUTE)
            {
                if (aiac.nextWaypoint.Altitude < 1500)
                {
                    return;
                }
            }
            // After touchdown is set, and during taxi in, this method sends nothing; taxi
            // waypoints come from SendTaxiInWaypointsToPlane.
            if (aiac.trafficState != TRAFFICSTATE.TOUCHDOWN_SET && aiac.trafficState != TRAFFICSTATE.TAXI_IN)
            {
                List<SIMCONNECT_DATA_WAYPOINT> waypoints = new List<SIMCONNECT_DATA_WAYPOINT>();

                // This branch runs once per landing: it ends by moving the state to TOUCHDOWN_SET,
                // which the check above then excludes.
                if (aiac.trafficState == TRAFFICSTATE.TOUCHDOWN_PREPARED)
                {
                    // Do a PreTouchDown alignment

                    // difference between runway heading and bearing to touchdown
                    double planeToTouchDownAngle = GeoCalc.degreeBearing(aiac.currentLoc, aiac.runwayPoint.MyLocation);
                    double distance = GeoCalc.distanceFeet(aiac.currentLoc, aiac.runwayPoint.MyLocation);
                    double angle = GeoCalc.GetAngleBetween(aiac.runwayPoint.heading, planeToTouchDownAngle);

                    double initialBearing = aiac.currentLoc.Heading;

                    // The alignment point is searched for only when the aircraft is more than
                    // 12000 feet from the touchdown point.
                    if (distance > 12000)
                    {
                        // Point is more than 12000ft away from touchdown, this means we test if a bearing change will help
                        // to get more in line
                        if (angle > 0)
                        {
                            // Clockwise
                            initialBearing = planeToTouchDownAngle + 15;
                            // The test course is the bearing to touchdown turned 15 degrees toward
                            // the side given by the angle, wrapped into 0 to 360, for example 355
                            // + 15 gives 10.
                            if (initialBearing > 360) initialBearing -= 360;
                        }
                        else
                        {
                            // The other side subtracts 15, for example 5 - 15 gives 350.
                            initialBearing = planeToTouchDownAngle - 15;
                            if (initialBearing < 0) initialBearing += 360;
                        }

                        // The search walks along the test course in 50-foot steps.
                        double distToPoint = 50;
                        GeoLocation p = GeoCalc.FindPointAtDistanceFrom(aiac.currentLoc, initialBearing, distToPoint / Definitions.NmInFeet);
                        double newDegreeTouchDown = GeoCalc.degreeBearing(p, aiac.runwayPoint.MyLocation);
                        double oldDegreeTouchDown = newDegreeTouchDown;

                        // Starting with newAngle 360 and oldAngle 0 makes the loop run at least
                        // once.
                        double newAngle = 360;
                        double oldAngle = 0;

                        // The walk continues while each step brings the bearing to touchdown
                        // closer to the runway heading, and stops at 6000 feet.
                        while (newAngle > oldAngle && distToPoint < 6000)
                        {
                            oldDegreeTouchDown = newDegreeTouchDown;
                            // newAngle is the misalignment at the previous point and oldAngle the
                            // misalignment at the new point; the loop stops once the new point is
                            // no better.
                            newAngle = Math.Abs(GeoCalc.GetAngleBetween(oldDegreeTouchDown, aiac.runwayPoint.heading));

                            distToPoint += 50;
                            p = GeoCalc.FindPointAtDistanceFrom(aiac.currentLoc, initialBearing, distToPoint / Definitions.NmInFeet);
                            newDegreeTouchDown = GeoCalc.degreeBearing(p, aiac.runwayPoint.MyLocation);
                            oldAngle = Math.Abs(GeoCalc.GetAngleBetween(newDegreeTouchDown, aiac.runwayPoint.heading));
                        }

                        // The intermediate waypoint is added only if the best point is more than
                        // 600 feet away.
                        double distOnGround = GeoCalc.distanceFeet(aiac.currentLoc, p);
                        if (distOnGround > 600)
                        {
                            SIMCONNECT_DATA_WAYPOINT owp = new SIMCONNECT_DATA_WAYPOINT();
                            // The intermediate point asks SimConnect to compute the vertical
                            // speed, and the current airspeed is kept.
                            owp.Flags = (uint)(SIMCONNECT_WAYPOINT_FLAGS.COMPUTE_VERTICAL_SPEED | SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED);
                            owp.Latitude = p.Latitude;
                            owp.Longitude = p.Longitude;

                            double metersPerSecond = (aiac.currentLoc.AirSpeed / 60) * Definitions.NmInFeet;

                            double secsToThere = distOnGround / metersPerSecond;

                            // The point's altitude is lowered by 650 for each second of the
                            // estimated flight to it, rounded to a whole number.
                            owp.Altitude = Math.Round(p.Altitude - (secsToThere * 650), 0);
                            owp.ktsSpeed = aiac.currentLoc.AirSpeed;
                            waypoints.Add(owp);
                        }
                    }

                    // Setting the state here stops the alignment from being repeated on later
                    // calls.
                    aiac.trafficState = TRAFFICSTATE.TOUCHDOWN_SET;
                }

                // The aircraft's next waypoint is always last, after any alignment point.
                waypoints.Add(aiac.nextWaypoint);

                SIMCONNECT_DATA_WAYPOINT[] wa = new SIMCONNECT_DATA_WAYPOINT[waypoints.Count];

                int i = 0;
                foreach (SIMCONNECT_DATA_WAYPOINT swp in waypoints)
                {
                    wa[i++] = swp;
                }

                // SetDataOnSimObject takes an object array, so the structs are copied into one.
                object[] wa_array = new object[wa.Length];
                wa.CopyTo(wa_array, 0);

                simconnect.SetDataOnSimObject(MainDialog.DEFINITIONS.AIWAYPOINTS, aiac.objectId, 0, wa_array);
            }
        }

        /// <summary>
        /// LEGACY - Used for position based movements.
        /// </summary>
        private void SlewToPositionTaxi(GeoLocation oldPos, GeoLocation newPos, uint objectId, double passedSeconds, double altAboveGround, bool backwardAllowed)
        {
            // Older slew control for taxiing: turns the gap between two positions into heading and
            // forward slew rates sent as client events.
            double distance = GeoCalc.distanceFeet(oldPos.Latitude, oldPos.Longitude, newPos.Latitude, newPos.Longitude);

            // if new_pitch is greater than old_pitch then pitch decreases, and vice versa.
            double bankChange = GeoCalc.GetAngleBetweenRadians(newPos.Bank, oldPos.Bank);

            // Bank, pitch and altitude rates are derived the same way as in
            // SlewToPositionBinPlayback: change per second, scaled, square-rooted, compressed by
            // LinearizeRate and negated when positive.
            double bankrate = bankChange / passedSeconds;
            int bankrateInt = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(bankrate * 11240000))));

            if (bankrate > 0) bankrateInt *= -1;

            // if new_pitch is greater than old_pitch then pitch decreases, and vice versa.
            double pitchChange = GeoCalc.GetAngleBetweenRadians(newPos.Pitch, oldPos.Pitch);

            double pitchrate = pitchChange / passedSeconds;
            int pitchrateInt = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(pitchrate * 11240000))));
            if (pitchrate > 0) pitchrateInt *= -1;

            double altChange = newPos.Altitude - oldPos.Altitude;

            double altrate = altChange / passedSeconds;
            int altrateInt = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(altrate * Definitions.FeetInMeters * 3084000))));
            if (altrate > 0) altrateInt *= -1;

            // The early exit applies only when the altitude rate is zero or negative or the
            // aircraft is above ground.
            if (altrateInt <= 0 || altAboveGround > 0)
            {
                if (distance < 0)
                {
                    simconnect.TransmitClientEvent(
                        objectId,
                        MainDialog.EVENTS.AXIS_SLEW_HEADING_SET,
                        EncodeInt(0),
                        MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW,
                        SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    simconnect.TransmitClientEvent(
                        objectId,
                        MainDialog.EVENTS.AXIS_SLEW_HEADING_SET,
                        EncodeInt(0),
                        MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW,
                        SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                    simconnect.TransmitClientEvent(
                        objectId,
                        MainDialog.EVENTS.AXIS_SLEW_AHEAD_SET,
                        EncodeInt(0),
                        MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW,
                        SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    return;
                }
            }

            // The wanted heading is the bearing from the old to the new position, compared with
            // the current heading.
            double bearing = GeoCalc.bearing(oldPos.Latitude, oldPos.Longitude, newPos.Latitude, newPos.Longitude);
            double headingDiffAbsWanted = GeoCalc.heading_delta(bearing, oldPos.Heading);

            double headingrate = headingDiffAbsWanted / passedSeconds;
            // The heading rate is capped at 0.5 either way before scaling.
            headingrate = limitValueMax(headingrate, 0.5);

            // Example: a rate of 0.1 gives sqrt(0.1 * 11240000), about 1060, which is below 10000
            // and so unchanged, then negated to -1060 because the rate is positive.
            int headingrateInt = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(headingrate * 11240000))));
            if (headingrate > 0) headingrateInt *= -1;

            simconnect.TransmitClientEvent(
                objectId,
                MainDialog.EVENTS.AXIS_SLEW_HEADING_SET,
                EncodeInt(headingrateInt),
                MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW,
                SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

            int forwardrateInt;
            // When the heading error exceeds 0.8, forward and sideways movement are both set to 0
            // so the aircraft turns on the spot.
            if (Math.Abs(headingDiffAbsWanted) > 0.8)
            {
                // "Simple" case: there are large turns -> limit linear movement
                forwardrateInt = 0;
                simconnect.TransmitClientEvent(
                    objectId,
                    MainDialog.EVENTS.AXIS_SLEW_AHEAD_SET,
                    EncodeInt(forwardrateInt),
                    MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW,
                SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                simconnect.TransmitClientEvent(
                    objectId,
                    MainDialog.EVENTS.AXIS_SLEW_SIDEWAYS_SET,
                    EncodeInt(forwardrateInt),
                    MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW,
                SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            }
            else
            {
                // Otherwise the forward rate follows distance per second, scaled and square-rooted
                // like the other axes.
                double forwardrate = distance / passedSeconds;
                forwardrateInt = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(forwardrate * Definitions.FeetInMeters * 45678))));
                // A negative forward rate is reversed only when backward movement is allowed,
                // otherwise it becomes 0.
                if (forwardrate < 0)
                {
                    if (backwardAllowed)
                    {
                        forwardrateInt = -1 * forwardrateInt;
                    }
                    else
                    {
                        forwardrateInt = 0;
                    }

                }

                simconnect.TransmitClientEvent(
                    objectId,
                    MainDialog.EVENTS.AXIS_SLEW_AHEAD_SET,
                    EncodeInt(forwardrateInt),
                    MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW,
                    SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                // Sideways slew is always zeroed while taxiing.
                forwardrateInt = 0;
                simconnect.TransmitClientEvent(
                    objectId,
                    MainDialog.EVENTS.AXIS_SLEW_SIDEWAYS_SET,
                    EncodeInt(forwardrateInt),
                    MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW,
                SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            }
        }

        /// <summary>
        /// Clamps the magnitude to posLimit and keeps the sign: 0.7 gives 0.5 and -0.9 gives -0.5
        /// for a limit of 0.5, while 0.3 stays 0.3.
        /// </summary>
        private double limitValueMax(double value, double posLimit)
        {
            if (value >= 0)
            {
                if (value > posLimit) return posLimit;
            }
            else
            {
                if (Math.Abs(value) > posLimit) return (-1 * posLimit);
            }
            return value;
        }

        /// <summary>
        /// Raises the magnitude to at least posLimit and keeps the sign: 0.1 and 0 give 0.5, -0.1
        /// gives -0.5 for a limit of 0.5, while 0.8 stays 0.8.
        /// </summary>
        private double limitValueMin(double value, double posLimit)
        {
            if (value >= 0)
            {
                if (value < posLimit) return posLimit;
            }
            else
            {
                if (Math.Abs(value) < posLimit) return (-1 * posLimit);
            }
            return value;
        }

        /// <summary>
        /// Slew AI aircraft to new position (Playback using converted bin files)
        /// </summary>
        /// <returns>Sets rates and starts movement.</returns>
        private void SlewToPositionBinPlayback(GeoLocation oldPos, GeoLocation newPos, uint objectId,
            double passedSeconds, SlewDataset retSet, double altAboveGround, bool backwardAllowed)
        {
            // Any exception inside is logged and not passed on, so a failed step leaves retSet
            // with whichever rates were already stored.
            try
            {
                // The old and new positions come from consecutive samples of the recording;
                // passedSeconds is the time between them and must not be 0.
                double distance = GeoCalc.distanceFeet(oldPos.Latitude, oldPos.Longitude, newPos.Latitude, newPos.Longitude);

                string dbg = "sec: " + passedSeconds + " dist: " + distance + " rate: " + (distance / passedSeconds);

                // if new_pitch is greater than old_pitch then pitch decreases, and vice versa.
                double bankChange = GeoCalc.GetAngleBetweenRadians(newPos.Bank, oldPos.Bank);

                // Bank rate in radians per second, scaled by 11240000, square-rooted and
                // compressed; the sign is flipped for positive rates.
                double bankrate = bankChange / passedSeconds;
                int bankrateInt = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(bankrate * 11240000))));
                if (bankrate > 0) bankrateInt *= -1;

                // retSet keeps each last sent rate so the next call can average and dampen against
                // it.
                retSet.bankrate = bankrateInt;

                simconnect.TransmitClientEvent(
                    objectId,
                    MainDialog.EVENTS.AXIS_SLEW_BANK_SET,
                    EncodeInt(retSet.bankrate),
                    MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW,
                    SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                // if new_pitch is greater than old_pitch then pitch decreases, and vice versa.
                double pitchChange = GeoCalc.GetAngleBetweenRadians(newPos.Pitch, oldPos.Pitch);

                double pitchrate = pitchChange / passedSeconds;
                int pitchrateInt = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(pitchrate * 11240000))));
                if (pitchrate > 0) pitchrateInt *= -1;
                // Beyond 90 degrees of bank either way (pi/2 radians) the pitch rate is reversed,
                // since the aircraft is inverted.
                if (Math.Abs(newPos.Bank) > 1.5707963267948966) pitchrateInt *= -1;

                retSet.pitchrate = pitchrateInt;

                simconnect.TransmitClientEvent(
                    objectId,
                    MainDialog.EVENTS.AXIS_SLEW_PITCH_SET,
                    EncodeInt(retSet.pitchrate),
                    MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW,
                    SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                double altChange = newPos.Altitude - oldPos.Altitude;

                // The altitude rate uses the factor FeetInMeters * 3084000 before the square root.
                double altrate = altChange / passedSeconds;
                int altrateInt = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(altrate * Definitions.FeetInMeters * 3084000))));
                // Climbs of more than 5 in one step are averaged with earlier values, weighted by
                // the VerticalAccuracy setting; smaller changes reset the average to the current
                // value.
                if (altChange > 5)
                {
                    altrateInt = retSet.AverageValue(retSet.dampenVertical, altrateInt, profile.VerticalAccuracy);
                }
                else
                {
                    retSet.ClearAverage(retSet.dampenVertical, altrateInt);
                }

                // The sign is flipped after averaging so that climbs are sent as negative slew
                // values.
                if (altrate > 0) altrateInt *= -1;
                // DampenRate shrinks the new value when it reverses direction against the last one
                // sent.
                retSet.altrate = DampenRate(retSet.altrate, altrateInt);

                // A climb (zero or negative value after the flip) is always sent; a descent is
                // sent only while the aircraft is above ground, so it never slews below it.
                if (altrateInt <= 0 || altAboveGround > 0)
                    simconnect.TransmitClientEvent(
                        objectId,
                        MainDialog.EVENTS.AXIS_SLEW_ALT_SET,
                        EncodeInt(retSet.altrate),
                        MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW,
                        SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                // The heading rate follows the change of heading between samples, not the
                // direction of travel.
                double headingDiffAbs = GeoCalc.heading_delta(newPos.Heading, oldPos.Heading);
                double headingrate = headingDiffAbs / passedSeconds;
                int headingrateInt = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(headingrate * 11240000))));
                if (headingrate > 0) headingrateInt *= -1;

                retSet.headingrate = headingrateInt;

                simconnect.TransmitClientEvent(
                    objectId,
                    MainDialog.EVENTS.AXIS_SLEW_HEADING_SET,
                    EncodeInt(retSet.headingrate),
                    MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW,
                    SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                // Linear Movement
                double bearing = GeoCalc.bearing(oldPos.Latitude, oldPos.Longitude, newPos.Latitude, newPos.Longitude);
                // The gap between the direction of travel and the new heading splits the distance
                // into forward and sideways parts with cosine and sine.
                double currentheadingDiffAbs = GeoCalc.heading_delta(bearing, newPos.Heading);

                double forward = Math.Cos(currentheadingDiffAbs) * distance;
                double sideways = Math.Sin(currentheadingDiffAbs) * distance;

                // Forward
                double forwardrate = forward / passedSeconds;
                int forwardrateInt = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(forwardrate * Definitions.FeetInMeters * 45678))));

                // Add damping
                forwardrateInt = retSet.AverageValue(retSet.dampenForward, forwardrateInt, profile.ForwardAccuracy);
                // Backward movement is kept only when allowed, otherwise forward speed becomes 0.
                if (forward < 0)
                {
                    if (backwardAllowed)
                    {
                        forwardrateInt = -1 * forwardrateInt;
                    }
                    else
                    {
                        forwardrateInt = 0;
                    }

                }
                // The damped forward rate is stored and then sent.
                retSet.forwardrate = DampenRate(retSet.forwardrate, forwardrateInt);
                dbg += " rate: " + retSet.forwardrate;
                simconnect.TransmitClientEvent(
                    objectId,
                    MainDialog.EVENTS.AXIS_SLEW_AHEAD_SET,
                    EncodeInt(retSet.forwardrate),
                    MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW,
                    SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                // Sideways
                double sidewaysrate = sideways / passedSeconds;
                int sidewaysrateInt = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(sidewaysrate * Definitions.FeetInMeters * 45678))));

                // Add damping
                sidewaysrateInt = retSet.AverageValue(retSet.dampenSideways, sidewaysrateInt, profile.SidewaysAccuracy);
                // Positive sideways rates are sent as negative values, like the other axes.
                if (sidewaysrate > 0) sidewaysrateInt *= -1;
                // Sideways reversals are dampened like the other axes.
                retSet.sidewaysrate = DampenRate(retSet.sidewaysrate, sidewaysrateInt);
                simconnect.TransmitClientEvent(
                    objectId,
                    MainDialog.EVENTS.AXIS_SLEW_SIDEWAYS_SET,
                    EncodeInt(retSet.sidewaysrate),
                    MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW,
                    SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            }
            catch (Exception ex)
            {
                // The log carries the message and stack trace; no event is retried.
                profile.logIt("SlewToPositionBinPlayback " + ex.Message+" "+ex.StackTrace);
            }
        }

        /// <summary>
        /// Encodes negative integer number to 4 bytes for SimConnect.
        /// </summary>
        /// <param name="val">Negative integer number.</param>
        /// <returns>4 Byte unsigned integer number.</returns>
        private uint EncodeInt(int val)
        {
            // Values are clamped to plus or minus 16383 first, so 20000 becomes 16383.
            if (val > 16383) val = 16383;
            if (val < -16383) val = -16383;
            // Non-negative values are sent unchanged.
            if (val >= 0) {
                return Convert.ToUInt32(val);
            }
            // Negative values land in the top of the unsigned range, for example -100 gives
            // 4294967195.
            return Convert.ToUInt32(4294967295 + val); // encode -x as 32 bit 2-complement
        }

        /// <summary>
        /// Returns the new rate unchanged unless it points the other way from the old one and both
        /// are non-zero.
        /// </summary>
        private int DampenRate(int rate1, int rate2)
        {
            // On a reversal the new rate is multiplied by 1 over the gap, for example old -200 and
            // new 300 give 300 / 500 = 0.6, which rounds to 1, so the reversal starts almost from
            // standstill.
            if (rate1 < 0 && rate2 > 0)
            {
                double weight = 1d / (rate2 - rate1);
                if (weight > 1) weight = 0.15;
                return Convert.ToInt32(rate2 * weight);
            }
            else if (rate1 > 0 && rate2 < 0)
            {
                double weight = 1d / (rate1 - rate2);
                if (weight > 1) weight = 0.15;
                return Convert.ToInt32(rate2 * weight);
            }
            // Same signs, or either value 0, pass the new rate through.
            return rate2;
        }

        /// <summary>
        /// Above 10000 only a fifth of the excess is kept: 15000 becomes 10000 + 5000 * 0.2 =
        /// 11000.
        /// </summary>
        private int LinearizeRate(int rate)
        {
            // Rates up to 10000, and all negative rates, are returned unchanged.
            if (rate > 10000)
            {
                double top = rate - 10000;
                top = 10000 + top * 0.2;
                return Convert.ToInt32(top);
            }
            return rate;
        }

        /// <summary>
        /// Returns the AiAircraft object specified via the SimConnect objectId.
        /// </summary>
        /// <param name="objectId">The SimConnect objectId of the Aircraft.</param>
        /// <returns>AiAircraft object.</returns>
        public AiAircraft getAiAircraft(uint objectId)
        {
            // The lists are searched in the order live, static, offline, and the first match wins.
            foreach (AiAircraft ac in liveAI)
            {
                if (ac.objectId == objectId)
                {
                    return ac;
                }
            }
            // Aircraft made static keep their object id, so they can still be found here.
            foreach (AiAircraft ac in staticAircraft)
            {
                if (ac.objectId == objectId)
                {
                    return ac;
                }
            }
            foreach (AiAircraft ac in offlineTraffic)
            {
                if (ac.objectId == objectId)
                {
                    return ac;
                }
            }
            // Null means the id belongs to no tracked aircraft; reDispatchAi relies on a non-null
            // result.
            return null;
        }

        /// <summary>
        /// Returns the AiAircraft object specified via the SimConnect icao id.
        /// </summary>
        /// <param name="icao24">The icao24 value of the Aircraft.</param>
        /// <returns>AiAircraft object.</returns>
        public AiAircraft getAiAircraft(string icao24)
        {
            // This overload searches only live and static aircraft; offline traffic is never
            // matched by icao24.
            foreach (AiAircraft ac in liveAI)
            {
                if (ac.icao24.Equals(icao24))
                {
                    return ac;
                }
            }
            foreach (AiAircraft ac in staticAircraft)
            {
                if (ac.icao24.Equals(icao24))
                {
                    return ac;
                }
            }
            // Null when no live or static aircraft has this icao24.
            return null;
        }

        /// <summary>
        /// Removes all aircraft by SimConnect objectId and clears lists.
        /// </summary>
        public void RemoveAllAi()
        {
            // For each live aircraft the periodic data request is stopped, if one is bound, before
            // the object is removed, so no data arrives for a removed id.
            foreach (AiAircraft ac in liveAI)
            {
                if ((int)ac.boundDataRequest() != 0) simconnect.RequestDataOnSimObject(
                                ac.boundDataRequest(),
                                ac.boundDefinition,
                                ac.objectId,
                                SIMCONNECT_PERIOD.NEVER,
                                0,
                                0,
                                0,
                                0);

                // Removal is requested without waiting for its result; the list is cleared right
                // after the loop.
                simconnect.AIRemoveObject(ac.objectId, MainDialog.DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
            }
            // The list is cleared only after the loop, because removing during foreach would break
            // the enumeration.
            liveAI.Clear();
            foreach (AiAircraft ac in staticAircraft)
            {
                if ((int)ac.boundDataRequest() != 0) simconnect.RequestDataOnSimObject(
                                ac.boundDataRequest(),
                                ac.boundDefinition,
                                ac.objectId,
                                SIMCONNECT_PERIOD.NEVER,
                                0,
                                0,
                                0,
                                0);
                simconnect.AIRemoveObject(ac.objectId, MainDialog.DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
            }
            staticAircraft.Clear();
            foreach (AiAircraft ac in offlineTraffic)
            {
                if ((int)ac.boundDataRequest() != 0)
                    simconnect.RequestDataOnSimObject(
                                        ac.boundDataRequest(),
                                        ac.boundDefinition,
                                        ac.objectId,
                                        SIMCONNECT_PERIOD.NEVER,
                                        0,
                                        0,
                                        0,
                                        0);

                // An offline aircraft's chaser is stopped and removed only when its loop request
                // is set and its id is neither 0 nor Definitions.createId.
                if ((int)ac.chaserLoopRequest != 0 &&
                    ac.chaserObjectId != 0 &&
                    ac.chaserObjectId != Definitions.createId)
                {

                    simconnect.RequestDataOnSimObject(
                    ac.chaserLoopRequest,
                    MainDialog.DEFINITIONS.AC_POSITIONSTRUCT,
                    ac.chaserObjectId,
                    SIMCONNECT_PERIOD.NEVER,
                    0,
                    0,
                    0,
                    0);
                    simconnect.AIRemoveObject(ac.chaserObjectId, MainDialog.DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
                }

                // The offline aircraft itself is removed after its chaser.
                simconnect.AIRemoveObject(ac.objectId, MainDialog.DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
            }
            // All three lists are empty afterwards.
            offlineTraffic.Clear();
        }

        /// <summary>
        /// Takes the aircraft with this id out of whichever list holds it, stops its data requests,
        /// removes its chaser and frees its gates, without removing the object itself; removeAI
        /// adds the removal.
        /// </summary>
        public void StopDataLoops(uint objectId)
        {
            AiAircraft ac = null;

            // The first list holding the id wins; later lists are searched only when nothing has
            // been found yet.
            foreach (AiAircraft airc in liveAI)
            {
                if (airc.objectId == objectId)
                {
                    ac = airc;
                    // The break right after Remove leaves the foreach before the changed list is
                    // enumerated again.
                    liveAI.Remove(airc);
                    break;
                }
            }

            if (ac == null)
            {
                foreach (AiAircraft airc in staticAircraft)
                {
                    if (airc.objectId == objectId)
                    {
                        ac = airc;
                        staticAircraft.Remove(airc);
                        break;
                    }
                }
            }

            if (ac == null)
            {
                foreach (AiAircraft airc in offlineTraffic)
                {
                    if (airc.objectId == objectId)
                    {
                        ac = airc;
                        offlineTraffic.Remove(airc);
                        break;
                    }
                }
            }

            // An unknown id does nothing.
            if (ac != null)
            {
                // The data request is stopped under the original objectId with the definition
                // recorded when it was bound.
                if ((int)ac.boundDataRequest() != 0) simconnect.RequestDataOnSimObject(
                                ac.boundDataRequest(),
                                ac.boundDefinition,
                                objectId,
                                SIMCONNECT_PERIOD.NEVER,
                                0,
                                0,
                                0,
                                0);

                // Same chaser rule as in RemoveAllAi: a set loop request and an id that is neither
                // 0 nor Definitions.createId.
                if ((int)ac.chaserLoopRequest != 0 &&
                    ac.chaserObjectId != 0 &&
                    ac.chaserObjectId != Definitions.createId)
                {

                    simconnect.RequestDataOnSimObject(
                    ac.chaserLoopRequest,
                    MainDialog.DEFINITIONS.AC_POSITIONSTRUCT,
                    ac.chaserObjectId,
                    SIMCONNECT_PERIOD.NEVER,
                    0,
                    0,
                    0,
                    0);
                    simconnect.AIRemoveObject(ac.chaserObjectId, MainDialog.DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
                }

                // Freeing both gates lets other traffic use them again.
                if (ac.arrivalGate != null) ac.arrivalGate.Occupied = false;
                if (ac.departureGate != null) ac.departureGate.Occupied = false;
            }
        }

        /// <summary>
        /// Removes a specific SimAI plane by SimConnect objectId.
        /// </summary>
        /// <param name="objectId">The SimConnect objectId of the Aircraft.</param>
        public void removeAI(uint objectId)
        {
            // Data loops are stopped and list entries dropped before the remove request, so no
            // callback finds a half-removed aircraft.
            StopDataLoops(objectId);
            // The remove request is sent even when the id was not tracked.
            simconnect.AIRemoveObject(objectId, MainDialog.DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
        }

        /// <summary>
        /// Stops the aircraft's data loop and moves it from liveAI to staticAircraft, where
        /// getAiAircraft and RemoveAllAi still see it.
        /// </summary>
        public void MakeAiStatic(AiAircraft airc)
        {
            // The data request is cancelled only if one is bound.
            if ((int)airc.boundDataRequest() != 0) simconnect.RequestDataOnSimObject(
                                airc.boundDataRequest(),
                                airc.boundDefinition,
                                airc.objectId,
                                SIMCONNECT_PERIOD.NEVER,
                                0,
                                0,
                                0,
                                0);
            // The aircraft is added to staticAircraft even when it was not in liveAI.
            staticAircraft.Add(airc);
            foreach (AiAircraft ac in liveAI)
            {
                if (airc.objectId == ac.objectId)
                {
                    // Returning right after Remove avoids enumerating the changed list.
                    liveAI.Remove(ac);
                    return;
                }
            }
        }

        /// <summary>
        /// True only for ids of aircraft in offlineTraffic; live and static aircraft return false.
        /// </summary>
        public bool IsOfflineId(uint aiId)
        {
            foreach (AiAircraft aic in offlineTraffic)
            {
                if (aic.objectId == aiId) return true;
            }
            return false;
        }

        /// <summary>
        /// Handles a failed aircraft creation; helicopters are retried as simulated objects.
        /// </summary>
        /// <param name="exception">SimConnect Exception Code</param>
        public AiAircraft HandleCreateError(bool tryCreateAsObject, uint exception)
        {
            AiAircraft ac;
            // The queue head is the aircraft whose create failed; an empty queue returns null.
            if (MainDialog.Instance.createAiFIFO.TryDequeue(out ac))
            {
                if (Definitions.logCreates) Console.WriteLine("Failed to create "+ac.callsign+": "+exception);
                // Gates held by the failed aircraft are released so others can take them.
                if (ac.arrivalGate != null) ac.arrivalGate.Occupied = false;
                if (ac.departureGate != null) ac.departureGate.Occupied = false;
                // For helicopters with exception code 36 the create is retried as a simulated
                // object; every other failure only releases the gates.
                if (ac.isHelicopter && exception == 36)
                {
                    // Try with replace object mode: spawn in the air as a simulated object
                    ac.replaceObject = true;
                    SIMCONNECT_DATA_INITPOSITION initPos = new SIMCONNECT_DATA_INITPOSITION();
                    initPos.Latitude = ac.startLoc.Latitude;
                    initPos.Longitude = ac.startLoc.Longitude;
                    initPos.Heading = ac.startLoc.Heading;
                    // The retry places the object at the helicopter's start position and heading
                    // with altitude 1000 and OnGround 1.
                    initPos.Altitude = 1000;    // as requested
                    initPos.OnGround = 1;
                    ac.isSimpleObject = true;
                    // isSimpleObject and replaceObject mark the retried helicopter, and
                    // DispatchOfflineTrafficOutbound treats replacement objects as hovering before
                    // departure.
                    simconnect.AICreateSimulatedObject(ac.title, initPos, MainDialog.DATA_REQUESTS.CREATE_OFFLINE_AIRCRAFT);
                    // The aircraft goes back to the tail of the queue, to be paired with the
                    // answer for this new request.
                    MainDialog.Instance.createAiFIFO.Enqueue(ac);
                    return ac;
                }
                // The failed aircraft is returned in both cases so the caller can act on it.
                return ac;
            }
            else
                return null;
        }

        /// <summary>
        /// Naive string padding
        /// </summary>
        /// <param name="val"> Number</param>
        /// <returns>4-digit numbers as string</returns>
        private string make4Digits(int val)
        {
            // Pads with leading zeros: 7 gives "0007", 42 gives "0042", and 1234 stays "1234".
            string result = val + "";
            // Each check adds one zero, so a value under 10 passes all three.
            if (val < 1000)
            {
                result = "0" + result;
            }
            if (val < 100)
            {
                result = "0" + result;
            }
            if (val < 10)
            {
                result = "0" + result;
            }
            return result;
        }

        /// <summary>
        /// Find an unused data request offset for own Live Traffic AI aircraft.
        /// </summary>
        public int GetFreeDataRequestOffset()
        {
            // Offsets count up from NATIVE_AI_DATA_BASE; the first one not bound by any live
            // aircraft is returned.
            MainDialog.DATA_REQUESTS startOfGrid = MainDialog.DATA_REQUESTS.NATIVE_AI_DATA_BASE;
            int res = 0;
            // The search ends when the request id would pass 2999; -1 then means no slot is free.
            while (!((int)(startOfGrid + res) > 2999))
            {
                bool isNotFree = false;

                // Each offset is checked against all live aircraft, so the cost grows with offsets
                // times aircraft.
                foreach (AiAircraft ac in liveAI)
                {
                    if (ac.boundDataRequest() == (startOfGrid + res))
                    {
                        isNotFree = true;
                        break;
                    }
                }
                if (!isNotFree)
                {
                    return res;
                }
                res++;
            }
            // Callers skip binding a data request when they get -1.
            return -1;
        }

        /// <summary>
        /// Find an unused data request offset for offline aircraft.
        /// </summary>
        public int GetFreeOfflineDataRequestOffset()
        {
            // Same search as GetFreeDataRequestOffset, starting at OFFLINE_AI_DATA_BASE and
            // checked against offline traffic.
            MainDialog.DATA_REQUESTS startOfGrid = MainDialog.DATA_REQUESTS.OFFLINE_AI_DATA_BASE;
            int res = 0;
            // Request ids up to 5999 belong to this range.
            while (!((int)(startOfGrid + res) > 5999))
            {
                bool isNotFree = false;

                foreach (AiAircraft ac in offlineTraffic)
                {
                    if (ac.boundDataRequest() == (startOfGrid + res))
                    {
                        isNotFree = true;
                        break;
                    }
                }
                if (!isNotFree)
                {
                    return res;
                }
                res++;
            }
            return -1;
        }

        /// <summary>
        /// Find an unused data request offset for simple helicopter traffic.
        /// </summary>
        public int GetFreeFsxHeloDataRequestOffset()
        {
            // Same search starting at FSX_HELO_DATA_BASE for simple helicopter traffic, with ids
            // up to 6999.
            MainDialog.DATA_REQUESTS startOfGrid = MainDialog.DATA_REQUESTS.FSX_HELO_DATA_BASE;
            int res = 0;
            while (!((int)(startOfGrid + res) > 6999))
            {
                bool isNotFree = false;

                // Helicopter slots are also checked against offlineTraffic, the list those
                // helicopters are in.
                foreach (AiAircraft ac in offlineTraffic)
                {
                    if (ac.boundDataRequest() == (startOfGrid + res))
                    {
                        isNotFree = true;
                        break;
                    }
                }
                if (!isNotFree)
                {
                    return res;
                }
                res++;
            }
            return -1;
        }
        /// <summary>
        /// Cut a string to a given length.
        /// </summary>
        /// <param name="source">Source string</param>
        /// <param name="len">maximum length of target string</param>
        /// <returns></returns>
        private string CutToLength(string source, int len)
        {
            // Null and strings already short enough are returned as they are; longer ones are cut,
            // for example "LUFTHANSA1X" with length 10 gives "LUFTHANSA1".
            if (source == null || source.Length <= len)
            {
                return source;
            }

            return source.Substring(0, len);
        }

        /// <summary>
        /// Sets a flight plan for a newly created live traffic AI aircraft.
        /// </summary>
        /// <param name="newAc">The SimConnect newly created object.</param>
        private void SetFlightPlanForLiveAi(AiAircraft newAc)
        {
            // Fills in departure and destination for a live aircraft after creation and sends a
            // one-waypoint plan to its object id. It uses the same airport guessing as
            // dispatchWithFlightPlan, but without the artificial-AI option or RealTraffic
            // override. Any exception is swallowed and no plan is sent.
            try
            {
                string fromAirport = CutIcaoFromString(newAc.fromICAO);
                string toAirport = CutIcaoFromString(newAc.toICAO);

                // Reverse heading for the departure search, for example 30 becomes 210.
                double heading = newAc.heading - 180;
                if (heading < 0) heading += 360;

                double offsetDestination = 0;

                // Use existing airport database to get departure airport.
                Database.AirportInformation fromAp = profile.rwDB.GetAirport(fromAirport);

                // Looking for a departure airport, if nothing found by ICAO code from traffic source, at least allow a RW length longer than 2000
                if (newAc.range == 0)
                {
                    // A range of 0 becomes 2000 with a minimum runway of 6000 for both searches.
                    newAc.range = 2000;
                    newAc.runwayLength = 6000;
                }

                // Only search for an airport if the traffic source's one is unknown
                if (fromAp == null && newAc.range > 0)
                {
                    // Long range flight if no airport found, extra signs that mean towards long range:
                    if (newAc.verticalSpeed > 1000)
                    {
                        // Climb drastically, we may presume long range, set departure airport to 100% of 30000
                        double searchRange = (newAc.altitude / 30000.0) * 100.0;
                        GeoLocation pointInSearchRange = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, heading, searchRange);
                        fromAp = profile.rwDB.GetClosestHub(pointInSearchRange, 2000, newAc.runwayLength);
                    }
                    else if (newAc.verticalSpeed < -1000)
                    {
                        // Descend drastically, we may presume short range, set departure airport to 75% range
                        var searchRange = rnd.Next(Convert.ToInt32(newAc.range * 0.25), Convert.ToInt32(newAc.range * 0.75));
                        GeoLocation pointInSearchRange = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, heading, searchRange);
                        fromAp = profile.rwDB.GetClosestHub(pointInSearchRange, 2000, newAc.runwayLength);
                    }
                    else
                    {
                        // Level ac, might be a feeder flight, guess a range and find random departure airport within that range
                        var toRange = rnd.Next(Convert.ToInt32(newAc.range * 0.25), Convert.ToInt32(newAc.range * 0.75));
                        // toRange must be at least 50 for this draw; otherwise Random.Next throws
                        // and the catch below ends the method without a plan.
                        var fromRange = rnd.Next(50, toRange);
                        offsetDestination = toRange - fromRange;
                        GeoLocation pointInSearchRange = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, heading, fromRange);
                        fromAp = profile.rwDB.GetClosestHub(pointInSearchRange, 2000, newAc.runwayLength);
                    }

                    if (fromAp == null) fromAp = profile.rwDB.GetHubInBox(newAc.startLoc, newAc.range, newAc.range * 0.5, newAc.runwayLength, false);
                }

                // Without a departure the aircraft keeps its original codes and gets no plan.
                if (fromAp != null)
                {
                    // Airport is known, update RealTraffic to use it.
                    newAc.fromICAO = profile.GetAirportForIcao(fromAp.icao);

                    // The destination is searched ahead of the aircraft only when its code is
                    // unknown.
                    Database.AirportInformation toAp = profile.rwDB.GetAirport(toAirport);

                    // Only search for an airport if the traffic source's one is unknown
                    if (toAp == null)
                    {
                        // Fake the approach procedure pointInSearchRange
                        if (newAc.verticalSpeed > 1000)
                        {
                            // Climbing outbound, choose a point ahead that will at least give a 2000ft+ RW
                            offsetDestination = rnd.Next(Convert.ToInt32(newAc.range * 0.25), Convert.ToInt32(newAc.range * 0.75));
                            GeoLocation pointInSearchRange = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, newAc.heading, offsetDestination);
                            toAp = profile.rwDB.GetClosestHub(pointInSearchRange, 2000, newAc.runwayLength);
                        }
                        else if (newAc.verticalSpeed < -1000)
                        {
                            // Descending outbound, choose a smaller point ahead
                            double searchRange = (newAc.altitude / 30000.0) * 100.0;
                            GeoLocation pointInSearchRange = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, newAc.heading, searchRange);
                            toAp = profile.rwDB.GetClosestHub(pointInSearchRange, 200, newAc.runwayLength);
                        }
                        else
                        {
                            GeoLocation pointInSearchRange = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, newAc.heading, offsetDestination);
                            toAp = profile.rwDB.GetClosestHub(pointInSearchRange, 2000, newAc.runwayLength);
                        }

                        if (toAp == null) toAp = profile.rwDB.GetHubInBox(newAc.startLoc, newAc.range, newAc.range * 0.5, newAc.runwayLength, false);
                    }

                    // Without a destination nothing is sent, though fromICAO may already have
                    // changed.
                    if (toAp != null)
                    {
                        // Destination found, update RealTraffic to use it.
                        newAc.toICAO = profile.GetAirportForIcao(toAp.icao);
                        // The plan's cruise altitude is the aircraft's current altitude, converted
                        // to an integer.
                        newAc.aifp = new AiFlightPlan(fromAp.icao, fromAp.latitude, fromAp.longitude, toAp.icao, toAp.latitude, toAp.longitude, Convert.ToInt32(newAc.startLoc.Altitude));

                        // The only waypoint is where the aircraft was created.
                        newAc.aifp.waypoints.Add(newAc.startLoc);
                        string fltPlan = newAc.aifp.writePlanToFile();
                        // The object id must already be set, which createWaypointsForAi does
                        // before calling this method.
                        simconnect.AISetAircraftFlightPlan(newAc.objectId, fltPlan, MainDialog.DATA_REQUESTS.SET_FLIGHTPLAN);
                    }
                }
            } catch
            {
            }
        }
    }
}
