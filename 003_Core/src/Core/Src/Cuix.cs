/*
 * Keeps one of two language variants of the menu loaded as a partial menu in the CAD host.
 * SwitchVortexCuix_Lang chooses a source path, a target path and the other language's target path,
 * then hands them to LoadVortexCuix. LoadVortexCuix unloads both targets, copies the source into
 * place only if the target is missing, loads the target, and logs the outcome with the thread id
 * to the shared core log. GetOriTar returns the same three paths in the same order.
 */
using Core.Src.Log;
using Core.Src.Comm;
using Gssoft.Gscad.ApplicationServices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Core.Src
{
    public class Cuix
    {
        //加载 Vortex 菜单主文件
        public static void LoadVortexCuix(string ori_VortexCuix_FilePath, string tar_VortexCuix_FilePath, string tar_VortexCuix_Else_FilePath)
        {
            try
            {
                // 卸载 tar_VortexCuix_Else_FilePath 及 tar_VortexCuix_FilePath,防止越积越多
                UnloadVortexCuix(tar_VortexCuix_Else_FilePath);
                UnloadVortexCuix(tar_VortexCuix_FilePath);

                // The copy needs the source file and the target folder to exist, and it never
                // overwrites an existing target. So later changes to the source reach the target
                // only after the target file is deleted.
                if (File.Exists(ori_VortexCuix_FilePath) && Directory.Exists(GlobalFixedConfig.mTar_VortexCuix_FolderPath) && !File.Exists(tar_VortexCuix_FilePath))
                {
                    File.Copy(ori_VortexCuix_FilePath, tar_VortexCuix_FilePath);
                }

                List<string> lines = new List<string>
                {
                    $"ThreadId: {Thread.CurrentThread.ManagedThreadId}"
                };

                //加载
                //是否加载成功
                if (File.Exists(tar_VortexCuix_FilePath))
                {
                    // If the target is still missing here, nothing is loaded and the log holds
                    // only the thread id line.
                    bool loadSuc = Application.LoadPartialMenu(tar_VortexCuix_FilePath);
                    lines.Add($"    loadSuc:{loadSuc}");
                }

                UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, lines);
            }
            catch (Exception ex)
            {
                // Any exception ends the load attempt. Its message is logged and it is not
                // rethrown, so callers never see the failure.
                UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, new List<string> { $"ThreadId: {Thread.CurrentThread.ManagedThreadId}", $"    LoadVortexCuix:{ex.Message}" });
            }
        }

        //卸载 Vortex 菜单主文件
        public static void UnloadVortexCuix(string tar_VortexCuix_FilePath)
        {
            // Exceptions are swallowed without logging, so a failed unload never stops the load
            // that follows in LoadVortexCuix.
            try
            {
                // A missing file is a silent no-op with nothing logged.
                if (File.Exists(tar_VortexCuix_FilePath))
                {
                    bool unload = Application.UnloadPartialMenu(tar_VortexCuix_FilePath);

                    //记录日志
                    List<string> lines = new List<string>
                    {
                        $"ThreadId: {Thread.CurrentThread.ManagedThreadId}",
                        $"    tar_VortexCuix_FilePath:{tar_VortexCuix_FilePath}",
                        $"    unload:{unload}",
                    };

                    UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, lines);
                }
            }
            catch (Exception)
            {

            }
        }

        public static void SwitchVortexCuix_Lang(LangEnum langEnum)
        {
            // Any language other than these two leaves the menus unchanged.
            if (langEnum == LangEnum.zh_CHS)
            {
                LoadVortexCuix(GlobalFixedConfig.mOri_VortexZhchsCuix_FilePath, GlobalFixedConfig.mTar_VortexZhchsCuix_FilePath, GlobalFixedConfig.mTar_VortexEnusCuix_FilePath);

            }
            else if (langEnum == LangEnum.en_US)
            {
                LoadVortexCuix(GlobalFixedConfig.mOri_VortexEnusCuix_FilePath, GlobalFixedConfig.mTar_VortexEnusCuix_FilePath, GlobalFixedConfig.mTar_VortexZhchsCuix_FilePath);

            }


        }

        /// <summary>
        /// The order is source, target, then the other target, matching LoadVortexCuix's
        /// parameters. Any other language yields an empty list.
        /// </summary>
        public static List<string> GetOriTar(LangEnum langEnum)
        {
            List<string> result = new List<string>();
            if (langEnum == LangEnum.zh_CHS)
            {
                result.Add(GlobalFixedConfig.mOri_VortexZhchsCuix_FilePath);
                result.Add(GlobalFixedConfig.mTar_VortexZhchsCuix_FilePath);
                result.Add(GlobalFixedConfig.mTar_VortexEnusCuix_FilePath);

            }
            else if (langEnum == LangEnum.en_US)
            {
                result.Add(GlobalFixedConfig.mOri_VortexEnusCuix_FilePath);
                result.Add(GlobalFixedConfig.mTar_VortexEnusCuix_FilePath);
                result.Add(GlobalFixedConfig.mTar_VortexZhchsCuix_FilePath);
            }

            return result;
        }
    }
}
