/*
 * Parses one taxiway-point subsection from a BGL stream positioned at its start. A 6-byte header
 * holds the size of the whole subsection in bytes 2 to 5. The body begins with a 16-bit point
 * count, followed by 12-byte point records. Each record becomes a TaxiwayPoint in points, numbered
 * consecutively from the caller's index.
 */
using System.IO;
using System;
using System.Collections.Generic;

namespace BellaRia.Bgl
{
    public class TaxiwayPointSubSection
    {
        public int numTaxiPoints = 0;

        public List<TaxiwayPoint> points = new List<TaxiwayPoint>();

        public TaxiwayPointSubSection(FileStream fsSource, int index)
        {
            Byte[] bArray = new byte[6];

            fsSource.Read(bArray, 0, 6);

            Int32 size = BitConverter.ToInt32(bArray, 2);

            // The size includes the 6 header bytes, so a value below 6, or a body longer than the
            // rest of the stream, is rejected before the buffer is allocated.
            if (size < 6 || size - 6 > fsSource.Length - fsSource.Position)
            {
                throw new InvalidDataException("Invalid taxiway point subsection size: " + size);
            }

            bArray = new byte[size - 6];

            fsSource.Read(bArray, 0, size - 6);

            numTaxiPoints = BitConverter.ToInt16(bArray, 0);

            int offset = 2;
            // If the declared count runs past the end of the body, BitConverter throws and the
            // empty catch ends the loop. The points already added are kept, while numTaxiPoints
            // still holds the declared count.
            try
            {
                //Read all points into a list
                for (int i = 0; i < numTaxiPoints; i++)
                {
                    TaxiwayPoint taxiwayPoint = new TaxiwayPoint();
                    taxiwayPoint.index = index++;
                    taxiwayPoint.type = bArray[offset];
                    taxiwayPoint.flag = bArray[offset + 1];
                    taxiwayPoint.longitude = BglCalc.LongitudeFromDword(BitConverter.ToInt32(bArray, offset + 4));
                    taxiwayPoint.latitude = BglCalc.LatitudeFromDword(BitConverter.ToInt32(bArray, offset + 8));

                    points.Add(taxiwayPoint);

                    // Within a record, type is at byte 0, flag at 1, longitude at 4 and latitude
                    // at 8. The second record starts at offset 14.
                    offset += 12;
                }
            }
            catch { }
        }
    }
}
