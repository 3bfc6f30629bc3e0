/*
 * Rebuilds the runway database, and optionally the airway and waypoint database, from the .bgl
 * files of every active scenery folder, inside a small form that shows counts and progress. The
 * button starts or cancels a BackgroundWorker. DoWork walks the scenery entries from SceneryFinder
 * and writes airports, runways, helipads, taxi points, parkings and taxi links through the shared
 * profile's rwDB, collecting waypoint routes along the way. A second pass links those routes into
 * ordered airway chains in routeDB. Writes are batched in transactions that are committed and
 * reopened every 498 counted rows, progress is reported to the UI thread at each batch, and
 * completion closes the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using BellaRia.Bgl;

namespace BellaRia.Database
{
    /// <summary>
    /// The three read-only boxes show the airport, runway and waypoint counts, first as read from
    /// the databases and then from each progress report.
    /// </summary>
    public class SceneryScanner : Form
    {
        private Button button1;
        private TextBox tbRwys;
        private Label label1;
        private TextBox tbApts;
        private Label label2;
        /// <summary>
        /// Runs DoWork off the UI thread; InitializeComponent sets it to report progress and to
        /// accept cancellation.
        /// </summary>
        private BackgroundWorker bgWSceneryScanner;
        private ProgressBar pBScan;
        private CheckBox cbNavData;
        private TextBox tbWps;
        private Label label3;
        private IContainer components = null;

        /// <summary>
        /// Shared singleton whose rwDB and routeDB are read by the constructor and rewritten by the
        /// scan.
        /// </summary>
        Definitions profile = Definitions.Instance;
        public SceneryScanner()
        {
            InitializeComponent();
            // The boxes start with what the databases already hold, before any scan runs.
            tbApts.Text = "" + profile.rwDB.GetNumberOfAirports();
            tbRwys.Text = "" + profile.rwDB.GetNumberOfRunways();
            tbWps.Text = "" + profile.routeDB.GetNumberOfWaypoints();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // The button caption doubles as the state flag: a caption starting with "Scan" means
            // no scan is running.
            if (button1.Text.StartsWith("Scan"))
            {
                pBScan.Value = 0;
                button1.Text = "Stop scanning";
                bgWSceneryScanner.RunWorkerAsync();
            }
            else
            {
                // CancelAsync only sets CancellationPending, and DoWork checks it before each .bgl
                // file, so the scan stops at the next file. The button stays disabled because
                // completion closes the form.
                bgWSceneryScanner.CancelAsync();
                button1.Text = "Scan scenery library";
                button1.Enabled = false;
            }
        }

        /// <summary>
        /// Runs on the worker thread. Runway data is always cleared, but route data only when the
        /// nav box is ticked, so a scan with the box unticked leaves existing waypoints in place.
        /// </summary>
        private void bgWSceneryScanner_DoWork(object sender, DoWorkEventArgs e)
        {
            profile.rwDB.ClearDatabase();
            SceneryFinder sceneryFinder = new SceneryFinder();
            // This call runs before the try block, so its exceptions reach RunWorkerCompleted as
            // e.Error rather than the log.
            sceneryFinder.ReadSceneryCfgs();

            int progressCounter = 0;

            int numberOfApts = 0;
            // numberOfRwys is a row counter for batching, not a runway total: each stored runway
            // pair, helipad, taxi point, parking, taxi link, airport and waypoint route adds one,
            // and it resets at 498.
            int numberOfRwys = 0;
            int numberOfWps = 0;
            // Counts the runways kept; this is the value the runway box shows during the scan.
            int tmpRwId = 0;

            // Keyed by ICAO code, it holds the record kept for each airport so that later copies
            // from other files or scenery entries are skipped.
            Dictionary<string, AirportSubSection> airports = new Dictionary<string, AirportSubSection>();
            // Every route row inserted into routeDB, kept for the chaining pass after the scan.
            List<Waypoint> waypoints = new List<Waypoint>();

            // max is only the denominator of the progress estimate, e.g. a counter of 13500
            // against 27000 gives 50 percent. Reading nav data raises it because route rows also
            // advance counter.
            int max = 27000;
            if (cbNavData.Checked)
            {
                profile.routeDB.ClearDatabase();
                max = 127000;
            }

            // Inserts are grouped into one transaction, which is committed and reopened each time
            // the row counter reaches 498.
            profile.rwDB.BeginTransaction();
            // Counts accepted airports and every route row seen, and feeds the progress
            // percentage.
            int counter = 0;
            try
            {
                foreach (SceneryElement sceneryElement in sceneryFinder.sections)
                {
                    // Inactive entries and entries with no local path are skipped.
                    if (sceneryElement.Active && sceneryElement.Local != null)
                    {
                        // path to scenery folder single scenery element
                        List<WayPointSubSection> tmpNavWaypoints = new List<WayPointSubSection>();
                        string path = sceneryElement.Local;
                        // A relative path is resolved against the package folder for entries from
                        // an add-on XML and against the simulator folder otherwise. When the
                        // simulator folder is unknown, the entry is skipped.
                        if (!System.IO.Path.IsPathRooted(path))
                        {
                            if (sceneryElement.parent == PARENT.ADDONXML)
                            {
                                path = System.IO.Path.Combine(sceneryElement.packageRef.Path, path);
                            }
                            else
                            {
                                if (sceneryFinder.PathToSimulator == null) continue;
                                path = System.IO.Path.Combine(sceneryFinder.PathToSimulator, path);
                            }
                        }
                        // Appends a scenery subfolder unless the path already ends in one,
                        // compared case-insensitively; e.g. a path ending in \Addon becomes
                        // \Addon\scenery, while one ending in \Addon\Scenery is kept as is.
                        if (!path.ToLower().EndsWith("" + Path.DirectorySeparatorChar + "scenery"))
                            path = Path.Combine(path, "scenery");
                        DirectoryInfo tmpDi = new DirectoryInfo(path);
                        // A folder that does not exist is passed over without notice.
                        if (tmpDi.Exists)
                        {
                            foreach (FileInfo file in tmpDi.GetFiles("*.bgl"))
                            {
                                // Setting e.Cancel and returning still runs the finally block, so
                                // rows written up to this point are committed.
                                if (bgWSceneryScanner.CancellationPending)
                                {
                                    e.Cancel = true;
                                    return;
                                }
                                // Empty files are skipped before Header tries to parse them.
                                if (file.Length > 0)
                                {
                                    using (FileStream fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
                                    {
                                        // Header parses the stream into sections, and each
                                        // subsection of a section carries typed records in
                                        // subSectionData.
                                        Header header = new Header(fs);
                                        foreach (Section section in header.sections)
                                        {
                                            // Sections of type 0x22 are read as waypoint records
                                            // only when the nav box is ticked. They are buffered
                                            // for the current scenery entry and stored after all
                                            // of its files.
                                            if (cbNavData.Checked && section.type == 0x22)
                                            {
                                                foreach (SubSection subSection in section.subSections)
                                                {
                                                    foreach (WayPointSubSection wp in subSection.subSectionData)
                                                    {
                                                        tmpNavWaypoints.Add(wp);
                                                    }
                                                }
                                            }
                                            // Sections of type 0x03 are read as airport records.
                                            if (section.type == 0x03)
                                            {
                                                foreach (SubSection subSection in section.subSections)
                                                {
                                                    foreach (AirportSubSection airport in subSection.subSectionData)
                                                    {
                                                        // Airports with neither runways nor start positions
                                                        // are ignored and do not advance counter.
                                                        if (airport.numRunways > 0 || airport.numStart > 0)
                                                        {
                                                            counter++;
                                                            AirportSubSection currentAirport;
                                                            // If the same ICAO was already kept with no runways
                                                            // and this copy has runways, the kept copy is
                                                            // dropped from the dictionary and its rows are
                                                            // deleted from rwDB, so this copy replaces it.
                                                            // Otherwise the first copy stays and this one is
                                                            // skipped below.
                                                            if (airports.TryGetValue(airport.icao, out currentAirport))
                                                            {
                                                                if (currentAirport.numRunways == 0 && airport.numRunways > 0)
                                                                {
                                                                    airports.Remove(airport.icao);
                                                                    profile.rwDB.DeleteAirport(airport.icao);
                                                                }
                                                            }
                                                            if (!airports.ContainsKey(airport.icao))
                                                            {
                                                                // Name markers set military and clear civillian.
                                                                // Parking types below can set either flag later, so
                                                                // both can end up true.
                                                                bool military = false;
                                                                bool civillian = true;
                                                                if (airport.nameRec != null && airport.nameRec.name != null)
                                                                {
                                                                    if (airport.nameRec.name.Contains(" AB") || airport.nameRec.name.Contains(" AAF") || airport.nameRec.name.Contains(" AFB") ||
                                                                        airport.nameRec.name.Contains(" AF ") || airport.nameRec.name.EndsWith(" AF") ||
                                                                        airport.nameRec.name.Contains(" Mil ") || airport.nameRec.name.EndsWith(" Mil") || airport.nameRec.name.Contains("ilitary"))
                                                                    {
                                                                        military = true;
                                                                        civillian = false;
                                                                    }
                                                                }
                                                                // The airport is added to the dictionary before its
                                                                // child rows, so any later copy of this ICAO is
                                                                // found as already present.
                                                                airports.Add(airport.icao, airport);
                                                                if (cbNavData.Checked)
                                                                    tmpNavWaypoints.AddRange(airport.wayPoints);
                                                                double maxRwLength = 0;
                                                                // Holds the sum of latitude, longitude, rounded
                                                                // length and number for each stored runway; a runway
                                                                // whose sum repeats is treated as a duplicate and
                                                                // skipped.
                                                                List<double> eliminateDupes = new List<double>();
                                                                foreach (RunwaySubSection rw in airport.runways)
                                                                {
                                                                    // Closed runways and runways shorter than 500 are
                                                                    // left out entirely, including from maxRwLength,
                                                                    // which becomes the airport's rwlength.
                                                                    if (!rw.closed && rw.length >= 500)
                                                                    {
                                                                        if (rw.length > maxRwLength) maxRwLength = rw.length;
                                                                        {
                                                                            // The first block stores the runway's start end,
                                                                            // with the heading measured from the start point to
                                                                            // the end point.
                                                                            RunwayInformation rwInfo = new RunwayInformation();
                                                                            rwInfo.icao = airport.icao;
                                                                            rwInfo.rwnum = rw.rwnum;
                                                                            rwInfo.rwid = rw.rwid;
                                                                            rwInfo.latitude = rw.startPoint.Latitude;
                                                                            rwInfo.longitude = rw.startPoint.Longitude;
                                                                            rwInfo.heading = GeoCalc.degreeBearing(rw.startPoint, rw.endPoint);
                                                                            rwInfo.length = Math.Round(rw.length);
                                                                            rwInfo.width = Math.Round(rw.width);
                                                                            double test = rwInfo.latitude + rwInfo.longitude + rwInfo.length + rwInfo.rwnum;
                                                                            if (eliminateDupes.Contains(test))
                                                                            {
                                                                                // continue moves on to the next runway, so the
                                                                                // reciprocal end is not stored and neither runway
                                                                                // counter advances.
                                                                                continue;
                                                                            }
                                                                            eliminateDupes.Add(test);
                                                                            profile.rwDB.AddRunway(rwInfo);
                                                                        }
                                                                        {
                                                                            // The second block stores the opposite end, with the
                                                                            // same rwid, the position at endPoint and the
                                                                            // heading pointing back toward startPoint.
                                                                            RunwayInformation rwInfo = new RunwayInformation();
                                                                            rwInfo.icao = airport.icao;
                                                                            rwInfo.rwid = rw.rwid;
                                                                            // The reciprocal number adds 18 to the last two
                                                                            // digits, wraps past 36 and keeps the hundreds part:
                                                                            // 27 gives 45 and then 9, 18 gives 36, and 109 gives
                                                                            // 27 plus 100, which is 127.
                                                                            int prefix = rw.rwnum / 100;
                                                                            rwInfo.rwnum = (rw.rwnum % 100) + 18;
                                                                            if (rwInfo.rwnum > 36)
                                                                            {
                                                                                rwInfo.rwnum -= 36;
                                                                            }
                                                                            rwInfo.rwnum += 100 * prefix;
                                                                            rwInfo.latitude = rw.endPoint.Latitude;
                                                                            rwInfo.longitude = rw.endPoint.Longitude;
                                                                            rwInfo.heading = GeoCalc.degreeBearing(rw.endPoint, rw.startPoint);
                                                                            rwInfo.length = Math.Round(rw.length);
                                                                            rwInfo.width = Math.Round(rw.width);
                                                                            profile.rwDB.AddRunway(rwInfo);
                                                                        }
                                                                        // Both ends together count as a single row here,
                                                                        // while tmpRwId counts runways kept.
                                                                        numberOfRwys++;
                                                                        tmpRwId++;
                                                                    }
                                                                }

                                                                // Helipads are stored with a rounded heading and
                                                                // pass through no size filter.
                                                                foreach (HelipadSubSection hp in airport.helipads)
                                                                {
                                                                    HelipadInformation hpInfo = new HelipadInformation();
                                                                    hpInfo.icao = airport.icao;
                                                                    hpInfo.latitude = hp.location.Latitude;
                                                                    hpInfo.longitude = hp.location.Longitude;
                                                                    hpInfo.heading = Math.Round(hp.heading);
                                                                    profile.rwDB.AddHelipad(hpInfo);
                                                                    numberOfRwys++;
                                                                }
                                                                // Taxi points keep their index so that the taxi
                                                                // links below can refer to them by source and target
                                                                // index.
                                                                foreach (TaxiwayPointSubSection points in airport.taxiPoints)
                                                                {
                                                                    foreach (TaxiwayPoint point in points.points)
                                                                    {
                                                                        TaxiPointInformation tpInfo = new TaxiPointInformation();
                                                                        tpInfo.icao = airport.icao;
                                                                        tpInfo.index = point.index;
                                                                        tpInfo.latitude = point.latitude;
                                                                        tpInfo.longitude = point.longitude;
                                                                        tpInfo.flag = point.flag;
                                                                        profile.rwDB.AddTaxiPoint(tpInfo);
                                                                        numberOfRwys++;
                                                                    }
                                                                }
                                                                foreach (ParkingSubSection parkings in airport.parkings)
                                                                {
                                                                    foreach (TaxiwayParking park in parkings.parkings)
                                                                    {
                                                                        GateInformation gInfo = new GateInformation();
                                                                        gInfo.icao = airport.icao;
                                                                        gInfo.description = park.GateName;
                                                                        gInfo.latitude = park.latitude;
                                                                        gInfo.longitude = park.longitude;
                                                                        gInfo.heading = park.heading;
                                                                        gInfo.radius = park.radius;
                                                                        gInfo.index = park.index;
                                                                        gInfo.teeOffset_1 = park.teeOffset_1;
                                                                        gInfo.teeOffset_2 = park.teeOffset_2;
                                                                        gInfo.teeOffset_3 = park.teeOffset_3;
                                                                        gInfo.teeOffset_4 = park.teeOffset_4;
                                                                        gInfo.parkingType = park.GateType;
                                                                        // Parking type codes 6 and 7 set military, and codes
                                                                        // 8 to 10 set civillian; neither flag is ever
                                                                        // cleared here.
                                                                        if (park.gateTypeCode == 6 || park.gateTypeCode == 7) military = true;
                                                                        if (park.gateTypeCode == 8 || park.gateTypeCode == 9 || park.gateTypeCode == 10) civillian = true;
                                                                        // Each airline code is followed by a bar, e.g. AB
                                                                        // and CD give "AB|CD|", and a parking with no codes
                                                                        // gives an empty string.
                                                                        string icaos = "";
                                                                        foreach (string icao in park.icaoCodes) icaos += icao + "|";
                                                                        gInfo.airlineCodes = icaos;
                                                                        profile.rwDB.AddGateinformation(gInfo);
                                                                        numberOfRwys++;
                                                                    }
                                                                }
                                                                // Each taxi path becomes a link between two taxi
                                                                // point indexes, carrying its type and runway index.
                                                                foreach (TaxiwayPathSubSection tp in airport.taxiPaths)
                                                                {
                                                                    foreach (TaxiwayPath taxiPath in tp.paths)
                                                                    {
                                                                        TaxiLinkInformation tlInfo = new TaxiLinkInformation();
                                                                        tlInfo.icao = airport.icao;
                                                                        tlInfo.sourceindex = taxiPath.startIndex;
                                                                        tlInfo.targetindex = taxiPath.endIndex;
                                                                        tlInfo.type = taxiPath.type;
                                                                        tlInfo.rwnum = taxiPath.rwIndex;
                                                                        profile.rwDB.AddTaxiLink(tlInfo);
                                                                        numberOfRwys++;
                                                                    }
                                                                }
                                                                // The airport row is written after its runways, so
                                                                // rwlength holds the longest kept runway rounded to
                                                                // an integer, or zero when no runway passed the
                                                                // filter.
                                                                AirportInformation info = new AirportInformation();
                                                                info.latitude = airport.latitude;
                                                                info.longitude = airport.longitude;
                                                                info.altitude = Math.Round(airport.altitude);
                                                                info.icao = airport.icao;
                                                                info.rwlength = Convert.ToInt32(maxRwLength);
                                                                info.numpark = airport.GetNumberOfParkings();
                                                                info.military = military;
                                                                info.civillian = civillian;
                                                                numberOfApts++;
                                                                profile.rwDB.AddAirport(info);
                                                                numberOfRwys++;
                                                                // At a batch boundary the runway transaction is
                                                                // committed, progress is reported with the current
                                                                // counts and the waypoint total read from routeDB,
                                                                // and a new transaction is opened. The percentage is
                                                                // capped at 100 because max is only an estimate.
                                                                if (numberOfRwys >= 498)
                                                                {
                                                                    numberOfRwys = 0;
                                                                    int progress = (int)((((float)counter) / ((float)max)) * 100);
                                                                    if (progress > 100) progress = 100;
                                                                    profile.rwDB.CommitTransaction();
                                                                    numberOfWps = profile.routeDB.GetNumberOfWaypoints();
                                                                    bgWSceneryScanner.ReportProgress(progress, new ProgressReport(numberOfApts, tmpRwId, numberOfWps));
                                                                    profile.rwDB.BeginTransaction();
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // After all files of this entry, each route of each buffered waypoint
                        // becomes one row. Rows missing a point name or an airway are not stored
                        // but still count toward counter and the batch.
                        foreach (WayPointSubSection wp in tmpNavWaypoints)
                        {
                            foreach (var route in wp.routes)
                            {
                                counter++;
                                Waypoint waypoint = new Waypoint();
                                waypoint.latitude = wp.latitude;
                                waypoint.longitude = wp.longitude;
                                waypoint.pointname = wp.ident;
                                waypoint.previous = route.previousIdent;
                                waypoint.next = route.nextIdent;
                                waypoint.airway = route.routeIdent;
                                if (waypoint.pointname != null && waypoint.pointname.Length > 0 && waypoint.airway != null && waypoint.airway.Length > 0)
                                {
                                    waypoints.Add(waypoint);
                                    profile.routeDB.InsertWaypoint(waypoint);
                                }
                                numberOfRwys++;
                                // Uses the same batch step as for airports, committing and
                                // reopening rwDB.
                                if (numberOfRwys >= 498)
                                {
                                    numberOfRwys = 0;
                                    int progress = (int)((((float)counter) / ((float)max)) * 100);
                                    if (progress > 100) progress = 100;
                                    profile.rwDB.CommitTransaction();
                                    numberOfWps = profile.routeDB.GetNumberOfWaypoints();
                                    bgWSceneryScanner.ReportProgress(progress, new ProgressReport(numberOfApts, tmpRwId, numberOfWps));
                                    profile.rwDB.BeginTransaction();
                                }
                            }
                        }
                    }
                }
                // Closes the last runway batch; any exception from the commit is discarded.
                try
                {
                    profile.rwDB.CommitTransaction();
                }
                catch { }

                // The second pass links route rows into sequences in routeDB, using its own
                // transaction, a reset counter and max set to the number of stored rows.
                profile.routeDB.BeginTransaction();
                numberOfRwys = 0;
                List<string> tmpAirwayIdent = new List<string>();
                max = waypoints.Count;
                counter = 0;

                foreach (Waypoint waypoint in waypoints)
                {
                    counter++;
                    // A row with no previous point starts a chain.
                    if (waypoint.previous == null || waypoint.previous.Length == 0)
                    {
                        int waypointCounter = 1;
                        string airwayIdent = waypoint.airway;
                        int doubleRoutes = 0;
                        // Each chain gets a unique identifier: the first chain of airway X keeps
                        // X, and further chains for the same airway get X_0, X_1 and so on, each
                        // tested against every identifier issued so far.
                        while (tmpAirwayIdent.Contains(airwayIdent))
                        {
                            airwayIdent = waypoint.airway + "_" + doubleRoutes++;
                        }
                        tmpAirwayIdent.Add(airwayIdent);
                        // The starting point gets sequence 1, and later points count up from it.
                        profile.routeDB.UpdateWaypointSequence(waypoint.airway, waypoint.pointname, waypoint.latitude, waypoint.longitude, airwayIdent, waypointCounter);

                        // visited stops GetFromList from returning a row twice, which also ends
                        // the walk if a chain loops back on itself.
                        waypoint.visited = true;
                        Waypoint nextWaypoint = GetFromList(waypoints, waypoint.airway, waypoint.pointname, waypoint.next);
                        if (nextWaypoint != null)
                        {
                            do
                            {
                                waypointCounter++;
                                profile.routeDB.UpdateWaypointSequence(waypoint.airway, nextWaypoint.pointname, nextWaypoint.latitude, nextWaypoint.longitude, airwayIdent, waypointCounter);
                                numberOfRwys++;
                                if (numberOfRwys >= 498)
                                {
                                    numberOfRwys = 0;
                                    int progress = (int)((((float)counter) / ((float)max)) * 100);
                                    if (progress > 100) progress = 100;
                                    profile.routeDB.CommitTransaction();
                                    numberOfWps = profile.routeDB.GetNumberOfWaypoints();
                                    bgWSceneryScanner.ReportProgress(progress, new ProgressReport(numberOfApts, tmpRwId, numberOfWps));
                                    profile.routeDB.BeginTransaction();
                                }
                                nextWaypoint.visited = true;
                                // Follows the chain: the next row must be on the same airway, be
                                // named as this row's next point and name this row as its previous
                                // point. The walk stops when no row matches.
                                nextWaypoint = GetFromList(waypoints, waypoint.airway, nextWaypoint.pointname, nextWaypoint.next);
                            } while (nextWaypoint != null);
                        }
                    }
                }
                try
                {
                    // Closes the last route batch; any exception from the commit is discarded.
                    profile.routeDB.CommitTransaction();
                }
                catch { }
            }
            catch (Exception ex)
            {
                // The message and the stack trace go to the profile log as two entries, and the
                // exception is not rethrown.
                profile.logIt("Import failed: " + ex.Message);
                profile.logIt("Import failed: " + ex.StackTrace);
            }
            finally
            {
                try
                {
                    // Both databases are committed whether the scan ended normally, by
                    // cancellation or by an exception, and any exception from either commit is
                    // discarded.
                    profile.rwDB.CommitTransaction();
                }
                catch { }
                try
                {
                    profile.routeDB.CommitTransaction();
                }
                catch { }
            }
        }

        /// <summary>
        /// Searches the whole list in order for the first unvisited row that matches the airway,
        /// has a point name equal to next and a previous point equal to current. It returns null
        /// when nothing matches, and each chain step costs a full pass over the list.
        /// </summary>
        private Waypoint GetFromList(List<Waypoint> wps, string airway, string current, string next)
        {
            foreach (Waypoint wp in wps)
            {
                if (!wp.visited && wp.airway.Equals(airway) && wp.pointname.Equals(next) && wp.previous.Equals(current))
                    return wp;
            }
            return null;
        }

        private void bgWSceneryScanner_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread, so the controls can be updated here. UserState carries the
            // ProgressReport built in DoWork, whose runway count is tmpRwId.
            pBScan.Value = e.ProgressPercentage;
            ProgressReport report = e.UserState as ProgressReport;
            tbApts.Text = "" + report.numberOfApts;
            tbRwys.Text = "" + report.numberOfRwys;
            tbWps.Text = "" + report.numberOfWps;
            // Processes pending window messages so the form repaints between reports.
            Application.DoEvents();
        }

        /// <summary>
        /// Runs on the UI thread once DoWork has returned.
        /// </summary>
        private void bgWSceneryScanner_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The form closes after completion, cancellation or a logged failure alike; a failure
            // to read the scenery configuration is shown first.
            if (e.Error != null)
                MessageBox.Show(this, "Scan failed: " + e.Error.Message, "Scenery Scanner", MessageBoxButtons.OK, MessageBoxIcon.Error);
            Close();
        }

        private void cbNavData_Click(object sender, EventArgs e)
        {
            // Click fires after the box has toggled, so Checked already holds the new state. Only
            // ticking asks for confirmation, and answering No unticks the box.
            if (cbNavData.Checked == true)
            {
                if (MessageBox.Show("Do you really want to rebuild the NAV database?\n\nThis will take a long time!",
                    "Scenery Scanner", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                {
                    cbNavData.Checked = false;
                }
            }
        }

        /// <summary>
        /// Disposes the designer components together with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and positions the controls, sets the worker to report progress and allow
        /// cancellation, and wires the click and worker events to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SceneryScanner));
            button1 = new Button();
            tbRwys = new TextBox();
            label1 = new Label();
            tbApts = new TextBox();
            label2 = new Label();
            bgWSceneryScanner = new BackgroundWorker();
            pBScan = new ProgressBar();
            cbNavData = new CheckBox();
            tbWps = new TextBox();
            label3 = new Label();
            SuspendLayout();
            button1.Location = new Point(49, 12);
            button1.Name = "button1";
            button1.Size = new Size(155, 44);
            button1.TabIndex = 0;
            button1.Text = "Scan scenery library";
            button1.UseVisualStyleBackColor = true;
            button1.Click += button1_Click;
            tbRwys.Location = new Point(187, 126);
            tbRwys.Name = "tbRwys";
            tbRwys.ReadOnly = true;
            tbRwys.Size = new Size(56, 20);
            tbRwys.TabIndex = 24;
            label1.AutoSize = true;
            label1.Location = new Point(27, 129);
            label1.Name = "label1";
            label1.Size = new Size(162, 13);
            label1.TabIndex = 23;
            label1.Text = "Number of runways in database: ";
            tbApts.Location = new Point(187, 100);
            tbApts.Name = "tbApts";
            tbApts.ReadOnly = true;
            tbApts.Size = new Size(56, 20);
            tbApts.TabIndex = 28;
            label2.AutoSize = true;
            label2.Location = new Point(32, 103);
            label2.Name = "label2";
            label2.Size = new Size(157, 13);
            label2.TabIndex = 27;
            label2.Text = "Number of airports in database: ";
            bgWSceneryScanner.WorkerReportsProgress = true;
            bgWSceneryScanner.WorkerSupportsCancellation = true;
            bgWSceneryScanner.DoWork += bgWSceneryScanner_DoWork;
            bgWSceneryScanner.ProgressChanged += bgWSceneryScanner_ProgressChanged;
            bgWSceneryScanner.RunWorkerCompleted += bgWSceneryScanner_RunWorkerCompleted;
            pBScan.Location = new Point(7, 68);
            pBScan.Name = "pBScan";
            pBScan.Size = new Size(243, 20);
            pBScan.TabIndex = 34;
            cbNavData.AutoSize = true;
            cbNavData.Location = new Point(7, 161);
            cbNavData.Name = "cbNavData";
            cbNavData.Size = new Size(184, 17);
            cbNavData.TabIndex = 35;
            cbNavData.Text = "Rebuild airway and nav database";
            cbNavData.UseVisualStyleBackColor = true;
            cbNavData.Click += cbNavData_Click;
            tbWps.Location = new Point(187, 184);
            tbWps.Name = "tbWps";
            tbWps.ReadOnly = true;
            tbWps.Size = new Size(56, 20);
            tbWps.TabIndex = 37;
            label3.AutoSize = true;
            label3.Location = new Point(19, 187);
            label3.Name = "label3";
            label3.Size = new Size(170, 13);
            label3.TabIndex = 36;
            label3.Text = "Number of waypoints in database: ";
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(257, 218);
            Controls.Add(tbWps);
            Controls.Add(label3);
            Controls.Add(cbNavData);
            Controls.Add(pBScan);
            Controls.Add(tbApts);
            Controls.Add(label2);
            Controls.Add(tbRwys);
            Controls.Add(label1);
            Controls.Add(button1);
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SceneryScanner";
            Text = "Scenery Scanner";
            TopMost = true;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
