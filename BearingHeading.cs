/*
 * Pairs a bearing with a heading and prints both as rounded whole degrees, such as 45°/270°, or ?
 * when bearing is -1. Instances sort by bearing alone.
 */
using System;

namespace BellaRia
{
	class BearingHeading : IComparable
	{
		public double bearing;
		public double heading;

		public BearingHeading(double bearing, double heading)
		{
			this.bearing = bearing;
			this.heading = heading;
		}

		public override string ToString()
		{
			if (this.bearing == -1)
				return "?";

			return Convert.ToInt32(bearing) + "°/" + Convert.ToInt32(heading) + "°";
		}

		public int CompareTo(object obj)
		{
			// A null argument sorts this instance after it; any other type fails the cast.
			BearingHeading compareObject = (BearingHeading)obj;
			if (compareObject == null)
				return 1;

			return bearing.CompareTo(compareObject.bearing);
		}
	}
}
