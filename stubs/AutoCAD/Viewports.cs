// Stand-in for AutoCAD's viewport table: the tiled viewports of one configuration share a name ("*Active"), so the
// table takes a record whose name it already has; drawings save and read it as the DXF VPORT table (Dxf.cs).
using System;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class ViewportTable
    {
        public ObjectId Add(ViewportTableRecord record)
        {
            Database.Register(record);
            record.OwnerId = ObjectId;
            mRecords.Add(record);
            return record.ObjectId;
        }
    }

    public partial class Database
    {
        private ViewportTable Vports => (ViewportTable)ViewportTableId.mObj;

        private void WriteVports(Action<int, object> G)
        {
            G(0, "TABLE"); G(2, "VPORT");
            foreach (ViewportTableRecord v in Vports.mRecords.Where(r => !r.IsErased))
            {
                G(0, "VPORT"); G(2, v.Name); G(10, v.LowerLeftCorner.X); G(20, v.LowerLeftCorner.Y); G(11, v.UpperRightCorner.X); G(21, v.UpperRightCorner.Y);
                G(12, v.CenterPoint.X); G(22, v.CenterPoint.Y); G(16, v.ViewDirection.X); G(26, v.ViewDirection.Y); G(36, v.ViewDirection.Z);
                G(40, v.Height); G(41, v.Height == 0 ? 1 : v.Width / v.Height);
            }
            G(0, "ENDTAB");
        }

        /// <summary>A VPORT table read from a file replaces the drawing's default viewport.</summary>
        private void ReadVport(string type, System.Collections.Generic.List<(int code, string value)> g)
        {
            if (type == "TABLE") { if (Str(g, 2) == "VPORT") Vports.mRecords.Clear(); return; }
            Vports.Add(new ViewportTableRecord
            {
                Name = Str(g, 2), LowerLeftCorner = new Point2d(Num(g, 10, 0), Num(g, 20, 0)), UpperRightCorner = new Point2d(Num(g, 11, 1), Num(g, 21, 1)),
                CenterPoint = new Point2d(Num(g, 12, 0), Num(g, 22, 0)), ViewDirection = Pt(g, 16) - Point3d.Origin,
                Height = Num(g, 40, 100), Width = Num(g, 40, 100) * Num(g, 41, 1),
            });
        }
    }
}
