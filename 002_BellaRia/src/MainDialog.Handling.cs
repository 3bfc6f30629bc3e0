/*
 * SimConnect callbacks for the main form that keep the form's shared state in step with the
 * simulator. On open, the handlers pick the simulator type and documents folder, start
 * dsConnectionTimer and ask for the loaded aircraft. The first aircraft-file answer, from either
 * the system-state or the filename handler, stops that timer, stores airFile and requests the user
 * aircraft data once. Other handlers keep the ICAO recency cache and the lists of AI object IDs
 * current, react to AI creation errors through aiHandler and createAiBuffer, remove AI aircraft,
 * and track pause through SimPaused, which the by-type data handler checks first.
 */
using LockheedMartin.Prepar3D.SimConnect;

namespace BellaRia
{
    using BellaRia.ConfigFiles;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Timers;
    using System.Windows.Forms;

    public partial class MainDialog : Form
    {
        /// <summary>
        /// Stamps every ICAO in this batch with the current time, then evicts entries not seen for
        /// more than 30 seconds. For example, an entry last stamped 31 s ago and absent from this
        /// batch is removed, while one stamped 29 s ago stays.
        /// </summary>
        private void Simconnect_OnRecvAirportList(SimConnect sender, LockheedMartin.Prepar3D.SimConnect.SIMCONNECT_RECV_AIRPORT_LIST data)
        {
            var facilitiesCount = data.dwArraySize;
            for (int i = 0; i < facilitiesCount; i++)
            {
                var airport = (SIMCONNECT_DATA_FACILITY_AIRPORT)data.rgData[i];
                string icao = airport.Icao;

                // An ICAO repeated within one batch only overwrites its own timestamp, so the
                // dictionary never holds duplicates.
                if (cachedIcaos.ContainsKey(icao))
                    cachedIcaos[icao] = DateTime.Now;
                else
                    cachedIcaos.Add(icao, DateTime.Now);
            }

            // Keys are collected first and removed in a second loop because removing from a
            // Dictionary while enumerating its Keys throws InvalidOperationException.
            var icaosToRemove = new List<string>();
            foreach (string icao in cachedIcaos.Keys)
            {
                TimeSpan span = new TimeSpan(DateTime.Now.Ticks - cachedIcaos[icao].Ticks);
                if (span.TotalSeconds > 30.0)
                    icaosToRemove.Add(icao);
            }

            foreach (string icao in icaosToRemove)
                cachedIcaos.Remove(icao);

        }


        /// <summary>
        /// Handles only REQUEST_ALL_AI_DATA responses and ignores the others; nothing is processed
        /// while the simulator is paused.
        /// </summary>
        private void simconnect_OnRecvSimobjectDataBytype(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE data)
        {
            if (SimPaused) return;

            try
            {
                DATA_REQUESTS req = (DATA_REQUESTS)data.dwRequestID;
                if (req == DATA_REQUESTS.REQUEST_ALL_AI_DATA)
                {
                    aiDataStruct ai = (aiDataStruct)data.dwData[0];
                    // The user's own aircraft is excluded twice, by the user object ID and by the
                    // isUserSim flag.
                    if (data.dwObjectID != SimConnect.SIMCONNECT_OBJECT_ID_USER && ai.isUserSim != 1)
                    { //adding to the list of "viewableAIObjectIds"
                        if (!viewableAIObjectIds.Contains(data.dwObjectID))
                        { //update viewable list
                            viewableAIObjectIds.Add(data.dwObjectID);
                        }
                        // The Contains check keeps IDs unique, and sorting after each arrival
                        // keeps the list ascending.
                        viewableAIObjectIds.Sort();

                    }
                }

            }
            catch (Exception e)
            {
                // Exceptions are logged by stack trace and swallowed, so one bad record does not
                // escape the callback.
                profile.logIt("Ex: " + e.StackTrace);
            }
        }


