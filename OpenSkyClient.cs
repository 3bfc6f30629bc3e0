/*
 * Turns OpenSky state vectors into OnlineAircraft for aircraft near a reference position. It also
 * fills route and model details for one aircraft from its flights of the last 24 hours. Two
 * OpenSkyRestClient instances are created on first use and then kept: one fixed to the all-states
 * URL, and one whose EndPoint is rewritten for every flight query. No connection is held between
 * calls, so Connect and the closing handler have nothing to do.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BellaRia
{
    public class OpenSkyClient : OnlineClientSC
    {
        private Definitions profile = Definitions.Instance;
        OpenSkyRestClient statesClient;
        OpenSkyRestClient flightsClient;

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
            List<OnlineAircraft> list = new List<OnlineAircraft>();

            // The configured OpenSkyUrl base is joined without a separator, so it must end in a
            // slash.
            string r = ServiceAddress.Get("OpenSkyUrl") + "api/states/all";
            if (statesClient == null) statesClient = new OpenSkyRestClient(r);

            // Errors from this request are not caught here and reach the caller.
            OpenSkyStatesResponse resultStates = statesClient.MakeStatesRequest();

            foreach (OpenSkyState state in resultStates.states)
            {
                // velocity is in metres per second. Multiplying by 3600 gives metres per hour,
                // which is then divided by Definitions.NmInMeters to get knots; 245.01 m/s becomes
                // 882036 before the division.
                double speedKt = Convert.ToDouble(state.velocity) * 60 * 60 / Definitions.NmInMeters;

                // OpenSkyState leaves a field at 0 when the feed sent null. A zero latitude or
                // longitude therefore marks a missing position, and such aircraft are skipped
                // along with those without a callsign.
                if (state.callsign == null || state.callsign.Length == 0 || state.latitude == 0 || state.longitude == 0)
                    continue;

                GeoLocation location = new GeoLocation(Convert.ToDouble(state.latitude), Convert.ToDouble(state.longitude), Convert.ToDouble(state.baro_altitude) * Definitions.MetersInFeet);
                location.VerticalSpeed = Convert.ToDouble(state.vertical_rate) * Definitions.MetersInFeet * 60;

                // rangeInMiles is compared against this distance, which is in nautical miles.
                double distNm = GeoCalc.distanceFeet(refPos, location) / Definitions.NmInFeet;
                if (distNm > rangeInMiles)
                    continue;

                // OpenSky pads callsigns with spaces, as in "BAW9     ", so the trimmed form is
                // used both for the aircraft and for the airline lookup.
                OnlineAircraft onlineAircraft = new OnlineAircraft(state.icao24, state.callsign.Trim(), location);
                onlineAircraft.flightNumber = extractFlightNumber(onlineAircraft.callsign);
                onlineAircraft.position.OnGround = state.on_ground ? 1 : 0;
                onlineAircraft.position.GroundSpeed = speedKt;
                onlineAircraft.position.AirSpeed = GeoCalc.GetIasFromGsFactor(onlineAircraft.position.GroundSpeed, onlineAircraft.position.Altitude);
                onlineAircraft.position.Heading = Convert.ToDouble(state.true_track);
                onlineAircraft.airlineCode = profile.GetAirlineForFlight(state.callsign.Trim());

                list.Add(onlineAircraft);

                if (Definitions.logDataStream)
                {
                    profile.logIt(state.icao24 + "|" + state.callsign + "|" + state.latitude + "|" + state.longitude + "|" + state.baro_altitude + "|" + state.velocity + "|" + state.true_track + "|" + state.vertical_rate + "|" + state.on_ground.ToString() + "| | ") ;
                }
            }

            return list;
        }

        public override void GetFlightData(AiAircraft acft)
        {
            try
            {
                // get date, now and yesterday

                DateTime dateTime = DateTime.Now;
                dateTime = dateTime.ToUniversalTime();
                Int64 unixDateTime = dateTime.Ticks;
                dateTime = new DateTime(1970, 1, 1);
                // Whole seconds since the Unix epoch, taken from the tick difference and rounded
                // by Convert.ToInt32. The begin of the query window is 24 * 60 * 60 = 86400
                // seconds earlier.
                int unixNow = Convert.ToInt32(new TimeSpan(unixDateTime - dateTime.Ticks).TotalSeconds);

                string r = ServiceAddress.Get("OpenSkyUrl") + "api/flights/aircraft?icao24=" + acft.icao24 + "&begin=" + (unixNow - 24 * 60 * 60) + "&end=" + unixNow;
                // The flights client is reused, so its EndPoint is replaced on every call to point
                // at this aircraft and time window.
                if (flightsClient == null)
                {
                    flightsClient = new OpenSkyRestClient(r);
                }
                else
                    flightsClient.EndPoint = r;
                OpenSkyFlightsResponse flightsResult = flightsClient.MakeFlightsRequest();
                if (flightsResult != null)
                {
                    // sort descending by last seen date
                    flightsResult.Sort((OpenSkyFlight c1, OpenSkyFlight c2) => c2.lastSeen.CompareTo(c1.lastSeen));

                    // An empty list makes this index throw. The catch below swallows that, leaving
                    // acft unchanged.
                    OpenSkyFlight flight = flightsResult[0];
                    acft.fromICAO = profile.GetAirportForIcao(flight.estDepartureAirport);
                    acft.toICAO = profile.GetAirportForIcao(flight.estArrivalAirport);

                    Icao24Assignment icao = profile.GetModelForIcao24(acft.icao24);
                    if (icao != null)
                    {
                        acft.displayedType = icao.typeIcao;
                        acft.title = icao.title;
                    }
                    else
                        profile.GetModelFromDatabase(acft);
                }
            }
            catch { }
        }
    }
}
