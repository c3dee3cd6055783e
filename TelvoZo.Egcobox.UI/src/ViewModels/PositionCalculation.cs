using System;
using System.Collections.Generic;
using System.Linq;
using TelvoZo.Egcobox.Entities;
using torronia.FePlate;
using torronia.Toolkit.Geometry;
using Fe = torronia.FePlate.Intf;

namespace TelvoZo.Egcobox.UI.ViewModels
{
    /// <summary>
    /// What the viewport shows of a calculated position.
    /// </summary>
    public class PositionCalculationResult
    {
        public PositionCalculationResult(IEnumerable<FiniteElementViewModel> finiteElements, IEnumerable<EgcoboxSectionResultViewModel> sectionResults,
            IEnumerable<LoadCombinationResultViewModel> loadCombinationResults)
        {
            FiniteElements = finiteElements.ToList();
            SectionResults = sectionResults.ToList();
            LoadCombinationResults = loadCombinationResults.ToList();
        }

        public IReadOnlyList<FiniteElementViewModel> FiniteElements { get; }

        public IReadOnlyList<EgcoboxSectionResultViewModel> SectionResults { get; }

        public IReadOnlyList<LoadCombinationResultViewModel> LoadCombinationResults { get; }
    }

    /// <summary>
    /// Calculates a position as one plate through FePlate. The plate model is in mm and kN (E in
    /// kN/mm², point loads in kN, line loads in kN/mm, area loads in kN/mm², z up); the results
    /// are in mm, kNm/m and kN/m. Load case G is the self-weight of slab and upstands (concrete
    /// 25 kN/m³), Q the placed loads; they combine to ULS = 1.35 G + 1.5 Q and SLS = G + Q.
    /// The Egcobox connections clamp the slab along their sections through stiff vertical
    /// springs and stiff rotational springs about the edge, supports hold it through stiff
    /// vertical springs; the spring forces give the shear force and moment per metre.
    /// </summary>
    public class PositionCalculation
    {
        private const double ConcreteWeight = 25e-9;
        // Short-term modulus of concrete C25/30, kN/mm².
        private const double ConcreteE = 31;
        private const double Poisson = 0.2;
        // Springs this many times stiffer than the slab over one mesh cell hold it as if clamped.
        private const double SpringFactor = 1e4;
        // The mesh aims at about TargetCells cells, none narrower than MinMeshSize (mm).
        private const double TargetCells = 400;
        private const double MinMeshSize = 100;

        private static readonly (string Name, double G, double Q)[] Combinations = { ("ULS: 1.35 G + 1.5 Q", 1.35, 1.5), ("SLS: G + Q", 1, 1) };

        private readonly ProjectPosition position;
        private readonly double meshSize, tol, kv, kr;
        private readonly Fe.PlateInput input;
        private readonly List<EgcoboxSectionResultViewModel> sections = new List<EgcoboxSectionResultViewModel>();
        // The stretches (mm from the edge start) each section result covers on a connection.
        private readonly List<(EgcoboxConnection Connection, double From, double To, int Id)> parts = new List<(EgcoboxConnection, double, double, int)>();
        private List<(EgcoboxConnection First, EgcoboxConnection Second)> corners;

        private PositionCalculation(ProjectPosition position)
        {
            this.position = position;
            BalconyPlate plate = position.BalconyPlate;
            double area = Math.Abs(plate.Outline.ToPolygon().SignedArea), t = plate.Thickness;
            meshSize = Math.Max(MinMeshSize, Math.Ceiling(Math.Sqrt(area / TargetCells) / 50) * 50);
            tol = 1e-3 * meshSize;
            double stiffness = ConcreteE * t * t * t / (12 * (1 - Poisson * Poisson));
            kv = SpringFactor * stiffness / (meshSize * meshSize * meshSize);
            kr = SpringFactor * stiffness / meshSize;
            input = new Fe.PlateInput { MeshSize = meshSize, Thickness = t, ThicknessAt = ThicknessField(plate.Outline), E = ConcreteE, Poisson = Poisson };
            input.PlateGeometry.Outline.AddRange(plate.Outline.Select(n => (n.X, n.Y)));
            // Circular holes are cut as circles, rectangular ones as polygon cut-outs.
            foreach (Hole hole in plate.Holes)
            {
                if (hole.Shape == ShapeType.Circle) input.PlateGeometry.Holes.Add((hole.Position.X, hole.Position.Y, hole.LengthX / 2));
                else input.PlateGeometry.Cutouts.Add(Polygon2d.Rectangle(hole.Position, hole.LengthX, hole.LengthY).Vertices.Select(Xy).ToList());
            }
            AddSupports();
            AddLoads();
        }

