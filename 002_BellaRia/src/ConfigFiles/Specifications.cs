/*
 * Static lists of accepted values for camera definition settings, one list per kind of setting.
 */
using System.Collections.Generic;

namespace BellaRia.ConfigFiles
{
    public static class Specifications
    {
        /// <summary>
        /// yesno holds four words, so true and false are accepted alongside yes and no.
        /// </summary>
        public static List<string> yesno = new List<string> { "no", "yes", "true", "false" };
        public static List<string> category = new List<string> { "cockpit", "outside", "tower", "runway", "aircraft", "airtraffic", "sensor", "virtual reality", "custom", "multiplayer", "scenery", "observer", "weapon", "hmd" };
        /// <summary>
        /// flyBy is the one mixed-case entry among these lists.
        /// </summary>
        public static List<string> track = new List<string> { "none", "flyBy", "track", "trackbank", "flatchase", "flatchaselocked" };
        public static List<string> pbhadjust = new List<string> { "none", "ordinal", "swivel", "orthogonal" };
        public static List<string> origin = new List<string> { "cockpit", "virtual cockpit", "center", "pilot", "tower", "fixed", "observer", "worldobject", "attachpoint" };
        public static List<string> clipmode = new List<string> { "normal", "minimum", "spot", "tower" };
    }
}
