/*
 * Holds a camera's eye offset (x, y, z) and orientation (p, b, h), parsed from the comma-separated
 * InitialXyz and InitialPbh strings, plus an optional GeoLocation, and formats them back as text.
 * Parsing and the xyz and location formatting use en-US, so decimals are written with a dot. The
 * latitude, longitude and altitude getters read location, so it must first be set through
 * UpdateLatLonAlt or copied by clone from an instance that has one.
 */
using System;
using System.Linq;

namespace BellaRia.ConfigFiles {
    public class CameraPos {
        public double x;
        public double y;
        public double z;
        public double p;
        public double b;
        public double h;
        public GeoLocation location;
        private System.Globalization.CultureInfo culture;
        private System.Globalization.NumberFormatInfo numberFormat;
        public CameraPos() {
            culture = new System.Globalization.CultureInfo("en-US");
            numberFormat = (System.Globalization.NumberFormatInfo)culture.NumberFormat;
        }
        /// <summary>
        /// "1.2, -0.5, 3 // eye" loses its comment and gives x = 1.2, y = -0.5, z = 3. A null
        /// string leaves its three values at 0, and fewer than three parts throws.
        /// </summary>
        public CameraPos(string initialXyz, string initialPbh) {
            culture = new System.Globalization.CultureInfo("en-US");
            numberFormat = (System.Globalization.NumberFormatInfo)culture.NumberFormat;
            if (initialXyz != null) {
                string xyz = initialXyz ?? "";
                if (xyz.Contains("//")) {
                    xyz = xyz.Substring(0, xyz.IndexOf("//")).Trim();
                }
                string[] xyzsplit = xyz.Split(',');

                x = double.Parse(xyzsplit[0].Trim(), culture);
                y = double.Parse(xyzsplit[1].Trim(), culture);
                z = double.Parse(xyzsplit[2].Trim(), culture);
            }

            if (initialPbh != null) {
                string pbh = initialPbh ?? "";
                if (pbh.Contains("//")) {
                    pbh = pbh.Substring(0, pbh.IndexOf("//")).Trim();
                }
                string[] pbhsplit = pbh.Split(',');
                p = double.Parse(pbhsplit[0].Trim(), culture);
                b = double.Parse(pbhsplit[1].Trim(), culture);
                h = double.Parse(pbhsplit[2].Trim(), culture);
            }
        }
        public CameraPos(string initialXyz) {
            culture = new System.Globalization.CultureInfo("en-US");
            numberFormat = (System.Globalization.NumberFormatInfo)culture.NumberFormat;
            if (initialXyz != null) {
                string xyz = initialXyz ?? "";
                if (xyz.Contains("//")) {
                    xyz = xyz.Substring(0, xyz.IndexOf("//")).Trim();
                }
                string[] xyzsplit = xyz.Split(',');

                x = double.Parse(xyzsplit[0].Trim(), culture);
                y = double.Parse(xyzsplit[1].Trim(), culture);
                z = double.Parse(xyzsplit[2].Trim(), culture);
            }
        }

        /// <summary>
        /// Stores the result of loc.clone() rather than loc itself.
        /// </summary>
        public void UpdateLatLonAlt(GeoLocation loc) {
            location = loc.clone();
        }

        /// <summary>
        /// Rounds to two places with Math.Round, which rounds halves to even: x = 0.125 becomes
        /// 0.12.
        /// </summary>
        public string GetXyzString() {
            return Math.Round(x, 2).ToString("F2", numberFormat) + ", " + Math.Round(y, 2).ToString("F2", numberFormat) + ", " + Math.Round(z, 2).ToString("F2", numberFormat);
        }
        /// <summary>
        /// Rounds to whole numbers with the current culture's formatting; 359.6 becomes 360, not
        /// wrapped to 0.
        /// </summary>
        public string GetPbhString() {
            return Math.Round(p, 0) + ", " + Math.Round(b, 0) + ", " + Math.Round(h, 0);
        }

        public string GetLatString() {
            return Math.Round(location.Latitude, 6).ToString("F6", numberFormat) ?? "";

        }
        public string GetLonString() {
            return Math.Round(location.Longitude, 6).ToString("F6", numberFormat) ?? "";

        }
        public string GetAltString() {
            return Math.Round(location.Altitude, 2).ToString("F2", numberFormat) ?? "";
        }

        /// <summary>
        /// subtract the x,y,z values of other CameraPos from these values,
        /// ignoring orientation, lat, lon and alt.
        /// </summary>
        public void SubtractXyzOffset(CameraPos other) {
            // Example: (5, 2, 1) minus (1, 1, 1) leaves (4, 1, 0).
            x -= other.x;
            y -= other.y;
            z -= other.z;
        }

        /// <summary>
        /// Built through the parameterless constructor, so the copy gets its own culture and
        /// format; location is cloned only when set.
        /// </summary>
        public CameraPos clone() {
            CameraPos res = new CameraPos();
            res.x = x;
            res.y = y;
            res.z = z;
            res.p = p;
            res.b = b;
            res.h = h;
            if (location != null) { //should never be null!..
                res.location = this.location.clone();
            }
            return res;
        }
    }
}
