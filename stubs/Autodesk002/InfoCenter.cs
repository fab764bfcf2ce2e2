// Stand-in for AutoCAD's InfoCenter (Autodesk.AutoCAD.Internal.InfoCenter, Autodesk.Internal.InfoCenter): the
// entitlement check of cloud collaboration, which the signed-in Autodesk user passes.
using Autodesk.AutoCAD.Internal;

namespace Autodesk.AutoCAD.Internal.InfoCenter
{
    public class Entitlement
    {
        public static Entitlement Instance { get; } = new Entitlement();
        public bool Check() => WSUtils.IsLoggedIn();
    }
}

namespace Autodesk.Internal.InfoCenter { internal static class NamespaceMarker { } }
