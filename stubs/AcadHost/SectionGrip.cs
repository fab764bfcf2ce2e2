// Host command standing for the user's grip edit of a section object in AutoCAD: SECTIONMOVE <dx> <dy> <dz> moves
// the sections of the active drawing by that vector, outside any transaction as a grip edit ends; each section
// raises Modified once.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AcadHost
{
    public static partial class Program
    {
        private static readonly bool SectionMove = Register("SECTIONMOVE", arg =>
        {
            double[] d = arg.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            var sections = new List<Section>();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                foreach (ObjectId id in (BlockTableRecord)tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead))
                    if (tr.GetObject(id, OpenMode.ForRead) is Section s) sections.Add(s);
            }
            foreach (Section s in sections) s.TransformBy(Matrix3d.Displacement(new Vector3d(d[0], d[1], d[2])));
            System.Console.WriteLine($"Moved {sections.Count} section(s).");
        });
    }
}
