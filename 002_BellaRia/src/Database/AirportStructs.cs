/*
 * Holds data for airports, gates and airways, plus the logic for stepping along an airway.
 * AirportInformation sorts by ICAO code and builds its GeoLocation from its coordinates. Airway
 * keeps a current index and a step of +1 or -1. SetDirection picks the starting waypoint and the
 * direction toward a target. After that, GetNextWaypoint advances one waypoint and
 * PeekNextWaypoint looks ahead without moving.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BellaRia.Database
{
    public class AirportInformation : IComparable<AirportInformation>
    {
        public string icao;
        public double latitude;
        public double longitude;
        public double altitude;
        public int rwlength;
        public int numpark;
        public bool civillian;
        public bool military;

        [XmlIgnore]
        private GeoLocation myLocation;
        public AirportInformation()
        {
        }

        /// <summary>
        /// The location is built on first read and then cached, so later changes to latitude,
        /// longitude or altitude do not reach it.
        /// </summary>
        public GeoLocation MyLocation
        {
            get
            {
                if (myLocation == null)
                {
                    myLocation = new GeoLocation(latitude, longitude, altitude);
                }
                return myLocation;
            }
        }

        /// <summary>
        /// Airports are ordered by icao through string.CompareTo, which compares by the current
        /// culture.
        /// </summary>
        public int CompareTo(AirportInformation comparePos)
        {
            // A null value means that this object is greater. 
            if (comparePos == null)
                return 1;
            else
                return this.icao.CompareTo(comparePos.icao);
        }
    }

    public class GateInformation
    {
        public string icao;
        public string description;
        public double latitude;
        public double longitude;
        public double heading;
        public double radius;
        public double teeOffset_1;
        public double teeOffset_2;
        public double teeOffset_3;
        public double teeOffset_4;
        public string airlineCodes;
        public string parkingType;
        public int index;

        public GateInformation()
        {
        }
    }


    public class Airway
    {
        public string airwayName;
        public List<Waypoint> waypoints;

        /// <summary>
        /// index is the current waypoint and toadd is the step. toadd is 0 until SetDirection runs,
        /// and while it is 0 both next-waypoint methods return null.
        /// </summary>
        private int index;
        private int toadd;

        /// <summary>
        /// Makes the first waypoint named like pnt the current one. At an inner waypoint, the step
        /// points toward whichever neighbour is closer to target. For A,B,C with pnt B and target
        /// nearer A, toadd becomes -1 and the next waypoint is A. The first waypoint steps forward
        /// and the last steps back. If no name matches, index keeps its old value but toadd is
        /// still set to 1.
        /// </summary>
        public void SetDirection(Waypoint pnt, GeoLocation target)
        {
            toadd = 1;
            for (int i=0; i<waypoints.Count; i++)
            {
                if (waypoints[i].pointname.Equals(pnt.pointname))
                {
                    index = i;
                    if (i > 0 && i < waypoints.Count - 1)
                    {
                        double d1 = GeoCalc.distanceFeet(new GeoLocation(waypoints[i - 1].latitude, waypoints[i - 1].longitude), target);
                        double d2 = GeoCalc.distanceFeet(new GeoLocation(waypoints[i + 1].latitude, waypoints[i + 1].longitude), target);
                        if (d1 < d2)
                        {
                            toadd = -1;
                        }
                    }
                    else
                    {
                        if (i == waypoints.Count - 1)
                        {
                            toadd = -1;
                        }
                    }
                    break;
                }
            }
        }

        public Waypoint GetNextWaypoint()
        {
            if (toadd==0)
            {
                return null;
            }
            // A step past either end returns null and leaves index unchanged.
            int num = index + toadd;
            if (num < 0 || num >= waypoints.Count)
            {
                return null;
            }
            // A leg longer than 1500 * NmInFeet feet ends the airway: null is returned and index
            // does not advance.
            if (GeoCalc.distanceFeet(new GeoLocation(waypoints[index].latitude, waypoints[index].longitude), new GeoLocation(waypoints[num].latitude, waypoints[num].longitude)) 
                > (1500.0 * Definitions.NmInFeet))
            {
                return null;
            }
            index = num;
            return waypoints[index];
        }

        public Waypoint PeekCurrentWaypoint()
        {
            return waypoints[index];
        }

        /// <summary>
        /// Makes the same end checks as GetNextWaypoint, but has no leg-length limit and never
        /// moves index.
        /// </summary>
        public Waypoint PeekNextWaypoint()
        {
            if (toadd == 0)
            {
                return null;
            }
            int num = index + toadd;
            if (num < 0 || num >= waypoints.Count)
            {
                return null;
            }
            return waypoints[num];
        }

        /// <summary>
        /// A match needs both the same name and exactly equal latitude, so two points with the same
        /// name at different latitudes count as different.
        /// </summary>
        public bool ContainsWaypoint(Waypoint wp)
        {
            foreach(Waypoint wpa in waypoints)
            {
                if (wpa.pointname.Equals(wp.pointname) && wpa.latitude==wp.latitude)
                {
                    return true;
                }
            }
            return false;
        }
    }
    
}
