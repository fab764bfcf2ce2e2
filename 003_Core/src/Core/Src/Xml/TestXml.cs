/*
 * Reads a user-selected XML file through scan_match.Data.Xml and draws its walls, second-level
 * walls, doors and windows as 2D AutoCAD entities in model space. All entities are first built in
 * memory from the parsed start and end coordinates. Then, under a document lock and a single
 * transaction, the Xml_Wall, Xml_Door and Xml_Window layers are created if absent. Each entity is
 * appended, put on its layer, set to ByLayer colour and registered with the transaction before the
 * commit. Each door becomes a leaf line, a perpendicular jamb line and a swing arc.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Core.Src.Support;

namespace Core.Src.Xml
{
    public class TestXml
    {
        /// <summary>
        /// CommandFlags.Session runs the command in application context, which is why the document
        /// has to be locked explicitly before the database is written.
        /// </summary>
        [CommandMethod("TestXmlFunc", CommandFlags.Session)]
        public static void TestXmlFunc()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            string srcPath = SupportFile.SelectFile2Open(@"C:\Users\demo\Desktop", "请选择xml文件", "XML(*.xml)|*.xml|所有文件|*.*");

            scan_match.Data.Xml xml = new scan_match.Data.Xml(srcPath);
            List<Entity> walls = new List<Entity>();
            for (int i = 0; i < xml.walls.Count; i++)
            {
                // Only the first two coordinates are read and z is forced to 0, so all geometry
                // lies in the XY plane.
                Point3d start = new Point3d(xml.walls[i].start[0], xml.walls[i].start[1], 0);
                Point3d end = new Point3d(xml.walls[i].end[0], xml.walls[i].end[1], 0);
                walls.Add(new Line(start, end));
            }

            // Second-level walls go into the same list, so they end up on the Xml_Wall layer with
            // the first-level walls.
            for (int i = 0; i < xml.wallsLevel2.Count; i++)
            {
                Point3d start = new Point3d(xml.wallsLevel2[i].start[0], xml.wallsLevel2[i].start[1], 0);
                Point3d end = new Point3d(xml.wallsLevel2[i].end[0], xml.wallsLevel2[i].end[1], 0);
                walls.Add(new Line(start, end));
            }

            List<Entity> doors = new List<Entity>();
            for (int i = 0; i < xml.doors.Count; i++)
            {
                double x1 = xml.doors[i].start[0];
                double y1 = xml.doors[i].start[1];
                double x2 = xml.doors[i].end[0];
                double y2 = xml.doors[i].end[1];
                Point3d start = new Point3d(x1, y1, 0);
                Point3d end = new Point3d(x2, y2, 0);
                LineSegment3d lineSeg = new LineSegment3d(start, end);
                Vector3d perpDir = lineSeg.Direction.GetPerpendicularVector().GetNormal();


                // This LineSegment3d overload takes a start point and a vector. The jamb therefore
                // runs from the door start along perpDir for the door's own length; a door from
                // (0,0) to (2,0) gets a jamb of length 2 starting at (0,0).
                LineSegment3d bianOne = new LineSegment3d(start, perpDir.MultiplyBy(lineSeg.Length));
                Vector3d vectorOne = lineSeg.EndPoint - lineSeg.StartPoint;
                Vector3d vectorTwo = bianOne.EndPoint - bianOne.StartPoint;

                // GetAngleTo gives an unsigned angle in 0..π, so a vector with Y not above zero is
                // mapped to 2π minus that angle, giving a full counterclockwise angle from +X. For
                // example, (0,-1) gives π/2 and becomes 3π/2.
                double angleStart = vectorOne.Y > 0 ? vectorOne.GetAngleTo(Vector3d.XAxis) : (2 * Math.PI) - vectorOne.GetAngleTo(Vector3d.XAxis);

                double angleEnd = vectorTwo.Y > 0 ? vectorTwo.GetAngleTo(Vector3d.XAxis) : (2 * Math.PI) - vectorTwo.GetAngleTo(Vector3d.XAxis);
                doors.Add(new Line(lineSeg.StartPoint, lineSeg.EndPoint));
                doors.Add(new Line(bianOne.StartPoint, bianOne.EndPoint));
                // The arc is centred on the door start with the door length as radius, so it joins
                // the far end of the leaf to the far end of the jamb, sweeping counterclockwise
                // from angleStart to angleEnd.
                doors.Add(new Arc(start, Vector3d.ZAxis, lineSeg.Length, angleStart, angleEnd));
            }
            List<Entity> windows = new List<Entity>();
            for (int i = 0; i < xml.windows.Count; i++)
            {
                Point3d start = new Point3d(xml.windows[i].start[0], xml.windows[i].start[1], 0);
                Point3d end = new Point3d(xml.windows[i].end[0], xml.windows[i].end[1], 0);
                windows.Add(new Line(start, end));
            }
            using (doc.LockDocument())
            {
                // Layer additions and entity appends share this one transaction, so none of them
                // persist unless Commit is reached.
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    //改变图层颜色
                    LayerTable layerTable = trans.GetObject(db.LayerTableId, OpenMode.ForWrite) as LayerTable;
                    //获取块表的对象数据
                    BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;

                    //获取块表记录-模型空间
                    BlockTableRecord btr = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                    // Fresh layer records are built on every run; a record whose name already
                    // exists is disposed, because it never entered the database.
                    LayerTableRecord layerRecordOne = new LayerTableRecord();
                    layerRecordOne.Name = string.Format("Xml_Wall");
                    layerRecordOne.Color = Color.FromColorIndex(ColorMethod.ByAci, 2); // 图层颜色设置为黄色;
                    LayerTableRecord layerRecordTwo = new LayerTableRecord();
                    layerRecordTwo.Name = string.Format("Xml_Door");
                    layerRecordTwo.Color = Color.FromColorIndex(ColorMethod.ByAci, 7); // 图层颜色设置为黑色;
                    LayerTableRecord layerRecordThree = new LayerTableRecord();
                    layerRecordThree.Name = string.Format("Xml_Window");
                    layerRecordThree.Color = Color.FromColorIndex(ColorMethod.ByAci, 4); // 图层颜色设置为青色;
                    // Exceptions while adding layers are swallowed, and drawing continues. The
                    // layerTable lookups below rely on the three names being present.
                    try
                    {
                        foreach (LayerTableRecord layerRecord in new[] { layerRecordOne, layerRecordTwo, layerRecordThree })
                        {
                            if (!layerTable.Has(layerRecord.Name))
                            {
                                layerTable.Add(layerRecord);
                                trans.AddNewlyCreatedDBObject(layerRecord, true);
                            }
                            else
                                layerRecord.Dispose();
                        }
                    }
                    catch (System.Exception)
                    {
                    }


                    //增加图形
                    for (int i = 0; i < walls.Count; i++)
                    {
                        // The entity is appended to model space before being registered with the
                        // transaction, and its layer is set after the append.
                        btr.AppendEntity(walls[i]);
                        walls[i].LayerId = layerTable["Xml_Wall"];
                        // Colour index 256 means ByLayer, so walls show in the layer's yellow,
                        // doors in colour 7 and windows in cyan.
                        walls[i].ColorIndex = 256; //Bylayer
                        trans.AddNewlyCreatedDBObject(walls[i], true);
                    }
                    for (int i = 0; i < doors.Count; i++)
                    {
                        btr.AppendEntity(doors[i]);
                        doors[i].LayerId = layerTable["Xml_Door"];
                        doors[i].ColorIndex = 256;
                        trans.AddNewlyCreatedDBObject(doors[i], true);
                    }

                    for (int i = 0; i < windows.Count; i++)
                    {
                        btr.AppendEntity(windows[i]);
                        windows[i].LayerId = layerTable["Xml_Window"];
                        windows[i].ColorIndex = 256;
                        trans.AddNewlyCreatedDBObject(windows[i], true);
                    }

                    //提交事务
                    trans.Commit();
                }
            }
        }
    }
}
