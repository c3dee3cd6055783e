/*
 * Core.Calculate checks the input, then under one global lock points the static work areas at
 * zeroed unmanaged blocks. Run allocates every further array through Alloc into the same owned
 * list, and the finally block clears the statics and frees the whole list. Run passes its arrays
 * between the procedures in a fixed order: supports, springs and loads, then equation numbering,
 * then element forming. Later steps read what earlier ones wrote, such as id, lm_e, s_e and mband,
 * so that order must stay.
 */
namespace torronia.FePlate
{
  using torronia.FePlate.Intf;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.InteropServices;

  // The public entry: meshes the plate, hands supports, springs and loads to GEN_BC, GEN_FED and
  // GEN_LOA, numbers the equations with INPUTJ, forms the elements through SHELL1 and BEAM1,
  // assembles and solves the band and stores the results with PRINTD.
  public sealed partial class Core
  {
    private static readonly object Sync = new object();

    // The procedures share static work areas, so calls run one at a time.
    public static PlateResult Calculate(PlateInput input)
    {
      var g = input.PlateGeometry;
      // `!(MeshSize > 0)` also rejects NaN, and each cut-out is held to the same 3–9998 points as
      // the outline.
      if (g.Cutouts.Prepend(g.Outline).Any(p => p.Count < 3 || p.Count > 9998) || !(input.MeshSize > 0D) || input.LoadCasesCount == 0)
      {
        throw new ArgumentException("A plate needs an outline (and cut-outs) of 3 to 9998 points, a mesh size and a load case.", nameof(input));
      }
      var result = new PlateResult(input);
      var owned = new List<IntPtr>();
      lock (Sync)
      {
        try
        {
          unsafe
          {
            ShapeMatrix = Alloc(owned, 144);
            BeamState = Alloc(owned, 112);
            // In bytes: TEAM's view reaches byte 7016 (sp at 4712 plus 288 doubles). The formula
            // only exceeds that above 48 load cases, e.g. 50 cases give 2408 + 4800 = 7208.
            SlaveConstraintBuffer = Alloc(owned, Math.Max(7016, 2408 + 96 * input.LoadCasesCount));
            ModeFlagPtr = Alloc(owned, 4);
            ElementStressBuffer = Alloc(owned, 112);
            Run(input, result, owned);
          }
        }
        finally
        {
          // Clears the statics before freeing, so no pointer into freed memory outlives the call.
          unsafe { ShapeMatrix = BeamState = SlaveConstraintBuffer = ModeFlagPtr = ElementStressBuffer = null; }
          foreach (var p in owned) { Marshal.FreeHGlobal(p); }
        }
      }
      return result;
    }

    private static unsafe byte* Alloc(List<IntPtr> owned, long bytes)
    {
      // At least 8 bytes so that an empty request still gets a block; the zero fill matters
      // because the procedures and the assembly accumulate with +=.
      var p = Marshal.AllocHGlobal((IntPtr)Math.Max(bytes, 8L));
      owned.Add(p);
      var b = (byte*)p;
      for (long i = 0; i < bytes; i++) { b[i] = 0; }
      return b;
    }

