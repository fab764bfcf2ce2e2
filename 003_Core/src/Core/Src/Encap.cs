/*
 * Runs the plugin's AutoCAD ribbon commands over a shared static list of Group objects, one per
 * imported point file or drawing. Each command first calls After_Login_Init, which checks that a
 * user is logged in and finds the index in mGroups of the Group for the active document or
 * combined drawing. Then it asks that Group's State object whether the step may start. The Begin_*
 * checks move the state forward, so commands must follow the order rotate, add sections, confirm,
 * auto-draw, dimension. Closing a document removes its Group, and login turns on the plugin's
 * ribbon buttons.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Ribbon;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using Core.Src.Comm;
using Core.Src.Log;
using Core.Src.MultiLang;
using Core.Src.Ota;
using Core.Src.Slice;
using Core.Src.Support;
using Core.Src.Verify;
using Core.Src.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using CalvoRio.Model;
using formMsg = System.Windows.Forms.MessageBox;

#pragma warning disable CA1416

namespace Core.Src
{
    public class Encap
    {
        /// <summary>
        /// Holds every Group the commands work on; the indices passed between methods are positions
        /// in this list, so removing an entry shifts the indices of the entries after it.
        /// </summary>
        public static List<Group> mGroups = new List<Group>(); // 线程不安全，没关系，只读为主
        /// <summary>
        /// Stays null until the login dialog fills it; After_Login_Init treats null as not logged
        /// in and blocks every gated command.
        /// </summary>
        public static UserInfo mUserInfo = null;
        /// <summary>
        /// Supplies every localized dialog text and message box string used here; it must be set by
        /// Init before any command runs.
        /// </summary>
        public static Encap4Lang mEncap4Lang = null;
        /// <summary>
        /// Read here only to choose the protected or not-protected label in the version message box
        /// caption.
        /// </summary>
        public static bool mIsProtected = false;

        /// <summary>
        /// 每个CAD插件加载执行时执行，只执行一次.
        /// </summary>
        public static void Init()
        {
            // Resets all shared state so a fresh plugin load starts with no groups, no login and a
            // default language holder.
            mGroups = new List<Group>();
            mUserInfo = null;
            mEncap4Lang = new Encap4Lang(LangEnum.None);
            mIsProtected = false;
        }

        /// <summary>
        /// 将一个CAD图纸文档关闭释放前处理
        /// 记录此存储器类的生命周期结束
        /// </summary>
        /// <param name="sender">sender引用</param>
        /// <param name="e">事件刷新入参</param>
        public static void Docs_DocumentToBeDestroyed(object sender, DocumentCollectionEventArgs e)
        {
            // Finds the Group bound to the document being closed; a Fail code means none is bound
            // and nothing is done.
            int index = SupportFile.SearchGroupIndex_ByDoc(mGroups, e.Document);
            if (index != GlobalFixedConfig.mCode_Map[CodeEnum.Fail])
            {
                // Destroy runs before RemoveAt because, once the entry is removed, the same index
                // points at a different Group.
                mGroups[index].Destroy();
                mGroups.RemoveAt(index);
            }
        }

        /// <summary>
        /// 登录按钮点击事件
        /// </summary>
        [CommandMethod("LoginRibBtnClick")]
        public static void LoginRibBtnClick()
        {
            // 点击登录按钮进行软件登录校验
            LoginForm loginForm = new LoginForm();
            // Localizes the form before the modal dialog opens; ShowDialog blocks until the user
            // closes the form.
            mEncap4Lang.ApplyResources(loginForm);
            loginForm.ShowDialog();

            // 调整Gui界面因登录认证成功或失败的更新
            if (mUserInfo != null)
            {
                // 遍历所有Ribbon控件启用
                RibbonControl ribbonControl = RibbonServices.RibbonPaletteSet?.RibbonControl;
                // The palette set or its tabs may not exist yet, for example before the ribbon has
                // loaded, so both are checked before the walk.
                if (ribbonControl != null && ribbonControl.Tabs != null)
                {
                    for (int i = 0; i < ribbonControl.Tabs.Count; i++)
                    {
                        RibbonTab tab = ribbonControl.Tabs[i];
                        // Only the plugin's own tab, matched by Ribbon.mTabId, is touched; other
                        // tabs' buttons keep their state.
                        if (tab != null && tab.Id != null && tab.Id == Ribbon.mTabId && tab.Panels != null)
                        {
                            for (int j = 0; j < tab.Panels.Count; j++)
                            {
                                RibbonPanel panel = tab.Panels[j];
                                if (panel != null && panel.Source != null && panel.Source.Items != null)
                                {
                                    // Only the top-level items of each panel source are visited,
                                    // and items that are not RibbonButton are skipped by the cast
                                    // below.
                                    for (int k = 0; k < panel.Source.Items.Count; k++)
                                    {
                                        RibbonItem item = panel.Source.Items[k];
                                        RibbonButton button = item as RibbonButton;
                                        if (button != null && !button.IsEnabled)
                                            button.IsEnabled = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 版本信息按钮点击事件
        /// </summary>
        [CommandMethod("VersionRibBtnClick")]
        public static void VersionRibBtnClick()
        {
            // 未登录校验情况下(传入参数mCheckLogin=false)，对点击[登录按钮]和[升级按钮]无限制
            UpgradeForm upgradeForm = new UpgradeForm();
            // The upgrade dialog is not gated by login, so it can run before After_Login_Init
            // would allow any other command.
            mEncap4Lang.ApplyResources(upgradeForm);
            upgradeForm.ShowDialog();

            // 如果软件版本号更新文件不存在，则重建文件
            if (!File.Exists(GlobalConfig.mSoftwareVerNumTxt_FilePath))
            {
                // The version file is rewritten only when it is missing; any write failure is
                // swallowed so the version message box still appears.
                try
                {
                    File.WriteAllText(GlobalConfig.mSoftwareVerNumTxt_FilePath, GlobalConfig.mSoftwareVerNum);
                }
                catch (System.Exception)
                { }
            }

            // Picks the caption label that fills the $1 placeholder of the caption template.
            string isProtectedStr = mIsProtected ? mEncap4Lang.mLangInfo.mMsgBox_Version_Protected_Caption : mEncap4Lang.mLangInfo.mMsgBox_Version_NotProtected_Caption;
            // The text template gets the software name for $0 and, for $1, the version number on
            // its own line after a blank line and indentation.
            _ = formMsg.Show(mEncap4Lang.mLangInfo.mMsgBox_Version_Text.Replace("$0", mEncap4Lang.mLangInfo.mSoftwareName).Replace("$1", $"\n\n    {GlobalConfig.mSoftwareVerNum}"),
                                mEncap4Lang.mLangInfo.mMsgBox_Version_Caption.Replace("$0", mEncap4Lang.mLangInfo.mSoftwareName).Replace("$1", isProtectedStr),
                                AcWinForms.MessageBoxButtons.OK, AcWinForms.MessageBoxIcon.Information, AcWinForms.MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// 语言版本切换按钮点击事件
        /// </summary>
        [CommandMethod("LangRibBtnClick")]
        public static void LangRibBtnClick()
        {
            // 对mEncap4Lang进行中英文切换
            mEncap4Lang = new Encap4Lang(mEncap4Lang.mLangEnum);

            // DocumentLocked() 空闲时才调用CAD检验，否则无效
            AdApplication.Idle += Ribbon.SwitchRibbon_Lang;
        }

        /// <summary>
        /// 各功能函数调用前，可能登录软件或初始化AutoCAD状态检查.
        /// </summary>
        /// <param name="funcName">功能函数名称</param>
        /// <param name="doc">对应Document实例</param>
        /// <param name="combineDwg_FilePath">合并图纸文件地址</param>
        /// <returns>
        ///     如果辅助信息登录失败，则返回GlobalFixedConfig.mCode_Map[CodeEnum.LoginError];
        ///     如果执行成功，则返回对应mGroups下标;
        ///     如果操作失败，则返回GlobalFixedConfig.mCode_Map[CodeEnum.Fail];
        /// </returns>
        private static int After_Login_Init(string funcName, Document doc, string combineDwg_FilePath)
        {
            // Every gated command stops here when no login has happened, after a warning; callers
            // tell this code apart from Fail.
            if (mUserInfo == null)
            {
                _ = formMsg.Show(mEncap4Lang.mLangInfo.mMsgBox_AfterLogin_Text.Replace("$0", mEncap4Lang.mLangInfo.mSoftwareName),
                                 mEncap4Lang.mLangInfo.mMsgBox_Warning);
                return GlobalFixedConfig.mCode_Map[CodeEnum.LoginError];
            }

            // Starts as Fail, so it is still Fail when neither lookup below finds a match.
            int groupIndex = GlobalFixedConfig.mCode_Map[CodeEnum.Fail];
            if (combineDwg_FilePath != null || doc != null)
            {
                // The combined drawing path is searched first; the document is searched only when
                // that search fails. For example, AutoDimRibBtnClick passes both, and a drawing
                // not known by path can still match by its Document.
                if (combineDwg_FilePath != null)
                    groupIndex = SupportFile.SearchGroupIndex_ByCombine(mGroups, combineDwg_FilePath);

                // Document lookup runs only as a fallback and only when a document was passed.
                if (groupIndex == GlobalFixedConfig.mCode_Map[CodeEnum.Fail] && doc != null)
                {
                    groupIndex = SupportFile.SearchGroupIndex_ByDoc(mGroups, doc);
                }
            }
            else
            {
                // 仅裁剪文件时的叠加各专业图纸功能不进行图纸限制检验
                groupIndex = GlobalFixedConfig.mCode_Map[CodeEnum.IgoreDoc];
            }

            // Only a failed lookup warns; IgoreDoc and a found index go back silently.
            if (groupIndex == GlobalFixedConfig.mCode_Map[CodeEnum.Fail])
            {
                _ = formMsg.Show(mEncap4Lang.mLangInfo.mMsgBox_AfterInit_Text,
                                 mEncap4Lang.mLangInfo.mMsgBox_Warning);
            }
            return groupIndex; // groupIndex若为CodeEnum.Fail，则表示无匹配的DocCount;
        }

        /// <summary>
        /// 导入las文件按钮点击事件
        /// 此功能函数必须保留，其他ReadXX函数可以注释
        /// CAD参考图纸下插入点作为Dxf转pts的起点
        /// </summary>
        [CommandMethod("ReadLasRibBtnClick")]
        public static void ReadLasRibBtnClick()
        {
            // The file type used for las import comes from configuration, not from a fixed enum
            // value.
            Read(GlobalConfig.mReadLasUsingDll_FileTypeEnum);
        }

        /// <summary>
        /// 导入pts文件按钮点击事件
        /// CAD参考图纸坐标值下插入点作为Dxf转pts的起点
        /// </summary>
        [CommandMethod("ReadPtsRibBtnClick")]
        public static void ReadPtsRibBtnClick()
        {
            Read(FileTypeEnum.Pts);
        }

        /// <summary>
        /// 导入Dxf点文件按钮点击事件
        /// </summary>
        [CommandMethod("ReadDxfPtsRibBtnClick")]
        public static void ReadDxfPtsRibBtnClick()
        {
            Read(FileTypeEnum.DxfPts);
        }

        /// <summary>
        /// 导入xxx文件按钮点击事件.
        /// </summary>
        private static void Read(FileTypeEnum fileTypeEnum)
        {

            // The enum name lowercased is the file extension, for example FileTypeEnum.Pts gives
            // "pts" and a filter "PTS(*.pts)|*.pts|…|*.*".
            string fileType = fileTypeEnum.ToString().ToLower();
            // "dxfpts" is cut to its first three letters, "dxf", so the dialog filters on *.dxf.
            if (fileTypeEnum == FileTypeEnum.DxfPts)
                fileType = fileType.Substring(0, 3); // Dxf;

            string fileTypeUpper = fileType.ToUpper();

            string filePath = "";
            // With no document and no path this returns IgoreDoc when logged in, so only the login
            // gate applies before the file dialog opens.
            int groupIndex = After_Login_Init(fileType, null, null);
            if (groupIndex != GlobalFixedConfig.mCode_Map[CodeEnum.LoginError])
            {
                string title = mEncap4Lang.mLangInfo.mOpenFileDialog_Select_Title.Replace("$0", fileTypeUpper);
                string filter = $"{fileTypeUpper}(*.{fileType})|*.{fileType}|{mEncap4Lang.mLangInfo.mOpenFileDialog_All_Filter}|*.*";
                filePath = SupportFile.SelectFile2Open(@"C:\", title, filter);
            }

            // filePath stays "" when login failed or the dialog was cancelled, so no Group is
            // created in either case.
            if (filePath != "" && File.Exists(filePath)) // 二次校验
            {
                // A file already loaded with the same type is not added again; only a Fail result
                // creates a new Group.
                int index = SupportFile.SearchGroupIndex_ByFilePath(mGroups, fileTypeEnum, filePath);
                if (index == GlobalFixedConfig.mCode_Map[CodeEnum.Fail])
                {
                    Group group = new Group(fileTypeEnum, filePath);
                    if (group != null)
                        mGroups.Add(group);
                }
            }
        }

        /// <summary>
        /// 导入xml文件按钮点击事件.
        /// </summary>
        [CommandMethod("XmlRibBtnClick")]
        public static void XmlRibBtnClick()
        {
            TestXml.TestXmlFunc();
        }

        /// <summary>
        /// 导入xmls文件按钮点击事件.
        /// </summary>
        [CommandMethod("XmlsRibBtnClick")]
        public static void XmlsRibBtnClick()
        {

        }

        /// <summary>
        /// 裁剪场景按钮点击事件.
        /// </summary>
        [CommandMethod("RotateRibBtnClick")]
        public static void RotateRibBtnClick()
        {
            // Each document-bound command stops on any negative code, which covers the login and
            // lookup failures returned above.
            int groupIndex = After_Login_Init(mEncap4Lang.mLangInfo.mCAD_RotateRibBtn_Text, AdApplication.DocumentManager.MdiActiveDocument, null);
            if (groupIndex < 0)
                return;

            Matrix3d mat = mGroups[groupIndex].mPsOperator_Calc.Encap_Prepare4GetRotationMat_RotatePs();
        }

        /// <summary>
        /// 抬楼板至设定标高按钮点击事件.
        /// </summary>
        [CommandMethod("UpRibBtnClick")]
        public static void UpRibBtnClick()
        {
            // Major index 2 sets up the section used by the floor-raise feature;
            // UpSetHeightRibBtnClick later requires this index.
            OperateSecAndVptr(2);
        }

        /// <summary>
        /// 抬楼板至设定标高按钮点击事件.
        /// </summary>
        [CommandMethod("UpSetHeightRibBtnClick")]
        public static void UpSetHeightRibBtnClick()
        {
            // Begin_UpSet only checks that section selection has started and does not change the
            // state.
            int groupIndex = After_Login_Init(mEncap4Lang.mLangInfo.mCAD_UpSetHeightRibBtn_Text, AdApplication.DocumentManager.MdiActiveDocument, null);
            if (groupIndex < 0)
                return;

            if (mGroups[groupIndex].mState.Begin_UpSet())
            {
                float floorHeight = mGroups[groupIndex].mPsOperator_Calc.mFloorZ;
                // Applies only when a floor height has been computed (not NaN) and the current
                // section has major index 2; with no slice picker the null-conditional makes the
                // comparison false.
                if (!float.IsNaN(floorHeight) && mGroups[groupIndex].mSlicePicker?.mInfoSec.mMajorIndex == 2)
                {
                    mGroups[groupIndex].mSlicePicker.mInfoSec.UpdateSec_UpSetHeight(floorHeight);
                }
            }
        }

        /// <summary>
        /// 添加横截面按钮点击事件.
        /// </summary>
        [CommandMethod("LeftRibBtnClick")]
        public static void LeftRibBtnClick()
        {
            // Index 0 adds the cross section and index 1 the front section; both share
            // OperateSecAndVptr.
            OperateSecAndVptr(0);
        }

        /// <summary>
        /// 添加正截面按钮点击事件.
        /// </summary>
        [CommandMethod("FrontRibBtnClick")]
        public static void FrontRibBtnClick()
        {
            OperateSecAndVptr(1);
        }

        /// <summary>
        /// 添加横/正截面按钮点击事件.
        /// </summary>
        private static void OperateSecAndVptr(int majorIndex)
        {
            // Picks the button label used by the login and lookup checks; an index other than 0, 1
            // or 2 leaves it empty.
            string ribBtnText = "";
            if (majorIndex == 0)
            {
                ribBtnText = mEncap4Lang.mLangInfo.mCAD_LeftRibBtn_Text;
            }
            else if (majorIndex == 1)
            {
                ribBtnText = mEncap4Lang.mLangInfo.mCAD_FrontRibBtn_Text;
            }
            else if (majorIndex == 2)
            {
                ribBtnText = mEncap4Lang.mLangInfo.mCAD_UpRibBtn_Text;
            }

            int groupIndex = After_Login_Init(ribBtnText, AdApplication.DocumentManager.MdiActiveDocument, null);
            if (groupIndex < 0)
                return;

            // Requires the point set to be rotated first, and moves the state to Slices_Selecting
            // on success.
            if (mGroups[groupIndex].mState.Begin_SlicesSelect())
            {
                // The slice picker is created lazily on the first section request for this Group.
                if (mGroups[groupIndex].mSlicePicker == null)
                    mGroups[groupIndex].Init_WhenSwitchAutoDraw();
                // Each request clears earlier slice records and resets the picker before adding or
                // resetting the section. A failure is shown as an error box, and the state stays
                // Slices_Selecting.
                try
                {
                    mGroups[groupIndex].ClearSliceRecords();
                    mGroups[groupIndex].mSlicePicker.Init();
                    mGroups[groupIndex].mSlicePicker.AddOrResetSecAndVptr(majorIndex);
                }
                catch (System.Exception ex)
                {
                    _ = formMsg.Show(ex.Message, mEncap4Lang.mLangInfo.mMsgBox_Error);
                }
            }
        }

        /// <summary>
        /// 修改.
        /// </summary>
        [CommandMethod("ManualUpdateRefreshEventRibBtnClick")]
        public static void ManualUpdateRefreshEventRibBtnClick()
        {
            int groupIndex = After_Login_Init(mEncap4Lang.mLangInfo.mCAD_ManualUpdateRefreshEventRibBtn_Text, AdApplication.DocumentManager.MdiActiveDocument, null);
            // Needs an existing slice picker, which only a section button creates.
            if (groupIndex < 0 || mGroups[groupIndex].mSlicePicker == null)
                return;

            // Wraps the picker's Refresh as an event handler and registers it with the section
            // info against the reader's document.
            EventHandler eventHandler = new EventHandler(mGroups[groupIndex].mSlicePicker.Refresh);
            mGroups[groupIndex].mSlicePicker.mInfoSec.UpdateSec_SetRefreshEvent(mGroups[groupIndex].mReader.mDoc, eventHandler);
        }

        /// <summary>
        /// 添加单张截面按钮点击事件.
        /// </summary>
        [CommandMethod("ConfirmOneRibBtnClick")]
        public static void ConfirmOneRibBtnClick()
        {
            int groupIndex = After_Login_Init(mEncap4Lang.mLangInfo.mCAD_ConfirmOneRibBtn_Text, AdApplication.DocumentManager.MdiActiveDocument, null);
            if (groupIndex < 0)
                return;

            // The picker check comes first, so the && stops Begin_ConfirmOne, and its state reset
            // after a combine, from running when no picker exists.
            if (mGroups[groupIndex].mSlicePicker != null && mGroups[groupIndex].mState.Begin_ConfirmOne())
            {
                // The new slice number is one past the value CalcSliceNo derives from the existing
                // records.
                int sliceNo = SliceRecord.CalcSliceNo(mGroups[groupIndex].mSliceRecords) + 1;
                SecData secData = mGroups[groupIndex].mSlicePicker.mInfoSec.GetSecData_ByDoc(mGroups[groupIndex].mReader.mDoc);

                SliceRecord sliceRecord = new SliceRecord(sliceNo, secData, mGroups[groupIndex].mSlicePicker.mBatchCache_FolderPath);
                // The prompt is drawn only when Add accepts the record.
                bool isAdded = SliceRecord.Add(mGroups[groupIndex].mSliceRecords, sliceRecord);
                if (isAdded)
                {
                    Extents3d displayedSecsExt_4Loc = mGroups[groupIndex].mPsOperator_Display.mPsExt_4Loc;
                    // The prompt size is the diagonal of the displayed extents; for example min
                    // (0,0,0) and max (30,40,0) give 50.
                    sliceRecord.DrawSecPromt(mGroups[groupIndex].mReader.mDoc, displayedSecsExt_4Loc.MaxPoint.DistanceTo(displayedSecsExt_4Loc.MinPoint));
                }
            }
        }

        /// <summary>
        /// 选择所有截面按钮点击事件.
        /// </summary>
        [CommandMethod("ConfirmAllRibBtnClick")]
        public static void ConfirmAllRibBtnClick()
        {
            // Begin_ConfirmAll returns true only when the state ends at Slices_Selecting. After an
            // earlier combine, that needs the user to answer Yes to running it again.
            int groupIndex = After_Login_Init(mEncap4Lang.mLangInfo.mCAD_ConfirmAllRibBtn_Text, AdApplication.DocumentManager.MdiActiveDocument, null);
            if (groupIndex < 0)
                return;

            if (mGroups[groupIndex].mSlicePicker != null && mGroups[groupIndex].mState.Begin_ConfirmAll())
            {
                Extents3d displayedSecsExt_4Loc = mGroups[groupIndex].mPsOperator_Display.mPsExt_4Loc;
                SecData secData = mGroups[groupIndex].mSlicePicker.mInfoSec.GetSecData_SketchMap(displayedSecsExt_4Loc);

                // The whole sketch map is recorded as slice number 0, apart from the numbers that
                // ConfirmOne assigns from 1 upward.
                SliceRecord sliceRecord = new SliceRecord(0, secData, mGroups[groupIndex].mSlicePicker.mBatchCache_FolderPath);
                bool isAdded = SliceRecord.Add(mGroups[groupIndex].mSliceRecords, sliceRecord);
                if (isAdded)
                {
                    // Writes the slice DXFs for combining; this Group's index is passed along.
                    List<bool> retLst = mGroups[groupIndex].mPsOperator_Calc.Encap_GenSliceDxfs4Combine_Write(groupIndex);
                }
            }
        }

        /// <summary>
        /// test.
        /// </summary>
        [CommandMethod("ProjectRibBtnClick")]
        public static void ProjectRibBtnClick()
        {
            // With no document and no path, After_Login_Init returns IgoreDoc, so only the login
            // failure stops this command.
            int groupIndex = After_Login_Init(mEncap4Lang.mLangInfo.mCAD_ProjectRibBtn_Text, null, null);
            if (groupIndex == GlobalFixedConfig.mCode_Map[CodeEnum.LoginError])
                return;

            new SupportUniversal().Project();
        }

        /// <summary>
        /// 智能绘制平面楼板线按钮点击事件.
        /// </summary>
        [CommandMethod("AutoDrawLocalRibBtnClick")]
        public static void AutoDrawLocalRibBtnClick()
        {
            // The Group is found only by matching the active document's name against the combined
            // drawing path.
            int groupIndex = After_Login_Init(mEncap4Lang.mLangInfo.mCAD_AutoDrawLocalRibBtn_Text, null, AdApplication.DocumentManager.MdiActiveDocument.Name);
            if (groupIndex < 0)
                return;

            // Starts only when the state is exactly SliceDxfs_Combined, and moves it to
            // Auto_LocalDrawing.
            if (mGroups[groupIndex].mState.Begin_AutoDrawLocal())
            {
                mGroups[groupIndex].mAutoDrawLocal.Encap_ReadJson_PlaneSegSketch_Draw(groupIndex);
            }
        }

        /// <summary>
        /// 智能绘制所有平面楼板线按钮点击事件.
        /// </summary>
        [CommandMethod("AutoDrawCloudRibBtnClick")]
        public static void AutoDrawCloudRibBtnClick()
        {
            int groupIndex = After_Login_Init(mEncap4Lang.mLangInfo.mCAD_AutoDrawCloudRibBtn_Text, AdApplication.DocumentManager.MdiActiveDocument, null);
            if (groupIndex < 0)
                return;

            // Returns 1 when the state is exactly Ps_Rotated, 0 when it is further along and -1
            // before rotation; both 0 and 1 move the state to Auto_CloudDrawing.
            int isSwitchDraw = mGroups[groupIndex].mState.Begin_AutoDrawCloud();
            if (isSwitchDraw == 0 || isSwitchDraw == 1)
            {
                // A state past rotation means slice work exists, so that work is torn down before
                // drawing.
                if (isSwitchDraw == 0)
                    mGroups[groupIndex].Destroy_WhenSwitchAutoDraw();
                // The configured algorithm type picks the cloud call or the local executable path.
                if (GlobalConfig.mRootDll_IsCoreDll_AlgoTypeEnum == AlgoTypeEnum.Cloud)
                    mGroups[groupIndex].mAutoDrawCloud.Encap_InvokeAlgoCloud(groupIndex);
                else
                    mGroups[groupIndex].mAutoDrawCloud.Encap_FloorPlanExe(groupIndex);
            }
        }

        /// <summary>
        /// test
        /// </summary>
        [CommandMethod("AutoDimRibBtnClick")]
        public static void AutoDimRibBtnClick()
        {
            // Passes both the document and its name, so the combined path lookup is tried before
            // the document lookup.
            int groupIndex = After_Login_Init(mEncap4Lang.mLangInfo.mCAD_AutoDimRibBtn_Text, AdApplication.DocumentManager.MdiActiveDocument, AdApplication.DocumentManager.MdiActiveDocument.Name);
            if (groupIndex < 0)
                return;

            // Allowed only right after a local or cloud drawing has finished. The state is set to
            // Auto_Dimed after the dimensions are drawn, and SetState logs each change.
            if (mGroups[groupIndex].mState.Begin_AutoDim())
            {
                mGroups[groupIndex].mAutoDim.DrawDim_Comm(AdApplication.DocumentManager.MdiActiveDocument);
                mGroups[groupIndex].mState.SetState(StateEnum.Auto_Dimed);
            }
        }
    }
}

#pragma warning restore CA1416
