/*
 * Reads five connection settings for one remote service from the JSON file at
 * GlobalFixedConfig.mAlyUcl360DevConfigJson_FilePath and keeps them in public static strings and
 * the parsed JObject. The static constructor does this once, on first access. Touching
 * GlobalFixedConfig's path field runs that class's initialisation first, so the path is already
 * built.
 */
using Newtonsoft.Json.Linq;
using System.IO;

namespace Core.Src.Comm
{
    public class AlyUcl360DevConfig
    {
        public static JObject mAlyUcl360DevConfig_JObj = null;

        public static string mAppId = "";
        public static string mAppSecret = "";
        public static string mBaseUrl = "";
        public static string mEndPoint = "";
        public static string mBucketName = "";

        /// <summary>
        /// Field initialisers run before this body, so the cached JObject is always null on entry
        /// and the file is read on the first access. A missing file or bad JSON throws as a
        /// TypeInitializationException.
        /// </summary>
        static AlyUcl360DevConfig()
        {
            if (GlobalFixedConfig.mAlyUcl360DevConfigJson_FilePath != null && GlobalFixedConfig.mAlyUcl360DevConfigJson_FilePath != "" && mAlyUcl360DevConfig_JObj == null)
            {
                var content = File.ReadAllText(GlobalFixedConfig.mAlyUcl360DevConfigJson_FilePath);
                mAlyUcl360DevConfig_JObj = JObject.Parse(content);
            }
            // Every one of the five keys must exist, or none are copied and all settings stay
            // empty strings.
            if (mAlyUcl360DevConfig_JObj != null && mAlyUcl360DevConfig_JObj.ContainsKey("AppId") && mAlyUcl360DevConfig_JObj.ContainsKey("AppSecret") && mAlyUcl360DevConfig_JObj.ContainsKey("BaseUrl") && mAlyUcl360DevConfig_JObj.ContainsKey("EndPoint") && mAlyUcl360DevConfig_JObj.ContainsKey("BucketName"))
            {
                mAppId = mAlyUcl360DevConfig_JObj["AppId"].ToString();
                mAppSecret = mAlyUcl360DevConfig_JObj["AppSecret"].ToString();
                mBaseUrl = mAlyUcl360DevConfig_JObj["BaseUrl"].ToString();
                mEndPoint = mAlyUcl360DevConfig_JObj["EndPoint"].ToString();
                mBucketName = mAlyUcl360DevConfig_JObj["BucketName"].ToString();
            }
        }
    }
}
