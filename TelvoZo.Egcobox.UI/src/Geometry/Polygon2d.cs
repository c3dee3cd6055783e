using System;
using System.Collections.Generic;
using System.Linq;

namespace torronia.Toolkit.Geometry
{
    /// <summary>
    /// A closed polygon given by its vertices, without a repeated closing vertex, in either
    /// orientation. Points within Tolerance of the boundary count as on it.
    /// </summary>
    public class Polygon2d
    {
        public const double Tolerance = 1e-6;

        public Polygon2d(IEnumerable<Point2d> vertices)
        {
            Vertices = vertices.ToList();
        }

        public List<Point2d> Vertices { get; }

        /// <summary>
        /// The axis-parallel rectangle of the given sizes centred on centre.
        /// </summary>
        public static Polygon2d Rectangle(Point2d centre, double lengthX, double lengthY)
        {
            double x = centre.X, y = centre.Y, dx = lengthX / 2, dy = lengthY / 2;
            return new Polygon2d(new[] { new Point2d(x - dx, y - dy), new Point2d(x + dx, y - dy), new Point2d(x + dx, y + dy), new Point2d(x - dx, y + dy) });
        }

        /// <summary>
        /// Each side from a vertex to the next, the last one back to the first.
        /// </summary>
        public IEnumerable<(Point2d Start, Point2d End)> Edges =>
            Vertices.Select((v, i) => (v, Vertices[(i + 1) % Vertices.Count]));

        /// <summary>
        /// Positive when the vertices run counterclockwise.
        /// </summary>
        public double SignedArea => Edges.Sum(e => e.Start.X * e.End.Y - e.End.X * e.Start.Y) / 2;

        public double DistanceTo(Point2d p)
        {
            return Edges.Select(e => SegmentDistance(p, e.Start, e.End)).DefaultIfEmpty(double.PositiveInfinity).Min();
        }

        /// <summary>
        /// True when p lies inside, or on the boundary unless strict is set.
        /// </summary>
        public bool Contains(Point2d p, bool strict = false)
        {
            if (DistanceTo(p) <= Tolerance) return !strict;
            bool inside = false;
            foreach (var (a, b) in Edges)
            {
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < a.X + (p.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y))
                    inside = !inside;
            }
            return inside;
        }

        /// <summary>
        /// True when inner (a polygon, or a segment given as two vertices) lies inside or on the
        /// boundary: its vertices and edge midpoints are covered, no side of this polygon crosses
        /// it, and no vertex of this polygon lies strictly inside it.
        /// </summary>
        public bool Contains(Polygon2d inner)
        {
            var innerEdges = inner.Edges.ToList();
            return inner.Vertices.Concat(innerEdges.Select(e => new Point2d((e.Start.X + e.End.X) / 2, (e.Start.Y + e.End.Y) / 2))).All(p => Contains(p))
                && !Vertices.Any(v => inner.Contains(v, true))
                && !innerEdges.Any(e => Edges.Any(f => SegmentsCross(e.Start, e.End, f.Start, f.End)));
        }

        /// <summary>
        /// True when the polygon has an area and no two sides meet except neighbours at their
        /// common vertex.
        /// </summary>
        public bool IsSimple()
        {
            int n = Vertices.Count;
            if (n < 3 || Math.Abs(SignedArea) <= Tolerance) return false;
            for (int i = 0; i < n; i++)
            {
                Point2d a = Vertices[i], b = Vertices[(i + 1) % n];
                if (SegmentDistance(a, b, b) <= Tolerance) return false;
                for (int j = i + 1; j < n; j++)
                {
                    Point2d c = Vertices[j], d = Vertices[(j + 1) % n];
                    if (j == i + 1 || (i == 0 && j == n - 1))
                    {
                        // Neighbours share one vertex; the far end of either must not lie on the
                        // other, which would fold the outline back on itself.
                        Point2d p = j == i + 1 ? a : b, q = j == i + 1 ? d : c;
                        if (SegmentDistance(q, a, b) <= Tolerance || SegmentDistance(p, c, d) <= Tolerance) return false;
                    }
                    else if (SegmentsCross(a, b, c, d) || SegmentDistance(a, c, d) <= Tolerance || SegmentDistance(b, c, d) <= Tolerance
                        || SegmentDistance(c, a, b) <= Tolerance || SegmentDistance(d, a, b) <= Tolerance)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Distance from p to the segment a-b.
        /// </summary>
        public static double SegmentDistance(Point2d p, Point2d a, Point2d b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y, lengthSquared = dx * dx + dy * dy;
            double t = lengthSquared == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / lengthSquared));
            double ex = a.X + t * dx - p.X, ey = a.Y + t * dy - p.Y;
            return Math.Sqrt(ex * ex + ey * ey);
        }

        /// <summary>
        /// True when the segments a-b and c-d cross at a point inside both; touching ends or
        /// collinear overlaps do not count.
        /// </summary>
        public static bool SegmentsCross(Point2d a, Point2d b, Point2d c, Point2d d)
        {
            if (SegmentDistance(a, c, d) <= Tolerance || SegmentDistance(b, c, d) <= Tolerance
                || SegmentDistance(c, a, b) <= Tolerance || SegmentDistance(d, a, b) <= Tolerance) return false;
            return Math.Sign(Cross(a, b, c)) * Math.Sign(Cross(a, b, d)) < 0 && Math.Sign(Cross(c, d, a)) * Math.Sign(Cross(c, d, b)) < 0;
        }

        private static double Cross(Point2d o, Point2d a, Point2d b)
        {
            return (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
        }
    }
}
