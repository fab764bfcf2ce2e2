/*
 * Static helpers for a point-cloud section tool that runs inside AutoCAD. They look up unit
 * scales, move 4x4 matrices between float buffers and Matrix3d, and set up section geometry from
 * an axis index (0, 1 or 2 for X, Y or Z). The section helpers fit together as a chain.
 * Get_FirstSeg_Init gives a segment across the extents. Get_EyeDirEnum_Init and Get_Thickness_Init
 * give a viewing direction and depth. Calc_Vertices extrudes the segment into four vertices, which
 * Get_Thickness and Get_MajorMinor then measure. Other helpers read skeleton lines from model
 * space, flatten selected entities onto a coordinate plane, voxel-downsample large clouds, pick a
 * thinning gap, build MD5 request tokens, and probe loaded modules, an external checker and admin
 * rights.
 */
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using ApplicationServices = Autodesk.AutoCAD.ApplicationServices;
using Acap = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using System.Collections.Generic;
using Core.Src.Slice;
using System.Linq;
using System;
using Core.Src.Input;
using System.Diagnostics;
using Core.Src.Comm;
using System.Security.Cryptography;
using EditorInput = Autodesk.AutoCAD.EditorInput;
// using Core.Src.Comm.Update;
// using Core.Src.UserControls.Ucs_Left_Comply;
using System.Security.Principal;
// using Range = Autodesk.AutoCAD.DatabaseServices.Range;
namespace Core.Src.Support
{
/// <summary>
/// Holds no fields, so nothing carries over between calls. Only Project and its private helpers
/// need an instance; everything else is static.
/// </summary>
public class SupportUniversal
{
    #region GetScale
    /// <summary>
    /// The factor is 1 when the reader's metadata flag says millimetres and 1000 when the flag is
    /// false. A null reader, an unrecognised reader type, or a DxfPts reader with a type other than
    /// "Display" or "Whole" all keep the default of 1.
    /// </summary>
    public static double GetScale(Reader reader, string type = "Display")
    {
        double scale = 1;
        if (reader != null)
        {
            // Each `as` cast yields null unless the reader is that type, so only the first
            // matching branch below sets the scale.
            Las_Liblas las_Liblas = reader as Las_Liblas;
            Las_Pdal las_Pdal = reader as Las_Pdal;
            Pts pts = reader as Pts;
            DxfPts dxf = reader as DxfPts;
            if (las_Liblas != null) scale = las_Liblas.mMetadata.mUnitLas_mm ? 1 : 1000;
            else if (las_Pdal != null) scale = las_Pdal.mMetadata.mUnitLas_mm ? 1 : 1000;
            else if (pts != null) scale = pts.mMetadata.mUnitPts_mm ? 1 : 1000;
            else if (dxf != null)
            {
                // For DxfPts the type string picks which flag counts: "Display" reads the DXF unit
                // flag and "Whole" reads the points unit flag. The match is exact and
                // case-sensitive.
                if (type == "Display") scale = dxf.mMetadata.mUnitDxf_mm ? 1 : 1000;
                else if (type == "Whole") scale = dxf.mMetadata.mUnitPts_mm ? 1 : 1000;
            }
        }
        return scale;
    }

    #endregion
    #region GetExt
    /// <summary>
    /// Grows one Extents3d over every point of every collection, giving their joint axis-aligned
    /// box. For example, {(0,0,0),(2,1,0)} and {(-1,5,3)} give min (-1,0,0) and max (2,5,3).
    /// </summary>
    public static Extents3d GetExt(List<Point3dCollection> ps)
    {
        Extents3d ext = new Extents3d();
        for (int i = 0; i < ps.Count; i++)
        {
            for (int j = 0; j < ps[i].Count; j++)
            {
                ext.AddPoint(ps[i][j]);
            }
        }
        return ext;
    }
    #endregion

    #region 数据转换<List -> float[]>
    /// <summary>
    /// 将传入的double类型List转换为float[]类型
    /// </summary>
    /// <param name="list"></param>
    /// <returns></returns>
    public static float[] ConvertList2Arr(List<double> list)
    {
        // Each double is narrowed to float, so precision beyond roughly seven significant digits
        // is lost, and magnitudes outside float range become infinity.
        float[] arr = new float[list.Count];
        for (int i = 0; i < list.Count; i++)
        {
            arr[i] = (float)list[i];
        }
        return arr;
    }

    #endregion

    #region 数据转换<Matrix3d <-> Ptr>
    /// <summary>
    /// 将传入的Ptr转换为Matrix3d
    /// </summary>
    /// <param name="intPtr"></param>
    /// <returns></returns>
    public static unsafe Matrix3d ConvertPtr2Mat_3x3(IntPtr intPtr)
    {
        // The caller must make sure the pointer addresses at least nine readable floats, read in
        // row order.
        float* realPtr = (float*)intPtr.ToPointer();
        // The nine values fill the upper-left 3x3 block, with zero translation and a last row of
        // 0,0,0,1, so the result only rotates or scales. For example, a buffer holding 1..9 gives
        // a first row of 1,2,3,0.
        double[] data = new double[16]
                        {
                            realPtr[0], realPtr[1], realPtr[2], 0,
                            realPtr[3], realPtr[4], realPtr[5], 0,
                            realPtr[6], realPtr[7], realPtr[8], 0,
                            0, 0, 0, 1,
                        };
        Matrix3d matrix3d = new Matrix3d(data);

        return matrix3d;
    }
    /// <summary>
    /// 将传入的Ptr转换为Matrix3d
    /// </summary>
    /// <param name="intPtr"></param>
    /// <returns></returns>
    public static unsafe Matrix3d ConvertPtr2Mat_4x4(IntPtr intPtr)
    {
        // Needs sixteen readable floats, copied in buffer order. This is the layout
        // ConvertMat2Ptr_4x4 writes, so a round trip loses only float precision.
        float* realPtr = (float*)intPtr.ToPointer();
        double[] data = new double[16]
                        {
                            realPtr[0],realPtr[1],realPtr[2],realPtr[3],
                            realPtr[4],realPtr[5],realPtr[6],realPtr[7],
                            realPtr[8],realPtr[9],realPtr[10],realPtr[11],
                            realPtr[12],realPtr[13],realPtr[14],realPtr[15],
                        };
        Matrix3d matrix3d = new Matrix3d(data);

        return matrix3d;
    }

    public static unsafe IntPtr ConvertMat2Ptr_4x4(Matrix3d mat)
    {
        // ToArray yields the sixteen entries in the order the 4x4 reader above consumes them; each
        // is narrowed to float below.
        double[] data_dbl = mat.ToArray();
        float[] data = new float[16]
                        {
                            (float)data_dbl[0], (float)data_dbl[1], (float)data_dbl[2], (float)data_dbl[3],
                            (float)data_dbl[4], (float)data_dbl[5], (float)data_dbl[6], (float)data_dbl[7],
                            (float)data_dbl[8], (float)data_dbl[9], (float)data_dbl[10], (float)data_dbl[11],
                            (float)data_dbl[12], (float)data_dbl[13], (float)data_dbl[14], (float)data_dbl[15],
                        };
        // AllocHGlobal memory is not collected by the garbage collector. The caller owns the
        // returned pointer and must release it with Marshal.FreeHGlobal, or each call leaves 64
        // bytes (16 floats) allocated.
        IntPtr intPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(data.Length * sizeof(float));
        System.Runtime.InteropServices.Marshal.Copy(data, 0, intPtr, data.Length);
        return intPtr;
    }
    #endregion 

