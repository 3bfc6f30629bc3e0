/*
 * Prepares an open SimConnect session for everything the form later receives and sends. One method
 * attaches the form's receive callbacks, subscribes to simulator system events, and maps numbered
 * client events onto named simulator events in notification groups. It also builds the data
 * definitions that later data requests refer to by id. Each definition is a list of simulation
 * variables with units and wire types, then bound to a struct type so the managed wrapper can
 * unpack replies into it. The field simconnect must already hold a live connection, and only COM
 * failures are caught, which the profile logger records.
 */
using System;
using System.ComponentModel;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Linq;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows.Forms;

using LockheedMartin.Prepar3D.SimConnect;

namespace BellaRia
{
    public partial class MainDialog : Form
    {
        /// <summary>
        /// Runs the whole setup in one pass inside a single try block. The steps only register
        /// things with the session and attach handlers; no data is requested here, so nothing
        /// arrives until other code asks for it by definition or request id. Calling this a second
        /// time on the same object attaches every handler again, because C# event += adds a new
        /// delegate each time, and each callback would then run twice per message.
        /// </summary>
        private void initDataRequest()
        {
            // Resets the paused flag before any subscription, so the form treats the simulation as
            // running until a Pause system event says otherwise.
            SimPaused = false;
            try
            {//http://www.prepar3d.com/SDK/sdk_help/attributes.html

             // Listen to connect and quit msgs
                simconnect.OnRecvOpen += new SimConnect.RecvOpenEventHandler(simconnect_OnRecvOpen);
                // Quit arrives when the simulator ends the session; its handler is where the form
                // reacts to losing the connection.
                simconnect.OnRecvQuit += new SimConnect.RecvQuitEventHandler(simconnect_OnRecvQuit);
                // System state replies answer explicit state queries made elsewhere, not the
                // subscriptions set up below.
                simconnect.OnRecvSystemState += new SimConnect.RecvSystemStateEventHandler(simconnect_OnRecvSystemState);

                // SimConnect reports most rejected calls asynchronously as exception messages tied
                // to a send id, so a bad variable name or unit in the definitions below shows up
                // through this handler rather than as a thrown COMException.
                simconnect.OnRecvException += new SimConnect.RecvExceptionEventHandler(simconnect_OnRecvException);

                // Replies to requests made by object type, such as all aircraft within a radius,
                // come through this handler as one message per matching object.
                simconnect.OnRecvSimobjectDataBytype += new SimConnect.RecvSimobjectDataBytypeEventHandler(simconnect_OnRecvSimobjectDataBytype);

                // Each subscription pairs a client enum id with a system event name; the handler
                // only sees the id, so the EVENTS values must stay distinct from one another.
                simconnect.SubscribeToSystemEvent(EVENTS.PAUSE, "Pause");
                simconnect.SubscribeToSystemEvent(EVENTS.CRASHED, "Crashed");
                simconnect.SubscribeToSystemEvent(EVENTS.SIMSTART, "SimStart");
                // Pause, Crashed, SimStart and PositionChanged carry no extra payload and all
                // arrive through the single OnRecvEvent handler attached next, which tells them
                // apart by event id.
                simconnect.SubscribeToSystemEvent(EVENTS.POS_CHANGE, "PositionChanged");
                // Attaching this after the subscriptions is harmless, because the managed wrapper
                // raises its events only while the form pumps messages from the connection.
                simconnect.OnRecvEvent += new SimConnect.RecvEventEventHandler(simconnect_OnRecvEvent);

                // ObjectAdded and ObjectRemoved carry the object id and object type, so they are
                // delivered through the add/remove handler rather than the plain event handler.
                simconnect.SubscribeToSystemEvent(EVENTS.ADDED_OBJECT, "ObjectAdded");
                simconnect.SubscribeToSystemEvent(EVENTS.REMOVED_OBJECT, "ObjectRemoved");
                // The add/remove handler is how the form hears about objects appearing and
                // vanishing; the CHECK_OBJECT definition below exists to ask such an object for
                // its title and category.
                simconnect.OnRecvEventObjectAddremove += new SimConnect.RecvEventObjectAddremoveEventHandler(simconnect_OnRecvEventObjectAddremove);
                // AircraftLoaded carries the path of the loaded aircraft file, so its notification
                // comes through the filename handler rather than OnRecvEvent.
                simconnect.OnRecvEventFilename += new SimConnect.RecvEventFilenameEventHandler(simconnect_OnRecvEventFilename);
                simconnect.SubscribeToSystemEvent(EVENTS.AIRCRAFT_LOADED, "AircraftLoaded");
                // Assigned object id messages answer object creation requests; each reply carries
                // the request id used at creation together with the object id the simulator gave
                // the new object.
                simconnect.OnRecvAssignedObjectId += new SimConnect.RecvAssignedObjectIdEventHandler(simconnect_OnRecvAssignedObjectId);

                // Listen to airport requests
                simconnect.OnRecvAirportList += Simconnect_OnRecvAirportList;

                // Define client events
                simconnect.MapClientEventToSimEvent(EVENTS.VIEW_MODE, "VIEW_MODE");
                // The false argument marks the event as not maskable, so it still reaches other
                // clients after this one. Every view event goes into GROUP_VIEW, keeping the
                // camera commands in one group apart from systems, freeze, slew and time.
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

                // Gear and spoiler events share GROUP_SYSTEMS with the brake, power, engine, door
                // and light events below, so that one group holds every aircraft-systems command
                // mapped here.
                simconnect.MapClientEventToSimEvent(EVENTS.GEAR_UP, "GEAR_UP");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.GEAR_UP, false);
                simconnect.MapClientEventToSimEvent(EVENTS.GEAR_DOWN, "GEAR_DOWN");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.GEAR_DOWN, false);
                simconnect.MapClientEventToSimEvent(EVENTS.SPOILERS_SET, "SPOILERS_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.SPOILERS_SET, false);

                // The client id BRAKES is bound to the PARKING_BRAKES sim event, so sending BRAKES
                // acts on the parking brake, not on the wheel brakes.
                simconnect.MapClientEventToSimEvent(EVENTS.BRAKES, "PARKING_BRAKES");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.BRAKES, false);

