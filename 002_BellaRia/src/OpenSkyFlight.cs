/*
 * Defines the data contracts that DataContractJsonSerializer fills from OpenSky responses. Flight
 * records map field by field from named JSON members, and a flights response is simply a list of
 * them. The states response holds its aircraft as raw positional arrays, which CompileStates turns
 * into OpenSkyState objects after deserialization.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Collections.Generic;

namespace BellaRia
{
  [DataContract]
  public class OpenSkyFlight
  {
    [DataMember(Name = "icao24")]
    public string icao24;
    [DataMember(Name = "firstSeen")]
    public int firstSeen;
    [DataMember(Name = "estDepartureAirport")]
    public string estDepartureAirport;
    [DataMember(Name = "lastSeen")]
    public int lastSeen;
    [DataMember(Name = "estArrivalAirport")]
    public string estArrivalAirport;
    [DataMember(Name = "callsign")]
    public string callsign;
    [DataMember(Name = "estDepartureAirportHorizDistance")]
    public string estDepartureAirportHorizDistance;
    [DataMember(Name = "estDepartureAirportVertDistance")]
    public string estDepartureAirportVertDistance;
    [DataMember(Name = "estArrivalAirportHorizDistance")]
    public string estArrivalAirportHorizDistance;
    [DataMember(Name = "estArrivalAirportVertDistance")]
    public string estArrivalAirportVertDistance;

    [DataMember(Name = "departureAirportCandidatesCount")]
    public int departureAirportCandidatesCount;
    [DataMember(Name = "arrivalAirportCandidatesCount")]
    public int arrivalAirportCandidatesCount;

    public OpenSkyFlight()
    {

    }

    public OpenSkyFlight(object raw)
    {
      if (raw != null) {
        object[] rawFlight = (object[])raw;
      }
    }
  }

  /// <summary>
  /// Marked as a collection contract so that a top-level JSON array deserializes straight into this
  /// list.
  /// </summary>
  [CollectionDataContract]
  public class OpenSkyFlightsResponse : List<OpenSkyFlight>
  {
  }

  [DataContract]
  public class OpenSkyStatesResponse
  {
    [DataMember(Name = "time")]
    public int time;
    /// <summary>
    /// Each entry is itself an untyped JSON array, so it is kept as object and decoded by position
    /// later.
    /// </summary>
    [DataMember(Name = "states")]
    public object[] statesRaw;

    /// <summary>
    /// Not a data member, so it stays null after deserialization until CompileStates runs.
    /// </summary>
    public List<OpenSkyState> states;

    public void CompileStates()
    {
      // Replaced with a new list on every call, so with no raw states it ends up empty rather than
      // null.
      states = new List<OpenSkyState>();
      if (statesRaw != null) foreach(object raw in statesRaw) {
        states.Add(new OpenSkyState(raw));
      }
    }
  }
}
