/*
 * Stores a helipad in serializable form. Its Node property turns the position, heading, ICAO
 * string and flags into a Database.Node marked as a virtual helipad.
 */
using System;
using System.Xml.Serialization;

namespace BellaRia.OfflineTraffic
{
    public class VirtualHelipad
    {
        public string icao { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
        public double altitude { get; set; }
        public double headingDegrees { get; set; }
        public bool isMilitary { get; set; }
        public bool showPadObject { get; set; }

        [XmlIgnore]
        private BellaRia.Database.Node _node;
        [XmlIgnore]
        public BellaRia.Database.Node Node
        {
            get
            {
                // The node is built on first access and cached, so property changes made
                // afterwards do not reach it.
                if (_node == null)
                {
                    _node = new Database.Node();
                    _node.Point = new GeoLocation(latitude, longitude, altitude);
                    _node.Point.Heading = headingDegrees;
                    _node.StrId = icao;
                    _node.isMilitary = isMilitary;
                    _node.isVirtualHelipad = true;
                    _node.showPadObject = showPadObject;
                }
                return _node;
            }
        }

        /// <summary>
        /// Left out of XML, so after loading it starts at zero until it is set.
        /// </summary>
        [XmlIgnore]
        public UInt32 objectId;
    }
}