        /// <summary>
        /// szApplicationName is lowered and compared with lowered literals, so the checks ignore
        /// case.
        /// </summary>
        private void simconnect_OnRecvOpen(SimConnect sender, SIMCONNECT_RECV_OPEN data)
        {
            profile.simDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            if (data.szApplicationName.ToLower().Contains("Lockheed".ToLower()))
            {
                // Versions are tested from V4 down to V2, and any other matching name falls
                // through to P3D_V1. A name containing "v3" gives P3D_V3 and "Prepar3D V3 Files"
                // under the Personal folder.
                if (data.szApplicationName.ToLower().Contains("V4".ToLower()))
                {
                    actualSim = SIMULATOR.P3D_V4;
                    profile.simDocumentsPath = Path.Combine(profile.simDocumentsPath, "Prepar3D V4 Files");
                }
                else if (data.szApplicationName.ToLower().Contains("V3".ToLower()))
                {
                    actualSim = SIMULATOR.P3D_V3;
                    profile.simDocumentsPath = Path.Combine(profile.simDocumentsPath, "Prepar3D V3 Files");
                }
                else if (data.szApplicationName.ToLower().Contains("V2".ToLower()))
                {
                    actualSim = SIMULATOR.P3D_V2;
                    profile.simDocumentsPath = Path.Combine(profile.simDocumentsPath, "Prepar3D V2 Files");
                }
                else
                {
                    actualSim = SIMULATOR.P3D_V1;
                    profile.simDocumentsPath = Path.Combine(profile.simDocumentsPath, "Prepar3D Files");
                }
            }
            else if (data.dwApplicationBuildMajor > 61637u)
            {
                actualSim = SIMULATOR.FSX_SE;
                profile.simDocumentsPath = Path.Combine(profile.simDocumentsPath, "Flight Simulator X Files");
            }
            else
            {
                actualSim = SIMULATOR.FSX;
                profile.simDocumentsPath = Path.Combine(profile.simDocumentsPath, "Flight Simulator X Files");
            }
            // Runs on every branch, after actualSim and simDocumentsPath have both been assigned.
            AdjustCamerasCfg();
            // The timer stays running until the first aircraft-file answer arrives in
            // simconnect_OnRecvSystemState or simconnect_OnRecvEventFilename.
            dsConnectionTimer.Enabled = true;
            dsConnectionTimer.Start();
            simconnect.RequestSystemState(DATA_REQUESTS.SYSTEM_STATE, "AircraftLoaded");

        }

        /// <summary>
        /// With Autostart, the quit closes the whole form with autoShutDown set. Otherwise the
        /// connection state is torn down and the buttons are reset so the user can connect again.
        /// </summary>
        private void simconnect_OnRecvQuit(SimConnect sender, SIMCONNECT_RECV data)
        {
            if (profile.Autostart)
            {
                autoShutDown = true;
                Close();
            }
            else
            {
                // The pause window is closed first because no unpause event can arrive after the
                // simulator quits.
                myPauseWindow?.Close(); myPauseWindow = null;
                simconnect = null;
                createdAi.Clear();
                buttonDisconnect_Click(sender, new EventArgs());
                setButtons(true, false, false, false, false, false);
            }
        }

        /// <summary>
        /// Binds T as the layout of client data received under dwID. It needs a live connection,
        /// because simconnect is null after a quit.
        /// </summary>
        public void RegisterClientDataDefineStruct<T>(Enum dwID)
        {
            simconnect.RegisterStruct<SIMCONNECT_RECV_CLIENT_DATA, T>(dwID);
        }

