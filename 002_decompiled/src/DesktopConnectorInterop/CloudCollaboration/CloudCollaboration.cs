using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Internal.InfoCenter;
using CollaborationUtils;
using DesktopConnectorInterop;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices.Internal;
using Autodesk.DesktopConnector.WinHttp.Common;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using System.Globalization;
using Autodesk.AutoCAD;
namespace CollaborationInterop
{
    /// <summary>
    /// Tracks cloud drawings' lock state in drawingMap and drives lock, unlock and sync through
    /// DocsDrive. With DCDOCSSUPPORT bit 1 set, locks are taken before opening via FileOperations
    /// events and can veto the open. Otherwise they are taken after the document is created and
    /// refusals downgrade the document.
    /// </summary>
    public static class CloudCollaboration
    {
        private static SheetSets _SheetSets = null;
        private static DocsDrive Drive = new DocsDrive();
        private static Autodesk.AutoCAD.Runtime.FileOperations FileOps = new Autodesk.AutoCAD.Runtime.FileOperations();
        /// <summary>
        /// Keys are always lower-cased with the invariant culture; every lookup must lower-case the
        /// same way or it will miss.
        /// </summary>
        private static Dictionary<string, FileLockState> drawingMap = new Dictionary<string, FileLockState>();
        private static bool unlockRespectModified = true;
        /// <summary>
        /// null means the system variable has not been read yet. Once read, the value is kept for
        /// the process, so later changes to DCDOCSSUPPORT are not seen.
        /// </summary>
        private static bool? m_bIsDcDocSupportEnabled = null;
        private static bool? m_bIsDcDocsSupportFileLockingEnabled = null;
        internal static SyncLockOption syncLockOption = SyncLockOption.Enable; 
        private static ModifiedDwgData modifiedCloudDwgData = new ModifiedDwgData();
        private static List<string> pathsBeingSaved = new List<string>();
        private static Dictionary<Database, string> dbPathsBeingSaved = new Dictionary<Database, string>();

        static CloudCollaboration()
        {
            try
            {
                // Any failure, such as a non-short value, is swallowed and leaves the defaults
                // Enable and true. A short outside 0–2 is kept as is and matches none of the named
                // options.
                var syncLockObj = Autodesk.AutoCAD.ApplicationServices.Core.Application.TryGetSystemVariable("CloudCollabSyncLockOption");
                if (syncLockObj != null)
                {
                    syncLockOption = (SyncLockOption)((short)syncLockObj);
                }
                var unlockModifiedObj = Autodesk.AutoCAD.ApplicationServices.Core.Application.TryGetSystemVariable("CloudCollabModifiedOption");
                if (unlockModifiedObj != null)
                {
                    unlockRespectModified = ((short)unlockModifiedObj) != 0;
                }
            }
            catch (Exception)
            {
            }
        }

        public static bool isDCDocSupportEnabled
        {
            get
            {
                if (!m_bIsDcDocSupportEnabled.HasValue)
                {
                    var dcDocSupportFlag = Autodesk.AutoCAD.ApplicationServices.Core.Application.TryGetSystemVariable("DCDOCSSUPPORT");
                    if (dcDocSupportFlag == null)
                    {
                        m_bIsDcDocSupportEnabled = false;
                    }
                    else
                    {
                        // Bit value 1. A missing variable means off. Example: 129 (128 | 1)
                        // enables both this and file locking.
                        m_bIsDcDocSupportEnabled = (((Int16)dcDocSupportFlag & 1) == 1);
                    }
                }
                return m_bIsDcDocSupportEnabled.Value;
            }
        }

        public static bool isDcDocsSupportFileLockingEnabled
        {
            get
            {
                if (!m_bIsDcDocsSupportFileLockingEnabled.HasValue)
                {
                    var dcDocSupportFlag = Autodesk.AutoCAD.ApplicationServices.Core.Application.TryGetSystemVariable("DCDOCSSUPPORT");
                    if (dcDocSupportFlag == null)
                    {
                        // A missing variable defaults to on here, the opposite of the bit-1
                        // default. Bit value 128.
                        m_bIsDcDocsSupportFileLockingEnabled = true;
                    }
                    else
                    {
                        m_bIsDcDocsSupportFileLockingEnabled = (((Int16)dcDocSupportFlag & 128) == 128);
                    }
                }
                return m_bIsDcDocsSupportFileLockingEnabled.Value;
            }
        }


        /// <summary>
        /// Initialize the cloud collaboration plugin.
        ///  The plugin will track the cloud documents open/close, 
        ///  trigger the ror/rol when necessary, 
        ///  lock/unlock the cloud document 
        ///  and sync the cloud reference files, 
        ///  It'll also hook the cloud collaboration event in the real time.
        /// </summary>
        /// <param name="proxy">The proxy help to call acad api for adp plugin </param>
        public static void Initialize(CollaborationUtils.IProxy proxy)
        {
            AcadApp.DocumentManager.DocumentCreated += DocumentManager_DocumentCreated;
            AcadApp.DocumentManager.DocumentCreated += DocumentManager_DocumentCreated_Database;
            AcadApp.DocumentManager.DocumentCreated += DocumentManager_DocumentCreated_ReportRelatedData;
            AcadApp.DocumentManager.DocumentActivated += DocumentManager_DocumentActivated;
            AcadApp.DocumentManager.DocumentToBeDestroyed += DocumentManager_DocumentToBeDestroyed;
            AcadApp.DocumentManager.DocumentDestroyed += DocumentManager_DocumentDestroyed;

            // These subscriptions depend on the cached flag, so Terminate's matching check always
            // removes exactly what was added.
            if (isDCDocSupportEnabled)
            {
                FileOps.FileWillOpen += FileOperations_FileWillOpen;
                FileOps.FileOpenAborted += FileOperations_FileOpenAborted;
                FileOps.FileHasClosed += FileOperations_FileHasClosed;
            }

            // Handlers subscribed above call Proxy.Instance for downgrades and reference lookups,
            // so it has to be set before any of them runs.
            CollaborationUtils.Proxy.Instance = proxy;
            AddFolderToCommonDialogs();

            // log syncLockOption and unlockRespectModified
            CollaborationUtils.AdpWaypoint wp = new CollaborationUtils.AdpWaypoint(CollaborationUtils.WaypointNames.CloudCollabSystemVariables);
            wp.addAttribute(CollaborationUtils.WaypointAttributes.SyncLockOption, syncLockOption.ToString());
            wp.addAttribute(CollaborationUtils.WaypointAttributes.UnlockModifiedOption, unlockRespectModified);
            wp.reached();

            // Documents already open missed DocumentCreated, so only their save handlers are
            // attached here; they get no lock on open.
            foreach (Document doc in Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager)
            {
                addDatabaseEventHandler(doc.Database);
            }

            _SheetSets = new SheetSets();
            _SheetSets.RegisterSheetSetMgrEvents();
        }

