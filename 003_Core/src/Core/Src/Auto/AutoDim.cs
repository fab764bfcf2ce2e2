/*
 * Collects polyline vertex groups from model space, rebuilds them into point collections, and
 * draws size dimensions on the result with DimTypeEnum.Size. The three layer names are public
 * static fields, so every AutoDim instance shares them and a change applies to all later calls.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Core.Src.Support;
using System.Collections.Generic;

namespace Core.Src.Auto
{
    public class AutoDim
    {
        //标注用到的图层
        public static string mAutoDim_TstrName = "AutoDim_Tstr";
        /// <summary>
        /// DrawDim_Comm passes these names to SupportDraw.DrawDims in this order: Tstr, Dstr, Ltr.
        /// </summary>
        public static string mAutoDim_DstrName = "AutoDim_Dstr";
        public static string mAutoDim_LtrName = "AutoDim_Ltr";


        //构造函数
        public AutoDim()
        { }

        //析构函数
        public void Destroy()
        { }


        /// <summary>
        /// 绘制标注--施工类公共标注参数
        /// </summary>
        /// <param name="doc"></param>
        public void DrawDim_Comm(Document doc)
        {
            //水平和垂直的散点摆放
            List<Point3dCollection> scatterHVertex = SupportUniversal.GetVertices_Polys_Scatter_FromModelSpace();
            //对散点集合进行闭合处理
            List<Point3dCollection> scatterH = SupportGeoSpace.GetVertices_Polys_FromScatter(new List<Point3dCollection>(scatterHVertex));
            //画尺寸标注
            SupportDraw.DrawDims(doc, scatterH, mAutoDim_TstrName, mAutoDim_DstrName, mAutoDim_LtrName, DimTypeEnum.Size);
        }
    }
}
