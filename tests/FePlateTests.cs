/*
 * Runs Core.Calculate end to end on small plates and compares deflections with closed-form beam
 * results, such as wL⁴/8D for a uniformly loaded cantilever and PL³/3D for a tip line load. It
 * also checks support and spring stiffness on the nodes, warning status, meshing around a hole and
 * a cut-out, beam stiffening, subgrade settlement and input validation. Plate, Strip, FreeEdge and
 * D build the inputs and read the results that the tests share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torronia.FePlate;
using torronia.FePlate.Intf;
using Xunit;

namespace Tests
{
    // Plates in mm and kN: t = 200 mm, E = 30 kN/mm², so D = E·t³ / (12·(1 − ν²)).
    public class FePlateTests
    {
        /// <summary>
        /// Strip length along x and width along y in mm; with the mesh size of 250 the 2000 × 1000
        /// strip gives 8 × 4 = 32 quads, which the first test checks.
        /// </summary>
        private const double L = 2000, B = 1000;

        /// <summary>
        /// Outline points are taken in the given order; callers add supports, springs and load
        /// cases, and Calculate refuses an outline of fewer than three points.
        /// </summary>
        private static PlateInput Plate(double nu, params (double X, double Y)[] outline)
        {
            var input = new PlateInput { MeshSize = 250, Thickness = 200, E = 30, Poisson = nu };
            input.PlateGeometry.Outline.AddRange(outline);
            return input;
        }

        // A strip clamped along x = 0 and free along its other three sides.
        private static PlateInput Strip(double nu)
        {
            var input = Plate(nu, (0, 0), (L, 0), (L, B), (0, B));
            input.Supports.Add(new Support(Support.Clamped, (0, 0), (0, B)));
            return input;
        }

        /// <summary>
        /// Matches nodes by exact equality with L, so it relies on the mesh placing nodes exactly
        /// on x = L; the load case is chosen by its index in the order it was added.
        /// </summary>
        private static double[] FreeEdge(PlateResult result, int loadCase) =>
            result.Nodes.Where(n => n.X == L).Select(n => result.GetLoadCaseResult(loadCase).GetNodeResult(n.Id).DisplacementZ).ToArray();

        /// <summary>
        /// Plate bending stiffness in kN·mm: D(0.2) = 30·8E6 / (12·0.96) ≈ 2.0833E7, and D(0) =
        /// 2E7.
        /// </summary>
        private static double D(double nu) => 30 * 200.0 * 200 * 200 / (12 * (1 - nu * nu));

        [Fact]
        public void StripClampedAlongOneEdgeDeflectsUnderUniformLoadAsACantilever()
        {
            var input = Strip(0.2);
            input.LoadCases.Add(new LoadCase("q", new Load(-1E-5)));

            var result = Core.Calculate(input);

            Assert.Equal(PlateResultStatus.Ok, result.Status);
            Assert.Equal(32, result.Elements.Count);
            // Cantilever tip deflection per unit width: −1E-5 · 1.6E13 / (8 · 2.0833E7) ≈ −0.96
            // mm, checked to within 5% at every free-edge node.
            double expected = -1E-5 * Math.Pow(L, 4) / (8 * D(0.2));
            Assert.All(FreeEdge(result, 0), w => Assert.InRange(w / expected, 0.95, 1.05));
            var clamped = result.Nodes.Where(n => n.X == 0).ToList();
            // A clamped direction shows up as positive infinite stiffness; the deflection check
            // reads the same load case by its name instead of its index.
            Assert.All(clamped, n => Assert.True(double.IsPositiveInfinity(n.StiffnessMy)));
            Assert.All(clamped, n => Assert.Equal(0, result.GetLoadCaseResult("q").GetNodeResult(n.Id).DisplacementZ));
        }

        [Fact]
        public void LoadCasesStayApartAndALineLoadOnTheFreeEdgeBendsAsItsFormulaSays()
        {
            var input = Strip(0);
            input.LoadCases.Add(new LoadCase("line", new Load(-1E-3, (L, 0), (L, B))));
            input.LoadCases.Add(new LoadCase("area", new Load(-1E-5)));

            var result = Core.Calculate(input);

            // With ν = 0 the strip bends like a beam of stiffness D per unit width: the line case
            // gives −1E-3 · 8E9 / 6E7 ≈ −0.133 mm and the area case −1E-5 · 1.6E13 / 1.6E8 = −1.0
            // mm, each read from its own load case.
            Assert.All(FreeEdge(result, 0), w => Assert.InRange(w / (-1E-3 * Math.Pow(L, 3) / (3 * D(0))), 0.98, 1.02));
            Assert.All(FreeEdge(result, 1), w => Assert.InRange(w / (-1E-5 * Math.Pow(L, 4) / (8 * D(0))), 0.98, 1.02));
        }

        [Fact]
        public void SpringsCarryThePlateAndShowTheirStiffnessOnTheirNodes()
        {
            var input = Plate(0.2, (0, 0), (1000, 0), (1000, 1000), (0, 1000));
            // Each corner gets a direction-3 spring of 10, so the corner node reports StiffnessFz
            // = 10.
            foreach (var corner in input.PlateGeometry.Outline) { input.Springs.Add(new Spring(3, 10, corner)); }
            input.Springs.Add(new Spring(4, 100, (500, 500)) { Angle = Math.PI / 6 });
            // The four corner springs carry the point load −4 together (total stiffness 40), so
            // each corner settles by −4 / 40 = −0.1 mm.
            input.LoadCases.Add(new LoadCase("P", new Load(-4, (500, 500))));

            var result = Core.Calculate(input);

            var node = result.Nodes.Single(n => n.X == 0 && n.Y == 0);
            Assert.Equal(10, node.StiffnessFz);
            Assert.Equal(-0.1, result.GetLoadCaseResult(0).GetNodeResult(node.Id).DisplacementZ, 6);
            var centre = result.Nodes.Single(n => n.X == 500 && n.Y == 500);
            // The centre spring of 100 turned by 30° splits as 100·cos²30° = 75 and 100·sin²30° =
            // 25.
            Assert.Equal(75, centre.StiffnessMx, 6);
            Assert.Equal(25, centre.StiffnessMy, 6);
            Assert.Equal(PlateResultStatus.Ok, result.Status);
        }

        [Fact]
        public void TurnedSpringsClampAStripLyingOffTheAxesLikeAClampedEdge()
        {
            // The strip of the first test, turned by 30°: springs along its edge at (0, 0)-(cos, sin)
            // hold it, the rotational ones about that edge through Angle.
            double a = Math.PI / 6, c = Math.Cos(a), s = Math.Sin(a);
            Func<double, double, (double X, double Y)> at = (u, v) => (u * c - v * s, u * s + v * c);
            var input = Plate(0, at(0, 0), at(B, 0), at(B, L), at(0, L));
            // Stiffnesses far above the strip's (D(0) = 2E7 gives 2E5 and 2E9) make the springs
            // along the edge v = 0 act as a clamp, so the cantilever result of −1.0 mm must hold
            // within 5%.
            input.Springs.Add(new Spring(3, 1E4 * D(0) / 1E6, at(0, 0), at(B, 0)));
            input.Springs.Add(new Spring(4, 1E4 * D(0) / 100, at(0, 0), at(B, 0)) { Angle = a });
            input.LoadCases.Add(new LoadCase("q", new Load(-1E-5)));

            var result = Core.Calculate(input);

            var free = result.Nodes.Where(n => Math.Abs(-n.X * s + n.Y * c - L) < 1).ToList();
            Assert.NotEmpty(free);
            Assert.All(free, n => Assert.InRange(result.GetLoadCaseResult(0).GetNodeResult(n.Id).DisplacementZ / (-1E-5 * Math.Pow(L, 4) / (8 * D(0))), 0.95, 1.05));
        }

        [Fact]
        public void DeflectionPast1000SetsTheWarningStatus()
        {
            var input = Strip(0.2);
            input.LoadCases.Add(new LoadCase("small", new Load(-1E-5)));
            // The huge case's cantilever tip reaches about −2E-2 · 1.6E13 / 1.667E8 ≈ −1920 mm,
            // which sets Warning for the whole result, while the small case still gives its −0.96
            // mm.
            input.LoadCases.Add(new LoadCase("huge", new Load(-2E-2)));

            var result = Core.Calculate(input);

            Assert.Equal(PlateResultStatus.Warning, result.Status);
            Assert.All(FreeEdge(result, 0), w => Assert.InRange(w, -1.1, -0.9));
        }

        [Fact]
        public void PolygonOutlineWithCutOutsIsMeshedAroundThem()
        {
            var input = Plate(0.2, (1000, 1000), (4000, 1000), (4000, 2500), (2200, 3000), (1000, 3000));
            // The hole is given as centre x, centre y and radius.
            input.PlateGeometry.Holes.Add((2000.7, 2000, 400.3));
            input.PlateGeometry.Cutouts.Add(new List<(double X, double Y)> { (3000, 1500), (3600, 1500), (3300, 2000) });
            input.Supports.Add(new Support(Support.Hinged, (4000, 2500), (2200, 3000)));
            input.Supports.Add(new Support(Support.Hinged, (1000, 1000), (4000, 1000)));
            input.LoadCases.Add(new LoadCase("q", new Load(-1E-5)));

            var result = Core.Calculate(input);

            Assert.Equal(PlateResultStatus.Ok, result.Status);
            // Radii 400.29 and 0.01 margins leave room for nodes lying on the hole's rim or on the
            // cut-out's edges.
            Assert.DoesNotContain(result.Nodes, n => Math.Sqrt(Math.Pow(n.X - 2000.7, 2) + Math.Pow(n.Y - 2000, 2)) < 400.29);
            // The triangle's sides rise from (3000, 1500) and (3600, 1500) to the apex (3300,
            // 2000) with slope 500 / 300 = 5/3; nodes strictly inside it fail this test.
            Assert.DoesNotContain(result.Nodes, n => n.Y > 1500.01 && n.Y < 2000 - Math.Abs(n.X - 3300) * 5 / 3 - 0.01);
            // Nodes near the skew edge from (4000, 2500) to (2200, 3000), whose normal is (500,
            // 1800); the bound of 100 is about 0.05 mm from the line. The edge is about 1868 mm
            // long, so roughly 9 nodes at a mesh size of 250.
            var skewEdge = result.Nodes.Where(n => Math.Abs((n.X - 4000) * 500 + (n.Y - 2500) * 1800) < 100).ToList();
            Assert.InRange(skewEdge.Count, 8, 20);
            Assert.All(skewEdge, n => Assert.True(double.IsPositiveInfinity(n.StiffnessFz)));
            var nodes = result.Nodes.ToDictionary(n => n.Id);
            double area = result.Elements.Sum(e =>
            {
                var p = e.NodeIds.Select(id => nodes[id]).ToArray();
                // Shoelace area of each element, which counts positive only for counter-clockwise
                // corner order.
                return Enumerable.Range(0, p.Length).Sum(i => p[i].X * p[(i + 1) % p.Length].Y - p[(i + 1) % p.Length].X * p[i].Y) / 2;
            });
            // The outline is 6E6 − 4.5E5 = 5.55E6 and the cut-out is 1.5E5, leaving 5.4E6; the
            // hole is taken off and ±5E4 allows for the polygonal circle.
            Assert.InRange(area, 5.4E6 - Math.PI * 400.3 * 400.3 - 5E4, 5.4E6 - Math.PI * 400.3 * 400.3 + 5E4);
        }

        [Fact]
        public void BeamAlongTheStripAddsItsBendingStiffness()
        {
            var input = Strip(0);
            // Iy = 300 · 600³ / 12 = 5.4E9 mm⁴.
            double iy = 300.0 * Math.Pow(600, 3) / 12;
            input.Beams.Add(new Beam(300 * 600, iy, 1E9, 1E9, (0, B / 2), (L, B / 2)));
            input.LoadCases.Add(new LoadCase("P", new Load(-1E-2, (L, 0), (L, B))));

            var result = Core.Calculate(input);

            // The tip load −1E-2 · 1000 = −10 kN acts on the plate and the beam together: −10 ·
            // 8E9 / (3 · (2E10 + 1.62E11)) ≈ −0.1465 mm.
            double expected = -1E-2 * B * Math.Pow(L, 3) / (3 * (D(0) * B + 30 * iy));
            var tip = result.Nodes.Single(n => n.X == L && n.Y == B / 2);
            Assert.InRange(result.GetLoadCaseResult(0).GetNodeResult(tip.Id).DisplacementZ / expected, 0.95, 1.05);
        }

        [Fact]
        public void FreePlateOnSubgradeSettlesByLoadOverModulus()
        {
            var input = Plate(0.2, (0, 0), (2000, 0), (2000, 1500), (0, 1500));
            input.Subgrade = 1E-4;
            input.LoadCases.Add(new LoadCase("q", new Load(-1E-5)));

            var result = Core.Calculate(input);

            // A free plate under a uniform load on a uniform subgrade sinks rigidly by −1E-5 /
            // 1E-4 = −0.1 mm at every node.
            Assert.All(result.GetLoadCaseResult(0).NodeResults, r => Assert.Equal(-0.1, r.DisplacementZ, 6));
        }

        [Fact]
        public void CalculateRefusesAnOutlineOfTwoPoints()
        {
            var input = Plate(0.2, (0, 0), (1000, 0));
            input.LoadCases.Add(new LoadCase("q", new Load(-1E-5)));
            Assert.Throws<ArgumentException>(() => Core.Calculate(input));
        }
    }
}
