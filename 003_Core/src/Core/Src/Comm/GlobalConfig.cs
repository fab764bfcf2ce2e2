/*
 * Fills a set of public static settings from GlobalConfig.json by reflection, then derives enum
 * values and a version label from them. The static constructor calls SetGlobalConfig, so the
 * values are in place before any field is read. The JSON path and the App.config path come from
 * GlobalFixedConfig, which therefore initialises first. Order inside SetGlobalConfig matters: JSON
 * values are applied by field name, App.config then supplies three version fields, and the enum
 * and version-label steps read the values those two steps produced.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using System.IO;
using System.Reflection;





namespace Core.Src.Comm
{
    public class GlobalConfig
    {
        #region === 固定全局变量 ===
        // 使用 Newtonsoft.Json 的JObject来读取
        public static JObject mGlobalConfig_JObj = null;

        // 使用 方法<SetGlobalConfig>来实现,优点：项目启动时被反射逐个赋值
        public static string mTemplate_FilePathSuffix;
        /// <summary>
        /// Fields from mTemplate_FilePathSuffix through mRootDll_IsCoreDll_AlgoTypeStr are filled
        /// by name, taking the field name without its first character as the JSON key. For example,
        /// mDxf_FileName reads key "Dxf_FileName". A field whose key is absent keeps its default:
        /// null, 0 or false.
        /// </summary>
        public static string mDisplayDwg_FileNamePrefix;
        public static string mDxf_FileName;
        public static string mPts_FileName;
        public static string mRootCache_FolderNamePrefix;
        public static string mSysGenCache_FolderName;
        public static string mPlaneSegCache_FolderName;
        public static string mEqn_FolderName;
        public static string mXyz_FolderName;
        public static string mDataCache_FolderName;
        public static string mAutoDrawCloud_FolderName;
        public static string mBatchCache_FolderNamePrefix;
        public static string mSlicesJson_FileName;
        public static string mCombineDwg_FileName;
        public static string mMatTxt_FileName;
        public static string mSketchMapCache_FolderNamePrefix;
        public static string mSliceCache_FolderNamePrefix;
        public static string mSliceTransformDxf_FileName;
        public static string mSliceOriginalDxf_FileName;
        public static string mSliceTransformLog_FileName;
        public static string mWallTxt_FileName;
        public static string mProjectionsJson_FileName;
        public static string mProd_EnvCloudApiUrl;
        public static string mDemo_EnvCloudApiUrl;
        public static string mDev_EnvCloudApiUrl;
        public static string mSubmit_ApiUrl;
        public static string mQuery_ApiUrl;
        public static string mConsoleAccess_Key;
        public static string mReadLasUsingDll_FileTypeStr;
        /// <summary>
        /// Parsed with double.Parse, so non-numeric text in the JSON throws during initialisation.
        /// </summary>
        public static double mDownsample_LeafDis;
        /// <summary>
        /// bool fields go through bool.Parse. A JSON true/false becomes "True"/"False" via ToString
        /// and parses. Other text throws.
        /// </summary>
        public static bool mDownsampleFlag_4GenSliceDxf;
        public static bool mDownsampleFlag_4ReadPsDisplay;
        public static bool mDownsampleFlag_4ReadPsWhole;
        public static string mRootDll_IsCoreDll_AlgoTypeStr;


        // 专为项目启动时，反射而载入全局变量所创建的配置文件内容
        public static string mDistributionChannel;
        /// <summary>
        /// Feeds mRootDll_IsCoreDll_VerNum and the version label. It stays null when App.config is
        /// absent and the JSON has no "Version" key.
        /// </summary>
        public static string mVersion;
        public static string mVersionCode;
        // 专为项目启动时，反射而载入mReadLasUsingDll_FileTypeStr所创建的枚举类型
        public static FileTypeEnum mReadLasUsingDll_FileTypeEnum;
        // 专为项目启动时，反射而载入mRootDll_IsCoreDll_AlgoTypeStr所创建的枚举类型
        public static AlgoTypeEnum mRootDll_IsCoreDll_AlgoTypeEnum;
        // 专为项目启动时，由版本号及程序集文件修改时间，计算出来的版本标识
        public static string mRootDll_IsCoreDll_VerNum;
        /// <summary>
        /// Built after reflection from a fixed prefix, the CAD enum name, the version and the core
        /// assembly's last-write time.
        /// </summary>
        public static string mSoftwareVerNum;
        /// <summary>
        /// Only the path is computed here. It lies in the product folder and is named after
        /// mSoftwareVerNum.
        /// </summary>
        public static string mSoftwareVerNumTxt_FilePath;
        /// <summary>
        /// Set to one fixed enum value in SetGlobalConfig, whatever the configuration says.
        /// </summary>
        public static CadTypeEnum mRootDll_IsCoreDll_CadTypeEnum;
        #endregion

        /// <summary>
        /// Running SetGlobalConfig here means any first read of a static field already sees
        /// configured values.
        /// </summary>
        static GlobalConfig()
        {
            // 非常重要，直接初始化，使其生效，否则以前代码不受该性质控制
            SetGlobalConfig();
        }

        /// <summary>
        /// 方法<SetGlobalConfig>目的：便于以后变更、调用。
        /// 解决问题：程序刚启动时，反射所有固定全局变量逐个赋值。
        /// </summary>
        public static void SetGlobalConfig()
        {
            // Once the JSON has loaded, later calls do nothing. If the path was null or empty, the
            // JObject stays null and a later call tries again.
            if (mGlobalConfig_JObj == null)
            {
                #region ~~传入配置文件内容，为固定全局变量赋值~~
                if (GlobalFixedConfig.mGlobalConfigJson_FilePath != null && GlobalFixedConfig.mGlobalConfigJson_FilePath != "" && mGlobalConfig_JObj == null)
                {
                    // A missing file or invalid JSON throws here. Inside the static constructor
                    // this becomes a TypeInitializationException.
                    var content = File.ReadAllText(GlobalFixedConfig.mGlobalConfigJson_FilePath);
                    mGlobalConfig_JObj = JObject.Parse(content);
                }
                #endregion

                // Without parsed JSON, nothing below runs: every field keeps its default and the
                // derived enums and version label stay unset.
                if (mGlobalConfig_JObj != null)
                {
                    #region ~~固定全局变量~~
                    //获取当前类型实例的所有变量和方法成员：FieldInfo :: MethodInfo
                    var gcMemberInfos = typeof(GlobalConfig).GetMembers();

                    //对每一个变量和方法成员进行如下操作
                    for (int i = 0; i < gcMemberInfos.Length; i++)
                    {
                        //gcMemberInfos[i]不为空
                        if (gcMemberInfos[i] != null)
                        {
                            // gcMemberInfos[i] 不为空且为一个变量
                            if (gcMemberInfos[i] is FieldInfo fieldInfo && fieldInfo != null)
                            {
                                // gcMemberInfos[i] 为一个变量 且 不为一个类(类中包含jobject变量)
                                if (fieldInfo.FieldType != typeof(JObject))
                                {
                                    // 获取配置文件中，对应属性值
                                    string jObj_Key = fieldInfo.Name.Substring(1);

                                    // 配置文件中存在对应的属性值
                                    if (mGlobalConfig_JObj.ContainsKey(jObj_Key))
                                    {
                                        // 获取配置文件中，保存的属性值
                                        string jObj_Value = mGlobalConfig_JObj[jObj_Key].ToString();
                                        // GetMembers returns only public members, and only fields
                                        // not typed JObject reach this point. Enum-typed fields
                                        // get a key lookup but match none of the three branches.
                                        // String fields such as mVersion can also be set from JSON
                                        // here; App.config overwrites them later.
                                        if (fieldInfo.FieldType == typeof(bool))
                                        {
                                            fieldInfo.SetValue(null, bool.Parse(jObj_Value));
                                        }
                                        else if (fieldInfo.FieldType == typeof(double))
                                        {
                                            // double.Parse throws FormatException on non-numeric
                                            // text.
                                            fieldInfo.SetValue(null, double.Parse(jObj_Value));
                                        }
                                        else if (fieldInfo.FieldType == typeof(string))
                                        {
                                            // For a JSON string this stores the bare text. An
                                            // object or array value would be stored as its JSON
                                            // text.
                                            fieldInfo.SetValue(null, jObj_Value);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // 上一步原属性基础上，仅对另外几个项：给予赋值
                    if (File.Exists(GlobalFixedConfig.mAppConfig_FilePath))
                    {
                        // The file is opened as a mapped exe configuration. The three appSettings
                        // entries are read through .Value directly, so each key must exist,
                        // including the lower-case "versionCode". When the file is absent, the
                        // three fields keep whatever the JSON step gave them.
                        var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = GlobalFixedConfig.mAppConfig_FilePath }, ConfigurationUserLevel.None);
                        mDistributionChannel = config.AppSettings.Settings["DistributionChannel"].Value;
                        mVersion = config.AppSettings.Settings["Version"].Value;
                        mVersionCode = config.AppSettings.Settings["versionCode"].Value;
                    }

                    // 为创新的枚举传参初始化赋值 1/
                    if (mReadLasUsingDll_FileTypeStr == "Las")
                    {
                        // The comparison is exact and case-sensitive. Any other string, or null,
                        // leaves the enum at its default value.
                        mReadLasUsingDll_FileTypeEnum = FileTypeEnum.Las;
                    }
                    else if (mReadLasUsingDll_FileTypeStr == "Las_Liblas")
                    {
                        mReadLasUsingDll_FileTypeEnum = FileTypeEnum.Las_Liblas;
                    }
                    else if (mReadLasUsingDll_FileTypeStr == "Las_Pdal")
                    {
                        mReadLasUsingDll_FileTypeEnum = FileTypeEnum.Las_Pdal;
                    }

                    // 为创新的枚举传参初始化赋值 2/
                    if (mRootDll_IsCoreDll_AlgoTypeStr == "Local")
                    {
                        // Only "Local" or "Cloud" changes the enum; anything else keeps its
                        // default.
                        mRootDll_IsCoreDll_AlgoTypeEnum = AlgoTypeEnum.Local;
                    }
                    else if (mRootDll_IsCoreDll_AlgoTypeStr == "Cloud")
                    {
                        mRootDll_IsCoreDll_AlgoTypeEnum = AlgoTypeEnum.Cloud;
                    }


                    // 获取Root.dll or Core.dll版本的CAD平台的枚举值
                    mRootDll_IsCoreDll_CadTypeEnum = CadTypeEnum.Autodesk;

                    // 获取Root.dll or Core.dll版本的CAD平台的版本
                    mRootDll_IsCoreDll_VerNum = mVersion;

                    // 创新一个当前Vortex的唯一对外的版本标识
                    var gcFileLastTimeStr = File.GetLastWriteTime(Assembly.GetAssembly(typeof(GlobalConfig)).Location).ToString("yyyyMMdd-HHmmss");
                    // Example: with mVersion "2.1", the label is the fixed prefix, then
                    // "_Autodesk_2.1_", then the assembly file's last-write time formatted as
                    // yyyyMMdd-HHmmss. The suffix changes whenever that file is rewritten.
                    mSoftwareVerNum = $"VORTEX_{mRootDll_IsCoreDll_CadTypeEnum.ToString()}_{mRootDll_IsCoreDll_VerNum}_{gcFileLastTimeStr}";

                    // 将创新的唯一对外的版本标识 写入一个 TXT 文件内
                    var softwareVerNumTxtFileName = $"{mSoftwareVerNum}.txt";
                    // The product folder is the parent of the folder that holds the core assembly.
                    mSoftwareVerNumTxt_FilePath = Path.Combine(GlobalFixedConfig.mRootProduct_IsVortex_FolderPath, softwareVerNumTxtFileName);
                    #endregion
                }
            }
        }
    }
}
