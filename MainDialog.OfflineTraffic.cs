using System;
using System.Collections.Generic;

namespace BellaRia
{
    public partial class MainDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Places parked static aircraft at one airport map. Helicopters go on helipads, and also
        /// on gates at small military-only fields. Airline aircraft go to civil fields, military
        /// planes to long-runway military-only fields, and GA planes to non-military fields with
        /// fewer than 20 gates. Each kind is kept within a percentage share of its nodes.
        /// </summary>
        private void PopulateAirportMap(BellaRia.Database.Map map)
        {

            // Maps on this list get no static traffic from this method or from
            // DispatchOfflineTraffic. A map is added further down after more than ten updates with
            // no occupied gate.
            if (ignoreStaticIcaos.Contains(map.icao))
                return;
            double distanceFeet = GeoCalc.distanceFeet(userPosition, map.Location);
            double distanceNm = distanceFeet / Definitions.NmInFeet;

            // Beyond 10 nm, only maps already in cachedIcaos are populated; nearer maps always go
            // on.
            if (distanceNm > 10.0)
                if (!cachedIcaos.ContainsKey(map.icao))
                    return;


            if (profile.offlineDB.helicopters.Count > 0)
            {
                List<BellaRia.Database.Node> list = new List<BellaRia.Database.Node>();
                // Military-only fields with RunwayLength under 3000 also let helicopters use their
                // gates.
                if (!map.isCivillian && map.isMilitary && map.RunwayLength < 3000)
                {
                    list.AddRange(map.Gates);
                }

                list.AddRange(map.Helipads);

                int occupiedPads = 0;
                foreach (BellaRia.Database.Node node in list)
                    if (node.Occupied) occupiedPads += 1;

                // Integer share, rounded down: 7 pads at 50 percent give 350 / 100 = 3. At 0
                // percent nothing is placed. Pads that are already occupied count against the
                // share.
                int maxOccupied = list.Count * profile.staticAircraftPercentage / 100;
                foreach (BellaRia.Database.Node node in list)
                {
                    if (occupiedPads >= maxOccupied)
                        break;

                    double distA = GeoCalc.distanceFeet(userPosition, node.Point);

                    // Nodes within 100 feet of the user are never filled.
                    if (distA < 100)
                        continue;
                    if (!node.Occupied)
                    {


                        List<OfflineTraffic.OfflineModel> lstModel = profile.GetHelicoptersByIcao(map.icao);
                        int n1 = lstModel.Count;
                        OfflineTraffic.OfflineModel model = null;
                        // Makes at most Count random draws, and the same model can be drawn again.
                        // A fitting model may therefore not be found even when one exists. An
                        // empty list leaves the pad free.
                        while ((model == null) && n1 > 0)
                        {
                            n1 -= 1;
                            model = lstModel[rnd.Next(lstModel.Count)];
                            // Military-only fields accept only military models, and non-military
                            // fields accept only civil ones. Fields flagged both civil and
                            // military accept either kind.
                            if (!map.isCivillian && map.isMilitary && !model.isMilitary)
                                model = null;
                            if (!map.isMilitary && model.isMilitary)
                                model = null;
                        }

                        if (model != null)
                        {
                            // Marking the node and counting it right away keeps this pass within
                            // maxOccupied.
                            node.Occupied = true;
                            occupiedPads += 1;
                            AiAircraft tempAi = new AiAircraft("LLTH", "LLTX_STATIC", 0, model.title, map.Location);
                            tempAi.fromICAO = map.icao;
                            tempAi.atcAirline = "";
                            tempAi.displayedType = model.icaoCode;
                            tempAi.isCargoPlane = false;
                            tempAi.flightnumber = "1";
                            tempAi.callsign += tempAi.flightnumber;
                            tempAi.trafficState = TRAFFICSTATE.PARKED;
                            tempAi.parkTimestamp = DateTime.Now;
                            tempAi.isHelicopter = true;
                            tempAi.isMilitary = model.isMilitary;

                            tempAi.arrivalGate = node;
                            // Latitude, longitude and heading come from the node; altitude is the
                            // map's elevation.
                            LockheedMartin.Prepar3D.SimConnect.SIMCONNECT_DATA_INITPOSITION position;
                            position = new LockheedMartin.Prepar3D.SimConnect.SIMCONNECT_DATA_INITPOSITION();
                            position.Latitude = node.Point.Latitude;
                            position.Longitude = node.Point.Longitude;
                            position.Heading = node.Point.Heading;
                            position.Altitude = map.Location.Altitude;
                            position.OnGround = 1;
                            // Every create request in this file has one createAiFIFO entry, and
                            // the entries are enqueued in the same order as the requests.
                            createAiFIFO.Enqueue(tempAi);
                            if (Definitions.logCreates)
                                Console.WriteLine("Static enqueue: " + tempAi.callsign);
                            simconnect.AICreateSimulatedObject(tempAi.title, position, DATA_REQUESTS.CREATE_STATIC_AIRCRAFT);
                        }



                    }


                }
            }

            // Counted on every call that gets this far, even when no helicopter was placed; the
            // give-up rule below depends on it.
            map.UpdateCount += 1;


            Dictionary<string, double> icaoCodes = new Dictionary<string, double>();
            int total = 0;
            int totalOccupied = 0;
            // Maps with two or fewer gates, or with no gate list, stop here after the helicopter
            // pass.
            if (map.Gates != null && map.Gates.Count > 2)
            {
                foreach (BellaRia.Database.Node node in map.Gates)
                {
                    if (node.Occupied)
                        totalOccupied += 1;
                    if (node.IcaoCodes != null)
                    {
                        // IcaoCodes is a '|' separated list. It is upper-cased so that counts
                        // ignore case, and empty entries, such as the one after a trailing '|',
                        // are skipped. Example: "ABC|abc|DEF|" gives ABC 2, DEF 1 and total 3.
                        string[] icaoCodesArray = node.IcaoCodes.ToUpper().Split('|');
                        foreach (string icaoCode in icaoCodesArray)
                        {
                            if (icaoCode == null || icaoCode.Length == 0)
                                continue;
                            total += 1;
                            if (icaoCodes.ContainsKey(icaoCode))
                            {
                                icaoCodes[icaoCode] += 1;
                            }
                            else
                            {
                                icaoCodes.Add(icaoCode, 1);
                            }
                        }
                    }
                }
            }
            else return;



            // Only gate nodes count here. The airline aircraft placed below never mark a gate, so
            // they do not count toward totalOccupied.
            if (map.UpdateCount > 10 && totalOccupied == 0)
            {
                //create only once
                ignoreStaticIcaos.Add(map.icao);
                return;
            }



            // Gate share, rounded down: 12 gates at 25 percent allow 3 aircraft.
            int allowedMaxAc = map.Gates.Count * profile.staticAircraftPercentage / 100;
            if (Definitions.logDataStream)
                Console.WriteLine(DateTime.Now.ToLongTimeString() + " " + map.icao + " " + allowedMaxAc + " / " + totalOccupied + " / " + map.Gates.Count);
            if (totalOccupied >= allowedMaxAc)
                return;

            // With gate codes turned off, the per-gate airline tallies are dropped, so the airline
            // mix always comes from live AI.
            if (!profile.StaticByGateCodes)
            {
                icaoCodes.Clear();
                total = 0;
            }

            // Only the airline pass depends on AddStaticAircraft. The helicopter, military and GA
            // placement runs either way.
            if (map.isCivillian && profile.AddStaticAircraft)
            {



                // Falls back to live AI that have an airline, tallied by airline ICAO. If there
                // are none of these either, no airline aircraft are placed.
                if (icaoCodes.Count == 0)
                {
                    //use currently active ATC airlines for display as static traffic
                    foreach (AiAircraft ai in aiHandler.liveAI)
                    {
                        if (ai.airline != null)
                        {
                            total += 1;
                            if (icaoCodes.ContainsKey(ai.airline.ICAO))
                            {
                                icaoCodes[ai.airline.ICAO] += 1;
                            }
                            else
                            {
                                icaoCodes.Add(ai.airline.ICAO, 1);
                            }
                        }
                    }
                }



                /// **************************************************************************
                /// HERE WE HAVE A LIST OF ICAO AIRLINE CODES 
                /// WE SORT THEM BY SIZE DESC
                /// **************************************************************************





                List<KeyValuePair<string, double>> myList = new List<KeyValuePair<string, double>>();


                foreach (KeyValuePair<string, double> pair in icaoCodes)
                {
                    myList.Add(pair);
                }
                // List.Sort is not stable, so airlines with equal counts come out in no fixed
                // order.
                myList.Sort((pair1, pair2) => pair2.Value.CompareTo(pair1.Value));


                int n = allowedMaxAc - totalOccupied;
                // Each airline gets its part of the n free slots, rounded by Convert.ToInt32,
                // which rounds .5 to even. With n = 5 and total = 4, a count of 1 gives 1.25,
                // which becomes 1, and a count of 2 gives 2.5, which becomes 2. The parts need not
                // add up to n.
                foreach (KeyValuePair<string, double> pair in myList)
                {

                    /// GET COUNT OF ICAO COUNT OF AIRLINE
                    int smt = Convert.ToInt32(pair.Value / total * n);
                    for (int j = 0; j < smt; j++)
                    {
                        if (totalOccupied > allowedMaxAc)
                            break;


                        AiModel model = profile.GetRandomModelForAirline(pair.Key);


                        if (model != null)
                        {
                            string callSign = "LLTX_STATIC";
                            // The post-increment of staticAircraftHexIds gives each static
                            // callsign its own number.
                            AiAircraft tempAi = new AiAircraft("LLTX_STATIC", callSign + staticAircraftHexIds++, 0, model.modelName, map.Location);
                            tempAi.landOnIcao = map.icao;

                            tempAi.atcAirline = pair.Key;
                            tempAi.isCargoPlane = model.IsCargoPlane;
                            tempAi.flightnumber = "1";

                            tempAi.trafficState = TRAFFICSTATE.PARKED;
                            tempAi.parkTimestamp = DateTime.Now;
                            LockheedMartin.Prepar3D.SimConnect.SIMCONNECT_DATA_INITPOSITION position;
                            position = new LockheedMartin.Prepar3D.SimConnect.SIMCONNECT_DATA_INITPOSITION();
                            // Airline aircraft are requested at the map's reference location; no
                            // gate node is assigned to them or marked occupied.
                            position.Latitude = map.Location.Latitude;
                            position.Longitude = map.Location.Longitude;
                            position.Altitude = map.Location.Altitude;
                            position.OnGround = 1;
                            if (Definitions.logCreates)
                                profile.logIt(map.icao + " request static " + tempAi.title);
                            createAiFIFO.Enqueue(tempAi);
                            if (Definitions.logCreates)
                                Console.WriteLine("Static enqueue: " + tempAi.callsign);
                            simconnect.AICreateSimulatedObject(model.modelName, position, DATA_REQUESTS.CREATE_STATIC_AIRCRAFT);
                        }
                        // Counted after every attempt, so an airline with no model still uses up
                        // its slot.
                        totalOccupied += 1;
                    }
                }

            } //END CIVIL LOOP

            // Nodes whose StrId contains "GATE" are skipped. The match is ordinal and
            // case-sensitive.
            if (map.isMilitary && !map.isCivillian && map.RunwayLength > 6600)
            {
                int n = allowedMaxAc - totalOccupied;
                foreach (BellaRia.Database.Node node in map.Gates)
                {
                    // n can start at zero or below, in which case the loop ends at once.
                    if (n <= 0)
                        break;
                    double distA = GeoCalc.distanceFeet(userPosition, node.Point);

                    if (distA < 100)
                        continue;




                    if (!node.Occupied)
                    {
                        if (!node.StrId.Contains("GATE"))
                        {
                            OfflineTraffic.OfflineModel model = null;
                            List<OfflineTraffic.OfflineModel> lstModel = profile.GetMilitaryPlanesByIcao(map.icao);
                            int n1 = lstModel.Count;
                            while ((model == null) && n1 > 0)
                            {
                                n1 -= 1;
                                model = lstModel[rnd.Next(lstModel.Count)];
                                // isMilitary always holds in this branch, so only non-military
                                // models are rejected.
                                if (map.isMilitary && !model.isMilitary)
                                    model = null;
                            }

                            if (model != null)
                            {
                                n--;
                                node.Occupied = true;
                                AiAircraft tempAi = new AiAircraft("LLTZ", "LLTX_STATIC", 0, model.title, map.Location);
                                tempAi.fromICAO = map.icao;
                                tempAi.atcAirline = "AIR FORCE";
                                tempAi.isCargoPlane = false;
                                tempAi.isMilitary = true;
                                tempAi.flightnumber = "1";
                                tempAi.callsign += tempAi.flightnumber;
                                tempAi.trafficState = TRAFFICSTATE.PARKED;
                                tempAi.parkTimestamp = DateTime.Now;
                                tempAi.displayedType = model.icaoCode;

                                LockheedMartin.Prepar3D.SimConnect.SIMCONNECT_DATA_INITPOSITION position;
                                position = new LockheedMartin.Prepar3D.SimConnect.SIMCONNECT_DATA_INITPOSITION();
                                position.Latitude = node.Point.Latitude;
                                position.Longitude = node.Point.Longitude;
                                position.Heading = node.Point.Heading;
                                position.Altitude = map.Location.Altitude;
                                position.OnGround = 1;

                                tempAi.arrivalGate = node;
                                createAiFIFO.Enqueue(tempAi);
                                if (Definitions.logCreates)
                                    Console.WriteLine(map.icao + " mil static: " + tempAi.callsign + " " + tempAi.title);
                                simconnect.AICreateSimulatedObject(tempAi.title, position, DATA_REQUESTS.CREATE_STATIC_AIRCRAFT);
                            }


                        }
                    }

                }
            } //END COND MIL PLANE

            if (!map.isMilitary && map.Gates.Count < 20)
            {
                // On a civil field, totalOccupied already includes the airline attempts above, so
                // n is what remains after them.
                int n = allowedMaxAc - totalOccupied;
                foreach (BellaRia.Database.Node node in map.Gates)
                {
                    if (n <= 0)
                        break;
                    double distA = GeoCalc.distanceFeet(userPosition, node.Point);

                    if (distA < 100)
                        continue;




                    if (!node.Occupied)
                    {
                        if (!node.StrId.Contains("GATE"))
                        {
                            OfflineTraffic.OfflineModel model = null;
                            List<OfflineTraffic.OfflineModel> lstModel = profile.GetGAPlanesByIcao(map.icao);
                            if (lstModel.Count > 0)
                            {

                                // A single random draw; GA models are not filtered by their
                                // military flag.
                                model = lstModel[rnd.Next(lstModel.Count)];
                                if (model != null)
                                {
                                    n--;
                                    node.Occupied = true;
                                    AiAircraft tempAi = new AiAircraft("LLTG", "LLTX_STATIC", 0, model.title, map.Location);
                                    tempAi.fromICAO = map.icao;
                                    tempAi.atcAirline = "PRIVATE";
                                    tempAi.isCargoPlane = false;
                                    tempAi.isMilitary = false;
                                    tempAi.flightnumber = "1";
                                    tempAi.trafficState = TRAFFICSTATE.PARKED;
                                    tempAi.parkTimestamp = DateTime.Now;
                                    tempAi.displayedType = model.icaoCode;

                                    LockheedMartin.Prepar3D.SimConnect.SIMCONNECT_DATA_INITPOSITION position;
                                    position = new LockheedMartin.Prepar3D.SimConnect.SIMCONNECT_DATA_INITPOSITION();
                                    position.Latitude = node.Point.Latitude;
                                    position.Longitude = node.Point.Longitude;
                                    position.Heading = node.Point.Heading;
                                    position.Altitude = map.Location.Altitude;
                                    position.OnGround = 1;

                                    tempAi.arrivalGate = node;
                                    if (Definitions.logCreates)
                                        Console.WriteLine(map.icao + " ga static: " + tempAi.callsign + " " + tempAi.title);
                                    createAiFIFO.Enqueue(tempAi);
                                    simconnect.AICreateSimulatedObject(tempAi.title, position, DATA_REQUESTS.CREATE_STATIC_AIRCRAFT);
                                }
                            }

                        }
                    }

                }
            } //END COND GA PLANE
        }



