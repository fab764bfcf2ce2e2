/*
 * Reads LAS point clouds through native PDAL bindings, following the same steps as the Liblas
 * reader. Metadata_Pdal holds the native reader and header handles along with the point count and
 * bounds. The handles are released either by Las_Pdal.Dispose, which zeroes them, or by the
 * Metadata_Pdal finalizer if they are still set. Las_Pdal reads a gap-thinned subset for display
 * and downsamples it into mPsDisplay. It then reads again on a background task into mPsWhole,
 * using the same native handle, and updates the group state before asking the group's calculation
 * operator to load the whole cloud.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Core.Src.Comm;
using Core.Src.DotnetPdal;
using Core.Src.Log;
using Core.Src.Support;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Src.Input
{
    /// <summary>
    /// Las源数据类(Pdal版本)
    /// </summary>
    public class Metadata_Pdal
    {
        /// <summary>
        /// Las文件路径
        /// </summary>
        public string mLas_FilePath;

        /// <summary>
        /// Las读取器指针
        /// </summary>
        public nint mReader;

        /// <summary>
        /// Las头文件指针
        /// </summary>
        public nint mHeader;

        /// <summary>
        /// 总点数
        /// </summary>
        public long mPsSize;

        /// <summary>
        /// 偏移值
        /// </summary>
        public double[] mMin;

        /// <summary>
        /// 偏移值
        /// </summary>
        public double[] mMax;

        /// <summary>
        /// Las文件顶点单位(True:毫米; False:米)
        /// </summary>
        public bool mUnitLas_mm;

        /// <summary>
        /// 初始化一个Las源数据类(Pdal版本)
        /// </summary>
        /// <param name="_las_FilePath">Las文件路径</param>
        /// <param name="_reader">Las读取器指针</param>
        /// <param name="_header">Las头文件指针</param>
        /// <param name="_psSize">总点数</param>
        /// <param name="_min">偏移值</param>
        /// <param name="_max">偏移值</param>
        public Metadata_Pdal(string _las_FilePath, nint _reader, nint _header, long _psSize, double[] _min, double[] _max)
        {
            // Takes ownership of the native handles from ReadMetadata; the finalizer below
            // destroys them if Las_Pdal.Dispose has not already done so.
            this.mLas_FilePath = _las_FilePath;
            this.mReader = _reader;
            this.mHeader = _header;
            this.mPsSize = _psSize;
            this.mMin = _min;
            this.mMax = _max;
            // Stays false until Las_Pdal.SetMetadata_UnitLas sets it from the bounding-box size.
            this.mUnitLas_mm = false; // 没有单位关键信息：玄学，默认米
        }

        /// <summary>
        /// Destroys the native handles only while the reader handle is nonzero. Las_Pdal.Dispose
        /// zeroes both after destroying them, so they are not destroyed a second time here.
        /// </summary>
        ~Metadata_Pdal()
        {
            if (this.mReader != IntPtr.Zero)
            {
                // Reader and header go to a single native call; the header handle is not checked
                // on its own.
                NativeMethods_Pdal.LAS_Destroy(this.mReader, this.mHeader);
            }
            // 清除的时候不需要执行下面几行代码
            this.mLas_FilePath = null;
            // The fields are reset after the destroy, which leaves both handles at zero.
            this.mReader = IntPtr.Zero;
            this.mHeader = IntPtr.Zero;
            this.mPsSize = 0;
            this.mMin = null;
            this.mMax = null;
            this.mUnitLas_mm = false;
        }
    }

    /// <summary>
    /// SetMetadata must run before the other methods, which do nothing without metadata.
    /// SetMetadata_UnitLas must run before the display read for its leaf-distance scaling to take
    /// effect.
    /// </summary>
    public class Las_Pdal : Reader, IDisposable
    {
        /// <summary>
        /// 组
        /// </summary>
        public Group mGroup;

        /// <summary>
        /// Las源数据
        /// </summary>
        public Metadata_Pdal mMetadata;

        /// <summary>
        /// 初始化一个Las读取器(Pdal版本)
        /// </summary>
        /// <param name="_group">组</param>
        /// <param name="_fileTypeEnum">文件类型枚举</param>
        /// <param name="_input_filePath">输入文件路径</param>
        public Las_Pdal(Group _group, FileTypeEnum _fileTypeEnum, string _input_filePath) : base(_fileTypeEnum, _input_filePath)
        {
            // Kept for the state changes and the LoadPsWhole call made after the background read.
            this.mGroup = _group;
        }

        /// <summary>
        /// Dispose设计规范的重写的那个函数。
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Only an explicit Dispose releases the handles here; the finalizer passes false and
            // leaves them to the Metadata_Pdal finalizer.
            if (disposing)
            {
                // Waits for queued finalizers before touching the native handles.
                GC.WaitForPendingFinalizers();
                if (mMetadata != null && mMetadata.mReader != IntPtr.Zero)
                {
                    NativeMethods_Pdal.LAS_Destroy(mMetadata.mReader, mMetadata.mHeader);
                    // Zeroing both handles marks them as released, so neither a second Dispose nor
                    // the Metadata_Pdal finalizer destroys them again.
                    mMetadata.mReader = IntPtr.Zero;
                    mMetadata.mHeader = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// 这个函数不受派生类影响：唯此一份的那个。
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Cleanup is already done, so the finalizer is suppressed for this object.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 析构函数不是必需的：即可加可不加。
        /// </summary>
        ~Las_Pdal()
        {
            Dispose(false);
        }

        /// <summary>
        /// 检查Las文件是否存在且可读取基础信息
        /// </summary>
        /// <returns>存在返回True；否则返回False</returns>
        public bool CheckLasAccessible()
        {
            // True only when ReadMetadata produced metadata and the header count is nonzero.
            if (mMetadata != null && mMetadata.mPsSize != 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 处理Las：下采样+读取部分点位
        /// </summary>
        /// <param name="sceneTypeEnum">显示/输出场景类型枚举</param>
        public void HandleLas_4ReadPsDisplay(SceneTypeEnum sceneTypeEnum)
        {
            List<string> logContents = new List<string>
        {
            $"{DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff")}____ThreadId: {Thread.CurrentThread.ManagedThreadId}",
            $"Pdal HandleLas_4ReadPsDisplay()"
        };

            Metadata_Pdal metadata = this.mMetadata;
            if (metadata != null)
            {
                logContents.Add($"this.ReadPsInfo()");
                // The point count goes to GetGap with the display flag; a gap of 0 makes
                // ReadPsInfo return null and leaves mPsDisplay unchanged.
                int gap = SupportUniversal.GetGap(sceneTypeEnum, metadata.mPsSize, GlobalConfig.mDownsampleFlag_4ReadPsDisplay);
                // 读取点位
                PsInfo psInfo = this.ReadPsInfo(metadata.mReader, metadata.mPsSize, gap);
                if (psInfo != null)
                {
                    logContents.Add($"SupportUniversal.RandomDownsample()");
                    // The leaf distance is scaled by 0.001 unless the file is flagged as
                    // millimetres; a configured 50 becomes 0.05.
                    double unitLas = mMetadata.mUnitLas_mm ? 1 : 0.001;
                    //点位随机下采样
                    var randomDownsample = SupportUniversal.RandomDownsample(psInfo, unitLas * GlobalConfig.mDownsample_LeafDis, metadata.mMin, metadata.mMax);
                    PsInfo calDisplay = randomDownsample.Item1;
                    if (calDisplay != null)
                    {
                        // Only a non-null downsample result replaces the display points.
                        this.mPsDisplay = calDisplay;
                    }
                }
                logContents.Add($"Pdal HandleLas_4ReadPsDisplay()");
                // The log is written only when metadata exists, so nothing is written when
                // SetMetadata produced none.
                UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, logContents);

            }
        }

        /// <summary>
        /// 处理Las：读取完整点位
        /// </summary>
        /// <param name="sceneTypeEnum">显示/输出场景类型枚举</param>
        public void HandleLas_4ReadPsWhole(SceneTypeEnum sceneTypeEnum)
        {
            // Las状态为：PsPart_Displayed；说明首次导入完成；因此继续读取完整点云；并调整状态为“读取中”
            if (this.mGroup.mState.IsEuqalTo(StateEnum.PsPart_Displayed))
            {
                // The read starts from any state, but only PsPart_Displayed moves to
                // PsWhole_Reading; the callback sets PsWhole_Read only from PsWhole_Reading.
                this.mGroup.mState.SetState(StateEnum.PsWhole_Reading);
            }

            // 这里使用异步进程
            Action<SceneTypeEnum> action = this.ReadPsWhole_Func;

            // 异步回调；参数获取IAsyncResult对象
            Task.Factory.StartNew(state => ((Action<SceneTypeEnum>)state)(sceneTypeEnum), action)
                .ContinueWith(task => ReadPsWhole_Callback(task));
        }

        /// <summary>
        /// 读取全部点位的函数
        /// </summary>
        public void ReadPsWhole_Func(SceneTypeEnum sceneTypeEnum)
        {
            // Runs on the background task and reads with the same native reader handle as the
            // display pass, so no second reader is opened.
            List<string> logContents = new List<string>
                {
                $"{DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff")}____ThreadId: {Thread.CurrentThread.ManagedThreadId}",
                $"Padl ReadPsWhole_Func()"
                };
            Metadata_Pdal metadata = this.mMetadata;
            if (metadata != null)
            {
                logContents.Add($"this.ReadPsInfo()");
                // The whole-read flag gives its own gap, so the whole cloud can be thinned as
                // well.
                int gap = SupportUniversal.GetGap(sceneTypeEnum, metadata.mPsSize, GlobalConfig.mDownsampleFlag_4ReadPsWhole);
                PsInfo psInfo = this.ReadPsInfo(metadata.mReader, metadata.mPsSize, gap);
                // A null from ReadPsInfo, from a zero count or a zero gap, is stored too and
                // replaces any earlier mPsWhole.
                mPsWhole = psInfo;
            }
            UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, logContents);
        }

        /// <summary>
        /// 读取全部点位的回调函数
        /// </summary>
        /// <param name="asyncResult">异步回调</param>
        private void ReadPsWhole_Callback(IAsyncResult asyncResult)
        {
            // Called by the ContinueWith continuation with the finished read task, cast back from
            // IAsyncResult.
            if (asyncResult == null) { throw new ArgumentNullException("asyncResult"); }

            // 检索执行的异步任务并等待其结束
            Task task = (Task)asyncResult;

            // Rethrows any exception from the read. With no catch here, a failed read leaves the
            // state at PsWhole_Reading and skips LoadPsWhole.
            task.GetAwaiter().GetResult();

            // 如果Las状态为：PsWhole_Reading；说明程序正常；因此设置“读取完成”
            if (this.mGroup.mState.IsEuqalTo(StateEnum.PsWhole_Reading))
            {
                // From any state other than PsWhole_Reading the state is left alone, but
                // LoadPsWhole still runs.
                this.mGroup.mState.SetState(StateEnum.PsWhole_Read);
            }

            // 加载完整点云
            this.mGroup.mPsOperator_Calc.LoadPsWhole();
        }

        /// <summary>
        /// 设置Las读取器的源数据
        /// </summary>
        public void SetMetadata()
        {
            // ReadMetadata has no try block, so a failure in the native calls propagates from here
            // instead of leaving mMetadata null.
            this.mMetadata = this.ReadMetadata(this.mInput_FilePath);
        }

        /// <summary>
        /// 设置Las原始单位
        /// </summary>
        public void SetMetadata_UnitLas()
        {
            if (mMetadata != null)
            {
                // Diagonal of the header bounding box; for extents of 3000 by 0 by 0 it is 3000.
                double dis = Math.Sqrt((mMetadata.mMax[0] - mMetadata.mMin[0]) * (mMetadata.mMax[0] - mMetadata.mMin[0])
                    + (mMetadata.mMax[1] - mMetadata.mMin[1]) * (mMetadata.mMax[1] - mMetadata.mMin[1])
                    + (mMetadata.mMax[2] - mMetadata.mMin[2]) * (mMetadata.mMax[2] - mMetadata.mMin[2]));
                // A diagonal above 1000, like the 3000 above, sets mUnitLas_mm; exactly 1000 does
                // not.
                mMetadata.mUnitLas_mm = dis > 1000 ? true : false;

                // 日志记录
                List<string> logContents = new List<string>
                    {
                    $"{DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff")}____ThreadId: {Thread.CurrentThread.ManagedThreadId}",
                    $"Pdal SetMetadata_UnitLas()",
                    $"mUnitLas_mm:{this.mMetadata.mUnitLas_mm}"
                    };
                UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, logContents);
            }
        }

        /// <summary>
        /// 读取Las源数据
        /// </summary>
        /// <param name="las_FilePath">输入文件路径</param>
        /// <returns>Las源数据类</returns>
        private Metadata_Pdal ReadMetadata(string las_FilePath)
        {
            List<string> logContents = new List<string>()
            {
                $"{DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff")}____ThreadId: {Thread.CurrentThread.ManagedThreadId}",
                $"Pdal ReadMetadata({las_FilePath})",
                $"NativeMethods_Pdal.LASReader_Create()"
            };
            // The handle created here is handed, with its header, to Metadata_Pdal, which owns
            // both from then on.
            IntPtr reader = NativeMethods_Pdal.LASReader_Create(las_FilePath);
            logContents.Add($"NativeMethods_Pdal.LASReader_GetHeader()");
            IntPtr header = NativeMethods_Pdal.LASReader_GetHeader(reader);
            logContents.Add($"NativeMethods_Pdal.LASHeader_GetRecordsCount()");
            long count = NativeMethods_Pdal.LASHeader_GetRecordsCount(header);
            double minX = NativeMethods_Pdal.LASHeader_GetMinX(header);
            double minY = NativeMethods_Pdal.LASHeader_GetMinY(header);
            double minZ = NativeMethods_Pdal.LASHeader_GetMinZ(header);
            double maxX = NativeMethods_Pdal.LASHeader_GetMaxX(header);
            double maxY = NativeMethods_Pdal.LASHeader_GetMaxY(header);
            double maxZ = NativeMethods_Pdal.LASHeader_GetMaxZ(header);
            byte VersionMajor = NativeMethods_Pdal.LASHeader_GetVersionMajor(header);
            byte VersionMinor = NativeMethods_Pdal.LASHeader_GetVersionMinor(header);
            double[] min = new double[] { minX, minY, minZ };
            double[] max = new double[] { maxX, maxY, maxZ };

            // Count and bounds come from the header, not from the points, and later feed the gap,
            // the unit check and the range given to RandomDownsample.
            Metadata_Pdal result = new Metadata_Pdal(las_FilePath, reader, header, count, min, max);
            logContents.Add($"Pdal ReadMetadata()");
            UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, logContents);

            return result;
        }

        /// <summary>
        /// 读取Las点位
        /// </summary>
        /// <param name="reader">点云阅读器</param>
        /// <param name="psSize">总点数</param>
        /// <param name="gap">间隔（控制抽取点数占比）</param>
        /// <returns>点位数据</returns>
        private PsInfo ReadPsInfo(IntPtr reader, long psSize, int gap)
        {
            // A zero count or zero gap returns null before the native search runs.
            if (psSize == 0 || gap == 0)
            {
                return null;
            }
            // The id returned for this reader is passed to every per-point getter below.
            int id = NativeMethods_Pdal.LasDatas_Search(reader);
            List<double> x = new List<double>();
            List<double> y = new List<double>();
            List<double> z = new List<double>();
            List<int> rgb = new List<int>();
            // 拓展当前对象所构成的包围点集或一个指定的对象，用以更新它的点界线的功能。
            // 当AddPoint方法中所指定的点不在当前点集的边框范围内时，边框被扩展以包含这个点。
            Extents3d extents = new Extents3d();
            
            try
            {
                // A gap of 1 reads every index from 0 to psSize - 1; any other gap reads every
                // gap-th index.
                if (gap == 1)
                {
                    for (int i = 0; i < psSize; i++)
                    {
                        double px = NativeMethods_Pdal.LASPoint_GetXAt(reader, id, i);
                        double py = NativeMethods_Pdal.LASPoint_GetYAt(reader, id, i);
                        double pz = NativeMethods_Pdal.LASPoint_GetZAt(reader, id, i);
                        double intensity = NativeMethods_Pdal.LASPoint_GetIntensityAt(reader, id, i);
                        double reflectance = NativeMethods_Pdal.LASPoint_GetReflectanceAt(reader, id, i);
                        // Only the red channel is kept as the colour value for each point.
                        int red = NativeMethods_Pdal.LASPoint_GetRedAt(reader, id, i);
                        x.Add(px);
                        y.Add(py);
                        z.Add(pz);
                        rgb.Add(red);
                        // The first point seeds a zero-size box at its own position, so the bounds
                        // cover only the points read; AddPoint grows the box afterwards.
                        if (x.Count == 1) extents = new Extents3d(new Point3d(px, py, pz), new Point3d(px, py, pz));
                        extents.AddPoint(new Point3d(px, py, pz));
                    }
                }
                else
                {
                    // Integer division sets the sample count: psSize 10 with gap 4 runs twice,
                    // reading indices 0 and 4, so index 8 is not reached.
                    for (long i = 0; i < psSize / gap; i++)
                    {
                        // Held as long, so i * gap is computed in 64-bit arithmetic and does not
                        // wrap at the int limit for large point counts.
                        long index = i * gap;
                        double px = NativeMethods_Pdal.LASPoint_GetXAt(reader, id, index);
                        double py = NativeMethods_Pdal.LASPoint_GetYAt(reader, id, index);
                        double pz = NativeMethods_Pdal.LASPoint_GetZAt(reader, id, index);
                        double intensity = NativeMethods_Pdal.LASPoint_GetIntensityAt(reader, id, index);
                        double reflectance = NativeMethods_Pdal.LASPoint_GetReflectanceAt(reader, id, index);
                        int red = NativeMethods_Pdal.LASPoint_GetRedAt(reader, id, index);
                        x.Add(px);
                        y.Add(py);
                        z.Add(pz);
                        rgb.Add(red);
                        if (x.Count == 1) extents = new Extents3d(new Point3d(px, py, pz), new Point3d(px, py, pz));
                        extents.AddPoint(new Point3d(px, py, pz));
                    }
                }
            }
            catch (Exception)
            {

            }
            // If a native call throws, the catch above ends the loop and the points gathered so
            // far are still returned. Their bounds come from those points, or from the default box
            // when none were read.
            List<double> min = new List<double> { extents.MinPoint.X, extents.MinPoint.Y, extents.MinPoint.Z };
            List<double> max = new List<double> { extents.MaxPoint.X, extents.MaxPoint.Y, extents.MaxPoint.Z };

            // x, y, z and rgb stay index-aligned because each point appends to all four lists.
            return new PsInfo(x, y, z, rgb, min, max);
        }
    }
}
