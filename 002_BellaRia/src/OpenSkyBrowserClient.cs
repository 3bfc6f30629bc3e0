/*
 * Loads an aircraft's OpenSky Network profile page in a WebBrowser control and scans the page's
 * elements once the document has finished loading. GetFlightData starts navigation and then polls
 * a flag every 250 ms. webBrowser_documentCompleted sets that flag, so the wait ends only when
 * that event is handled.
 */
using System;
using System.Windows.Forms;

namespace BellaRia
{
    public class OpenSkyBrowserClient : Form
    {
        WebBrowser webBrowser;
        bool _shouldStop;
        private System.ComponentModel.IContainer components;

        public OpenSkyBrowserClient()
        {
            this.InitializeComponent();

            this.webBrowser = new WebBrowser();
            webBrowser.ScriptErrorsSuppressed = true;

            webBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowser_documentCompleted);
        }

        #region interface

        public void GetFlightData(AiAircraft acft)
        {
            
            string URL = "https://opensky-network.org/aircraft-profile?icao24=" + acft.icao24;
            // The request is keyed by icao24 alone, appended unescaped to the query string.
            webBrowser.Navigate(new Uri(URL));

            _shouldStop = false;

            // There is no timeout: the loop exits only after webBrowser_documentCompleted sets
            // _shouldStop.
            while (!_shouldStop)
            {
                System.Threading.Thread.Sleep(250);
            }
        }



        #endregion


        #region event handlers

        public void webBrowser_documentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // check if the browser has loaded the document sucessfully.
            if ((sender as WebBrowser).ReadyState != WebBrowserReadyState.Complete)
            {
                // Frames raise this event too; only a completion while the browser's ReadyState is
                // Complete goes on.
                return;
            }
            
            try
            {
                webBrowser.Stop();
                // Set before the scan, so the waiting GetFlightData is released even if parsing
                // throws.
                _shouldStop = true;

                bool typeRead = false;
                bool isGA = false;
                bool fromRead = false;

                string searchTimeVal = DateTime.Now.Year + Definitions.make2Digits(DateTime.Now.Month) + Definitions.make2Digits(DateTime.Now.Day);

                // iterate through the html source code
                for (int i = 0; i < webBrowser.Document.All.Count; i++)
                {
                    string innerHtml = webBrowser.Document.All[i].InnerHtml;
                    if (innerHtml != null)
                    {
                        innerHtml = innerHtml.ToLower();

                        //looking for type
                        int pos = innerHtml.IndexOf("A321".ToLower());
                        if (pos >= 0)
                        {
                            int stm = innerHtml.IndexOf(">", pos) + 1;
                            int etm = innerHtml.IndexOf("<", stm);
                            // A missing '>' makes IndexOf return -1 and stm 0. This check rejects
                            // that case as well as matches very near the start.
                            if (stm > 6)
                            {
                                // Takes the text between that '>' and the next '<'. A missing '<'
                                // gives a negative length, which throws and ends the scan through
                                // the catch.
                                string type = innerHtml.Substring(stm, etm - stm);
                                typeRead = true;
                            }
                        }

                        if (typeRead && isGA && fromRead)
                            break;
                    }
                }
            }
            catch { }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style setup that creates the container disposed in Dispose and sizes the client
        /// area to 800 by 450.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            //
            // OpenSkyBrowserClient
            //
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Text = "OpenSkyBrowserClient";

        }
        #endregion //event handlers
    }
}
