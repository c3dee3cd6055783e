using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace TelvoZo.Egcobox.Entities
{
    public class Project
    {
        public string Name { get; set; }

        public string Country { get; set; }

        public List<ProjectPosition> Positions { get; set; } = new List<ProjectPosition>();

        public void Save(string fileName)
        {
            Positions.ForEach(p => p.StoreEdgeIndices());
            using (var stream = File.Create(fileName))
            {
                new XmlSerializer(typeof(Project)).Serialize(stream, this);
            }
        }

        public static Project Load(string fileName)
        {
            Project project;
            using (var stream = File.OpenRead(fileName))
            {
                project = (Project)new XmlSerializer(typeof(Project)).Deserialize(stream);
            }
            project.Positions.ForEach(p => p.ResolveEdges());
            return project;
        }
    }

    /// <summary>
    /// One balcony of a project: the slab with its supports, connections and loads.
    /// </summary>
    public class ProjectPosition
    {
        public string Name { get; set; }

        public BalconyPlate BalconyPlate { get; set; } = new BalconyPlate();

        public List<Support> Supports { get; set; } = new List<Support>();

        public List<EgcoboxConnection> EgcoboxConnections { get; set; } = new List<EgcoboxConnection>();

        public List<Load> Loads { get; set; } = new List<Load>();

        /// <summary>
        /// Everything placed along an outline edge: connections, handrails, edge upstands.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<IEdgeItem> EdgeItems =>
            EgcoboxConnections.Cast<IEdgeItem>().Concat(Loads.OfType<Handrail>()).Concat(BalconyPlate.EdgeUpstands);

        internal void StoreEdgeIndices()
        {
            foreach (IEdgeItem item in EdgeItems) item.EdgeIndex = BalconyPlate.Outline.IndexOfEdge(item.Edge);
        }

        internal void ResolveEdges()
        {
            foreach (IEdgeItem item in EdgeItems) item.Edge = BalconyPlate.Outline.GetEdge(item.EdgeIndex);
        }

        /// <summary>
        /// A deep copy, made by serializing, whose edge items refer to the copy's own nodes.
        /// </summary>
        public ProjectPosition Clone()
        {
            StoreEdgeIndices();
            var serializer = new XmlSerializer(typeof(ProjectPosition));
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, this);
                stream.Position = 0;
                var copy = (ProjectPosition)serializer.Deserialize(stream);
                copy.ResolveEdges();
                return copy;
            }
        }

        /// <summary>
        /// A position whose slab is a lengthX by lengthY rectangle (mm) with its corner at the
        /// origin, nodes counterclockwise.
        /// </summary>
        public static ProjectPosition CreateRectangular(string name, double lengthX, double lengthY, double thickness)
        {
            var position = new ProjectPosition { Name = name };
            foreach (var (x, y) in new[] { (0.0, 0.0), (lengthX, 0.0), (lengthX, lengthY), (0.0, lengthY) })
            {
                position.BalconyPlate.Outline.Add(new Node(x, y, thickness));
            }
            return position;
        }
    }
}
