/*
 * Defines the record for aircraft seen by online sources, plus a hidden Windows Forms base class
 * that polls a concrete source. A 200 ms Forms timer takes the newest user position queued on
 * MainDialog.Instance and asks the subclass for aircraft within the profile's radar range. It then
 * queues each result on MainDialog.Instance._aircraftList. RequestStop sets a flag that the next
 * tick turns into stopping the timer and closing the form.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net.Sockets;
using System.Windows.Forms;

namespace BellaRia
{
    /// <summary>
    /// Plain record passed through the aircraft queue; ToString joins its fields with '|'.
    /// </summary>
    public class OnlineAircraft
    {
        public string icao24;
        public string callsign;
        public GeoLocation position;
        public string type;             //aircraft type
        public AirlineCode airlineCode;
        public string flightNumber;
        public string from;
        public string to;
        public OnlineAircraft(string icao24, string callsign, GeoLocation pos)
        {
            // Null identifiers become empty strings, so later use never sees null here.
            this.icao24 = icao24 == null ? "" : icao24;
            this.callsign = callsign == null ? "" : callsign;
            // Stores pos.clone() rather than the caller's object; a null pos throws.
            this.position = pos.clone();
        }
        public override string ToString()
        {
            // Null strings concatenate as empty, so the result always has seven '|'-separated
            // fields.
            return this.icao24 + "|" + this.callsign + "|" + this.type + "|" + (airlineCode != null ? this.airlineCode.ICAO : "") + "|" + this.flightNumber + "|" + from + "|" + to;
        }
    }
    public abstract class OnlineClientSC : Form
    {
        #region public members

        #endregion // public members

        #region constructor
        /// <summary>
        /// The form is 1x1, borderless, minimized and kept off the taskbar; it exists to host the
        /// timer.
        /// </summary>
        public OnlineClientSC()
        {
            this.ShowInTaskbar = false;
            this.Width = 1;
            this.Height = 1;

            this.FormBorderStyle = FormBorderStyle.None;

            m_RefreshTimer = new System.Windows.Forms.Timer();
            m_RefreshTimer.Interval = 200;
            m_RefreshTimer.Tick += new EventHandler(M_RefreshTimer_Tick);
            // Ticks run on the UI thread one at a time, so a slow GetAircraftList delays later
            // ticks rather than overlapping them.
            m_RefreshTimer.Start();
            FormClosing += OnlineClientSC_FormClosing;

            this.WindowState = FormWindowState.Minimized;
        }
        #endregion constructor

        #region implementation

        /// <summary>
        /// Volatile because RequestStop may run on another thread; the flag is read once per tick.
        /// </summary>
        protected volatile bool _shouldStop;

        protected System.Windows.Forms.Timer m_RefreshTimer;
        public abstract void OnlineClientSC_FormClosing(object sender, FormClosingEventArgs e);

        private Definitions profile = Definitions.Instance;
        #region interface
        public void RequestStop()
        {
            _shouldStop = true;
        }

        private void M_RefreshTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (_shouldStop)
                {
                    m_RefreshTimer.Stop();
                    Close();
                    return;
                }

                GeoLocation loc = null;
                GeoLocation locTmp;
                // Drains the whole queue and keeps only the last non-null entry, so older
                // positions are discarded unsearched.
                while (MainDialog.Instance._userPosition.TryDequeue(out locTmp))
                {
                    if (locTmp != null)
                        loc = locTmp.clone();
                }
                if (loc != null)
                {
                    // Any exception here, including one from the subclass's request, is swallowed
                    // below, and the tick yields nothing.
                    List<OnlineAircraft> al = this.GetAircraftList(loc, profile.RadarRange);
                    foreach (OnlineAircraft oa in al)
                    {
                        MainDialog.Instance._aircraftList.Enqueue(oa);
                    }
                }
            }
            catch { }
        }

        #endregion //interface

        #region event handlers
        #endregion //event handlers

        #region methods

        public abstract List<OnlineAircraft> GetAircraftList(GeoLocation refPos, double rangeInMiles);
        public abstract void GetFlightData(AiAircraft acft);
        #endregion //methods

        public event EventHandler ShutDownClient;

        public void ConnectionShutdown()
        {
            // The local copy keeps a handler removed between the check and the call from causing a
            // null invoke.
            EventHandler handler = ShutDownClient;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }



        /// <summary>
        /// Example: for "AB12C" the scan skips to '1' and keeps "12". Then 'C' - 'A' = 2 becomes
        /// PruefSumme(2) = 2, giving "122". A lowercase 'c' gives 34, which sums to 7. The method
        /// returns "1" when no digit exists.
        /// </summary>
        public string extractFlightNumber(string idstr)
        {
            string zz = "";                             //flight number part, numeric values only
            int x = 0;
            //skip to number
            for (; x < idstr.Length; x++)
            {
                if ((idstr[x] >= '0') && (idstr[x] <= '9'))
                    break;
            }
            //while not eol
            while (x < idstr.Length)
            {
                if ((idstr[x] >= '0') && (idstr[x] <= '9'))
                    zz += idstr[x];
                else
                    zz += PruefSumme(idstr[x] - 'A');
                x++;
            }
            if (zz.Length == 0)
                return "1";                                     //Flightnumber wouldn't be defined otherwise
            return zz;
        }

        /// <summary>
        /// Sums digits by repeated % 10 and / 10, so 1234 gives 10. The do loop returns 0 for 0. A
        /// negative input runs once and returns zahl % 10, so -20 gives 0 and -7 gives -7.
        /// </summary>
        public static int PruefSumme(int zahl)
        {
            int summe = 0;
            do
            {
                summe += zahl % 10;
                zahl /= 10;
            } while (zahl > 0);

            return summe;
        }

        public abstract void Connect();
        #endregion
    }

}
