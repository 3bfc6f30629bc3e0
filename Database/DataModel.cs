/*
 * Holds the in-memory graph of an airport or airway network and picks nodes, gates and helipads
 * from it by distance. A Map owns lists of Node objects, and each Node owns its outgoing Edge
 * objects in Connections, so the graph is an adjacency list. Path-search scratch values live on
 * the nodes and edges themselves, and Map.Reset clears them between searches on the same map. Gate
 * selection runs Gates through an airline pass, a type pass and a fallback pass, then sorts the
 * candidates and draws one with the map's shared Random.
 */
namespace BellaRia.Database {

    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// One graph plus facts about the airport. Nodes is the full set used for routing, while Gates
    /// and Helipads are separate lookup lists; MapFactory puts each gate node in both Nodes and
    /// Gates.
    /// </summary>
    public class Map {
        public string icao;
        public Node StartNode { get; set; }
        public Node EndNode { get; set; }
        public List<Node> Nodes { get; set; } = new List<Node>();
        public List<Node> Gates { get; set; } = new List<Node>();
        public List<Node> Helipads { get; set; } = new List<Node>();
        public int UpdateCount { get; set; }
        public List<Node> ShortestPath { get; set; } = new List<Node>();
        public GeoLocation Location { get; set; }
        public bool isCivillian { get; set; }
        public bool isMilitary { get; set; }
        public double RunwayLength { get; set; }

        /// <summary>
        /// Clears per-search state: start and end, each node's cost, back-link and visited flag,
        /// edge length adjustments, and the stored path. Helipads are not touched. Gate nodes that
        /// are also in Nodes get reset twice, which changes nothing because Node.Reset only assigns
        /// fixed values.
        /// </summary>
        public void Reset() {
            StartNode = null;
            EndNode = null;
            foreach (Node node in Nodes) {
                node.Reset();
            }
            foreach (Node node in Gates) {
                node.Reset();
            }
            ShortestPath.Clear();
        }

