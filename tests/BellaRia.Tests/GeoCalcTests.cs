/*
 * Checks GeoCalc's great-circle distance and bearing, the destination point it computes from a
 * start, a bearing and a distance in NM, and the signed difference between two headings. Known
 * airport coordinates and round cases are used, with tolerances where the result is not exact.
 */
using Xunit;

namespace BellaRia.Tests
{
    public class GeoCalcTests
    {
        // Zurich (LSZH) and Frankfurt (EDDF) airport reference points
        static readonly GeoLocation Zurich = new GeoLocation(47.4647, 8.5492);
        static readonly GeoLocation Frankfurt = new GeoLocation(50.0333, 8.5706);

        [Fact]
        public void DistanceAndBearingOnKnownCoordinates()
        {
            // one degree of latitude is 60 NM
            Assert.InRange(GeoCalc.distanceFeet(new GeoLocation(0, 0), new GeoLocation(1, 0)) / Definitions.NmInFeet, 59.9, 60.2);
            // Zurich to Frankfurt is about 154 NM on a bearing close to due north, and the reverse
            // bearing is close to 180.
            Assert.InRange(GeoCalc.distanceFeet(Zurich, Frankfurt) / Definitions.NmInFeet, 153.5, 155.0);
            Assert.InRange(GeoCalc.degreeBearing(Zurich, Frankfurt), 0.0, 0.5);
            Assert.InRange(GeoCalc.degreeBearing(Frankfurt, Zurich), 180.0, 180.5);
            Assert.InRange(GeoCalc.degreeBearing(new GeoLocation(0, 1), new GeoLocation(0, 0)), 269.99, 270.01);
        }

        [Fact]
        public void DestinationPointIsANewLocationAtTheDistanceAndBearing()
        {
            var p = GeoCalc.FindPointAtDistanceFrom(Zurich, 90, 10);
            // A new location is returned, and the start point's latitude stays unchanged.
            Assert.NotSame(Zurich, p);
            Assert.Equal(47.4647, Zurich.Latitude);
            Assert.InRange(GeoCalc.distanceFeet(Zurich, p) / Definitions.NmInFeet, 9.99, 10.01);
            Assert.InRange(GeoCalc.degreeBearing(Zurich, p), 89.5, 90.5);
            // a negative distance goes the opposite way
            var back = GeoCalc.FindPointAtDistanceFrom(Zurich, 90, -10);
            Assert.InRange(GeoCalc.degreeBearing(Zurich, back), 269.5, 270.5);
        }

        [Fact]
        public void AnglesBetweenHeadingsWrapAroundNorth()
        {
            // The signed difference takes the short way around north. From 340 to 30 is 50 degrees
            // in one direction and -50 the other way.
            Assert.Equal(-50, GeoCalc.GetAngleBetween(340, 30), 6);
            Assert.Equal(50, GeoCalc.GetAngleBetween(30, 340), 6);
            // 710 reduces to 350, which is 20 degrees from 10.
            Assert.Equal(20, System.Math.Abs(GeoCalc.GetAngleBetween360(710, 10)), 6);
        }
    }
}
