/*
 * Carries what ReadMetadata gathers for one DXF and its pts file: both paths, the point count from
 * the pts header, extent arrays and two millimetre flags. The flags start as passed in and are
 * changed later by SetMetadata_UnitDxf and SetMetadata_UnitPts. Each of those sets its flag when a
 * bounding-box diagonal exceeds 1000.
 */
namespace Core.Src.Input
{
    public class Metadata_DxfPts
    {
        public string mDxf_FilePath;
        public string mPts_FilePath;
        public int mPsSize;
        public double[] mMin;
        public double[] mMax;
        public bool mUnitDxf_mm;
        public bool mUnitPts_mm;
        public Metadata_DxfPts(string _dxf_FilePath, string _pts_FilePath, int _psSize, double[] _min, double[] _max, bool _unitDxf_mm, bool _unitPts_mm)
        {
            mDxf_FilePath = _dxf_FilePath;
            mPts_FilePath = _pts_FilePath;
            mPsSize = _psSize;
            mMin = _min;
            mMax = _max;
            mUnitDxf_mm = _unitDxf_mm;
            mUnitPts_mm = _unitPts_mm;
        }

        ~Metadata_DxfPts()
        {
            mDxf_FilePath = null;
            mPts_FilePath = null;
            mPsSize = 0;
            mMin = null;
            mMax = null;
            mUnitDxf_mm = false;
            mUnitPts_mm = false;
        }
    }
}
