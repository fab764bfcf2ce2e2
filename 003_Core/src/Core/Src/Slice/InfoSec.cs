/*
 * Keeps track of one AutoCAD section plane for a slicing view by holding its object id and a
 * major-axis index, and creates, adjusts, removes and reads that plane inside locked document
 * transactions. IsSecNull is the gate for every other database method: AddSec runs only while it
 * reports true, and the update, remove and read methods run only while it reports false. AddSec
 * records mSecId and mMajorIndex, and RemoveSec resets them, so one instance never holds more than
 * one live section. The caller's refresh handler is attached to the section's Modified event by
 * AddSec, re-attached by UpdateSec_SetRefreshEvent and detached by RemoveSec.
 */
#region Using
using System;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.GraphicsInterface;

// using Encap.mEncap4Lang;
// using Core.Src.Shielding;
using Core.Src.Support;
#endregion

namespace Core.Src.Slice
{
    public class InfoSec
    {
        /// <summary>
        /// ObjectId.Null here means no section is held; AddSec sets it and RemoveSec clears it.
        /// </summary>
        public ObjectId mSecId;
        /// <summary>
        /// The value passed to AddSec is kept here, and -1 means none; GetSecData_ByDoc passes it
        /// back out unchanged.
        /// </summary>
        public int mMajorIndex;
        /// <summary>
        /// These static defaults are shared by every instance; UpdateSec_UpSetHeight adds this
        /// value to the base height to place the upper edge of the boundary.
        /// </summary>
        public static double mUd_SecDefaultThickness = 100;   // UpSec && DownSec
        public static double mLrFb_SecDefaultThickness = 500; // left/right/front/back

