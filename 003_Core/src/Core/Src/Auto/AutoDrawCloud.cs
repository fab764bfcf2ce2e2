/*
 * Runs a floor-plan extraction for one point-cloud group in one of two ways and draws the result
 * into that group's AutoCAD document. The local path, Encap_FloorPlanExe, writes the group's
 * rotation matrix to a text file and runs an executable on the group's LAS file. It waits for the
 * executable, then reads the wall, door, window, polygon and deviation JSON it wrote and draws
 * them after a matrix transform. The cloud path, Encap_InvokeAlgoCloud, works on a thread-pool
 * task: it writes or copies a .pts file, zips it, uploads it through Aly, submits a task through
 * HttpApi, polls until the task ends, then downloads and unzips the result. The group index and
 * task id pass through mDrawParams and the result path through mDownloadJson_FilePath. Once the
 * worker succeeds, the segments are drawn from the AutoCAD Idle event rather than from the worker.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Core.Src.Comm;
using Core.Src.Input;
using Core.Src.Saas;
using Core.Src.Support;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Core.Src.Auto
{
    /// <summary>
    /// Instance fields hold the paths inside one cache folder and the state of one cloud task,
    /// while the static names and colour numbers are shared by the drawing and the layer clearing
    /// below.
    /// </summary>
    public class AutoDrawCloud
    {
        // Const            
        public static string mWall_LtrName = "Wall_Ltr";
        public static string mDoor_LtrName = "Door_Ltr";
        public static string mDoor_BtrNamePrefix = "Door";
        public static string mWindow_LtrName = "Window_Ltr";
        public static string mPolygon_LtrName = "Polygon_Ltr";        
        /// <summary>
        /// Colour numbers handed to the SupportDraw helpers; each layer drawn here uses a fixed
        /// one.
        /// </summary>
        public static int mColor_Yellow = 2;
        public static int mColor_LightYellow = 40;
        public static int mColor_Cyan = 4;
        public static int mColor_LightCyan = 141;
        public static int mColor_Pink = 6;
        public static int mColor_LightPink = 221;
        public static int mColor_Grey = 8;
        /// <summary>
        /// Text style, dimension style and layer used for deviation dimensions; the same layer
        /// receives the cloud-drawn segments and is cleared before each local draw.
        /// </summary>
        public static string mAutoDrawCloud_TstrName = "AutoDrawCloud_Tstr";
        public static string mAutoDrawCloud_DstrName = "AutoDrawCloud_Dstr";
        public static string mAutoDrawCloud_LtrName = "AutoDrawCloud_Ltr";

        // Var
        public string mAutoDrawCloud_FolderPath;       
        public string mUpload_FilePath;
        public string mUploadZip_FileName;
        public string mUploadZip_FilePath;
        public string mUploadZip_ObjName;
        public string mDownloadZip_FilePath;
        public string mDownloadJson_FilePath;
        public HttpApi mHttpApi;
        public Aly mAly;
        public DrawParams mDrawParams;
        public string mMatTxt_FilePath;
        public string mPng_FilePath;

        public const string PtsFilterDll_FilePath = "..\\Tool\\Dll3rd\\NotManaged\\Filter\\ptsFilter.dll";
        [DllImport(PtsFilterDll_FilePath, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool readPtsFile(string filename, string outpath);

        //** Init
        public AutoDrawCloud(string dataCache_FolderPath)
        {
            // The cache subfolder is created on first use, so all later paths in this constructor
            // can be written to.
            mAutoDrawCloud_FolderPath = Path.Combine(dataCache_FolderPath, GlobalConfig.mAutoDrawCloud_FolderName);
            if (!Directory.Exists(mAutoDrawCloud_FolderPath))
            {
                Directory.CreateDirectory(mAutoDrawCloud_FolderPath);
            }

            mUpload_FilePath = Path.Combine(mAutoDrawCloud_FolderPath, "upload.pts");
            // A new GUID per instance gives each instance its own zip file and object name, while
            // upload.pts keeps a fixed name in the folder.
            mUploadZip_FileName = string.Format("{0}.zip", Guid.NewGuid().ToString());
            mUploadZip_FilePath = Path.Combine(mAutoDrawCloud_FolderPath, mUploadZip_FileName);
            // Object key is the upload directory name, a slash and the zip name, for example
            // "<dir>/<guid>.zip".
            mUploadZip_ObjName = string.Format("{0}/{1}", Aly.mUpload2Oss_DirName, mUploadZip_FileName);
            // Both stay empty until a finished cloud task is downloaded; GetVertices_Polys_ByJson
            // returns no segments for an empty path.
            mDownloadZip_FilePath = string.Empty;
            mDownloadJson_FilePath = string.Empty;
            mHttpApi = new HttpApi();
            mAly = new Aly(AlyConfigEnum.AlyCcsConfig);
            mDrawParams = new DrawParams();
            mMatTxt_FilePath = Path.Combine(mAutoDrawCloud_FolderPath, GlobalConfig.mMatTxt_FileName);
            // Two levels above the cache folder: for "C:\a\b\c" this gives "C:\a\03
            // dilatedImage.png".
            mPng_FilePath = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(dataCache_FolderPath)), "03 dilatedImage.png");            
        }
        /// <summary>
        /// Drops the helper objects; methods that use mDrawParams, mAly or mHttpApi afterwards
        /// would hit a NullReferenceException.
        /// </summary>
        public void Destroy()
        {
            mHttpApi = null;
            mAly = null;
            mDrawParams = null;
        }

        /// <summary>
        /// Runs synchronously and blocks the caller until the executable exits. Only Las_Pdal and
        /// Las_Liblas readers have a LAS path here; for any other reader the method returns with
        /// nothing changed.
        /// </summary>
        public void Encap_FloorPlanExe(int groupIndex)
        {
            // Set las_FilePath
            string las_FilePath = string.Empty;
            Las_Pdal las_Pdal = Encap.mGroups[groupIndex].mReader as Las_Pdal;
            Las_Liblas las_Liblas = Encap.mGroups[groupIndex].mReader as Las_Liblas;
            if (las_Pdal != null)
            {
                las_FilePath = las_Pdal.mMetadata.mLas_FilePath;
            }
            else if (las_Liblas != null)
            {
                las_FilePath = las_Liblas.mMetadata.mLas_FilePath;
            }
            else
            {
                return;
            }

            // mMatTxt_FilePath
            if (File.Exists(mMatTxt_FilePath))
            {
                File.Delete(mMatTxt_FilePath);
            }
            // The display rotation is written to a freshly deleted file, so the executable only
            // sees this group's matrix.
            Matrix3d mat = Encap.mGroups[groupIndex].mPsOperator_Display.mRotationMat;
            SupportFile.Write2Txt_Mat(mat, 3, mMatTxt_FilePath);      

            // Init
            string arguments = string.Format("\"{0}\" \"{1}\"", las_FilePath, mMatTxt_FilePath);
            ProcessStartInfo floorPlanProcessStart = new ProcessStartInfo(GlobalFixedConfig.mFloorPlanExe_FilePath, arguments);
            Process floorPlanProcess = new Process();
            floorPlanProcess.StartInfo = floorPlanProcessStart;

            string directory_FilePath = Path.GetDirectoryName(las_FilePath);
            // Outputs are expected in a "result" folder beside the LAS file. Removing earlier
            // outputs first means a run that writes nothing leaves no old results to draw.
            string result = Path.Combine(directory_FilePath, "result");
            string floorPlanJson_FilePath = Path.Combine(result, "floor_plan.json");
            string deviationsJson_FilePath = Path.Combine(result, "deviations.json");

            // Delete
            if (File.Exists(floorPlanJson_FilePath))
            {
                File.Delete(floorPlanJson_FilePath);
            }
            if (File.Exists(deviationsJson_FilePath))
            {
                File.Delete(deviationsJson_FilePath);
            }

            // Start
            try
            {
                floorPlanProcess.StartInfo.UseShellExecute = false;
                floorPlanProcess.StartInfo.CreateNoWindow = false;
                // Standard output is redirected and read to the end before WaitForExit, which
                // drains the pipe so the child cannot stall on a full output buffer.
                floorPlanProcess.StartInfo.RedirectStandardOutput = true;
                floorPlanProcess.StartInfo.WorkingDirectory = directory_FilePath;
                floorPlanProcess.StartInfo.Verb = "runas";
                bool bRes = floorPlanProcess.Start();
                floorPlanProcess.StandardOutput.ReadToEnd();
                floorPlanProcess.WaitForExit();
            }
            catch (Exception e)
            {
                // A failure to start is only reported; drawing below still runs on whatever files
                // exist.
                MessageBox.Show("Exe报错：" + e.Message);
            }
            
            DrawWall_AutoDrawCloud(groupIndex, floorPlanJson_FilePath, deviationsJson_FilePath);

            // mPng_FilePath
            if (File.Exists(mPng_FilePath))
            {
                File.Delete(mPng_FilePath);
            }
            // The state advances only from Auto_CloudDrawing; any other state is left as it is.
            if (Encap.mGroups[groupIndex].mState.IsEuqalTo(StateEnum.Auto_CloudDrawing))
            {
                Encap.mGroups[groupIndex].mState.SetState(StateEnum.Auto_CloudDrawed);
            }
        }
        /// <summary>
        /// Clears all five layers first, so a rerun replaces the earlier drawing instead of adding
        /// to it.
        /// </summary>
        private void DrawWall_AutoDrawCloud(int groupIndex, string floorPlanJson_FilePath, string deviationsJsonl_FilePath)
        {
            // Delete Entity
            HashSet<string> delete_LtrNames = new HashSet<string>() { mWall_LtrName, mDoor_LtrName, mWindow_LtrName, mPolygon_LtrName, mAutoDrawCloud_LtrName };
            SupportDraw.RemoveEntities(Encap.mGroups[groupIndex].mReader.mDoc, delete_LtrNames);

            // Get Entity
            Bims bims = SupportFile.ReadFromJson_FloorPlan(floorPlanJson_FilePath);
            List<Point3dCollection> deviations = SupportFile.ReadFromJsonl_DeviationsV2(deviationsJsonl_FilePath);

            // Convert
            Matrix3d mat = Encap.mGroups[groupIndex].mPsOperator_Display.mRotationMat * Encap.mGroups[groupIndex].mPsOperator_Display.mTranslationMat * Encap.mGroups[groupIndex].mPsOperator_Display.mRotationMat.Inverse();            

            // Draw
            if (bims != null)
            {
                Extents3d ext = SupportUniversal.GetExt(bims.mWalls);
                // Ratio depends on the extents diagonal: 12.5 gives 1000 and 12500 gives 1.
                // TransformPoint receives it together with the matrix.
                double ratio = (ext.MaxPoint.DistanceTo(ext.MinPoint) > 1000) ? 1 : 1000;

                List<Point3dCollection> new_Walls = SupportGeoSpace.TransformPoint(bims.mWalls, mat, ratio);
                List<Point3dCollection> new_Doors = SupportGeoSpace.TransformPoint(bims.mDoors, mat, ratio);
                List<Point3dCollection> new_Windows = SupportGeoSpace.TransformPoint(bims.mWindows, mat, ratio);
                List<Point3dCollection> new_Polygons = SupportGeoSpace.TransformPoint(bims.mPolygons, mat, ratio);

                SupportDraw.DrawPolys(Encap.mGroups[groupIndex].mReader.mDoc, new_Walls, mWall_LtrName, mColor_LightYellow);
                SupportDraw.DrawBlocks(Encap.mGroups[groupIndex].mReader.mDoc, new_Doors, mDoor_LtrName, mColor_LightCyan, mDoor_BtrNamePrefix);
                SupportDraw.DrawPolys(Encap.mGroups[groupIndex].mReader.mDoc, new_Windows, mWindow_LtrName, mColor_LightPink);
                SupportDraw.DrawHatches(Encap.mGroups[groupIndex].mReader.mDoc, new_Polygons, mPolygon_LtrName, mColor_Grey);
            }
            // Deviations get their own ratio from their own extents, independent of the walls.
            if (deviations != null && deviations.Count != 0)
            {
                Extents3d ext = SupportUniversal.GetExt(deviations);
                double ratio = (ext.MaxPoint.DistanceTo(ext.MinPoint) > 1000) ? 1 : 1000;

                List<Point3dCollection> new_Deviations = SupportGeoSpace.TransformPoint(deviations, mat, ratio);

                SupportDraw.DrawDims(Encap.mGroups[groupIndex].mReader.mDoc, new_Deviations, AutoDrawCloud.mAutoDrawCloud_TstrName, AutoDrawCloud.mAutoDrawCloud_DstrName, AutoDrawCloud.mAutoDrawCloud_LtrName, DimTypeEnum.Deviation);                
            }
        }

        //** Invoke
        public void Encap_InvokeAlgoCloud(int groupIndex)
        {
            Func<int, bool> func = new Func<int, bool>(InvokeAlgoCloud_Func);
            // The worker runs on the thread pool so polling does not block the caller; the
            // continuation receives the finished task.
            Task<bool> task = Task.Run(() => func(groupIndex));
            task.ContinueWith(t => this.InvokeAlgoCloud_Callback(t));
        }
        /// <summary>
        /// Has two phases keyed on mDrawParams.mTaskId. An empty id means upload and submit; a set
        /// id means poll. Because ReLogin leaves the id set, the next call skips uploading and
        /// resumes polling the same task. Returns true only when the result zip was downloaded and
        /// unpacked.
        /// </summary>
        private bool InvokeAlgoCloud_Func(int groupIndex)
        {
            // Upload2OSS
            if (mDrawParams.mTaskId == "")
            {
                // mDrawParams
                mDrawParams.mGroupIndex = groupIndex;

                // Dll
                AppDomain currentDomain = AppDomain.CurrentDomain;                
                string path = currentDomain.BaseDirectory;

                // Assembly
                System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                System.Reflection.Assembly callingAssembly = System.Reflection.Assembly.GetCallingAssembly();

                // Generate mUpload_FilePath
                if (!File.Exists(this.mUpload_FilePath))
                {
                    // LAS-type and Pts readers have their whole point set written with
                    // intensities. A DxfPts reader has its source .pts file copied. Any other type
                    // creates no file, so nothing is uploaded and the method returns false.
                    if (Encap.mGroups[groupIndex].mReader.mFileTypeEnum == FileTypeEnum.Las || Encap.mGroups[groupIndex].mReader.mFileTypeEnum == FileTypeEnum.Las_Liblas || Encap.mGroups[groupIndex].mReader.mFileTypeEnum == FileTypeEnum.Las_Pdal || Encap.mGroups[groupIndex].mReader.mFileTypeEnum == FileTypeEnum.Pts)
                    {
                        List<double> xs = Encap.mGroups[groupIndex].mReader.mPsWhole.mXs;
                        List<double> ys = Encap.mGroups[groupIndex].mReader.mPsWhole.mYs;
                        List<double> zs = Encap.mGroups[groupIndex].mReader.mPsWhole.mZs;
                        List<int> intensities = Encap.mGroups[groupIndex].mReader.mPsWhole.mIs;
                        SupportFile.Write2Pts_XYZs(xs, ys, zs, intensities, mUpload_FilePath);
                    }
                    else if (Encap.mGroups[groupIndex].mReader.mFileTypeEnum == FileTypeEnum.DxfPts)
                    {
                        DxfPts dxfPts = Encap.mGroups[groupIndex].mReader as DxfPts;
                        if (dxfPts != null)
                        {
                            File.Copy(dxfPts.mMetadata.mPts_FilePath, mUpload_FilePath);
                        }
                    }
                }
                // An existing upload.pts is reused without being rewritten, and the zip is built
                // only once per instance.
                if (File.Exists(this.mUpload_FilePath) && !File.Exists(this.mUploadZip_FilePath))
                {
                    Compressor.CompressFileZip(mUpload_FilePath, mUploadZip_FilePath);
                }
                
                // Upload
                if (File.Exists(this.mUploadZip_FilePath))
                {
                    bool res_Upload2Aly = mAly.Upload2Aly(mUploadZip_FilePath, mUploadZip_ObjName);
                    if (res_Upload2Aly)
                    {
                        // Result blocks this worker thread until the submit call returns; the
                        // returned string becomes the pending task id.
                        Task<string> _task = mHttpApi.HttpSubmit_Async(mUploadZip_ObjName, Encap.mUserInfo.sessionId);
                        mDrawParams.mTaskId = _task.Result;
                    }
                }
            }

            // Query
            if (mDrawParams.mTaskId != "")
            {
                string algoCloudDownload_ObjName = "";
                while (true)
                {
                    // Processing waits 10000 ms and asks again. Finished, Fail and ReLogin each
                    // show a message and end the loop.
                    Task<(TaskStateEnum, string)> task = mHttpApi.HttpQuery_Async(mDrawParams.mTaskId, Encap.mUserInfo.sessionId);
                    (TaskStateEnum, string) http_QueryResult = task.Result;

                    // Processing
                    if (http_QueryResult.Item1 == TaskStateEnum.Processing)
                    {
                        Task.Delay(10000).Wait();
                        continue;
                    }
                    else if (http_QueryResult.Item1 == TaskStateEnum.Finished)
                    {
                        algoCloudDownload_ObjName = http_QueryResult.Item2;
                        MessageBox.Show(string.Format("{0} {1}", Encap.mEncap4Lang.mLangInfo.mMsgBox_AutoDrawCloudState_Text, Encap.mEncap4Lang.mLangInfo.mMsgBox_Success), Encap.mEncap4Lang.mLangInfo.mMsgBox_Success);
                        break;
                    }
                    // Failure
                    else if (http_QueryResult.Item1 == TaskStateEnum.Fail)
                    {
                        // Clearing the id on failure makes the next call upload the existing zip
                        // again and submit a new task.
                        mDrawParams.mTaskId = "";
                        MessageBox.Show(string.Format("{0} {1}", Encap.mEncap4Lang.mLangInfo.mMsgBox_AutoDrawCloudState_Text, Encap.mEncap4Lang.mLangInfo.mMsgBox_Failure), Encap.mEncap4Lang.mLangInfo.mMsgBox_Failure);

                        break;
                    }
                    else if (http_QueryResult.Item1 == TaskStateEnum.ReLogin)
                    {
                        MessageBox.Show(Encap.mEncap4Lang.mLangInfo.mMsgBox_ReLogin_Text, Encap.mEncap4Lang.mLangInfo.mMsgBox_Warning);
                        break;
                    }
                }

                // Download
                if (algoCloudDownload_ObjName != "")
                {
                    // Files are named after the task id, so task "abc" gives abc.zip and abc.json.
                    // The Idle handler reads that json path, so the archive has to unpack to that
                    // name.
                    string downloadZip_FilePath = Path.Combine(this.mAutoDrawCloud_FolderPath, string.Format("{0}.zip", mDrawParams.mTaskId));
                    string downloadJson_FilePath = Path.Combine(this.mAutoDrawCloud_FolderPath, string.Format("{0}.json", mDrawParams.mTaskId));
                    this.mDownloadZip_FilePath = downloadZip_FilePath;
                    this.mDownloadJson_FilePath = downloadJson_FilePath;

                    if (File.Exists(downloadZip_FilePath))
                    {
                        File.Delete(downloadZip_FilePath);
                    }
                    if (File.Exists(downloadJson_FilePath))
                    {
                        File.Delete(downloadJson_FilePath);
                    }
                    // Old files with these names are deleted above, so a failed download leaves no
                    // stale json for the Idle handler.
                    bool res_Download = this.mAly.DownloadFromAly(algoCloudDownload_ObjName, downloadZip_FilePath);
                    if (res_Download)
                    {
                        Compressor.DecompressZip(downloadZip_FilePath, this.mAutoDrawCloud_FolderPath);
                        // The id is cleared only after a successful download; returning true is
                        // what schedules drawing.
                        mDrawParams.mTaskId = "";
                        return true;
                    }
                }                
            }  
            
            return false;
        }
        /// <summary>
        /// Runs in the continuation, not on the caller's thread. On success it only subscribes to
        /// Idle, leaving the document drawing to that event.
        /// </summary>
        private void InvokeAlgoCloud_Callback(IAsyncResult asyncResult)
        {
            // Check the asyncResult
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }
            var task = (Task<bool>)asyncResult;
            bool res_Func = task.Result;

            if (res_Func)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.Idle += DrawWall_AutoDrawCloud;
            }
        }
        private void DrawWall_AutoDrawCloud(object sender, EventArgs e)
        {
            // Unsubscribing first makes each subscription draw exactly once.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.Idle -= DrawWall_AutoDrawCloud;

            int threadId = Thread.CurrentThread.ManagedThreadId;

            // var
            Group group = Encap.mGroups[mDrawParams.mGroupIndex];
            Document doc = group.mReader.mDoc;
            // Unlike the local path there is no inverse rotation: each point is translated, then
            // rotated.
            Matrix3d mat = group.mPsOperator_Display.mRotationMat * group.mPsOperator_Display.mTranslationMat;

            // Draw
            List<Point3dCollection> polys = GetVertices_Polys_ByJson(mDownloadJson_FilePath, mat);
            SupportDraw.DrawPolys(doc, polys, mAutoDrawCloud_LtrName, mColor_Yellow);
            if (group.mState.IsEuqalTo(StateEnum.Auto_CloudDrawing))
                group.mState.SetState(StateEnum.Auto_CloudDrawed);
        }
        /// <summary>
        /// Each array element with "start" and "end" objects that both carry "x" and "y" becomes a
        /// two-point segment at z = 0, transformed by mat. Other elements are skipped, and an empty
        /// path or missing file yields an empty list. For example, start (1,2) and end (3,2) become
        /// (1,2,0)–(3,2,0) before the transform.
        /// </summary>
        private List<Point3dCollection> GetVertices_Polys_ByJson(string downloadJson_FilePath, Matrix3d mat)
        {
            List<Point3dCollection> new_Polys = new List<Point3dCollection>();
            if (downloadJson_FilePath != "" && File.Exists(downloadJson_FilePath))
            {
                string jsonString = File.ReadAllText(downloadJson_FilePath);
                JArray jArray = JArray.Parse(jsonString);
                if (jArray != null)
                {
                    for (int i = 0; i < jArray.Count; i++)
                    {
                        JObject temp = jArray[i] as JObject;
                        if (temp != null && temp.ContainsKey("start") && temp.ContainsKey("end"))
                        {
                            JObject from = temp["start"] as JObject;
                            JObject to = temp["end"] as JObject;

                            if (from != null && from.ContainsKey("x") && from.ContainsKey("y")
                                && to != null && to.ContainsKey("x") && to.ContainsKey("y"))
                            {
                                double from_X = double.Parse(from["x"].ToString());
                                double from_Y = double.Parse(from["y"].ToString());
                                double to_X = double.Parse(to["x"].ToString());
                                double to_Y = double.Parse(to["y"].ToString());

                                Point3d pt_Start = new Point3d(from_X, from_Y, 0);
                                Point3d pt_End = new Point3d(to_X, to_Y, 0);
                                new_Polys.Add(new Point3dCollection() { mat * pt_Start, mat * pt_End });
                            }
                        }
                    }
                }
            }
            return new_Polys;
        }        
    }               
}
