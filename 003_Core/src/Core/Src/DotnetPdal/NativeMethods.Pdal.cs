/*
 * Declares P/Invoke entry points into a native LAS point-cloud library so managed code can open a
 * LAS file, read its header and pull point attributes by index. A caller first creates a reader
 * handle from a file path, then derives a header handle from that reader. Header getters take the
 * header handle, and point getters take the reader handle. Both handles go back together to
 * LAS_Destroy when finished.
 */
using System.Runtime.InteropServices;

namespace Core.Src.DotnetPdal
{
    public class NativeMethods_Pdal
    {
        /// <summary>
        /// The path is relative and backslash-separated, so every import below depends on the
        /// library being found at this location when the first call is made.
        /// </summary>
        public const string DLL_PDAL_VERSION = @"..\Tool\Dll3rd\NotManaged\Pdal\EncapPdal.dll";

        #region 通用设置
        /// <summary>
        /// Ansi marshals the string argument of LASReader_Create as a single-byte char pointer in
        /// the system code page rather than as UTF-16.
        /// </summary>
        public const CharSet CHARSET = CharSet.Ansi;

        // 禁用最佳匹配字符映射
        public const bool BESTFITMAPPING = false;
        #endregion

        #region las文件相关
        /// <summary>
        /// Returns an opaque handle that all point getters and LAS_Destroy take as hReader. With
        /// best-fit mapping off and no throw-on-unmappable setting, a path character outside the
        /// ANSI code page reaches the native side as '?', so that file name will not match.
        /// </summary>
        [DllImport(DLL_PDAL_VERSION, CharSet = CHARSET, BestFitMapping = BESTFITMAPPING)]
        public static extern System.IntPtr LASReader_Create(string las_FilePath);

        /// <summary>
        /// The header handle comes from an existing reader, so it must not be used after
        /// LAS_Destroy has released that reader.
        /// </summary>
        [DllImport(DLL_PDAL_VERSION, CharSet = CHARSET, BestFitMapping = BESTFITMAPPING)]
        public static extern System.IntPtr LASReader_GetHeader(System.IntPtr hReader);

        /// <summary>
        /// Takes both handles in one call, so the reader and its header are released together
        /// rather than separately.
        /// </summary>
        [DllImport(DLL_PDAL_VERSION, CharSet = CHARSET, BestFitMapping = BESTFITMAPPING)]
        public static extern void LAS_Destroy(System.IntPtr hReader, System.IntPtr hHeader);

        /// <summary>
        /// Returned as a 64-bit long, so point counts above int range still fit and can be passed
        /// straight to the long pIdx of the point getters.
        /// </summary>
        [DllImport(DLL_PDAL_VERSION, CharSet = CHARSET, BestFitMapping = BESTFITMAPPING)]
        public static extern long LASHeader_GetRecordsCount(System.IntPtr hHeader);


        /// <summary>
        /// Under the LAS format, a stored integer coordinate maps to a real one as stored * scale +
        /// offset. For example, 12345 * 0.01 + 500 gives 623.45.
        /// </summary>
        [DllImport(DLL_PDAL_VERSION, CharSet = CHARSET, BestFitMapping = BESTFITMAPPING)]
        public static extern double LASHeader_GetScaleX(System.IntPtr hHeader);

        [DllImport(DLL_PDAL_VERSION, CharSet = CHARSET, BestFitMapping = BESTFITMAPPING)]
        public static extern double LASHeader_GetScaleY(System.IntPtr hHeader);

        [DllImport(DLL_PDAL_VERSION, CharSet = CHARSET, BestFitMapping = BESTFITMAPPING)]
        public static extern double LASHeader_GetScaleZ(System.IntPtr hHeader);


        /// <summary>
        /// Offsets pair with the matching scale getters above, axis by axis.
        /// </summary>
        [DllImport(DLL_PDAL_VERSION, CharSet = CHARSET, BestFitMapping = BESTFITMAPPING)]
        public static extern double LASHeader_GetOffsetX(System.IntPtr hHeader);

        [DllImport(DLL_PDAL_VERSION, CharSet = CHARSET, BestFitMapping = BESTFITMAPPING)]
        public static extern double LASHeader_GetOffsetY(System.IntPtr hHeader);

        [DllImport(DLL_PDAL_VERSION, CharSet = CHARSET, BestFitMapping = BESTFITMAPPING)]
        public static extern double LASHeader_GetOffsetZ(System.IntPtr hHeader);


