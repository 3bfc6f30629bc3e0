/*
 * Reads one helipad record as a single 36-byte block, header included. It keeps the centre
 * position, the length, the width and the heading.
 */
using System;
using System.IO;

namespace BellaRia.Bgl
{
    // http://www.fsdeveloper.com/wiki/index.php?title=BGL_file_format#Helipad
    public class HelipadSubSection
    {
        public GeoLocation location;
        public double length;
        public double width;
        public double heading;

        public HelipadSubSection(FileStream fsSource)
        {
            // Offsets include the 6-byte header: longitude at 12, latitude at 16, and length,
            // width and heading as floats at 24, 28 and 32, widened to double.
            byte[] buff = new byte[36];
            int bytesRead = fsSource.Read(buff, 0, 36);
            Int16 recordType = BitConverter.ToInt16(buff, 0);
            Int32 recordSize = BitConverter.ToInt32(buff, 2);
            double longitude = BglCalc.LongitudeFromDword(BitConverter.ToInt32(buff, 12));
            double latitude = BglCalc.LatitudeFromDword(BitConverter.ToInt32(buff, 16));
            location = new GeoLocation(latitude, longitude);
            length = Convert.ToDouble(BitConverter.ToSingle(buff, 24));
            width = Convert.ToDouble(BitConverter.ToSingle(buff, 28));
            heading = Convert.ToDouble(BitConverter.ToSingle(buff, 32));
        }
    }
}