                // The three freeze events are toggles, so sending one twice undoes the first; the
                // group lets latitude/longitude, altitude and attitude be frozen separately.
                simconnect.MapClientEventToSimEvent(EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, "FREEZE_LATITUDE_LONGITUDE_TOGGLE");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_FREEZE, EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, false);
                simconnect.MapClientEventToSimEvent(EVENTS.FREEZE_ALTITUDE_TOGGLE, "FREEZE_ALTITUDE_TOGGLE");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_FREEZE, EVENTS.FREEZE_ALTITUDE_TOGGLE, false);
                simconnect.MapClientEventToSimEvent(EVENTS.FREEZE_ATTITUDE_TOGGLE, "FREEZE_ATTITUDE_TOGGLE");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_FREEZE, EVENTS.FREEZE_ATTITUDE_TOGGLE, false);

                // SLEW_ON and SLEW_OFF are separate set commands rather than a toggle, so
                // repeating either one leaves the slew mode as it is.
                simconnect.MapClientEventToSimEvent(EVENTS.SLEW_ON, "SLEW_ON");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SLEW, EVENTS.SLEW_ON, false);
                simconnect.MapClientEventToSimEvent(EVENTS.SLEW_OFF, "SLEW_OFF");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SLEW, EVENTS.SLEW_OFF, false);
                // Each AXIS_SLEW event carries its rate as the event's data value, so the sender
                // picks speed and direction per call; the six axes cover three translations
                // (ahead, sideways, altitude) and three rotations (heading, bank, pitch).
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

                // One toggle switches battery and alternator together, so there is no separate
                // command for either one.
                simconnect.MapClientEventToSimEvent(EVENTS.TOGGLE_MASTER_BATTERY_ALTERNATOR, "TOGGLE_MASTER_BATTERY_ALTERNATOR");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.TOGGLE_MASTER_BATTERY_ALTERNATOR, false);
                // Client ids ENGINE_START and ENGINE_STOP are bound to the auto start and auto
                // shutdown sequences, so one event runs the whole procedure rather than flipping a
                // single switch.
                simconnect.MapClientEventToSimEvent(EVENTS.ENGINE_START, "ENGINE_AUTO_START");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.ENGINE_START, false);
                simconnect.MapClientEventToSimEvent(EVENTS.ENGINE_STOP, "ENGINE_AUTO_SHUTDOWN");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.ENGINE_STOP, false);

                // REQUEST_JETWAY is bound to TOGGLE_JETWAY, a toggle, so a second request undoes
                // the first; the door toggled by TOGGLE_AIRCRAFT_EXIT can be read back through the
                // EXITSTRUCT definition below.
                simconnect.MapClientEventToSimEvent(EVENTS.REQUEST_JETWAY, "TOGGLE_JETWAY");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.REQUEST_JETWAY, false);
                simconnect.MapClientEventToSimEvent(EVENTS.TOGGLE_AIRCRAFT_EXIT, "TOGGLE_AIRCRAFT_EXIT");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.TOGGLE_AIRCRAFT_EXIT, false);

                // Client names and sim names differ for the lights (STROBE_TOGGLE goes to
                // STROBES_TOGGLE, LANDING_TOGGLE to LANDING_LIGHTS_TOGGLE), so the sim name
                // string, not the enum name, decides which light flips.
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

                 
                // The zulu set events take the new year, day, hour or minute as the event data;
                // setting them one call at a time means the simulator clock holds a mix of old and
                // new parts between calls.
                simconnect.MapClientEventToSimEvent(EVENTS.ZULU_YEAR_SET, "ZULU_YEAR_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_TIME, EVENTS.ZULU_YEAR_SET, false);
                simconnect.MapClientEventToSimEvent(EVENTS.ZULU_DAY_SET, "ZULU_DAY_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_TIME, EVENTS.ZULU_DAY_SET, false);
                simconnect.MapClientEventToSimEvent(EVENTS.ZULU_HOURS_SET, "ZULU_HOURS_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_TIME, EVENTS.ZULU_HOURS_SET, false);
                simconnect.MapClientEventToSimEvent(EVENTS.ZULU_MINUTES_SET, "ZULU_MINUTES_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_TIME, EVENTS.ZULU_MINUTES_SET, false);

                // A struct to hold all the positional and speed features that I want simconnect to send me!
                // Only these features will be sent, in the following type, and with the following units

                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // Each AddToDataDefinition appends one field, and the wrapper fills struct members
                // in the same order, so acPositionStruct must declare its members in exactly this
                // sequence with matching types, latitude first and longitude second.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // PLANE ALT ABOVE GROUND is height over the terrain, while Plane Altitude just
                // above is measured from sea level; both are sent so either can be used.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "PLANE ALT ABOVE GROUND", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);   
                // Pitch, bank and heading are requested in radians despite the variable names; the
                // simulator converts to the requested unit, so code reading these fields must
                // convert before showing degrees. For example 90 degrees arrives as about 1.5708.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "PLANE PITCH DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);    
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "PLANE BANK DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);          
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "PLANE HEADING DEGREES TRUE", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // Ground velocity and indicated airspeed come in knots, while vertical speed and
                // the body velocities below come in feet per second; 10 feet per second of climb
                // is 600 feet per minute.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "GROUND VELOCITY", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "AIRSPEED INDICATED", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "VERTICAL SPEED", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // VELOCITY BODY X, Y and Z are velocity components along the aircraft's own axes,
                // not along north, east and up.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "VELOCITY BODY X", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "VELOCITY BODY Y", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "VELOCITY BODY Z", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "AMBIENT WIND VELOCITY", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // Temperature arrives in Celsius and visibility in meters, while heights above are
                // in feet, so units are mixed within this one struct.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "AMBIENT TEMPERATURE", "Celsius", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "AMBIENT VISIBILITY", "Meters", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "AMBIENT PRECIP STATE", "Mask", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "AMBIENT PRECIP STATE", "Mask", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "LOCAL DAY OF WEEK", "number", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // These fields are sent as INT64, so their struct members must be 64-bit integers;
                // a narrower member would shift every later field onto the wrong bytes. Percent
                // values sent as integers lose their fractions.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "GENERAL ENG COMBUSTION:1", "Percent", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "GENERAL ENG THROTTLE LEVER POSITION:1", "Percent", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "FLAPS HANDLE INDEX", "Number", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // Bool variables are sent as INT64 here, so the struct sees 0 or 1 in a long, not
                // a C# bool.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "TURB ENG AFTERBURNER:1", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // Gear extension goes back to FLOAT64 in the middle of the integer fields, so its
                // member must be a double even though its neighbours are longs.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "GEAR TOTAL PCT EXTENDED", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // These two flags close the definition, so they map to the last two members of
                // acPositionStruct.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "IS GEAR RETRACTABLE", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "SIM ON GROUND", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // Binds the struct type to this definition id; without it the data handlers would
                // get objects they could not cast to acPositionStruct. Every later definition
                // follows the same add-then-register pattern.
                simconnect.RegisterDataDefineStruct<acPositionStruct>(DEFINITIONS.AC_POSITIONSTRUCT);


                // A struct to hold all the positional, speed and other features that I want simconnect to send me for AI traffic!
                // Only these features will be sent, in the following type, and with the following units

                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI TRAFFIC ETD", "seconds", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // ETD and ETA come as whole seconds in 64-bit integers.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI TRAFFIC ETA", "seconds", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // IS USER SIM lets a handler tell the user's aircraft apart from AI traffic,
                // because a request by object type can return the user aircraft among the others.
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
                // DESIGN SPEED VC is the aircraft's design cruise speed, sent in knots.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "DESIGN SPEED VC", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);


                // These variables have the same units and types as in the user position struct, so
                // the shared fields decode the same way for AI aircraft.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "GENERAL ENG COMBUSTION:1", "Percent", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "GENERAL ENG THROTTLE LEVER POSITION:1", "Percent", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "FLAPS HANDLE INDEX", "Number", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "TURB ENG AFTERBURNER:1", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "GEAR TOTAL PCT EXTENDED", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "IS GEAR RETRACTABLE", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "SIM ON GROUND", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // Wing span, the pushback contact points, CG height above ground and static pitch
                // describe the airframe's geometry, in feet and radians.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "WING SPAN", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "PUSHBACK CONTACTX", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "PUSHBACK CONTACTY", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "PUSHBACK CONTACTZ", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "STATIC CG TO GROUND", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "STATIC PITCH", "Radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // AI CURRENT WAYPOINT is the only INT32 in this definition, so its member must be
                // a 4-byte int; a long there would shift every string after it.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI CURRENT WAYPOINT", "Number", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // String variables take null as their unit. STRING256 and STRING64 are
                // fixed-width, so the struct must declare each member as a fixed-length string of
                // 256 or 64 characters, in this order.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "TITLE", null, SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "ATC AIRLINE", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "ATC MODEL", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "ATC ID", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "ATC TYPE", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "ATC FLIGHT NUMBER", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // AI TRAFFIC STATE, FROMAIRPORT and TOAIRPORT give the AI aircraft's current state
                // and its route endpoints as text.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI TRAFFIC STATE", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI TRAFFIC FROMAIRPORT", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI TRAFFIC TOAIRPORT", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // Binds aiDataStruct to this definition, which must therefore match every field
                // above in order and width.
                simconnect.RegisterDataDefineStruct<aiDataStruct>(DEFINITIONS.AI_DATASTRUCT);

                // requests AtcId/Airline/FlightNumber Data from AI Aircraft
                simconnect.AddToDataDefinition(DEFINITIONS.ACNAME, "ATC ID", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // ACNAME reads only three identity strings, so a reply carries far less than
                // AI_DATASTRUCT when just an aircraft's name is needed.
                simconnect.AddToDataDefinition(DEFINITIONS.ACNAME, "ATC AIRLINE", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.ACNAME, "ATC FLIGHT NUMBER", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // nameStruct must hold three 64-character strings, in the order ATC ID, airline,
                // flight number.
                simconnect.RegisterDataDefineStruct<nameStruct>(DEFINITIONS.ACNAME);

                // requests Object Data to check Category (aircraft OR tower OR ship OR ...)
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "TITLE", null, SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // TITLE and CATEGORY are both 256-character strings; CATEGORY is the field that
                // tells an aircraft from other kinds of simulation object.
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "CATEGORY", null, SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "ATC ID", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "AI TRAFFIC FROMAIRPORT", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "AI TRAFFIC STATE", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "PLANE ALT ABOVE GROUND", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "WING SPAN", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "PUSHBACK CONTACTX", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // IS USER SIM comes last as INT64, after the five doubles, so it is the final
                // member of checkObjectStruct.
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "IS USER SIM", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // Binds checkObjectStruct, which must mix 256- and 64-character strings, doubles
                // and a long in this exact order.
                simconnect.RegisterDataDefineStruct<checkObjectStruct>(DEFINITIONS.CHECK_OBJECT);

                // requests Waypointlist from one surrounding AI Aircraft
                simconnect.AddToDataDefinition(DEFINITIONS.AIWAYPOINTS, "AI WAYPOINT LIST", "number", SIMCONNECT_DATATYPE.WAYPOINT, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // AC_DATA reads only title and category, the same two fields and widths that open
                // CHECK_OBJECT.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_DATA, "TITLE", null, SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_DATA, "CATEGORY", null, SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // acStruct must hold two 256-character strings.
                simconnect.RegisterDataDefineStruct<acStruct>(DEFINITIONS.AC_DATA);

                // requests aircraft heading for radar screen
                simconnect.AddToDataDefinition(DEFINITIONS.AC_HEADING, "PLANE HEADING DEGREES TRUE", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // acHeadingStruct holds a single double, heading in radians.
                simconnect.RegisterDataDefineStruct<acHeadingStruct>(DEFINITIONS.AC_HEADING);

                // requests aircraft exit state for aircraft airstairs animation
                simconnect.AddToDataDefinition(DEFINITIONS.EXITSTRUCT, "EXIT OPEN:0", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // EXIT OPEN:0 to :3 are four indexed exits, each a double in percent, where 0 is
                // closed and 100 fully open.
                simconnect.AddToDataDefinition(DEFINITIONS.EXITSTRUCT, "EXIT OPEN:1", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.EXITSTRUCT, "EXIT OPEN:2", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.EXITSTRUCT, "EXIT OPEN:3", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // exitStruct must hold four doubles, exit 0 first.
                simconnect.RegisterDataDefineStruct<exitStruct>(DEFINITIONS.EXITSTRUCT);

                // A struct to store new reposition Position and Orientation of AI aircraft.
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // When this definition is used to write data to an object, the simulator applies
                // the fields in this same order, so a struct sent must match it exactly.
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT, "PLANE HEADING DEGREES TRUE", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT, "SIM ON GROUND", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // repositionStruct holds four doubles then a long for the ground flag.
                simconnect.RegisterDataDefineStruct<repositionStruct>(DEFINITIONS.REPOSITION_STRUCT);

                // Reposition with pitch and bank as well
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT_PBH, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // REPOSITION_STRUCT_PBH repeats REPOSITION_STRUCT but inserts pitch and bank after
                // heading, so SIM ON GROUND moves from the fifth to the seventh field and the two
                // structs are not interchangeable although they begin alike.
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT_PBH, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT_PBH, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT_PBH, "PLANE HEADING DEGREES TRUE", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT_PBH, "PLANE PITCH DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT_PBH, "PLANE BANK DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT_PBH, "SIM ON GROUND", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // repositionStructPbh holds six doubles then a long.
                simconnect.RegisterDataDefineStruct<repositionStructPbh>(DEFINITIONS.REPOSITION_STRUCT_PBH);

                // requests aircraft latitude, longitude and altitude above ground (for LLA repositioning type)
                simconnect.AddToDataDefinition(DEFINITIONS.AC_LLAGLSTRUCT, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // AC_LLAGLSTRUCT uses altitude above ground instead of sea-level altitude and adds
                // the ground flag.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_LLAGLSTRUCT, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_LLAGLSTRUCT, "PLANE ALT ABOVE GROUND", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_LLAGLSTRUCT, "SIM ON GROUND", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // acLLAGLStruct holds three doubles then a long.
                simconnect.RegisterDataDefineStruct<acLLAGLStruct>(DEFINITIONS.AC_LLAGLSTRUCT);

                // requests aircraft latitude, longitude and altitude (for SLEW repositioning type)
                simconnect.AddToDataDefinition(DEFINITIONS.AC_LLASTRUCT, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // AC_LLASTRUCT uses sea-level altitude and carries no ground flag, so it is three
                // doubles only.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_LLASTRUCT, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_LLASTRUCT, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // acLLAStruct must hold exactly three doubles.
                simconnect.RegisterDataDefineStruct<acLLAStruct>(DEFINITIONS.AC_LLASTRUCT);

                // requests aircraft pitch, bank and heading
                simconnect.AddToDataDefinition(DEFINITIONS.AC_PBHSTRUCT, "PLANE PITCH DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // AC_PBHSTRUCT orders pitch, bank, heading, unlike the reposition definitions
                // where heading comes before pitch and bank.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_PBHSTRUCT, "PLANE BANK DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_PBHSTRUCT, "PLANE HEADING DEGREES TRUE", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // acPBHStruct holds three doubles in radians.
                simconnect.RegisterDataDefineStruct<acPBHStruct>(DEFINITIONS.AC_PBHSTRUCT);

                // A struct to hold time information			
                simconnect.AddToDataDefinition(DEFINITIONS.TIMEDATA, "ZULU TIME", "seconds", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // ZULU TIME is seconds since midnight as INT32; 13:30 zulu arrives as 13 × 3600 +
                // 30 × 60 = 48600.
                simconnect.AddToDataDefinition(DEFINITIONS.TIMEDATA, "ZULU DAY OF YEAR", "Number", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.TIMEDATA, "ZULU YEAR", "Number", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // TIME ZONE OFFSET is INT64 after three INT32 fields, so timeStruct must hold
                // three ints followed by a long.
                simconnect.AddToDataDefinition(DEFINITIONS.TIMEDATA, "TIME ZONE OFFSET", "seconds", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // Binds timeStruct to the time definition.
                simconnect.RegisterDataDefineStruct<timeStruct>(DEFINITIONS.TIMEDATA);

                // Engine combustion and rotor rpm
                simconnect.AddToDataDefinition(DEFINITIONS.AC_COMBUSTION, "GENERAL ENG COMBUSTION:1", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // Combustion is FLOAT64 here but INT64 in the position definitions, so
                // combustionStruct needs doubles for both fields even though the variable names
                // match.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_COMBUSTION, "ROTOR RPM PCT:1", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // combustionStruct holds two doubles, combustion then rotor RPM.
                simconnect.RegisterDataDefineStruct<combustionStruct>(DEFINITIONS.AC_COMBUSTION);


                // Catch a simobject data request
                simconnect.OnRecvSimobjectData += new SimConnect.RecvSimobjectDataEventHandler(simconnect_OnRecvSimobjectData);

            }
            catch (COMException ex)
            {
                // Only the message is logged; because the catch wraps every step, a failure part
                // way through skips all later registrations, including the OnRecvSimobjectData
                // handler attached last.
                profile.logIt(ex.Message);
            }
        }
    }
}
