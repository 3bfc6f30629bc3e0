/*
 * Main window that opens and closes a SimConnect session with the flight simulator and receives
 * its messages through the form's window procedure. It also starts a background thread that hosts
 * the selected online traffic client. A five-second timer retries the connection until it
 * succeeds. On success it registers the user-position and AI data requests and builds the AI
 * handler and route finder. Disconnecting runs in reverse: stop the online client, cancel the data
 * loops, remove AI through the handler, dispose the session and clear the per-session lists.
 * Settings are read from the shared Definitions profile at construction and load, and written back
 * when the window closes.
 */
using LockheedMartin.Prepar3D.SimConnect;

namespace BellaRia
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data.SQLite;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;
    using ConfigFiles;
    using Database;
    using KML;
    using Properties;
    using Timer = System.Windows.Forms.Timer;

    public partial class MainDialog : Form
    {
        #region SC & Datagrid

        /// <summary>
        /// Backing field for the lazily created Instance property; it is set back to null when the
        /// user confirms closing, so a later access builds a fresh form.
        /// </summary>
        private static MainDialog instance;
        /// <summary>
        /// Passed to the SimConnect constructor as the user window message. SimConnect posts it to
        /// this form's handle, and DefWndProc matches it to pump SimConnect messages.
        /// </summary>
        private const int WM_USER_SIMCONNECT = 838;

        private Dictionary<string, AiAircraft> createAiBuffer = new Dictionary<string, AiAircraft>();
        /// <summary>
        /// Concurrent queue so that threads other than the UI thread can add aircraft to be created
        /// without locking.
        /// </summary>
        public ConcurrentQueue<AiAircraft> createAiFIFO = new ConcurrentQueue<AiAircraft>();
        public List<string> removedAi = new List<string>();
        public List<string> deletedAi = new List<string>();
        public List<string> createdAi = new List<string>();

        public List<AiAircraft> CreateAiChaserFiFo = new List<AiAircraft>();

        private Timer panTimer = new Timer();
        private aiDataStruct aips;
        private acPositionStruct acPsus;
        private acPositionStruct userAcpSus;
        public GeoLocation userPosition = new GeoLocation(0, 0);
        /// <summary>
        /// Cache of METAR reports keyed by a string, so a report already fetched can be reused
        /// instead of requested again.
        /// </summary>
        private Dictionary<string, Metar> allMetars = new Dictionary<string, Metar>(); //all metars get chaced here
        private SimConnect simconnect;
        /// <summary>
        /// True only between a successful SimConnect construction and the next closeConnection
        /// call.
        /// </summary>
        public bool SimConnectActive;

        public SIMULATOR actualSim;
        public AiHandler aiHandler;
        public uint menuSelectedId;
        public uint lastSelectedId;
        private Timer simConnectionTimer = new Timer();
        private Timer dsConnectionTimer = new Timer();

        public List<Category> categories = new List<Category>();

        private bool autoSpottingOn;
        private DateTime lastAiSwitch;
        private int panViewDirection;
        private Metar closestMetar;
        /// <summary>
        /// Concurrent queue of user positions, readable from threads other than the one that
        /// enqueues them.
        /// </summary>
        public readonly ConcurrentQueue<GeoLocation> _userPosition = new ConcurrentQueue<GeoLocation>();
        private int errorTimeout;
        private bool autoShutDown;

        private string airFile;
        private string camerasCfgFileName;
        public AircraftCfg selectedAircraftCfg;
        public CamerasCfg selectedCamerasCfg;
        public acStruct aircraftName;

        private OnlineClientSC myOnlineClient;
        private Thread onlineClientThread;
        /// <summary>
        /// Concurrent queue of aircraft reported by the online client, which runs on its own
        /// thread.
        /// </summary>
        public readonly ConcurrentQueue<OnlineAircraft> _aircraftList = new ConcurrentQueue<OnlineAircraft>();

        private double flightAwareCost;

        private NoaaClient noaaClient = new NoaaClient();
        private GoogleTimeClient googleTimeClient = new GoogleTimeClient();

        private int cycleCounter;
        private int numAircraft;

        private DateTime lastMetar = new DateTime();

        private OnlineClient.WaitForRealTraffic waitdlg;
        /// <summary>
        /// Volatile because it is written and read from different threads without a lock.
        /// </summary>
        public volatile bool _closeWaitDlg = false;

        private KmlHandler kmlHandler;

        public bool geLiveActive;

        private int geCounter;

        private GeoLocation lastUserPosition;
        private bool firstCall;
        private bool belowAiThreshold;
        private DateTime triggerDataCollection;

        public bool SimPaused;
        public bool suspended;
        private bool backgroundWorkerRunning;

        /// <summary>
        /// Created signaled and set again before each online client thread starts, so a thread
        /// waiting on it can pass once; being auto-reset, it blocks again after one waiter is
        /// released.
        /// </summary>
        public readonly AutoResetEvent _signal = new AutoResetEvent(true);

        private List<uint> viewableAIObjectIds = new List<uint>();
        private List<uint> staticAIObjectIds = new List<uint>();
        private ConcurrentQueue<uint> verifyAIObjectIds = new ConcurrentQueue<uint>();
        private List<BackgroundWorker> myBackWorkers = new List<BackgroundWorker>();
        /// <summary>
        /// Request and result queues for route lookups; their concurrent types allow a producer and
        /// consumer on different threads.
        /// </summary>
        public readonly ConcurrentQueue<AiAircraft> _RouteRequestQueue = new ConcurrentQueue<AiAircraft>();
        public readonly ConcurrentQueue<AiAircraft> _RouteResultQueue = new ConcurrentQueue<AiAircraft>();
        private Thread routeFinderThread;
        private OnlineClient.RouteFinderSC RouteFinderWindow;
        /// <summary>
        /// Shared settings singleton; every checkbox and numeric control in Load is seeded from it,
        /// and LocalFormClosing writes it back.
        /// </summary>
        private Definitions profile = Definitions.Instance;
        private Dictionary<string, Map> airportMaps = new Dictionary<string, Map>();
        private Random rnd;
        private List<OfflineTraffic.VirtualHelipad> activePadObjects = new List<OfflineTraffic.VirtualHelipad>();
        private List<string> ignoreStaticIcaos = new List<string>();
        private PauseWindow myPauseWindow;
        private Dictionary<uint, AiAircraft> GetDataPool = new Dictionary<uint, AiAircraft>();
        private bool disableAiView;
        private Timer refreshTimer;
        private DateTime lastCreate;
        private long offlineAircraftFlightNumbers = 100;
        private MapFactory mapFactory;
        private TaxiRouteSearcher taxiRouteSearcher;
        private Node myDepartureGate;
        private Node myArrivalGate;
        private Dictionary<string, DateTime> cachedIcaos = new Dictionary<string, DateTime>();
        private List<uint> reqsinUse = new List<uint>();
        private List<uint> markerIds = new List<uint>();

        private long staticAircraftHexIds;

        public int localTime;
        private timeStruct simTime;
        private int simFrames;
        private double fps = 0;
        private combustionStruct combStr;

        private IContainer components;
        private AmxDataGridView dataGridView1;
        private ContextMenuStrip listboxContextMenu;
        private Button buttonClose;
        private Button buttonDisconnect;
        private Button buttonConnect;
        private OpenFileDialog openFileDialog1;
        private GroupBox groupBox6;
        private TrackBar trBRange;
        private Button buttonAcDb;
        private PictureBox pictureBox1;
        private CheckBox cbRemoveDefault;
        private DataGridViewTextBoxColumn Id;
        private DataGridViewTextBoxColumn PlaneName;
        private DataGridViewTextBoxColumn Type;
        private DataGridViewTextBoxColumn Airline;
        private DataGridViewTextBoxColumn From;
        private DataGridViewTextBoxColumn To;
        private DataGridViewTextBoxColumn Bearing;
        private DataGridViewTextBoxColumn Distance;
        private DataGridViewTextBoxColumn Altitude;
        private Label labelTotalFlights;
        private Label labelAllFlights;
        private PictureBox pictureBox2;
        private NumericUpDown nudAltAgl;
        private Label labelCost;
        private Label label3;
        private Label label2;
        private NumericUpDown nudQnH;
        private Label label1;
        private PictureBox pictureBoxModelDB;
        private GroupBox groupBox2;
        private Button bSetWeather;
        private Button bGeLiveView;
        private BackgroundWorker backgroundWorker1;
        private RadioButton rbOpenSky;
        private RadioButton rbRealTraffic;
        private GroupBox groupBox1;
        private GroupBox groupBox3;
        private GroupBox groupBox4;
        private NumericUpDown nudAIThresholdAlt;
        private Label label10;
        private CheckBox cbShowAiTraffic;
        private NumericUpDown nudAiPercentage;
        private Label label12;
        private GroupBox groupBox5;
        private RadioButton rbSimAi;
        private RadioButton rbLiveLive;
        private GroupBox gbLiveMode;
        private Label lbnumbw;
        private CheckBox cbSuspend;
        private CheckBox cbAllowFillIn;
        private Button bMetar;
        private CheckBox cbAutoWeather;
        private Button bSetTime;
        private CheckBox cbAutoTime;
        private CheckBox cbAutoRange;
        private CheckBox cbLowAltLimit;
        private NumericUpDown nudParked;
        private Label label11;
        private CheckBox cbTakeOff;
        private CheckBox cbTaxiIn;
        private GroupBox groupBox9;
        private Label label4;
        private GroupBox gbDetectRange;
        private Label label5;
        private Label label6;
        private NumericUpDown nudStaticCount;
        private CheckBox cbStaticAc;
        private CheckBox cbAutoConnect;
        private Label lbMilPerc;
        private NumericUpDown nudMilCount;
        private CheckBox cbHeliMil;
        private RadioButton rbNoDatasource;

        /// <summary>
        /// Private so the form is built only through the Instance property. Settings and the
        /// aircraft database are loaded before InitializeComponent, so the profile is populated by
        /// the time the Load handler copies it into the controls.
        /// </summary>
        private MainDialog()
        {
            // Seeds from a new GUID's hash rather than the clock, so two Random objects created
            // within the same clock tick still get different seeds.
            rnd = new Random(Guid.NewGuid().GetHashCode());

            profile.ReadXML();
            profile.ReadAircraftDatabase();

            InitializeComponent();
            lbnumbw.Visible = false;
            refreshTimer = new Timer();
            // Interval is in milliseconds: 3,000,000 ms is 50 minutes between ticks once the timer
            // runs.
            refreshTimer.Interval = 3000000;
            refreshTimer.Tick += new EventHandler(RefreshTimer_Tick);

            Load += MainDialog_Load;
            lastCreate = DateTime.Now;

            Deactivate += DlgLostFocus;
            Activated += GainedFocus;
            this.FormClosing += LocalFormClosing;
        }

        /// <summary>
        /// Clears the deletedAi list on each tick, so entries in it only last until the next
        /// refresh.
        /// </summary>
        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            deletedAi.Clear();
        }

        /// <summary>
        /// Copies every profile setting into the controls, selects the data source and mode radio
        /// buttons, prompts for a scenery scan when the airport database is empty, and starts
        /// connecting at once when autostart is enabled.
        /// </summary>
        private void MainDialog_Load(object sender, EventArgs e)
        {
            profile.MainRefreshClock = 15;

            labelCost.Visible = false;
            listboxContextMenu.ItemClicked += listboxContextMenu_Click;

            foreach (var cols in dataGridView1.Columns)
            {
                ((DataGridViewColumn)cols).HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            }

            // Starts in the disconnected state: only Connect is enabled, and every button that
            // needs a session is disabled.
            setButtons(true, false, false, false, false, false);
            trBRange.Value = profile.RadarRange;
            // Calls the scroll handler directly so the track bar's starting value is applied
            // exactly as a user scroll would apply it.
            trBRange_Scroll(null, null);
            this.Text = "BellaRia (" + Definitions.Instance.version + ") © 2017 MELBETRA-SI";
            cbRemoveDefault.Checked = profile.RemoveDefault;

            nudAltAgl.Value = Convert.ToDecimal(profile.AglLimit);

            // Two-way binding: edits in the QNH box update profile.QNH at once, and
            // property-change notifications from the profile update the box.
            nudQnH.DataBindings.Add("Value", profile, "QNH", true, DataSourceUpdateMode.OnPropertyChanged);
            cbTaxiIn.Checked = profile.LiveTaxiIn;
            cbTakeOff.Checked = profile.LiveTakeOff;

            setButtons(true, false, false, false, false, false);
            combStr.combustion_1 = 1;
            combStr.rotorRpm_1 = 1;

            pictureBox1.Image = (Image)Resources.arkearth_fix;

            pictureBox2.MouseEnter += pictureBox_MouseEnter;
            pictureBox2.MouseLeave += pictureBox_MouseLeave;

            pictureBoxModelDB.MouseEnter += pictureBox_MouseEnter;
            pictureBoxModelDB.MouseLeave += pictureBox_MouseLeave;

            kmlHandler = new KmlHandler();

            backgroundWorkerRunning = false;
            // The data source checks are independent ifs, so exactly one radio button is checked
            // for each recognised source value; any other value leaves them all as the designer
            // set them.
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

            if (profile.Datasource == DATASOURCE.NODATASOURCE)
            {
                rbNoDatasource.Checked = true;
            }

            // Called by hand so the UI state that depends on the chosen data source is applied
            // even if setting Checked raised no change event.
            rBOperations_CheckedChanged(null, null);

            cbShowAiTraffic.Checked = profile.ShowAiTraffic;
            nudAiPercentage.Value = (Decimal)profile.ShowAiTrafficPercentage;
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

            // These three controls are filled from the profile first and then disabled, so they
            // show the saved values but cannot be edited.
            cbShowAiTraffic.Enabled = false;
            nudAiPercentage.Enabled = false;
            nudAIThresholdAlt.Enabled = false;

            cbStaticAc.Checked = profile.AddStaticAircraft;
            nudStaticCount.Value = Convert.ToDecimal(profile.staticAircraftPercentage);
            SetModelDbImage();

            if (profile.mode == SIM_AI_MODE.LIVE_LIVE)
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

            // An airport count of zero means the scenery library has not been scanned. The scanner
            // runs modally here, before any connection attempt, and only if the message box
            // returns OK.
            if (profile.rwDB.GetNumberOfAirports() == 0)
            {
                if (MessageBox.Show("LLTX database is empty!\n\nThe scenery library must be scanned now.") == DialogResult.OK)
                {
                    SceneryScanner mySceneryScanner = new SceneryScanner
                    {
                        StartPosition = FormStartPosition.CenterParent
                    };
                    mySceneryScanner.ShowDialog(this);
                }
            }

            panTimer = new Timer();
            panTimer.Tick += new EventHandler(panTimer_Tick);
            panTimer.Interval = 250;

            simConnectionTimer = new Timer();
            simConnectionTimer.Tick += new EventHandler(simConnectionTimer_Tick);
            simConnectionTimer.Interval = 5000;
            // With autostart on, the timer is started and one tick runs at once, so the first
            // connection attempt happens immediately rather than five seconds later.
            if (profile.Autostart)
            {
                simConnectionTimer.Start();
                simConnectionTimer_Tick(null, null);
            }

            GeoCalc.GetAngleBetween(340, 30);
            GeoCalc.GetAngleBetween360(340, 30);
        }

        private void pictureBox_MouseLeave(object sender, EventArgs e)
        {
            Cursor = Cursors.Default;
        }

        private void pictureBox_MouseEnter(object sender, EventArgs e)
        {
            Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Asks for confirmation and cancels the close on No. On Yes, the timers stop first so no
        /// tick or reconnect runs during shutdown. The creation log and settings are then saved,
        /// the worker objects are flagged to stop, and an open SimConnect session is torn down
        /// through the same path as the Disconnect button.
        /// </summary>
        private void LocalFormClosing(object sender, FormClosingEventArgs e)
        {
            DialogResult dr = MessageBox.Show("Do you really want to quit?", "BellaRia",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

            if (dr == DialogResult.No)
            {
                e.Cancel = true;
            }
            else
            {
                simConnectionTimer.Stop();
                dsConnectionTimer.Stop();
                panTimer.Stop();
                // Written before disconnecting, so the list of created AI is saved even if the
                // teardown below throws.
                profile.WriteCreateLog(createdAi);
                profile.WriteXML();

                new AiAircraft("StopIt", // callsign
                            "StopIt", // ac type
                            0, // hexaddr
                            "StopIt", // operator,
                            new GeoLocation(0, 0) // initial position                            
                            );

                // The route finder window and AI handler are only flagged through _StopMe; they
                // stop on their own side rather than being waited for here.
                if ((RouteFinderWindow != null))
                {
                    RouteFinderWindow._StopMe = true;
                }

                if ((aiHandler != null))
                {
                    aiHandler._StopMe = true;
                }

                // The cast to object makes this a plain reference comparison rather than a call to
                // any equality operator the type might define.
                if ((object)simconnect != null)
                {
                    buttonDisconnect_Click(sender, e);
                }

                // Set the global instance to null, because we are closing.
                instance = null;
            }
        }

        /// <summary>
        /// Every window message reaches this override. The SimConnect message triggers
        /// ReceiveMessage, which dispatches SimConnect callbacks on the UI thread; all other
        /// messages go to the default procedure.
        /// </summary>
        protected override void DefWndProc(ref Message m)
        {
            try
            {
                if (m.Msg == WM_USER_SIMCONNECT)
                {
                    if ((object)simconnect != null)
                    {
                        // When the simulator goes away, this call can throw; the catch below
                        // treats any such exception as a simulator crash.
                        simconnect.ReceiveMessage();
                    }
                }
                else
                {
                    base.DefWndProc(ref m);
                }
            }
            catch
            {
                // On a crash, lists the created aircraft newest first, unless autoShutDown is set.
                // It saves the creation log either way, but only when at least one aircraft was
                // created. Example: with createdAi holding A, B and C, the message lists C, then
                // B, then A.
                if (createdAi.Count > 0)
                {
                    if (!autoShutDown)
                    {
                        string message = "Simulator crash!\n\nLatest aircraft created:\n\n";
                        for (int i = createdAi.Count - 1; i >= 0; i--)
                        {
                            message += createdAi[i] + "\n";
                        }
                        MessageBox.Show(message);
                    }
                    profile.WriteCreateLog(createdAi);
                }
            }
        }

        // Singleton per http://msdn.microsoft.com/en-us/library/ms379570(v=vs.80).aspx .
        public static MainDialog Instance
        {
            // Creates the form on first access and returns the same object until LocalFormClosing
            // clears the field.
            get
            {
                if (instance == null)
                {
                    instance = new MainDialog();
                }
                return instance;
            }
        }

        #endregion

        #region Button functions

        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }
        #endregion

        #region Weather - Traffic - Datahandling

        /// <summary>
        /// Resets the retry counter so a manual connect gets a fresh budget of failed attempts. It
        /// then starts the retry timer and runs one attempt immediately.
        /// </summary>
        public void buttonConnect_Click(object sender, EventArgs e)
        {
            errorTimeout = 0;
            cycleCounter = 0;

            simConnectionTimer.Start();
            simConnectionTimer_Tick(null, null);
        }

        /// <summary>
        /// Only the first two flags are applied to controls. The weather, time, METAR and live-view
        /// buttons track the Disconnect flag, so they are usable only while a session is open.
        /// </summary>
        private void setButtons(bool bConnect, bool bDisconnect, bool bFollow,
            bool bCancelFollow, bool bDispatch, bool bView)
        {
            buttonConnect.Enabled = bConnect;
            buttonDisconnect.Enabled = bDisconnect;

            bSetWeather.Enabled = bDisconnect;
            bSetTime.Enabled = bDisconnect;
            bMetar.Enabled = bDisconnect;
            bGeLiveView.Enabled = bDisconnect;
        }

        /// <summary>
        /// Makes one connection attempt. If the simulator is not running, SimConnect throws a
        /// COMException, which is counted, and the timer calls this again in five seconds. On
        /// success the timer is stopped, the data requests are registered, and the background
        /// client for the selected data source is started.
        /// </summary>
        private void simConnectionTimer_Tick(object sender, EventArgs e)
        {
            // Per-session state is cleared before every attempt, so nothing from a previous
            // session carries into the new one.
            removedAi.Clear();
            airportMaps.Clear();
            viewableAIObjectIds.Clear();
            try
            {
                //establish sim connection
                simconnect = new SimConnect("BellaRia", Handle, WM_USER_SIMCONNECT, null, 0);

                // Reached only when the constructor above did not throw, so the flag marks a live
                // session.
                SimConnectActive = true;
                simConnectionTimer.Stop();
                setButtons(false, true, true, false, true, true);
                initDataRequest();

                aiHandler = new AiHandler(simconnect);

                InitRouteFinder();
                firstCall = true;
                //enable data traffic

                simconnect.RequestDataOnSimObject(DATA_REQUESTS.USER_DATA_LOOP, DEFINITIONS.AC_POSITIONSTRUCT,
                    SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.VISUAL_FRAME, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0,
                    0, 0);

                // Two requests on the user aircraft share one structure: one arrives every visual
                // frame and one once per second, under different request ids so their handlers can
                // tell them apart.
                simconnect.RequestDataOnSimObject(DATA_REQUESTS.ONE_SECOND_LOOP, DEFINITIONS.AC_POSITIONSTRUCT,
                    SimConnect.SIMCONNECT_OBJECT_ID_USER,
                    SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);

                // Requests AI_DATASTRUCT for every aircraft-type SimObject within the radius given
                // by the numeric argument, once per call rather than periodically.
                simconnect.RequestDataOnSimObjectType(DATA_REQUESTS.REQUEST_ALL_AI_DATA, DEFINITIONS.AI_DATASTRUCT,
                    Convert.ToUInt32(148159), SIMCONNECT_SIMOBJECT_TYPE.AIRCRAFT);

                triggerDataCollection = DateTime.Now;

                ActiveControl = dataGridView1;
                dataGridView1.Focus();

                pictureBox1.Image = (Image)Resources.arkearth_e0;
                lastMetar = DateTime.Now.AddMinutes(-10);

                // Background Client
                if (profile.Datasource == DATASOURCE.OPENSKY)
                {
                    // Each branch sets the signal and then starts a thread that constructs the
                    // client form and runs ShowDialog on that thread. That gives the client its
                    // own modal message loop, separate from this form's.
                    _signal.Set();
                    onlineClientThread = new Thread(ThreadProcOpenSky);
                    onlineClientThread.Start();
                }

                if (profile.Datasource == DATASOURCE.REALTRAFFIC)
                {
                    _signal.Set();
                    onlineClientThread = new Thread(ThreadProcRealTraffic);
                    onlineClientThread.Start();
                    ShowWaitWindow();
                }

                if (profile.Datasource == DATASOURCE.FLIGHTAWARE)
                {
                    // If the credentials are missing, a dialog is shown and the method returns
                    // without starting a client. The SimConnect session opened above stays
                    // connected, and the error-timeout check below is skipped for this tick.
                    if (string.IsNullOrEmpty(profile.FlightAwareUser) || string.IsNullOrEmpty(profile.FlightAwareApiKey))
                    {
                        FlightAwareCredentials myFlightAwareCredentials = new FlightAwareCredentials
                        {
                            StartPosition = FormStartPosition.CenterParent
                        };
                        myFlightAwareCredentials.ShowDialog(this);
                        return;
                    }
                    else
                    {
                        _signal.Set();
                        onlineClientThread = new Thread(ThreadProcFlightAware);
                        onlineClientThread.Start();
                    }
                }
            }
            catch (COMException)
            {
                // Only COMException is caught; any other exception from the code above propagates
                // to the caller of this tick.
                errorTimeout++;
            }

            // Gives up after 121 failed attempts. At one attempt per five-second tick, that is
            // just over ten minutes of retrying before the error box and the teardown.
            if (errorTimeout > 120)
            {
                simConnectionTimer.Stop();
                simConnectionTimer.Enabled = false;
                MessageBox.Show("Unable to connect to simulator!", "BellaRia",
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                closeConnection();
                buttonDisconnect_Click(null, null);
            }
        }

        /// <summary>
        /// Runs on the background thread started for this data source. ShowDialog blocks that
        /// thread until the client form closes, and the client's ShutDownClient event leads back to
        /// a full disconnect.
        /// </summary>
        private void ThreadProcFlightAware()
        {
            myOnlineClient = new FlightAwareClient();
            myOnlineClient.ShutDownClient += new EventHandler(MyOnlineClient_ShutDownClient);
            myOnlineClient.ShowDialog();
        }

        private void ThreadProcRealTraffic()
        {
            myOnlineClient = new RealTrafficClient();
            myOnlineClient.ShutDownClient += new EventHandler(MyOnlineClient_ShutDownClient);
            myOnlineClient.ShowDialog();
        }

        private void ThreadProcOpenSky()
        {
            myOnlineClient = new OpenSkyClient();
            myOnlineClient.ShutDownClient += new EventHandler(MyOnlineClient_ShutDownClient);
            myOnlineClient.ShowDialog();
        }

        /// <summary>
        /// The online client raises this from its own thread, so the call is marshalled to the UI
        /// thread with BeginInvoke before it touches controls or SimConnect. BeginInvoke does not
        /// wait, so the client thread is not blocked.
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
        /// Tears the session down in order: it asks the online client to stop, closes the wait
        /// window, closes SimConnect, clears per-session state and stops reconnect attempts. It
        /// then returns the buttons to the disconnected state. It is also used by the close
        /// handler, the timeout path and the online client shutdown.
        /// </summary>
        public void buttonDisconnect_Click(object sender, EventArgs e)
        {
            labelTotalFlights.Text = "0";

            if (myOnlineClient != null)
            {
                myOnlineClient.RequestStop();
            }

            CloseWaitWindow();
            // Must run before aiHandler is cleared below, because closeConnection uses the handler
            // to remove all AI from the simulator.
            closeConnection();
            removedAi.Clear();
            deletedAi.Clear();
            airportMaps.Clear();
            viewableAIObjectIds.Clear();
            dataGridView1.Rows.Clear();
            simConnectionTimer.Stop();
            profile.ResetVirtualHelipads();
            // Dropping the handler means the next successful connection builds a new one bound to
            // the new SimConnect object.
            aiHandler = null;
            setButtons(true, false, false, false, false, false);
        }

        /// <summary>
        /// Stops the user data loops, removes all AI, disposes the SimConnect object and closes the
        /// online client form. Any exception inside this sequence is swallowed, and only the
        /// SimConnect reference is cleared.
        /// </summary>
        private void closeConnection()
        {
            // Cleared first, so the flag reads false even if the teardown below throws part-way.
            SimConnectActive = false;

            try
            {
                pictureBox1.Image = (Image)Resources.arkearth_fix;

                if ((object)simconnect != null)
                {
                    // SIMCONNECT_PERIOD.NEVER cancels the periodic requests registered on connect.
                    // Both are reissued with their original request ids and definitions so that
                    // SimConnect matches them.
                    simconnect.RequestDataOnSimObject(DATA_REQUESTS.ONE_SECOND_LOOP, DEFINITIONS.AC_POSITIONSTRUCT,
                        SimConnect.SIMCONNECT_OBJECT_ID_USER,
                        SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);

                    simconnect.RequestDataOnSimObject(DATA_REQUESTS.USER_DATA_LOOP, DEFINITIONS.AC_POSITIONSTRUCT,
                        SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);

                    // AI is removed while the session is still open, since the handler was
                    // constructed with this SimConnect object and needs it to send the removals.
                    if ((aiHandler != null))
                    {
                        aiHandler.RemoveAllAi();
                    }

                    // The reference is set to null after disposal, so DefWndProc and the close
                    // handler treat the session as gone.
                    simconnect.Dispose();
                    simconnect = null;
                }

                if (myOnlineClient != null)
                {
                    myOnlineClient.Close();
                }
            }
            catch
            {
                // Any failure in the teardown leaves the session unusable, so the reference is
                // dropped and later null checks skip it.
                simconnect = null;
            }
        }

        #endregion
    }
}
