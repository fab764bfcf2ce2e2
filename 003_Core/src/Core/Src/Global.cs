/*
 * Declares the scene, file type and processing state enumerations; members take their position as
 * value, so inserting or reordering one renumbers those after it.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Core.Src.Comm;

namespace Core.Src
{
    public enum SceneTypeEnum
    {
        Display,
        AlgoLocal,
        AlgoCloud,
    }
    public enum FileTypeEnum
    {
        None,
        Las,
        Las_Pdal,
        Las_Liblas,
        Pts,
        DxfPts,
    }
    public enum StateEnum
    {
        /// <summary>
        /// None is zero, so an unset StateEnum reads as None.
        /// </summary>
        None,

        /// <summary>
        /// Most stages pair an ongoing member with its completed member directly after it.
        /// </summary>
        PsPart_Displaying,
        PsPart_Displayed,

        PsWhole_Reading,
        PsWhole_Read,
        PsWhole_Loading,
        PsWhole_Loaded,

        RotationMat_Calcing,
        RotationMat_Got,

        Ps_Rotated,

        Slices_Selecting,

        SliceDxfs_Gening,
        SliceDxfs_Gened,

        SliceDxfs_Combining,
        SliceDxfs_Combined,

        Auto_LocalDrawing,
        Auto_LocalDrawed,

        Auto_CloudDrawing,
        Auto_CloudDrawed,

        Auto_Diming,
        Auto_Dimed,        
    }        
}
