// Stand-in for the simulator's client library LockheedMartin.Prepar3D.SimConnect (the simulator is a
// host this machine lacks). It is a plain simulator: no physics, no rendering. It keeps the objects the
// program creates and the values the program sets, and answers every request from them. Replies are
// queued and delivered only through ReceiveMessage(), which raises the OnRecv* events; whenever the
// queue gets something, the user message given to the constructor is posted to the given window so the
// program's DefWndProc calls ReceiveMessage on the form's thread.
//
// Environment variables (read when a SimConnect is constructed; numbers use '.' as decimal point):
//   BELLARIA_SIM_STANDIN        "off" (or 0/false/no/absent): no simulator runs; the constructor throws
//                               COMException. Anything else or unset: the simulator runs.
//   BELLARIA_SIM_USER           "lat,lon,altFeet,headingDeg[,onGround]" of the user aircraft, heading true in
//                               degrees, onGround 1 (default) or 0. Default "47.4582,8.5556,1416,160,1".
//   BELLARIA_SIM_GROUND_FT      ground elevation in feet used for "PLANE ALT ABOVE GROUND" of objects that
//                               are not on the ground. Default: the user's altitude when the user is on
//                               the ground, else 0.
//   BELLARIA_SIM_USER_TITLE     title of the user aircraft ("TITLE"). Default "Stand-in User Aircraft".
//   BELLARIA_SIM_AIRCRAFT_FILE  loaded-aircraft file path, the answer to RequestSystemState("AircraftLoaded")
//                               and the szFileName of an "AircraftLoaded" event. Default
//                               <Personal folder>/StandInSim/SimObjects/Airplanes/StandIn/aircraft.cfg.
//   BELLARIA_SIM_APPNAME        szApplicationName of the open message. Default "StandInSim".
//   BELLARIA_SIM_BUILD          dwApplicationBuildMajor of the open message. Default 0.
//   BELLARIA_SIM_AIRPORTS       airports the simulator knows: "ICAO[=lat,lon[,altFeet]]" separated by ';'
//                               (or spaces). They answer RequestFacilitiesList(AIRPORT) and place aircraft
//                               made by AICreateParkedATCAircraft for that airport.
//   BELLARIA_SIM_FRAME_MS       interval of VISUAL_FRAME data in milliseconds. Default 100 (10 per second).
//   BELLARIA_SIM_POST           "invoke": under Mono post through Control.BeginInvoke instead of Mono's
//                               internal XplatUI.PostMessage (see MakePoster). Unset: XplatUI.PostMessage.
//   BELLARIA_SIM_LOG            a file to which each call log entry (see CallLog) is also appended, one a line,
//                               as it is logged. Unset: the call log stays in memory only.
//
// Test hooks (SimConnect.StandIn): Current (the open instance), CallLog / ClearCallLog (every library call
// with its arguments), RaiseSystemEvent(name, data), SetUserPosition(...), AddAirport(...).
//
// Plain rules (documented choices):
// * Object ids: the user is 0; created objects get 1000, 1001, ... (unique in the process, never reused).
// * Aircraft made by AICreateNonATCAircraft / AICreateSimulatedObject start at their INITPOSITION
//   (heading, pitch, bank in degrees; Airspeed gives "AIRSPEED INDICATED" and "GROUND VELOCITY").
//   AICreateParkedATCAircraft: at the airport's position if told (BELLARIA_SIM_AIRPORTS / AddAirport),
//   else at the user's latitude/longitude/heading; on the ground. AICreateEnrouteATCAircraft: at the flight plan
//   position along the <WorldPosition>s of the plan file (path or path + ".pln"; whole part the index of a
//   waypoint, fraction the part of the leg to the next one), airborne at the plan's altitude there (its
//   <CruisingAlt> where the waypoints give 0) heading along the leg; position 0 on the ground at the first
//   waypoint. "AI TRAFFIC FROMAIRPORT" /
//   "TOAIRPORT" from <DepartureID>/<DestinationID>; if the file cannot be read, like a parked aircraft.
// * CATEGORY is "Airplane" for the user and for AICreate*Aircraft objects, "StaticObject" for
//   AICreateSimulatedObject objects. By-type AIRCRAFT requests list the user and the AICreate*Aircraft ones.
// * Model constants the program cannot set: WING SPAN 100 ft, DESIGN SPEED VC 120 kt; ambience:
//   AMBIENT TEMPERATURE 15 C, AMBIENT VISIBILITY 10000 m; every other datum not set is 0 or "".
// * Computed datums: IS USER SIM, PLANE ALT ABOVE GROUND (0 on the ground, else altitude - ground
//   elevation; writing it sets the altitude), ZULU TIME / DAY OF YEAR / YEAR (machine UTC clock),
//   TIME ZONE OFFSET and LOCAL DAY OF WEEK (zone = longitude / 15 rounded, offset = UTC - local seconds,
//   day 1 = Sunday .. 7 = Saturday).
// * Units: degrees/radians, feet/meters/nautical miles, knots/feet per second/meters per second/feet per
//   minute are converted between what was written and what is asked; other units are taken as they are.
// * Periods: ONCE answers once; SECOND answers at once and then every second; VISUAL_FRAME at once and
//   then every BELLARIA_SIM_FRAME_MS. A request replaces any earlier request with the same request id;
//   NEVER only cancels. A periodic request gets no new sample while its previous one is undelivered.
//   Requests on an object that does not exist get no reply; removing an object ends its requests.
// * AISetAircraftFlightPlan with a file that does not exist (path or path + ".pln") answers a
//   SIMCONNECT_RECV_EXCEPTION LOAD_FLIGHTPLAN_FAILED; no other call raises an exception message.
// * Traffic settings start at 0 and RequestTrafficSettings answers the values last set.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Threading.Timer;

namespace LockheedMartin.Prepar3D.SimConnect
{
    public class SimConnect : IDisposable
    {
        public const uint SIMCONNECT_OBJECT_ID_USER = 0;
        public const uint SIMCONNECT_UNUSED = 0xFFFFFFFF;

        // ------------------------------------------------------------------ delegates and events

        public delegate void RecvOpenEventHandler(SimConnect sender, SIMCONNECT_RECV_OPEN data);
        public delegate void RecvQuitEventHandler(SimConnect sender, SIMCONNECT_RECV data);
        public delegate void RecvExceptionEventHandler(SimConnect sender, SIMCONNECT_RECV_EXCEPTION data);
        public delegate void RecvSystemStateEventHandler(SimConnect sender, SIMCONNECT_RECV_SYSTEM_STATE data);
        public delegate void RecvEventEventHandler(SimConnect sender, SIMCONNECT_RECV_EVENT data);
        public delegate void RecvEventFilenameEventHandler(SimConnect sender, SIMCONNECT_RECV_EVENT_FILENAME data);
        public delegate void RecvEventObjectAddremoveEventHandler(SimConnect sender, SIMCONNECT_RECV_EVENT_OBJECT_ADDREMOVE data);
        public delegate void RecvSimobjectDataEventHandler(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data);
        public delegate void RecvSimobjectDataBytypeEventHandler(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE data);
        public delegate void RecvAssignedObjectIdEventHandler(SimConnect sender, SIMCONNECT_RECV_ASSIGNED_OBJECT_ID data);
        public delegate void RecvAirportListEventHandler(SimConnect sender, SIMCONNECT_RECV_AIRPORT_LIST data);
        public delegate void RecvTrafficSettingsEventHandler(SimConnect sender, SIMCONNECT_RECV_TRAFFIC_SETTINGS data);

