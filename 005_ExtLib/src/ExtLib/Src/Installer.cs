/*
 * Installs and removes a CAD add-in through the .NET installer pipeline. Before install it ends
 * running processes named gcad and acad. After install it grants the Users group rights on two
 * folders and writes auto-load registry values under each qualifying AutoCAD and Gstar
 * Applications key. After uninstall it deletes a config folder, those values and copied cuix
 * files. The Open methods return Applications keys still open for writing, and the Add and Delete
 * methods each take a key and close it; GetInfoFromApplicationsKeyPath turns a key's full name
 * into the version, the Core.dll path and the cuix folder.
 */
using ExtLib.Src.Log;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Threading;

namespace ExtLib.Src
{
    /// <summary>
    /// RunInstaller(true) lets installer tools such as InstallUtil or a setup custom action find
    /// and create this class, so its constructor and hooks run inside that host process.
    /// </summary>
    [RunInstaller(true)]
    public class Installer : System.Configuration.Install.Installer
    {
        //设计器变量
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// The constructor prepares shared static state before any hook runs: designer container,
        /// fixed config, log listener, assembly resolving, then the per-install config.
        /// </summary>
        public Installer()
        {
            InitializeComponent();

            // Runs before any InstallFixedConfig field is read below, including the log file path
            // and the values written to the log.
            InstallFixedConfig.SetInstallFixedConfig();

            // The listener must exist before WriteParams2Log and any later Logger.LogOut call, or
            // those lines would have nowhere to go.
            Logger.InitTraceListener(InstallFixedConfig.mInstallVortexLog_FilePath);
            // Hooked in the constructor so that assembly loads during any later install step can
            // be resolved through InstallFixedConfig.
            AppDomain.CurrentDomain.AssemblyResolve += InstallFixedConfig.CurrentDomain_AssemblyResolve;

            InstallFixedConfig.WriteParams2Log();
            // InstallConfig is set last; the minimum version numbers, cuix file names and folder
            // suffixes used by the registry and copy steps come from it.
            InstallConfig.SetInstallConfig();
        }

        /// <summary>
        /// Only forwards to the base class. base.Install raises OnBeforeInstall, runs child
        /// installers and then OnAfterInstall, so the real work lives in those overrides.
        /// </summary>
        public override void Install(IDictionary savedState)
        {
            base.Install(savedState);

        }

