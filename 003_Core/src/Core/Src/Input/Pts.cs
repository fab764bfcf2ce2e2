using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Core.Src.Comm;
using Core.Src.Log;
using Core.Src.Support;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Src.Input
{
    // .pts文件（例如Scalar Pts、Leica Pts）的数据输入
    public class Pts : Reader, IDisposable
    {
        public Group mGroup;
        public Metadata_Pts mMetadata;

        public Pts(Group _group, FileTypeEnum _fileTypeEnum, string _input_filePath) : base(_fileTypeEnum, _input_filePath)
        {
            mGroup = _group;
        }

        // Dispose()调用，以释放调用Dispose前一直占用的资源
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // 等待终结器执行完毕
                GC.WaitForPendingFinalizers();
            }
        }

        // 手动释放资源，以释放调用Dispose前一直占用的资源
        public void Dispose()
        {
            Dispose(true);

            // 已释放资源，无需再由系统调用析构函数
            GC.SuppressFinalize(this);
        }

        // 析构函数
        ~Pts()
        {
            Dispose(false);
        }

        /// <summary>
        /// Reads a downsampled point set for display on the calling thread, and logs the call.
        /// </summary>
        public void HandlePts_4ReadPsDisplay
        (
            SceneTypeEnum sceneTypeEnum
        )
        {
            var l_contents_CoreLogFile = new List<string>()
            {
                string.Format("{0}____ThreadId: {1}", System.DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff"), Thread.CurrentThread.ManagedThreadId),

                string.Format("HandlePts_4ReadPsDisplay()")
            };

            // 本底数据读取
            var l_metadata = mMetadata;
            // Without metadata nothing is read, and mPsDisplay keeps its current value.
            if (l_metadata != null)
            {
                l_contents_CoreLogFile.Add(string.Format("this.ReadPsInfo()"));

                // 根据GlobalConfig.mDownsampleFlag_4ReadPsDisplay和scene数量级对点云构建数据结构
                int l_gap = SupportUniversal.GetGap(sceneTypeEnum, l_metadata.mPsSize, GlobalConfig.mDownsampleFlag_4ReadPsDisplay);

                var l_psInfo = ReadPsInfo(l_metadata.mPts_FilePath, l_gap);

                if (l_psInfo != null)
                {
                    // A null result from a gap of 0 leaves the previously displayed points
                    // untouched.
                    mPsDisplay = l_psInfo;
                }
            }

            l_contents_CoreLogFile.Add(string.Format("HandlePts_4ReadPsDisplay()"));

            // 生成写入日志的内容
            UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, l_contents_CoreLogFile);
        }

        public void HandlePts_4ReadPsWhole
        (
            SceneTypeEnum sceneTypeEnum
        )
        {
            // mState
            if (mGroup.mState.IsEuqalTo(StateEnum.PsPart_Displayed))
            {
                // The state only advances from PsPart_Displayed. From any other state the read
                // still starts, but the state is left as it was.
                mGroup.mState.SetState(StateEnum.PsWhole_Reading);
            }

            Action<SceneTypeEnum> action = new Action<SceneTypeEnum>(ReadPsWhole_Func);

            // The continuation runs whether the read succeeded or threw, and the callback inspects
            // the finished task itself. Both the read and the callback run off the calling thread.
            Task.Factory.StartNew(state => action(sceneTypeEnum), action).ContinueWith(task => ReadPsWhole_Callback(task));
        }

        // 采用回调函数的目的，以是异步
        private void ReadPsWhole_Func
        (
            SceneTypeEnum sceneTypeEnum
        )
        {
            var l_contents_CoreLogFile = new List<string>()
            {
                string.Format("{0}____ThreadId: {1}", System.DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff"), Thread.CurrentThread.ManagedThreadId),

                string.Format("Pts ReadPsWhole_Func()")
            };

            // mMetadata
            var l_metadata = mMetadata;
            // mMetadata is copied to a local first, so a concurrent SetMetadata cannot swap the
            // object partway through this method.
            if (l_metadata != null)
            {
                l_contents_CoreLogFile.Add(string.Format("this.ReadPsInfo()"));

                // 根据GlobalConfig.mDownsampleFlag_4ReadPsWhole和scene数量级对点云构建数据结构
                int l_gap = SupportUniversal.GetGap(sceneTypeEnum, l_metadata.mPsSize, GlobalConfig.mDownsampleFlag_4ReadPsWhole);

                var l_psInfo = ReadPsInfo(l_metadata.mPts_FilePath, l_gap);

                // Unlike the display read, this assigns the result even when it is null.
                mPsWhole = l_psInfo;
            }

            // 生成写入日志的内容
            UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, l_contents_CoreLogFile);
        }

        // 采用回调函数的目的，以是异步
        private void ReadPsWhole_Callback
        (
            IAsyncResult asyncResult
        )
        {
            // 安全检查
            if (asyncResult == null)
            {
                throw (new ArgumentNullException("asyncResult"));
            }

            // 完成异步操作
            try
            {
                ((Task)asyncResult).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                // 读取失败：回到读取前的状态，并记录异常
                if (mGroup.mState.IsEuqalTo(StateEnum.PsWhole_Reading))
                {
                    // The state is rolled back only if nothing else changed it during the read.
                    // The exception is then logged and LoadPsWhole is skipped.
                    mGroup.mState.SetState(StateEnum.PsPart_Displayed);
                }
                UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, new List<string>() { string.Format("ex.Message:{0}\nex.StackTrace{1}", ex.Message, ex.StackTrace) });
                return;
            }

            // mState
            if (mGroup.mState.IsEuqalTo(StateEnum.PsWhole_Reading))
            {
                // The state moves to PsWhole_Read only from PsWhole_Reading.
                mGroup.mState.SetState(StateEnum.PsWhole_Read);
            }

            // This runs after every read that did not throw, even when mPsWhole was set to null or
            // the state was no longer PsWhole_Reading.
            mGroup.mPsOperator_Calc.LoadPsWhole();
        }

        public void SetMetadata()
        {
            // 生成本底数据元数据
            mMetadata = ReadMetadata(mInput_FilePath);
        }

        /// <summary>
        /// mMetadata must already be set whenever mPsDisplay is non-null, because it is
        /// dereferenced here without a check.
        /// </summary>
        public void SetMetadata_UnitPts()
        {
            // mPsDisplay非空
            if (mPsDisplay != null)
            {
                // mMetadata.mUnitPts_mm
                double l_displayBBox_length = Math.Sqrt
                (
                    (mPsDisplay.mExtMax[0] - mPsDisplay.mExtMin[0]) * (mPsDisplay.mExtMax[0] - mPsDisplay.mExtMin[0]) +
                    (mPsDisplay.mExtMax[1] - mPsDisplay.mExtMin[1]) * (mPsDisplay.mExtMax[1] - mPsDisplay.mExtMin[1]) +
                    (mPsDisplay.mExtMax[2] - mPsDisplay.mExtMin[2]) * (mPsDisplay.mExtMax[2] - mPsDisplay.mExtMin[2])
                );

                // A bounding-box diagonal over 1000 is taken to mean the coordinates are in
                // millimetres. For example, extents 0..800 in x and y and 0..300 in z give
                // sqrt(640000+640000+90000) ≈ 1170.5, so the result is true.
                mMetadata.mUnitPts_mm = l_displayBBox_length > 1000;

                var l_contents_CoreLogFile = new List<string>()
                {
                    string.Format("{0}____ThreadId: {1}", System.DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff"), Thread.CurrentThread.ManagedThreadId),

                    string.Format("SetMetadata_UnitPts()"),

                    string.Format("mUnitPts_mm:{0}", mMetadata.mUnitPts_mm)
                };

                // 生成写入日志的内容
                UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, l_contents_CoreLogFile);
            }
        }

        #region pts文件相关
        /// <summary>
        /// 读取pts文件的本底数据信息，包括：数量级
        /// </summary>
        private Metadata_Pts ReadMetadata(string pts_FilePath)
        {
            var l_contents_CoreLogFile = new List<string>()
            {
                string.Format("{0}____ThreadId: {1}", System.DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff"), Thread.CurrentThread.ManagedThreadId),

                string.Format("Pts ReadMetadata({0})", pts_FilePath)
            };

            // 数量级
            int l_size = 0;

            // 三维包络体积
            double[] l_extMins = new double[] { double.NaN, double.NaN, double.NaN };
            double[] l_extMaxs = new double[] { double.NaN, double.NaN, double.NaN };

            // 打开只读的pts文件
            // 设置每次迭代的参数
            using (var l_fileStream = new FileStream(pts_FilePath, FileMode.Open, FileAccess.Read))
            {
                using (StreamReader l_streamReader = new StreamReader(l_fileStream))
                {
                    string l_readLine = l_streamReader.ReadLine();
                    if (l_readLine != null)
                    {
                        string[] l_split = l_readLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        // The header counts only when it holds exactly one token. Otherwise, or if
                        // parsing fails, the size stays 0.
                        if (l_split.Length == 1)
                        {
                            if (!int.TryParse(l_split[0], out l_size))
                            {
                                l_split = l_readLine.Split('\t');
                                if (l_split.Length == 1)
                                {
                                    int.TryParse(l_split[0], out l_size);
                                }
                            }
                        }
                    }

                    l_streamReader.Close();
                    l_streamReader.Dispose();
                }

                l_fileStream.Close();
                l_fileStream.Dispose();
            }

            l_contents_CoreLogFile.Add(string.Format("Pts ReadMetadata()"));

            // 生成写入日志的内容
            UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, l_contents_CoreLogFile);

            // The extents are passed as NaN, because only the header line is read here and no
            // coordinates are scanned.
            return new Metadata_Pts(pts_FilePath, l_size, l_extMins, l_extMaxs);
        }

        /// <summary>
        /// 读取pts文件的数据，并构建PsInfo
        /// </summary>
        /// <param name="gap">采集间隔数。例如：gap=20，处理每20个Points中的1个Point，其他19个Point跳过</param>
        /// <returns></returns>
        private PsInfo ReadPsInfo(string pts_FilePath, int gap)
        {
            // gap=0时特殊处理
            if (gap == 0)
            {
                // Callers handle a null result differently. The display read keeps its previous
                // mPsDisplay, while the whole read stores null into mPsWhole.
                return null;
            }

            // 三维空间点集
            List<double> l_xs = new List<double>();
            List<double> l_ys = new List<double>();
            List<double> l_zs = new List<double>();

            // 反射强度
            List<int> l_is = new List<int>();

            // 最大最小xyz
            Extents3d l_extents3d = new Extents3d();

            // 打开只读的pts文件
            // 设置每次迭代的参数
            using (var l_fileStream = new FileStream(pts_FilePath, FileMode.Open, FileAccess.Read))
            {
                using (StreamReader l_streamReader = new StreamReader(l_fileStream))
                {
                    int l_lineIndex = 0;
                    if (gap == 1)
                    {
                        while (!l_streamReader.EndOfStream)
                        {
                            string l_readLine = l_streamReader.ReadLine();
                            if (l_readLine != null)
                            {
                                if (l_lineIndex != 0)
                                {
                                    string[] l_split = l_readLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                    // Space-separated fields are tried first, with repeated spaces
                                    // collapsed. If fewer than three fields result, the line is
                                    // split on tabs instead.
                                    if (l_split.Length < 3)
                                    {
                                        l_split = l_readLine.Split('\t');
                                    }
                                    if (l_split.Length >= 3)
                                    {
                                        // double.Parse throws on a non-numeric field, which aborts
                                        // the whole read. InvariantCulture means '.' is always the
                                        // decimal separator, whatever the machine locale.
                                        var l_x = double.Parse(l_split[0], CultureInfo.InvariantCulture);
                                        var l_y = double.Parse(l_split[1], CultureInfo.InvariantCulture);
                                        var l_z = double.Parse(l_split[2], CultureInfo.InvariantCulture);

                                        l_xs.Add(l_x);
                                        l_ys.Add(l_y);
                                        l_zs.Add(l_z);

                                        // The bounds are reset to the first point so they come
                                        // only from file points and not from the
                                        // default-constructed Extents3d.
                                        if (l_xs.Count == 1) l_extents3d = new Extents3d(new Point3d(l_x, l_y, l_z), new Point3d(l_x, l_y, l_z));
                                        l_extents3d.AddPoint(new Point3d(l_x, l_y, l_z));
                                    }
                                    // Every point gets exactly one intensity: the fourth field
                                    // truncated to int, or 1 when there is none. This keeps mIs
                                    // the same length as mXs, mYs and mZs.
                                    if (l_split.Length >= 4)
                                    {
                                        var l_i = (int)(double.Parse(l_split[3], CultureInfo.InvariantCulture));

                                        l_is.Add(l_i);
                                    }
                                    else if (l_split.Length >= 3)
                                    {
                                        l_is.Add(1);
                                    }
                                }
                            }

                            l_lineIndex++;
                        }
                    }
                    else if (gap != 1)
                    {
                        while (!l_streamReader.EndOfStream)
                        {
                            string l_readLine = l_streamReader.ReadLine();
                            if (l_readLine != null)
                            {
                                if (l_lineIndex % gap == 1)
                                {
                                    string[] l_split = l_readLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                    if (l_split.Length < 3)
                                    {
                                        l_split = l_readLine.Split('\t');
                                    }
                                    if (l_split.Length >= 3)
                                    {
                                        var l_x = double.Parse(l_split[0], CultureInfo.InvariantCulture);
                                        var l_y = double.Parse(l_split[1], CultureInfo.InvariantCulture);
                                        var l_z = double.Parse(l_split[2], CultureInfo.InvariantCulture);

                                        l_xs.Add(l_x);
                                        l_ys.Add(l_y);
                                        l_zs.Add(l_z);

                                        if (l_xs.Count == 1) l_extents3d = new Extents3d(new Point3d(l_x, l_y, l_z), new Point3d(l_x, l_y, l_z));
                                        l_extents3d.AddPoint(new Point3d(l_x, l_y, l_z));
                                    }
                                    if (l_split.Length >= 4)
                                    {
                                        var l_i = (int)(double.Parse(l_split[3], CultureInfo.InvariantCulture));

                                        l_is.Add(l_i);
                                    }
                                    else if (l_split.Length >= 3)
                                    {
                                        l_is.Add(1);
                                    }
                                }
                            }

                            l_lineIndex++;
                        }
                    }

                    l_streamReader.Close();
                    l_streamReader.Dispose();
                }

                l_fileStream.Close();
                l_fileStream.Dispose();
            }

            // 最大最小xyz
            List<double> l_extMins = new List<double>() { l_extents3d.MinPoint.X, l_extents3d.MinPoint.Y, l_extents3d.MinPoint.Z };
            // If no line yielded coordinates, both lists come from the default-constructed
            // Extents3d. Their order is X, Y, Z, which callers index as 0, 1 and 2.
            List<double> l_extMaxs = new List<double>() { l_extents3d.MaxPoint.X, l_extents3d.MaxPoint.Y, l_extents3d.MaxPoint.Z };

            return new PsInfo(l_xs, l_ys, l_zs, l_is, l_extMins, l_extMaxs);
        }
        #endregion
    }

    // 本底数据基本信息集
    public class PsInfo
    {
        // 扫描得到的三维空间点位的空间坐标
        public List<double> mXs;
        public List<double> mYs;
        public List<double> mZs;

        // 反射强度
        public List<int> mIs;

        // 各种描述体积
        public List<double> mExtMin;
        public List<double> mExtMax;

        public PsInfo
        (
            List<double> _xs, List<double> _ys, List<double> _zs, // 三维空间点位的空间坐标
            List<int> _is, // 反射强度
            List<double> _extMin, List<double> _extMax // 描述体积
        )
        {
            // The lists are stored as references, not copies, so later changes by the caller show
            // through this object.
            mXs = _xs;
            mYs = _ys;
            mZs = _zs;
            mIs = _is;
            mExtMin = _extMin;
            mExtMax = _extMax;
        }

        // PsInfo的析构函数
        ~PsInfo()
        {
            mXs = null;
            mYs = null;
            mZs = null;
            mIs = null;
            mExtMin = null;
            mExtMax = null;
        }
    }
}
