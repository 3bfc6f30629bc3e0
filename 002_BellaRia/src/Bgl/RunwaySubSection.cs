/*
 * Decodes a runway child record into its two end points, dimensions, closed flag and identifier.
 * The record gives a centre position, length and heading, and the ends are found by stepping half
 * the length each way with GeoCalc.
 */
using System;
using System.IO;
using BellaRia;

namespace BellaRia.Bgl
{
    public class RunwaySubSection
    {
        #region Attributes

        public GeoLocation startPoint;
        public GeoLocation endPoint;
        public double direction;
        public double reverse;
        public double length;
        public double width;
        public bool closed;
        public int rwnum;
        public string rwid;

        #endregion

        #region Constructors

        public RunwaySubSection(FileStream fsSource)
        {
            byte[] data = new byte[6];  // first 6 bytes is general header
            fsSource.Read(data, 0, 6);
            short type = BitConverter.ToInt16(data, 0);
            int size = BitConverter.ToInt32(data, 2);
            // Offsets below count from the byte after the 6-byte header.
            data = new byte[size - 6];
            fsSource.Read(data, 0, size - 6);
            double longit = BglCalc.LongitudeFromDword(BitConverter.ToInt32(data, 14));
            double latit = BglCalc.LatitudeFromDword(BitConverter.ToInt32(data, 18));
            length = 0.0;
            // Length and width are both multiplied by Definitions.MetersInFeet.
            length += BitConverter.ToSingle(data, 26) * Definitions.MetersInFeet;
            width = 0.0;
            width += BitConverter.ToSingle(data, 30) * Definitions.MetersInFeet;
            direction = BitConverter.ToSingle(data, 34);
            // Opposite heading, wrapped once: 270 gives 90, while exactly 180 gives 360.
            reverse = direction + 180;
            if (reverse > 360) reverse -= 360;
            // Mask 0x600 tests bits 9 and 10; either one set marks the runway closed.
            short swv = 3 << 9;
            if ((BitConverter.ToInt16(data, 42) & swv) > 0) closed = true;
            GeoLocation midpoint = new GeoLocation(latit,longit);
            // The distance passed is half the length divided by Definitions.NmInFeet; the end
            // point lies along direction and the start point along reverse.
            endPoint = GeoCalc.FindPointAtDistanceFrom(midpoint, direction, (length / 2 / Definitions.NmInFeet));
            startPoint = GeoCalc.FindPointAtDistanceFrom(midpoint, reverse, (length / 2 / Definitions.NmInFeet));
            // Packs number and designator: runway 9 with designator 1 gives 109 and rwid "9L".
            rwnum = Convert.ToInt32(data[2]) + 100 * Convert.ToInt32(data[3]);
            rwid = GetRunwayNumber(data[2]) + GetRunwayDesignator(data[3]);
        }

        /// <summary>
        /// Values 37 to 44 stand for compass-named runways; any other value is printed as its
        /// number.
        /// </summary>
        private string GetRunwayNumber(byte val)
        {
            switch (val)
            {
                case 37: return "n";
                case 38: return "ne";
                case 39: return "e";
                case 40: return "se";
                case 41: return "s";
                case 42: return "sw";
                case 43: return "w";
                case 44: return "nw";
                default: return "" + Convert.ToInt32(val);
            }
        }
        /// <summary>
        /// Codes 1 to 6 map to a letter; 0 and anything else give no suffix.
        /// </summary>
        private string GetRunwayDesignator(byte val)
        {
            switch (val)
            {
                case 1: return "L";
                case 2: return "R";
                case 3: return "C";
                case 4: return "W";
                case 5: return "A";
                case 6: return "B";
                default: return "";
            }
        }
        #endregion
    }
}
