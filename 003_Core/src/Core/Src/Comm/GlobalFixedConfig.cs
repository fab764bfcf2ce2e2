/*
 * Builds every fixed folder and file path the add-in uses, all relative to the folder of the
 * executing assembly and its parent. It also creates the Cache, Log and Upgrade folders, names
 * four log files, and sets up the assembly-load lists and a code map. SetGlobalFixedConfig runs
 * once from the static constructor, guarded by mRootDll_IsCoreDll_FolderPath. It reads two CAD
 * system variables through Application, so it needs the CAD host. GlobalConfig and the Aly*Config
 * classes read their file paths here. CurrentDomain_AssemblyResolve probes the Dll3rd paths built
 * here and records each outcome in the shared lists and the core log.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Core.Src.Comm;
using Core.Src.Log;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Core.Src.Comm
{
    /// <summary>
    /// 上述该类目的：承载固定变量
    /// </summary>
    public class GlobalFixedConfig
    {
        #region === 固定全局变量 ===
        /// <summary>
        /// Taken from the LOCALROOTPREFIX system variable; it is null if the variable is not a
        /// string.
        /// </summary>
        public static string mLocalRootPrefix_FolderPath;

        /// <summary>
        /// The folder of the executing assembly. It also serves as the run-once flag in
        /// SetGlobalFixedConfig.
        /// </summary>
        public static string mRootDll_IsCoreDll_FolderPath;
        /// <summary>
        /// The parent of the core assembly's folder. Upgrade, Tool and the version text file hang
        /// off it.
        /// </summary>
        public static string mRootProduct_IsVortex_FolderPath;

        /// <summary>
        /// Only built as a path; unlike Cache and Log, this folder is never created here.
        /// </summary>
        public static string mConfig_FolderPath;
        public static string mCache_FolderPath;
        public static string mLog_FolderPath;

        /// <summary>
        /// All four log paths share one timestamp taken when the class loads, so every load writes
        /// a fresh set.
        /// </summary>
        public static string mCoreLog_FilePath;
        public static string mModulesLog_FilePath;
        public static string mLasLog_FilePath;
        public static string mPlaneLog_FilePath;

        /// <summary>
        /// These JSON and App.config paths are read by GlobalConfig and the Aly*Config static
        /// constructors. Those classes rely on this class initialising first.
        /// </summary>
        public static string mGlobalConfigJson_FilePath;
        public static string mAlyCadConfigJson_FilePath;
        public static string mAlyCcsConfigJson_FilePath;
        public static string mAlyUcl360ConfigJson_FilePath;
        public static string mAlyUcl360DevConfigJson_FilePath;
        public static string mAppConfig_FilePath;

        /// <summary>
        /// Created if missing.
        /// </summary>
        public static string mUpgrade_FolderPath;
        public static string mVerifTxt_FilePath;

        /// <summary>
        /// The root of the Rsrc, Func and Dll3rd subtrees.
        /// </summary>
        public static string mTool_FolerPath;
        public static string mRsrc_FolderPath;

        /// <summary>
        /// The Ori_ paths point at the shipped cuix copies under Rsrc/Cuix. The Tar_ paths below
        /// sit beside the CAD's main menu file, and both sets use the same two file names.
        /// </summary>
        public static string mOri_VortexCuix_FolderPath;
        public static string mOri_VortexZhchsCuix_FilePath;
        public static string mOri_VortexEnusCuix_FilePath;
        /// <summary>
        /// From the MENUNAME system variable, read once. Its directory becomes
        /// mTar_VortexCuix_FolderPath.
        /// </summary>
        public static string mMainCuix_FilePath;//需重设
        public static string mTar_VortexCuix_FolderPath;//需重设
        public static string mTar_VortexZhchsCuix_FilePath;//需重设
        public static string mTar_VortexEnusCuix_FilePath;//需重设

        /// <summary>
        /// Ribbon icon paths under Rsrc/Icon. They are only composed; no file's existence is
        /// checked.
        /// </summary>
        public static string mIcon_FolderPath;
        public static string mLogoIcon_FilePath;
        public static string mLoginIcon_FilePath;
        public static string mVersionIcon_FilePath;
        public static string mLangIcon_FilePath;
        public static string mReadLasIcon_FilePath;
        public static string mReadPtsIcon_FilePath;
        public static string mReadDxfPtsIcon_FilePath;
        public static string mXmlIcon_FilePath;
        public static string mXmlsIcon_FilePath;
        public static string mRotateIcon_FilePath;
        public static string mUpIcon_FilePath;
        public static string mUpSetHeightIcon_FilePath;
        public static string mLeftIcon_FilePath;
        public static string mFrontIcon_FilePath;
        public static string mManualUpdateRefreshEventIcon_FilePath;
        public static string mConfirmOneIcon_FilePath;
        public static string mConfirmAllIcon_FilePath;
        public static string mProjectIcon_FilePath;
        public static string mAutoDrawLocalIcon_FilePath;
        public static string mAutoDrawCloudIcon_FilePath;
        public static string mAutoDimIcon_FilePath;

        /// <summary>
        /// Language resources live here, with file names starting with mLang_FileNamePrefix.
        /// </summary>
        public static string mLang_FolderPath;
        public static string mLang_FileNamePrefix;

        /// <summary>
        /// Executable and native-library paths under Tool/Func.
        /// </summary>
        public static string mFunc_FolderPath;
        public static string mDist_FolderPath;
        public static string mFloorPlanExe_FilePath;
        public static string mProtect_FolderPath;
        public static string mProtectedExe_FilePath;
        public static string mPTS2CAD_FolderPath;
        public static string mMvsDll_FilePath;

        /// <summary>
        /// Dll3rd holds Managed (probed by CurrentDomain_AssemblyResolve), NotManaged and NuGet
        /// subfolders.
        /// </summary>
        public static string mDll3rd_FolderPath;
        public static string mManaged_FolderPath;
        /// <summary>
        /// Chosen per CAD build: named after the part of the core folder's name that follows its
        /// first underscore.
        /// </summary>
        public static string mCad_FolderPath;
        public static string mCalvoRio_FolderPath;

        public static string mNotManaged_FolderPath;
        public static string mFilter_FolderPath;
        public static string mLiblas_FolderPath;
        public static string mPdal_FolderPath;

        public static string mRotate_FolderPath;
        public static string mSlice_FolderPath;
        public static string mLineDetectorDll_FilePath;
        public static string mTurn2PositiveExe_FilePath;

        public static string mPcdSegDll_FilePath;
        public static string mNuGet_FolderPath;
        /// <summary>
        /// Set only for the four folder names tested in SetGlobalFixedConfig. Any other name leaves
        /// it null.
        /// </summary>
        public static string mDotNet_FolderPath;

        /// <summary>
        /// Both lists hold assembly display names exactly as passed in ResolveEventArgs.Name.
        /// </summary>
        public static List<string> mLoadDllsSuccess;
        public static List<string> mLoadDllsFail;


        // 外部项目页面调用Core.dll时所返回的Code值
        public static Dictionary<CodeEnum, int> mCode_Map;
        #endregion

        /// <summary>
        /// 静态构造函数负责初始化类型，让类型可用，或者执行预处理工作 
        /// 静态构造函数只会执行一次。
        /// </summary>
        static GlobalFixedConfig()
        {
            // 非常重要，直接初始化，使其生效，否则以前代码不受该性质控制
            SetGlobalFixedConfig();
        }

        /// <summary>
        /// 方法<SetGlobalFixedConfig>目的：便于以后变更、调用。
        /// 解决问题：程序刚启动时，反射所有固定全局变量逐个赋值。
        /// </summary>
        public static void SetGlobalFixedConfig()
        {
            // The first successful run sets this path, so later calls change nothing.
            if (mRootDll_IsCoreDll_FolderPath == null)
            {
                #region ~~载入根目录~~
                // GetSystemVariable returns object; "as string" yields null instead of throwing
                // for a non-string value.
                mLocalRootPrefix_FolderPath = Application.GetSystemVariable("LOCALROOTPREFIX") as string;
                // GetExecutingAssembly is the assembly containing this code. Its folder anchors
                // every path below.
                mRootDll_IsCoreDll_FolderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                mRootProduct_IsVortex_FolderPath = Path.GetDirectoryName(mRootDll_IsCoreDll_FolderPath);
                #endregion

                #region ~~载入默认目录~~
                // 常规目录：存放配置文件
                mConfig_FolderPath = Path.Combine(mRootDll_IsCoreDll_FolderPath, "config");

                // 常规目录：存放缓存文件 + 如果不存在，则创建新文件夹
                mCache_FolderPath = Path.Combine(mRootDll_IsCoreDll_FolderPath, "Cache");
                // The Cache and Log folders are made here so later file writes into them find the
                // folder present.
                if (!Directory.Exists(mCache_FolderPath))
                {
                    Directory.CreateDirectory(mCache_FolderPath);
                }

                // 常规目录：存放日志文件 + 如果不存在，则创建新文件夹
                mLog_FolderPath = Path.Combine(mRootDll_IsCoreDll_FolderPath, "Log");
                if (!Directory.Exists(mLog_FolderPath))
                {
                    Directory.CreateDirectory(mLog_FolderPath);
                }

                // Ten-thousandths of a second in the stamp keep names distinct across quick
                // reloads. For example, the core log becomes "_Core_" + yyyyMMdd-HHmmss-ffff +
                // ".log".
                var logFileDateTimeStr = DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff");
                mCoreLog_FilePath = Path.Combine(mLog_FolderPath, $"_Core_{logFileDateTimeStr}.log");
                mModulesLog_FilePath = Path.Combine(mLog_FolderPath, $"_Modules_{logFileDateTimeStr}.log");
                mLasLog_FilePath = Path.Combine(mLog_FolderPath, $"_Las_{logFileDateTimeStr}.log");
                mPlaneLog_FilePath = Path.Combine(mLog_FolderPath, $"_Plane_{logFileDateTimeStr}.log");
                #endregion

                #region ~~载入PU配置文件~~
                // 常规目录-config：载入核心配置文件路径
                mGlobalConfigJson_FilePath = Path.Combine(mConfig_FolderPath, "GlobalConfig.json");

                // 项目目录-config+App.config：载入服务器文件路径：请求获取PU项目数据，请求成功后通过数据下载文件
                mAlyCadConfigJson_FilePath = Path.Combine(mConfig_FolderPath, "AlyCadConfig.json");
                // Each remote service gets its own JSON file in the same config folder, read by
                // the matching Aly*Config class.
                mAlyCcsConfigJson_FilePath = Path.Combine(mConfig_FolderPath, "AlyCcsConfig.json");
                mAlyUcl360ConfigJson_FilePath = Path.Combine(mConfig_FolderPath, "AlyUcl360Config.json");
                mAlyUcl360DevConfigJson_FilePath = Path.Combine(mConfig_FolderPath, "AlyUcl360DevConfig.json");

                // 常规目录-config：App.Config文件：载入App.Config文件路径
                mAppConfig_FilePath = Path.Combine(mConfig_FolderPath, "App.config");
                #endregion

                #region ~~载入Product目录~~
                // Created if missing, then used as the home of verification.txt.
                mUpgrade_FolderPath = Path.Combine(mRootProduct_IsVortex_FolderPath, "Upgrade");
                if (!Directory.Exists(mUpgrade_FolderPath))
                {
                    Directory.CreateDirectory(mUpgrade_FolderPath);
                }

                mVerifTxt_FilePath = Path.Combine(mUpgrade_FolderPath, "verification.txt");
                #endregion

                #region ~~载入Tool目录~~
                mTool_FolerPath = Path.Combine(mRootProduct_IsVortex_FolderPath, "Tool");

                // Rsrc holds the shipped Cuix, Icon and Lang resources.
                mRsrc_FolderPath = Path.Combine(mTool_FolerPath, "Rsrc");

                // These two names are shared by the source (Ori_) and target (Tar_) cuix paths.
                string vortexCuixZhchsName = "VORTEX_zhchs.cuix";
                string vortexCuixEnusName = "VORTEX_enus.cuix";

                mOri_VortexCuix_FolderPath = Path.Combine(mRsrc_FolderPath, "Cuix");
                mOri_VortexZhchsCuix_FilePath = Path.Combine(mOri_VortexCuix_FolderPath, vortexCuixZhchsName);
                mOri_VortexEnusCuix_FilePath = Path.Combine(mOri_VortexCuix_FolderPath, vortexCuixEnusName);

                // 需重设
                mMainCuix_FilePath = (string)Application.GetSystemVariable("MENUNAME");
                // The target cuix folder is whatever folder holds the main menu file reported by
                // the CAD.
                mTar_VortexCuix_FolderPath = Path.GetDirectoryName(mMainCuix_FilePath);
                mTar_VortexZhchsCuix_FilePath = Path.Combine(mTar_VortexCuix_FolderPath, vortexCuixZhchsName);
                mTar_VortexEnusCuix_FilePath = Path.Combine(mTar_VortexCuix_FolderPath, vortexCuixEnusName);

                mIcon_FolderPath = Path.Combine(mRsrc_FolderPath, "Icon");
                mLogoIcon_FilePath = Path.Combine(mIcon_FolderPath, "logo_RibBtn.png");
                mLoginIcon_FilePath = Path.Combine(mIcon_FolderPath, "login_RibBtn.png");
                mVersionIcon_FilePath = Path.Combine(mIcon_FolderPath, "version_RibBtn.png");
                mLangIcon_FilePath = Path.Combine(mIcon_FolderPath, "lang_RibBtn.png");
                mReadLasIcon_FilePath = Path.Combine(mIcon_FolderPath, "readLas_RibBtn.png");
                mReadPtsIcon_FilePath = Path.Combine(mIcon_FolderPath, "readPts_RibBtn.png");
                mReadDxfPtsIcon_FilePath = Path.Combine(mIcon_FolderPath, "readDxfPts_RibBtn.png");
                mXmlIcon_FilePath = Path.Combine(mIcon_FolderPath, "xml_RibBtn.png");
                mXmlsIcon_FilePath = Path.Combine(mIcon_FolderPath, "xmls_RibBtn.png");
                mRotateIcon_FilePath = Path.Combine(mIcon_FolderPath, "rotate_RibBtn.png");
                mUpIcon_FilePath = Path.Combine(mIcon_FolderPath, "up_RibBtn.png");
                mUpSetHeightIcon_FilePath = Path.Combine(mIcon_FolderPath, "upSetHeight_RibBtn.png");
                mLeftIcon_FilePath = Path.Combine(mIcon_FolderPath, "left_RibBtn.png");
                mFrontIcon_FilePath = Path.Combine(mIcon_FolderPath, "front_RibBtn.png");
                mManualUpdateRefreshEventIcon_FilePath = Path.Combine(mIcon_FolderPath, "ManualUpdateRefreshEvent_RibBtn.png");
                mConfirmOneIcon_FilePath = Path.Combine(mIcon_FolderPath, "confirmOne_RibBtn.png");
                mConfirmAllIcon_FilePath = Path.Combine(mIcon_FolderPath, "confirmAll_RibBtn.png");
                mProjectIcon_FilePath = Path.Combine(mIcon_FolderPath, "project_RibBtn.png");
                mAutoDrawLocalIcon_FilePath = Path.Combine(mIcon_FolderPath, "autoDrawLocal_RibBtn.png");
                mAutoDrawCloudIcon_FilePath = Path.Combine(mIcon_FolderPath, "autoDrawCloud_RibBtn.png");
                mAutoDimIcon_FilePath = Path.Combine(mIcon_FolderPath, "autoDim_RibBtn.png");


                mLang_FolderPath = Path.Combine(mRsrc_FolderPath, "Lang");
                // A fixed name prefix for language files, not a path.
                mLang_FileNamePrefix = "VORTEX.Res";
                #endregion

                #region ~~载入工具目录~~
                // Func holds dist, Protect and PTS2CAD, each with one executable or library path.
                mFunc_FolderPath = Path.Combine(mTool_FolerPath, "Func");

                mDist_FolderPath = Path.Combine(mFunc_FolderPath, "dist");
                mFloorPlanExe_FilePath = Path.Combine(mDist_FolderPath, "floor_plan.exe");

                mProtect_FolderPath = Path.Combine(mFunc_FolderPath, "Protect"); ;
                mProtectedExe_FilePath = Path.Combine(mProtect_FolderPath, "protected.exe");

                mPTS2CAD_FolderPath = Path.Combine(mFunc_FolderPath, "PTS2CAD"); ;
                mMvsDll_FilePath = Path.Combine(mPTS2CAD_FolderPath, "MVS.dll");
                #endregion

                #region ~~载入托管库目录~~
                // Managed assemblies are probed by the resolver; NotManaged holds native libraries
                // grouped by function.
                mDll3rd_FolderPath = Path.Combine(mTool_FolerPath, "Dll3rd");

                mManaged_FolderPath = Path.Combine(mDll3rd_FolderPath, "Managed");
                // The text after the first underscore of the core folder's name. Example: a folder
                // named "Core_Abc2025" gives "Abc2025". With no underscore, IndexOf returns -1, so
                // Substring(0) keeps the whole name.
                var cadFolderName = Path.GetFileName(mRootDll_IsCoreDll_FolderPath).Substring(Path.GetFileName(mRootDll_IsCoreDll_FolderPath).IndexOf("_") + 1);
                mCad_FolderPath = Path.Combine(mManaged_FolderPath, cadFolderName);
                // A second managed-probe folder, tried by the resolver after the CAD-specific one.
                mCalvoRio_FolderPath = Path.Combine(mManaged_FolderPath, "CalvoRio");

                mNotManaged_FolderPath = Path.Combine(mDll3rd_FolderPath, "NotManaged");

                mFilter_FolderPath = Path.Combine(mNotManaged_FolderPath, "Filter");
                mLiblas_FolderPath = Path.Combine(mNotManaged_FolderPath, "Liblas");
                mPdal_FolderPath = Path.Combine(mNotManaged_FolderPath, "Pdal");

                mRotate_FolderPath = Path.Combine(mNotManaged_FolderPath, "Rotate");
                mSlice_FolderPath = Path.Combine(mNotManaged_FolderPath, "Slice");

                // Native rotate tools sit under NotManaged/Rotate, and the slice library under
                // NotManaged/Slice.
                mLineDetectorDll_FilePath = Path.Combine(mRotate_FolderPath, "LineDetector.dll");
                mTurn2PositiveExe_FilePath = Path.Combine(mRotate_FolderPath, "turn_to_positive.exe");

                mPcdSegDll_FilePath = Path.Combine(mSlice_FolderPath, "PcdSeg.dll");

                mNuGet_FolderPath = Path.Combine(mDll3rd_FolderPath, "NuGet");

                // 这里就地重新开辟这个新的赋值
                if (cadFolderName == "Autodesk2018_24" || cadFolderName == "Gstar2022_23" || cadFolderName == "Gstar2024")
                {
                    mDotNet_FolderPath = Path.Combine(mNuGet_FolderPath, "DotNetFramework48");
                }
                else if (cadFolderName == "Autodesk2025")
                {
                    mDotNet_FolderPath = Path.Combine(mNuGet_FolderPath, "DotNet8");
                }
                #endregion

                #region ~~初始化程序集加载记录~~
                // Both lists start empty on each load; the resolver appends to them.
                mLoadDllsSuccess = new List<string>();
                mLoadDllsFail = new List<string>();
                #endregion

                #region ~~Code返回变量值整体赋值~~
                // Fixed integer codes returned to callers, keyed by CodeEnum.
                mCode_Map = new Dictionary<CodeEnum, int>
                {
                    { CodeEnum.ReLogin, 12005 },
                    { CodeEnum.Fail, -1 },
                    { CodeEnum.LoginError, -2 },
                    { CodeEnum.IgoreDoc, -3 },
                };
                #endregion
            }
        }


        #region === 固定方法内容 ===
        /// <summary>
        /// Matches the ResolveEventHandler signature. For a requested assembly, it loads the first
        /// existing "&lt;simple name&gt;.dll" from the CAD-specific, CalvoRio and DotNet folders,
        /// in that order, and logs the outcome.
        /// </summary>
        public static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly assemblyRes = null;
            // A name already recorded as failed returns null at once, with no probing and no log
            // entry.
            if (!mLoadDllsFail.Contains(args.Name))
            {
                // Only the simple Name is used to build the file name, so version, culture and
                // public key in the request do not affect which file is picked.
                AssemblyName assemblyName = new AssemblyName(args.Name);

                string dllFileName = $"{assemblyName.Name}.dll";
                string cad_FilePath = Path.Combine(mCad_FolderPath, dllFileName);
                string calvoRio_FilePath = Path.Combine(mCalvoRio_FolderPath, dllFileName);
                string dotNet_FilePath = Path.Combine(mDotNet_FolderPath, dllFileName);
                // Probe order decides precedence: a DLL in the CAD-specific folder wins over
                // same-named files in CalvoRio or DotNet.
                if (File.Exists(cad_FilePath))
                {
                    // LoadFrom loads the file at that path into the current AppDomain.
                    assemblyRes = Assembly.LoadFrom(cad_FilePath);
                }
                else if (File.Exists(calvoRio_FilePath))
                {
                    assemblyRes = Assembly.LoadFrom(calvoRio_FilePath);
                }
                else if (File.Exists(dotNet_FilePath))
                {
                    assemblyRes = Assembly.LoadFrom(dotNet_FilePath);
                }

                // Every log batch starts with the managed thread id.
                List<string> logContents = new List<string> { string.Format("ThreadId: {0}", Thread.CurrentThread.ManagedThreadId) };
                if (assemblyRes != null)
                {
                    // Each name is added once; the whole success list is then logged, not just
                    // this entry.
                    if (!mLoadDllsSuccess.Contains(args.Name)) mLoadDllsSuccess.Add(args.Name);
                    logContents.Add("mLoadSuccessDlls:");
                    logContents.AddRange(mLoadDllsSuccess);
                    logContents.Add("========");
                    logContents.Add(string.Format("Load assembly success:{0}", args.Name));
                    logContents.Add(string.Format("assemblyRes.FullName:{0}", assemblyRes.FullName));
                }
                else
                {
                    // Recording the failure makes later requests for the same full name skip
                    // straight to returning null.
                    mLoadDllsFail.Add(args.Name);
                    logContents.Add("mLoadFailDlls:");
                    logContents.AddRange(mLoadDllsFail);
                    logContents.Add("========");
                    logContents.Add(string.Format("Load assembly fail:{0}", args.Name));
                    logContents.Add(string.Format("cad_FilePath:{0}", cad_FilePath));
                    logContents.Add(string.Format("calvoRio_FilePath:{0}", calvoRio_FilePath));
                    logContents.Add(string.Format("dotNet_FilePath:{0}", dotNet_FilePath));
                }
                logContents.Add("********>> EncapGlobalFixedConfig.CurrentDomain_AssemblyResolve() <<********");
                // Logging is skipped while the core log path is unset.
                if (mCoreLog_FilePath != null && mCoreLog_FilePath != "")
                {
                    UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(mCoreLog_FilePath, logContents);
                }
            }
            // A null return tells the runtime this handler did not resolve the assembly.
            return assemblyRes;
        }
        #endregion
    }
}
