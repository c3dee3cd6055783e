/*
 * Numerical helpers for a plate and shell finite-element solver. They work on raw pointers into
 * 1-based, column-major arrays: every index is written as a value minus 1, and the leading
 * dimension dm+1 comes from a count clamped so that dm is never below -1. Input preparation
 * intersects lines with a polygon, records cut points, splits elements, and scatters supports,
 * loads and springs per node; INPUTJ then creates the nodes and numbers the equations. Element
 * routines build local axes, transformation blocks, beam stiffness, slave-node expansion, band
 * width and stored element matrices, and STRSC, SMJER and PRINTD turn solved displacements into
 * stresses and per-node results. The static byte-pointer fields are shared scratch areas
 * reinterpreted at fixed byte offsets, so order matters: TDCOS fills ShapeMatrix before TRFPRD
 * reads it, and a STRSC call with ntag non-zero reads element data that an earlier call with ntag
 * and nz both zero copied in.
 */
namespace torronia.FePlate
{
  using torronia.FePlate.Intf;
  using Salford.Fortran;
  using System;
  
  
  [DebugGlobalInfo(new byte[] { 3, 0, 0, 0, 0, 0, 0, 0, 80, 76, 65, 84, 69, 84, 89, 80, 69, 83, 33, 84, 80, 76, 79, 67, 65, 0, 0, 0, 0, 0, 80, 76, 65, 84, 69, 84, 89, 80, 69, 83, 33, 84, 65, 78, 75, 69, 82, 76, 79, 65, 68, 0, 0, 0, 0, 0, 80, 76, 65, 84, 69, 84, 89, 80, 69, 83, 33, 84, 80, 82, 69, 83, 0 })]
  public sealed partial class Core
  {
    
    public unsafe static System.Byte* LoadBufferA;
    
    public unsafe static System.Byte* LoadBufferB;
    
    public unsafe static System.Byte* DisplacementBuffer;
    
    public unsafe static System.Byte* StiffnessBuffer;
    
    public unsafe static System.Byte* ForceBuffer;
    
    public unsafe static System.Byte* NodeCountPtr;
    
    public unsafe static System.Byte* ElementCountPtr;
    
    public unsafe static System.Byte* MassBuffer;
    
    public unsafe static System.Byte* ConstraintBuffer;
    
    public unsafe static System.Byte* CoordinateBuffer;
    
    public unsafe static System.Byte* ElementDataBuffer;
    
    public unsafe static System.Byte* ThicknessBuffer;
    
    public unsafe static System.Byte* MaterialBuffer;
    
    // Scratch 3 by 3 matrix stored as nine doubles from offset 0, plus a second nine-double block
    // from byte offset 72. TDCOS writes the first block and reads entries of the second; TRFPRD
    // reads both.
    public unsafe static System.Byte* ShapeMatrix;
    
    public unsafe static System.Byte* TransformBuffer;
    
    // Read by TROTG. The Int32 at byte offset 108 is a 1-based index into the e, g and ak1 arrays,
    // and the double at offset 100 is the member length used in every stiffness term.
    public unsafe static System.Byte* BeamState;
    
    public unsafe static System.Byte* PressureBuffer;
    
    public unsafe static System.Byte* ContactBuffer;
    
    public unsafe static System.Byte* WorkBufferF;
    
    // Element scratch area used by SLAVE and STRSC, which lay out the same bytes differently.
    // SLAVE reads Int32 equation numbers from offset 0, the column count at 96, a row count at
    // 100, a 24 by 24 matrix at 104 (576 doubles, ending at 4712) and a 12-row matrix at 4712.
    // STRSC writes Int32 counts at 0 and 4, equation numbers from 8, and 12-row matrices at 104
    // and 2408.
    public unsafe static System.Byte* SlaveConstraintBuffer;
    
    // CALBAN reads this as an Int32. When it equals 1, only the band width is measured and nothing
    // is stored for the element.
    public unsafe static System.Byte* ModeFlagPtr;
    
    public unsafe static System.Byte* WorkBufferI;
    
    // STRSC reads an Int32 load-case number at byte offset 8 and writes stress components as
    // doubles from offset 16.
    public unsafe static System.Byte* ElementStressBuffer;
    
    public unsafe static System.Byte* WorkBufferK;
    
    private static System.Int32[] IntegerWork;
    
    private static System.String TextWork;
    
    // ========================================================================================================
    // SALFORD PROCEDURE: RAV 
    // ========================================================================================================
    [SalfordArgumentInfo("AAAAAA")]
    private unsafe static void RAV(double* x, double* y, double* z, double* xx, double* yy, double* zz)
    {
      // Evaluates at (xx, yy) the height of the plane through the three points (x[i], y[i], z[i]),
      // as z0 + ((yy - y0)B - (xx - x0)A)/C. For points (0,0,0), (1,0,1) and (0,1,2) the code
      // gives A = -1, B = 2 and C = 1, so at (1,1) zz = 2 + 1 = 3, which matches the plane z = x +
      // 2y.
      System.Double A;
      System.Double B;
      System.Double C;
      // A, B and C come from the edges p1 - p0 and p2 - p0. A and C are the x and z components of
      // their cross product, and B is its y component with the sign reversed.
      A = (*(z + 2) - *z) * (*(y + 1) - *y) - (*(z + 1) - *z) * (*(y + 2) - *y);
      B = (*(z + 2) - *z) * (*(x + 1) - *x) - (*(z + 1) - *z) * (*(x + 2) - *x);
      // C is zero when the three points are collinear in plan, and the division that follows then
      // yields an infinite or NaN height.
      C = (*(y + 2) - *y) * (*(x + 1) - *x) - (*(y + 1) - *y) * (*(x + 2) - *x);
      *zz = 1D / C * ((*yy - *y) * B - (*xx - *x) * A) + *z;
      // Negative heights are raised to zero here. A NaN also fails the test and becomes zero.
      if (*zz >= 0D) { return; }
      *zz = 0D;
    }
    
    // ========================================================================================================
    // END SALFORD PROCEDURE: RAV 
    // ========================================================================================================
    
    // ========================================================================================================
    // SALFORD PROCEDURE: RAV1 
    // ========================================================================================================
    [SalfordArgumentInfo("AAAAAA")]
    private unsafe static void RAV1(double* x, double* y, double* z, double* xx, double* yy, double* zz)
    {
      // Same plane interpolation as RAV, but the computed height is returned unchanged, whether
      // negative or NaN.
      System.Double A;
      System.Double B;
      System.Double C;
      A = (*(z + 2) - *z) * (*(y + 1) - *y) - (*(z + 1) - *z) * (*(y + 2) - *y);
      B = (*(z + 2) - *z) * (*(x + 1) - *x) - (*(z + 1) - *z) * (*(x + 2) - *x);
      C = (*(y + 2) - *y) * (*(x + 1) - *x) - (*(y + 1) - *y) * (*(x + 2) - *x);
      *zz = 1D / C * ((*yy - *y) * B - (*xx - *x) * A) + *z;
    }
    
    // ========================================================================================================
    // END SALFORD PROCEDURE: RAV1 
    // ========================================================================================================
    
    // ========================================================================================================
    // SALFORD PROCEDURE: PRES_HOR 
    // ========================================================================================================
    [SalfordArgumentInfo("AAAAAAAA")]
    private unsafe static void PRES_HOR(double* xa, double* ya, double* xb, double* yb, double* xpres, double* ypres, System.Int32* npre, PunchGrid* pres)
    {
      // Finds where the horizontal line y = ya crosses the polyline of pres vertices, testing each
      // segment from vertex s2-1 to s2. The crossing points are returned in xpres and ypres,
      // sorted by x, with their count in npre.
      System.Int32 max_pres;
      System.Double eps;
      System.Int32 i;
      System.Int32 i1;
      System.Int32 s2;
      System.Int32 s3;
      System.Double x1;
      System.Double x2;
      System.Double y1;
      System.Double y2;
      System.Int32 opcija;
      System.Double k;
      System.Double r;
      System.Double* px;
      System.Double* py;
      System.Boolean swapped;
      // eps is the tolerance for treating a segment as vertical (|dx| <= eps) or as horizontal
      // (|slope| < eps).
      eps = 0.00001D;
      px = &pres->XPunch;
      // pres holds 9999 doubles of x from XPunch, as many of y from YPunch, and the vertex count.
      py = &pres->YPunch;
      max_pres = pres->PunchCount;
      // With PunchCount vertices the loop checks PunchCount - 1 segments, from vertex 0 to 1 up to
      // the last one; no segment joins the last vertex back to the first.
      i1 = max_pres + -1;
      *npre = 0;
      i = i1;
      s2 = 1;
      for (; i >= s2; s2 = s2 + 1)
      {
        x2 = px[s2];
        x1 = px[s2 - 1];
        y2 = py[s2];
        y1 = py[s2 - 1];
        // opcija selects the case: 0 for a vertical segment, 1 for a horizontal one, 2 for a
        // sloped one. A horizontal segment adds no point in this routine.
        opcija = 2;
        if (System.Math.Abs(x2 - x1) <= eps)
        {
          r = 1E+20D;
          opcija = 0;
        }
        else
        {
          r = (y2 - y1) / (x2 - x1);
          if (System.Math.Abs(r) < eps) { opcija = 1; }
        }
        if (opcija == 0)
        {
          k = *ya;
          // k is accepted when it lies between y1 and y2 inclusive, in either order, so rising and
          // falling segments both count. Because segment ends are included, a vertex lying on the
          // line is reported once by each segment that meets it.
          if (!(k < y1) && (k <= y2) || !(k > y1) && !(k < y2))
          {
            *npre = *npre + 1;
            xpres[*npre - 1] = x1;
            ypres[*npre - 1] = *ya;
          }
        }
        else if (opcija == 2)
        {
          // Solves y = ya on the segment's line for x. For a segment from (0,0) to (2,4), r = 2
          // and ya = 1 give k = 0.5, which lies in [0, 2] and is stored as (0.5, 1).
          k = (*ya - y1) / r + x1;
          if (!(k < x1) && (k <= x2) || !(k > x1) && !(k < x2))
          {
            *npre = *npre + 1;
            xpres[*npre - 1] = k;
            ypres[*npre - 1] = *ya;
          }
        }
      }
      // With no crossing, the output arrays are left untouched.
      if (*npre == 0) { return; }
      // Bubble sort on x only; ypres needs no reordering because every stored y equals ya. After
      // each swap the scan restarts from the first pair, and the loop ends after a full pass with
      // no swap.
      swapped = true;
      while (swapped)
      {
        swapped = false;
        s2 = *npre + -1;
        s3 = 1;
        for (; s2 >= s3; s3 = s3 + 1)
        {
          if (xpres[s3 - 1] <= xpres[s3]) { continue; }
          k = xpres[s3 - 1];
          xpres[s3 - 1] = xpres[s3];
          xpres[s3] = k;
          swapped = true;
          break;
        }
      }
    }
    
    // ========================================================================================================
    // END SALFORD PROCEDURE: PRES_HOR 
    // ========================================================================================================
    
