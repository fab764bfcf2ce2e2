/*
 * Lists the two kinds of dimension, deviation and size, as an enumeration.
 */
namespace Core.Src.Auto
{
    public enum DimTypeEnum
    {
        Deviation,
        Size,
    }
}
