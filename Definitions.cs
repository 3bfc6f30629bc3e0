/*
 * Holds the application's shared settings and lookup data behind one lazily created instance,
 * reached through Instance. The constructor builds the per-user documents and config folders,
 * removes leftover .pln and .hdf files, makes sure an SQLite database exists in the config folder
 * and opens it for the runway and routing handlers. ReadXML must run next: it loads the profile
 * parameters and the ICAO, transponder and offline-model databases, seeds defaults where files are
 * absent and creates defaultDb, which GetModelFromDatabase and the other lookups then read.
 * ReadAircraftDatabase loads aiDB according to AiModelsType, and WriteXML, WriteAircraftDatabase
 * and WriteIcaoDatabase save the matching data back. Most properties simply forward to the
 * Parameters object, so the settings they touch are persisted by WriteXML.
 */
using System;
using System.Windows.Forms;

using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.IO;
using System.Reflection;
using System.Diagnostics;

using System.Globalization;


using System.Data.SQLite;
using BellaRia.Database;
using BellaRia.OfflineTraffic;

namespace BellaRia
{
    /// <summary>
    /// The private constructor forces every caller through Instance, so the folders, database
    /// connection, random generator and loaded databases are shared by the whole program.
    /// </summary>
    public class Definitions
    {
        //define some global parameters for this application
        public static int dbversion = 10;
        public static string simName = "P3D";

        /// <summary>
        /// Appended to both the documents folder name and the config folder name built in the
        /// constructor, so changing it moves every profile, log and database file to a new
        /// location.
        /// </summary>
        public static string configDirSuffix = "_P3D_V3";
        
        /// <summary>
        /// Each flag gates extra logIt output in the code that checks it; logCreates is read by
        /// GetModelFromDatabase to log which fallback stage chose a model.
        /// </summary>
        public static bool logCreates = false;
        public static bool logCollisions = false;
        public static bool logDataStream = false;
        public static bool logAiPlans = false;
        /// <summary>
        /// When true, logIt writes to the console instead of appending to the timestamped log file.
        /// </summary>
        private static bool LogToConsole = false;
        public static bool logRoutes = false;

        public static int maxWpsInFlightplan = 800;



        public static uint createId = 9999999;

        public static string DEFAULT_PILOT_CAM = "001: Main view";

        /// <summary>
        /// Values for AiModelsType; ReadAircraftDatabase maps each one to its own aircraft database
        /// file name, and CUSTOM_MODELS is the only type for which an empty database is created
        /// when no file exists.
        /// </summary>
        public static int CUSTOM_MODELS = 0;
        public static int MT6_MODELS = 1;
        public static int UT2_MODELS = 2;
        public static int WOAI_MODELS = 3;
        public static int UTLIVE_MODELS = 4;
        public static int BVAI_MODELS = 5;
        public static int FLAI_MODELS = 6;
        public static int AIGAIM_MODELS = 7;

        //define some standard values
        public static double gInFtPerSec = 29.52756;
        public static char CsvChar = ';';                   //delimiter char for csv files

        public static int NetworkTimeout = 60;

        //define conversion rates
        public static double NmInFeet = 6076.12;
        /// <summary>
        /// Nautical mile in metres; NmInFeet above equals this divided by FeetInMeters (1852 /
        /// 0.3048 ≈ 6076.12), and GetVirtualHelipadsInRange divides a distance in feet by NmInFeet
        /// to get nautical miles.
        /// </summary>
        public static double NmInMeters = 1852.0;
        public static double FeetInMeters = 0.3048;
        public static double MetersInFeet = 1.0 / FeetInMeters;
        /// <summary>
        /// Multiply a feet-per-second value by this to get knots, e.g. 100 ft/s gives about 59.25
        /// kn; KnotsInFeetPerSecond below is its reciprocal for the opposite direction.
        /// </summary>
        public static double FeetPerSecondInKnots = 0.592484;
        public static double KnotsInFeetPerSecond = 1.6878092;

        public static AirlineCode privCode = new AirlineCode("PRIV", "H", "Private");
        public static AirlineCode milCode = new AirlineCode("ZULU", "Z", "Military");
        public static string defaultChaserModel = "Melbetra Helicopter Chaser";

        /// <summary>
        /// Backing field for the lazily created instance; it stays null until Instance is first
        /// read.
        /// </summary>
        private static Definitions instance = null;
        /// <summary>
        /// Replaced wholesale by ReadXML when a profile file exists, so code should read settings
        /// through this field or the properties rather than keeping its own reference to the
        /// Parameters object.
        /// </summary>
        public Parameters parameters;
        public string version;
        /// <summary>
        /// A relative path, resolved against the process's current directory; icaoFile and the
        /// shipped copies of the aircraft databases are looked up under it.
        /// </summary>
        public string modelDatabasePath;
        public string configPath;
        public string configFile;
        public string aircraftFile;
        public string icaoFile;
        public string icao24DbFile;
        /// <summary>
        /// Path of the SQLite file inside the config folder; the constructor seeds it from the
        /// Default folder of the current directory when it is missing.
        /// </summary>
        public string dataBaseFile;
        public string offlineModelsFile;

        /// <summary>
        /// Built once in the constructor from the start time, so each run appends to its own log
        /// file.
        /// </summary>
        public string logFileName;
        public string createLogFileName;
        public string documentsPath;
        public string simDocumentsPath;

        /// <summary>
        /// Fixed en-US culture used for number formatting (GetLatStr and GetLonStr pass it to
        /// ToString), giving a dot as decimal separator whatever the system locale.
        /// </summary>
        public CultureInfo culture;
        public NumberFormatInfo numberFormat;

        public string defaultPath;

        /// <summary>
        /// These stay null until ReadXML (icaoDB, transponderDB, offlineDB, defaultDb) or
        /// ReadAircraftDatabase (aiDB) fill them; ClearDatabase, AddModelToDataBase and
        /// GetModelFromDatabase test aiDB for null, while the other lookups expect their database
        /// to be loaded already.
        /// </summary>
        public AiModelDatabase aiDB = null;
        public DefaultAcModels defaultDb = null;
        public OfflineModelDB offlineDB = null;
        public IcaoAssignmentDatabase icaoDB = null;
        public Icao24AssignmentDatabase transponderDB = null;

        /// <summary>
        /// Single connection opened by OpenDataBase and shared by rwDB and routeDB; CloseDatabase
        /// closes it but leaves the handlers and this field in place.
        /// </summary>
        private SQLiteConnection m_dbConnection = null;
        public RunwayInformationDbHandler rwDB = null;
        public RoutingDbHandler routeDB = null;

        // FA Credentials
        public String FlightAwareUser { get; set; }
        public String FlightAwareApiKey { get; set; }


        public List<string> AircraftCameras = new List<string>();

        public double GeFollowAltitude;
        public Boolean GeLiveShowTaxiMaps;

        /// <summary>
        /// Kept here rather than in Parameters, so WriteXML does not save it and each run starts at
        /// 1013; GetPressureAltCorrectionQnh reads it through QNH.
        /// </summary>
        public double qnh = 1013.0;//QNH default

        /// <summary>
        /// One generator shared by GetModelFromDatabase and GetRandomModelForAirline for every
        /// random pick among candidate models.
        /// </summary>
        private Random rnd = new Random();


