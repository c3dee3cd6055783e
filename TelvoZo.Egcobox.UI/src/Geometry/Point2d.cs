namespace torronia.Toolkit.Geometry
{
    /// <summary>
    /// A point in the plate plane (mm). A class with setters so that entities can serialize it.
    /// </summary>
    public class Point2d
    {
        public Point2d()
        {
        }

        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }
}
