/*
 * Public-field record of an airport's ICAO and IATA codes and description.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace BellaRia
{
    public class AirportCode
    {
        public string icao;
        public string iata;
        public string description;
    }
}
