/*
 * Part of the main form that connects flight data, the aircraft handler and the simulator over
 * SimConnect. A background worker fills an aircraft with flight data, and its completion handler
 * either dispatches the aircraft into the simulator or records its icao24 in removedAi. When the
 * simulator returns an object id for a creation request, the id is paired with the next queued
 * aircraft and a one-time data request is sent for it. In live mode an obsolete counter rises on
 * each update pass, and moving aircraft that reach the limit are removed. A right-click menu on
 * the traffic grid lets the user view, re-model, refresh, delete or locate an aircraft. The option
 * controls copy their values into the profile.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using LockheedMartin.Prepar3D.SimConnect;
using System.Runtime.InteropServices;
using System.Diagnostics;
using BellaRia.Database;


namespace BellaRia
{
    public partial class MainDialog : Form
    {
        #region variables

        /// <summary>
        /// Object id from the first cell of the grid row that was last right-clicked; every
        /// context-menu action and the auto-spot dialog act on it.
        /// </summary>
        public   uint menuSelectedId;
        /// <summary>
        /// Object id last passed to SwitchToAiView, whether or not a view switch followed.
        /// </summary>
        public   uint lastSelectedId;

        /// <summary>
        /// Set when the auto-spot dialog closes and cleared by "Stop AutoSpotting", which also
        /// stops panTimer; it picks which auto-spot menu entry is offered.
        /// </summary>
        bool autoSpottingOn;
        /// <summary>
        /// Time of the last completed switch to an AI view.
        /// </summary>
        DateTime lastAiSwitch;
        /// <summary>
        /// Random pan direction from 0 to 3, chosen each time auto-spotting starts.
        /// </summary>
        int panViewDirection;
        /// <summary>
        /// Path to the cameras configuration; the AI view menu entries are offered only while this
        /// file exists.
        /// </summary>
        string camerasCfgFileName;
        /// <summary>
        /// Cleared by the worker completion handler, but only on the path where a result was
        /// returned.
        /// </summary>
        bool backgroundWorkerRunning;
        Random rnd;
        /// <summary>
        /// When set, the AI view and auto-spot menu entries are left out.
        /// </summary>
        bool disableAiView;


        #endregion

        #region Helpers

        /// <summary>
        /// Picks the highest tee set on the gate, checking Tee4, then Tee3, then Tee2 and falling
        /// back to Tee1, without regard to wingspan. It returns the point that far along the gate
        /// heading from the gate point. The offset is multiplied by Definitions.MetersInFeet and
        /// divided by Definitions.NmInFeet before use as the distance. No pushback shift is
        /// applied.
        /// </summary>
        private GeoLocation GetParkingPointAtOutermostTee(Node gateNode, double wingSpan, double pushbackOffsetZ)
        {
            var teeOffset = gateNode.Tee1;

            if (gateNode.Tee4 != 0)
            {
                teeOffset = gateNode.Tee4;
            } else if (gateNode.Tee3 != 0)
            {
                teeOffset = gateNode.Tee3;
            } else if (gateNode.Tee2 != 0)
            {
                teeOffset = gateNode.Tee2;
            }

            var teeLoc = GeoCalc.FindPointAtDistanceFrom(gateNode.Point, gateNode.Point.Heading, teeOffset * Definitions.MetersInFeet / Definitions.NmInFeet);

            return teeLoc;
        }


        /// <summary>
        /// The number of tees in use is taken from the highest nonzero of Tee4, Tee3 and Tee2. The
        /// gate diameter (Radius * 2) is split into that many equal steps, and the first tee whose
        /// step bound holds the wingspan is chosen. Example: with Radius 20 and four tees, step is
        /// 10, so a wingspan of 25 is at most 30 and gives Tee3. A gate with only Tee1 set always
        /// uses Tee1.
        /// </summary>
        private GeoLocation GetParkingPoint(Node gateNode, double wingSpan, double pushbackOffsetZ)
        {
            var teeOffset = gateNode.Tee1;
            if (gateNode.Tee4 != 0)
            {
                var step = (gateNode.Radius * 2 / 4);
                if (wingSpan <= step)
                {
                    teeOffset = gateNode.Tee1;
                }
                else if (wingSpan <= step * 2)
                {
                    teeOffset = gateNode.Tee2;
                }
                else if (wingSpan <= step * 3)
                {
                    teeOffset = gateNode.Tee3;
                }
                else
                {
                    teeOffset = gateNode.Tee4;
                }
            } else if (gateNode.Tee3 != 0)
            {
                var step = (gateNode.Radius * 2 / 3);
                if (wingSpan <= step)
                {
                    teeOffset = gateNode.Tee1;
                }
                else if (wingSpan <= step * 2)
                {
                    teeOffset = gateNode.Tee2;
                }
                else
                {
                    teeOffset = gateNode.Tee3;
                }
            } else if (gateNode.Tee2 != 0)
            {
                var step = (gateNode.Radius * 2 / 2);
                if (wingSpan <= step)
                {
                    teeOffset = gateNode.Tee1;
                }
                else
                {
                    teeOffset = gateNode.Tee2;
                }
            }

            // Moves first to the chosen tee along the gate heading, then shifts again along the
            // same heading by the pushback offset negated and divided by NmInFeet.
            var teeLoc = GeoCalc.FindPointAtDistanceFrom(gateNode.Point, gateNode.Point.Heading, teeOffset * Definitions.MetersInFeet / Definitions.NmInFeet);
            teeLoc = GeoCalc.FindPointAtDistanceFrom(teeLoc, gateNode.Point.Heading, -pushbackOffsetZ / Definitions.NmInFeet);

            return teeLoc;
        }


        /// <summary>
        /// Sends a single reposition to the simulator object. The latitude and longitude come from
        /// the tee point, while the altitude and heading come from the gate node. The heading is
        /// converted to radians, and onGround is set to 1.
        /// </summary>
        private void MoveToParkingPoint(uint objectId, Node gateNode, GeoLocation teeLoc)
        {
            repositionStruct initMove = new repositionStruct();
            initMove.latitude = teeLoc.Latitude;
            initMove.longitude = teeLoc.Longitude;
            initMove.altitude = gateNode.Point.Altitude;

            initMove.heading = GeoCalc.DegreesToRadians(gateNode.Point.Heading);
            initMove.onGround = 1;

            this.simconnect.SetDataOnSimObject(DEFINITIONS.REPOSITION_STRUCT, objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, initMove);
        }


        /// <summary>
        /// Counts the entries in createAiBuffer whose requestCreate flag is set.
        /// </summary>
        private int NumReady()
        {
            int num = 0;
            foreach (AiAircraft ac in createAiBuffer.Values)
            {
                if (ac.requestCreate)
                    num++;
            }
            return num;
        }

        #endregion

        #region backgroundWorker

        /// <summary>
        /// Runs on the worker thread and lets the online client fill the aircraft in place, then
        /// returns that same object as the result. Any exception is swallowed, which leaves Result
        /// null, and the completion handler treats a null Result as a failure.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                OnlineTypeWorkerObject workerObject = e.Argument as OnlineTypeWorkerObject;
                workerObject.onlineClient.GetFlightData(workerObject.createAc);
                e.Result = workerObject.createAc;
            }
            catch
            {
            }
        }


        /// <summary>
        /// Runs back on the UI thread. A missing result or an error only drops the worker from
        /// myBackWorkers, so nothing is shown and the counter label is not updated.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e is null || e.Result is null || !(e.Error is null))
            {
                myBackWorkers.Remove((System.ComponentModel.BackgroundWorker)sender);
                return;
            }

            // now we use the new ac to display
            var newAc = e.Result as AiAircraft;

            // A null title means no model is chosen yet. The airline is derived from the callsign,
            // and the database lookup then fills in the model.
            if (newAc.title is null)
            {
                newAc.displayedType = null;
                newAc.airline = profile.GetAirlineForFlight(newAc.callsign);
                profile.GetModelFromDatabase(newAc);
            }


            // When the profile removes default models, a default-model aircraft is never
            // dispatched; only its icao24 is recorded in removedAi.
            if (profile.RemoveDefault && newAc.isDefaultModel)
            {
                this.removedAi.Add(newAc.icao24);
            }
            else
            {
                if (!aiHandler.dispatchAiAircraft(newAc))
                {
                    // could not create traffic, to be re-done
                    this.removedAi.Add(newAc.icao24);
                    // The 3 is passed to RemoveFromCreateBuffer exactly as it stands.
                    this.RemoveFromCreateBuffer(newAc.icao24, 3);
                    if (Definitions.logCreates) profile.logIt("BW couldn't dispatch: " + newAc.title + " " + newAc.callsign);
                }
            }

            myBackWorkers.Remove((System.ComponentModel.BackgroundWorker)sender);
            lbnumbw.Text = "" + myBackWorkers.Count;
            backgroundWorkerRunning = false;
        }


        #endregion

        #region MyFuncs

        /// <summary>
        /// Only live mode ages aircraft: each call adds one to the obsoleteCount of every live AI.
        /// RemoveObsolete compares that count against its limit.
        /// </summary>
        public void PrepareForUpdate()
        {
            if (profile.mode == OPERATION_MODE.LIVE)
            {
                // increase obsoleteCount for all
                foreach (AiAircraft ac in aiHandler.liveAI)
                    ac.obsoleteCount++;

            }
        }

        /// <summary>
        /// Removes live AI whose obsoleteCount has reached 15, unless they are parked or taxiing
        /// in. For example, an aircraft in the air or taxiing out goes after 15 update passes,
        /// while a parked one stays. Matches are collected first so that removal, which may change
        /// liveAI, does not happen while the list is being enumerated.
        /// </summary>
        public void RemoveObsolete()
        {
            // find obsolete and delete
            List<AiAircraft> deleteMe = new List<AiAircraft>();

            foreach (AiAircraft ac in aiHandler.liveAI)
            {
                if (ac.trafficState != TRAFFICSTATE.PARKED && ac.trafficState != TRAFFICSTATE.TAXI_IN && ac.obsoleteCount >= 15)
                    deleteMe.Add(ac);
            }

            foreach (AiAircraft ac in deleteMe)
            {
                this.RemoveAiAircraft(ac.objectId, false);
            }
        }


        #endregion

        #region AssignedObject

        void simconnect_OnRecvAssignedObjectId(SimConnect sender, LockheedMartin.Prepar3D.SimConnect.SIMCONNECT_RECV_ASSIGNED_OBJECT_ID data)
        {
            try
            {
                // Request ids 8000 to 8499 mark chaser objects. Each reply takes the oldest
                // aircraft from CreateAiChaserFiFo, so replies are expected in the same order as
                // the requests were made. An empty queue throws here and ends up in the catch
                // below.
                if (data.dwRequestID >= 8000 && data.dwRequestID <= 8499)
                {
                    if (!this.viewableAIObjectIds.Contains(data.dwObjectID))
                        this.viewableAIObjectIds.Add(data.dwObjectID);

                    AiAircraft ac = this.CreateAiChaserFiFo[0];
                    this.CreateAiChaserFiFo.RemoveAt(0);
                    ac.chaserObjectId = data.dwObjectID;
                    // The chaser puts itself into slew mode and then starts a position request on
                    // every visual frame. That request uses a free loop request id, which is
                    // stored on the aircraft so it can be told apart later.
                    ac.chaserPosition = ac.currentLoc.clone();  // prepare destination for helicopter assignment

                    // set to slew Mode!
                    simconnect.TransmitClientEvent(ac.chaserObjectId, EVENTS.SLEW_ON, 1, NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                    // initialize for move func
                    ac.chaserTimer = DateTime.Now;
                    ac.chaserLoopRequest = GetFreeAiChaserLoopRequest();
                    simconnect.RequestDataOnSimObject(ac.chaserLoopRequest, DEFINITIONS.AC_POSITIONSTRUCT, ac.chaserObjectId, SIMCONNECT_PERIOD.VISUAL_FRAME, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);

                    return;
                }

                // Every other reply is routed by its request id. Each creation type takes the next
                // aircraft from createAiFIFO, maps the new object id to it in GetDataPool, and
                // asks once for that object's data under a matching request id. If the queue is
                // empty, the id is left unmapped.
                switch ((DATA_REQUESTS)data.dwRequestID)
                {
                    case DATA_REQUESTS.CREATE_MARKER_REQUEST:
                        markerIds.Add(data.dwObjectID);
                        break;
                    case DATA_REQUESTS.CREATE_HELIPAD_REQUEST:
                        simconnect.RequestDataOnSimObject(DATA_REQUESTS.CREATE_HELIPAD_OBJECT_DATA, DEFINITIONS.REPOSITION_STRUCT, data.dwObjectID, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                        break;
                    case DATA_REQUESTS.CREATE_STATIC_AIRCRAFT_REQUEST:
                        // The returned string is not used; only the call's effect on the handler
                        // counts.
                        string call4 = aiHandler.createWaypointsForAi(data.dwObjectID);
                        break;
                    case DATA_REQUESTS.ASSIGN_CALLSIGN_STATIC:
                        string call2 = aiHandler.assignIdToAi(data.dwObjectID);
                        break;
                    case DATA_REQUESTS.CREATE_STATIC_ONGROUND_OBJECT_SET:
                        // build aircraft class
                        AiAircraft ac2;
                        if (createAiFIFO.TryDequeue(out ac2))
                        {
                            // do some logging
                            if (Definitions.logCreates) Console.WriteLine("Created static " + ac2.callsign + " " + ac2.title + " " + ac2.landOnIcao);
                            GetDataPool.Add(data.dwObjectID, ac2);
                            if (!this.staticAIObjectIds.Contains(data.dwObjectID))
                                this.staticAIObjectIds.Add(data.dwObjectID);
                            simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_STATIC_AIRCRAFT_DATA, DEFINITIONS.CHECK_OBJECT, data.dwObjectID, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                        }
                        break;
                    case DATA_REQUESTS.CREATE_PARKED_REQUEST:
                        // build aircraft class
                        AiAircraft ac3;
                        if (createAiFIFO.TryDequeue(out ac3))
                        {
                            // do some logging
                            if (Definitions.logCreates) Console.WriteLine("Created parked " + ac3.callsign);
                            if (!this.staticAIObjectIds.Contains(data.dwObjectID))
                                this.staticAIObjectIds.Add(data.dwObjectID);
                            GetDataPool.Add(data.dwObjectID, ac3);

                            simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_PARKED_AIRCRAFT_DATA, DEFINITIONS.CHECK_OBJECT, data.dwObjectID, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                        }
                        break;
                    case DATA_REQUESTS.OFFLINE_AIRCRAFT_SET:
                        AiAircraft ac5;
                        if (createAiFIFO.TryDequeue(out ac5))
                        {
                            // do some logging
                            if (Definitions.logCreates) Console.WriteLine("Created offline " + ac5.callsign);
                            GetDataPool.Add(data.dwObjectID, ac5);

                            simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_OFFLINE_AIRCRAFT_DATA, DEFINITIONS.AI_DATASTRUCT, data.dwObjectID, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                        }
                        break;
                    case DATA_REQUESTS.REPLACE_OFFLINE_AIRCRAFT_ADD:
                        AiAircraft ac6;
                        if (createAiFIFO.TryDequeue(out ac6))
                        {
                            // do some logging
                            if (Definitions.logCreates) Console.WriteLine("Replaced offline " + ac6.callsign);
                            GetDataPool.Add(data.dwObjectID, ac6);

                            simconnect.RequestDataOnSimObject(DATA_REQUESTS.REPLACE_OFFLINE_AIRCRAFT_DATA, DEFINITIONS.AI_DATASTRUCT, data.dwObjectID, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                        }
                        break;
                    case DATA_REQUESTS.OFFLINE_AIRCRAFT_ENROUTE_SET:
                        AiAircraft ac7;
                        if (createAiFIFO.TryDequeue(out ac7))
                        {
                            // do some logging
                            if (Definitions.logCreates) Console.WriteLine("Created offline enroute " + ac7.callsign);
                            GetDataPool.Add(data.dwObjectID, ac7);

                            simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_OFFLINE_ENROUTE_AIRCRAFT_DATA, DEFINITIONS.AI_DATASTRUCT, data.dwObjectID, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                profile.logIt("simconnect_OnRecvAssignedObjectId  EXCEPTION!");
                profile.logIt(ex.GetType().ToString());
                profile.logIt(ex.Message);
                profile.logIt(ex.StackTrace);
                // An exception whose stack trace passes through the interop marshaller closes the
                // simulator connection, while all other exceptions are only logged.
                if (ex.StackTrace.Contains("InteropServices.Marshal"))
                {
                    buttonDisconnect_Click(null, null); // serious error -> terminate P3D connection
                }
            }
        }


        #endregion

        #region GUI_ListBox



        /// <summary>
        /// The menu is rebuilt on every click and detached first, so a left click or a click
        /// outside any row leaves the grid without a context menu.
        /// </summary>
        private void dataGridView1_MouseDown(object sender, MouseEventArgs e)
        {
            listboxContextMenu.Items.Clear();
            // set to null for deactivate context menu
            dataGridView1.ContextMenuStrip = null;
            // check if right mouse button clicked
            if (e.Button == MouseButtons.Right)
            {
                // find row id
                int rowHit = dataGridView1.HitTest(e.X, e.Y).RowIndex;
                // exit if invalid
                if (rowHit < 0)
                {
                    return;
                }
                // set selection mode
                this.dataGridView1.ClearSelection();
                this.dataGridView1.Rows[rowHit].Selected = true;
                // get selected id
                this.menuSelectedId = Convert.ToUInt32(dataGridView1.Rows[rowHit].Cells[0].Value);


                // Viewing needs the cameras configuration file. It is also held back while the
                // profile shows AI traffic or disableAiView is set.
                if (File.Exists(this.camerasCfgFileName) && !profile.ShowAiTraffic && !disableAiView)
                {
                    this.listboxContextMenu.Items.Add("View AI");
                    if (autoSpottingOn)
                    {
                        this.listboxContextMenu.Items.Add("Stop AutoSpotting");
                    }
                    else
                    {
                        this.listboxContextMenu.Items.Add("Start AutoSpotting");
                    }
                }

                // Offline aircraft get only the view entries and Delete. Locating, re-modelling
                // and refreshing are offered only for aircraft that are not offline.
                if (!aiHandler.IsOfflineId(this.menuSelectedId))
                {
                    this.listboxContextMenu.Items.Add("Show on FlightRadar24");
                    this.listboxContextMenu.Items.Add("Change model");
                    this.listboxContextMenu.Items.Add("Refresh data");
                }
                this.listboxContextMenu.Items.Add("Delete");

                // add context menu and show it
                dataGridView1.ContextMenuStrip = listboxContextMenu;
                listboxContextMenu.Show(this.dataGridView1, new System.Drawing.Point(e.X, e.Y));
            }
        }


        /// <summary>
        /// Actions are chosen by comparing the clicked text with the strings added in
        /// dataGridView1_MouseDown, so changing an entry's text there means changing it here too.
        /// </summary>
        private void listboxContextMenu_Click(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem.Text.Equals("Change model"))
            {
                AircraftFinder.Instance.StartPosition = FormStartPosition.CenterParent;
                AircraftFinder.Instance.Initialize(aiHandler.getAiAircraft(this.menuSelectedId));
                AircraftFinder.Instance.ShowDialog(this);
                return;
            }

            if (e.ClickedItem.Text.Equals("Systems"))
            {
                SystemHandler.Instance.StartPosition = FormStartPosition.CenterParent;
                SystemHandler.Instance.Initialize(this.simconnect, aiHandler.getAiAircraft(this.menuSelectedId));
                SystemHandler.Instance.ShowDialog(this);
                return;
            }

            if (e.ClickedItem.Text.Equals("Delete"))
            {
                // Besides removing the aircraft from the handler and the grid, its icao24 is kept
                // in deletedAi.
                var remAc = aiHandler.getAiAircraft(this.menuSelectedId);
                if (remAc != null)
                {
                    aiHandler.removeAI(this.menuSelectedId);
                    remAc.removeFromView(this.dataGridView1);
                    this.deletedAi.Add(remAc.icao24);
                }
                return;
            }

            if (e.ClickedItem.Text.Equals("Refresh data"))
            {
                var remAc = aiHandler.getAiAircraft(this.menuSelectedId);
                if (remAc != null)
                {
                    RefreshAircraft(remAc.objectId);
                }
                return;
            }

            if (e.ClickedItem.Text.Equals("Show on FlightRadar24"))
            {
                try
                {
                    var ac = aiHandler.getAiAircraft(this.menuSelectedId);
                    if (ac != null)
                    {
                        // Looks ahead of the real-world position along its heading by 4 *
                        // GroundSpeed / 3600. A ground speed of 450 gives 0.5 in the distance unit
                        // FindPointAtDistanceFrom uses. The result is rounded to two decimals with
                        // the profile culture, so the decimal separator is a dot only if that
                        // culture uses one. The page opens with the system's default handler for
                        // the address.
                        var look4m = GeoCalc.FindPointAtDistanceFrom(ac.realWorldLoc, ac.realWorldLoc.Heading, 4 * ac.currentLoc.GroundSpeed / 60 / 60);
                        var url = "https://www.flightradar24.com/" + Math.Round(look4m.Latitude, 2).ToString("F2", Definitions.Instance.culture) + "," + Math.Round(look4m.Longitude, 2).ToString("F2", Definitions.Instance.culture) + "/11";
                        System.Diagnostics.Process.Start(url);
                    }
                }
                catch
                {
                    MessageBox.Show("Unable to open default browser!");
                }
                return;
            }

            if (e.ClickedItem.Text.Equals("View AI"))
            {
                var ac = aiHandler.getAiAircraft(this.menuSelectedId);
                if (ac == null)
                    return;
                // A helicopter is viewed through its chaser object, not through its own object.
                if (ac.isHelicopter)
                    SwitchToAiView(ac.chaserObjectId);
                else
                    SwitchToAiView(ac.objectId);
                return;
            }

            if (e.ClickedItem.Text.Equals("Start AutoSpotting"))
            {
                var atspselDlg = new Helpers.AutoSpotSelection();
                atspselDlg.FormClosed += this.AutoSpotDialog_FormClosed;
                atspselDlg.StartPosition = FormStartPosition.CenterParent;
                atspselDlg.ShowDialog(this);
                return;
            }

            if (e.ClickedItem.Text.Equals("Stop AutoSpotting"))
            {
                autoSpottingOn = false;
                panTimer.Stop();
                return;
            }
        }


        /// <summary>
        /// Runs however the dialog is closed. It turns auto-spotting on, picks a random pan
        /// direction and switches to the selected aircraft if it still exists.
        /// </summary>
        private void AutoSpotDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.autoSpottingOn = true;
            this.panViewDirection = rnd.Next(4);

            var ac = aiHandler.getAiAircraft(this.menuSelectedId);
            if (ac == null)
                return;
            if (ac.isHelicopter)
                SwitchToAiView(ac.chaserObjectId);
            else
                SwitchToAiView(ac.objectId);
        }


        /// <summary>
        /// Sorts the viewable ids and finds the target's position among them. It then selects the
        /// AI traffic camera and steps the sub-view forward that many times from the start. For
        /// example, a target that is third after sorting gets two steps.
        /// </summary>
        private void SwitchToAiView(uint objectId)
        {
            int atObjectId = -1;
            int prevObjectId = -1;
            int atIndex = -1;

            int ix = 0;
            this.viewableAIObjectIds.Sort();

            foreach (uint item in this.viewableAIObjectIds)
            {
                if (item == objectId)
                {
                    atObjectId = Convert.ToInt32(item);
                    atIndex = ix;
                }
                if (item == this.lastSelectedId)
                {
                    prevObjectId = ix;
                }
                ix++;
            }

            this.lastSelectedId = objectId;

            // An id of 0 or an id that is not in the list is treated as not found, and no view
            // change is made.
            if (atObjectId > 0)
            {
                // switch to camera
                this.simconnect.ChangeView(this.selectedCamerasCfg.aiTrafficCamTitle);
                // switch to AI
                for (int ux = 0; ux < atIndex; ux++)
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.NEXT_SUB_VIEW, 0, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);

                // Turns mouse look on, pans left then right and turns it off again, with 100 ms
                // pauses. This blocks the calling thread for about 400 ms. Afterwards the form is
                // raised again and the cursor goes back to its saved position.
                var oldpos = new Point();
                oldpos.X = Cursor.Position.X;
                oldpos.Y = Cursor.Position.Y;

                simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.MOUSE_LOOK_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                Thread.Sleep(100);
                simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.PAN_LEFT, 1, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                Thread.Sleep(100);
                simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.PAN_RIGHT, 1, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                Thread.Sleep(100);
                simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.MOUSE_LOOK_TOGGLE, 0, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                Thread.Sleep(100);
                this.BringToFront();
                this.Activate();
                Cursor.Position = oldpos;
                this.lastAiSwitch = DateTime.Now;
            }
        }

        public void RemoveAllObjects()
        {
            aiHandler.RemoveAllAi();
        }

        /// <summary>
        /// Setting a non-null title and type here means the completion handler's database lookup
        /// will not overwrite them. Clearing isDefaultModel keeps the remove-default filter from
        /// dropping the new model. The old object is removed before the aircraft is created again.
        /// </summary>
        public void ChangeModelForAircraft(uint objectid, string newModel, string newType)
        {
            var ac = aiHandler.getAiAircraft(objectid);
            if (ac != null)
            {
                ac.title = newModel;
                ac.displayedType = newType;
                ac.isDefaultModel = false;
                ac.removeFromView(this.dataGridView1);
                aiHandler.removeAI(objectid);
                aiHandler.RecreateAiAircraft(ac);  // need to add again, respect chaser
            }
        }



        /// <summary>
        /// Only removes the aircraft from the grid and the handler; nothing here creates it again.
        /// </summary>
        public void RefreshAircraft(uint objectid)
        {
            var ac = aiHandler.getAiAircraft(objectid);
            if (ac != null)
            {
                ac.removeFromView(this.dataGridView1);
                aiHandler.removeAI(objectid);
            }
        }


        #endregion

        #region Controls

        /// <summary>
        /// Copies the slider value into the profile and shows it on the group box caption in nm.
        /// </summary>
        private void trBRange_Scroll(object sender, EventArgs e)
        {
            this.profile.RadarRange = trBRange.Value;
            gbDetectRange.Text = "Detection Range: " + this.profile.RadarRange + " nm";
        }


        /// <summary>
        /// The wait cursor shows while the modal database dialog opens.
        /// </summary>
        private void buttonAcDb_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            AircraftDatabase.Instance.StartPosition = FormStartPosition.CenterParent;
            AircraftDatabase.Instance.ShowDialog(this);
        }

 
        /// <summary>
        /// Turning the option off also empties removedAi, so the icao24s skipped earlier are no
        /// longer held there.
        /// </summary>
        private void cbRemoveDefault_CheckedChanged(object sender, EventArgs e)
        {
            this.profile.RemoveDefault = this.cbRemoveDefault.Checked;
            if (!this.profile.RemoveDefault)
                this.removedAi.Clear();
        }


        /// <summary>
        /// Opens the page for the current data source, and the third page for any source other than
        /// the first two. Failures to start the handler are ignored.
        /// </summary>
        private void pictureBox2_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.profile.Datasource == DATASOURCE.OPENSKY)
                    System.Diagnostics.Process.Start(this.profile.OpenSkyUrl);
                else if (this.profile.Datasource == DATASOURCE.REALTRAFFIC)
                    System.Diagnostics.Process.Start(this.profile.RealTrafficUrl);
                else
                    System.Diagnostics.Process.Start(this.profile.FlightAwareUrl);
            }
            catch { }
        }


        /// <summary>
        /// Any change to the data source drops the simulator connection first. Take-off can be
        /// enabled with only the second listed source. If no radio button is checked, the profile
        /// stays as it was.
        /// </summary>
        public void rBOperations_CheckedChanged(object sender, EventArgs e)
        {
            // reset connection on change (no need for dialog message box)
            this.buttonDisconnect_Click(null, null);

            if (this.rbOpenSky.Checked)
            {
                profile.Datasource = DATASOURCE.OPENSKY;
                pictureBox2.Image = Properties.Resources.opensky;
                this.cbTakeOff.Enabled = false;
                this.labelCost.Visible = false;
            }
            else if (this.rbRealTraffic.Checked)
            {
                profile.Datasource = DATASOURCE.REALTRAFFIC;
                pictureBox2.Image = Properties.Resources.realtraffic;
                this.cbTakeOff.Enabled = true;
                this.labelCost.Visible = false;
            }
            else if (this.rbNoDatasource.Checked)
            {
                profile.Datasource = DATASOURCE.NONE;
                pictureBox2.Image = null;
                this.cbTakeOff.Enabled = false;
                this.labelCost.Visible = false;
            }
        }

        /// <summary>
        /// Each model-set value is tested on its own, and the last match wins. If the value matches
        /// none of them, the current image is kept.
        /// </summary>
        public void SetModelDbImage()
        {
            if (profile.AiModelsType == Definitions.MT6_MODELS) this.pictureBoxModelDB.Image = Properties.Resources.mytraffic6;
            if (profile.AiModelsType == Definitions.UT2_MODELS) this.pictureBoxModelDB.Image = Properties.Resources.ultimatetraffic2;
            if (profile.AiModelsType == Definitions.UTLIVE_MODELS) this.pictureBoxModelDB.Image = Properties.Resources.ultimatetrafficlive;
            if (profile.AiModelsType == Definitions.WOAI_MODELS) this.pictureBoxModelDB.Image = Properties.Resources.woai;
            if (profile.AiModelsType == Definitions.BVAI_MODELS) this.pictureBoxModelDB.Image = Properties.Resources.bvai;
            if (profile.AiModelsType == Definitions.FLAI_MODELS) this.pictureBoxModelDB.Image = Properties.Resources.flai;
            if (profile.AiModelsType == Definitions.AIGAIM_MODELS) this.pictureBoxModelDB.Image = Properties.Resources.aigaim;
            if (profile.AiModelsType == Definitions.CUSTOM_MODELS) this.pictureBoxModelDB.Image = Properties.Resources.custom;
        }

        /// <summary>
        /// Opens the page for the selected model set, while the custom set has no page. Failures to
        /// start the handler are ignored.
        /// </summary>
        private void pictureBoxModelDB_Click(object sender, EventArgs e)
        {
            try
            {
                if (profile.AiModelsType == Definitions.MT6_MODELS)
                {
                    System.Diagnostics.Process.Start("http://secure.simmarket.com/mytraffic-6-fsxfsxsep3d.phtml");
                }
                if (profile.AiModelsType == Definitions.UT2_MODELS)
                {
                    System.Diagnostics.Process.Start("http://www.flight1.com/products.asp?product=ut2");
                }
                if (profile.AiModelsType == Definitions.UTLIVE_MODELS)
                {
                    System.Diagnostics.Process.Start("http://www.flight1.com/products.asp?product=utlive");
                }
                if (profile.AiModelsType == Definitions.WOAI_MODELS)
                {
                    System.Diagnostics.Process.Start("http://www.world-of-ai.com/");
                }
                if (profile.AiModelsType == Definitions.BVAI_MODELS)
                {
                    System.Diagnostics.Process.Start("http://bvai.bvartcc.com/");
                }
                if (profile.AiModelsType == Definitions.FLAI_MODELS)
                {
                    System.Diagnostics.Process.Start("http://flai.bvartcc.com/");
                }
                if (profile.AiModelsType == Definitions.AIGAIM_MODELS)
                {
                    System.Diagnostics.Process.Start("https://www.alpha-india.net/");
                }
            }
            catch
            { }
        }


        #endregion
    }
}
