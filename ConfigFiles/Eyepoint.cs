/*
 * Parses, shifts and formats a three-number "x, y, z" position from a camera configuration value.
 */
using System;
using System.Globalization;

namespace BellaRia.ConfigFiles
{
    public class Eyepoint
    {
        public double x;
        public double y;
        public double z;
        private CultureInfo culture;
        private NumberFormatInfo numberFormat;

        public Eyepoint(String initialXyz)
        {
            // en-US culture means '.' is always read and written as the decimal separator,
            // whatever the machine's locale.
            culture = new CultureInfo("en-US");
            numberFormat = culture.NumberFormat;
            String xyzString = initialXyz == null ? "" : initialXyz;
            if (xyzString.Contains("//"))
            {
                xyzString = xyzString.Substring(0, xyzString.IndexOf("//")).Trim();
            }
            // A null input becomes "" and then fails to parse; fewer than three comma-separated
            // parts throw when split[1] or split[2] is read.
            String[] split = xyzString.Split(',');
            x = Double.Parse(split[0].Trim(), culture);
            y = Double.Parse(split[1].Trim(), culture);
            z = Double.Parse(split[2].Trim(), culture);
        }

        /// <summary>
        /// The axes are rotated: x takes other.z, y takes other.x and z takes other.y, each scaled
        /// by factor.
        /// </summary>
        public void AddXyzOffset(CameraPos other, double factor)
        {
            x = x + other.z * factor;
            y = y + other.x * factor;
            z = z + other.y * factor;
        }

        public string GetXyzString()
        {
            // Always two decimals: x = 0.5, y = -1.234 and z = 12 give "0.50, -1.23, 12.00".
            return Math.Round(x, 2).ToString("F2", numberFormat) + ", " + Math.Round(y, 2).ToString("F2", numberFormat) + ", " +
                    Math.Round(z, 2).ToString("F2", numberFormat);
        }
    }
}
