/*
 * Airport record with position, altitude in feet, runway length, parking count and civil or
 * military flags; it sorts by ICAO code and gives its position as a GeoLocation that is built
 * lazily.
 */
using System;

namespace BellaRia.Database
{
    public class AirportInformation : IComparable<AirportInformation>
    {
        public string   icao;
        public double   latitude;
        public double   longitude;
        public double   altitude;           // in feet!
        public int      rwlength;
        public int      numpark;
        public bool     civillian;
        public bool     military;

        [System.Xml.Serialization.XmlIgnore]
        private GeoLocation myLocation = null;

        public AirportInformation()
        {
        }

        public GeoLocation MyLocation
        {
            get
            {
                // Built once, on first access, from the fields at that moment; later changes to
                // latitude, longitude or altitude are not reflected.
                if (myLocation == null)
                {
                    myLocation = new GeoLocation(latitude, longitude, altitude);
                }
                return myLocation;
            }
        }

        public int CompareTo(AirportInformation comparePos)
        {
            if (comparePos == null)
            {
                // A null comparand sorts before any instance.
                return 1;
            }
            else
            {
                // Uses string.CompareTo, a culture-sensitive comparison of the icao codes.
                return this.icao.CompareTo(comparePos.icao);
            }
        }
    }
}
