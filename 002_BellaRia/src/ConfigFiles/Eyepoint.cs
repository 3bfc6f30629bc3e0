/*
 * Parses an "x, y, z" triple, shifts it by a scaled offset and formats it back, using en-US number
 * rules for both parsing and formatting.
 */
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

        public Eyepoint(string initialXyz)
        {
            culture = new CultureInfo("en-US");
            numberFormat = culture.NumberFormat;
            // Null becomes an empty string, which then fails in double.Parse; fewer than three
            // comma-separated parts throw on indexing.
            string xyz = initialXyz ?? "";
            if (xyz.Contains("//"))
            {
                xyz = xyz.Substring(0, xyz.IndexOf("//")).Trim();
            }
            string[] triple = xyz.Split(',');
            this.x = double.Parse(triple[0].Trim(), culture);
            this.y = double.Parse(triple[1].Trim(), culture);
            this.z = double.Parse(triple[2].Trim(), culture);
        }

        /// <summary>
        /// The offset's z, x and y feed x, y and z, each multiplied by factor, so a factor of -1
        /// undoes an earlier shift with +1.
        /// </summary>
        public void AddXyzOffset(CameraPos other, double factor)
        {
            this.x += other.z * factor;  // forward from point of view
            this.y += other.x * factor;  // right from point of view
            this.z += other.y * factor;  // down from point of view
        }

        /// <summary>
        /// Each value is rounded to two decimals: 1.234, -0.4 and 2 give "1.23, -0.40, 2.00".
        /// </summary>
        public string GetXyzString()
        {
            return System.Math.Round(x, 2).ToString("F2", numberFormat) + ", "
                    + System.Math.Round(y, 2).ToString("F2", numberFormat) + ", "
                    + System.Math.Round(z, 2).ToString("F2", numberFormat);
        }
    }
}
