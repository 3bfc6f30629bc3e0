/*
 * Calls an HTTP service with Basic authentication and decodes the JSON reply with
 * DataContractJsonSerializer into a SearchResponse or a FlightInfoExResponse, or returns it as raw
 * text. Every method builds its own GET request against EndPoint. There is no constructor argument
 * for EndPoint here, so it must be set through the internal setter first. MakeRequest and
 * MakeInfoRequest take the user name and key from the shared Definitions instance, while
 * MakeRequestString builds its header from the literal values written in its body. HttpVerb,
 * declared here, also supplies the method name for the other REST clients.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace BellaRia
{
    /// <summary>
    /// Wraps the object under the top-level "SearchResult" key of the reply. The DataMember name
    /// must match that key exactly, or SearchResult stays null after decoding.
    /// </summary>
    [DataContract]
    public class SearchResponse
    {
        [DataMember(Name = "SearchResult")]
        public InFlightStruct SearchResult;
    }
    public class FlightAwareRestClient
    {
        internal string EndPoint { get; set; }
        internal HttpVerb Method { get; set; }
        internal string ContentType { get; set; }
        /// <summary>
        /// Shared Definitions instance, fetched once when the client is created and then read for
        /// credentials on every request.
        /// </summary>
        private Definitions profile = Definitions.Instance;

        public FlightAwareRestClient()
        {
            // GET with ContentLength 0 sends no body, but ContentType is still set on each
            // request.
            Method = HttpVerb.GET;
            ContentType = "text/xml";
        }

        public SearchResponse MakeRequest()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(EndPoint);
            request.Method = Method.ToString();

            // calculate Authentication base64
            string user = profile.FlightAwareUser;
            string apiKey = profile.FlightAwareApiKey;
            // The header value is Base64 of "user:key" taken as ISO-8859-1 bytes. For user "a" and
            // key "b", the bytes 61 3A 62 encode to "YTpi", which is sent as "Basic YTpi".
            string authInfo = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(user + ":" + apiKey));
            // Headers are added before GetResponse because they cannot be changed once the request
            // has been sent.
            request.Headers.Add("Authorization", "Basic " + authInfo);

            request.ContentLength = 0;
            request.ContentType = ContentType;

            // The response is disposed when this block ends, including when the status check below
            // throws.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                string responseValue = string.Empty;

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    string message = String.Format("Request failed. Received HTTP {0}",response.StatusCode);
                    throw new ApplicationException(message);
                }

                // grab the response
                using (Stream responseStream = response.GetResponseStream())
                {
                    if (responseStream != null)
                    {
                        var dcjs = new DataContractJsonSerializer(typeof(SearchResponse));
                        // Decodes the stream straight into SearchResponse. Members missing from
                        // the JSON keep their default values, and malformed JSON throws
                        // SerializationException to the caller.
                        var val = dcjs.ReadObject(responseStream);
                        var result = val as SearchResponse;

                        return result;
                    }
                }
            }

            // Reached only when no response stream was returned.
            return null;
        }

        //{
        //    "FlightInfoExResult": {
        //        "flights": [

        //          "faFlightID": "VIR551-1574054735-airline-0000",
        //          "ident": "VIR551",
        //          "ident_icao": "VIR551",
        //          "ident_iata": "VS551",
        //          "actual_runway_off": 1120529600,
        //          "actual_runway_on": 1120541940,
        //          "actual_off": 1120528460,
        //          "actual_on": 1120543740,
        //          "foresight_predictions_available": false,
        //          "predicted_out": 1120528460,
        //          "predicted_off": 1120529600,
        //          "predicted_on": 1120541940,
        //          "predicted_in": 1120543740,
        //          "predicted_out_improvement": null,
        //          "predicted_off_improvement": null,
        //          "predicted_on_improvement": null,
        //          "predicted_in_improvement": null,
        //          "origin": {
        //            "code": "EGCC",
        //            "code_icao": "EGCC",
        //            "code_iata": "MAN",
        //            "code_lid": null,
        //            "timezone": "Europe/London",
        //            "name": "Manchester",
        //            "city": "Manchester",
        //            "airport_info_url": "/airports/EGCC"
        //          },
        //          "destination": {
        //            "code": "KJFK",
        //            "code_icao": "KJFK",
        //            "code_iata": "JFK",
        //            "code_lid": null,
        //            "timezone": "America/New_York",
        //            "name": "New York Jfk International",
        //            "city": "New York",
        //            "airport_info_url": "/airports/KJFK"
        //          },
        //          "departure_delay": 1120056476,
        //          "arrival_delay": 1120056424,
        //          "filed_ete": 37680,
        //          "progress_percent": 97,
        //          "status": "Arrived / Gate Arrival",
        //          "aircraft_type": "A343",
        //          "route_distance": null,
        //          "filed_airspeed_kts": null,
        //          "filed_altitude": null,
        //          "route": "CPT DIBED 57N020W 58N030W 60N040W CAMTO",
        //          "baggage_claim": null,
        //          "seat_number": null,
        //          "gate_origin": "63",
        //          "gate_destination": "8",
        //          "terminal_origin": null,
        //          "terminal_destination": null,
        //          "type": "Airline",
        //          "diverted": false,
        //          "cancelled": false,
        //          "position_only": false
        //        }
        //      ]
        //    }
        //}

        public FlightInfoExResponse MakeInfoRequest()
        {
            // Follows the same steps as MakeRequest, including the profile credentials and the
            // status check. The only difference is the target type, whose expected reply is shown
            // in the sample above.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(EndPoint);
            request.Method = Method.ToString();

            // calculate Authentication base64
            string user = profile.FlightAwareUser;
            string apiKey = profile.FlightAwareApiKey;
            string authInfo = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(user + ":" + apiKey));
            request.Headers.Add("Authorization", "Basic " + authInfo);

            request.ContentLength = 0;
            request.ContentType = ContentType;

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                string responseValue = string.Empty;

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    string message = String.Format("Request failed. Received HTTP {0}", response.StatusCode);
                    throw new ApplicationException(message);
                }

                // grab the response
                using (Stream responseStream = response.GetResponseStream())
                {
                    if (responseStream != null)
                    {
                        var dcjs = new DataContractJsonSerializer(typeof(FlightInfoExResponse));
                        var val = dcjs.ReadObject(responseStream);
                        // The as cast gives null instead of throwing if the decoded object is not
                        // a FlightInfoExResponse.
                        var result = val as FlightInfoExResponse;

                        return result;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the body as undecoded text. It uses the same Basic header scheme, but the user
        /// and key come from the literals below rather than from the profile.
        /// </summary>
        public string MakeRequestString()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(EndPoint);
            request.Method = Method.ToString();

            // calculate Authentication base64
            string user = "example_user";
            string apiKey = "YOUR_FLIGHTAWARE_API_KEY";
            string authInfo = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(user + ":" + apiKey));
            request.Headers.Add("Authorization", "Basic " + authInfo);

            request.ContentLength = 0;
            request.ContentType = ContentType;

            request.ContentLength = 0;
            request.ContentType = ContentType;

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                string responseValue = string.Empty;

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    string message = String.Format("Request failed. Received HTTP {0}", response.StatusCode);
                    throw new ApplicationException(message);
                }

                // grab the response
                using (Stream responseStream = response.GetResponseStream())
                {
                    if (responseStream != null)
                    {
                        using (StreamReader reader = new StreamReader(responseStream))
                        {
                            // Reads the whole body into one string. An empty string is returned
                            // only when there was no stream.
                            responseValue = reader.ReadToEnd();
                        }
                    }
                }

                return responseValue;
            }
        }


    }

    /// <summary>
    /// The member names are sent as the HTTP method through ToString, so they must stay spelled
    /// exactly as the HTTP verbs: GET goes out as "GET".
    /// </summary>
    enum HttpVerb
    {
        GET,
        POST
    }
}
