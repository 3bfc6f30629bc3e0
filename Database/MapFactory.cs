/*
 * Builds routing graphs from the database handlers on the shared Definitions instance.
 * GenerateMapForIcao turns one airport's taxi points, gates, helipads and taxi links into a Map
 * with two-way edges. GenerateJetwayMap turns the sorted airway waypoints into an airway graph and
 * writes it through routeDB, so ReadWaypointMap can load the graph later without rebuilding it.
 */
namespace BellaRia.Database {

    using System;
    using System.Collections.Generic;

    public class MapFactory {
        /// <summary>
        /// Singleton settings object whose rwDB and routeDB supply all the data read and written
        /// here.
        /// </summary>
        private Definitions profile = Definitions.Instance;

        /// <summary>
        /// Assembles an airport map in a fixed order: airport facts, taxi nodes, gate nodes,
        /// helipads, then links. Links come last because they look up both endpoints by Index in
        /// the lists already filled.
        /// </summary>
        public Map GenerateMapForIcao(string icao) {
            Map ret = new Map();
            ret.icao = icao;
            AirportInformation apInfo = profile.rwDB.GetAirport(icao);
            ret.Location = apInfo.MyLocation.clone();
            ret.isCivillian = apInfo.civillian;
            ret.isMilitary = apInfo.military;
            ret.RunwayLength = apInfo.rwlength;
            List<GeoLocation> runways = profile.rwDB.GetRunwayPointsForAirport(icao);
            List<TaxiPointInformation> taxiPoints = profile.rwDB.GetTaxiwayPointsForAirport(icao);
            foreach (TaxiPointInformation rw in taxiPoints) {
                Node start = new Node {
                    Index = rw.index,
                    Point = new GeoLocation(rw.latitude, rw.longitude)
                };
                ret.Nodes.Add(start);
            }
            List<GateInformation> gates = profile.rwDB.GetGatesForAirport(icao);
            foreach (GateInformation gi in gates) {
                // Example of the gate offset: gate index 5 becomes 10005, so it stays apart from
                // taxi point 5 in Nodes as long as taxi indices stay below 10000.
                Node nod = new Node {
                    Index = gi.index + 10000, //index is unique to each database table , so i have to build sql WHERE statments accordingly
                    StrId = gi.description,
                    IcaoCodes = gi.airlineCodes,
                    ParkingType = gi.parkingType,
                    CargoParking = gi.parkingType != null && gi.parkingType.Contains("CARGO"),
                    Radius = gi.radius,
                    Tee1 = gi.teeOffset_1,
                    Tee2 = gi.teeOffset_2,
                    Tee3 = gi.teeOffset_3,
                    Tee4 = gi.teeOffset_4,
                    Point = new GeoLocation(gi.latitude, gi.longitude)
                };
                nod.Point.Heading = gi.heading;
                ret.Nodes.Add(nod);
                // Gates go into both lists: Nodes for routing and Gates for parking selection.
                ret.Gates.Add(nod);
            }
            List<GateInformation> helipads = profile.rwDB.GetHelipadsForAirport(icao);
            // Helipads are numbered 1, 2, 3 and so on in read order and kept only in Helipads, so
            // no taxi link ever connects to them.
            int heliCount = 1;
            foreach (GateInformation gi in helipads) {
                Node nod = new Node {
                    StrId = (heliCount++) + "",
                    Point = new GeoLocation(gi.latitude, gi.longitude)
                };
                nod.Point.Heading = gi.heading;
                ret.Helipads.Add(nod);
            }
            List<TaxiLinkInformation> links = profile.rwDB.GetTaxiwayLinksForAirport(icao);
            foreach (TaxiLinkInformation link in links) {
                Edge edg = new Edge();
                edg.Type = link.type;
                // Type 3 links target a gate, so the target index is offset by 10000 and looked up
                // in Gates. Types 1, 2 and 4 target taxi points by raw index. Any other type
                // leaves ConnectedNode null, and the link is dropped.
                if (link.type == 3) {
                    foreach (Node node in ret.Gates) {
                        if (node.Index == link.targetindex + 10000) {
                            edg.ConnectedNode = node;
                            break;
                        }
                    }
                }
                if ((link.type == 1 || link.type == 2) || link.type == 4) {
                    foreach (Node node in ret.Nodes) {
                        if (node.Index == link.targetindex) {
                            edg.ConnectedNode = node;
                            break;
                        }
                    }
                }
                if (edg.ConnectedNode != null) {
                    // The source is matched on its raw index in Nodes. Each link becomes two
                    // edges, one per direction, with the same length in feet; SourceNode is set on
                    // neither. A link whose source is not found adds nothing.
                    foreach (Node node in ret.Nodes) {
                        if (node.Index == link.sourceindex) {
                            edg.Length = GeoCalc.distanceFeet(edg.ConnectedNode.Point, node.Point);
                            node.Connections.Add(edg);
                            Edge aedg = new Edge();
                            aedg.Type = link.type;
                            aedg.ConnectedNode = node;
                            aedg.Length = edg.Length;
                            edg.ConnectedNode.Connections.Add(aedg);

                            break;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Builds the airway graph. Each waypoint, in airway-then-sequence order, becomes a node
        /// whose Index is its list position and whose StrId is the airway name. Nodes are linked
        /// when they follow each other on the same airway, or when points on different airways
        /// share exact coordinates.
        /// </summary>
        public Map GenerateJetwayMap() {
            Map ret = new Map();
            ret.icao = "JWAYS";
            List<Waypoint> waypoints = profile.routeDB.GetAllWaypointsSorted();
            int idx = 0;
            foreach (Waypoint wp in waypoints) {
                Node nod = new Node {
                    Index = idx++,
                    StrId = wp.airway,
                    Point = new GeoLocation(wp.latitude, wp.longitude)
                };
                ret.Nodes.Add(nod);
            }
            int srcindex = 0;
            // An empty waypoint list makes this index-0 lookup throw before any node is linked.
            Node src = ret.Nodes[srcindex];
            // src trails one step behind i. For each src, every node on another airway at exactly
            // the same latitude and longitude gets edges both ways. This scan over all nodes makes
            // the build time grow with the square of the waypoint count.
            for (int i = 1; i < ret.Nodes.Count; i++) {
                foreach (Node target in ret.Nodes) {
                    if (target.StrId.Equals(src.StrId)) continue;
                    if (target.Point.Latitude == src.Point.Latitude && target.Point.Longitude == src.Point.Longitude) {
                        Edge edg = new Edge();
                        edg.ConnectedNode = target;
                        edg.SourceNode = src;
                        edg.Length = GeoCalc.distanceFeet(edg.ConnectedNode.Point, src.Point);
                        edg.SourceNode.Connections.Add(edg);
                        Edge aedg = new Edge();
                        aedg.ConnectedNode = src;
                        aedg.SourceNode = target;
                        aedg.Length = edg.Length;
                        aedg.SourceNode.Connections.Add(aedg);
                    }
                }

                Node tnod = ret.Nodes[i];
                // The same airway name as the previous node means consecutive points on one
                // airway. A change of name starts a new chain with no link back. Example: A1 seq
                // 1, A1 seq 2, B2 seq 1 links only the two A1 points here.
                if (tnod.StrId.Equals(src.StrId)) {
                    //consecutive node add anyway
                    Edge edg = new Edge();
                    edg.ConnectedNode = tnod;
                    edg.SourceNode = src;
                    edg.Length = GeoCalc.distanceFeet(edg.ConnectedNode.Point, src.Point);
                    src.Connections.Add(edg);

                    Edge aedg = new Edge();
                    aedg.ConnectedNode = src;
                    aedg.SourceNode = tnod;
                    aedg.Length = edg.Length;
                    edg.ConnectedNode.Connections.Add(aedg);

                    src = tnod;
                }
                else {
                    src = tnod;
                }
            }
            // Each node is stored with its list position as the sequence, and InsertNode also
            // writes the node's outgoing edges. ReadWaypointMap relies on these positions to
            // resolve edges.
            foreach (Node nod in ret.Nodes)
                profile.routeDB.InsertNode(nod);
            return ret;
        }
    }
    /// <summary>
    /// Carries counts of airports, runways and waypoints as one value.
    /// </summary>
    public class ProgressReport {
        public int numberOfApts = 0;
        public int numberOfRwys = 0;
        public int numberOfWps = 0;

        public ProgressReport(int numApts, int numRws, int numWps) {
            this.numberOfApts = numApts;
            this.numberOfRwys = numRws;
            this.numberOfWps = numWps;
        }
    }
}
