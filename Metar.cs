/*
 * Holds one decoded weather observation and builds METAR lines with &D, &A and &B sections from
 * it. GetSimMetarOld reuses the raw report. GetSimMetar rebuilds the line from the fields and adds
 * random winds aloft, visibility layers and a variable wind range, drawn from this instance's
 * Random. The wind text is regenerated on every call. The visibility layers are stored in
 * _VisibilityString on first build and reused afterwards.
 */
using System;
using System.Collections.Generic;

namespace BellaRia
{
    public class Metar
    {
        public string station;
        public double latitude;
        public double longitude;
        public int qnh;
        public int temp;
        public int dewpoint;
        public int winddir;
        public int windspeed;
        public int windgust;
        public List<SkyCondition> skyConditions = new List<SkyCondition>();
        public int elevation_m;
        public double visibility;
        public string wxstring;

        public string zuluObservationTime;
        public DateTime ObservationTime;

        public String raw;

        private GeoLocation _loc;

        Random rnd = new Random();

        /// <summary>
        /// Drawn by index. A lower bound of 1 in rnd.Next skips the first entry of each array.
        /// </summary>
        private string[] turbulence = { "N", "O", "M", "H", "S" };
        private string[] shear = { "G", "M", "S", "I" };

        /// <summary>
        /// Replaces the first token of raw with the station and METAR. If raw has no space, IndexOf
        /// gives -1 and all of raw is kept. A trailing NOSIG is cut along with the character before
        /// it, six characters in all.
        /// </summary>
        public string GetSimMetarOld()
        {
            string ret = "";
            if (raw != null)
            {
                ret = station + " METAR " + raw.Substring(raw.IndexOf(" ") + 1);
                if (ret.EndsWith("NOSIG"))
                    ret = ret.Substring(0, ret.Length - 6);
            }
            return ret;
        }

        /// <summary>
        /// Built from latitude and longitude on first read; later changes to those fields are not
        /// reflected.
        /// </summary>
        public GeoLocation Location
        {
            get
            {
                if (_loc == null)
                    _loc = new GeoLocation(latitude, longitude);
                return _loc;
            }
        }

        /// <summary>
        /// The global form puts GLOB where the station code goes. raw only gates the output and is
        /// not otherwise read here.
        /// </summary>
        public string GetSimMetar(bool global)
        {
            string ret = "";
            if (raw != null)
            {
                if (global)
                    ret = "GLOB METAR ";
                else
                    ret = station + " METAR ";

                ret += zuluObservationTime + " " + WindString; 

                string prevail_press_visib_wx = "";
                if (wxstring != null)
                    prevail_press_visib_wx = wxstring.Split(' ')[0] + " ";

                string sky = "";
                foreach (SkyCondition condition in skyConditions)
                {
                    // Adds the cloud base and the station elevation in feet, then rounds to
                    // hundreds of feet. For example, 2000 ft plus an elevation term of 328 gives
                    // 23.28, written 023.
                    sky += condition.skyCover + make3Digits(Convert.ToInt32((condition.cloudBaseFt + elevation_m * Definitions.MetersInFeet) / 100)) + " ";
                }

                // Temperatures below zero keep their sign, so -3 is written -03.
                ret += VisibilityLayers + " " + prevail_press_visib_wx + sky + make2Digits(temp) + "/" + make2Digits(dewpoint) + " Q" + make4Digits(qnh);
            }
            return ret;
        }

        /// <summary>
        /// Surface wind as direction, speed, optional gust and KT, followed by a &amp;D1000 block.
        /// A gust raises the draw bound to 1, so the first turbulence and shear letters are skipped
        /// there.
        /// </summary>
        private string WindString
        {
            get
            {
                string ret = make3Digits(winddir) + make3Digits(windspeed);
                int turbulenceType = 0;

                if (windgust > 0)
                {
                    ret += "G" + make2Digits(windgust);
                    turbulenceType = 1;
                }
                ret += "KT";

                ret += "&D1000" + turbulence[rnd.Next(turbulenceType, turbulence.Length)] + 
                                    shear[rnd.Next(turbulenceType, shear.Length)] + " ";

                turbulenceType = 0;

                int height = 305;
                int windgradspeed = windspeed;

                // Starts at 305 and climbs 2000 to 3999 per layer until clamped at 9998, which
                // gives three to five layers. Example: 3305, 5805, 9305, then 11305 is clamped to
                // 9998 and the loop ends.
                while (height < 9998)
                {
                    int nHeight = rnd.Next(2000, 4000);
                    height += nHeight;

                    if (height > 9999)
                        height = 9998;

                    // Turns the surface direction by 0 to 59 degrees either way and wraps it: 350
                    // plus 30 is 380, stored as 20. Exactly 360 is kept.
                    int nDir = winddir + (rnd.Next(10) < 5 ? rnd.Next(60) : -rnd.Next(60));//wind turn -60 or +60 degrees

                    if (nDir < 0)
                        nDir += 360;
                    if (nDir > 360)
                        nDir -= 360;

                    // Speed carries over between layers. At 3305 the bound is 33, so there is a 5
                    // in 33 chance of dropping 0 to 4 knots and otherwise a rise of 0 to 39. The
                    // chance of a drop shrinks with height.
                    int windgradmult = height / 100;

                    windgradspeed += (rnd.Next(windgradmult) < 5 ? -rnd.Next(5) : rnd.Next(40));

                    if (windgradspeed < 0)
                        windgradspeed = 0;

                    // Gust lies from the speed up to just under twice it. A calm layer gets gust 0
                    // because rnd.Next(0) returns 0.
                    int gust = windgradspeed + rnd.Next(windgradspeed);

                    ret += make3Digits(nDir) + make3Digits(windgradspeed);
                    ret += "G" + make2Digits(gust) + "KT";

                    ret += "&A" + make4Digits(height) + turbulence[rnd.Next(turbulenceType, turbulence.Length)] + 
                                                        shear[rnd.Next(turbulenceType, shear.Length)] + " ";
                }

                //need one variable point at bottom too.
                int turnAmt = rnd.Next(20);

                // Variable range of up to 19 degrees each side of winddir. With winddir 10 and a
                // turn of 15, this writes 355V025.
                int variableAmt1 = winddir - turnAmt;
                if (variableAmt1 < 0)
                    variableAmt1 += 360;

                int variableAmt2 = winddir + turnAmt;
                if (variableAmt2 > 360)
                    variableAmt2 -= 360;

                ret += make3Digits(variableAmt1) + "V" + make3Digits(variableAmt2) + " ";

                return ret;
            }
        }