    #region SecPrompt相关init计算
    /// <summary>
    /// 根据ext4Loc和majorIndex获取initPs
    /// </summary>
    /// <param name="psExt_4Loc"></param>
    /// <param name="majorIndex"></param>
    /// <returns></returns>
    public static Point3dCollection Get_FirstSeg_Init(Extents3d psExt_4Loc, int majorIndex)
    {
        // Returns a segment through the box centre that spans one full axis. For majorIndex 0 it
        // runs along Y at the centre X and Z; for 1 and 2 it runs along X at the centre Y and Z.
        // An unknown index returns an empty collection.
        Point3dCollection initPs = new Point3dCollection();
        double x = (psExt_4Loc.MinPoint.X + psExt_4Loc.MaxPoint.X) / 2;
        double y = (psExt_4Loc.MinPoint.Y + psExt_4Loc.MaxPoint.Y) / 2;
        double z = (psExt_4Loc.MinPoint.Z + psExt_4Loc.MaxPoint.Z) / 2;
        if (majorIndex == 0)
        {
            // Example: extents (0,0,0)-(10,20,4) with majorIndex 0 give (5,0,2) and (5,20,2).
            initPs.Add(new Point3d(x, psExt_4Loc.MinPoint.Y, z));
            initPs.Add(new Point3d(x, psExt_4Loc.MaxPoint.Y, z));
        }
        else if (majorIndex == 1)
        {
            initPs.Add(new Point3d(psExt_4Loc.MinPoint.X, y, z));
            initPs.Add(new Point3d(psExt_4Loc.MaxPoint.X, y, z));
        }
        else if (majorIndex == 2)
        {
            initPs.Add(new Point3d(psExt_4Loc.MinPoint.X, y, z));
            initPs.Add(new Point3d(psExt_4Loc.MaxPoint.X, y, z));
        }
        return initPs;
    }
    /// <summary>
    /// 根据传入的majorIndex获取Line的方向
    /// </summary>
    /// <param name="majorIndex"></param>
    /// <returns></returns>
    public static Vector3d Get_VerticalDirVec_Init(int majorIndex)
    {
        // Index 0 gives -Z, 1 gives +Z and 2 gives +Y; any other index keeps the zero vector.
        Vector3d verticalVec = new Vector3d(0, 0, 0);
        if (majorIndex == 0) verticalVec = -Vector3d.ZAxis;
        else if (majorIndex == 1) verticalVec = +Vector3d.ZAxis;
        else if (majorIndex == 2) verticalVec = +Vector3d.YAxis;
        return verticalVec;
    }
    /// <summary>
    /// 根据majorIndex获取Ucs视线方向
    /// </summary>
    /// <param name="majorIndex"></param>
    /// <returns></returns>
    public static DirEnum Get_EyeDirEnum_Init(int majorIndex)
    {
        // Index 0 looks along +X, 1 along +Y and 2 down -Z, as ConvertEnum2Vec_Dir maps them.
        // Other indices give None, which that converter turns into a zero vector, so Calc_Vertices
        // then does not extrude.
        DirEnum dirEnum = DirEnum.None;
        if (majorIndex == 0) dirEnum = DirEnum.Left2Right;
        else if (majorIndex == 1) dirEnum = DirEnum.Front2Back;
        else if (majorIndex == 2) dirEnum = DirEnum.Up2Down;
        return dirEnum;
    }

    /// <summary>
    /// 根据传入的视线方向获取初始化的Section厚度
    /// </summary>
    /// <param name="eyeDirEnum"></param>
    /// <returns></returns>
    public static double Get_Thickness_Init(DirEnum eyeDirEnum)
    {
        // NaN is the result for None and for any direction not listed. Calc_Vertices checks for
        // NaN and then returns only the two segment points. The four horizontal directions share
        // one default from InfoSec, and Up2Down uses another.
        double thickness_Init = double.NaN;
        if (eyeDirEnum == DirEnum.Left2Right || eyeDirEnum == DirEnum.Right2Left ||
            eyeDirEnum == DirEnum.Front2Back || eyeDirEnum == DirEnum.Back2Front)
            thickness_Init = InfoSec.mLrFb_SecDefaultThickness;
        else if (eyeDirEnum == DirEnum.Up2Down)
            thickness_Init = InfoSec.mUd_SecDefaultThickness;
        return thickness_Init;
    }
    #endregion 

