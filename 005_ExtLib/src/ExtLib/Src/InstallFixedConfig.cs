/*
 * Works out, once per load, the folder layout and fixed names the installer uses, all relative to
 * the folder holding this assembly. It also resolves assemblies the runtime cannot find from the
 * bundled third-party folders. The static constructor fills every path and name and creates the
 * Upgrade folder; InstallConfig takes its JSON path from here. WriteParams2Log dumps fields by
 * reflection. CurrentDomain_AssemblyResolve probes three folders and records each requested name
 * in a success or fail list, so a failed name is not probed again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using ExtLib.Src.Log;

namespace ExtLib.Src
{
    /// <summary>
    /// 把安装文件里面的固定配置项放在这个类里面统一管理
    /// </summary>
    public class InstallFixedConfig
    {
        /// <summary>
        /// APPDATA路径(Roaming同一级): C:\Users\...\AppData\Roaming
        /// </summary>
        public static string mAppData_FolderPath;
        /// <summary>
        /// Root_Dll(ExtLib.dll和第三方Dll) and _Config文件夹路径: C:\ProgramData\GstarSoft\Vortex
        /// </summary>
        public static string mRootDll_IsExtLibDll_FolderPath;
        /// <summary>
        /// 产品最外层"Vortex"文件夹的路径: C:\ProgramData\GstarSoft\
        /// </summary>
        public static string mRootProduct_IsVortex_FolderPath;

        public static string mInstallConfig_FolderPath;
        public static string mInstallConfigJson_FilePath;
        public static string mInstallVortexLog_FilePath;

        public static string mCoreDll_Autodesk2018_24_FilePath;
        public static string mCoreDll_Autodesk2025_FilePath;
        public static string mCoreDll_Gstar2022_23_FilePath;
        public static string mCoreDll_Gstar2024_FilePath;

        /// <summary>
        /// Autodesk的注册表Key
        /// </summary>
        public static string mAutoCAD_KeyPath;
        /// <summary>
        /// 浩辰CAD的注册表Key
        /// </summary>
        public static string mGstarCAD_KeyPath;
        /// <summary>
        /// 浩辰建筑的注册表Key
        /// </summary>
        public static string mGstarArch_KeyPath;

        /// <summary>
        /// AutoCAD注册表"HKEY_CURRENT_USER\SOFTWARE\Autodesk\AutoCAD\R23.1\ACAD-B601"下面Language的ValueName, 即AutoCAD的语言是否设置成中文
        /// </summary>
        public static string mzhCN_KeyName;
        /// <summary>
        /// AutoCAD注册表"HKEY_CURRENT_USER\SOFTWARE\Autodesk\AutoCAD\R23.1\ACAD-B601"下面Language的ValueName, 即AutoCAD的语言是否设置成中文
        /// </summary>
        public static string mzhcn_KeyName;

        public static string mApplications_KeyName;
        public static string mVortex_KeyName;
        public static string mDescription_ValueName;
        public static string mLoadCtrls_ValueName;
        public static string mLoader_ValueName;
        public static string mManaged_ValueName;

        public static string mUpgrade_FolderPath;
        public static string mTool_FolderPath;
        public static string mDll3rd_FolderPath;
        public static string mManaged_FolderPath;
        public static string mNotManaged_FolderPath;
        /// <summary>
        /// NuGet.org下载的Dll解压分类的根文件夹
        /// </summary>
        public static string mNuGet_FolderPath;
        /// <summary>
        /// NuGet.org下载的Dll解压分类的微软Framework相关Dll
        /// </summary>
        public static string mDotNet_FolderPath;

        /// <summary>
        /// 存储日志加载成功的Dll
        /// </summary>
        public static List<string> mLoadDllsSuccess;
        /// <summary>
        /// 存储日志加载失败的Dll
        /// </summary>
        public static List<string> mLoadDllsFail;

        static InstallFixedConfig()
        {
            SetInstallFixedConfig();
        }

        public static void SetInstallFixedConfig()
        {
            // This field works as the already-initialized flag: once set, later calls change
            // nothing, so the timestamped log path stays fixed after the first call.
            if (mRootDll_IsExtLibDll_FolderPath == null)
            {
                // 1) 根目录和RootDll
                mAppData_FolderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

                // Both roots come from where the executing assembly sits, not the working
                // directory. Example: an assembly loaded from C:\A\B\X.dll gives C:\A\B here and
                // C:\A as the product folder on the next line.
                mRootDll_IsExtLibDll_FolderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                mRootProduct_IsVortex_FolderPath = Path.GetDirectoryName(mRootDll_IsExtLibDll_FolderPath);

                // 2) 一般安装文件夹
                mInstallConfig_FolderPath = Path.Combine(mRootDll_IsExtLibDll_FolderPath, "InstallConfig");
                // InstallConfig reads this path; whether the file exists is not checked here.
                mInstallConfigJson_FilePath = Path.Combine(mInstallConfig_FolderPath, "InstallConfig.json");
                // The timestamp, down to ten-thousandths of a second, gives each initialization
                // its own log file name beside the assembly.
                mInstallVortexLog_FilePath = Path.Combine(mRootDll_IsExtLibDll_FolderPath, string.Format("_InstallVortex_{0}.log", DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff")));

                // 2) CoreDll
                string CoreDllName = "Core.dll";
                // The four Core.dll paths sit in sibling folders of the product folder; only the
                // paths are built, and nothing is checked or loaded.
                mCoreDll_Autodesk2018_24_FilePath = Path.Combine(mRootProduct_IsVortex_FolderPath, "CoreDll_Autodesk2018_24", CoreDllName);
                mCoreDll_Autodesk2025_FilePath = Path.Combine(mRootProduct_IsVortex_FolderPath, "CoreDll_Autodesk2025", CoreDllName);
                mCoreDll_Gstar2022_23_FilePath = Path.Combine(mRootProduct_IsVortex_FolderPath, "CoreDll_Gstar2022_23", CoreDllName);
                mCoreDll_Gstar2024_FilePath = Path.Combine(mRootProduct_IsVortex_FolderPath, "CoreDll_Gstar2024", CoreDllName);

                // Relative subkey paths with no hive prefix.
                mAutoCAD_KeyPath = @"SOFTWARE\Autodesk\AutoCAD";
                mGstarCAD_KeyPath = @"SOFTWARE\Gstarsoft\GstarCAD";
                mGstarArch_KeyPath = @"SOFTWARE\Gstarsoft\GstarArch";
                mzhCN_KeyName = "zh-CN";
                mzhcn_KeyName = "zh-cn";

                mApplications_KeyName = "Applications";
                mVortex_KeyName = "VORTEX";
                mDescription_ValueName = "DESCRIPTION";
                mLoadCtrls_ValueName = "LOADCTRLS";
                mLoader_ValueName = "LOADER";
                mManaged_ValueName = "MANAGED";

                mUpgrade_FolderPath = Path.Combine(mRootProduct_IsVortex_FolderPath, "Upgrade");
                // This is the only folder the initializer creates; a failure here throws out of
                // the static constructor and leaves the type unusable.
                if (!Directory.Exists(mUpgrade_FolderPath)) { Directory.CreateDirectory(mUpgrade_FolderPath); }

                // These folders are the probe locations for CurrentDomain_AssemblyResolve.
                mTool_FolderPath = Path.Combine(mRootProduct_IsVortex_FolderPath, "Tool");
                mDll3rd_FolderPath = Path.Combine(mTool_FolderPath, "Dll3rd");
                mManaged_FolderPath = Path.Combine(mDll3rd_FolderPath, "Managed");
                mNotManaged_FolderPath = Path.Combine(mDll3rd_FolderPath, "NotManaged");
                mNuGet_FolderPath = Path.Combine(mDll3rd_FolderPath, "NuGet");
                mDotNet_FolderPath = Path.Combine(mNuGet_FolderPath, "DotNetFramework48");

                // 5) 初始化动态链接库
                mLoadDllsSuccess = new List<string>();
                mLoadDllsFail = new List<string>();
            }
        }

        public static void WriteParams2Log()
        {
            // 3) 写参数到日志
            List<string> paramsLog = new List<string>() { string.Format("{0}____ThreadId: {1}", DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff"), Thread.CurrentThread.ManagedThreadId) };
            // The fields listed are InstallConfig's; unlike SetInstallConfig, there is no JObject
            // filter, so the parsed JSON object is logged as its full text.
            System.Reflection.MemberInfo[] members = typeof(InstallConfig).GetMembers();
            for (int i_mem = 0; i_mem < members.Length; i_mem++)
            {
                if (members[i_mem] != null)
                {
                    if (members[i_mem] is System.Reflection.FieldInfo fieldInfo)
                    {
                        string fieldName = fieldInfo.Name;
                        string fieldValue = fieldInfo.GetValue(null)?.ToString();
                        paramsLog.Add(string.Format("    {0}: {1}", fieldName, fieldValue));
                    }
                }
            }
            paramsLog.Add(string.Format("********>> InstallFixedConfig.SetInstallFixedConfig() WriteParams2Log() End <<********"));

            // 4) 写日志到记事本
            Logger.LogOut(paramsLog);
        }

        /// <summary>
        /// Matches the ResolveEventHandler signature. args.Name is the full display name and keys
        /// both lists, so another version or culture of the same DLL counts as a new name.
        /// </summary>
        public static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly assemblyRes = null;

            // 1) 优先确认这一堆动态链接库是否已经加载失败过了
            if (!mLoadDllsFail.Contains(args.Name))
            {
                var assemblyName = new System.Reflection.AssemblyName(args.Name);
                // Only the simple name picks the file: a request such as "Foo, Culture=neutral,
                // PublicKeyToken=null" probes Foo.dll, whatever version was asked for.
                string dllFileName = string.Format("{0}.dll", assemblyName.Name);

                // 2) NuGet文件夹下Dll的路径
                string managed_FilePath = Path.Combine(mManaged_FolderPath, dllFileName);
                string notManaged_FilePath = Path.Combine(mNotManaged_FolderPath, dllFileName);
                string dotNet_FilePath = Path.Combine(mDotNet_FolderPath, dllFileName);

                // The first existing file wins, in Managed, NotManaged, then DotNetFramework48
                // order; an exception from LoadFrom, such as for a file that is not an assembly,
                // is not caught here.
                if (File.Exists(managed_FilePath)) { assemblyRes = Assembly.LoadFrom(managed_FilePath); }
                else if (File.Exists(notManaged_FilePath)) { assemblyRes = Assembly.LoadFrom(notManaged_FilePath); }
                else if (File.Exists(dotNet_FilePath)) { assemblyRes = Assembly.LoadFrom(dotNet_FilePath); }

                // 3) Debug 
                List<string> log = new List<string>() { string.Format("{0}____ThreadId: {1}", DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff"), Thread.CurrentThread.ManagedThreadId) };
                if (assemblyRes != null)
                {
                    // A name already in the success list is still probed and loaded above, but
                    // returns here before adding a duplicate entry or writing a log block.
                    if (mLoadDllsSuccess.Contains(args.Name)) { return assemblyRes; }
                    mLoadDllsSuccess.Add(args.Name);
                    log.Add(string.Format("    mLoadSuccessDlls:"));
                    // Each log block repeats the whole list so far, with the newest name last.
                    log.AddRange(mLoadDllsSuccess);
                    log.Add(string.Format("    ========"));
                    log.Add(string.Format("    Load assembly success:{0}", args.Name));
                    log.Add(string.Format("    assemblyRes.FullName:{0}", assemblyRes.FullName));
                }
                else
                {
                    // Recording the failure makes the check at the top return null for this exact
                    // name from now on, even if the file appears later.
                    mLoadDllsFail.Add(args.Name);
                    log.Add(string.Format("    mLoadFailDlls:"));
                    log.AddRange(mLoadDllsFail);
                    log.Add(string.Format("    ========"));
                    log.Add(string.Format("    Load assembly fail:{0}", args.Name));
                    log.Add(string.Format("managed_FilePath:{0}", managed_FilePath));
                    log.Add(string.Format("notManaged_FilePath:{0}", notManaged_FilePath));
                    log.Add(string.Format("dotNet_FilePath:{0}", dotNet_FilePath));
                }
                log.Add("********>> EncapGlobalFixedConfig.CurrentDomain_AssemblyResolve() <<********");
                Logger.LogOut(log);
            }
            // Null tells the runtime this handler found nothing for the request.
            return assemblyRes;
        }

    }
}
