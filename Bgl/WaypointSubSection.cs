/*
 * Parses one waypoint record: its type, position, packed identifier and a list of routes. The body
 * is read whole after the 6-byte header, so every offset in buff is 6 less than the offset within
 * the record, as the route offsets written as "n - 6" show.
 */
using System;
using System.IO;
using System.Text;

namespace BellaRia.Bgl
{
    // http://www.fsdeveloper.com/wiki/index.php?title=BGL_file_format#Waypoints
    public class WayPointSubSection : SubSectionData
    {
        /// <summary>
        /// Full record length including the header; SubSection.ReadData adds it to reach the next
        /// waypoint.
        /// </summary>
        public UInt32 size;
        public string ident;
        public double latitude;
        public double longitude;
        public byte type;
        public byte numRoute;

        public System.Collections.Generic.List<RouteSection> routes = new System.Collections.Generic.List<RouteSection>();

        public WayPointSubSection(FileStream fsSource)
        {
            byte[] buff = new byte[6];
            int bytesRead = fsSource.Read(buff, 0, 6);
            Int16 recordType = BitConverter.ToInt16(buff, 0);
            size = BitConverter.ToUInt32(buff, 2);
            int recordSize = Convert.ToInt32(size);
            buff = new byte[recordSize - 6];
            bytesRead = fsSource.Read(buff, 0, recordSize - 6);
            // The identifier is packed like an airport ICAO code, 5 bits up in the dword.
            ident = BglCalc.IcaoFromDword(BitConverter.ToInt32(buff, 14), true);
            longitude = BglCalc.LongitudeFromDword(BitConverter.ToInt32(buff, 2));
            latitude = BglCalc.LatitudeFromDword(BitConverter.ToInt32(buff, 6));
            type = buff[0];
            numRoute = buff[1];
            // Routes start at body offset 22 and are 33 bytes each: a type byte, an 8-byte name,
            // then the next and previous identifiers at relative offsets 9 and 21.
            for (int i = 0, u = 0; u < numRoute; u++)
            {
                RouteSection route = new RouteSection();
                route.routeType = buff[i + 28 - 6];
                byte[] b = new byte[8];
                Array.Copy(buff, i + 29 - 6, b, 0, 8);
                // The 8 name bytes are decoded with the system default encoding, and NUL padding
                // is removed anywhere in the string.
                route.routeIdent = Encoding.Default.GetString(b);
                route.routeIdent = route.routeIdent.Replace("\0", "");
                Int32 temp = BitConverter.ToInt32(buff, i + 37 - 6);
                // Shifting by 5 here and passing false gives the same result as passing true to
                // IcaoFromDword.
                temp = temp >> 5;
                route.nextIdent = BglCalc.IcaoFromDword(temp, false);
                temp = BitConverter.ToInt32(buff, i + 49 - 6);
                temp = temp >> 5;
                route.previousIdent = BglCalc.IcaoFromDword(temp, false);
                routes.Add(route);
                i += 33;
            }
        }
    }
}