        /// <summary>
        /// logFileName is set before the database is opened, so the logIt call in the error path at
        /// the end already has a file to append to. The version string is Major, then Minor and
        /// Build passed through make2Digits, so version 3.2.15 becomes "3.02 b15".
        /// </summary>
        private Definitions()
        {
            //Get version from AssemblyInfo file

            version = Assembly.GetEntryAssembly().GetName().Version.Major + "."  + make2Digits(Assembly.GetEntryAssembly().GetName().Version.Minor)+ " b" + make2Digits(Assembly.GetEntryAssembly().GetName().Version.Build);
            
            //initialize the standard definition file
            parameters = new Parameters();

            culture = new CultureInfo("en-US");
            numberFormat = (NumberFormatInfo)culture.NumberFormat;

            //set up folders
            documentsPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "BellaRia" + configDirSuffix + " Files";
            // Creates the documents folder under the user's personal folder on first run; the
            // separator is appended only afterwards, so later paths can be built by plain
            // concatenation.
            if (!Directory.Exists(documentsPath))
            {
                Directory.CreateDirectory(documentsPath);
            }
            documentsPath += Path.DirectorySeparatorChar;
            // The name is "BellaRia_log_" followed by the four-digit year and two-digit month,
            // day, hour, minute and second, so files sort by start time and a new one is begun
            // each run.
            logFileName = documentsPath + "BellaRia_log_" + DateTime.Now.Year + make2Digits(DateTime.Now.Month) + make2Digits(DateTime.Now.Day) + make2Digits(DateTime.Now.Hour) + make2Digits(DateTime.Now.Minute) + make2Digits(DateTime.Now.Second) + ".txt";
            createLogFileName = documentsPath + "BellaRia_CreateLog.txt";

            // Unlike documentsPath, this is the bare personal folder with no trailing separator.
            simDocumentsPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            // The config folder lives under the local application data folder; when it already
            // exists its .pln and .hdf files are removed, so each run starts without plan files
            // left by an earlier one.
            configPath = Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + "MELBETRA_SI" + Path.DirectorySeparatorChar + "BellaRia" + configDirSuffix;
            if (!Directory.Exists(configPath))
            {
                Directory.CreateDirectory(configPath);
            }
            else     //delete .pln and .hdf files only
            {
                DirectoryInfo dir = new DirectoryInfo(configPath);
                foreach(FileInfo file in dir.GetFiles("*.pln"))
                {
                    // A file that cannot be deleted, for instance because it is still open, is
                    // skipped silently and the loop goes on with the rest.
                    try
                    {
                        file.Delete();
                    }
                    catch { }
                }
                foreach (FileInfo file in dir.GetFiles("*.hdf"))
                {
                    try
                    {
                        file.Delete();
                    }
                    catch { }
                }
            }

            modelDatabasePath = "Default";
            configFile = Path.Combine(configPath, "BellaRia_DefaultProfile.xml");

            // The ICAO database is read from the relative Default folder and WriteIcaoDatabase
            // writes it back there, while the transponder and offline-model databases live in the
            // per-user documents folder.
            icaoFile = Path.Combine(modelDatabasePath, "BellaRia_ICAO_DB.XML");
            icao24DbFile = Path.Combine(documentsPath, "BellaRia_TRANSPONDER_DB.XML");
            offlineModelsFile = Path.Combine(documentsPath, "BellaRia_OFFLINE_MODELS_DB.XML");

            dataBaseFile = Path.Combine(configPath, "LLTX_Database.sqlite");
            // On first run the database is copied from the Default folder under the current
            // working directory; an exception from this copy leaves the constructor, since only
            // the open step below is guarded.
            if (!File.Exists(dataBaseFile))
            {
                string src = Path.Combine(Path.Combine(Directory.GetCurrentDirectory(), "Default"), "LLTX_Database.sqlite");
                File.Copy(src, dataBaseFile);
            }
            // An open failure is logged and swallowed, leaving rwDB and routeDB null when the
            // connection cannot be opened, while the rest of the instance stays usable.
            try
            {
                OpenDataBase(dataBaseFile);
            }
            catch(Exception e)
            {
                logIt("Database file error: " + e.Message);
            }
        }

        /// <summary>
        /// Creates the instance on first access and returns the same object afterwards, so the
        /// constructor's folder and database work happens at that first access.
        /// </summary>
        public static Definitions Instance
        {
           get
           {
              if (instance == null)
              {
                 instance = new Definitions();
              }
              return instance;
           }
        }

        /// <summary>
        /// Creates an empty SQLite file when none exists, then opens one connection in SQLite
        /// format 3 and hands it to both handlers; calling it again replaces the connection and
        /// both handlers.
        /// </summary>
        public void OpenDataBase(string databaseFile)
        {        
            if (!File.Exists(databaseFile)) 
            {
                SQLiteConnection.CreateFile(databaseFile);            
            }

            m_dbConnection = new SQLiteConnection("Data Source=" + databaseFile +";Version=3;");
            m_dbConnection.Open();

            // init the runway database
            rwDB = new RunwayInformationDbHandler(m_dbConnection);
            routeDB = new RoutingDbHandler  (m_dbConnection);           
        }

        public void CloseDatabase()
        {
            // Does nothing when OpenDataBase never assigned a connection.
            if (m_dbConnection != null) m_dbConnection.Close();
        }



        /// <summary>
        /// Like the other forwarding properties below, this reads and writes the current Parameters
        /// object, so values set before ReadXML are lost when it loads a profile file.
        /// </summary>
        public OPERATION_MODE mode
        {
            get { return parameters.mode; }
            set { parameters.mode = value; }
        }

        public bool UseSimHeliFlightModel
        {
            get { return parameters.useSimHeliFlightModel;  }
            set { }
        }

        public bool Autostart
        {
            get { return parameters.autoStart; }
            set { parameters.autoStart = value; }
        }

        /// <summary>
        /// Holds one of the model-type constants above; ReadAircraftDatabase reads it to pick the
        /// aircraft database file, so a change takes effect on the next call there.
        /// </summary>
        public int AiModelsType
        {
            get { return parameters.aiModelsType; }
            set { parameters.aiModelsType = value; }
        }

        public bool RemoveDefault
        {
            get { return parameters.removeDefault; }
            set { parameters.removeDefault = value; }
        }

        public string OpenSkyUrl
        {
            get { return parameters.openSkyUrl; }
            set { parameters.openSkyUrl = value; }
        }

        public string RealTrafficUrl
        {
            get { return parameters.realTrafficUrl; }
            set { parameters.realTrafficUrl = value; }
        }

        public double QNH
        {
            get { return qnh; }
            set { qnh = value; }
        }

        public bool SuspendRefresh
        {
            get { return parameters.suspendRefresh; }
            set { parameters.suspendRefresh = value; }
        }

        /// <summary>
        /// Turns the current QNH into an altitude offset with the standard-atmosphere
        /// pressure-altitude relation: zero at 1013.25, positive when QNH is lower and negative
        /// when higher. For QNH 1003, 1003 / 1013.25 ≈ 0.98988, raised to 0.190284 gives about
        /// 0.99807, so the result is (1 − 0.99807) × 145366.45 ≈ 281.
        /// </summary>
        public double GetPressureAltCorrectionQnh()
        {
            return (1.0 - Math.Pow((Definitions.Instance.QNH / 1013.25), 0.190284)) * 145366.45;
        }

        public double LowerAltitudeRange
        {
            get { return parameters.lowerAltitudeRange; }
            set { parameters.lowerAltitudeRange = value; }
        }

        public bool LowerAltitudeLimit
        {
            get { return parameters.lowerAltitudeLimit; }
            set { parameters.lowerAltitudeLimit = value; }
        }

        public ROUTING_TYPE RouteType
        {
            get { return parameters.routeType; }
            set { parameters.routeType = value; }
        }

        public bool AutoAdjustRange
        {
            get { return parameters.autoAdjustRange; }
            set { parameters.autoAdjustRange = value; }
        }

        public string AdsbExUrl
        {
            get { return parameters.adsbExUrl; }
            set { parameters.adsbExUrl = value; }
        }

        public string FlightAwareUrl
        {
            get { return parameters.flightAwareUrl; }
            set { parameters.flightAwareUrl = value; }
        }

        public double FlightAwareFeeClass2
        {
            get { return parameters.flightAwareFeeClass2; }
            set { parameters.flightAwareFeeClass2 = value; }
        }

        public double FlightAwareFeeClass3
        {
            get { return parameters.flightAwareFeeClass3; }
            set { parameters.flightAwareFeeClass3 = value; }
        }

        public double AutoSpotMinutes
        {
            get { return parameters.autoSpotMinutes; }
            set { parameters.autoSpotMinutes = value; }
        }