        /// <summary>
        /// Linear scan over Nodes that keeps the nearest node no farther than radiusFeet, and
        /// returns null when none lies inside the radius. Ties keep the earlier node because the
        /// comparison is strict. Example: nodes at 40 and 25 feet with a radius of 30 give the
        /// 25-foot node, and a radius of 20 gives null.
        /// </summary>
        public Node GetClosestNode(GeoLocation loc, double radiusFeet) {
            double mindist = 0;
            Node ret = null;
            foreach (Node node in Nodes) {
                double dist = GeoCalc.distanceFeet(loc, node.Point);
                if (dist <= radiusFeet) {
                    // A null ret means nothing has been found yet.
                    if (ret == null || dist < mindist) {
                        mindist = dist;
                        ret = node;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Works like GetClosestNode, but a node counts only if the bearing from loc to it, rounded
        /// to a whole degree, equals the rounded heading. Example: a heading of 89.7 and a bearing
        /// of 90.2 both round to 90 and match. A bearing of 91.2 rounds to 91, so that node is
        /// skipped even when it is the closest.
        /// </summary>
        public Node GetClosestNodeDirectional(GeoLocation loc, double radiusFeet, double heading) {
            double mindist = 0;
            Node ret = null;
            foreach (Node node in Nodes) {
                double direction = GeoCalc.degreeBearing(loc, node.Point);
                if (Math.Round(direction) != Math.Round(heading)) {
                    continue;
                }
                double dist = GeoCalc.distanceFeet(loc, node.Point);
                if (dist <= radiusFeet) {
                    if (ret == null || dist < mindist) {
                        mindist = dist;
                        ret = node;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Picks a parking spot in three passes, and each pass runs only when the previous one
        /// found nothing: gates listing the airline, then gates whose StrId contains CARGO or GATE
        /// depending on isCargo, then any gate that passes the fitness filters. Returns null only
        /// when all three passes come back empty.
        /// </summary>
        public Node GetClosestGate(GeoLocation loc, GeoLocation userPos, double wingSpanMeters, string airlineIcao, bool replaceStatic, bool forceGate, bool isCargo) {
            List<SortedNode> sortedNodes = GetGatesByAirline(airlineIcao, loc, userPos, replaceStatic, wingSpanMeters);
            if (sortedNodes.Count == 0)
                sortedNodes = GetGatesByType(isCargo ? "CARGO" : "GATE", loc, userPos, replaceStatic, wingSpanMeters);
            if (sortedNodes.Count == 0) {
                sortedNodes = GetGatesByType(null, loc, userPos, replaceStatic, wingSpanMeters);
                if (sortedNodes.Count == 0)
                    return null;
            }
            //Sort the list based on distance
            sortedNodes.Sort(delegate (SortedNode x, SortedNode y) {
                return x.distance.CompareTo(y.distance);
            });
            //apply appropriate rule for best parking spot
            if (sortedNodes.Count > 4) {
                int rangeCount = sortedNodes.Count / 2;
                sortedNodes.RemoveRange(rangeCount, sortedNodes.Count - rangeCount);
                sortedNodes.Sort(delegate (SortedNode x, SortedNode y) {
                    return x.sNode.Radius.CompareTo(y.sNode.Radius);
                });
                int sel = rnd.Next(sortedNodes.Count);
                return sortedNodes[sel].sNode;
            }
            else {
                sortedNodes.Sort(delegate (SortedNode x, SortedNode y) {
                    return x.sNode.Radius.CompareTo(y.sNode.Radius);
                });
                int sel = rnd.Next(sortedNodes.Count / 2);
                return sortedNodes[sel].sNode;
            }
        }

        /// <summary>
        /// Collects gates that pass the shared filters, each paired with its distance in feet from
        /// loc. A gate closer than 50 feet to userPos is skipped. An occupied gate is skipped
        /// unless replaceStatic is set and the gate is Static. A gate is also skipped when
        /// wingSpanMeters exceeds twice its Radius; Radius 18 accepts spans up to 36. A null
        /// gateType accepts any gate, and otherwise StrId must contain it, case-sensitively.
        /// </summary>
        private List<SortedNode> GetGatesByType(string gateType, GeoLocation loc, GeoLocation userPos, bool replaceStatic, double wingSpanMeters) {
            List<SortedNode> sortedNodes = new List<SortedNode>();
            foreach (Node gate in Gates) {
                //make sure gate is free
                double dis = GeoCalc.distanceFeet(gate.Point, userPos);
                if (dis < 50.0) {
                    continue;
                }
                //Check radius to make sure closer gates are not too small.
                if (gate.Occupied && !(replaceStatic && gate.Static))
                    continue;
                if (wingSpanMeters > gate.Radius * 2.0)
                    continue;
                if (gateType == null || gate.StrId.Contains(gateType)) {
                    sortedNodes.Add(new SortedNode(gate, GeoCalc.distanceFeet(loc, gate.Point)));
                }
            }
            return sortedNodes;
        }

        /// <summary>
        /// Applies the same filters as GetGatesByType, but a gate qualifies only when its IcaoCodes
        /// list names the airline. Gates with no IcaoCodes are skipped.
        /// </summary>
        private List<SortedNode> GetGatesByAirline(string airlineIcao, GeoLocation loc, GeoLocation userPos, bool replaceStatic, double wingSpanMeters) {
            List<SortedNode> sortedNodes = new List<SortedNode>();
            foreach (Node gate in Gates) {
                //make sure gate is free
                double dis = GeoCalc.distanceFeet(gate.Point, userPos);
                if (dis < 50.0) {
                    continue;
                }
                //Check radius to make sure closer gates are not too small.
                if (gate.Occupied && !(replaceStatic && gate.Static))
                    continue;
                if (wingSpanMeters > gate.Radius * 2.0)
                    continue;
                if (gate.IcaoCodes == null)
                    continue;
                // The codes are upper-cased and split on '|', and Contains compares exactly, so
                // airlineIcao must already be upper case: "baw|ezy" becomes BAW and EZY, which
                // matches "BAW" but not "baw".
                string[] arr = gate.IcaoCodes.ToUpper().Split('|');
                if (arr.Contains<string>(airlineIcao))
                    sortedNodes.Add(new SortedNode(gate, GeoCalc.distanceFeet(loc, gate.Point)));
            }
            return sortedNodes;
        }

        /// <summary>
        /// Returns the nearest helipad with no distance limit; the result is null only when
        /// Helipads is empty.
        /// </summary>
        public Node GetClosestHelipad(GeoLocation loc) {
            double mindist = 0;
            Node ret = null;
            foreach (Node node in Helipads) {
                double dist = GeoCalc.distanceFeet(loc, node.Point);
                if (ret == null || dist < mindist) {
                    mindist = dist;
                    ret = node;
                }
            }
            return ret;
        }

        /// <summary>
        /// One generator per Map, shared by every GetClosestGate call on that map.
        /// </summary>
        private Random rnd = new Random();

        /// <summary>
        /// Sorts each entry of Gates into a gate or parking tally. A StrId containing GATE counts
        /// as a gate, and anything else, including a null StrId, counts as a parking. With
        /// ignoreStatic set, an occupied Static spot counts as free.
        /// </summary>
        public GateState GateState(bool ignoreStatic) {
            GateState state = new GateState();
            foreach (Node node in Gates) {
                if (node.StrId != null && node.StrId.Contains("GATE")) {
                    if (node.Occupied) {
                        if (node.Static && ignoreStatic) {
                            state.numberOfFreeGates++;
                        }
                        else {
                            state.numberOfOccupiedGates++;
                        }
                    }
                    else {
                        state.numberOfFreeGates++;
                    }
                }
                else {
                    if (node.Occupied) {
                        if (node.Static && ignoreStatic) {
                            state.numberOfFreeParkings++;
                        }
                        else {
                            state.numberOfOccupiedParkings++;
                        }
                    }
                    else {
                        state.numberOfFreeParkings++;
                    }
                }
            }
            return state;
        }
    }

    public class GateState {
        public int numberOfOccupiedGates;
        public int numberOfFreeGates;
        public int numberOfOccupiedParkings;
        public int numberOfFreeParkings;
    }

    /// <summary>
    /// Pairs a gate with its distance so the candidate list can be sorted without computing
    /// distances again.
    /// </summary>
    public class SortedNode {
        public Node sNode;
        public double distance;

        public SortedNode(Node sNode, double dist) {
            this.sNode = sNode;
            this.distance = dist;
        }
    }

    /// <summary>
    /// A graph vertex used for taxi points, gates, helipads and airway points; which fields matter
    /// depends on that role.
    /// </summary>
    public class Node {

        private Boolean _occu = false;
        public int Index { get; set; }
        public string StrId { get; set; }
        public GeoLocation Point { get; set; }
        public List<Edge> Connections { get; set; } = new List<Edge>(); //nodes that can be accessed from this node
        public double? MinCostToStart { get; set; } //used to calculate a path, dijkstra
        public Node NearestToStart { get; set; } // used to calculate a path, links the nearest node to this node
        public Boolean Visited { get; set; } //used to calculate a path, boolean whether this node has been visited already
        public double StraightLineDistanceToEnd { get; set; } // used to calculate a path, headstart for calculation
        public double StraightLineBearingToEnd { get; set; }
        public Boolean Occupied { get; set; } // used with gates only. id gate is occupied by an ai craft
        public UInt32 OccupiedById { get; set; }
        public Boolean Static { get; set; } // used with gates only. plane was created by the fsx flight plaN
        public double Radius { get; set; } // used with gates only.
        public double Tee1 { get; set; } // used with gates only. location for second parking position
        public double Tee2 { get; set; } // used with gates only. location for third parking position
        public double Tee3 { get; set; } // used with gates only. location for fourth parking position
        public double Tee4 { get; set; } // used with gates only. location for fifth parking position
        public string IcaoCodes { get; set; } // used with gates only. airlines that accessed this gate
        public string ParkingType { get; set; } // used with gates only.

        public Boolean isMilitary { get; set; } // used to classify airports for military / civillian usage

        //helper properties
        public Boolean CargoParking { get; set; } // if parking type is CARGO
        public Boolean isVirtualHelipad { get; set; }
        public Boolean showPadObject { get; set; } // helipad shall display a cone
        public Boolean padObjectCreated { get; set; } // is the correspondant cone created in FSX or P3D

        public double StraightLineDistanceTo(Node end) {
            return GeoCalc.distanceFeet(Point, end.Point);
        }

        public double StraightLineBearingTo(Node end) {
            return GeoCalc.degreeBearing(Point, end.Point);
        }

        /// <summary>
        /// Written by LowestDeviation as a side effect and holds the edge whose bearing was chosen.
        /// It keeps its old value when LowestDeviation finds nothing.
        /// </summary>
        public Edge lowestEdg { get; set; }

        /// <summary>
        /// Finds the outgoing edge whose bearing from this node deviates least from heading, using
        /// the absolute value of GeoCalc.GetAngleBetween. When straightAllowed is false, edges
        /// within 2 degrees of heading are skipped. Returns null when there are no connections or
        /// every one is skipped. Example: with edges deviating by 1 and 30 degrees, the result is 1
        /// when straight is allowed and 30 when it is not.
        /// </summary>
        public EdgeDeviation LowestDeviation(double heading, bool straightAllowed) {
            EdgeDeviation ret = null;
            foreach (Edge edg in Connections) {
                double edgeBearing = GeoCalc.degreeBearing(Point, edg.ConnectedNode.Point);
                double directionToEdg = Math.Abs(GeoCalc.GetAngleBetween(heading, edgeBearing));
                if (!straightAllowed && directionToEdg <= 2)
                    continue;
                if (ret == null || directionToEdg < ret.difference) {
                    ret = new EdgeDeviation(edgeBearing, directionToEdg);
                    lowestEdg = edg;
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns true as soon as any listed node lies under 10 feet away, and false for an empty
        /// list.
        /// </summary>
        internal bool TooCloseToAny(List<Node> nodes) {
            foreach (Node node in nodes) {
                double dis = GeoCalc.distanceFeet(Point, node.Point);
                if (dis < 10.0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the node to the unsearched state and zeroes LengthAdjust on its outgoing edges,
        /// so Edge.Length falls back to the stored base length. StraightLineBearingToEnd is left as
        /// it is.
        /// </summary>
        public void Reset() {
            MinCostToStart = null;
            NearestToStart = null;
            Visited = false;
            StraightLineDistanceToEnd = 0;
            foreach (Edge ed in Connections)
                ed.LengthAdjust = 0;
        }
    }

    /// <summary>
    /// A directed link held in its source node's Connections. Length reads as the stored base plus
    /// LengthAdjust, and setting Length replaces only the base. Example: a base of 100 with an
    /// adjustment of 50 reads 150 until Reset zeroes the adjustment.
    /// </summary>
    public class Edge {
        private double _length;
        public double Length {
            get { return _length + LengthAdjust; }
            set { _length = value; }
        }
        public double LengthAdjust { get; set; }
        public Node SourceNode { get; set; }
        public Node ConnectedNode { get; set; }
        /// <summary>
        /// Link type copied from the taxiway link data; it stays 0 on airway edges.
        /// </summary>
        public int Type { get; set; }
    }

    /// <summary>
    /// Result of Node.LowestDeviation: direction is the chosen edge's bearing, and difference is
    /// its absolute deviation from the requested heading.
    /// </summary>
    public class EdgeDeviation {
        public EdgeDeviation(double dir, double diff) {
            this.direction = dir;
            this.difference = diff;
        }
        public double direction;
        public double difference;
    }
}
