/*
 * Decodes one helipad child record of an airport into a centre position and raw length, width and
 * heading values.
 */
using System;
using System.IO;

namespace BellaRia.Bgl
{
    public class HelipadSubSection
    {
        #region Attributes

        public GeoLocation location;
        public double length;
        public double width;
        public double heading;

        #endregion

        #region Constructors

        public HelipadSubSection(FileStream fsSource)
        {
            // Always reads 36 bytes, the whole record including its 6-byte header, so offsets
            // count from the record start: position at 12 and 16, floats at 24, 28 and 32, copied
            // with no unit conversion.
            byte[] data = new byte[36];
            fsSource.Read(data, 0, 36);
            short type = BitConverter.ToInt16(data, 0);
            int size = BitConverter.ToInt32(data, 2);
            double longit = BglCalc.LongitudeFromDword(BitConverter.ToInt32(data, 12));
            double latit = BglCalc.LatitudeFromDword(BitConverter.ToInt32(data, 16));
            this.location = new GeoLocation(latit, longit);
            this.length = Convert.ToDouble(BitConverter.ToSingle(data, 24));
            this.width = Convert.ToDouble(BitConverter.ToSingle(data, 28));
            this.heading = Convert.ToDouble(BitConverter.ToSingle(data, 32));
        }

        #endregion
    }
}
