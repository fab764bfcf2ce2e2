using System;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Does the host's part once per test run, as stubs/AcadHost does: system variables, a first drawing from the
    /// template, then the plug-in's AppLoader.Initialize from the laid-out product folder the tests run in.
    /// </summary>
    public class HostFixture
    {
        public readonly string CoreFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        public readonly string Root;

        public HostFixture()
        {
            Root = CoreFolder;
            while (!File.Exists(Path.Combine(Root, "build.sh"))) Root = Path.GetDirectoryName(Root);
            string localRoot = Path.Combine(Root, "stubs", "AcadHost", "LocalRoot") + Path.DirectorySeparatorChar;
            Application.SetSystemVariable("LOCALROOTPREFIX", localRoot);
            Application.SetSystemVariable("MENUNAME", Path.Combine(localRoot, "Support", "acad"));
            Application.DocumentManager.AppContextNewDocument(Path.Combine(localRoot, "Template", "acadiso.dwt"));
            ((IExtensionApplication)new Core.Src.AppLoader()).Initialize();
        }
    }

    [CollectionDefinition("Host")]
    public class HostCollection : ICollectionFixture<HostFixture> { }
}