        public bool AutoSpotPreferLanding
        {
            get { return parameters.autoSpotPreferLanding; }
            set { parameters.autoSpotPreferLanding = value; }
        }

        public bool AutoSpotPreferTakeoff
        {
            get { return parameters.autoSpotPreferTakeoff; }
            set { parameters.autoSpotPreferTakeoff = value; }
        }

        public bool AutoSpotIncludeTaxi
        {
            get { return parameters.autoSpotIncludeTaxi; }
            set { parameters.autoSpotIncludeTaxi = value; }
        }

        public string DefaultAirliner
        {
            get { return parameters.defaultAirliner; }
            set { parameters.defaultAirliner = value; } 
        }

        public string DefaultProp
        {
            get { return parameters.defaultProp; }
            set { parameters.defaultProp = value; }
        }

        public string DefaultGA
        {
            get { return parameters.defaultGA; }
            set { parameters.defaultGA = value; }
        }

        public string DefaultHelo
        {
            get { return parameters.defaultHelo; }
            set { parameters.defaultHelo = value; }
        }

        public string DefaultTwin
        {
            get { return parameters.defaultTwin; }
            set { parameters.defaultTwin = value; }
        }

        public string DefaultRegional
        {
            get { return parameters.defaultRegional; }
            set { parameters.defaultRegional = value; }
        }

        public string DefaultBusiJet
        {
            get { return parameters.defaultBusiJet; }
            set { parameters.defaultBusiJet = value; }
        }

        public bool AddStaticAircraft
        {
            get { return parameters.addStaticAircraft;}
            set { parameters.addStaticAircraft = value; }
        }

        public int staticAircraftPercentage
        {
            get { return parameters.staticAircraftPercentage; }
            set { parameters.staticAircraftPercentage = value; }
        }

        /// <summary>
        /// Overwrites the create log on each call with one line per entry, so the file only ever
        /// holds the latest list passed in.
        /// </summary>
        internal void WriteCreateLog(List<string> createdAi)
        {
            using (StreamWriter sw = new StreamWriter(createLogFileName, false))
            {
                foreach (string line in createdAi)
                    sw.WriteLine(line);
            }
        }

        public bool StaticByGateCodes
        {
            get { return parameters.staticByGateCodes; }
            set { parameters.staticByGateCodes = value; }
        }

        public bool AutoRefreshWeather
        {
            get { return parameters.autoRefreshWeather; }
            set { parameters.autoRefreshWeather = value; }
        }

        public bool AutoRefreshTime
        {
            get { return parameters.autoRefreshTime; }
            set { parameters.autoRefreshTime = value; }
        }


        /// <summary>
        /// When set, WriteXML also clears .pln and .hdf files from LltxLocalPath after saving.
        /// </summary>
        public bool LltxIsNetworked
        {
            get { return parameters.lltxIsNetworked; }
            set { parameters.lltxIsNetworked = value; }
        }



        public bool UseLongAirlineNames
        {
            get { return parameters.useLongAirlineNames; }
            set { parameters.useLongAirlineNames = value; }
        }

        public bool AddFlightInfo
        {
            get { return parameters.addFlightInfo; }
            set { parameters.addFlightInfo = value; }
        }

        public bool AllowArtificialAi
        {
            get { return parameters.allowArtificialAi; }
            set { parameters.allowArtificialAi = value; }
        }

        public double ParkingTime
        {
            get { return parameters.parkingTime; }
            set { parameters.parkingTime = value; }
        }
        public string LltxRemotePath
        {
            get { return parameters.lltxRemotePath; }
            set { parameters.lltxRemotePath = value; }
        }
        public string LltxLocalPath
        {
            get { return parameters.lltxLocalPath; }
            set { parameters.lltxLocalPath = value; }
        }
        //------Ge parameters

        /// <summary>
        /// stores whether network mode is to be used
        /// </summary>
        public bool GeIsNetworked
        {
            get { return parameters.geIsNetworked; }
            set { parameters.geIsNetworked = value; }
        }

        public string GeRemotePath
        {
            get { return parameters.geRemotePath; }
            set { parameters.geRemotePath = value; }
        }

        /// <summary>
        /// When the stored path is empty the getter writes documentsPath into the parameters, so
        /// the next WriteXML saves that folder as the chosen path.
        /// </summary>
        public string GeLivePath
        {
            get {
                if (parameters.geLivePath.Length == 0) parameters.geLivePath = documentsPath;
                return parameters.geLivePath; }
            set { parameters.geLivePath = value; }
        }

        public int GeLiveInterval
        {
            get { return parameters.geLiveInterval; }
            set { parameters.geLiveInterval = value; }
        }

        //-------------- Pilot settings-----------------

        public bool GeAutoStart 
        {
            get { return parameters.geAutoStart; }
            set { parameters.geAutoStart = value; }
        }

        public bool GeLiveShowUser
        {
            get { return parameters.geLiveShowUser; }
            set { parameters.geLiveShowUser = value; }
        }

        public bool GeOfflineTraffic
        {
            get { return parameters.geOfflineTraffic; }
            set { parameters.geOfflineTraffic = value; }
        }

        public bool GeFollowUser
        {
            get { return parameters.geFollowUser; }
            set { parameters.geFollowUser = value; }
        }

        // ---------------- Route settings ----------------------------------

        public bool GeLiveShowRoutes
        {
            get { return parameters.geLiveShowRoutes; }
            set { parameters.geLiveShowRoutes = value; }
        }

        public bool GeLiveShowAllRoutes
        {
            get { return parameters.geLiveShowAllRoutes; }
            set { parameters.geLiveShowAllRoutes = value; }
        }

        public int GeRouteTimelength
        {
            get { return parameters.geRouteTimelength; }
            set { parameters.geRouteTimelength = value; }
        }



        public int DampeningFactor
        {
            get { return parameters.dampeningFactor; }
            set { parameters.dampeningFactor = value; }
        }

        public int ForwardAccuracy
        {
            get { return parameters.forwardAccuracy; }
            set { parameters.forwardAccuracy = value; }
        }

        public int SidewaysAccuracy
        {
            get { return parameters.sidewaysAccuracy; }
            set { parameters.sidewaysAccuracy = value; }
        }

        public int VerticalAccuracy
        {
            get { return parameters.verticalAccuracy; }
            set { parameters.verticalAccuracy = value; }
        }

        public DATASOURCE Datasource
        {
            get { return parameters.datasource; }
            set { parameters.datasource = value; }
        }