        private static void FileOperations_FileOpenAborted(FileOperationsEventArgs e)
        {
            // DCDOCS-sourced files are skipped entirely when the file-locking bit (128) is off,
            // even if general DC docs support is on.
            if(DcDocsFile.isDCDOCSFileSource(e.FilePath) && !isDcDocsSupportFileLockingEnabled)
            {
                return;
            }

            if (!isDCDocSupportEnabled)
            {
                 return;
            }

            try
            {
                // Releases a lock taken in FileWillOpen. drawingModified is false, so nothing is
                // synced unless unlockRespectModified is off.
                unlockCloudDrawing(e.FilePath, e.ReadOnly, false);
            }
            catch(Exception ex)
            {
            }
        }

        private static void FileOperations_FileWillOpen(FileOperationsEventArgs e)
        {
            if (DcDocsFile.isDCDOCSFileSource(e.FilePath) && !isDcDocsSupportFileLockingEnabled)
            {
                return;
            }

            if (!isDCDocSupportEnabled)
            {
                return;
            }

            try
            {
                TryToLockBeforeDrawingOpened(e);
            }
            catch (Exception ex) 
            {
            }
        }
        private static void FileOperations_FileHasClosed(FileOperationsEventArgs e)
        {
            if (DcDocsFile.isDCDOCSFileSource(e.FilePath) && !isDcDocsSupportFileLockingEnabled)
            {
                return;
            }

            if (!isDCDocSupportEnabled)
            {
                return;
            }

            try
            {
                // KnownToBeUnmodified is passed twice. It clears drawingModified and also sets
                // ignoreUnlockRespectModified, so a drawing known to be unmodified is never synced
                // back, whatever CloudCollabModifiedOption says.
                unlockCloudDrawing(e.FilePath, e.ReadOnly, !e.KnownToBeUnmodified, e.KnownToBeUnmodified);
            }
            catch(Exception ex)
            {
            }
        }

        public static void Terminate()
        {
            if (isDCDocSupportEnabled)
            {
                FileOps.FileWillOpen -= FileOperations_FileWillOpen;
                FileOps.FileOpenAborted -= FileOperations_FileOpenAborted;
                FileOps.FileHasClosed -= FileOperations_FileHasClosed;
            }
            // _SheetSets is created only in Initialize, so Terminate must follow it.
            _SheetSets.UnRegisterSheetSetMgrEvents();
        }

        private static void DocumentManager_DocumentActivated(object sender, Autodesk.AutoCAD.ApplicationServices.DocumentCollectionEventArgs e)
        {
            modifiedCloudDwgData.ActivatedDb = e.Document != null ? e.Document.Database : null;
        }

        /// <summary>
        /// When we close a drawing with reference file modified, we should sync dep data.
        /// Sync all the dep data when we close a drawing with drawing attach or related data modified
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void DocumentManager_DocumentToBeDestroyed(object sender, Autodesk.AutoCAD.ApplicationServices.DocumentCollectionEventArgs e)
        {
            if (!Entitlement.Instance.Check())
            {
                return;
            }

            Document doc = e.Document;
            if (null == doc || null == doc.Database ||
                !DesktopConnectorInterop.DesktopConnectorDrive.IsFileInDrives(doc.Database.Filename))
            {
                return;
            }
            // The database is recorded now because by DocumentDestroyed only the file name is left
            // to look up.
            modifiedCloudDwgData.ToBeDestroyed(doc.Database);
        }

        private static void DocumentManager_DocumentCreated_ReportRelatedData(object sender, Autodesk.AutoCAD.ApplicationServices.DocumentCollectionEventArgs e)
        {
            // Related-data reporting runs only without DC docs support.
            if (isDCDocSupportEnabled)
            {
                return;
            }

            Document doc = e.Document;
            if (null == doc || null == doc.Database)
            {
                return;
            }

            string filePath = doc.Database.Filename;

            // report related data
            if (Entitlement.Instance.Check() &&
                    DesktopConnectorInterop.DesktopConnectorDrive.IsFileInDrives(filePath))
            {
                List<string> relatedData = new List<string>();
                List<string> refFiles = GetDependencyFiles(doc.Database);
                if (refFiles != null && refFiles.Count() > 0)
                {
                    // Get all related data of cloud file and local dependency file
                    string currentFile = Path.GetFullPath(doc.Database.Filename).ToLower(CultureInfo.InvariantCulture);
                    string currentFolder = Path.GetDirectoryName(currentFile);
                    string expectRelatedDataFolder = string.Format("{0}\\{1}\\{2}\\", currentFolder, Path.GetFileNameWithoutExtension(currentFile), "Related data").ToLower(CultureInfo.InvariantCulture);

                    foreach (string refFileRawData in refFiles)
                    {
                        string refFile = Path.GetFullPath(refFileRawData).ToLower(CultureInfo.InvariantCulture);
                        if (refFile.StartsWith(expectRelatedDataFolder))//Only get the related data of current file
                        {
                            relatedData.Add(refFile);
                        }
                    }
                }
                
                // The event is raised even when no reference, or none under the related-data
                // folder, was found; the list is then empty.
                EventNotifier.Instance.RaiseCloudFileOpen(filePath, relatedData);
            }
        }

