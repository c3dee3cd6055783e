namespace torronia.FePlate
{
  using torronia.FePlate.Intf;
  using System;
  using System.Collections.Generic;
  using System.Linq;

  public sealed partial class Core
  {
    // Mesh of the plate, relative to (MinX, MinY): grid lines at the outline's, cut-outs' and
    // items' coordinates, refined by HORIZ to the mesh size; the cells are clipped to the outline
    // and the polygon cut-outs at the crossings PRES_HOR and PRES_VER give, and cells cut by a
    // circular cut-out keep the part outside it through PRESJEK and PODJELA. Nodes are numbered
    // along the longer side.
    private sealed unsafe class Mesh
    {
      public readonly List<double> X = new List<double>(), Y = new List<double>(), Cx = new List<double>(), Cy = new List<double>(), Thickness = new List<double>();
      public readonly List<int[]> Elements = new List<int[]>();
      public readonly double Ox, Oy;
      private readonly double h, tol;
      private readonly Dictionary<(long, long), int> keys = new Dictionary<(long, long), int>();
      private readonly List<List<(double X, double Y)>> cutouts;

      public Mesh(PlateInput input, List<IntPtr> owned)
      {
        var g = input.PlateGeometry;
        Ox = g.MinX;
        Oy = g.MinY;
        h = input.MeshSize;
        tol = 1E-3 * h;
        var poly = g.Outline.Select(p => (X: p.X - Ox, Y: p.Y - Oy)).ToList();
        cutouts = g.Cutouts.Select(c => c.Select(p => (X: p.X - Ox, Y: p.Y - Oy)).ToList()).ToList();
        var holes = g.Holes.Select(c => (X: c.X - Ox, Y: c.Y - Oy, c.R)).ToList();
        var items = input.Supports.Cast<PlateItem>().Concat(input.Springs).Concat(input.Beams).Concat(input.LoadCases.SelectMany(l => l.Loads))
          .SelectMany(it => it.Points).Select(p => (X: p.X - Ox, Y: p.Y - Oy)).ToList();
        items.AddRange(cutouts.SelectMany(c => c));
        var xs = Lines(poly.Select(p => p.X).Concat(holes.SelectMany(c => new[] { c.X - c.R, c.X, c.X + c.R })).Concat(items.Select(p => p.X)), poly.Max(p => p.X), owned);
        var ys = Lines(poly.Select(p => p.Y).Concat(holes.SelectMany(c => new[] { c.Y - c.R, c.Y, c.Y + c.R })).Concat(items.Select(p => p.Y)), poly.Max(p => p.Y), owned);
        var hx = ys.Select(c => new List<double>()).ToArray();
        var vy = xs.Select(c => new List<double>()).ToArray();
        var pres = (PunchGrid*)Alloc(owned, sizeof(PunchGrid));
        double* px = &pres->XPunch, py = &pres->YPunch;
        int np = 0, most = cutouts.Select(c => c.Count).Concat(new[] { poly.Count }).Max();
        double* xp = (double*)Alloc(owned, 8L * most + 8), yp = (double*)Alloc(owned, 8L * most + 8);
        double d0 = 0D;
        // Crossings of every grid line with the outline and with each cut-out, one closed ring
        // (first point repeated) at a time in the punch grid.
        foreach (var ring in cutouts.Prepend(poly))
        {
          int n = ring.Count;
          for (int i = 0; i <= n; i++)
          {
            px[i] = ring[i % n].X;
            py[i] = ring[i % n].Y;
          }
          pres->PunchCount = n + 1;
          for (int j = 0; j < ys.Length; j++)
          {
            double yj = ys[j];
            PRES_HOR(&d0, &yj, &d0, &yj, xp, yp, &np, pres);
            hx[j].AddRange(Enumerable.Range(0, np).Select(k => xp[k]));
          }
          for (int i = 0; i < xs.Length; i++)
          {
            double xi = xs[i];
            PRES_VER(&xi, &d0, &xi, &d0, xp, yp, &np, pres);
            vy[i].AddRange(Enumerable.Range(0, np).Select(k => yp[k]));
          }
        }
        foreach (var c in hx.Concat(vy)) { c.Sort(); }
        var sides = cutouts.Prepend(poly).SelectMany(r => r.Select((p, k) => (A: p, B: r[(k + 1) % r.Count]))).ToList();
        var raw = new List<int[]>();
        var rx = new List<double>();
        var ry = new List<double>();
        for (int j = 0; j + 1 < ys.Length; j++)
        {
          for (int i = 0; i + 1 < xs.Length; i++)
          {
            // Walks the cell counter-clockwise through its corners and the crossings strictly
            // within each side, cuts it along every outline or cut-out side that passes through
            // it, and keeps the parts whose centre lies on the plate.
            var cx = new[] { xs[i], xs[i + 1], xs[i + 1], xs[i] };
            var cy = new[] { ys[j], ys[j], ys[j + 1], ys[j + 1] };
            var pts = new List<(double X, double Y)>();
            for (int k = 0; k < 4; k++)
            {
              Add(pts, (cx[k], cy[k]));
              bool hor = k % 2 == 0;
              double lo = hor ? xs[i] : ys[j], hi = hor ? xs[i + 1] : ys[j + 1];
              var on = (hor ? hx[k == 0 ? j : j + 1] : vy[k == 1 ? i + 1 : i]).Where(c => c > lo + tol && c < hi - tol);
              foreach (var c in k < 2 ? on : on.Reverse()) { Add(pts, hor ? (c, cy[k]) : (cx[k], c)); }
            }
            var parts = new List<List<int>> { Enumerable.Range(0, pts.Count).ToList() };
            foreach (var sg in sides.Where(q => Math.Max(q.A.X, q.B.X) > xs[i] && Math.Min(q.A.X, q.B.X) < xs[i + 1] && Math.Max(q.A.Y, q.B.Y) > ys[j] && Math.Min(q.A.Y, q.B.Y) < ys[j + 1]))
            {
              double dx = sg.B.X - sg.A.X, dy = sg.B.Y - sg.A.Y, l = Math.Sqrt(dx * dx + dy * dy);
              var on = Enumerable.Range(0, pts.Count).Where(k => Math.Abs((pts[k].X - sg.A.X) * dy - (pts[k].Y - sg.A.Y) * dx) < tol * l)
                .OrderBy(k => (pts[k].X - sg.A.X) * dx + (pts[k].Y - sg.A.Y) * dy).ToList();
              for (int m = 1; m < on.Count; m++)
              {
                double mx = (pts[on[m - 1]].X + pts[on[m]].X) * 0.5, my = (pts[on[m - 1]].Y + pts[on[m]].Y) * 0.5;
                var part = parts.FirstOrDefault(q => q.Contains(on[m - 1]) && q.Contains(on[m]));
                if (part == null || mx < xs[i] + tol || mx > xs[i + 1] - tol || my < ys[j] + tol || my > ys[j + 1] - tol) { continue; }
                int ia = Math.Min(part.IndexOf(on[m - 1]), part.IndexOf(on[m])), ib = Math.Max(part.IndexOf(on[m - 1]), part.IndexOf(on[m]));
                if (ib - ia < 2 || ia == 0 && ib == part.Count - 1) { continue; }
                parts.Remove(part);
                parts.Add(part.GetRange(ia, ib - ia + 1));
                parts.Add(part.Skip(ib).Concat(part.Take(ia + 1)).ToList());
              }
            }
            foreach (var part in parts)
            {
              var q = part.Select(k => pts[k]).ToList();
              if (q.Count < 3 || !InPlate(poly, q.Average(p => p.X), q.Average(p => p.Y))) { continue; }
              var pieces = new List<List<(double X, double Y)>> { q };
              foreach (var c in holes) { pieces = pieces.SelectMany(p => Cut(p, c)).ToList(); }
              foreach (var p in pieces) { Split(p, raw, rx, ry); }
            }
          }
        }
        // Numbers the nodes along the longer side, so the band stays narrow.
        bool wide = poly.Max(p => p.X) >= poly.Max(p => p.Y);
        var order = Enumerable.Range(0, rx.Count).OrderBy(k => wide ? rx[k] : ry[k]).ThenBy(k => wide ? ry[k] : rx[k]).ToArray();
        var number = new int[order.Length];
        for (int k = 0; k < order.Length; k++)
        {
          number[order[k]] = k + 1;
          X.Add(rx[order[k]]);
          Y.Add(ry[order[k]]);
        }
        foreach (var el in raw)
        {
          Elements.Add(el.Select(k => number[k]).ToArray());
          Cx.Add(el.Average(k => rx[k]));
          Cy.Add(el.Average(k => ry[k]));
          Thickness.Add(input.ThicknessAt == null ? input.Thickness : el.Average(k => input.ThicknessAt(rx[k] + Ox, ry[k] + Oy)));
        }
      }

      private bool InPlate(List<(double X, double Y)> poly, double x, double y) => Inside(poly, x, y) && !cutouts.Any(c => Inside(c, x, y));

      // Nodes at a point (the nearest) or along a line (in order), with the length each stands for.
      public List<int> On(IList<(double X, double Y)> pts, out List<double> share)
      {
        var on = new List<(double T, int N)>();
        share = new List<double>();
        if (pts.Count == 1)
        {
          double bx = pts[0].X - Ox, by = pts[0].Y - Oy;
          on.Add((0D, Enumerable.Range(0, X.Count).OrderBy(k => Math.Pow(X[k] - bx, 2) + Math.Pow(Y[k] - by, 2)).First()));
        }
        else if (pts.Count == 2)
        {
          double ax = pts[0].X - Ox, ay = pts[0].Y - Oy, dx = pts[1].X - pts[0].X, dy = pts[1].Y - pts[0].Y, l = Math.Sqrt(dx * dx + dy * dy);
          for (int k = 0; k < X.Count; k++)
          {
            double t = ((X[k] - ax) * dx + (Y[k] - ay) * dy) / (l * l);
            if (t * l > -tol && t * l < l + tol && Math.Abs((X[k] - ax) * dy - (Y[k] - ay) * dx) / l < tol) { on.Add((t * l, k)); }
          }
          on.Sort();
        }
        for (int k = 0; k < on.Count; k++)
        {
          share.Add(on.Count == 1 ? 1D : (on[Math.Min(k + 1, on.Count - 1)].T - on[Math.Max(k - 1, 0)].T) * 0.5);
        }
        return on.Select(o => o.N + 1).ToList();
      }

      // Sorted, merged coordinates within [0, max], refined by HORIZ so no gap exceeds the mesh size.
      private double[] Lines(IEnumerable<double> v, double max, List<IntPtr> owned)
      {
        var u = new List<double>();
        foreach (var c in v.Where(c => c > -tol && c < max + tol).Select(c => Math.Min(Math.Max(c, 0D), max)).OrderBy(c => c))
        {
          if (u.Count == 0 || c - u[u.Count - 1] > tol) { u.Add(c); }
        }
        int ny = u.Count, nyy = ny;
        double dl = h;
        double* yred = (double*)Alloc(owned, 8L * (2 * ny + (long)(max / h) + 4));
        for (int i = 0; i < ny; i++) { yred[i] = u[i]; }
        HORIZ(&ny, &nyy, yred, &dl);
        return Enumerable.Range(0, nyy).Select(i => yred[i]).ToArray();
      }

      // The part of a piece outside circle c. A four-cornered piece with two cut sides goes through
      // PRESJEK and PODJELA, which keeps the part inside radius r: the corners are handed over
      // inverted in the circle (p·r²/|p|²), which swaps inside and outside. Other pieces are kept
      // whole or dropped by their centre.
      private List<List<(double X, double Y)>> Cut(List<(double X, double Y)> p, (double X, double Y, double R) c)
      {
        var res = new List<List<(double X, double Y)>>();
        double r = c.R;
        var inside = p.Select(q => Math.Pow(q.X - c.X, 2) + Math.Pow(q.Y - c.Y, 2) < c.R * c.R * (1D - 1E-9)).ToArray();
        if (inside.All(b => b)) { return res; }
        int cuts = Enumerable.Range(0, p.Count).Count(k => inside[k] != inside[(k + 1) % p.Count]);
        if (cuts == 2 && p.Count == 4)
        {
          int np = 0, novel = 0;
          int* nlp = stackalloc int[4], imel = stackalloc int[3], ncon = stackalloc int[8];
          double* xn = stackalloc double[2], yn = stackalloc double[2], xx = stackalloc double[5], yy = stackalloc double[5];
          // Side e joins corner references e and e + 1 (1 ≡ 5); corner reference k + 2 is p[k].
          for (int e = 1; e <= 4; e++)
          {
            int a = (e + 2) % 4, b = (e + 3) % 4, nlin = e;
            if (inside[a] == inside[b]) { continue; }
            var q = Cross(p[a], p[b], c);
            double qx = q.X, qy = q.Y;
            PRESJEK(&nlin, nlp, &np, &qx, &qy, xn, yn, imel);
          }
          // r is narrowed to match the classification above, and the centre goes far out.
          r = r * (1D - 1E-9);
          for (int k = 0; k < 4; k++)
          {
            double dx = p[k].X - c.X, dy = p[k].Y - c.Y, f = dx * dx + dy * dy;
            xx[k + 1] = f > 0D ? dx * r * r / f : 1E10 * r;
            yy[k + 1] = f > 0D ? dy * r * r / f : 0D;
          }
          PODJELA(xx, yy, xn, yn, &r, nlp, &np, ncon, &novel, imel);
          for (int gi = 0; gi < novel; gi++)
          {
            var q = new List<(double X, double Y)>();
            for (int k = 0; k < 4; k++)
            {
              int rf = ncon[gi + 2 * k];
              if (rf >= 2 && rf <= 5) { Add(q, p[rf - 2]); }
              else if (rf >= 6) { Add(q, (xn[rf - 6], yn[rf - 6])); }
            }
            if (q.Count > 1 && Near(q[0], q[q.Count - 1])) { q.RemoveAt(q.Count - 1); }
            if (q.Count >= 3) { res.Add(q); }
          }
          return res;
        }
        if (cuts == 0 || Math.Pow(p.Average(q => q.X) - c.X, 2) + Math.Pow(p.Average(q => q.Y) - c.Y, 2) >= r * r) { res.Add(p); }
        return res;
      }

      // Where side a-b crosses circle c, worked out from the lower end so both cells agree.
      private static (double X, double Y) Cross((double X, double Y) a, (double X, double Y) b, (double X, double Y, double R) c)
      {
        if (a.X > b.X || a.X == b.X && a.Y > b.Y)
        {
          var s = a;
          a = b;
          b = s;
        }
        double dx = b.X - a.X, dy = b.Y - a.Y, fx = a.X - c.X, fy = a.Y - c.Y;
        double qa = dx * dx + dy * dy, qb = fx * dx + fy * dy, qc = fx * fx + fy * fy - c.R * c.R;
        // An end on the circle (qc a rounding away from 0) counts as outside, so the near root is taken.
        double t = (-qb + (qc < -1E-9 * c.R * c.R ? 1D : -1D) * Math.Sqrt(Math.Max(qb * qb - qa * qc, 0D))) / qa;
        t = Math.Max(0D, Math.Min(1D, t));
        return (a.X + t * dx, a.Y + t * dy);
      }

      // Counter-clockwise quads fanned from the first corner, a triangle for an odd remainder.
      private void Split(List<(double X, double Y)> p, List<int[]> raw, List<double> rx, List<double> ry)
      {
        if (Area(p) < 0D) { p.Reverse(); }
        for (int k = 1; k + 1 < p.Count;)
        {
          var el = k + 2 < p.Count ? new[] { p[0], p[k], p[k + 1], p[k + 2] } : new[] { p[0], p[k], p[k + 1] };
          k += el.Length - 2;
          if (Area(el) > 1E-9 * h * h) { raw.Add(el.Select(q => Node(q, rx, ry)).ToArray()); }
        }
      }

      private int Node((double X, double Y) q, List<double> rx, List<double> ry)
      {
        var key = ((long)Math.Round(q.X / h * 1E6), (long)Math.Round(q.Y / h * 1E6));
        if (!keys.TryGetValue(key, out int k))
        {
          keys[key] = k = rx.Count;
          rx.Add(q.X);
          ry.Add(q.Y);
        }
        return k;
      }

      private static double Area(IList<(double X, double Y)> p)
      {
        double a = 0D;
        for (int i = 0, j = p.Count - 1; i < p.Count; j = i++) { a += (p[j].X - p[i].X) * (p[j].Y + p[i].Y); }
        return a * 0.5;
      }

      private bool Near((double X, double Y) a, (double X, double Y) b) => Math.Abs(a.X - b.X) <= tol && Math.Abs(a.Y - b.Y) <= tol;

      private void Add(List<(double X, double Y)> p, (double X, double Y) q)
      {
        if (p.Count == 0 || !Near(p[p.Count - 1], q)) { p.Add(q); }
      }
    }
  }
}
