using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using torronia.Toolkit.Geometry;

namespace TelvoZo.Egcobox.Entities
{
    /// <summary>
    /// The slab: its outline and what is cut out of it or stands on it (all in mm).
    /// </summary>
    public class BalconyPlate
    {
        public Outline Outline { get; set; } = new Outline();

        public List<Hole> Holes { get; set; } = new List<Hole>();

        public List<Upstand> Upstands { get; set; } = new List<Upstand>();

        public List<EdgeUpstand> EdgeUpstands { get; set; } = new List<EdgeUpstand>();

        /// <summary>
        /// The largest node thickness, the depth of the slab.
        /// </summary>
        [XmlIgnore]
        public double Thickness => Outline.Select(n => n.Thickness).DefaultIfEmpty(0).Max();

        /// <summary>
        /// Footprint of an edge upstand: the edge and the strip of its width inside the slab.
        /// </summary>
        public IEnumerable<Point2d> GetEdgeUpstandPolygon(EdgeUpstand edgeUpstand)
        {
            Vector2d inward = -1 * Outline.GetOutsideNormal(edgeUpstand.Edge);
            Node start = edgeUpstand.Edge.StartPoint, end = edgeUpstand.Edge.EndPoint;
            double w = edgeUpstand.Width;
            return new[]
            {
                start.ToPoint2d(),
                end.ToPoint2d(),
                new Point2d(end.X + w * inward.X, end.Y + w * inward.Y),
                new Point2d(start.X + w * inward.X, start.Y + w * inward.Y)
            };
        }
    }

    public enum ShapeType
    {
        Rect,
        Circle
    }

    /// <summary>
    /// A rectangle or circle on the slab: Position is its centre, LengthX and LengthY its sizes,
    /// and a circle's LengthX its diameter.
    /// </summary>
    public abstract class PlateFeature
    {
        public ShapeType Shape { get; set; }

        public Point2d Position { get; set; }

        public double LengthX { get; set; }

        public double LengthY { get; set; }

        public double Height { get; set; }

        /// <summary>
        /// True when the shape lies inside outline or touches it from inside.
        /// </summary>
        public bool LiesInside(Polygon2d outline)
        {
            if (Shape == ShapeType.Rect) return outline.Contains(Polygon2d.Rectangle(Position, LengthX, LengthY));
            return outline.Contains(Position, true) && outline.DistanceTo(Position) >= LengthX / 2 - Polygon2d.Tolerance;
        }

        /// <summary>
        /// True when p lies strictly inside the shape.
        /// </summary>
        public bool Covers(Point2d p)
        {
            double dx = Math.Abs(p.X - Position.X), dy = Math.Abs(p.Y - Position.Y);
            if (Shape == ShapeType.Circle) return Math.Sqrt(dx * dx + dy * dy) < LengthX / 2 - Polygon2d.Tolerance;
            return dx < LengthX / 2 - Polygon2d.Tolerance && dy < LengthY / 2 - Polygon2d.Tolerance;
        }

        /// <summary>
        /// True when the two shapes share more than their boundaries.
        /// </summary>
        public bool Overlaps(PlateFeature other)
        {
            double dx = Math.Abs(other.Position.X - Position.X), dy = Math.Abs(other.Position.Y - Position.Y);
            if (Shape == ShapeType.Rect && other.Shape == ShapeType.Rect)
                return dx < (LengthX + other.LengthX) / 2 - Polygon2d.Tolerance && dy < (LengthY + other.LengthY) / 2 - Polygon2d.Tolerance;
            if (Shape == ShapeType.Circle && other.Shape == ShapeType.Circle)
                return Math.Sqrt(dx * dx + dy * dy) < (LengthX + other.LengthX) / 2 - Polygon2d.Tolerance;
            PlateFeature rect = Shape == ShapeType.Rect ? this : other, circle = rect == this ? other : this;
            // Distance from the circle centre to the nearest point of the rectangle.
            double ex = Math.Max(0, Math.Abs(circle.Position.X - rect.Position.X) - rect.LengthX / 2);
            double ey = Math.Max(0, Math.Abs(circle.Position.Y - rect.Position.Y) - rect.LengthY / 2);
            return Math.Sqrt(ex * ex + ey * ey) < circle.LengthX / 2 - Polygon2d.Tolerance;
        }
    }

    /// <summary>
    /// An opening whose top lies at Z (0 is flush with the slab surface) and which reaches Height
    /// downward.
    /// </summary>
    public class Hole : PlateFeature
    {
        public double Z { get; set; }
    }

    /// <summary>
    /// A block standing on the slab surface, Height tall.
    /// </summary>
    public class Upstand : PlateFeature
    {
    }

    /// <summary>
    /// A wall along an outline edge, Width wide inside the slab and Height tall.
    /// </summary>
    public class EdgeUpstand : IEdgeItem
    {
        [XmlIgnore]
        public Edge Edge { get; set; }

        public int EdgeIndex { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }
}