        public event RecvOpenEventHandler OnRecvOpen;
        public event RecvQuitEventHandler OnRecvQuit;
        public event RecvExceptionEventHandler OnRecvException;
        public event RecvSystemStateEventHandler OnRecvSystemState;
        public event RecvEventEventHandler OnRecvEvent;
        public event RecvEventFilenameEventHandler OnRecvEventFilename;
        public event RecvEventObjectAddremoveEventHandler OnRecvEventObjectAddremove;
        public event RecvSimobjectDataEventHandler OnRecvSimobjectData;
        public event RecvSimobjectDataBytypeEventHandler OnRecvSimobjectDataBytype;
        public event RecvAssignedObjectIdEventHandler OnRecvAssignedObjectId;
        public event RecvAirportListEventHandler OnRecvAirportList;
        public event RecvTrafficSettingsEventHandler OnRecvTrafficSettings;

        // ------------------------------------------------------------------ state

        private sealed class Datum
        {
            public string Name;     // normalised: trimmed, upper case
            public string Units;
            public SIMCONNECT_DATATYPE Type;
        }

        private sealed class Value
        {
            public double Number;
            public string Text;     // set for string datums
            public string Units;
        }

        private sealed class SimObject
        {
            public uint Id;
            public bool IsAircraft;
            public readonly Dictionary<string, Value> Values = new Dictionary<string, Value>(StringComparer.OrdinalIgnoreCase);
            public List<SIMCONNECT_DATA_WAYPOINT> Waypoints = new List<SIMCONNECT_DATA_WAYPOINT>();
            public string FlightPlan;
        }

        private sealed class Periodic
        {
            public uint RequestId, DefineId, ObjectId;
            public int IntervalMs;
            public DateTime Due;
            public bool Pending;     // a sample is queued and not yet delivered
        }

        private sealed class Outgoing
        {
            public long Seq;
            public SIMCONNECT_RECV Message;
            public Periodic From;
        }

        private sealed class QuitMessage : SIMCONNECT_RECV
        {
        }

        private static int lastObjectId = 999;

        private readonly object sync = new object();
        private readonly IntPtr hWnd;
        private readonly uint userMessageId;
        private readonly EventWaitHandle eventHandle;
        private readonly Action post;               // null: queue only (no window to post to)
        private readonly Queue<Outgoing> outbox = new Queue<Outgoing>();
        private long lastSeq;
        private bool signalPending;
        private bool closing;                      // Quit queued or disposed: calls are ignored
        private bool disposed;                     // nothing is delivered or posted any more
        private readonly Timer clock;
        private readonly int frameMs;

        private readonly Dictionary<uint, List<Datum>> definitions = new Dictionary<uint, List<Datum>>();
        private readonly Dictionary<uint, Type> structs = new Dictionary<uint, Type>();
        private readonly Dictionary<string, List<uint>> systemEvents = new Dictionary<string, List<uint>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<uint, string> mappedEvents = new Dictionary<uint, string>();
        private readonly Dictionary<uint, SimObject> objects = new Dictionary<uint, SimObject>();
        private readonly Dictionary<uint, Periodic> periodic = new Dictionary<uint, Periodic>();
        private readonly List<SIMCONNECT_DATA_FACILITY_AIRPORT> seenAirports = new List<SIMCONNECT_DATA_FACILITY_AIRPORT>();
        private readonly uint[] traffic = new uint[7];   // airline, GA, road, ships, leisure, airport vehicles, IFR only
        private readonly string aircraftFile;
        private readonly string applicationName;
        private readonly uint buildMajor;
        private readonly bool groundFromEnvironment;
        private double groundElevationFt;

        // ------------------------------------------------------------------ constructor, pump, dispose

        public SimConnect(string name, IntPtr hWnd, uint userMessageId, WaitHandle hEventHandle, uint configIndex)
        {
            string state = (Environment.GetEnvironmentVariable("BELLARIA_SIM_STANDIN") ?? "").Trim().ToLowerInvariant();
            if (state == "off" || state == "0" || state == "false" || state == "no" || state == "absent")
            {
                Log("SimConnect", name, hWnd, userMessageId, configIndex, "refused: BELLARIA_SIM_STANDIN=" + state);
                throw new COMException("No simulator is running (stand-in switched off by BELLARIA_SIM_STANDIN).", unchecked((int)0x80004005));
            }

            this.hWnd = hWnd;
            this.userMessageId = userMessageId;
            eventHandle = hEventHandle as EventWaitHandle;
            applicationName = Environment.GetEnvironmentVariable("BELLARIA_SIM_APPNAME") ?? "StandInSim";
            buildMajor = (uint)EnvNumber("BELLARIA_SIM_BUILD", 0);
            aircraftFile = Environment.GetEnvironmentVariable("BELLARIA_SIM_AIRCRAFT_FILE");
            if (string.IsNullOrEmpty(aircraftFile))
                aircraftFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                            "StandInSim", "SimObjects", "Airplanes", "StandIn", "aircraft.cfg");
            frameMs = Math.Max(10, (int)EnvNumber("BELLARIA_SIM_FRAME_MS", 100));

            // The user aircraft, id 0.
            double[] user = StandIn.StartPosition();
            var u = new SimObject { Id = SIMCONNECT_OBJECT_ID_USER, IsAircraft = true };
            objects[u.Id] = u;
            SetText(u, "TITLE", Environment.GetEnvironmentVariable("BELLARIA_SIM_USER_TITLE") ?? "Stand-in User Aircraft");
            SetText(u, "CATEGORY", "Airplane");
            groundFromEnvironment = !double.IsNaN(EnvNumber("BELLARIA_SIM_GROUND_FT", double.NaN));
            groundElevationFt = groundFromEnvironment ? EnvNumber("BELLARIA_SIM_GROUND_FT", 0) : (user[4] != 0 ? user[2] : 0);
            PlaceUser(user[0], user[1], user[2], user[3], user[4] != 0);

            post = MakePoster();
            Log("SimConnect", name, hWnd, userMessageId, configIndex);
            lock (sync)
            {
                Enqueue(new SIMCONNECT_RECV_OPEN { szApplicationName = applicationName, dwApplicationBuildMajor = buildMajor });
            }
            StandIn.SetCurrent(this);
            clock = new Timer(Tick, null, frameMs, frameMs);
            Signal();
        }

        /// <summary>Delivers the messages queued when the call starts, one at a time, raising their events on
        /// the calling thread. Safe to re-enter from a handler (modal dialogs pump messages again).</summary>
        public void ReceiveMessage()
        {
            long upTo;
            lock (sync)
            {
                if (disposed) return;
                signalPending = false;
                upTo = lastSeq;
            }
            try
            {
                while (true)
                {
                    Outgoing item;
                    lock (sync)
                    {
                        if (disposed || outbox.Count == 0 || outbox.Peek().Seq > upTo) break;
                        item = outbox.Dequeue();
                        if (item.From != null) item.From.Pending = false;
                    }
                    Dispatch(item.Message);
                }
            }
            finally
            {
                Signal();
            }
        }

        public void Dispose()
        {
            Log("Dispose");
            Close();
        }

        private void Close()
        {
            lock (sync)
            {
                closing = true;
                disposed = true;
                outbox.Clear();
                periodic.Clear();
            }
            clock?.Dispose();
            StandIn.ClearCurrent(this);
        }

        private void Dispatch(SIMCONNECT_RECV m)
        {
            switch (m)
            {
                case QuitMessage q:
                    Close();
                    OnRecvQuit?.Invoke(this, q);
                    break;
                case SIMCONNECT_RECV_OPEN open: OnRecvOpen?.Invoke(this, open); break;
                case SIMCONNECT_RECV_EXCEPTION ex: OnRecvException?.Invoke(this, ex); break;
                case SIMCONNECT_RECV_SYSTEM_STATE st: OnRecvSystemState?.Invoke(this, st); break;
                case SIMCONNECT_RECV_EVENT_FILENAME fn: OnRecvEventFilename?.Invoke(this, fn); break;
                case SIMCONNECT_RECV_EVENT_OBJECT_ADDREMOVE ar: OnRecvEventObjectAddremove?.Invoke(this, ar); break;
                case SIMCONNECT_RECV_EVENT ev: OnRecvEvent?.Invoke(this, ev); break;
                case SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE bt: OnRecvSimobjectDataBytype?.Invoke(this, bt); break;
                case SIMCONNECT_RECV_SIMOBJECT_DATA sd: OnRecvSimobjectData?.Invoke(this, sd); break;
                case SIMCONNECT_RECV_ASSIGNED_OBJECT_ID id: OnRecvAssignedObjectId?.Invoke(this, id); break;
                case SIMCONNECT_RECV_AIRPORT_LIST al: OnRecvAirportList?.Invoke(this, al); break;
                case SIMCONNECT_RECV_TRAFFIC_SETTINGS ts: OnRecvTrafficSettings?.Invoke(this, ts); break;
            }
        }

