/*
 * Handles every SimConnect object-data record for the main dialog in one callback and routes each
 * one by its request ID. IDs 1000–2999 carry native AI aircraft, 3000–5999 offline traffic,
 * 6000–6999 helicopters steered through a slewed chaser object, and 7000–7999 the chaser
 * positions. Any other ID is matched to a named DATA_REQUESTS case. Each AI branch copies the
 * record into the aircraft's currentLoc, then moves the aircraft through TRAFFICSTATE stages such
 * as taxi, hold, landing, hover, parking and recreation as a static object, sending the matching
 * SimConnect events or data. The user-data, time and one-second cases maintain the shared state
 * the AI branches read: userPosition, fps, localTime, the create buffer, gate occupancy in the
 * airport maps, and the static and offline lists. Several stages finish only when a later reply
 * arrives, at which point the aircraft is looked up in GetDataPool under the new object ID.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;

using BellaRia.Database;
using BellaRia.OfflineTraffic;

using LockheedMartin.Prepar3D.SimConnect;

namespace BellaRia {
	public partial class MainDialog : Form {
		/// <summary>
		/// Many branches return right after changing an aircraft's state, so the remaining checks
		/// for that aircraft wait until its next record arrives.
		/// </summary>
		private void simconnect_OnRecvSimobjectData(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data) {
			// While the sim is paused, every record is dropped before any work starts, including
			// the user-position update.
			if (SimPaused) return;
			// step names the branch being worked on, and the outer catch writes it to the log so
			// an exception can be traced back to its branch.
			string step = "root";
			string step2 = "";
			try
			{
				// Request IDs 1000–2999 are per-aircraft data requests for native AI. dwObjectID
				// is the simulator object of the aircraft, and it is also the key into aiHandler.
				if (data.dwRequestID >= 1000u && data.dwRequestID <= 2999u)
				{
					step = "NATIVE_AI_DATA";

					// dwData is an object array whose first element is the record laid out as
					// aiDataStruct. The record is stored in the shared field aips, which the rest
					// of this branch reads.
					aips = (aiDataStruct)((object[])data.dwData)[0];
					uint key = data.dwObjectID;
					// Records for objects that aiHandler does not know are ignored completely.
					AiAircraft ac = aiHandler.getAiAircraft(key);
					if (ac != null)
					{
						// The first record builds currentLoc. Later records overwrite its fields
						// in place, converting the heading from radians to degrees.
						if (ac.currentLoc == null) ac.currentLoc = new GeoLocation(aips.latitude, aips.longitude, aips.altitude, aips.pitch, aips.bank, aips.heading, aips.speed);
						else
						{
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

						// With the lower limit on, an aircraft more than LowerAltitudeRange below
						// the user's altitude is removed. For example, with the user at 10000 and
						// a range of 3000, an AI at 6500 is removed and one at 7500 is kept.
						if (profile.LowerAltitudeLimit && aips.altitude < userPosition.Altitude - profile.LowerAltitudeRange)
						{
							RemoveAiAircraft(key, true);
							return;
						}
						// An aircraft whose type is unknown or "???" is removed and queued for
						// creation again, up to five times while refreshCounter is 0 to 4. After
						// the fifth try it continues below with its unknown type.
						if ((ac.displayedType == null || ac.displayedType.Equals("???")) && ac.refreshCounter < 5)
						{
							//refresh type
							ac.refreshCounter++;
							RemoveAiAircraft(key, false);
							ac.objectId = Definitions.createId;
							AddToCreateBuffer(ac);
							return;
						}
						if (profile.RemoveDefault && ac.isDefaultModel)
						{
							RemoveAiAircraft(key, true);
							return;
						}
						// A parked aircraft needs nothing more from this branch, so it always
						// returns here. The object is removed once it has been parked longer than
						// ParkingTime minutes.
						if (ac.trafficState == TRAFFICSTATE.PARKED) //remove sim parked ai if it exceeds parking time
						{
							TimeSpan parkedFor = new TimeSpan(DateTime.Now.Ticks - ac.parkTimestamp.Ticks);
							if (parkedFor.TotalMinutes > profile.ParkingTime) RemoveAiAircraft(key, true);
							return;
						}

						// The object now counts as viewable and no longer as static. The
						// object-check case at the end of this method also maintains both of these
						// sets.
						if (!viewableAIObjectIds.Contains(ac.objectId))
							viewableAIObjectIds.Add(ac.objectId);
						if (staticAIObjectIds.Contains(data.dwObjectID))
							staticAIObjectIds.Remove(data.dwObjectID);
						//operation mode for native aircraft: simai or live
						if (profile.mode == OPERATION_MODE.SIMAI)
						{
							// In SIMAI mode, a flight-plan file written more than 20 seconds ago
							// is deleted and its flag is cleared.
							if (ac.aifp.fileExists)
							{
								TimeSpan interval = new TimeSpan(DateTime.Now.Ticks - ac.aifp.fileWritten.Ticks);
								if (interval.TotalSeconds > 20)
								{
									ac.aifp.fileExists = false;
									ac.aifp.DeleteFile();
								}
							}

							// These pre-departure and taxi-in states mean the aircraft is at or
							// near a stand. At most one static aircraft within 100 ft of it is
							// removed from the sim and from staticAircraft, because of the break.
							// If no arrival gate is set yet, the first gate of the departure
							// airport's map within 50 ft is claimed.
							if (aips.trafficState.ToLower().Equals("flt plan") || aips.trafficState.ToLower().Equals("startup") || aips.trafficState.ToLower().Equals("preflight support") || aips.trafficState.ToLower().Equals("clearance") || aips.trafficState.ToLower().Equals("push back 1") || aips.trafficState.ToLower().Equals("push back 2") || aips.trafficState.ToLower().Equals("taxi in"))
							{
								// check whether a static aircraft still stands at this position
								foreach (AiAircraft ai in aiHandler.staticAircraft)
								{
									//check if is static object
									double distance = GeoCalc.distanceFeet(ai.startLoc, ac.currentLoc);
									if (distance < 100)
									{
										simconnect.AIRemoveObject(ai.objectId, DATA_REQUESTS.REQUEST_GENERIC_REMOVE);

										aiHandler.staticAircraft.Remove(ai);
										break;
									}
								}
								if (ac.arrivalGate == null)
								{
									// occupy gate nearby
									Map map = GetAirportMap(ac.fromICAO.Substring(0, Math.Min(4, ac.fromICAO.Length)));
									if (map != null)
									{
										foreach (Node buildingNode in map.Gates)
										{
											double distanceToBuilding = GeoCalc.distanceFeet(buildingNode.Point, ac.currentLoc);
											if (distanceToBuilding < 50)
											{
												ac.arrivalGate = buildingNode;
												buildingNode.Occupied = true;
												buildingNode.OccupiedById = ac.objectId;
												break;
											}
										}
									}
								}

							}

							// When the sim reports takeoff 1 or 2, the gate is released and
							// arrivalGate is cleared. The node's OccupiedById keeps its old value.
							if (ac.arrivalGate != null && (aips.trafficState.ToLower().Equals("takeoff 1") || aips.trafficState.ToLower().Equals("takeoff 2")))
							{
								//free gate
								ac.arrivalGate.Occupied = false;
								ac.arrivalGate = null;
							}

							// A non-parked aircraft appends its current position to its route at
							// most once every MainRefreshClock seconds, measured from
							// AppendRouteCounter.
							if (ac.trafficState != TRAFFICSTATE.PARKED)
							{
								TimeSpan lastRefresh = new TimeSpan(DateTime.Now.Ticks - ac.AppendRouteCounter.Ticks);
								if (lastRefresh.TotalSeconds > profile.MainRefreshClock)
								{
									ac.AppendRouteCounter = DateTime.Now;
									ac.AppendCurrentRoute();
								}
							}

							// Sleep or postflight support means the flight has ended. The aircraft
							// is marked PARKED, made static and taken off the grid, and
							// parkTimestamp starts the ParkingTime countdown checked at the top of
							// this branch.
							if (aips.trafficState.ToLower().Equals("sleep") || aips.trafficState.ToLower().Equals("postflight support"))
							{
								ac.trafficState = TRAFFICSTATE.PARKED;
								ac.parkTimestamp = DateTime.Now;
								aiHandler.MakeAiStatic(ac);
								ac.removeFromView(dataGridView1);
								//occupy gate
								Map map = GetAirportMap(ac.fromICAO.Substring(0, Math.Min(4, ac.fromICAO.Length)));
								if (map != null)
								{
									// Unlike the claim above, this loop has no break. Every gate
									// within 50 ft is therefore marked as occupied by this
									// aircraft, and the last one checked becomes arrivalGate.
									foreach (Node buildingNode in map.Gates)
									{
										double distanceToBuilding = GeoCalc.distanceFeet(buildingNode.Point, ac.currentLoc);
										if (distanceToBuilding < 50)
										{
											ac.arrivalGate = buildingNode;
											buildingNode.Occupied = true;
											buildingNode.OccupiedById = ac.objectId;
										}
									}
								}
								return;
							}
							// Any aircraft that reaches this point in SIMAI mode is still active,
							// so its grid row is added or updated.
							ac.addToView(dataGridView1, userPosition, ac.currentLoc);
						}
						// In LIVE mode this code steers taxiing, landing and departing traffic
						// itself. Distances in this part are in feet.
						if (profile.mode == OPERATION_MODE.LIVE)
						{
							//chk distance
							double distanceToUser = GeoCalc.distanceFeet(userPosition, ac.currentLoc);
							// headingRelative is how far the user lies off this aircraft's nose: 0
							// means the user is dead ahead and 180 means directly behind.
							double headingRelative = Math.Abs(GeoCalc.GetAngleBetween(ac.currentLoc.Heading, GeoCalc.degreeBearing(ac.currentLoc, userPosition)));

							// Beyond the radar range (RadarRange converted with NmInFeet) the
							// object is removed; for example, RadarRange 40 gives a limit of 40
							// NM.
							if (distanceToUser > profile.RadarRange * Definitions.NmInFeet)
							{
								RemoveAiAircraft(key, false);
								return;
							}

							// A hold for the user ends once the user is more than 450 ft away,
							// more than 30° off the nose, or above 100 ft AGL. A hold only starts
							// below 300 ft, so the 300–450 ft band keeps a holding aircraft from
							// switching back and forth.
							if (ac.trafficState == TRAFFICSTATE.HOLD_FOR_USER && (distanceToUser > 450 || headingRelative > 30 || userPosition.AltAGL > 100))
							{
								ContinueTaxiAi(ac);
								return;
							}

							// A hold for the user starts only when all three conditions are met:
							// the user is under 300 ft away, within 30° of the nose, and below 100
							// ft AGL.
							if (ac.trafficState == TRAFFICSTATE.TAXI_IN && distanceToUser < 300 && headingRelative < 30 && userPosition.AltAGL < 100)
							{
								HoldShortAi(ac, TRAFFICSTATE.HOLD_FOR_USER);
								return;
							}

							// A hold for another aircraft can end in two ways. A partner hold
							// (holdForPartnerId) ends when the partner is gone, parked or more
							// than 450 ft away. A conflict hold ends when the other side of
							// holdForConflict is gone or parked, or has freed the segment.
							if (ac.trafficState == TRAFFICSTATE.HOLD_FOR_AI)
							{
								if (ac.holdForPartnerId != 0)
								{
									AiAircraft partner = aiHandler.getAiAircraft(ac.holdForPartnerId);
									if (partner != null)
									{
										double distanceToPartner = GeoCalc.distanceFeet(ac.currentLoc, partner.currentLoc);
										if (distanceToPartner > 450 || partner.trafficState == TRAFFICSTATE.PARKED)
										{
											ContinueTaxiAi(ac);
											ac.holdForPartnerId = 0;

											if (Definitions.logCollisions)
											{
												profile.logIt(ac.callsign + " continue taxi");
											}
											return;
										}
									}
									else
									{
										ContinueTaxiAi(ac);
										ac.holdForPartnerId = 0;

										if (Definitions.logCollisions)
										{
											profile.logIt(ac.callsign + " continue taxi");
										}
										return;
									}
								}
								if (ac.holdForConflict != null)
								{
									AiAircraft partner = null;
									// The partner is whichever side of the conflict is not this
									// aircraft. If neither ID matches, partner stays null and the
									// hold is released.
									if (ac.objectId == ac.holdForConflict.firstObjectId)
										partner = aiHandler.getAiAircraft(ac.holdForConflict.secondObjectId);
									if (ac.objectId == ac.holdForConflict.secondObjectId)
										partner = aiHandler.getAiAircraft(ac.holdForConflict.firstObjectId);

									if (partner == null || partner.trafficState == TRAFFICSTATE.PARKED || !ac.holdForConflict.occupied)
									{
										ContinueTaxiAi(ac);
										ac.holdForConflict = null;

										return;
									}
								}
							}

							// While the aircraft taxis in, each record resets obsoleteCount and
							// renews lastUpdate. This keeps it clear of the five-minute timeout
							// further down.
							if (ac.trafficState == TRAFFICSTATE.TAXI_IN)
							{

								// search for conflicts
								ac.obsoleteCount = 0;
								ac.lastUpdate = DateTime.Now;

								// When the sim reports a new waypoint index, the first entry of
								// currentRoute is dropped so the route starts at the next target.
								// Nothing is dropped while the stored index is still 0.
								if (ac.waypointIndex > 0 && aips.currentWaypoint != ac.waypointIndex)
								{
									ac.currentRoute.RemoveAt(0);
								}
								ac.waypointIndex = aips.currentWaypoint;



								// Each conflict is a stretch shared with another taxiing aircraft
								// that runs it in the opposite direction. firstPoint is where the
								// first aircraft enters it and secondPoint is where the second
								// does. Once within 300 ft of its own entry point, this aircraft
								// does one of three things: it drops a stale conflict, holds
								// because the partner already occupies the stretch, or claims the
								// stretch.
								foreach (TaxiRouteConflict conflict in ac.conflicts)
								{
									if (!ac.routesTaken.Contains(conflict))
									{
										GeoLocation possiblePoint = conflict.firstPoint;
										if (conflict.secondObjectId == ac.objectId) possiblePoint = conflict.secondPoint;
										double distancePointToAc = GeoCalc.distanceFeet(ac.currentLoc, possiblePoint);
										if (distancePointToAc < 300)
										{
											//take route?
											AiAircraft partner = null;
											if (conflict.firstObjectId == ac.objectId)
												partner = aiHandler.getAiAircraft(conflict.secondObjectId);
											if (conflict.secondObjectId == ac.objectId)
												partner = aiHandler.getAiAircraft(conflict.firstObjectId);

											if (partner == null)
											{
												//remove conflict partner has been deleted meanwhile
												ac.conflicts.Remove(conflict);
												if (Definitions.logCollisions)
												{
													profile.logIt(ac.callsign + " conflict resolved");
												}

												break;
											}
											if (partner.trafficState == TRAFFICSTATE.PARKED)
											{
												// remove conflict partner reached his position and is parking now
												ac.conflicts.Remove(conflict);
												partner.conflicts.Remove(conflict);
												if (Definitions.logCollisions)
												{
													profile.logIt(ac.callsign + " conflict resolved");
												}
												break;
											}

											// If the partner already holds the stretch, this
											// aircraft holds short. holdForPartnerId is cleared so
											// that only the conflict test above can release the
											// hold.
											if (conflict.occupied)
											{
												//hold short
												HoldShortAi(ac, TRAFFICSTATE.HOLD_FOR_AI);
												ac.holdForPartnerId = 0;
												ac.holdForConflict = conflict;

												if (Definitions.logCollisions)
												{
													profile.logIt(ac.callsign + " hold short for " + partner.callsign);
												}
												break;
											}

											// Both aircraft share the same conflict object, so
											// occupied becomes visible to the partner as well.
											// Claiming does not end the loop, so several stretches
											// can be claimed in one update.
											conflict.occupied = true;
											ac.routesTaken.Add(conflict);
											if (Definitions.logCollisions)
											{
												profile.logIt(ac.callsign + " takes the route from " + partner.callsign);
											}

										}
									}
								}

								// A claimed stretch is released once its far end, the partner's
								// entry point, is more than 300 ft away and more than 120° off the
								// nose, which means it lies behind the aircraft. At most one
								// stretch is released per update.
								foreach (TaxiRouteConflict routeTaken in ac.routesTaken)
								{
									GeoLocation freePoint = routeTaken.secondPoint;
									if (routeTaken.secondObjectId == ac.objectId) freePoint = routeTaken.firstPoint;
									double freeDistToAc = GeoCalc.distanceFeet(ac.currentLoc, freePoint);
									double freeHeadToAc = GeoCalc.degreeBearing(ac.currentLoc, freePoint);
									double angleToAc = Math.Abs(GeoCalc.GetAngleBetween(ac.currentLoc.Heading, freeHeadToAc));
									if (freeDistToAc > 300 && angleToAc > 120)
									{
										//partner free/behind ac
										routeTaken.occupied = false;
										ac.routesTaken.Remove(routeTaken);
										if (Definitions.logCollisions)
										{
											profile.logIt(ac.callsign + " leaves the route");
										}
										break;
									}
								}

								//special situation handling
								//aircraft in holding short for taxi in aircraft will dispatch in front of ac
								foreach (AiAircraft partner in aiHandler.liveAI)
								{
									// Apart from the stretch rules, this aircraft holds for any
									// other aircraft that is taxiing in, or holding for someone
									// else, within 300 ft and within 30° of its nose. An aircraft
									// that is itself holding for this one is skipped, so two
									// aircraft never wait on each other.
									if (partner.objectId != ac.objectId)
									{
										if (partner.trafficState == TRAFFICSTATE.TAXI_IN || (partner.trafficState == TRAFFICSTATE.HOLD_FOR_AI && partner.holdForPartnerId != ac.objectId))
										{
											double distanceToPartner = GeoCalc.distanceFeet(ac.currentLoc, partner.currentLoc);
											if (distanceToPartner < 300)
											{
												double bearingToPartner = GeoCalc.degreeBearing(ac.currentLoc, partner.currentLoc);
												double relAngle = GeoCalc.GetAngleBetween(ac.currentLoc.Heading, bearingToPartner);

												if (Math.Abs(relAngle) < 30)
												{
													HoldShortAi(ac, TRAFFICSTATE.HOLD_FOR_AI);
													ac.holdForPartnerId = partner.objectId;
													if (Definitions.logCollisions)
													{
														profile.logIt(ac.callsign + " hold short for " + partner.callsign);
													}
													return;
												}
											}
										}
									}
								}

								//taxi in stop
								double distToGoal = GeoCalc.distanceFeet(ac.currentLoc, ac.currentRoute[ac.currentRoute.Count - 1]);
								// distToGoal is measured to the last point of currentRoute, which
								// is the parking point set when the taxi route was built. Inside
								// 600 ft of it, one static aircraft within 100 ft of the arrival
								// gate is removed so the stand is clear.
								if (distToGoal < 600)
								{
									//search for static parked ai at this place
									foreach (AiAircraft ai in aiHandler.staticAircraft)
									{
										double distToAi = GeoCalc.distanceFeet(ai.startLoc, ac.arrivalGate.Point);
										if (distToAi < 100)
										{
											//static aircraft remove
											simconnect.AIRemoveObject(ai.objectId, DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
											aiHandler.staticAircraft.Remove(ai);
											break;
										}

									}
									// Parking needs both a distance under 100 ft and a reported
									// speed of exactly 0. The engines are then stopped and the
									// aircraft is made static in the same way as a sim-parked one.
									if (distToGoal < 100 && aips.speed == 0)
									{
										simconnect.TransmitClientEvent(ac.objectId, EVENTS.ENGINE_STOP, 1, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
										ac.trafficState = TRAFFICSTATE.PARKED;
										ac.parkTimestamp = DateTime.Now;
										aiHandler.MakeAiStatic(ac);
										ac.removeFromView(dataGridView1);
									}
								}
							}


							// When two aircraft both set for touchdown are within 3000 ft of each
							// other, each one triggers RefreshAircraft on its own next record.
							if (ac.trafficState == TRAFFICSTATE.TOUCHDOWN_SET)
							{
								foreach (AiAircraft partner in aiHandler.liveAI)
								{
									if (partner.objectId != ac.objectId && partner.trafficState == TRAFFICSTATE.TOUCHDOWN_SET)
									{
										double distanceToPartner = GeoCalc.distanceFeet(ac.currentLoc, partner.currentLoc);
										if (distanceToPartner < 3000)
										{
											// another ai aircraft is too close, refresh
											RefreshAircraft(ac.objectId);
											return;
										}
									}
								}
							}


							if (ac.trafficState == TRAFFICSTATE.TOUCHDOWN_SET
							 && aips.altAGL < 500 && ac.nextWaypoint.Altitude > aips.altitude + 500)
							{
								// the aircraft was able to find a land point and prepared to land
								// but f.e. a aircraft with higher priority showed up and wants to land here too
								// in this case abort landing and go around
								TimeSpan adjustingFor = new TimeSpan(DateTime.Now.Ticks - ac.nextWaypointSet.Ticks);
								// The go-around applies only within MainRefreshClock seconds of
								// nextWaypointSet, and only while that waypoint is within 90° of
								// the nose. For example, at 400 ft AGL, with the next waypoint
								// 1000 ft above the current altitude and set 3 seconds ago (clock
								// 10), the aircraft turns back to TAKEOFF.
								if (adjustingFor.TotalSeconds <= profile.MainRefreshClock)
								{
									double degHeadingToTarget = GeoCalc.degreeBearing(ac.currentLoc, ac.NextWaypoint);
									if (Math.Abs(GeoCalc.GetAngleBetween(ac.currentLoc.Heading, degHeadingToTarget)) < 90)
									{
										//aircraft is already close, change trafficState to "takeoff"
										//and send last waypoint again
										ac.trafficState = TRAFFICSTATE.TAKEOFF;
										// newData is cleared because the waypoints are sent right
										// here. Otherwise the newData check at the end of this
										// branch would send them a second time now that the state
										// is TAKEOFF.
										ac.newData = false;
										aiHandler.SendWaypointsToPlane(ac);

										if (Definitions.logCollisions)
										{
											profile.logIt(ac.callsign + " going around");
										}
									}
								}

							}

							// The rollout counts as finished below speed 15 when live taxi-in is
							// off, or below 80 when it is on, so taxi routing starts early in the
							// rollout. Without live taxi-in the aircraft is removed, and it is
							// parked through parkAircraft if ShowAiTraffic is off.
							if (ac.trafficState == TRAFFICSTATE.TOUCHDOWN_SET
							 && (!profile.LiveTaxiIn && aips.speed < 15
							 || profile.LiveTaxiIn && aips.speed < 80))
							{
								if (!profile.LiveTaxiIn)
								{
									RemoveAiAircraft(key, true);
									if (!profile.ShowAiTraffic) parkAircraft(ac);
									return;
								}

								// Taxi routing only happens within 20 NM of the user. Farther
								// away, or when no map, start node, gate or route is found, the
								// code falls through to the removal after this block.
								if (distanceToUser < 20 * Definitions.NmInFeet)
								{
									Map map = GetAirportMap(ac.landOnIcao);
									if (map != null)
									{
										map.Reset();
										//step1 find start point
										if (ac.highFrequency)
										{
											// A taxiing aircraft drops back to one record per
											// second. The running request is stopped with period
											// NEVER before the same request ID is requested again
											// with SECOND.
											ac.highFrequency = false;
											simconnect.RequestDataOnSimObject(ac.boundDataRequest(), DEFINITIONS.AI_DATASTRUCT, ac.objectId, SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
											simconnect.RequestDataOnSimObject(ac.boundDataRequest(), DEFINITIONS.AI_DATASTRUCT, ac.objectId, SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
										}


										double runwayOffset = 100;
										Node startNode = null;
										Node endNode = null;
										// some nodes are not connected, so there are a few trys
										List<Node> startNodes = new List<Node>();
										GeoLocation searchPoint = ac.runwayPoint.MyLocation;
										double minDistance = GeoCalc.distanceFeet(searchPoint, ac.currentLoc);
										bool finished = false;
										// The first step finds where the aircraft is along the
										// runway. searchPoint moves ahead on the runway heading by
										// 100, 200, 300 ft and so on (cumulative 100, 300, 600,
										// ...) until its distance to the aircraft grows or the
										// step reaches 4000. The point where the distance grew is
										// kept, so searchPoint ends just past the point abeam the
										// aircraft.
										while (!finished && runwayOffset < 4000)
										{
											searchPoint = GeoCalc.FindPointAtDistanceFrom(searchPoint, ac.runwayPoint.heading, runwayOffset / Definitions.NmInFeet);

											double currentDist = GeoCalc.distanceFeet(searchPoint, ac.currentLoc);

											if (currentDist > minDistance)
											{
												//already over runway, stop work
												break;
											}
											minDistance = currentDist;
											runwayOffset += 100;
										}

										runwayOffset = 750;
										// The centerline is then sampled every 25 ft from 750 ft
										// to just under 6000 ft beyond that point. Any taxi node
										// within 30 of a sample is marked Visited and collected as
										// a candidate exit, and the same node can be collected
										// more than once.
										while (runwayOffset < 6000)
										{
											GeoLocation p = GeoCalc.FindPointAtDistanceFrom(searchPoint, ac.runwayPoint.heading, runwayOffset / Definitions.NmInFeet);

											Node node = map.GetClosestNode(p, 30);
											if (node != null)
											{
												node.Visited = true;
												startNodes.Add(node);
											}

											runwayOffset += 25;
										}


										// If no exit lies ahead, the search runs behind the
										// aircraft on the reciprocal heading, from 50 to 950 ft in
										// 50 ft steps, with a wider limit of 100. For example,
										// runway heading 270 gives 450, which wraps to 90.
										if (startNodes.Count == 0)
										{
											runwayOffset = 50;
											double myHeading = ac.runwayPoint.heading + 180;
											if (myHeading > 360) myHeading -= 360;
											while (runwayOffset < 1000 && startNode == null)
											{
												GeoLocation p = GeoCalc.FindPointAtDistanceFrom(ac.currentLoc, myHeading, runwayOffset / Definitions.NmInFeet);
												Node node = map.GetClosestNode(p, 100);
												if (node != null)
												{
													node.Visited = true;
													startNodes.Add(node);
												}
												runwayOffset += 50;
											}

										}
										if (startNodes.Count > 0)
										{
											//get end node
											string icao = "Unknown";
											if (ac.airline != null && ac.airline.ICAO != null) icao = ac.airline.ICAO.ToUpper();
											// The gate search starts from a point 40% of the way
											// down the runway (length / 2.5). It also uses the
											// wingspan converted with FeetInMeters, the airline
											// ICAO code ("Unknown" if there is none) and the cargo
											// flag.
											GeoLocation runwayCenter = GeoCalc.FindPointAtDistanceFrom(ac.runwayPoint.MyLocation, ac.runwayPoint.heading, ac.runwayPoint.length / 2.5 / Definitions.NmInFeet);
											endNode = map.GetClosestGate(runwayCenter, userPosition, aips.wingSpan * Definitions.FeetInMeters, icao, true, true, ac.isCargoPlane);
											if (endNode != null)
											{
												//find start point, choose start point closest to runway heading
												double angleToGoal = GeoCalc.degreeBearing(ac.runwayPoint.MyLocation, endNode.Point);
												double relAngle = GeoCalc.GetAngleBetween(ac.runwayPoint.heading, angleToGoal);
												// goalRight records, from the sign of
												// GetAngleBetween, which side of the runway heading
												// the gate bearing lies on. Candidate nodes whose
												// best edge turns to the same side are preferred.
												bool goalRight = relAngle < 0;

												double angleDiff = -1;
												// Among the matching candidates, the scan keeps the
												// node with the smallest deviation but stops at the
												// first one whose deviation is under 100. If no node
												// matches, the first candidate is used.
												for (int i = 0; i < startNodes.Count; i++)
												{
													EdgeDeviation dev = startNodes[i].LowestDeviation(ac.runwayPoint.heading, false);
													if (dev != null)
													{
														angleToGoal = GeoCalc.degreeBearing(startNodes[i].Point, endNode.Point);
														relAngle = GeoCalc.GetAngleBetween(ac.runwayPoint.heading, dev.direction);
														if ((goalRight && relAngle < 0) || (!goalRight && relAngle > 0))
														{
															if (angleDiff < 0 || dev.difference < angleDiff)
															{
																startNode = startNodes[i];
																angleDiff = dev.difference;
															}
															if (angleDiff < 100) break;
														}
													}
												}
												if (startNode == null) startNode = startNodes[0];
											}
										}

										if (startNode != null && endNode != null)
										{

											// The gate is marked as occupied by this aircraft and
											// not static before the route is built.
											endNode.Occupied = true;
											endNode.OccupiedById = ac.objectId;
											endNode.Static = false;

											// The runway-exit leg is traced by hand from the start
											// node. The trace follows lowestEdg while the next
											// edge deviates less than 45° from the previous
											// direction and the node stays within 2000 ft of the
											// start. Each node passed is added to taxiRoute and
											// marked Visited.
											ac.taxiRoute.Add(startNode.Point.clone());
											//closing runway
											double angleToNext = GeoCalc.degreeBearing(startNode.Point, startNode.lowestEdg.ConnectedNode.Point);
											double angleDifference = Math.Abs(GeoCalc.GetAngleBetween(ac.runwayPoint.heading, angleToNext));
											startNode.Visited = true;
											Node prevNode = startNode;
											GeoLocation last = startNode.Point.clone();
											startNode = startNode.lowestEdg.ConnectedNode;
											startNode.Visited = true;
											EdgeDeviation dev = startNode.LowestDeviation(angleToNext, true);
											while (dev.difference < 45)
											{
												double distFromStart = GeoCalc.distanceFeet(last, startNode.Point);
												if (distFromStart > 2000)
												{
													//dead end as well
													break;
												}
												ac.taxiRoute.Add(startNode.Point.clone());
												dev = startNode.LowestDeviation(angleToNext, true);
												angleToNext = GeoCalc.degreeBearing(startNode.Point, startNode.lowestEdg.ConnectedNode.Point);
												if (dev.difference < 45)
												{
													angleDifference = Math.Abs(GeoCalc.GetAngleBetween(ac.runwayPoint.heading, angleToNext));
													startNode.Visited = true;
													prevNode = startNode;
													startNode = startNode.lowestEdg.ConnectedNode;
												}
											}
											// The last traced point is removed, and prevNode
											// becomes StartNode for the shortest-path search.
											ac.taxiRoute.RemoveAt(ac.taxiRoute.Count - 1);

											map.StartNode = prevNode;
											map.EndNode = endNode;
											List<GeoLocation> route = taxiRouteSearcher.GetShortestPathMelbetra(map);
											// A route with fewer than two points counts as a
											// failure. The map is reset and the same search is run
											// once more.
											if (route.Count < 2)
											{
												map.Reset();
												map.StartNode = prevNode;
												map.EndNode = endNode;
												route = taxiRouteSearcher.GetShortestPathMelbetra(map);
											}

											if (route.Count > 1)
											{
												ac.taxiRoute.AddRange(route);

												//check for conflicts with other taxiing Aircraft
												foreach (AiAircraft partner in aiHandler.liveAI)
												{
													// Conflict search against every other aircraft that
													// is taxiing in or holding. Walking this aircraft's
													// route in order, the first point shared with the
													// partner's route becomes conflictStart, and each
													// later shared point overwrites conflictEnd. A
													// conflict exists when the partner reaches the start
													// later than the end, meaning it runs the shared
													// stretch the other way. For example, shared points
													// P then Q on this route, at partner indices 5 and
													// 3, give 5 > 3. Points only match on exactly equal
													// coordinates.
													if (partner.objectId != ac.objectId
													 && (partner.trafficState == TRAFFICSTATE.TAXI_IN || partner.trafficState == TRAFFICSTATE.HOLD_FOR_AI || partner.trafficState == TRAFFICSTATE.HOLD_FOR_USER))
													{
														//check routes for conflict
														// 1 seek conflict-boundary
														GeoLocation conflictStart = null;
														int conflictStartAiIndex = -1;
														GeoLocation conflictEnd = null;
														int conflictEndAiIndex = -1;
														foreach (GeoLocation pointAc in ac.taxiRoute)
														{
															foreach (GeoLocation pointPartner in partner.taxiRoute)
															{
																if (pointAc.Latitude == pointPartner.Latitude && pointAc.Longitude == pointPartner.Longitude)
																{
																	if (conflictStart == null)
																	{
																		conflictStart = pointAc.clone();
																		conflictStartAiIndex = partner.taxiRoute.IndexOf(pointPartner);
																		break;
																	}
																	else
																	{
																		conflictEnd = pointAc.clone();
																		conflictEndAiIndex = partner.taxiRoute.IndexOf(pointPartner);
																		break;
																	}
																}
															}
														}

														if (conflictStart != null && conflictEnd != null && conflictStartAiIndex > conflictEndAiIndex)
														{
															//conflict detected

															TaxiRouteConflict conflict = new TaxiRouteConflict();
															// One conflict object is added to both aircraft, so
															// occupied set by either one is seen by the other.
															conflict.firstObjectId = ac.objectId;
															conflict.secondObjectId = partner.objectId;
															conflict.occupied = false;
															conflict.firstPoint = conflictStart.clone();
															conflict.secondPoint = conflictEnd.clone();
															partner.conflicts.Add(conflict);
															ac.conflicts.Add(conflict);
														}
													}
												}



												//smooth out sharp turns
												ac.currentRoute.Clear();

												GeoLocation before;
												GeoLocation base_wp;

												bool dontAdd;



												// currentRoute is rebuilt from taxiRoute, dropping
												// points on straight runs. When a leg bends less
												// than 2° from the previous one, the point before it
												// is removed, but only once per straight run
												// (dontAdd). For example, collinear points A, B, C,
												// D give A, C, D.
												before = ac.taxiRoute[0];
												base_wp = ac.taxiRoute[1];
												angleToNext = GeoCalc.degreeBearing(before, base_wp);
												before = ac.taxiRoute[1];

												ac.currentRoute.Add(ac.taxiRoute[0]);
												ac.currentRoute.Add(ac.taxiRoute[1]);
												dontAdd = false;
												for (int i = 2; i < ac.taxiRoute.Count; i++)
												{
													base_wp = ac.taxiRoute[i];
													double nextDeg = GeoCalc.degreeBearing(before, base_wp);
													double diff = Math.Abs(GeoCalc.GetAngleBetween(angleToNext, nextDeg));
													if (diff < 2)
													{
														if (!dontAdd)
														{
															ac.currentRoute.RemoveAt(ac.currentRoute.Count - 1);
															dontAdd = true;
														}

													}
													else
													{
														dontAdd = false;
														if (diff > 90) diff = 90;
													}
													ac.currentRoute.Add(base_wp);
													angleToNext = nextDeg;
													before = base_wp;
												}

												//park point behind park gate
												GeoLocation newPoint = GetParkingPoint(endNode, aips.wingSpan * Definitions.FeetInMeters, aips.pushbackOffsetZ);
												newPoint.Heading = endNode.Point.Heading;
												ac.currentRoute.RemoveAt(ac.currentRoute.Count - 1);
												ac.currentRoute.Add(newPoint);

												// Every route point gets the aircraft's current
												// altitude. distanceToFirst and angleDifference from
												// the exit trace are sent along with the route.
												foreach (GeoLocation p in ac.currentRoute) p.Altitude = aips.altitude;
												double distanceToFirst = GeoCalc.distanceFeet(ac.currentLoc, ac.currentRoute[0]);
												//last step
												aiHandler.SendTaxiInWaypointsToPlane(ac.objectId, ac.currentRoute, distanceToFirst, angleDifference);



												// The state becomes TAXI_IN only after a route has
												// been sent. The taxi lights are toggled, the
												// spoilers are set to 0, and the row leaves the
												// grid; TAXI_IN aircraft are not added back to it
												// further down.
												ac.trafficState = TRAFFICSTATE.TAXI_IN;
												ac.arrivalGate = endNode;
												simconnect.TransmitClientEvent(ac.objectId, EVENTS.TAXI_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
												simconnect.TransmitClientEvent(ac.objectId, EVENTS.SPOILERS_SET, 0, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);


												ac.removeFromView(dataGridView1);
												return;
											}
										}


									}
									//no map or route found, remove
								}
								// This point is reached when live taxi-in is off, when the user is
								// more than 20 NM away, or when routing failed.
								RemoveAiAircraft(key, true);
								if (!profile.ShowAiTraffic) parkAircraft(ac);
								return;
							}
							// A non-parked aircraft whose lastUpdate has not been renewed for five
							// minutes is removed.
							if (ac.trafficState != TRAFFICSTATE.PARKED)
							{
								TimeSpan interval = new TimeSpan(DateTime.Now.Ticks - ac.lastUpdate.Ticks);
								if (interval.TotalMinutes > 5) // update timed out
								{
									RemoveAiAircraft(key, false);
									return;
								}
							}

							// A landing or en-route aircraft that drops below 200 ft AGL, or slows
							// below 15, without having been set up for touchdown is removed. It is
							// also parked when ShowAiTraffic is off.
							if ((ac.trafficState == TRAFFICSTATE.LANDING || ac.trafficState == TRAFFICSTATE.ENROUTE) && (aips.altAGL < 200 || aips.speed < 15))
							{
								//below AGL-limit or to slow for taxi in, delete
								RemoveAiAircraft(key, true);
								if (!profile.ShowAiTraffic) parkAircraft(ac);
								return;
							}

							// Any aircraft at or below AglLimit AGL that reaches this check is
							// removed.
							if (aips.altAGL <= profile.AglLimit)
							{
								RemoveAiAircraft(key, true);
								return;
							}

							//gear down on approach
							if (aips.isGearRetractable > 0 && aips.altAGL < 2000 && (ac.trafficState == TRAFFICSTATE.LANDING || ac.trafficState == TRAFFICSTATE.TOUCHDOWN_PREPARED || ac.trafficState == TRAFFICSTATE.TOUCHDOWN_SET))
							{
								// For retractable gear, GEAR_DOWN is sent on every record below
								// 2000 ft AGL in the approach states.
								simconnect.TransmitClientEvent(key, EVENTS.GEAR_DOWN, 1, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
							}

							if (ac.trafficState == TRAFFICSTATE.TAKEOFF)
							{
								// The lights are toggles, so lightsOn tracks their state, and the
								// toggles are sent only once.
								if (ac.lightsOn) //switch off landing lights
								{
									ac.lightsOn = false;
									simconnect.TransmitClientEvent(ac.objectId, EVENTS.BEACON_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
									simconnect.TransmitClientEvent(ac.objectId, EVENTS.STROBE_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
									simconnect.TransmitClientEvent(ac.objectId, EVENTS.LANDING_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
								}

								// At 400 ft AGL a departure becomes ENROUTE and its gear is
								// raised.
								if (aips.altAGL >= 400)
								{
									ac.trafficState = TRAFFICSTATE.ENROUTE;
									simconnect.TransmitClientEvent(key, EVENTS.GEAR_UP, 1, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
								}
							}

							//lower data frequency
							if (aips.altAGL >= 2000 && ac.highFrequency)
							{
								// The data rate follows height: one record per second at or above
								// 2000 ft AGL, and one per visual frame at or below 2000 ft
								// outside taxi and parking. Each change stops the old request with
								// NEVER and issues it again, and highFrequency records which rate
								// is active.
								ac.highFrequency = false;
								simconnect.RequestDataOnSimObject(ac.boundDataRequest(), DEFINITIONS.AI_DATASTRUCT, ac.objectId, SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
								simconnect.RequestDataOnSimObject(ac.boundDataRequest(), DEFINITIONS.AI_DATASTRUCT, ac.objectId, SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);

							}


							if (aips.altAGL <= 2000 && ac.trafficState != TRAFFICSTATE.TAXI_IN && ac.trafficState != TRAFFICSTATE.PARKED && !ac.highFrequency)
							{
								ac.highFrequency = true;
								simconnect.RequestDataOnSimObject(ac.boundDataRequest(), DEFINITIONS.AI_DATASTRUCT, ac.objectId, SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
								simconnect.RequestDataOnSimObject(ac.boundDataRequest(), DEFINITIONS.AI_DATASTRUCT, ac.objectId, SIMCONNECT_PERIOD.VISUAL_FRAME, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);


							}

							// This debug output reuses distanceToUser for the distances to the
							// last and next waypoints.
							if (Definitions.logDataStream)
							{
								distanceToUser = GeoCalc.distanceFeet(ac.currentLoc, ac.LastWaypoint);
								double headingToUser = GeoCalc.degreeBearing(ac.currentLoc, ac.LastWaypoint);
								profile.logIt(ac.callsign + ";HDG;" + ac.currentLoc.Heading + ";SPD;" + ac.currentLoc.AirSpeed);
								profile.logIt(ac.callsign + ";LP;" + distanceToUser + ";" + headingToUser);
								distanceToUser = GeoCalc.distanceFeet(ac.currentLoc, ac.NextWaypoint);
								headingToUser = GeoCalc.degreeBearing(ac.currentLoc, ac.NextWaypoint);
								profile.logIt(ac.callsign + ";NP;" + distanceToUser + ";" + headingToUser);
							}


							// Ground states are kept out of the grid, and every other state adds
							// or refreshes its row.
							if (ac.trafficState != TRAFFICSTATE.PARKED
							 && ac.trafficState != TRAFFICSTATE.TAXI_IN
							 && ac.trafficState != TRAFFICSTATE.HOLD_FOR_AI
							 && ac.trafficState != TRAFFICSTATE.HOLD_FOR_USER)
								ac.addToView(dataGridView1, userPosition, ac.currentLoc);
							// A landing aircraft gets a touchdown point once it is within 5 NM of
							// its runway point and below 2500 ft AGL. The offset passed is random
							// between 0.05 and 0.17 (rnd.Next(5, 18) / 100). Without a runway
							// point, distToRunway stays 10 and this check fails.
							if (ac.trafficState == TRAFFICSTATE.LANDING)
							{
								double distToRunway = 10;
								if (ac.runwayPoint != null)
								{
									distToRunway = GeoCalc.distanceFeet(ac.currentLoc, ac.runwayPoint.MyLocation) / Definitions.NmInFeet;
								}
								if (distToRunway <= 5 && aips.altAGL < 2500)
								{
									ac.AddTouchDown(ac.runwayPoint, (rnd.Next(5, 18)) / 100.0);
									aiHandler.SendWaypointsToPlane(ac);
								}
								else
								{
									// Otherwise the check runs every 35 seconds. A missing runway
									// endpoint is looked up, and the touchdown point is added once
									// the aircraft is within 10 NM and below 5000 ft AGL.
									TimeSpan interval = new TimeSpan(DateTime.Now.Ticks - ac.lastUpdate.Ticks);
									if (interval.TotalSeconds > 35)
									{
										ac.lastUpdate = DateTime.Now;
										//find out what last waypoint was
										if (ac.runwayPoint == null)
										{
											if (Definitions.logDataStream)
												Console.WriteLine(ac.callsign + ": ");

											ac.runwayPoint = profile.rwDB.GetClosestRunwayEndpointDirectional(ac.currentLoc, 10.0);
										}
										if (ac.runwayPoint != null)
										{
											distToRunway = GeoCalc.distanceFeet(ac.currentLoc, ac.runwayPoint.MyLocation) / Definitions.NmInFeet;
											if (distToRunway <= 10 && aips.altAGL < 5000)
											{
												ac.AddTouchDown(ac.runwayPoint, (rnd.Next(5, 18)) / 100.0);
												aiHandler.SendWaypointsToPlane(ac);
											}
										}
									}
								}
							}
							// In flight phases the waypoints are sent again whenever newData is
							// set. The flag is cleared first, so each change is sent once.
							if (ac.newData && (ac.trafficState == TRAFFICSTATE.TAKEOFF || ac.trafficState == TRAFFICSTATE.ENROUTE || ac.trafficState == TRAFFICSTATE.LANDING))
							{
								ac.newData = false;
								aiHandler.SendWaypointsToPlane(ac);

							}
						}
					}

				}
				else if (data.dwRequestID >= 3000u && data.dwRequestID <= 5999u)
				{
					// Request IDs 3000–5999 carry offline traffic flown by the sim's AI.
					step = "OFFLINE_AI_DATA";
					aips = (aiDataStruct)((object[])data.dwData)[0];

					uint key = data.dwObjectID;
					AiAircraft ac = aiHandler.getAiAircraft(key);
					if (ac != null)
					{
						if (ac.currentLoc == null) ac.currentLoc = new GeoLocation(aips.latitude, aips.longitude, aips.altitude, aips.pitch, aips.bank, aips.heading, aips.speed);
						else
						{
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


						// In this branch distanceToUser is in nautical miles, not feet.
						double distanceToUser = GeoCalc.distanceFeet(userPosition, ac.currentLoc) / Definitions.NmInFeet;
						if (!viewableAIObjectIds.Contains(ac.objectId))
							viewableAIObjectIds.Add(ac.objectId);
						// Console trace for the aircraft currently selected in the grid.
						if (Definitions.logDataStream && ac.objectId == lastSelectedId)
						{
							Console.WriteLine(ac.callsign + "|" + aips.heading + "|" + ac.currentLoc.Heading + "|" + aips.currentWaypoint + "|");
						}

						if (profile.LowerAltitudeLimit && aips.altitude < userPosition.Altitude - profile.LowerAltitudeRange)
						{
							RemoveAiAircraft(key, true);
							return;
						}

						ac.addToView(dataGridView1, userPosition, ac.currentLoc);

						// Same route-append interval as the native branch, but it runs here in
						// every state.
						TimeSpan lastRefresh = new TimeSpan(DateTime.Now.Ticks - ac.AppendRouteCounter.Ticks);
						if (lastRefresh.TotalSeconds > profile.MainRefreshClock)
						{
							ac.AppendRouteCounter = DateTime.Now;
							ac.AppendCurrentRoute();
						}

						if (ac.trafficState == TRAFFICSTATE.ENROUTE)
						{

							// A helicopter reporting push back 2 has its flight plan rebuilt with
							// AGL waypoints. Waypoint speeds of exactly 90 are first replaced by
							// the model's maxMach.
							if (ac.isHelicopter && aips.trafficState.Equals("push back 2"))
							{
								foreach (GeoLocation p in ac.aifp.waypoints)
								{
									if (p.AirSpeed == 90) p.AirSpeed = aips.maxMach;
								}
								aiHandler.ChangeFlightplanIntoWpListAGL(ac);
							}

							// The departure gate is released once the aircraft is more than 5 NM
							// from it.
							if (ac.departureGate != null)
							{
								//release departure gate
								double distGateToPos = GeoCalc.distanceFeet(ac.currentLoc, ac.departureGate.Point) / Definitions.NmInFeet;
								if (distGateToPos > 5)
								{
									ac.departureGate.Occupied = false;
									ac.departureGate = null;
								}
							}

							// helipadLoc is matched to a node of the destination map by exact
							// latitude and longitude, checking helipads first and then gates. If
							// that node is already held by another aircraft, that aircraft is
							// removed. Whenever the map is loaded, the state becomes LANDING and
							// helipadLoc is cleared, so the lookup runs only once.
							if (ac.isHelicopter && ac.arrivalGate == null && ac.helipadLoc != null)
							{
								//assign arivalgate for helicopter
								Map map;
								if (airportMaps.TryGetValue(aiHandler.CutIcaoFromString(ac.toICAO), out map))
								{
									foreach (Node helipad in map.Helipads)
									{
										if (helipad.Point.Latitude == ac.helipadLoc.Latitude
										 && helipad.Point.Longitude == ac.helipadLoc.Longitude)
										{
											ac.arrivalGate = helipad;
											break;
										}
									}
									if (ac.arrivalGate == null)
									{
										foreach (Node gate in map.Gates)
										{
											if (gate.Point.Latitude == ac.helipadLoc.Latitude
												&& gate.Point.Longitude == ac.helipadLoc.Longitude)
											{
												ac.arrivalGate = gate;
												break;
											}
										}
									}
									if (ac.arrivalGate != null)
									{
										if (ac.arrivalGate.Occupied)
										{
											AiAircraft deleteme = aiHandler.getAiAircraft(ac.arrivalGate.OccupiedById);
											if (deleteme != null) RemoveAiAircraft(deleteme.objectId, false);
										}
										ac.arrivalGate.Occupied = true;
										ac.arrivalGate.OccupiedById = ac.objectId;
									}
									ac.trafficState = TRAFFICSTATE.LANDING;
									ac.helipadLoc = null;
								}
							}
							// Any aircraft with an arrival gate claims it and switches to LANDING.
							if (ac.arrivalGate != null)
							{
								ac.arrivalGate.Occupied = true;
								ac.arrivalGate.OccupiedById = ac.objectId;

								ac.trafficState = TRAFFICSTATE.LANDING;
							}
						}

						// In this state the helicopter is moved by writing its position directly.
						// More than 20 NM from the user, it is removed instead, and it is parked
						// when ShowAiTraffic is off.
						if (ac.trafficState == TRAFFICSTATE.HOVER_TO_LAND)
						{
							if (distanceToUser > 20)
							{
								// remove object and park at airport
								RemoveAiAircraft(ac.objectId, false);
								if (!profile.ShowAiTraffic) parkAircraft(ac);
								return;
							}
							simconnect.TransmitClientEvent(ac.objectId, EVENTS.GEAR_DOWN, 1, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
							double distanceToGate = GeoCalc.distanceFeet(ac.currentLoc, ac.arrivalGate.Point);
							if (distanceToGate > 2)
							{
								double targetHeading = GeoCalc.degreeBearing(ac.currentLoc, ac.arrivalGate.Point);
								// Steps are scaled by the measured fps: each record moves the
								// helicopter 7.5 / fps ft toward the gate (for example 0.25 ft at
								// 30 fps). Each record also turns the heading by 0.0051 / fps
								// radians toward the gate's heading, and turning stops within 0.1
								// of it. Movement stops within 2 ft of the gate.
								double stepSize = 7.5 / fps;
								GeoLocation newPoint = GeoCalc.FindPointAtDistanceFrom(ac.currentLoc, targetHeading, stepSize / Definitions.NmInFeet);

								repositionStruct req = new repositionStruct();
								req.latitude = newPoint.Latitude;
								req.longitude = newPoint.Longitude;
								req.altitude = aips.altitude;
								double angleDiff = GeoCalc.GetAngleBetween(ac.arrivalGate.Point.Heading, ac.currentLoc.Heading);
								stepSize = 0.0051 / fps;
								if (angleDiff > 0.1) req.heading = aips.heading - stepSize;
								else if (angleDiff < -0.1) req.heading = aips.heading + stepSize;
								else req.heading = aips.heading;

								req.onGround = 0;

								simconnect.SetDataOnSimObject(DEFINITIONS.REPOSITION_STRUCT, ac.objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, req);
							}

							// Touchdown (isOnGround 1) ends the flight. The aircraft is set to
							// PARKED with a timestamp, the engine-stop, battery, strobe, beacon
							// and nav events are sent with 0, and ToggleFreeze is applied.
							if (aips.isOnGround == 1)
							{
								if (Definitions.logCreates)
								{
									double distanceToGate2 = GeoCalc.distanceFeet(ac.currentLoc, ac.arrivalGate.Point);
									double targetHeading = GeoCalc.degreeBearing(ac.currentLoc, ac.arrivalGate.Point);
									Console.WriteLine(ac.callsign + " touchdown at " + distanceToGate2 + " ft at " + targetHeading + " hdg " + ac.currentLoc.Heading);
								}

								ac.trafficState = TRAFFICSTATE.PARKED;
								ac.parkTimestamp = DateTime.Now;
								simconnect.TransmitClientEvent(ac.objectId, EVENTS.ENGINE_STOP, 1, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
								simconnect.TransmitClientEvent(ac.objectId, EVENTS.TOGGLE_MASTER_BATTERY_ALTERNATOR, 0, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
								simconnect.TransmitClientEvent(ac.objectId, EVENTS.STROBE_TOGGLE, 0, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

								simconnect.TransmitClientEvent(ac.objectId, EVENTS.BEACON_TOGGLE, 0, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
								simconnect.TransmitClientEvent(ac.objectId, EVENTS.NAV_TOGGLE, 0, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
								ToggleFreeze(ac, false, false, true);
							}
						}

						// The plan is converted once here and the state moves on, so the lift-off
						// starts with the next record.
						if (ac.trafficState == TRAFFICSTATE.HOVER_TO_DEPART_PREPARED)
						{
							foreach (GeoLocation p in ac.aifp.waypoints)
							{
								if (p.AirSpeed == 90) p.AirSpeed = aips.maxMach;
							}
							aiHandler.ChangeFlightplanIntoWpListAGL(ac);

							ac.trafficState = TRAFFICSTATE.HOVER_TO_DEPART;

							return;
						}
						// The helicopter drifts toward the first waypoint while more than 2 ft
						// away and climbs 3 / fps ft per record. At an AGL of 20 plus the
						// departure gate's altitude, it hands over to SLIDE_TO_DEPART.
						if (ac.trafficState == TRAFFICSTATE.HOVER_TO_DEPART)
						{
							double distanceToGate = GeoCalc.distanceFeet(ac.currentLoc, ac.aifp.waypoints[0]);
							GeoLocation newPoint = new GeoLocation(aips.latitude, aips.longitude);
							if (distanceToGate > 2)
							{
								double targetHeading = GeoCalc.degreeBearing(ac.currentLoc, ac.aifp.waypoints[0]);
								double stepSize = 7.5 / fps;
								newPoint = GeoCalc.FindPointAtDistanceFrom(ac.currentLoc, targetHeading, stepSize / Definitions.NmInFeet);

							}
							repositionStruct req = new repositionStruct();
							req.latitude = newPoint.Latitude;
							req.longitude = newPoint.Longitude;
							req.altitude = aips.altitude + 3 / fps;
							req.heading = aips.heading;
							req.onGround = 0;
							simconnect.SetDataOnSimObject(DEFINITIONS.REPOSITION_STRUCT, ac.objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, req);

							if (aips.altAGL >= 20.0 + ac.departureGate.Point.Altitude)
							{
								//start rotor
								ToggleFreeze(ac, true, true, false);
								ac.trafficState = TRAFFICSTATE.SLIDE_TO_DEPART;
							}


						}

						// Above speed 25 the data drops back to one record per second and the
						// state becomes ENROUTE.
						if (ac.trafficState == TRAFFICSTATE.SLIDE_TO_DEPART && aips.speed > 25) // helicopter liftoff, ignore taxi speed
						{
							simconnect.RequestDataOnSimObject(ac.boundDataRequest(), DEFINITIONS.AI_DATASTRUCT, ac.objectId, SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
							simconnect.RequestDataOnSimObject(ac.boundDataRequest(), DEFINITIONS.AI_DATASTRUCT, ac.objectId, SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
							ac.trafficState = TRAFFICSTATE.ENROUTE;

						}

						// After 30 seconds parked, the aircraft is replaced by a static copy at
						// its arrival gate. Its data request is stopped and its request slot
						// cleared (NO_REQUEST, offset -1), and the object is removed. The same
						// title is then created at the gate with OnGround set, and the aircraft is
						// enqueued in createAiFIFO alongside that request.
						if (ac.trafficState == TRAFFICSTATE.PARKED)
						{
							TimeSpan parkTime = new TimeSpan(DateTime.Now.Ticks - ac.parkTimestamp.Ticks);
							if (parkTime.TotalSeconds > 30)  // 30 seconds settle down after landing
							{
								simconnect.RequestDataOnSimObject(ac.boundDataRequest(), DEFINITIONS.AI_DATASTRUCT, ac.objectId, SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
								ac.baseDataRequest = DATA_REQUESTS.NO_REQUEST;
								ac.dataRequestOffset = -1;

								//final step: request position for create static
								RemoveAiAircraft(ac.objectId, false);

								//recreate as static aircraft
								ac.callsign = "LLTX_STATIC";
								SIMCONNECT_DATA_INITPOSITION init = new SIMCONNECT_DATA_INITPOSITION();
								init.Latitude = ac.arrivalGate.Point.Latitude;
								init.Longitude = ac.arrivalGate.Point.Longitude;
								init.Heading = ac.arrivalGate.Point.Heading;
								init.Altitude = 1000;
								init.OnGround = 1;
								simconnect.AICreateSimulatedObject(ac.title, init, DATA_REQUESTS.CREATE_STATIC_AIRCRAFT);
								createAiFIFO.Enqueue(ac);
							}
						}



						// Landing offline traffic first runs a freeze sequence. prepareFreeze
						// places the aircraft at the first waypoint's altitude (on the ground if
						// that altitude is 0 or less) and toggles the altitude freeze on. Five
						// seconds later the freeze is toggled off. Both steps return, so nothing
						// else runs during them.
						if (ac.trafficState == TRAFFICSTATE.LANDING)
						{
							if (ac.isFrozen)
							{
								//wait five seconds for stable state
								TimeSpan frozenTime = new TimeSpan(DateTime.Now.Ticks - ac.freezeTimestamp.Ticks);
								if (frozenTime.TotalSeconds > 5)
								{
									ac.isFrozen = false;
									simconnect.TransmitClientEvent(ac.objectId, EVENTS.FREEZE_ALTITUDE_TOGGLE, 0, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
								}
								else return;
							}
							if (ac.prepareFreeze)
							{
								ac.prepareFreeze = false;
								acLLAGLStruct init = new acLLAGLStruct();
								init.latitude = aips.latitude;
								init.longitude = aips.longitude;
								init.altitude = ac.aifp.waypoints[0].Altitude;
								init.simOnGround = (ac.aifp.waypoints[0].Altitude > 0 ? 0 : 1);
								simconnect.SetDataOnSimObject(DEFINITIONS.AC_LLAGLSTRUCT, ac.objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, init);
								simconnect.TransmitClientEvent(ac.objectId, EVENTS.FREEZE_ALTITUDE_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
								ac.isFrozen = true;
								ac.freezeTimestamp = DateTime.Now;
								return;
							}

							// The gate is claimed only if it is free; a gate already occupied is
							// left unchanged.
							if (ac.arrivalGate != null && !ac.arrivalGate.Occupied)
							{
								ac.arrivalGate.Occupied = true;
								ac.arrivalGate.OccupiedById = ac.objectId;
							}

							// A helicopter switches to visual-frame data once it is within 1000 ft
							// of the gate and below 300 ft plus the gate's altitude. gearDown
							// marks that the switch has happened, so it happens only once.
							if (ac.isHelicopter)
							{
								double distToGate = GeoCalc.distanceFeet(ac.currentLoc, ac.arrivalGate.Point);
								if (distToGate < 1000 && aips.altAGL < 300 + ac.arrivalGate.Point.Altitude && !ac.gearDown)
								{
									ac.gearDown = true;
									simconnect.RequestDataOnSimObject(ac.boundDataRequest(), DEFINITIONS.AI_DATASTRUCT, ac.objectId, SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
									simconnect.RequestDataOnSimObject(ac.boundDataRequest(), DEFINITIONS.AI_DATASTRUCT, ac.objectId, SIMCONNECT_PERIOD.VISUAL_FRAME, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);

								}
								// From then on, a currentWaypoint of -1 makes the code send the
								// gate as a single waypoint. hoverDistance keeps the smallest
								// distance to the gate seen so far. The hover starts within 100
								// ft, or as soon as the distance grows past that minimum:
								// distances of 400, 250, 180 then 190 start it at 190.
								if (ac.gearDown)
								{
									if (aips.currentWaypoint == -1)
										aiHandler.SendSingleWaypointToPlane(ac.objectId, ac.arrivalGate.Point);
									simconnect.TransmitClientEvent(ac.objectId, EVENTS.GEAR_DOWN, 1, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
									double distToTarget = GeoCalc.distanceFeet(ac.currentLoc, ac.arrivalGate.Point);
									if (ac.hoverDistance == 0 || distToTarget < ac.hoverDistance)
									{
										ac.hoverDistance = distToTarget;
									}
									if (distToGate < 100 || (ac.hoverDistance > 0 && distToTarget > ac.hoverDistance))
									{
										ac.trafficState = TRAFFICSTATE.HOVER_TO_LAND;
										simconnect.TransmitClientEvent(ac.objectId, EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
									}
								}
							}
							else
							{
								//remove aircraft
								if (distanceToUser > 20 && (aips.trafficState.ToLower().Equals("rollout") || aips.trafficState.ToLower().Equals("taxi in")))
								{
									//more than 20 NM away
									RemoveAiAircraft(ac.objectId, false);

									if (!profile.ShowAiTraffic) parkAircraft(ac);
									return;
								}

								// After the 20 NM removal above, fixed-wing traffic reporting
								// sleep or postflight support becomes a static at its arrival
								// gate. This works as in the PARKED case, but without the
								// 30-second wait.
								if (aips.trafficState.ToLower().Equals("sleep") || aips.trafficState.ToLower().Equals("postflight support"))
								{
									simconnect.RequestDataOnSimObject(ac.boundDataRequest(), DEFINITIONS.AI_DATASTRUCT, ac.objectId, SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
									ac.baseDataRequest = DATA_REQUESTS.NO_REQUEST;
									ac.dataRequestOffset = -1;

									ac.trafficState = TRAFFICSTATE.PARKED;
									ac.parkTimestamp = DateTime.Now;

									//final step: request position for create static
									RemoveAiAircraft(ac.objectId, false);


									//recreate as static aircraft
									ac.callsign = "LLTX_STATIC";

									SIMCONNECT_DATA_INITPOSITION init = new SIMCONNECT_DATA_INITPOSITION();
									init.Latitude = ac.arrivalGate.Point.Latitude;
									init.Longitude = ac.arrivalGate.Point.Longitude;
									init.Heading = ac.arrivalGate.Point.Heading;
									init.Altitude = 1000;
									init.OnGround = 1;
									simconnect.AICreateSimulatedObject(ac.title, init, DATA_REQUESTS.CREATE_STATIC_AIRCRAFT);
									createAiFIFO.Enqueue(ac);
								}
							}
						}
					}

				}
				else if (data.dwRequestID >= 6000u && data.dwRequestID <= 6999u)
				{
					// Request IDs 6000–6999 are helicopters moved through a separate chaser object
					// that is slewed on every update. The 7000–7999 branch puts the aircraft whose
					// chaserObjectId matches onto the chaser's position.
					step = "FSX_HELO_DATA";
					aips = (aiDataStruct)((object[])data.dwData)[0];

					uint key = data.dwObjectID;
					AiAircraft ac = aiHandler.getAiAircraft(key);
					if (ac != null)
					{
						if (ac.currentLoc == null) ac.currentLoc = new GeoLocation(aips.latitude, aips.longitude, aips.altitude, aips.pitch, aips.bank, GeoCalc.RadiansToDegrees(aips.heading), aips.speed);
						else
						{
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
						// In this branch distanceToUser is in nautical miles.
						double distanceToUser = GeoCalc.distanceFeet(userPosition, ac.currentLoc) / Definitions.NmInFeet;
						if (!viewableAIObjectIds.Contains(ac.objectId))
							viewableAIObjectIds.Add(ac.objectId);

						// prepareFreeze places the aircraft at the first waypoint's altitude and
						// returns. Unlike the offline branch, no freeze event follows.
						if (ac.prepareFreeze)
						{
							ac.prepareFreeze = false;
							acLLAGLStruct init = new acLLAGLStruct();
							init.latitude = aips.latitude;
							init.longitude = aips.longitude;
							init.altitude = ac.aifp.waypoints[0].Altitude;
							init.simOnGround = (ac.aifp.waypoints[0].Altitude > 0 ? 0 : 1);
							simconnect.SetDataOnSimObject(DEFINITIONS.AC_LLAGLSTRUCT, ac.objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, init);
							return;
						}

						// A chaserObjectId equal to Definitions.createId asks for a chaser to be
						// created. Lights, battery, engine start and gear-up events are sent, the
						// aircraft is added to CreateAiChaserFiFo, chaserObjectId is set to 0, and
						// CreateChaser is called. abovePad is 3 when an en-route helicopter
						// departs from a gate that shows a pad object.
						if (ac.chaserObjectId == Definitions.createId)
						{
							//maintain engine running and gear up
							ToggleFreeze(ac, true, true, true);
							simconnect.TransmitClientEvent(ac.objectId, EVENTS.TOGGLE_MASTER_BATTERY_ALTERNATOR, 1, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
							simconnect.TransmitClientEvent(ac.objectId, EVENTS.STROBE_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
							simconnect.TransmitClientEvent(ac.objectId, EVENTS.BEACON_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
							simconnect.TransmitClientEvent(ac.objectId, EVENTS.NAV_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
							simconnect.TransmitClientEvent(ac.objectId, EVENTS.ENGINE_START, 1, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
							simconnect.TransmitClientEvent(ac.objectId, EVENTS.GEAR_UP, 1, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

							ac.chaserObjectId = 0;
							CreateAiChaserFiFo.Add(ac);
							double abovePad = 0;
							if (ac.trafficState == TRAFFICSTATE.ENROUTE && ac.departureGate != null && ac.departureGate.showPadObject)
							{
								abovePad = 3;
							}
							ac.CreateChaser(simconnect, ac.currentLoc, GetFreeAiChaserCreateRequest(), abovePad);

							ac.lastWaypointChange = DateTime.Now;
						}
						else
						{
							// While chaserObjectId is 0, the chaser is not known yet and the
							// record is ignored.
							if (ac.chaserObjectId == 0) return;
							// If the engine reports no combustion, combStr is written to the
							// aircraft.
							if (aips.engCombustion == 0) simconnect.SetDataOnSimObject(DEFINITIONS.AC_COMBUSTION, ac.objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, combStr);
							TimeSpan creatingSince = new TimeSpan(DateTime.Now.Ticks - ac.CreateTimestamp.Ticks);
							if (ac.trafficState == TRAFFICSTATE.ENROUTE && creatingSince.TotalSeconds < 5)
							{
								return; //wait short, then keep slewing at park position
							}

							ac.addToView(dataGridView1, userPosition, ac.currentLoc);

							TimeSpan lastRefresh = new TimeSpan(DateTime.Now.Ticks - ac.AppendRouteCounter.Ticks);
							if (lastRefresh.TotalSeconds > profile.MainRefreshClock)
							{
								ac.AppendRouteCounter = DateTime.Now;
								ac.AppendCurrentRoute();
							}

							// A set arrival gate is taken over by this helicopter. Any other
							// occupant is removed, an ENROUTE state becomes LANDING, and the gear
							// goes down once the helicopter is within 1000 ft and below 300 ft
							// plus the gate's altitude.
							if (ac.arrivalGate != null)
							{

								if (!ac.arrivalGate.Occupied) ac.arrivalGate.Occupied = true;
								if (ac.arrivalGate.OccupiedById != ac.objectId)
								{
									RemoveAiAircraft(ac.arrivalGate.OccupiedById, false);
									ac.arrivalGate.OccupiedById = ac.objectId;
								}
								if (ac.trafficState == TRAFFICSTATE.ENROUTE)
									ac.trafficState = TRAFFICSTATE.LANDING;
								double distToGate = GeoCalc.distanceFeet(ac.currentLoc, ac.arrivalGate.Point);
								if (distToGate < 1000 && aips.altAGL < 300 + ac.arrivalGate.Point.Altitude && !ac.gearDown)
								{
									ac.gearDown = true;
									simconnect.TransmitClientEvent(ac.objectId, EVENTS.GEAR_DOWN, 1, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
								}
							}


							// The overshoot rule is the same as for offline helicopters, but with
							// 95 ft instead of 100. When the hover starts, the chaser's position
							// request is stopped and the chaser is removed, so from then on the
							// helicopter is moved directly from here.
							if (ac.trafficState == TRAFFICSTATE.LANDING && ac.gearDown)
							{
								double distToTarget = GeoCalc.distanceFeet(ac.currentLoc, ac.arrivalGate.Point);
								if (ac.hoverDistance == 0 || distToTarget < ac.hoverDistance)
								{
									ac.hoverDistance = distToTarget;
								}
								if (distToTarget < 95 || (ac.hoverDistance > 0 && distToTarget > ac.hoverDistance))
								{
									ac.trafficState = TRAFFICSTATE.HOVER_TO_LAND;
									simconnect.RequestDataOnSimObject(ac.chaserLoopRequest, DEFINITIONS.AC_POSITIONSTRUCT, ac.chaserObjectId, SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
									simconnect.AIRemoveObject(ac.chaserObjectId, DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
								}

							}

							if (ac.trafficState == TRAFFICSTATE.HOVER_TO_LAND)
							{
								//chk if flying away
								if (distanceToUser > 20)
								{
									RemoveAiAircraft(ac.objectId, false);
									if (!profile.ShowAiTraffic) parkAircraft(ac);
									return;
								}

								//stay at place
								double distanceToGate = GeoCalc.distanceFeet(ac.currentLoc, ac.arrivalGate.Point);
								double targetHeading = GeoCalc.degreeBearing(ac.currentLoc, ac.arrivalGate.Point);
								double stepSize = 0.0;
								if (distanceToGate > 2)
								{
									stepSize = 7.5 / fps;
								}
								GeoLocation newPoint = GeoCalc.FindPointAtDistanceFrom(ac.currentLoc, targetHeading, stepSize / Definitions.NmInFeet);


								// Besides descending by 4.8 / fps ft per record, the reposition
								// levels the aircraft. Pitch moves toward staticPitch and bank
								// toward 0 in steps of 0.0051 / fps radians, and a bank within
								// ±0.0017 is sent as 0.
								repositionStructPbh req = new repositionStructPbh();
								req.latitude = newPoint.Latitude;
								req.longitude = newPoint.Longitude;
								req.altitude = aips.altitude - (4.8 / fps);

								if (aips.pitch > aips.staticPitch)
								{
									req.pitch = aips.pitch - 0.0051 / fps;
								}
								if (aips.pitch < aips.staticPitch)
								{
									req.pitch = aips.pitch + 0.0051 / fps;
								}

								if (aips.bank > 0.0017)
								{
									req.bank = aips.bank - 0.0051 / fps;
								}
								if (aips.bank < -0.0017)
								{
									req.bank = aips.bank + 0.0051 / fps;
								}

								double angleDiff = GeoCalc.GetAngleBetween(ac.arrivalGate.Point.Heading, ac.currentLoc.Heading);
								stepSize = 0.0051 / fps;
								if (angleDiff > 0.1) req.heading = aips.heading - stepSize;
								else if (angleDiff < -0.1) req.heading = aips.heading + stepSize;
								else req.heading = aips.heading;
								req.onGround = 0;

								simconnect.SetDataOnSimObject(DEFINITIONS.REPOSITION_STRUCT_PBH, ac.objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, req);
								//confirm landing
								if (aips.altAGL <= aips.staticCgToGround + 1)
								{
									// The landing counts as done once AGL is within 1 ft of
									// staticCgToGround.
									ac.trafficState = TRAFFICSTATE.PARKED;
									ac.parkTimestamp = DateTime.Now;
									simconnect.TransmitClientEvent(ac.objectId, EVENTS.ENGINE_STOP, 1, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
									simconnect.TransmitClientEvent(ac.objectId, EVENTS.TOGGLE_MASTER_BATTERY_ALTERNATOR, 0, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
									simconnect.TransmitClientEvent(ac.objectId, EVENTS.STROBE_TOGGLE, 0, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

									simconnect.TransmitClientEvent(ac.objectId, EVENTS.BEACON_TOGGLE, 0, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
									simconnect.TransmitClientEvent(ac.objectId, EVENTS.NAV_TOGGLE, 0, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
									return;

								}
							}


							// This is the same static recreation as for offline traffic. A parked
							// helicopter always returns here, so the chaser control below never
							// runs for it.
							if (ac.trafficState == TRAFFICSTATE.PARKED)
							{
								TimeSpan parkTime = new TimeSpan(DateTime.Now.Ticks - ac.parkTimestamp.Ticks);
								if (parkTime.TotalSeconds > 30)
								{
									simconnect.RequestDataOnSimObject(ac.boundDataRequest(), DEFINITIONS.AI_DATASTRUCT, ac.objectId, SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
									ac.baseDataRequest = DATA_REQUESTS.NO_REQUEST;
									ac.dataRequestOffset = -1;

									//final step: request position for create static
									RemoveAiAircraft(ac.objectId, false);

									//recreate as static aircraft
									ac.callsign = "LLTX_STATIC";

									SIMCONNECT_DATA_INITPOSITION init = new SIMCONNECT_DATA_INITPOSITION();
									init.Latitude = ac.arrivalGate.Point.Latitude;
									init.Longitude = ac.arrivalGate.Point.Longitude;
									init.Heading = ac.arrivalGate.Point.Heading;
									init.Altitude = 1000;
									init.OnGround = 1;
									simconnect.AICreateSimulatedObject(ac.title, init, DATA_REQUESTS.CREATE_STATIC_AIRCRAFT);
									createAiFIFO.Enqueue(ac);
								}
								return;
							}

							// Chaser control runs at most every 100 ms, and only in ENROUTE and
							// LANDING. It slews the chaser along aifp.waypoints by setting the
							// altitude, heading, ahead, sideways, bank and pitch axes. Each axis
							// is driven by a velocity stored on the aircraft, which moves at most
							// a fixed step per pass toward its target.
							TimeSpan deltaChaserTimer = new TimeSpan(DateTime.Now.Ticks - ac.chaserTimer.Ticks);
							if (deltaChaserTimer.TotalMilliseconds >= 100)
							{
								ac.chaserTimer = DateTime.Now;
								ac.addToView(dataGridView1, userPosition, ac.currentLoc);

								if (ac.trafficState == TRAFFICSTATE.ENROUTE || ac.trafficState == TRAFFICSTATE.LANDING)
								{
									//check distance and speed

									GeoLocation nextTarget = ac.aifp.waypoints[ac.currentWaypointIndex];
									double distanceToNextWP = GeoCalc.distanceFeet(ac.chaserPosition, nextTarget);
									// A NaN distance is treated as 0, so the waypoint counts as
									// reached.
									if (double.IsNaN(distanceToNextWP)) distanceToNextWP = 0;
									double diffAltitude = nextTarget.Altitude - ac.currentLoc.AltAGL;
									TimeSpan changeSince = new TimeSpan(DateTime.Now.Ticks - ac.lastWaypointChange.Ticks);
									// The target advances when the chaser is within 50 ft or has
									// been on the same waypoint for 15 minutes. It only advances
									// if the waypoint's speed is over 25, or the altitude
									// difference is under 20 or over 1000 ft. A slow waypoint with
									// 20 to 1000 ft still to go keeps the target until the height
									// is matched. The index is capped at the last waypoint.
									if (distanceToNextWP < 50 || changeSince.TotalMinutes > 15)
									{
										if (nextTarget.AirSpeed > 25 || Math.Abs(diffAltitude) < 20 || Math.Abs(diffAltitude) > 1000)
										{
											//change target
											ac.currentWaypointIndex++;
											ac.lastWaypointChange = DateTime.Now;
											//assure not exceeding index
											if (ac.currentWaypointIndex >= ac.aifp.waypoints.Count) ac.currentWaypointIndex = ac.aifp.waypoints.Count - 1;

											if (ac.arrivalGate == null && ac.helipadLoc != null)
											{
												//assign arivalgate for helicopters here, just some time before arrival at landing
												Map map;
												if (airportMaps.TryGetValue(aiHandler.CutIcaoFromString(ac.toICAO), out map))
												{
													foreach (Node helipad in map.Helipads)
													{
														if (helipad.Point.Latitude == ac.helipadLoc.Latitude
														 && helipad.Point.Longitude == ac.helipadLoc.Longitude)
														{
															ac.arrivalGate = helipad;
															break;
														}
													}
													if (ac.arrivalGate == null)
													{
														foreach (Node gate in map.Gates)
														{
															if (gate.Point.Latitude == ac.helipadLoc.Latitude
															 && gate.Point.Longitude == ac.helipadLoc.Longitude)
															{
																ac.arrivalGate = gate;
																break;
															}
														}
													}
													if (ac.arrivalGate != null)
													{
														if (ac.arrivalGate.Occupied)
														{
															AiAircraft deleteme = aiHandler.getAiAircraft(ac.arrivalGate.OccupiedById);
															if (deleteme != null) RemoveAiAircraft(deleteme.objectId, false);
														}
														ac.arrivalGate.Occupied = true;
														ac.arrivalGate.OccupiedById = ac.objectId;
													}
													ac.trafficState = TRAFFICSTATE.LANDING;
													ac.helipadLoc = null;
												}
											}
											// Returning after a waypoint change leaves every axis
											// as it was until the next pass.
											return;
										}
									}


									int vs_set = 0;

									// set air speed
									double newSpeed = nextTarget.AirSpeed;
									// A speed of exactly 90 is replaced by maxMach, and so is 0
									// while the chaser is more than 100 ft from the waypoint.
									if (newSpeed == 90 || (newSpeed == 0 && distanceToNextWP > 100)) newSpeed = aips.maxMach;
									double deltaSpeed = 0;
									// From index 2 onward, the speed is interpolated by progress
									// along the leg. For example, a previous speed of 40, a target
									// of 80, a 1000 ft leg and 250 ft left give 40 + 40 × 0.75 =
									// 70.
									if (ac.currentWaypointIndex > 1)
									{
										double prevSpeed = ac.aifp.waypoints[ac.currentWaypointIndex - 1].AirSpeed;
										double prevDistance = GeoCalc.distanceFeet(ac.aifp.waypoints[ac.currentWaypointIndex - 1], nextTarget);
										if (prevDistance != 0)
										{
											deltaSpeed = newSpeed - prevSpeed;
											newSpeed = prevSpeed + deltaSpeed * (1 - distanceToNextWP / prevDistance);
										}
									}

									// Vertical control: predictedSeconds is the time to the
									// waypoint at newSpeed × NmInFeet / 3600 per second, doubled
									// while the speed is changing. The needed rate is diffAltitude
									// / predictedSeconds × 6, and it is replaced by 250 when fewer
									// than 60 seconds remain.
									if (Math.Abs(diffAltitude) > 0.5)
									{
										double predictedSeconds = 1;
										if (newSpeed != 0) predictedSeconds = distanceToNextWP / (newSpeed * Definitions.NmInFeet / 3600);
										if (deltaSpeed != 0) predictedSeconds = 2 * distanceToNextWP / (newSpeed * Definitions.NmInFeet / 3600);
										//here we get feet per second needed to overcome distance diff
										double vsNeeded = diffAltitude / predictedSeconds * 6;

										double factor;

										factor = diffAltitude / 50; // eg 100 ft above => factor = 2, linearize
										// The factor is only capped from above, so differences
										// under 50 ft scale the rate down; for example, 25 ft
										// gives 0.5. A negative difference gives a negative
										// factor.
										if (factor > 1) factor = 1;

										double targetRate = vsNeeded;
										if (predictedSeconds < 60)
										{
											targetRate = 250;
										}
										// The rate is divided by 30, scaled by the factor, and
										// halved when descending.
										targetRate = targetRate / 30.0 * factor;
										if (diffAltitude < 0)
										{
											targetRate *= 0.5;
										}

										//stepwise approach to needed value to reduce oszilation
										double vDiff = targetRate - ac.verticalVelocity;
										// verticalVelocity moves at most 0.7 per pass toward its
										// target. For example, going from 0 to a target of 2 takes
										// three passes: 0.7, 1.4, 2.0.
										if (vDiff > 0.7) vDiff = 0.7;
										if (vDiff < -0.7) vDiff = -0.7;

										ac.verticalVelocity += vDiff;
										//make a square function result before encode
										vs_set = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(ac.verticalVelocity * Definitions.FeetInMeters * 3.084e+06))));
										// The slew value comes from the square root of the scaled
										// velocity, passed through LinearizeRate. Its sign is set
										// afterwards and is negative whenever the waypoint lies
										// above.
										if (diffAltitude > 0)
											vs_set *= -1;

										// A positive (descending) command while AGL is 0 or below
										// is sent as 0.
										if (vs_set <= 0 || ac.currentLoc.AltAGL > 0)
											simconnect.TransmitClientEvent(ac.chaserObjectId, EVENTS.AXIS_SLEW_ALT_SET, EncodeInt(vs_set), NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
										else
											simconnect.TransmitClientEvent(ac.chaserObjectId, EVENTS.AXIS_SLEW_ALT_SET, EncodeInt(0), NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);


									}


									//set heading
									double degHeadingToTarget = GeoCalc.degreeBearing(ac.chaserPosition, nextTarget);

									double diffHeading = GeoCalc.GetAngleBetween(ac.chaserPosition.Heading, degHeadingToTarget);


									// Within 50 ft of the waypoint, the chaser turns to the
									// waypoint's own heading instead of toward its position.
									if (distanceToNextWP < 50) diffHeading = GeoCalc.GetAngleBetween(ac.chaserPosition.Heading, nextTarget.Heading);
									// The turn request is diffHeading / 120, limited to ±0.1. For
									// example, 6° gives 0.05 and 30° gives 0.1.
									double fraction = diffHeading / 120;
									double max_bank = 0.1;
									if (fraction > max_bank) fraction = max_bank;
									if (fraction < -max_bank) fraction = -max_bank;

									//get bank influence on turn velocity
									double bank_effect = ac.horizontalVelocity / 150 * 0.79 * Math.Abs(fraction / max_bank);
									//override at halting
									double factorStop = ac.horizontalVelocity / 360.0;
									// factorStop shrinks the slewed turn with speed.
									// horizontalVelocity 180 gives 1 - 0.5 = 0.5, and 360 or more
									// gives 0.
									if (factorStop > 1) factorStop = 1;
									factorStop = 1 - factorStop;
									fraction = fraction * factorStop;


									// bank_effect grows with speed and with the share of the
									// maximum turn: horizontalVelocity 150 at full turn gives
									// 0.79. It is later capped at ±0.34, and its sign is opposite
									// to the turn fraction.
									if (fraction > 0) bank_effect = bank_effect * -1;

									//stepwise approach to needed value to reduce oszilation
									double hDiff = fraction - ac.turnVelocity;
									if (hDiff > 0.7) hDiff = 0.7;
									if (hDiff < -0.7) hDiff = -0.7;

									ac.turnVelocity += hDiff;
									// The heading axis uses the same square-root encoding with its
									// own scale. A positive turnVelocity is sent as a negative
									// value.
									vs_set = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(ac.turnVelocity * 1.124e+07))));
									if (ac.turnVelocity > 0)
										vs_set *= -1;

									simconnect.TransmitClientEvent(ac.chaserObjectId, EVENTS.AXIS_SLEW_HEADING_SET, EncodeInt(vs_set), NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

									//set forward speed
									if (newSpeed == 0 && distanceToNextWP > 10) newSpeed = 1;
									// A zero target speed more than 10 ft from the waypoint has
									// already become 1. The target in feet per second is newSpeed
									// × NmInFeet / 3600, approached by at most 0.7 per pass. The
									// sideways axis is always set to 0.
									double targetVelocity = newSpeed * Definitions.NmInFeet / 60 / 60;
									double sDiff = targetVelocity - ac.horizontalVelocity;
									if (sDiff > 0.7) sDiff = 0.7;
									if (sDiff < -0.7) sDiff = -0.7;

									ac.horizontalVelocity += sDiff;
									vs_set = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(ac.horizontalVelocity * Definitions.FeetInMeters * 45678))));
									simconnect.TransmitClientEvent(ac.chaserObjectId, EVENTS.AXIS_SLEW_AHEAD_SET, EncodeInt(vs_set), NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

									vs_set = 0;
									simconnect.TransmitClientEvent(ac.chaserObjectId, EVENTS.AXIS_SLEW_SIDEWAYS_SET, EncodeInt(vs_set), NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

									if (bank_effect > 0.34) bank_effect = 0.34;
									if (bank_effect < -0.34) bank_effect = -0.34;

									//stepwise approach to needed value to reduce oszilation
									double bankNeeded = GeoCalc.GetAngleBetweenRadians(bank_effect, aips.bank);
									// bankNeeded is the angular difference between the wanted bank
									// and the current bank. Its target scales with speed
									// (horizontalVelocity / 50), and bankVelocity may change by up
									// to 2.7 per pass.
									double bankTarget = bankNeeded / 60 * 8 * (ac.horizontalVelocity / 50);
									double bDiff = bankTarget - ac.bankVelocity;
									if (bDiff > 2.7) bDiff = 2.7;
									if (bDiff < -2.7) bDiff = -2.7;

									ac.bankVelocity += bDiff;
									//make a square function result before encode
									vs_set = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(ac.bankVelocity * 1.124e+07))));
									if (bankNeeded > 0)
										vs_set *= -1;

									simconnect.TransmitClientEvent(ac.chaserObjectId, EVENTS.AXIS_SLEW_BANK_SET, EncodeInt(vs_set), NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

									//pitch in rad compensated for acceleration/deceleration
									double pitchReq = 0;
									// The pitch target has three parts: 0.34 times the relative
									// speed gap, 0.034 for each third of maxMach in newSpeed, and
									// staticPitch below 20 ft AGL. The correction is capped at
									// 0.17 on the positive side and ignored under 0.006. Its rate
									// shrinks with speed, down to 1% of full.
									if (targetVelocity != 0) pitchReq = ((targetVelocity - ac.horizontalVelocity) / targetVelocity * 0.34);
									pitchReq += newSpeed / (aips.maxMach / 3) * 0.034;
									if (aips.altAGL < 20) pitchReq += ac.staticPitch;
									bankNeeded = GeoCalc.GetAngleBetweenRadians(pitchReq, aips.pitch);
									if (bankNeeded > 0.17) bankNeeded = 0.17;

									if (Math.Abs(bankNeeded) > 0.006) //ignore small changes
									{
										double speedFactor = 1 - ac.horizontalVelocity / 360; //decrease pitch velocity on high speed
										if (speedFactor < 0.01) speedFactor = 0.01;
										double pitchTarget = bankNeeded * 0.25 * speedFactor;
										double pDiff = pitchTarget - ac.pitchVelocity;
										if (pDiff > 2.7) pDiff = 2.7;
										if (pDiff < -2.7) pDiff = -2.7;

										ac.pitchVelocity += pDiff;
										//make a square function result before encode
										vs_set = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(ac.pitchVelocity * 1.124e+07))));
										if (bankNeeded > 0)
											vs_set *= -1;

										simconnect.TransmitClientEvent(ac.chaserObjectId, EVENTS.AXIS_SLEW_PITCH_SET, EncodeInt(vs_set), NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
									}
								}

							}
						}
					}

				}
				else if (data.dwRequestID >= 7000u && data.dwRequestID <= 7999u)
				{
					// Request IDs 7000–7999 are position records of chaser objects. The offline
					// aircraft whose chaserObjectId matches is placed on the chaser: its altitude
					// is lowered by 6.4 plus its staticCgToGround, and its pitch is offset by
					// staticPitch. chaserPosition keeps the same values for the chaser control in
					// the helicopter branch.
					step = "AI_CHASER_LOOP_BASE";
					//update chaser in air without refeshing sim
					acPsus = (acPositionStruct)((object[])data.dwData)[0];

					//search for chaser src object
					AiAircraft ai = null;
					foreach (AiAircraft problem in aiHandler.offlineTraffic)
					{
						if (problem.chaserObjectId == data.dwObjectID)
						{
							ai = problem;
							break;
						}
					}
					if (ai != null)
					{

						//step 1 calc new position
						ai.chaserPosition.Latitude = acPsus.latitude;
						ai.chaserPosition.Longitude = acPsus.longitude;
						ai.chaserPosition.Altitude = acPsus.altitude - (6.4) + ai.staticCgToGround;
						ai.chaserPosition.Pitch = acPsus.pitch;
						ai.chaserPosition.Bank = acPsus.bank;
						ai.chaserPosition.Heading = GeoCalc.RadiansToDegrees(acPsus.heading);
						ai.chaserPosition.AirSpeed = acPsus.speed;


						//positioning source
						acLLAStruct req = new acLLAStruct();
						req.latitude = acPsus.latitude;
						req.longitude = acPsus.longitude;
						req.altitude = acPsus.altitude - (6.4) + ai.staticCgToGround; //make AI to stay centered at chaser
						simconnect.SetDataOnSimObject(DEFINITIONS.AC_LLASTRUCT, ai.objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, req);

						acPBHStruct offsets = new acPBHStruct();
						offsets.heading = acPsus.heading;
						offsets.pitch = acPsus.pitch - 0 + ai.staticPitch;
						offsets.bank = acPsus.bank;
						simconnect.SetDataOnSimObject(DEFINITIONS.AC_PBHSTRUCT, ai.objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, offsets);
					}


				}
				else
				{
					switch ((DATA_REQUESTS)data.dwRequestID)
					{
						// This case refreshes userPosition in place, which every AI branch reads,
						// and counts one frame in simFrames for the fps average.
						case DATA_REQUESTS.USER_DATA_LOOP: // USER_DATA_LOOP
							userAcpSus = (acPositionStruct)((object[])data.dwData)[0];
							userPosition.Latitude = userAcpSus.latitude;
							userPosition.Longitude = userAcpSus.longitude;
							userPosition.Altitude = userAcpSus.altitude;
							userPosition.Pitch = userAcpSus.pitch;
							userPosition.Bank = userAcpSus.bank;
							userPosition.Heading = GeoCalc.RadiansToDegrees(userAcpSus.heading);
							userPosition.AirSpeed = userAcpSus.speed;
							userPosition.AltAGL = userAcpSus.altAGL;
							userPosition.OnGround = userAcpSus.onGround;
							simFrames++;
							// lastMetar holds the next due time. Once that time has passed, it
							// moves 15 minutes ahead, the sim time may be set, and the weather
							// report nearest the user is fetched. The report's QNH goes to the
							// profile and the numeric control, the weather is applied if
							// AutoRefreshWeather is on, and the weather button is enabled only
							// when a report was found. A failed request is ignored until the next
							// due time.
							if (lastMetar.CompareTo(DateTime.Now) < 0)
							{
								lastMetar = DateTime.Now.AddMinutes(15);
								if (profile.AutoRefreshTime) SetCurrentTime();
								try
								{
									closestMetar = noaaClient.RequestStationReports(userPosition, allMetars);
									if (closestMetar != null)
									{
										profile.QNH = closestMetar.qnh;
										nudQnH.Value = Convert.ToDecimal(closestMetar.qnh);
										if (profile.AutoRefreshWeather)
											SetWeather();
										bSetWeather.Enabled = true;
									}
									else
									{
										bSetWeather.Enabled = false;
									}
								}
								catch { }
							}
							// In LIVE mode with ShowAiTraffic on, traffic settings are requested
							// on the first call and whenever the user crosses
							// ShowAiTrafficThresholdAlt AGL. belowAiThreshold remembers the
							// current side, so nothing is sent while it stays the same.
							if (profile.mode == OPERATION_MODE.LIVE && profile.ShowAiTraffic)
							{
								bool belowThreshold = false;
								if (userPosition.AltAGL < profile.ShowAiTrafficThresholdAlt)
								{
									belowThreshold = true;
								}
								if (belowAiThreshold != belowThreshold || firstCall)
								{
									belowAiThreshold = belowThreshold;
									simconnect.RequestTrafficSettings(DATA_REQUESTS.SET_AI_SLIDERS);
								}
							}
							// On the first call the user position is enqueued once into
							// _userPosition. The one-second case enqueues it again on each refresh
							// cycle.
							if (firstCall)
							{
								_userPosition.Enqueue(userPosition);
								firstCall = false;
							}
							uint objectIdToVerify;
							// Each object ID queued for checking is requested once with
							// CHECK_OBJECT. The replies arrive in the REQUEST_OBJECT_CHECK case,
							// which can queue an ID again.
							while (verifyAIObjectIds.TryDequeue(out objectIdToVerify))
							{

								simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_OBJECT_CHECK, DEFINITIONS.CHECK_OBJECT, objectIdToVerify, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
							}

							//try to assign user position to airport
							if (myDepartureGate == null && userAcpSus.altAGL < 50 && userAcpSus.speed == 0 && aircraftName.category != null && (aircraftName.category.Equals("Airplane") || aircraftName.category.Equals("Helicopter")))
							{
								//test if user is close to an airport
								foreach (Map map in airportMaps.Values)
								{
									// The user's gate is looked for only while no departure gate
									// is known, the user sits still below 50 ft AGL, and the
									// category is Airplane or Helicopter. Each airport map within
									// 5 NM is searched in turn for a helipad, then a gate, within
									// 100 ft. The node found is marked occupied with OccupiedById
									// 0, after removing any AI aircraft that held it.
									double distanceToMap = GeoCalc.distanceFeet(userPosition, map.Location);
									if (distanceToMap < 5 * Definitions.NmInFeet) // val=5 Nm for ap recog.
									{
										//find starting position
										foreach (Node gate in map.Helipads)
										{
											distanceToMap = GeoCalc.distanceFeet(userPosition, gate.Point);
											if (distanceToMap < 100) // val=100 ft dist from heliport
											{
												myDepartureGate = gate;
												break;
											}
										}
										if (myDepartureGate == null)
										{
											foreach (Node gate in map.Gates)
											{
												distanceToMap = GeoCalc.distanceFeet(userPosition, gate.Point);
												if (distanceToMap < 100) // val=100 ft dist from gate
												{
													myDepartureGate = gate;
													break;
												}
											}
										}
										if (myDepartureGate != null)
										{
											if (myDepartureGate.Occupied)
											{
												AiAircraft deleteme = aiHandler.getAiAircraft(myDepartureGate.OccupiedById);
												if (deleteme != null) RemoveAiAircraft(deleteme.objectId, false);
											}
											myDepartureGate.Occupied = true;
											myDepartureGate.OccupiedById = 0;
										}

									}
									if (myDepartureGate != null) break;
								}
							}

							break;
						/*******************************************************************************/
						// GE_ONE_SECOND_LOOP
						/*******************************************************************************/
						case DATA_REQUESTS.GE_ONE_SECOND_LOOP:
							// Every GeLiveInterval calls, the live KML file is rewritten. The
							// first export also writes the loop file and, if GeAutoStart is set
							// and the viewer process is not running, opens it with Process.Start.
							geCounter++;
							if (geCounter >= profile.GeLiveInterval)
							{
								geCounter = 0;
								kmlHandler.KmlExportLive(userPosition, aiHandler.liveAI, aiHandler.offlineTraffic, lastSelectedId);
								if (!geLiveActive)
								{
									geLiveActive = true;
									string liveKml = kmlHandler.KmlExportLiveLoop(userPosition);
									if (profile.GeAutoStart && !profile.isProcessRunning("googleearth"))
									{
										Process.Start(liveKml);
									}
								}
							}
							// With follow on, the view file is rewritten whenever the user has
							// moved more than GeFollowAltitude / 5 NM since the last rewrite. The
							// view is placed that far ahead along the user's heading, or on the
							// user when AirSpeed is 0; for example, a value of 10 rewrites every 2
							// NM.
							if (geLiveActive && profile.GeFollowUser)
							{
								if (lastUserPosition == null)
								{
									lastUserPosition = userPosition.clone();

								}
								else
								{
									double dist = GeoCalc.distanceFeet(userPosition, lastUserPosition) / Definitions.NmInFeet;
									if (dist > profile.GeFollowAltitude / 5)
									{
										lastUserPosition = userPosition.clone();
										GeoLocation followPoint = GeoCalc.FindPointAtDistanceFrom(userPosition, userPosition.Heading, profile.GeFollowAltitude / 5);
										if (userPosition.AirSpeed == 0)
										{
											followPoint = userPosition.clone();
										}
										string liveKml = kmlHandler.KmlExportLiveLoop(followPoint);
										Process.Start(liveKml);
									}
								}
							}
							break;
						/*******************************************************************************/
						// ONE_SECOND_LOOP
						/*******************************************************************************/
						case DATA_REQUESTS.ONE_SECOND_LOOP: // ONE_SECOND_LOOP
							// Housekeeping for all traffic. The wait dialog is closed before the
							// pause check, so it still closes while the sim is paused.
							step = "ONE_SECOND_LOOP";
							if (_closeWaitDlg)
							{
								_closeWaitDlg = false;
								CloseWaitWindow();
							}
							if (SimPaused) return;
							acPositionStruct acps = (acPositionStruct)((object[])data.dwData)[0];
							labelTotalFlights.Text = "" + aiHandler.ActiveAircraft;
							// fps is averaged with the frames counted since the last tick: an fps
							// of 30 and 40 new frames give 35. simFrames is then reset.
							fps = (fps + simFrames) / 2.0;
							simFrames = 0;


							// Sim time and the airport list are requested on every tick. The time
							// reply sets localTime in the REQUEST_TIME case.
							simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_TIME, DEFINITIONS.TIMEDATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);

							simconnect.RequestFacilitiesList(SIMCONNECT_FACILITY_LIST_TYPE.AIRPORT, DATA_REQUESTS.REQUEST_AIRPORT_LIST);

							if (profile.AutoAdjustRange)
							{

								// The range follows height: 15 on the ground, rising linearly to
								// 80 at 30000 ft AGL and staying 80 above that. For example, 15000
								// ft gives 15 + 32.5 = 47.5, which rounds to 48. The trackbar's
								// Scroll handler is called by hand because setting Value in code
								// does not raise Scroll.
								int rangeAccordingToAlt = 80;
								if (userPosition.AltAGL < 30000)
									rangeAccordingToAlt = Convert.ToInt32(15 + userPosition.AltAGL / 30000.0 * 65);
								if (rangeAccordingToAlt != trBRange.Value)
								{
									trBRange.Value = rangeAccordingToAlt;
									trBRange_Scroll(null, null);
								}

							}
							// Auto spotting switches the view every AutoSpotMinutes to a random
							// grid row, unless the current selection is in a preferred phase
							// (landing, or taxi-in when that is included). The new aircraft must
							// differ from the current one, must not be parked, and must match a
							// preferred phase if one is set. Helicopters are viewed through their
							// chaser object.
							if (autoSpottingOn)
							{
								TimeSpan delta = new TimeSpan(DateTime.Now.Ticks - lastAiSwitch.Ticks);
								if (delta.TotalMinutes > profile.AutoSpotMinutes)
								{
									bool canSwitch = true;
									foreach (AiAircraft ai in aiHandler.liveAI)
									{
										if (ai.objectId == lastSelectedId)
										{
											if (profile.AutoSpotPreferLanding
												&& (ai.trafficState == TRAFFICSTATE.LANDING
													|| ai.trafficState == TRAFFICSTATE.TOUCHDOWN_PREPARED
													|| ai.trafficState == TRAFFICSTATE.TOUCHDOWN_SET
													|| (profile.AutoSpotIncludeTaxi
														&& ai.trafficState == TRAFFICSTATE.TAXI_IN)))
											{
												canSwitch = false;
												break;
											}
										}
									}
									if (canSwitch)
									{
										foreach (AiAircraft ai in aiHandler.offlineTraffic)
										{
											if (ai.objectId == lastSelectedId)
											{
												if ((profile.AutoSpotPreferLanding
													&& (ai.trafficState == TRAFFICSTATE.LANDING
														|| ai.trafficState == TRAFFICSTATE.TOUCHDOWN_PREPARED
														|| ai.trafficState == TRAFFICSTATE.TOUCHDOWN_SET))
													|| (profile.AutoSpotIncludeTaxi
														&& ai.trafficState == TRAFFICSTATE.TAXI_IN))
												{
													canSwitch = false;
													break;
												}
											}
										}
										if (canSwitch && dataGridView1.Rows.Count > 0)
										{
											// Only one random row is tried per tick; if it does
											// not qualify, the next tick tries again.
											int rowNumber = rnd.Next(dataGridView1.Rows.Count);
											uint objectId = (uint)dataGridView1.Rows[rowNumber].Cells[0].Value;
											AiAircraft ai = aiHandler.getAiAircraft(objectId);
											if (ai.objectId != lastSelectedId
												&& ai.trafficState != TRAFFICSTATE.PARKED
												&& ((profile.AutoSpotPreferLanding && (ai.trafficState == TRAFFICSTATE.LANDING
														|| ai.trafficState == TRAFFICSTATE.TOUCHDOWN_PREPARED
														|| ai.trafficState == TRAFFICSTATE.TOUCHDOWN_SET))
													|| (profile.AutoSpotPreferTakeoff && (ai.trafficState == TRAFFICSTATE.TAKEOFF))
													|| (!profile.AutoSpotPreferLanding && !profile.AutoSpotPreferTakeoff)))
											{
												//check is helicopter
												if (ai.isHelicopter)
												{
													SwitchToAiView(ai.chaserObjectId);
												}
												else
												{
													SwitchToAiView(ai.objectId);
												}
												// This break leaves the switch statement, so on a
												// tick that changes the view, the rest of the
												// one-second work is skipped.
												break;
											}
										}
									}
								}
							}

							// IDs to drop are collected in removeAiBuffer and removed after the
							// loop, so the buffer does not change while it is being enumerated. An
							// entry already known to aiHandler is dropped. An entry not yet
							// flagged requestCreate keeps waiting for data and, unless it is
							// taxiing live, is dropped after more than 3 × MainRefreshClock ticks.
							List<string> removeAiBuffer = new List<string>();
							foreach (AiAircraft ai in createAiBuffer.Values)
							{
								if (aiHandler.getAiAircraft(ai.icao24)!=null)
								{
									removeAiBuffer.Add(ai.icao24);

									if (Definitions.logCreates)
										profile.logIt("already created: " + ai.title + " " + ai.callsign);
								}
								else
								{
									lastCreate = DateTime.Now;

									if (!ai.requestCreate)
									{
										//still in buffer, collecting more data
										if (ai.trafficState != TRAFFICSTATE.TAXI_LIVE)
										{
											ai.createCounter++;
											if (ai.createCounter > 3 * profile.MainRefreshClock)
											{
												//something has gone wrong
												removeAiBuffer.Add(ai.icao24);

												if (Definitions.logCreates) profile.logIt("createAc aborted: " + ai.title + " " + ai.callsign);
											}
										}

									}
									else if (ai.displayedType == null)
									{
										if (Definitions.logCreates)
											profile.logIt("createAc.displayedType == null");
										// Without a type, the livery is looked up only once
										// (liveryRequested). For the OPENSKY source outside LIVE
										// mode, the lookup runs on a BackgroundWorker, started
										// only while backgroundWorkerRunning is false, and the
										// dispatch below is skipped. Otherwise the model comes
										// from the icao24 assignment, or from a default model
										// chosen by start altitude and speed and shown as "???".
										if (!ai.liveryRequested)
										{
											ai.liveryRequested = true;
											if (Definitions.logCreates) profile.logIt("!createAc.liveryRequested" + ai.title + " " + ai.callsign);
											bool background = false;
											try
											{
												if (profile.Datasource == DATASOURCE.OPENSKY)
												{
													if (profile.mode == OPERATION_MODE.LIVE)
														profile.GetModelFromDatabase(ai);
													else
													{
														background = true;
														if (!backgroundWorkerRunning)
														{
															OnlineTypeWorkerObject taw = new OnlineTypeWorkerObject();
															taw.createAc = ai;
															taw.onlineClient = new OpenSkyClient();
															taw.onlineClient.RequestStop(); // only its flight lookup is wanted: its polling stops at its first tick
															BackgroundWorker bgw = new BackgroundWorker();
															bgw.DoWork += new DoWorkEventHandler(backgroundWorker1_DoWork);
															bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker1_RunWorkerCompleted);
															myBackWorkers.Add(bgw);
															bgw.RunWorkerAsync(taw);

															if (profile.Datasource == DATASOURCE.FLIGHTAWARE)
															{
																flightAwareCost += profile.FlightAwareFeeClass3;
																labelCost.Text = "Current cost: $" + Math.Round(flightAwareCost, 2);
															}
														}
													}
												}
											}
											catch (Exception exp)
											{
												profile.logIt(exp.Message);
											}
											if (!background)
											{
												Icao24Assignment icao = profile.GetModelForIcao24(ai.icao24);
												if (icao != null)
												{
													ai.displayedType = icao.typeIcao;
													ai.title = icao.title;
												}
												if (ai.title == null)
												{
													ai.displayedType = "???";
													ai.title = profile.GetDefaultModel(ai.startLoc.Altitude, ai.startLoc.GroundSpeed);
													ai.airline = profile.GetAirlineForFlight(ai.callsign);
												}

												// With RemoveDefault on, default-model aircraft go
												// into removedAi, which blocks recreation until they
												// are seen above AglLimit and climbing. A failed
												// dispatch is handled the same way.
												if (profile.RemoveDefault && ai.isDefaultModel)
												{
													removeAiBuffer.Add(ai.icao24);

													removedAi.Add(ai.icao24);
													if (Definitions.logCreates) profile.logIt("No defaults: " + ai.title + " " + ai.callsign);
												}
												else
												{
													if (!aiHandler.dispatchAiAircraft(ai))
													{
														removedAi.Add(ai.icao24);
														removeAiBuffer.Add(ai.icao24);

														if (Definitions.logCreates) profile.logIt("couldn't dispatch 1: " + ai.title + " " + ai.callsign);
													}
												}
											}
										}
									}
									else
									{
										// An entry that already has a type is dispatched directly,
										// once. A manual icao24 assignment wins; otherwise the
										// database supplies the model. Default models are only
										// added to removedAi here and stay in the buffer.
										if (!ai.liveryRequested)
										{
											ai.liveryRequested = true;

											if (Definitions.logCreates)
												profile.logIt("Create directly");

											//we have manual icao24 or title assignment change, or newly downloaded append data
											Icao24Assignment icao = profile.GetModelForIcao24(ai.icao24);
											if (icao != null)
											{
												ai.displayedType = icao.typeIcao;
												ai.title = icao.title;
											}
											else
											{
												profile.GetModelFromDatabase(ai);
											}

											if (profile.RemoveDefault && ai.isDefaultModel)
											{
												removedAi.Add(ai.icao24);
											}
											else
											{

												//dispatch directly, assuming that the object is to be shown for first time
												if (!aiHandler.dispatchAiAircraft(ai))
												{
													removedAi.Add(ai.icao24);

													removeAiBuffer.Add(ai.icao24);

													if (Definitions.logCreates) profile.logIt("couldn't dispatch 2: " + ai.title + " " + ai.callsign);
												}
											}
										}
									}
								}
							}
							// Status label showing the number of background workers, buffered
							// creates and removed IDs.
							lbnumbw.Text = myBackWorkers.Count + " " + createAiBuffer.Count + " " + removedAi.Count;
							foreach (string icao24 in removeAiBuffer)
							{

								RemoveFromCreateBuffer(icao24, 2);
							}
							//remove static close to user
							foreach (AiAircraft ai in aiHandler.staticAircraft)
							{
								double distanceToUser = GeoCalc.distanceFeet(userPosition, ai.startLoc);
								TimeSpan parkTime = new TimeSpan(DateTime.Now.Ticks - ai.parkTimestamp.Ticks);
								// Statics are removed after the parking timeout, beyond 30 NM,
								// when the user is within 300 ft on the ground, or (with the lower
								// limit on) when the user is more than LowerAltitudeRange above the
								// ground. Only one removal per second, because of the break.
								if (parkTime.TotalMinutes > profile.ParkingTime
									|| distanceToUser > 30 * Definitions.NmInFeet
									|| (distanceToUser < 300 && userPosition.AltAGL < 50)
									|| (profile.LowerAltitudeLimit && userPosition.AltAGL > profile.LowerAltitudeRange))
								{
									//static time timeout or distance
									simconnect.AIRemoveObject(ai.objectId, DATA_REQUESTS.NO_REQUEST);
									//remove from arrivalgate
									if (ai.arrivalGate != null)
										ai.arrivalGate.Occupied = false;

									aiHandler.staticAircraft.Remove(ai);

									break;
								}
							}
							//add offline traffic
							foreach (AiAircraft ai in aiHandler.offlineTraffic)
							{
								//add dispatch randomness for departures based on weather
								double dTraf = 50000; //maximum distance
								// Weather limits only apply to traffic waiting to depart or
								// arrive. Strong wind or rain skips dispatch, while poor
								// visibility or the weekend doubles dTraf. dayOfWeek 1 and 7 are
								// the weekend days. A larger dTraf makes dispatch rarer.
								if (ai.trafficState == TRAFFICSTATE.OUTBOUND || ai.trafficState == TRAFFICSTATE.INBOUND)
								{
									if (ai.isHelicopter)
									{
										if (acps.windSpeed > 50 || acps.precipRate > 3)
										{
											//too much ww
											continue;
										}
										else
										{
											if (acps.visibility < 2000 || acps.precipRate > 3) dTraf *= 2;
											if (ai.isMilitary && (acps.dayOfWeek == 1 || acps.dayOfWeek == 7)) dTraf *= 2;
										}
									}
									else if (ai.isMilitary)
									{
										if (acps.windSpeed > 120)
										{
											//too much ww
											continue;
										}
										else
										{
											if (acps.dayOfWeek == 1 || acps.dayOfWeek == 7) dTraf *= 2;
										}
									}
									else
									{
										if (acps.windSpeed > 30 || acps.precipRate > 2)
										{
											//too much ww
											continue;
										}
										else if (acps.dayOfWeek == 1 || acps.dayOfWeek == 7) dTraf *= 2;
									}
								}
								// Parked outbound traffic departs at random. trafficRandom is
								// dTraf / OfflineTrafficPercent, multiplied by 5 before 06:00 or
								// after 20:00 (localTime is in seconds of the day), and the
								// aircraft is dispatched when rnd.Next(trafficRandom) < 5. For
								// example, 50000 / 50 = 1000 gives 5 in 1000 per tick by day and 5
								// in 5000 at night. Objects that are not created yet (ID 0 or
								// createId) are skipped.
								if (profile.AddOfflineTraffic && profile.OfflineTrafficPercent > 0 && ai.trafficState == TRAFFICSTATE.OUTBOUND)
								{
									if (ai.objectId == 0 || ai.objectId == Definitions.createId)
									{
										continue;
									}
									int trafficRandom = Convert.ToInt32(dTraf / profile.OfflineTrafficPercent);
									if (localTime < 21600 || localTime > 72000) trafficRandom = trafficRandom * 5;
									if (rnd.Next(trafficRandom) < 5)
									{
										//dispatch outbound
										ai.trafficState = TRAFFICSTATE.ENROUTE;
										if (Definitions.logCreates) Console.WriteLine("Dispatch offline outbound");
										// A replaceObject aircraft is swapped for a new non-ATC
										// aircraft at its departure gate, on the ground when the
										// gate altitude is 0. The swap completes in
										// REPLACE_OFFLINE_AIRCRAFT_DATA.
										if (ai.replaceObject)
										{
											SIMCONNECT_DATA_INITPOSITION init = new SIMCONNECT_DATA_INITPOSITION();
											init.Latitude = ai.departureGate.Point.Latitude;
											init.Longitude = ai.departureGate.Point.Longitude;
											init.Heading = ai.departureGate.Point.Heading;
											init.Altitude = ai.departureGate.Point.Altitude;
											if (init.Altitude == 0)
											{
												init.OnGround = 1;
											}
											else
											{
												init.OnGround = 0;
											}
											createAiFIFO.Enqueue(ai);
											simconnect.AICreateNonATCAircraft(ai.title, ai.callsign, init, DATA_REQUESTS.REPLACE_OFFLINE_AIRCRAFT);
											continue;
										}
										ToggleFreeze(ai, false, false, true);
										aiHandler.DispatchOfflineTrafficOutbound(ai);
										continue;
									}
									//distance=aircraft should have disappeared in air
									double distanceToUser = GeoCalc.distanceFeet(userPosition, ai.startLoc);
									// Outbound traffic whose start point is more than 45 NM from
									// the user is removed. The break ends the loop, so at most one
									// offline aircraft is removed per tick.
									if (distanceToUser > 45 * Definitions.NmInFeet)
									{
										aiHandler.removeAI(ai.objectId);
										break;
									}
								}
								// Inbound traffic uses the same odds and becomes LANDING when
								// dispatched.
								if (profile.AddOfflineTraffic && profile.OfflineTrafficPercent > 0 && ai.trafficState == TRAFFICSTATE.INBOUND)
								{
									//dispatch inbound
									int trafficRandom = Convert.ToInt32(dTraf / profile.OfflineTrafficPercent);
									if (localTime < 21600 || localTime > 72000) trafficRandom = trafficRandom * 5;
									if (rnd.Next(trafficRandom) < 5)
									{
										ai.trafficState = TRAFFICSTATE.LANDING;
										if (Definitions.logCreates) Console.WriteLine("Dispatch offline inbound");
										aiHandler.DispatchOfflineTrafficInbound(ai);
									}
								}

								if (ai.trafficState == TRAFFICSTATE.PARKED)
								{
									//we have both no time update nor distance update, so remove it after parking-timeout
									TimeSpan parkedFor = new TimeSpan(DateTime.Now.Ticks - ai.parkTimestamp.Ticks);
									if (parkedFor.TotalMinutes > profile.ParkingTime)
									{
										aiHandler.removeAI(ai.objectId);
										break;
									}
									else
									{
										//distance=aircraft should have disappeared in air
										double distanceToUser = GeoCalc.distanceFeet(userPosition, ai.startLoc);
										if (distanceToUser > 45 * Definitions.NmInFeet)
										{
											aiHandler.removeAI(ai.objectId);
											break;
										}
									}
								}
							}

							// pad ojects handling
							foreach (VirtualHelipad pad in profile.offlineDB.virtualHelipads)
							{
								//add nearby pads
								double distanceToUser = GeoCalc.distanceFeet(userPosition, pad.Node.Point) / Definitions.NmInFeet;
								// Pad objects are created within 30 NM for nodes flagged
								// showPadObject, and padObjectCreated stops a pad from being
								// created twice. The CREATE_HELIPAD_OBJECT_DATA case adds pad
								// objects to activePadObjects.
								if (distanceToUser < 30 && pad.Node.showPadObject && !pad.Node.padObjectCreated)
								{
									pad.Node.padObjectCreated = true;
									SIMCONNECT_DATA_INITPOSITION init = new SIMCONNECT_DATA_INITPOSITION();
									init.Latitude = pad.Node.Point.Latitude;
									init.Longitude = pad.Node.Point.Longitude;
									init.Heading = pad.Node.Point.Heading;
									init.Altitude = pad.Node.Point.Altitude;
									init.OnGround = 1;
									simconnect.AICreateSimulatedObject("LLTX_Helipad_Concrete", init, DATA_REQUESTS.CREATE_HELIPAD_OBJECT);
								}
							}

							List<VirtualHelipad> deleteMePads = new List<VirtualHelipad>();
							// Pads more than 45 NM away are removed from the sim. Their offline
							// entry, matched by exact latitude and longitude, is reset so the pad
							// is built again when the user returns. The gap between 30 and 45 NM
							// stops a pad at the edge from being created and removed over and
							// over. Removal from the list is deferred to deleteMePads.
							foreach (VirtualHelipad pad in activePadObjects)
							{
								//remove pads from sim, makes sim a little bit lighter
								double distanceToUser = GeoCalc.distanceFeet(userPosition, pad.Node.Point) / Definitions.NmInFeet;
								if (distanceToUser > 45)
								{
									deleteMePads.Add(pad);
									simconnect.AIRemoveObject(pad.objectId, DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
									//assure rebuild
									foreach (VirtualHelipad offlinePad in profile.offlineDB.virtualHelipads)
									{
										if (pad.latitude == offlinePad.latitude && pad.longitude == offlinePad.longitude)
										{
											offlinePad.Node.padObjectCreated = false;
											break;
										}
									}
								}
							}
							foreach (VirtualHelipad deleteme in deleteMePads)
							{
								activePadObjects.Remove(deleteme);
							}

							// This block runs every MainRefreshClock + 1 ticks, because
							// cycleCounter runs from 0 to MainRefreshClock; for example,
							// MainRefreshClock 10 runs it on every eleventh tick. It prepares a
							// data refresh and queues the user position, sets up offline traffic
							// and statics for airports within range 30, fills virtual pads in
							// range, and drops one map that is more than 45 NM away.
							if (cycleCounter == 0)
							{
								if (profile.Datasource != DATASOURCE.NONE)
								{
									PrepareForUpdate();
									_userPosition.Enqueue(userPosition);
								}

								if (profile.AddStaticAircraft || profile.AddOfflineTraffic)
								{
									// dispatch offline traffic handling
									List<String> icaos = profile.rwDB.GetAirportsInRange(userPosition, 30);
									foreach (string ap in icaos)
									{
										if (profile.AddOfflineTraffic) DispatchOfflineTraffic(GetAirportMap(ap));
										if (profile.AddStaticAircraft) PopulateAirportMap(GetAirportMap(ap));
									}
									//populate pads
									PopulateVirtualPads(profile.GetVirtualHelipadsInRange(userPosition, 0, 30, null));
								}

								//remove maps far away
								foreach (Map map in airportMaps.Values)
								{
									double distanceToMap = GeoCalc.distanceFeet(userPosition, map.Location);
									if (distanceToMap > 45 * Definitions.NmInFeet)
									{
										// Only one map is removed per cycle; the loop ends right
										// after the removal.
										airportMaps.Remove(map.icao);
										break;
									}
								}
							}

							cycleCounter++;
							if (cycleCounter > profile.MainRefreshClock) cycleCounter = 0;

							try
							{
								// All queued online results are drained before any of them is
								// handled.
								List<OnlineAircraft> results = new List<OnlineAircraft>();
								OnlineAircraft AC;
								while (_aircraftList.TryDequeue(out AC)) results.Add(AC);


								if (results.Count > 0)
								{
									int flightaware_reqs = results.Count;
									numAircraft = results.Count;
									// FLIGHTAWARE cost: one FeeClass2 per batch, plus one more for
									// each full 15 results beyond the first 15, using integer
									// division. For example, 40 results give 1 + (25 / 15 = 1) = 2
									// fees, 31 give 2, and 14 give 1.
									if (profile.Datasource == DATASOURCE.FLIGHTAWARE)
									{
										flightAwareCost += profile.FlightAwareFeeClass2;
										if (flightaware_reqs > 15)
										{
											flightaware_reqs = (flightaware_reqs - 15) / 15;
											flightAwareCost += profile.FlightAwareFeeClass2 * flightaware_reqs;
										}

										labelCost.Text = "Current cost: $" + Math.Round(flightAwareCost, 2);
									}
									foreach (OnlineAircraft oa in results)
									{
										if (Definitions.logCreates) profile.logIt("ola 1: " + oa.ToString());

										//correct altitude for current QNH
										oa.position.Altitude = Math.Round(oa.position.Altitude + Definitions.Instance.GetPressureAltCorrectionQnh(), 0); 
										// The altitude has been corrected for the current QNH and
										// rounded to a whole number. A negative value becomes 0,
										// and exactly 0 marks the aircraft as on the ground.
										if (oa.position.Altitude < 0) oa.position.Altitude = 0;
										if (oa.position.Altitude == 0) oa.position.OnGround = 1;
										if (profile.LowerAltitudeLimit && oa.position.Altitude < userPosition.Altitude - profile.LowerAltitudeRange)
										{
											continue;
										}

										AiAircraft ai = aiHandler.getAiAircraft(oa.icao24);
										// For an unknown icao24, IDs in deletedAi are ignored. IDs
										// in removedAi are ignored until the aircraft is seen
										// above AglLimit and climbing, which lifts the block.
										if (ai == null)
										{
											if (deletedAi.Contains(oa.icao24))
											{
												if (Definitions.logCreates) profile.logIt("was deleted");
												continue;
											}
											if (removedAi.Contains(oa.icao24))
											{
												if (oa.position.Altitude > profile.AglLimit && oa.position.VerticalSpeed > 0)
												{
													if (Definitions.logCreates) profile.logIt("to remove");
													removedAi.Remove(oa.icao24);
												}
												else
												{
													if (Definitions.logCreates) profile.logIt("wait for removal");
													continue;
												}
											}

											AiAircraft createAc;
											// An aircraft not yet buffered is always taken in
											// SIMAI mode. In LIVE mode it is taken only at or
											// above AglLimit and, unless LiveTakeOff is on, above
											// 400. For example, with AglLimit 300 and LiveTakeOff
											// off, 350 is skipped and 450 is buffered.
											if (!createAiBuffer.TryGetValue(oa.icao24, out createAc))
											{  //check that is not already created or in the pipes
												if (Definitions.logCreates) profile.logIt("not in create buffer");
												bool isRelevant = false;
												if (profile.mode == OPERATION_MODE.SIMAI)
												{
													isRelevant = true;
												}
												else
												{
													if (oa.position.Altitude >= profile.AglLimit)
													{
														if (profile.LiveTakeOff || oa.position.Altitude > 400)
														{
															isRelevant = true;
														}
													}
												}
												if (isRelevant)
												{
													createAc = aiHandler.GetNewAiAircraft(AiHandler.AI_REC_WP, oa.position, oa.callsign, oa.icao24, oa.type, oa.airlineCode, oa.flightNumber);

													if (createAc != null)
													{
														createAc.AddWaypoint(oa);
														if (Definitions.logCreates) profile.logIt("got newAc " + oa.icao24 + ", " + oa.type + ", " + createAc.trafficState);

														AddToCreateBuffer(createAc);
													}
												}
												else
												{
													if (Definitions.logCreates) profile.logIt("irrelevat newAc " + oa.callsign + ", " + oa.type);
												}
											}
											else
											{
												// For an already buffered aircraft in LIVE mode, a
												// waypoint accepted by AddWaypoint flags it for
												// creation unless it is taxiing live. In SIMAI mode
												// any new report flags it.
												if (profile.mode == OPERATION_MODE.LIVE)
												{
													if (createAc.AddWaypoint(oa))
													{
														if (Definitions.logCreates) profile.logIt("nwp: " + createAc.callsign + ", " + createAc.trafficState);
														if (createAc.trafficState != TRAFFICSTATE.TAXI_LIVE) createAc.requestCreate = true;
													}
												}
												else
												{
													createAc.requestCreate = true;
												}
											}
										}
										else
										{
											// A known aircraft keeps the latest real-world
											// position. LIVE mode adds the report as a waypoint.
											// SIMAI mode refreshes the object when RefreshData
											// returns true for a REALTRAFFIC source, and otherwise
											// only renews lastUpdate.
											ai.realWorldLoc = oa.position.clone();
											if (profile.mode == OPERATION_MODE.LIVE)
											{
												if (Definitions.logCreates) profile.logIt("update waypoint");
												ai.AddWaypoint(oa);
											}
											else
											{
												if (profile.Datasource == DATASOURCE.REALTRAFFIC && ai.RefreshData(oa))
												{
													if (Definitions.logCreates) profile.logIt("aircraft refresh: " + ai.callsign);
													RefreshAircraft(ai.objectId);
												}
												else
												{
													ai.lastUpdate = DateTime.Now;
												}
											}
										}
									}
								}
								if (profile.mode == OPERATION_MODE.LIVE)
									RemoveObsolete();

							}
							catch (Exception e)
							{
								// Any failure in this block shows a message box, logs the details
								// and disconnects.
								MessageBox.Show("Webservice-Error: " + e.Message);
								profile.logIt(e.Message);
								profile.logIt(e.StackTrace);
								buttonDisconnect_Click(null, null);
							}
							triggerDataCollection = DateTime.Now;

							// Unless SuspendRefresh is set, the grid is sorted again by its
							// current column and direction, since rows added this second may be
							// out of order.
							if (!profile.SuspendRefresh)
							{
								DataGridViewColumn sortColumn = dataGridView1.SortedColumn;
								if (sortColumn != null)
								{
									ListSortDirection sortDir = (dataGridView1.SortOrder == SortOrder.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending);
									dataGridView1.Sort(sortColumn, sortDir);
								}
							}

							break;
						/*******************************************************************************/
						// REQUEST_AC_DATA
						/*******************************************************************************/
						case DATA_REQUESTS.REQUEST_AC_DATA: // REQUEST_AC_DATA
							// Stores the user aircraft's title and category, using empty strings
							// for null, and reads aircraft.cfg, or sim.cfg if that is missing,
							// from airFile's folder. If neither file exists, disableAiView is set.
							acStruct acs = (acStruct)((object[])data.dwData)[0];

							aircraftName.title = acs.title ?? "";
							aircraftName.category = acs.category ?? "";
							FileInfo fInfo = new FileInfo(airFile);
							string cfgFile = Path.Combine(fInfo.DirectoryName, "aircraft.cfg");
							if (!File.Exists(cfgFile))
							{
								cfgFile = Path.Combine(fInfo.DirectoryName, "sim.cfg");
							}
							if (File.Exists(cfgFile))
							{
								ReadNewCfg(cfgFile);
							}
							else
							{
								disableAiView = true;
							}

							break;
						/*******************************************************************************/
						// REQUEST_TIME
						/*******************************************************************************/
						case DATA_REQUESTS.REQUEST_TIME: //REQUEST_TIME
							step = "REQUEST_TIME";
							timeStruct time = (timeStruct)((object[])data.dwData)[0];
							simTime.time = time.time;
							simTime.dayOfYear = time.dayOfYear;
							simTime.year = time.year;
							simTime.offset = time.offset;
							// localTime is the sim time minus its offset, wrapped into one day.
							// For example, time 3600 with offset 7200 gives -3600, which becomes
							// 82800.
							localTime = Convert.ToInt32(time.time - time.offset);
							if (localTime < 0) localTime = 86400 + localTime;
							if (localTime > 86400) localTime -= 86400;
							break;
						/*******************************************************************************/
						// REQUEST_EXIT_OPEN
						/*******************************************************************************/
						case DATA_REQUESTS.REQUEST_EXIT_OPEN: //REQUEST_EXIT_OPEN
							step = "REQUEST_EXIT_OPEN";
							// Each of the four exits reported as 0 gets a toggle event with its
							// number, 1 to 4, sent to the object in the record.
							exitStruct exit = (exitStruct)((object[])data.dwData)[0];
							if (exit.exitOpen_0 == 0)
							{

								simconnect.TransmitClientEvent(data.dwObjectID, EVENTS.TOGGLE_AIRCRAFT_EXIT, 1, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
							}
							if (exit.exitOpen_1 == 0)
							{

								simconnect.TransmitClientEvent(data.dwObjectID, EVENTS.TOGGLE_AIRCRAFT_EXIT, 2, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
							}
							if (exit.exitOpen_2 == 0)
							{

								simconnect.TransmitClientEvent(data.dwObjectID, EVENTS.TOGGLE_AIRCRAFT_EXIT, 3, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
							}
							if (exit.exitOpen_3 == 0)
							{
								simconnect.TransmitClientEvent(data.dwObjectID, EVENTS.TOGGLE_AIRCRAFT_EXIT, 4, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
							}
							break;
						/*******************************************************************************/
						// OFFLINE_AI_OBJECT_DATA
						/*******************************************************************************/
						case DATA_REQUESTS.REQUEST_PARKED_AIRCRAFT_DATA:
						// Parked and static creations finish here. The aircraft in GetDataPool
						// under this object ID takes the ID and then gets a gate: its arrivalGate
						// when there is no map for landOnIcao, otherwise the closest fitting gate
						// of the map. It is then moved to its parking point and made static. Only
						// STATIC requests mark the gate Static, and without a gate the object is
						// removed.
						case DATA_REQUESTS.REQUEST_STATIC_AIRCRAFT_DATA:
							//final stage created static aircraft
							checkObjectStruct parkedData = (checkObjectStruct)((object[])data.dwData)[0];
							AiAircraft parkedAi = GetDataPool[data.dwObjectID];

							if (parkedAi != null)
							{
								GetDataPool.Remove(data.dwObjectID);
								parkedAi.objectId = data.dwObjectID;
								parkedAi.CreateTimestamp = DateTime.Now;
								Map map = GetAirportMap(parkedAi.landOnIcao);
								// Helicopter, military and GA statics have no landOnIcao: they stay
								// on the node chosen when they were created.
								if (map != null || parkedAi.arrivalGate != null)
								{
									//find a free gate
									Node closest = map == null ? parkedAi.arrivalGate : map.GetClosestGate(map.Location, userPosition, parkedData.wingSpan * Definitions.FeetInMeters, parkedAi.atcAirline, false, false, parkedAi.isCargoPlane);
									if (closest != null)
									{
										parkedAi.arrivalGate = closest;
										closest.Occupied = true;
										closest.OccupiedById = parkedAi.objectId;
										if (data.dwRequestID == (uint)DATA_REQUESTS.REQUEST_STATIC_AIRCRAFT_DATA) closest.Static = true;

										GeoLocation newGate = GetParkingPoint(closest, parkedData.wingSpan * Definitions.FeetInMeters, parkedData.pushbackOffsetZ);
										MoveToParkingPoint(parkedAi.objectId, closest, newGate);
										parkedAi.startLoc = closest.Point.clone() ;
										aiHandler.MakeAiStatic(parkedAi);
										return;
									}
								}
							}

							//no gate found, so destroy it for now
							simconnect.AIRemoveObject(data.dwObjectID, DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
							if (Definitions.logCreates)
							{
								if (data.dwRequestID == (uint)(DATA_REQUESTS.REQUEST_STATIC_AIRCRAFT_DATA)) Console.WriteLine("Static removed");
								if (data.dwRequestID == (uint)(DATA_REQUESTS.REQUEST_PARKED_AIRCRAFT_DATA)) Console.WriteLine("Parked removed");
							}
							break;
						// An offline en-route creation takes over its pool entry and the CG and
						// pitch values, then gets a data-request slot. With the sim heli flight
						// model, every aircraft uses the offline base at one record per second,
						// and helicopters also get the freeze step and AGL waypoints. Without it,
						// helicopters use the FSX_HELO base at every visual frame and other
						// aircraft use the offline base per second. An offset of -1 means no slot
						// was free, so no data is requested.
						case DATA_REQUESTS.REQUEST_OFFLINE_ENROUTE_AIRCRAFT_DATA:
							aiDataStruct enrouteData = (aiDataStruct)((object[])data.dwData)[0];
							AiAircraft enrouteAi = GetDataPool[data.dwObjectID];
							if (enrouteAi != null)
							{
								GetDataPool.Remove(data.dwObjectID);
								enrouteAi.objectId = data.dwObjectID;
								enrouteAi.CreateTimestamp = DateTime.Now;
								enrouteAi.staticCgToGround = enrouteData.staticCgToGround;
								enrouteAi.staticPitch = enrouteData.staticPitch;
								if (Definitions.logCreates) Console.WriteLine("Created offline landing " + enrouteAi.callsign);
								if (profile.UseSimHeliFlightModel)
								{
									int dataRequestOffset = aiHandler.GetFreeOfflineDataRequestOffset();
									if (dataRequestOffset != -1)
									{
										enrouteAi.baseDataRequest = DATA_REQUESTS.OFFLINE_AI_DATA_BASE;
										enrouteAi.dataRequestOffset = dataRequestOffset;
										simconnect.RequestDataOnSimObject(enrouteAi.boundDataRequest(), DEFINITIONS.AI_DATASTRUCT, enrouteAi.objectId, SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
										enrouteAi.boundDefinition = DEFINITIONS.AI_DATASTRUCT;
									}
									if (enrouteAi.isHelicopter)
									{
										enrouteAi.prepareFreeze = true;
										foreach (GeoLocation p in enrouteAi.aifp.waypoints)
										{
											if (p.AirSpeed == 90) p.AirSpeed = enrouteData.maxMach;

										}
										aiHandler.ChangeFlightplanIntoWpListAGL(enrouteAi);
									}
								}
								else
								{
									if (enrouteAi.isHelicopter)
									{
										int dataRequestOffset = aiHandler.GetFreeFsxHeloDataRequestOffset();
										if (dataRequestOffset != -1)
										{
											enrouteAi.baseDataRequest = DATA_REQUESTS.FSX_HELO_DATA_BASE;
											enrouteAi.dataRequestOffset = dataRequestOffset;
											enrouteAi.boundDefinition = DEFINITIONS.AI_DATASTRUCT;
											simconnect.RequestDataOnSimObject(enrouteAi.boundDataRequest(), DEFINITIONS.AI_DATASTRUCT, enrouteAi.objectId, SIMCONNECT_PERIOD.VISUAL_FRAME, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
										}
									}
									else
									{
										int dataRequestOffset = aiHandler.GetFreeOfflineDataRequestOffset();
										if (dataRequestOffset != -1)
										{
											enrouteAi.baseDataRequest = DATA_REQUESTS.OFFLINE_AI_DATA_BASE;
											enrouteAi.dataRequestOffset = dataRequestOffset;
											simconnect.RequestDataOnSimObject(enrouteAi.boundDataRequest(), DEFINITIONS.AI_DATASTRUCT, enrouteAi.objectId, SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
											enrouteAi.boundDefinition = DEFINITIONS.AI_DATASTRUCT;
										}
									}
								}
							}
							break;


						// The replacement is complete: the old object is removed and the new one
						// takes its place in the same AiAircraft. It is dispatched outbound, with
						// ToggleFreeze applied first when the sim heli flight model is used.
						case DATA_REQUESTS.REPLACE_OFFLINE_AIRCRAFT_DATA: //final stage
							aiDataStruct replaceData = (aiDataStruct)((object[])data.dwData)[0];
							AiAircraft replaceAi = GetDataPool[data.dwObjectID];
							if (replaceAi != null)
							{
								GetDataPool.Remove(data.dwObjectID);
								simconnect.AIRemoveObject(replaceAi.objectId, DATA_REQUESTS.REQUEST_GENERIC_REMOVE); //remove old device
								replaceAi.objectId = data.dwObjectID;
								replaceAi.staticCgToGround = replaceData.staticCgToGround;
								replaceAi.staticPitch = replaceData.staticPitch;
								replaceAi.CreateTimestamp = DateTime.Now;

								if (profile.UseSimHeliFlightModel) ToggleFreeze(replaceAi, true, true, false);
								aiHandler.DispatchOfflineTrafficOutbound(replaceAi);
							}
							break;
						/*******************************************************************************/
						// OFFLINE_AI_OBJECT_DATA FINALE
						/*******************************************************************************/
						case DATA_REQUESTS.REQUEST_OFFLINE_AIRCRAFT_DATA:// last step
							// Last step of an offline creation: the ID and CG data are stored,
							// simple objects count as static, and military aircraft get their ATC
							// name set. A replaceObject aircraft stops here. A parked aircraft
							// stops just after ToggleFreeze. The rest get a departure node at
							// their departure airport: helicopters the helipad closest to their
							// departure gate, other aircraft the closest fitting gate.
							aiDataStruct offlineData = (aiDataStruct)((object[])data.dwData)[0];
							AiAircraft offlineAi = GetDataPool[data.dwObjectID];
							if (offlineAi != null)
							{
								GetDataPool.Remove(data.dwObjectID);
								if (offlineAi.isSimpleObject)
								{
									if (!staticAIObjectIds.Contains(data.dwObjectID)) staticAIObjectIds.Add(data.dwObjectID);
								}
								offlineAi.objectId = data.dwObjectID;
								offlineAi.CreateTimestamp = DateTime.Now;
								offlineAi.staticCgToGround = offlineData.staticCgToGround;
								offlineAi.staticPitch = offlineData.staticPitch;
								if (offlineAi.isMilitary)
								{
									nameStruct nameStr = new nameStruct();
									nameStr.atcId = offlineAi.callsign;
									if (offlineAi.isMilitary)
									{
										nameStr.atcAirline = "AIR FORCE";
									}
									else
									{
										nameStr.atcAirline = "";
									}
									nameStr.flightNumber = offlineAi.flightnumber;
									simconnect.SetDataOnSimObject(DEFINITIONS.ACNAME, offlineAi.objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, nameStr);
								}

								if (offlineAi.replaceObject)
								{
									ToggleFreeze(offlineAi, true, true, true);
									return;
								}

								ToggleFreeze(offlineAi, false, false, true);

								if (offlineAi.trafficState == TRAFFICSTATE.PARKED)
								{
									return;
								}

								// find good parking position,
								int len = 4;
								// fromICAO is cut to four characters, as in the native branch.
								if (offlineAi.fromICAO.Length < 4) len = offlineAi.fromICAO.Length;
								Map map = GetAirportMap(offlineAi.fromICAO.Substring(0, len));
								// When a map exists, the case returns whether or not a node was
								// found. Only without a map are the gates set earlier used, and
								// the object is removed when none of them applies.
								if (map != null)
								{
									Node closest = null;
									if (offlineAi.isHelicopter)
									{
										closest = map.GetClosestHelipad(offlineAi.departureGate.Point);
									}
									if (closest == null) closest = map.GetClosestGate(map.Location, userPosition, offlineData.wingSpan * Definitions.FeetInMeters, offlineAi.atcAirline, false, false, offlineAi.isCargoPlane);
									if (closest != null)
									{
										offlineAi.departureGate = closest;
										offlineAi.startLoc = closest.Point.clone();
										closest.Occupied = true;
										closest.OccupiedById = offlineAi.objectId;
									}
									return;
								}
								else
								{
									if (offlineAi.trafficState == TRAFFICSTATE.OUTBOUND && offlineAi.departureGate != null)
									{
										offlineAi.departureGate.Occupied = true;
										offlineAi.departureGate.OccupiedById = offlineAi.objectId;
										return;
									}
									else if (offlineAi.trafficState == TRAFFICSTATE.INBOUND && offlineAi.arrivalGate != null)
									{
										offlineAi.arrivalGate.Occupied = true;
										offlineAi.arrivalGate.OccupiedById = offlineAi.objectId;
										return;
									}
								}
								//abort mission, cleanup
								if (Definitions.logCreates) Console.WriteLine("Offline removed");
								aiHandler.removeAI(data.dwObjectID);
							}
							break;

						// Records a created pad object by its ID and position for the distance
						// check in the one-second case.
						case DATA_REQUESTS.CREATE_HELIPAD_OBJECT_DATA: //final stage
							repositionStruct res = (repositionStruct)((object[])data.dwData)[0];
							VirtualHelipad vpad = new VirtualHelipad();
							vpad.objectId = data.dwObjectID;
							vpad.latitude = res.latitude;
							vpad.longitude = res.longitude;
							activePadObjects.Add(vpad);
							break;
						/*******************************************************************************/
						// OBJECT CHECK
						/*******************************************************************************/
						case DATA_REQUESTS.REQUEST_OBJECT_CHECK: // OBJECT CHECK
							// An object that is already viewable is dropped from the set while the
							// sim still reports init, unless its title is the chaser model. An
							// unknown non-user airplane is added to the viewable set (unless it is
							// static) and queued for checking again while it is in init.
							checkObjectStruct acInf = (checkObjectStruct)((object[])data.dwData)[0];
							if (viewableAIObjectIds.Contains(data.dwObjectID))
							{
								if (acInf.trafficState.ToLower().Equals("init") && !acInf.title.Equals("Melbetra Helicopter Chaser"))
									viewableAIObjectIds.Remove(data.dwObjectID);

								if (Definitions.logCreates)
									profile.logIt("objverify <" + acInf.atcId + "> <" + acInf.trafficState + "> <" + acInf.fromIcao + "> <" + acInf.category + ">");
							}
							else
							{
								if (Definitions.logCreates)
									profile.logIt(DateTime.Now.ToString("HH:mm:ss") + ";AD;" + data.dwObjectID + ";" + acInf.title);

								if (acInf.isUserSim == 0 && acInf.category != null && acInf.category.ToUpper().Equals("AIRPLANE"))
								{
									if (Definitions.logCreates)
										profile.logIt("objadd <" + acInf.atcId + "> <" + acInf.trafficState + "> <" + acInf.fromIcao + "> <" + acInf.category + ">");

									if (!staticAIObjectIds.Contains(data.dwObjectID) && !viewableAIObjectIds.Contains(data.dwObjectID))
										viewableAIObjectIds.Add(data.dwObjectID);
									if (acInf.trafficState.ToLower().Equals("init"))
										verifyAIObjectIds.Enqueue(data.dwObjectID);

									// check for a real world aircraft 
									if (profile.mode == OPERATION_MODE.SIMAI && acInf.altAGL < 100)
									{

										// In SIMAI mode, an airplane below 100 ft AGL is tied to a
										// stand. A managed aircraft takes the first gate within
										// 100 ft in any loaded map, first removing a static
										// aircraft parked there for another object. An unmanaged
										// object instead removes the first static aircraft within
										// 100 ft of it.
										AiAircraft aiA = aiHandler.getAiAircraft(data.dwObjectID);
										if (aiA != null)
										{
											GeoLocation searchPoint = new GeoLocation(acInf.latitude, acInf.longitude);
											foreach (Map ap in airportMaps.Values)
											{
												foreach (Node gate in ap.Gates)
												{
													double distanceToGate = GeoCalc.distanceFeet(gate.Point, searchPoint);
													if (distanceToGate < 100)
													{
														if (gate.Occupied && gate.Static)
														{
															foreach (AiAircraft s in aiHandler.staticAircraft)
															{
																// s.arrivalGate == gate compares references, so only
																// a static aircraft parked on this exact node is
																// removed.
																if (s.arrivalGate == gate && gate.OccupiedById != data.dwObjectID)
																{
																	gate.Occupied = false;
																	gate.Static = false;
																	simconnect.AIRemoveObject(s.objectId, DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
																	aiHandler.staticAircraft.Remove(s);
																	break;
																}
															}
														}
														aiA.arrivalGate = gate;
														gate.Occupied = true;
														gate.OccupiedById = aiA.objectId;
														gate.Static = false;
														return;
													}
												}
											}
										}
										else
										{
											if (Definitions.logCreates) profile.logIt("Not initialized");
											//chk if it's a static aircraft
											GeoLocation searchPoint = new GeoLocation(acInf.latitude, acInf.longitude);
											foreach (AiAircraft s in aiHandler.staticAircraft)
											{
												double distanceToGate = GeoCalc.distanceFeet(searchPoint, s.arrivalGate.Point);
												if (distanceToGate < 100)
												{
													s.arrivalGate.Static = false;
													simconnect.AIRemoveObject(s.objectId, DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
													aiHandler.staticAircraft.Remove(s);
													break;
												}
											}
										}
									}
								}
							}
							break;
						default:
							// Any request ID not handled above is only logged.
							profile.logIt("Unknown request ID: " + data.dwRequestID);
							break;
					}
				}
			}
			catch (Exception ex)
			{
				// Errors in any branch are logged with the step name and the stack trace. An
				// exception raised through interop marshaling disconnects; any other only logs,
				// and the next record is processed as usual.
				profile.logIt("simconnect_OnRecvSimobjectData " + step + " EXCEPTION!");
				profile.logIt("last comm: " + step2);
				profile.logIt(ex.GetType().ToString());
				profile.logIt(ex.Message);
				profile.logIt(ex.StackTrace);
				if (ex.StackTrace.Contains("InteropServices.Marshal"))
				{
					buttonDisconnect_Click(null, null);
				}
			}
		}
	}
}
