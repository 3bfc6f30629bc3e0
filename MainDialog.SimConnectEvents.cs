/*
 * SimConnect callbacks for the main dialog, all working on the dialog's shared state. When the
 * connection opens, the simulator type and its documents folder are detected, the connection timer
 * starts, and the "AircraftLoaded" state is requested. System-state replies and aircraft-loaded
 * events then store the aircraft file and request the user aircraft's data once for each new file.
 * Object add and remove events check new objects and clear AI bookkeeping for removed ones, and
 * create exceptions reset or drop entries in the create buffer. Pause events set SimPaused, which
 * makes the by-type data handler ignore replies.
 */
namespace BellaRia {
	using ConfigFiles;
	using LockheedMartin.Prepar3D.SimConnect;
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Windows.Forms;

	public partial class MainDialog : Form {

		/// <summary>
		/// Gives every ICAO in the list a fresh timestamp, then evicts any ICAO not reported for
		/// more than 30 seconds. For example, an airport last listed 31 seconds ago is removed in
		/// this call.
		/// </summary>
		private void Simconnect_OnRecvAirportList(SimConnect sender, SIMCONNECT_RECV_AIRPORT_LIST data) {
			for (int i = 0; i < data.dwArraySize; i++) {
				string icao = ((SIMCONNECT_DATA_FACILITY_AIRPORT)data.rgData[i]).Icao;
				if (cachedIcaos.ContainsKey(icao))
					cachedIcaos[icao] = DateTime.Now;
				else {
					cachedIcaos.Add(icao, DateTime.Now);
				}
			}

			// Stale keys go into a separate list first, so the dictionary is not changed while its
			// keys are being enumerated.
			List<string> removeIcaos = new List<string>();
			foreach (string icao in cachedIcaos.Keys) {
				// The age is the tick difference (100 ns per tick) turned into seconds; exactly 30
				// seconds still counts as fresh because the test is strictly greater.
				TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - cachedIcaos[icao].Ticks);
				if (ts.TotalSeconds > 30)
					removeIcaos.Add(icao);
			}
			foreach (string icao in removeIcaos)
				cachedIcaos.Remove(icao);
		}

		/// <summary>
		/// Returns at once while the simulator is paused, so by-type replies received during a
		/// pause are dropped, not queued.
		/// </summary>
		private void simconnect_OnRecvSimobjectDataBytype(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE data) {
			if (SimPaused) return;

			try {
				DATA_REQUESTS reqId = (DATA_REQUESTS)data.dwRequestID;

				switch (reqId) {
					// received at creation attempt
					case DATA_REQUESTS.REQUEST_ALL_AI_DATA:
						// Only the first data element is read, as an aiDataStruct.
						aiDataStruct res = (aiDataStruct)data.dwData[0];

						// Object ID 0 and the user's own aircraft are skipped; the list stays
						// sorted and holds no duplicates, since it is sorted again after each
						// check.
						if (data.dwObjectID != 0 && res.isUserSim != 1) {
							// collect for first task TimerTick: to refresh setTrafficDensity
							if (!viewableAIObjectIds.Contains(data.dwObjectID))
								viewableAIObjectIds.Add(data.dwObjectID);
							viewableAIObjectIds.Sort();
						}
						break;
				}
			}
			catch (Exception e) {
				profile.logIt("Ex: " + e.StackTrace);
			}
		}