        // ------------------------------------------------------------------ setup calls

        public void SubscribeToSystemEvent(Enum EventID, string SystemEventName)
        {
            Log("SubscribeToSystemEvent", EventID, SystemEventName);
            Locked(() =>
            {
                string key = (SystemEventName ?? "").Trim();
                if (!systemEvents.TryGetValue(key, out List<uint> ids)) systemEvents[key] = ids = new List<uint>();
                uint id = Id(EventID);
                if (!ids.Contains(id)) ids.Add(id);
            });
        }

        public void MapClientEventToSimEvent(Enum EventID, string EventName)
        {
            Log("MapClientEventToSimEvent", EventID, EventName);
            Locked(() => mappedEvents[Id(EventID)] = EventName ?? "");
        }

        public void AddClientEventToNotificationGroup(Enum GroupID, Enum EventID, bool bMaskable)
        {
            Log("AddClientEventToNotificationGroup", GroupID, EventID, bMaskable);
        }

        public void AddToDataDefinition(Enum DefineID, string DatumName, string UnitsName, SIMCONNECT_DATATYPE DatumType, float fEpsilon, uint DatumID)
        {
            Log("AddToDataDefinition", DefineID, DatumName, UnitsName, DatumType, fEpsilon, DatumID);
            Locked(() =>
            {
                uint def = Id(DefineID);
                if (!definitions.TryGetValue(def, out List<Datum> list)) definitions[def] = list = new List<Datum>();
                list.Add(new Datum { Name = Norm(DatumName), Units = UnitsName, Type = DatumType });
            });
        }

        public void RegisterDataDefineStruct<T>(Enum dwID)
        {
            Log("RegisterDataDefineStruct<" + typeof(T).Name + ">", dwID);
            Locked(() => structs[Id(dwID)] = typeof(T));
        }

        public void RegisterStruct<RECV, T>(Enum dwID) where RECV : SIMCONNECT_RECV
        {
            Log("RegisterStruct<" + typeof(RECV).Name + ", " + typeof(T).Name + ">", dwID);
        }

        // ------------------------------------------------------------------ data

        public void RequestDataOnSimObject(Enum RequestID, Enum DefineID, uint ObjectID, SIMCONNECT_PERIOD Period,
                                           SIMCONNECT_DATA_REQUEST_FLAG Flags, uint origin, uint interval, uint limit)
        {
            Log("RequestDataOnSimObject", RequestID, DefineID, ObjectID, Period, Flags, origin, interval, limit);
            Locked(() =>
            {
                uint req = Id(RequestID), def = Id(DefineID);
                periodic.Remove(req);
                if (Period == SIMCONNECT_PERIOD.NEVER) return;
                if (!objects.TryGetValue(ObjectID, out SimObject o)) return;
                var reply = new SIMCONNECT_RECV_SIMOBJECT_DATA();
                Fill(reply, req, def, o, 1, 1);
                if (Period == SIMCONNECT_PERIOD.ONCE)
                {
                    Enqueue(reply);
                    return;
                }
                var p = new Periodic
                {
                    RequestId = req, DefineId = def, ObjectId = ObjectID,
                    IntervalMs = Period == SIMCONNECT_PERIOD.SECOND ? 1000 : frameMs
                };
                p.Due = DateTime.UtcNow.AddMilliseconds(p.IntervalMs);
                periodic[req] = p;
                Enqueue(reply, p);
            });
        }

        public void RequestDataOnSimObjectType(Enum RequestID, Enum DefineID, uint dwRadiusMeters, SIMCONNECT_SIMOBJECT_TYPE type)
        {
            Log("RequestDataOnSimObjectType", RequestID, DefineID, dwRadiusMeters, type);
            Locked(() =>
            {
                uint req = Id(RequestID), def = Id(DefineID);
                SimObject user = objects[SIMCONNECT_OBJECT_ID_USER];
                double ulat = Number(user, "PLANE LATITUDE", "degrees"), ulon = Number(user, "PLANE LONGITUDE", "degrees");
                var found = objects.Values
                    .Where(o => o.IsAircraft == (type == SIMCONNECT_SIMOBJECT_TYPE.AIRCRAFT))
                    .Where(o => dwRadiusMeters == 0 && o.Id == SIMCONNECT_OBJECT_ID_USER
                             || dwRadiusMeters > 0 && DistanceMeters(ulat, ulon, Number(o, "PLANE LATITUDE", "degrees"), Number(o, "PLANE LONGITUDE", "degrees")) <= dwRadiusMeters)
                    .OrderBy(o => o.Id)
                    .ToList();
                for (int i = 0; i < found.Count; i++)
                {
                    var reply = new SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE();
                    Fill(reply, req, def, found[i], (uint)(i + 1), (uint)found.Count);
                    Enqueue(reply);
                }
            });
        }

        public void SetDataOnSimObject(Enum DefineID, uint ObjectID, SIMCONNECT_DATA_SET_FLAG Flags, object pDataSet)
        {
            Log("SetDataOnSimObject", DefineID, ObjectID, Flags, pDataSet);
            Locked(() =>
            {
                if (!objects.TryGetValue(ObjectID, out SimObject o)) return;
                definitions.TryGetValue(Id(DefineID), out List<Datum> defs);
                defs = defs ?? new List<Datum>();

                object data = pDataSet;
                List<object> values;
                if (data is Array array && !(data is string))
                {
                    var items = array.Cast<object>().ToList();
                    if (defs.Count > 0 && defs[0].Type == SIMCONNECT_DATATYPE.WAYPOINT)
                    {
                        o.Waypoints = items.OfType<SIMCONNECT_DATA_WAYPOINT>().ToList();
                        return;
                    }
                    values = items.Count == 1 && items[0] != null && !IsScalar(items[0]) ? FieldValues(items[0]) : items;
                }
                else
                {
                    values = data == null ? new List<object>() : IsScalar(data) ? new List<object> { data } : FieldValues(data);
                }
                for (int i = 0; i < Math.Min(values.Count, defs.Count); i++)
                    Write(o, defs[i], values[i]);
            });
        }

        public void RequestSystemState(Enum RequestID, string szState)
        {
            Log("RequestSystemState", RequestID, szState);
            Locked(() =>
            {
                bool loaded = string.Equals((szState ?? "").Trim(), "AircraftLoaded", StringComparison.OrdinalIgnoreCase);
                Enqueue(new SIMCONNECT_RECV_SYSTEM_STATE { dwRequestID = Id(RequestID), szString = loaded ? aircraftFile : "" });
            });
        }

        public void RequestFacilitiesList(SIMCONNECT_FACILITY_LIST_TYPE type, Enum RequestID)
        {
            Log("RequestFacilitiesList", type, RequestID);
            Locked(() =>
            {
                var list = new List<SIMCONNECT_DATA_FACILITY_AIRPORT>(StandIn.Airports());
                foreach (var a in seenAirports)
                    if (!list.Any(k => string.Equals(k.Icao, a.Icao, StringComparison.OrdinalIgnoreCase))) list.Add(a);
                Enqueue(new SIMCONNECT_RECV_AIRPORT_LIST
                {
                    dwRequestID = Id(RequestID),
                    dwArraySize = (uint)list.Count,
                    rgData = list.Cast<object>().ToArray()
                });
            });
        }

