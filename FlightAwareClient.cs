/*
 * Queries the FlightXML2 JSON service for airborne aircraft around a position, and for the details
 * of one flight, and turns the replies into OnlineAircraft and AiAircraft fields. GetAircraftList
 * and GetFlightData share one FlightAwareRestClient, which whichever of them runs first creates.
 * Each call sets EndPoint before it makes a request, so EndPoint always holds the URL of the
 * current request. Airline, airport and model lookups go through the shared Definitions instance.
 */
using System;
using System.Collections.Generic;
    using System.Windows.Forms;

namespace BellaRia
{
    public class FlightAwareClient : OnlineClientSC
    {
        private Definitions profile = Definitions.Instance;
        /// <summary>
        /// Created on first use and then reused by both request methods.
        /// </summary>
        private FlightAwareRestClient client;

        public FlightAwareClient()
		{

		}

        public override void Connect()
        {
        }

        /// <summary>
        /// Builds a box from the points at rangeInMiles times sqrt(2) to the southwest (225 degrees)
        /// and northeast (45 degrees) of refPos. The corners lie at that distance along the
        /// diagonals, so the box holds the whole circle. Flights outside the circle are then
        /// dropped by distance.
        /// </summary>
        public override List<OnlineAircraft> GetAircraftList(GeoLocation refPos, double rangeInMiles)
        {
            List<OnlineAircraft> aircraftList = new List<OnlineAircraft>();

            // SetResultSize runs only here, when this method creates the client; if GetFlightData
            // created the client earlier, it never runs.
            if (client == null)
            {
                client = new FlightAwareRestClient();
                SetResultSize();
            }
            GeoLocation sw = GeoCalc.FindPointAtDistanceFrom(refPos, 225, rangeInMiles * Math.Sqrt(2.0));
            GeoLocation ne = GeoCalc.FindPointAtDistanceFrom(refPos, 45, rangeInMiles * Math.Sqrt(2.0));
            // Coordinates are rounded to six places and listed as the southwest latitude and
            // longitude, then the northeast pair, with 100 results asked for from offset 0.
            string queryArgs = "query=-latlong {" + Math.Round(sw.Latitude, 6) + " " + Math.Round(sw.Longitude, 6) + " "
                + Math.Round(ne.Latitude, 6) + " " + Math.Round(ne.Longitude, 6) + "} -inAir 1"
                + "&howMany=100&offset=0";
            // Numbers are concatenated using the current culture, so where the decimal separator
            // is a comma, 52,123456 would break the query; this turns it into 52.123456.
            queryArgs = queryArgs.Replace(',', '.');
            client.EndPoint = "http://flightxml.flightaware.com/json/FlightXML2/Search?" + queryArgs;
            SearchResponse searchResponse = client.MakeRequest();
            foreach (InFlightAircraftStruct acft in searchResponse.SearchResult.aircraft)
            {
                // The altitude field is multiplied by 100, so 350 becomes 35000 in the position.
                GeoLocation pos = new GeoLocation(Convert.ToDouble(acft.latitude), Convert.ToDouble(acft.longitude)
                    , Convert.ToDouble(acft.altitude) * 100);
                // The box corners reach past the circle, so flights in the corners are dropped
                // here; the distance in feet is divided by Definitions.NmInFeet before it is
                // compared with rangeInMiles.
                double distance = GeoCalc.distanceFeet(refPos, pos) / Definitions.NmInFeet;
                if (distance <= rangeInMiles)
                {
                    // The callsign is the ident up to its first '-', so ABC123-5 gives ABC123; an
                    // ident with no '-' makes IndexOf return -1 and Substring throw, which ends
                    // the whole call.
                    string callsign = acft.faFlightID.Substring(0, acft.faFlightID.IndexOf('-')).Trim();
                    OnlineAircraft oAcft = new OnlineAircraft(callsign, callsign, pos);
                    // Uses the reported ground speed as given, in knots.
                    oAcft.position.GroundSpeed = Convert.ToDouble(acft.groundspeed);
                    // Derived from the ground speed and altitude already set, so it must follow
                    // those assignments.
                    oAcft.position.AirSpeed = GeoCalc.GetIasFromGsFactor(oAcft.position.GroundSpeed, oAcft.position.Altitude);
                    oAcft.position.Heading = Convert.ToDouble(acft.heading);
                    oAcft.airlineCode = profile.GetAirlineForFlight(callsign);
                    oAcft.type = acft.type;
                    oAcft.from = profile.GetAirportForIcao(acft.origin);
                    oAcft.to = profile.GetAirportForIcao(acft.destination);
                    aircraftList.Add(oAcft);
                }
            }
            return aircraftList;
        }

        /// <summary>
        /// Sets a result cap of 100, matching howMany in the search; the reply is read and
        /// discarded, and EndPoint keeps this URL until the next call replaces it.
        /// </summary>
        public void SetResultSize()
        {
            client.EndPoint = "http://flightxml.flightaware.com/json/FlightXML2/SetMaximumResultSize?max_size=100";
            string s= client.MakeRequestString()??"";
        }

        public override void GetFlightData(AiAircraft acft)
        {
            if (client == null)
            {
                client = new FlightAwareRestClient();
            }
            client.EndPoint = "http://flightxml.flightaware.com/json/FlightXML2/FlightInfoEx?ident=" + acft.callsign+"&howMany=1&offset=0";
            FlightInfoExResponse searchResponse = client.MakeInfoRequest();
            // acft is left unchanged when the reply has no result or an empty flights array;
            // otherwise only the first flight is used.
            if (searchResponse.FlightInfoExResult != null && searchResponse.FlightInfoExResult.flights!=null && searchResponse.FlightInfoExResult.flights.Length>0)
            {
                FlightExStruct acft1 = searchResponse.FlightInfoExResult.flights[0];
                acft.displayedType = acft1.aircrafttype;
                // Runs after displayedType is set, so it receives the aircraft with the type from
                // this reply.
                profile.GetModelFromDatabase(acft);
                acft.fromICAO = profile.GetAirportForIcao(acft1.origin);
                acft.toICAO = profile.GetAirportForIcao(acft1.destination);
            }
        }

        public override void OnlineClientSC_FormClosing(object sender, FormClosingEventArgs e)
        {
        }
    }
}
