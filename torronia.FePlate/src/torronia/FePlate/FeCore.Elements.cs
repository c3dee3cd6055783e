namespace torronia.FePlate
{
  using Salford.Fortran;
  using System;

  // The element procedures SHELL1 and BEAM1 forward to. ielcon holds five Int16 per element: the
  // corners 1-4 (fourth 0 for a triangle; a beam's two ends) and the material or property index.
  // sf holds the element loads per load case, nshell + nbeam per case: a shell's pressure along z.
  public sealed partial class Core
  {
    // ========================================================================================================
    // SALFORD PROCEDURE: TPLATE 
    // ========================================================================================================
    [SalfordArgumentInfo("AAAAAAAAAAAAAAAAAAAAAAAAAAAAA")]
    private unsafe static void TPLATE(System.Int32* nshell, System.Int32* nbeam, System.Int32* nummat, System.Int32* id, double* x, double* y, double* z, double* e, double* g, double* c, double* rf, double* sf, System.Int32* iel, System.Int32* numnp, System.Int32* mband, System.Int32* ll, System.Int16* ielcon, System.Int16* lrd_e, System.Int16* nd_e, System.Int16* ns_e, System.Int16* lm_e, double* s_e, double* p_e, double* sa_e, double* sf_e, System.Single* xthick, double* poiss, double* e_module, double* dumm)
    {
      // Flat shell of constant-strain membrane and discrete-Kirchhoff bending triangles: a quad is
      // four triangles about its centre node, condensed out. Subgrade c and pressure are lumped to
      // the triangles' corners. S (24 by 24) is over (ux, uy, uz, θx, θy, θz) of each corner in
      // global axes; the rotation about the normal has no stiffness. No stress rows are kept (ns = 0).
      int el, k, i, j, l, r, d, lc, nen, nt, m, ndif, zero = 0, nd = 24, ndm = 24, ns = 0;
      int n1, n2, n3, nel = *nshell + *nbeam;
      double area2, ar, em, nu, t, db, dm, f, piv, q;
      double* xe = stackalloc double[15];
      double* ye = xe + 5;
      double* ze = xe + 10;
      double* a = stackalloc double[6];
      double* b = a + 3;
      double* pr = stackalloc double[27];
      double* s = stackalloc double[900];
      double* p = stackalloc double[30 * *ll];
      double* kl = stackalloc double[225];
      double* pl = stackalloc double[15 * *ll];
      double* tr = stackalloc double[270];
      double* kt = stackalloc double[270];
      double* gx = stackalloc double[108];
      double* gy = gx + 54;
      double* bb = stackalloc double[27];
      double* cm = stackalloc double[9];
      double* sg = stackalloc double[576];
      int* map = stackalloc int[3];
      int* lm = stackalloc int[24];
      for (el = 1; el <= *nshell; el++)
      {
        *iel = el;
        short* con = ielcon + (el - 1) * 5;
        nen = con[3] != 0 ? 4 : 3;
        m = con[4];
        em = e_module[m - 1];
        nu = poiss[m - 1];
        t = xthick[el - 1];
        for (k = 0; k < nen; k++)
        {
          xe[k] = x[con[k] - 1];
          ye[k] = y[con[k] - 1];
          ze[k] = z[con[k] - 1];
        }
        QDCOS(&nen, xe, ye, ze, (double*)(ShapeMatrix + 72));
        nt = 1;
        if (nen == 4)
        {
          nt = 4;
          xe[4] = (xe[0] + xe[1] + xe[2] + xe[3]) * 0.25;
          ye[4] = (ye[0] + ye[1] + ye[2] + ye[3]) * 0.25;
          ze[4] = (ze[0] + ze[1] + ze[2] + ze[3]) * 0.25;
        }
        for (i = 0; i < 900; i++) { s[i] = 0D; }
        for (i = 0; i < 30 * *ll; i++) { p[i] = 0D; }
        for (k = 0; k < nt; k++)
        {
          // Sub-triangle: corners k and k + 1 and the centre (node 5), or the triangle itself.
          n1 = k + 1;
          n2 = nen == 4 ? (k == 3 ? 1 : k + 2) : 2;
          n3 = nen == 4 ? 5 : 3;
          map[0] = n1 - 1;
          map[1] = n2 - 1;
          map[2] = n3 - 1;
          TDCOS(&n1, &n2, &n3, xe, ye, ze, a, b);
          TRFPRD(&zero, &nen, null, null, null, pr, pr + 9, pr + 18);
          area2 = b[0] * a[1] - b[1] * a[0];
          ar = area2 * 0.5;
          for (i = 0; i < 225; i++) { kl[i] = 0D; }
          for (i = 0; i < 15 * *ll; i++) { pl[i] = 0D; }
          // Membrane: CST, E·t/(1 − ν²) with dL_i/dx = b_i/2A and dL_i/dy = a_i/2A.
          dm = em * t / (1D - nu * nu) * ar / (area2 * area2);
          for (i = 0; i < 3; i++)
          {
            for (j = 0; j < 3; j++)
            {
              kl[(5 * j) * 15 + 5 * i] += dm * (b[i] * b[j] + (1D - nu) * 0.5 * a[i] * a[j]);
              kl[(5 * j + 1) * 15 + 5 * i + 1] += dm * (a[i] * a[j] + (1D - nu) * 0.5 * b[i] * b[j]);
              kl[(5 * j + 1) * 15 + 5 * i] += dm * (nu * b[i] * a[j] + (1D - nu) * 0.5 * a[i] * b[j]);
              kl[(5 * j) * 15 + 5 * i + 1] += dm * (nu * a[i] * b[j] + (1D - nu) * 0.5 * b[i] * a[j]);
            }
          }
          // Bending: slopes (w,x, w,y) = (−θ2, θ1) interpolated quadratically over corners and
          // mid-sides; at a mid-side the tangential slope comes from the cubic w along the side and
          // the normal slope is the mean of the corners'. gx, gy are those slopes (6 points by 9
          // corner values w, θ1, θ2).
          for (i = 0; i < 108; i++) { gx[i] = 0D; }
          for (i = 0; i < 3; i++)
          {
            gx[i * 9 + 3 * i + 2] = -1D;
            gy[i * 9 + 3 * i + 1] = 1D;
            double dx = a[i], dy = -b[i], l2 = dx * dx + dy * dy;
            double mxx = (0.5 * dy * dy - 0.25 * dx * dx) / l2, mxy = -0.75 * dx * dy / l2, myy = (0.5 * dx * dx - 0.25 * dy * dy) / l2;
            for (j = 1; j <= 2; j++)
            {
              r = (i + j) % 3;
              f = j == 1 ? -1.5 : 1.5;
              gx[(3 + i) * 9 + 3 * r] = f * dx / l2;
              gy[(3 + i) * 9 + 3 * r] = f * dy / l2;
              gx[(3 + i) * 9 + 3 * r + 1] = mxy;
              gx[(3 + i) * 9 + 3 * r + 2] = -mxx;
              gy[(3 + i) * 9 + 3 * r + 1] = myy;
              gy[(3 + i) * 9 + 3 * r + 2] = -mxy;
            }
          }
          db = em * t * t * t / (12D * (1D - nu * nu));
          cm[0] = cm[4] = db;
          cm[1] = cm[3] = db * nu;
          cm[8] = db * (1D - nu) * 0.5;
          cm[2] = cm[5] = cm[6] = cm[7] = 0D;
          // Curvatures are linear, so the three mid-side points integrate B'DB exactly.
          for (l = 0; l < 3; l++)
          {
            for (i = 0; i < 27; i++) { bb[i] = 0D; }
            for (i = 0; i < 6; i++)
            {
              // dN/dx, dN/dy at the mid-side opposite corner l (L_l = 0, the others 1/2).
              double dnx, dny, li, lj;
              if (i < 3)
              {
                li = i == l ? 0D : 0.5;
                dnx = (4D * li - 1D) * b[i] / area2;
                dny = (4D * li - 1D) * a[i] / area2;
              }
              else
              {
                n1 = (i - 2) % 3;
                n2 = (i - 1) % 3;
                li = n1 == l ? 0D : 0.5;
                lj = n2 == l ? 0D : 0.5;
                dnx = 4D * (li * b[n2] + lj * b[n1]) / area2;
                dny = 4D * (li * a[n2] + lj * a[n1]) / area2;
              }
              for (d = 0; d < 9; d++)
              {
                bb[d * 3] += dnx * gx[i * 9 + d];
                bb[d * 3 + 1] += dny * gy[i * 9 + d];
                bb[d * 3 + 2] += dny * gx[i * 9 + d] + dnx * gy[i * 9 + d];
              }
            }
            for (i = 0; i < 9; i++)
            {
              for (j = 0; j < 9; j++)
              {
                f = 0D;
                for (r = 0; r < 3; r++)
                {
                  f += bb[i * 3 + r] * (cm[r] * bb[j * 3] + cm[r + 3] * bb[j * 3 + 1] + cm[r + 6] * bb[j * 3 + 2]);
                }
                kl[(5 * (j / 3) + 2 + j % 3) * 15 + 5 * (i / 3) + 2 + i % 3] += f * ar / 3D;
              }
            }
          }
          // Subgrade and pressure: a third of the triangle to each corner's w.
          for (i = 0; i < 3; i++)
          {
            kl[(5 * i + 2) * 15 + 5 * i + 2] += c[m - 1] * ar / 3D;
            for (lc = 0; lc < *ll; lc++)
            {
              q = sf[lc * nel + el - 1];
              pl[lc * 15 + 5 * i + 2] += q * ((double*)ShapeMatrix)[8] * ar / 3D;
            }
          }
          // Local (u1, u2, w, θ1, θ2) per corner from its six node values: rows of pr.
          for (i = 0; i < 270; i++) { tr[i] = 0D; }
          for (i = 0; i < 3; i++)
          {
            for (r = 0; r < 3; r++)
            {
              for (j = 0; j < 3; j++)
              {
                tr[(6 * i + j) * 15 + 5 * i + r] = pr[r * 9 + 3 * i + j];
                if (r < 2) { tr[(6 * i + 3 + j) * 15 + 5 * i + 3 + r] = pr[r * 9 + 3 * i + j]; }
              }
            }
          }
          // kt = kl·tr (15 by 18); S += trᵀ·kt and P += trᵀ·pl at the sub-triangle's nodes.
          for (j = 0; j < 18; j++)
          {
            for (i = 0; i < 15; i++)
            {
              f = 0D;
              for (r = 0; r < 15; r++) { f += kl[r * 15 + i] * tr[j * 15 + r]; }
              kt[j * 15 + i] = f;
            }
          }
          for (i = 0; i < 18; i++)
          {
            n1 = map[i / 6] * 6 + i % 6;
            for (j = 0; j < 18; j++)
            {
              f = 0D;
              for (r = 0; r < 15; r++) { f += tr[i * 15 + r] * kt[j * 15 + r]; }
              s[(map[j / 6] * 6 + j % 6) * 30 + n1] += f;
            }
            for (lc = 0; lc < *ll; lc++)
            {
              f = 0D;
              for (r = 0; r < 15; r++) { f += tr[i * 15 + r] * pl[lc * 15 + r]; }
              p[lc * 30 + n1] += f;
            }
          }
        }
        // Condenses the centre node's six values (24-29) out, one at a time from the last; the
        // rotation about the normal has no stiffness and is skipped.
        f = 0D;
        for (i = 0; i < 24; i++) { f = Math.Max(f, Math.Abs(s[i * 31])); }
        for (k = 29; k >= 24; k--)
        {
          piv = s[k * 31];
          if (!(Math.Abs(piv) > 1E-12 * f)) { continue; }
          for (j = 0; j < k; j++)
          {
            q = s[j * 30 + k] / piv;
            if (q == 0D) { continue; }
            for (i = 0; i < k; i++) { s[j * 30 + i] -= q * s[k * 30 + i]; }
            for (lc = 0; lc < *ll; lc++) { p[lc * 30 + j] -= q * p[lc * 30 + k]; }
          }
        }
        for (j = 0; j < 24; j++)
        {
          for (i = 0; i < 24; i++) { sg[j * 24 + i] = s[j * 30 + i]; }
          for (lc = 0; lc < *ll; lc++) { rf[lc * 24 + j] = p[lc * 30 + j]; }
          // A slaved node shares its master's equation in the same direction.
          k = con[j / 6];
          n1 = k == 0 ? 0 : id[(j % 6) * *numnp + k - 1];
          if (n1 < 0) { n1 = id[(j % 6) * *numnp - n1 - 1]; }
          lm[j] = n1 < 0 ? 0 : n1;
        }
        CALBAN(iel, mband, &ndif, lm, sg, rf, &nd, &ndm, &ns, ll, lrd_e, nd_e, ns_e, lm_e, s_e, p_e);
      }
    }

    // ========================================================================================================
    // END SALFORD PROCEDURE: TPLATE 
    // ========================================================================================================

    // ========================================================================================================
    // SALFORD PROCEDURE: TEAM 
    // ========================================================================================================
    [SalfordArgumentInfo("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA")]
    private unsafe static void TEAM(System.Int32* nbeam, System.Int32* nshell, System.Int32* numetp, System.Int32* nummat, System.Int32* id, double* x, double* y, double* z, double* e, double* g, double* ak1, System.Int32* iel, double* coprop, double* xl, double* rf, double* sf, System.Int32* numnp, System.Int32* mband, System.Int32* ll, System.Int16* ielcon, System.Int16* lrd_e, System.Int16* nd_e, System.Int16* ns_e, System.Int16* lm_e, double* s_e, double* p_e, double* sa_e, double* sf_e, double* poiss, double* e_module, double* dumm)
    {
      // 12-value beam between two nodes with property idx: coprop holds six values per property
      // (area, two unused shear areas, torsion, Iy, Iz) and e, g, ak1 its moduli and subgrade. Local
      // x runs along the beam, local z points at the auxiliary last node (above the plate) and y = z
      // × x. The local stiffness comes from TROTG on a subgrade, else Euler-Bernoulli; SK = TᵀkT and
      // SP = kT (end forces) go into the SLAVE view of SlaveConstraintBuffer, xl gets the length.
      int bm, ni, nj, idx, i, j, r, ndif, ndm = 24;
      double bl, f, ea, gj, k1, k2, k3, k4, alam1, alam2;
      int* lms = (int*)SlaveConstraintBuffer;
      int* ndp = (int*)(SlaveConstraintBuffer + 96);
      int* ns = (int*)(SlaveConstraintBuffer + 100);
      double* sk = (double*)(SlaveConstraintBuffer + 104);
      double* sp = (double*)(SlaveConstraintBuffer + 4712);
      double* kl = stackalloc double[144];
      double* t = stackalloc double[9];
      for (bm = 1; bm <= *nbeam; bm++)
      {
        *iel = *nshell + bm;
        short* con = ielcon + (*iel - 1) * 5;
        ni = con[0];
        nj = con[1];
        idx = con[4];
        t[0] = x[nj - 1] - x[ni - 1];
        t[1] = y[nj - 1] - y[ni - 1];
        t[2] = z[nj - 1] - z[ni - 1];
        bl = Math.Sqrt(t[0] * t[0] + t[1] * t[1] + t[2] * t[2]);
        xl[bm - 1] = bl;
        *((double*)(BeamState + 100)) = bl;
        *((int*)(BeamState + 108)) = idx;
        for (i = 0; i < 3; i++) { t[i] = t[i] / bl; }
        t[6] = x[*numnp - 1] - x[ni - 1];
        t[7] = y[*numnp - 1] - y[ni - 1];
        t[8] = z[*numnp - 1] - z[ni - 1];
        f = t[6] * t[0] + t[7] * t[1] + t[8] * t[2];
        for (i = 6; i < 9; i++) { t[i] = t[i] - f * t[i - 6]; }
        f = Math.Sqrt(t[6] * t[6] + t[7] * t[7] + t[8] * t[8]);
        for (i = 6; i < 9; i++) { t[i] = t[i] / f; }
        t[3] = t[7] * t[2] - t[8] * t[1];
        t[4] = t[8] * t[0] - t[6] * t[2];
        t[5] = t[6] * t[1] - t[7] * t[0];
        for (i = 0; i < 144; i++) { kl[i] = 0D; }
        double* cp = coprop + (idx - 1) * 6;
        if (ak1[idx - 1] > 0D)
        {
          TROTG(e, g, ak1, cp, cp + 1, cp + 2, cp + 3, cp + 4, cp + 5, kl, &alam1, &alam2);
        }
        else
        {
          // Upper triangle, mirrored below; θy = −w' and θz = v' as in TROTG.
          ea = e[idx - 1] * cp[0] / bl;
          gj = g[idx - 1] * cp[3] / bl;
          kl[0] = kl[78] = ea;
          kl[72] = -ea;
          kl[39] = kl[117] = gj;
          kl[111] = -gj;
          for (r = 1; r <= 2; r++)
          {
            // r = 1: v, θz with Iz (values 2, 6, 8, 12); r = 2: w, θy with Iy (3, 5, 9, 11).
            f = r == 1 ? 1D : -1D;
            k1 = e[idx - 1] * cp[r == 1 ? 5 : 4] / (bl * bl * bl);
            k2 = k1 * bl * 6D * f;
            k3 = k1 * bl * bl * 4D;
            k4 = k3 * 0.5;
            k1 = k1 * 12D;
            i = r;
            j = r == 1 ? 5 : 4;
            kl[i * 13] = kl[(i + 6) * 13] = k1;
            kl[(i + 6) * 12 + i] = -k1;
            kl[j * 12 + i] = kl[(j + 6) * 12 + i] = k2;
            kl[(i + 6) * 12 + j] = kl[(j + 6) * 12 + i + 6] = -k2;
            kl[j * 13] = kl[(j + 6) * 13] = k3;
            kl[(j + 6) * 12 + j] = k4;
          }
          for (i = 1; i < 12; i++)
          {
            for (j = 0; j < i; j++) { kl[j * 12 + i] = kl[i * 12 + j]; }
          }
        }
        for (i = 0; i < 576; i++) { sk[i] = 0D; }
        for (i = 0; i < 288; i++) { sp[i] = 0D; }
        for (i = 0; i < 24 * *ll; i++) { rf[i] = 0D; }
        // SP = k·T with T = diag(t, t, t, t), t's rows the local axes; SK = Tᵀ·SP.
        for (j = 0; j < 12; j++)
        {
          for (i = 0; i < 12; i++)
          {
            f = 0D;
            for (r = 0; r < 3; r++) { f += kl[(j / 3 * 3 + r) * 12 + i] * t[r * 3 + j % 3]; }
            sp[j * 12 + i] = f;
          }
        }
        for (j = 0; j < 12; j++)
        {
          for (i = 0; i < 12; i++)
          {
            f = 0D;
            for (r = 0; r < 3; r++) { f += t[r * 3 + i % 3] * sp[j * 12 + i / 3 * 3 + r]; }
            sk[j * 24 + i] = f;
          }
        }
        for (i = 0; i < 6; i++)
        {
          lms[i] = id[i * *numnp + ni - 1];
          lms[i + 6] = id[i * *numnp + nj - 1];
        }
        *ndp = 12;
        *ns = 12;
        for (i = 0; i < 12; i++)
        {
          if (lms[i] >= 0) { continue; }
          SLAVE(x, y, z, id, numnp, &ni, &nj, rf, ll);
          break;
        }
        CALBAN(iel, mband, &ndif, lms, sk, rf, ndp, &ndm, ns, ll, lrd_e, nd_e, ns_e, lm_e, s_e, p_e);
        if (*((int*)ModeFlagPtr) == 1) { continue; }
        for (j = 0; j < *ndp; j++)
        {
          for (i = 0; i < 12; i++) { sa_e[(*iel - 1) * 576 + j * 24 + i] = sp[j * 12 + i]; }
        }
      }
    }

    // ========================================================================================================
    // END SALFORD PROCEDURE: TEAM 
    // ========================================================================================================
  }
}
