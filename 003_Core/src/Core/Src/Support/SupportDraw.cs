/*
 * Static AutoCAD helpers that create, move and remove model-space content for the surrounding
 * program: hatches, 3D polylines, per-segment quarter-circle blocks, point clouds and aligned
 * dimensions around polygon outlines. Every public method locks the document, opens one
 * transaction, works on model space and commits at the end, so each call is a single undoable
 * change. The drawing methods create a named layer when it is missing and give new entities colour
 * ByLayer, so the layer colour decides how they look. The point methods find points by type, skip
 * those on an excluded layer, and report the extents of the points they touched, which callers can
 * use for later transforms or view setup.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Core.Src.Auto;
using Core.Src.Input;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;


namespace Core.Src.Support
{
    /// <summary>
    /// Only static members; there is no instance state, and the shared fields name the styles and
    /// block that the dimension code looks up as templates.
    /// </summary>
    public class SupportDraw
    {
        /// <summary>
        /// Name of the text style cloned when the requested text style does not exist yet.
        /// </summary>
        public static string mStandard_TstrName = "Standard";
        /// <summary>
        /// First-choice dimension style cloned by AddDstr when the requested dimension style is
        /// missing.
        /// </summary>
        public static string mStandard_DstrName = "Standard";
        /// <summary>
        /// Fallback dimension style cloned only when the first-choice style is absent from the
        /// drawing.
        /// </summary>
        public static string mISO25_DstrName = "ISO-25";
        /// <summary>
        /// Block used for both dimension arrowheads when the drawing already contains it; otherwise
        /// the cloned style keeps its own arrows.
        /// </summary>
        public static string mOblique_BtrName = "_Oblique";

        #region Remove Entity

        /// <summary>
        /// Erases every model-space entity whose layer name is in ltrNames, except DBPoint objects,
        /// which survive even on those layers.
        /// </summary>
        public static void RemoveEntities(Document doc, HashSet<string> ltrNames)
        {
            // With a null document or an empty name set the call does nothing and opens no
            // transaction.
            if (doc != null && ltrNames.Count > 0)
            {
                // The lock is needed because the document may be changed from outside a command
                // context, for example from a modeless UI.
                using (doc.LockDocument())
                {
                    Database db = doc.Database;
                    using (Transaction transaction = db.TransactionManager.StartTransaction())
                    {
                        BlockTable blockTable = transaction.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                        // Model space is opened for write because entities inside it are erased
                        // while it is being enumerated.
                        BlockTableRecord modelSpace = transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                        //
                        foreach (ObjectId objectId in modelSpace)
                        {
                            //判定非空
                            if (objectId != ObjectId.Null)
                            {
                                //标注、线、多段线、平行四边形、图案、块参照、块定义等等实体对象，都继承自Entity类
                                var entity = transaction.GetObject(objectId, OpenMode.ForWrite) as Entity;
                                // A non-null point here means the entity is kept, so points on a
                                // listed layer stay in the drawing.
                                var point = entity as DBPoint;

                                //
                                if (entity != null && point == null)
                                {
                                    // Layer matching is done on the name string, so the names in
                                    // the set must match the layer names exactly as stored.
                                    if (ltrNames.Contains(entity.Layer))
                                    {
                                        entity.Erase();
                                    }
                                }
                            }
                        }
                        //
                        transaction.Commit();
                    }
                }
            }
        }

        #endregion

        #region Draw Hatch

        /// <summary>
        /// Adds one ANSI31 hatch per vertex list, treating each list as a closed straight-edged
        /// boundary in the XY plane; the Z values are dropped.
        /// </summary>
        public static void DrawHatches(Document doc, List<Point3dCollection> vertices_Hatches, string ltrName, int ltrColor)
        {
            // A null document or an empty list makes the call a no-op.
            if (doc != null && vertices_Hatches.Count > 0)
            {
                using (doc.LockDocument())
                {
                    Database db = doc.Database;
                    using (Transaction transaction = db.TransactionManager.StartTransaction())
                    {
                        //打开块表-块表记录-可写
                        BlockTable blockTable = transaction.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                        BlockTableRecord blockTableRecord = transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                        //
                        LayerTable layerTable = transaction.GetObject(db.LayerTableId, OpenMode.ForWrite) as LayerTable;
                        // The layer is created only when missing; an existing layer keeps its
                        // current colour and is not changed.
                        if (!layerTable.Has(ltrName))
                        {
                            LayerTableRecord ltr = new LayerTableRecord();
                            //
                            ltr.Name = ltrName;
                            // ltrColor is cast to short and used as an AutoCAD Color Index, for
                            // example 1 for red or 7 for white/black.
                            ltr.Color = Color.FromColorIndex(ColorMethod.ByAci, (short)ltrColor);
                            //
                            try
                            {
                                // A failing add is swallowed, so the method carries on; the later
                                // Has check then leaves hatches on the current layer instead.
                                layerTable.Add(ltr);
                                transaction.AddNewlyCreatedDBObject(ltr, true);
                            }
                            catch (Exception)
                            {
                                //
                            }
                        }
                        //
                        for (int i = 0; i < vertices_Hatches.Count; i++)
                        {
                            // The boundary is a 2D point list with one bulge per vertex, and a
                            // bulge of 0 means each edge is a straight line.
                            Point2dCollection vertexs = new Point2dCollection();
                            DoubleCollection vertexs_Bulges = new DoubleCollection();
                            for (int j = 0; j < vertices_Hatches[i].Count; j++)
                            {
                                vertexs.Add(new Point2d(vertices_Hatches[i][j].X, vertices_Hatches[i][j].Y));
                                vertexs_Bulges.Add(0);
                            }
                            // The first vertex is repeated to close the loop, so a square of 4
                            // corners becomes 5 points with 5 zero bulges.
                            vertexs.Add(vertexs[0]);
                            vertexs_Bulges.Add(0);
                            //图案边界
                            Hatch hatch = new Hatch();
                            // The External loop type marks this boundary as the outer edge of the
                            // hatch area.
                            hatch.AppendLoop(HatchLoopTypes.External, vertexs, vertexs_Bulges);
                            // The pattern is set after the loop is appended and before
                            // EvaluateHatch, which computes the hatch lines from both.
                            hatch.SetHatchPattern(HatchPatternType.PreDefined, "ANSI31");
                            hatch.PatternScale = 10;
                            //计算
                            hatch.EvaluateHatch(false);
                            //手动加图层，0不加
                            if (layerTable.Has(ltrName))
                            {
                                // Assigned only when the layer exists, so a failed layer creation
                                // does not throw here.
                                hatch.LayerId = layerTable[ltrName];
                            }
                            // ColorIndex 256 is ByLayer, so the hatch takes the layer colour set
                            // above.
                            hatch.ColorIndex = 256;//ByLayer
                            //添加到块表记录中去
                            blockTableRecord.AppendEntity(hatch);
                            transaction.AddNewlyCreatedDBObject(hatch, true);
                        }
                        transaction.Commit();
                    }
                }
            }
        }

        #endregion

        #region Draw Block Ref-Line

        /// <summary>
        /// For each two-point segment, builds or refills a block named "prefix_index" with a
        /// quarter arc and a radius line, then inserts a reference to it in model space.
        /// </summary>
        public static void DrawBlocks(Document doc, List<Point3dCollection> vertices_LineSegs, string ltrName, int ltrColor, string btrNamePrefix)
        {
            // A null document or an empty segment list makes the call a no-op.
            if (doc != null && vertices_LineSegs.Count > 0)
            {
                using (doc.LockDocument())
                {
                    Database db = doc.Database;
                    using (Transaction transaction = db.TransactionManager.StartTransaction())
                    {
                        //打开块表-块表记录-可写
                        BlockTable blockTable = transaction.GetObject(db.BlockTableId, OpenMode.ForWrite) as BlockTable;
                        // The block table itself is opened for write a few lines above, because
                        // new block definitions may be added to it.
                        BlockTableRecord blockTableRecord = transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                        //
                        LayerTable layerTable = transaction.GetObject(db.LayerTableId, OpenMode.ForWrite) as LayerTable;
                        if (!layerTable.Has(ltrName))
                        {
                            LayerTableRecord ltr = new LayerTableRecord();
                            //
                            ltr.Name = ltrName;
                            ltr.Color = Color.FromColorIndex(ColorMethod.ByAci, (short)ltrColor);
                            // These layers also get a 0.35 mm line weight, unlike the hatch layer.
                            ltr.LineWeight = LineWeight.LineWeight035;
                            //
                            try
                            {
                                layerTable.Add(ltr);
                                transaction.AddNewlyCreatedDBObject(ltr, true);
                            }
                            catch (Exception)
                            {
                                //
                            }
                        }
                        //
                        for (int i = 0; i < vertices_LineSegs.Count; i++)
                        {
                            // Entries without exactly two points are skipped, but i still
                            // advances, so block names follow the position in the input list, e.g.
                            // the third entry gives "prefix_2".
                            if (vertices_LineSegs[i].Count == 2)
                            {
                                // Example: prefix "Seg" and i = 4 gives the block name "Seg_4".
                                string btrName_CurSeg = string.Format("{0}_{1}", btrNamePrefix, i);
                                BlockTableRecord btr = null;
                                //
                                if (!blockTable.Has(btrName_CurSeg))
                                {
                                    // A new definition has no entities yet; its Origin is the
                                    // default, which is what the reference below is placed at.
                                    btr = new BlockTableRecord();
                                    btr.Name = btrName_CurSeg;
                                    try
                                    {
                                        blockTable.Add(btr);
                                        transaction.AddNewlyCreatedDBObject(btr, true);
                                    }
                                    catch (Exception)
                                    {
                                        //
                                    }
                                }
                                else
                                {
                                    // An existing definition is reused: all of its entities are
                                    // erased first so the new arc and line replace the old
                                    // geometry.
                                    btr = transaction.GetObject(blockTable[btrName_CurSeg], OpenMode.ForWrite) as BlockTableRecord;
                                    // Erasing inside the foreach works because the entities are
                                    // only flagged as erased, not removed from the record being
                                    // enumerated.
                                    foreach (ObjectId entId in btr) transaction.GetObject(entId, OpenMode.ForWrite).Erase();
                                }
                                //
                                Point3d startPoint = vertices_LineSegs[i][0];
                                Point3d endPoint = vertices_LineSegs[i][1];
                                //
                                Vector3d vector = endPoint - startPoint;
                                // Z cross vector turns the segment direction 90° counterclockwise
                                // in the XY plane: a segment along +X gives a normal along +Y.
                                Vector3d normalOrg = Vector3d.ZAxis.CrossProduct(vector);
                                // The normal is scaled to unit length so GetArcSector can multiply
                                // it by the radius.
                                Vector3d normal = normalOrg.GetNormal();
                                //
                                var tuple_Res = GetArcSector(startPoint, endPoint, normal);
                                // The arc is centred on the segment start with the segment length
                                // as radius, so it sweeps from the segment end to the rotated
                                // point.
                                Arc arc = tuple_Res.arc;
                                Line line_Normal = tuple_Res.line_Normal;
                                //
                                if (layerTable.Has(ltrName))
                                {
                                    // Both entities go on the named layer only when it exists;
                                    // otherwise they keep the default layer.
                                    arc.LayerId = layerTable[ltrName];
                                    line_Normal.LayerId = layerTable[ltrName];
                                }
                                //
                                arc.ColorIndex = 256;//ByLayer
                                line_Normal.ColorIndex = 256;//ByLayer
                                //
                                btr.AppendEntity(arc);
                                transaction.AddNewlyCreatedDBObject(arc, true);
                                btr.AppendEntity(line_Normal);
                                transaction.AddNewlyCreatedDBObject(line_Normal, true);
                                //
                                BlockReference br = new BlockReference(btr.Origin, btr.Id);
                                if (layerTable.Has(ltrName))
                                {
                                    br.LayerId = layerTable[ltrName];
                                }
                                br.ColorIndex = 256;//ByLayer
                                // The reference goes into model space while the arc and line go
                                // into the block definition; only the reference is visible on its
                                // own.
                                blockTableRecord.AppendEntity(br);
                                transaction.AddNewlyCreatedDBObject(br, true);
                            }
                        }
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Builds, around center, a radius line to mainP, a second line of the same length along
        /// normalVec, and a 90° counterclockwise arc starting at mainP's direction.
        /// </summary>
        public static (Arc arc, Line line_Vector, Line line_Normal) GetArcSector(Point3d center, Point3d mainP, Vector3d normalVec)
        {
            // The radius is the distance from center to mainP; no check is made for zero length.
            Vector3d vec_Vector = mainP - center;
            double arcRad = vec_Vector.Length;
            // The second line ends at the same radius along normalVec; when normalVec is the CCW
            // perpendicular, as in DrawBlocks, this point is the arc's end point.
            Point3d subMainP = center + arcRad * normalVec;
            // GetAngleTo returns an unsigned angle between 0 and π, so the sign of Y below is used
            // to give the full 0 to 2π range.
            double startAngle = vec_Vector.GetAngleTo(Vector3d.XAxis);
            // Example: vector (0,-1) gives π/2 from GetAngleTo, and because Y < 0 the start angle
            // becomes 3π/2, so it points straight down.
            if (vec_Vector.Y < 0)
            {
                startAngle = 2 * Math.PI - startAngle;
            }
            // A quarter turn is added; the arc runs counterclockwise, so with start 3π/2 the end
            // is 2π, pointing along +X.
            double endAngle = startAngle + Math.PI / 2;
            //
            Line line_Vector = new Line(center, mainP);
            Line line_Normal = new Line(center, subMainP);
            // The arc is drawn in the XY plane (normal Z) at the centre's Z, whatever Z the input
            // points have.
            Arc arc = new Arc(center, Vector3d.ZAxis, arcRad, startAngle, endAngle);
            return (arc, line_Vector, line_Normal);
        }

        #endregion

        #region Draw POLY

        /// <summary>
        /// Adds one open, simple 3D polyline per vertex list, keeping the Z values of each point.
        /// </summary>
        public static void DrawPolys(Document doc, List<Point3dCollection> vertices_Polys, string ltrName, int ltrColor)
        {
            if (doc != null && vertices_Polys.Count > 0)
            {
                using (doc.LockDocument())
                {
                    Database db = doc.Database;
                    using (Transaction transaction = db.TransactionManager.StartTransaction())
                    {
                        //打开块表-块表记录-可写
                        BlockTable blockTable = transaction.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                        BlockTableRecord blockTableRecord = transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                        //
                        LayerTable layerTable = transaction.GetObject(db.LayerTableId, OpenMode.ForWrite) as LayerTable;
                        if (!layerTable.Has(ltrName))
                        {
                            LayerTableRecord ltr = new LayerTableRecord();
                            //
                            ltr.Name = ltrName;
                            ltr.Color = Color.FromColorIndex(ColorMethod.ByAci, (short)ltrColor);
                            ltr.LineWeight = LineWeight.LineWeight035;
                            //
                            try
                            {
                                layerTable.Add(ltr);
                                transaction.AddNewlyCreatedDBObject(ltr, true);
                            }
                            catch (Exception)
                            {
                                //
                            }
                        }
                        //
                        for (int i = 0; i < vertices_Polys.Count; i++)
                        {
                            // The false flag leaves the polyline open; a closed outline needs its
                            // first point repeated at the end of the input.
                            Polyline3d poly = new Polyline3d(Poly3dType.SimplePoly, vertices_Polys[i], false);
                            //
                            if (layerTable.Has(ltrName))
                            {
                                poly.LayerId = layerTable[ltrName];
                            }
                            poly.ColorIndex = 256;//ByLayer
                            //添加到块表记录中去
                            blockTableRecord.AppendEntity(poly);
                            transaction.AddNewlyCreatedDBObject(poly, true);
                        }
                        transaction.Commit();
                    }
                }
            }
        }
        #endregion

        #region Draw Point

        /// <summary>
        /// Draws one DBPoint per entry of psDisplay, scaled by scale, on the named layer, then fits
        /// the current view to their XY extents and returns those extents.
        /// </summary>
        public static Extents3d DrawPoints(Document doc, PsInfo psDisplay, double scale, string ltrName)
        {
            // A default Extents3d is returned unchanged when nothing is drawn, for example with a
            // null document or no points.
            Extents3d ext = new Extents3d();
            // The number of points is taken from mXs; mYs and mZs are indexed in parallel and need
            // at least as many entries.
            if (doc != null && psDisplay.mXs.Count > 0)
            {
                using (doc.LockDocument())
                {
                    Database db = doc.Database;
                    Editor editor = doc.Editor;
                    using (Transaction transaction = db.TransactionManager.StartTransaction())
                    {
                        BlockTable blockTable = transaction.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                        BlockTableRecord modelSpace = transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                        LayerTable layerTable = transaction.GetObject(db.LayerTableId, OpenMode.ForWrite) as LayerTable;
                        //
                        if (!layerTable.Has(ltrName))
                        {
                            LayerTableRecord ltr = new LayerTableRecord();
                            //
                            ltr.Name = ltrName;
                            ltr.Color = Color.FromColorIndex(ColorMethod.ByAci, 7);
                            //
                            try
                            {
                                layerTable.Add(ltr);
                                transaction.AddNewlyCreatedDBObject(ltr, true);
                            }
                            catch (Exception)
                            {
                                //
                            }
                        }
                        //
                        for (int i = 0; i < psDisplay.mXs.Count; i++)
                        {
                            // Every coordinate is multiplied by the same scale, e.g. (1.5, 2, 0)
                            // with scale 1000 becomes (1500, 2000, 0).
                            Point3d point3d = new Point3d(psDisplay.mXs[i] * scale, psDisplay.mYs[i] * scale, psDisplay.mZs[i] * scale);
                            ext.AddPoint(point3d);
                            DBPoint dBPoint = new DBPoint(point3d);
                            //
                            dBPoint.LayerId = layerTable[ltrName];
                            dBPoint.ColorIndex = 256;//ByLayer
                            //
                            modelSpace.AppendEntity(dBPoint);
                            transaction.AddNewlyCreatedDBObject(dBPoint, true);
                        }
                        //视野CAD窗口居中显示所画的点
                        ViewTableRecord view = editor.GetCurrentView();
                        // The extents are read after all points are added, so the view covers
                        // every point drawn in this call.
                        var x_Min = ext.MinPoint.X; var x_Max = ext.MaxPoint.X;
                        var y_Min = ext.MinPoint.Y; var y_Max = ext.MaxPoint.Y;
                        // The view centre is the middle of the XY extents, e.g. X from 0 to 100
                        // and Y from 0 to 50 gives centre (50, 25).
                        view.CenterPoint = new Autodesk.AutoCAD.Geometry.Point2d((x_Min + x_Max) / 2, (y_Min + y_Max) / 2);
                        // 可视窗口大小设为所画点的范围
                        view.Width = x_Max - x_Min;
                        // Width and height are set to the exact extent size with no margin, so
                        // outer points sit on the edge of the view.
                        view.Height = y_Max - y_Min;
                        editor.SetCurrentView(view);
                        //
                        transaction.Commit();
                    }
                }
            }
            // The extents are in scaled coordinates, matching the positions written to the
            // drawing.
            return ext;
        }

        #endregion

        #region Draw Dims

        /// <summary>
        /// Adds aligned dimensions along every edge of each outline, using a text style, dimension
        /// style and layer that are found or created first, sized from the overall extents and edge
        /// lengths.
        /// </summary>
        public static void DrawDims(Document doc, List<Point3dCollection> vertices_Polys, string tstrName, string dstrName, string ltrName, DimTypeEnum dimTypeEnum)
        {
            // A null document, null list or empty list makes the call a no-op.
            if (doc != null && vertices_Polys != null && vertices_Polys.Count != 0)
            {
                //计算外轮廓包围盒
                Extents3d ext = new Extents3d();
                // totalDis sums the perimeter of every outline, including the closing edge from
                // the last point back to the first.
                double totalDis = 0;
                // The loop also collects every vertex into ext, whose centre AddDim uses when an
                // outline's winding cannot be found.
                for (int i = 0; i < vertices_Polys.Count; i++)
                {
                    for (int j = 0; j < vertices_Polys[i].Count; j++)
                    {
                        ext.AddPoint(vertices_Polys[i][j]);
                    }
                    for (int j = 0; j < vertices_Polys[i].Count - 1; j++)
                    {
                        totalDis += vertices_Polys[i][j].DistanceTo(vertices_Polys[i][j + 1]);
                    }
                    // For an outline whose last point already repeats the first, this closing edge
                    // adds 0 to the total.
                    totalDis += vertices_Polys[i][vertices_Polys[i].Count - 1].DistanceTo(vertices_Polys[i][0]);
                }
                // proportion1 selects the unit scale: an extent diagonal over 1000 gives 1,
                // anything else gives 0.001.
                double proportion1 = ext.MaxPoint.DistanceTo(ext.MinPoint) > 1000 ? 1d : 0.001;
                // avgDis is the mean perimeter per outline, e.g. two outlines totalling 3000 give
                // 1500.
                double avgDis = totalDis / vertices_Polys.Count;
                // Larger outlines get the larger factor: a mean perimeter over 500 gives 0.35,
                // otherwise 0.2.
                double proportion2 = avgDis > 500 ? 0.35 : 0.2;
                // Example: diagonal 5000 and mean perimeter 1500 give 1 × 0.35 = 0.35, so text
                // height becomes 200 × 0.35 = 70.
                double proportion = proportion1 * proportion2;
                //
                using (doc.LockDocument())
                {
                    Database db = doc.Database;
                    using (Transaction transaction = db.TransactionManager.StartTransaction())
                    {
                        TextStyleTable textStyleTable = transaction.GetObject(db.TextStyleTableId, OpenMode.ForWrite) as TextStyleTable;
                        DimStyleTable dimStyleTable = transaction.GetObject(db.DimStyleTableId, OpenMode.ForWrite) as DimStyleTable;
                        LayerTable layerTable = transaction.GetObject(db.LayerTableId, OpenMode.ForWrite) as LayerTable;
                        BlockTable blockTable = transaction.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                        BlockTableRecord modelSpace = transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                        //
                        ObjectId selectedTstrId = AddTstr(transaction, textStyleTable, tstrName, proportion);
                        // proportion is passed as the scale, so arrow size, text height and text
                        // gap in the style are sized from it.
                        ObjectId selectedDstrId = AddDstr(transaction, blockTable, dimStyleTable, selectedTstrId, dstrName, proportion);
                        // The layer id is used both to place new dimensions and to find old ones
                        // to erase.
                        ObjectId selectedLtrId = AddLtr(transaction, layerTable, ltrName);
                        // Both factors go in separately because the minimum edge length depends
                        // only on proportion1.
                        AddDim(transaction, modelSpace, selectedDstrId, selectedLtrId, vertices_Polys, ext, proportion1, proportion2, dimTypeEnum);
                        //
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the named text style if present; otherwise clones the Standard style under that
        /// name with text height 200 × scale, or returns ObjectId.Null when Standard is missing.
        /// </summary>
        private static ObjectId AddTstr(Transaction transaction, TextStyleTable textStyleTable, string tstrName, double scale)
        {
            // An existing style is returned as it is; its height is not changed to the current
            // scale.
            if (textStyleTable.Has(tstrName))
            {
                return textStyleTable[tstrName];
            }
            //
            ObjectId selectTStrId = ObjectId.Null;
            if (textStyleTable.Has(mStandard_TstrName))
            {
                selectTStrId = textStyleTable[mStandard_TstrName];
            }
            //
            ObjectId id = ObjectId.Null;
            if (selectTStrId != ObjectId.Null)
            {
                TextStyleTableRecord standardTSR = transaction.GetObject(selectTStrId, OpenMode.ForRead) as TextStyleTableRecord;
                if (standardTSR != null)
                {
                    // Cloning copies the font and other settings of Standard so only the name and
                    // size need changing.
                    TextStyleTableRecord tstr = standardTSR.Clone() as TextStyleTableRecord;
                    if (tstr != null)
                    {
                        tstr.Name = tstrName;
                        // Both the fixed text size and the prior size are set, e.g. scale 0.35
                        // gives 70 for each.
                        tstr.TextSize = 200 * scale;
                        tstr.PriorSize = 200 * scale;
                        //
                        textStyleTable.Add(tstr);
                        transaction.AddNewlyCreatedDBObject(tstr, true);
                        //
                        id = tstr.Id;
                    }
                }
            }
            // ObjectId.Null comes back when no template was found, and AddDstr then stores it as
            // the style's text style.
            return id;
        }

        /// <summary>
        /// Returns the named dimension style if present; otherwise clones Standard, or ISO-25 if
        /// Standard is missing, applies the settings below and adds it under dstrName.
        /// </summary>
        private static ObjectId AddDstr(Transaction transaction, BlockTable blockTable, DimStyleTable dimStyleTable, ObjectId tsrId, string dstrName, double scale)
        {
            // The oblique block is looked up before the early return, but it is used only when a
            // new style is built.
            ObjectId selectBlkId = ObjectId.Null;
            if (blockTable.Has(mOblique_BtrName))
            {
                selectBlkId = blockTable[mOblique_BtrName];
            }
            //
            if (dimStyleTable.Has(dstrName))
            {
                // An existing style is returned unchanged, so changing the settings below affects
                // only drawings that do not yet have dstrName.
                return dimStyleTable[dstrName];
            }
            //
            ObjectId selectDStrId = ObjectId.Null;
            // Standard is preferred; ISO-25 is tried only when Standard is absent, and with
            // neither the method returns ObjectId.Null.
            if (dimStyleTable.Has(mStandard_DstrName))
            {
                selectDStrId = dimStyleTable[mStandard_DstrName];
            }
            else if (dimStyleTable.Has(mISO25_DstrName))
            {
                selectDStrId = dimStyleTable[mISO25_DstrName];
            }
            //
            ObjectId id = ObjectId.Null;
            if (selectDStrId != ObjectId.Null)
            {
                // The template is opened read-only; only the clone is changed and added to the
                // table.
                DimStyleTableRecord standardDSR = transaction.GetObject(selectDStrId, OpenMode.ForRead) as DimStyleTableRecord;
                if (standardDSR != null)
                {
                    DimStyleTableRecord dstr = standardDSR.Clone() as DimStyleTableRecord;
                    if (dstr != null)
                    {
                        dstr.Dimexe = 2.5 * scale;
                        dstr.Dimexo = 0 * scale;
                        dstr.Dimclre = Color.FromColorIndex(ColorMethod.ByLayer, 256);
                        dstr.Dimdli = 6d;
                        dstr.Dimtofl = true;
                        dstr.Dimclrd = Color.FromColorIndex(ColorMethod.ByLayer, 256);
                        dstr.Dimatfit = 2;
                        dstr.Dimtmove = 2;
                        // Both arrowhead blocks are set only when the oblique block exists, so a
                        // drawing without it keeps the template's arrows.
                        if (selectBlkId != ObjectId.Null)
                        {
                            dstr.Dimblk1 = selectBlkId;
                            dstr.Dimblk2 = selectBlkId;
                        }
                        dstr.Dimasz = 10 * scale;
                        dstr.Dimadec = 1;
                        dstr.Dimazin = 2;
                        dstr.Dimdec = 0;
                        // The overall dimension scale is fixed at 20, independent of the passed
                        // scale.
                        dstr.Dimscale = 20;
                        dstr.Dimtxt = 200 * scale;
                        dstr.Dimgap = 1 * scale;
                        dstr.Dimtoh = false;
                        dstr.Dimtad = 1;
                        dstr.Dimclrt = Color.FromColorIndex(ColorMethod.ByAci, 1);
                        dstr.Dimclre = Color.FromColorIndex(ColorMethod.ByAci, 1);
                        dstr.Dimclrd = Color.FromColorIndex(ColorMethod.ByAci, 1);
                        // Links the dimension text to the style from AddTstr.
                        dstr.Dimtxsty = tsrId;
                        dstr.Dimtix = true;
                        dstr.Dimtih = false;
                        dstr.Dimzin = 0x0008;
                        dstr.Dimcen = 0;
                        // The name is set last, after all settings, and before the record is added
                        // to the table.
                        dstr.Name = dstrName;
                        //
                        dimStyleTable.Add(dstr);
                        transaction.AddNewlyCreatedDBObject(dstr, true);
                        //
                        id = dstr.Id;
                    }
                }
            }
            // ObjectId.Null here makes the new dimensions use that null style id.
            return id;
        }

        /// <summary>
        /// Returns the id of the named layer, creating it with colour index 1 when missing; on a
        /// failed add the result is ObjectId.Null.
        /// </summary>
        private static ObjectId AddLtr(Transaction transaction, LayerTable layerTable, string ltrName)
        {
            ObjectId outId = ObjectId.Null;
            // An existing layer is reused with its current colour.
            if (layerTable.Has(ltrName))
            {
                outId = layerTable[ltrName];
            }
            else
            {
                // Unlike the drawing methods, this new layer has colour index 1 and no line weight
                // set.
                LayerTableRecord ltr = new LayerTableRecord();
                ltr.Name = ltrName;
                ltr.Color = Color.FromColorIndex(ColorMethod.ByAci, 1);
                //
                try
                {
                    // The id is read only after a successful add, so a swallowed failure leaves
                    // outId as Null.
                    layerTable.Add(ltr);
                    transaction.AddNewlyCreatedDBObject(ltr, true);
                    outId = ltr.Id;
                }
                catch (Exception)
                {
                    //
                }
            }
            // Callers check for Null before assigning the layer.
            return outId;
        }

        /// <summary>
        /// Erases the old dimensions on the target layer, then adds one aligned dimension per long
        /// enough edge of each outline, placed outside the outline.
        /// </summary>
        private static void AddDim(Transaction transaction, BlockTableRecord modelSpace, ObjectId dstrId, ObjectId ltrId, List<Point3dCollection> vertices_Polys, Extents3d ext,
            double proportion1, double proportion2, DimTypeEnum dimTypeEnum)
        {
            // The XY centre of all outlines is used only for outlines whose winding is unknown;
            // its Z is fixed at 0.
            Point3d extCenter = new Point3d((ext.MinPoint.X + ext.MaxPoint.X) / 2, (ext.MinPoint.Y + ext.MaxPoint.Y) / 2, 0);

            // proportion sets how far the dimension line sits from its edge.
            double proportion = proportion1 * proportion2;
            // Edges shorter than minDis get no dimension, e.g. 0.1 when proportion1 is 1 and
            // 0.0001 when it is 0.001.
            double minDis = 0.1 * proportion1;
            //
            foreach (ObjectId objId in modelSpace)
            {
                // The erase pass runs before any new dimension is added, so repeated calls replace
                // dimensions on this layer instead of piling them up.
                if (objId != ObjectId.Null)
                {
                    // Every model-space entity is opened for write during this pass, not only the
                    // dimensions.
                    Entity entity = transaction.GetObject(objId, OpenMode.ForWrite) as Entity;
                    Dimension dim = entity as Dimension;
                    if (dim != null)
                    {
                        // Only dimensions on the target layer are removed; dimensions on other
                        // layers stay.
                        if (dim.LayerId == ltrId)
                        {
                            dim.Erase();
                        }
                    }
                }
            }
            //
            for (int outerIdx = 0; outerIdx < vertices_Polys.Count; outerIdx++)
            {
                // Edges go from each point to the next; an outline is only dimensioned all round
                // when its last point repeats the first.
                Point3dCollection vertices_Poly = vertices_Polys[outerIdx];
                // The winding code chooses which side of each edge counts as outside, as described
                // for IsClockwise below.
                int isClockwise = IsClockwise(vertices_Poly, dimTypeEnum);
                //
                for (int innerIdx = 0; innerIdx < vertices_Poly.Count - 1; innerIdx++)
                {
                    // The loop stops at Count − 2, so an outline with n points gives at most n − 1
                    // edges.
                    Point3d start = vertices_Poly[innerIdx];
                    Point3d end = vertices_Poly[innerIdx + 1];
                    // The minimum length check compares full 3D distance, while the label uses XY
                    // length.
                    if (start.DistanceTo(end) > minDis)
                    {
                        //
                        if (innerIdx == vertices_Poly.Count - 2)
                        {
                            // A 3-point outline whose last point matches the first is one segment
                            // drawn there and back, so its second edge would repeat the first
                            // dimension.
                            if (vertices_Poly.Count == 3)
                            {
                                // In that case the return edge is skipped, leaving one dimension
                                // for the segment.
                                if (vertices_Poly[0].DistanceTo(vertices_Poly[vertices_Poly.Count - 1]) < minDis)
                                {
                                    continue;
                                }
                            }
                        }
                        //
                        Point3d midPoint = new Point3d((start.X + end.X) / 2, (start.Y + end.Y) / 2, (start.Z + end.Z) / 2);
                        // The label uses the XY length and is truncated by the int cast, e.g.
                        // 1234.9 becomes "1234".
                        double length = new Point2d(start.X, start.Y).GetDistanceTo(new Point2d(end.X, end.Y));
                        // The zero vector stays only for a code that none of the branches below
                        // handle.
                        Vector3d vec = new Vector3d(0, 0, 0);
                        //
                        if (isClockwise == 1)
                        {
                            //顺时针时，向外延伸 - 即：逆时针转90°
                            vec = new Vector3d(-(end.Y - start.Y), end.X - start.X, 0);
                        }
                        else if (isClockwise == 0)
                        {
                            //逆时针时，向外延伸 - 即：顺时针转90°
                            vec = new Vector3d(end.Y - start.Y, -(end.X - start.X), 0);
                        }
                        else if (isClockwise == -1)
                        {
                            // For unknown winding, the outward direction is from the overall
                            // centre to its foot point on the edge's line.
                            Point3d footPoint = SupportGeoSpace.GetFootPoint(start, end, extCenter);
                            // When the centre lies on the edge's line, the difference would be
                            // zero, so a fixed perpendicular is used instead.
                            if (SupportGeoSpace.ArePointsApproEqual(footPoint, extCenter, SupportGeoSpace.mSamePoint_NearDis_MaxDisLim))
                            {
                                //垂足与中心重合时，使用默认向量
                                vec = new Vector3d(-(end.Y - start.Y), end.X - start.X, 0);
                            }
                            else
                            {
                                // Example: centre (50,50) and an edge on y = 0 give foot point
                                // (50,0) and direction (0,-50), pointing away from the centre.
                                vec = footPoint - extCenter;
                            }
                        }
                        else if (isClockwise == -2)
                        {
                            // Edge direction cross Z turns the edge 90° clockwise, e.g. an edge
                            // along +X gives −Y, the same side as the counterclockwise case.
                            vec = (end - start).CrossProduct(Vector3d.ZAxis);
                        }
                        // The dimension line passes through a point 50 × proportion from the edge
                        // midpoint, e.g. 17.5 units when proportion is 0.35.
                        Point3d outByP = midPoint + vec.GetNormal() * 50 * proportion;
                        // Passing the truncated length as text overrides the measured value that
                        // AutoCAD would show.
                        AlignedDimension dimension = new AlignedDimension(start, end, outByP, ((int)length).ToString(), dstrId);
                        //
                        if (ltrId != ObjectId.Null)
                        {
                            // With a Null layer id the dimension stays on the database's current
                            // layer.
                            dimension.LayerId = ltrId;
                        }
                        //
                        modelSpace.AppendEntity(dimension);
                        transaction.AddNewlyCreatedDBObject(dimension, true);
                    }
                }
            }
        }

        /// <summary>
        /// 获取是否是顺时针
        /// </summary>
        /// <param name="vertices_Poly">环</param>
        /// <returns>(1)顺时针- 1  (2)逆时针 - 0 (3)错误 - -1 (4)一个线段 - -2</returns>
        private static int IsClockwise(Point3dCollection vertices_Poly, DimTypeEnum dimTypeEnum)
        {
            // Starts as -1 (unknown), which is kept for open outlines, outlines under 4 points, or
            // when no vertex is found.
            int res = -1;
            //
            if (dimTypeEnum == DimTypeEnum.Deviation)
            {
                // Deviation dimensions skip the winding test and always use the fixed
                // clockwise-turn direction.
                res = -2;
                return res;
            }
            //
            if (vertices_Poly.Count >= 4)
            {
                // Only closed outlines are tested, which means the last point lies within the
                // shared near-point tolerance of the first.
                if (vertices_Poly[0].DistanceTo(vertices_Poly[vertices_Poly.Count - 1]) < SupportGeoSpace.mSamePoint_NearDis_MaxDisLim)
                {
                    //获取X轴最大点index
                    double x_Max = Double.MinValue;
                    // The rightmost vertex is always convex, so the turn there gives the winding
                    // of the whole outline.
                    int x_Max_Idx = -1;
                    // The strict comparison keeps the first index on ties, so a duplicate closing
                    // point is not picked over index 0.
                    for (int i = 0; i < vertices_Poly.Count; i++)
                    {
                        if (vertices_Poly[i].X > x_Max)
                        {
                            x_Max = vertices_Poly[i].X;
                            x_Max_Idx = i;
                        }
                    }
                    //
                    if (x_Max_Idx != -1)
                    {
                        Point3d pointPrev = Point3d.Origin, pointCur = Point3d.Origin, pointNext = Point3d.Origin;
                        // For index 0 the previous point is Count − 2, because the last point
                        // repeats index 0.
                        if (x_Max_Idx == 0)
                        {
                            // Example: square (0,0),(0,1),(1,1),(1,0),(0,0) picks index 2, so this
                            // branch does not apply there.
                            pointPrev = vertices_Poly[vertices_Poly.Count - 2];
                            pointCur = vertices_Poly[0];
                            pointNext = vertices_Poly[1];
                        }
                        else if (x_Max_Idx == vertices_Poly.Count - 1)
                        {
                            // Here the last point is treated as index 0, so its neighbours are the
                            // second-to-last point and index 1.
                            pointPrev = vertices_Poly[vertices_Poly.Count - 2];
                            pointCur = vertices_Poly[vertices_Poly.Count - 1];
                            pointNext = vertices_Poly[1];
                        }
                        else
                        {
                            // For the square above: previous (0,1), current (1,1), next (1,0).
                            pointPrev = vertices_Poly[x_Max_Idx - 1];
                            pointCur = vertices_Poly[x_Max_Idx];
                            pointNext = vertices_Poly[x_Max_Idx + 1];
                        }
                        //
                        Point3d point3d_T1 = new Point3d(pointPrev.X, pointPrev.Y, 0);
                        Point3d point3d_T2 = new Point3d(pointCur.X, pointCur.Y, 0);
                        Point3d point3d_T3 = new Point3d(pointNext.X, pointNext.Y, 0);
                        //
                        Vector3d vec1 = point3d_T2 - point3d_T1;
                        Vector3d vec2 = point3d_T3 - point3d_T2;
                        // For the square, vec1 = (1,0,0) and vec2 = (0,-1,0), so the cross product
                        // Z is 1×(−1) − 0×0 = −1.
                        Vector3d vec_CrossProduct_Z = vec1.CrossProduct(vec2);
                        // A negative Z means a right turn at the rightmost vertex, so the square
                        // above is reported clockwise (1); zero or positive gives 0.
                        if (vec_CrossProduct_Z.Z < 0)
                        {
                            //顺时针
                            res = 1;
                        }
                        else
                        {
                            //逆时针
                            res = 0;
                        }
                    }
                }
            }
            // The codes are 1 clockwise, 0 counterclockwise, -1 unknown and -2 deviation, matching
            // the branches in AddDim.
            return res;
        }

        #endregion

        #region Transform Point

        /// <summary>
        /// Applies mat to every DBPoint in model space that is not on exLtrName and returns the
        /// extents of the moved points.
        /// </summary>
        public static Extents3d TransformPs(Document doc, Matrix3d mat, string exLtrName)
        {
            // The extents start at the origin, so the result always includes (0,0,0): points moved
            // to (10,10)–(20,20) give (0,0)–(20,20).
            Extents3d ext = new Extents3d(Point3d.Origin, Point3d.Origin);
            if (doc != null)
            {
                using (doc.LockDocument())
                {
                    Database db = doc.Database;
                    using (Transaction transaction = db.TransactionManager.StartTransaction())
                    {
                        BlockTable blockTable = transaction.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                        BlockTableRecord modelSpace = transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                        //遍历模型空间中的实体
                        foreach (ObjectId objectId in modelSpace)
                        {
                            //判定非空
                            if (objectId != ObjectId.Null)
                            {
                                // Every model-space object is opened for write, and the cast keeps
                                // only points, so other entities are left untouched.
                                DBPoint dbPoint = transaction.GetObject(objectId, OpenMode.ForWrite) as DBPoint;
                                //
                                if (dbPoint != null)
                                {
                                    // Points on the excluded layer are neither moved nor counted
                                    // in the extents.
                                    if (dbPoint.Layer != exLtrName)
                                    {
                                        Point3d pInit = dbPoint.Position;
                                        // The matrix is applied in world coordinates, so rotation
                                        // and scaling happen about the origin unless mat includes
                                        // a translation.
                                        Point3d point = mat * pInit;
                                        dbPoint.Position = point;
                                        //
                                        ext.AddPoint(point);
                                    }
                                }
                            }
                        }
                        //
                        transaction.Commit();
                    }
                }
            }
            // With a null document the origin-only extents are returned.
            return ext;
        }

        /// <summary>
        /// Scales the position of every DBPoint not on exLtrName about the origin by scale and
        /// returns the extents of the new positions.
        /// </summary>
        public static Extents3d ScalePs(Document doc, double scale, string exLtrName)
        {
            // A default Extents3d is returned when no point qualifies.
            Extents3d ext = new Extents3d();
            if (doc != null)
            {
                using (doc.LockDocument())
                {
                    Database db = doc.Database;
                    using (Transaction transaction = db.TransactionManager.StartTransaction())
                    {
                        BlockTable blockTable = transaction.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                        BlockTableRecord modelSpace = transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                        //遍历模型空间中的实体
                        foreach (ObjectId objectId in modelSpace)
                        {
                            //判定非空
                            if (objectId != ObjectId.Null)
                            {
                                // Model space is read-only here, because points are changed in
                                // place and none are added or removed.
                                DBPoint dbPoint = transaction.GetObject(objectId, OpenMode.ForWrite) as DBPoint;
                                //
                                if (dbPoint != null)
                                {
                                    if (dbPoint.Layer != exLtrName)
                                    {
                                        Point3d pInit = dbPoint.Position;
                                        // Multiplying a point by a scalar scales it about the
                                        // origin, e.g. (2,3,4) × 0.5 becomes (1,1.5,2).
                                        Point3d point = pInit * scale;
                                        dbPoint.Position = point;
                                        //
                                        ext.AddPoint(point);
                                    }
                                }
                            }
                        }
                        //
                        transaction.Commit();
                    }
                }
            }
            // Both this method and TransformPs change the points, so calling them in turn applies
            // both changes.
            return ext;
        }

        #endregion

        #region GetApproAab

        /// <summary>
        /// Estimates the extents of the DBPoints not on exLtrName by taking every gap-th point in
        /// model-space order, without changing anything.
        /// </summary>
        public static Extents3d GetApproExt(Document doc, int gap, string exLtrName)
        {
            // A default Extents3d is returned when no point qualifies.
            Extents3d ext = new Extents3d();
            if (doc != null)
            {
                using (doc.LockDocument())
                {
                    Database db = doc.Database;
                    using (Transaction transaction = db.TransactionManager.StartTransaction())
                    {
                        BlockTable blockTable = transaction.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                        BlockTableRecord modelSpace = transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                        // idx counts only qualifying points, so points on the excluded layer and
                        // other entities do not shift the sampling.
                        int idx = 0;
                        foreach (ObjectId objectId in modelSpace)
                        {
                            //判定非空
                            if (objectId != ObjectId.Null)
                            {
                                // Points are opened read-only since they are only measured.
                                DBPoint dbPoint = transaction.GetObject(objectId, OpenMode.ForRead) as DBPoint;
                                //
                                if (dbPoint != null)
                                {
                                    if (dbPoint.Layer != exLtrName)
                                    {
                                        // The count is incremented before the test, so the first
                                        // qualifying point has idx 1 and is always sampled.
                                        idx++;
                                        //按间隔采样点
                                        if ((idx - 1) % gap == 0)
                                        {
                                            // With gap 3 the 1st, 4th, 7th, … qualifying points
                                            // are used; gap must be at least 1, since 0 makes the
                                            // modulo throw DivideByZeroException.
                                            ext.AddPoint(dbPoint.Position);
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                }
                            }
                        }
                        //
                        transaction.Commit();
                    }
                }
            }
            // The sampled box can be smaller than the true one, because points that are skipped
            // may lie outside it.
            return ext;
        }

        #endregion
    }
}
