/*
 * Plain public-field record holding an aircraft type's codes, description, runway length and
 * range.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace BellaRia
{
    public class AircraftCode
    {
        public string ICAO;
        public string IATA;
        public string Description;
        public int RunwayLength;
        public int Range;
    }
}
