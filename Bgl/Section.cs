/*
 * Holds one 20-byte entry from the file's section table and loads that section's subsections. The
 * constructor reads the entry from the current stream position, and AddSubSections later seeks to
 * the section's data. AddSubSections reads all subsection headers there and then has each
 * subsection parse its records.
 */
using System;
using System.IO;

namespace BellaRia.Bgl
{
    public class Section
    {
        public UInt32 type;
        public UInt32 subSectionSize;
        public UInt32 numSubSections;
        public UInt32 fileOffset;
        public UInt32 dataSize;

        public System.Collections.Generic.List<SubSection> subSections =
            new System.Collections.Generic.List<SubSection>();

        public Section(FileStream fsSource)
        {
            byte[] buff = new byte[20];
            int bytesRead = fsSource.Read(buff, 0, 20);

            type = BitConverter.ToUInt32(buff, 0);
            // '&' binds tighter than '|', so the result is 0x40000 >> 14 = 16, or 20 when bit
            // 0x10000 of the raw value is set.
            subSectionSize = ((BitConverter.ToUInt32(buff, 4) & 0x10000 | 0x40000) >> 14);
            numSubSections = BitConverter.ToUInt32(buff, 8);
            fileOffset = BitConverter.ToUInt32(buff, 12);
            dataSize = BitConverter.ToUInt32(buff, 16);
        }

        public void AddSubSections(FileStream fsSource)
        {
            // Subsection headers sit back to back starting at fileOffset.
            fsSource.Seek(fileOffset, SeekOrigin.Begin);

            for (int i = 0; i < numSubSections; i++)
            {
                // Types 3 and 34, the only ones Header keeps, match none of the cases or the 0x8C
                // to 0x98 range, so their subsection headers are read as 16 bytes.
                int size = 16;
                switch (type)
                {
                    case 0x67: // region
                    case 0x68: // airport
                    case 0x69: // poi
                    case 0x6A: // boundary
                    case 0x6C: // waypoint
                    case 0x6E: // navaid
                    case 0x8c: // marker
                    case 0x8D: // marker path
                    case 0x8E: // text
                        size = 20;
                        break;
                    default:
                        if (type >= 0x8C && type <= 0x98)
                        {
                            // marker
                            size = 20;
                        }
                        break;
                }
                var subSection = new SubSection(fsSource, type, size);
                subSections.Add(subSection);
            }

            // Record data is read only after every header, because ReadData seeks elsewhere in the
            // stream. A failure in one subsection is logged and the rest still load.
            for (int u = 0; u < subSections.Count; u++)
            {
                try
                {
                    subSections[u].ReadData(fsSource);
                }
                catch (Exception)
                {
                    Definitions.Instance.logIt("ex");
                    //index out of bounds or something else happened during read operation
                }
            }
        }

        public override string ToString()
        {
            String sectionString = type.ToString();
            sectionString += "," + subSectionSize;
            sectionString += "," + numSubSections;
            sectionString += "," + fileOffset;
            sectionString += "," + dataSize;
            return sectionString;
        }
    }
}
