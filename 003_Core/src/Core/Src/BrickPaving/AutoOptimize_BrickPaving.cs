/*
 * Divides a paving area into grid cells and clips each cell against the surface's outer and inner
 * boundary polygons, recording the results as Brick outlines with holes. It uses its own small
 * point, vector and segment types. statistics.BricksStatistic pairs adjacent horizontal and
 * vertical lines and builds a four-corner cell from their crossings. It then asks
 * GeometrySupporter whether the cell fits inside the outer boundary, using vertex ray casting plus
 * an edge-crossing check. A fitting cell goes to GetClipBrick, which narrows it by the inner
 * boundaries and collects inner boundaries lying within it as holes; results accumulate in
 * mBricks. GeometrySupporter's static helpers treat every point list as a closed polygon in the XY
 * plane, with the last vertex joining the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AcGe = Autodesk.AutoCAD.Geometry;
using Acgi = Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Windows;
using Core.Src.Support;
using Core.Src.Auto;

namespace Core.Src.BrickPaving
{
    /// <summary>
    /// Mutable point with public coordinates; Subtract and Plus build and return new objects
    /// instead of changing this instance.
    /// </summary>
    public class Point
    {
        public double mX;
        public double mY;
        public double mZ;
        public Point()
        {
            mX = 0;
            mY = 0;
            mZ = 0;
        }
        public Point(double _x, double _y, double _z)
        {
            mX = _x;
            mY = _y;
            mZ = _z;
        }
        public Point(Point _point)
        {
            mX = _point.mX;
            mY = _point.mY;
            mZ = _point.mZ;
        }
        /// <summary>
        /// Gives the vector from _point to this point, e.g. (5,3,0) minus (2,1,0) is (3,2,0); a
        /// null _point is treated as the origin, so the result is this point's own coordinates.
        /// </summary>
        public Vector Subtract(Point _point)
        {
            var rt = new Vector(mX, mY, mZ);
            if (_point != null)
            {
                double x = mX - _point.mX;
                double y = mY - _point.mY;
                double z = mZ - _point.mZ;
                rt = new Vector(x, y, z);
            }
            return rt;
        }
        /// <summary>
        /// Translates by _vector into a new point; a null vector yields an unchanged copy.
        /// </summary>
        public Point Plus(Vector _vector)
        {
            var rt = new Point(mX, mY, mZ);
            if (_vector != null)
            {
                double x = mX + _vector.mX;
                double y = mY + _vector.mY;
                double z = mZ + _vector.mZ;
                rt = new Point(x, y, z);
            }
            return rt;
        }
        /// <summary>
        /// Full 3D Euclidean distance, so Z counts here even though the polygon helpers work in XY;
        /// (0,0,0) to (3,4,0) gives 5.
        /// </summary>
        public double DistanceTo(Point _point)
        {
            double disX = (mX - _point.mX) * (mX - _point.mX);
            double disY = (mY - _point.mY) * (mY - _point.mY);
            double disZ = (mZ - _point.mZ) * (mZ - _point.mZ);
            double s = Math.Sqrt(disX + disY + disZ);
            return s;
        }

    }
    public class Vector
    {
        public double mX;
        public double mY;
        public double mZ;
        public Vector()
        {
            mX = 0;
            mY = 0;
            mZ = 0;
        }
        public Vector(double _x, double _y, double _z)
        {
            mX = _x;
            mY = _y;
            mZ = _z;
        }
        public Vector(Vector _vector)
        {
            mX = _vector.mX;
            mY = _vector.mY;
            mZ = _vector.mZ;
        }
        /// <summary>
        /// Right-handed cross product this × _vecNext. Convert2Clockwise reads only its Z part,
        /// x1*y2 - x2*y1, whose sign gives the turn direction: (1,0,0)×(0,1,0) = (0,0,1), a
        /// counter-clockwise turn.
        /// </summary>
        public Vector Cross(Vector _vecNext)
        {
            var x1 = mX;
            var y1 = mY;
            var z1 = mZ;
            var x2 = _vecNext.mX;
            var y2 = _vecNext.mY;
            var z2 = _vecNext.mZ;

            var xProduct = new Vector(y1 * z2 - y2 * z1, x2 * z1 - x1 * z2, x1 * y2 - x2 * y1);
            return xProduct;
        }
    }
    /// <summary>
    /// Segment whose constructors copy the endpoints, so later edits to the caller's Point objects
    /// do not move the segment.
    /// </summary>
    public class LineSeg
    {
        public Point mStart;
        public Point mEnd;
        public LineSeg()
        {
            mStart = new Point();
            mEnd = new Point();
        }
        public LineSeg(Point _start, Point _end)
        {
            mStart = new Point(_start);
            mEnd = new Point(_end);
        }
        public LineSeg(LineSeg _lineSeg)
        {
            mStart = new Point(_lineSeg.mStart);
            mEnd = new Point(_lineSeg.mEnd);
        }
        /// <summary>
        /// Intersects the two infinite lines in XY, then keeps the point only if it lies strictly
        /// inside both segments; touching at an endpoint, collinear overlap and parallel lines all
        /// give null. The returned point always has Z = 0.
        /// </summary>
        public Point IntersectWith(LineSeg _lineSeg)
        {
            double x1 = mStart.mX, x2 = mEnd.mX, y1 = mStart.mY, y2 = mEnd.mY;
            double x3 = _lineSeg.mStart.mX, x4 = _lineSeg.mEnd.mX, y3 = _lineSeg.mStart.mY, y4 = _lineSeg.mEnd.mY;

            // Determinant of the two direction vectors; it is zero for parallel lines, and the
            // resulting infinite or NaN coordinates then fail the strict test below. Example:
            // (0,0)-(2,2) against (0,2)-(2,0) gives d = 8 and x = 8/8 = 1.
            double d = (y2 * x4 - y2 * x3 - y1 * x4 + y1 * x3 - y4 * x2 + y4 * x1 + y3 * x2 - y3 * x1);
            double x = ((x2 - x1) * (x4 * y3 - x3 * y4) - (x4 - x3) * (x2 * y1 - x1 * y2)) / d;
            // Equals -d, so it is zero in exactly the same cases; in the example above it is -8,
            // and the numerator -8 gives y0 = 1, so the crossing is (1,1).
            double denomY = x2 * y4 - x2 * y3 - x1 * y4 + x1 * y3 - y2 * x4 + y2 * x3 + y1 * x4 - y1 * x3;
            double y0 = ((x2 * y1 - x1 * y2) * (y4 - y3)
                            - (x4 * y3 - x3 * y4) * (y2 - y1)) / denomY;
            // A product (x - x1)*(x - x2) below zero means x lies strictly between x1 and x2; for
            // a vertical segment X cannot tell, so Y is tested instead.
            if ((x1 != x2 ? (x - x1) * (x - x2) : (y0 - y1) * (y0 - y2)) < 0 && (x3 != x4 ? (x - x3) * (x - x4) : (y0 - y3) * (y0 - y4)) < 0)
            {
                return new Point(x, y0, 0);
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Stateless polygon helpers. Boundaries are inclusive in the point-in-polygon tests but
    /// exclusive in the segment-crossing tests, and the methods rely on that difference.
    /// </summary>
    public class GeometrySupporter
    {
        /// <summary>
        /// 得到两个多段线的交集，通过组合得到
        /// </summary>
        /// <param name="poly1"></param>
        /// <param name="poly2"></param>
        /// <returns></returns>
        public static List<Point> GetIntersectionPoly(List<Point> poly1, List<Point> poly2)
        {
            // Collects candidate corners of the overlap, then chains them into a ring and orients
            // it. The candidates are poly1 vertices inside or on poly2, poly2 vertices inside or
            // on poly1, and strict edge crossings. A vertex shared by both polygons is added once
            // from each list.
            List<Point> dots = new List<Point>();

            //包含在里面的点
            for (int i = 0; i < poly1.Count; i++)
            {
                bool isInside = IsPointInsidePolyline(poly1[i], poly2);
                if (isInside)
                {
                    dots.Add(poly1[i]);
                }
            }
            for (int i = 0; i < poly2.Count; i++)
            {
                bool isInside = IsPointInsidePolyline(poly2[i], poly1);
                if (isInside)
                {
                    dots.Add(poly2[i]);
                }
            }
            //遍历交点
            for (int i = 0; i < poly1.Count; i++)
            {
                LineSeg lineseg = null;
                if (i == poly1.Count - 1)
                {
                    // The last index pairs with index 0, so the closing edge of poly1 is also
                    // tested against every edge of poly2.
                    lineseg = new LineSeg(poly1[poly1.Count - 1], poly1[0]);
                }
                else
                {
                    lineseg = new LineSeg(poly1[i], poly1[i + 1]);
                }
                for (int j = 0; j < poly2.Count; j++)
                {
                    // The modulo closes poly2 the same way; crossings are added in edge order,
                    // after all inside vertices.
                    Point point = lineseg.IntersectWith(new LineSeg(poly2[j], poly2[(j + 1) % poly2.Count]));
                    if (point != null)
                    {
                        dots.Add(point);
                    }
                }
            }
            //初始化
            List<bool> usedFlag = new List<bool>();
            for (int i = 0; i < dots.Count; i++)
            {
                usedFlag.Add(false);
            }
            //第一个点一定没被使用
            List<Point> rtpoly = new List<Point>();
            // Disjoint polygons produce no candidates and give an empty list; orientation is
            // skipped.
            if (dots.Count == 0) return rtpoly;
            // The chain starts from the first candidate, which is poly1's first inside vertex when
            // there is one.
            usedFlag[0] = true;
            rtpoly.Add(dots[0]);

            //循环结束条件：所有点都被使用过
            while (AllUsed(usedFlag) == false)
            {
                // Each pass appends at most one point: the first unused candidate, in list order,
                // that shares an edge of either polygon with the last chained point. When several
                // qualify, list order decides which one is taken.
                Point previous = rtpoly[rtpoly.Count - 1];
                for (int n = 0; n < dots.Count; n++)
                {
                    if (usedFlag[n] == false)
                    {
                        Point next = dots[n];
                        //如果再同一边
                        if (OnSameLineSeg(previous, next, poly1)
                            || OnSameLineSeg(previous, next, poly2))
                        {
                            rtpoly.Add(next);
                            usedFlag[n] = true;
                            break;
                        }
                    }
                }
                // If nothing was appended, the last element is still the same object as previous,
                // so the loop ends. Candidates that no edge reaches are then dropped instead of
                // looping forever.
                if (previous == rtpoly[rtpoly.Count - 1]) break;
            }
            //此时是逆时针还是顺时针不确定，需要转一下
            List<Point> rt = Convert2Clockwise(rtpoly);
            //结果
            return rt;
        }


        /// <summary>
        /// 所有的节点是否都已经使用，用于循环结束判断
        /// </summary>
        /// <param name="usedFlag"></param>
        /// <returns></returns>
        public static bool AllUsed(List<bool> usedFlag)
        {
            // Scans the whole list and returns true for an empty list.
            bool flag = true;
            for (int i = 0; i < usedFlag.Count; i++)
            {
                if (usedFlag[i] == false)
                {
                    flag = false;
                }
            }
            return flag;
        }


        /// <summary>
        /// 两个点是否在某个多段线的同一边
        /// </summary>
        /// <param name="previous"></param>
        /// <param name="next"></param>
        /// <param name="poly"></param>
        /// <returns></returns>
        public static bool OnSameLineSeg(Point previous, Point next, List<Point> poly)
        {
            // True when both points lie on a single edge of the closed polygon, the closing edge
            // included; the points need not be its endpoints.
            bool flag = false;
            for (int i = 0; i < poly.Count; i++)
            {
                LineSeg lineseg = null;
                if (i == poly.Count - 1)
                {
                    lineseg = new LineSeg(poly[poly.Count - 1], poly[0]);
                }
                else
                {
                    lineseg = new LineSeg(poly[i], poly[i + 1]);
                }
                if (IsPointOnLineSeg(previous, lineseg) && IsPointOnLineSeg(next, lineseg))
                {
                    flag = true;
                    break;
                }
            }
            return flag;
        }

        /// <summary>
        /// 把几何信息转化为顺时针
        /// 规则：坐标最右边的那个点的坐标最大，那么，他的前一点到他的后一个点是向量，这个向量求和，
        /// 如果Z轴为负数，那么就是顺时针，如果是正数，那么就是逆时针
        /// </summary>
        /// <param name="poly"></param>
        /// <returns></returns>
        public static List<Point> Convert2Clockwise(List<Point> poly)
        {
            // Picks the vertex with the largest X (the first one on ties) and takes the cross
            // product of its incoming and outgoing edges. A negative Z keeps the order; zero or
            // positive Z reverses it into a new list. Example: (0,0),(0,1),(1,1),(1,0) picks
            // (1,1); vec1 = (1,0) and vec2 = (0,-1) give Z = -1, so the order is kept.
            List<Point> rt = new List<Point>();
            //找到最右边的点
            double xMax = double.MinValue;
            int index = -1;
            for (int i = 0; i < poly.Count; i++)
            {
                if (poly[i].mX > xMax)
                {
                    xMax = poly[i].mX;
                    index = i;
                }
            }
            // Index stays -1 only when the list is empty, and then an empty list is returned.
            if (index != -1)
            {
                Point pPre = null;
                Point pi = null, pi1 = null;
                // Wraps around at either end so the chosen vertex always has a predecessor and a
                // successor.
                if (index == 0)
                {
                    pPre = poly[poly.Count - 1];
                    pi = poly[0];
                    pi1 = poly[1];
                }
                else if (index == poly.Count - 1)
                {
                    pPre = poly[poly.Count - 2];
                    pi = poly[poly.Count - 1];
                    pi1 = poly[0];
                }
                else
                {
                    pPre = poly[index - 1];
                    pi = poly[index];
                    pi1 = poly[index + 1];
                }
                if (pPre != null && pi != null && pi1 != null)
                {
                    Vector vec1 = pi.Subtract(pPre);
                    Vector vec2 = pi1.Subtract(pi);
                    Vector vec3 = vec1.Cross(vec2);

                    if (vec3.mZ < 0)
                    {
                        rt.AddRange(poly);
                    }
                    else
                    {
                        for (int i = poly.Count - 1; i >= 0; i--)
                        {
                            rt.Add(poly[i]);
                        }

                    }
                }
            }


            return rt;
        }

        /// <summary>
        /// 判断点是否在线段上
        /// </summary>
        /// <param name="point"></param>
        /// <param name="lineSeg"></param>
        /// <returns></returns>
        public static bool IsPointOnLineSeg(Point point, LineSeg lineSeg)
        {
            // The bounding-box test is exact, then X at the point's Y is compared with a 0.0001
            // tolerance. For a horizontal segment CalcX4PointOnLine returns NaN, and the box test
            // alone decides. That works because any point inside that flat box already has the
            // segment's Y.
            bool flag = false;
            double minX = Math.Min(lineSeg.mStart.mX, lineSeg.mEnd.mX);
            double maxX = Math.Max(lineSeg.mStart.mX, lineSeg.mEnd.mX);
            double minY = Math.Min(lineSeg.mStart.mY, lineSeg.mEnd.mY);
            double maxY = Math.Max(lineSeg.mStart.mY, lineSeg.mEnd.mY);


            if (point.mX <= maxX && point.mX >= minX
                && point.mY <= maxY && point.mY >= minY)
            {
                double x = CalcX4PointOnLine(lineSeg.mStart, lineSeg.mEnd, point.mY);
                if (double.IsNaN(x) || Math.Abs(x - point.mX) < 0.0001)
                {
                    flag = true;
                }
                else
                {
                    flag = false;
                }
            }
            else
            {
                flag = false;
            }
            return flag;
        }
        /// <summary>
        /// 两个多段线是否相交
        /// </summary>
        /// <param name="poly1"></param>
        /// <param name="poly2"></param>
        /// <returns></returns>
        public static bool ArePolylinesIntersect(List<Point> poly1, List<Point> poly2)
        {
            bool flag = false;
            for (int n = 0; n < poly1.Count - 1; n++)
            {
                LineSeg lineseg = new LineSeg(poly1[n], poly1[n + 1]);
                bool isInside = false;
            }
            return flag;
        }

        /// <summary>
        /// poly1能否被容纳在poly2中
        /// </summary>
        /// <param name="poly1"></param>
        /// <param name="poly2"></param>
        /// <returns></returns>
        public static bool IsPolyline1In2(List<Point> poly1, List<Point> poly2)
        {
            // Two checks, both required. First, every poly1 vertex must be inside or on poly2.
            // Second, no poly1 edge may strictly cross a poly2 edge. Edges running along poly2's
            // boundary pass, because only interior crossings count. A unit square inside a 10×10
            // square returns true.
            bool flag = true;
            //判断顶点是否都在poly2里面即可，当poly1和poly2是矩阵的时候这个是正确的，普遍情况现在实用性还没验证
            for (int i = 0; i < poly1.Count; i++)
            {
                if (IsPointInsidePolyline(poly1[i], poly2) == false)
                {
                    flag = false;
                    break;
                }
            }
            if (flag)
            {
                //考虑相交的情况,涉及到线段和线段相交，结果得到交点
                for (int i = 0; i < poly1.Count; i++)
                {
                    // The modulo adds the closing edge from the last vertex back to the first.
                    LineSeg lineseg = new LineSeg(poly1[i], poly1[(i + 1) % poly1.Count]);
                    if (IsLineSegIntersectWithPolyline(lineseg, poly2) != null)
                    {
                        flag = false;
                        break;
                    }
                }
            }

            return flag;
        }


        /// <summary>
        /// 线段是否和多段线相交，如果相交，那么得到交点
        /// </summary>
        /// <param name="lineSeg"></param>
        /// <param name="poly1"></param>
        /// <returns></returns>
        public static Point IsLineSegIntersectWithPolyline(LineSeg lineSeg, List<Point> poly1)
        {
            // Returns the first strict crossing found in poly1's edge order, or null; a touch at
            // an endpoint is not reported.
            Point rt = null;
            for (int i = 0; i < poly1.Count; i++)
            {
                LineSeg lineseg = new LineSeg(poly1[i], poly1[(i + 1) % poly1.Count]);
                Point intersect = lineSeg.IntersectWith(lineseg);
                if (intersect != null)
                {
                    rt = intersect;
                    break;
                }
            }
            return rt;
        }

        /// <summary>
        /// x射线法判断点是否在polyline内部
        /// </summary>
        /// <param name="p"></param>
        /// <param name="polyVer"></param>
        /// <returns></returns>
        public static bool IsPointInsidePolyline(Point p, List<Point> polyVer)
        {
            // Rejects points outside the vertex bounding box first, then casts a ray toward +X and
            // counts crossings; an odd count means inside. A point on any edge returns true at
            // once, and an empty vertex list fails the box test and returns false.
            double minX = double.MaxValue; double minY = double.MaxValue;
            double maxX = double.MinValue; double maxY = double.MinValue;
            for (int i = 0; i < polyVer.Count; i++)
            {
                if (polyVer[i].mX > maxX)
                {
                    maxX = polyVer[i].mX;
                }
                if (polyVer[i].mX < minX)
                {
                    minX = polyVer[i].mX;
                }
                if (polyVer[i].mY > maxY)
                {
                    maxY = polyVer[i].mY;
                }
                if (polyVer[i].mY < minY)
                {
                    minY = polyVer[i].mY;
                }
            }
            bool flag = true;
            if (p.mX >= minX && p.mX <= maxX && p.mY >= minY && p.mY <= maxY)
            {
                if (polyVer.Count == 2)
                {
                    flag = true;
                    //第一种特殊情况，只能形成一个线段的轮廓
                }
                else if (polyVer.Count > 2)
                {
                    //长度大于2情况是常见情况
                    int intersectCount = 0;
                    // Each step looks at the edge from pFrom to pTo together with the following
                    // vertex pNext, wrapping at both ends. Every vertex is therefore visited
                    // exactly once as pTo.
                    for (int j = 0; j < polyVer.Count; j++)
                    {
                        Point pFrom = null;
                        Point pTo = null;
                        Point pNext = null;
                        if (j == 0)
                        {
                            pFrom = polyVer[polyVer.Count - 1];//最后一个顶点
                            pTo = polyVer[0];//第一个顶点
                            pNext = polyVer[1];//第二个顶点
                        }
                        else if (j == polyVer.Count - 1)
                        {
                            pFrom = polyVer[polyVer.Count - 2];//倒数第二个顶点
                            pTo = polyVer[polyVer.Count - 1];//最后一个顶点
                            pNext = polyVer[0];//第一个顶点
                        }
                        else
                        {
                            pFrom = polyVer[j - 1];
                            pTo = polyVer[j];
                            pNext = polyVer[j + 1];
                        }
                        // Zero-length edges from repeated vertices are skipped, so they add
                        // nothing to the count.
                        if (IsEqualTo(pFrom, pTo) == false)
                        {
                            //如果两个点重合就没必要计算了
                            if (IsPointOnLineSeg(pFrom, pTo, p))
                            {
                                return true;   //如果点在线上也算作在
                            }
                            else
                            {
                                // Horizontal edges never count as crossings here; a ray level with
                                // them is handled only through the vertex rule below.
                                if (pFrom.mY != pTo.mY)
                                {
                                    // Edges count only when p's Y lies strictly between their end
                                    // Y values. A ray through a vertex is therefore never counted
                                    // by the two edges meeting there.
                                    if (IsBetween2YNotInclude(pFrom.mY, pTo.mY, p.mY))
                                    {
                                        if (p.mX < CalcX4PointOnLine(pFrom, pTo, p.mY))
                                        {
                                            intersectCount += 1;
                                        }
                                    }
                                }
                                // Vertex rule, applied when the ray hits a vertex to the right of
                                // p. It adds one crossing when the neighbours lie on opposite
                                // sides, and two (which changes nothing) when they lie on the same
                                // side. Example: diamond (0,2),(2,0),(4,2),(2,4) with p = (1,2);
                                // vertex (4,2) has neighbours at Y 0 and 4, giving +1, and no edge
                                // counts, so p is inside.
                                if (IsEqualTo(p.mY, pTo.mY))
                                {
                                    //如果y相等
                                    if (p.mX < pTo.mX)
                                    {
                                        if (OnTheOppoSide(pFrom, pTo, pNext))
                                        {
                                            //按照顺序依次检查经过顶点出去的线段是否在y射线的上下两边，
                                            //如果在两边，交点就+1
                                            intersectCount += 1;
                                        }
                                        else if (OnTheSameSide(pFrom, pTo, pNext))
                                        {
                                            //如果在同边（包括pFrom.mY == pTo.mY的情况），交点就+2
                                            intersectCount += 2;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (intersectCount % 2 == 0)
                    {
                        flag = false;//偶数的交点表示在外部
                    }
                    else
                    {
                        flag = true;//奇数的交点表示在内部
                    }
                }
            }
            else
            {
                flag = false;
            }
            return flag;
        }
        /// <summary>
        /// Absolute tolerance of 0.00001 with no scaling by magnitude, so very large coordinates
        /// compare almost exactly.
        /// </summary>
        public static bool IsEqualTo(double d1, double d2)
        {
            if (Math.Abs(d1 - d2) < 0.00001)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Compares X and Y only; Z is ignored.
        /// </summary>
        public static bool IsEqualTo(Point p1, Point p2)
        {
            if (IsEqualTo(p1.mX, p2.mX) && IsEqualTo(p1.mY, p2.mY))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Inclusive box test, then an exact Y match for horizontal edges or the IsEqualTo
        /// tolerance on X otherwise. For a vertical edge the box has zero width, so X must match
        /// exactly.
        /// </summary>
        public static bool IsPointOnLineSeg(Point fromP, Point toP, Point p)
        {
            double minX = Math.Min(fromP.mX, toP.mX);
            double maxX = Math.Max(fromP.mX, toP.mX);
            double minY = Math.Min(fromP.mY, toP.mY);
            double maxY = Math.Max(fromP.mY, toP.mY);
            if (p.mX >= minX && p.mX <= maxX && p.mY >= minY && p.mY <= maxY)
            {
                if (fromP.mY == toP.mY)
                {
                    if (p.mY == fromP.mY)
                    {
                        //平线上
                        return true;
                    }
                }
                else
                {
                    double x = CalcX4PointOnLine(fromP, toP, p.mY);
                    if (!double.IsNaN(x))
                    {
                        if (IsEqualTo(x, p.mX))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Strict on both ends; it also returns false when the two bounds are equal.
        /// </summary>
        public static bool IsBetween2YNotInclude(double pY1, double pY2, double pY)
        {
            bool flag = false;
            if (pY1 != pY2)
            {
                double minY = Math.Min(pY1, pY2);
                double maxY = Math.Max(pY1, pY2);

                if (pY > minY && pY < maxY)
                {
                    flag = true;
                }
                else
                {
                    flag = false;
                }
            }
            else
            {
                flag = false;
            }
            return flag;

        }

        //已知平面上两点P0（x0，y0），P1（x1，y1），求连线上已知y坐标的一点的x坐标
        public static double CalcX4PointOnLine(Point fromP, Point toP, double pY)
        {
            // Linear interpolation along the infinite line, not clamped to the segment; NaN is
            // returned for a horizontal line. Example: from (0,0) to (4,2) at Y = 1 gives
            // (1-2)*(0-4)/(0-2)+4 = 2.
            double rt = double.NaN;
            if (fromP.mY != toP.mY)
            {
                rt = (pY - toP.mY) * (fromP.mX - toP.mX) / (fromP.mY - toP.mY) + toP.mX;
            }
            return rt;
        }
        /// <summary>
        /// True only when fromP and nextP lie strictly above and below toP, one on each side; any
        /// null argument gives false.
        /// </summary>
        public static bool OnTheOppoSide(Point fromP, Point toP, Point nextP)
        {
            bool flag = false;
            if (fromP != null && toP != null && nextP != null)
            {
                if (fromP.mY > toP.mY && nextP.mY < toP.mY //正的第一种组合
                    || (fromP.mY < toP.mY && nextP.mY > toP.mY)) //正的第二种组合
                {
                    flag = true;
                }
                else
                {
                    flag = false;
                }
            }
            return flag;
        }
        /// <summary>
        /// Inclusive, so a neighbour level with toP counts as the same side. This and OnTheOppoSide
        /// are never both true.
        /// </summary>
        public static bool OnTheSameSide(Point fromP, Point toP, Point nextP)
        {
            bool flag = false;
            if (fromP != null && toP != null && nextP != null)
            {
                if (fromP.mY >= toP.mY && nextP.mY >= toP.mY //负的第一种组合
                    || (fromP.mY <= toP.mY && nextP.mY <= toP.mY)) //负的第二种组合
                {
                    flag = true;
                }
                else
                {
                    flag = false;
                }
            }
            return flag;
        }
    }

    /// <summary>
    /// One paving piece: an outer outline and any hole outlines inside it. The only code that
    /// builds one here is GetClipBrick, which sets mOutside and mInside and marks it non-standard.
    /// </summary>
    public class Brick
    {
        /// <summary>
        /// 长度
        /// </summary>
        public double mLength = 0;
        /// <summary>
        /// 宽度
        /// </summary>
        public double mWidth = 0;
        /// <summary>
        /// 是不是标准矩形
        /// </summary>
        public bool mIsStandardRectangle = true;
        /// <summary>
        /// 规则时用到的外框定义
        /// </summary>
        public List<Point> mOutside = new List<Point>();
        /// <summary>
        /// 规则是有多个边界，多个边界之间不可交叉
        /// </summary>
        public List<List<Point>> mInside = new List<List<Point>>();
    }


    /// <summary>
    /// 创建铺装砖石
    /// </summary>
    public class statistics
    {
        /// <summary>
        /// Must be ordered across the area, because consecutive entries bound one row of cells, and
        /// likewise for mVertical with columns.
        /// </summary>
        public List<LineSeg> mHorizontal = new List<LineSeg>();
        public List<LineSeg> mVertical = new List<LineSeg>();
        /// <summary>
        /// 装饰面外边线
        /// </summary>
        public List<Point> mFinishSurfaceLinesOutside = new List<Point>();
        /// <summary>
        /// 装饰面所有内边线
        /// </summary>
        public List<List<Point>> mFinishSurfaceLinesInside = new List<List<Point>>();
        /// <summary>
        /// 装饰面内是砖石，还有不完整的砖石，需要和装饰面外边线相交
        /// </summary>
        public List<Brick> mBricks = new List<Brick>();
        


        /// <summary>
        /// 砖块统计,把目标区域分解成为水平线条*垂直线条当矩阵
        /// </summary>
        public void BricksStatistic()
        {
            // Corners are taken in the order H∩V, H'∩V, H'∩V', H∩V' so that they walk round the
            // cell. Results are appended to mBricks without clearing it first, so a second call
            // adds every brick again.
            for (int i = 0; i < mHorizontal.Count - 1; i++)
            {
                LineSeg lineH = mHorizontal[i];
                LineSeg lineHNext = mHorizontal[i + 1];

                for (int j = 0; j < mVertical.Count - 1; j++)
                {
                    LineSeg lineV = mVertical[j];
                    LineSeg lineVNext = mVertical[j + 1];

                    Point p1 = lineH.IntersectWith(lineV);
                    Point p2 = lineHNext.IntersectWith(lineV);
                    Point p3 = lineHNext.IntersectWith(lineVNext);
                    Point p4 = lineH.IntersectWith(lineVNext);
                    // A cell is built only when all four crossings exist. Since IntersectWith
                    // rejects touches at segment ends, grid lines must run past one another.
                    if (p1 != null && p2 != null && p3 != null && p4 != null)
                    {
                        List<Point> grid = new List<Point>();
                        grid.Add(p1);
                        grid.Add(p2);
                        grid.Add(p3);
                        grid.Add(p4);
                        Brick brick=null;
                        // A cell lying wholly inside the outer boundary is clipped only by the
                        // inner boundaries.
                        if (GeometrySupporter.IsPolyline1In2(grid,mFinishSurfaceLinesOutside))
                        {
                            brick = GetClipBrick(grid,mFinishSurfaceLinesInside);
                        }
                        else if (GeometrySupporter.ArePolylinesIntersect(grid,mFinishSurfaceLinesOutside))
                        {
                            //如果不能容得下，但是有交集，那么得到交集，然后把交集当grid使用，然后正常处理即可
                            List<Point> intersectionPoly = GeometrySupporter.GetIntersectionPoly(grid, mFinishSurfaceLinesOutside);
                            brick = GetClipBrick(intersectionPoly,mFinishSurfaceLinesInside);
                        }
                        else
                        {
                            //什么都不做
                            continue;
                        }
                        if (brick!=null)
                        {
                            mBricks.Add(brick);
                        }
                        else
                        {
                            //要么容纳得下，啊要么大概相交，但无论如何有交集就可生成
                        }
                    }
                    else
                    {
                        //要么没有构建grid，没啥大不了的
                    }
                }
            }
        }

        /// <summary>
        /// 每个砖块的裁剪
        /// </summary>
        /// <param name="grid">这是最小单元的砖块尺寸，根据摆放的方式切割完后砖是什么尺寸就是什么尺寸</param>
        /// <param name="finishSurfaceLinesInside">装饰面所有的内边线</param>
        public Brick GetClipBrick(List<Point> grid, List<List<Point>> finishSurfaceLinesInside)
        {
            //先切割装饰面的外边线
            List<Point> rt = new List<Point>();
            // Starts from a new list holding the cell's points, so reassigning rt below never
            // alters the caller's grid.
            rt.AddRange(grid);
            List<List<Point>> internalClip = new List<List<Point>>();
            for (int i = 0; i < finishSurfaceLinesInside.Count; i++)
            {
                bool flag = GeometrySupporter.ArePolylinesIntersect(rt, finishSurfaceLinesInside[i]);
                if (flag == true)
                {
                    //可以让砖块相交
                    rt = GeometrySupporter.GetIntersectionPoly(rt,finishSurfaceLinesInside[i]);
                }
                else
                {
                    //如果没有相交，那么是在外部，还是在内部，得弄清楚
                    bool flag1 = GeometrySupporter.IsPolyline1In2(finishSurfaceLinesInside[i], grid);
                    // Containment is tested against the original grid, not the possibly narrowed
                    // rt; each inner boundary found inside it is kept as a hole.
                    if (flag1)
                    {
                        //内部框把砖块包围了
                        internalClip.Add(finishSurfaceLinesInside[i]);
                    }
                    else
                    {
                        //包围砖块的区域在内部框的区域外边，什么都不做
                    }
                }
            }
            // A new Brick is returned on every call; mLength and mWidth keep their default of 0.
            Brick brick = new Brick();
            brick.mIsStandardRectangle = false;
            brick.mOutside = rt;
            brick.mInside = internalClip;
            return brick;
        }
    }
}
