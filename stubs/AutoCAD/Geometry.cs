// Stand-in for AutoCAD's Autodesk.AutoCAD.Geometry: only the types and members the plug-in calls, with real math
// (4x4 homogeneous row-major matrices, points transformed as column vectors: p' = M * [x y z 1]).
// Extents3d is at the bottom, in Autodesk.AutoCAD.DatabaseServices, where the code names it (Group.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.Geometry
{
    public partial struct Point3d
    {
        private readonly double x, y, z;
        public Point3d(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public Point3d(double[] xyz) : this(xyz[0], xyz[1], xyz[2]) { }
        public double X => x;
        public double Y => y;
        public double Z => z;
        public static Point3d Origin => new Point3d(0, 0, 0);
        public double DistanceTo(Point3d p) => (p - this).Length;
        public double[] ToArray() => new[] { x, y, z };
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.x + v.X, p.y + v.Y, p.z + v.Z);
        public static Point3d operator *(Point3d p, double s) => new Point3d(p.x * s, p.y * s, p.z * s);
    }

    public partial struct Vector3d
    {
        private readonly double x, y, z;
        public Vector3d(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public double X => x;
        public double Y => y;
        public double Z => z;
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public double Length => Math.Sqrt(x * x + y * y + z * z);
        public Vector3d GetNormal() { double l = Length; return l == 0 ? this : new Vector3d(x / l, y / l, z / l); }
        public Vector3d MultiplyBy(double s) => this * s;
        public Vector3d CrossProduct(Vector3d v) => new Vector3d(y * v.z - z * v.y, z * v.x - x * v.z, x * v.y - y * v.x);
        public double GetAngleTo(Vector3d v)
        {
            double d = Length * v.Length;
            return d == 0 ? 0 : Math.Acos(Math.Max(-1, Math.Min(1, (x * v.x + y * v.y + z * v.z) / d)));
        }
        // A vector perpendicular to this one: the XY-plane normal (-y, x, 0) when it exists, else (z, 0, -x).
        public Vector3d GetPerpendicularVector() => (x != 0 || y != 0) ? new Vector3d(-y, x, 0) : new Vector3d(z, 0, -x);
        public static Vector3d operator -(Vector3d v) => new Vector3d(-v.x, -v.y, -v.z);
        public static Vector3d operator +(Vector3d v) => v;
        public static Vector3d operator *(Vector3d v, double s) => new Vector3d(v.x * s, v.y * s, v.z * s);
        public static Vector3d operator *(double s, Vector3d v) => v * s;
        /// <summary>
        /// Components are compared exactly here, while AutoCAD's == compares vectors within the
        /// global tolerance, so vectors that differ only by rounding are unequal in this stub.
        /// </summary>
        public static bool operator ==(Vector3d a, Vector3d b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);
        public override bool Equals(object o) => o is Vector3d v && this == v;
        public override int GetHashCode() => (x, y, z).GetHashCode();
    }

    public partial struct Point2d
    {
        private readonly double x, y;
        public Point2d(double x, double y) { this.x = x; this.y = y; }
        public double X => x;
        public double Y => y;
        public static Point2d Origin => new Point2d(0, 0);
        public double GetDistanceTo(Point2d p) { double dx = p.x - x, dy = p.y - y; return Math.Sqrt(dx * dx + dy * dy); }
        public bool IsEqualTo(Point2d p) => GetDistanceTo(p) <= 1e-10;
        public static Point2d operator +(Point2d p, Vector2d v) => new Point2d(p.x + v.X, p.y + v.Y);
    }

    public partial struct Vector2d
    {
        private readonly double x, y;
        public Vector2d(double x, double y) { this.x = x; this.y = y; }
        public double X => x;
        public double Y => y;
        public static Vector2d XAxis => new Vector2d(1, 0);
        public static Vector2d YAxis => new Vector2d(0, 1);
        public static Vector2d operator -(Vector2d v) => new Vector2d(-v.x, -v.y);
        public static Vector2d operator *(Vector2d v, double s) => new Vector2d(v.x * s, v.y * s);
    }

    // 4x4 row-major: this[row, col]; new Matrix3d(double[16]) and ToArray() use the same order (translation in [3], [7], [11]).
    public partial struct Matrix3d
    {
        private readonly double[] m; // null for default(Matrix3d), read as all zeros
        public Matrix3d(double[] data)
        {
            if (data == null || data.Length != 16) throw new ArgumentException("Matrix3d needs 16 values.", nameof(data));
            m = (double[])data.Clone();
        }
        public double this[int row, int column] => m == null ? 0 : m[row * 4 + column];
        public double[] ToArray() => m == null ? new double[16] : (double[])m.Clone();
        public static Matrix3d Identity => new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });
        public static Matrix3d Displacement(Vector3d v) =>
            new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });

        // Maps the "from" system onto the "to" system: the point with coordinates (a, b, c) in "from"
        // goes to the point with the same coordinates (a, b, c) in "to".
        public static Matrix3d AlignCoordinateSystem(Point3d fromOrigin, Vector3d fromXAxis, Vector3d fromYAxis, Vector3d fromZAxis,
            Point3d toOrigin, Vector3d toXAxis, Vector3d toYAxis, Vector3d toZAxis) =>
            Frame(toOrigin, toXAxis, toYAxis, toZAxis) * Frame(fromOrigin, fromXAxis, fromYAxis, fromZAxis).Inverse();

        private static Matrix3d Frame(Point3d o, Vector3d x, Vector3d y, Vector3d z) =>
            new Matrix3d(new double[] { x.X, y.X, z.X, o.X, x.Y, y.Y, z.Y, o.Y, x.Z, y.Z, z.Z, o.Z, 0, 0, 0, 1 });

        // General inverse (Gauss-Jordan with partial pivoting); throws on a singular matrix.
        public Matrix3d Inverse()
        {
            double[] a = ToArray(), inv = Identity.m;
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r * 4 + c]) > Math.Abs(a[p * 4 + c])) p = r;
                if (Math.Abs(a[p * 4 + c]) < 1e-300) throw new InvalidOperationException("Matrix3d is singular.");
                if (p != c)
                    for (int k = 0; k < 4; k++)
                    {
                        double t = a[c * 4 + k]; a[c * 4 + k] = a[p * 4 + k]; a[p * 4 + k] = t;
                        t = inv[c * 4 + k]; inv[c * 4 + k] = inv[p * 4 + k]; inv[p * 4 + k] = t;
                    }
                double d = a[c * 4 + c];
                for (int k = 0; k < 4; k++) { a[c * 4 + k] /= d; inv[c * 4 + k] /= d; }
                for (int r = 0; r < 4; r++)
                {
                    if (r == c) continue;
                    double f = a[r * 4 + c];
                    if (f == 0) continue;
                    for (int k = 0; k < 4; k++) { a[r * 4 + k] -= f * a[c * 4 + k]; inv[r * 4 + k] -= f * inv[c * 4 + k]; }
                }
            }
            return new Matrix3d(inv);
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            var r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    double s = 0;
                    for (int k = 0; k < 4; k++) s += a[i, k] * b[k, j];
                    r[i * 4 + j] = s;
                }
            return new Matrix3d(r);
        }

        public static Point3d operator *(Matrix3d a, Point3d p)
        {
            double x = a[0, 0] * p.X + a[0, 1] * p.Y + a[0, 2] * p.Z + a[0, 3];
            double y = a[1, 0] * p.X + a[1, 1] * p.Y + a[1, 2] * p.Z + a[1, 3];
            double z = a[2, 0] * p.X + a[2, 1] * p.Y + a[2, 2] * p.Z + a[2, 3];
            double w = a[3, 0] * p.X + a[3, 1] * p.Y + a[3, 2] * p.Z + a[3, 3];
            return (w == 1 || w == 0) ? new Point3d(x, y, z) : new Point3d(x / w, y / w, z / w);
        }

        public static bool operator ==(Matrix3d a, Matrix3d b)
        {
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    if (a[i, j] != b[i, j]) return false;
            return true;
        }
        public static bool operator !=(Matrix3d a, Matrix3d b) => !(a == b);
        public override bool Equals(object o) => o is Matrix3d b && this == b;
        public override int GetHashCode() { int h = 17; foreach (double v in ToArray()) h = h * 31 + v.GetHashCode(); return h; }
    }

    public partial class LineSegment3d
    {
        public LineSegment3d(Point3d startPoint, Point3d endPoint) { StartPoint = startPoint; EndPoint = endPoint; }
        public LineSegment3d(Point3d startPoint, Vector3d vector) : this(startPoint, startPoint + vector) { }
        public Point3d StartPoint { get; }
        public Point3d EndPoint { get; }
        public Vector3d Direction => (EndPoint - StartPoint).GetNormal();
        public double Length => StartPoint.DistanceTo(EndPoint);
    }

    public partial class Point3dCollection : IEnumerable<Point3d>
    {
        private readonly List<Point3d> items = new List<Point3d>();
        public void Add(Point3d value) => items.Add(value);
        public int Count => items.Count;
        public Point3d this[int index] { get => items[index]; set => items[index] = value; }
        public IEnumerator<Point3d> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class Point2dCollection : IEnumerable<Point2d>
    {
        private readonly List<Point2d> items = new List<Point2d>();
        public void Add(Point2d value) => items.Add(value);
        public int Count => items.Count;
        public Point2d this[int index] { get => items[index]; set => items[index] = value; }
        public IEnumerator<Point2d> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class DoubleCollection : IEnumerable<double>
    {
        private readonly List<double> items = new List<double>();
        public void Add(double value) => items.Add(value);
        public int Count => items.Count;
        public double this[int index] { get => items[index]; set => items[index] = value; }
        public IEnumerator<double> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    // new Extents3d() is empty: the first AddPoint sets both corners, later ones grow the box.
    public partial struct Extents3d
    {
        private Point3d min, max;
        private bool set;
        public Extents3d(Point3d min, Point3d max) { this.min = min; this.max = max; set = true; }
        public Point3d MinPoint => min;
        public Point3d MaxPoint => max;
        public void AddPoint(Point3d p)
        {
            if (!set) { min = max = p; set = true; return; }
            min = new Point3d(Math.Min(min.X, p.X), Math.Min(min.Y, p.Y), Math.Min(min.Z, p.Z));
            max = new Point3d(Math.Max(max.X, p.X), Math.Max(max.Y, p.Y), Math.Max(max.Z, p.Z));
        }
    }
}
