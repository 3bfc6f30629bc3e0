/*
 * Defines the graph used for taxi and airway routing, and the gate choice made on it. Map owns
 * lists of nodes, gates and helipads, plus start, end and path fields for a route search. Node
 * carries a position, gate attributes and per-search fields, and links to neighbours through Edge
 * objects that point one way, so a two-way link is a pair. Reset clears the per-search fields and
 * edge adjustments before a new search. Gate choice filters gates by distance from the user,
 * occupancy and size, tries airline codes, then gate type, then any gate, and picks one at random
 * from a narrowed list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BellaRia.Database
{    
  public class Map
  {
    public string icao;

    public Map()
    {
    }

    public List<Node> Nodes
    {
      get;
      set;
    } = new List<Node>();

    public List<Node> Gates
    {
      get;
      set;
    } = new List<Node>();

    public List<Node> Helipads
    {
      get;
      set;
    } = new List<Node>();

    public List<Node> ShortestPath
    {
      get;
      set;
    } = new List<Node>();

    public Node StartNode
    {
      get;
      set;
    }

    public Node EndNode
    {
      get;
      set;
    }

    public int UpdateCount
    {
      get;
      set;
    }

    public GeoLocation Location
    {
      get;
      set;
    }

    public bool isCivillian
    {
      get;
      set;
    }

    public bool isMilitary
    {
      get;
      set;
    }

    public double RunwayLength
    {
      get;
      set;
    }

    /// <summary>
    /// Clears search state on every node and gate, including each edge's LengthAdjust, so edge
    /// lengths return to their base values.
    /// </summary>
    public void Reset()
    {
      this.StartNode = null;
      this.EndNode = null;
      foreach (Node node in this.Nodes)
        node.Reset();
      foreach (Node gate in this.Gates)
        gate.Reset();
      this.ShortestPath.Clear();
    }

    /// <summary>
    /// Returns the nearest node within radiusFeet of loc, or null if none is that close; a best
    /// distance of 0 is treated as no match yet.
    /// </summary>
    public Node GetClosestNode(GeoLocation loc, double radiusFeet)
    {
      double VeryBig = 0;
      Node p = null;
      foreach (Node node in Nodes)
      {
        double dist = GeoCalc.distanceFeet(loc, node.Point);
        if (dist <= radiusFeet)
        {
          if (VeryBig == 0 || dist < VeryBig)
          {
            VeryBig = dist;
            p = node;
          }
        }
      }
      return p;
    }

    /// <summary>
    /// Works like GetClosestNode, but only nodes whose bearing from loc rounds to the same whole
    /// degree as heading count: with heading 89.6, a node at 90.4 degrees qualifies and one at 90.6
    /// does not.
    /// </summary>
    public Node GetClosestNodeDirectional(GeoLocation loc, double radiusFeet, double heading)
    {
      double VeryBig = 0;
      Node p = null;

      foreach (Node node in Nodes)
      {
        if (Math.Round(GeoCalc.degreeBearing(loc, node.Point)) == Math.Round(heading))
        {
          double dist = GeoCalc.distanceFeet(loc, node.Point);
          if (dist <= radiusFeet)
          {
            if (VeryBig == 0 || dist < VeryBig)
            {
              VeryBig = dist;
              p = node;
            }
          }
        }
      }

      return p;
    }

    /// <summary>
    /// One Random per map, used for the gate picks below.
    /// </summary>
    Random rnd = new Random();

    /// <summary>
    /// Uses three tiers, each tried only when the previous one found nothing: gates listing
    /// airlineIcao, then gates whose StrId contains CARGO or GATE depending on isCargo, then any
    /// suitable gate.
    /// </summary>
    public Node GetClosestGate(GeoLocation loc, GeoLocation userPos, double wingSpanMeters, string airlineIcao, bool replaceStatic, bool forceGate,bool isCargo)
    {
      List<SortedNode> includedGates = new List<SortedNode>();
      //try to find gate for the airline first
      includedGates = GetGatesByAirline(airlineIcao, loc, userPos, replaceStatic, wingSpanMeters);

      if (includedGates.Count == 0)
      {
        //no gate or parking found so we search based on the ramp type
          includedGates = GetGatesByType(isCargo ? "CARGO" :"GATE", loc, userPos, replaceStatic, wingSpanMeters);
      }

      if (includedGates.Count == 0)
      {
        //still no gate or parking found so we just search a free one
        includedGates = GetGatesByType(null, loc, userPos, replaceStatic, wingSpanMeters);
      }

      if (includedGates.Count == 0)
        return null;

      includedGates.Sort(delegate (SortedNode x, SortedNode y)
      {
        return x.distance.CompareTo(y.distance);
      });

      if (includedGates.Count > 4)
        {
          //choose one of the closer half
          int numToRemove = includedGates.Count / 2;
          // Keeps the first Count/2 entries of the distance-sorted list: of 9 gates, the 4 nearest
          // remain.
          includedGates.RemoveRange(numToRemove, includedGates.Count - numToRemove);
          includedGates.Sort(delegate (SortedNode x, SortedNode y)
          {
            return x.sNode.Radius.CompareTo(y.sNode.Radius);
          });
          
          // Each kept gate is equally likely, so the radius sort before this does not change which
          // gates can be chosen.
          int index = rnd.Next(includedGates.Count);
          return includedGates[index].sNode;
        }
        else
        {
          //close to only a few gates
          //so instead we sort by size as the closest gates are not always the biggest ones
          includedGates.Sort(delegate (SortedNode x, SortedNode y)
          {
            return x.sNode.Radius.CompareTo(y.sNode.Radius);
          });
          //but we choose one of the closer half
          int index = rnd.Next(includedGates.Count / 2);
          // The index comes from rnd.Next(Count / 2) over the list sorted by ascending radius: 4
          // gates give index 0 or 1, 3 or 2 gates give index 0, and 1 gate gives Next(0), which
          // returns 0.
          return includedGates[index].sNode;
        }
    }

    /// <summary>
    /// Shared filter for both lookups. It skips gates within 50 feet of userPos, occupied gates
    /// unless replaceStatic allows taking a static one, and gates whose doubled Radius is below
    /// wingSpanMeters. A non-null gateType also requires StrId to contain it, case-sensitively.
    /// Each survivor is paired with its distance in feet from loc.
    /// </summary>
    private List<SortedNode> GetGatesByType(string gateType, GeoLocation loc, GeoLocation userPos, bool replaceStatic, double wingSpanMeters)
    {
      List<SortedNode> retval = new List<SortedNode>();
      foreach (Node sNode in Gates)
      {
        if (GeoCalc.distanceFeet(sNode.Point, userPos) < 50)
          continue;

        if (!sNode.Occupied || (replaceStatic && sNode.Static))
        {
          if (wingSpanMeters > sNode.Radius * 2)
            continue;

          if (gateType != null)
          {
            //fetch all type generic gates
            if (sNode.StrId == null || !sNode.StrId.Contains(gateType))
              continue;
          }
          retval.Add(new SortedNode(sNode, GeoCalc.distanceFeet(loc, sNode.Point)));
        }
      }
      return retval;
    }

    /// <summary>
    /// Applies the same filters as GetGatesByType, but keeps only gates whose IcaoCodes,
    /// upper-cased and split on '|', contain airlineIcao exactly: codes "dlh|ewg" match "DLH" but
    /// not "dlh". Gates without codes are skipped.
    /// </summary>
    private List<SortedNode> GetGatesByAirline(string airlineIcao, GeoLocation loc, GeoLocation userPos, bool replaceStatic, double wingSpanMeters)
    {
      List<SortedNode> retval = new List<SortedNode>();
      foreach (Node sNode in Gates)
      {
        if (GeoCalc.distanceFeet(sNode.Point, userPos) < 50)
          continue;

        if (!sNode.Occupied || (replaceStatic && sNode.Static))
        {
          if (wingSpanMeters > sNode.Radius * 2)
            continue;

          if (sNode.IcaoCodes == null)
            continue;

          string[] icaos = sNode.IcaoCodes.ToUpper().Split('|');
          if (!icaos.Contains(airlineIcao))
            continue;

          retval.Add(new SortedNode(sNode, GeoCalc.distanceFeet(loc, sNode.Point)));
        }
      }
      return retval;
    }

    /// <summary>
    /// Returns the nearest helipad regardless of distance, or null when the map has none.
    /// </summary>
    public Node GetClosestHelipad(GeoLocation loc)
    {
      double VeryBig = 0;
      Node p = null;
      foreach (Node node in this.Helipads)
      {
        double dist = GeoCalc.distanceFeet(loc, node.Point);
        if (VeryBig == 0 || dist < VeryBig)
        {
          VeryBig = dist;
          p = node;
        }
      }
      return p;
    }

    /// <summary>
    /// Splits gates by whether StrId contains GATE: those count as gates, and all others, including
    /// a null StrId, count as parkings. With ignoreStatic set, an occupied static entry counts as
    /// free.
    /// </summary>
    public GateState GateState(bool ignoreStatic)
    {
      GateState state = new GateState();
      foreach (Node sNode in Gates)
      {
        if ((sNode.StrId != null) && sNode.StrId.Contains("GATE"))
        {
          if (sNode.Occupied)
          {
            if (sNode.Static & ignoreStatic)
              state.numberOfFreeGates++;
            else
              state.numberOfOccupiedGates++;
          }
          else
            state.numberOfFreeGates++;
        }
        else
        {
          if (sNode.Occupied)
          {
            if (sNode.Static & ignoreStatic)
              state.numberOfFreeParkings++;
            else
              state.numberOfOccupiedParkings++;
          }
          else
            state.numberOfFreeParkings++;
        }
      }
      return state;
    }

  }

  public class GateState
  {
    public int numberOfOccupiedGates;
    public int numberOfFreeGates;
    public int numberOfOccupiedParkings;
    public int numberOfFreeParkings;
  }

  /// <summary>
  /// Pairs a gate with its distance from the requested location, for sorting.
  /// </summary>
  public class SortedNode
  {
    public Node sNode;
    public double distance;
    public SortedNode(Node sNode, double dist)
    {
      this.sNode = sNode;
      this.distance = dist;
    }

  }

  /// <summary>
  /// Graph vertex used for taxi points, gates and airway points; Index identifies it for links and
  /// storage.
  /// </summary>
  public class Node
  {
    bool _occu;
    public int Index
    {
      get;
      set;
    }
    public string StrId
    {
      get;
      set;
    }
    public GeoLocation Point
    {
      get;
      set;
    }

    /// <summary>
    /// The fields from here to StraightLineBearingToEnd belong to one search; Reset returns them to
    /// null, false or zero, except StraightLineBearingToEnd, which it leaves unchanged.
    /// </summary>
    public double? MinCostToStart
    {
      get;
      set;
    }
    public Node NearestToStart
    {
      get;
      set;
    }
    public bool Visited
    {
      get;
      set;
    }
    public double StraightLineDistanceToEnd
    {
      get;
      set;
    }
    public double StraightLineBearingToEnd
    {
      get;
      set;
    }

    public bool Occupied
    {
      get;
      set;
    }

    public UInt32 OccupiedById
    {
      get;
      set;
    }

    public bool Static
    {
      get;
      set;
    }

    public double Radius
    {
      get;
      set;
    }

    public double Tee1
    {
      get;
      set;
    }

    public double Tee2
    {
      get;
      set;
    }

    public double Tee3
    {
      get;
      set;
    }

    public double Tee4
    {
      get;
      set;
    }    
    
    public string IcaoCodes
    {
      get;
      set;
    }

    public string ParkingType
    {
      get;
      set;
    }

    public bool isMilitary
    {
      get;
      set;
    }

    public bool CargoParking
    {
      get;
      set;
    }


    public bool isVirtualHelipad
    {
      get;
      set;
    }

    public bool showPadObject
    {
      get;
      set;
    }

    public bool padObjectCreated
    {
      get;
      set;
    }

    /// <summary>
    /// Distance in feet between the two nodes' points.
    /// </summary>
    public double StraightLineDistanceTo(Node end)
    {
      return (GeoCalc.distanceFeet(this.Point, end.Point));
    }

    public double StraightLineBearingTo(Node end)
    {
      return (GeoCalc.degreeBearing(this.Point, end.Point));
    }

    public Edge lowestEdg
    {
      get;
      set;
    }

    /// <summary>
    /// Picks the outgoing edge whose bearing is closest to heading, stores it in lowestEdg, and
    /// returns its bearing with the absolute difference. When straightAllowed is false, edges
    /// within 2 degrees of heading are skipped: given differences of 1 and 30 degrees, the 1-degree
    /// edge wins only when straightAllowed is true. With no qualifying edge it returns null and
    /// leaves lowestEdg unchanged.
    /// </summary>
    public EdgeDeviation LowestDeviation(double heading,bool straightAllowed)
    {
      EdgeDeviation ret = null;
      foreach (Edge edge in Connections)
      {
        double bearing = GeoCalc.degreeBearing(this.Point, edge.ConnectedNode.Point);
        double diff = Math.Abs(GeoCalc.GetAngleBetween(heading, bearing));
        if(straightAllowed || diff > 2)
        if (ret == null || diff < ret.difference)
        {
          ret = new EdgeDeviation(bearing, diff);
          lowestEdg = edge;
        }
      }
      return ret;
    }

    /// <summary>
    /// True if this node is under 10 feet from any node in the list; false for an empty list.
    /// </summary>
    internal bool TooCloseToAny(List<Node> nodes)
    {
      foreach (Node n in nodes)
      {
        if (GeoCalc.distanceFeet(this.Point, n.Point) < 10)
          return true;
      }
      return false;
    }

    public void Reset()
    {
      this.MinCostToStart = null;
      this.NearestToStart = null;
      this.Visited = false;
      this.StraightLineDistanceToEnd = 0;
      foreach (Edge edge in this.Connections)
      {
        edge.LengthAdjust = 0;
      }
    }

    public List<Edge> Connections
    {
      get;
      set;
    } = new List<Edge>();

  }

  /// <summary>
  /// One-way link to ConnectedNode; airport maps leave SourceNode unset, while jetway maps set it.
  /// </summary>
  public class Edge
  {
    double _length;
    /// <summary>
    /// Reading gives the base plus LengthAdjust, while setting changes only the base: a base of 500
    /// with an adjust of 200 reads 700, and Node.Reset puts the adjust back to 0.
    /// </summary>
    public double Length { get { return _length + LengthAdjust; } set { _length = value; } }

    public double LengthAdjust { get; set; }

    public Node SourceNode
    {
      get;
      set;
    }
    public Node ConnectedNode
    {
      get;
      set;
    }
    public int Type
    {
      get;
      set;
    } //1=TaxiPath / 2=ATCTaxiPath / 3=TaxiParking / 4=FuelPath
  }

  /// <summary>
  /// Result of Node.LowestDeviation: the chosen edge's bearing and its absolute angle from the
  /// heading.
  /// </summary>
  public class EdgeDeviation
  {
    public double direction;
    public double difference;
    public EdgeDeviation(double dir,double diff)
    {
      direction = dir;
      difference = diff;
    }
  }
}
