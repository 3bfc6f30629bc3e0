/*
 * Plain record types that hold one airport's taxi point and taxi link values as the scenery
 * scanner writes them to the runway database.
 */
using BellaRia.Bgl;

namespace BellaRia.Database
{
    public class TaxiPointInformation
    {
        public string icao;
        public int index;
        public double latitude;
        public double longitude;
        public int flag;
    }

    public class TaxiLinkInformation
    {
        public string icao;
        public int sourceindex;
        public int targetindex;
        public int type;
        public int rwnum;
    }
}
