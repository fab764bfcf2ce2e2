/*
 * Holds a text item's content, insertion point, height and normal, which CombineDxfs2Dwg copies
 * onto a DBText for slice labels and prompt numbers.
 */
using Autodesk.AutoCAD.Geometry;

namespace Core.Src.Slice
{
    public class TextData
    {
        public string mContent;
        public Point3d mLoc;
        public double mHeight;
        public Vector3d mNormal;
        public TextData(string _content, Point3d _loc, double _height, Vector3d _normal)
        {
            mContent = _content;
            mLoc = _loc;
            mHeight = _height;
            mNormal = _normal;
        }
    }
}
