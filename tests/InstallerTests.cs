// Tests of 005_ExtLib's Installer (the [installer] job), run the way setup runs it (as stubs/SetupHost does), against
// Mono's file-backed registry pointed at a temporary folder (MONO_REGISTRY_PATH) that holds keys as on a machine
// with AutoCAD and GstarCAD installed. Needs <product>/Tool/Rsrc/Cuix/*.cuix laid out from 005_ExtLib/Tool.
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using ExtLib.Src;
using Microsoft.Win32;
using Xunit;

public class InstallerTests
{
    static readonly string Tmp = Path.Combine(Path.GetTempPath(), "VORTEX-InstallerTests");
    const string Acad = @"SOFTWARE\Autodesk\AutoCAD\", Gstar = @"S-1-5-21-1001\SOFTWARE\Gstarsoft\GstarCAD\";
    static string Cuix => Path.Combine(Tmp, "AppData/Gstarsoft/GstarCAD/R22/zh-CN/Support/VORTEX_zhchs.cuix");

    static InstallerTests()
    {
        if (Directory.Exists(Tmp)) Directory.Delete(Tmp, true);
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Tmp, "registry"));
        InstallFixedConfig.mAppData_FolderPath = Path.Combine(Tmp, "AppData");
        Directory.CreateDirectory(Path.GetDirectoryName(Cuix));
        foreach (string r in new[] { @"R21.0\ACAD-0001:804", @"R23.1\ACAD-3001:804" })
            Registry.LocalMachine.CreateSubKey(Acad + r + @"\Applications").Close();
        foreach (string r in new[] { "R21", "R22" })
            Registry.Users.CreateSubKey(Gstar + r + @"\zh-CN").Close();
    }

    // What .NET's Installer.Install/Uninstall call (Mono's are empty), with setup's /targetDir="[TARGETDIR]/".
    static void Run(params string[] steps)
    {
        var installer = new ExtLib.Src.Installer { Context = new InstallContext() };
        installer.Context.Parameters["targetDir"] = InstallFixedConfig.mRootDll_IsExtLibDll_FolderPath + "//";
        var state = new Hashtable();
        foreach (string step in steps)
            typeof(System.Configuration.Install.Installer).GetMethod(step, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(installer, new object[] { state });
    }
    static void Install() => Run("OnBeforeInstall", "Install", "OnAfterInstall");
    static void Uninstall() => Run("OnBeforeUninstall", "Uninstall", "OnAfterUninstall");
    static RegistryKey Vortex(RegistryKey hive, string path) => hive.OpenSubKey(path + @"\Applications\VORTEX");
    static string CoreDll(string folder) => Path.Combine(InstallFixedConfig.mRootProduct_IsVortex_FolderPath, folder, "Core.dll");

    [Fact]
    public void Install_RegistersCoreDll_AndCopiesCuix()
    {
        Install();
        using (var key = Vortex(Registry.LocalMachine, Acad + @"R23.1\ACAD-3001:804"))
        {
            Assert.Equal(CoreDll("CoreDll_Autodesk2018_24"), key.GetValue("LOADER"));
            Assert.Equal(2, key.GetValue("LOADCTRLS"));
            Assert.Equal(1, key.GetValue("MANAGED"));
            Assert.Equal("Auto load Core.dll", key.GetValue("DESCRIPTION"));
        }
        using (var key = Vortex(Registry.Users, Gstar + @"R22\zh-CN"))
            Assert.Equal(CoreDll("CoreDll_Gstar2022_23"), key.GetValue("LOADER"));
        Assert.True(File.Exists(Cuix));
    }

    [Fact]
    public void Uninstall_RemovesKeys_Cuix_AndInstallConfig()
    {
        Install();
        Assert.NotNull(Vortex(Registry.LocalMachine, Acad + @"R23.1\ACAD-3001:804"));
        Uninstall();
        bool configRemoved = !Directory.Exists(InstallFixedConfig.mInstallConfig_FolderPath);
        Directory.CreateDirectory(InstallFixedConfig.mInstallConfig_FolderPath); // put it back for later runs from this folder
        File.WriteAllText(InstallFixedConfig.mInstallConfigJson_FilePath, InstallConfig.mInstallConfig_JObj.ToString());
        Assert.True(configRemoved);
        Assert.Null(Vortex(Registry.LocalMachine, Acad + @"R23.1\ACAD-3001:804"));
        Assert.Null(Vortex(Registry.Users, Gstar + @"R22\zh-CN"));
        Assert.False(File.Exists(Cuix));
    }

    [Fact]
    public void Install_SkipsReleasesBelowTheMinimum()
    {
        Install();
        Assert.NotNull(Vortex(Registry.LocalMachine, Acad + @"R23.1\ACAD-3001:804"));
        Assert.Null(Vortex(Registry.LocalMachine, Acad + @"R21.0\ACAD-0001:804"));
        Assert.Null(Vortex(Registry.Users, Gstar + @"R21\zh-CN"));
    }

    // The resolver the Installer registers is asked again for a library it loaded (from another load context).
    [Fact]
    public void AssemblyResolve_AskedAgain_ReturnsTheLoadedLibraryAgain()
    {
        var args = new ResolveEventArgs("ICSharpCode.SharpZipLib, Version=1.4.2.13, Culture=neutral, PublicKeyToken=1b03e6acf1164f73");
        Assembly loaded = InstallFixedConfig.CurrentDomain_AssemblyResolve(null, args);
        Assert.NotNull(loaded);
        Assert.Same(loaded, InstallFixedConfig.CurrentDomain_AssemblyResolve(null, args));
    }
}
