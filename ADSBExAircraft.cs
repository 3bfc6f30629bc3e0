/*
 * Data contract for one aircraft entry in the reply. Its JSON keys Type, From and To fill the
 * fields of the same name.
 */
using System.Runtime.Serialization;

namespace BellaRia
{
    [DataContract]
    public class ADSBExAircraft
    {
        [DataMember(Name = "Type")]
        public string Type;

        [DataMember(Name = "From")]
        public string From;

        [DataMember(Name = "To")]
        public string To;
    }
}
