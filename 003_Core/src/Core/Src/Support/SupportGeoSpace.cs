/*
 * Geometry helpers for AutoCAD drawings. They find the extents of the model-space points, apply a
 * scale and then a matrix to point clouds and polylines, find the foot of a perpendicular in the
 * XY plane, and join scattered polyline pieces whose endpoints touch.
 * GetVertices_Polys_FromScatter calls Combine over and over, and Combine tests endpoints with
 * ArePointsApproEqual against the shared static tolerance. VoxelsInfo only holds three values.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Core.Src.Input;
using Core.Src.Slice;

namespace Core.Src.Support {
    public class SupportGeoSpace {
        /// <summary>
        /// Endpoint-matching distance used by Combine. It is public, static and writable, so a
        /// change affects every later merge.
        /// </summary>
        public static double mSamePoint_NearDis_MaxDisLim = 0.002;

        public static Extents3d CalcExt(Document doc) {
            Extents3d ext = new Extents3d();
            // Counts the points added, so that an extents box with no points in it can be detected
            // afterwards.
            int count = 0;
            if (doc != null) {
                using (doc.LockDocument()) {
                    Database db = doc.Database;
                    using (Transaction tr = db.TransactionManager.StartTransaction()) {
                        BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                        BlockTableRecord record = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                        foreach (ObjectId objId in record) {
                            if (objId != ObjectId.Null) {
                                // The "as" cast gives null for entities that are not DBPoint, so
                                // those are skipped.
                                DBPoint testPoint = tr.GetObject(objId, OpenMode.ForRead) as DBPoint;
                                // Points on the layer named by InfoLtr.mSecPs_LtrName are left out
                                // of the extents.
                                if (testPoint != null && testPoint.Layer != InfoLtr.mSecPs_LtrName) {
                                    ext.AddPoint(testPoint.Position);
                                    count++;
                                }
                            }
                        }
                        tr.Commit();
                    }
                }
            }

            // With no qualifying points, or a null document, a zero-size box at the origin is
            // returned instead of an extents box that was never filled.
            if (count == 0) {
                ext = new Extents3d(Point3d.Origin, Point3d.Origin);
            }
            return ext;
        }
        public static PsInfo TransformPoint(PsInfo ori, Matrix3d transform, double scale) {
            // With an empty cloud, an identity matrix and a scale of 1, the same PsInfo instance
            // is returned rather than a new one. mYs, mZs and mIs must be at least as long as mXs.
            if (ori.mXs.Count > 0 && (transform != Matrix3d.Identity || scale != 1)) {
                List<double> newXs = new List<double>();
                List<double> newYs = new List<double>();
                List<double> newZs = new List<double>();
                List<int> newIs = new List<int>();
                Extents3d newExt = new Extents3d();
                for (int i = 0; i < ori.mXs.Count; i++) {
                    Point3d p = new Point3d(ori.mXs[i], ori.mYs[i], ori.mZs[i]);
                    // The scale is applied about the origin before the matrix. For example,
                    // (1,2,0) with scale 2 and a translation of (10,0,0) gives (12,4,0).
                    Point3d newP = transform * (p * scale);
                    newXs.Add(newP.X);
                    newYs.Add(newP.Y);
                    newZs.Add(newP.Z);
                    newIs.Add(ori.mIs[i]);
                    newExt.AddPoint(newP);
                }
                // The new bounds come from the transformed points, so rotation and scale are
                // reflected in them.
                List<double> mins = new List<double> { newExt.MinPoint.X, newExt.MinPoint.Y, newExt.MinPoint.Z };
                List<double> maxs = new List<double> { newExt.MaxPoint.X, newExt.MaxPoint.Y, newExt.MaxPoint.Z };
                return new PsInfo(newXs, newYs, newZs, newIs, mins, maxs);
            } else {
                return ori;
            }


        }
        /// <summary>
        /// Same order as above: scale first, then the matrix. Unlike the PsInfo overload, a new
        /// list is always built, even for an identity transform.
        /// </summary>
        public static List<Point3dCollection> TransformPoint(List<Point3dCollection> ori, Matrix3d translation, double scale) {
            List<Point3dCollection> finalVertices_Polys = new List<Point3dCollection>();
            for (int i = 0; i < ori.Count; i++) {
                Point3dCollection pts = new Point3dCollection();
                for (int j = 0; j < ori[i].Count; j++) {
                    pts.Add(translation * (ori[i][j] * scale));
                }
                finalVertices_Polys.Add(pts);
            }
            return finalVertices_Polys;
        }
        /// <summary>
        /// 求一个点在一条线上的垂点
        /// </summary>
        public static Point3d GetFootPoint(Point3d a, Point3d b, Point3d c) {
            double x = 0;
            double y = 0;
            // For a horizontal line the foot keeps c's X and takes the line's Y. When a equals b
            // this branch is also taken.
            if (a.Y == b.Y) {
                x = c.X;
                y = a.Y;
            }
            else if (a.X == b.X) {
                x = a.X;
                y = c.Y;
            }
            else {
                // 输入直线方程为 y = kx + b
                // 垂直直线的斜率为 -1/k
                // 垂直直线方程为 x = 1/(-k)y + m
                // 垂直直线通过点 (p, q)
                double k = (b.Y - a.Y) / (b.X - a.X);     // 原直线的斜率
                // Solves the line through a with slope k together with the perpendicular through
                // c. This expands to x = (c.X + k²·a.X + k·(c.Y − a.Y)) / (k² + 1). For a=(0,0),
                // b=(1,1), c=(2,0): k=1, x=1, y=1. Z is always set to 0.
                x = ((1 / k) * c.X + k * a.X + c.Y - a.Y) * k / (k * k + 1);                 // 点 (p, q)
                y = k * (x - a.X) + a.Y;
            }
            return new Point3d(x, y, 0);

        }
        public static bool ArePointsApproEqual(Point3d first, Point3d second, double tol) {
            bool Flag = false;
            // The test is inclusive, so a distance exactly equal to tol counts as equal.
            if (first.DistanceTo(second) <= tol) {
                Flag = true;
            }

            return Flag;
        }
        /// <summary>
        /// Tries four endpoint pairings in order, and the first match wins. The result lists
        /// other's points, then first's, with other's touching endpoint dropped so the shared point
        /// appears once. For example, first=A,B and other=A,C,D gives D,C,A,B. Both collections
        /// must be non-empty. Points are appended to combine without clearing it, so callers pass a
        /// new collection.
        /// </summary>
        public static bool Combine(Point3dCollection first, Point3dCollection other, ref Point3dCollection combine) {
            bool ifSuit = false;
            int countFirst = first.Count;
            int countSecond = other.Count;
            if (ArePointsApproEqual(first[0], other[0], mSamePoint_NearDis_MaxDisLim)) {
                ifSuit = true;
                for (int i = countSecond - 1; i >= 1; i--) {
                    combine.Add(other[i]);
                }
                for (int i = 0; i < countFirst; i++) {
                    combine.Add(first[i]);
                }
            }
            else if (ArePointsApproEqual(first[0], other[countSecond - 1], mSamePoint_NearDis_MaxDisLim)) {
                ifSuit = true;
                for (int i = 0; i <= countSecond - 2; i++) {
                    combine.Add(other[i]);
                }
                for (int i = 0; i < countFirst; i++) {
                    combine.Add(first[i]);
                }
            }
            else if (ArePointsApproEqual(first[countFirst - 1], other[0], mSamePoint_NearDis_MaxDisLim)) {
                ifSuit = true;
                // first's end meets other's start: other goes in reversed, then first reversed.
                // For example, first=A,B and other=B,C gives C,B,A.
                for (int i = countSecond - 1; i >= 1; i--) {
                    combine.Add(other[i]);
                }
                for (int i = countFirst - 1; i >= 0; i--) {
                    combine.Add(first[i]);
                }
            }
            else if (ArePointsApproEqual(first[countFirst - 1], other[countSecond - 1], mSamePoint_NearDis_MaxDisLim)) {
                ifSuit = true;
                for (int i = 0; i <= countSecond - 2; i++) {
                    combine.Add(other[i]);
                }
                for (int i = countFirst - 1; i >= 0; i--) {
                    combine.Add(first[i]);
                }
            }
            else {
                ifSuit = false;
            }



            return ifSuit;
        }
        /// <summary>
        /// Consumes the input list, which ends up empty. The head piece is merged with the first
        /// later piece that touches it, and the result becomes the new head, which is tried again.
        /// When nothing touches it, the head is finished and moved to the output. Empty pieces are
        /// discarded.
        /// </summary>
        public static List<Point3dCollection> GetVertices_Polys_FromScatter(List<Point3dCollection> vertices_Polys_Scatter) {
            List<Point3dCollection> vertices_Polys = new List<Point3dCollection>();
            while (vertices_Polys_Scatter.Count != 0) {
                Point3dCollection first = vertices_Polys_Scatter[0];
                if (first.Count != 0) {
                    bool ifSuit = false;
                    for (int i = 1; i < vertices_Polys_Scatter.Count; i++) {
                        Point3dCollection other = vertices_Polys_Scatter[i];
                        if (other.Count != 0) {
                            Point3dCollection combine = new Point3dCollection();
                            ifSuit = Combine(first, other, ref combine);
                            if (ifSuit) {
                                vertices_Polys_Scatter[0] = combine;
                                // Removing the merged piece shortens the list. The break restarts
                                // the scan with the grown head.
                                vertices_Polys_Scatter.Remove(other);
                                break;
                            }
                        }
                    }
                    if (!ifSuit) {
                        vertices_Polys.Add(vertices_Polys_Scatter[0]);
                        vertices_Polys_Scatter.RemoveAt(0);
                    }
                }
                else {
                    vertices_Polys_Scatter.RemoveAt(0);
                }
            }


            return vertices_Polys;
        }

    }
    /// <summary>
    /// Plain holder of three values that the constructor sets directly. The array is stored as
    /// passed, not copied.
    /// </summary>
    public class VoxelsInfo {
        public double mLeafDis;
        public double[] mDim;
        public int mVoxelsSize;
        public VoxelsInfo(double _leafDis, double[] _dim, int _voxelsSize) {
            mLeafDis = _leafDis;
            mDim = _dim;
            mVoxelsSize = _voxelsSize;
        }
    }
}
