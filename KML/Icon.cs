namespace BellaRia.KML
{
	/// <summary>
	/// Summary description for Icon.
	/// </summary>
	public class Icon
	{
		/// <summary>
		/// This serializes as a child element named href.
		/// </summary>
		public string href;
		public Icon()
		{
		}
	}
}
