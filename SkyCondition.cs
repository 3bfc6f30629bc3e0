/*
 * One cloud layer: a cover code and a base height in feet.
 */
namespace BellaRia
{
    public class SkyCondition
    {
        public string skyCover;
        public double cloudBaseFt;
    }
}
