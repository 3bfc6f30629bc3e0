using System.Windows.Forms;
using BellaRia.AiPlanes;
using LockheedMartin.Prepar3D.SimConnect;

namespace BellaRia
{
    /// <summary>
    /// Explicit numbers keep each member's value fixed if members are reordered.
    /// </summary>
    public enum OPERATION_MODE
    {
        LIVE   = 0,
        SIMAI  = 1
    };

    /// <summary>
    /// Each value maps to one radio button in SelectRouting; a new value needs its own button or
    /// none will show as checked.
    /// </summary>
    public enum ROUTING_TYPE
    {
        STRAIGHT    = 0,
        COMPLEX     = 1,
        ROUTEFINDER = 2
    };

    /// <summary>
    /// Values 14 to 17 apply only to helicopters. NONE is 0, so a newly created field of this type
    /// starts as NONE.
    /// </summary>
    public enum TRAFFICSTATE
    {
        NONE                    = 0,
        TAXI_LIVE               = 1,                // all routing data has been received from server. Currently taxiing.
        TAKEOFF                 = 2,
        ENROUTE                 = 3,
        LANDING                 = 4,
        TOUCHDOWN_PREPARED      = 5,                // aircraft slowed down to touchdown speed and is at the correct AGl
        TOUCHDOWN_SET           = 6,                // touchdown sensor triggered. Wheel-Brakes can be applied.
        TAXI_IN                 = 7,                // currently taxiing towards gate destination.
        PARKED                  = 8,
        SIMAI_ENROUTE           = 9,
        HOLD_FOR_AI             = 10,               // holding for AI traffic that's not visible to SimConnect
        HOLD_FOR_USER           = 11,               // holding for user/AI traffic that's visible to SimConnect
        OUTBOUND                = 12,		        // aircraft going away from area but still in system
        INBOUND                 = 13,               // aircraft coming towards user's area
        HOVER_TO_LAND           = 14,               // a chopper hovering to land at the end of its flight. It will use your physics engine
        HOVER_TO_DEPART_PREPARED= 15,               // a chopper hovering to start of flight. Must be manually taken off using "t" for traffic toggle.
        HOVER_TO_DEPART         = 16,               // a chopper hovering to start of flight.It will use your physics engine
        SLIDE_TO_DEPART         = 17                // a chopper hovering on the runway at the start of its flight. It will slide upwards into the air. Just like the prepared/depart f e.g. Eurocopter.
    };

    public enum SIMULATOR
    {
        FSX         = 0,
        FSX_SE      = 1,
        P3D_V1      = 2,
        P3D_V2      = 3,
        P3D_V3      = 4,
        P3D_V4      = 5
    };

    public enum DATASOURCE
    {
        NONE        = 0,
        OPENSKY     = 1,
        REALTRAFFIC = 2,
        FLIGHTAWARE = 3
    };

    public enum PARENT
    {
        SCENERYCFG  = 0,
        ADDONXML    = 1
    };

    /// <summary>
    /// No explicit values: GET is 0 and POST is 1 by declaration order, so reordering changes them.
    /// </summary>
    public enum HttpVerb
    {
        GET,
        POST
    }
}
