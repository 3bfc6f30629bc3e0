/*
 * Parses one airport record from a BGL file at the stream's current position and collects its
 * runways, helipads, parking groups, taxiway points and paths, waypoints and name. The constructor
 * first reads a fixed 56-byte block, then walks the child records that fill the rest of the
 * record. Each known child type is handed to its own class's constructor, which re-reads the
 * child's 6-byte header itself. SubSection.ReadData creates one instance per airport and uses the
 * size field to find the next record.
 */
using System;
using System.IO;

namespace BellaRia.Bgl
{
    // http://www.fsdeveloper.com/wiki/index.php?title=BGL_file_format#Airport_Sub-Sections
    public class AirportSubSection : SubSectionData
    {
        public Int16 type;
        /// <summary>
        /// Length of the whole airport record, including the 56-byte fixed block; the child loop
        /// starts with size - 56 bytes left to walk.
        /// </summary>
        public UInt32 size;
        public byte numRunways;
        public byte numCom;
        public byte numStart;
        public byte numApproach;
        public byte numAprons;
        public byte numHelipads;
        public double longitude;
        public double latitude;
        public double altitude;
        public double towerLongitude;
        public double towerLatitude;
        public double towerAltitude;
        public float magVar;
        public string icao;
        public string region;
        public UInt32 fuel;
        public byte unknown;
        public byte traffic;
        public Int16 zero;

        public NameRecord nameRec;
        public System.Collections.Generic.List<RunwaySubSection> runways = new System.Collections.Generic.List<RunwaySubSection>();
        public System.Collections.Generic.List<HelipadSubSection> helipads = new System.Collections.Generic.List<HelipadSubSection>();
        public System.Collections.Generic.List<ParkingSubSection> parkings = new System.Collections.Generic.List<ParkingSubSection>();
        public System.Collections.Generic.List<TaxiwayPointSubSection> taxiPoints = new System.Collections.Generic.List<TaxiwayPointSubSection>();
        public System.Collections.Generic.List<TaxiwayPathSubSection> taxiPaths = new System.Collections.Generic.List<TaxiwayPathSubSection>();
        public System.Collections.Generic.List<WayPointSubSection> wayPoints = new System.Collections.Generic.List<WayPointSubSection>();

        public AirportSubSection(FileStream fsSource)
        {
            // Layout of the fixed block: type at 0, size at 2, six count bytes at 6 to 11, airport
            // and tower position triples at 12 and 24, magVar at 36, packed identifiers at 40 and
            // 44, then fuel, two bytes and a 16-bit field.
            byte[] buff = new byte[56];
            int bytesRead = fsSource.Read(buff, 0, 56);

            type = BitConverter.ToInt16(buff, 0);
            size = BitConverter.ToUInt32(buff, 2);
            numRunways = buff[6];
            numCom = buff[7];
            numStart = buff[8];
            numApproach = buff[9];
            numAprons = buff[10];
            numHelipads = buff[11];

            longitude = BglCalc.LongitudeFromDword(BitConverter.ToInt32(buff, 12));
            latitude = BglCalc.LatitudeFromDword(BitConverter.ToInt32(buff, 16));
            // The raw value is divided by 1000 and then by Definitions.FeetInMeters; towerAltitude
            // below uses the same steps.
            altitude = (double)BitConverter.ToInt32(buff, 20) / 1000 / Definitions.FeetInMeters;
            towerLongitude = BglCalc.LongitudeFromDword(BitConverter.ToInt32(buff, 24));
            towerLatitude = BglCalc.LatitudeFromDword(BitConverter.ToInt32(buff, 28));
            towerAltitude = BitConverter.ToInt32(buff, 32) / 1000d / Definitions.FeetInMeters;
            magVar = BitConverter.ToSingle(buff, 36);

            // Both identifiers are packed base-38 codes that sit 5 bits up in the dword, so
            // fromAirportRecord is true to shift them down first.
            icao = BglCalc.IcaoFromDword(BitConverter.ToInt32(buff, 40), true);
            region = BglCalc.IcaoFromDword(BitConverter.ToInt32(buff, 44), true);

            fuel = BitConverter.ToUInt32(buff, 48);
            unknown = buff[52];
            traffic = buff[53];
            zero = BitConverter.ToInt16(buff, 54);

            // record sections
            UInt32 sizeLeft = size - 56;
            // These two indexes are never incremented in this loop, so every
            // TaxiwayPointSubSection and ParkingSubSection receives 0 as its starting index.
            int parkingIndex = 0, startIndex = 0;
            // The loop stops when sizeLeft reaches exactly zero or when a record header gives a
            // size of 0.
            while (sizeLeft != 0)
            {
                buff = new byte[6];
                bytesRead = fsSource.Read(buff, 0, 6);

                Int16 recordType = BitConverter.ToInt16(buff, 0);
                UInt32 recordSize = BitConverter.ToUInt32(buff, 2);
                // A size of 0 would leave sizeLeft unchanged and loop forever, so parsing of the
                // child records ends here.
                if (recordSize == 0) return;

                switch (recordType)
                {
                    case (0): // START RECORD
                        // The start record skips 2 more bytes, and its size is counted as 2 when
                        // sizeLeft is reduced.
                        fsSource.Seek(2, SeekOrigin.Current);
                        recordSize = 2;
                        break;
                    case (4): // RUNWAY
                    case (62): // RUNWAY EX1
                        // Rewinds over the 6 header bytes just read, because each child
                        // constructor starts by reading the header itself.
                        fsSource.Seek(-6, SeekOrigin.Current);
                        runways.Add(new RunwaySubSection(fsSource));
                        break;
                    case (26): // TAXIWAY POINT
                        fsSource.Seek(-6, SeekOrigin.Current);
                        taxiPoints.Add(new TaxiwayPointSubSection(fsSource, parkingIndex));
                        break;
                    case (25): // AIRPORT NAME
                        fsSource.Seek(-6, SeekOrigin.Current);
                        nameRec = new NameRecord(fsSource);
                        break;
                    case (61): // TAXIWAY PARKING
                        fsSource.Seek(-6, SeekOrigin.Current);
                        parkings.Add(new ParkingSubSection(fsSource, startIndex));
                        break;
                    case (28): // TAXIWAY PATH
                    case (64): // TAXIWAY PATH EX1
                        fsSource.Seek(-6, SeekOrigin.Current);
                        taxiPaths.Add(new TaxiwayPathSubSection(fsSource, recordType));
                        break;
                    case (34): // WAYPOINT
                        fsSource.Seek(-6, SeekOrigin.Current);
                        wayPoints.Add(new WayPointSubSection(fsSource));
                        break;
                    case (38): // HELIPAD
                        fsSource.Seek(-6, SeekOrigin.Current);
                        helipads.Add(new HelipadSubSection(fsSource));
                        break;
                    default: // skip to next record
                        // Unknown records are skipped by their size less the 6 header bytes
                        // already read; for example, a 20-byte record moves the stream 14 bytes
                        // further.
                        fsSource.Seek(recordSize - 6, SeekOrigin.Current);
                        break;
                }
                sizeLeft -= recordSize;
            }
        }

        /// <summary>
        /// Sums the count stored in each parking group's header rather than the number of parsed
        /// entries, so a group whose parsing stopped early is still counted in full.
        /// </summary>
        public int GetNumberOfParkings()
        {
            int sum = 0;
            if (parkings != null)
            {
                foreach (ParkingSubSection parkingSub in parkings) sum += parkingSub.numParkings;
            }
            return sum;
        }
    }
}
