/*
 * Exchanges traffic and own-aircraft data with a program that connects to TCP port 10747. A
 * background thread waits for one client. Once it has connected, the first GetAircraftList call
 * starts a UDP listener for traffic and a 500 ms timer that sends the current position back over
 * the TCP stream. GetAircraftList stores the reference position the timer sends, copies the
 * traffic entries that changed since the last call, and keeps those within range.
 * rtPsxServerSocket is set only after a client connects, so until then an empty list is returned.
 * The static isRunning flag and the closing handler end the wait and release the sockets, timer
 * and listener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace BellaRia
{
    public class RealTrafficClient : OnlineClientSC
    {
        /// <summary>
        /// Static so that a reference to it can be passed into the listening thread. Clearing it
        /// stops the wait loop there.
        /// </summary>
        public static Boolean isRunning = false;
        private TcpListener rtPsxServerSocket;
        private TcpClient rtPsxClientSocket;
        private StreamWriter clientWriter = null;
        private delegate void AcceptClientHandler(ref TcpClient client, TcpListener listener);
        /// <summary>
        /// Blocks in AcceptTcpClient until a client connects. If the listener is stopped first, the
        /// exception is swallowed and client stays null. Writing through the ref parameter is how
        /// the accepted client reaches the waiting loop.
        /// </summary>
        public static void AcceptClient(ref TcpClient client, TcpListener listener)
        {
            if (client == null)
            {
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch
                {
                }
            }
        }

        private RealTrafficUDPClient udpClient = null;
        /// <summary>
        /// A Windows Forms timer, so Tick runs on the UI thread and depends on its message loop.
        /// </summary>
        private System.Windows.Forms.Timer positionTimer = new System.Windows.Forms.Timer();
        private Definitions profile = Definitions.Instance;
        /// <summary>
        /// Last reference position handed in, read by the timer on every tick.
        /// </summary>
        private GeoLocation refPos;

        public RealTrafficClient() : base()
        {
            // Listening starts as soon as the client is created.
            Connect();
        }

        public override List<OnlineAircraft> GetAircraftList(GeoLocation refPos, double rangeInMiles)
        {
            // Stored before the timer is started below, so the first tick already has a position
            // to send.
            this.refPos = refPos.clone();
            List<OnlineAircraft> list = new List<OnlineAircraft>();
            // Non-null only after StartListening has accepted a client.
            if (rtPsxServerSocket != null)
            {
                // The UDP listener and the timer are created together, once, on the first call
                // after connecting.
                if (udpClient == null)
                {
                    udpClient = new RealTrafficUDPClient();

                    positionTimer.Interval = 500;
                    positionTimer.Tick += PositionTimer_Tick;
                    positionTimer.Start();
                }
                MainDialog.Instance._closeWaitDlg = true;
                List<RtTrafficSet> newQueue = new List<RtTrafficSet>();
                // make copy
                lock (udpClient.messageQueue)
                {
                    for (int i = 0; i < udpClient.messageQueue.Count; i++)
                    {
                        RtTrafficSet ts = udpClient.messageQueue[i].Clone();
                        if (ts != null)
                            newQueue.Add(ts);
                    }
                }
                foreach (RtTrafficSet ts in newQueue)
                {
                    GeoLocation location = new GeoLocation(ts.latitude, ts.longitude, ts.altitude);
                    location.VerticalSpeed = ts.verticalSpeed;

                    double distNm = GeoCalc.distanceFeet(refPos, location) / Definitions.NmInFeet;
                    // Entries with an empty callsign are left out, and rangeInMiles is compared
                    // against a distance in nautical miles.
                    if (distNm <= rangeInMiles && ts.callsign != String.Empty)
                    {
                        string acft = ts.callsign;
                        string id = ts.hexid;
                        OnlineAircraft onlineAircraft = new OnlineAircraft(id, acft, location);
                        onlineAircraft.flightNumber = extractFlightNumber(acft);
                        onlineAircraft.position.GroundSpeed = ts.speedKt;
                        // AirSpeed is worked out before the altitude correction below, so it uses
                        // the altitude as received.
                        onlineAircraft.position.AirSpeed = GeoCalc.GetIasFromGsFactor(onlineAircraft.position.GroundSpeed, onlineAircraft.position.Altitude);
                        onlineAircraft.position.Heading = Convert.ToDouble(ts.heading);
                        onlineAircraft.position.Altitude = onlineAircraft.position.Altitude - Definitions.Instance.GetPressureAltCorrectionQnh(); // !!!!! compensate for not adjusting barometer
                        onlineAircraft.airlineCode = profile.GetAirlineForFlight(acft);
                        onlineAircraft.type = ts.type;
                        onlineAircraft.from = profile.GetAirportForIata(ts.fromIata);
                        onlineAircraft.to = profile.GetAirportForIata(ts.toIata);
                        if (Definitions.logDataStream)
                        {
                            profile.logIt(ts.hexid + "|" + ts.callsign + "|" + ts.latitude + "|" + ts.longitude + "|" + ts.altitude + "|" + ts.speedKt  + "|" + ts.heading + "|" + ts.verticalSpeed + "| |" + ts.fromIata + "|" + ts.toIata);
                        }
                        list.Add(onlineAircraft);
                    }
                }
                // Removes stale entries after the list has been built; CleanUp decides how many go
                // per call.
                udpClient.CleanUp();
            }
            return list;
        }

        private void PositionTimer_Tick(Object sender, EventArgs e)
        {
            // There is nothing to send until a client has connected and the writer exists.
            if (clientWriter == null) return;
            try
            {
                // Pitch and bank (radians) are scaled by 100000 and then rounded, altitude and
                // speed are rounded whole numbers scaled by 1000, and the other angles are sent in
                // radians to 15 decimals, using the profile's culture for the decimal point.
                string s = "Qs121=" +
                    Convert.ToInt32(Math.Round(refPos.Pitch * 100000, 0)) + ";" +
                    Convert.ToInt32(Math.Round(refPos.Bank * 100000, 0)) + ";" +
                    Math.Round(GeoCalc.DegreesToRadians(refPos.Heading), 15).ToString("F15", Definitions.Instance.culture) + ";" +
                    Convert.ToInt32(Math.Round(refPos.Altitude, 0) * 1000) + ";" +
                    Convert.ToInt32(Math.Round(refPos.AirSpeed, 0) * 1000) + ";" +
                    Math.Round(GeoCalc.DegreesToRadians(refPos.Latitude), 15).ToString("F15", Definitions.Instance.culture) + ";" +
                    Math.Round(GeoCalc.DegreesToRadians(refPos.Longitude), 15).ToString("F15", Definitions.Instance.culture);
                // Each position is written as one line and flushed so it leaves at once. For a
                // heading of 90 degrees the third field is 1.570796326794897, and an altitude of
                // 35000 becomes 35000000.
                clientWriter.WriteLine(s);
                clientWriter.Flush();
            }
            catch
            {
                // A failed write, such as after the other side has closed the connection, is
                // passed to ConnectionShutdown.
                ConnectionShutdown();
            }
        }

        /// <summary>
        /// Route data already arrives with each UDP message, so nothing is fetched here.
        /// </summary>
        public override void GetFlightData(AiAircraft acft)
        {
        }

        /// <summary>
        /// free all resources 
        /// </summary>
        override public void OnlineClientSC_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Clearing the flag first ends the wait loop in StartListening if no client has
            // connected yet.
            isRunning = false;
            if (positionTimer != null)
                positionTimer.Stop();
            // Each release has its own try, so a null or already closed object does not stop the
            // others from being released.
            try
            {
                clientWriter.Close();
            }
            catch { }
            try
            {
                rtPsxClientSocket.Close();
            }
            catch { }
            try
            {
                rtPsxServerSocket.Stop();
            }
            catch { }
            try
            {
                udpClient.Close();
            }
            catch { }
            clientWriter = null;
            udpClient = null;
            rtPsxClientSocket = null;
            rtPsxServerSocket = null;
        }

        override public void Connect()
        {
            isRunning = true;
            StartListeningHandler iDelegate = new StartListeningHandler(StartListening);
            // The lambda passes the static field itself by ref, so the listening thread sees it
            // when FormClosing clears it.
            Thread t = new Thread(() => iDelegate(ref isRunning));
            t.IsBackground = true;
            t.Start();
        }

        private delegate void StartListeningHandler(ref Boolean isRunning);
        public void StartListening(ref Boolean isRunning)
        {
            // Listens on all interfaces at TCP port 10747.
            TcpListener listener = new TcpListener(new IPEndPoint(IPAddress.Any, 10747));
            try
            {
                listener.Start();
                TcpClient handler = null;
                if (isRunning)       // otherwise main program termnates
                {
                    // AcceptTcpClient"sucks", no other way found to break out of this accept other than setting client value 
                    AcceptClientHandler iDelegate = new AcceptClientHandler(AcceptClient);
                    // handler is captured by the lambda and passed by ref, so the accept thread's
                    // assignment is visible to the loop below.
                    Thread tAccept = new Thread(() => iDelegate(ref handler, listener));
                    tAccept.IsBackground = true;
                    tAccept.Start();

                    // tun aas long as thread runs and no connection has been established
                    while (isRunning && tAccept.IsAlive && handler == null)
                        Thread.Sleep(500);

                    // The listener is kept only to mark the connection as made, and it is stopped
                    // below either way. Stopping a TcpListener leaves already accepted clients
                    // open, so this one client is the only one served.
                    if (handler != null)
                    {
                        rtPsxServerSocket = listener;
                        rtPsxClientSocket = handler;
                        clientWriter = new StreamWriter(rtPsxClientSocket.GetStream());
                    }
                    else if (!isRunning && tAccept.IsAlive)
                    {
                        // main program destroyed while waiting for connection
                        listener.Stop();
                        tAccept.Abort();
                    }
                }
                listener.Stop();
            }
            catch
            {
            }
        }
    }
}
