// Stand-in for AutoCAD's registry wrapper (Autodesk.AutoCAD.Runtime.Registry): the machine's registry (under Mono a
// file-backed one in ~/.mono/registry).
namespace Autodesk.AutoCAD.Runtime
{
    public static class Registry
    {
        public static Microsoft.Win32.RegistryKey CurrentUser => Microsoft.Win32.Registry.CurrentUser;
    }
}
