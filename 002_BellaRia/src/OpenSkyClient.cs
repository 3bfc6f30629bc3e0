/*
 * Pulls live aircraft from the OpenSky REST API and turns them into OnlineAircraft within a range
 * of a reference position. It also looks up recent flights for one aircraft to fill in its route
 * and model. GetAircraftList fetches every state vector in one request, drops entries without a
 * callsign or coordinates, converts units and adds airline data from the shared Definitions
 * profile. GetFlightData queries the last 24 hours of flights for one icao24 and uses the most
 * recently seen one. Each request type keeps its own lazily created REST client for the lifetime
 * of this object.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BellaRia
{
  public class OpenSkyClient : OnlineClientSC
  {
    /// <summary>
    /// Created on first use with the fixed states endpoint and reused for every later list request.
    /// </summary>
    private OpenSkyRestClient statesClient;
    /// <summary>
    /// Reused across calls, but its EndPoint is replaced on each GetFlightData call because the
    /// query string differs per aircraft and time.
    /// </summary>
    private OpenSkyRestClient flightsClient;
    private Definitions profile = Definitions.Instance;

    public OpenSkyClient() : base()
    {
    }

    public override void OnlineClientSC_FormClosing(object sender, FormClosingEventArgs e)
    {

    }

    public override void Connect()
    {
    }

    public override List<OnlineAircraft> GetAircraftList(GeoLocation refPos, double rangeInMiles)
    {

      List<OnlineAircraft> returnlist = new List<OnlineAircraft>();
      string endpoint = "https://opensky-network.org/api/states/all";

      if (statesClient == null ) {
        statesClient = new OpenSkyRestClient(endpoint);
      }
      OpenSkyStatesResponse response = statesClient.MakeStatesRequest();
                
      List<OpenSkyState> states = response.states;
      foreach(OpenSkyState state in states) {
        // Per-second speed times 3600 gives a per-hour value, which is then divided by
        // Definitions.NmInMeters; e.g. 100 per second becomes 360000 / NmInMeters.
        double groundSpeedKt = Convert.ToDouble(state.velocity) * 60 * 60 / Definitions.NmInMeters;
        // Null or empty callsigns are dropped before any position work; the callsign is trimmed
        // wherever it is used for the aircraft and the airline lookup.
        if (state.callsign != null && state.callsign.Length > 0) {
          // Crucial data
          if (state.latitude != 0 && state.longitude != 0) {
            // Unset coordinates stay at the decimal default 0 in OpenSkyState, so the check above
            // drops states with null coordinates as well as exact zeros.
            GeoLocation position = new GeoLocation(Convert.ToDouble(state.latitude), Convert.ToDouble(state.longitude), Convert.ToDouble(state.baro_altitude) * Definitions.MetersInFeet);
            // The vertical rate is scaled by Definitions.MetersInFeet and by 60 to turn a
            // per-second rate into a per-minute one.
            position.VerticalSpeed = Convert.ToDouble(state.vertical_rate) * Definitions.MetersInFeet * 60;

            // distance in range
            if ((GeoCalc.distanceFeet(refPos, position) / Definitions.NmInFeet) <= rangeInMiles) {
              OnlineAircraft acft = new OnlineAircraft(state.icao24, state.callsign.Trim(), position);
              acft.flightNumber = extractFlightNumber(acft.callsign);
              acft.position.OnGround = state.on_ground ? 1 : 0;
              acft.position.GroundSpeed = groundSpeedKt;
              // Airspeed is derived from the converted ground speed and from the altitude already
              // converted inside the GeoLocation.
              acft.position.AirSpeed = GeoCalc.GetIasFromGsFactor(acft.position.GroundSpeed, acft.position.Altitude);
              acft.position.Heading = Convert.ToDouble(state.true_track);
              acft.airlineCode = profile.GetAirlineForFlight(state.callsign.Trim());
              returnlist.Add(acft);
              // The logged line holds the raw feed values, not the converted ones, separated by
              // pipes and ending in two blank fields.
              if (Definitions.logDataStream) profile.logIt(state.icao24 + "|" + state.callsign + "|" + state.latitude + "|" + state.longitude + "|" + state.baro_altitude + "|" + state.velocity + "|" + state.true_track + "|" + state.vertical_rate + "|" + state.on_ground.ToString() + "| | ");
            }
          }
        }
      }
      return returnlist;
    }

    public override void GetFlightData(AiAircraft acft)
    {
      // Any exception from the request, the parsing or the lookups is swallowed by the catch
      // below, leaving acft with whatever fields were set before it.
      try {
        string endpoint;
        // get current time
        DateTime today = DateTime.Now;
        today = today.ToUniversalTime();

        // Unix time in seconds is computed as the UTC ticks minus the ticks of 1970-01-01, taken
        // as TotalSeconds and converted to an int.
        long currentTime = today.Ticks;
        DateTime jan1st1970 = new DateTime(1970, 1, 1);
        int currentTimeTicks = Convert.ToInt32(new TimeSpan(currentTime - jan1st1970.Ticks).TotalSeconds);

        // The query window runs from 86400 seconds (24 hours) before now up to now; e.g.
        // now=1000000 gives begin=913600 and end=1000000.
        endpoint = "https://opensky-network.org/api/flights/aircraft?icao24=" + acft.icao24 + "&begin=" + (currentTimeTicks - 86400) + "&end=" + currentTimeTicks;
        if (flightsClient == null) {
          flightsClient = new OpenSkyRestClient(endpoint);
        } else {
          flightsClient.EndPoint = endpoint;
        }
        OpenSkyFlightsResponse response = flightsClient.MakeFlightsRequest();
        if (response != null) {
          // Sorting by lastSeen in descending order puts the most recently seen flight at index 0.
          response.Sort((OpenSkyFlight c1, OpenSkyFlight c2) => c2.lastSeen.CompareTo(c1.lastSeen));
          OpenSkyFlight flight = response[0];
          // Departure and arrival come from OpenSky's estimated airports, mapped through the
          // profile.
          acft.fromICAO = profile.GetAirportForIcao(flight.estDepartureAirport);
          acft.toICAO = profile.GetAirportForIcao(flight.estArrivalAirport);
          // A known icao24 assignment supplies the type and title directly; otherwise the profile
          // fills the aircraft from its database.
          Icao24Assignment model = profile.GetModelForIcao24(acft.icao24);
          if (model != null) {
            acft.displayedType = model.typeIcao;
            acft.title = model.title;
          } else {
            profile.GetModelFromDatabase(acft);
          }
        }
      } catch { }
    }
  }
}
