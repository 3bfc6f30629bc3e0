/*
 * Parses a taxiway path record. After the header comes a 16-bit count and then that many entries.
 * Each entry holds a start and end point index, packed flags, a width and a weight limit. Entries
 * are 20 bytes long in the record type 0x1C and 36 bytes in the other type passed in.
 */
using System;
using System.IO;

namespace BellaRia.Bgl
{
    // http://www.fsdeveloper.com/wiki/index.php?title=BGL_file_format#Taxiway_paths
    public class TaxiwayPathSubSection
    {
        public int numTaxiPaths;
        public System.Collections.Generic.List<TaxiwayPath> paths = new System.Collections.Generic.List<TaxiwayPath>();

        /// <summary>
        /// stype is the record type from the airport loop; it selects the entry length.
        /// </summary>
        public TaxiwayPathSubSection(FileStream fsSource, int stype)
        {
            byte[] buff = new byte[6];
            int bytesRead = fsSource.Read(buff, 0, 6);
            Int16 recordType = BitConverter.ToInt16(buff, 0);
            Int32 recordSize = BitConverter.ToInt32(buff, 2);

            buff = new byte[recordSize - 6];
            bytesRead = fsSource.Read(buff, 0, recordSize - 6);

            numTaxiPaths = BitConverter.ToInt16(buff, 0);
            int start = 2;
            // A read past the buffer keeps the paths parsed so far and drops the rest.
            try
            {
                for (int i = 0; i < numTaxiPaths; i++)
                {
                    TaxiwayPath p = new TaxiwayPath();
                    p.startIndex = BitConverter.ToInt16(buff, start);
                    Int16 temp = BitConverter.ToInt16(buff, start + 2);
                    // The 16-bit word at offset 2 packs the end index in its low 12 bits and
                    // runwayDesign in its top 4: 0x1005 gives endIndex 5 and runwayDesign 1.
                    p.endIndex = Convert.ToInt16(Convert.ToInt32(temp) & 0xFFF);
                    p.runwayDesign = Convert.ToInt16(Convert.ToInt32(temp) >> 12);
                    // Only the low 4 bits of this byte are kept as the path type.
                    p.type = Convert.ToByte(Convert.ToInt32(buff[start + 4]) & 0x0F);
                    p.rwIndex = buff[start + 5];
                    p.width = Convert.ToDouble(BitConverter.ToSingle(buff, start + 8));
                    p.weightLimit = Convert.ToDouble(BitConverter.ToSingle(buff, start + 12));
                    paths.Add(p);
                    if (stype == 0x1C) start += 20; //28
                    else start += 36;
                }
            } catch
            {
                // ignored
            }
        }
    }
}