        /// <summary>
        /// Picks a model title for the aircraft in stages, returning at the first stage that yields
        /// a candidate: type match for flights with airline "N/A", then type plus airline, then
        /// airline only, then type only, then the defaultDb entry for the type, and finally a title
        /// chosen from altitude and speed. The stages after type plus airline run only when
        /// AllowArtificialAi is set. The chosen type also sets range and runway length when icaoDB
        /// knows it. Requires ReadXML to have set icaoDB and defaultDb.
        /// </summary>
        public void GetModelFromDatabase(AiAircraft aicft)
        {
            // These values stand whenever no later step overwrites them, e.g. when the chosen type
            // has no icaoDB entry or the GA branch at the end is taken.
            aicft.isDefaultModel    = false;
            aicft.range             = 2000;
            aicft.runwayLength      = 5000;

            //first we create a list of all models matching the icao type, as the aircraft is not known or the model assigned
            //is not working
            List<AiScore> modelList = new List<AiScore>();

            // Without an aircraft database every model-database stage is skipped and the method
            // goes straight to the default assignment.
            if (aiDB != null)
            {
                //now we try
                if (aicft.airline.ICAO.Equals("N/A") && AllowArtificialAi && (aicft.displayedType != null))
                {
                    // Airline "N/A" is what GetAirlineForFlight returns when no airline prefix
                    // matched; in that case any model whose type mappings include the aircraft's
                    // type is a candidate, whatever its airline.
                    foreach (AiModel pair in aiDB.models)
                    {
                        // The mappings are searched for the upper-cased type, so only upper-case
                        // mappings can match; models for which IsModelOK returns false are never
                        // candidates.
                        if ((pair.typeMappings.Contains(aicft.displayedType.ToUpper())) && aiDB.IsModelOK(pair))
                        {
                            AiScore sub = new AiScore(pair.modelName, pair.atcAirline, pair.IsCargoPlane);
                            sub.modelName = pair.modelName;
                            sub.airline = pair.atcAirline;
                            // The candidate's type becomes the model's first mapping rather than
                            // the aircraft's own type, so a model mapped as "ABCD;ABCE" reports
                            // ABCD even when the flight said ABCE, and that first mapping is what
                            // sizes range and runway below.
                            sub.icao = pair.typeMappings[0];
                            modelList.Add(sub);
                        }
                    }

                    //and randomly select one of the possible aircraft types
                    if (modelList.Count > 0)
                    {
                        // Uniform random choice among the candidates; with three matches, Next(3)
                        // yields 0, 1 or 2.
                        int index = rnd.Next(modelList.Count);

                        //go through entire list and retrieve aircraft size
                        foreach (AircraftCode ap in icaoDB.AircraftCodes)
                        {
                            if (ap.ICAO.ToUpper().Equals(modelList[index].icao))
                            {
                                // Range becomes half the icaoDB range, e.g. an entry with Range
                                // 3000 gives 1500; the loop stops at the first matching type.
                                aicft.range = ap.Range / 2;
                                aicft.runwayLength = ap.RunwayLength;
                                break;
                            }
                        }

                        //set acft values accordingly
                        aicft.title = modelList[index].modelName;
                        aicft.atcAirline = modelList[index].airline;
                        aicft.displayedType = modelList[index].icao;
                        aicft.isCargoPlane = modelList[index].isCargo;
                        return;
                    }
                }
                else
                {
                    // Without a known type this stage is skipped and control falls to the
                    // airline-only stage.
                    if (aicft.displayedType != null)
                    {
                        foreach (AiModel pair in aiDB.models)
                        {
                            // Both the type and the exact airline mapping must match; the airline
                            // comparison is case-sensitive, while the type is upper-cased before
                            // the search.
                            if ( (pair.typeMappings.Contains(aicft.displayedType.ToUpper())) && (pair.airlineMapping.Equals(aicft.airline.ICAO)) && aiDB.IsModelOK(pair))
                            {
                                AiScore sub   = new AiScore(pair.modelName, pair.atcAirline, pair.IsCargoPlane);
                                // Here the aircraft's own type, upper-cased, is kept instead of
                                // the model's first mapping.
                                sub.icao = aicft.displayedType.ToUpper();
                                modelList.Add(sub);
                            }
                        }

                        if (modelList.Count > 0)
                        {
                            int index = rnd.Next(modelList.Count);

                            //set acft values accordingly
                            aicft.title = modelList[index].modelName;
                            aicft.atcAirline = modelList[index].airline;
                            aicft.displayedType = modelList[index].icao;
                            aicft.isCargoPlane = modelList[index].isCargo;

                            //go through entire list and retrieve aircraft size
                            foreach (AircraftCode ap in icaoDB.AircraftCodes)
                            {
                                if (ap.ICAO.ToUpper().Equals(modelList[index].icao))
                                {
                                    aicft.range = ap.Range / 2;
                                    aicft.runwayLength = ap.RunwayLength;
                                    break;
                                }
                            }
                            return;
                        }
                    }

                    //if we cannot find the preferred airline we simply return any airline of another atc code
                    //nor we do so if no icao type is known yet
                    if (AllowArtificialAi)
                    {
                        // Reached when the type plus airline search found nothing or no type is
                        // known; modelList is still empty here because every earlier stage that
                        // added candidates has already returned.
                        if (logCreates) logIt("No regular AC found, " + aicft.airline.ICAO);
                        foreach (AiModel pair in aiDB.models)
                        {
                            // Any model mapped to the airline qualifies, so the aircraft may get a
                            // different type; the first type mapping, if any, becomes the new
                            // displayed type, and a model with no mappings gets no icao on its
                            // candidate.
                            if ((pair.airlineMapping.Equals(aicft.airline.ICAO)) && aiDB.IsModelOK(pair))
                            {
                                AiScore sub = new AiScore(pair.modelName, pair.atcAirline, pair.IsCargoPlane);
                                if (pair.typeMappings.Count > 0)
                                    sub.icao = pair.typeMappings[0];
                                modelList.Add(sub);
                            }
                        }

                        if (modelList.Count > 0)
                        {
                            int index = rnd.Next(modelList.Count);

                            //go through entire list and retrieve aircraft size
                            foreach (AircraftCode ap in icaoDB.AircraftCodes)
                            {
                                if (ap.ICAO.ToUpper().Equals(modelList[index].icao))
                                {
                                    aicft.range = ap.Range / 2;
                                    aicft.runwayLength = ap.RunwayLength;
                                    break;
                                }
                            }

                            //set acft values accordingly
                            aicft.title = modelList[index].modelName;
                            aicft.atcAirline = modelList[index].airline;
                            aicft.displayedType = modelList[index].icao;
                            aicft.isCargoPlane = modelList[index].isCargo;
                            if (logCreates) logIt("returned " + aicft.title);
                            return;
                        }
                    }
                }
            }

            //still no match? Ok, then if possible, we return the first aircraft model found with a similar icao type.
            if (AllowArtificialAi && (aicft.displayedType != null) && (aiDB != null))
            {
                // Last model-database stage, reached from either branch above: a model of any
                // airline carrying the aircraft's type, with the candidate reporting its first
                // type mapping as in the first stage.
                if (logCreates) logIt("No alternative AC found, " + aicft.airline.ICAO);
                foreach (AiModel pair in aiDB.models)
                {
                    if ((pair.typeMappings.Contains(aicft.displayedType.ToUpper())) && aiDB.IsModelOK(pair))
                    {
                        AiScore sub = new AiScore(pair.modelName, pair.atcAirline, pair.IsCargoPlane);
                        if (pair.typeMappings.Count > 0)
                            sub.icao = pair.typeMappings[0];
                        modelList.Add(sub);
                    }                       
                 }

                if (modelList.Count > 0)
                {
                    int index = rnd.Next(modelList.Count);

                    //go through entire list and retrieve aircraft size
                    foreach (AircraftCode ap in icaoDB.AircraftCodes)
                    {
                        if (ap.ICAO.ToUpper().Equals(modelList[index].icao))
                        {
                            aicft.range = ap.Range / 2;
                            aicft.runwayLength = ap.RunwayLength;
                            break;
                        }
                    }

                    //set acft values accordingly
                    aicft.title = modelList[index].modelName;
                    aicft.atcAirline = modelList[index].airline;
                    aicft.displayedType = modelList[index].icao;
                    aicft.isCargoPlane = modelList[index].isCargo;
                    if (logCreates) logIt("returned " + aicft.title);
                    return;
                }
            }
            
            //still no match? Ok, then return a default aircraft
            if (logCreates) logIt("Default");
            // From here the aircraft is flagged as a default model, whichever of the two remaining
            // steps sets its title.
            aicft.isDefaultModel = true;
            if (aicft.displayedType != null)
            {
                // defaultDb entries are matched on the ICAO type without regard to case; the
                // displayed type is left unchanged and range and runway come from icaoDB as in the
                // stages above.
                foreach (DefaultModelAssignment pair in defaultDb.modelList)
                {
                    if (pair.ICAO.ToUpper().Equals(aicft.displayedType.ToUpper()))
                    {
                        aicft.title = pair.defaultModel;

                        //go through entire list and retrieve aircraft size
                        foreach (AircraftCode ap in icaoDB.AircraftCodes)
                        {
                            if (ap.ICAO.ToUpper().Equals(pair.ICAO.ToUpper()))
                            {
                                aicft.range = ap.Range / 2;
                                aicft.runwayLength = ap.RunwayLength;
                                break;
                            }
                        }

                        return;
                    }
                }
            }
                
            //if none found still we look at flight model 
            aicft.displayedType = "DEF";

            // With no type-specific default, the type becomes "DEF" and the title follows the
            // flight profile, checked in order: next waypoint above 25000 gives the airliner with
            // range 2000 and runway 6000; else ground speed under 130 gives GA; else above 10000
            // and under 350 gives the prop with range 500 and runway 5000; anything else gets the
            // airliner. For example 12000 and 250 selects DefaultProp, while 12000 and 400 selects
            // DefaultAirliner.
            if (aicft.nextWaypoint.Altitude > 25000)
            {
                aicft.title = DefaultAirliner;
                aicft.range = 2000;
                aicft.runwayLength = 6000;
            }
            else if (aicft.startLoc.GroundSpeed < 130)
                aicft.title = DefaultGA;
            else if ((aicft.nextWaypoint.Altitude > 10000) && (aicft.startLoc.GroundSpeed < 350))       // fast above FL100 -> turboprop or regional jet
            {
                aicft.title = DefaultProp;
                aicft.range = 500;
                aicft.runwayLength = 5000;
            }
            else aicft.title = DefaultAirliner;         
        }


