/*
 * Static lists of the values accepted for camera configuration settings: yes/no flags, categories,
 * tracking modes, pitch/bank/heading adjustment, origins and clip modes. Entries are lowercase
 * except "flyBy". yesno accepts "true" and "false" as well as "no" and "yes".
 */
using System;
using System.Collections.Generic;

namespace BellaRia.ConfigFiles
{
    //https://www.prepar3d.com/SDKv5/sdk/references/camera_cfg_file_reference/definitions/index.html

    public static class Specifications
    {
        // type specifications

        public static List<String> yesno = new List<String>()
        {
            "no",
            "yes",
            "true",
            "false"
        };

        /// <summary>
        /// Category names, which include "virtual reality" with a space.
        /// </summary>
        public static List<String> category = new List<String>()
        {
            "cockpit",
            "outside",
            "tower",
            "runway",
            "aircraft",
            "airtraffic",
            "sensor",
            "virtual reality",
            "custom",
            "multiplayer",
            "scenery",
            "observer",
            "weapon",
            "hmd"
        };
        /// <summary>
        /// Camera tracking modes.
        /// </summary>
        public static List<String> track = new List<String>()
        {
            "none",
            "flyBy",
            "track",
            "trackbank",
            "flatchase",
            "flatchaselocked"
        };

        /// <summary>
        /// Values for pitch, bank and heading adjustment.
        /// </summary>
        public static List<String> pbhadjust = new List<String>()
        {
            "none",
            "ordinal",
            "swivel",
            "orthogonal"
        };

        /// <summary>
        /// Camera origin points, which include "virtual cockpit" with a space.
        /// </summary>
        public static List<String> origin = new List<String>()
        {
            "cockpit",
            "virtual cockpit",
            "center",
            "pilot",
            "tower",
            "fixed",
            "observer",
            "worldobject",
            "attachpoint"
        };

        /// <summary>
        /// Clipping modes.
        /// </summary>
        public static List<String> clipmode = new List<String>()
        {
            "normal",
            "minimum",
            "spot",
            "tower"
        };
    }
}