    #region Section Size相关计算
    #region IList_Point2Collec_Point
    /// <summary>
    /// 将IList点集转换为Point3dCollection点集
    /// </summary>
    /// <param name="vertices_IList"></param>
    /// <returns></returns>
    public static Point3dCollection ConvertIList2Collec_Point(IList<Point3d> vertices_IList)
    {
        Point3dCollection vertices = new Point3dCollection();
        for (int i = 0; i < vertices_IList.Count; i++)
        {
            vertices.Add(vertices_IList[i]);
        }
        return vertices;
    }
    #endregion
    #region Section Thickness & MajorMinor
    /// <summary>
    /// 根据majorIndex与Section顶点获取厚度
    /// </summary>
    /// <param name="majorIndex"></param>
    /// <param name="vertices"></param>
    /// <returns></returns>
    public static double Get_Thickness(int majorIndex, Point3dCollection vertices)
    {
        // Measures the gap between vertices 1 and 2 along the majorIndex axis, which is the
        // extrusion depth in Calc_Vertices' layout. Example: vertices (0,10,0) and (5,10,0) with
        // index 0 give 5. Needs at least three vertices; an unknown index returns NaN.
        double thickness = double.NaN;
        if (majorIndex == 0) thickness = Math.Abs(vertices[2].X - vertices[1].X);
        else if (majorIndex == 1) thickness = Math.Abs(vertices[2].Y - vertices[1].Y);
        else if (majorIndex == 2) thickness = Math.Abs(vertices[2].Z - vertices[1].Z);
        return thickness;
    }
    /// <summary>
    /// 根据majorIndex获取Section顶点在主方向与次方向上的范围
    /// </summary>
    /// <param name="majorIndex"></param>
    /// <param name="vertices"></param>
    /// <returns></returns>
    public static List<double> Get_MajorMinor(int majorIndex, Point3dCollection vertices)
    {
        // Needs at least four vertices; only the first four set each axis's range.
        List<double> xs = new List<double>() { vertices[0].X, vertices[1].X, vertices[2].X, vertices[3].X };
        List<double> ys = new List<double>() { vertices[0].Y, vertices[1].Y, vertices[2].Y, vertices[3].Y };
        List<double> zs = new List<double>() { vertices[0].Z, vertices[1].Z, vertices[2].Z, vertices[3].Z };
        double minX = Min(xs);
        double maxX = Max(xs);
        double minY = Min(ys);
        double maxY = Max(ys);
        double minZ = Min(zs);
        double maxZ = Max(zs);
        // NaN marks the parts left unfilled: index 2 has no minor range, and an unknown index
        // leaves all four values NaN.
        double majorMin = double.NaN, majorMax = double.NaN, minorMin = double.NaN, minorMax = double.NaN;
        if (majorIndex == 0)
        {
            majorMin = minX;
            majorMax = maxX;
            minorMin = minY;
            minorMax = maxY;
        }
        else if (majorIndex == 1)
        {
            majorMin = minY;
            majorMax = maxY;
            minorMin = minX;
            minorMax = maxX;
        }
        else if (majorIndex == 2)
        {
            majorMin = minZ;
            majorMax = maxZ;
            minorMin = double.NaN;
            minorMax = double.NaN;
        }
        // The order is fixed as [majorMin, majorMax, minorMin, minorMax], so callers read by
        // position. For example, vertices spanning X 0..5 and Y 0..10 with index 0 give
        // [0,5,0,10].
        List<double> majorMinor = new List<double>() { majorMin, majorMax, minorMin, minorMax };
        return majorMinor;
    }
    /// <summary>
    /// Returns double.MaxValue for a null or empty list, so that value must not be read as a real
    /// coordinate. Max below mirrors this with double.MinValue.
    /// </summary>
    private static double Min(List<double> vals)
    {
        double min = double.MaxValue;
        if (vals != null && vals.Count != 0)
        {
            for (int i = 0; i < vals.Count; i++)
            {
                if (vals[i] < min) min = vals[i];
            }
        }
        return min;
    }
    private static double Max(List<double> vals)
    {
        double max = double.MinValue;
        if (vals != null && vals.Count != 0)
        {
            for (int i = 0; i < vals.Count; i++)
            {
                if (vals[i] > max) max = vals[i];
            }
        }
        return max;
    }
    #endregion
    #region Section Vertices
    /// <summary>
    /// 根据首段、视线方向与厚度计算Section的四顶点
    /// </summary>
    /// <param name="firstSeg"></param>
    /// <param name="eyeDirVec"></param>
    /// <param name="thickness"></param>
    /// <returns></returns>
    public static Point3dCollection Calc_Vertices(Point3dCollection firstSeg, Vector3d eyeDirVec, double thickness)
    {
        // firstSeg[0] and firstSeg[1] are read before the count check, so fewer than two points
        // throws. More than two points suppresses the extrusion.
        Point3dCollection vertices = new Point3dCollection() { firstSeg[0], firstSeg[1] };
        // Extrudes only with exactly two points, a non-zero direction and a numeric thickness.
        // Otherwise it returns just the segment, which is how a None direction or the NaN default
        // thickness passes through.
        if (firstSeg.Count == 2 && eyeDirVec != new Vector3d(0, 0, 0) && !double.IsNaN(thickness))
        {
            // The end point is shifted before the start point, so vertices 0-1-2-3 walk around the
            // rectangle instead of crossing it. Example: (0,0,0),(0,10,0) with eye +X and
            // thickness 5 give (0,0,0),(0,10,0),(5,10,0),(5,0,0).
            vertices.Add(firstSeg[1] + eyeDirVec * thickness);
            vertices.Add(firstSeg[0] + eyeDirVec * thickness);
        }
        return vertices;
    }
    public static Point3dCollection Calc_Vertices(Point3dCollection firstSeg, DirEnum eyeDirEnum, double thickness)
    {
        // Turns the enum into a unit axis vector first; None gives a zero vector, so only the
        // segment comes back.
        Vector3d eyeDirVec = ConvertEnum2Vec_Dir(eyeDirEnum);
        return Calc_Vertices(firstSeg, eyeDirVec, thickness);
    }
    #endregion
    #region DirEnum转换
    /// <summary>
    /// 将方向枚举转换为向量
    /// </summary>
    /// <param name="dirEnum"></param>
    /// <returns></returns>
    public static Vector3d ConvertEnum2Vec_Dir(DirEnum dirEnum)
    {
        // Only five directions are mapped; Up2Down is -Z and there is no upward direction. An
        // unmatched value keeps the zero vector.
        Vector3d dirVec = new Vector3d(0, 0, 0);
        if (dirEnum == DirEnum.Left2Right) dirVec = Vector3d.XAxis;
        else if (dirEnum == DirEnum.Right2Left) dirVec = -Vector3d.XAxis;
        else if (dirEnum == DirEnum.Front2Back) dirVec = Vector3d.YAxis;
        else if (dirEnum == DirEnum.Back2Front) dirVec = -Vector3d.YAxis;
        else if (dirEnum == DirEnum.Up2Down) dirVec = -Vector3d.ZAxis;
        else if (dirEnum == DirEnum.None) dirVec = new Vector3d(0, 0, 0);
        return dirVec;
    }
    /// <summary>
    /// 将向量转换为方向枚举
    /// </summary>
    /// <param name="dirVec"></param>
    /// <returns></returns>
    public static DirEnum ConvertVec2Enum_Dir(Vector3d dirVec)
    {
        // Inverts ConvertEnum2Vec_Dir for the five axis vectors. Any other vector, such as +Z or a
        // diagonal, matches no branch and yields None.
        DirEnum dirEnum = DirEnum.None;
        if (dirVec == -Vector3d.ZAxis) dirEnum = DirEnum.Up2Down;
        else if (dirVec == Vector3d.XAxis) dirEnum = DirEnum.Left2Right;
        else if (dirVec == -Vector3d.XAxis) dirEnum = DirEnum.Right2Left;
        else if (dirVec == Vector3d.YAxis) dirEnum = DirEnum.Front2Back;
        else if (dirVec == -Vector3d.YAxis) dirEnum = DirEnum.Back2Front;
        else if (dirVec == new Vector3d(0, 0, 0)) dirEnum = DirEnum.None;
        return dirEnum;
    }
    /// <summary>
    /// 将字符串转换为方向枚举
    /// </summary>
    /// <param name="dirStr"></param>
    /// <returns></returns>
    public static DirEnum ConvertStr2Enum_Dir(string dirStr)
    {
        // Exact, case-sensitive match on the enum names. Anything else, including null, yields
        // None.
        DirEnum dirEnum = DirEnum.None;
        if (dirStr == "Up2Down") dirEnum = DirEnum.Up2Down;
        else if (dirStr == "Left2Right") dirEnum = DirEnum.Left2Right;
        else if (dirStr == "Right2Left") dirEnum = DirEnum.Right2Left;
        else if (dirStr == "Front2Back") dirEnum = DirEnum.Front2Back;
        else if (dirStr == "Back2Front") dirEnum = DirEnum.Back2Front;
        else if (dirStr == "None") dirEnum = DirEnum.None;
        return dirEnum;
    }
    /// <summary>
    /// 根据majorIndex获取SecPrompt的法向量
    /// </summary>
    /// <param name="majorIndex"></param>
    /// <returns></returns>
    public static Vector3d Get_NormalVec_SecPromt(int majorIndex)
    {
        // Indices 0 and 1 use +Z, a plane parallel to XY, and index 2 uses -Y, a plane parallel to
        // XZ. These match the rectangles built in Get_OffsetVertices_Minify_SecPrompt; an unknown
        // index gives a zero vector.
        Vector3d normalVec = new Vector3d(0, 0, 0);
        if (majorIndex == 0 || majorIndex == 1) normalVec = Vector3d.ZAxis;
        else if (majorIndex == 2) normalVec = -Vector3d.YAxis;
        return normalVec;
    }
    #endregion
    #region Section OffsetCenter
    #region 偏移的目标Point集合
    /// <summary>
    /// 获取Section4Loc基于的Point集合
    /// </summary>
    /// <param name="ps"></param>
    /// <param name="majorIndex"></param>
    /// <param name="offsetVal"></param>
    /// <returns></returns>
    public static Point3dCollection Get_OffsetVertices_Minify_SecPrompt(Point3dCollection vertices, int majorIndex, double offsetVal)
    {
        #region 框范围
        // Only the box's min and max corners are used, so the order of the input vertices does not
        // matter.
        Extents3d ext = new Extents3d();
        for (int i = 0; i < vertices.Count; i++)
        {
            ext.AddPoint(vertices[i]);
        }

        Point3d minP = ext.MinPoint;
        Point3d maxP = ext.MaxPoint;
        // 先求出Section4Loc 的字面四顶点
        Point3d p0 = Point3d.Origin, p1 = Point3d.Origin, p2 = Point3d.Origin, p3 = Point3d.Origin;
        // For indices 0 and 1 the rectangle lies on the face z = minZ and spans X and Y; for index
        // 2 it lies on y = minY and spans X and Z. Corners p0..p3 go around from the min corner.
        if (majorIndex == 0 || majorIndex == 1)
        {
            p0 = new Point3d(minP.X, minP.Y, minP.Z);
            p1 = new Point3d(maxP.X, minP.Y, minP.Z);
            p2 = new Point3d(maxP.X, maxP.Y, minP.Z);
            p3 = new Point3d(minP.X, maxP.Y, minP.Z);
        }
        else if (majorIndex == 2)
        {
            p0 = new Point3d(minP.X, minP.Y, minP.Z);
            p1 = new Point3d(maxP.X, minP.Y, minP.Z);
            p2 = new Point3d(maxP.X, minP.Y, maxP.Z);
            p3 = new Point3d(minP.X, minP.Y, maxP.Z);
        }
        #endregion
        #region 向量集合
        // Each vector points from its corner into the rectangle with unit components, so every
        // corner moves offsetVal along both in-plane axes. Example: X 0..10, Y 0..4 and offset 1
        // give (1,1),(9,1),(9,3),(1,3); a negative offset enlarges instead. An index outside 0..2
        // gives an empty list, and vs[0] then throws.
        List<Vector3d> vs = Get_OffsetVecs_Minify(majorIndex);
        Point3d newPs0 = p0 + vs[0] * offsetVal;
        Point3d newPs1 = p1 + vs[1] * offsetVal;
        Point3d newPs2 = p2 + vs[2] * offsetVal;
        Point3d newPs3 = p3 + vs[3] * offsetVal;
        #endregion
        return new Point3dCollection() { newPs0, newPs1, newPs2, newPs3 };
    }

