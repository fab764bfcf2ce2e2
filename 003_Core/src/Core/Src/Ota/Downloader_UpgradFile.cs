using System;
using System.IO;
using System.Net;
using CalvoRio.Saas;
using Core.Src.Comm;

namespace Core.Src.Ota
{
    /// <summary>
    /// 下载升级安装包到 Upgrade 目录，回报下载进度
    /// </summary>
    public class Downloader_UpgradFile
    {
        public string mToDownloadExe_FilePath = null;

        private readonly Action<String, int, String, int> mOnLoad;

        public Downloader_UpgradFile(Action<String, int, String, int> onLoad)
        {
            mOnLoad = onLoad;
        }

        public Boolean StartDownload(OtaInfo otaInfo, ref String errMsg)
        {
            // One id per call, shared by every progress callback of this download.
            string taskId = Guid.NewGuid().ToString();
            // The file name is the last segment of the URL path, placed in the Upgrade folder. The
            // URI is parsed before the try, so a malformed download_url throws to the caller
            // instead of returning false.
            string filePath = Path.Combine(GlobalFixedConfig.mUpgrade_FolderPath, Path.GetFileName(new Uri(otaInfo.download_url).LocalPath));
            try
            {
                WebRequest request = WebRequest.Create(otaInfo.download_url);
                using (WebResponse response = request.GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = new FileStream(filePath, FileMode.Create))
                {
                    long total = response.ContentLength, done = 0;
                    byte[] buffer = new byte[8192];
                    int read, lastProgress = -1;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        done += read;
                        // Uses long arithmetic: 4096 of 8192 bytes gives 50. Without a
                        // Content-Length (-1), progress stays 0 until the final "Finished" 100.
                        int progress = total > 0 ? (int)(done * 100 / total) : 0;
                        // Reports only when the integer percent changes, so there are at most 101
                        // "Downloading" callbacks.
                        if (progress != lastProgress)
                        {
                            mOnLoad?.Invoke(taskId, 0, "Downloading", progress);
                            lastProgress = progress;
                        }
                    }
                }
                mOnLoad?.Invoke(taskId, 0, "Finished", 100);
                mToDownloadExe_FilePath = filePath;
                return true;
            }
            catch (Exception e)
            {
                // On failure the path is cleared. Callers must check the return value before using
                // mToDownloadExe_FilePath.
                errMsg = e.Message;
                mToDownloadExe_FilePath = null;
                return false;
            }
        }
    }
}
