/*
 * Holds one subsection header and parses the records it points to. The header is read as either 16
 * or 20 bytes, and only the 20-byte form has a second qmid field. ReadData then follows fileOffset
 * and turns each record into an AirportSubSection or WayPointSubSection, according to the type
 * inherited from the parent Section.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BellaRia.Bgl
{
    public class SubSection
    {
        public UInt32 type;
        public UInt32 qmidA;
        public UInt32 qmidB;
        public UInt32 numRecords;
        public UInt32 fileOffset;
        public Int32 dataSize;

        public List<SubSectionData> subSectionData;

        public SubSection(FileStream fsSource, UInt32 type, int sizeInBytes)
        {
            this.type = type;
            byte[] buff = new byte[sizeInBytes];
            int bytesRead = fsSource.Read(buff, 0, sizeInBytes);
            qmidA = BitConverter.ToUInt32(buff, 0);
            // The two layouts differ only by qmidB at offset 4, which moves the remaining fields 4
            // bytes further.
            if (sizeInBytes == 16)
            {
                numRecords = BitConverter.ToUInt32(buff, 4);
                fileOffset = BitConverter.ToUInt32(buff, 8);
                dataSize = BitConverter.ToInt32(buff, 12);
            }
            else
            {
                qmidB = BitConverter.ToUInt32(buff, 4);
                numRecords = BitConverter.ToUInt32(buff, 8);
                fileOffset = BitConverter.ToUInt32(buff, 12);
                dataSize = BitConverter.ToInt32(buff, 16);
            }
            subSectionData = new List<SubSectionData>();
        }

        public void ReadData(FileStream fsSource)
        {
            // Records are contiguous: the stream seeks to each offset in turn, and the offset is
            // then advanced by that record's own size field.
            var offset = fileOffset;

            for (var i = 0; i < numRecords; i++)
            {
                fsSource.Seek(offset, SeekOrigin.Begin);
                // For any type other than 3 or 34, each pass only seeks and adds nothing.
                if (type == 3)
                {
                    // airport
                    var airport = new AirportSubSection(fsSource);
                    subSectionData.Add(airport);
                    offset += airport.size;
                }
                if (type == 34)
                {
                    // waypoint
                    var wp = new WayPointSubSection(fsSource);
                    subSectionData.Add(wp);
                    offset += wp.size;
                }
            }
        }

        public override string ToString()
        {
            String subSectionString = qmidA.ToString();
            subSectionString += "," + qmidB;
            subSectionString += "," + numRecords;
            subSectionString += "," + fileOffset;
            subSectionString += "," + dataSize;
            return subSectionString;
        }
    }
}
