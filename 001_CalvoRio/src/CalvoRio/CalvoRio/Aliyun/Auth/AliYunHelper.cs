/*
 * Fetches Aliyun STS temporary keys by posting an empty parameter set, together with the session
 * id that ApiRequest.login stored, to /aliyun/sts and parsing the returned data as AliYunKeys. Any
 * failure is logged as a warning and returns null.
 */
using System;
using System.Collections.Generic;
using CalvoRio.Logging;
using CalvoRio.Saas;
using Newtonsoft.Json;

namespace CalvoRio.Aliyun.Auth
{
    public class AliYunHelper
    {
        /// <summary>
        /// 从云端账号服务为已登录的会话取阿里云STS临时密钥, 失败时返回 null
        /// </summary>
        public static AliYunKeys GetYunKeys()
        {
            try
            {
                return JsonConvert.DeserializeObject<AliYunKeys>(ApiRequest.doPost("/aliyun/sts", new Dictionary<string, string>(), true));
            }
            catch (Exception ex)
            {
                OutLog.warn("[AliYunHelper][GetYunKeys] error:" + ex.Message);
                return null;
            }
        }
    }
}
