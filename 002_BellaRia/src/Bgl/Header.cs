/*
 * Reads the 56-byte BGL file header and then drives the whole parse. It reads the section table
 * that follows, keeps only airport and waypoint sections, and asks each kept section to load its
 * subsections and records. The section table must be read in full before any section seeks away to
 * its data.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BellaRia.Bgl
{
    public class Header
    {
        #region Attributes

        public uint magicNumber;
        public uint headerSize;
        public uint lowDateTime;
        public uint highDateTime;
        public uint magicNumber2;
        public uint numSections;

        /// <summary>
        /// Eight ids, read from bytes 24 to 55 of the header.
        /// </summary>
        public uint[] qmids = new uint[8];
        public List<Section> sections = new List<Section>();

        #endregion

        #region Constructors

        public Header(FileStream fsSource)
        {
            byte[] data = new byte[56];
            fsSource.Read(data, 0, 56);
            magicNumber = BitConverter.ToUInt32(data, 0);
            headerSize = BitConverter.ToUInt32(data, 4);
            // Only a 56-byte header is parsed; any other size leaves numSections at 0 and sections
            // empty.
            if (headerSize == 56)
            {
                lowDateTime = BitConverter.ToUInt32(data, 8);
                highDateTime = BitConverter.ToUInt32(data, 12);
                magicNumber2 = BitConverter.ToUInt32(data, 16);
                numSections = BitConverter.ToUInt32(data, 20);
                // With 1000 or more sections nothing further is read, and sections stays empty.
                if (numSections < 1000)
                {
                    for (int i = 0; i < 8; i++)
                        qmids[i] = BitConverter.ToUInt32(data, 24 + 4 * i);
                    AddSections(fsSource);
                    // Runs after AddSections because each call seeks the stream to that section's
                    // data.
                    foreach (Section section in sections)
                        section.AddSubSections(fsSource);
                }
            }
        }

        #endregion

        /// <summary>
        /// Reads numSections consecutive 20-byte entries starting right after the header and keeps
        /// only types 3 and 34, the two types SubSection.ReadData can parse.
        /// </summary>
        public void AddSections(FileStream fsSource)
        {
            for (int i = 0; i < numSections; i++)
            {
                Section newSection = new Section(fsSource);
                if (newSection.type == 3)
                {
                    sections.Add(newSection);
                }
                if (newSection.type == 34)
                {
                    sections.Add(newSection);
                }
            }
        }
    }
}
