/*
 * Defines the record for one aircraft reported by an online service, and a hidden form base class
 * that polls such a service. On each timer tick the form takes the newest user position from
 * MainDialog's queue, asks the subclass's GetAircraftList for aircraft within profile.RadarRange,
 * and enqueues the results for MainDialog. RequestStop makes the next tick stop the timer and
 * close the form. Subclasses supply the fetch, flight-detail, connect and closing logic, and the
 * base class also turns ident strings into numeric flight numbers.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System;

namespace BellaRia
{
    public class OnlineAircraft
    {
        public string icao24;
        public string callsign;
        public GeoLocation position;
        public string type;
        public AirlineCode airlineCode;
        public string flightNumber;
        public string from;
        public string to;


        /// <summary>
        /// A null icao24 or callsign becomes an empty string; pos must not be null, because clone
        /// is called on it.
        /// </summary>
        public OnlineAircraft(string icao24, string callsign, GeoLocation pos) 
        {
            this.icao24 = icao24 != null ? icao24 : "";
            this.callsign = callsign != null ? callsign : "";
            position = pos.clone();
        }

        /// <summary>
        /// Fields are joined with '|'; null strings concatenate as empty, and a null airlineCode
        /// gives an empty field, so a new aircraft ABC with nothing else set prints ABC|ABC|||||.
        /// </summary>
        public override string ToString()
        {
            return icao24 + "|" + callsign + "|" + type + "|" 
                + (airlineCode!=null?airlineCode.ICAO:"") +"|" + flightNumber+"|"+from+"|"+to ;
        }

    }


    public abstract class OnlineClientSC : System.Windows.Forms.Form
    {
        public event EventHandler ShutDownClient;

        private Definitions profile = Definitions.Instance;
        /// <summary>
        /// volatile, so a write from RequestStop on another thread is seen by the next tick.
        /// </summary>
        protected volatile bool _shouldStop;
		protected Timer m_RefreshTimer;

        /// <summary>
        /// Makes a 1x1, borderless, minimized form that stays off the taskbar and serves to host
        /// the timer.
        /// </summary>
        public OnlineClientSC()
        {
            ShowInTaskbar = false;
            Width = 1;
            Height = 1;
            FormBorderStyle = FormBorderStyle.None;
            m_RefreshTimer = new Timer();
            // Polls every 200 ms. Each tick runs on the UI thread and makes a blocking
            // GetAircraftList call.
            // It starts in Load: Mono hands a timer started before its thread has a message loop
            // to the next thread that activates a window.
            m_RefreshTimer.Interval = 200;
            m_RefreshTimer.Tick += new EventHandler(M_RefreshTimer_Tick);
            Load += (sender, e) => m_RefreshTimer.Start();

            FormClosing += OnlineClientSC_FormClosing;
            WindowState = FormWindowState.Minimized;
        }

        public void RequestStop()
        {
            _shouldStop=true;
        }

        private void M_RefreshTimer_Tick(object sender, EventArgs e)
        {
            // Any exception, from the fetch or from the queues, is swallowed, so a failed request
            // loses only this tick's results and the next tick tries again.
            try
            {
                if (_shouldStop)
                {
                    // Stopping the timer before Close keeps further ticks from running on a
                    // closing form.
                    m_RefreshTimer.Stop();
                    Close();
                    return;
                }
                GeoLocation loc = null;
                GeoLocation lc;
                // Drains the queue and keeps only the last non-null position, so several queued
                // updates cost one request; an empty queue skips the fetch for this tick.
                while (MainDialog.Instance._userPosition.TryDequeue(out lc))
                {
                    if (lc != null) loc = lc.clone();
                }
                if (loc != null)
                {
                    List<OnlineAircraft> aircraftlist = GetAircraftList(loc, profile.RadarRange);

                    foreach (OnlineAircraft a in aircraftlist) MainDialog.Instance._aircraftList.Enqueue(a);
                }
            }
            catch { }
        }


        /// <summary>
        /// Raises ShutDownClient with this form as sender; with no subscribers, nothing happens.
        /// </summary>
        public void ConnectionShutdown()
        {
            ShutDownClient?.Invoke(this, new EventArgs());
        }


        public abstract void OnlineClientSC_FormClosing(object sender, FormClosingEventArgs e);
        public abstract List<OnlineAircraft> GetAircraftList(GeoLocation refPos, double rangeInMiles);

        public abstract void GetFlightData(AiAircraft acft);
        public abstract void Connect();


        /// <summary>
        /// Skips to the first digit, then keeps each digit and replaces every other character with
        /// the digit sum of its offset from 'A', so "AB12C" gives "122" (1, 2, then C as 2). A null
        /// idstr throws, and a string with no digits gives "1".
        /// </summary>
        public string extractFlightNumber(string idstr)
        {
            string fn = "";
            int i = 0;
            for (; i < idstr.Length; i++)
            {
                if (idstr[i] >= '0' && idstr[i] <= '9')
                {
                    break;
                }
            }
            for (; i < idstr.Length; i++)
            {
                if (idstr[i] >= '0' && idstr[i] <= '9')
                {
                    fn += idstr[i];
                }
                else
                {
                    fn += PruefSumme(idstr[i] - 'A');
                }
            }
            if (fn.Length == 0) return "1";
            return fn;
        }
        /// <summary>
        /// Errechnet die Quersumme
        /// </summary>
        public static int PruefSumme(int zahl)
        {
            int summe = 0;
            // Adds the last decimal digit and drops it until nothing is left, so 25 gives 5 then
            // 2, for a total of 7, and 0 gives 0 because the body runs once. A negative input runs
            // the body once and returns its remainder, such as -3 for -33.
            do
            {
                summe += zahl % 10;
                zahl /= 10;
            } while (zahl > 0);

            return (summe);
        }

    }

}