        // ------------------------------------------------------------------ client events

        public void TransmitClientEvent(uint ObjectID, Enum EventID, uint dwData, Enum GroupID, SIMCONNECT_EVENT_FLAG Flags)
        {
            string simEvent;
            lock (sync) mappedEvents.TryGetValue(EventID == null ? uint.MaxValue : Id(EventID), out simEvent);
            Log("TransmitClientEvent", ObjectID, EventID + (simEvent != null ? "->" + simEvent : "->(unmapped)"), dwData, GroupID, Flags);
        }

        // ------------------------------------------------------------------ AI objects

        public void AICreateNonATCAircraft(string szContainerTitle, string szTailNumber, SIMCONNECT_DATA_INITPOSITION InitPos, Enum RequestID)
        {
            Create("AICreateNonATCAircraft", RequestID, new object[] { szContainerTitle, szTailNumber, InitPos, RequestID }, o =>
            {
                o.IsAircraft = true;
                SetText(o, "TITLE", szContainerTitle);
                SetText(o, "ATC ID", szTailNumber);
                SetText(o, "CATEGORY", "Airplane");
                Place(o, InitPos);
            });
        }

        public void AICreateParkedATCAircraft(string szContainerTitle, string szTailNumber, string szAirportID, Enum RequestID)
        {
            Create("AICreateParkedATCAircraft", RequestID, new object[] { szContainerTitle, szTailNumber, szAirportID, RequestID }, o =>
            {
                o.IsAircraft = true;
                SetText(o, "TITLE", szContainerTitle);
                SetText(o, "ATC ID", szTailNumber);
                SetText(o, "CATEGORY", "Airplane");
                SetText(o, "AI TRAFFIC FROMAIRPORT", szAirportID);
                string icao = (szAirportID ?? "").Trim();
                if (icao.Length > 0 && !seenAirports.Any(a => string.Equals(a.Icao, icao, StringComparison.OrdinalIgnoreCase))
                    && !StandIn.Airports().Any(a => string.Equals(a.Icao, icao, StringComparison.OrdinalIgnoreCase)))
                    seenAirports.Add(new SIMCONNECT_DATA_FACILITY_AIRPORT { Icao = icao });
                PlaceAtAirport(o, icao);
            });
        }

        public void AICreateEnrouteATCAircraft(string szContainerTitle, string szTailNumber, int iFlightNumber, string szFlightPlanPath,
                                               double dFlightPlanPosition, bool bTouchAndGo, Enum RequestID)
        {
            Create("AICreateEnrouteATCAircraft", RequestID,
                   new object[] { szContainerTitle, szTailNumber, iFlightNumber, szFlightPlanPath, dFlightPlanPosition, bTouchAndGo, RequestID }, o =>
            {
                o.IsAircraft = true;
                SetText(o, "TITLE", szContainerTitle);
                SetText(o, "ATC ID", szTailNumber);
                SetText(o, "CATEGORY", "Airplane");
                SetText(o, "ATC FLIGHT NUMBER", iFlightNumber.ToString(CultureInfo.InvariantCulture));
                o.FlightPlan = szFlightPlanPath;
                if (!ReadPlan(szFlightPlanPath, dFlightPlanPosition, out double lat, out double lon, out double alt, out double heading,
                              out string from, out string to))
                {
                    PlaceAtAirport(o, "");
                    return;
                }
                bool onGround = dFlightPlanPosition <= 0;
                SetText(o, "AI TRAFFIC FROMAIRPORT", from);
                SetText(o, "AI TRAFFIC TOAIRPORT", to);
                SetNumber(o, "PLANE LATITUDE", lat, "degrees");
                SetNumber(o, "PLANE LONGITUDE", lon, "degrees");
                SetNumber(o, "PLANE ALTITUDE", alt != 0 || !onGround ? alt : groundElevationFt, "feet");
                if (!onGround) SetNumber(o, "PLANE HEADING DEGREES TRUE", heading, "degrees");
                SetNumber(o, "SIM ON GROUND", onGround ? 1 : 0, null);
            });
        }

        public void AICreateSimulatedObject(string szContainerTitle, SIMCONNECT_DATA_INITPOSITION InitPos, Enum RequestID)
        {
            Create("AICreateSimulatedObject", RequestID, new object[] { szContainerTitle, InitPos, RequestID }, o =>
            {
                o.IsAircraft = false;
                SetText(o, "TITLE", szContainerTitle);
                SetText(o, "CATEGORY", "StaticObject");
                Place(o, InitPos);
            });
        }

        public void AISetAircraftFlightPlan(uint ObjectID, string szFlightPlanPath, Enum RequestID)
        {
            Log("AISetAircraftFlightPlan", ObjectID, szFlightPlanPath, RequestID);
            Locked(() =>
            {
                if (objects.TryGetValue(ObjectID, out SimObject o)) o.FlightPlan = szFlightPlanPath;
                if (PlanFile(szFlightPlanPath) == null)
                    Enqueue(new SIMCONNECT_RECV_EXCEPTION { dwException = (uint)SIMCONNECT_EXCEPTION.LOAD_FLIGHTPLAN_FAILED });
            });
        }

        public void AIRemoveObject(uint ObjectID, Enum RequestID)
        {
            Log("AIRemoveObject", ObjectID, RequestID);
            Locked(() =>
            {
                if (ObjectID == SIMCONNECT_OBJECT_ID_USER || !objects.Remove(ObjectID)) return;
                foreach (var p in periodic.Values.Where(p => p.ObjectId == ObjectID).ToList()) periodic.Remove(p.RequestId);
                QueueSystemEvent("ObjectRemoved", ObjectID);
            });
        }

        // ------------------------------------------------------------------ view, weather, traffic

        public void ChangeView(string szName)
        {
            Log("ChangeView", szName);
        }

        public void WeatherSetModeCustom()
        {
            Log("WeatherSetModeCustom");
        }

        public void WeatherSetObservation(uint Seconds, string szMETAR)
        {
            Log("WeatherSetObservation", Seconds, szMETAR);
        }

        public void RequestTrafficSettings(Enum RequestID)
        {
            Log("RequestTrafficSettings", RequestID);
            Locked(() => Enqueue(new SIMCONNECT_RECV_TRAFFIC_SETTINGS
            {
                dwRequestID = Id(RequestID),
                uAirlineDensity = traffic[0],
                uGADensity = traffic[1],
                uRoadTrafficDensity = traffic[2],
                uShipsAndFerriesDensity = traffic[3],
                uLeisureBoatDensity = traffic[4],
                eAirportVehicleDensity = traffic[5],
                bIFROnly = traffic[6]
            }));
        }

        public void SetTrafficSettings(uint uAirlineDensity, uint uGADensity, uint uRoadTrafficDensity, uint uShipsAndFerriesDensity,
                                       uint uLeisureBoatDensity, uint eAirportVehicleDensity, bool bIFROnly)
        {
            Log("SetTrafficSettings", uAirlineDensity, uGADensity, uRoadTrafficDensity, uShipsAndFerriesDensity, uLeisureBoatDensity, eAirportVehicleDensity, bIFROnly);
            Locked(() =>
            {
                traffic[0] = uAirlineDensity;
                traffic[1] = uGADensity;
                traffic[2] = uRoadTrafficDensity;
                traffic[3] = uShipsAndFerriesDensity;
                traffic[4] = uLeisureBoatDensity;
                traffic[5] = eAirportVehicleDensity;
                traffic[6] = bIFROnly ? 1u : 0u;
            });
        }

        // ------------------------------------------------------------------ test hooks

