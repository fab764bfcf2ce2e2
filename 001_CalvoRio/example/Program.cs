using System;
using System.Configuration;
using System.IO;
using CalvoRio;
using CalvoRio.Helper;
using CalvoRio.Model;
using CalvoRio.Saas;
using DRAREVO.OSS;

namespace CalvoRioExample
{
    /// <summary>
    /// The CalvoRio library's example: zips a folder (IOHelper) and uploads the zip to OSS (AliYunUpLoad),
    /// after signing in to the cloud account service for the STS keys. CloudApiUrl and BucketName come
    /// from App.config. Usage: CalvoRioExample.exe companyNo account password folder
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            string companyNo = args[0], account = args[1], password = args[2], folder = Path.GetFullPath(args[3]);

            ApiRequest.setCloudApiUrl(ConfigurationManager.AppSettings["CloudApiUrl"]);
            CloudResult<UserInfo> login = ApiRequest.login(companyNo, EncryptHelper.DesEncrypt(password, EncryptHelper.CLOUD_PASSWORD_DES_KEY), account);
            if (!login.result)
            {
                Console.WriteLine("login failed: " + login.errorMsg);
                return 1;
            }

            string zipPath = folder.TrimEnd(Path.DirectorySeparatorChar) + ".zip";
            if (!IOHelper.zipFiles(new[] { folder }, zipPath))
            {
                Console.WriteLine("zip failed: " + zipPath);
                return 1;
            }
            Console.WriteLine("zipped: " + zipPath);

            string objectName = AliYunUpLoad.uploadFile(zipPath, "example", login.data.companyNo);
            Console.WriteLine(objectName != string.Empty ? "uploaded: " + objectName : "upload failed");
            return objectName != string.Empty ? 0 : 1;
        }
    }
}