        public string _VisibilityString;
        private string VisibilityString
        {
            get
            {
                if (_VisibilityString == null)
                {
                    double visib = 1609.34 * visibility;

                    if (visib == 0)
                    {
                        return "";
                    }
                    else
                    {
                        double vis3 = 0;
                        if (vis3 < 0)
                            vis3 = 0;

                        if (visib < 10000)
                            _VisibilityString = make4Digits(Convert.ToInt32(visib)) + "M&B" + make4Digits(Convert.ToInt32(vis3)) + "&D" + make4Digits(rnd.Next(1500, 2999));
                        else
                        {
                            int visibKm = Convert.ToInt32(visib / 1000);
                            if (visibKm < 100)
                                _VisibilityString = make2Digits(visibKm) + "KM&B" + make4Digits(Convert.ToInt32(vis3)) + "&D" + make4Digits(rnd.Next(1500, 2999));
                            else
                                _VisibilityString = "99KM&B" + make4Digits(Convert.ToInt32(vis3)) + "&D" + make4Digits(rnd.Next(1500, 2999));
                        }
                 
                    }
                }

                return _VisibilityString;
            }
        }

        /// <summary>
        /// Zero visibility and the 99KM fallback return early and are not cached.
        /// </summary>
        private string VisibilityLayers
        {
            get
            {
                if (_VisibilityString == null)
                {
                    string finalString = "";
                    if (visibility == 0)
                        return finalString;

                    int heightStart = 1;
                    if (heightStart < 0)
                        heightStart = 0;

                    int layerHeight = rnd.Next(1500, 2999);

                    // Converts statute miles to metres; 3 miles gives 4828.02.
                    double visib = 1609.34 * visibility;

                    // Each pass writes one layer and multiplies the distance by 2.0 to 3.9,
                    // stopping at 99000 m. With 3 miles and a factor of 3 each time, it writes
                    // 4828M, 14KM and 43KM, then 130 km ends the loop. Each base is the sum of the
                    // earlier layer depths.
                    while (visib < 99000)
                    {
                        if (visib < 10000)
                        {
                            finalString += make4Digits(Convert.ToInt32(visib)) + "M&B" + make4Digits(heightStart) + "&D" + make4Digits(layerHeight) + " ";
                        }
                        else
                        {
                            int visibKm = Convert.ToInt32(visib / 1000);
                            if (visibKm < 100)
                                finalString += make2Digits(visibKm) + "KM&B" + make4Digits(heightStart) + "&D" + make4Digits(layerHeight) + " ";
                        }

                        visib += visib * (rnd.Next(10, 30) / 10.0);
                        heightStart += layerHeight;
                        layerHeight = rnd.Next(1500, 2999);
                    }

                    // Empty means the first distance already reached 99000 m.
                    if (finalString.Length == 0)
                        return "99KM";

                    _VisibilityString = finalString.Trim();
                }

                return _VisibilityString;
            }
        }

        private string make2Digits(int val)
        {
            // Pads the magnitude to two digits and then restores the sign.
            int valAbs = Math.Abs(val); // -1 -> 1 "01"
            string strRet = "" + valAbs;
            if (valAbs < 10)
                strRet = "0" + strRet;

            if (val < 0)
                strRet = "-" + strRet;

            return strRet;
        }

        private string make3Digits(int val)
        {
            string strRet = "" + val;
            if (val < 10)
                strRet = "00" + strRet;
            else if (val < 100)
                strRet = "0" + strRet;

            return strRet;
        }

        /// <summary>
        /// Pads to four digits; values of 1000 or more are written unchanged.
        /// </summary>
        public string make4Digits(int val)
        {
            string strRet = "" + val;
            if (val < 10)
                strRet = "000" + strRet;
            else if (val < 100)
                strRet = "00" + strRet;
            else if (val < 1000)
                strRet = "0" + strRet;

            return strRet;
        }
    }
}
