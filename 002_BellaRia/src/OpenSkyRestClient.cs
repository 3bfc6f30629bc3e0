/*
 * Performs HTTP requests against a configurable endpoint and returns either deserialized OpenSky
 * responses or the raw body text. Every call builds a fresh HttpWebRequest from the current
 * EndPoint, Method and ContentType, so changing EndPoint between calls redirects the next request.
 * A status other than OK raises an ApplicationException, and a missing response stream yields null
 * or an empty string. States responses are compiled into typed states before they are returned,
 * while flights responses are returned as deserialized.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;

namespace BellaRia
{
  public class OpenSkyRestClient
  {
    /// <summary>
    /// Read at each request, so callers may reuse one instance for different URLs by setting it
    /// between calls.
    /// </summary>
    internal string EndPoint { get; set; }
    internal HttpVerb Method { get; set; }
    internal string ContentType { get; set; }

    /// <summary>
    /// Leaves EndPoint unset, so it has to be assigned before any request method is called.
    /// </summary>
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
      request.ContentLength = 0;
      request.ContentType = ContentType;

      // Disposing the response in this using block releases the connection even when the status
      // check throws.
      using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
        string strResponseValue = string.Empty;
        if (response.StatusCode != HttpStatusCode.OK) {
          throw new ApplicationException(string.Format("Request failed. Received HTTP {0}", response.StatusCode));
        }

        // grab the response
        using (Stream responseStream = response.GetResponseStream()) {
          if (responseStream != null) {
            DataContractJsonSerializer serial = new DataContractJsonSerializer(typeof(OpenSkyStatesResponse));
            OpenSkyStatesResponse orsObject = serial.ReadObject(responseStream) as OpenSkyStatesResponse;
            // Must run before returning so that callers can read states instead of the raw arrays.
            orsObject.CompileStates();
            return orsObject;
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

      using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
        string strResponseValue = string.Empty;
        if (response.StatusCode != HttpStatusCode.OK) {
          throw new ApplicationException(string.Format("Request failed. Received HTTP {0}", response.StatusCode));
        }

        // grab the response
        using (Stream responseStream = response.GetResponseStream()) {
          if (responseStream != null) {
            DataContractJsonSerializer serial = new DataContractJsonSerializer(typeof(OpenSkyFlightsResponse));
            // Returns null if the body does not deserialize to the expected list type.
            return serial.ReadObject(responseStream) as OpenSkyFlightsResponse;
          }
        }
      }
      return null;
    }

    public string MakeRequestString()
    {
      // An empty suffix requests EndPoint unchanged.
      return MakeRequestString("");
    }

    public string MakeRequestString(string parameters)
    {
      // The parameters are appended verbatim with no separator, so they must carry their own "?"
      // or "&", e.g. "?icao24=abc".
      HttpWebRequest request = (HttpWebRequest)WebRequest.Create(EndPoint + parameters);
      request.Method = Method.ToString();
      request.ContentLength = 0;
      request.ContentType = ContentType;
      using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
        string strResponseValue = string.Empty;
        if (response.StatusCode != HttpStatusCode.OK) {
          throw new ApplicationException(string.Format("Request failed. Received HTTP {0}", response.StatusCode));
        }

        // grab the response
        using (Stream responseStream = response.GetResponseStream()) {
          if (responseStream != null)
            using (StreamReader reader = new StreamReader(responseStream)) {
              strResponseValue = reader.ReadToEnd();
            }
        }
        return strResponseValue;
      }
    }
  }
}
