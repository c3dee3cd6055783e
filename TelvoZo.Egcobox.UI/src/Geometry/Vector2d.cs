using System;

namespace torronia.Toolkit.Geometry
{
    public struct Vector2d
    {
        public Vector2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }

        public double Y { get; }

        public double Length => Math.Sqrt(X * X + Y * Y);

        /// <summary>
        /// The unit vector of v; a zero vector stays zero.
        /// </summary>
        public static Vector2d Normalize(Vector2d v)
        {
            double length = v.Length;
            return length == 0 ? v : new Vector2d(v.X / length, v.Y / length);
        }

        /// <summary>
        /// v turned 90 degrees counterclockwise.
        /// </summary>
        public static Vector2d Perp(Vector2d v)
        {
            return new Vector2d(-v.Y, v.X);
        }

        public static Vector2d operator *(double s, Vector2d v)
        {
            return new Vector2d(s * v.X, s * v.Y);
        }
    }
}