        /// <summary>
        /// Records a title in the broken list once and saves the aircraft database at once; a title
        /// already listed causes no write. Needs aiDB loaded and aircraftFile chosen by
        /// ReadAircraftDatabase.
        /// </summary>
        public void SetModelAsBroken(string title)
        {
            // The list may be null, so it is created on demand before the first entry.
            if (aiDB.brokenModels == null)
                aiDB.brokenModels = new List<string>();

            if (!aiDB.brokenModels.Contains(title))
            {
                aiDB.brokenModels.Add(title);
                WriteAircraftDatabase();
            }
        }

        /// <summary>
        /// Returns a random usable model whose airline mapping equals the given code exactly, or
        /// null when there is none; unlike GetModelFromDatabase it ignores aircraft type and sets
        /// no range or runway.
        /// </summary>
        public AiModel GetRandomModelForAirline(string airline)
        {
            List<AiModel> modelList = new List<AiModel>();

            foreach (AiModel pair in aiDB.models)
            {
                if ((pair.airlineMapping.Equals(airline)) && aiDB.IsModelOK(pair))
                {
                    modelList.Add(pair);
                }
            }

            if (modelList.Count > 0)
                return modelList[rnd.Next(modelList.Count)];
            else
                return null;
        }

        /// <summary>
        /// Uses the same speed and altitude thresholds as the last step of GetModelFromDatabase but
        /// without the above-25000 airliner case: speed 100 gives GA, 12000 with 300 gives the
        /// prop, and 12000 with 400 or 5000 with 300 gives the airliner.
        /// </summary>
        public string GetDefaultModel(double altitude, double groundSpeed)
        {
            if (groundSpeed < 130)
                return DefaultGA;
            else if  ((altitude > 10000) && (groundSpeed < 350))        // turboprop or regional jet
                return DefaultProp;
            else
                return DefaultAirliner;
        }

        /// <summary>
        /// Empties the model list but keeps the broken-model list and the database object; nothing
        /// is written until WriteAircraftDatabase.
        /// </summary>
        public void ClearDatabase()
        {
            if (aiDB != null)
            {
                aiDB.models = new List<AiModel>();
            }
        }

        /// <summary>
        /// Inserts or updates a model keyed on folder name plus model name. The type mapping string
        /// is split on ';', so "ABCD;ABCE" becomes two mappings and an empty string gives one empty
        /// mapping. Changes stay in memory until WriteAircraftDatabase.
        /// </summary>
        public void AddModelToDataBase(string folderName, string atcAirline, string uiVariation, string modelName,  string typeMapping, string airlineMapping, string atcParkingTypes)
        {
            // Creates the database on demand, so models can be added before any aircraft file was
            // read.
            if (aiDB == null)
            {
                aiDB = new AiModelDatabase();
                aiDB.models = new List<AiModel>();
            }

            foreach (AiModel pair in aiDB.models)
            {
                if (pair.folderName.Equals(folderName) && pair.modelName.Equals(modelName))
                {
                    pair.uiVariation = uiVariation;
                    pair.atcAirline = atcAirline;
                    // An update replaces all earlier mappings instead of merging, and assigns
                    // airlineMapping even when null, whereas a new model gets airlineMapping
                    // assigned only when it is not null.
                    pair.typeMappings = new List<string>();
                    if (typeMapping != null)
                    {
                        string[] tmaps = typeMapping.Split(';');
                        foreach (string s in tmaps)
                            pair.typeMappings.Add(s);
                    }
                    pair.airlineMapping = airlineMapping;
                    pair.atcParkingTypes = atcParkingTypes;
                    return;
                }
            }

            AiModel model = new AiModel (folderName, modelName, atcAirline, uiVariation, atcParkingTypes);
            model.typeMappings = new List<string>();
            if (typeMapping != null)
            {
                string[] tmaps = typeMapping.Split(';');
                foreach (string s in tmaps)
                    model.typeMappings.Add(s);
            }
            if (airlineMapping != null) model.airlineMapping = airlineMapping;
            aiDB.models.Add(model);
            // Adding a model whose name appears in the broken list takes it off that list; the
            // update path above returns before reaching this check.
            if (aiDB.brokenModels != null)
            {
                if (aiDB.brokenModels.Contains(model.modelName)) aiDB.brokenModels.Remove(model.modelName);
            }
        }

        /// <summary>
        /// Finds the airline whose ICAO code is the longest prefix of the flight number that is
        /// directly followed by a digit. For "XYZ123" with codes "XY" and "XYZ", "XY" is skipped
        /// because the next character is 'Z', and "XYZ" is returned. With no match or a null flight
        /// number the result is a new code with ICAO "N/A", which GetModelFromDatabase treats as an
        /// unknown airline.
        /// </summary>
        public AirlineCode GetAirlineForFlight(string flightNumber)
        {
            AirlineCode def = new AirlineCode();
            def.ICAO = "N/A";
            def.Name = "Unknown";

            if (flightNumber != null)
            {
                // search for the maximum matching ICAO
                int maxLength = 0;
                foreach (AirlineCode pair in icaoDB.AirlineCodes)
                {
                    // Entries with an empty or missing code are skipped, since every flight number
                    // would start with an empty prefix.
                    if (pair.ICAO == null || pair.ICAO.Length == 0)
                    {
                        //we do not compare any further, since these values do not make sense
                    }
                    else if (flightNumber.ToUpper().StartsWith(pair.ICAO.ToUpper()))
                    {
                        // The flight number must be longer than the code, so a bare code with no
                        // number after it never matches.
                        if (flightNumber.Length > pair.ICAO.Length)
                        {
                            // The prefix test ignores case, but the character after the prefix
                            // must be an ASCII digit from 0 to 9.
                            if (IsDigit(flightNumber[pair.ICAO.Length]))
                            {
                                // Only strictly longer codes replace the current best, so among
                                // codes of equal length the first one in the list wins.
                                if ((maxLength == 0) || (pair.ICAO.Length > maxLength))         //"D" letter would cause problems in this case
                                {
                                    maxLength = pair.ICAO.Length;
                                    def = pair;
                                }
                            }
                        }
                    }
                }
            }
            return def;
        }

