/*
 * Holds one taxiway path decoded by TaxiwayPathSubSection: its two end point indexes, runway
 * fields, type, width and weight limit.
 */
namespace BellaRia.Bgl
{
    public class TaxiwayPath
    {
        #region Attributes

        public short startIndex;
        public short endIndex;
        public short runwayDesign;
        public byte type;
        public byte rwIndex;
        public double width;
        public double weightLimit;

        #endregion
    }
}
