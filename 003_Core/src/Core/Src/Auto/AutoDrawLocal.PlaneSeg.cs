/*
 * Prepares the whole point cloud for native plane fitting. Each point is scaled, transformed by
 * the given matrix into float arrays, pinned and passed to PlaneFit together with the cache
 * folder. The native result, or false after a caught SEH failure, ends up in
 * mPlaneSegmentation_Flag.
 */
using Autodesk.AutoCAD.Geometry;
using Core.Src.Input;
using Core.Src.Support;
using System;
using System.Runtime.InteropServices;

namespace Core.Src.Auto
{
    public partial class AutoDrawLocal
    {
        // 平面分割：整体点云(毫米)按截面矩阵变换后，调用Mvs.dll的PlaneFit生成平面分割数据，供草图识别(sketch)使用
        private void Invoke_PlaneSegmentation(Reader reader, Matrix3d targetMat)
        {
            PsInfo psWhole = reader.mPsWhole;
            double scale = SupportUniversal.GetScale(reader, "Whole");
            int psSize = psWhole.mXs.Count;
            float[] xs = new float[psSize], ys = new float[psSize], zs = new float[psSize], intensities = new float[psSize];
            for (int i = 0; i < psSize; i++)
            {
                // Each point is scaled first and then transformed, so the matrix acts on scaled
                // coordinates. The doubles are narrowed to float for the native call.
                Point3d p = targetMat * new Point3d(psWhole.mXs[i] * scale, psWhole.mYs[i] * scale, psWhole.mZs[i] * scale);
                xs[i] = (float)p.X; ys[i] = (float)p.Y; zs[i] = (float)p.Z;
                // A missing or short intensity list gives 0 for the affected points instead of
                // throwing.
                intensities[i] = psWhole.mIs != null && i < psWhole.mIs.Count ? psWhole.mIs[i] : 0;
            }
            try
            {
                unsafe
                {
                    // fixed pins the arrays, so the GC cannot move them while PlaneFit holds the
                    // raw pointers.
                    fixed (float* xs_Ptr = xs, ys_Ptr = ys, zs_Ptr = zs, is_Ptr = intensities)
                    {
                        mPlaneSegmentation_Flag = PlaneFit(psSize, (IntPtr)xs_Ptr, (IntPtr)ys_Ptr, (IntPtr)zs_Ptr, (IntPtr)is_Ptr, mPlaneSegCache_FolderPath.Replace("\\", "/"));
                    }
                }
            }
            catch (SEHException)
            {
                // Only an SEHException from the native side is turned into a false flag; other
                // exceptions still propagate.
                mPlaneSegmentation_Flag = false;
            }
        }
    }
}
