/*
 * Represents one 20-byte entry of the BGL section table and loads the subsections it points to.
 * AddSubSections first reads the whole block of subsection headers at fileOffset. Only then does
 * each subsection seek to and parse its records, so header reads and record reads never interleave
 * on the shared stream.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BellaRia.Bgl
{
    public class Section
    {
        #region Attributes

        public uint type;
        public uint subSectionSize;
        public uint numSubSections;
        public uint fileOffset;
        public uint dataSize;

        public List<SubSection> subSections = new List<SubSection>();

        #endregion

        #region Constructors

        public Section(FileStream fsSource)
        {
            byte[] data = new byte[20];
            fsSource.Read(data, 0, 20);
            type = BitConverter.ToUInt32(data, 0);
            // & binds before |, so this yields 20 when bit 16 of the field is set and 16
            // otherwise: (0x10000 | 0x40000) >> 14 is 0x14.
            subSectionSize = (BitConverter.ToUInt32(data, 4) & 0x10000 | 0x40000) >> 14;
            numSubSections = BitConverter.ToUInt32(data, 8);
            fileOffset = BitConverter.ToUInt32(data, 12);
            dataSize = BitConverter.ToUInt32(data, 16);
        }

        #endregion

        #region Methods

        public void AddSubSections(FileStream fsSource)
        {
            fsSource.Seek(fileOffset, SeekOrigin.Begin);
            for (int i = 0; i < numSubSections; i++)
            {
                // Subsection headers are 16 bytes, or 20 for the listed types; types 3 and 34, the
                // ones Header keeps, use 16.
                int blocksize = 16;
                switch (type)
                {
                    case 103:
                    case 104:
                    case 105:
                    case 106:
                    case 108:
                    case 110:
                    case 140:
                    case 141:
                    case 142:
                    case 143:
                    case 144:
                    case 145:
                    case 146:
                    case 147:
                    case 148:
                    case 149:
                    case 150:
                    case 151:
                    case 152:
                        blocksize = 20;
                        break;
                    default:
                        break;

                }
                SubSection newSubSection = new SubSection(fsSource, type, blocksize);
                subSections.Add(newSubSection);
            }
            // Second pass, run only after all headers are read because ReadData moves the stream.
            for (int i = 0; i < subSections.Count; i++)
            {
                try
                {
                    subSections[i].ReadData(fsSource);
                }
                catch (Exception)
                {
                    // A failing subsection is logged as "ex" and skipped. Records it added before
                    // the failure stay, and later subsections still load.
                    Definitions.Instance.logIt("ex");
                }
            }
        }

        public override string ToString()
        {
            // Comma-separated raw fields, in declaration order.
            return type + "," + subSectionSize + "," + numSubSections + "," + fileOffset + "," + dataSize;
        }

        #endregion
    }
}
