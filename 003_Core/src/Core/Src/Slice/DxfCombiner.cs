/*
 * Builds and writes a combined drawing of slices. GetDxfCombiners reads each flagged slice's
 * transformed DXF file and keeps only its points. It maps them with the record's matrix, shifts
 * them by a translation derived from the slice number, and scales them. It then adds a frame
 * rectangle, a slice-number label and, for slices numbered above zero, a prompt outline, circle
 * and number placed in slice 0's coordinates. CombineDxfs2Dwg draws every combiner into a new
 * database on per-slice layers plus one shared prompt layer, then saves it as a DWG; the list of
 * combiners is the only state passed between the two calls.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Core.Src.Support;

namespace Core.Src.Slice
{
    public class DxfCombiner
    {
        /// <summary>
        /// Layer names are built as prefix, underscore and slice number, for example Slice_3;
        /// combiners without prompts use the SketchMap prefix instead.
        /// </summary>
        public static string mSlice_LtrNamePrefix = "Slice";
        public static string mSketchMap_LtrNamePrefix = "SketchMap";
        /// <summary>
        /// One layer shared by all prompt outlines, circles and numbers, created at most once per
        /// drawing.
        /// </summary>
        public static string mSecPrompt_LtrName = "SecPrompt";

        /// <summary>
        /// Guide points already mapped, translated and scaled into the combined drawing's
        /// coordinates.
        /// </summary>
        public Point3dCollection mSlicePs;
        /// <summary>
        /// Four scaled frame corners, drawn as a closed polyline.
        /// </summary>
        public Point3dCollection mSliceBd;
        public TextData mSliceText;
        /// <summary>
        /// The prompt parts are empty or null when the slice number is not above zero, and
        /// CombineDxfs2Dwg relies on that to choose the layer prefix and to skip drawing them.
        /// </summary>
        public Point3dCollection mSecPromptBd;
        public CircleData mSecPromptCircle;
        public TextData mSecPromptText;
        public DxfCombiner(Point3dCollection _slicePs, Point3dCollection _sliceBd, TextData _sliceText,
            Point3dCollection _secPromptBd, CircleData _secPromptCircle, TextData _secPromptText)
        {
            mSlicePs = _slicePs;
            mSliceBd = _sliceBd;
            mSliceText = _sliceText;
            mSecPromptBd = _secPromptBd;
            mSecPromptText = _secPromptText;
            mSecPromptCircle = _secPromptCircle;
        }

        /// <summary>
        /// Builds one combiner per record whose flag at the same index is true, so flags must be at
        /// least as long as sliceRecords. psExt_4Loc sets the frame corners and, through its
        /// diagonal, every text and circle size; scale multiplies all output coordinates.
        /// </summary>
        public static List<DxfCombiner> GetDxfCombiners(List<SliceRecord> sliceRecords, List<bool> flags, Extents3d psExt_4Loc,
            double scale)
        {
            // All sizes are fractions of the extents diagonal: for extents from (0,0,0) to
            // (30,40,0), dist is 50, so h1 is 1.25, h2 is 2.5, h3 is 1.25, h4 is 1 and h5 is 0.5
            // before scaling.
            double dist = psExt_4Loc.MaxPoint.DistanceTo(psExt_4Loc.MinPoint);
            // Holds slice 0's placement, later used to draw every other slice's prompt outline
            // where that section sits in slice 0. It stays identity and zero if no flagged record
            // has slice number 0, and the last such record wins if there are several.
            Matrix3d firstMat = Matrix3d.Identity;
            Vector3d firstVec = new Vector3d(0, 0, 0);
            for (int i = 0; i < sliceRecords.Count; i++)
            {
                if (flags[i])
                {
                    SliceRecord temp = sliceRecords[i];
                    int sliceNo = temp.mSliceNo;
                    SecData secData = temp.mSecData;
                    if (sliceNo == 0)
                    {
                        firstMat = SupportUniversal.Get_MapMat(secData.mMajorIndex, secData.mEyeDirEnum_SecBd);
                        firstVec = SupportUniversal.Get_TranslationVec(sliceNo, dist);
                    }
                }
            }
            List<DxfCombiner> dxfCombiners = new List<DxfCombiner>();
            for (int i = 0; i < sliceRecords.Count; i++)
            {
                if (flags[i])
                {
                    SliceRecord temp = sliceRecords[i];
                    int sliceNo = temp.mSliceNo;
                    SecData secData = temp.mSecData;
                    string sliceTransformDxf_FilePath = temp.mSliceTransformDxf_FilePath;
                    string sliceTransformLog_FilePath = temp.mSliceTransformLog_FilePath;
                    Point3dCollection firstSeg_SecBd = secData.mFirstSeg_SecBd;
                    DirEnum eyeDirEnum_SecBd = secData.mEyeDirEnum_SecBd;
                    double thickness_SecBd = secData.mThickness_SecBd;
                    // Each slice gets its own mapping and a translation from its number and dist,
                    // which is what spaces the slices apart in the combined drawing.
                    Matrix3d mat = SupportUniversal.Get_MapMat(secData.mMajorIndex, secData.mEyeDirEnum_SecBd);
                    Vector3d vec = SupportUniversal.Get_TranslationVec(sliceNo, dist);
                    // The rectangle code below reads entries 0 to 3, one per corner, so this list
                    // needs at least four vectors.
                    List<Vector3d> offsetVecs = SupportUniversal.Get_OffsetVecs_Minify(0);
                    double h1 = dist / 40;
                    double h2 = dist / 20;
                    double h3 = dist / 40;
                    double h4 = dist / 50;
                    double h5 = dist / 100;
                    Point3dCollection slicePs = new Point3dCollection();
                    // Opens a database with no default contents and no document, used only to read
                    // the DXF file.
                    using (Database db = new Database(false, true))
                    {
                        db.DxfIn(sliceTransformDxf_FilePath, sliceTransformLog_FilePath);
                        using (Transaction trans = db.TransactionManager.StartTransaction())
                        {
                            LayerTable? lt = trans.GetObject(db.LayerTableId, OpenMode.ForWrite) as LayerTable;
                            BlockTable? bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                            BlockTableRecord? btr = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                            // Only DBPoint entities are kept; every other entity type in model
                            // space is ignored.
                            foreach (ObjectId id in btr)
                            {
                                if (id != ObjectId.Null)
                                {
                                    DBPoint? dbPoint4Guide = trans.GetObject(id, OpenMode.ForRead) as DBPoint;
                                    if (dbPoint4Guide != null)
                                    {
                                        // The point is mapped first, then translated, then scaled
                                        // about the origin: with an identity matrix, vec
                                        // (100,0,0), scale 2 and a point (1,2,0), the result is
                                        // (202,4,0).
                                        Point3d pt = (mat * dbPoint4Guide.Position + vec) * scale;
                                        slicePs.Add(pt);
                                    }
                                }
                            }
                            trans.Commit();
                        }
                        // Forces the whole file to be read into memory before the database is
                        // disposed.
                        db.CloseInput(true);
                    }
                    // Frame corners lie at the lowest Z of the extents, ordered min-X/min-Y,
                    // max-X/min-Y, max-X/max-Y, min-X/max-Y, so the closed polyline traces the
                    // rectangle without crossing itself.
                    Point3d p1 = psExt_4Loc.MinPoint;
                    Point3d p2 = psExt_4Loc.MaxPoint;
                    Point3d p1_ = new Point3d(p1.X, p1.Y, p1.Z);
                    Point3d p2_ = new Point3d(p2.X, p1.Y, p1.Z);
                    Point3d p3_ = new Point3d(p2.X, p2.Y, p1.Z);
                    Point3d p4_ = new Point3d(p1.X, p2.Y, p1.Z);
                    // Each corner is moved with the slice, then shifted by its own negated offset
                    // vector times h2, and the whole sum is scaled.
                    Point3d pt1 = (p1_ + vec + -offsetVecs[0] * h2) * scale;
                    Point3d pt2 = (p2_ + vec + -offsetVecs[1] * h2) * scale;
                    Point3d pt3 = (p3_ + vec + -offsetVecs[2] * h2) * scale;
                    Point3d pt4 = (p4_ + vec + -offsetVecs[3] * h2) * scale;
                    Point3dCollection sliceBd = new Point3dCollection()
                    {
                        pt1,
                        pt2,
                        pt3,
                        pt4,
                    };
                    // pt2 is already scaled, so the label offset is scaled separately to stay in
                    // the same units.
                    Point3d pw1 = pt2 + offsetVecs[1] * h3 * scale;
                    var sliceText = new TextData(sliceNo.ToString(), pw1, h1 * scale, Vector3d.ZAxis);
                    Point3dCollection secPromptBd = new Point3dCollection();
                    TextData? secPromptText = null;
                    CircleData? secPromptCircle = null;
                    // Slices numbered zero or lower get no prompt, and their empty collection and
                    // null circle and text mark them as sketch maps in CombineDxfs2Dwg.
                    if (sliceNo > 0)
                    {
                        Point3dCollection vertices_SecBd = SupportUniversal.Calc_Vertices(firstSeg_SecBd, eyeDirEnum_SecBd, thickness_SecBd);
                        Extents3d ext = new Extents3d();
                        for (int i1 = 0; i1 < vertices_SecBd.Count; i1++)
                        {
                            // Uses slice 0's matrix and translation rather than this slice's, so
                            // the outline marks where this section lies on the slice 0 drawing.
                            Point3d pt = (firstMat * vertices_SecBd[i1] + firstVec) * scale;
                            secPromptBd.Add(pt);
                            // Seeding the extents with the first point keeps the
                            // default-constructed extents from adding a stray corner; adding that
                            // same point again changes nothing.
                            if (i1 == 0) ext = new Extents3d(pt, pt);
                            ext.AddPoint(pt);
                        }

                        // The circle and the number both sit at the upper corner of the outline's
                        // bounding box.
                        secPromptCircle = new CircleData(ext.MaxPoint, h4 * scale, Vector3d.ZAxis);
                        secPromptText = new TextData(sliceNo.ToString(), ext.MaxPoint, h5 * scale, Vector3d.ZAxis);
                    }

                    DxfCombiner dxfCombiner = new DxfCombiner(slicePs, sliceBd, sliceText, secPromptBd, secPromptCircle, secPromptText);
                    dxfCombiners.Add(dxfCombiner);
                }
            }

            return dxfCombiners;
        }

        /// <summary>
        /// Writes every combiner into a new drawing and saves it. It returns false only when SaveAs
        /// throws; failures before saving propagate to the caller.
        /// </summary>
        public static bool CombineDxfs2Dwg(List<DxfCombiner> dxfCombiners, string combineDwg_FilePath)
        {
            // Creates a database with its default tables, so layer 0 exists for entities whose own
            // layer could not be added.
            using (Database db = new Database(true, false))
            {
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    LayerTable? lt = trans.GetObject(db.LayerTableId, OpenMode.ForWrite) as LayerTable;
                    BlockTable? bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord? btr = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                    // The prompt layer is created before the loop even when no combiner has
                    // prompts. If adding it fails, the error is swallowed and the prompt entities
                    // keep their default layer.
                    if (!lt.Has(mSecPrompt_LtrName))
                    {
                        LayerTableRecord ltr = new LayerTableRecord();
                        ltr.Name = mSecPrompt_LtrName;
                        ltr.Color = Color.FromColorIndex(ColorMethod.ByAci, 1);
                        try
                        {
                            lt.Add(ltr);
                            trans.AddNewlyCreatedDBObject(ltr, true);
                        }
                        catch (System.Exception)
                        {
                        }
                    }

                    for (int i = 0; i < dxfCombiners.Count; i++)
                    {
                        DxfCombiner dxfCombiner = dxfCombiners[i];
                        string ltrName_SlicePrefix = mSlice_LtrNamePrefix;
                        // SketchMap is chosen only when all three prompt parts are empty or null,
                        // which GetDxfCombiners produces for slice numbers not above zero.
                        if (dxfCombiner.mSecPromptBd.Count == 0 && dxfCombiner.mSecPromptCircle == null && dxfCombiner.mSecPromptText == null)
                        {
                            ltrName_SlicePrefix = mSketchMap_LtrNamePrefix;
                        }
                        string ltrName = $"{ltrName_SlicePrefix}_{dxfCombiner.mSliceText.mContent}";
                        // Combiners with the same prefix and slice number share one layer, because
                        // an existing layer is reused.
                        if (!lt.Has(ltrName))
                        {
                            LayerTableRecord ltr = new LayerTableRecord();
                            ltr.Name = ltrName;
                            ltr.Color = Color.FromColorIndex(ColorMethod.ByAci, 7);
                            try
                            {
                                lt.Add(ltr);
                                trans.AddNewlyCreatedDBObject(ltr, true);
                            }
                            catch (System.Exception)
                            {
                            }
                        }

                        for (int j = 0; j < dxfCombiner.mSlicePs.Count; j++)
                        {
                            DBPoint dBPoint4Guide = new DBPoint(dxfCombiner.mSlicePs[j]);
                            // Checking again covers the case where adding the layer failed
                            // silently above.
                            if (lt.Has(ltrName))
                            {
                                dBPoint4Guide.LayerId = lt[ltrName];
                            }

                            // Colour index 256 is ByLayer, so each entity takes the colour of the
                            // layer it is placed on.
                            dBPoint4Guide.Color = Color.FromColorIndex(ColorMethod.ByAci, 256);
                            btr.AppendEntity(dBPoint4Guide);
                            trans.AddNewlyCreatedDBObject(dBPoint4Guide, true);
                        }

                        Polyline3d sliceBdPoly = new Polyline3d(Poly3dType.SimplePoly, dxfCombiner.mSliceBd, true);
                        if (lt.Has(ltrName))
                        {
                            sliceBdPoly.LayerId = lt[ltrName];
                        }

                        sliceBdPoly.Color = Color.FromColorIndex(ColorMethod.ByAci, 256);
                        btr.AppendEntity(sliceBdPoly);
                        trans.AddNewlyCreatedDBObject(sliceBdPoly, true);
                        DBText sliceText = new DBText();
                        sliceText.Position = dxfCombiner.mSliceText.mLoc;
                        sliceText.TextString = dxfCombiner.mSliceText.mContent;
                        sliceText.Height = dxfCombiner.mSliceText.mHeight;
                        sliceText.Normal = dxfCombiner.mSliceText.mNormal;
                        if (lt.Has(ltrName))
                        {
                            sliceText.LayerId = lt[ltrName];
                        }

                        sliceText.Color = Color.FromColorIndex(ColorMethod.ByAci, 256);
                        btr.AppendEntity(sliceText);
                        trans.AddNewlyCreatedDBObject(sliceText, true);
                        // Prompts are drawn only when all three parts exist, so a combiner with
                        // only some of them gets neither the SketchMap prefix nor any prompt
                        // entities.
                        if (dxfCombiner.mSecPromptBd.Count != 0 && dxfCombiner.mSecPromptCircle != null && dxfCombiner.mSecPromptText != null)
                        {
                            Polyline3d secPromptPoly = new Polyline3d(Poly3dType.SimplePoly, dxfCombiner.mSecPromptBd, true);
                            if (lt.Has(mSecPrompt_LtrName))
                            {
                                secPromptPoly.LayerId = lt[mSecPrompt_LtrName];
                            }

                            secPromptPoly.Color = Color.FromColorIndex(ColorMethod.ByAci, 256);
                            btr.AppendEntity(secPromptPoly);
                            trans.AddNewlyCreatedDBObject(secPromptPoly, true);
                            Circle circle = new Circle(dxfCombiner.mSecPromptCircle.mCenter,
                                dxfCombiner.mSecPromptCircle.mNormal, dxfCombiner.mSecPromptCircle.mRadius);
                            if (lt.Has(mSecPrompt_LtrName))
                            {
                                circle.LayerId = lt[mSecPrompt_LtrName];
                            }

                            circle.Color = Color.FromColorIndex(ColorMethod.ByAci, 256);
                            btr.AppendEntity(circle);
                            trans.AddNewlyCreatedDBObject(circle, true);
                            DBText secPromptText = new DBText();
                            secPromptText.Position = dxfCombiner.mSecPromptText.mLoc;
                            secPromptText.TextString = dxfCombiner.mSecPromptText.mContent;
                            secPromptText.Height = dxfCombiner.mSecPromptText.mHeight;
                            secPromptText.Normal = dxfCombiner.mSecPromptText.mNormal;
                            if (lt.Has(mSecPrompt_LtrName))
                            {
                                secPromptText.LayerId = lt[mSecPrompt_LtrName];
                            }

                            secPromptText.Color = Color.FromColorIndex(ColorMethod.ByAci, 256);
                            btr.AppendEntity(secPromptText);
                            trans.AddNewlyCreatedDBObject(secPromptText, true);
                        }
                    }

                    // Commits so the new layers and entities are kept in the database before it is
                    // saved.
                    trans.Commit();
                }

                // A save error is reported as false instead of an exception.
                try
                {
                    db.SaveAs(combineDwg_FilePath, DwgVersion.Current);
                }
                catch (System.Exception)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
