using System;

namespace BellaRia
{
    /// <summary>
    /// Grid cell value for an altitude in feet.
    /// </summary>
    class Altitude : IComparable
    {
        public double feet;

        public Altitude(double feet)
        {
            this.feet = feet;
        }

        public override string ToString()
        {
            return Convert.ToInt32(feet) + " ft";
        }

        /// <summary>
        /// Orders by altitude; a non-Altitude argument throws on the cast.
        /// </summary>
        public int CompareTo(object obj)
        {
            Altitude compareObject = (Altitude)obj;
            if (compareObject == null)
                return 1;

            return feet.CompareTo(compareObject.feet);
        }
    }
}
