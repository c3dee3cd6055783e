namespace torronia.FePlate.Intf
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    // Units: any consistent set; the program uses mm and kN (E in kN/mm², area loads in kN/mm², line
    // loads in kN/mm, springs in kN/mm, or kN/mm per mm along a line). Loads and displacements are
    // positive along the global axes (z up); directions are 1-6 = x, y, z, about x, about y, about z.
    public sealed class PlateInput
    {
        public PlateGeometry PlateGeometry { get; } = new PlateGeometry();

        // Target size of the mesh's cells.
        public double MeshSize { get; set; }

        public double Thickness { get; set; }

        // Thickness at (x, y) when set, e.g. interpolated from the outline nodes; else Thickness.
        public Func<double, double, double> ThicknessAt { get; set; }

        public double E { get; set; }

        public double Poisson { get; set; }

        // Subgrade modulus (force per area per deflection) under the whole plate; 0 for none.
        public double Subgrade { get; set; }

        public List<Support> Supports { get; } = new List<Support>();

        public List<Spring> Springs { get; } = new List<Spring>();

        public List<Beam> Beams { get; } = new List<Beam>();

        public List<LoadCase> LoadCases { get; } = new List<LoadCase>();

        public int LoadCasesCount => LoadCases.Count;

        public LoadCase GetLoadCase(int index) => LoadCases[index];
    }

    // Outline polygon (not repeating its first point), polygon cut-outs and circular cut-outs.
    public sealed class PlateGeometry
    {
        public List<(double X, double Y)> Outline { get; } = new List<(double X, double Y)>();

        public List<List<(double X, double Y)>> Cutouts { get; } = new List<List<(double X, double Y)>>();

        public List<(double X, double Y, double R)> Holes { get; } = new List<(double X, double Y, double R)>();

        public double MinX => Outline.Min(p => p.X);

        public double MinY => Outline.Min(p => p.Y);
    }

    // Something placed on the plate: one point, a line of two points, or (loads only) a polygon
    // region of three or more points; a load with no point covers the whole plate.
    public abstract class PlateItem
    {
        protected PlateItem((double X, double Y)[] points) { Points = points.ToList(); }

        public List<(double X, double Y)> Points { get; }
    }

    // Six fixity codes per node, x, y, z, about x, about y, about z: 0 free, 1 fixed, n > 1 tied to
    // node n of the result.
    public sealed class Support : PlateItem
    {
        public Support(short[] codes, params (double X, double Y)[] points) : base(points) { Codes = codes; }

        public short[] Codes { get; }

        public static short[] Clamped => new short[] { 1, 1, 1, 1, 1, 1 };

        public static short[] Hinged => new short[] { 1, 1, 1, 0, 0, 1 };
    }

    // Spring in one direction; along a line the stiffness is per unit length. A rotational spring
    // (direction 4) about an axis at Angle (radians from x) is shared onto 4 and 5.
    public sealed class Spring : PlateItem
    {
        public Spring(int direction, double stiffness, params (double X, double Y)[] points) : base(points)
        {
            Direction = direction;
            Stiffness = stiffness;
        }

        public int Direction { get; }

        public double Stiffness { get; }

        public double Angle { get; set; }
    }

    // Beam along a line of the mesh: area, torsion constant, bending about the horizontal (Iy) and
    // vertical (Iz) axis, its own subgrade modulus (per length); E and G default to the plate's.
    public sealed class Beam : PlateItem
    {
        public Beam(double a, double iy, double iz, double j, params (double X, double Y)[] points) : base(points)
        {
            A = a;
            Iy = iy;
            Iz = iz;
            J = j;
        }

        public double A { get; }

        public double Iy { get; }

        public double Iz { get; }

        public double J { get; }

        public double E { get; set; }

        public double G { get; set; }

        public double Subgrade { get; set; }
    }

    // Point load (force) or line load (force per length) in Direction, or
    // area load (force per area) along z.
    public sealed class Load : PlateItem
    {
        public Load(double value, params (double X, double Y)[] points) : base(points)
        {
            Value = value;
        }

        public double Value { get; }

        public int Direction { get; set; } = 3;
    }

    public sealed class LoadCase
    {
        public LoadCase(string id, params Load[] loads)
        {
            Id = id;
            Loads = loads.ToList();
        }

        public string Id { get; }

        public List<Load> Loads { get; }
    }
}