        //构造函数
        public InfoSec()
        {
            this.mSecId = ObjectId.Null;
            this.mMajorIndex = -1; // -1
        }
        // ver 1.4
        //是否为空 == true
        public bool IsSecNull(Document doc)
        {
            // The result stays true when doc is null, when no id is held, or when the id cannot be
            // opened as a Section, because the exception is swallowed and sec stays null.
            bool status = true;
            if((doc != null) && (mSecId != ObjectId.Null))
            {
                using(doc.LockDocument())
                {
                    Database db = doc.Database;
                    using(Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        Section sec = null;
                        try
                        {
                            sec = trans.GetObject(mSecId, OpenMode.ForWrite) as Section;
                        }
                        catch(System.Exception) { }
                        if(sec != null)
                        {
                            status = false;
                        }
                        trans.Commit();
                    }
                }
            }
            return status;
        }
        // ver 1.4
        public void AddSec(Document doc, int majorIndex, Point3dCollection firstSeg, Vector3d verticalDirVec, DirEnum eyeDirEnum, double thickness, EventHandler refreshEvent)
        {
            // Adding runs only while no live section exists, so an existing section is kept and
            // not replaced.
            if((doc != null) && IsSecNull(doc)) // only AddSec(), not ReplaceSec()
            {
                using(doc.LockDocument())
                {
                    Database db = doc.Database;
                    using(Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForWrite) as BlockTable;
                        BlockTableRecord btr = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                        LayerTable lt = trans.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
                        Vector3d eyeDirVec = SupportUniversal.ConvertEnum2Vec_Dir(eyeDirEnum);
                        // The full boundary is built from the first segment, pushed along the eye
                        // direction by the given thickness, and it must come back with exactly
                        // four points or nothing is added.
                        Point3dCollection finalUdSeg = SupportUniversal.Calc_Vertices(firstSeg, eyeDirVec, thickness);
                        if(finalUdSeg.Count == 4)
                        {
                            Section sec = new Section(firstSeg, verticalDirVec, eyeDirVec);
                            sec.State = SectionState.Boundary;
                            // The first two boundary points come from firstSeg through the
                            // constructor, and only the far pair is overwritten with the computed
                            // vertices.
                            sec.Boundary[2] = finalUdSeg[2];
                            sec.Boundary[3] = finalUdSeg[3];
                            if(sec != null)
                            {
                                // The section layer is assigned only when the layer table returns
                                // an id for the name, so otherwise the entity stays on its default
                                // layer.
                                if(lt[InfoLtr.mSec_LtrName] != ObjectId.Null)
                                {
                                    sec.LayerId = lt[InfoLtr.mSec_LtrName];
                                }
                                // The handler is attached before the entity is appended, so the
                                // first database change to the section already raises it.
                                sec.Modified += refreshEvent;
                                btr.AppendEntity(sec);
                                trans.AddNewlyCreatedDBObject(sec, true);
                            }
                            if(sec != null)
                            {
                                // The id and index are stored only on success, so a failed vertex
                                // calculation leaves the instance empty and a later AddSec can try
                                // again.
                                mSecId = sec.Id;
                                mMajorIndex = majorIndex;
                            }
                        }
                        trans.Commit();
                    }
                }
            }
        }
        // ver 1.4
        public void UpdateSec_SetRefreshEvent(Document doc, EventHandler refreshEvent)
        {
            if((doc != null) && (IsSecNull(doc) == false))
            {
                using(doc.LockDocument())
                {
                    Database db = doc.Database;
                    using(Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        Section sec = trans.GetObject(mSecId, OpenMode.ForWrite) as Section;
                        if(sec != null)
                        {
                            // 先remove eventhandler, 不然UpdateSec后会add多次
                            sec.Modified -= refreshEvent; // EventHandler
                            sec.Modified += refreshEvent;
                        }
                        trans.Commit();
                    }
                }
                // 在update后立即刷新
                refreshEvent(null, null);
            }
        }
        //ver 1.4
        // https://knowledge.autodesk.com/support/autocad/learn-explore/caas/CloudHelp/cloudhelp/2021/ENU/AutoCAD-ObjectARX/files/GUID-ECD69E26-D216-4D26-AA2E-F09F9ECA9EEC-htm.html
        public void UpdateSec_UpSetHeight(double floorZ)
        {
            // The active document is used rather than a parameter, and the height is asked for
            // before the section check, so the prompt appears even when no section exists.
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database; // the current document's database
            Editor ed = doc.Editor;
            PromptStringOptions pso = new PromptStringOptions("Input height:");
            double height = 0;
            PromptResult res = ed.GetString(pso);
            if(res != null && res.Status == PromptStatus.OK)
            {
                try
                {
                    // A cancelled prompt or text that double.Parse rejects ends the method before
                    // the database is opened, and rejected text first shows a warning box.
                    height = double.Parse(res.StringResult); // mm
                }
                catch(System.Exception)
                {
                    MessageBox.Show(Encap.mEncap4Lang.mLangInfo.mMsgBox_InvalidUpSetHeight_Text, Encap.mEncap4Lang.mLangInfo.mMsgBox_Warning);
                    return;
                }
            }
            else
            {
                return;
            }
            if((doc != null) && (IsSecNull(doc) == false))
            {
                //
                using(doc.LockDocument()) // cleanup automatically when out of using scope
                {
                    using(Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        Section sec = trans.GetObject(mSecId, OpenMode.ForWrite) as Section;
                        if(sec != null)
                        {
                            Point3d pt0 = sec.Boundary[0];
                            Point3d pt1 = sec.Boundary[1];
                            Point3d pt2 = sec.Boundary[2];
                            Point3d pt3 = sec.Boundary[3];
                            // With floorZ 3000, height 1200 and a default of 100, points 0 and 1
                            // go to Z 4300 and points 2 and 3 go to Z 4200, which makes a slab 100
                            // thick above the floor while keeping each point's X and Y.
                            sec.Boundary[0] = new Point3d(pt0.X, pt0.Y, floorZ + height + mUd_SecDefaultThickness);
                            sec.Boundary[1] = new Point3d(pt1.X, pt1.Y, floorZ + height + mUd_SecDefaultThickness);
                            sec.Boundary[2] = new Point3d(pt2.X, pt2.Y, floorZ + height);
                            sec.Boundary[3] = new Point3d(pt3.X, pt3.Y, floorZ + height);
                            // The vertical direction is reset to +Y after the boundary is moved.
                            sec.VerticalDirection = new Vector3d(0, 1, 0);
                        }
                        trans.Commit();
                    }
                }
            }
        }
        // ver 1.4
        public void RemoveSec(Document doc, EventHandler refreshEvent)
        {
            if((doc != null) && (IsSecNull(doc) == false))
            {
                using(doc.LockDocument())
                {
                    Database db = doc.Database;
                    using(Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        if(mSecId != ObjectId.Null)
                        {
                            Section sec = trans.GetObject(mSecId, OpenMode.ForWrite) as Section;
                            // Only a section on the section layer is erased; if the layer is
                            // different, the id and index are kept and IsSecNull still reports a
                            // live section.
                            if(sec != null && sec.Layer == InfoLtr.mSec_LtrName) // 只能删除本图层的对象
                            {
                                //remove eventhandler
                                sec.Modified -= refreshEvent; // eventhandler
                                sec.Erase();
                                mSecId = ObjectId.Null;
                                mMajorIndex = -1;
                            }
                        }
                        trans.Commit();
                    }
                }
            }
        }
        //获取初始红剖面数据
        public SecData GetSecData_SketchMap(Extents3d psExt_4Loc)
        {
            //获取主方向、取第一个剖面和竖直方向、计算剖面顶点(thickness)
            int majorIndex = -1;
            // Indices 0 and 1 map to 2, index 2 maps to 1, and any other value stays -1 before it
            // reaches the Init helpers.
            if(mMajorIndex == 0 || mMajorIndex == 1)
            {
                majorIndex = 2;
            }
            else if(mMajorIndex == 2)
            {
                majorIndex = 1;
            }
            //  取第一个剖面和竖直方向
            Point3dCollection firstSeg = SupportUniversal.Get_FirstSeg_Init(psExt_4Loc, majorIndex);
            DirEnum viewDir = SupportUniversal.Get_EyeDirEnum_Init(majorIndex);
            // 计算剖面顶点
            double thickness = SupportUniversal.Get_Thickness_Init(viewDir);
            // This is the same vertex calculation as in AddSec, but here the thickness comes from
            // the default for the view direction and not from the caller.
            Point3dCollection vertices = SupportUniversal.Calc_Vertices(firstSeg, viewDir, thickness);
            //返回
            SecData secData = new SecData(majorIndex, vertices, viewDir);
            return secData;
        }
        //获取红剖面数据.
        public SecData GetSecData_ByDoc(Document doc)
        { 
            //获取红剖面数据.
            SecData secData = new SecData();
            // A default-constructed SecData is returned when the document is null or no live
            // section is held.
            if((doc != null) && (IsSecNull(doc) == false))
            {
                using(doc.LockDocument())
                {
                    Database db = doc.Database;
                    using(Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        Section sec = trans.GetObject(mSecId, OpenMode.ForRead) as Section;
                        // The section is opened only for reading, and its data is copied into
                        // SecData before the transaction ends.
                        secData = GetSecData_BySec(mMajorIndex, sec);
                        trans.Commit();
                    }
                }
            }
            return secData;
        }
        public SecData GetSecData_BySec(int majorIndex, Section sec)
        {
            SecData secData = new SecData();
            // The boundary points and viewing direction are read from the section as they are now,
            // so edits made in the drawing are reflected; the majorIndex argument is passed
            // through unchanged.
            if(sec != null)
            {
                //
                Point3dCollection vertices = SupportUniversal.ConvertIList2Collec_Point(sec.Boundary);
                Vector3d eyeVec = sec.ViewingDirection;
                DirEnum viewDirEnum = SupportUniversal.ConvertVec2Enum_Dir(eyeVec);
                secData = new SecData(majorIndex, vertices, viewDirEnum);
            }
            return secData;
        }
    }
}
