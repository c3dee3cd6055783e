using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using torronia.Toolkit.Geometry;

namespace TelvoZo.Egcobox.Entities
{
    [XmlInclude(typeof(PointSupport))]
    [XmlInclude(typeof(LineSupport))]
    public abstract class Support
    {
    }

    public class PointSupport : Support
    {
        public Point2d Position { get; set; }
    }

    public class LineSupport : Support
    {
        public Point2d StartPosition { get; set; }

        public Point2d EndPosition { get; set; }
    }

    public enum ConnectionType
    {
        /// <summary>
        /// Elements along the whole edge.
        /// </summary>
        Continuous,
        /// <summary>
        /// Elements only in the defined sections.
        /// </summary>
        ConnectionSections
    }

    public enum InsulationThickness
    {
        Normal,
        Thick
    }

    /// <summary>
    /// A stretch along an edge, From and To in mm from the edge start.
    /// </summary>
    public class Section
    {
        public Section()
        {
        }

        public Section(double from, double to)
        {
            From = from;
            To = to;
        }

        public double From { get; set; }

        public double To { get; set; }
    }

    /// <summary>
    /// The Egcobox elements joining the slab along one outline edge to the building.
    /// </summary>
    public class EgcoboxConnection : IEdgeItem
    {
        [XmlIgnore]
        public Edge Edge { get; set; }

        public int EdgeIndex { get; set; }

        public ConnectionType ConnectionType { get; set; }

        /// <summary>
        /// Height of the elements (mm).
        /// </summary>
        public double ConnectionHeight { get; set; }

        public InsulationThickness InsulationThickness { get; set; }

        /// <summary>
        /// The sections used when ConnectionType is ConnectionSections.
        /// </summary>
        public List<Section> DefinedSections { get; set; } = new List<Section>();

        /// <summary>
        /// The stretches holding elements, sorted by From: the whole edge for a continuous
        /// connection.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<Section> Sections => ConnectionType == ConnectionType.Continuous
            ? new[] { new Section(0, Edge.Length) }
            : DefinedSections.OrderBy(s => s.From).ToArray();
    }

    public static class EgcoboxElement
    {
        /// <summary>
        /// Width of the insulated joint between slab and building (mm).
        /// </summary>
        public static double JointWidthToValue(InsulationThickness insulationThickness)
        {
            return insulationThickness == InsulationThickness.Thick ? 120 : 80;
        }
    }
}
