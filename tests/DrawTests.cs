/*
 * Drives the drawing jobs of a running host by calling Encap's ribbon handlers directly, then
 * reads the drawn entities back out of model space or a named block record and checks their
 * layers, counts and coordinates. DrawTests builds its inputs in code: XML room plans, a seeded
 * LAS scan of a room made by Las, and a DXF section. Answering feeds modal file dialogs from a
 * timer, and Waiting pumps Idle and closes the message boxes of the cloud route. DrawSupportTests
 * calls the shared helpers and the brick paving geometry directly, with small hand-built polygons.
 * Both classes sit in the "Host" collection, so xUnit runs them one at a time against the same
 * host and the same static GlobalConfig and Encap state. Runs that could hang go through Task.Run
 * with a timeout, so they fail instead of blocking.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Core.Src;
using Core.Src.Comm;
using Core.Src.Input;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Timer = System.Windows.Forms.Timer;

namespace Tests
{
    /// <summary>The drawing jobs: XML import, projection, auto-draw (local program and cloud route) and auto-dimension.</summary>
    [Collection("Host")]
    public class DrawTests : IClassFixture<CloudServerFixture>
    {
        /// <summary>
        /// Supplies Root, the folder under which the drawing template and the tests' data files are
        /// found.
        /// </summary>
        private readonly HostFixture host;
        /// <summary>
        /// Supplies Url, to which the cloud route's submit and query addresses are pointed, and
        /// OssFolder, where uploaded objects are stored.
        /// </summary>
        private readonly CloudServerFixture cloud;

        public DrawTests(HostFixture host, CloudServerFixture cloud)
        {
            this.host = host;
            this.cloud = cloud;
        }

        /// <summary>Answers the modal dialog the action opens, from a timer ticking in the dialog's loop.</summary>
        private static void Answering(Func<Form, bool> answer, Action action)
        {
            // A Windows Forms timer ticks on the UI thread's message loop, so the modal dialog's
            // own loop keeps firing it while action() is blocked inside ShowDialog. When answer
            // returns false, for example because the dialog's controls are not built yet, the
            // timer keeps running and tries again 100 ms later. Disposing the timer at the end of
            // the using stops it even if no dialog was ever answered.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // The last modal form in OpenForms is taken as the dialog opened most
                    // recently.
                    Form form = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                    if (form != null && answer(form)) timer.Stop();
                };
                timer.Start();
                action();
            }
        }

        /// <summary>Types the path into an open-file dialog and clicks Open.</summary>
        private static bool PickFile(Form dialog, string path)
        {
            // The exact-type check skips classes derived from ComboBox, and the last plain
            // ComboBox is used as the file name box. When none is found, false lets Answering try
            // again on its next tick.
            ComboBox name = dialog.Controls.OfType<ComboBox>().LastOrDefault(c => c.GetType() == typeof(ComboBox));
            if (name == null) return false;
            name.Text = path;
            dialog.Controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
            return true;
        }

        /// <summary>
        /// Passing a null layer returns every model space entity. The transaction is only read from
        /// and is never committed, so disposing it changes nothing.
        /// </summary>
        private static List<Entity> Entities(Document doc, string layer)
        {
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                var blocks = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                var modelSpace = (BlockTableRecord)tr.GetObject(blocks[BlockTableRecord.ModelSpace], OpenMode.ForRead);
                return modelSpace.Cast<ObjectId>().Select(id => (Entity)tr.GetObject(id, OpenMode.ForRead)).Where(e => layer == null || e.Layer == layer).ToList();
            }
        }

        /// <summary>
        /// A scan of a 6 x 4 x 2.8 m room as a LAS 1.2 file (point format 0): floor and ceiling around a 0.4 m pillar, the
        /// walls with a door in the first and a window in the third, turned by 20 degrees about z and moved away from the
        /// origin; only the first two walls (a corner, no floor) when room is false; scale times as wide and deep, as dense.
        /// </summary>
        private static string Las(bool room, int scale = 1)
        {
            // The fixed seed makes the point set, and so the written file, the same on every run.
            var random = new Random(5);
            var pts = new List<double[]>();
            // There are 12000·scale² floor samples, each added twice, once at z = 0 for the floor
            // and once at 2.8 for the ceiling. Samples within 0.2 of (4.5, 2.5) are skipped, which
            // leaves the 0.4 m hole where the pillar stands.
            for (int i = 0; room && i < 12000 * scale * scale; i++)
            {
                double x = random.NextDouble() * 6, y = random.NextDouble() * 4;
                if (Math.Abs(x - 4.5) > 0.2 || Math.Abs(y - 2.5) > 0.2) { pts.Add(new[] { x, y, 0.0 }); pts.Add(new[] { x, y, 2.8 }); }
            }
            // walls (the first 3 cm out of line from end to end) and the pillar's faces: corner, direction, length
            double[][] walls = { new[] { 0.0, 0, 1, 0, 6 }, new[] { 6.0, 0, 0, 1, 4 }, new[] { 6.0, 4, -1, 0, 6 }, new[] { 0.0, 4, 0, -1, 4 },
                new[] { 4.3, 2.3, 1, 0, 0.4 }, new[] { 4.7, 2.3, 0, 1, 0.4 }, new[] { 4.7, 2.7, -1, 0, 0.4 }, new[] { 4.3, 2.7, 0, -1, 0.4 } };
            // With room false, Take(2) keeps only the first two walls, which meet at (6, 0) and
            // form the corner.
            foreach (double[] w in walls.Take(room ? 8 : 2))
            {
                // The index k marks wall 0, which holds the door and the bend, and wall 2, which
                // holds the window.
                int k = Array.IndexOf(walls, w);
                // Each wall gets 1200·scale samples per metre of its length, so a scaled-up room
                // keeps the same density of points.
                for (int i = 0; i < w[4] * 1200 * scale; i++)
                {
                    // off runs linearly from −0.015 at t = 0 to +0.015 at t = 6, and it is applied
                    // along the normal (w[3], −w[2]). For wall 0 this moves y from +1.5 cm at its
                    // start to −1.5 cm at its end.
                    double t = random.NextDouble() * w[4], z = random.NextDouble() * 2.8, off = k == 0 ? 0.03 * (t / 6 - 0.5) : 0;
                    // The door is the gap 1–1.9 m along wall 0, below 2.1 m. The window is the gap
                    // 2–3.5 m along wall 2, between 0.9 and 2.1 m high.
                    if ((k == 0 && t > 1 && t < 1.9 && z < 2.1) || (k == 2 && t > 2 && t < 3.5 && z > 0.9 && z < 2.1)) continue;
                    pts.Add(new[] { w[0] + w[2] * t + w[3] * off, w[1] + w[3] * t - w[2] * off, z });
                }
            }
            // π/9 is the 20 degree turn about z.
            double c = Math.Cos(Math.PI / 9), s = Math.Sin(Math.PI / 9);
            // Each point is rotated, multiplied by scale in x and y only, and moved by (1000,
            // 2000, 12). Because scale goes into the file name as "x" + scale, a scaled room does
            // not overwrite room.las.
            return Clouds.Las(Path.Combine(Clouds.Folder(), (room ? "room" : "corner") + (scale > 1 ? "x" + scale : "") + ".las"),
                pts.Select(p => new[] { (c * p[0] - s * p[1]) * scale + 1000, (s * p[0] + c * p[1]) * scale + 2000, p[2] + 12 }).ToList(), 0);
        }

        /// <summary>Imports a LAS cloud as a picked file is imported and squares it (RotateRibBtnClick).</summary>
        private Group ImportRotated(string las)
        {
            // Signs in before importing. The assertion makes sure the later steps start from a
            // cloud that was squared.
            Clouds.SignIn(cloud);
            Group group = Clouds.Import(FileTypeEnum.Las, las);
            Encap.RotateRibBtnClick();
            Assert.Equal(StateEnum.Ps_Rotated, group.mState.GetState());
            return group;
        }

        /// <summary>
        /// Raises Idle as the host does until done holds, closing the message boxes the cloud route shows from its worker
        /// thread; their captions are handed to done.
        /// </summary>
        private static List<string> Waiting(Func<List<string>, bool> done)
        {
            // The loop gives up after 400 rounds, each sleeping 100 ms, which is about 40 s. The
            // captions are returned even if done never held, and the caller's assertions then
            // fail.
            var captions = new List<string>();
            var closed = new HashSet<Form>();
            for (int i = 0; i < 400 && !done(captions); i++)
            {
                // The closed set records each box's caption only once, even while its Close is
                // still pending and the box is still listed in OpenForms.
                foreach (Form box in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Modal && closed.Add(f)).ToList())
                {
                    captions.Add(box.Text);
                    // BeginInvoke posts Close to the thread that owns the box, not to the test's
                    // thread.
                    box.BeginInvoke(new Action(box.Close));
                }
                Application.RaiseIdle();
                Thread.Sleep(100);
            }
            return captions;
        }

        /// <summary>
        /// Points the submit and query addresses at the cloud fixture's server and selects the
        /// Cloud algorithm before importing. With room false the cloud holds only the corner, which
        /// the failure tests use.
        /// </summary>
        private Group CloudRoute(bool room)
        {
            GlobalConfig.mSubmit_ApiUrl = cloud.Url + "/algo/task/submit";
            GlobalConfig.mQuery_ApiUrl = cloud.Url + "/algo/task/query";
            GlobalConfig.mRootDll_IsCoreDll_AlgoTypeEnum = AlgoTypeEnum.Cloud;
            return ImportRotated(Las(room));
        }

        private static IEnumerable<Point3d> Vertices(Polyline3d poly) => poly.Cast<ObjectId>().Select(id => ((PolylineVertex3d)id.GetObject(OpenMode.ForRead)).Position);

        /// <summary>
        /// Expects a closed ring of five points, where the last point lies within 1 of the first.
        /// Each side's smaller component must be under 30, so the side runs nearly along an axis.
        /// Side lengths are rounded to the nearest 100 and sorted ascending, so depth must not
        /// exceed width. For example, sides of 5987, 4012, 5991 and 3996 become 4000, 4000, 6000,
        /// 6000.
        /// </summary>
        private static void AssertSquaredRectangle(IEnumerable<Point3d> corners, double width, double depth)
        {
            Point3d[] p = corners.ToArray();
            Assert.Equal(5, p.Length);
            Assert.True(p[0].DistanceTo(p[4]) < 1, "closed");
            var sides = Enumerable.Range(0, 4).Select(i => p[i + 1] - p[i]).ToArray();
            Assert.All(sides, v => Assert.True(Math.Min(Math.Abs(v.X), Math.Abs(v.Y)) < 30, "along an axis: " + v.X + ", " + v.Y));
            Assert.Equal(new[] { depth, depth, width, width }, sides.Select(v => Math.Round(v.Length / 100) * 100).OrderBy(l => l));
        }

        /// <summary>
        /// Opens a new document from the acadiso.dwt template under the host's stubs folder.
        /// </summary>
        private Document NewDrawing() =>
            Application.DocumentManager.AppContextNewDocument(Path.Combine(host.Root, "stubs", "AcadHost", "LocalRoot", "Template", "acadiso.dwt"));

        [Fact]
        public void Xml_PickedFile_WallsDoorsWindowsOnTheirLayers()
        {
            Document doc = NewDrawing();

            Answering(f => PickFile(f, Path.Combine(host.Root, "tests", "data", "room.xml")), Encap.XmlRibBtnClick);

            // The counts, the arc centre and the 900 radius (checked to 6 decimal places) are
            // those of the plan in room.xml.
            Assert.Equal(4, Entities(doc, "Xml_Wall").OfType<Line>().Count());
            Assert.Equal(2, Entities(doc, "Xml_Window").OfType<Line>().Count());
            List<Entity> door = Entities(doc, "Xml_Door");
            Assert.Equal(2, door.OfType<Line>().Count());
            Arc swing = door.OfType<Arc>().Single();
            Assert.Equal(new Point3d(1000, 0, 0), swing.Center);
            Assert.Equal(900, swing.Radius, 6);
        }

        private static string XmlFile(string text)
        {
            // The Guid in "N" format gives a unique name, so tests do not share files. The file is
            // not deleted afterwards.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void Xml_PickedFileWithDeclaration_WallsDoorsWindowsOnTheirLayers()
        {
            Document doc = NewDrawing();
            // The same plan as in the first XML test, with an XML declaration put in front, must
            // give the same walls, windows and door arc.
            string xml = XmlFile("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + File.ReadAllText(Path.Combine(host.Root, "tests", "data", "room.xml")));

            Answering(f => PickFile(f, xml), Encap.XmlRibBtnClick);

            Assert.Equal(4, Entities(doc, "Xml_Wall").OfType<Line>().Count());
            Assert.Equal(2, Entities(doc, "Xml_Window").OfType<Line>().Count());
            Assert.Single(Entities(doc, "Xml_Door").OfType<Arc>());
        }

        [Fact]
        public void Xml_AntiDiagonalWallAndWindow_DrawnEndToEnd()
        {
            Document doc = NewDrawing();
            string xml = XmlFile("<Room><WallInfo>"
                + "<Wall WallId=\"1\" storey=\"1\" StartX=\"0\" StartY=\"0\" EndX=\"4000\" EndY=\"0\" />"
                + "<Wall WallId=\"2\" storey=\"1\" StartX=\"4000\" StartY=\"0\" EndX=\"0\" EndY=\"4000\" />"
                + "<Wall WallId=\"3\" storey=\"1\" StartX=\"0\" StartY=\"4000\" EndX=\"0\" EndY=\"0\" />"
                + "</WallInfo><WinInfo><Window HoleId=\"21\" WallId=\"2\" StartX=\"3000\" StartY=\"1000\" EndX=\"1000\" EndY=\"3000\" /></WinInfo></Room>");

            Answering(f => PickFile(f, xml), Encap.XmlRibBtnClick);

            // Only wall 2, from (4000, 0) to (0, 4000), changes in both x and y. Single fails if
            // it is missing or drawn twice.
            Line diagonal = Entities(doc, "Xml_Wall").OfType<Line>().Single(l => l.StartPoint.X != l.EndPoint.X && l.StartPoint.Y != l.EndPoint.Y);
            // The wall is expected from (0, 4000) to (4000, 0), which reverses its end points in
            // the file.
            Assert.Equal(new[] { new Point3d(0, 4000, 0), new Point3d(4000, 0, 0) }, new[] { diagonal.StartPoint, diagonal.EndPoint });
            Line window = Entities(doc, "Xml_Window").OfType<Line>().Single();
            // The window is given from (3000, 1000) to (1000, 3000) and is expected with those
            // ends swapped, just as the wall's are.
            Assert.Equal(new[] { new Point3d(1000, 3000, 0), new Point3d(3000, 1000, 0) }, new[] { window.StartPoint, window.EndPoint });
        }

        [Fact]
        public void Project_SelectedAll_OntoThePlaneOfThePointsThinnestExtent()
        {
            Clouds.SignIn(cloud);
            // A unique name in the temp folder, so runs do not collide.
            string dxf = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dxf");
            Document template = NewDrawing();
            var random = new Random(1);
            using (Transaction tr = template.Database.TransactionManager.StartTransaction())
            {
                var blocks = (BlockTable)tr.GetObject(template.Database.BlockTableId, OpenMode.ForRead);
                var modelSpace = (BlockTableRecord)tr.GetObject(blocks[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                for (int i = 0; i < 200; i++) // a front section: thin in y
                    modelSpace.AppendEntity(new DBPoint(new Point3d(random.NextDouble() * 6000, 1000 + random.NextDouble() * 100, random.NextDouble() * 2800)));
                modelSpace.AppendEntity(new Line(new Point3d(0, 1040, 0), new Point3d(6000, 1090, 2800)));
                modelSpace.AppendEntity(new Circle(new Point3d(1500, 1080, 1400), Vector3d.ZAxis, 300));
            }
            // The drawing is saved as DXF and then opened, so the projection works on an opened
            // file and not on the new document.
            template.Database.SaveAs(dxf, DwgVersion.Current);
            Document doc = Application.DocumentManager.AppContextOpenDocument(dxf);
            // Queues "all" as the answer to the selection prompt.
            Editor.Input.Add("all");

            Encap.ProjectRibBtnClick();

            List<Entity> all = Entities(doc, null);
            // The points span 6000 in x, 100 in y and 2800 in z, so y is the thinnest extent and
            // every coordinate is expected to be flattened to y = 0.
            Assert.All(all.OfType<DBPoint>(), p => Assert.Equal(0, p.Position.Y));
            Line line = all.OfType<Line>().Single();
            Assert.Equal(new Point3d(0, 0, 0), line.StartPoint);
            // The line's ends lose their y values of 1040 and 1090, while x and z are kept.
            Assert.Equal(new Point3d(6000, 0, 2800), line.EndPoint);
            Assert.Equal(new Point3d(1500, 0, 1400), all.OfType<Circle>().Single().Center);
        }
    

        [Fact]
        public void AutoDrawCloud_LocalProgram_WallsDoorWindowPillarDeviations()
        {
            // Selects the local program and not the cloud route.
            GlobalConfig.mRootDll_IsCoreDll_AlgoTypeEnum = AlgoTypeEnum.Local;
            Group group = ImportRotated(Las(true));

            Encap.AutoDrawCloudRibBtnClick();

            Document doc = group.mReader.mDoc;
            // The scan is in metres, and the plan's walls are checked against a 6000 × 4000
            // rectangle.
            AssertSquaredRectangle(Vertices(Entities(doc, "Wall_Ltr").Cast<Polyline3d>().Single()), 6000, 4000);
            Assert.Single(Entities(doc, "Door_Ltr").OfType<BlockReference>());
            Assert.Single(Entities(doc, "Window_Ltr").OfType<Polyline3d>());
            Assert.Single(Entities(doc, "Polygon_Ltr").OfType<Hatch>());
            // the deviations of the wall out of line, from its line to where it is at a quarter and three quarters of its length
            double[] deviations = Entities(doc, "AutoDrawCloud_Ltr").Cast<AlignedDimension>().Select(d => d.XLine1Point.DistanceTo(d.XLine2Point)).Where(l => l > 2).ToArray();
            Assert.Equal(2, deviations.Length);
            // At a quarter of wall 0 (t = 1.5 m) the bend is 0.03·(0.25 − 0.5) = −7.5 mm, and at
            // three quarters it is +7.5 mm. The two distances therefore add up to 15 mm. The
            // filter l > 2 has kept only dimensions longer than 2.
            Assert.Equal(15, deviations.Sum(), 0);
            Assert.True(group.mState.IsEuqalTo(StateEnum.Auto_CloudDrawed));
        }

        [Fact]
        public void AutoDrawCloud_LocalProgram_LargeRoom_ItsPreviewReadAndWallsDrawn()
        {
            GlobalConfig.mRootDll_IsCoreDll_AlgoTypeEnum = AlgoTypeEnum.Local;
            // A scale of 2 makes a 12 × 8 m room with the same density of points, so it holds four
            // times as many floor points.
            Group group = ImportRotated(Las(true, 2));   // the program's preview of a 12 x 8 m plan outgrows the pipe

            var run = Task.Run(() => Encap.AutoDrawCloudRibBtnClick());   // on a thread of its own, so that a run that never ends fails

            // The three minute wait makes the test fail, rather than hang, when the run does not
            // end.
            Assert.True(run.Wait(TimeSpan.FromMinutes(3)), "the floor plan program ended");
            AssertSquaredRectangle(Vertices(Entities(group.mReader.mDoc, "Wall_Ltr").Cast<Polyline3d>().Single()), 12000, 8000);
        }

        [Fact]
        public void AutoDim_RefusedBeforeAutoDraw_ThenEveryWallSide()
        {
            GlobalConfig.mRootDll_IsCoreDll_AlgoTypeEnum = AlgoTypeEnum.Local;
            Group group = ImportRotated(Las(true));
            Document doc = group.mReader.mDoc;

            // Before auto-draw, auto-dimension must add nothing to AutoDim_Ltr.
            Encap.AutoDimRibBtnClick();
            Assert.Empty(Entities(doc, "AutoDim_Ltr"));
            Encap.AutoDrawCloudRibBtnClick();
            Encap.AutoDimRibBtnClick();

            List<string> texts = Entities(doc, "AutoDim_Ltr").Cast<AlignedDimension>().Select(d => d.DimensionText).ToList();
            // Each dimension text is parsed as a whole number, so a text that is not an integer
            // throws and fails the test. The room's two long sides must measure within 30 of 6000.
            Assert.Equal(2, texts.Count(t => Math.Abs(int.Parse(t) - 6000) < 30));
            Assert.Equal(2, texts.Count(t => Math.Abs(int.Parse(t) - 4000) < 30));
            Assert.True(group.mState.IsEuqalTo(StateEnum.Auto_Dimed));
        }

        [Fact]
        public void AutoDrawCloud_CloudRoute_WallsOfTheTaskResult()
        {
            Group group = CloudRoute(true);

            Encap.AutoDrawCloudRibBtnClick();
            // The wait ends when the background task has set the state. Any message box shown on
            // the way is closed and its caption recorded.
            List<string> captions = Waiting(c => group.mState.IsEuqalTo(StateEnum.Auto_CloudDrawed));

            // The only box shown must be the success message.
            Assert.Equal(new[] { Encap.mEncap4Lang.mLangInfo.mMsgBox_Success }, captions);
            List<Polyline3d> sides = Entities(group.mReader.mDoc, "AutoDrawCloud_Ltr").Cast<Polyline3d>().ToList();
            Assert.Equal(4, sides.Count);
            // The four side polylines' start points, with the first one repeated, form the closed
            // ring that AssertSquaredRectangle expects.
            AssertSquaredRectangle(sides.Select(l => l.StartPoint).Concat(new[] { sides[0].StartPoint }), 6000, 4000);
        }

        [Fact]
        public void AutoDrawCloud_CloudRoute_TaskFails_FailureShownNothingDrawn()
        {
            Group group = CloudRoute(false);

            Encap.AutoDrawCloudRibBtnClick();
            // The wait ends at the first message box.
            List<string> captions = Waiting(c => c.Count > 0);

            Assert.Equal(new[] { Encap.mEncap4Lang.mLangInfo.mMsgBox_Failure }, captions);
            Assert.Empty(Entities(group.mReader.mDoc, "AutoDrawCloud_Ltr"));
        }

        [Fact]
        public void AutoDrawCloud_CloudRoute_TaskFailed_AgainUploadsTheCloudForANewTask()
        {
            Group group = CloudRoute(false);
            Encap.AutoDrawCloudRibBtnClick();
            Waiting(c => c.Count > 0);
            // The uploaded object's path under OssFolder, in "vortex", named by the group's
            // mUploadZip_ObjName.
            string stored = Path.Combine(cloud.OssFolder, "vortex", group.mAutoDrawCloud.mUploadZip_ObjName);
            DateTime uploaded = File.GetLastWriteTimeUtc(stored);

            Encap.AutoDrawCloudRibBtnClick();
            List<string> captions = Waiting(c => c.Count > 0);

            Assert.Equal(new[] { Encap.mEncap4Lang.mLangInfo.mMsgBox_Failure }, captions);
            // A later write time shows that the second click uploaded the cloud again, rather than
            // reusing the failed task.
            Assert.True(File.GetLastWriteTimeUtc(stored) > uploaded, "the cloud uploaded again");
        }

        [Fact]
        public void AutoDrawCloud_CloudRoute_SessionUnknown_SignInAgainShown()
        {
            Group group = CloudRoute(true);
            // A task id from an earlier submit and a session id the service does not know make the
            // query go to the service with a session it rejects.
            group.mAutoDrawCloud.mDrawParams.mTaskId = "submitted-before";
            Encap.mUserInfo.sessionId = "forgotten-by-the-service";

            Encap.AutoDrawCloudRibBtnClick();
            List<string> captions = Waiting(c => c.Count > 0);

            // The only box shown must be the warning.
            Assert.Equal(new[] { Encap.mEncap4Lang.mLangInfo.mMsgBox_Warning }, captions);
            Assert.Empty(Entities(group.mReader.mDoc, "AutoDrawCloud_Ltr"));
        }
    

        [Fact]
        public void AutoDrawLocal_AfterConfirmAll_WallsOfTheSliceOnItsPoints()
        {
            Group group = ImportRotated(Las(true));
            Encap.UpRibBtnClick();
            // Queued before the click, so that the prompt finds its answer waiting.
            Editor.Input.Add("1400");   // the answer to "Input height:"
            Encap.UpSetHeightRibBtnClick();
            Encap.ConfirmOneRibBtnClick();
            Encap.ConfirmAllRibBtnClick();
            // One Idle round lets the combine drawing open, so that it becomes the active
            // document.
            Application.RaiseIdle();   // the combine drawing opens
            Document combine = Application.DocumentManager.MdiActiveDocument;

            Encap.AutoDrawLocalRibBtnClick();

            List<Entity> drawn = Entities(combine, "AutoDrawLocal_Ltr");
            List<Polyline3d> walls = drawn.OfType<Polyline3d>().ToList();
            Assert.Equal(3, walls.Count);   // the outline cut at the door and the window, and the pillar
            // The pillar is the polyline that is closed or has five vertices, and it must be a 400
            // × 400 square.
            AssertSquaredRectangle(Vertices(walls.Single(w => w.Closed || Vertices(w).Count() == 5)), 400, 400);
            List<Point3d> corners = walls.SelectMany(Vertices).ToList(), slice = Entities(combine, "Slice_1").OfType<DBPoint>().Select(p => p.Position).ToList();
            foreach (Func<Point3d, double> axis in new Func<Point3d, double>[] { p => p.X, p => p.Y })
            {
                // In both x and y, the walls' outer corners must lie within 30 of the extents of
                // the slice's points.
                Assert.InRange(corners.Min(axis) - slice.Min(axis), -30, 30);
                Assert.InRange(corners.Max(axis) - slice.Max(axis), -30, 30);
            }
            Assert.NotEmpty(drawn.OfType<AlignedDimension>());
            Assert.Equal(StateEnum.Auto_LocalDrawed, group.mState.GetState());
        }
    }
}

namespace Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.EditorInput;
    using Autodesk.AutoCAD.Geometry;
    using Core.Src;
    using Core.Src.Auto;
    using Core.Src.BrickPaving;
    using Core.Src.Comm;
    using Core.Src.Input;
    using Core.Src.Support;
    using Xunit;
    using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
    using Point = Core.Src.BrickPaving.Point;

    /// <summary>The drawing helpers the jobs share (projection, blocks, dimensions, extents, transforms, matrices, downsampling) and the brick paving geometry.</summary>
    [Collection("Host")]
    public class DrawSupportTests : IClassFixture<CloudServerFixture>
    {
        /// <summary>
        /// Supplies Root, from which NewDrawing finds its template.
        /// </summary>
        private readonly HostFixture host;
        /// <summary>
        /// The cloud fixture's server, which the tests sign in to.
        /// </summary>
        private readonly CloudServerFixture cloud;

        public DrawSupportTests(HostFixture host, CloudServerFixture cloud)
        {
            this.host = host;
            this.cloud = cloud;
        }

        private Document NewDrawing() =>
            Application.DocumentManager.AppContextNewDocument(Path.Combine(host.Root, "stubs", "AcadHost", "LocalRoot", "Template", "acadiso.dwt"));

        /// <summary>
        /// Commits, so the entities are stored in the drawing before a job reads them. The caller's
        /// references stay usable for reading the results back.
        /// </summary>
        private static void Append(Document doc, params Entity[] entities)
        {
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                var blocks = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                var modelSpace = (BlockTableRecord)tr.GetObject(blocks[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                foreach (Entity e in entities) modelSpace.AppendEntity(e);
                tr.Commit();
            }
        }

        /// <summary>
        /// Reads any block table record by name, such as the door block. The lookup throws if no
        /// block has that name.
        /// </summary>
        private static List<Entity> Entities(Document doc, string block)
        {
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                var blocks = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                var record = (BlockTableRecord)tr.GetObject(blocks[block], OpenMode.ForRead);
                return record.Cast<ObjectId>().Select(id => (Entity)tr.GetObject(id, OpenMode.ForRead)).ToList();
            }
        }

        /// <summary>
        /// Takes values in pairs as x and y, with z = 0. A trailing odd value is dropped by the
        /// integer division.
        /// </summary>
        private static List<Point> Poly(params double[] xy) => Enumerable.Range(0, xy.Length / 2).Select(i => new Point(xy[2 * i], xy[2 * i + 1], 0)).ToList();

        /// <summary>
        /// Compares corners as sorted (x, y) pairs, with the actual values rounded to 6 decimal
        /// places. The order of the corners and the starting corner do not matter, but their count
        /// and any duplicates do.
        /// </summary>
        private static void AssertCorners(IEnumerable<Point> poly, params double[] xy) =>
            Assert.Equal(Poly(xy).Select(p => (p.mX, p.mY)).OrderBy(p => p), poly.Select(p => (Math.Round(p.mX, 6), Math.Round(p.mY, 6))).OrderBy(p => p));

        [Fact]
        public void Project_PolylineOfTheSelection_FlattenedOntoThePlaneLikeLinesAndCircles()
        {
            Clouds.SignIn(cloud);
            Document doc = NewDrawing();
            var random = new Random(1);
            for (int i = 0; i < 200; i++) // a front section: thin in y
                Append(doc, new DBPoint(new Point3d(random.NextDouble() * 6000, 1000 + random.NextDouble() * 100, random.NextDouble() * 2800)));
            // A lightweight polyline lies in a plane at its Elevation, here z = 500, with its
            // vertices' y values between 1040 and 1090.
            var poly = new Polyline { Elevation = 500 };
            foreach (var p in new[] { new Point2d(0, 1040), new Point2d(3000, 1090), new Point2d(6000, 1050) }) poly.AddVertexAt(poly.NumberOfVertices, p, 0, 0, 0);
            var circle = new Circle(new Point3d(1500, 1080, 1400), Vector3d.ZAxis, 300);
            Append(doc, poly, circle);
            Editor.Input.Add("all");

            Encap.ProjectRibBtnClick();

            // After projection, the vertices keep their x and z = 500 and have y = 0, just as the
            // circle's centre does.
            Assert.Equal(new[] { new Point3d(0, 0, 500), new Point3d(3000, 0, 500), new Point3d(6000, 0, 500) },
                Enumerable.Range(0, poly.NumberOfVertices).Select(poly.GetPoint3dAt));
            Assert.Equal(new Point3d(1500, 0, 1400), circle.Center);
        }

        [Fact]
        public void AutoDrawCloud_RunTwice_TheDoorBlockHoldsOneDoor()
        {
            Clouds.SignIn(cloud);
            GlobalConfig.mRootDll_IsCoreDll_AlgoTypeEnum = AlgoTypeEnum.Local;
            // a 6 x 4 x 2.8 m room with a door (x 1-1.9 m, 2.1 m high) in its south wall
            List<double[]> room = Clouds.Room(6, 4, 2.8, 0, new[] { 1000.0, 2000, 12 }, 0.05)
                .Where(p => !(Math.Abs(p[1] - 2000) < 1e-6 && p[0] > 1001 && p[0] < 1001.9 && p[2] < 14.1)).ToList();
            Group group = Clouds.Import(FileTypeEnum.Las, Clouds.Las(Path.Combine(Clouds.Folder(), "door.las"), room, 0));
            Encap.RotateRibBtnClick();

            Encap.AutoDrawCloudRibBtnClick();
            // The second run must not add a second door's arc and line to the same door block.
            Encap.AutoDrawCloudRibBtnClick();

            Assert.Equal(StateEnum.Auto_CloudDrawed, group.mState.GetState());
            // The first door block's name is the prefix followed by "_0".
            List<Entity> door = Entities(group.mReader.mDoc, AutoDrawCloud.mDoor_BtrNamePrefix + "_0");
            Assert.Single(door.OfType<Arc>());
            Assert.Single(door.OfType<Line>());
        }

        [Fact]
        public void GetApproExt_EveryPoint_ExtentsOfThePoints()
        {
            Document doc = NewDrawing();
            Append(doc, new DBPoint(new Point3d(1, 2, 3)), new DBPoint(new Point3d(4, 6, 8)));

            Extents3d ext = SupportDraw.GetApproExt(doc, 1, "SecPs");

            // For the two points, the extents' corners are their per-axis minimum and maximum.
            Assert.Equal(new Point3d(1, 2, 3), ext.MinPoint);
            Assert.Equal(new Point3d(4, 6, 8), ext.MaxPoint);
        }

        [Fact]
        public void TransformPoint_IdentityAndAScale_PointsScaled()
        {
            var ori = new PsInfo(new List<double> { 1, 2 }, new List<double> { 3, 4 }, new List<double> { 5, 6 }, new List<int> { 7, 7 }, new List<double> { 1, 3, 5 }, new List<double> { 2, 4, 6 });

            // With the identity matrix, the factor 1000 only scales, so 1 becomes 1000.
            PsInfo scaled = SupportGeoSpace.TransformPoint(ori, Matrix3d.Identity, 1000);

            Assert.Equal(new List<double> { 1000, 2000 }, scaled.mXs);
            Assert.Equal(new List<double> { 5000, 6000 }, scaled.mZs);
        }

        // Mono's collector takes any address on the stack as a reference: kept as a number, the pointer holds nothing
        // alive, as under .NET Framework's collector
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static long MatPtrAsNumber(Matrix3d mat) => SupportUniversal.ConvertMat2Ptr_4x4(mat).ToInt64() ^ 0x5555555555555555;

        [Fact]
        public void ConvertMat2Ptr_ReadAfterACollection_TheMatrix()
        {
            var mat = new Matrix3d(new double[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 0, 0, 0, 1 });

            long number = MatPtrAsNumber(mat);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // After the collection, 100,000 new arrays of −1 are allocated. If the pointer led
            // into reclaimed managed memory, those values could be read back in place of the
            // matrix.
            var garbage = Enumerable.Range(0, 100000).Select(i => Enumerable.Repeat(-1f, 16).ToArray()).ToList();

            Assert.Equal(mat.ToArray(), SupportUniversal.ConvertPtr2Mat_4x4(new IntPtr(number ^ 0x5555555555555555)).ToArray());
            // Keeps the garbage alive until after the read.
            GC.KeepAlive(garbage);
        }

        [Fact]
        public void RandomDownsample_PlanarScan_Returns()
        {
            // a floor scanned flat: 200,000 points over 6 x 4 m (in mm), all at z = 0
            var random = new Random(3);
            int n = 200000;
            var xs = Enumerable.Range(0, n).Select(i => random.NextDouble() * 6000).ToList();
            var ys = Enumerable.Range(0, n).Select(i => random.NextDouble() * 4000).ToList();
            // Every z is 0, so the points have no extent in z.
            var ps = new PsInfo(xs, ys, Enumerable.Repeat(0.0, n).ToList(), Enumerable.Repeat(0, n).ToList(), new List<double> { 0, 0, 0 }, new List<double> { 6000, 4000, 0 });

            // A thread with a 30 s wait makes a downsample that never ends fail, rather than hang.
            var run = Task.Run(() => SupportUniversal.RandomDownsample(ps, 50, new double[] { 0, 0, 0 }, new double[] { 6000, 4000, 0 }));

            Assert.True(run.Wait(TimeSpan.FromSeconds(30)), "downsampling did not end");
            // The result must keep at least one point and drop at least one.
            Assert.InRange(run.Result.Item1.mXs.Count, 1, n - 1);
        }

        [Fact]
        public void IntersectWith_HorizontalAndVerticalSegment_TheCrossing()
        {
            // The horizontal line at y = 5 and the vertical line at x = 4 cross at (4, 5), inside
            // both segments.
            Point p = new LineSeg(new Point(0, 5, 0), new Point(10, 5, 0)).IntersectWith(new LineSeg(new Point(4, 0, 0), new Point(4, 10, 0)));

            Assert.NotNull(p);
            Assert.Equal((4.0, 5.0), (p.mX, p.mY));
        }

        [Fact]
        public void BricksStatistic_GridOfHorizontalAndVerticalLines_ABrickPerCell()
        {
            // Three horizontal and three vertical lines at 0, 1 and 2, each reaching from −1 to 3,
            // cut the plane into a 2 × 2 grid of unit cells. The square with corners at ±10 holds
            // all of them.
            var s = new statistics();
            foreach (double v in new double[] { 0, 1, 2 })
            {
                s.mHorizontal.Add(new LineSeg(new Point(-1, v, 0), new Point(3, v, 0)));
                s.mVertical.Add(new LineSeg(new Point(v, -1, 0), new Point(v, 3, 0)));
            }
            s.mFinishSurfaceLinesOutside = Poly(-10, -10, 10, -10, 10, 10, -10, 10);

            s.BricksStatistic();

            Assert.Equal(4, s.mBricks.Count);
            // The first brick must be the unit cell at the origin.
            AssertCorners(s.mBricks[0].mOutside, 0, 0, 0, 1, 1, 1, 1, 0);
        }

        [Fact]
        public void IsPointOnLineSeg_PointOnAHorizontalSegment_True()
        {
            Assert.True(GeometrySupporter.IsPointOnLineSeg(new Point(5, 2, 0), new LineSeg(new Point(0, 2, 0), new Point(10, 2, 0))));
        }

        [Fact]
        public void IsLineSegIntersectWithPolyline_CrossingOnlyTheClosingEdge_TheCrossing()
        {
            // the square's closing edge runs from (0, 4) back to (0, 0)
            Point p = GeometrySupporter.IsLineSegIntersectWithPolyline(new LineSeg(new Point(-1, 1, 0), new Point(1, 3, 0)), Poly(0, 0, 4, 0, 4, 4, 0, 4));

            Assert.NotNull(p);
            Assert.Equal((0.0, 2.0), (Math.Round(p.mX, 9), Math.Round(p.mY, 9)));
        }

        [Fact]
        public void IsPolyline1In2_ClosingEdgeAcrossANotch_False()
        {
            // every corner of the cell is inside; its closing edge, from (4, 0) back to (0, 0), crosses the notch
            List<Point> cell = Poly(0, 0, 0, 4, 4, 4, 4, 0), notched = Poly(-10, -10, 1, -10, 1, 2, 3, 2, 3, -10, 10, -10, 10, 10, -10, 10);

            // All four corners of the cell lie at x = 0 or x = 4, outside the notch between x = 1
            // and x = 3, so a check of the corners alone would wrongly report the cell as inside.
            Assert.False(GeometrySupporter.IsPolyline1In2(cell, notched));
        }

        [Fact]
        public void GetIntersectionPoly_BandAcrossASquare_BothCrossingsOfEachEdge()
        {
            List<Point> square = Poly(0, 0, 4, 0, 4, 4, 0, 4), band = Poly(1, -1, 3, -1, 3, 5, 1, 5);

            // The band covers x 1–3 and the square y 0–4, so their overlap is that rectangle. Each
            // of the square's horizontal edges is crossed at x = 1 and at x = 3.
            AssertCorners(GeometrySupporter.GetIntersectionPoly(square, band), 1, 0, 3, 0, 3, 4, 1, 4);
        }

        [Fact]
        public void GetIntersectionPoly_DisjointPolygons_Empty()
        {
            // The squares are four units apart on each axis, so they do not overlap.
            Assert.Empty(GeometrySupporter.GetIntersectionPoly(Poly(0, 0, 1, 0, 1, 1, 0, 1), Poly(5, 5, 6, 5, 6, 6, 5, 6)));
        }

        [Fact]
        public void GetIntersectionPoly_TwoSeparatePieces_ReturnsOne()
        {
            // a U around the square from below, its two prongs reaching in through the left and the right side
            List<Point> square = Poly(0, 0, 6, 0, 6, 6, 0, 6), u = Poly(-2, -2, 8, -2, 8, 2, 5, 2, 5, 1, 7, 1, 7, -1, -1, -1, -1, 1, 1, 1, 1, 2, -2, 2);

            var run = Task.Run(() => GeometrySupporter.GetIntersectionPoly(square, u));

            // The 10 s wait makes a search that never ends fail, rather than hang.
            Assert.True(run.Wait(TimeSpan.FromSeconds(10)), "GetIntersectionPoly did not end");
            // The single piece returned is expected to be the one from the right prong.
            AssertCorners(run.Result, 5, 1, 6, 1, 6, 2, 5, 2);
        }
    }
}
