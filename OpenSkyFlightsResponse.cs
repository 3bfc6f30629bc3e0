/*
 * Holds the reply of the OpenSky flights query, whose JSON is a bare array of flight objects like
 * the sample below. OpenSkyFlightsResponse is itself a list, so DataContractJsonSerializer can
 * fill it straight from that array. Each element's members are matched to JSON keys by the names
 * in their DataMember attributes.
 */
using System;
using System.Runtime.Serialization;

namespace BellaRia
{
    /*
     * 
     * [
{
    "icao24": "e015b4",
    "firstSeen": 1612696114,
    "estDepartureAirport": "SAEZ",
    "lastSeen": 1612708013,
    "estArrivalAirport": "SCEL",
    "callsign": "JAM3400",
    "estDepartureAirportHorizDistance": 10465,
    "estDepartureAirportVertDistance": 613,
    "estArrivalAirportHorizDistance": 1353,
    "estArrivalAirportVertDistance": 358,
    "departureAirportCandidatesCount": 9,
    "arrivalAirportCandidatesCount": 9
}, ...

     */
    [DataContract]
    public class OpenSkyFlight
    {
        [DataMember(Name = "icao24")]
        public string icao24;
        /// <summary>
        /// firstSeen and lastSeen are Unix seconds, as in the sample. OpenSkyClient sorts on
        /// lastSeen to pick the most recent flight.
        /// </summary>
        [DataMember(Name = "firstSeen")]
        public Int32 firstSeen;
        [DataMember(Name = "estDepartureAirport")]
        public string estDepartureAirport;
        [DataMember(Name = "lastSeen")]
        public Int32 lastSeen;
        [DataMember(Name = "estArrivalAirport")]
        public String estArrivalAirport;
        [DataMember(Name = "callsign")]
        public String callsign;
        [DataMember(Name = "estDepartureAirportHorizDistance")]
        public String estDepartureAirportHorizDistance; // null if no valid estimate possible
        [DataMember(Name = "estDepartureAirportVertDistance")]
        public String estDepartureAirportVertDistance;
        [DataMember(Name = "estArrivalAirportHorizDistance")]
        public String estArrivalAirportHorizDistance; // null if no valid estimate possible
        [DataMember(Name = "estArrivalAirportVertDistance")]
        public String estArrivalAirportVertDistance;
        [DataMember(Name = "departureAirportCandidatesCount")]
        public Int32 departureAirportCandidatesCount;
        [DataMember(Name = "arrivalAirportCandidatesCount")]
        public Int32 arrivalAirportCandidatesCount;

        /// <summary>
        /// DataContractJsonSerializer does not run constructors when it creates objects, so nothing
        /// placed here would apply to decoded flights.
        /// </summary>
        public OpenSkyFlight()
        {
        }

        public OpenSkyFlight(object raw)
        {
            if (raw != null)
            {
                object[] flight = (object[])raw;
            }
        }
    }

    /// <summary>
    /// CollectionDataContract lets the list map to a JSON array instead of a JSON object.
    /// </summary>
    [CollectionDataContract]
    public class OpenSkyFlightsResponse : System.Collections.Generic.List<OpenSkyFlight>
    {
    }
}
