/*
 * Common base type that lets SubSection keep airports and waypoints in one list.
 */
namespace BellaRia.Bgl
{
    public abstract class SubSectionData
    {
        protected SubSectionData()
        {
        }
    }
}