        /// <summary>
        /// Turns parking at one map into moving offline traffic. Static occupants of the scanned
        /// nodes are removed, and free nodes are refilled up to a share. Each new aircraft is
        /// inbound or outbound with equal odds. Only outbound aircraft are created in the sim now;
        /// inbound ones are only added to offlineTraffic along with their arrival node.
        /// </summary>
        private void DispatchOfflineTraffic(BellaRia.Database.Map map)
        {
            if (ignoreStaticIcaos.Contains(map.icao))
                return;
            if (profile.offlineDB.helicopters.Count > 0)
            {
                List<BellaRia.Database.Node> list = new List<BellaRia.Database.Node>();
                if (!map.isCivillian && map.isMilitary && map.RunwayLength < 3000)
                {
                    list.AddRange(map.Gates);
                }

                list.AddRange(map.Helipads);

                int totalOccupied = 0;
                foreach (BellaRia.Database.Node node in list)
                    if (node.Occupied) totalOccupied += 1;

                // The share is the category percent times the overall percent. With 10 pads at 50
                // and 40 percent: 10 * (50 * 40 / 100) / 100 = 2, rounded by Convert.ToInt32.
                int maxOccupied = Convert.ToInt32(list.Count * (profile.OfflineTrafficPercentHelo * profile.OfflineTrafficPercent / 100.0) / 100.0);
                foreach (BellaRia.Database.Node node in list)
                {
                    double distA = GeoCalc.distanceFeet(userPosition, node.Point);

                    if (distA < 100)
                        continue;
                    // The static occupant is removed and its node freed before the limit check, so
                    // the freed node can be refilled in the same pass. In this helicopter loop,
                    // nodes within 100 feet are passed before this point and keep their statics.
                    if (node.Occupied && node.Static)
                    {

                        aiHandler.removeAI(node.OccupiedById);
                        node.Occupied = false;
                        node.Static = false;
                        totalOccupied -= 1;
                    }
                    if (totalOccupied >= maxOccupied)
                        break;
                    if (!node.Occupied)
                    {




                        List<OfflineTraffic.OfflineModel> lstModel = profile.GetHelicoptersByIcao(map.icao);
                        int n = lstModel.Count;
                        OfflineTraffic.OfflineModel model = null;
                        while ((model == null) && n > 0)
                        {
                            n -= 1;
                            model = lstModel[rnd.Next(lstModel.Count)];
                            if (!map.isCivillian && map.isMilitary && !model.isMilitary)
                                model = null;
                            if (!map.isMilitary && model.isMilitary)
                                model = null;
                        }

                        if (model != null)
                        {
                            node.Occupied = true;
                            totalOccupied += 1;
                            // The callsign ends in the hex counter followed by the flight number,
                            // so each helicopter gets a distinct one.
                            AiAircraft tempAi = new AiAircraft("LLTH", "LLTX_HELO" + staticAircraftHexIds++, 0, model.title, map.Location);
                            tempAi.fromICAO = map.icao;
                            tempAi.atcAirline = "";
                            tempAi.displayedType = model.icaoCode;
                            tempAi.isCargoPlane = false;
                            tempAi.flightnumber = "" + offlineAircraftFlightNumbers++;
                            tempAi.callsign += tempAi.flightnumber;
                            tempAi.trafficState = TRAFFICSTATE.PARKED;
                            tempAi.parkTimestamp = DateTime.Now;
                            tempAi.isHelicopter = true;
                            tempAi.isMilitary = model.isMilitary;
                            if (Definitions.logCreates)
                                profile.logIt(map.icao + " request helo " + tempAi.title);
                            // Added to offlineTraffic in both directions; only the outbound branch
                            // requests an object and enqueues it.
                            aiHandler.offlineTraffic.Add(tempAi);
                            // rnd.Next(100) returns 0 to 99, so below 50 is an even split.
                            int r2 = rnd.Next(100);
                            if (r2 < 50)
                            { //INBOUND
                                if (Definitions.logCreates)
                                    Console.WriteLine(map.icao + " helo for inbound: " + tempAi.callsign + " " + tempAi.title);
                                tempAi.trafficState = TRAFFICSTATE.INBOUND;
                                tempAi.arrivalGate = node;
                            }
                            else
                            {
                                if (Definitions.logCreates)
                                    Console.WriteLine(map.icao + " helo for outbound: " + tempAi.callsign + " " + tempAi.title);
                                tempAi.trafficState = TRAFFICSTATE.OUTBOUND;
                                tempAi.departureGate = node;

                                LockheedMartin.Prepar3D.SimConnect.SIMCONNECT_DATA_INITPOSITION position;
                                position = new LockheedMartin.Prepar3D.SimConnect.SIMCONNECT_DATA_INITPOSITION();
                                position.Latitude = node.Point.Latitude;
                                position.Longitude = node.Point.Longitude;
                                position.Heading = node.Point.Heading;
                                position.Altitude = map.Location.Altitude;
                                position.OnGround = 1;
                                tempAi.isSimpleObject = true;
                                simconnect.AICreateSimulatedObject(model.title, position, DATA_REQUESTS.CREATE_OFFLINE_AIRCRAFT);
                                createAiFIFO.Enqueue(tempAi);
                            }


                        }

                    }
                }
            } //END HELO LOOP

            // Same node choice as the parking pass. Outbound military planes, however, are created
            // with AICreateParkedATCAircraft at the airport rather than at the node's position.
            if (map.isMilitary && !map.isCivillian && map.RunwayLength > 6600)
            {
                int maxOccupied = Convert.ToInt32(map.Gates.Count * (profile.OfflineTrafficPercentMil * profile.OfflineTrafficPercent / 100.0) / 100.0);
                int totalOccupied = 0;
                foreach (BellaRia.Database.Node node in map.Gates)
                    if (node.Occupied) totalOccupied += 1;
                foreach (BellaRia.Database.Node node in map.Gates)
                {
                    // In the plane loops, statics are cleared before the limit and distance
                    // checks, so statics within 100 feet of the user are removed too.
                    if (node.Occupied && node.Static)
                    {

                        aiHandler.removeAI(node.OccupiedById);
                        node.Occupied = false;
                        node.Static = false;
                        totalOccupied -= 1;
                    }
                    if (totalOccupied >= maxOccupied)
                        break;
                    double distA = GeoCalc.distanceFeet(userPosition, node.Point);
                    if (distA < 100)
                        continue;
                    if (!node.Occupied)
                    {



                        if (!node.StrId.Contains("GATE"))
                        {
                            OfflineTraffic.OfflineModel model = null;
                            List<OfflineTraffic.OfflineModel> lstModel = profile.GetMilitaryPlanesByIcao(map.icao);
                            int n = lstModel.Count;
                            while ((model == null) && n > 0)
                            {
                                n -= 1;
                                model = lstModel[rnd.Next(lstModel.Count)];
                                if (map.isMilitary && !model.isMilitary)
                                    model = null;
                            }

                            if (model != null)
                            {
                                totalOccupied += 1;
                                node.Occupied = true;
                                AiAircraft tempAi = new AiAircraft("LLTZ", "LLTX_MIL" + staticAircraftHexIds++, 0, model.title, map.Location);
                                tempAi.fromICAO = map.icao;
                                tempAi.atcAirline = "AIR FORCE";
                                tempAi.isCargoPlane = false;
                                tempAi.isMilitary = true;
                                tempAi.flightnumber = "" + offlineAircraftFlightNumbers++;
                                tempAi.callsign += tempAi.flightnumber;
                                tempAi.trafficState = TRAFFICSTATE.PARKED;
                                tempAi.parkTimestamp = DateTime.Now;
                                tempAi.displayedType = model.icaoCode;

                                if (Definitions.logCreates)
                                    profile.logIt(map.icao + " request milplane " + tempAi.title);
                                aiHandler.offlineTraffic.Add(tempAi);
                                int r2 = rnd.Next(100);
                                if (r2 < 50)
                                { //INBOUND
                                    if (Definitions.logCreates)
                                        Console.WriteLine(map.icao + " mil for inbound: " + tempAi.callsign + " " + tempAi.title);
                                    tempAi.trafficState = TRAFFICSTATE.INBOUND;
                                    tempAi.arrivalGate = node;
                                }
                                else
                                {
                                    tempAi.trafficState = TRAFFICSTATE.OUTBOUND;
                                    tempAi.departureGate = node;
                                    createAiFIFO.Enqueue(tempAi);
                                    // The sim chooses the parking spot for this call; the node is
                                    // kept only as departureGate.
                                    simconnect.AICreateParkedATCAircraft(model.title, tempAi.callsign, map.icao, DATA_REQUESTS.CREATE_OFFLINE_AIRCRAFT);
                                    if (Definitions.logCreates)
                                        Console.WriteLine(map.icao + " mil for outbound: " + tempAi.callsign + " " + tempAi.title);
                                }

                            }
                        }

                    }
                }
            }

            if (!map.isMilitary && map.Gates.Count < 20)
            {
                // With 8 gates at 50 and 25 percent: 8 * 12.5 / 100 = 1.
                int maxOccupied = Convert.ToInt32(map.Gates.Count * (profile.OfflineTrafficPercentGA * profile.OfflineTrafficPercent / 100.0) / 100.0);
                int totalOccupied = 0;
                foreach (BellaRia.Database.Node node in map.Gates)
                    if (node.Occupied) totalOccupied += 1;
                foreach (BellaRia.Database.Node node in map.Gates)
                {
                    if (node.Occupied && node.Static)
                    {

                        aiHandler.removeAI(node.OccupiedById);
                        node.Occupied = false;
                        node.Static = false;
                        totalOccupied -= 1;
                    }
                    if (totalOccupied >= maxOccupied)
                        break;
                    double distA = GeoCalc.distanceFeet(userPosition, node.Point);
                    if (distA < 100)
                        continue;
                    if (!node.Occupied)
                    {



                        if (!node.StrId.Contains("GATE"))
                        {
                            OfflineTraffic.OfflineModel model = null;
                            List<OfflineTraffic.OfflineModel> lstModel = profile.GetGAPlanesByIcao(map.icao);
                            if (lstModel.Count > 0)
                            {

                                model = lstModel[rnd.Next(lstModel.Count)];
                                if (model != null)
                                {
                                    totalOccupied += 1;
                                    node.Occupied = true;
                                    AiAircraft tempAi = new AiAircraft("LLTG", "LLTX_GA" + staticAircraftHexIds++, 0, model.title, map.Location);
                                    tempAi.fromICAO = map.icao;
                                    tempAi.atcAirline = "PRIVATE";
                                    tempAi.isCargoPlane = false;
                                    tempAi.isMilitary = false;
                                    tempAi.flightnumber = "" + offlineAircraftFlightNumbers++;
                                    tempAi.callsign += tempAi.flightnumber;
                                    tempAi.trafficState = TRAFFICSTATE.PARKED;
                                    tempAi.parkTimestamp = DateTime.Now;
                                    tempAi.displayedType = model.icaoCode;

                                    if (Definitions.logCreates)
                                        profile.logIt(map.icao + " request gaplane " + tempAi.title);

                                    aiHandler.offlineTraffic.Add(tempAi);
                                    int r2 = rnd.Next(100);
                                    if (r2 < 50)
                                    { //INBOUND
                                        if (Definitions.logCreates)
                                            Console.WriteLine(map.icao + " ga for inbound: " + tempAi.callsign + " " + tempAi.title);
                                        tempAi.trafficState = TRAFFICSTATE.INBOUND;
                                        tempAi.arrivalGate = node;
                                    }
                                    else
                                    {
                                        tempAi.trafficState = TRAFFICSTATE.OUTBOUND;
                                        tempAi.departureGate = node;
                                        if (Definitions.logCreates)
                                            Console.WriteLine(map.icao + " ga for outbound: " + tempAi.callsign + " " + tempAi.title);
                                        createAiFIFO.Enqueue(tempAi);
                                        simconnect.AICreateParkedATCAircraft(model.title, tempAi.callsign, map.icao, DATA_REQUESTS.CREATE_OFFLINE_AIRCRAFT);
                                    }

                                }
                            }

                        }
                    }
                }
            }
        }


