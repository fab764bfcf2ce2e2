// Stand-in for Autodesk's CollaborationUtils library: return codes, the proxy holder through which the collaboration
// modules call back into the host application (IProxy, Proxy.Instance), telemetry waypoints sent to the Customer
// Involvement Program (CipUtils, written to <ApplicationData>/Autodesk/CIP/Waypoints.log), the log, the record of files
// this machine locked (FileLockLogger) and the registry look-ups (Desktop Connector's root, the help address).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Newtonsoft.Json;

namespace CollaborationUtils
{
    public enum ReturnCode
    {
        SUCCESS = 0,
        Success = SUCCESS,
        InternalError = 1,
        InvalidLogonStatus = 2,
        FailedOpenFileError = 3,
        RegistryOperationError = 4,
        DesktopConnectorNotInstalled = 10,
        DesktopConnectorNotConnected = 11,
    }

    public enum JSCallbackIndex { HomePageActivated }
    public enum LogType { Information, Warning, Error }
    public enum WaypointNames { CloudCollabSystemVariables, OpenSheetSet, CreateSheetSet, AutoCadLockSheetSet, LockSheetSet }
    public enum WaypointAttributes { SyncLockOption, UnlockModifiedOption, IsCloud, DCItemId, ProjectId }

    public class ErrorInfo { }

    /// <summary>What the collaboration modules ask of the host application.</summary>
    public abstract class IProxy
    {
        public abstract void WayPointReached(AdpWaypoint wp);
        public abstract ErrorInfo GetErrorInfo(ReturnCode errorCode);
        public abstract string GetJSCallbackFuncName(JSCallbackIndex index);

        public virtual void DowngradeDocOpen(Document doc) => doc.DowngradeDocOpen(false);

        /// <summary>The files the drawing depends on (xrefs, images); the stand-in's drawings attach none.</summary>
        public virtual List<string> GetReferenceFiles(Database db) => new List<string>();
    }

    public static class Proxy
    {
        public static IProxy Instance { get; set; }
    }

    public class AdpWaypoint
    {
        public string Name { get; }
        public Dictionary<string, object> Attributes { get; } = new Dictionary<string, object>();
        public AdpWaypoint(string name) { Name = name; }
        public AdpWaypoint(WaypointNames name) : this(name.ToString()) { }
        public void addAttribute<T>(WaypointAttributes key, T value) => addAttribute(key.ToString(), value);
        public void addAttribute<T>(string key, T value) => Attributes[key] = value;
        public bool isAttribute<T>(string key) => Attributes.TryGetValue(key, out object value) && value is T;
        public T getAttributeValue<T>(string key) => (T)Attributes[key];
        /// <summary>Hands the waypoint to the host application (which sends it on to the telemetry).</summary>
        public void reached() => Proxy.Instance?.WayPointReached(this);
    }

    internal static class Folders
    {
        internal static string Of(string name) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk", name);
    }

    public class CipUtils
    {
        private static readonly CipUtils sInstance = new CipUtils();
        private static string Folder => Folders.Of("CIP");
        public static CipUtils Instance() => sInstance;

        public bool IsOperational()
        {
            try { Directory.CreateDirectory(Folder); return true; }
            catch (Exception) { return false; }
        }

        public void WaypointReachedWithAttributes(string name, string parent, Dictionary<string, string> attributes)
        {
            string line = JsonConvert.SerializeObject(new { time = DateTime.UtcNow, name, parent, attributes });
            File.AppendAllText(Path.Combine(Folder, "Waypoints.log"), line + Environment.NewLine);
        }
    }

    public class Logger
    {
        public static Logger Instance { get; } = new Logger();

        public void Log(LogType type, string message)
        {
            Directory.CreateDirectory(Folders.Of("CloudCollaboration"));
            File.AppendAllText(Path.Combine(Folders.Of("CloudCollaboration"), "CloudCollaboration.log"), $"{DateTime.Now:s} {type}: {message}{Environment.NewLine}");
        }
    }

    /// <summary>The drawings this machine locked in Desktop Connector, kept across sessions until it unlocks them.</summary>
    public static class FileLockLogger
    {
        private static string LogFile => Path.Combine(Folders.Of("CloudCollaboration"), "LockedFiles.txt");
        private static List<string> Read() => File.Exists(LogFile) ? File.ReadAllLines(LogFile).ToList() : new List<string>();

        public static bool IsFileLocked(string filePath) => Read().Contains(filePath, StringComparer.OrdinalIgnoreCase);

        public static void LockFile(string filePath)
        {
            if (IsFileLocked(filePath)) return;
            Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
            File.AppendAllLines(LogFile, new[] { filePath });
        }

        public static void UnlockFile(string filePath)
        {
            var files = Read();
            if (files.RemoveAll(f => string.Equals(f, filePath, StringComparison.OrdinalIgnoreCase)) > 0) File.WriteAllLines(LogFile, files);
        }
    }

    public static class RegistryUtils
    {
        /// <summary>Desktop Connector's workspace folder as its setup recorded it.</summary>
        public static string GetRootFolder()
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Autodesk\Desktop Connector"))
                return key?.GetValue("WorkspaceRoot") as string;
        }

        /// <summary>The product's online help address: the profile's setting, else Autodesk's help site for the product.</summary>
        public static string GetHelpBaseUrl()
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(HostApplicationServices.Current.UserRegistryProductRootKey + @"\General"))
                return key?.GetValue("HelpBaseUrl") as string ?? "https://help.autodesk.com/view/ACD/2024/ENU";
        }
    }
}
