using torronia.Toolkit.Geometry;

namespace TelvoZo.Egcobox.Entities
{
    /// <summary>
    /// A side of the outline between two consecutive nodes. It holds the nodes themselves, so it
    /// follows them when they move.
    /// </summary>
    public class Edge
    {
        public Edge(Node startPoint, Node endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        public Node StartPoint { get; }

        public Node EndPoint { get; }

        public Vector2d EdgeVector => new Vector2d(EndPoint.X - StartPoint.X, EndPoint.Y - StartPoint.Y);

        public double Length => EdgeVector.Length;

        /// <summary>
        /// True when other runs between the same two nodes, in either direction.
        /// </summary>
        public bool Matches(Edge other)
        {
            return other != null && (StartPoint == other.StartPoint && EndPoint == other.EndPoint
                || StartPoint == other.EndPoint && EndPoint == other.StartPoint);
        }
    }

    /// <summary>
    /// An item placed along an outline edge. The edge is stored as its index in the outline when
    /// saved and resolved again after loading.
    /// </summary>
    public interface IEdgeItem
    {
        Edge Edge { get; set; }

        int EdgeIndex { get; set; }
    }
}