    /// <summary>
    /// 获取指定值的向量集合
    /// </summary>
    /// <param name="majorIndex"></param>
    /// <returns></returns>
    public static List<Vector3d> Get_OffsetVecs_Minify(int majorIndex)
    {
        // The vector order must match corners p0..p3: min-min first, then around the rectangle, so
        // each corner moves inward.
        List<Vector3d> vs = new List<Vector3d>();
        if (majorIndex == 0 || majorIndex == 1)
        {
            vs.Add(new Vector3d(1, 1, 0));
            vs.Add(new Vector3d(-1, 1, 0));
            vs.Add(new Vector3d(-1, -1, 0));
            vs.Add(new Vector3d(1, -1, 0));
        }
        else if (majorIndex == 2)
        {
            vs.Add(new Vector3d(1, 0, 1));
            vs.Add(new Vector3d(-1, 0, 1));
            vs.Add(new Vector3d(-1, 0, -1));
            vs.Add(new Vector3d(1, 0, -1));
        }
        return vs;
    }
    #endregion
    #endregion
    #region Section平移向量
    /// <summary>
    /// 获取Section4Loc的平移向量
    /// </summary>
    /// <param name="majorIndex"></param>
    /// <returns></returns>
    public static Vector3d Get_TranslationVec_SecPs4Display(int majorIndex)
    {
        // Index 0 or 2 shifts along Y and index 1 along X, scaled by the shared
        // InfoSecPs.mSecPs_Offset. An unknown index gives a zero vector.
        Vector3d translationVec = new Vector3d(0, 0, 0);
        if (majorIndex == 0) translationVec = Vector3d.YAxis;
        else if (majorIndex == 1) translationVec = Vector3d.XAxis;
        else if (majorIndex == 2) translationVec = Vector3d.YAxis;

        return translationVec * InfoSecPs.mSecPs_Offset;
    }
    #endregion
    #region VptrDirEnum相关
    /// <summary>
    /// 获取指定的VptrDirEnum平移向量
    /// </summary>
    /// <param name="majorIndex"></param>
    /// <param name="vptrDirEnum"></param>
    /// <returns></returns>
    public static Vector2d Get_TranslationVec_VptrCenter(int majorIndex, DirEnum vptrDirEnum)
    {
        // A 2D shift whose sign follows the viewing direction, so opposite directions move the
        // centre opposite ways. For example, majorIndex 0 with Left2Right gives (-offset,0) and
        // with Right2Left gives (offset,0). Unlisted pairs give zero.
        Vector2d translationVec = new Vector2d(0, 0);
        if (majorIndex == 0)
        {
            if (vptrDirEnum == DirEnum.Left2Right) translationVec = -Vector2d.XAxis;
            else if (vptrDirEnum == DirEnum.Right2Left) translationVec = Vector2d.XAxis;
        }
        else if (majorIndex == 1)
        {
            if (vptrDirEnum == DirEnum.Front2Back) translationVec = Vector2d.XAxis;
            else if (vptrDirEnum == DirEnum.Back2Front) translationVec = -Vector2d.XAxis;
        }
        else if (majorIndex == 2)
        {
            if (vptrDirEnum == DirEnum.Up2Down) translationVec = Vector2d.YAxis;
        }
        return translationVec * InfoSecPs.mSecPs_Offset;
    }
    /// <summary>
    /// 传入的VptrDir有所改变
    /// </summary>
    /// <param name="vptrDirEnum_Old"></param>
    /// <param name="vptrDirEnum_New"></param>
    /// <returns></returns>
    public static bool IsVptrDirChanged(DirEnum vptrDirEnum_Old, DirEnum vptrDirEnum_New)
    {
        // True only for a flip to the opposite direction on the same axis. None on either side,
        // identical values, Up2Down, or a switch between axes (such as Left2Right to Front2Back)
        // all return false.
        bool isChanged = false;
        if (vptrDirEnum_Old != DirEnum.None && vptrDirEnum_New != DirEnum.None && vptrDirEnum_Old != vptrDirEnum_New)
        {
            if (vptrDirEnum_Old == DirEnum.Left2Right && vptrDirEnum_New == DirEnum.Right2Left) isChanged = true;
            else if (vptrDirEnum_Old == DirEnum.Right2Left && vptrDirEnum_New == DirEnum.Left2Right) isChanged = true;
            else if (vptrDirEnum_Old == DirEnum.Front2Back && vptrDirEnum_New == DirEnum.Back2Front) isChanged = true;
            else if (vptrDirEnum_Old == DirEnum.Back2Front && vptrDirEnum_New == DirEnum.Front2Back) isChanged = true;
        }
        return isChanged;
    }
    #endregion

