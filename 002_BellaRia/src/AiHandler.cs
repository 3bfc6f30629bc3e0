/*
 * Creates, routes and tears down simulator AI aircraft through SimConnect, and keeps the records
 * for them in three lists: liveAI, staticAircraft and offlineTraffic. Creation happens in two
 * steps. A dispatch method issues a create call and puts the AiAircraft record on
 * MainDialog.Instance.createAiFIFO. Later, createWaypointsForAi, assignIdToAi or HandleCreateError
 * takes the oldest queued record and binds the simulator object id to it, so the enqueue order
 * must match the order of create calls. Flight-plan traffic first goes out through MainDialog's
 * route request queue and comes back on _RouteResultQueue, which a 250 ms timer drains before
 * issuing the enroute create. Each bound per-object data request uses an offset found by scanning
 * the lists, and the removal methods cancel those requests and release the gates.
 */
using System;
using System.Collections.Generic;
using LockheedMartin.Prepar3D.SimConnect;
using BellaRia.Database;
using Timer = System.Windows.Forms.Timer;

namespace BellaRia
{
    public class AiHandler
    {
        /// <summary>
        /// The single connection used for every create, remove, data-request and client-event call
        /// in this class; it is set once in the constructor.
        /// </summary>
        public SimConnect simconnect;
        /// <summary>
        /// Aircraft that have received an object id through createWaypointsForAi or assignIdToAi.
        /// GetNewAiAircraft caps this list's size at max_AI, and GetFreeDataRequestOffset scans it
        /// for native data request ids already in use.
        /// </summary>
        public List<AiAircraft> liveAI = new List<AiAircraft>();
        /// <summary>
        /// Aircraft that MakeAiStatic moved out of liveAI after cancelling their data request; both
        /// getAiAircraft overloads and RemoveAllAi also search or clear this list.
        /// </summary>
        public List<AiAircraft> staticAircraft = new List<AiAircraft>();
        /// <summary>
        /// Mode value passed to the AiAircraft constructor by GetNewAiAircraft.
        /// </summary>
        public static int AI_REC_WP = 0;
        public static int AI_REC_WP_PARK = 1;
        /// <summary>
        /// Limit checked only against liveAI.Count, so static and offline aircraft do not count
        /// toward it.
        /// </summary>
        public static int max_AI = 100;

        /// <summary>
        /// Keyed by icao24; in this class entries are only removed, once an aircraft with that key
        /// receives an object id.
        /// </summary>
        public Dictionary<string, int> UnableToCreate = new Dictionary<string, int>();
        /// <summary>
        /// RouteFinderTimer_Tick appends each plan it submits; the list's count appears in the
        /// create log line.
        /// </summary>
        public List<AiFlightPlan> flightPlanFiFo = new List<AiFlightPlan>();
        public List<AiFlightPlan> createdPlans = new List<AiFlightPlan>();
        /// <summary>
        /// Offline aircraft count toward ActiveAircraft only while LANDING or ENROUTE, and this
        /// list is what the offline and FSX helo offset finders scan.
        /// </summary>
        public List<AiAircraft> offlineTraffic = new List<AiAircraft>();

        private Definitions profile;
        private System.Random rnd = new System.Random();
        public List<MainDialog.DATA_REQUESTS> createRequestsInUse;
        /// <summary>
        /// A Windows Forms timer, so Tick runs on the message loop of the thread that created the
        /// handler and never overlaps itself.
        /// </summary>
        private Timer routeFinderTimer;
        /// <summary>
        /// Read at the start of each tick; setting it stops the timer on the next tick rather than
        /// at once.
        /// </summary>
        public bool _StopMe;

        /// <summary>
        /// Stores the connection, takes the Definitions singleton as the profile, and starts the
        /// route timer right away, so route results are drained as soon as the handler exists.
        /// </summary>
        public AiHandler(SimConnect simconnect)
        {
            this.simconnect = simconnect;
            profile = Definitions.Instance;

            routeFinderTimer = new Timer();
            routeFinderTimer.Interval = 250;
            routeFinderTimer.Tick += new EventHandler(RouteFinderTimer_Tick);
            routeFinderTimer.Start();
        }

        /// <summary>
        /// Adds every liveAI entry to the offline aircraft that are LANDING or ENROUTE; static
        /// aircraft and offline aircraft in any other state are left out. For example, 5 live
        /// aircraft plus offline ones in ENROUTE, LANDING and PARKED give 7.
        /// </summary>
        public int ActiveAircraft
        {
            get 
            {
                int offTrafficCount = 0;
                foreach(AiAircraft airc in offlineTraffic)
                {
                    if (airc.trafficState == TRAFFICSTATE.LANDING || airc.trafficState == TRAFFICSTATE.ENROUTE)
                    {
                        offTrafficCount++;
                    }
                }
                return liveAI.Count + offTrafficCount;
            }
        }

        /// <summary>
        /// Returns null once max_AI or more live aircraft exist. The aircraft is not added to
        /// any list here.
        /// </summary>
        public AiAircraft GetNewAiAircraft(int mode, GeoLocation startLocation, string callsign, string icao24, string type, AirlineCode airline, string flightnumber)
        {
            if (liveAI.Count >= max_AI)
            {
                return null;
            }
            // The record always gets mode AI_REC_WP and a null fourth argument, and its
            // obsoleteCount starts at 0; the caller still has to dispatch it.
            AiAircraft airc = new AiAircraft(callsign, icao24, AI_REC_WP, null, startLocation)
            {
                airline = airline,
                flightnumber = flightnumber,
                displayedType = type,
                obsoleteCount = 0
            };
            return airc;
        }

        /// <summary>
        /// Returns true when a create or route request was issued, not when the aircraft exists.
        /// LIVE mode creates directly at the reported position; any other mode goes through airport
        /// resolution and either a parked create or the route finder.
        /// </summary>
        public bool dispatchAiAircraft(AiAircraft newAc)
        {
            if (Definitions.logCreates) { profile.logIt("this.aiHandler.dispatchAiAircraft"); }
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
        /// Builds the SimConnect init position from startLoc and creates a non-ATC aircraft,
        /// enqueuing the record right after the call so the id callback pairs with it. It returns
        /// true once both are done.
        /// </summary>
        private bool dispatchLive(AiAircraft newAc)
        {
            // A heading of exactly 0 is treated as missing and replaced by the bearing to
            // NextWaypoint, so a true due-north heading is also recomputed.
            if (newAc.startLoc.Heading == 0)
            {
                newAc.startLoc.Heading = GeoCalc.degreeBearing(newAc.startLoc, newAc.NextWaypoint);
            }

            // An altitude of exactly 0 is treated as missing; this replacement runs before the
            // copy below, so the init position never carries the zero.
            if (newAc.startLoc.Altitude == 0)
            {
                newAc.startLoc.Altitude = 20000;
                newAc.startLoc.OnGround = 1;
            }

            // The altitude is rounded to whole feet, and Convert.ToUInt32 rounds OnGround and
            // airspeed to the nearest integer, so 249.6 kt becomes 250.
            newAc.startLocation.Altitude = Math.Round(newAc.startLoc.Altitude, 0);
            newAc.startLocation.Latitude = newAc.startLoc.Latitude;
            newAc.startLocation.Longitude = newAc.startLoc.Longitude;
            newAc.startLocation.Pitch = newAc.startLoc.Pitch;
            newAc.startLocation.Bank = newAc.startLoc.Bank;
            newAc.startLocation.Heading = newAc.startLoc.Heading;
            newAc.startLocation.OnGround = Convert.ToUInt32(newAc.startLoc.OnGround);
            newAc.startLocation.Airspeed = Convert.ToUInt32(newAc.startLoc.AirSpeed);
            
            // A null callsign becomes "N/A", and anything over 10 characters is cut, so
            // "ABCDEFGHIJKL" is sent as "ABCDEFGHIJ". This is the same limit CutToLength applies
            // to the ATC id later.
            if (newAc.callsign == null) { newAc.callsign = "N/A"; }
            if (newAc.callsign.Length > 10) { newAc.callsign = newAc.callsign.Substring(0, 10); }

            if (Definitions.logCreates)
            {
                profile.logIt("live 1 <" + newAc.title + "> <" + newAc.callsign + ">" +
                            newAc.startLocation.Latitude + " " +
                            newAc.startLocation.Longitude + " " +
                            newAc.startLocation.Altitude + " " +
                            newAc.startLocation.Airspeed + " " +
                            newAc.startLocation.Heading);
            }

            MainDialog.Instance.AddToCreateLog("live <" + newAc.title + "> <" + newAc.callsign + "> <" +
                newAc.startLocation.Latitude + " " +
                newAc.startLocation.Longitude + " " +
                newAc.startLocation.Altitude + " " +
                newAc.startLocation.Airspeed + " " +
                newAc.startLocation.Heading + ">");
            // The CREATE_LIVE_AIRCRAFT tag identifies the result. The enqueue that follows is what
            // lets createWaypointsForAi, which takes the oldest record, match the returned object
            // id to this aircraft.
            simconnect.AICreateNonATCAircraft(newAc.title, newAc.callsign, newAc.startLocation, (Enum)MainDialog.DATA_REQUESTS.CREATE_LIVE_AIRCRAFT);
            MainDialog.Instance.createAiFIFO.Enqueue(newAc);
            if (Definitions.logCreates) { Console.WriteLine("Live enqueue: " + newAc.callsign); }
            return true;
        }

        /// <summary>
        /// Resolves a departure and a destination airport, either from the record's ICAO strings
        /// or, when that fails and artificial AI is allowed, by searching for a hub near a point
        /// projected from the aircraft. With both found, it either creates the aircraft parked at a
        /// nearby destination or builds an AiFlightPlan and queues a route request. It returns
        /// false when no airport pair is found or an exception is logged.
        /// </summary>
        private bool dispatchWithFlightPlan(AiAircraft newAc)
        {
            try
            {
                string fromIcao = CutIcaoFromString(newAc.fromICAO);
                string toIcao = CutIcaoFromString(newAc.toICAO);
                if (Definitions.logCreates) { Console.WriteLine("Dispatch: " + newAc.callsign + " " + fromIcao + " - " + toIcao); }

                // Reciprocal of the track, used to look for a departure behind the aircraft: a
                // heading of 90 gives -90, wrapped to 270, and 270 gives 90.
                double arrivalHeading = newAc.heading - 180;
                if (arrivalHeading < 0) { arrivalHeading += 360; }
                double flexDist = 0;

                AirportInformation depArpt = profile.rwDB.GetAirport(fromIcao);
                // With the REALTRAFFIC source, a code of four or more characters that is missing
                // from the database sets overrideAirports, but the artificial search below still
                // runs.
                if (profile.Datasource == DATASOURCE.REALTRAFFIC && depArpt == null &&
                    fromIcao != null && fromIcao.Length >= 4)
                {
                    newAc.overrideAirports = true;
                }

                // A range of 0 means no range was supplied. The defaults filled in here also make
                // the range > 0 test below pass.
                if (newAc.range == 0)
                {
                    newAc.range = 2000;
                    newAc.runwayLength = 6000;
                }

                // The vertical speed chooses where to search behind the aircraft: climbers look a
                // distance that grows with altitude, descenders look a random part of the range,
                // and level aircraft split a random distance between departure and destination.
                if (depArpt == null && profile.AllowArtificialAi && newAc.range > 0)
                {
                    if (newAc.verticalSpeed > 1000)
                    {
                        double vsTimeout = (newAc.altitude / 30000) * 100;
                        GeoLocation hubLoc = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, arrivalHeading, vsTimeout);
                        depArpt = profile.rwDB.GetClosestHub(hubLoc, 2000, newAc.runwayLength);
                    }
                    else if (newAc.verticalSpeed < -1000)
                    {
                        // With range 2000, rnd.Next(500, 1500) puts the search point 500 to 1499
                        // behind the aircraft.
                        double dist = rnd.Next(Convert.ToInt32(newAc.range * 0.25), Convert.ToInt32(newAc.range * 0.75));
                        GeoLocation hubLoc = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, arrivalHeading, dist);
                        depArpt = profile.rwDB.GetClosestHub(hubLoc, 2000, newAc.runwayLength);
                    }
                    else
                    {
                        // With range 2000, randdist could be 1000 and rharea 300: the departure is
                        // then searched 300 behind and flexDist keeps 700 for the destination
                        // search ahead. If range * 0.25 rounds below 50, randdist can be under 50,
                        // rnd.Next throws ArgumentOutOfRangeException, and the outer catch logs
                        // and returns false.
                        int randdist = rnd.Next(Convert.ToInt32(newAc.range * 0.25), Convert.ToInt32(newAc.range * 0.75));
                        double rharea = rnd.Next(50, randdist);
                        flexDist = randdist - rharea;

                        GeoLocation hubLoc = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, arrivalHeading, rharea);
                        depArpt = profile.rwDB.GetClosestHub(hubLoc, 2000, newAc.runwayLength);
                    }

                    if (depArpt == null)
                    {
                        // Fallback: any hub in the box around the current position
                        depArpt = profile.rwDB.GetHubInBox(newAc.startLoc, newAc.range, newAc.range * 0.5, newAc.runwayLength, false);
                    }
                }

                // From here on, fromICAO holds the profile's airport string for the resolved
                // departure, replacing whatever text came in.
                if (depArpt != null)
                {
                    newAc.fromICAO = profile.GetAirportForIcao(depArpt.icao);
                    AirportInformation desArpt = profile.rwDB.GetAirport(toIcao);
                    if (profile.Datasource == DATASOURCE.REALTRAFFIC && desArpt == null &&
                        toIcao != null && toIcao.Length >= 4)
                    {
                        newAc.overrideAirports = true;
                    }

                    // The destination search mirrors the departure search but projects along the
                    // forward heading. It has no range check because range was defaulted above.
                    if (desArpt == null && profile.AllowArtificialAi)
                    {
                        if (newAc.verticalSpeed > 1000)
                        {
                            // Climbing aircraft get a fresh random 25–75% of range ahead, which
                            // overwrites any flexDist left from the departure search.
                            flexDist = rnd.Next(Convert.ToInt32(newAc.range * 0.25), Convert.ToInt32(newAc.range * 0.75));

                            GeoLocation hubLoc = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, newAc.heading, flexDist);
                            desArpt = profile.rwDB.GetClosestHub(hubLoc, 2000, newAc.runwayLength);
                        }
                        else if (newAc.verticalSpeed < -1000)
                        {
                            // Descending aircraft search at a distance that grows with altitude,
                            // with 200 instead of 2000 as the second argument to GetClosestHub.
                            double vsTimeout = (newAc.altitude / 30000) * 100;
                            
                            GeoLocation hubLoc = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, newAc.heading, vsTimeout);
                            desArpt = profile.rwDB.GetClosestHub(hubLoc, 200, newAc.runwayLength);
                        }
                        else
                        {
                            // flexDist is nonzero only when the level-flight departure search ran;
                            // otherwise it is 0 and the hub search centres on the aircraft's own
                            // position.
                            GeoLocation hubLoc = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, newAc.heading, flexDist);
                            desArpt = profile.rwDB.GetClosestHub(hubLoc, 2000, newAc.runwayLength);
                        }

