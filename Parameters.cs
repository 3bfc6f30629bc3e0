/*
 * Holds the program's user settings as public auto-properties. The constructor and ResetDefaults
 * assign them matching starting values without any validation or range check. autoRefreshWeather,
 * autoRefreshTime and movementImperfection are set by neither, so they start as false and
 * ResetDefaults does not change them.
 */
namespace BellaRia
{
    /// <summary>
    /// Plain settings container. Every property has a public setter, so any caller can change any
    /// value at any time.
    /// </summary>
    public class Parameters
    {
        public bool autoStart { get; set; }
        public int mainRefreshClock { get; set; }
        public bool suspendRefresh { get; set; }
        public bool allowArtificialAi { get; set; }
        public double parkingTime { get; set; }
        public bool autoRefreshWeather { get; set; }
        public bool autoRefreshTime { get; set; }
        public bool useLongAirlineNames { get; set; }
        public bool addFlightInfo { get; set; }
        public bool addStaticAircraft { get; set; } // switch off: no AI aircraft will be shown on ground
        public bool staticByGateCodes { get; set; } // if set to true, static aircraft will be added if gate code is set, otherwise percentage is used
        public int staticAircraftPercentage { get; set; } // percentage of static aircraft shown on ground
        /// <summary>
        /// Defaults to OPERATION_MODE.LIVE with DATASOURCE.OPENSKY as the data source.
        /// ResetDefaults restores both.
        /// </summary>
        public OPERATION_MODE mode { get; set; }
        public int aiModelsType { get; set; }
        public double autoSpotMinutes { get; set; }
        public bool autoSpotPreferLanding { get; set; }
        public bool autoSpotPreferTakeoff { get; set; }
        public bool autoSpotIncludeTaxi { get; set; }
        public bool useSimHeliFlightModel { get; set; }

        public bool useSimulatorTime { get; set; }
        public double aglLimit { get; set; }
        public bool taxiIn { get; set; }
        public bool takeoff { get; set; }
        public bool removeDefault { get; set; }
        public int radarRange { get; set; }
        /// <summary>
        /// Starts empty. ResetDefaults empties it again along with mode and datasource, even though
        /// the comment on that method advises against resetting them.
        /// </summary>
        public string simObjectsDir { get; set; }
        public DATASOURCE datasource { get; set; }
        /// <summary>
        /// The service address properties get fixed defaults in both methods, so ResetDefaults
        /// discards any address the user changed.
        /// </summary>
        public string realTrafficUrl { get; set; }
        public string openSkyUrl { get; set; }
        public string adsbExUrl { get; set; }
        public string flightAwareUrl { get; set; }
        public double flightAwareFeeClass2 { get; set; }
        public double flightAwareFeeClass3 { get; set; } // as of 6-2020   (3ct per query)/15 (one query returns max 15 aircraft)
        /// <summary>
        /// Fallback model title strings, one per aircraft class, reset to the same fixed names by
        /// both methods.
        /// </summary>
        public string defaultAirliner { get; set; }
        public string defaultRegional { get; set; }
        public string defaultBusiJet { get; set; }
        public string defaultProp { get; set; }
        public string defaultGA { get; set; }
        public string defaultTwin { get; set; }
        public string defaultHelo { get; set; }

