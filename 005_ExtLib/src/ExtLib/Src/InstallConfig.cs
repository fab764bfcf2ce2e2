/*
 * Loads InstallConfig's public string fields once from the install JSON file, on first use of the
 * type. The static constructor calls SetInstallConfig. It takes the JSON path from
 * InstallFixedConfig, so that class initializes first, and parses the file. Each top-level value
 * is copied into the field whose name is the key with one leading character in front. Two Cuix
 * paths are then built from the names just read, and every non-JObject field is written to the
 * log.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using ExtLib.Src.Log;
using System.Collections.Generic;
using System.Threading;

namespace ExtLib.Src
{
    /// <summary>
    /// 把安装文件里面的参数化配置项放在这个类里面统一管理
    /// </summary>
    public class InstallConfig
    {
        /// <summary>
        /// 总配置json文件的Jobject
        /// </summary>
        public static JObject mInstallConfig_JObj = null;

        /// <summary>
        /// 最低适配的Autodesk的版本, 比如: "AutoCAD 2019"
        /// </summary>
        public static string mInstallAutodesk_MinVerNum;
        /// <summary>
        /// 最低适配的Gstarsoft的版本, 比如: "GstarCAD 2022"
        /// </summary>
        public static string mInstallGstar_MinVerNum;
        public static string mVortexZhchsCuix_FileName;
        public static string mVortexEnusCuix_FileName;
        public static string mTarVortexCuix_GstarCAD_FolderPathSuffix;
        public static string mTarVortexCuix_GstarArch_FolderPathSuffix;
        public static string mTarVortexCuix_Support_FolderPathSuffix;

        public static string mOriVortexZhchsCuix_FilePath;
        public static string mOriVortexEnusCuix_FilePath;

        static InstallConfig()
        {
            SetInstallConfig();
        }

        public static void SetInstallConfig()
        {
            // The null check turns later calls into no-ops once the JSON is parsed; with an empty
            // path the object stays null and nothing is set or logged.
            if (mInstallConfig_JObj == null)
            {
                // 1) 总配置文件存在的情况下读取总配置文件
                if (InstallFixedConfig.mInstallConfigJson_FilePath != null && InstallFixedConfig.mInstallConfigJson_FilePath != "" && mInstallConfig_JObj == null)
                {
                    // A missing file or invalid JSON throws here; when reached from the static
                    // constructor, it surfaces as a type initializer exception on first use of
                    // InstallConfig.
                    string tempInstallConfigJson_FileFullText = System.IO.File.ReadAllText(InstallFixedConfig.mInstallConfigJson_FilePath);
                    mInstallConfig_JObj = JObject.Parse(tempInstallConfigJson_FileFullText);
                }

                // 2) 然后开始设置参数
                if (mInstallConfig_JObj != null)
                {
                    // 1.1) 因为FieldInfo.FieldType即Jobject类型的字段默认会给字段设置默认初始值, 所以需要把JObject类型的字段放在前面(因为我们不转换字段的这些值)
                    System.Reflection.MemberInfo[] members = typeof(InstallConfig).GetMembers();
                    // GetMembers() returns only public members, so only public fields take part in
                    // the matching.
                    for (int i_mem = 0; i_mem < members.Length; i_mem++)
                    {
                        if (members[i_mem] != null)
                        {
                            if (members[i_mem] is System.Reflection.FieldInfo fieldInfo && fieldInfo.FieldType != typeof(JObject))
                            {
                                // 1.2) 上 1.1)过滤掉非Field, 非JObject类型的成员和字段

                                string key = fieldInfo.Name.Substring(1);//去停1个前缀标志"m"
                                // Keys match by exact, case-sensitive name:
                                // mInstallGstar_MinVerNum looks up InstallGstar_MinVerNum. A field
                                // with no such key keeps its current value.
                                if (mInstallConfig_JObj.ContainsKey(key))
                                {
                                    // 1) 读到的Json键值对的值
                                    string value = mInstallConfig_JObj[key].ToString();

                                    // 2.1) 处理string类型的字段
                                    if (fieldInfo.FieldType == typeof(string))
                                    {
                                        // The null target works because the fields are static. For
                                        // a JSON string, ToString gives the bare text; an object
                                        // or array would be stored as its JSON text.
                                        fieldInfo.SetValue(null, value);
                                    }
                                }
                            }
                        }
                    }

                    // 2) 把那些还没有赋值的字段赋值
                    mOriVortexZhchsCuix_FilePath = Path.Combine(InstallFixedConfig.mRootProduct_IsVortex_FolderPath, "Tool", "Rsrc", "Cuix", mVortexZhchsCuix_FileName);
                    mOriVortexEnusCuix_FilePath = Path.Combine(InstallFixedConfig.mRootProduct_IsVortex_FolderPath, "Tool", "Rsrc", "Cuix", mVortexEnusCuix_FileName);

                    // 3) 写参数到日志
                    List<string> paramsLog = new List<string>() { string.Format("{0}____ThreadId: {1}", DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff"), Thread.CurrentThread.ManagedThreadId) };
                    // A second pass, so the log shows final values, including the two derived
                    // paths; a null field prints as empty.
                    System.Reflection.MemberInfo[] members2 = typeof(InstallConfig).GetMembers();
                    for (int i_mem = 0; i_mem < members2.Length; i_mem++)
                    {
                        if (members2[i_mem] != null)
                        {
                            if (members2[i_mem] is System.Reflection.FieldInfo fieldInfo && fieldInfo.FieldType != typeof(JObject))
                            {
                                // 2.2) 上 2.1)过滤掉非Field, 非JObject类型的成员和字段
                                string fieldName = fieldInfo.Name;
                                string fieldValue = fieldInfo.GetValue(null)?.ToString();
                                paramsLog.Add(string.Format("    {0}: {1}", fieldName, fieldValue));
                            }
                        }
                    }
                    paramsLog.Add(string.Format("********>> InstallConfig.SetInstallConfig() <<********"));

                    // 4) 写日志到记事本
                    Logger.LogOut(paramsLog);
                }
            }
        }

    }
}
