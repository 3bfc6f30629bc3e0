/*
 * Places parked and moving AI aircraft at airports near the user through SimConnect, and holds a
 * few settings handlers. PopulateAirportMap fills a share of an airport's parking spots with
 * static aircraft. Helicopters go on helipads, or on any spot at small military-only fields.
 * Airline aircraft are split by gate airline codes or by live AI airlines, military types go to
 * large military-only fields, and GA types go to small non-military fields. DispatchOfflineTraffic
 * and PopulateVirtualPads swap static occupants for offline traffic that is either inbound (spot
 * reserved) or outbound (created now). Every creation queues the AiAircraft in createAiFIFO next
 * to a SimConnect create request, and the shared Node.Occupied flag keeps the methods from
 * double-booking a spot.
 */
using LockheedMartin.Prepar3D.SimConnect;
using Microsoft.CSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BellaRia {
    public partial class MainDialog : Form {

        //Add Static Aircraft to the Airports by a defined percentage sourced from range DB Queries
        private void PopulateAirportMap(BellaRia.Database.Map map) {
            // Airports added to ignoreStaticIcaos further down this method are skipped here on
            // every later call, and DispatchOfflineTraffic makes the same check.
            if (ignoreStaticIcaos.Contains(map.icao))
                return;
            // The distance in feet is divided into nautical miles. An airport 12 nm away returns
            // early unless cachedIcaos already holds it, while one 8 nm away always carries on.
            if (GeoCalc.distanceFeet(userPosition, map.Location) / Definitions.NmInFeet > 10 && !cachedIcaos.ContainsKey(map.icao))
                return;

            //Add Helicopter parking Spots
            if (profile.offlineDB.helicopters.Count > 0) {
                // The spots listed here are the only ones a helicopter can get; the same list is
                // also the base for the cap below.
                var helicopterGates = new List<Database.Node>();
                // At military fields with no civil use and a runway under 3000 ft, every gate
                // counts as a helicopter spot as well as the helipads.
                if (!map.isCivillian && map.isMilitary && map.RunwayLength < 3000) {
                    helicopterGates.AddRange(map.Gates);
                }
                helicopterGates.AddRange(map.Helipads);

                // Spots already marked Occupied count toward the cap, so repeated calls top an
                // airport up rather than adding a full quota again.
                int helicopters = 0;
                foreach (var gate in helicopterGates) {
                    if (gate.Occupied) helicopters++;
                }
                // The helicopter cap uses the count of these spots. Integer division truncates, so
                // 15 spots at 10% allow 1 helicopter.
                var maxHelicopters = helicopterGates.Count * profile.staticAircraftPercentage / 100;
                foreach (var gate in helicopterGates) {
                    if (helicopters >= maxHelicopters)
                        break;
                    // Spots within 100 ft of the user's position are passed over, so nothing is
                    // created on or next to the user's aircraft.
                    if (GeoCalc.distanceFeet(userPosition, gate.Point) < 100) continue;
                    if (gate.Occupied) continue;
                    // There are up to heloList.Count random draws with replacement, so a matching
                    // model can be missed even when one exists. An empty list gives zero tries,
                    // and the spot stays free.
                    var heloList = profile.GetHelicoptersByIcao(map.icao);
                    int retryCount = heloList.Count;
                    OfflineTraffic.OfflineModel modelHelo = null;
                    while (modelHelo == null && retryCount > 0) {
                        retryCount--;
                        modelHelo = heloList[rnd.Next(heloList.Count)];
                        // A field that is only military takes only military helicopters. A
                        // non-military field rejects military ones, and a field flagged both civil
                        // and military takes either.
                        if (!map.isCivillian && map.isMilitary && !modelHelo.isMilitary) {
                            modelHelo = null;
                        }
                        if (!map.isMilitary && modelHelo.isMilitary) {
                            modelHelo = null;
                        }
                    }
                    if (modelHelo != null) {
                        // The spot is marked Occupied before the create request, so later loops in
                        // this method and in DispatchOfflineTraffic treat it as taken.
                        gate.Occupied = true;
                        helicopters++;
                        var traffic = new AiAircraft("LLTH", "LLTX_STATIC", 0, modelHelo.title, map.Location);
                        traffic.fromICAO = map.icao;
                        traffic.atcAirline = "";
                        traffic.displayedType = modelHelo.icaoCode;
                        traffic.isCargoPlane = false;
                        traffic.flightnumber = "1";
                        // The fixed flight number "1" is appended to the callsign, so all static
                        // helicopters made here end with the same suffix.
                        traffic.callsign += traffic.flightnumber;
                        traffic.trafficState = TRAFFICSTATE.PARKED;
                        traffic.parkTimestamp = DateTime.Now;
                        traffic.isHelicopter = true;
                        traffic.isMilitary = modelHelo.isMilitary;
                        // arrivalGate records the spot so cbStaticAc_Click can free it when static
                        // aircraft are removed.
                        traffic.arrivalGate = gate;
                        // The object is placed on the spot's coordinates and heading, at the
                        // airport reference altitude, and flagged on the ground.
                        SIMCONNECT_DATA_INITPOSITION position = new SIMCONNECT_DATA_INITPOSITION {
                            Latitude = gate.Point.Latitude,
                            Longitude = gate.Point.Longitude,
                            Heading = gate.Point.Heading,
                            Altitude = map.Location.Altitude,
                            OnGround = 1,
                        };
                        // The aircraft is queued before the create request for it is sent, so it
                        // is already waiting in createAiFIFO when the request goes out.
                        createAiFIFO.Enqueue(traffic);
                        if (Definitions.logCreates) Console.WriteLine("Static enqueue: " + traffic.callsign);
                        simconnect.AICreateSimulatedObject(traffic.title, position, DATA_REQUESTS.CREATE_STATIC_AIRCRAFT);
                    }
                }
            }
            //Add Civillian Aircraft
            map.UpdateCount++;
            // Maps airline ICAO codes to how many gate listings name them; count holds the total
            // of all listings and is the denominator for each airline's share.
            var airlines = new Dictionary<string, double>();

            int count = 0, occupied = 0;
            // Airports with no gate list, or with two gates or fewer, stop here after the
            // helicopter step and get no fixed-wing static traffic.
            if (map.Gates != null && map.Gates.Count > 2) {
                foreach (var gate in map.Gates) {
                    if (gate.Occupied) {
                        occupied++;
                    }
                    //only add companys with supported models or generck airlines with liveries
                    if (gate.IcaoCodes != null) {
                        // IcaoCodes holds pipe-separated codes, which are uppercased and tallied
                        // once per gate that lists them. Gates "dlh|BAW" and "DLH" give DLH 2, BAW
                        // 1 and count 3. Empty pieces from doubled or trailing pipes are dropped.
                        foreach (var atcIcao in gate.IcaoCodes.ToUpper().Split('|')) {
                            if (atcIcao != null && atcIcao.Length > 0) {
                                count++;
                                if (airlines.ContainsKey(atcIcao)) {
                                    airlines[atcIcao]++;
                                } else {
                                    airlines.Add(atcIcao, 1);
                                }
                            }
                        }
                    }
                }
            } else {
                return;
            }
            //Shortcut if already populated and gets called again
            if (map.UpdateCount > 10 && occupied == 0) {
                ignoreStaticIcaos.Add(map.icao);
                return;
            }
            // The target uses integer division: 40 gates at 25% give 10, and 3 gates at 25% give
            // 0, which makes the block below do nothing.
            int gatesToPopulate = map.Gates.Count * profile.staticAircraftPercentage / 100;
            if (Definitions.logDataStream) Console.WriteLine(DateTime.Now.ToLongTimeString() + " " + map.icao + " " + gatesToPopulate + " / " + occupied + " / " + map.Gates.Count);
            //populate an airport
            if (occupied < gatesToPopulate) {
                // With StaticByGateCodes off, the gate-code tally is thrown away. For civil
                // airports, airlines then come from live AI traffic instead.
                if (!profile.StaticByGateCodes) {
                    airlines.Clear();
                    count = 0;
                }
                // Airline static aircraft are only created when the airport has civil use and the
                // static option is on. The military and GA blocks below run whatever that option
                // is set to.
                if (map.isCivillian && profile.AddStaticAircraft) {
                    // When no gate codes are left, every live AI aircraft with a known airline
                    // adds one to that airline's tally. This spreads airlines the way they are
                    // currently flying.
                    if (airlines.Count == 0) {
                        //No AtcId given, create Airport by usual company
                        int aiCount = aiHandler.liveAI.Count;

                        if (aiCount > 0) {
                            foreach (var ai in aiHandler.liveAI) {
                                if (ai.airline != null) {
                                    count++;
                                    if (airlines.ContainsKey(ai.airline.ICAO)) {
                                        airlines[ai.airline.ICAO]++;
                                    } else {
                                        airlines.Add(ai.airline.ICAO, 1);
                                    }
                                }
                            }
                        }
                    }
                    // The list is sorted from most to fewest listings, so the biggest airlines
                    // claim their shares first.
                    var sortedAirlines = new List<KeyValuePair<string, double>>();
                    foreach (var pair in airlines) {
                        sortedAirlines.Add(pair);
                    }
                    sortedAirlines.Sort(delegate (KeyValuePair<string, double> pair1, KeyValuePair<string, double> pair2) {
                        return pair2.Value.CompareTo(pair1.Value);
                    });
                    // Number of static aircraft still to be placed to reach the target.
                    int nonPopulatedGates = gatesToPopulate - occupied;
                    foreach (var pair in sortedAirlines) {
                        // Each airline gets its share of the remaining slots, rounded by
                        // Convert.ToInt32 (to even at .5). With DLH 2 and BAW 1 of count 3 and 6
                        // slots, DLH gets 4 and BAW gets 2. If airlines is empty the loop does not
                        // run, so count is never divided by zero.
                        int piece = Convert.ToInt32((pair.Value / count) * nonPopulatedGates);
                        for (int i = 0; i < piece; i++) {
                            if (occupied > gatesToPopulate) break;
                            // A random model for this airline code is picked from the profile.
                            // When none comes back, nothing is created, but occupied still rises
                            // below, so the slot is used up anyway.
                            var atc = profile.GetRandomModelForAirline(pair.Key);

                            if (atc != null) {
                                // staticAircraftHexIds rises with each use, giving every airline
                                // static a different second argument.
                                var traffic = new AiAircraft("LLTX_STATIC", "LLTX_STATIC" + staticAircraftHexIds++, 0, atc.modelName, map.Location);
                                traffic.landOnIcao = map.icao;
                                traffic.atcAirline = pair.Key;
                                traffic.isCargoPlane = atc.IsCargoPlane;
                                traffic.flightnumber = "1";
                                traffic.trafficState = TRAFFICSTATE.PARKED;
                                traffic.parkTimestamp = DateTime.Now;
                                // Airline static aircraft are placed at the airport reference
                                // point with no heading and no gate. No Node is marked Occupied
                                // for them; only the local occupied counter moves.
                                SIMCONNECT_DATA_INITPOSITION position = new SIMCONNECT_DATA_INITPOSITION {
                                    Latitude = map.Location.Latitude,
                                    Longitude = map.Location.Longitude,
                                    Altitude = map.Location.Altitude,
                                    OnGround = 1
                                };
                                if (Definitions.logCreates) profile.logIt(map.icao + " request static " + traffic.title);
                                createAiFIFO.Enqueue(traffic);
                                if (Definitions.logCreates) Console.WriteLine("Static enqueue: " + traffic.callsign);
                                simconnect.AICreateSimulatedObject(atc.modelName, position, DATA_REQUESTS.CREATE_STATIC_AIRCRAFT);
                            }
                            occupied++;
                        }
                    }
                }
                //fill gates with random military stuff
                if (map.isMilitary && !map.isCivillian && map.RunwayLength > 6600) {
                    // The remaining count comes from occupied as it stands after the airline
                    // block, so any slots the airline loop used lower this share.
                    int nonPopulatedGates = gatesToPopulate - occupied;
                    foreach (var gate in map.Gates) {
                        if (nonPopulatedGates <= 0) break;
                        if (GeoCalc.distanceFeet(userPosition, gate.Point) < 100) continue;
                        if (gate.Occupied) continue;
                        // Spots whose StrId contains "GATE" are skipped, which keeps military and
                        // GA aircraft off terminal gates and on other parking.
                        if (gate.StrId.Contains("GATE")) continue;
                        OfflineTraffic.OfflineModel modelMil = null;
                        var mils = profile.GetMilitaryPlanesByIcao(map.icao);
                        int retryCount = mils.Count;

                        while (modelMil == null && retryCount > 0) {
                            retryCount--;
                            modelMil = mils[rnd.Next(mils.Count)];
                            // Because the outer condition already requires isMilitary, any
                            // non-military model drawn here is always rejected.
                            if (map.isMilitary && !modelMil.isMilitary) {
                                modelMil = null;
                            }
                        }
                        if (modelMil != null) {
                            // Only a successful pick uses up a slot; a failed pick leaves the slot
                            // free for the next spot.
                            nonPopulatedGates--;
                            gate.Occupied = true;
                            var traffic = new AiAircraft("LLTZ", "LLTX_STATIC", 0, modelMil.title, map.Location);
                            traffic.fromICAO = map.icao;
                            traffic.atcAirline = "AIR FORCE";
                            traffic.isCargoPlane = false;
                            traffic.isMilitary = true;
                            traffic.flightnumber = "1";
                            traffic.callsign += traffic.flightnumber;
                            traffic.trafficState = TRAFFICSTATE.PARKED;
                            traffic.parkTimestamp = DateTime.Now;
                            traffic.displayedType = modelMil.icaoCode;
                            SIMCONNECT_DATA_INITPOSITION position = new SIMCONNECT_DATA_INITPOSITION {
                                Latitude = gate.Point.Latitude,
                                Longitude = gate.Point.Longitude,
                                Heading = gate.Point.Heading,
                                Altitude = map.Location.Altitude,
                                OnGround = 1
                            };
                            traffic.arrivalGate = gate;
                            createAiFIFO.Enqueue(traffic);
                            if (Definitions.logCreates) Console.WriteLine(map.icao + " mil static: " + traffic.callsign + " " + traffic.title);
                            simconnect.AICreateSimulatedObject(traffic.title, position, DATA_REQUESTS.CREATE_STATIC_AIRCRAFT);
                        }
                    }
                }
                // General aviation statics only go to non-military airports with fewer than 20
                // gates. On a civil field both the airline block and this block can run, and the
                // slots already used by airlines reduce the GA share.
                if (!map.isMilitary) {
                    if (map.Gates.Count < 20) {
                        int nonPopulatedGates = gatesToPopulate - occupied;
                        foreach (var gate in map.Gates) {
                            if (nonPopulatedGates <= 0) break;
                            if (GeoCalc.distanceFeet(userPosition, gate.Point) < 100) continue;
                            if (gate.Occupied) continue;
                            if (gate.StrId.Contains("GATE")) continue;
                            OfflineTraffic.OfflineModel modelGA = null;
                            var gas = profile.GetGAPlanesByIcao(map.icao);
                            // There is one random draw with no retry and no military check,
                            // because this block only runs at non-military fields.
                            if (gas.Count > 0) {
                                modelGA = gas[rnd.Next(gas.Count)];
                                if (modelGA != null) {
                                    nonPopulatedGates--;
                                    gate.Occupied = true;
                                    // The atcAirline "PRIVATE" and this create request are the
                                    // only airline and request these GA statics get; the fixed
                                    // flight number is set but, unlike the helicopter and military
                                    // statics, not appended to the callsign.
                                    var traffic = new AiAircraft("LLTG", "LLTX_STATIC", 0, modelGA.title, map.Location);
                                    traffic.fromICAO = map.icao;
                                    traffic.atcAirline = "PRIVATE";
                                    traffic.isCargoPlane = false;
                                    traffic.isMilitary = false;
                                    traffic.flightnumber = "1";
                                    traffic.trafficState = TRAFFICSTATE.PARKED;
                                    traffic.parkTimestamp = DateTime.Now;
                                    traffic.displayedType = modelGA.icaoCode;
                                    SIMCONNECT_DATA_INITPOSITION position = new SIMCONNECT_DATA_INITPOSITION {
                                        Latitude = gate.Point.Latitude,
                                        Longitude = gate.Point.Longitude,
                                        Heading = gate.Point.Heading,
                                        Altitude = map.Location.Altitude,
                                        OnGround = 1
                                    };
                                    traffic.arrivalGate = gate;
                                    if (Definitions.logCreates) Console.WriteLine(map.icao + " ga static: " + traffic.callsign + " " + traffic.title);
                                    createAiFIFO.Enqueue(traffic);
                                    simconnect.AICreateSimulatedObject(traffic.title, position, DATA_REQUESTS.CREATE_STATIC_AIRCRAFT);
                                }
                            }
                        }
                    }
                }
            }
        }
        //Parking and taxi Ops at Gates
        private void DispatchOfflineTraffic(BellaRia.Database.Map map) {
            // There is no distance check here, so any airport passed in that is not on the ignore
            // list gets offline traffic.
            if (ignoreStaticIcaos.Contains(map.icao))
                return;
            //dispatch helicopters to gates and helipads
            if (profile.offlineDB.helicopters.Count > 0) {
                // Builds the same set of helicopter spots as PopulateAirportMap, so the offline
                // and static helicopters compete for the same spots.
                var helicopterGates = new List<Database.Node>();
                if (!map.isCivillian && map.isMilitary && map.RunwayLength < 3000) {
                    helicopterGates.AddRange(map.Gates);
                }
                helicopterGates.AddRange(map.Helipads);

                int helicopters = 0;
                foreach (var gate in helicopterGates) {
                    if (gate.Occupied) helicopters++;
                }
                // The cap is the product of two percentages. For 8 spots with
                // OfflineTrafficPercentHelo 50 and OfflineTrafficPercent 50, that is 8 × 25 / 100
                // = 2, rounded by Convert.ToInt32.
                var maxHelicopters = Convert.ToInt32(helicopterGates.Count * (profile.OfflineTrafficPercentHelo * profile.OfflineTrafficPercent / 100d) / 100d);
                foreach (var gate in helicopterGates) {
                    if (GeoCalc.distanceFeet(userPosition, gate.Point) < 100) continue;
                    // A static occupant is removed and its spot freed before the cap check.
                    // Walking the spots therefore swaps static helicopters for offline ones until
                    // the cap stops the loop.
                    if (gate.Occupied && gate.Static) {
                        aiHandler.removeAI(gate.OccupiedById);
                        gate.Occupied = false;
                        gate.Static = false;
                        helicopters--;
                    }

                    // The cap check comes after the removal step, so once the cap is reached, the
                    // remaining static helicopters are left in place.
                    if (helicopters >= maxHelicopters)
                        break;

                    if (!gate.Occupied) {
                        var heloList = profile.GetHelicoptersByIcao(map.icao);
                        int retryCount = heloList.Count;
                        OfflineTraffic.OfflineModel modelHelo = null;
                        while (modelHelo == null && retryCount > 0) {
                            retryCount--;
                            modelHelo = heloList[rnd.Next(heloList.Count)];
                            if (!map.isCivillian && map.isMilitary && !modelHelo.isMilitary) {
                                modelHelo = null;
                            }
                            if (!map.isMilitary && modelHelo.isMilitary) {
                                modelHelo = null;
                            }
                        }
                        if (modelHelo != null) {
                            gate.Occupied = true;
                            helicopters++;
                            // Offline helicopters get a unique second argument from
                            // staticAircraftHexIds and a rising flight number from
                            // offlineAircraftFlightNumbers. The flight number is also appended to
                            // the callsign.
                            var traffic = new AiAircraft("LLTH", "LLTX_HELO" + staticAircraftHexIds++, 0, modelHelo.title, map.Location);
                            traffic.fromICAO = map.icao;
                            traffic.atcAirline = "";
                            traffic.displayedType = modelHelo.icaoCode;
                            traffic.isCargoPlane = false;
                            traffic.flightnumber = (offlineAircraftFlightNumbers++).ToString();
                            traffic.callsign += traffic.flightnumber;
                            traffic.trafficState = TRAFFICSTATE.PARKED;
                            traffic.parkTimestamp = DateTime.Now;
                            traffic.isHelicopter = true;
                            traffic.isMilitary = modelHelo.isMilitary;
                            if (Definitions.logCreates) profile.logIt(map.icao + " request helo " + traffic.title);
                            // Both the inbound and the outbound case register the aircraft in
                            // offlineTraffic; only the outbound case creates a simulator object
                            // now.
                            aiHandler.offlineTraffic.Add(traffic);
                            // A 50% draw decides the role. Inbound aircraft only reserve the spot
                            // as their arrival gate, while outbound ones are created at the spot
                            // as simple objects and queued for departure.
                            if (rnd.Next(100) < 50) {//destination
                                if (Definitions.logCreates) Console.WriteLine(map.icao + " helo for inbound: " + traffic.callsign + " " + traffic.title);
                                traffic.trafficState = TRAFFICSTATE.INBOUND;
                                traffic.arrivalGate = gate;
                            } else {//create parked
                                if (Definitions.logCreates) Console.WriteLine(map.icao + " helo for outbound: " + traffic.callsign + " " + traffic.title);
                                traffic.trafficState = TRAFFICSTATE.OUTBOUND;
                                traffic.departureGate = gate;
                                SIMCONNECT_DATA_INITPOSITION position = new SIMCONNECT_DATA_INITPOSITION {
                                    Latitude = gate.Point.Latitude,
                                    Longitude = gate.Point.Longitude,
                                    Heading = gate.Point.Heading,
                                    Altitude = map.Location.Altitude,
                                    OnGround = 1
                                };
                                traffic.isSimpleObject = true;
                                // The outbound helicopter is created at the spot's position and
                                // heading at airport altitude, and then queued in createAiFIFO.
                                simconnect.AICreateSimulatedObject(modelHelo.title, position, DATA_REQUESTS.CREATE_OFFLINE_AIRCRAFT);
                                createAiFIFO.Enqueue(traffic);
                            }
                        }
                    }
                }
            }
            //mil planes on large mil airports
            if (map.isMilitary && !map.isCivillian && map.RunwayLength > 6600) {
                // The same two-percentage cap applies to military planes. For 30 gates with
                // OfflineTrafficPercentMil 40 and OfflineTrafficPercent 50, that is 30 × 0.2 = 6.
                var maxTraffic = Convert.ToInt32(map.Gates.Count * (profile.OfflineTrafficPercentMil * profile.OfflineTrafficPercent / 100d) / 100d);
                int occupied = 0;
                foreach (var gate in map.Gates) {
                    if (gate.Occupied) occupied++;
                }
                foreach (var gate in map.Gates) {
                    // As with helicopters, static occupants are removed and their gates freed
                    // before the cap check, so statics give way to offline military traffic.
                    if (gate.Occupied && gate.Static) {
                        aiHandler.removeAI(gate.OccupiedById);
                        gate.Occupied = false;
                        gate.Static = false;
                        occupied--;
                    }
                    if (occupied >= maxTraffic)
                        break;
                    if (GeoCalc.distanceFeet(userPosition, gate.Point) < 100) continue;
                    if (gate.Occupied) continue;
                    // Gates whose StrId contains "GATE" are skipped, as in the static military
                    // block.
                    if (gate.StrId.Contains("GATE")) continue;
                    OfflineTraffic.OfflineModel modelMil = null;
                    var mils = profile.GetMilitaryPlanesByIcao(map.icao);
                    int retryCount = mils.Count;

                    while (modelMil == null && retryCount > 0) {
                        retryCount--;
                        modelMil = mils[rnd.Next(mils.Count)];
                        if (map.isMilitary && !modelMil.isMilitary) {
                            modelMil = null;
                        }
                    }
                    if (modelMil != null) {
                        occupied++;
                        gate.Occupied = true;
                        var traffic = new AiAircraft("LLTZ", "LLTX_MIL" + staticAircraftHexIds++, 0, modelMil.title, map.Location);
                        traffic.fromICAO = map.icao;
                        traffic.atcAirline = "AIR FORCE";
                        traffic.isCargoPlane = false;
                        traffic.isMilitary = true;
                        traffic.flightnumber = (offlineAircraftFlightNumbers++).ToString();
                        traffic.callsign += traffic.flightnumber;
                        traffic.trafficState = TRAFFICSTATE.PARKED;
                        traffic.parkTimestamp = DateTime.Now;
                        traffic.displayedType = modelMil.icaoCode;
                        SIMCONNECT_DATA_INITPOSITION position = new SIMCONNECT_DATA_INITPOSITION {
                            Latitude = gate.Point.Latitude,
                            Longitude = gate.Point.Longitude,
                            Heading = gate.Point.Heading,
                            Altitude = map.Location.Altitude,
                            OnGround = 1
                        };
                        if (Definitions.logCreates) profile.logIt(map.icao + " request milplane " + traffic.title);
                        aiHandler.offlineTraffic.Add(traffic);

                        // Inbound aircraft only reserve the gate. Outbound ones are queued and
                        // then created through AICreateParkedATCAircraft, which takes the airport
                        // ICAO and callsign rather than a position.
                        if (rnd.Next(100) < 50) {//destination
                            if (Definitions.logCreates) Console.WriteLine(map.icao + " mil for inbound: " + traffic.callsign + " " + traffic.title);
                            traffic.trafficState = TRAFFICSTATE.INBOUND;
                            traffic.arrivalGate = gate;
                        } else {//create parked
                            traffic.trafficState = TRAFFICSTATE.OUTBOUND;
                            traffic.departureGate = gate;
                            createAiFIFO.Enqueue(traffic);
                            simconnect.AICreateParkedATCAircraft(modelMil.title, traffic.callsign, map.icao, DATA_REQUESTS.CREATE_OFFLINE_AIRCRAFT);
                            if (Definitions.logCreates) Console.WriteLine(map.icao + " mil for outbound: " + traffic.callsign + " " + traffic.title);
                        }
                    }
                }
            }
            //ga planes on small non mil airports
            if (!map.isMilitary) {
                // Offline GA traffic follows the same rule as static GA: non-military airports
                // with fewer than 20 gates.
                if (map.Gates.Count < 20) {
                    // The cap is gates × GA percent × overall offline percent / 10000. For 10
                    // gates at 50% and 60%, that is 3.
                    var maxTraffic = Convert.ToInt32(map.Gates.Count * (profile.OfflineTrafficPercentGA * profile.OfflineTrafficPercent / 100d) / 100d);
                    int occupied = 0;
                    foreach (var gate in map.Gates) {
                        if (gate.Occupied) occupied++;
                    }
                    foreach (var gate in map.Gates) {
                        if (gate.Occupied && gate.Static) {
                            aiHandler.removeAI(gate.OccupiedById);
                            gate.Occupied = false;
                            gate.Static = false;
                            occupied--;
                        }
                        // Because this is the last block, returning here ends the method just as
                        // breaking the loop would.
                        if (occupied >= maxTraffic)
                            return;

                        if (GeoCalc.distanceFeet(userPosition, gate.Point) < 100) continue;
                        if (gate.Occupied) continue;
                        if (gate.StrId.Contains("GATE")) continue;
                        OfflineTraffic.OfflineModel modelGA = null;
                        var gas = profile.GetGAPlanesByIcao(map.icao);
                        if (gas.Count > 0) {
                            // There is one random draw with no retry; an empty GA list leaves the
                            // gate free.
                            modelGA = gas[rnd.Next(gas.Count)];
                            if (modelGA != null) {
                                occupied++;
                                gate.Occupied = true;
                                var traffic = new AiAircraft("LLTG", "LLTX_GA" + staticAircraftHexIds++, 0, modelGA.title, map.Location);
                                traffic.fromICAO = map.icao;
                                traffic.atcAirline = "PRIVATE";
                                traffic.isCargoPlane = false;
                                traffic.isMilitary = false;
                                traffic.flightnumber = (offlineAircraftFlightNumbers++).ToString();
                                traffic.callsign += traffic.flightnumber;
                                traffic.trafficState = TRAFFICSTATE.PARKED;
                                traffic.parkTimestamp = DateTime.Now;
                                traffic.displayedType = modelGA.icaoCode;
                                SIMCONNECT_DATA_INITPOSITION position = new SIMCONNECT_DATA_INITPOSITION {
                                    Latitude = gate.Point.Latitude,
                                    Longitude = gate.Point.Longitude,
                                    Heading = gate.Point.Heading,
                                    Altitude = map.Location.Altitude,
                                    OnGround = 1
                                };
                                if (Definitions.logCreates) profile.logIt(map.icao + " request gaplane " + traffic.title);
                                aiHandler.offlineTraffic.Add(traffic);
                                // The 50/50 inbound or outbound split works the same way as for
                                // military planes, including parked ATC creation by airport ICAO.
                                if (rnd.Next(100) < 50) {//destination
                                    if (Definitions.logCreates) Console.WriteLine(map.icao + " ga for inbound: " + traffic.callsign + " " + traffic.title);
                                    traffic.trafficState = TRAFFICSTATE.INBOUND;
                                    traffic.arrivalGate = gate;
                                } else {//create parked
                                    traffic.trafficState = TRAFFICSTATE.OUTBOUND;
                                    traffic.departureGate = gate;
                                    if (Definitions.logCreates) Console.WriteLine(map.icao + " ga for outbound: " + traffic.callsign + " " + traffic.title);
                                    createAiFIFO.Enqueue(traffic);
                                    simconnect.AICreateParkedATCAircraft(modelGA.title, traffic.callsign, map.icao, DATA_REQUESTS.CREATE_OFFLINE_AIRCRAFT);
                                }
                            }
                        }
                    }
                }
            }
        }
        //Create inbound or parking helicopter traffic at arbitrary spots
        private void PopulateVirtualPads(List<Database.Node> pads) {
            //dispatch helicopters on apt helipads
            if (profile.offlineDB.helicopters.Count > 0) {
                // Unlike DispatchOfflineTraffic, this cap uses only OfflineTrafficPercentHelo: 10
                // pads at 30% give 3.
                var maxHelicopters = Convert.ToInt32(pads.Count * (profile.OfflineTrafficPercentHelo / 100d));

                // The starting count comes from the profile's count of occupied pads in this list,
                // not from the Occupied flags read in this loop.
                int helicopters = profile.GetNumberOccupiedPads(pads);
                foreach (var gate in pads) {
                    // Reaching the cap ends the whole method, so pads later in the list are not
                    // looked at.
                    if (helicopters >= maxHelicopters)
                        return;
                    if (GeoCalc.distanceFeet(userPosition, gate.Point) < 100) continue;
                    if (gate.Occupied) continue;
                    // Each pad's StrId is used as the key for the helicopter lookup and as the
                    // origin ICAO, so pads are handled like small airports of their own.
                    var heloList = profile.GetHelicoptersByIcao(gate.StrId);
                    int retryCount = heloList.Count;
                    OfflineTraffic.OfflineModel modelHelo = null;
                    while (modelHelo == null && retryCount > 0) {
                        retryCount--;
                        modelHelo = heloList[rnd.Next(heloList.Count)];
                        // The military match uses the pad's own isMilitary flag rather than an
                        // airport's: military pads take only military helicopters, and other pads
                        // take only non-military ones.
                        if (gate.isMilitary && !modelHelo.isMilitary) {
                            modelHelo = null;
                        }
                        if (!gate.isMilitary && modelHelo.isMilitary) {
                            modelHelo = null;
                        }
                    }
                    if (modelHelo != null) {
                        helicopters++;
                        gate.Occupied = true;
                        var traffic = new AiAircraft("LLTH", "LLTX_HELO" + staticAircraftHexIds++, 0, modelHelo.title, gate.Point);
                        traffic.fromICAO = gate.StrId;
                        traffic.atcAirline = "";
                        traffic.displayedType = modelHelo.icaoCode;
                        traffic.isCargoPlane = false;
                        traffic.flightnumber = (offlineAircraftFlightNumbers++).ToString();
                        traffic.callsign += traffic.flightnumber;
                        traffic.trafficState = TRAFFICSTATE.PARKED;
                        traffic.parkTimestamp = DateTime.Now;
                        traffic.isHelicopter = true;
                        traffic.isMilitary = modelHelo.isMilitary;
                        if (Definitions.logCreates) profile.logIt(gate.StrId + " request helo virtual " + traffic.title);
                        // Only when offline traffic is enabled, and a roll under
                        // OfflineTrafficPercent succeeds, does the helicopter become offline
                        // traffic. At 30%, about three of ten new pad helicopters fly and the rest
                        // are placed as static.
                        if (profile.AddOfflineTraffic && rnd.Next(100) < profile.OfflineTrafficPercent) {
                            aiHandler.offlineTraffic.Add(traffic);
                            // Inbound helicopters only reserve the pad as their arrival gate.
                            // Outbound ones are queued, flagged as simple objects and created at
                            // the pad.
                            if (rnd.Next(100) < 50) {//destination
                                if (Definitions.logCreates) Console.WriteLine(gate.StrId + "helo inbound virtual: " + traffic.callsign + " " + traffic.title);
                                traffic.trafficState = TRAFFICSTATE.INBOUND;
                                traffic.arrivalGate = gate;
                            } else {//create parked
                                if (Definitions.logCreates) Console.WriteLine(gate.StrId + "helo outbound virtual: " + traffic.callsign + " " + traffic.title);
                                traffic.trafficState = TRAFFICSTATE.OUTBOUND;
                                traffic.departureGate = gate;
                                SIMCONNECT_DATA_INITPOSITION position = new SIMCONNECT_DATA_INITPOSITION {
                                    Latitude = gate.Point.Latitude,
                                    Longitude = gate.Point.Longitude,
                                    Heading = gate.Point.Heading,
                                    Altitude = 10000,
                                    OnGround = 1
                                };
                                createAiFIFO.Enqueue(traffic);
                                traffic.isSimpleObject = true;
                                simconnect.AICreateSimulatedObject(modelHelo.title, position, DATA_REQUESTS.CREATE_OFFLINE_AIRCRAFT);
                            }
                        } else {//create ground
                            // The static case gets the fixed static callsign, dropping the flight
                            // number appended earlier. It also gets the pad as arrivalGate, so
                            // removing static aircraft frees the pad.
                            traffic.callsign = "LLTX_STATIC";
                            traffic.arrivalGate = gate;
                            // The ground object uses the pad's own altitude from gate.Point, not
                            // an airport altitude.
                            SIMCONNECT_DATA_INITPOSITION position = new SIMCONNECT_DATA_INITPOSITION {
                                Latitude = gate.Point.Latitude,
                                Longitude = gate.Point.Longitude,
                                Heading = gate.Point.Heading,
                                Altitude = gate.Point.Altitude,
                                OnGround = 1
                            };
                            if (Definitions.logCreates) Console.WriteLine("helo parked virtual: " + traffic.callsign + " " + traffic.title);
                            simconnect.AICreateSimulatedObject(modelHelo.title, position, DATA_REQUESTS.CREATE_STATIC_AIRCRAFT);
                            createAiFIFO.Enqueue(traffic);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unchecking removes every aircraft in aiHandler.staticAircraft and frees its arrivalGate.
        /// Checking only sets the profile flag; this handler creates nothing.
        /// </summary>
        private void cbStaticAc_Click(object sender, EventArgs e) {
            profile.AddStaticAircraft = cbStaticAc.Checked;
            // The removal loop needs an open SimConnect connection; without one, only the profile
            // flag changes.
            if (!profile.AddStaticAircraft && simconnect != null) {
                //remove all static aircraft
                foreach (var ai in aiHandler.staticAircraft) {
                    simconnect.AIRemoveObject(ai.objectId, DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
                    ai.arrivalGate.Occupied = false;
                }
            }
        }

        private void nudStaticCount_ValueChanged(object sender, EventArgs e) {
            // The new percentage applies from the next PopulateAirportMap call on; aircraft
            // already placed stay where they are.
            profile.staticAircraftPercentage = Convert.ToInt32(nudStaticCount.Value);
        }

        //park new spotted aircraft at their nearest hub airport
        private void parkAircraft(AiAircraft newAc) {
            // Any exception in the lookup or the creation is caught by the empty catch and ignored
            // without logging. If the create call throws, newAc may already be in createAiFIFO.
            try {
                // The nearest hub around the aircraft's current location is looked up first.
                var apt = profile.rwDB.GetClosestHub(newAc.currentLoc, 15, 0);
                if (apt == null) {
                    // try, if there's a destination airport where it might come from
                    string airportIcao = aiHandler.CutIcaoFromString(newAc.toICAO);
                    apt = profile.rwDB.GetAirport(airportIcao);
                }
                if (apt != null) {
                    // The aircraft is marked PARKED at that airport and created at its reference
                    // point, queued first and then requested with the parked-aircraft request id.
                    var map = GetAirportMap(apt.icao);
                    newAc.trafficState = TRAFFICSTATE.PARKED;
                    newAc.parkTimestamp = DateTime.Now;
                    newAc.landOnIcao = apt.icao;
                    SIMCONNECT_DATA_INITPOSITION position = new SIMCONNECT_DATA_INITPOSITION {
                        Latitude = map.Location.Latitude,
                        Longitude = map.Location.Longitude,
                        Altitude = map.Location.Altitude,
                        OnGround = 1
                    };
                    if (Definitions.logCreates) profile.logIt(map.icao + " request parked " + newAc.title);
                    createAiFIFO.Enqueue(newAc);
                    if (Definitions.logCreates) Console.WriteLine("LiveParked enqueue: " + newAc.callsign);
                    simconnect.AICreateSimulatedObject(newAc.title, position, DATA_REQUESTS.CREATE_PARKED_AIRCRAFT);
                }
            } catch { }
        }

        private void cbAutoConnect_Click(object sender, EventArgs e) {
            // Only stores the auto-connect choice in the profile; this handler does not connect.
            profile.Autostart = cbAutoConnect.Checked;
        }
    }
}
