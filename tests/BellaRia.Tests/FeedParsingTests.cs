using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace BellaRia.Tests
{
    /// <summary>How the two live feeds are read: OpenSky states (through the stand-in) and RealTraffic AITFC datagrams.</summary>
    [Collection("program")]
    public class FeedParsingTests
    {
        [Fact]
        public void OpenSkyStatesBecomeAircraftInFeetKnotsAndFeetPerMinuteWithinRange()
        {
            // Each row is a state vector with metric units. The trailing comments give the
            // converted values the client is expected to produce.
            string file = Path.Combine(Path.GetTempPath(), "bellaria-i4-states.csv");
            File.WriteAllText(file,
                "bb0001,TST1,X,47.5000,8.6000,1000,false,100,90,5,,,\n" +   // 3281 ft, 194 kt, 984 fpm
                "bb0002,,X,47.5000,8.6000,1000,false,100,90,0,,,\n" +       // no callsign: left out
                "bb0003,TST3,X,50.0000,8.6000,1000,false,100,90,0,,,\n" +   // 150 NM away: left out
                "bb0004,TST4,X,47.4600,8.5500,0,true,5,160,0,,,\n");        // on the ground: null altitude reads 0
            using (StandInProcess.OpenSky(file))
            using (var client = new OpenSkyClient())
            {
                // 80 is the search range around the point near Zurich. TST3 at 50.0 N lies about
                // 150 NM away and falls outside it.
                var list = client.GetAircraftList(new GeoLocation(47.4582, 8.5556), 80);
                Assert.Equal(new[] { "TST1", "TST4" }, list.Select(a => a.callsign).OrderBy(c => c));
                var a1 = list.Single(a => a.callsign == "TST1");
                Assert.Equal("bb0001", a1.icao24);
                Assert.InRange(a1.position.Altitude, 3280.9, 3300); // climbing at 5 m/s since the stand-in started
                // 100 m/s is 194.4 kt and 5 m/s is 984 ft/min.
                Assert.Equal(194.4, a1.position.GroundSpeed, 1);
                Assert.Equal(984, a1.position.VerticalSpeed, 0);
                Assert.Equal(90, a1.position.Heading, 0);
                Assert.Equal(0, a1.position.OnGround);
                var a4 = list.Single(a => a.callsign == "TST4");
                Assert.Equal(0, a4.position.Altitude);
                Assert.Equal(1, a4.position.OnGround);
            }
            // no aircraft at all: the service answers null states
            File.WriteAllText(file, "");
            using (StandInProcess.OpenSky(file))
            using (var client = new OpenSkyClient())
                Assert.Empty(client.GetAircraftList(new GeoLocation(47.4582, 8.5556), 80));
        }

        [Fact]
        public void AitfcMessagesAreReadByPositionAndAirportsCutToThreeLetters()
        {
            App.Start();
            // Fields are read by position: hex id, latitude, longitude, altitude, vertical speed,
            // a flag, heading, speed, callsign, type, registration, from, to, time. The
            // four-letter "ZRHX" comes back as the three-letter "ZRH".
            var t = new RtTrafficSet("AITFC,4B1802,47.33000,8.44000,9000,-500,1,50,280,SWR22,A320,HBJLA,ZRHX,LHR,1797221298");
            Assert.Equal("4B1802", t.hexid);
            Assert.Equal(47.33, t.latitude);
            Assert.Equal(8.44, t.longitude);
            Assert.Equal(9000, t.altitude);
            Assert.Equal(-500, t.verticalSpeed);
            Assert.Equal(50, t.heading);
            Assert.Equal(280, t.speedKt);
            Assert.Equal("SWR22", t.callsign);
            Assert.Equal("A320", t.type);
            Assert.Equal("ZRH", t.fromIata);
            Assert.Equal("LHR", t.toIata);
            // A field that does not parse as a number throws FormatException, not a partly filled
            // set.
            Assert.Throws<FormatException>(() => new RtTrafficSet("AITFC,4B1803,north,8.44,9000,0,1,50,280,SWR23,A320,HBJLB,ZRH,LHR,1"));
        }

        [Fact]
        public void AMalformedDatagramIsSkippedAndReceivingGoesOn()
        {
            App.Start();
            var receiver = new RealTrafficUDPClient();
            try
            {
                using (var udp = new UdpClient())
                {
                    // Sends one datagram to the receiver's local port. The 300 ms pause lets each
                    // one be handled before the next arrives, so the queue order matches the send
                    // order.
                    Action<string> send = m => { var b = Encoding.UTF8.GetBytes(m); udp.Send(b, b.Length, "127.0.0.1", 49003); Thread.Sleep(300); };
                    send("AITFC,AA0001,47.1,8.1,5000,0,1,90,200,TST1,A320,X,ZRH,LHR,1");
                    send("AITFC,AA0002,north,8.1,5000,0,1,90,200,TST2,A320,X,ZRH,LHR,1");
                    send("AITFC,AA0003,47.3,8.3,5000,0,1,90,200,TST3,A320,X,ZRH,LHR,1");
                }
                // The second datagram fails to parse but the receiver keeps running, so the third
                // still arrives.
                Assert.Equal(new[] { "AA0001", "AA0003" }, receiver.messageQueue.Select(m => m.hexid));
            }
            finally { receiver.Close(); }
        }
    }
}
