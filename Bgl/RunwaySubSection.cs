/*
 * Parses a runway record and derives its end points, its reverse heading, a closed flag and its
 * name. The record is read whole after its header, so offsets in buff are relative to the end of
 * the 6-byte header. The centre point, the length and the heading are combined through GeoCalc to
 * place both ends.
 */
using System;
using System.IO;

namespace BellaRia.Bgl
{
    // http://www.fsdeveloper.com/wiki/index.php?title=BGL_file_format#Runway
    public class RunwaySubSection
    {
        public GeoLocation startPoint;
        public GeoLocation endPoint;
        public double direction, reverse;
        public double length;
        public double width;
        public bool closed;
        public int rwnum;
        public string rwid;

        public RunwaySubSection(FileStream fsSource)
        {
            byte[] buff = new byte[6];
            int bytesRead = fsSource.Read(buff, 0, 6);
            Int16 recordType = BitConverter.ToInt16(buff, 0);
            Int32 recordSize = BitConverter.ToInt32(buff, 2);

            // The whole body is read at once, which leaves the stream at the start of the next
            // record.
            buff = new byte[recordSize - 6];
            bytesRead = fsSource.Read(buff, 0, recordSize - 6);

            double longitude = BglCalc.LongitudeFromDword(BitConverter.ToInt32(buff, 14));
            double latitude = BglCalc.LatitudeFromDword(BitConverter.ToInt32(buff, 18));
            // Length and width are stored as floats and multiplied by Definitions.MetersInFeet.
            this.length = 0 + BitConverter.ToSingle(buff, 26) * Definitions.MetersInFeet;
            this.width = 0 + BitConverter.ToSingle(buff, 30) * Definitions.MetersInFeet;
            this.direction = BitConverter.ToSingle(buff, 34);
            // The reverse heading is wrapped only when it exceeds 360: a direction of 270 gives
            // 450 and then 90, while a direction of 180 stays at 360.
            reverse = direction + 180;
            if (reverse > 360) reverse -= 360;

            Int16 shoulderMask = (Int16)(3 << 9); //1536dec == 0000011000000000
            // The runway counts as closed when either of bits 9 and 10 of the 16-bit value at
            // offset 42 is set.
            Int16 shoulderSurfaceType = (Int16)(BitConverter.ToInt16(buff, 42) & shoulderMask);
            if (shoulderSurfaceType > 0)
            {
                this.closed = true;
            }

            GeoLocation center = new GeoLocation(latitude, longitude);
            // Each end lies half the length from the centre, one along the heading and one along
            // the reverse; the distance is divided by Definitions.NmInFeet before it is passed to
            // GeoCalc.
            this.endPoint = GeoCalc.FindPointAtDistanceFrom(center, this.direction, ((this.length / 2) / Definitions.NmInFeet));
            this.startPoint = GeoCalc.FindPointAtDistanceFrom(center, this.reverse, ((this.length / 2) / Definitions.NmInFeet));

            // Combines the number and designator bytes: number 9 with designator 1 gives rwnum 109
            // and rwid "9L". Numbers are not zero-padded.
            this.rwnum = Convert.ToInt32(buff[2]) + 100 * Convert.ToInt32(buff[3]);
            rwid = GetRunwayNumber(buff[2]) + GetRunwayDesignator(buff[3]);
        }

        // from http://www.fsdeveloper.com/wiki/index.php?title=RUNWAY_Section_(.bgl)#Runway_Name
        private string GetRunwayNumber(byte val)
        {
            switch (val)
            {
                case 0x25: //N
                    return "n";
                case 0x26: //NE
                    return "ne";
                case 0x27: //E
                    return "e";
                case 0x28: //SE
                    return "se";
                case 0x29: //S
                    return "s";
                case 0x2A: //SW
                    return "sw";
                case 0x2B: //W
                    return "w";
                case 0x2C: //NW
                    return "nw";
                default: //strictly 1-36
                    // Any other byte value is printed as a decimal number.
                    return Convert.ToInt32(val).ToString();
            }
        }

        private string GetRunwayDesignator(byte val)
        {
            switch (val)
            {
                case 0x01:
                    return "L";
                case 0x02:
                    return "R";
                case 0x03:
                    return "C";
                case 0x04:
                    return "W";
                case 0x05:
                    return "A";
                case 0x06:
                    return "B";
                default: //nothing
                    return "";
            }
        }
    }
}
