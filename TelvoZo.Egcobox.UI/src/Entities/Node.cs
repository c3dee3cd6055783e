using torronia.Toolkit.Geometry;

namespace TelvoZo.Egcobox.Entities
{
    /// <summary>
    /// A corner of the slab outline (mm), with the slab depth at that corner.
    /// </summary>
    public class Node
    {
        public Node()
        {
        }

        public Node(double x, double y, double thickness)
        {
            X = x;
            Y = y;
            Thickness = thickness;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Thickness { get; set; }

        public Point2d ToPoint2d()
        {
            return new Point2d(X, Y);
        }
    }
}
