using System;
using System.Windows.Forms;
using AppHomeInterop.Resources;
using CollaborationUtils;

namespace AppHomeInterop
{
    /// <summary>
    /// The task dialogs of cloud collaboration: Desktop Connector not available, drawing locked by others, drawing not locked.
    /// </summary>
    internal static class SharedUI
    {
        /// <summary>
        /// Only the not-installed case adds a footer. Any code other than the two handled ones, not
        /// just API errors, gets the generic API-exception dialog.
        /// </summary>
        public static void ShowDesktopConnectorErrorDialog(ReturnCode availability)
        {
            switch (availability)
            {
                case ReturnCode.DesktopConnectorNotInstalled:
                    Show(strings.DESKTOPCONNECTOR_EXCEPTION_NOTINSTALLED_TITLE, strings.DESKTOPCONNECTOR_EXCEPTION_NOTINSTALLED_TEXT,
                        strings.DESKTOPCONNECTOR_EXCEPTION_NOTINSTALLED_FOOTTEXT + " " + strings.DESKTOPCONNECTOR_EXCEPTION_NOTINSTALLED_FOOTLINK);
                    break;
                case ReturnCode.DesktopConnectorNotConnected:
                    Show(strings.DESKTOPCONNECTOR_EXCEPTION_NOTCONNECTED_TITLE, strings.DESKTOPCONNECTOR_EXCEPTION_NOTCONNECTED_TEXT);
                    break;
                default:
                    Show(strings.DESKTOPCONNECTOR_EXCEPTION_APIEXCEPTION_TITLE, strings.DESKTOPCONNECTOR_EXCEPTION_APIEXCEPTION_TEXT);
                    break;
            }
        }

        public static void ShowDialogLockByOthers(string filePath, string lockOwner, DateTime? lockTime)
        {
            // lockTime may be null. String.Format writes a null argument as an empty string, so
            // that placeholder just stays blank.
            Show(strings.TASKDIALOG_TITLE_LOCKEDBYOTHER, strings.TASKDIALOG_MAININSTRUCTION_LOCKEDBYOTHER + "\n\n" +
                String.Format(strings.TASKDIALOG_CONTENTTEXT_LOCKEDBYOTHER, filePath, lockOwner, lockTime));
        }

        public static void ShowDialogLockError(string filePath)
        {
            Show(strings.TASKDIALOG_TITLE_CANNOTLOCK, strings.TASKDIALOG_MAININSTRUCTION_CANNOTLOCK + "\n\n" +
                String.Format(strings.TASKDIALOG_CONTENTTEXT_CANNOTLOCK, filePath));
        }

        /// <summary>
        /// With no footer the text is shown as is; otherwise the footer follows after one blank
        /// line.
        /// </summary>
        private static void Show(string title, string text, string footer = null)
        {
            MessageBox.Show(footer == null ? text : text + "\n\n" + footer, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
