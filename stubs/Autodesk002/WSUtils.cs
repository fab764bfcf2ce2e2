// Stand-in for AutoCAD's Autodesk web services sign-in (Autodesk.AutoCAD.Internal.WSUtils). The signed-in Autodesk ID
// is kept in <ApplicationData>/Autodesk/Web Services/LoginState.txt, so it lasts between sessions; signing in asks for
// the Autodesk ID on the host's console (an empty answer cancels), as the sign-in dialog would.
using System;
using System.IO;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.Internal
{
    public static class WSUtils
    {
        private static string StateFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk", "Web Services", "LoginState.txt");

        /// <summary>The signed-in Autodesk ID, or null.</summary>
        internal static string UserName
        {
            get
            {
                string user = File.Exists(StateFile) ? File.ReadAllText(StateFile).Trim() : "";
                return user.Length > 0 ? user : null;
            }
        }

        public static bool IsLoggedIn() => UserName != null;

        public static bool IsLoginValid() => IsLoggedIn();

        public static bool Login()
        {
            Console.WriteLine("Sign in to Autodesk. Autodesk ID (empty to cancel):");
            if (!Editor.Input.TryTake(out string user, TimeSpan.FromMinutes(10)) || string.IsNullOrWhiteSpace(user))
                return false;
            Directory.CreateDirectory(Path.GetDirectoryName(StateFile));
            File.WriteAllText(StateFile, user.Trim());
            return true;
        }
    }
}
