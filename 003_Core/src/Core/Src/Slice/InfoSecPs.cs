/*
 * Rebuilds a display copy of the drawing points that fall inside a band along one axis. One
 * model-space scan sorts every point: points off the section-point layer that lie strictly inside
 * the bounds are copied, and any point already on that layer is erased. The copies are then
 * shifted by a vector chosen from the major index and re-added on the section-point layer, so each
 * call replaces the previous set instead of adding to it. RemoveSecPs runs the same scan and only
 * erases.
 */
#region Using
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.GraphicsInterface;

// using Encap.mEncap4Lang;
using Core.Src.Support;
#endregion

namespace Core.Src.Slice
{
    public class InfoSecPs
    {
        /// <summary>
        /// Static distance in millimetres shared by all instances.
        /// </summary>
        public static double mSecPs_Offset = 1e+6; // mm

        public InfoSecPs() { }
        //添加或更新剖面点位
        public void AddOrUpdateSecPs(Document doc, double majorMin, double majorMax, int majorIndex, double minorMin, double minorMax)
        {
            if(doc != null)
            {
                using(doc.LockDocument())
                {
                    Database db = doc.Database;
                    using(Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                        BlockTableRecord btr = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                        //
                        List<Point3d> pts = new List<Point3d>();
                        // Model space is enumerated and points are erased in the same pass; each
                        // id is opened for read first and upgraded only when it will be erased.
                        foreach(ObjectId psId in btr)
                        {
                            if(psId != ObjectId.Null)
                            {
                                DBPoint ps = null;
                                try
                                {
                                    ps = trans.GetObject(psId, OpenMode.ForRead) as DBPoint;
                                }
                                catch(System.Exception) { }
                                if(ps != null)
                                {
                                    //不是psLayerName的点位都添加到pts
                                    if(ps.Layer != InfoLtr.mSecPs_LtrName)
                                    {
                                        // if选中的点位都放在pts里面
                                        if(majorIndex == 0 && ps.Position.X < majorMax && ps.Position.X > majorMin && ps.Position.Y < minorMax && ps.Position.Y > minorMin)
                                        {
                                            pts.Add(new Point3d(ps.Position.X, ps.Position.Y, ps.Position.Z)); // 保持原始数值
                                        }
                                        else if(majorIndex == 1 && ps.Position.Y < majorMax && ps.Position.Y > majorMin && ps.Position.X < minorMax && ps.Position.X > minorMin)
                                        {
                                            pts.Add(new Point3d(ps.Position.X, ps.Position.Y, ps.Position.Z));
                                        }
                                        else if(majorIndex == 2 && ps.Position.Z < majorMax && ps.Position.Z > majorMin)
                                        {
                                            pts.Add(new Point3d(ps.Position.X, ps.Position.Y, ps.Position.Z));
                                        }
                                    }
                                    // 清除psLayerName点 
                                    else if(ps.Layer == InfoLtr.mSecPs_LtrName)
                                    {
                                        ps.UpgradeOpen();
                                        ps.Erase();
                                    }
                                }
                            }
                        }
                        // One translation vector is applied to every copy, so the relative layout
                        // of the selected points is kept.
                        Vector3d v3d = SupportUniversal.Get_TranslationVec_SecPs4Display(majorIndex);
                        //重新添加点位
                        for(int j = 0; j < pts.Count; j++)
                        {
                            DBPoint dbPoint = new DBPoint(pts[j] + v3d);
                            dbPoint.Layer = InfoLtr.mSecPs_LtrName;
                            // Colour index 256 is ByLayer, so the copies take the colour of the
                            // section-point layer.
                            dbPoint.Color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(ColorMethod.ByAci, 256);
                            btr.AppendEntity(dbPoint);
                            trans.AddNewlyCreatedDBObject(dbPoint, true);
                        }
                        //
                        trans.Commit();
                    }
                }
            }
        }
        // ver 1.4
        public void RemoveSecPs(Document doc)
        { 
            if(doc != null)
            {
                using(doc.LockDocument())
                {
                    Database db = doc.Database;
                    using(Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                        BlockTableRecord btr = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                        foreach(ObjectId psId in btr)
                        {
                            if(psId != ObjectId.Null)
                            {
                                DBPoint ps = null;
                                try
                                {
                                    // Every entity is opened for write here because only write
                                    // access allows the erase below.
                                    ps = trans.GetObject(psId, OpenMode.ForWrite) as DBPoint;
                                }
                                catch(System.Exception) { }
                                if(ps != null)
                                {
                                    if(ps.Layer == InfoLtr.mSecPs_LtrName)
                                    {
                                        // Only entities on the section-point layer are erased, and
                                        // points on any other layer are left unchanged.
                                        ps.Erase();
                                    }
                                }
                            }
                        }
                        //
                        trans.Commit();
                    }
                }
            }
        }
    }
}
