/*
 * Defines the lock states and event-argument types for cloud documents, plus an EventNotifier
 * singleton shared by the whole process that relays them. Callers invoke a Raise method, which
 * packs its arguments into a new args object and invokes the matching event synchronously on the
 * caller's thread.
 */
using System;
using System.Collections.Generic;
using CollaborationUtils;

namespace CollaborationInterop
{
    public enum FileLockState
    {
        LocalFile,
        CloudLockByMe,
        CloudLockByMeOnOtherLocation,
        CloudLockByOthers,
        CloudLockFail,
        CloudLockError,
        CloudNotLocked,
        CloudUnLock
    };

    public class FileLockStateEventArgs : EventArgs
    {
        public string FilePath { get; set; }
        public FileLockState State { get; set; }
        public string LockOwner { get; set; }
        public DateTime? LockTime { get; set; }
    }

    public class DesktopConnectorErrorArgs : EventArgs
    {
        public ReturnCode Availablility { get; set; }
    }

    public class CloudFileEventArgs : EventArgs
    {
        public string FilePath { get; set; }
        public List<string> RelatedData { get; set; }
    }

    /// <summary>
    /// Tells the UI what happened to the cloud documents: lock state changes, Desktop Connector errors, cloud files opened.
    /// </summary>
    public class EventNotifier
    {
        /// <summary>
        /// Created once with the type. A Raise call reaches only the handlers subscribed on this
        /// same instance.
        /// </summary>
        public static EventNotifier Instance { get; } = new EventNotifier();

        public event Action<DesktopConnectorErrorArgs> DesktopConnectorError;
        public event Action<FileLockStateEventArgs> FileLockStateChanged;
        public event EventHandler<CloudFileEventArgs> CloudFileOpen;

        public void RaiseDesktopConnectorError(ReturnCode code)
        {
            // The null-conditional call makes raising with no subscribers a no-op. A handler that
            // throws stops the handlers after it and propagates the exception to the caller of the
            // Raise method.
            DesktopConnectorError?.Invoke(new DesktopConnectorErrorArgs { Availablility = code });
        }

        /// <summary>
        /// The owner and time are optional and stay null in the args when omitted.
        /// </summary>
        public void RaiseFileLockStateChanged(string filePath, FileLockState state, string lockOwner = null, DateTime? lockTime = null)
        {
            FileLockStateChanged?.Invoke(new FileLockStateEventArgs { FilePath = filePath, State = state, LockOwner = lockOwner, LockTime = lockTime });
        }

        public void RaiseCloudFileOpen(string filePath, List<string> relatedData)
        {
            // Unlike the other two events, this one is an EventHandler, so its handlers receive
            // the notifier as sender.
            CloudFileOpen?.Invoke(this, new CloudFileEventArgs { FilePath = filePath, RelatedData = relatedData });
        }
    }
}
