/*
 * Each record holds one captured slice: its number, its section data and the cache paths derived
 * from a batch folder. Number 0 is the sketch map and positive numbers are numbered slices, each
 * given a folder named from its own prefix and number. Static helpers count numbered records, add
 * a record to a list while refusing duplicate sections, and write or read a list as JSON.
 * DrawSecPromt draws a marker for the record in model space on the slice record layer: a shrunk
 * outline, a circle and the slice number. RemoveSecPromt erases those marker entities.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Core.Src.Comm;
using Core.Src.Support;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Core.Src.Slice
{
    /// <summary>
    /// 截图记录
    /// </summary>
    public class SliceRecord
    {
        /// <summary>
        /// 0 marks the sketch map; positive values mark numbered slices.
        /// </summary>
        public int mSliceNo;
        public SecData mSecData;
        //本地存储地址
        public string mSliceCache_FolderPath;
        public string mSliceTransformDxf_FilePath;
        public string mSliceOriginalDxf_FilePath;
        public string mSliceTransformLog_FilePath;
        public string mWallTxt_FilePath;
        public SliceRecord(int _sliceNo, SecData _secData, string _batchCache_FolderPath)
        {
            mSliceNo = _sliceNo;
            mSecData = _secData;

            // A negative number leaves the folder path null, so the Path.Combine calls below throw
            // ArgumentNullException.
            if (mSliceNo == 0)
            {
                // Number 0 gives a folder named from the sketch map prefix followed by "_0" inside
                // the batch folder.
                mSliceCache_FolderPath = Path.Combine(_batchCache_FolderPath, $"{GlobalConfig.mSketchMapCache_FolderNamePrefix}_{mSliceNo}");
            }
            else if (mSliceNo > 0)
            {
                // Number 3 gives a folder named from the slice prefix followed by "_3".
                mSliceCache_FolderPath = Path.Combine(_batchCache_FolderPath, $"{GlobalConfig.mSliceCache_FolderNamePrefix}_{mSliceNo}");
            }

            mSliceTransformDxf_FilePath = Path.Combine(mSliceCache_FolderPath, GlobalConfig.mSliceTransformDxf_FileName);
            mSliceOriginalDxf_FilePath = Path.Combine(mSliceCache_FolderPath, GlobalConfig.mSliceOriginalDxf_FileName);
            mSliceTransformLog_FilePath = Path.Combine(mSliceCache_FolderPath, GlobalConfig.mSliceTransformLog_FileName);
            mWallTxt_FilePath = Path.Combine(mSliceCache_FolderPath, GlobalConfig.mWallTxt_FileName);
        }

        /// <summary>
        /// 计算单元号
        /// </summary>
        /// <param name="sliceRecords"></param>
        /// <returns></returns>
        public static int CalcSliceNo(List<SliceRecord> sliceRecords)
        {
            // Counts records whose number is not 0; numbers {0, 1, 2} give 2. An empty list gives
            // 0.
            int no = 0;
            for (int i = 0; i < sliceRecords.Count; i++)
            {
                if (sliceRecords[i].mSliceNo != 0)
                {
                    no++;
                }
            }

            return no;
        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="sliceRecords"></param>
        /// <param name="sliceRecord2Add"></param>
        /// <returns></returns>
        public static bool Add(List<SliceRecord> sliceRecords, SliceRecord sliceRecord2Add)
        {
            // Finds the first record whose section data compares equal under ==.
            int existIndex = -1;
            for (int i = 0; i < sliceRecords.Count; i++)
            {
                if (sliceRecords[i].mSecData == sliceRecord2Add.mSecData)
                {
                    existIndex = i;
                    break;
                }
            }
            bool canAdd = false;
            if (existIndex == -1)
            {
                // Only a list with no match gets the new record appended.
                sliceRecords.Add(sliceRecord2Add);
                canAdd = true;
            }
            else
            {
                //是速写图，则允许添加
                if (sliceRecords[existIndex].mSliceNo == 0)
                {
                    canAdd = true;
                }
                else //不是速写图，则提示
                {
                    canAdd = false;
                    // A match on a numbered slice shows a warning with "$0" replaced by that
                    // slice's number, for example 2, and returns false.
                    MessageBox.Show(Encap.mEncap4Lang.mLangInfo.mMsgBox_ExistSlice_Text.Replace("$0", sliceRecords[existIndex].mSliceNo.ToString()), Encap.mEncap4Lang.mLangInfo.mMsgBox_Warning);
                }
            }

            return canAdd;
        }


        /// <summary>
        /// 标记剖面
        /// </summary>
        /// <param name="doc"></param>
        public void DrawSecPromt(Document doc, double psDiagLen)
        {
            // A null document draws nothing.
            if (doc != null)
            {
                using (DocumentLock acLckDoc = doc.LockDocument())
                {
                    Database db = doc.Database;
                    using (Transaction acTrans = db.TransactionManager.StartTransaction())
                    {
                        BlockTable acBlkTbl;
                        acBlkTbl = acTrans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;

                        BlockTableRecord acBlkTblRcd;
                        acBlkTblRcd = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                        LayerTable acLtrTbl;
                        acLtrTbl = acTrans.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;

                        // Sizes scale with the diagonal: a diagonal of 1000 gives a shrink size of
                        // 10, circle radius 20 and text height 10.
                        double tgtSize = psDiagLen / 100;
                        double sphereRadius = psDiagLen / 50;
                        double textHeight = psDiagLen / 100;

                        int sliceNo = mSliceNo;
                        int majorIndex = mSecData.mMajorIndex;
                        Point3dCollection firstSeg_SecBd = mSecData.mFirstSeg_SecBd;
                        DirEnum eyeDirEnum_SecBd = mSecData.mEyeDirEnum_SecBd;
                        double thickness_SecBd = mSecData.mThickness_SecBd;

                        // Builds the section box corners from the first segment, eye direction and
                        // thickness, then shrinks them by the target size for the marker.
                        Point3dCollection vertices_Offset =
                            SupportUniversal.Calc_Vertices(firstSeg_SecBd, eyeDirEnum_SecBd, thickness_SecBd);

                        Point3dCollection vertices_Minified =
                            SupportUniversal.Get_OffsetVertices_Minify_SecPrompt(vertices_Offset, majorIndex, tgtSize);

                        Extents3d extents = new Extents3d();
                        for (int i = 0; i < vertices_Minified.Count; i++)
                        {
                            // Seeding with the first vertex keeps the default value's points out
                            // of the box; with no vertices the extents stay at their default.
                            if (i == 0) extents = new Extents3d(vertices_Minified[i], vertices_Minified[i]);
                            extents.AddPoint(vertices_Minified[i]);
                        }

                        Vector3d normalVec = SupportUniversal.Get_NormalVec_SecPromt(majorIndex);

                        // A closed simple 3D polyline through the shrunk corners.
                        Polyline3d acPly3dFmt = new Polyline3d(Poly3dType.SimplePoly, vertices_Minified, true);
                        // The slice record layer must already exist in the layer table; colour
                        // index 256 makes the entity take its layer's colour.
                        acPly3dFmt.LayerId = acLtrTbl[InfoLtr.mSliceRecord_LtrName];
                        acPly3dFmt.ColorIndex = 256;
                        acBlkTblRcd.AppendEntity(acPly3dFmt);
                        acTrans.AddNewlyCreatedDBObject(acPly3dFmt, true);

                        // The circle sits at the maximum corner of the outline's extents and is
                        // then turned to the normal derived from the major index.
                        Circle circle = new Circle(extents.MaxPoint, Vector3d.ZAxis, sphereRadius);
                        circle.LayerId = acLtrTbl[InfoLtr.mSliceRecord_LtrName];
                        circle.ColorIndex = 256;
                        circle.Normal = normalVec;//设置标记圆的法向量
                        acBlkTblRcd.AppendEntity(circle);
                        acTrans.AddNewlyCreatedDBObject(circle, true);

                        // The text shows the slice number at the same corner, in the same plane as
                        // the circle.
                        DBText text = new DBText();
                        text.LayerId = acLtrTbl[InfoLtr.mSliceRecord_LtrName];
                        text.ColorIndex = 256;
                        text.TextString = sliceNo.ToString();
                        text.Height = textHeight;
                        text.Normal = normalVec;//使文字法向量与标记圆法向量一致
                        text.Position = extents.MaxPoint;
                        acBlkTblRcd.AppendEntity(text);
                        acTrans.AddNewlyCreatedDBObject(text, true);

                        // Without the commit the appended entities are discarded when the
                        // transaction is disposed.
                        acTrans.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// 清除剖面标记
        /// </summary>
        /// <param name="doc"></param>
        public void RemoveSecPromt(Document doc)
        {
            if (doc != null)
            {
                using (DocumentLock acLckDoc = doc.LockDocument())
                {
                    Database db = doc.Database;
                    using (Transaction acTrans = db.TransactionManager.StartTransaction())
                    {
                        BlockTable acBlkTbl;
                        acBlkTbl = acTrans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;

                        BlockTableRecord acBlkTblRcd;
                        acBlkTblRcd = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                        LayerTable acLtrTbl;
                        acLtrTbl = acTrans.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;

                        // Erases every 3D polyline, circle and text on the slice record layer in
                        // model space, so markers of all records go, not just this one's; other
                        // entity types on that layer stay.
                        foreach (ObjectId acObjId in acBlkTblRcd)
                        {
                            if (acObjId != ObjectId.Null)
                            {
                                Entity ent = acTrans.GetObject(acObjId, OpenMode.ForRead) as Entity;
                                if (ent != null && ent.Layer == InfoLtr.mSliceRecord_LtrName)
                                {
                                    Polyline3d poly = ent as Polyline3d;
                                    Circle circle = ent as Circle;
                                    DBText text = ent as DBText;
                                    if (poly != null || circle != null || text != null)
                                    {
                                        // Entities are opened for read and upgraded only when they
                                        // are to be erased.
                                        ent.UpgradeOpen();
                                        ent.Erase();
                                    }
                                }
                            }
                        }

                        acTrans.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// 记录Slice成.json文件，供下次截图使用
        /// </summary>
        /// <param name="sliceRecords"></param>
        /// <param name="psExt_4Loc"></param>
        public static void Write2Json_Slice(List<SliceRecord> sliceRecords, List<bool> flags, Extents3d psExt_4Loc, string slicesJson_FilePath)
        {
            // flags runs parallel to sliceRecords and needs at least as many entries; only flagged
            // records are written, and the file is overwritten.
            JArray jArrSlices = new JArray();
            for (int i = 0; i < sliceRecords.Count; i++)
            {
                if (flags[i])
                {
                    SliceRecord sliceRecord = sliceRecords[i];
                    int sliceNo = sliceRecord.mSliceNo;
                    SecData secData = sliceRecord.mSecData;
                    string cache_FolderPath = sliceRecord.mSliceCache_FolderPath;

                    JObject jObjSlice = new JObject();
                    jObjSlice["SliceNo"] = sliceNo;
                    jObjSlice["SliceCache_FolderPath"] = cache_FolderPath;
                    jObjSlice["MajorIndex"] = secData.mMajorIndex;
                    // The eye direction is stored by its enum name; the first segment and
                    // thickness are not stored.
                    jObjSlice["DirEnum"] = secData.mEyeDirEnum_SecBd.ToString();
                    jObjSlice["MajorMin"] = secData.mMajorMin;
                    jObjSlice["MajorMax"] = secData.mMajorMax;
                    jObjSlice["MinorMin"] = secData.mMinorMin;
                    jObjSlice["MinorMax"] = secData.mMinorMax;

                    jArrSlices.Add(jObjSlice);
                }
            }
            JObject jObjRoot = new JObject();
            jObjRoot["Slices"] = jArrSlices;

            // Extents from (0,0,0) to (30,40,0) give a stored diagonal of 50, which DrawSecPromt
            // takes to size markers.
            double psDiagLen = psExt_4Loc.MaxPoint.DistanceTo(psExt_4Loc.MinPoint);
            jObjRoot["PsDiagLen"] = psDiagLen;

            string jsonStr = jObjRoot.ToString();
            File.WriteAllText(slicesJson_FilePath, jsonStr);
        }

        /// <summary>
        /// 从.json文件中读取Slice
        /// </summary>
        /// <returns></returns>
        public static (double, List<SliceRecord>) ReadFromJson_Slice(String slicesJson_FilePath)
        {
            string jsonStr = File.ReadAllText(slicesJson_FilePath);
            JObject jObjRoot = JObject.Parse(jsonStr);

            double psDiagLen = double.Parse(jObjRoot["PsDiagLen"].ToString());

            JArray jArrSlices = jObjRoot["Slices"] as JArray;
            List<SliceRecord> sliceRecords = new List<SliceRecord>();
            for (int i = 0; i < jArrSlices.Count; i++)
            {
                JObject jObjSlice = jArrSlices[i] as JObject;

                int sliceNo = int.Parse(jObjSlice["SliceNo"].ToString());
                string cache_FolderPath = jObjSlice["SliceCache_FolderPath"].ToString();
                int majorIndex = int.Parse(jObjSlice["MajorIndex"].ToString());
                DirEnum eyeDirEnum = SupportUniversal.ConvertStr2Enum_Dir(jObjSlice["DirEnum"].ToString());
                double majorMin = double.Parse(jObjSlice["MajorMin"].ToString());
                double majorMax = double.Parse(jObjSlice["MajorMax"].ToString());
                double minorMin = double.Parse(jObjSlice["MinorMin"].ToString());
                double minorMax = double.Parse(jObjSlice["MinorMax"].ToString());
                // The first segment and thickness were not written, so restored records get an
                // empty collection and NaN.
                SecData secData = new SecData(majorIndex, new Point3dCollection(), eyeDirEnum, double.NaN, majorMin, majorMax, minorMin, minorMax);

                // The constructor receives the parent of the stored folder and rebuilds the folder
                // name from the prefix and number, so the stored folder name itself is not used.
                SliceRecord sliceRecord = new SliceRecord(sliceNo, secData, Path.GetDirectoryName(cache_FolderPath));
                sliceRecords.Add(sliceRecord);
            }

            return (psDiagLen, sliceRecords);
        }
    }
}
