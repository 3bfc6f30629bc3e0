/*
 * Converts packed BGL integers into degrees of longitude and latitude and into text identifiers,
 * for use by the record parsers.
 */
using System;
using System.Collections.Generic;

namespace BellaRia.Bgl
{
    public class BglCalc
    {
        #region Methods

        /// <summary>
        /// Maps the range 0 to 805306368 (3 × 2^28) linearly onto -180 to +180 degrees; 402653184
        /// gives 0.
        /// </summary>
        public static double LongitudeFromDword(int dword)
        {
            return (Convert.ToDouble(dword) * (360.0 / (1024.0 * 1024.0 * 256.0 * 3.0))) - 180.0;
        }

        /// <summary>
        /// Maps 0 to 536870912 (2 × 2^28) onto 90 down to -90, so larger values lie further south;
        /// 268435456 gives 0.
        /// </summary>
        public static double LatitudeFromDword(int dword)
        {
            return 90.0 - (Convert.ToDouble(dword) * (180.0 / (1024.0 * 1024.0 * 256.0 * 2.0)));
        }

        /// <summary>
        /// Reads the value as base-38 digits, most significant first: 0 is a space, 2–11 are
        /// '0'–'9', and 12 upward are 'A' onward. With the shift, 15008 becomes 469, which splits
        /// into digits 12 and 13 and gives "AB". A value of 37 or less yields an empty string.
        /// </summary>
        public static String IcaoFromDword(int dword, bool fromAirportRecord)
        {
            string result = "";
            int _dword = dword;
            if (fromAirportRecord)
                _dword >>= 5;
            List<int> _base = new List<int>();
            while (_dword > 37)
            {
                int rem = _dword % 38;
                _base.Insert(0, rem);
                _dword = (_dword - rem) / 38;
                if (_dword <= 37)
                    _base.Insert(0, _dword);
            }
            foreach (int i in _base)
                if (i == 0)
                    result += " ";
                else if (i > 1 && i < 12)
                    result += Convert.ToChar(48 + (i - 2));
                else
                    result += Convert.ToChar(65 + (i - 12));

            return result;
        }

        #endregion

    }
}
