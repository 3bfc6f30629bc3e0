/*
 * Places AI aircraft at gate tee points, finishes background flight-data lookups, ages out stale
 * live traffic, and routes SimConnect assigned-object-ID replies by request ID. Each creation
 * reply is paired with the oldest queued aircraft in createAiFIFO, or in CreateAiChaserFiFo for
 * chasers, so the code relies on replies arriving in request order; the aircraft is then stored in
 * GetDataPool under its new object ID and a one-shot data request follows. The grid's right-click
 * menu leads to model change, refresh, delete, a FlightRadar24 map and an AI camera view, which
 * SwitchToAiView reaches by replaying view-cycling events. The remaining handlers keep profile
 * settings and logos in step with the UI.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Microsoft.FlightSimulator.SimConnect;
using System.Runtime.InteropServices;
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;
using System.ComponentModel;
using BellaRia.Database;
using System.Xml.Schema;
using BellaRia.ConfigFiles;
using System.Drawing;
using BellaRia.Helpers;
using System.Linq;
using System.Threading;
using System.Collections.Concurrent;

namespace BellaRia
{
    public partial class MainDialog : Form
    {
        #region Calculation of fitting parking spots

        /// <summary>
        /// Returns the point of the farthest defined tee along the gate heading, ignoring aircraft
        /// size and pushback. It takes the highest-numbered nonzero tee (Tee4, then Tee3, then
        /// Tee2) and falls back to Tee1 when the others are zero.
        /// </summary>
        private GeoLocation GetParkingPointAtOutermostTee(Node gateNode, double wingSpan, double pushbackOffsetZ)
        {
            double tee = gateNode.Tee1;
            if (gateNode.Tee4 != 0)
            {
                tee = gateNode.Tee4;
            }
            else if (gateNode.Tee3 != 0)
            {
                tee = gateNode.Tee3;
            }
            else if (gateNode.Tee2 != 0)
            {
                tee = gateNode.Tee2;
            }
            // The tee distance is scaled by MetersInFeet / NmInFeet into the unit
            // FindPointAtDistanceFrom takes, and measured from the gate point along the gate
            // heading.
            GeoLocation teeLoc = GeoCalc.FindPointAtDistanceFrom(gateNode.Point, gateNode.Point.Heading, tee * Definitions.MetersInFeet / Definitions.NmInFeet);

            return teeLoc;
        }

        /// <summary>
        /// Chooses a tee by wingspan and then offsets it by the pushback value. The gate diameter
        /// (Radius * 2) is split into as many equal segments as there are defined tees, and the
        /// wingspan picks the segment it falls in. With Radius 20 and four tees each segment is 10,
        /// so a wingspan of 25 exceeds 20 but not 30 and selects Tee3. A gate with only Tee1 set
        /// keeps Tee1 whatever the wingspan.
        /// </summary>
        private GeoLocation GetParkingPoint(Node gateNode, double wingSpan, double pushbackOffsetZ)
        {
            double tee = gateNode.Tee1;
            // The number of tees is taken from the highest nonzero one, so a gate with Tee4 set is
            // always treated as having four tees.
            if (gateNode.Tee4 != 0)
            {
                double teeSegment = (gateNode.Radius * 2) / 4;
                if (wingSpan <= teeSegment)
                {
                    tee = gateNode.Tee1;
                }
                else if (wingSpan <= teeSegment * 2)
                {
                    tee = gateNode.Tee2;
                }
                else if (wingSpan <= teeSegment * 3)
                {
                    tee = gateNode.Tee3;
                }
                else
                {
                    tee = gateNode.Tee4;
                }
            }
            else if (gateNode.Tee3 != 0)
            {
                // Three tees, e.g. Radius 30 gives segments of 20: a wingspan of 35 selects Tee2,
                // and anything above 40 selects Tee3.
                double teeSegment = (gateNode.Radius * 2) / 3;
                if (wingSpan <= teeSegment)
                {
                    tee = gateNode.Tee1;
                }
                else if (wingSpan <= teeSegment * 2)
                {
                    tee = gateNode.Tee2;
                }
                else
                {
                    tee = gateNode.Tee3;
                }
            }
            else if (gateNode.Tee2 != 0)
            {
                // Two tees give a segment equal to the radius: a wingspan up to the radius uses
                // Tee1, anything larger uses Tee2.
                double teeSegment = (gateNode.Radius * 2) / 2;
                if (wingSpan <= teeSegment)
                {
                    tee = gateNode.Tee1;
                }
                else
                {
                    tee = gateNode.Tee2;
                }
            }
            GeoLocation teeLoc = GeoCalc.FindPointAtDistanceFrom(gateNode.Point, gateNode.Point.Heading, tee * Definitions.MetersInFeet / Definitions.NmInFeet);
            // The pushback offset is converted from feet with NmInFeet and passed negated along
            // the gate heading, giving the final parking point relative to the tee.
            GeoLocation parkingPoint = GeoCalc.FindPointAtDistanceFrom(teeLoc, gateNode.Point.Heading, -pushbackOffsetZ / Definitions.NmInFeet);

            return parkingPoint;
        }

        /// <summary>
        /// Moves an existing sim object onto the given point, facing the gate heading at the gate's
        /// altitude. The heading is converted to radians for the reposition structure, and onGround
        /// is set to 1.
        /// </summary>
        private void MoveToParkingPoint(uint objectId, Node gateNode, GeoLocation teeLoc)
        {
            repositionStruct repositionStruct = new repositionStruct();
            repositionStruct.latitude = teeLoc.Latitude;
            repositionStruct.longitude = teeLoc.Longitude;
            repositionStruct.altitude = gateNode.Point.Altitude;
            repositionStruct.heading = GeoCalc.DegreesToRadians(gateNode.Point.Heading);
            repositionStruct.onGround = 1;
            simconnect.SetDataOnSimObject(DEFINITIONS.REPOSITION_STRUCT, objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, repositionStruct);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Counts entries in createAiBuffer whose requestCreate flag is set; an empty buffer gives
        /// 0.
        /// </summary>
        private int NumReady()
        {
            int count = 0;
            foreach (var ac in createAiBuffer.Values)
            {
                if (ac.requestCreate) count++;
            }
            return count;
        }
        #endregion

        #region "Worker"

        /// <summary>
        /// Runs on a worker thread and fetches flight data for one aircraft through the online
        /// client. Any exception is swallowed and leaves e.Result null, which sends the completion
        /// handler down its early-return path.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        { 
            try
            {
                var args = (e.Argument as OnlineTypeWorkerObject);
                args.onlineClient.GetFlightData(args.createAc);
                e.Result = args.createAc;
            }
            catch
            {

            }
        }

        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // On error or missing result the worker is only unregistered and the running flag
            // cleared, so the aircraft is neither dispatched nor marked removed.
            if (e == null || e.Result == null || e.Error != null)
            {
                myBackWorkers.Remove((BackgroundWorker)sender);
                lbnumbw.Text = "" + myBackWorkers.Count;
                backgroundWorkerRunning = false;
                return;
            }
            AiAircraft ac = e.Result as AiAircraft;
            // An aircraft without a model title gets its airline from the callsign and a model
            // from the database before dispatch; displayedType is cleared first.
            if (ac.title ==null)
            {
                ac.displayedType = null;
                ac.airline = profile.GetAirlineForFlight(ac.callsign);
                profile.GetModelFromDatabase(ac);
            }
            // Default-model aircraft are recorded in removedAi instead of being dispatched when
            // the RemoveDefault option is on.
            if (profile.RemoveDefault && ac.isDefaultModel)
            {
                removedAi.Add(ac.icao24);
            }
            else
            if (!aiHandler.dispatchAiAircraft(ac))
            {
                removedAi.Add(ac.icao24);
                RemoveFromCreateBuffer(ac.icao24, 3);
                if (Definitions.logCreates)
                {
                    profile.logIt("BW couldn't dispatch: " + ac.title + " " + ac.callsign);
                }
            }
            // The same cleanup as the early-return path: drop this worker, show the remaining
            // worker count and clear the running flag.
            myBackWorkers.Remove((BackgroundWorker)sender);
            lbnumbw.Text = "" + myBackWorkers.Count;
            backgroundWorkerRunning = false;
        }

        #endregion

        #region "Update, Remove"

        /// <summary>
        /// Ages every live aircraft by one update cycle; only in AITRAFFIC mode. RemoveObsolete
        /// uses this count.
        /// </summary>
        public void PrepareForUpdate()
        {
            if (profile.mode == Mode.AITRAFFIC)
            {
                foreach (AiAircraft ac in aiHandler.liveAI)
                {
                    ac.obsoleteCount += 1;
                }
            }
        }
        /// <summary>
        /// Removes live aircraft whose obsoleteCount has reached 15, except those parked or taxiing
        /// in, which stay however old their count is.
        /// </summary>
        public void RemoveObsolete()
        {
            List<AiAircraft> obsoleteAC = new List<AiAircraft>();

            foreach (AiAircraft ac in aiHandler.liveAI)
            {
                if (ac.trafficState != TRAFFICSTATE.PARKED && ac.trafficState != TRAFFICSTATE.TAXI_IN)
                {
                    if (ac.obsoleteCount >= 15) obsoleteAC.Add(ac);
                }
            }
            // Removal runs over the separate list, so the RemoveAiAircraft calls happen after the
            // loop over liveAI has finished.
            foreach (AiAircraft ac in obsoleteAC)
            {
                RemoveAiAircraft(ac.objectId, false);
            }
        }

        #endregion

        #region "SimConnect Callback"

        /// <summary>
        /// Handles SimConnect's reply carrying the object ID assigned to a newly created object;
        /// the request ID says what kind of object was created.
        /// </summary>
        void simconnect_OnRecvAssignedObjectId(SimConnect sender, SIMCONNECT_RECV_ASSIGNED_OBJECT_ID data)
        {
            try
            {
                // Request IDs 8000 to 8499 mark chaser objects. The new ID becomes viewable and is
                // paired with the oldest entry in CreateAiChaserFiFo, which depends on replies
                // arriving in the order the chasers were requested.
                if (data.dwRequestID >= 8000 && data.dwRequestID <= 8499)
                {
                    if (!viewableAIObjectIds.Contains(data.dwObjectID))
                        viewableAIObjectIds.Add(data.dwObjectID);

	                AiAircraft ac = CreateAiChaserFiFo[0];
	                CreateAiChaserFiFo.RemoveAt(0);
                    
	                ac.chaserObjectId = data.dwObjectID;
	                ac.chaserPosition = ac.currentLoc.clone();

	                // The chaser is put into slew mode, its start time recorded, and a
	                // per-visual-frame position request opened under a loop request ID taken from
	                // GetFreeAiChaserLoopRequest.
	                simconnect.TransmitClientEvent(ac.chaserObjectId, EVENTS.SLEW_ON, 1, NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    
	                ac.chaserTimer = System.DateTime.Now;
	                ac.chaserLoopRequest = GetFreeAiChaserLoopRequest();

	                simconnect.RequestDataOnSimObject(ac.chaserLoopRequest, DEFINITIONS.AC_POSITIONSTRUCT, ac.chaserObjectId, SIMCONNECT_PERIOD.VISUAL_FRAME, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                    return;
                }
                switch (data.dwRequestID)
                {
                    // Flight plan markers only have their IDs collected in markerIds.
                    case (uint)DATA_REQUESTS.FLIGHTPLAN_REQUEST:
                        {
                            markerIds.Add(data.dwObjectID);
                            break;
                        }
                    case (uint)DATA_REQUESTS.TELEPORT_REQUEST:
                        {
                            aiHandler.createWaypointsForAi(data.dwObjectID);
                            break;
                        }

                    case (uint)DATA_REQUESTS.SERVICEVEHICLE_REQUEST:
                        {
                            aiHandler.assignIdToAi(data.dwObjectID);
                            break;
                        }

                    // Static, parked and offline creations each take the oldest aircraft from
                    // createAiFIFO; if the queue is empty the reply is ignored. The aircraft is
                    // stored in GetDataPool under its new ID so the follow-up one-shot data reply
                    // can be matched to it.
                    case (uint)DATA_REQUESTS.CREATE_STATIC_AIRCRAFT:
                        {
                            AiAircraft ac;
                            if (!createAiFIFO.TryDequeue(out ac))
                            {
                                break;
                            }
                            if (Definitions.logCreates) Console.WriteLine("Created static " + ac.callsign + " " + ac.title + " " + ac.landOnIcao);
                            GetDataPool.Add(data.dwObjectID, ac);
                            // Static and parked objects are also listed in staticAIObjectIds,
                            // without duplicates; offline ones are not.
                            if (!staticAIObjectIds.Contains(data.dwObjectID))
                                staticAIObjectIds.Add(data.dwObjectID);

                            simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_STATIC_AIRCRAFT_DATA, DEFINITIONS.CHECK_OBJECT, data.dwObjectID, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);

                            break;
                        }

                    case (uint)DATA_REQUESTS.CREATE_PARKED_AIRCRAFT:
                        {
                            AiAircraft ac;
                            if (!createAiFIFO.TryDequeue(out ac))
                            {
                                break;
                            }
                            if (Definitions.logCreates) Console.WriteLine("Created parked " + ac.callsign);

                            if (!staticAIObjectIds.Contains(data.dwObjectID))
                                staticAIObjectIds.Add(data.dwObjectID);

                            GetDataPool.Add(data.dwObjectID, ac);
                            // Parked aircraft use the same CHECK_OBJECT definition as static ones
                            // but a different request ID, so the data reply is handled separately.
                            simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_PARKED_AIRCRAFT_DATA, DEFINITIONS.CHECK_OBJECT, data.dwObjectID, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);

                            break;
                        }
                    case (uint)DATA_REQUESTS.CREATE_OFFLINE_AIRCRAFT:
                        {
                            AiAircraft ac;
                            if (!createAiFIFO.TryDequeue(out ac))
                            {
                                break;
                            }
                            if (Definitions.logCreates) Console.WriteLine("Created offline " + ac.callsign);
                            GetDataPool.Add(data.dwObjectID, ac);
                            // Offline, replacement and offline-enroute aircraft request the full
                            // AI data structure instead of CHECK_OBJECT, each under its own
                            // request ID.
                            simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_OFFLINE_AIRCRAFT_DATA, DEFINITIONS.AI_DATASTRUCT, data.dwObjectID, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                            break;
                        }
                    case (uint)DATA_REQUESTS.REPLACE_CREATE_OFFLINE_AIRCRAFT:
                        {
                            AiAircraft ac;
                            if (!createAiFIFO.TryDequeue(out ac))
                            {
                                break;
                            }
                            if (Definitions.logCreates) Console.WriteLine("Replaced offline " + ac.callsign);
                            GetDataPool.Add(data.dwObjectID, ac);
                            simconnect.RequestDataOnSimObject(DATA_REQUESTS.REPLACE_OFFLINE_AIRCRAFT_DATA, DEFINITIONS.AI_DATASTRUCT, data.dwObjectID, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                            break;
                        }

                    case (uint)DATA_REQUESTS.CREATE_OFFLINE_ENROUTE_AIRCRAFT:
                        {
                            AiAircraft ac;
                            if (!createAiFIFO.TryDequeue(out ac))
                            {
                                break;
                            }
                            if (Definitions.logCreates) Console.WriteLine("Created offline enroute " + ac.callsign);
                            GetDataPool.Add(data.dwObjectID, ac);
                            simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_OFFLINE_ENROUTE_AIRCRAFT_DATA, DEFINITIONS.AI_DATASTRUCT, data.dwObjectID, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                            break;
                        }
                    case (uint)DATA_REQUESTS.CREATE_HELIPAD:
                        {
                            // Helipads dequeue nothing; a one-shot request for their position
                            // structure is all that follows.
                            simconnect.RequestDataOnSimObject(DATA_REQUESTS.CREATE_HELIPAD_OBJECT_DATA, DEFINITIONS.REPOSITION_STRUCT, data.dwObjectID, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);

                            break;
                        }
                }
            }
            catch (Exception e)
            {
                profile.logIt("simconnect_OnRecvAssignedObjectId  EXCEPTION!");
                profile.logIt(e.GetType().ToString());
                profile.logIt(e.Message);
                profile.logIt(e.StackTrace);
                // An exception raised inside InteropServices.Marshal is taken as a broken
                // SimConnect link and disconnects; any other exception is only logged.
                if (e.StackTrace.Contains("InteropServices.Marshal"))
                {
                    buttonDisconnect_Click(null, null);
                }
            }
        }

        #endregion

        /// <summary>
        /// Builds the grid's context menu on each mouse down. The menu is cleared and detached
        /// first, so a non-right click or a click outside a row leaves no menu attached.
        /// </summary>
        private void dataGridView1_MouseDown(object sender, MouseEventArgs e)
        {
            listboxContextMenu.Items.Clear();
            dataGridView1.ContextMenuStrip = null;
            if (e.Button == MouseButtons.Right)
            {
                int currentMouseOverRow = dataGridView1.HitTest(e.X, e.Y).RowIndex;

                if (currentMouseOverRow >= 0)
                {
                    dataGridView1.ClearSelection();
                    dataGridView1.Rows[currentMouseOverRow].Selected = true;

                    // The first cell of the row holds the object ID that the menu commands act on.
                    menuSelectedId = Convert.ToUInt32(dataGridView1.Rows[currentMouseOverRow].Cells[0].Value);

                    // Camera-based entries appear only when the cameras config file exists, the
                    // ShowAiTraffic option is off and AI view is not disabled.
                    if (File.Exists(camerasCfgFileName)  && !profile.ShowAiTraffic && !disableAiView)
                    {
                        listboxContextMenu.Items.Add("View AI");
                        if (autoSpottingOn)
                        {
                            listboxContextMenu.Items.Add("Stop AutoSpotting");
                        }
                        else
                        {
                            listboxContextMenu.Items.Add("Start AutoSpotting");
                        }
                    }

                    // Offline aircraft get only Delete; the web map, model change and refresh
                    // entries are for online traffic.
                    if (!aiHandler.IsOfflineId(menuSelectedId))
                    {
                        listboxContextMenu.Items.Add("Show on FlightRadar24");
                        listboxContextMenu.Items.Add("Change model");
                        listboxContextMenu.Items.Add("Refresh data");
                    }
                    listboxContextMenu.Items.Add("Delete");

                    dataGridView1.ContextMenuStrip = this.listboxContextMenu;

                    listboxContextMenu.Show(dataGridView1, new Point(e.X, e.Y));

                }
            }
        }

        /// <summary>
        /// Dispatches by the clicked item's text, so the strings must match those added in
        /// dataGridView1_MouseDown. Every command acts on menuSelectedId.
        /// </summary>
        private void listboxContextMenu_Click(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem.Text.Equals("Change model"))
            {
                // Open Change Model Window
                AircraftFinder af = AircraftFinder.Instance;
                af.StartPosition = FormStartPosition.CenterParent;
                af.Initialize(aiHandler.getAiAircraft(menuSelectedId));
                af.ShowDialog(this);
            }
            if (e.ClickedItem.Text.Equals("Systems"))
            {
                // Open Aircraft Specific System Dlg
                SystemHandler sh = SystemHandler.Instance;
                sh.StartPosition = FormStartPosition.CenterParent;
                sh.Initialize(simconnect, aiHandler.getAiAircraft(menuSelectedId));
                sh.ShowDialog(this);
            }
            if (e.ClickedItem.Text.Equals("Delete"))
            {
                AiAircraft ac = aiHandler.getAiAircraft(menuSelectedId);
                if (ac != null)
                {
                    // Delete removes the aircraft from the handler and grid and records its icao24
                    // in deletedAi.
                    aiHandler.removeAI(menuSelectedId);
                    ac.removeFromView(dataGridView1);
                    deletedAi.Add(ac.icao24);
                }
            }
            if (e.ClickedItem.Text.Equals("Refresh data"))
            {
                AiAircraft ac = aiHandler.getAiAircraft(menuSelectedId);
                if (ac != null)
                {
                    // Refresh only removes the aircraft from the grid and handler through
                    // RefreshAircraft.
                    RefreshAircraft(ac.objectId);
                }
            }
            if (e.ClickedItem.Text.Equals("Show on FlightRadar24"))
            {
                try
                {
                    AiAircraft ac = aiHandler.getAiAircraft(menuSelectedId);
                    if (ac != null)
                    {
                        // Projects the live position forward along its heading by 4 * GroundSpeed
                        // / 3600; at 450 kt that is 0.5, the distance covered in four seconds if
                        // ground speed is in knots.
                        GeoLocation flightRadarLoc = GeoCalc.FindPointAtDistanceFrom(ac.realWorldLoc, ac.realWorldLoc.Heading, 4d * ac.currentLoc.GroundSpeed/60/60);
                        // Latitude and longitude are rounded to two decimals and formatted with
                        // the configured culture, then opened in the default browser with zoom
                        // level 11.
                        System.Diagnostics.Process.Start("https://www.flightradar24.com/" + Math.Round(flightRadarLoc.Latitude, 2).ToString("F2", Definitions.Instance.culture) + "," + Math.Round(flightRadarLoc.Longitude, 2).ToString("F2", Definitions.Instance.culture) + "/11");
                    }
                }
                catch
                {
                    MessageBox.Show("Unable to open default browser!");
                }
            }
            if (e.ClickedItem.Text.Equals("View AI"))
            {
                AiAircraft ac = (AiAircraft) aiHandler.getAiAircraft(menuSelectedId);
                // Helicopters are viewed through their chaser object, other aircraft through their
                // own object ID.
                if (ac.isHelicopter)
                {
                    SwitchToAiView(ac.chaserObjectId);
                }
                else
                {
                    SwitchToAiView(ac.objectId);
                }
            }
            if (e.ClickedItem.Text.Equals("Start AutoSpotting"))
            {
                // Open Auto Spot Selection dlg
                AutoSpotSelection asp = new AutoSpotSelection();
                asp.FormClosed += new FormClosedEventHandler(AutoSpotDialog_FormClosed);
                asp.StartPosition = FormStartPosition.CenterParent;
                asp.ShowDialog(this);
            }
            if (e.ClickedItem.Text.Equals("Stop AutoSpotting"))
            {
                // Stopping autospotting clears the flag and stops the pan timer.
                autoSpottingOn = false;
                panTimer.Stop();
            }
        }

        /// <summary>
        /// Runs whenever the selection dialog closes, however it was closed. It turns autospotting
        /// on, picks a random pan direction from 0 to 3 and switches to the selected aircraft.
        /// </summary>
        private void AutoSpotDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            //Start Autospotting
            autoSpottingOn = true;
            panViewDirection = rnd.Next(4);
            AiAircraft ac = (AiAircraft)aiHandler.getAiAircraft(menuSelectedId);
            if (ac.isHelicopter)
            {
                SwitchToAiView(ac.chaserObjectId);
            }
            else
            {
                SwitchToAiView(ac.objectId);
            }
        }

        /// <summary>
        /// Steers the sim camera to an AI object by replaying view events, since only the position
        /// in the sorted viewableAIObjectIds list is known. It finds the target's index and the
        /// last viewed object's index, then steps sub-views by the difference.
        /// </summary>
        private void SwitchToAiView(uint objectId)
        {

            int switchId = -1, lastSwitchId = -1, newIndex = -1, currentIndex = 0;

            // Sorting makes indices follow object ID order; the step count assumes the sim cycles
            // sub-views in that same order.
            viewableAIObjectIds.Sort();
            foreach (uint entry in viewableAIObjectIds)
            {
                if (entry == objectId)
                {
                    switchId = Convert.ToInt32(entry);
                    newIndex = currentIndex;
                }
                if (entry == lastSelectedId)
                {
                    lastSwitchId = currentIndex;
                }
                currentIndex++;
            }

            // The target becomes the reference for the next switch even when it is not found and
            // no view change happens.
            lastSelectedId = objectId;

            // Nothing happens if the target is missing from the list; an object ID of 0 also
            // counts as missing.
            if (switchId > 0)
            {
                // The cockpit view is selected first, virtual cockpit if the cameras config has
                // one, as a fixed starting point for the cycling that follows.
                if (selectedCamerasCfg.vcfound)
                {
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, MainDialog.EVENTS.VIEW_VIRTUAL_COCKPIT_FORWARD, 1, MainDialog.NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                }
                else
                {
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, MainDialog.EVENTS.VIEW_COCKPIT_FORWARD, 1, MainDialog.NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                }
                int numberOfViewMode = 0;
                bool trackFound = false, airTrafficFound = false;
                // Counts non-hidden categories listed before "Airtraffic"; that many VIEW_MODE
                // events move from the cockpit to the air-traffic category. No events are sent if
                // the category is absent or hidden from cycling.
                foreach (Category cat in categories)
                {
                    if (cat.catName.Equals("Airtraffic"))
                    {
                        trackFound = cat.cycleHidden;
                        airTrafficFound = true;
                        break;
                    }
                    if (!cat.cycleHidden)
                    {
                        numberOfViewMode += 1;
                    }
                }
                if (!trackFound)
                {
                    if (airTrafficFound)
                    {
                        for (int i = 0; i < numberOfViewMode; i++)
                        {
                            simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, MainDialog.EVENTS.VIEW_MODE, 0, MainDialog.NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                        }
                    }
                }
                // Example: sorted IDs [5, 9, 12], last viewed 9 (index 1), target 12 (index 2)
                // gives one NEXT_SUB_VIEW; a negative difference steps back with PREV_SUB_VIEW.
                // When the last index is 0 or not found, newIndex is used as the whole step count.
                int numOfNextSubView = newIndex;
                if (lastSwitchId > 0)
                {
                    numOfNextSubView = newIndex - lastSwitchId;
                }
                if (numOfNextSubView > 0)
                {
                    for (int i = 0; i < numOfNextSubView; i++)
                    {
                        simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, MainDialog.EVENTS.NEXT_SUB_VIEW, 0, MainDialog.NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                    }
                }
                if (numOfNextSubView < 0)
                {
                    for (int i = numOfNextSubView; i < 0; i++)
                    {
                        simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, MainDialog.EVENTS.PREV_SUB_VIEW, 0, MainDialog.NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                    }
                }

                // Saves the cursor position, since the mouse-look toggle moves it; it is restored
                // after the form is brought back to front.
                Point oldpos = new Point();
                oldpos.X = Cursor.Position.X;
                oldpos.Y = Cursor.Position.Y;

                //Drehen im View
                simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, MainDialog.EVENTS.MOUSE_LOOK_TOGGLE, 1, MainDialog.NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                // The 100 ms pauses between mouse-look on, pan left, pan right and mouse-look off
                // give the sim time to apply each event.
                Thread.Sleep(100);
                simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, MainDialog.EVENTS.PAN_LEFT, 1, MainDialog.NOTIFICATION_GROUPS.GROUP_VIEW,SIMCONNECT_EVENT_FLAG.DEFAULT);
                Thread.Sleep(100);
                simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, MainDialog.EVENTS.PAN_RIGHT, 1, MainDialog.NOTIFICATION_GROUPS.GROUP_VIEW,SIMCONNECT_EVENT_FLAG.DEFAULT);
                Thread.Sleep(100);
                simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, MainDialog.EVENTS.MOUSE_LOOK_TOGGLE, 0, MainDialog.NOTIFICATION_GROUPS.GROUP_VIEW,SIMCONNECT_EVENT_FLAG.DEFAULT);
                Thread.Sleep(100);                
                
                BringToFront();
                Activate();
                Cursor.Position = oldpos;
                
                // Records the time of this switch in lastAiSwitch.
                lastAiSwitch = DateTime.Now;
            }
        }

        public void RemoveAllObjects()
        {
            aiHandler.RemoveAllAi();
        }

        #region "Aircraft commands"

        /// <summary>
        /// Replaces the model by removing the aircraft and recreating it with the new title and
        /// type. isDefaultModel is cleared, so the RemoveDefault option will not filter out the
        /// chosen model.
        /// </summary>
        public void ChangeModelForAircraft(uint objectid, string newModel,string newType)
        {
            AiAircraft ac = aiHandler.getAiAircraft(objectid);
            if (ac != null)
            {
                ac.title = newModel;
                ac.displayedType = newType;
                ac.isDefaultModel = false;

                ac.removeFromView(dataGridView1);
                aiHandler.removeAI(objectid);

                aiHandler.RecreateAiAircraft(ac);
            }
        }

        /// <summary>
        /// Removes the aircraft from the grid and the handler; an unknown ID does nothing.
        /// </summary>
        public void RefreshAircraft(uint objectid)
        {
            AiAircraft ac = aiHandler.getAiAircraft(objectid);
            if (ac != null)
            {
                ac.removeFromView(dataGridView1);

                aiHandler.removeAI(objectid);
            }
        }

        #endregion

        #region Event Handler

        private void trBRange_Scroll(object sender, System.EventArgs e)
        {
            // Copies the slider value into the profile's radar range and shows it in nautical
            // miles in the group title.
            profile.RadarRange = trBRange.Value;
            gbDetectRange.Text = "Detection Range: " + profile.RadarRange + " nm";
        }

        /// <summary>
        /// Shows the shared aircraft database window modally, centred on this form, with a wait
        /// cursor.
        /// </summary>
        private void buttonAcDb_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            AircraftDatabase dbView = AircraftDatabase.Instance;
            dbView.StartPosition = FormStartPosition.CenterParent;
            dbView.ShowDialog(this);
        }

        private void cbRemoveDefault_CheckedChanged(object sender, EventArgs e)
        {
            profile.RemoveDefault = cbRemoveDefault.Checked;
            if (!profile.RemoveDefault)
            {
                // Turning the option off empties removedAi, including entries added after failed
                // dispatches.
                removedAi.Clear();
            }
        }

        private void pictureBox2_Click(object sender, EventArgs e)
        {
            try
            {
                // Opens the current data source's website; any source other than OpenSky and
                // RealTraffic, including NONE, opens the FlightAware URL. Failures to start the
                // browser are swallowed.
                if (profile.Datasource == DATASOURCE.OPENSKY)
                {
                    System.Diagnostics.Process.Start(profile.OpenSkyUrl);
                }
                else if (profile.Datasource == DATASOURCE.REALTRAFFIC)
                {
                    System.Diagnostics.Process.Start(profile.RealTrafficUrl);
                }
                else
                {
                    System.Diagnostics.Process.Start(profile.FlightAwareUrl);
                }
            }
            catch
            {

            }
        }

        public void rBOperations_CheckedChanged(object sender, System.EventArgs e)
        {
            // Any data source change first disconnects, then applies the new source, logo and
            // take-off setting; take-off is enabled only for RealTraffic.
            buttonDisconnect_Click(null, null);
            if (rbOpenSky.Checked)
            {
                profile.Datasource = DATASOURCE.OPENSKY;
                pictureBox2.Image = Properties.Resources.opensky;
                cbTakeOff.Enabled = false;
                labelCost.Visible = false;
                return;
            }
            if (rbRealTraffic.Checked)
            {
                profile.Datasource = DATASOURCE.REALTRAFFIC;
                pictureBox2.Image = Properties.Resources.realtraffic;
                cbTakeOff.Enabled = true;
                labelCost.Visible = false;
                return;
            }
            if (rbNoDatasource.Checked)
            {
                profile.Datasource = DATASOURCE.NONE;
                pictureBox2.Image = null;
                cbTakeOff.Enabled = false;
                labelCost.Visible = false;
            }
        }

        /// <summary>
        /// Picks the logo for the configured AI model set; an unknown type leaves the current image
        /// unchanged.
        /// </summary>
        public void SetModelDbImage()
        {
            if (profile.AiModelsType == Definitions.MT6_MODELS)
               pictureBoxModelDB.Image = Properties.Resources.mytraffic6;
            if (profile.AiModelsType == Definitions.UT2_MODELS)
                pictureBoxModelDB.Image = Properties.Resources.ultimatetraffic2;
                if (profile.AiModelsType == Definitions.UTLIVE_MODELS)
                pictureBoxModelDB.Image = Properties.Resources.ultimatetrafficlive;
            if (profile.AiModelsType == Definitions.WOAI_MODELS)
                pictureBoxModelDB.Image = Properties.Resources.woai;
            if (profile.AiModelsType == Definitions.BVAI_MODELS)
                pictureBoxModelDB.Image = Properties.Resources.bvai;
            if (profile.AiModelsType == Definitions.FLAI_MODELS)
                pictureBoxModelDB.Image = Properties.Resources.flai;
            if (profile.AiModelsType == Definitions.AIGAIM_MODELS)
                pictureBoxModelDB.Image = Properties.Resources.aigaim;
            if (profile.AiModelsType == Definitions.CUSTOM_MODELS)
                pictureBoxModelDB.Image = Properties.Resources.custom;
        }

        private void pictureBoxModelDB_Click(object sender, EventArgs e)
        {
            try
            {
                // Opens the product page for the configured model set; custom models have no page
                // and nothing happens. Failures to start the browser are swallowed.
                if (profile.AiModelsType == Definitions.MT6_MODELS)
                    System.Diagnostics.Process.Start("http://secure.simmarket.com/mytraffic-6-fsxfsxsep3d.phtml");
                if (profile.AiModelsType == Definitions.UT2_MODELS)
                    System.Diagnostics.Process.Start("http://www.flight1.com/products.asp?product=ut2");
                if (profile.AiModelsType == Definitions.UTLIVE_MODELS)
                    System.Diagnostics.Process.Start("http://www.flight1.com/products.asp?product=utlive");
                if (profile.AiModelsType == Definitions.WOAI_MODELS)
                    System.Diagnostics.Process.Start("http://www.world-of-ai.com/");
                if (profile.AiModelsType == Definitions.BVAI_MODELS)
                    System.Diagnostics.Process.Start("http://bvai.bvartcc.com/");
                if (profile.AiModelsType == Definitions.FLAI_MODELS)
                    System.Diagnostics.Process.Start("http://flai.bvartcc.com/");
                if (profile.AiModelsType == Definitions.AIGAIM_MODELS)
                    System.Diagnostics.Process.Start("https://www.alpha-india.net/");
            }
            catch
            {

            }
        }

        #endregion
    }
}
