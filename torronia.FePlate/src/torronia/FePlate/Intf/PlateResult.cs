/*
 * Holds what a plate analysis returns: the input it came from, a status, the mesh's nodes and
 * elements, and one LoadCaseResult per load case id. Load case results are kept both in a list,
 * for access by position, and in a dictionary by id, which SetLoadCaseResult keeps in step. Each
 * LoadCaseResult in turn maps node ids to NodeResult objects with three displacements and three
 * rotations, so a node's Id string is the key joining Element.NodeIds, Node and NodeResult.
 */
namespace torronia.FePlate.Intf
{
    using System.Collections.Generic;

    public enum PlateResultStatus { Ok, Warning, Error }

    public sealed class PlateResult
    {
        /// <summary>
        /// Exposed read-only through Nodes, so AddNode is the only way to grow it; GetNode indexes
        /// it by position.
        /// </summary>
        private readonly List<Node> nodes = new List<Node>();
        private readonly List<LoadCaseResult> results = new List<LoadCaseResult>();
        private readonly Dictionary<string, LoadCaseResult> resultsById = new Dictionary<string, LoadCaseResult>();

        public PlateResult(PlateInput input) { PlateInput = input; }

        public PlateInput PlateInput { get; }

        // Warning: a translation above 1000 (a mechanism or far too weak a plate); Error: no mesh, or
        // more than 32767 equations.
        public PlateResultStatus Status { get; set; }

        public IReadOnlyList<Node> Nodes => nodes;

        public List<Element> Elements { get; } = new List<Element>();

        public void AddNode(Node node) => nodes.Add(node);

        public Node GetNode(int index) => nodes[index];

        /// <summary>
        /// Setting an id that is already present drops the old result from the list and appends the
        /// new one, so a replaced case moves to the last position.
        /// </summary>
        public void SetLoadCaseResult(string loadCaseId, LoadCaseResult result)
        {
            if (resultsById.TryGetValue(loadCaseId, out var old)) { results.Remove(old); }
            resultsById[loadCaseId] = result;
            results.Add(result);
        }

        // By position, in the order the load cases were set.
        public LoadCaseResult GetLoadCaseResult(int index) => results[index];

        /// <summary>
        /// Throws KeyNotFoundException for an id that was never set.
        /// </summary>
        public LoadCaseResult GetLoadCaseResult(string loadCaseId) => resultsById[loadCaseId];
    }

    // Node of the mesh, at plate coordinates, with the stiffness of its supports and springs
    // (infinity where fixed).
    public sealed class Node
    {
        public Node(double x, double y, string id)
        {
            X = x;
            Y = y;
            Id = id;
        }

        public double X { get; }

        public double Y { get; }

        public string Id { get; }

        public double StiffnessFx { get; set; }

        public double StiffnessFy { get; set; }

        public double StiffnessFz { get; set; }

        public double StiffnessMx { get; set; }

        public double StiffnessMy { get; set; }

        public double StiffnessMz { get; set; }
    }

    // Triangle or quadrilateral of the mesh, its corners counter-clockwise.
    public sealed class Element
    {
        public Element(string[] nodeIds, double thickness)
        {
            NodeIds = nodeIds;
            Thickness = thickness;
        }

        public string[] NodeIds { get; }

        public double Thickness { get; }
    }

    public sealed class LoadCaseResult
    {
        private readonly Dictionary<string, NodeResult> byNode = new Dictionary<string, NodeResult>();

        public List<NodeResult> NodeResults { get; } = new List<NodeResult>();

        /// <summary>
        /// A second result for the same node id replaces the first in the lookup, but both stay in
        /// NodeResults.
        /// </summary>
        public void AddNodeResult(NodeResult result)
        {
            byNode[result.Node.Id] = result;
            NodeResults.Add(result);
        }

        public NodeResult GetNodeResult(string nodeId) => byNode[nodeId];
    }

    public sealed class NodeResult
    {
        public NodeResult(Node node) { Node = node; }

        public Node Node { get; }

        public double DisplacementX { get; set; }

        public double DisplacementY { get; set; }

        public double DisplacementZ { get; set; }

        public double RotationX { get; set; }

        public double RotationY { get; set; }

        public double RotationZ { get; set; }
    }
}