		// setTrafficDensity
		private void simconnect_OnRecvTrafficSettings(SimConnect sender, SIMCONNECT_RECV_TRAFFIC_SETTINGS data) {
			// Handles the answer to a traffic-settings request; every slider except airline
			// density is passed back unchanged.
			switch (data.dwRequestID) {
				// get old values
				case (uint)DATA_REQUESTS.SET_AI_SLIDERS:

					// Airline density is 0 unless belowAiThreshold is set, and then it is the
					// profile's ShowAiTrafficPercentage.
					uint airlineTraffic = 0;
					if (belowAiThreshold) {
						airlineTraffic = profile.ShowAiTrafficPercentage;
					}

					// Settings are sent only when the target differs from the current value. For
					// example, with the threshold not met and a current density of 40, it is set
					// to 0; the next reply shows 0 and no call is made.
					if (airlineTraffic != data.uAirlineDensity)
						simconnect.SetTrafficSettings(
							airlineTraffic, // Airline Airplanes 
							data.uGADensity,
							data.uRoadTrafficDensity,
							data.uShipsAndFerriesDensity,
							data.uLeisureBoatDensity,
							data.eAirportVehicleDensity,
							data.bIFROnly == 1 ? true : false);
					break;

				// This request always forces airline density to 0, whatever its current value.
				case (uint)DATA_REQUESTS.SET_AI_SLIDERS_ZERO:
					simconnect.SetTrafficSettings(
							0,        // Airline Airplanes 
							data.uGADensity,
							data.uRoadTrafficDensity,
							data.uShipsAndFerriesDensity,
							data.uLeisureBoatDensity,
							data.eAirportVehicleDensity,
							data.bIFROnly == 1 ? true : false);

					break;
			}
		}

		/// <summary>
		/// connection to the simulator opened: detect simulator and its documents folder
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="data"></param>
		private void simconnect_OnRecvOpen(SimConnect sender, SIMCONNECT_RECV_OPEN data) {
			// The base path is the user's Personal (Documents) folder; each branch below appends
			// the simulator-specific folder name.
			profile.simDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

			// The checks are case-insensitive substring matches, tested in the order V4, V3, V2;
			// any other Lockheed name falls back to P3D_V1.
			if (data.szApplicationName.ToLower().Contains("Lockheed".ToLower())) {
				if (data.szApplicationName.ToLower().Contains("V4".ToLower())) {
					actualSim = SIMULATOR.P3D_V4;
					profile.simDocumentsPath = Path.Combine(profile.simDocumentsPath, "Prepar3D V4 Files");
				}
				else if (data.szApplicationName.ToLower().Contains("V3".ToLower())) {
					actualSim = SIMULATOR.P3D_V3;
					profile.simDocumentsPath = Path.Combine(profile.simDocumentsPath, "Prepar3D V3 Files");
				}
				else if (data.szApplicationName.ToLower().Contains("V2".ToLower())) {
					actualSim = SIMULATOR.P3D_V2;
					profile.simDocumentsPath = Path.Combine(profile.simDocumentsPath, "Prepar3D V2 Files");
				}
				else {
					actualSim = SIMULATOR.P3D_V1;
					profile.simDocumentsPath = Path.Combine(profile.simDocumentsPath, "Prepar3D Files");
				}
			}
			else {
				// Any other application is told apart by build major: above 61637 it is FSX_SE,
				// otherwise FSX; both use the same documents folder.
				if (data.dwApplicationBuildMajor > 61637) {
					actualSim = SIMULATOR.FSX_SE;
					profile.simDocumentsPath = Path.Combine(profile.simDocumentsPath, "Flight Simulator X Files");
				}
				else {
					actualSim = SIMULATOR.FSX;
					profile.simDocumentsPath = Path.Combine(profile.simDocumentsPath, "Flight Simulator X Files");
				}
			}

			// Runs only after actualSim and simDocumentsPath are set above.
			AdjustCamerasCfg();

			// start timer until the aircraft file is known
			dsConnectionTimer.Enabled = true;
			dsConnectionTimer.Start();

			// The answer arrives in simconnect_OnRecvSystemState, which stops the timer started
			// just above.
			simconnect.RequestSystemState(DATA_REQUESTS.SYSTEM_STATE, "AircraftLoaded");
		}

