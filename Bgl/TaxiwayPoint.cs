/*
 * Plain data holder for one taxiway point.
 */
namespace BellaRia.Bgl
{
    public class TaxiwayPoint
    {
        public int index;
        public byte type;
        public byte flag;
        public double latitude;
        public double longitude;
    }
}
