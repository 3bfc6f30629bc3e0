/*
 * Records a taxi route conflict between two objects at two points, with a flag telling whether the
 * spot is occupied.
 */
using System;

namespace BellaRia
{
    public class TaxiRouteConflict : IEquatable<TaxiRouteConflict>
    {
        public uint firstObjectId;

        public uint secondObjectId;

        public bool occupied;

        public GeoLocation firstPoint;

        public GeoLocation secondPoint;

        /// <summary>
        /// Equal means the same ids in the same order and the same first-point coordinates;
        /// occupied and secondPoint are not compared.
        /// </summary>
        public bool Equals(TaxiRouteConflict other)
        {
            return firstObjectId == other.firstObjectId && secondObjectId == other.secondObjectId && firstPoint.Latitude == other.firstPoint.Latitude && firstPoint.Longitude == other.firstPoint.Longitude;
        }
    }
}