    // ========================================================================================================
    // SALFORD PROCEDURE: PRES_VER 
    // ========================================================================================================
    [SalfordArgumentInfo("AAAAAAAA")]
    private unsafe static void PRES_VER(double* xa, double* ya, double* xb, double* yb, double* xpres, double* ypres, System.Int32* npre, PunchGrid* pres)
    {
      // Mirror of PRES_HOR for the vertical line x = xa. Each segment crossing gives a point (xa,
      // y), and the points are returned sorted by y.
      System.Int32 max_pres;
      System.Double eps;
      System.Int32 i;
      System.Int32 i1;
      System.Int32 s2;
      System.Int32 s3;
      System.Double x1;
      System.Double x2;
      System.Double y1;
      System.Double y2;
      System.Int32 opcija;
      System.Double k;
      System.Double r;
      System.Double* px;
      System.Double* py;
      System.Boolean swapped;
      eps = 0.00001D;
      px = &pres->XPunch;
      py = &pres->YPunch;
      max_pres = pres->PunchCount;
      i1 = max_pres + -1;
      *npre = 0;
      i = i1;
      s2 = 1;
      for (; i >= s2; s2 = s2 + 1)
      {
        x2 = px[s2];
        x1 = px[s2 - 1];
        y2 = py[s2];
        y1 = py[s2 - 1];
        opcija = 2;
        if (System.Math.Abs(x2 - x1) <= eps)
        {
          r = 1E+20D;
          opcija = 0;
        }
        else
        {
          r = (y2 - y1) / (x2 - x1);
          if (System.Math.Abs(r) < eps) { opcija = 1; }
        }
        // Here vertical segments (opcija 0) add nothing. A horizontal segment whose x range holds
        // xa gives (xa, y1), and a sloped one gives y from its slope.
        if (opcija == 1)
        {
          k = *xa;
          if (!(k < x1) && (k <= x2) || !(k > x1) && !(k < x2))
          {
            *npre = *npre + 1;
            xpres[*npre - 1] = *xa;
            ypres[*npre - 1] = y1;
          }
        }
        else if (opcija == 2)
        {
          // y on the segment's line at x = xa. For a segment from (0,0) to (2,4) and xa = 0.5 this
          // gives k = 2, which lies inside [0, 4].
          k = (*xa - x1) * r + y1;
          if (!(k < y1) && (k <= y2) || !(k > y1) && !(k < y2))
          {
            *npre = *npre + 1;
            xpres[*npre - 1] = *xa;
            ypres[*npre - 1] = k;
          }
        }
      }
      if (*npre == 0) { return; }
      // Sorts by y with the same restart-after-swap bubble sort; xpres needs no reordering since
      // every entry equals xa.
      swapped = true;
      while (swapped)
      {
        swapped = false;
        s2 = *npre + -1;
        s3 = 1;
        for (; s2 >= s3; s3 = s3 + 1)
        {
          if (ypres[s3 - 1] <= ypres[s3]) { continue; }
          k = ypres[s3 - 1];
          ypres[s3 - 1] = ypres[s3];
          ypres[s3] = k;
          swapped = true;
          break;
        }
      }
    }
    
    // ========================================================================================================
    // END SALFORD PROCEDURE: PRES_VER 
    // ========================================================================================================
    
    // ========================================================================================================
    // SALFORD PROCEDURE: PRESJEK 
    // ========================================================================================================
    [SalfordArgumentInfo("AAAAAAAA")]
    private unsafe static void PRESJEK(System.Int32* nlin, System.Int32* nlp, System.Int32* np, double* xp, double* yp, double* xn, double* yn, System.Int32* imel)
    {
      // Marks line nlin as cut in nlp before the count check, so the mark is set even when the
      // point itself is dropped.
      nlp[*nlin - 1] = *nlin;
      *np = *np + 1;
      // Keeps at most two cut points. A third call leaves np at 2 and returns without storing its
      // point.
      if (*np > 2)
      {
        *np = *np + -1;
        return;
      }
      // imel records which line each kept point lies on; PODJELA compares these line numbers.
      imel[*np - 1] = *nlin;
      xn[*np - 1] = *xp;
      yn[*np - 1] = *yp;
    }
    
    // ========================================================================================================
    // END SALFORD PROCEDURE: PRESJEK 
    // ========================================================================================================
    
    // ========================================================================================================
    // SALFORD PROCEDURE: PODJELA 
    // ========================================================================================================
    [SalfordArgumentInfo("AAAAAAAAAA")]
    private unsafe static void PODJELA(double* xx, double* yy, double* xn, double* yn, double* r, System.Int32* nlp, System.Int32* np, System.Int32* ncon, System.Int32* novel, System.Int32* imel)
    {
      // Splits an element cut by a line into connectivity groups in ncon. Entries 0, 2, 4, 6 form
      // the first group and 1, 3, 5, 7 the second; novel returns how many groups are filled. Corner
      // references stay in 2 to 5, and 6 and 7 are the two cut points.
      System.Int32 i;
      System.Int32 i1;
      System.Int32 ip;
      System.Int32 j;
      System.Int32 opcija;
      System.Int32 ipol;
      System.Double rmin;
      System.Int32 k;
      System.Boolean found;
      opcija = 0;
      ipol = 0;
      // Classifies the cut from the line numbers of consecutive cut points: a difference of 1 or 3
      // sets opcija 1, and a difference of 2 sets opcija 2. With fewer than two points the loop
      // does not run, opcija stays 0, and the else branch below handles it like opcija 2.
      i = *np + -1;
      i1 = 1;
      for (; i >= i1; i1 = i1 + 1)
      {
        if ((imel[i1] - imel[i1 - 1] == 1) || (imel[i1] - imel[i1 - 1] == 3))
        {
          opcija = 1;
          continue;
        }
        if (imel[i1] - imel[i1 - 1] == 2)
        {
          opcija = 2;
          continue;
        }
        continue;
      }
      // The search takes the first cut line in nlp order and the next cut line after it. ipol is a
      // corner number chosen from that pair, and ip records which rule chose it: a difference of 1
      // gives ipol = i1 + 1, and 3 gives ipol = j + 1. found is set on the first valid pair even
      // when neither difference matches, which leaves ipol as it was.
      ip = 0;
      found = false;
      if (opcija == 1)
      {
        i1 = 1;
        for (; i1 <= 4; i1 = i1 + 1)
        {
          j = 1;
          for (; j <= 4; j = j + 1)
          {
            if ((j == i1) || (nlp[i1 - 1] <= 0) || (nlp[j - 1] <= 0)) { continue; }
            if (nlp[j - 1] - nlp[i1 - 1] == 1)
            {
              ipol = i1 + 1;
              ip = 1;
            }
            else if (nlp[j - 1] - nlp[i1 - 1] == 3)
            {
              ipol = j + 1;
              ip = 2;
            }
            found = true;
            break;
          }
          if (found) { break; }
        }
        // rmin is the distance of corner ipol from the origin of xx and yy. Comparing it with r
        // picks the split pattern below.
        rmin = System.Math.Sqrt(yy[ipol - 1] * yy[ipol - 1] + xx[ipol - 1] * xx[ipol - 1]);
        if (*r < rmin)
        {
          *novel = 2;
          // Worked case ipol = 3, ip = 1: the first group becomes 4, 5, 6, 7 and the second 5, 2,
          // 6, 0, since 3 + 3 = 6 is above 5 and wraps to 2.
          k = ipol;
          if (ip == 1)
          {
            *ncon = k + 1;
            if ((k + 1) > 5)
            {
              *ncon = (k + 1) + -4;
            }
            ncon[2] = k + 2;
            if ((k + 2) > 5)
            {
              ncon[2] = (k + 2) + -4;
            }
            ncon[4] = 6;
            ncon[6] = 7;
            ncon[1] = k + 2;
            if ((k + 2) > 5)
            {
              ncon[1] = (k + 2) + -4;
            }
            ncon[3] = k + 3;
            if ((k + 3) > 5)
            {
              ncon[3] = (k + 3) + -4;
            }
            ncon[5] = 6;
            // The 0 in entry 7 leaves the second group with three references.
            ncon[7] = 0;
          }
          else
          {
            *ncon = k + 2;
            if ((k + 2) > 5)
            {
              *ncon = (k + 2) + -4;
            }
            ncon[2] = k + 3;
            if ((k + 3) > 5)
            {
              ncon[2] = (k + 3) + -4;
            }
            // With ipol = 3 here the groups are 5, 2, 7, 6 and 4, 5, 6, 0. The first group lists
            // cut point 7 before 6, the reverse of the ip = 1 order.
            ncon[4] = 7;
            ncon[6] = 6;
            ncon[1] = k + 1;
            if ((k + 1) > 5)
            {
              ncon[1] = (k + 1) + -4;
            }
            ncon[3] = k + 2;
            if ((k + 2) > 5)
            {
              ncon[3] = (k + 2) + -4;
            }
            ncon[5] = 6;
            ncon[7] = 0;
          }
        }
        else
        {
          *novel = 1;
          *ncon = 6;
          // When r is not below rmin only one group is made: cut point 6, corner ipol, cut point
          // 7, and 0 in entry 6.
          ncon[2] = ipol;
          ncon[4] = 7;
          ncon[6] = 0;
        }
      }
      else
      {
        // Opposite-line case. ipol is set only when the first valid pair differs by exactly 2;
        // otherwise found still ends the search and ipol keeps its earlier value.
        i1 = 1;
        for (; i1 <= 4; i1 = i1 + 1)
        {
          j = 1;
          for (; j <= 4; j = j + 1)
          {
            if ((j == i1) || (nlp[i1 - 1] <= 0) || (nlp[j - 1] <= 0)) { continue; }
            if (nlp[j - 1] - nlp[i1 - 1] == 2)
            {
              ipol = i1 + 1;
            }
            found = true;
            break;
          }
          if (found) { break; }
        }
        rmin = System.Math.Sqrt(yy[ipol - 1] * yy[ipol - 1] + xx[ipol - 1] * xx[ipol - 1]);
        if (*r < rmin)
        {
          *novel = 1;
          // For ipol = 2 this gives the group 6, 7, 4, 5; for ipol = 4 the wrap gives 6, 7, 2, 3.
          k = ipol;
          *ncon = 6;
          ncon[2] = 7;
          if ((k + 2) > 5)
          {
            ncon[4] = (k + 2) + -4;
            ncon[6] = (k + 3) + -4;
          }
          else
          {
            ncon[4] = k + 2;
            if ((k + 3) > 5)
            {
              ncon[6] = (k + 3) + -4;
            }
            else
            {
              ncon[6] = k + 3;
            }
          }
        }
        else
        {
          *novel = 1;
          // Other side: the group is cut point 6, corners ipol and ipol + 1 (wrapped), then cut
          // point 7. For ipol = 5 that is 6, 5, 2, 7.
          k = ipol;
          *ncon = 6;
          ncon[2] = k;
          if ((k + 1) > 5)
          {
            ncon[4] = (k + 1) + -4;
          }
          else
          {
            ncon[4] = k + 1;
          }
          ncon[6] = 7;
        }
      }
    }
    
    // ========================================================================================================
    // END SALFORD PROCEDURE: PODJELA 
    // ========================================================================================================
    
