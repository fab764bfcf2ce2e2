/*
 * Uploads local files to an Aliyun OSS bucket, using temporary STS credentials fetched from
 * AliYunHelper.GetYunKeys on every call. The bucket name comes from the BucketName app setting.
 * Both upload methods build a fresh OssClient, put the file under a key that begins with
 * "lanterio/" and the company id, then ask the service whether that key exists, and return the key
 * only if it does. Every failure (a missing local file, missing credentials or a thrown exception)
 * becomes an empty-string result, which uploadModelingFileRepeat treats as the signal to try
 * again. uploadFileToOSS sits on top and turns the retried result into an UploadFileInfo or a
 * numeric error code.
 */
using Aliyun.OSS;
using Aliyun.OSS.Common;
using CalvoRio.Aliyun.Auth;
using CalvoRio.Logging;
using System;
using System.Configuration;
using System.IO;

namespace DRAREVO.OSS
{
    public class AliYunUpLoad
    {
        private static readonly string endpoint = "https://oss-cn-hangzhou.aliyuncs.com";//阿里云的区域

        /// <summary>
        /// Returns the object key of the uploaded file, or an empty string on any failure;
        /// exceptions are logged and swallowed, never rethrown. The key carries a timestamp from
        /// ApiRequest.getTimestamp, so uploads of the same task get separate keys whenever the
        /// timestamp differs.
        /// </summary>
        public static string uploadFile(string file, string taskid, string companyId)
        {
            FileInfo fileinfo = new FileInfo(file);
            if (fileinfo.Exists)
            {
                try
                {
                    AliYunKeys yunKeys = AliYunHelper.GetYunKeys();
                    if (yunKeys == null)
                    {
                        return string.Empty;
                    }
                    //sts
                    OssClient ossClient = new OssClient(
                                                  endpoint,
                                                  yunKeys.accessKeyId,
                                                  yunKeys.accessKeySecret,
                                                  yunKeys.securityToken
                                                  );
                    string bucketName = ConfigurationManager.AppSettings["BucketName"];
                    // With companyId "c1" and taskid "t9" the key is
                    // "lanterio/c1/t9_<timestamp>.zip"; the ".zip" extension is added whatever the
                    // local file's name or type.
                    string objectName = string.Format("lanterio/{0}/{1}_{2}.zip", companyId, taskid, CalvoRio.Saas.ApiRequest.getTimestamp());
                    ossClient.PutObject(bucketName, objectName, file);
                    // This existence check is what decides success: a put that returns without
                    // throwing still yields an empty string if the object cannot then be found.
                    bool exist = ossClient.DoesObjectExist(bucketName, objectName);
                    OutLog.info(string.Format("[AliYunUpLoad][uploadFile] objectName={0}, exist={1}", objectName, exist));
                    if (exist)
                    {
                        return objectName;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                catch (OssException ex)
                {
                    OutLog.info(string.Format("[AliYunUpLoad][uploadFile] Failed with error code: {0}; Error info: {1}. \nRequestID:{2}\t,HostID:{3}",
                               ex.ErrorCode, ex.Message, ex.RequestId, ex.HostId));
                }
                catch (Exception ex)
                {
                    OutLog.info(string.Format("[AliYunUpLoad][uploadFile] Put object failed Msg: {0}", ex.Message));
                    OutLog.info(string.Format("[AliYunUpLoad][uploadFile] Put object failed Trace: {0}", ex.StackTrace));
                }
                return string.Empty;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Calls uploadModelingFile until it returns a non-empty key or repeatCount attempts have
        /// run, with no pause between attempts. The counter is checked after each call, so at least
        /// one attempt is always made: repeatCount 3 gives up to three calls, and 0 or a negative
        /// value still gives one. Every attempt targets the same object key, so a later attempt
        /// overwrites whatever an earlier one wrote.
        /// </summary>
        public static string uploadModelingFileRepeat(string localFilePath, string remoteFileName, string taskid, string companyid, string file_type, string taskType = "modeling", int repeatCount = 3, bool isPublicRead = false)
        {
            string r = string.Empty;
            int fc = 0;

            while (r == string.Empty)
            {
                r = uploadModelingFile(localFilePath, remoteFileName, taskid, companyid, file_type, taskType, isPublicRead);
                fc++;
                if (fc >= repeatCount)
                {
                    break;
                }
            }

            return r;
        }

        /// <summary>
        /// Uploads to a key under the company, task and taskType, and returns that key on confirmed
        /// success or an empty string otherwise. Unlike uploadFile this key has no timestamp, so
        /// uploading the same name again replaces the earlier object.
        /// </summary>
        public static string uploadModelingFile(string localFilePath, string remoteFileName, string taskid, string companyid, string file_type, string taskType = "modeling", bool isPublicRead = false)
        {
            FileInfo fileinfo = new FileInfo(localFilePath);
            if (fileinfo.Exists)
            {
                try
                {
                    AliYunKeys yunKeys = AliYunHelper.GetYunKeys();
                    if (yunKeys == null)
                    {
                        return string.Empty;
                    }
                    //sts
                    OssClient ossClient = new OssClient(
                                                  endpoint,
                                                  yunKeys.accessKeyId,
                                                  yunKeys.accessKeySecret,
                                                  yunKeys.securityToken
                                                  );
                    string bucketName = ConfigurationManager.AppSettings["BucketName"];
                    // An empty remoteFileName falls back to the local file name; a null one makes
                    // Equals throw, and the generic catch logs it before returning an empty
                    // string.
                    if (remoteFileName.Equals(string.Empty))
                    {
                        remoteFileName = fileinfo.Name;
                    }
                    // For companyid "c1", taskid "t9", the default taskType "modeling" and local
                    // file "a.obj" with no remote name, the key is
                    // "lanterio/c1/t9/modeling/a.obj".
                    string objectName = string.Format("lanterio/{0}/{1}/{2}/{3}", companyid, taskid, taskType, remoteFileName);
                    ossClient.PutObject(bucketName, objectName, localFilePath);

                    // The ACL is set by a second request after the put, so an exception here
                    // leaves the object uploaded without the public-read setting while the method
                    // still reports failure.
                    if (isPublicRead)
                    {
                        ossClient.SetObjectAcl(bucketName, objectName, CannedAccessControlList.PublicRead);
                    }

                    bool exist = ossClient.DoesObjectExist(bucketName, objectName);
                    OutLog.info(string.Format("[AliYunUpLoad][uploadModelingFile] objectName={0}, exist={1}", objectName, exist));
                    if (exist)
                    {
                        return objectName;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                catch (OssException ex)
                {
                    OutLog.info(string.Format("[AliYunUpLoad][uploadModelingFile] Failed with error code: {0}; Error info: {1}. \nRequestID:{2}\t,HostID:{3}",
                               ex.ErrorCode, ex.Message, ex.RequestId, ex.HostId));
                }
                catch (Exception ex)
                {
                    OutLog.info(string.Format("[AliYunUpLoad][uploadModelingFile] Put object failed Msg: {0}", ex.Message));
                    OutLog.info(string.Format("[AliYunUpLoad][uploadModelingFile] Put object failed Trace: {0}", ex.StackTrace));
                }
                return string.Empty;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Wraps the retried upload with a fixed three attempts and reports problems through code:
        /// 1003 when the local file is missing, 1002 when every attempt failed; code is left
        /// untouched on success. The returned UploadFileInfo holds the OSS object key in file_url,
        /// not a full URL, and the type argument in file_type.
        /// </summary>
        public static CalvoRio.Model.UploadFileInfo uploadFileToOSS(string localFilePath, string remoteFileName, string taskId, string companyId, ref int code, string type, string taskType, bool isPublicRead = false)
        {
            if (!File.Exists(localFilePath))
            {
                code = 1003;
                OutLog.info("[AliYunUpLoad][uploadFileToOSS] file not exist:" + localFilePath);
                return null;
            }

            string key = uploadModelingFileRepeat(localFilePath, remoteFileName, taskId, companyId, type, taskType, 3, isPublicRead);
            if (key == string.Empty)
            {
                code = 1002;
                OutLog.info("[AliYunUpLoad][uploadFileToOSS] uploadModelingFile fail:" + localFilePath);
                return null;
            }

            CalvoRio.Model.UploadFileInfo fileinfo = new CalvoRio.Model.UploadFileInfo() { file_type = type, file_url = key};
            return fileinfo;
        }
    }
}
