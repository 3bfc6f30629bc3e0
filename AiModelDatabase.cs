/*
 * Holds AI aircraft model records and a database of them, kept as public fields for XmlSerializer;
 * IsModelOK rejects a model whose name is on the database's broken list.
 */
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace BellaRia
{
    public class AiModel
    {
        public AiModel() { }

        public AiModel(
            string folderName,
            string modelName,
            string atcAirline,
            string uiVariation,
            string atcParkingTypes
        )
        {
            // Every argument except atcParkingTypes must be non-null, because Trim is called on it
            // directly; a null atcParkingTypes becomes an empty string.
            this.folderName = folderName.Trim();
            this.modelName = modelName.Trim();
            this.atcAirline = atcAirline.Trim();
            this.uiVariation = uiVariation.Trim();
            this.atcParkingTypes = atcParkingTypes != null ? atcParkingTypes.Trim() : "";
        }

        public string folderName;
        public string modelName;
        public string atcAirline;
        public string uiVariation;
        public List<string> typeMappings;
        public string airlineMapping;
        public string atcParkingTypes;

        /// <summary>
        /// Derived from atcParkingTypes, so it is left out of the serialized XML.
        /// </summary>
        [XmlIgnore]
        public bool IsCargoPlane
        {
            get
            {
                // Case-sensitive substring test: "RAMP_CARGO" and "CRG_SMALL" both match, but
                // "cargo" does not.
                return atcParkingTypes != null && (atcParkingTypes.Contains("CARGO") || atcParkingTypes.Contains("CRG"));
            }
        }
    }

    public class AiModelDatabase
    {

        public int version;

        public bool IsModelOK(AiModel model)
        {
            // Matching uses modelName alone, so a null or empty brokenModels list passes every
            // model.
            if (brokenModels != null && brokenModels.Contains(model.modelName)) return false;
            return true;
        }

        public List<AiModel> models;
        public List<string> brokenModels;
    }
}
