/*
 * Defines a JSON wrapper for a search result and a small HTTP client that posts to a configured
 * endpoint. MakeRequest deserializes the body into an ADSBExResponse, while MakeRequestString
 * returns it as text. A status other than OK raises an ApplicationException, and a missing
 * response stream yields null or an empty string.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace BellaRia
{
  /// <summary>
  /// Maps the top-level SearchResult member; FlightAwareRestClient deserializes its search
  /// responses into this type.
  /// </summary>
  [DataContract]
  public class SearchResponse
  {
    [DataMember(Name = "SearchResult")]
    public InFlightStruct SearchResult;
  }

  public class ADSBExRestClient
  {
    internal string EndPoint { get; set; }
    internal HttpVerb Method { get; set; }
    internal string ContentType { get; set; }

    /// <summary>
    /// Defaults to POST with no body; EndPoint stays unset and must be assigned before a request.
    /// </summary>
    public ADSBExRestClient()
    {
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

      using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
        string strResponseValue = string.Empty;
        if (response.StatusCode != HttpStatusCode.OK) {
          throw new ApplicationException(string.Format("Request failed. Received HTTP {0}", response.StatusCode));
        }

        // grab the response
        using (Stream responseStream = response.GetResponseStream()) {
          if (responseStream != null) {
            DataContractJsonSerializer serial = new DataContractJsonSerializer(typeof(ADSBExResponse));
            // Returns null if the body does not match the ADSBExResponse contract.
            return serial.ReadObject(responseStream) as ADSBExResponse;
          }
        }
      }
      return null;
    }

    public string MakeRequestString()
    {
      // Passes an empty suffix, so EndPoint is requested unchanged.
      return MakeRequestString("");
    }

    public string MakeRequestString(string parameters)
    {
      // The parameters string is appended to EndPoint as is, so it must include its own
      // separators.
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
