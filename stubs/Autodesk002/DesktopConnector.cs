// Stand-in for Autodesk Desktop Connector and its drive (DesktopConnectorInterop, Autodesk.DesktopConnector.API). The
// drive is a folder on this machine (DESKTOP_CONNECTOR_ROOT, else ~/DC) holding connector folders ("ACCDocs" is
// Autodesk Docs) with project folders in them. The cloud's side, who holds a lock on which file since when and each
// file's version, is kept in <drive>/.dcstate.json, read and written by every program using the drive. A sync uploads
// a file that changed since its last sync (its version goes up). Desktop Connector runs under the signed-in Autodesk ID.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Autodesk.AutoCAD.Internal;
using Autodesk.DesktopConnector.API;
using CollaborationUtils;
using Newtonsoft.Json;

namespace Autodesk.DesktopConnector.API
{
    public enum LockState { Unlocked, Mine, Others }

    public class LockStatus
    {
        public LockState State { get; set; }
        public string Owner { get; set; }
        public DateTime? Time { get; set; }
    }

    public class FileLockStatus
    {
        public LockStatus LockStatus { get; set; }
    }
}

namespace Autodesk.DesktopConnector.Helpers { internal static class NamespaceMarker { } }
namespace Autodesk.DesktopConnector.WinHttp.Common { internal static class NamespaceMarker { } }

namespace DesktopConnectorInterop
{
    public class DesktopConnectorDrive
    {
        public enum LockFileResult { None, Success, LockByMe, LockByOthers, Fail }

        /// <summary>One file's state in the cloud.</summary>
        private class FileState
        {
            public string LockedBy;
            public DateTime? LockedAt;
            public int Version = 1;
            public DateTime SyncedAt;
        }

        private static string Root => Path.GetFullPath(Environment.GetEnvironmentVariable("DESKTOP_CONNECTOR_ROOT")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "DC"));

        public string WorkspaceRoot => Root;

        /// <summary>The path relative to the drive ('/' separated), or null when it is not in the drive.</summary>
        protected static string Relative(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string full = Path.GetFullPath(path), root = Root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? full.Substring(root.Length).Replace('\\', '/') : null;
        }

        public static bool IsFileInDrives(string path) => Relative(path) != null;

        /// <summary>Whether the drive manages the file: a file in a project folder of a connector.</summary>
        public virtual bool Contains(string path) => Relative(path)?.Split('/').Length >= 3 && File.Exists(path);

        public ReturnCode GetAvailability() => !Directory.Exists(Root) ? ReturnCode.DesktopConnectorNotInstalled
            : WSUtils.IsLoggedIn() ? ReturnCode.SUCCESS : ReturnCode.DesktopConnectorNotConnected;

        public string GetItemId(string path) => Contains(path) ? "urn:dc:" + Relative(path) : null;

        public string GetProjectId(string path) => Contains(path) ? string.Join("/", Relative(path).Split('/').Take(2)) : null;

        public (LockFileResult, string, DateTime?) LockFile(string path, bool syncLockEnabled)
        {
            string me = WSUtils.UserName;
            if (me == null || !Contains(path)) return (LockFileResult.Fail, null, null);
            return Update(path, s =>
            {
                if (s.LockedBy == null)
                {
                    s.LockedBy = me;
                    s.LockedAt = DateTime.Now;
                    Notify($"{Relative(path)} locked by {me}");
                    return (LockFileResult.Success, me, s.LockedAt);
                }
                return (s.LockedBy == me ? LockFileResult.LockByMe : LockFileResult.LockByOthers, s.LockedBy, s.LockedAt);
            });
        }

        public bool UnLockFile(string path, bool syncLockEnabled, bool mustSyncBack)
        {
            string me = WSUtils.UserName;
            if (me == null || !Contains(path)) return false;
            return Update(path, s =>
            {
                if (s.LockedBy != me) return false;
                if (mustSyncBack) Sync(path, s);
                s.LockedBy = null;
                s.LockedAt = null;
                Notify($"{Relative(path)} unlocked (version {s.Version})");
                return true;
            });
        }

        public FileLockStatus GetFileLockStatus(string path)
        {
            string me = WSUtils.UserName;
            var status = new LockStatus();
            if (Contains(path))
                Update(path, s =>
                {
                    status.State = s.LockedBy == null ? LockState.Unlocked : s.LockedBy == me ? LockState.Mine : LockState.Others;
                    status.Owner = s.LockedBy;
                    status.Time = s.LockedAt;
                    return 0;
                });
            return new FileLockStatus { LockStatus = status };
        }

        /// <summary>Brings the file and the cloud up to date before it is next opened.</summary>
        public void SyncOnNextOpen(string path)
        {
            if (Contains(path)) Update(path, s => Sync(path, s));
        }

        /// <summary>The program closed these files: the drive syncs them.</summary>
        public void FilesClosedWithinRunningProcess(List<string> paths)
        {
            foreach (string path in paths) SyncOnNextOpen(path);
        }

        private static int Sync(string path, FileState s)
        {
            DateTime written = File.GetLastWriteTimeUtc(path);
            if (written == s.SyncedAt) return s.Version;
            s.SyncedAt = written;
            Notify($"{Relative(path)} uploaded (version {++s.Version})");
            return s.Version;
        }

        private static void Notify(string message) => Console.WriteLine("[Desktop Connector] " + message);

        /// <summary>Reads the drive's state file, changes the file's entry, writes it back, holding the state file meanwhile.</summary>
        private static T Update<T>(string path, Func<FileState, T> change)
        {
            string stateFile = Path.Combine(Root, ".dcstate.json"), key = Relative(path);
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using (var stream = new FileStream(stateFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                    {
                        string text = new StreamReader(stream).ReadToEnd();
                        var states = new Dictionary<string, FileState>(JsonConvert.DeserializeObject<Dictionary<string, FileState>>(text)
                            ?? new Dictionary<string, FileState>(), StringComparer.OrdinalIgnoreCase);
                        if (!states.TryGetValue(key, out FileState s))
                            states[key] = s = new FileState { SyncedAt = File.GetLastWriteTimeUtc(path) };
                        T result = change(s);
                        stream.SetLength(0);
                        var writer = new StreamWriter(stream);
                        writer.Write(JsonConvert.SerializeObject(states, Formatting.Indented));
                        writer.Flush();
                        return result;
                    }
                }
                catch (IOException) when (attempt < 50)
                {
                    Thread.Sleep(20);
                }
            }
        }
    }

    /// <summary>The Autodesk Docs connector of the drive.</summary>
    public class DocsDrive : DesktopConnectorDrive
    {
        public override bool Contains(string path) => base.Contains(path) && Relative(path).StartsWith("ACCDocs/", StringComparison.OrdinalIgnoreCase);
    }

    public static class DcDocsFile
    {
        /// <summary>Whether the file comes from Autodesk Docs (AutoCAD's own Docs support then handles it).</summary>
        public static bool isDCDOCSFileSource(string path) => new DocsDrive().Contains(path);
    }
}
