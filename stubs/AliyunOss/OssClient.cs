// Stand-in for the Aliyun OSS SDK's OssClient (Aliyun.OSS): only the members VORTEX calls.
// Objects are sent with plain HTTP to the object store of stubs/CloudServer: <base>/<bucket>/<key>.
// <base> is the environment variable OSS_STAND_IN_URL (e.g. http://127.0.0.1:8765/oss), which routes
// whatever endpoint the code names (https://oss-cn-hangzhou.aliyuncs.com, an Aly*Config.json EndPoint);
// when it is not set, the endpoint itself is the base. Keys are sent along and not signed.
using System;
using System.IO;
using System.Net;
using Aliyun.OSS.Common;

namespace Aliyun.OSS
{
    public class OssClient
    {
        private readonly string baseUrl;
        private readonly string accessKeyId;
        private readonly string securityToken;

        public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
            : this(endpoint, accessKeyId, accessKeySecret, null)
        {
        }

        public OssClient(string endpoint, string accessKeyId, string accessKeySecret, string securityToken)
        {
            baseUrl = (Environment.GetEnvironmentVariable("OSS_STAND_IN_URL") ?? endpoint).TrimEnd('/');
            this.accessKeyId = accessKeyId;
            this.securityToken = securityToken;
        }

        public void PutObject(string bucketName, string key, string fileToUpload)
        {
            HttpWebRequest request = NewRequest("PUT", bucketName, key, "");
            byte[] bytes = File.ReadAllBytes(fileToUpload);
            request.ContentLength = bytes.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
            Send(request).Close();
        }

        public OssObject GetObject(string bucketName, string key)
        {
            return new OssObject { Content = Send(NewRequest("GET", bucketName, key, "")).GetResponseStream() };
        }

        public bool DoesObjectExist(string bucketName, string key)
        {
            try
            {
                Send(NewRequest("HEAD", bucketName, key, "")).Close();
                return true;
            }
            catch (OssException ex) when (ex.ErrorCode == "NoSuchKey")
            {
                return false;
            }
        }

        public void SetObjectAcl(string bucketName, string key, CannedAccessControlList acl)
        {
            HttpWebRequest request = NewRequest("PUT", bucketName, key, "?acl");
            request.Headers["x-oss-object-acl"] = "public-read"; // PublicRead, the one value VORTEX sets
            request.ContentLength = 0;
            Send(request).Close();
        }

        private HttpWebRequest NewRequest(string method, string bucketName, string key, string query)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("{0}/{1}/{2}{3}", baseUrl, bucketName, key, query));
            request.Method = method;
            request.Headers["x-oss-access-key-id"] = accessKeyId;
            if (securityToken != null)
            {
                request.Headers["x-oss-security-token"] = securityToken;
            }
            return request;
        }

        /// <summary>
        /// An error answer of the store becomes an OssException, as the SDK throws it.
        /// </summary>
        private HttpWebResponse Send(HttpWebRequest request)
        {
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response)
            {
                string errorCode = response.StatusCode == HttpStatusCode.NotFound ? "NoSuchKey" : ((int)response.StatusCode).ToString();
                throw new OssException(errorCode, response.StatusDescription, response.Headers["x-oss-request-id"], request.RequestUri.Host);
            }
        }
    }

    public class OssObject
    {
        public Stream Content { get; set; }
    }

    /// <summary>
    /// Only the value VORTEX calls.
    /// </summary>
    public enum CannedAccessControlList
    {
        PublicRead
    }
}
