/*
 * Links a transponder address to an aircraft type code and a model title.
 */
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Windows.Forms;

namespace BellaRia
{
    public class Icao24Assignment
    {
        public Icao24Assignment()
        { }

        public string icao24 { get; set; }
        public string typeIcao { get; set; }
        public string title { get; set; }

        [XmlIgnore]
        public string Icao24Str
        {
            get
            {
                // Parses the stored decimal text and formats it as six lowercase hex digits, for
                // example "11259375" becomes "abcdef"; text that isn't a number throws.
                return (long.Parse(icao24)).ToString("x6") ?? "";
            }
        }
    }
}
