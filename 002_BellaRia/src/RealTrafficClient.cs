/*
 * Exchanges data with an external traffic source. It waits for one TCP client on port 10747, then
 * streams the reference position to it twice a second and collects traffic that arrives as UDP
 * datagrams. Connect, called from the constructor, starts a background listener thread that stores
 * the accepted socket and writer in shared fields. Once those exist, the first GetAircraftList
 * call creates the UDP client and starts the position timer. Each later call takes the aircraft
 * updated since the previous call, filters them by range and converts them to OnlineAircraft. The
 * static isRunning flag and the socket fields are shared by the UI thread, the timer and the
 * listener, and form closing clears them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.IO;

namespace BellaRia
{
  public class RealTrafficClient : OnlineClientSC
  {
    /// <summary>
    /// Takes the running flag by reference so the listening loop sees later changes to the static
    /// isRunning.
    /// </summary>
    private delegate void StartListeningHandler(ref bool isRunning);
    private delegate void AcceptClientHandler(ref TcpClient client, TcpListener listener);
    TcpListener rtPsxServerSocket;
    TcpClient rtPsxClientSocket;
    StreamWriter clientWriter;
    RealTrafficUDPClient udpClient;
    /// <summary>
    /// Latest reference position, which PositionTimer_Tick reads when it builds each message.
    /// </summary>
    GeoLocation refPos;
    public static bool isRunning;
    System.Windows.Forms.Timer positionTimer = new System.Windows.Forms.Timer();
    Definitions profile = Definitions.Instance;

    public RealTrafficClient() : base()
    {
      Connect();
    }

    public override List<OnlineAircraft> GetAircraftList(GeoLocation refPos, double rangeInMiles)
    {
      this.refPos = refPos.clone();
      List<OnlineAircraft> acftList = new List<OnlineAircraft>();
      // The server socket is assigned only after a TCP client has connected, so until then an
      // empty list is returned.
      if (rtPsxServerSocket != null) {
        // UDP reception and the position timer start together on the first call after a
        // connection, and only while udpClient is still null.
        if (udpClient == null) {
          udpClient = new RealTrafficUDPClient();

          positionTimer.Interval = 500;
          positionTimer.Tick += PositionTimer_Tick;
          positionTimer.Start();
        }
        MainDialog.Instance._closeWaitDlg = true;

        List<RtTrafficSet> workingMessageQueue = new List<RtTrafficSet>();
        for (int i = 0; i < udpClient.messageQueue.Count; i++) {
          if (i >= udpClient.messageQueue.Count) break;
          // Clone returns null for entries with no update since the last copy, so each aircraft
          // appears only in calls that follow a fresh datagram for it.
          RtTrafficSet acft = udpClient.messageQueue[i].Clone();
          if (acft != null) {
            workingMessageQueue.Add(acft);
          }
        }

        foreach (RtTrafficSet update in workingMessageQueue) {
          GeoLocation position = new GeoLocation(update.latitude, update.longitude, update.altitude);
          position.VerticalSpeed = update.verticalSpeed;

          // distance in range
          if ((GeoCalc.distanceFeet(refPos, position) / Definitions.NmInFeet) <= rangeInMiles) {
            // Entries with an empty callsign are skipped.
            if (update.callsign != string.Empty) {
              string cs = update.callsign;
              OnlineAircraft acft = new OnlineAircraft(update.hexid, cs, position);
              acft.flightNumber = extractFlightNumber(cs);
              acft.position.GroundSpeed = update.speedKt;
              acft.position.AirSpeed = GeoCalc.GetIasFromGsFactor(acft.position.GroundSpeed, acft.position.Altitude);
              acft.position.Heading = Convert.ToDouble(update.heading);
              // RealTraffic delivers geometric altitude, convert to indicated altitude;
              acft.position.Altitude = acft.position.Altitude - Definitions.Instance.GetPressureAltCorrectionQnh();
              acft.airlineCode = profile.GetAirlineForFlight(cs);
              acft.type = update.type;
              acft.from = profile.GetAirportForIata(update.fromIata);
              acft.to = profile.GetAirportForIata(update.toIata);
              if (Definitions.logDataStream) profile.logIt(update.hexid + "|" + update.callsign + "|" + update.latitude + "|" + update.longitude + "|" + update.altitude + "|" + update.speedKt + "|" + update.heading + "|" + update.verticalSpeed + "| |" + update.fromIata + "|" + update.toIata);
              acftList.Add(acft);
            }
          }
        }

        // Drops entries not updated for more than 20 seconds, after this call has already copied
        // what it needs.
        udpClient.CleanUp();
      }
      return acftList;
    }

    private void PositionTimer_Tick(Object sender, EventArgs e)
    {
      // Nothing is sent until the listener thread has created the writer.
      if (clientWriter == null) return;
      try {
        // Pitch and bank are scaled by 100000 and rounded, e.g. pitch 1.234567 becomes 123457.
        // Heading, latitude and longitude are sent in radians with 15 decimals in the profile
        // culture. Altitude and airspeed are rounded first and then multiplied by 1000, e.g.
        // 35000.4 becomes 35000000.
        string message = "Qs121=" + Convert.ToInt32(Math.Round(refPos.Pitch * 100000, 0)) + ";"
           + Convert.ToInt32(Math.Round(refPos.Bank * 100000, 0)) + ";"
           + Math.Round(GeoCalc.DegreesToRadians(refPos.Heading), 15).ToString("F15", Definitions.Instance.culture) + ";"
           + Convert.ToInt32(Math.Round(refPos.Altitude, 0) * 1000) + ";"
           + Convert.ToInt32(Math.Round(refPos.AirSpeed, 0) * 1000) + ";"
           + Math.Round(GeoCalc.DegreesToRadians(refPos.Latitude), 15).ToString("F15", Definitions.Instance.culture) + ";"
           + Math.Round(GeoCalc.DegreesToRadians(refPos.Longitude), 15).ToString("F15", Definitions.Instance.culture);
        clientWriter.WriteLine(message);
        clientWriter.Flush();
      } catch {
        // Any failure while building or writing the message, such as a dropped connection, hands
        // off to ConnectionShutdown.
        ConnectionShutdown();
      }
    }

    public override void GetFlightData(AiAircraft acft)
    {

    }

    public override void OnlineClientSC_FormClosing(object sender, FormClosingEventArgs e)
    {
      // Clearing the shared flag ends the listener thread's wait loop if no client has connected
      // yet.
      isRunning = false;
      if (positionTimer != null) {
        positionTimer.Stop();
      }
      // Each resource is closed in its own try, so an exception or a null on one does not skip the
      // rest.
      try {
        clientWriter.Close();
      } catch {
      }
      try {
        rtPsxClientSocket.Close();
      } catch {
      }
      try {
        rtPsxServerSocket.Stop();
      } catch {
      }
      try {
        udpClient.Close();
      } catch {
      }
      clientWriter = null;
      udpClient = null;
      rtPsxClientSocket = null;
      // With these fields nulled, a later GetAircraftList returns an empty list until a client
      // connects again.
      rtPsxServerSocket = null;
    }

    public override void Connect()
    {
      // Set before the thread starts so that the listener does not exit immediately.
      isRunning = true;
      RealTrafficClient.StartListeningHandler s = new RealTrafficClient.StartListeningHandler(StartListening);
      // Passing the static field by ref gives the thread a live reference, so form closing can
      // stop it.
      Thread listener = new Thread(() => { s(ref isRunning); })
      {
        IsBackground = true
      };
      listener.Start();
    }

    public static void AcceptClient(ref TcpClient client, TcpListener listener)
    {
      if (client == null) {
        try {
          // Blocks until a client connects; an exception, such as the listener being stopped, is
          // swallowed and leaves client null.
          client = listener.AcceptTcpClient();
        } catch {
        }
      }
    }

    public void StartListening(ref bool isRunning)
    {
      // Listens on every local interface.
      TcpListener listener = new TcpListener(new IPEndPoint(IPAddress.Any, 10747));
      try {
        listener.Start();
        TcpClient handler = null;
        if (isRunning) {
          RealTrafficClient.AcceptClientHandler d = new RealTrafficClient.AcceptClientHandler(RealTrafficClient.AcceptClient);
          // Accepting runs on its own thread so that this loop can poll the flag every 500 ms
          // instead of blocking. The lambda captures handler, so the value written through ref is
          // visible here.
          Thread waitThread = new Thread(() =>
          {
            d(ref handler, listener);
          })
          {
            IsBackground = true
          };
          waitThread.Start();
          while (isRunning && waitThread.IsAlive && handler == null)
            Thread.Sleep(500);

          if (handler != null) {
            // The stored listener doubles as the connected marker that GetAircraftList checks.
            rtPsxServerSocket = listener;
            rtPsxClientSocket = handler;
            clientWriter = new StreamWriter((Stream)this.rtPsxClientSocket.GetStream());
          } else if (!isRunning && waitThread.IsAlive) {
            // Stopping the listener unblocks the pending accept before the wait thread is aborted.
            listener.Stop();
            waitThread.Abort();
          }
        }
        // Reached on every path, so at most one client is accepted per Connect; stopping the
        // listener does not close the client it already accepted.
        listener.Stop();
      } catch {
      }
    }
  }
}
