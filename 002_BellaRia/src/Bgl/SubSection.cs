/*
 * Holds one subsection header from a section's table and reads the records it points to. The
 * header is 16 or 20 bytes; the 20-byte form carries a second id that shifts the remaining fields
 * by 4. ReadData then visits numRecords records back to back from fileOffset, parsing airports for
 * type 3 and waypoints for type 0x22.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BellaRia.Bgl
{
    public class SubSection
    {
        #region Attributes

        public uint type;
        public uint qmidA;
        public uint qmidB;
        public uint numRecords;
        public uint fileOffset;
        public int dataSize;

        public List<SubSectionData> subSectionData;

        #endregion

        #region Constructors

        public SubSection(FileStream fsSource, uint type, int sizeInBytes)
        {
            this.type = type;
            byte[] data = new byte[sizeInBytes];
            fsSource.Read(data, 0, sizeInBytes);
            this.qmidA = BitConverter.ToUInt32(data, 0);
            // Any size other than 16 is read with the 20-byte layout; qmidB stays 0 for the
            // 16-byte one.
            if (sizeInBytes == 16)
            {
                this.numRecords = BitConverter.ToUInt32(data, 4);
                this.fileOffset = BitConverter.ToUInt32(data, 8);
                this.dataSize = BitConverter.ToInt32(data, 12);
            }
            else
            {
                this.qmidB = BitConverter.ToUInt32(data, 4);
                this.numRecords = BitConverter.ToUInt32(data, 8);
                this.fileOffset = BitConverter.ToUInt32(data, 12);
                this.dataSize = BitConverter.ToInt32(data, 16);
            }
            this.subSectionData = new List<SubSectionData>();
        }

        #endregion

        #region Methods

        public void ReadData(FileStream fsSource)
        {
            uint offset = this.fileOffset;
            for (int i = 0; i < numRecords; i++)
            {
                // Seeks to the computed start each time, so each record begins at the previous
                // start plus its declared size, whatever the parser consumed. With fileOffset 1000
                // and a first airport of size 300, the second is read at 1300.
                fsSource.Seek(offset, SeekOrigin.Begin);
                // For any other type nothing is added and offset never moves.
                if (type == 0x03)
                {
                    AirportSubSection tmp = new AirportSubSection(fsSource);
                    subSectionData.Add(tmp);
                    offset += tmp.size;
                }
                if (type == 0x22)
                {
                    WayPointSubSection tmp2 = new WayPointSubSection(fsSource);
                    subSectionData.Add(tmp2);
                    offset += tmp2.size;
                }
            }
        }

        public override string ToString()
        {
            return qmidA + "," + qmidB + "," + numRecords + "," + fileOffset + "," + dataSize;
        }

        #endregion
    }
}
