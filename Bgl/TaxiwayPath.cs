/*
 * Plain data holder for one taxiway path entry, filled in by TaxiwayPathSubSection.
 */
namespace BellaRia.Bgl
{
    public class TaxiwayPath
    {
        public short startIndex;
        public short endIndex;
        public short runwayDesign;
        public byte type;
        public byte rwIndex;
        public double width;
        public double weightLimit;
    }
}