        /// <summary>
        /// Fills virtual helipads, using each pad's StrId as the ICAO for model lookup and as the
        /// origin. Each filled pad gets a helicopter that is either offline traffic, inbound or
        /// outbound, or otherwise a parked static.
        /// </summary>
        private void PopulateVirtualPads(List<BellaRia.Database.Node> pads)
        {
            if (profile.offlineDB.helicopters.Count > 0)
            {
                // Only the helicopter percent applies here, not OfflineTrafficPercent: 6 pads at
                // 50 percent give 3.
                int maxOccupied = Convert.ToInt32((double)pads.Count * (profile.OfflineTrafficPercentHelo / 100.0));
                int totalOccupied = profile.GetNumberOccupiedPads(pads);
                foreach (BellaRia.Database.Node node in pads)
                {
                    if (totalOccupied >= maxOccupied)
                        break;
                    double distA = GeoCalc.distanceFeet(userPosition, node.Point);

                    if (distA < 100)
                        continue;
                    if (!node.Occupied)
                    {
                        List<OfflineTraffic.OfflineModel> lstModel = profile.GetHelicoptersByIcao(node.StrId);
                        int n = lstModel.Count;
                        OfflineTraffic.OfflineModel model = null;
                        while ((model == null) && n > 0)
                        {
                            n -= 1;
                            model = lstModel[rnd.Next(lstModel.Count)];
                            if (node.isMilitary && !model.isMilitary)
                                model = null;
                            if (!node.isMilitary && model.isMilitary)
                                model = null;
                        }

                        if (model != null)
                        {
                            totalOccupied += 1;
                            node.Occupied = true;
                            AiAircraft tempAi = new AiAircraft("LLTH", "LLTX_HELO" + staticAircraftHexIds++, 0, model.title, node.Point);
                            tempAi.fromICAO = node.StrId;
                            tempAi.atcAirline = "";
                            tempAi.displayedType = model.icaoCode;
                            tempAi.isCargoPlane = false;
                            tempAi.flightnumber = "" + offlineAircraftFlightNumbers++;
                            tempAi.callsign += tempAi.flightnumber;
                            tempAi.trafficState = TRAFFICSTATE.PARKED;
                            tempAi.parkTimestamp = DateTime.Now;
                            tempAi.isHelicopter = true;
                            tempAi.isMilitary = model.isMilitary;

                            if (Definitions.logCreates)
                                profile.logIt(node.StrId + " request helo virtual " + tempAi.title);

                            LockheedMartin.Prepar3D.SimConnect.SIMCONNECT_DATA_INITPOSITION position;

                            // rnd.Next(100) < percent: at 30 the chance is 30 in 100, at 0 it
                            // never happens and at 100 it always does.
                            if (profile.AddOfflineTraffic && rnd.Next(100) < profile.OfflineTrafficPercent)
                            {
                                aiHandler.offlineTraffic.Add(tempAi);
                                int r2 = rnd.Next(100);
                                if (r2 < 50)
                                { //INBOUND
                                    if (Definitions.logCreates)
                                        Console.WriteLine(node.StrId + "helo inbound virtual: " + tempAi.callsign + " " + tempAi.title);
                                    tempAi.trafficState = TRAFFICSTATE.INBOUND;
                                    tempAi.arrivalGate = node;
                                }
                                else
                                { //OUTBOUND
                                    if (Definitions.logCreates)
                                        Console.WriteLine(node.StrId + "helo outbound virtual: " + tempAi.callsign + " " + tempAi.title);
                                    tempAi.trafficState = TRAFFICSTATE.OUTBOUND;
                                    tempAi.departureGate = node;
                                    //send virtual objects far away so there is nothing visible
                                    position = new LockheedMartin.Prepar3D.SimConnect.SIMCONNECT_DATA_INITPOSITION();
                                    position.Latitude = node.Point.Latitude;
                                    position.Longitude = node.Point.Longitude;
                                    position.Heading = node.Point.Heading;
                                    position.Altitude = 10000;
                                    position.OnGround = 1;
                                    createAiFIFO.Enqueue(tempAi);
                                    tempAi.isSimpleObject = true;
                                    simconnect.AICreateSimulatedObject(model.title, position, DATA_REQUESTS.CREATE_OFFLINE_AIRCRAFT);
                                }
                            }
                            else
                            {

                                // The static fallback replaces the numbered callsign and uses the
                                // node's own altitude.
                                tempAi.callsign = ("LLTX_STATIC");
                                tempAi.arrivalGate = node;
                                position = new LockheedMartin.Prepar3D.SimConnect.SIMCONNECT_DATA_INITPOSITION();
                                position.Latitude = node.Point.Latitude;
                                position.Longitude = node.Point.Longitude;
                                position.Heading = node.Point.Heading;
                                position.Altitude = node.Point.Altitude;
                                position.OnGround = 1;
                                if (Definitions.logCreates)
                                    Console.WriteLine("helo parked virtual: " + tempAi.callsign + " " + tempAi.title);

                                simconnect.AICreateSimulatedObject(model.title, position, DATA_REQUESTS.CREATE_STATIC_AIRCRAFT);
                                createAiFIFO.Enqueue(tempAi);
                            }

                        }

                    }
                }
            }
        }