    #region JigSave相关
    /// <summary>
    /// 此变换矩阵用于确保Section处于正确的视角
    /// </summary>
    /// <param name="majorIndex"></param>
    /// <param name="eyeDirEnum"></param>
    /// <returns></returns>
    public static Matrix3d Get_MapMat(int majorIndex, DirEnum eyeDirEnum)
    {
        // AlignCoordinateSystem maps the world axes onto the listed target axes. For example,
        // majorIndex 0 with Left2Right sends X to -Z, Y to -X and Z to Y. Unmatched pairs, and
        // index 2 with Up2Down, stay identity.
        Matrix3d mapMat = Matrix3d.Identity;

        if(majorIndex == 0)
        {
            if (eyeDirEnum == DirEnum.Left2Right)
                mapMat = Matrix3d.AlignCoordinateSystem(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis,
                                 Point3d.Origin, -Vector3d.ZAxis, -Vector3d.XAxis, Vector3d.YAxis);
            else if (eyeDirEnum == DirEnum.Right2Left)
                mapMat = Matrix3d.AlignCoordinateSystem(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis,
                                 Point3d.Origin, Vector3d.ZAxis, Vector3d.XAxis, Vector3d.YAxis);
        }
        else if(majorIndex == 1)
        {
            // Front2Back keeps X, sends Y to -Z and Z to Y; Back2Front also negates X and the new
            // Y.
            if (eyeDirEnum == DirEnum.Front2Back)
                mapMat = Matrix3d.AlignCoordinateSystem(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis,
                                 Point3d.Origin, Vector3d.XAxis, -Vector3d.ZAxis, Vector3d.YAxis);
            else if (eyeDirEnum == DirEnum.Back2Front)
                mapMat = Matrix3d.AlignCoordinateSystem(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis,
                                 Point3d.Origin, -Vector3d.XAxis, Vector3d.ZAxis, Vector3d.YAxis);
        }   
        else if(majorIndex == 2)
        {
            if(eyeDirEnum == DirEnum.Up2Down)
                mapMat = Matrix3d.Identity;
        }
        return mapMat;
    }
    /// <summary>
    /// 获取用于多个Section错位显示的平移向量
    /// </summary>
    /// <param name="sliceNo"></param>
    /// <param name="psDiagLen"></param>
    /// <returns></returns>
    public static Vector3d Get_TranslationVec(int sliceNo, double psDiagLen)
    {
        // Lays slices out in a grid four wide, with spacing 1.5 times psDiagLen, and uses integer
        // division for the row. Example: sliceNo 6 gives (1.5d, -1.5d, 0), and slice 1 sits at the
        // origin.
        double x = 0, y = 0, z = 0;
        // Slice 0 goes one step left of the first column; negative numbers stay at the origin.
        if (sliceNo > 0)
        {
            x = (sliceNo - 1) % 4 * psDiagLen * 1.5;
            y = (sliceNo - 1) / 4 * psDiagLen * -1.5;
        }
        else if (sliceNo == 0) x = -psDiagLen * 1.5;
        return new Vector3d(x, y, z);
    }
    #endregion
    #endregion
    #region Project 骨架线
    #region 从模型空间的读取骨架线 polyline, line等基元
    /// <summary>
    /// 返回模型空间中骨架线的点对集合；兼容line, polyline
    /// </summary>
    /// <returns></returns>
    public static List<Point3dCollection> GetVertices_Polys_Scatter_FromModelSpace()
    {
        // Returns an empty list when there is no active document. Otherwise it locks the document
        // and reads model space inside one transaction.
        List<Point3dCollection> p2sList = new List<Point3dCollection>();
        Document doc = Acap.DocumentManager.MdiActiveDocument;
        if (doc != null)
        {
            //生成数据库对象
            using (doc.LockDocument())
            {
                Database db = doc.Database;
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord btr_ModelSpace = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                    foreach (ObjectId entId in btr_ModelSpace)
                    {
                        if (entId != ObjectId.Null)
                        {
                            Entity ent = trans.GetObject(entId, OpenMode.ForRead) as Entity;
                            if (ent != null)
                            {
                                // Entities whose layer starts with either DxfCombiner prefix, or
                                // equals the prompt layer name, are skipped. The prefix test is
                                // case-sensitive.
                                if (ent.Layer.StartsWith(DxfCombiner.mSketchMap_LtrNamePrefix) || ent.Layer.StartsWith(DxfCombiner.mSlice_LtrNamePrefix) || ent.Layer == DxfCombiner.mSecPrompt_LtrName)
                                    continue;
                                Line line = ent as Line;
                                Polyline polyline = ent as Polyline;
                                Polyline3d polyline3d = ent as Polyline3d;
                                // A Line contributes its start and end points. Entity types other
                                // than Line, Polyline and Polyline3d are ignored.
                                if (line != null) p2sList.Add(new Point3dCollection() { line.StartPoint, line.EndPoint });
                                else if (polyline != null || polyline3d != null)
                                {
                                    Point3dCollection vertices = new Point3dCollection();
                                    bool isClosed = false;
                                    if (polyline != null)
                                    {
                                        if (polyline.Closed) isClosed = true;
                                        for (int i = 0; i < polyline.NumberOfVertices; i++)
                                        {
                                            // Lightweight polyline vertices are read as 2D and
                                            // placed at Z = 0. Only vertex positions are kept, not
                                            // bulges.
                                            Point2d p2d = polyline.GetPoint2dAt(i);
                                            vertices.Add(new Point3d(p2d.X, p2d.Y, 0));
                                        }
                                    }
                                    else if (polyline3d != null)
                                    {
                                        if (polyline3d.Closed) isClosed = true;
                                        foreach (ObjectId vId in polyline3d)
                                        {
                                            // Polyline3d vertices are separate database objects,
                                            // opened through the same transaction.
                                            Autodesk.AutoCAD.DatabaseServices.PolylineVertex3d v = (Autodesk.AutoCAD.DatabaseServices.PolylineVertex3d)trans.GetObject(vId, OpenMode.ForRead);
                                            vertices.Add(v.Position);
                                        }
                                    }
                                    // A closed polyline with three or more vertices gets its first
                                    // vertex repeated at the end, so walking consecutive pairs
                                    // also yields the closing edge. For example, a closed A,B,C
                                    // becomes A,B,C,A.
                                    if (vertices.Count >= 3 && isClosed) vertices.Add(vertices[0]);
                                    p2sList.Add(vertices);
                                }

                            }
                        }
                    }
                    // Nothing was modified; the commit just ends the transaction normally.
                    trans.Commit();
                }
            }
        }
        return p2sList;
    }

