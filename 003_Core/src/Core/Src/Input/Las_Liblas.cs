/*
 * Reads LAS point clouds through the Liblas wrapper for a Group, in two passes. SetMetadata opens
 * a LASReader and its header and keeps them in mMetadata, SetMetadata_UnitLas sets the unit flag
 * from the bounding-box diagonal, and CheckLasAccessible requires a nonzero point count.
 * HandleLas_4ReadPsDisplay reads a gap-thinned subset on the calling thread and randomly
 * downsamples it into mPsDisplay. HandleLas_4ReadPsWhole then reads again on a background task
 * into mPsWhole, moves the group state through PsWhole_Reading and, on success, asks the group's
 * calculation operator to load the whole cloud. Every reading method returns early without
 * metadata, so SetMetadata must run first.
 */
using System;
using System.Collections.Generic;
using Core.Src.DotnetLiblas;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Core.Src.Comm;
using Core.Src.Support;
using Core.Src.Log;

namespace Core.Src.Input
{
    /// <summary>
    /// Las读取器(Liblas版本)
    /// </summary>
    public class Las_Liblas : Reader, IDisposable
    {
        /// <summary>
        /// 组
        /// </summary>
        public Group mGroup;

        /// <summary>
        /// Las源数据
        /// </summary>
        public Metadata_Liblas mMetadata;

        /// <summary>
        /// 执行开始时间
        /// </summary>
        public DateTime mBeginTime;

        /// <summary>
        /// 读取全部点位后时间
        /// </summary>
        public DateTime mEndTime_ReadLas;

        /// <summary>
        /// 下采样后时间：用于Draw函数未被调用时的结束时间
        /// </summary>
        public DateTime mEndTime_Downsample;
        
        /// <summary>
        /// 绘制后时间：用于Draw函数被调用后的结束时间
        /// </summary>
        public DateTime mEndTime_Draw;

        /// <summary>
        /// 初始化一个Las读取器(Liblas版本)
        /// </summary>
        /// <param name="_group">组</param>
        /// <param name="_fileTypeEnum">文件类型枚举</param>
        /// <param name="_input_filePath">输入文件路径</param>
        public Las_Liblas(Group _group, FileTypeEnum _fileTypeEnum, string _input_filePath) : base(_fileTypeEnum, _input_filePath)
        {
            // Kept so the whole-cloud read can update mGroup.mState and call
            // mGroup.mPsOperator_Calc after the background task ends.
            this.mGroup = _group;
        }

        /// <summary>
        /// Dispose设计规范的重写的那个函数。
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // The reader and header are released only on an explicit Dispose; the finalizer passes
            // false and leaves them alone.
            if (disposing)
            {
                // Blocks until queued finalizers have run before the reader and header are
                // disposed.
                GC.WaitForPendingFinalizers();
                if (mMetadata != null)
                {
                    // The reader and header opened in ReadMetadata belong to mMetadata and are
                    // released here; the separate reader opened in ReadPsWhole_Func is disposed by
                    // its own using block.
                    mMetadata.mReader.Dispose();
                    mMetadata.mHeader.Dispose();
                }
            }
        }

        /// <summary>
        /// 这个函数不受派生类影响：唯此一份的那个。
        /// </summary>
        public void Dispose()
        {
            // Cleanup is already done, so the finalizer is suppressed for this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 析构函数不是必需的：即可加可不加。
        /// </summary>
        ~Las_Liblas()
        {
            Dispose(false);
        }

        /// <summary>
        /// 检查Las文件是否存在且可读取基础信息
        /// </summary>
        /// <returns>存在返回True；否则返回False</returns>
        public bool CheckLasAccessible()
        {
            // True only when ReadMetadata succeeded and the header reports at least one point; a
            // null from a failed open and an empty file both give false, matching ReadPsInfo
            // returning null for a zero count.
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
            $"Liblas HandleLas_4ReadPsDisplay()"
        };
            UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, logContents);

