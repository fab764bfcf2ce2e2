/*
 * Connects this plugin to the host application's extension lifecycle. On load it creates a Proxy,
 * passes it to CloudCollaboration and subscribes three handlers to the shared EventNotifier. On
 * unload it terminates CloudCollaboration. The handlers turn Desktop Connector errors and cloud
 * lock state changes into SharedUI dialogs, so they only display messages and hold no state.
 */
using System.Collections.Concurrent;
using Autodesk.Windows;
using Autodesk.AutoCAD.Runtime;
using CollaborationInterop;
using Bitmap = System.Drawing.Bitmap;
using Newtonsoft.Json;
using Autodesk.AutoCAD.Internal;
using Autodesk.DesktopConnector.Helpers;
using System.Windows.Ink;
using Autodesk.Internal.InfoCenter;
using System.Windows;

namespace AppHomeInterop
{
    public class ExtensionApplication : IExtensionApplication
    {
        public void Initialize()
        {
            Proxy proxy = new Proxy();
            CloudCollaboration.Initialize(proxy);

            // These handlers are instance methods, so the notifier keeps a reference to this
            // object for as long as they stay subscribed.
            EventNotifier.Instance.DesktopConnectorError += Collaboration_DesktopConnectorError;
            EventNotifier.Instance.FileLockStateChanged += Collaboration_FileLockStateChanged;
            EventNotifier.Instance.CloudFileOpen += Collaboration_CloudFileOpen;
        }

        public void Terminate()
        {
            CloudCollaboration.Terminate();
        }

        #region UIs

        #region Cloud Collaboration Event Dialogs
        private void Collaboration_DesktopConnectorError(DesktopConnectorErrorArgs e)
        {
            SharedUI.ShowDesktopConnectorErrorDialog(e.Availablility);
        }

        private void Collaboration_FileLockStateChanged(FileLockStateEventArgs e)
        {
            switch (e.State)
            {
                case FileLockState.CloudLockByOthers:
                    // When isDCDocSupportEnabled is true, a lock held by someone else produces no
                    // dialog here.
                    if (!CloudCollaboration.isDCDocSupportEnabled)
                    {
                        SharedUI.ShowDialogLockByOthers(e.FilePath, e.LockOwner, e.LockTime);
                    }
                    break;
                // Both a file that is not locked and a failed lock attempt give the same lock
                // error dialog; all other states are ignored.
                case FileLockState.CloudNotLocked:
                case FileLockState.CloudLockFail:
                    SharedUI.ShowDialogLockError(e.FilePath);
                    break;
                default:
                    break;
            }
        }

        private void Collaboration_CloudFileOpen(object sender, CloudFileEventArgs e)
        {
        }
        #endregion

        #endregion
    }
}
