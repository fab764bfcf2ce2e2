// Tests of AutoCAD's home-page and cloud-collaboration modules (002): ExtensionApplication started once as the host
// starts it, with the Desktop Connector drive, the sign-in and the registry in a temporary folder (HOME, XDG_CONFIG_HOME,
// DESKTOP_CONNECTOR_ROOT); the document tracking driven by opening, saving and closing drawings; the home page's
// callbacks called by name as the page calls them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppHomeInterop;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Internal;
using Autodesk.DesktopConnector.API;
using CollaborationInterop;
using CollaborationJavaScript;
using DesktopConnectorInterop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Forms = System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// xUnit never runs two classes of one collection side by side, so these tests cannot overlap
    /// with the other "Host" classes that share the process-wide document manager, environment
    /// variables and sign-in.
    /// </summary>
    [Collection("Host")]
    public class Module002Tests
    {
        /// <summary>
        /// This is the reply the home-page callbacks give on success. Tests compare whole strings,
        /// so a reply with any extra field does not count as Ok.
        /// </summary>
        const string Ok = "{\"returnCode\":0}";
        /// <summary>
        /// Tmp is a fixed folder under the system temp path. The static constructor deletes and
        /// rebuilds it, so no drive, sign-in or registry state carries over from an earlier run.
        /// </summary>
        static readonly string Tmp = Path.Combine(Path.GetTempPath(), "VORTEX-Module002Tests");
        /// <summary>
        /// Plan lies under DC/ACCDocs/ProjA, inside the folder given as DESKTOP_CONNECTOR_ROOT, so
        /// it is treated as a drive document with locks. Local lies outside that folder.
        /// </summary>
        static readonly string Plan = Path.Combine(Tmp, "DC", "ACCDocs", "ProjA", "plan.dwg");
        static readonly string Local = Path.Combine(Tmp, "local.dwg");
        /// <summary>
        /// AppData becomes XDG_CONFIG_HOME. The tests below look for LoginState.txt and
        /// Waypoints.log under it.
        /// </summary>
        static readonly string AppData = Path.Combine(Tmp, "home", ".config");
        static readonly DocumentCollection Docs = Application.DocumentManager;

        /// <summary>
        /// The static constructor runs once, before the first test of the class. The environment,
        /// both drawings and the sign-in are all in place before Initialize is called, as the host
        /// would find them.
        /// </summary>
        static Module002Tests()
        {
            // Recursive delete clears whatever an earlier run left behind.
            if (Directory.Exists(Tmp)) Directory.Delete(Tmp, true);
            Environment.SetEnvironmentVariable("HOME", Path.Combine(Tmp, "home"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
            Environment.SetEnvironmentVariable("DESKTOP_CONNECTOR_ROOT", Path.Combine(Tmp, "DC"));
            // Creates the DC/ACCDocs/ProjA chain so that SaveAs has a folder to write Plan into.
            Directory.CreateDirectory(Path.GetDirectoryName(Plan));
            // new Database(true, false) builds a default drawing with no document attached. Saving
            // it gives the tests real files to open.
            new Database(true, false).SaveAs(Plan, DwgVersion.Current);
            new Database(true, false).SaveAs(Local, DwgVersion.Current);
            // Signs in before Initialize so that start-up already sees a signed-in user.
            SignIn("tester");
            new ExtensionApplication().Initialize();
        }

        /// <summary>
        /// Puts the name into Editor.Input for the login prompt to read. The assert fails the
        /// calling test if Login returns false.
        /// </summary>
        static void SignIn(string user)
        {
            Editor.Input.Add(user);
            Assert.True(WSUtils.Login());
        }

        /// <summary>Closes the dialogs shown meanwhile (from a timer, within their modal loop) and keeps their titles.</summary>
        static Forms.Timer DialogCloser(List<string> titles)
        {
            // A Forms.Timer ticks through the UI message loop, so its ticks still fire while a
            // modal dialog runs its own loop. Every 100 ms each open form is closed and its title
            // kept.
            var timer = new Forms.Timer { Interval = 100 };
            // ToList copies OpenForms first, because closing a form removes it from that
            // collection during the loop.
            timer.Tick += (s, e) => Forms.Application.OpenForms.Cast<Forms.Form>().ToList().ForEach(f => { titles.Add(f.Text); f.Close(); });
            timer.Start();
            return timer;
        }

        [Fact]
        public void Documents_InDriveLockedAndSyncedBack_LockedByOthersReadOnly_LocalUntouched()
        {
            // Events are kept in arrival order. The assertions below index into that order (Last,
            // Skip(3)).
            var states = new List<FileLockStateEventArgs>();
            EventNotifier.Instance.FileLockStateChanged += states.Add;
            var drive = new DocsDrive();
            // Opening a drive document takes the cloud lock for the signed-in user, "tester".
            Document doc = Docs.Open(Plan);
            Assert.Equal(LockState.Mine, drive.GetFileLockStatus(Plan).LockStatus.State);
            // Saving back to the same path is the sync. Closing afterwards must release the lock.
            doc.Database.SaveAs(Plan, DwgVersion.Current);
            doc.CloseAndDiscard();
            Assert.Equal(LockState.Unlocked, drive.GetFileLockStatus(Plan).LockStatus.State);
            // So far exactly two events: lock by me on open, unlock on close.
            Assert.Equal(new[] { FileLockState.CloudLockByMe, FileLockState.CloudUnLock }, states.Select(s => s.State).ToArray());

            // alice signs in and takes the lock, then tester signs back in. The next open
            // therefore finds the file locked by someone else.
            SignIn("alice");
            drive.LockFile(Plan, true);
            SignIn("tester");
            var titles = new List<string>();
            // The using block stops the timer once Open returns. Inside Open, the "Drawing Locked"
            // message is shown and closed by the timer.
            using (DialogCloser(titles)) doc = Docs.Open(Plan);
            Assert.True(doc.IsReadOnly);
            Assert.Equal(new[] { "Drawing Locked" }, titles);
            // The third event names alice as the lock owner.
            Assert.Equal((FileLockState.CloudLockByOthers, "alice"), (states.Last().State, states.Last().LockOwner));
            doc.CloseAndDiscard();
            // Closing a read-only copy leaves the other user's lock in place.
            Assert.Equal(LockState.Others, drive.GetFileLockStatus(Plan).LockStatus.State);

            // Local is outside the drive. Opening and saving it each raise a LocalFile event and
            // no lock is taken.
            doc = Docs.Open(Local);
            doc.Database.SaveAs(Local, DwgVersion.Current);
            doc.CloseAndDiscard();
            EventNotifier.Instance.FileLockStateChanged -= states.Add;
            // Skip(3) passes over the three drive events (lock, unlock, locked by others), which
            // leaves the two LocalFile events.
            Assert.Equal(new[] { FileLockState.LocalFile, FileLockState.LocalFile }, states.Skip(3).Select(s => s.State).ToArray());
        }

        /// <summary>Runs the host example with Desktop Connector file locking on (DCDOCSSUPPORT 129) and the modules loaded, on the typed lines.</summary>
        static void Host(params string[] lines)
        {
            // Walks up from the test binaries to the first folder that holds build.sh and uses it
            // as the root for the host and module paths.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "build.sh"))) root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            // Runs AcadHost.exe under mono with standard input and output redirected, so commands
            // can be typed into it.
            var start = new System.Diagnostics.ProcessStartInfo("mono", "\"" + Path.Combine(root, "out/bin/AcadHost/AcadHost.exe") + "\"")
                { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            using (var host = System.Diagnostics.Process.Start(start))
            {
                // The first two lines set DCDOCSSUPPORT to 129 and NETLOAD the module. The
                // caller's lines follow, each ending in a newline.
                host.StandardInput.Write("SETVAR DCDOCSSUPPORT 129\nNETLOAD " + Path.Combine(root, "out/bin/AppHomeInterop/AppHomeInterop.dll") + "\n" + string.Join("\n", lines) + "\n");
                // Closing input marks the end of the script, so the host can finish and exit.
                host.StandardInput.Close();
                // Output is drained before waiting, so a full output pipe cannot block the child
                // while the test waits for it.
                host.StandardOutput.ReadToEnd();
                // Fails if the host has not exited within 60 seconds.
                Assert.True(host.WaitForExit(60000));
            }
        }

        [Fact]
        public void FileOperations_LockedByMeInASessionThatEnded_UnlockedOnClose()
        {
            // A separate drawing keeps these lock states apart from Plan's.
            string dwg = Path.Combine(Tmp, "DC", "ACCDocs", "ProjA", "left.dwg");
            new Database(true, false).SaveAs(dwg, DwgVersion.Current);
            var drive = new DocsDrive();
            // The first session opens the file and exits without CLOSE. The lock it took is still
            // held afterwards.
            Host("OPEN " + dwg);
            Assert.Equal(LockState.Mine, drive.GetFileLockStatus(dwg).LockStatus.State);
            // A second session opens the same file and closes it, and that close releases the
            // earlier lock.
            Host("OPEN " + dwg, "CLOSE");
            Assert.Equal(LockState.Unlocked, drive.GetFileLockStatus(dwg).LockStatus.State);
        }

        [Fact]
        public void BindHomePageEvents_PageHearsLastDrawingClose_UntilUnbound()
        {
            var scripts = new List<string>();
            // Collects every script the module sends to the home page.
            HomePageInterop.PageScript += scripts.Add;
            // Binding turns on notice of document changes to the page.
            Assert.Equal(Ok, HomePageJS.BindHomePageEvents("{}"));
            // Closing every document sends exactly one homePageActivated script, as the next
            // assert checks.
            foreach (Document doc in Docs) doc.CloseAndDiscard();
            Assert.Equal(new[] { "acad_home.homePageActivated()" }, scripts);
            // Unbinding still returns Ok when its argument is not JSON.
            Assert.Equal(Ok, HomePageJS.UnbindHomePageEvents("not json"));
            // After unbinding, creating and closing a document sends no further script. The second
            // new document stays open.
            Docs.AppContextNewDocument(null).CloseAndDiscard();
            Docs.AppContextNewDocument(null);
            HomePageInterop.PageScript -= scripts.Add;
            Assert.Single(scripts);
        }

        [Fact]
        public void AcLogin_SignsIn_CancelledIsInvalidLogon()
        {
            // Removing the stored login state under AppData makes AcLogin prompt for a sign-in
            // again.
            File.Delete(Path.Combine(AppData, "Autodesk", "Web Services", "LoginState.txt"));
            // An empty answer to the sign-in prompt comes back as returnCode 2.
            Editor.Input.Add("");
            Assert.Equal("{\"returnCode\":2}", HomePageJS.AcLogin("{}"));
            Editor.Input.Add("tester");
            Assert.Equal(Ok, HomePageJS.AcLogin("{}"));
            Assert.True(WSUtils.IsLoggedIn());
        }

        [Fact]
        public void OpenDrawing_OpensFileAsAsked_MissingFileFails()
        {
            // Opens Local read-only, as asked by forReadOnly.
            Assert.Equal(Ok, HomePageJS.OpenDrawing(JsonConvert.SerializeObject(new { fileName = Local, forReadOnly = true })));
            Assert.Equal((Local, true), (Docs.MdiActiveDocument.Database.Filename, Docs.MdiActiveDocument.IsReadOnly));
            Docs.MdiActiveDocument.CloseAndDiscard();
            // A missing file gives returnCode 3 plus further fields, so only the prefix is
            // compared.
            Assert.StartsWith("{\"returnCode\":3,", HomePageJS.OpenDrawing("{\"fileName\":\"/nowhere/none.dwg\"}"));
        }

        [Fact]
        public void CreateDrawingFromTemplate_AddsTemplateToMruLists_CancelAborts()
        {
            // The expected template path is built from LOCALROOTPREFIX, the folder the template
            // dialog resolves "acadiso.dwt" against.
            string template = Path.Combine((string)Application.GetSystemVariable("LOCALROOTPREFIX"), "Template", "acadiso.dwt");
            Editor.Input.Add("acadiso.dwt");
            int count = Docs.Count;
            // The typed answer is taken as the chosen template, and exactly one new document
            // appears.
            Assert.Equal("{\"returnCode\":0,\"message\":\"Drawing created.\"}", HomePageJS.CreateDrawingFromTemplateDlg("{}"));
            Assert.Equal(count + 1, Docs.Count);
            Docs.MdiActiveDocument.CloseAndDiscard();
            // Both the MRU list and the shared MRU list now begin with the template's full path.
            // The shared call accepts an empty argument.
            Assert.Equal(template, (string)JObject.Parse(HomePageJS.GetMRUTemplates("{}"))["result"][0]["fullPath"]);
            Assert.Equal(template, (string)JObject.Parse(HomePageJS.GetSharedMRUTemplates(""))["result"][0]["fullPath"]);
            Assert.Equal("{\"returnCode\":0,\"message\":\"Template has been added to MRU List\"}", HomePageJS.UpdateMRUTemplates("{}"));
            // An empty answer cancels the dialog. That still returns code 0, with an "Aborted by
            // user." message.
            Editor.Input.Add("");
            Assert.Equal("{\"returnCode\":0,\"message\":\"Aborted by user.\"}", HomePageJS.CreateDrawingFromTemplateDlg("{}"));
        }

        [Fact]
        public void GetHelpBaseUrl_EndsWithSlash()
        {
            Assert.Equal("https://help.autodesk.com/view/ACD/2024/ENU/", (string)JObject.Parse(HomePageJS.GetHelpBaseUrl(""))["result"]["url"]);
        }

        [Fact]
        public void WaypointReached_SentToTelemetryWithItsAttributes_BadJsonIsError()
        {
            // The waypoint's attributes are logged under keys made of the waypoint name, a dot and
            // the attribute name, as the next assert reads them.
            Assert.Equal(Ok, HomePageJS.WaypointReached("{\"name\":\"HomePageOpened\",\"attributes\":{\"tab\":\"recent\",\"count\":3}}"));
            // Only the last line of the log belongs to this call.
            var line = JObject.Parse(File.ReadLines(Path.Combine(AppData, "Autodesk", "CIP", "Waypoints.log")).Last());
            Assert.Equal(("HomePageOpened", "recent", "3"), ((string)line["name"], (string)line["attributes"]["HomePageOpened.tab"], (string)line["attributes"]["HomePageOpened.count"]));
            // With no name, the reply is returnCode 1.
            Assert.StartsWith("{\"returnCode\":1,", HomePageJS.WaypointReached("{\"attributes\":{}}"));
        }

        [Fact]
        public void WriteTestResult_AppendsToLog_BadJsonThrows()
        {
            string args = "{\"fileName\":\"home.json\",\"append\":true,\"testResult\":{\"test\":\"open\"}}";
            // Replace turns append to false, so the first write starts the file anew and the
            // second appends to it, leaving two entries.
            Assert.Equal(Ok, HomePageJS.WriteTestResult(args.Replace("true", "false")));
            Assert.Equal(Ok, HomePageJS.WriteTestResult(args));
            Assert.Equal(2, JArray.Parse(File.ReadAllText(Path.Combine(Path.GetTempPath(), "JSTestHomePage\\\\logs", "home.json"))).Count);
            // Text that is not JSON throws instead of returning an error code.
            Assert.ThrowsAny<JsonException>(() => HomePageJS.WriteTestResult("nonsense"));
        }
    }
}
