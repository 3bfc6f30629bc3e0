using System;

namespace BellaRia
{
    /// <summary>
    /// Great-circle and angle maths. Distances returned are in feet, distances passed to
    /// FindPointAtDistanceFrom in nautical miles; bearings and headings are in degrees.
    /// </summary>
    public static class GeoCalc
    {
        private const double EarthRadiusNm = 3440.065;

        public static double DegreesToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        public static double RadiansToDegrees(double radians)
        {
            return radians * 180.0 / Math.PI;
        }

        public static double distanceFeet(GeoLocation a, GeoLocation b)
        {
            return distanceFeet(a.Latitude, a.Longitude, b.Latitude, b.Longitude);
        }

        /// <summary>
        /// Haversine distance between two points given in degrees.
        /// </summary>
        public static double distanceFeet(double lat1, double lon1, double lat2, double lon2)
        {
            double dLat = DegreesToRadians(lat2 - lat1);
            double dLon = DegreesToRadians(lon2 - lon1);
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                     + Math.Cos(DegreesToRadians(lat1)) * Math.Cos(DegreesToRadians(lat2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            // rounding can push h slightly above 1
            double c = 2 * Math.Asin(Math.Sqrt(Math.Min(1.0, h)));
            return c * EarthRadiusNm * Definitions.NmInFeet;
        }

        public static double degreeBearing(GeoLocation from, GeoLocation to)
        {
            return bearing(from.Latitude, from.Longitude, to.Latitude, to.Longitude);
        }

        /// <summary>
        /// Initial great-circle bearing from point 1 to point 2, in degrees 0 to less than 360.
        /// </summary>
        public static double bearing(double lat1, double lon1, double lat2, double lon2)
        {
            double phi1 = DegreesToRadians(lat1);
            double phi2 = DegreesToRadians(lat2);
            double dLon = DegreesToRadians(lon2 - lon1);
            double y = Math.Sin(dLon) * Math.Cos(phi2);
            double x = Math.Cos(phi1) * Math.Sin(phi2) - Math.Sin(phi1) * Math.Cos(phi2) * Math.Cos(dLon);
            return (RadiansToDegrees(Math.Atan2(y, x)) + 360.0) % 360.0;
        }

        /// <summary>
        /// Returns a new location distanceNm nautical miles from start along bearingDeg; a negative
        /// distance goes the opposite way. Only the altitude of start is carried over.
        /// </summary>
        public static GeoLocation FindPointAtDistanceFrom(GeoLocation start, double bearingDeg, double distanceNm)
        {
            double delta = distanceNm / EarthRadiusNm;
            double theta = DegreesToRadians(bearingDeg);
            double phi1 = DegreesToRadians(start.Latitude);
            double lambda1 = DegreesToRadians(start.Longitude);

            double phi2 = Math.Asin(Math.Sin(phi1) * Math.Cos(delta) + Math.Cos(phi1) * Math.Sin(delta) * Math.Cos(theta));
            double lambda2 = lambda1 + Math.Atan2(Math.Sin(theta) * Math.Sin(delta) * Math.Cos(phi1),
                                                  Math.Cos(delta) - Math.Sin(phi1) * Math.Sin(phi2));

            double lon = (RadiansToDegrees(lambda2) + 540.0) % 360.0 - 180.0;
            return new GeoLocation(RadiansToDegrees(phi2), lon, start.Altitude);
        }

        /// <summary>
        /// Signed smallest difference a - b of two headings in degrees, from -180 to 180. Positive
        /// means b lies to the left of a.
        /// </summary>
        public static double GetAngleBetween(double a, double b)
        {
            double diff = (a - b) % 360.0;
            if (diff > 180.0) diff -= 360.0;
            if (diff < -180.0) diff += 360.0;
            return diff;
        }

        /// <summary>
        /// GetAngleBetween after bringing both headings into 0 to less than 360.
        /// </summary>
        public static double GetAngleBetween360(double a, double b)
        {
            a = ((a % 360.0) + 360.0) % 360.0;
            b = ((b % 360.0) + 360.0) % 360.0;
            return GetAngleBetween(a, b);
        }

        /// <summary>
        /// Signed smallest difference a - b of two angles in radians, from -PI to PI.
        /// </summary>
        public static double GetAngleBetweenRadians(double a, double b)
        {
            double diff = (a - b) % (2 * Math.PI);
            if (diff > Math.PI) diff -= 2 * Math.PI;
            if (diff < -Math.PI) diff += 2 * Math.PI;
            return diff;
        }

        /// <summary>
        /// Signed difference a - b of two headings given in degrees, returned in radians.
        /// </summary>
        public static double heading_delta(double aDeg, double bDeg)
        {
            return DegreesToRadians(GetAngleBetween(aDeg, bDeg));
        }

        /// <summary>
        /// Estimates the indicated airspeed in knots from ground speed and altitude (feet), taking
        /// about 2% more true airspeed per 1000 ft.
        /// </summary>
        public static double GetIasFromGsFactor(double groundSpeedKts, double altitudeFeet)
        {
            return groundSpeedKts / (1.0 + 0.02 * altitudeFeet / 1000.0);
        }
    }
}
