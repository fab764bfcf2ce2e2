/*
 * Holds four lists of AutoCAD 3D point collections, for walls, doors, windows and polygons, set by
 * the constructor and open through public fields.
 */
using Autodesk.AutoCAD.Geometry;
using System.Collections.Generic;

namespace Core.Src.Support
{
    public class Bims
    {
        public List<Point3dCollection> mWalls;
        public List<Point3dCollection> mDoors;
        public List<Point3dCollection> mWindows;
        public List<Point3dCollection> mPolygons;

        public Bims(List<Point3dCollection> _walls, List<Point3dCollection> _doors, List<Point3dCollection> _windows, List<Point3dCollection> _polygons)
        {
            // Stores the caller's list references without copying or null checks, so later changes
            // to those lists show here.
            mWalls = _walls;
            mDoors = _doors;
            mWindows = _windows;
            mPolygons = _polygons;
        }
    }
}
