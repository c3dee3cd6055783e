using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using torronia.Toolkit.Geometry;

namespace TelvoZo.Egcobox.Entities
{
    /// <summary>
    /// The slab outline: nodes in order, closed from the last node back to the first, without a
    /// repeated closing node. Either orientation is allowed.
    /// </summary>
    public class Outline : Collection<Node>
    {
        public Outline()
        {
        }

        public Outline(IEnumerable<Node> nodes) : base(nodes.ToList())
        {
        }

        /// <summary>
        /// Edge i runs from node i to node i + 1, the last one back to node 0.
        /// </summary>
        public IEnumerable<Edge> Edges => Enumerable.Range(0, Count).Select(GetEdge);

        public Edge GetEdge(int index)
        {
            return new Edge(this[index], this[(index + 1) % Count]);
        }

        public int IndexOfEdge(Edge edge)
        {
            for (int i = 0; i < Count; i++)
            {
                if (GetEdge(i).Matches(edge)) return i;
            }
            return -1;
        }

        public Polygon2d ToPolygon()
        {
            return new Polygon2d(this.Select(n => n.ToPoint2d()));
        }

        /// <summary>
        /// The edge closest to point, or null when every edge is farther than maxDistance (mm).
        /// </summary>
        public Edge FindNearestEdge(Point2d point, double maxDistance)
        {
            Edge nearest = null;
            double nearestDistance = maxDistance;
            foreach (Edge edge in Edges)
            {
                double distance = Polygon2d.SegmentDistance(point, edge.StartPoint.ToPoint2d(), edge.EndPoint.ToPoint2d());
                if (distance <= nearestDistance)
                {
                    nearest = edge;
                    nearestDistance = distance;
                }
            }
            return nearest;
        }

        /// <summary>
        /// Unit normal of edge pointing out of the slab. A counterclockwise outline has the slab
        /// on the left of each edge, so the outside lies to the right.
        /// </summary>
        public Vector2d GetOutsideNormal(Edge edge)
        {
            Vector2d left = Vector2d.Perp(Vector2d.Normalize(edge.EdgeVector));
            return ToPolygon().SignedArea > 0 ? -1 * left : left;
        }
    }
}