        protected override void OnBeforeInstall(IDictionary savedState)
        {
            // Lines are gathered in a list and written in one LogOut call at the end, the same
            // pattern every method here follows.
            List<string> output2LogStr = new List<string>()
            {
                string.Format(">>>>========>>>> Installer.OnBeforeInstall() Start <<<<========<<<<"),
                string.Format("{0}____ThreadId: {1}", DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff"), Thread.CurrentThread.ManagedThreadId),
            };

            base.OnBeforeInstall(savedState);

            // gcad is ended first, then acad; GetProcessesByName matches the name without the .exe
            // extension.
            KillProcess_ByName("gcad", ref output2LogStr);
            KillProcess_ByName("acad", ref output2LogStr);

            Logger.LogOut(output2LogStr);
        }

        /// <summary>
        /// Ends every process whose name matches processName and appends one log line per process
        /// to the caller's list. No exception is caught, so a failing Kill propagates out of
        /// OnBeforeInstall and stops the rest of that hook, including its LogOut call.
        /// </summary>
        public static void KillProcess_ByName(string processName, ref List<string> output2LogStr)
        {
            Process[] procs = Process.GetProcessesByName(processName);
            // An empty array means no process has that name; nothing is killed or logged.
            if (procs.Length > 0)
            {
                foreach (Process proc in procs)
                {
                    // The line is added before Kill, so it records the attempt even if Kill then
                    // throws.
                    output2LogStr.Add(string.Format("    Killed ProcessName:{0}", proc.ProcessName));
                    proc.Kill();
                }
            }
        }

        protected override void OnAfterInstall(IDictionary savedState)
        {
            // targetDir is read from the installer context parameters. When it is not passed, it
            // is null and every folder and registry step is skipped; only the base call and the
            // end log line still run.
            string targetDir = Context.Parameters["targetDir"];

            if (targetDir != null)
            {
                string targetParentDir = targetDir.Substring(0, targetDir.LastIndexOf("/") - 1);

                List<string> output2LogStr = new List<string>()
                {
                    string.Format(">>>>========>>>> Installer.OnAfterInstall() Start <<<<========<<<<"),
                    string.Format("{0}____ThreadId: {1}", DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff"), Thread.CurrentThread.ManagedThreadId),
                    string.Format("    targetDir: {0}", targetDir),
                    string.Format("    targetDirSub: {0}", targetParentDir),
                    string.Format("    InstallFixedConfig.mRootDll_IsExtLibDll_FolderPath: {0}", InstallFixedConfig.mRootDll_IsExtLibDll_FolderPath),
                };
                Logger.LogOut(output2LogStr);


                // The same method is used for both folders; it picks Modify for the upgrade folder
                // and ReadAndExecute for anything else by comparing the path.
                AddSecurityControl2Folder(targetParentDir);
                AddSecurityControl2Folder(InstallFixedConfig.mUpgrade_FolderPath);


                //Autodesk
                List<RegistryKey> allApplicationsKey_Autodesk = OpenAllApplicationsKey_Autodesk();

                //Gstar
                List<RegistryKey> allApplicationsKey_GstarCAD = OpenAllApplicationsKey_Gstar(InstallTypeEnum.GstarCAD);
                // Each Open call returns its own keys, so the AutoCAD, GstarCAD and GstarArch
                // lists never share a key object.
                List<RegistryKey> allApplicationsKey_GstarArch = OpenAllApplicationsKey_Gstar(InstallTypeEnum.GstarArch);


                // The Add calls close each key they write to, so these lists must not be used
                // again after this point.
                AddRegKey_Other_Autodesk(allApplicationsKey_Autodesk);

                AddRegKey_CopyCuix_Gstar(allApplicationsKey_GstarCAD);
                AddRegKey_CopyCuix_Gstar(allApplicationsKey_GstarArch);
            }

            // base.OnAfterInstall runs whether or not targetDir was present, and the end marker is
            // logged after it.
            base.OnAfterInstall(savedState);
            Logger.LogOut(string.Format(">>>>========>>>> Installer.OnAfterInstall() End <<<<========<<<<"));
        }

        /// <summary>
        /// Adds one Allow rule for the local Users group to the folder's ACL. The rule is inherited
        /// by subfolders and files, as ContainerInherit plus ObjectInherit with no propagation
        /// limit. The method returns true only when the rule was merged and written back. Every
        /// other path logs a reason and returns false.
        /// </summary>
        public bool AddSecurityControl2Folder(string folderPath)
        {
            List<string> output2LogStr = new List<string>()
            {
                string.Format("********>> Installer.AddSecurityControl2Folder() Start <<********"),
                string.Format("{0}____ThreadId: {1}", DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff"), Thread.CurrentThread.ManagedThreadId),

                string.Format("folderPath:{0}", folderPath),
            };

            // 设置文件夹路径
            DirectoryInfo dirInfo = new DirectoryInfo(folderPath);

            // 创建权限规则（升级文件夹可修改，其余只读和执行），适用于所有文件和子文件夹
            InheritanceFlags inheritanceFlags = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;
            // With the upgrade folder, Users get Modify so they can change files there; for any
            // other path they get only ReadAndExecute. The comparison is an exact, case-sensitive
            // string match, so a differently written path for the same folder gets ReadAndExecute.
            FileSystemAccessRule fileSystemAccessRule = new FileSystemAccessRule(
                "Users",                                // 用户组 "Users"
                folderPath == InstallFixedConfig.mUpgrade_FolderPath ? FileSystemRights.Modify : FileSystemRights.ReadAndExecute, // 权限
                inheritanceFlags,                        // 文件和子文件夹继承权限
                PropagationFlags.None,                   // 传播标志
                AccessControlType.Allow                 // 允许
            );

            try
            {
                // 获取现有权限
                bool isAccessRuleModified = false;
                // AccessControlSections.All includes the audit part of the descriptor. Reading
                // that part needs SeSecurityPrivilege, which is why PrivilegeNotHeldException is
                // caught first below.
                DirectorySecurity directorySecurity = dirInfo.GetAccessControl(AccessControlSections.All); // 包括所有权限信息

                // 添加或修改访问规则
                directorySecurity.ModifyAccessRule(
                    AccessControlModification.Add,      // 添加规则
                    fileSystemAccessRule,               // 访问规则
                    out isAccessRuleModified           // 输出是否修改成功
                );

                // ModifyAccessRule with Add merges the rule into existing ones. Its out flag is
                // false when the merge did not take place, and then nothing is written to the
                // folder.
                if (isAccessRuleModified)
                {
                    // 应用修改过的权限设置
                    dirInfo.SetAccessControl(directorySecurity);
                    // The success path returns before LogOut, so the folder path and header lines
                    // gathered above are not written to the log.
                    return true;
                }
                else
                {
                    output2LogStr.Add(string.Format("权限修改失败"));
                }
            }
            catch (PrivilegeNotHeldException ex)
            {
                // The catches go from the most specific exception to Exception. Each appends a
                // message and falls through to the shared LogOut and false, so no exception leaves
                // this method.
                output2LogStr.Add(string.Format("当前进程缺少 SeSecurityPrivilege 权限，请在本地安全策略中手动赋权！\n{0}", ex.Message));
            }
            catch (UnauthorizedAccessException ex)
            {
                output2LogStr.Add(string.Format("权限不足，请以管理员身份运行！\n{0}", ex.Message));
            }
            catch (IOException ex)
            {
                output2LogStr.Add(string.Format("目录不存在，请检查路径是否正确：\n{0}", ex.Message));
            }
            catch (Exception ex)
            {
                output2LogStr.Add(string.Format("发生未知错误：\n{0}", ex.Message));
            }

            Logger.LogOut(output2LogStr);

            return false;
        }

        /// <summary>
        /// Mirrors OnAfterInstall: it needs targetDir, removes the install config folder, then
        /// deletes the registry values and cuix files found under the same AutoCAD and Gstar keys.
        /// It does not reverse the folder permissions.
        /// </summary>
        protected override void OnAfterUninstall(IDictionary savedState)
        {
            string targetDir = Context.Parameters["targetDir"];

            if (targetDir != null)
            {
                string targetParentDir = targetDir.Substring(0, targetDir.LastIndexOf("/") - 1);

                List<string> output2LogStr = new List<string>()
                {
                    string.Format(">>>>========>>>> Installer.OnAfterUninstall() Start <<<<========<<<<"),
                    string.Format("{0}____ThreadId: {1}", DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff"), Thread.CurrentThread.ManagedThreadId),
                    string.Format("    targetDir: {0}", targetDir),
                    string.Format("    targetDirSub: {0}", targetParentDir),
                    string.Format("    InstallFixedConfig.mRootDll_IsExtLibDll_FolderPath: {0}", InstallFixedConfig.mRootDll_IsExtLibDll_FolderPath),
                };
                Logger.LogOut(output2LogStr);

                // The recursive delete removes the folder with all its contents; exceptions from
                // it are not caught and would stop the registry cleanup that follows.
                if (Directory.Exists(InstallFixedConfig.mInstallConfig_FolderPath))
                {
                    Directory.Delete(InstallFixedConfig.mInstallConfig_FolderPath, true);
                }


                //Autodesk
                List<RegistryKey> allApplicationsKey_Autodesk = OpenAllApplicationsKey_Autodesk();


                //Gstar
                List<RegistryKey> allApplicationsKey_GstarCAD = OpenAllApplicationsKey_Gstar(InstallTypeEnum.GstarCAD);
                // The Gstar keys are found the same way as at install, so only keys that still
                // pass the version filter are cleaned.
                List<RegistryKey> allApplicationsKey_GstarArch = OpenAllApplicationsKey_Gstar(InstallTypeEnum.GstarArch);


                // Each Delete call closes the keys it receives, like the Add calls at install.
                DeleteRegKey_Other_Autodesk(allApplicationsKey_Autodesk);

                DeleteRegKey_RemoveCuix_Gstar(allApplicationsKey_GstarCAD);
                DeleteRegKey_RemoveCuix_Gstar(allApplicationsKey_GstarArch);
            }

            // Like install, the base hook and the end marker run even when targetDir is missing.
            base.OnAfterUninstall(savedState);
            Logger.LogOut(string.Format(">>>>========>>>> Installer.OnAfterUninstall() End <<<<========<<<<"));
        }

        /// <summary>
        /// Walks the AutoCAD tree in the 64-bit HKLM view. It goes through R version keys, then
        /// product keys, then the Applications key below each one. It returns every Applications
        /// key it found, opened for writing and still open. Intermediate keys are closed as the
        /// walk goes; Applications keys are never created here, so a product without one is
        /// skipped.
        /// </summary>
        private List<RegistryKey> OpenAllApplicationsKey_Autodesk()
        {
            List<string> output2LogStr = new List<string>()
            {
                string.Format("********>> Installer.OpenAllApplicationsKey_Autodesk() Start <<********"),
                string.Format("{0}____ThreadId: {1}", DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff"), Thread.CurrentThread.ManagedThreadId),
            };

            List<RegistryKey> result = new List<RegistryKey>();

            RegistryKey app = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            if (app != null)
            {
                //首先说一下64位系统注册表
                //AutoCAD在64位Win10系统中的注册表项在下面两项都有，但起作用的是HKEY_LOCAL_MACHINE\SOFTWARE\Autodesk\AutoCAD\
                //HKEY_LOCAL_MACHINE\SOFTWARE\\Autodesk\AutoCAD
                //HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Autodesk\AutoCAD
                RegistryKey autoCAD_KeyPath = app.OpenSubKey(InstallFixedConfig.mAutoCAD_KeyPath, true);
                if (autoCAD_KeyPath != null)
                {
                    string[] subKeyNames_R = autoCAD_KeyPath.GetSubKeyNames();
                    foreach (string subKeyName_R in subKeyNames_R)
                    {
                        if (subKeyName_R != null && subKeyName_R.StartsWith("R", StringComparison.OrdinalIgnoreCase))
                        {
                            // The text after "R" is parsed as a double, so R24.1 gives 24.1; with
                            // a minimum of "24" it passes and R23.1 does not. A name like "Recent"
                            // with no number after R would throw a FormatException that nothing
                            // here catches.
                            double verNum_Value = double.Parse(subKeyName_R.Substring(1));
                            double verNum_Min = double.Parse(InstallConfig.mInstallAutodesk_MinVerNum);
                            if (verNum_Value >= verNum_Min)
                            {
                                RegistryKey subKey_R = autoCAD_KeyPath.OpenSubKey(subKeyName_R, true);
                                if (subKey_R != null)
                                {
                                    string[] subKeyNames_ACAD = subKey_R.GetSubKeyNames();
                                    foreach (string subKeyName_ACAD in subKeyNames_ACAD)
                                    {
                                        // Only product keys starting with "ACAD-" and containing a
                                        // colon are used; other subkeys under the version key are
                                        // ignored.
                                        if (subKeyName_ACAD != null && subKeyName_ACAD.StartsWith("ACAD-", StringComparison.OrdinalIgnoreCase) && subKeyName_ACAD.Contains(":"))
                                        {
                                            RegistryKey acadKey = subKey_R.OpenSubKey(subKeyName_ACAD, true);
                                            if (acadKey != null)
                                            {
                                                RegistryKey applicationsKey = acadKey.OpenSubKey(InstallFixedConfig.mApplications_KeyName, true);
                                                if (applicationsKey != null)
                                                {
                                                    // The key stays open in the result; its owner from
                                                    // here on is the Add or Delete method that receives
                                                    // it.
                                                    result.Add(applicationsKey);

                                                    output2LogStr.Add(string.Format("    {0}", applicationsKey.Name));
                                                }
                                                // Closing the parent does not invalidate the child
                                                // handle already added to the result.
                                                acadKey.Close();
                                            }
                                        }
                                    }
                                    subKey_R.Close();
                                }
                            }
                        }
                    }
                    autoCAD_KeyPath.Close();
                }
                app.Close();
            }

            output2LogStr.Add(string.Format("********>> Installer.OpenAllApplicationsKey_Autodesk() End <<********"));
            Logger.LogOut(output2LogStr);

            return result;
        }

        /// <summary>
        /// Registers Core.dll under each Autodesk Applications key. From the tuple only
        /// coreDll_FilePath is used; the version string and cuix folder are not needed for AutoCAD.
        /// </summary>
        private void AddRegKey_Other_Autodesk(List<RegistryKey> allApplicationsKey)
        {
            List<string> output2LogStr = new List<string>()
            {
                string.Format("********>> Installer.AddRegKey_Other_Autodesk() Start <<********"),
                string.Format("{0}____ThreadId: {1}", DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff"), Thread.CurrentThread.ManagedThreadId),
            };

            for (int i = 0; i < allApplicationsKey.Count; i++)
            {
                RegistryKey app = allApplicationsKey[i];
                if (app != null)
                {
                    (string verStr, string coreDll_FilePath, string tarVortexCuix_FolderPath) = GetInfoFromApplicationsKeyPath(app.Name);

                    AddRegKey_Autodesk(app, coreDll_FilePath, ref output2LogStr);
                }
            }

            output2LogStr.Add(string.Format("********>> Installer.AddRegKey_Other_Autodesk() End <<********"));
            Logger.LogOut(output2LogStr);
        }

        /// <summary>
        /// Removes the auto-load entry from each Autodesk Applications key; no path information is
        /// needed, since only fixed value names are deleted.
        /// </summary>
        private void DeleteRegKey_Other_Autodesk(List<RegistryKey> allApplicationsKey)
        {
            List<string> output2LogStr = new List<string>()
            {
                string.Format("********>> Installer.DeleteRegKey_Other_Autodesk() Start <<********"),
                string.Format("{0}____ThreadId: {1}", DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff"), Thread.CurrentThread.ManagedThreadId),
            };

            for (int i = 0; i < allApplicationsKey.Count; i++)
            {
                RegistryKey app = allApplicationsKey[i];
                if (app != null)
                {
                    DeleteRegKey_Autodesk(app, ref output2LogStr);
                }
            }

            output2LogStr.Add(string.Format("********>> Installer.DeleteRegKey_Other_Autodesk() End <<********"));
            Logger.LogOut(output2LogStr);
        }

        /// <summary>
        /// Opens the add-in subkey under applicationsKey, creating it when missing, and sets four
        /// values: Description, LoadCtrls 2, Loader as the Core.dll path, and Managed 1. When
        /// coreDll_FilePath is empty, because the version matched no known range, nothing is
        /// written. Existing values are overwritten.
        /// </summary>
        private void AddRegKey_Autodesk(RegistryKey applicationsKey, string coreDll_FilePath, ref List<string> output2LogStr)
        {
            output2LogStr.Add(string.Format("    Installer.AddRegKey_Autodesk() Start"));
            output2LogStr.Add(string.Format("        coreDll_FilePath: {0}", coreDll_FilePath));
            output2LogStr.Add(string.Format("        applicationsKey.Name: {0}", applicationsKey.Name));

            if (applicationsKey != null && coreDll_FilePath != "")
            {
                RegistryKey vortexKey = applicationsKey.OpenSubKey(InstallFixedConfig.mVortex_KeyName, true);
                if (vortexKey == null)
                {
                    vortexKey = applicationsKey.CreateSubKey(InstallFixedConfig.mVortex_KeyName, true);
                }
                if (vortexKey != null)
                {
                    string descriptionValue = "Auto load Core.dll";

                    // The old values are read only to choose between a "SetValue" and an
                    // "UpdateValue" log line; they do not change what is written.
                    object descriptionValue0 = vortexKey.GetValue(InstallFixedConfig.mDescription_ValueName);
                    object loadCtrlsValue0 = vortexKey.GetValue(InstallFixedConfig.mLoadCtrls_ValueName);
                    object loaderValue0 = vortexKey.GetValue(InstallFixedConfig.mLoader_ValueName);
                    object managedValue0 = vortexKey.GetValue(InstallFixedConfig.mManaged_ValueName);

                    if (descriptionValue0 == null)
                    {
                        output2LogStr.Add(string.Format("        SetValue {0} to: {1}", InstallFixedConfig.mDescription_ValueName, descriptionValue));
                    }
                    else
                    {
                        output2LogStr.Add(string.Format("        UpdateValue {0} from old: {1} to new: {2}", InstallFixedConfig.mDescription_ValueName, descriptionValue0.ToString(), descriptionValue));
                    }
                    if (loadCtrlsValue0 == null)
                    {
                        output2LogStr.Add(string.Format("        SetValue {0} to: {1}", InstallFixedConfig.mLoadCtrls_ValueName, 2));
                    }
                    else
                    {
                        output2LogStr.Add(string.Format("        UpdateValue {0} from old: {1} to new: {2}", InstallFixedConfig.mLoadCtrls_ValueName, loadCtrlsValue0.ToString(), 2));
                    }
                    if (loaderValue0 == null)
                    {
                        output2LogStr.Add(string.Format("        SetValue {0} to: {1}", InstallFixedConfig.mLoader_ValueName, coreDll_FilePath));
                    }
                    else
                    {
                        output2LogStr.Add(string.Format("        UpdateValue {0} from old: {1} to new: {2}", InstallFixedConfig.mLoader_ValueName, loaderValue0.ToString(), coreDll_FilePath));
                    }
                    if (managedValue0 == null)
                    {
                        output2LogStr.Add(string.Format("        SetValue {0} to: {1}", InstallFixedConfig.mManaged_ValueName, 1));
                    }
                    else
                    {
                        output2LogStr.Add(string.Format("        UpdateValue {0} from old: {1} to new: {2}", InstallFixedConfig.mManaged_ValueName, managedValue0.ToString(), 1));
                    }

                    // All four writes happen after logging, so a failing SetValue leaves the log
                    // list describing writes that were not all made.
                    vortexKey.SetValue(InstallFixedConfig.mDescription_ValueName, descriptionValue, RegistryValueKind.String);
                    vortexKey.SetValue(InstallFixedConfig.mLoadCtrls_ValueName, 2, RegistryValueKind.DWord);//表示会自己加载
                    vortexKey.SetValue(InstallFixedConfig.mLoader_ValueName, coreDll_FilePath, RegistryValueKind.String);
                    vortexKey.SetValue(InstallFixedConfig.mManaged_ValueName, 1, RegistryValueKind.DWord);//表示不是非托管

                    vortexKey.Close();
                }
                // The caller's Applications key is closed here, so the same RegistryKey object
                // cannot be used for any further work.
                applicationsKey.Close();
            }

            output2LogStr.Add(string.Format("    Installer.AddRegKey_Autodesk() End"));
        }

        /// <summary>
        /// Removes the four values this installer writes, then the add-in subkey itself. When that
        /// subkey does not exist, nothing is changed but the Applications key is still closed.
        /// </summary>
        private void DeleteRegKey_Autodesk(RegistryKey applicationsKey, ref List<string> output2LogStr)
        {
            output2LogStr.Add(string.Format("    Installer.DeleteRegKey_Autodesk() Start"));
            output2LogStr.Add(string.Format("        applicationsKey.Name: {0}", applicationsKey.Name));

            if (applicationsKey != null)
            {
                RegistryKey vortexKey = applicationsKey.OpenSubKey(InstallFixedConfig.mVortex_KeyName, true);
                if (vortexKey != null)
                {
                    object descriptionValue0 = vortexKey.GetValue(InstallFixedConfig.mDescription_ValueName);
                    object loadCtrlsValue0 = vortexKey.GetValue(InstallFixedConfig.mLoadCtrls_ValueName);
                    object loaderValue0 = vortexKey.GetValue(InstallFixedConfig.mLoader_ValueName);
                    object managedValue0 = vortexKey.GetValue(InstallFixedConfig.mManaged_ValueName);

                    // RegistryKey.DeleteValue without the throw flag throws when the value is
                    // missing, so each value is deleted only after it was found.
                    if (descriptionValue0 != null)
                    {
                        vortexKey.DeleteValue(InstallFixedConfig.mDescription_ValueName);
                        output2LogStr.Add(string.Format("        DeleteValue {0}", InstallFixedConfig.mDescription_ValueName));
                    }
                    if (loadCtrlsValue0 != null)
                    {
                        vortexKey.DeleteValue(InstallFixedConfig.mLoadCtrls_ValueName);
                        output2LogStr.Add(string.Format("        DeleteValue {0}", InstallFixedConfig.mLoadCtrls_ValueName));
                    }
                    if (loaderValue0 != null)
                    {
                        vortexKey.DeleteValue(InstallFixedConfig.mLoader_ValueName);
                        output2LogStr.Add(string.Format("        DeleteValue {0}", InstallFixedConfig.mLoader_ValueName));
                    }
                    if (managedValue0 != null)
                    {
                        vortexKey.DeleteValue(InstallFixedConfig.mManaged_ValueName);
                        output2LogStr.Add(string.Format("        DeleteValue {0}", InstallFixedConfig.mManaged_ValueName));
                    }

                    vortexKey.Close();

                    // DeleteSubKey also removes any other values left in the subkey, but throws
                    // when the subkey has child keys of its own.
                    applicationsKey.DeleteSubKey(InstallFixedConfig.mVortex_KeyName);
                }
                applicationsKey.Close();
            }

            output2LogStr.Add(string.Format("    Installer.DeleteRegKey_Autodesk() End"));
        }

        /// <summary>
        /// Finds the Gstar Applications keys for one product. Step one scans HKEY_USERS for the
        /// first user hive whose product path has at least one R version key. Step two visits each
        /// R key at or above the minimum version, opens its language key and opens or creates the
        /// Applications key under it. Matching keys are returned open for writing. An enum value
        /// other than the two handled leaves the path empty, and the result is an empty list.
        /// </summary>
        private List<RegistryKey> OpenAllApplicationsKey_Gstar(InstallTypeEnum installTypeEnum)
        {
            string gstarKeyPath = "";
            string zhCN_KeyName = "";
            if (installTypeEnum == InstallTypeEnum.GstarCAD)
            {
                gstarKeyPath = InstallFixedConfig.mGstarCAD_KeyPath;
                zhCN_KeyName = InstallFixedConfig.mzhCN_KeyName;
            }
            else if (installTypeEnum == InstallTypeEnum.GstarArch)
            {
                gstarKeyPath = InstallFixedConfig.mGstarArch_KeyPath;
                // GstarCAD and GstarArch use separate language key names from InstallFixedConfig;
                // both are selected together with the product path here.
                zhCN_KeyName = InstallFixedConfig.mzhcn_KeyName;
            }

            List<string> output2LogStr = new List<string>()
            {
                string.Format("********>> Installer.OpenApplicationsKey_Gstar() Start <<********"),
                string.Format("{0}____ThreadId: {1}", DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff"), Thread.CurrentThread.ManagedThreadId),
                string.Format("    installTypeEnum: {0}", installTypeEnum),
                string.Format("    gstarKeyPath: {0}", gstarKeyPath),
                string.Format("    zhcnKeyName: {0}", zhCN_KeyName),
            };

            //遍历操作（step①）
            RegistryKey targetKey_gstarKeyPath = null;
            if (gstarKeyPath != "")
            {
                // HKEY_USERS holds the loaded user hives; the 64-bit view is used as for AutoCAD.
                RegistryKey userKey = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView.Registry64);
                if (userKey != null)
                {
                    string[] subKeyNames_S = userKey.GetSubKeyNames();
                    foreach (string subKeyName_S in subKeyNames_S)
                    {
                        // Only names starting with "S" are visited, which keeps
                        // security-identifier hives such as S-1-5-... and skips entries like
                        // .DEFAULT.
                        if (subKeyName_S != null && subKeyName_S.StartsWith("S", StringComparison.OrdinalIgnoreCase))
                        {
                            RegistryKey subKey_S = userKey.OpenSubKey(subKeyName_S, true);
                            if (subKey_S != null)
                            {
                                RegistryKey tempKey_gstarKeyPath = subKey_S.OpenSubKey(gstarKeyPath, true);
                                // The user hive key is closed right after opening the product path
                                // under it; the product key handle stays usable.
                                subKey_S.Close();
                                if (tempKey_gstarKeyPath != null)
                                {
                                    bool isExistVersionKey = false;
                                    string[] subKeyNames_R = tempKey_gstarKeyPath.GetSubKeyNames();
                                    foreach (string subKeyName_R in subKeyNames_R)
                                    {
                                        if (subKeyName_R != null && subKeyName_R.StartsWith("R", StringComparison.OrdinalIgnoreCase))
                                        {
                                            isExistVersionKey = true;
                                            break;
                                        }
                                    }

                                    // The first hive that has an R key wins and the loop stops, so
                                    // when several users have the product installed only one
                                    // user's keys are handled.
                                    if (isExistVersionKey)
                                    {
                                        targetKey_gstarKeyPath = tempKey_gstarKeyPath;
                                        break;
                                    }
                                    // A product key with no R subkey is closed and the search goes
                                    // on to the next hive.
                                    tempKey_gstarKeyPath.Close();
                                }
                            }
                        }
                    }
                    userKey.Close();
                }
            }

            //遍历操作（step②）以及重构操作（step②）
            List<RegistryKey> result = new List<RegistryKey>();
            if (targetKey_gstarKeyPath != null && zhCN_KeyName != "")
            {
                string[] subKeyNames_R = targetKey_gstarKeyPath.GetSubKeyNames();
                foreach (string subKeyName_R in subKeyNames_R)
                {
                    if (subKeyName_R != null && subKeyName_R.StartsWith("R", StringComparison.OrdinalIgnoreCase))
                    {
                        // Gstar versions are parsed as integers, so R24 gives 24; a key such as
                        // R24.1 would throw a FormatException here.
                        int verNum_Value = int.Parse(subKeyName_R.Substring(1));
                        int verNum_Min = int.Parse(InstallConfig.mInstallGstar_MinVerNum);
                        // For example, with a minimum of "22", R21 is skipped while R22 and R24 go
                        // on to the language key.
                        if (verNum_Value < verNum_Min)//注意：这里是< mInstallGstar_MinVerNum
                            continue;

                        RegistryKey subKey_R = targetKey_gstarKeyPath.OpenSubKey(subKeyName_R, true);
                        if (subKey_R != null)
                        {
                            RegistryKey curKey_zhCN = subKey_R.OpenSubKey(zhCN_KeyName, true);
                            if (curKey_zhCN != null)
                            {
                                RegistryKey optKey_Applications = curKey_zhCN.OpenSubKey(InstallFixedConfig.mApplications_KeyName, true);
                                if (optKey_Applications == null)
                                {
                                    // Unlike the AutoCAD walk, a missing Applications key is
                                    // created here, so every qualifying version with a language
                                    // key gets one.
                                    optKey_Applications = curKey_zhCN.CreateSubKey(InstallFixedConfig.mApplications_KeyName, true);
                                }

                                if (optKey_Applications != null)
                                {
                                    result.Add(optKey_Applications);
                                    output2LogStr.Add(string.Format("    {0}", optKey_Applications.Name));
                                }
                                curKey_zhCN.Close();
                            }
                            subKey_R.Close();
                        }
                    }
                }
                // The product key found in step one is closed only in this branch; when the
                // language key name is empty it is not reached.
                targetKey_gstarKeyPath.Close();
            }

            output2LogStr.Add(string.Format("********>> Installer.OpenApplicationsKey_Gstar() End <<********"));
            Logger.LogOut(output2LogStr);

            return result;
        }

        /// <summary>
        /// For each Gstar Applications key it writes the loader values and then copies the Chinese
        /// and English cuix files into that version's support folder.
        /// GetInfoFromApplicationsKeyPath is called on the key name before AddRegKey_Gstar closes
        /// the key.
        /// </summary>
        private void AddRegKey_CopyCuix_Gstar(List<RegistryKey> allApplicationsKey)
        {
            List<string> output2LogStr = new List<string>()
            {
                string.Format("********>> Installer.AddRegKey_CopyCuix_Gstar() Start <<********"),
                string.Format("{0}____ThreadId: {1}", DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff"), Thread.CurrentThread.ManagedThreadId),
            };

            for (int i = 0; i < allApplicationsKey.Count; i++)
            {
                RegistryKey app = allApplicationsKey[i];
                if (app != null)
                {
                    (string verStr, string coreDll_FilePath, string tarVortexCuix_FolderPath) = GetInfoFromApplicationsKeyPath(app.Name);

                    AddRegKey_Gstar(app, coreDll_FilePath, ref output2LogStr);


                    //复制cuix
                    if (tarVortexCuix_FolderPath != "")
                    {
                        string tarVortexZhchsCuix_FilePath = Path.Combine(tarVortexCuix_FolderPath, InstallConfig.mVortexZhchsCuix_FileName);
                        string tarVortexEnusCuix_FilePath = Path.Combine(tarVortexCuix_FolderPath, InstallConfig.mVortexEnusCuix_FileName);

                        output2LogStr.Add(string.Format("    tarVortexZhchsCuix_FilePath: {0}", tarVortexZhchsCuix_FilePath));
                        output2LogStr.Add(string.Format("    tarVortexEnusCuix_FilePath: {0}", tarVortexEnusCuix_FilePath));

                        // A copy happens only when the source exists, the target folder exists and
                        // the target file does not, so an existing cuix is never overwritten; a
                        // missing folder is not created.
                        if (File.Exists(InstallConfig.mOriVortexZhchsCuix_FilePath) && Directory.Exists(tarVortexCuix_FolderPath) && !File.Exists(tarVortexZhchsCuix_FilePath))
                        {
                            File.Copy(InstallConfig.mOriVortexZhchsCuix_FilePath, tarVortexZhchsCuix_FilePath);
                        }
                        if (File.Exists(InstallConfig.mOriVortexEnusCuix_FilePath) && Directory.Exists(tarVortexCuix_FolderPath) && !File.Exists(tarVortexEnusCuix_FilePath))
                        {
                            File.Copy(InstallConfig.mOriVortexEnusCuix_FilePath, tarVortexEnusCuix_FilePath);
                        }
                    }
                }
            }

            output2LogStr.Add(string.Format("********>> Installer.AddRegKey_CopyCuix_Gstar() End <<********"));
            Logger.LogOut(output2LogStr);
        }

        /// <summary>
        /// For each Gstar Applications key it removes the loader values and then deletes both cuix
        /// files from the version's support folder. The paths are built the same way as at install.
        /// </summary>
        private void DeleteRegKey_RemoveCuix_Gstar(List<RegistryKey> allApplicationsKey)
        {
            List<string> output2LogStr = new List<string>()
            {
                string.Format("********>> Installer.DeleteRegKey_RemoveCuix_Gstar() Start <<********"),
                string.Format("{0}____ThreadId: {1}", DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff"), Thread.CurrentThread.ManagedThreadId),
            };

            for (int i = 0; i < allApplicationsKey.Count; i++)
            {
                RegistryKey app = allApplicationsKey[i];
                if (app != null)
                {
                    (string verStr, string coreDll_FilePath, string tarVortexCuix_FolderPath) = GetInfoFromApplicationsKeyPath(app.Name);

                    DeleteRegKey_Gstar(app, ref output2LogStr);


                    //删除cuix
                    if (tarVortexCuix_FolderPath != "")
                    {
                        string tarVortexZhchsCuix_FilePath = Path.Combine(tarVortexCuix_FolderPath, InstallConfig.mVortexZhchsCuix_FileName);
                        string tarVortexEnusCuix_FilePath = Path.Combine(tarVortexCuix_FolderPath, InstallConfig.mVortexEnusCuix_FileName);

                        output2LogStr.Add(string.Format("    tarVortexZhchsCuix_FilePath: {0}", tarVortexZhchsCuix_FilePath));
                        output2LogStr.Add(string.Format("    tarVortexEnusCuix_FilePath: {0}", tarVortexEnusCuix_FilePath));

                        // The files are deleted whenever they exist, whether or not this installer
                        // copied them.
                        if (File.Exists(tarVortexZhchsCuix_FilePath))
                        {
                            File.Delete(tarVortexZhchsCuix_FilePath);
                        }
                        if (File.Exists(tarVortexEnusCuix_FilePath))
                        {
                            File.Delete(tarVortexEnusCuix_FilePath);
                        }
                    }
                }
            }

            output2LogStr.Add(string.Format("********>> Installer.DeleteRegKey_RemoveCuix_Gstar() End <<********"));
            Logger.LogOut(output2LogStr);
        }

        /// <summary>
        /// Gstar variant of the Autodesk writer: only the Loader path and Managed 1 are set, with
        /// no Description or LoadCtrls. An empty coreDll_FilePath, for versions other than R22 to
        /// R24, skips all writes.
        /// </summary>
        private void AddRegKey_Gstar(RegistryKey applicationsKey, string coreDll_FilePath, ref List<string> output2LogStr)
        {
            output2LogStr.Add(string.Format("    Installer.AddRegKey_Gstar() Start"));
            output2LogStr.Add(string.Format("        applicationsKey.Name: {0}", applicationsKey.Name));
            output2LogStr.Add(string.Format("        coreDll_FilePath: {0}", coreDll_FilePath));

            if (applicationsKey != null && coreDll_FilePath != "")
            {
                RegistryKey vortexKey = applicationsKey.OpenSubKey(InstallFixedConfig.mVortex_KeyName, true);
                if (vortexKey == null)
                {
                    vortexKey = applicationsKey.CreateSubKey(InstallFixedConfig.mVortex_KeyName, true);//注意，GstarCAD这里一定要创建
                }
                if (vortexKey != null)
                {
                    object loaderValue0 = vortexKey.GetValue(InstallFixedConfig.mLoader_ValueName);
                    object managedValue0 = vortexKey.GetValue(InstallFixedConfig.mManaged_ValueName);

                    if (loaderValue0 == null)
                    {
                        output2LogStr.Add(string.Format("        SetValue {0} to: {1}", InstallFixedConfig.mLoader_ValueName, coreDll_FilePath));
                    }
                    else
                    {
                        output2LogStr.Add(string.Format("        UpdateValue {0} from old: {1} to new: {2}", InstallFixedConfig.mLoader_ValueName, loaderValue0.ToString(), coreDll_FilePath));
                    }
                    if (managedValue0 == null)
                    {
                        output2LogStr.Add(string.Format("        SetValue {0} to: {1}", InstallFixedConfig.mManaged_ValueName, 1));
                    }
                    else
                    {
                        output2LogStr.Add(string.Format("        UpdateValue {0} from old: {1} to new: {2}", InstallFixedConfig.mManaged_ValueName, managedValue0.ToString(), 1));
                    }

                    vortexKey.SetValue(InstallFixedConfig.mLoader_ValueName, coreDll_FilePath, RegistryValueKind.String);
                    vortexKey.SetValue(InstallFixedConfig.mManaged_ValueName, 1, RegistryValueKind.DWord);//表示不是非托管

                    vortexKey.Close();
                }
                applicationsKey.Close();
            }

            output2LogStr.Add(string.Format("    Installer.AddRegKey_Gstar() End"));
        }

        /// <summary>
        /// Deletes the Loader and Managed values, each only if present, then the add-in subkey
        /// itself, and closes the caller's key. The same DeleteSubKey rule about child keys applies
        /// as in the Autodesk variant.
        /// </summary>
        private void DeleteRegKey_Gstar(RegistryKey applicationsKey, ref List<string> output2LogStr)
        {
            output2LogStr.Add(string.Format("    Installer.DeleteRegKey_Gstar() Start"));
            output2LogStr.Add(string.Format("        applicationsKey.Name: {0}", applicationsKey.Name));

            if (applicationsKey != null)
            {
                RegistryKey vortexKey = applicationsKey.OpenSubKey(InstallFixedConfig.mVortex_KeyName, true);
                if (vortexKey != null)
                {
                    object loaderValue0 = vortexKey.GetValue(InstallFixedConfig.mLoader_ValueName);
                    object managedValue0 = vortexKey.GetValue(InstallFixedConfig.mManaged_ValueName);

                    if (loaderValue0 != null)
                    {
                        vortexKey.DeleteValue(InstallFixedConfig.mLoader_ValueName);
                        output2LogStr.Add(string.Format("        DeleteValue {0}", InstallFixedConfig.mLoader_ValueName));
                    }
                    if (managedValue0 != null)
                    {
                        vortexKey.DeleteValue(InstallFixedConfig.mManaged_ValueName);
                        output2LogStr.Add(string.Format("        DeleteValue {0}", InstallFixedConfig.mManaged_ValueName));
                    }

                    vortexKey.Close();

                    applicationsKey.DeleteSubKey(InstallFixedConfig.mVortex_KeyName);
                }
                applicationsKey.Close();
            }

            output2LogStr.Add(string.Format("    Installer.DeleteRegKey_Gstar() End"));
        }

        /// <summary>
        /// Derives three strings from a key's full name; each stays empty when its rule does not
        /// match. The first is the upper-cased version segment. The second is the Core.dll path,
        /// chosen by product and version. The third is the cuix support folder, only for GstarCAD
        /// and GstarArch. Product is decided by which configured key path occurs in the name,
        /// ignoring case.
        /// </summary>
        private (string verStr, string coreDll_FilePath, string tarVortexCuix_FolderPath) GetInfoFromApplicationsKeyPath(string applicationsKeyPath)
        {
            string verStr = "";
            string coreDll_FilePath = "";
            string tarVortexCuix_FolderPath = "";

            if (applicationsKeyPath != null && applicationsKeyPath.Contains("\\"))
            {
                string[] segments = applicationsKeyPath.Split(new char[] { '\\' });
                if (segments != null && segments.Length >= 3)
                {
                    // The version is taken three segments from the end. When the Applications key
                    // name is one segment, a name ending R24.1\<product key>\<applications key>
                    // yields "R24.1", and a Gstar name ending R24\<language key>\<applications
                    // key> yields "R24".
                    string verStr_Temp = segments[segments.Length - 3].ToUpper();//R18.2
                    if (verStr_Temp != null && verStr_Temp.StartsWith("R"))
                    {
                        verStr = verStr_Temp;
                    }
                }
            }
            if (applicationsKeyPath.IndexOf(InstallFixedConfig.mAutoCAD_KeyPath, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // AutoCAD uses Contains, so R24.1 matches "R24" and takes the 2018 to 2024 path,
                // R25.0 takes the 2025 path, and R17.2 or R26.0 get no path.
                if (verStr.Contains("R18") || verStr.Contains("R19") || verStr.Contains("R20") || verStr.Contains("R21") || verStr.Contains("R22") || verStr.Contains("R23") || verStr.Contains("R24"))
                {
                    coreDll_FilePath = InstallFixedConfig.mCoreDll_Autodesk2018_24_FilePath;
                }
                else if (verStr.Contains("R25"))
                {
                    coreDll_FilePath = InstallFixedConfig.mCoreDll_Autodesk2025_FilePath;
                }
            }
            else if (applicationsKeyPath.IndexOf(InstallFixedConfig.mGstarCAD_KeyPath, StringComparison.OrdinalIgnoreCase) >= 0 || applicationsKeyPath.IndexOf(InstallFixedConfig.mGstarArch_KeyPath, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // Gstar uses exact equality: R22 and R23 share one path, R24 has its own, and any
                // other version leaves the path empty.
                if (verStr == "R22" || verStr == "R23")
                {
                    coreDll_FilePath = InstallFixedConfig.mCoreDll_Gstar2022_23_FilePath;
                }
                else if (verStr == "R24")
                {
                    coreDll_FilePath = InstallFixedConfig.mCoreDll_Gstar2024_FilePath;
                }
            }

            // AutoCAD gets no cuix folder; the suffix decides the product folder for each Gstar
            // variant.
            string tarVortexCuixSuffix = "";
            if (applicationsKeyPath.IndexOf(InstallFixedConfig.mAutoCAD_KeyPath, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                //AutoCAD不用处理
                tarVortexCuixSuffix = "";
            }
            else if (applicationsKeyPath.IndexOf(InstallFixedConfig.mGstarCAD_KeyPath, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                tarVortexCuixSuffix = InstallConfig.mTarVortexCuix_GstarCAD_FolderPathSuffix;
            }
            else if (applicationsKeyPath.IndexOf(InstallFixedConfig.mGstarArch_KeyPath, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                tarVortexCuixSuffix = InstallConfig.mTarVortexCuix_GstarArch_FolderPathSuffix;
            }

            if (tarVortexCuixSuffix != "")
            {
                // For GstarCAD with version R24 the result is AppData folder, GstarCAD suffix,
                // R24, then the support suffix, joined in that order.
                tarVortexCuix_FolderPath = Path.Combine(InstallFixedConfig.mAppData_FolderPath,
                                                                 tarVortexCuixSuffix,
                                                                 verStr,
                                                                 InstallConfig.mTarVortexCuix_Support_FolderPathSuffix);
            }
            return (verStr, coreDll_FilePath, tarVortexCuix_FolderPath);
        }

        /// <summary>
        /// Standard component cleanup: the designer container is disposed only on an explicit
        /// Dispose and when it was created, then the base installer is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
