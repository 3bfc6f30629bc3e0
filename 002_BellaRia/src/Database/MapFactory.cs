/*
 * Builds in-memory Map graphs from the database held by the Definitions singleton.
 * GenerateMapForIcao reads one airport's taxi points, gates, helipads and taxi links. It turns
 * each resolved link into a pair of opposite Edge objects of equal length in feet, so the graph
 * can be walked both ways. GenerateJetwayMap reads all airway waypoints in airway and sequence
 * order. It links consecutive points of the same airway, and points of different airways at
 * identical coordinates, then writes every node with its outgoing edges back to the route
 * database.
 */
using System.Collections.Generic;
using static BellaRia.Database.Definitions; 

namespace BellaRia.Database
{
  public class MapFactory
  {
    public MapFactory()
    {
    }

    /// <summary>
    /// Requires the airport to exist, because its AirportInformation is dereferenced at once. Every
    /// node must be added before links are processed, since each link is resolved by searching
    /// map.Nodes and map.Gates for its end indices.
    /// </summary>
    public  Map GenerateMapForIcao(string icao)
    {
     
      Map map = new Map();
      map.icao = icao;
      AirportInformation aptInfo = profile.rwDB.GetAirport(icao);
      map.Location = aptInfo.MyLocation.clone();
      map.isCivillian = aptInfo.civillian;
      map.isMilitary = aptInfo.military;
      map.RunwayLength = aptInfo.rwlength;
      List < GeoLocation > runways = profile.rwDB.GetRunwayPointsForAirport(icao);

      List<TaxiPointInformation> taxiWayPoints = profile.rwDB.GetTaxiwayPointsForAirport(icao);

      foreach(TaxiPointInformation pointInfo in taxiWayPoints)
      {
        // Taxi points keep their database index, which the taxi links use as source and target.
        Node node = new Node();
        node.Index = pointInfo.index;
        node.Point = new GeoLocation(pointInfo.latitude, pointInfo.longitude);
        map.Nodes.Add(node);
      }

      List<GateInformation> gates = profile.rwDB.GetGatesForAirport(icao);
      foreach (GateInformation gateInfo in gates)
      {
        Node gate = new Node();
        // Gate indices are shifted by 10000 to keep them apart from taxi point indices in
        // map.Nodes; a parking link with targetindex 7 resolves to the gate whose Index is 10007.
        gate.Index = gateInfo.index+10000;
        gate.StrId = gateInfo.description;
        gate.IcaoCodes = gateInfo.airlineCodes;
        gate.ParkingType = gateInfo.parkingType;
        // Set when the parking type text contains CARGO; a null type gives false.
        gate.CargoParking = (gateInfo.parkingType != null && gateInfo.parkingType.Contains("CARGO"));
        gate.Radius = gateInfo.radius;
        gate.Tee1 = gateInfo.teeOffset_1;
        gate.Tee2 = gateInfo.teeOffset_2;
        gate.Tee3 = gateInfo.teeOffset_3;
        gate.Tee4 = gateInfo.teeOffset_4;

        gate.Point = new GeoLocation(gateInfo.latitude, gateInfo.longitude);
        gate.Point.Heading = (float)gateInfo.heading;
        // Gates go into both lists: Nodes so that links can reach them, and Gates for gate
        // selection.
        map.Nodes.Add(gate);
        map.Gates.Add(gate);
      }

      List<GateInformation> helipads = profile.rwDB.GetHelipadsForAirport(icao);
      int count = 1;
      foreach (GateInformation gateInfo in helipads)
      {
        Node helipad = new Node();
        // Helipads are numbered 1, 2, 3 in read order and are kept only in Helipads, so no taxi
        // link connects to them.
        helipad.StrId = count++.ToString();
        helipad.Point = new GeoLocation(gateInfo.latitude, gateInfo.longitude);
        helipad.Point.Heading = (float)gateInfo.heading;
        map.Helipads.Add(helipad);
      }

      List<TaxiLinkInformation> links = profile.rwDB.GetTaxiwayLinksForAirport(icao);
      foreach (TaxiLinkInformation linkInfo in links)
      {
        Edge edge = new Edge();
        edge.Type = linkInfo.type; //1=TaxiPath / 2=ATCTaxiPath / 3=TaxiParking / 4=FuelPath

        // Parking links point at a gate, so the target is looked up among gates with the same
        // 10000 offset; the other path types point at taxi points in Nodes.
        if (linkInfo.type == 3)
        {
          foreach (Node gate in map.Gates)
          {
            if (gate.Index == linkInfo.targetindex + 10000)
            {
              edge.ConnectedNode = gate;
              break;
            }
          }
        }

        if (linkInfo.type == 1 || linkInfo.type == 2 || linkInfo.type == 4)
        {
          foreach (Node node in map.Nodes)
          {
            if (node.Index == linkInfo.targetindex)
            {
              edge.ConnectedNode = node;
              break;
            }
          }
        }

        // A link is dropped if its target was not found or its type is none of 1 to 4. Otherwise
        // the source is searched in Nodes by raw sourceindex, and if found, a forward edge goes on
        // the source and a reverse edge of the same length on the target; a missing source drops
        // the link too.
        if (edge.ConnectedNode != null)
        {
          foreach (Node node in map.Nodes)
          {
            if (node.Index == linkInfo.sourceindex)
            {
              edge.Length = GeoCalc.distanceFeet(edge.ConnectedNode.Point, node.Point);
              node.Connections.Add(edge);

              Edge edgeBack = new Edge();
              edgeBack.Type = linkInfo.type;
              edgeBack.ConnectedNode = node;
              edgeBack.Length = edge.Length;
              edge.ConnectedNode.Connections.Add(edgeBack);
              break;
            }
          }
        }
      }
      return map;
    }

