/*
 * Stores and queries airway data in SQLite: a waypoints table of airway points, plus nodes and
 * edges tables that hold a saved routing graph. Rows still at sequence 0 get their sequence and
 * airway set through UpdateWaypointSequence. Waypoints are read back by proximity, by exact
 * coordinates, or in full airway and sequence order. The ordered list feeds the graph builder,
 * which writes nodes and edges back through InsertNode and InsertEdge, and ReadWaypointMap
 * rebuilds that graph. Coordinates are always written and matched as text rounded to ten decimals
 * in the culture from Definitions, so exact-position lookups only find rows stored through the
 * same formatting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static BellaRia.Database.Definitions; 
using System.Data.SQLite;

namespace BellaRia.Database
{
  public class RoutingDbHandler : SQLiteDbHandler
  {
    /// <summary>
    /// Tables are created if missing on construction, so the handler can be used at once; existing
    /// tables and data are kept.
    /// </summary>
    public RoutingDbHandler(SQLiteConnection dbConnection)
      : base(dbConnection)
    {
      CreateTables();
    }

    /// <summary>
    /// Only waypoints are removed; saved nodes and edges stay.
    /// </summary>
    public void ClearDatabase()
    {
      string query = "delete from waypoints";
      ExecuteNonQuery(query);
    }

    private void CreateTables()
    {
      string query = "CREATE TABLE IF NOT EXISTS waypoints (airway VARCHAR(10), sequence INTEGER, pointname VARCHAR(10), latitude REAL, longitude REAL)";
      ExecuteNonQuery(query);

      query = "CREATE TABLE IF NOT EXISTS nodes (strid VARCHAR(10), sequence INTEGER, latitude REAL, longitude REAL)";
      ExecuteNonQuery(query);

      query = "CREATE TABLE IF NOT EXISTS edges (sindex INTEGER, tindex INTEGER, length REAL)";
      ExecuteNonQuery(query);
    }

    /// <summary>
    /// Airway and point names are escaped and upper-cased before being spliced into the statement,
    /// so later case-sensitive lookups by name must use upper case.
    /// </summary>
    public void InsertWaypoint(Waypoint wp)
    {
      SQLiteCommand command = new SQLiteCommand(
        "insert into waypoints (airway, sequence, pointname, latitude, longitude) values ('" +
      escStr(wp.airway).ToUpper() + "'," + wp.sequence + ",'" + escStr(wp.pointname).ToUpper() + "'," +
       Math.Round(wp.latitude, 10).ToString("F10", Definitions.Instance.culture) + "," + Math.Round(wp.longitude, 10).ToString("F10", Definitions.Instance.culture) + ")", m_dbConnection);
      command.ExecuteNonQuery();
    }

    /// <summary>
    /// Only a row still at sequence 0 with matching airway, name and exact rounded position is
    /// changed, so each stored point is sequenced once; newAw can move it to another airway name in
    /// the same step.
    /// </summary>
    public void UpdateWaypointSequence(string airway, string wpName, double latitude, double longitude, string newAw, int seq)
    {
      SQLiteCommand command = new SQLiteCommand(
        "update waypoints set sequence = " + seq + ", airway = '" + escStr(newAw) + "' where airway = '" + escStr(airway) + "' and pointname = @pointname and sequence = 0 and latitude = " +
        Math.Round(latitude, 10).ToString("F10", Definitions.Instance.culture) + " and longitude = " + Math.Round(longitude, 10).ToString("F10", Definitions.Instance.culture), m_dbConnection);
      command.Parameters.AddWithValue("@pointname", wpName ?? string.Empty);
      command.ExecuteNonQuery();
    }

    /// <summary>
    /// Counts only rows whose sequence is above 0.
    /// </summary>
    public int GetNumberOfWaypoints()
    {
      SQLiteCommand command = new SQLiteCommand("SELECT count(*) FROM waypoints where sequence > 0", m_dbConnection);
      return Convert.ToInt32(command.ExecuteScalar());
    }

    /// <summary>
    /// First cuts a box of about distanceMiles around pos in SQL: latitude between the points at
    /// bearing 180 and bearing 0, longitude between the points at bearing 270 and bearing 90. It
    /// then measures each candidate in feet and keeps the nearest. Only a strictly smaller distance
    /// replaces the current best, and rows come ordered by point name, so ties go to the first
    /// name. Returns null when the box is empty.
    /// </summary>
    public Waypoint GetClosestWaypoint(GeoLocation pos, double distanceMiles)
    {
      GeoLocation northEast = GeoCalc.FindPointAtDistanceFrom(pos, 180, distanceMiles);
      GeoLocation southWest = GeoCalc.FindPointAtDistanceFrom(pos, 0, distanceMiles);
      GeoLocation northWest = GeoCalc.FindPointAtDistanceFrom(pos, 270, distanceMiles);
      GeoLocation southEast = GeoCalc.FindPointAtDistanceFrom(pos, 90, distanceMiles);

      SQLiteCommand command = new SQLiteCommand("SELECT airway, sequence, pointname, latitude, longitude " +
      "FROM waypoints WHERE " +
      "latitude >= " + Math.Round(northEast.Latitude, 10).ToString("F10", Definitions.Instance.culture) + " and latitude <= " + Math.Round(southWest.Latitude, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(northWest.Longitude, 10).ToString("F10", Definitions.Instance.culture) + " and longitude <= " + Math.Round(southEast.Longitude, 10).ToString("F10", Definitions.Instance.culture)
      + " order by pointname", m_dbConnection);

      SQLiteDataReader reader = command.ExecuteReader();
      Waypoint ret = null;
      double VeryBig = 0;
      while (reader.Read())
      {
        Waypoint newEntry = new Waypoint();
        newEntry.airway = getStringField(reader, "airway");
        newEntry.sequence = getIntField(reader, "sequence");
        newEntry.pointname = getStringField(reader, "pointname");
        newEntry.latitude = getDoubleField(reader, "latitude");
        newEntry.longitude = getDoubleField(reader, "longitude");
        double dist = GeoCalc.distanceFeet(new GeoLocation(newEntry.latitude, newEntry.longitude), pos);
        if (ret == null || dist < VeryBig)
        {
          VeryBig = dist;
          ret = newEntry;
        }
      }
      reader.Close();
      return ret;
    }

    /// <summary>
    /// Searches the same box around pos but ranks candidates by distance to target, so the result
    /// is the point near pos that lies closest to target.
    /// </summary>
    public Waypoint GetClosestWaypointToTarget(GeoLocation pos, GeoLocation target, double distanceMiles, double targetBearing)
    {
      GeoLocation northEast = GeoCalc.FindPointAtDistanceFrom(pos, 180, distanceMiles);
      GeoLocation southWest = GeoCalc.FindPointAtDistanceFrom(pos, 0, distanceMiles);
      GeoLocation northWest = GeoCalc.FindPointAtDistanceFrom(pos, 270, distanceMiles);
      GeoLocation southEast = GeoCalc.FindPointAtDistanceFrom(pos, 90, distanceMiles);

      SQLiteCommand command = new SQLiteCommand("SELECT airway, sequence, pointname, latitude, longitude " +
      "FROM waypoints WHERE " +
      "latitude >= " + Math.Round(northEast.Latitude, 10).ToString("F10", Definitions.Instance.culture) + " and latitude <= " + Math.Round(southWest.Latitude, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(northWest.Longitude, 10).ToString("F10", Definitions.Instance.culture) + " and longitude <= " + Math.Round(southEast.Longitude, 10).ToString("F10", Definitions.Instance.culture)
      + " order by pointname", m_dbConnection);

      SQLiteDataReader reader = command.ExecuteReader();
      Waypoint ret = null;
      double VeryBig = 0;
      long zaehl = 0;
      while (reader.Read())
      {
        zaehl++;
        Waypoint newEntry = new Waypoint();
        newEntry.airway = getStringField(reader, "airway");
        newEntry.sequence = getIntField(reader, "sequence");
        newEntry.pointname = getStringField(reader, "pointname");
        newEntry.latitude = getDoubleField(reader, "latitude");
        newEntry.longitude = getDoubleField(reader, "longitude");
        double dist = GeoCalc.distanceFeet(new GeoLocation(newEntry.latitude, newEntry.longitude), target);
        if (ret == null || dist < VeryBig)
        {
          VeryBig = dist;
          ret = newEntry;
        }
      }
      reader.Close();
      return ret;
    }

    /// <summary>
    /// Works in two passes: first it collects the airway name of every row at exactly this
    /// position, then it loads each of those airways in full, ordered by sequence. The first reader
    /// is closed before the second pass starts. An airway listed twice at the point yields two
    /// entries.
    /// </summary>
    public List<Airway> GetAirwaysForPoint(Waypoint point)
    {
      List<Airway> retval = new List<Airway>();
      List<string> awNames = new List<string>();

      SQLiteCommand command = new SQLiteCommand("SELECT airway FROM waypoints WHERE latitude = " + Math.Round(point.latitude, 10).ToString("F10", Definitions.Instance.culture) + " and longitude = " + Math.Round(point.longitude, 10).ToString("F10", Definitions.Instance.culture), m_dbConnection);
      SQLiteDataReader reader = command.ExecuteReader();
      while (reader.Read())
      {
        awNames.Add(getStringField(reader, "airway"));
      }
      reader.Close();

      foreach (string awName in awNames)
      {
        command = new SQLiteCommand("SELECT airway, sequence, pointname, latitude, longitude " +
          "FROM waypoints WHERE airway = @airway order by sequence", m_dbConnection);
        command.Parameters.AddWithValue("@airway", awName ?? string.Empty);

        reader = command.ExecuteReader();
        Airway aw = new Airway();
        aw.airwayName = awName;
        aw.waypoints = new List<Waypoint>(); 
        while (reader.Read())
        {
          Waypoint newEntry = new Waypoint();
          newEntry.airway = getStringField(reader, "airway");
          newEntry.sequence = getIntField(reader, "sequence");
          newEntry.pointname = getStringField(reader, "pointname");
          newEntry.latitude = getDoubleField(reader, "latitude");
          newEntry.longitude = getDoubleField(reader, "longitude");
          aw.waypoints.Add(newEntry);
        }
        reader.Close();
        retval.Add(aw);
      }
      return retval;
    }

    /// <summary>
    /// True when more than one row shares this exact rounded position, such as one fix used by two
    /// airways; a single row or none gives false.
    /// </summary>
    public bool IsIntersection(Waypoint point)
    {
      SQLiteCommand command = new SQLiteCommand("SELECT count(*) FROM waypoints WHERE latitude = " + Math.Round(point.latitude, 10).ToString("F10", Definitions.Instance.culture) + " and longitude = " + Math.Round(point.longitude, 10).ToString("F10", Definitions.Instance.culture), m_dbConnection);
      if (Convert.ToInt32(command.ExecuteScalar()) > 1)
        return true;

      return false;
    }

    /// <summary>
    /// The jetway graph builder relies on the airway-then-sequence order to find consecutive
    /// points. Rows that fail to read are skipped without error.
    /// </summary>
    public List<Waypoint> GetAllWaypointsSorted()
    {
      SQLiteCommand command = new SQLiteCommand("SELECT airway, sequence, pointname, latitude, longitude FROM waypoints order by airway, sequence", m_dbConnection);
      SQLiteDataReader reader = command.ExecuteReader();
      List<Waypoint> retval = new List<Waypoint>();
      while (reader.Read())
      {
        try
        {
          Waypoint newEntry = new Waypoint();
          newEntry.airway = (getStringField(reader, "airway"));
          newEntry.sequence = (getIntField(reader, "sequence"));
          newEntry.pointname = (getStringField(reader, "pointname"));
          newEntry.latitude = (getDoubleField(reader, "latitude"));
          newEntry.longitude = (getDoubleField(reader, "longitude"));
          retval.Add(newEntry);
        }
        catch
        {
        }
      }
      reader.Close();
      return retval;
    }

    /// <summary>
    /// Index is stored in the sequence column; the node row is written first, then one edges row
    /// per outgoing connection.
    /// </summary>
    public void InsertNode(Node nod)
    {
      SQLiteCommand command = new SQLiteCommand(
        "insert into nodes (strid, sequence, latitude, longitude) values ('" +
      escStr(nod.StrId).ToUpper() + "'," + nod.Index + "," + Math.Round(nod.Point.Latitude, 10).ToString("F10", Definitions.Instance.culture) + "," + Math.Round(nod.Point.Longitude, 10).ToString("F10", Definitions.Instance.culture) + ")", m_dbConnection);
      command.ExecuteNonQuery();

      foreach (Edge edge in nod.Connections)
      {
        InsertEdge(edge);
      }
    }

    /// <summary>
    /// Each edge needs SourceNode and ConnectedNode set, because their Index values become sindex
    /// and tindex.
    /// </summary>
    public void InsertEdge(Edge edg)
    {
      SQLiteCommand command = new SQLiteCommand(
        "insert into edges (sindex, tindex, length) values (" +edg.SourceNode.Index +"," +edg.ConnectedNode.Index + "," + Math.Round(edg.Length, 10).ToString("F10", Definitions.Instance.culture) + ")", m_dbConnection);
      command.ExecuteNonQuery();
    }

    /// <summary>
    /// Nodes are read by sequence, so each node's list position equals its stored index as long as
    /// indices run from 0 without gaps and every row reads. Edges are then resolved by position.
    /// Edges whose indices fall outside the list throw inside the try and are skipped. Because
    /// reverse edges were stored too, both directions are restored.
    /// </summary>
    public Map ReadWaypointMap()
    {
      Map retmap = new Map();
      retmap.icao = "JWAYS";
      SQLiteCommand command = new SQLiteCommand("SELECT strid, sequence, latitude, longitude FROM nodes order by sequence", m_dbConnection);
      SQLiteDataReader reader = command.ExecuteReader();

      while (reader.Read())
      {

        try
        {
          Node newEntry = new Node();
          newEntry.StrId = (getStringField(reader, "strid"));
          newEntry.Index = (getIntField(reader, "sequence"));

          newEntry.Point = new GeoLocation(getDoubleField(reader, "latitude"), getDoubleField(reader, "longitude"));

          retmap.Nodes.Add(newEntry);
        }
        catch
        {
        }
      }
      reader.Close();

      command = new SQLiteCommand("SELECT sindex, tindex, length FROM edges", m_dbConnection);
      reader = command.ExecuteReader();
      while (reader.Read())
      {
        try
        {
          Edge newEntry = new Edge();
          newEntry.SourceNode = retmap.Nodes[getIntField(reader,"sindex")];
          newEntry.ConnectedNode = retmap.Nodes[getIntField(reader, "tindex")];
          newEntry.Length = getDoubleField(reader, "length");
          newEntry.SourceNode.Connections.Add(newEntry);
        }
        catch
        {
        }
      }
      reader.Close();
      return retmap;
    }
  }
}
