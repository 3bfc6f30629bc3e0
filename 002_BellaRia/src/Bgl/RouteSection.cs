/*
 * Holds one airway entry of a waypoint, filled in by WayPointSubSection.
 */
namespace BellaRia.Bgl
{
    public class RouteSection
    {
        #region Attributes

        public byte routeType;
        public string routeIdent, previousIdent, nextIdent;

        #endregion
    }
}
