namespace ExtLib.Src
{
    /// <summary>
    /// Values take ordinals 0, 1, 2 in declared order.
    /// </summary>
    public enum InstallTypeEnum
    {
        /// <summary>
        /// AutoCAD
        /// </summary>
        AutoCAD,
        /// <summary>
        /// GstarCAD
        /// </summary>
        GstarCAD,
        /// <summary>
        /// GstarArch
        /// </summary>
        GstarArch,
    }
}
