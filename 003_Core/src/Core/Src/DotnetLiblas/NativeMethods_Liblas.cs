/*
 * P/Invoke bindings for the libLAS C API, all bound to one DLL path. A reader handle is created
 * from a file name and yields a header handle and point handles. Coordinates and bounds are read
 * off those handles as doubles, and GUID handles can be created, compared and turned into text.
 */
using System;
using System.Runtime.InteropServices;

namespace Core.Src.DotnetLiblas
{
    /// <summary>
    /// libLAS C API (liblas_c) 的 P/Invoke 声明
    /// </summary>
    internal static class NativeMethods_Liblas
    {
        /// <summary>
        /// Every declaration below names this single path, so relocating the DLL only requires
        /// changing this constant.
        /// </summary>
        public const string DLL_LIBLAS_C = @"..\Tool\Dll3rd\NotManaged\Liblas\liblas_c.dll";

        /// <summary>
        /// CharSet.Ansi marshals the file name in the system ANSI code page rather than as UTF-16.
        /// </summary>
        [DllImport(DLL_LIBLAS_C, CharSet = CharSet.Ansi)]
        public static extern IntPtr LASReader_Create(string filename);
        [DllImport(DLL_LIBLAS_C)]
        public static extern void LASReader_Destroy(IntPtr hReader);
        [DllImport(DLL_LIBLAS_C)]
        public static extern IntPtr LASReader_GetHeader(IntPtr hReader);
        [DllImport(DLL_LIBLAS_C)]
        public static extern IntPtr LASReader_GetNextPoint(IntPtr hReader);
        /// <summary>
        /// position is a 32-bit unsigned record index, the same width as the header's record count.
        /// </summary>
        [DllImport(DLL_LIBLAS_C)]
        public static extern IntPtr LASReader_GetPointAt(IntPtr hReader, uint position);

        [DllImport(DLL_LIBLAS_C)]
        public static extern void LASHeader_Destroy(IntPtr hHeader);
        /// <summary>
        /// The uint return type caps the reported record count at 4,294,967,295.
        /// </summary>
        [DllImport(DLL_LIBLAS_C)]
        public static extern uint LASHeader_GetPointRecordsCount(IntPtr hHeader);
        [DllImport(DLL_LIBLAS_C)]
        public static extern double LASHeader_GetMinX(IntPtr hHeader);
        [DllImport(DLL_LIBLAS_C)]
        public static extern double LASHeader_GetMinY(IntPtr hHeader);
        [DllImport(DLL_LIBLAS_C)]
        public static extern double LASHeader_GetMinZ(IntPtr hHeader);
        [DllImport(DLL_LIBLAS_C)]
        public static extern double LASHeader_GetMaxX(IntPtr hHeader);
        [DllImport(DLL_LIBLAS_C)]
        public static extern double LASHeader_GetMaxY(IntPtr hHeader);
        [DllImport(DLL_LIBLAS_C)]
        public static extern double LASHeader_GetMaxZ(IntPtr hHeader);

        [DllImport(DLL_LIBLAS_C)]
        public static extern double LASPoint_GetX(IntPtr hPoint);
        [DllImport(DLL_LIBLAS_C)]
        public static extern double LASPoint_GetY(IntPtr hPoint);
        [DllImport(DLL_LIBLAS_C)]
        public static extern double LASPoint_GetZ(IntPtr hPoint);

        [DllImport(DLL_LIBLAS_C)]
        public static extern IntPtr LASGuid_Create();
        [DllImport(DLL_LIBLAS_C, CharSet = CharSet.Ansi)]
        public static extern IntPtr LASGuid_CreateFromString(string guidString);
        [DllImport(DLL_LIBLAS_C)]
        public static extern void LASGuid_Destroy(IntPtr hGuid);
        /// <summary>
        /// With a string return type, the marshaller copies the native char* into a managed string
        /// and frees the native buffer with CoTaskMemFree.
        /// </summary>
        [DllImport(DLL_LIBLAS_C, CharSet = CharSet.Ansi)]
        public static extern string LASGuid_AsString(IntPtr hGuid);
        /// <summary>
        /// The result is an int rather than a bool, so callers compare it against zero themselves.
        /// </summary>
        [DllImport(DLL_LIBLAS_C)]
        public static extern int LASGuid_Equals(IntPtr hGuid1, IntPtr hGuid2);
    }
}
