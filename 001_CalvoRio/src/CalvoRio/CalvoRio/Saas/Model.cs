/*
 * Plain data shapes with no behaviour of their own: a result wrapper with a success flag, typed
 * payload and error text; a looser string-only response; an error code and message pair; an
 * exception carrying server error text; two shapes for software update details; and a profile
 * key/value pair.
 */
using System;

namespace CalvoRio.Saas
{
    /// <summary>
    /// 请求返回值为对象类型的接口
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CloudResult<T>
    {
        /// <summary>
        /// 获取或设置返回结果状态 true 成功 false 失败
        /// </summary>
        public bool result { get; set; }

        /// <summary>
        /// 范型数据对象
        /// </summary>
        public T data { get; set; }

        /// <summary>
        /// 获取或设置 错误信息
        /// </summary>
        public string errorMsg { get; set; }
    }

    /// <summary>
    /// http 关键访问返回
    /// </summary>
    public class HttpResponse {
        /// <summary>
        /// success 成功状态
        /// </summary>
        public string result { get; set; }
        /// <summary>
        /// Unlike CloudResult, both result and data are plain strings, so any structured payload
        /// stays unparsed text here.
        /// </summary>
        public string data { get; set; }
    }


    /// <summary>
    /// http，error返回
    /// </summary>
    public class HttpErrorResponse
    {
        /// <summary>
        /// The code is kept as a string, so numeric codes compare as text.
        /// </summary>
        public string code { get; set; }
        public string msg { get; set; }
    }

    /// <summary>
    /// 服务器返回的错误
    /// </summary>
    public class FromServerException : Exception
    {
        /// <summary>
        /// Only a message is passed on; no inner exception is kept.
        /// </summary>
        public FromServerException(String message) : base(message) { }
    }

    public class OtaInfo {
        public string sw_version_no { get; set; }
        public string release_notes { get; set; }
        public string download_url { get; set; }
    }

    /// <summary>
    /// These are public fields rather than properties, so code that reflects only over properties
    /// will not see them.
    /// </summary>
    public class DeviceOTAInfo
    {
        /// <summary>
        /// Only checkValue, forceUpgrade and releaseType are integers; size and releaseTime stay
        /// strings.
        /// </summary>
        public Int32 checkValue;
        public string downloadUrl;
        public Int32 forceUpgrade;
        public string mcuVersionNo;
        public string releaseNotes;
        public string releaseTime;
        public Int32 releaseType;
        public string size;
        public string specifiedCustomers;
        public string specifiedDevices;
        public string specifiedMcuVersions;
        public string specifiedSwVersions;
        public string state;
        public string swVersionId;
        public string swVersionNo;
        public string whereUsed;
    }

    public class CompanyProfile
    {
        public string profile_key { get; set; }
        public string profile_value { get; set; }
    }



}
