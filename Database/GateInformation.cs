/*
 * Plain data record for one airport parking spot: its airport code, position, heading, radius,
 * four tee offsets, airline codes, parking type and index.
 */
namespace BellaRia.Database
{
    public class GateInformation
    {
        public string icao;
        public string description;
        public double latitude;
        public double longitude;
        public double heading;
        public double radius;
        public double teeOffset_1;
        public double teeOffset_2;
        public double teeOffset_3;
        public double teeOffset_4;
        public string airlineCodes;
        public string parkingType;
        public int index;
    }
}
