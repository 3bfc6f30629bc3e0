/*
 * Holds a KML hotSpot point. The XmlSerializer attributes write each field as an XML attribute
 * named x, y, xunits or yunits, not as a child element.
 */
using System.Xml.Serialization;

namespace BellaRia.KML
{
	/// <summary>
	/// Summary description for hotSpot.
	/// </summary>
	public class hotSpot
	{
		[System.Xml.Serialization.XmlAttribute(AttributeName="x")]
		public double x;
		[System.Xml.Serialization.XmlAttribute(AttributeName="y")]
		public double y;
		[System.Xml.Serialization.XmlAttribute(AttributeName="xunits")]
		public string xunits;
		[System.Xml.Serialization.XmlAttribute(AttributeName="yunits")]
		public string yunits;
		public hotSpot()
		{
		}
	}
}
