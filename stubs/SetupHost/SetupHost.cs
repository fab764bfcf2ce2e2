// Stand-in for the Windows Installer's custom-action runner (what setup uses to run an installutil-style Installer):
//   mono SetupHost.exe install|uninstall <ExtLib.dll> /targetDir=<TARGETDIR>/     (TARGETDIR ends with a separator)
// Mono's installutil cannot stand in: it never gives the Installer a Context (so no /targetDir=); Mono's InstallContext
// keeps the '/' in keys and lowercases values, and Mono's Installer.Install/Uninstall are empty. So this parses
// /key=value as .NET does and calls the steps .NET's Installer.Install/Uninstall call.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;

static class SetupHost
{
    static void Main(string[] args)
    {
        var context = new InstallContext();
        foreach (string arg in args.Skip(2)) { int eq = arg.IndexOf('='); context.Parameters[arg.Substring(1, eq - 1)] = arg.Substring(eq + 1); }
        string[] steps = args[0] == "install" ? new[] { "OnBeforeInstall", "Install", "OnAfterInstall" } : new[] { "OnBeforeUninstall", "Uninstall", "OnAfterUninstall" };
        foreach (Type type in Assembly.LoadFrom(args[1]).GetTypes().Where(t => t.IsSubclassOf(typeof(Installer)) && t.GetCustomAttribute<RunInstallerAttribute>()?.RunInstaller == true))
        {
            var installer = (Installer)Activator.CreateInstance(type);
            installer.Context = context;
            IDictionary state = new Hashtable();
            foreach (string step in steps)
                typeof(Installer).GetMethod(step, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(installer, new object[] { state });
            Console.WriteLine("{0} {1}: done", args[0], type.FullName);
        }
    }
}
