/*
 * Polls the FlightAware FlightXML2 JSON service for airborne aircraft around a position and turns
 * each result into an OnlineAircraft. It also fills in type and route details for a single
 * AiAircraft looked up by its callsign. One FlightAwareRestClient is created on first use and then
 * reused. Every request first sets the client's EndPoint and then calls one of its request
 * methods, so EndPoint is shared state that each call overwrites.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;

namespace BellaRia
{
    public class FlightAwareClient : OnlineClientSC
    {
        /// <summary>
        /// Shared Definitions singleton, used here to resolve airlines, airports and aircraft
        /// models.
        /// </summary>
        private Definitions profile = Definitions.Instance;

        /// <summary>
        /// Stays null until the first call to GetAircraftList or GetFlightData, which creates it.
        /// </summary>
        private FlightAwareRestClient client = null;

        /// <summary>
        /// No connection step is needed, because the REST client is created on the first request.
        /// </summary>
        public override void Connect()
        {
        }

        public override List<OnlineAircraft> GetAircraftList(GeoLocation refPos, double rangeInMiles)
        {
            List<OnlineAircraft> resList = new List<OnlineAircraft>();

            // initialize the client if not done yet
            if (client == null)
            {
                client = new FlightAwareRestClient();
                // Runs only when GetAircraftList creates the client. A client first created by
                // GetFlightData never sends this request.
                SetResultSize();
            }

            // Corners at bearings 225 and 45, each at range times sqrt(2), make a box around the range
            // circle. The distance check below trims it back to a circle.
            GeoLocation nw = GeoCalc.FindPointAtDistanceFrom(refPos, 225.0, rangeInMiles * Math.Sqrt(2.0));
            // Example: with a range of 50, each corner lies about 70.71 away, so the box edges sit
            // 50 north, south, east and west of refPos.
            GeoLocation se = GeoCalc.FindPointAtDistanceFrom(refPos, 45.0, rangeInMiles * Math.Sqrt(2.0));

            //build endpoint
            string endPoint = "query=-latlong {"+Math.Round(nw.Latitude, 6) + " " + Math.Round(nw.Longitude, 6) + " " + Math.Round(se.Latitude, 6) + " " + Math.Round(se.Longitude, 6) + "} -inAir 1"+"&howMany=100&offset=0";
            // Under a culture with a decimal comma, the rounded coordinates print as "47,123456".
            // This turns them into dots; the query holds no other commas.
            endPoint = endPoint.Replace(',', '.');
            client.EndPoint = "http://flightxml.flightaware.com/json/FlightXML2/Search?"+endPoint;

            // response
            InFlightResponse response = (InFlightResponse)client.MakeRequest();

            foreach (InFlightAircraftStruct acft in response.SearchResult.aircraft)
            {
                // The altitude field is scaled by 100, so a reported 350 becomes 35000 on the
                // position.
                GeoLocation onlinePos = new GeoLocation(Convert.ToDouble(acft.latitude), Convert.ToDouble(acft.longitude), (Convert.ToDouble(acft.altitude) * 100.0));
                // The distance comes back in feet and is divided by Definitions.NmInFeet before it
                // is compared with rangeInMiles. Aircraft that fall in the box corners but outside
                // the circle are skipped.
                double dist = GeoCalc.distanceFeet(refPos, onlinePos) / Definitions.NmInFeet;
                if (dist > rangeInMiles)
                    continue;
                //callsign is the faFlightID part before '-'
                string callsign = acft.faFlightID.Substring(0, acft.faFlightID.IndexOf('-')).Trim();
                // The callsign fills both the icao24 slot and the callsign slot.
                OnlineAircraft u = new OnlineAircraft(callsign, callsign, onlinePos);
                u.position.GroundSpeed = Convert.ToDouble(acft.groundspeed);
                u.position.AirSpeed = GeoCalc.GetIasFromGsFactor(u.position.GroundSpeed, u.position.Altitude);
                u.position.Heading = Convert.ToDouble(acft.heading);
                u.airlineCode = profile.GetAirlineForFlight(callsign);

                //extract some info if present
                u.type = acft.type;
                u.from = profile.GetAirportForIcao(acft.origin);
                u.to = profile.GetAirportForIcao(acft.destination);

                resList.Add(u);
            }
            return resList;
        }

        public void SetResultSize()
        {
            // endpoint-URL
            client.EndPoint = "http://flightxml.flightaware.com/json/FlightXML2/SetMaximumResultSize?max_size=100";
            // Sent once per client, before the first search overwrites EndPoint.
            client.MakeRequestString();
        }

        public override void GetFlightData(AiAircraft acft)
        {
            if (client == null)
                client = new FlightAwareRestClient();
            client.EndPoint = "http://flightxml.flightaware.com/json/FlightXML2/FlightInfoEx?ident="+acft.callsign+"&howMany=1&offset=0";
            FlightInfoExResponse res = client.MakeInfoRequest();
            // If no flight comes back, the aircraft is left unchanged.
            if ((res.FlightInfoExResult != null) && (res.FlightInfoExResult.flights != null) && (res.FlightInfoExResult.flights.Length > 0))
            {
                // Only the first flight is used, which matches howMany=1 in the request.
                FlightExStruct fl = res.FlightInfoExResult.flights[0];
                acft.displayedType = fl.aircrafttype;

                profile.GetModelFromDatabase(acft);
                acft.fromICAO = profile.GetAirportForIcao(fl.origin);
                acft.toICAO = profile.GetAirportForIcao(fl.destination);
            }
        }

        public override void OnlineClientSC_FormClosing(object sender, FormClosingEventArgs e)
        {

        }
    }
}
