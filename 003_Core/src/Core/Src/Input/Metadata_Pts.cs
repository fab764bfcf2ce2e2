using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Core.Src.Log;

namespace Core.Src.Input
{
    /// <summary>
    /// Pts元数据类
    /// </summary>
    public class Metadata_Pts
    {
        /// <summary>
        /// 文件路径
        /// </summary>
        public string mPts_FilePath;

        /// <summary>
        /// 总点数
        /// </summary>
        public int mPsSize;

        /// <summary>
        /// 偏移值
        /// </summary>
        public double[] mMin;

        /// <summary>
        /// 偏移值
        /// </summary>
        public double[] mMax;

        /// <summary>
        /// Las文件顶点单位(True:毫米; False:米)
        /// </summary>
        public bool mUnitPts_mm;

        /// <summary>
        /// 初始化一个Pts元数据类
        /// </summary>
        /// <param name="_pts_FilePath">文件路径</param>
        /// <param name="_psSize">总点数</param>
        /// <param name="_min">偏移值</param>
        /// <param name="_max">偏移值</param>
        public Metadata_Pts(string _pts_FilePath, int _psSize, double[] _min, double[] _max)
        {
            this.mPts_FilePath = _pts_FilePath;
            this.mPsSize = _psSize;
            // Both arrays are stored by reference, not copied, so later changes by the caller show
            // through here. Null or arrays of any length are accepted as they are.
            this.mMin = _min;
            this.mMax = _max;
            // Units always start as metres. A caller with millimetre data sets mUnitPts_mm to true
            // after construction.
            this.mUnitPts_mm = false;
        }

        ~Metadata_Pts()
        {
            // 当对象被系统销毁的时候，必需执行的函数
            // 在这里对缓冲区进行清理

            // 清除的时候不需要执行下面几行代码
            this.mPts_FilePath = null;
            this.mPsSize = 0;
            this.mMin = null;
            this.mMax = null;
            this.mUnitPts_mm = false;
        }
    }
}
