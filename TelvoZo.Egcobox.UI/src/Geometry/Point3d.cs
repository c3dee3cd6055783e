namespace torronia.Toolkit.Geometry
{
    public class Point3d
    {
        /// <summary>
        /// Marks a point that does not exist, such as the cursor position outside the view.
        /// </summary>
        public static readonly Point3d Undefined = new Point3d(double.NaN, double.NaN, double.NaN);

        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public bool IsUndefined => double.IsNaN(X) || double.IsNaN(Y) || double.IsNaN(Z);
    }
}
