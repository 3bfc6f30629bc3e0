/*
 * Connects to the simulator through SimConnect, lists live and AI traffic in a window, and starts
 * one online traffic client on its own thread according to the chosen data source. A five-second
 * timer keeps retrying the SimConnect connection until it succeeds or has failed more than 120
 * times. On success it registers the user-aircraft and AI data requests, builds the AI handler and
 * route finder, and launches the client thread. SimConnect replies are pumped through the window
 * procedure on the UI thread. Disconnecting stops the client, closes the session and clears the
 * per-connection lists and queues, while settings are copied from the shared profile into the
 * controls on load and written back on closing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections.Concurrent;
using LockheedMartin.Prepar3D.SimConnect;
using System.Net.Sockets;
using System.Security.Policy;
using System.Security.Permissions;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;

using BellaRia.Database;
using BellaRia.KML;
using BellaRia.ConfigFiles;
using BellaRia.OfflineTraffic;
using BellaRia.OnlineClient;

namespace BellaRia

{
    public partial class MainDialog : Form
    {
        /// <summary>
        /// Null while disconnected; created by the connection timer on success and set back to null
        /// by closeConnection, so every use checks it first.
        /// </summary>
        private SimConnect simconnect = null;
        /// <summary>
        /// Window message id handed to the SimConnect constructor; DefWndProc watches for it to
        /// know when SimConnect has data waiting.
        /// </summary>
        const int WM_USER_SIMCONNECT = 0x0346;
        public AiHandler aiHandler = null;
        private aiDataStruct aips;
        private acPositionStruct acPsus = new acPositionStruct();
        private acPositionStruct userAcpSus = new acPositionStruct();

        /// <summary>
        /// Set true only after a SimConnect session opens and false first thing in closeConnection;
        /// a client thread that starts after a disconnect reads it to stop itself at once.
        /// </summary>
        public bool SimConnectActive = false;

        public SIMULATOR actualSim;

        /// <summary>
        /// Names of AI objects created in the simulator; listed newest first if message handling
        /// throws, and written to the create log on closing.
        /// </summary>
        public List<string> createdAi = new List<string>();
    
        public uint menuSelectedId;                                      
        public uint lastSelectedId;
        private bool autoSpottingOn;
        private DateTime lastAiSwitch;
        private System.Windows.Forms.Timer panTimer = new System.Windows.Forms.Timer();
        private int panViewDirection;
        private Metar closestMetar;
        private Dictionary<string, Metar> allMetars = new Dictionary<string, Metar>();
        public GeoLocation userPosition = new GeoLocation(0, 0);
        
        /// <summary>
        /// Count of failed connection attempts; at five seconds per tick, the limit of 120 in the
        /// connection timer means roughly ten minutes of retries before giving up.
        /// </summary>
        private int errorTimeout = 0;

        private bool autoShutDown = false;
        
        private string airFile;
        private string camerasCfgFileName;
        public acStruct aircraftName;

        /// <summary>
        /// Assigned on the client thread inside the ThreadProc methods, but read and stopped from
        /// the UI thread on disconnect.
        /// </summary>
        private OnlineClientSC myOnlineClient;
        private Thread onlineClientThread;
        private double flightAwareCost = 0;
        private int cycleCounter;
        private System.Windows.Forms.Timer simConnectionTimer = new System.Windows.Forms.Timer();
        private System.Windows.Forms.Timer dsConnectionTimer = new System.Windows.Forms.Timer();
        private int numAircraft;

        NoaaClient noaaClient = new NoaaClient();
        private GoogleTimeClient googleTimeClient = new GoogleTimeClient();
        private DateTime lastMetar;
        public AircraftCfg selectedAircraftCfg = null;
        public CamerasCfg selectedCamerasCfg = null;
 
        public List<Category> categories = new List<Category>();
        private List<uint> viewableAIObjectIds = new List<uint>();
        private List<uint> staticAIObjectIds = new List<uint>();
        private ConcurrentQueue<uint> verifyAIObjectIds = new ConcurrentQueue<uint>();
        private bool belowAiThreshold = false;
        
        public readonly ConcurrentQueue<GeoLocation> _userPosition = new ConcurrentQueue<GeoLocation>();
        public readonly ConcurrentQueue<OnlineAircraft> _aircraftList = new ConcurrentQueue<OnlineAircraft>();

        readonly List<BackgroundWorker> myBackWorkers = new List<BackgroundWorker>();

        /// <summary>
        /// Starts signalled and is Set again before each client thread is started, so it is in the
        /// signalled state when that thread begins.
        /// </summary>
        public readonly AutoResetEvent _signal = new AutoResetEvent(true);
        private OnlineClient.WaitForRealTraffic waitdlg;
        /// <summary>
        /// Volatile because it is written on the UI thread and read from other threads; it is reset
        /// to false before a new real-traffic client starts.
        /// </summary>
        public volatile bool _closeWaitDlg = false;

        private KML.KmlHandler kmlHandler;
        public bool geLiveActive = false;
        private int geCounter;
        GeoLocation lastUserPosition;

        bool firstCall;

        public readonly ConcurrentQueue<AiAircraft> _RouteRequestQueue = new ConcurrentQueue<AiAircraft>();
        public readonly ConcurrentQueue<AiAircraft> _RouteResultQueue = new ConcurrentQueue<AiAircraft>();

        private DateTime triggerDataCollection;
        public bool SimPaused;
        public bool suspended = false;
        private bool backgroundWorkerRunning;

        private Thread routeFinderThread;
        private OnlineClient.RouteFinderSC RouteFinderWindow;

        Random rnd;

        Definitions profile = Definitions.Instance;

        private PauseWindow myPauseWindow;

        private bool disableAiView;
        private System.Windows.Forms.Timer refreshTimer;
        public List<AiAircraft> CreateAiChaserFiFo = new List<AiAircraft>();
        /// <summary>
        /// Both creation stores are cleared on disconnect; the queue is replaced by a fresh
        /// instance rather than drained.
        /// </summary>
        private Dictionary<string, AiAircraft> createAiBuffer = new Dictionary<string, AiAircraft>();
        public ConcurrentQueue<AiAircraft> createAiFIFO = new ConcurrentQueue<AiAircraft>();
        private Dictionary<string, Map> airportMaps = new Dictionary<string, Map>();
        private List<VirtualHelipad> activePadObjects = new List<VirtualHelipad>();
        private MapFactory mapFactory;
        private DateTime lastCreate;
        private TaxiRouteSearcher taxiRouteSearcher;
        public List<string> removedAi = new List<string>();
        public List<string> deletedAi = new List<string>();
        private List<string> ignoreStaticIcaos = new List<string>();
        private Node myDepartureGate;
        private Node myArrivalGate;
        private Dictionary<uint, AiAircraft> GetDataPool = new Dictionary<uint, AiAircraft>();

        long offlineAircraftFlightNumbers = 100;

        private long staticAircraftHexIds = 0;

        private Dictionary<string, DateTime> cachedIcaos = new Dictionary<string, DateTime>();

        public int localTime = 0;

        // Simulator time struct
        timeStruct simTime = new timeStruct();

        int simFrames = 0;
        double fps;

        private combustionStruct combStr = new combustionStruct();
        private List<uint> reqsinUse = new List<uint>();
        private List<uint> markerIds = new List<uint>();

        private System.ComponentModel.IContainer components = null;
        private AmxDataGridView dataGridView1;
        private System.Windows.Forms.ContextMenuStrip listboxContextMenu;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.Button buttonDisconnect;
        private System.Windows.Forms.Button buttonConnect;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.TrackBar trBRange;
        private System.Windows.Forms.Button buttonAcDb;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.CheckBox cbRemoveDefault;
        private System.Windows.Forms.DataGridViewTextBoxColumn Id;
        private System.Windows.Forms.DataGridViewTextBoxColumn PlaneName;
        private System.Windows.Forms.DataGridViewTextBoxColumn Type;
        private System.Windows.Forms.DataGridViewTextBoxColumn Airline;
        private System.Windows.Forms.DataGridViewTextBoxColumn From;
        private System.Windows.Forms.DataGridViewTextBoxColumn To;
        private System.Windows.Forms.DataGridViewTextBoxColumn Bearing;
        private System.Windows.Forms.DataGridViewTextBoxColumn Distance;
        private System.Windows.Forms.DataGridViewTextBoxColumn Altitude;
        private System.Windows.Forms.Label labelTotalFlights;
        private System.Windows.Forms.Label labelAllFlights;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.NumericUpDown nudAltAgl;
        private System.Windows.Forms.Label labelCost;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown nudQnH;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pictureBoxModelDB;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button bSetWeather;
        private System.Windows.Forms.Button bGeLiveView;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.RadioButton rbOpenSky;
        private System.Windows.Forms.RadioButton rbRealTraffic;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.NumericUpDown nudAIThresholdAlt;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.CheckBox cbShowAiTraffic;
        private System.Windows.Forms.NumericUpDown nudAiPercentage;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.RadioButton rbSimAi;
        private System.Windows.Forms.RadioButton rbLiveLive;
        private System.Windows.Forms.GroupBox gbLiveMode;
        private System.Windows.Forms.Label lbnumbw;
        private System.Windows.Forms.CheckBox cbSuspend;
        private System.Windows.Forms.CheckBox cbAllowFillIn;
        private System.Windows.Forms.Button bMetar;
        private System.Windows.Forms.CheckBox cbAutoWeather;
        private System.Windows.Forms.Button bSetTime;
        private System.Windows.Forms.CheckBox cbAutoTime;
        private System.Windows.Forms.CheckBox cbAutoRange;
        private System.Windows.Forms.CheckBox cbLowAltLimit;
        private System.Windows.Forms.NumericUpDown nudParked;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.CheckBox cbTakeOff;
        private System.Windows.Forms.CheckBox cbTaxiIn;
        private System.Windows.Forms.GroupBox groupBox9;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox gbDetectRange;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.NumericUpDown nudStaticCount;
        private System.Windows.Forms.CheckBox cbStaticAc;
        private System.Windows.Forms.CheckBox cbAutoConnect;
        private System.Windows.Forms.Label lbMilPerc;
        private System.Windows.Forms.NumericUpDown nudMilCount;
        private System.Windows.Forms.CheckBox cbHeliMil;
        private System.Windows.Forms.RadioButton rbNoDatasource;
        
        /// <summary>
        /// Private so the only way to get the form is the Instance property.
        /// </summary>
        private MainDialog()
        {
            // Seeding from a new Guid's hash instead of the clock gives a different sequence even
            // for instances created within the same clock tick.
            rnd = new Random(Guid.NewGuid().GetHashCode());
            // The profile and aircraft database are read before the controls exist; the Load
            // handler later copies the profile values into those controls.
            profile.ReadXML();
            profile.ReadAircraftDatabase();
            InitializeComponent();
            lbnumbw.Visible = false;
            refreshTimer = new System.Windows.Forms.Timer();
            refreshTimer.Interval = 3000000;
            refreshTimer.Tick += new EventHandler(RefreshTimer_Tick);
            // Wiring Load here defers all control setup until the window is first shown, when
            // every designer-created control exists.
            Load += new EventHandler(MainDialog_Load);   
            lastCreate = DateTime.Now;
            // Deactivate and Activated drive the focus handlers, and FormClosing routes every
            // close through the quit confirmation.
            Deactivate += new EventHandler(DlgLostFocus);
            Activated += new EventHandler(GainedFocus);
            FormClosing += new FormClosingEventHandler(LocalFormClosing);


        }

        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            // Each tick empties the list of AI names that were deleted.
            deletedAi.Clear();
        }

        private void MainDialog_Load(object sender, EventArgs e)
        {
            
            profile.MainRefreshClock = 15;
            labelCost.Visible = false;
            listboxContextMenu.ItemClicked += new ToolStripItemClickedEventHandler(listboxContextMenu_Click);
            foreach (DataGridViewColumn col in dataGridView1.Columns)
            {
                col.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            }
            double ang;
            setButtons(true, false, false, false, false, false);
            // Setting a TrackBar's Value in code does not raise its Scroll event, so the handler
            // is called directly to update whatever depends on the range.
            trBRange.Value = profile.RadarRange;
            trBRange_Scroll(null, null);
            this.Text = "BellaRia (" + Definitions.Instance.version + ") © 2017 MELBETRA-SI";
            cbRemoveDefault.Checked = profile.RemoveDefault;
            nudAltAgl.Value = Convert.ToDecimal(profile.AglLimit);
            // Two-way binding with OnPropertyChanged, so profile.QNH changes as soon as the
            // control's value changes, not only when focus leaves it.
            nudQnH.DataBindings.Add(new System.Windows.Forms.Binding("Value", profile, "QNH", true, DataSourceUpdateMode.OnPropertyChanged));
            cbTaxiIn.Checked = profile.LiveTaxiIn;
            cbTakeOff.Checked = profile.LiveTakeOff;
            setButtons(true, false, false, false, false, false);
            combStr.combustion_1 = 1.0;
            combStr.rotorRpm_1 = 1.0;
            pictureBox1.Image = BellaRia.Properties.Resources.arkearth_fix;
            pictureBox2.MouseEnter += new EventHandler(pictureBox_MouseEnter);
            pictureBox2.MouseLeave += new EventHandler(pictureBox_MouseLeave);

            pictureBoxModelDB.MouseEnter += new EventHandler(pictureBox_MouseEnter);
            pictureBoxModelDB.MouseLeave += new EventHandler(pictureBox_MouseLeave);

            kmlHandler = new KmlHandler();
            backgroundWorkerRunning = false;
            // Exactly one of the data-source radio buttons is checked from the profile, and the
            // operations handler is then run once directly so its effects apply at startup.
            if (profile.Datasource == DATASOURCE.OPENSKY)
            {
                rbOpenSky.Checked = true;
            }
            if (profile.Datasource == DATASOURCE.REALTRAFFIC)
            {
                rbRealTraffic.Checked = true;
            }
            if (profile.Datasource == DATASOURCE.FLIGHTAWARE)
            {
                rbRealTraffic.Checked = true;
            }
            if (profile.Datasource == DATASOURCE.NONE)
            {
                rbNoDatasource.Checked = true;
            }
            rBOperations_CheckedChanged(null, null);
            cbShowAiTraffic.Checked = profile.ShowAiTraffic;
            nudAiPercentage.Value = (decimal)profile.ShowAiTrafficPercentage;
            nudAIThresholdAlt.Value = Convert.ToDecimal(profile.ShowAiTrafficThresholdAlt);
            cbSuspend.Checked = profile.SuspendRefresh;
            cbAllowFillIn.Checked = profile.AllowArtificialAi;
            cbAutoWeather.Checked = profile.AutoRefreshWeather;
            cbAutoTime.Checked = profile.AutoRefreshTime;
            cbAutoRange.Checked = profile.AutoAdjustRange;
            cbLowAltLimit.Checked = profile.LowerAltitudeLimit;
            cbHeliMil.Checked = profile.AddOfflineTraffic;
            nudMilCount.Value = Convert.ToDecimal(profile.OfflineTrafficPercent);
            nudParked.Value = Convert.ToDecimal(profile.ParkingTime);
            cbStaticAc.Checked = profile.AddStaticAircraft;
            nudStaticCount.Value = Convert.ToDecimal(profile.staticAircraftPercentage);
            SetModelDbImage();
            if (profile.mode == OPERATION_MODE.LIVE)
            {
                rbLiveLive.Checked = true;
            }
            else
            {
                rbSimAi.Checked = true;
            }
            disableAiView = false;
            mapFactory = new MapFactory();
            taxiRouteSearcher = new TaxiRouteSearcher();
            cbAutoConnect.Checked = profile.Autostart;
            // An empty airport database forces a scenery scan; the message box offers only OK, so
            // the modal scanner dialog opens next.
            if (profile.rwDB.GetNumberOfAirports() == 0)
            {
                if (MessageBox.Show("LLTX database is empty!\n\nThe scenery library must be scanned now.") == System.Windows.Forms.DialogResult.OK)
                {
                    SceneryScanner myNewReport = new SceneryScanner();
                    myNewReport.StartPosition = FormStartPosition.CenterParent;
                    myNewReport.ShowDialog(this);
                }
            }
            // The pan timer is rebuilt with a 250 ms interval but is not started here.
            panTimer = new System.Windows.Forms.Timer();
            panTimer.Tick += new EventHandler(panTimer_Tick);
            panTimer.Interval = 250;

            simConnectionTimer = new System.Windows.Forms.Timer();
            simConnectionTimer.Tick += new EventHandler(simConnectionTimer_Tick);
            // Five-second retry interval for connection attempts; the timer is stopped as soon as
            // a session opens.
            simConnectionTimer.Interval = 5000;

            // With autostart, the first attempt is made immediately by calling the tick handler,
            // instead of waiting the first five seconds.
            if (profile.Autostart)
            {
                simConnectionTimer.Start();
                simConnectionTimer_Tick(null, null);
            }

            ang = GeoCalc.GetAngleBetween(340, 30);
            ang = GeoCalc.GetAngleBetween360(340, 30);
        } // END MAIN_LOAD

        private void pictureBox_MouseLeave(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Default;
        }

        private void pictureBox_MouseEnter(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        private void LocalFormClosing(object sender, FormClosingEventArgs e)
        {
            // Answering No cancels the close and leaves everything running; any other answer shuts
            // down.
            if (MessageBox.Show("Do you really want to quit?", "BellaRia", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No)
            {
                e.Cancel = true;
        }
            else
            {
                // Timers are stopped first so no connection attempt or pan tick runs while state
                // is being saved and torn down.
                simConnectionTimer.Stop();
                dsConnectionTimer.Stop();
                panTimer.Stop();
                // The create log and profile XML are written before the disconnect, so they are
                // saved even if tearing down the connection fails.
                profile.WriteCreateLog(createdAi);
                profile.WriteXML();

                AiAircraft aiAp = new AiAircraft("StopIt", "StopIt", 0, "StopIt", new GeoLocation(0, 0));
                if (RouteFinderWindow != null)
                {
                    RouteFinderWindow._StopMe = true;
                }
                if (aiHandler != null) aiHandler._StopMe = true;
                // A live session is closed through the same path as the Disconnect button, which
                // also stops the online client.
                if (simconnect != null)
                {
                    buttonDisconnect_Click(sender, e);
                }
            // Clearing the singleton means the next access to Instance builds a new dialog,
            // reading the profile again.
            instance = null;
        }
        }

        /// <summary>
        /// Overriding DefWndProc lets SimConnect's notification message be handled before default
        /// processing; ReceiveMessage then dispatches the pending replies to their event handlers
        /// on the UI thread.
        /// </summary>
        protected override void DefWndProc(ref Message m)
        {
            // The try covers both SimConnect dispatch and default processing, so any exception
            // from either lands in the same catch block.
            try
            {
                if (m.Msg == WM_USER_SIMCONNECT)
                {
                    if (simconnect != null)
                    {
                        simconnect.ReceiveMessage();
                    }
                }
                else
                {
                    base.DefWndProc(ref m);
                }
            }
            catch
            {   // Hopefully catch P3d crash outputting last ai aircraft created
                // The crash report lists createdAi from the last entry back to the first, so the
                // most recent creation appears at the top; the message box is suppressed when
                // autoShutDown is set, but the log is still written.
                if (createdAi.Count > 0)
                {
                    if (!autoShutDown)
                    {
                        string s = "Simulator crash!\n\nLatest aircraft created:\n\n";
                        for (int i = createdAi.Count - 1; i >= 0; i--) s = s + createdAi[i] + "\n";
                        MessageBox.Show(s);
                    }
                    profile.WriteCreateLog(createdAi);
                }
            }

        }

        private static MainDialog instance;
        /// <summary>
        /// Lazily creates the dialog on first access; the instance lives until the form closes and
        /// LocalFormClosing resets it.
        /// </summary>
        public static MainDialog Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MainDialog();
                }
                return instance;
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Only the first two flags touch controls: bConnect enables Connect, and bDisconnect
        /// enables Disconnect together with the weather, time, METAR and live-view buttons, which
        /// need a live session.
        /// </summary>
        private void setButtons(bool bConnect, bool bDisconnect, bool bFollow, bool bCancelFollow, bool bDispatch, bool bView)
        {
            buttonConnect.Enabled = bConnect;
            buttonDisconnect.Enabled = bDisconnect;
            bSetWeather.Enabled = bDisconnect;
            bSetTime.Enabled = bDisconnect;
            bMetar.Enabled = bDisconnect;
            bGeLiveView.Enabled = bDisconnect;
        }
        /// <summary>
        /// BUTTON2 - CONNECT - CLICK
        /// </summary>
        public void buttonConnect_Click(object sender, EventArgs e)
        {
            // Resetting the counters gives a manual connect a full set of retries even after an
            // earlier attempt gave up.
            errorTimeout = 0;
            cycleCounter = 0;
            simConnectionTimer.Start();
            simConnectionTimer_Tick(null, null);
        }

        /// <summary>
        /// Connecction Timer Tick
        /// </summary>
        private void simConnectionTimer_Tick(object sender, EventArgs e)
        {
            // Per-connection caches are emptied on every attempt, so a new session never sees maps
            // or object ids from the previous one.
            removedAi.Clear();
            airportMaps.Clear();
            viewableAIObjectIds.Clear();
            try
            {
                // The SimConnect constructor throws a COMException while the simulator is not
                // reachable; that lands in the catch below, and the timer keeps running for the
                // next attempt.
                simconnect = new SimConnect("BellaRia", this.Handle, WM_USER_SIMCONNECT, null, 0);
                SimConnectActive = true;

                // The retry timer is stopped only after the constructor succeeds; until then each
                // tick is another attempt.
                simConnectionTimer.Stop();
                setButtons(false, true, true, false, true, true);

                // initDataRequest runs before the AI handler is built and before any data request
                // is issued on the new session.
                initDataRequest();
                
                aiHandler = new AiHandler(simconnect);

                InitRouteFinder();

                // Reset on every new connection, so the first reply of each session is recognised
                // as the first again.
                firstCall = true;

                // Two periodic requests on the user aircraft share one data definition under
                // different request ids: one per visual frame and one per second. A third, one-off
                // request asks for AI data on every aircraft within the passed radius.
                simconnect.RequestDataOnSimObject(DATA_REQUESTS.USER_DATA_LOOP, DEFINITIONS.AC_POSITIONSTRUCT, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.VISUAL_FRAME, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                simconnect.RequestDataOnSimObject(DATA_REQUESTS.ONE_SECOND_LOOP, DEFINITIONS.AC_POSITIONSTRUCT, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                simconnect.RequestDataOnSimObjectType(DATA_REQUESTS.REQUEST_ALL_AI_DATA, DEFINITIONS.AI_DATASTRUCT, Convert.ToUInt32(148159), SIMCONNECT_SIMOBJECT_TYPE.AIRCRAFT);
                triggerDataCollection = DateTime.Now;
                ActiveControl = dataGridView1;
                dataGridView1.Focus();
                pictureBox1.Image = BellaRia.Properties.Resources.arkearth_e0;

                // Back-dated by ten minutes, so any check of time elapsed since the last METAR
                // already sees ten minutes passed right after connecting.
                lastMetar = DateTime.Now.AddMinutes(-10);

                // Start other network thread
                if (profile.Datasource == DATASOURCE.OPENSKY)
                {
                    _signal.Set();
                    onlineClientThread = new Thread(ThreadProcOpenSky);
                    onlineClientThread.Start();
                }
                else if (profile.Datasource == DATASOURCE.REALTRAFFIC)
                {
                    _signal.Set();
                    _closeWaitDlg = false; // a fetch of the last connection must not close this wait window
                    // BeginInvoke defers the start until this thread next processes its message
                    // queue, instead of starting the thread immediately.
                    onlineClientThread = new Thread(ThreadProcRealTraffic);
                    // Started from the wait window's loop: Mono's ShowDialog reads the list of open
                    // forms unlocked, and the client thread adds its form to that list.
                    BeginInvoke((Action)onlineClientThread.Start);
                    ShowWaitWindow();
                }
                else if (profile.Datasource == DATASOURCE.FLIGHTAWARE)
                {
                    // Without stored credentials, the credentials dialog opens and the method
                    // returns; the SimConnect session stays open, but no client thread is started
                    // for this connection.
                    if (String.IsNullOrEmpty(profile.FlightAwareUser) || String.IsNullOrEmpty(profile.FlightAwareApiKey))
                    {
                        FlightAwareCredentials myNewReport = new FlightAwareCredentials();
                        myNewReport.StartPosition = FormStartPosition.CenterParent;
                        myNewReport.ShowDialog(this);
                        return;
                    }
                    _signal.Set();
                    onlineClientThread = new Thread(ThreadProcFlightAware);
                    onlineClientThread.Start();
                }
            }
            catch (COMException)
            {
                errorTimeout++;
            }
            // Checked after every attempt, including failed ones: on the 121st failure the timer
            // stops, the user is told, and the full disconnect path resets the buttons.
            if (errorTimeout > 120)
            {
                simConnectionTimer.Stop();
                simConnectionTimer.Enabled = false;
                MessageBox.Show("Unable to connect to simulator!", "BellaRia", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                closeConnection();
                buttonDisconnect_Click(null, null);
            }
        } //END SIMCONNECTIONTIMER

        /// <summary>
        /// Each client runs on its own foreground thread, so a client whose message loop is still
        /// running keeps the process alive until that form closes.
        /// </summary>
        private void ThreadProcFlightAware()
        {
            myOnlineClient = new FlightAwareClient();
            myOnlineClient.ShutDownClient += MyOnlineClient_ShutDownClient;
            if (!SimConnectActive) myOnlineClient.RequestStop(); // disconnected before the client stood
            // The client's own message loop on this thread; a modal loop (ShowDialog) would, under
            // Mono, disable the main window of the UI thread as well.
            Application.Run(myOnlineClient);
        }

        private void ThreadProcRealTraffic()
        {
            myOnlineClient = new RealTrafficClient();
            myOnlineClient.ShutDownClient += MyOnlineClient_ShutDownClient;
            if (!SimConnectActive) myOnlineClient.RequestStop(); // disconnected before the client stood
            Application.Run(myOnlineClient);
        }

        private void ThreadProcOpenSky()
        {
            myOnlineClient = new OpenSkyClient();
            myOnlineClient.ShutDownClient += MyOnlineClient_ShutDownClient;
            if (!SimConnectActive) myOnlineClient.RequestStop(); // disconnected before the client stood
            Application.Run(myOnlineClient);
        }

        /// <summary>
        /// ShutDownClient may be raised on the client thread; BeginInvoke moves the disconnect onto
        /// the UI thread without making the client thread wait for it.
        /// </summary>
        private void MyOnlineClient_ShutDownClient(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => buttonDisconnect_Click(null, null)));
                return;
            }
            buttonDisconnect_Click(null, null);

        }

        /// <summary>
        /// Button3 - DISCONNECT - CLICK
        /// </summary>
        public void buttonDisconnect_Click(object sender, EventArgs e)
        {
            // The client is asked to stop and the wait window closed before the SimConnect session
            // goes, so neither keeps working against a closed connection.
            labelTotalFlights.Text = "0";

            if (myOnlineClient != null) myOnlineClient.RequestStop();
            CloseWaitWindow();

            closeConnection();
            removedAi.Clear();
            deletedAi.Clear();
            airportMaps.Clear();
            viewableAIObjectIds.Clear();
            createAiBuffer.Clear();
            createAiFIFO = new ConcurrentQueue<AiAircraft>(); // creations still unanswered get no id from a closed connection
            dataGridView1.Rows.Clear();
            simConnectionTimer.Stop();
            // Virtual helipads are reset with the other per-connection state, so the next session
            // starts without any.
            profile.ResetVirtualHelipads();
            if (aiHandler != null) aiHandler._StopMe = true; // its timer would take the route results of the next connection
            aiHandler = null;
            setButtons(true, false, false, false, false, false);
        }

        //-------------------------------------------------------------------
        private void closeConnection()
        {
            // Cleared before anything else, so a client thread that starts during teardown sees
            // the session as inactive.
            SimConnectActive = false;
            {
                try
                {
                    pictureBox1.Image = BellaRia.Properties.Resources.arkearth_fix;
                    if (simconnect != null)
                    {
                        // Setting the period to NEVER stops the per-second and per-frame
                        // user-aircraft requests before the session is disposed.
                        simconnect.RequestDataOnSimObject(DATA_REQUESTS.ONE_SECOND_LOOP, DEFINITIONS.AC_POSITIONSTRUCT, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                        simconnect.RequestDataOnSimObject(DATA_REQUESTS.USER_DATA_LOOP, DEFINITIONS.AC_POSITIONSTRUCT, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                        // Created AI is removed while the session is still open, because removal
                        // needs a live connection.
                        if (aiHandler != null) aiHandler.RemoveAllAi();
                        simconnect.Dispose();
                        simconnect = null;
                    }
                    if (myOnlineClient != null) myOnlineClient.Close();
                }
                catch
                {
                    simconnect = null;
                }
            }
        }

    }//END CLASS

}
