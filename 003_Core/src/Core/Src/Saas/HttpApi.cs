/*
 * Submits and polls cloud algorithm tasks over form-encoded POSTs. PostAsync stamps each parameter
 * set with a timestamp and a token built from the parameters and the access key, then parses the
 * reply as JSON. HttpSubmit_Async returns the task id or an empty string. HttpQuery_Async maps the
 * reply to a task state and a result object name, and any failure becomes Fail.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Core.Src.Comm;
using Core.Src.Support;
using Newtonsoft.Json.Linq;

namespace Core.Src.Saas
{
    /// <summary>
    /// 云端算法任务：提交(Submit_ApiUrl)与查询(Query_ApiUrl)，参数按 ConsoleAccess_Key 签名
    /// </summary>
    public class HttpApi
    {
        /// <summary>
        /// One HttpClient is shared by all instances so that connections are reused across calls.
        /// </summary>
        private static readonly HttpClient mHttpClient = new HttpClient();

        private async Task<JObject> PostAsync(string url, Dictionary<string, string> dicParams)
        {
            dicParams["timestamp"] = SupportUniversal.GetTimestamp();
            // The token is added after the timestamp so that BuildToken sees the timestamp among
            // the parameters. Both entries are written into the caller's dictionary.
            dicParams["token"] = SupportUniversal.BuildToken(dicParams, GlobalConfig.mConsoleAccess_Key);
            HttpResponseMessage response = await mHttpClient.PostAsync(url, new FormUrlEncodedContent(dicParams));
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        public async Task<string> HttpSubmit_Async(string objName, string sessionId)
        {
            try
            {
                JObject res = await PostAsync(GlobalConfig.mSubmit_ApiUrl, new Dictionary<string, string> { { "objName", objName }, { "sessionId", sessionId } });
                // Only code "0" counts as success. A missing taskId, like any error, gives an
                // empty string.
                return res["code"]?.ToString() == "0" ? res["data"]?["taskId"]?.ToString() ?? "" : "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        public async Task<(TaskStateEnum, string)> HttpQuery_Async(string taskId, string sessionId)
        {
            try
            {
                JObject res = await PostAsync(GlobalConfig.mQuery_ApiUrl, new Dictionary<string, string> { { "taskId", taskId }, { "sessionId", sessionId } });
                // The re-login code is checked before the success test, so it is reported as
                // ReLogin rather than Fail.
                if (res["code"]?.ToString() == GlobalFixedConfig.mCode_Map[CodeEnum.ReLogin].ToString())
                    return (TaskStateEnum.ReLogin, "");
                // A non-zero code, or a state string that Enum.TryParse cannot read as a
                // TaskStateEnum, gives Fail with an empty object name.
                if (res["code"]?.ToString() != "0" || !Enum.TryParse(res["data"]?["state"]?.ToString(), out TaskStateEnum state))
                    return (TaskStateEnum.Fail, "");
                return (state, res["data"]?["objName"]?.ToString() ?? "");
            }
            catch (Exception)
            {
                return (TaskStateEnum.Fail, "");
            }
        }
    }
}
