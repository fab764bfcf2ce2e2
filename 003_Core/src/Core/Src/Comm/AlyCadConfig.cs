/*
 * Loads one service's five connection settings (AppId, AppSecret, BaseUrl, EndPoint, BucketName)
 * from the JSON file at GlobalFixedConfig.mAlyCadConfigJson_FilePath into public static strings.
 * All of the work runs once, in the static constructor, on first access to the class. Reading that
 * path first runs GlobalFixedConfig's static setup, which is what builds the path.
 */
using Newtonsoft.Json.Linq;
using System.IO;

namespace Core.Src.Comm
{
    public class AlyCadConfig
    {
        public static JObject mAlyCadConfig_JObj = null;

        public static string mAppId = "";
        public static string mAppSecret = "";
        public static string mBaseUrl = "";
        public static string mEndPoint = "";
        public static string mBucketName = "";

        static AlyCadConfig()
        {
            if (GlobalFixedConfig.mAlyCadConfigJson_FilePath != null && GlobalFixedConfig.mAlyCadConfigJson_FilePath != "" && mAlyCadConfig_JObj == null)
            {
                var content = File.ReadAllText(GlobalFixedConfig.mAlyCadConfigJson_FilePath);
                mAlyCadConfig_JObj = JObject.Parse(content);
            }
            // The values are copied all or nothing: if any one of the five keys is missing, every
            // setting keeps its empty initial value. JToken.ToString gives the text of a JSON
            // string without its quotes.
            if (mAlyCadConfig_JObj != null && mAlyCadConfig_JObj.ContainsKey("AppId") && mAlyCadConfig_JObj.ContainsKey("AppSecret") && mAlyCadConfig_JObj.ContainsKey("BaseUrl") && mAlyCadConfig_JObj.ContainsKey("EndPoint") && mAlyCadConfig_JObj.ContainsKey("BucketName"))
            {
                mAppId = mAlyCadConfig_JObj["AppId"].ToString();
                mAppSecret = mAlyCadConfig_JObj["AppSecret"].ToString();
                mBaseUrl = mAlyCadConfig_JObj["BaseUrl"].ToString();
                mEndPoint = mAlyCadConfig_JObj["EndPoint"].ToString();
                mBucketName = mAlyCadConfig_JObj["BucketName"].ToString();
            }
        }
    }
}
