/*
 * Receives traffic datagrams on UDP port 49003 and keeps one RtTrafficSet per aircraft hex id in
 * messageQueue. Receiving is an asynchronous chain: the constructor starts the first receive, and
 * each ReceiveData call parses the datagram and starts the next. CleanUp drops entries that have
 * stopped updating, and Close ends the chain by disposing the socket.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Cache;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

namespace BellaRia
{
    public class RealTrafficUDPClient
    {
        private Socket clientSocket;
        /// <summary>
        /// Each datagram is read into a buffer of this many bytes.
        /// </summary>
        private static int bufferSize = 1024 ;
        public int id;
        private EndPoint epServer;
        private byte[] dataStream = new byte[bufferSize];
        /// <summary>
        /// Filled on the socket's callback thread and read by GetAircraftList on another thread;
        /// changes here and in CleanUp lock on the list itself.
        /// </summary>
        public List<RtTrafficSet> messageQueue = new List<RtTrafficSet>();
        private bool StopListening = false;

        public RealTrafficUDPClient()
        {
            //---create the end point ---
            IPEndPoint ipTemp = new IPEndPoint(IPAddress.Any, 49003);
            epServer = (EndPoint)ipTemp;
            
            //---create the data stream empty---
            dataStream = new byte[bufferSize];
            
            //---create the socket---
            clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            
            //---Bind the socket to a specified endpoint---

            clientSocket.Bind(epServer);

            // The Bind above throws SocketException out of the constructor if the port is already
            // taken. This call starts the chain that ReceiveData keeps going.
            clientSocket.BeginReceiveFrom(dataStream, 0, dataStream.Length, SocketFlags.None, ref epServer, new AsyncCallback(this.ReceiveData), null);
        }

        public void Close()
        {
            // The pending receive then completes. Its restart in ReceiveData throws
            // ObjectDisposedException, which is caught there and ends the chain.
            clientSocket.Close();
        }

        private void ReceiveData(IAsyncResult ar)
        {
            if (StopListening) return;
            string receiveData = "";
            try
            {
                try
                {
                    clientSocket.EndReceive(ar);
                    // The whole buffer is decoded, so the bytes after the datagram become zero
                    // characters that land in the message's final field.
                    receiveData = Encoding.UTF8.GetString(dataStream);
                    if (receiveData.IndexOf("AITFC") >= 0)
                    {
                        // A malformed message throws and is dropped by the inner catch; a new
                        // receive is still started below.
                        RtTrafficSet ts = new RtTrafficSet(receiveData);
                        // find it in queue
                        bool found = false;
                        lock (messageQueue)
                        {
                            // Aircraft are matched by hex id. A known aircraft is updated in
                            // place, which sets its new-data flag again; an unknown one is added.
                            foreach (RtTrafficSet t in messageQueue)
                            {
                                if (t.hexid == ts.hexid)
                                {
                                    found = true;
                                    t.Update(ts);
                                    break;
                                }
                            }
                            if (!found)
                            {
                                messageQueue.Add(ts);
                            }
                        }
                    }
                } catch (Exception ) {
                }
                // A fresh buffer keeps bytes from a longer earlier datagram out of the next one.
                dataStream = new byte[bufferSize];
                clientSocket.BeginReceiveFrom(dataStream, 0, dataStream.Length, SocketFlags.None, ref epServer, new AsyncCallback(this.ReceiveData), null);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
            catch
            {
            }
        }

        /// <summary>
        /// Because of the break, at most one obsolete entry is removed per call. Further stale
        /// entries go on later calls.
        /// </summary>
        public void CleanUp()
        {
            List<RtTrafficSet> removeList = new List<RtTrafficSet>();
            lock (messageQueue)
            {
                foreach (RtTrafficSet t in messageQueue)
                {
                    if (t.Obsolete)
                    {
                        removeList.Add(t);
                        break;
                    }
                }
                foreach (RtTrafficSet t in removeList)
                {
                    messageQueue.Remove(t);
                }
            }
        }
    }
}
