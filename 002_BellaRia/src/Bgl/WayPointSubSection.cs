/*
 * Parses a waypoint record, used both as a top-level record in waypoint subsections and as a child
 * of an airport. After the header it reads type, position and identifier, then a run of 33-byte
 * route entries.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BellaRia.Bgl
{
    public class WayPointSubSection : SubSectionData
    {
        #region Attributes

        public uint size;
        public string ident;
        public double latitude;
        public double longitude;
        public byte type;
        public byte numRoute;
        public List<RouteSection> routes = new List<RouteSection>();

        #endregion

        #region Constructors

        public WayPointSubSection(FileStream fsSource)
        {
            byte[] data = new byte[6];  // first 6 bytes is general header
            fsSource.Read(data, 0, 6);
            short recType = BitConverter.ToInt16(data, 0);
            // size covers the whole record; SubSection.ReadData adds it to reach the next
            // waypoint.
            size = BitConverter.ToUInt32(data, 2);
            int iSize = Convert.ToInt32(size);
            data = new byte[iSize - 6];
            fsSource.Read(data, 0, iSize - 6);
            // Offsets into data are record offsets minus the 6 header bytes, which is why the
            // route reads below write them as n - 6.
            ident = BglCalc.IcaoFromDword(BitConverter.ToInt32(data, 14), true);
            longitude = BglCalc.LongitudeFromDword(BitConverter.ToInt32(data, 2));
            latitude = BglCalc.LatitudeFromDword(BitConverter.ToInt32(data, 6));
            type = data[0];
            numRoute = data[1];
            int offset = 0;
            for (int i = 0; i < numRoute; i++)
            {
                RouteSection newRoute = new RouteSection();
                // Route entries begin at record offset 28, so the second entry's type is at 28 +
                // 33.
                newRoute.routeType = data[offset + 28 - 6];

                byte[] identBytes = new byte[8];
                Array.Copy(data, offset + 29 - 6, identBytes, 0, 8);
                newRoute.routeIdent = System.Text.Encoding.Default.GetString(identBytes);
                // Every NUL is removed, not only trailing ones.
                newRoute.routeIdent = newRoute.routeIdent.Replace("\0", "");

                int tmp = BitConverter.ToInt32(data, offset + 37 - 6);
                // The 5-bit shift is done here, so false is passed to avoid shifting twice.
                tmp >>= 5;
                newRoute.nextIdent = BglCalc.IcaoFromDword(tmp, false);

                tmp = BitConverter.ToInt32(data, offset + 49 - 6);
                tmp >>= 5;
                newRoute.previousIdent = BglCalc.IcaoFromDword(tmp, false);

                routes.Add(newRoute);
                offset += 33;
            }
        }
        #endregion
    }
}
