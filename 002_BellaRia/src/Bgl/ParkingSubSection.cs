/*
 * Decodes an airport's taxiway parking record into TaxiwayParking objects. After the 6-byte header
 * comes a 2-byte count. Each parking then takes a 36-byte block plus 4 bytes per airline code, so
 * entries vary in length and are walked with a running index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BellaRia.Bgl
{
    public class ParkingSubSection
    {
        #region Attributes

        public short numParkings;
        public List<TaxiwayParking> parkings = new List<TaxiwayParking>();

        #endregion

        #region Constructors

        /// <summary>
        /// parkingIndex is the number given to the first parking; it rises by one per parking, but
        /// only this local copy changes.
        /// </summary>
        public ParkingSubSection(FileStream fsSource, int parkingIndex)
        {
            byte[] data = new byte[6];  // first 6 bytes is general header
            int retVal = fsSource.Read(data, 0, 6);
            short type = BitConverter.ToInt16(data, 0);
            int size = BitConverter.ToInt32(data, 2);
            data = new byte[size - 6];    // rest
            retVal = fsSource.Read(data, 0, size - 6);
            // numParkings keeps the declared count even when fewer entries are parsed.
            numParkings = BitConverter.ToInt16(data, 0);
            int index = 2;
            // Any read past the end of the body stops parsing silently; parkings keeps the entries
            // completed before it.
            try
            {
                for (int i = 0; i < numParkings; i++)
                {
                    //6 bits gate name code, 4 bits gate type code, 12 bits gate number, 8 bits number of airline codes
                    int tmp = BitConverter.ToInt32(data, index);
                    // Example: tmp 0x0200530A gives name code 10, type code 3, gate number 5 and 2
                    // airline codes; bits 6 and 7 are not read.
                    int gateNameCode = tmp & 0x3F;
                    int gateNumber = (tmp >> 12) & 0xFFF;
                    int gateTypeCode = (tmp >> 8) & 0xF;
                    // The shift keeps the sign, so a top byte of 0x80 or more gives a negative
                    // count and the check below adds no codes.
                    int numAirlineCodes = (tmp >> 24);
                    float _Radius = BitConverter.ToSingle(data, index + 4);
                    float _Heading = BitConverter.ToSingle(data, index + 8);
                    float tOffset1 = BitConverter.ToSingle(data, index + 12);
                    float tOffset2 = BitConverter.ToSingle(data, index + 16);
                    float tOffset3 = BitConverter.ToSingle(data, index + 20);
                    float tOffset4 = BitConverter.ToSingle(data, index + 24);
                    double longit = BglCalc.LongitudeFromDword(BitConverter.ToInt32(data, index + 28));
                    double latit = BglCalc.LatitudeFromDword(BitConverter.ToInt32(data, index + 32));
                    TaxiwayParking parking = new TaxiwayParking(parkingIndex++, gateNameCode, gateNumber, gateTypeCode, latit, longit, Convert.ToDouble(_Heading), Convert.ToDouble(_Radius), Convert.ToDouble(tOffset1), Convert.ToDouble(tOffset2), Convert.ToDouble(tOffset3), Convert.ToDouble(tOffset4));
                    // Moves past the fixed 36 bytes; each airline code then adds 4, so the example
                    // entry spans 44 bytes.
                    index += 36;
                    if (numAirlineCodes > 0)
                    {
                        for (int j = 0; j < numAirlineCodes; j++)
                        {
                            // Each code is 4 ASCII bytes with trailing NULs removed.
                            string icao = Encoding.ASCII.GetString(data, index, 4).TrimEnd('\0');
                            parking.icaoCodes.Add(icao);
                            index += 4;
                        }
                    }
                    parkings.Add(parking);
                }
            }
            catch
            {
            }
        }

        #endregion
    }
}