    // ========================================================================================================
    // SALFORD PROCEDURE: GEN_BC 
    // ========================================================================================================
    [SalfordArgumentInfo("AAAA")]
    private unsafe static void GEN_BC(System.Int32* max0, System.Int32* iprvi, System.Int16* idmg_s, System.Int16* idmg)
    {
      System.Int32 dm;
      // idmg is column-major with max0 rows and six columns, one per degree of freedom, and the
      // six codes in idmg_s go into row iprvi. With max0 = 100 and iprvi = 7 the writes land at
      // elements 6, 106, 206, 306, 406 and 506.
      dm = *max0 + -1;
      // If max0 is zero or negative, dm becomes -1, the column stride collapses to zero, and all
      // six writes hit the same element.
      if (dm < 0) { dm = -1; }
      idmg[*iprvi - 1] = *idmg_s;
      idmg[(dm + 1) + *iprvi - 1] = idmg_s[1];
      idmg[(dm + 1) * 2 + *iprvi - 1] = idmg_s[2];
      idmg[(dm + 1) * 3 + *iprvi - 1] = idmg_s[3];
      idmg[(dm + 1) * 4 + *iprvi - 1] = idmg_s[4];
      idmg[(dm + 1) * 5 + *iprvi - 1] = idmg_s[5];
    }
    
    // ========================================================================================================
    // END SALFORD PROCEDURE: GEN_BC 
    // ========================================================================================================
    
    // ========================================================================================================
    // SALFORD PROCEDURE: GEN_LOA 
    // ========================================================================================================
    [SalfordArgumentInfo("AAAAAAAAAAAAAAA")]
    private unsafe static void GEN_LOA(System.Int32* ii, System.Int32* num_nl, System.Int32* max0, System.Int32* ip, System.Int32* ik, System.Int32* iprvi, System.Single* xc, System.Single* yc, double* dum, double* opt_s1, double* opt_s2, System.Single* opt, System.Int32* lcase, System.Int32* ndir, System.Int32* names)
    {
      // Adds one node's share of a load into opt, a single-precision array indexed by node iprvi,
      // direction ndir (1 to 6) and load case lcase, with max0 rows and six directions per load
      // case. The 1-based index is max0*6*(lcase-1) + max0*(ndir-1) + iprvi. For max0 = 50, lcase
      // = 2, ndir = 3 and iprvi = 4 that is 300 + 100 + 4 = 404.
      System.Int32 dm;
      System.Double eps;
      System.Int32 k;
      System.Int32 i2;
      System.Int32 i3;
      System.Int32 i4;
      System.Int32 i5;
      System.Int32 i6;
      System.Int32 i7;
      System.Int32 i8;
      System.Int32 i9;
      System.Int32 i10;
      System.Int32 i11;
      System.Double s1;
      System.Double s2;
      System.Double s3;
      System.Double s4;
      System.Double s5;
      System.Double s6;
      System.Double s7;
      dm = *max0 + -1;
      if (dm < 0) { dm = -1; }
      // eps is 0.01 as a single-precision literal widened to double; load end values closer than
      // this count as equal.
      eps = 0.009999999776482582D;
      // A direction of 0 means no load is added.
      if (*ndir != 0)
      {
        // The branches are tried in order. ik equal to ip adds opt_s1 without the dum factor.
        // Otherwise the first node on the line (ii = 1) and the last (ii = num_nl) take half of
        // dum times their end value, and only interior nodes reach the equal-ends and
        // interpolation cases.
        if (*ik == *ip)
        {
          k = dm + 1;
          i2 = k * (*lcase + -1) * 6 + k * (*ndir + -1) + *iprvi;
          opt[i2 - 1] = (System.Single)(opt[i2 - 1] + *opt_s1);
        }
        else if (*ii == 1)
        {
          k = *lcase + -1;
          i3 = dm + 1;
          i4 = k * i3 * 6 + (*ndir + -1) * i3 + *iprvi;
          opt[i4 - 1] = (System.Single)(*dum * *opt_s1 * 0.5D + opt[i4 - 1]);
        }
        else if (*num_nl == *ii)
        {
          k = *lcase + -1;
          i5 = dm + 1;
          i6 = k * i5 * 6 + (*ndir + -1) * i5 + *iprvi;
          opt[i6 - 1] = (System.Single)(*dum * *opt_s2 * 0.5D + opt[i6 - 1]);
        }
        else if (System.Math.Abs(*opt_s1 - *opt_s2) < eps)
        {
          k = *lcase + -1;
          i7 = dm + 1;
          i8 = k * i7 * 6 + (*ndir + -1) * i7 + *iprvi;
          opt[i8 - 1] = (System.Single)(opt[i8 - 1] + *dum * *opt_s1);
        }
        else
        {
          // Linear interpolation along the line. The straight distance from the first node
          // names[0] to this node, over the distance from names[0] to the last node
          // names[num_nl-1], scales opt_s2 - opt_s1. With ends 10 and 20 and the node 3 units
          // along a 6-unit line, s1 = 15 and dum*15 is added.
          s4 = xc[*iprvi - 1] - xc[*names - 1];
          s5 = yc[*iprvi - 1] - yc[*names - 1];
          s6 = System.Math.Sqrt(s5 * s5 + s4 * s4);
          s2 = xc[names[*num_nl - 1] - 1] - xc[*names - 1];
          s3 = yc[names[*num_nl - 1] - 1] - yc[*names - 1];
          s7 = System.Math.Sqrt(s3 * s3 + s2 * s2);
          s1 = (*opt_s2 - *opt_s1) * s6 / s7 + *opt_s1;
          i9 = *lcase + -1;
          i10 = dm + 1;
          i11 = i9 * i10 * 6 + (*ndir + -1) * i10 + *iprvi;
          opt[i11 - 1] = (System.Single)(opt[i11 - 1] + *dum * s1);
        }
      }
    }
    
    // ========================================================================================================
    // END SALFORD PROCEDURE: GEN_LOA 
    // ========================================================================================================
    
    // ========================================================================================================
    // SALFORD PROCEDURE: GEN_FED 
    // ========================================================================================================
    [SalfordArgumentInfo("AAAAAAAAA")]
    private unsafe static void GEN_FED(System.Int32* max0, System.Int32* iprvi, System.Int32* ncdir_l, double* xck_l, System.Int32* nck, double* xck, System.Int32* localno, double* calf, double* salf)
    {
      // Accumulates a spring value xck_l into xck for node iprvi and direction ncdir_l. xck and
      // nck are column-major with max0 rows and one column per direction. The node is marked in
      // nck by storing iprvi in each column written, and repeated calls for the same node and
      // direction add up.
      System.Int32 dm;
      System.Int32 i1;
      System.Int32 i2;
      System.Int32 i3;
      dm = *max0 + -1;
      if (dm < 0) { dm = -1; }
      // With localno 0 or a direction of 3 or less, the whole spring goes into its own column.
      if ((*localno == 0) || (*ncdir_l <= 3))
      {
        nck[(dm + 1) * (*ncdir_l + -1) + *iprvi - 1] = *iprvi;
        i1 = (dm + 1) * (*ncdir_l + -1) + *iprvi;
        xck[i1 - 1] = xck[i1 - 1] + *xck_l;
      }
      else
      {
        // Otherwise the value is split by an angle: cos² times it goes into column ncdir_l, sin²
        // times it into column ncdir_l + 1, and cos·sin times it into column 1 of the node's row.
        // INPUTJ later reads column 1 while numbering direction 4 and copies a non-zero value into
        // the second part of xck_g.
        nck[(*ncdir_l + -1) * (dm + 1) + *iprvi - 1] = *iprvi;
        nck[(dm + 1) * (*ncdir_l + 0) + *iprvi - 1] = *iprvi;
        i2 = (dm + 1) * (*ncdir_l + -1) + *iprvi;
        xck[i2 - 1] = *calf * *calf * *xck_l + xck[i2 - 1];
        i3 = (dm + 1) * (*ncdir_l + 0) + *iprvi;
        xck[i3 - 1] = *salf * *salf * *xck_l + xck[i3 - 1];
        xck[*iprvi - 1] = *calf * *salf * *xck_l + xck[*iprvi - 1];
      }
    }
    
    // ========================================================================================================
    // END SALFORD PROCEDURE: GEN_FED 
    // ========================================================================================================
    
