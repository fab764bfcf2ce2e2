/*
 * Reads a group's slice records from JSON and runs two native library steps on a background task:
 * plane segmentation once, then sketch recognition for each real slice, while a modal dialog
 * blocks the caller. Once the dialog closes, it reads each slice's wall txt file and its
 * projections JSON, maps their local vertices into model space and draws them as polylines and
 * deviation dimensions in the active AutoCAD document. mPlaneSegmentation_Flag and the cache
 * folder paths set in the constructor are the state these steps share. Invoke_Sketch does nothing
 * until that flag is true.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Core.Src.Comm;
using Core.Src.Log;
using Core.Src.Slice;
using Core.Src.Support;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Src.Auto
{
    public partial class AutoDrawLocal
    {
        /// <summary>
        /// Gate for sketch recognition. The constructor sets it false, and Invoke_Sketch returns
        /// false without calling the library while it stays false.
        /// </summary>
        public bool mPlaneSegmentation_Flag;

        /////////////////////////////
        public string mSysGenCache_FolderPath;
        /// <summary>
        /// Working folder handed to the native sketch call. The Eqn and Xyz folders are nested
        /// inside it.
        /// </summary>
        public string mPlaneSegCache_FolderPath;
        public string mEqn_FolderPath;
        public string mXyz_FolderPath;

        /// <summary>
        /// Relative path to the native library used by both imports below.
        /// </summary>
        public const string MvsDll_FilePath = "..\\Tool\\Func\\PTS2CAD\\MVS.dll";

        /// <summary>
        /// Takes the point count, pointers to the x, y, z and i arrays, and an output file name.
        /// With the default DllImport charset, the string goes across as an ANSI string.
        /// </summary>
        [DllImport(MvsDll_FilePath, EntryPoint = "PlaneFit", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool PlaneFit(long psSize, IntPtr xsPtr, IntPtr ysPtr, IntPtr zsPtr, IntPtr isPtr, string outputFNcc);

        /// <summary>
        /// Every numeric argument goes across as text. Invoke_Sketch formats them with the
        /// invariant culture and passes paths with forward slashes.
        /// </summary>
        [DllImport(MvsDll_FilePath, EntryPoint = "sketch", CallingConvention = CallingConvention.Cdecl)]
        public static extern int sketch(string folderNamecc, string rMincc, string rMaxcc, string direcc, string outputFNcc, string sMincc, string sMaxcc);

        /// <summary>
        /// Derives the four cache folder paths from the root. Eqn and Xyz are children of the plane
        /// segmentation folder rather than of the root.
        /// </summary>
        public AutoDrawLocal(string _rootCache_FolderPath)
        {
            mPlaneSegmentation_Flag = false;

            mSysGenCache_FolderPath = Path.Combine(_rootCache_FolderPath, GlobalConfig.mSysGenCache_FolderName);
            mPlaneSegCache_FolderPath = Path.Combine(_rootCache_FolderPath, GlobalConfig.mPlaneSegCache_FolderName);
            mEqn_FolderPath = Path.Combine(mPlaneSegCache_FolderPath, GlobalConfig.mEqn_FolderName);
            mXyz_FolderPath = Path.Combine(mPlaneSegCache_FolderPath, GlobalConfig.mXyz_FolderName);

            if (!Directory.Exists(mSysGenCache_FolderPath)) { }
            // Of the four folders, only the plane segmentation folder is created here. The other
            // checks leave their folders as they are.
            if (!Directory.Exists(mPlaneSegCache_FolderPath)) { Directory.CreateDirectory(mPlaneSegCache_FolderPath); }
            if (!Directory.Exists(mEqn_FolderPath)) { }
            if (!Directory.Exists(mXyz_FolderPath)) { }
        }

        public void Destroy()
        {

        }

        // 读取Json结果，并使用请求生成的Mvs.dll的相关函数进行二级任务的执行，如平面分割、截图生成、截面草图识别
        public void Encap_ReadJson_PlaneSegSketch_Draw(int groupIndex)
        {
            // Encap.mGroups must already contain groupIndex. The group supplies the slice JSON
            // path, the point reader and the shared state object.
            Group _group = Encap.mGroups[groupIndex];
            string _slicesJson_FilePath = _group.mSlicePicker.mSlicesJson_FilePath;

            // 获取截面信息记录
            (double psDiagLen, List<SliceRecord> sliceRecords) psDiagLen_SliceRecords = SliceRecord.ReadFromJson_Slice(_slicesJson_FilePath);

            double _psDiagLen = psDiagLen_SliceRecords.psDiagLen;
            List<SliceRecord> _sliceRecords = psDiagLen_SliceRecords.sliceRecords;

            // With no slice records, nothing runs: no task, no dialog and no drawing.
            if (_sliceRecords.Count > 0)
            {
                CancellationTokenSource _main_CancelTokenSource = new CancellationTokenSource();
                // The task is created unstarted and started only after this setup. Its token
                // source is also handed to the dialog, which is how a cancel request reaches the
                // loop below.
                Task _main_Task = new Task(() =>
                {
                    string _batchCache_FolderPath = Path.GetDirectoryName(_sliceRecords[0].mSliceCache_FolderPath);
                    string _matTxt_FilePath = Path.Combine(_batchCache_FolderPath, GlobalConfig.mMatTxt_FileName);
                    Matrix3d _targetMat = Matrix3d.Identity;
                    // Starts from the identity matrix and passes it by ref, so whatever
                    // SupportFile.ReadFromTxt_Mat leaves in it is what plane segmentation
                    // receives.
                    bool _flag = SupportFile.ReadFromTxt_Mat(_matTxt_FilePath, ref _targetMat);
                    
                    //// 生成平面分割对应的方程公式#可以和点云操作结合在一起，只加载一次dll
                    Invoke_PlaneSegmentation(_group.mReader, _targetMat);

                    for (int k = 0; k < _sliceRecords.Count; k++)
                    {
                        // Cancellation is checked before each slice, so a slice already inside the
                        // native sketch call runs to completion first.
                        if (_main_CancelTokenSource.IsCancellationRequested)
                        {
                            break;
                        }

                        int _sliceNo = _sliceRecords[k].mSliceNo;
                        // Slice number 0 is not a real section, so it is skipped. Both drawing
                        // helpers below skip it the same way.
                        if (_sliceNo == 0)
                        {
                            continue;
                        }

                        int _majorIndex = _sliceRecords[k].mSecData.mMajorIndex;
                        DirEnum _eyeDirEnum_SecBd = _sliceRecords[k].mSecData.mEyeDirEnum_SecBd;
                        double _majorMin = _sliceRecords[k].mSecData.mMajorMin;
                        double _majorMax = _sliceRecords[k].mSecData.mMajorMax;
                        double _minorMin = _sliceRecords[k].mSecData.mMinorMin;
                        double _minorMax = _sliceRecords[k].mSecData.mMinorMax;
                        string _sliceCache_FolderPath = _sliceRecords[k].mSliceCache_FolderPath;

                        // 草图识别
                        bool _result = Invoke_Sketch(_majorIndex, _majorMin, _majorMax, _minorMin, _minorMax, _sliceCache_FolderPath);
                    }

                    // 工作流开启的情况，当前任务0编号，且默认就是全部
                    if (_group.mState.IsEuqalTo(StateEnum.Auto_LocalDrawing))
                    {
                        // This applies only when the group entered local drawing as part of the
                        // workflow state.
                        _group.mState.SetState(StateEnum.Auto_LocalDrawed);
                    }

                    // 被取消的情况
                    if (_main_CancelTokenSource.IsCancellationRequested)
                    {
                        // This check runs after the one above, so a cancelled run ends in
                        // SliceDxfs_Combined even if it was just marked Auto_LocalDrawed.
                        _group.mState.SetState(StateEnum.SliceDxfs_Combined);
                    }


                    // Logs the finishing thread and the group's final state to the shared core
                    // log.
                    List<string> _CoreLogMsg = new List<string>
                    {
                        $"{DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff")}____ThreadId: {Thread.CurrentThread.ManagedThreadId}",
                        $"group.mState:{_group.mState.ToString()}\n",
                    };
                    UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, _CoreLogMsg);
                }, _main_CancelTokenSource.Token);
                // The task is started before ShowDialog, so the work runs while the modal form
                // blocks this thread.
                _main_Task.Start();

                // 弹窗阻塞执行
                MsgForm _msgForm = new MsgForm(MsgFormTypeEnum.Auto_Draw, _group, _main_CancelTokenSource, _main_Task);
                Encap.mEncap4Lang.ApplyResources(_msgForm);
                // Blocks until the form closes. The form receives the token source and the task so
                // it can observe or cancel the work.
                _msgForm.ShowDialog();

                // 草图绘制
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                // Drawing happens only after the dialog returns, on the document that is active at
                // that moment.
                DrawWall_AutoDrawLocal(doc, _sliceRecords, _psDiagLen);
            }
        }

        /// <summary>
        /// These three names are passed to SupportDraw.DrawDims. The Ltr name is also the layer
        /// that is cleared and drawn on for polylines.
        /// </summary>
        public static string mAutoDrawLocal_TstrName = "AutoDrawLocal_Tstr";
        public static string mAutoDrawLocal_DstrName = "AutoDrawLocal_Dstr";
        public static string mAutoDrawLocal_LtrName = "AutoDrawLocal_Ltr";

        // 执行该截面的INI文件的生成，和 截面草图识别
        private bool Invoke_Sketch(int majorIndex, double majorMin, double majorMax, double minorMin, double minorMax, string sliceCache_FolderPath)
        {
            // v0.7.5#如果平面不分割，则截面亦然不会识别（因为没有检索出相关的dxf、txt文件）
            if (!this.mPlaneSegmentation_Flag)
            {
                // Without plane segmentation, the files this step reads were never produced, so
                // the native call is skipped and false is returned.
                return false;
            }

            string _majorChar = "z";
            // Maps the axis index to the letter the library expects: 0 gives x, 1 gives y, and any
            // other value gives z.
            if (majorIndex == 0)
            {
                _majorChar = "x";
            }
            else if (majorIndex == 1)
            {
                _majorChar = "y";
            }
            else if (majorIndex == 2)
            {
                _majorChar = "z";
            }

            // Cpp库里传进函数的参数都需要处理为路径末尾不为\，因为函数里会再跟上文件名，如果末尾有了\还加，就成目录了
            try
            {
                List<string> _CoreLogMsg = new List<string>
                {
                    $"{DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff")}____ThreadId: {Thread.CurrentThread.ManagedThreadId}",
                    $"mPlaneSegCache_FolderPath:{mPlaneSegCache_FolderPath}\nmajorMin:{majorMin}\nmajorMax:{majorMax}\nmajorXYZ:{_majorChar}\nsliceCache_FolderPath:{sliceCache_FolderPath}\nminorMin:{minorMin}\nminorMax:{minorMax}",
                };
                UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, _CoreLogMsg);

                // Invariant formatting keeps the decimal point as "." under any locale, so 1.5 is
                // sent as "1.5" and never as "1,5". The slashes are converted so that paths have
                // no backslashes when the library appends file names.
                AutoDrawLocal.sketch(mPlaneSegCache_FolderPath.Replace("\\", "/"), majorMin.ToString(CultureInfo.InvariantCulture), majorMax.ToString(CultureInfo.InvariantCulture), _majorChar, sliceCache_FolderPath.Replace("\\", "/"), minorMin.ToString(CultureInfo.InvariantCulture), minorMax.ToString(CultureInfo.InvariantCulture));
            }
            catch (SEHException)
            {
                // Only native SEH faults are turned into false. Any other exception propagates to
                // the task. The library's own int result is not examined, so a call that returns
                // normally yields true.
                return false;
            }

            return true;
        }


        // 执行草图绘制
        private void DrawWall_AutoDrawLocal(Document doc, List<SliceRecord> sliceRecords, double psDiagLen)
        {
            // 清理第二轮（rePlaneSeg）的auto图层，防止实体叠加，核密度垂线法会出现这种情况
            HashSet<string> _layerNames = new HashSet<string> { AutoDrawLocal.mAutoDrawLocal_LtrName };
            // Clears everything on the Ltr layer first, so running this again replaces the earlier
            // geometry instead of stacking a second copy on top of it.
            SupportDraw.RemoveEntities(doc, _layerNames);

            // Both lists are built from the same slice records and the same transform. One comes
            // from wall txt files, the other from projections JSON next to them.
            List<Point3dCollection> _intactVertices_Denseline_List = GetTransformVertices_Polys_ByTxt(sliceRecords, psDiagLen);
            List<Point3dCollection> _deviation_Projections_List = GetTransformVertices_Polys_ByJson(sliceRecords, psDiagLen);

            // Each list is drawn only if it is non-null and non-empty, so slices without files
            // simply add nothing.
            if (_intactVertices_Denseline_List != null && _intactVertices_Denseline_List.Count != 0)
            {
                SupportDraw.DrawPolys(doc, _intactVertices_Denseline_List, AutoDrawLocal.mAutoDrawLocal_LtrName, 2);
            }

            if (_deviation_Projections_List != null && _deviation_Projections_List.Count != 0)
            {
                SupportDraw.DrawDims(doc, _deviation_Projections_List, mAutoDrawLocal_TstrName, mAutoDrawLocal_DstrName, mAutoDrawLocal_LtrName, DimTypeEnum.Deviation);
            }
        }

        // 得到点坐标顶点及最终表面片段的核密集线（平滑过渡的核密度垂线风格化火柴线，严格称呼是图）三维顶点的集合
        // 处理txt格式的墙体数据
        private List<Point3dCollection> GetTransformVertices_Polys_ByTxt(List<SliceRecord> sliceRecords, double psDiagLen)
        {
            List<Point3dCollection> _vertices_Polys = new List<Point3dCollection>();

            for (int k = 0; k < sliceRecords.Count; k++)
            {
                int _sliceNo = sliceRecords[k].mSliceNo;
                int _majorIndex = sliceRecords[k].mSecData.mMajorIndex;
                DirEnum _eyeDirEnum_SecBd = sliceRecords[k].mSecData.mEyeDirEnum_SecBd;

                string _wallTxt_FilePath = sliceRecords[k].mWallTxt_FilePath;

                if (_sliceNo == 0)
                {
                    continue;
                }

                if (!File.Exists(_wallTxt_FilePath))
                {
                    continue;
                }

                Matrix3d _mapMat = SupportUniversal.Get_MapMat(_majorIndex, _eyeDirEnum_SecBd);
                Vector3d _translationVec = SupportUniversal.Get_TranslationVec(_sliceNo, psDiagLen);

                // 读取txt表示的墙体文件，获得各面片的顶点
                string[] _rows = File.ReadAllLines(_wallTxt_FilePath);
                List<List<string>> _segs = GetSegs_FromRows_ByTxt(_rows);
                List<Point3dCollection> _vertices_Polys_tmp = GetVertices_Polys_FromSegs_ByTxt(_segs);

                // 获取vertices（Cache）的尺寸
                Extents3d _posExt = SupportUniversal.GetExt(_vertices_Polys_tmp);
                double _minMaxDist = _posExt.MaxPoint.DistanceTo(_posExt.MinPoint);
                // The vertex extents pick the scale. A diagonal of 5 gives a cellSize of 1000, so
                // vertices are multiplied by 1000, while a diagonal of 2500 gives a cellSize of 1
                // and leaves them as they are.
                double _cellSize = _minMaxDist > 1000 ? 1 : 1000;

                // 将顶点坐标变换到 模型空间 
                for (int idx = 0; idx < _vertices_Polys_tmp.Count; idx++)
                {
                    // Each vertex is multiplied by the slice's map matrix, scaled by cellSize,
                    // then offset by the translation derived from the slice number and psDiagLen,
                    // so slices land apart from one another in model space.
                    Point3dCollection _vertices_Poly_tmp = new Point3dCollection();
                    for (int k_ = 0; k_ < _vertices_Polys_tmp[idx].Count; k_++)
                    {
                        // 总的变换矩阵矩阵，左乘向量，顶点坐标
                        Point3d _intactPoint = _mapMat * _vertices_Polys_tmp[idx][k_] * _cellSize + _translationVec;
                        _vertices_Poly_tmp.Add(_intactPoint);
                    }
                    _vertices_Polys.Add(_vertices_Poly_tmp);
                }
            }

            return _vertices_Polys;
        }

        // 由墙体txt文件的行，解析获得墙体表示所需要的线段列表
        // 图案:墙体条目（片段code换行墙线条目）;墙线条目（点坐标换行墙线条目）；
        public static List<List<string>> GetSegs_FromRows_ByTxt(string[] rows)
        {
            // Null or empty input returns an empty list.
            List<List<string>> _segs = new List<List<string>>();
            if (rows != null && rows.Length != 0)
            {
                List<string> _seg = new List<string>();
                foreach (var row in rows)
                {
                    // A "3dpoly" row starts a new block and discards any rows gathered since the
                    // last blank line.
                    if (row == "3dpoly")
                    {
                        _seg = new List<string>();
                        _seg.Add(row);
                    }
                    else if (row == "close")
                    {
                        // For the block "3dpoly", "1,2,3", "4,5,6", "7,8,9", "close", "", the
                        // count is 4 at "close", so "close" is kept and the blank line emits a
                        // block of 5 entries.
                        if (_seg.Count >= 4)
                        {
                            _seg.Add(row);
                        }
                        else
                        {
                            // With a header and two points, "close" is dropped but the block is
                            // kept, and the blank line still emits it with 3 entries. A block of 0
                            // to 2 entries is discarded at "close".
                            if (_seg.Count == 3)
                            {

                            }
                            else
                            {
                                _seg = new List<string> { };
                            }
                        }

                    }
                    else if (row == "")
                    {
                        // Only a blank line emits a block, so a final block with no trailing blank
                        // line is never added.
                        if (_seg.Count >= 3)
                        {
                            _segs.Add(_seg);
                        }

                        _seg = new List<string> { };
                    }
                    else
                    {
                        // Any other row is appended as it stands, whether or not the block started
                        // with "3dpoly". GetVertices_Polys_FromSegs_ByTxt later drops blocks that
                        // lack that header.
                        _seg.Add(row);
                    }
                }
            }

            // Each emitted block has at least 3 entries, with "3dpoly" as its first one if it had
            // a header.
            return _segs;
        }

        // 由墙线条目得到点坐标顶点
        public static List<Point3dCollection> GetVertices_Polys_FromSegs_ByTxt(List<List<string>> segs)
        {
            List<Point3dCollection> _vertices_Polys = new List<Point3dCollection>();

            for (int k = 0; k < segs.Count; k++)
            {
                List<string> _seg = segs[k];
                // Blocks whose first entry is not "3dpoly" yield no polyline.
                if (_seg.Count > 0 && _seg[0] == "3dpoly")
                {
                    Point3dCollection _vertices = new Point3dCollection();
                    for (int i = 1; i < _seg.Count; i++)
                    {
                        // Rows with a comma must split into exactly three parts to become a point.
                        // double.Parse throws on a part that is not a number.
                        if (_seg[i].Contains(","))
                        {
                            string[] _tmpStrs_Pt = _seg[i].Split(',');
                            if (_tmpStrs_Pt.Length == 3)
                            {
                                Point3d _pt = new Point3d(double.Parse(_tmpStrs_Pt[0], CultureInfo.InvariantCulture), double.Parse(_tmpStrs_Pt[1], CultureInfo.InvariantCulture), double.Parse(_tmpStrs_Pt[2], CultureInfo.InvariantCulture));
                                _vertices.Add(_pt);
                            }
                        }
                        else if (_seg[i] == "close")
                        {
                            // A closing copy of the first vertex is appended only when "close" is
                            // the last entry and at least three points were read. A two-point
                            // block stays open.
                            if (i == _seg.Count - 1 && _vertices.Count >= 3)
                            {
                                _vertices.Add(new Point3d(_vertices[0].ToArray())); // 处理 _vertices[0] 不会被 _vertices[_vertices.Count - 1] 自动替换的问题
                            }
                        }
                    }

                    // A block in which no row parsed as a point adds no collection, so the output
                    // can be shorter than the input.
                    if (_vertices.Count > 0)
                    {
                        _vertices_Polys.Add(_vertices);
                    }
                }
            }

            return _vertices_Polys;
        }



        // 处理json格式的墙体数据
        private List<Point3dCollection> GetTransformVertices_Polys_ByJson(List<SliceRecord> sliceRecords, double psDiagLen)
        {
            List<Point3dCollection> _vertices_Polys = new List<Point3dCollection>();

            for (int k = 0; k < sliceRecords.Count; k++)
            {
                int _sliceNo = sliceRecords[k].mSliceNo;
                int _majorIndex = sliceRecords[k].mSecData.mMajorIndex;
                DirEnum _eyeDirEnum_SecBd = sliceRecords[k].mSecData.mEyeDirEnum_SecBd;

                string _wallTxt_FilePath = sliceRecords[k].mWallTxt_FilePath;

                string _dir = Path.GetDirectoryName(_wallTxt_FilePath);
                // The projections JSON is expected in the same folder as the slice's wall txt
                // file, even when that txt file does not exist.
                string _projectionsJson_FilePath = Path.Combine(_dir, GlobalConfig.mProjectionsJson_FileName);

                // 不是实际截面的切片数据到外面去了
                if (_sliceNo == 0)
                {
                    continue;
                }

                // A slice without a projections file contributes nothing. The others are still
                // processed.
                if (!File.Exists(_projectionsJson_FilePath))
                {
                    continue;
                }

                Matrix3d _mapMat = SupportUniversal.Get_MapMat(_majorIndex, _eyeDirEnum_SecBd);
                Vector3d _translationVec = SupportUniversal.Get_TranslationVec(_sliceNo, psDiagLen);

                // 读取json表示的偏差投影文件，获得各面片的顶点
                List<Point3dCollection> _vertices_Polys_DeviationProjections = SupportFile.ReadFromJson_DeviationsV3(_projectionsJson_FilePath); // V3是以面片组表示的集合

                Extents3d _posExt = SupportUniversal.GetExt(_vertices_Polys_DeviationProjections);
                double _minMaxDist = _posExt.MaxPoint.DistanceTo(_posExt.MinPoint);
                // Uses the same extents rule as the txt path, so both sources of a slice are
                // scaled alike when their extents fall on the same side of 1000.
                double _cellSize = _minMaxDist > 1000 ? 1 : 1000;

                // 将顶点坐标变换到 模型空间 
                for (int idx = 0; idx < _vertices_Polys_DeviationProjections.Count; idx++)
                {
                    // Uses the same map, scale and offset as the txt polylines, so each dimension
                    // lines up with the wall geometry of its slice.
                    Point3dCollection _vertices_Poly_tmp = new Point3dCollection();

                    for (int k_ = 0; k_ < _vertices_Polys_DeviationProjections[idx].Count; k_++)
                    {
                        // 总的变换矩阵，左乘向量，顶点坐标
                        Point3d _intactPoint = _mapMat * _vertices_Polys_DeviationProjections[idx][k_] * _cellSize + _translationVec; // 这里的数乘表示的是 3d顶点的单位乘除
                        _vertices_Poly_tmp.Add(_intactPoint);
                    }
                    _vertices_Polys.Add(_vertices_Poly_tmp);
                }
            }

            return _vertices_Polys;
        }

    }
}