        public bool lltxIsNetworked { get; set; }
        public string lltxLocalPath { get; set; }
        public string lltxRemotePath { get; set; }
        public string geLivePath { get; set; }
        public string geRemotePath { get; set; }
        public int geLiveInterval { get; set; }
        public bool geAutoStart { get; set; }
        public bool geLiveShowUser { get; set; }
        public bool geFollowUser { get; set; }
        public bool geLiveShowRoutes { get; set; }
        public bool geLiveShowAllRoutes { get; set; }
        public bool geIsNetworked { get; set; }
        public int geRouteTimelength { get; set; }
        public bool geOfflineTraffic { get; set; }
        public bool showAiTraffic { get; set; }
        /// <summary>
        /// Unlike the other percentages, which are int or double, this one is unsigned.
        /// </summary>
        public uint showAiTrafficPercentage { get; set; }
        public double showAiTrafficThresholdAlt { get; set; }
        public bool addOfflineTraffic { get; set; }
        /// <summary>
        /// The offline traffic percentages all default to 100.0.
        /// </summary>
        public double offlineTrafficPercent { get; set; }
        public double offlineTrafficPercentGA { get; set; } // all others are airliner
        public double offlineTrafficPercentHelo { get; set; }
        public double offlineTrafficPercentMil { get; set; }

        // movimentation
        public int dampeningFactor { get; set; }
        public int forwardAccuracy { get; set; }
        public int sidewaysAccuracy { get; set; }
        public int verticalAccuracy { get; set; }
        public bool movementImperfection { get; set; }

        // radar limits
        public bool lowerAltitudeLimit { get; set; }
        public double lowerAltitudeRange { get; set; }

        // auto adjust radar range
        public bool autoAdjustRange { get; set; }

        // route type
        public ROUTING_TYPE routeType { get; set; }

        /// <summary>
        /// Builds the default settings. Any property not assigned here keeps the C# default of
        /// false, 0 or null.
        /// </summary>
        public Parameters()
        {
            autoStart = false;
            mode = OPERATION_MODE.LIVE;
            datasource = DATASOURCE.OPENSKY;
            suspendRefresh = false;
            useSimulatorTime  = false;
            mainRefreshClock = 15;
            simObjectsDir = "";
            radarRange = 80;
            // Takes its default from the Definitions.CUSTOM_MODELS constant; both methods use the
            // same constant.
            aiModelsType = Definitions.CUSTOM_MODELS;
            autoSpotMinutes = 3.0;
            removeDefault = false;
            aglLimit = 200;
            taxiIn = true;
            takeoff = true;

            realTrafficUrl = "http://www.inside.net/ss/realtraffic-for-psx/";
            openSkyUrl = "https://opensky-network.org/";
            adsbExUrl = "https://www.adsbexchange.com";
            flightAwareUrl = "https://flightaware.com/";
            flightAwareFeeClass2 = 0.0079;
            flightAwareFeeClass3 = 0.002;   // 3ct per query
            allowArtificialAi = true;
            useLongAirlineNames = true;
            addFlightInfo = false;
            lowerAltitudeRange = 15000;
            lowerAltitudeLimit = false;
            autoAdjustRange = false;
            addStaticAircraft = true;
            staticByGateCodes = true;
            staticAircraftPercentage = 25;

            defaultAirliner = "Commercial Airliner Paint2";
            defaultRegional = "Bombardier CRJ 700 Paint1";
            defaultProp = "de Havilland Dash 8-100 Paint1";
            defaultGA = "Mooney Acclaim With G1000";
            defaultTwin = "Beech Baron 58 Paint1";
            defaultHelo = "Robinson R22 Paint1";
            defaultBusiJet = "Learjet 45";

            geRemotePath = "";
            geLivePath = "";
            geLiveInterval = 2;
            geAutoStart = true;
            geLiveShowUser = true;
            geFollowUser = true;
            geIsNetworked = false;
            geRouteTimelength = 5;

            showAiTraffic = false;
            showAiTrafficPercentage = 30;
            showAiTrafficThresholdAlt = 1500;

            // The lltx settings are assigned only here. ResetDefaults leaves them as they are, so
            // networked LLTX paths survive a reset.
            lltxRemotePath = "";
            lltxLocalPath = "";
            lltxIsNetworked = false;

            dampeningFactor = 9;
            forwardAccuracy = 15;
            sidewaysAccuracy = 15;
            verticalAccuracy = 15;

            // parkingTime defaults to 60 in both methods.
            parkingTime = 60;

            routeType = ROUTING_TYPE.STRAIGHT;
            geLiveShowRoutes = false;
            geLiveShowAllRoutes = false;
            geOfflineTraffic = true;

            autoSpotPreferLanding = false;
            autoSpotPreferTakeoff = false;
            autoSpotIncludeTaxi = false;

            addOfflineTraffic = false;
            offlineTrafficPercent = 100.0;
            offlineTrafficPercentGA = 100.0;
            offlineTrafficPercentHelo = 100.0;
            offlineTrafficPercentMil = 100.0;

            useSimHeliFlightModel = false;
        }

