using System;

namespace Core.Src.DotnetLiblas
{
    /// <summary>
    /// Las 文件读取器（libLAS LASReader 句柄封装）
    /// </summary>
    public class LASReader : IDisposable
    {
        private IntPtr hReader;
        private IntPtr hCurrentPoint = IntPtr.Zero;

        public LASReader(string filename)
        {
            hReader = NativeMethods_Liblas.LASReader_Create(filename);
            // A zero handle means the native reader could not be created; throwing here means
            // every other call works on a non-zero reader.
            if (hReader == IntPtr.Zero)
                throw new LASException($"LASReader_Create failed: {filename}");
        }

        public LASHeader GetHeader()
        {
            // Each call wraps the returned handle in a new LASHeader, which destroys that handle
            // when disposed or finalized.
            return new LASHeader(NativeMethods_Liblas.LASReader_GetHeader(hReader));
        }

        /// <summary>
        /// 读取器移到下一个点；有点则返回true
        /// </summary>
        public bool GetNextPoint()
        {
            // The handle is kept for GetPoint. Before the first call, or once this returns false,
            // GetPoint wraps a zero handle.
            hCurrentPoint = NativeMethods_Liblas.LASReader_GetNextPoint(hReader);
            return hCurrentPoint != IntPtr.Zero;
        }

        public LASPoint GetPoint()
        {
            return new LASPoint(hCurrentPoint);
        }

        public LASPoint GetPointAt(uint position)
        {
            IntPtr hPoint = NativeMethods_Liblas.LASReader_GetPointAt(hReader, position);
            // Returns null rather than a point over a zero handle when nothing is read at that
            // position.
            return hPoint == IntPtr.Zero ? null : new LASPoint(hPoint);
        }

        public void Dispose()
        {
            if (hReader != IntPtr.Zero)
            {
                NativeMethods_Liblas.LASReader_Destroy(hReader);
                // The handle is zeroed so the finalizer, which calls Dispose again, does not
                // destroy it twice.
                hReader = IntPtr.Zero;
            }
        }

        ~LASReader()
        {
            Dispose();
        }
    }

    /// <summary>
    /// Las 文件头
    /// </summary>
    public class LASHeader : IDisposable
    {
        private IntPtr hHeader;

        internal LASHeader(IntPtr hHeader)
        {
            this.hHeader = hHeader;
        }

        public uint PointRecordsCount => NativeMethods_Liblas.LASHeader_GetPointRecordsCount(hHeader);
        public double GetMinX() => NativeMethods_Liblas.LASHeader_GetMinX(hHeader);
        public double GetMinY() => NativeMethods_Liblas.LASHeader_GetMinY(hHeader);
        public double GetMinZ() => NativeMethods_Liblas.LASHeader_GetMinZ(hHeader);
        public double GetMaxX() => NativeMethods_Liblas.LASHeader_GetMaxX(hHeader);
        public double GetMaxY() => NativeMethods_Liblas.LASHeader_GetMaxY(hHeader);
        public double GetMaxZ() => NativeMethods_Liblas.LASHeader_GetMaxZ(hHeader);

        public void Dispose()
        {
            if (hHeader != IntPtr.Zero)
            {
                NativeMethods_Liblas.LASHeader_Destroy(hHeader);
                hHeader = IntPtr.Zero;
            }
        }

        ~LASHeader()
        {
            Dispose();
        }
    }

    /// <summary>
    /// Las 点
    /// </summary>
    public class LASPoint
    {
        /// <summary>
        /// LASPoint never destroys its handle; it only reads coordinates through it.
        /// </summary>
        private readonly IntPtr hPoint;

        internal LASPoint(IntPtr hPoint)
        {
            this.hPoint = hPoint;
        }

        public double X => NativeMethods_Liblas.LASPoint_GetX(hPoint);
        public double Y => NativeMethods_Liblas.LASPoint_GetY(hPoint);
        public double Z => NativeMethods_Liblas.LASPoint_GetZ(hPoint);
    }
}
