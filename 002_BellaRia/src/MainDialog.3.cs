/*
 * Handles every SimConnect SIMOBJECT_DATA reply for the form and drives the AI traffic state
 * machines from it. Request IDs in the ranges 1000–2999, 3000–5999, 6000–6999 and 7000–7999 go to
 * the NATIVE_AI_DATA, OFFLINE_AI_DATA, FSX_HELO_DATA and AI_CHASER_LOOP_BASE regions, and every
 * other ID goes through a switch over DATA_REQUESTS. AI replies refresh the aircraft's location in
 * place, advance its trafficState and answer with SimConnect events, data writes and re-registered
 * requests. USER_DATA_LOOP keeps userPosition and a frame count that ONE_SECOND_LOOP turns into
 * fps. ONE_SECOND_LOOP creates, dispatches and prunes aircraft, pads and airport maps. Exceptions
 * are logged with the region reached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BellaRia.OfflineTraffic;
using LockheedMartin.Prepar3D.SimConnect;

namespace BellaRia {
    public partial class MainDialog : Form {

        /// <summary>
        /// SimConnect calls this once per SIMOBJECT_DATA reply. data.dwRequestID selects the
        /// branch, and dwData[0] is cast to the struct that the request was registered with, so
        /// each branch must cast to the matching struct type. Each region ends in return and each
        /// switch case in break or return, so exactly one branch handles a reply. Distances below
        /// are in feet unless a value is divided by Definitions.NmInFeet, which turns it into
        /// nautical miles.
        /// </summary>
        private void simconnect_OnRecvSimobjectData(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data) {

            // This check runs before any branch. While paused, even USER_DATA_LOOP and
            // ONE_SECOND_LOOP do nothing: userPosition, fps, the wait-window close and all
            // creation and pruning stop until the sim resumes.
            if (SimPaused) { return; }

            // currentLocation names the region that was reached, so the catch block at the end can
            // log where a failure happened. Each region or case overwrites it on entry.
            // lastCommand is logged next to it.
            string currentLocation = "root";
            string lastCommand = "";

            try {
                #region NATIVE_AI_DATA
                // IDs 1000–2999 carry aiDataStruct updates for live AI aircraft. aips is a form
                // field, not a local, so it holds the data of whichever aircraft replied last and
                // is overwritten on every such reply.
                if (data.dwRequestID >= 1000 && data.dwRequestID <= 2999) {
                    currentLocation = "NATIVE_AI_DATA";

                    // The cast only works if this request was registered with the AI_DATASTRUCT
                    // layout. The same cast is repeated in the OFFLINE_AI_DATA and FSX_HELO_DATA
                    // regions.
                    aips = (aiDataStruct)data.dwData[0];
                    uint objectId = data.dwObjectID;

                    // A reply for an object that aiHandler no longer knows is ignored. The region
                    // still returns at its end, so the reply reaches no other branch.
                    AiAircraft ac = aiHandler.getAiAircraft(objectId);
                    if (ac != null) {
                        if (ac.currentLoc == null) {
                            // Only the first reply builds a GeoLocation. Later replies write the
                            // same fields into the existing instance, as the note below explains,
                            // and also fill airspeed, AGL, vertical speed and the ground flag.
                            ac.currentLoc = new GeoLocation(aips.latitude, aips.longitude, aips.altitude,
                                aips.pitch, aips.bank, aips.heading, aips.speed);
                        } else {
                            // no use of constructor, otherwise cached directx location will be made invalid!
                            ac.currentLoc.Latitude = aips.latitude;
                            ac.currentLoc.Longitude = aips.longitude;
                            ac.currentLoc.Altitude = aips.altitude;
                            // aips.heading arrives in radians. currentLoc.Heading is kept in
                            // degrees because GetAngleBetween and degreeBearing below compare it
                            // with bearings given in degrees.
                            ac.currentLoc.Heading = GeoCalc.RadiansToDegrees(aips.heading);
                            ac.currentLoc.GroundSpeed = aips.speed;
                            ac.currentLoc.AirSpeed = aips.ias;
                            ac.currentLoc.AltAGL = aips.altAGL;
                            ac.currentLoc.VerticalSpeed = aips.vs;
                            ac.currentLoc.OnGround = aips.isOnGround;
                        }

                        // Optional altitude floor: an aircraft more than LowerAltitudeRange below
                        // the user's altitude is removed. Example: user at 12000, range 5000 →
                        // anything below 7000 is taken off. The same rule is applied to online
                        // aircraft before they are created, in ONE_SECOND_LOOP.
                        if (profile.LowerAltitudeLimit &&
                            aips.altitude < userPosition.Altitude - profile.LowerAltitudeRange) {
                            RemoveAiAircraft(objectId, true);
                            return;
                        }

                        // An aircraft whose type could not be resolved (null, or the "???"
                        // placeholder that the create step in ONE_SECOND_LOOP assigns) is removed
                        // and requeued for creation, so the type lookup is tried again.
                        // refreshCounter limits this to five attempts. After that the aircraft
                        // stays with the placeholder and carries on below.
                        if ((ac.displayedType == null || ac.displayedType.Equals("???")) && ac.refreshCounter < 5) {
                            ac.refreshCounter++;
                            RemoveAiAircraft(objectId, false);
                            // Resetting objectId to Definitions.createId marks the aircraft as not
                            // yet created. AddToCreateBuffer hands it back to the create step in
                            // ONE_SECOND_LOOP, which dispatches it again.
                            ac.objectId = Definitions.createId;
                            AddToCreateBuffer(ac);
                            return;
                        }

                        // With RemoveDefault set, an aircraft that ended up on a default model is
                        // dropped instead of being shown.
                        if (profile.RemoveDefault && ac.isDefaultModel) {
                            RemoveAiAircraft(objectId, true);
                            return;
                        }

                        // A parked aircraft skips everything else. It only waits out
                        // profile.ParkingTime minutes and is then removed. Example: ParkingTime
                        // 20, parked 21 minutes ago → removed on this reply. The return runs
                        // whether or not the time has elapsed.
                        if (ac.trafficState == TRAFFICSTATE.PARKED) {
                            DateTime tdStart = DateTime.Now;
                            TimeSpan tdSpan = new TimeSpan(tdStart.Ticks - ac.parkTimestamp.Ticks);
                            if (tdSpan.TotalMinutes > profile.ParkingTime) {
                                RemoveAiAircraft(objectId, true);
                            }

                            return;
                        }

                        // Every AI object that reports data is listed in viewableAIObjectIds. The
                        // same id is taken out of staticAIObjectIds, so an object reporting here
                        // is not kept in both lists.
                        if (!viewableAIObjectIds.Contains(ac.objectId)) {
                            viewableAIObjectIds.Add(ac.objectId);
                        }

                        if (staticAIObjectIds.Contains(data.dwObjectID)) {
                            staticAIObjectIds.Remove(data.dwObjectID);
                        }

                        // SIMAI mode: the sim's own AI moves the aircraft. This block only handles
                        // the flight plan file, gate bookkeeping, the route trail, parking and the
                        // grid. The TRY block further down does not run in this mode.
                        if (profile.mode == OPERATION_MODE.SIMAI) {
                            // The flight plan file written for this aircraft is deleted once it is
                            // more than 20 seconds old. fileExists is cleared first, so the
                            // deletion happens only once.
                            if (ac.aifp.fileExists) {
                                DateTime tdStart = DateTime.Now;
                                TimeSpan tdSpan = new TimeSpan(tdStart.Ticks - ac.aifp.fileWritten.Ticks);
                                if (tdSpan.TotalSeconds > 20) {
                                    ac.aifp.fileExists = false;
                                    ac.aifp.DeleteFile();
                                }
                            }

                            // States before departure or at the end of the taxi in. The aircraft
                            // takes over the space of static aircraft: the first static aircraft
                            // whose startLoc lies within 100 ft of it is removed, one per reply.
                            // The state string is lower-cased before each comparison.
                            if (aips.trafficState.ToLower().Equals("flt plan") || aips.trafficState.ToLower().Equals("startup") || aips.trafficState.ToLower().Equals("preflight support") || aips.trafficState.ToLower().Equals("clearance") || aips.trafficState.ToLower().Equals("push back 1") || aips.trafficState.ToLower().Equals("push back 2") || aips.trafficState.ToLower().Equals("taxi in")) {
                                foreach (AiAircraft ac2 in aiHandler.staticAircraft) {
                                    if (GeoCalc.distanceFeet(ac2.startLoc, ac.currentLoc) < 100) {
                                        // The loop ends right after Remove, so staticAircraft is
                                        // not enumerated any further after it changes.
                                        simconnect.AIRemoveObject(ac2.objectId, DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
                                        aiHandler.staticAircraft.Remove(ac2);
                                        break;
                                    }
                                }

                                // The first gate found within 50 ft is claimed as this aircraft's
                                // gate. Up to the first four characters of fromICAO are used.
                                if (ac.arrivalGate == null) {
                                    // Only the first four characters of fromICAO are used, or the
                                    // whole string if it is shorter. Example: "ABCDE" → "ABCD",
                                    // "ABC" → "ABC".
                                    Database.Map map = GetAirportMap(ac.fromICAO.Substring(0, Math.Min(4, ac.fromICAO.Length)));
                                    if (map != null) {
                                        foreach (Database.Node node in map.Gates) {
                                            if (GeoCalc.distanceFeet(node.Point, ac.currentLoc) < 50) {
                                                // OccupiedById lets other paths look up and remove
                                                // the occupant before they take the gate, as the
                                                // helipad lookups and the user departure-gate
                                                // capture do.
                                                ac.arrivalGate = node;
                                                node.Occupied = true;
                                                node.OccupiedById = ac.objectId;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            // The gate is released when the aircraft reaches "takeoff 1" or
                            // "takeoff 2", so other aircraft can claim it.
                            if (ac.arrivalGate != null) {
                                if (aips.trafficState.ToLower().Equals("takeoff 1") ||
                                    aips.trafficState.ToLower().Equals("takeoff 2")) {
                                    ac.arrivalGate.Occupied = false;
                                    ac.arrivalGate = null;
                                }
                            }

                            // Parked aircraft returned earlier, so this test always passes here.
                            // Every MainRefreshClock seconds the current position is appended to
                            // the route trail through AppendCurrentRoute.
                            if (ac.trafficState != TRAFFICSTATE.PARKED) {
                                DateTime tdStart = DateTime.Now;
                                TimeSpan tdSpan = new TimeSpan(tdStart.Ticks - ac.AppendRouteCounter.Ticks);
                                if (tdSpan.TotalSeconds > profile.MainRefreshClock) {
                                    ac.AppendRouteCounter = DateTime.Now;
                                    ac.AppendCurrentRoute();
                                }
                            }

                            // special events:
                            if (aips.trafficState.ToLower().Equals("sleep") ||
                                aips.trafficState.ToLower().Equals("postflight support")) {

                                // "sleep" or "postflight support" ends the flight. The aircraft
                                // becomes PARKED with a timestamp for the ParkingTime check, is
                                // made static and is taken out of the grid. Unlike the gate search
                                // above, the gate loop below has no break: every gate within 50 ft
                                // is marked as occupied by this aircraft, and the last one found
                                // becomes arrivalGate.
                                ac.trafficState = TRAFFICSTATE.PARKED;
                                ac.parkTimestamp = DateTime.Now;
                                aiHandler.MakeAiStatic(ac);
                                ac.removeFromView(dataGridView1);

                                // The map is looked up again from fromICAO, with the same
                                // four-character cut as above.
                                Database.Map map = GetAirportMap(ac.fromICAO.Substring(0, Math.Min(4, ac.fromICAO.Length)));
                                if (map != null) {
                                    foreach (Database.Node node in map.Gates) {
                                        if (GeoCalc.distanceFeet(node.Point, ac.currentLoc) < 50) {
                                            ac.arrivalGate = node;
                                            node.Occupied = true;
                                            node.OccupiedById = ac.objectId;
                                        }
                                    }
                                }

                                return;
                            }

                            // SIMAI aircraft that are still active are shown in the grid with
                            // their position relative to the user.
                            ac.addToView(dataGridView1,
                                userPosition,
                                ac.currentLoc);
                        }

                        // TRY mode: this program flies the aircraft itself by sending waypoints.
                        // It enforces radar range, taxi holds, route conflicts, touchdown,
                        // go-arounds, taxi-in routing and climb-out. distance is in feet.
                        // toDegrees is how far the user lies off the aircraft's nose: 0 means dead
                        // ahead and 180 directly behind.
                        if (profile.mode == OPERATION_MODE.TRY) {
                            double distance = GeoCalc.distanceFeet(userPosition, ac.currentLoc);
                            double toDegrees = Math.Abs(GeoCalc.GetAngleBetween(ac.currentLoc.Heading,
                                GeoCalc.degreeBearing(ac.currentLoc, userPosition)));

                            // Beyond RadarRange nautical miles, converted to feet, the aircraft is
                            // removed. Example: RadarRange 40 → removed once it is more than 40 NM
                            // from the user.
                            if (distance > profile.RadarRange * Definitions.NmInFeet) {
                                RemoveAiAircraft(objectId, false);
                                return;
                            }

                            // A hold for the user ends once the user is more than 450 ft away,
                            // more than 30° off the nose, or above 100 ft AGL. The hold starts at
                            // 300 ft (below) and ends at 450 ft, and this gap keeps it from
                            // switching on and off on consecutive replies.
                            if (ac.trafficState == TRAFFICSTATE.HOLD_FOR_USER) {
                                if (distance > 450 ||
                                    toDegrees > 30 ||
                                    userPosition.AltAGL > 100) {
                                    // ContinueTaxiAi resumes the route. The return keeps the
                                    // checks below from holding the aircraft again in the same
                                    // reply.
                                    ContinueTaxiAi(ac);
                                    return;
                                }
                            }

                            // A taxiing aircraft stops when the user's aircraft is on the ground
                            // (under 100 ft AGL), within 300 ft and within 30° of its nose.
                            if (ac.trafficState == TRAFFICSTATE.TAXI_IN &&
                                distance < 300 &&
                                toDegrees < 30 &&
                                userPosition.AltAGL < 100) {

                                // HOLD_FOR_USER is the state that the release test above looks for
                                // on later replies.
                                HoldShortAi(ac, TRAFFICSTATE.HOLD_FOR_USER);
                                return;
                            }

                            // HOLD_FOR_AI has two causes. holdForPartnerId is set by the in-front
                            // check further down when another aircraft is ahead. holdForConflict
                            // is set when a shared route stretch is occupied. Each cause is
                            // released by its own rule here.
                            if (ac.trafficState == TRAFFICSTATE.HOLD_FOR_AI) {
                                // An ahead-hold ends when the partner is more than 450 ft away,
                                // has parked, or no longer exists. The id is then cleared so the
                                // hold is not tested again, and the collision log records that
                                // taxiing continues.
                                if (ac.holdForPartnerId != 0) {
                                    AiAircraft partner = aiHandler.getAiAircraft(ac.holdForPartnerId);
                                    if (partner != null) {
                                        if (GeoCalc.distanceFeet(ac.currentLoc, partner.currentLoc) > 450 ||
                                            partner.trafficState == TRAFFICSTATE.PARKED) {
                                            ContinueTaxiAi(ac);
                                            ac.holdForPartnerId = 0;
                                            if (Definitions.logCollisions) {
                                                profile.logIt(ac.callsign + " continue taxi");
                                            }

                                            return;
                                        }
                                    } else {
                                        // A partner that no longer exists in aiHandler releases
                                        // the hold in the same way as one that has moved away.
                                        ContinueTaxiAi(ac);
                                        ac.holdForPartnerId = 0;
                                        if (Definitions.logCollisions) {
                                            profile.logIt(ac.callsign + " continue taxi");
                                        }

                                        return;
                                    }
                                }

                                // A conflict hold ends when the other aircraft is gone or parked,
                                // or when it has released the shared stretch. The cleanup loop
                                // below releases a stretch by clearing occupied.
                                if (ac.holdForConflict != null) {
                                    AiAircraft partner = null;
                                    // The partner is whichever side of the conflict is not this
                                    // aircraft. If this aircraft is on neither side, partner stays
                                    // null and the hold is released.
                                    if (ac.objectId == ac.holdForConflict.firstObjectId) {
                                        partner = aiHandler.getAiAircraft(ac.holdForConflict.secondObjectId);
                                    }

                                    if (ac.objectId == ac.holdForConflict.secondObjectId) {
                                        partner = aiHandler.getAiAircraft(ac.holdForConflict.firstObjectId);
                                    }

                                    if (partner == null || partner.trafficState == TRAFFICSTATE.PARKED ||
                                        !ac.holdForConflict.occupied) {
                                        ContinueTaxiAi(ac);
                                        ac.holdForConflict = null;
                                        return;
                                    }
                                }
                            }

                            // Taxiing in: lastUpdate is refreshed on every reply, so the
                            // five-minute staleness check further down does not remove a taxiing
                            // aircraft. obsoleteCount is reset to 0 on the same reply.
                            if (ac.trafficState == TRAFFICSTATE.TAXI_IN) {
                                ac.obsoleteCount = 0;
                                ac.lastUpdate = DateTime.Now;

                                // When the sim reports a different waypoint index than last time,
                                // the aircraft has passed a waypoint, so the head of currentRoute
                                // is dropped to keep the list in step with the remaining route. An
                                // index of 0 is not counted as progress.
                                if (ac.waypointIndex > 0 && aips.currentWaypoint != ac.waypointIndex) {
                                    ac.currentRoute.RemoveAt(0);
                                }

                                // The sim's index is stored for the comparison on the next reply.
                                ac.waypointIndex = aips.currentWaypoint;

                                // look for route conflicts
                                foreach (TaxiRouteConflict conflict in ac.conflicts) {
                                    // Each conflict that has not been taken yet is tested at this
                                    // aircraft's entry point: firstPoint for the aircraft that
                                    // created the conflict, secondPoint for the other one. Within
                                    // 300 ft of that point the aircraft either drops the conflict,
                                    // holds, or claims the stretch.
                                    if (!ac.routesTaken.Contains(conflict)) {
                                        GeoLocation testPoint = conflict.firstPoint;
                                        if (conflict.secondObjectId == ac.objectId) {
                                            testPoint = conflict.secondPoint;
                                        }

                                        // 300 ft is the decision radius. The in-front check below
                                        // uses the same radius for aircraft ahead.
                                        if (GeoCalc.distanceFeet(ac.currentLoc, testPoint) < 300) {
                                            AiAircraft partner = null;
                                            if (conflict.firstObjectId == ac.objectId) {
                                                partner = aiHandler.getAiAircraft(conflict.secondObjectId);
                                            }

                                            if (conflict.secondObjectId == ac.objectId) {
                                                partner = aiHandler.getAiAircraft(conflict.firstObjectId);
                                            }

                                            // If the partner no longer exists, the conflict is
                                            // dropped from this aircraft only. The removal is
                                            // followed at once by break, so ac.conflicts is not
                                            // enumerated any further after it changes.
                                            if (partner == null) {
                                                ac.conflicts.Remove(conflict);
                                                if (Definitions.logCollisions) {
                                                    profile.logIt(ac.callsign + " conflict resolved");
                                                }

                                                break;
                                            }

                                            // A parked partner will not taxi again, so the
                                            // conflict is dropped from both aircraft.
                                            if (partner.trafficState == TRAFFICSTATE.PARKED) {
                                                ac.conflicts.Remove(conflict);
                                                partner.conflicts.Remove(conflict);

                                                if (Definitions.logCollisions) {
                                                    profile.logIt(ac.callsign + " conflict resolved");
                                                }

                                                break;
                                            }

                                            // occupied means the partner entered the shared
                                            // stretch first. This aircraft then holds and keeps
                                            // the conflict in holdForConflict, where the release
                                            // rule above checks occupied on every reply.
                                            // holdForPartnerId is cleared so only the conflict
                                            // rule applies.
                                            if (conflict.occupied) {
                                                // hold short
                                                HoldShortAi(ac, TRAFFICSTATE.HOLD_FOR_AI);
                                                ac.holdForPartnerId = 0;
                                                ac.holdForConflict = conflict;

                                                if (Definitions.logCollisions) {
                                                    profile.logIt(ac.callsign + " hold short for " +
                                                                  partner.callsign);
                                                }

                                                break;
                                            }

                                            // take route and leave
                                            conflict.occupied = true;
                                            // Adding the conflict to routesTaken keeps it out of
                                            // the test above and hands it to the cleanup loop.
                                            // occupied, set just before, makes the partner hold
                                            // when it reaches its own entry point. The loop goes
                                            // on, so more than one conflict can be claimed in one
                                            // reply.
                                            ac.routesTaken.Add(conflict);
                                            if (Definitions.logCollisions) {
                                                profile.logIt(ac.callsign + " takes the route from " +
                                                              partner.callsign);
                                            }
                                        }
                                    }
                                }

                                // cleanup conflicts
                                foreach (TaxiRouteConflict conflict in ac.routesTaken) {
                                    // Cleanup measures against the exit point, the opposite end of
                                    // the one used above: secondPoint for the creating aircraft,
                                    // firstPoint for the other. The stretch is released once that
                                    // point is more than 300 ft away and more than 120° off the
                                    // nose, which means it lies behind. Example: 400 ft at 150° →
                                    // released. 400 ft at 20° → still ahead, kept.
                                    GeoLocation testPoint = conflict.secondPoint;
                                    if (conflict.secondObjectId == ac.objectId) {
                                        testPoint = conflict.firstPoint;
                                    }

                                    double distFt = GeoCalc.distanceFeet(ac.currentLoc, testPoint);
                                    double degToConflict = GeoCalc.degreeBearing(ac.currentLoc, testPoint);
                                    double deviationDeg = Math.Abs(GeoCalc.GetAngleBetween(ac.currentLoc.Heading,
                                        degToConflict));
                                    if (distFt > 300 && deviationDeg > 120) {
                                        conflict.occupied = false;
                                        // Only one stretch is released per reply. The break
                                        // follows the change to routesTaken, so the list is not
                                        // enumerated any further after it changes.
                                        ac.routesTaken.Remove(conflict);

                                        if (Definitions.logCollisions) {
                                            profile.logIt(ac.callsign + " leaves the route");
                                        }

                                        break;
                                    }
                                }

                                // look for aircrafts in front
                                foreach (AiAircraft ac2 in aiHandler.liveAI) {
                                    // In-front check: the aircraft stops behind another AI
                                    // aircraft in its path. The aircraft itself is skipped.
                                    if (ac2.objectId == ac.objectId) {
                                        continue;
                                    }

                                    // Only TAXI_IN aircraft, and HOLD_FOR_AI aircraft that are not
                                    // waiting for this one, count as blockers. An aircraft that is
                                    // already holding for this one is ignored, so the two cannot
                                    // end up waiting for each other.
                                    if (ac2.trafficState != TRAFFICSTATE.TAXI_IN &&
                                        (ac2.trafficState != TRAFFICSTATE.HOLD_FOR_AI ||
                                         ac2.holdForPartnerId == ac.objectId)) {
                                        continue;
                                    }

                                    // A blocker must be closer than 300 ft and less than 30° off
                                    // the nose, which means ahead in the direction of travel.
                                    if (GeoCalc.distanceFeet(ac.currentLoc, ac2.currentLoc) >= 300) {
                                        continue;
                                    }

                                    double degToPartner = GeoCalc.degreeBearing(ac.currentLoc, ac2.currentLoc);
                                    if (Math.Abs(GeoCalc.GetAngleBetween(ac.currentLoc.Heading, degToPartner)) >=
                                        30) {
                                        continue;
                                    }

                                    // The blocker's id is stored so the HOLD_FOR_AI release above
                                    // can measure the gap. The return keeps anything else from
                                    // acting on this aircraft in the same reply, and only the
                                    // first blocker found is used.
                                    HoldShortAi(ac, TRAFFICSTATE.HOLD_FOR_AI);
                                    ac.holdForPartnerId = ac2.objectId;

                                    if (Definitions.logCollisions) {
                                        profile.logIt(ac.callsign + " hold short for " + ac2.callsign);
                                    }

                                    return;
                                }

                                // check end of taxi
                                double distToEnd = GeoCalc.distanceFeet(ac.currentLoc,
                                    ac.currentRoute[ac.currentRoute.Count - 1]);
                                // distToEnd is measured to the last route point, which is the
                                // parking point put there when the taxi-in route was built. Within
                                // 600 ft, one static aircraft standing at the arrival gate is
                                // removed per reply to clear the stand. Within 100 ft and at a
                                // standstill, the engines stop and the aircraft becomes a parked
                                // static object.
                                if (distToEnd < 600) {
                                    foreach (AiAircraft ac2 in aiHandler.staticAircraft) {
                                        // A static aircraft is chosen when its startLoc lies
                                        // within 100 ft of the arrival gate's point.
                                        if (GeoCalc.distanceFeet(ac2.startLoc, ac.arrivalGate.Point) < 100) {
                                            simconnect.AIRemoveObject(ac2.objectId, DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
                                            aiHandler.staticAircraft.Remove(ac2);
                                            break;
                                        }
                                    }

                                    // aips.speed must be exactly 0, so an aircraft still creeping
                                    // onto the stand keeps taxiing until it has stopped.
                                    if (distToEnd < 100 && aips.speed == 0) {
                                        simconnect.TransmitClientEvent(ac.objectId,
                                            EVENTS.ENGINE_STOP,
                                            1,
                                            NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                            SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                                        // The aircraft is parked in the same way as at a SIMAI
                                        // "sleep": PARKED state, timestamp, made static and
                                        // removed from the grid. From the next reply on, the
                                        // parked check at the top handles it.
                                        ac.trafficState = TRAFFICSTATE.PARKED;
                                        ac.parkTimestamp = DateTime.Now;
                                        aiHandler.MakeAiStatic(ac);
                                        ac.removeFromView(dataGridView1);
                                    }
                                }
                            }

                            // Two aircraft in TOUCHDOWN_SET within 3000 ft of each other: this one
                            // is refreshed through RefreshAircraft and the reply ends. The first
                            // such pair found triggers it.
                            if (ac.trafficState == TRAFFICSTATE.TOUCHDOWN_SET) {
                                // look for leading LHA
                                foreach (AiAircraft ac2 in aiHandler.liveAI) {
                                    if (ac2.objectId == ac.objectId || ac2.trafficState != TRAFFICSTATE.TOUCHDOWN_SET) {
                                        continue;
                                    }

                                    if (GeoCalc.distanceFeet(ac.currentLoc, ac2.currentLoc) < 3000) {
                                        // Only the aircraft that receives this reply is refreshed.
                                        // The other aircraft goes through the same test on its own
                                        // replies.
                                        RefreshAircraft(ac.objectId);
                                        return;
                                    }
                                }
                            }

                            // Go-around test: the aircraft is below 500 ft AGL while its next
                            // waypoint is still more than 500 ft above it. The waypoint was set no
                            // more than MainRefreshClock seconds ago and lies less than 90° off
                            // the nose. The aircraft goes back to TAKEOFF, and the TAKEOFF block
                            // below handles the climb-out to 400 ft AGL.
                            if (ac.trafficState == TRAFFICSTATE.TOUCHDOWN_SET &&
                                aips.altAGL < 500 &&
                                ac.nextWaypoint.Altitude > (aips.altitude + 500)) {
                                DateTime tdStart = DateTime.Now;
                                TimeSpan tdSpan = new TimeSpan(tdStart.Ticks - ac.nextWaypointSet.Ticks);
                                if (tdSpan.TotalSeconds <= profile.MainRefreshClock &&
                                    Math.Abs(GeoCalc.GetAngleBetween(ac.currentLoc.Heading,
                                        GeoCalc.degreeBearing(ac.currentLoc, ac.NextWaypoint))) < 90) {
                                    // newData is cleared because the waypoints are sent right
                                    // here. Otherwise the newData dispatch at the end of this
                                    // block would send them a second time.
                                    ac.trafficState = TRAFFICSTATE.TAKEOFF;
                                    ac.newData = false;
                                    aiHandler.SendWaypointsToPlane(ac);

                                    if (Definitions.logCollisions) {
                                        profile.logIt(ac.callsign + " going around");
                                    }
                                }
                            }

                            // Touchdown counts as complete once speed falls below 15, or below 80
                            // with LiveTaxiIn, so that taxi-in routing starts while the aircraft
                            // is still rolling out. The two flags exclude each other, so only one
                            // threshold applies at a time.
                            if (ac.trafficState == TRAFFICSTATE.TOUCHDOWN_SET &&
                                (!profile.LiveTaxiIn && aips.speed < 15 ||
                                 profile.LiveTaxiIn && aips.speed < 80)) {
                                // parking
                                if (!profile.LiveTaxiIn) {
                                    // Without LiveTaxiIn the aircraft is removed and, when
                                    // ShowAiTraffic is off, handed to parkAircraft.
                                    RemoveAiAircraft(objectId, true);
                                    if (!profile.ShowAiTraffic) {
                                        parkAircraft(ac);
                                    }

                                    return;
                                }

                                // live taxi in
                                if (distance < 20 * Definitions.NmInFeet) {
                                    // Live taxi-in only runs within 20 NM of the user. Aircraft
                                    // farther away, and aircraft without a map, gate or route,
                                    // fall through to the removal after this block. The map is
                                    // Reset before this search marks nodes as Visited.
                                    Database.Map map = GetAirportMap(ac.landOnIcao);
                                    if (map != null) {
                                        map.Reset();

                                        // A taxiing aircraft goes back to one update per second:
                                        // the request is stopped with PERIOD.NEVER and registered
                                        // again at SECOND. highFrequency is cleared. TAXI_IN is
                                        // excluded from the high-frequency rule below, so the rate
                                        // stays low.
                                        if (ac.highFrequency) {
                                            ac.highFrequency = false;
                                            simconnect.RequestDataOnSimObject(ac.boundDataRequest(),
                                                DEFINITIONS.AI_DATASTRUCT,
                                                ac.objectId,
                                                SIMCONNECT_PERIOD.NEVER,
                                                0, 0, 0, 0);
                                            simconnect.RequestDataOnSimObject(ac.boundDataRequest(),
                                                DEFINITIONS.AI_DATASTRUCT,
                                                ac.objectId,
                                                SIMCONNECT_PERIOD.SECOND,
                                                0, 0, 0, 0);
                                        }

                                        // get runway endpoint
                                        double offset = 100;
                                        Database.Node startNode = null;
                                        Database.Node endNode = null;
                                        List<Database.Node> endPoints = new List<Database.Node>();

                                        // The search walks from runwayPoint.MyLocation along the
                                        // runway heading while the distance to the aircraft keeps
                                        // shrinking. Each step moves lastPoint further, and the
                                        // step grows by 100, so the points lie 100, 300, 600, 1000
                                        // ft … out. The walk stops at the first point farther away
                                        // than the one before, or once offset reaches 4000,
                                        // leaving lastPoint just past the aircraft.
                                        GeoLocation lastPoint = ac.runwayPoint.MyLocation;
                                        double lastDist = GeoCalc.distanceFeet(lastPoint, ac.currentLoc);
                                        bool found = false;
                                        // found is not set inside the loop, so only the break or
                                        // the offset limit ends it.
                                        while (!found && offset < 4000) {
                                            lastPoint = GeoCalc.FindPointAtDistanceFrom(lastPoint, ac.runwayPoint.heading, offset / Definitions.NmInFeet);
                                            double dist = GeoCalc.distanceFeet(lastPoint, ac.currentLoc);
                                            if (dist > lastDist) {
                                                break;
                                            }

                                            lastDist = dist;
                                            offset += 100;
                                        }

                                        // collect nodes beyond the runway end
                                        offset = 750;
                                        // The search continues from 750 ft to 5975 ft beyond
                                        // lastPoint along the runway heading, in 25 ft steps.
                                        // Every node GetClosestNode returns for radius 30 is
                                        // marked Visited and collected as a candidate runway exit.
                                        while (offset < 6000) {
                                            GeoLocation runwayEndPoint =
                                                GeoCalc.FindPointAtDistanceFrom(lastPoint,
                                                    ac.runwayPoint.heading,
                                                    offset / Definitions.NmInFeet);
                                            Database.Node node = map.GetClosestNode(runwayEndPoint, 30);
                                            if (node != null) {
                                                node.Visited = true;
                                                endPoints.Add(node);
                                            }

                                            offset += 25;
                                        }

                                        // If nothing was found beyond the runway, the search looks
                                        // behind the aircraft along the reversed runway heading.
                                        // It probes every 50 ft from 50 to 950 ft with radius 100.
                                        // startNode is not assigned inside this loop, so the loop
                                        // always covers the full range.
                                        if (endPoints.Count == 0) {
                                            // backup: determine closest node around runway and look for closest gate
                                            offset = 50;
                                            // The reversed heading is folded back when it exceeds
                                            // 360. Example: runway heading 270 → 450 → 90.
                                            double headingToRunwayEnd = ac.runwayPoint.heading + 180;
                                            if (headingToRunwayEnd > 360) {
                                                headingToRunwayEnd -= 360;
                                            }

                                            while (startNode == null && offset < 1000) {
                                                GeoLocation runwayEndPoint =
                                                    GeoCalc.FindPointAtDistanceFrom(ac.currentLoc,
                                                        headingToRunwayEnd,
                                                        offset / Definitions.NmInFeet);
                                                Database.Node node = map.GetClosestNode(runwayEndPoint, 100);
                                                if (node != null) {
                                                    node.Visited = true;
                                                    endPoints.Add(node);
                                                }

                                                offset += 50;
                                            }
                                        }

                                        // The gate is chosen near a point 40% of the way down the
                                        // runway (length / 2.5 from runwayPoint.MyLocation).
                                        // GetClosestGate also gets the user position, the wingspan
                                        // converted to feet, the airline ICAO in upper case or
                                        // "Unknown", and the cargo flag. Example: a 10000 ft
                                        // runway gives a point 4000 ft from
                                        // runwayPoint.MyLocation.
                                        if (endPoints.Count > 0) {
                                            string icao = "Unknown";
                                            if (ac.airline != null && ac.airline.ICAO != null) {
                                                icao = ac.airline.ICAO.ToUpper();
                                            }

                                            // length is divided by NmInFeet because
                                            // FindPointAtDistanceFrom takes its distance in
                                            // nautical miles, as it does everywhere in this
                                            // method.
                                            GeoLocation p = GeoCalc.FindPointAtDistanceFrom(ac.runwayPoint.MyLocation, ac.runwayPoint.heading, ac.runwayPoint.length / 2.5 / Definitions.NmInFeet);
                                            endNode = map.GetClosestGate(p,
                                                userPosition,
                                                aips.wingSpan * Definitions.FeetInMeters,
                                                icao,
                                                true,
                                                true,
                                                ac.isCargoPlane);

                                            if (endNode != null) {
                                                // The sign of the angle from the runway heading to
                                                // the bearing of the gate tells on which side of the
                                                // runway the gate lies. needGateLeftSide holds the
                                                // negative case.
                                                double degRunwayToGate = GeoCalc.degreeBearing(ac.runwayPoint.MyLocation, endNode.Point);
                                                double deviationGate = GeoCalc.GetAngleBetween(ac.runwayPoint.heading, degRunwayToGate);

                                                bool needGateLeftSide = deviationGate < 0;
                                                double minDif = -1;
                                                // startNode: determine closest runway endpoint shorter than 25% distance
                                                for (int i = 0; i < endPoints.Count; i++) {
                                                    // For each candidate, LowestDeviation gives its edge
                                                    // closest to the runway heading. A candidate
                                                    // qualifies when that edge turns to the same side as
                                                    // the gate. Among qualifying candidates the smallest
                                                    // difference wins. minDif starts at -1, which means
                                                    // none has been found yet.
                                                    Database.EdgeDeviation minDev = endPoints[i].LowestDeviation(ac.runwayPoint.heading, false);
                                                    if (minDev != null) {
                                                        degRunwayToGate = GeoCalc.degreeBearing(endPoints[i].Point, endNode.Point);
                                                        deviationGate = GeoCalc.GetAngleBetween(ac.runwayPoint.heading, minDev.direction);
                                                        if (needGateLeftSide && deviationGate < 0 ||
                                                            !needGateLeftSide && deviationGate > 0) {
                                                            if (minDif < 0 || minDev.difference < minDif) {
                                                                startNode = endPoints[i];
                                                                minDif = minDev.difference;
                                                            }

                                                            // The search stops at the first candidate with a
                                                            // difference under 100, so a later, straighter exit
                                                            // is not considered.
                                                            if (minDif < 100) {
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }

                                                // If no candidate turns to the gate's side, the
                                                // first collected node is used.
                                                if (startNode == null) {
                                                    startNode = endPoints[0];
                                                }
                                            }
                                        }

                                        // With both ends known, the gate is reserved for this
                                        // aircraft and its Static mark is cleared.
                                        if (startNode != null && endNode != null) {
                                            endNode.Occupied = true;
                                            endNode.OccupiedById = ac.objectId;
                                            endNode.Static = false;

                                            // first waypoint:
                                            // startNode is runway endpoint or nearest node to user aircraft
                                            ac.taxiRoute.Add(startNode.Point.clone());

                                            // determine bearing to taxiway
                                            double bearingTwy = GeoCalc.degreeBearing(startNode.Point,
                                                startNode.lowestEdg.ConnectedNode.Point);
                                            // degreesToTwyNode is the turn from the runway heading
                                            // onto the exit taxiway. It is sent with the waypoints
                                            // and is updated while the exit curve is followed
                                            // below.
                                            double degreesToTwyNode =
                                                Math.Abs(GeoCalc.GetAngleBetween(ac.runwayPoint.heading, bearingTwy));

                                            // route, second waypoint
                                            startNode.Visited = true;
                                            // The exit taxiway is followed while it keeps turning.
                                            // Each step moves to the node at the far end of
                                            // lowestEdg and continues while LowestDeviation
                                            // against the current bearing stays below 45.
                                            // lastLocation is not moved, so the walk stops once it
                                            // gets more than 2000 ft from the first exit node.
                                            // lastTaxiwayNode ends on the last node accepted and
                                            // becomes the start of the path search.
                                            Database.Node lastTaxiwayNode = startNode;
                                            GeoLocation lastLocation = startNode.Point.clone();

                                            startNode = startNode.lowestEdg.ConnectedNode;
                                            startNode.Visited = true;

                                            // remember lowest deviation
                                            Database.EdgeDeviation lowestTwyDeviation = startNode.LowestDeviation(bearingTwy, true);

                                            // increasing waypoints if taxiway continues to turn (90°-curve etc.)
                                            while (lowestTwyDeviation.difference < 45) {
                                                if (GeoCalc.distanceFeet(lastLocation, startNode.Point) > 2000) {
                                                    // do not double way in one flight
                                                    break;
                                                }

                                                // Each node that is reached is added as a waypoint
                                                // before its deviation is checked. When the check
                                                // fails, that node is the last one added, and it is
                                                // removed again after the loop.
                                                ac.taxiRoute.Add(startNode.Point.clone());

                                                lowestTwyDeviation = startNode.LowestDeviation(bearingTwy, true);
                                                // calc new bearing
                                                bearingTwy = GeoCalc.degreeBearing(startNode.Point,
                                                    startNode.lowestEdg.ConnectedNode.Point);
                                                // Only a turn below 45 advances the walk. Otherwise
                                                // the loop condition, which re-reads
                                                // lowestTwyDeviation, ends it.
                                                if (lowestTwyDeviation.difference < 45) {
                                                    // remember last point
                                                    degreesToTwyNode =
                                                        Math.Abs(GeoCalc.GetAngleBetween(ac.runwayPoint.heading,
                                                            bearingTwy)); // new deviation if updated
                                                    startNode.Visited = true;
                                                    lastTaxiwayNode = startNode;
                                                    startNode = startNode.lowestEdg.ConnectedNode;
                                                }
                                            }

                                            // remove last waypoint (will lead to transfer conflicts with foreign lines...)
                                            // Afterwards we have left the taxiway again
                                            ac.taxiRoute.RemoveAt(ac.taxiRoute.Count - 1);

                                            // The shortest path runs from the last exit-taxiway
                                            // node to the gate.
                                            map.StartNode = lastTaxiwayNode;
                                            map.EndNode = endNode; // no startNode because we need it for angle determination
                                            List<GeoLocation> routePart = taxiRouteSearcher.GetShortestPathMelbetra(map);
                                            // A result with fewer than two points counts as no
                                            // route. The map is Reset and the same search is tried
                                            // once more before the aircraft is given up.
                                            if (routePart.Count < 2) {
                                                map.Reset();
                                                map.StartNode = lastTaxiwayNode;
                                                map.EndNode = endNode;
                                                routePart = taxiRouteSearcher.GetShortestPathMelbetra(map);
                                            }

                                            if (routePart.Count > 1) {
                                                /////////////////////////
                                                // detect conflicts
                                                // syntax: firstObjectId => runway starter, secondObjectId => wait for it
                                                /////////////////////////
                                                ac.taxiRoute.AddRange(routePart);

                                                // Route conflicts with other taxiing or holding
                                                // aircraft are found by comparing the two taxiRoute
                                                // lists point by point. newPoint is the first shared
                                                // point in this aircraft's order and existPoint the
                                                // last one, and each gets its index in the other
                                                // aircraft's route. A conflict exists when those
                                                // indexes are reversed, meaning the two cross the
                                                // shared stretch in opposite directions. Example:
                                                // this route A,B,C,D, other X,D,C,B → B at 3, D at
                                                // 1, 3 > 1 → conflict. Other route X,B,C,D → 1 < 3 →
                                                // none.
                                                foreach (AiAircraft trafficAc in aiHandler.liveAI) {
                                                    if (trafficAc.objectId == ac.objectId) {
                                                        continue;
                                                    }

                                                    if (trafficAc.trafficState != TRAFFICSTATE.TAXI_IN &&
                                                        trafficAc.trafficState != TRAFFICSTATE.HOLD_FOR_AI &&
                                                        trafficAc.trafficState != TRAFFICSTATE.HOLD_FOR_USER) {
                                                        continue;
                                                    }

                                                    // null and -1 mean that no match has been found yet.
                                                    GeoLocation newPoint = null;
                                                    int newConfIndex = -1;

                                                    GeoLocation existPoint = null;
                                                    int existConfIndex = -1;

                                                    // Each point of this route stops at its first match
                                                    // (inner break). Every later match overwrites
                                                    // existPoint, so existPoint ends as the last shared
                                                    // point. With only one shared point existPoint stays
                                                    // null and no conflict is created.
                                                    foreach (GeoLocation conflictPoint in ac.taxiRoute) {
                                                        foreach (GeoLocation conflictPoint2 in trafficAc
                                                            .taxiRoute) {
                                                            // Latitude and longitude must be exactly equal, so
                                                            // only points with identical coordinates count as
                                                            // shared.
                                                            if (conflictPoint.Latitude == conflictPoint2.Latitude &&
                                                                conflictPoint.Longitude == conflictPoint2.Longitude
                                                            ) {
                                                                if (newPoint == null) {
                                                                    // first conflict => new aircraft
                                                                    newPoint = conflictPoint.clone();
                                                                    newConfIndex =
                                                                        trafficAc.taxiRoute.IndexOf(conflictPoint2);
                                                                    break;
                                                                }
                                                                else {
                                                                    // second conflict => all resolved
                                                                    existPoint = conflictPoint.clone();
                                                                    existConfIndex =
                                                                        trafficAc.taxiRoute.IndexOf(
                                                                            conflictPoint2);
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }

                                                    if (newPoint != null && existPoint != null &&
                                                        newConfIndex > existConfIndex) {
                                                        // firstObjectId is this newly routed aircraft,
                                                        // entering at firstPoint. secondObjectId is the
                                                        // other aircraft, entering at secondPoint. Both
                                                        // aircraft hold the same object, so occupied set by
                                                        // one is seen by the other.
                                                        TaxiRouteConflict conflict = new TaxiRouteConflict();
                                                        conflict.firstObjectId = ac.objectId;
                                                        conflict.secondObjectId = trafficAc.objectId;
                                                        conflict.occupied = false;
                                                        conflict.firstPoint = newPoint.clone();
                                                        conflict.secondPoint = existPoint.clone();
                                                        trafficAc.conflicts.Add(conflict);
                                                        ac.conflicts.Add(conflict);
                                                    }
                                                }


                                                //////////////////
                                                // create route
                                                //////////////////
                                                ac.currentRoute.Clear();

                                                // Route smoothing: the first two points are kept.
                                                // For each later point, the point before it is
                                                // dropped when the new leg bends less than 2° from
                                                // the previous one. lastPointRemoved prevents a
                                                // second drop until a bend resets it. Example:
                                                // t0..t3 collinear → after t2 the list is t0,t2, and
                                                // after t3 it is t0,t2,t3.
                                                GeoLocation geoLocation = ac.taxiRoute[0];

                                                GeoLocation nextPoint = ac.taxiRoute[1];

                                                double routeBearing = GeoCalc.degreeBearing(geoLocation, nextPoint);

                                                geoLocation = ac.taxiRoute[1];

                                                ac.currentRoute.Add(ac.taxiRoute[0]);
                                                ac.currentRoute.Add(ac.taxiRoute[1]);

                                                // routeBearing is always the bearing of the last raw
                                                // leg, even when the point before it was dropped.
                                                bool lastPointRemoved = false;

                                                // 2nd and upcoming points
                                                for (int i = 2; i < ac.taxiRoute.Count; i++) {
                                                    nextPoint = ac.taxiRoute[i];
                                                    double newBearing =
                                                        GeoCalc.degreeBearing(geoLocation, nextPoint);

                                                    double bearingDiff =
                                                        Math.Abs(GeoCalc.GetAngleBetween(routeBearing, newBearing));

                                                    if (bearingDiff < 2.0) {
                                                        // remove last point (virtually)
                                                        if (!lastPointRemoved) {
                                                            ac.currentRoute.RemoveAt(ac.currentRoute.Count - 1);
                                                            lastPointRemoved = true;
                                                        }
                                                    }
                                                    else {
                                                        lastPointRemoved = false;
                                                        if (bearingDiff > 90.0) {
                                                            bearingDiff = 90.0; // must be decreased (possible overshot!)
                                                        }
                                                    }

                                                    // Every raw point is added, whether or not the point
                                                    // before it was dropped.
                                                    ac.currentRoute.Add(nextPoint);

                                                    routeBearing = newBearing;

                                                    geoLocation = nextPoint;
                                                }

                                                // replace last point
                                                geoLocation = GetParkingPoint(endNode,
                                                    aips.wingSpan * Definitions.FeetInMeters,
                                                    aips.pushbackOffsetZ);

                                                // The last route point is replaced by the parking
                                                // point computed for this wingspan and pushback
                                                // offset, and it takes the gate's heading, so the
                                                // aircraft ends up aligned on the stand.
                                                geoLocation.Heading = endNode.Point.Heading;

                                                ac.currentRoute.RemoveAt(ac.currentRoute.Count - 1);
                                                ac.currentRoute.Add(geoLocation);

                                                // set taxiway altitude
                                                foreach (var wp in ac.currentRoute) {
                                                    // Every waypoint gets the altitude the aircraft has
                                                    // now, so the whole taxi route is at the height of
                                                    // the rollout.
                                                    wp.Altitude = aips.altitude;
                                                }

                                                //////////////////
                                                // dispatch route
                                                //////////////////

                                                double distanceToFirstWp =
                                                    GeoCalc.distanceFeet(ac.currentLoc, ac.currentRoute[0]);
                                                // The waypoints are sent with the distance to the
                                                // first one and the exit turn angle. The state
                                                // becomes TAXI_IN, so the taxi checks above run from
                                                // the next reply, and arrivalGate is what the
                                                // end-of-taxi test uses.
                                                aiHandler.SendTaxiInWaypointsToPlane(ac.objectId,
                                                    ac.currentRoute,
                                                    distanceToFirstWp,
                                                    degreesToTwyNode);
                                                // The reply returns right after the events below, so
                                                // the removal fallback after this block is not
                                                // reached.
                                                ac.trafficState = TRAFFICSTATE.TAXI_IN;
                                                ac.arrivalGate = endNode;

                                                // taxi lights on, spoilers retracted
                                                simconnect.TransmitClientEvent(ac.objectId,
                                                    EVENTS.TAXI_TOGGLE,
                                                    1,
                                                    NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                                    SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                                                // SPOILERS_SET is sent with 0 to retract them.
                                                // TAXI_TOGGLE is sent with 1 just before it.
                                                simconnect.TransmitClientEvent(ac.objectId,
                                                    EVENTS.SPOILERS_SET,
                                                    0,
                                                    NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                                    SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                                                // Taxiing aircraft leave the grid, which only lists
                                                // the states that the grid update further down
                                                // admits.
                                                ac.removeFromView(dataGridView1);

                                                return;
                                            }
                                        }
                                    }
                                }

                                // no gates found? remove!
                                RemoveAiAircraft(objectId, true);

                                // The removal and parking here run when the aircraft is too far
                                // away for live taxi-in, or when no map, start node, gate or route
                                // was found. The effect is the same as without LiveTaxiIn.
                                if (!profile.ShowAiTraffic) {
                                    parkAircraft(ac);
                                }

                                return;
                            }

                            // Staleness: an aircraft that is not parked and whose lastUpdate is
                            // more than five minutes old is removed. Within TRY handling, the
                            // taxi-in block and the 35-second LANDING check refresh it.
                            if (ac.trafficState != TRAFFICSTATE.PARKED) {
                                DateTime tdStart = DateTime.Now;
                                TimeSpan tdSpan = new TimeSpan(tdStart.Ticks - ac.lastUpdate.Ticks);
                                if (tdSpan.TotalMinutes > 5) {
                                    RemoveAiAircraft(objectId, false);
                                    return;
                                }
                            }

                            // landing <200 ft AGL: add to static
                            if ((ac.trafficState == TRAFFICSTATE.LANDING || ac.trafficState == TRAFFICSTATE.ENROUTE) &&
                                (aips.altAGL < 200 || aips.speed < 15)) {
                                // Landing or cruising traffic that drops below 200 ft AGL or below
                                // speed 15 is taken off. With ShowAiTraffic off it is handed to
                                // parkAircraft.
                                RemoveAiAircraft(objectId, true);
                                if (!profile.ShowAiTraffic) {
                                    parkAircraft(ac);
                                }

                                return;
                            }

                            // AGL under limit: remove
                            if (aips.altAGL <= profile.AglLimit) {
                                // AglLimit is a hard floor for everything that reaches this point:
                                // at or below it the aircraft is removed.
                                RemoveAiAircraft(objectId, true);
                                return;
                            }

                            // gear down below 2000 ft AGL
                            if (aips.isGearRetractable > 0 && aips.altAGL < 2000) {
                                // Only aircraft with retractable gear in a landing state below
                                // 2000 ft AGL get GEAR_DOWN. It is sent again on every reply while
                                // in that band.
                                if (ac.trafficState == TRAFFICSTATE.LANDING ||
                                    ac.trafficState == TRAFFICSTATE.TOUCHDOWN_PREPARED ||
                                    ac.trafficState == TRAFFICSTATE.TOUCHDOWN_SET) {

                                    simconnect.TransmitClientEvent(objectId,
                                        EVENTS.GEAR_DOWN,
                                        1,
                                        NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                        SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                                }
                            }

                            // On takeoff the three light toggles are sent once (lightsOn guards
                            // them). Gear goes up and the state changes to ENROUTE at 400 ft AGL.
                            if (ac.trafficState == TRAFFICSTATE.TAKEOFF) {
                                // Each toggle inverts the current state, so the three lights must
                                // be sent together and only once, which the lightsOn flag ensures.
                                if (ac.lightsOn) {
                                    ac.lightsOn = false;
                                    simconnect.TransmitClientEvent(ac.objectId,
                                        EVENTS.BEACON_TOGGLE,
                                        1,
                                        NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                        SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                                    simconnect.TransmitClientEvent(ac.objectId,
                                        EVENTS.STROBE_TOGGLE,
                                        1,
                                        NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                        SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                                    simconnect.TransmitClientEvent(ac.objectId,
                                        EVENTS.LANDING_TOGGLE,
                                        1,
                                        NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                        SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                                }

                                // At 400 ft AGL the climb-out ends: the state becomes ENROUTE and
                                // the gear goes up. The gear-up is sent once, because the state
                                // change ends this block.
                                if (aips.altAGL >= 400) {
                                    ac.trafficState = TRAFFICSTATE.ENROUTE;
                                    simconnect.TransmitClientEvent(objectId,
                                        EVENTS.GEAR_UP,
                                        1,
                                        NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                        SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                                }
                            }

                            // slow request above 2000 ft
                            if (aips.altAGL >= 2000 && ac.highFrequency) {
                                // Above 2000 ft AGL the data rate drops to once per second. At
                                // exactly 2000 ft this block and the next one both run, and the
                                // next one leaves the aircraft on VISUAL_FRAME.
                                ac.highFrequency = false;
                                simconnect.RequestDataOnSimObject(ac.boundDataRequest(),
                                    DEFINITIONS.AI_DATASTRUCT,
                                    ac.objectId,
                                    SIMCONNECT_PERIOD.NEVER,
                                    0, 0, 0, 0);
                                simconnect.RequestDataOnSimObject(ac.boundDataRequest(),
                                    DEFINITIONS.AI_DATASTRUCT,
                                    ac.objectId,
                                    SIMCONNECT_PERIOD.SECOND,
                                    0, 0, 0, 0);
                            }

                            // high-frequency request below 2000 ft (good visible descent in map view when slew mode is active)
                            if (aips.altAGL <= 2000 && ac.trafficState != TRAFFICSTATE.TAXI_IN &&
                                ac.trafficState != TRAFFICSTATE.PARKED && !ac.highFrequency) {
                                // Below 2000 ft AGL, unless taxiing or parked, the request is
                                // stopped and registered again at VISUAL_FRAME. highFrequency
                                // keeps this from happening again on every reply.
                                ac.highFrequency = true;
                                simconnect.RequestDataOnSimObject(ac.boundDataRequest(),
                                    DEFINITIONS.AI_DATASTRUCT,
                                    ac.objectId,
                                    SIMCONNECT_PERIOD.NEVER,
                                    0, 0, 0, 0);
                                simconnect.RequestDataOnSimObject(ac.boundDataRequest(),
                                    DEFINITIONS.AI_DATASTRUCT,
                                    ac.objectId,
                                    SIMCONNECT_PERIOD.VISUAL_FRAME,
                                    0, 0, 0, 0);
                            }

                            // Debug trace of heading and airspeed, then distance in feet and
                            // bearing to the last and to the next waypoint. distance is reused
                            // here, so after this block it no longer holds the distance to the
                            // user.
                            if (Definitions.logDataStream) {
                                distance = GeoCalc.distanceFeet(ac.currentLoc, ac.LastWaypoint);
                                double brng = GeoCalc.degreeBearing(ac.currentLoc, ac.LastWaypoint);
                                profile.logIt(ac.callsign + ";HDG;" + ac.currentLoc.Heading + ";SPD;" +
                                              ac.currentLoc.AirSpeed);
                                profile.logIt(ac.callsign + ";LP;" + distance + ";" + brng);

                                distance = GeoCalc.distanceFeet(ac.currentLoc, ac.NextWaypoint);
                                brng = GeoCalc.degreeBearing(ac.currentLoc, ac.NextWaypoint);
                                profile.logIt(ac.callsign + ";NP;" + distance + ";" + brng);
                            }

                            // Ground and holding states stay out of the grid. They were removed
                            // from it when they entered those states.
                            if (ac.trafficState != TRAFFICSTATE.PARKED &&
                                ac.trafficState != TRAFFICSTATE.TAXI_IN &&
                                ac.trafficState != TRAFFICSTATE.HOLD_FOR_AI &&
                                ac.trafficState != TRAFFICSTATE.HOLD_FOR_USER) {
                                ac.addToView(dataGridView1, userPosition, ac.currentLoc);
                            }

                            // Approach capture: within 5 NM of the known runway point and below
                            // 2500 ft AGL, a touchdown is added and the waypoints are sent again.
                            // AddTouchDown gets a random value from 0.05 to 0.17, because
                            // rnd.Next(5, 18) never returns 18.
                            if (ac.trafficState == TRAFFICSTATE.LANDING) {
                                // Without a runway point, distanceFromLanding stays 10. That fails
                                // the 5 NM test and sends the aircraft to the lookup branch below.
                                double distanceFromLanding = 10;
                                if (ac.runwayPoint != null) {
                                    distanceFromLanding = GeoCalc.distanceFeet(ac.currentLoc,
                                                              ac.runwayPoint.MyLocation) / Definitions.NmInFeet;
                                }

                                if (distanceFromLanding <= 5 &&
                                    aips.altAGL < 2500) {
                                    ac.AddTouchDown(ac.runwayPoint,
                                        (double)rnd.Next(5, 18) / 100);
                                    aiHandler.SendWaypointsToPlane(ac);
                                }
                                else {
                                    // Every 35 seconds a runway endpoint is looked up if none is
                                    // known yet, and a touchdown is added within 10 NM and below
                                    // 5000 ft AGL. The timer uses lastUpdate, so this branch also
                                    // keeps a landing aircraft clear of the five-minute removal.
                                    DateTime tdStart = DateTime.Now;
                                    TimeSpan tdSpan = new TimeSpan(tdStart.Ticks - ac.lastUpdate.Ticks);
                                    if (tdSpan.TotalSeconds > 35) {
                                        ac.lastUpdate = DateTime.Now;
                                        if (ac.runwayPoint == null) {
                                            if (Definitions.logDataStream) {
                                                Console.WriteLine(ac.callsign + ": ");
                                            }

                                            // The runway is searched once. After a runway point
                                            // has been found, later passes only repeat the
                                            // distance and height test.
                                            ac.runwayPoint =
                                                profile.rwDB.GetClosestRunwayEndpointDirectional(
                                                    ac.currentLoc, 10); // start with 10 NM search radius
                                        }

                                        if (ac.runwayPoint != null) {
                                            distanceFromLanding = GeoCalc.distanceFeet(ac.currentLoc,
                                                                      ac.runwayPoint.MyLocation) / Definitions.NmInFeet;

                                            // This wider 10 NM / 5000 ft test only runs every 35
                                            // seconds. The 5 NM / 2500 ft test above runs on every
                                            // reply.
                                            if (distanceFromLanding <= 10 &&
                                                aips.altAGL < 5000) {
                                                ac.AddTouchDown(ac.runwayPoint,
                                                    (double)rnd.Next(5, 18) / 100);
                                                aiHandler.SendWaypointsToPlane(ac);
                                            }
                                        }
                                    }
                                }
                            }


                            // newData triggers one resend of the waypoints in an airborne state,
                            // and the flag is cleared so each batch is sent only once. In other
                            // states the flag stays set until the aircraft is airborne.
                            if (ac.newData) {
                                switch (ac.trafficState) {
                                    case TRAFFICSTATE.TAKEOFF:
                                    case TRAFFICSTATE.ENROUTE:
                                    case TRAFFICSTATE.LANDING:
                                        ac.newData = false;
                                        aiHandler.SendWaypointsToPlane(ac);
                                        break;
                                }
                            }
                        }
                    }

                    // Every NATIVE_AI_DATA reply ends here, including replies for aircraft that
                    // aiHandler does not know.
                    return;
                }
                #endregion
                #region OFFLINE_AI_DATA
                // IDs 3000–5999: offline traffic. The aircraft's location is refreshed as in the
                // native region. Helicopters are then guided through LANDING, HOVER_TO_LAND and
                // PARKED, or through HOVER_TO_DEPART and SLIDE_TO_DEPART, partly by writing their
                // position directly.
                if (data.dwRequestID >= 3000 && data.dwRequestID <= 5999) {
                    currentLocation = "OFFLINE_AI_DATA";

                    aips = (aiDataStruct)data.dwData[0];
                    uint objectId = data.dwObjectID;

                    AiAircraft ac = aiHandler.getAiAircraft(objectId);
                    if (ac != null) {
                        if (ac.currentLoc == null) {
                            ac.currentLoc = new GeoLocation(
                                aips.latitude,
                                aips.longitude,
                                aips.altitude,
                                aips.pitch,
                                aips.bank,
                                aips.heading,
                                aips.speed);
                        }
                        else {
                            // no use of constructor, otherwise cached directx location will be made invalid!
                            ac.currentLoc.Latitude = aips.latitude;
                            ac.currentLoc.Longitude = aips.longitude;
                            ac.currentLoc.Altitude = aips.altitude;
                            ac.currentLoc.Heading = GeoCalc.RadiansToDegrees(aips.heading);
                            ac.currentLoc.GroundSpeed = aips.speed;
                            ac.currentLoc.AirSpeed = aips.ias;
                            ac.currentLoc.AltAGL = aips.altAGL;
                            ac.currentLoc.VerticalSpeed = aips.vs;
                            ac.currentLoc.OnGround = aips.isOnGround;
                        }

                        // Here distance is in nautical miles, unlike the value in feet in the
                        // native region. The thresholds of 20 below are therefore NM.
                        double distance = GeoCalc.distanceFeet(userPosition, ac.currentLoc) / Definitions.NmInFeet;

                        if (!viewableAIObjectIds.Contains(ac.objectId)) {
                            viewableAIObjectIds.Add(ac.objectId);
                        }

                        // Debug trace for the aircraft selected in the view only.
                        if (Definitions.logDataStream && ac.objectId == lastSelectedId) {
                            Console.WriteLine(ac.callsign + "|" + aips.heading + "|" +
                                                                       ac.currentLoc.Heading + "|" +
                                                                       aips.currentWaypoint + "|");
                        }

                        if (profile.LowerAltitudeLimit &&
                            aips.altitude < userPosition.Altitude - profile.LowerAltitudeRange) {
                            RemoveAiAircraft(objectId, true);
                            return;
                        }

                        // Offline aircraft are added to the grid on every reply that gets past the
                        // altitude floor, whatever their state.
                        ac.addToView(dataGridView1,
                            userPosition,
                            ac.currentLoc);

                        // The route trail is appended every MainRefreshClock seconds. tdStart and
                        // tdSpan are reused by the PARKED and LANDING timers below.
                        DateTime tdStart = DateTime.Now;
                        TimeSpan tdSpan = new TimeSpan(tdStart.Ticks - ac.AppendRouteCounter.Ticks);
                        if (tdSpan.TotalSeconds > profile.MainRefreshClock) {
                            ac.AppendRouteCounter = DateTime.Now;
                            ac.AppendCurrentRoute();
                        }

                        // ENROUTE bookkeeping. At "push back 2", a helicopter's waypoint speeds of
                        // 90 are replaced by aips.maxMach and its plan is converted into AGL
                        // waypoints. The state is compared without lower-casing here.
                        if (ac.trafficState == TRAFFICSTATE.ENROUTE) {
                            if (ac.isHelicopter && aips.trafficState.Equals("push back 2")) {
                                // convert waypoint walking to AGL
                                foreach (GeoLocation loc in ac.aifp.waypoints) {
                                    if (loc.AirSpeed == 90) {
                                        loc.AirSpeed = aips.maxMach;
                                    }
                                }

                                aiHandler.ChangeFlightplanIntoWpListAGL(ac);
                            }

                            // The departure gate is released once the aircraft is more than 5 NM
                            // from it.
                            if (ac.departureGate != null && GeoCalc.distanceFeet(ac.currentLoc,
                                    ac.departureGate.Point) / Definitions.NmInFeet > 5) {
                                ac.departureGate.Occupied = false;
                                ac.departureGate = null;
                            }

                            // A helicopter with a helipadLoc but no arrival gate looks in the
                            // destination map for a node with exactly the same coordinates:
                            // helipads first, then gates. The helicopter goes to LANDING and
                            // helipadLoc is cleared, so the search runs only once even when
                            // nothing matches.
                            if (ac.isHelicopter && ac.arrivalGate == null && ac.helipadLoc != null &&
                                airportMaps.TryGetValue(aiHandler.CutIcaoFromString(ac.toICAO), out Database.Map map)) // helipad not found in world scenary apt, try helipad database
                            {
                                foreach (Database.Node node in map.Helipads) {
                                    if ((node.Point.Latitude == ac.helipadLoc.Latitude) &&
                                        (node.Point.Longitude == ac.helipadLoc.Longitude)) {
                                        ac.arrivalGate = node;
                                        break;
                                    }
                                }

                                // Gates are only searched when no helipad matched.
                                if (ac.arrivalGate == null) {
                                    foreach (Database.Node node in map.Gates) {
                                        if ((node.Point.Latitude == ac.helipadLoc.Latitude) &&
                                            (node.Point.Longitude == ac.helipadLoc.Longitude)) {
                                            ac.arrivalGate = node;
                                            break;
                                        }
                                    }
                                }

                                // The node's current occupant, if aiHandler still knows it, is
                                // removed before the helicopter claims the node.
                                if (ac.arrivalGate != null) {
                                    if (ac.arrivalGate.Occupied) {
                                        AiAircraft occAc = aiHandler.getAiAircraft(ac.arrivalGate.OccupiedById);
                                        if (occAc != null) {
                                            RemoveAiAircraft(occAc.objectId, false);
                                        }
                                    }

                                    ac.arrivalGate.Occupied = true;
                                    ac.arrivalGate.OccupiedById = ac.objectId;
                                }

                                ac.trafficState = TRAFFICSTATE.LANDING;
                                ac.helipadLoc = null;
                            }

                            // An ENROUTE aircraft that has an arrival gate keeps it claimed and
                            // switches to LANDING, so the landing checks below run in the same
                            // reply.
                            if (ac.arrivalGate != null)
                            {
                                ac.arrivalGate.Occupied = true;
                                ac.arrivalGate.OccupiedById = ac.objectId;
                                ac.trafficState = TRAFFICSTATE.LANDING;
                            }

                        }

                        // HOVER_TO_LAND: the helicopter is walked onto the pad by writing
                        // REPOSITION_STRUCT on every reply. Beyond 20 NM from the user it is
                        // removed instead.
                        if (ac.trafficState == TRAFFICSTATE.HOVER_TO_LAND) {
                            if (distance > 20) {
                                RemoveAiAircraft(ac.objectId, false);

                                if (!profile.ShowAiTraffic) {
                                    parkAircraft(ac);
                                }

                                return;
                            }

                            // GEAR_DOWN is sent again on every hover reply.
                            simconnect.TransmitClientEvent(ac.objectId,
                                EVENTS.GEAR_DOWN,
                                1,
                                NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                            // The helicopter moves 7.5/fps ft toward the pad per reply. Example:
                            // fps 30 → 0.25 ft. Within 2 ft no position is written, and the
                            // heading is not corrected either.
                            if (GeoCalc.distanceFeet(ac.currentLoc, ac.arrivalGate.Point) > 2) {
                                double bearingGate = GeoCalc.degreeBearing(ac.currentLoc, ac.arrivalGate.Point);
                                double forwardShift = 7.5 / (fps); // approx 7,5 ft per second
                                GeoLocation shift = GeoCalc.FindPointAtDistanceFrom(ac.currentLoc, bearingGate,
                                    forwardShift / Definitions.NmInFeet);

                                repositionStruct newPos = new repositionStruct();
                                newPos.latitude = shift.Latitude;
                                newPos.longitude = shift.Longitude;
                                newPos.altitude = aips.altitude;
                                // bearing always true; true vs. magnetic deviation ignored
                                double degGate = GeoCalc.GetAngleBetween(ac.arrivalGate.Point.Heading, ac.currentLoc.Heading);
                                // The heading turns by 0.0051/fps per reply. It is lowered when
                                // degGate is above 0.1, raised below -0.1, and left alone in
                                // between. aips.heading is in radians, while degGate is measured
                                // in degrees.
                                double rotationSpeed = 0.0051 / fps;

                                if (degGate > 0.1)
                                {
                                    newPos.heading = aips.heading - rotationSpeed;
                                }
                                else if (degGate < -0.1)
                                {
                                    newPos.heading = aips.heading + rotationSpeed;
                                }
                                else
                                {
                                    newPos.heading = aips.heading;
                                }

                                // onGround stays 0 while repositioning. The aircraft's own ground
                                // flag, tested below, decides when it has landed.
                                newPos.onGround = 0;

                                simconnect.SetDataOnSimObject(DEFINITIONS.REPOSITION_STRUCT,
                                    ac.objectId,
                                    SIMCONNECT_DATA_SET_FLAG.DEFAULT,
                                    newPos);
                            }

                            // Ground contact ends the hover. The state becomes PARKED with a
                            // timestamp, the engine is stopped, and the battery, strobe, beacon
                            // and nav events are sent with 0.
                            if (aips.isOnGround == 1) {
                                if (Definitions.logCreates) {
                                    double distanceLastWp = GeoCalc.distanceFeet(ac.currentLoc, ac.arrivalGate.Point);
                                    double degLastWp = GeoCalc.degreeBearing(ac.currentLoc, ac.arrivalGate.Point);
                                    Console.WriteLine(ac.callsign + " touchdown at " + distanceLastWp + " ft at " + degLastWp + " hdg " + ac.currentLoc.Heading);
                                }

                                ac.trafficState = TRAFFICSTATE.PARKED;
                                ac.parkTimestamp = DateTime.Now;
                                simconnect.TransmitClientEvent(ac.objectId,
                                    EVENTS.ENGINE_STOP,
                                    1,
                                    NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                    SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                                simconnect.TransmitClientEvent(ac.objectId,
                                    EVENTS.TOGGLE_MASTER_BATTERY_ALTERNATOR,
                                    0,
                                    NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                    SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                                simconnect.TransmitClientEvent(ac.objectId,
                                    EVENTS.STROBE_TOGGLE,
                                    0,
                                    NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                    SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                                simconnect.TransmitClientEvent(ac.objectId,
                                    EVENTS.BEACON_TOGGLE,
                                    0,
                                    NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                    SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                                simconnect.TransmitClientEvent(ac.objectId,
                                    EVENTS.NAV_TOGGLE,
                                    0,
                                    NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                    SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                                // ToggleFreeze runs only on the reply that reports ground contact.
                                // Later replies go to the PARKED block.
                                ToggleFreeze(ac, false, false, true); // turn back to original altitude
                            }
                        }

                        // HOVER_TO_DEPART_PREPARED lasts one reply. Speeds of 90 become
                        // aips.maxMach, the plan is converted to AGL waypoints and the state moves
                        // on to HOVER_TO_DEPART.
                        if (ac.trafficState == TRAFFICSTATE.HOVER_TO_DEPART_PREPARED) {
                            // convert waypoint walking to AGL
                            foreach (GeoLocation loc in ac.aifp.waypoints) {
                                if (loc.AirSpeed == 90) {
                                    loc.AirSpeed = aips.maxMach;
                                }
                            }

                            aiHandler.ChangeFlightplanIntoWpListAGL(ac);

                            ac.trafficState = TRAFFICSTATE.HOVER_TO_DEPART;
                            return;
                        }

                        // Vertical lift-off. Each reply moves 7.5/fps ft toward the first waypoint
                        // if it is more than 2 ft away, and raises the altitude by 3/fps. Example:
                        // fps 25 → 0.3 ft sideways per reply.
                        if (ac.trafficState == TRAFFICSTATE.HOVER_TO_DEPART) {
                            double distanceToStart = GeoCalc.distanceFeet(ac.currentLoc, ac.aifp.waypoints[0]);

                            // shift starts at the current position, so within 2 ft of the first
                            // waypoint the helicopter only climbs.
                            GeoLocation shift = new GeoLocation(aips.latitude, aips.longitude);

                            if (distanceToStart > 2) {
                                double deg = GeoCalc.degreeBearing(ac.currentLoc, ac.aifp.waypoints[0]);
                                double right = 7.5 / (fps); // approx 7,5 ft per second
                                shift = GeoCalc.FindPointAtDistanceFrom(ac.currentLoc, deg,
                                    right / Definitions.NmInFeet);
                            }

                            repositionStruct newPos = new repositionStruct();
                            newPos.latitude = shift.Latitude;
                            newPos.longitude = shift.Longitude;
                            newPos.altitude = aips.altitude + 3 / fps;
                            newPos.heading = aips.heading;
                            newPos.onGround = 0;

                            simconnect.SetDataOnSimObject(DEFINITIONS.REPOSITION_STRUCT,
                                ac.objectId,
                                SIMCONNECT_DATA_SET_FLAG.DEFAULT,
                                newPos);

                            // Once AGL reaches the departure gate's altitude plus 20, slide mode
                            // is switched on and the state becomes SLIDE_TO_DEPART.
                            if (aips.altAGL >= ac.departureGate.Point.Altitude + 20) {
                                ToggleFreeze(ac, true, true,
                                    false); // turn to slide mode to have a linear climb-up till agl 250 ft
                                ac.trafficState = TRAFFICSTATE.SLIDE_TO_DEPART;
                            }
                        }

                        // Sliding above speed 25: the request drops back to once per second and
                        // the aircraft becomes ENROUTE.
                        if (ac.trafficState == TRAFFICSTATE.SLIDE_TO_DEPART && aips.speed > 25) {
                            simconnect.RequestDataOnSimObject(ac.boundDataRequest(),
                                DEFINITIONS.AI_DATASTRUCT,
                                ac.objectId,
                                SIMCONNECT_PERIOD.NEVER,
                                0, 0, 0, 0);
                            simconnect.RequestDataOnSimObject(ac.boundDataRequest(),
                                DEFINITIONS.AI_DATASTRUCT,
                                ac.objectId,
                                SIMCONNECT_PERIOD.SECOND,
                                0, 0, 0, 0);
                            ac.trafficState = TRAFFICSTATE.ENROUTE;
                        }

                        // Thirty seconds after parking, the live aircraft is swapped for a static
                        // one. Its data request is stopped and its request slot released, and the
                        // AI object is removed. The callsign becomes "LLTX_STATIC", and a
                        // simulated object with the same title is created at the arrival gate.
                        if (ac.trafficState == TRAFFICSTATE.PARKED) {
                            tdStart = DateTime.Now;
                            tdSpan = new TimeSpan(tdStart.Ticks - ac.parkTimestamp.Ticks);
                            if (tdSpan.TotalSeconds > 30) {
                                simconnect.RequestDataOnSimObject(ac.boundDataRequest(), // deactivate LC (can lead to crashes when lc goes lost)
                                    DEFINITIONS.AI_DATASTRUCT,
                                    ac.objectId,
                                    SIMCONNECT_PERIOD.NEVER,
                                    0, 0, 0, 0);

                                ac.baseDataRequest = DATA_REQUESTS.NO_REQUEST;
                                ac.dataRequestOffset = -1;

                                RemoveAiAircraft(ac.objectId, false);

                                ac.callsign = "LLTX_STATIC";

                                // just to make the aircraft static ...
                                SIMCONNECT_DATA_INITPOSITION initPos = new SIMCONNECT_DATA_INITPOSITION();
                                initPos.Latitude = ac.arrivalGate.Point.Latitude;
                                initPos.Longitude = ac.arrivalGate.Point.Longitude;
                                initPos.Heading = ac.arrivalGate.Point.Heading;
                                // With OnGround set, the sim puts the created object on the
                                // ground, so the 1000 here does not set its height.
                                initPos.Altitude = 1000;
                                initPos.OnGround = 1;

                                simconnect.AICreateSimulatedObject(ac.title,
                                    initPos,
                                    DATA_REQUESTS.CREATE_STATIC_AIRCRAFT);
                                // The aircraft is queued on createAiFIFO after the create call, as
                                // in the other static swaps.
                                createAiFIFO.Enqueue(ac);
                            }
                        }

                        // Offline LANDING. After a freeze has been set up, every reply returns at
                        // once for 5 seconds. After that, FREEZE_ALTITUDE_TOGGLE is sent with 0,
                        // isFrozen is cleared and handling continues.
                        if (ac.trafficState == TRAFFICSTATE.LANDING) {
                            if (ac.isFrozen) {
                                tdStart = DateTime.Now;
                                tdSpan = new TimeSpan(tdStart.Ticks - ac.freezeTimestamp.Ticks);
                                if (tdSpan.TotalSeconds > 5) {
                                    ac.isFrozen = false;
                                    simconnect.TransmitClientEvent(ac.objectId,
                                        EVENTS.FREEZE_ALTITUDE_TOGGLE,
                                        0,
                                        NOTIFICATION_GROUPS.GROUP_FREEZE,
                                        SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                                }
                                else {
                                    return;
                                }
                            }

                            // prepareFreeze, set for helicopters when the aircraft was created,
                            // puts the aircraft at the first waypoint's altitude, on the ground
                            // when that altitude is 0 or less. It then freezes the altitude and
                            // stamps freezeTimestamp for the 5-second wait above.
                            if (ac.prepareFreeze) {
                                ac.prepareFreeze = false;

                                // prepare freeze of helicopters to avoid jolts
                                acLLAGLStruct positionData = new acLLAGLStruct();
                                positionData.latitude = aips.latitude;
                                positionData.longitude = aips.longitude;
                                positionData.altitude = ac.aifp.waypoints[0].Altitude;
                                // simOnGround is 1 only when the first waypoint's altitude is 0 or
                                // negative.
                                positionData.simOnGround = ac.aifp.waypoints[0].Altitude > 0 ? 0 : 1;

                                simconnect.SetDataOnSimObject(DEFINITIONS.AC_LLAGLSTRUCT,
                                    ac.objectId,
                                    SIMCONNECT_DATA_SET_FLAG.DEFAULT,
                                    positionData);

                                simconnect.TransmitClientEvent(ac.objectId,
                                    EVENTS.FREEZE_ALTITUDE_TOGGLE,
                                    1,
                                    NOTIFICATION_GROUPS.GROUP_FREEZE,
                                    SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                                ac.isFrozen = true;
                                ac.freezeTimestamp = DateTime.Now;

                                return;
                            }

                            // If something has marked the arrival gate as free, this aircraft
                            // claims it again.
                            if (ac.arrivalGate != null && !ac.arrivalGate.Occupied) {
                                ac.arrivalGate.Occupied = true;
                                ac.arrivalGate.OccupiedById = ac.objectId;
                            }

                            if (ac.isHelicopter) {
                                // handle fsx/p3d bug with translational lift on helicopters

                                // slow helicopter before full gear deployment, this helps
                                // to avoid invisible bumping into the ground during hover
                                double distanceToTarget =
                                    GeoCalc.distanceFeet(ac.currentLoc, ac.arrivalGate.Point);

                                // Within 1000 ft of the pad and less than 300 ft above its
                                // altitude, the gear is lowered once (gearDown) and the data
                                // request moves to VISUAL_FRAME for fine control.
                                if (distanceToTarget < 1000 &&
                                    aips.altAGL < 300 + ac.arrivalGate.Point.Altitude &&
                                    !ac.gearDown) {
                                    ac.gearDown = true;
                                    simconnect.RequestDataOnSimObject(ac.boundDataRequest(),
                                        DEFINITIONS.AI_DATASTRUCT,
                                        ac.objectId,
                                        SIMCONNECT_PERIOD.NEVER,
                                        0, 0, 0, 0);
                                    simconnect.RequestDataOnSimObject(ac.boundDataRequest(), // high frequency
                                        DEFINITIONS.AI_DATASTRUCT,
                                        ac.objectId,
                                        SIMCONNECT_PERIOD.VISUAL_FRAME,
                                        0, 0, 0, 0);
                                }

                                if (ac.gearDown) {
                                    // prepare last wp
                                    if (aips.currentWaypoint == -1) {
                                        // When the sim reports no current waypoint (-1), the pad
                                        // itself is sent as a single waypoint.
                                        aiHandler.SendSingleWaypointToPlane(ac.objectId, ac.arrivalGate.Point);
                                    }

                                    simconnect.TransmitClientEvent(ac.objectId,
                                        EVENTS.GEAR_DOWN,
                                        1,
                                        NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                        SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                                    double distanceGate = GeoCalc.distanceFeet(ac.currentLoc, ac.arrivalGate.Point);
                                    // hoverDistance keeps the smallest distance to the pad seen so
                                    // far. 0 means no distance has been recorded yet.
                                    if (ac.hoverDistance == 0 || distanceGate < ac.hoverDistance) {
                                        ac.hoverDistance = distanceGate;
                                    }

                                    // The hover starts within 100 ft, or as soon as the distance
                                    // grows again, meaning the pad has been passed. Example: 400,
                                    // 250, 180, then 190 → the hover starts at 190. The latitude
                                    // and longitude freeze is toggled on at that point.
                                    if (distanceToTarget < 100 || ac.hoverDistance > 0 && distanceGate > ac.hoverDistance) {
                                        ac.trafficState = TRAFFICSTATE.HOVER_TO_LAND;
                                        simconnect.TransmitClientEvent(ac.objectId,
                                            EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE,
                                            1,
                                            NOTIFICATION_GROUPS.GROUP_FREEZE,
                                            SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                                    }

                                }
                            }
                            else {
                                // remove if too far away
                                if (distance > 20) {
                                    // Fixed-wing arrivals more than 20 NM from the user are
                                    // removed once they are rolling out or taxiing in, and parked
                                    // elsewhere when ShowAiTraffic is off.
                                    if (aips.trafficState.ToLower().Equals("rollout") ||
                                        aips.trafficState.ToLower().Equals("taxi in")) {
                                        RemoveAiAircraft(ac.objectId, false);
                                        if (!profile.ShowAiTraffic) {
                                            parkAircraft(ac);
                                        }

                                        return;
                                    }
                                }

                                // static approach completed? transfer to parked (no need to keep aicroft alive)
                                if (aips.trafficState.ToLower().Equals("sleep") ||
                                    aips.trafficState.ToLower().Equals("postflight support")) {

                                    // At "sleep" or "postflight support" the same static swap as
                                    // in the PARKED block happens, but at once instead of after 30
                                    // seconds. parkTimestamp is still set.
                                    simconnect.RequestDataOnSimObject(ac.boundDataRequest(), // deactivate LC (can lead to crashes when lc goes lost)
                                        DEFINITIONS.AI_DATASTRUCT,
                                        ac.objectId,
                                        SIMCONNECT_PERIOD.NEVER,
                                        0, 0, 0, 0);

                                    ac.baseDataRequest = DATA_REQUESTS.NO_REQUEST;
                                    ac.dataRequestOffset = -1;

                                    ac.trafficState = TRAFFICSTATE.PARKED;
                                    ac.parkTimestamp = DateTime.Now;
                                    RemoveAiAircraft(ac.objectId, false);

                                    // The "LLTX_STATIC" callsign is set before the simulated
                                    // object is created, as in the other static swaps.
                                    ac.callsign = "LLTX_STATIC";

                                    // just to make the aircraft static ...
                                    SIMCONNECT_DATA_INITPOSITION initPos = new SIMCONNECT_DATA_INITPOSITION();
                                    initPos.Latitude = ac.arrivalGate.Point.Latitude;
                                    initPos.Longitude = ac.arrivalGate.Point.Longitude;
                                    initPos.Heading = ac.arrivalGate.Point.Heading;
                                    initPos.Altitude = 1000;
                                    initPos.OnGround = 1;

                                    simconnect.AICreateSimulatedObject(ac.title,
                                        initPos,
                                        DATA_REQUESTS.CREATE_STATIC_AIRCRAFT);
                                    createAiFIFO.Enqueue(ac);
                                }
                            }
                        }
                    }

                    return;
                }
                #endregion
                #region FSX_HELO_DATA
                // IDs 6000–6999: helicopters steered through a chaser object. This region sends
                // AXIS_SLEW events to the chaser. The chaser's pose replies (7000–7999) then copy
                // its position and attitude onto the aircraft.
                if (data.dwRequestID >= 6000 && data.dwRequestID <= 6999) {
                    currentLocation = "FSX_HELO_DATA";

                    aips = (aiDataStruct)data.dwData[0];
                    uint objectId = data.dwObjectID;

                    AiAircraft ac = aiHandler.getAiAircraft(objectId);
                    if (ac != null) {
                        if (ac.currentLoc == null) {
                            ac.currentLoc = new GeoLocation(
                                aips.latitude,
                                aips.longitude,
                                aips.altitude,
                                aips.pitch,
                                aips.bank,
                                GeoCalc.RadiansToDegrees(aips.heading),
                                aips.speed);
                        }
                        else {
                            // no use of constructor, otherwise cached directx location will be made invalid!
                            ac.currentLoc.Latitude = aips.latitude;
                            ac.currentLoc.Longitude = aips.longitude;
                            ac.currentLoc.Altitude = aips.altitude;
                            ac.currentLoc.Heading = GeoCalc.RadiansToDegrees(aips.heading);
                            ac.currentLoc.GroundSpeed = aips.speed;
                            ac.currentLoc.AirSpeed = aips.ias;
                            ac.currentLoc.AltAGL = aips.altAGL;
                            ac.currentLoc.VerticalSpeed = aips.vs;
                            ac.currentLoc.OnGround = aips.isOnGround;
                        }

                        // distance is in nautical miles here.
                        double distance = GeoCalc.distanceFeet(userPosition, ac.currentLoc) / Definitions.NmInFeet;

                        if (!viewableAIObjectIds.Contains(ac.objectId)) {
                            viewableAIObjectIds.Add(ac.objectId);
                        }

                        // prepareFreeze: this reply only sets the aircraft to the first waypoint's
                        // altitude and returns. No freeze toggle is sent in this region.
                        if (ac.prepareFreeze) {
                            ac.prepareFreeze = false;

                            // prepare freeze of helicopters to avoid jolts
                            acLLAGLStruct positionData = new acLLAGLStruct();
                            positionData.latitude = aips.latitude;
                            positionData.longitude = aips.longitude;
                            positionData.altitude = ac.aifp.waypoints[0].Altitude;
                            positionData.simOnGround = ac.aifp.waypoints[0].Altitude > 0 ? 0 : 1;

                            simconnect.SetDataOnSimObject(DEFINITIONS.AC_LLAGLSTRUCT,
                                ac.objectId,
                                SIMCONNECT_DATA_SET_FLAG.DEFAULT,
                                positionData);

                            return;
                        }

                        // chaserObjectId equal to Definitions.createId means a chaser still has to
                        // be made. The aircraft is frozen, lights, engine and gear-up events are
                        // sent, and CreateChaser is called with a free request.
                        if (ac.chaserObjectId == Definitions.createId) { // freeze and create icon
                            ToggleFreeze(ac, true, true, true); // altitude off

                            // set lights ON
                            simconnect.TransmitClientEvent(ac.objectId,
                                EVENTS.TOGGLE_MASTER_BATTERY_ALTERNATOR,
                                1,
                                NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                            simconnect.TransmitClientEvent(ac.objectId,
                                EVENTS.STROBE_TOGGLE,
                                1,
                                NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                            simconnect.TransmitClientEvent(ac.objectId,
                                EVENTS.BEACON_TOGGLE,
                                1,
                                NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                            simconnect.TransmitClientEvent(ac.objectId,
                                EVENTS.NAV_TOGGLE,
                                1,
                                NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                            // start engine
                            simconnect.TransmitClientEvent(ac.objectId,
                                EVENTS.ENGINE_START,
                                1,
                                NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                            simconnect.TransmitClientEvent(ac.objectId,
                                EVENTS.GEAR_UP,
                                1,
                                NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                            // chaserObjectId is set to 0. Replies return early while it stays 0
                            // (see below), and the aircraft waits on CreateAiChaserFiFo.
                            ac.chaserObjectId = 0;

                            CreateAiChaserFiFo.Add(ac);

                            // padColorId 3 is passed for an ENROUTE departure from a gate with
                            // showPadObject, 0 otherwise.
                            double padColorId = 0;
                            if (ac.trafficState == TRAFFICSTATE.ENROUTE && ac.departureGate != null &&
                                ac.departureGate.showPadObject) {
                                padColorId = 3;
                            }

                            ac.CreateChaser(simconnect, ac.currentLoc, GetFreeAiChaserCreateRequest(), padColorId);
                            ac.lastWaypointChange = DateTime.Now;
                            return;
                        }

                        // No chaser yet: nothing to steer.
                        if (ac.chaserObjectId == 0) {
                            return;
                        }

                        // When the engine reports no combustion, combStr is written to
                        // AC_COMBUSTION, and this is repeated on every reply that still reports 0.
                        if (aips.engCombustion == 0) {
                            simconnect.SetDataOnSimObject(DEFINITIONS.AC_COMBUSTION,
                                ac.objectId,
                                SIMCONNECT_DATA_SET_FLAG.DEFAULT,
                                combStr);
                        }

                        // An ENROUTE helicopter is left alone for the first 5 seconds after
                        // CreateTimestamp.
                        DateTime tdStart = DateTime.Now;
                        TimeSpan tdsp = new TimeSpan(tdStart.Ticks - ac.CreateTimestamp.Ticks);
                        if (ac.trafficState == TRAFFICSTATE.ENROUTE && tdsp.TotalSeconds < 5) {
                            return;
                        }

                        // From here on the helicopter is listed in the grid.
                        ac.addToView(dataGridView1,
                            userPosition,
                            ac.currentLoc);

                        tdStart = DateTime.Now;
                        tdsp = new TimeSpan(tdStart.Ticks - ac.AppendRouteCounter.Ticks);
                        if (tdsp.TotalSeconds > profile.MainRefreshClock) {
                            ac.AppendRouteCounter = DateTime.Now;
                            ac.AppendCurrentRoute();
                        }

                        // The arrival gate is claimed on every reply. ENROUTE switches to LANDING.
                        // The gear goes down once, within 1000 ft of the pad and less than 300 ft
                        // above its altitude.
                        if (ac.arrivalGate != null) {
                            if (!ac.arrivalGate.Occupied) {
                                ac.arrivalGate.Occupied = true;
                            }

                            // Any other occupant recorded in OccupiedById is removed before this
                            // aircraft takes the gate.
                            if (ac.arrivalGate.OccupiedById != ac.objectId) {
                                RemoveAiAircraft(ac.arrivalGate.OccupiedById, false);
                                ac.arrivalGate.OccupiedById = ac.objectId;
                            }

                            if (ac.trafficState == TRAFFICSTATE.ENROUTE) {
                                ac.trafficState = TRAFFICSTATE.LANDING;
                            }

                            // set gear down for helicopter models very late as there is no up/down animation and so to save frame rates..
                            if (GeoCalc.distanceFeet(ac.currentLoc, ac.arrivalGate.Point) < 1000 &&
                                aips.altAGL < 300 + ac.arrivalGate.Point.Altitude &&
                                !ac.gearDown) {
                                ac.gearDown = true;
                                simconnect.TransmitClientEvent(ac.objectId,
                                    EVENTS.GEAR_DOWN,
                                    1,
                                    NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                    SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                            }
                        }

                        // The hover starts within 95 ft, or once the distance grows again.
                        // hoverDistance works as in the offline region.
                        if (ac.trafficState == TRAFFICSTATE.LANDING && ac.gearDown) {
                            double distanceToGate = GeoCalc.distanceFeet(ac.currentLoc, ac.arrivalGate.Point);
                            if (ac.hoverDistance == 0 || distanceToGate < ac.hoverDistance) {
                                ac.hoverDistance = distanceToGate;
                            }

                            // 90 ft is good elevation
                            if (distanceToGate < 95 || ac.hoverDistance > 0 && distanceToGate > ac.hoverDistance) {
                                ac.trafficState = TRAFFICSTATE.HOVER_TO_LAND;
                                // The chaser's position request is stopped and the chaser is
                                // removed. From here on the aircraft is repositioned directly.
                                simconnect.RequestDataOnSimObject(ac.chaserLoopRequest,
                                    DEFINITIONS.AC_POSITIONSTRUCT,
                                    ac.chaserObjectId,
                                    SIMCONNECT_PERIOD.NEVER,
                                    0, 0, 0, 0);
                                simconnect.AIRemoveObject(ac.chaserObjectId, DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
                            }
                        }

                        // hover parking
                        if (ac.trafficState == TRAFFICSTATE.HOVER_TO_LAND) {
                            // Beyond 20 NM the hover is abandoned and the aircraft removed.
                            if (distance > 20) {
                                RemoveAiAircraft(ac.objectId, false);
                                if (!profile.ShowAiTraffic) {
                                    parkAircraft(ac);
                                }

                                return;
                            }

                            // Each reply moves 7.5/fps ft toward the pad (nothing within 2 ft) and
                            // eases pitch toward staticPitch, bank toward level and heading toward
                            // the pad's heading by 0.0051/fps each. Example with fps 30: 0.25 ft
                            // forward per reply.
                            double distanceGate = GeoCalc.distanceFeet(ac.currentLoc, ac.arrivalGate.Point);
                            double deg = GeoCalc.degreeBearing(ac.currentLoc, ac.arrivalGate.Point);

                            double forwardShift = 0;
                            if (distanceGate > 2) {
                                forwardShift = 7.5 / (fps); // approx 7,5 ft per second
                            }

                            GeoLocation shift = GeoCalc.FindPointAtDistanceFrom(ac.currentLoc, deg,
                                forwardShift / Definitions.NmInFeet);

                            repositionStructPbh newPos = new repositionStructPbh();
                            newPos.latitude = shift.Latitude;
                            newPos.longitude = shift.Longitude;

                            // The descent is 4.8/fps per reply. Example: fps 30 → 0.16 ft.
                            newPos.altitude = aips.altitude - (4.8 / fps); // approx. 4.8f / s

                            // top level
                            if (aips.pitch > aips.staticPitch) {
                                newPos.pitch = aips.pitch - (0.0051 / fps);
                            }

                            if (aips.pitch < aips.staticPitch) {
                                newPos.pitch = aips.pitch + (0.0051 / fps);
                            }

                            if (aips.bank > 0.0017) {
                                newPos.bank = aips.bank - (0.0051 / fps);
                            }

                            if (aips.bank < -0.0017) {
                                newPos.bank = aips.bank + (0.0051 / fps);
                            }

                            // The heading is only corrected outside a ±0.1° dead band around the
                            // pad heading.
                            double deviation = GeoCalc.GetAngleBetween(ac.arrivalGate.Point.Heading, ac.currentLoc.Heading);
                            double rotationSpeed = 0.0051 / fps;

                            if (deviation > 0.1) {
                                newPos.heading = aips.heading - rotationSpeed;
                            }
                            else if (deviation < -0.1) {
                                newPos.heading = aips.heading + rotationSpeed;
                            }
                            else {
                                newPos.heading = aips.heading;
                            }

                            newPos.onGround = 0;

                            simconnect.SetDataOnSimObject(DEFINITIONS.REPOSITION_STRUCT_PBH,
                                ac.objectId,
                                SIMCONNECT_DATA_SET_FLAG.DEFAULT,
                                newPos);

                            // Touchdown is declared when AGL is within 1 ft of staticCgToGround:
                            // PARKED with a timestamp, engine stop, and the four systems events
                            // with 0.
                            if (aips.altAGL <= aips.staticCgToGround + 1) {
                                ac.trafficState = TRAFFICSTATE.PARKED;
                                ac.parkTimestamp = DateTime.Now;
                                simconnect.TransmitClientEvent(ac.objectId,
                                    EVENTS.ENGINE_STOP,
                                    1,
                                    NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                    SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                                simconnect.TransmitClientEvent(ac.objectId,
                                    EVENTS.TOGGLE_MASTER_BATTERY_ALTERNATOR,
                                    0,
                                    NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                    SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                                simconnect.TransmitClientEvent(ac.objectId,
                                    EVENTS.STROBE_TOGGLE,
                                    0,
                                    NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                    SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                                simconnect.TransmitClientEvent(ac.objectId,
                                    EVENTS.BEACON_TOGGLE,
                                    0,
                                    NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                    SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                                simconnect.TransmitClientEvent(ac.objectId,
                                    EVENTS.NAV_TOGGLE,
                                    0,
                                    NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                    SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                                return;
                            }
                        }

                        // park
                        if (ac.trafficState == TRAFFICSTATE.PARKED) {
                            // Parked helicopters: after 30 seconds the same static swap as in the
                            // offline region. Every parked reply returns at the end of this block.
                            tdStart = DateTime.Now;
                            TimeSpan tdSpan = new TimeSpan(tdStart.Ticks - ac.parkTimestamp.Ticks);
                            if (tdSpan.TotalSeconds > 30) {
                                simconnect.RequestDataOnSimObject(ac.boundDataRequest(), // deactivate LC (can lead to crashes when lc goes lost)
                                    DEFINITIONS.AI_DATASTRUCT,
                                    ac.objectId,
                                    SIMCONNECT_PERIOD.NEVER,
                                    0, 0, 0, 0);

                                ac.baseDataRequest = DATA_REQUESTS.NO_REQUEST;
                                ac.dataRequestOffset = -1;

                                RemoveAiAircraft(ac.objectId, false);

                                ac.callsign = "LLTX_STATIC";

                                // just to make the aircraft static ...
                                SIMCONNECT_DATA_INITPOSITION initPos = new SIMCONNECT_DATA_INITPOSITION();
                                initPos.Latitude = ac.arrivalGate.Point.Latitude;
                                initPos.Longitude = ac.arrivalGate.Point.Longitude;
                                initPos.Heading = ac.arrivalGate.Point.Heading;
                                initPos.Altitude = 1000;
                                initPos.OnGround = 1;

                                simconnect.AICreateSimulatedObject(ac.title,
                                    initPos,
                                    DATA_REQUESTS.CREATE_STATIC_AIRCRAFT);
                                createAiFIFO.Enqueue(ac);
                            }

                            return;
                        }

                        // AI moves
                        double elapsedMs = DateTime.Now.Ticks - ac.chaserTimer.Ticks;
                        // Steering runs at most every 100 ms, timed by chaserTimer. elapsedMs
                        // holds ticks, not milliseconds, and TimeSpan converts them.
                        TimeSpan span = new TimeSpan((long)elapsedMs);
                        if (span.TotalMilliseconds >= 100) {
                            ac.chaserTimer = DateTime.Now;
                            ac.addToView(dataGridView1, userPosition, ac.currentLoc);

                            // Only ENROUTE and LANDING are steered. The velocities on ac
                            // (vertical, turn, horizontal, bank and pitch) carry over between
                            // runs. Each moves toward its target by a clamped step, which smooths
                            // the slew commands.
                            if (ac.trafficState == TRAFFICSTATE.ENROUTE ||
                                ac.trafficState == TRAFFICSTATE.LANDING) {
                                // next waypoint
                                GeoLocation targetWp = ac.aifp.waypoints[ac.currentWaypointIndex];

                                // Distances are measured from chaserPosition, which the chaser
                                // pose region keeps up to date. A NaN distance is treated as 0, so
                                // the waypoint counts as reached.
                                double distanceToWp = GeoCalc.distanceFeet(ac.chaserPosition, targetWp);

                                if (double.IsNaN(distanceToWp)) {
                                    distanceToWp = 0;
                                }

                                int rate = 0;

                                // A positive altToWp means the waypoint is higher than the current
                                // AGL.
                                double altToWp = targetWp.Altitude - ac.currentLoc.AltAGL;

                                elapsedMs = DateTime.Now.Ticks - ac.lastWaypointChange.Ticks;
                                span = new TimeSpan((long)elapsedMs);

                                // Waypoint switch: within 50 ft, or after 15 minutes on one
                                // waypoint. The switch only happens if the waypoint is fast (over
                                // 25), already matched in height (within 20 ft) or very far off in
                                // height (more than 1000 ft). Slow waypoints with a moderate
                                // height gap keep the helicopter over them until the height
                                // matches. After a switch the run returns without slewing.
                                if (distanceToWp < 50 || span.TotalMinutes > 15) {
                                    if (targetWp.AirSpeed > 25 || Math.Abs(altToWp) < 20 ||
                                        Math.Abs(altToWp) > 1000) {
                                        ac.currentWaypointIndex++;
                                        ac.lastWaypointChange = DateTime.Now;
                                        // The index stops at the last waypoint, so the helicopter
                                        // keeps holding on it.
                                        if (ac.currentWaypointIndex >= ac.aifp.waypoints.Count) {
                                            ac.currentWaypointIndex = ac.aifp.waypoints.Count -
                                                                          1; // no more points, hold last one (helicopter!)
                                        }

                                        // This is the same exact-coordinate helipad lookup as in
                                        // the offline region. It runs at each waypoint switch
                                        // until it clears helipadLoc.
                                        if (ac.arrivalGate == null && ac.helipadLoc != null &&
                                            airportMaps.TryGetValue(aiHandler.CutIcaoFromString(ac.toICAO),
                                                out Database.Map map)) // helipad not found in world scenary apt, try helipad database
                                        {
                                            foreach (Database.Node node in map.Helipads) {
                                                if ((node.Point.Latitude == ac.helipadLoc.Latitude) &&
                                                    (node.Point.Longitude == ac.helipadLoc.Longitude)) {
                                                    ac.arrivalGate = node;

                                                    break;
                                                }
                                            }

                                            if (ac.arrivalGate == null) {
                                                foreach (Database.Node node in map.Gates) {
                                                    if ((node.Point.Latitude == ac.helipadLoc.Latitude) &&
                                                        (node.Point.Longitude == ac.helipadLoc.Longitude)) {
                                                        ac.arrivalGate = node;

                                                        break;
                                                    }
                                                }
                                            }

                                            if (ac.arrivalGate != null) {
                                                if (ac.arrivalGate.Occupied) {
                                                    AiAircraft occAc =
                                                        aiHandler.getAiAircraft(ac.arrivalGate.OccupiedById);
                                                    if (occAc != null) {
                                                        RemoveAiAircraft(occAc.objectId, false);
                                                    }
                                                }

                                                ac.arrivalGate.Occupied = true;
                                                ac.arrivalGate.OccupiedById = ac.objectId;
                                            }

                                            ac.trafficState = TRAFFICSTATE.LANDING;
                                            ac.helipadLoc = null;
                                        }

                                        return;
                                    }
                                }

                                // A speed of 90, or 0 while still more than 100 ft out, is
                                // replaced by aips.maxMach.
                                double nextSpeed = targetWp.AirSpeed;
                                if (nextSpeed == 90 ||
                                    (nextSpeed == 0 && distanceToWp > 100)) {
                                    nextSpeed = aips.maxMach;
                                }

                                // interpolate speed between waypoints
                                double deriveAircraftFlightplanSpeed = 0;
                                // From the third waypoint on, the speed is blended from the
                                // previous waypoint's speed to this one by the share of the leg
                                // already flown. Example: 100 before, 60 here, 300 ft left of a
                                // 1200 ft leg → 100 + (60 − 100) · 0.75 = 70.
                                // deriveAircraftFlightplanSpeed stays 0 when no blend is made.
                                if (ac.currentWaypointIndex > 1) {
                                    double toLastAircraftSpeed =
                                        ac.aifp.waypoints[ac.currentWaypointIndex - 1].AirSpeed;
                                    double toLastDistance =
                                        GeoCalc.distanceFeet(ac.aifp.waypoints[ac.currentWaypointIndex - 1],
                                            targetWp);
                                    if (toLastDistance != 0) {
                                        deriveAircraftFlightplanSpeed = nextSpeed - toLastAircraftSpeed;
                                        nextSpeed = toLastAircraftSpeed +
                                                    deriveAircraftFlightplanSpeed *
                                                    (1 - distanceToWp / toLastDistance);
                                    }
                                }

                                // altitude
                                if (Math.Abs(altToWp) > 0.5) {
                                    // Vertical control only runs when the height is more than 0.5
                                    // ft off. secondsOfTravel is the time to the waypoint at
                                    // nextSpeed, converted to ft/s with NmInFeet/3600, and doubled
                                    // while blending. At speed 0 it stays 1.
                                    double secondsOfTravel = 1;
                                    if (nextSpeed != 0) {
                                        secondsOfTravel = distanceToWp / ((nextSpeed * Definitions.NmInFeet) / 3600);
                                    }

                                    if (deriveAircraftFlightplanSpeed != 0) {
                                        secondsOfTravel =
                                            2 * distanceToWp / ((nextSpeed * Definitions.NmInFeet) / 3600);
                                    }

                                    // The needed climb rate is scaled by 6. factor damps the last
                                    // 50 ft and is capped at 1. Example: 25 ft to climb → factor
                                    // 0.5.
                                    double verticalVelocityNeed = (altToWp / secondsOfTravel) * 6;
                                    double factor = altToWp / 50; // damping last 50 ft
                                    if (factor > 1) {
                                        factor = 1;
                                    }

                                    // Less than a minute away, the target is fixed at 250 before
                                    // scaling. Example: a 200 ft climb 30 s out → 250 / 30 · 1 ≈
                                    // 8.33, which verticalVelocity approaches by at most 0.7 per
                                    // run. For descents the target is halved.
                                    double targetVelocity = verticalVelocityNeed;
                                    if (secondsOfTravel < 60) {
                                        targetVelocity = 250;
                                    }

                                    targetVelocity = (targetVelocity / 30) * factor;

                                    if (altToWp < 0) {
                                        targetVelocity *= 0.5;
                                    } // helicopter descent fast enough by default

                                    // The step is clamped to ±0.7, so the vertical speed changes
                                    // gradually over several runs.
                                    double accelerationFactorLimited = targetVelocity - ac.verticalVelocity;
                                    if (accelerationFactorLimited > 0.7) {
                                        accelerationFactorLimited = 0.7;
                                    }

                                    if (accelerationFactorLimited < -0.7) {
                                        accelerationFactorLimited = -0.7;
                                    }

                                    ac.verticalVelocity += accelerationFactorLimited;
                                    // The velocity is turned into a slew rate through a square
                                    // root and LinearizeRate.
                                    rate = LinearizeRate(Convert.ToInt32(
                                        Math.Sqrt(Math.Abs(ac.verticalVelocity * 0.3048 * 3084000)))
                                    );

                                    /* axis slew set direction */
                                    if (altToWp > 0) {
                                        rate *= -1;
                                    }

                                    // The sign is flipped for climbs, so a positive rate means
                                    // sinking. It is zeroed when AGL is already 0 or less.
                                    if ((rate > 0) && (ac.currentLoc.AltAGL <= 0)) {
                                        rate = 0; // been there, seen that?
                                    }

                                    simconnect.TransmitClientEvent(ac.chaserObjectId,
                                        EVENTS.AXIS_SLEW_ALT_SET,
                                        EncodeInt(rate),
                                        NOTIFICATION_GROUPS.GROUP_SLEW,
                                        SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                                }

                                // heading
                                double bearing = GeoCalc.degreeBearing(ac.chaserPosition, targetWp);

                                // The heading aims at the waypoint, or within 50 ft at the
                                // waypoint's own heading.
                                double headingDev = GeoCalc.GetAngleBetween(ac.chaserPosition.Heading, bearing);
                                if (distanceToWp < 50) {
                                    headingDev = GeoCalc.GetAngleBetween(ac.chaserPosition.Heading, targetWp.Heading);
                                }

                                // toTurnRate is the deviation divided by 120, clamped to ±0.1.
                                // Example: 6° → 0.05. 30° → 0.25 → 0.1.
                                double toTurnRate = headingDev / 120;
                                double toTurnLimit = 0.1;
                                if (toTurnRate > toTurnLimit) {
                                    toTurnRate = toTurnLimit;
                                }

                                if (toTurnRate < -toTurnLimit) {
                                    toTurnRate = -toTurnLimit;
                                }

                                // sideslip
                                double sideslip = ac.horizontalVelocity / 150 * 0.79 * Math.Abs(toTurnRate / toTurnLimit);

                                // damping by high speed
                                double current = ac.horizontalVelocity / 360;
                                // Turning is damped with speed. current runs from 0 at rest to 1
                                // at 360 ft/s, and the turn rate is multiplied by 1 − current,
                                // e.g. halved at 180. sideslip is computed before this damping,
                                // grows with speed and turn, and gets the opposite sign of the
                                // turn.
                                if (current > 1) {
                                    current = 1;
                                }

                                current = 1 - current;
                                toTurnRate = toTurnRate * current;

                                // adjust sideslip: positive = heading left
                                if (toTurnRate > 0) {
                                    sideslip *= -1;
                                }

                                // turnVelocity approaches the target by at most 0.7 per run. The
                                // rate is negated when turnVelocity is positive.
                                double accelerationFactor = toTurnRate - ac.turnVelocity;

                                if (accelerationFactor > 0.7) {
                                    accelerationFactor = 0.7;
                                }

                                if (accelerationFactor < -0.7) {
                                    accelerationFactor = -0.7;
                                }

                                ac.turnVelocity += accelerationFactor;
                                rate = LinearizeRate(Convert.ToInt32(
                                    Math.Sqrt(Math.Abs(ac.turnVelocity * 11240000))
                                ));

                                /* axis slew set direction */
                                if (ac.turnVelocity > 0) {
                                    rate *= -1;
                                }

                                simconnect.TransmitClientEvent(ac.chaserObjectId,
                                    EVENTS.AXIS_SLEW_HEADING_SET,
                                    EncodeInt(rate),
                                    NOTIFICATION_GROUPS.GROUP_SLEW,
                                    SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                                // always move forward
                                if (nextSpeed == 0 && distanceToWp > 10) {
                                    nextSpeed = 1;
                                }

                                // targetSpeed converts nautical miles per hour into ft/s. A speed
                                // of 0 more than 10 ft from the waypoint becomes 1, so the chaser
                                // keeps creeping forward.
                                double targetSpeed = (nextSpeed * Definitions.NmInFeet) / 60 / 60; // fps

                                // horizontalVelocity changes by at most 0.7 ft/s per run.
                                accelerationFactor = targetSpeed - ac.horizontalVelocity;
                                if (accelerationFactor > 0.7) {
                                    accelerationFactor = 0.7;
                                }

                                if (accelerationFactor < -0.7) {
                                    accelerationFactor = -0.7;
                                }

                                ac.horizontalVelocity += accelerationFactor;

                                rate = LinearizeRate(
                                    Convert.ToInt32(Math.Sqrt(Math.Abs(ac.horizontalVelocity * 0.3048 * 45678)))
                                );

                                /* Forward */
                                simconnect.TransmitClientEvent(ac.chaserObjectId,
                                    EVENTS.AXIS_SLEW_AHEAD_SET,
                                    EncodeInt(rate),
                                    NOTIFICATION_GROUPS.GROUP_SLEW,
                                    SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                                // The sideways slew is reset to 0 on every run. Turns come from
                                // heading and bank only.
                                rate = 0;
                                simconnect.TransmitClientEvent(ac.chaserObjectId,
                                    EVENTS.AXIS_SLEW_SIDEWAYS_SET,
                                    EncodeInt(rate),
                                    NOTIFICATION_GROUPS.GROUP_SLEW,
                                    SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                                // limit bank
                                if (sideslip > 0.34) {
                                    sideslip = 0.34;
                                }

                                if (sideslip < -0.34) {
                                    sideslip = -0.34;
                                }

                                // The bank target is sideslip clamped to ±0.34, and bankAngle is
                                // the gap to the current bank in radians. The step scales with
                                // horizontalVelocity / 50 and is clamped to ±2.7 per run.
                                double bankAngle = GeoCalc.GetAngleBetweenRadians(sideslip, aips.bank);
                                double bankAccelFactor =
                                    bankAngle / 60 * 8 * (ac.horizontalVelocity / 50) - ac.bankVelocity;

                                if (bankAccelFactor > 2.7) {
                                    bankAccelFactor = 2.7;
                                }

                                if (bankAccelFactor < -2.7) {
                                    bankAccelFactor = -2.7;
                                }

                                // The rate is negated when bankAngle is positive.
                                ac.bankVelocity += bankAccelFactor;

                                rate = LinearizeRate(Convert.ToInt32(
                                    Math.Sqrt(Math.Abs(ac.bankVelocity * 11240000))
                                ));

                                /* axis slew set direction */
                                if (bankAngle > 0) {
                                    rate *= -1;
                                }

                                simconnect.TransmitClientEvent(ac.chaserObjectId,
                                    EVENTS.AXIS_SLEW_BANK_SET,
                                    EncodeInt(rate),
                                    NOTIFICATION_GROUPS.GROUP_SLEW,
                                    SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                                // pitch
                                double pitchAngle = 0;
                                // Pitch target: proportional to the missing speed ((target −
                                // velocity) / target · 0.34), plus a cruise trim nextSpeed /
                                // (maxMach / 3) · 0.034. Example: nextSpeed equal to maxMach / 3
                                // adds 0.034.
                                if (targetSpeed != 0) {
                                    pitchAngle = (targetSpeed - ac.horizontalVelocity) / targetSpeed * 0.34;
                                }

                                // overwrite, dives to NOSE to the ground otherwise, helicopter specific
                                pitchAngle += nextSpeed / (aips.maxMach / 3) * 0.034;

                                // staticPitch is added below 20 ft AGL.
                                if (aips.altAGL < 20) {
                                    pitchAngle += ac.staticPitch; // helicopters dip off otherwise too close to the ground
                                }

                                // The target is turned into a gap to the current pitch. Only the
                                // positive side is capped, at 0.17.
                                pitchAngle = GeoCalc.GetAngleBetweenRadians(pitchAngle, aips.pitch);
                                if (pitchAngle > 0.17) {
                                    pitchAngle = 0.17;
                                }

                                // Gaps within 0.006 send no pitch command. The step shrinks with
                                // speed (limit from 1 at rest down to a floor of 0.01) and is
                                // clamped to ±2.7.
                                if (Math.Abs(pitchAngle) > 0.006) {
                                    double limit = 1 - ac.horizontalVelocity / 360;
                                    if (limit < 0.01) {
                                        limit = 0.01;
                                    }

                                    double accelFactorPitch = (pitchAngle * 0.25 * limit) - ac.pitchVelocity;
                                    if (accelFactorPitch > 2.7) {
                                        accelFactorPitch = 2.7;
                                    }

                                    if (accelFactorPitch < -2.7) {
                                        accelFactorPitch = -2.7;
                                    }

                                    ac.pitchVelocity += accelFactorPitch;
                                    rate = LinearizeRate(
                                        Convert.ToInt32(Math.Sqrt(Math.Abs(ac.pitchVelocity * 11240000)))
                                    );

                                    /* axis slew set direction */
                                    if (pitchAngle > 0) {
                                        rate *= -1;
                                    }

                                    simconnect.TransmitClientEvent(ac.chaserObjectId,
                                        EVENTS.AXIS_SLEW_PITCH_SET,
                                        EncodeInt(rate),
                                        NOTIFICATION_GROUPS.GROUP_SLEW,
                                        SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                                }
                            }
                        }
                    }

                    // Every FSX_HELO_DATA reply ends here.
                    return;
                }
                #endregion
                #region AI_CHASER_LOOP_BASE
                // IDs 7000–7999: the pose of a chaser object. An unmatched chaser is ignored.
                if (data.dwRequestID >= 7000 && data.dwRequestID <= 7999) {
                    currentLocation = "AI_CHASER_LOOP_BASE";

                    acPsus = (acPositionStruct)data.dwData[0];

                    AiAircraft ac = null;
                    // The owner is found by a linear search of offlineTraffic on chaserObjectId.
                    foreach (AiAircraft ac2 in aiHandler.offlineTraffic) {
                        if (ac2.chaserObjectId == data.dwObjectID) {
                            ac = ac2;
                            break;
                        }
                    }

                    if (ac != null) {
                        ac.chaserPosition.Latitude = acPsus.latitude;
                        ac.chaserPosition.Longitude = acPsus.longitude;
                        // The pose is stored in chaserPosition, which the steering region reads.
                        // Altitude is lowered by 6.4 and raised by staticCgToGround.
                        ac.chaserPosition.Altitude = acPsus.altitude - 6.4 + ac.staticCgToGround; // prepar3d: forward shifting causes chaser's ground contact
                        ac.chaserPosition.Pitch = acPsus.pitch;
                        ac.chaserPosition.Bank = acPsus.bank;
                        ac.chaserPosition.Heading = GeoCalc.RadiansToDegrees(acPsus.heading);
                        ac.chaserPosition.AirSpeed = acPsus.speed;

                        // copy over to AI position and attitude
                        acLLAStruct acPos = new acLLAStruct();
                        acPos.latitude = acPsus.latitude;
                        acPos.longitude = acPsus.longitude;
                        acPos.altitude = acPsus.altitude - 6.4 + ac.staticCgToGround; // prepar3d: forward shifting causes chaser's ground contact

                        simconnect.SetDataOnSimObject(DEFINITIONS.AC_LLASTRUCT,
                            ac.objectId,
                            SIMCONNECT_DATA_SET_FLAG.DEFAULT,
                            acPos);

                        // The same pose is written to the AI aircraft as LLA and PBH, with pitch
                        // offset by staticPitch, so the visible aircraft follows the chaser on
                        // every reply.
                        acPBHStruct acAttitude = new acPBHStruct();
                        acAttitude.heading = acPsus.heading;
                        acAttitude.pitch = acPsus.pitch + ac.staticPitch;
                        acAttitude.bank = acPsus.bank;

                        simconnect.SetDataOnSimObject(DEFINITIONS.AC_PBHSTRUCT,
                            ac.objectId,
                            SIMCONNECT_DATA_SET_FLAG.DEFAULT,
                            acAttitude);
                    }

                    return;
                }
                #endregion
                #region CASES
                // Fixed request IDs outside the ranges above.
                switch ((DATA_REQUESTS)data.dwRequestID) {
                    case DATA_REQUESTS.USER_DATA_LOOP:
                        // USER_DATA_LOOP refreshes userPosition, from which every user distance in
                        // this method is measured.
                        userAcpSus = (acPositionStruct)data.dwData[0];

                        userPosition.Latitude = userAcpSus.latitude;
                        userPosition.Longitude = userAcpSus.longitude;
                        userPosition.Altitude = userAcpSus.altitude;
                        userPosition.Pitch = userAcpSus.pitch;
                        userPosition.Bank = userAcpSus.bank;
                        userPosition.Heading = GeoCalc.RadiansToDegrees(userAcpSus.heading);
                        userPosition.AirSpeed = userAcpSus.speed;
                        userPosition.AltAGL = userAcpSus.altAGL;
                        userPosition.OnGround = userAcpSus.onGround;

                        // simFrames counts USER_DATA_LOOP replies. ONE_SECOND_LOOP folds the count
                        // into fps and resets it.
                        simFrames++;

                        // lastMetar holds the next due time. Every 15 minutes the time is synced
                        // (optionally) and station reports are fetched. The closest report's QNH
                        // goes to the profile and to the numeric field, and the weather is applied
                        // when AutoRefreshWeather is set. Exceptions are swallowed.
                        if (lastMetar.CompareTo(DateTime.Now) < 0) {
                            lastMetar = DateTime.Now.AddMinutes(15);
                            if (profile.AutoRefreshTime) {
                                SetCurrentTime();
                            }

                            try {
                                closestMetar = noaaClient.RequestStationReports(
                                    userPosition,
                                    allMetars); // only weather for close airports

                                if (closestMetar != null) {
                                    profile.QNH = closestMetar.qnh;
                                    nudQnH.Value = Convert.ToDecimal(closestMetar.qnh);
                                    if (profile.AutoRefreshWeather) {
                                        SetWeather();
                                    }

                                    bSetWeather.Enabled = true;
                                }
                                else {
                                    bSetWeather.Enabled = false;
                                }
                            }
                            catch { }
                        }

                        // to have saved bandwith for createAc only in this automated loop
                        if (firstCall) {
                            // The first position is handed to _userPosition once. Later hand-offs
                            // happen in ONE_SECOND_LOOP's refresh cycle.
                            _userPosition.Enqueue(userPosition);
                            firstCall = false;
                        }

                        // Object ids queued by REQUEST_OBJECT_CHECK for another check are
                        // requested once each, and the queue is drained.
                        while (verifyAIObjectIds.TryDequeue(out uint objectId)) {
                            simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_OBJECT_CHECK,
                                DEFINITIONS.CHECK_OBJECT,
                                objectId,
                                SIMCONNECT_PERIOD.ONCE,
                                SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT,
                                0,
                                0,
                                0);
                        }

                        // for helipad depatures use spotted helipads or departure airport helipads in range of 100 ft
                        if (myDepartureGate == null) {
                            // Departure-gate capture for the user. It only runs below 50 ft AGL,
                            // at speed 0 and with category Airplane or Helicopter; aircraftName is
                            // filled by the REQUEST_AC_DATA case. Once a gate is set, this is not
                            // tested again.
                            if (userAcpSus.altAGL < 50
                                && userAcpSus.speed == 0 // on ground(!) and not moving
                                && aircraftName.category != null &&
                                (aircraftName.category.Equals("Airplane") || aircraftName.category.Equals("Helicopter"))

                            ) {
                                // Only maps whose Location lies within 5 NM are searched: a
                                // helipad within 100 ft first, otherwise a gate. The first map
                                // that yields a node ends the search.
                                foreach (Database.Map map in airportMaps.Values) {
                                    // Only airports whose reference point is within 5 NM pass.
                                    if (GeoCalc.distanceFeet(userPosition, map.Location) / Definitions.NmInFeet < 5) // close to field
                                    {
                                        foreach (Database.Node node in map.Helipads) {
                                            if (GeoCalc.distanceFeet(userPosition, node.Point) < 100) {
                                                myDepartureGate = node;
                                                break;
                                            }
                                        }

                                        if (myDepartureGate == null) {
                                            foreach (Database.Node node in map.Gates) {
                                                if (GeoCalc.distanceFeet(userPosition, node.Point) < 100) {
                                                    myDepartureGate = node;
                                                    break;
                                                }
                                            }
                                        }

                                        // An AI aircraft occupying the node is removed first.
                                        if (myDepartureGate != null) {
                                            if (myDepartureGate.Occupied) {
                                                AiAircraft occAc =
                                                    aiHandler.getAiAircraft(myDepartureGate.OccupiedById);
                                                if (occAc != null) {
                                                    RemoveAiAircraft(occAc.objectId, false);
                                                }
                                            }

                                            // OccupiedById is 0, because no AI object id belongs
                                            // to the user.
                                            myDepartureGate.Occupied = true;
                                            myDepartureGate.OccupiedById = 0;
                                        }
                                    }

                                    if (myDepartureGate != null) {
                                        break;
                                    }
                                }
                            }
                        }

                        break;
                    case DATA_REQUESTS.GE_ONE_SECOND_LOOP:
                        // GE_ONE_SECOND_LOOP: every GeLiveInterval replies a live KML is written
                        // with the user, live and offline AI and the selected aircraft.
                        geCounter++;
                        if (geCounter >= profile.GeLiveInterval) {
                            geCounter = 0;

                            kmlHandler.KmlExportLive(userPosition,
                                aiHandler.liveAI,
                                aiHandler.offlineTraffic,
                                lastSelectedId);

                            // The first export also writes the loop file. With GeAutoStart it
                            // opens that file unless a process named googleearth is already
                            // running.
                            if (!geLiveActive) // first loop call
                            {
                                geLiveActive = true;
                                string kmlExportLive = kmlHandler.KmlExportLiveLoop(userPosition);

                                if (profile.GeAutoStart && !profile.isProcessRunning("googleearth")) {
                                    Process.Start(kmlExportLive);
                                }
                            }
                        }

                        // Follow mode: when the user has moved more than GeFollowAltitude / 5 NM
                        // since the last recentre, a loop file is opened for a point that distance
                        // ahead along the heading, or at the user when airspeed is 0. Example:
                        // GeFollowAltitude 10 → recentre every 2 NM, 2 NM ahead.
                        if (geLiveActive && profile.GeFollowUser) {
                            if (lastUserPosition == null) {
                                lastUserPosition = userPosition.clone();
                            }
                            else {
                                if (GeoCalc.distanceFeet(userPosition, lastUserPosition) / Definitions.NmInFeet >
                                    profile.GeFollowAltitude / 5) {
                                    lastUserPosition = userPosition.clone();
                                    GeoLocation geLocation = GeoCalc.FindPointAtDistanceFrom(userPosition,
                                        userPosition.Heading,
                                        profile.GeFollowAltitude / 5);
                                    if (userPosition.AirSpeed == 0) {
                                        geLocation = userPosition.clone();
                                    }

                                    Process.Start(kmlHandler.KmlExportLiveLoop(geLocation));
                                }
                            }
                        }

                        break;
                    case DATA_REQUESTS.ONE_SECOND_LOOP: {
                        // ONE_SECOND_LOOP is the housekeeping tick. It closes the wait window on
                        // request, then averages fps and requests the time and the airport list.
                        // It also adjusts the range, auto-spots, works the create buffer, prunes
                        // aircraft and pads, runs the periodic refresh and takes in online
                        // aircraft.
                        currentLocation = "ONE_SECOND_LOOP";
                        if(_closeWaitDlg) {
                            _closeWaitDlg = false;
                            CloseWaitWindow();
                        }
                        
                        // This check repeats the pause test at the top, after the wait-window
                        // close.
                        if (SimPaused) {
                            return;
                        }
                        
                        // conditions uses acPositionStruct for this request. Its wind,
                        // precipitation, visibility and day of week drive the offline spawn rules
                        // below.
                        acPositionStruct conditions = (acPositionStruct)data.dwData[0];

                        labelTotalFlights.Text = "" + aiHandler.ActiveAircraft;
                        // fps is averaged with the frames counted since the last tick, so a jump
                        // settles over a few ticks. Example: fps 40, 20 frames counted → 30.
                        fps = (fps + simFrames) / 2;
                        simFrames = 0;

                        // The time reply is handled by the REQUEST_TIME case, which sets localTime
                        // for the night rules below.
                        simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_TIME,
                            DEFINITIONS.TIMEDATA,
                            LockheedMartin.Prepar3D.SimConnect.SimConnect.SIMCONNECT_OBJECT_ID_USER,
                            SIMCONNECT_PERIOD.ONCE,
                            0, 0, 0, 0);

                        simconnect.RequestFacilitiesList(SIMCONNECT_FACILITY_LIST_TYPE.AIRPORT,
                            DATA_REQUESTS.REQUEST_AIRPORT_LIST);

                        // The range scales with user AGL: 15 on the ground, rising to 80 at 30000
                        // ft and above. Example: 15000 ft → 15 + 0.5 · 65 = 47.5 → 48. The scroll
                        // handler is called directly so the new value takes effect.
                        if (profile.AutoAdjustRange) {
                            int newRange = 80;
                            if (userPosition.AltAGL < 30000) {
                                newRange = Convert.ToInt32(15 + (userPosition.AltAGL / 30000) * 65);
                            }

                            if (newRange != trBRange.Value) {
                                trBRange.Value = newRange;
                                trBRange_Scroll(null, null);
                            }
                        }

                        // Auto-spotting after AutoSpotMinutes since lastAiSwitch. The aircraft
                        // being viewed is kept when it is in a preferred landing phase, or taxiing
                        // in with AutoSpotIncludeTaxi.
                        if (autoSpottingOn) {
                            DateTime tdStart = DateTime.Now;
                            TimeSpan tdsp = new TimeSpan(tdStart.Ticks - lastAiSwitch.Ticks);

                            if (tdsp.TotalMinutes > profile.AutoSpotMinutes) {
                                bool doSwitch = true;

                                // check currently viewed aircraft
                                foreach (AiAircraft ac in aiHandler.liveAI) {
                                    // Live AI aircraft are checked first. The preference test here
                                    // applies AutoSpotIncludeTaxi only together with
                                    // AutoSpotPreferLanding.
                                    if (ac.objectId == lastSelectedId) {
                                        if (profile.AutoSpotPreferLanding) {
                                            if (ac.trafficState == TRAFFICSTATE.LANDING ||
                                                ac.trafficState == TRAFFICSTATE.TOUCHDOWN_PREPARED ||
                                                ac.trafficState == TRAFFICSTATE.TOUCHDOWN_SET ||
                                                (profile.AutoSpotIncludeTaxi && ac.trafficState == TRAFFICSTATE.TAXI_IN)
                                            ) {
                                                doSwitch = false;
                                            }
                                        }

                                        break;
                                    }
                                }

                                // Offline traffic is checked with AutoSpotIncludeTaxi on its own.
                                if (doSwitch) {
                                    // check currently viewed aircraft
                                    foreach (AiAircraft ac in aiHandler.offlineTraffic) {
                                        if (ac.objectId == lastSelectedId) {
                                            if ((profile.AutoSpotPreferLanding &&
                                                 (ac.trafficState == TRAFFICSTATE.LANDING ||
                                                  ac.trafficState == TRAFFICSTATE.TOUCHDOWN_PREPARED ||
                                                  ac.trafficState == TRAFFICSTATE.TOUCHDOWN_SET)) ||
                                                (profile.AutoSpotIncludeTaxi &&
                                                 ac.trafficState == TRAFFICSTATE.TAXI_IN)
                                            ) {
                                                doSwitch = false;
                                            }

                                            break;
                                        }
                                    }
                                }

                                // One random grid row is tried per tick. It must be a different,
                                // unparked aircraft matching the preferred phase, or any phase
                                // when neither preference is set.
                                if (doSwitch && dataGridView1.Rows.Count > 0) {
                                    int iRandRow = rnd.Next(dataGridView1.Rows.Count);
                                    uint selId = (uint)dataGridView1.Rows[iRandRow].Cells[0].Value;
                                    AiAircraft selAc = aiHandler.getAiAircraft(selId);

                                    // do not select same aircraft and not parked ones!
                                    if (selAc != null &&
                                        selAc.objectId != lastSelectedId &&
                                        selAc.trafficState != TRAFFICSTATE.PARKED &&
                                        ((profile.AutoSpotPreferLanding && (
                                              selAc.trafficState == TRAFFICSTATE.LANDING ||
                                              selAc.trafficState == TRAFFICSTATE.TOUCHDOWN_PREPARED ||
                                              selAc.trafficState == TRAFFICSTATE.TOUCHDOWN_SET
                                          )) ||
                                         (profile.AutoSpotPreferTakeoff && selAc.trafficState == TRAFFICSTATE.TAKEOFF)
                                         || (!profile.AutoSpotPreferLanding && !profile.AutoSpotPreferTakeoff)
                                        )
                                       ) {
                                        // Helicopters are viewed through their chaser object.
                                        if (selAc.isHelicopter) {
                                            SwitchToAiView(selAc.chaserObjectId);
                                        }
                                        else {
                                            SwitchToAiView(selAc.objectId);
                                        }

                                        // This break is not inside a loop, so it leaves the
                                        // ONE_SECOND_LOOP case. After a switch, the rest of the
                                        // tick (create buffer, pruning, refresh, online intake and
                                        // sort) is skipped.
                                        break;
                                    }
                                }
                            }
                        }

                        // create aircrafts - good flights only
                        List<string> alreadyCreated = new List<string>();
                        // Create buffer. Entries that aiHandler already knows by icao24 are marked
                        // for removal. Removal is collected in alreadyCreated, because
                        // createAiBuffer cannot change while its Values are enumerated.
                        foreach (AiAircraft ac in createAiBuffer.Values) {
                            if (aiHandler.getAiAircraft(ac.icao24) != null) {
                                alreadyCreated.Add(ac.icao24);

                                if (Definitions.logCreates) {
                                    profile.logIt("already created: " + ac.title + " " + ac.callsign);
                                }

                                continue;
                            }


                            // lastCreate is stamped for each buffered entry that gets this far.
                            lastCreate = DateTime.Now;
                            if (!ac.requestCreate) {
                                if (ac.trafficState != TRAFFICSTATE.TAXI_LIVE) {
                                    ac.createCounter++;
                                    // Entries without requestCreate count ticks (except TAXI_LIVE)
                                    // and are marked after more than 3 · MainRefreshClock.
                                    // Example: 10 → marked on the 31st tick.
                                    if (ac.createCounter > (3 * profile.MainRefreshClock)) {
                                        alreadyCreated.Add(ac.icao24);
                                        if (Definitions.logCreates) {
                                            profile.logIt("createAc aborted: " + ac.title + " " + ac.callsign);
                                        }
                                    }
                                }

                                continue;
                            }

                            // request display name for the aircraft (FA)
                            if (ac.displayedType == null) {
                                if (Definitions.logCreates) {
                                    profile.logIt("createAc.displayedType == null");
                                }

                                if (!ac.liveryRequested) {
                                    ac.liveryRequested = true;
                                    if (Definitions.logCreates) {
                                        profile.logIt("!createAc.liveryRequested" + ac.title + " " + ac.callsign);
                                    }

                                    bool requested = false;
                                    try {
                                        if (profile.Datasource == DATASOURCE.OPENSKY) {
                                            if (profile.mode == OPERATION_MODE.TRY) {
                                                // get model from local db
                                                profile.GetModelFromDatabase(ac); // no problem... read locally
                                            }
                                            else {
                                                // get from online webservice
                                                requested = true;
                                                // Only one online type lookup runs at a time. Until
                                                // the worker finishes, further aircraft are left for
                                                // a later second with liveryRequested cleared.
                                                if (!backgroundWorkerRunning) {
                                                    // Only one worker runs at a time. If one is busy,
                                                    // liveryRequested is cleared so the next tick tries
                                                    // again. The worker gets the aircraft and a new
                                                    // client, and its completion goes to
                                                    // backgroundWorker1_RunWorkerCompleted.
                                                    OnlineTypeWorkerObject workerObject =
                                                        new OnlineTypeWorkerObject();
                                                    workerObject.createAc = ac;
                                                    workerObject.onlineClient = new OpenSkyClient();

                                                    BackgroundWorker backgroundWorker =
                                                        new BackgroundWorker();

                                                    backgroundWorker.DoWork +=
                                                        new DoWorkEventHandler(backgroundWorker1_DoWork);

                                                    backgroundWorker.RunWorkerCompleted +=
                                                        new RunWorkerCompletedEventHandler(
                                                            backgroundWorker1_RunWorkerCompleted);

                                                    // myBackWorkers keeps each started worker, and its
                                                    // count is shown in lbnumbw.
                                                    myBackWorkers.Add(backgroundWorker);

                                                    backgroundWorker.RunWorkerAsync(workerObject);

                                                    // only count real requests
                                                    if (profile.Datasource == DATASOURCE.FLIGHTAWARE) {
                                                        flightAwareCost += profile.FlightAwareFeeClass3;
                                                        labelCost.Text = "Current cost: $" +
                                                                         Math.Round(flightAwareCost, 2);
                                                    }
                                                }
                                                else {
                                                    ac.liveryRequested = false;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex) {
                                        profile.logIt(ex.Message);
                                    }

                                    // Without an online request the model comes from the icao24
                                    // assignment.
                                    if (!requested) {
                                        // proceed locally, no live data source
                                        Icao24Assignment modelAssignment =
                                            profile.GetModelForIcao24(ac.icao24);
                                        if (modelAssignment != null) {
                                            ac.displayedType = modelAssignment.typeIcao;
                                            ac.title = modelAssignment.title;
                                        }

                                        // Otherwise a default model is chosen by start altitude
                                        // and ground speed, with type "???", which the native
                                        // region later retries, and an airline found by callsign.
                                        if (ac.title == null) {
                                            ac.displayedType = "???";
                                            ac.title = profile.GetDefaultModel(ac.startLoc.Altitude,
                                                ac.startLoc.GroundSpeed);
                                            ac.airline = profile.GetAirlineForFlight(ac.callsign);
                                        }

                                        // Default models are dropped under RemoveDefault.
                                        // removedAi keeps the icao24 so the online intake below
                                        // does not create it again straight away. Dispatch
                                        // failures are recorded the same way.
                                        if (profile.RemoveDefault && ac.isDefaultModel) {
                                            alreadyCreated.Add(ac.icao24);
                                            removedAi.Add(ac.icao24);
                                            if (Definitions.logCreates) {
                                                profile.logIt("No defaults: " + ac.title + " " + ac.callsign);
                                            }
                                        }
                                        else if (!aiHandler.dispatchAiAircraft(ac)) {
                                            removedAi.Add(ac.icao24);
                                            alreadyCreated.Add(ac.icao24);
                                            if (Definitions.logCreates) {
                                                profile.logIt("couldn't dispatch 1: " + ac.title + " " +
                                                              ac.callsign);
                                            }
                                        }
                                    }
                                }
                            }
                            else {
                                // directly create aircraft
                                if (!ac.liveryRequested) {
                                    // Type already known: the model comes from the icao24
                                    // assignment, otherwise from the database, and the aircraft is
                                    // dispatched.
                                    ac.liveryRequested = true;
                                    if (Definitions.logCreates) {
                                        profile.logIt("Create directly");
                                    }

                                    // get model override
                                    Icao24Assignment modelAssignment =
                                        profile.GetModelForIcao24(ac.icao24);
                                    if (modelAssignment != null) {
                                        ac.displayedType = modelAssignment.typeIcao;
                                        ac.title = modelAssignment.title;
                                    }
                                    else {
                                        profile.GetModelFromDatabase(ac);
                                    }

                                    // A default model under RemoveDefault is skipped without being
                                    // marked. It stays in the buffer, but liveryRequested blocks
                                    // another attempt.
                                    if (profile.RemoveDefault && ac.isDefaultModel) {
                                        removedAi.Add(ac.icao24);
                                        continue;
                                    }

                                    if (!aiHandler.dispatchAiAircraft(ac)) {
                                        removedAi.Add(ac.icao24);
                                        alreadyCreated.Add(ac.icao24);
                                        if (Definitions.logCreates) {
                                            profile.logIt("couldn't dispatch 2: " + ac.title + " " +
                                                          ac.callsign);
                                        }
                                    }
                                }
                            }
                        }

                        // The status line shows the worker count, buffered creations and removed
                        // icao24 count.
                        lbnumbw.Text = myBackWorkers.Count + " " + createAiBuffer.Count + " " + removedAi.Count;

                        // delete only after completion of foreach loop (causes exceptions)
                        foreach (string icao24 in alreadyCreated) {
                            // Buffer entries are removed only after the loop has finished.
                            RemoveFromCreateBuffer(icao24, 2);
                        }

                        // A static aircraft is removed after ParkingTime, beyond 30 NM, when the
                        // user is within 300 ft on the ground (below 50 ft AGL), or with
                        // LowerAltitudeLimit when the user is above LowerAltitudeRange AGL. Its
                        // gate is freed.
                        foreach (AiAircraft ac in aiHandler.staticAircraft) {
                            double distance = GeoCalc.distanceFeet(userPosition, ac.startLoc);
                            DateTime tdStart = DateTime.Now;
                            TimeSpan tdsp = new TimeSpan(tdStart.Ticks - ac.parkTimestamp.Ticks);
                            if (tdsp.TotalMinutes > profile.ParkingTime || distance > (30 * Definitions.NmInFeet) ||
                                (distance < 300 && userPosition.AltAGL < 50) ||
                                (profile.LowerAltitudeLimit && userPosition.AltAGL > profile.LowerAltitudeRange)) {
                                simconnect.AIRemoveObject(ac.objectId, DATA_REQUESTS.NO_REQUEST);

                                if (ac.arrivalGate != null) {
                                    ac.arrivalGate.Occupied = false;
                                }

                                aiHandler.staticAircraft.Remove(ac);
                                // At most one per tick, because staticAircraft changes inside its
                                // foreach.
                                break;
                            }
                        }

                        // Offline traffic. Weather and weekday raise createProbalityNM, and a
                        // larger value gives a lower spawn chance. Helicopters are skipped above
                        // wind 50 or precipitation 3, military fixed-wing above wind 120, and
                        // others above wind 30 or precipitation 2. dayOfWeek 1 and 7 double the
                        // value.
                        foreach (AiAircraft ac in aiHandler.offlineTraffic) {
                            double createProbalityNM = 50000;

                            if (ac.trafficState == TRAFFICSTATE.OUTBOUND ||
                                ac.trafficState == TRAFFICSTATE.INBOUND) {
                                if (ac.isHelicopter) {
                                    if (conditions.windSpeed > 50 || conditions.precipRate > 3) {
                                        continue;
                                    }

                                    // night or bad weather
                                    if (conditions.visibility < 2000 || conditions.precipRate > 3) {
                                        createProbalityNM *= 2;
                                    }

                                    // weekend
                                    if ((ac.isMilitary) && ((conditions.dayOfWeek == 1) || (conditions.dayOfWeek == 7))) {
                                        createProbalityNM *= 2;
                                    }
                                }
                                else {
                                    if (ac.isMilitary) {
                                        if (conditions.windSpeed > 120) {
                                            continue;
                                        }

                                        // military weekend
                                        if ((conditions.dayOfWeek == 1) || (conditions.dayOfWeek == 7)) {
                                            createProbalityNM *= 2;
                                        }
                                    }
                                    else {
                                        if (conditions.windSpeed > 30 || conditions.precipRate > 2) {
                                            continue;
                                        }

                                        // reduce traffic on weekends
                                        if ((conditions.dayOfWeek == 1) || (conditions.dayOfWeek == 7)) {
                                            createProbalityNM *= 2;
                                        }
                                    }
                                }
                            }

                            // spawn outbounds
                            if (profile.AddOfflineTraffic &&
                                profile.OfflineTrafficPercent > 0 &&
                                ac.trafficState == TRAFFICSTATE.OUTBOUND) {
                                // Aircraft not yet created (0 or createId) are skipped.
                                if (ac.objectId == 0 || ac.objectId == Definitions.createId) {
                                    continue;
                                }

                                // especially require high percentage values for helipad flights
                                int createProbalityMinutes =
                                    Convert.ToInt32(createProbalityNM / profile.OfflineTrafficPercent);

                                // The spawn chance per tick is 5 in createProbalityMinutes, which
                                // is createProbalityNM / OfflineTrafficPercent, times 5 between
                                // 20:00 and 06:00 (localTime in seconds). Example: 50000 at 50 →
                                // 1000 → 0.5%. At night 5000 → 0.1%.
                                if (localTime < 6 * 3600 || localTime > 20 * 3600) // 8 p.m. till 6 a.m.
                                {
                                    createProbalityMinutes *= 5;
                                }

                                if (rnd.Next(createProbalityMinutes) < 5) {
                                    ac.trafficState = TRAFFICSTATE.ENROUTE;
                                    if (Definitions.logCreates) {
                                        Console.WriteLine("Dispatch offline outbound");
                                    }

                                    // replaceObject: a non-ATC aircraft is created at the
                                    // departure gate, on the ground when the gate altitude is 0.
                                    // The aircraft is queued before the call. Otherwise the
                                    // existing object goes through ToggleFreeze and is dispatched.
                                    if (ac.replaceObject) {
                                        SIMCONNECT_DATA_INITPOSITION initPos = new SIMCONNECT_DATA_INITPOSITION();
                                        initPos.Latitude = ac.departureGate.Point.Latitude;
                                        initPos.Longitude = ac.departureGate.Point.Longitude;
                                        initPos.Heading = ac.departureGate.Point.Heading;
                                        initPos.Altitude = ac.departureGate.Point.Altitude;
                                        if (initPos.Altitude == 0) {
                                            initPos.OnGround = 1;
                                        }
                                        else {
                                            initPos.OnGround = 0;
                                        }

                                        createAiFIFO.Enqueue(ac);
                                        simconnect.AICreateNonATCAircraft(ac.title,
                                            ac.callsign,
                                            initPos,
                                            DATA_REQUESTS.REPLACE_OFFLINE_AIRCRAFT);
                                    }
                                    else {
                                        ToggleFreeze(ac, false, false, true);

                                        aiHandler.DispatchOfflineTrafficOutbound(ac);
                                    }
                                }
                                else // remove aircraft out of range
                                {
                                    // An outbound that does not spawn is removed beyond 45 NM. The
                                    // break follows, because offlineTraffic changes.
                                    if (GeoCalc.distanceFeet(userPosition, ac.startLoc) >
                                        (45 * Definitions.NmInFeet)) {
                                        aiHandler.removeAI(ac.objectId);
                                        break;
                                    }
                                }
                            }

                            // Inbounds spawn with the same odds, move to LANDING and are
                            // dispatched.
                            if (profile.AddOfflineTraffic &&
                                profile.OfflineTrafficPercent > 0 &&
                                ac.trafficState == TRAFFICSTATE.INBOUND) {
                                // especially require high percentage values for helipad flights
                                int createProbalityMinutes =
                                    Convert.ToInt32(createProbalityNM / profile.OfflineTrafficPercent);

                                if (localTime < 6 * 3600 || localTime > 20 * 3600) // 8 p.m. till 6 a.m.
                                {
                                    createProbalityMinutes *= 5;
                                }

                                if (rnd.Next(createProbalityMinutes) < 5) {
                                    ac.trafficState = TRAFFICSTATE.LANDING;
                                    if (Definitions.logCreates) {
                                        Console.WriteLine("Dispatch offline inbound");
                                    }

                                    aiHandler.DispatchOfflineTrafficInbound(ac);
                                }
                            }

                            // Parked offline aircraft are removed after ParkingTime or beyond 45
                            // NM, one per tick.
                            if (ac.trafficState == TRAFFICSTATE.PARKED) {
                                DateTime tdStart = DateTime.Now;
                                TimeSpan tdsp = new TimeSpan(tdStart.Ticks - ac.parkTimestamp.Ticks);
                                if (tdsp.TotalMinutes > profile.ParkingTime) {
                                    aiHandler.removeAI(ac.objectId);
                                    break;
                                }

                                if (GeoCalc.distanceFeet(userPosition, ac.startLoc) > (45 * Definitions.NmInFeet)) {
                                    aiHandler.removeAI(ac.objectId);
                                    break;
                                }
                            }
                        }

                        // add helipads around user position
                        foreach (VirtualHelipad vPad in profile.offlineDB.virtualHelipads) {
                            // Virtual helipads within 30 NM that show a pad get one concrete
                            // object, created once (padObjectCreated). activePadObjects is filled
                            // by the CREATE_HELIPAD_OBJECT_DATA case.
                            if (GeoCalc.distanceFeet(userPosition, vPad.Node.Point) / Definitions.NmInFeet < 30) // add
                            {
                                // in range and not added
                                if (vPad.Node.showPadObject && !vPad.Node.padObjectCreated) {
                                    vPad.Node.padObjectCreated = true;
                                    SIMCONNECT_DATA_INITPOSITION initPos = new SIMCONNECT_DATA_INITPOSITION();
                                    initPos.Latitude = vPad.Node.Point.Latitude;
                                    initPos.Longitude = vPad.Node.Point.Longitude;
                                    initPos.Heading = vPad.Node.Point.Heading;
                                    initPos.Altitude = vPad.Node.Point.Altitude;
                                    initPos.OnGround = 1;
                                    simconnect.AICreateSimulatedObject("LLTX_Helipad_Concrete",
                                        initPos,
                                        DATA_REQUESTS.CREATE_HELIPAD_OBJECT);
                                }
                            }
                        }

                        // out of range => be removed
                        List<VirtualHelipad> removeVpads = new List<VirtualHelipad>();
                        // Pads beyond 45 NM are removed, and padObjectCreated is cleared for the
                        // entry with the same coordinates so the pad can be created again. The gap
                        // between 30 and 45 NM keeps a pad from being created and removed on
                        // alternate ticks.
                        foreach (VirtualHelipad vPad2 in activePadObjects) {
                            if (GeoCalc.distanceFeet(userPosition, vPad2.Node.Point) / Definitions.NmInFeet > 45) {
                                removeVpads.Add(vPad2);
                                simconnect.AIRemoveObject(vPad2.objectId, DATA_REQUESTS.REQUEST_GENERIC_REMOVE);

                                // be refreshed over outb/inb
                                foreach (VirtualHelipad vPad3 in profile.offlineDB.virtualHelipads) {
                                    if (vPad2.latitude == vPad3.latitude && vPad2.longitude == vPad3.longitude) {
                                        vPad3.Node.padObjectCreated = false;
                                        break;
                                    }
                                }
                            }
                        }

                        // iteration cancelling and dependent remove in macro not possible..
                        foreach (VirtualHelipad vPad2 in removeVpads) {
                            // Removal from activePadObjects happens after the loop.
                            activePadObjects.Remove(vPad2);
                        }

                        // Runs every MainRefreshClock + 1 ticks. Example: 10 → ticks 0, 11, 22. It
                        // prepares the online update and hands over the user position, fills
                        // offline traffic and static aircraft for airports in range, adds virtual
                        // pads, and drops one airport map beyond 45 NM.
                        if (cycleCounter == 0) {
                            if (profile.Datasource != DATASOURCE.NONE) {
                                PrepareForUpdate();
                                _userPosition.Enqueue(userPosition);
                            }

                            if (profile.AddStaticAircraft || profile.AddOfflineTraffic) {
                                // get data bases for given ICAOs
                                List<string> icaos = profile.rwDB.GetAirportsInRange(userPosition, 30);
                                foreach (string icao in icaos) {
                                    if (profile.AddOfflineTraffic) {
                                        DispatchOfflineTraffic(GetAirportMap(
                                            icao));
                                    }

                                    if (profile.AddStaticAircraft) {
                                        PopulateAirportMap(GetAirportMap(icao));
                                    }
                                }

                                PopulateVirtualPads(profile.GetVirtualHelipadsInRange(userPosition,
                                    0,
                                    30,
                                    null));
                            }

                            // remove too far airports
                            foreach (Database.Map map in airportMaps.Values) {
                                // One map per cycle, because airportMaps changes inside its
                                // foreach.
                                double distance = GeoCalc.distanceFeet(userPosition, map.Location);
                                if (distance > 45 * Definitions.NmInFeet) {
                                    airportMaps.Remove(map.icao);
                                    break;
                                }
                            }
                        }

                        // The counter wraps after MainRefreshClock.
                        cycleCounter++;
                        if (cycleCounter > profile.MainRefreshClock) {
                            cycleCounter = 0;
                        }

                        try {
                            // transfer queue into list
                            List<OnlineAircraft> acs = new List<OnlineAircraft>();
                            // Online intake: the concurrent queue is drained into a list first.
                            while (_aircraftList.TryDequeue(out OnlineAircraft onlineAircraft)) {
                                acs.Add(onlineAircraft);
                            }

                            if (acs.Count > 0) {
                                int numICs = acs.Count;
                                numAircraft = acs.Count;

                                // FLIGHTAWARE cost: one class-2 fee per batch, plus one per
                                // further full 15 aircraft beyond the first 15. Example: 45 → (45
                                // − 15) / 15 = 2 extra fees. 20 → 0.
                                if (profile.Datasource == DATASOURCE.FLIGHTAWARE) {
                                    flightAwareCost += profile.FlightAwareFeeClass2;
                                    if (numICs > 15)
                                    {
                                        numICs = (numICs - 15) / 15;
                                        flightAwareCost += profile.FlightAwareFeeClass2 * numICs;
                                    }

                                    labelCost.Text = "Current cost: $" + Math.Round(flightAwareCost, 2);
                                }

                                for (int i = 0; i < acs.Count; i++) {
                                    if (Definitions.logCreates) {
                                        profile.logIt("ola 1: " + acs[i].ToString());
                                    }

                                    // The altitude is corrected by the QNH pressure correction and
                                    // rounded. Negative results become 0, and 0 marks the aircraft
                                    // as on the ground.
                                    acs[i].position.Altitude = Math.Round(acs[i].position.Altitude +
                                        Definitions.Instance.GetPressureAltCorrectionQnh());
                                    if (acs[i].position.Altitude < 0) {
                                        acs[i].position.Altitude = 0; // remove invisible flying aircraft under 0 ASL
                                    }

                                    if (acs[i].position.Altitude == 0) {
                                        acs[i].position.OnGround = 1;
                                    }

                                    // altitude limit optional exceeded? remove
                                    if (profile.LowerAltitudeLimit &&
                                        acs[i].position.Altitude <
                                        (userPosition.Altitude - profile.LowerAltitudeRange)) {
                                        continue;
                                    }

                                    // Unknown aircraft are skipped if they were deleted. If they
                                    // were removed earlier, they are readmitted only above
                                    // AglLimit and climbing.
                                    AiAircraft createAc = aiHandler.getAiAircraft(acs[i].icao24);
                                    if (createAc == null) // create if new and actual
                                    {
                                        if (deletedAi.Contains(acs[i].icao24)) {
                                            if (Definitions.logCreates) {
                                                profile.logIt("was deleted");
                                            }

                                            continue;
                                        }

                                        // Aircraft that stay in removedAi wait until the removal
                                        // is complete.
                                        if (removedAi.Contains(acs[i].icao24)) {
                                            // new: due the new qnh correction this can happen
                                            // double check: alreadyCreated was proper reported RealTraffic

                                            if (acs[i].position.Altitude > profile.AglLimit &&
                                                acs[i].position.VerticalSpeed > 0) {
                                                if (Definitions.logCreates) {
                                                    profile.logIt("to remove");
                                                }

                                                removedAi.Remove(acs[i].icao24);
                                            }
                                            else {
                                                if (Definitions.logCreates) {
                                                    profile.logIt("wait for removal");
                                                }

                                                continue;
                                            }
                                        }

                                        if (!createAiBuffer.TryGetValue(acs[i].icao24,
                                                out AiAircraft aiAircraft)) // new ones in refresh process
                                        {
                                            if (Definitions.logCreates) {
                                                profile.logIt("not in create buffer");
                                            }

                                            // New entries: SIMAI always creates. Otherwise the
                                            // aircraft must be at AglLimit or above, and either
                                            // LiveTakeOff is set or it is above 400.
                                            bool create = false;
                                            if (profile.mode == OPERATION_MODE.SIMAI) {
                                                create = true;
                                            }
                                            else if (acs[i].position.Altitude >= profile.AglLimit) // no ground traffic
                                            {
                                                if (profile.LiveTakeOff || acs[i].position.Altitude > 400) {
                                                    create = true;
                                                }
                                            }

                                            if (create) {
                                                // add aircraft with initial waypoint
                                                aiAircraft = aiHandler.GetNewAiAircraft(AiHandler.AI_REC_WP,
                                                    acs[i].position,
                                                    acs[i].callsign,
                                                    acs[i].icao24,
                                                    acs[i].type,
                                                    acs[i].airlineCode,
                                                    acs[i].flightNumber);

                                                if (aiAircraft != null) {
                                                    // rest is done in AddWaypoint()

                                                    aiAircraft.AddWaypoint(acs[i]);

                                                    if (Definitions.logCreates) {
                                                        profile.logIt("got newAc " + acs[i].icao24 + ", " +
                                                                      acs[i].type + ", " + aiAircraft.trafficState);
                                                    }

                                                    AddToCreateBuffer(aiAircraft);
                                                }
                                            }
                                            else {
                                                if (Definitions.logCreates) {
                                                    profile.logIt("irrelevat newAc " + acs[i].callsign + ", " +
                                                                  acs[i].type);
                                                }
                                            }
                                        }
                                        else {
                                            // already added in recreate/update
                                            if (profile.mode == OPERATION_MODE.TRY) {
                                                // In TRY mode a buffered entry gets requestCreate
                                                // once AddWaypoint accepts a point, except
                                                // TAXI_LIVE. Other modes set requestCreate straight
                                                // away.
                                                if (aiAircraft.AddWaypoint(acs[i])) {
                                                    if (Definitions.logCreates) {
                                                        profile.logIt("nwp: " + aiAircraft.callsign + ", " +
                                                                      aiAircraft.trafficState);
                                                    }

                                                    if (aiAircraft.trafficState != TRAFFICSTATE.TAXI_LIVE) {
                                                        aiAircraft.requestCreate = true;
                                                    }
                                                }
                                            }
                                            else {
                                                aiAircraft.requestCreate = true;
                                            }
                                        }
                                    }
                                    // update and refresh if necessary
                                    else {
                                        // Known aircraft: realWorldLoc is copied. TRY adds the
                                        // waypoint.
                                        createAc.realWorldLoc = acs[i].position.clone();

                                        if (profile.mode == OPERATION_MODE.TRY) {
                                            // add new waypoints in update method
                                            if (Definitions.logCreates) {
                                                profile.logIt("update waypoint");
                                            }

                                            createAc.AddWaypoint(acs[i]);
                                        }
                                        else {
                                            // is due it's only a update value the most source of broken ai aircraft...
                                            // refresh after bad static update detected
                                            if (profile.Datasource == DATASOURCE.REALTRAFFIC &&
                                                createAc.RefreshData(acs[i])) {
                                                // With REALTRAFFIC, RefreshData decides whether the
                                                // aircraft is refreshed. Otherwise lastUpdate is
                                                // stamped.
                                                if (Definitions.logCreates) {
                                                    profile.logIt("aircraft refresh: " + createAc.callsign);
                                                }

                                                RefreshAircraft(createAc.objectId);
                                            }
                                            else {
                                                createAc.lastUpdate = DateTime.Now;
                                            }
                                        }
                                    }
                                }
                            }

                            // cleanup obsolete aircraft
                            if (profile.mode == OPERATION_MODE.TRY) {
                                // RemoveObsolete only runs in TRY mode.
                                RemoveObsolete();
                            }
                        }
                        catch (Exception ex) {
                            // generalized exception to proper catch some unexpected ones...
                            MessageBox.Show("Webservice-Error: " + ex.Message);
                            // Any failure during the intake shows a message box, is logged and
                            // disconnects.
                            profile.logIt(ex.Message);
                            profile.logIt(ex.StackTrace);
                            buttonDisconnect_Click(null, null);
                        }

                        triggerDataCollection = DateTime.Now;

                        // resort
                        if (!profile.SuspendRefresh) {
                            // Unless SuspendRefresh is set, the grid is sorted again by its
                            // current column and direction.
                            DataGridViewColumn newColumn = dataGridView1.SortedColumn;
                            if (newColumn != null) {
                                ListSortDirection direction =
                                    dataGridView1.SortOrder == SortOrder.Ascending
                                        ? System.ComponentModel.ListSortDirection.Ascending
                                        : System.ComponentModel.ListSortDirection.Descending;
                                dataGridView1.Sort(newColumn, direction);
                            }
                        }

                        break;
                    }
                    case DATA_REQUESTS.REQUEST_AC_DATA: {
                        // check model name for "airliner" = remove! NOT POSSIBLE, remove aircraft broke (de-) selection 
                        acStruct aircraftData = (acStruct)data.dwData[0];

                        // can be null => empty...
                        aircraftName.title = aircraftData.title ?? "";
                        aircraftName.category = aircraftData.category ?? "";

                        // The config file is looked up next to airFile: aircraft.cfg first,
                        // otherwise sim.cfg. With neither, the AI view is disabled.
                        FileInfo fi = new FileInfo(airFile);
                        String testCfg = Path.Combine(fi.DirectoryName, "aircraft.cfg");
                        if (!File.Exists(testCfg)) {
                            testCfg = Path.Combine(fi.DirectoryName, "sim.cfg");
                        }

                        if (File.Exists(testCfg)) {
                            ReadNewCfg(testCfg);
                        }
                        else {
                            disableAiView = true;
                        }

                        break;
                    }
                    case DATA_REQUESTS.REQUEST_TIME: {
                        currentLocation = "REQUEST_TIME";

                        timeStruct timeResults = (timeStruct)data.dwData[0];

                        simTime.time = timeResults.time;
                        simTime.dayOfYear = timeResults.dayOfYear;
                        simTime.year = timeResults.year;
                        simTime.offset = timeResults.offset;

                        // localTime is seconds since local midnight, wrapped into one day.
                        // Example: time 3600, offset 7200 → −3600 → 82800.
                        localTime = Convert.ToInt32(timeResults.time - timeResults.offset);
                        if (localTime < 0) {
                            localTime = 86400 + localTime;
                        }

                        if (localTime > 86400) {
                            localTime -= 86400;
                        }

                        break;
                    }
                    case DATA_REQUESTS.REQUEST_EXIT_OPEN: {
                        currentLocation = "REQUEST_EXIT_OPEN";

                        exitStruct exits = (exitStruct)data.dwData[0];

                        // Each exit reported as closed (0) is toggled with its index 1–4.
                        if (exits.exitOpen_0 == 0) {
                            simconnect.TransmitClientEvent(data.dwObjectID,
                                EVENTS.TOGGLE_AIRCRAFT_EXIT,
                                1,
                                NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                        }

                        if (exits.exitOpen_1 == 0) {
                            simconnect.TransmitClientEvent(data.dwObjectID,
                                EVENTS.TOGGLE_AIRCRAFT_EXIT,
                                2,
                                NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                        }

                        if (exits.exitOpen_2 == 0) {
                            simconnect.TransmitClientEvent(data.dwObjectID,
                                EVENTS.TOGGLE_AIRCRAFT_EXIT,
                                3,
                                NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                        }

                        if (exits.exitOpen_3 == 0) {
                            simconnect.TransmitClientEvent(data.dwObjectID,
                                EVENTS.TOGGLE_AIRCRAFT_EXIT,
                                4,
                                NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                                SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                        }

                        break;
                    }
                    case DATA_REQUESTS.REQUEST_PARKED_AIRCRAFT_DATA:
                    case DATA_REQUESTS.REQUEST_STATIC_AIRCRAFT_DATA: {

                        // PARKED and STATIC data replies: the pending aircraft is taken from
                        // GetDataPool by object id and given an object id and CreateTimestamp.
                        checkObjectStruct checkData = (checkObjectStruct)data.dwData[0];

                        // An aircraft found here is taken out of GetDataPool, so a repeated reply
                        // finds nothing and removes its object.
                        AiAircraft ac = GetDataPool[data.dwObjectID];

                        if (ac != null) {
                            GetDataPool.Remove(data.dwObjectID);

                            ac.objectId = data.dwObjectID;
                            ac.CreateTimestamp = DateTime.Now;

                            Database.Map map = GetAirportMap(ac.landOnIcao);
                            if (map != null) {
                                Database.Node gate = map.GetClosestGate(map.Location, userPosition,
                                    checkData.wingSpan * Definitions.FeetInMeters, ac.atcAirline, false, false,
                                    ac.isCargoPlane);
                                if (gate != null) {
                                    ac.arrivalGate = gate;
                                    gate.Occupied = true;
                                    gate.OccupiedById = ac.objectId;

                                    // next if static
                                    if (data.dwRequestID == (uint)DATA_REQUESTS.REQUEST_STATIC_AIRCRAFT_DATA) {
                                        gate.Static = true;
                                    }

                                    // The gate comes from GetClosestGate around the airport
                                    // Location, for this wingspan and airline. The aircraft is
                                    // moved to its parking point, startLoc is set and the aircraft
                                    // is made static.
                                    GeoLocation test = GetParkingPoint(gate, checkData.wingSpan * Definitions.FeetInMeters,
                                        checkData.pushbackOffsetZ); // near parking poslocation

                                    MoveToParkingPoint(ac.objectId, gate, test);

                                    ac.startLoc = gate.Point.clone();
                                    aiHandler.MakeAiStatic(ac);

                                    return;
                                }
                            }
                        }

                        // ate all: remove aircraft
                        simconnect.AIRemoveObject(data.dwObjectID, DATA_REQUESTS.REQUEST_GENERIC_REMOVE);

                        // Without a map or a gate the object is removed, as the log lines record.
                        if (Definitions.logCreates) {
                            if (data.dwRequestID == (uint)DATA_REQUESTS.REQUEST_STATIC_AIRCRAFT_DATA) {
                                Console.WriteLine("Static removed");
                            }

                            if (data.dwRequestID == (uint)DATA_REQUESTS.REQUEST_PARKED_AIRCRAFT_DATA) {
                                Console.WriteLine("Parked removed");
                            }
                        }

                        break;
                    }
                    case DATA_REQUESTS.REQUEST_OFFLINE_ENROUTE_AIRCRAFT_DATA: {

                        // Offline enroute reply: binds the object and records staticCgToGround and
                        // staticPitch.
                        aiDataStruct checkData2 = (aiDataStruct)data.dwData[0];
                        AiAircraft ac2 = GetDataPool[data.dwObjectID];

                        if (ac2 != null) {
                            GetDataPool.Remove(data.dwObjectID);

                            ac2.objectId = data.dwObjectID;
                            ac2.CreateTimestamp = DateTime.Now;
                            ac2.staticCgToGround = checkData2.staticCgToGround;
                            ac2.staticPitch = checkData2.staticPitch;

                            if (Definitions.logCreates) {
                                Console.WriteLine("Created offline landing " + ac2.callsign);
                            }

                            // With UseSimHeliFlightModel, data comes in the OFFLINE_AI_DATA_BASE
                            // family at SECOND. The base and offset are set before
                            // boundDataRequest() is called. An offset of -1 means none was free,
                            // and then no request is made.
                            if (profile.UseSimHeliFlightModel) {
                                int free = aiHandler.GetFreeOfflineDataRequestOffset();
                                if (free != -1) {
                                    ac2.baseDataRequest = DATA_REQUESTS.OFFLINE_AI_DATA_BASE;
                                    ac2.dataRequestOffset = free;
                                    simconnect.RequestDataOnSimObject(ac2.boundDataRequest(),
                                        DEFINITIONS.AI_DATASTRUCT,
                                        ac2.objectId,
                                        SIMCONNECT_PERIOD.SECOND,
                                        0, 0, 0, 0);
                                    ac2.boundDefinition = DEFINITIONS.AI_DATASTRUCT;
                                }

                                // Helicopters also get prepareFreeze and AGL waypoints, with
                                // speeds of 90 replaced by maxMach.
                                if (ac2.isHelicopter) {
                                    // prepare freeze of helicopters to avoid jolts
                                    ac2.prepareFreeze = true;

                                    // convert waypoint walking to AGL
                                    foreach (GeoLocation loc in ac2.aifp.waypoints) {
                                        if (loc.AirSpeed == 90) {
                                            loc.AirSpeed = checkData2.maxMach;
                                        }
                                    }

                                    aiHandler.ChangeFlightplanIntoWpListAGL(ac2);
                                }
                            }
                            else {
                                // Without UseSimHeliFlightModel, helicopters go to
                                // FSX_HELO_DATA_BASE at VISUAL_FRAME, and others to
                                // OFFLINE_AI_DATA_BASE at SECOND.
                                if (ac2.isHelicopter) {
                                    int free = aiHandler.GetFreeFsxHeloDataRequestOffset();
                                    if (free != -1) {
                                        ac2.baseDataRequest = DATA_REQUESTS.FSX_HELO_DATA_BASE;
                                        ac2.dataRequestOffset = free;
                                        ac2.boundDefinition = DEFINITIONS.AI_DATASTRUCT;
                                        simconnect.RequestDataOnSimObject(ac2.boundDataRequest(),
                                            DEFINITIONS.AI_DATASTRUCT,
                                            ac2.objectId,
                                            SIMCONNECT_PERIOD.VISUAL_FRAME,
                                            0,
                                            0,
                                            0,
                                            0);
                                    }
                                }
                                else {
                                    int free = aiHandler.GetFreeOfflineDataRequestOffset();
                                    if (free != -1) {
                                        ac2.baseDataRequest = DATA_REQUESTS.OFFLINE_AI_DATA_BASE;
                                        ac2.dataRequestOffset = free;
                                        simconnect.RequestDataOnSimObject(ac2.boundDataRequest(),
                                            DEFINITIONS.AI_DATASTRUCT,
                                            ac2.objectId,
                                            SIMCONNECT_PERIOD.SECOND,
                                            0, 0, 0, 0);
                                        ac2.boundDefinition = DEFINITIONS.AI_DATASTRUCT;
                                    }
                                }
                            }
                        }

                        break;
                    }
                    case DATA_REQUESTS.REPLACE_OFFLINE_AIRCRAFT_DATA: {

                        aiDataStruct checkData3 = (aiDataStruct)data.dwData[0];
                        // Replacement reply for a replaceObject spawn.
                        AiAircraft ac3 = GetDataPool[data.dwObjectID];

                        if (ac3 != null) {
                            GetDataPool.Remove(data.dwObjectID);

                            // The old object is removed while ac3.objectId still holds its id.
                            // Only then is the new id stored.
                            simconnect.AIRemoveObject(ac3.objectId, DATA_REQUESTS.REQUEST_GENERIC_REMOVE);

                            ac3.objectId = data.dwObjectID;
                            ac3.staticCgToGround = checkData3.staticCgToGround;
                            ac3.staticPitch = checkData3.staticPitch;

                            ac3.CreateTimestamp = DateTime.Now;

                            // UseSimHeliFlightModel switches to slide mode before the outbound is
                            // dispatched.
                            if (profile.UseSimHeliFlightModel) {
                                ToggleFreeze(ac3, true, true, false); // turn to slide mode to avoid jolts
                            }

                            aiHandler.DispatchOfflineTrafficOutbound(ac3);
                        }

                        break;
                    }
                    case DATA_REQUESTS.REQUEST_OFFLINE_AIRCRAFT_DATA: {

                        aiDataStruct checkData4 = (aiDataStruct)data.dwData[0];
                        AiAircraft ac4 = GetDataPool[data.dwObjectID];

                        if (ac4 != null) {
                            GetDataPool.Remove(data.dwObjectID);

                            // Simple objects are listed as static.
                            if (ac4.isSimpleObject && !staticAIObjectIds.Contains(data.dwObjectID)) {
                                staticAIObjectIds.Add(data.dwObjectID);
                            }

                            ac4.objectId = data.dwObjectID;
                            ac4.CreateTimestamp = DateTime.Now;
                            ac4.staticCgToGround = checkData4.staticCgToGround;
                            ac4.staticPitch = checkData4.staticPitch;

                            // rename military aircraft only!
                            if (ac4.isMilitary) {
                                nameStruct nameData = new nameStruct();
                                nameData.atcId = ac4.callsign;
                                if (ac4.isMilitary) {
                                    nameData.atcAirline = "AIR FORCE";
                                }
                                else {
                                    nameData.atcAirline = "";
                                }

                                nameData.flightNumber = ac4.flightnumber;
                                simconnect.SetDataOnSimObject(DEFINITIONS.ACNAME,
                                    ac4.objectId,
                                    SIMCONNECT_DATA_SET_FLAG.DEFAULT,
                                    nameData);
                            }

                            // replaceObject aircraft are frozen and wait for their spawn in
                            // ONE_SECOND_LOOP.
                            if (ac4.replaceObject) {
                                ToggleFreeze(ac4, true, true, true);
                                return;
                            }

                            // sim heli flight model mantra
                            ToggleFreeze(ac4, false, false, true);

                            // Parked aircraft stop after ToggleFreeze.
                            if (ac4.trafficState == TRAFFICSTATE.PARKED) {
                                return;
                            }

                            // The gate lookup uses the map for the first four characters of
                            // fromICAO. A helicopter takes the helipad closest to its departure
                            // gate. Otherwise, or if there is none, the closest gate around the
                            // airport Location is used. Once a map exists the case returns,
                            // whether or not a gate was found.
                            int offset = 4;
                            if (ac4.fromICAO.Length < 4) {
                                offset = ac4.fromICAO.Length;
                            }

                            Database.Map map = GetAirportMap(ac4.fromICAO.Substring(0, offset));
                            if (map != null) {
                                Database.Node gate = null;
                                if (ac4.isHelicopter) {
                                    gate = map.GetClosestHelipad(ac4.departureGate.Point);
                                }

                                if (gate == null) {
                                    gate = map.GetClosestGate(map.Location, userPosition,
                                        checkData4.wingSpan * Definitions.FeetInMeters, ac4.atcAirline, false, false,
                                        ac4.isCargoPlane);
                                }

                                if (gate != null) {
                                    ac4.departureGate = gate;
                                    ac4.startLoc = gate.Point.clone();
                                    gate.Occupied = true;
                                    gate.OccupiedById = ac4.objectId;
                                }

                                return;
                            }

                            // Without a map, an outbound or inbound keeps and claims its existing
                            // gate.
                            if (ac4.trafficState == TRAFFICSTATE.OUTBOUND && ac4.departureGate != null) {
                                ac4.departureGate.Occupied = true;
                                ac4.departureGate.OccupiedById = ac4.objectId;
                                return;
                            }

                            if (ac4.trafficState == TRAFFICSTATE.INBOUND && ac4.arrivalGate != null) {
                                ac4.arrivalGate.Occupied = true;
                                ac4.arrivalGate.OccupiedById = ac4.objectId;
                                return;
                            }

                            // remove Aircraft if everything else failed
                            if (Definitions.logCreates) {
                                Console.WriteLine("Offline removed");
                            }

                            // Anything else is removed.
                            aiHandler.removeAI(data.dwObjectID);
                        }

                        break;
                    }
                    case DATA_REQUESTS.CREATE_HELIPAD_OBJECT_DATA: {

                        repositionStruct checkData5 = (repositionStruct)data.dwData[0];

                        // The created pad is recorded with its coordinates. ONE_SECOND_LOOP later
                        // matches it to virtualHelipads by these coordinates.
                        VirtualHelipad vPad = new VirtualHelipad();
                        vPad.objectId = data.dwObjectID;
                        vPad.latitude = checkData5.latitude;
                        vPad.longitude = checkData5.longitude;

                        activePadObjects.Add(vPad);

                        break;
                    }
                    case DATA_REQUESTS.REQUEST_OBJECT_CHECK: {
                        // Object check. A known viewable object still reporting "init" is dropped
                        // from the list, unless its title is "Melbetra Helicopter Chaser", and the
                        // case returns.
                        checkObjectStruct checkData6 = (checkObjectStruct)data.dwData[0];

                        // known icao address: already in check
                        if (viewableAIObjectIds.Contains(data.dwObjectID)) {
                            // early removal of invalid arrived Aircraft
                            if (checkData6.trafficState.ToLower().Equals("init") &&
                                !checkData6.title.Equals("Melbetra Helicopter Chaser")) {
                                viewableAIObjectIds.Remove(data.dwObjectID);
                            }

                            if (Definitions.logCreates) {
                                profile.logIt("objverify <" + checkData6.atcId + "> <" + checkData6.trafficState +
                                              "> <" + checkData6.fromIcao + "> <" + checkData6.category + ">");
                            }

                            return;
                        }

                        if (Definitions.logCreates) {
                            profile.logIt(DateTime.Now.ToString("HH:mm:ss") + ";AD;" + data.dwObjectID + ";" +
                                          checkData6.title);
                        }

                        // New objects: only non-user airplanes are handled. They are added as
                        // viewable unless static.
                        if (checkData6.isUserSim == 0 && checkData6.category != null &&
                            checkData6.category.ToUpper().Equals("AIRPLANE")) {
                            if (Definitions.logCreates) {
                                profile.logIt("objadd <" + checkData6.atcId + "> <" + checkData6.trafficState +
                                              "> <" + checkData6.fromIcao + "> <" + checkData6.category + ">");
                            }

                            if (!staticAIObjectIds.Contains(data.dwObjectID) &&
                                !viewableAIObjectIds.Contains(data.dwObjectID)) {
                                // workaround => consider both...
                                viewableAIObjectIds.Add(data.dwObjectID);
                            }

                            // verify
                            if (checkData6.trafficState.ToLower().Equals("init")) {
                                // Objects still in "init" are queued and checked again on the next
                                // USER_DATA_LOOP reply.
                                verifyAIObjectIds.Enqueue(data.dwObjectID);
                            }

                            // special patch routine for simAI taxiing route completion
                            if (this.profile.mode == OPERATION_MODE.SIMAI && checkData6.altAGL < 100) {
                                // SIMAI mode below 100 ft AGL: a known aircraft Schueler claims
                                // the first gate within 100 ft in any map.
                                AiAircraft Schueler = aiHandler.getAiAircraft(data.dwObjectID);

                                if (Schueler != null) {
                                    GeoLocation beschluss = new GeoLocation(checkData6.latitude, checkData6.longitude);
                                    foreach (Database.Map map in airportMaps.Values) {
                                        foreach (Database.Node gate in map.Gates) {
                                            // At an occupied Static gate, the static aircraft
                                            // parked there for another object is removed first.
                                            if (GeoCalc.distanceFeet(gate.Point, beschluss) < 100) {
                                                if (gate.Occupied && gate.Static) {
                                                    foreach (AiAircraft parker in aiHandler.staticAircraft) {
                                                        if (parker.arrivalGate == gate &&
                                                            gate.OccupiedById != data.dwObjectID) {
                                                            gate.Occupied = false;
                                                            gate.Static = false;
                                                            simconnect.AIRemoveObject(parker.objectId,
                                                                DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
                                                            aiHandler.staticAircraft.Remove(parker);
                                                            break;
                                                        }
                                                    }
                                                }

                                                // Static is cleared and the case returns after the
                                                // first gate.
                                                Schueler.arrivalGate = gate;
                                                gate.Occupied = true;
                                                gate.OccupiedById = Schueler.objectId;
                                                gate.Static = false;
                                                return;
                                            }
                                        }
                                    }
                                }
                                else {
                                    if (Definitions.logCreates) {
                                        profile.logIt("Not initialized");
                                    }

                                    // remove frozen gate
                                    GeoLocation nichtSchueler = new GeoLocation(checkData6.latitude, checkData6.longitude);
                                    // No AiAircraft for this object: the first static aircraft
                                    // whose arrival gate lies within 100 ft of nichtSchueler is
                                    // removed, and that gate's Static mark is cleared.
                                    foreach (AiAircraft parker in aiHandler.staticAircraft) {
                                        if (GeoCalc.distanceFeet(nichtSchueler, parker.arrivalGate.Point) < 100) {
                                            parker.arrivalGate.Static = false;
                                            simconnect.AIRemoveObject(parker.objectId,
                                                DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
                                            aiHandler.staticAircraft.Remove(parker);
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        break;
                    }
                    default:
                        // Unhandled IDs are only logged.
                        profile.logIt("Unknown request ID: " + data.dwRequestID);
                        break;
                }
                #endregion
            }
            catch (Exception ex) {
                // block each rough error
                profile.logIt("simconnect_OnRecvSimobjectData " + currentLocation + " EXCEPTION!");
                // A stack trace through InteropServices.Marshal triggers a disconnect. Other
                // exceptions are only logged, and the next reply is handled normally.
                profile.logIt("last comm: " + lastCommand);
                profile.logIt(ex.GetType().ToString());
                profile.logIt(ex.Message);
                profile.logIt(ex.StackTrace);

                // if external SimConnect connection closed: shutdown
                if (ex.StackTrace.Contains("InteropServices.Marshal")) {
                    // dirty but working call
                    buttonDisconnect_Click(null, null);
                }
            }
        }
    }
}
