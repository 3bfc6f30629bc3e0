using System;

namespace BellaRia
{
    /// <summary>
    /// Position and flight state of an aircraft, waypoint or map node. Instances are changed in
    /// place on purpose, so use clone() to keep a snapshot.
    /// </summary>
    public class GeoLocation
    {
        public double Latitude { get; set; }        // degrees
        public double Longitude { get; set; }       // degrees
        public double Altitude { get; set; }        // feet MSL
        public double AltAGL { get; set; }          // feet above ground
        public double Heading { get; set; }         // degrees true
        public double Pitch { get; set; }           // radians
        public double Bank { get; set; }            // radians
        public double AirSpeed { get; set; }        // knots IAS
        public double GroundSpeed { get; set; }     // knots
        public double VerticalSpeed { get; set; }   // feet per second
        public long OnGround { get; set; }          // 0/1
        public string Icao { get; set; }

        public GeoLocation(double lat, double lon)
        {
            Latitude = lat;
            Longitude = lon;
        }

        public GeoLocation(double lat, double lon, double alt)
        {
            Latitude = lat;
            Longitude = lon;
            Altitude = alt;
        }

        /// <summary>
        /// Heading is stored as given, without unit conversion.
        /// </summary>
        public GeoLocation(double lat, double lon, double alt, double pitch, double bank, double heading, double airSpeed)
        {
            Latitude = lat;
            Longitude = lon;
            Altitude = alt;
            Pitch = pitch;
            Bank = bank;
            Heading = heading;
            AirSpeed = airSpeed;
        }

        public GeoLocation clone()
        {
            return (GeoLocation)this.MemberwiseClone();
        }
    }
}
