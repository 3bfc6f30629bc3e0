/*
 * Sends authenticated GET requests to a configured endpoint and returns search results, flight
 * info or the raw text. Every request builds a Basic Authorization header from the user name and
 * API key held by the shared Definitions profile, so credentials changed there apply to the next
 * call. No constructor takes an endpoint, so EndPoint has to be set before any method is used. A
 * status other than OK raises an ApplicationException, and a missing response stream yields null
 * or an empty string.
 */
using LockheedMartin.Prepar3D.SimConnect;
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;

namespace BellaRia
{
  public class FlightAwareRestClient
  {
    internal string EndPoint { get; set; }
    internal HttpVerb Method { get; set; }
    internal string ContentType { get; set; }
    /// <summary>
    /// Shared settings object that supplies the credentials read on every request.
    /// </summary>
    private Definitions profile = Definitions.Instance;

    public FlightAwareRestClient()
    {
      Method = HttpVerb.GET;
      ContentType = "text/xml";
    }

    public SearchResponse MakeRequest()
    {
      HttpWebRequest request = (HttpWebRequest)WebRequest.Create(EndPoint);
      request.Method = Method.ToString();

      string user = profile.FlightAwareUser;
      string apiKey = profile.FlightAwareApiKey;
      // Joins the user and key as "user:key", encodes that as ISO-8859-1 bytes and then as base64;
      // e.g. user "u" and key "k" give "dTpr".
      string combined = System.Convert.ToBase64String(System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(user + ":" + apiKey));
      request.Headers.Add("Authorization", "Basic " + combined);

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
            DataContractJsonSerializer serial = new DataContractJsonSerializer(typeof(SearchResponse));
            // Deserialized into the SearchResponse wrapper, whose SearchResult member carries the
            // payload; null if the body does not fit it.
            return serial.ReadObject(responseStream) as SearchResponse;
          }
        }
      }
      return null;
    }

    public FlightInfoExResponse MakeInfoRequest()
    {
      HttpWebRequest request = (HttpWebRequest)WebRequest.Create(EndPoint);
      request.Method = Method.ToString();

      string user = profile.FlightAwareUser;
      string apiKey = profile.FlightAwareApiKey;
      string combined = System.Convert.ToBase64String(System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(user + ":" + apiKey));
      request.Headers.Add("Authorization", "Basic " + combined);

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
            DataContractJsonSerializer serial = new DataContractJsonSerializer(typeof(FlightInfoExResponse));
            // Same request as MakeRequest, but the body is deserialized into FlightInfoExResponse.
            return serial.ReadObject(responseStream) as FlightInfoExResponse;
          }
        }
      }
      return null;
    }

    public string MakeRequestString()
    {
      HttpWebRequest request = (HttpWebRequest)WebRequest.Create(EndPoint);
      request.Method = Method.ToString();

      string user = profile.FlightAwareUser;
      string apiKey = profile.FlightAwareApiKey;
      string combined = System.Convert.ToBase64String(System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(user + ":" + apiKey));
      request.Headers.Add("Authorization", "Basic " + combined);
      request.ContentLength = 0;
      request.ContentType = ContentType;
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
              // Reads the whole body as text, decoded as UTF-8 unless a byte order mark indicates
              // otherwise.
              strResponseValue = reader.ReadToEnd();
            }
        }
        // Returns an empty string when there was no response stream.
        return strResponseValue;
      }
    }
  }
}
