/*
 * Holds the settings of one camera section and turns them back into configuration text. AddValue
 * is fed one raw line at a time: it records the line in body and fills the matching property by a
 * case-insensitive key prefix. Enumerated values are normalised by CapLet, and origin, track and
 * category are checked against the Specifications lists. GetLines rebuilds the section in a fixed
 * key order from the properties alone, leaving out values that are unset. The id constructor
 * prepares an instance for parsing, with strings null and most numbers at -1. The parameterless
 * constructor gives a new camera with default values and no id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BellaRia.ConfigFiles {
    public class CameraDefinition {
        public string id;
        /// <summary>
        /// en-US culture, so numbers in the file are read with a dot as the decimal separator
        /// whatever the machine's locale.
        /// </summary>
        private System.Globalization.CultureInfo culture;
        /// <summary>
        /// Format used by GetLines, so written numbers also use a dot as the decimal separator.
        /// </summary>
        private System.Globalization.NumberFormatInfo numberFormat;
        public bool global;
        public int subviewNumber;
        public string title { get; set; }
        public string guid { get; set; }
        public string description { get; set; }
        public string origin { get; set; }  //("Pilot", "Copilot", "Tower", "Orbit", "Exterior", "Padlock", "Chase")
        public string showPanel { get; set; }  //("Yes", "No")
        public string snapPbhAdjust { get; set; } //("Swivel", "Pilot", "Copilot", "Tower", "Exterior", "Padlock", "Chase")
        public string snapPbhReturn { get; set; } //("Yes", "No")
        public string panPbhAdjust { get; set; } //("Swivel", "Pilot", "Copilot", "Tower", "Exterior", "Padlock", "Chase")
        public string panPbhReturn { get; set; } //("Yes", "No")
        public string track { get; set; } //('None', 'Heading', 'Track', 'Wind', 'FromTo', 'Ahead', 'Astern', 'FromLeft', 'FromRight', 'PadlockForward', 'PadlockRearward', 'PadlockLeft', 'PadlockRight', 'PadlockAbove')
        public string showAxis { get; set; } //("Yes", "No")
        public string allowZoom { get; set; }  //("Yes", "No")
        public double initialZoom { get; set; } //[.1 .. 5]
        public double smoothZoomTime { get; set; } //[0.1 .. 9]
        public string showWeather { get; set; } //("Yes", "No")
        public string initialXyz { get; set; } //-50000, -50000 .. 5000, 50000 //
        public string initialPbh { get; set; } //-65 .. 0 .. +65 //0,0,0 .. 360,360,360
        public string xyzAdjust { get; set; } //("Yes", "No")
        public double xyzRate { get; set; } //.2 .. 25
        public double xyzAccelleratorTime { get; set; } //0.5 .. 10
        public string allowPbhAdjust { get; set; } //("Yes", "No")
        public string showLensFlare { get; set; } //("Yes", "No")
        public string category { get; set; } //("None", "Cockpit", "Exterior", "Map")
        public string momentumEffect { get; set; } //("Yes", "No")
        public double zoomPanScalar { get; set; } //.1 .. 5
        public double pitchPanRate { get; set; } //2 .. 100
        public double headingPanRate { get; set; } //2 .. 200
        public double panacceleratortime { get; set; } //0.5 .. 10
        public int hotKeySelect { get; set; } //('1','2','3','4','5','6','7','8','9','0')
        public string transition { get; set; } //("Yes", "No")
        public string clipMode { get; set; } //("Normal", "Extended")
        public double chasedistance { get; set; } // no Values
        public double chaseheading { get; set; } // no Values
        public double chasealtitude { get; set; } // no Values
        public double chasetime { get; set; } // no Values
        public string instancebased { get; set; } //("Yes", "No")
        public double cyclehideradius { get; set; } // no Values
        public string targetcategory { get; set; }
        public string cycleHidden { get; set; } // ("Yes", "No")
        public double fixedLatitude { get; set; } // -90 .. 90
        public double fixedLongitude { get; set; } // -180 .. 180
        public double fixedAltitude { get; set; } // 0 .. 200000
        /// <summary>
        /// Every raw line passed to AddValue, comments included; GetLines does not use it, so keys
        /// AddValue does not recognise are dropped when the section is written back.
        /// </summary>
        public List<string> body = new List<string>();

        /// <summary>
        /// Used while parsing. Numeric settings start at -1, which GetLines treats as absent and
        /// omits. String settings start null, so only keys actually read are written back, except
        /// Title, Guid, Origin and Category, which GetLines always emits.
        /// </summary>
        public CameraDefinition(string id) {
            this.id = id;
            culture = new System.Globalization.CultureInfo("en-US");
            numberFormat = (System.Globalization.NumberFormatInfo)culture.NumberFormat;
            initialZoom = -1;
            smoothZoomTime = -1;
            xyzRate = -1;
            xyzAccelleratorTime = -1;
            zoomPanScalar = -1;
            pitchPanRate = -1;
            headingPanRate = -1;
            panacceleratortime = -1;
            cyclehideradius = -1;
            chasedistance = -1;
            chaseheading = -1;
            chasealtitude = -1;
            chasetime = -1;
            hotKeySelect = -1;
            global = false;

        }

        /// <summary>
        /// Defaults for a new camera; id stays null and must be assigned before GetLines, or the
        /// header reads [CameraDefinition.]. The zero chase values and cyclehideradius are omitted
        /// on output, because GetLines writes those only when they are above 0, and hotKeySelect -1
        /// is omitted too.
        /// </summary>
        public CameraDefinition() {
            culture = new System.Globalization.CultureInfo("en-US");
            numberFormat = (System.Globalization.NumberFormatInfo)culture.NumberFormat;
            title = "";
            guid = "";
            description = "";
            origin = "";
            showPanel = "No";
            snapPbhAdjust = "Swivel";
            snapPbhReturn = "No";
            panPbhAdjust = "Swivel";
            panPbhReturn = "No";
            track = "None";
            showAxis = "Yes";
            allowZoom = "Yes";
            initialZoom = 0.3;
            smoothZoomTime = 2;
            showWeather = "Yes";
            xyzAdjust = "Yes";
            xyzRate = 0.25;
            xyzAccelleratorTime = 5;
            allowPbhAdjust = "Yes";
            showLensFlare = "No";
            category = "Cockpit";
            momentumEffect = "Yes";
            zoomPanScalar = 1;
            pitchPanRate = 20;
            headingPanRate = 60;
            panacceleratortime = 5;
            hotKeySelect = -1;
            transition = "Yes";
            clipMode = "Normal";
            chasedistance = 0;
            chaseheading = 0;
            chasealtitude = 0;
            chasetime = 0;
            instancebased = "No";
            cyclehideradius = 0;
            targetcategory = "None";
            cycleHidden = "No";
            global = false;
        }

        /// <summary>
        /// Each block below runs independently; a block fires whenever the trimmed, lowercased line
        /// starts with its key, so a longer key such as TitleX = 1 would also set title. The value
        /// is the text after the first '=' and before any second '='.
        /// </summary>
        public void AddValue(string line) {
            body.Add(line);

            // Comment lines are kept in body but set nothing.
            if (line.Trim().StartsWith("//") || line.Trim().StartsWith(";")) {
                return;
            }
            if (line.Contains("//")) {
                line = line.Substring(0, line.IndexOf("//"));
            }
            string lowLine = line.ToLower().Trim();
            if (lowLine.StartsWith("Title".ToLower())) {
                title = line.Split('=')[1].Trim();
                // Strips every surrounding quote: "\"Pilot\"" becomes Pilot; GetLines adds one
                // pair back.
                while (title.StartsWith("\"")) {
                    title = title.Substring(1);
                }
                while (title.EndsWith("\"")) {
                    title = title.Substring(0, title.Length - 1);
                }
            }
            if (lowLine.StartsWith("Guid".ToLower())) {
                guid = line.Split('=')[1].Trim();
                // Braces are stripped here and added back by GetLines, so guid holds the bare
                // value.
                while (guid.StartsWith("{")) {
                    guid = guid.Substring(1);
                }
                while (guid.EndsWith("}")) {
                    guid = guid.Substring(0, guid.Length - 1);
                }
            }
            if (lowLine.StartsWith("Description".ToLower())) {
                description = line.Split('=')[1].Trim();
            }

            if (lowLine.StartsWith("Origin".ToLower())) {
                //origin
                origin = CapLet(line.Split('=')[1].Trim());
                // checkOrigin compares the lowercased value, so an origin not in
                // Specifications.origin is replaced by that list's first entry.
                if (!checkOrigin(origin)) {
                    origin = CapLet(Specifications.origin[0]);
                }
            }
            if (lowLine.StartsWith("ShowPanel".ToLower())) {
                //showPanel
                showPanel = CapLet(line.Split('=')[1].Trim());
            }
            if (lowLine.StartsWith("SnapPbhAdjust".ToLower())) {
                //snapPbhAdjust
                snapPbhAdjust = CapLet(line.Split('=')[1].Trim());
            }
            if (lowLine.StartsWith("SnapPbhReturn".ToLower())) {
                //snapPbhReturn
                snapPbhReturn = CapLet(line.Split('=')[1].Trim());
            }
            if (lowLine.StartsWith("PanPbhAdjust".ToLower())) {
                //panPbhAdjust
                panPbhAdjust = CapLet(line.Split('=')[1].Trim());
            }
            if (lowLine.StartsWith("PanPbhReturn".ToLower())) {
                //panPbhReturn
                panPbhReturn = CapLet(line.Split('=')[1].Trim());
            }
            // CapLet lowercases everything after the first letter of each word, so FromTo is
            // stored as Fromto; checkTrack compares lowercased text, so validation still matches.
            if (lowLine.StartsWith("Track".ToLower())) {
                //track
                track = CapLet(line.Split('=')[1].Trim());
                if (!checkTrack(track)) {
                    track = CapLet(Specifications.track[0]);
                }
            }
            if (lowLine.StartsWith("ShowAxis".ToLower())) {
                //showAxis
                showAxis = CapLet(line.Split('=')[1].Trim());
            }
            if (lowLine.StartsWith("AllowZoom".ToLower())) {
                //allowZoom
                allowZoom = CapLet(line.Split('=')[1].Trim());
            }
            if (lowLine.StartsWith("InitialZoom".ToLower())) {
                //initialZoom
                initialZoom = double.Parse(line.Split('=')[1].Trim(), culture);
            }
            if (lowLine.StartsWith("SmoothZoomTime".ToLower())) {
                //smoothZoomTime
                smoothZoomTime = double.Parse(line.Split('=')[1].Trim(), culture);
            }
            if (lowLine.StartsWith("ShowWeather".ToLower())) {
                //showWeather
                showWeather = CapLet(line.Split('=')[1].Trim());
            }
            if (lowLine.StartsWith("InitialXyz".ToLower())) {
                //initialXyz
                initialXyz = line.Split('=')[1].Trim();
            }
            if (lowLine.StartsWith("InitialPbh".ToLower())) {
                //initialPbh
                initialPbh = line.Split('=')[1].Trim();
            }
            if (lowLine.StartsWith("XyzAdjust".ToLower())) {
                //xyzAdjust
                xyzAdjust = CapLet(line.Split('=')[1].Trim());
            }
            if (lowLine.StartsWith("XyzRate".ToLower())) {
                //xyzRate
                xyzRate = double.Parse(line.Split('=')[1].Trim(), culture);
            }
            if (lowLine.StartsWith("xyzAccelleratorTime".ToLower())) {
                //xyzAccelleratorTime
                xyzAccelleratorTime = double.Parse(line.Split('=')[1].Trim(), culture);
            }
            if (lowLine.StartsWith("AllowPbhAdjust".ToLower())) {
                //allowPbhAdjust
                allowPbhAdjust = CapLet(line.Split('=')[1].Trim());
            }
            if (lowLine.StartsWith("ShowLensFlare".ToLower())) {
                showLensFlare = CapLet(line.Split('=')[1].Trim());
            }
            // Checked before Category; a targetcategory line does not start with category, so it
            // never reaches the block below.
            if (lowLine.StartsWith("Targetcategory".ToLower())) {
                targetcategory = CapLet(line.Split('=')[1].Trim());
            }
            if (lowLine.StartsWith("Category".ToLower())) {
                //category
                category = CapLet(line.Split('=')[1].Trim());
                // None is rejected explicitly, on top of any value missing from
                // Specifications.category, and both are replaced by the first list entry.
                if (category.Equals("None") || !checkCategory(category)) {
                    category = CapLet(Specifications.category[0]);
                }
            }
            if (lowLine.StartsWith("MomentumEffect".ToLower())) {
                //momentumEffect
                momentumEffect = CapLet(line.Split('=')[1].Trim());
            }
            if (lowLine.StartsWith("ZoomPanScalar".ToLower())) {
                //zoomPanScalar
                zoomPanScalar = double.Parse(line.Split('=')[1].Trim(), culture);
            }
            if (lowLine.StartsWith("PitchPanRate".ToLower())) {
                //pitchPanRate
                pitchPanRate = double.Parse(line.Split('=')[1].Trim(), culture);
            }
            if (lowLine.StartsWith("HeadingPanRate".ToLower())) {
                //headingPanRate
                headingPanRate = double.Parse(line.Split('=')[1].Trim(), culture);
            }
            if (lowLine.StartsWith("Panacceleratortime".ToLower())) {
                //panacceleratortime
                panacceleratortime = double.Parse(line.Split('=')[1].Trim(), culture);
            }
            if (lowLine.StartsWith("HotKeySelect".ToLower())) {
                //hotKeySelect
                hotKeySelect = int.Parse(line.Split('=')[1].Trim(), culture);
            }
            if (lowLine.StartsWith("Transition".ToLower())) {
                //transition
                transition = CapLet(line.Split('=')[1].Trim());
            }
            if (lowLine.StartsWith("ClipMode".ToLower())) {
                //clipmode
                clipMode = CapLet(line.Split('=')[1].Trim());
            }
            if (lowLine.StartsWith("chasedistance".ToLower())) {
                chasedistance = double.Parse(line.Split('=')[1].Trim(), culture);
            }
            if (lowLine.StartsWith("chaseheading".ToLower())) {
                chaseheading = double.Parse(line.Split('=')[1].Trim(), culture);
            }
            if (lowLine.StartsWith("chasealtitude".ToLower())) {
                chasealtitude = double.Parse(line.Split('=')[1].Trim(), culture);
            }
            if (lowLine.StartsWith("chasetime".ToLower())) {
                chasetime = double.Parse(line.Split('=')[1].Trim(), culture);
            }
            // The key is matched with this exact spelling, and GetLines writes it back the same
            // way, so a round trip keeps it unchanged.
            if (lowLine.StartsWith("Instancedbased".ToLower())) {
                instancebased = CapLet(line.Split('=')[1].Trim());
            }
            if (lowLine.StartsWith("Cyclehideradius".ToLower())) {
                cyclehideradius = double.Parse(line.Split('=')[1].Trim(), culture);
            }
            if (lowLine.StartsWith("CycleHidden".ToLower())) {
                cycleHidden = CapLet(line.Split('=')[1].Trim());

            }
            if (lowLine.StartsWith("FixedLatitude".ToLower())) {
                //fixedLatitude
                try {
                    // First tries a plain decimal, turning a comma into a dot: "47,5" gives 47.5.
                    // Anything else, such as a hemisphere-letter form, falls through to
                    // parseLlStr.
                    fixedLatitude = double.Parse(line.Split('=')[1].Trim().Replace(',', '.'), culture);
                } catch  {
                    fixedLatitude = parseLlStr(line.Split('=')[1].Trim());
                }

            }
            if (lowLine.StartsWith("FixedLongitude".ToLower())) {
                //fixedLongitude
                try {
                    fixedLongitude = double.Parse(line.Split('=')[1].Trim().Replace(',', '.'), culture);
                } catch {
                    fixedLongitude = parseLlStr(line.Split('=')[1].Trim());
                }
            }
            if (lowLine.StartsWith("FixedAltitude".ToLower())) {
                //fixedAltitude
                fixedAltitude = double.Parse(line.Split('=')[1].Trim(), culture);
            }
        }

        /// <summary>
        /// Reads space-separated degree, minute and optional second parts. Minutes and seconds each
        /// lose their last character (the unit mark) and are divided by 60 and 3600. Example: "S12
        /// 30' 36\"" gives 12 + 0.5 + 0.01 = 12.51, negated to -12.51 because it starts with S. If
        /// any step throws, the whole string is instead read as a letter followed by a decimal:
        /// "W8.25" gives -8.25.
        /// </summary>
        private double parseLlStr(string lastr) {
            try {
                string[] split = lastr .Split(' ');
                double val = ParseNumerics(split[0]);
                val += Convert.ToDouble(decimal.Parse(split[1].Substring(0, split[1].Length - 1), culture)) / 60;
                if (split.Length == 3) {
                    val += Convert.ToDouble(decimal.Parse(split[2].Substring(0, split[2].Length - 1), culture)) / 3600;
                }
                if (split[0].StartsWith("S") || split[0].StartsWith("W")) {
                    val *= -1;
                }
                return val;

            } catch {
                double val = Convert.ToDouble(decimal.Parse(lastr.Substring(1), culture));
                if (lastr.StartsWith("S") || lastr.StartsWith("W")) {
                    val *= -1;
                }
                return val;
            }
        }

        /// <summary>
        /// Keeps the digits and turns a non-digit into '.' only when digits come before it and a
        /// digit follows it. "N12d5" gives "12.5", so 12.5, and a leading letter is skipped. Unlike
        /// the parsers above, double.Parse here uses the current culture.
        /// </summary>
        private double ParseNumerics(string anyString) {
            string res = "";
            for (int i = 0; i < anyString.Length; i++) {
                if (isNumeric(anyString[i])) {
                    res = res + anyString[i];
                } else if (((i + 1) < anyString.Length) && res.Length > 0 && (isNumeric(anyString[i + 1]))) {
                    res = res + ".";
                }
            }
            return double.Parse(res);
        }

        private bool isNumeric(char checkChr) {
            if (checkChr >= '0' && checkChr <= '9') {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Title-cases each space-separated word, so "PADLOCK forward" becomes "Padlock Forward",
        /// and maps True and False to Yes and No. An empty source returns "".
        /// </summary>
        private string CapLet(string source) {
            string res = "";
            if (source.Length > 0) {

                foreach (string s in source.Split(' ')) {
                    res = res + s.Substring(0, 1).ToUpper();
                    res = res + s.Substring(1).ToLower() + " ";
                }
            }
            if (res.Trim().Equals("True")) {
                res = "Yes";
            }
            if (res.Trim().Equals("False")) {
                res = "No";
            }
            return res.Trim();
        }

        /// <summary>
        /// Passes the raw InitialXyz and InitialPbh strings to CameraPos; either may be null, which
        /// leaves those coordinates at 0.
        /// </summary>
        public CameraPos GetXyzPbh() {
            return new CameraPos(this.initialXyz, this.initialPbh);

        }


        /// <summary>
        /// Numbers use the en-US format: initialZoom 0.3 is written as 0.30 with F2, and
        /// pitchPanRate 20 as 20.0 with F1. Title, Guid, Origin and Category are written even when
        /// empty.
        /// </summary>
        public List<string> GetLines() {
            List<string> res = new List<string>();

            res.Add("[CameraDefinition." + id + "]");
            res.Add("Title = \"" + title + "\"");
            res.Add("Guid = {" + guid + "}");
            if (isNotEmpty(description)) {
                res.Add("Description = " + description);
            }
            res.Add("Origin = " + origin);
            if (isNotEmpty(showPanel)) {
                res.Add("ShowPanel = " + showPanel);
            }
            if (isNotEmpty(snapPbhAdjust)) {
                res.Add("SnapPbhAdjust = " + snapPbhAdjust);
            }
            if (isNotEmpty(snapPbhReturn)) {
                res.Add("SnapPbhReturn = " + snapPbhReturn);
            }
            if (isNotEmpty(panPbhAdjust)) {
                res.Add("PanPbhAdjust = " + panPbhAdjust);
            }
            if (isNotEmpty(panPbhReturn)) {
                res.Add("PanPbhReturn = " + panPbhReturn);
            }
            if (isNotEmpty(track)) {
                res.Add("Track = " + track);
            }
            if (isNotEmpty(showAxis)) {
                res.Add("ShowAxis = " + showAxis);
            }
            if (isNotEmpty(allowZoom)) {
                res.Add("AllowZoom = " + allowZoom);
            }
            if (initialZoom != -1) {
                res.Add("InitialZoom = " + initialZoom.ToString("F2", numberFormat));
            }
            if (smoothZoomTime != -1) {
                res.Add("SmoothZoomTime = " + smoothZoomTime.ToString("F2", numberFormat));
            }
            if (isNotEmpty(showWeather)) {
                res.Add("ShowWeather = " + showWeather);
            }
            if (isNotEmpty(initialXyz)) {
                res.Add("InitialXyz = " + initialXyz);
            }
            if (isNotEmpty(initialPbh)) {
                res.Add("InitialPbh = " + initialPbh);
            }
            if (isNotEmpty(xyzAdjust)) {
                res.Add("XyzAdjust = " + xyzAdjust);
            }
            if (xyzRate != -1) {
                res.Add("XyzRate = " + xyzRate.ToString("F2", numberFormat));
            }
            if (xyzAccelleratorTime != -1) {
                res.Add("XyzAccelleratorTime = " + xyzAccelleratorTime.ToString("F2", numberFormat));
            }
            if (isNotEmpty(allowPbhAdjust)) {
                res.Add("AllowPbhAdjust = " + allowPbhAdjust);
            }
            if (isNotEmpty(showLensFlare)) {
                res.Add("ShowLensFlare=" + showLensFlare);
            }
            res.Add("Category = " + category);
            if (isNotEmpty(momentumEffect)) {
                res.Add("MomentumEffect = " + momentumEffect);
            }
            if (zoomPanScalar != -1) {
                res.Add("ZoomPanScalar = " + zoomPanScalar.ToString("F1", numberFormat));
            }
            if (pitchPanRate != -1) {
                res.Add("PitchPanRate = " + pitchPanRate.ToString("F1", numberFormat));
            }
            if (headingPanRate != -1) {
                res.Add("HeadingPanRate = " + headingPanRate.ToString("F1", numberFormat));
            }
            if (panacceleratortime != -1) {
                res.Add("Panacceleratortime = " + panacceleratortime.ToString("F1", numberFormat));
            }
            if (hotKeySelect != -1) {
                res.Add("HotKeySelect = " + hotKeySelect);
            }
            if (isNotEmpty(transition)) {
                res.Add("Transition = " + transition);
            }
            if (isNotEmpty(clipMode)) {
                res.Add("ClipMode = " + clipMode);
            }

            // The chase values and cyclehideradius are written only when positive, not by the -1
            // test used above, so a value of 0 is dropped.
            if (chasedistance > 0) {
                res.Add("chasedistance = " + chasedistance.ToString("F1", numberFormat));
            }
            if (chaseheading > 0) {
                res.Add("chaseheading = " + chaseheading.ToString("F1", numberFormat));
            }
            if (chasealtitude > 0) {
                res.Add("chasealtitude = " + chasealtitude.ToString("F1", numberFormat));
            }
            if (chasetime > 0) {
                res.Add("chasetime = " + chasetime.ToString("F1", numberFormat));
            }
            if (isNotEmpty(instancebased)) {
                res.Add("Instancedbased = " + instancebased);
            }
            if (cyclehideradius > 0) {
                res.Add("Cyclehideradius = " + cyclehideradius.ToString("F1", numberFormat));
            }
            if (isNotEmpty(targetcategory)) {
                res.Add("Targetcategory = " + targetcategory);
            }
            if (isNotEmpty(cycleHidden)) {
                res.Add("CycleHidden = " + cycleHidden);
            }

            // Fixed coordinates are written only when origin is exactly Fixed, the form CapLet
            // produces, with six decimals for latitude and longitude.
            if ("Fixed".Equals(origin)) {
                res.Add("FixedLatitude = " + fixedLatitude.ToString("F6", numberFormat));
                res.Add("FixedLongitude = " + fixedLongitude.ToString("F6", numberFormat));
                res.Add("FixedAltitude = " + fixedAltitude.ToString("F2", numberFormat));
            }

            return res;
        }

        private bool isNotEmpty(string str) {
            if (str == null || str.Length == 0) {
                return false;
            }
            return true;
        }
        private bool checkYesNo(string pyesno) {
            if (pyesno != null && Specifications.yesno.Contains(pyesno.ToLower())) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Membership test on the lowercased value; a null value counts as not found.
        /// </summary>
        private bool checkCategory(string pcategory) {
            if (pcategory != null && Specifications.category.Contains(pcategory.ToLower())) {
                return true;
            }
            return false;
        }
        private bool checkTrack(string ptrack) {
            if (ptrack != null && Specifications.track.Contains(ptrack.ToLower())) {
                return true;
            }
            return false;
        }
        private bool checkPbhadjust(string ppbhadjust) {
            if (ppbhadjust != null && Specifications.pbhadjust.Contains(ppbhadjust.ToLower())) {
                return true;
            }
            return false;
        }
        private bool checkOrigin(string porigin) {
            if (porigin != null && Specifications.origin.Contains(porigin.ToLower())) {
                return true;
            }
            return false;
        }
        private bool checkClipmode(string clipmode) {
            if (clipmode != null && Specifications.clipmode.Contains(clipmode.ToLower())) {
                return true;
            }
            return false;
        }
    }
}
