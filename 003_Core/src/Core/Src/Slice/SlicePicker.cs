/*
 * Manages one interactive section cut on the open drawing and the files and layers around it. Init
 * makes a batch cache folder stamped with the current time under the display operator's data cache
 * folder, derives the slices JSON, combined drawing and material text paths inside it, and adds
 * three layers. AddOrResetSecAndVptr builds or rebuilds the section and viewport for a major index
 * and hooks Refresh to the section's change event. Refresh reads the section data and, at most
 * once per second, updates the section preview and turns the viewport. Destroy removes the
 * section, preview and layers and restores the viewport.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Core.Src.Comm;
using System;
using System.Collections.Generic;
using System.IO;
using Acap = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Core.Src.Slice
{
    public class SlicePicker
    {
        /// <summary>
        /// Supplies the document, through its reader, and the display operator with its cache
        /// folder and locating extents.
        /// </summary>
        public Group mGroup;

        /// <summary>
        /// Empty until Init runs; the three file paths below are built inside this folder.
        /// </summary>
        public string mBatchCache_FolderPath;

        public string mSlicesJson_FilePath;

        public string mCombineDwg_FilePath;

        public string mMatTxt_FilePath;

        public InfoSec mInfoSec;

        public InfoLtr mInfoLtr;

        public InfoSecPs mInfoSecPs;

        public InfoVptr mInfoVptr;

        /// <summary>
        /// Set at construction, so a Refresh within one second of creating the picker does no work.
        /// </summary>
        public DateTime mTime_LastRefresh;

        public SlicePicker(Group _group)
        {
            mGroup = _group;

            mBatchCache_FolderPath = "";
            mSlicesJson_FilePath = "";
            mCombineDwg_FilePath = "";
            mMatTxt_FilePath = "";

            mInfoSec = new InfoSec();
            mInfoLtr = new InfoLtr();
            mInfoSecPs = new InfoSecPs();
            mInfoVptr = new InfoVptr();

            mTime_LastRefresh = DateTime.Now;
        }

        public void Init()
        {
            string psDataCache_FolderPath = mGroup.mPsOperator_Display.mDataCache_FolderPath;
            // Timestamp with one-second resolution, so two Init calls in the same second resolve
            // to the same folder, which the existence check then reuses.
            string nowTime = DateTime.Now.ToString("yyyyMMdd-HHmmss");
            mBatchCache_FolderPath = Path.Combine(psDataCache_FolderPath, $"{GlobalConfig.mBatchCache_FolderNamePrefix}_{nowTime}");
            if (!Directory.Exists(mBatchCache_FolderPath))
            {
                Directory.CreateDirectory(mBatchCache_FolderPath);
            }

            mSlicesJson_FilePath = Path.Combine(mBatchCache_FolderPath, GlobalConfig.mSlicesJson_FileName);
            mCombineDwg_FilePath = Path.Combine(mBatchCache_FolderPath, GlobalConfig.mCombineDwg_FileName);
            mMatTxt_FilePath = Path.Combine(mBatchCache_FolderPath, GlobalConfig.mMatTxt_FileName);

            //添加图层
            Dictionary<string, short> ltrName2Color = new Dictionary<string, short>()
            {
                [InfoLtr.mSec_LtrName] = 7,
                [InfoLtr.mSecPs_LtrName] = 7,
                [InfoLtr.mSliceRecord_LtrName] = 1
            };
            // Adds the section, preview and slice record layers with colour indexes 7, 7 and 1;
            // SliceRecord.DrawSecPromt later looks up the slice record layer by name.
            mInfoLtr.AddLtr(mGroup.mReader.mDoc, ltrName2Color);
        }

        /// <summary>
        /// 添加或重置剖面和最佳视口（没有剖面则添加，有剖面则删除该剖面，并添加新剖面）
        /// </summary>
        /// <param name="majorIndex"></param>
        public void AddOrResetSecAndVptr(int majorIndex)
        {
            Document doc = mGroup.mReader.mDoc;
            Extents3d psExt_4Loc = mGroup.mPsOperator_Display.mPsExt_4Loc;

            Point3dCollection firstSeg_Init = Support.SupportUniversal.Get_FirstSeg_Init(psExt_4Loc, majorIndex);
            Vector3d verticalDirVec = Support.SupportUniversal.Get_VerticalDirVec_Init(majorIndex);
            DirEnum eyeDirEnum = Support.SupportUniversal.Get_EyeDirEnum_Init(majorIndex);
            double thickness = Support.SupportUniversal.Get_Thickness_Init(eyeDirEnum);

            // Delegates built on the same target and method compare equal, so a fresh one here can
            // also detach the handler attached earlier.
            EventHandler sectionState_Changed = new EventHandler(Refresh);

            // No section yet: add section and viewport. Otherwise the old section is removed
            // first, detaching Refresh, and the viewport is reset rather than added again.
            if (mInfoSec.mSecId == ObjectId.Null)
            {
                mInfoSec.AddSec(doc, majorIndex, firstSeg_Init, verticalDirVec, eyeDirEnum, thickness, sectionState_Changed);
                mInfoVptr.AddVptr(doc, psExt_4Loc, majorIndex, eyeDirEnum);
            }
            else
            {
                mInfoSec.RemoveSec(doc, sectionState_Changed);
                mInfoSec.AddSec(doc, majorIndex, firstSeg_Init, verticalDirVec, eyeDirEnum, thickness, sectionState_Changed);
                mInfoVptr.ResetVptr(doc, psExt_4Loc, majorIndex, eyeDirEnum);
            }

            // A null sender makes Refresh read the section data from the document; the one-second
            // throttle can still skip this call.
            Refresh(null, null);

        }

        /// <summary>
        /// 截取器 刷新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Refresh(object sender, EventArgs e)
        {
            Document doc = mGroup.mReader.mDoc;
            Database db = doc?.Database;
            Section section = sender as Section;
            // Runs only for the DXF file or a display drawing, only while no transaction is open
            // on the database, and only once a section exists; doc is checked before db is used.
            if(doc != null 
                && (Path.GetFileName(doc.Name) == GlobalConfig.mDxf_FileName || Path.GetFileName(doc.Name).Contains(GlobalConfig.mDisplayDwg_FileNamePrefix))
                && db.TransactionManager.TopTransaction == null 
                && mInfoSec.mSecId != ObjectId.Null)
            {
                SecData secData = new SecData();
                // Data comes from the raising section only when it is this picker's own section;
                // otherwise it is read from the document.
                if (section != null && section.Id == mInfoSec.mSecId)
                {
                    secData = mInfoSec.GetSecData_BySec(mInfoSec.mMajorIndex, section);
                }
                else
                {
                    secData = mInfoSec.GetSecData_ByDoc(doc);
                }

                // A major index of -1 marks section data that could not be read, and nothing is
                // updated.
                if (secData.mMajorIndex != -1)
                {
                    DateTime dateTime_Now = DateTime.Now;
                    // With the last refresh at 0 ms, events at 400 ms are dropped, not deferred,
                    // and one at 1200 ms runs and moves the mark to 1200 ms.
                    if (dateTime_Now.Subtract(mTime_LastRefresh).TotalMilliseconds > 1000)
                    {
                        mTime_LastRefresh = dateTime_Now;
                        mInfoSecPs.AddOrUpdateSecPs(doc, secData.mMajorMin, secData.mMajorMax, secData.mMajorIndex, secData.mMinorMin, secData.mMinorMax);

                        mInfoVptr.SwitchVptrDir_Right(doc, mGroup.mPsOperator_Display.mPsExt_4Loc, secData.mMajorIndex, secData.mEyeDirEnum_SecBd);
                    }
                }
            }
        }

        /// <summary>
        /// 销毁
        /// </summary>
        /// <param name="doc"></param>
        public void Destroy(Document doc)
        {
            // A null or disposed document is skipped, leaving section, preview, viewport and
            // layers as they are.
            if (doc != null && !doc.IsDisposed)
            {
                EventHandler sectionState_Changed = new EventHandler(Refresh);

                mInfoSec.RemoveSec(doc, sectionState_Changed);
                mInfoSecPs.RemoveSecPs(doc);
                mInfoVptr.RecoverVptr(doc);
                // The same three layer names Init added.
                HashSet<string> tgtLtrNames = new HashSet<string>() { InfoLtr.mSec_LtrName, InfoLtr.mSecPs_LtrName, InfoLtr.mSliceRecord_LtrName };
                mInfoLtr.RemoveLtr(doc, tgtLtrNames);
            }

        }

        /// <summary>
        /// 打开整合数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OpenDxf(object sender, EventArgs e)
        {
            // Subscribed to the application's Idle event; it opens the combined drawing only if
            // the file exists, then detaches itself either way, so each subscription runs once.
            DocumentCollection docMng = Acap.DocumentManager;
            if (File.Exists(mCombineDwg_FilePath))
            {
                docMng.AppContextOpenDocument(mCombineDwg_FilePath);
            }
            Acap.Idle -= new EventHandler(OpenDxf);
        }
    }
}
