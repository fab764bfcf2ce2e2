using Autodesk.AutoCAD.Geometry;
using Core.Src.Input;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Core.Src.Auto
{
    public partial class AutoDrawLocal
    {
        // 平面分割：整体点云按截面矩阵变换后，调用Mvs.dll的PlaneFit生成平面分割数据，供草图识别(sketch)使用
        private void Invoke_PlaneSegmentation(Reader reader, Matrix3d targetMat)
        {
            PsInfo psWhole = reader.mPsWhole;
            int psSize = psWhole.mXs.Count;
            double[] xs = new double[psSize], ys = new double[psSize], zs = new double[psSize];
            for (int i = 0; i < psSize; i++)
            {
                Point3d p = targetMat * new Point3d(psWhole.mXs[i], psWhole.mYs[i], psWhole.mZs[i]);
                xs[i] = p.X; ys[i] = p.Y; zs[i] = p.Z;
            }
            int[] intensities = psWhole.mIs != null && psWhole.mIs.Count == psSize ? psWhole.mIs.ToArray() : new int[psSize];
            try
            {
                unsafe
                {
                    fixed (double* xs_Ptr = xs, ys_Ptr = ys, zs_Ptr = zs)
                    fixed (int* is_Ptr = intensities)
                    {
                        mPlaneSegmentation_Flag = PlaneFit(psSize, (IntPtr)xs_Ptr, (IntPtr)ys_Ptr, (IntPtr)zs_Ptr, (IntPtr)is_Ptr, mPlaneSegCache_FolderPath.Replace("\\", "/"));
                    }
                }
            }
            catch (SEHException)
            {
                mPlaneSegmentation_Flag = false;
            }
        }
    }
}
