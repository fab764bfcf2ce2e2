/*
 * Holds the display-side transforms for one group: a translation that centres the point extents, a
 * flag telling whether that translation has reached the drawn points, the current rotation and the
 * drawn extents, all read and updated by the calculation side.
 */
using System.IO;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Core.Src.Comm;

namespace Core.Src.Slice
{
    //Use Net Dll

    public class PsOperator_Display
    {
        public Group mGroup;

        public string mDataCache_FolderPath;

        public Matrix3d mTranslationMat;
        public bool mTranslationMat_UsedFlag;
        public Matrix3d mRotationMat;

        public Extents3d mPsExt_4Loc;

        public PsOperator_Display(Group _group)
        {
            mGroup = _group;

            // Creates the group's data cache folder if it is missing.
            mDataCache_FolderPath = Path.Combine(mGroup.mRootCache_FolderPath, GlobalConfig.mDataCache_FolderName);
            if (!Directory.Exists(mDataCache_FolderPath))
            {
                Directory.CreateDirectory(mDataCache_FolderPath);
            }

            mTranslationMat = Matrix3d.Identity;
            // Starts as applied, so the identity translation is never folded into a rotation
            // update.
            mTranslationMat_UsedFlag = true;
            mRotationMat = Matrix3d.Identity;

            mPsExt_4Loc = new Extents3d();
        }

        /// <summary>
        /// Centres the extents on the origin: min (0,0,0) and max (10,20,4) give a displacement of
        /// (-5,-10,-2). Clearing the flag makes the next rotation update apply it exactly once.
        /// </summary>
        public void CalcTranslationMat(Extents3d translationExt)
        {
            //Task4PanCalc
            double centerX = (translationExt.MinPoint.X + translationExt.MaxPoint.X) / 2;
            double centerY = (translationExt.MinPoint.Y + translationExt.MaxPoint.Y) / 2;
            double centerZ = (translationExt.MinPoint.Z + translationExt.MaxPoint.Z) / 2;
            this.mTranslationMat = Matrix3d.Displacement(new Vector3d(-centerX, -centerY, -centerZ));
            this.mTranslationMat_UsedFlag = false;
        }

        public void Destroy()
        {
        }

    }
}