    // ========================================================================================================
    // SALFORD PROCEDURE: PRINTD 
    // ========================================================================================================
    [SalfordArgumentInfo("AAAAAAAAAAAAAAAA")]
    private unsafe static void PRINTD(System.Int32* id, double* d, double* a, double* x, double* y, double* z, System.Int32* neqb, System.Int32* numnp, System.Int32* ll, System.Int32* nblock, System.Int32* neq, System.Int32* nsb, System.Int32* ngnl, System.Int32* nzid, System.Int32* mband, ref PlateResult calcoutput_)
    {
      // Turns the solved equation vector a into per-node results. For each node it rebuilds six
      // components for each of the ll load cases in d (six per load case), then writes them into
      // the NodeResult objects created in the first loop.
      System.Int32 dm;
      System.Int32 i1;
      System.Int32 i2;
      System.Int32 i3;
      System.Int32 numlc;
      System.Int32 lp;
      System.Int32 lh;
      System.Int32 i4;
      System.Int32 i;
      System.Int32 nn;
      System.Int32 i5;
      System.Int32 j;
      System.Int32 k;
      System.Double dzmax;
      System.Double aa;
      LoadCaseResult lc;
      LoadCase plcase;
      Node n;
      NodeResult r;
      dm = *numnp + -1;
      if (dm < 0) { dm = -1; }
      numlc = calcoutput_.PlateInput.LoadCasesCount;
      // Creates one LoadCaseResult per input load case, each holding a NodeResult for every node
      // except the last. INPUTJ never adds the last point as a Node, and it is skipped below as
      // well.
      i = 1;
      for (; numlc >= i; i = i + 1)
      {
        lc = new LoadCaseResult();
        plcase = calcoutput_.PlateInput.GetLoadCase(i + -1);
        calcoutput_.SetLoadCaseResult(plcase.Id, lc);
        j = *numnp + -1;
        i3 = 1;
        for (; j >= i3; i3 = i3 + 1)
        {
          n = calcoutput_.GetNode(i3 + -1);
          r = new NodeResult(n);
          lc.AddNodeResult(r);
        }
      }
      // dzmax tracks the largest translation length over all nodes and load cases.
      dzmax = 0D;
      lh = 0;
      j = *numnp;
      i4 = 1;
      for (; j >= i4; i4 = i4 + 1)
      {
        nn = 0;
        i5 = 1;
        for (; i5 <= 6; i5 = i5 + 1)
        {
          lp = *ll;
          i3 = 1;
          for (; lp >= i3; i3 = i3 + 1)
          {
            // d is cleared for this component in every load case, so a fixed or unresolved
            // component reports zero.
            d[(i3 + -1) * 6 + i5 - 1] = 0D;
          }
          // id holds, per node and direction, an equation number (> 0), 0 for a fixed component,
          // or minus a node number lh whose equation it shares, as INPUTJ set it up.
          i = id[(dm + 1) * (i5 + -1) + i4 - 1];
          if (i == 0) { continue; }
          if (i < 0)
          {
            lh = -i;
          }
          if (i < 0)
          {
            // A linked component takes the equation of the same direction at node lh. If that one
            // is not positive, the component stays zero.
            i = id[(dm + 1) * (i5 + -1) + lh - 1];
          }
          if (i <= 0) { continue; }
          nn = 1;
          lp = *ll;
          i3 = 1;
          for (; lp >= i3; i3 = i3 + 1)
          {
            // a stores one block of neqb equations per load case, so load case i3 reads
            // a[(i3-1)*neqb + i - 1].
            i1 = (i3 + -1) * *neqb + i;
            d[(i3 + -1) * 6 + i5 - 1] = a[i1 - 1];
            // For a linked rotation, the translations of this node are corrected for its offset
            // from node lh using the rotation just read. Directions run 1 to 6, so the
            // translations in d are already filled when a rotation arrives. A rotation rx about x
            // adds -(z - z(lh))·rx to uy and (y - y(lh))·rx to uz.
            if (id[(dm + 1) * (i5 + -1) + i4 - 1] < 0 && i5 == 4)
            {
              k = (i3 + -1) * 6;
              d[k + 1] = -((z[i4 - 1] - z[lh - 1]) * d[k + 3]) + d[k + 1];
              k = (i3 + -1) * 6;
              d[k + 2] = (y[i4 - 1] - y[lh - 1]) * d[k + 3] + d[k + 2];
              continue;
            }
            else if (id[(dm + 1) * (i5 + -1) + i4 - 1] < 0 && i5 == 5)
            {
              k = (i3 + -1) * 6;
              d[k] = (z[i4 - 1] - z[lh - 1]) * d[k + 4] + d[k];
              k = (i3 + -1) * 6;
              d[k + 2] = -((x[i4 - 1] - x[lh - 1]) * d[k + 4]) + d[k + 2];
              continue;
            }
            else if (id[(dm + 1) * (i5 + -1) + i4 - 1] < 0 && i5 == 6)
            {
              k = (i3 + -1) * 6;
              d[k] = -((y[i4 - 1] - y[lh - 1]) * d[k + 5]) + d[k];
              k = (i3 + -1) * 6;
              d[k + 1] = (x[i4 - 1] - x[lh - 1]) * d[k + 5] + d[k + 1];
              continue;
            }
          }
        }
        // Nodes with no active component, and the last node, get no result written.
        if ((nn == 0) || (*numnp == i4)) { continue; }
        n = calcoutput_.GetNode(i4 + -1);
        lp = *ll;
        i3 = 1;
        for (; lp >= i3; i3 = i3 + 1)
        {
          i2 = (i3 + -1) * 6;
          // aa is the length of the translation vector; rotations do not count toward dzmax.
          aa = System.Math.Sqrt(d[i2 + 2] * d[i2 + 2] + d[i2 + 1] * d[i2 + 1] + d[i2] * d[i2]);
          if (aa >= dzmax) { dzmax = aa; }
          // Load case results are fetched by position i3 - 1, and node results by node Id.
          lc = calcoutput_.GetLoadCaseResult(i3 + -1);
          r = lc.GetNodeResult(n.Id);
          r.DisplacementX = d[i2];
          r.DisplacementY = d[i2 + 1];
          r.DisplacementZ = d[i2 + 2];
          r.RotationX = d[i2 + 3];
          r.RotationY = d[i2 + 4];
          r.RotationZ = d[i2 + 5];
        }
      }
      // A largest translation above 1000 marks the whole result as a warning; the values are still
      // written.
      if (!(dzmax <= 1000D)) { calcoutput_.Status = PlateResultStatus.Warning; }
    }
    
    // ========================================================================================================
    // END SALFORD PROCEDURE: PRINTD 
    // ========================================================================================================
    
    // ========================================================================================================
    // SALFORD PROCEDURE: SMJER 
    // ========================================================================================================
    [SalfordArgumentInfo("AAA")]
    private unsafe static void SMJER(double* sig, double* alfa, double* xl)
    {
      // Transforms two sets of in-plane components, stored as (x, y, xy) in sig[0..2] and
      // sig[3..5], through two rotations. The first is by the angle whose cosine is xl, with its
      // sine taken as negative; the second is by alfa. Each step uses c²·sx + s²·sy + 2cs·sxy for
      // x, the same form with the angle turned by 90 degrees for y, and -(sx - sy)cs - (s² -
      // c²)sxy for xy.
      System.Double pi2;
      System.Double sig0x;
      System.Double sig0x1;
      System.Double sig0y;
      System.Double sig0y1;
      System.Double sig0xy;
      System.Double sig0xy1;
      System.Double tx;
      System.Double tx1;
      System.Double ty;
      System.Double ty1;
      System.Double txy;
      System.Double txy1;
      System.Double ca;
      System.Double ca1;
      System.Double at2;
      System.Double at1;
      System.Double sa;
      System.Double sa1;
      // pi2 is π/2 rounded to single precision and widened to double.
      pi2 = 1.570796251296997D;
      sig0x = *sig;
      sig0xy = *(sig + 2);
      sig0y = *(sig + 1);
      sig0x1 = *(sig + 3);
      sig0xy1 = *(sig + 5);
      sig0y1 = *(sig + 4);
      // xl is clamped to at most 1 before Acos, and the clamped value is written back through the
      // pointer.
      if (*xl > 1D) { *xl = 1D; }
      at2 = System.Math.Acos(*xl);
      at1 = -System.Math.Sin(at2);
      at2 = pi2 - at2;
      if (System.Math.Abs(at2) < 1E-20D) { at2 = 0D; }
      ca = System.Math.Cos(at2);
      sa = System.Math.Sin(at2);
      tx = *xl * at1 * sig0xy * 2.0D + at1 * at1 * sig0y + *xl * *xl * sig0x;
      txy = -((sig0x - sig0y) * *xl * at1) - (at1 * at1 - *xl * *xl) * sig0xy;
      ty = sa * ca * sig0xy * 2.0D + sa * sa * sig0y + ca * ca * sig0x;
      tx1 = *xl * at1 * sig0xy1 * 2.0D + at1 * at1 * sig0y1 + *xl * *xl * sig0x1;
      txy1 = -((sig0x1 - sig0y1) * *xl * at1) - (at1 * at1 - *xl * *xl) * sig0xy1;
      ty1 = sa * ca * sig0xy1 * 2.0D + sa * sa * sig0y1 + ca * ca * sig0x1;
      sig0x = tx;
      sig0xy = txy;
      sig0y = ty;
      sig0x1 = tx1;
      sig0y1 = ty1;
      sig0xy1 = txy1;
      *xl = System.Math.Cos(*alfa);
      // xl has just been overwritten with cos(alfa), so the caller's value changes. The second
      // rotation uses c = cos(alfa) and s = sin(alfa) for x and xy, and (-sin alfa, cos alfa) for
      // y.
      at1 = System.Math.Sin(*alfa);
      if (*xl > 1D) { *xl = 1D; }
      at2 = System.Math.Acos(*xl);
      at2 = at2 + pi2;
      if (System.Math.Abs(at2) < 1E-20D) { at2 = 0D; }
      ca1 = -System.Math.Sin(*alfa);
      sa1 = System.Math.Cos(*alfa);
      *sig = *xl * at1 * sig0xy * 2.0D + at1 * at1 * sig0y + *xl * *xl * sig0x;
      *(sig + 2) = -((sig0x - sig0y) * *xl * at1) - (at1 * at1 - *xl * *xl) * sig0xy;
      *(sig + 1) = sa1 * ca1 * sig0xy * 2.0D + sa1 * sa1 * sig0y + ca1 * ca1 * sig0x;
      *(sig + 3) = *xl * at1 * sig0xy1 * 2.0D + at1 * at1 * sig0y1 + *xl * *xl * sig0x1;
      *(sig + 5) = -((sig0x1 - sig0y1) * *xl * at1) - (at1 * at1 - *xl * *xl) * sig0xy1;
      *(sig + 4) = sa1 * ca1 * sig0xy1 * 2.0D + sa1 * sa1 * sig0y1 + ca1 * ca1 * sig0x1;
    }
    
    // ========================================================================================================
    // END SALFORD PROCEDURE: SMJER 
    // ========================================================================================================
    
    // ========================================================================================================
    // SALFORD PROCEDURE: SHELL1 
    // ========================================================================================================
    [SalfordArgumentInfo("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA")]
    private unsafe static void SHELL1(System.Int32* id, double* x, double* y, double* z, double* e, double* g, double* c, double* rf, double* sf, System.Int32* iel, System.Int16* ielcon, System.Int16* lrd_e, System.Int16* nd_e, System.Int16* ns_e, System.Int16* lm_e, double* s_e, double* p_e, double* sa_e, double* sf_e, System.Single* xthick, double* poiss, double* e_module, double* dumm, System.Int32* numnp, System.Int32* nbeam, System.Int32* nshell, System.Int32* nzid, System.Int32* ll, System.Int32* numetp, System.Int32* nummat, System.Int32* nblock, System.Int32* neqb, System.Int32* mband, System.Int32* n1, System.Int32* n2, System.Int32* n3, System.Int32* n4, System.Int32* n5, System.Int32* mtot, System.Int32* neq)
    {
      // Forwards a subset of its arguments to TPLATE, in a different order; the remaining
      // arguments are not passed on.
      TPLATE(nshell, nbeam, nummat, id, x, y, z, e, g, c, rf, sf, iel, numnp, mband, ll, ielcon, lrd_e, nd_e, ns_e, lm_e, s_e, p_e, sa_e, sf_e, xthick, poiss, e_module, dumm);
    }
    
    // ========================================================================================================
    // END SALFORD PROCEDURE: SHELL1 
    // ========================================================================================================
    
