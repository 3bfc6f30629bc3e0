/*
 * Stores airport layout data in a SQLite database held by the base class: airports, runway
 * endpoints, helipads, gates, taxiway points and taxiway links. The constructor compares the
 * stored schema version with Definitions.dbversion and, when the version table is missing or holds
 * another value, drops and rebuilds every table, so a version change discards all stored data. The
 * Add and Update methods build SQL text by concatenation, with coordinates written to ten decimals
 * in Definitions.Instance.culture, while the per-airport getters bind the code as an @icao
 * parameter. The spatial lookups turn a distance in miles into latitude and longitude bounds with
 * GeoCalc.FindPointAtDistanceFrom and let SQLite filter rows by those bounds. They then choose
 * among the returned rows in C#, by GeoCalc distance or bearing or with the shared Random.
 */
using System;
using System.Collections.Generic;

using System.Data.SQLite;

namespace BellaRia.Database
{
  /// <summary>
  /// Uses m_dbConnection, ExecuteNonQuery, BeginTransaction/CommitTransaction, escStr and the
  /// getIntField/getDoubleField/getStringField readers from SQLiteDbHandler. Apart from rnd it
  /// caches nothing, so every getter runs a fresh query against the current table contents.
  /// </summary>
  public class RunwayInformationDbHandler : SQLiteDbHandler
  {

    /// <summary>
    /// One generator per handler, shared by GetRandomHubInBox, GetRandomGAAirfieldInBox and
    /// GetRandomHelipadInBox to pick an index into their candidate lists.
    /// </summary>
    Random rnd;

    #region initialization

    public RunwayInformationDbHandler(SQLiteConnection dbConnection) : base(dbConnection)
    {
      // The seed is the hash code of a newly generated Guid, so each handler gets its own seed
      // without the caller passing one in.
      Guid g = Guid.NewGuid();
      rnd = new Random(g.GetHashCode());

      SQLiteDataReader reader;

      // Asks SQLite's catalog whether a table named dbversion exists. Its presence is taken to
      // mean the other tables were made by CreateTables.
      reader = (new SQLiteCommand("SELECT name FROM sqlite_master WHERE type='table' AND name='dbversion'", m_dbConnection)).ExecuteReader();
      if (!reader.HasRows)    // this could be a new DB, so create tables
      {
        // DropDatabase runs even on this path so that tables left over from another layout are
        // removed. CreateTables uses "if not exists" and would otherwise keep an old table with
        // different columns.
        DropDatabase();
        CreateTables();
      }
      else
      {
        // The first reader is closed before the variable is reused for the version query.
        reader.Close();
        bool recreate = true;
        // Only the first row of dbversion is read. recreate stays true when the table is empty or
        // the stored number differs. Example: stored 3 with Definitions.dbversion at 4 leads to a
        // full drop and rebuild, and every airport, runway and gate row is gone until the data is
        // loaded again.
        reader = (new SQLiteCommand("SELECT versionNumber FROM dbversion", m_dbConnection)).ExecuteReader();
        if (reader.Read() && (getIntField(reader, "versionNumber") == Definitions.dbversion))
          recreate = false;
        reader.Close();
        if (recreate)
        {
          DropDatabase();
          CreateTables();
        }
      }
    }

    /// <summary>
    /// Empties the six data tables inside one transaction and leaves the schema and the dbversion
    /// row in place, so the next constructor finds a matching version and does not rebuild.
    /// </summary>
    public void ClearDatabase()
    {
      BeginTransaction();
      string command = "delete from gate";
      ExecuteNonQuery(command);
      command = "delete from runway";
      ExecuteNonQuery(command);
      command = "delete from helipad";
      ExecuteNonQuery(command);
      command = "delete from taxiwaypoint";
      ExecuteNonQuery(command);
      command = "delete from taxiwayLink";
      ExecuteNonQuery(command);
      command = "delete from airport";
      ExecuteNonQuery(command);
      CommitTransaction();
    }

    /// <summary>
    /// Removes all seven tables, dbversion included, in one transaction. Nothing here recreates
    /// them: in this class only the constructor calls CreateTables, so Add or Get calls on this
    /// handler after a drop run against tables that no longer exist.
    /// </summary>
    public void DropDatabase()
    {
      BeginTransaction();
      string command = "drop table if exists gate";
      ExecuteNonQuery(command);
      command = "drop table if exists runway";
      ExecuteNonQuery(command);
      command = "drop table if exists helipad";
      ExecuteNonQuery(command);
      command = "drop table if exists taxiwaypoint";
      ExecuteNonQuery(command);
      command = "drop table if exists taxiwayLink";
      ExecuteNonQuery(command);
      command = "drop table if exists airport";
      ExecuteNonQuery(command);
      command = "drop table if exists dbversion";
      ExecuteNonQuery(command);
      CommitTransaction();
    }

    /// <summary>
    /// Builds the schema and then records Definitions.dbversion, which the constructor checks on
    /// the next start. The tables have no keys or uniqueness rules, so repeated Add calls store
    /// duplicate rows.
    /// </summary>
    void CreateTables()
    {
      string command = "create table if not exists gate (icao varchar(10), tindex INT, latitude real, longitude real, " +
        "heading real, radius real, tee1 real, tee2 real, tee3 real, tee4 real, descriptor text, codes text, parkingtype text)";
      ExecuteNonQuery(command);
      command = "create table if not exists runway (icao varchar(10), latitude real, longitude real, " +
        "heading real, length real, width real, rwnum INT, rwid varchar(10))" ;
      ExecuteNonQuery(command);
      command = "create table if not exists helipad (icao varchar(10), latitude real, longitude real, heading real)";
      ExecuteNonQuery(command);
      // The only index is on helipad.icao; queries on the other tables by icao or by coordinates
      // scan the table.
      command = "create index if not exists hpidx on helipad(icao)";
      ExecuteNonQuery(command);
      command = "create table if not exists taxiwaypoint (icao varchar(10), tindex INT, latitude real, longitude real, flag INT)";
      ExecuteNonQuery(command);
      command = "create table if not exists taxiwayLink (icao varchar(10), sindex INT, tindex INT, type INT, rwnum INT)";
      ExecuteNonQuery(command);
      command = "create table if not exists airport (icao varchar(10), latitude real, longitude real, altitude real, rwlength INT, numpark INT, civillian INT, military INT)";
      ExecuteNonQuery(command);
      // Holds a single row written just below; the constructor reads only its first row.
      command = "create table if not exists dbversion (versionNumber int)" ;
      ExecuteNonQuery(command);
      command = "insert into dbversion (versionNumber) values (" + Definitions.dbversion + ")";
      ExecuteNonQuery(command);
    }

    #endregion

