/*
 * Describes a section box: its major-axis index, the first two outline vertices, the viewing
 * direction, its thickness and its extents along the major and minor axes. Values are either
 * derived from a full vertex list through SupportUniversal helpers or passed in directly, and both
 * paths end in AssignSecData. Unset fields hold -1, DirEnum.None or NaN, which IsValid treats as
 * missing, and the equality operators only match valid instances.
 */
using Autodesk.AutoCAD.Geometry;
using System.Collections.Generic;
using Core.Src.Support;

namespace Core.Src.Slice
{
    public class SecData
    {
        public int mMajorIndex; //剖面主轴序列索引
        public Point3dCollection mFirstSeg_SecBd; //剖面盒 首段，逆时针
        public DirEnum mEyeDirEnum_SecBd; //剖面盒 观察方向
        public double mThickness_SecBd; //剖面盒 厚度
        public double mMajorMin; //剖面盒 剖面主轴最小值
        public double mMajorMax; //剖面盒 剖面主轴最大值
        public double mMinorMin; //剖面盒 剖面次轴最小值（竖直主轴无次轴）
        public double mMinorMax; //剖面盒 剖面次轴最大值（竖直主轴无次轴）
        /// <summary>
        /// Every field starts at its sentinel, so the instance is invalid, and == returns false
        /// even when it is compared with itself.
        /// </summary>
        public SecData()
        {
            mMajorIndex = -1;
            mFirstSeg_SecBd = new Point3dCollection();
            mEyeDirEnum_SecBd = DirEnum.None;
            mThickness_SecBd = double.NaN;
            mMajorMin = double.NaN;
            mMajorMax = double.NaN;
            mMinorMin = double.NaN;
            mMinorMax = double.NaN;
        }
        public SecData(int _majorIndex, Point3dCollection _vertices_SecBd, DirEnum _eyeDirEnum_SecBd)
        {
            // The vertex list needs at least two points, and only indices 0 and 1 are kept as the
            // first segment.
            Point3dCollection firstSeg_SecBd = new Point3dCollection()
            {
                _vertices_SecBd[0],
                _vertices_SecBd[1]
            };

            double thickness_SecBd = SupportUniversal.Get_Thickness(_majorIndex, _vertices_SecBd);
            // The list is read in the order majorMin, majorMax, minorMin, minorMax, so it must
            // hold at least four values.
            List<double> majorMinor = SupportUniversal.Get_MajorMinor(_majorIndex, _vertices_SecBd);

            AssignSecData(_majorIndex, firstSeg_SecBd, _eyeDirEnum_SecBd, thickness_SecBd, majorMinor[0], majorMinor[1], majorMinor[2], majorMinor[3]);
        }
        public SecData(int _majorIndex, Point3dCollection _firstSeg_SecBd, DirEnum _eyeDirEnum_SecBd, double _thickness_SecBd, double _majorMin, double _majorMax, double _minorMin, double _minorMax)
        {
            AssignSecData(_majorIndex, _firstSeg_SecBd, _eyeDirEnum_SecBd, _thickness_SecBd, _majorMin, _majorMax, _minorMin, _minorMax);
        }
        private void AssignSecData(int _majorIndex, Point3dCollection _firstSeg_SecBd, DirEnum _eyeDirEnum_SecBd, double _thickness_SecBd, double _majorMin, double _majorMax, double _minorMin, double _minorMax)
        {
            mMajorIndex = _majorIndex;
            // The collection is stored by reference, so later edits by the caller show through
            // this instance.
            mFirstSeg_SecBd = _firstSeg_SecBd;
            mEyeDirEnum_SecBd = _eyeDirEnum_SecBd;
            mThickness_SecBd = _thickness_SecBd;
            mMajorMin = _majorMin;
            mMajorMax = _majorMax;
            mMinorMin = _minorMin;
            mMinorMax = _minorMax;
        }

        public static bool operator ==(SecData sd1, SecData sd2)
        {
            // object.Equals avoids calling this operator again; two nulls are equal, and one null
            // against a non-null is not.
            if (object.Equals(sd1, null) || object.Equals(sd2, null))
            {
                return object.Equals(sd1, sd2);
            }

            // Doubles are compared exactly, and only the vertex count is compared, not the
            // coordinates; thickness plays no part.
            if (sd1.IsValid() && sd2.IsValid()
                && sd1.mFirstSeg_SecBd.Count == sd2.mFirstSeg_SecBd.Count
                && sd1.mMajorIndex == sd2.mMajorIndex
                && sd1.mEyeDirEnum_SecBd == sd2.mEyeDirEnum_SecBd
                && sd1.mMajorMin == sd2.mMajorMin
                && sd1.mMajorMax == sd2.mMajorMax)
            {
                // For major index 0 or 1, the minor bounds must also be equal, e.g. minor 0..5
                // against 0..5.0001 gives false.
                if ((sd1.mMajorIndex == 0 || sd1.mMajorIndex == 1)
                    && sd1.mMinorMin == sd2.mMinorMin
                    && sd1.mMinorMax == sd2.mMinorMax)
                {
                    return true;
                }
                else if (sd1.mMajorIndex == 2
                    && double.IsNaN(sd1.mMinorMin)
                    && double.IsNaN(sd1.mMinorMax)
                    && double.IsNaN(sd2.mMinorMin)
                    && double.IsNaN(sd2.mMinorMax))
                {
                    // Index 2 has no minor axis, and NaN never equals NaN, so both sides must show
                    // NaN rather than compare equal.
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }




        }
        public static bool operator !=(SecData sd1, SecData sd2)
        {
            return !(sd1 == sd2);
        }

        /// <summary>
        /// 剖面数据有效性
        /// </summary>
        /// <returns></returns>
        private bool IsValid()
        {
            bool isValid = false;

            // Thickness is not checked. Example: index 1 with NaN minor bounds is invalid, index 2
            // with a set minor bound is invalid, and index 3 is never valid.
            if (mFirstSeg_SecBd.Count > 0
                && mMajorIndex != -1
                && mEyeDirEnum_SecBd != DirEnum.None
                && !double.IsNaN(mMajorMin)
                && !double.IsNaN(mMajorMax)
                )
            {
                if ((mMajorIndex == 0 || mMajorIndex == 1)
                    && !double.IsNaN(mMinorMin)
                    && !double.IsNaN(mMinorMax))
                {
                    isValid = true;
                }
                else if (mMajorIndex == 2
                    && double.IsNaN(mMinorMin)
                    && double.IsNaN(mMinorMax))
                { 
                    isValid = true;
                }
            }


            return isValid;
        }
    }
}