        // reset Parameters similar to construcor (resetting mode, datasource, simObjectsDir not recommended)
        public void ResetDefaults()
        {
            // Sets the same values as the constructor in a different order. Every property the
            // constructor sets is reset except lltxRemotePath, lltxLocalPath and lltxIsNetworked.
            autoStart = false;
            datasource = DATASOURCE.OPENSKY;
            mode = OPERATION_MODE.LIVE;
            suspendRefresh = false;
            useSimulatorTime = false;
            mainRefreshClock = 15;
            simObjectsDir = "";
            radarRange = 80;
            // Reset to the same Definitions.CUSTOM_MODELS constant the constructor uses.
            aiModelsType = Definitions.CUSTOM_MODELS;
            removeDefault = false;
            aglLimit = 200;
            taxiIn = true;
            takeoff = true;

            realTrafficUrl = "http://www.inside.net/ss/realtraffic-for-psx/";
            openSkyUrl = "https://opensky-network.org/";
            adsbExUrl = "https://www.adsbexchange.com";
            flightAwareUrl = "https://flightaware.com/";
            flightAwareFeeClass2 = 0.0079;
            flightAwareFeeClass3 = 0.002;   // 3ct per query
            allowArtificialAi = true;
            useLongAirlineNames = true;
            addFlightInfo = false;
            addStaticAircraft = true;
            staticByGateCodes = true;
            staticAircraftPercentage = 25;

            // dampening and weight
            dampeningFactor = 9;
            forwardAccuracy = 15;
            sidewaysAccuracy = 15;
            verticalAccuracy = 15;

            // Fallback models go back to the fixed names, discarding user choices.
            defaultAirliner = "Commercial Airliner Paint2";
            defaultRegional = "Bombardier CRJ 700 Paint1";
            defaultProp = "de Havilland Dash 8-100 Paint1";
            defaultGA = "Mooney Acclaim With G1000";
            defaultTwin = "Beech Baron 58 Paint1";
            defaultHelo = "Robinson R22 Paint1";
            defaultBusiJet = "Learjet 45";

            geRemotePath = "";
            geLivePath = "";
            geLiveInterval = 2;
            geAutoStart = true;
            geLiveShowUser = true;
            geFollowUser = true;
            geIsNetworked = false;
            geRouteTimelength = 5;

            showAiTraffic = false;
            showAiTrafficPercentage = 30;
            showAiTrafficThresholdAlt = 1500;

            lowerAltitudeRange = 15000;
            lowerAltitudeLimit = false;
            autoAdjustRange = false;

            parkingTime = 60;

            routeType = ROUTING_TYPE.STRAIGHT;
            geLiveShowRoutes = false;
            geLiveShowAllRoutes = false;
            geOfflineTraffic = true;

            // The auto-spot settings are reset together here; the constructor sets autoSpotMinutes
            // earlier but to the same 3.0.
            autoSpotMinutes = 3.0;
            autoSpotPreferLanding = false;
            autoSpotPreferTakeoff = false;
            autoSpotIncludeTaxi = false;

            addOfflineTraffic = false;
            offlineTrafficPercent = 100.0;
            offlineTrafficPercentGA = 100.0;
            offlineTrafficPercentHelo = 100.0;
            offlineTrafficPercentMil = 100.0;

            useSimHeliFlightModel = false;
        }
    }
}
