/*
 * Gathers AutoCAD commands that each try out one piece of the plugin on its own. The pieces are:
 * running an external floor-plan executable on a point cloud, drawing wall polylines parsed from
 * text files, creating and reopening a display drawing, building and inspecting sections,
 * splitting viewports, transforming points and uploading an archive. Commands marked
 * CommandFlags.Session run in application context, where a document must be locked before it is
 * changed, as CreateEmptyDoc does. Commands without that flag run in document context. The only
 * state shared between methods is mDisplayDwg_FilePath: TestPdal sets it, CreateEmptyDoc saves the
 * new drawing there, and the deferred Open handler reads it back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Core.Src.Auto;
using Core.Src.Saas;
using Core.Src.Slice;
using Core.Src.Support;
using AcApplication = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Core.Src.Comm
{
    /// <summary>
    /// Static holder for test commands; it keeps no per-instance state, so every member is used
    /// through the class.
    /// </summary>
    public class Sample
    {
        /// <summary>
        /// Win32 import returning a module handle, or zero on failure; SetLastError lets the error
        /// code be read through Marshal.GetLastWin32Error after a failed call.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary", SetLastError = true)]
        public static extern nint LoadLibrary(string lpFileName);

        /// <summary>
        /// Releases a handle from LoadLibrary; it must be called once for each successful load, and
        /// only with a non-zero handle.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary", SetLastError = true)]
        public static extern bool FreeLibrary(nint hModule);

        /// <summary>
        /// Looks up an exported function by name in a loaded module and returns zero if the name is
        /// not exported.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", SetLastError = true)]
        public static extern nint GetProcAddress(nint hModule, string lpProcName);

        /// <summary>
        /// Adds a directory to the process DLL search path, so later LoadLibrary calls by bare file
        /// name can find libraries there.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetDllDirectory", SetLastError = true)]
        private static extern bool SetDllDirectory(string lpPathName);

        /// <summary>
        /// Path of the display drawing, shared between CreateEmptyDoc and the Idle handler Open. It
        /// must be assigned before CreateEmptyDoc runs, because Open reads this field, not the
        /// parameter passed to CreateEmptyDoc.
        /// </summary>
        public static string mDisplayDwg_FilePath = "";

        /*
         floor_plan.exe 参数：las文件路径  mat.txt路径
         执行时当前目录要指向las所在目录srcdir
         输出              srcdir/result/floor_plan.json   srcdir/result/deviations.json
                               执行前需要删除deviations.json
         */
        [CommandMethod("TestFloorExe", CommandFlags.Session)]
        public static void TestFloorExe()
        {
            // The executable receives both paths wrapped in double quotes, so paths with spaces or
            // non-ASCII folder names reach it as single arguments.
            string lasPath = "C:\\Users\\Administrator\\Downloads\\测试\\merge_points2.las";
            string arguments = string.Format("\"{0}\" \"{1}\"", lasPath, "C:\\Users\\Administrator\\Downloads\\测试\\mat.txt");
            ProcessStartInfo startInfo = new ProcessStartInfo("D:\\测试\\dist\\floor_plan.exe", arguments);
            Process process = new Process();
            process.StartInfo = startInfo;
            // The result folder is derived from the las file's folder, e.g. a las file in D:\data
            // gives D:\data\result\deviations.json.
            string srcDir = Path.GetDirectoryName(lasPath);
            string resultDir = Path.Combine(srcDir, "result");
            string floorPlanJsonPath = Path.Combine(resultDir, "floor_plan.json");
            string deviationsJsonPath = Path.Combine(resultDir, "deviations.json");
            // The delete sits outside the try block, so a locked or read-only deviations.json
            // throws straight to AutoCAD instead of being reported by the catch below.
            if (File.Exists(deviationsJsonPath))
            {
                File.Delete(deviationsJsonPath);
            }
            try
            {
                // UseShellExecute must be false for standard output redirection to be allowed.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.WorkingDirectory = srcDir;
                process.StartInfo.Verb = "runas";
                bool started = process.Start();
                // Reading all output before WaitForExit drains the pipe, so the child cannot stall
                // on a full output buffer while this thread waits for it to exit.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }
            catch (System.Exception ex)
            {
                // Start or wait failures, such as a missing executable, are reported on the active
                // command line; the null check covers the case where no document is open.
                AcApplication.DocumentManager.MdiActiveDocument?.Editor.WriteMessage("Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Loads a native library by file name, checks that a named export exists, and frees the
        /// handle again. Output goes to the console rather than the AutoCAD editor.
        /// </summary>
        private static void TestLoadDll()
        {
            try
            {
                try
                {
                    nint hModule = LoadLibrary("liblas_c.dll");
                    // GetProcAddress and FreeLibrary run only when the load succeeded, so a zero
                    // handle is never passed on.
                    if (hModule != IntPtr.Zero)
                    {
                        nint procAddress = GetProcAddress(hModule, "LASReader_Create");
                        if (procAddress != IntPtr.Zero)
                        {
                            Console.WriteLine("非托管函数 LoadLibraryA 所属的 DLL: kernel32.dll");
                        }
                        FreeLibrary(hModule);
                    }
                }
                catch (SystemException ex)
                {
                    Console.WriteLine("\nException! Msg: {0}", ex.Message);
                }
                catch
                {
                    Console.WriteLine("Unknown exception caught");
                }
            }
            finally
            {
                Console.WriteLine("Do i need something to do?");
            }
            Console.WriteLine("End of file");
            // Blocks until a character is read from standard input.
            Console.Read();
        }

        [CommandMethod("TestBim", CommandFlags.Session)]
        public static void TestBim()
        {
            // The wall file's rows are turned into segment groups and then into vertex lists, one
            // Point3dCollection per polyline. They are drawn on the AutoDrawLocal layer name, with
            // the trailing 2 passed through unchanged to SupportDraw.DrawPolys.
            string[] rows = File.ReadAllLines("C:\\Users\\Administrator\\Downloads\\test\\DataCache\\BatchCache_20250219-172101\\SliceCache_1\\wallDrawCMD.txt");
            List<List<string>> segs = AutoDrawLocal.GetSegs_FromRows_ByTxt(rows);
            List<Point3dCollection> polys = AutoDrawLocal.GetVertices_Polys_FromSegs_ByTxt(segs);
            SupportDraw.DrawPolys(AcApplication.DocumentManager.MdiActiveDocument, polys, AutoDrawLocal.mAutoDrawLocal_LtrName, 2);
        }

        [CommandMethod("TestPdal", CommandFlags.Session)]
        public static void TestPdal()
        {
            // The field is set before CreateEmptyDoc because the deferred Open handler reopens the
            // path stored here.
            mDisplayDwg_FilePath = SupportFile.Get_DisplayDwg_FilePath("C:\\Users\\Administrator\\Desktop");
            CreateEmptyDoc(mDisplayDwg_FilePath);
        }

        /// <summary>
        /// Creates a new drawing from the configured template, saves it to the given path, closes
        /// it, and schedules a reopen on the next Idle event. The order matters: the document must
        /// be saved and closed before it can be opened again from disk.
        /// </summary>
        public static void CreateEmptyDoc(string displayDwg_FilePath)
        {
            string templatePath = Path.Combine(GlobalFixedConfig.mLocalRootPrefix_FolderPath, GlobalConfig.mTemplate_FilePathSuffix);
            // AppContextNewDocument makes the new drawing the active document, which is why
            // MdiActiveDocument is read right after it.
            AcApplication.DocumentManager.AppContextNewDocument(templatePath);
            Document doc = AcApplication.DocumentManager.MdiActiveDocument;
            // The lock is needed because this runs in application context, where database writes
            // on a document need an explicit lock.
            using (doc.LockDocument())
            {
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    try
                    {
                        // A SaveAs failure is only written to the editor; the document is still
                        // closed and saved afterwards.
                        doc.Database.SaveAs(displayDwg_FilePath, DwgVersion.Current);
                        tr.Commit();
                    }
                    catch (System.Exception ex)
                    {
                        doc.Editor.WriteMessage("Error: " + ex.Message);
                    }
                }
                // CloseAndSave runs inside the lock but after the transaction is disposed, so no
                // transaction is still open on the database when it closes.
                doc.CloseAndSave(displayDwg_FilePath);
            }
            // Opening is deferred to Idle so that it happens after the current command has
            // finished and control has gone back to the application.
            AcApplication.Idle += Open;
        }

        /// <summary>
        /// Idle handler that reopens the display drawing from mDisplayDwg_FilePath.
        /// </summary>
        public static void Open(object sender, EventArgs e)
        {
            // Unsubscribing first makes the handler fire once per subscription instead of on every
            // later Idle event.
            AcApplication.Idle -= Open;
            AcApplication.DocumentManager.AppContextOpenDocument(mDisplayDwg_FilePath);
        }

        [CommandMethod("TestAutoDim", CommandFlags.Session)]
        public static void TestAutoDim()
        {
            // Runs AutoDim's common dimensioning routine on the active document.
            new AutoDim().DrawDim_Comm(AcApplication.DocumentManager.MdiActiveDocument);
        }

        [CommandMethod("TestWallTxt", CommandFlags.Session)]
        public static void TestWallTxt()
        {
            // The user picks the wall text and slices JSON files through open dialogs. Rows are
            // parsed into polylines the same way as in TestBim, then shifted and scaled before
            // drawing.
            string wallTxtPath = SupportFile.SelectFile2Open("C:\\Users\\demo\\Desktop", "请选择wall.txt文件", "TXT(*.txt)|*.txt|所有文件|*.*");
            string[] rows = File.ReadAllLines(wallTxtPath);
            List<List<string>> segs = AutoDrawLocal.GetSegs_FromRows_ByTxt(rows);
            List<Point3dCollection> polys = AutoDrawLocal.GetVertices_Polys_FromSegs_ByTxt(segs);
            string slicesJsonPath = SupportFile.SelectFile2Open("C:\\Users\\demo\\Desktop", "请选择slices.json文件", "JSON(*.json)|*.json|所有文件|*.*");
            (double, List<SliceRecord>) sliceResult = SliceRecord.ReadFromJson_Slice(slicesJsonPath);
            // The translation comes from the first value in the slice JSON and is applied to every
            // vertex before scaling.
            Vector3d translationVec = SupportUniversal.Get_TranslationVec(1, sliceResult.Item1);
            List<Point3dCollection> scaledPolys = new List<Point3dCollection>();
            for (int i = 0; i < polys.Count; i++)
            {
                Point3dCollection pts = new Point3dCollection();
                for (int j = 0; j < polys[i].Count; j++)
                {
                    // Each vertex is translated first and then multiplied by 1000. For example,
                    // (1.2, 0.5, 0) with a translation of (0, 0, -0.3) becomes (1200, 500, -300).
                    pts.Add((polys[i][j] + translationVec) * 1000d);
                }
                scaledPolys.Add(pts);
            }
            SupportDraw.DrawPolys(AcApplication.DocumentManager.MdiActiveDocument, scaledPolys, AutoDrawLocal.mAutoDrawLocal_LtrName, 2);
        }

        [CommandMethod("TestPoly", CommandFlags.Session)]
        public static void TestPoly()
        {
            // Imports a DXF file from a slice cache folder into an in-memory database that is not
            // tied to any open document.
            string sliceDir = "C:\\Users\\Administrator\\Downloads\\SampleProject\\DataCache\\BatchCache_20241023-140944\\SliceCache_1";
            string dxfPath = Path.Combine(sliceDir, "SliceTransform.dxf");
            string logPath = Path.Combine(sliceDir, "SliceTransform.log");
            using (Database db = new Database(false, true))
            {
                // The import log is written next to the DXF file under the same base name.
                db.DxfIn(dxfPath, logPath);
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    LayerTable layerTable = tr.GetObject(db.LayerTableId, OpenMode.ForWrite) as LayerTable;
                    BlockTable blkTbl = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord modelSpace = tr.GetObject(blkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                    foreach (ObjectId id in modelSpace)
                    {
                        if (id != ObjectId.Null)
                        {
                            // The cast gives null for entities that are not points, so only
                            // DBPoint entities come through as non-null.
                            DBPoint point = tr.GetObject(id, OpenMode.ForRead) as DBPoint;
                        }
                    }
                    tr.Commit();
                }
                db.CloseInput(true);
            }
        }

        /// <summary>
        /// Uploads a fixed zip archive to object storage under the given object key. It returns 0
        /// whether or not the upload succeeded; the upload result stays in a local variable.
        /// </summary>
        public static int GenBlueprint(int groupIndex)
        {
            string zipPath = "C:\\Users\\Administrator\\Desktop\\ceshi\\DataCache\\cf70415f-2164-4b2b-a756-5c11ba054ad9.zip";
            string objectKey = "Sketch/cf70415f-2164-4b2b-a756-5c11ba054ad9.zip";
            Aly aly = new Aly(AlyConfigEnum.AlyCcsConfig);
            bool uploaded = aly.Upload2Aly(zipPath, objectKey);
            return 0;
        }

        public static void GenBluerint_Callback(IAsyncResult asyncResult)
        {
        }

        [CommandMethod("TestFlow")]
        public static void TestFlow()
        {
        }

        [CommandMethod("TestMd5")]
        public static void TestMd5()
        {
            DateTime now = DateTime.Now;
            // Milliseconds since the Unix epoch, computed from UTC time and truncated to a whole
            // number by Convert.ToInt64.
            string utcMillis = Convert.ToInt64((now.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalMilliseconds).ToString();
            // Second way to get the same count: convert the epoch to local time and subtract it
            // from local now. The result is rounded to the nearest millisecond, with halves
            // rounded away from zero.
            DateTime localEpoch = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0, 0));
            long localMillis = (long)Math.Round((now - localEpoch).TotalMilliseconds, MidpointRounding.AwayFromZero);
            string localMillisText = localMillis.ToString();
        }

        [CommandMethod("TestDrawFloor")]
        public static void TestDrawFloor()
        {
            // Draws five fixed lines into model space of the active drawing. The lock is taken
            // explicitly even though this is a document-context command.
            Document doc = AcApplication.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                Database db = doc.Database;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTable blkTbl = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord modelSpace = tr.GetObject(blkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                    Line line1 = new Line(new Point3d(-1313.36, -1869.04, 0d), new Point3d(1456.22, -1864.83, 0d));
                    Line line2 = new Line(new Point3d(1456.2, -1864.83, 0d), new Point3d(1453.56, 2202.98, 0d));
                    Line line3 = new Line(new Point3d(1453.75, 2099.76, 0d), new Point3d(-1312.6, 2094.4, 0d));
                    Line line4 = new Line(new Point3d(1459.34, 2202.98, 0d), new Point3d(-1323.36, 2202.98, 0d));
                    Line line5 = new Line(new Point3d(-1312.5, 2202.98, 0d), new Point3d(-1313.37, -1869.04, 0d));
                    // Each new entity is first appended to model space and then registered with
                    // the transaction, so it is committed together with the others or discarded if
                    // the commit is never reached.
                    modelSpace.AppendEntity(line1);
                    tr.AddNewlyCreatedDBObject(line1, true);
                    modelSpace.AppendEntity(line2);
                    tr.AddNewlyCreatedDBObject(line2, true);
                    modelSpace.AppendEntity(line3);
                    tr.AddNewlyCreatedDBObject(line3, true);
                    modelSpace.AppendEntity(line4);
                    tr.AddNewlyCreatedDBObject(line4, true);
                    modelSpace.AppendEntity(line5);
                    tr.AddNewlyCreatedDBObject(line5, true);
                    tr.Commit();
                }
            }
        }

        [CommandMethod("TestRead")]
        public static void TestRead()
        {
            // Walks model space of a new in-memory database and reads each entity's layer name.
            // Non-entity objects are skipped by the null check.
            using (Database db = new Database(false, true))
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    LayerTable layerTable = tr.GetObject(db.LayerTableId, OpenMode.ForWrite) as LayerTable;
                    BlockTable blkTbl = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord modelSpace = tr.GetObject(blkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                    foreach (ObjectId id in modelSpace)
                    {
                        if (id != ObjectId.Null)
                        {
                            Entity entity = tr.GetObject(id, OpenMode.ForRead) as Entity;
                            if (entity != null)
                            {
                                string layer = entity.Layer;
                            }
                        }
                    }
                    tr.Commit();
                }
                db.CloseInput(true);
            }
        }

        [CommandMethod("TestAutoDraw")]
        public static void TestAutoDraw()
        {
            string ptsPath = "D:\\test\\merge_color_pcd.pts";
            string planeSegCacheDir = "D:\\test\\PlaneSegCache";
            string sysGenCacheDir = "D:\\test\\SysGenCache";
            string sliceCacheDir = "D:\\test\\DataCache\\BatchCache_20240705-093043\\SliceCache_1";
            string matPath = "D:\\test\\DataCache\\BatchCache_20240705-093043\\mat.txt";
            string axis = "z";
            double lowerOffset = -0.05;
            double upperOffset = 0.05;
            double minValue = double.NaN;
            double maxValue = double.NaN;
        }

        [CommandMethod("TestSec")]
        public static void DrawSection()
        {
            // Builds a section entity from two base points and labels them with text "0" and "1".
            Document doc = AcApplication.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                Database db = doc.Database;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTable blkTbl = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord modelSpace = tr.GetObject(blkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                    // The selector is fixed at 0, so the first branch builds the section. Values
                    // other than 0 to 2 leave section null, and then it is not appended.
                    int sectionType = 0;
                    Point3d p0 = new Point3d(0d, 0d, 0d);
                    Point3d p1 = new Point3d(0d, 50d, 0d);
                    Point3d p2 = new Point3d(-10d, 50d, 0d);
                    Point3d p3 = new Point3d(-10d, 0d, 0d);
                    Point3dCollection pts = new Point3dCollection();
                    pts.Add(p0);
                    pts.Add(p1);
                    Section section = null;
                    if (sectionType == 0)
                    {
                        // With a Boundary state the section has four corner points. Corners 2 and
                        // 3 are set to p2 and p3, which closes a 10 by 50 rectangle with p0 and
                        // p1.
                        section = new Section(pts, new Vector3d(0d, 0d, 1d), new Vector3d(-1d, 0d, 0d));
                        section.State = SectionState.Boundary;
                        section.Boundary[2] = p2;
                        section.Boundary[3] = p3;
                    }
                    else if (sectionType == 1)
                    {
                        section = new Section(pts, new Vector3d(0d, 0d, 1d), new Vector3d(0d, 1d, 0d));
                        section.State = SectionState.Boundary;
                        section.Boundary[2] = p2;
                        section.Boundary[3] = p3;
                    }
                    else if (sectionType == 2)
                    {
                        // The two-argument constructor gives a plane section, and no extra
                        // boundary corners are set.
                        section = new Section(pts, new Vector3d(0d, 1d, 0d));
                        section.State = SectionState.Plane;
                    }
                    // Both labels are 3 units high, lie in the XY plane and sit exactly on the two
                    // base points.
                    DBText text0 = new DBText();
                    text0.Position = p0;
                    text0.TextString = "0";
                    text0.Height = 3d;
                    text0.Normal = Vector3d.ZAxis;
                    modelSpace.AppendEntity(text0);
                    tr.AddNewlyCreatedDBObject(text0, true);
                    DBText text1 = new DBText();
                    text1.Position = p1;
                    text1.TextString = "1";
                    text1.Height = 3d;
                    text1.Normal = Vector3d.ZAxis;
                    modelSpace.AppendEntity(text1);
                    tr.AddNewlyCreatedDBObject(text1, true);
                    if (section != null)
                    {
                        modelSpace.AppendEntity(section);
                        tr.AddNewlyCreatedDBObject(section, true);
                    }
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Lets the user select objects and shows a message box with each selected section's
        /// boundary points, normal, viewing and vertical directions, and state.
        /// </summary>
        [CommandMethod("TestMFunc")]
        public static void TestMFunc()
        {
            Document doc = AcApplication.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            PromptSelectionOptions selOptions = new PromptSelectionOptions();
            PromptSelectionResult result = ed.GetSelection(selOptions);
            if (result.Status == PromptStatus.OK)
            {
                SelectionSet set = result.Value;
                ObjectId[] ids = set.GetObjectIds();
                // No explicit lock is taken here: without the Session flag the command runs in
                // document context, where the active document is locked for it.
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTable blkTbl = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord modelSpace = tr.GetObject(blkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                    LayerTable layerTable = tr.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
                    for (int i = 0; i < ids.Length; i++)
                    {
                        Entity entity = tr.GetObject(ids[i], OpenMode.ForRead) as Entity;
                        Section section = entity as Section;
                        if (section != null)
                        {
                            IList<Point3d> boundary = section.Boundary;
                            Vector3d normal = section.Normal;
                            Vector3d viewingDirection = section.ViewingDirection;
                            Vector3d verticalDirection = section.VerticalDirection;
                            SectionState state = section.State;
                            string boundaryText = "";
                            string normalText, viewingText, verticalText, message;
                            for (int j = 0; j < boundary.Count; j++)
                            {
                                // Each boundary vertex is written as "[x,y,z]" followed by four
                                // spaces, so three corners produce three bracket groups on one
                                // line.
                                boundaryText += string.Format("[{0},{1},{2}]    ", boundary[j].X, boundary[j].Y, boundary[j].Z);
                            }
                            normalText = string.Format("[{0},{1},{2}]", normal.X, normal.Y, normal.Z);
                            viewingText = string.Format("[{0},{1},{2}]", viewingDirection.X, viewingDirection.Y, viewingDirection.Z);
                            verticalText = string.Format("[{0},{1},{2}]", verticalDirection.X, verticalDirection.Y, verticalDirection.Z);
                            message = string.Format("Boundary:{0}\nNormal:{1}\nViewingDirection:{2}\nVerticalDirection:{3}\nState:{4}", boundaryText, normalText, viewingText, verticalText, state.ToString());
                            MessageBox.Show(message, "Section");
                        }
                    }
                    tr.Commit();
                }
            }
        }

        [CommandMethod("TestID")]
        public static void TestID()
        {
            // Builds check digits for every day of a non-leap year and writes one line per day to
            // idValid.txt in the current directory.
            int[] daysOfMonth = new int[] { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
            int[] weights = new int[] { 7, 9, 10, 5, 8, 4, 2, 1, 6, 3, 7, 9, 10, 5, 8, 4, 2 };
            // Positions 10 to 13 hold -1 placeholders that are filled with month and day digits on
            // each pass. The last position is the digit compared against the computed check code.
            int[] digits = new int[] { 4, 3, 1, 2, 2, 4, 2, 0, 0, 9, -1, -1, -1, -1, 0, 5, 2, 10 };
            int[] checkCodes = new int[] { 1, 0, 10, 9, 8, 7, 6, 5, 4, 3, 2 };
            // OpenOrCreate does not truncate the file, so if an existing file is longer than the
            // new output, its old tail is kept.
            FileStream fs = new FileStream("./idValid.txt", FileMode.OpenOrCreate, FileAccess.ReadWrite);
            StreamWriter sw = new StreamWriter(fs);
            for (int month = 0; month < 12; month++)
            {
                for (int day = 0; day < daysOfMonth[month]; day++)
                {
                    // Month and day are written as two digits each. For example, month index 0 and
                    // day index 4 give digits 0, 1, 0, 5, printed as "01.05".
                    digits[10] = (month + 1) / 10;
                    digits[11] = (month + 1) % 10;
                    digits[12] = (day + 1) / 10;
                    digits[13] = (day + 1) % 10;
                    int sum = 0;
                    int mod;
                    string valid;
                    // The first 17 digits are multiplied by their weights and summed. The sum
                    // modulo 11, a value from 0 to 10, indexes checkCodes, which has exactly 11
                    // entries.
                    for (int k = 0; k < weights.Length; k++)
                    {
                        sum += weights[k] * digits[k];
                    }
                    mod = sum % 11;
                    valid = "";
                    // When the code matches the last digit, the line ends in "True"; otherwise the
                    // text after the comma is empty.
                    if (checkCodes[mod] == digits[digits.Length - 1])
                    {
                        valid = "True";
                    }
                    sw.Write(string.Format("{0}{1}.{2}{3}    {4}, {5}\n", digits[10], digits[11], digits[12], digits[13], checkCodes[mod], valid));
                    sw.Flush();
                    // The date positions go back to their -1 placeholders after each day.
                    digits[10] = -1;
                    digits[11] = -1;
                    digits[12] = -1;
                    digits[13] = -1;
                }
            }
            sw.Close();
            fs.Close();
        }

        [CommandMethod("TestAuto")]
        public static void TestAuto()
        {
            Document doc = AcApplication.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            // The command text ends with a space, which acts as Enter on the command line. The
            // three false flags keep the document from being activated, skip wrapping up an
            // inactive document, and turn off echo.
            doc.SendStringToExecute("_.cuiunload C:\\Users\\Administrator\\AppData\\Roaming\\Gstarsoft\\GstarCAD\\R22\\zh-CN\\Support\\gcad.cuix ", false, false, false);
        }

        [CommandMethod("TestM")]
        public static void TestManual()
        {
            // Splits the single full-screen tiled viewport into three: top-left, bottom-left and
            // the right half, each with its own view direction.
            Document doc = AcApplication.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            ObjectId[] selectedIds = null;
            PromptSelectionResult result = ed.GetSelection();
            if (result != null && result.Status == PromptStatus.OK)
            {
                SelectionSet set = result.Value;
                selectedIds = set.GetObjectIds();
            }
            using (doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    DimStyleTable dimStyleTable = db.DimStyleTableId.GetObject(OpenMode.ForRead) as DimStyleTable;
                    BlockTable blkTbl = db.BlockTableId.GetObject(OpenMode.ForRead) as BlockTable;
                    ViewportTable vpTable = db.ViewportTableId.GetObject(OpenMode.ForWrite) as ViewportTable;
                    ViewportTableRecord fullVp = null;
                    ViewportTableRecord bottomLeftVp = new ViewportTableRecord();
                    ViewportTableRecord rightVp = new ViewportTableRecord();
                    // The full viewport is found by its normalized corners: (0,0) to (1,1) means
                    // it covers the whole drawing area.
                    foreach (ObjectId id in vpTable)
                    {
                        if (id != ObjectId.Null)
                        {
                            ViewportTableRecord vp = tr.GetObject(id, OpenMode.ForWrite) as ViewportTableRecord;
                            if (vp != null)
                            {
                                if (vp.LowerLeftCorner.IsEqualTo(new Point2d(0d, 0d)) && vp.UpperRightCorner.IsEqualTo(new Point2d(1d, 1d)))
                                {
                                    fullVp = vp;
                                }
                            }
                        }
                    }
                    if (fullVp == null)
                    {
                        // Returning here disposes the transaction without a commit, so no viewport
                        // change is saved.
                        return;
                    }
                    // Corners are fractions of the drawing area. The existing viewport shrinks to
                    // the top-left quarter, (0,0.5) to (0.5,1), and looks along (-1,-1,1).
                    fullVp.LowerLeftCorner = new Point2d(0d, 0.5);
                    fullVp.UpperRightCorner = new Point2d(0.5, 1d);
                    fullVp.ViewDirection = new Vector3d(-1d, -1d, 1d);
                    bottomLeftVp.LowerLeftCorner = new Point2d(0d, 0d);
                    bottomLeftVp.UpperRightCorner = new Point2d(0.5, 0.5);
                    bottomLeftVp.ViewDirection = new Vector3d(0d, -1d, 0d);
                    // New records take the existing viewport's name so they belong to the same
                    // tiled viewport configuration.
                    bottomLeftVp.Name = fullVp.Name;
                    rightVp.LowerLeftCorner = new Point2d(0.5, 0d);
                    rightVp.UpperRightCorner = new Point2d(1d, 1d);
                    rightVp.ViewDirection = new Vector3d(0d, 0d, 1d);
                    rightVp.Name = fullVp.Name;
                    vpTable.Add(bottomLeftVp);
                    tr.AddNewlyCreatedDBObject(bottomLeftVp, true);
                    vpTable.Add(rightVp);
                    tr.AddNewlyCreatedDBObject(rightVp, true);
                    tr.Commit();
                }
            }
            // After the commit, the changed viewport table is pushed to the screen and the
            // editor's state is written back, then the display is refreshed.
            doc.Editor.UpdateTiledViewportsFromDatabase();
            doc.Editor.UpdateTiledViewportsInDatabase();
            doc.Editor.UpdateScreen();
        }

        [CommandMethod("TestRotatePts")]
        public static void RotatePts()
        {
            // The 16 values form a row-major 4x4 matrix. The last row and column are identity, so
            // Z and translation are unchanged and only X and Y are mixed by the upper-left 2x2
            // block. For example, (1, 0, 5) maps to (0.0559676, 0.998433, 5).
            double[] matValues = new double[] { 0.0559676, -0.998433, 0d, 0d, 0.998433, 0.0559676, 0d, 0d, 0d, 0d, 1d, 0d, 0d, 0d, 0d, 1d };
            Matrix3d mat = new Matrix3d(matValues);
            Document doc = AcApplication.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTable blkTbl = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord modelSpace = tr.GetObject(blkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                    foreach (ObjectId id in modelSpace)
                    {
                        if (id != ObjectId.Null)
                        {
                            // Every object is opened for write, but only DBPoint entities are
                            // moved. Each point's position is replaced in place by its transformed
                            // value.
                            Entity entity = tr.GetObject(id, OpenMode.ForWrite) as Entity;
                            DBPoint point = entity as DBPoint;
                            if (point != null)
                            {
                                Point3d rotated = mat * point.Position;
                                point.Position = rotated;
                            }
                        }
                    }
                    tr.Commit();
                }
            }
        }

        [CommandMethod("TestDrawTxt")]
        public static void TestDrawTxt()
        {
            string txtPath = "C:\\Users\\Administrator\\Desktop\\wallDrawCMD.txt";
        }
    }
}