                        if (desArpt == null)
                        {
                            // Fallback: ensure we have some destination
                            desArpt = profile.rwDB.GetHubInBox(newAc.startLoc, newAc.range, newAc.range * 0.5, newAc.runwayLength, false);
                        }
                    }

                    if (desArpt != null)
                    {
                        newAc.toICAO = profile.GetAirportForIcao(desArpt.icao);
                        if (Definitions.logCreates) { profile.logIt("plan <" + newAc.title + "> <" + newAc.callsign + ">"); }
                        newAc.fromICAO = profile.GetAirportForIcao(depArpt.icao);
                        newAc.toICAO = profile.GetAirportForIcao(desArpt.icao);

                        // skip close aircraft: create them parked at the destination
                        double distanceInFeet = GeoCalc.distanceFeet(newAc.startLoc, desArpt.MyLocation);
                        // A destination closer than 20 nm, with AutoAdjustRange off, gets no
                        // enroute flight. The aircraft is created parked at the destination and
                        // parkTimestamp records when; for example, 15 nm away means parked.
                        if ((distanceInFeet < (20 * Definitions.NmInFeet)) && (!profile.AutoAdjustRange))
                        {
                            newAc.trafficState = TRAFFICSTATE.PARKED;
                            newAc.parkTimestamp = DateTime.Now;

                            string icao = desArpt.icao;
                            // The parked create shares the CREATE_SIMAI_AIRCRAFT tag with the
                            // enroute creates from the route timer, and the enqueue after it keeps
                            // the id pairing in order.
                            simconnect.AICreateParkedATCAircraft(newAc.title, newAc.callsign, icao, (Enum)MainDialog.DATA_REQUESTS.CREATE_SIMAI_AIRCRAFT);
                            if (Definitions.logCreates) { profile.logIt("CreatePlaneParked: " + newAc.icao24 + " " + newAc.callsign + " " + newAc.fromICAO.Substring(0, 4) + " " + newAc.toICAO.Substring(0, 4)); }
                            MainDialog.Instance.createAiFIFO.Enqueue(newAc);
                            if (Definitions.logCreates) { Console.WriteLine("SimAiParked enqueue: " + newAc.callsign); }
                            return true;
                        }

                        int cruiseAlt = Convert.ToInt32(newAc.startLoc.Altitude);
                        if ((newAc.startLoc.AirSpeed < 30) || (newAc.startLoc.Altitude < 5000))
                        {
                            Random flightLevelGenerator = new Random();
                            cruiseAlt = 20000 + flightLevelGenerator.Next(20000);
                        }

                        // flightDist is the dog-leg length from departure through the aircraft's
                        // current position to the destination, converted to nautical miles.
                        double dist1 = GeoCalc.distanceFeet(newAc.startLoc, depArpt.MyLocation);
                        double dist2 = GeoCalc.distanceFeet(newAc.startLoc, desArpt.MyLocation);
                        double flightDist = (dist1 + dist2) / Definitions.NmInFeet;

                        // Up to 280 nm, the cruise altitude is 1000 ft per 7 nm, rounded: 140 nm
                        // gives 20000 ft, 100 nm gives 14.29, rounded to 14000 ft, and 280 nm
                        // gives 40000 ft.
                        if (flightDist <= 280)
                        {
                            cruiseAlt = Convert.ToInt32(flightDist / 7) * 1000;
                        }
                        else
                        {
                            // Longer flights get a random altitude. From 280 to 500 nm it is
                            // 20000–29999 when range is under 1000 and 30000–34999 otherwise; from
                            // 500 nm up it is 30000–39999.
                            Random r2 = new Random();
                            if (flightDist < 500)
                            {
                                if (newAc.range < 1000)
                                {
                                    cruiseAlt = 20000 + r2.Next(10000);
                                }
                                else
                                {
                                    cruiseAlt = 30000 + r2.Next(5000);
                                }
                            }
                            else
                            {
                                cruiseAlt = 30000 + r2.Next(10000);
                            }
                        }

                        // Rounds to whole thousands: 34567 becomes 35000. Convert.ToInt32 rounds
                        // halves to even, so 34500 becomes 34000 and 35500 becomes 36000.
                        cruiseAlt = Convert.ToInt32(Convert.ToDouble(cruiseAlt) / 1000) * 1000;

                        newAc.aifp = new AiFlightPlan(depArpt.icao, depArpt.latitude, depArpt.longitude,
                            desArpt.icao, desArpt.latitude, desArpt.longitude, cruiseAlt);

                        // Direct routes and the OPENSKY source replace the plan's waypoints with
                        // the aircraft's own position, plus an exit point 40 out from the
                        // departure when the aircraft is within 35 nm of it, plus an entry point
                        // 60 out from the destination when the destination is beyond 80 nm.
                        if ((profile.RouteType == ROUTE_TYPE.DIRECT) || 
                            (Definitions.Instance.Datasource == DATASOURCE.OPENSKY))
                        {
                            newAc.aifp.waypoints.Clear();

                            if (dist1 < 35 * Definitions.NmInFeet)
                            {
                                double brng = GeoCalc.degreeBearing(depArpt.MyLocation, newAc.startLoc);
                                GeoLocation wp1 = GeoCalc.FindPointAtDistanceFrom(depArpt.MyLocation, brng, 40);
                                newAc.aifp.waypoints.Add(wp1);
                            }

                            newAc.aifp.waypoints.Add(newAc.startLoc);

                            if (dist2 > 80 * Definitions.NmInFeet)
                            {
                                double brng = GeoCalc.degreeBearing(desArpt.MyLocation, newAc.startLoc);
                                GeoLocation wp2 = GeoCalc.FindPointAtDistanceFrom(desArpt.MyLocation, brng, 60);
                                newAc.aifp.waypoints.Add(wp2);
                            }
                        }

                        // No create happens here: the aircraft is created in RouteFinderTimer_Tick
                        // once MainDialog returns the routed record on _RouteResultQueue.
                        MainDialog.Instance.EnqueueRouteRequest(newAc);
                        return true;
                    }
                }
            } 
            catch(Exception e)
            {
                // Any exception in the lookups or plan building is logged with its stack trace and
                // ends in the false return below.
                profile.logIt("dispatchWithFlightPlan: Exception " + e.Message + " " + e.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// Gives an existing offline object (identified by aiac.objectId) an outbound flight. The
        /// departure comes from a virtual helipad gate or the database. Helicopters get a waypoint
        /// path to a virtual helipad, helipad or airport gate; military fixed-wing aircraft fly to
        /// a random military hub, and others to a random GA airfield. When no departure or
        /// destination is found, the method returns without changing the plan.
        /// </summary>
        public void DispatchOfflineTrafficOutbound(AiAircraft aiac)
        {
            AirportInformation depArpt = null;
            // A virtual helipad has no database airport, so one is synthesised from the gate node
            // with a 3000 runway length and one parking spot, and startLoc moves onto the pad.
            if (aiac.isHelicopter && aiac.departureGate != null && aiac.departureGate.isVirtualHelipad)
            {
                depArpt = new AirportInformation();
                depArpt.icao = aiac.departureGate.StrId;
                depArpt.latitude = aiac.departureGate.Point.Latitude;
                depArpt.longitude = aiac.departureGate.Point.Longitude;
                depArpt.altitude = aiac.departureGate.Point.Altitude;
                depArpt.rwlength = 3000;
                depArpt.numpark = 1;
                depArpt.civillian = !aiac.departureGate.isMilitary;
                depArpt.military = aiac.departureGate.isMilitary;
                aiac.startLoc = depArpt.MyLocation.clone();
            }
            else
            {
                depArpt = profile.rwDB.GetAirport(CutIcaoFromString(aiac.fromICAO));
            }

            if (depArpt != null)
            {
                aiac.fromICAO = profile.GetAirportForIcao(depArpt.icao);

                if (aiac.isHelicopter)
                {
                    double groundAlt = 0;
                    Node vHeli = null;
                    // One nearby virtual helipad is picked at random as a candidate; for a
                    // military helicopter, a civil pick is dropped.
                    List<Node> availablevHelis = profile.GetVirtualHelipadsInRange(aiac.startLoc, 10, 250, depArpt.icao);
                    if (availablevHelis.Count > 0)
                    {
                        vHeli = availablevHelis[rnd.Next(availablevHelis.Count)];
                        if(aiac.isMilitary && !vHeli.isMilitary) { vHeli = null; }
                    }

                    Node arvHeli = null;
                    // Military helicopters first look for a military helipad and fall back to any
                    // helipad in the same box.
                    GateInformation arHeliGate = profile.rwDB.GetRandomHelipadInBox(aiac.startLoc, 150, 100, aiac.isMilitary);
                    if (arHeliGate == null && aiac.isMilitary) 
                    { 
                        arHeliGate = profile.rwDB.GetRandomHelipadInBox(aiac.startLoc, 150, 100, false); 
                    }

                    AirportInformation arpt = null;
                    if (arHeliGate != null) 
                    {
                        arpt = profile.rwDB.GetAirport(arHeliGate.icao);
                    }
                    else
                    {
                        // With no helipad, the code picks a random hub, then walks its gates in
                        // order, giving each PARK gate a 10% chance. With three PARK gates, the
                        // chance that one of them is taken is about 27%; otherwise a random gate
                        // from the whole list is used.
                        arpt = profile.rwDB.GetRandomHubInBox(aiac.startLoc, 150, 100, 10, aiac.isMilitary);
                        if (arpt != null)
                        {
                            List<GateInformation> gates = profile.rwDB.GetGatesForAirport(arpt.icao);
                            
                            foreach(GateInformation checkGate in gates)
                            {
                                if (checkGate.description.Contains("PARK") && rnd.Next(100) < 10)
                                {
                                    arHeliGate = checkGate;
                                    break;
                                }
                            }

                            if (arHeliGate == null && gates.Count > 0)
                            {
                                arHeliGate = gates[rnd.Next(gates.Count)];
                            }
                        }
                    }

                    // A candidate virtual helipad replaces the chosen destination 60% of the time
                    // (rnd.Next(10) returns 0–5 of 0–9), and its altitude becomes the ground
                    // reference for the approach heights.
                    if (vHeli != null  && (rnd.Next(10) < 6))
                    {
                        arvHeli = vHeli;
                        groundAlt = vHeli.Point.Altitude;
                        arpt = new AirportInformation();
                        arpt.icao = vHeli.StrId;
                        arpt.latitude = vHeli.Point.Latitude;
                        arpt.longitude = vHeli.Point.Longitude;
                        arpt.altitude = vHeli.Point.Altitude;
                        arpt.rwlength = 3000;
                        arpt.numpark = 1;
                        arpt.civillian = !vHeli.isMilitary;
                        arpt.military = vHeli.isMilitary;
                    }

                    // A null arpt means neither a helipad, a hub nor a virtual helipad was found,
                    // so the method ends with no plan and no data request.
                    if (arpt != null)
                    {
                        // helipad
                        if (aiac.isMilitary) 
                        { 
                            aiac.airline = Definitions.milCode; 
                        }
                        else
                        {
                            aiac.airline = Definitions.privCode;
                        }

                        aiac.toICAO = profile.GetAirportForIcao(arpt.icao);

                        // The cruise altitude is 100 ft per nm of direct distance, capped at
                        // 11000: 45 nm gives 4500 ft and 150 nm gives 11000 ft.
                        double arrivalHeadingDeg = GeoCalc.degreeBearing(depArpt.MyLocation, arpt.MyLocation);
                        double distanceInNm = GeoCalc.distanceFeet(depArpt.MyLocation, arpt.MyLocation) / Definitions.NmInFeet;
                        int cruiseAlt = Convert.ToInt32(distanceInNm * 100);
                        if (cruiseAlt > 11000) { cruiseAlt = 11000; }

                        aiac.aifp = new AiFlightPlan(depArpt.icao, depArpt.latitude, depArpt.longitude,
                            arpt.icao, arpt.latitude, arpt.longitude, cruiseAlt);

                        // The first point is 50 ft ahead of the gate (or the start location when
                        // there is no gate) along its heading (50 / ft per nm is in nm). It is a
                        // low hover point whose height and speed depend on the flight model.
                        GeoLocation departPoint = aiac.departureGate != null ? aiac.departureGate.Point : aiac.startLoc;
                        GeoLocation lastPoint2 = GeoCalc.FindPointAtDistanceFrom(departPoint, departPoint.Heading, 50 / Definitions.NmInFeet);
                        if (profile.UseSimHeliFlightModel)
                        {
                            lastPoint2.Altitude = 200;
                            lastPoint2.AirSpeed = 25;
                        }
                        else
                        {
                            lastPoint2.Altitude =  70;
                            lastPoint2.AirSpeed = 0;
                        }
                        aiac.aifp.waypoints.Add(lastPoint2.clone());

                        // The cruise leg starts 10 out from the departure and steps 5 at a time,
                        // re-aiming at the destination after each step, until within 20 nm. For 50
                        // nm, points at about 10, 15, 20 and 25 are added; the one at 30 is left
                        // in lastPoint2 without being added and sets the approach bearing.
                        lastPoint2 = GeoCalc.FindPointAtDistanceFrom(depArpt.MyLocation, arrivalHeadingDeg, 10);
                        lastPoint2.Altitude = aiac.aifp.cruiseAlt;
                        lastPoint2.AirSpeed = 90;

                        while (distanceInNm > 20)
                        {
                            aiac.aifp.waypoints.Add(lastPoint2.clone());
                            lastPoint2 = GeoCalc.FindPointAtDistanceFrom(lastPoint2, arrivalHeadingDeg, 5);
                            lastPoint2.Altitude = aiac.aifp.cruiseAlt;
                            lastPoint2.AirSpeed = 90;

                            arrivalHeadingDeg = GeoCalc.degreeBearing(lastPoint2, arpt.MyLocation);
                            distanceInNm = GeoCalc.distanceFeet(lastPoint2, arpt.MyLocation) / Definitions.NmInFeet;
                        }

                        // Only a virtual helipad destination gets the approach ladder. An entry
                        // fix sits cruiseAlt / 300 out (4500 ft gives 15) on the side facing the
                        // cruise leg. Then points at 2, 1.5, 1, 0.75, 0.5, 0.25 and 0.05 off the
                        // pad's reciprocal heading step down from 1000 to 150 above the ground
                        // reference, and from 60 to 20 kt.
                        if (arvHeli != null)
                        {
                            aiac.arrivalGate = arvHeli;
                            aiac.helipadLoc = new GeoLocation(arvHeli.Point.Latitude, arvHeli.Point.Longitude);
                            aiac.helipadLoc.Heading = arvHeli.Point.Heading;
                            double approachDist1 = aiac.aifp.cruiseAlt / 300.0;
                            double approachHeadingDeg = GeoCalc.degreeBearing(aiac.helipadLoc, lastPoint2);
                            GeoLocation lastPoint3 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, approachHeadingDeg, approachDist1);
                            lastPoint3.Altitude = aiac.aifp.cruiseAlt;
                            lastPoint3.AirSpeed = 90;

                            aiac.aifp.waypoints.Add(lastPoint3);

                            // Only values above 360 are wrapped, so a pad heading of 180 yields
                            // 360, which is the same direction as 0.
                            approachHeadingDeg = aiac.helipadLoc.Heading + 180;
                            if (approachHeadingDeg > 360) { approachHeadingDeg = approachHeadingDeg - 360; }
                            // wp3
                            lastPoint3 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, approachHeadingDeg, 2);
                            lastPoint3.AirSpeed = 60;
                            lastPoint3.Altitude = 1000 + groundAlt;
                            aiac.aifp.waypoints.Add(lastPoint3);

                            // wp4
                            lastPoint3 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, approachHeadingDeg, 1.5);
                            lastPoint3.AirSpeed = 30;
                            lastPoint3.Altitude = 800 + groundAlt;
                            aiac.aifp.waypoints.Add(lastPoint3);

                            // wp5
                            lastPoint3 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, approachHeadingDeg, 1);
                            lastPoint3.AirSpeed = 30;
                            lastPoint3.Altitude = 500 + groundAlt;
                            aiac.aifp.waypoints.Add(lastPoint3);

                            // wp6
                            lastPoint3 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, approachHeadingDeg, 0.75);
                            lastPoint3.AirSpeed = 30;
                            lastPoint3.Altitude = 350 + groundAlt;
                            aiac.aifp.waypoints.Add(lastPoint3);

                            lastPoint3 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, approachHeadingDeg, 0.5);
                            lastPoint3.AirSpeed = 30;
                            lastPoint3.Altitude = 250 + groundAlt;
                            aiac.aifp.waypoints.Add(lastPoint3);

                            lastPoint3 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, approachHeadingDeg, 0.25);
                            lastPoint3.AirSpeed = 25;
                            lastPoint3.Altitude = 200 + groundAlt;
                            aiac.aifp.waypoints.Add(lastPoint3);

                            lastPoint3 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, approachHeadingDeg, 0.05);
                            lastPoint3.AirSpeed = 20;
                            lastPoint3.Altitude = 150 + groundAlt;
                            aiac.aifp.waypoints.Add(lastPoint3);

                            // With the sim helicopter model, the path ends in a 100 ft hover at 15
                            // kt over the pad. Otherwise an extra point 100 ft out at 5 kt
                            // precedes a final pad point at altitude 0 and speed 0.
                            if (profile.UseSimHeliFlightModel)
                            {
                                aiac.helipadLoc.AirSpeed = 15;
                                aiac.helipadLoc.Altitude = 100 + groundAlt;
                            }
                            else
                            {
                                // virtual helipad
                                lastPoint3 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, approachHeadingDeg, 100 / Definitions.NmInFeet);
                                lastPoint3.AirSpeed = 5;
                                lastPoint3.Altitude = 100 + groundAlt;
                                aiac.aifp.waypoints.Add(lastPoint3);
                                // last wp 0
                                aiac.helipadLoc.AirSpeed = 0;
                                aiac.helipadLoc.Altitude = 0;
                            }

                            aiac.aifp.waypoints.Add(aiac.helipadLoc.clone());
                        }
                        else if (arHeliGate != null)
                        {
                            // airport
                            aiac.helipadLoc = new GeoLocation(arHeliGate.latitude, arHeliGate.longitude);
                            aiac.helipadLoc.Heading = arHeliGate.heading;
                        }

                        int offsetNum;
                        string newFp;
                        // With the sim helicopter model, an offline data request id is reserved. A
                        // replaced object is set to HOVER_TO_DEPART_PREPARED with per-visual-frame
                        // data and no plan set here; any other object gets the plan file and
                        // per-second data.
                        if (profile.UseSimHeliFlightModel)
                        {
                            offsetNum = GetFreeOfflineDataRequestOffset();
                            if (offsetNum != -1)
                            {
                                aiac.baseDataRequest = MainDialog.DATA_REQUESTS.OFFLINE_AI_DATA_BASE;
                                aiac.dataRequestOffset = offsetNum;
                                aiac.boundDefinition = MainDialog.DEFINITIONS.AI_DATASTRUCT;
                            }

                            if (aiac.replaceObject)
                            {
                                aiac.trafficState = TRAFFICSTATE.HOVER_TO_DEPART_PREPARED;
                                simconnect.RequestDataOnSimObject(aiac.boundDataRequest(), MainDialog.DEFINITIONS.AI_DATASTRUCT, aiac.objectId,
                                    SIMCONNECT_PERIOD.VISUAL_FRAME, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                            }
                            else
                            {
                                aiac.trafficState = TRAFFICSTATE.ENROUTE;
                                newFp = aiac.aifp.writePlanToFile();
                                simconnect.AISetAircraftFlightPlan(aiac.objectId, newFp, (Enum)MainDialog.DATA_REQUESTS.SET_FLIGHTPLAN);
                                simconnect.RequestDataOnSimObject(aiac.boundDataRequest(), MainDialog.DEFINITIONS.AI_DATASTRUCT, aiac.objectId,
                                    SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                            }
                        }
                        else
                        {
                            // In this branch the plan is not written to a file.
                            // ChangeFlightplanIntoWpListAGL is the method in this class that sends
                            // aifp waypoints as an AGL list, and the data request starts only if
                            // an FSX helo offset is free.
                            aiac.CreateTimestamp = DateTime.Now;
                            offsetNum = GetFreeFsxHeloDataRequestOffset();
                            if (offsetNum != -1)
                            {
                                aiac.baseDataRequest = MainDialog.DATA_REQUESTS.FSX_HELO_DATA_BASE;
                                aiac.dataRequestOffset = offsetNum;
                                aiac.boundDefinition = MainDialog.DEFINITIONS.AI_DATASTRUCT;
                                simconnect.RequestDataOnSimObject(aiac.boundDataRequest(), MainDialog.DEFINITIONS.AI_DATASTRUCT, aiac.objectId,
                                    SIMCONNECT_PERIOD.VISUAL_FRAME, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                            }
                        }
                        return;
                    }
                }
                else if (aiac.isMilitary)
                {
                    // Military fixed-wing aircraft fly to a random military hub at 25000–39999 ft.
                    // The route uses a point 40 out from the departure toward the hub and a point
                    // 60 out from the hub toward the start position.
                    int randdist = rnd.Next(300, 500);
                    AirportInformation toHub = profile.rwDB.GetRandomHubInBox(aiac.startLoc, randdist, 150, 100, true);
                    if (toHub != null)
                    {
                        aiac.trafficState = TRAFFICSTATE.ENROUTE;
                        aiac.airline = Definitions.milCode;
                        aiac.toICAO = profile.GetAirportForIcao(toHub.icao);
                        aiac.aifp = new AiFlightPlan(depArpt.icao, depArpt.latitude, depArpt.longitude,
                            toHub.icao, toHub.latitude, toHub.longitude, 25000 + rnd.Next(15000));

                        double wapointBrng = GeoCalc.degreeBearing(depArpt.MyLocation, toHub.MyLocation);
                        GeoLocation wp1 = GeoCalc.FindPointAtDistanceFrom(depArpt.MyLocation, wapointBrng, 40);
                        aiac.aifp.waypoints.Add(wp1);

                        wapointBrng = GeoCalc.degreeBearing(toHub.MyLocation, aiac.startLoc);
                        GeoLocation wp2 = GeoCalc.FindPointAtDistanceFrom(toHub.MyLocation, wapointBrng, 60);
                        aiac.aifp.waypoints.Add(wp2);

                        string newFp = aiac.aifp.writePlanToFile();
                        simconnect.AISetAircraftFlightPlan(aiac.objectId, newFp, (Enum)MainDialog.DATA_REQUESTS.SET_FLIGHTPLAN);
                        // The per-second data request and its bound definition are set only when a
                        // free offline offset exists.
                        int offsetNum = GetFreeOfflineDataRequestOffset();
                        if (offsetNum != -1)
                        {
                            aiac.baseDataRequest = MainDialog.DATA_REQUESTS.OFFLINE_AI_DATA_BASE;
                            aiac.dataRequestOffset = offsetNum;
                            simconnect.RequestDataOnSimObject(aiac.boundDataRequest(), MainDialog.DEFINITIONS.AI_DATASTRUCT, aiac.objectId,
                                SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                            aiac.boundDefinition = MainDialog.DEFINITIONS.AI_DATASTRUCT;
                        }
                        return;
                    }
                }
                else
                {
                    // Civil fixed-wing aircraft fly to a random GA airfield at 5000–14999 ft, with
                    // the same 40 and 60 out route points as the military case.
                    AirportInformation hub = profile.rwDB.GetRandomGAAirfieldInBox(aiac.startLoc, 200, 150);
                    if (hub != null)
                    {
                        aiac.trafficState = TRAFFICSTATE.ENROUTE;
                        aiac.airline = Definitions.privCode;
                        aiac.toICAO = profile.GetAirportForIcao(hub.icao);
                        aiac.aifp = new AiFlightPlan(depArpt.icao, depArpt.latitude, depArpt.longitude,
                            hub.icao, hub.latitude, hub.longitude, 5000 + rnd.Next(10000));

                        double wapointBrng = GeoCalc.degreeBearing(depArpt.MyLocation, hub.MyLocation);
                        GeoLocation wp1 = GeoCalc.FindPointAtDistanceFrom(depArpt.MyLocation, wapointBrng, 40);
                        aiac.aifp.waypoints.Add(wp1);

                        wapointBrng = GeoCalc.degreeBearing(hub.MyLocation, aiac.startLoc);
                        GeoLocation wp2 = GeoCalc.FindPointAtDistanceFrom(hub.MyLocation, wapointBrng, 60);
                        aiac.aifp.waypoints.Add(wp2);
                        string newFp = aiac.aifp.writePlanToFile();
                        simconnect.AISetAircraftFlightPlan(aiac.objectId, newFp, (Enum)MainDialog.DATA_REQUESTS.SET_FLIGHTPLAN);
                        int offsetNum = GetFreeOfflineDataRequestOffset();
                        if (offsetNum != -1)
                        {
                            aiac.baseDataRequest = MainDialog.DATA_REQUESTS.OFFLINE_AI_DATA_BASE;
                            aiac.dataRequestOffset = offsetNum;
                            simconnect.RequestDataOnSimObject(aiac.boundDataRequest(), MainDialog.DEFINITIONS.AI_DATASTRUCT, aiac.objectId,
                                SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                            aiac.boundDefinition = MainDialog.DEFINITIONS.AI_DATASTRUCT;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new object that flies toward an airport. The airport resolved from fromICAO,
        /// or from the virtual helipad arrival gate, is the destination here despite the depArpt
        /// name, and toICAO is set to it. A random origin is chosen, a spawn point is placed out
        /// along the line toward that origin, and the record is enqueued before the create call so
        /// the id callback pairs with it. Every branch reads aiac.arrivalGate.Point, so the record
        /// must carry an arrival gate.
        /// </summary>
        public void DispatchOfflineTrafficInbound(AiAircraft aiac)
        {
            double groundAlt = 0;
            AirportInformation depArpt = null ;
            if (aiac.isHelicopter && aiac.arrivalGate != null && aiac.arrivalGate.isVirtualHelipad)
            {
                depArpt = new AirportInformation();
                depArpt.icao = aiac.arrivalGate.StrId;
                depArpt.latitude = aiac.arrivalGate.Point.Latitude;
                depArpt.longitude = aiac.arrivalGate.Point.Longitude;
                depArpt.altitude = aiac.arrivalGate.Point.Altitude;
                depArpt.rwlength = 3000;
                depArpt.numpark = 1;
                depArpt.civillian = !aiac.arrivalGate.isMilitary;
                depArpt.military = aiac.arrivalGate.isMilitary;
            }
            else
            {
                depArpt = profile.rwDB.GetAirport(CutIcaoFromString(aiac.fromICAO));
            }

            if (depArpt != null)
            {
                aiac.toICAO = profile.GetAirportForIcao(depArpt.icao);

                if (aiac.isHelicopter)
                {
                    Node vHeli = null;
                    // Origin selection matches the outbound method: a random virtual helipad
                    // candidate, then a helipad, then for military a non-military helipad, then a
                    // random hub.
                    List<Node> availablevHelis = profile.GetVirtualHelipadsInRange(aiac.startLoc, 10, 250, depArpt.icao);
                    if (availablevHelis.Count > 0)
                    {
                        vHeli = availablevHelis[rnd.Next(availablevHelis.Count)];
                        if(aiac.isMilitary && !vHeli.isMilitary) { vHeli = null; }
                    }
                    AirportInformation arrvArpt = null;
                    GateInformation helipad = profile.rwDB.GetRandomHelipadInBox(aiac.startLoc, 150, 100, aiac.isMilitary);
                    if (helipad == null && aiac.isMilitary) { helipad = profile.rwDB.GetRandomHelipadInBox(aiac.startLoc, 150, 100, false); }

                    if (helipad != null) 
                    {
                        arrvArpt = profile.rwDB.GetAirport(helipad.icao);
                    }
                    else
                    {
                        arrvArpt = profile.rwDB.GetRandomHubInBox(aiac.startLoc, 150, 100, 10, aiac.isMilitary);
                    }
                    
                    // 60% of the time a virtual helipad candidate becomes the origin, with a
                    // synthesised gate and airport record.
                    if (vHeli != null && (rnd.Next(10) < 6))
                    {
                        helipad = new GateInformation();
                        helipad.icao = vHeli.StrId;
                        helipad.latitude = vHeli.Point.Latitude;
                        helipad.longitude = vHeli.Point.Longitude;
                        helipad.heading = vHeli.Point.Heading;
                        groundAlt = vHeli.Point.Altitude;
                        arrvArpt = new AirportInformation();
                        arrvArpt.icao = vHeli.StrId;
                        arrvArpt.latitude = vHeli.Point.Latitude;
                        arrvArpt.longitude = vHeli.Point.Longitude;
                        arrvArpt.altitude = vHeli.Point.Altitude;
                        arrvArpt.rwlength = 3000;
                        arrvArpt.numpark = 1;
                        arrvArpt.civillian = !vHeli.isMilitary;
                        arrvArpt.military = vHeli.isMilitary;
                    }

                    if (arrvArpt != null)
                    {
                        // helipad
                        if (aiac.isMilitary) 
                        { 
                            aiac.airline = Definitions.milCode; 
                        } 
                        else
                        {
                            aiac.airline = Definitions.privCode;
                        }
                        
                        // fromICAO is the chosen origin, and the ground reference is recomputed
                        // from the arrival gate, replacing any value taken from the virtual
                        // origin.
                        aiac.fromICAO = profile.GetAirportForIcao(arrvArpt.icao);
                        groundAlt = aiac.arrivalGate.isVirtualHelipad ? aiac.arrivalGate.Point.Altitude : 0;
                        aiac.helipadLoc = aiac.arrivalGate.Point.clone();

                        // OUTBOUND FLIGHT PLAN
                        double distanceInNm = GeoCalc.distanceFeet(depArpt.MyLocation, arrvArpt.MyLocation) / Definitions.NmInFeet;
                        double arrivalHeadingDeg = GeoCalc.degreeBearing(depArpt.MyLocation, arrvArpt.MyLocation);
                        if (distanceInNm > profile.RadarRange) { distanceInNm = profile.RadarRange; }
                        distanceInNm = distanceInNm * (rnd.Next(25, 100) / 100.0);

                        int cruiseAlt = Convert.ToInt32(distanceInNm * 100);
                        aiac.aifp = new AiFlightPlan(arrvArpt.icao, arrvArpt.latitude, arrvArpt.longitude,
                            depArpt.icao, depArpt.latitude, depArpt.longitude, cruiseAlt);

                        // The spawn point lies distanceInNm from the arrival gate toward the
                        // origin, at cruise altitude and 90 kt. It is the first waypoint and also
                        // the create position below.
                        GeoLocation lastPoint = GeoCalc.FindPointAtDistanceFrom(aiac.arrivalGate.Point, arrivalHeadingDeg, distanceInNm);
                        lastPoint.Altitude = aiac.aifp.cruiseAlt;
                        lastPoint.AirSpeed = 90;
                        aiac.aifp.waypoints.Add(lastPoint);

                        // The same 5-step cruise loop as outbound, running from the spawn point
                        // until within 20 nm of the destination.
                        double approachHeadingDeg = GeoCalc.degreeBearing(lastPoint, depArpt.MyLocation);
                        double distanceInNm2 = GeoCalc.distanceFeet(lastPoint, depArpt.MyLocation) / Definitions.NmInFeet;
                        
                        GeoLocation lastPoint2;
                        lastPoint2 = GeoCalc.FindPointAtDistanceFrom(lastPoint, approachHeadingDeg, 10);
                        lastPoint2.Altitude = aiac.aifp.cruiseAlt;
                        lastPoint2.AirSpeed = 90;

                        while (distanceInNm2 > 20)
                        {
                            aiac.aifp.waypoints.Add(lastPoint2);
                            lastPoint2 = GeoCalc.FindPointAtDistanceFrom(lastPoint2, approachHeadingDeg, 5);
                            lastPoint2.Altitude = aiac.aifp.cruiseAlt;
                            lastPoint2.AirSpeed = 90;

                            approachHeadingDeg = GeoCalc.degreeBearing(lastPoint2, depArpt.MyLocation);
                            distanceInNm2 = GeoCalc.distanceFeet(lastPoint2, depArpt.MyLocation) / Definitions.NmInFeet;
                        }

                        // ONTO HELIPAD
                        double approachDist1 = aiac.aifp.cruiseAlt / 300.0;
                        double approachHeadingDeg2 = GeoCalc.degreeBearing(aiac.helipadLoc, lastPoint2);
                        GeoLocation lastPoint3 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, approachHeadingDeg2, approachDist1);
                        lastPoint3.Altitude = aiac.aifp.cruiseAlt;
                        lastPoint3.AirSpeed = 90;
                        aiac.aifp.waypoints.Add(lastPoint3);

                        approachHeadingDeg2 = aiac.helipadLoc.Heading + 180;
                        if (approachHeadingDeg2 > 360) { approachHeadingDeg2 = approachHeadingDeg2 - 360; }
                        // wp3
                        lastPoint3 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, approachHeadingDeg2, 2);
                        lastPoint3.AirSpeed = 60;
                        lastPoint3.Altitude = 1000 + groundAlt;
                        aiac.aifp.waypoints.Add(lastPoint3);

                        // wp4
                        lastPoint3 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, approachHeadingDeg2, 1.5);
                        lastPoint3.AirSpeed = 30;
                        lastPoint3.Altitude = 800 + groundAlt;
                        aiac.aifp.waypoints.Add(lastPoint3);


                        // wp5
                        lastPoint3 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, approachHeadingDeg2, 1);
                        lastPoint3.AirSpeed = 30;
                        lastPoint3.Altitude = 500 + groundAlt;
                        aiac.aifp.waypoints.Add(lastPoint3);

                        // wp6
                        lastPoint3 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, approachHeadingDeg2, 0.75);
                        lastPoint3.AirSpeed = 30;
                        lastPoint3.Altitude = 350 + groundAlt;
                        aiac.aifp.waypoints.Add(lastPoint3);

                        lastPoint3 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, approachHeadingDeg2, 0.5);
                        lastPoint3.AirSpeed = 30;
                        lastPoint3.Altitude = 250 + groundAlt;
                        aiac.aifp.waypoints.Add(lastPoint3);

                        lastPoint3 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, approachHeadingDeg2, 0.25);
                        lastPoint3.AirSpeed = 25;
                        lastPoint3.Altitude = 200 + groundAlt;
                        aiac.aifp.waypoints.Add(lastPoint3);

                        lastPoint3 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, approachHeadingDeg2, 0.05);
                        lastPoint3.AirSpeed = 20;
                        lastPoint3.Altitude = 150 + groundAlt;
                        aiac.aifp.waypoints.Add(lastPoint3);

                        if (profile.UseSimHeliFlightModel)
                        {
                            aiac.helipadLoc.AirSpeed = 15;
                            aiac.helipadLoc.Altitude = 100 + groundAlt;
                        }
                        else
                        {
                            // virtual helipad
                            lastPoint3 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, approachHeadingDeg2, 100 / Definitions.NmInFeet);
                            lastPoint3.AirSpeed = 5;
                            lastPoint3.Altitude = 100 + groundAlt;
                            aiac.aifp.waypoints.Add(lastPoint3);
                            // last wp 0
                            aiac.helipadLoc.AirSpeed = 0;
                            aiac.helipadLoc.Altitude = 0;
                        }
                        aiac.aifp.waypoints.Add(aiac.helipadLoc.clone());

                        // create aircraft, heli or plane
                        SIMCONNECT_DATA_INITPOSITION initPos = new SIMCONNECT_DATA_INITPOSITION();
                        // The object starts at the spawn point, facing the pad, with OnGround set
                        // to 1.
                        initPos.Latitude = lastPoint.Latitude;
                        initPos.Longitude = lastPoint.Longitude;
                        initPos.Heading = GeoCalc.degreeBearing(lastPoint, aiac.helipadLoc);
                        initPos.Altitude = lastPoint.Altitude;
                        initPos.OnGround = 1;

                        // The enqueue comes before the create call. Both flight models use the
                        // CREATE_OFFLINE_ENROUTE_AIRCRAFT tag; only the simulated-object path sets
                        // prepareFreeze.
                        MainDialog.Instance.createAiFIFO.Enqueue(aiac);
                        if (profile.UseSimHeliFlightModel)
                        {
                            simconnect.AICreateNonATCAircraft(aiac.title, aiac.callsign, initPos, (Enum)MainDialog.DATA_REQUESTS.CREATE_OFFLINE_ENROUTE_AIRCRAFT);

                        }
                        else
                        {
                            aiac.prepareFreeze = true;
                            simconnect.AICreateSimulatedObject(aiac.title, initPos, (Enum)MainDialog.DATA_REQUESTS.CREATE_OFFLINE_ENROUTE_AIRCRAFT);
                        }
                        return;
                    }
                }
                else if (aiac.isMilitary)
                {
                    // Military fixed-wing aircraft come from a random military hub at 25000–39999
                    // ft, with a single waypoint at the spawn point, and are created as enroute
                    // ATC aircraft with flight plan position 1.
                    int randdist = rnd.Next(300, 500);
                    AirportInformation fromHub = profile.rwDB.GetRandomHubInBox(aiac.startLoc, randdist, 150, 100, true);
                    if (fromHub != null)
                    {
                        aiac.airline = Definitions.milCode;
                        aiac.fromICAO = profile.GetAirportForIcao(fromHub.icao);
                        aiac.toICAO = profile.GetAirportForIcao(depArpt.icao);
                        aiac.aifp = new AiFlightPlan(fromHub.icao, fromHub.latitude, fromHub.longitude,
                            depArpt.icao, depArpt.latitude, depArpt.longitude, 25000 + rnd.Next(15000));

                        double distanceInNm = GeoCalc.distanceFeet(depArpt.MyLocation, fromHub.MyLocation) / Definitions.NmInFeet;
                        double arrivalHeadingDeg = GeoCalc.degreeBearing(depArpt.MyLocation, fromHub.MyLocation);
                        if (distanceInNm > profile.RadarRange) { distanceInNm = profile.RadarRange; }
                        distanceInNm = distanceInNm * (rnd.Next(25, 100) / 100.0);

                        GeoLocation lastPoint = GeoCalc.FindPointAtDistanceFrom(aiac.arrivalGate.Point, arrivalHeadingDeg, distanceInNm);
                        lastPoint.Altitude = aiac.aifp.cruiseAlt;
                        lastPoint.AirSpeed = 90;
                        aiac.aifp.waypoints.Add(lastPoint);

                        string newFp = aiac.aifp.writePlanToFile();
                        // A non-numeric flight number falls back to 1.
                        int flightNumberInt;
                        if (!int.TryParse(aiac.flightnumber, out flightNumberInt)) { flightNumberInt = 1; }
                        MainDialog.Instance.createAiFIFO.Enqueue(aiac);
                        simconnect.AICreateEnrouteATCAircraft(aiac.title, aiac.callsign, flightNumberInt, newFp, 1, false, 
                                    (Enum)MainDialog.DATA_REQUESTS.CREATE_OFFLINE_ENROUTE_AIRCRAFT);
                        return;
                    }
                }
                else
                {
                    // Civil fixed-wing aircraft come from a GA airfield at 5000–14999 ft, with the
                    // distance scaled by 50–99% instead of 25–99%.
                    AirportInformation fromHub = profile.rwDB.GetRandomGAAirfieldInBox(aiac.startLoc, 200, 150);
                    if (fromHub != null)
                    {
                        aiac.airline = Definitions.privCode;
                        aiac.fromICAO = profile.GetAirportForIcao(fromHub.icao);
                        aiac.toICAO = profile.GetAirportForIcao(depArpt.icao);
                        aiac.aifp = new AiFlightPlan(fromHub.icao, fromHub.latitude, fromHub.longitude,
                            depArpt.icao, depArpt.latitude, depArpt.longitude, 5000 + rnd.Next(10000));

                        double distanceInNm = GeoCalc.distanceFeet(depArpt.MyLocation, fromHub.MyLocation) / Definitions.NmInFeet;
                        double arrivalHeadingDeg = GeoCalc.degreeBearing(depArpt.MyLocation, fromHub.MyLocation);
                        if (distanceInNm > profile.RadarRange) { distanceInNm = profile.RadarRange; }
                        distanceInNm = distanceInNm * (rnd.Next(50, 100) / 100.0);

                        GeoLocation lastPoint = GeoCalc.FindPointAtDistanceFrom(aiac.arrivalGate.Point, arrivalHeadingDeg, distanceInNm);
                        lastPoint.Altitude = aiac.aifp.cruiseAlt;
                        lastPoint.AirSpeed = 90;
                        aiac.aifp.waypoints.Add(lastPoint);

                        string newFp = aiac.aifp.writePlanToFile();
                        int flightNumberInt;
                        if (!int.TryParse(aiac.flightnumber, out flightNumberInt)) { flightNumberInt = 1; }
                        MainDialog.Instance.createAiFIFO.Enqueue(aiac);
                        simconnect.AICreateEnrouteATCAircraft(aiac.title, aiac.callsign, flightNumberInt, newFp, 1, false,
                                    (Enum)MainDialog.DATA_REQUESTS.CREATE_OFFLINE_ENROUTE_AIRCRAFT);
                    }
                }
            }
        }

        /// <summary>
        /// Returns start, the interpolated points and end. Each step is speed * 15 feet, re-aimed
        /// at end, and speed and altitude move linearly with the share of distance covered. For 100
        /// kt to 20 kt over 6000 ft, the first step is 1500 ft, leaving 4500 (75%), so speed
        /// becomes 80; the next step is then 1200 ft.
        /// </summary>
        private List<GeoLocation> FillUpRoute(GeoLocation start, GeoLocation end)
        {
            List<GeoLocation> route = new List<GeoLocation>();
            route.Add(start);
                
            GeoLocation mid = start.clone();
            double speed = start.AirSpeed;
            double alt = start.Altitude;
            double distanceInFeet = GeoCalc.distanceFeet(start, end);
            double remainingDist = distanceInFeet;
            double dist = speed * 15;

            while (remainingDist > dist)
            {
                double heading = GeoCalc.degreeBearing(mid, end);
                mid = GeoCalc.FindPointAtDistanceFrom(mid, heading, dist / Definitions.NmInFeet);
                remainingDist = GeoCalc.distanceFeet(mid, end);
                double proportion = remainingDist / distanceInFeet;
                speed = start.AirSpeed - (start.AirSpeed - end.AirSpeed) * (1-proportion);
                mid.AirSpeed = speed;
                alt = start.Altitude - (start.Altitude - end.Altitude) * (1 -proportion);
                mid.Altitude = alt;
                route.Add(mid);
                dist = speed * 15;
            }
            route.Add(end);
            return route;
        }

        /// <summary>
        /// Sends the whole aifp as AGL, speed-requested waypoints, followed by a helipad point at
        /// altitude 0 and speed 0. That last point has no AGL flag, so its 0 is an absolute
        /// altitude. Before the waypoint list is set, the battery/alternator, strobe, beacon, nav,
        /// engine start and gear-up events go out. Nothing happens when aifp is null.
        /// </summary>
        public void ChangeFlightplanIntoWpListAGL(AiAircraft aircraft)
        {
            if (aircraft.aifp != null)
            {
                List<SIMCONNECT_DATA_WAYPOINT> structList = new List<SIMCONNECT_DATA_WAYPOINT>();

                SIMCONNECT_DATA_WAYPOINT wp = new SIMCONNECT_DATA_WAYPOINT();

                for (int i = 0; i < aircraft.aifp.waypoints.Count; i++)
                {
                    GeoLocation wpLocation = (GeoLocation)aircraft.aifp.waypoints[i];
                    wp = new SIMCONNECT_DATA_WAYPOINT
                    {
                        Flags = (uint)(0 | SIMCONNECT_WAYPOINT_FLAGS.ALTITUDE_IS_AGL | SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED),
                        Latitude = wpLocation.Latitude,
                        Longitude = wpLocation.Longitude,
                        Altitude = wpLocation.Altitude,
                        ktsSpeed = wpLocation.AirSpeed
                    };
                    structList.Add(wp);
                }

                wp = new SIMCONNECT_DATA_WAYPOINT
                {
                    Flags = (uint)(SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED),
                    Latitude = aircraft.helipadLoc.Latitude,
                    Longitude = aircraft.helipadLoc.Longitude,
                    Altitude = 0,
                    ktsSpeed = 0
                };
                structList.Add(wp);

                SIMCONNECT_DATA_WAYPOINT[] wpList = new SIMCONNECT_DATA_WAYPOINT[structList.Count];
                int index = 0;
                if (Definitions.logCreates) { Console.WriteLine(aircraft.callsign + " wps:"); }
                foreach (SIMCONNECT_DATA_WAYPOINT wpt in structList)
                {
                    if (index == wpList.Length) { break; }
                    wpList[index++] = wpt;
                    if (Definitions.logCreates)
                    {
                        double dist = GeoCalc.distanceFeet(new GeoLocation(wpt.Latitude, wpt.Longitude), aircraft.helipadLoc);
                        Console.WriteLine(" " + (index - 1) + " " + wpt.Altitude + " " + wpt.ktsSpeed + " " + dist);
                    }
                }
                // SetDataOnSimObject gets the waypoints boxed in an object array, one struct per
                // element.
                object[] values = new object[wpList.Length];
                wpList.CopyTo(values, 0);

                simconnect.TransmitClientEvent(aircraft.objectId, (Enum)MainDialog.EVENTS.TOGGLE_MASTER_BATTERY_ALTERNATOR, 1,
                            (Enum)MainDialog.NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                simconnect.TransmitClientEvent(aircraft.objectId, (Enum)MainDialog.EVENTS.STROBE_TOGGLE, 1,
                    (Enum)MainDialog.NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                simconnect.TransmitClientEvent(aircraft.objectId, (Enum)MainDialog.EVENTS.BEACON_TOGGLE, 1,
                    (Enum)MainDialog.NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                simconnect.TransmitClientEvent(aircraft.objectId, (Enum)MainDialog.EVENTS.NAV_TOGGLE, 1,
                    (Enum)MainDialog.NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                simconnect.TransmitClientEvent(aircraft.objectId, (Enum)MainDialog.EVENTS.ENGINE_START, 1,
                    (Enum)MainDialog.NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                simconnect.TransmitClientEvent(aircraft.objectId, (Enum)MainDialog.EVENTS.GEAR_UP, 1,
                    (Enum)MainDialog.NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                simconnect.SetDataOnSimObject(MainDialog.DEFINITIONS.AIWAYPOINTS, aircraft.objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, values);
            }
        }

        /// <summary>
        /// Drains every routed aircraft waiting on _RouteResultQueue, creates each one as an
        /// enroute ATC aircraft at its computed plan position, records the plan, and enqueues the
        /// record after the create call. A COMException stops the timer, but the current tick keeps
        /// draining; any other exception skips only that aircraft.
        /// </summary>
        private void RouteFinderTimer_Tick(object sender, EventArgs e)
        {
            if (_StopMe)
            {
                routeFinderTimer.Stop();
                return;
            }
            AiAircraft airc;

            while (MainDialog.Instance._RouteResultQueue.TryDequeue(out airc))
            {
                if (airc != null)
                {
                    try
                    {
                        // A start within 10 nm of the departure begins the plan at position 0;
                        // otherwise SetLocationOnFlightplan picks the position that matches
                        // startLoc.
                        double mywpDist = GeoCalc.distanceFeet(airc.startLoc, new GeoLocation(airc.aifp.dplat, airc.aifp.dplon));
                        if (mywpDist < 10 * Definitions.NmInFeet)
                        {
                            airc.aifp.fpPos = 0;
                        }
                        else
                        {
                            airc.aifp.fpPos = airc.aifp.SetLocationOnFlightplan(airc.startLoc);
                        }

                        // A flight number that does not parse as an integer leaves the default of
                        // 1.
                        int flightNumberInt = 1;
                        try
                        {
                            flightNumberInt = int.Parse(airc.flightnumber);
                        }
                        catch { }

                        string newFp = airc.aifp.writePlanToFile();
                        simconnect.AICreateEnrouteATCAircraft(airc.title, airc.callsign, flightNumberInt, newFp, airc.aifp.fpPos, false,
                            (Enum)MainDialog.DATA_REQUESTS.CREATE_SIMAI_AIRCRAFT);

                        flightPlanFiFo.Add(airc.aifp);

                        MainDialog.Instance.createAiFIFO.Enqueue(airc);
                        if (Definitions.logCreates) { Console.WriteLine("SimAi enroute enqueue: " + airc.callsign); }
                        // The state changes only after the create call and enqueue have been
                        // issued.
                        airc.trafficState = TRAFFICSTATE.SIMAI_ENROUTE;

                        // These distances only feed the log line. For a position inside the
                        // waypoint list, they use the leg ending at waypoint fppos; past the end,
                        // they use the arrival coordinates.
                        int fppos = Convert.ToInt32(airc.aifp.fpPos);
                        double distToMe = GeoCalc.distanceFeet(MainDialog.Instance.userPosition, airc.startLoc);
                        double distToStart = GeoCalc.distanceFeet(new GeoLocation(airc.aifp.dplat, airc.aifp.dplon), airc.startLoc);
                        double distToDest = GeoCalc.distanceFeet(new GeoLocation(airc.aifp.dplat, airc.aifp.dplon), MainDialog.Instance.userPosition);
                        
                        if (fppos > 0)
                        {
                            if (fppos < airc.aifp.waypoints.Count)
                            {
                                GeoLocation wpy = (GeoLocation)airc.aifp.waypoints[fppos - 1];
                                distToStart = GeoCalc.distanceFeet(wpy, airc.startLoc);
                                distToDest = GeoCalc.distanceFeet(wpy, (GeoLocation)airc.aifp.waypoints[fppos]);
                            }
                            else
                            {
                                distToStart = GeoCalc.distanceFeet(new GeoLocation(airc.aifp.aplat, airc.aifp.aplon), airc.startLoc);
                                distToDest = GeoCalc.distanceFeet(new GeoLocation(airc.aifp.aplat, airc.aifp.aplon), airc.startLoc);
                            }
                        }

                        if (Definitions.logCreates)
                        {
                            profile.logIt("CreatePlane: " + airc.icao24 + " " + airc.callsign + " " + airc.fromICAO.Substring(0, 4) + " " + airc.toICAO.Substring(0, 4) +
                                " fppos: " + airc.aifp.fpPos + " in " + (airc.aifp.waypoints.Count + 2) +
                                " cdist: " + Math.Round(distToDest / Definitions.NmInFeet, 0) +
                                " adist: " + Math.Round(distToStart / Definitions.NmInFeet, 0) +
                                " mydist: " + Math.Round(distToMe / Definitions.NmInFeet, 0) +
                                " alt: " + Math.Round(airc.startLoc.Altitude, 0) +
                                " altfp: " + airc.aifp.cruiseAlt +
                                " " + airc.title +
                                " " + airc.aifp.flightPlanFile);
                        }

                        MainDialog.Instance.AddToCreateLog("plan enroute <" + airc.title + "> <" + airc.callsign + "> <" + newFp + "> <" + airc.aifp.icaoDep + " - " + airc.aifp.icaoArr + "> <" + MainDialog.Instance.createAiFIFO.Count + "> <" + flightPlanFiFo.Count + "> <" + 1 + ">");
                    }
                    catch (System.Runtime.InteropServices.COMException)
                    {
                        routeFinderTimer.Stop();
                    }
                    catch
                    { }
                }
            }
        }

        /// <summary>
        /// Returns the leading code when a longer string has a space after its first character:
        /// "ABCD Some Name" gives "ABCD" and "ABCD" stays "ABCD". A string with a leading space
        /// (IndexOf 0) is only trimmed, and null returns null.
        /// </summary>
        public string CutIcaoFromString(string icao)
        {
            if(icao == null) { return null; }
            if(icao.Length > 4 && icao.IndexOf(" ") > 0)
            {
                return icao.Substring(0, icao.IndexOf(" ")).Trim();
            }
            return icao.Trim();
        }

        /// <summary>
        /// LIVE mode recreates a non-ATC aircraft at currentLoc, not startLoc, and takes the
        /// heading from startLoc toward NextWaypoint; unlike dispatchLive, it does not default a
        /// zero altitude. SIMAI mode reruns dispatchWithFlightPlan and ignores its result. Other
        /// modes do nothing.
        /// </summary>
        public void RecreateAiAircraft(AiAircraft newAc)
        {
            if (profile.mode == OPERATION_MODE.LIVE)
            {
                double headingDeg = GeoCalc.degreeBearing(newAc.startLoc, newAc.NextWaypoint);

                newAc.startLocation.Altitude = Math.Round(newAc.currentLoc.Altitude, 0);
                newAc.startLocation.Latitude = newAc.currentLoc.Latitude;
                newAc.startLocation.Longitude = newAc.currentLoc.Longitude;
                newAc.startLocation.Pitch = newAc.currentLoc.Pitch;
                newAc.startLocation.Bank = newAc.currentLoc.Bank;
                newAc.startLocation.Heading = headingDeg;
                newAc.startLocation.OnGround = Convert.ToUInt32(newAc.currentLoc.OnGround);
                newAc.startLocation.Airspeed = Convert.ToUInt32(newAc.currentLoc.AirSpeed);

                if (newAc.callsign == null) { newAc.callsign = "N/A"; }

                if (newAc.callsign.Length > 10)
                {
                    newAc.callsign = newAc.callsign.Substring(0, 10);
                }
                if (Definitions.logCreates)
                {
                    profile.logIt("rca<" + newAc.title + "> <" + newAc.callsign + ">");
                    profile.logIt(newAc.startLocation.Latitude + " " +
                                    newAc.startLocation.Longitude + " " +
                                    newAc.startLocation.Altitude + " " +
                                    newAc.startLocation.Airspeed + " " +
                                    newAc.startLocation.Heading);
                }
                MainDialog.Instance.AddToCreateLog("live 2 <" + newAc.title + "> <" + newAc.callsign + "> <" +
                newAc.startLocation.Latitude + " " +
                newAc.startLocation.Longitude + " " +
                newAc.startLocation.Altitude + " " +
                newAc.startLocation.Airspeed + " " +
                newAc.startLocation.Heading + ">");
                simconnect.AICreateNonATCAircraft(newAc.title, newAc.callsign, newAc.startLocation, (Enum)MainDialog.DATA_REQUESTS.CREATE_LIVE_AIRCRAFT);
                MainDialog.Instance.createAiFIFO.Enqueue(newAc);
                if (Definitions.logCreates) { Console.WriteLine("recreate enqueue: " + newAc.callsign); }
            }

            if (profile.mode == OPERATION_MODE.SIMAI)
            {
                dispatchWithFlightPlan(newAc);
            }
        }

        /// <summary>
        /// The id must belong to a tracked aircraft, because the record is read before removal.
        /// removeAI cancels its data loops, takes it off its list and deletes the object, and then
        /// a non-ATC aircraft is created again at startLoc and enqueued for id pairing.
        /// </summary>
        public void reDispatchAi(uint objectId)
        {
            AiAircraft newAc = getAiAircraft(objectId);
            removeAI(newAc.objectId);

            double headingDeg = GeoCalc.degreeBearing(newAc.startLoc, newAc.NextWaypoint);

            newAc.startLocation.Altitude = Math.Round(newAc.startLoc.Altitude, 0);
            newAc.startLocation.Latitude = newAc.startLoc.Latitude;
            newAc.startLocation.Longitude = newAc.startLoc.Longitude;
            newAc.startLocation.Pitch = newAc.startLoc.Pitch;
            newAc.startLocation.Bank = newAc.startLoc.Bank;
            newAc.startLocation.Heading = headingDeg;
            newAc.startLocation.OnGround = Convert.ToUInt32(newAc.startLoc.OnGround);
            newAc.startLocation.Airspeed = Convert.ToUInt32(newAc.startLoc.AirSpeed);

            if (Definitions.logCreates)
            {
                profile.logIt("<" + newAc.title + "> <" + newAc.callsign + ">");
                profile.logIt(newAc.startLocation.Latitude + " " +
                                newAc.startLocation.Longitude + " " +
                                newAc.startLocation.Altitude + " " +
                                newAc.startLocation.Airspeed + " " +
                                newAc.startLocation.Heading);
            }

            MainDialog.Instance.AddToCreateLog("live 3 <" + newAc.title + "> <" + newAc.callsign + "> <" +
                newAc.startLocation.Latitude + " " +
                newAc.startLocation.Longitude + " " +
                newAc.startLocation.Altitude + " " +
                newAc.startLocation.Airspeed + " " +
                newAc.startLocation.Heading + ">");
            simconnect.AICreateNonATCAircraft(newAc.title, newAc.callsign, newAc.startLocation, (Enum)MainDialog.DATA_REQUESTS.CREATE_LIVE_AIRCRAFT);
            MainDialog.Instance.createAiFIFO.Enqueue(newAc);
            if(Definitions.logCreates) { Console.WriteLine("redispatch enqueue: " + newAc.callsign); }
        }

        /// <summary>
        /// Binds the oldest queued record to the new object id and clears its UnableToCreate entry.
        /// It optionally sets a flight plan, writes the ATC name struct, adds the record to liveAI,
        /// sends waypoints unless the aircraft is parked, and reserves a native data request id. It
        /// returns the icao24, or null when the queue is empty.
        /// </summary>
        public string createWaypointsForAi(uint objectId)
        {
            AiAircraft newAc;
            if (MainDialog.Instance.createAiFIFO.TryDequeue(out newAc))
            {
                if(Definitions.logCreates) { Console.WriteLine("live dequeue " + newAc.callsign); }
                newAc.objectId = objectId;
                if (UnableToCreate.ContainsKey(newAc.icao24)) { UnableToCreate.Remove(newAc.icao24); }
                if (profile.AddFlightInfo)
                {
                    SetFlightPlanForLiveAi(newAc);
                }

                MainDialog.nameStruct nameStr = new MainDialog.nameStruct();
                // The limits are 10 characters for the ATC id, 50 for the airline name and 6 for
                // the flight number; CutToLength passes null through.
                nameStr.atcId = CutToLength(newAc.callsign, 10);

                if (newAc.airline != null && newAc.airline.Name != null)
                {
                    nameStr.atcAirline = CutToLength(newAc.airline.Name, 50);
                }
                // With long names off, a non-empty short atcAirline replaces the airline name and
                // is upper-cased, so "Example Air" becomes "EXAMPLE AIR".
                if (!profile.UseLongAirlineNames && newAc.atcAirline != null && newAc.atcAirline.Length > 0)
                {
                    nameStr.atcAirline = CutToLength(newAc.atcAirline, 50).ToUpper();
                }

                nameStr.flightNumber = CutToLength(newAc.flightnumber, 6);
                if (Definitions.logCreates) { profile.logIt("<" + nameStr.atcId + "><" + nameStr.atcAirline + "><" + nameStr.flightNumber + ">"); }

                simconnect.SetDataOnSimObject(MainDialog.DEFINITIONS.ACNAME, objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, nameStr);
                liveAI.Add(newAc);
                MainDialog.Instance.RemoveFromCreateBuffer(newAc.icao24, 0);
                // Parked aircraft get no waypoints; every other state goes to
                // SendWaypointsToPlane, which may still skip sending by state.
                if (newAc.trafficState != TRAFFICSTATE.PARKED)
                {
                    SendWaypointsToPlane(newAc);
                }

                // Without a free offset, the record is kept in liveAI but gets no per-second data
                // request.
                int offsetNum = GetFreeDataRequestOffset();
                if (offsetNum != -1)
                {
                    newAc.baseDataRequest = MainDialog.DATA_REQUESTS.NATIVE_AI_DATA_BASE;
                    newAc.dataRequestOffset = offsetNum;

                    simconnect.RequestDataOnSimObject(newAc.boundDataRequest(), MainDialog.DEFINITIONS.AI_DATASTRUCT, newAc.objectId,
                        SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                    newAc.boundDefinition = MainDialog.DEFINITIONS.AI_DATASTRUCT;
                }

                return newAc.icao24;
            }

            return null;
        }

        /// <summary>
        /// Same id binding as createWaypointsForAi for flight-plan-created aircraft, but it sets no
        /// flight plan, sends no waypoints and passes 1 instead of 0 to RemoveFromCreateBuffer.
        /// </summary>
        public string assignIdToAi(uint objectId)
        {
            AiAircraft newAc;
            if (MainDialog.Instance.createAiFIFO.TryDequeue(out newAc))
            {
                if(Definitions.logCreates) { Console.WriteLine("SimAi dequeue " + newAc.callsign); }
                newAc.objectId = objectId;
                if (UnableToCreate.ContainsKey(newAc.icao24)) { UnableToCreate.Remove(newAc.icao24); }
                MainDialog.nameStruct nameStr = new MainDialog.nameStruct();
                nameStr.atcId = CutToLength(newAc.callsign, 10);

                if (newAc.airline != null)
                {
                    nameStr.atcAirline = CutToLength(newAc.airline.Name, 50);
                }
                if (!profile.UseLongAirlineNames && newAc.atcAirline != null && newAc.atcAirline.Length > 0)
                {
                    nameStr.atcAirline = CutToLength(newAc.atcAirline, 50).ToUpper();
                }

                nameStr.flightNumber = CutToLength(newAc.flightnumber, 6);

                if (Definitions.logCreates) { profile.logIt("<" + nameStr.atcId + "><" + nameStr.atcAirline + "><" + nameStr.flightNumber + ">"); }

                simconnect.SetDataOnSimObject(MainDialog.DEFINITIONS.ACNAME, objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, nameStr);
                if(Definitions.logCreates) { profile.logIt("Assigned " + newAc.callsign + " to " + newAc.icao24); }
                MainDialog.Instance.RemoveFromCreateBuffer(newAc.icao24, 1);
                liveAI.Add(newAc);
                int offsetNum = GetFreeDataRequestOffset();
                if (offsetNum != -1)
                {
                    newAc.baseDataRequest = MainDialog.DATA_REQUESTS.NATIVE_AI_DATA_BASE;
                    newAc.dataRequestOffset = offsetNum;

                    simconnect.RequestDataOnSimObject(newAc.boundDataRequest(), MainDialog.DEFINITIONS.AI_DATASTRUCT, newAc.objectId,
                        SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                    newAc.boundDefinition = MainDialog.DEFINITIONS.AI_DATASTRUCT;
                }

                return newAc.icao24;
            }

            return null;
        }

        /// <summary>
        /// Sends a one-element waypoint list: a ground, AGL, speed-requested point at the given
        /// position and speed.
        /// </summary>
        public void SendSingleWaypointToPlane(uint objectId, GeoLocation point)
        {
            SIMCONNECT_DATA_WAYPOINT[] structList = new SIMCONNECT_DATA_WAYPOINT[1];
            SIMCONNECT_DATA_WAYPOINT structData = new SIMCONNECT_DATA_WAYPOINT
            {
                Flags = (uint)(0 | SIMCONNECT_WAYPOINT_FLAGS.ON_GROUND | SIMCONNECT_WAYPOINT_FLAGS.ALTITUDE_IS_AGL | SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED),
                Altitude = point.Altitude,
                Latitude = point.Latitude,
                Longitude = point.Longitude,
                ktsSpeed = point.AirSpeed
            };
            structList[0] = structData;

            object[] values = new object[structList.Length];
            structList.CopyTo(values, 0);
            simconnect.SetDataOnSimObject(MainDialog.DEFINITIONS.AIWAYPOINTS, objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, values);
        }


        /// <summary>
        /// The first point gets 25 kt when the start is under 2500 ft away or the turn-off exceeds
        /// 45 degrees, and 50 kt otherwise. Later points get 20 kt, slowing to 10 within 600 ft of
        /// the last point and to 5 within 200 ft; the last point is 0 ft from itself, so it always
        /// gets 5.
        /// </summary>
        public void SendTaxiInWaypointsToPlane(uint objectId, List<GeoLocation> route, double distToStart, double turnOffDegrees)
        {
            List<SIMCONNECT_DATA_WAYPOINT> structList = new List<SIMCONNECT_DATA_WAYPOINT>();

            SIMCONNECT_DATA_WAYPOINT structData;
            int wpnum = 0;
            foreach (GeoLocation point in route)
            {
                structData = new SIMCONNECT_DATA_WAYPOINT
                {
                    Flags = (uint)(0 | SIMCONNECT_WAYPOINT_FLAGS.ON_GROUND | SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED),
                    Altitude = 0,
                    Latitude = point.Latitude,
                    Longitude = point.Longitude
                };
                if (wpnum == 0)
                {
                    if (distToStart < 2500 || turnOffDegrees > 45)
                    {
                        structData.ktsSpeed = 25;
                    }
                    else
                    {
                        structData.ktsSpeed = 50;
                    }
                }
                else
                {
                    double wpDist = GeoCalc.distanceFeet(point, route[route.Count - 1]);
                    if (wpDist < 600)
                    {
                        structData.ktsSpeed = 10;
                        if (wpDist < 200)
                        {
                            structData.ktsSpeed = 5;
                        }
                    }
                    else
                    {
                        structData.ktsSpeed = 20;
                    }
                }
                structList.Add(structData);
                wpnum++;
            }

            SIMCONNECT_DATA_WAYPOINT[] wpList = new SIMCONNECT_DATA_WAYPOINT[structList.Count];
            int index = 0;
            foreach (SIMCONNECT_DATA_WAYPOINT wp in structList)
            {
                wpList[index++] = wp;
            }
            object[] values = new object[wpList.Length];
            wpList.CopyTo(values, 0);

            simconnect.SetDataOnSimObject(MainDialog.DEFINITIONS.AIWAYPOINTS, objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, values);
        }

        /// <summary>
        /// Resets obsoleteCount, then sends nextWaypoint, preceded by a flyby point when a
        /// touchdown is being prepared. Nothing is sent in TOUCHDOWN_SET or TAXI_IN, nor in TAKEOFF
        /// or ENROUTE while the next waypoint is below 1500.
        /// </summary>
        public void SendWaypointsToPlane(AiAircraft aiac)
        {
            aiac.obsoleteCount = 0;
            if (aiac.trafficState == TRAFFICSTATE.TAKEOFF || aiac.trafficState == TRAFFICSTATE.ENROUTE)
            {
                if (aiac.nextWaypoint.Altitude < 1500) { return; }
            }
            if (aiac.trafficState != TRAFFICSTATE.TOUCHDOWN_SET &&
                aiac.trafficState != TRAFFICSTATE.TAXI_IN)
            {
                List<SIMCONNECT_DATA_WAYPOINT> structList = new List<SIMCONNECT_DATA_WAYPOINT>();

                if (aiac.trafficState == TRAFFICSTATE.TOUCHDOWN_PREPARED)
                {
                    double headingToRunway = GeoCalc.degreeBearing(aiac.currentLoc, aiac.runwayPoint.MyLocation);
                    double distToStart = GeoCalc.distanceFeet(aiac.currentLoc, aiac.runwayPoint.MyLocation);
                    double turnoffNew = GeoCalc.GetAngleBetween(aiac.runwayPoint.heading, headingToRunway);
                    double currentHeading = aiac.currentLoc.Heading;
                    // Farther than 12000 ft from the runway point, the aircraft is offset 15
                    // degrees to the side the turn-off sign points. Starting 50 ft out, the code
                    // steps outward in 50 ft steps, up to 6000 ft, while the angle between the
                    // bearing to the runway and the runway heading keeps shrinking, and stops at
                    // the first step that does not improve it.
                    if (distToStart > 12000)
                    {
                        if (turnoffNew > 0)
                        {
                            currentHeading = headingToRunway + 15;
                            if (currentHeading > 360) { currentHeading -= 360; }
                        }
                        else
                        {
                            currentHeading = headingToRunway - 15;
                            if (currentHeading < 0) { currentHeading += 360; }
                        }

                        double distToTraget = 50;
                        GeoLocation flybyLoc = GeoCalc.FindPointAtDistanceFrom(aiac.currentLoc, currentHeading, distToTraget / Definitions.NmInFeet);
                        
                        headingToRunway = GeoCalc.degreeBearing(flybyLoc, aiac.runwayPoint.MyLocation);
                        double turnoffOld = 360;
                        double turnoffCurr = 0;
                        while (turnoffOld > turnoffCurr && distToTraget < 6000 /* ft */)
                        {
                            turnoffOld = Math.Abs(GeoCalc.GetAngleBetween(headingToRunway, aiac.runwayPoint.heading));
                            headingToRunway = GeoCalc.degreeBearing(flybyLoc, aiac.runwayPoint.MyLocation);
                            turnoffCurr = Math.Abs(GeoCalc.GetAngleBetween(headingToRunway, aiac.runwayPoint.heading));
                            distToTraget += 50;
                            flybyLoc = GeoCalc.FindPointAtDistanceFrom(aiac.currentLoc, currentHeading, distToTraget / Definitions.NmInFeet);
                        }

                        double flybyDist = GeoCalc.distanceFeet(aiac.currentLoc, flybyLoc);
                        // The flyby is added only beyond 600 ft. kt2fs is feet per minute, so
                        // timeTo is in minutes and the altitude drops 650 ft per minute: at 150
                        // kt, 2.5 × NmInFeet feet per minute.
                        if (flybyDist > 600)
                        {
                            SIMCONNECT_DATA_WAYPOINT flyby = new SIMCONNECT_DATA_WAYPOINT
                            {
                                Flags = (uint)(SIMCONNECT_WAYPOINT_FLAGS.COMPUTE_VERTICAL_SPEED | SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED),
                                Latitude = flybyLoc.Latitude,
                                Longitude = flybyLoc.Longitude
                            };
                            double kt2fs = aiac.currentLoc.AirSpeed / 60 * Definitions.NmInFeet;
                            double timeTo = flybyDist / kt2fs;
                            flyby.Altitude = Math.Round(flybyLoc.Altitude - (timeTo * 650), 0);
                            flyby.ktsSpeed = aiac.currentLoc.AirSpeed;
                            structList.Add(flyby);
                        }
                    }
                    // The state moves on even when no flyby was added, so this preparation runs
                    // only once per approach.
                    aiac.trafficState = TRAFFICSTATE.TOUCHDOWN_SET;
                }
                structList.Add(aiac.nextWaypoint);
                SIMCONNECT_DATA_WAYPOINT[] wpList = new SIMCONNECT_DATA_WAYPOINT[structList.Count];
                int index = 0;
                foreach (SIMCONNECT_DATA_WAYPOINT wp in structList)
                {
                    wpList[index++] = wp;
                }
                object[] values = new object[wpList.Length];
                wpList.CopyTo(values, 0);
                simconnect.SetDataOnSimObject(MainDialog.DEFINITIONS.AIWAYPOINTS, aiac.objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, values);
            }
        }

        /// <summary>
        /// Steers a slewed object on the ground. The heading rate comes from the bearing between
        /// the two positions, clamped to ±0.5 per second, square-rooted into a slew rate and
        /// sign-inverted. A large heading error stops forward and sideways motion so the object
        /// turns in place. Otherwise the forward rate follows ground speed, for example 30 ft/s: 30
        /// × 0.3048 × 45678 ≈ 417680, whose square root gives about 646, and the sideways rate is
        /// zero.
        /// </summary>
        private void SlewToPositionTaxi(GeoLocation oldPos, GeoLocation newPos, uint objectId, double passedSeconds, double altAboveGround, bool backwardAllowed)
        {
            int rate;
            double distanceInFeet = GeoCalc.distanceFeet(oldPos.Latitude, oldPos.Longitude, newPos.Latitude, newPos.Longitude);
            double radsPerSec = GeoCalc.GetAngleBetweenRadians(newPos.Bank, oldPos.Bank) / passedSeconds;
            rate = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(radsPerSec * 11240000))));
            if (radsPerSec > 0) { rate *= -1; }

            radsPerSec = GeoCalc.GetAngleBetweenRadians(newPos.Pitch, oldPos.Pitch) / passedSeconds;
            rate = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(radsPerSec * 11240000))));
            if (radsPerSec > 0) { rate *= -1; }

            double altPerSec = (newPos.Altitude - oldPos.Altitude) / passedSeconds;
            rate = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(altPerSec * 0.3048 * 3084000))));
            if (altPerSec > 0) { rate *= -1; }
            if (rate <= 0 || altAboveGround > 0)
            {
                if (distanceInFeet < 0)
                {
                    simconnect.TransmitClientEvent(objectId, (Enum)MainDialog.EVENTS.AXIS_SLEW_HEADING_SET, EncodeInt(0), 
                               (Enum)MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    simconnect.TransmitClientEvent(objectId, (Enum)MainDialog.EVENTS.AXIS_SLEW_HEADING_SET, EncodeInt(0), 
                               (Enum)MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    simconnect.TransmitClientEvent(objectId, (Enum)MainDialog.EVENTS.AXIS_SLEW_AHEAD_SET, EncodeInt(0), 
                               (Enum)MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    return;
                }
            }
            
            double headingDelta = GeoCalc.heading_delta(GeoCalc.bearing(oldPos.Latitude, oldPos.Longitude, newPos.Latitude, newPos.Longitude), oldPos.Heading);
            radsPerSec = (headingDelta / passedSeconds);
            radsPerSec = limitValueMax(radsPerSec, 0.5);
            rate = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(radsPerSec * 11240000))));
            if (radsPerSec > 0) { rate *= -1; }
            simconnect.TransmitClientEvent(objectId, (Enum)MainDialog.EVENTS.AXIS_SLEW_HEADING_SET, EncodeInt(rate),
                       (Enum)MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

            if (Math.Abs(headingDelta) > 0.8 /* 45 degree */)
            {
                rate = 0;
                simconnect.TransmitClientEvent(objectId, (Enum) MainDialog.EVENTS.AXIS_SLEW_AHEAD_SET, EncodeInt(rate),
                       (Enum)MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                simconnect.TransmitClientEvent(objectId, (Enum)MainDialog.EVENTS.AXIS_SLEW_SIDEWAYS_SET, EncodeInt(rate),
                       (Enum)MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                return;
            }

            double feetPerSec = distanceInFeet / passedSeconds;

            rate = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(feetPerSec * 0.3048 * 45678))));
            if (feetPerSec < 0)
            {
                if (backwardAllowed) 
                { 
                    rate = -1 * rate; 
                }
                else
                {
                    rate = 0;
                }
            }

            simconnect.TransmitClientEvent(objectId, (Enum) MainDialog.EVENTS.AXIS_SLEW_AHEAD_SET, EncodeInt(rate),
                    (Enum)MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            rate = 0;
            simconnect.TransmitClientEvent(objectId, (Enum) MainDialog.EVENTS.AXIS_SLEW_SIDEWAYS_SET, EncodeInt(rate),
                    (Enum)MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
        }

        /// <summary>
        /// Caps the magnitude and keeps the sign: with a limit of 0.5, 0.7 becomes 0.5, -0.7
        /// becomes -0.5 and 0.3 stays 0.3.
        /// </summary>
        private double limitValueMax(double value, double posLimit)
        {
            if (value >= 0)
            {
                if (value > posLimit) { return posLimit; }
            }
            else
            {
                if (Math.Abs(value) > posLimit) { return -1 * posLimit; }
            }
            return value;
        }

        /// <summary>
        /// Raises the magnitude to at least the limit: with 0.5, 0.2 becomes 0.5, -0.2 becomes
        /// -0.5, and 0 counts as positive and becomes 0.5.
        /// </summary>
        private double limitValueMin(double value, double posLimit)
        {
            if (value >= 0)
            {
                if (value < posLimit) { return posLimit; }
            }
            else
            {
                if (Math.Abs(value) < posLimit) { return -1 * posLimit; }
            }
            return value;
        }

        /// <summary>
        /// Drives a slewed object from recorded positions by sending bank, pitch, altitude,
        /// heading, forward and sideways slew rates. Each rate is stored in retSet so the next call
        /// can average it and damp sign reversals. Exceptions are logged and stop only the rates
        /// not yet sent.
        /// </summary>
        private void SlewToPositionBinPlayback(GeoLocation oldPos, GeoLocation newPos, uint objectId, double passedSeconds, SlewDataset retSet, double altAboveGround, bool backwardAllowed)
        {
            try
            {
                int rate;
                double distanceInFeet = GeoCalc.distanceFeet(oldPos.Latitude, oldPos.Longitude, newPos.Latitude, newPos.Longitude);
                string logStr="";
                logStr += "sec: " + passedSeconds + " dist: " + distanceInFeet + " rate: " + (distanceInFeet / passedSeconds);
                double radsPerSec = GeoCalc.GetAngleBetweenRadians(newPos.Bank, oldPos.Bank) / passedSeconds;
                rate = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(radsPerSec * 11240000))));
                if (radsPerSec > 0) { rate *= -1; }
                retSet.bankrate = rate;
                simconnect.TransmitClientEvent(objectId, (Enum)MainDialog.EVENTS.AXIS_SLEW_BANK_SET, EncodeInt(retSet.bankrate),
                           (Enum)MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                radsPerSec = GeoCalc.GetAngleBetweenRadians(newPos.Pitch, oldPos.Pitch) / passedSeconds;
                rate = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(radsPerSec * 11240000))));
                if (radsPerSec > 0) { rate *= -1; }
                // Beyond 90 degrees of bank the object is inverted, so the pitch direction flips.
                if(Math.Abs(newPos.Bank) > (Math.PI / 2)) { rate *= -1; }
                retSet.pitchrate = rate;
                simconnect.TransmitClientEvent(objectId, (Enum)MainDialog.EVENTS.AXIS_SLEW_PITCH_SET, EncodeInt(retSet.pitchrate),
                           (Enum)MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                double altDelta = newPos.Altitude - oldPos.Altitude;
                double altPerSec = altDelta / passedSeconds;
                rate = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(altPerSec * 0.3048 * 3084000))));
                // Climbs of more than 5 ft are averaged over VerticalAccuracy samples; anything
                // else resets that average to the current rate.
                if (altDelta > 5)
                {
                    rate = retSet.AverageValue(retSet.dampenVertical, rate, Definitions.Instance.VerticalAccuracy);
                }
                else
                {
                    retSet.ClearAverage(retSet.dampenVertical, rate);
                }
                if (altPerSec > 0) { rate *= -1; }
                retSet.altrate = DampenRate(retSet.altrate, rate);

                // A positive rate means descent, so on or below ground level only climb or zero
                // commands are sent. retSet.altrate is still updated when nothing is sent.
                if (rate <= 0 || altAboveGround > 0)
                {
                    simconnect.TransmitClientEvent(objectId, (Enum)MainDialog.EVENTS.AXIS_SLEW_ALT_SET, EncodeInt(retSet.altrate),
                               (Enum)MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                }

                radsPerSec = GeoCalc.heading_delta(newPos.Heading, oldPos.Heading) / passedSeconds;
                rate = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(radsPerSec * 11240000))));
                if (radsPerSec > 0) { rate *= -1; }
                retSet.headingrate = rate;
                simconnect.TransmitClientEvent(objectId, (Enum)MainDialog.EVENTS.AXIS_SLEW_HEADING_SET, EncodeInt(retSet.headingrate),
                           (Enum)MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                double headingDelta = GeoCalc.heading_delta(GeoCalc.bearing(oldPos.Latitude, oldPos.Longitude, newPos.Latitude, newPos.Longitude), 
                    newPos.Heading);

                // Splits the travelled distance along and across the new heading; Math.Cos and
                // Math.Sin treat headingDelta as radians. A delta of 0 puts all the motion
                // forward.
                double positionDeltaY = Math.Cos(headingDelta) * distanceInFeet;
                double positionDeltaX = Math.Sin(headingDelta) * distanceInFeet;
                
                double feetPerSec = positionDeltaY / passedSeconds;
                rate = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(feetPerSec * 0.3048 * 45678))));

                rate = retSet.AverageValue(retSet.dampenForward, rate, Definitions.Instance.ForwardAccuracy);

                if (feetPerSec < 0)
                {
                    if (backwardAllowed)
                    {
                        rate = -1 * rate;
                    }
                    else
                    {
                        rate = 0;
                    }
                }
                retSet.forwardrate = DampenRate(retSet.forwardrate, rate);
                logStr += " rate: " + retSet.forwardrate;
                simconnect.TransmitClientEvent(objectId, (Enum) MainDialog.EVENTS.AXIS_SLEW_AHEAD_SET, EncodeInt(retSet.forwardrate),
                        (Enum)MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                feetPerSec = positionDeltaX / passedSeconds;
                rate = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(feetPerSec * 0.3048 * 45678))));
                rate = retSet.AverageValue(retSet.dampenSideways, rate, Definitions.Instance.SidewaysAccuracy);
                // Positive lateral motion maps to a negative sideways rate, in the same inverted
                // convention as the other axes.
                if (feetPerSec > 0)
                {
                    rate *= -1;
                }
                retSet.sidewaysrate = DampenRate(retSet.sidewaysrate, rate);
                simconnect.TransmitClientEvent(objectId, (Enum) MainDialog.EVENTS.AXIS_SLEW_SIDEWAYS_SET, EncodeInt(retSet.sidewaysrate),
                        (Enum)MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            }
            catch(Exception e)
            {
                profile.logIt("SlewToPositionBinPlayback " + e.Message + " " + e.StackTrace);
            }
        }

        /// <summary>
        /// Clamps to ±16383. Non-negative values pass through, and negatives become 0xFFFFFFFF plus
        /// the value, computed as a long: -1 gives 4294967294 and -16383 gives 4294950912.
        /// </summary>
        private uint EncodeInt(int val)
        {
            if(val > 16383) { val = 16383; }
            if(val < -16383) { val = -16383; }
            if (val >= 0)
            {
                return Convert.ToUInt32(val);
            }
            return Convert.ToUInt32(0xFFffFFFF + val);
        }

        /// <summary>
        /// When the sign flips between the previous and new rate, the new rate is scaled by 1 /
        /// difference. For -100 to 300, 300 / 400 = 0.75 rounds to 1; for 500 to -500, -0.5 rounds
        /// to even, giving 0. With the same sign or a zero, the new rate passes through.
        /// </summary>
        private int DampenRate(int rate1, int rate2)
        {
            if (rate1 < 0 && rate2 > 0)
            {
                double factor = (1 / ((double)rate2 - (double)rate1));
                if (factor > 1) { factor = 0.15; }
                return Convert.ToInt32((double)rate2 * factor);
            }
            else if (rate1 > 0 && rate2 < 0)
            {
                double factor = (1 / ((double)rate1 - (double)rate2));
                if (factor > 1) { factor = 0.15; }
                return Convert.ToInt32((double)rate2 * factor);
            }
            return rate2;
        }

        /// <summary>
        /// Above 10000, only a fifth of the excess is kept: 15000 becomes 11000, and 10000 is
        /// returned unchanged.
        /// </summary>
        private int LinearizeRate(int rate)
        {
            if(rate > 10000)
            {
                double diff = (1.0 * rate) - 10000.0;
                diff = 10000 + (diff * 0.2);
                return Convert.ToInt32(diff);
            }
            return rate;
        }

        /// <summary>
        /// Searches liveAI, then staticAircraft, then offlineTraffic, and returns the first record
        /// with that object id, or null.
        /// </summary>
        public AiAircraft getAiAircraft(uint objectId)
        {
            foreach (AiAircraft aicRef in liveAI)
            {
                if (aicRef.objectId == objectId) { return aicRef; }
            }

            foreach(AiAircraft aicRef in staticAircraft)
            {
                if (aicRef.objectId == objectId) { return aicRef; }
            }

            foreach (AiAircraft aicRef in offlineTraffic)
            {
                if (aicRef.objectId == objectId) { return aicRef; }
            }

            return null;
        }

        /// <summary>
        /// Offline traffic is not searched by icao24; only liveAI and staticAircraft, in that
        /// order.
        /// </summary>
        public AiAircraft getAiAircraft(string icao24)
        {
            foreach (AiAircraft aicRef in liveAI)
            {
                if (aicRef.icao24.Equals(icao24)) { return aicRef; }
            }

            foreach (AiAircraft aicRef in staticAircraft)
            {
                if (aicRef.icao24.Equals(icao24)) { return aicRef; }
            }

            return null;
        }

        /// <summary>
        /// Cancels each bound data request by setting its period to NEVER, removes every object,
        /// and empties all three lists. Offline aircraft also lose a chaser object whose id is
        /// neither 0 nor Definitions.createId. Gates are not released here.
        /// </summary>
        public void RemoveAllAi()
        {
            foreach (AiAircraft aircraft in liveAI)
            {
                if (aircraft.boundDataRequest() != 0)
                {
                    simconnect.RequestDataOnSimObject(aircraft.boundDataRequest(), aircraft.boundDefinition, aircraft.objectId,
                        SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                }
                simconnect.AIRemoveObject(aircraft.objectId, (Enum)MainDialog.DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
            }
            liveAI.Clear();

            foreach (AiAircraft aircraft in staticAircraft)
            {
                if (aircraft.boundDataRequest() != 0)
                {
                    simconnect.RequestDataOnSimObject(aircraft.boundDataRequest(), aircraft.boundDefinition, aircraft.objectId,
                        SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                }
                simconnect.AIRemoveObject(aircraft.objectId, (Enum)MainDialog.DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
            }
            staticAircraft.Clear();

            foreach (AiAircraft aircraft in offlineTraffic)
            {
                if(aircraft.boundDataRequest() != 0)
                {
                    simconnect.RequestDataOnSimObject(aircraft.boundDataRequest(), aircraft.boundDefinition, aircraft.objectId, 
                        SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                }

                if (aircraft.chaserLoopRequest != 0)
                {
                    if (aircraft.chaserObjectId != 0 && aircraft.chaserObjectId != Definitions.createId)
                    {
                        simconnect.RequestDataOnSimObject(aircraft.chaserLoopRequest, MainDialog.DEFINITIONS.AC_POSITIONSTRUCT, aircraft.chaserObjectId,
                            SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                        simconnect.AIRemoveObject(aircraft.chaserObjectId, (Enum)MainDialog.DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
                    }
                }

                simconnect.AIRemoveObject(aircraft.objectId, (Enum)MainDialog.DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
            }
            offlineTraffic.Clear();
        }

        /// <summary>
        /// The break after each Remove matters, because changing a List while a foreach runs over
        /// it throws InvalidOperationException on the next step. Only the first list that holds the
        /// id is changed. Its data loops and chaser are then stopped and its gates freed, but the
        /// object itself stays in the simulator until removeAI deletes it.
        /// </summary>
        public void StopDataLoops(uint objectId)
        {
            AiAircraft airc = null;
            bool done = false;
            foreach (AiAircraft aircraft in liveAI)
            {
                if (aircraft.objectId == objectId)
                {
                    airc = aircraft;
                    liveAI.Remove(aircraft);
                    done = true;
                    break;
                }
            }
            
            if (!done)
            {
                foreach (AiAircraft aircraft in staticAircraft)
                {
                    if (aircraft.objectId == objectId)
                    {
                        airc = aircraft;
                        staticAircraft.Remove(aircraft);
                        done = true;
                        break;
                    }
                }
            }

            if (!done)
            {
                foreach (AiAircraft aircraft in offlineTraffic)
                {
                    if (aircraft.objectId == objectId)
                    {
                        airc = aircraft;
                        offlineTraffic.Remove(aircraft);
                        done = true;
                        break;
                    }
                }
            }

            if (airc != null)
            {
                if (airc.boundDataRequest() != 0)
                {
                    simconnect.RequestDataOnSimObject(airc.boundDataRequest(), airc.boundDefinition, objectId,
                        SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                }
                if(airc.chaserLoopRequest != 0)
                {
                    if (airc.chaserObjectId != 0 && airc.chaserObjectId != Definitions.createId)
                    {
                        simconnect.RequestDataOnSimObject(airc.chaserLoopRequest, MainDialog.DEFINITIONS.AC_POSITIONSTRUCT, airc.chaserObjectId,
                            SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                        simconnect.AIRemoveObject(airc.chaserObjectId, (Enum)MainDialog.DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
                    }
                }
                if(airc.arrivalGate != null)
                {
                    airc.arrivalGate.Occupied = false;
                }
                if(airc.departureGate != null)
                {
                    airc.departureGate.Occupied = false;
                }
            }
        }

        /// <summary>
        /// The data loops are stopped before the object is removed. An id that is not tracked still
        /// gets the remove call.
        /// </summary>
        public void removeAI(uint objectId)
        {
            StopDataLoops(objectId);
            simconnect.AIRemoveObject(objectId, (Enum)MainDialog.DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
        }

        /// <summary>
        /// Stops the record's data request, adds it to staticAircraft, and removes the first liveAI
        /// entry with the same id. The return right after Remove ends the loop before the changed
        /// list is enumerated again. A record that is not in liveAI is still added.
        /// </summary>
        public void MakeAiStatic(AiAircraft airc)
        {
            if((airc.boundDataRequest()) != 0)
            {
                simconnect.RequestDataOnSimObject(airc.boundDataRequest(), airc.boundDefinition, airc.objectId,
                    SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
            }
            staticAircraft.Add(airc);

            foreach (AiAircraft aicRef in liveAI)
            {
                if (airc.objectId == aicRef.objectId)
                {
                    liveAI.Remove(aicRef);
                    return;
                }
            }
        }

        public bool IsOfflineId(uint aiId)
        {
            foreach (AiAircraft aicRef in offlineTraffic)
            {
                if (aicRef.objectId == aiId) { return true; }
            }
            return false;
        }

        /// <summary>
        /// The oldest queued record is taken as the one that failed to create, and its gates are
        /// freed. A helicopter failing with exception 36 is retried as a simulated object at
        /// startLoc, 1000 ft with OnGround set, and re-enqueued at the tail, behind any creates
        /// already queued. It returns the record, or null when the queue is empty.
        /// </summary>
        public AiAircraft HandleCreateError(bool tryCreateAsObject, uint exception)
        {
            AiAircraft newAc;
            if (MainDialog.Instance.createAiFIFO.TryDequeue(out newAc))
            {
                if(Definitions.logCreates) { Console.WriteLine("Failed to create " + newAc.callsign + ": " + exception); }
                if(newAc.arrivalGate != null)
                {
                    newAc.arrivalGate.Occupied = false;
                }
                if(newAc.departureGate != null)
                {
                    newAc.departureGate.Occupied = false;
                }

                if (newAc.isHelicopter && exception == 36)
                {
                    // helicopter could not be created as ATC aircraft, create it as simulated object
                    newAc.replaceObject = true;
                    SIMCONNECT_DATA_INITPOSITION initPos = new SIMCONNECT_DATA_INITPOSITION();
                    initPos.Latitude = newAc.startLoc.Latitude;
                    initPos.Longitude = newAc.startLoc.Longitude;
                    initPos.Heading = newAc.startLoc.Heading;
                    initPos.Altitude = 1000;
                    initPos.OnGround = 1;
                    newAc.isSimpleObject = true;
                    simconnect.AICreateSimulatedObject(newAc.title, initPos, (Enum)MainDialog.DATA_REQUESTS.CREATE_OFFLINE_AIRCRAFT);
                    MainDialog.Instance.createAiFIFO.Enqueue(newAc);
                }

                return newAc;
            }
            return null;
        }

        /// <summary>
        /// Left-pads with zeros to four digits: 7 gives "0007", 42 gives "0042", and 12345 stays
        /// "12345".
        /// </summary>
        private string make4Digits(int val)
        {
            string retString = "" + val;
            if (val < 1000)
            {
                retString = '0' + retString;
            }
            if (val < 100)
            {
                retString = '0' + retString;
            }
            if (val < 10)
            {
                retString = '0' + retString;
            }
            return retString;
        }

        /// <summary>
        /// Returns the smallest offset whose request id, NATIVE_AI_DATA_BASE plus the offset, no
        /// liveAI record is bound to, up to id 2999, or -1 when all are taken. If offsets 0, 1 and
        /// 3 are bound, it returns 2.
        /// </summary>
        public int GetFreeDataRequestOffset()
        {
            MainDialog.DATA_REQUESTS first = MainDialog.DATA_REQUESTS.NATIVE_AI_DATA_BASE;
            for (int i = 0; (((int)first + i) <= 2999); i++)
            {
                bool found = false;
                foreach(AiAircraft aicRef in liveAI)
                {
                    if((int)aicRef.boundDataRequest() == ((int)first + i))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found) { return i; }
            }
            return -1;
        }

        /// <summary>
        /// Same search over offlineTraffic, starting at OFFLINE_AI_DATA_BASE and going up to id
        /// 5999.
        /// </summary>
        public int GetFreeOfflineDataRequestOffset()
        {
            MainDialog.DATA_REQUESTS first = MainDialog.DATA_REQUESTS.OFFLINE_AI_DATA_BASE;
            for (int i = 0; (((int)first + i) <= 5999); i++)
            {
                bool found = false;
                foreach (AiAircraft aicRef in offlineTraffic)
                {
                    if ((int)aicRef.boundDataRequest() == ((int)first + i))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found) { return i; }
            }
            return -1;
        }

        /// <summary>
        /// Same search over offlineTraffic, starting at FSX_HELO_DATA_BASE and going up to id 6999.
        /// </summary>
        public int GetFreeFsxHeloDataRequestOffset()
        {
            MainDialog.DATA_REQUESTS first = MainDialog.DATA_REQUESTS.FSX_HELO_DATA_BASE;
            for (int i = 0; (((int)first + i) <= 6999); i++)
            {
                bool found = false;
                foreach (AiAircraft aicRef in offlineTraffic)
                {
                    if ((int)aicRef.boundDataRequest() == ((int)first + i))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found) { return i; }
            }
            return -1;
        }

        /// <summary>
        /// Null and short strings pass through; ("ABCDEFGHIJKL", 10) gives "ABCDEFGHIJ".
        /// </summary>
        private string CutToLength(string source, int len)
        {
            if(source == null || source.Length <= len) { return source; }
            return source.Substring(0, len);
        }

        /// <summary>
        /// Uses the same airport search as dispatchWithFlightPlan but without the AllowArtificialAi
        /// and REALTRAFFIC checks. The resulting plan has the current altitude as cruise and
        /// startLoc as its only waypoint, and is set on an object whose id the caller has already
        /// assigned. Any exception is swallowed and leaves the aircraft without a plan.
        /// </summary>
        private void SetFlightPlanForLiveAi(AiAircraft newAc)
        {
            try
            {
                string fromIcao = CutIcaoFromString(newAc.fromICAO);
                string toIcao = CutIcaoFromString(newAc.toICAO);

                double arrivalHeading = newAc.heading - 180;
                if (arrivalHeading < 0) { arrivalHeading += 360; }
                double flexDist = 0;

                AirportInformation depArpt = profile.rwDB.GetAirport(fromIcao);
                if (newAc.range == 0)
                {
                    newAc.range = 2000;
                    newAc.runwayLength = 6000;
                }
                if (depArpt == null && newAc.range > 0)
                {
                    if (newAc.verticalSpeed > 1000)
                    {
                        double vsTimeout = (newAc.altitude / 30000) * 100;
                        GeoLocation hubLoc = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, arrivalHeading, vsTimeout);
                        depArpt = profile.rwDB.GetClosestHub(hubLoc, 2000, newAc.runwayLength);
                    }
                    else if (newAc.verticalSpeed < -1000)
                    {
                        double dist = rnd.Next(Convert.ToInt32(newAc.range * 0.25), Convert.ToInt32(newAc.range * 0.75));
                        GeoLocation hubLoc = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, arrivalHeading, dist);
                        depArpt = profile.rwDB.GetClosestHub(hubLoc, 2000, newAc.runwayLength);
                    }
                    else
                    {
                        int randdist = rnd.Next(Convert.ToInt32(newAc.range * 0.25), Convert.ToInt32(newAc.range * 0.75));
                        // As in dispatchWithFlightPlan, a range small enough that randdist falls
                        // under 50 makes rnd.Next throw; here the empty catch absorbs it.
                        double rharea = rnd.Next(50, randdist);
                        flexDist = randdist - rharea;

                        GeoLocation hubLoc = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, arrivalHeading, rharea);
                        depArpt = profile.rwDB.GetClosestHub(hubLoc, 2000, newAc.runwayLength);
                    }

                    if (depArpt == null)
                    {
                        // Fallback: any hub in the box around the current position
                        depArpt = profile.rwDB.GetHubInBox(newAc.startLoc, newAc.range, newAc.range * 0.5, newAc.runwayLength, false);
                    }
                }

                if (depArpt != null)
                {
                    newAc.fromICAO = profile.GetAirportForIcao(depArpt.icao);
                    AirportInformation desArpt = profile.rwDB.GetAirport(toIcao);
                    if (desArpt == null)
                    {
                        if (newAc.verticalSpeed > 1000)
                        {
                            flexDist = rnd.Next(Convert.ToInt32(newAc.range * 0.25), Convert.ToInt32(newAc.range * 0.75));

                            GeoLocation hubLoc = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, newAc.heading, flexDist);
                            desArpt = profile.rwDB.GetClosestHub(hubLoc, 2000, newAc.runwayLength);
                        }
                        else if (newAc.verticalSpeed < -1000)
                        {
                            double vsTimeout = (newAc.altitude / 30000) * 100;

                            GeoLocation hubLoc = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, newAc.heading, vsTimeout);
                            desArpt = profile.rwDB.GetClosestHub(hubLoc, 200, newAc.runwayLength);
                        }
                        else
                        {
                            GeoLocation hubLoc = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, newAc.heading, flexDist);
                            desArpt = profile.rwDB.GetClosestHub(hubLoc, 2000, newAc.runwayLength);
                        }

                        if (desArpt == null)
                        {
                            // Fallback: ensure we have some destination
                            desArpt = profile.rwDB.GetHubInBox(newAc.startLoc, newAc.range, newAc.range * 0.5, newAc.runwayLength, false);
                        }
                    }

                    if (desArpt != null)
                    {
                        newAc.toICAO = profile.GetAirportForIcao(desArpt.icao);

                        // The cruise altitude is the reported altitude converted to an integer,
                        // not a value derived from the flight distance.
                        newAc.aifp = new AiFlightPlan(depArpt.icao, depArpt.latitude, depArpt.longitude,
                                    desArpt.icao, desArpt.latitude, desArpt.longitude,
                                     Convert.ToInt32(newAc.startLoc.Altitude));
                        newAc.aifp.waypoints.Add(newAc.startLoc);

                        string newFp = newAc.aifp.writePlanToFile();
                        simconnect.AISetAircraftFlightPlan(newAc.objectId, newFp, (Enum)MainDialog.DATA_REQUESTS.SET_FLIGHTPLAN);
                    }
                }
            }
            catch
            { }
        }
    }
}
