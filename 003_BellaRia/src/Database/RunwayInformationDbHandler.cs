/*
 * Stores airport layout data in a SQLite database through the connection held by the base handler
 * and answers position-based questions about it: airports, runway endpoints, helipads, gates,
 * taxiway points and taxiway links. The constructor compares the dbversion table with
 * Definitions.dbversion and drops and recreates every table when the two differ, so the schema is
 * in place before any other method runs. The Add methods each write one row from SQL text built
 * with fixed-culture number formatting. The Get methods select rows either by airport code, bound
 * as a parameter, or by latitude/longitude limits taken from GeoCalc.FindPointAtDistanceFrom. They
 * then pick the nearest, a random, or the best-aligned candidate in memory, with the random
 * pickers sharing one Random instance.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace BellaRia.Database
{
    /// <summary>
    /// Handles all access to the airport database.
    /// </summary>
    public class RunwayInformationDbHandler : SQLiteDbHandler
    {
        /// <summary>
        /// Random source shared by GetRandomHubInBox, GetRandomGAAirfieldInBox and
        /// GetRandomHelipadInBox; each draws an index with Next(count), so every candidate in its
        /// list has an equal chance.
        /// </summary>
        private Random rnd;

        /// <summary>
        /// Makes sure the schema matches Definitions.dbversion before any other method runs. There
        /// are two outcomes: either the stored version matches and all tables and rows are kept, or
        /// every table is dropped and recreated empty, which discards all airport, runway, gate,
        /// helipad and taxiway data already stored.
        /// </summary>
        public RunwayInformationDbHandler(SQLiteConnection dbConnection) : base(dbConnection)
        {
            // The seed comes from the hash of a fresh Guid rather than from the parameterless
            // constructor, so it does not depend on the clock.
            rnd = new Random(Guid.NewGuid ().GetHashCode());

            // check whether the database contains the newest version of the schema
            string sql = "SELECT name FROM sqlite_master WHERE type='table' AND name='dbversion'";
            // sqlite_master lists the schema objects of the database; this query yields a row only
            // when a table named dbversion exists, and HasRows reports that without reading the
            // row.
            SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            SQLiteDataReader reader = command.ExecuteReader();
            if (!reader.HasRows)
            {
                // no dbversion table -> drop them all, recreate the schema
                DropDatabase();
                // CreateTables writes the current version into the new dbversion table, so the
                // next construction takes the else branch and keeps the data.
                CreateTables();
            }
            else
            {
                // The first reader is closed before a second command runs on the same connection.
                reader.Close();

                // check the version by querying for the dbversion entry
                bool recreate = true;
                sql = "SELECT versionNumber FROM dbversion";
                command = new SQLiteCommand(sql, m_dbConnection);
                reader = command.ExecuteReader();
                if (reader.Read ())
                {
                    // Only the first row is read; if the table held several rows, whichever one
                    // SQLite returns first decides.
                    int vers = getIntField(reader, "versionNumber");
                    // Any difference, older or newer, counts as a mismatch: a stored 3 against a
                    // Definitions.dbversion of 4 rebuilds, and so does a stored 5.
                    if (vers == Definitions.dbversion)
                    {
                        recreate = false;
                    }
                }
                reader.Close();

                // recreate the database if there is no entry or wrong number
                if (recreate)
                {
                    // Dropping before creating matters: CreateTables uses "if not exists", so
                    // without the drop an outdated table with old columns would be kept and a
                    // second version row would be added.
                    DropDatabase();
                    CreateTables();
                }
            }
        }

        /// <summary>
        /// Empties the six data tables but keeps the tables themselves and the dbversion row, so
        /// the schema stays valid and the next constructor run does not rebuild.
        /// </summary>
        public void ClearDatabase()
        {
            // wrap database changes in a transaction ("write" lock on database)
            BeginTransaction();

            string sql = "delete from gate";
            // No foreign keys are declared in CreateTables, so the order of these deletes has no
            // effect on the result.
            ExecuteNonQuery(sql);

            sql = "delete from runway";
            ExecuteNonQuery(sql);

            sql = "delete from helipad";
            ExecuteNonQuery(sql);

            sql = "delete from taxiwaypoint";
            ExecuteNonQuery(sql);

            sql = "delete from taxiwayLink";
            ExecuteNonQuery(sql);

            sql = "delete from airport";
            ExecuteNonQuery(sql);

            CommitTransaction();
        }

        /// <summary>
        /// Drops all seven tables, dbversion included, and the "if exists" clause lets it run on a
        /// new or half-built database. In this class CreateTables is only called from the
        /// constructor, so after a public call the tables stay absent until a new handler is
        /// constructed. Meanwhile queries fail with a missing-table error, which the by-airport
        /// getters swallow into empty results.
        /// </summary>
        public void DropDatabase()
        {
            // wrap database changes in a transaction ("write" lock on database)
            BeginTransaction();

            string sql = "drop table if exists gate";
            ExecuteNonQuery(sql);

            sql = "drop table if exists runway";
            ExecuteNonQuery(sql);

            sql = "drop table if exists helipad";
            ExecuteNonQuery(sql);

            sql = "drop table if exists taxiwaypoint";
            ExecuteNonQuery(sql);

            sql = "drop table if exists taxiwayLink";
            ExecuteNonQuery(sql);

            sql = "drop table if exists airport";
            ExecuteNonQuery(sql);

            // Dropping dbversion as well means the next constructor finds no version table and
            // recreates everything.
            sql = "drop table if exists dbversion";
            ExecuteNonQuery(sql);

            CommitTransaction();
        }

        /// <summary>
        /// Builds the seven tables and records Definitions.dbversion. Unlike ClearDatabase and
        /// DropDatabase it opens no transaction, so each statement runs on its own. The layouts
        /// here must match the column names used by the Add and Get methods below. A column change
        /// also needs a new Definitions.dbversion, because "if not exists" leaves an existing table
        /// untouched and only the version mismatch triggers a rebuild.
        /// </summary>
        private void CreateTables()
        {
            // One row per parking spot, keyed by icao and tindex. heading, radius and tee1 to tee4
            // are declared real, yet AddGateinformation writes them already rounded to whole
            // numbers.
            string sql = "create table if not exists gate (" +
                "icao varchar(10), " +
                "tindex INT, " +
                "latitude real, " +
                "longitude real, " +
                "heading real, " +
                "radius real, " +
                "tee1 real, tee2 real, tee3 real, tee4 real, " +
                "descriptor text, " +
                "codes text, " +
                "parkingtype text" +
            ")";

            ExecuteNonQuery(sql);

            // One row per runway endpoint, which is why GetNumberOfRunways halves the row count;
            // rwid is the text identifier read back by GetClosestRunwayEndpointDirectional.
            sql = "create table if not exists runway (" +
                "icao varchar(10), " +
                "latitude real, " +
                "longitude real, " +
                "heading real, " +
                "length real, " +
                "width real, " +
                "rwnum INT, " +
                "rwid varchar(10)" +
            ")";
            ExecuteNonQuery(sql);

            sql = "create table if not exists helipad (" +
                "icao varchar(10), " +
                "latitude real, " +
                "longitude real, " +
                "heading real" +
            ")";
            ExecuteNonQuery(sql);

            // The helipad table is the only one given an index here; it covers the icao join in
            // GetRandomHelipadInBox and the lookup in GetHelipadsForAirport.
            sql = "create index if not exists hpidx on helipad(icao)";
            ExecuteNonQuery(sql);

            // tindex numbers the points within one airport; flag is stored and read back as a
            // plain integer without further handling in this class.
            sql = "create table if not exists taxiwaypoint (" +
                "icao varchar(10), " +
                "tindex INT, " +
                "latitude real, " +
                "longitude real, " +
                "flag INT" +
            ")";
            ExecuteNonQuery(sql);

            // sindex and tindex carry the sourceindex and targetindex of a TaxiLinkInformation;
            // rwnum is written by AddTaxiLink but never selected by GetTaxiwayLinksForAirport.
            sql = "create table if not exists taxiwayLink (" +
                "icao varchar(10), " +
                "sindex INT, " +
                "tindex INT, " +
                "type INT, " +
                "rwnum INT" +
            ")";
            ExecuteNonQuery(sql);

            // civillian and military hold 1 or 0 as AddAirport writes them; rwlength and numpark
            // drive the hub and airfield filters of the box searches.
            sql = "create table if not exists airport (" +
                "icao varchar(10), " +
                "latitude real, " +
                "longitude real, " +
                "altitude real, " +
                "rwlength INT, " +
                "numpark INT, " +
                "civillian INT, " +
                "military INT" +
            ")";
            ExecuteNonQuery(sql);

            sql = "create table if not exists dbversion (" +
                "versionNumber int" +
                ")";
            ExecuteNonQuery(sql);

            // Runs right after the tables were dropped, so the table ends up with exactly one row,
            // which is the one the constructor reads.
            sql = "insert into dbversion (versionNumber) values (" + Definitions.dbversion + ")";
            ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Returns the runway endpoint that pos is pointed at, or null. Three filters narrow the
        /// candidates in turn: a square box of distanceMiles around pos, a stored runway heading
        /// near pos.Heading, and a direction from pos to the endpoint within 5 degrees of
        /// pos.Heading. The survivors are ordered by RunwayInformation's own comparison, and the
        /// first two compete on distance when their bearing differences lie within one degree of
        /// each other.
        /// </summary>
        public RunwayInformation GetClosestRunwayEndpointDirectional(GeoLocation pos, double distanceMiles)
        {
            // Each box edge is taken from the point distanceMiles away toward one compass bearing:
            // the south and north points give the latitude limits, the west and east points the
            // longitude limits.
            GeoLocation pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_SOUTH, distanceMiles);
            double minlat = pt.Latitude;
            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_NORTH, distanceMiles);
            double maxlat = pt.Latitude;
            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_WEST, distanceMiles);
            double minlon = pt.Longitude;
            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_EAST, distanceMiles);
            double maxlon = pt.Longitude;

            double minheading = pos.Heading - 5;
            double maxheading = pos.Heading + 5;
            // Realigns the ±5 window when it crosses north. For heading 2 the first branch gives
            // 357 to 367 and the second shifts it back to -3 to 7; for heading 358 only the second
            // runs and gives -7 to 3. Either way maxheading ends at most 360 while minheading may
            // be negative, which the extra +360 range in the query covers.
            if (minheading < 0)
            {
                minheading += 360;
                maxheading += 360;
            }
            if (maxheading > 360)
            {
                maxheading -= 360;
                minheading -= 360;
            }

            // Stays null when no endpoint passes all filters.
            RunwayInformation ret = null;

            // Heading bounds are rounded to whole degrees and the lower bound sits a further 5
            // below minheading. For heading 90 the query keeps runway headings 80 to 95, before
            // the bearing test further down narrows the set.
            // The same range shifted up by 360 is also accepted, so a window crossing north matches
            // runway headings on both sides.
            string sql = "SELECT icao, latitude, longitude, heading, length, width, rwid FROM runway WHERE ((heading >= " + Math.Round (minheading - 5, 0).ToString("F0", Definitions.Instance.culture) +
                " and heading <= " + Math.Round (maxheading, 0).ToString("F0", Definitions.Instance.culture) + ") or (heading >= " + Math.Round (minheading + 355, 0).ToString("F0", Definitions.Instance.culture) +
                " and heading <= " + Math.Round (maxheading + 360, 0).ToString("F0", Definitions.Instance.culture) + ")) and latitude >= " + Math.Round(minlat, 10).ToString("F10", Definitions.Instance.culture) +
                " and latitude <= " + Math.Round (maxlat, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(minlon, 10).ToString("F10", Definitions.Instance.culture) +
                " and longitude <= " + Math.Round (maxlon, 10).ToString("F10", Definitions.Instance.culture);
            SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            SQLiteDataReader reader = command.ExecuteReader();

            // Collects only endpoints that pass the bearing test below as well as the SQL filters.
            List<RunwayInformation> rwheadings = new List<RunwayInformation>();

            while (reader.Read ())
            {
                RunwayInformation rw = new RunwayInformation();
                rw.icao = getStringField(reader, "icao");
                rw.latitude = getDoubleField(reader, "latitude");
                rw.longitude = getDoubleField(reader, "longitude");
                rw.heading = getDoubleField(reader, "heading");
                rw.length = getDoubleField(reader, "length");
                rw.width = getDoubleField(reader, "width");
                rw.rwid = getStringField(reader, "rwid");

                // bearingDiff first receives the direction from pos to the endpoint and is then
                // replaced by the unsigned angle between that direction and pos.Heading. An
                // endpoint 3 degrees off the heading is kept and one 6 degrees off is dropped,
                // even when its runway heading fell inside the SQL window.
                rw.bearingDiff = GeoCalc.degreeBearing(pos, rw.MyLocation);
                rw.bearingDiff = Math.Abs(GeoCalc.GetAngleBetween(pos.Heading, rw.bearingDiff));
                
                // The test is strict, so an endpoint exactly 5 degrees off is dropped.
                if (rw.bearingDiff < 5)
                    rwheadings.Add(rw);
            }
            reader.Close();

            // List.Sort without a comparer uses the ordering RunwayInformation itself defines, and
            // the pick below starts from the first entry of that order.
            rwheadings.Sort();
            // With logDataStream on, each candidate prints as rwid-length-bearingDiff on one
            // console line, closed by ">".
            if (Definitions.logDataStream)
            {
                foreach(RunwayInformation rw in rwheadings)
                    Console.Write(" " + rw.rwid +"-"+rw.length+"-"+rw.bearingDiff);
                Console.WriteLine(">");
            }
            // A single candidate is returned as is; the tie-break below needs at least two.
            if (rwheadings.Count > 0)
            {
                ret = rwheadings[0];
            }

            // The tie-break looks at the first two entries only: when their bearing differences
            // are within 1 degree, the nearer one wins. For example, diffs 0.4 and 1.1 (a gap of
            // 0.7) with distances of 3000 and 1200 feet return the second entry. Diffs 0.4 and 2.0
            // keep the first without measuring any distance.
            if (rwheadings.Count > 1)
            {
                if (Math.Abs(rwheadings[1].bearingDiff - rwheadings[0].bearingDiff) < 1.0)
                {
                    // Distances are in feet from pos; on an exact tie the second candidate wins,
                    // because only a strictly smaller dist1 keeps the first.
                    double dist1 = GeoCalc.distanceFeet (pos, rwheadings[0].MyLocation);
                    double dist2 = GeoCalc.distanceFeet (pos, rwheadings[1].MyLocation);

                    if (dist1 < dist2)
                        ret = rwheadings[0];
                    else
                        ret = rwheadings[1];
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the nearest runway endpoint within the square box, ignoring heading, or null
        /// when the box holds no endpoint. rwid is not selected, so the returned object does not
        /// carry the identifier.
        /// </summary>
        public RunwayInformation GetClosestRunwayEndpoint(GeoLocation pos, double distanceMiles)
        {
            GeoLocation pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_SOUTH, distanceMiles);
            double minlat = pt.Latitude;
            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_NORTH, distanceMiles);
            double maxlat = pt.Latitude;
            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_WEST, distanceMiles);
            double minlon = pt.Longitude;
            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_EAST, distanceMiles);
            double maxlon = pt.Longitude;

            RunwayInformation ret = null;

            string sql = "SELECT icao, latitude, longitude, heading, length, width FROM runway WHERE latitude >= " + Math.Round(minlat, 10).ToString("F10", Definitions.Instance.culture) +
                " and latitude <= " + Math.Round(maxlat, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(minlon, 10).ToString("F10", Definitions.Instance.culture) +
                " and longitude <= " + Math.Round(maxlon, 10).ToString("F10", Definitions.Instance.culture);
            SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            SQLiteDataReader reader = command.ExecuteReader();

            List<RunwayInformation> rwheadings = new List<RunwayInformation>();
            // 0 marks that no candidate has been seen yet, so the first row is always taken and
            // later rows replace it only when strictly nearer.
            double minDistance = 0;

            while (reader.Read())
            {
                RunwayInformation rw = new RunwayInformation();
                rw.icao = getStringField(reader, "icao");
                rw.latitude = getDoubleField(reader, "latitude");
                rw.longitude = getDoubleField(reader, "longitude");
                rw.heading = getDoubleField(reader, "heading");
                rw.length = getDoubleField(reader, "length");
                rw.width = getDoubleField(reader, "width");

                // Distance in feet from pos to this endpoint, as GeoCalc.distanceFeet measures it.
                double dist = GeoCalc.distanceFeet(pos, rw.MyLocation);

                if (minDistance == 0 || dist < minDistance)
                {
                    minDistance = dist;
                    ret = rw;
                }
            }
            reader.Close();

            return ret;
        }

        /// <summary>
        /// Counts rows with a non-null latitude and halves the total, treating each runway as two
        /// endpoint rows; integer division drops an odd row, so 7 rows give 3.
        /// </summary>
        public int GetNumberOfRunways()
        {
            int number = 0;
            string sql = "SELECT count(latitude) FROM runway";
            SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            // ExecuteScalar returns the single count value, and Convert.ToInt32 turns SQLite's
            // 64-bit integer into an int.
            number = Convert.ToInt32(command.ExecuteScalar());
            return number / 2;
        }

        /// <summary>
        /// count(icao) skips NULL codes but counts repeated ones, so an airport added twice counts
        /// twice.
        /// </summary>
        public int GetNumberOfAirports()
        {
            int number = 0;
            string sql = "SELECT count(icao) FROM airport";
            SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            number = Convert.ToInt32(command.ExecuteScalar());
            return number;
        }

        /// <summary>
        /// Writes one endpoint row, with icao and rwid passed through escStr and uppercased.
        /// Numbers get ten decimals in the culture held by Definitions.Instance rather than the
        /// thread's current culture. Each call runs as its own statement unless the caller has
        /// opened a transaction around it.
        /// </summary>
        public void AddRunway(RunwayInformation entry)
        {
            string sql = "insert into runway (icao, latitude, longitude, heading, length, width, rwnum, rwid) values ('" + escStr(entry.icao).ToUpper() +
                "'," + Math.Round(entry.latitude, 10).ToString("F10", Definitions.Instance.culture) + "," + Math.Round(entry.longitude, 10).ToString("F10", Definitions.Instance.culture) + "," + Math.Round(entry.heading, 10).ToString("F10", Definitions.Instance.culture) +
                "," + Math.Round(entry.length, 10).ToString("F10", Definitions.Instance.culture) + "," + Math.Round(entry.width, 10).ToString("F10", Definitions.Instance.culture) + "," + entry.rwnum + ",'" + escStr(entry.rwid).ToUpper() + "')";

            SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Uses the same text and number handling as AddRunway; the uppercased code is the form
        /// that the helipad join and the icao lookups compare against.
        /// </summary>
        public void AddHelipad(HelipadInformation entry)
        {
            string sql = "insert into helipad (icao, latitude, longitude, heading) values ('" + escStr(entry.icao).ToUpper() +
                "'," + Math.Round(entry.latitude, 10).ToString("F10", Definitions.Instance.culture) + "," + Math.Round(entry.longitude, 10).ToString("F10", Definitions.Instance.culture) +
                "," + Math.Round(entry.heading, 10).ToString("F10", Definitions.Instance.culture) + ")";

            SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// The civillian and military booleans are stored as 1 and 0, and GetAirport turns them
        /// back by testing for 1. rwlength and numpark are written as integers and later compared
        /// in the hub and airfield searches.
        /// </summary>
        public void AddAirport(AirportInformation entry)
        {
            string sql = "insert into airport (icao, latitude, longitude, altitude, rwlength, numpark, civillian, military) values ('" + escStr(entry.icao).ToUpper() +
                "'," + Math.Round(entry.latitude, 10).ToString("F10", Definitions.Instance.culture) + "," + Math.Round(entry.longitude, 10).ToString("F10", Definitions.Instance.culture) +
                "," + Math.Round(entry.altitude, 10).ToString("F10", Definitions.Instance.culture) + "," + entry.rwlength + "," + entry.numpark + 
				"," + (entry.civillian ? "1" : "0") + "," + (entry.military ? "1" : "0") + ")";

            SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Only latitude and longitude keep ten decimals. heading, radius and the four tee offsets
        /// are rounded to whole numbers with Math.Round, which rounds halves to even, so 12.5 is
        /// stored as 12 and 13.5 as 14. The three text fields are uppercased, and
        /// GetGatesForAirport returns description and codes in that form.
        /// </summary>
        public void AddGateinformation (GateInformation entry)
        {
            string sql = "insert into gate (icao, tindex, latitude, longitude, heading, radius, tee1, tee2, tee3, tee4, descriptor, codes, parkingtype) values ('" +
                escStr(entry.icao).ToUpper() + "'," + entry.index + ", " + Math.Round(entry.latitude, 10).ToString("F10", Definitions.Instance.culture) + "," +
                Math.Round(entry.longitude, 10).ToString("F10", Definitions.Instance.culture) + "," + Math.Round(entry.heading, 0).ToString() + "," + Math.Round(entry.radius, 0).ToString() +
                "," + Math.Round(entry.teeOffset_1, 0).ToString() + "," + Math.Round(entry.teeOffset_2, 0).ToString() + "," + Math.Round(entry.teeOffset_3, 0).ToString() + "," +
                Math.Round(entry.teeOffset_4, 0).ToString() + ",'" + escStr(entry.description).ToUpper() + "','" + escStr(entry.airlineCodes).ToUpper() + "','" +
                escStr(entry.parkingType).ToUpper() + "')";

            SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// index and flag are written as integers; a point is identified by icao plus index.
        /// </summary>
        public void AddTaxiPoint(TaxiPointInformation entry)
        {
            string sql = "insert into taxiwaypoint (icao, tindex, latitude, longitude, flag) values ('" + escStr(entry.icao).ToUpper() +
                "'," + entry.index + ", " + Math.Round(entry.latitude, 10).ToString("F10", Definitions.Instance.culture) + "," +
                Math.Round(entry.longitude, 10).ToString("F10", Definitions.Instance.culture) + "," + entry.flag + ")";

            SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Every value apart from icao is written as an integer straight from the entry.
        /// </summary>
        public void AddTaxiLink(TaxiLinkInformation entry)
        {
            string sql = "insert into taxiwayLink (icao, sindex, tindex, type, rwnum) values ('" + escStr(entry.icao).ToUpper() +
                "'," + entry.sourceindex + ", " + entry.targetindex + ", " + entry.type + ", " + entry.rwnum + ")";

            SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Changes rwlength only, for every airport row with that code; an unknown code matches no
        /// row and nothing is inserted.
        /// </summary>
        public void UpdateAirport(AirportInformation entry)
        {
            string sql = "update airport set rwlength = " + entry.rwlength + " where icao = '" + escStr(entry.icao).ToUpper() + "'";

            SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Removes rows from the airport table only; runway, gate, helipad and taxiway rows with
        /// the same code stay where they are.
        /// </summary>
        public void DeleteAirport(string icao)
        {
            string sql = "delete from airport where icao = '" + escStr(icao).ToUpper() + "'";

            SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Looks up one airport by code and returns null for a null, empty or three-NUL code, for
        /// no match, and on any exception. The code is bound as given and not uppercased, while the
        /// Add methods store it uppercased. SQLite's default text comparison is case-sensitive, so
        /// a lowercase code finds nothing.
        /// </summary>
        public AirportInformation GetAirport(string icao)
        {
            if (icao == null)
                return null;

            string sql = "";
            try
            {
                if (icao != null && icao.Length > 0 && !icao.Equals("\0\0\0"))
                {
                    AirportInformation ret = null;
                    sql = "SELECT latitude, longitude, altitude, rwlength, numpark, civillian, military FROM airport WHERE icao=@icao";
                    SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
                    // A bound parameter carries the code as a value, so quote characters in it
                    // need no handling here.
                    command.Parameters.AddWithValue("@icao", icao);
                    SQLiteDataReader reader = command.ExecuteReader();
                    // When several rows share the code, each pass overwrites ret, so the last row
                    // read is returned.
                    while (reader.Read())
                    {
                        ret = new AirportInformation();
                        // icao is copied from the argument, not read from the row.
                        ret.icao = icao;
                        ret.latitude = getDoubleField(reader, "latitude");
                        ret.longitude = getDoubleField(reader, "longitude");
                        ret.altitude = getDoubleField(reader, "altitude");
                        ret.rwlength = getIntField(reader, "rwlength");
                        ret.numpark = getIntField(reader, "numpark");
                        // Any stored value other than 1 reads as false.
                        ret.civillian = getIntField(reader, "civillian") == 1 ? true : false;
                        ret.military = getIntField(reader, "military") == 1 ? true : false;
                    }
                    reader.Close();
                    return ret;
                }
            }
            catch (Exception e)
            {
                // The exception message and SQL text are logged only when Definitions.logCreates
                // is set; either way control falls through to the null return.
                if (Definitions.logCreates)
                    Definitions.Instance.logIt (e.Message + " " + sql);
            }
            return null;
        }

        /// <summary>
        /// Returns the nearest airport in the square box that has parking (numpark &gt; 0) and a
        /// runway at least 1.5 times runwayLength; runwayLength 6000, for example, requires an
        /// rwlength of 9000 or more. Null is returned when none qualifies, and only icao, latitude
        /// and longitude are filled in.
        /// </summary>
        public AirportInformation GetClosestHub(GeoLocation refpos, double distanceMiles, int runwayLength)
        {
            AirportInformation ret = null;

            GeoLocation pt = GeoCalc.FindPointAtDistanceFrom(refpos, BEARING_SOUTH, distanceMiles);
            double minlat = pt.Latitude;
            pt = GeoCalc.FindPointAtDistanceFrom(refpos, BEARING_NORTH, distanceMiles);
            double maxlat = pt.Latitude;
            // The swap puts the bounds in order whichever way the helper returns the points, so
            // the range tests below always run from the lower to the upper value.
            if (minlat > maxlat)
            {
                double x = maxlat;
                maxlat = minlat;
                minlat = x;
            }
            pt = GeoCalc.FindPointAtDistanceFrom(refpos, BEARING_WEST, distanceMiles);
            double minlon = pt.Longitude;
            pt = GeoCalc.FindPointAtDistanceFrom(refpos, BEARING_EAST, distanceMiles);
            double maxlon = pt.Longitude;
            if (minlon > maxlon)
            {
                double x = maxlon;
                maxlon = minlon;
                minlon = x;
            }

            // runwayLength is appended as an integer and SQLite evaluates 1.5 * value itself.
            string sql = "SELECT icao, latitude, longitude FROM airport WHERE latitude >= " + Math.Round(minlat, 10).ToString("F10", Definitions.Instance.culture) +
                " and latitude <= " + Math.Round(maxlat, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(minlon, 10).ToString("F10", Definitions.Instance.culture) +
                " and longitude <= " + Math.Round(maxlon, 10).ToString("F10", Definitions.Instance.culture) + " and rwlength >= 1.5 * " + runwayLength + " and numpark > 0";
            SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            SQLiteDataReader reader = command.ExecuteReader ();

            double minDistance = 0;

            while (reader.Read ())
            {
                // The position is read first to measure the distance; the remaining fields are
                // copied only when this row becomes the new nearest.
                GeoLocation pos = new GeoLocation(getDoubleField(reader, "latitude"), getDoubleField(reader, "longitude"));
                double distance = GeoCalc.distanceFeet(refpos, pos);

                // This is the same nearest-pick as in GetClosestRunwayEndpoint: 0 means none yet,
                // and only a strictly smaller distance replaces the current choice.
                if (minDistance == 0 || distance < minDistance)
                {
                    minDistance = distance;
                    ret = new AirportInformation ();
                    ret.icao = getStringField(reader, "icao");
                    ret.latitude = getDoubleField(reader, "latitude");
                    ret.longitude = getDoubleField(reader, "longitude");
                }
            }

            return ret;
        }

        /// <summary>
        /// Like GetClosestHub, but it searches a square frame instead of a full square: the band
        /// from distanceMiles - boxWidthMiles to distanceMiles + boxWidthMiles on each side of pos.
        /// With distance 100 and width 20, an airport 50 miles due north is skipped and one 110
        /// miles due north is considered. isMilitary adds a military = 1 filter, and the nearest
        /// match in the frame is returned, or null.
        /// </summary>
        public AirportInformation GetHubInBox(GeoLocation pos, double distanceMiles, double boxWidthMiles, int runwayLength, bool isMilitary)
        {
            AirportInformation ret = null;

            // Each side gets an inner and an outer point. After the swaps, minlat1..maxlat1 is the
            // southern band, minlat2..maxlat2 the northern band, minlon1..maxlon1 the western band
            // and minlon2..maxlon2 the eastern band. minlat1, maxlat2, minlon1 and maxlon2 are the
            // outer edges.
            GeoLocation pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_SOUTH, distanceMiles - boxWidthMiles);
            double minlat1 = pt.Latitude;
            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_SOUTH, distanceMiles + boxWidthMiles);
            double maxlat1 = pt.Latitude;
            if (minlat1 > maxlat1)
            {
                double x = maxlat1;
                maxlat1 = minlat1;
                minlat1 = x;
            }
            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_NORTH, distanceMiles - boxWidthMiles);
            double minlat2 = pt.Latitude;
            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_NORTH, distanceMiles + boxWidthMiles);
            double maxlat2 = pt.Latitude;
            if (minlat2 > maxlat2)
            {
                double x = maxlat2;
                maxlat2 = minlat2;
                minlat2 = x;
            }

            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_WEST, distanceMiles - boxWidthMiles);
            double minlon1 = pt.Longitude;
            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_WEST, distanceMiles + boxWidthMiles);
            double maxlon1 = pt.Longitude;
            if (minlon1 > maxlon1)
            {
                double x = maxlon1;
                maxlon1 = minlon1;
                minlon1 = x;
            }

            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_EAST, distanceMiles - boxWidthMiles);
            double minlon2 = pt.Longitude;
            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_EAST, distanceMiles + boxWidthMiles);
            double maxlon2 = pt.Longitude;
            if (minlon2 > maxlon2)
            {
                double x = maxlon2;
                maxlon2 = minlon2;
                minlon2 = x;
            }
            // The four OR'd rectangles are the south and north strips, each spanning the full
            // outer width from minlon1 to maxlon2, and the west and east strips, each spanning the
            // full outer height from minlat1 to maxlat2. A corner lies in two strips, but each row
            // is still returned once.
            string sql = "SELECT icao, latitude, longitude, military FROM airport WHERE rwlength >= 1.5 * " + runwayLength + " and numpark > 0 " + (isMilitary ? "and military = 1 " : "") + "and ((latitude >= " + Math.Round(minlat1, 10).ToString("F10", Definitions.Instance.culture) +
                " and latitude <= " + Math.Round(maxlat1, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(minlon1, 10).ToString("F10", Definitions.Instance.culture) +
                " and longitude <= " + Math.Round(maxlon2, 10).ToString("F10", Definitions.Instance.culture) + ") or (latitude >= " + Math.Round(minlat2, 10).ToString("F10", Definitions.Instance.culture) +
                " and latitude <= " + Math.Round(maxlat2, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(minlon1, 10).ToString("F10", Definitions.Instance.culture) +
                " and longitude <= " + Math.Round(maxlon2, 10).ToString("F10", Definitions.Instance.culture) + ") or (latitude >= " + Math.Round(minlat1, 10).ToString("F10", Definitions.Instance.culture) +
                " and latitude <= " + Math.Round(maxlat2, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(minlon1, 10).ToString("F10", Definitions.Instance.culture) +
                " and longitude <= " + Math.Round(maxlon1, 10).ToString("F10", Definitions.Instance.culture) + ") or (latitude >= " + Math.Round(minlat1, 10).ToString("F10", Definitions.Instance.culture) +
                " and latitude <= " + Math.Round(maxlat2, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(minlon2, 10).ToString("F10", Definitions.Instance.culture) +
                " and longitude <= " + Math.Round(maxlon2, 10).ToString("F10", Definitions.Instance.culture) + "))";
            SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            SQLiteDataReader reader = command.ExecuteReader();

            double minDistance = 0;

            while (reader.Read())
            {
                // pos1 holds the candidate airport so that pos, the frame centre, stays available
                // for the distance.
                GeoLocation pos1 = new GeoLocation(getDoubleField(reader, "latitude"), getDoubleField(reader, "longitude"));
                double distance = GeoCalc.distanceFeet(pos, pos1);

                if (minDistance == 0 || distance < minDistance)
                {
                    minDistance = distance;
                    ret = new AirportInformation();
                    ret.icao = getStringField(reader, "icao");
                    ret.latitude = getDoubleField(reader, "latitude");
                    ret.longitude = getDoubleField(reader, "longitude");
                }
            }

            return ret;
        }

        /// <summary>
        /// Uses the same frame and filters as GetHubInBox, but collects every match and picks one
        /// at random through rnd, each with equal chance. It returns null when the frame holds
        /// none, and the result carries icao, latitude and longitude only.
        /// </summary>
        public AirportInformation GetRandomHubInBox(GeoLocation pos, double distanceMiles, double boxWidthMiles, int runwayLength, bool isMilitary)
        {
            List<AirportInformation> ret = new List<AirportInformation>();

            GeoLocation pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_SOUTH, distanceMiles - boxWidthMiles);
            double minlat1 = pt.Latitude;
            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_SOUTH, distanceMiles + boxWidthMiles);
            double maxlat1 = pt.Latitude;
            if (minlat1 > maxlat1)
            {
                double x = maxlat1;
                maxlat1 = minlat1;
                minlat1 = x;
            }
            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_NORTH, distanceMiles - boxWidthMiles);
            double minlat2 = pt.Latitude;
            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_NORTH, distanceMiles + boxWidthMiles);
            double maxlat2 = pt.Latitude;
            if (minlat2 > maxlat2)
            {
                double x = maxlat2;
                maxlat2 = minlat2;
                minlat2 = x;
            }

            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_WEST, distanceMiles - boxWidthMiles);
            double minlon1 = pt.Longitude;
            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_WEST, distanceMiles + boxWidthMiles);
            double maxlon1 = pt.Longitude;
            if (minlon1 > maxlon1)
            {
                double x = maxlon1;
                maxlon1 = minlon1;
                minlon1 = x;
            }

            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_EAST, distanceMiles - boxWidthMiles);
            double minlon2 = pt.Longitude;
            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_EAST, distanceMiles + boxWidthMiles);
            double maxlon2 = pt.Longitude;
            if (minlon2 > maxlon2)
            {
                double x = maxlon2;
                maxlon2 = minlon2;
                minlon2 = x;
            }
            string sql = "SELECT icao, latitude, longitude, military FROM airport WHERE rwlength >= 1.5 * " + runwayLength + " and numpark > 0 " + (isMilitary ? "and military = 1 " : "") + "and ((latitude >= " + Math.Round(minlat1, 10).ToString("F10", Definitions.Instance.culture) +
                " and latitude <= " + Math.Round(maxlat1, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(minlon1, 10).ToString("F10", Definitions.Instance.culture) +
                " and longitude <= " + Math.Round(maxlon2, 10).ToString("F10", Definitions.Instance.culture) + ") or (latitude >= " + Math.Round(minlat2, 10).ToString("F10", Definitions.Instance.culture) +
                " and latitude <= " + Math.Round(maxlat2, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(minlon1, 10).ToString("F10", Definitions.Instance.culture) +
                " and longitude <= " + Math.Round(maxlon2, 10).ToString("F10", Definitions.Instance.culture) + ") or (latitude >= " + Math.Round(minlat1, 10).ToString("F10", Definitions.Instance.culture) +
                " and latitude <= " + Math.Round(maxlat2, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(minlon1, 10).ToString("F10", Definitions.Instance.culture) +
                " and longitude <= " + Math.Round(maxlon1, 10).ToString("F10", Definitions.Instance.culture) + ") or (latitude >= " + Math.Round(minlat1, 10).ToString("F10", Definitions.Instance.culture) +
                " and latitude <= " + Math.Round(maxlat2, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(minlon2, 10).ToString("F10", Definitions.Instance.culture) +
                " and longitude <= " + Math.Round(maxlon2, 10).ToString("F10", Definitions.Instance.culture) + "))";
            SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            SQLiteDataReader reader = command.ExecuteReader();

            // Every matching row is loaded into memory before the pick, so a wide frame over a
            // dense area builds a long list.
            while (reader.Read())
            {
                AirportInformation a = new AirportInformation();
                a.icao = getStringField(reader, "icao");
                a.latitude = getDoubleField(reader, "latitude");
                a.longitude = getDoubleField(reader, "longitude");

                ret.Add(a);
            }

            if (ret.Count > 0)
            {
                // Next(Count) returns a value from 0 to Count-1, so with 3 matches each is
                // returned with probability one third.
                return ret[rnd.Next(ret.Count)];
            }
            else
                return null;
        }

        /// <summary>
        /// Uses the same frame but a different filter: non-military airports with some parking, and
        /// no runway length test. One match is picked at random through rnd, or null is returned
        /// when there is none.
        /// </summary>
        public AirportInformation GetRandomGAAirfieldInBox(GeoLocation pos, double distanceMiles, double boxWidthMiles)
        {
            List<AirportInformation> ret = new List<AirportInformation>();

            GeoLocation pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_SOUTH, distanceMiles - boxWidthMiles);
            double minlat1 = pt.Latitude;
            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_SOUTH, distanceMiles + boxWidthMiles);
            double maxlat1 = pt.Latitude;
            if (minlat1 > maxlat1)
            {
                double x = maxlat1;
                maxlat1 = minlat1;
                minlat1 = x;
            }
            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_NORTH, distanceMiles - boxWidthMiles);
            double minlat2 = pt.Latitude;
            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_NORTH, distanceMiles + boxWidthMiles);
            double maxlat2 = pt.Latitude;
            if (minlat2 > maxlat2)
            {
                double x = maxlat2;
                maxlat2 = minlat2;
                minlat2 = x;
            }

            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_WEST, distanceMiles - boxWidthMiles);
            double minlon1 = pt.Longitude;
            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_WEST, distanceMiles + boxWidthMiles);
            double maxlon1 = pt.Longitude;
            if (minlon1 > maxlon1)
            {
                double x = maxlon1;
                maxlon1 = minlon1;
                minlon1 = x;
            }

            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_EAST, distanceMiles - boxWidthMiles);
            double minlon2 = pt.Longitude;
            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_EAST, distanceMiles + boxWidthMiles);
            double maxlon2 = pt.Longitude;
            if (minlon2 > maxlon2)
            {
                double x = maxlon2;
                maxlon2 = minlon2;
                minlon2 = x;
            }
            // numpark > 0 and numpark < 20 keep airports with 1 to 19 spots, so one with 20 spots
            // or with military = 1 is never chosen.
            string sql = "SELECT icao, latitude, longitude, military FROM airport WHERE military = 0 and numpark > 0 and numpark < 20 and ((latitude >= " + Math.Round(minlat1, 10).ToString("F10", Definitions.Instance.culture) +
                " and latitude <= " + Math.Round(maxlat1, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(minlon1, 10).ToString("F10", Definitions.Instance.culture) +
                " and longitude <= " + Math.Round(maxlon2, 10).ToString("F10", Definitions.Instance.culture) + ") or (latitude >= " + Math.Round(minlat2, 10).ToString("F10", Definitions.Instance.culture) +
                " and latitude <= " + Math.Round(maxlat2, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(minlon1, 10).ToString("F10", Definitions.Instance.culture) +
                " and longitude <= " + Math.Round(maxlon2, 10).ToString("F10", Definitions.Instance.culture) + ") or (latitude >= " + Math.Round(minlat1, 10).ToString("F10", Definitions.Instance.culture) +
                " and latitude <= " + Math.Round(maxlat2, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(minlon1, 10).ToString("F10", Definitions.Instance.culture) +
                " and longitude <= " + Math.Round(maxlon1, 10).ToString("F10", Definitions.Instance.culture) + ") or (latitude >= " + Math.Round(minlat1, 10).ToString("F10", Definitions.Instance.culture) +
                " and latitude <= " + Math.Round(maxlat2, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(minlon2, 10).ToString("F10", Definitions.Instance.culture) +
                " and longitude <= " + Math.Round(maxlon2, 10).ToString("F10", Definitions.Instance.culture) + "))";
            SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            SQLiteDataReader reader = command.ExecuteReader();

			while (reader.Read())
			{
				AirportInformation a = new AirportInformation();
				a.icao = getStringField(reader, "icao");
				a.latitude = getDoubleField(reader, "latitude");
				a.longitude = getDoubleField(reader, "longitude");

                ret.Add(a);
            }

            if (ret.Count > 0)
            {
                return ret[rnd.Next(ret.Count)];
            }
            else
                return null;
        }

        /// <summary>
        /// Picks a random helipad whose own position lies in the frame. The helipad is joined to
        /// the airport table by code, so one whose code has no airport row never appears. The
        /// military flag filters on the airport's military column, the only table holding it. The
        /// result is a GateInformation carrying the helipad's code, position and heading.
        /// </summary>
        public GateInformation GetRandomHelipadInBox(GeoLocation pos, double distanceMiles, double boxWidthMiles, bool military)
        {
            List<GateInformation> ret = new List<GateInformation>();

            GeoLocation pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_SOUTH, distanceMiles - boxWidthMiles);
            double minlat1 = pt.Latitude;
            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_SOUTH, distanceMiles + boxWidthMiles);
            double maxlat1 = pt.Latitude;
            if (minlat1 > maxlat1)
            {
                double x = maxlat1;
                maxlat1 = minlat1;
                minlat1 = x;
            }
            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_NORTH, distanceMiles - boxWidthMiles);
            double minlat2 = pt.Latitude;
            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_NORTH, distanceMiles + boxWidthMiles);
            double maxlat2 = pt.Latitude;
            if (minlat2 > maxlat2)
            {
                double x = maxlat2;
                maxlat2 = minlat2;
                minlat2 = x;
            }

            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_WEST, distanceMiles - boxWidthMiles);
            double minlon1 = pt.Longitude;
            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_WEST, distanceMiles + boxWidthMiles);
            double maxlon1 = pt.Longitude;
            if (minlon1 > maxlon1)
            {
                double x = maxlon1;
                maxlon1 = minlon1;
                minlon1 = x;
            }

            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_EAST, distanceMiles - boxWidthMiles);
            double minlon2 = pt.Longitude;
            pt = GeoCalc.FindPointAtDistanceFrom(pos, BEARING_EAST, distanceMiles + boxWidthMiles);
            double maxlon2 = pt.Longitude;
            if (minlon2 > maxlon2)
            {
                double x = maxlon2;
                maxlon2 = minlon2;
                minlon2 = x;
            }
            // With military false the string continues with "and (" directly, so both forms open
            // the parenthesis that closes after the fourth rectangle.
            string sql = "SELECT h.icao, h.latitude, h.longitude, h.heading FROM helipad h, airport a WHERE h.icao = a.icao " + (military ? "and military = 1 and (" : "and (") + "(h.latitude >= " + Math.Round(minlat1, 10).ToString("F10", Definitions.Instance.culture) +
                " and h.latitude <= " + Math.Round(maxlat1, 10).ToString("F10", Definitions.Instance.culture) + " and h.longitude >= " + Math.Round(minlon1, 10).ToString("F10", Definitions.Instance.culture) +
                " and h.longitude <= " + Math.Round(maxlon2, 10).ToString("F10", Definitions.Instance.culture) + ") or (h.latitude >= " + Math.Round(minlat2, 10).ToString("F10", Definitions.Instance.culture) +
                " and h.latitude <= " + Math.Round(maxlat2, 10).ToString("F10", Definitions.Instance.culture) + " and h.longitude >= " + Math.Round(minlon1, 10).ToString("F10", Definitions.Instance.culture) +
                " and h.longitude <= " + Math.Round(maxlon2, 10).ToString("F10", Definitions.Instance.culture) + ") or (h.latitude >= " + Math.Round(minlat1, 10).ToString("F10", Definitions.Instance.culture) +
                " and h.latitude <= " + Math.Round(maxlat2, 10).ToString("F10", Definitions.Instance.culture) + " and h.longitude >= " + Math.Round(minlon1, 10).ToString("F10", Definitions.Instance.culture) +
                " and h.longitude <= " + Math.Round(maxlon1, 10).ToString("F10", Definitions.Instance.culture) + ") or (h.latitude >= " + Math.Round(minlat1, 10).ToString("F10", Definitions.Instance.culture) +
                " and h.latitude <= " + Math.Round(maxlat2, 10).ToString("F10", Definitions.Instance.culture) + " and h.longitude >= " + Math.Round(minlon2, 10).ToString("F10", Definitions.Instance.culture) +
                " and h.longitude <= " + Math.Round(maxlon2, 10).ToString("F10", Definitions.Instance.culture) + "))";
            SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            SQLiteDataReader reader = command.ExecuteReader();

            while (reader.Read())
            {
                GateInformation gate = new GateInformation();
                gate.icao = getStringField(reader, "icao");
                gate.latitude = getDoubleField(reader, "latitude");
                gate.longitude = getDoubleField(reader, "longitude");
                gate.heading = getDoubleField(reader, "heading");

                ret.Add(gate);
            }
            // Null when no helipad lies in the frame; otherwise one entry is drawn through rnd
            // with equal chance.
            if (ret.Count > 0)
            {
                return ret[rnd.Next(ret.Count)];
            }
            else
                return null;
        }

        /// <summary>
        /// Returns each distinct airport code whose stored position lies in the square box around
        /// refpos, or an empty list. Being a square, its corners reach about 1.41 times
        /// distanceMiles from refpos.
        /// </summary>
        public List<string> GetAirportsInRange(GeoLocation refpos, double distanceMiles)
        {
            List<string> ret = new List<string>();

            GeoLocation pt = GeoCalc.FindPointAtDistanceFrom(refpos, BEARING_SOUTH, distanceMiles);
            double minlat = pt.Latitude;
            pt = GeoCalc.FindPointAtDistanceFrom(refpos, BEARING_NORTH, distanceMiles);
            double maxlat = pt.Latitude;
            if (minlat > maxlat)
            {
                double x = maxlat;
                maxlat = minlat;
                minlat = x;
            }
            pt = GeoCalc.FindPointAtDistanceFrom(refpos, BEARING_WEST, distanceMiles);
            double minlon = pt.Longitude;
            pt = GeoCalc.FindPointAtDistanceFrom(refpos, BEARING_EAST, distanceMiles);
            double maxlon = pt.Longitude;
            if (minlon > maxlon)
            {
                double x = maxlon;
                maxlon = minlon;
                minlon = x;
            }

            string sql = "SELECT distinct(icao) FROM airport WHERE latitude >= " + Math.Round(minlat, 10).ToString("F10", Definitions.Instance.culture) +
                " and latitude <= " + Math.Round(maxlat, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(minlon, 10).ToString("F10", Definitions.Instance.culture) +
                " and longitude <= " + Math.Round(maxlon, 10).ToString("F10", Definitions.Instance.culture);
            SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            SQLiteDataReader reader = command.ExecuteReader();

            // distinct removes repeated codes, so an airport stored twice is listed once.
            while (reader.Read())
            {
                ret.Add(getStringField(reader, "icao"));
            }

            return ret;
        }

        /// <summary>
        /// Returns every runway endpoint of the airport as a GeoLocation with its heading set. A
        /// null, empty or three-NUL code, an unknown code and any exception all give an empty list,
        /// and the exception is not logged. The code must be uppercase to match stored rows.
        /// </summary>
        public List<GeoLocation> GetRunwayPointsForAirport(string icao)
        {
            List<GeoLocation> ret = new List<GeoLocation>();

            try
            {
                if (icao != null && icao.Length > 0 && !icao.Equals("\0\0\0"))
                {
                    string sql = "SELECT latitude, longitude, heading FROM runway WHERE icao=@icao";
                    SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
                    command.Parameters.AddWithValue("@icao", icao);
                    SQLiteDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        GeoLocation pt = new GeoLocation(getDoubleField(reader, "latitude"), getDoubleField(reader, "longitude"));
                        // The stored runway heading is carried in the GeoLocation's Heading
                        // property.
                        pt.Heading = getDoubleField(reader, "heading");
                        ret.Add(pt);
                    }
                    reader.Close();
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }

        /// <summary>
        /// Uses the same guard and error handling as GetRunwayPointsForAirport. Each entry carries
        /// index, position and flag, with icao left unset. There is no ORDER BY, so a caller
        /// needing points by index has to sort them or look them up by index.
        /// </summary>
        public List<TaxiPointInformation> GetTaxiwayPointsForAirport(string icao)
        {
            List<TaxiPointInformation> ret = new List<TaxiPointInformation>();

            try
            {
                if (icao != null && icao.Length > 0 && !icao.Equals("\0\0\0"))
                {
                    string sql = "SELECT tindex, latitude, longitude, flag FROM taxiwaypoint WHERE icao=@icao";
                    SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
                    command.Parameters.AddWithValue("@icao", icao);
                    SQLiteDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        TaxiPointInformation link = new TaxiPointInformation();
                        link.index = getIntField(reader, "tindex");
                        link.latitude = getDoubleField(reader, "latitude");
						link.longitude = getDoubleField(reader, "longitude");
						link.flag = getIntField(reader, "flag");

                        ret.Add(link);
                    }
                    reader.Close();
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }
        

        /// <summary>
        /// Fills index, position, radius, heading, the four tee offsets, description and airline
        /// codes. parkingtype is stored but not selected, and icao is not set. heading, radius and
        /// offsets come back as the whole numbers AddGateinformation stored.
        /// </summary>
        public List<GateInformation> GetGatesForAirport(string icao)
        {
            List<GateInformation> ret = new List<GateInformation>();

            try
            {
                if (icao != null && icao.Length > 0 && !icao.Equals("\0\0\0"))
                {
                    string sql = "SELECT tindex, latitude, longitude, radius, heading, tee1, tee2, tee3, tee4, descriptor, codes FROM gate WHERE icao=@icao";
                    SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
                    command.Parameters.AddWithValue("@icao", icao);
                    SQLiteDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        GateInformation gate = new GateInformation();
                        gate.index = getIntField(reader, "tindex");
						gate.latitude = getDoubleField(reader, "latitude");
						gate.longitude = getDoubleField(reader, "longitude");
                        gate.radius = getDoubleField(reader, "radius");
                        gate.heading = getDoubleField(reader, "heading");
                        gate.teeOffset_1 = getDoubleField(reader, "tee1");
                        gate.teeOffset_2 = getDoubleField(reader, "tee2");
                        gate.teeOffset_3 = getDoubleField(reader, "tee3");
                        gate.teeOffset_4 = getDoubleField(reader, "tee4");
                        gate.description = getStringField(reader, "descriptor");
                        gate.airlineCodes = getStringField(reader, "codes");

                        ret.Add(gate);
                    }
                    reader.Close();
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }

        /// <summary>
        /// Returns helipads as GateInformation entries with only position and heading filled;
        /// index, icao and the other gate fields keep their defaults.
        /// </summary>
        public List<GateInformation> GetHelipadsForAirport(string icao)
        {
            List<GateInformation> ret = new List<GateInformation>();

            try
            {
                if (icao != null && icao.Length > 0 && !icao.Equals("\0\0\0"))
                {
                    string sql = "SELECT latitude, longitude, heading FROM helipad WHERE icao=@icao";
                    SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
                    command.Parameters.AddWithValue("@icao", icao);
                    SQLiteDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        GateInformation gate = new GateInformation ();
                        gate.latitude = getDoubleField(reader, "latitude");
                        gate.longitude = getDoubleField(reader, "longitude");
                        gate.heading = getDoubleField(reader, "heading");

                        ret.Add(gate);
                    }
                    reader.Close();
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }

        /// <summary>
        /// Each link gives source index, target index and type; rwnum and icao are not read. A bad
        /// code or an exception gives an empty list, as with the other by-airport getters.
        /// </summary>
        public List<TaxiLinkInformation> GetTaxiwayLinksForAirport(string icao)
        {
            List<TaxiLinkInformation> ret = new List<TaxiLinkInformation>();

            try
            {
                if (icao != null && icao.Length > 0 && !icao.Equals("\0\0\0"))
                {
                    string sql = "SELECT sindex, tindex, type FROM taxiwayLink WHERE icao=@icao";
                    SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
                    command.Parameters.AddWithValue("@icao", icao);
                    SQLiteDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        TaxiLinkInformation link = new TaxiLinkInformation();
                        link.sourceindex = getIntField(reader, "sindex");
                        link.targetindex = getIntField(reader, "tindex");
                        link.type = getIntField(reader, "type");

                        ret.Add(link);
                    }
                    reader.Close();
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }
        
    }
}