    /// <summary>
    /// Shared Definitions singleton that supplies rwDB and routeDB to both builders.
    /// </summary>
    Definitions profile = Definitions.Instance;

    /// <summary>
    /// Requires at least one stored waypoint, since the first node is read before the linking loop.
    /// </summary>
    public Map GenerateJetwayMap()
    {
      Map map = new Map();
      map.icao = "JWAYS";
      List<Waypoint> waypoints = profile.routeDB.GetAllWaypointsSorted();
      int idCount = 0;

      foreach (Waypoint waypoint in waypoints)
      {
        Node node = new Node();
        // Index equals the node's position in map.Nodes; ReadWaypointMap depends on this when it
        // resolves stored edges by list position.
        node.Index = idCount++;
        node.StrId = waypoint.airway;
        node.Point = new GeoLocation(waypoint.latitude, waypoint.longitude);
        map.Nodes.Add(node);
      }

      int i = 0;
      // At iteration i, prvNode is node i-1 and nextNode is node i; the sorted order makes
      // consecutive points of one airway neighbours in the list.
      Node prvNode = map.Nodes[i];
      for (i = 1; i < map.Nodes.Count; i++)
      {


        //connect nodes of different airways that share the same position
        foreach (Node node in map.Nodes)
        {
          //check for same position but different airway
          if (!node.StrId.Equals(prvNode.StrId))
          {
            // Coordinates are compared for exact equality, so a shared fix is joined only when
            // both rows carry identical latitude and longitude.
            if ((node.Point.Latitude == prvNode.Point.Latitude) && (node.Point.Longitude == prvNode.Point.Longitude))
            {
              Edge edg = new Edge();
              edg.ConnectedNode = node;
              edg.SourceNode = prvNode;
              edg.Length = GeoCalc.distanceFeet(edg.ConnectedNode.Point, prvNode.Point);
              edg.SourceNode.Connections.Add(edg);

              Edge edgBack = new Edge();
              edgBack.ConnectedNode = prvNode;
              edgBack.SourceNode = node;
              edgBack.Length = edg.Length;
              edgBack.SourceNode.Connections.Add(edgBack);
            }
          }
        }

        Node nextNode = map.Nodes[i];
        // The same airway name means the next point in sequence, so the two are joined with an
        // edge each way; a change of airway name starts a new chain without a link.
        if (nextNode.StrId.Equals(prvNode.StrId))
        {
          Edge edg = new Edge();
          edg.ConnectedNode = nextNode;
          edg.SourceNode = prvNode;
          edg.Length = GeoCalc.distanceFeet(edg.ConnectedNode.Point, prvNode.Point);
          prvNode.Connections.Add(edg);

          Edge edgBack = new Edge();
          edgBack.ConnectedNode = prvNode;
          edgBack.SourceNode = nextNode;
          edgBack.Length = edg.Length;
          edg.ConnectedNode.Connections.Add(edgBack);
          prvNode = nextNode;
          continue;
        }
        else
          prvNode = nextNode;
      }

      //save to db
      foreach (Node node in map.Nodes)
      {
        // InsertNode also writes each node's outgoing edges, so every edge is stored once per
        // direction.
        profile.routeDB.InsertNode(node);
      }
      
      return map;
    }
  }
}
