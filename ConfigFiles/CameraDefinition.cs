/*
 * Holds one camera section of an aircraft configuration as typed fields, filled line by line from
 * the file and turned back into section lines. AddValue stores each raw line and sets the field
 * whose key starts it. Text values are normalised by CapLet, and some are checked against the
 * Specifications lists. Numbers are read and written with en-US rules. The id constructor marks
 * numbers absent with -1 for reading an existing section, while the parameterless one fills
 * defaults for a new camera; GetLines then writes the fields in a fixed order, skipping absent
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace BellaRia.ConfigFiles
{
    public class CameraDefinition
    {
        /// <summary>
        /// Every line passed to AddValue in arrival order, comment lines and inline comments
        /// included; GetLines does not read it.
        /// </summary>
        public List<String> body = new List<String>();
        /// <summary>
        /// Text after the first dot of the section header, put back unchanged into the header by
        /// GetLines.
        /// </summary>
        public string id;
        private CultureInfo culture;
        private NumberFormatInfo numberFormat;
        public bool global = false;
        public int subviewNumber = 0;
        /// <summary>
        /// Kameradefinition für die Namensgebung usw.
        /// </summary>
        /// <param name="id"> Die Nummer der aktuellen Kamera</param>
        public CameraDefinition(string id)
        {
            this.id = id;
            // en-US makes '.' the decimal point for parsing and formatting whatever the system
            // culture is.
            culture = new CultureInfo("en-US");
            numberFormat = culture.NumberFormat;

            // Init empty values
            initialZoom = -1;
            // These -1 values mark numbers missing from the section so GetLines leaves their keys
            // out. Chase values and Cyclehideradius are also left out at 0, since they are written
            // only above 0.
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
        /// Neue Kamera mit Standardwerten erzeugen
        /// </summary>
        public CameraDefinition()
        {
            // id stays null with this constructor, and GetLines puts it into the header as it
            // stands.
            culture = new CultureInfo("en-US");
            numberFormat = culture.NumberFormat;

            // Title and Guid are written by GetLines even when empty, as Title = "" and Guid = {}.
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
            // -1 keeps HotKeySelect out of the written section.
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

        ///////////////////////////////////////////////////////////////////
        // Wichtige Property-Getters fuer Liste der Kameradefinitionen
        public string title { get; set; }
        public string guid { get; set; }
        public string description { get; set; }
        public string origin { get; set; }
        public string showPanel { get; set; }
        public string snapPbhAdjust { get; set; }
        public string snapPbhReturn { get; set; }
        public string panPbhAdjust { get; set; }
        public string panPbhReturn { get; set; }
        public string track { get; set; }
        public string showAxis { get; set; }
        public string allowZoom { get; set; }
        public Double initialZoom { get; set; }
        public Double smoothZoomTime { get; set; }
        public string showWeather { get; set; }
        /// <summary>
        /// InitialXyz and InitialPbh stay raw text; CameraPos parses them into numbers.
        /// </summary>
        public string initialXyz { get; set; }
        public string initialPbh { get; set; }
        public string xyzAdjust { get; set; }
        public Double xyzRate { get; set; }
        public Double xyzAccelleratorTime { get; set; }
        public string allowPbhAdjust { get; set; }
        public string showLensFlare { get; set; }
        public string category { get; set; }
        public string momentumEffect { get; set; }
        public Double zoomPanScalar { get; set; }
        public Double pitchPanRate { get; set; }
        public Double headingPanRate { get; set; }
        public Double panacceleratortime { get; set; }
        public int hotKeySelect { get; set; }
        public string transition { get; set; }
        public string clipMode { get; set; }
        public Double chasedistance { get; set; }
        public Double chaseheading { get; set; }
        public Double chasealtitude { get; set; }
        public Double chasetime { get; set; }
        public string instancebased { get; set; }
        public Double cyclehideradius { get; set; }
        public string targetcategory { get; set; }
        public string cycleHidden { get; set; }
        /// <summary>
        /// Set only by FixedLatitude, FixedLongitude and FixedAltitude lines. The hemisphere form
        /// gives negative values for south and west. They are written only when origin is Fixed.
        /// </summary>
        public Double fixedLatitude { get; set; }
        public Double fixedLongitude { get; set; }
        public Double fixedAltitude { get; set; }

        /// <summary>
        /// Einlesen von Parameterwerten
        /// </summary>
        /// <param name="line"></param>
        public void AddValue(string line)
        {
            // Stored before any check, so body keeps the line exactly as read.
            body.Add(line);
            if ((line.Trim().StartsWith("//")) || (line.Trim().StartsWith(";")))
            {
                return;
            }
            // Cuts an inline comment so it cannot become part of a value: "Origin = Virtual // x"
            // yields "Virtual".
            if (line.Contains("//"))
            {
                line = line.Substring(0, line.IndexOf("//"));
            }


            // Keys match case-insensitively as a prefix of the trimmed line, and every if is
            // tested on its own. The value is the text between the first '=' and any second '='.
            string lcLine = line.ToLower().Trim();
            if (lcLine.StartsWith("Title".ToLower()))
            {
                title = line.Split('=')[1].Trim();
                // Strips any number of quotes at both ends: "\"\"Pilot\"\"" becomes Pilot.
                // GetLines adds back exactly one pair.
                while (title.StartsWith("\""))
                {
                    title = title.Substring(1);
                }
                while (title.EndsWith("\""))
                {
                    title = title.Substring(0, title.Length - 1);
                }
            }
            if (lcLine.StartsWith("Guid".ToLower()))
            {
                guid = line.Split('=')[1].Trim();
                // Braces are stripped the same way, "{12-AB}" gives "12-AB", and GetLines adds
                // back one pair.
                while (guid.StartsWith("{"))
                {
                    guid = guid.Substring(1);
                }
                while (guid.EndsWith("}"))
                {
                    guid = guid.Substring(0, guid.Length - 1);
                }
            }
            if (lcLine.StartsWith("Description".ToLower()))
            {
                description = line.Split('=')[1].Trim();
            }
            if (lcLine.StartsWith("Origin".ToLower()))
            {
                // The lower-cased value must be in Specifications.origin; otherwise the first
                // entry of that list, passed through CapLet, is used.
                origin = CapLet(line.Split('=')[1].Trim());
                if (!checkOrigin(origin))
                {
                    origin = CapLet(Specifications.origin[0]);
                }
            }
            if (lcLine.StartsWith("ShowPanel".ToLower()))
            {
                showPanel = CapLet(line.Split('=')[1].Trim());
            }
            if (lcLine.StartsWith("SnapPbhAdjust".ToLower()))
            {
                snapPbhAdjust = CapLet(line.Split('=')[1].Trim());
            }
            if (lcLine.StartsWith("SnapPbhReturn".ToLower()))
            {
                snapPbhReturn = CapLet(line.Split('=')[1].Trim());
            }
            if (lcLine.StartsWith("PanPbhAdjust".ToLower()))
            {
                panPbhAdjust = CapLet(line.Split('=')[1].Trim());
            }
            if (lcLine.StartsWith("PanPbhReturn".ToLower()))
            {
                panPbhReturn = CapLet(line.Split('=')[1].Trim());
            }
            if (lcLine.StartsWith("Track".ToLower()))
            {
                // Unknown track values fall back to the first Specifications.track entry, the same
                // way as Origin.
                track = CapLet(line.Split('=')[1].Trim());
                if (!checkTrack(track))
                {
                    track = CapLet(Specifications.track[0]);
                }
            }
            if (lcLine.StartsWith("ShowAxis".ToLower()))
            {
                showAxis = CapLet(line.Split('=')[1].Trim());
            }
            if (lcLine.StartsWith("AllowZoom".ToLower()))
            {
                allowZoom = CapLet(line.Split('=')[1].Trim());
            }
            if (lcLine.StartsWith("InitialZoom".ToLower()))
            {
                // Parsed with en-US rules, so "0.30" gives 0.3.
                initialZoom = Double.Parse(line.Split('=')[1].Trim(), this.culture);
            }
            if (lcLine.StartsWith("SmoothZoomTime".ToLower()))
            {
                smoothZoomTime = Double.Parse(line.Split('=')[1].Trim(), this.culture);
            }
            if (lcLine.StartsWith("ShowWeather".ToLower()))
            {
                showWeather = CapLet(line.Split('=')[1].Trim());
            }
            if (lcLine.StartsWith("InitialXyz".ToLower()))
            {
                initialXyz = line.Split('=')[1].Trim();

            }
            if (lcLine.StartsWith("InitialPbh".ToLower()))
            {
                initialPbh = line.Split('=')[1].Trim();
            }
            if (lcLine.StartsWith("XyzAdjust".ToLower()))
            {
                xyzAdjust = CapLet(line.Split('=')[1].Trim());
            }
            if (lcLine.StartsWith("XyzRate".ToLower()))
            {
                xyzRate = Double.Parse(line.Split('=')[1].Trim(), this.culture);
            }
            if (lcLine.StartsWith("xyzAccelleratorTime".ToLower()))
            {
                xyzAccelleratorTime = Double.Parse(line.Split('=')[1].Trim(), this.culture);
            }
            if (lcLine.StartsWith("AllowPbhAdjust".ToLower()))
            {
                allowPbhAdjust = CapLet(line.Split('=')[1].Trim());
            }
            if (lcLine.StartsWith("ShowLensFlare".ToLower()))
            {
                showLensFlare = CapLet(line.Split('=')[1].Trim());
            }

            if (lcLine.StartsWith("Targetcategory".ToLower()))
            {
                targetcategory = CapLet(line.Split('=')[1].Trim());
            }


            if (lcLine.StartsWith("Category".ToLower()))
            {
                category = CapLet(line.Split('=')[1].Trim());
                // None is replaced by the first Specifications.category entry, just like a value
                // not in that list.
                if ((category.Equals("None")) || (!checkCategory(category)))
                {
                    category = CapLet(Specifications.category[0]);
                }
            }
            if (lcLine.StartsWith("MomentumEffect".ToLower()))
            {
                momentumEffect = CapLet(line.Split('=')[1].Trim());
            }
            if (lcLine.StartsWith("ZoomPanScalar".ToLower()))
            {
                zoomPanScalar = Double.Parse(line.Split('=')[1].Trim(), this.culture);
            }
            if (lcLine.StartsWith("PitchPanRate".ToLower()))
            {
                pitchPanRate = Double.Parse(line.Split('=')[1].Trim(), this.culture);
            }
            if (lcLine.StartsWith("HeadingPanRate".ToLower()))
            {
                headingPanRate = Double.Parse(line.Split('=')[1].Trim(), this.culture);
            }
            if (lcLine.StartsWith("Panacceleratortime".ToLower()))
            {
                panacceleratortime = Double.Parse(line.Split('=')[1].Trim(), this.culture);
            }
            if (lcLine.StartsWith("HotKeySelect".ToLower()))
            {
                // Parsed as a whole number, so "12" gives 12 and a value like "1.5" throws.
                hotKeySelect = int.Parse(line.Split('=')[1].Trim(), this.culture);
            }
            if (lcLine.StartsWith("Transition".ToLower()))
            {
                transition = CapLet(line.Split('=')[1].Trim());
            }
            if (lcLine.StartsWith("ClipMode".ToLower()))
            {
                clipMode = CapLet(line.Split('=')[1].Trim());
            }
            if (lcLine.StartsWith("chasedistance".ToLower()))
            {
                chasedistance = Double.Parse(line.Split('=')[1].Trim(), this.culture);
            }
            if (lcLine.StartsWith("chaseheading".ToLower()))
            {
                chaseheading = Double.Parse(line.Split('=')[1].Trim(), this.culture);
            }
            if (lcLine.StartsWith("chasealtitude".ToLower()))
            {
                chasealtitude = Double.Parse(line.Split('=')[1].Trim(), this.culture);
            }
            if (lcLine.StartsWith("chasetime".ToLower()))
            {
                chasetime = Double.Parse(line.Split('=')[1].Trim(), this.culture);
            }
            // The key is spelled Instancedbased here, and GetLines writes the same spelling.
            if (lcLine.StartsWith("Instancedbased".ToLower()))
            {
                instancebased = CapLet(line.Split('=')[1].Trim());
            }
            if (lcLine.StartsWith("Cyclehideradius".ToLower()))
            {
                cyclehideradius = Double.Parse(line.Split('=')[1].Trim(), this.culture);
            }
            if (lcLine.StartsWith("CycleHidden".ToLower()))
            {
                // Passes through CapLet, so "no" is stored as "No".
                cycleHidden = CapLet(line.Split('=')[1].Trim());
            }
            if (lcLine.StartsWith("FixedLatitude".ToLower()))
            {
                // A plain decimal, with a decimal comma or point, is tried first; a hemisphere form
                // like "N51 57.31" fails and goes to parseLlStr.
                try
                {
                    fixedLatitude = Double.Parse(line.Split('=')[1].Trim().Replace(',', '.'), this.culture);
                }
                catch (Exception ex) // try to parse the o11 format like N51 57.31
                {
                    fixedLatitude = parseLlStr (line.Split('=')[1].Trim());
                }
            }
            if (lcLine.StartsWith("FixedLongitude".ToLower()))
            {
                try
                {
                    fixedLongitude = Double.Parse(line.Split('=')[1].Trim().Replace(',', '.'), this.culture);
                }
                catch (Exception ex)
                {
                    fixedLongitude = parseLlStr(line.Split('=')[1].Trim());
                }
            }
            if (lcLine.StartsWith("FixedAltitude".ToLower()))
            {
                // No hemisphere fallback here; the value must be a plain en-US number.
                fixedAltitude = Double.Parse(line.Split('=')[1].Trim(), this.culture);
            }


        }

        double parseLlStr(string lastr) // parse Longitte or Latitude from N52 24.1 or S050 24.1 etc.
                                      // the format for full degrees is as Double German format like 12,345634 (but a . should work also)
                                      // but if it doesn't work, we try with the o11 format and minutes ...
        {
            try
            {
                // Example: "S33 52.5'" splits into "S33" and "52.5'". The degrees are 33, and the
                // minutes token loses its last character, giving 52.5/60 = 0.875. The total is
                // 33.875, negated to -33.875 for S. A third token adds seconds the same way: "W10
                // 30' 36\"" gives 10 + 0.5 + 0.01 = 10.51, then -10.51.
                string[] ls = lastr.Split(' ');

                double retval = ParseNumerics(ls[0]); // N52 ;Western or Southern ones go below 0 so multiply by -1

                // The last character of the minutes and seconds tokens is dropped as a unit mark
                // before parsing.
                retval += Convert.ToDouble(decimal.Parse(ls[1].Substring(0, ls[1].Length - 1), culture)) / 60;
                if (ls.Length == 3)
                    retval += Convert.ToDouble(decimal.Parse(ls[2].Substring(0, ls[2].Length - 1), culture)) / 3600;

                // if south or west, take the negative
                if (ls[0].StartsWith("S") || ls[0].StartsWith("W"))
                    retval *= -1;

                return retval;
            }
            catch (Exception ex)
            {
                // Reached when the spaced form fails, for example "S33.5", which has no second
                // token. The first character is dropped, 33.5 is parsed and negated to -33.5; any
                // first letter other than S or W keeps it positive.
                double retval = Convert.ToDouble(decimal.Parse(lastr.Substring(1), culture));
                if (lastr.StartsWith("S") || lastr.StartsWith("W"))
                    retval *= -1;
                return retval;
            }
        }

        /// <summary>
        /// take a String, look for Digits, Parse it in its equal Double
        /// German format like 12,345634 in a string delimited by D or , was no longer working for me, but I am not sure why :-(
        /// </summary>
        /// <param name="anyString"></param>
        /// <returns></returns>
        private double ParseNumerics(string anyString)
        {
            // modified to also catch the decimal separator ,
            // beware of . as thousands separator that can also be intepreted as a decimal separator

            string retval = "";
            // Keeps ASCII digits and turns a non-digit lying between two digits into '.'. Any
            // other character is dropped: "N052" gives 52, "12,5" gives 12.5 and "E12D30" gives
            // 12.3. A leading letter never adds a point because nothing has been collected yet.
            for (int i = 0; i < anyString.Length; i++)
            {
                if (isNumeric(anyString[i]))
                {
                    retval += anyString[i].ToString();
                }
                else
                {
                    if ((i + 1) < anyString.Length && retval.Length > 0 && isNumeric(anyString[i+1]))
                    {
                        retval += ".";
                    }
                }
            }
            return Double.Parse(retval, culture);
        }

        /// <summary>
        /// Prüft, ob das Zeichen eine Ziffer ist
        /// </summary>
        /// <param name="checkChr"></param>
        /// <returns></returns>
        private Boolean isNumeric(char checkChr)
        {
            // Only '0' to '9' count. Other Unicode digits are treated like separators by
            // ParseNumerics.
            if (checkChr >= '0' && checkChr <= '9')
                return true;
            else
                return false;
        }
        private string CapLet(string source)
        {
            // Überschrift soll mit Großbuchstaben beginnen, folgende Buchstaben sollen Kleinbuchstaben sein
            // also ein- oder mehrteilige Überschriften in die entsprechende Bezeichnung ändern.
            // Hier zu finden z.B.: Fixed_Yaw   Free_Look Geodetic_Fixed Geodetic_Lat_Long_Alt Precision Shift Vertical_Speed
            string dest = "";
            // Splits on single spaces and capitalises each part, so "FREE LOOK" becomes "Free
            // Look" while "geodetic_fixed" becomes "Geodetic_fixed". "true" and "false" in any
            // case become Yes and No, and empty input gives "".
            if (source.Length > 0)
            {
                string[] parts = source.Split(' ');
                foreach (string str in parts)
                {
                    dest += str.Substring(0, 1).ToUpper();
                    dest += str.Substring(1).ToLower() + " ";
                }
            }
            if (dest.Trim().Equals ("True"))
            {
                dest = "Yes";
            }
            if (dest.Trim().Equals("False"))
            {
                dest = "No";
            }
            return dest.Trim();
        }
        /// <summary>
        /// Erzeugt ein Positionsobjekt aus den Werten InitialXyz und InitialPbh
        /// </summary>
        /// <returns> Die Struktur die positionen</returns>
        public CameraPos GetXyzPbh()
        {
            // Passes the raw texts on; a null text leaves the matching CameraPos values at 0.
            return new CameraPos(this.initialXyz, this.initialPbh);
        }
        /// <summary>
        /// Erzeugt die Zeilen für die Datei
        /// </summary>
        /// <returns>Die editeriten Stuktur</returns>
        public List<string> GetLines()
        {
            List<string> result = new List<string>();
            // Title, Guid, Origin and Category are always written. Other text keys are written
            // only when non-empty, and numbers only when not -1.
            result.Add("[CameraDefinition." + this.id + "]");
            result.Add("Title = \"" + this.title + "\"");
            result.Add("Guid = {" + this.guid + "}");
            if (isNotEmpty(this.description))
                result.Add("Description = " + this.description);
            result.Add("Origin = " + this.origin);
            if (isNotEmpty(this.showPanel))
                result.Add("ShowPanel = " + this.showPanel);
            if (isNotEmpty(this.snapPbhAdjust))
                result.Add("SnapPbhAdjust = " + this.snapPbhAdjust);
            if (isNotEmpty(this.snapPbhReturn))
                result.Add("SnapPbhReturn = " + this.snapPbhReturn);
            if (isNotEmpty(this.panPbhAdjust))
                result.Add("PanPbhAdjust = " + this.panPbhAdjust);
            if (isNotEmpty(this.panPbhReturn))
                result.Add("PanPbhReturn = " + this.panPbhReturn);
            if (isNotEmpty(this.track))
                result.Add("Track = " + this.track);
            if (isNotEmpty(this.showAxis))
                result.Add("ShowAxis = " + this.showAxis);
            if (isNotEmpty(this.allowZoom))
                result.Add("AllowZoom = " + this.allowZoom);
            // The -1.0 check is exact, and F2 with en-US writes 0.3 as "0.30". The F1 keys below
            // write 20 as "20.0".
            if (!this.initialZoom.Equals(-1.0))
                result.Add("InitialZoom = " + this.initialZoom.ToString("F2", numberFormat));
            if (!this.smoothZoomTime.Equals(-1.0))
                result.Add("SmoothZoomTime = " + this.smoothZoomTime.ToString("F2", numberFormat));
            if (isNotEmpty(this.showWeather))
                result.Add("ShowWeather = " + this.showWeather);
            if (isNotEmpty(this.initialXyz))
                result.Add("InitialXyz = " + this.initialXyz);
            if (isNotEmpty(this.initialPbh))
                result.Add("InitialPbh = " + this.initialPbh);
            if (isNotEmpty(this.xyzAdjust))
                result.Add("XyzAdjust = " + this.xyzAdjust);
            if (!this.xyzRate.Equals(-1.0))
                result.Add("XyzRate = " + this.xyzRate.ToString("F2", numberFormat));
            if (!this.xyzAccelleratorTime.Equals(-1.0))
                result.Add("XyzAccelleratorTime = " + this.xyzAccelleratorTime.ToString("F2", numberFormat));
            if (isNotEmpty(this.allowPbhAdjust))
                result.Add("AllowPbhAdjust = " + this.allowPbhAdjust);
            // This key is written with no spaces around '=', unlike the others.
            if (isNotEmpty(this.showLensFlare))
                result.Add("ShowLensFlare=" + this.showLensFlare);
            result.Add("Category = " + this.category);
            if (isNotEmpty(this.momentumEffect))
                result.Add("MomentumEffect = " + this.momentumEffect);
            if (!this.zoomPanScalar.Equals(-1.0))
                result.Add("ZoomPanScalar = " + this.zoomPanScalar.ToString("F1", numberFormat));
            if (!this.pitchPanRate.Equals(-1.0))
                result.Add("PitchPanRate = " + this.pitchPanRate.ToString("F1", numberFormat));
            if (!this.headingPanRate.Equals(-1.0))
                result.Add("HeadingPanRate = " + this.headingPanRate.ToString("F1", numberFormat));
            if (!this.panacceleratortime.Equals(-1.0))
                result.Add("Panacceleratortime = " + this.panacceleratortime.ToString("F1", numberFormat));
            if (!this.hotKeySelect.Equals(-1))
                result.Add("HotKeySelect = " + this.hotKeySelect);
            if (isNotEmpty(this.transition))
                result.Add("Transition = " + this.transition);
            if (isNotEmpty(this.clipMode))
                result.Add("ClipMode = " + this.clipMode);
            if (chasedistance > 0)
                result.Add("chasedistance = " + this.chasedistance.ToString("F1", numberFormat));
            if (chaseheading > 0)
                result.Add("chaseheading = " + this.chaseheading.ToString("F1", numberFormat));
            if (chasealtitude > 0)
                result.Add("chasealtitude = " + this.chasealtitude.ToString("F1", numberFormat));
            if (chasetime > 0)
                result.Add("chasetime = " + this.chasetime.ToString("F1", numberFormat));
            if (isNotEmpty(this.instancebased))
                result.Add("Instancedbased = " + this.instancebased);
            if (cyclehideradius > 0)
                result.Add("Cyclehideradius = " + this.cyclehideradius.ToString("F1", numberFormat));
            if (isNotEmpty(this.targetcategory))
                result.Add("Targetcategory = " + this.targetcategory);
            if (isNotEmpty(this.cycleHidden))
                result.Add("CycleHidden = " + this.cycleHidden);
            // Written only when origin is exactly "Fixed", which CapLet yields for "fixed". F6
            // writes -33.875 as "-33.875000".
            if ("Fixed".Equals(origin))
            {
                result.Add("FixedLatitude = " + this.fixedLatitude.ToString("F6", numberFormat));
                result.Add("FixedLongitude = " + this.fixedLongitude.ToString("F6", numberFormat));
                result.Add("FixedAltitude = " + this.fixedAltitude.ToString("F2", numberFormat));
            }
            return result;
        }

        /// <summary>
        /// null and "" count as empty; a value of spaces counts as content.
        /// </summary>
        private bool isNotEmpty(string str)
        {
            if ((str == null) || (str.Length == 0)) return false;
            return true;
        }
        /// <summary>
        /// Each check method returns true only for a non-null value whose lower-cased form is
        /// contained in the matching Specifications collection.
        /// </summary>
        private bool checkYesNo(string pyesno)
        {
            if ((pyesno != null) && Specifications.yesno.Contains(pyesno.ToLower()))
            {
                return true;
            }
            return false;
        }
        private bool checkCategory(string pcategory)
        {
            if ((pcategory != null) && Specifications.category.Contains(pcategory.ToLower()))
            {
                return true;
            }
            return false;
        }
        private bool checkTrack(string ptrack)
        {
            if ((ptrack != null) && Specifications.track.Contains(ptrack.ToLower()))
            {
                return true;
            }
            return false;
        }
        private bool checkPbhadjust(string ppbhadjust)
        {
            if ((ppbhadjust != null) && Specifications.pbhadjust.Contains(ppbhadjust.ToLower()))
            {
                return true;
            }
            return false;
        }
        private bool checkOrigin(string porigin)
        {
            if ((porigin != null) && Specifications.origin.Contains(porigin.ToLower()))
            {
                return true;
            }
            return false;
        }
        private bool checkClipmode(string clipmode)
        {
            if ((clipmode != null) && Specifications.clipmode.Contains(clipmode.ToLower()))
            {
                return true;
            }
            return false;
        }

    }
}