        /// <summary>
        /// Throws with a message for the user when nothing holds the slab or FePlate fails.
        /// </summary>
        public static PositionCalculationResult Calculate(ProjectPosition position)
        {
            if (position.BalconyPlate.Outline.Count < 3) throw new InvalidOperationException("The slab needs an outline of at least three nodes.");
            if (!IsHeld(position)) throw new InvalidOperationException("Nothing holds the slab: add an Egcobox connection, or supports that do not all lie on one line.");
            var calculation = new PositionCalculation(position);
            Fe.PlateResult result = Core.Calculate(calculation.input);
            if (result.Status == Fe.PlateResultStatus.Error) throw new InvalidOperationException("FePlate could not mesh the slab.");
            if (result.Status == Fe.PlateResultStatus.Warning) throw new InvalidOperationException("The slab is not held firmly: it would deflect by more than a metre.");
            return calculation.Results(result);
        }

        /// <summary>
        /// A connection clamps the slab; supports alone hold it when they span an area.
        /// </summary>
        private static bool IsHeld(ProjectPosition position)
        {
            if (position.EgcoboxConnections.Any(c => c.Sections.Any(s => s.To > s.From))) return true;
            List<Point2d> p = position.Supports.SelectMany(s => s is PointSupport ps ? new[] { ps.Position }
                : new[] { ((LineSupport)s).StartPosition, ((LineSupport)s).EndPosition }).ToList();
            return p.Any(a => p.Any(b => p.Any(c => Math.Abs((b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X)) > 1)));
        }

        /// <summary>
        /// Null for an even slab; else the least-squares plane through the node thicknesses (exact
        /// for a slab tapering evenly), kept within their range.
        /// </summary>
        private static Func<double, double, double> ThicknessField(Outline outline)
        {
            double min = outline.Min(n => n.Thickness), max = outline.Max(n => n.Thickness);
            if (max - min < 1e-9) return null;
            double mx = outline.Average(n => n.X), my = outline.Average(n => n.Y), mt = outline.Average(n => n.Thickness);
            double sxx = outline.Sum(n => (n.X - mx) * (n.X - mx)), syy = outline.Sum(n => (n.Y - my) * (n.Y - my)), sxy = outline.Sum(n => (n.X - mx) * (n.Y - my));
            double sxt = outline.Sum(n => (n.X - mx) * (n.Thickness - mt)), syt = outline.Sum(n => (n.Y - my) * (n.Thickness - mt)), det = sxx * syy - sxy * sxy;
            double b = (sxt * syy - syt * sxy) / det, c = (syt * sxx - sxt * sxy) / det;
            return (x, y) => Math.Max(min, Math.Min(max, mt + b * (x - mx) + c * (y - my)));
        }

        private void AddSupports()
        {
            foreach (Support support in position.Supports)
            {
                if (support is PointSupport p) input.Springs.Add(new Fe.Spring(3, kv * meshSize, Xy(p.Position)));
                else input.Springs.Add(new Fe.Spring(3, kv, Xy(((LineSupport)support).StartPosition), Xy(((LineSupport)support).EndPosition)));
            }
            foreach (EgcoboxConnection c in position.EgcoboxConnections)
            {
                Vector2d axis = Axis(c.Edge);
                foreach (Section s in c.Sections.Where(s => s.To > s.From))
                {
                    input.Springs.Add(new Fe.Spring(3, kv, Xy(At(c, s.From)), Xy(At(c, s.To))));
                    input.Springs.Add(new Fe.Spring(4, kr, Xy(At(c, s.From)), Xy(At(c, s.To))) { Angle = Math.Atan2(axis.Y, axis.X) });
                }
            }
        }

