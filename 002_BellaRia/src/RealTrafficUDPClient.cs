/*
 * Receives traffic datagrams over UDP and keeps one entry per aircraft holding its latest state.
 * Each datagram containing the AITFC marker is parsed into an RtTrafficSet and merged into
 * messageQueue by hexid under a lock. Consumers copy entries with Clone, which hands out each
 * update once, and then call CleanUp to drop aircraft silent for more than 20 seconds. The receive
 * loop re-arms itself after every datagram until the socket is closed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace BellaRia
{
  public class RtTrafficSet
  {
    public string hexid;
    public double latitude;
    public double longitude;
    public double altitude;
    public double verticalSpeed;
    public double heading;
    public double speedKt;
    public string callsign;
    public string type;
    public string fromIata;
    public string toIata;
    public bool newData;
    public DateTime lastUpdate;

    public RtTrafficSet()
    {
    }

    /// <summary>
    /// Splits on commas and starts right after the first field that contains AITFC. If no field
    /// contains it, i ends at the array length plus one, so the length check throws.
    /// </summary>
    public RtTrafficSet(string message)
    {
      string[] rt = message.Split(',');
      int i = 0;

      for (; i < rt.Length; i++) {
        if (rt[i].Contains("AITFC")) {
          break;
        }
      }
      i++;

      // Thirteen fields must follow the marker: hexid, latitude, longitude, altitude, vertical
      // speed, one skipped field, heading, speed, callsign, type, one skipped field, origin and
      // destination.
      if (rt.Length - i < 13) {
        throw new FormatException("Incomplete AITFC message");
      }

      hexid = rt[i++];
      // Parsed as decimal with the profile's number format, then converted to double; a malformed
      // value throws FormatException.
      latitude = Convert.ToDouble(decimal.Parse(rt[i++], Definitions.Instance.numberFormat));
      longitude = Convert.ToDouble(decimal.Parse(rt[i++], Definitions.Instance.numberFormat));
      altitude = Convert.ToDouble(decimal.Parse(rt[i++], Definitions.Instance.numberFormat));
      verticalSpeed = Convert.ToDouble(decimal.Parse(rt[i++], Definitions.Instance.numberFormat));
      i++;
      heading = Convert.ToDouble(decimal.Parse(rt[i++], Definitions.Instance.numberFormat));
      speedKt = Convert.ToDouble(decimal.Parse(rt[i++], Definitions.Instance.numberFormat));
      callsign = rt[i++];
      type = rt[i++];
      i++;
      fromIata = rt[i++];
      // Codes are cut to three characters, e.g. "ABCDE" becomes "ABC".
      if (fromIata.Length > 3) {
        fromIata = fromIata.Substring(0, 3);
      }
      toIata = rt[i++];
      if (toIata.Length > 3) {
        toIata = toIata.Substring(0, 3);
      }

      lastUpdate = DateTime.Now;
      // Marks the entry as unread so that the next Clone returns it.
      newData = true;
    }

    /// <summary>
    /// Copies everything except hexid, which is the matching key, and refreshes the timestamp and
    /// the unread flag.
    /// </summary>
    public void Update(RtTrafficSet check)
    {
      callsign = check.callsign;
      latitude = check.latitude;
      longitude = check.longitude;
      altitude = check.altitude;
      verticalSpeed = check.verticalSpeed;
      heading = check.heading;
      speedKt = check.speedKt;
      fromIata = check.fromIata;
      toIata = check.toIata;
      type = check.type;

      lastUpdate = DateTime.Now;
      newData = true;
    }

    /// <summary>
    /// True when more than 20 seconds have passed since the last update, e.g. 21 s after
    /// lastUpdate.
    /// </summary>
    public bool Obsolete
    {
      get {
        long currentTime = DateTime.Now.Ticks;
        long updateTime = lastUpdate.Ticks;
        TimeSpan timeSpan = new TimeSpan(currentTime - updateTime);
        if (timeSpan.TotalSeconds > 20) {
          return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Consumes the unread flag: the first call after an update returns a copy, and later calls
    /// return null until the next update. The copy carries neither newData nor lastUpdate.
    /// </summary>
    public RtTrafficSet Clone()
    {
      if (newData) {
        newData = false;
        RtTrafficSet newObj = new RtTrafficSet() {
          hexid = hexid,
          latitude = latitude,
          longitude = longitude,
          altitude = altitude,
          verticalSpeed = verticalSpeed,
          heading = heading,
          speedKt = speedKt,
          callsign = callsign,
          type = type,
          fromIata = fromIata,
          toIata = toIata
        };
        return newObj;
      }
      return null;
    }
  }

  public class RealTrafficUDPClient
  {
    /// <summary>
    /// Size of the receive buffer allocated for each datagram.
    /// </summary>
    private static int bufferSize = 1024;
    private Socket clientSocket;
    private bool StopListening;
    public int id;
    EndPoint epServer;
    private byte[] dataStream = new byte[bufferSize];
    /// <summary>
    /// Shared with the reading code; ReceiveData and CleanUp lock it while changing it.
    /// </summary>
    public List<RtTrafficSet> messageQueue = new List<RtTrafficSet>();

    public RealTrafficUDPClient()
    {
      // Binds on all interfaces at port 49003 and starts the first asynchronous receive.
      IPEndPoint rtEndPoint = new IPEndPoint(IPAddress.Any, 49003);
      epServer = rtEndPoint;
      dataStream = new byte[bufferSize];

      clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
      clientSocket.Bind(epServer);
      clientSocket.BeginReceiveFrom(dataStream, 0, dataStream.Length, SocketFlags.None, ref epServer, new AsyncCallback(ReceiveData), null);
    }

    public void Close()
    {
      clientSocket.Close();
    }

    private void ReceiveData(IAsyncResult ar)
    {
      if (StopListening) {
        return;
      }
      string strMessage = "";
      try {
        try {
          clientSocket.EndReceive(ar);
          strMessage = Encoding.UTF8.GetString(dataStream);
          if (strMessage.IndexOf("AITFC") >= 0) {
            RtTrafficSet update = new RtTrafficSet(strMessage);
            bool isListed = false;
            // The lock keeps this merge from racing with CleanUp: an existing hexid is updated in
            // place and a new one is appended.
            lock (messageQueue) {
              foreach (RtTrafficSet acft in messageQueue) {
                if (acft.hexid == update.hexid) {
                  isListed = true;
                  acft.Update(update);
                  break;
                }
              }
              if (!isListed) {
                messageQueue.Add(update);
              }
            }
          }
        } catch (SocketException) {
        } catch (FormatException) {
        } catch (OverflowException) {
        } catch (Exception) {
        }

        // Also reached after any parse or socket error, so one bad datagram does not end
        // reception; a fresh buffer keeps earlier bytes out of the next message.
        dataStream = new byte[bufferSize];
        // Re-arming on a closed socket throws into the outer catches and ends the loop, which is
        // how Close stops reception.
        clientSocket.BeginReceiveFrom(dataStream, 0, dataStream.Length, SocketFlags.None, ref epServer, new AsyncCallback(ReceiveData), null);
      } catch (ObjectDisposedException) {
        // ignored for may be socket closed in other thread
      } catch (SocketException) {
      } catch (Exception) {
      }
    }

    /// <summary>
    /// Obsolete entries are collected first and removed afterwards, because removing from a list
    /// inside its own foreach would throw.
    /// </summary>
    public void CleanUp()
    {
      List<RtTrafficSet> successors = new List<RtTrafficSet>();
      lock (messageQueue) {
        foreach (RtTrafficSet acft in messageQueue) {
          if (acft.Obsolete) {
            successors.Add(acft);
          }
        }
        foreach (RtTrafficSet acft in successors) {
          messageQueue.Remove(acft);
        }
      }
    }
  }
}