        /// <summary>
        /// Add database event handler for the new creaded document, including Db_BeginSave & SaveComplete
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void DocumentManager_DocumentCreated_Database(object sender, Autodesk.AutoCAD.ApplicationServices.DocumentCollectionEventArgs e)
        {
            Document doc = e.Document;
            if (doc != null)
            {
                addDatabaseEventHandler(doc.Database);
            }
        }

        private static void addDatabaseEventHandler(Database db)
        {
            if (Entitlement.Instance.Check() && db!=null)
            {
                // Both handlers fire on every BeginSave in subscription order. Db_BeginSave
                // records the destination path first, then Db_BeginSaveAs unlocks the old path.
                // The old path is not in pathsBeingSaved, so the save gate in unlockCloudDrawing
                // does not block it.
                db.BeginSave += Db_BeginSave;
                db.BeginSave += Db_BeginSaveAs;
                db.SaveComplete += Db_SaveComplete;
                db.AbortSave += Db_AbortSave;
            }
        }

        private static bool isAutoSavePath(string filePath)
        {
            // ".sv$" autosave files are never tracked; the check ignores case.
            return filePath.ToLower(CultureInfo.InvariantCulture).EndsWith(".sv$") ? true : false;
        }
        private static void Db_SaveComplete(object sender, DatabaseIOEventArgs e)
        {
            string savedDrawingPath = e.FileName;

            if (isAutoSavePath(savedDrawingPath))
            {
                return;
            }

            if (DesktopConnectorInterop.DesktopConnectorDrive.IsFileInDrives(savedDrawingPath))
            {
                // Without DC docs support, a save into a drive under a path not yet tracked (e.g.
                // a save-as from a local folder) gets its lock taken here, after the fact.
                if (!isDCDocSupportEnabled && !drawingMap.ContainsKey(savedDrawingPath.ToLower(CultureInfo.InvariantCulture)))
                {
                    TryToLockAfterDrawingOpened(AcadApp.DocumentManager.GetDocument(sender as Database));
                }
                // This ends the save window; unlockCloudDrawing stops deferring this path from
                // here on.
                pathsBeingSaved.Remove(savedDrawingPath);
                dbPathsBeingSaved.Remove(sender as Database);
            }
            else
            {
                // A save outside the drives marks the path local, replacing any cloud state for
                // that path.
                drawingMap[savedDrawingPath.ToLower(CultureInfo.InvariantCulture)] = FileLockState.LocalFile;
                EventNotifier.Instance.RaiseFileLockStateChanged(savedDrawingPath, FileLockState.LocalFile);
            }
        }

        private static void Db_AbortSave(object sender, EventArgs e)
        {
            // AbortSave carries no file name, so the path recorded at BeginSave is used, falling
            // back to the database's current Filename.
            string savedDrawingPath = dbPathsBeingSaved.TryGetValue(sender as Database, out string beginSavePath) ? beginSavePath : (sender as Database).Filename;

            if (isAutoSavePath(savedDrawingPath))
            {
                return;
            }

            if (DesktopConnectorInterop.DesktopConnectorDrive.IsFileInDrives(savedDrawingPath))
            {
                pathsBeingSaved.Remove(savedDrawingPath);
                dbPathsBeingSaved.Remove(sender as Database);
            }

        }

        private static void Db_BeginSaveAs(object sender, DatabaseIOEventArgs e)
        {
            string newDestinationPath = e.FileName;

            if(string.IsNullOrEmpty(newDestinationPath))
            {
                return;
            }

            if (isAutoSavePath(newDestinationPath))
            {
                return;
            }

            Database db = sender as Database;
            if(db == null)
            {
                return;
            }
            string currentPath = db.Filename;
            // The unlock runs only when a save-as moves a tracked cloud drawing to a different
            // path. The old cloud copy is released and synced if modified, and its modified record
            // is dropped.
            if (DesktopConnectorInterop.DesktopConnectorDrive.IsFileInDrives(currentPath) && !isDCDocSupportEnabled && newDestinationPath != currentPath)
            {
                unlockCloudDrawing(currentPath, false, modifiedCloudDwgData.IsModified(db));
                modifiedCloudDwgData.Remove(db.Filename);
            }
        }

        /// <summary>
        /// Handle the db begin save event to upload the file into cloud
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void Db_BeginSave(object sender, DatabaseIOEventArgs e)
        {
            string savedDrawingPath = e.FileName;

            if (DesktopConnectorInterop.DesktopConnectorDrive.IsFileInDrives(savedDrawingPath))
            {
                // A login is requested before a save into a drive.
                if(!Autodesk.AutoCAD.Internal.WSUtils.IsLoggedIn())
                {
                    Autodesk.AutoCAD.Internal.WSUtils.Login();
                }
                if (!isDCDocSupportEnabled)
                {
                    // Marks the drawing as modified so a later unlock syncs it back.
                    modifiedCloudDwgData.Add(savedDrawingPath, sender as Database);
                }
                // Duplicates are kept out because List.Remove at SaveComplete/AbortSave removes
                // only one occurrence. A second copy would keep unlocks blocked after the save
                // ends.
                if(!pathsBeingSaved.Contains(savedDrawingPath))
                {
                    pathsBeingSaved.Add(savedDrawingPath);
                }
                // The indexer overwrites any earlier entry for the same database, so AbortSave
                // always sees the latest BeginSave path.
                dbPathsBeingSaved[sender as Database] = savedDrawingPath;
            }
        }

