/*
 * Airline record of ICAO code, callsign and name; the parameterless constructor leaves all three
 * null.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace BellaRia
{
    public class AirlineCode
    {
        public AirlineCode()
        {
        }

        public AirlineCode(string icao, string callsign, string name)
        {
            ICAO = icao;
            Callsign = callsign;
            Name = name;
        }

        public string ICAO;
        public string Callsign;
        public string Name;
    }
}