    // ========================================================================================================
    // SALFORD PROCEDURE: CALBAN 
    // ========================================================================================================
    [SalfordArgumentInfo("AAAAAAAAAAAAAAAA")]
    private unsafe static void CALBAN(System.Int32* iel, System.Int32* mband, System.Int32* ndif, System.Int32* lm, double* s, double* p, System.Int32* nd, System.Int32* ndm, System.Int32* ns, System.Int32* ll, System.Int16* lrd_e, System.Int16* nd_e, System.Int16* ns_e, System.Int16* lm_e, double* s_e, double* p_e)
    {
      // Measures the equation band of one element from its location vector lm (nd entries) and
      // raises mband to it if larger. Unless the mode flag is 1, it then stores the element's
      // counts, location vector, stiffness s and load vectors p into per-element arrays indexed by
      // iel.
      System.Int32 dm;
      System.Int32 dm2;
      System.Int32 lmax;
      System.Int32 lmin;
      System.Int32 i;
      System.Int32 j;
      System.Int32 i1;
      System.Int32 k;
      System.Int32 l;
      dm = *ndm + -1;
      if (dm < 0) { dm = -1; }
      dm2 = *ll + -1;
      if (dm2 < 0) { dm2 = -1; }
      lmax = 100000;
      lmin = 0;
      // Despite their names, lmin ends as the largest non-zero equation number and lmax as the
      // smallest; zero entries are ignored. For lm = 0, 12, 5, 9 the band is 12 - 5 + 1 = 8.
      i = *nd;
      j = 1;
      for (; i >= j; j = j + 1)
      {
        if (lm[j - 1] == 0) { continue; }
        if (lm[j - 1] > lmin)
        {
          lmin = lm[j - 1];
        }
        if (lm[j - 1] >= lmax)
        {
          continue;
        }
        lmax = lm[j - 1];
        continue;
      }
      *ndif = lmin - lmax + 1;
      // If every entry of lm is 0, ndif is 0 - 100000 + 1 and mband stays as it was.
      if (*mband < *ndif)
      {
        *mband = *ndif;
      }
      if (*((System.Int32*)ModeFlagPtr) == 1) { return; }
      // Record length: ll load vectors of nd terms plus the nd(nd+1)/2 terms of a symmetric nd by
      // nd matrix, so nd = 24 and ll = 2 give 48 + 300 = 348. This value and the counts are
      // narrowed to Int16.
      i1 = *ll * *nd + (*nd + 1) * *nd / 2;
      lrd_e[*iel - 1] = (System.Int16)i1;
      nd_e[*iel - 1] = (System.Int16)(*nd);
      ns_e[*iel - 1] = (System.Int16)(*ns);
      i = *nd;
      j = 1;
      for (; i >= j; j = j + 1)
      {
        // lm_e, s_e and p_e use ndm as the row count. Element iel owns column iel of lm_e, an ndm
        // by ndm block of s_e, and an ndm by ll block of p_e; s and p share the same ndm leading
        // dimension.
        lm_e[(dm + 1) * (*iel + -1) + j - 1] = (System.Int16)lm[j - 1];
        k = *nd;
        l = 1;
        for (; k >= l; l = l + 1)
        {
          s_e[(dm + 1) * (*iel + -1) * (dm + 1) + (dm + 1) * (l + -1) + j - 1] = s[(dm + 1) * (l + -1) + j - 1];
        }
      }
      i = *nd;
      j = 1;
      for (; i >= j; j = j + 1)
      {
        k = *ll;
        l = 1;
        for (; k >= l; l = l + 1)
        {
          p_e[(dm + 1) * (*iel + -1) * (dm2 + 1) + (dm + 1) * (l + -1) + j - 1] = p[(dm + 1) * (l + -1) + j - 1];
        }
      }
    }
    
    // ========================================================================================================
    // END SALFORD PROCEDURE: CALBAN 
    // ========================================================================================================
    
    // ========================================================================================================
    // SALFORD PROCEDURE: INPUTJ 
    // ========================================================================================================
    [SalfordArgumentInfo("AAAAAAAAAAAAAAA")]
    private unsafe static void INPUTJ(System.Int32* id, double* x, double* y, double* z, System.Single* xc, System.Single* yc, System.Int16* nrub, System.Int16* idmg, System.Int32* nck, double* xck, double* xck_g, System.Int32* max0, System.Int32* numnp, System.Int32* neq, ref PlateResult calcoutput_)
    {
      // Builds the node list and the equation numbering. id is numnp by 6 column-major, idmg, nck
      // and xck are max0 by 6, and xck_g has numnp*6 entries per part.
      System.Int32 dm;
      System.Int32 dm4;
      System.Int32 dm5;
      System.Double infinity;
      System.Int32 i;
      System.Int32 i2;
      System.Int32 i3;
      System.Int32 temp1;
      System.Int32 j;
      System.Int32 k;
      Node n;
      dm = *max0 + -1;
      if (dm < 0) { dm = -1; }
      dm4 = *numnp + -1;
      if (dm4 < 0) { dm4 = -1; }
      dm5 = *numnp * 6 + -1;
      if (dm5 < 0) { dm5 = -1; }
      infinity = System.Double.PositiveInfinity;
      i = *numnp;
      i2 = 1;
      for (; i >= i2; i2 = i2 + 1)
      {
        i3 = 1;
        for (; i3 <= 6; i3 = i3 + 1)
        {
          id[(dm4 + 1) * (i3 + -1) + i2 - 1] = 0;
        }
      }
      // Coordinates are copied from single precision and z is set to 0. Nodes are created for
      // every point but the last, placed at the coordinate plus the plate geometry's MinX and
      // MinY, and named by their 1-based number.
      i = *numnp;
      i2 = 1;
      for (; i >= i2; i2 = i2 + 1)
      {
        x[i2 - 1] = xc[i2 - 1];
        y[i2 - 1] = yc[i2 - 1];
        z[i2 - 1] = 0D;
        if (*numnp > i2)
        {
          n = new Node(calcoutput_.PlateInput.PlateGeometry.MinX + x[i2 - 1], calcoutput_.PlateInput.PlateGeometry.MinY + y[i2 - 1], i2.ToString());
          calcoutput_.AddNode(n);
        }
      }
      // The last point gets z = 1E+20; the loops below still give it support codes and equation
      // numbers.
      z[*numnp - 1] = 1E+20D;
      temp1 = *numnp;
      i2 = 1;
      for (; temp1 >= i2; i2 = i2 + 1)
      {
        // A node with nrub 1 takes its six support codes from idmg, and each code equal to 1 shows
        // as infinite stiffness on the Node. Any other node, the last one included, fixes
        // directions 1, 2 and 6 and leaves 3 to 5 free.
        if (nrub[i2 - 1] == 1 && *numnp > i2)
        {
          id[i2 - 1] = idmg[i2 - 1];
          id[(dm4 + 1) + i2 - 1] = idmg[(dm + 1) + i2 - 1];
          id[(dm4 + 1) * 2 + i2 - 1] = idmg[(dm + 1) * 2 + i2 - 1];
          id[(dm4 + 1) * 3 + i2 - 1] = idmg[(dm + 1) * 3 + i2 - 1];
          id[(dm4 + 1) * 4 + i2 - 1] = idmg[(dm + 1) * 4 + i2 - 1];
          id[(dm4 + 1) * 5 + i2 - 1] = idmg[(dm + 1) * 5 + i2 - 1];
          n = calcoutput_.GetNode(i2 + -1);
          if (idmg[i2 - 1] == 1)
          {
            n.StiffnessFx = infinity;
          }
          if (idmg[(dm + 1) + i2 - 1] == 1)
          {
            n.StiffnessFy = infinity;
          }
          if (idmg[(dm + 1) * 2 + i2 - 1] == 1)
          {
            n.StiffnessFz = infinity;
          }
          if (idmg[(dm + 1) * 3 + i2 - 1] == 1)
          {
            n.StiffnessMx = infinity;
          }
          if (idmg[(dm + 1) * 4 + i2 - 1] == 1)
          {
            n.StiffnessMy = infinity;
          }
          if (idmg[(dm + 1) * 5 + i2 - 1] == 1)
          {
            n.StiffnessMz = infinity;
          }
        }
        else
        {
          id[i2 - 1] = 1;
          id[(dm4 + 1) + i2 - 1] = 1;
          id[(dm4 + 1) * 5 + i2 - 1] = 1;
        }
      }
      *neq = 0;
      // Numbering runs node by node, then direction by direction. Each code is first made
      // positive. A value of 2 or more is stored negated as a link to that node number (PRINTD
      // reads it), 1 becomes 0 (fixed), and 0 gets the next equation number. Codes (0, 1, 0, 0, 0,
      // 1) on the first node give 1, 0, 2, 3, 4, 0.
      j = *numnp;
      i3 = 1;
      for (; j >= i3; i3 = i3 + 1)
      {
        i2 = 1;
        for (; i2 <= 6; i2 = i2 + 1)
        {
          k = (dm4 + 1) * (i2 + -1) + i3;
          if (id[k - 1] < 0) { id[k - 1] = -id[k - 1]; }
          if (id[k - 1] + -1 > 0)
          {
            id[k - 1] = -id[k - 1];
            continue;
          }
          if (id[k - 1] + -1 == 0)
          {
            id[k - 1] = 0;
            continue;
          }
          *neq = *neq + 1;
          // A spring marked in nck for this node and direction is copied to xck_g at the new
          // equation, and it also overwrites the Node's stiffness for that direction.
          if (nck[(dm + 1) * (i2 + -1) + i3 - 1] != 0)
          {
            xck_g[*neq - 1] = xck[(dm + 1) * (i2 + -1) + i3 - 1];
            // For direction 4, a non-zero column-1 value of xck goes into the second part of
            // xck_g, numnp*6 entries further on.
            if (!(System.Math.Abs(xck[i3 - 1]) <= 0D) && i2 == 4)
            {
              xck_g[(dm5 + 1) + *neq - 1] = xck[i3 - 1];
            }
            n = calcoutput_.GetNode(i3 + -1);
            switch (i2 - 1)
            {
              case 0:
                n.StiffnessFx = xck[(dm + 1) * (i2 + -1) + i3 - 1];
                break;
              case 1:
                n.StiffnessFy = xck[(dm + 1) * (i2 + -1) + i3 - 1];
                break;
              case 2:
                n.StiffnessFz = xck[(dm + 1) * (i2 + -1) + i3 - 1];
                break;
              case 3:
                n.StiffnessMx = xck[(dm + 1) * (i2 + -1) + i3 - 1];
                break;
              case 4:
                n.StiffnessMy = xck[(dm + 1) * (i2 + -1) + i3 - 1];
                break;
              case 5:
                n.StiffnessMz = xck[(dm + 1) * (i2 + -1) + i3 - 1];
                break;
              default:
                break;
            }
          }
          id[k - 1] = *neq;
        }
      }
    }
    
    // ========================================================================================================
    // END SALFORD PROCEDURE: INPUTJ 
    // ========================================================================================================
    
    // ========================================================================================================
    // SALFORD PROCEDURE: QDCOS 
    // ========================================================================================================
    [SalfordArgumentInfo("AAAAA")]
    private unsafe static void QDCOS(System.Int32* n, double* x, double* y, double* z, double* t)
    {
      // Builds three orthonormal local axes for an element with n corner points and writes them
      // into t as a row-major 3 by 3 whose columns are the axes. The first axis joins the midpoint
      // of corners 0 and n-1 to that of corners 1 and 2. The second joins the midpoint of corners
      // 0 and 1 to that of corners 2 and n-1, with its part along the first removed. The third is
      // their cross product.
      System.Double a1;
      System.Double b1;
      System.Double c1;
      System.Double a2;
      System.Double b2;
      System.Double c2;
      System.Double c;
      System.Double d;
      a1 = *(x + 1) + *(x + 2) - *x - *(x + *n - 1);
      b1 = *(y + 1) + *(y + 2) - *y - *(y + *n - 1);
      c1 = *(z + 1) + *(z + 2) - *z - *(z + *n - 1);
      a2 = *(x + *n - 1) + *(x + 2) - *(x + 1) - *x;
      b2 = *(y + *n - 1) + *(y + 2) - *(y + 1) - *y;
      c2 = *(z + *n - 1) + *(z + 2) - *(z + 1) - *z;
      c = c1 * c1 + a1 * a1 + b1 * b1;
      // d is the projection factor of the second vector on the first; subtracting d times the
      // first makes them perpendicular before both are normalised. For a unit square in the xy
      // plane the axes come out as (1,0,0), (0,1,0) and (0,0,1).
      d = (c2 * c1 + a2 * a1 + b2 * b1) / c;
      a2 = -(d * a1) + a2;
      b2 = -(d * b1) + b2;
      c2 = -(d * c1) + c2;
      c = System.Math.Sqrt(c);
      d = System.Math.Sqrt(c2 * c2 + b2 * b2 + a2 * a2);
      a1 = a1 / c;
      b1 = b1 / c;
      c1 = c1 / c;
      a2 = a2 / d;
      b2 = b2 / d;
      c2 = c2 / d;
      *t = a1;
      *(t + 1) = a2;
      *(t + 2) = c2 * b1 - b2 * c1;
      *(t + 3) = b1;
      *(t + 4) = b2;
      *(t + 5) = a2 * c1 - c2 * a1;
      *(t + 6) = c1;
      *(t + 7) = c2;
      *(t + 8) = b2 * a1 - a2 * b1;
    }
    