        /// <summary>
        /// Handle the DocumentCreated event to lock/unlock the opened file from cloud
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void DocumentManager_DocumentCreated(object sender, Autodesk.AutoCAD.ApplicationServices.DocumentCollectionEventArgs e)
        {
            if(isDCDocSupportEnabled)
            {
                return;
            }

            if (Entitlement.Instance.Check())
            {
                TryToLockAfterDrawingOpened(e.Document);
            }
        }

        /// <summary>
        /// Returns false on any exception from the proxy. Every caller ignores the result and
        /// records the lock state regardless.
        /// </summary>
        private static bool TryToDowngradeDoc(Document doc)
        {
            bool bDowngraded = false;
            try
            {
                CollaborationUtils.Proxy.Instance.DowngradeDocOpen(doc);
                bDowngraded = true;
            }
            catch(Exception ex)
            { 
            }
            return bDowngraded;
        }

        private static void TryToLockBeforeDrawingOpened(FileOperationsEventArgs e)
        {
            if(!isDCDocSupportEnabled)
            {
                return;
            }

            if (CloudCollaboration.syncLockOption == SyncLockOption.DisableAll)
            {
                return;
            }

            string filePath = e.FilePath;
            if(string.IsNullOrEmpty(filePath))
            {
                return;
            }

            if(e.ReadOnly)
            {
                // Even cloud file is read only, it also need to saync ref file if it encounters reloadpath
                if (DesktopConnectorInterop.DesktopConnectorDrive.IsFileInDrives(filePath))
                {
                    // A read-only open records CloudNotLocked only for an untracked path. It must
                    // not overwrite a CloudLockByMe entry from a writable open of the same file,
                    // or that lock would never be released.
                    if (!drawingMap.ContainsKey(filePath.ToLower(CultureInfo.InvariantCulture)))
                    {
                        drawingMap[filePath.ToLower(CultureInfo.InvariantCulture)] = FileLockState.CloudNotLocked;
                    }

                    // Even cloud file is read only, it also need to saync ref file if it encounters reloadpath
                    // We will sync at next open if it is reload operations including reload, detach, bind, Xclip
                    // and this drawing is the primary drawing
                    if (!e.ReferenceFile || e.ReloadPrimary)
                    {
                        Drive.SyncOnNextOpen(filePath);
                    }
                }
                else
                {
                    drawingMap[filePath.ToLower(CultureInfo.InvariantCulture)] = FileLockState.LocalFile;
                    EventNotifier.Instance.RaiseFileLockStateChanged(filePath, FileLockState.LocalFile);
                }
            }
            else
            {
                // Check if cloud server is online
                if (DesktopConnectorInterop.DesktopConnectorDrive.IsFileInDrives(filePath))
                {
                    // With the service unavailable the file is marked CloudNotLocked, which
                    // unlockCloudDrawing treats as not held by this session, and read-write
                    // opening is vetoed.
                    ReturnCode code = Drive.GetAvailability();
                    if (code != ReturnCode.SUCCESS)
                    {
                        drawingMap[filePath.ToLower(CultureInfo.InvariantCulture)] = FileLockState.CloudNotLocked;
                        EventNotifier.Instance.RaiseFileLockStateChanged(filePath, FileLockState.CloudNotLocked);
                        EventNotifier.Instance.RaiseDesktopConnectorError(code);
                        e.Veto(FileOperationsEventArgs.VetoStatusType.VetoReadWrite);
                        return;
                    }

                    // Only files the drive tracks get a real lock. Other drive files are marked
                    // CloudLockByMe without a server lock, and unlockCloudDrawing later skips
                    // UnLockFile for them because Drive.Contains is false.
                    if (Drive.Contains(filePath))
                    {
                        lockDocsFile(e, CloudCollaboration.syncLockOption == SyncLockOption.Enable);
                        // Sync ref file if the file is not veto
                        if (e.VetoStatus == FileOperationsEventArgs.VetoStatusType.NoVeto)
                        {
                            Drive.SyncOnNextOpen(filePath);
                        }
                    }
                    else // If it is not target file, we still need to set it cloud by me for downgradable doc
                    {
                        drawingMap[filePath.ToLower(CultureInfo.InvariantCulture)] = FileLockState.CloudLockByMe;
                        EventNotifier.Instance.RaiseFileLockStateChanged(filePath, FileLockState.CloudLockByMe);
                    }
                }
                else
                {
                    drawingMap[filePath.ToLower(CultureInfo.InvariantCulture)] = FileLockState.LocalFile;
                    EventNotifier.Instance.RaiseFileLockStateChanged(filePath, FileLockState.LocalFile);
                }
            }
        }

