/*
 * Reads connection settings for one remote service from the JSON file named by
 * GlobalFixedConfig.mAlyCcsConfigJson_FilePath into five public static strings, once, when the
 * class is first touched. The path comes from GlobalFixedConfig, whose static initialisation runs
 * first because its field is read here.
 */
using Newtonsoft.Json.Linq;
using System.IO;

namespace Core.Src.Comm
{
    public class AlyCcsConfig
    {
        public static JObject mAlyCcsConfig_JObj = null;

        public static string mAppId = "";
        public static string mAppSecret = "";
        public static string mBaseUrl = "";
        public static string mEndPoint = "";
        public static string mBucketName = "";

        /// <summary>
        /// A null or empty path skips reading, and every setting stays empty. A missing file or
        /// malformed JSON throws here, and the caller sees it as a TypeInitializationException on
        /// first use of the class.
        /// </summary>
        static AlyCcsConfig()
        {
            if (GlobalFixedConfig.mAlyCcsConfigJson_FilePath != null && GlobalFixedConfig.mAlyCcsConfigJson_FilePath != "" && mAlyCcsConfig_JObj == null)
            {
                var content = File.ReadAllText(GlobalFixedConfig.mAlyCcsConfigJson_FilePath);
                mAlyCcsConfig_JObj = JObject.Parse(content);
            }
            if (mAlyCcsConfig_JObj != null && mAlyCcsConfig_JObj.ContainsKey("AppId") && mAlyCcsConfig_JObj.ContainsKey("AppSecret") && mAlyCcsConfig_JObj.ContainsKey("BaseUrl") && mAlyCcsConfig_JObj.ContainsKey("EndPoint") && mAlyCcsConfig_JObj.ContainsKey("BucketName"))
            {
                mAppId = mAlyCcsConfig_JObj["AppId"].ToString();
                mAppSecret = mAlyCcsConfig_JObj["AppSecret"].ToString();
                mBaseUrl = mAlyCcsConfig_JObj["BaseUrl"].ToString();
                mEndPoint = mAlyCcsConfig_JObj["EndPoint"].ToString();
                mBucketName = mAlyCcsConfig_JObj["BucketName"].ToString();
            }
        }
    }
}
