using System;

namespace BellaRia
{
    /// <summary>
    /// Grid cell value for a distance; holds feet, shows nautical miles.
    /// </summary>
    class Distance : IComparable
    {
        public double feet;

        public Distance(double feet)
        {
            this.feet = feet;
        }

        public override string ToString()
        {
            return Math.Round(feet / Definitions.NmInFeet, 1) + " NM";
        }

        /// <summary>
        /// Orders by distance; a non-Distance argument throws on the cast.
        /// </summary>
        public int CompareTo(object obj)
        {
            Distance compareObject = (Distance)obj;
            if (compareObject == null)
                return 1;

            return feet.CompareTo(compareObject.feet);
        }
    }
}
