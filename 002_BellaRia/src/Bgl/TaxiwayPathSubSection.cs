/*
 * Decodes a taxiway path record into TaxiwayPath objects. After the 6-byte header comes a 2-byte
 * count, then fixed-length entries whose length depends on the record type.
 */
using System;
using System.IO;

namespace BellaRia.Bgl
{
    public class TaxiwayPathSubSection
    {
        #region Attributes

        public int numTaxiPaths;
        public System.Collections.Generic.List<TaxiwayPath> paths = new System.Collections.Generic.List<TaxiwayPath>();

        #endregion

        #region Constructors

        public TaxiwayPathSubSection(FileStream fsSource, int stype)
        {
            byte[] data = new byte[6];  // first 6 bytes is general header
            fsSource.Read(data, 0, 6);
            short type = BitConverter.ToInt16(data, 0);
            int size = BitConverter.ToInt32(data, 2);
            data = new byte[size - 6];    // rest
            fsSource.Read(data, 0, size - 6);
            numTaxiPaths = BitConverter.ToInt16(data, 0);
            int index = 2;

            // A read past the end of the body ends the loop silently, keeping the paths added so
            // far.
            try
            {
                for (int i = 0; i < numTaxiPaths; i++)
                {
                    TaxiwayPath path = new TaxiwayPath();
                    path.startIndex = BitConverter.ToInt16(data, index);
                    short swv = BitConverter.ToInt16(data, index + 2);
                    // The 16-bit word holds the end index in its low 12 bits and the runway
                    // designator in the top 4, so 0x1005 gives end 5 and designator 1. When bit 15
                    // is set, the shift keeps the sign and gives -8 to -1.
                    path.endIndex = Convert.ToInt16(Convert.ToInt32(swv) & 0xFFF);
                    path.runwayDesign = Convert.ToInt16(Convert.ToInt32(swv) >> 12);
                    path.type = Convert.ToByte(Convert.ToInt32(data[index + 4]) & 0x0F);
                    path.rwIndex = data[index + 5];
                    path.width = Convert.ToDouble(BitConverter.ToSingle(data, index + 8));
                    path.weightLimit = Convert.ToDouble(BitConverter.ToSingle(data, index + 12));
                    paths.Add(path);
                    // Type 28 entries are 20 bytes; 64 and any other type are 36.
                    if (stype == 28) index += 20; else index += 36;
                }
            }
            catch
            {
            }
        }
        #endregion
    }
}