    // ========================================================================================================
    // END SALFORD PROCEDURE: QDCOS 
    // ========================================================================================================
    
    // ========================================================================================================
    // SALFORD PROCEDURE: HORIZ 
    // ========================================================================================================
    [SalfordArgumentInfo("AAAA")]
    private unsafe static void HORIZ(System.Int32* ny, System.Int32* nyy, double* yred, double* dlty)
    {
      // Refines the ascending list yred of nyy values in place, splitting gaps wider than dlty
      // into equal parts and growing nyy. yred must have room for the added entries.
      System.Double dy;
      System.Int32 ipol;
      System.Int32 i;
      System.Double dx;
      System.Double dy2;
      System.Int32 s4;
      System.Int32 s5;
      System.Int32 s6;
      System.Int32 s7;
      System.Int32 k;
      System.Boolean again;
      dy = 0.9900000095367432D;
      again = true;
      while (again)
      {
        again = false;
        i = *nyy;
        s4 = 2;
        for (; i >= s4; s4 = s4 + 1)
        {
          dx = yred[s4 - 1] - yred[s4 - 2];
          if (*dlty >= dx) { continue; }
          // Adding 0.99 before truncation rounds the ratio up unless it lies within 0.01 above a
          // whole number. For a gap of 10 and dlty = 3, 10/3 + 0.99 truncates to 4, so three
          // points are added at steps of 2.5. A gap of 3.02 gives 1 and is left as it is.
          ipol = (System.Int32)(dx / *dlty + dy);
          if (ipol > 1)
          {
            dy2 = dx / ipol;
            s5 = ipol + -1;
            // Entries from position s4 to nyy move up by s5 places, working from the top down so
            // that nothing is overwritten before it is moved.
            s6 = s4;
            s7 = *nyy;
            for (; s6 <= s7; s7 = s7 + -1)
            {
              yred[s7 + s5 - 1] = yred[s7 - 1];
            }
            *nyy = *nyy + s5;
            // The new points fill the opened slots, each dy2 above the previous one, so 0 and 10
            // become 0, 2.5, 5, 7.5, 10.
            s6 = s5;
            s7 = 1;
            for (; s6 >= s7; s7 = s7 + 1)
            {
              k = s7 + s4;
              yred[k - 2] = yred[k - 3] + dy2;
            }
            // After any split the scan restarts from the first gap; it ends when a full pass finds
            // nothing to split.
            again = true;
            break;
          }
        }
      }
    }
    
    // ========================================================================================================
    // END SALFORD PROCEDURE: HORIZ 
    // ========================================================================================================
    
    // ========================================================================================================
    // SALFORD PROCEDURE: SLAVE 
    // ========================================================================================================
    [SalfordArgumentInfo("AAAAAAAAA")]
    private unsafe static void SLAVE(double* x, double* y, double* z, System.Int32* id, System.Int32* numnp, System.Int32* ni, System.Int32* nj, double* rf, System.Int32* ll)
    {
      // Expands the stiffness of a two-node element whose components are tied to other nodes. A
      // negative entry in lms is minus a master node number and is replaced by the master's
      // equation for that direction. Each tied translation also appends two columns for the
      // master's rotations, scaled by the lever arms between the element node and the master.
      System.Int32 dm;
      System.Int32 k;
      System.Int32 i;
      System.Int32 j;
      System.Int32 l;
      System.Int32 i1;
      System.Int32 i2;
      System.Int32 k1;
      System.Double a;
      System.Double b;
      System.Double smm;
      System.Int32* lms;
      System.Int32* ndp;
      System.Double* sk;
      System.Double* sp;
      // lms holds up to 24 equation numbers and ndp the current column count, which grows by 2 per
      // tied translation; 12 base columns plus six tied translations give 24, the size of sk. sp
      // has 12 rows per column.
      lms = (System.Int32*)SlaveConstraintBuffer;
      ndp = (System.Int32*)(SlaveConstraintBuffer + 96);
      sk = (System.Double*)(SlaveConstraintBuffer + 104);
      sp = (System.Double*)(SlaveConstraintBuffer + 4712);
      dm = *numnp + -1;
      if (dm < 0) { dm = -1; }
      k = 1;
      // k = 1 handles node ni (entries 1 to 6) and k = 7 handles node nj (entries 7 to 12).
      for (; k <= 12; k = k + 6)
      {
        i = *ni;
        if (k == 7) { i = *nj; }
        j = 1;
        for (; j <= 3; j = j + 1)
        {
          i1 = j + k + -1;
          if (lms[i1 - 1] >= 0) { continue; }
          l = -lms[i1 - 1];
          lms[i1 - 1] = id[(dm + 1) * (j + -1) + l - 1];
          // Translation x takes the master's rotations about z and y, with arms a = y(l) - y(i)
          // and b = z(i) - z(l); y and z follow the same cyclic pattern.
          if (j == 1)
          {
            a = y[l - 1] - y[i - 1];
            b = z[i - 1] - z[l - 1];
            lms[*ndp] = id[(dm + 1) * 5 + l - 1];
            lms[*ndp + 1] = id[(dm + 1) * 4 + l - 1];
          }
          else if (j == 2)
          {
            a = z[l - 1] - z[i - 1];
            b = x[i - 1] - x[l - 1];
            lms[*ndp] = id[(dm + 1) * 3 + l - 1];
            lms[*ndp + 1] = id[(dm + 1) * 5 + l - 1];
          }
          else
          {
            a = x[l - 1] - x[i - 1];
            b = y[i - 1] - y[l - 1];
            lms[*ndp] = id[(dm + 1) * 4 + l - 1];
            lms[*ndp + 1] = id[(dm + 1) * 3 + l - 1];
          }
          // The new columns ndp+1 and ndp+2 copy the tied translation's coupling with every
          // existing column, times a and times b. ndp is read before it grows, so only earlier
          // columns are covered, and the new diagonal block is set separately below.
          k1 = *ndp;
          i2 = 1;
          for (; i2 <= k1; i2 = i2 + 1)
          {
            sk[(i2 - 1) * 24 + *ndp] = sk[(i2 - 1) * 24 + i1 - 1] * a;
            sk[(i2 - 1) * 24 + *ndp + 1] = sk[(i2 - 1) * 24 + i1 - 1] * b;
            sk[*ndp * 24 + i2 - 1] = sk[(i1 - 1) * 24 + i2 - 1] * a;
            sk[(*ndp + 1) * 24 + i2 - 1] = sk[(i1 - 1) * 24 + i2 - 1] * b;
          }
          // sp and the load columns rf get the same two scaled copies: sp over the count stored at
          // offset 100, and rf over the ll load cases.
          k1 = *((System.Int32*)(SlaveConstraintBuffer + 100));
          i2 = 1;
          for (; i2 <= k1; i2 = i2 + 1)
          {
            sp[*ndp * 12 + i2 - 1] = sp[(i1 - 1) * 12 + i2 - 1] * a;
            sp[(*ndp + 1) * 12 + i2 - 1] = sp[(i1 - 1) * 12 + i2 - 1] * b;
          }
          k1 = *ll;
          i2 = 1;
          for (; i2 <= k1; i2 = i2 + 1)
          {
            rf[(i2 - 1) * 24 + *ndp] = rf[(i2 - 1) * 24 + i1 - 1] * a;
            rf[(i2 - 1) * 24 + *ndp + 1] = rf[(i2 - 1) * 24 + i1 - 1] * b;
          }
          // The new 2 by 2 diagonal block is a², ab and b² times smm, the tied translation's own
          // diagonal term, and is kept symmetric.
          smm = sk[(i1 - 1) * 24 + i1 - 1];
          sk[*ndp * 24 + *ndp] = a * a * smm;
          sk[(*ndp + 1) * 24 + *ndp + 1] = b * b * smm;
          sk[(*ndp + 1) * 24 + *ndp] = smm * b * a;
          sk[*ndp * 24 + *ndp + 1] = sk[(*ndp + 1) * 24 + *ndp];
          *ndp = *ndp + 2;
        }
        // Tied rotations (entries 4 to 6 of each node) need no extra columns; they only take the
        // master's equation number for the same direction.
        j = 1;
        for (; j <= 3; j = j + 1)
        {
          i1 = j + k + 2;
          if (lms[i1 - 1] >= 0) { continue; }
          l = -lms[i1 - 1];
          lms[i1 - 1] = id[(dm + 1) * (j + 2) + l - 1];
        }
      }
    }
    
    // ========================================================================================================
    // END SALFORD PROCEDURE: SLAVE 
    // ========================================================================================================
    
