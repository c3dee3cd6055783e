// Stand-in for the geometry types of the Eyeshot 3D control that part 002 uses. Points and
// vectors do their arithmetic; planes and transformations hold nothing, as the stand-in draws
// nothing.
using System;
using System.Collections.Generic;

namespace devDept.Geometry
{
    public class Point3D
    {
        public Point3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Point3D(double x, double y) : this(x, y, 0) { }

        public static Point3D Origin => new Point3D(0, 0, 0);

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public double DistanceTo(Point3D other) => new Vector3D(this, other).Length;

        public static Point3D operator +(Point3D point, Vector3D vector) => new Point3D(point.X + vector.X, point.Y + vector.Y, point.Z + vector.Z);

        // Points are equal when their coordinates are.
        public static bool operator ==(Point3D a, Point3D b)
            => ReferenceEquals(a, b) || (a is object && b is object && a.X == b.X && a.Y == b.Y && a.Z == b.Z);

        public static bool operator !=(Point3D a, Point3D b) => !(a == b);

        public override bool Equals(object obj) => obj is Point3D other && this == other;

        public override int GetHashCode() => (X, Y, Z).GetHashCode();
    }

    public class Vector3D
    {
        public Vector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector3D(Point3D from, Point3D to) : this(to.X - from.X, to.Y - from.Y, to.Z - from.Z) { }

        public static Vector3D AxisZ => new Vector3D(0, 0, 1);

        public double X { get; private set; }

        public double Y { get; private set; }

        public double Z { get; private set; }

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        // Angle of the projection on XY from the X axis, in radians.
        public double AngleInXY => Math.Atan2(Y, X);

        public void Normalize()
        {
            double length = Length;
            X /= length;
            Y /= length;
            Z /= length;
        }

        // a - b.
        public static Vector3D Subtract(Point3D a, Point3D b) => new Vector3D(b, a);

        public static Vector3D operator *(Vector3D vector, double factor) => new Vector3D(vector.X * factor, vector.Y * factor, vector.Z * factor);
    }

    public class Plane
    {
        // A new plane on every read, so that transforming one leaves the next untouched.
        public static Plane XY => new Plane();

        public void TransformBy(Transformation transformation) { }
    }

    public class Transformation
    {
        public void Rotation(double angleInRadians, Vector3D axis, Point3D center) { }
    }

    public static class Utility
    {
        // True when the closed polygon runs clockwise seen from +Z (negative signed area in XY).
        public static bool IsOrientedClockwise(IList<Point3D> closedPolygon)
        {
            double doubleArea = 0;
            for (int i = 0; i < closedPolygon.Count; i++)
            {
                Point3D p = closedPolygon[i], q = closedPolygon[(i + 1) % closedPolygon.Count];
                doubleArea += p.X * q.Y - q.X * p.Y;
            }
            return doubleArea < 0;
        }
    }
}
