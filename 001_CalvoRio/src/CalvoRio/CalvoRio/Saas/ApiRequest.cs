/*
 * Client for the cloud account service. Every call goes through doPost, which copies the
 * parameters, adds the stored session id when asked, posts them as JSON and unwraps the reply
 * envelope into the data string or an exception. login calls doPost without a session and keeps
 * the returned sessionId in static state, which later session-bearing calls, such as the STS key
 * request, reuse. The base URL is static as well, so setCloudApiUrl has to run before any request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using CalvoRio.Logging;
using CalvoRio.Model;
using Newtonsoft.Json;

namespace CalvoRio.Saas
{
    /// <summary>
    /// 云端账号服务的请求: POST JSON, 应答为 HttpResponse(result="success" 时 data 为结果的JSON, 否则为 HttpErrorResponse 的JSON)
    /// </summary>
    public class ApiRequest
    {
        private static string cloudApiUrl;

        /// <summary>
        /// 登录成功后的会话id, 需要会话的请求带上它
        /// </summary>
        private static string sessionId;

        public static void setCloudApiUrl(string url)
        {
            cloudApiUrl = url.TrimEnd('/');
        }

        /// <summary>
        /// 当前时间戳(毫秒)
        /// </summary>
        public static string getTimestamp()
        {
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // The value is in milliseconds since the Unix epoch in UTC. Convert.ToInt64 rounds
            // rather than truncates, so 0.6 ms after the epoch gives "1".
            return Convert.ToInt64(ts.TotalMilliseconds).ToString();
        }

        /// <summary>
        /// 登录, password 为 CLOUD_PASSWORD_DES_KEY 加密后的密文
        /// </summary>
        public static CloudResult<UserInfo> login(string companyNo, string password, string account)
        {
            CloudResult<UserInfo> res = new CloudResult<UserInfo>();
            try
            {
                var param = new Dictionary<string, string> {
                    { "company_no", companyNo },
                    { "account", account },
                    { "password", password }
                };
                UserInfo userInfo = JsonConvert.DeserializeObject<UserInfo>(doPost("/user/login", param, false));
                // The session id is stored for later withSession requests. A login that throws
                // never reaches this line, so any earlier session id stays in place.
                sessionId = userInfo.sessionId;
                res.result = true;
                res.data = userInfo;
            }
            catch (Exception ex)
            {
                OutLog.warn("[ApiRequest][login] error:" + ex.Message);
                res.result = false;
                res.errorMsg = ex.Message;
            }
            return res;
        }

        /// <summary>
        /// POST 到 cloudApiUrl + relativeUrl, 返回应答的 data; 服务端应答错误时抛出 FromServerException
        /// </summary>
        /// <param name="withSession">是否带上登录的会话id(session_id)</param>
        public static string doPost(string relativeUrl, Dictionary<string, string> param, bool withSession)
        {
            // The parameters are copied so that adding session_id leaves the caller's dictionary
            // unchanged.
            var body = new Dictionary<string, string>(param);
            if (withSession)
            {
                // This overwrites any session_id the caller passed. Before a successful login the
                // value is null and is serialized as JSON null.
                body["session_id"] = sessionId;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(cloudApiUrl + relativeUrl);
            request.Method = "POST";
            request.ContentType = "application/json;charset=utf-8";
            request.ContentLength = bytes.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
            string text;
            // Non-2xx statuses make GetResponse throw WebException, so only 2xx bodies reach the
            // envelope check below.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                text = reader.ReadToEnd();
            }

            HttpResponse res = JsonConvert.DeserializeObject<HttpResponse>(text);
            // Any result other than exactly "success", including a missing one, is treated as a
            // server error whose data holds an HttpErrorResponse JSON.
            if (res.result != "success")
            {
                HttpErrorResponse error = JsonConvert.DeserializeObject<HttpErrorResponse>(res.data);
                OutLog.warn(string.Format("[ApiRequest][doPost] {0} error: {1} {2}", relativeUrl, error.code, error.msg));
                // login catches this exception and reports its message as errorMsg. GetYunKeys
                // catches it and returns null.
                throw new FromServerException(error.msg);
            }
            return res.data;
        }
    }
}
