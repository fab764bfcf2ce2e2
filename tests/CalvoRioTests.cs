/*
 * Runs the CalvoRio client code against a local CloudServer and checks the results. The fixture
 * starts server.py under python3 on a free port, with a copy of its settings that points at a
 * fresh object-store folder. It also sets OSS_STAND_IN_URL to the server's /oss path, and restores
 * that variable when it is disposed. The tests sign in through ApiRequest with the DES-encrypted
 * password and upload a file to OSS, then compare the stored copy with the original. Other tests
 * check codes 1003 and 1002 and zip a folder. ApiRequest's URL and the environment variable are
 * process-wide, so tests that change them set them again or restore them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CalvoRio;
using CalvoRio.Helper;
using CalvoRio.Model;
using CalvoRio.Saas;
using DRAREVO.OSS;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts stubs/CloudServer on a free port (its settings copied with that port and a fresh object store
    /// folder) and routes the OSS stand-in to it; stops it at the end.
    /// </summary>
    public class CloudServerFixture : IDisposable
    {
        public readonly string Url;
        public readonly string Host;
        public readonly string OssFolder;
        private readonly string tempFolder;
        private readonly Process server;
        /// <summary>
        /// Read when the field is initialised, before the constructor overwrites the variable, so
        /// Dispose puts back the earlier value, or removes the variable if it was unset.
        /// </summary>
        private readonly string ossStandInUrl = Environment.GetEnvironmentVariable("OSS_STAND_IN_URL");

        public CloudServerFixture()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs one parent folder at a time from the test binaries until it reaches the
            // repository folder that holds stubs/CloudServer/server.py.
            while (!File.Exists(Path.Combine(root, "stubs", "CloudServer", "server.py")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            string serverFolder = Path.Combine(root, "stubs", "CloudServer");
            tempFolder = Path.Combine(Path.GetTempPath(), "CloudServer_" + Guid.NewGuid().ToString("N"));
            OssFolder = Path.Combine(tempFolder, "oss");
            Directory.CreateDirectory(tempFolder);

            JObject settings = JObject.Parse(File.ReadAllText(Path.Combine(serverFolder, "settings.json")));
            Host = settings["host"].ToString();
            // The port goes into the settings copy, so the server listens where Url points.
            int port = FreePort(Host);
            settings["port"] = port;
            settings["oss_folder"] = OssFolder;
            string settingsPath = Path.Combine(tempFolder, "settings.json");
            File.WriteAllText(settingsPath, settings.ToString());

            // Both paths are quoted so that folders with spaces still arrive as single arguments.
            server = Process.Start(new ProcessStartInfo("python3", string.Format("\"{0}\" \"{1}\"", Path.Combine(serverFolder, "server.py"), settingsPath)) { UseShellExecute = false });
            Url = string.Format("http://{0}:{1}", Host, port);
            Environment.SetEnvironmentVariable("OSS_STAND_IN_URL", Url + "/oss");
            // Polls with a TCP connect up to 100 times, 100 ms apart (about 10 s). The first
            // connection that succeeds returns from the constructor; if none does, the constructor
            // throws.
            for (int i = 0; i < 100; i++)
            {
                try { new TcpClient(Host, port).Close(); return; } catch (SocketException) { Thread.Sleep(100); }
            }
            throw new Exception("CloudServer did not start");
        }

        public static int FreePort(string host)
        {
            // Port 0 lets the system pick an unused port. The listener is stopped at once, so the
            // number is free but not held.
            TcpListener listener = new TcpListener(IPAddress.Parse(host), 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
            Environment.SetEnvironmentVariable("OSS_STAND_IN_URL", ossStandInUrl);
            // Deleting recursively removes the settings copy and every object the tests stored.
            Directory.Delete(tempFolder, true);
        }
    }

    public class CalvoRioTests : IClassFixture<CloudServerFixture>
    {
        // the try account of stubs/CloudServer/data.json
        private const string CompanyNo = "1001";
        private const string Account = "tester";
        private const string Password = "Vortex2024";

        private readonly CloudServerFixture cloud;

        public CalvoRioTests(CloudServerFixture cloud)
        {
            this.cloud = cloud;
        }

        private CloudResult<UserInfo> Login(string password)
        {
            // Setting the URL on every sign-in matters because ApiRequest keeps it in shared
            // static state. Login_ServiceUnreachable points it at a dead port, and the tests run
            // in no fixed order.
            ApiRequest.setCloudApiUrl(cloud.Url);
            return ApiRequest.login(CompanyNo, EncryptHelper.DesEncrypt(password, EncryptHelper.CLOUD_PASSWORD_DES_KEY), Account);
        }

        private static string TempFile(string name, string text)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void Login_RightPassword_GivesUserAndSession()
        {
            CloudResult<UserInfo> res = Login(Password);

            Assert.True(res.result, res.errorMsg);
            Assert.Equal(CompanyNo, res.data.companyNo);
            Assert.Equal(Account, res.data.account);
            Assert.False(string.IsNullOrEmpty(res.data.sessionId));
        }

        [Fact]
        public void Login_WrongPassword_Fails()
        {
            CloudResult<UserInfo> res = Login("not-the-password");

            Assert.False(res.result);
            Assert.Equal("wrong password", res.errorMsg);
        }

        [Fact]
        public void Login_ServiceUnreachable_FailsWithMessage()
        {
            // A port fresh from FreePort has no listener, so the login request cannot connect.
            ApiRequest.setCloudApiUrl(string.Format("http://{0}:{1}", cloud.Host, CloudServerFixture.FreePort(cloud.Host)));
            CloudResult<UserInfo> res = ApiRequest.login(CompanyNo, EncryptHelper.DesEncrypt(Password, EncryptHelper.CLOUD_PASSWORD_DES_KEY), Account);

            Assert.False(res.result);
            Assert.False(string.IsNullOrEmpty(res.errorMsg));
        }

        [Fact]
        public void UploadFileToOSS_SignedIn_ObjectInStore()
        {
            Assert.True(Login(Password).result);
            string file = TempFile("room.pts", "1 2 3\n4 5 6\n");
            int code = 0;

            // The last argument is passed only here; UploadFileToOSS_MissingFile_Code1003 and
            // UploadFileToOSS_StoreUnreachable_Code1002 leave it at its default.
            UploadFileInfo info = AliYunUpLoad.uploadFileToOSS(file, "", "task1", "c1", ref code, "pts", "modeling", true);

            Assert.Equal(0, code);
            // The expected key is the fixed prefix, then the fourth argument, the third, the
            // seventh and the file name: c1/task1/modeling/room.pts.
            Assert.Equal("lanterio/c1/task1/modeling/room.pts", info.file_url);
            // The server keeps each object as a file at OssFolder/<BucketName>/<key>, with the
            // bucket name taken from the test's app settings.
            string stored = Path.Combine(cloud.OssFolder, System.Configuration.ConfigurationManager.AppSettings["BucketName"], info.file_url);
            Assert.Equal(File.ReadAllText(file), File.ReadAllText(stored));
        }

        [Fact]
        public void UploadFileToOSS_MissingFile_Code1003()
        {
            int code = 0;

            // A random GUID name under the temp folder names a file that does not exist. This test
            // does not sign in before expecting 1003.
            UploadFileInfo info = AliYunUpLoad.uploadFileToOSS(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), "", "task1", "c1", ref code, "pts", "modeling");

            Assert.Null(info);
            Assert.Equal(1003, code);
        }

        [Fact]
        public void UploadFileToOSS_StoreUnreachable_Code1002()
        {
            Assert.True(Login(Password).result);
            string file = TempFile("room.pts", "1 2 3\n");
            int code = 0;
            string storeUrl = Environment.GetEnvironmentVariable("OSS_STAND_IN_URL");
            // Only this test's store URL points at a dead port. The finally block restores it so
            // later tests reach the fixture's store again.
            Environment.SetEnvironmentVariable("OSS_STAND_IN_URL", string.Format("http://{0}:{1}/oss", cloud.Host, CloudServerFixture.FreePort(cloud.Host)));
            try
            {
                UploadFileInfo info = AliYunUpLoad.uploadFileToOSS(file, "", "task1", "c1", ref code, "pts", "modeling");

                Assert.Null(info);
                Assert.Equal(1002, code);
            }
            finally
            {
                Environment.SetEnvironmentVariable("OSS_STAND_IN_URL", storeUrl);
            }
        }

        [Fact]
        public void ZipFiles_Folder_EntriesReadBack()
        {
            // TempFile creates a fresh folder, and that whole folder is zipped. The archive is
            // written beside it as a sibling, so it is not part of its own input.
            string folder = Path.GetDirectoryName(TempFile("a.txt", "first"));
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "sub", "b.txt"), "second");
            string zipPath = folder + ".zip";

            Assert.True(IOHelper.zipFiles(new[] { folder }, zipPath));

            string name = Path.GetFileName(folder);
            using (ZipFile zip = new ZipFile(zipPath))
            {
                // Two entries means only the files are stored, with no directory entries. Each
                // entry name starts with the zipped folder's own name.
                Assert.Equal(2, zip.Count);
                Assert.Equal("first", new StreamReader(zip.GetInputStream(zip.GetEntry(name + "/a.txt"))).ReadToEnd());
                Assert.Equal("second", new StreamReader(zip.GetInputStream(zip.GetEntry(name + "/sub/b.txt"))).ReadToEnd());
            }
        }
    }
}
