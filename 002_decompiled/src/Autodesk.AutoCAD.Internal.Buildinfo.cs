/*
 * Keeps a native library file name as one shared constant.
 */
namespace Autodesk.AutoCAD.Internal
{
    internal static class BuildInfo
    {
        /// <summary>
        /// Const, so every use compiles in this literal directly.
        /// </summary>
        public const string DllName_AcDb = "acdb25.dll";
    }
}
