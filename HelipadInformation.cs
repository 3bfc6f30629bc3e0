/*
 * Public-field record of one helipad: airport ICAO code, position and heading.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace BellaRia
{
    public class HelipadInformation
    {
        public string icao;
        public double latitude;
        public double longitude;
        public double heading;
    }
}
