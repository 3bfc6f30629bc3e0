/*
 * Sets up a Prepar3D SimConnect session for MainDialog in one pass. initDataRequest attaches the
 * dialog's receive handlers and subscribes to simulator system events. It maps client event IDs to
 * named sim events inside notification groups, and it declares the data definitions that later
 * requests read and marshal into struct types. Everything is bound to the single simconnect
 * connection field, so this must run after that connection exists and before messages are received
 * or requests use these IDs. Each definition's field order and types form a contract with its
 * registered struct.
 */
using LockheedMartin.Prepar3D.SimConnect;
using System.Data.SQLite;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BellaRia
{
    public partial class MainDialog : Form
    {
        /// <summary>
        /// Runs once per connection. Each C# += adds another delegate and each AddToDataDefinition
        /// appends another slot, so a second call on the same simconnect would make every handler
        /// fire twice and grow each definition past its struct layout. simconnect must be non-null,
        /// because a NullReferenceException is not caught by the COMException handler below.
        /// </summary>
        private void initDataRequest()
        {
            // Resets the pause flag to unpaused for the new session; nothing in this method sets
            // it again.
            SimPaused = false;
            // A single try block covers every registration. If any call throws a COMException, the
            // remaining subscriptions, mappings and definitions are skipped, while those made
            // before the failure stay in place on the connection.
            try
            {

                // listen to connect and quit msgs
                simconnect.OnRecvOpen += new SimConnect.RecvOpenEventHandler(simconnect_OnRecvOpen);
                // Together with the open handler above, this handler is called only when
                // SimConnect messages are received and dispatched. Attaching both here, before any
                // request goes out, is what lets the first replies reach them.
                simconnect.OnRecvQuit += new SimConnect.RecvQuitEventHandler(simconnect_OnRecvQuit);
                // Receives replies to system-state requests made elsewhere on this connection;
                // nothing in this method requests a state itself.
                simconnect.OnRecvSystemState += new SimConnect.RecvSystemStateEventHandler(simconnect_OnRecvSystemState);

                // listen to exceptions
                simconnect.OnRecvException += new SimConnect.RecvExceptionEventHandler(simconnect_OnRecvException);

                //// listen to events            
                simconnect.OnRecvSimobjectDataBytype += new SimConnect.RecvSimobjectDataBytypeEventHandler(simconnect_OnRecvSimobjectDataBytype);

                // sim events
                simconnect.SubscribeToSystemEvent(EVENTS.PAUSE, "Pause");
                // Each SubscribeToSystemEvent ties an EVENTS id to a simulator system event name.
                // The string must match the simulator's name exactly, while the id is only this
                // client's label. Pause, Crashed, SimStart and PositionChanged notifications all
                // come back through the single OnRecvEvent handler attached below, which tells
                // them apart by that id.
                simconnect.SubscribeToSystemEvent(EVENTS.CRASHED, "Crashed");
                simconnect.SubscribeToSystemEvent(EVENTS.SIMSTART, "SimStart");
                simconnect.SubscribeToSystemEvent(EVENTS.POS_CHANGE, "PositionChanged");
                // Besides the four system events above, this handler also receives the client
                // events that are added to notification groups further down, whenever the
                // simulator fires them. That means it sees view, systems, freeze, slew and time
                // events as well.
                simconnect.OnRecvEvent += new SimConnect.RecvEventEventHandler(simconnect_OnRecvEvent);
                // object events
                simconnect.SubscribeToSystemEvent(EVENTS.ADDED_OBJECT, "ObjectAdded");
                // ObjectAdded and ObjectRemoved do not arrive through OnRecvEvent. They come
                // through the add/remove handler on the next line, which also carries the affected
                // object's ID and object type.
                simconnect.SubscribeToSystemEvent(EVENTS.REMOVED_OBJECT, "ObjectRemoved");
                simconnect.OnRecvEventObjectAddremove += new SimConnect.RecvEventObjectAddremoveEventHandler(simconnect_OnRecvEventObjectAddremove);
                // Traffic settings, like the airport list and assigned object IDs below, are
                // replies to requests issued elsewhere. These handlers only need to be attached
                // before those replies are dispatched.
                simconnect.OnRecvTrafficSettings += new SimConnect.RecvTrafficSettingsEventHandler(simconnect_OnRecvTrafficSettings);
                // The AircraftLoaded system event subscribed on the next line reports the loaded
                // aircraft's file name, so its notification arrives through this filename handler
                // rather than OnRecvEvent. Attaching the handler one line before the subscription
                // is harmless, because nothing is dispatched until messages are received.
                simconnect.OnRecvEventFilename += new SimConnect.RecvEventFilenameEventHandler(simconnect_OnRecvEventFilename);
                simconnect.SubscribeToSystemEvent(EVENTS.AIRCRAFT_LOADED, "AircraftLoaded");
                // Delivers the object ID that the simulator assigns when an AI object is created
                // by a request on this connection, matched back to that request by its request ID.
                simconnect.OnRecvAssignedObjectId += new SimConnect.RecvAssignedObjectIdEventHandler(simconnect_OnRecvAssignedObjectId);
                simconnect.OnRecvAirportList += new SimConnect.RecvAirportListEventHandler(Simconnect_OnRecvAirportList);

                 // clients events
                 simconnect.MapClientEventToSimEvent(EVENTS.VIEW_MODE, "VIEW_MODE");
                 // Every client event is first mapped to a sim event name and then placed in a
                 // notification group, so this client is told when the event fires. The false
                 // argument marks the event non-maskable: this client observes it but cannot hide
                 // it from others. An EVENTS id can be mapped only once per connection.
                 simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.VIEW_MODE, false);

                 // View events share GROUP_VIEW. The EVENTS ids are this client's own names, and
                 // the quoted strings are what the simulator actually acts on when an id is
                 // transmitted.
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

                 // MOUSE_LOOK_TOGGLE and the four PAN events below complete the view group; no
                 // mapping after PAN_DOWN adds anything to GROUP_VIEW.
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

                 
                
                // Systems events go into GROUP_SYSTEMS. The group continues after the freeze and
                // slew blocks with the battery, engine, jetway, exit and light events, so
                // membership is decided by the group argument, not by position in this list.
                simconnect.MapClientEventToSimEvent(EVENTS.GEAR_UP, "GEAR_UP");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.GEAR_UP, false);

                simconnect.MapClientEventToSimEvent(EVENTS.GEAR_DOWN, "GEAR_DOWN");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.GEAR_DOWN, false);

                // SPOILERS_SET is a set-style event, so when it is transmitted, the data value
                // sent with it carries the requested spoiler position.
                simconnect.MapClientEventToSimEvent(EVENTS.SPOILERS_SET, "SPOILERS_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.SPOILERS_SET, false);
              
                // The client id BRAKES is bound to the simulator's PARKING_BRAKES event, so
                // transmitting BRAKES acts on the parking brake.
                simconnect.MapClientEventToSimEvent(EVENTS.BRAKES, "PARKING_BRAKES");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.BRAKES, false);

                // The three freeze events form GROUP_FREEZE. Each one is a toggle, so sending the
                // same event twice returns that freeze to its earlier state.
                simconnect.MapClientEventToSimEvent(EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, "FREEZE_LATITUDE_LONGITUDE_TOGGLE");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_FREEZE, EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, false);

                simconnect.MapClientEventToSimEvent(EVENTS.FREEZE_ALTITUDE_TOGGLE, "FREEZE_ALTITUDE_TOGGLE");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_FREEZE, EVENTS.FREEZE_ALTITUDE_TOGGLE, false);

                simconnect.MapClientEventToSimEvent(EVENTS.FREEZE_ATTITUDE_TOGGLE, "FREEZE_ATTITUDE_TOGGLE");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_FREEZE, EVENTS.FREEZE_ATTITUDE_TOGGLE, false);
                
                // GROUP_SLEW holds the slew on/off pair and the six axis-set events. The axis
                // events take a value in the event data, so the number sent with the event sets
                // that axis.
                simconnect.MapClientEventToSimEvent(EVENTS.SLEW_ON, "SLEW_ON");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SLEW, EVENTS.SLEW_ON, false);

                simconnect.MapClientEventToSimEvent(EVENTS.SLEW_OFF, "SLEW_OFF");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SLEW, EVENTS.SLEW_OFF, false);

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
                
                // The following events return to GROUP_SYSTEMS, as their group argument shows,
                // even though they come after the freeze and slew blocks.
                simconnect.MapClientEventToSimEvent(EVENTS.TOGGLE_MASTER_BATTERY_ALTERNATOR, "TOGGLE_MASTER_BATTERY_ALTERNATOR");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.TOGGLE_MASTER_BATTERY_ALTERNATOR, false);

                // ENGINE_START and ENGINE_STOP are bound to the simulator's ENGINE_AUTO_START and
                // ENGINE_AUTO_SHUTDOWN events, so each id triggers the automatic sequence.
                simconnect.MapClientEventToSimEvent(EVENTS.ENGINE_START, "ENGINE_AUTO_START");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.ENGINE_START, false);

                simconnect.MapClientEventToSimEvent(EVENTS.ENGINE_STOP, "ENGINE_AUTO_SHUTDOWN");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.ENGINE_STOP, false);

                // REQUEST_JETWAY maps to TOGGLE_JETWAY, so each transmission toggles the jetway
                // state instead of only requesting one.
                simconnect.MapClientEventToSimEvent(EVENTS.REQUEST_JETWAY, "TOGGLE_JETWAY");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.REQUEST_JETWAY, false);

                simconnect.MapClientEventToSimEvent(EVENTS.TOGGLE_AIRCRAFT_EXIT, "TOGGLE_AIRCRAFT_EXIT");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.TOGGLE_AIRCRAFT_EXIT, false);

                // The light ids differ from the sim names they map to. STROBE_TOGGLE fires
                // STROBES_TOGGLE, LANDING_TOGGLE fires LANDING_LIGHTS_TOGGLE, and the beacon, nav
                // and taxi ids fire the matching TOGGLE_..._LIGHTS events. An unrecognised name is
                // reported through OnRecvException rather than thrown here.
                simconnect.MapClientEventToSimEvent(EVENTS.STROBE_TOGGLE, "STROBES_TOGGLE");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.STROBE_TOGGLE, false);

                simconnect.MapClientEventToSimEvent(EVENTS.LANDING_TOGGLE, "LANDING_LIGHTS_TOGGLE");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.LANDING_TOGGLE, false);

                simconnect.MapClientEventToSimEvent(EVENTS.BEACON_TOGGLE, "TOGGLE_BEACON_LIGHTS");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.BEACON_TOGGLE, false);

                simconnect.MapClientEventToSimEvent(EVENTS.NAV_TOGGLE, "TOGGLE_NAV_LIGHTS");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.NAV_TOGGLE, false);

                simconnect.MapClientEventToSimEvent(EVENTS.TAXI_TOGGLE, "TOGGLE_TAXI_LIGHTS");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.TAXI_TOGGLE, false);
               
                // GROUP_TIME holds the four Zulu set events, and each takes its value in the event
                // data. Setting 14:30Z, for example, means sending ZULU_HOURS_SET with 14 and
                // ZULU_MINUTES_SET with 30.
                simconnect.MapClientEventToSimEvent(EVENTS.ZULU_YEAR_SET, "ZULU_YEAR_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_TIME, EVENTS.ZULU_YEAR_SET, false);
           
                simconnect.MapClientEventToSimEvent(EVENTS.ZULU_DAY_SET, "ZULU_DAY_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_TIME, EVENTS.ZULU_DAY_SET, false);
              
                simconnect.MapClientEventToSimEvent(EVENTS.ZULU_HOURS_SET, "ZULU_HOURS_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_TIME, EVENTS.ZULU_HOURS_SET, false);

                simconnect.MapClientEventToSimEvent(EVENTS.ZULU_MINUTES_SET, "ZULU_MINUTES_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_TIME, EVENTS.ZULU_MINUTES_SET, false);


                #region structures from simdefinition files
               
                // user aircraft data
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // Each AddToDataDefinition call appends one slot, and SimConnect fills the slots
                // in call order. The registered struct must declare its fields in that same order
                // with matching widths, where FLOAT64 and INT64 are 8 bytes. Inserting, removing
                // or reordering a line here without changing the struct shifts every later field.
                // The unit asks SimConnect to convert before sending, and the 0.0f epsilon sets no
                // change threshold.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "PLANE ALT ABOVE GROUND", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // Although these variable names say DEGREES, the unit argument is radians.
                // SimConnect converts the value, so a 90 degree true heading arrives as about
                // 1.5708, and readers must convert back to get degrees.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "PLANE PITCH DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "PLANE BANK DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "PLANE HEADING DEGREES TRUE", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // Speeds use mixed units. Ground speed and indicated airspeed come in knots, while
                // vertical speed, body velocities and wind speed come in feet per second, so a
                // 1000 feet per minute climb arrives as about 16.67.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "GROUND VELOCITY", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "AIRSPEED INDICATED", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "VERTICAL SPEED", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "VELOCITY BODY X", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "VELOCITY BODY Y", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "VELOCITY BODY Z", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "AMBIENT WIND VELOCITY", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "AMBIENT TEMPERATURE", "Celsius", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "AMBIENT VISIBILITY", "Meters", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // Precipitation state is read as an INT64 mask, so its struct field is a 64-bit
                // integer whose bits are tested, not a floating value.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "AMBIENT PRECIP STATE", "Mask", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "AMBIENT PRECIP STATE", "Mask", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "LOCAL DAY OF WEEK", "number", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // Combustion and throttle position are Percent values requested as INT64, so they
                // arrive as whole numbers. AC_COMBUSTION further down reads the same combustion
                // variable as FLOAT64.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "GENERAL ENG COMBUSTION:1", "Percent", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "GENERAL ENG THROTTLE LEVER POSITION:1", "Percent", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "FLAPS HANDLE INDEX", "Number", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "TURB ENG AFTERBURNER:1", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // Gear extension is the only FLOAT64 among the trailing integer slots. It sits
                // between INT64 fields, so its struct field must be a double at exactly this
                // position; the Bool variables around it occupy 8-byte integer slots.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "GEAR TOTAL PCT EXTENDED", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "IS GEAR RETRACTABLE", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "SIM ON GROUND", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                

                // Binds acPositionStruct to the definition so that received data is marshalled
                // into it. The definition holds 26 slots, all 8 bytes wide, for 208 bytes per
                // record. acPositionStruct must have that same size and order, or values land in
                // the wrong fields.
                simconnect.RegisterDataDefineStruct<acPositionStruct>(DEFINITIONS.AC_POSITIONSTRUCT);


                // ai traffic data
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI TRAFFIC ETD", "seconds", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // ETD and ETA are read in seconds as INT64. The IS USER SIM flag that follows lets
                // readers of this data tell the user aircraft apart from AI traffic.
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
                // DESIGN SPEED VC is a property of the aircraft model rather than a live reading,
                // requested in knots alongside the current speeds.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "DESIGN SPEED VC", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "GENERAL ENG COMBUSTION:1", "Percent", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "GENERAL ENG THROTTLE LEVER POSITION:1", "Percent", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "FLAPS HANDLE INDEX", "Number", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "TURB ENG AFTERBURNER:1", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "GEAR TOTAL PCT EXTENDED", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "IS GEAR RETRACTABLE", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "SIM ON GROUND", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // Wing span, the pushback contact offsets, static CG height and static pitch
                // describe the model's geometry, in feet and radians, rather than its motion.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "WING SPAN", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "PUSHBACK CONTACTX", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "PUSHBACK CONTACTY", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "PUSHBACK CONTACTZ", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "STATIC CG TO GROUND", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "STATIC PITCH", "Radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // AI CURRENT WAYPOINT is INT32, the only 4-byte numeric slot in this definition.
                // Its struct field must be an int, not a long, or every string after it is read
                // from the wrong offset.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI CURRENT WAYPOINT", "Number", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // String variables take null units. STRING256 and STRING64 are fixed-length slots
                // of 256 and 64 bytes, so the struct needs fixed-size string fields of those
                // lengths, and longer values are cut to fit.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "TITLE", null, SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "ATC AIRLINE", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "ATC MODEL", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "ATC ID", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "ATC TYPE", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "ATC FLIGHT NUMBER", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI TRAFFIC STATE", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI TRAFFIC FROMAIRPORT", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI TRAFFIC TOAIRPORT", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // Registering aiDataStruct completes the AI record. With one INT32 among the
                // 8-byte numbers, followed by one STRING256 and eight STRING64 slots, the struct
                // layout has to follow that exact sequence.
                simconnect.RegisterDataDefineStruct<aiDataStruct>(DEFINITIONS.AI_DATASTRUCT);
                
                // ACNAME is a short record of three STRING64 identifiers, ATC ID, airline and
                // flight number, read into nameStruct in that order.
                simconnect.AddToDataDefinition(DEFINITIONS.ACNAME, "ATC ID", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.ACNAME, "ATC AIRLINE", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.ACNAME, "ATC FLIGHT NUMBER", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.RegisterDataDefineStruct<nameStruct>(DEFINITIONS.ACNAME);


                // CHECK_OBJECT mixes two STRING256 slots, three STRING64 slots, five FLOAT64
                // values and a trailing INT64 flag, and checkObjectStruct must mirror that
                // sequence.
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
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "IS USER SIM", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.RegisterDataDefineStruct<checkObjectStruct>(DEFINITIONS.CHECK_OBJECT);

                // AIWAYPOINTS holds a single WAYPOINT-typed entry, which carries a list of
                // SIMCONNECT_DATA_WAYPOINT records. Unlike the other definitions, no
                // RegisterDataDefineStruct follows it. Its epsilon is written as the integer 0,
                // which is the same value as 0.0f.
                simconnect.AddToDataDefinition(DEFINITIONS.AIWAYPOINTS, "AI WAYPOINT LIST", "number", SIMCONNECT_DATATYPE.WAYPOINT, 0, SimConnect.SIMCONNECT_UNUSED);
                
                // AC_DATA reads only the title and category strings, each in a 256-byte slot.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_DATA, "TITLE", null, SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_DATA, "CATEGORY", null, SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.RegisterDataDefineStruct<acStruct>(DEFINITIONS.AC_DATA);

                // AC_HEADING carries a single true heading in radians, using the same variable and
                // unit as the larger position records.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_HEADING, "PLANE HEADING DEGREES TRUE", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.RegisterDataDefineStruct<acHeadingStruct>(DEFINITIONS.AC_HEADING);

                // EXIT OPEN indexes 0 to 3 read four exits as percent open, so 0 means closed and
                // 100 fully open; exitStruct needs four doubles in index order.
                simconnect.AddToDataDefinition(DEFINITIONS.EXITSTRUCT, "EXIT OPEN:0", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.EXITSTRUCT, "EXIT OPEN:1", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.EXITSTRUCT, "EXIT OPEN:2", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.EXITSTRUCT, "EXIT OPEN:3", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.RegisterDataDefineStruct<exitStruct>(DEFINITIONS.EXITSTRUCT);
           

               
                /// user aircraft
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // REPOSITION_STRUCT carries latitude, longitude, altitude, heading and the
                // on-ground flag in that order, with the heading in radians here too.
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT, "PLANE HEADING DEGREES TRUE", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT, "SIM ON GROUND", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.RegisterDataDefineStruct<repositionStruct>(DEFINITIONS.REPOSITION_STRUCT);


                // REPOSITION_STRUCT_PBH is the same record with pitch and bank added after heading
                // and before the on-ground flag.
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT_PBH, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT_PBH, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT_PBH, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT_PBH, "PLANE HEADING DEGREES TRUE", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // Here the order is heading, pitch, bank. AC_POSITIONSTRUCT and AC_PBHSTRUCT list
                // pitch, bank, heading instead, so repositionStructPbh must follow this
                // definition's own order.
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT_PBH, "PLANE PITCH DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT_PBH, "PLANE BANK DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT_PBH, "SIM ON GROUND", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.RegisterDataDefineStruct<repositionStructPbh>(DEFINITIONS.REPOSITION_STRUCT_PBH);




                
                // AC_LLAGLSTRUCT pairs position with height above ground and the on-ground flag,
                // while AC_LLASTRUCT below uses Plane Altitude and has no flag.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_LLAGLSTRUCT, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_LLAGLSTRUCT, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_LLAGLSTRUCT, "PLANE ALT ABOVE GROUND", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_LLAGLSTRUCT, "SIM ON GROUND", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.RegisterDataDefineStruct<acLLAGLStruct>(DEFINITIONS.AC_LLAGLSTRUCT);

                simconnect.AddToDataDefinition(DEFINITIONS.AC_LLASTRUCT, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_LLASTRUCT, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_LLASTRUCT, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.RegisterDataDefineStruct<acLLAStruct>(DEFINITIONS.AC_LLASTRUCT);

                // AC_PBHSTRUCT orders its three attitude angles as pitch, bank, heading, all in
                // radians.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_PBHSTRUCT, "PLANE PITCH DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_PBHSTRUCT, "PLANE BANK DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_PBHSTRUCT, "PLANE HEADING DEGREES TRUE", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.RegisterDataDefineStruct<acPBHStruct>(DEFINITIONS.AC_PBHSTRUCT);

                // ZULU TIME is seconds since midnight UTC, so 14:30Z arrives as 14 times 3600 plus
                // 30 times 60, which is 52200. Day of year and year follow as INT32.
                simconnect.AddToDataDefinition(DEFINITIONS.TIMEDATA, "ZULU TIME", "seconds", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.TIMEDATA, "ZULU DAY OF YEAR", "Number", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.TIMEDATA, "ZULU YEAR", "Number", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // TIME ZONE OFFSET, in seconds, is the only INT64 in this record and comes after
                // three INT32 slots, so timeStruct needs three ints followed by a long.
                simconnect.AddToDataDefinition(DEFINITIONS.TIMEDATA, "TIME ZONE OFFSET", "seconds", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.RegisterDataDefineStruct<timeStruct>(DEFINITIONS.TIMEDATA);

                // AC_COMBUSTION reads engine 1 combustion and rotor RPM percent as FLOAT64, so
                // fractional values are kept, unlike the INT64 combustion slot in the position
                // record.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_COMBUSTION, "GENERAL ENG COMBUSTION:1", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_COMBUSTION, "ROTOR RPM PCT:1", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.RegisterDataDefineStruct<combustionStruct>(DEFINITIONS.AC_COMBUSTION);

                #endregion


                // listen for request results
                simconnect.OnRecvSimobjectData += new SimConnect.RecvSimobjectDataEventHandler(simconnect_OnRecvSimobjectData);

            }
            catch (COMException ex)
            {
                // Only the exception message is logged. The method then returns normally with the
                // setup partly done, and the caller receives no other signal that registration
                // stopped early.
                profile.logIt(ex.Message);
            }
        }
    }
}
