// Stand-in for the simulator's client library LockheedMartin.Prepar3D.SimConnect (the simulator is a
// host this machine lacks). Plain: no physics, no rendering. This file holds the enums, data structs and
// received-message classes the program uses; only the members it calls are here, shaped by its call
// sites. The SimConnect class itself is in SimConnect.cs.

namespace LockheedMartin.Prepar3D.SimConnect
{
    // ------------------------------------------------------------------ enums

    /// <summary>Type of one datum in a data definition.</summary>
    public enum SIMCONNECT_DATATYPE
    {
        FLOAT64,
        INT32,
        INT64,
        STRING64,
        STRING256,
        WAYPOINT
    }

    /// <summary>How often a data request is answered. NEVER cancels, ONCE answers once,
    /// VISUAL_FRAME every stand-in frame (BELLARIA_SIM_FRAME_MS), SECOND every second.</summary>
    public enum SIMCONNECT_PERIOD
    {
        NEVER,
        ONCE,
        VISUAL_FRAME,
        SECOND
    }

    public enum SIMCONNECT_DATA_REQUEST_FLAG
    {
        DEFAULT = 0
    }

    public enum SIMCONNECT_DATA_SET_FLAG
    {
        DEFAULT = 0
    }

    public enum SIMCONNECT_EVENT_FLAG
    {
        DEFAULT = 0,
        GROUPID_IS_PRIORITY = 1
    }

    /// <summary>Waypoint flags, distinct bits (the program ORs them as uint). The long names are
    /// aliases of the short ones.</summary>
    public enum SIMCONNECT_WAYPOINT_FLAGS : uint
    {
        SPEED_REQUESTED = 0x1,
        COMPUTE_VERTICAL_SPEED = 0x2,
        ALTITUDE_IS_AGL = 0x4,
        ON_GROUND = 0x8,
        SIMCONNECT_WAYPOINT_SPEED_REQUESTED = SPEED_REQUESTED,
        SIMCONNECT_WAYPOINT_COMPUTE_VERTICAL_SPEED = COMPUTE_VERTICAL_SPEED,
        SIMCONNECT_WAYPOINT_ALTITUDE_IS_AGL = ALTITUDE_IS_AGL,
        SIMCONNECT_WAYPOINT_ON_GROUND = ON_GROUND
    }

    /// <summary>Object class for by-type requests. The stand-in counts the user and every object made
    /// by an AICreate*Aircraft call as AIRCRAFT; AICreateSimulatedObject objects are not aircraft.</summary>
    public enum SIMCONNECT_SIMOBJECT_TYPE
    {
        AIRCRAFT
    }

    public enum SIMCONNECT_FACILITY_LIST_TYPE
    {
        AIRPORT
    }

    /// <summary>Exception codes (numbers as the program's comments give them).</summary>
    public enum SIMCONNECT_EXCEPTION : uint
    {
        CREATE_OBJECT_FAILED = 22,
        LOAD_FLIGHTPLAN_FAILED = 23,
        OUT_OF_BOUNDS = 31,
        ALREADY_CREATED = 32,
        OBJECT_OUTSIDE_REALITY_BUBBLE = 33,
        OBJECT_CONTAINER = 34,
        OBJECT_AI = 35,
        OBJECT_ATC = 36,
        OBJECT_SCHEDULE = 37
    }

    // ------------------------------------------------------------------ data structs (value types)

    /// <summary>Start position of a created object. Exactly these eight fields (the program assigns all
    /// of them to an unassigned local). Pitch, Bank and Heading are in degrees.</summary>
    public struct SIMCONNECT_DATA_INITPOSITION
    {
        public double Latitude;
        public double Longitude;
        public double Altitude;
        public double Pitch;
        public double Bank;
        public double Heading;
        public uint OnGround;
        public uint Airspeed;
    }

