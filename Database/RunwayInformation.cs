using System;
using System.Linq;

namespace BellaRia.Database
{
    public class RunwayInformation : IComparable
    {
        public string icao;
        public double latitude;  // lat
        public double longitude; // lon
        public double heading;   // true_heading
        public double length;    // feet
        public double width;     // feet
        public int rwnum;        // runway number (+100 x designator)
        public string rwid;      // runway id text, e.g. "27L"
        public double bearingDiff;   // Bearing difference from actual heading to next waypoint
        /// <summary>
        /// Built on first access from latitude and longitude; later changes to them are not
        /// reflected.
        /// </summary>
        private GeoLocation myLocation = null;
        public GeoLocation MyLocation
        {
            get
            {
                if (myLocation == null)
                {
                    myLocation = new GeoLocation(latitude, longitude);
                }
                return myLocation;
            }
        }

        /// <summary>
        /// Sorting orders waypoints by bearing difference, smallest first; obj must be a
        /// RunwayInformation.
        /// </summary>
        public int CompareTo(object obj)
        {
            return bearingDiff.CompareTo(((RunwayInformation)obj).bearingDiff);
        }
    }
}
