/*
 * Fills five public static connection strings for one remote service from the JSON file at
 * GlobalFixedConfig.mAlyUcl360ConfigJson_FilePath. This happens once, in the static constructor,
 * on first use of the class. Reading the path forces GlobalFixedConfig to initialise beforehand.
 */
using Newtonsoft.Json.Linq;
using System.IO;

namespace Core.Src.Comm
{
    public class AlyUcl360Config
    {
        public static JObject mAlyUcl360Config_JObj = null;

        public static string mAppId = "";
        public static string mAppSecret = "";
        public static string mBaseUrl = "";
        public static string mEndPoint = "";
        public static string mBucketName = "";

        static AlyUcl360Config()
        {
            if (GlobalFixedConfig.mAlyUcl360ConfigJson_FilePath != null && GlobalFixedConfig.mAlyUcl360ConfigJson_FilePath != "" && mAlyUcl360Config_JObj == null)
            {
                var content = File.ReadAllText(GlobalFixedConfig.mAlyUcl360ConfigJson_FilePath);
                mAlyUcl360Config_JObj = JObject.Parse(content);
            }
            // All or nothing: when any of the five keys is absent, none are copied. For example, a
            // file holding only AppId and BaseUrl leaves even mAppId empty. A missing file or
            // invalid JSON throws during type initialisation.
            if (mAlyUcl360Config_JObj != null && mAlyUcl360Config_JObj.ContainsKey("AppId") && mAlyUcl360Config_JObj.ContainsKey("AppSecret") && mAlyUcl360Config_JObj.ContainsKey("BaseUrl") && mAlyUcl360Config_JObj.ContainsKey("EndPoint") && mAlyUcl360Config_JObj.ContainsKey("BucketName"))
            {
                mAppId = mAlyUcl360Config_JObj["AppId"].ToString();
                mAppSecret = mAlyUcl360Config_JObj["AppSecret"].ToString();
                mBaseUrl = mAlyUcl360Config_JObj["BaseUrl"].ToString();
                mEndPoint = mAlyUcl360Config_JObj["EndPoint"].ToString();
                mBucketName = mAlyUcl360Config_JObj["BucketName"].ToString();
            }
        }
    }
}
