using System;

namespace BellaRia.Database
{
    /// <summary>
    /// One row of the waypoints table: a fix on an airway.
    /// </summary>
    public class Waypoint
    {
        public string   airway;
        public int      sequence;           // position in the airway, 0 = not yet sequenced
        public string   pointname;
        public double   latitude;
        public double   longitude;
        public string   previous;           // ident of the previous fix on the airway
        public string   next;               // ident of the next fix on the airway
        public bool     visited;

        private GeoLocation myLocation = null;

        /// <summary>
        /// Built once on first read from latitude and longitude; later changes to them are not
        /// reflected.
        /// </summary>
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
    }
}
