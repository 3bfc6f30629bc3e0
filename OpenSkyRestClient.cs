/*
 * Sends GET requests to OpenSky and returns the reply as an OpenSkyStatesResponse, an
 * OpenSkyFlightsResponse or plain text. EndPoint holds the complete URL and is set by the caller.
 * The caller may change it between calls, as OpenSkyClient does for flight queries. The states
 * path has to run CompileStates on the decoded object, because state vectors arrive as positional
 * arrays that only OpenSkyState turns into named fields.
 */
using System;
using System.Net;
using System.IO;
using System.Security.Policy;
using System.Runtime.Serialization.Json;

namespace BellaRia
{
    public class OpenSkyRestClient
    {
        /// <summary>
        /// Complete request URL. Requests made while it is still null throw ArgumentNullException
        /// in WebRequest.Create.
        /// </summary>
        internal string EndPoint { get; set; }
        internal HttpVerb Method { get; set; }
        internal string ContentType { get; set; }

        public OpenSkyRestClient()
        {
            Method = HttpVerb.GET;
            ContentType = "text/xml";
        }

        public OpenSkyRestClient(string endpoint)
        {
            EndPoint = endpoint;
            Method = HttpVerb.GET;
            ContentType = "text/xml";
        }

        public OpenSkyStatesResponse MakeStatesRequest()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(EndPoint);
            request.Method = Method.ToString();
            // No body is sent. These properties are set before GetResponse because they cannot
            // change once the request is under way.
            request.ContentLength = 0;
            request.ContentType = ContentType;

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                string responseValue = string.Empty;

                // GetResponse already throws WebException on error statuses, so this check only
                // catches codes other than 200 that return normally.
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
                        var dcjs = new DataContractJsonSerializer(typeof(OpenSkyStatesResponse));
                        // The top-level "time" and "states" keys are matched by DataMember name,
                        // and each state is left as a raw object array.
                        var val = dcjs.ReadObject(responseStream);
                        var result = val as OpenSkyStatesResponse;
                        // OpenSkyClient iterates states as soon as this returns, so the conversion
                        // has to happen before the result is handed out.
                        result.CompileStates();

                        return result;
                    }
                }
            }

            return null;
        }

        public OpenSkyFlightsResponse MakeFlightsRequest()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(EndPoint);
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
                        // The reply is a bare JSON array and is decoded as the list type itself.
                        var dcjs = new DataContractJsonSerializer(typeof(OpenSkyFlightsResponse));
                        var val = dcjs.ReadObject(responseStream);
                        var result = val as OpenSkyFlightsResponse;

                        return result;
                    }
                }
            }

            // Reached only when there was no response stream.
            return null;
        }

        public string MakeRequestString()
        {
            return MakeRequestString("");
        }

        public string MakeRequestString(string parameters)
        {
            // The suffix is appended directly, with no separator added.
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
                            // The whole body is returned as one string, which is empty only if no
                            // stream was given.
                            responseValue = reader.ReadToEnd();
                        }
                    }
                }

                return responseValue;
            }
        }
    }
}