        /// <summary>
        /// Creation errors are handled only while createAiFIFO holds pending creates.
        /// HandleCreateError returns the failed aircraft, or null if it is no longer queued.
        /// </summary>
        private void simconnect_OnRecvException(SimConnect sender, SIMCONNECT_RECV_EXCEPTION data)
        {
            switch (data.dwException)
            {
                case 22:
                case 31:
                case 32:
                case 33:
                case 34:
                case 35:
                case 36:
                case 37:
                    if (createAiFIFO.Count > 0)
                    {
                        AiAircraft ai = aiHandler.HandleCreateError(true, data.dwException);
                        if (ai != null) //e.g. if not in fifo (any more)
                        {
                            if (Definitions.logCreates)
                            {
                                profile.logIt(ai.callsign + " cannot be created as AI (wrong model?): <" + ai.title + ">");
                            }
                            // Aircraft with the LLTX_STATIC callsign never have their model marked
                            // broken.
                            if (!ai.callsign.Equals("LLTX_STATIC"))
                            {
                                if (data.dwException == 22 || data.dwException > 30)
                                { //31-37 exceptions in FSX telling that the model is not capable of being used as an AI object + 22 wrong modelID
                                    if (profile.mode == SENDING_MODE.SHARED_CKPT_AIRCRAFT)
                                        profile.SetModelAsBroken(ai.title);
                                }
                            }

                            // In SHARED_CKPT_AIRCRAFT mode the buffered entry is kept but reset,
                            // so its livery and title are chosen again and its create counter
                            // restarts. In other modes the entry is dropped.
                            if (createAiBuffer.TryGetValue(ai.icao24, out AiAircraft a))
                            {
                                if (profile.mode == SENDING_MODE.SHARED_CKPT_AIRCRAFT)
                                {
                                    a.liveryRequested = false;
                                    a.title = null;
                                    a.createCounter = 0;
                                }
                                else
                                {
                                    createAiBuffer.Remove(ai.icao24);
                                }
                            }
                        }
                    }
                    break;
                // Code 23 is only logged, and only when create logging is on.
                case 23:
                    if (Definitions.logCreates)
                        profile.logIt("Invalid Flightplan");
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// A null airFile means this is the first answer, so the startup timer is stopped. A later,
        /// different name clears selectedAircraftCfg before the data is requested again, and an
        /// unchanged name does nothing.
        /// </summary>
        private void simconnect_OnRecvSystemState(SimConnect sender, SIMCONNECT_RECV_SYSTEM_STATE recEvent)
        {
            if (airFile == null)
            {
                dsConnectionTimer.Stop();
                dsConnectionTimer.Enabled = false;
                airFile = recEvent.szString;
                simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, DEFINITIONS.AC_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, (SIMCONNECT_DATA_REQUEST_FLAG)0, 0, 0, 0);
            }
            else if (!airFile.Equals(recEvent.szString))
            {
                selectedAircraftCfg = null;
                airFile = recEvent.szString;
                simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, DEFINITIONS.AC_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, (SIMCONNECT_DATA_REQUEST_FLAG)0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Event ID 6 follows the same first-answer and changed-file logic as the system-state
        /// handler. All other IDs are ignored.
        /// </summary>
        private void simconnect_OnRecvEventFilename(SimConnect sender, SIMCONNECT_RECV_EVENT_FILENAME recEvent)
        {
            uint uEventID = recEvent.uEventID;

            switch (uEventID)
            {
                case 6:
                    if (airFile == null)
                    {
                        dsConnectionTimer.Stop();
                        dsConnectionTimer.Enabled = false;
                        airFile = recEvent.szFileName;
                        simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, DEFINITIONS.AC_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, (SIMCONNECT_DATA_REQUEST_FLAG)0, 0, 0, 0);
                    }
                    else if (!airFile.Equals(recEvent.szFileName))
                    {
                        selectedAircraftCfg = null;
                        airFile = recEvent.szFileName;
                        simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, DEFINITIONS.AC_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, (SIMCONNECT_DATA_REQUEST_FLAG)0, 0, 0, 0);
                    }
                    break;
            }
        }

        private void simconnect_OnRecvEventObjectAddremove(SimConnect sender, SIMCONNECT_RECV_EVENT_OBJECT_ADDREMOVE recEvent)
        {
            // Holds the name of the branch that was running so the exception log can show where it
            // failed.
            string method = "";
            try
            {
                uint uEventID = recEvent.uEventID;

                switch (uEventID)
                {
                    case 1:
                        {
                            method = "ADDED_OBJECT";
                            // A new object is not tracked yet; it is checked through a one-time
                            // CHECK_OBJECT data request on that object.
                            simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_OBJECT_CHECK, DEFINITIONS.CHECK_OBJECT, recEvent.dwData, SIMCONNECT_PERIOD.ONCE, (SIMCONNECT_DATA_REQUEST_FLAG)0, 0, 0, 0);

                        }
                        break;

                    case 2:
                        {
                            method = "REMOVED_OBJECT";
                            uint objectID = recEvent.dwData;

                            if (Definitions.logCreates)
                                profile.logIt(DateTime.Now.ToString("HH:mm:ss") + ";RM;" + objectID + ";");

                            // suppress is false here, so a removal by the simulator does not put
                            // the aircraft into removedAi.
                            RemoveAiAircraft(objectID, false);

                            if (viewableAIObjectIds.Contains(objectID))
                            {
                                viewableAIObjectIds.Remove(objectID);
                            }

                            if (staticAIObjectIds.Contains(objectID))
                            {
                                staticAIObjectIds.Remove(objectID);
                            }
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                profile.logIt("Exception in simconnect_OnRecvEventObjectAddremove" + e.Message);
                profile.logIt("method: " + method);
                profile.logIt(e.StackTrace);
            }
        }

        /// <summary>
        /// Does nothing for an object ID that aiHandler does not know. Otherwise it unregisters the
        /// aircraft, deletes its flight plan file, removes it from dataGridView1, frees its gates
        /// and drops it from createAiBuffer.
        /// </summary>
        public void RemoveAiAircraft(uint objectId, bool suppress)
        {
            AiAircraft ai = aiHandler.getAiAircraft(objectId);

            if (ai != null)
            {
                if (Definitions.logCreates)
                    profile.logIt("RemoveAiAircraft " + ai.icao24 + " " + ai.callsign);

                aiHandler.removeAI(objectId);

                if (ai.aifp != null)
                    ai.aifp.DeleteFile();

                ai.removeFromView(dataGridView1);

                // Only a suppressed removal records icao24 in removedAi; ReviveAiAircraft undoes
                // that.
                if (suppress)
                    removedAi.Add(ai.icao24);

                if (ai.arrivalGate != null)
                    ai.arrivalGate.Occupied = false;
                if (ai.departureGate != null)
                    ai.departureGate.Occupied = false;
                if (createAiBuffer.ContainsKey(ai.icao24))
                    createAiBuffer.Remove(ai.icao24);
            }
        }

        /// <summary>
        /// Drops nameId from removedAi and does nothing if it is absent.
        /// </summary>
        public void ReviveAiAircraft(string nameId)
        {
            if (removedAi.Contains(nameId))
                removedAi.Remove(nameId);
        }

        private void simconnect_OnRecvEvent(SimConnect sender, SIMCONNECT_RECV_EVENT recEvent)
        {
            uint uEventID = recEvent.uEventID;

            switch (uEventID)
            {
                // A dwData of 1 marks the pause and any other value marks the unpause.
                case 0:
                    {
                        if (recEvent.dwData == 1)
                        { //just paused
                            SimPaused = true;
                            myPauseWindow = new PauseWindow();
                            myPauseWindow.StartPosition = FormStartPosition.CenterParent;
                            // ShowDialog is modal and returns only after the window is closed, for
                            // example by the unpause branch or by the quit handler.
                            myPauseWindow.ShowDialog(this);
                        }
                        else
                        { //set back to unpaused
                            SimPaused = false;
                            if (myPauseWindow != null)
                            {
                                myPauseWindow.Close();
                                myPauseWindow = null;
                            }
                        }
                        break;
                    }

                // When AutoRefreshWeather is on, lastMetar is moved one minute into the past.
                case 11:
                    {
                        if (profile.AutoRefreshWeather)
                        {
                            lastMetar = DateTime.Now.AddMinutes(-1.0);
                        }

                        break;
                    }
            }
        }

    }
}
