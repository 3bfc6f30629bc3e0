/*
 * Wraps a WebBrowser in a form that loads the OpenSky aircraft profile page for an aircraft's
 * icao24 and scans the finished page. GetFlightData navigates, then pumps messages until the
 * DocumentCompleted handler sets _shouldStop. The handler walks every HTML element looking for the
 * text a321 and reads the element text that follows it into a local string.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace BellaRia
{
    public class OpenSkyBrowserClient : Form
    {
        WebBrowser webBrowser;
        bool _shouldStop;

        public OpenSkyBrowserClient()
        {
            InitializeComponent();
            webBrowser = new WebBrowser();
            webBrowser.ScriptErrorsSuppressed = true;
            webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser_documentCompleted);
        }

        /// <summary>
        /// Blocks with a polling loop until DocumentCompleted sets _shouldStop. DocumentCompleted
        /// needs the message loop, so the wait pumps pending messages between sleeps.
        /// </summary>
        public void GetFlightData(AiAircraft acft)
        {
            string url = "https://opensky-network.org/aircraft-profile?icao24=" + acft.icao24;
            webBrowser.Navigate(new Uri(url));
            // Resetting the flag after Navigate works, because DocumentCompleted can only fire
            // while DoEvents pumps messages in the loop below.
            _shouldStop = false;
            while (!_shouldStop) { Application.DoEvents(); Thread.Sleep(250); }
        }

        public void webBrowser_documentCompleted(object sender,
                    WebBrowserDocumentCompletedEventArgs e)
        {
            // Frames raise DocumentCompleted too; acting only when the whole browser reports
            // Complete avoids stopping on a partial load.
            if ((sender as WebBrowser).ReadyState != WebBrowserReadyState.Complete)
                return;

            try
            {
                webBrowser.Stop();
                // Set before parsing, so the waiting GetFlightData loop ends even if the scan
                // below throws into the empty catch.
                _shouldStop = true;
                string typ = "";
                bool haveTyp = false;
                bool haveReg = false;
                bool haveFrom = false;
                string now = DateTime.Now.Year + Definitions.make2Digits(DateTime.Now.Month) + Definitions.make2Digits(DateTime.Now.Day);
                for (int i = 0; i < webBrowser.Document.All.Count; i++)
                {
                    HtmlElement elem = webBrowser.Document.All[i];
                    string s = elem.InnerHtml;
                    if (s != null)
                    {
                        s = s.ToLower();
                        // The HTML was lowercased, so the search text is lowercased too.
                        int t = s.IndexOf("A321".ToLower());


                        if (t >= 0)
                        {
                            int n = s.IndexOf(">", t) + 1;
                            int m = s.IndexOf("<", n);
                            // n is 0 when no '>' follows the match, and this test skips that case;
                            // a missing '<' leaves m at -1 and makes Substring throw, which the
                            // catch absorbs.
                            if (n > 6)
                            {
                                typ = s.Substring(n, m - n);
                                if (haveTyp == false) haveTyp = true;

                            }
                        }
                    }
                    if (haveTyp && haveReg && haveFrom) break;
                }
            }
            catch { }
        }

        private System.ComponentModel.IContainer components = null;


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets an 800 by 450 client area and creates the container that Dispose releases.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Text = "OpenSkyBrowserClient";
        }
    }
}
