/*
 * XmlSerializer shapes for KML: a document holds a name, a view, a network link and Folder
 * elements, and each folder holds Placemark elements, written as repeated elements with no
 * wrapping list element.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace BellaRia.KML
{
    public class Document
    {
        public string name;
        public LookAt LookAt;
        public NetworkLink NetworkLink;
        [System.Xml.Serialization.XmlElementAttribute("Folder")]
        public List<Folder> folders;
    }

    public class Folder
    {
        public string name;
        [System.Xml.Serialization.XmlElementAttribute("Placemark")]
        public List<Placemark> Placemarks;
    }
}
