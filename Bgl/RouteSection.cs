/*
 * Plain data holder for one route entry, filled in by WayPointSubSection.
 */
namespace BellaRia.Bgl
{
    // http://www.fsdeveloper.com/wiki/index.php?title=BGL_file_format#Waypoints
    public class RouteSection
    {
        public byte routeType;
        public string routeIdent;
        public string previousIdent;
        public string nextIdent;
    }
}
