/*
 * Reads a point-cloud text file that sits beside a DXF drawing and turns it into point lists and
 * extents for the rest of the program. SetMetadata must run first: it opens the pts file named by
 * GlobalConfig.mPts_FileName in the DXF's folder and takes the point count from its first line.
 * HandleDxfPts_4ReadPsWhole then moves the group state from PsPart_Displayed to PsWhole_Reading
 * and parses the file on a thread-pool thread. Its callback sets the pts unit flag, advances the
 * state to PsWhole_Read and hands the cloud to mGroup.mPsOperator_Calc, or returns the state to
 * PsPart_Displayed on failure. mMetadata, mPsWhole and mGroup.mState are shared between the
 * calling thread and that worker.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using System.IO;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;

// using Core.Src.AutoCAD;
// using Core.Src.Auth;
// using Core.Src.Check;
using Core.Src.Comm;
using Core.Src.DotnetLiblas;
// using Core.Src.Exception4Operate;
using Core.Src.Input;
using Core.Src.Log;
using Core.Src.MultiLang;
using Core.Src.Slice;
using Core.Src.Support;
// using Core.Src.Update;

namespace Core.Src.Input
{
    public class DxfPts : Reader, IDisposable
    {
        /// <summary>
        /// Owning group: its mState records read progress, and its mPsOperator_Calc receives the
        /// whole cloud once reading succeeds.
        /// </summary>
        public Group mGroup;
        /// <summary>
        /// Null until SetMetadata runs; ReadPsWhole_Func skips reading while it is null, and both
        /// unit setters write into it without a null check, so SetMetadata has to come first.
        /// </summary>
        public Metadata_DxfPts mMetadata;

        /// <summary>
        /// Only stores the group; the pts file is not opened until SetMetadata is called.
        /// </summary>
        public DxfPts(Group _group, FileTypeEnum _fileTypeEnum, string _input_filePath) : base(_fileTypeEnum, _input_filePath)
        {
            mGroup = _group;
        }

        // 使用了继承。 
        protected virtual void Dispose(bool disposing)
        {
            // Only the managed path does work: it blocks the caller until the finalizer queue has
            // drained, while the finalizer path through Dispose(false) does nothing.
            if (disposing)
            {
                GC.WaitForPendingFinalizers();
            }
        }

        // 实现IDisposable中的Dispose方法 
        public void Dispose()
        {
            // 必须为true             
            Dispose(true);

            // 通知垃圾回收机制不再调用终结器（析构器）              
            GC.SuppressFinalize(this);
        }

        // 析构函数 
        // 这只是一个析构函数，如果你的类里面没有非托管资源，可以不要析构函数。 
        ~DxfPts()
        {
            Dispose(false);
        }

        /// <summary>
        /// Reads nothing: it sets mPsDisplay to null and logs the call with a timestamp and the
        /// managed thread id.
        /// </summary>
        public void HandleDxfPts_4ReadPsDisplay()
        {
            mPsDisplay = null;

            List<string> contents4Format_thd = new List<string> { String.Format("{0}____ThreadId: {1}", DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff"), System.Threading.Thread.CurrentThread.ManagedThreadId), String.Format("HandleDxfPts_4ReadPsDisplay()") };
            UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, contents4Format_thd);
        }

        public void HandleDxfPts_4ReadPsWhole(SceneTypeEnum sceneTypeEnum)
        {
            // The state moves only from PsPart_Displayed; from any other state it is left as is,
            // and the callback then also leaves it alone because it acts only on PsWhole_Reading.
            if (mGroup.mState.IsEuqalTo(StateEnum.PsPart_Displayed))
            {
                mGroup.mState.SetState(StateEnum.PsWhole_Reading);
            }

            // Delegate BeginInvoke runs ReadPsWhole_Func on a thread-pool thread and returns at
            // once; the delegate is passed as the async state so that ReadPsWhole_Callback can
            // call EndInvoke on the same instance.
            Action<SceneTypeEnum> asyncTask = ReadPsWhole_Func;
            asyncTask.BeginInvoke(sceneTypeEnum, ReadPsWhole_Callback, asyncTask);
        }

        private void ReadPsWhole_Func(SceneTypeEnum sceneTypeEnum)
        {
            List<string> contents4Format_thd = new List<string> { String.Format("{0}____ThreadId: {1}", DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff"), System.Threading.Thread.CurrentThread.ManagedThreadId), String.Format("DxfPts ReadPsWhole_Func()") };

            // Copied to a local so that a later change to mMetadata on another thread cannot swap
            // objects partway through; with no metadata nothing is read and mPsWhole keeps its old
            // value.
            Metadata_DxfPts metadata = mMetadata;
            if (metadata != null)
            {
                contents4Format_thd.Add(String.Format("this.ReadPsInfo()"));
                int gap = SupportUniversal.GetGap(sceneTypeEnum, metadata.mPsSize, GlobalConfig.mDownsampleFlag_4ReadPsWhole);

                // A file or parse error thrown here escapes this method and is rethrown by
                // EndInvoke in the callback.
                PsInfo psInfo = ReadPsInfo(metadata.mPts_FilePath, gap);
                this.mPsWhole = psInfo;
            }

            UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, contents4Format_thd);
        }

        private void ReadPsWhole_Callback(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            Action<SceneTypeEnum> asyncTask = (Action<SceneTypeEnum>)asyncResult.AsyncState;
            try
            {
                // Rethrows whatever ReadPsWhole_Func threw, so failures are handled here, on the
                // worker thread.
                asyncTask.EndInvoke(asyncResult);
            }
            catch (Exception ex)
            {
                // Rolls back to PsPart_Displayed only if the state is still PsWhole_Reading; the
                // early return means LoadPsWhole is never called after a failed read.
                if (mGroup.mState.IsEuqalTo(StateEnum.PsWhole_Reading))
                {
                    mGroup.mState.SetState(StateEnum.PsPart_Displayed);
                }
                List<string> contents4Format_thd = new List<string> { String.Format("{0}____ThreadId: {1}", DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff"), System.Threading.Thread.CurrentThread.ManagedThreadId), String.Format("ex.Message:{0}\nex.StackTrace{1}", ex.Message, ex.StackTrace) };
                UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, contents4Format_thd);
                return;
            }

            if (mGroup.mState.IsEuqalTo(StateEnum.PsWhole_Reading))
            {
                mGroup.mState.SetState(StateEnum.PsWhole_Read);
            }

            // The unit flag is computed from mPsWhole's extents before LoadPsWhole runs; if
            // ReadPsInfo returned null because gap was 0, the flag keeps its previous value.
            this.SetMetadata_UnitPts();
            mGroup.mPsOperator_Calc.LoadPsWhole();
        }

        public void SetMetadata()
        {
            // Throws if the pts file is missing, because ReadMetadata opens it with FileMode.Open;
            // it replaces any earlier metadata, so both unit flags go back to false.
            mMetadata = ReadMetadata(mInput_FilePath);
        }

        public void SetMetadata_UnitDxf(int gap)
        {
            // With no document the whole step is skipped and mUnitDxf_mm is left unchanged.
            if (mDoc != null)
            {
                Extents3d ext = Support.SupportDraw.GetApproExt(mDoc, gap, InfoLtr.mSecPs_LtrName);
                // The drawing counts as millimetres when the diagonal of the approximate extents
                // exceeds 1000: (0,0,0) to (800,600,0) gives exactly 1000 and stays false, while
                // (0,0,0) to (900,600,0) gives about 1082 and becomes true.
                mMetadata.mUnitDxf_mm = ext.MaxPoint.DistanceTo(ext.MinPoint) > 1000 ? true : false;

                List<string> contents4Format_thd = new List<string> { String.Format("{0}____ThreadId: {1}", DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff"), System.Threading.Thread.CurrentThread.ManagedThreadId), String.Format("SetMetadata_UnitDxf()"), String.Format("mUnitDxf_mm:{0}", mMetadata.mUnitDxf_mm) };
                UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, contents4Format_thd);
            }
        }

        public void SetMetadata_UnitPts()
        {
            // With no whole cloud loaded, the flag is left as it was.
            if (mPsWhole != null)
            {
                // 3D diagonal of the cloud's bounding box from the three-element extents lists;
                // min (0,0,0) and max (1200,500,0) give sqrt(1440000+250000) = 1300, so
                // mUnitPts_mm becomes true.
                double distMax = Math.Sqrt((mPsWhole.mExtMax[0] - mPsWhole.mExtMin[0]) * (mPsWhole.mExtMax[0] - mPsWhole.mExtMin[0])
                    + (mPsWhole.mExtMax[1] - mPsWhole.mExtMin[1]) * (mPsWhole.mExtMax[1] - mPsWhole.mExtMin[1])
                    + (mPsWhole.mExtMax[2] - mPsWhole.mExtMin[2]) * (mPsWhole.mExtMax[2] - mPsWhole.mExtMin[2]));

                mMetadata.mUnitPts_mm = distMax > 1000 ? true : false;
            }
        }

        #region private

        /// <summary>
        /// Reads only the header line of the pts file next to the DXF. Extents are not computed
        /// here, so mMin and mMax are NaN arrays and both unit flags start false.
        /// </summary>
        private Metadata_DxfPts ReadMetadata(string dxf_FilePath)
        {
            List<string> contents4Format_thd = new List<string> { String.Format("{0}____ThreadId: {1}", DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff"), System.Threading.Thread.CurrentThread.ManagedThreadId), String.Format("Dxf ReadMetadata({0})", dxf_FilePath) };

            string dxf_FolderPath = Path.GetDirectoryName(dxf_FilePath);

            string pts_FilePath = Path.Combine(dxf_FolderPath, GlobalConfig.mPts_FileName);
            int psSize = 0;
            double[] min = new double[3] { Double.NaN, Double.NaN, Double.NaN };
            double[] max = new double[3] { Double.NaN, Double.NaN, Double.NaN };

            using (FileStream fs = new FileStream(pts_FilePath, FileMode.Open, FileAccess.Read))
            {
                using (StreamReader reader = new StreamReader(fs))
                {
                    // The first line must hold the point count alone: '12345' gives 12345, while
                    // '12345 6', a non-integer or an empty file leaves psSize at 0.
                    string str = reader.ReadLine();
                    if (str != null)
                    {
                        string[] dataSplits = str.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (dataSplits.Length == 1)
                        {
                            if (!Int32.TryParse(dataSplits[0], out psSize))
                            {
                                dataSplits = str.Split('\t');
                                if (dataSplits.Length == 1)
                                    Int32.TryParse(dataSplits[0], out psSize);
                            }
                        }
                    }

                    reader.Close();
                    reader.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }

            contents4Format_thd.Add(String.Format("Dxf ReadMetadata()"));
            UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, contents4Format_thd);
            return new Metadata_DxfPts(dxf_FilePath, pts_FilePath, psSize, min, max, false, false);
        }

        private PsInfo ReadPsInfo(string pts_FilePath, int gap)
        {
            if (gap == 0)
            {
                return null;
            }

            List<double> x = new List<double>();
            List<double> y = new List<double>();
            List<double> z = new List<double>();
            List<int> ss = new List<int>();

            Extents3d ext = new Extents3d();

            using (FileStream fs = new FileStream(pts_FilePath, FileMode.Open, FileAccess.Read))
            {
                using (StreamReader reader = new StreamReader(fs))
                {
                    int line = 0;
                    if (gap == 1)
                    {
                        while (!reader.EndOfStream)
                        {
                            string str = reader.ReadLine();
                            if (str != null && line != 0)
                            {
                                // Space-separated columns are tried first. A line that yields
                                // fewer than three tokens is split again on tabs, and one still
                                // short of three is skipped with no entry in any list.
                                string[] dataSplits = str.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                if (dataSplits.Length < 3)
                                    dataSplits = str.Split('\t');

                                if (dataSplits.Length >= 3)
                                {
                                    // Invariant culture makes '.' the decimal separator whatever
                                    // the machine locale; a malformed number throws
                                    // FormatException and aborts the whole read.
                                    double x_ = Double.Parse(dataSplits[0], CultureInfo.InvariantCulture);
                                    double y_ = Double.Parse(dataSplits[1], CultureInfo.InvariantCulture);
                                    double z_ = Double.Parse(dataSplits[2], CultureInfo.InvariantCulture);
                                    x.Add(x_);
                                    y.Add(y_);
                                    z.Add(z_);

                                    // The first point resets ext to a zero-size box at that point,
                                    // so the extents come only from file points and not from the
                                    // starting value of ext; the AddPoint that follows changes
                                    // nothing for that point.
                                    if (x.Count == 1) ext = new Extents3d(new Point3d(x_, y_, z_), new Point3d(x_, y_, z_));
                                    ext.AddPoint(new Point3d(x_, y_, z_));
                                }

                                // The optional fourth column is parsed as a double and then
                                // truncated, so '2.9' stores 2; lines with exactly three columns
                                // get 1, which keeps ss the same length as x, y and z.
                                if (dataSplits.Length >= 4)
                                {
                                    int s = (int)Double.Parse(dataSplits[3], CultureInfo.InvariantCulture);
                                    ss.Add(s);
                                }
                                else if (dataSplits.Length >= 3)
                                {
                                    ss.Add(1);
                                }
                            }
                            line++;
                        }
                    }
                    else if (gap != 1)
                    {
                        while (!reader.EndOfStream)
                        {
                            string str = reader.ReadLine();
                            if (str != null && line % gap == 1)
                            {
                                string[] dataSplits = str.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                if (dataSplits.Length < 3)
                                    dataSplits = str.Split('\t');
                                if (dataSplits.Length >= 3)
                                {
                                    double x_ = Double.Parse(dataSplits[0], CultureInfo.InvariantCulture);
                                    double y_ = Double.Parse(dataSplits[1], CultureInfo.InvariantCulture);
                                    double z_ = Double.Parse(dataSplits[2], CultureInfo.InvariantCulture);
                                    x.Add(x_);
                                    y.Add(y_);
                                    z.Add(z_);

                                    if (x.Count == 1) ext = new Extents3d(new Point3d(x_, y_, z_), new Point3d(x_, y_, z_));
                                    ext.AddPoint(new Point3d(x_, y_, z_));
                                }
                                if (dataSplits.Length >= 4)
                                {
                                    int s = (int)Double.Parse(dataSplits[3], CultureInfo.InvariantCulture);
                                    ss.Add(s);
                                }
                                else if (dataSplits.Length >= 3)
                                {
                                    ss.Add(1);
                                }
                            }
                            line++;
                        }
                    }

                    reader.Close();
                    reader.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }

            // If no line produced a point, these values come from an untouched new Extents3d().
            List<double> extMin = new List<double> { ext.MinPoint.X, ext.MinPoint.Y, ext.MinPoint.Z };
            List<double> extMax = new List<double> { ext.MaxPoint.X, ext.MaxPoint.Y, ext.MaxPoint.Z };
            return new PsInfo(x, y, z, ss, extMin, extMax);
        }

        // 测试Shift
        private (PsInfo, Extents3d) ReadPsInfo_ScalePs(Document doc, double scale)
        {
            // Multiplies the position of each model-space DBPoint that is not on layer
            // InfoLtr.mSecPs_LtrName by scale and writes the result back; scale 2 turns (1,2,3)
            // into (2,4,6). The PsInfo returned holds the positions before scaling with ss 0 for
            // each point, the Extents3d holds the scaled extents, and a null doc yields empty
            // lists.
            List<double> x = new List<double>();
            List<double> y = new List<double>();
            List<double> z = new List<double>();
            List<int> ss = new List<int>();

            Extents3d ext = new Extents3d();
            Extents3d ext1 = new Extents3d();

            if (doc != null)
            {
                // LockDocument guards the database writes made below; without tr.Commit the new
                // positions would be rolled back when the transaction is disposed.
                using (doc.LockDocument())
                {
                    Database db = doc.Database;
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                        BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                        foreach (ObjectId id in btr)
                        {
                            if (id != ObjectId.Null)
                            {
                                DBPoint dbPoint = tr.GetObject(id, OpenMode.ForWrite) as DBPoint;
                                if (dbPoint != null)
                                {
                                    if (dbPoint.Layer != InfoLtr.mSecPs_LtrName)
                                    {
                                        Point3d point = dbPoint.Position;
                                        Point3d point1 = point * scale;

                                        x.Add(point.X);
                                        y.Add(point.Y);
                                        z.Add(point.Z);
                                        ss.Add(0);
                                        if (x.Count == 1) { ext = new Extents3d(point, point); ext1 = new Extents3d(point1, point1); }
                                        ext.AddPoint(point);
                                        ext1.AddPoint(point1);
                                        dbPoint.Position = point1;

                                    }
                                }
                            }
                        }

                        tr.Commit();
                    }
                }
            }

            List<double> extMin = new List<double> { ext.MinPoint.X, ext.MinPoint.Y, ext.MinPoint.Z };
            List<double> extMax = new List<double> { ext.MaxPoint.X, ext.MaxPoint.Y, ext.MaxPoint.Z };
            return (new PsInfo(x, y, z, ss, extMin, extMax), ext1);
        }

        #endregion
    }
}
