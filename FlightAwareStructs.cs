using System;
using System.Runtime.Serialization;

namespace BellaRia
{
    /// <summary>
    /// FlightXML2 Search result. The member names must match the JSON keys exactly.
    /// </summary>
    [DataContract]
    public class InFlightStruct
    {
        [DataMember(Name = "aircraft")]
        public InFlightAircraftStruct[] aircraft;
    }

    [DataContract]
    public class InFlightAircraftStruct
    {
        /// <summary>
        /// The flight ident is the part before the first '-'.
        /// </summary>
        [DataMember(Name = "faFlightID")]
        public string faFlightID;
        [DataMember(Name = "type")]
        public string type;
        [DataMember(Name = "origin")]
        public string origin;
        [DataMember(Name = "destination")]
        public string destination;
        [DataMember(Name = "latitude")]
        public double latitude;
        [DataMember(Name = "longitude")]
        public double longitude;
        /// <summary>
        /// In hundreds of feet.
        /// </summary>
        [DataMember(Name = "altitude")]
        public double altitude;
        [DataMember(Name = "groundspeed")]
        public double groundspeed;
        [DataMember(Name = "heading")]
        public double heading;
    }

    /// <summary>
    /// JSON envelope for a FlightInfoEx request; only FlightInfoExResult is read.
    /// </summary>
    [DataContract]
    public class FlightInfoExResponse
    {
        [DataMember(Name = "FlightInfoExResult")]
        public FlightInfoExStruct FlightInfoExResult;
    }

    [DataContract]
    public class FlightInfoExStruct
    {
        [DataMember(Name = "flights")]
        public FlightExStruct[] flights;
    }

    [DataContract]
    public class FlightExStruct
    {
        [DataMember(Name = "aircrafttype")]
        public string aircrafttype;
        [DataMember(Name = "origin")]
        public string origin;
        [DataMember(Name = "destination")]
        public string destination;
    }
}
