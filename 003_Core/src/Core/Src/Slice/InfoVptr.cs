/*
 * Splits AutoCAD's single full-screen tiled model-space viewport into three tiles, recomputes
 * those tiles from an extents box, changes the right tile's view direction, and merges the tiles
 * back into one. Each public method locks the document, opens the viewport table for write inside
 * a transaction, and calls GetVptrs. GetVptrs recognises the current layout only by each record's
 * normalized corner rectangle and returns either the full-screen record or the three tiles.
 * SetVptrAttr then writes corners, name, center, direction and size, taking the view data from the
 * three GetVptrData_ helpers. After the commit, UpdateTiledViewportsFromDatabase pushes the edited
 * records to the editor's display.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Core.Src.Support;

namespace Core.Src.Slice
{
    /// <summary>
    /// Holds no state: every call re-reads the viewport table, so the methods depend on the records
    /// matching the exact corner rectangles that SetVptrAttr writes.
    /// </summary>
    public class InfoVptr
    {
        public InfoVptr() { }

        //---------------------------------------------------------

        /// <summary>
        /// 增加 vptrs
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="psExt_4Loc"></param>
        /// <param name="majorIndex"></param>
        /// <param name="vptrDirEnum"></param>
        public void AddVptr(Document doc, Extents3d psExt_4Loc, int majorIndex, DirEnum vptrDirEnum)
        {
            // A null document is ignored, and no refresh happens.
            if (doc != null)
            {
                using (doc.LockDocument())
                {
                    Database db = doc.Database;
                    using (Transaction transaction = db.TransactionManager.StartTransaction())
                    {
                        if (transaction.GetObject(db.ViewportTableId, OpenMode.ForWrite) is ViewportTable viewportTable)
                        {
                            var vptrs = GetVptrs(viewportTable, transaction);
                            // Proceeds only when GetVptrs found a full-screen record. If the
                            // layout is already split (count 3) or not recognised (count 0),
                            // nothing is added, so a second call does not create extra tiles.
                            if (vptrs.Count == 1)
                            {
                                // The existing full-screen record is reused as the upper-left tile
                                // rather than erased, so only two new records are created.
                                ViewportTableRecord vptrMaster = vptrs[0];

                                ViewportTableRecord vptrLeftDown = new ViewportTableRecord();
                                ViewportTableRecord vptrRight = new ViewportTableRecord();
                                // All three records get the master's name, so the new tiles join
                                // the same named viewport configuration as the existing record.
                                SetVptrAttr(vptrMaster, vptrLeftDown, vptrRight, vptrMaster.Name, psExt_4Loc, majorIndex, vptrDirEnum);

                                // Each new record is appended to the table first and then
                                // registered with the transaction, so the commit closes it
                                // together with the records that were opened.
                                viewportTable.Add(vptrLeftDown);
                                viewportTable.Add(vptrRight);
                                transaction.AddNewlyCreatedDBObject(vptrLeftDown, true);
                                transaction.AddNewlyCreatedDBObject(vptrRight, true);
                            }
                        }
                        // Commits even when nothing was changed, and the refresh below still runs.
                        transaction.Commit();
                    }
                }
                // Runs after the transaction and the lock are released, so the editor rebuilds its
                // tiled viewports from the committed records.
                doc.Editor.UpdateTiledViewportsFromDatabase();
            }
        }

        /// <summary>
        /// 重置 vptrs 信息
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="psExt_4Loc"></param>
        /// <param name="majorIndex"></param>
        /// <param name="vptrDirEnum"></param>
        public void ResetVptr(Document doc, Extents3d psExt_4Loc, int majorIndex, DirEnum vptrDirEnum)
        {
            if (doc != null)
            {
                using (doc.LockDocument())
                {
                    Database db = doc.Database;
                    using (Transaction transaction = db.TransactionManager.StartTransaction())
                    {
                        if (transaction.GetObject(db.ViewportTableId, OpenMode.ForWrite) is ViewportTable viewportTable)
                        {
                            var vptrs = GetVptrs(viewportTable, transaction);
                            // Only an existing three-tile layout is recomputed; a lone full-screen
                            // viewport is left as it is, so AddVptr must have run first.
                            if (vptrs.Count == 3)
                            {
                                // All three records are passed, so corners, center, direction and
                                // size are rewritten for each from the new extents, majorIndex and
                                // direction.
                                SetVptrAttr(vptrs[0], vptrs[1], vptrs[2], vptrs[0].Name, psExt_4Loc, majorIndex, vptrDirEnum);
                            }
                        }
                        transaction.Commit();
                    }
                }
                doc.Editor.UpdateTiledViewportsFromDatabase();
            }
        }

        /// <summary>
        /// 切换 viewport-ViewDirection_Right
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="psExt_4Loc"></param>
        /// <param name="majorIndex"></param>
        /// <param name="vptrDirEnum_New"></param>
        public void SwitchVptrDir_Right(Document doc, Extents3d psExt_4Loc, int majorIndex, DirEnum vptrDirEnum_New)
        {
            if (doc != null)
            {
                // Records whether the right tile was rewritten, so that the refresh after the lock
                // can be skipped when nothing changed.
                bool isChanged = false;
                using (doc.LockDocument())
                {
                    Database db_act = doc.Database;
                    using (Transaction transaction = db_act.TransactionManager.StartTransaction())
                    {
                        if (transaction.GetObject(db_act.ViewportTableId, OpenMode.ForWrite) is ViewportTable viewportTable)
                        {
                            var vptrs = GetVptrs(viewportTable, transaction);
                            if (vptrs.Count == 3)
                            {
                                // GetVptrData_Right stores the negated enum vector, so negating
                                // ViewDirection again recovers the direction the right tile was
                                // built with.
                                DirEnum vptrDirEnum_Old = SupportUniversal.ConvertVec2Enum_Dir(-vptrs[2].ViewDirection);
                                if (SupportUniversal.IsVptrDirChanged(vptrDirEnum_Old, vptrDirEnum_New))
                                {
                                    // Nulls for the two left tiles make SetVptrAttr skip them, so
                                    // only the right tile is recomputed.
                                    SetVptrAttr(null, null, vptrs[2], vptrs[2].Name, psExt_4Loc, majorIndex, vptrDirEnum_New);
                                    isChanged = true;
                                }
                            }
                        }
                        transaction.Commit();
                    }
                }
                if (isChanged)
                {
                    doc.Editor.UpdateTiledViewportsFromDatabase();
                }
            }
        }

        /// <summary>
        /// 恢复视口，去除所有多余 viewport 
        /// </summary>
        /// <param name="doc"></param>
        public void RecoverVptr(Document doc)
        {
            if (doc != null)
            {
                using (doc.LockDocument())
                {
                    Database db = doc.Database;
                    using (Transaction transaction = db.TransactionManager.StartTransaction())
                    {
                        if (transaction.GetObject(db.ViewportTableId, OpenMode.ForWrite) is ViewportTable viewportTable)
                        {
                            var vptrs = GetVptrs(viewportTable, transaction);
                            // Only a recognised three-tile layout is merged; a lone full-screen
                            // viewport passes through untouched apart from the commit and the
                            // refresh.
                            if (vptrs.Count == 3)
                            {
                                // 恢复 vptrs[0] --- LeftUp --- master
                                if (vptrs[0].LowerLeftCorner.IsEqualTo(new Point2d(0.0, 0.5))
                                    && vptrs[0].UpperRightCorner.IsEqualTo(new Point2d(0.5, 1.0)))
                                {
                                    // The upper-left record becomes full-screen again and looks
                                    // straight down the Z axis; its center, width and height keep
                                    // the values that were set for the tile.
                                    vptrs[0].LowerLeftCorner = new Point2d(0.0, 0.0);
                                    vptrs[0].UpperRightCorner = new Point2d(1.0, 1.0);
                                    vptrs[0].ViewDirection = new Vector3d(0.0, 0.0, 1.0);
                                }

                                // 删除 LeftDown
                                if (vptrs[1].LowerLeftCorner.IsEqualTo(new Point2d(0.0, 0.0))
                                    && vptrs[1].UpperRightCorner.IsEqualTo(new Point2d(0.5, 0.5)))
                                {
                                    // Erasing the other two tiles leaves the restored record as
                                    // the full-screen one, so a later GetVptrs returns count 1 and
                                    // AddVptr can split the view again.
                                    vptrs[1].Erase();
                                }

                                // 删除 Right
                                if (vptrs[2].LowerLeftCorner.IsEqualTo(new Point2d(0.5, 0.0))
                                   && vptrs[2].UpperRightCorner.IsEqualTo(new Point2d(1.0, 1.0)))
                                {
                                    vptrs[2].Erase();
                                }
                            }
                        }
                        transaction.Commit();
                    }
                }
                doc.Editor.UpdateTiledViewportsFromDatabase();
            }
        }

        //---------------------------------------------------------

        private List<ViewportTableRecord> GetVptrs(ViewportTable viewportTable, Transaction transaction)
        {
            // Returns an empty list when neither a full-screen record nor all three tiles are
            // present, and every public method then does nothing.
            List<ViewportTableRecord> vptrsInfo = new List<ViewportTableRecord>();

            ViewportTableRecord vptrMaster = null, vptrLeftUp = null, vptrLeftDown = null, vptrRight = null;
            // Each record is classified only by its normalized corner rectangle; if two records
            // share a rectangle, the one enumerated last is kept.
            foreach (ObjectId vptrId in viewportTable)
            {
                if (vptrId != ObjectId.Null)
                {
                    // Opened for write because callers modify or erase the returned records inside
                    // the same transaction.
                    if (transaction.GetObject(vptrId, OpenMode.ForWrite) is ViewportTableRecord vptr)
                    {
                        if (vptr.LowerLeftCorner.IsEqualTo(new Point2d(0.0, 0.5))
                            && vptr.UpperRightCorner.IsEqualTo(new Point2d(0.5, 1.0)))
                        {
                            vptrLeftUp = vptr;
                        }
                        else if (vptr.LowerLeftCorner.IsEqualTo(new Point2d(0.0, 0.0))
                            && vptr.UpperRightCorner.IsEqualTo(new Point2d(0.5, 0.5)))
                        {
                            vptrLeftDown = vptr;
                        }
                        else if (vptr.LowerLeftCorner.IsEqualTo(new Point2d(0.5, 0.0))
                            && vptr.UpperRightCorner.IsEqualTo(new Point2d(1.0, 1.0)))
                        {
                            vptrRight = vptr;
                        }
                        else if (vptr.LowerLeftCorner.IsEqualTo(new Point2d(0.0, 0.0))
                            && vptr.UpperRightCorner.IsEqualTo(new Point2d(1.0, 1.0)))
                        {
                            vptrMaster = vptr;
                        }
                    }
                }
            }

            // A full-screen record takes precedence: if one exists, the result has one entry even
            // when the three tiles are also present. The three-tile order LeftUp, LeftDown, Right
            // is what callers index as [0], [1], [2].
            if (vptrMaster != null)
            {
                vptrsInfo.Add(vptrMaster);
            }
            else if (vptrLeftUp != null && vptrLeftDown != null && vptrRight != null)
            {
                vptrsInfo.Add(vptrLeftUp);
                vptrsInfo.Add(vptrLeftDown);
                vptrsInfo.Add(vptrRight);
            }

            return vptrsInfo;
        }

        /// <summary>
        /// Writes the fixed layout into whichever records are non-null, using normalized screen
        /// coordinates: upper-left (0,0.5)-(0.5,1), lower-left (0,0)-(0.5,0.5) and right half
        /// (0.5,0)-(1,1). These are the exact rectangles GetVptrs looks for. Every record passed in
        /// receives vptrName, and its view data comes from the matching GetVptrData_ helper.
        /// </summary>
        private void SetVptrAttr(ViewportTableRecord vptrLeftUp, ViewportTableRecord vptrLeftDown, ViewportTableRecord vptrRight, string vptrName, Extents3d psExt_4Loc, int majorIndex, DirEnum vptrDirEnum)
        {
            if(vptrLeftUp != null)
            {
                vptrLeftUp.LowerLeftCorner = new Point2d(0.0, 0.5);
                vptrLeftUp.UpperRightCorner = new Point2d(0.5, 1.0);
                vptrLeftUp.Name = vptrName;
                var viewDatas_LeftUp = GetVptrData_LeftUp(psExt_4Loc);
                vptrLeftUp.CenterPoint = viewDatas_LeftUp.vptrCenter;
                vptrLeftUp.ViewDirection = viewDatas_LeftUp.vptrDir;
                vptrLeftUp.Width = viewDatas_LeftUp.vptrWidth;
                vptrLeftUp.Height = viewDatas_LeftUp.vptrHeight;

            }

            if (vptrLeftDown != null)
            {
                vptrLeftDown.LowerLeftCorner = new Point2d(0.0, 0.0);
                vptrLeftDown.UpperRightCorner = new Point2d(0.5, 0.5);
                vptrLeftDown.Name = vptrName;
                var viewDatas_LeftDown = GetVptrData_LeftDown(psExt_4Loc, majorIndex);
                vptrLeftDown.CenterPoint = viewDatas_LeftDown.vptrCenter;
                vptrLeftDown.ViewDirection = viewDatas_LeftDown.vptrDir;
                vptrLeftDown.Width = viewDatas_LeftDown.vptrWidth;
                vptrLeftDown.Height = viewDatas_LeftDown.vptrHeight;
            }

            if (vptrRight != null)
            {
                vptrRight.LowerLeftCorner = new Point2d(0.5, 0.0);
                vptrRight.UpperRightCorner = new Point2d(1.0, 1.0);
                vptrRight.Name = vptrName;
                var viewDatas_Right = GetVptrData_Right(psExt_4Loc, majorIndex,vptrDirEnum);
                vptrRight.CenterPoint = viewDatas_Right.vptrCenter;
                vptrRight.ViewDirection = viewDatas_Right.vptrDir;
                vptrRight.Width = viewDatas_Right.vptrWidth;
                vptrRight.Height = viewDatas_Right.vptrHeight;
            }
        }

        /// <summary>
        /// Centers on the extents' X and Z midpoints and views along (-1,-1,1), an isometric
        /// direction; the width is twice the X span and the height is the Z span, whatever
        /// majorIndex is. Example: extents (0,0,0)-(100,40,20) give center (50,10), width 200 and
        /// height 20.
        /// </summary>
        private (Point2d vptrCenter, Vector3d vptrDir, double vptrWidth, double vptrHeight) GetVptrData_LeftUp(Extents3d psExt_4Loc)
        {
            double Vpt_x = (psExt_4Loc.MinPoint.X + psExt_4Loc.MaxPoint.X) / 2.0;
            double Vpt_y = (psExt_4Loc.MinPoint.Y + psExt_4Loc.MaxPoint.Y) / 2.0;
            double Vpt_z = (psExt_4Loc.MinPoint.Z + psExt_4Loc.MaxPoint.Z) / 2.0;

            double dx = psExt_4Loc.MaxPoint.X - psExt_4Loc.MinPoint.X;
            double dy = psExt_4Loc.MaxPoint.Y - psExt_4Loc.MinPoint.Y;
            double dz = psExt_4Loc.MaxPoint.Z - psExt_4Loc.MinPoint.Z;

            var vptrCenter = new Point2d(Vpt_x, Vpt_z);
            var vptrDir = new Vector3d(-1, -1, 1);
            double vptrWidth = dx * 2;
            double vptrHeight = dz;
            return (vptrCenter, vptrDir, vptrWidth, vptrHeight);
        }

        /// <summary>
        /// majorIndex 0 or 1 gives a top view along +Z centered on the X,Y midpoints, twice the X
        /// span wide and the Y span high. majorIndex 2 gives a view along -Y centered on the X,Z
        /// midpoints, with the plain X and Z spans. Any other value returns the origin, a zero
        /// direction vector and zero size. Example: extents (0,0,0)-(100,40,20) with majorIndex 2
        /// give center (50,10), width 100 and height 20.
        /// </summary>
        private (Point2d vptrCenter, Vector3d vptrDir, double vptrWidth, double vptrHeight) GetVptrData_LeftDown(Extents3d psExt_4Loc, int majorIndex)
        {
            double Vpt_x = (psExt_4Loc.MinPoint.X + psExt_4Loc.MaxPoint.X) / 2.0;
            double Vpt_y = (psExt_4Loc.MinPoint.Y + psExt_4Loc.MaxPoint.Y) / 2.0;
            double Vpt_z = (psExt_4Loc.MinPoint.Z + psExt_4Loc.MaxPoint.Z) / 2.0;

            double dx = psExt_4Loc.MaxPoint.X - psExt_4Loc.MinPoint.X;
            double dy = psExt_4Loc.MaxPoint.Y - psExt_4Loc.MinPoint.Y;
            double dz = psExt_4Loc.MaxPoint.Z - psExt_4Loc.MinPoint.Z;

            var vptrCenter = Point2d.Origin;
            Vector3d vptrDir = new Vector3d(0.0, 0.0, 0.0);
            double vptrWidth = 0.0;
            double vptrHeight = 0.0;
            if (majorIndex == 0 || majorIndex == 1)
            {
                vptrCenter = new Point2d(Vpt_x, Vpt_y);
                vptrDir = Vector3d.ZAxis;
                vptrWidth = dx * 2;
                vptrHeight = dy;
            }
            else if (majorIndex == 2)
            {
                vptrCenter = new Point2d(Vpt_x, Vpt_z);
                vptrDir = -Vector3d.YAxis;
                vptrWidth = dx;
                vptrHeight = dz;
            }
            return (vptrCenter, vptrDir, vptrWidth, vptrHeight);
        }

        //center 是以平组合板中心点为基础变换的，见 Get_TranslationVec_VptrCenter()
        //vptrHeight 是两倍中心板z 高度，center_z 后面已经平移变换 0.5 vptrHeight， 刚好达到z 边缘
        private (Point2d vptrCenter, Vector3d vptrDir, double vptrWidth, double vptrHeight) GetVptrData_Right(Extents3d psExt_4Loc, int majorIndex, DirEnum vptrDirEnum)
        {
            // majorIndex picks the two coordinates used for the center and the spans: 0 uses Y and
            // Z, 1 uses X and Z, and 2 uses X and Y, with the second span doubled for the height.
            // Example: extents (0,0,0)-(100,40,20) with majorIndex 1 give center (50,10) plus the
            // translation, width 100 and height 40.
            double Vpt_x = (psExt_4Loc.MinPoint.X + psExt_4Loc.MaxPoint.X) / 2.0;
            double Vpt_y = (psExt_4Loc.MinPoint.Y + psExt_4Loc.MaxPoint.Y) / 2.0;
            double Vpt_z = (psExt_4Loc.MinPoint.Z + psExt_4Loc.MaxPoint.Z) / 2.0;

            double dx = psExt_4Loc.MaxPoint.X - psExt_4Loc.MinPoint.X;
            double dy = psExt_4Loc.MaxPoint.Y - psExt_4Loc.MinPoint.Y;
            double dz = psExt_4Loc.MaxPoint.Z - psExt_4Loc.MinPoint.Z;

            var vptrCenter = Point2d.Origin;
            // The offset depends on both majorIndex and the chosen direction, and it is added to
            // the midpoint-based center in each of the three branches.
            Vector2d vptrCenterVec = SupportUniversal.Get_TranslationVec_VptrCenter(majorIndex, vptrDirEnum);
            // The view direction is the negated enum vector, which SwitchVptrDir_Right undoes when
            // it reads the direction back. The direction is set even when majorIndex matches no
            // branch; in that case the center stays at the origin and the width and height stay
            // zero.
            var vptrDir = -SupportUniversal.ConvertEnum2Vec_Dir(vptrDirEnum);
            double vptrWidth = 0.0;
            double vptrHeight = 0.0;
            if (majorIndex == 0)
            {
                vptrCenter = new Point2d(Vpt_y, Vpt_z) + vptrCenterVec;
                vptrWidth = dy;
                vptrHeight = dz * 2;
            }
            else if (majorIndex == 1)
            {
                vptrCenter = new Point2d(Vpt_x, Vpt_z) + vptrCenterVec;
                vptrWidth = dx;
                vptrHeight = dz * 2;
            }
            else if (majorIndex == 2)
            {
                vptrCenter = new Point2d(Vpt_x, Vpt_y) + vptrCenterVec;
                vptrWidth = dx;
                vptrHeight = dy * 2;
            }
            return (vptrCenter, vptrDir, vptrWidth, vptrHeight);
        }

    }
}
