// Stand-in for AutoCAD's Autodesk.AutoCAD.Colors: ACI colours (by layer, by block, index).
namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod { ByLayer = 192, ByBlock = 193, ByAci = 195 }

    public sealed partial class Color
    {
        public ColorMethod ColorMethod { get; private set; }
        public short ColorIndex { get; private set; }
        public static Color FromColorIndex(ColorMethod method, short index)
            => new Color { ColorMethod = method, ColorIndex = method == ColorMethod.ByLayer ? (short)256 : method == ColorMethod.ByBlock ? (short)0 : index };
    }
}
