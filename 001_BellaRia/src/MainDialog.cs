/*
 * Prepares a SimConnect session for use by the dialog: it attaches handlers for the simulator's
 * messages, subscribes to simulator system events, maps the client event IDs the program can send,
 * and builds the data definitions that tie simulator variables to managed structs. All of it runs
 * in one pass inside initDataRequest, against the shared simconnect connection. Later requests
 * made with the DEFINITIONS IDs come back through the two sim-object data handlers, already
 * marshalled into the registered struct types. Client events transmitted with the EVENTS IDs reach
 * the simulator under the sim event names mapped here. Any COM failure stops the setup where it
 * happens and only logs the message.
 */
using Microsoft.FlightSimulator.SimConnect;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BellaRia
{
    public partial class MainDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Must run once for each SimConnect instance, after the connection exists. Each += adds
        /// another delegate, and each AddToDataDefinition appends another field, so running it
        /// again on the same connection would invoke every handler twice and lengthen every
        /// definition. If simconnect is null, the first member access throws
        /// NullReferenceException. That is not a COMException, so it escapes the catch below and
        /// reaches the caller.
        /// </summary>
        private void initDataRequest()
        {
            // This sits outside the try, so the flag is cleared even when the registration below
            // fails partway.
            SimPaused = false;
            // Every step shares this one try. A COMException from any call skips all later
            // subscriptions, mappings and definitions, which leaves the connection only partly
            // configured.
            try
            {
                // listen to connect and quit msgs
                simconnect.OnRecvOpen += new SimConnect.RecvOpenEventHandler(simconnect_OnRecvOpen);
                // The managed SimConnect client raises these events from inside ReceiveMessage.
                // Attaching handlers in any order within this method therefore loses no messages,
                // as long as message pumping starts only after it returns.
                simconnect.OnRecvQuit += new SimConnect.RecvQuitEventHandler(simconnect_OnRecvQuit);
                // Receives the replies to RequestSystemState calls, matched by their request ID.
                simconnect.OnRecvSystemState += new SimConnect.RecvSystemStateEventHandler(simconnect_OnRecvSystemState);

                // listen to exceptions
                simconnect.OnRecvException += new SimConnect.RecvExceptionEventHandler(simconnect_OnRecvException);

                // catch a simobject data request
                simconnect.OnRecvSimobjectDataBytype += new SimConnect.RecvSimobjectDataBytypeEventHandler(simconnect_OnRecvSimobjectDataBytype);

                // Subscribe system events (Defined in enum EVENTS)
                simconnect.SubscribeToSystemEvent(EVENTS.PAUSE, "Pause");
                // Each subscribed system event is reported with the EVENTS value passed here as
                // its ID. That value is how the shared OnRecvEvent handler tells Pause, Crashed
                // and SimStart apart.
                simconnect.SubscribeToSystemEvent(EVENTS.CRASHED, "Crashed");
                simconnect.SubscribeToSystemEvent(EVENTS.SIMSTART, "SimStart");

                // Attaching OnRecvEvent after the first subscriptions is harmless, because nothing
                // is dispatched until messages are received. This handler gets the plain system
                // events subscribed above.
                simconnect.SubscribeToSystemEvent(EVENTS.POS_CHANGE, "PositionChanged");
                simconnect.OnRecvEvent += new SimConnect.RecvEventEventHandler(simconnect_OnRecvEvent);

                // ObjectAdded and ObjectRemoved do not arrive through OnRecvEvent. They come as
                // object add/remove messages that carry the object ID and its type, so they need
                // the dedicated handler attached just below.
                simconnect.SubscribeToSystemEvent(EVENTS.ADDED_OBJECT, "ObjectAdded");
                simconnect.SubscribeToSystemEvent(EVENTS.REMOVED_OBJECT, "ObjectRemoved");

                simconnect.OnRecvEventObjectAddremove += new SimConnect.RecvEventObjectAddremoveEventHandler(simconnect_OnRecvEventObjectAddremove);
                // AircraftLoaded is a filename event: its payload is the path of the loaded
                // aircraft file. That is why it is delivered to OnRecvEventFilename and not to
                // OnRecvEvent.
                simconnect.OnRecvEventFilename += new SimConnect.RecvEventFilenameEventHandler(simconnect_OnRecvEventFilename);

                simconnect.SubscribeToSystemEvent(EVENTS.AIRCRAFT_LOADED, "AircraftLoaded");
                // Receives the object IDs the simulator assigns in answer to AI object creation
                // requests, matched by request ID.
                simconnect.OnRecvAssignedObjectId += new SimConnect.RecvAssignedObjectIdEventHandler(simconnect_OnRecvAssignedObjectId);
                // Receives the airport lists returned by facilities requests.
                simconnect.OnRecvAirportList += new SimConnect.RecvAirportListEventHandler(Simconnect_OnRecvAirportList);

                // map view events
                simconnect.MapClientEventToSimEvent(EVENTS.VIEW_MODE, "VIEW_MODE");
                // Each client event is mapped first and then added to a notification group. The
                // mapping alone lets the EVENTS value be transmitted to the simulator. The false
                // argument makes the event non-maskable, so other clients still see it when it
                // fires.
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.VIEW_MODE, false);
                simconnect.MapClientEventToSimEvent(EVENTS.VIEW_VIRTUAL_COCKPIT_FORWARD, "VIEW_VIRTUAL_COCKPIT_FORWARD");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.VIEW_VIRTUAL_COCKPIT_FORWARD, false);
                simconnect.MapClientEventToSimEvent(EVENTS.VIEW_COCKPIT_FORWARD, "VIEW_COCKPIT_FORWARD");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.VIEW_COCKPIT_FORWARD, false);
                simconnect.MapClientEventToSimEvent(EVENTS.VIEW_RESET, "VIEW_RESET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.VIEW_RESET, false);
                simconnect.MapClientEventToSimEvent(EVENTS.PREV_SUB_VIEW, "PREV_SUB_VIEW");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.PREV_SUB_VIEW, false);
                simconnect.MapClientEventToSimEvent(EVENTS.NEXT_SUB_VIEW, "NEXT_SUB_VIEW");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.NEXT_SUB_VIEW, false);
                simconnect.MapClientEventToSimEvent(EVENTS.MOUSE_LOOK_TOGGLE, "MOUSE_LOOK_TOGGLE");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.MOUSE_LOOK_TOGGLE, false);
                simconnect.MapClientEventToSimEvent(EVENTS.PAN_LEFT, "PAN_LEFT");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.PAN_LEFT, false);
                simconnect.MapClientEventToSimEvent(EVENTS.PAN_RIGHT, "PAN_RIGHT");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.PAN_RIGHT, false);
                simconnect.MapClientEventToSimEvent(EVENTS.PAN_UP, "PAN_UP");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.PAN_UP, false);
                simconnect.MapClientEventToSimEvent(EVENTS.PAN_DOWN, "PAN_DOWN");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.PAN_DOWN, false);

                // Gear, spoilers and brakes share GROUP_SYSTEMS with the power, engine, door and
                // lighting events further down. Only view, freeze, slew and time events get groups
                // of their own.
                simconnect.MapClientEventToSimEvent(EVENTS.GEAR_UP, "GEAR_UP");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.GEAR_UP, false);
                simconnect.MapClientEventToSimEvent(EVENTS.GEAR_DOWN, "GEAR_DOWN");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.GEAR_DOWN, false);
                simconnect.MapClientEventToSimEvent(EVENTS.SPOILERS_SET, "SPOILERS_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.SPOILERS_SET, false);
                // The client ID and the sim event name differ here: transmitting EVENTS.BRAKES
                // fires PARKING_BRAKES. A search for the sim event name will not find the code
                // that sends it.
                simconnect.MapClientEventToSimEvent(EVENTS.BRAKES, "PARKING_BRAKES");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.BRAKES, false);

                // FREEZE events, these apply to current aircraft AND current camera mode!
                simconnect.MapClientEventToSimEvent(EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, "FREEZE_LATITUDE_LONGITUDE_TOGGLE");
                // These sim events toggle. Each transmission flips the current freeze state, so
                // sending the same event twice returns it to where it started.
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_FREEZE, EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, false);
                simconnect.MapClientEventToSimEvent(EVENTS.FREEZE_ALTITUDE_TOGGLE, "FREEZE_ALTITUDE_TOGGLE");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_FREEZE, EVENTS.FREEZE_ALTITUDE_TOGGLE, false);
                simconnect.MapClientEventToSimEvent(EVENTS.FREEZE_ATTITUDE_TOGGLE, "FREEZE_ATTITUDE_TOGGLE");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_FREEZE, EVENTS.FREEZE_ATTITUDE_TOGGLE, false);

                // SLEW events, these NEED slew mode!
                simconnect.MapClientEventToSimEvent(EVENTS.SLEW_ON, "SLEW_ON");
                // Slew is switched with two separate events, not with a toggle, so the sender
                // picks the resulting state explicitly.
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SLEW, EVENTS.SLEW_ON, false);
                simconnect.MapClientEventToSimEvent(EVENTS.SLEW_OFF, "SLEW_OFF");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SLEW, EVENTS.SLEW_OFF, false);
                // The AXIS_SLEW_*_SET events carry their magnitude in the event data value passed
                // when transmitted, so one mapping serves every rate.
                simconnect.MapClientEventToSimEvent(EVENTS.AXIS_SLEW_AHEAD_SET, "AXIS_SLEW_AHEAD_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SLEW, EVENTS.AXIS_SLEW_AHEAD_SET, false);
                simconnect.MapClientEventToSimEvent(EVENTS.AXIS_SLEW_SIDEWAYS_SET, "AXIS_SLEW_SIDEWAYS_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SLEW, EVENTS.AXIS_SLEW_SIDEWAYS_SET, false);
                simconnect.MapClientEventToSimEvent(EVENTS.AXIS_SLEW_HEADING_SET, "AXIS_SLEW_HEADING_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SLEW, EVENTS.AXIS_SLEW_HEADING_SET, false);
                simconnect.MapClientEventToSimEvent(EVENTS.AXIS_SLEW_ALT_SET, "AXIS_SLEW_ALT_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SLEW, EVENTS.AXIS_SLEW_ALT_SET, false);
                simconnect.MapClientEventToSimEvent(EVENTS.AXIS_SLEW_BANK_SET, "AXIS_SLEW_BANK_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SLEW, EVENTS.AXIS_SLEW_BANK_SET, false);
                simconnect.MapClientEventToSimEvent(EVENTS.AXIS_SLEW_PITCH_SET, "AXIS_SLEW_PITCH_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SLEW, EVENTS.AXIS_SLEW_PITCH_SET, false);

                // System events
                simconnect.MapClientEventToSimEvent(EVENTS.TOGGLE_MASTER_BATTERY_ALTERNATOR, "TOGGLE_MASTER_BATTERY_ALTERNATOR");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.TOGGLE_MASTER_BATTERY_ALTERNATOR, false);
                // Renamed mappings: EVENTS.ENGINE_START fires ENGINE_AUTO_START, and
                // EVENTS.ENGINE_STOP fires ENGINE_AUTO_SHUTDOWN.
                simconnect.MapClientEventToSimEvent(EVENTS.ENGINE_START, "ENGINE_AUTO_START");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.ENGINE_START, false);
                simconnect.MapClientEventToSimEvent(EVENTS.ENGINE_STOP, "ENGINE_AUTO_SHUTDOWN");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.ENGINE_STOP, false);
                // EVENTS.REQUEST_JETWAY fires TOGGLE_JETWAY, so each transmission toggles the
                // jetway and does not only request it.
                simconnect.MapClientEventToSimEvent(EVENTS.REQUEST_JETWAY, "TOGGLE_JETWAY");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.REQUEST_JETWAY, false);
                simconnect.MapClientEventToSimEvent(EVENTS.TOGGLE_AIRCRAFT_EXIT, "TOGGLE_AIRCRAFT_EXIT");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.TOGGLE_AIRCRAFT_EXIT, false);

                // Lighting Events
                simconnect.MapClientEventToSimEvent(EVENTS.STROBE_TOGGLE, "STROBES_TOGGLE");
                // The client ID is singular, but the mapped sim event name is STROBES_TOGGLE. The
                // landing, beacon, nav and taxi entries below are likewise mapped to names that
                // differ from their IDs.
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.STROBE_TOGGLE, false);
                simconnect.MapClientEventToSimEvent(EVENTS.LANDING_TOGGLE, "LANDING_LIGHTS_TOGGLE");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.LANDING_TOGGLE, false);
                simconnect.MapClientEventToSimEvent(EVENTS.BEACON_TOGGLE, "TOGGLE_BEACON_LIGHTS");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.BEACON_TOGGLE, false);
                simconnect.MapClientEventToSimEvent(EVENTS.NAV_TOGGLE, "TOGGLE_NAV_LIGHTS");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.NAV_TOGGLE, false);
                simconnect.MapClientEventToSimEvent(EVENTS.TAXI_TOGGLE, "TOGGLE_TAXI_LIGHTS");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.TAXI_TOGGLE, false);

                // Time Events
                simconnect.MapClientEventToSimEvent(EVENTS.ZULU_YEAR_SET, "ZULU_YEAR_SET");
                // The ZULU_*_SET events take the new value as event data. Grouping them separately
                // keeps the time controls apart from the systems group.
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_TIME, EVENTS.ZULU_YEAR_SET, false);
                simconnect.MapClientEventToSimEvent(EVENTS.ZULU_DAY_SET, "ZULU_DAY_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_TIME, EVENTS.ZULU_DAY_SET, false);
                simconnect.MapClientEventToSimEvent(EVENTS.ZULU_HOURS_SET, "ZULU_HOURS_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_TIME, EVENTS.ZULU_HOURS_SET, false);
                simconnect.MapClientEventToSimEvent(EVENTS.ZULU_MINUTES_SET, "ZULU_MINUTES_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_TIME, EVENTS.ZULU_MINUTES_SET, false);

                // Define the data structure
                // Important to get the order of the structure correct!!
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // Every AddToDataDefinition call appends one field, in call order, and the
                // registered struct must declare a member of matching type for each one. This
                // definition has 26 entries, all of them 8-byte FLOAT64 or INT64, so one sample is
                // 208 bytes. The simulator converts each value to the unit requested, so the
                // "DEGREES" attitude variables arrive here in radians.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "PLANE ALT ABOVE GROUND", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "PLANE PITCH DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "PLANE BANK DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "PLANE HEADING DEGREES TRUE", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "GROUND VELOCITY", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "AIRSPEED INDICATED", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "VERTICAL SPEED", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "VELOCITY BODY X", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "VELOCITY BODY Y", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "VELOCITY BODY Z", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "AMBIENT WIND VELOCITY", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // Temperature is requested in Celsius and visibility in meters, unlike the feet
                // and knots used above. Consumers of these fields must not mix the units.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "AMBIENT TEMPERATURE", "Celsius", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "AMBIENT VISIBILITY", "Meters", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // From here the entries switch to INT64, so the matching struct members must be
                // 64-bit integers. Each of the two AMBIENT PRECIP STATE calls adds its own field,
                // which means the struct needs two consecutive members for it.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "AMBIENT PRECIP STATE", "Mask", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "AMBIENT PRECIP STATE", "Mask", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "LOCAL DAY OF WEEK", "number", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // Requested as INT64, these percentages arrive as whole numbers. AC_COMBUSTION
                // below asks for GENERAL ENG COMBUSTION:1 as FLOAT64 instead.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "GENERAL ENG COMBUSTION:1", "Percent", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "GENERAL ENG THROTTLE LEVER POSITION:1", "Percent", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "FLAPS HANDLE INDEX", "Number", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "TURB ENG AFTERBURNER:1", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // A FLOAT64 placed between INT64 fields. Since both types are 8 bytes, the offsets
                // stay on 8-byte steps, but the member type at this position must still be double.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "GEAR TOTAL PCT EXTENDED", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "IS GEAR RETRACTABLE", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "SIM ON GROUND", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // Tells the managed wrapper to marshal data received for AC_POSITIONSTRUCT into
                // acPositionStruct. If the struct's member order or types differ from the 26 calls
                // above, values land in the wrong fields with no error raised.
                simconnect.RegisterDataDefineStruct<acPositionStruct>(DEFINITIONS.AC_POSITIONSTRUCT);

                // AI_DATASTRUCT starts with three INT64 values (ETD, ETA, user flag). Then come 27
                // FLOAT64 or INT64 values, one INT32 and nine strings, so its struct layout shares
                // nothing with acPositionStruct even where the variable names repeat.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI TRAFFIC ETD", "seconds", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI TRAFFIC ETA", "seconds", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "IS USER SIM", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "PLANE ALT ABOVE GROUND", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "GROUND VELOCITY", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "PLANE PITCH DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "PLANE BANK DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "PLANE HEADING DEGREES TRUE", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "VELOCITY BODY X", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "VELOCITY BODY Y", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "VELOCITY BODY Z", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AIRSPEED INDICATED", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "VERTICAL SPEED", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // DESIGN SPEED VC appears only in this definition. It is an aircraft design
                // figure, not a live speed.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "DESIGN SPEED VC", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "GENERAL ENG COMBUSTION:1", "Percent", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "GENERAL ENG THROTTLE LEVER POSITION:1", "Percent", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "FLAPS HANDLE INDEX", "Number", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "TURB ENG AFTERBURNER:1", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "GEAR TOTAL PCT EXTENDED", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "IS GEAR RETRACTABLE", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "SIM ON GROUND", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // The wing span and pushback contact points are given in feet, and static pitch in
                // radians. These are fixed aircraft geometry values, returned alongside the live
                // state.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "WING SPAN", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "PUSHBACK CONTACTX", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "PUSHBACK CONTACTY", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "PUSHBACK CONTACTZ", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "STATIC CG TO GROUND", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "STATIC PITCH", "Radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // The only INT32 in this definition. It takes 4 bytes where its neighbours take 8,
                // so the struct member must be a 32-bit int or every later field shifts.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI CURRENT WAYPOINT", "Number", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // String variables pass null for units and use fixed-length types. TITLE takes 256
                // characters and the eight string entries after it take 64 each, so the struct
                // members need matching fixed sizes.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "TITLE", null, SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "ATC AIRLINE", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "ATC MODEL", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "ATC ID", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "ATC TYPE", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "ATC FLIGHT NUMBER", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI TRAFFIC STATE", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI TRAFFIC FROMAIRPORT", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI TRAFFIC TOAIRPORT", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // Binds every entry above, in order, to aiDataStruct.
                simconnect.RegisterDataDefineStruct<aiDataStruct>(DEFINITIONS.AI_DATASTRUCT);

                // just create a special struct for just the name we need now, that is separate from the struct used to check which plane is which
                simconnect.AddToDataDefinition(DEFINITIONS.ACNAME, "ATC ID", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.ACNAME, "ATC AIRLINE", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.ACNAME, "ATC FLIGHT NUMBER", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.RegisterDataDefineStruct<nameStruct>(DEFINITIONS.ACNAME);

                // Unlike AI_DATASTRUCT, this definition puts its strings first: two of 256
                // characters and three of 64. Then come five FLOAT64 values and an INT64, so
                // checkObjectStruct must follow that order.
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "TITLE", null, SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "CATEGORY", null, SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "ATC ID", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "AI TRAFFIC FROMAIRPORT", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "AI TRAFFIC STATE", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "PLANE ALT ABOVE GROUND", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "WING SPAN", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "PUSHBACK CONTACTX", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // The user flag is the last field here, while in AI_DATASTRUCT it is the third.
                // The two structs cannot share field positions.
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "IS USER SIM", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.RegisterDataDefineStruct<checkObjectStruct>(DEFINITIONS.CHECK_OBJECT);

                // A single WAYPOINT-typed entry holds the whole waypoint list. No struct is
                // registered for this definition in this method.
                simconnect.AddToDataDefinition(DEFINITIONS.AIWAYPOINTS, "AI WAYPOINT LIST", "number", SIMCONNECT_DATATYPE.WAYPOINT, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                simconnect.AddToDataDefinition(DEFINITIONS.AC_DATA, "TITLE", null, SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_DATA, "CATEGORY", null, SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // Only the title and category strings, each 256 characters.
                simconnect.RegisterDataDefineStruct<acStruct>(DEFINITIONS.AC_DATA);

                simconnect.AddToDataDefinition(DEFINITIONS.AC_HEADING, "PLANE HEADING DEGREES TRUE", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // A one-field definition holding the true heading in radians.
                simconnect.RegisterDataDefineStruct<acHeadingStruct>(DEFINITIONS.AC_HEADING);

                // Four exits, indices 0 to 3, each as an open percentage in FLOAT64. exitStruct
                // needs four doubles in index order.
                simconnect.AddToDataDefinition(DEFINITIONS.EXITSTRUCT, "EXIT OPEN:0", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.EXITSTRUCT, "EXIT OPEN:1", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.EXITSTRUCT, "EXIT OPEN:2", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.EXITSTRUCT, "EXIT OPEN:3", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.RegisterDataDefineStruct<exitStruct>(DEFINITIONS.EXITSTRUCT);

                // Five entries: four FLOAT64 values, then SIM ON GROUND as INT64 at byte offset
                // 32.
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT, "PLANE HEADING DEGREES TRUE", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT, "SIM ON GROUND", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.RegisterDataDefineStruct<repositionStruct>(DEFINITIONS.REPOSITION_STRUCT);

                // Same first four fields as REPOSITION_STRUCT, then pitch and bank. That pushes
                // SIM ON GROUND to byte offset 48, so a repositionStruct cannot be read as this
                // type or the reverse.
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT_PBH, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT_PBH, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT_PBH, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT_PBH, "PLANE HEADING DEGREES TRUE", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT_PBH, "PLANE PITCH DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT_PBH, "PLANE BANK DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT_PBH, "SIM ON GROUND", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.RegisterDataDefineStruct<repositionStructPbh>(DEFINITIONS.REPOSITION_STRUCT_PBH);

                // Latitude, longitude, height above ground and the on-ground flag: three doubles
                // followed by one 64-bit integer.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_LLAGLSTRUCT, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_LLAGLSTRUCT, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_LLAGLSTRUCT, "PLANE ALT ABOVE GROUND", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_LLAGLSTRUCT, "SIM ON GROUND", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.RegisterDataDefineStruct<acLLAGLStruct>(DEFINITIONS.AC_LLAGLSTRUCT);

                // Latitude, longitude and altitude above sea level, three doubles.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_LLASTRUCT, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_LLASTRUCT, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_LLASTRUCT, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.RegisterDataDefineStruct<acLLAStruct>(DEFINITIONS.AC_LLASTRUCT);

                // The order here is pitch, bank, heading. REPOSITION_STRUCT_PBH puts heading
                // before pitch, so each struct's member order must follow its own definition.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_PBHSTRUCT, "PLANE PITCH DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_PBHSTRUCT, "PLANE BANK DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_PBHSTRUCT, "PLANE HEADING DEGREES TRUE", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.RegisterDataDefineStruct<acPBHStruct>(DEFINITIONS.AC_PBHSTRUCT);

                // Time
                simconnect.AddToDataDefinition(DEFINITIONS.TIMEDATA, "ZULU TIME", "seconds", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // Field sizes are mixed: ZULU TIME, day of year and year are INT32 (ZULU TIME in
                // seconds tops out at 86400 and fits easily), and TIME ZONE OFFSET is INT64.
                // timeStruct therefore needs three ints followed by a long.
                simconnect.AddToDataDefinition(DEFINITIONS.TIMEDATA, "ZULU DAY OF YEAR", "Number", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.TIMEDATA, "ZULU YEAR", "Number", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.TIMEDATA, "TIME ZONE OFFSET", "seconds", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.RegisterDataDefineStruct<timeStruct>(DEFINITIONS.TIMEDATA);

                // Define combustion structure
                simconnect.AddToDataDefinition(DEFINITIONS.AC_COMBUSTION, "GENERAL ENG COMBUSTION:1", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // Both values are FLOAT64 percentages for engine and rotor index 1.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_COMBUSTION, "ROTOR RPM PCT:1", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // After this registration, the handler attached next receives replies to
                // per-object data requests. Replies to requests by object type go to the ByType
                // handler attached near the top.
                simconnect.RegisterDataDefineStruct<combustionStruct>(DEFINITIONS.AC_COMBUSTION);

                // catch a simobject data request
                simconnect.OnRecvSimobjectData += new SimConnect.RecvSimobjectDataEventHandler(simconnect_OnRecvSimobjectData);
            }
            catch (COMException ex)
            {
                // The exception is only logged and not rethrown, so the caller returns normally
                // even when setup stopped partway.
                profile.logIt(ex.Message);
            }

        }
    }
}
