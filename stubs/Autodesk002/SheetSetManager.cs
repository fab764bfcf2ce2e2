// Stand-in for the Sheet Set Manager's COM interfaces (AcSmComponents, here named Autodesk.AutoCAD.Interop as the
// callers name them): the interfaces and values the sheet-set event handler uses. The manager itself is a COM object
// made from its CLSID, which only Windows can create (Mono's Marshal.GetTypeFromCLSID is not supported elsewhere).
namespace Autodesk.AutoCAD.Interop
{
    public enum AcSmEvent { ACSM_DATABASE_CREATED = 1, ACSM_DATABASE_OPENED = 2, ACSM_DATABASE_IS_CLOSING = 4, ACSM_DATABASE_LOCKED = 14 }
    public enum AcSmLockStatus { AcSmLockStatus_UnLocked = 0, AcSmLockStatus_Locked_Local = 1 }

    public interface IAcSmEvents
    {
        void OnChanged(AcSmEvent eventcode, IAcSmPersist comp);
    }

    public interface IAcSmPersist
    {
        AcSmDatabase GetDatabase();
    }

    public interface AcSmDatabase
    {
        string GetFileName();
        void LockDb(object pObject);
        void UnlockDb(object pObject, bool bCommit);
        AcSmLockStatus GetLockStatus();
        int Register(IAcSmEvents eventHandler);
        void Unregister(int cookie);
    }

    public interface AcSmSheetSetMgr
    {
        int Register(IAcSmEvents eventHandler);
        void Unregister(int cookie);
    }
}
