using System;
using System.Collections.Generic;

namespace BellaRia.Database
{
    /// <summary>
    /// A* path search over a taxiway Map, using the search fields of Node.
    /// </summary>
    public class TaxiRouteSearcher
    {
        /// <summary>
        /// Searches from map.StartNode to map.EndNode and fills map.ShortestPath. Returns copies of
        /// the node points from start to end inclusive, or an empty list when there is no path.
        /// Nodes already marked Visited (other than the start) are not entered; the Visited flags
        /// set during the search are cleared again before returning.
        /// </summary>
        public List<GeoLocation> GetShortestPathMelbetra(Map map)
        {
            List<GeoLocation> ret = new List<GeoLocation>();
            map.ShortestPath = new List<Node>();
            Node start = map.StartNode;
            Node end = map.EndNode;
            if (start == null || end == null || start.Point == null || end.Point == null)
                return ret;

            if (AStarSearch(start, end))
            {
                for (Node node = end; node != null; node = node.NearestToStart)
                {
                    map.ShortestPath.Insert(0, node);
                    if (node == start) break;
                }
                foreach (Node node in map.ShortestPath)
                {
                    ret.Add(node.Point.clone());
                }
            }
            return ret;
        }

        private bool AStarSearch(Node start, Node end)
        {
            // Nodes left over from an earlier search may still hold costs, so each node is
            // cleared the first time this search reaches it.
            HashSet<Node> touched = new HashSet<Node>();
            List<Node> expanded = new List<Node>();
            bool found = false;
            start.MinCostToStart = 0;
            start.NearestToStart = null;
            start.StraightLineDistanceToEnd = start.StraightLineDistanceTo(end);
            touched.Add(start);

            List<Node> queue = new List<Node>();
            queue.Add(start);
            while (queue.Count > 0)
            {
                // pick the node with the lowest cost plus straight line distance to the end
                Node node = queue[0];
                foreach (Node candidate in queue)
                {
                    if (candidate.MinCostToStart.Value + candidate.StraightLineDistanceToEnd < node.MinCostToStart.Value + node.StraightLineDistanceToEnd)
                        node = candidate;
                }
                queue.Remove(node);
                if (node == end)
                {
                    found = true;
                    break;
                }
                if (!node.Visited)
                {
                    node.Visited = true;
                    expanded.Add(node);
                }

                foreach (Edge cnn in node.Connections)
                {
                    Node child = cnn.ConnectedNode;
                    if (child == null || child.Point == null || child.Visited)
                        continue;
                    if (!touched.Contains(child))
                    {
                        touched.Add(child);
                        child.MinCostToStart = null;
                        child.NearestToStart = null;
                        child.StraightLineDistanceToEnd = child.StraightLineDistanceTo(end);
                    }
                    double cost = node.MinCostToStart.Value + cnn.Length;
                    if (child.MinCostToStart == null || cost < child.MinCostToStart.Value)
                    {
                        child.MinCostToStart = cost;
                        child.NearestToStart = node;
                        if (!queue.Contains(child))
                            queue.Add(child);
                    }
                }
            }
            // only the caller's own Visited marks stay in place
            foreach (Node node in expanded)
            {
                node.Visited = false;
            }
            return found;
        }
    }
}