        private static void TryToLockAfterDrawingOpened(Document doc)
        {
            if(isDCDocSupportEnabled)
            {
                return;
            }

            // Check sync lock option
            if (CloudCollaboration.syncLockOption == SyncLockOption.DisableAll)
            {
                // cloud drawing is always read only, do not need lock
                return;
            }

            if (null == doc || null == doc.Database)
            {
                return;
            }
            string filePath = doc.Database.Filename;

            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            // Post-open variant used without DC docs support. The open cannot be refused here, so
            // failures downgrade the document instead of vetoing.
            if (doc.IsReadOnly)
            {
                // Even cloud file is read only, it also need to saync ref file if it encounters reloadpath
                if (DesktopConnectorInterop.DesktopConnectorDrive.IsFileInDrives(filePath))
                {
                    // If the DCL open a drawing or it is sync with cloud event, we should not bring up the autocad
                    // a bool should report to autocad that this drawing is read only.
                   

                    if (!drawingMap.ContainsKey(filePath.ToLower(CultureInfo.InvariantCulture)))
                    {
                        // As in the open-time path, an existing entry is kept so a writable open's
                        // lock is not forgotten.
                        drawingMap[filePath.ToLower(CultureInfo.InvariantCulture)] = FileLockState.CloudNotLocked;
                    }
                }
                else
                {
                    // No need to cache the local file status
                }
            }
            else
            {
                if (DesktopConnectorInterop.DesktopConnectorDrive.IsFileInDrives(filePath))
                {
                    ReturnCode code = Drive.GetAvailability();
                    if (code != ReturnCode.SUCCESS)
                    {
                        // The downgrade is attempted before the state is recorded; its result is
                        // ignored, and the state is set either way.
                        TryToDowngradeDoc(doc);
                        drawingMap[filePath.ToLower(CultureInfo.InvariantCulture)] = FileLockState.CloudNotLocked;
                        EventNotifier.Instance.RaiseFileLockStateChanged(filePath, FileLockState.CloudNotLocked);
                        EventNotifier.Instance.RaiseDesktopConnectorError(code);
                        return;
                    }
                    
                    if (Drive.Contains(filePath))
                    {
                        lockDocsFile(filePath, doc, CloudCollaboration.syncLockOption == SyncLockOption.Enable);
                    }
                    else // If it is not target file, we still need to set it cloud by me for downgradable doc
                    {
                        drawingMap[filePath.ToLower(CultureInfo.InvariantCulture)] = FileLockState.CloudLockByMe;
                        EventNotifier.Instance.RaiseFileLockStateChanged(filePath, FileLockState.CloudLockByMe);
                    }
                }
                else
                {
                    drawingMap[filePath.ToLower(CultureInfo.InvariantCulture)] = FileLockState.LocalFile;
                    EventNotifier.Instance.RaiseFileLockStateChanged(filePath, FileLockState.LocalFile);
                }
            }
        }

        private static void lockDocsFile(string filePath, Autodesk.AutoCAD.ApplicationServices.Document doc, bool syncLockEnabled)
        {
            if (isDCDocSupportEnabled)
            {
                return;
            }

            // This is read before LockFile and before FileLockLogger.LockFile updates the log. A
            // LockByMe result is then split into "this machine already held it" versus "same user
            // holds it elsewhere".
            bool bFileWasLockedButNotSynced = FileLockLogger.IsFileLocked(filePath);
            var (eResult, strLocker, lockTime) = Drive.LockFile(filePath, syncLockEnabled);
            switch (eResult)
            {
                case DesktopConnectorInterop.DesktopConnectorDrive.LockFileResult.Success:
                    FileLockLogger.LockFile(filePath);
                    drawingMap[filePath.ToLower(CultureInfo.InvariantCulture)] = FileLockState.CloudLockByMe;
                    EventNotifier.Instance.RaiseFileLockStateChanged(filePath, FileLockState.CloudLockByMe);
                    break;
                // Unlike the open-time overload, LockByMe records the lock in FileLockLogger in
                // both branches. It also leaves the document writable in the
                // CloudLockByMeOnOtherLocation case.
                case DesktopConnectorInterop.DesktopConnectorDrive.LockFileResult.LockByMe:
                    FileLockLogger.LockFile(filePath);
                    if(bFileWasLockedButNotSynced)
                    {
                        drawingMap[filePath.ToLower(CultureInfo.InvariantCulture)] = FileLockState.CloudLockByMe;
                        EventNotifier.Instance.RaiseFileLockStateChanged(filePath, FileLockState.CloudLockByMe);
                    }
                    else
                    {
                        drawingMap[filePath.ToLower(CultureInfo.InvariantCulture)] = FileLockState.CloudLockByMeOnOtherLocation;
                        EventNotifier.Instance.RaiseFileLockStateChanged(filePath, FileLockState.CloudLockByMeOnOtherLocation, strLocker, lockTime);
                    }
                    break;
                case DesktopConnectorInterop.DesktopConnectorDrive.LockFileResult.LockByOthers:
                    TryToDowngradeDoc(doc);
                    drawingMap[filePath.ToLower(CultureInfo.InvariantCulture)] = FileLockState.CloudLockByOthers;
                    EventNotifier.Instance.RaiseFileLockStateChanged(filePath, FileLockState.CloudLockByOthers, strLocker, lockTime);
                    break;
                case DesktopConnectorInterop.DesktopConnectorDrive.LockFileResult.Fail:
                    TryToDowngradeDoc(doc);
                    drawingMap[filePath.ToLower(CultureInfo.InvariantCulture)] = FileLockState.CloudLockFail;
                    EventNotifier.Instance.RaiseFileLockStateChanged(filePath, FileLockState.CloudLockFail);
                    break;
                // None leaves drawingMap untouched; so does the default branch, which only raises
                // CloudLockError. unlockCloudDrawing then treats such a path as untracked.
                case DesktopConnectorInterop.DesktopConnectorDrive.LockFileResult.None:
                    break;
                default:
                    EventNotifier.Instance.RaiseFileLockStateChanged(filePath, FileLockState.CloudLockError);
                    break;
            }
        }

