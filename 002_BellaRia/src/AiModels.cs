using System;
using System.Collections.Generic;
using System.Xml.Serialization;

// Parsing & Accessing AI models database

namespace BellaRia
{
    // Single model data
    public class AiModel
    {
        public string folderName;              // as in SimObjects/Airplanes
        public string modelName;               // internal air file's model name
        public string atcAirline;              // ATC prefix. Leave empty for no ATC code
        public string uiVariation;             // if set, this is the 'sim:UI_Variationto search for. Example: "American Airlines"
        public List<string> typeMappings;      // types are ICAO aircraft codes
        public string airlineMapping;          // set if modelName also depends on target airline (called callsign in interface)
        public string atcParkingTypes;         // set if model shall be used for parking type matching. Leave empty for type==model being treated for parking. If not empty, set list of possible types, example "CARGO" or "GATE_SMALL"
        /// <summary>
        /// Kept parameterless so XmlSerializer can create the model; fields left unset then stay
        /// null.
        /// </summary>
        public AiModel() { }
        public AiModel(string folderName,
            string modelName, string atcAirline, string uiVariation, string atcParkingTypes)
        {
            this.folderName = folderName.Trim();
            this.modelName = modelName.Trim();
            this.atcAirline = atcAirline.Trim();
            this.uiVariation = uiVariation.Trim();
            // Only the parking types may be null here; the other four arguments are trimmed
            // directly and must not be null.
            this.atcParkingTypes = atcParkingTypes != null ? atcParkingTypes.Trim() : "";
        }
        /// <summary>
        /// Derived from atcParkingTypes, so it is left out of the XML.
        /// </summary>
        [XmlIgnore]
        public bool IsCargoPlane
        {
            // Cargo is a plain substring test, so any parking type containing "CARGO" or "CRG"
            // counts, such as "GATE_CARGO". A null list means not cargo.
            get { return (atcParkingTypes != null) && ((atcParkingTypes.Contains("CARGO") || atcParkingTypes.Contains("CRG"))); }
        }
    }
    // Models database loaded
    public class AiModelDatabase
    {
        public int version;
        public List<AiModel> models;
        /// <summary>
        /// Matched against modelName with an exact, case-sensitive comparison; folderName plays no
        /// part.
        /// </summary>
        public List<String> brokenModels;      // if our AI model fails parsing or is unable to load, we mark the model here

        // Checks if model is considered broken and to be avoided
        public bool IsModelOK(AiModel model) { if ((brokenModels != null) && brokenModels.Contains(model.modelName)) return false; return true; }
    }
}
