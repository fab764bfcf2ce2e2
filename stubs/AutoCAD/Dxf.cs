// Stand-in for AutoCAD's drawing files: a Database is saved as DXF text (SaveAs) and read back from DXF
// (opening a drawing, the template, Database.DxfIn), with its layers, blocks and entities.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class Database
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// The version argument is not used, so every version gives this same DXF text, while
        /// AutoCAD writes a drawing in the format of the version passed.
        /// </summary>
        private void WriteDxf(string fileName, DwgVersion version)
        {
            using (var w = new StreamWriter(fileName))
            {
                void G(int code, object value) { w.WriteLine(code); w.WriteLine(value is double d ? d.ToString("R", Inv) : Convert.ToString(value, Inv)); }
                void P(int code, Point3d p) { G(code, p.X); G(code + 10, p.Y); G(code + 20, p.Z); }
                G(0, "SECTION"); G(2, "TABLES"); G(0, "TABLE"); G(2, "LAYER");
                foreach (LayerTableRecord l in Layers.mRecords.Where(r => !r.IsErased)) { G(0, "LAYER"); G(2, l.Name); G(62, l.Color.ColorIndex); }
                G(0, "ENDTAB"); WriteVports(G); G(0, "ENDSEC");
                G(0, "SECTION"); G(2, "BLOCKS");
                foreach (BlockTableRecord b in Blocks.mRecords.Where(r => !r.IsErased && !r.Name.StartsWith("*")))
                {
                    G(0, "BLOCK"); G(2, b.Name); P(10, b.Origin);
                    foreach (var e in b.Entities.Where(e => !e.IsErased)) WriteEntity(e, G, P);
                    G(0, "ENDBLK");
                }
                G(0, "ENDSEC");
                G(0, "SECTION"); G(2, "ENTITIES");
                foreach (var e in ModelSpace.Entities.Where(e => !e.IsErased)) WriteEntity(e, G, P);
                G(0, "ENDSEC"); G(0, "EOF");
            }
            Filename = fileName;
        }

        private static void WriteEntity(Entity e, Action<int, object> G, Action<int, Point3d> P)
        {
            // Xlines, rays and any type not listed are left out of the file, whereas AutoCAD
            // writes XLINE and RAY entities and every other kind of entity the drawing holds.
            string type = e is DBPoint ? "POINT" : e is Xline || e is Ray ? null : e is Line ? "LINE" : e is Circle ? "CIRCLE" : e is Arc ? "ARC"
                : e is Polyline ? "LWPOLYLINE" : e is Polyline3d ? "POLYLINE" : e is DBText ? "TEXT" : e is BlockReference ? "INSERT"
                : e is AlignedDimension ? "DIMENSION" : e is Hatch ? "HATCH" : e is Section ? "SECTIONOBJECT" : null;
            if (type == null) return;
            G(0, type); G(5, e.Handle.ToString("X")); G(8, e.Layer); G(62, e.ColorIndex);
            switch (e)
            {
                case DBPoint p: P(10, p.Position); break;
                case Line l: P(10, l.StartPoint); P(11, l.EndPoint); break;
                case Circle c: P(10, c.Center); G(40, c.Radius); break;
                case Arc a: P(10, a.Center); G(40, a.Radius); G(50, a.StartAngle * 180 / Math.PI); G(51, a.EndAngle * 180 / Math.PI); break;
                case Polyline pl:
                    G(90, pl.NumberOfVertices); G(70, pl.Closed ? 1 : 0); G(38, pl.Elevation); P(210, Point3d.Origin + pl.Normal);
                    foreach (var v in pl.Vertices) { G(10, v.X); G(20, v.Y); }
                    break;
                case Polyline3d p3:
                    G(66, 1); G(70, 8 | (p3.Closed ? 1 : 0));
                    foreach (var v in p3.Vertices) { G(0, "VERTEX"); G(8, e.Layer); P(10, v.Position); G(70, 32); }
                    G(0, "SEQEND");
                    break;
                case DBText t: P(10, t.Position); G(40, t.Height); G(1, t.TextString); G(50, t.Rotation * 180 / Math.PI); break;
                case BlockReference br: G(2, br.Name); P(10, br.Position); G(50, br.Rotation * 180 / Math.PI); break;
                case AlignedDimension d: G(70, 1); P(10, d.DimLinePoint); G(1, d.DimensionText); P(13, d.XLine1Point); P(14, d.XLine2Point); break;
                case Hatch h:
                    G(2, h.PatternName); G(41, h.PatternScale); G(91, h.Loops.Count);
                    foreach (var loop in h.Loops) { G(93, loop.Count); foreach (var v in loop) { G(10, v.X); G(20, v.Y); } }
                    break;
                case Section s:
                    G(70, (int)s.State); P(11, new Point3d(s.VerticalDirection.X, s.VerticalDirection.Y, s.VerticalDirection.Z)); P(12, new Point3d(s.ViewingDirection.X, s.ViewingDirection.Y, s.ViewingDirection.Z));
                    foreach (var v in s.Boundary) P(10, v);
                    break;
            }
        }

        /// <summary>Reads a DXF file's layers, blocks and entities into this drawing (as DXFIN does).</summary>
        public void DxfIn(string fileName, string logFileName) => ReadDxf(fileName);

        /// <summary>
        /// The log file name given to DxfIn is ignored and no log is written, while AutoCAD's DxfIn
        /// writes its log to that file.
        /// </summary>
        internal void ReadDxf(string fileName)
        {
            string[] lines = File.ReadAllLines(fileName);
            var pairs = new List<(int code, string value)>();
            for (int i = 0; i + 1 < lines.Length; i += 2)
                if (int.TryParse(lines[i].Trim(), out int code)) pairs.Add((code, lines[i + 1].Trim()));
            string section = null;
            BlockTableRecord block = null;
            for (int i = 0; i < pairs.Count;)
            {
                var (code, value) = pairs[i];
                int end = i + 1;
                while (end < pairs.Count && pairs[end].code != 0) end++;
                var g = pairs.GetRange(i + 1, end - i - 1);
                if (code == 0 && value == "SECTION") section = g.FirstOrDefault(p => p.code == 2).value;
                else if (code == 0 && value == "LAYER" && section == "TABLES")
                {
                    string name = Str(g, 2);
                    // A negative colour number, which in DXF marks a layer that is off, only loses
                    // its sign here, so the layer stays on, unlike in AutoCAD.
                    if (!Layers.Has(name)) Layers.Add(new LayerTableRecord { Name = name, Color = Color.FromColorIndex(ColorMethod.ByAci, (short)Math.Abs(Num(g, 62, 7))) });
                }
                else if (code == 0 && (value == "TABLE" || value == "VPORT") && section == "TABLES") ReadVport(value, g);
                else if (code == 0 && value == "BLOCK")
                {
                    string name = Str(g, 2);
                    block = Blocks.Has(name) ? (BlockTableRecord)Blocks[name].mObj : (BlockTableRecord)Blocks.Add(new BlockTableRecord { Name = name, Origin = Pt(g, 10) }).mObj;
                }
                else if (code == 0 && value == "ENDBLK") block = null;
                else if (code == 0 && (section == "ENTITIES" || (section == "BLOCKS" && block != null)))
                {
                    if (value == "POLYLINE")
                    {
                        var poly = new Polyline3d { Closed = ((int)Num(g, 70, 0) & 1) == 1 };
                        while (end < pairs.Count && pairs[end].value != "SEQEND")
                        {
                            int vEnd = end + 1;
                            while (vEnd < pairs.Count && pairs[vEnd].code != 0) vEnd++;
                            if (pairs[end].value == "VERTEX") poly.Vertices.Add(new PolylineVertex3d(Pt(pairs.GetRange(end + 1, vEnd - end - 1), 10)));
                            end = vEnd;
                        }
                        Add(poly, g, block);
                    }
                    else
                    {
                        // Entity types that ReadEntity does not handle, such as MTEXT or SPLINE,
                        // are dropped, while AutoCAD's DXFIN reads every standard entity type.
                        Entity e = ReadEntity(value, g);
                        if (e != null) Add(e, g, block);
                    }
                }
                i = end;
                if (i < pairs.Count && pairs[i].value == "SEQEND") i++;
            }
        }

        private void Add(Entity e, List<(int code, string value)> g, BlockTableRecord block)
        {
            string layer = Str(g, 8) ?? "0";
            if (!Layers.Has(layer)) Layers.Add(new LayerTableRecord { Name = layer });
            e.Layer = layer;
            int color = (int)Num(g, 62, 256);
            e.ColorIndex = color;
            (block ?? ModelSpace).AppendEntity(e);
        }

        private Entity ReadEntity(string type, List<(int code, string value)> g)
        {
            switch (type)
            {
                case "POINT": return new DBPoint(Pt(g, 10));
                case "LINE": return new Line(Pt(g, 10), Pt(g, 11));
                // Circles and arcs are always read with the Z axis as normal, because no 210 group
                // is written or read for them, while AutoCAD keeps their extrusion direction.
                case "CIRCLE": return new Circle(Pt(g, 10), Vector3d.ZAxis, Num(g, 40, 0));
                case "ARC": return new Arc(Pt(g, 10), Vector3d.ZAxis, Num(g, 40, 0), Num(g, 50, 0) * Math.PI / 180, Num(g, 51, 0) * Math.PI / 180);
                case "TEXT": return new DBText { Position = Pt(g, 10), Height = Num(g, 40, 2.5), TextString = Str(g, 1) ?? "", Rotation = Num(g, 50, 0) * Math.PI / 180 };
                case "INSERT": return Blocks.Has(Str(g, 2)) ? new BlockReference(Pt(g, 10), Blocks[Str(g, 2)]) { Rotation = Num(g, 50, 0) * Math.PI / 180 } : null;
                case "DIMENSION": return new AlignedDimension(Pt(g, 13), Pt(g, 14), Pt(g, 10), Str(g, 1) ?? "", ObjectId.Null);
                case "LWPOLYLINE":
                    var pl = new Polyline { Closed = ((int)Num(g, 70, 0) & 1) == 1, Elevation = Num(g, 38, 0), Normal = new Vector3d(Num(g, 210, 0), Num(g, 220, 0), Num(g, 230, 1)) };
                    var xs = g.Where(p => p.code == 10).Select(p => D(p.value)).ToList();
                    var ys = g.Where(p => p.code == 20).Select(p => D(p.value)).ToList();
                    for (int i = 0; i < xs.Count; i++) pl.AddVertexAt(i, new Point2d(xs[i], ys[i]), 0, 0, 0);
                    return pl;
                case "HATCH":
                    var h = new Hatch { PatternScale = Num(g, 41, 1) };
                    h.SetHatchPattern(HatchPatternType.PreDefined, Str(g, 2) ?? "SOLID");
                    int k = g.FindIndex(p => p.code == 93);
                    while (k >= 0 && k < g.Count && g[k].code == 93)
                    {
                        int n = int.Parse(g[k].value);
                        var loop = new Point2dCollection();
                        for (int j = 0; j < n; j++) loop.Add(new Point2d(D(g[k + 1 + 2 * j].value), D(g[k + 2 + 2 * j].value)));
                        h.AppendLoop(HatchLoopTypes.External, loop, new DoubleCollection());
                        k += 1 + 2 * n;
                    }
                    return h;
                case "SECTIONOBJECT":
                    var pts = new Point3dCollection();
                    var bx = g.Where(p => p.code == 10).ToList(); var by = g.Where(p => p.code == 20).ToList(); var bz = g.Where(p => p.code == 30).ToList();
                    for (int i = 0; i < bx.Count; i++) pts.Add(new Point3d(D(bx[i].value), D(by[i].value), D(bz[i].value)));
                    var sec = new Section(pts, Pt(g, 11) - Point3d.Origin, Pt(g, 12) - Point3d.Origin);
                    sec.State = (SectionState)(int)Num(g, 70, 1);
                    return sec;
            }
            return null;
        }

        private static double D(string s) => double.Parse(s, Inv);
        private static string Str(List<(int code, string value)> g, int code) => g.FirstOrDefault(p => p.code == code).value;
        private static double Num(List<(int code, string value)> g, int code, double def) { var s = Str(g, code); return s == null ? def : D(s); }
        private static Point3d Pt(List<(int code, string value)> g, int code) => new Point3d(Num(g, code, 0), Num(g, code + 10, 0), Num(g, code + 20, 0));
    }
}