		/// <summary>
		/// simulator quits
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="data"></param>
		private void simconnect_OnRecvQuit(SimConnect sender, SIMCONNECT_RECV data) {
			// With Autostart, the whole dialog closes when the simulator quits; otherwise the
			// connection state is reset and the dialog stays open.
			if (profile.Autostart) {
				autoShutDown = true;
				Close();
			}
			else {
				// close pause dialog
				if (myPauseWindow != null) {
					myPauseWindow.Close();
					myPauseWindow = null;
				}
				// The SimConnect reference is cleared before the disconnect handler runs, and the
				// created-AI list is emptied.
				simconnect = null;
				createdAi.Clear();
				buttonDisconnect_Click(sender, new EventArgs());
				setButtons(true, false, false, false, false, false);
			}
		}

		/// <summary>
		/// Registers T as the managed struct for client data received under dwID; the connection
		/// must already exist.
		/// </summary>
		public void RegisterClientDataDefineStruct<T>(Enum dwID) {
			simconnect.RegisterStruct<SIMCONNECT_RECV_CLIENT_DATA, T>(dwID);
		}

		/// <summary>
		/// handle certain expceptions issued by simconnect
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="data"></param>
		private void simconnect_OnRecvException(SimConnect sender, SIMCONNECT_RECV_EXCEPTION data) {
			// All creation-related exceptions share one handler; LOAD_FLIGHTPLAN_FAILED is only
			// logged.
			switch (data.dwException) {
				// 15.07: added various exception types (invalid simulated object for deletion)
				case (uint)SIMCONNECT_EXCEPTION.CREATE_OBJECT_FAILED:               // 22

				case (uint)SIMCONNECT_EXCEPTION.OUT_OF_BOUNDS:                      // 31
				case (uint)SIMCONNECT_EXCEPTION.ALREADY_CREATED:                    // 32
				case (uint)SIMCONNECT_EXCEPTION.OBJECT_OUTSIDE_REALITY_BUBBLE:      // 33
				case (uint)SIMCONNECT_EXCEPTION.OBJECT_CONTAINER:                   // 34
				case (uint)SIMCONNECT_EXCEPTION.OBJECT_AI:                          // 35
				case (uint)SIMCONNECT_EXCEPTION.OBJECT_ATC:                         // 36
				case (uint)SIMCONNECT_EXCEPTION.OBJECT_SCHEDULE:                    // 37
					// Acts only while creations are pending in createAiFIFO; HandleCreateError
					// returns the failed aircraft, or null.
					if (createAiFIFO.Count > 0) {
						AiAircraft faulty = aiHandler.HandleCreateError(true, data.dwException);
						if (faulty != null) {
							if (Definitions.logCreates) profile.logIt(faulty.callsign + " cannot be created as AI (wrong model?): <" + faulty.title + ">");

							// 13.08: store model as faulty
							if (!faulty.callsign.Equals("LLTX_STATIC") && data.dwException != (uint)SIMCONNECT_EXCEPTION.LOAD_FLIGHTPLAN_FAILED && profile.mode == OPERATION_MODE.LIVE)
								profile.SetModelAsBroken(faulty.title);

							// In LIVE mode the buffered entry is kept, with its livery request,
							// title and create counter cleared; in other modes it is removed, so
							// it is not created again.
							if (createAiBuffer.TryGetValue(faulty.icao24, out AiAircraft fromCreateBuffer)) {
								if (profile.mode == OPERATION_MODE.LIVE) {
									fromCreateBuffer.liveryRequested = false;
									fromCreateBuffer.title = null;
									fromCreateBuffer.createCounter = 0;
								}
								else createAiBuffer.Remove(faulty.icao24);      // do not retry for faulty replay aircraft
							}
						}
					}
					break;

				case (uint)SIMCONNECT_EXCEPTION.LOAD_FLIGHTPLAN_FAILED:             // 23 
					if (Definitions.logCreates) profile.logIt("Invalid Flightplan");
					break;
			}
		}

