// Stand-in for AutoCAD's drawing entities (Autodesk.AutoCAD.DatabaseServices): geometry kept in memory, the
// members the plug-in calls, each written to and read from DXF by Dxf.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum Poly3dType { SimplePoly = 0 }
    public enum SectionState { Plane = 1, Boundary = 2 }
    public enum HatchLoopTypes { External = 1 }
    public enum HatchPatternType { PreDefined = 1 }

    public partial class DBPoint : Entity
    {
        public Point3d Position { get; set; }
        public DBPoint() { }
        public DBPoint(Point3d position) { Position = position; }
        internal override IEnumerable<Point3d> Points => new[] { Position };
        public override void TransformBy(Matrix3d m) => Position = m * Position;
    }

    public abstract partial class Curve : Entity
    {
        public virtual Point3d StartPoint { get; set; }
        public virtual Point3d EndPoint { get; set; }
        public virtual bool Closed { get; set; }
    }

    public partial class Line : Curve
    {
        public Line() { }
        public Line(Point3d start, Point3d end) { StartPoint = start; EndPoint = end; }
        public double Length => StartPoint.DistanceTo(EndPoint);
        internal override IEnumerable<Point3d> Points => new[] { StartPoint, EndPoint };
        public override void TransformBy(Matrix3d m) { StartPoint = m * StartPoint; EndPoint = m * EndPoint; }
    }

    public partial class Xline : Line
    {
        /// <summary>
        /// Xline derives from Line here and Ray from Xline, whereas in AutoCAD both derive directly
        /// from Curve, so in this stub a ray or xline also passes an "is Line" test; the base and
        /// second points are simply the line's start and end.
        /// </summary>
        public Point3d BasePoint { get => StartPoint; set => StartPoint = value; }
        public Point3d SecondPoint { get => EndPoint; set => EndPoint = value; }
    }

    public partial class Ray : Xline { }

    public partial class Circle : Curve
    {
        public Point3d Center { get; set; }
        public double Radius { get; set; }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public Circle() { }
        public Circle(Point3d center, Vector3d normal, double radius) { Center = center; Normal = normal; Radius = radius; }
        internal override IEnumerable<Point3d> Points => new[] { Center + new Vector3d(-Radius, -Radius, 0), Center + new Vector3d(Radius, Radius, 0) };
        /// <summary>
        /// Only the centre is moved and the radius rescaled, and the normal stays as it is, while
        /// AutoCAD's TransformBy also turns the normal.
        /// </summary>
        public override void TransformBy(Matrix3d m) { var r = Center + new Vector3d(Radius, 0, 0); Center = m * Center; Radius = Center.DistanceTo(m * r); }
    }

    public partial class Arc : Curve
    {
        public Point3d Center { get; set; }
        public double Radius { get; set; }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
        public Arc() { }
        public Arc(Point3d center, Vector3d normal, double radius, double startAngle, double endAngle)
        { Center = center; Normal = normal; Radius = radius; StartAngle = startAngle; EndAngle = endAngle; }
        private Point3d At(double a) => Center + new Vector3d(Radius * Math.Cos(a), Radius * Math.Sin(a), 0);
        public override Point3d StartPoint { get => At(StartAngle); set => StartAngle = Math.Atan2(value.Y - Center.Y, value.X - Center.X); }
        public override Point3d EndPoint { get => At(EndAngle); set => EndAngle = Math.Atan2(value.Y - Center.Y, value.X - Center.X); }
        internal override IEnumerable<Point3d> Points => new[] { StartPoint, EndPoint };
        public override void TransformBy(Matrix3d m) { var s = m * StartPoint; var e = m * EndPoint; Center = m * Center; StartPoint = s; EndPoint = e; }
    }

    public partial class Polyline : Curve
    {
        internal readonly List<Point2d> Vertices = new List<Point2d>();
        public double Elevation { get; set; }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public int NumberOfVertices => Vertices.Count;
        /// <summary>
        /// Bulge and both widths are ignored, so every segment stays straight and thin, while
        /// AutoCAD's Polyline keeps them per vertex.
        /// </summary>
        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth) => Vertices.Insert(index, pt);
        public Point2d GetPoint2dAt(int index) => Vertices[index];
        public Point3d GetPoint3dAt(int index) => Wcs(Vertices[index]);
        public void SetPointAt(int index, Point2d pt) => Vertices[index] = pt;
        internal override IEnumerable<Point3d> Points => Vertices.Select(Wcs);
        // vertices and elevation are in the plane of Normal (DXF's arbitrary axis rule; x, y, Elevation for the z normal)
        private Point3d Wcs(Point2d v)
        {
            Vector3d ax = (Math.Abs(Normal.X) < 1.0 / 64 && Math.Abs(Normal.Y) < 1.0 / 64 ? Vector3d.YAxis : Vector3d.ZAxis).CrossProduct(Normal).GetNormal();
            return Point3d.Origin + ax * v.X + Normal.CrossProduct(ax).GetNormal() * v.Y + Normal * Elevation;
        }
        public override void TransformBy(Matrix3d m)
        {
            // Normal is left unchanged and Elevation takes the z of the last vertex, while AutoCAD
            // transforms the normal along with the vertices.
            for (int i = 0; i < Vertices.Count; i++) { var p = m * GetPoint3dAt(i); Vertices[i] = new Point2d(p.X, p.Y); Elevation = p.Z; }
        }
    }

    public partial class PolylineVertex3d : Entity
    {
        public Point3d Position { get; set; }
        public PolylineVertex3d() { }
        public PolylineVertex3d(Point3d position) { Position = position; }
        internal override IEnumerable<Point3d> Points => new[] { Position };
        public override void TransformBy(Matrix3d m) => Position = m * Position;
    }

    public partial class Polyline3d : Curve, IEnumerable
    {
        internal readonly List<PolylineVertex3d> Vertices = new List<PolylineVertex3d>();
        public Polyline3d() { }
        public Polyline3d(Poly3dType type, Point3dCollection vertices, bool closed)
        {
            Closed = closed;
            foreach (Point3d p in vertices) Vertices.Add(new PolylineVertex3d(p));
        }
        public override Point3d StartPoint { get => Vertices[0].Position; set => Vertices[0].Position = value; }
        public override Point3d EndPoint { get => Vertices[Vertices.Count - 1].Position; set => Vertices[Vertices.Count - 1].Position = value; }
        public IEnumerator GetEnumerator() => Vertices.Select(v => Database.Register(v).ObjectId).ToList().GetEnumerator();
        internal override IEnumerable<Point3d> Points => Vertices.Select(v => v.Position);
        public override void TransformBy(Matrix3d m) { foreach (var v in Vertices) v.TransformBy(m); }
    }

    public partial class DBText : Entity
    {
        public Point3d Position { get; set; }
        public string TextString { get; set; } = "";
        public double Height { get; set; } = 2.5;
        public double Rotation { get; set; }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public ObjectId TextStyleId { get; set; }
        internal override IEnumerable<Point3d> Points => new[] { Position, Position + new Vector3d(Height * TextString.Length * 0.7, Height, 0) };
        /// <summary>
        /// Only Position moves, while AutoCAD's TransformBy also changes the text's rotation,
        /// height and normal.
        /// </summary>
        public override void TransformBy(Matrix3d m) => Position = m * Position;
    }

    public partial class BlockReference : Entity
    {
        public Point3d Position { get; set; }
        public ObjectId BlockTableRecord { get; }
        public double Rotation { get; set; }
        public string Name => ((BlockTableRecord)BlockTableRecord.mObj).Name;
        public BlockReference(Point3d position, ObjectId blockTableRecord) { Position = position; BlockTableRecord = blockTableRecord; }
        internal override IEnumerable<Point3d> Points => ((BlockTableRecord)BlockTableRecord.mObj).Entities.SelectMany(e => e.Points).Select(p => p + new Vector3d(Position.X, Position.Y, Position.Z));
        /// <summary>
        /// Only Position moves, while AutoCAD's TransformBy also changes the reference's rotation,
        /// scale factors and normal.
        /// </summary>
        public override void TransformBy(Matrix3d m) => Position = m * Position;
    }

    public abstract partial class Dimension : Entity
    {
        public string DimensionText { get; set; } = "";
        public ObjectId DimensionStyle { get; set; }
    }

    public partial class AlignedDimension : Dimension
    {
        public Point3d XLine1Point { get; set; }
        public Point3d XLine2Point { get; set; }
        public Point3d DimLinePoint { get; set; }
        public AlignedDimension() { }
        public AlignedDimension(Point3d xLine1Point, Point3d xLine2Point, Point3d dimLinePoint, string dimensionText, ObjectId dimensionStyle)
        { XLine1Point = xLine1Point; XLine2Point = xLine2Point; DimLinePoint = dimLinePoint; DimensionText = dimensionText; DimensionStyle = dimensionStyle; }
        internal override IEnumerable<Point3d> Points => new[] { XLine1Point, XLine2Point, DimLinePoint };
        public override void TransformBy(Matrix3d m) { XLine1Point = m * XLine1Point; XLine2Point = m * XLine2Point; DimLinePoint = m * DimLinePoint; }
    }

    public partial class Hatch : Entity
    {
        internal readonly List<List<Point2d>> Loops = new List<List<Point2d>>();
        public string PatternName { get; private set; } = "SOLID";
        public HatchPatternType PatternType { get; private set; }
        public double PatternScale { get; set; } = 1;
        /// <summary>
        /// Loop type and bulges are ignored, so each loop is kept as straight edges only, unlike
        /// AutoCAD, which keeps arc segments in hatch loops.
        /// </summary>
        public void AppendLoop(HatchLoopTypes loopType, Point2dCollection vertices, DoubleCollection bulges) => Loops.Add(vertices.Cast<Point2d>().ToList());
        public void SetHatchPattern(HatchPatternType patternType, string patternName) { PatternType = patternType; PatternName = patternName; }
        /// <summary>
        /// The body is empty: AutoCAD computes the hatch's pattern lines here, but this stub
        /// computes nothing.
        /// </summary>
        public void EvaluateHatch(bool underEstimateNumLines) { }
        internal override IEnumerable<Point3d> Points => Loops.SelectMany(l => l).Select(p => new Point3d(p.X, p.Y, 0));
        public override void TransformBy(Matrix3d m)
        {
            foreach (var l in Loops) for (int i = 0; i < l.Count; i++) { var p = m * new Point3d(l[i].X, l[i].Y, 0); l[i] = new Point2d(p.X, p.Y); }
        }
    }

    /// <summary>A section object: its boundary points (raising Modified when one is changed) and directions.</summary>
    public partial class Section : Entity
    {
        public sealed class BoundaryList : Collection<Point3d>
        {
            internal Section Owner;
            protected override void SetItem(int index, Point3d item) { base.SetItem(index, item); Owner?.OnModified(); }
        }
        private SectionState mState = SectionState.Plane;
        private Vector3d mVerticalDirection;
        public BoundaryList Boundary { get; } = new BoundaryList();
        public Vector3d ViewingDirection { get; private set; }
        public Vector3d Normal => Cross(mVerticalDirection, Boundary[1] - Boundary[0]);
        public Vector3d VerticalDirection { get => mVerticalDirection; set { mVerticalDirection = value; OnModified(); } }
        public SectionState State { get => mState; set { mState = value; OnModified(); } }
        public string Name { get; set; } = "";
        public Section(Point3dCollection vertices, Vector3d verticalDirection)
            : this(vertices, verticalDirection, Cross(verticalDirection, vertices[1] - vertices[0])) { }
        private static Vector3d Cross(Vector3d a, Vector3d b)
        {
            var c = new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
            return c.GetNormal();
        }
        public Section(Point3dCollection vertices, Vector3d verticalDirection, Vector3d viewingDirection)
        {
            foreach (Point3d p in vertices) Boundary.Add(p);
            while (Boundary.Count < 4) Boundary.Add(Boundary[Boundary.Count - 1]);
            Boundary.Owner = this;
            mVerticalDirection = verticalDirection; ViewingDirection = viewingDirection;
        }
        internal override IEnumerable<Point3d> Points => Boundary;
        /// <summary>Moves the whole boundary, then raises Modified once (as a grip edit of the section does).</summary>
        public override void TransformBy(Matrix3d m)
        {
            Boundary.Owner = null;
            for (int i = 0; i < Boundary.Count; i++) Boundary[i] = m * Boundary[i];
            Boundary.Owner = this;
            OnModified();
        }
    }
}