    /// <summary>One entry of an "AI WAYPOINT LIST" written with SetDataOnSimObject.</summary>
    public struct SIMCONNECT_DATA_WAYPOINT
    {
        public double Latitude;
        public double Longitude;
        public double Altitude;
        public uint Flags;
        public double ktsSpeed;
        public double percentThrottle;
    }

    /// <summary>One airport of an airport list reply. Latitude/Longitude/Altitude (feet) are 0 when the
    /// stand-in was told only the ICAO code.</summary>
    public struct SIMCONNECT_DATA_FACILITY_AIRPORT
    {
        public string Icao;
        public double Latitude;
        public double Longitude;
        public double Altitude;
    }

    // ------------------------------------------------------------------ received messages

    public class SIMCONNECT_RECV
    {
    }

    public class SIMCONNECT_RECV_OPEN : SIMCONNECT_RECV
    {
        public string szApplicationName;
        public uint dwApplicationBuildMajor;
    }

    public class SIMCONNECT_RECV_EXCEPTION : SIMCONNECT_RECV
    {
        public uint dwException;
    }

    public class SIMCONNECT_RECV_SYSTEM_STATE : SIMCONNECT_RECV
    {
        public uint dwRequestID;
        public uint dwInteger;
        public string szString;
    }

    public class SIMCONNECT_RECV_EVENT : SIMCONNECT_RECV
    {
        public uint uEventID;
        public uint dwData;
    }

    public class SIMCONNECT_RECV_EVENT_FILENAME : SIMCONNECT_RECV_EVENT
    {
        public string szFileName;
    }

    /// <summary>ObjectAdded / ObjectRemoved: uEventID is the client event id the program subscribed with,
    /// dwData the object id.</summary>
    public class SIMCONNECT_RECV_EVENT_OBJECT_ADDREMOVE : SIMCONNECT_RECV_EVENT
    {
    }

    /// <summary>Data on one object. dwData[0] is the boxed struct registered for the definition (or, when
    /// none is registered, dwData holds one boxed value per datum).</summary>
    public class SIMCONNECT_RECV_SIMOBJECT_DATA : SIMCONNECT_RECV
    {
        public uint dwRequestID;
        public uint dwObjectID;
        public uint dwDefineID;
        public uint dwentrynumber;
        public uint dwoutof;
        public object[] dwData;
    }

    /// <summary>One entry of a by-type reply (dwentrynumber counts from 1 to dwoutof).</summary>
    public class SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE : SIMCONNECT_RECV_SIMOBJECT_DATA
    {
    }

    public class SIMCONNECT_RECV_ASSIGNED_OBJECT_ID : SIMCONNECT_RECV
    {
        public uint dwRequestID;
        public uint dwObjectID;
    }

    /// <summary>Airport list: rgData holds dwArraySize boxed SIMCONNECT_DATA_FACILITY_AIRPORT.</summary>
    public class SIMCONNECT_RECV_AIRPORT_LIST : SIMCONNECT_RECV
    {
        public uint dwRequestID;
        public uint dwArraySize;
        public object[] rgData;
    }

    /// <summary>Only used as a type argument of RegisterStruct.</summary>
    public class SIMCONNECT_RECV_CLIENT_DATA : SIMCONNECT_RECV_SIMOBJECT_DATA
    {
    }

    /// <summary>Traffic densities as last set with SetTrafficSettings. eAirportVehicleDensity has the
    /// type of SetTrafficSettings' sixth parameter; bIFROnly is 1 or 0.</summary>
    public class SIMCONNECT_RECV_TRAFFIC_SETTINGS : SIMCONNECT_RECV
    {
        public uint dwRequestID;
        public uint uAirlineDensity;
        public uint uGADensity;
        public uint uRoadTrafficDensity;
        public uint uShipsAndFerriesDensity;
        public uint uLeisureBoatDensity;
        public uint eAirportVehicleDensity;
        public uint bIFROnly;
    }
}