        /// <summary>
        /// Min and max give the bounding box recorded in the header.
        /// </summary>
        [DllImport(DLL_PDAL_VERSION, CharSet = CHARSET, BestFitMapping = BESTFITMAPPING)]
        public static extern double LASHeader_GetMinX(System.IntPtr hHeader);

        [DllImport(DLL_PDAL_VERSION, CharSet = CHARSET, BestFitMapping = BESTFITMAPPING)]
        public static extern double LASHeader_GetMinY(System.IntPtr hHeader);

        [DllImport(DLL_PDAL_VERSION, CharSet = CHARSET, BestFitMapping = BESTFITMAPPING)]
        public static extern double LASHeader_GetMinZ(System.IntPtr hHeader);


        [DllImport(DLL_PDAL_VERSION, CharSet = CHARSET, BestFitMapping = BESTFITMAPPING)]
        public static extern double LASHeader_GetMaxX(System.IntPtr hHeader);

        [DllImport(DLL_PDAL_VERSION, CharSet = CHARSET, BestFitMapping = BESTFITMAPPING)]
        public static extern double LASHeader_GetMaxY(System.IntPtr hHeader);

        [DllImport(DLL_PDAL_VERSION, CharSet = CHARSET, BestFitMapping = BESTFITMAPPING)]
        public static extern double LASHeader_GetMaxZ(System.IntPtr hHeader);


        /// <summary>
        /// Major and minor together form the LAS format version, for example 1 and 4 for LAS 1.4.
        /// </summary>
        [DllImport(DLL_PDAL_VERSION, CharSet = CHARSET, BestFitMapping = BESTFITMAPPING)]
        public static extern byte LASHeader_GetVersionMajor(System.IntPtr hHeader);

        [DllImport(DLL_PDAL_VERSION, CharSet = CHARSET, BestFitMapping = BESTFITMAPPING)]
        public static extern byte LASHeader_GetVersionMinor(System.IntPtr hHeader);


        /// <summary>
        /// Each point getter reads from the reader handle, not the header, and selects a point with
        /// dataIdx plus a 64-bit pIdx.
        /// </summary>
        [DllImport(DLL_PDAL_VERSION, CharSet = CHARSET, BestFitMapping = BESTFITMAPPING)]
        public static extern double LASPoint_GetXAt(System.IntPtr hReader, int dataIdx, long pIdx);

        [DllImport(DLL_PDAL_VERSION, CharSet = CHARSET, BestFitMapping = BESTFITMAPPING)]
        public static extern double LASPoint_GetYAt(System.IntPtr hReader, int dataIdx, long pIdx);

        [DllImport(DLL_PDAL_VERSION, CharSet = CHARSET, BestFitMapping = BESTFITMAPPING)]
        public static extern double LASPoint_GetZAt(System.IntPtr hReader, int dataIdx, long pIdx);


        /// <summary>
        /// Intensity and reflectance come back as double even though they are per-point attributes.
        /// </summary>
        [DllImport(DLL_PDAL_VERSION, CharSet = CHARSET, BestFitMapping = BESTFITMAPPING)]
        public static extern double LASPoint_GetIntensityAt(System.IntPtr hReader, int dataIdx, long pIdx);

        [DllImport(DLL_PDAL_VERSION, CharSet = CHARSET, BestFitMapping = BESTFITMAPPING)]
        public static extern double LASPoint_GetReflectanceAt(System.IntPtr hReader, int dataIdx, long pIdx);


        /// <summary>
        /// LAS stores each colour channel as a 16-bit value, so an int holds the full range up to
        /// 65535.
        /// </summary>
        [DllImport(DLL_PDAL_VERSION, CharSet = CHARSET, BestFitMapping = BESTFITMAPPING)]
        public static extern int LASPoint_GetRedAt(System.IntPtr hReader, int dataIdx, long pIdx);

        [DllImport(DLL_PDAL_VERSION, CharSet = CHARSET, BestFitMapping = BESTFITMAPPING)]
        public static extern int LASPoint_GetGreenAt(System.IntPtr hReader, int dataIdx, long pIdx);

        [DllImport(DLL_PDAL_VERSION, CharSet = CHARSET, BestFitMapping = BESTFITMAPPING)]
        public static extern int LASPoint_GetBlueAt(System.IntPtr hReader, int dataIdx, long pIdx);
        #endregion

        #region execute
        // 搜索Las文件
        [DllImport(DLL_PDAL_VERSION, CharSet = CHARSET, BestFitMapping = BESTFITMAPPING)]
        public static extern int LasDatas_Search(System.IntPtr hReader);
        #endregion
    }
}