    private static unsafe void Run(PlateInput input, PlateResult result, List<IntPtr> owned)
    {
      var mesh = new Mesh(input, owned);
      int nshell = mesh.Elements.Count, numnp = mesh.X.Count + 1, max0 = numnp, ll = input.LoadCasesCount;
      if (nshell == 0 || numnp > 32767)
      {
        result.Status = PlateResultStatus.Error;
        return;
      }
      var beams = new List<int[]>();
      for (int k = 0; k < input.Beams.Count; k++)
      {
        var on = mesh.On(input.Beams[k].Points, out _);
        // One beam element per consecutive pair of mesh nodes on the beam's path; the third entry
        // is the 1-based property index.
        for (int i = 1; i < on.Count; i++) { beams.Add(new[] { on[i - 1], on[i], k + 1 }); }
      }
      int nbeam = beams.Count, nel = nshell + nbeam;
      float* xc = (float*)Alloc(owned, 4L * numnp), yc = (float*)Alloc(owned, 4L * numnp);
      for (int i = 0; i < numnp - 1; i++)
      {
        xc[i] = (float)mesh.X[i];
        yc[i] = (float)mesh.Y[i];
      }
      short* nrub = (short*)Alloc(owned, 2L * numnp), idmg = (short*)Alloc(owned, 12L * max0), codes = stackalloc short[6];
      foreach (var s in input.Supports)
      {
        for (int i = 0; i < 6; i++) { codes[i] = s.Codes[i]; }
        foreach (int n in mesh.On(s.Points, out _))
        {
          int node = n;
          GEN_BC(&max0, &node, codes, idmg);
          nrub[node - 1] = 1;
        }
      }
      int* nck = (int*)Alloc(owned, 24L * max0);
      double* xck = (double*)Alloc(owned, 48L * max0);
      foreach (var s in input.Springs)
      {
        // localno is 1 only for a turned spring, which also passes the cosine and sine of its
        // angle.
        int dir = s.Direction, localno = s.Angle != 0D ? 1 : 0;
        double calf = Math.Cos(s.Angle), salf = Math.Sin(s.Angle);
        var on = mesh.On(s.Points, out var share);
        for (int i = 0; i < on.Count; i++)
        {
          int node = on[i];
          // A spring is spread over its nodes by their shares, e.g. a share of 0.25 of a stiffness
          // of 100 gives 25.
          double k = s.Stiffness * share[i];
          GEN_FED(&max0, &node, &dir, &k, nck, xck, &localno, &calf, &salf);
        }
      }
      // Point and line loads go to the nodes through GEN_LOA; area loads become element pressures.
      float* opt = (float*)Alloc(owned, 24L * max0 * ll);
      double* sf = (double*)Alloc(owned, 8L * nel * ll);
      int* names = (int*)Alloc(owned, 4L * numnp);
      for (int lcase = 1; lcase <= ll; lcase++)
      {
        foreach (var load in input.GetLoadCase(lcase - 1).Loads)
        {
          int ndir = load.Direction, num = load.Points.Count;
          // No points means the whole plate; three or more points make a polygon whose enclosed
          // element centres, shifted by the mesh offset, take the pressure. The sf index (lcase −
          // 1)·nel + el is the layout the element procedure reads.
          if (num == 0 || num > 2)
          {
            for (int el = 0; el < nshell; el++)
            {
              if (num == 0 || Inside(load.Points, mesh.Cx[el] + mesh.Ox, mesh.Cy[el] + mesh.Oy)) { sf[(lcase - 1) * nel + el] += load.Value; }
            }
            continue;
          }
          double q1 = load.Value, q2 = load.Value;
          var on = mesh.On(load.Points, out var share);
          if (num == 2 && on.Count < 2)
          {
            // A line missing the mesh's nodes loads the node nearest its middle.
            var p = load.Points;
            // q1 becomes the line's total, its mean intensity times its length, e.g. −1E-3 over
            // 1000 mm gives −1 at the midpoint node.
            q1 = (q1 + q2) * 0.5 * Math.Sqrt(Math.Pow(p[1].X - p[0].X, 2) + Math.Pow(p[1].Y - p[0].Y, 2));
            on = mesh.On(new List<(double X, double Y)> { ((p[0].X + p[1].X) * 0.5, (p[0].Y + p[1].Y) * 0.5) }, out share);
          }
          num = on.Count;
          for (int i = 0; i < num; i++) { names[i] = on[i]; }
          for (int ii = 1; ii <= num; ii++)
          {
            // The end nodes of a line of several nodes pass twice their share; a single node
            // passes its share unchanged.
            double dum = share[ii - 1] * (num > 1 && (ii == 1 || ii == num) ? 2D : 1D);
            GEN_LOA(&ii, &num, &max0, names, names + num - 1, names + ii - 1, xc, yc, &dum, &q1, &q2, opt, &lcase, &ndir, names);
          }
        }
      }
      int* id = (int*)Alloc(owned, 24L * numnp);
      double* x = (double*)Alloc(owned, 8L * numnp), y = (double*)Alloc(owned, 8L * numnp), z = (double*)Alloc(owned, 8L * numnp);
      double* xck_g = (double*)Alloc(owned, 96L * numnp);
      int neq = 0;
      INPUTJ(id, x, y, z, xc, yc, nrub, idmg, nck, xck, xck_g, &max0, &numnp, &neq, ref result);
      // Equation numbers go into Int16 arrays such as lm_e, so more than 32767 equations is an
      // error.
      if (neq > 32767)
      {
        result.Status = PlateResultStatus.Error;
        return;
      }
      // Five Int16 per element: corners (or beam ends) and the material or beam property.
      short* ielcon = (short*)Alloc(owned, 10L * nel);
      float* xthick = (float*)Alloc(owned, 4L * nel);
      for (int el = 0; el < nshell; el++)
      {
        var con = mesh.Elements[el];
        for (int i = 0; i < con.Length; i++) { ielcon[el * 5 + i] = (short)con[i]; }
        ielcon[el * 5 + 4] = 1;
        xthick[el] = (float)mesh.Thickness[el];
        result.Elements.Add(new Element(con.Select(n => n.ToString()).ToArray(), mesh.Thickness[el]));
      }
      for (int b = 0; b < nbeam; b++)
      {
        // A beam's ends go to slots 0 and 1 and its property to slot 4; slots 2 and 3 stay zero.
        for (int i = 0; i < 3; i++) { ielcon[(nshell + b) * 5 + (i < 2 ? i : 4)] = (short)beams[b][i]; }
      }
      // numetp is at least 1 so the property arrays exist without beams; mband starts at 0 and is
      // raised by the element procedures.
      int numetp = Math.Max(input.Beams.Count, 1), nummat = 1, nzid = 0, nblock = 1, neqb = neq, mband = 0, iel = 0, n0 = 0;
      double* e = (double*)Alloc(owned, 8L * numetp), gm = (double*)Alloc(owned, 8L * numetp), ak1 = (double*)Alloc(owned, 8L * numetp);
      double* coprop = (double*)Alloc(owned, 48L * numetp), xl = (double*)Alloc(owned, 8L * nbeam + 8);
      for (int k = 0; k < input.Beams.Count; k++)
      {
        var bm = input.Beams[k];
        e[k] = bm.E > 0D ? bm.E : input.E;
        // A missing shear modulus is derived from E, e.g. E = 30 and ν = 0.2 give 12.5.
        gm[k] = bm.G > 0D ? bm.G : e[k] / (2D * (1D + input.Poisson));
        ak1[k] = bm.Subgrade;
        // Six values per property: area at 0, torsion at 3, Iy at 4, Iz at 5; slots 1 and 2 stay
        // zero.
        coprop[k * 6] = bm.A;
        coprop[k * 6 + 3] = bm.J;
        coprop[k * 6 + 4] = bm.Iy;
        coprop[k * 6 + 5] = bm.Iz;
      }
      double em = input.E, nu = input.Poisson, cs = input.Subgrade, dumm = 0D;
      double* rf = (double*)Alloc(owned, 192L * ll);
      short* lrd_e = (short*)Alloc(owned, 2L * nel), nd_e = (short*)Alloc(owned, 2L * nel), ns_e = (short*)Alloc(owned, 2L * nel);
      short* lm_e = (short*)Alloc(owned, 48L * nel);
      double* s_e = (double*)Alloc(owned, 4608L * nel), sa_e = (double*)Alloc(owned, 4608L * nel);
      double* p_e = (double*)Alloc(owned, 192L * nel * ll), sf_e = (double*)Alloc(owned, 192L * nel * ll);
      *(int*)ModeFlagPtr = 0;
      SHELL1(id, x, y, z, e, gm, &cs, rf, sf, &iel, ielcon, lrd_e, nd_e, ns_e, lm_e, s_e, p_e, sa_e, sf_e, xthick, &nu, &em, &dumm, &numnp, &nbeam, &nshell, &nzid, &ll, &numetp, &nummat, &nblock, &neqb, &mband, &n0, &n0, &n0, &n0, &n0, &n0, &neq);
      BEAM1(id, x, y, z, e, gm, ak1, &iel, coprop, xl, rf, sf, ielcon, lrd_e, nd_e, ns_e, lm_e, s_e, p_e, sa_e, sf_e, &nu, &em, &dumm, &numnp, &nbeam, &nshell, &nzid, &ll, &numetp, &nummat, &nblock, &neqb, &mband, &n0, &n0, &n0, &n0, &n0, &n0, &neq);
      mband = Math.Max(mband, 2);
      double* kb = (double*)Alloc(owned, 8L * neq * mband), a = (double*)Alloc(owned, 8L * neq * ll + 8);
      // Band row i holds K(i, i) to K(i, i + mband − 1); a holds neq right-hand sides per load case.
      for (int el = 0; el < nel; el++)
      {
        for (int j = 0; j < nd_e[el]; j++)
        {
          int lj = lm_e[el * 24 + j];
          if (lj <= 0) { continue; }
          // Only the upper band is kept (lk ≥ lj); s_e holds K(j, l) at l·24 + j, and a zero or
          // negative equation number marks a direction without an equation.
          for (int c = 0; c < ll; c++) { a[c * neq + lj - 1] += p_e[(el * ll + c) * 24 + j]; }
          for (int l = 0; l < nd_e[el]; l++)
          {
            int lk = lm_e[el * 24 + l];
            if (lk >= lj) { kb[(lj - 1) * mband + lk - lj] += s_e[el * 576 + l * 24 + j]; }
          }
        }
      }
      for (int n = 0; n < numnp; n++)
      {
        for (int d = 0; d < 6; d++)
        {
          int eq = id[d * numnp + n];
          if (eq < 0) { eq = id[d * numnp - eq - 1]; }
          if (eq <= 0) { continue; }
          // opt is laid out as (load case · 6 + direction) · max0 + node.
          for (int c = 0; c < ll; c++) { a[c * neq + eq - 1] += opt[(c * 6 + d) * max0 + n]; }
        }
        int e4 = id[3 * numnp + n];
        // Adds the spring coupling between a node's fourth and fifth directions, but only when
        // their equations are consecutive, so it falls in band column 1.
        if (e4 > 0 && id[4 * numnp + n] == e4 + 1) { kb[(e4 - 1) * mband + 1] += xck_g[6 * numnp + e4 - 1]; }
      }
      for (int i = 0; i < neq; i++) { kb[i * mband] += xck_g[i]; }
      // On return a holds the displacements, neq per load case.
      Solve(kb, a, neq, mband, ll);
      int nsb = neq, ngnl = 0;
      double* dd = (double*)Alloc(owned, 48L * ll);
      PRINTD(id, dd, a, x, y, z, &neqb, &numnp, &ll, &nblock, &neq, &nsb, &ngnl, &nzid, &mband, ref result);
    }

