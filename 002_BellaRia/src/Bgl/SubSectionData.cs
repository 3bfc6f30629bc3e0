/*
 * Empty base type that lets SubSection keep airport and waypoint records in one list.
 */
namespace BellaRia.Bgl
{
    public abstract class SubSectionData
    {
    }
}
