/*
 * Static helpers that turn the packed 32-bit values used in BGL records into degrees and
 * identifier strings; every record parser in this namespace uses them.
 */
using System;

namespace BellaRia.Bgl
{
    public class BglCalc
    {
        public static double LongitudeFromDword(int dword)
        {
            // Maps the raw value linearly onto degrees: 2^29 gives 2^29 * 480 / 2^30 - 180 = 60.
            double conversionFactor = 480.0 / (1 << 30);
            return Convert.ToDouble(dword) * conversionFactor - 180;
        }

        public static double LatitudeFromDword(int dword)
        {
            double conversionFactor = 360.0 / (1 << 30);
            // Latitude counts down from 90: 2^28 gives 90 - 2^28 * 360 / 2^30 = 0.
            return 90 - Convert.ToDouble(dword) * conversionFactor;
        }

        /// <summary>
        /// Splits the value into base-38 digits, most significant first. Digit 0 becomes a space
        /// and 2 to 11 become '0' to '9'. Every other digit becomes 'A' + (digit - 12). Values of
        /// 37 or less yield an empty string because the loop never runs.
        /// </summary>
        public static string IcaoFromDword(int dword, bool fromAirportRecord)
        {
            string s = "";
            int digit;
            int totalsum = dword;
            if (fromAirportRecord)
            {
                totalsum = totalsum >> 5;
            }
            System.Collections.Generic.List<int> digits = new System.Collections.Generic.List<int>();
            // Example: 469 = 12 * 38 + 13 gives the digits [12, 13], which decode to "AB". With
            // fromAirportRecord set, the caller passes 469 << 5 = 15008.
            while (totalsum > 37)
            {
                digit = totalsum % 38;
                digits.Insert(0, digit);
                totalsum = (totalsum - digit) / 38;
                if (totalsum <= 37) digits.Insert(0, totalsum);
            }
            foreach (int i in digits)
            {
                if (i == 0)
                {
                    s = s + " ";
                }
                else if (i > 1 && i < 12)
                {
                    s = s + System.Convert.ToChar(48 + i - 2);
                }
                else
                {
                    s = s + System.Convert.ToChar(65 + i - 12);
                }
            }
            return s;
        }
    }
}
