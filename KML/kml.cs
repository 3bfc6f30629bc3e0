namespace BellaRia.KML
{
	/// <summary>
	/// Summary description for kml.
	/// </summary>
	public class kml
	{
		/// <summary>
		/// The lowercase class name makes the default root element name kml.
		/// </summary>
		public Document Document;		
		public kml()
		{
		}
	}
}