        /// <summary>Test hooks of the stand-in. They act on Current, the SimConnect opened last and not yet
        /// disposed.</summary>
        public static class StandIn
        {
            private static readonly object hookSync = new object();
            private static SimConnect current;
            private static readonly List<string> callLog = new List<string>();
            private const int CallLogLimit = 20000;
            private static readonly string callLogFile = Environment.GetEnvironmentVariable("BELLARIA_SIM_LOG");
            private static List<SIMCONNECT_DATA_FACILITY_AIRPORT> airports;   // told ones; null until first use
            private static double[] startPosition;                            // set by SetUserPosition before a connect

            /// <summary>The open SimConnect (null when none).</summary>
            public static SimConnect Current
            {
                get { lock (hookSync) return current; }
            }

            /// <summary>Every library call so far (the newest 20000), as "Method(arg, arg, ...)".</summary>
            public static IReadOnlyList<string> CallLog
            {
                get { lock (hookSync) return callLog.ToArray(); }
            }

            public static void ClearCallLog()
            {
                lock (hookSync) callLog.Clear();
            }

            /// <summary>Queues a system event to the program, as the simulator would send it to the client
            /// event ids subscribed to <paramref name="name"/> ("Pause", "Crashed", "SimStart", "PositionChanged":
            /// SIMCONNECT_RECV_EVENT with dwData = data; "ObjectAdded"/"ObjectRemoved": dwData = object id;
            /// "AircraftLoaded": SIMCONNECT_RECV_EVENT_FILENAME with the aircraft file). "Quit" queues the quit
            /// message; after it the connection behaves as closed. Returns the number of messages queued.</summary>
            public static int RaiseSystemEvent(string name, uint data = 0)
            {
                SimConnect sc = Current;
                return sc == null ? 0 : sc.RaiseSystemEvent(name, data);
            }

            /// <summary>Moves the user aircraft (and sets the start position for later connections).</summary>
            public static void SetUserPosition(double latitude, double longitude, double altitudeFeet, double headingDegrees, bool onGround = true)
            {
                lock (hookSync) startPosition = new[] { latitude, longitude, altitudeFeet, headingDegrees, onGround ? 1.0 : 0.0 };
                Log("StandIn.SetUserPosition", latitude, longitude, altitudeFeet, headingDegrees, onGround);
                Current?.SetUserPosition(latitude, longitude, altitudeFeet, headingDegrees, onGround);
            }

            /// <summary>Tells the simulator of an airport (position optional, altitude in feet).</summary>
            public static void AddAirport(string icao, double latitude = 0, double longitude = 0, double altitudeFeet = 0)
            {
                if (string.IsNullOrWhiteSpace(icao)) return;
                Log("StandIn.AddAirport", icao, latitude, longitude, altitudeFeet);
                lock (hookSync)
                {
                    EnsureAirports();
                    airports.RemoveAll(a => string.Equals(a.Icao, icao.Trim(), StringComparison.OrdinalIgnoreCase));
                    airports.Add(new SIMCONNECT_DATA_FACILITY_AIRPORT { Icao = icao.Trim(), Latitude = latitude, Longitude = longitude, Altitude = altitudeFeet });
                }
            }

            internal static SIMCONNECT_DATA_FACILITY_AIRPORT[] Airports()
            {
                lock (hookSync)
                {
                    EnsureAirports();
                    return airports.ToArray();
                }
            }

            internal static double[] StartPosition()
            {
                lock (hookSync)
                {
                    if (startPosition != null) return (double[])startPosition.Clone();
                }
                double[] p = { 47.4582, 8.5556, 1416, 160, 1 };
                string[] parts = (Environment.GetEnvironmentVariable("BELLARIA_SIM_USER") ?? "").Split(',');
                for (int i = 0; i < Math.Min(parts.Length, p.Length); i++)
                    if (double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double v)) p[i] = v;
                return p;
            }

            internal static void SetCurrent(SimConnect sc)
            {
                lock (hookSync) current = sc;
            }

            internal static void ClearCurrent(SimConnect sc)
            {
                lock (hookSync) if (current == sc) current = null;
            }

            internal static void Add(string entry)
            {
                lock (hookSync)
                {
                    callLog.Add(entry);
                    if (callLog.Count > CallLogLimit) callLog.RemoveRange(0, callLog.Count - CallLogLimit);
                    if (string.IsNullOrEmpty(callLogFile)) return;
                    try
                    {
                        File.AppendAllText(callLogFile, entry + Environment.NewLine);
                    }
                    catch (Exception)
                    {
                        // an unwritable log file does not stop the simulator
                    }
                }
            }

            private static void EnsureAirports()
            {
                if (airports != null) return;
                airports = new List<SIMCONNECT_DATA_FACILITY_AIRPORT>();
                string text = Environment.GetEnvironmentVariable("BELLARIA_SIM_AIRPORTS") ?? "";
                foreach (string entry in text.Split(new[] { ';', ' ', '\t', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] kv = entry.Split('=');
                    var a = new SIMCONNECT_DATA_FACILITY_AIRPORT { Icao = kv[0].Trim() };
                    if (kv.Length > 1)
                    {
                        double[] n = kv[1].Split(',').Select(s => double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : 0).ToArray();
                        if (n.Length > 0) a.Latitude = n[0];
                        if (n.Length > 1) a.Longitude = n[1];
                        if (n.Length > 2) a.Altitude = n[2];
                    }
                    if (a.Icao.Length > 0) airports.Add(a);
                }
            }
        }

        private int RaiseSystemEvent(string name, uint data)
        {
            Log("StandIn.RaiseSystemEvent", name, data);
            string key = (name ?? "").Trim();
            int count = 0;
            if (string.Equals(key, "Quit", StringComparison.OrdinalIgnoreCase))
            {
                lock (sync)
                {
                    if (closing) return 0;
                    closing = true;
                    periodic.Clear();
                    Enqueue(new QuitMessage());
                }
                clock?.Dispose();
                Signal();
                return 1;
            }
            Locked(() => count = QueueSystemEvent(key, data));
            return count;
        }

        private void SetUserPosition(double latitude, double longitude, double altitudeFeet, double headingDegrees, bool onGround)
        {
            Locked(() =>
            {
                if (onGround && !groundFromEnvironment) groundElevationFt = altitudeFeet;
                PlaceUser(latitude, longitude, altitudeFeet, headingDegrees, onGround);
            });
        }

        // ------------------------------------------------------------------ internals: queue and posting

        /// <summary>Runs body under the lock unless the connection is closing, then posts the user message
        /// if body queued something.</summary>
        private void Locked(Action body)
        {
            lock (sync)
            {
                if (closing) return;
                body();
            }
            Signal();
        }

        private void Enqueue(SIMCONNECT_RECV message, Periodic from = null)
        {
            outbox.Enqueue(new Outgoing { Seq = ++lastSeq, Message = message, From = from });
            if (from != null) from.Pending = true;
        }

        /// <summary>Posts one user message when messages wait and none is posted yet.</summary>
        private void Signal()
        {
            lock (sync)
            {
                if (disposed || outbox.Count == 0) return;
                eventHandle?.Set();
                if (post == null || signalPending) return;
                signalPending = true;
            }
            bool ok;
            try
            {
                post();
                ok = true;
            }
            catch (Exception)
            {
                ok = false;       // window gone or not ready: the next queued message tries again
            }
            if (!ok) lock (sync) signalPending = false;
        }

