/*
 * Wraps one OssClient bound to a single bucket. The constructor picks the endpoint, key pair and
 * bucket from one of four static config classes according to the enum. The two methods copy a
 * local file to an object name, or an object back to a local file, and turn any exception into
 * false without logging it.
 */
using System;
using System.IO;
using Aliyun.OSS;
using Core.Src.Comm;

namespace Core.Src.Saas
{
    /// <summary>
    /// 阿里云OSS上传下载：按 AlyConfigEnum 读取对应 Aly*Config.json 配置
    /// </summary>
    public class Aly
    {
        public static string mUpload2Oss_DirName = "Sketch";

        private readonly OssClient mOssClient;
        private readonly string mBucketName;

        public Aly(AlyConfigEnum alyConfigEnum)
        {
            string endPoint, appId, appSecret;
            switch (alyConfigEnum)
            {
                case AlyConfigEnum.AlyCadConfig:
                    (endPoint, appId, appSecret, mBucketName) = (AlyCadConfig.mEndPoint, AlyCadConfig.mAppId, AlyCadConfig.mAppSecret, AlyCadConfig.mBucketName);
                    break;
                case AlyConfigEnum.AlyUcl360Config:
                    (endPoint, appId, appSecret, mBucketName) = (AlyUcl360Config.mEndPoint, AlyUcl360Config.mAppId, AlyUcl360Config.mAppSecret, AlyUcl360Config.mBucketName);
                    break;
                case AlyConfigEnum.AlyUcl360DevConfig:
                    (endPoint, appId, appSecret, mBucketName) = (AlyUcl360DevConfig.mEndPoint, AlyUcl360DevConfig.mAppId, AlyUcl360DevConfig.mAppSecret, AlyUcl360DevConfig.mBucketName);
                    break;
                // Every enum value not listed above falls back to the Ccs configuration, not just
                // a single value.
                default:
                    (endPoint, appId, appSecret, mBucketName) = (AlyCcsConfig.mEndPoint, AlyCcsConfig.mAppId, AlyCcsConfig.mAppSecret, AlyCcsConfig.mBucketName);
                    break;
            }
            // The config values are read once, here. Later changes to the static config classes do
            // not reach this client.
            mOssClient = new OssClient(endPoint, appId, appSecret);
        }

        public bool Upload2Aly(string file_FilePath, string objName)
        {
            try
            {
                // PutObject with a file path uploads the whole file under objName and replaces any
                // existing object with that name.
                mOssClient.PutObject(mBucketName, objName, file_FilePath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool DownloadFromAly(string objName, string file_FilePath)
        {
            try
            {
                OssObject ossObject = mOssClient.GetObject(mBucketName, objName);
                // FileMode.Create overwrites an existing local file, and both streams are disposed
                // even when copying throws.
                using (Stream content = ossObject.Content)
                using (FileStream fs = new FileStream(file_FilePath, FileMode.Create))
                {
                    content.CopyTo(fs);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
