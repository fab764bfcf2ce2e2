/*
 * Watches sheet set databases through the COM sheet set manager. RegisterSheetSetMgrEvents creates
 * the manager from its class id and registers a SheetSetEventHandler, keeping the cookie that
 * UnRegisterSheetSetMgrEvents later uses. For opened, locked and created databases the handler
 * records analytics waypoints with cloud details. When the EnableDSTLock system variable is
 * nonzero, it also takes a Desktop Connector lock on cloud-hosted sheet set files when they open
 * and releases it when they close, locking the database locally if the cloud lock cannot be taken.
 * Both registration methods do nothing when that variable is off.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.Runtime;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.Internal;
using Autodesk.Internal.InfoCenter;

namespace CollaborationInterop
{
  public class SheetSets
  {
    /// <summary>
    /// A value of -1 means no manager registration is active.
    /// </summary>
    private int m_ssMgrCookie = -1;
    SheetSetEventHandler m_ssHandler = new SheetSetEventHandler();

    private struct CookieData
    {
      public int Database { get; set; }
      public int SheetSet { get; set; }

      public CookieData(int database, int sheetset)
      {
        Database = database;
        SheetSet = sheetset;
      }
    }
    
    /// <summary>
    /// The flag is read from the system variable once and cached for the whole process, so later
    /// changes to the variable have no effect.
    /// </summary>
    private static bool? m_bShouldEnableDSTLock;
    private static bool ShouldEnableDSTLock
    {
        get
        {
            if (!m_bShouldEnableDSTLock.HasValue)
            {
                // A null result, meaning the variable could not be read, is treated as disabled.
                object obj = Autodesk.AutoCAD.ApplicationServices.Core.Application.TryGetSystemVariable("EnableDSTLock");
                if (obj == null)
                {
                    m_bShouldEnableDSTLock = false;
                }
                else
                {
                    // The value is cast to short; 1 enables the lock handling and 0 disables it.
                    m_bShouldEnableDSTLock = (short)obj != 0;
                }
            }

            return m_bShouldEnableDSTLock.Value;
        }
    }
    private AcSmSheetSetMgr m_ssMgr { get; set; }
    public void RegisterSheetSetMgrEvents()
    {
      if (!ShouldEnableDSTLock)
          return;

      Type typeFromCLSID = System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("BCFA0AB8-CEFC-43E9-841B-8141F44FE240"));
      m_ssMgr = (AcSmSheetSetMgr) Activator.CreateInstance(typeFromCLSID);
      // This cookie identifies the subscription and is needed to remove it again.
      m_ssMgrCookie = m_ssMgr.Register(m_ssHandler);
    }

    public void UnRegisterSheetSetMgrEvents()
    {
      if (!ShouldEnableDSTLock)
           return;

      // The guard skips unregistering when nothing is registered, and resetting the cookie to -1
      // makes a second call do nothing.
      if (m_ssMgrCookie != -1)
      {
        m_ssMgr.Unregister(m_ssMgrCookie);
        m_ssMgrCookie = -1;
      }
    }

    /// <summary>
    /// Records a waypoint for the opened, locked and created events only; every other event code is
    /// ignored.
    /// </summary>
    private static void ConstructADP(AcSmEvent eventcode, IAcSmPersist comp)
    {
        switch (eventcode)
        {
            case AcSmEvent.ACSM_DATABASE_OPENED:
            case AcSmEvent.ACSM_DATABASE_LOCKED:
            case AcSmEvent.ACSM_DATABASE_CREATED:
                {
                    AcSmDatabase database = comp.GetDatabase();
                    string pathname = database.GetFileName();

                    //ignore temp file name ("The one that ends in .tmp is the temp file AutoCAD creates for syncing and may be problematic to note those as triggering the sheetset open event.")
                    if (pathname.ToLower().EndsWith(".tmp"))
                        return;

                    // The item and project ids are requested whether or not the path lies in the
                    // Desktop Connector drive.
                    DesktopConnectorInterop.DocsDrive docsDrive = new DesktopConnectorInterop.DocsDrive();
                    bool isCloud = docsDrive.Contains(pathname);
                    string itemId = docsDrive.GetItemId(pathname);
                    string projectId = docsDrive.GetProjectId(pathname);

                    // The lambda captures isCloud, itemId and projectId, so each of the three
                    // waypoints carries the same three attributes.
                    Action<CollaborationUtils.WaypointNames> WayPointAct = delegate (CollaborationUtils.WaypointNames wayPointIndex)
                    {
                        CollaborationUtils.AdpWaypoint adpWaypoint = new CollaborationUtils.AdpWaypoint(wayPointIndex);
                        adpWaypoint.addAttribute<bool>(CollaborationUtils.WaypointAttributes.IsCloud, isCloud);
                        adpWaypoint.addAttribute<string>(CollaborationUtils.WaypointAttributes.DCItemId, itemId);
                        adpWaypoint.addAttribute<string>(CollaborationUtils.WaypointAttributes.ProjectId, projectId);
                        adpWaypoint.reached();
                    };

                    if (eventcode == Autodesk.AutoCAD.Interop.AcSmEvent.ACSM_DATABASE_OPENED)
                    {
                        WayPointAct(CollaborationUtils.WaypointNames.OpenSheetSet);

                    }
                    else if (eventcode == Autodesk.AutoCAD.Interop.AcSmEvent.ACSM_DATABASE_LOCKED)
                    {
                        WayPointAct(CollaborationUtils.WaypointNames.AutoCadLockSheetSet);

                    }
                    else if (eventcode == Autodesk.AutoCAD.Interop.AcSmEvent.ACSM_DATABASE_CREATED)
                    {
                        WayPointAct(CollaborationUtils.WaypointNames.CreateSheetSet);

                    }

                    break;
                }
        }
    }

    /// <summary>
    /// Runs ConstructADP for every event before checking the lock setting, so waypoints are still
    /// recorded when locking is disabled.
    /// </summary>
    public class SheetSetEventHandler : IAcSmEvents
    {
      /// <summary>
      /// Maps a sheet set file path to the cookie of this handler's registration on that database,
      /// so each path is registered only once.
      /// </summary>
      Dictionary<string, int> m_cookies = new Dictionary<string, int>();

      public void OnChanged(AcSmEvent eventcode, IAcSmPersist comp)
      {
        ConstructADP(eventcode, comp);

        if (!ShouldEnableDSTLock)
            return;

        if (eventcode == AcSmEvent.ACSM_DATABASE_OPENED)
        {
          AcSmDatabase database = comp.GetDatabase();
          string pathname = database.GetFileName();

          DesktopConnectorInterop.DocsDrive docsDrive = new DesktopConnectorInterop.DocsDrive();
          if (docsDrive.Contains(pathname))
          {
            var lockedResult = docsDrive.LockFile(pathname, true);
            // The LockSheetSet waypoint is recorded whether or not the lock succeeded.
            CollaborationUtils.AdpWaypoint adpWaypoint = new CollaborationUtils.AdpWaypoint(CollaborationUtils.WaypointNames.LockSheetSet);
            adpWaypoint.addAttribute<bool>(CollaborationUtils.WaypointAttributes.IsCloud, true);
            adpWaypoint.addAttribute<string>(CollaborationUtils.WaypointAttributes.DCItemId, docsDrive.GetItemId(pathname));
            adpWaypoint.addAttribute<string>(CollaborationUtils.WaypointAttributes.ProjectId, docsDrive.GetProjectId(pathname));
            adpWaypoint.reached();

            // Both Success and LockByMe count as holding the lock; any other result locks the
            // database locally.
            if (lockedResult.Item1 != DesktopConnectorInterop.DesktopConnectorDrive.LockFileResult.Success && lockedResult.Item1 != DesktopConnectorInterop.DesktopConnectorDrive.LockFileResult.LockByMe)
            {
              database.LockDb(database); //failed to lock, open in readonly
            }
          }

          //register event for database close & unlock
          if (!m_cookies.ContainsKey(pathname))
          {
            // Registering on the database itself lets this handler receive that database's closing
            // event.
            var cookie = database.Register(this);
            m_cookies.Add(pathname, cookie);
          }
        }
        else if (eventcode == AcSmEvent.ACSM_DATABASE_IS_CLOSING)
        {
          AcSmDatabase database = comp.GetDatabase();
          string pathname = database.GetFileName();

          DesktopConnectorInterop.DocsDrive docsDrive = new DesktopConnectorInterop.DocsDrive();
          // Only a lock owned by the current user is released; locks held by others stay
          // untouched.
          if (docsDrive.Contains(pathname) &&
              docsDrive.GetFileLockStatus(pathname).LockStatus.State == Autodesk.DesktopConnector.API.LockState.Mine)
          {
            // The sync flag is true only when syncLockOption is Enable.
            bool doSyncLock = CloudCollaboration.syncLockOption == CloudCollaboration.SyncLockOption.Enable;
            docsDrive.UnLockFile(pathname, doSyncLock, true);
          }

          if (m_cookies.ContainsKey(pathname))
          {
            database.Unregister(m_cookies[pathname]);
            m_cookies.Remove(pathname);

            // A local lock, such as one set after a failed cloud lock, is released only for
            // databases this handler had registered on.
            if (database.GetLockStatus() != AcSmLockStatus.AcSmLockStatus_UnLocked)
              database.UnlockDb(database, true);
          }
        }
      }
    }
  }
}
