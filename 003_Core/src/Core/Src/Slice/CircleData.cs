/*
 * Holds a circle's center, radius and normal, which DxfCombiner uses to pass a section prompt
 * circle on to the drawing.
 */
using Autodesk.AutoCAD.Geometry;

namespace Core.Src.Slice
{
    public class CircleData
    {
        public Point3d mCenter;
        public double mRadius;
        public Vector3d mNormal;//法向量
        public CircleData(Point3d _center, double _radius, Vector3d _normal)
        {
            mCenter = _center;
            mRadius = _radius;
            mNormal = _normal;
        }
    }
}
