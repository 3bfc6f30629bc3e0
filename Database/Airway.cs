/*
 * Named airway held as an ordered list of waypoints, with a cursor for walking along it.
 * SetDirection puts the cursor on the waypoint with the same name and picks the direction toward a
 * target. GetNextWaypoint then advances the cursor one step, while the Peek methods read without
 * moving it. Until SetDirection has run, the step stays 0 and both next-waypoint methods return
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace BellaRia.Database
{
    public class Airway
    {
        public string airwayName;
        public List<Waypoint> waypoints;
        /// <summary>
        /// index is the cursor position; toadd is the step, +1 or -1, and stays 0 until
        /// SetDirection is called.
        /// </summary>
        private int index;
        private int toadd;

        public void SetDirection(Waypoint pnt, GeoLocation target)
        {
            // Forward is the default; if no name matches, toadd is still set to 1 but index is
            // left unchanged.
            toadd = 1;
            for (int i = 0; i < waypoints.Count; i++)
            {
                if (waypoints[i].pointname.Equals(pnt.pointname))
                {
                    index = i;
                    // At an interior point the walk heads toward whichever neighbour is closer to
                    // the target: previous 10 nm away and next 20 nm away gives toadd -1.
                    if (i > 0 && i < waypoints.Count - 1)
                    {
                        double dist1 = GeoCalc.distanceFeet(
                            new GeoLocation(waypoints[i - 1].latitude, waypoints[i - 1].longitude), target);
                        double dist2 = GeoCalc.distanceFeet(
                            new GeoLocation(waypoints[i + 1].latitude, waypoints[i + 1].longitude), target);
                        if (dist1 < dist2) toadd = -1;
                    }
                    else
                    {
                        // At the last waypoint only a backward step exists; the first waypoint
                        // keeps +1.
                        if (i == waypoints.Count - 1) toadd = -1;
                    }
                    break;
                }
            }
        }

        public Waypoint GetNextWaypoint()
        {
            if (toadd == 0) return null;
            int nextindex = index + toadd;
            if (nextindex < 0 || nextindex >= waypoints.Count) return null;
            double dist = GeoCalc.distanceFeet(new GeoLocation(waypoints[index].latitude, waypoints[index].longitude),
                new GeoLocation(waypoints[nextindex].latitude, waypoints[nextindex].longitude));

            // A step longer than 1500 nm returns null and leaves the cursor where it was.
            if (dist > 1500 * Definitions.NmInFeet) return null;    // jump from one airway to other!
            else
            {
                index = nextindex;
                return waypoints[index];
            }
        }

        public Waypoint PeekCurrentWaypoint ()
        {
            return waypoints[index];
        }

        public Waypoint PeekNextWaypoint()
        {
            if (toadd == 0) return null;
            int nextindex = index + toadd;
            if (nextindex < 0 || nextindex >= waypoints.Count) return null;
            return waypoints[nextindex];
        }

        public bool ContainsWaypoint(Waypoint wp)
        {
            foreach (Waypoint w in waypoints)
            {
                // A match needs both the same name and an exactly equal latitude.
                if (w.pointname.Equals(wp.pointname) && (w.latitude == wp.latitude)) return true;
            }
            return false;
        }
    }
}
