/*
 * Holds the parts of the main form that place AI aircraft at gates, turn simulator object-id
 * assignments into follow-up data requests, and handle the traffic grid's context menu and several
 * settings controls. Gate placement picks a stop distance from a gate's tee values and moves a sim
 * object there through SimConnect. When SimConnect reports a new object id, the request id decides
 * which queue the id is matched against and which one-shot data request follows. Because created
 * aircraft are paired with ids in queue order, aircraft must be queued in the same order their
 * create requests are sent. The grid menu selects an aircraft by object id, and its actions view,
 * delete, refresh or re-model that aircraft through aiHandler.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using LockheedMartin.Prepar3D.SimConnect;
using System.Drawing.Imaging;
using BellaRia.Database;
using BellaRia.Helpers;
using BellaRia.ConfigFiles;

namespace BellaRia
{
    public partial class MainDialog : Form
    {
        #region "simconnectStuff"
        /// <summary>
        /// Uses the highest non-zero tee of the gate, falling back to Tee1, and projects a point
        /// that far from the gate along the gate heading; the wingSpan and pushbackOffsetZ
        /// parameters are not read.
        /// </summary>
        private GeoLocation GetParkingPointAtOutermostTee(Node gateNode, double wingSpan, double pushbackOffsetZ)
        {
            double distanceFromCenter = gateNode.Tee1;

            if (gateNode.Tee4 != 0)
            {
                distanceFromCenter = gateNode.Tee4;
            }
            else if (gateNode.Tee3 != 0)
            {
                distanceFromCenter = gateNode.Tee3;
            }
            else if (gateNode.Tee2 != 0)
            {
                distanceFromCenter = gateNode.Tee2;
            }
            // The tee distance is scaled by Definitions.MetersInFeet and divided by
            // Definitions.NmInFeet before being passed as the distance to FindPointAtDistanceFrom.
            return GeoCalc.FindPointAtDistanceFrom(gateNode.Point, gateNode.Point.Heading, distanceFromCenter * Definitions.MetersInFeet / Definitions.NmInFeet);
        }

        /// <summary>
        /// Chooses a stop tee by wingspan: the gate diameter (Radius * 2) is split into as many
        /// equal steps as there are tees, and the wingspan falls into one of those steps. The tee
        /// count is taken from the highest non-zero tee, Tee4 first; with only Tee1 set, Tee1 is
        /// used whatever the wingspan.
        /// </summary>
        private GeoLocation GetParkingPoint(Node gateNode, double wingSpan, double pushbackOffsetZ)
        {
            double distanceFromCenter = gateNode.Tee1;

            if (gateNode.Tee4 != 0)
            {
                // Example with four tees and Radius 20: step is 10, so a wingspan of 8 gives Tee1,
                // 15 gives Tee2, 25 gives Tee3 and 35 gives Tee4.
                double step = (gateNode.Radius * 2 / 4);
                if (wingSpan <= step)
                {
                    distanceFromCenter = gateNode.Tee1;
                }
                else if (wingSpan <= step * 2)
                {
                    distanceFromCenter = gateNode.Tee2;
                }
                else if (wingSpan <= step * 3)
                {
                    distanceFromCenter = gateNode.Tee3;
                }
                else
                {
                    distanceFromCenter = gateNode.Tee4;
                }
            }
            else if (gateNode.Tee3 != 0)
            {
                // Example with three tees and Radius 15: step is 10, so 10 gives Tee1 (bounds are
                // inclusive), 12 gives Tee2 and anything above 20 gives Tee3.
                double step = (gateNode.Radius * 2 / 3);
                if (wingSpan <= step)
                {
                    distanceFromCenter = gateNode.Tee1;
                }
                else if (wingSpan <= step * 2)
                {
                    distanceFromCenter = gateNode.Tee2;
                }
                else
                {
                    distanceFromCenter = gateNode.Tee3;
                }
            }
            else if (gateNode.Tee2 != 0)
            {
                double step = (gateNode.Radius * 2 / 2);
                if (wingSpan <= step)
                {
                    distanceFromCenter = gateNode.Tee1;
                }
                else
                {
                    distanceFromCenter = gateNode.Tee2;
                }
            }

            // The tee distance goes through the same unit scaling as in
            // GetParkingPointAtOutermostTee.
            GeoLocation parkingPoint = GeoCalc.FindPointAtDistanceFrom(gateNode.Point, gateNode.Point.Heading, distanceFromCenter * Definitions.MetersInFeet / Definitions.NmInFeet);

            // A second projection from the tee point applies the pushback offset along the gate
            // heading with its sign flipped; this offset is divided only by NmInFeet, not by
            // MetersInFeet.
            parkingPoint = GeoCalc.FindPointAtDistanceFrom(parkingPoint, gateNode.Point.Heading, -pushbackOffsetZ / Definitions.NmInFeet);
            return parkingPoint;
        }

        /// <summary>
        /// Puts the object at teeLoc, taking altitude and heading from the gate node rather than
        /// from teeLoc, and marks it on the ground.
        /// </summary>
        private void MoveToParkingPoint(UInt32 objectId, Node gateNode, GeoLocation teeLoc)
        {
            MainDialog.repositionStruct data = new MainDialog.repositionStruct();
            
            data.latitude = teeLoc.Latitude;
            data.longitude = teeLoc.Longitude;
            data.altitude = gateNode.Point.Altitude;
            // The gate heading is stored in degrees and converted here to radians for the
            // reposition data.
            data.heading = GeoCalc.DegreesToRadians(gateNode.Point.Heading);
            data.onGround = 1;

            // The struct layout must match the fields registered for
            // DEFINITIONS.REPOSITION_STRUCT, since SimConnect copies the struct by that
            // definition.
            simconnect.SetDataOnSimObject(MainDialog.DEFINITIONS.REPOSITION_STRUCT, objectId, 0, data);

        }
        #endregion
        #region "helpers"

        /// <summary>
        /// Counts the aircraft in createAiBuffer whose requestCreate flag is set; an empty buffer
        /// gives 0.
        /// </summary>
        private int NumReady()
        {
            int count = 0;
            foreach (AiAircraft ac in createAiBuffer.Values)
            {
                if (ac.requestCreate == true) { count++; }
            }
            return count;
        }
		#endregion
        #region "backgroundworker"

        /// <summary>
        /// Runs the flight-data fetch for one aircraft and hands the same aircraft object back as
        /// the result. Any exception is swallowed, so a failed fetch reaches the completion handler
        /// with a null Result, which it treats as failure.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                OnlineTypeWorkerObject tempWrap = e.Argument as OnlineTypeWorkerObject;

                tempWrap.onlineClient.GetFlightData(tempWrap.createAc);
                e.Result = tempWrap.createAc;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Takes the aircraft filled in by the worker, resolves a model when no title was set, and
        /// either drops it as a default model or dispatches it. On a null result or an error only
        /// the worker is removed from myBackWorkers; the label and backgroundWorkerRunning are left
        /// as they are.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e == null || e.Result == null || e.Error != null)
            {
                this.myBackWorkers.Remove((BackgroundWorker)sender);
                return;
            }

            AiAircraft acTemp = e.Result as AiAircraft;

            // A title set beforehand, as ChangeModelForAircraft does, skips the airline and
            // database lookup so the chosen model is kept.
            if (acTemp.title == null)
            { // there is no specific title set
                acTemp.displayedType = null;
                acTemp.airline = profile.GetAirlineForFlight(acTemp.callsign);
                profile.GetModelFromDatabase(acTemp);
            }

            // The icao24 code goes to removedAi so the aircraft can be recognised as excluded; it
            // is not dispatched.
            if (profile.RemoveDefault && acTemp.isDefaultModel == true)
            {
                removedAi.Add(acTemp.icao24);
            }
            else if (aiHandler.dispatchAiAircraft(acTemp) == false)
            {
                this.removedAi.Add(acTemp.icao24);
                RemoveFromCreateBuffer(acTemp.icao24, 3);
                if (Definitions.logCreates)
                    profile.logIt("BW couldn't dispatch: " + acTemp.title + " " + acTemp.callsign);
            }

            this.myBackWorkers.Remove((BackgroundWorker)sender);
            lbnumbw.Text = "" + this.myBackWorkers.Count;
            backgroundWorkerRunning = false;
        }
        #endregion

        /// <summary>
        /// In live mode every live aircraft's obsoleteCount is raised before an update;
        /// RemoveObsolete later removes those that have reached 15.
        /// </summary>
        public void PrepareForUpdate()
        {
            if (profile.mode == OPERATION_MODE.LIVE)
            {
                foreach (AiAircraft toCreate in aiHandler.liveAI)
                {
                    toCreate.obsoleteCount += 1;
                }
            }
        }

        /// <summary>
        /// Removes live aircraft that have missed 15 or more updates, counted by PrepareForUpdate,
        /// unless they are parked or taxiing in; those are kept however high their count.
        /// </summary>
        public void RemoveObsolete()
        {
            List<AiAircraft> toRemove = new List<AiAircraft>();
            foreach (AiAircraft toCreate in aiHandler.liveAI)
            {
                if (toCreate.trafficState != TRAFFICSTATE.PARKED && toCreate.trafficState != TRAFFICSTATE.TAXI_IN && toCreate.obsoleteCount >= 15)
                    toRemove.Add(toCreate);
            }

            // Removal happens in a second loop so that, if RemoveAiAircraft alters liveAI, the
            // enumeration of liveAI has already finished.
            foreach (AiAircraft toCreate in toRemove)
            {
                RemoveAiAircraft(toCreate.objectId, false);
            }
        }

        #region "SimConnect"
        /// <summary>
        /// Handles SimConnect's reply giving the object id of a created object; the request id
        /// tells which kind of object it was and therefore which queue or list the id belongs to.
        /// </summary>
        void simconnect_OnRecvAssignedObjectId(SimConnect sender, SIMCONNECT_RECV_ASSIGNED_OBJECT_ID data)
        {
            try
            {
                // Request ids 8000 to 8499 are chaser (spotter) objects. The id is paired with the
                // front of CreateAiChaserFiFo, so chasers must be created in the order they were
                // queued; an empty queue throws and is caught below.
                if (data.dwRequestID >= 8000 && data.dwRequestID <= 8499)
                { 
                    //it is a spotter
                    if (!viewableAIObjectIds.Contains(data.dwObjectID))
                        viewableAIObjectIds.Add(data.dwObjectID);

                    AiAircraft ai = CreateAiChaserFiFo[0];
                    CreateAiChaserFiFo.RemoveAt(0);
                    ai.chaserObjectId = data.dwObjectID;
                    // The chaser starts at a copy of the aircraft's current position, then is put
                    // into slew and given its own request id for position data on every visual
                    // frame.
                    ai.chaserPosition = ai.currentLoc.clone();

                    simconnect.TransmitClientEvent(ai.chaserObjectId, EVENTS.SLEW_ON, 1, NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    ai.chaserTimer = DateTime.Now;
                    ai.chaserLoopRequest = GetFreeAiChaserLoopRequest();
                    simconnect.RequestDataOnSimObject(ai.chaserLoopRequest, MainDialog.DEFINITIONS.AC_POSITIONSTRUCT, ai.chaserObjectId, SIMCONNECT_PERIOD.VISUAL_FRAME, 0, 0, 0, 0);

                    return;
                }

                switch (data.dwRequestID)
                {
                    case 22:
                        aiHandler.assignIdToAi(data.dwObjectID);
                        break;
                    case 21:
                        aiHandler.createWaypointsForAi(data.dwObjectID);
                        break;
                    case 30:
                        markerIds.Add(data.dwObjectID);
                        break;
                    // Parked, static and offline aircraft are paired with the next aircraft in
                    // createAiFIFO; if the queue is empty the id is ignored. Each one is stored in
                    // GetDataPool under the new object id, the same id its one-shot data request
                    // targets.
                    case 9:
                        AiAircraft ai1;
                        if (createAiFIFO.TryDequeue(out ai1) == false) break;

                        if (Definitions.logCreates)
                            Console.WriteLine("Created parked " + ai1.callsign);

                        // Parked and static objects are recorded in staticAIObjectIds, checked
                        // first to avoid duplicates; the offline cases below are not recorded
                        // there.
                        if (!staticAIObjectIds.Contains(data.dwObjectID))
                            staticAIObjectIds.Add(data.dwObjectID);

                        GetDataPool.Add(data.dwObjectID, ai1);
                        simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_PARKED_AIRCRAFT_DATA, MainDialog.DEFINITIONS.CHECK_OBJECT, data.dwObjectID, SIMCONNECT_PERIOD.ONCE, 0, 0, 0, 0);
                        break;
                
                    case 11:
                        AiAircraft ai2;
                        if (createAiFIFO.TryDequeue(out ai2) == false) break;

                        if (Definitions.logCreates)
                            Console.WriteLine("Created static " + ai2.callsign + " " + ai2.title + " " + ai2.landOnIcao);

                        GetDataPool.Add(data.dwObjectID, ai2);

                        if (!staticAIObjectIds.Contains(data.dwObjectID))
                            staticAIObjectIds.Add(data.dwObjectID);

                        simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_STATIC_AIRCRAFT_DATA, MainDialog.DEFINITIONS.CHECK_OBJECT, data.dwObjectID, SIMCONNECT_PERIOD.ONCE, 0, 0, 0, 0);
                        break;

                    case 13:
                        AiAircraft ai3;
                        if (createAiFIFO.TryDequeue(out ai3) == false) break;

                        if (Definitions.logCreates)
                            Console.WriteLine("Created offline " + ai3.callsign);

                        GetDataPool.Add(data.dwObjectID, ai3);

                        // Offline, replaced and enroute aircraft request AI_DATASTRUCT, whereas
                        // parked and static aircraft request only CHECK_OBJECT.
                        simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_OFFLINE_AIRCRAFT_DATA, MainDialog.DEFINITIONS.AI_DATASTRUCT, data.dwObjectID, SIMCONNECT_PERIOD.ONCE, 0, 0, 0, 0);
                        break;
                    case 15:
                        AiAircraft ai4;
                        if (createAiFIFO.TryDequeue(out ai4) == false) break;

                        if (Definitions.logCreates)
                            Console.WriteLine("Replaced offline " + ai4.callsign);

                        GetDataPool.Add(data.dwObjectID, ai4);

                        simconnect.RequestDataOnSimObject(DATA_REQUESTS.REPLACE_OFFLINE_AIRCRAFT_DATA, MainDialog.DEFINITIONS.AI_DATASTRUCT, data.dwObjectID, SIMCONNECT_PERIOD.ONCE, 0, 0, 0, 0);
                        break;
                    case 17:
                        AiAircraft ai5;
                        if (createAiFIFO.TryDequeue(out ai5) == false) break;

                        if (Definitions.logCreates)
                            Console.WriteLine("Created offline enroute " + ai5.callsign);

                        GetDataPool.Add(data.dwObjectID, ai5);

                        simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_OFFLINE_ENROUTE_AIRCRAFT_DATA, MainDialog.DEFINITIONS.AI_DATASTRUCT, data.dwObjectID, SIMCONNECT_PERIOD.ONCE, 0, 0, 0, 0);
                        break;
                    case 19:
                        // Helipad objects take no queue entry; they only trigger a one-shot
                        // request using the reposition definition.
                        simconnect.RequestDataOnSimObject(DATA_REQUESTS.CREATE_HELIPAD_OBJECT_DATA, MainDialog.DEFINITIONS.REPOSITION_STRUCT, data.dwObjectID, SIMCONNECT_PERIOD.ONCE, 0, 0, 0, 0);
                        break;
                }
            }
            catch (Exception err)
            {
                // Errors are logged with type, message and stack trace. An error thrown from the
                // marshalling layer also disconnects, so the same failing message is not handled
                // again and again.
                profile.logIt("simconnect_OnRecvAssignedObjectId  EXCEPTION!");
                profile.logIt(err.GetType().ToString());
                profile.logIt(err.Message);
                profile.logIt(err.StackTrace);

                //prevent in a loop
                if (err.StackTrace.Contains("InteropServices.Marshal"))
                    this.buttonDisconnect_Click(null, null);
            } 
        }
        #endregion

        #region "UiInteractions"
        /// <summary>
        /// Rebuilds the grid's context menu on every mouse press and attaches it only on a right
        /// click over a row; any other press leaves the grid with no menu.
        /// </summary>
        private void dataGridView1_MouseDown(object sender, MouseEventArgs e)
        {
            listboxContextMenu.Items.Clear();
            dataGridView1.ContextMenuStrip = null;

            if (e.Button == MouseButtons.Right)
            {
                int rowIndex = this.dataGridView1.HitTest(e.X, e.Y).RowIndex;
                if (rowIndex >= 0)
                {
                    dataGridView1.ClearSelection();
                    dataGridView1.Rows[rowIndex].Selected = true;
                    // The first cell of each row holds the aircraft's object id, which every menu
                    // action later uses through menuSelectedId.
                    this.menuSelectedId = Convert.ToUInt32(this.dataGridView1.Rows[rowIndex].Cells[0].Value);

                    // Viewing options need the cameras configuration file, the profile's
                    // ShowAiTraffic turned off and disableAiView clear.
                    if (File.Exists(camerasCfgFileName) && profile.ShowAiTraffic == false && disableAiView == false)
                    {
                        listboxContextMenu.Items.Add("View AI");

                        if (autoSpottingOn)
                            listboxContextMenu.Items.Add("Stop AutoSpotting");
                        else
                            listboxContextMenu.Items.Add("Start AutoSpotting");
                    }

                    // Offline aircraft get only the viewing options and Delete; the live-data
                    // actions are offered just for other aircraft.
                    if (!aiHandler.IsOfflineId(menuSelectedId))
                    {
                        listboxContextMenu.Items.Add("Show on FlightRadar24");
                        listboxContextMenu.Items.Add("Change model");
                        listboxContextMenu.Items.Add("Refresh data");
                    }

                    listboxContextMenu.Items.Add("Delete");

                    dataGridView1.ContextMenuStrip = listboxContextMenu;
                    listboxContextMenu.Show(dataGridView1, new Point(e.X, e.Y));
                }
            }
        }

        /// <summary>
        /// Picks the action by comparing the clicked item's text, so each label here must match the
        /// text added in dataGridView1_MouseDown exactly.
        /// </summary>
        private void listboxContextMenu_Click(Object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem.Text.Equals("Change model"))
            {
                AircraftFinder finder = AircraftFinder.Instance;
                finder.StartPosition = FormStartPosition.CenterParent;
                finder.Initialize(aiHandler.getAiAircraft(this.menuSelectedId));
                finder.ShowDialog(this);
            }
            if (e.ClickedItem.Text.Equals("Systems"))
            {
                SystemHandler handler = SystemHandler.Instance;
                handler.StartPosition = FormStartPosition.CenterParent;
                handler.Initialize(this.simconnect, aiHandler.getAiAircraft(this.menuSelectedId));
                handler.ShowDialog(this);
            }
            if (e.ClickedItem.Text.Equals("Delete"))
            {
                AiAircraft toRemove = aiHandler.getAiAircraft(this.menuSelectedId);
                if (toRemove != null)
                {
                    aiHandler.removeAI(this.menuSelectedId);
                    toRemove.removeFromView(this.dataGridView1);
                    // The icao24 code is kept in deletedAi after the aircraft is removed from the
                    // handler and the grid.
                    this.deletedAi.Add(toRemove.icao24);
                }
            }
            if (e.ClickedItem.Text.Equals("Refresh data"))
            {
                AiAircraft cur = aiHandler.getAiAircraft(this.menuSelectedId);

                if (cur != null)
                {
                    RefreshAircraft(cur.objectId);
                }
            }
            if (e.ClickedItem.Text.Equals("Show on FlightRadar24"))
            {
                try
                {
                    AiAircraft dest = aiHandler.getAiAircraft(this.menuSelectedId);

                    if (dest != null)
                    {
                        // Projects the real-world position ahead along its heading by 4 *
                        // groundspeed / 3600; for a ground speed of 360 that is 0.4. Coordinates
                        // are rounded to two decimals and formatted with the configured culture,
                        // so the decimal separator follows that culture.
                        GeoLocation loc = GeoCalc.FindPointAtDistanceFrom(dest.realWorldLoc, dest.realWorldLoc.Heading, 4 * (dest.currentLoc.GroundSpeed / 60.0 / 60.0));
                        System.Diagnostics.Process.Start("https://www.flightradar24.com/" + Math.Round(loc.Latitude, 2).ToString("F2", Definitions.Instance.culture) + "," + Math.Round(loc.Longitude, 2).ToString("F2", Definitions.Instance.culture) + "/11");
                    }
                }
                catch
                {
                    MessageBox.Show("Unable to open default browser!");
                }
            }
            if (e.ClickedItem.Text.Equals("View AI"))
            {
                AiAircraft toView = aiHandler.getAiAircraft(menuSelectedId);
                if (toView == null) return;

                // A helicopter is viewed through its chaser object rather than through its own
                // object id.
                if (toView.isHelicopter == true)
                {
                    SwitchToAiView(toView.chaserObjectId);
                }
                else
                {
                    SwitchToAiView(toView.objectId);
                }
            }
            if (e.ClickedItem.Text.Equals("Start AutoSpotting"))
            {
                AutoSpotSelection autoSpotDialog = new AutoSpotSelection();
                autoSpotDialog.FormClosed += new FormClosedEventHandler(AutoSpotDialog_FormClosed);
                autoSpotDialog.StartPosition = FormStartPosition.CenterParent;
                autoSpotDialog.ShowDialog(this);
            }
            if (e.ClickedItem.Text.Equals("Stop AutoSpotting"))
            {
                autoSpottingOn = false;
                panTimer.Stop();
            }
        }

        /// <summary>
        /// Turns auto spotting on whenever the selection dialog closes, whichever way it was
        /// closed, picks a random pan direction from 0 to 3 and switches the view to the selected
        /// aircraft.
        /// </summary>
        private void AutoSpotDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.autoSpottingOn     = true;
            this.panViewDirection   = rnd.Next(4);

            AiAircraft toView = aiHandler.getAiAircraft(menuSelectedId);
            if (toView == null) return;

            if (toView.isHelicopter == true)
            {
                SwitchToAiView(toView.chaserObjectId);
            }
            else
            {
                SwitchToAiView(toView.objectId);
            }
        }

        /// <summary>
        /// Finds the position of objectId in the sorted list of viewable AI objects and steps the
        /// AI traffic camera to that sub-view, sending NEXT_SUB_VIEW once for each earlier entry.
        /// An id not in the list leaves the view unchanged, though lastSelectedId is still updated.
        /// </summary>
        private void SwitchToAiView(UInt32 objectId)
        {
            int targetObjectId  = -1;
            int targetIndex     = -1;
            int i               = 0;

            viewableAIObjectIds.Sort();
            foreach (UInt32 objectIdX in viewableAIObjectIds)
            {
        	    if (objectIdX == objectId)
                {
                    // Convert.ToInt32 throws for ids above int.MaxValue, and an id of 0 fails the
                    // check below, so it is treated as not found.
                    targetObjectId  = Convert.ToInt32(objectIdX);
                    targetIndex     = i;
                }
                i++;	
            }

            lastSelectedId = objectId;

            if (targetObjectId > 0)
            {
                simconnect.ChangeView(selectedCamerasCfg.aiTrafficCamTitle);
                for (int j = 0; j < targetIndex; j++)
                {
                    simconnect.TransmitClientEvent((uint)SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.NEXT_SUB_VIEW, 0, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                }
                Point infoDialogPosition = new Point();
                infoDialogPosition.X = Cursor.Position.X;
                infoDialogPosition.Y = Cursor.Position.Y;

                // look around with mouse, to rotate camera to outside
                simconnect.TransmitClientEvent((uint)SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.MOUSE_LOOK_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                Thread.Sleep(100);
                simconnect.TransmitClientEvent((uint)SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.PAN_LEFT, 1, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT); 
                Thread.Sleep(100);
                simconnect.TransmitClientEvent((uint)SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.PAN_RIGHT, 1, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT); 
                Thread.Sleep(100);
                simconnect.TransmitClientEvent((uint)SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.MOUSE_LOOK_TOGGLE, 0, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                Thread.Sleep(100);

                this.BringToFront();
                Activate();
                // After the form is brought back to the front, the cursor is put back where it was
                // before the view change.
                Cursor.Position = infoDialogPosition;

                this.lastAiSwitch = DateTime.Now;
            }
        }

        public void RemoveAllObjects()
        {
            aiHandler.RemoveAllAi();
        }
        
        /// <summary>
        /// Sets the new title and type and clears isDefaultModel, then removes the aircraft and
        /// recreates it. The set title makes the completion handler skip the database model lookup,
        /// and the cleared flag keeps the RemoveDefault filter from dropping it.
        /// </summary>
        public void ChangeModelForAircraft(UInt32 objectid, String newModel, String newType)
        {
            AiAircraft cur = aiHandler.getAiAircraft(objectid);

            if (cur != null)
            {
                cur.title = newModel;
                cur.displayedType = newType;
                cur.isDefaultModel = false;
                cur.removeFromView(this.dataGridView1);
                aiHandler.removeAI(objectid);

                aiHandler.RecreateAiAircraft(cur);
            }
        }

        /// <summary>
        /// Removes the aircraft from the grid and from the handler; nothing here creates it again.
        /// </summary>
        public void RefreshAircraft(UInt32 objectid)
        {
            AiAircraft cur = aiHandler.getAiAircraft(objectid);

            if (cur != null)
            {
                cur.removeFromView(this.dataGridView1);
                aiHandler.removeAI(objectid);
            } 
        }

        #endregion

        /// <summary>
        /// The slider value becomes the detection range in nm and is shown in the group box
        /// caption.
        /// </summary>
        void trBRange_Scroll(Object sender, EventArgs e)
        {
            profile.RadarRange = trBRange.Value;
            gbDetectRange.Text = "Detection Range: " + profile.RadarRange + " nm";
        }

        private void buttonAcDb_Click(object sender, EventArgs e)
        {
            // The wait cursor is set before the database dialog opens and is not reset in this
            // method.
            Cursor.Current = Cursors.WaitCursor;
            AircraftDatabase db = AircraftDatabase.Instance;
            db.StartPosition = FormStartPosition.CenterParent;
            db.ShowDialog(this);
        }

        /// <summary>
        /// Unchecking the option empties removedAi, which holds the icao24 codes skipped as default
        /// models and those whose dispatch failed.
        /// </summary>
        void cbRemoveDefault_CheckedChanged(Object sender, EventArgs e)
        {
            profile.RemoveDefault = cbRemoveDefault.Checked;
            if (profile.RemoveDefault == false)
            {
                removedAi.Clear();
            }
        }

        /// <summary>
        /// Opens the page for the selected data source; any other data source, including none,
        /// opens profile.FlightAwareUrl. Errors from starting the browser are ignored.
        /// </summary>
        private void pictureBox2_Click(object sender, EventArgs e)
        {
            try
            {
                if (profile.Datasource == DATASOURCE.OPENSKY)
                    System.Diagnostics.Process.Start(profile.OpenSkyUrl);
                else if (profile.Datasource == DATASOURCE.REALTRAFFIC)
                    System.Diagnostics.Process.Start(profile.RealTrafficUrl);
                else
                    System.Diagnostics.Process.Start(profile.FlightAwareUrl);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Disconnects before the data source is switched; the take-off checkbox is enabled only
        /// for rbRealTraffic.
        /// </summary>
        public void rBOperations_CheckedChanged(object sender, EventArgs e)
        {
            buttonDisconnect_Click(null, null);

            if (this.rbOpenSky.Checked)
            {
                profile.Datasource = DATASOURCE.OPENSKY;
                pictureBox2.Image = global::BellaRia.Properties.Resources.opensky;
                cbTakeOff.Enabled = false;
                labelCost.Visible = false;
            }
            else if (this.rbRealTraffic.Checked)
            {
                profile.Datasource = DATASOURCE.REALTRAFFIC;
                pictureBox2.Image = global::BellaRia.Properties.Resources.realtraffic;
                cbTakeOff.Enabled = true;
                labelCost.Visible = false;
            }
            else if (this.rbNoDatasource.Checked)
            {
                profile.Datasource = DATASOURCE.NONE;
                pictureBox2.Image = null;
                cbTakeOff.Enabled = false;
                labelCost.Visible = false;
            }
        }

        /// <summary>
        /// Separate checks with no fallback, so a models type that matches none of them leaves the
        /// current image in place.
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

        /// <summary>
        /// Opens the page for the selected models type; custom models and unmatched types open
        /// nothing, and errors from starting the browser are ignored.
        /// </summary>
        private void pictureBoxModelDB_Click(object sender, EventArgs e)
        {
            try
            {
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
    }
}
