/*
 * Chooses the UI language, records it in the app config file and loads the matching resource
 * strings. Passing LangEnum.None keeps the stored Language setting, and passing en_US or zh_CHS
 * switches to the other one and saves it. ApplyResources then relabels a form through BaseForm.
 */
using System.Configuration;
using System.Windows.Forms;

using Core.Src.Comm;
// using Core.Src.Cam;
// using Core.Src.Update;
using Core.Src.Support;

namespace Core.Src.MultiLang
{
    public class Encap4Lang
    {
        public LangEnum mLangEnum;
        public RsrcUtil mRsrcUtil;
        public LangInfo mLangInfo;
        BaseForm mBaseForm;
        public Encap4Lang(LangEnum _langEnumOld)
        {
            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
            map.ExeConfigFilename = GlobalFixedConfig.mAppConfig_FilePath;
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            // The mapped config must contain a Language entry; for a missing key the indexer
            // returns null and reading .Value throws.
            string lang_Str = config.AppSettings.Settings["Language"].Value;

            if (_langEnumOld == LangEnum.None)
            {
                mLangEnum = SupportUniversal.ConvertStr2Enum_Lang(lang_Str);
            }
            else
            {
                if (_langEnumOld == LangEnum.en_US)
                {
                    mLangEnum = LangEnum.zh_CHS;
                }
                else if (_langEnumOld == LangEnum.zh_CHS)
                {
                    mLangEnum = LangEnum.en_US;
                }

                // Written back only on a switch, with Modified mode so that only changed settings
                // are saved; a non-None value other than the two handled ones matches neither
                // branch, and whatever mLangEnum then holds is what gets saved.
                config.AppSettings.Settings["Language"].Value = SupportUniversal.ConvertEnum2Str_Lang(mLangEnum);
                config.Save(ConfigurationSaveMode.Modified);
            }

            mRsrcUtil = new RsrcUtil(GlobalFixedConfig.mLang_FileNamePrefix, SupportUniversal.ConvertEnum2Str_Lang(mLangEnum), GlobalFixedConfig.mLang_FolderPath);
            mLangInfo = new LangInfo(mRsrcUtil);
            mBaseForm = new BaseForm();
        }

        public void ApplyResources(Form form)
        {
            mBaseForm.SetFace(form, mRsrcUtil);
            form.Refresh();
        }
    }
}
