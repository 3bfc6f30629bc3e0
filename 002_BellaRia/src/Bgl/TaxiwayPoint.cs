/*
 * Plain holder for one taxiway point's index, type, flag and position.
 */
namespace BellaRia.Bgl
{
    public class TaxiwayPoint
    {
        #region Attributes

        public int index;
        public byte type;
        public byte flag;
        public double latitude;
        public double longitude;

        #endregion
    }
}