        private bool IsDigit(char test)
        {
            if ((test >= '0') && (test <= '9'))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Exact, case-sensitive match on the ICAO code; a hit returns the code followed by a space
        /// and the description, otherwise the input comes back unchanged, null included.
        /// </summary>
        public string GetAirportForIcao(string icao)
        {
            if (icao != null)
            {
                // search for the maximum matching ICAO
                foreach (AirportCode pair in icaoDB.AirportCodes)
                {
                    if (pair.icao == null || pair.icao.Length == 0)
                    {
                        //we do not compare any further, since these values do not make sense
                    }
                    else if (pair.icao.Equals(icao))
                    {
                        return icao + " " + pair.description;
                    }
                }
            }
            return icao;
        }


        /// <summary>
        /// Translates an IATA code to the matching airport's ICAO code by exact, case-sensitive
        /// comparison. A match without an ICAO code yields an empty string, and no match returns
        /// the IATA input unchanged.
        /// </summary>
        public string GetAirportForIata(string iata)
        {
            if (iata != null )
            {
                // search for the maximum matching ICAO
                foreach (AirportCode pair in icaoDB.AirportCodes)
                {
                    if (pair.iata == null || pair.iata.Length == 0)
                    {
                        //we do not compare any further, since these values do not make sense
                    }
                    else if (pair.iata.Equals(iata))
                    {
                        if (pair.icao != null)
                            return pair.icao;

                        return ""; // no valid options, do not return IATA

                    }
                }

            }
            return iata;
        }

        /// <summary>
        /// Wraps the three values in a throwaway AiAircraft so the assignment goes through the same
        /// update-or-add path as a live aircraft.
        /// </summary>
        public void AddIcao24Assignment(string icao24, string type, string planeModel)
        {
            AiAircraft acft = new AiAircraft("", icao24, 0, planeModel, new GeoLocation(0,0));
            acft.displayedType = type;
            AddIcao24Assignment(acft);
        }

        /// <summary>
        /// Stores the type and title for a transponder address, matching addresses without regard
        /// to case; an existing entry is overwritten, a new one is appended, and an empty or null
        /// address is ignored. The change is saved only by WriteXML.
        /// </summary>
        public void AddIcao24Assignment(AiAircraft acft)
        {
            if (acft.icao24 == null || acft.icao24.Length == 0) return;

            foreach (Icao24Assignment assg in transponderDB.TransponderAssignments)
            {
                if (assg.icao24.ToUpper().Equals(acft.icao24.ToUpper()))
                {
                    assg.typeIcao = acft.displayedType;
                    assg.title = acft.title;
                    return;
                }
            }

            Icao24Assignment assgn = new Icao24Assignment();
            assgn.icao24 = acft.icao24;
            assgn.typeIcao = acft.displayedType;
            assgn.title = acft.title;
            transponderDB.TransponderAssignments.Add(assgn);
        }

        /// <summary>
        /// Looks up a transponder address without regard to case and returns the first stored
        /// assignment, or null when none matches.
        /// </summary>
        public Icao24Assignment GetModelForIcao24(string icao24Code)
        {
            foreach (Icao24Assignment assg in transponderDB.TransponderAssignments)
            {
                if (assg.icao24.ToUpper().Equals(icao24Code.ToUpper()))
                    return assg;
            }
            return null;
        }

        #region static parameters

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
        /// Collects unoccupied virtual helipads whose distance from refLoc lies between minDist and
        /// rangeNm inclusive, both in nautical miles, leaving out any pad whose ICAO equals except.
        /// A pad 12152 feet away is 12152 / 6076.12 ≈ 2.0 nm, so it is kept for minDist 1 and
        /// rangeNm 5 but dropped for minDist 3. A null except excludes nothing.
        /// </summary>
        public List<Node> GetVirtualHelipadsInRange(GeoLocation refLoc, double minDist, double rangeNm, string except)
        {
            List<Node> returnList = new List<Node>();
            foreach (VirtualHelipad pair in offlineDB.virtualHelipads)
            {
                double dist = GeoCalc.distanceFeet(refLoc, pair.Node.Point) / NmInFeet;
                if (!pair.Node.Occupied && (dist >= minDist) && (dist <= rangeNm) && !((except != null) && (pair.icao != null) && pair.icao.Equals(except)))
                    returnList.Add(pair.Node);
            }
            return returnList;
        }

        /// <summary>
        /// Counts how many nodes in the given list are marked occupied; an empty list gives 0.
        /// </summary>
        public int GetNumberOccupiedPads(List<Node> list)
        {
            int n = 0;

            foreach (Node pad in list)
            {
                if (pad.Occupied)
                    n++;
            }
            return n;
        }

        /// <summary>
        /// Clears the occupied and pad-object-created flags on every virtual helipad, so all of
        /// them pass the occupancy test in GetVirtualHelipadsInRange again.
        /// </summary>
        public void ResetVirtualHelipads()
        {
            foreach (VirtualHelipad pair in offlineDB.virtualHelipads)
            {
                pair.Node.Occupied = false;
                pair.Node.padObjectCreated = false;
            }
        }

        /// <summary>
        /// Chooses helicopter models by how specifically their icaoPreference matches the start of
        /// the requested type code, returning the first non-empty bucket. For "ABC1", a model
        /// preferring "ABC1" wins over one preferring "AB". Only when no preference matches are the
        /// models without a preference returned, and that list may be empty.
        /// </summary>
        public List<OfflineModel> GetHelicoptersByIcao(string icao)
        {

            //first, check for specific code matches
            List<List<OfflineModel>> scores = new List<List<OfflineModel>>();
            // Four buckets indexed by preference length: index 0 for four or more characters, then
            // three, two and one character at indexes 1 to 3.
            scores.Add(new List<OfflineModel>());
            scores.Add(new List<OfflineModel>());
            scores.Add(new List<OfflineModel>());
            scores.Add(new List<OfflineModel>());

            List<OfflineModel> notAssignedVariations = new List<OfflineModel>();

            foreach (OfflineModel model in offlineDB.helicopters)
            {
                if ((model.icaoPreference == null) || (model.icaoPreference.Length == 0))
                    notAssignedVariations.Add(model);
                else
                {
                    // StartsWith is case-sensitive here, so a preference written in a different
                    // case from the requested code never matches.
                    if (icao.StartsWith(model.icaoPreference))
                    {
                        if (model.icaoPreference.Length >= 4)
                        {
                            scores[0].Add(model);
                        };

                        if (model.icaoPreference.Length == 3)
                        {
                            scores[1].Add(model);
                        };

                        if (model.icaoPreference.Length == 2)
                        {
                            scores[2].Add(model);
                        };

                        if (model.icaoPreference.Length == 1)
                        {
                            scores[3].Add(model);
                        };
                    }
                }
            }

            // Buckets are checked from most to least specific, and the whole winning bucket is
            // returned as is.
            for (int i=0; i<scores.Count; i++)
            {
                if (scores[i].Count > 0)
                    return scores[i];
            }

            return notAssignedVariations;

        }

        /// <summary>
        /// Same bucket selection as GetHelicoptersByIcao, applied to offlineDB.militaryplanes; a
        /// requested code shorter than every preference matches none of them, leaving only the
        /// unassigned models.
        /// </summary>
        public List<OfflineModel> GetMilitaryPlanesByIcao(string icao)
        {

            //first, check for specific code matches
            List<List<OfflineModel>> scores = new List<List<OfflineModel>>();
            scores.Add(new List<OfflineModel>());
            scores.Add(new List<OfflineModel>());
            scores.Add(new List<OfflineModel>());
            scores.Add(new List<OfflineModel>());

            List<OfflineModel> notAssignedVariations = new List<OfflineModel>();

            foreach (OfflineModel model in offlineDB.militaryplanes)
            {
                if ((model.icaoPreference == null) || (model.icaoPreference.Length == 0))
                    notAssignedVariations.Add(model);

                else
                {
                    if (icao.StartsWith(model.icaoPreference))
                    {
                        if (model.icaoPreference.Length >= 4)
                        {
                            scores[0].Add(model);
                        };

                        if (model.icaoPreference.Length == 3)
                        {
                            scores[1].Add(model);
                        };

                        if (model.icaoPreference.Length == 2)
                        {
                            scores[2].Add(model);
                        };

                        if (model.icaoPreference.Length == 1)
                        {
                            scores[3].Add(model);
                        };
                    }
                }
            }

            for (int i = 0; i < scores.Count; i++)
            {
                if (scores[i].Count > 0)
                    return scores[i];
            }

            return notAssignedVariations;

        }


        /// <summary>
        /// GA counterpart of the same selection over offlineDB.gaplanes; e.g. "C172" with
        /// preferences "C172" and "C" returns only the "C172" models, while "C208" with the same
        /// two preferences returns the "C" models.
        /// </summary>
        public List<OfflineModel> GetGAPlanesByIcao(string icao)
        {
            //first, check for specific code matches
            List<List<OfflineModel>> scores = new List<List<OfflineModel>>();
            scores.Add(new List<OfflineModel>());
            scores.Add(new List<OfflineModel>());
            scores.Add(new List<OfflineModel>());
            scores.Add(new List<OfflineModel>());

            List<OfflineModel> notAssignedVariations = new List<OfflineModel>();

            foreach (OfflineModel model in offlineDB.gaplanes)
            {
                if ((model.icaoPreference == null) || (model.icaoPreference.Length == 0))
                    notAssignedVariations.Add(model);
                else
                {
                    if (icao.StartsWith(model.icaoPreference))
                    {
                        if (model.icaoPreference.Length >= 4)
                        {
                            scores[0].Add(model);
                        };

                        if (model.icaoPreference.Length == 3)
                        {
                            scores[1].Add(model);
                        };

                        if (model.icaoPreference.Length == 2)
                        {
                            scores[2].Add(model);
                        };

                        if (model.icaoPreference.Length == 1)
                        {
                            scores[3].Add(model);
                        };
                    }
                }
            }

            for (int i = 0; i < scores.Count; i++)
            {
                if (scores[i].Count > 0)
                    return scores[i];
            }

            return notAssignedVariations;
        }
        #endregion

        /// <summary>
        /// Write the various xml files
        /// </summary>
        public void WriteXML()
        {
            // Saves the profile, transponder and offline-model databases in that order, each
            // overwriting its file; icaoDB and aiDB are written by their own methods.
            XmlSerializer writer = new XmlSerializer(typeof(Parameters));
            StreamWriter file = new StreamWriter(configFile);

            writer.Serialize(file, parameters);
            file.Close();

            writer = new XmlSerializer(typeof(Icao24AssignmentDatabase));
            file = new StreamWriter(icao24DbFile);
            writer.Serialize(file, transponderDB);
            file.Close();

            writer = new XmlSerializer(typeof(OfflineModelDB));
            file = new StreamWriter(offlineModelsFile);
            writer.Serialize(file, offlineDB);
            file.Close();



            // In network mode the .pln and .hdf files in the folder named by LltxLocalPath are
            // removed after saving, with per-file failures ignored as in the constructor.
            if (LltxIsNetworked)
            {
                //clear .pln and .hdf files in the local directory
                DirectoryInfo dir = new DirectoryInfo(LltxLocalPath);
                foreach (FileInfo file2 in dir.GetFiles("*.pln"))
                {
                    try
                    {
                        file2.Delete();
                    }
                    catch { }
                }
                foreach (FileInfo file2 in dir.GetFiles("*.hdf"))
                {
                    try
                    {
                        file2.Delete();
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Read the various XML files
        /// </summary>
        public void ReadXML()
        {
            parameters.mode = OPERATION_MODE.LIVE;          //always start in live mode

            // Each file is optional: a missing profile keeps the current Parameters object, and
            // the databases below fall back to empty or built-in contents.
            if (File.Exists(configFile))
            {
                //read parameters
                XmlSerializer reader = new XmlSerializer(typeof(Parameters));
                StreamReader file = new StreamReader(configFile);
                parameters = (Parameters)reader.Deserialize(file);
                file.Close();
            }

            // Read from the relative Default folder; the null check after it gives empty aircraft,
            // airline and airport lists when nothing was loaded, so lookups find nothing instead
            // of dereferencing null lists.
            if (File.Exists(icaoFile))
            {
                //read ICAO assignment database
                XmlSerializer reader = new XmlSerializer(typeof(IcaoAssignmentDatabase));
                StreamReader file = new StreamReader(icaoFile); 
                icaoDB = (IcaoAssignmentDatabase)reader.Deserialize(file);
                file.Close();
            }

            if (icaoDB == null)
            {
                icaoDB = new IcaoAssignmentDatabase();
                icaoDB.AircraftCodes = new List<AircraftCode>();
                icaoDB.AirlineCodes = new List<AirlineCode>();
                icaoDB.AirportCodes = new List<AirportCode>();
            }

            // The transponder database gets an empty assignment list when its file is missing, so
            // AddIcao24Assignment can append to it right away.
            if (File.Exists(icao24DbFile))
            {
                //read ICAO24 assignment database
                XmlSerializer reader = new XmlSerializer(typeof(Icao24AssignmentDatabase));
                StreamReader file = new StreamReader(icao24DbFile);
                transponderDB = (Icao24AssignmentDatabase)reader.Deserialize(file);
                file.Close();
            }

            if (transponderDB == null)
            {
                transponderDB = new Icao24AssignmentDatabase();
                transponderDB.TransponderAssignments = new List<Icao24Assignment>();
            }

            if (File.Exists(offlineModelsFile))
            {
                //read OFFLINE MODEL assignment database
                XmlSerializer reader = new XmlSerializer(typeof(OfflineModelDB));
                StreamReader file = new StreamReader(offlineModelsFile);
                offlineDB = (OfflineModelDB)reader.Deserialize(file);
                file.Close();
            }

            // Without a saved offline-model file, the three lists are seeded with built-in
            // helicopter, military and GA entries, each pairing a title with a type code and a
            // flag passed to OfflineModel.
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


            // The helipad list is rebuilt when missing or holding fewer than two pads, so a saved
            // list of a single pad is also replaced by the three built-in pads; only the first of
            // these sets showPadObject.
            if ((offlineDB.virtualHelipads == null) || (offlineDB.virtualHelipads.Count < 2))
            {
                offlineDB.virtualHelipads = new List<VirtualHelipad>();

                VirtualHelipad pad1 = new VirtualHelipad();
                pad1.icao = "EHTP";
                pad1.latitude = 51.959372;
                pad1.longitude = 4.0899278;
                pad1.altitude = 0.0;
                pad1.headingDegrees = 120;
                pad1.isMilitary = false;
                pad1.showPadObject = true;
                offlineDB.virtualHelipads.Add(pad1);

                pad1 = new VirtualHelipad();
                pad1.icao = "NS01";
                pad1.latitude = 52.200833;
                pad1.longitude = 3.487330;
                pad1.altitude = 147;
                pad1.headingDegrees = 210;
                pad1.isMilitary = false;
                offlineDB.virtualHelipads.Add(pad1);

                pad1 = new VirtualHelipad();
                pad1.icao = "NS02";
                pad1.latitude = 61.214611;
                pad1.longitude = 2.272951;
                pad1.altitude = 116;
                pad1.headingDegrees = 210;
                pad1.isMilitary = false;
                offlineDB.virtualHelipads.Add(pad1);

            }

            // defaultDb is created anew on every call, after the other databases, and
            // GetModelFromDatabase relies on it in its default step.
            defaultDb = new DefaultAcModels();
        }

        /// <summary>
        /// Chooses the aircraft database file from AiModelsType, copies the shipped version from
        /// modelDatabasePath into the documents folder on first use, then loads the local copy. If
        /// the shipped copy carries a higher version the user is asked, and on Yes the local file
        /// is overwritten and read again. When neither file exists, only CUSTOM_MODELS gets a new
        /// empty database; other types leave aiDB as it was.
        /// </summary>
        public void ReadAircraftDatabase()
        {
            // preset default content
            if (AiModelsType == CUSTOM_MODELS) aircraftFile = "BellaRia_Aircraft_DB_custom.xml";
            // A value outside the eight constants matches none of these lines and keeps the file
            // name from the previous call.
            if (AiModelsType == MT6_MODELS) aircraftFile = "BellaRia_Aircraft_DB_MT6.xml";
            if (AiModelsType == UT2_MODELS) aircraftFile = "BellaRia_Aircraft_DB_UT2.xml";
            if (AiModelsType == UTLIVE_MODELS) aircraftFile = "BellaRia_Aircraft_DB_UTL.xml";
            if (AiModelsType == WOAI_MODELS) aircraftFile = "BellaRia_Aircraft_DB_WOAI.xml";
            if (AiModelsType == BVAI_MODELS) aircraftFile = "BellaRia_Aircraft_DB_BVAI.xml";
            if (AiModelsType == FLAI_MODELS) aircraftFile = "BellaRia_Aircraft_DB_FLAI.xml";
            if (AiModelsType == AIGAIM_MODELS) aircraftFile = "BellaRia_Aircraft_DB_AIGAIM.xml";

            string path = Path.Combine(documentsPath, aircraftFile);
            if (!File.Exists(path))
            {
                //if LLTX database does not exist in documents folder yet, we simply copy it from model database location
                if (File.Exists(Path.Combine(modelDatabasePath, aircraftFile)))
                    File.Copy(Path.Combine(modelDatabasePath, aircraftFile), Path.Combine(documentsPath, aircraftFile));
            }

            if (File.Exists(path))
            {
                XmlSerializer reader;
                StreamReader file;

                //read the existing database first from documents folder
                reader = new XmlSerializer(typeof(AiModelDatabase));
                file = new StreamReader(Path.Combine(documentsPath, aircraftFile));
                aiDB = (AiModelDatabase)reader.Deserialize(file);
                file.Close();

                //check for version - if a new version is available we ask if it should be updated
                string path2 = Path.Combine(modelDatabasePath, aircraftFile);
                if (File.Exists(path2))
                {
                    file = new StreamReader(path2);
                    AiModelDatabase tmpAiDb = (AiModelDatabase)reader.Deserialize(file);
                    file.Close();

                    // Only a higher shipped version triggers the prompt; equal or lower versions
                    // leave the local copy, including models added through AddModelToDataBase and
                    // broken titles, untouched.
                    if (tmpAiDb.version > aiDB.version)
                    {
                        // Shows a modal message box and waits for the answer before going on.
                        if (System.Windows.Forms.MessageBox.Show("Your local aircraft database is deprecated. Update now?", "LLTX Database check", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation) == DialogResult.Yes)
                        {
                            // The copy overwrites the local file and its edits, and the file is
                            // then read again so aiDB holds the shipped contents.
                            File.Copy(Path.Combine(modelDatabasePath, aircraftFile), Path.Combine(documentsPath, aircraftFile), true);

                            //and read it again
                            reader = new XmlSerializer(typeof(AiModelDatabase));
                            file = new StreamReader(Path.Combine(documentsPath, aircraftFile));
                            aiDB = (AiModelDatabase)reader.Deserialize(file);
                            file.Close();
                        }
                    }
                }
            }
            else
            {
                 if (AiModelsType == CUSTOM_MODELS)
                 {
                   //create a new database object
                   aiDB = new AiModelDatabase();
                   aiDB.models = new List<AiModel>();
                 }
            }
        }

        /// <summary>
        /// Overwrites the aircraft database in the documents folder with the in-memory aiDB, under
        /// the file name chosen by the last ReadAircraftDatabase call.
        /// </summary>
        public void WriteAircraftDatabase()
        {
            //write aircraft database
            XmlSerializer writer = new XmlSerializer(typeof(AiModelDatabase));
            StreamWriter file = new StreamWriter(Path.Combine(documentsPath, aircraftFile));

            writer.Serialize(file, aiDB);
            file.Close();
        }

        /// <summary>
        /// Writes icaoDB back to the relative Default folder it was read from.
        /// </summary>
        public void WriteIcaoDatabase()
        {
            //write ICAO database
            XmlSerializer writer = new XmlSerializer(typeof(IcaoAssignmentDatabase));
            StreamWriter file = new StreamWriter(icaoFile);

            writer.Serialize(file, icaoDB);
            file.Close();
        }

        /// <summary>
        /// Each line starts with the local time followed by a dot and the millisecond count; the
        /// file is opened in append mode and closed on every call, so each entry is on disk once
        /// the call returns.
        /// </summary>
        public void logIt(string s)
        {
            DateTime now = DateTime.Now;

            if (LogToConsole)
            {
                Console.WriteLine(now + "." + now.Millisecond + " : " + s);
            }
            else
            {
                using (StreamWriter file = new StreamWriter(logFileName, true))
                {
                    file.WriteLine(now + "." + now.Millisecond + " : " + s);
                }

            }
        }

        /// <summary>
        /// Delegates to Parameters.ResetDefaults; nothing is saved until WriteXML runs.
        /// </summary>
        public void RevertToDefault()
        {
            parameters.ResetDefaults();
        }

        /// <summary>
        /// convert int to 2 digits
        /// </summary>
        /// <param name="val">int value</param>
        /// <returns>2 or 3 digits value</returns>
        public static string make2Digits(int val)
        {
            // Pads values below 10 with a leading zero and cuts values of 100 or more to their
            // last three digits: 7 gives "07", 42 stays "42", 123 stays "123" and 12345 gives
            // "345".
            string res = "" + val;
            if (val < 10)
            {
                res = "0" + res;
            }
            if (val >= 100)
            {
                res = res.Substring(res.Length - 3);
            }
            return res;
        }

        /// <summary>
        /// Returns the executable path of the first running process with the given name, or a fixed
        /// install path when none runs or reading its main module throws, which the catch swallows.
        /// </summary>
        public string GetProcessPath(String name)
        {
            try
            {
                Process[] prcs = Process.GetProcessesByName(name);
                if (prcs.Length != 0)
                {
                    return prcs[0].MainModule.FileName;
                }
            }
            catch { };
            return @"C:\Program Files (x86)\Lockheed Martin\Prepar3D v3";
        }

        /// <summary>
        /// True when at least one process with that name exists; any error while listing processes
        /// yields false.
        /// </summary>
        public bool isProcessRunning(String name)
        {
            try
            {
                Process[] prcs = Process.GetProcessesByName(name);
                if (prcs.Length != 0)
                {
                    return true;
                }
            }
            catch { };
            return false;
        }

        /// <summary>
        /// Formats a latitude as hemisphere, whole degrees, whole minutes and seconds with two
        /// decimals. For -33.8675: hemisphere S, degrees 33, minutes floor(0.8675 × 60) = 52,
        /// seconds (0.8675 − 52/60) × 3600 ≈ 3.00, giving S33° 52' 3.00". Only values above zero
        /// get N, so 0 is shown as S.
        /// </summary>
        public string GetLatStr(double latitudeFar)
        {

            string text = "";

            if (latitudeFar > 0)
            {
                text = "N";
            }
            else
            {
              text = "S";
            }
            // Works on the absolute value so the degree and minute parts are never negative; the
            // sign only decides the hemisphere letter.
            double lat = Math.Abs(latitudeFar);
            double dig = Math.Floor(lat);
            text = text + Math.Abs(Convert.ToInt32(dig)) + "° ";
            double dig2 = Math.Floor((lat - dig) * 60);
            text = text + Math.Abs(Convert.ToInt32(dig2)) + "' ";
            double dig3 = (lat - dig - dig2 / 60) * 3600;
            // Uses the en-US culture, so the seconds always use a dot as decimal separator.
            text = text + Math.Round(dig3, 2).ToString("F2", Definitions.Instance.culture) + "\"";

            return text;
        }


        /// <summary>
        /// Same degree, minute and second breakdown as GetLatStr, but with the hemisphere test
        /// reversed: only negative values get W, so 0 is shown as E. For 4.5 the result is E4° 30'
        /// 0.00".
        /// </summary>
        public string GetLonStr(double longitudeFar)
        {

            string text = "";

            if (longitudeFar < 0)
            {
                text = "W";
            }
            else
            {
                text = "E";
            }
            double lon = Math.Abs(longitudeFar);
            double dig = Math.Floor(lon);
            text = text + Math.Abs(Convert.ToInt32(dig)) + "° ";
            double dig2 = Math.Floor((lon - dig) * 60);
            text = text + Math.Abs(Convert.ToInt32(dig2)) + "' ";
            double dig3 = (lon - dig - dig2 / 60) * 3600;
            text = text + Math.Round(dig3, 2).ToString("F2", Definitions.Instance.culture) + "\"";

            return text;
        }
    }
}
