/*
 * Helipad definition stored as XML properties; its Node property lazily builds a graph node that
 * carries the pad's position, heading, ICAO id and military and show-object flags, marked as a
 * virtual helipad.
 */
using System;
using System.Data.SQLite;

using BellaRia.Database;

namespace BellaRia.OfflineTraffic
{
    public class VirtualHelipad
    {
        [System.Xml.Serialization.XmlIgnore]
        private Node _node = null;

        /// <summary>
        /// Excluded from XML serialization, unlike the properties below.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public uint objectId;

        public string icao { get; set; }

        public Double latitude { get; set; }

        public Double longitude { get; set; }

        public Double altitude { get; set; }

        public Double headingDegrees { get; set; }

        public bool isMilitary { get; set; }

        public bool showPadObject { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public Node Node
        {
            get
            {
                // The node is built once, on first access; later edits to the position, heading or
                // flags do not update it.
                if (_node == null)
                {
                    _node = new Node();
                    _node.Point = new BellaRia.GeoLocation(latitude, longitude, altitude);
                    _node.Point.Heading = headingDegrees;
                    _node.StrId = icao;
                    _node.isMilitary = isMilitary;
                    _node.isVirtualHelipad = true;
                    _node.showPadObject = showPadObject;
                }
                return _node;
            }
        }
    }
}