        /// <summary>
        /// G: the slab's weight from its mean node thickness spread evenly, the upstands' weight
        /// on their footprints (a circular one on the square of equal area). Q: the placed loads.
        /// </summary>
        private void AddLoads()
        {
            BalconyPlate plate = position.BalconyPlate;
            double slab = ConcreteWeight * plate.Outline.Average(n => n.Thickness);
            var g = new List<Fe.Load> { new Fe.Load(-slab) };
            foreach (Upstand u in plate.Upstands)
            {
                double side = u.Shape == ShapeType.Circle ? u.LengthX * Math.Sqrt(Math.PI) / 2 : 0;
                g.Add(Area(-ConcreteWeight * u.Height, Polygon2d.Rectangle(u.Position, side > 0 ? side : u.LengthX, side > 0 ? side : u.LengthY).Vertices));
            }
            g.AddRange(plate.EdgeUpstands.Select(e => Area(-ConcreteWeight * e.Height, plate.GetEdgeUpstandPolygon(e))));
            var q = new List<Fe.Load>();
            foreach (Load load in position.Loads)
            {
                switch (load)
                {
                    case PointLoad l: q.Add(new Fe.Load(-l.Value, Xy(l.Position))); break;
                    case LineLoad l: q.Add(new Fe.Load(-l.Value * 1e-3, Xy(l.StartPosition), Xy(l.EndPosition))); break;
                    case AreaLoad l: q.Add(Area(-l.Value * 1e-6, Polygon2d.Rectangle(l.Position, l.LengthX, l.LengthY).Vertices)); break;
                    case Handrail l:
                        // The rail load pushes outward at rail height: a line moment along the edge.
                        double m = l.Value * 1e-3 * l.RailHeight;
                        Vector2d axis = Axis(l.Edge);
                        q.Add(new Fe.Load(m * axis.X, Xy(l.Edge.StartPoint.ToPoint2d()), Xy(l.Edge.EndPoint.ToPoint2d())) { Direction = 4 });
                        q.Add(new Fe.Load(m * axis.Y, Xy(l.Edge.StartPoint.ToPoint2d()), Xy(l.Edge.EndPoint.ToPoint2d())) { Direction = 5 });
                        break;
                }
            }
            input.LoadCases.Add(new Fe.LoadCase("G", g.ToArray()));
            input.LoadCases.Add(new Fe.LoadCase("Q", q.ToArray()));
        }

        private PositionCalculationResult Results(Fe.PlateResult result)
        {
            AddSections();
            var nodes = result.Nodes.ToDictionary(n => n.Id, n => new FiniteElementNodeViewModel(int.Parse(n.Id), n.X, n.Y));
            var elements = result.Elements.Select(e => new FiniteElementViewModel(e.NodeIds.Select(id => nodes[id])));
            var held = new List<(Fe.Node Node, List<(Fe.Node Node, double Weight)> Window, double Kv, double Kr, Vector2d Axis, List<int> SectionIds, int Group, string Unit)>();
            int group = 0;
            foreach (EgcoboxConnection c in position.EgcoboxConnections)
            {
                group++;
                foreach (var (node, window, t) in Windows(NodesOn(result, At(c, 0), At(c, c.Edge.Length)).Where(n => c.Sections.Any(s => n.T > s.From - tol && n.T < s.To + tol)).ToList()))
                {
                    held.Add((node, window, kv * 1e3, kr, Axis(c.Edge), parts.Where(p => p.Connection == c && t > p.From - tol && t < p.To + tol).Select(p => p.Id).ToList(), group, "kN/m"));
                }
            }
            foreach (Support support in position.Supports)
            {
                group++;
                // A point support's value is its force in kN.
                if (support is PointSupport p) held.AddRange(Windows(new List<(Fe.Node, double)> { (Nearest(result, p.Position), 0) }).Select(n => (n.Node, n.Window, kv * meshSize, 0.0, new Vector2d(), new List<int>(), group, "kN")));
                else held.AddRange(Windows(NodesOn(result, ((LineSupport)support).StartPosition, ((LineSupport)support).EndPosition)).Select(n => (n.Node, n.Window, kv * 1e3, 0.0, new Vector2d(), new List<int>(), group, "kN/m")));
            }
            Fe.LoadCaseResult rg = result.GetLoadCaseResult("G"), rq = result.GetLoadCaseResult("Q");
            var combinations = Combinations.Select(k =>
            {
                Func<Fe.Node, Func<Fe.NodeResult, double>, double> value = (n, f) => k.G * f(rg.GetNodeResult(n.Id)) + k.Q * f(rq.GetNodeResult(n.Id));
                var deflections = result.Nodes.ToDictionary(n => int.Parse(n.Id), n => new DeflectionPointViewModel(n.X, n.Y, value(n, r => r.DisplacementZ)));
                Func<List<(Fe.Node Node, double Weight)>, Func<Fe.NodeResult, double>, double> mean = (window, f) => window.Sum(w => w.Weight * value(w.Node, f));
                var reactions = held.Select(h => new ReactionPointViewModel(h.Node.X, h.Node.Y,
                    h.Kr * (mean(h.Window, r => r.RotationX) * h.Axis.X + mean(h.Window, r => r.RotationY) * h.Axis.Y),
                    -h.Kv * mean(h.Window, r => r.DisplacementZ), h.SectionIds, new[] { h.Group }, h.Unit));
                return new LoadCombinationResultViewModel(k.Name, deflections, reactions);
            });
            return new PositionCalculationResult(elements, sections, combinations);
        }

