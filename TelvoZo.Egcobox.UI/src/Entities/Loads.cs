using System.Collections.Generic;
using System.Xml.Serialization;
using torronia.Toolkit.Geometry;

namespace TelvoZo.Egcobox.Entities
{
    /// <summary>
    /// A load on the slab. Value is its magnitude: kN for a point load, kN/m for a line load,
    /// kN/m² for an area load, and for a handrail the horizontal line load in kN/m at rail
    /// height.
    /// </summary>
    [XmlInclude(typeof(PointLoad))]
    [XmlInclude(typeof(LineLoad))]
    [XmlInclude(typeof(AreaLoad))]
    [XmlInclude(typeof(Handrail))]
    public abstract class Load
    {
        public double Value { get; set; }
    }

    public class PointLoad : Load
    {
        public Point2d Position { get; set; }
    }

    public class LineLoad : Load
    {
        public Point2d StartPosition { get; set; }

        public Point2d EndPosition { get; set; }
    }

    /// <summary>
    /// A uniform load on a rectangle centred on Position.
    /// </summary>
    public class AreaLoad : Load
    {
        public Point2d Position { get; set; }

        public double LengthX { get; set; }

        public double LengthY { get; set; }
    }

    /// <summary>
    /// A handrail along a whole outline edge, RailHeight (mm) above the slab.
    /// </summary>
    public class Handrail : Load, IEdgeItem
    {
        [XmlIgnore]
        public Edge Edge { get; set; }

        public int EdgeIndex { get; set; }

        public double RailHeight { get; set; }

        [XmlIgnore]
        public IEnumerable<Section> Sections => new[] { new Section(0, Edge.Length) };
    }
}
