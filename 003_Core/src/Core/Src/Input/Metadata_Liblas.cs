/*
 * Groups a LAS file path with its LASReader, LASHeader, unsigned point count and extent arrays.
 * mUnitLas_mm always starts false, whatever the input. The class only holds references: neither
 * the constructor nor the finalizer closes or disposes mReader, so its lifetime belongs to whoever
 * created it.
 */
using System;
using Core.Src.DotnetLiblas;

namespace Core.Src.Input
{
    public class Metadata_Liblas
    {
        public string mLas_FilePath;
        public LASReader mReader;
        public LASHeader mHeader;
        public UInt32 mPsSize;
        public double[] mMin;
        public double[] mMax;
        public bool mUnitLas_mm;
        public Metadata_Liblas(string _las_FilePath, LASReader _reader, LASHeader _header, UInt32 _psSize, double[] _min, double[] _max)
        {
            mLas_FilePath = _las_FilePath;
            mReader = _reader;
            mHeader = _header;
            mPsSize = _psSize;
            mMin = _min;
            mMax = _max;
            mUnitLas_mm = false;
        }
        ~Metadata_Liblas()
        {
            mLas_FilePath = null;
            mReader = null;
            mHeader = null;
            mPsSize = 0;
            mMin = null;
            mMax = null;
            mUnitLas_mm = false;
        }
    }
}
