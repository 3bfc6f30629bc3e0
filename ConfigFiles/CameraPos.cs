/*
 * Holds a camera's x, y, z offsets and pitch, bank and heading angles, parsed from comma-separated
 * InitialXyz and InitialPbh text, plus an optional geographic location. Values are read and
 * formatted with en-US rules, and the Get…String methods turn them back into config text. The
 * latitude, longitude and altitude strings need location, which UpdateLatLonAlt or clone sets
 * first.
 */
using System;
using System.Linq;
using System.Globalization;

namespace BellaRia.ConfigFiles
{
    public class CameraPos
    {
        public Double x;
        public Double y;
        public Double z;
        public Double p;
        public Double b;
        public Double h;
        public GeoLocation location;
        private CultureInfo culture;
        private NumberFormatInfo numberFormat;

        /// <summary>
        /// Used by clone; every value starts at 0.
        /// </summary>
        public CameraPos()
        {
            culture = new CultureInfo("en-US");
            numberFormat = culture.NumberFormat;
        }

        /// <summary>
        ///  Erzeugt ein Positionsobjekt mit den Kameradaten aus der config file
        /// </summary>
        /// <param name="initialXyz">Die x-,y-,z-Werte</param>
        /// <param name="initialPbh">Die Pitch, Bank und Hearding werte</param>
        public CameraPos(string initialXyz, string initialPbh)
        {
            culture = new CultureInfo("en-US");
            numberFormat = culture.NumberFormat;
            // A null text leaves its three values at 0. A trailing // comment is cut, and at least
            // three comma parts are needed: "0.5, -1.2, 3 // eye" gives 0.5, -1.2 and 3.
            if (initialXyz != null)
            {
                string hlp = initialXyz ?? "";

                if (hlp.Contains("//"))
                {
                    hlp = hlp.Substring(0, hlp.IndexOf("//")).Trim();
                }
                string[] values = hlp.Split(',');
                this.x = Double.Parse(values[0].Trim(), culture);
                this.y = Double.Parse(values[1].Trim(), culture);
                this.z = Double.Parse(values[2].Trim(), culture);
            }
            if (initialPbh != null)
            {
                string hlp = initialPbh ?? "";

                if (hlp.Contains("//"))
                {
                    hlp = hlp.Substring(0, hlp.IndexOf("//")).Trim();
                }
                string[] values = hlp.Split(',');
                this.p = Double.Parse(values[0].Trim(), culture);
                this.b = Double.Parse(values[1].Trim(), culture);
                this.h = Double.Parse(values[2].Trim(), culture);
            }
        }

        /// <summary>
        /// Parses only the offsets, the same way as the two-argument constructor; the angles stay
        /// 0.
        /// </summary>
        public CameraPos(string initialXyz)
        {
            culture = new CultureInfo("en-US");
            numberFormat = culture.NumberFormat;
            if (initialXyz != null)
            {
                string hlp = initialXyz ?? "";

                if (hlp.Contains("//"))
                {
                    hlp = hlp.Substring(0, hlp.IndexOf("//")).Trim();
                }
                string[] values = hlp.Split(',');
                this.x = Double.Parse(values[0].Trim(), culture);
                this.y = Double.Parse(values[1].Trim(), culture);
                this.z = Double.Parse(values[2].Trim(), culture);
            }


        }


        /// <summary>
        /// Ersetzt die Lat, Lon und Alk einer Kamera
        /// </summary>
        /// <param name="loc">die geografische Position des Flugzeugs</param>
        public void UpdateLatLonAlt(GeoLocation loc)
        {
            // Stores the result of loc.clone() as location.
            this.location = loc.clone();
        }
        /// <summary>
        /// Gibt die X-Y-Z Werte als String zurueck
        /// </summary>
        /// <returns>Die Werte für x, y, z in einem String formatiert</returns>
        public string GetXyzString()
        {
            // Rounded to two places with '.' as the decimal point: 0.5, -1.234 and 3 give "0.50,
            // -1.23, 3.00".
            return Math.Round(this.x, 2).ToString("F2",numberFormat)+", "
                +Math.Round(this.y,2).ToString("F2",numberFormat)+", "
                +Math.Round(this.z,2).ToString("F2",numberFormat);
        }
        /// <summary>
        /// Git die P-B-H werte als String zur 
        /// </summary>
        /// <returns></returns>
        public string GetPbhString()
        {
            // Whole numbers with the default round-half-to-even, so 2.5 gives "2" and 3.5 gives
            // "4". The text uses the current culture, not numberFormat.
            return Math.Round(this.p, 0) + ", " + Math.Round(this.b, 0) + ", " + Math.Round(this.h, 0);
        }

        public string GetLatString()
        {
            // location must be set; the value is rounded and written to six places.
            return Math.Round(this.location.Latitude, 6).ToString("F6",numberFormat)??"";
        }

        public string GetLonString()
        {
            return Math.Round(this.location.Longitude, 6).ToString("F6",numberFormat)??"";
        }

        public string GetAltString()
        {
            return Math.Round(this.location.Altitude, 2).ToString("F2",numberFormat)??"";
        }

        public void SubtractXyzOffset(CameraPos other)
        {
            // Only the offsets change: (1, 2, 3) minus (0.5, 0.5, 1) gives (0.5, 1.5, 2).
            this.x -= other.x;
            this.y -= other.y;
            this.z -= other.z;
        }

        public CameraPos clone()
        {
            CameraPos retval = new CameraPos();
            retval.x = this.x;
            retval.y = this.y;
            retval.z = this.z;
            retval.p = this.p;
            retval.b = this.b;
            retval.h = this.h;
            // The copy keeps a null location when this one has none.
            if (this.location != null)
                retval.location = this.location.clone();
            return retval;
        }
    }

}
