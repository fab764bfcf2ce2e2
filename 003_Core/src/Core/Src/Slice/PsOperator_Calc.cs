/*
 * Wraps a native point-set slicer and a native rotation detector for one group, running their work
 * on tasks while modal wait dialogs block the UI. LoadPsWhole builds the slicer handle from the
 * reader's scaled coordinates and records floor and ceiling heights.
 * Encap_Prepare4GetRotationMat_RotatePs walks the group state from reading through loading to a
 * new rotation and redraws the points. Encap_GenSliceDxfs4Combine_Write then uses that same handle
 * to slice each record into DXF files and combine them into a drawing. Progress is shared through
 * the group's state, which each stage checks before it acts, and Destroy cancels loading and
 * releases the handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Core.Src.Input;
using Core.Src.Comm;
using Core.Src.Support;
using Core.Src.Log;

namespace Core.Src.Slice
{
    //Use 3rd Dll by pinvoke
    public class PsOperator_Calc
    {
        public Group mGroup;

        /// <summary>
        /// Created anew by each LoadPsWhole call; Destroy cancels it and then waits on
        /// mLoadPsWhole_Task.
        /// </summary>
        public CancellationTokenSource mLoadPsWhole_CancelTokenSource;
        public Task mLoadPsWhole_Task;

        /// <summary>
        /// Native slicer handle used by every PcdSeg call below; IntPtr.Zero until loading creates
        /// it and again after Destroy.
        /// </summary>
        public IntPtr mHandle;
        /// <summary>
        /// Floor and ceiling heights read from the native side; NaN means not yet prepared, which
        /// IsHandlePrepared checks.
        /// </summary>
        public float mFloorZ;
        public float mCeilZ;

        public const string LineDetectorDll_FilePath = @"..\Tool\Dll3rd\NotManaged\Rotate\LineDetector.dll";
        /// <summary>
        /// The caller passes a 9-float buffer as outputMatrix and reads it back as a 3x3 rotation
        /// when the call returns true.
        /// </summary>
        [DllImport(LineDetectorDll_FilePath, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool turn_to_positive(long psSize, IntPtr xs, IntPtr ys, IntPtr zs, IntPtr outputMatrix);

        public const string PcdSegDll_FilePath = @"..\Tool\Dll3rd\NotManaged\Slice\PcdSeg.dll";
        /// <summary>
        /// EntryPoint maps the managed name createSlicerHandleByPs onto the exported
        /// createSlicerHandlerByPs; the returned pointer becomes mHandle.
        /// </summary>
        [DllImport(PcdSegDll_FilePath, EntryPoint = "createSlicerHandlerByPs", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void* createSlicerHandleByPs(int psSize, IntPtr xs, IntPtr ys, IntPtr zs);
        [DllImport(PcdSegDll_FilePath, EntryPoint = "getPsSize", CallingConvention = CallingConvention.Cdecl)]
        private static extern int getPsSize(IntPtr handle);
        [DllImport(PcdSegDll_FilePath, EntryPoint = "getX", CallingConvention = CallingConvention.Cdecl)]
        private static extern double getX(IntPtr handle, int i);
        [DllImport(PcdSegDll_FilePath, EntryPoint = "getY", CallingConvention = CallingConvention.Cdecl)]
        private static extern double getY(IntPtr handle, int i);
        [DllImport(PcdSegDll_FilePath, EntryPoint = "getZ", CallingConvention = CallingConvention.Cdecl)]
        private static extern double getZ(IntPtr handle, int i);
        [DllImport(PcdSegDll_FilePath, EntryPoint = "prepareFloorCeilZ", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool prepareFloorCeilZ(IntPtr handle);
        [DllImport(PcdSegDll_FilePath, EntryPoint = "getFloorZ", CallingConvention = CallingConvention.Cdecl)]
        private static extern float getFloorZ(IntPtr handle);
        [DllImport(PcdSegDll_FilePath, EntryPoint = "getCeilZ", CallingConvention = CallingConvention.Cdecl)]
        private static extern float getCeilZ(IntPtr handle);
        [DllImport(PcdSegDll_FilePath, EntryPoint = "setPlaneLogFilePath", CallingConvention = CallingConvention.Cdecl)]
        private static extern void setPlaneLogFilePath(IntPtr handle, string planeLog_FilePath);
        [DllImport(PcdSegDll_FilePath, EntryPoint = "prepareRotationMat", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool prepareRotationMat(IntPtr handle);
        [DllImport(PcdSegDll_FilePath, EntryPoint = "getRotationMat", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe float* getRotationMat(IntPtr handle);
        [DllImport(PcdSegDll_FilePath, EntryPoint = "setMat", CallingConvention = CallingConvention.Cdecl)]
        private static extern void setMat(IntPtr handle, IntPtr val_Handle);
        [DllImport(PcdSegDll_FilePath, EntryPoint = "getMat", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe float* getMat(IntPtr handle);
        /// <summary>
        /// minorMin and minorMax default to 0, which is what the majorIndex 2 call relies on.
        /// </summary>
        [DllImport(PcdSegDll_FilePath, EntryPoint = "run", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool run(IntPtr handle, bool downsampleFlag, int majorIndex, float majorMin, float majorMax, 
                                                                float minorMin = 0, float minorMax = 0);
        [DllImport(PcdSegDll_FilePath, EntryPoint = "write2DXF", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool write2DXF(IntPtr handle, string dxf_FilePath, bool transformed);
        [DllImport(PcdSegDll_FilePath, EntryPoint = "clear", CallingConvention = CallingConvention.Cdecl)]
        private static extern void clear(IntPtr handle);

        /// <summary>
        /// Starts with no task, a zero handle and NaN heights, so nothing counts as loaded until
        /// LoadPsWhole finishes.
        /// </summary>
        public PsOperator_Calc(Group _group)
        {
            mGroup = _group;
            mLoadPsWhole_CancelTokenSource = null;
            mLoadPsWhole_Task = null;
            mHandle = IntPtr.Zero;
            mFloorZ = float.NaN;
            mCeilZ = float.NaN;
        }

        /// <summary>
        /// Starts loading on a task and returns at once; callers wait for it through the Ps_Load
        /// dialog in Encap_Prepare4GetRotationMat_RotatePs.
        /// </summary>
        public void LoadPsWhole()
        {
            mLoadPsWhole_CancelTokenSource = new CancellationTokenSource();
            CancellationToken token = mLoadPsWhole_CancelTokenSource.Token;

            mLoadPsWhole_Task = new Task(() =>
            {
                // Only a read point set moves to Loading; in any other state the body still builds
                // the handle, but the final check then leaves the state untouched.
                if (mGroup.mState.IsEuqalTo(StateEnum.PsWhole_Read))
                {
                    mGroup.mState.SetState(StateEnum.PsWhole_Loading);
                }

                //LogFun
                List<string> log_Contents4This = new List<string>();
                log_Contents4This.Add(string.Format("{0}____ThreadId: {1}", DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff"), Thread.CurrentThread.ManagedThreadId));
                log_Contents4This.Add(string.Format("LoadPsWhole()"));
                //LogFun

                double scale = SupportUniversal.GetScale(mGroup.mReader, "Whole");
                // Stays false unless the handle was created without a native fault.
                bool loaded_Flag = false;
                try
                {
                    PsInfo psWhole = mGroup.mReader.mPsWhole;

                    int psSize = psWhole.mXs.Count;

                    unsafe
                    {
                        // Each coordinate is multiplied by the reader's scale first; with scale
                        // 0.001 an X of 1500 reaches the native side as 1.5. The arrays are pinned
                        // only inside this block, so their addresses are fixed only during the
                        // create call.
                        fixed (double* xs_Ptr = psWhole.mXs.Select(x => x * scale).ToArray(), ys_Ptr = psWhole.mYs.Select(y => y * scale).ToArray(), zs_Ptr = psWhole.mZs.Select(z => z * scale).ToArray())
                        {
                            IntPtr xsHandle = (IntPtr)xs_Ptr;
                            IntPtr ysHandle = (IntPtr)ys_Ptr;
                            IntPtr zsHandle = (IntPtr)zs_Ptr;
                            mHandle = (IntPtr)createSlicerHandleByPs(psSize, xsHandle, ysHandle, zsHandle);
                        }
                    }

                    // The count and first point are read back only to be written to the log.
                    int psSizeGet = getPsSize(mHandle);
                    double xGet = getX(mHandle, 0);
                    double yGet = getY(mHandle, 0);
                    double zGet = getZ(mHandle, 0);

                    //LogFun
                    log_Contents4This.Add(string.Format("psSizeGet:{0}", psSizeGet));
                    log_Contents4This.Add(string.Format("xGet:{0}", xGet));
                    log_Contents4This.Add(string.Format("yGet:{0}", yGet));
                    log_Contents4This.Add(string.Format("zGet:{0}", zGet));
                    //LogFun

                    loaded_Flag = (mHandle != IntPtr.Zero);
                    // The display translation is handed to the native side right after creation,
                    // before floor and ceiling are computed.
                    SetMat(mGroup.mPsOperator_Display.mTranslationMat);
                    // If preparation fails, both heights keep their NaN values and
                    // IsHandlePrepared stays false.
                    if (prepareFloorCeilZ(mHandle)) { mFloorZ = getFloorZ(mHandle); mCeilZ = getCeilZ(mHandle); }
                }
                catch (SEHException seh)
                {
                    // A native fault lands here; if it happens before loaded_Flag is set, the flag
                    // stays false and the state is left at Loading.
                    log_Contents4This.Add(string.Format("seh.Message:{0}\nseh.StackTrace:{1}", seh.Message, seh.StackTrace));
                }

                //LogFun
                log_Contents4This.Add(string.Format("LoadPsWhole()"));
                // The whole log block is appended in one call from this worker thread.
                UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, log_Contents4This);
                //LogFun

                if (mGroup.mState.IsEuqalTo(StateEnum.PsWhole_Loading) && loaded_Flag)
                {
                    // Loaded is set only if the state was not changed while loading ran and the
                    // handle is non-zero.
                    mGroup.mState.SetState(StateEnum.PsWhole_Loaded);
                }

            }, token);
            // The token given to the Task constructor only stops a task that has not started yet;
            // the body itself does not check it.
            mLoadPsWhole_Task.Start();

        }

        /// <summary>
        /// True only when a handle exists and both heights were prepared; Destroy puts all three
        /// back to their unprepared values.
        /// </summary>
        private bool IsHandlePrepared()
        {
            if (mHandle != IntPtr.Zero && !float.IsNaN(mFloorZ) && !float.IsNaN(mCeilZ))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Runs its stages in sequence, re-reading the group state after each modal dialog closes,
        /// so one call can take a group from Reading through to Ps_Rotated. Returns the new
        /// rotation, or identity when none was applied; for example, answering No to the warning
        /// leaves the state at Ps_Rotated, so rotate and update are skipped and identity comes
        /// back.
        /// </summary>
        public Matrix3d Encap_Prepare4GetRotationMat_RotatePs()
        {
            //Read
            if (mGroup.mState.IsEuqalTo(StateEnum.PsWhole_Reading))
            {
                MsgForm waitForm1 = new MsgForm(MsgFormTypeEnum.Ps_Read, mGroup, null, null);
                Encap.mEncap4Lang.ApplyResources(waitForm1);
                waitForm1.ShowDialog();
            }

            //Load
            if (mGroup.mState.IsEuqalTo(StateEnum.PsWhole_Read) || mGroup.mState.IsEuqalTo(StateEnum.PsWhole_Loading))
            {
                // The dialog receives the load task and its token source, so it can wait on or
                // cancel the load started by LoadPsWhole.
                MsgForm waitForm2 = new MsgForm(MsgFormTypeEnum.Ps_Load, mGroup, mLoadPsWhole_CancelTokenSource, mLoadPsWhole_Task);
                Encap.mEncap4Lang.ApplyResources(waitForm2);
                waitForm2.ShowDialog();
            }

            //WarningBeforeRotation
            if (mGroup.mState.IsEuqalTo(StateEnum.Ps_Rotated))
            {
                // Asks before rotating again; $0 in the message text is replaced with the rotate
                // button caption.
                DialogResult dr = MessageBox.Show(Encap.mEncap4Lang.mLangInfo.mMsgBox_WhetherExecuteAgain_Text.Replace("$0", Encap.mEncap4Lang.mLangInfo.mCAD_RotateRibBtn_Text),
                    Encap.mEncap4Lang.mLangInfo.mMsgBox_Warning, MessageBoxButtons.YesNo);
                if (dr == DialogResult.Yes)
                {
                    // Yes rewinds the state to Loaded so the rotate block below runs again.
                    mGroup.mState.SetState(StateEnum.PsWhole_Loaded);
                }
            }

            //Rotate
            Matrix3d rotationMat_New = Matrix3d.Identity;

            if (mGroup.mState.IsEuqalTo(StateEnum.PsWhole_Loaded))
            {
                // The plane log path is set on the handle before the rotation task starts.
                setPlaneLogFilePath(mHandle, GlobalFixedConfig.mPlaneLog_FilePath);

                var main_CancelTokenSource = new CancellationTokenSource();
                // rotationMat_New is captured by the task, filled through the ref argument and
                // read after the dialog closes.
                Task main_Task = new Task(() =>
                {
                    mGroup.mState.SetState(StateEnum.RotationMat_Calcing);
                    // A failed calculation leaves the state at RotationMat_Calcing, so the update
                    // block below is skipped and identity is returned.
                    bool calcRotationMat_RetValue = Invoke_CalcRotationMat_ByDll(mGroup.mReader, ref rotationMat_New);
                    if (calcRotationMat_RetValue)
                    {
                        mGroup.mState.SetState(StateEnum.RotationMat_Got);
                    }
                    // A cancel seen after the calculation discards its result: the state goes back
                    // to Loaded and the matrix to identity.
                    if (main_CancelTokenSource.IsCancellationRequested)
                    {
                        mGroup.mState.SetState(StateEnum.PsWhole_Loaded);
                        rotationMat_New = Matrix3d.Identity;
                    }
                }, main_CancelTokenSource.Token);
                main_Task.Start();

                MsgForm waitForm3 = new MsgForm(MsgFormTypeEnum.Ps_Rotate, mGroup, main_CancelTokenSource, main_Task);
                Encap.mEncap4Lang.ApplyResources(waitForm3);
                waitForm3.ShowDialog();
            }

            //Update
            if (mGroup.mState.IsEuqalTo(StateEnum.RotationMat_Got))
            {
                // The pending translation is folded in only once; setting the flag here keeps it
                // out of later rotations.
                Matrix3d tempMat1 = Matrix3d.Identity;
                if (!mGroup.mPsOperator_Display.mTranslationMat_UsedFlag)
                {
                    mGroup.mPsOperator_Display.mTranslationMat_UsedFlag = true;
                    tempMat1 = mGroup.mPsOperator_Display.mTranslationMat;
                }
                Matrix3d oldRotationMat = mGroup.mPsOperator_Display.mRotationMat;
                mGroup.mPsOperator_Display.mRotationMat = rotationMat_New;
                // Undoes the rotation already applied to the drawn points and applies the new one,
                // so rotations do not stack. A first run with old identity and pending translation
                // gives R1 * T; a second gives R2 * R1^-1, leaving the points at R2 * T overall.
                tempMat1 = rotationMat_New * oldRotationMat.Inverse() * tempMat1;
                // The extents returned by the transform are later passed to the DXF combiner and
                // the slice JSON.
                mGroup.mPsOperator_Display.mPsExt_4Loc = SupportDraw.TransformPs(mGroup.mReader.mDoc, tempMat1, InfoLtr.mSecPs_LtrName);

                mGroup.mState.SetState(StateEnum.Ps_Rotated);
            }

            return rotationMat_New;
        }

        /// <summary>
        /// Asks the slicer handle for its rotation and copies the 4x4 result into rotationMat_New;
        /// returns false if preparation fails or a native fault occurs, leaving the ref value
        /// untouched.
        /// </summary>
        private unsafe bool Invoke_Prepare4GetRotationMat(ref Matrix3d rotationMat_New)
        {
            //Prepare4GetRotationMat
            try
            {
                if (prepareRotationMat(mHandle))
                {
                    //GetRotationMat
                    float* rotationMatPtr = getRotationMat(mHandle);
                    rotationMat_New = SupportUniversal.ConvertPtr2Mat_4x4(new IntPtr(rotationMatPtr));
                }
                else
                {
                    return false;
                }
            }
            catch (SEHException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Alternative route through an external executable: runs it on the reader's LAS file and
        /// reads the matrix it writes beside that file.
        /// </summary>
        private bool Invoke_CalcRotationMat_ByExe(Reader reader, ref Matrix3d rotationMat_New)
        {
            string las_FilePath = "";
            // Only these two reader types give a path; any other reader leaves it empty.
            Las_Pdal las_Pdal = reader as Las_Pdal;
            Las_Liblas las_Liblas = reader as Las_Liblas;
            if (las_Pdal != null)
            {
                las_FilePath = las_Pdal.mMetadata.mLas_FilePath;
            }
            else if (las_Liblas != null)
            {
                las_FilePath = las_Liblas.mMetadata.mLas_FilePath;
            }

            string args = string.Format("\"{0}\"", las_FilePath);
            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(GlobalFixedConfig.mTurn2PositiveExe_FilePath, args);
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo = psi;

            string directoryPath = System.IO.Path.GetDirectoryName(las_FilePath);
            string lasFileName = System.IO.Path.GetFileName(las_FilePath);
            // The base name stops at the first dot, so scan.part1.las yields
            // scan_rotation_matrix.txt in the LAS folder.
            string fileName = lasFileName.Substring(0, lasFileName.IndexOf('.'));
            string rotationMatrix_FilePath = System.IO.Path.Combine(directoryPath, string.Format("{0}_rotation_matrix.txt", fileName));

            try
            {
                // The runas verb needs UseShellExecute set to true and asks Windows to start the
                // process elevated.
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.CreateNoWindow = false;
                process.StartInfo.WorkingDirectory = directoryPath;
                process.StartInfo.Verb = "runas";
                bool start = process.Start();
                // Blocks until the tool exits; any start failure, including a declined elevation
                // prompt, returns false.
                process.WaitForExit();
            }
            catch (Exception)
            {
                return false;
            }

            // Success then depends only on whether the matrix file can be read.
            return SupportFile.ReadFromTxt_Mat(rotationMatrix_FilePath, ref rotationMat_New);

        }

        /// <summary>
        /// Computes the rotation with the LineDetector library from the reader's scaled points sent
        /// as floats, and converts the 3x3 output into a Matrix3d. Exceptions are logged rather
        /// than thrown.
        /// </summary>
        private unsafe bool Invoke_CalcRotationMat_ByDll(Reader reader, ref Matrix3d rotationMat_New)
        {
            bool flag = false;
            // The output buffer starts as the 3x3 identity.
            List<float> elements = new List<float> { 1.0f, 0.0f, 0.0f,
                0.0f, 1.0f, 0.0f,
                0.0f, 0.0f, 1.0f };

            PsInfo psInfo = reader.mPsWhole;
            double scale = SupportUniversal.GetScale(reader, "Whole");

            try
            {
                int psSize = psInfo.mXs.Count;

                // Scaling is done in double before the cast to float, so only the final value is
                // rounded.
                fixed (float* xs = psInfo.mXs.Select(x => (float)(x * scale)).ToArray(),
                       ys = psInfo.mYs.Select(y => (float)(y * scale)).ToArray(),
                       zs = psInfo.mZs.Select(z => (float)(z * scale)).ToArray(),
                       @out = elements.ToArray())
                {
                    var xsHandle = new IntPtr(xs);
                    var ysHandle = new IntPtr(ys);
                    var zsHandle = new IntPtr(zs);
                    var outHandle = new IntPtr(@out);

                    flag = turn_to_positive(psSize, xsHandle, ysHandle, zsHandle, outHandle);
                    if (flag)
                    {
                        // Converted while the buffer is still pinned, since outHandle points into
                        // it.
                        rotationMat_New = SupportUniversal.ConvertPtr2Mat_3x3(outHandle);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the exception with a timestamp and thread id; flag keeps whatever value it
                // had reached.
                List<string> log_Contents = new List<string>
                {
                    string.Format("{0}____ThreadId: {1}", DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff"), Thread.CurrentThread.ManagedThreadId),
                    string.Format("    ex:{0}", ex.ToString())
                };
                UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, log_Contents);
            }
            return flag;
        }

        /// <summary>
        /// Works on the group at groupIndex in Encap.mGroups. Generates two DXFs per slice record
        /// on a task behind a wait dialog, then combines them into the group's DWG and writes the
        /// slice JSON and matrix file. Returns one flag per processed record in record order, or an
        /// empty list if generation was cancelled.
        /// </summary>
        public List<bool> Encap_GenSliceDxfs4Combine_Write(int groupIndex)
        {
            Group group = Encap.mGroups[groupIndex];
            var sliceRecords = group.mSliceRecords;
            // Translation is applied first, then rotation, matching the transform used for the
            // drawn points.
            var transformMat = group.mPsOperator_Display.mRotationMat * group.mPsOperator_Display.mTranslationMat;
            List<bool> genSliceDxf_InvokeFlags = new List<bool>();

            var main_CancelTokenSource = new CancellationTokenSource();
            Task main_Task = new Task(() =>
            {
                #region Task4GenDxfSlice
                group.mState.SetState(StateEnum.SliceDxfs_Gening);

                // The matrix is set on the native handle once, before the loop, and every slice
                // uses it.
                group.mPsOperator_Calc.SetMat(transformMat);
                for (int i = 0; i < sliceRecords.Count; i++)
                {
                    // Cancel is checked before each record, so a slice already running finishes
                    // before the loop stops.
                    if (main_CancelTokenSource.IsCancellationRequested)
                    {
                        break;
                    }
                    var res = Invoke_GenSliceDxf(sliceRecords[i]);
                    genSliceDxf_InvokeFlags.Add(res);
                }
                if (main_CancelTokenSource.IsCancellationRequested)
                {
                    //Undo
                    group.mState.SetState(StateEnum.Slices_Selecting);
                    // Clearing the flags makes a cancelled run return an empty list, and the state
                    // check below skips combining.
                    genSliceDxf_InvokeFlags.Clear();
                }
                else
                {
                    group.mState.SetState(StateEnum.SliceDxfs_Gened);
                }
                #endregion
            }, main_CancelTokenSource.Token);
            main_Task.Start();

            MsgForm waitForm = new MsgForm(MsgFormTypeEnum.SliceDxfs_GenCombine, group, main_CancelTokenSource, main_Task);
            Encap.mEncap4Lang.ApplyResources(waitForm);
            var tempFlag = waitForm.ShowDialog();

            // Extents and output paths are read after the dialog closes.
            Extents3d ext = group.mPsOperator_Display.mPsExt_4Loc;
            string combineDwg_FilePath = group.mSlicePicker.mCombineDwg_FilePath;
            string slicesJson_FilePath = group.mSlicePicker.mSlicesJson_FilePath;
            string matTxt_FilePath = group.mSlicePicker.mMatTxt_FilePath;
            if (group.mState.IsEuqalTo(StateEnum.SliceDxfs_Gened))
            {
                #region Task4CombineSliceDxf
                group.mState.SetState(StateEnum.SliceDxfs_Combining);

                double scale4WriteDxftoDwg = 1;
                // The flags list lines up with sliceRecords by index for the combiner.
                List<DxfCombiner> dxfCombiners = DxfCombiner.GetDxfCombiners(sliceRecords, genSliceDxf_InvokeFlags, ext, scale4WriteDxftoDwg);
                if (DxfCombiner.CombineDxfs2Dwg(dxfCombiners, combineDwg_FilePath))
                {
                    group.mState.SetState(StateEnum.SliceDxfs_Combined);
                }
                else
                {
                    //Undo
                    group.mState.SetState(StateEnum.Slices_Selecting);
                    // On failure the user sees the confirm button caption, the failure text and
                    // the DWG path.
                    MessageBox.Show(string.Format("{0} {1}\n{2}", Encap.mEncap4Lang.mLangInfo.mCAD_ConfirmAllRibBtn_Text, Encap.mEncap4Lang.mLangInfo.mMsgBox_Failure, combineDwg_FilePath),
                        Encap.mEncap4Lang.mLangInfo.mMsgBox_Failure);
                }
                #endregion
            }
            // Only a successful combine writes the JSON and matrix files.
            if (group.mState.IsEuqalTo(StateEnum.SliceDxfs_Combined))
            {
                SliceRecord.Write2Json_Slice(sliceRecords, genSliceDxf_InvokeFlags, ext, slicesJson_FilePath);
                SupportFile.Write2Txt_Mat(transformMat, 4, matTxt_FilePath);

                // OpenDxf is attached to AutoCAD's Idle event so it runs once the application is
                // idle, after this call returns.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.Idle += new EventHandler(group.mSlicePicker.OpenDxf);
            }

            return genSliceDxf_InvokeFlags;

        }

        /// <summary>
        /// Converts the matrix to a 4x4 native buffer and hands it to the slicer handle.
        /// </summary>
        private void SetMat(Matrix3d mat)
        {
            var matHandle = SupportUniversal.ConvertMat2Ptr_4x4(mat);
            setMat(mHandle, matHandle);
        }

        /// <summary>
        /// Reads the handle's current 4x4 matrix back into a Matrix3d.
        /// </summary>
        private unsafe Matrix3d GetMat()
        {
            float* matPtr = getMat(mHandle);
            Matrix3d mat = SupportUniversal.ConvertPtr2Mat_4x4(new IntPtr(matPtr));
            return mat;
        }

        /// <summary>
        /// Writes a transformed and an original DXF for one slice record using the matrix already
        /// set on the handle. Returns true when both are written or both already exist, false
        /// otherwise.
        /// </summary>
        private bool Invoke_GenSliceDxf(SliceRecord sliceRecord)
        {
            int sliceNo = sliceRecord.mSliceNo;
            SecData secData = sliceRecord.mSecData;
            int majorIndex = secData.mMajorIndex;
            double majorMin = secData.mMajorMin;
            double majorMax = secData.mMajorMax;
            double minorMin = secData.mMinorMin;
            double minorMax = secData.mMinorMax;
            string sliceCache_FolderPath = sliceRecord.mSliceCache_FolderPath;
            string sliceTransformDxf_FilePath = sliceRecord.mSliceTransformDxf_FilePath;
            string sliceOriginalDxf_FilePath = sliceRecord.mSliceOriginalDxf_FilePath;

            bool downsampleFlag = GlobalConfig.mDownsampleFlag_4GenSliceDxf;
            // Slice number 0 is always downsampled, whatever the global setting says.
            if (sliceNo == 0)
            {
                downsampleFlag = true;
            }

            if (!System.IO.Directory.Exists(sliceCache_FolderPath))
            {
                System.IO.Directory.CreateDirectory(sliceCache_FolderPath);
            }

            // Existing output is reused: the user is warned and the slice counts as done without
            // running it again.
            if (System.IO.File.Exists(sliceTransformDxf_FilePath) && System.IO.File.Exists(sliceOriginalDxf_FilePath))
            {
                MessageBox.Show(Encap.mEncap4Lang.mLangInfo.mMsgBox_ExistSliceDxf_Text.Replace("$0", string.Format("\n{0}\n{1}", sliceTransformDxf_FilePath, sliceOriginalDxf_FilePath)),
                    Encap.mEncap4Lang.mLangInfo.mMsgBox_Warning);
                return true;
            }
            else
            {
                // At most one of the two can exist here; both are removed so a fresh pair is
                // written, and File.Delete does not throw for a missing file.
                System.IO.File.Delete(sliceTransformDxf_FilePath);
                System.IO.File.Delete(sliceOriginalDxf_FilePath);
            }

            try
            {
                bool run_RetFlag;
                // majorIndex 0 and 1 also pass the minor range; 2 passes only the major range with
                // the minor bounds defaulting to 0; any other value fails.
                if (majorIndex == 0 || majorIndex == 1)
                {
                    run_RetFlag = run(mHandle, downsampleFlag, majorIndex, (float)majorMin, (float)majorMax, (float)minorMin, (float)minorMax);
                }
                else if (majorIndex == 2)
                {
                    run_RetFlag = run(mHandle, downsampleFlag, majorIndex, (float)majorMin, (float)majorMax);
                }
                else
                {
                    return false;
                }
                // Short-circuits: a failed run writes nothing, and a failed transformed write
                // skips the original.
                bool write_RetFlag = run_RetFlag && write2DXF(mHandle, sliceTransformDxf_FilePath, true)
                    && write2DXF(mHandle, sliceOriginalDxf_FilePath, false);
                // clear runs after every attempt that reached run, whatever the outcome, before
                // the next record uses the handle.
                clear(mHandle);
                if (!write_RetFlag)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Cancels and waits for the load task, then clears the native handle and resets the handle
        /// and heights to their unprepared values.
        /// </summary>
        public void Destroy()
        {
            if (mLoadPsWhole_Task != null && mLoadPsWhole_CancelTokenSource != null)
            {
                mLoadPsWhole_CancelTokenSource.Cancel();
                try
                {
                    // Wait rethrows task faults and cancellation as AggregateException, which is
                    // ignored so teardown continues.
                    mLoadPsWhole_Task.Wait();
                }
                catch (AggregateException)
                {
                }
            }

            if (mHandle != IntPtr.Zero)
            {
                clear(mHandle);
                mHandle = IntPtr.Zero;

                mFloorZ = float.NaN;
                mCeilZ = float.NaN;
            }

        }

    }
}
