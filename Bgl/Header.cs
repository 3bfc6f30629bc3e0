/*
 * Reads the 56-byte BGL file header and the table of section entries that follows it. It keeps
 * only sections of types 3 and 34 and then has each kept section load its subsections. Everything
 * happens in the constructor, so building a Header parses the whole file through that one stream.
 */
using System;
using System.IO;

namespace BellaRia.Bgl
{
    public class Header
    {
        public UInt32 magicNumber;
        public UInt32 headerSize;
        public UInt32 lowDateTime;
        public UInt32 highDateTime;
        public UInt32 magicNumber2;
        public UInt32 numSections;
        public UInt32[] qmids = new UInt32[8];
        public System.Collections.Generic.List<Section> sections = new System.Collections.Generic.List<Section>();

        public Header(FileStream fsSource)
        {
            byte[] buff = new byte[56];
            int bytesRead = fsSource.Read(buff, 0, 56);

            magicNumber = BitConverter.ToUInt32(buff, 0);
            headerSize = BitConverter.ToUInt32(buff, 4);

            // The header fields are read only when headerSize is 56; any other size leaves
            // numSections at 0 and the section list empty.
            if (headerSize == 56)
            {
                lowDateTime = BitConverter.ToUInt32(buff, 8);
                highDateTime = BitConverter.ToUInt32(buff, 12);
                magicNumber2 = BitConverter.ToUInt32(buff, 16);
                numSections = BitConverter.ToUInt32(buff, 20);
                // A section count of 1000 or more ends parsing before any section is read.
                if (numSections >= 1000) return;
                for (int i = 0; i < 8; i++) qmids[i] = BitConverter.ToUInt32(buff, 24 + 4 * i);
                AddSections(fsSource);
                // All section entries are read in order before any subsections are loaded, because
                // AddSubSections seeks the stream to each section's fileOffset and would lose the
                // position in the section table.
                foreach (Section section in sections) section.AddSubSections(fsSource);
            }
        }

        public void AddSections(FileStream fsSource)
        {
            for (int i = 0; i < numSections; i++)
            {
                Section s = new Section(fsSource);
                // Every entry is still read so the stream advances by 20 bytes each time, but only
                // types 3 and 34 are kept; SubSection.ReadData parses these as airports and
                // waypoints.
                if (s.type == 3) sections.Add(s);
                if (s.type == 34) sections.Add(s);
            }
        }
    }
}
