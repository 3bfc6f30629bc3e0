/*
 * Holds a KML document as XmlSerializer-mapped classes: a Document contains Folders, and each
 * Folder contains Placemarks.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace BellaRia.KML
{
    public class Document
    {
        public string name;
        public LookAt LookAt;
        public NetworkLink NetworkLink;

        /// <summary>
        /// Serialized as repeated Folder elements with no wrapper element.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Folder")]
        public List<Folder> folders;
    }

    public class Folder
    {
        public string name;

        [System.Xml.Serialization.XmlElement(ElementName = "Placemark")]
        public List<Placemark> Placemarks;
    }
}
