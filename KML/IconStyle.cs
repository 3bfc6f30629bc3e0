namespace BellaRia.KML
{
	/// <summary>
	/// Summary description for IconStyle.
	/// </summary>
	public class IconStyle
	{
		/// <summary>
		/// Each field serializes as a child element named after the field.
		/// </summary>
		public string color;
		public string colorMode;
		public double scale;
		public double heading;
		public Icon Icon;
		public hotSpot hotSpot;
		public IconStyle()
		{
		}
	}
}
