/*
 * Data contract for the aircraft-list reply. Each field is filled from the JSON key named in its
 * DataMember attribute, so lastDv fills time.
 */
using System.Runtime.Serialization;

namespace BellaRia
{
    [DataContract]
    public class ADSBExResponse
    {
        [DataMember(Name = "lastDv")]
        public long time;

        [DataMember(Name = "totalAc")]
        public int totalAc;
        
        [DataMember(Name = "src")]
        public int src;
        
        [DataMember(Name = "showSil")]
        public bool showSil;
        
        [DataMember(Name = "showFlg")]
        public bool showFlg;
        
        [DataMember(Name = "showPic")]
        public bool showPic;
        
        [DataMember(Name = "flgW")]
        public int flgW;
        
        [DataMember(Name = "flgH")]
        public int flgH;
        
        [DataMember(Name = "shtTrlSec")]
        public int shtTrlSec;
        
        [DataMember(Name = "stm")]
        public long stm;
        
        /// <summary>
        /// The only field ADSBExClient reads. It treats null, an empty array or more than one entry
        /// as no match.
        /// </summary>
        [DataMember(Name = "acList")]
        public ADSBExAircraft[] acList;
        
        [DataMember(Name = "feeds")]
        public object[] feeds;
        
        [DataMember(Name = "srcFeed")]
        public int srcFeed;
        
        [DataMember(Name = "configChanged")]
        public bool configChanged;
    }
}