        /// <summary>
        /// Open-time variant: the document does not exist yet, so refusals veto read-write opening
        /// instead of downgrading. The guard is the opposite of the other overload, so each
        /// overload acts only in its own mode.
        /// </summary>
        private static void lockDocsFile(FileOperationsEventArgs e, bool syncLockEnabled)
        {
            if(!isDCDocSupportEnabled)
            {
                return;
            }

            string filePath = e.FilePath;
            bool bFileWasLockedButNotSynced = FileLockLogger.IsFileLocked(filePath);
            var (eResult, strLocker, lockTime) = Drive.LockFile(filePath, syncLockEnabled);
            switch (eResult)
            {
                case DesktopConnectorInterop.DesktopConnectorDrive.LockFileResult.Success:
                    FileLockLogger.LockFile(filePath);
                    drawingMap[filePath.ToLower(CultureInfo.InvariantCulture)] = FileLockState.CloudLockByMe;
                    EventNotifier.Instance.RaiseFileLockStateChanged(filePath, FileLockState.CloudLockByMe);
                    break;
                // A lock held by the same user elsewhere is vetoed here, while the doc overload
                // leaves it writable. FileLockLogger is not updated for LockByMe in this overload.
                case DesktopConnectorInterop.DesktopConnectorDrive.LockFileResult.LockByMe:
                    if(!bFileWasLockedButNotSynced)
                    {
                        drawingMap[filePath.ToLower(CultureInfo.InvariantCulture)] = FileLockState.CloudLockByMeOnOtherLocation;
                        EventNotifier.Instance.RaiseFileLockStateChanged(filePath, FileLockState.CloudLockByMeOnOtherLocation, strLocker, lockTime);
                        e.Veto(FileOperationsEventArgs.VetoStatusType.VetoReadWrite);
                    }
                    else
                    {
                        drawingMap[filePath.ToLower(CultureInfo.InvariantCulture)] = FileLockState.CloudLockByMe;
                        EventNotifier.Instance.RaiseFileLockStateChanged(filePath, FileLockState.CloudLockByMe);
                    }
                    break;
                case DesktopConnectorInterop.DesktopConnectorDrive.LockFileResult.LockByOthers:
                    e.Veto(FileOperationsEventArgs.VetoStatusType.VetoReadWrite);
                    drawingMap[filePath.ToLower(CultureInfo.InvariantCulture)] = FileLockState.CloudLockByOthers;
                    EventNotifier.Instance.RaiseFileLockStateChanged(filePath, FileLockState.CloudLockByOthers, strLocker, lockTime);
                    break;
                case DesktopConnectorInterop.DesktopConnectorDrive.LockFileResult.Fail:
                    e.Veto(FileOperationsEventArgs.VetoStatusType.VetoReadWrite);
                    drawingMap[filePath.ToLower(CultureInfo.InvariantCulture)] = FileLockState.CloudLockFail;
                    EventNotifier.Instance.RaiseFileLockStateChanged(filePath, FileLockState.CloudLockFail);
                    break;
                case DesktopConnectorInterop.DesktopConnectorDrive.LockFileResult.None:
                    break;
                default:
                    EventNotifier.Instance.RaiseFileLockStateChanged(filePath, FileLockState.CloudLockError);
                    break;
            }
        }

