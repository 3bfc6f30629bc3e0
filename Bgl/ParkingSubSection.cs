/*
 * Parses one taxiway parking record. After the 6-byte header comes a 16-bit count and then that
 * many parking entries. Each entry is 36 bytes of bit-packed type data, floats and a position,
 * followed by one 4-byte ICAO code for each additional-data item. The entries become
 * TaxiwayParking objects, numbered from parkingIndex.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace BellaRia.Bgl
{
    // http://fsdeveloper.com/wiki/index.php?title=BGL_file_format#Taxiway_parking
    public class ParkingSubSection
    {
        public Int16 numParkings;
        public System.Collections.Generic.List<TaxiwayParking> parkings = new List<TaxiwayParking>();

        /// <summary>
        /// parkingIndex is the number given to the first parking in this record; it is incremented
        /// per entry on a local copy, so the caller's value does not change.
        /// </summary>
        public ParkingSubSection(FileStream fsSource, int parkingIndex)
        {
            byte[] buff = new byte[6];
            int bytesRead = fsSource.Read(buff, 0, 6);
            Int16 recordType = BitConverter.ToInt16(buff, 0);
            Int32 recordSize = BitConverter.ToInt32(buff, 2);

            buff = new byte[recordSize - 6];
            bytesRead = fsSource.Read(buff, 0, recordSize - 6);
            numParkings = BitConverter.ToInt16(buff, 0);
            int start = 2;

            // Any read past the buffer leaves the parkings parsed so far in the list and abandons
            // the rest, so numParkings can exceed parkings.Count.
            try
            {
                for (int i = 0; i < numParkings; i++)
                {
                    int typeData = BitConverter.ToInt32(buff, start);
                    // Example: 0x0200A90A gives name code 10, type code 9 from bits 8 to 11, gate
                    // number 10 from bits 12 to 23 and 2 ICAO codes, so the entry spans 36 + 8 =
                    // 44 bytes. Bits 6 and 7 are not read.
                    int gateNameCode = typeData & 63; // 6 first bits
                    int gateNumber = (typeData >> 12) & 4095; // 12 bits
                    int gateTypeCode = (typeData >> 8) & 15; // 4 bits
                    int numAdditionalData = typeData >> 24; // 8 last bits

                    float radius = BitConverter.ToSingle(buff, start + 4);
                    float heading = BitConverter.ToSingle(buff, start + 8);
                    float teeOffset_1 = BitConverter.ToSingle(buff, start + 12);
                    float teeOffset_2 = BitConverter.ToSingle(buff, start + 16);
                    float teeOffset_3 = BitConverter.ToSingle(buff, start + 20);
                    float teeOffset_4 = BitConverter.ToSingle(buff, start + 24);
                    double longitude = BglCalc.LongitudeFromDword(BitConverter.ToInt32(buff, start + 28));
                    double latitude = BglCalc.LatitudeFromDword(BitConverter.ToInt32(buff, start + 32));

                    TaxiwayParking p = new TaxiwayParking(parkingIndex++, gateNameCode, gateNumber, gateTypeCode,
                        latitude, longitude, Convert.ToDouble(heading), Convert.ToDouble(radius), Convert.ToDouble(teeOffset_1),
                        Convert.ToDouble(teeOffset_2), Convert.ToDouble(teeOffset_3), Convert.ToDouble(teeOffset_4));
                    // The fixed part of an entry is 36 bytes; any ICAO codes follow it directly.
                    start += 36;
                    // read in possible icao-codes
                    if (numAdditionalData > 0)
                    {
                        // bytesRead serves only as the loop counter here. Each code is 4 ASCII
                        // bytes with trailing NULs trimmed.
                        for (bytesRead = 0; bytesRead < numAdditionalData; bytesRead++)
                        {
                            String icaoCode = Encoding.ASCII.GetString(buff, start, 4).TrimEnd('\0');
                            p.icaoCodes.Add(icaoCode);
                            start += 4;
                        }
                    }
                    parkings.Add(p);
                }
            } catch (Exception)
            {
                // ignored, to prevent crashing of the whole file line because of errors in there
            }
        }
    }
}