    // ========================================================================================================
    // SALFORD PROCEDURE: STRSC 
    // ========================================================================================================
    [SalfordArgumentInfo("AAAAAAAAAAAAA")]
    private unsafe static void STRSC(double* d, System.Int32* nsb, System.Int32* ntag, double* dd, System.Int32* ll, System.Int32* nz, System.Int32* iel, System.Int16* lrd_e, System.Int16* nd_e, System.Int16* ns_e, System.Int16* lm_e, double* sa_e, double* sf_e)
    {
      // Works in two modes on the element scratch area. With ntag and nz both 0 it copies the
      // stored data of element iel into SlaveConstraintBuffer. With ntag non-zero it uses that
      // data and the solved displacements d to compute the element's stress components for one
      // load case. The counts ns and nd are written first in either mode.
      System.Int32 dm;
      System.Int32 dm2;
      System.Int32 lcn;
      System.Int32 ndl;
      System.Int32 j;
      System.Int32 k;
      System.Int32 l;
      System.Int32 i;
      System.Int32* lml;
      System.Double* sa;
      System.Double* sf;
      System.Double* sig;
      dm = *nsb + -1;
      if (dm < 0) { dm = -1; }
      dm2 = *ll + -1;
      if (dm2 < 0) { dm2 = -1; }
      // lml starts at offset 8 and sa at offset 104, with 12 rows per column. sf starts 288
      // doubles later at 2408, also with 12 rows, and has one column per load case.
      lml = (System.Int32*)(SlaveConstraintBuffer + 8);
      sa = (System.Double*)(SlaveConstraintBuffer + 104);
      sf = (System.Double*)(SlaveConstraintBuffer + 2408);
      sig = (System.Double*)(ElementStressBuffer + 16);
      *((System.Int32*)SlaveConstraintBuffer) = ns_e[*iel - 1];
      *((System.Int32*)(SlaveConstraintBuffer + 4)) = nd_e[*iel - 1];
      if (*ntag != 0)
      {
        // d holds nsb equations per load case. Each stress component starts from the element's
        // fixed part in sf and adds d times the matching column of sa for every non-zero equation:
        // sig(k) = sf(k, lcn) + Σ d(lml(l), lcn)·sa(k, l).
        lcn = *((System.Int32*)(ElementStressBuffer + 8));
        j = *((System.Int32*)SlaveConstraintBuffer);
        k = 1;
        for (; k <= j; k = k + 1)
        {
          sig[k - 1] = sf[(lcn - 1) * 12 + k - 1];
        }
        ndl = *((System.Int32*)(SlaveConstraintBuffer + 4));
        l = 1;
        for (; l <= ndl; l = l + 1)
        {
          i = lml[l - 1];
          if (i != 0)
          {
            j = *((System.Int32*)SlaveConstraintBuffer);
            k = 1;
            for (; k <= j; k = k + 1)
            {
              sig[k - 1] = d[(dm + 1) * (lcn - 1) + i - 1] * sa[(l + -1) * 12 + k - 1] + sig[k - 1];
            }
            // The first 12 element displacements are also copied to dd, with 0 for fixed
            // components.
            if (l <= 12)
            {
              dd[l - 1] = d[(dm + 1) * (lcn - 1) + i - 1];
            }
            continue;
          }
          if (l <= 12)
          {
            dd[l - 1] = 0D;
          }
        }
        return;
      }
      // Copy-in mode: lm_e uses 24 entries per element, sa_e a 24 by 24 block (576 doubles) per
      // element, and sf_e a 24 by ll block. Only the first ns rows are kept, repacked to 12 rows
      // per column.
      if (*nz == 0)
      {
        j = *((System.Int32*)(SlaveConstraintBuffer + 4));
        k = 1;
        for (; k <= j; k = k + 1)
        {
          lml[k - 1] = lm_e[(*iel + -1) * 24 + k - 1];
        }
        j = *((System.Int32*)SlaveConstraintBuffer);
        k = 1;
        for (; k <= j; k = k + 1)
        {
          ndl = *((System.Int32*)(SlaveConstraintBuffer + 4));
          l = 1;
          for (; l <= ndl; l = l + 1)
          {
            i = l + -1;
            sa[i * 12 + k - 1] = sa_e[(*iel + -1) * 576 + i * 24 + k - 1];
          }
        }
        ndl = *ll;
        l = 1;
        for (; l <= ndl; l = l + 1)
        {
          j = *((System.Int32*)SlaveConstraintBuffer);
          k = 1;
          for (; k <= j; k = k + 1)
          {
            i = l + -1;
            sf[i * 12 + k - 1] = sf_e[(*iel + -1) * (dm2 + 1) * 24 + i * 24 + k - 1];
          }
        }
      }
    }
    
    // ========================================================================================================
    // END SALFORD PROCEDURE: STRSC 
    // ========================================================================================================
    
    // ========================================================================================================
    // SALFORD PROCEDURE: TDCOS 
    // ========================================================================================================
    [SalfordArgumentInfo("AAAAAAAA")]
    private unsafe static void TDCOS(System.Int32* n1, System.Int32* n2, System.Int32* n3, double* x, double* y, double* z, double* a, double* b)
    {
      // Computes local axes and in-plane coefficients of the triangle n1, n2, n3. The normal, the
      // cross product of the edges n3→n1 and n3→n2, is normalised into the third row of the 3 by 3
      // at ShapeMatrix. The first row is a reference vector taken from entries 2, 5 and 8 of the
      // block at offset 72, crossed with the normal and normalised. The second row is the normal
      // crossed with the first.
      System.Double a1;
      System.Double a2;
      System.Double b1;
      System.Double b2;
      System.Double c1;
      System.Double c2;
      System.Double c;
      a1 = *(x + *n1 - 1) - *(x + *n3 - 1);
      b1 = *(y + *n1 - 1) - *(y + *n3 - 1);
      c1 = *(z + *n1 - 1) - *(z + *n3 - 1);
      a2 = *(x + *n2 - 1) - *(x + *n3 - 1);
      b2 = *(y + *n2 - 1) - *(y + *n3 - 1);
      c2 = *(z + *n2 - 1) - *(z + *n3 - 1);
      *((System.Double*)(ShapeMatrix + 48)) = c2 * b1 - b2 * c1;
      *((System.Double*)(ShapeMatrix + 56)) = a2 * c1 - c2 * a1;
      *((System.Double*)(ShapeMatrix + 64)) = b2 * a1 - a2 * b1;
      // c is zero when the three points are collinear, and the divisions then give NaN axes.
      c = System.Math.Sqrt(*((System.Double*)(ShapeMatrix + 56)) * *((System.Double*)(ShapeMatrix + 56)) + *((System.Double*)(ShapeMatrix + 48)) * *((System.Double*)(ShapeMatrix + 48)) + *((System.Double*)(ShapeMatrix + 64)) * *((System.Double*)(ShapeMatrix + 64)));
      *((System.Double*)(ShapeMatrix + 48)) = *((System.Double*)(ShapeMatrix + 48)) / c;
      *((System.Double*)(ShapeMatrix + 56)) = *((System.Double*)(ShapeMatrix + 56)) / c;
      *((System.Double*)(ShapeMatrix + 64)) = *((System.Double*)(ShapeMatrix + 64)) / c;
      *((System.Double*)ShapeMatrix) = *((System.Double*)(ShapeMatrix + 72 + 32)) * *((System.Double*)(ShapeMatrix + 64)) - *((System.Double*)(ShapeMatrix + 72 + 56)) * *((System.Double*)(ShapeMatrix + 56));
      *((System.Double*)(ShapeMatrix + 8)) = *((System.Double*)(ShapeMatrix + 72 + 56)) * *((System.Double*)(ShapeMatrix + 48)) - *((System.Double*)(ShapeMatrix + 72 + 8)) * *((System.Double*)(ShapeMatrix + 64));
      *((System.Double*)(ShapeMatrix + 16)) = *((System.Double*)(ShapeMatrix + 72 + 8)) * *((System.Double*)(ShapeMatrix + 56)) - *((System.Double*)(ShapeMatrix + 72 + 32)) * *((System.Double*)(ShapeMatrix + 48));
      // After this normalisation, a receives the edge vectors projected on the first axis and b on
      // the second: a[0] = -(n2 - n3)·x, a[1] = (n1 - n3)·x, b[0] = (n2 - n3)·y and b[1] = -(n1 -
      // n3)·y. The third entry of each is minus the sum of the other two, so each triple sums to
      // zero.
      c = System.Math.Sqrt(*((System.Double*)(ShapeMatrix + 8)) * *((System.Double*)(ShapeMatrix + 8)) + *((System.Double*)ShapeMatrix) * *((System.Double*)ShapeMatrix) + *((System.Double*)(ShapeMatrix + 16)) * *((System.Double*)(ShapeMatrix + 16)));
      *((System.Double*)ShapeMatrix) = *((System.Double*)ShapeMatrix) / c;
      *((System.Double*)(ShapeMatrix + 8)) = *((System.Double*)(ShapeMatrix + 8)) / c;
      *((System.Double*)(ShapeMatrix + 16)) = *((System.Double*)(ShapeMatrix + 16)) / c;
      *((System.Double*)(ShapeMatrix + 24)) = *((System.Double*)(ShapeMatrix + 56)) * *((System.Double*)(ShapeMatrix + 16)) - *((System.Double*)(ShapeMatrix + 64)) * *((System.Double*)(ShapeMatrix + 8));
      *((System.Double*)(ShapeMatrix + 32)) = *((System.Double*)(ShapeMatrix + 64)) * *((System.Double*)ShapeMatrix) - *((System.Double*)(ShapeMatrix + 48)) * *((System.Double*)(ShapeMatrix + 16));
      *((System.Double*)(ShapeMatrix + 40)) = *((System.Double*)(ShapeMatrix + 48)) * *((System.Double*)(ShapeMatrix + 8)) - *((System.Double*)(ShapeMatrix + 56)) * *((System.Double*)ShapeMatrix);
      *a = -(b2 * *((System.Double*)(ShapeMatrix + 8))) - a2 * *((System.Double*)ShapeMatrix) - c2 * *((System.Double*)(ShapeMatrix + 16));
      *(a + 1) = b1 * *((System.Double*)(ShapeMatrix + 8)) + a1 * *((System.Double*)ShapeMatrix) + c1 * *((System.Double*)(ShapeMatrix + 16));
      *b = b2 * *((System.Double*)(ShapeMatrix + 32)) + a2 * *((System.Double*)(ShapeMatrix + 24)) + c2 * *((System.Double*)(ShapeMatrix + 40));
      *(b + 1) = -(b1 * *((System.Double*)(ShapeMatrix + 32))) - a1 * *((System.Double*)(ShapeMatrix + 24)) - c1 * *((System.Double*)(ShapeMatrix + 40));
      *(a + 2) = -*(a + 1) - *a;
      *(b + 2) = -*(b + 1) - *b;
    }
    
    // ========================================================================================================
    // END SALFORD PROCEDURE: TDCOS 
    // ========================================================================================================
    