		/// <summary>
		/// The first reply (airFile still null) stops the connection timer, stores the file and
		/// requests the user aircraft data once. Later replies request data again only when the
		/// file name has changed, and then they also clear selectedAircraftCfg.
		/// </summary>
		private void simconnect_OnRecvSystemState(SimConnect sender, SIMCONNECT_RECV_SYSTEM_STATE recEvent) {
			if (airFile == null) {
				// stop this timer attempting to reconnect
				dsConnectionTimer.Stop();
				dsConnectionTimer.Enabled = false;

				// set file name
				airFile = recEvent.szString;

				// Get Aircraft Data
				simconnect.RequestDataOnSimObject(
							DATA_REQUESTS.REQUEST_AC_DATA,
							DEFINITIONS.AC_DATA,
							SimConnect.SIMCONNECT_OBJECT_ID_USER,
							SIMCONNECT_PERIOD.ONCE,
							0,
							0,
							0,
							0);
			}
			else {
				// file loaded after flight start
				if (!airFile.Equals(recEvent.szString)) {
					selectedAircraftCfg = null;
					airFile = recEvent.szString;

					// Get Aircraft Data
					simconnect.RequestDataOnSimObject(
								DATA_REQUESTS.REQUEST_AC_DATA,
								DEFINITIONS.AC_DATA,
								SimConnect.SIMCONNECT_OBJECT_ID_USER,
								SIMCONNECT_PERIOD.ONCE,
								0,
								0,
								0,
								0);
				}
			}
		}

