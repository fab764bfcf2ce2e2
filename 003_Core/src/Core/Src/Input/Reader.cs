/*
 * Holds the settings for one scanner output file being loaded into AutoCAD: the input file type
 * and path, plus slots for the display drawing path, the active Document and two PsInfo datasets.
 * The constructor sets only the type and path; other code fills in the remaining fields later.
 */
using Autodesk.AutoCAD.ApplicationServices;

namespace Core.Src.Input
{
    /// <summary>
    /// All state is held in public fields with no validation, so callers may read or replace any of
    /// them at any time.
    /// </summary>
    public class Reader
    {
        // _fileTypeEnum为扫描仪的输出文件类型
        public Reader
        (
            FileTypeEnum _fileTypeEnum, string _input_FilePath
        )
        {
            // The path is stored as given, with no check for null or existence.
            mFileTypeEnum = _fileTypeEnum;
            mInput_FilePath = _input_FilePath;
            // These start as null until later code fills them, so readers of these fields must
            // allow for null.
            mDisplayDwg_FilePath = null;
            mDoc = null;
            mPsDisplay = null;
            mPsWhole = null;
        }

        // Reader的析构函数
        ~Reader()
        {
            // The finalizer only resets managed fields and does not call any native release
            // function.
            mFileTypeEnum = FileTypeEnum.None;
            mDisplayDwg_FilePath = null;
            mDoc = null;

            mPsDisplay = null;
            mPsWhole = null;
        }

        // 数据输入文件类型
        #region 数据输入文件类型
        public FileTypeEnum mFileTypeEnum;
        /// <summary>
        /// Not cleared in the finalizer, unlike the other fields.
        /// </summary>
        public string mInput_FilePath; // 量测数据输入文件路径
        #endregion

        #region 本地数据路径
        //============================================
        public string mDisplayDwg_FilePath; // Display的dwg路径。考虑显示刷新，若文件过大则较浪费调配时间
        /// <summary>
        /// Refers to the AutoCAD document the data is drawn into.
        /// </summary>
        public Document mDoc; // 当前Autodesk.AutoCAD.ApplicationServices.Document类的实例

        #region 非托管读取Ps生成的PsInfo
        /// <summary>
        /// Kept separate from mPsWhole so drawing and calculation can use different datasets.
        /// </summary>
        public PsInfo mPsDisplay; // 输出扫描仪输出文件用于绘图的三维数据集

        public PsInfo mPsWhole; // 输出扫描仪输出文件用于运算的三维数据集
        #endregion
        //============================================
        #endregion

        #region 数据输入文件类型关键词
        public static string mLas_LtrName = "Las";
        /// <summary>
        /// These keywords are public static and not readonly, so any code can change them for every
        /// Reader.
        /// </summary>
        public static string mPts_LtrName = "Pts";
        public static string mDxfPts_LtrName = "DxfPts";
        #endregion
    }
}
