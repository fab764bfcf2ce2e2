// Stand-in for floor_plan.exe (Tool/Func/dist), the floor plan program AutoDrawCloud starts:
//   floor_plan.exe "<cloud .las or .pts>" "<mat.txt: the 3x3 rotation, one row a line>"
// It turns the cloud by the matrix, squares what is left of its main wall direction (as LineDetector does),
// rasterizes the plan (cells of 5 cm), closes it (one dilation, one erosion) and traces the outline of the
// largest region: the walls (each side moved to the median of the wall points beside it); the closed plan is
// printed on the standard output, two characters a cell, as a preview. Holes in the region
// (pillars) become the hatched polygons. Along each wall, stretches empty at 1.2-1.8 m above the floor are
// openings: a door when also empty at 0.3-0.8 m, else a window. Each wall of 1 m or more gets two deviations:
// the mean offset of its points from the wall line at a quarter and three quarters of its length.
// Writes, beside the cloud, result/floor_plan.json {"walls","doors","windows","polygons": [[[x,y],...],...]}
// and result/deviations.json (a JSON line per wall: line, direction1/2, value1/2, point1/2), in the cloud's
// units after the matrix. Exit code 0, or 1 (bad arguments) / 2 (too few points, no floor) with a message.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

public static class Program
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static int Main(string[] args)
    {
        double[][] pts; double[] m;
        try
        {
            pts = args[0].EndsWith(".las", StringComparison.OrdinalIgnoreCase) ? ReadLas(args[0]) : ReadPts(args[0]);
            m = File.ReadAllText(args[1]).Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, Inv)).ToArray();
            if (m.Length != 9) throw new FormatException("the matrix needs 9 numbers");
        }
        catch (Exception e) when (e is IOException || e is FormatException || e is IndexOutOfRangeException || e is UnauthorizedAccessException)
        {
            Console.Error.WriteLine("usage: floor_plan.exe <cloud.las|cloud.pts> <mat.txt>: " + e.Message);
            return 1;
        }
        foreach (double[] p in pts)
        {
            double x = p[0], y = p[1], z = p[2];
            p[0] = m[0] * x + m[1] * y + m[2] * z; p[1] = m[3] * x + m[4] * y + m[5] * z; p[2] = m[6] * x + m[7] * y + m[8] * z;
        }
        string result = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(args[0])), "result");
        string error = Plan(pts, out string floorPlan, out string deviations);
        if (error != null)
        {
            Console.Error.WriteLine(error);
            return 2;
        }
        Directory.CreateDirectory(result);
        File.WriteAllText(Path.Combine(result, "floor_plan.json"), floorPlan);
        File.WriteAllText(Path.Combine(result, "deviations.json"), deviations);
        Console.WriteLine("floor plan written to " + result);
        return 0;
    }

    /// <summary>LAS 1.0-1.4, any point format: X, Y, Z are the first three int32 of each record.</summary>
    static double[][] ReadLas(string path)
    {
        byte[] b = File.ReadAllBytes(path);
        if (b.Length < 227 || Encoding.ASCII.GetString(b, 0, 4) != "LASF") throw new FormatException("not a LAS file");
        long offset = BitConverter.ToUInt32(b, 96), n = BitConverter.ToUInt32(b, 107);
        int len = BitConverter.ToUInt16(b, 105);
        if (n == 0 && b[25] >= 4) n = (long)BitConverter.ToUInt64(b, 247);
        double[] s = { BitConverter.ToDouble(b, 131), BitConverter.ToDouble(b, 139), BitConverter.ToDouble(b, 147) };
        double[] o = { BitConverter.ToDouble(b, 155), BitConverter.ToDouble(b, 163), BitConverter.ToDouble(b, 171) };
        n = Math.Min(n, (b.Length - offset) / len);
        var pts = new double[n][];
        for (long i = 0; i < n; i++)
        {
            int at = (int)(offset + i * len);
            pts[i] = new double[3];
            for (int k = 0; k < 3; k++) pts[i][k] = BitConverter.ToInt32(b, at + 4 * k) * s[k] + o[k];
        }
        return pts;
    }

    /// <summary>PTS: the point count, then "x y z [...]" a line.</summary>
    static double[][] ReadPts(string path)
    {
        return File.ReadLines(path).Skip(1).Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            .Where(f => f.Length >= 3).Select(f => f.Take(3).Select(s => double.Parse(s, Inv)).ToArray()).ToArray();
    }

    static string Plan(double[][] pts, out string floorPlan, out string deviations)
    {
        floorPlan = deviations = null;
        if (pts.Length < 100) return "too few points: " + pts.Length;
        double diag = Math.Sqrt(Enumerable.Range(0, 3).Sum(k => Math.Pow(pts.Max(p => p[k]) - pts.Min(p => p[k]), 2)));
        double k1 = diag > 1000 ? 1000 : 1, c = 0.05 * k1; // units of a metre (mm or m), cell size
        double[] zs = pts.Select(p => p[2]).OrderBy(z => z).ToArray();
        double floor = zs[zs.Length / 50], ceil = zs[zs.Length - 1 - zs.Length / 50];
        if (zs.Count(z => Math.Abs(z - floor) < c) < zs.Length / 20) return "no floor found";
        double[][] band = pts.Where(p => p[2] > floor + 0.3 * k1 && p[2] < ceil - 0.1 * k1).ToArray();
        if (band.Length < 50) return "no wall points between floor and ceiling";

        // square what is left of the main wall direction: the sharpest x/y histograms of the wall points
        double best = 0, bestScore = -1;
        for (double step = 1, lo = -45, hi = 45; step >= 0.05; lo = best - step, hi = best + step, step /= 10)
            for (double a = lo; a < hi; a += step)
            {
                double s = Sharpness(band.Where((p, i) => i % (band.Length / 50000 + 1) == 0), a * Math.PI / 180, c / 5);
                if (s > bestScore) { bestScore = s; best = a; }
            }
        double th = best * Math.PI / 180, cos = Math.Cos(th), sin = Math.Sin(th);
        Func<double[], double[]> square = p => new[] { cos * p[0] - sin * p[1], sin * p[0] + cos * p[1], p[2] };
        Func<double, double, string> back = (x, y) => string.Format(Inv, "[{0:0.####}, {1:0.####}]", cos * x + sin * y, -sin * x + cos * y);
        var all = pts.Select(square).ToArray();
        band = band.Select(square).ToArray();

        // plan grid, closed, largest region
        double x0 = all.Min(p => p[0]) - 2 * c, y0 = all.Min(p => p[1]) - 2 * c;
        int nx = (int)((all.Max(p => p[0]) - x0) / c) + 3, ny = (int)((all.Max(p => p[1]) - y0) / c) + 3;
        var g = new bool[nx, ny];
        foreach (var p in all) g[(int)((p[0] - x0) / c), (int)((p[1] - y0) / c)] = true;
        g = Morph(Morph(g, true), false);
        for (int j = ny - 1; j >= 0; j--)
            Console.WriteLine(string.Concat(Enumerable.Range(0, nx).Select(i => g[i, j] ? "##" : "..")));
        var region = Largest(g);
        if (region == null) return "no outline found";
        var loops = Trace(region).Select(l => Simplify(l, 4)).ToList();
        var outer = loops.OrderBy(l => Area(l)).Last();
        var walls = new List<List<double[]>> { Refine(outer, band, x0, y0, c) };
        var holes = loops.Where(l => l != outer && -Area(l) >= 4)
            .Select(l => Refine(l, band, x0, y0, c)).ToList();

        // openings and deviations along each wall of the outline
        var doors = new List<string>(); var windows = new List<string>(); var devs = new StringBuilder();
        var w = walls[0];
        for (int i = 0; i < w.Count; i++)
        {
            double[] a = w[i], b = w[(i + 1) % w.Count];
            double len = Math.Abs(b[0] - a[0]) + Math.Abs(b[1] - a[1]);
            int ax = a[1] == b[1] ? 0 : 1;                      // the wall runs along x (0) or y (1)
            double dir = Math.Sign(b[ax] - a[ax]), line = a[1 - ax];
            var near = band.Where(p => Math.Abs(p[1 - ax] - line) < 2 * c && (p[ax] - a[ax]) * dir > 0 && (p[ax] - a[ax]) * dir < len).ToArray();
            int nb = (int)(len / c);
            var mid = new bool[nb]; var low = new bool[nb];
            foreach (var p in near)
            {
                int bin = Math.Min(nb - 1, (int)((p[ax] - a[ax]) * dir / c)); double h = p[2] - floor;
                if (h > 1.2 * k1 && h < 1.8 * k1) mid[bin] = true;
                if (h > 0.3 * k1 && h < 0.8 * k1) low[bin] = true;
            }
            for (int s = 1, e; s < nb - 1; s = e)
            {
                for (e = s; e < nb - 1 && !mid[e]; e++) ;
                if (e == s) { e++; continue; }
                if ((e - s) * c < 0.5 * k1) continue;
                bool door = Enumerable.Range(s, e - s).Count(j => low[j]) * 2 < e - s;
                double[] p0 = At(a, ax, dir, s * c), p1 = At(a, ax, dir, e * c);
                (door ? doors : windows).Add("[" + back(p0[0], p0[1]) + ", " + back(p1[0], p1[1]) + "]");
            }
            if (len < 1 * k1) continue;
            devs.Append("{\"line\": {\"start\": " + back(a[0], a[1]) + ", \"end\": " + back(b[0], b[1]) + "}");
            for (int q = 1; q <= 2; q++)
            {
                double t = len * (2 * q - 1) / 4;
                var stretch = near.Where(p => Math.Abs((p[ax] - a[ax]) * dir - t) < 0.1 * len).Select(p => p[1 - ax] - line).DefaultIfEmpty(0).Average();
                double[] p0 = At(a, ax, dir, t);
                string side = ax == 0 ? (stretch > 0 ? "up" : "down") : (stretch > 0 ? "right" : "left");
                devs.Append(string.Format(Inv, ", \"direction{0}\": \"{1}\", \"value{0}\": {2:0.####}, \"point{0}\": {3}", q, side, Math.Abs(stretch), back(p0[0], p0[1])));
            }
            devs.Append("}\n");
        }
        Func<List<double[]>, bool, string> poly = (l, close) => "[" + string.Join(", ", l.Concat(close ? l.Take(1) : l.Take(0)).Select(p => back(p[0], p[1]))) + "]";
        floorPlan = "{\"walls\": [" + string.Join(", ", walls.Select(l => poly(l, true))) + "], \"doors\": [" + string.Join(", ", doors)
            + "], \"windows\": [" + string.Join(", ", windows) + "], \"polygons\": [" + string.Join(", ", holes.Select(l => poly(l, false))) + "]}\n";
        deviations = devs.ToString();
        return null;
    }

    static double[] At(double[] a, int ax, double dir, double t) => ax == 0 ? new[] { a[0] + dir * t, a[1] } : new[] { a[0], a[1] + dir * t };

    static double Sharpness(IEnumerable<double[]> band, double th, double c)
    {
        var hx = new Dictionary<long, int>(); var hy = new Dictionary<long, int>();
        double cos = Math.Cos(th), sin = Math.Sin(th);
        foreach (var p in band)
        {
            long bx = (long)Math.Floor((cos * p[0] - sin * p[1]) / c), by = (long)Math.Floor((sin * p[0] + cos * p[1]) / c);
            hx[bx] = hx.TryGetValue(bx, out int u) ? u + 1 : 1; hy[by] = hy.TryGetValue(by, out int v) ? v + 1 : 1;
        }
        return hx.Values.Sum(v => (double)v * v) + hy.Values.Sum(v => (double)v * v);
    }

    /// <summary>One dilation (grow) or erosion of the grid by its 8 neighbours.</summary>
    static bool[,] Morph(bool[,] g, bool grow)
    {
        int nx = g.GetLength(0), ny = g.GetLength(1);
        var r = new bool[nx, ny];
        for (int i = 0; i < nx; i++)
            for (int j = 0; j < ny; j++)
            {
                bool any = false, every = true;
                for (int di = -1; di <= 1; di++)
                    for (int dj = -1; dj <= 1; dj++)
                    {
                        bool v = i + di >= 0 && j + dj >= 0 && i + di < nx && j + dj < ny && g[i + di, j + dj];
                        any |= v; every &= v;
                    }
                r[i, j] = grow ? any : every;
            }
        return r;
    }

    /// <summary>The largest 4-connected set of the grid's cells.</summary>
    static bool[,] Largest(bool[,] g)
    {
        int nx = g.GetLength(0), ny = g.GetLength(1);
        var label = new int[nx, ny]; int bestLabel = 0, bestSize = 0, next = 0;
        for (int i = 0; i < nx; i++)
            for (int j = 0; j < ny; j++)
            {
                if (!g[i, j] || label[i, j] != 0) continue;
                int size = 0; next++;
                var stack = new Stack<(int, int)>(); stack.Push((i, j)); label[i, j] = next;
                while (stack.Count > 0)
                {
                    var (a, b) = stack.Pop(); size++;
                    foreach (var (u, v) in new[] { (a + 1, b), (a - 1, b), (a, b + 1), (a, b - 1) })
                        if (u >= 0 && v >= 0 && u < nx && v < ny && g[u, v] && label[u, v] == 0) { label[u, v] = next; stack.Push((u, v)); }
                }
                if (size > bestSize) { bestSize = size; bestLabel = next; }
            }
        if (bestLabel == 0) return null;
        var r = new bool[nx, ny];
        for (int i = 0; i < nx; i++) for (int j = 0; j < ny; j++) r[i, j] = label[i, j] == bestLabel;
        return r;
    }

    /// <summary>The region's boundary loops along the cell edges (region on the left), corners only.</summary>
    static List<List<int[]>> Trace(bool[,] g)
    {
        int nx = g.GetLength(0), ny = g.GetLength(1);
        Func<int, int, bool> at = (i, j) => i >= 0 && j >= 0 && i < nx && j < ny && g[i, j];
        var edges = new Dictionary<(int, int), List<(int, int)>>();
        Action<int, int, int, int> add = (a, b, u, v) => { if (!edges.TryGetValue((a, b), out var l)) edges[(a, b)] = l = new List<(int, int)>(); l.Add((u, v)); };
        for (int i = 0; i < nx; i++)
            for (int j = 0; j < ny; j++)
            {
                if (!g[i, j]) continue;
                if (!at(i, j - 1)) add(i, j, i + 1, j);
                if (!at(i + 1, j)) add(i + 1, j, i + 1, j + 1);
                if (!at(i, j + 1)) add(i + 1, j + 1, i, j + 1);
                if (!at(i - 1, j)) add(i, j + 1, i, j);
            }
        var loops = new List<List<int[]>>();
        while (edges.Count > 0)
        {
            var start = edges.Keys.First(); var cur = start; (int, int) dirPrev = (0, 0), dirFirst = (0, 0);
            var loop = new List<int[]>();
            do
            {
                var outs = edges[cur];
                // at a vertex with two ways out keep the region's cells apart: turn left first
                var next = outs.OrderBy(o => Turn(dirPrev, (o.Item1 - cur.Item1, o.Item2 - cur.Item2))).First();
                outs.Remove(next); if (outs.Count == 0) edges.Remove(cur);
                var d = (next.Item1 - cur.Item1, next.Item2 - cur.Item2);
                if (d != dirPrev) loop.Add(new[] { cur.Item1, cur.Item2 });
                if (dirPrev == (0, 0)) dirFirst = d;
                dirPrev = d; cur = next;
            } while (cur != start);
            if (dirPrev == dirFirst) loop.RemoveAt(0);      // the start was no corner
            loops.Add(loop);
        }
        return loops;
    }

    /// <summary>Takes out the sides shorter than min cells (steps, notches): the shorter of the two sides beside one moves onto the longer.</summary>
    static List<int[]> Simplify(List<int[]> l, int min)
    {
        Func<int, int> len = k => Math.Abs(l[k][0] - l[(k + 1) % l.Count][0]) + Math.Abs(l[k][1] - l[(k + 1) % l.Count][1]);
        while (l.Count > 4)
        {
            int n = l.Count, i = Enumerable.Range(0, n).OrderBy(len).First(), prev = (i + n - 1) % n, next = (i + 1) % n;
            if (len(i) >= min) break;
            int ax = l[i][1] == l[next][1] ? 0 : 1, v = len(prev) >= len(next) ? l[i][ax] : l[next][ax];
            l[prev][ax] = l[i][ax] = l[next][ax] = l[(i + 2) % n][ax] = v;
            for (int k = 0; k < l.Count && l.Count > 2;)          // drop repeated and straight-through vertices
            {
                int[] a = l[(k + l.Count - 1) % l.Count], b = l[k], c = l[(k + 1) % l.Count];
                if ((a[0] == b[0] && b[0] == c[0]) || (a[1] == b[1] && b[1] == c[1])) { l.RemoveAt(k); k = Math.Max(0, k - 1); }
                else k++;
            }
        }
        return l;
    }

    static int Turn((int, int) a, (int, int) b) => a == (0, 0) ? 0 : a.Item1 * b.Item2 - a.Item2 * b.Item1 > 0 ? 0 : a == b ? 1 : 2;

    static double Area(List<int[]> l) => Enumerable.Range(0, l.Count).Sum(i => (double)l[i][0] * l[(i + 1) % l.Count][1] - (double)l[(i + 1) % l.Count][0] * l[i][1]) / 2;

    /// <summary>Moves each side of a traced loop to the median of the wall points beside it; corners where the sides meet.</summary>
    static List<double[]> Refine(List<int[]> loop, double[][] band, double x0, double y0, double c)
    {
        int n = loop.Count;
        var side = new double[n];
        for (int i = 0; i < n; i++)
        {
            int[] a = loop[i], b = loop[(i + 1) % n];
            int ax = a[1] == b[1] ? 0 : 1;
            double line = ax == 0 ? y0 + a[1] * c : x0 + a[0] * c, o = ax == 0 ? x0 : y0;
            double lo = o + Math.Min(a[ax], b[ax]) * c, hi = o + Math.Max(a[ax], b[ax]) * c;
            var near = band.Where(p => Math.Abs(p[1 - ax] - line) < 1.5 * c && p[ax] > lo + c && p[ax] < hi - c).Select(p => p[1 - ax]).OrderBy(v => v).ToArray();
            side[i] = near.Length >= 5 ? near[near.Length / 2] : line;
        }
        var r = new List<double[]>();
        for (int i = 0; i < n; i++)
        {
            int prev = (i + n - 1) % n;
            bool horizontal = loop[i][1] == loop[(i + 1) % n][1];
            r.Add(horizontal ? new[] { side[prev], side[i] } : new[] { side[i], side[prev] });
        }
        return r;
    }
}