    /// <summary>
    /// Returns the runway endpoint that lies ahead of pos along pos.Heading, within a box reaching
    /// distanceMiles north, south, east and west, and whose stored heading is near pos.Heading.
    /// Returns null when no row passes. Unlike GetClosestRunwayEndpoint, the result also carries
    /// rwid and bearingDiff.
    /// </summary>
    public RunwayInformation GetClosestRunwayEndpointDirectional(GeoLocation pos, double distanceMiles)
    {
      // The point due south (180) gives the lower latitude bound and the point due north (0) the
      // upper one, despite the names; the west (270) and east (90) points bound longitude. No swap
      // is done here, so the query relies on those pairs arriving in that order.
      GeoLocation maxLatLon = GeoCalc.FindPointAtDistanceFrom(pos, 180, distanceMiles);
      GeoLocation minLatLon = GeoCalc.FindPointAtDistanceFrom(pos, 0, distanceMiles);
      GeoLocation minLonLat = GeoCalc.FindPointAtDistanceFrom(pos, 270, distanceMiles);
      GeoLocation maxLonLat = GeoCalc.FindPointAtDistanceFrom(pos, 90, distanceMiles);

      // The window is pos.Heading plus or minus 5. A bound that falls outside 0 to 360 is moved by
      // 360, and the two bounds are then joined with or instead of and. Example: heading 2 gives
      // 357 and 7, so stored headings from 352 up or from 7 down are accepted.
      double minHeading = pos.Heading - 5;
      double maxHeading = pos.Heading + 5;
      // A second example: heading 90 gives minHeading 85 and maxHeading 95. 80 is not below 0 and
      // 80 is not above 95, so the join is "and" and the query accepts headings from 80 to 95.
      if (minHeading - 5 < 0)
      {
        minHeading += 360;
      }
      if (maxHeading > 360)
      {
        maxHeading -= 360;
      }
      // "or" is used only when the lower bound has wrapped past 360 and so is numerically above
      // the upper bound; two plain bounds joined with "or" would accept every heading.
      string headingJoin = (minHeading - 5 > maxHeading) ? " or " : " and ";

      RunwayInformation returnEntry = null;

      // Heading bounds are written as whole degrees, so a bound of 351.6 goes into the SQL as 352.
      // Coordinates keep ten decimals. The culture argument fixes the decimal separator, so the
      // SQL text does not depend on the machine's locale.
      SQLiteDataReader reader = (new SQLiteCommand("SELECT icao, latitude, longitude, heading, length, width, rwid " +
         "FROM runway WHERE (heading >= " + Math.Round(minHeading - 5, 0).ToString("F0", Definitions.Instance.culture) +
         headingJoin + "heading <= " + Math.Round(maxHeading, 0).ToString("F0", Definitions.Instance.culture) + ")" +
         " and latitude >= " + Math.Round(maxLatLon.Latitude, 10).ToString("F10", Definitions.Instance.culture) +
         " and latitude <= " + Math.Round(minLatLon.Latitude, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude >= " + Math.Round(minLonLat.Longitude, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude <= " + Math.Round(maxLonLat.Longitude, 10).ToString("F10", Definitions.Instance.culture), m_dbConnection)).ExecuteReader();

      List<RunwayInformation> entryList = new List<RunwayInformation>();

      while (reader.Read())
      {
        RunwayInformation entry = new RunwayInformation();
        entry.icao = getStringField(reader, "icao");
        entry.latitude = getDoubleField(reader, "latitude");
        entry.longitude = getDoubleField(reader, "longitude");
        entry.heading = getDoubleField(reader, "heading");
        entry.length = getDoubleField(reader, "length");
        entry.width = getDoubleField(reader, "width");
        entry.rwid = getStringField(reader, "rwid");
        // First the bearing from pos to the endpoint, then its absolute difference from
        // pos.Heading via GeoCalc.GetAngleBetween. Example: heading 270 and an endpoint bearing
        // 273 give a bearingDiff of 3.
        entry.bearingDiff = GeoCalc.degreeBearing(pos, entry.MyLocation);
        entry.bearingDiff = Math.Abs(GeoCalc.GetAngleBetween(pos.Heading, entry.bearingDiff));
        // Keeps only endpoints within 5 degrees of straight ahead, so a runway behind or beside
        // pos is dropped even when its heading matched the query.
        if (entry.bearingDiff < 5)
          entryList.Add(entry);
      }
      reader.Close();

      // first, order by likely candidates

      entryList.Sort();

      // By this point entryList has been sorted with RunwayInformation's own comparison. When
      // logDataStream is set, each candidate is printed as rwid-length-bearingDiff on one console
      // line that ends with ">".
      if (Definitions.logDataStream)
      {
        foreach (RunwayInformation rw in entryList)
          Console.Write(" " + rw.rwid + "-" + rw.length + "-" + rw.bearingDiff);
        Console.WriteLine(">");
      }

      if (entryList.Count > 0) // take the first by default (best match)
        returnEntry = entryList[0];

      // When the top two candidates differ in bearingDiff by under one degree, the sort order is
      // set aside and distance decides. Example: bearingDiffs 2.3 and 2.9 differ by 0.6, so the
      // nearer of the two endpoints is returned.
      if (entryList.Count > 1)
      {
        // if two runways are going in the same direction, choose the closest runway
        if (Math.Abs(entryList[1].bearingDiff - entryList[0].bearingDiff) < 1)
        {
          // Equal distances send the choice to entryList[1], because the test below is a strict
          // less-than.
          double distance0 = GeoCalc.distanceFeet(pos, entryList[0].MyLocation);
          double distance1 = GeoCalc.distanceFeet(pos, entryList[1].MyLocation);
          if (distance0 < distance1)
            returnEntry = entryList[0];
          else
            returnEntry = entryList[1];
        }
      }

      // Null only when no row passed both the SQL filter and the 5 degree bearing check.
      return returnEntry;
    }

    /// <summary>
    /// Returns the nearest runway endpoint to pos within the box, whatever its heading. rwid and
    /// rwnum are not selected, so the returned entry leaves them unset. Returns null when the box
    /// holds no row.
    /// </summary>
    public RunwayInformation GetClosestRunwayEndpoint(GeoLocation pos, double distanceMiles)
    {
      // known issue. The lat/lons to test from assume bearings North, South, East, and West. At high latitudes, should be
      // more NE, NW, SE, SW
      GeoLocation maxLatLon = GeoCalc.FindPointAtDistanceFrom(pos, 180, distanceMiles);
      GeoLocation minLatLon = GeoCalc.FindPointAtDistanceFrom(pos, 0, distanceMiles);
      GeoLocation minLonLat = GeoCalc.FindPointAtDistanceFrom(pos, 270, distanceMiles);
      GeoLocation maxLonLat = GeoCalc.FindPointAtDistanceFrom(pos, 90, distanceMiles);

      RunwayInformation returnEntry = null;

      // The box bounds come from the four cardinal points in the same way as in
      // GetClosestRunwayEndpointDirectional, again without a swap.
      SQLiteDataReader reader = (new SQLiteCommand("SELECT icao, latitude, longitude, heading, length, width FROM runway "
         + "WHERE latitude >= " + Math.Round(maxLatLon.Latitude, 10).ToString("F10", Definitions.Instance.culture)
         + " and latitude <= " + Math.Round(minLatLon.Latitude, 10).ToString("F10", Definitions.Instance.culture)
         + " and longitude >= " + Math.Round(minLonLat.Longitude, 10).ToString("F10", Definitions.Instance.culture)
         + " and longitude <= " + Math.Round(maxLonLat.Longitude, 10).ToString("F10", Definitions.Instance.culture), m_dbConnection)).ExecuteReader();

      List<RunwayInformation> entryList = new List<RunwayInformation>();

      // A null returnEntry means no candidate has been chosen yet. The first row read is always
      // taken, and later rows replace it only when strictly closer.
      double minDistance = 0;

      while (reader.Read())
      {
        RunwayInformation entry = new RunwayInformation();
        entry.icao = getStringField(reader, "icao");
        entry.latitude = getDoubleField(reader, "latitude");
        entry.longitude = getDoubleField(reader, "longitude");
        entry.heading = getDoubleField(reader, "heading");
        entry.length = getDoubleField(reader, "length");
        entry.width = getDoubleField(reader, "width");

        // Straight-line distance in feet from pos to this endpoint, as computed by
        // GeoCalc.distanceFeet.
        double distance = GeoCalc.distanceFeet(pos, entry.MyLocation);

        // Because the test is strict, of two rows at exactly the same distance the one read first
        // is kept.
        if ((returnEntry == null) || (distance < minDistance))
        {
          minDistance = distance;
          returnEntry = entry;
        }

      }
      reader.Close();

      return returnEntry;
    }

    /// <summary>
    /// Each runway is stored as endpoint rows, so the row count is halved with integer division.
    /// Example: 7 rows give 3, and 0 rows give 0.
    /// </summary>
    public int GetNumberOfRunways()
    {
      // only count one runway endpoint
      return Convert.ToInt32((new SQLiteCommand("SELECT count(latitude) FROM runway", m_dbConnection)).ExecuteScalar()) / 2;
    }

    /// <summary>
    /// Counts airport rows with a non-null icao. Duplicate codes are each counted, since the table
    /// has no uniqueness rule.
    /// </summary>
    public int GetNumberOfAirports()
    {
      return Convert.ToInt32((new SQLiteCommand("SELECT count(icao) FROM airport", m_dbConnection)).ExecuteScalar());
    }

    /// <summary>
    /// Adds one runway endpoint row. icao and rwid are passed through escStr and upper-cased, and
    /// the five measurements are written with exactly ten decimals. rwnum goes in as an integer.
    /// </summary>
    public void AddRunway(RunwayInformation entry)
    {
      (new SQLiteCommand("insert into runway (icao, latitude, longitude, heading, length, width, rwnum, rwid) values ('"
        + escStr(entry.icao).ToUpper() + "',"
        + (Math.Round(entry.latitude, 10)).ToString("F10", Definitions.Instance.culture) + ","
        + (Math.Round(entry.longitude, 10)).ToString("F10", Definitions.Instance.culture) + ","
        + (Math.Round(entry.heading, 10)).ToString("F10", Definitions.Instance.culture) + ","
        + (Math.Round(entry.length, 10)).ToString("F10", Definitions.Instance.culture) + ","
        + (Math.Round(entry.width, 10)).ToString("F10", Definitions.Instance.culture) + ","
        + entry.rwnum + ",'" + escStr(entry.rwid).ToUpper() + "')", m_dbConnection)).ExecuteNonQuery();
    }

    /// <summary>
    /// Adds one helipad row. The upper-cased icao is what GetRandomHelipadInBox later joins against
    /// airport.icao.
    /// </summary>
    public void AddHelipad(HelipadInformation entry)
    {
      (new SQLiteCommand("insert into helipad (icao, latitude, longitude, heading) values ('"
        + escStr(entry.icao).ToUpper() + "',"
        + (Math.Round(entry.latitude, 10)).ToString("F10", Definitions.Instance.culture) + ","
        + (Math.Round(entry.longitude, 10)).ToString("F10", Definitions.Instance.culture) + ","
        + (Math.Round(entry.heading, 10)).ToString("F10", Definitions.Instance.culture) + ")", m_dbConnection)).ExecuteNonQuery();
    }

    /// <summary>
    /// The two flags are stored as 1 or 0. GetAirport reads them back as true only when the value
    /// equals 1, and the box queries test military = 0 or military = 1.
    /// </summary>
    public void AddAirport(AirportInformation entry)
    {
      (new SQLiteCommand("insert into airport (icao, latitude, longitude, altitude, rwlength, numpark, civillian, military) values ('"
        + escStr(entry.icao).ToUpper() + "',"
        + (Math.Round(entry.latitude, 10)).ToString("F10", Definitions.Instance.culture) + ","
        + (Math.Round(entry.longitude, 10)).ToString("F10", Definitions.Instance.culture) + ","
        + (Math.Round(entry.altitude, 10)).ToString("F10", Definitions.Instance.culture) + ","
        + entry.rwlength + "," + entry.numpark + "," + (entry.civillian ? "1" : "0") + "," + (entry.military ? "1" : "0") + ")", m_dbConnection)).ExecuteNonQuery();
    }

    /// <summary>
    /// heading, radius and the four tee offsets are rounded to whole numbers with Math.Round's
    /// default midpoint-to-even rule, so 90.5 is stored as 90 and 91.5 as 92. They are written with
    /// plain ToString(). The three text fields are escaped and upper-cased.
    /// </summary>
    public void AddGateinformation(GateInformation entry)
    {
      (new SQLiteCommand("insert into gate (icao, tindex, latitude, longitude, heading, radius, tee1, tee2, tee3, tee4, descriptor, codes, parkingtype) values ('"
        + escStr(entry.icao).ToUpper() + "'," + entry.index + ", "
        + (Math.Round(entry.latitude, 10)).ToString("F10", Definitions.Instance.culture)
        + "," + (Math.Round(entry.longitude, 10)).ToString("F10", Definitions.Instance.culture)
        + "," + (Math.Round(entry.heading, 0)).ToString()
        + "," + (Math.Round(entry.radius, 0)).ToString()
        + "," + (Math.Round(entry.teeOffset_1, 0)).ToString()
        + "," + (Math.Round(entry.teeOffset_2, 0)).ToString()
        + "," + (Math.Round(entry.teeOffset_3, 0)).ToString()
        + "," + (Math.Round(entry.teeOffset_4, 0)).ToString()
        + ",'" + escStr(entry.description).ToUpper() + "','" + escStr(entry.airlineCodes).ToUpper() + "','" + escStr(entry.parkingType).ToUpper() + "')", m_dbConnection)).ExecuteNonQuery();
    }

    /// <summary>
    /// Adds one taxiway point. Its index is stored in tindex, the column GetTaxiwayPointsForAirport
    /// reads back into index.
    /// </summary>
    public void AddTaxiPoint(TaxiPointInformation entry)
    {
      (new SQLiteCommand("insert into taxiwaypoint (icao, tindex, latitude, longitude, flag) values ('"
        + escStr(entry.icao).ToUpper() + "'," + entry.index + ", "
        + (Math.Round(entry.latitude, 10)).ToString("F10", Definitions.Instance.culture)
        + "," + (Math.Round(entry.longitude, 10)).ToString("F10", Definitions.Instance.culture)
        + "," + entry.flag + ")", m_dbConnection)).ExecuteNonQuery();
    }

    /// <summary>
    /// Adds one link between two taxiway point indexes of the same airport. rwnum is stored but
    /// GetTaxiwayLinksForAirport does not read it back.
    /// </summary>
    public void AddTaxiLink(TaxiLinkInformation entry)
    {
      (new SQLiteCommand("insert into taxiwayLink (icao, sindex, tindex, type, rwnum) values ('"
        + escStr(entry.icao).ToUpper() + "'," + entry.sourceindex + ", "
        + entry.targetindex + ", " + entry.type
        + ", " + entry.rwnum + ")", m_dbConnection)).ExecuteNonQuery();
    }

    /// <summary>
    /// Changes only rwlength, and on every airport row whose icao matches the upper-cased code. A
    /// missing code updates nothing and raises no error.
    /// </summary>
    public void UpdateAirport(AirportInformation entry)
    {
      (new SQLiteCommand("update airport set rwlength = " + entry.rwlength + " where icao = '" + escStr(entry.icao).ToUpper() + "'", m_dbConnection)).ExecuteNonQuery();
    }

    /// <summary>
    /// Only airport rows are removed. Runway, helipad, gate and taxiway rows with the same icao
    /// stay in their tables.
    /// </summary>
    public void DeleteAirport(string icao)
    {
      (new SQLiteCommand("delete from airport where icao = '" + escStr(icao).ToUpper() + "'", m_dbConnection)).ExecuteNonQuery();
    }

  /// <summary>
  /// Looks up one airport by exact code. Returns null for a null, empty or three-NUL code, when no
  /// row matches, or when the query throws.
  /// </summary>
  public AirportInformation GetAirport(string icao) {
    if (icao == null) return null;
    
    string cmd = "";
    try
    {
      if((icao != null) && (icao.Length > 0) && (!icao.Equals("\0\0\0")))
      {
        AirportInformation entry = null;

        cmd = "SELECT latitude, longitude, altitude, rwlength, numpark, civillian, military " +
          "FROM airport WHERE icao=@icao";

        SQLiteCommand query = new SQLiteCommand(cmd, m_dbConnection);
        // The code is bound exactly as passed, with no ToUpper, while the Add methods store it
        // upper-cased. With SQLite's default case-sensitive comparison, "abcd" does not find a row
        // stored as "ABCD", so callers pass upper-case codes.
        query.Parameters.AddWithValue("@icao", icao);
        SQLiteDataReader reader = query.ExecuteReader();

        // If several rows share the code, each one overwrites entry and the last row read is
        // returned. The returned icao is the caller's string, not the stored one.
        while (reader.Read())
        {
          entry = new AirportInformation();
          entry.icao = icao;

          entry.latitude = getDoubleField(reader, "latitude");
          entry.longitude = getDoubleField(reader, "longitude");
          entry.altitude = getDoubleField(reader, "altitude");
          entry.rwlength = getIntField(reader, "rwlength");
          entry.numpark = getIntField(reader, "numpark");
          // Any stored value other than 1, including 0, gives false.
          entry.civillian = (getIntField(reader, "civillian") == 1 ? true : false);
          entry.military = (getIntField(reader, "military") == 1 ? true : false);
        }
        reader.Close();

        return entry;
      }
    }
    catch (Exception e)
    {
      // The exception is swallowed. It is logged with the SQL text only when
      // Definitions.logCreates is set, and the method falls through to return null.
      if (Definitions.logCreates) Definitions.Instance.logIt(e.Message + " " + cmd);
    }

    return null;
  }

    /// <summary>
    ///  A hub is an airport with a runway at least 1.5 times the largest candiate runway size
    /// </summary>
    public AirportInformation GetClosestHub(GeoLocation refpos, double distanceMiles, int runwayLength)
    {
      // Returns the nearest airport inside the distanceMiles box whose runway length and parking
      // count pass the hub test below. Only icao, latitude and longitude are filled in. Returns
      // null when no airport qualifies.
      AirportInformation returnEntry = null;

      GeoLocation outlat = GeoCalc.FindPointAtDistanceFrom(refpos, 180, distanceMiles);
      double minlat = outlat.Latitude;
      outlat = GeoCalc.FindPointAtDistanceFrom(refpos, 0, distanceMiles);
      double maxlat = outlat.Latitude;
      // The swap keeps minlat no greater than maxlat whatever order FindPointAtDistanceFrom
      // yields, and the longitude pair below gets the same treatment, so the BETWEEN-style test
      // never has reversed bounds.
      if (minlat > maxlat)
      {
        double tmp = maxlat;
        maxlat = minlat;
        minlat = tmp;
      }

      GeoLocation outlon = GeoCalc.FindPointAtDistanceFrom(refpos, 270, distanceMiles);
      double minlon = outlon.Longitude;
      outlon = GeoCalc.FindPointAtDistanceFrom(refpos, 90, distanceMiles);
      double maxlon = outlon.Longitude;
      if (minlon > maxlon)
      {
        double tmp = maxlon;
        maxlon = minlon;
        minlon = tmp;
      }

      // The hub test: with runwayLength 6000, only airports whose stored rwlength is 9000 or more
      // and that have at least one parking spot pass. runwayLength goes into the SQL as a plain
      // integer.
      SQLiteDataReader reader = (new SQLiteCommand("SELECT icao, latitude, longitude FROM airport " +
         "WHERE latitude >= " + Math.Round(minlat, 10).ToString("F10", Definitions.Instance.culture) +
         " and latitude <= " + Math.Round(maxlat, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude >= " + Math.Round(minlon, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude <= " + Math.Round(maxlon, 10).ToString("F10", Definitions.Instance.culture) +
         " and rwlength >= 1.5 * " + runwayLength + " and numpark > 0", m_dbConnection)).ExecuteReader();

      // A null returnEntry means nothing chosen yet, as in GetClosestRunwayEndpoint.
      double minDistance = 0;

      while (reader.Read())
      {
        GeoLocation gl = new GeoLocation(getDoubleField(reader, "latitude"), getDoubleField(reader, "longitude"));
        double distance = GeoCalc.distanceFeet(refpos, gl);

        // Strict less-than, so among equally distant airports the first row read is kept.
        if ((returnEntry == null) || (distance < minDistance))
        {
          minDistance = distance;

          returnEntry = new AirportInformation();
          returnEntry.icao = getStringField(reader, "icao");
          returnEntry.latitude = getDoubleField(reader, "latitude");
          returnEntry.longitude = getDoubleField(reader, "longitude");
        }
      }

      return returnEntry;
    }
    /// <summary>
    ///  always a hub, military only when requested
    /// </summary>
    public AirportInformation GetHubInBox(GeoLocation pos, double distanceMiles, double boxWidthMiles, int runwayLength, bool isMilitary)
    {
      // Searches a square ring around pos rather than a filled box: points roughly distanceMiles
      // minus boxWidthMiles to distanceMiles plus boxWidthMiles from pos, measured north, south,
      // east or west. It returns the nearest qualifying hub in that ring. When isMilitary is false
      // the military flag is not tested at all.
      AirportInformation returnEntry = null;

      // South band: the inner and outer edges come from walking 180 degrees by distanceMiles minus
      // and plus boxWidthMiles.
      GeoLocation outlat = GeoCalc.FindPointAtDistanceFrom(pos, 180, distanceMiles - boxWidthMiles);
      double minlat = outlat.Latitude;
      outlat = GeoCalc.FindPointAtDistanceFrom(pos, 180, distanceMiles + boxWidthMiles);
      double maxlat = outlat.Latitude;

      // Walking farther south gives a lower latitude, so after the swap minlat is the outer
      // southern edge and maxlat the inner one.
      if (minlat > maxlat)
      {
        double tmp = maxlat;
        maxlat = minlat;
        minlat = tmp;
      }
      // North band, ordered the same way. maxlat_opp ends up as the outer northern edge.
      outlat = GeoCalc.FindPointAtDistanceFrom(pos, 0, distanceMiles - boxWidthMiles);
      double minlat_opp = outlat.Latitude;
      outlat = GeoCalc.FindPointAtDistanceFrom(pos, 0, distanceMiles + boxWidthMiles);
      double maxlat_opp = outlat.Latitude;
      if (minlat_opp > maxlat_opp)
      {
        double tmp = maxlat_opp;
        maxlat_opp = minlat_opp;
        minlat_opp = tmp;
      }
      // West band. After the swap minlon is the outer western edge.
      GeoLocation outlon = GeoCalc.FindPointAtDistanceFrom(pos, 270, distanceMiles - boxWidthMiles);
      double minlon = outlon.Longitude;
      outlon = GeoCalc.FindPointAtDistanceFrom(pos, 270, distanceMiles + boxWidthMiles);
      double maxlon = outlon.Longitude;
      if (minlon > maxlon)
      {
        double tmp = maxlon;
        maxlon = minlon;
        minlon = tmp;
      }

      // East band. After the swap maxlon_opp is the outer eastern edge, so minlon to maxlon_opp
      // spans the full outer width.
      GeoLocation outlon_opp = GeoCalc.FindPointAtDistanceFrom(pos, 90, distanceMiles - boxWidthMiles);
      double minlon_opp = outlon_opp.Longitude;
      outlon_opp = GeoCalc.FindPointAtDistanceFrom(pos, 90, distanceMiles + boxWidthMiles);
      double maxlon_opp = outlon_opp.Longitude;
      if (minlon_opp > maxlon_opp)
      {
        double tmp = maxlon_opp;
        maxlon_opp = minlon_opp;
        minlon_opp = tmp;
      }

      // The four ORed rectangles are a full-width south strip, a full-width north strip, a
      // full-height west strip and a full-height east strip. Example: distanceMiles 100 and
      // boxWidthMiles 20 accept airports lying 80 to 120 miles out along either axis and reject
      // those in the 80-mile core. Corner rows can match two strips but are returned once.
      SQLiteDataReader reader = (new SQLiteCommand("SELECT icao, latitude, longitude, military FROM airport " +
         "WHERE rwlength >= 1.5 * " + runwayLength + " and numpark > 0 " + (isMilitary ? "and military = 1 " : "") + "and ((latitude >= " + Math.Round(minlat, 10).ToString("F10", Definitions.Instance.culture) +
         " and latitude <= " + Math.Round(maxlat, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude >= " + Math.Round(minlon, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude <= " + Math.Round(maxlon_opp, 10).ToString("F10", Definitions.Instance.culture) +
         ") or (latitude >= " + Math.Round(minlat_opp, 10).ToString("F10", Definitions.Instance.culture) +
         " and latitude <= " + Math.Round(maxlat_opp, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude >= " + Math.Round(minlon, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude <= " + Math.Round(maxlon_opp, 10).ToString("F10", Definitions.Instance.culture) +
         ") or (latitude >= " + Math.Round(minlat, 10).ToString("F10", Definitions.Instance.culture) +
         " and latitude <= " + Math.Round(maxlat_opp, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude >= " + Math.Round(minlon, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude <= " + Math.Round(maxlon, 10).ToString("F10", Definitions.Instance.culture) +
         ") or (latitude >= " + Math.Round(minlat, 10).ToString("F10", Definitions.Instance.culture) +
         " and latitude <= " + Math.Round(maxlat_opp, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude >= " + Math.Round(minlon_opp, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude <= " + Math.Round(maxlon_opp, 10).ToString("F10", Definitions.Instance.culture) + "))", m_dbConnection)).ExecuteReader();

      // As in GetClosestHub, a null returnEntry marks that nothing has been chosen yet, so this
      // starting value is never compared against.
      double minDistance = 0;

      while (reader.Read())
      {
        GeoLocation gl = new GeoLocation(getDoubleField(reader, "latitude"), getDoubleField(reader, "longitude"));
        double distance = GeoCalc.distanceFeet(pos, gl);

        // Only icao, latitude and longitude are copied. The military column is selected but not
        // read.
        if ((returnEntry == null) || (distance < minDistance))
        {
          minDistance = distance;

          returnEntry = new AirportInformation();
          returnEntry.icao = getStringField(reader, "icao");
          returnEntry.latitude = getDoubleField(reader, "latitude");
          returnEntry.longitude = getDoubleField(reader, "longitude");
        }
      }

      return returnEntry;
    }

    /// <summary>
    /// Same ring, hub test and optional military filter as GetHubInBox. Instead of the nearest
    /// match, it returns one matching airport chosen uniformly at random, or null when none match.
    /// </summary>
    public AirportInformation GetRandomHubInBox(GeoLocation pos, double distanceMiles, double boxWidthMiles, int runwayLength, bool isMilitary)
    {
      List<AirportInformation> entryList = new List<AirportInformation>();

      GeoLocation outlat = GeoCalc.FindPointAtDistanceFrom(pos, 180, distanceMiles - boxWidthMiles);
      double minlat = outlat.Latitude;
      outlat = GeoCalc.FindPointAtDistanceFrom(pos, 180, distanceMiles + boxWidthMiles);
      double maxlat = outlat.Latitude;

      if (minlat > maxlat)
      {
        double tmp = maxlat;
        maxlat = minlat;
        minlat = tmp;
      }
      outlat = GeoCalc.FindPointAtDistanceFrom(pos, 0, distanceMiles - boxWidthMiles);
      double minlat_opp = outlat.Latitude;
      outlat = GeoCalc.FindPointAtDistanceFrom(pos, 0, distanceMiles + boxWidthMiles);
      double maxlat_opp = outlat.Latitude;
      if (minlat_opp > maxlat_opp)
      {
        double tmp = maxlat_opp;
        maxlat_opp = minlat_opp;
        minlat_opp = tmp;
      }
      GeoLocation outlon = GeoCalc.FindPointAtDistanceFrom(pos, 270, distanceMiles - boxWidthMiles);
      double minlon = outlon.Longitude;
      outlon = GeoCalc.FindPointAtDistanceFrom(pos, 270, distanceMiles + boxWidthMiles);
      double maxlon = outlon.Longitude;
      if (minlon > maxlon)
      {
        double tmp = maxlon;
        maxlon = minlon;
        minlon = tmp;
      }

      GeoLocation outlon_opp = GeoCalc.FindPointAtDistanceFrom(pos, 90, distanceMiles - boxWidthMiles);
      double minlon_opp = outlon_opp.Longitude;
      outlon_opp = GeoCalc.FindPointAtDistanceFrom(pos, 90, distanceMiles + boxWidthMiles);
      double maxlon_opp = outlon_opp.Longitude;
      if (minlon_opp > maxlon_opp)
      {
        double tmp = maxlon_opp;
        maxlon_opp = minlon_opp;
        minlon_opp = tmp;
      }

      // The same four-strip condition as in GetHubInBox, with the same bounds.
      SQLiteDataReader reader = (new SQLiteCommand("SELECT icao, latitude, longitude, military FROM airport " +
         "WHERE rwlength >= 1.5 * " + runwayLength + " and numpark > 0 " + (isMilitary ? "and military = 1 " : "") + "and ((latitude >= " + Math.Round(minlat, 10).ToString("F10", Definitions.Instance.culture) +
         " and latitude <= " + Math.Round(maxlat, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude >= " + Math.Round(minlon, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude <= " + Math.Round(maxlon_opp, 10).ToString("F10", Definitions.Instance.culture) +
         ") or (latitude >= " + Math.Round(minlat_opp, 10).ToString("F10", Definitions.Instance.culture) +
         " and latitude <= " + Math.Round(maxlat_opp, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude >= " + Math.Round(minlon, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude <= " + Math.Round(maxlon_opp, 10).ToString("F10", Definitions.Instance.culture) +
         ") or (latitude >= " + Math.Round(minlat, 10).ToString("F10", Definitions.Instance.culture) +
         " and latitude <= " + Math.Round(maxlat_opp, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude >= " + Math.Round(minlon, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude <= " + Math.Round(maxlon, 10).ToString("F10", Definitions.Instance.culture) +
         ") or (latitude >= " + Math.Round(minlat, 10).ToString("F10", Definitions.Instance.culture) +
         " and latitude <= " + Math.Round(maxlat_opp, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude >= " + Math.Round(minlon_opp, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude <= " + Math.Round(maxlon_opp, 10).ToString("F10", Definitions.Instance.culture) + "))", m_dbConnection)).ExecuteReader();

      while (reader.Read())
      {
        AirportInformation returnEntry = new AirportInformation();
        returnEntry.icao = getStringField(reader, "icao");
        returnEntry.latitude = getDoubleField(reader, "latitude");
        returnEntry.longitude = getDoubleField(reader, "longitude");

        entryList.Add(returnEntry);
      }

      // rnd.Next(n) yields 0 to n-1, so with 4 candidates the index is 0, 1, 2 or 3, each equally
      // likely. Running the same search twice can return different airports.
      if (entryList.Count > 0)
        return entryList[rnd.Next(entryList.Count)];
      else
        return null;
    }

    // civillian only, with fewer than 20 parking spots
    public AirportInformation GetRandomGAAirfieldInBox(GeoLocation pos, double distanceMiles, double boxWidthMiles)
    {
      // Uses the same ring as GetHubInBox but with different filters: non-military airports with 1
      // to 19 parking spots and no runway-length requirement. Returns a random match or null.
      List<AirportInformation> entryList = new List<AirportInformation>();

      GeoLocation outlat = GeoCalc.FindPointAtDistanceFrom(pos, 180, distanceMiles - boxWidthMiles);
      double minlat = outlat.Latitude;
      outlat = GeoCalc.FindPointAtDistanceFrom(pos, 180, distanceMiles + boxWidthMiles);
      double maxlat = outlat.Latitude;

      if (minlat > maxlat)
      {
        double tmp = maxlat;
        maxlat = minlat;
        minlat = tmp;
      }
      outlat = GeoCalc.FindPointAtDistanceFrom(pos, 0, distanceMiles - boxWidthMiles);
      double minlat_opp = outlat.Latitude;
      outlat = GeoCalc.FindPointAtDistanceFrom(pos, 0, distanceMiles + boxWidthMiles);
      double maxlat_opp = outlat.Latitude;
      if (minlat_opp > maxlat_opp)
      {
        double tmp = maxlat_opp;
        maxlat_opp = minlat_opp;
        minlat_opp = tmp;
      }
      GeoLocation outlon = GeoCalc.FindPointAtDistanceFrom(pos, 270, distanceMiles - boxWidthMiles);
      double minlon = outlon.Longitude;
      outlon = GeoCalc.FindPointAtDistanceFrom(pos, 270, distanceMiles + boxWidthMiles);
      double maxlon = outlon.Longitude;
      if (minlon > maxlon)
      {
        double tmp = maxlon;
        maxlon = minlon;
        minlon = tmp;
      }

      GeoLocation outlon_opp = GeoCalc.FindPointAtDistanceFrom(pos, 90, distanceMiles - boxWidthMiles);
      double minlon_opp = outlon_opp.Longitude;
      outlon_opp = GeoCalc.FindPointAtDistanceFrom(pos, 90, distanceMiles + boxWidthMiles);
      double maxlon_opp = outlon_opp.Longitude;
      if (minlon_opp > maxlon_opp)
      {
        double tmp = maxlon_opp;
        maxlon_opp = minlon_opp;
        minlon_opp = tmp;
      }

      // numpark > 0 and numpark < 20 together admit 1 to 19. Rows with military = 1 are excluded.
      SQLiteDataReader reader = (new SQLiteCommand("SELECT icao, latitude, longitude, military FROM airport " +
         "WHERE military = 0 and numpark > 0 and numpark < 20 and ((latitude >= " + Math.Round(minlat, 10).ToString("F10", Definitions.Instance.culture) +
         " and latitude <= " + Math.Round(maxlat, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude >= " + Math.Round(minlon, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude <= " + Math.Round(maxlon_opp, 10).ToString("F10", Definitions.Instance.culture) +
         ") or (latitude >= " + Math.Round(minlat_opp, 10).ToString("F10", Definitions.Instance.culture) +
         " and latitude <= " + Math.Round(maxlat_opp, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude >= " + Math.Round(minlon, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude <= " + Math.Round(maxlon_opp, 10).ToString("F10", Definitions.Instance.culture) +
         ") or (latitude >= " + Math.Round(minlat, 10).ToString("F10", Definitions.Instance.culture) +
         " and latitude <= " + Math.Round(maxlat_opp, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude >= " + Math.Round(minlon, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude <= " + Math.Round(maxlon, 10).ToString("F10", Definitions.Instance.culture) +
         ") or (latitude >= " + Math.Round(minlat, 10).ToString("F10", Definitions.Instance.culture) +
         " and latitude <= " + Math.Round(maxlat_opp, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude >= " + Math.Round(minlon_opp, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude <= " + Math.Round(maxlon_opp, 10).ToString("F10", Definitions.Instance.culture) + "))", m_dbConnection)).ExecuteReader();

      while (reader.Read())
      {
        AirportInformation returnEntry = new AirportInformation();
        returnEntry.icao = getStringField(reader, "icao");
        returnEntry.latitude = getDoubleField(reader, "latitude");
        returnEntry.longitude = getDoubleField(reader, "longitude");

        entryList.Add(returnEntry);
      }

      // Picks uniformly among all rows that matched, using the shared rnd.
      if (entryList.Count > 0)
        return entryList[rnd.Next(entryList.Count)];
      else
        return null;
    }

    /// <summary>
    /// Picks a random helipad inside the same square ring, returned in a GateInformation with icao,
    /// latitude, longitude and heading set. When military is true, only helipads whose airport row
    /// is flagged military are eligible. Returns null when none match.
    /// </summary>
    public GateInformation GetRandomHelipadInBox(GeoLocation pos, double distanceMiles, double boxWidthMiles, bool military)
    {
      List<GateInformation> entryList = new List<GateInformation>();

      GeoLocation outlat = GeoCalc.FindPointAtDistanceFrom(pos, 180, distanceMiles - boxWidthMiles);
      double minlat = outlat.Latitude;
      outlat = GeoCalc.FindPointAtDistanceFrom(pos, 180, distanceMiles + boxWidthMiles);
      double maxlat = outlat.Latitude;

      if (minlat > maxlat)
      {
        double tmp = maxlat;
        maxlat = minlat;
        minlat = tmp;
      }
      outlat = GeoCalc.FindPointAtDistanceFrom(pos, 0, distanceMiles - boxWidthMiles);
      double minlat_opp = outlat.Latitude;
      outlat = GeoCalc.FindPointAtDistanceFrom(pos, 0, distanceMiles + boxWidthMiles);
      double maxlat_opp = outlat.Latitude;
      if (minlat_opp > maxlat_opp)
      {
        double tmp = maxlat_opp;
        maxlat_opp = minlat_opp;
        minlat_opp = tmp;
      }
      GeoLocation outlon = GeoCalc.FindPointAtDistanceFrom(pos, 270, distanceMiles - boxWidthMiles);
      double minlon = outlon.Longitude;
      outlon = GeoCalc.FindPointAtDistanceFrom(pos, 270, distanceMiles + boxWidthMiles);
      double maxlon = outlon.Longitude;
      if (minlon > maxlon)
      {
        double tmp = maxlon;
        maxlon = minlon;
        minlon = tmp;
      }

      GeoLocation outlon_opp = GeoCalc.FindPointAtDistanceFrom(pos, 90, distanceMiles - boxWidthMiles);
      double minlon_opp = outlon_opp.Longitude;
      outlon_opp = GeoCalc.FindPointAtDistanceFrom(pos, 90, distanceMiles + boxWidthMiles);
      double maxlon_opp = outlon_opp.Longitude;
      if (minlon_opp > maxlon_opp)
      {
        double tmp = maxlon_opp;
        maxlon_opp = minlon_opp;
        minlon_opp = tmp;
      }

      // The join keeps only helipads whose icao has an airport row. The unqualified "military"
      // resolves to airport.military, because helipad has no such column. The ring bounds apply to
      // the helipad's own coordinates, not the airport's.
      SQLiteDataReader reader = (new SQLiteCommand("SELECT h.icao, h.latitude, h.longitude, h.heading FROM helipad h, airport a"
        + " WHERE h.icao = a.icao " + (military ? "and military = 1 and (" : "and (") + "(h.latitude >= " + Math.Round(minlat, 10).ToString("F10", Definitions.Instance.culture) +
         " and h.latitude <= " + Math.Round(maxlat, 10).ToString("F10", Definitions.Instance.culture) +
         " and h.longitude >= " + Math.Round(minlon, 10).ToString("F10", Definitions.Instance.culture) +
         " and h.longitude <= " + Math.Round(maxlon_opp, 10).ToString("F10", Definitions.Instance.culture) +
         ") or (h.latitude >= " + Math.Round(minlat_opp, 10).ToString("F10", Definitions.Instance.culture) +
         " and h.latitude <= " + Math.Round(maxlat_opp, 10).ToString("F10", Definitions.Instance.culture) +
         " and h.longitude >= " + Math.Round(minlon, 10).ToString("F10", Definitions.Instance.culture) +
         " and h.longitude <= " + Math.Round(maxlon_opp, 10).ToString("F10", Definitions.Instance.culture) +
         ") or (h.latitude >= " + Math.Round(minlat, 10).ToString("F10", Definitions.Instance.culture) +
         " and h.latitude <= " + Math.Round(maxlat_opp, 10).ToString("F10", Definitions.Instance.culture) +
         " and h.longitude >= " + Math.Round(minlon, 10).ToString("F10", Definitions.Instance.culture) +
         " and h.longitude <= " + Math.Round(maxlon, 10).ToString("F10", Definitions.Instance.culture) +
         ") or (h.latitude >= " + Math.Round(minlat, 10).ToString("F10", Definitions.Instance.culture) +
         " and h.latitude <= " + Math.Round(maxlat_opp, 10).ToString("F10", Definitions.Instance.culture) +
         " and h.longitude >= " + Math.Round(minlon_opp, 10).ToString("F10", Definitions.Instance.culture) +
         " and h.longitude <= " + Math.Round(maxlon_opp, 10).ToString("F10", Definitions.Instance.culture) + "))", m_dbConnection)).ExecuteReader();

      while (reader.Read())
      {
        // GateInformation serves as the return type, and only the four selected fields are set.
        GateInformation returnEntry = new GateInformation();
        returnEntry.icao = getStringField(reader, "icao");
        returnEntry.latitude = getDoubleField(reader, "latitude");
        returnEntry.longitude = getDoubleField(reader, "longitude");
        returnEntry.heading = getDoubleField(reader, "heading");

        entryList.Add(returnEntry);
      }

      if (entryList.Count > 0)
        return entryList[rnd.Next(entryList.Count)];
      else
        return null;
    }

    /// <summary>
    /// Returns the codes of airports whose stored position lies inside the distanceMiles box around
    /// refpos. The result is empty when none do, and its order is whatever SQLite returns.
    /// </summary>
    public List<string> GetAirportsInRange(GeoLocation refpos, double distanceMiles)
    {
      List<string> icaos = new List<string>();

      GeoLocation outlat = GeoCalc.FindPointAtDistanceFrom(refpos, 180, distanceMiles);
      double minlat = outlat.Latitude;
      outlat = GeoCalc.FindPointAtDistanceFrom(refpos, 0, distanceMiles);
      double maxlat = outlat.Latitude;
      if (minlat > maxlat)
      {
        double tmp = maxlat;
        maxlat = minlat;
        minlat = tmp;
      }
      GeoLocation outlon = GeoCalc.FindPointAtDistanceFrom(refpos, 270, distanceMiles);
      double minlon = outlon.Longitude;
      outlon = GeoCalc.FindPointAtDistanceFrom(refpos, 90, distanceMiles);
      double maxlon = outlon.Longitude;
      if (minlon > maxlon)
      {
        double tmp = maxlon;
        maxlon = minlon;
        minlon = tmp;
      }

      // distinct collapses several airport rows that share a code into one entry.
      SQLiteDataReader reader = (new SQLiteCommand("SELECT distinct(icao) FROM airport " +
         "WHERE latitude >= " + Math.Round(minlat, 10).ToString("F10", Definitions.Instance.culture) +
         " and latitude <= " + Math.Round(maxlat, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude >= " + Math.Round(minlon, 10).ToString("F10", Definitions.Instance.culture) +
         " and longitude <= " + Math.Round(maxlon, 10).ToString("F10", Definitions.Instance.culture), m_dbConnection)).ExecuteReader();

      while (reader.Read())
      {
        icaos.Add(getStringField(reader, "icao"));
      }

      return icaos;
    }

    /// <summary>
    /// Returns every runway endpoint row for the code as a GeoLocation with its Heading set. The
    /// code must match the stored upper-case text exactly.
    /// </summary>
    public List<GeoLocation> GetRunwayPointsForAirport(string icao)
    {
      List<GeoLocation> runways = new List<GeoLocation>();
      try
      {
        // A null, empty or three-NUL code skips the query and returns an empty list. The same
        // guard is used by the four getters that follow.
        if ((icao != null) && (icao.Length > 0) && (!icao.Equals("\0\0\0")))
        {
          SQLiteCommand query = new SQLiteCommand("SELECT latitude, longitude, heading " +
             "FROM runway WHERE icao=@icao", m_dbConnection);
          query.Parameters.AddWithValue("@icao", icao);
          SQLiteDataReader reader = query.ExecuteReader();

          while (reader.Read())
          {
            GeoLocation runway = new GeoLocation(getDoubleField(reader, "latitude"), getDoubleField(reader, "longitude"));
            runway.Heading = getDoubleField(reader, "heading");
            runways.Add(runway);
          }
          reader.Close();
        }
      }
      catch (Exception) { }

      // An exception is swallowed, so the list holds whatever rows were read before it occurred,
      // possibly none.
      return runways;
    }

    /// <summary>
    /// Returns the taxiway points for the code, with tindex read into index. The icao field of each
    /// entry is not set.
    /// </summary>
    public List<TaxiPointInformation> GetTaxiwayPointsForAirport(string icao)
    {
      List<TaxiPointInformation> points = new List<TaxiPointInformation>();
      try
      {
        if ((icao != null) && (icao.Length > 0) && (!icao.Equals("\0\0\0")))
        {
          SQLiteCommand query = new SQLiteCommand("SELECT tindex, latitude, longitude, flag " +
             "FROM taxiwaypoint WHERE icao=@icao", m_dbConnection);
          query.Parameters.AddWithValue("@icao", icao);
          SQLiteDataReader reader = query.ExecuteReader();

          while (reader.Read())
          {
            TaxiPointInformation entry = new TaxiPointInformation();
            entry.index = getIntField(reader, "tindex");
            entry.latitude = getDoubleField(reader, "latitude");
            entry.longitude = getDoubleField(reader, "longitude");
            entry.flag = getIntField(reader, "flag");
            points.Add(entry);
          }
          reader.Close();
        }
      }
      catch (Exception) { }

      return points;
    }

    /// <summary>
    /// Returns the gates for the code. parkingtype is stored by AddGateinformation but is not
    /// selected here, so parkingType and icao stay unset on the returned entries.
    /// </summary>
    public List<GateInformation> GetGatesForAirport(string icao)
    {
      List<GateInformation> gates = new List<GateInformation>();
      try
      {
        if ((icao != null) && (icao.Length > 0) && (!icao.Equals("\0\0\0")))
        {
          // heading, radius and the tee offsets come back as the whole numbers AddGateinformation
          // stored. The text fields come back upper-cased.
          SQLiteCommand query = new SQLiteCommand("SELECT tindex, latitude, longitude, radius, heading, " +
            "tee1, tee2, tee3, tee4, descriptor, codes FROM gate WHERE icao=@icao", m_dbConnection);
          query.Parameters.AddWithValue("@icao", icao);
          SQLiteDataReader reader = query.ExecuteReader();

          while (reader.Read())
          {
            GateInformation entry = new GateInformation();
            entry.index = getIntField(reader, "tindex");
            entry.latitude = getDoubleField(reader, "latitude");
            entry.longitude = getDoubleField(reader, "longitude");
            entry.radius = getDoubleField(reader, "radius");
            entry.heading = getDoubleField(reader, "heading");
            entry.teeOffset_1 = getDoubleField(reader, "tee1");
            entry.teeOffset_2 = getDoubleField(reader, "tee2");
            entry.teeOffset_3 = getDoubleField(reader, "tee3");
            entry.teeOffset_4 = getDoubleField(reader, "tee4");
            entry.description = getStringField(reader, "descriptor");
            entry.airlineCodes = getStringField(reader, "codes");
            gates.Add(entry);
          }
          reader.Close();

        }
      }
      catch (Exception) { }

      return gates;
    }

    /// <summary>
    /// Returns each helipad of the code as a GateInformation with only latitude, longitude and
    /// heading filled in.
    /// </summary>
    public List<GateInformation> GetHelipadsForAirport(string icao)
    {
      List<GateInformation> helipads = new List<GateInformation>();
      try
      {
        if ((icao != null) && (icao.Length > 0) && (!icao.Equals("\0\0\0")))
        {
          SQLiteCommand query = new SQLiteCommand("SELECT latitude, longitude, heading FROM helipad "
            + "WHERE icao=@icao", m_dbConnection);
          query.Parameters.AddWithValue("@icao", icao);
          SQLiteDataReader reader = query.ExecuteReader();

          while (reader.Read())
          {
            GateInformation helipad = new GateInformation();
            helipad.latitude = getDoubleField(reader, "latitude");
            helipad.longitude = getDoubleField(reader, "longitude");
            helipad.heading = getDoubleField(reader, "heading");
            helipads.Add(helipad);
          }
          reader.Close();

        }
      }
      catch (Exception) { }

      return helipads;
    }

    /// <summary>
    /// Returns the links for the code as source and target taxiway point indexes plus type. rwnum
    /// is not selected, so it stays unset.
    /// </summary>
    public List<TaxiLinkInformation> GetTaxiwayLinksForAirport(string icao)
    {
      List<TaxiLinkInformation> links = new List<TaxiLinkInformation>();
      try
      {
        if ((icao != null) && (icao.Length > 0) && (!icao.Equals("\0\0\0")))
        {
          SQLiteCommand query = new SQLiteCommand("SELECT sindex, tindex, type FROM taxiwayLink "
            + "WHERE icao=@icao", m_dbConnection);
          query.Parameters.AddWithValue("@icao", icao);
          SQLiteDataReader reader = query.ExecuteReader();

          while (reader.Read())
          {
            TaxiLinkInformation entry = new TaxiLinkInformation();
            entry.sourceindex = getIntField(reader, "sindex");
            entry.targetindex = getIntField(reader, "tindex");
            entry.type = getIntField(reader, "type");
            links.Add(entry);
          }
          reader.Close();
        }
      }
      catch (Exception) { }

      return links;
    }

  } // end RunwayInformationDbHandler
} // end namespace
