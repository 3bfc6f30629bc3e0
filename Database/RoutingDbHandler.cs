/*
 * Stores airway waypoints and the airway graph built from them in SQLite tables, and answers
 * position queries against them. Coordinates are written and compared as values rounded to 10
 * decimals and formatted with Definitions.Instance.culture, so exact-position queries match only
 * rows written the same way. The graph side is a round trip: InsertNode and InsertEdge write what
 * MapFactory.GenerateJetwayMap builds, and ReadWaypointMap rebuilds a Map from those rows.
 */
namespace BellaRia.Database {
	using System;
	using System.Collections.Generic;
	using System.Data.SQLite;

	public class RoutingDbHandler : SQLiteDbHandler {
		/// <summary>
		/// Tables are created on construction, so every other method can assume they exist.
		/// </summary>
		public RoutingDbHandler(SQLiteConnection dbConnection) : base(dbConnection) {
			CreateTables();
		}

		/// <summary>
		/// Empties only the waypoints table; nodes and edges are kept.
		/// </summary>
		public void ClearDatabase() {
			string sql = "delete from waypoints";
			ExecuteNonQuery(sql);
		}

		void CreateTables() {
			// waypoints holds the raw airway points, while nodes and edges hold the built graph;
			// edges refer to nodes by their sequence value.
			string sql = "CREATE TABLE IF NOT EXISTS waypoints (airway VARCHAR(10), sequence INTEGER, pointname VARCHAR(10), latitude REAL, longitude REAL)";
			ExecuteNonQuery(sql);
			sql = "CREATE TABLE IF NOT EXISTS nodes (strid VARCHAR(10), sequence INTEGER, latitude REAL, longitude REAL)";
			ExecuteNonQuery(sql);
			sql = "CREATE TABLE IF NOT EXISTS edges (sindex INTEGER, tindex INTEGER, length REAL)";
			ExecuteNonQuery(sql);
		}

		public void InsertWaypoint(Waypoint wp) {
			// Airway and point name are escaped and upper-cased before being inlined, so later
			// lookups by name need upper-case input.
			string sql = "insert into waypoints (airway, sequence, pointname, latitude, longitude) values ('" + escStr(wp.airway).ToUpper() + "'," + wp.sequence + ",'" + escStr(wp.pointname).ToUpper() + "'," + Math.Round(wp.latitude, 10).ToString("F10", Definitions.Instance.culture) + "," + Math.Round(wp.longitude, 10).ToString("F10", Definitions.Instance.culture) + ")";
			SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
			command.ExecuteNonQuery();
		}

		/// <summary>
		/// Gives the real sequence and airway to a waypoint row still at sequence 0, found by old
		/// airway, name and exact position. SQLite text comparison is case-sensitive by default, so
		/// names must be passed exactly as stored. newAw is written as given, without upper-casing.
		/// </summary>
		public void UpdateWaypointSequence(string airway, string wpName, double latitude, double longitude, string newAw, int seq) {
			string sql = "update waypoints set sequence = " + seq
				+ ", airway = '" + escStr(newAw)
						+ "' where airway = '" + escStr(airway) + "' and pointname = @pointname and sequence = 0 and latitude = " + Math.Round(latitude, 10).ToString("F10", Definitions.Instance.culture) + " and longitude = " + Math.Round(longitude, 10).ToString("F10", Definitions.Instance.culture);
			SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
			command.Parameters.AddWithValue("@pointname", wpName ?? string.Empty);
			command.ExecuteNonQuery();
		}

		/// <summary>
		/// Only rows with a positive sequence are counted, so rows still at sequence 0 are left
		/// out.
		/// </summary>
		public int GetNumberOfWaypoints() {
			int ret = 0;
			string sql = "SELECT count(*) FROM waypoints where sequence > 0";
			SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
			ret = Convert.ToInt32(command.ExecuteScalar());
			return ret;
		}