        /// <summary>
        /// Unlock state machine for one path. An untracked path is ignored. Any state other than
        /// CloudLockByMe only tells the drive the file was closed (skipped for LocalFile) and drops
        /// the entry. CloudLockByMe goes on to a real unlock, and its entry is removed only when
        /// UnLockFile succeeds. Every early return below leaves the entry in place, so a later call
        /// can retry.
        /// </summary>
        private static void unlockCloudDrawing(string filePath, bool isReadOnly, bool drawingModified = true, bool ignoreUnlockRespectModified = false)
        {
            if (!drawingMap.ContainsKey(filePath.ToLower(CultureInfo.InvariantCulture)))
            {
                // If this drawing was opened readonly due to modification in non-cache folder
                // do nothing here.
                return;
            }

            // This covers CloudNotLocked, CloudLockByOthers, CloudLockFail and
            // CloudLockByMeOnOtherLocation. None of them hold a lock from this session, so nothing
            // is unlocked and only the close is reported.
            if (drawingMap[filePath.ToLower(CultureInfo.InvariantCulture)] != FileLockState.CloudLockByMe)
            {
                // Unlock the file in cloud first if file was locked in desktop connector
                if (drawingMap[filePath.ToLower(CultureInfo.InvariantCulture)] != FileLockState.LocalFile)
                {
                    List<string> closedFiles = new List<string>();
                    closedFiles.Add(filePath);
                    Drive.FilesClosedWithinRunningProcess(closedFiles);
                }

                drawingMap.Remove(filePath.ToLower(CultureInfo.InvariantCulture));
                return;
            }

            // Check sync lock option
            if (CloudCollaboration.syncLockOption == SyncLockOption.DisableAll)
            {
                // If we disable sync and lock, just return
                return;
            }

            if (isReadOnly && isDCDocSupportEnabled)
            {
                // Ignore here, DC will have FileWillClose event to handle readonly file closing
                // If it is a saveas, IsReadOnly is true also, we need to unlock.
                return;
            }

            // if the cloud drawing is saved, it will be unlocked after the new upload drawing is sync lock
            // [AD-2709] prevent other thread from unlocking while drawings are still being saved
            if (pathsBeingSaved.Contains(filePath))
            {
                return;
            }

            if (DesktopConnectorInterop.DesktopConnectorDrive.IsFileInDrives(filePath))
            {
                ReturnCode code = Drive.GetAvailability();
                // On an unavailable service the entry stays CloudLockByMe, so a later close or
                // abort can still unlock.
                if (code != ReturnCode.SUCCESS)
                {
                    EventNotifier.Instance.RaiseDesktopConnectorError(code);
                    return;
                }
                // Only unlock target cache files
                if (Drive.Contains(filePath))
                {
                    bool syncLockEnabled = (CloudCollaboration.syncLockOption == SyncLockOption.Enable);
                    // AD-1431 changes a readonly cache file and exit.
                    // We need to sync it back to cloud but it is readonly file
                    {
                        // Check if we need to sync this file
                        bool mustSyncBack = drawingModified ||
                            (!unlockRespectModified && !ignoreUnlockRespectModified);
                        if (Drive.UnLockFile(filePath, syncLockEnabled, mustSyncBack))
                        {
                            FileLockLogger.UnlockFile(filePath);
                            drawingMap.Remove(filePath.ToLower(CultureInfo.InvariantCulture));
                            EventNotifier.Instance.RaiseFileLockStateChanged(filePath, FileLockState.CloudUnLock);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handle the document destroyed event to lock/unlock the opened file from cloud
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void DocumentManager_DocumentDestroyed(object sender, DocumentDestroyedEventArgs e)
        {
            if (!Entitlement.Instance.Check())
            {
                return;
            }

            string filePath = e.FileName;
            // File.Exists is false for null, empty or unsaved paths, so drawings never written to
            // disk are skipped.
            if(!System.IO.File.Exists(filePath))
            {
                return;
            }

            // If there's still a tab referring to this DB, don't unlock.
            var dwgs = AcadApp.DocumentManager;
            // Another writable document with the same file name (ordinal, case-insensitive) still
            // owns the lock. Read-only documents do not block the unlock.
            if (dwgs != null &&
                dwgs
                    .Cast<Document>()
                    .Where((i) => { return i != null && i.Database != null; })
                    .Where((i) => { return String.Equals(i.Database.Filename, filePath, StringComparison.OrdinalIgnoreCase) && !i.IsReadOnly; })
                    .Any())
            {
                return;
            }

            // DWD/BIM360Doc plugin has logic to create backup copy to handle scenarios where file was locked from cloud
            // before this BIM360Doc plugin could lock.
            // In that scenario the locking logic was done in relaunched AutoCAD sessionwhich had already lost the information
            // about whether this drawing file was modified on close.
            // So we grab this information here.
            // Note: Initial approach was to handle the FileHasClose event but that was not getting hit
            // when drawings where closed via alt+f4 via the acad dropdown menu.
            bool drawingModified = (modifiedCloudDwgData.IsTobeDestroyed(filePath) || modifiedCloudDwgData.IsBreakDown(filePath));

            if (drawingModified)
            {
                modifiedCloudDwgData.Remove(filePath);
            }

            // With DC docs support, unlocking is left to FileHasClosed.
            if (!isDCDocSupportEnabled)
            {
                unlockCloudDrawing(filePath, false, drawingModified);
            }
        }



        /// <summary>
        /// Get all dependency of current DB.
        /// </summary>
        /// <param name="db">Database to be query</param>
        /// <returns>All dependency files of current database</returns>
        private static List<string> GetDependencyFiles(Database db)
        {
            return CollaborationUtils.Proxy.Instance.GetReferenceFiles(db);
        }

        private static (CollaborationUtils.ReturnCode, string) GetRootFolder()
        {
            string strDocsFolder = string.Empty;
            // The returned code is the service result even when the folder comes from the registry
            // fallback. The caller uses it to choose between adding and removing the dialog entry.
            CollaborationUtils.ReturnCode code = Drive.GetAvailability();
            if (code == ReturnCode.SUCCESS)
            {
                strDocsFolder = Drive.WorkspaceRoot;
            }

            if(String.IsNullOrEmpty(strDocsFolder))
            {
                strDocsFolder = RegistryUtils.GetRootFolder();
            }

            if (String.IsNullOrEmpty(strDocsFolder))
            {
                CollaborationUtils.Logger.Instance.Log(CollaborationUtils.LogType.Information, "You should login to Desktop Connector first to access Autodesk Docs folder.");
            }
            return (code, strDocsFolder);
        }

        /// <summary>
        /// Add docs folder into file dialogs for easy navigation.
        /// </summary>
        private static void AddFolderToCommonDialogs()
        {
            // Code below is a temporary solution for CAD Autodesk Docs integration.
            try
            {
                // If we can't get Docs folder, just return.
                var (eCode, strDocsFolder) = GetRootFolder();
                if (String.IsNullOrEmpty(strDocsFolder) || !System.IO.Directory.Exists(strDocsFolder))
                {
                    return;
                }

                // AutoCAD 2019 and later versions provide this flag which will synchronize the 
                // common dialog folder to Autodesk Docs registry. But it's not guarenteed for AutoCAD 2018.
                // So we keep the old logic for AutoCAD 2018.
                // In addition, we still keep the code for AutoCAD 2019 and later versions.
                // The reasons are:
                //    a) In some scenario, the IO module is not loaded. 
                //    b) For such scenario, the AutoCAD file dialogs will consult the dialog conf
                //       from registry which is still synchronized by the old code.
                if(eCode == ReturnCode.SUCCESS)
                {
                    // We have ensured the docs folder must exist.
                    using (var profilesKey = Autodesk.AutoCAD.Runtime.Registry.CurrentUser.OpenSubKey(
                        String.Format("{0}\\Profiles", Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.Current.UserRegistryProductRootKey)))
                    {
                        if (profilesKey == null)
                        {
                            //If AutoCAD is started with /security option, it will return null because none of settings should be saved to host.
                            //Luckily this happens at first launch which if very rare in CWS deployment.
                            return;
                        }

                        foreach (var profileKey in profilesKey.GetSubKeyNames())
                        {
                            try
                            {
                                var AllAnavDialogsKey = profilesKey.OpenSubKey(String.Format("{0}\\Dialogs\\AllAnavDialogs", profileKey), true);
                                if (AllAnavDialogsKey == null)
                                {
                                    continue;
                                }

                                //code below try to check if this profile has already had the Doc folder on common dialog list 
                                var aDefinedPlaces = Enumerable.Range(0, 100)
                                    .Select((i) => { return String.Format("PlacesOrder{0}", i); })
                                    .Where((i) => { return AllAnavDialogsKey.GetValueNames().Contains<string>(i); });
                                if (!aDefinedPlaces.Any((i) => { return (string)AllAnavDialogsKey.GetValue(i) == strDocsFolder; }))
                                {
                                    // Takes the first slot that is absent or empty. Example: slots
                                    // 0–2 set and 3 missing gives i = 3. With all 100 filled,
                                    // nothing is added.
                                    int i = 0;
                                    for (; i < 100; i++)
                                    {
                                        string posEntry = String.Format("PlacesOrder{0}", i);
                                        if (!aDefinedPlaces.Contains<string>(posEntry) || String.IsNullOrEmpty(AllAnavDialogsKey.GetValue(posEntry) as string))
                                        {
                                            break;
                                        }
                                    }
                                    if (i < 100)
                                    {
                                        //If found a empty entry, add the doc folder to it
                                        AllAnavDialogsKey.SetValue(String.Format("PlacesOrder{0}", i), strDocsFolder);
                                        AllAnavDialogsKey.SetValue(String.Format("PlacesOrder{0}Display", i), "Autodesk Docs");
                                        AllAnavDialogsKey.SetValue(String.Format("PlacesOrder{0}Ext", i), "");
                                    }
                                }
                            }
                            catch
                            { }
                        }
                    }
                }
                // If we can not get Docs folder, we try to remove it from registry.
                else
                {
                    using (var profilesKey = Autodesk.AutoCAD.Runtime.Registry.CurrentUser.OpenSubKey(
                        String.Format("{0}\\Profiles", Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.Current.UserRegistryProductRootKey)))
                    {
                        if (profilesKey == null)
                        {
                            return;
                        }

                        foreach (var profileKey in profilesKey.GetSubKeyNames())
                        {
                            try
                            {
                                var AllAnavDialogsKey = profilesKey.OpenSubKey(String.Format("{0}\\Dialogs\\AllAnavDialogs", profileKey), true);
                                if (AllAnavDialogsKey == null)
                                {
                                    continue;
                                }

                                //code below try to check if this profile has already had the Doc folder on common dialog list 
                                var aDefinedPlaces = Enumerable.Range(0, 100)
                                    .Select((i) => { return String.Format("PlacesOrder{0}", i); })
                                    .Where((i) => { return AllAnavDialogsKey.GetValueNames().Contains<string>(i); });

                                //If Autodesk Docs folder exists
                                if (aDefinedPlaces.Any((i) => { return (string)AllAnavDialogsKey.GetValue(i) == strDocsFolder; }))
                                {
                                    //Retrieve Autodesk Docs pos
                                    int id = int.Parse(aDefinedPlaces.First((i) =>
                                    {
                                        return (string)AllAnavDialogsKey.GetValue(i) == strDocsFolder;
                                    }).Replace("PlacesOrder", ""));
                                    
                                    //Remove Autodesk Docs folder
                                    string sKey = String.Format("PlacesOrder{0}", id);
                                    if (AllAnavDialogsKey.GetValueNames().Contains<string>(sKey))
                                    {
                                        AllAnavDialogsKey.DeleteValue(sKey);
                                    }

                                    sKey = String.Format("PlacesOrder{0}Display", id);
                                    if (AllAnavDialogsKey.GetValueNames().Contains<string>(sKey))
                                    {
                                        AllAnavDialogsKey.DeleteValue(sKey);
                                    }

                                    sKey = String.Format("PlacesOrder{0}Ext", id);
                                    if (AllAnavDialogsKey.GetValueNames().Contains<string>(sKey))
                                    {
                                        AllAnavDialogsKey.DeleteValue(sKey);
                                    }

                                    //Fill up with subsequenced places
                                    for (int i = id + 1; i < 100; i++)
                                    {
                                        sKey = String.Format("PlacesOrder{0}", i);
                                        if (AllAnavDialogsKey.GetValueNames().Contains<string>(sKey) == false)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            if (AllAnavDialogsKey.GetValueNames().Contains<string>(sKey))
                                            {
                                                AllAnavDialogsKey.SetValue(String.Format("PlacesOrder{0}", (i - 1)), AllAnavDialogsKey.GetValue(sKey));
                                                AllAnavDialogsKey.DeleteValue(sKey);
                                            }

                                            sKey = String.Format("PlacesOrder{0}Display", i);
                                            if (AllAnavDialogsKey.GetValueNames().Contains<string>(sKey))
                                            {
                                                AllAnavDialogsKey.SetValue(String.Format("PlacesOrder{0}Display", (i - 1)), AllAnavDialogsKey.GetValue(sKey));
                                                AllAnavDialogsKey.DeleteValue(sKey);
                                            }

                                            sKey = String.Format("PlacesOrder{0}Ext", i);
                                            if (AllAnavDialogsKey.GetValueNames().Contains<string>(sKey))
                                            {
                                                AllAnavDialogsKey.SetValue(String.Format("PlacesOrder{0}Ext", (i - 1)), AllAnavDialogsKey.GetValue(sKey));
                                                AllAnavDialogsKey.DeleteValue(sKey);
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            { }
                        }
                    }
                }
            }
            catch
            { }
        }
        //Corresponding to the sync lock cloud option
        public enum SyncLockOption
        {
            Enable = 0,                            // Enable file sync and lock
            DisableQueueSyncAndLock = 1,           // Do not queue sync and lock
            DisableAll = 2                         // Disable sync and lock
        };
    }

}
