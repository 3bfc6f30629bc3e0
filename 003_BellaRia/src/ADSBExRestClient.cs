/*
 * Fetches data from an HTTP endpoint and returns it in one of two forms: an ADSBExResponse decoded
 * with DataContractJsonSerializer, or the raw body text. EndPoint must be set before either
 * request method runs, through the string constructor or the internal setter. Each call builds a
 * fresh HttpWebRequest that carries no body. Both paths share the same status check, and they
 * return null or an empty string only when the response has no stream.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;

namespace BellaRia
{
    /*
     * {
    "ac": [{
        "hex": "06a120",
        "type": "adsb_icao",
        "flight": "TVG4267 ",
        "r": "D-AXAN",
        "t": "A320",
        "desc": "AIRBUS A-320-232",
        "alt_baro": 21600,
        "alt_geom": 21675,
        "gs": 502.8,
        "baro_rate": -1536,
        "nav_altitude_mcp": 21792,
        "nav_heading": 77.99,
        "squawk": "5114",
        "category": "A3",
        "nav_qnh": 1019.2,
        "true_heading": 77.97,
        "track": 78.05,
        "geom_rate": -1504,
        "messages": 406,
        "emergency": "none"
    }],
    "msg": "No error",
    "now": 1589112077675,
    "total": 1,
    "ctime": 1589112078312,
    "ptime": 13
}
     */
    public class ADSBExRestClient
    {
        /// <summary>
        /// Full request URL. The parameterless constructor leaves it null, and WebRequest.Create
        /// then throws ArgumentNullException.
        /// </summary>
        internal string EndPoint { get; set; }
        internal HttpVerb Method { get; set; }
        internal string ContentType { get; set; }

        public ADSBExRestClient()
        {
            // Both constructors default to POST, and every request sets ContentLength to 0, so no
            // body is ever written.
            Method = HttpVerb.POST;
            ContentType = "text/xml";
        }

        public ADSBExRestClient(string endpoint)
        {
            EndPoint = endpoint;
            Method = HttpVerb.POST;
            ContentType = "text/xml";
        }

        public ADSBExResponse MakeRequest()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(EndPoint);
            request.Method = Method.ToString();
            request.ContentLength = 0;
            request.ContentType = ContentType;

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                string responseValue = string.Empty;

                // GetResponse already throws WebException for error statuses, so this branch only
                // sees codes other than 200 that come back normally.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    string message = string.Format("Request failed. Received HTTP {0}", response.StatusCode);
                    throw new ApplicationException(message);
                }

                // grab the response
                using (Stream responseStream = response.GetResponseStream())
                {
                    if (responseStream != null)
                    {
                        var dcjs = new DataContractJsonSerializer(typeof(ADSBExResponse));
                        // ReadObject decodes the whole stream in one pass. A body that is not
                        // valid JSON throws SerializationException out to the caller.
                        var val = dcjs.ReadObject(responseStream);
                        var result = val as ADSBExResponse;

                        return result;
                    }
                }
            }

            // Reached only when GetResponseStream gave null.
            return null;
        }

        public string MakeRequestString()
        {
            // An empty suffix requests EndPoint unchanged.
            return MakeRequestString("");
        }

        public string MakeRequestString(string parameters)
        {

            // The suffix is appended with no separator, so it must carry its own "?", "&" or "/".
            // For example, an EndPoint ending in "api/" plus "lat/10" requests a URL ending in
            // "api/lat/10".
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(EndPoint + parameters);
            request.Method = Method.ToString();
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
                            // The StreamReader reads the whole body as text, detecting a byte
                            // order mark and otherwise using UTF-8.
                            responseValue = reader.ReadToEnd();
                        }
                    }
                }

                return responseValue;
            }
        }
    }

}
