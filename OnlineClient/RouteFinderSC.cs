namespace BellaRia.OnlineClient
{
    using System.Windows.Forms;

    /// <summary>
    /// Base of the route finder windows RouteFinderInternal and RouteFinderBrowserClient. Each
    /// runs as a modal dialog on its own STA thread and polls MainDialog's route request queue
    /// with refreshTimer; the subclasses create and start the timer and close the window once
    /// _StopMe is set.
    /// </summary>
    public class RouteFinderSC : Form
    {
        protected System.Windows.Forms.Timer refreshTimer;

        /// <summary>
        /// Set by MainDialog on the UI thread and read by the finder's timer on the finder's own
        /// thread, hence volatile.
        /// </summary>
        public volatile bool _StopMe;
    }
}
