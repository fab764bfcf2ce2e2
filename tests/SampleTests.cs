/*
 * Runs the Sample commands through their command-method names against a new drawing and checks
 * what they draw, write or open. For each test, the constructor makes a unique folder, makes it
 * the current directory so relative and backslash-named files land in it, and opens a drawing from
 * the stub acadiso template. Dispose restores the directory and deletes the folder. Run puts
 * prompt answers into Editor.Input and then invokes the command. WithDialogs answers the modal
 * dialogs a command shows from a timer, and Drawn reads model space back. Tests that need geometry
 * first add it in their own committed transaction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Core.Src.Comm;
using Newtonsoft.Json.Linq;
using Xunit;
using AcApplication = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Tests
{
    /// <summary>
    /// The Test* commands of Sample.cs, run as the host runs them (the [CommandMethod] of that name) on a new drawing,
    /// in a fresh working folder holding their input at the fixed (Windows) path they name.
    /// </summary>
    [Collection("Host")]
    public class SampleTests : IDisposable
    {
        /// <summary>
        /// Captured at construction, so Dispose can put the process back in the folder it started
        /// in.
        /// </summary>
        private readonly string oldDir = Directory.GetCurrentDirectory();
        private readonly string dir = Path.Combine(Path.GetTempPath(), "SampleTests_" + Guid.NewGuid().ToString("N"));
        private readonly Document doc;
        private readonly HostFixture host;

        public SampleTests(HostFixture host)
        {
            this.host = host;
            Directory.CreateDirectory(dir);
            // Relative paths in the commands and tests resolve against the fresh folder from here
            // on.
            Directory.SetCurrentDirectory(dir);
            doc = AcApplication.DocumentManager.AppContextNewDocument(Path.Combine(host.Root, "stubs", "AcadHost", "LocalRoot", "Template", "acadiso.dwt"));
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(oldDir);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Answers go in before the call, because the command reads its prompts while it runs.
        /// Single throws unless exactly one method carries that global name. Invoke(null, null)
        /// calls it as a static method with no arguments.
        /// </summary>
        private static void Run(string command, params string[] answers)
        {
            foreach (string a in answers) Editor.Input.Add(a);
            typeof(Sample).GetMethods().Single(m => m.GetCustomAttributes<CommandMethodAttribute>().Any(a => a.GlobalName == command)).Invoke(null, null);
        }

        /// <summary>
        /// Returns model-space entities in block-record order. The transaction is never committed,
        /// so the read changes nothing.
        /// </summary>
        private List<Entity> Drawn()
        {
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                var blocks = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                var ms = (BlockTableRecord)tr.GetObject(blocks[BlockTableRecord.ModelSpace], OpenMode.ForRead);
                return ms.Cast<ObjectId>().Select(id => (Entity)tr.GetObject(id, OpenMode.ForRead)).ToList();
            }
        }

        /// <summary>
        /// Vertex positions in polyline order, as the assertions compare them.
        /// </summary>
        private static List<Point3d> Vertices(Polyline3d p) => p.Cast<ObjectId>().Select(id => ((PolylineVertex3d)id.GetObject(OpenMode.ForRead)).Position).ToList();

        /// <summary>Answers the modal dialogs the command opens, one per tick: handler(form) fills and closes each.</summary>
        private static void WithDialogs(Action run, params Action<Form>[] handlers)
        {
            // Handlers are used in the given order, one for each modal form the command opens.
            var queue = new Queue<Action<Form>>(handlers);
            var timer = new Timer { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                // The last modal form in OpenForms is taken as the one now on top. A tick with no
                // such form, or with no handler left, does nothing.
                Form form = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (form != null && queue.Count > 0) queue.Dequeue()(form);
            };
            timer.Start();
            // The finally block stops the ticks even when the command throws.
            try { run(); } finally { timer.Dispose(); }
            // Every handler must have been used, or the command showed fewer dialogs than
            // expected.
            Assert.Empty(queue);
        }

        /// <summary>
        /// Every descendant control, each parent before its children, so controls nested inside
        /// panels are found.
        /// </summary>
        private static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        [Fact]
        public void TestDrawFloor_DrawsTheFiveFloorLines()
        {
            Run("TestDrawFloor");
            var lines = Drawn().Cast<Line>().ToList();
            Assert.Equal(5, lines.Count);
            Assert.Equal(new Point3d(-1313.36, -1869.04, 0), lines[0].StartPoint);
            Assert.Equal(new Point3d(-1313.37, -1869.04, 0), lines[4].EndPoint);
        }

        [Fact]
        public void TestSec_DrawsASection_TestMFunc_ShowsIt()
        {
            Run("TestSec");
            var drawn = Drawn();
            // TestSec draws two texts, "0" and "1", beside the section.
            Assert.Equal(new[] { "0", "1" }, drawn.OfType<DBText>().Select(t => t.TextString));
            Section sec = drawn.OfType<Section>().Single();
            Assert.Equal(SectionState.Boundary, sec.State);
            Assert.Equal(new Point3d(-10, 50, 0), sec.Boundary[2]);
            string shown = null;
            // TestMFunc is answered "all". The message box text is read from the form's non-public
            // msgbox_text field through reflection, and the box is then closed.
            WithDialogs(() => Run("TestMFunc", "all"), f => { shown = f.Text + ":" + f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f); f.Close(); });
            Assert.StartsWith("Section:Boundary:[0,0,0]    [0,50,0]    [-10,50,0]    [-10,0,0]", shown);
            Assert.EndsWith("State:Boundary", shown);
        }

        [Fact]
        public void TestWallTxt_DrawsTheChosenWallInMm()
        {
            // A 3dpoly script with three points and "close". The command draws it scaled by 1000:
            // (5,4) becomes (5000,4000), and close repeats (0,0).
            File.WriteAllText("wall.txt", "3dpoly\n0,0,0\n5,0,0\n5,4,0\nclose\n\n");
            // Single quotes are accepted by Newtonsoft's parser.
            File.WriteAllText("slices.json", "{'Slices':[],'PsDiagLen':6.4}");
            // Types the full path into the editable combo box, which is the file-name box, then
            // presses Open.
            Action<Form> pick(string file) => f =>
            {
                All(f).OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = Path.GetFullPath(file);
                All(f).OfType<Button>().Single(b => b.Text == "Open").PerformClick();
            };
            // The first dialog picks the wall script and the second the slice file.
            WithDialogs(() => Run("TestWallTxt"), pick("wall.txt"), pick("slices.json"));
            Polyline3d wall = Drawn().Cast<Polyline3d>().Single();
            Assert.Equal("AutoDrawLocal_Ltr", wall.Layer);
            Assert.Equal(new[] { new Point3d(0, 0, 0), new Point3d(5000, 0, 0), new Point3d(5000, 4000, 0), new Point3d(0, 0, 0) }, Vertices(wall));
        }

        [Fact]
        public void TestBim_DrawsTheWallsOfTheFixedWallDrawCmd()
        {
            // Backslash is not a path separator here, so this whole Windows path is one file name
            // in the working folder.
            File.WriteAllText("C:\\Users\\Administrator\\Downloads\\test\\DataCache\\BatchCache_20250219-172101\\SliceCache_1\\wallDrawCMD.txt", "3dpoly\n1,1,0\n2,1,0\n2,2,0\n\n");
            Run("TestBim");
            Assert.Equal(new[] { new Point3d(1, 1, 0), new Point3d(2, 1, 0), new Point3d(2, 2, 0) }, Vertices(Drawn().Cast<Polyline3d>().Single()));
        }

        [Fact]
        public void TestRotatePts_RotatesThePoints()
        {
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                // A point at (1000,0,5) and an empty polyline are put in model space for the
                // command to work on.
                var ms = (BlockTableRecord)tr.GetObject(((BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead))[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                ms.AppendEntity(new DBPoint(new Point3d(1000, 0, 5)));
                ms.AppendEntity(new Polyline());
                tr.Commit();
            }
            Run("TestRotatePts");
            Point3d p = Drawn().OfType<DBPoint>().Single().Position;
            // The result is compared to 9 decimal places. Z keeps its 5.
            Assert.Equal(55.9676, p.X, 9);
            Assert.Equal(998.433, p.Y, 9);
            Assert.Equal(5, p.Z);
        }

        [Fact]
        public void TestAutoDim_DimensionsTheOutline()
        {
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(((BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead))[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                var outline = new Polyline { Closed = true };
                // A 4000 × 3000 rectangle, counterclockwise from the origin.
                foreach (var pt in new[] { new Point2d(0, 0), new Point2d(4000, 0), new Point2d(4000, 3000), new Point2d(0, 3000) }) outline.AddVertexAt(outline.NumberOfVertices, pt, 0, 0, 0);
                ms.AppendEntity(outline);
                tr.Commit();
            }
            Run("TestAutoDim");
            var dims = Drawn().OfType<AlignedDimension>().ToList();
            Assert.All(dims, d => Assert.Equal("AutoDim_Ltr", d.Layer));
            // One dimension per side, in vertex order, on layer AutoDim_Ltr.
            Assert.Equal(new[] { "4000", "3000", "4000", "3000" }, dims.Select(d => d.DimensionText));
        }

        [Fact]
        public void TestAutoDim_ClockwiseFromTheRightmostCorner_DimensionsOutside()
        {
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(((BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead))[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                var outline = new Polyline { Closed = true };
                // The same rectangle, clockwise, starting from the corner (4000,3000).
                foreach (var pt in new[] { new Point2d(4000, 3000), new Point2d(4000, 0), new Point2d(0, 0), new Point2d(0, 3000) }) outline.AddVertexAt(outline.NumberOfVertices, pt, 0, 0, 0);
                ms.AppendEntity(outline);
                tr.Commit();
            }
            Run("TestAutoDim");
            var dims = Drawn().OfType<AlignedDimension>().ToList();
            Assert.Equal(4, dims.Count);
            // Each dimension line must lie outside the rectangle's bounds on at least one axis.
            Assert.All(dims, d => Assert.True(d.DimLinePoint.X < 0 || d.DimLinePoint.X > 4000 || d.DimLinePoint.Y < 0 || d.DimLinePoint.Y > 3000, "outside: " + d.DimLinePoint.X + ", " + d.DimLinePoint.Y));
        }

        [Fact]
        public void TestM_SplitsTheViewIntoThreeViewports()
        {
            // The empty string answers the command's one prompt.
            Run("TestM", "");
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                var vports = ((ViewportTable)tr.GetObject(doc.Database.ViewportTableId, OpenMode.ForRead)).Cast<ObjectId>().Select(id => (ViewportTableRecord)tr.GetObject(id, OpenMode.ForRead)).ToList();
                Assert.All(vports, v => Assert.Equal("*Active", v.Name));
                // Three active viewports, in table order, with these lower-left corners.
                Assert.Equal(new[] { new Point2d(0, 0.5), new Point2d(0, 0), new Point2d(0.5, 0) }, vports.Select(v => v.LowerLeftCorner));
                Assert.Equal(new[] { new Vector3d(-1, -1, 1), new Vector3d(0, -1, 0), new Vector3d(0, 0, 1) }, vports.Select(v => v.ViewDirection));
            }
        }

        [Fact]
        public void TestPdal_SavesAnEmptyDrawingOnTheDesktop_OpensItWhenIdle()
        {
            // Like the other Windows paths, this becomes one folder name inside the working
            // folder.
            Directory.CreateDirectory("C:\\Users\\Administrator\\Desktop");
            Run("TestPdal");
            // Single fails unless exactly one file was saved there.
            string saved = Directory.GetFiles("C:\\Users\\Administrator\\Desktop").Single();
            Assert.Matches(@"Display_\d{8}-\d{6}-\d{4}\.dwg$", saved);
            // Raising Idle is when the command opens the saved drawing, so before this the active
            // document is still the test's own.
            AcApplication.RaiseIdle();
            Assert.Equal(Path.GetFullPath(saved), Path.GetFullPath(AcApplication.DocumentManager.MdiActiveDocument.Name));
        }

        [Fact]
        public void TestID_WritesTheCheckDigitOfEveryDay()
        {
            Run("TestID");
            // One row per day of a 365-day year.
            string[] rows = File.ReadAllLines("idValid.txt");
            Assert.Equal(365, rows.Length);
            Assert.Equal("01.01    1, ", rows[0]);
            Assert.Equal("01.08    10, True", rows[7]);
        }

        [Fact]
        public void TestFloorExe_RunsFloorPlanOnTheFixedCloud()
        {
            // a 5 x 4 m room, 2.8 m high, with a door (x 2-3 m, 2 m high) in its south wall, points 5 cm apart
            var pts = new List<double[]>();
            // Turns a grid index into metres: i × 0.05, so index 100 is 5 m.
            Func<int, double> at = i => i * 0.05;
            // Floor and ceiling grids of 101 × 81 points, at z = 0 and z = 2.8.
            for (int i = 0; i <= 100; i++) for (int j = 0; j <= 80; j++) { pts.Add(new[] { at(i), at(j), 0 }); pts.Add(new[] { at(i), at(j), 2.8 }); }
            // k runs from 0 to 56, so wall points rise to 2.8 m.
            for (int k = 0; k <= 56; k++)
            {
                // South wall (y = 0): points with x from 2 to 3 m below 2 m are left out, which
                // forms the door. The north wall (y = 4) is full.
                for (int i = 0; i <= 100; i++) { if (at(i) < 2 || at(i) > 3 || at(k) >= 2) pts.Add(new[] { at(i), 0, at(k) }); pts.Add(new[] { at(i), 4, at(k) }); }
                // West wall at x = 0 and east wall at x = 5.
                for (int j = 0; j <= 80; j++) { pts.Add(new[] { 0, at(j), at(k) }); pts.Add(new[] { 5, at(j), at(k) }); }
            }
            Directory.CreateDirectory("D:/测试/dist");
            using (var w = new BinaryWriter(File.Create("C:\\Users\\Administrator\\Downloads\\测试\\merge_points2.las")))
            {
                var h = new byte[227]; // LAS 1.2, point format 0 (20 bytes), scale 1 mm
                Encoding.ASCII.GetBytes("LASF").CopyTo(h, 0); h[24] = 1; h[25] = 2; h[94] = h[96] = 227; h[105] = 20;
                // The header's point count is the total number of points generated above.
                BitConverter.GetBytes(pts.Count).CopyTo(h, 107);
                for (int k = 0; k < 3; k++) BitConverter.GetBytes(0.001).CopyTo(h, 131 + 8 * k);
                w.Write(h);
                // Each point is three int coordinates in millimetres, for example 2.8 becomes
                // 2800, plus 8 zero bytes, making 20 bytes per point.
                foreach (var p in pts) { foreach (double v in p) w.Write((int)Math.Round(v * 1000)); w.Write(new byte[8]); }
            }
            // An identity matrix, so the cloud is used as generated.
            File.WriteAllText("C:\\Users\\Administrator\\Downloads\\测试\\mat.txt", "1 0 0\n0 1 0\n0 0 1\n");
            // Mono checks the Windows name as one file (executable) and runs it from the folders it names
            string exe = Path.Combine(Path.GetDirectoryName(host.CoreFolder), "Tool", "Func", "dist", "floor_plan.exe");
            File.Copy(exe, "D:/测试/dist/floor_plan.exe");
            // The same exe is placed under the slash path and under the single backslash file
            // name, so either name the command runs resolves to it.
            File.Copy(exe, "D:\\测试\\dist\\floor_plan.exe");
            // Only the backslash-named copy is marked executable.
            Process.Start("chmod", "+x \"D:\\测试\\dist\\floor_plan.exe\"").WaitForExit();
            Run("TestFloorExe");
            JObject plan = JObject.Parse(File.ReadAllText("result/floor_plan.json"));
            // The walls come back as one closed ring around the 5 × 4 room.
            Assert.Equal("[[[0,0],[5,0],[5,4],[0,4],[0,0]]]", plan["walls"].ToString(Newtonsoft.Json.Formatting.None));
            Assert.Single(plan["doors"]);
            Assert.Equal(4, File.ReadAllLines("result/deviations.json").Length);
        }
    }
}