        /// <summary>
        /// One result per section of each connection. Where two connections meet at a node and
        /// both have a section reaching it, these two sections form one corner section; a section
        /// reaching corners at both ends is shared between them at its middle.
        /// </summary>
        private void AddSections()
        {
            List<EgcoboxConnection> conns = position.EgcoboxConnections;
            corners = conns.SelectMany(a => conns.Where(b => b != a && b.Edge.StartPoint == a.Edge.EndPoint
                && Valid(a).Any(s => s.To > a.Edge.Length - tol) && Valid(b).Any(s => s.From < tol)).Select(b => (a, b))).ToList();
            foreach (EgcoboxConnection c in conns)
            {
                foreach (Section s in Valid(c).Where(s => !AtCorner(c, s, true) && !AtCorner(c, s, false)))
                {
                    AddSection(new StraightSectionResultViewModel(Name(), null, c, At(c, s.From), At(c, s.To)), (c, s.From, s.To));
                }
            }
            foreach (var (a, b) in corners)
            {
                Section sa = Valid(a).Last(), sb = Valid(b).First();
                double from = AtCorner(a, sa, true) ? (sa.From + sa.To) / 2 : sa.From, to = AtCorner(b, sb, false) ? (sb.From + sb.To) / 2 : sb.To;
                AddSection(new CornerSectionResultViewModel(Name(), null, a, b, At(a, from), b.Edge.StartPoint.ToPoint2d(), At(b, to)), (a, from, a.Edge.Length), (b, 0, to));
            }
        }

        private static IEnumerable<Section> Valid(EgcoboxConnection c) => c.Sections.Where(s => s.To > s.From);

        private bool AtCorner(EgcoboxConnection c, Section s, bool atStart) => atStart
            ? s.From < tol && corners.Any(k => k.Second == c)
            : s.To > c.Edge.Length - tol && corners.Any(k => k.First == c);

        private string Name() => (sections.Count + 1).ToString();

        private void AddSection(EgcoboxSectionResultViewModel section, params (EgcoboxConnection C, double From, double To)[] stretches)
        {
            sections.Add(section);
            parts.AddRange(stretches.Select(s => (s.C, s.From, s.To, sections.Count)));
        }

        /// <summary>
        /// Each node of a line with the nodes within two mesh sizes of it, weighted by their share of
        /// the line's length: a mesh cut unevenly along a slanted edge spreads the spring forces
        /// unevenly over its nodes, and their mean per metre is what the line carries there.
        /// </summary>
        private List<(Fe.Node Node, List<(Fe.Node Node, double Weight)> Window, double T)> Windows(List<(Fe.Node Node, double T)> line)
        {
            var share = line.Select((n, j) => ((j + 1 < line.Count ? line[j + 1].T : n.T) - (j > 0 ? line[j - 1].T : n.T)) / 2).ToList();
            return line.Select(n =>
            {
                var near = Enumerable.Range(0, line.Count).Where(j => Math.Abs(line[j].T - n.T) <= 2 * meshSize + tol).ToList();
                double sum = near.Sum(j => share[j]);
                return (n.Node, near.Select(j => (line[j].Node, sum > 0 ? share[j] / sum : 1.0 / near.Count)).ToList(), n.T);
            }).ToList();
        }

        /// <summary>
        /// The mesh nodes on segment a-b with their distance from a, in order.
        /// </summary>
        private List<(Fe.Node Node, double T)> NodesOn(Fe.PlateResult result, Point2d a, Point2d b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y, l = Math.Sqrt(dx * dx + dy * dy);
            return result.Nodes.Select(n => (Node: n, T: ((n.X - a.X) * dx + (n.Y - a.Y) * dy) / l))
                .Where(n => n.T > -tol && n.T < l + tol && Math.Abs((n.Node.X - a.X) * dy - (n.Node.Y - a.Y) * dx) / l < tol)
                .OrderBy(n => n.T).ToList();
        }

        private static Fe.Node Nearest(Fe.PlateResult result, Point2d p)
        {
            return result.Nodes.OrderBy(n => (n.X - p.X) * (n.X - p.X) + (n.Y - p.Y) * (n.Y - p.Y)).First();
        }

        /// <summary>
        /// Unit vector along edge with the slab on its left: a positive moment about it sags.
        /// </summary>
        private Vector2d Axis(Edge edge)
        {
            Vector2d outside = position.BalconyPlate.Outline.GetOutsideNormal(edge);
            return new Vector2d(-outside.Y, outside.X);
        }

        private static Point2d At(EgcoboxConnection c, double distance)
        {
            Vector2d u = Vector2d.Normalize(c.Edge.EdgeVector);
            return new Point2d(c.Edge.StartPoint.X + distance * u.X, c.Edge.StartPoint.Y + distance * u.Y);
        }

        private static (double X, double Y) Xy(Point2d p) => (p.X, p.Y);

        private static Fe.Load Area(double value, IEnumerable<Point2d> polygon) => new Fe.Load(value, polygon.Select(Xy).ToArray());
    }
}
