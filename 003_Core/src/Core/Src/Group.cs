/*
 * Ties one point-cloud or DXF input file to a cache folder, a format-specific reader and a set of
 * helper objects, and drives its loading into AutoCAD through Idle events. The constructor builds
 * the cache folder beside the input and the helpers, picks the reader by file type, and queues
 * either OpenDoc directly (DxfPts) or CreateEmptyDoc_OpenDoc (other types). CreateEmptyDoc_OpenDoc
 * replaces the active drawing with a template-based one, saves it to the display drawing path and
 * then queues OpenDoc. OpenDoc opens that drawing and calls HandleReader, which reads a display
 * subset on a background task behind a modal form, draws it, and then reads the whole cloud.
 * Destroy and the SwitchAutoDraw pair tear down or rebuild the slice helpers, which need the
 * reader's document; ButtonCommandHandler forwards a ribbon button's command string to the active
 * document.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Core.Src.Auto;
using Core.Src.Comm;
using Core.Src.Input;
using Core.Src.Log;
// using Core.Src.Model;
using Core.Src.Slice;
using Core.Src.Support;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Src {
    /// <summary>
    /// Group
    /// </summary>
    public class Group {
        /// <summary>
        /// mState
        /// </summary>
        public State mState;
        /// <summary>
        /// mRootCache_FolderPath
        /// </summary>
        public string mRootCache_FolderPath;
        /// <summary>
        /// mReader
        /// </summary>
        public Reader mReader;
        /// <summary>
        /// mAutoDrawLocal
        /// </summary>
        public AutoDrawLocal mAutoDrawLocal;
        /// <summary>
        /// mAutoDim
        /// </summary>
        public AutoDim mAutoDim;
        /// <summary>
        /// mPsOperator_Display
        /// </summary>
        public PsOperator_Display mPsOperator_Display;
        /// <summary>
        /// mPsOperator_Calc
        /// </summary>
        public PsOperator_Calc mPsOperator_Calc;
        /// <summary>
        /// mAutoDrawCloud
        /// </summary>
        public AutoDrawCloud mAutoDrawCloud;
        /// <summary>
        /// mSlicePicker
        /// </summary>
        public SlicePicker mSlicePicker;
        /// <summary>
        /// mSliceRecords
        /// </summary>
        public List<SliceRecord> mSliceRecords;
        /// <summary>
        /// mTime
        /// </summary>
        public DateTime mTime;
        /// <summary>
        /// Group
        /// </summary>
        /// <param name="_fileTypeEnum"></param>
        /// <param name="_filePath"></param>
        public Group(FileTypeEnum _fileTypeEnum, string _filePath) {
            // A fresh State starts at None; HandleReader later moves it to PsPart_Displaying and
            // then to PsPart_Displayed.
            this.mState    = new State();
            // The name depends only on the input's file name, with every dot turned into an
            // underscore. For example, "C:\data\scan.v2.las" gives "<prefix>_scan_v2_las", and the
            // next statement places it in "C:\data".
            string rootCache_FolderName = string.Format(
                "{0}_{1}",
                GlobalConfig.mRootCache_FolderNamePrefix, 
                System.IO.Path.GetFileName(_filePath).Replace('.', '_')
            );
            this.mRootCache_FolderPath = Path.Combine(
                System.IO.Path.GetDirectoryName(_filePath), 
                rootCache_FolderName
            );
            // Because the folder name is derived from the file name, reopening the same input
            // reuses the existing cache folder rather than starting a new one.
            if (!System.IO.Directory.Exists(mRootCache_FolderPath)) {
                System.IO.Directory.CreateDirectory(mRootCache_FolderPath);
            }
            this.mAutoDrawLocal    = new AutoDrawLocal(mRootCache_FolderPath);
            this.mAutoDim = new AutoDim();            
            // Both operators receive this Group, so the fields assigned above are already set when
            // they are built. The display operator's mDataCache_FolderPath is read on the next
            // line and again for non-DXF display drawing paths, so it has to be constructed before
            // those uses.
            this.mPsOperator_Display = new PsOperator_Display(this);
            this.mPsOperator_Calc    = new PsOperator_Calc(this);
            this.mAutoDrawCloud    = new AutoDrawCloud(this.mPsOperator_Display.mDataCache_FolderPath);            
            this.mSlicePicker = new SlicePicker(this);
            this.mSliceRecords = new List<SliceRecord>();
            // Records when this Group was created.
            this.mTime = DateTime.Now;
            // For DxfPts the input file itself is the drawing to show, so no empty document is
            // created and OpenDoc is queued directly.
            if (_fileTypeEnum == FileTypeEnum.DxfPts) { //dxf
                this.mReader = new DxfPts(this, _fileTypeEnum, _filePath);
                mReader.mDisplayDwg_FilePath = _filePath;

                // The handler runs on the next AutoCAD Idle event rather than inside the
                // constructor, and it unsubscribes itself, so it fires once.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.Idle += OpenDoc;
            }
            else {  //las/pts
                // Las and Las_Liblas both build a Las_Liblas reader, but the stored enum differs.
                // Only Las later gets the accessibility check with a fallback to PDAL.
                if (_fileTypeEnum == FileTypeEnum.Las) {
                    this.mReader = new Las_Liblas(this, _fileTypeEnum, _filePath);
                }
                else if (_fileTypeEnum == FileTypeEnum.Las_Liblas) {
                    this.mReader = new Las_Liblas(this, _fileTypeEnum, _filePath);
                }
                else if (_fileTypeEnum == FileTypeEnum.Las_Pdal) {
                    this.mReader = new Las_Pdal(this, _fileTypeEnum, _filePath);
                }                 
                else if (_fileTypeEnum == FileTypeEnum.Pts) {
                    this.mReader = new Pts(this, _fileTypeEnum, _filePath);                    
                }

                // The display drawing for point files lives under the display operator's data
                // cache folder rather than beside the input.
                mReader.mDisplayDwg_FilePath = SupportFile.Get_DisplayDwg_FilePath(mPsOperator_Display.mDataCache_FolderPath);
                
                // Queues creation of a blank display drawing; that handler in turn queues OpenDoc.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.Idle += CreateEmptyDoc_OpenDoc;
            }
        }                

        /// <summary>
        /// CreateEmptyDoc_OpenDoc
        /// </summary>
        public void CreateEmptyDoc_OpenDoc(object sender, EventArgs e) {
            // Unsubscribing first keeps this handler to a single run per subscription.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.Idle -= CreateEmptyDoc_OpenDoc;
            
            string template_FilePath = Path.Combine(GlobalFixedConfig.mLocalRootPrefix_FolderPath, GlobalConfig.mTemplate_FilePathSuffix);
            string displayDwg_FilePath = this.mReader.mDisplayDwg_FilePath;

            //Log.Header
            List<string> logContents = new List<string>() {
                $"{DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff")}____ThreadId: {Thread.CurrentThread.ManagedThreadId}",
                $"CreateEmptyDoc_OpenDoc() Start",
                $"template_FilePath:{template_FilePath}",
                $"displayDwg_FilePath:{displayDwg_FilePath}"
            };
            UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, logContents);


            // Captures the current drawing so it can be discarded before the template-based one is
            // created.
            Autodesk.AutoCAD.ApplicationServices.Document docOld = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;     

            Autodesk.AutoCAD.ApplicationServices.DocumentCollection docs = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager;
            // The old drawing is closed without saving, and AppContextNewDocument then makes a new
            // template-based drawing the active document.
            docOld.CloseAndDiscard();
            docs.AppContextNewDocument(template_FilePath);

            //Log.Header
            List<string> logContentsA = new List<string>() {
                $"{DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff")}____ThreadId: {Thread.CurrentThread.ManagedThreadId}",
                $"docOld.CloseAndDiscard()",
                $"AppContextNewDocument({template_FilePath})"
            };
            UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, logContentsA);

            // After AppContextNewDocument the active document is the new template drawing, so this
            // reference targets it.
            Autodesk.AutoCAD.ApplicationServices.Document docNew = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // SaveAs runs inside a document lock and a transaction. A failure is only written to
            // the command line and not rethrown, so the steps below still run.
            using (docNew.LockDocument()) {
                using (Transaction trans = docNew.Database.TransactionManager.StartTransaction()) {
                    try {
                        docNew.Database.SaveAs(
                            displayDwg_FilePath,
                            Autodesk.AutoCAD.DatabaseServices.DwgVersion.Newest
                        );
                        trans.Commit();
                    }
                    catch (System.Exception ex) {
                        docNew.Editor.WriteMessage("Error: " + ex.Message);
                    }
                }
            }

            // Closes the new drawing, saving it to the display path, so the file is on disk when
            // OpenDoc opens it on the next Idle.
            docNew.CloseAndSave(displayDwg_FilePath);

            //Log.Header
            List<string> logContentsB = new List<string>() {
                $"{DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff")}____ThreadId: {Thread.CurrentThread.ManagedThreadId}",
                $"Rename:docNew.CloseAndDiscard()"
            };
            UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, logContentsB);
            // Chaining through another Idle event defers opening until the close has finished.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.Idle += OpenDoc;
        }

        /// <summary>
        /// OpenDoc
        /// </summary>
        public void OpenDoc(object sender, EventArgs e) { 
            Autodesk.AutoCAD.ApplicationServices.Core.Application.Idle -= OpenDoc;
            // Opening makes the display drawing the active document, and that document is stored
            // on the reader for the drawing steps that follow.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.AppContextOpenDocument(this.mReader.mDisplayDwg_FilePath);
            this.mReader.mDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            //Log.Header
            List<string> logContents = new List<string>() {
                $"{DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff")}____ThreadId: {Thread.CurrentThread.ManagedThreadId}",
                $"AppContextOpenDocument({this.mReader.mDisplayDwg_FilePath})"
            };
            UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, logContents);

            HandleReader();
        } 
        /// <summary>
        /// HandleReader
        /// </summary>
        public void HandleReader() {
            // The token source is handed only to MsgForm; the task body itself does not check it.
            var cts = new CancellationTokenSource(); 
            // Each state change happens only from the expected prior state, so a state set
            // elsewhere while the read runs is left unchanged. HandleReader_4ReadPsDisplay runs on
            // this worker thread and may replace mReader.
            var task = new Task(() => {
                if (mState.IsEuqalTo(StateEnum.None)) {
                    mState.SetState(StateEnum.PsPart_Displaying);
                }
                this.HandleReader_4ReadPsDisplay();
                if (mState.IsEuqalTo(StateEnum.PsPart_Displaying)) {
                    mState.SetState(StateEnum.PsPart_Displayed);
                }
            });
            task.Start();
            // ShowDialog blocks this thread until the form closes; the form receives the task and
            // the token source.
            MsgForm msgForm = new MsgForm(MsgFormTypeEnum.Ps_Display, this, cts, task);
            Encap.mEncap4Lang.ApplyResources(msgForm);
            msgForm.ShowDialog();

            //Log.Header
            List<string> logContents = new List<string>() {
                $"{DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff")}____ThreadId: {Thread.CurrentThread.ManagedThreadId}",
                $"HandleReader_4ReadPsDisplay() Finish After msgForm.ShowDialog() Finish"
            };
            UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, logContents);

            // Drawing and the whole-cloud read run only after the dialog has closed. They run in
            // this order, on this thread, using whichever reader HandleReader_4ReadPsDisplay left
            // in mReader.
            HandleReader_4Display();
            HandleReader_4ReadPsWhole();
        }

        /// <summary>
        /// HandleReader
        /// </summary>
        private void HandleReader_4ReadPsDisplay() {
            if (this.mReader != null) {
                // For plain Las, libLAS is tried first. If CheckLasAccessible fails, a Las_Pdal
                // reader is built for the same file and enum and becomes mReader, so every later
                // step uses PDAL.
                if(this.mReader.mFileTypeEnum == FileTypeEnum.Las) {
                    Las_Liblas reader_las_liblas = this.mReader as Las_Liblas;
                    if(reader_las_liblas != null) {
                        reader_las_liblas.SetMetadata();
                        reader_las_liblas.SetMetadata_UnitLas();
                       
                        if (reader_las_liblas.CheckLasAccessible()) {
                            reader_las_liblas.HandleLas_4ReadPsDisplay(SceneTypeEnum.Display);
                        }
                        else {
                            Reader reader_new = new Las_Pdal(
                                this,
                                reader_las_liblas.mFileTypeEnum,
                                reader_las_liblas.mInput_FilePath
                            );
                            // The new reader gets the display drawing path carried over from the
                            // replaced reader.
                            reader_new.mDisplayDwg_FilePath = this.mReader.mDisplayDwg_FilePath;
                            this.mReader = reader_new;
                            if (reader_new is Las_Pdal reader_las_pdal) {
                                reader_las_pdal.SetMetadata();
                                reader_las_pdal.SetMetadata_UnitLas();
                                // If PDAL also fails the accessibility check, no display subset is
                                // read and nothing is reported here.
                                if (reader_las_pdal.CheckLasAccessible()) {
                                    reader_las_pdal.HandleLas_4ReadPsDisplay(SceneTypeEnum.Display);
                                }
                            }
                        }
                    }
                }
                else if (this.mReader.mFileTypeEnum == FileTypeEnum.Las_Liblas) {
                    // An explicit Las_Liblas or Las_Pdal choice skips the accessibility check and
                    // has no fallback.
                    Las_Liblas reader_las = this.mReader as Las_Liblas;
                    if (reader_las != null) {
                        reader_las.SetMetadata();
                        reader_las.SetMetadata_UnitLas();
                        reader_las.HandleLas_4ReadPsDisplay(SceneTypeEnum.Display);
                    }
                }
                else if (this.mReader.mFileTypeEnum == FileTypeEnum.Las_Pdal) {
                    Las_Pdal reader_las_pdal = this.mReader as Las_Pdal;
                    if (reader_las_pdal != null) {
                        reader_las_pdal.SetMetadata();
                        reader_las_pdal.SetMetadata_UnitLas();
                        reader_las_pdal.HandleLas_4ReadPsDisplay(SceneTypeEnum.Display);
                    }
                }             
                else if (this.mReader.mFileTypeEnum == FileTypeEnum.Pts) {
                    Pts reader_pts = this.mReader as Pts;
                    if (reader_pts != null) {
                        // Unlike the LAS branches, Pts sets its unit metadata after reading the
                        // display subset rather than before.
                        reader_pts.SetMetadata();
                        reader_pts.HandlePts_4ReadPsDisplay(SceneTypeEnum.Display);
                        reader_pts.SetMetadata_UnitPts();
                    }
                }
                else if (this.mReader.mFileTypeEnum == FileTypeEnum.DxfPts) {
                    DxfPts reader_dxfPts = this.mReader as DxfPts;
                    if (reader_dxfPts != null) {
                        reader_dxfPts.SetMetadata();
                        // Sets units with the fixed argument 100 before reading the DXF display
                        // points.
                        reader_dxfPts.SetMetadata_UnitDxf(100);
                        reader_dxfPts.HandleDxfPts_4ReadPsDisplay();
                    }
                }
            }
        }
        /// <summary>
        /// HandleReader
        /// </summary>
        private void HandleReader_4Display() {
            //Log.Header
            List<string> logContents = new List<string>() {
                $"{DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff")}____ThreadId: {Thread.CurrentThread.ManagedThreadId}",
                $"HandleReader_4Display"
            };
            // Refreshes the reader's document from the active document, because the read above ran
            // off the UI thread.
            this.mReader.mDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (this.mReader != null) {
                Las_Liblas reader_las_liblas = this.mReader as Las_Liblas;
                Las_Pdal reader_las_pdal = this.mReader as Las_Pdal;
                Pts reader_pts = this.mReader as Pts;
                DxfPts reader_dxfPts = this.mReader as DxfPts;

                // Gets the scale for the "Display" scene; both drawing paths below use it.
                double scale2d = SupportUniversal.GetScale(this.mReader, "Display");

                // A zero-size box at the origin is the fallback extent, and it is kept if the
                // reader matches none of the four types.
                Autodesk.AutoCAD.DatabaseServices.Extents3d extents3d_ltr = new(
                    Autodesk.AutoCAD.Geometry.Point3d.Origin,
                    Autodesk.AutoCAD.Geometry.Point3d.Origin
                );

                // Point-file readers draw their display subset onto the layer named by
                // Reader.mLas_LtrName, and the call returns the drawn extents.
                if (reader_las_liblas != null || reader_las_pdal != null || reader_pts != null) {
                    extents3d_ltr = SupportDraw.DrawPoints(
                        mReader.mDoc,
                        mReader.mPsDisplay,
                        scale2d,
                        Reader.mLas_LtrName
                    );

                    logContents.Add($"SupportDraw.DrawPoints() Count:{mReader.mPsDisplay.mXs.Count}");
                }
                else if (reader_dxfPts != null) {
                    // For DxfPts the points are already in the drawing, so the entities on the
                    // InfoLtr.mSecPs_LtrName layer are scaled instead of drawn.
                    extents3d_ltr = SupportDraw.ScalePs(
                        mReader.mDoc,
                        scale2d,
                        InfoLtr.mSecPs_LtrName
                    );

                    logContents.Add($"SupportDraw.ScalePs()");
                }

                // The translation is computed from the drawn or scaled extents, so it must come
                // after drawing.
                this.mPsOperator_Display.CalcTranslationMat(extents3d_ltr);

                logContents.Add($"HandleReader_4Display()");
            }

            // The log is written even when no reader is set, holding only the header lines.
            UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, logContents);
        }
        /// <summary>
        /// HandleReader
        /// </summary>
        private void HandleReader_4ReadPsWhole() {
            // Reads the full cloud with the AlgoLocal scene type, synchronously on the calling
            // thread, after the display subset is on screen.
            if (this.mReader != null) {
                Las_Liblas reader_las_liblas = this.mReader as Las_Liblas;
                Las_Pdal reader_las_pdal = this.mReader as Las_Pdal;
                Pts reader_pts = this.mReader as Pts;
                DxfPts reader_dxf = this.mReader as DxfPts;
                if (reader_las_liblas != null) {
                    reader_las_liblas.HandleLas_4ReadPsWhole(SceneTypeEnum.AlgoLocal);
                }
                else if (reader_las_pdal != null) {
                    reader_las_pdal.HandleLas_4ReadPsWhole(SceneTypeEnum.AlgoLocal);
                }
                else if (reader_pts != null) {
                    reader_pts.HandlePts_4ReadPsWhole(SceneTypeEnum.AlgoLocal);
                }
                else if (reader_dxf != null) {
                    reader_dxf.HandleDxfPts_4ReadPsWhole(SceneTypeEnum.AlgoLocal);
                }
            }
        }

        /// <summary>
        /// Clear
        /// </summary>
        public void Destroy() {
            // mReader is cleared last because ClearSliceRecords and SlicePicker.Destroy both need
            // mReader.mDoc.
            this.mState = null;
            this.mRootCache_FolderPath = null;
            this.mAutoDrawLocal.Destroy();
            this.mAutoDrawLocal = null;
            this.mAutoDim.Destroy();
            this.mAutoDim = null;
            this.mPsOperator_Display.Destroy();
            this.mPsOperator_Display = null;
            this.mPsOperator_Calc.Destroy();
            this.mPsOperator_Calc = null;
            this.mAutoDrawCloud.Destroy();
            this.mAutoDrawCloud = null;
            this.ClearSliceRecords();
            if (this.mSlicePicker != null) {
                this.mSlicePicker.Destroy(this.mReader.mDoc);
                this.mSlicePicker = null;
            }

            this.mReader = null;
        }
        /// <summary>
        /// ClearSliceRecords
        /// </summary>
        public void ClearSliceRecords() {
            // Each record removes its prompt from the reader's document; then the list is replaced
            // with an empty one rather than cleared in place.
            for (int i = 0; i < this.mSliceRecords.Count; i++) {
                this.mSliceRecords[i].RemoveSecPromt(this.mReader.mDoc);
            }
            this.mSliceRecords = new List<SliceRecord>();
        }

        /// <summary>
        /// Init
        /// </summary>
        public void Init_WhenSwitchAutoDraw() {
            // Rebuilds the picker and an empty record list only when the picker is gone, which
            // happens after Destroy_WhenSwitchAutoDraw or Destroy. Repeated calls are harmless.
            if (this.mSlicePicker == null) {
                this.mSlicePicker = new SlicePicker(this);
                this.mSliceRecords = new List<SliceRecord>();
            }
        }

        /// <summary>
        /// Destroy
        /// </summary>
        public void Destroy_WhenSwitchAutoDraw() {
            // Removes only the slice records and picker, leaving the other helpers and the reader
            // in place; Init_WhenSwitchAutoDraw restores the slice parts.
            this.ClearSliceRecords();
            if (this.mSlicePicker != null) {
                this.mSlicePicker.Destroy(this.mReader.mDoc);
                this.mSlicePicker = null;
            }
        }
    }

    /// <summary>
    /// ButtonCommandHandler
    /// </summary>
    public class ButtonCommandHandler : System.Windows.Input.ICommand {
        /// <summary>
        /// CanExecuteChanged
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Execute
        /// </summary>
        public void Execute(object parameter) {
            // A parameter that is not a RibbonButton is silently ignored.
            Autodesk.Windows.RibbonButton rbutton = parameter as Autodesk.Windows.RibbonButton;
            if (rbutton != null) {
                // The button's CommandParameter string is queued to the active document as command
                // input, with the document activated and the input echoed.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.
                    MdiActiveDocument.SendStringToExecute((string)rbutton.CommandParameter, true, false, true);
            }
        }
        /// <summary>
        /// CanExecute
        /// </summary>
        public bool CanExecute(object parameter) {
            // Every parameter is reported as executable, and CanExecuteChanged is never raised in
            // this class.
            return true;
        }

    }
}
