// Stand-in for the entity, label and triangulation types of the Eyeshot 3D control that part 002
// uses. The stand-in draws nothing, so an entity keeps only the values set on its properties:
// shapes are not built, and moving, turning or merging them changes nothing that is kept.
using System.Collections.Generic;
using System.Drawing;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public abstract class Entity
    {
        public object EntityData { get; set; }

        public Color Color { get; set; }

        public colorMethodType ColorMethod { get; set; }

        public colorMethodType LineTypeMethod { get; set; }

        public float[] LineTypePattern { get; set; }

        public float LineWeight { get; set; }

        public colorMethodType LineWeightMethod { get; set; }

        public bool Selectable { get; set; } = true;

        public void Translate(double dx, double dy, double dz) { }

        public void Translate(Vector3D amount) { }

        public void Rotate(double angleInRadians, Vector3D axis) { }

        public void Rotate(double angleInRadians, Vector3D axis, Point3D center) { }

        public object Clone() => MemberwiseClone();
    }

    public class Mesh : Entity
    {
        public enum natureType { Solid }

        public bool LightWeight { get; set; }

        public static Mesh CreateBox(double width, double depth, double height) => new Mesh();

        public static Mesh CreateCylinder(double radius, double height, int slices, natureType nature) => new Mesh();

        public static Mesh CreateSphere(double radius, int slices, int stacks) => new Mesh();

        public static Mesh CreatePlanar(IList<Point3D> closedPoints, natureType nature) => new Mesh();

        public static Mesh CreatePlanar(LinearPath contour) => new Mesh();

        public static Mesh CreateArrow(Point3D basePoint, Vector3D axis, double stemRadius, double stemLength,
            double headRadius, double headLength, int slices, natureType nature) => new Mesh();

        public Solid ConvertToSolid() => new Solid();

        public void FlipNormal() { }

        public void MergeWith(Mesh other, bool option, bool option2) { }
    }

    public class Solid : Entity
    {
        // No shape is kept, so the difference is the first solid as given.
        public static Solid[] Difference(Solid solid, Solid tool) => new[] { solid };
    }

    public class LinearPath : Entity
    {
        public LinearPath(double x, double y, double width, double height) { }

        public LinearPath(IList<Point3D> points) { }
    }

    public class Region : Entity
    {
        protected Region() { }

        public Region(LinearPath contour) { }

        public Mesh ExtrudeAsMesh(Vector3D amount, double tolerance, Mesh.natureType nature) => new Mesh();
    }

    public class RectangularRegion : Region
    {
        public RectangularRegion(double x, double y, double width, double height) { }

        public RectangularRegion(double width, double height) { }
    }

    public class CircularRegion : Region
    {
        public CircularRegion(double x, double y, double radius) { }
    }

    public class Arc : Entity { }

    public class Circle : Entity
    {
        public Circle(double x, double y, double z, double radius) { }
    }

    public class Line : Entity
    {
        public Line(Point3D start, Point3D end) { }

        public Line(double x1, double y1, double z1, double x2, double y2, double z2) { }
    }

    public class Bar : Entity
    {
        public Bar(double x1, double y1, double z1, double x2, double y2, double z2, double radius, int slices) { }
    }

    public class Triangle : Entity
    {
        public Triangle(double x1, double y1, double z1, double x2, double y2, double z2, double x3, double y3, double z3) { }
    }

    public class LinearDim : Entity
    {
        public LinearDim(Plane plane, Point3D point1, Point3D point2, Point3D textPoint, double textHeight) { }

        public string TextOverride { get; set; }
    }
}

namespace devDept.Eyeshot.Labels
{
    public abstract class Label { }

    public class TextOnly : Label
    {
        public TextOnly(double x, double y, double z, string text, Font font, Color color, ContentAlignment alignment) { }

        public TextOnly(Point3D position, string text, Font font, Color color, ContentAlignment alignment) { }
    }
}

namespace devDept.Eyeshot.Triangulation
{
    using devDept.Eyeshot.Entities;

    public class Delaunay
    {
        public Delaunay(IList<Point3D> outerBoundary, IList<IList<Point3D>> innerBoundaries) { }

        public Mesh.natureType OutputType { get; set; }

        public Mesh Result { get; private set; }

        /// <summary>
        /// DoWork ignores both boundaries and OutputType and always leaves a new, empty Mesh in
        /// Result, whereas Eyeshot triangulates the area inside the outer boundary and outside the
        /// inner ones.
        /// </summary>
        public void DoWork() => Result = new Mesh();
    }
}