    // ========================================================================================================
    // SALFORD PROCEDURE: TRFPRD 
    // ========================================================================================================
    [SalfordArgumentInfo("AAAAAAAA")]
    private unsafe static void TRFPRD(System.Int32* m, System.Int32* nen, double* q1, double* q2, double* q3, double* p1, double* p2, double* p3)
    {
      // Builds three 9-entry rows p1, p2 and p3 from the 3 by 3 t at ShapeMatrix, in three blocks
      // of three (entries i, i+3, i+6 for column i). Each block is row 1, 2 or 3 of t times a 3 by
      // 3 matrix stored with stride 3. Q1 and Q2 come from q1 and q2 only when m > 0; otherwise
      // they are the identity, which just copies t. Q3 comes from v when nen is 4, from q3 when m
      // > 0, and is the identity when nen is not 4 and m <= 0.
      System.Int32 i;
      System.Int32 dgd;
      System.Int32 tgt;
      System.Double dq3;
      System.Double dq32;
      System.Double dq33;
      System.Double* t;
      System.Double* v;
      t = (System.Double*)ShapeMatrix;
      v = (System.Double*)(ShapeMatrix + 72);
      i = 1;
      for (; i <= 3; i = i + 1)
      {
        dgd = i + 3;
        tgt = i + 6;
        p1[i - 1] = t[i - 1];
        p1[dgd - 1] = t[i - 1];
        p2[i - 1] = t[i + 2];
        p2[dgd - 1] = t[i + 2];
        p3[i - 1] = t[i + 5];
        p3[dgd - 1] = t[i + 5];
        // The identity case is taken before dq is read, so q3 and v are not read then.
        if (*nen != 4 && *m <= 0)
        {
          p1[tgt - 1] = t[i - 1];
          p2[tgt - 1] = t[i + 2];
          p3[tgt - 1] = t[i + 5];
          continue;
        }
        if (*nen == 4)
        {
          dq3 = v[i - 1];
          dq32 = v[dgd - 1];
          dq33 = v[tgt - 1];
        }
        else
        {
          dq3 = q3[i - 1];
          dq32 = q3[dgd - 1];
          dq33 = q3[tgt - 1];
        }
        if (*m > 0)
        {
          p1[i - 1] = q1[tgt - 1] * t[2] + q1[dgd - 1] * t[1] + q1[i - 1] * t[0];
          p1[dgd - 1] = q2[tgt - 1] * t[2] + q2[dgd - 1] * t[1] + q2[i - 1] * t[0];
          p2[i - 1] = q1[tgt - 1] * t[5] + q1[dgd - 1] * t[4] + q1[i - 1] * t[3];
          p2[dgd - 1] = q2[tgt - 1] * t[5] + q2[dgd - 1] * t[4] + q2[i - 1] * t[3];
          p3[i - 1] = q1[tgt - 1] * t[8] + q1[dgd - 1] * t[7] + q1[i - 1] * t[6];
          p3[dgd - 1] = q2[tgt - 1] * t[8] + q2[dgd - 1] * t[7] + q2[i - 1] * t[6];
        }
        // For column i, p1's third block is t[0]·Q3(1,i) + t[1]·Q3(2,i) + t[2]·Q3(3,i).
        p1[tgt - 1] = dq32 * t[1] + dq3 * t[0] + dq33 * t[2];
        p2[tgt - 1] = dq32 * t[4] + dq3 * t[3] + dq33 * t[5];
        p3[tgt - 1] = dq32 * t[7] + dq3 * t[6] + dq33 * t[8];
      }
    }
    
    // ========================================================================================================
    // END SALFORD PROCEDURE: TRFPRD 
    // ========================================================================================================
    
    // ========================================================================================================
    // SALFORD PROCEDURE: TROTG 
    // ========================================================================================================
    [SalfordArgumentInfo("AAAAAAAAAAAA")]
    private unsafe static void TROTG(double* e, double* g, double* ak1, double* ax, double* ay, double* az, double* aax, double* aay, double* aaz, double* s, double* alam1, double* alam2)
    {
      // Fills the 12 by 12 stiffness s (column-major, 12 rows) of a member of length blen on a
      // support of stiffness ak1, with bending parameters alam1 and alam2 for the two planes. Only
      // the upper triangle and the diagonal are set directly, and the upper triangle is then
      // mirrored.
      System.Int32 idx;
      System.Double blen;
      System.Double ca1;
      System.Double cc1;
      System.Double cc2;
      System.Double ch1;
      System.Double ch2;
      System.Double sh1;
      System.Double sh2;
      System.Double shs;
      System.Double shc1;
      System.Double shc2;
      System.Double det2;
      System.Int32 i;
      System.Int32 i3;
      System.Int32 j;
      System.Int32 j9;
      // idx selects the member's entries in e, g and ak1.
      idx = *((System.Int32*)(BeamState + 108));
      blen = *((System.Double*)(BeamState + 100));
      *alam1 = System.Math.Pow(ak1[idx - 1] / (e[idx - 1] * *aaz * 4.0D), 0.25D);
      *alam2 = System.Math.Pow(ak1[idx - 1] / (e[idx - 1] * *aay * 4.0D), 0.25D);
      // alam1 and alam2 are (ak1/(4·e·I))^(1/4), with I = aaz and aay respectively. The groups
      // below are products of sin, cos, sinh and cosh of alam·blen. If ak1 is zero, alam is zero,
      // shc1 and shc2 vanish, and terms that divide by them become infinite or NaN.
      ca1 = *alam1 * blen;
      cc1 = System.Math.Cos(ca1) * System.Math.Cosh(ca1);
      ch1 = (System.Math.Cos(ca1) * System.Math.Sinh(ca1) + System.Math.Sin(ca1) * System.Math.Cosh(ca1)) * 0.5D;
      sh1 = System.Math.Sin(ca1) * System.Math.Sinh(ca1) * 0.5D;
      shc1 = (System.Math.Sin(ca1) * System.Math.Cosh(ca1) - System.Math.Cos(ca1) * System.Math.Sinh(ca1)) * 0.25D;
      shs = sh1 * sh1 - shc1 * ch1;
      ca1 = *alam2 * blen;
      cc2 = System.Math.Cos(ca1) * System.Math.Cosh(ca1);
      ch2 = (System.Math.Cos(ca1) * System.Math.Sinh(ca1) + System.Math.Sin(ca1) * System.Math.Cosh(ca1)) * 0.5D;
      sh2 = System.Math.Sin(ca1) * System.Math.Sinh(ca1) * 0.5D;
      shc2 = (System.Math.Sin(ca1) * System.Math.Cosh(ca1) - System.Math.Cos(ca1) * System.Math.Sinh(ca1)) * 0.25D;
      det2 = sh2 * sh2 - shc2 * ch2;
      // The first node's diagonal sits at s[0], s[13], s[26], s[39], s[52] and s[65], that is
      // index (d-1)·13 for directions 1 to 6. s[0] is e·ax/blen and s[39] is g·aax/blen.
      s[0] = e[idx - 1] * *ax / blen;
      s[13] = ((sh1 * cc1 + shc1 * shc1 * 4.0D) * (sh1 / shc1) / shs - cc1 / shc1) * (ak1[idx - 1] / 4.0D / *alam1);
      s[26] = ((sh2 * cc2 + shc2 * shc2 * 4.0D) * (sh2 / shc2) / det2 - cc2 / shc2) * (ak1[idx - 1] / 4.0D / *alam2);
      s[39] = g[idx - 1] * *aax / blen;
      s[52] = (sh2 * ch2 - shc2 * cc2) * (ak1[idx - 1] / 4.0D / (*alam2 * *alam2 * *alam2)) / det2;
      s[65] = (sh1 * ch1 - shc1 * cc1) * (ak1[idx - 1] / 4.0D / (*alam1 * *alam1 * *alam1)) / shs;
      s[61] = (sh1 * cc1 + shc1 * shc1 * 4.0D) * (ak1[idx - 1] / 4.0D / *alam1 / *alam1) / shs;
      s[50] = -((sh2 * cc2 + shc2 * shc2 * 4.0D) * (ak1[idx - 1] / 4.0D / *alam2 / *alam2) / det2);
      // The second node's diagonal repeats the first's: entry (i+6, i+6) copies (i, i).
      i = 1;
      for (; i <= 6; i = i + 1)
      {
        i3 = i + 6;
        s[(i3 + -1) * 12 + i3 - 1] = s[(i + -1) * 12 + i - 1];
      }
      // Off-diagonal entries go into the upper triangle; for example, s[72] is row 1, column 7 and
      // equals -s[0].
      s[72] = -s[0];
      s[85] = ak1[idx - 1] / 4.0D / *alam1 * (1.0D / shc1 - sh1 * sh1 / shc1 / shs);
      s[98] = (1.0D / shc2 - sh2 * sh2 / shc2 / det2) * (ak1[idx - 1] / 4.0D / *alam2);
      s[111] = -s[39];
      s[137] = ak1[idx - 1] / 4.0D / (*alam1 * *alam1 * *alam1) * shc1 / shs;
      s[124] = ak1[idx - 1] / 4.0D / (*alam2 * *alam2 * *alam2) * shc2 / det2;
      s[133] = ak1[idx - 1] / 4.0D / (*alam1 * *alam1) * sh1 / shs;
      s[89] = -s[133];
      s[139] = -s[61];
      s[122] = -(ak1[idx - 1] / 4.0D / (*alam2 * *alam2) * sh2 / det2);
      s[100] = -s[122];
      s[128] = -s[50];
      // Mirrors the upper triangle into the lower: row i, column j takes row j, column i for every
      // j < i.
      i = 2;
      for (; i <= 12; i = i + 1)
      {
        j9 = i + -1;
        j = 1;
        for (; j <= j9; j = j + 1)
        {
          s[(j + -1) * 12 + i - 1] = s[(i + -1) * 12 + j - 1];
        }
      }
    }
    
    // ========================================================================================================
    // END SALFORD PROCEDURE: TROTG 
    // ========================================================================================================
    
    // ========================================================================================================
    // SALFORD PROCEDURE: BEAM1 
    // ========================================================================================================
    [SalfordArgumentInfo("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA")]
    private unsafe static void BEAM1(System.Int32* id, double* x, double* y, double* z, double* e, double* g, double* ak1, System.Int32* iel, double* coprop, double* xl, double* rf, double* sf, System.Int16* ielcon, System.Int16* lrd_e, System.Int16* nd_e, System.Int16* ns_e, System.Int16* lm_e, double* s_e, double* p_e, double* sa_e, double* sf_e, double* poiss, double* e_module, double* dumm, System.Int32* numnp, System.Int32* nbeam, System.Int32* nshell, System.Int32* nzid, System.Int32* ll, System.Int32* numetp, System.Int32* nummat, System.Int32* nblock, System.Int32* neqb, System.Int32* mband, System.Int32* n1, System.Int32* n2, System.Int32* n3, System.Int32* n4, System.Int32* n5, System.Int32* mtot, System.Int32* neq)
    {
      // Forwards a subset of its arguments to TEAM; the rest are not passed on.
      TEAM(nbeam, nshell, numetp, nummat, id, x, y, z, e, g, ak1, iel, coprop, xl, rf, sf, numnp, mband, ll, ielcon, lrd_e, nd_e, ns_e, lm_e, s_e, p_e, sa_e, sf_e, poiss, e_module, dumm);
    }
    
    // ========================================================================================================
    // END SALFORD PROCEDURE: BEAM1 
    // ========================================================================================================
    
    // ========================================================================================================
    // SALFORD PROCEDURE: RAVNI 
    // ========================================================================================================
    [SalfordArgumentInfo("AAAAAA")]
    private unsafe static void RAVNI(double* x, double* y, double* z, double* ca, double* cb, double* cg)
    {
      // Unit normal of the plane through three points. A, B and C are computed as in RAV and
      // divided by their length, so cb has the opposite sign of the y component of (p1 - p0) × (p2
      // - p0). Collinear points give a zero length and NaN results.
      System.Double A;
      System.Double B;
      System.Double C;
      System.Double c;
      A = (*(z + 2) - *z) * (*(y + 1) - *y) - (*(z + 1) - *z) * (*(y + 2) - *y);
      B = (*(z + 2) - *z) * (*(x + 1) - *x) - (*(z + 1) - *z) * (*(x + 2) - *x);
      C = (*(y + 2) - *y) * (*(x + 1) - *x) - (*(y + 1) - *y) * (*(x + 2) - *x);
      c = System.Math.Sqrt(C * C + A * A + B * B);
      *ca = A / c;
      *cb = B / c;
      *cg = C / c;
    }
    
    // ========================================================================================================
    // END SALFORD PROCEDURE: RAVNI 
    // ========================================================================================================
  }
}