		/// <summary>
		/// Finds the waypoint nearest pos inside a box around it. The latitude limits come from
		/// points distanceMiles away at bearings 180 and 0, and the longitude limits from bearings
		/// 270 and 90, whatever the variable names suggest. Returns null when the box holds no
		/// rows. Among equal distances the first by point name wins, since the comparison is
		/// strict.
		/// </summary>
		public Waypoint GetClosestWaypoint(GeoLocation pos, double distanceMiles) {
			GeoLocation nwPoint = GeoCalc.FindPointAtDistanceFrom(pos, 180.0, distanceMiles);
			GeoLocation sePoint = GeoCalc.FindPointAtDistanceFrom(pos, 0.0, distanceMiles);
			GeoLocation swPoint = GeoCalc.FindPointAtDistanceFrom(pos, 270.0, distanceMiles);
			GeoLocation nePoint = GeoCalc.FindPointAtDistanceFrom(pos, 90.0, distanceMiles);
			string sql = "SELECT airway, sequence, pointname, latitude, longitude FROM waypoints WHERE latitude >= " + Math.Round(nwPoint.Latitude, 10).ToString("F10", Definitions.Instance.culture) + " and latitude <= " + Math.Round(sePoint.Latitude, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(swPoint.Longitude, 10).ToString("F10", Definitions.Instance.culture) + " and longitude <= " + Math.Round(nePoint.Longitude, 10).ToString("F10", Definitions.Instance.culture) + " order by pointname";
			SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
			SQLiteDataReader reader = command.ExecuteReader();
			Waypoint ret = null;
			double mindis = 0;
			while (reader.Read()) {
				Waypoint wp = new Waypoint();
				wp.airway = getStringField(reader, "airway");
				wp.sequence = getIntField(reader, "sequence");
				wp.pointname = getStringField(reader, "pointname");
				wp.latitude = getDoubleField(reader, "latitude");
				wp.longitude = getDoubleField(reader, "longitude");
				double dis = GeoCalc.distanceFeet(new GeoLocation(wp.latitude, wp.longitude), pos);
				// A null ret means nothing has been found yet.
				if (ret == null || dis < mindis) {
					mindis = dis;
					ret = wp;
				}
			}
			reader.Close();
			return ret;
		}

		/// <summary>
		/// Builds the same box around pos but ranks candidates by distance to target, so it returns
		/// the waypoint within reach of pos that lies closest to target. Returns null when the box
		/// is empty.
		/// </summary>
		public Waypoint GetClosestWaypointToTarget(GeoLocation pos, GeoLocation target, double distanceMiles, double targetBearing) {
			GeoLocation nwPoint = GeoCalc.FindPointAtDistanceFrom(pos, 180.0, distanceMiles);
			GeoLocation sePoint = GeoCalc.FindPointAtDistanceFrom(pos, 0.0, distanceMiles);
			GeoLocation swPoint = GeoCalc.FindPointAtDistanceFrom(pos, 270.0, distanceMiles);
			GeoLocation nePoint = GeoCalc.FindPointAtDistanceFrom(pos, 90.0, distanceMiles);
			string sql = "SELECT airway, sequence, pointname, latitude, longitude FROM waypoints WHERE latitude >= " + Math.Round(nwPoint.Latitude, 10).ToString("F10", Definitions.Instance.culture) + " and latitude <= " + Math.Round(sePoint.Latitude, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(swPoint.Longitude, 10).ToString("F10", Definitions.Instance.culture) + " and longitude <= " + Math.Round(nePoint.Longitude, 10).ToString("F10", Definitions.Instance.culture) + " order by pointname";
			SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
			SQLiteDataReader reader = command.ExecuteReader();
			Waypoint ret = null;
			double mindis = 0;
			while (reader.Read()) {
				Waypoint wp = new Waypoint();
				wp.airway = getStringField(reader, "airway");
				wp.sequence = getIntField(reader, "sequence");
				wp.pointname = getStringField(reader, "pointname");
				wp.latitude = getDoubleField(reader, "latitude");
				wp.longitude = getDoubleField(reader, "longitude");
				double dis = GeoCalc.distanceFeet(new GeoLocation(wp.latitude, wp.longitude), target);
				if (ret == null || dis < mindis) {
					mindis = dis;
					ret = wp;
				}
			}
			reader.Close();
			return ret;
		}

		/// <summary>
		/// Works in two phases. First it collects the name of every airway with a row at exactly
		/// this position. Then, after that reader is closed, it loads each such airway in sequence
		/// order. An airway listed twice at the position yields two identical Airway entries.
		/// </summary>
		public List<Airway> GetAirwaysForPoint(Waypoint point) {
			List<Airway> ret = new List<Airway>();
			List<string> airways = new List<string>();
			string sql = "SELECT airway FROM waypoints WHERE latitude = " + Math.Round(point.latitude, 10).ToString("F10", Definitions.Instance.culture) + " and longitude = " + Math.Round(point.longitude, 10).ToString("F10", Definitions.Instance.culture);
			SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
			SQLiteDataReader reader = command.ExecuteReader();
			while (reader.Read()) {
				airways.Add(getStringField(reader, "airway"));
			}
			reader.Close();
			foreach (string airwayStr in airways) {
				sql = "SELECT airway, sequence, pointname, latitude, longitude FROM waypoints WHERE airway = @airway order by sequence";
				command = new SQLiteCommand(sql, m_dbConnection);
				command.Parameters.AddWithValue("@airway", airwayStr ?? string.Empty);
				reader = command.ExecuteReader();
				Airway air = new Airway();
				air.airwayName = airwayStr;
				air.waypoints = new List<Waypoint>();
				while (reader.Read()) {
					Waypoint wp = new Waypoint();
					wp.airway = getStringField(reader, "airway");
					wp.sequence = getIntField(reader, "sequence");
					wp.pointname = getStringField(reader, "pointname");
					wp.latitude = getDoubleField(reader, "latitude");
					wp.longitude = getDoubleField(reader, "longitude");
					air.waypoints.Add(wp);
				}
				reader.Close();
				ret.Add(air);
			}
			return ret;
		}

		/// <summary>
		/// The count includes the point's own row, so true means at least two rows share the exact
		/// position, for example two airways crossing there.
		/// </summary>
		public bool IsIntersection(Waypoint point) {
			string sql = "SELECT count(*) FROM waypoints WHERE latitude = " + Math.Round(point.latitude, 10).ToString("F10", Definitions.Instance.culture) + " and longitude = " + Math.Round(point.longitude, 10).ToString("F10", Definitions.Instance.culture);
			SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
			int pws = Convert.ToInt32(command.ExecuteScalar());
			if (pws > 1) return true;
			return false;
		}

		/// <summary>
		/// Rows come sorted by airway and then sequence, the order GenerateJetwayMap needs to link
		/// consecutive points. A row whose fields fail to read is skipped rather than ending the
		/// load.
		/// </summary>
		public List<Waypoint> GetAllWaypointsSorted() {
			string sql = "SELECT airway, sequence, pointname, latitude, longitude FROM waypoints order by airway, sequence";
			SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
			SQLiteDataReader reader = command.ExecuteReader();
			List<Waypoint> waypoints = new List<Waypoint>();
			while (reader.Read()) {
				try {
					Waypoint wp = new Waypoint();
					wp.airway = getStringField(reader, "airway");
					wp.sequence = getIntField(reader, "sequence");
					wp.pointname = getStringField(reader, "pointname");
					wp.latitude = getDoubleField(reader, "latitude");
					wp.longitude = getDoubleField(reader, "longitude");
					waypoints.Add(wp);
				}
				catch { }
			}
			reader.Close();
			return waypoints;
		}

		/// <summary>
		/// Stores the node with Index in the sequence column, then each of its outgoing edges.
		/// Every edge in Connections needs SourceNode set, which holds for airway edges but not for
		/// edges built by GenerateMapForIcao.
		/// </summary>
		public void InsertNode(Node nod) {
			string sql = "insert into nodes (strid, sequence, latitude, longitude) values ('" + escStr(nod.StrId).ToUpper() + "'," + nod.Index + "," + Math.Round(nod.Point.Latitude, 10).ToString("F10", Definitions.Instance.culture) + "," + Math.Round(nod.Point.Longitude, 10).ToString("F10", Definitions.Instance.culture) + ")";
			SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
			command.ExecuteNonQuery();
			foreach (Edge edg in nod.Connections)
				InsertEdge(edg);
		}

		/// <summary>
		/// Edges reference their endpoints by node Index, which matches the sequence column in
		/// nodes.
		/// </summary>
		public void InsertEdge(Edge edg) {
			string sql = "insert into edges (sindex, tindex, length) values (" + edg.SourceNode.Index + "," + edg.ConnectedNode.Index + "," + Math.Round(edg.Length, 10).ToString("F10", Definitions.Instance.culture) + ")";
			SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
			command.ExecuteNonQuery();
		}

		/// <summary>
		/// Rebuilds the airway graph. Nodes are read in sequence order, and edges resolve sindex
		/// and tindex as positions in that list, which holds only when the stored sequences run 0,
		/// 1, 2 without gaps, as GenerateJetwayMap writes them. A row that fails to read, or that
		/// names a position outside the list, is skipped. Each stored edge is added only to its
		/// source node, because both directions were stored as separate rows.
		/// </summary>
		public Map ReadWaypointMap() {
			Map ret = new Map();
			ret.icao = "JWAYS";
			string sql = "SELECT strid, sequence, latitude, longitude FROM nodes order by sequence";
			SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
			SQLiteDataReader reader = command.ExecuteReader();
			while (reader.Read()) {
				try {
					Node nod = new Node();
					nod.StrId = getStringField(reader, "strid");
					nod.Index = getIntField(reader, "sequence");
					nod.Point = new GeoLocation(getDoubleField(reader, "latitude"), getDoubleField(reader, "longitude"));
					ret.Nodes.Add(nod);
				}
				catch { }
			}
			reader.Close();
			sql = "SELECT sindex, tindex, length FROM edges";
			command = new SQLiteCommand(sql, m_dbConnection);
			reader = command.ExecuteReader();
			while (reader.Read()) {
				try {
					Edge edg = new Edge();
					edg.SourceNode = ret.Nodes[getIntField(reader, "sindex")];
					edg.ConnectedNode = ret.Nodes[getIntField(reader, "tindex")];
					edg.Length = getDoubleField(reader, "length");
					edg.SourceNode.Connections.Add(edg);
				}
				catch { }
			}
			reader.Close();
			return ret;
		}
	}
}
