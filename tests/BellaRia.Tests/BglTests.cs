/*
 * Checks the decoding of packed BGL values, lat/lon and ICAO identifiers, and of a single runway
 * record by calling the BglCalc helpers and RunwaySubSection directly, with no running program.
 * Inputs are built with the inverse of each encoding, so a correct decode gives back the starting
 * value. The runway record is laid out byte by byte and read back through a temporary file,
 * because RunwaySubSection reads from a stream.
 */
using System;
using System.IO;
using BellaRia.Bgl;
using Xunit;

namespace BellaRia.Tests
{
    /// <summary>Decoding of the BGL scenery records the scanner reads.</summary>
    public class BglTests
    {
        /// <summary>
        /// Encodes an identifier the way the test expects IcaoFromDword to decode it: base 38, with
        /// a space as 0, digits as 2 to 11 and letters from 12. For example "K2" is 22 * 38 + 4 =
        /// 840.
        /// </summary>
        static int Pack(string ident)
        {
            int v = 0;
            foreach (char c in ident) v = v * 38 + (c == ' ' ? 0 : char.IsDigit(c) ? 2 + c - '0' : 12 + c - 'A');
            return v;
        }

        [Fact]
        public void PackedLatitudeAndLongitudeDecode()
        {
            // Latitude runs from 90 at 0 downward, 360 degrees over 2^30. So 0x10000000 (2^28)
            // gives 90 - 90 = 0.
            Assert.Equal(0, BglCalc.LatitudeFromDword(0x10000000), 9);
            Assert.Equal(90, BglCalc.LatitudeFromDword(0), 9);
            // Longitude starts at -180, 480 degrees over 2^30. So 0x20000000 (2^29) gives 240 -
            // 180 = 60.
            Assert.Equal(60, BglCalc.LongitudeFromDword(0x20000000), 9);
            Assert.Equal(-180, BglCalc.LongitudeFromDword(0), 9);
            // Zurich: 47.4647 N, 8.5492 E
            Assert.Equal(47.4647, BglCalc.LatitudeFromDword((int)Math.Round((90 - 47.4647) * (1 << 30) / 360.0)), 6);
            Assert.Equal(8.5492, BglCalc.LongitudeFromDword((int)Math.Round((8.5492 + 180) * (1 << 30) / 480.0)), 6);
        }

        [Fact]
        public void IcaoCodesAreBase38WithFiveLowBitsInAirportRecords()
        {
            // With the second argument true, the code sits above five low bits that are ignored.
            // Here the 7 in them must not change the result, and a zero value gives an empty
            // string.
            Assert.Equal("LSZH", BglCalc.IcaoFromDword(Pack("LSZH") << 5 | 7, true));
            Assert.Equal("EDDF", BglCalc.IcaoFromDword(Pack("EDDF"), false));
            Assert.Equal("K2A0", BglCalc.IcaoFromDword(Pack("K2A0") << 5, true));
            Assert.Equal("", BglCalc.IcaoFromDword(0, true));
        }

        [Fact]
        public void RunwayRecordGivesBothEndsNameAndClosedFlag()
        {
            // runway 9L, centre 47.0 N 8.0 E, 1000 m long, 45 m wide, heading 90
            var rec = new byte[52];
            // The record starts with its id as a short and its total size at offset 2. The number
            // and designator bytes at 8 and 9 must come back as "9L".
            BitConverter.GetBytes((short)0x04).CopyTo(rec, 0);
            BitConverter.GetBytes(52).CopyTo(rec, 2);
            rec[8] = 9;
            rec[9] = 1;
            // Longitude and latitude are written with the same encodings checked in the first
            // test, at offsets 20 and 24.
            BitConverter.GetBytes((int)Math.Round((8.0 + 180) * (1 << 30) / 480.0)).CopyTo(rec, 20);
            BitConverter.GetBytes((int)Math.Round((90 - 47.0) * (1 << 30) / 360.0)).CopyTo(rec, 24);
            BitConverter.GetBytes(1000f).CopyTo(rec, 32);
            BitConverter.GetBytes(45f).CopyTo(rec, 36);
            BitConverter.GetBytes(90f).CopyTo(rec, 40);
            var rw = Read(rec);
            Assert.Equal("9L", rw.rwid);
            // 109 is the value the reader is expected to derive from number 9 with designator byte
            // 1.
            Assert.Equal(109, rw.rwnum);
            Assert.False(rw.closed);
            Assert.Equal(1000 * Definitions.MetersInFeet, rw.length, 3);
            // The reverse heading is the heading plus 180, here 90 to 270.
            Assert.Equal(270, rw.reverse);
            // the end lies ahead along the heading, the start behind, half the length each
            Assert.InRange(GeoCalc.degreeBearing(rw.startPoint, rw.endPoint), 89.5, 90.5);
            Assert.True(rw.endPoint.Longitude > 8.0 && rw.startPoint.Longitude < 8.0);
            Assert.InRange(GeoCalc.distanceFeet(rw.startPoint, rw.endPoint), rw.length - 2, rw.length + 2);

            // a shoulder surface bit marks the runway closed
            BitConverter.GetBytes((short)(1 << 9)).CopyTo(rec, 48);
            Assert.True(Read(rec).closed);
        }

        static RunwaySubSection Read(byte[] rec)
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(file, rec);
                // The FileStream is disposed before the finally block deletes the file.
                using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read)) return new RunwaySubSection(fs);
            }
            finally { File.Delete(file); }
        }
    }
}