        /// <summary>How the user message reaches the window. On Windows with the .NET Framework: user32
        /// PostMessage. Under Mono (no user32): Mono's internal XplatUI.PostMessage, which puts the message in
        /// the window's own queue, so the form's WndProc and DefWndProc get it on the form's thread; if that
        /// method is missing, Control.BeginInvoke of a call to the control's WndProc with the message. With no
        /// window (IntPtr.Zero or not a control) nothing is posted: replies wait for ReceiveMessage.</summary>
        private Action MakePoster()
        {
            if (hWnd == IntPtr.Zero) return null;
            IntPtr handle = hWnd;
            uint msg = userMessageId;
            if (Type.GetType("Mono.Runtime") == null && Environment.OSVersion.Platform == PlatformID.Win32NT)
                return () => NativeMethods.PostMessage(handle, msg, IntPtr.Zero, IntPtr.Zero);

            Control target = Control.FromHandle(handle);
            if (target == null) return null;
            Assembly forms = typeof(Control).Assembly;
            Type xplat = forms.GetType("System.Windows.Forms.XplatUI");
            Type msgType = forms.GetType("System.Windows.Forms.Msg");
            MethodInfo postMessage = xplat == null || msgType == null ? null :
                xplat.GetMethod("PostMessage", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null,
                                new[] { typeof(IntPtr), msgType, typeof(IntPtr), typeof(IntPtr) }, null);
            if (postMessage != null && Environment.GetEnvironmentVariable("BELLARIA_SIM_POST") != "invoke")
            {
                object boxedMsg = Enum.ToObject(msgType, unchecked((int)msg));
                return () =>
                {
                    if (target.IsDisposed) throw new ObjectDisposedException("window");
                    postMessage.Invoke(null, new object[] { handle, boxedMsg, IntPtr.Zero, IntPtr.Zero });
                };
            }
            MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic, null,
                                                           new[] { typeof(Message).MakeByRefType() }, null);
            return () =>
            {
                if (target.IsDisposed) throw new ObjectDisposedException("window");
                target.BeginInvoke((MethodInvoker)(() =>
                {
                    wndProc.Invoke(target, new object[] { Message.Create(handle, unchecked((int)msg), IntPtr.Zero, IntPtr.Zero) });
                }));
            };
        }

        private static class NativeMethods
        {
            [DllImport("user32.dll")]
            public static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
        }

        /// <summary>The clock: queues the periodic samples that are due.</summary>
        private void Tick(object state)
        {
            lock (sync)
            {
                if (closing) return;
                DateTime now = DateTime.UtcNow;
                foreach (Periodic p in periodic.Values.ToList())
                {
                    if (p.Pending || now < p.Due) continue;
                    if (!objects.TryGetValue(p.ObjectId, out SimObject o))
                    {
                        periodic.Remove(p.RequestId);
                        continue;
                    }
                    var reply = new SIMCONNECT_RECV_SIMOBJECT_DATA();
                    Fill(reply, p.RequestId, p.DefineId, o, 1, 1);
                    Enqueue(reply, p);
                    p.Due = p.Due.AddMilliseconds(p.IntervalMs);
                    if (p.Due <= now) p.Due = now.AddMilliseconds(p.IntervalMs);
                }
            }
            Signal();
        }

        // ------------------------------------------------------------------ internals: objects

        private void Create(string method, Enum requestId, object[] args, Action<SimObject> init)
        {
            uint objectId = 0;
            Locked(() =>
            {
                var o = new SimObject { Id = (uint)Interlocked.Increment(ref lastObjectId) };
                init(o);
                objects[o.Id] = o;
                objectId = o.Id;
                Enqueue(new SIMCONNECT_RECV_ASSIGNED_OBJECT_ID { dwRequestID = Id(requestId), dwObjectID = o.Id });
                QueueSystemEvent("ObjectAdded", o.Id);
            });
            Log(method, args.Concat(new object[] { objectId == 0 ? "ignored" : "-> object " + objectId }).ToArray());
        }

        /// <summary>Queues a system event to every client event id subscribed to name (caller holds the lock).</summary>
        private int QueueSystemEvent(string name, uint data)
        {
            if (!systemEvents.TryGetValue(name, out List<uint> ids)) return 0;
            foreach (uint id in ids)
            {
                if (name.Equals("ObjectAdded", StringComparison.OrdinalIgnoreCase) || name.Equals("ObjectRemoved", StringComparison.OrdinalIgnoreCase))
                    Enqueue(new SIMCONNECT_RECV_EVENT_OBJECT_ADDREMOVE { uEventID = id, dwData = data });
                else if (name.Equals("AircraftLoaded", StringComparison.OrdinalIgnoreCase))
                    Enqueue(new SIMCONNECT_RECV_EVENT_FILENAME { uEventID = id, dwData = data, szFileName = aircraftFile });
                else
                    Enqueue(new SIMCONNECT_RECV_EVENT { uEventID = id, dwData = data });
            }
            return ids.Count;
        }

        private void PlaceUser(double lat, double lon, double altFeet, double headingDeg, bool onGround)
        {
            SimObject u = objects[SIMCONNECT_OBJECT_ID_USER];
            SetNumber(u, "PLANE LATITUDE", lat, "degrees");
            SetNumber(u, "PLANE LONGITUDE", lon, "degrees");
            SetNumber(u, "PLANE ALTITUDE", altFeet, "feet");
            SetNumber(u, "PLANE HEADING DEGREES TRUE", headingDeg, "degrees");
            SetNumber(u, "SIM ON GROUND", onGround ? 1 : 0, null);
        }

        private void Place(SimObject o, SIMCONNECT_DATA_INITPOSITION p)
        {
            SetNumber(o, "PLANE LATITUDE", p.Latitude, "degrees");
            SetNumber(o, "PLANE LONGITUDE", p.Longitude, "degrees");
            SetNumber(o, "PLANE ALTITUDE", p.Altitude, "feet");
            SetNumber(o, "PLANE PITCH DEGREES", p.Pitch, "degrees");
            SetNumber(o, "PLANE BANK DEGREES", p.Bank, "degrees");
            SetNumber(o, "PLANE HEADING DEGREES TRUE", p.Heading, "degrees");
            SetNumber(o, "SIM ON GROUND", p.OnGround != 0 ? 1 : 0, null);
            SetNumber(o, "AIRSPEED INDICATED", p.Airspeed, "knots");
            SetNumber(o, "GROUND VELOCITY", p.Airspeed, "knots");
        }

        private void PlaceAtAirport(SimObject o, string icao)
        {
            SimObject u = objects[SIMCONNECT_OBJECT_ID_USER];
            double lat = Number(u, "PLANE LATITUDE", "degrees"), lon = Number(u, "PLANE LONGITUDE", "degrees"), alt = groundElevationFt;
            foreach (var a in StandIn.Airports())
                if (string.Equals(a.Icao, icao, StringComparison.OrdinalIgnoreCase) && (a.Latitude != 0 || a.Longitude != 0))
                {
                    lat = a.Latitude;
                    lon = a.Longitude;
                    alt = a.Altitude;
                }
            SetNumber(o, "PLANE LATITUDE", lat, "degrees");
            SetNumber(o, "PLANE LONGITUDE", lon, "degrees");
            SetNumber(o, "PLANE ALTITUDE", alt, "feet");
            SetNumber(o, "PLANE HEADING DEGREES TRUE", Number(u, "PLANE HEADING DEGREES TRUE", "degrees"), "degrees");
            SetNumber(o, "SIM ON GROUND", 1, null);
        }

        private static string PlanFile(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return null;
            try
            {
                if (File.Exists(path)) return path;
                if (File.Exists(path + ".pln")) return path + ".pln";
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>Reads where a flight plan file puts an aircraft at a plan position (whole part: the index of a
        /// WorldPosition, 0 the first; fraction: how far along the leg to the next one, on the great circle),
        /// the heading along that leg and the departure/destination ids. The altitude is the WorldPositions'
        /// altitude there, or the plan's CruisingAlt where they give 0; at position 0 it is the first
        /// WorldPosition's altitude.</summary>
        private static bool ReadPlan(string path, double position, out double lat, out double lon, out double alt, out double heading,
                                     out string from, out string to)
        {
            lat = lon = alt = heading = 0;
            from = to = "";
            try
            {
                string file = PlanFile(path);
                if (file == null) return false;
                string text = File.ReadAllText(file);
                var points = new List<double[]>();
                foreach (Match m in Regex.Matches(text, @"<WorldPosition>\s*([^<]*)</WorldPosition>", RegexOptions.IgnoreCase))
                {
                    string[] parts = m.Groups[1].Value.Split(',');
                    if (parts.Length < 2) continue;
                    double a = 0;
                    if (parts.Length > 2) double.TryParse(parts[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out a);
                    points.Add(new[] { ParseAngle(parts[0]), ParseAngle(parts[1]), a });
                }
                if (points.Count == 0) return false;
                int index = (int)Math.Min(Math.Floor(Math.Max(0, position)), points.Count - 1);
                double fraction = index < points.Count - 1 ? Math.Max(0, position) - index : 0;
                double[] p = points[index], next = points[Math.Min(index + 1, points.Count - 1)];
                double[] at = Intermediate(p, next, fraction);
                lat = at[0];
                lon = at[1];
                alt = p[2] + (next[2] - p[2]) * fraction;
                if (alt == 0 && position > 0)
                {
                    Match c = Regex.Match(text, @"<CruisingAlt>\s*([^<]*?)\s*</CruisingAlt>", RegexOptions.IgnoreCase);
                    if (c.Success) double.TryParse(c.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out alt);
                }
                heading = index < points.Count - 1 ? InitialBearing(at, next) : InitialBearing(points[Math.Max(0, index - 1)], p);
                Match d = Regex.Match(text, @"<DepartureID>\s*([^<]*?)\s*</DepartureID>", RegexOptions.IgnoreCase);
                Match r = Regex.Match(text, @"<DestinationID>\s*([^<]*?)\s*</DestinationID>", RegexOptions.IgnoreCase);
                if (d.Success) from = d.Groups[1].Value;
                if (r.Success) to = r.Groups[1].Value;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The point a fraction of the way from a to b on the great circle ({lat, lon} in degrees).</summary>
        private static double[] Intermediate(double[] a, double[] b, double fraction)
        {
            double delta = DistanceMeters(a[0], a[1], b[0], b[1]) / 6371000.0;
            if (fraction <= 0 || delta < 1e-12) return a;
            double p1 = a[0] * Math.PI / 180, l1 = a[1] * Math.PI / 180, p2 = b[0] * Math.PI / 180, l2 = b[1] * Math.PI / 180;
            double wa = Math.Sin((1 - fraction) * delta) / Math.Sin(delta), wb = Math.Sin(fraction * delta) / Math.Sin(delta);
            double x = wa * Math.Cos(p1) * Math.Cos(l1) + wb * Math.Cos(p2) * Math.Cos(l2);
            double y = wa * Math.Cos(p1) * Math.Sin(l1) + wb * Math.Cos(p2) * Math.Sin(l2);
            double z = wa * Math.Sin(p1) + wb * Math.Sin(p2);
            return new[] { Math.Atan2(z, Math.Sqrt(x * x + y * y)) * 180 / Math.PI, Math.Atan2(y, x) * 180 / Math.PI };
        }

        /// <summary>The true course in degrees (0..360) from a to b at a ({lat, lon} in degrees).</summary>
        private static double InitialBearing(double[] a, double[] b)
        {
            double p1 = a[0] * Math.PI / 180, p2 = b[0] * Math.PI / 180, dl = (b[1] - a[1]) * Math.PI / 180;
            double course = Math.Atan2(Math.Sin(dl) * Math.Cos(p2), Math.Cos(p1) * Math.Sin(p2) - Math.Sin(p1) * Math.Cos(p2) * Math.Cos(dl));
            return (course * 180 / Math.PI + 360) % 360;
        }

        /// <summary>"N47° 27' 53.00\"" (hemisphere letter, degrees, minutes, seconds) to signed degrees.</summary>
        private static double ParseAngle(string s)
        {
            s = s.Trim();
            double sign = s.StartsWith("S", StringComparison.OrdinalIgnoreCase) || s.StartsWith("W", StringComparison.OrdinalIgnoreCase) || s.StartsWith("-") ? -1 : 1;
            double value = 0, scale = 1;
            foreach (Match n in Regex.Matches(s, @"\d+(\.\d+)?"))
            {
                value += double.Parse(n.Value, CultureInfo.InvariantCulture) / scale;
                scale *= 60;
            }
            return sign * value;
        }

        // ------------------------------------------------------------------ internals: values

        private static string Norm(string name) => (name ?? "").Trim().ToUpperInvariant();

        private static void SetNumber(SimObject o, string name, double value, string units) =>
            o.Values[Norm(name)] = new Value { Number = value, Units = units };

        private static void SetText(SimObject o, string name, string text) =>
            o.Values[Norm(name)] = new Value { Text = text ?? "" };

        private double Number(SimObject o, string name, string units)
        {
            object v = Read(o, new Datum { Name = Norm(name), Units = units, Type = SIMCONNECT_DATATYPE.FLOAT64 });
            return v is double d ? d : 0;
        }

        private static bool IsStringType(SIMCONNECT_DATATYPE t) => t == SIMCONNECT_DATATYPE.STRING64 || t == SIMCONNECT_DATATYPE.STRING256;

        /// <summary>The value of one datum for an object: a double, or a string for string datums.</summary>
        private object Read(SimObject o, Datum d)
        {
            DateTime utc = DateTime.UtcNow;
            object computed = null;
            switch (d.Name)
            {
                case "IS USER SIM":
                    computed = o.Id == SIMCONNECT_OBJECT_ID_USER ? 1.0 : 0.0;
                    break;
                case "PLANE ALT ABOVE GROUND":
                    double agl = Stored(o, "SIM ON GROUND", null) != 0 ? 0 : Math.Max(0, Stored(o, "PLANE ALTITUDE", "feet") - groundElevationFt);
                    computed = ConvertUnits(agl, "feet", d.Units);
                    break;
                case "ZULU TIME":
                    computed = Math.Floor(utc.TimeOfDay.TotalSeconds);
                    break;
                case "ZULU DAY OF YEAR":
                    computed = (double)utc.DayOfYear;
                    break;
                case "ZULU YEAR":
                    computed = (double)utc.Year;
                    break;
                case "TIME ZONE OFFSET":
                    computed = -ZoneHours(o) * 3600.0;
                    break;
                case "LOCAL DAY OF WEEK":
                    computed = (double)((int)utc.AddHours(ZoneHours(o)).DayOfWeek + 1);
                    break;
            }
            if (computed != null)
                return IsStringType(d.Type) ? Convert.ToString(computed, CultureInfo.InvariantCulture) : computed;

            if (o.Values.TryGetValue(d.Name, out Value v))
            {
                if (IsStringType(d.Type))
                    return v.Text ?? v.Number.ToString(CultureInfo.InvariantCulture);
                if (v.Text != null)
                    return double.TryParse(v.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed) ? parsed : 0.0;
                return ConvertUnits(v.Number, v.Units, d.Units);
            }
            switch (d.Name)
            {
                case "WING SPAN": return ConvertUnits(100, "feet", d.Units);
                case "DESIGN SPEED VC": return ConvertUnits(120, "knots", d.Units);
                case "AMBIENT TEMPERATURE": return 15.0;
                case "AMBIENT VISIBILITY": return ConvertUnits(10000, "meters", d.Units);
            }
            return IsStringType(d.Type) ? (object)"" : 0.0;
        }

        private static double Stored(SimObject o, string name, string units)
        {
            if (!o.Values.TryGetValue(name, out Value v) || v.Text != null) return 0;
            return ConvertUnits(v.Number, v.Units, units);
        }

        private static double ZoneHours(SimObject o) => Math.Round(Stored(o, "PLANE LONGITUDE", "degrees") / 15.0);

        /// <summary>Stores one written value under the datum's name, in the datum's units.</summary>
        private void Write(SimObject o, Datum d, object value)
        {
            if (IsStringType(d.Type) || value is string)
            {
                o.Values[d.Name] = new Value { Text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "" };
                return;
            }
            double n = ToDouble(value);
            if (d.Name == "PLANE ALT ABOVE GROUND")
            {
                SetNumber(o, "PLANE ALTITUDE", groundElevationFt + ConvertUnits(n, d.Units, "feet"), "feet");
                return;
            }
            o.Values[d.Name] = new Value { Number = n, Units = d.Units };
        }

        /// <summary>Fills a data reply: dwData[0] is the registered struct filled field by field, in order, from
        /// the definition's datums; without a registered struct dwData holds one value per datum.</summary>
        private void Fill(SIMCONNECT_RECV_SIMOBJECT_DATA reply, uint requestId, uint defineId, SimObject o, uint entry, uint outOf)
        {
            reply.dwRequestID = requestId;
            reply.dwObjectID = o.Id;
            reply.dwDefineID = defineId;
            reply.dwentrynumber = entry;
            reply.dwoutof = outOf;
            definitions.TryGetValue(defineId, out List<Datum> defs);
            defs = defs ?? new List<Datum>();
            if (!structs.TryGetValue(defineId, out Type t))
            {
                reply.dwData = defs.Select(d => Read(o, d)).ToArray();
                return;
            }
            object box = Activator.CreateInstance(t);
            FieldInfo[] fields = Fields(t);
            for (int i = 0; i < Math.Min(fields.Length, defs.Count); i++)
            {
                object raw = Read(o, defs[i]);
                if (raw is string s)
                {
                    int max = defs[i].Type == SIMCONNECT_DATATYPE.STRING64 ? 63 : defs[i].Type == SIMCONNECT_DATATYPE.STRING256 ? 255 : int.MaxValue;
                    if (s.Length > max) raw = s.Substring(0, max);
                }
                fields[i].SetValue(box, ToFieldType(raw, fields[i].FieldType));
            }
            reply.dwData = new[] { box };
        }

        private static FieldInfo[] Fields(Type t) =>
            t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(f => f.MetadataToken).ToArray();

        private static List<object> FieldValues(object box) => Fields(box.GetType()).Select(f => f.GetValue(box)).ToList();

        private static bool IsScalar(object v) => v is string || v is decimal || v.GetType().IsPrimitive || v.GetType().IsEnum;

        private static double ToDouble(object v)
        {
            try
            {
                if (v == null) return 0;
                if (v is bool b) return b ? 1 : 0;
                if (v is string s) return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double p) ? p : 0;
                if (v is Enum) return Convert.ToDouble(Convert.ChangeType(v, Enum.GetUnderlyingType(v.GetType()), CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                return Convert.ToDouble(v, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        private static object ToFieldType(object raw, Type ft)
        {
            if (ft == typeof(string)) return raw as string ?? Convert.ToString(raw, CultureInfo.InvariantCulture);
            double d = ToDouble(raw);
            if (double.IsNaN(d) || double.IsInfinity(d)) d = 0;
            if (ft == typeof(double)) return d;
            if (ft == typeof(float)) return (float)d;
            if (ft == typeof(decimal)) return (decimal)Math.Max((double)decimal.MinValue, Math.Min((double)decimal.MaxValue, d));
            if (ft == typeof(bool)) return d != 0;
            double w = Math.Truncate(d);
            if (ft.IsEnum) return Enum.ToObject(ft, (long)Clamp(w, long.MinValue, long.MaxValue));
            if (ft == typeof(long)) return (long)Clamp(w, long.MinValue, long.MaxValue);
            if (ft == typeof(ulong)) return (ulong)Clamp(w, 0, ulong.MaxValue);
            if (ft == typeof(int)) return (int)Clamp(w, int.MinValue, int.MaxValue);
            if (ft == typeof(uint)) return (uint)Clamp(w, 0, uint.MaxValue);
            if (ft == typeof(short)) return (short)Clamp(w, short.MinValue, short.MaxValue);
            if (ft == typeof(ushort)) return (ushort)Clamp(w, 0, ushort.MaxValue);
            if (ft == typeof(byte)) return (byte)Clamp(w, 0, byte.MaxValue);
            if (ft == typeof(sbyte)) return (sbyte)Clamp(w, sbyte.MinValue, sbyte.MaxValue);
            return ft.IsValueType ? Activator.CreateInstance(ft) : null;
        }

        private static double Clamp(double v, double min, double max) => v < min ? min : v > max ? max : v;

        private static bool Unit(string units, out string dimension, out double toBase)
        {
            dimension = null;
            toBase = 1;
            switch ((units ?? "").Trim().ToLowerInvariant())
            {
                case "radian": case "radians": dimension = "angle"; toBase = 1; break;
                case "degree": case "degrees": dimension = "angle"; toBase = Math.PI / 180.0; break;
                case "foot": case "feet": case "ft": dimension = "length"; toBase = 0.3048; break;
                case "meter": case "meters": case "metre": case "metres": case "m": dimension = "length"; toBase = 1; break;
                case "kilometer": case "kilometers": case "km": dimension = "length"; toBase = 1000; break;
                case "nautical mile": case "nautical miles": case "nmile": case "nmiles": dimension = "length"; toBase = 1852; break;
                case "knot": case "knots": case "kt": case "kts": dimension = "speed"; toBase = 1852.0 / 3600.0; break;
                case "feet per second": case "ft/s": dimension = "speed"; toBase = 0.3048; break;
                case "feet per minute": case "ft/min": dimension = "speed"; toBase = 0.3048 / 60.0; break;
                case "meters per second": case "m/s": dimension = "speed"; toBase = 1; break;
                case "kilometers per hour": case "km/h": dimension = "speed"; toBase = 1 / 3.6; break;
                default: return false;
            }
            return true;
        }

        private static double ConvertUnits(double value, string from, string to)
        {
            if (!Unit(from, out string a, out double fa) || !Unit(to, out string b, out double fb) || a != b) return value;
            return value * fa / fb;
        }

        private static double DistanceMeters(double lat1, double lon1, double lat2, double lon2)
        {
            const double R = 6371000.0;
            double p1 = lat1 * Math.PI / 180, p2 = lat2 * Math.PI / 180;
            double dp = p2 - p1, dl = (lon2 - lon1) * Math.PI / 180;
            double h = Math.Sin(dp / 2) * Math.Sin(dp / 2) + Math.Cos(p1) * Math.Cos(p2) * Math.Sin(dl / 2) * Math.Sin(dl / 2);
            return 2 * R * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }

        // ------------------------------------------------------------------ internals: ids and call log

        /// <summary>The numeric value of a client-side id enum.</summary>
        private static uint Id(Enum e)
        {
            if (e == null) return 0;
            object raw = Convert.ChangeType(e, Enum.GetUnderlyingType(e.GetType()), CultureInfo.InvariantCulture);
            return raw is ulong ul ? unchecked((uint)ul) : unchecked((uint)Convert.ToInt64(raw, CultureInfo.InvariantCulture));
        }

        private static double EnvNumber(string name, double fallback)
        {
            string s = Environment.GetEnvironmentVariable(name);
            return s != null && double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : fallback;
        }

        private static void Log(string method, params object[] args)
        {
            StandIn.Add(method + "(" + string.Join(", ", args.Select(Format)) + ")");
        }

        private static string Format(object a)
        {
            switch (a)
            {
                case null: return "null";
                case string s: return "\"" + s + "\"";
                case Enum e: return e.ToString();
                case IntPtr p: return "0x" + p.ToString("x");
                case IFormattable f when a.GetType().IsPrimitive: return f.ToString(null, CultureInfo.InvariantCulture);
                case Array arr: return "[" + string.Join(", ", arr.Cast<object>().Select(Format)) + "]";
            }
            Type t = a.GetType();
            if (t.IsValueType && !t.IsPrimitive)
            {
                var sb = new StringBuilder("{");
                foreach (FieldInfo f in Fields(t))
                    sb.Append(sb.Length > 1 ? " " : "").Append(f.Name).Append('=').Append(Format(f.GetValue(a)));
                return sb.Append('}').ToString();
            }
            return a.ToString();
        }
    }
}