        /// <summary>
        /// Unticking removes every static aircraft from the sim and frees its arrival node. Ticking
        /// only sets the flag. Without a simconnect instance, only the flag changes.
        /// </summary>
        private void cbStaticAc_Click(object sender, EventArgs e)
        {
            profile.AddStaticAircraft = cbStaticAc.Checked;
            if (!profile.AddStaticAircraft && simconnect != null)
            {
                foreach (AiAircraft ai in aiHandler.staticAircraft)
                {
                    simconnect.AIRemoveObject(ai.objectId, DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
                    ai.arrivalGate.Occupied = false;
                }
            }
        }

        private void nudStaticCount_ValueChanged(object sender, EventArgs e)
        {
            // PopulateAirportMap uses this one percentage for both the gate share and the helipad
            // share.
            profile.staticAircraftPercentage = Convert.ToInt32(nudStaticCount.Value);
        }

        /// <summary>
        /// Re-creates a live aircraft as parked, at the hub GetClosestHub returns for its current
        /// location or else at its destination airport. If neither is found, nothing happens. Any
        /// exception ends the attempt without a message.
        /// </summary>
        void parkAircraft(AiAircraft newAc)
        {
            try
            {
                BellaRia.Database.AirportInformation airport;
                airport = profile.rwDB.GetClosestHub(newAc.currentLoc, 15, 0);
                if (airport == null)
                {
                    string icao = aiHandler.CutIcaoFromString(newAc.toICAO);
                    airport = profile.rwDB.GetAirport(icao);
                }
                if (airport != null)
                {
                    // A null map throws at map.Location and ends in the empty catch.
                    BellaRia.Database.Map map = GetAirportMap(airport.icao);
                    // State and timestamp are set before the enqueue, so the FIFO entry is already
                    // PARKED.
                    newAc.trafficState = TRAFFICSTATE.PARKED;
                    newAc.parkTimestamp = DateTime.Now;
                    newAc.landOnIcao = airport.icao;
                    LockheedMartin.Prepar3D.SimConnect.SIMCONNECT_DATA_INITPOSITION position;
                    position = new LockheedMartin.Prepar3D.SimConnect.SIMCONNECT_DATA_INITPOSITION();
                    position.Latitude = map.Location.Latitude;
                    position.Longitude = map.Location.Longitude;
                    position.Altitude = map.Location.Altitude;
                    position.OnGround = 1;
                    if(Definitions.logCreates)
                        profile.logIt(map.icao + " request parked " + newAc.title);
                    createAiFIFO.Enqueue(newAc);
                    if (Definitions.logCreates)
                        Console.WriteLine("LiveParked enqueue: " + newAc.callsign);
                    simconnect.AICreateSimulatedObject(newAc.title, position, DATA_REQUESTS.CREATE_PARKED_AIRCRAFT);
                }
            }
            catch
            { }
        }
    }
}
