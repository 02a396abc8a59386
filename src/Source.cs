/*
 * Builds a drawing layout for a family tree and writes it back into Person coordinates. Arranger
 * copies each Person and Family into lightweight Per and Fam objects and links them. It then
 * gathers connected families into branches and splits each branch into clusters of spouses and
 * siblings. Clusters get generation levels and are spaced level by level, working out from each
 * branch's widest level; branches and unrelated persons are then packed into rows. Each progress
 * tick that returns true stops the work, and two small helpers follow: a growable byte buffer and
 * a panel that centers a row of buttons.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using System.Security.Cryptography;
using TelnoRia.Properties;
using XmlAttr = System.Collections.Generic.List<(string name, string value)>;

namespace TelnoRia {
  internal class Arranger {
    /// <summary>
    /// Layout spacing: V_INS and H_INS are the top and left start offsets, V_LEV the vertical step
    /// between levels, H_CLA the gap between clusters and the first branch's start x, H_BRA the gap
    /// between branches in the first pass, and V_BRA the spacing used when packing branches and
    /// rows of lone persons.
    /// </summary>
    internal const int V_INS = 100;
    internal const int H_INS = 100;
    internal const int V_LEV = 450;
    internal const int H_PER = 20;
    internal const int H_CLA = 100;
    internal const int H_BRA = 300;
    internal const int V_BRA = 300;

    internal Dictionary<string, Per> pers;   // person id => Per object
    internal Dictionary<string, Fam> fams;  // family id => Fam object
    internal List<Per> alones;                // persons with no relatives
    internal string message;               // short report about structure
    /// <summary>
    /// Shared by every posClaster call across all branches and only incremented, so each cluster of
    /// a later branch gets a larger number.
    /// </summary>
    internal int pos0;                  // counter for ordering clasters positions
    /// <summary>
    /// All Per and Fam objects are created before any reference is resolved, so records can refer
    /// forward. A HUSB, WIFE, CHIL, FAMS or FAMC reference to an id missing from the dictionaries
    /// makes the indexer throw KeyNotFoundException. A true result from any tick returns before
    /// arrange runs, leaving every Person where it was.
    /// </summary>
    internal Arranger(Dictionary<string, Person> prs, Dictionary<string, Family> fms, Progress progress) {
      U.CALL_SAFE(progress, () => {
        progress.reset(X.Arranging, 10);
      });
      pers = new Dictionary<string, Per>();
      fams = new Dictionary<string, Fam>();
      alones = new List<Per>();
      foreach (Person p in prs.Values) { // copy persons into temporary persons
        pers.Add(p.id, new Per());
      }
      foreach (Family f in fms.Values) { // copy families into temporary families
        fams.Add(f.id, new Fam());
      }
      if (U.CALL_SAFE(progress, () => progress.tick(1))) { // 10 %
        return;
      }
      foreach (Family f in fms.Values) { // each original family
        Fam fam = fams[f.id];
        Record r = f.get("HUSB");
        if (r != null) {
          fam.husb = pers[r.rfr];
        }
        r = f.get("WIFE");
        if (r != null) {
          fam.wife = pers[r.rfr];
        }
        Record[] rs = f.getAll("CHIL");
        if (rs != null) {
          int n = rs.Length;
          fam.childs = new Per[n];
          for (int i = 0; i < n; i++) {
            fam.childs[i] = pers[rs[i].rfr];
          }
        }
      }
      if (U.CALL_SAFE(progress, () => progress.tick(1))) { // 20 %
        return;
      }
      foreach (Person p in prs.Values) { // set relative to person
        Per per = pers[p.id];
        // The width comes from the Person's current extent and is written back unchanged at the
        // end of arrange.
        per.width = p.x1 - p.x0;
        Record[] rs = p.getAll("FAMS");
        if (rs != null) { // is spouse in family
          int n = rs.Length;
          per.spF = new Fam[n];
          for (int i = 0; i < n; i++) {
            Fam fam = fams[rs[i].rfr];
            // && binds tighter than ||, so a family counts only when this person is one partner
            // and the other partner exists.
            if (per == fam.husb && fam.wife != null || per == fam.wife && fam.husb != null) { // if family is not alone
              per.ns++;
            }
            per.spF[i] = fam;
          }
        }
        rs = p.getAll("FAMC");
        if (rs != null) { // is child in family
          int n = rs.Length;
          per.chF = new Fam[n];
          for (int i = 0; i < n; i++) {
            per.chF[i] = fams[rs[i].rfr];
          }
        }
      }
      if (U.CALL_SAFE(progress, () => progress.tick(1))) { // 30 %
        return;
      }
      arrange(prs, fms, progress);
    }
    /// <summary>
    /// Runs in stages: group families into branches, build the report message, cluster and level
    /// each branch, center each level, realign levels away from the widest level, then pack
    /// everything and copy coordinates back.
    /// </summary>
    internal void arrange(Dictionary<string, Person> prs, Dictionary<string, Family> fms, Progress progress) {
      // These sets hold what is not yet assigned; removing a person or family marks it as taken.
      var poolP = new HashSet<Per>(pers.Values); // copy of persons
      var poolF = new HashSet<Fam>(fams.Values); // copy of families
      var branches = new List<Branch>();
      Branch branch = new Branch(); // store branches
      // Each family still unassigned seeds a new branch, which grows wave by wave through
      // fillBranch until a wave finds no new families.
      foreach (Fam f1 in fams.Values) {
        if (poolF.Contains(f1)) {
          var f0s = new List<Fam>();
          f0s.Add(f1);
          while (f0s.Count > 0) {
            f0s = fillBranch(branch, poolP, poolF, f0s);
          }
          branches.Add(branch);
          if (poolF.Count <= 0) {
            break;
          } else {
            branch = new Branch();
          }
        }
      }
      poolF = null;
      // The persons left here are not named as husband, wife or child in any family.
      alones.AddRange(poolP); // no family relations

      // Branch.CompareTo subtracts this count from the other branch's count, so larger branches
      // come first.
      branches.Sort(); // sort branches by person numbers

      var sb = new StringBuilder(X.ThisFileCont);
      int nbr = branches.Count;
      if (nbr > 0) {
        sb.Append(string.Format(X.PersAndFamsInBranch, prs.Count, fms.Count, nbr));
      }
      if (nbr > 1) {
        foreach (Branch br in branches) {
          sb.Append("\r\n");
          int fnbr = br.famNbr;
          if (fnbr > 1) {
            sb.Append(string.Format(X.PersInFams, br.pers.Count, fnbr));
          } else {
            sb.Append(string.Format(X.PersIn1Fam, br.pers.Count));
          }
        }
      }
      int nba = alones.Count;
      if (nba > 0) {
        if (nbr > 0) {
          sb.Append("\r\n");
        }
        sb.Append(nba > 1 ? string.Format(X.PersByThems, nba) : X.OnePerBySelf);
      }
      message = sb.ToString();

      if (U.CALL_SAFE(progress, () => progress.tick(1))) { // 40 %
        return;
      }

      // One branch
      int x = H_CLA;
      foreach (Branch b in branches) { // each branch
        // poolP is reused to hold this branch's persons that are not yet in a cluster.
        poolP.Clear();
        foreach (Per p in b.pers) {
          poolP.Add(p);
        }
        foreach (Per p0 in b.pers) { // each person
          if (poolP.Contains(p0)) { // p0 is not yet included
            Claster cl = new Claster();
            fillClaster(cl, p0, poolP, b.perToCls);
            b.clasters.Add(cl);
          }
        }

        // calc receives the full person-to-cluster map, so it runs only after every person of the
        // branch has a cluster.
        foreach (Claster cl in b.clasters) {
          cl.calc(b.perToCls);
        }

        // Only the first cluster is leveled: it gets level 0, and levelClaster reaches the others
        // through their upper and lower links.
        foreach (Claster cl in b.clasters) {
          if (!cl.leveled) {
            levelClaster(cl, 0);
          }
          break;
        }
        // Both bounds start at 0 because the first cluster is at level 0. For levels -2 through 1,
        // N is 4 and each level is shifted up by 2.
        int minLev = 0, maxLev = 0;
        foreach (Claster cl in b.clasters) {
          int lev = cl.level;
          if (lev < minLev) {
            minLev = lev;
          } else if (lev > maxLev) {
            maxLev = lev;
          }
        }
        int N = maxLev - minLev + 1;
        b.levels = new Level[N];
        for (int i = 0; i < N; i++) {
          b.levels[i] = new Level();
        }
        foreach (Claster cl in b.clasters) {
          cl.level -= minLev; // make it >= 0
          b.levels[cl.level].clasters.Add(cl);
        }
        // Levels are numbered top first, so posClaster numbers the top clusters first and then
        // walks depth-first into linked clusters. Related clusters therefore get nearby numbers
        // before each level is sorted.
        for (int i = 0; i < N; i++) { // sort claster positions
          foreach (Claster cl in b.levels[i].clasters) {
            if (!cl.sorted) {
              posClaster(cl, ++pos0);
            }
          }
        }
        for (int i = 0; i < N; i++) {
          b.levels[i].clasters.Sort();
        }
        // A branch's width is its widest level; on ties the first such level keeps maxLevInd.
        for (int i = 0; i < N; i++) {
          b.levels[i].calc();
          if (b.levels[i].width > b.width) {
            b.width = b.levels[i].width;
            b.maxLevInd = i;
          }
        }
        b.x = x;
        x += b.width + H_BRA;
      } // second loop for each branch
      if (U.CALL_SAFE(progress, () => progress.tick(1))) { // 45 %
        return;
      }

      // Branches will be situated in simple packing
      int y = V_INS;
      // Each level is centered in its branch and levels step down by V_LEV; y resets for each
      // branch so all branches share the same top. For a branch 1000 wide and a level 600 wide,
      // the level starts at b.x + 200.
      foreach (Branch b in branches) { //  each branch
        int N = b.levels.Length;
        for (int i = 0; i < N; i++) {
          Level l = b.levels[i];
          int lx = b.x + (b.width - l.width) / 2;
          foreach (Claster lc in l.clasters) {
            lc.setXY(lx, y);
            lx += lc.width + H_CLA;
          }
          y += V_LEV;
        }
        y = V_INS;
      }
      if (U.CALL_SAFE(progress, () => progress.tick(1))) { // 50 %
        return;
      }

      int f, clsNbr;

      // The widest level keeps its centered positions. The first loop realigns the levels above
      // it, moving upward; the second realigns the levels below it, moving downward. In both, y is
      // reused as a running position.
      foreach (Branch b in branches) {
        int br_x = b.x, br_w = b.width;
        // A cluster with lower clusters is centered over their span, which was set when the level
        // below was handled. Children spanning 100 to 700 and a parent 200 wide give pos (800 -
        // 200) / 2 = 300, so the parent covers 300 to 500.
        for (int i1 = b.maxLevInd - 1; i1 >= 0; i1--) {
          var cl1 = b.levels[i1].clasters;
          clsNbr = cl1.Count;
          foreach (Claster cl in cl1) {
            if (cl.lower != null) {
              int minX = int.MaxValue, maxX = int.MinValue;
              foreach (Claster cli in cl.lower) {
                if (cli.x < minX) {
                  minX = cli.x;
                }
                if (cli.x + cli.width > maxX) {
                  maxX = cli.x + cli.width;
                }
              }
              cl.pos = (maxX + minX - cl.width) / 2;
            }
          }
          // A run of clusters without lower links, from i to j - 1, gets positions from its placed
          // neighbours. It is built leftward from cluster j when the run starts the level, and
          // rightward from cluster i - 1 when it reaches the end. Otherwise it is spread between
          // the two neighbours. When i is 0 the first case wins, even if the run reaches the end.
          for (int i = 0; i < clsNbr; i++) {
            Claster cli = cl1[i];
            if (cli.lower == null) {
              int j = i;
              Claster clj = cl1[i];
              while (clj.lower == null) {
                j++;
                if (j == clsNbr) {
                  break;
                }
                clj = cl1[j];
              }
              if (i == 0) { // [0]... [x] or [0]...[x...x]
                // With cluster j at pos 1000 and earlier widths 200 and 300, cluster 1 gets 1000 -
                // 300 - 100 = 600 and cluster 0 gets 600 - 200 - 100 = 300.
                y = clj.pos;
                for (int n = j - 1; n >= 0; n--) {
                  clj = cl1[n];
                  y -= clj.width + H_CLA;
                  clj.pos = y;
                }
              } else if (j == clsNbr) { // [x]...[x] ... [x] or [x]...[x...x]
                Claster cl0 = cl1[i - 1];
                y = cl0.pos + cl0.width + H_CLA;
                for (int n = i; n < clsNbr; n++) {
                  clj = cl1[n];
                  clj.pos = y;
                  y += clj.width + H_CLA;
                }
              } else { // [x]...[x...x]
                Claster cl0 = cl1[i - 1];
                // Free clusters between two placed neighbours are spread evenly over the x
                // distance from the left neighbour to the next placed cluster, stepping by f from
                // the left neighbour's pos; j - i clusters leave j - i + 1 gaps.
                f = (cl1[j].x - cl0.x) / (j - i + 1);
                y = cl0.pos;
                for (int n = i; n < j; n++) {
                  clj = cl1[n];
                  y += f;
                  clj.pos = y;
                }
              }
              // Setting i to j, together with the loop's increment, skips the run and the cluster
              // that ended it.
              i = j;
            }
          }
          cl1.Sort();
          if (U.CALL_SAFE(progress, () => progress.tick(1))) { // done 53 %
            return;
          }
          // Gaps beyond H_CLA are scaled by dlt so the row fits within the branch width, and
          // overlaps are reset to H_CLA. The denominator is the sum of the positive extra gaps.
          // For widths 200, 200 and 200 at pos 0, 700 and 900 in a branch 1000 wide, the gaps are
          // 400 and -100, d is 1100, d0 600, d3 200, dlz 100 and dlt 200 / 400 = 0.5. The new x
          // values are 0, 500 and 800, ending at 1000.
          int[] d2 = null;
          double dlt = 1.0;
          Claster clz = cl1[0];
          Claster cly = cl1[clsNbr - 1];
          // With one cluster d2 stays null, and the loop below never reads it because i < clsNbr -
          // 1 is false.
          if (clsNbr > 1) {
            int d = cly.pos + cly.width - clz.pos; // claster's width
            int d1 = d > b.width ? b.width : d;
            int dlz = 0, d0 = 0;
            d2 = new int[clsNbr - 1];
            for (int i = 0; i < clsNbr; i++) {
              Claster clk = cl1[i];
              d0 += clk.width; // summing claster's width
              if (i < clsNbr - 1) {
                int f2 = clk.pos + clk.width + H_CLA, f3 = cl1[i + 1].pos;
                d2[i] = f3 - f2;
                if (d2[i] < 0) {
                  dlz -= d2[i]; // summing negative deltas
                }
              }
            }
            int d3 = H_CLA * (clsNbr - 1); // sum of the default delta
            dlt = dlz == 0 ? 1.0 : (double) (d1 - d0 - d3) / (d - d0 - d3 + dlz);
            // A row whose clusters alone exceed the branch width gives a negative ratio; clamping
            // to 0 leaves every gap at H_CLA.
            if (dlt < 0) {
              dlt = 0.0;
            }
          }
          int r = clz.pos;
          for (int i = 0; i < clsNbr; i++) {
            Claster clk = cl1[i];
            clk.setX(r);
            if (i < clsNbr - 1) {
              int dd2 = d2[i]; // this pair's delta
              dd2 = dd2 < 0 ? H_CLA : (int) (dd2 * dlt + H_CLA);
              r += clk.width + dd2;
            }
          }

          // A row hanging off the left edge is shifted right; otherwise one hanging off the right
          // edge is shifted left. A row wider than the branch is moved only one way.
          int d1l = br_x - clz.pos; // move left claster inside branch (by x) if its left side going out
          int d1r = cly.x + cly.width - br_x - br_w; // of right side
          if (d1l > 0) {
            for (int i = 0; i < clsNbr; i++) {
              Claster clk = cl1[i];
              clk.setX(clk.x + d1l);
            }
          } else if (d1r > 0) {
            for (int i = 0; i < clsNbr; i++) {
              Claster clk = cl1[i];
              clk.setX(clk.x - d1r);
            }
          }
        } // each level

        // The sorted flag is reused here: true means not yet placed in this pass. A lower cluster
        // shared by two parents on this level is placed only by the first, because placing it
        // clears the flag.
        for (int i1 = b.maxLevInd, nLev = b.levels.Length; i1 < nLev - 1; i1++) {
          var cl1 = b.levels[i1].clasters;
          clsNbr = cl1.Count;
          var cl2 = b.levels[i1 + 1].clasters;
          int nxt = cl2.Count;
          foreach (Claster cl in cl1) {
            if (cl.lower != null) {
              // Widths 200 and 300 give w = 600. Under a parent at x 1000 and 200 wide, cl_l
              // starts at 1000 + (200 - 600) / 2 = 800, so the children sit at 800 and 1100.
              int w = 0;
              foreach (Claster cli in cl.lower) {
                if (cli.sorted) {
                  w += cli.width + H_CLA;
                }
              }
              w -= H_CLA;
              int cl_l = cl.x + (cl.width - w) / 2;
              foreach (Claster cli in cl.lower) {
                if (cli.sorted) {
                  cli.pos = cl_l;
                  cl_l += cli.width + H_CLA;
                  cli.sorted = false; // new Claster to be sorted
                }
              }
            }
          }
          if (U.CALL_SAFE(progress, () => progress.tick(1))) { // 56 %
            return;
          }
          // Same gap filling as in the upward pass, but a run is made of clusters no parent
          // placed, which are still flagged sorted.
          for (int i = 0; i < nxt; i++) { // set new claster position
            Claster cli = cl2[i];
            if (cli.sorted) {
              int j = i;
              Claster clj = cl2[i];
              while (clj.sorted) {
                j++;
                if (j == nxt) {
                  break;
                }
                clj = cl2[j];
              }
              if (i == 0) { // [0]... [x] or [0]...[x...x]
                y = clj.pos;
                for (int n = j - 1; n >= 0; n--) {
                  clj = cl2[n];
                  y -= clj.width + H_CLA;
                  clj.pos = y;
                }
              } else if (j == nxt) { // [x]...[x] ... [x] or [x]...[x...x]
                Claster cl0 = cl2[i - 1];
                y = cl0.pos + cl0.width + H_CLA;
                for (int n = i; n < nxt; n++) {
                  clj = cl2[n];
                  clj.pos = y;
                  y += clj.width + H_CLA;
                }
              } else { // [x]...[x...x]
                Claster cl0 = cl2[i - 1];
                f = (cl2[j].x - cl0.x) / (j - i + 1);
                y = cl0.pos;
                for (int n = i; n < j; n++) {
                  clj = cl2[n];
                  y += f;
                  clj.pos = y;
                }
              }
              i = j;
            }
          }
          cl2.Sort();
          if (U.CALL_SAFE(progress, () => progress.tick(1))) { // done 59 %
            return;
          }
          // Same scaling and edge clamping as in the upward pass, applied to the level below.
          int[] d2 = null;
          double dlt = 1.0;
          Claster clz = cl2[0];
          Claster cly = cl2[nxt - 1];
          if (nxt > 1) {
            int d = cly.pos + cly.width - clz.pos; // claster's width
            int d1 = d > b.width ? b.width : d;
            int dlz = 0, d0 = 0;
            d2 = new int[nxt - 1];
            for (int i = 0; i < nxt; i++) {
              Claster clk = cl2[i];
              d0 += clk.width; // summing claster's width
              if (i < nxt - 1) {
                int f2 = clk.pos + clk.width + H_CLA, f3 = cl2[i + 1].pos;
                d2[i] = f3 - f2;
                if (d2[i] < 0) {
                  dlz -= d2[i]; // summing negative deltas
                }
              }
            }
            int d3 = H_CLA * (nxt - 1); // sum of the default delta
            dlt = dlz == 0 ? 1.0 : (double) (d1 - d0 - d3) / (d - d0 - d3 + dlz);
            if (dlt < 0) {
              dlt = 0.0;
            }
          }
          int r = clz.pos;
          for (int i = 0; i < nxt; i++) {
            Claster clk = cl2[i];
            clk.setX(r);
            if (i < nxt - 1) {
              int dd2 = d2[i]; // this pair's delta
              dd2 = dd2 < 0 ? H_CLA : (int) (dd2 * dlt + H_CLA);
              r += clk.width + dd2;
            }
          }

          int d1l = br_x - clz.pos; // move left claster inside branch (by x) if its left side going out
          int d1r = cly.x + cly.width - br_x - br_w; // of right side
          if (d1l > 0) {
            for (int i = 0; i < nxt; i++) {
              Claster clk = cl2[i];
              clk.setX(clk.x + d1l);
            }
          } else if (d1r > 0) {
            for (int i = 0; i < nxt; i++) {
              Claster clk = cl2[i];
              clk.setX(clk.x - d1r);
            }
          }
        }
      } // each branch

      if (U.CALL_SAFE(progress, () => progress.tick(1))) { // 70 %
        return;
      }
      if (branches.Count > 0) { // is there at least one branch ?
        double totalSq = 0.0; // calculate total person width
        foreach (Branch b in branches) {
          // Each branch's height covers its levels, plus U.HEI and V_BRA. Its area, and each lone
          // person's area, are added to the total used to choose the row width.
          b.height = (b.levels.Length - 1) * V_LEV + U.HEI + V_BRA;
          totalSq += (double) (b.width + V_BRA) * b.height;
        }
        foreach (Per p in alones) {
          totalSq += (p.width + V_BRA) * (U.HEI + V_BRA);
        }
        // The row width w is chosen so that w times 0.75w equals the total area; a total of
        // 3,000,000 gives w = 2000.
        double w = Math.Sqrt(totalSq / 0.75);
        double topH = 0.0;
        x = H_INS;
        y = V_INS;
        // Lone persons go first, in rows V_BRA apart and at least as wide as the first (largest)
        // branch; branches start on the row below them.
        if (alones.Count > 0) {
          int w0 = branches[0].width;
          double a = w0 > w ? w0 : w;
          foreach (Per p in alones) {
            p.x = x;
            p.y = y;
            x += p.width + H_INS;
            if (x > a) {
              x = H_INS;
              y += V_BRA;
            }
          }
          x = H_INS;
          y += V_BRA;
        }
        // A branch is placed before the wrap check, so one that overshoots widens w for later
        // rows. The row height is the tallest branch in the row.
        foreach (Branch b in branches) {
          b.setXY(x, y);
          if (x + b.width > w) {
            w = x + b.width;
          }
          if (b.height > topH) {
            topH = b.height;
          }
          x += b.width + V_BRA;
          if (x > w) {
            x = H_INS;
            y += (int) topH;
            topH = 0.0;
          }
        }
      } else { // no branch // place alones vertically
        int px = H_INS, py = V_INS;
        double totalSq = 0.0;
        foreach (Per p in alones) {
          totalSq += (p.width + V_BRA) * (U.HEI + V_BRA);
        }
        double w = Math.Sqrt(totalSq / 0.75);
        foreach (Per p in alones) {
          p.x = px;
          p.y = py;
          px += p.width + H_INS;
          if (px > w) {
            px = H_INS;
            py += V_BRA;
          }
        }
      }
      // Each Person's extent is rebuilt from its Per; xC is the horizontal middle.
      foreach (Person p in prs.Values) { // finish arranging
        Per per = pers[p.id];
        p.x0 = per.x;
        p.x1 = per.x + per.width;
        p.xC = per.x + per.width / 2;
        p.y0 = per.y;
        p.y1 = per.y + U.HEI;
      }
    }

    /// <summary>
    /// Numbers clusters depth-first, visiting lower links before upper ones. The sorted flag marks
    /// visited clusters, so linked clusters that loop back end the recursion.
    /// </summary>
    internal void posClaster(Claster c0, int pos) {
      c0.pos = pos;
      c0.sorted = true;
      if (c0.lower != null) {
        foreach (Claster cl in c0.lower) {
          if (!cl.sorted) {
            posClaster(cl, ++pos0);
          }
        }
      }
      if (c0.upper != null) {
        foreach (Claster cl in c0.upper) {
          if (!cl.sorted) {
            posClaster(cl, ++pos0);
          }
        }
      }
    }
    // add relatives to branch; return next step families
    List<Fam> fillBranch(Branch branch, HashSet<Per> poolP, HashSet<Fam> poolF, List<Fam> f0s) {
      // f1s collects unassigned families of each person first taken in this wave; they become the
      // next wave.
      var f1s = new List<Fam>();
      foreach (Fam f0 in f0s) {
        // A person is taken only while still in poolP, so each person ends up in exactly one
        // branch.
        poolF.Remove(f0);
        branch.famNbr++;
        if (f0.husb != null && poolP.Contains(f0.husb)) {
          branch.pers.Add(f0.husb);
          poolP.Remove(f0.husb);
          if (f0.husb.spF != null) {
            foreach (Fam f in f0.husb.spF) {
              if (f != f0 && poolF.Contains(f)) {
                f1s.Add(f);
              }
            }
          }
          if (f0.husb.chF != null) {
            foreach (Fam f in f0.husb.chF) {
              if (f != f0 && poolF.Contains(f)) {
                f1s.Add(f);
              }
            }
          }
        }
        if (f0.wife != null && poolP.Contains(f0.wife)) {
          branch.pers.Add(f0.wife);
          poolP.Remove(f0.wife);
          if (f0.wife.spF != null) {
            foreach (Fam f in f0.wife.spF) {
              if (f != f0 && poolF.Contains(f)) {
                f1s.Add(f);
              }
            }
          }
          if (f0.wife.chF != null) {
            foreach (Fam f in f0.wife.chF) {
              if (f != f0 && poolF.Contains(f)) {
                f1s.Add(f);
              }
            }
          }
        }
        if (f0.childs != null) {
          foreach (Per p in f0.childs) {
            if (poolP.Contains(p)) {
              branch.pers.Add(p);
              poolP.Remove(p);
              if (p.spF != null) {
                foreach (Fam f in p.spF) {
                  if (f != f0 && poolF.Contains(f)) {
                    f1s.Add(f);
                  }
                }
              }
              if (p.chF != null) {
                foreach (Fam f in p.chF) {
                  if (f != f0 && poolF.Contains(f)) {
                    f1s.Add(f);
                  }
                }
              }
            }
          }
        }
      }
      return f1s;
    }
    /// <summary>
    /// Grows the cluster to every unclustered person reachable through spouse and sibling links,
    /// recursing from each newly added person. The poolP check keeps perToCls.Add from seeing a key
    /// twice.
    /// </summary>
    internal void fillClaster(Claster claster, Per p0, HashSet<Per> poolP, Dictionary<Per, Claster> perToCls) {
      var ps = new List<Per>();
      addSpouses(p0, ps, 0); // (begin position should not be before 0)
      addSiblings(p0, ps);
      foreach (Per p1 in ps) {
        if (poolP.Contains(p1)) {
          claster.pers.Add(p1);
          perToCls.Add(p1, claster);
          poolP.Remove(p1);
          // recursion
          fillClaster(claster, p1, poolP, perToCls);
        }
      }
    }
    /// <summary>
    /// Inserts p at pos, then places its spouses alternately just after p and just before it. A
    /// person with spouses A then B gives [p, A], then [B, p, A]. The Contains check stops cycles,
    /// and the toggle flips even when a spouse is skipped.
    /// </summary>
    internal void addSpouses(Per p, List<Per> ps, int pos) {
      ps.Insert(pos, p); // insert at begin position
      if (p.spF != null) {
        bool first = true;
        foreach (Fam fam in p.spF) { // a spouse could be in some families
          Per sp = fam.getSpouse(p);
          if (sp != null && !ps.Contains(sp)) {
            addSpouses(sp, ps, ps.IndexOf(p) + (first ? 1 : 0)); // sp's begin position should not be before begin position
          }
          first = !first;
        }
      }
    }
    /// <summary>
    /// Appends p, then depth-first every child of each family p is a child in, so half-siblings
    /// join too. The Contains check stops revisits.
    /// </summary>
    internal void addSiblings(Per p, List<Per> ps) {
      ps.Add(p); // add last
      if (p.chF != null) {
        foreach (Fam fam in p.chF) { // a child could be in some parents' families 
          foreach (Per cp in fam.childs) {
            if (!ps.Contains(cp)) {
              addSiblings(cp, ps);
            }
          }
        }
      }
    }

    /// <summary>
    /// Upper clusters get one level less and lower clusters one more. A cluster reached by two
    /// paths keeps the level from the first.
    /// </summary>
    internal void levelClaster(Claster c0, int lev) {
      c0.leveled = true;
      c0.level = lev;
      if (c0.upper != null) {
        foreach (Claster cl in c0.upper) {
          if (!cl.leveled) {
            levelClaster(cl, lev - 1); // recursion
          }
        }
      }
      if (c0.lower != null) {
        foreach (Claster cl in c0.lower) {
          if (!cl.leveled) {
            levelClaster(cl, lev + 1); // recursion
          }
        }
      }
    }
  }

  /// <summary>
  /// Layout copy of a person: x and y are results, width is fixed from the Person, and spF and chF
  /// link to its families.
  /// </summary>
  internal class Per {
    internal int x; // left side position
    internal int y; // top side position
    internal int ns; // number of positive spouse relations
    internal int width; // width
    internal Fam[] spF; // who families I'm in spouse in
    internal Fam[] chF; // who families I'm in child in
  }

  internal class Fam {
    internal Per husb; // husband
    internal Per wife; // wife
    internal Per[] childs; // children
    // get spouse from pair
    internal Per getSpouse(Per p) {
      // Null is returned when p is neither partner, and also when the other partner is missing.
      if (p == husb) {
        return wife;
      } else if (p == wife) {
        return husb;
      } else {
        return null;
      }
    }
  }

  internal class Branch: IComparable<Branch> {
    internal int x; // left side
    internal int y; // top side
    internal int width;
    internal int height;
    internal int maxLevInd; // level index by maximal width...
    internal int famNbr; // number of families
    internal List<Per> pers; // person
    internal List<Claster> clasters; // related person cluster
    internal Dictionary<Per, Claster> perToCls;
    internal Level[] levels; // cluster levels
    internal Branch() {
      pers = new List<Per>();
      clasters = new List<Claster>();
      perToCls = new Dictionary<Per, Claster>(); 
    }
    internal void setXY(int xn, int yn) { // move all this branch to new position
      // Clusters are moved by the same offset, so the branch's internal layout is preserved.
      int dx = xn - x, dy = yn - y;
      x = xn;
      y = yn;
      foreach (Claster cl in clasters) {
        cl.setXY(cl.x + dx, cl.y + dy);
      }
    }

    /// <summary>
    /// Descending by person count: a branch of 5 compared with one of 3 gives -2, so it sorts
    /// first.
    /// </summary>
    public int CompareTo(Branch br) {
      return br.pers.Count - pers.Count;
    }
  }

  internal class Level {
    internal int width;
    internal List<Claster> clasters;
    internal Level() {
      clasters = new List<Claster>();
    }
    /// <summary>
    /// Adds to width without resetting it, so calc must run once per Level. Widths 200 and 300 give
    /// 200 + 100 + 300 + 100 - 100 = 600; an empty level gives -100.
    /// </summary>
    internal void calc() {
      foreach (Claster cl in clasters) {
        width += cl.width + Arranger.H_CLA; // all clasters width
      }
      width -= Arranger.H_CLA; // except last
    }
  }

  internal class ByteBuffer {
    internal byte[] buf;
    int N; // current size
    internal int pos; // write at pos
    internal ByteBuffer(int n) {
      N = n;
      pos = 0;
      buf = new byte[n];
    }
    /// <summary>
    /// The buffer grows by 1024 when pos reaches N - 1, before the last slot is written. With n =
    /// 4, bytes go to 0, 1 and 2, then it grows to 1028. pos is the count of bytes written.
    /// </summary>
    internal ByteBuffer Append(byte b) {
      if (pos >= N - 1) {
        var newbuf = new byte[N + 1024];
        Array.Copy(buf, newbuf, N);
        buf = newbuf;
        N += 1024;
      }
      buf[pos++] = b;
      return this;
    }
  }
  // для выравнивания указанных пользователем кнопок по центру в нижней части формы.
  internal class CenterLayoutPanel: TableLayoutPanel {
    /// <summary>
    /// The two outer Percent columns take the spare width equally, so the autosized middle columns
    /// end up centered.
    /// </summary>
    internal CenterLayoutPanel(int n) {
      RowCount = 1;
      ColumnCount = n;
      AutoSize = true;
      AutoSizeMode = AutoSizeMode.GrowAndShrink;
      // первый и последний столбцы ширину берут в половину остатка, остальные равны тексту.
      for (int i = 0; i < n; i++) {
        if (i == 0 || i == n - 1) {
          ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        } else {
          ColumnStyles.Add(new ColumnStyle());
        }
      }
      ControlAdded += CenterLayoutPanel_ControlAdded;
    }
    // учитывать размер по тексту и ставить якоря в зависимости от номера столбца в ряду.
    private void CenterLayoutPanel_ControlAdded(object sender, ControlEventArgs e) {
      Control ctrl = e.Control;
      if (ctrl is Button) {
        ((Button) ctrl).AutoSize = true;
        ((Button) ctrl).AutoSizeMode = AutoSizeMode.GrowAndShrink;
      }
      // Anchoring follows the order controls are added. With three buttons, the first hugs the
      // right of column 0, the last hugs the left of the final column, and the middle one is
      // centered.
      int n = Controls.Count;
      if (n == 1) {
        ctrl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
      } else if (n == ColumnCount) {
        ctrl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
      } else {
        ctrl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
      }
    }
  }
  //*****************************  end class definitions  ***************************
}
