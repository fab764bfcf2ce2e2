/*
 * Holds every localized UI string as a public string field, filled by reflection from a RsrcUtil
 * when the object is constructed. InitProperties walks the type's public members and keeps only
 * the fields. It turns each field name into a resource key with
 * SupportUniversal.GetTagFromPropertyName and stores the text found under that key. Adding a
 * public string field is therefore enough to load a new text, as long as the resource file has the
 * matching key.
 */
using System.Reflection;

using Core.Src.Comm;
using Core.Src.Support;

namespace Core.Src.MultiLang
{
    public class LangInfo
    {
        // Cam.LoginForm
        public string mLoginForm_Text;
        /// <summary>
        /// Every field here must stay public and of type string: InitProperties sees only public
        /// members and assigns a string or null to each.
        /// </summary>
        public string mLoginForm_TitleLabel_Text;
        public string mLoginForm_CompanyNoLabel_Text;
        public string mLoginForm_AccountLabel_Text;
        public string mLoginForm_PasswordLabel_Text;
        public string mLoginForm_CloudEnvLabel_Text;
        public string mLoginForm_AutoLoginCheckBox_Text;
        public string mLoginForm_LoginBtn_Text;
        public string mLoginForm_CloudEnvComboBox_Item0;
        public string mLoginForm_CloudEnvComboBox_Item1;
        public string mLoginForm_CloudEnvComboBox_Item2;

        // Cam.MsgForm
        public string mMsgForm_Text;
        public string mMsgForm_PromptLabel_Text;
        public string mMsgForm_Wait_Text;
        public string mMsgForm_PromptLabel_PsDisplay_Text;
        public string mMsgForm_PromptLabel_PsRead_Text;
        public string mMsgForm_PromptLabel_PsLoad_Text;
        public string mMsgForm_PromptLabel_PsRotate_Text;
        public string mMsgForm_PromptLabel_SliceDxfsGenCombine_Text;
        public string mMsgForm_PromptLabel_AutoDraw_Text;

        // CAD
        public string mCAD_CommRibLabel_Text;
        public string mCAD_LogoRibBtn_Text;
        public string mCAD_LoginRibBtn_Text;
        public string mCAD_VersionRibBtn_Text;
        public string mCAD_LangRibBtn_Text;
        public string mCAD_CommRibPanelSource_Title;

        public string mCAD_GetSecRibLabel_Text;
        public string mCAD_RotateRibBtn_Text;
        public string mCAD_UpRibBtn_Text;
        public string mCAD_UpSetHeightRibBtn_Text;
        public string mCAD_LeftRibBtn_Text;
        public string mCAD_FrontRibBtn_Text;
        public string mCAD_ManualUpdateRefreshEventRibBtn_Text;
        public string mCAD_ConfirmOneRibBtn_Text;
        public string mCAD_ConfirmAllRibBtn_Text;
        public string mCAD_GetSecRibPanelSource_Title;

        public string mCAD_HandleSecRibLabel_Text;
        public string mCAD_ProjectRibBtn_Text;
        public string mCAD_AutoDrawLocalRibBtn_Text;
        public string mCAD_AutoDrawCloudRibBtn_Text;
        public string mCAD_AutoDimRibBtn_Text;
        public string mCAD_HandleSecRibPanelSource_Title;

        public string mCAD_ImportFileRibLabel_Text;
        public string mCAD_XmlRibBtn_Text;
        public string mCAD_XmlsRibBtn_Text;
        public string mCAD_ReadLasRibBtn_Text;
        public string mCAD_ReadPtsRibBtn_Text;
        public string mCAD_ReadDxfPtsRibBtn_Text;
        public string mCAD_ImportFileRibPanelSource_Title;

        public string mCAD_RibTab_Title;

        // MsgBox
        public string mMsgBox_IsAdmin_Text;
        /// <summary>
        /// mMsgBox_NotExistLog_Text is the caption UniversalLogGenerator shows when the log file
        /// cannot be created.
        /// </summary>
        public string mMsgBox_Version_Text;
        public string mMsgBox_Version_Caption;
        public string mMsgBox_Version_Protected_Caption;
        public string mMsgBox_Version_NotProtected_Caption;
        public string mMsgBox_AfterLogin_Text;
        public string mMsgBox_AfterInit_Text;
        public string mMsgBox_AfterClick_Text;
        public string mMsgBox_WhetherExecuteAgain_Text;
        public string mMsgBox_NotFinishLastOperation;
        public string mMsgBox_NotExistPts_Text;
        public string mMsgBox_NotExistLog_Text;
        public string mMsgBox_InvalidUpSetHeight_Text;
        public string mMsgBox_RotateFail_Text;
        public string mMsgBox_RotateFail_Caption;
        public string mMsgBox_ExistSliceDxf_Text;
        public string mMsgBox_ExistSlice_Text;
        public string mMsgBox_AutoDrawCloudState_Text;
        public string mMsgBox_ReLogin_Text;
        public string mMsgBox_Input_Text;
        public string mMsgBox_LoginState_Text;
        public string mMsgBox_Warning;
        public string mMsgBox_Error;
        public string mMsgBox_Success;
        public string mMsgBox_Failure;

        // OpenFileDialog
        public string mOpenFileDialog_Select_Title;
        public string mOpenFileDialog_All_Filter;

        // Software Name  
        public string mSoftwareName;

        /// <summary>
        /// All texts are loaded once, in the constructor; Encap4Lang builds a new LangInfo for each
        /// language it switches to.
        /// </summary>
        public LangInfo(RsrcUtil _rsrcUtil)
        {
            InitProperties(_rsrcUtil);
        }

        private void InitProperties(RsrcUtil rsrcUtil)
        {
            // GetMembers() returns only public members, so a private field gets no text;
            // properties and methods are dropped by the FieldInfo cast below.
            MemberInfo[] mis = typeof(LangInfo).GetMembers();
            for (int i = 0; i < mis.Length; i++)
            {
                if (mis[i] == null)
                {
                    continue;
                }

                FieldInfo fi = mis[i] as FieldInfo;
                if (fi == null)
                {
                    continue;
                }

                // A key missing from the resources yields null from ResourceManager.GetString; a
                // lookup that throws, such as one against a resource file that was not found,
                // yields an empty string through RsrcUtil's catch.
                string tag = SupportUniversal.GetTagFromPropertyName(fi.Name);
                string text = rsrcUtil.GetString(tag);

                // A field whose type cannot hold a string would make SetValue throw
                // ArgumentException whenever text is not null.
                fi.SetValue(this, text);
            }
        }
    }
}