    // LDLᵀ of the symmetric band with the right-hand sides reduced alongside. A zero pivot (a
    // direction without any stiffness, such as the auxiliary node's) gives 0.
    private static unsafe void Solve(double* k, double* a, int neq, int mb, int ll)
    {
      for (int i = 0; i < neq; i++)
      {
        double* ri = k + (long)i * mb;
        // For example, band rows (4, 2) and (3, ·): f = 0.5 turns the second pivot into 3 − 0.5·2
        // = 2, then back substitution gives x1 = a1/2 and x0 = (a0 − 2·x1)/4.
        if (ri[0] == 0D) { continue; }
        int m = Math.Min(mb, neq - i);
        for (int j = 1; j < m; j++)
        {
          double f = ri[j] / ri[0];
          if (f == 0D) { continue; }
          double* rj = k + (long)(i + j) * mb;
          for (int l = j; l < m; l++) { rj[l - j] -= f * ri[l]; }
          for (int c = 0; c < ll; c++) { a[c * neq + i + j] -= f * a[c * neq + i]; }
        }
      }
      for (int i = neq - 1; i >= 0; i--)
      {
        double* ri = k + (long)i * mb;
        int m = Math.Min(mb, neq - i);
        for (int c = 0; c < ll; c++)
        {
          double v = a[c * neq + i];
          // The upper entries are left unscaled by the pivot, so the whole row is divided by ri[0]
          // afterwards.
          for (int j = 1; j < m; j++) { v -= ri[j] * a[c * neq + i + j]; }
          a[c * neq + i] = ri[0] == 0D ? 0D : v / ri[0];
        }
      }
    }

    // Point in polygon, by the parity of the crossings to its left.
    private static bool Inside(IList<(double X, double Y)> p, double x, double y)
    {
      bool odd = false;
      for (int i = 0, j = p.Count - 1; i < p.Count; j = i++)
      {
        // Only edges that straddle y count, so a shared vertex is counted once and the division
        // never meets equal Y values; the test counts crossings to the right of x.
        if ((p[i].Y > y) != (p[j].Y > y) && x < p[j].X + (y - p[j].Y) * (p[i].X - p[j].X) / (p[i].Y - p[j].Y)) { odd = !odd; }
      }
      return odd;
    }
  }
}