		/// <summary>
		/// Same logic as simconnect_OnRecvSystemState, driven by the AIRCRAFT_LOADED event's file
		/// name. Whichever arrives first sets airFile, and the other then acts only if the name
		/// differs.
		/// </summary>
		private void simconnect_OnRecvEventFilename(SimConnect sender, SIMCONNECT_RECV_EVENT_FILENAME recEvent) {
			EVENTS id = (EVENTS)recEvent.uEventID;

			switch (id) {
				case EVENTS.AIRCRAFT_LOADED:
					if (airFile == null) {
						// stop this timer attempting to reconnect
						dsConnectionTimer.Stop();
						dsConnectionTimer.Enabled = false;

						// set file name
						airFile = recEvent.szFileName;

						// Get Aircraft Data
						simconnect.RequestDataOnSimObject(
									DATA_REQUESTS.REQUEST_AC_DATA,
									DEFINITIONS.AC_DATA,
									SimConnect.SIMCONNECT_OBJECT_ID_USER,
									SIMCONNECT_PERIOD.ONCE,
									0,
									0,
									0,
									0);
					}
					else {
						// file loaded after flight start
						if (!airFile.Equals(recEvent.szFileName)) {
							selectedAircraftCfg = null;
							airFile = recEvent.szFileName;

							// Get Aircraft Data
							simconnect.RequestDataOnSimObject(
										DATA_REQUESTS.REQUEST_AC_DATA,
										DEFINITIONS.AC_DATA,
										SimConnect.SIMCONNECT_OBJECT_ID_USER,
										SIMCONNECT_PERIOD.ONCE,
										0,
										0,
										0,
										0);
						}
					}
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// handle AIwas deleted
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="recEvent"></param>
		private void simconnect_OnRecvEventObjectAddremove(SimConnect sender, SIMCONNECT_RECV_EVENT_OBJECT_ADDREMOVE recEvent) {
			// Records which branch was running, so the exception log can name it.
			string method = "";
			try {
				switch (recEvent.uEventID) {
					// A new object only triggers a one-time CHECK_OBJECT data request for its ID;
					// the result is handled elsewhere.
					case (uint)EVENTS.ADDED_OBJECT:
						method = "ADDED_OBJECT";

						// get Data
						simconnect.RequestDataOnSimObject(
								DATA_REQUESTS.REQUEST_OBJECT_CHECK,
								DEFINITIONS.CHECK_OBJECT,
								recEvent.dwData,        // The simulation object ID
								SIMCONNECT_PERIOD.ONCE,
								0,
								0,
								0,
								0);
						break;

					case (uint)EVENTS.REMOVED_OBJECT:
						method = "REMOVED_OBJECT";

						uint objectId = recEvent.dwData;

						if (Definitions.logCreates)
							profile.logIt(DateTime.Now.ToString("HH:mm:ss") + ";RM;" + objectId + ";");

						// suppress is false here, so the removed aircraft is not added to
						// removedAi.
						RemoveAiAircraft(objectId, false);

						// The ID is also dropped from the viewable and static ID lists, whether or
						// not aiHandler knew the object.
						if (viewableAIObjectIds.Contains(objectId)) viewableAIObjectIds.Remove(objectId);
						if (staticAIObjectIds.Contains(objectId)) staticAIObjectIds.Remove(objectId);

						break;
				}
			}
			catch (Exception e) {
				profile.logIt("Exception in simconnect_OnRecvEventObjectAddremove" + e.Message);
				profile.logIt("method: " + method);
				profile.logIt(e.StackTrace);
			}
		}

		/// <summary>
		/// Does nothing if aiHandler has no aircraft for the ID. Otherwise it deletes its AIFP
		/// file, removes its grid row, frees its gates and drops it from the create buffer.
		/// </summary>
		public void RemoveAiAircraft(uint objectId, bool suppress) {
			AiAircraft aircraft = aiHandler.getAiAircraft(objectId);

			if (aircraft != null) {
				if (Definitions.logCreates)
					profile.logIt("RemoveAiAircraft " + aircraft.icao24 + " " + aircraft.callsign);

				aiHandler.removeAI(objectId);        // delete only from aiHandler list, cannot guarantee rendering after this call

				// 02.08.: delete AIFP
				if (aircraft.aifp != null)
					aircraft.aifp.DeleteFile();

				aircraft.removeFromView(dataGridView1);

				// With suppress, the aircraft's icao24 is remembered in removedAi until
				// ReviveAiAircraft takes it out again.
				if (suppress)
					removedAi.Add(aircraft.icao24);

				// 02.08.: clear gate of callsign, was removed, used for leaving this gate free
				if (aircraft.arrivalGate != null)
					aircraft.arrivalGate.Occupied = false;

				if (aircraft.departureGate != null)
					aircraft.departureGate.Occupied = false;

				// 02.08.: clear from create buffer
				if (createAiBuffer.ContainsKey(aircraft.icao24))
					createAiBuffer.Remove(aircraft.icao24);
			}
		}

		/// <summary>
		/// Removes nameId from removedAi; an ID that is not present is ignored.
		/// </summary>
		public void ReviveAiAircraft(string nameId) {
			if (removedAi.Contains(nameId)) removedAi.Remove(nameId);
		}

		private void simconnect_OnRecvEvent(SimConnect sender, SIMCONNECT_RECV_EVENT recEvent) {
			switch (recEvent.uEventID) {
				// PAUSE
				case (uint)EVENTS.PAUSE:
					// dwData is 1 when pausing; any other value counts as unpause.
					uint pauseBit = recEvent.dwData;
					if (pauseBit == 1) {
						// set global
						SimPaused = true;
						// display pause dialog
						myPauseWindow = new PauseWindow();
						myPauseWindow.StartPosition = FormStartPosition.CenterParent;
						// ShowDialog is modal, so this call returns only when the window is
						// closed, for example by the unpause branch or the quit handler.
						myPauseWindow.ShowDialog(this);
					}
					else {
						// set global
						SimPaused = false;
						// close pause dialog
						if (myPauseWindow != null) {
							myPauseWindow.Close();
							myPauseWindow = null;
						}
					}

					break;

				// With AutoRefreshWeather, a position change moves lastMetar back by one minute.
				case (uint)EVENTS.POS_CHANGE:
					if (profile.AutoRefreshWeather)
						lastMetar = DateTime.Now.AddMinutes(-1);
					break;
			}
		}
	}
}
