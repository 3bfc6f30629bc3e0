/*
 * Holds the application's shared settings, file locations and lookup databases behind one lazily
 * created instance, and supplies the model, airline, airport, transponder and helipad lookups that
 * traffic creation draws on. The constructor prepares the documents and local data folders,
 * deletes leftover .pln and .hdf files, copies and opens the SQLite runway and routing database,
 * and fixes the log file name. ReadXML must run before most lookups: it loads the settings profile
 * and the ICAO, transponder and offline model databases, filling in defaults where files are
 * missing. ReadAircraftDatabase then chooses and loads the AI model catalog by the configured
 * model type. Most properties forward to the shared parameters object, so WriteXML saves them and
 * a later ReadXML replaces them, while the aircraft and ICAO catalogs are saved by their own write
 * methods.
 */
using LockheedMartin.Prepar3D.SimConnect;
using BellaRia.Database;
using BellaRia.OfflineTraffic;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace BellaRia
{
    /// <summary>
    /// Singleton reached through Instance, and every field is shared application state. Code that
    /// reads icaoDB, defaultDb, transponderDB or offlineDB depends on ReadXML having run, and code
    /// that reads aiDB depends on ReadAircraftDatabase having run.
    /// </summary>
    public class Definitions
    {
        /// <summary>
        /// Assigned only by the Instance getter, so the constructor's folder setup and database
        /// opening run once, on the first read.
        /// </summary>
        private static Definitions instance;

        //simconnect can only handle uint32 (9 digit) data
        public static uint createId = 9999999;

        //DEFAULTS
        public Parameters parameters;
        /// <summary>
        /// Built in the constructor from the entry assembly version, with minor and build padded to
        /// two digits by make2Digits.
        /// </summary>
        public string version;
        /// <summary>
        /// Relative folder name, so every path built from it resolves against the process working
        /// directory, not necessarily the executable's folder.
        /// </summary>
        public string modelDatabasePath;
        /// <summary>
        /// Per-user local application data folder carrying configDirSuffix. It holds the settings
        /// profile and the SQLite database.
        /// </summary>
        public string configPath;
        public string configFile;
        /// <summary>
        /// Holds a bare file name, not a path. ReadAircraftDatabase sets it from AiModelsType, and
        /// it is combined with documentsPath or modelDatabasePath on each use, so
        /// WriteAircraftDatabase and SetModelAsBroken need ReadAircraftDatabase to have run first.
        /// </summary>
        public string aircraftFile;
        public string icaoFile;
        public string icao24DbFile;
        public string dataBaseFile;
        public string offlineModelsFile;

        /// <summary>
        /// The order of steps matters here: documentsPath and logFileName are set before the
        /// database is opened, so a failure in OpenDataBase can still be written to the log file by
        /// logIt.
        /// </summary>
        private Definitions() {
            // Example: assembly version 2.5.7 produces "2.05 b07", with the minor and build parts
            // zero-padded and the major part left as is.
            version = Assembly.GetEntryAssembly().GetName().Version.Major + "." + make2Digits(Assembly.GetEntryAssembly().GetName().Version.Minor) + " b" + make2Digits(Assembly.GetEntryAssembly().GetName().Version.Build);

            parameters = new Parameters();
            
            // A fixed en-US culture gives '.' as the decimal separator whatever the user's locale;
            // GetLatStr and GetLonStr format their seconds with it.
            culture = new System.Globalization.CultureInfo("en-US");
            numberFormat = culture.NumberFormat;

            // The documents folder name includes configDirSuffix, so editions with different
            // suffixes keep separate files. The folder is created when absent.
            documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "BellaRia" + configDirSuffix + " Files";
            if (!Directory.Exists(documentsPath))
            {
                Directory.CreateDirectory(documentsPath);
            }

            // The trailing separator is appended only after the existence check, so later names
            // such as the log files can be built by plain string concatenation.
            documentsPath = documentsPath + Path.DirectorySeparatorChar;
            
            // The name carries a year, month, day, hour, minute and second stamp with two-digit
            // fields from make2Digits, so each start writes a new log file unless two starts fall
            // within the same second.
            logFileName = documentsPath + "BellaRia_log_" + DateTime.Now.Year + make2Digits(DateTime.Now.Month) + make2Digits(DateTime.Now.Day) +  make2Digits(DateTime.Now.Hour) + make2Digits(DateTime.Now.Minute)+ make2Digits(DateTime.Now.Second) +".txt";
            // Fixed name; WriteCreateLog replaces this file's whole content on every call.
            createLogFileName = documentsPath + "BellaRia_CreateLog.txt";

            //MODELS
            simDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // On a fresh install the folder is created. Otherwise leftover .pln and .hdf files
            // from an earlier run are deleted from it.
            configPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + "MELBETRA_SI" + Path.DirectorySeparatorChar + "BellaRia" + configDirSuffix;
            if (!Directory.Exists(configPath))
            {
                Directory.CreateDirectory(configPath);
            }
            else
            {
                DirectoryInfo dinfo = new DirectoryInfo(configPath);
                foreach (FileInfo file in dinfo.GetFiles("*.pln"))
                {
                    // Each deletion is tried on its own and any failure is ignored, so a locked
                    // file stops neither the remaining deletions nor startup.
                    try
                    {
                        file.Delete();
                    }
                    catch
                    {
                    }
                }

                foreach (FileInfo file in dinfo.GetFiles("*.hdf"))
                {
                    try
                    {
                        file.Delete();
                    }
                    catch
                    {
                    }
                }
            }

            // A relative path, so the bundled ICAO database and the default aircraft catalogs are
            // looked up in the Default folder under the working directory.
            modelDatabasePath = "Default";
            configFile = Path.Combine(configPath, "BellaRia_DefaultProfile.xml");

            //icao database
            icaoFile = Path.Combine(modelDatabasePath, "BellaRia_ICAO_DB.XML");

            //transponder database
            icao24DbFile = Path.Combine(documentsPath, "BellaRia_TRANSPONDER_DB.XML");

            //moving model database
            offlineModelsFile = Path.Combine(documentsPath, "BellaRia_OFFLINE_MODELS_DB.XML");

            // The SQLite database sits in configPath. It is copied from the bundled Default folder
            // only when absent, so an existing database and its contents are kept across starts.
            dataBaseFile = Path.Combine(configPath, "LLTX_Database.sqlite");

            if (!File.Exists(dataBaseFile))
            {
                File.Copy(Path.Combine(Path.Combine(System.IO.Directory.GetCurrentDirectory(), "Default"), "LLTX_Database.sqlite"), dataBaseFile);
            }

            // An exception from opening the database is logged and swallowed. The instance is
            // still created, but rwDB and routeDB can stay null.
            try
            {
                OpenDataBase(dataBaseFile);
            }
            catch (Exception e)
            {
                logIt("Database file error: " + e.Message);
            }
        }

        /// <summary>
        /// Lazy creation on first access: the first read runs all of the constructor's folder, file
        /// and database work, and later reads return the same object.
        /// </summary>
        public static Definitions Instance
        {
            get
            {
                if (instance == null)
                    instance = new Definitions();  
                return instance;
            }
        }

        public static int dbversion = 10;
        public static string simName = "P3D";
        /// <summary>
        /// Appended to both the documents and local data folder names, which keeps this edition's
        /// files apart from others.
        /// </summary>
        public static string configDirSuffix = "_P3D";

        public string logFileName;
        public string createLogFileName;
        public string documentsPath;
        public string simDocumentsPath;
        public System.Globalization.CultureInfo culture;
        public System.Globalization.NumberFormatInfo numberFormat;

        public string defaultPath;

        //AI Model Database
        public AiModelDatabase aiDB;

        //AI Default Model Assignments
        public DefaultAcModels defaultDb;

        //Custom moving models
        public OfflineModelDB offlineDB;

        //icao database
        public IcaoAssignmentDatabase icaoDB;

        //transponder database
        public Icao24AssignmentDatabase transponderDB;

        //runwayInformationDatabase
        private SQLiteConnection m_dbConnection; 
        /// <summary>
        /// Both handlers share the single connection opened in OpenDataBase, and CloseDatabase
        /// closes it under both of them.
        /// </summary>
        public RunwayInformationDbHandler rwDB;
        public RoutingDbHandler routeDB;

        //logging
        public static bool logCreates = false; //creation, deletion, positioning
        public static bool logCollisions = false; //collision detection results
        public static bool logDataStream = false; //log streaming data or iterations
        public static bool logAiPlans = false; //modified flightplans of ai
        /// <summary>
        /// When true, logIt writes to the console; when false, it appends to logFileName.
        /// </summary>
        private static bool LogToConsole = false; //false for console output
        public static bool logRoutes = false; //router database handling

        //keep some information from the sim available
        public double qnh = 1013.0; //from sim
        public double GeFollowAltitude;
        /// <summary>
        /// Shared random source for every random model pick in this class.
        /// </summary>
        private Random rnd = new Random();

        public static int maxWpsInFlightplan = 800;

        public static string DEFAULT_PILOT_CAM = "001: Main view";
        public List<string> AircraftCameras = new List<string>();

        //Models file
        public static int CUSTOM_MODELS = 0;
        /// <summary>
        /// Catalog type codes compared with AiModelsType in ReadAircraftDatabase to choose which
        /// aircraft catalog file to load.
        /// </summary>
        public static int MT6_MODELS = 1;
        public static int UT2_MODELS = 2;
        public static int WOAI_MODELS = 3;
        public static int UTLIVE_MODELS = 4;
        public static int BVAI_MODELS = 5;
        public static int FLAI_MODELS = 6;
        public static int AIGAIM_MODELS = 7;
        public static double gInFtPerSec = 29.52756;

        public static char CsvChar = ';';

        public static int NetworkTimeout = 60;
        /// <summary>
        /// Nautical mile conversions. For example, GetVirtualHelipadsInRange divides a distance in
        /// feet by NmInFeet, so 12152 ft / 6076.12 ≈ 2.0 nm.
        /// </summary>
        public static double NmInFeet = 6076.12;
        public static double NmInMeters = 1852;
        public static double FeetInMeters = 0.3048;
        /// <summary>
        /// Derived from FeetInMeters: 1 / 0.3048 ≈ 3.2808 feet per meter.
        /// </summary>
        public static double MetersInFeet = 1 / FeetInMeters;
        public static double FeetPerSecondInKnots = 0.592484;
        /// <summary>
        /// Example: 250 kt × 1.6878092 ≈ 422 ft/s. FeetPerSecondInKnots is the reciprocal, 1 /
        /// 1.6878092 ≈ 0.592484.
        /// </summary>
        public static double KnotsInFeetPerSecond = 1.6878092;

        /// <summary>
        /// Static shared instances, so any change to their fields is seen everywhere they are used.
        /// </summary>
        public static AirlineCode privCode = new AirlineCode("PRIV", "H", "Private");
        public static AirlineCode milCode = new AirlineCode("ZULU", "Z", "Military");
        public static string defaultChaserModel = "Melbetra Helicopter Chaser";

        /// <summary>
        /// Creates an empty SQLite file when none exists, opens one connection, and hands that
        /// connection to both the runway and the routing handlers.
        /// </summary>
        public void OpenDataBase(string databaseFile)
        {
            if (!File.Exists(databaseFile))
            {
                SQLiteConnection.CreateFile(databaseFile);
            }
            // In the System.Data.SQLite connection string, Version=3 selects the SQLite 3 file
            // format.
            m_dbConnection = new SQLiteConnection("Data Source=" + databaseFile + ";Version=3;");
            m_dbConnection.Open();
            
            rwDB = new RunwayInformationDbHandler(m_dbConnection);
            routeDB = new RoutingDbHandler(m_dbConnection);

        }

        /// <summary>
        /// The null check covers the case where the constructor's open failed before the connection
        /// was assigned.
        /// </summary>
        public void CloseDatabase()
        {
            if (m_dbConnection != null)
            {
                m_dbConnection.Close();
            }
        }

        //General settings

        public OPERATION_MODE mode
        {
            get
            {
                // This property, like most below, forwards to the parameters object. Its value is
                // therefore saved by WriteXML and replaced when ReadXML deserializes a new
                // Parameters instance.
                return parameters.mode;
            }
            set
            {
                parameters.mode = value;
            }
        }

        public bool UseSimHeliFlightModel
        {
            get
            {
                return parameters.useSimHeliFlightModel;
            }
            set
            {
            }
        }

        public bool Autostart
        {
            get
            {
                return parameters.autoStart;
            }
            set
            {
                parameters.autoStart = value;
            }
        }
        
        //models database
        public int AiModelsType
        {
            // Holds one of the *_MODELS codes. ReadAircraftDatabase reads it to pick the catalog
            // file, so a change takes effect at the next ReadAircraftDatabase call.
            get
            {
                return parameters.aiModelsType;
            }
            set
            {
                parameters.aiModelsType = value;
            }

        }
        
        public bool RemoveDefault
        {
            get
            {
                return parameters.removeDefault;
            }
            set
            {
                parameters.removeDefault = value;
            }

        }

        public string OpenSkyUrl
        {
            get
            {
                return parameters.openSkyUrl;
            }
            set
            {
                parameters.openSkyUrl = value;
            }

        }

        public string RealTrafficUrl
        {
            get
            {
                return parameters.realTrafficUrl;
            }
            set
            {
                parameters.realTrafficUrl = value;
            }

        }


        /// <summary>
        /// Unlike most settings here, these auto-properties are not stored in parameters, so
        /// WriteXML does not persist them.
        /// </summary>
        public string FlightAwareUser { get; set; }
        public string FlightAwareApiKey { get; set; }

        /// <summary>
        /// Backed by the qnh field rather than parameters, so the value is runtime-only and starts
        /// at 1013.0 on each run.
        /// </summary>
        public double QNH
        {
            get
            {
                return qnh;
            }
            set
            {
                qnh = value;
            }
        }
        public bool SuspendRefresh
        {
            get
            {
                return parameters.suspendRefresh;
            }
            set
            {
                parameters.suspendRefresh = value;
            }
        }

        /// <summary>
        /// Standard-atmosphere pressure altitude in feet from the current QNH in hPa. QNH 1013.25
        /// gives 0, the 1013.0 start value gives about 6.8 ft, and 1003.25 gives about 274 ft.
        /// </summary>
        public double GetPressureAltCorrectionQnh()
        {
            // Reads through Instance rather than this, which is the same object once the singleton
            // exists.
            return (1.0 - Math.Pow(Instance.QNH / 1013.25, 0.190284)) * 145366.45;
        }

        public double LowerAltitudeRange
        {
            get
            {
                return parameters.lowerAltitudeRange;
            }
            set
            {
                parameters.lowerAltitudeRange = value;
            }


        }

        public bool LowerAltitudeLimit
        {
            get
            {
                return parameters.lowerAltitudeLimit;
            }
            set
            {
                parameters.lowerAltitudeLimit = value;
            }


        }

        public ROUTING_TYPE RouteType
        {
            get
            {
                return parameters.routeType;
            }
            set
            {
                parameters.routeType = value;
            }
        }

        public bool AutoAdjustRange
        {
            get
            {
                return parameters.autoAdjustRange;
            }

            set
            {
                parameters.autoAdjustRange = value;
            }
        }
        public string AdsbExUrl
        {
            get
            {
                return parameters.adsbExUrl;
            }
            set
            {

                parameters.adsbExUrl = value;
            }
        }
        public string FlightAwareUrl
        {
            get
            {
                return parameters.flightAwareUrl;
            }
            set
            {
                parameters.flightAwareUrl = value;
            }
        }

        public double FlightAwareFeeClass2
        {
            get
            {
                return parameters.flightAwareFeeClass2;
            }
            set
            {
                parameters.flightAwareFeeClass2 = value;
            }
        }
        public double FlightAwareFeeClass3
        {
            get
            {
                return parameters.flightAwareFeeClass3;
            }
            set
            {
                parameters.flightAwareFeeClass3 = value;
            }
        }

        public double AutoSpotMinutes
        {
            get
            {
                return parameters.autoSpotMinutes;
            }

            set
            {
                parameters.autoSpotMinutes = value;
            }
        }

        public bool AutoSpotPreferLanding
        {
            get
            {
                return parameters.autoSpotPreferLanding;
            }
            set
            {
                parameters.autoSpotPreferLanding = value;
            }
        }

        public bool AutoSpotPreferTakeoff
        {
            get
            {
                return parameters.autoSpotPreferTakeoff;
            }
            set
            {
                parameters.autoSpotPreferTakeoff = value;
            }
        }
        public bool AutoSpotIncludeTaxi
        {
            get
            {
                return parameters.autoSpotIncludeTaxi;
            }
            set
            {
                parameters.autoSpotIncludeTaxi = value;
            }
        }

        public string DefaultAirliner
        {
            get
            {
                return parameters.defaultAirliner;
            }
            set
            {
                parameters.defaultAirliner = value;
            }
        }
        public string DefaultProp
        {
            get
            {
                return parameters.defaultProp;
            }
            set
            {
                parameters.defaultProp = value;
            }
        }

        public string DefaultGA
        {
            get
            {
                return parameters.defaultGA;
            }
            set
            {
                parameters.defaultGA = value;
            }
        }

        public string DefaultHelo
        {
            get
            {
                return parameters.defaultHelo;
            }
            set
            {
                parameters.defaultHelo = value;
            }
        }

        public string DefaultTwin
        {
            get
            {
                return parameters.defaultTwin;
            }
            set
            {
                parameters.defaultTwin = value;
            }
        }

        public string DefaultRegional
        {
            get
            {
                return parameters.defaultRegional;
            }
            set
            {
                parameters.defaultRegional = value;
            }
        }

        public string DefaultBusiJet
        {
            get
            {
                return parameters.defaultBusiJet;
            }
            set
            {
                parameters.defaultBusiJet = value;
            }
        }

        public bool AddStaticAircraft
        {
            get
            {
                return parameters.addStaticAircraft;
            }
           set
            {
                parameters.addStaticAircraft = value;
            }

        }

        public int staticAircraftPercentage
        {
            get
            {
                return parameters.staticAircraftPercentage;
            }
            set
            {
                parameters.staticAircraftPercentage = value;
            }
        }

        /// <summary>
        /// The writer opens with append false, so each call replaces the whole create log with the
        /// given lines, one per line.
        /// </summary>
        internal void WriteCreateLog(List<string> createdAi)
        {
            using (StreamWriter writer = new StreamWriter(createLogFileName, false))
            {
                foreach (string text in createdAi)
                {
                    writer.WriteLine(text);
                }
            }
        }
        public bool StaticByGateCodes
        {
            get
            {
                return parameters.staticByGateCodes;
            }
            set
            {
                parameters.staticByGateCodes = value;
            }
        }
        public bool AutoRefreshWeather
        {
            get
            {
                return parameters.autoRefreshWeather;
            }
            set
            {
                parameters.autoRefreshWeather = value;
            }
        }
        public bool AutoRefreshTime
        {
            get
            {
                return parameters.autoRefreshTime;
            }
            set
            {
                parameters.autoRefreshTime = value;
            }
        }

        public bool LltxIsNetworked
        {
            get
            {
                return parameters.lltxIsNetworked;
            }
            set
            {
                parameters.lltxIsNetworked = value;
            }
        }

        public bool UseLongAirlineNames
        {
            get 
            { 
                return parameters.useLongAirlineNames; 
            }
            set 
            { 
                parameters.useLongAirlineNames = value;
            }
        }

        public bool AddFlightInfo
        {
            get
            {
                return parameters.addFlightInfo;
            }
            set
            {
                parameters.addFlightInfo = value;
            }
        }


        public bool AllowArtificialAi
        {
            get
            {
                return parameters.allowArtificialAi;
            }
            set
            {
                parameters.allowArtificialAi = value;
            }
        }

        public double ParkingTime
        {
            get 
            { 
                return parameters.parkingTime;
            }
            set 
            {
                parameters.parkingTime = value; 
            }
        }


        
        public string LltxRemotePath
        {
            get
            {
                return parameters.lltxRemotePath;
            }
            set
            {
                parameters.lltxRemotePath = value;
            }

        }

        public string LltxLocalPath
        {
            get
            {
                return parameters.lltxLocalPath;
            }
            set
            {
                parameters.lltxLocalPath = value;
            }

        }


        public bool GeIsNetworked
        {
            get
            {
                return parameters.geIsNetworked;
            }
            set
            {
                parameters.geIsNetworked = value;
            }
        }

        public string GeRemotePath
        {
            get
            {
                return parameters.geRemotePath;
            }
            set
            {
                parameters.geRemotePath = value;
            }

        }

        public string GeLivePath
        {
            get
            {
                // An empty stored path is replaced by documentsPath on first read and kept in
                // parameters, so the next WriteXML saves it.
                if (parameters.geLivePath.Length == 0)
                {
                    parameters.geLivePath = Definitions.Instance.documentsPath;
                }
                return parameters.geLivePath;
            }
            set
            {
                parameters.geLivePath = value;
            }

        }

        public int GeLiveInterval
        {
            get
            {
                return parameters.geLiveInterval;
            }
            set
            {
                parameters.geLiveInterval = value;
            }
        }



        public bool GeAutoStart
        {
            get
            {
                return parameters.geAutoStart;
            }

            set
            {
                parameters.geAutoStart = value;
            }

        }

        public bool GeLiveShowUser
        {
            get
            {
                return parameters.geLiveShowUser;
            }
            set
            {
                parameters.geLiveShowUser = value;
            }
        }

        public bool GeOfflineTraffic
        {
            get
            {
                return parameters.geOfflineTraffic;
            }
            set
            {
                parameters.geOfflineTraffic = value;
            }
        }

        public bool GeFollowUser
        {
            get
            {
                return parameters.geFollowUser;
            }
            set
            {
                parameters.geFollowUser = value;
            }

        }

        public bool GeLiveShowRoutes
        {
            get
            {
                return parameters.geLiveShowRoutes;
            }
            set
            {
                parameters.geLiveShowRoutes = value;
            }

        }

        public bool GeLiveShowAllRoutes
        {
            get
            {
                return parameters.geLiveShowAllRoutes;
            }
            set
            {
                parameters.geLiveShowAllRoutes = value;
            }

        }


        public int GeRouteTimelength
        {
            get
            {
                return parameters.geRouteTimelength;
            }
            set
            {
                parameters.geRouteTimelength = value;
            }

        }

        /// <summary>
        /// A plain field outside parameters, so it is not saved with the profile and resets to
        /// false on each run.
        /// </summary>
        public bool GeLiveShowTaxiMaps = false;



        public int DampeningFactor
        {
            get
            {
                return parameters.dampeningFactor;
            }
            set
            {
                parameters.dampeningFactor = value;
            }

        }

        public int ForwardAccuracy
        {
            get
            {
                return parameters.forwardAccuracy;
            }
            set
            {
                parameters.forwardAccuracy = value;
            }

        }

        public int SidewaysAccuracy
        {
            get
            {
                return parameters.sidewaysAccuracy;
            }
            set
            {
                parameters.sidewaysAccuracy = value;
            }

        }

        public int VerticalAccuracy
        {
            get
            {
                return parameters.verticalAccuracy;
            }
            set
            {
                parameters.verticalAccuracy = value;
            }

        }

        public DATASOURCE Datasource
        {
            get
            {
                return parameters.datasource;
            }
            set
            {
                parameters.datasource = value;
            }

        }

        /// <summary>
        /// Picks a model title for the aircraft in tiers and stops at the first tier that yields a
        /// candidate: type only for an unknown airline, then type plus airline, airline only, type
        /// only, the default assignment list for the type, and finally a generic model chosen by
        /// altitude and speed. Within a tier the candidate is chosen at random, and range and
        /// runway length come from the matching ICAO aircraft code when one exists.
        /// </summary>
        public void GetModelFromDatabase(AiAircraft aicft)
        {
            // These start values remain when no ICAO aircraft code matches the chosen type. The GA
            // and plain airliner cases at the end also keep them.
            aicft.isDefaultModel = false;
            aicft.range = 2000;
            aicft.runwayLength = 5000;

            List<AiScore> scoreList = new List<AiScore>();
            // With no catalog loaded, every catalog tier is skipped and only the default
            // assignments and the generic fallback decide.
            if (aiDB != null)
            {
                // GetAirlineForFlight returns the airline "N/A" when no airline prefix matches.
                // Such aircraft are matched by type alone, and only when artificial AI is allowed.
                if (aicft.airline.ICAO.Equals("N/A") && AllowArtificialAi && aicft.displayedType != null)
                {
                    foreach (AiModel model in aiDB.models)
                    {
                        // Type mappings are compared with the upper-cased type, so only upper-case
                        // catalog entries can match. Models that IsModelOK rejects are skipped.
                        if (model.typeMappings.Contains(aicft.displayedType.ToUpper()) && aiDB.IsModelOK(model))
                        {
                            AiScore score = new AiScore(model.modelName, model.atcAirline, model.IsCargoPlane);
                            score.modelName = model.modelName;
                            score.airline = model.atcAirline;
                            // The model's first type mapping becomes the displayed type. For
                            // example, a model mapped as "B738;B737" shows B738 even when it was
                            // matched on B737.
                            score.icao = model.typeMappings[0];

                            scoreList.Add(score);
                        }
                    }

                    if (scoreList.Count > 0)
                    {
                        // Uniform pick among all candidates; with three matches, each has a
                        // one-in-three chance.
                        int index = rnd.Next(scoreList.Count);

                        foreach (AircraftCode ap in Instance.icaoDB.AircraftCodes)
                        {
                            if (ap.ICAO.ToUpper().Equals(scoreList[index].icao))
                            {
                                // Range is set to half the ICAO code's listed range, and runway
                                // length is copied unchanged; the first code whose upper-cased
                                // ICAO matches is used.
                                aicft.range = ap.Range / 2;
                                aicft.runwayLength = ap.RunwayLength;
                                break;
                            }
                        }
                        aicft.title = scoreList[index].modelName;
                        aicft.atcAirline = scoreList[index].airline;

                        aicft.displayedType = scoreList[index].icao;
                        aicft.isCargoPlane = scoreList[index].isCargo;
                        return;
                    }
                }
                else
                {
                    // first check if type-matching is possible
                    if (aicft.displayedType != null)
                    {
                        // Strict match: the model must carry both the flight's type and the
                        // flight's airline code, with the airline compared case-sensitively.
                        foreach (AiModel model in aiDB.models)
                        {
                            if (model.typeMappings.Contains(aicft.displayedType.ToUpper())
                                && model.airlineMapping.Equals(aicft.airline.ICAO)
                                && aiDB.IsModelOK(model))
                            {
                                AiScore score = new AiScore(model.modelName, model.atcAirline, model.IsCargoPlane);
                                // In this tier the displayed type keeps the flight's own type,
                                // upper-cased, rather than the model's first mapping.
                                score.icao = aicft.displayedType.ToUpper();

                                scoreList.Add(score);
                            }
                        }
                        if (scoreList.Count > 0)
                        {
                            int index = rnd.Next(scoreList.Count);
                            aicft.title = scoreList[index].modelName;
                            aicft.atcAirline = scoreList[index].airline;
                            aicft.displayedType = scoreList[index].icao;
                            aicft.isCargoPlane = scoreList[index].isCargo;

                            foreach (AircraftCode ap in Instance.icaoDB.AircraftCodes)
                            {
                                if (ap.ICAO.ToUpper().Equals(scoreList[index].icao))
                                {
                                    aicft.range = ap.Range / 2;
                                    aicft.runwayLength = ap.RunwayLength;
                                    break;
                                }
                            }
                            return;
                        }
                    }


                    // if not, then match at least airline
                    if (AllowArtificialAi)
                    {
                        if (logCreates)
                        {
                            logIt("No regular AC found, " + aicft.airline.ICAO);
                        }
                        // Airline-only tier: any model of the airline qualifies, whatever its
                        // type. A model with no type mappings keeps the icao that the AiScore
                        // constructor sets.
                        foreach (AiModel model in aiDB.models)
                        {

                            if (model.airlineMapping.Equals(aicft.airline.ICAO) && aiDB.IsModelOK(model))
                            {
                                AiScore score = new AiScore(model.modelName, model.atcAirline, model.IsCargoPlane);
                                if (model.typeMappings.Count > 0)
                                {
                                    score.icao = model.typeMappings[0];
                                }

                                scoreList.Add(score);
                            }
                        }

                        if (scoreList.Count > 0)
                        {
                            int index = rnd.Next(scoreList.Count);
                            foreach (AircraftCode ap in Instance.icaoDB.AircraftCodes)
                            {
                                if (ap.ICAO.ToUpper().Equals(scoreList[index].icao))
                                {
                                    aicft.range = ap.Range / 2;
                                    aicft.runwayLength = ap.RunwayLength;
                                    break;
                                }
                            }
                            aicft.title = scoreList[index].modelName;
                            aicft.atcAirline = scoreList[index].airline;
                            aicft.displayedType = scoreList[index].icao;
                            aicft.isCargoPlane = scoreList[index].isCargo;
                            if (logCreates)
                            {
                                logIt("returned " + aicft.title);
                            }
                            return;
                        }
                    }
                }
            }

            //still nothing after db checks, try addon livery otherwise
            if (AllowArtificialAi && aicft.displayedType != null && aiDB != null)
            {
                // Type-only search across all airlines. scoreList is empty on arrival here,
                // because every earlier tier that filled it has already returned.
                if (logCreates)
                {
                    logIt("No alternative AC found, " + aicft.airline.ICAO);
                }
                foreach (AiModel model in aiDB.models)
                {
                    if (model.typeMappings.Contains(aicft.displayedType.ToUpper()) && aiDB.IsModelOK(model))
                    {
                        AiScore score = new AiScore(model.modelName, model.atcAirline, model.IsCargoPlane);
                        if (model.typeMappings.Count > 0)
                        {
                            score.icao = model.typeMappings[0];
                        }
                        scoreList.Add(score);
                    }

                }

                if (scoreList.Count > 0)
                {
                    int index = rnd.Next(scoreList.Count);

                    foreach (AircraftCode ap in Instance.icaoDB.AircraftCodes)
                    {
                        if (ap.ICAO.ToUpper().Equals(scoreList[index].icao))
                        {
                            aicft.range = ap.Range / 2;
                            aicft.runwayLength = ap.RunwayLength;
                            break;
                        }
                    }
                    aicft.title = scoreList[index].modelName;
                    aicft.atcAirline = scoreList[index].airline;
                    aicft.displayedType = scoreList[index].icao;
                    aicft.isCargoPlane = scoreList[index].isCargo;
                    if (logCreates)
                    {
                        logIt("returned " + aicft.title);
                    }
                    return;
                }
            }


            // Every catalog tier came up empty, so from here on the aircraft is marked as using a
            // default model.
            if (logCreates)
            {
                logIt("Default");
            }
            

            //Use default aircraft here
            aicft.isDefaultModel = true;
            if (aicft.displayedType != null)
            {
                // Default assignments are matched on type ignoring case. The first match wins, and
                // its range and runway length come from the ICAO codes in the same way as above.
                foreach (DefaultModelAssignment assignment in defaultDb.modelList)
                {
                    if (assignment.ICAO.ToUpper().Equals(aicft.displayedType.ToUpper()))
                    {
                        aicft.title = assignment.defaultModel;
                        foreach (AircraftCode code in icaoDB.AircraftCodes)
                        {
                            if (code.ICAO.ToUpper().Equals(assignment.ICAO.ToUpper()))
                            {
                                aicft.range = code.Range / 2;
                                aicft.runwayLength = code.RunwayLength;
                                break;
                            }
                        }
                        return;
                    }
                }
            }

            //Use LLTXDefault Model

            aicft.displayedType = "DEF";
            // Generic fallback, checked in order: a next waypoint above 25000 ft gives the
            // airliner with range 2000 and runway 6000; a ground speed below 130 kt gives GA;
            // above 10000 ft and below 350 kt gives the prop with range 500 and runway 5000;
            // anything else gives the airliner. For example, 8000 ft at 250 kt gives the airliner,
            // keeping range 2000 and runway 5000.
            if (aicft.nextWaypoint.Altitude > 25000.0)
            {
                aicft.title = DefaultAirliner;
                aicft.range = 2000;
                aicft.runwayLength = 6000;
            }
            else if (aicft.startLoc.GroundSpeed < 130.0)
            {
                aicft.title = DefaultGA;
            }
            else if (aicft.nextWaypoint.Altitude > 10000.0 && aicft.startLoc.GroundSpeed < 350.0)
            {
                aicft.title = DefaultProp;
                aicft.range = 500;
                aicft.runwayLength = 5000;
            }
            else
            {
                aicft.title = DefaultAirliner;

            }
            
        

        }

        /// <summary>
        /// Adds the title once and rewrites the aircraft catalog file at once; a title already
        /// listed writes nothing. AddModelToDataBase clears the mark when it appends a new model
        /// with that name.
        /// </summary>
        public void SetModelAsBroken(string title)
        {
            if (aiDB.brokenModels == null)
            {
                aiDB.brokenModels = new List<string>();
            }
            if (!aiDB.brokenModels.Contains(title))
            {
                aiDB.brokenModels.Add(title);
                WriteAircraftDatabase();
            }

        }

        /// <summary>
        /// Returns a random catalog model whose airline mapping equals the code exactly,
        /// case-sensitive, and which IsModelOK accepts, or null when there is none.
        /// </summary>
        public AiModel GetRandomModelForAirline(string airline)
        {
            List<AiModel> list = new List<AiModel>();
            foreach (AiModel model in aiDB.models)
            {
                if (model.airlineMapping.Equals(airline) && aiDB.IsModelOK(model))
                {
                    list.Add(model);
                }
            }
            if (list.Count > 0)
            {

                return list[rnd.Next(list.Count)];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Uses the same speed and altitude thresholds as the end of GetModelFromDatabase but
        /// without the 25000 ft tier, so speed is tested first. For example, 30000 ft at 120 kt
        /// returns GA here, whereas GetModelFromDatabase would choose the airliner.
        /// </summary>
        public string GetDefaultModel(double altitude, double groundSpeed)
        {
            if (groundSpeed < 130)
            {
                return DefaultGA;
            }
            else if (altitude > 10000 && groundSpeed < 350)
            {
                return DefaultProp;
            }
            else
            {
                return DefaultAirliner;
            }

        }


        /// <summary>
        /// Empties only the model list; brokenModels and the rest of the catalog object stay.
        /// Nothing reaches disk until WriteAircraftDatabase runs.
        /// </summary>
        public void ClearDatabase()
        {
            if (aiDB != null)
            {
                aiDB.models = new List<AiModel>();
            }
        }


        /// <summary>
        /// Updates the model with the same folder and model name, or appends a new one. typeMapping
        /// is a ';'-separated list: "B738;B737" becomes two mappings, and null gives an empty list.
        /// </summary>
        public void AddModelToDataBase(string folderName, string atcAirline, string uiVariation, string modelName, string typeMapping, string airlineMapping, string atcParkingTypes)
        {

            if (aiDB == null)
            {
                aiDB = new AiModelDatabase();
                aiDB.models = new List<AiModel>();

            }
            foreach (AiModel oldModel in aiDB.models)
            {
                if (oldModel.folderName.Equals(folderName) && oldModel.modelName.Equals(modelName))
                {
                    // An existing entry takes every field as given, including a null
                    // airlineMapping, and its broken mark is left unchanged.
                    oldModel.uiVariation = uiVariation;
                    oldModel.atcAirline = atcAirline;
                    oldModel.typeMappings = new List<string>();
                    if (typeMapping != null)
                    {
                        foreach (string type in typeMapping.Split(new char[] { ';' }))
                        {
                            oldModel.typeMappings.Add(type);

                        }
                    }

                    oldModel.airlineMapping = airlineMapping;
                    oldModel.atcParkingTypes = atcParkingTypes;
                    return;
                }

            }
            AiModel model = new AiModel(folderName, modelName, atcAirline, uiVariation, atcParkingTypes);
            model.typeMappings = new List<string>();
            if (typeMapping != null)
            {
                foreach (string type in typeMapping.Split(new char[] { ';' }))
                {
                    model.typeMappings.Add(type);
                }
            }
            // A null airlineMapping leaves whatever value the AiModel constructor set.
            if (airlineMapping != null)
            {
                model.airlineMapping = airlineMapping;
            }
            aiDB.models.Add(model);
            // Only a newly appended model clears a broken mark recorded under its name.
            if(aiDB.brokenModels != null && aiDB.brokenModels.Contains(model.modelName))
            {
                aiDB.brokenModels.Remove(model.modelName);

            }
        }


        /// <summary>
        /// Returns the airline whose ICAO code is the longest prefix of the flight number and is
        /// followed by a digit. For example, "ABC123" checked against the codes AB and ABC: AB
        /// fails because the next character is 'C', so ABC is returned.
        /// </summary>
        public AirlineCode GetAirlineForFlight(string flightNumber)
        {
            // A fresh unknown code is built on each call and is returned when nothing matches or
            // the flight number is null.
            AirlineCode airlineCode = new AirlineCode();
            airlineCode.ICAO = "N/A";   //Define Unknown Airline in Planecode quickly
            airlineCode.Name = "Unknown";
            if (flightNumber != null)
            {
                int match = 0;
                foreach (AirlineCode _airlineCode in Instance.icaoDB.AirlineCodes)
                {
                    // The prefix test ignores case, but the digit check reads the flight number's
                    // own character just after the prefix.
                    if (_airlineCode.ICAO != null && _airlineCode.ICAO.Length > 0 
                        && flightNumber.ToUpper().StartsWith(_airlineCode.ICAO.ToUpper()) 
                        && flightNumber.Length > _airlineCode.ICAO.Length
                        && IsDigit( flightNumber[_airlineCode.ICAO.Length] ) )
                    {
                        // When two codes have equal length, the earlier one in list order is kept,
                        // because only a longer code replaces the match.
                        if (match == 0 || _airlineCode.ICAO.Length > match)
                        {
                            match = _airlineCode.ICAO.Length;
                            airlineCode = _airlineCode;
                        }
                    }
                }
            }
            return airlineCode;
        }

        /// <summary>
        /// Accepts ASCII digits only, unlike char.IsDigit, which also accepts other Unicode decimal
        /// digits.
        /// </summary>
        private bool IsDigit(char test)
        {
            if (test >= '0' && test <= '9')
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Returns the code followed by a space and its description, so "ABCD" with the description
        /// "Sample Field" gives "ABCD Sample Field". Matching is case-sensitive, and an unknown or
        /// null code is returned unchanged.
        /// </summary>
        public string GetAirportForIcao(string icao)
        {
            if (icao != null)
            {
                foreach (AirportCode _airportCode in Instance.icaoDB.AirportCodes)
                {
                    if (_airportCode.icao != null && _airportCode.icao.Length > 0 && _airportCode.icao.Equals(icao))
                    {
                        return icao + " " + _airportCode.description;
                    }
                }
            }
            return icao;

        }

        /// <summary>
        /// Maps an IATA code to the ICAO code of the first airport that lists it. An entry without
        /// an ICAO code gives "", and an unknown code is returned as given.
        /// </summary>
        public string GetAirportForIata(string iata)
        {
            if (iata != null)
            {
                foreach (AirportCode _airportCode in Instance.icaoDB.AirportCodes)
                {
                    if (_airportCode.iata != null && _airportCode.iata.Length > 0 && _airportCode.iata.Equals(iata))
                    {
                        if(_airportCode.icao!= null)
                        {
                            return _airportCode.icao ;
                        }else
                        {
                            return "";
                        }
                    }
                }
            }
            
            
            return iata;

        }


        /// <summary>
        /// Wraps the type and model in a placeholder aircraft so that the same upsert logic
        /// applies.
        /// </summary>
        public void AddIcao24Assignment(string icao24, string type, string planeModel)
        {

            AiAircraft tempAi = new AiAircraft("", icao24, 0, planeModel, new GeoLocation(0, 0));
            tempAi.displayedType = type;

            AddIcao24Assignment(tempAi);
        }

        /// <summary>
        /// Upserts by transponder code, ignoring case; a null or empty code is ignored. An existing
        /// entry keeps the spelling of its stored code while its type and title are replaced. The
        /// change stays in memory until WriteXML saves the transponder database.
        /// </summary>
        public void AddIcao24Assignment(AiAircraft acft)
        {
            if (acft.icao24 == null || acft.icao24.Length == 0)
            {
                return;
            }
            foreach (Icao24Assignment assi in transponderDB.TransponderAssignments)
            {
                if (assi.icao24.ToUpper().Equals(acft.icao24.ToUpper()))
                {
                    assi.typeIcao = acft.displayedType;
                    assi.title = acft.title;
                    return;
                }
            }

            Icao24Assignment assignment = new Icao24Assignment();
            assignment.icao24 = acft.icao24;
            assignment.typeIcao = acft.displayedType;
            assignment.title = acft.title;
            transponderDB.TransponderAssignments.Add(assignment);
        }

        /// <summary>
        /// Returns the first entry whose code matches ignoring case, or null when none does.
        /// </summary>
        public Icao24Assignment GetModelForIcao24(string icao24Code)
        {
            foreach (Icao24Assignment assignment in transponderDB.TransponderAssignments)
            {
                if (assignment.icao24.ToUpper().Equals(icao24Code.ToUpper()))
                {
                    return assignment;
                }
            }
            return null;
        }


        public int MainRefreshClock
        {
            get { return parameters.mainRefreshClock; }
            set { parameters.mainRefreshClock = value; }
        }
        public string SimObjectsDir
        {
            get { return parameters.simObjectsDir; }
            set { parameters.simObjectsDir = value; }
        }
        public int RadarRange
        {
            get { return parameters.radarRange; }
            set { parameters.radarRange = value; }
        }
        public double AglLimit
        {
            get { return parameters.aglLimit; }
            set { parameters.aglLimit = value; }
        }
        public bool LiveTakeOff
        {
            get { return parameters.takeoff; }
            set { parameters.takeoff = value; }
        }
        public bool LiveTaxiIn
        {
            get { return parameters.taxiIn; }
            set { parameters.taxiIn = value; }
        }
        public bool ShowAiTraffic
        {
            get { return parameters.showAiTraffic; }
            set { parameters.showAiTraffic = value; }
        }
        public uint ShowAiTrafficPercentage
        {
            get { return parameters.showAiTrafficPercentage; }
            set { parameters.showAiTrafficPercentage = value; }
        }
        public double ShowAiTrafficThresholdAlt
        {
            get { return parameters.showAiTrafficThresholdAlt; }
            set { parameters.showAiTrafficThresholdAlt = value; }
        }
        public bool AddOfflineTraffic
        {
            get { return parameters.addOfflineTraffic; }
            set { parameters.addOfflineTraffic = value; }
        }
        public double OfflineTrafficPercent
        {
            get { return parameters.offlineTrafficPercent; }
            set { parameters.offlineTrafficPercent = value; }
        }
        public double OfflineTrafficPercentGA
        {
            get { return parameters.offlineTrafficPercentGA; }
            set { parameters.offlineTrafficPercentGA = value; }
        }
        public double OfflineTrafficPercentHelo
        {
            get { return parameters.offlineTrafficPercentHelo; }
            set { parameters.offlineTrafficPercentHelo = value; }
        }
        public double OfflineTrafficPercentMil
        {
            get { return parameters.offlineTrafficPercentMil; }
            set { parameters.offlineTrafficPercentMil = value; }
        }

        /// <summary>
        /// Lists unoccupied pads whose distance from refLoc, converted from feet to nautical miles,
        /// lies between minDist and rangeNm inclusive, leaving out pads whose icao equals except.
        /// For example, a pad 12152 ft away is 2.0 nm and is kept for minDist 1 and rangeNm 5.
        /// </summary>
        public List<Node> GetVirtualHelipadsInRange(GeoLocation refLoc, double minDist, double rangeNm, string except)
        {
            List<Node> list = new List<Node>();
            foreach (VirtualHelipad pad in offlineDB.virtualHelipads)
            {
                double dist = GeoCalc.distanceFeet(refLoc, pad.Node.Point) / NmInFeet;
                if (!pad.Node.Occupied && dist >= minDist && dist <= rangeNm )
                {
                    // A pad without an icao is never excluded, and a null except excludes nothing.
                    if (except == null || pad.icao == null || !pad.icao.Equals(except))
                    {
                        list.Add(pad.Node);
                    }
                }
            }
            return list;


        }

        /// <summary>
        /// Lists built by GetVirtualHelipadsInRange hold only unoccupied nodes when created, so a
        /// nonzero count here means pads in the list were taken since then.
        /// </summary>
        public int GetNumberOccupiedPads(List<Node> list)
        {
            int cnt = 0;
            foreach (Node node in list)
            {
                if (node.Occupied)
                {
                    cnt++;
                }
            }
            return cnt;


        }
        /// <summary>
        /// Clears the occupied and pad-created flags on every virtual pad, which makes all of them
        /// eligible for GetVirtualHelipadsInRange again.
        /// </summary>
        public void ResetVirtualHelipads()
        {
            foreach (VirtualHelipad pad in offlineDB.virtualHelipads)
            {
                pad.Node.Occupied = false;
                pad.Node.padObjectCreated = false;
            }
        }

        /// <summary>
        /// Ranks helicopters by ICAO prefix preference. The bucket with the longest matching prefix
        /// wins as a whole: four characters or more, then three, two and one. Models without a
        /// preference are used only when no prefix matches. For example, for ABCD a model
        /// preferring AB beats one preferring A, and one preferring ABCD beats both.
        /// </summary>
        public List<OfflineModel> GetHelicoptersByIcao(string icao)
        {
            List<List<OfflineModel>> fourLists = new List<List<OfflineModel>>();
            fourLists.Add(new List<OfflineModel>());
            fourLists.Add(new List<OfflineModel>());
            fourLists.Add(new List<OfflineModel>());
            fourLists.Add(new List<OfflineModel>());
            List<OfflineModel> genericList = new List<OfflineModel>();

            // StartsWith is called here with the culture-sensitive, case-sensitive default, so a
            // preference must match the code's case.
            foreach(OfflineModel mod in offlineDB.helicopters)
            {
                if(mod.icaoPreference == null || mod.icaoPreference.Length == 0)
                {
                    genericList.Add(mod);
                }else if (icao.StartsWith(mod.icaoPreference))
                {
                    if (mod.icaoPreference.Length >= 4)
                    {
                        fourLists[0].Add(mod);
                    }
                    if (mod.icaoPreference.Length == 3)
                    {
                        fourLists[1].Add(mod);
                    }
                    if (mod.icaoPreference.Length == 2)
                    {
                        fourLists[2].Add(mod);
                    }
                    if (mod.icaoPreference.Length == 1)
                    {
                        fourLists[3].Add(mod);
                    }

                }

            }
            // Buckets are scanned from the longest prefix down. The first non-empty bucket is
            // returned as it is, not merged with shorter ones or with the generic list.
            for(int i = 0; i < fourLists.Count; i++)
            {
                if (fourLists[i].Count > 0)
                {
                    return fourLists[i];
                }
            }

            // This list may be empty when no model matches and none is generic.
            return genericList;
        }

        /// <summary>
        /// Same prefix ranking as GetHelicoptersByIcao, applied to the military planes.
        /// </summary>
        public List<OfflineModel> GetMilitaryPlanesByIcao(string icao)
        {
            List<List<OfflineModel>> fourLists = new List<List<OfflineModel>>();
            fourLists.Add(new List<OfflineModel>());
            fourLists.Add(new List<OfflineModel>());
            fourLists.Add(new List<OfflineModel>());
            fourLists.Add(new List<OfflineModel>());
            List<OfflineModel> genericList = new List<OfflineModel>();

            foreach (OfflineModel mod in offlineDB.militaryplanes)
            {
                if (mod.icaoPreference == null || mod.icaoPreference.Length == 0)
                {
                    genericList.Add(mod);
                }
                else if (icao.StartsWith(mod.icaoPreference))
                {
                    if (mod.icaoPreference.Length >= 4)
                    {
                        fourLists[0].Add(mod);
                    }
                    if (mod.icaoPreference.Length == 3)
                    {
                        fourLists[1].Add(mod);
                    }
                    if (mod.icaoPreference.Length == 2)
                    {
                        fourLists[2].Add(mod);
                    }
                    if (mod.icaoPreference.Length == 1)
                    {
                        fourLists[3].Add(mod);
                    }

                }

            }
            for (int i = 0; i < fourLists.Count; i++)
            {
                if (fourLists[i].Count > 0)
                {
                    return fourLists[i];
                }
            }

            return genericList;
        }

        /// <summary>
        /// Same prefix ranking as GetHelicoptersByIcao, applied to the GA planes.
        /// </summary>
        public List<OfflineModel> GetGAPlanesByIcao(string icao)
        {
            List<List<OfflineModel>> fourLists = new List<List<OfflineModel>>();
            fourLists.Add(new List<OfflineModel>());
            fourLists.Add(new List<OfflineModel>());
            fourLists.Add(new List<OfflineModel>());
            fourLists.Add(new List<OfflineModel>());
            List<OfflineModel> genericList = new List<OfflineModel>();

            foreach (OfflineModel mod in offlineDB.gaplanes)
            {
                if (mod.icaoPreference == null || mod.icaoPreference.Length == 0)
                {
                    genericList.Add(mod);
                }
                else if (icao.StartsWith(mod.icaoPreference))
                {
                    if (mod.icaoPreference.Length >= 4)
                    {
                        fourLists[0].Add(mod);
                    }
                    if (mod.icaoPreference.Length == 3)
                    {
                        fourLists[1].Add(mod);
                    }
                    if (mod.icaoPreference.Length == 2)
                    {
                        fourLists[2].Add(mod);
                    }
                    if (mod.icaoPreference.Length == 1)
                    {
                        fourLists[3].Add(mod);
                    }

                }

            }
            for (int i = 0; i < fourLists.Count; i++)
            {
                if (fourLists[i].Count > 0)
                {
                    return fourLists[i];
                }
            }

            return genericList;
        }


        /// <summary>
        /// Saves the settings profile, the transponder database and the offline model database,
        /// each replacing its file. The ICAO and aircraft catalogs are saved only by their own
        /// write methods. transponderDB and offlineDB must already have been set by ReadXML.
        /// </summary>
        public void WriteXML()
        {

            XmlSerializer serializer = new XmlSerializer(typeof(Parameters));
            // The profile goes to configPath, while the transponder and offline databases go to
            // the documents folder.
            StreamWriter writer = new StreamWriter(configFile);
            serializer.Serialize(writer, parameters);
            writer.Close();

            //transponder database

            XmlSerializer serializer5 = new XmlSerializer(typeof(Icao24AssignmentDatabase));
            writer = new StreamWriter(icao24DbFile);
            serializer5.Serialize(writer, transponderDB);
            writer.Close();

            //ai moving model database
            XmlSerializer serializer6 = new XmlSerializer(typeof(OfflineModelDB));
            writer = new StreamWriter(offlineModelsFile);
            serializer6.Serialize(writer, offlineDB);
            writer.Close();

            //remove old plans and models
            
            if (LltxIsNetworked)
            {
                // When networked, leftover .pln and .hdf files in LltxLocalPath are deleted after
                // saving, and each failed deletion is ignored, as in the constructor.
                DirectoryInfo dinfo = new DirectoryInfo(LltxLocalPath);
                foreach (FileInfo file in dinfo.GetFiles("*.pln"))
                {
                    try
                    {
                        file.Delete();
                    }
                    catch
                    {
                    }
                }

                foreach (FileInfo file in dinfo.GetFiles("*.hdf"))
                {
                    try
                    {
                        file.Delete();
                    }
                    catch
                    {
                    }
                }
            }

        }


        /// <summary>
        /// Loads the settings, ICAO, transponder and offline model data, each from its file when
        /// present. A missing ICAO or transponder file gives an empty database, and a missing
        /// offline file gives a built-in model set. defaultDb is created fresh on every call.
        /// </summary>
        public void ReadXML()
        {
            // LIVE is set on the current parameters object. When a profile file exists,
            // deserialization replaces that object and the mode then comes from the file.
            parameters.mode = OPERATION_MODE.LIVE;

            if (System.IO.File.Exists(configFile))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Parameters));
                StreamReader reader = new StreamReader(configFile);
                parameters = (Parameters)serializer.Deserialize(reader);
                reader.Close();
            }

            // icaoFile lies under the relative Default folder, so this read depends on the working
            // directory.
            if (System.IO.File.Exists(icaoFile))
            {
                XmlSerializer serializer7 = new XmlSerializer(typeof(IcaoAssignmentDatabase));
                StreamReader reader7 = new StreamReader(icaoFile);
                icaoDB = (IcaoAssignmentDatabase)serializer7.Deserialize(reader7);
                reader7.Close();
 
            }
            // An empty database with three empty lists is built only when none has been loaded, so
            // later lookups loop over empty lists rather than meeting null.
            if (icaoDB == null)
            {
                icaoDB = new IcaoAssignmentDatabase();
                icaoDB.AircraftCodes = new List<AircraftCode>();
                icaoDB.AirlineCodes = new List<AirlineCode>();
                icaoDB.AirportCodes = new List<AirportCode>();
            }
            
            //transponder mapping
            if (System.IO.File.Exists(icao24DbFile))
            {
                XmlSerializer serializer8 = new XmlSerializer(typeof(Icao24AssignmentDatabase));
                StreamReader reader8 = new StreamReader(icao24DbFile);
                transponderDB = (Icao24AssignmentDatabase)serializer8.Deserialize(reader8);
                reader8.Close();
            }
            if (transponderDB == null)
            {
                transponderDB = new Icao24AssignmentDatabase();
                transponderDB.TransponderAssignments = new List<Icao24Assignment>();
            }
           

            //AI model mapping
            if (System.IO.File.Exists(offlineModelsFile))
            {
                XmlSerializer serializer9 = new XmlSerializer(typeof(OfflineModelDB));
                StreamReader reader9 = new StreamReader(offlineModelsFile);
                offlineDB = (OfflineModelDB)serializer9.Deserialize(reader9);
                reader9.Close();
            }
            // The built-in offline set is used when no offline model file has been loaded.
            // WriteXML saves it to offlineModelsFile, and later runs read it from there.
            if (offlineDB == null)
            {
                offlineDB = new OfflineModelDB();
                offlineDB.helicopters = new List<OfflineModel>();
                offlineDB.helicopters.Add(new OfflineModel("Bell 206B JetRanger", "B06", false));
                offlineDB.helicopters.Add(new OfflineModel("Bell 206B JetRanger Paint1", "B06", false));
                offlineDB.helicopters.Add(new OfflineModel("Bell 206B JetRanger Paint10", "B06", false));
                offlineDB.helicopters.Add(new OfflineModel("Bell 206B JetRanger Paint11", "B06", false));
                offlineDB.helicopters.Add(new OfflineModel("Bell 206B JetRanger Paint12", "B06", false));
                offlineDB.helicopters.Add(new OfflineModel("Bell 206B JetRanger Paint2", "B06", false));
                offlineDB.helicopters.Add(new OfflineModel("Bell 206B JetRanger Paint3", "B06", false));
                offlineDB.helicopters.Add(new OfflineModel("Bell 206B JetRanger Paint4", "B06", false));
                offlineDB.helicopters.Add(new OfflineModel("Bell 206B JetRanger Paint5", "B06", false));
                offlineDB.helicopters.Add(new OfflineModel("Bell 206B JetRanger Paint6", "B06", false));
                offlineDB.helicopters.Add(new OfflineModel("Bell 206B JetRanger Paint7", "B06", false));
                offlineDB.helicopters.Add(new OfflineModel("Bell 206B JetRanger Paint8", "B06", false));
                offlineDB.helicopters.Add(new OfflineModel("Bell 206B JetRanger Paint9", "B06", false));
                offlineDB.helicopters.Add(new OfflineModel("AgustaWestland EH101", "EH10", true));
                offlineDB.helicopters.Add(new OfflineModel("AgustaWestland EH101 1", "EH10", false));
                offlineDB.helicopters.Add(new OfflineModel("AgustaWestland EH101 10", "EH10", false));
                offlineDB.helicopters.Add(new OfflineModel("AgustaWestland EH101 11", "EH10", true));
                offlineDB.helicopters.Add(new OfflineModel("AgustaWestland EH101 12", "EH10", false));
                offlineDB.helicopters.Add(new OfflineModel("AgustaWestland EH101 2", "EH10", false));
                offlineDB.helicopters.Add(new OfflineModel("AgustaWestland EH101 3", "EH10", false));
                offlineDB.helicopters.Add(new OfflineModel("AgustaWestland EH101 4", "EH10", true));
                offlineDB.helicopters.Add(new OfflineModel("AgustaWestland EH101 5", "EH10", false));
                offlineDB.helicopters.Add(new OfflineModel("AgustaWestland EH101 6", "EH10", true));
                offlineDB.helicopters.Add(new OfflineModel("AgustaWestland EH101 7", "EH10", true));
                offlineDB.helicopters.Add(new OfflineModel("AgustaWestland EH101 8", "EH10", true));
                offlineDB.helicopters.Add(new OfflineModel("AgustaWestland EH101 9", "EH10", true));
                offlineDB.helicopters.Add(new OfflineModel("Robinson R22", "R22", false));
                offlineDB.helicopters.Add(new OfflineModel("Robinson R22 Paint1", "R22", false));
                offlineDB.helicopters.Add(new OfflineModel("Robinson R22 Paint2", "R22", false));

                offlineDB.militaryplanes = new List<OfflineModel>();
                offlineDB.militaryplanes.Add(new OfflineModel("FA-18 Hornet 10", "F18", true));
                offlineDB.militaryplanes.Add(new OfflineModel("FA-18 Hornet 11", "F18", true));
                offlineDB.militaryplanes.Add(new OfflineModel("FA-18 Hornet 12", "F18", true));
                offlineDB.militaryplanes.Add(new OfflineModel("FA-18 Hornet 13", "F18", true));
                offlineDB.militaryplanes.Add(new OfflineModel("FA-18 Hornet 6", "F18", true));
                offlineDB.militaryplanes.Add(new OfflineModel("FA-18 Hornet 7", "F18", true));
                offlineDB.militaryplanes.Add(new OfflineModel("FA-18 Hornet 8", "F18", true));
                offlineDB.militaryplanes.Add(new OfflineModel("FA-18 Hornet 9", "F18", true));

                offlineDB.gaplanes = new List<OfflineModel>();
                offlineDB.gaplanes.Add(new OfflineModel("Beech Baron 58", "BE58", false));
                offlineDB.gaplanes.Add(new OfflineModel("Beech Baron 58 Paint1", "BE58", false));
                offlineDB.gaplanes.Add(new OfflineModel("Beech Baron 58 Paint2", "BE58", false));
                offlineDB.gaplanes.Add(new OfflineModel("Beech Baron 58 Paint3", "BE58", false));
                offlineDB.gaplanes.Add(new OfflineModel("Beech Baron 58 w G1000", "BE58", false));
                offlineDB.gaplanes.Add(new OfflineModel("Beech King Air 350", "B300", false));
                offlineDB.gaplanes.Add(new OfflineModel("Beech King Air 350 Paint1", "B300", false));
                offlineDB.gaplanes.Add(new OfflineModel("Beech King Air 350 Paint2", "B300", false));
                offlineDB.gaplanes.Add(new OfflineModel("Beech King Air 350 Paint3", "B300", false));
                offlineDB.gaplanes.Add(new OfflineModel("Cessna Skyhawk 172SP", "C172", false));
                offlineDB.gaplanes.Add(new OfflineModel("Cessna Skyhawk 172SP G1000", "C172", false));
                offlineDB.gaplanes.Add(new OfflineModel("Cessna Skyhawk 172SP Paint1", "C172", false));
                offlineDB.gaplanes.Add(new OfflineModel("Cessna Skyhawk 172SP Paint2", "C172", false));
                offlineDB.gaplanes.Add(new OfflineModel("Cessna Skyhawk 172SP Paint3", "C172", false));
                offlineDB.gaplanes.Add(new OfflineModel("Cessna Skyhawk 172SP Paint4", "C172", false));
                offlineDB.gaplanes.Add(new OfflineModel("Cessna Grand Caravan", "C208", false));
                offlineDB.gaplanes.Add(new OfflineModel("Cessna Grand Caravan Paint1", "C208", false));
                offlineDB.gaplanes.Add(new OfflineModel("Cessna Grand Caravan Paint2", "C208", false));
                offlineDB.gaplanes.Add(new OfflineModel("Cessna Grand Caravan Paint3", "C208", false));
                offlineDB.gaplanes.Add(new OfflineModel("Mooney Bravo", "M20M", false));
                offlineDB.gaplanes.Add(new OfflineModel("Mooney Bravo Retro", "M20M", false));
                offlineDB.gaplanes.Add(new OfflineModel("Mooney Bravo With G1000", "M20M", false));
                offlineDB.gaplanes.Add(new OfflineModel("Piper Cherokee 180", "P28A", false));
                offlineDB.gaplanes.Add(new OfflineModel("Piper Cherokee 180 Paint1", "P28A", false));
                offlineDB.gaplanes.Add(new OfflineModel("Piper Cherokee 180 Paint2", "P28A", false));
            }

            // Fewer than two virtual pads, including none, resets the list to three built-in pads;
            // a loaded list of two or more is kept.
            if(offlineDB.virtualHelipads == null || offlineDB.virtualHelipads.Count < 2)
            {
                offlineDB.virtualHelipads = new List<VirtualHelipad>();
                VirtualHelipad vh = new VirtualHelipad();
                vh.icao = "EHTP";
                vh.latitude = 51.959372;
                vh.longitude = 4.0899278;
                vh.altitude = 0;
                vh.headingDegrees = 120;
                vh.isMilitary = false;
                // Only the first built-in pad sets showPadObject; the other two keep the
                // VirtualHelipad default.
                vh.showPadObject = true;
                offlineDB.virtualHelipads.Add(vh);
                vh = new VirtualHelipad();
                vh.icao = "NS01";
                vh.latitude = 52.200833;
                vh.longitude = 3.48733;
                vh.altitude = 147;
                vh.headingDegrees = 210;
                vh.isMilitary = false;
                offlineDB.virtualHelipads.Add(vh);
                vh = new VirtualHelipad();
                vh.icao = "NS02";
                vh.latitude = 61.214611;
                vh.longitude = 2.272951;
                vh.altitude = 116;
                vh.headingDegrees = 210;
                vh.isMilitary = false;
                offlineDB.virtualHelipads.Add(vh);
            }

            
            defaultDb = new DefaultAcModels();
        }
        /// <summary>
        /// Picks the catalog file name from AiModelsType and seeds the documents copy from the
        /// bundled Default folder when it is absent. It then loads that copy and offers to replace
        /// it when the bundled copy has a higher version.
        /// </summary>
        public void ReadAircraftDatabase()
        {
            // An AiModelsType outside the eight codes leaves aircraftFile as it was.
            if (AiModelsType == CUSTOM_MODELS)
            {
                aircraftFile = "BellaRia_Aircraft_DB_custom.xml";
            }
            if (AiModelsType == MT6_MODELS)
            {
                aircraftFile = "BellaRia_Aircraft_DB_MT6.xml";
            }
            if (AiModelsType == UT2_MODELS)
            {
                aircraftFile = "BellaRia_Aircraft_DB_UT2.xml";
            }
            if (AiModelsType == UTLIVE_MODELS)
            {
                aircraftFile = "BellaRia_Aircraft_DB_UTL.xml";
            }
            if (AiModelsType == WOAI_MODELS)
            {
                aircraftFile = "BellaRia_Aircraft_DB_WOAI.xml";
            }
            if (AiModelsType == BVAI_MODELS)
            {
                aircraftFile = "BellaRia_Aircraft_DB_BVAI.xml";
            }
            if (AiModelsType == FLAI_MODELS)
            {
                aircraftFile = "BellaRia_Aircraft_DB_FLAI.xml";
            }
            if (AiModelsType == AIGAIM_MODELS)
            {
                aircraftFile = "BellaRia_Aircraft_DB_AIGAIM.xml";
            }

            string documentsFile = Path.Combine(documentsPath, aircraftFile);

            // An existing local copy is never overwritten at this step, so local edits survive;
            // only the version check below can replace the file.
            if (!File.Exists(documentsFile) && File.Exists(Path.Combine(modelDatabasePath, aircraftFile)))
            {
                File.Copy(Path.Combine(modelDatabasePath, aircraftFile), Path.Combine(documentsPath, aircraftFile));
            }
            
            if (System.IO.File.Exists(documentsFile))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(AiModelDatabase));
                StreamReader reader = new StreamReader(Path.Combine(documentsPath, aircraftFile));
                aiDB = (AiModelDatabase)serializer.Deserialize(reader);
                reader.Close();

                string defaultDBFile = Path.Combine(modelDatabasePath, aircraftFile);
                if (System.IO.File.Exists(defaultDBFile))
                {
                    // The serializer from the local read is reused for the bundled copy, since
                    // both files hold the same type.
                    reader = new StreamReader(defaultDBFile);
                    AiModelDatabase newAiDB = (AiModelDatabase)serializer.Deserialize(reader);
                    reader.Close();

                    
                    // Versions are compared with >, so a bundled 12 against a local 11 prompts the
                    // user and equal versions do not. Declining keeps the local catalog, and the
                    // prompt appears again at the next load.
                    if(newAiDB.version > aiDB.version)
                    {
                        
                        if (System.Windows.Forms.MessageBox.Show("Your local aircraft database is deprecated. Update now?", "LLTX Database check", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == System.Windows.Forms.DialogResult.Yes)
                        {
                            // Overwrite true replaces the local file, discarding its local
                            // changes, and the catalog is then reloaded from the new copy.
                            File.Copy(Path.Combine(modelDatabasePath,aircraftFile), Path.Combine(documentsPath,aircraftFile), true);

                            serializer = new XmlSerializer(typeof(AiModelDatabase));
                            reader = new StreamReader(Path.Combine(documentsPath, aircraftFile));
                            aiDB = (AiModelDatabase)serializer.Deserialize(reader);
                            reader.Close();
                        }
                    }


                }

                
            } else
            {
                // With no catalog file at all, only the custom type gets an empty database. For
                // other types aiDB keeps its previous value, which is null on the first load, and
                // GetModelFromDatabase then falls back to default models.
                if(AiModelsType == CUSTOM_MODELS)
                {
                    aiDB = new AiModelDatabase();
                    aiDB.models = new List<AiModel>();
                }
            }
        }

        /// <summary>
        /// Replaces the catalog file in the documents folder with the in-memory aiDB, so
        /// aircraftFile must already be set.
        /// </summary>
        public void WriteAircraftDatabase()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(AiModelDatabase));
            StreamWriter writer = new StreamWriter(Path.Combine(documentsPath, aircraftFile));
            serializer.Serialize(writer, aiDB);
            writer.Close();

        }

        /// <summary>
        /// Writes icaoDB to icaoFile, which sits in the relative Default folder rather than in the
        /// documents folder.
        /// </summary>
        public void WriteIcaoDatabase()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(IcaoAssignmentDatabase));
            StreamWriter writer = new StreamWriter(icaoFile);
            serializer.Serialize(writer, icaoDB);
            writer.Close();
        }

        /// <summary>
        /// Each call opens the file in append mode and closes it again, so every line is written
        /// out before the call returns. The timestamp uses the current culture's date format,
        /// followed by a dot and the milliseconds.
        /// </summary>
        public void logIt(string s)
        {

            DateTime tempDate = DateTime.Now;

            if (LogToConsole)
            {
                Console.WriteLine(tempDate + "." + tempDate.Millisecond +" : "+ s);
            }
            else
            {
                using (System.IO.StreamWriter file = new System.IO.StreamWriter(logFileName, true))
                {
                    file.WriteLine(tempDate + "." + tempDate.Millisecond + " : " + s);
                }
            }
        }

        /// <summary>
        /// Only the in-memory parameters are reset; nothing reaches disk until WriteXML runs.
        /// </summary>
        public void RevertToDefault()
        {
            parameters.ResetDefaults();
        }

        /// <summary>
        /// Pads single digits with a leading zero, so 7 gives "07" and 12 gives "12". It is used
        /// for the version parts and the log file stamp.
        /// </summary>
        public static string make2Digits(int val)
        {
            string ret = ""+val;
            if (val < 10)
            {
                ret = "0" + ret;
            }
            //can't have more the 99 minutes / seconds / hours
            if (val >= 100)
            {
                ret = ret.Substring(ret.Length - 3);
            }
            return ret;
        }

        /// <summary>
        /// Returns the executable path of the first running process with the given name. If none is
        /// running, or reading its main module throws, a fixed default install path is returned
        /// instead.
        /// </summary>
        public string GetProcessPath( string name)
        {
            try
            {
                Process[] proc = Process.GetProcessesByName(name);
                if (proc.Length > 0)
                {
                    return proc[0].MainModule.FileName;
                }
            }
            catch
            {
            }
            //standard path display
            return @"C:\Program Files (x86)\Lockheed Martin\Prepar3D v2";
        }

        /// <summary>
        /// Exceptions from the process query are swallowed and reported as not running.
        /// </summary>
        public bool isProcessRunning(string name)
        {
            try
            {
                Process[] proc = Process.GetProcessesByName(name);
                if (proc.Length > 0)
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }



        /// <summary>
        /// Formats a latitude as hemisphere letter, whole degrees, whole minutes and seconds to two
        /// decimals; for example, 51.9594 gives N51° 57' 33.84".
        /// </summary>
        public string GetLatStr(double latitudeFar)
        {
            string retStr = "";

            if (latitudeFar > 0)
            {
                retStr = "N";
            }
            else
            {
                retStr = "S";
            }
            double lat = Math.Abs(latitudeFar);
            double tempFlo = Math.Floor(lat);
            retStr += Math.Abs(Convert.ToInt32(tempFlo)) + "° ";
            // Minutes are floored, and the seconds come from what remains after the whole degrees
            // and whole minutes are removed.
            double tempFlo2 = Math.Floor((lat - tempFlo) * 60);
            retStr += Math.Abs(Convert.ToInt32(tempFlo2)) + "' ";
            double tempFlo3 = ((lat - tempFlo) - (tempFlo2 / 60)) * 3600;
            retStr += Math.Round(tempFlo3, 2).ToString("F2",Instance.culture) + "\"";

            return retStr;
        }

        /// <summary>
        /// Same breakdown as GetLatStr, with W for negative values and E otherwise; for example,
        /// -4.25 gives W4° 15' 0.00".
        /// </summary>
        public string GetLonStr(double longitudeFar)
        {

            string retStr = "";

            if (longitudeFar < 0)
            {
                retStr = "W";
            }
            else
            {
                retStr = "E";
            }
            double lon = Math.Abs(longitudeFar);
            double tempFlo = Math.Floor(lon);
            retStr += Math.Abs(Convert.ToInt32(tempFlo)) + "° ";
            double tempFlo2 = Math.Floor((lon - tempFlo) * 60);
            retStr += Math.Abs(Convert.ToInt32(tempFlo2)) + "' ";
            double tempFlo3 = ((lon - tempFlo) - (tempFlo2 / 60)) * 3600;
            retStr += Math.Round(tempFlo3,2).ToString("F2", Instance.culture)  + "\"";

            return retStr;
        }

    }
}
