/*
 * Handles SimConnect callbacks for the main dialog, and all of them read or update state held on
 * the form. Airport lists keep a cache of ICAO codes stamped with the time each was last seen. The
 * open message identifies the simulator, sets its documents folder and asks for the loaded
 * aircraft state, and the system-state and flight-saved replies then record the flight file and
 * request the user aircraft data. Other handlers track AI object ids, react to failed AI creation
 * and removed objects, and drive the pause window, weather refresh and shutdown.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;

using Microsoft.FlightSimulator.SimConnect;

using BellaRia.ConfigFiles;

namespace BellaRia
{
    public partial class MainDialog : Form
    {
        #region handlers for simconnect

        /// <summary>
        /// Each ICAO in this batch gets a fresh timestamp, then any entry not refreshed for more
        /// than 30 seconds is dropped. For example, an airport last seen 31 seconds ago and absent
        /// from this batch is purged, while one seen 29 seconds ago stays.
        /// </summary>
        void Simconnect_OnRecvAirportList(SimConnect sender, SIMCONNECT_RECV_AIRPORT_LIST data)
        {
            for (int i = 0; i < data.dwArraySize; i++)
            {
                string tempIcao = ((SIMCONNECT_DATA_FACILITY_AIRPORT)data.rgData[i]).Icao;
                if (cachedIcaos.ContainsKey(tempIcao))
                {
                    cachedIcaos[tempIcao] = DateTime.Now;
                }
                else
                {
                    cachedIcaos.Add(tempIcao, DateTime.Now);
                }
            }

            // Keys to remove are gathered in a first pass and removed in a second, so the key
            // collection is not changed while it is being enumerated.
            List<String> purgeThem = new List<string>();
            foreach (String icao in cachedIcaos.Keys)
            {
                // Both times come from the local DateTime.Now, so the age is the tick difference
                // turned into a TimeSpan.
                TimeSpan tempTs = new TimeSpan(DateTime.Now.Ticks - cachedIcaos[icao].Ticks);
                if (tempTs.TotalSeconds > 30)
                {
                    //remove it
                    purgeThem.Add(icao);
                }
            }
            foreach (String icao in purgeThem)
            {
                cachedIcaos.Remove(icao);
            }

        }

        private void simconnect_OnRecvSimobjectDataBytype(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE data)
        {
            // While the sim is paused, incoming object data is ignored rather than queued.
            if (SimPaused) { return; }
            try
            {
                DATA_REQUESTS rid = (DATA_REQUESTS)data.dwRequestID;
                switch (rid)
                {
                    case DATA_REQUESTS.REQUEST_ALL_AI_DATA:
                        aiDataStruct result = (aiDataStruct)data.dwData[0];
                        // Object id 0 and the user's own aircraft are skipped. The list holds each
                        // id at most once and is re-sorted ascending after every accepted reply.
                        if ((data.dwObjectID != 0) && (result.isUserSim != 1))
                        {
                            if (!viewableAIObjectIds.Contains(data.dwObjectID))
                            {
                                viewableAIObjectIds.Add(data.dwObjectID);
                            }
                            viewableAIObjectIds.Sort();
                        }
                        break;
                }
            }
            catch (System.Exception e)
            {
                // Only the stack trace is logged, not the exception message.
                profile.logIt("Ex: " + e.StackTrace);
            }
        }

        void simconnect_OnRecvOpen(SimConnect sender, SIMCONNECT_RECV_OPEN data)
        {
            //FSX-SE is 10.1.61637
            profile.simDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            // Matching is a case-insensitive substring test on the application name. Names
            // containing "Lockheed" are checked for V4, then V3, then V2, and fall back to V1.
            // Other names are split only by build major: above 61637 is FSX_SE, otherwise FSX, and
            // both use the same documents folder.
            if (data.szApplicationName.ToLower().Contains(("Lockheed".ToLower())))
            {
                if (data.szApplicationName.ToLower().Contains(("V4".ToLower())))
                {
                    actualSim = SIMULATOR.P3D_V4;
                    profile.simDocumentsPath = Path.Combine(profile.simDocumentsPath, "Prepar3D V4 Files");
                } 
                else if (data.szApplicationName.ToLower().Contains(("V3".ToLower())))
                {
                    actualSim = SIMULATOR.P3D_V3;
                    profile.simDocumentsPath = Path.Combine(profile.simDocumentsPath, "Prepar3D V3 Files");
                } 
                else if (data.szApplicationName.ToLower().Contains(("V2".ToLower())))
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
            else if (data.dwApplicationBuildMajor > 61637)
			{
				actualSim = SIMULATOR.FSX_SE;
                profile.simDocumentsPath = Path.Combine(profile.simDocumentsPath, "Flight Simulator X Files");
            }
            else
            {
                actualSim = SIMULATOR.FSX;
                profile.simDocumentsPath = Path.Combine(profile.simDocumentsPath, "Flight Simulator X Files"); 
            }

            // Runs only after actualSim and simDocumentsPath have been set above.
            AdjustCamerasCfg();

            // The timer runs from here until the first flight file name arrives, through either
            // the system-state reply or a flight-saved event. Both of those stop it.
            dsConnectionTimer.Enabled = true;
            dsConnectionTimer.Start();

            // The reply to this request arrives in simconnect_OnRecvSystemState.
            simconnect.RequestSystemState(DATA_REQUESTS.SYSTEM_STATE, "AircraftLoaded");

        }

        void simconnect_OnRecvQuit(SimConnect sender, SIMCONNECT_RECV data)
        {
            // With Autostart on, the whole dialog closes. Otherwise the connection-bound state is
            // reset and the buttons return to their disconnected layout.
            if (profile.Autostart)
            {
                autoShutDown = true;
                Close();
            }
            else
            {
                if (myPauseWindow != null)
                {
                    myPauseWindow.Close();
                    myPauseWindow = null;
                }

                // The connection reference is cleared before buttonDisconnect_Click runs.
                simconnect = null;
                createdAi.Clear();
                buttonDisconnect_Click(sender, new EventArgs());
                setButtons(true, false, false, false, false, false);
            }
        }

        /// <summary>
        /// Registers T as the structure used to unpack client-data replies tagged with dwID.
        /// </summary>
        public void RegisterClientDataDefineStruct<T>(Enum dwID)
        {
            simconnect.RegisterStruct<SIMCONNECT_RECV_CLIENT_DATA, T>(dwID);
        }

        void simconnect_OnRecvException(SimConnect sender, SIMCONNECT_RECV_EXCEPTION data)
        {
            // Codes 22 and 31 to 37 are treated as a failed AI creation. The handler pulls the
            // failed aircraft from the creation FIFO, assuming the oldest pending create caused
            // the error.
            if ((data.dwException == 22) || (data.dwException >= 31 && data.dwException <= 37))
            {
                //this might just be a bogus error response from the sim...
                if (createAiFIFO.Count > 0)
                {
                    //lets assume that the item retrieved here was the one that had thrown the exception...
                    AiAircraft tempErrorAi = aiHandler.HandleCreateError(true, data.dwException);
                    if (tempErrorAi != null)
                    {
                        if (Definitions.logCreates)
                            profile.logIt(tempErrorAi.callsign + " cannot be created as AI (wrong model?): <" + tempErrorAi.title + ">");

                        // The LLTX_STATIC callsign is never marked as a broken model, and models
                        // are only marked broken in synthetic mode.
                        if (!tempErrorAi.callsign.Equals("LLTX_STATIC"))
                        {
                            if (data.dwException != 23)
                            {
                                //Not reporting flight plan errors. these are common and not the model's fault (used to be reported)...
                                if (profile.mode == Mode.synthetic)
                                {
                                    profile.SetModelAsBroken(tempErrorAi.title);
                                }
                            }
                        }

                        AiAircraft tempCurrent;
                        // In synthetic mode the buffered entry stays but has its livery, title and
                        // counter cleared, so a later pass can pick a model again. In any other
                        // mode it is removed from the buffer.
                        if (createAiBuffer.TryGetValue(tempErrorAi.icao24, out tempCurrent))
                        {
                            if (profile.mode == Mode.synthetic)
                            {
                                //reset for future loading for synthetic traffic, approximated fall-back didn't work
                                tempCurrent.liveryRequested = false;
                                tempCurrent.title = null;
                                tempCurrent.createCounter = 0;
                            }
                            else
                            {
                                createAiBuffer.Remove(tempErrorAi.icao24);
                            }
                        }

                    }
                }
            }
            else if (data.dwException == 23)
            {
                // Code 23 only produces a log line when create logging is on.
                if (Definitions.logCreates)
                    profile.logIt("Invalid Flightplan");
            }
        }
        void simconnect_OnRecvSystemState(SimConnect sender, SIMCONNECT_RECV_SYSTEM_STATE recEvent)
        {
            //SIMCONNECT_STATE_FLIGHT, SIMCONNECT_STATE_ON, AircraftLoaded, Flight - szString = FullFlightFilePath
            if (airFile == null)
            {
                // The first reply stores the flight file path and asks once for the user aircraft
                // data. Later replies repeat the request only when the path changes, and they
                // clear selectedAircraftCfg so the configuration is looked up again.
                dsConnectionTimer.Stop();
                dsConnectionTimer.Enabled = false;
                airFile = recEvent.szString;
                simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, DEFINITIONS.AC_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
            }
            else
            {
                if (!airFile.Equals(recEvent.szString))
                {
                    selectedAircraftCfg = null;
                    airFile = recEvent.szString;
                    simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, DEFINITIONS.AC_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                }
            }
        }
        void simconnect_OnRecvEventFilename(SimConnect sender, SIMCONNECT_RECV_EVENT_FILENAME recEvent)
        {
            // Applies the same first-time and changed-file logic as the system-state handler,
            // using the saved flight file name.
            SIMCONNECT_EVENT eventID = (SIMCONNECT_EVENT)recEvent.uEventID;
            switch (eventID)
            {
                case SIMCONNECT_EVENT.FLIGHT_SAVED:
                    if (airFile == null)
                    {
                        dsConnectionTimer.Stop();
                        dsConnectionTimer.Enabled = false;
                        airFile = recEvent.szFileName;
                        simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, DEFINITIONS.AC_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                    }
                    else
                    {
                        if (!airFile.Equals(recEvent.szFileName))
                        {
                            selectedAircraftCfg = null;
                            airFile = recEvent.szFileName;
                            simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, DEFINITIONS.AC_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                        }
                    }
                    break;
            }
        }

        void simconnect_OnRecvEventObjectAddremove(SimConnect sender, SIMCONNECT_RECV_EVENT_OBJECT_ADDREMOVE recEvent)
        {
            // Records which branch was running so the catch block can log it.
            String currentString = "";
            try
            {
                // The event id is compared with the numeric values of these enum members. The ALL
                // case is handled as an added object and the AIRCRAFT case as a removed one.
                uint eventID = recEvent.uEventID;
                switch (eventID)
                {
                    case (uint)SIMCONNECT_SIMOBJECT_TYPE.ALL:
                        currentString = "ADDED_OBJECT";
                        // Each added object gets a one-shot CHECK_OBJECT data request on its own
                        // id.
                        simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_OBJECT_CHECK, DEFINITIONS.CHECK_OBJECT, recEvent.dwData, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                        break;
                    case (uint)SIMCONNECT_SIMOBJECT_TYPE.AIRCRAFT:
                        currentString = "REMOVED_OBJECT";
                        uint objectId1 = recEvent.dwData;
                        if (Definitions.logCreates)
                            profile.logIt(System.DateTime.Now.ToString("HH:mm:ss") + ";RM;" + objectId1 + ";");
                        // suppress is false, so an object removed by the sim is not added to
                        // removedAi. Its id is then dropped from both the viewable and static id
                        // lists.
                        RemoveAiAircraft(objectId1, false);
                        if (viewableAIObjectIds.Contains(objectId1))
                        {
                            viewableAIObjectIds.Remove(objectId1);
                        }
                        if (staticAIObjectIds.Contains(objectId1))
                        {
                            staticAIObjectIds.Remove(objectId1);
                        }
                        break;
                }
            }
            catch (System.Exception ex)
            {
                profile.logIt("Exception in simconnect_OnRecvEventObjectAddremove" + ex.Message);
                profile.logIt("method: " + currentString);
                profile.logIt(ex.StackTrace);
            }
        }

        /// <summary>
        /// Does nothing when aiHandler has no aircraft for the id. Otherwise it unregisters the
        /// aircraft, deletes its flight-plan file, removes it from the grid, frees both gates and
        /// drops its icao24 from the creation buffer. With suppress set, the icao24 is also
        /// recorded in removedAi.
        /// </summary>
        public void RemoveAiAircraft(uint objectId, bool suppress)
        {
            AiAircraft aiAircraft = aiHandler.getAiAircraft(objectId);
            if (aiAircraft != null)
            {
                if (Definitions.logCreates)
                    profile.logIt("RemoveAiAircraft " + aiAircraft.icao24 + " " + aiAircraft.callsign);
                aiHandler.removeAI(objectId);

                if (aiAircraft.aifp != null)
                {
                    aiAircraft.aifp.DeleteFile();
                }
                aiAircraft.removeFromView(dataGridView1);
                if (suppress)
                    removedAi.Add(aiAircraft.icao24);
                if (aiAircraft.arrivalGate != null)
                    aiAircraft.arrivalGate.Occupied = false;
                if (aiAircraft.departureGate != null)
                    aiAircraft.departureGate.Occupied = false;
                if (createAiBuffer.ContainsKey(aiAircraft.icao24))
                {
                    createAiBuffer.Remove(aiAircraft.icao24);
                }
            }
        }

        /// <summary>
        /// Undoes a suppressed removal by taking the name out of removedAi. Names not in the set
        /// are ignored.
        /// </summary>
        public void ReviveAiAircraft(string nameId)
        {
            if (removedAi.Contains(nameId))
            {
                removedAi.Remove(nameId);
            }
        }

        void simconnect_OnRecvEvent(SimConnect sender, SIMCONNECT_RECV_EVENT recEvent)
        {
            SIMCONNECT_EVENT eventID = (SIMCONNECT_EVENT)recEvent.uEventID;
            switch (eventID)
            {
                // System events
                case SIMCONNECT_EVENT.PAUSED:
                    // dwData of 1 means paused. ShowDialog is modal and returns only when the
                    // window is closed, either by the unpause branch below or by the quit handler.
                    if (recEvent.dwData == 1)
                    {
                        SimPaused = true;
                        myPauseWindow = new PauseWindow();
                        myPauseWindow.StartPosition = FormStartPosition.CenterParent;
                        myPauseWindow.ShowDialog(this);
                    }
                    else
                    {
                        SimPaused = false;
                        if (myPauseWindow != null)
                        {
                            myPauseWindow.Close();
                            myPauseWindow = null;
                        }
                    }
                    break;
                case SIMCONNECT_EVENT.SIMSTART:
                    if (profile.AutoRefreshWeather)
                    {
                        // Sets lastMetar to one minute in the past, so any elapsed-time check
                        // against it already sees a full minute gone by.
                        lastMetar = System.DateTime.Now.AddMinutes(-1);
                    }
                    break;
                default:
                    break;
            }
        }

        #endregion
    }

}