    #endregion
    #region 正交投影
    /// <summary>
    /// 正交投影
    /// </summary>
    public void Project()
    {
        // Prompts for a selection, picks a projection axis from the DBPoints in model space, then
        // flattens each selected entity in place.
        Document doc = ApplicationServices.Application.DocumentManager.MdiActiveDocument;
        if (doc != null)
        {
            //新版本.Net数据库操作，从MdiActiveDocument开始
            Database db = doc.Database;
            //新版本使用.Net通过Editor类获取用户选择，应先从Document实例开始 
            Editor ed = doc.Editor;
            //被选择对象空间，需要先进行初始化
            Autodesk.AutoCAD.DatabaseServices.ObjectId[] itemObjectIdArray = null;
            //调用Editor的GetSelection()方法来进行选择，结果保存在PromptSelectionResult中
            EditorInput.PromptSelectionResult promptSelectionResult = ed.GetSelection();
            //如果结果不空并且没有取消
            if ((promptSelectionResult != null) && (promptSelectionResult.Status == PromptStatus.OK))
            {
                //选择集不空并且没有取消，我们生成选择集对象SelectionSet
                EditorInput.SelectionSet itemSelectionSet = promptSelectionResult.Value;
                // A cancelled or failed prompt leaves the array null, and nothing is modified.
                itemObjectIdArray = itemSelectionSet.GetObjectIds();
            }
            //如果对象空间字符串不空
            if ((itemObjectIdArray != null))
            {
                // Runs before this method takes its lock, because it opens its own lock and
                // transaction. A result of -1 makes IteraProject skip every entity, and the
                // transaction below then commits no changes.
                int majorIndex = JudgeMajorIndex_FromSecPsThickness();

                using (doc.LockDocument())
                {
                    using (Transaction transaction = db.TransactionManager.StartTransaction())
                    {
                        foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId entId in itemObjectIdArray)
                        {
                            if (entId != Autodesk.AutoCAD.DatabaseServices.ObjectId.Null)
                            {
                                // Opened for write because IteraProject edits the entity in place.
                                Entity entity = transaction.GetObject(entId, OpenMode.ForWrite) as Entity;
                                if (entity != null)
                                {
                                    IteraProject(entity, transaction, majorIndex);
                                }
                            }
                        }
                        // The commit applies all projections together; an exception before it
                        // disposes the transaction and discards every change.
                        transaction.Commit();
                    }
                }
            }
        }
    }

    /// <summary>
    /// 根据模型空间中点的范围判断 majorIndex
    /// </summary>
    /// <returns></returns>
    private int JudgeMajorIndex_FromSecPsThickness()
    {
        // Only DBPoint entities count. The axis with the strictly smallest span wins, and ties
        // leave -1.
        int majorIndex = -1;
        //生成当前数据库对象 & 应用w
        Document doc = ApplicationServices.Application.DocumentManager.MdiActiveDocument;
        if (doc != null)
        {
            Extents3d ext = new Extents3d();
            using (doc.LockDocument())
            {
                //获取数据库引用 & 启动事务w
                Database db = doc.Database;
                using (Transaction transaction = db.TransactionManager.StartTransaction())
                {
                    BlockTable blockTable = transaction.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord blockTableRecord_ModelSpace = transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                    foreach (ObjectId entId in blockTableRecord_ModelSpace)
                    {
                        if (entId != ObjectId.Null)
                        {
                            Entity ent = transaction.GetObject(entId, OpenMode.ForWrite) as Entity;
                            DBPoint dbp = ent as DBPoint;
                            if (dbp != null)
                            {
                                ext.AddPoint(dbp.Position);
                            }
                        }
                    }
                    transaction.Commit();
                }
            }
            double XLength = ext.MaxPoint.X - ext.MinPoint.X;
            double YLength = ext.MaxPoint.Y - ext.MinPoint.Y;
            double ZLength = ext.MaxPoint.Z - ext.MinPoint.Z;
            // Example: spans X 0.5, Y 100 and Z 30 give 0. Because the comparisons are strict, X =
            // Y = 1 with Z = 50 gives -1.
            if (XLength < YLength && XLength < ZLength) majorIndex = 0;
            else if (YLength < XLength && YLength < ZLength) majorIndex = 1;
            else if (ZLength < XLength && ZLength < YLength) majorIndex = 2;
        }
        return majorIndex;
    }

    private void IteraProject(Entity entity, Autodesk.AutoCAD.DatabaseServices.Transaction transaction, int majorIndex)
    {
        // Does nothing for a null entity or transaction, or for an undecided axis (-1).
        if (entity != null && transaction != null && majorIndex != -1)
        {
            DBPoint dbp = entity as DBPoint;
            Line line = entity as Line;
            Polyline polyline = entity as Polyline;
            Circle circle = entity as Circle;
            Arc arc = entity as Arc;
            Xline xline = entity as Xline;
            Ray ray = entity as Ray;
            BlockReference blockReference = entity as BlockReference;
            if (dbp != null)
            {
                dbp.Position = GetProjectedPoint(dbp.Position, majorIndex);
            }
            else if (line != null)
            {
                line.StartPoint = GetProjectedPoint(line.StartPoint, majorIndex);
                line.EndPoint = GetProjectedPoint(line.EndPoint, majorIndex);
            }
            else if (polyline != null)
            {
                for (int i = 0; i < polyline.NumberOfVertices; i++)
                {
                    Point3d pointi = polyline.GetPoint3dAt(i);
                    // Writes 2D coordinates in the target plane, then sets the normal. By
                    // AutoCAD's arbitrary axis rule, a +X normal makes the polyline's 2D axes
                    // world Y and Z, and a -Y normal makes them world X and Z. That is why index 1
                    // uses -Y here.
                    polyline.SetPointAt(i, GetProjectedPoint2d(pointi, majorIndex));
                }
                //GetProjectedPoint2d的坐标所在的投影平面
                polyline.Normal = majorIndex == 0 ? Vector3d.XAxis : majorIndex == 1 ? -Vector3d.YAxis : Vector3d.ZAxis;
                // Elevation 0 puts the plane through the origin, matching the coordinate that
                // GetProjectedPoint zeroes.
                polyline.Elevation = 0;
            }
            else if (circle != null)
            {
                // The centre is projected and the normal set to the axis, so the circle lies in
                // the target plane; the radius is unchanged.
                circle.Center = GetProjectedPoint(circle.Center, majorIndex);
                circle.Normal = majorIndex == 0 ? Vector3d.XAxis : majorIndex == 1 ? Vector3d.YAxis : Vector3d.ZAxis;
            }
            else if (arc != null)
            {
                arc.Center = GetProjectedPoint(arc.Center, majorIndex);
                arc.EndPoint = GetProjectedPoint(arc.EndPoint, majorIndex);
                arc.StartPoint = GetProjectedPoint(arc.StartPoint, majorIndex);
            }
            else if (xline != null)
            {
                // Both defining points are projected, so the line's direction becomes its
                // projected direction.
                xline.BasePoint = GetProjectedPoint(xline.BasePoint, majorIndex);
                xline.SecondPoint = GetProjectedPoint(xline.SecondPoint, majorIndex);
            }
            else if (ray != null)
            {
                ray.BasePoint = GetProjectedPoint(ray.BasePoint, majorIndex);
                ray.SecondPoint = GetProjectedPoint(ray.SecondPoint, majorIndex);
            }
            else if (blockReference != null && blockReference.BlockTableRecord != ObjectId.Null) // 块参照
            {
                // The projection applies to the block definition's entities, not to the reference.
                // Every reference to that definition changes, and the reference's own insertion
                // transform is left as it is. Nested references recurse; reaching a definition
                // twice does no harm because projecting a flat point again leaves it unchanged.
                BlockTableRecord block = transaction.GetObject(blockReference.BlockTableRecord, OpenMode.ForWrite) as BlockTableRecord;
                if (block != null)
                {
                    foreach (ObjectId subEntId in block)
                    {
                        if (subEntId != ObjectId.Null)
                        {
                            Entity subEntity = transaction.GetObject(subEntId, OpenMode.ForWrite) as Entity;
                            if (subEntity != null)
                            {
                                IteraProject(subEntity, transaction, majorIndex);
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// 将点投影到majorIndex对应的坐标平面
    /// </summary>
    /// <param name="oriP"></param>
    /// <returns></returns>
    private Point3d GetProjectedPoint(Point3d oriP, int majorIndex)
    {
        // Zeroes the majorIndex coordinate; for example, (3,4,5) with index 1 gives (3,0,5).
        // Unknown indices return the point unchanged.
        Point3d p3d = oriP;
        if (majorIndex == 0) p3d = new Point3d(0, oriP.Y, oriP.Z);
        else if (majorIndex == 1) p3d = new Point3d(oriP.X, 0, oriP.Z);
        else if (majorIndex == 2) p3d = new Point3d(oriP.X, oriP.Y, 0);

        return p3d;
    }
    private Point2d GetProjectedPoint2d(Point3d oriP, int majorIndex)
    {
        // Drops the majorIndex coordinate and keeps the other two in order; for example, (3,4,5)
        // with index 0 gives (4,5). The default is X and Y.
        Point2d p2d = new Point2d(oriP.X, oriP.Y);
        if (majorIndex == 0) p2d = new Point2d(oriP.Y, oriP.Z);
        else if (majorIndex == 1) p2d = new Point2d(oriP.X, oriP.Z);
        else if (majorIndex == 2) p2d = new Point2d(oriP.X, oriP.Y);

        return p2d;
    }
    #endregion
    #endregion

    #region 将PropertyName转换为Tag
    /// <summary>
    /// 将 propertyName转换为Tag
    /// </summary>
    /// <param name="propertyName"></param>
    /// <returns></returns>
    public static string GetTagFromPropertyName(string propertyName)
    {
        // Example: "_a_b" becomes ".a.b" and then "a.b". A null or empty name throws.
        string tag = propertyName.Replace('_', '.').Substring(1);
        return tag;
    }
    #endregion

    #region LangEnum
    public static string ConvertEnum2Str_Lang(LangEnum langEnum)
    {
        // Turns the enum name into its hyphenated form, for example zh_CHS to "zh-CHS".
        string langStr = langEnum.ToString().Replace('_', '-');
        return langStr;
    }
    public static LangEnum ConvertStr2Enum_Lang(string langStr)
    {
        // Recognises only the two hyphenated names, matched exactly and case-sensitively; anything
        // else yields None.
        LangEnum langEnum = LangEnum.None;
        if (langStr == ConvertEnum2Str_Lang(LangEnum.zh_CHS)) langEnum = LangEnum.zh_CHS;
        else if (langStr == ConvertEnum2Str_Lang(LangEnum.en_US)) langEnum = LangEnum.en_US;

        return langEnum;
    }
    #endregion

    #region 获取时间戳，且与Md5相关的工具
    /// <summary>
    /// 获取当前的时间戳
    /// </summary>
    /// <returns></returns>
    public static string GetTimestamp()
    {
        // Milliseconds since the Unix epoch in UTC. Convert.ToInt64 rounds any fraction to the
        // nearest whole millisecond.
        TimeSpan ts = DateTime.Now.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, 0);
        string tsStr = Convert.ToInt64(ts.TotalMilliseconds).ToString();
        return tsStr;
    }

    /// <summary>
    /// 调用Md5算法加密信息
    /// </summary>
    /// <param name="content"></param>
    /// <returns></returns>
    private static string CalcMD5(string content)
    {
        // Hashes the UTF-8 bytes and writes each of the 16 digest bytes as two lowercase hex
        // digits, giving 32 characters.
        var md5 = new MD5CryptoServiceProvider();
        var buffer = System.Text.Encoding.UTF8.GetBytes(content);
        var temp = md5.ComputeHash(buffer);
        var encryptStr = "";
        for (int i = 0; i < temp.Length; i++)
        {
            encryptStr += temp[i].ToString("x2");
        }
        return encryptStr;
    }
    /// <summary>
    /// 构建token认证信息
    /// </summary>
    /// <param name="dicParams"></param>
    /// <param name="secret"></param>
    /// <returns></returns>
    public static string BuildToken(Dictionary<string, string> dicParams, string secret)
    {
        // Keys only set the order and are not hashed. Values are joined without separators, the
        // secret is appended, and the result is MD5-hashed. Example: {b:"2", a:"1"} with secret
        // "s" hashes "12s". Keys sort with the default string comparer, and a null dictionary
        // throws.
        Dictionary<string, string> sorted = dicParams.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value);
        string tempString = string.Empty;
        foreach (KeyValuePair<string, string> d2 in sorted)
        {
            tempString += d2.Value;
        }
        tempString += secret;
        var token = CalcMD5(tempString);
        return token;
    }
    #endregion

    #region 随机降采样(供MatchRansac注册)

    public static (PsInfo, VoxelsInfo) RandomDownsample(PsInfo psInfo, double leafDisInit, double[] min, double[] max)
    {
        // A null input comes back unchanged, and so does a cloud under 200000 points. A null
        // VoxelsInfo tells the caller that no downsampling took place.
        if (psInfo == null) return (psInfo, null);

        int size = psInfo.mXs.Count;
        if (size < 2e+5) return (psInfo, null);

        // Three axes, so min and max need at least three entries, and mXs, mYs, mZs and mIs must
        // be parallel lists.
        int n = 3;
        VoxelsInfo voxelsInfo = GetLeafDimSize(leafDisInit, n, min, max);
        double leafDis = voxelsInfo.mLeafDis;
        double[] dim = voxelsInfo.mDim;
        int voxelSize = voxelsInfo.mVoxelsSize;

        List<List<int>> index = new List<List<int>>();
        for (int i = 0; i < voxelSize; i++) index.Add(new List<int>());

        for (int i = 0; i < size; i++)
        {
            // 投影到每一坐标轴，的深度值
            double[] data = new double[] { psInfo.mXs[i], psInfo.mYs[i], psInfo.mZs[i] };
            double[] information = new double[n]; // 存储信息 【深度离边缘平面的距离】
            for (int j = 0; j < n; j++)
            {
                // Converts each coordinate to voxel units measured from that axis's minimum.
                information[j] = (data[j] - min[j]) / leafDis;
            }
            // Example: leafDis 2, min 0, dims 10x10x10 and point (3,5,1) give 1.5 + 2.5*10 +
            // 0.5*100 = 76.5, rounded up to 77. Points outside min..max yield an out-of-range
            // index, which the check below drops.
            int idx = (int)Math.Ceiling(information[0] + information[1] * dim[0] + information[2] * dim[0] * dim[1]);
            if (idx >= 0 && idx < index.Count) index[idx].Add(i);
        }
        #region 随机选点
        List<double> xs = new List<double>(), ys = new List<double>(), zs = new List<double>();
        List<int> iss = new List<int>();
        Extents3d ext = new Extents3d();
        // A new time-seeded Random per call means repeated runs keep different points.
        Random random = new Random();
        foreach (List<int> idxVoxelList in index)
        {
            if (idxVoxelList.Count == 0) continue;
            // Keeps one randomly chosen point per non-empty voxel, with its mIs value alongside
            // its coordinates.
            int ranIdx = random.Next(idxVoxelList.Count);
            double xs_i = psInfo.mXs[idxVoxelList[ranIdx]], ys_i = psInfo.mYs[idxVoxelList[ranIdx]], zs_i = psInfo.mZs[idxVoxelList[ranIdx]];
            int is_i = psInfo.mIs[idxVoxelList[ranIdx]];

            xs.Add(xs_i); ys.Add(ys_i); zs.Add(zs_i);
            iss.Add(is_i);
            ext.AddPoint(new Point3d(xs_i, ys_i, zs_i));
        }
        #endregion
        #region 生成计算过后的PsInfo
        // The bounds are recomputed from the kept points only.
        List<double> mins1 = new List<double>() { ext.MinPoint.X, ext.MinPoint.Y, ext.MinPoint.Z };
        List<double> maxs1 = new List<double>() { ext.MaxPoint.X, ext.MaxPoint.Y, ext.MaxPoint.Z };
        PsInfo psInfo1 = new PsInfo(xs, ys, zs, iss, mins1, maxs1);
        #endregion
        return (psInfo1, voxelsInfo);
    }
    /// <summary>
    /// 获取LeafIndef4Xyz与VoxelsSize
    /// </summary>
    /// <param name="leafDisInit"></param>
    /// <param name="n"></param>
    /// <param name="min"></param>
    /// <param name="max"></param>
    /// <returns></returns>
    private static VoxelsInfo GetLeafDimSize(double leafDisInit, int n, double[] min, double[] max)
    {
        // Coarsens the leaf size in steps of leafDisInit until the cell count is positive and
        // below int.MaxValue/100 (21474836), so leafDisInit must be positive. Example: a 1000-unit
        // cube with step 1 tries 1, 2 and 3, and stops at leafDis 4 with 250 per axis (15625000
        // cells).
        double leafDis = 0;
        double[] dim = new double[n];
        double multiplyAccumulate = 1;
        int voxelsSize = 0;
        while (voxelsSize >= int.MaxValue / 100 || voxelsSize <= 0)
        {
            leafDis += leafDisInit;
            multiplyAccumulate = 1;
            for (int i = 0; i < n; i++)
            {
                // Each dimension is at least 1, so a flat axis still counts as one layer.
                // Dimensions stay fractional, and only the product is rounded up.
                dim[i] = Math.Max((max[i] - min[i]) / leafDis, 1);
                multiplyAccumulate *= dim[i];
            }
            voxelsSize = (int)Math.Ceiling(multiplyAccumulate);
        }
        return new VoxelsInfo(leafDis, dim, voxelsSize);
    }
    #endregion

    #region GetGap
    /// <summary>
    /// 评估抽稀用的Gap
    /// </summary>
    /// <param name="sceneTypeEnum"></param>
    /// <param name="psSize"></param>
    /// <param name="downsampleFlag"></param>
    /// <returns></returns>
    public static int GetGap(SceneTypeEnum sceneTypeEnum, long psSize, bool downsampleFlag)
    {
        // Returns the thinning step. It is 1 when downsampling is off and for scene types not
        // listed.
        int gap = 1;
        if (!downsampleFlag) return gap;
        if (sceneTypeEnum == SceneTypeEnum.Display)
        {
            // Example: 3e6 points give 50. Positive counts up to 1e5 give 1, zero gives 5000, and
            // negative counts keep 1.
            if (psSize > 1e+9) gap = 10000;
            else if (psSize > 1e+8) gap = 5000;
            else if (psSize > 1e+7) gap = 500;
            else if (psSize > 1e+6) gap = 50;
            else if (psSize > 1e+5) gap = 5;
            else if (psSize == 0L) gap = 5000;
        }
        else if(sceneTypeEnum == SceneTypeEnum.AlgoCloud)
        {
            // Aims at about 4e6 points. For example, 1e7/4e6 = 2.5 truncates to 2, so about 5e6
            // points remain.
            double size = 4e+6;
            if (psSize > size) gap = (int)(psSize / size);
            else gap = 1;
        }
        else if (sceneTypeEnum == SceneTypeEnum.AlgoLocal)
        {
            // Example: 5e6 points give 2. Zero gives 5, and negative counts keep 1.
            if (psSize > 1e+9) gap = 500;
            else if (psSize > 1e+8) gap = 50;
            else if (psSize > 1e+7) gap = 5;
            else if (psSize > 4e+6) gap = 2;
            else if (psSize > 0L) gap = 1;
            else if (psSize == 0L) gap = 5;
        }
        return gap;
    }
    #endregion

    #region CheckDll相关方法
    /// <summary>
    /// 返回本进程已加载的所有Assembly的信息
    /// </summary>
    /// <returns></returns>
    public static string CheckDll()
    {
        //获取当前进程的引用
        Process currentProcess = Process.GetCurrentProcess();
        //获取当前进程中已经加载的程序集模块。
        ProcessModuleCollection modules = currentProcess.Modules;
        //查找liblas_c.dll
        ProcessModule dllModuleLiblasC = modules.Cast<ProcessModule>().FirstOrDefault(m => m.ModuleName.Equals("liblas_c.dll", StringComparison.OrdinalIgnoreCase));
        // Module names are compared without case. These two lookups only print paths to the
        // console and do not change the returned string.
        ProcessModule dllModuleLiblas = modules.Cast<ProcessModule>().FirstOrDefault(m => m.ModuleName.Equals("liblas.dll", StringComparison.OrdinalIgnoreCase));
        if (dllModuleLiblasC != null) Console.WriteLine($"liblas_c.dll:\n    {dllModuleLiblasC.FileName}");
        if (dllModuleLiblas != null) Console.WriteLine($"liblas.dll:\n    {dllModuleLiblas.FileName}");

        string res = "";
        // Each module in the list adds a line of "path    name".
        for (int i = 0; i < modules.Count; i++)
        {
            if (modules[i] != null) res += $"{modules[i].FileName}    {modules[i].ModuleName}\n";
        }
        return res;
    }
    #endregion
    #region 对dll的保护
    /// <summary>
    /// 检查dll是否已受保护
    /// </summary>
    /// <param name="dll_FilePath"></param>
    /// <returns></returns>
    public static bool IsProtected(string dll_FilePath)
    {
        // Runs the configured checker with "-check" and the quoted path. It returns false when the
        // output contains "Unprotected file:" or on any exception, such as a missing executable;
        // any other output, including empty output, returns true.
        try
        {
            Process P = new Process();
            P.StartInfo.FileName = GlobalFixedConfig.mProtectedExe_FilePath;
            P.StartInfo.UseShellExecute = false;
            P.StartInfo.CreateNoWindow = true;
            P.StartInfo.RedirectStandardInput = true;
            P.StartInfo.RedirectStandardOutput = true;
            P.StartInfo.RedirectStandardError = true;

            P.StartInfo.Arguments = "-check";
            // A null path becomes an empty quoted argument.
            P.StartInfo.Arguments += $" \"{dll_FilePath ?? ""}\"";
            P.Start();
            // Standard error drains asynchronously and standard output is read to the end before
            // WaitForExit, so neither pipe fills up and stalls the child while this method waits.
            P.BeginErrorReadLine();
            P.StandardInput.AutoFlush = true;
            string output = P.StandardOutput.ReadToEnd();
            P.WaitForExit();
            P.Close();
            #region 汇报处理结果
            if (output.Contains("Unprotected file:"))
            {
                return false;
            }
            else
            {
                return true;
            }
            #endregion
        }
        catch
        {
            return false;
        }
    }
    /// <summary>
    /// 判断当前用户是否有管理员权限
    /// </summary>
    /// <returns></returns>
    public static bool IsAdministrator()
    {
        try
        {
            // Checks whether the current Windows identity is in the built-in Administrators role;
            // any exception gives false.
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
        catch
        {
            return false;
        }
    }
    #endregion

}
}