            Metadata_Liblas metadata = this.mMetadata;
            if (metadata != null)
            {
                // ReadPsInfo takes every gap-th point: 1 reads all of them, and 0 makes it return
                // null, which leaves mPsDisplay unchanged.
                int gap = SupportUniversal.GetGap(sceneTypeEnum, metadata.mPsSize, GlobalConfig.mDownsampleFlag_4ReadPsDisplay);
                // 读取点位
                logContents.Add($"Liblas this.ReadPsInfo()");
                // Reads through the reader held in mMetadata, on the calling thread, before any
                // whole-cloud read.
                PsInfo psInfo = this.ReadPsInfo(metadata.mReader, metadata.mPsSize, gap);
                if (psInfo != null)
                {
                    logContents.Add($"Liblas SupportUniversal.RandomDownsample()");
                    // Scales the configured leaf distance to the file's unit: with mUnitLas_mm
                    // false a leaf distance of 50 becomes 0.05, with it true the value is used as
                    // is. SetMetadata_UnitLas must run first or the flag keeps its initial value.
                    double unitLas = mMetadata.mUnitLas_mm ? 1 : 0.001;
                    //点位随机下采样
                    var randomDownsample = SupportUniversal.RandomDownsample(psInfo, unitLas * GlobalConfig.mDownsample_LeafDis, metadata.mMin, metadata.mMax);
                    PsInfo calDisplay = randomDownsample.Item1;
                    // A null downsample result keeps any earlier mPsDisplay instead of clearing
                    // it.
                    if (calDisplay != null)
                    {
                        this.mPsDisplay = calDisplay;
                    }
                }
                logContents.Add($"Liblas HandleLas_4ReadPsDisplay()");
                // The list written here still holds the opening entries written at the start,
                // followed by the step entries added since.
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
                // PsWhole_Reading. From any other state the callback skips setting PsWhole_Read
                // but still calls LoadPsWhole.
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
        private void ReadPsWhole_Func(SceneTypeEnum sceneTypeEnum)
        {
            // Runs on the background task started by HandleLas_4ReadPsWhole. It fills mPsWhole
            // before the callback calls LoadPsWhole.
            List<string> logContents = new List<string>
        {
            $"{DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff")}____ThreadId: {Thread.CurrentThread.ManagedThreadId}",
            $"Liblas ReadPsWhole_Func()"
        };
            Metadata_Liblas metadata = this.mMetadata;
            if (metadata != null)
            {
                logContents.Add($"this.ReadPsInfo()");
                // Uses the whole-read flag, so the gap can differ from the display pass; the point
                // count is cast to int for GetGap.
                int gap = SupportUniversal.GetGap(sceneTypeEnum, (int)metadata.mPsSize, GlobalConfig.mDownsampleFlag_4ReadPsWhole);
                // Opens a second LASReader on the same path, disposed at the end of the block, so
                // this read does not move the position of the reader held in mMetadata.
                using (LASReader reader = new LASReader(metadata.mLas_FilePath))
                {
                    PsInfo psInfo = this.ReadPsInfo(reader, metadata.mPsSize, gap);
                    // Assigned even when ReadPsInfo returns null for a zero gap, which replaces
                    // any earlier mPsWhole with null.
                    mPsWhole = psInfo;
                }
            }
            UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, logContents);
        }

        /// <summary>
        /// 读取全部点位的回调函数
        /// </summary>
        /// <param name="asyncResult">异步回调</param>
        private void ReadPsWhole_Callback(IAsyncResult asyncResult)
        {
            // Called by the ContinueWith continuation with the finished antecedent task. Task
            // implements IAsyncResult, so the cast below gets that same task back.
            if (asyncResult == null) { throw new ArgumentNullException("asyncResult"); }

            // 检索执行的异步任务并等待其结束
            Task task = (Task)asyncResult;

            try
            {
                // The task has already completed; GetResult rethrows any exception the read
                // raised, which sends control to the catch.
                task.GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                // 读取失败：回到读取前的状态，并记录异常
                if (this.mGroup.mState.IsEuqalTo(StateEnum.PsWhole_Reading))
                {
                    // Returns the group to the state it had before HandleLas_4ReadPsWhole, so a
                    // later call can move it to PsWhole_Reading again.
                    this.mGroup.mState.SetState(StateEnum.PsPart_Displayed);
                }
                UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, new List<string> { $"ex.Message:{ex.Message}\nex.StackTrace{ex.StackTrace}" });
                // Leaves before LoadPsWhole, so a failed read never loads the whole cloud.
                return;
            }

            // 如果Las状态为：PsWhole_Reading；说明程序正常；因此设置“读取完成”
            if (this.mGroup.mState.IsEuqalTo(StateEnum.PsWhole_Reading))
            {
                // Only a read that started from PsPart_Displayed reaches PsWhole_Read here;
                // LoadPsWhole below runs in either case.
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
            // Replaces mMetadata. A failed open yields null, which makes CheckLasAccessible false
            // and turns the read methods into no-ops.
            this.mMetadata = this.ReadMetadata(this.mInput_FilePath);
        }

        /// <summary>
        /// 设置Las原始单位
        /// </summary>
        public void SetMetadata_UnitLas()
        {
            if (mMetadata != null)
            {
                // Length of the header bounding-box diagonal; for example, extents of 600 by 800
                // by 0 give 1000.
                double dis = Math.Sqrt((mMetadata.mMax[0] - mMetadata.mMin[0]) * (mMetadata.mMax[0] - mMetadata.mMin[0])
                    + (mMetadata.mMax[1] - mMetadata.mMin[1]) * (mMetadata.mMax[1] - mMetadata.mMin[1])
                    + (mMetadata.mMax[2] - mMetadata.mMin[2]) * (mMetadata.mMax[2] - mMetadata.mMin[2]));
                // Only a diagonal strictly above 1000 sets mUnitLas_mm, so the 1000 example above
                // leaves it false.
                mMetadata.mUnitLas_mm = dis > 1000 ? true : false;

                // 日志记录
                List<string> logContents = new List<string>
                {
                    $"{DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff")}____ThreadId: {Thread.CurrentThread.ManagedThreadId}",
                    $"Liblas SetMetadata_UnitLas()",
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
        private Metadata_Liblas ReadMetadata(string las_FilePath)
        {
            List<string> logContents = new List<string>
            {
                $"{DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff")}____ThreadId: {Thread.CurrentThread.ManagedThreadId}",
                $"Start Liblas ReadMetadata({las_FilePath})"
            };
            try
            {
                // The reader is not disposed here: on success it passes, with its header, into
                // Metadata_Liblas, and Dispose releases both later.
                LASReader reader = new LASReader(las_FilePath);

                logContents.Add($"reader.GetHeader()");
                LASHeader header = reader.GetHeader();
                uint count = header.PointRecordsCount;
                double minX = header.GetMinX();
                double minY = header.GetMinY();
                double minZ = header.GetMinZ();
                double maxX = header.GetMaxX();
                double maxY = header.GetMaxY();
                double maxZ = header.GetMaxZ();
                double[] min = new double[] { minX, minY, minZ };
                double[] max = new double[] { maxX, maxY, maxZ };

                logContents.Add($"PointRecordsCount:{count}");
                logContents.Add($"End Liblas ReadMetadata()");
                UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, logContents);

                // Bounds come from the header, not from the points, and are used later for the
                // unit check and as the range given to RandomDownsample.
                return new Metadata_Liblas(las_FilePath, reader, header, count, min, max);
            }
            catch (Exception ex)
            {
                logContents.Add($"ex.Message:{ex.Message}\nex.StackTrace{ex.StackTrace}");
                logContents.Add($"End Liblas ReadMetadata()");
                UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, logContents);
                // Any failure while opening the file or reading the header is logged and returned
                // as null metadata instead of being thrown.
                return null;
            }
        }

        /// <summary>
        /// 读取Las点位
        /// </summary>
        /// <param name="reader">点云阅读器</param>
        /// <param name="psSize">总点数</param>
        /// <param name="gap">间隔（控制抽取点数占比）</param>
        /// <returns>点位数据</returns>
        private PsInfo ReadPsInfo(LASReader reader, uint psSize, int gap)
        {
            // A zero point count or a zero gap gives null, which callers treat as nothing read.
            if (psSize == 0 || gap == 0)
            {
                return null;
            }
            List<double> x = new List<double>();
            List<double> y = new List<double>();
            List<double> z = new List<double>();
            List<int> rgb = new List<int>();
            // 拓展当前对象所构成的包围点集或一个指定的对象，用以更新它的点界线的功能。
            // 当AddPoint方法中所指定的点不在当前点集的边框范围内时，边框被扩展以包含这个点。
            Extents3d extents = new Extents3d();
            // A gap of 1 walks the file in order; any other gap jumps by index with GetPointAt.
            if (gap == 1)
            {
                // Loops psSize times, using the header count. A GetNextPoint that returns false
                // adds nothing, so fewer points can come back.
                for (uint i = 0; i < psSize; i++)
                {
                    // 将读取器移到下一个指针；如果有指针则返回true
                    var next = reader.GetNextPoint();
                    // 得到读取器对应的指针
                    if (next)
                    {
                        var point = reader.GetPoint();
                        x.Add(point.X);
                        y.Add(point.Y);
                        z.Add(point.Z);
                        rgb.Add(0);
                        // The first point seeds a zero-size box at its own position, so the bounds
                        // span only the points read; AddPoint grows the box from there.
                        if (x.Count == 1) extents = new Extents3d(new Point3d(point.X, point.Y, point.Z), new Point3d(point.X, point.Y, point.Z));
                        extents.AddPoint(new Point3d(point.X, point.Y, point.Z));
                    }
                }
            }
            else
            {
                // Integer division sets the sample count: psSize 10 with gap 3 runs 3 times,
                // reading indices 0, 3 and 6, so index 9 is not read.
                for (uint i = 0; i < psSize / gap; i++)
                {
                    // 得到指定位置的指针
                    var point = reader.GetPointAt((uint)(i * gap));
                    // A null point is skipped, so the lists may hold fewer than psSize / gap
                    // entries.
                    if (point != null)
                    {
                        x.Add(point.X);
                        y.Add(point.Y);
                        z.Add(point.Z);
                        rgb.Add(0);
                        if (x.Count == 1) extents = new Extents3d(new Point3d(point.X, point.Y, point.Z), new Point3d(point.X, point.Y, point.Z));
                        extents.AddPoint(new Point3d(point.X, point.Y, point.Z));
                    }
                }
            }
            // If no point was read, the box is still the one built by the default constructor, and
            // these bounds come from it.
            List<double> min = new List<double> { extents.MinPoint.X, extents.MinPoint.Y, extents.MinPoint.Z };
            List<double> max = new List<double> { extents.MaxPoint.X, extents.MaxPoint.Y, extents.MaxPoint.Z };

            // Every rgb entry is 0 in this reader. x, y, z and rgb stay index-aligned because each
            // accepted point appends to all four lists.
            return new PsInfo(x, y, z, rgb, min, max);
        }
    }
}
