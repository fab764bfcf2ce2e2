/*
 * Declares shared enumerations for result codes, CAD host, algorithm location, message form type
 * and language, each numbered implicitly from zero.
 */
namespace Core.Src.Comm
{    
    public enum CodeEnum
    {
        ReLogin,
        Fail,
        LoginError,
        IgoreDoc,
    }
    public enum CadTypeEnum
    {
        Autodesk,
        Gstar,
    }
    public enum AlgoTypeEnum
    {
        Local,
        Cloud,
    }
    public enum MsgFormTypeEnum
    {
        Ps_Display,
        Ps_Read,
        Ps_Load,
        Ps_Rotate,
        SliceDxfs_GenCombine,
        Auto_Draw,
    }
    public enum LangEnum
    {
        /// <summary>
        /// None is zero, so a default LangEnum reads as None.
        /// </summary>
        None,
        en_US,
        zh_CHS,
    }
}
