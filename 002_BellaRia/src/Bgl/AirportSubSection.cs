/*
 * Parses one airport record from a BGL scenery stream. The record starts with a fixed 56-byte
 * block of counts, positions, identifiers and fuel flags. A run of smaller child records follows,
 * each beginning with a 2-byte type and a 4-byte size. The constructor walks those children until
 * the airport's declared size is used up. For each recognised type it rewinds over the header so
 * the child class reads its own, and collects runways, helipads, parkings, taxiway points and
 * paths, waypoints and the name. SubSection.ReadData creates these objects after seeking to each
 * record and reads size to find the next airport.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BellaRia.Bgl
{
    public class AirportSubSection : SubSectionData
    {
        public short type;
        /// <summary>
        /// Total byte length of this airport record, with the fixed block and all child records
        /// included; SubSection.ReadData adds it to its offset to reach the next airport.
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
        public short zero;
        /// <summary>
        /// Each list gains one entry per child record of that kind, in file order; a single parking
        /// or path entry can itself hold several parkings or paths.
        /// </summary>
        public List<RunwaySubSection> runways = new List<RunwaySubSection>();
        public List<HelipadSubSection> helipads = new List<HelipadSubSection>();
        public List<ParkingSubSection> parkings = new List<ParkingSubSection>();
        public List<TaxiwayPointSubSection> taxiPoints = new List<TaxiwayPointSubSection>();
        public List<TaxiwayPathSubSection> taxiPaths = new List<TaxiwayPathSubSection>();
        public List<WayPointSubSection> wayPoints = new List<WayPointSubSection>();
        /// <summary>
        /// Stays null if no name record (type 25) appears; if several appear, the last one wins.
        /// </summary>
        public NameRecord nameRec;

        /// <summary>
        /// Expects the stream positioned at the first byte of the airport record and leaves it just
        /// past the last child record consumed.
        /// </summary>
        public AirportSubSection(FileStream fsSource)
        {
            // Retrieve the 56 byte airport data
            byte[] data = new byte[56];
            fsSource.Read(data, 0, 56);
            type = BitConverter.ToInt16(data, 0);
            size = BitConverter.ToUInt32(data, 2);
            numRunways = data[6];
            numCom = data[7];
            numStart = data[8];
            numApproach = data[9];
            numAprons = data[10];
            numHelipads = data[11];
            longitude = BglCalc.LongitudeFromDword(BitConverter.ToInt32(data, 12));
            latitude = BglCalc.LatitudeFromDword(BitConverter.ToInt32(data, 16));
            altitude = 0;
            // The raw integer is divided by 1000 and then by Definitions.FeetInMeters; for example
            // 304800 becomes 304.8 before the second division.
            altitude += BitConverter.ToInt32(data, 20) / 1000.0 / Definitions.FeetInMeters;
            towerLongitude = BglCalc.LongitudeFromDword(BitConverter.ToInt32(data, 24));
            towerLatitude = BglCalc.LatitudeFromDword(BitConverter.ToInt32(data, 28));
            towerAltitude = BitConverter.ToInt32(data, 32) / 1000.0 / Definitions.FeetInMeters;
            magVar = BitConverter.ToSingle(data, 36);
            // Both identifiers are base-38 packed dwords; passing true makes IcaoFromDword drop
            // the low 5 bits first.
            icao = BglCalc.IcaoFromDword(BitConverter.ToInt32(data, 40), true);
            region = BglCalc.IcaoFromDword(BitConverter.ToInt32(data, 44), true);
            fuel = BitConverter.ToUInt32(data, 48);
            unknown = data[52];
            traffic = data[53];
            zero = BitConverter.ToInt16(data, 54);

            // Bytes of child records still to read; for a size of 300, 244 bytes follow the fixed
            // block.
            UInt32 remainingData = size - 56;
            // Start indexes handed to the parking and taxiway point parsers; ParkingSubSection
            // numbers its parkings upward from the value it receives.
            int indexOfTaxiPoint = 0;
            int indexOfTaxiParking = 0;

            while (remainingData > 0)
            {
                // We have 6 bytes of "header" information for "tiny" Records
                data = new byte[6];
                // Peeks the 6-byte child header: the type decides the parser, and the size decides
                // how far remainingData drops.
                fsSource.Read(data, 0, 6);
                short recType = BitConverter.ToInt16(data, 0);
                UInt32 recSize = BitConverter.ToUInt32(data, 2);

                // An error ... we got nothing left...  
                if (recSize <= 0)
                {
                    // A zero size would never reduce remainingData, so the walk stops here and any
                    // remaining children are left unread.
                    break;
                }

                // Get the rest of the "tiny" Record
                switch (recType)
                {

                    // Skips 2 more bytes and counts 2 instead of the header's size, so
                    // remainingData drops by only 2 for this entry.
                    case 0:   // Invalid record at the end of the file
                        fsSource.Seek(2, SeekOrigin.Current);
                        recSize = 2;
                        break;

                    case 4:   // Runway
                    case 62:  // Runway Ex
                        // Steps back over the 6 header bytes so the child constructor can read its
                        // own type and size and consume the full record.
                        fsSource.Seek(-6, SeekOrigin.Current);
                        runways.Add(new RunwaySubSection(fsSource));
                        break;

                    case 26: // Taxiway Point
                        fsSource.Seek(-6, SeekOrigin.Current);
                        taxiPoints.Add(new TaxiwayPointSubSection(fsSource, indexOfTaxiPoint));
                        break;

                    case 25: // Airport Name Record
                        fsSource.Seek(-6, SeekOrigin.Current);
                        nameRec = new NameRecord(fsSource);
                        break;

                    case 61: // Taxiway Parking
                        fsSource.Seek(-6, SeekOrigin.Current);
                        parkings.Add(new ParkingSubSection(fsSource, indexOfTaxiParking));
                        break;

                    case 28: // Taxiway Path
                    case 64: // Taxiway Path Ex
                        fsSource.Seek(-6, SeekOrigin.Current);
                        // recType is passed on because types 28 and 64 use different path entry
                        // lengths.
                        taxiPaths.Add(new TaxiwayPathSubSection(fsSource, recType));
                        break;

                    case 34: // Waypoint
                        fsSource.Seek(-6, SeekOrigin.Current);
                        wayPoints.Add(new WayPointSubSection(fsSource));
                        break;

                    case 38: // Helipad
                        fsSource.Seek(-6, SeekOrigin.Current);
                        helipads.Add(new HelipadSubSection(fsSource));
                        break;

                    default:  // Unkown record, continue...
                        // Unknown types are skipped by their declared size, minus the 6 header
                        // bytes already read.
                        fsSource.Seek(recSize - 6, SeekOrigin.Current);
                        break;

                }
                // Subtracts the declared size, but the next header is read wherever the child
                // parser left the stream, so each parser must consume exactly recSize bytes.
                remainingData -= recSize;
            }
        }

        /// <summary>
        /// Sums the declared numParkings of each parking record, not the count of parsed
        /// TaxiwayParking entries; two records declaring 4 and 6 give 10.
        /// </summary>
        public int GetNumberOfParkings()
        {
            int ret = 0;
            if (this.parkings != null)
            {
                foreach (ParkingSubSection pss in parkings)
                {
                    ret += pss.numParkings;
                }
            }
            return ret;
        }
    }
}
