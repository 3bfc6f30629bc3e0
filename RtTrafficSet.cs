/*
 * Holds one aircraft's traffic values parsed from a comma-separated AITFC message. The receiver
 * keeps one instance per hex id and refreshes it through Update. The newData flag lets Clone hand
 * each update to the reader once, and Obsolete marks entries not refreshed for more than 20
 * seconds.
 */
using System;
using System.IO.Ports;

namespace BellaRia
{
    public class RtTrafficSet
    {
        public string hexid;
        public double latitude;
        public double longitude;
        public double altitude;
        public double verticalSpeed;
        public double heading;
        public double speedKt;
        public string callsign;
        public string type;
        public string fromIata;
        public string toIata;
        public bool newData;
        public DateTime lastUpdate;

        public RtTrafficSet()
        {
        }
        /**
         * AITFC,A4E501,34.70297,-108.20334,0.00,0.00,T,80,0,GAL145, H60,,LGA,LGA,121.91
        */

        public RtTrafficSet(string message)
        {
            string[] s = message.Split(',');
            int i = 0;
            // take the first field which points to any of the text
            while (i < s.Length && !s[i].Contains("AITFC"))
                i++;
            // Moves past the AITFC field. If no such field was found, the index is already past
            // the end and the next read throws.
            i++;
            hexid = s[i++];
            // Numbers are parsed with the profile's number format, so the decimal separator
            // follows that setting. For the sample, this gives latitude 34.70297 and longitude
            // -108.20334.
            latitude = Convert.ToDouble(decimal.Parse(s[i++], Definitions.Instance.numberFormat));
            longitude = Convert.ToDouble(decimal.Parse(s[i++], Definitions.Instance.numberFormat));
            altitude = Convert.ToDouble(decimal.Parse(s[i++], Definitions.Instance.numberFormat));
            verticalSpeed = Convert.ToDouble(decimal.Parse(s[i++], Definitions.Instance.numberFormat)); //fpm
            // Skips the field after vertical speed, "T" in the sample, so heading is read as 80
            // and speed as 0.
            i++;
            heading = Convert.ToDouble(decimal.Parse(s[i++], Definitions.Instance.numberFormat));
            speedKt = Convert.ToDouble(decimal.Parse(s[i++], Definitions.Instance.numberFormat));
            callsign = s[i++];
            // Kept untrimmed, so the sample's type is " H60" with its leading space.
            type = s[i++];
            // Skips the field before the origin, which is empty in the sample.
            i++;
            fromIata = s[i++];
            // Cut to at most three characters, so "LGAX" becomes "LGA".
            if (fromIata.Length > 3)
                fromIata = fromIata.Substring(0, 3);
            toIata = s[i++];
            if (toIata.Length > 3)
                toIata = toIata.Substring(0, 3);

            lastUpdate = DateTime.Now;
            newData = true;
        }

        /// <summary>
        /// Copies every value except hexid, the key it was matched on, and marks the entry as
        /// changed.
        /// </summary>
        public void Update(RtTrafficSet check)
        {
            callsign = check.callsign;
            latitude = check.latitude;
            longitude = check.longitude;
            altitude = check.altitude;
            verticalSpeed = check.verticalSpeed;
            heading = check.heading;
            speedKt = check.speedKt;
            fromIata = check.fromIata;
            toIata = check.toIata;
            type = check.type;
            lastUpdate = DateTime.Now;
            newData = true;
        }

        public bool Obsolete
        {
            get
            {
                long deltaT = DateTime.Now.Ticks - lastUpdate.Ticks;
                TimeSpan ts = new TimeSpan(deltaT);
                // An entry last updated 21 seconds ago is obsolete, while one updated exactly 20
                // seconds ago is not.
                if (ts.TotalSeconds > 20)
                {
                    return true;
                }
                return false;
            }
        }

        public RtTrafficSet Clone()
        {
            // A copy is made only once per update because the flag is cleared here. The copy's own
            // lastUpdate and newData stay at their defaults.
            if (newData)
            {
                newData = false;
                RtTrafficSet ts = new RtTrafficSet();
                ts.hexid = hexid;
                ts.latitude = latitude;
                ts.longitude = longitude;
                ts.altitude = altitude;
                ts.verticalSpeed = verticalSpeed;
                ts.heading = heading;
                ts.speedKt = speedKt;
                ts.callsign = callsign;
                ts.type = type;
                ts.fromIata = fromIata;
                ts.toIata = toIata;
                return ts;
            }
            return null;
        }
    }
}
