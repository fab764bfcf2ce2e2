// Stand-in for AutoCAD: namespaces the plug-in imports but takes nothing from.
namespace Autodesk.AutoCAD.Internal { internal static class NamespaceMarker { } }
namespace Autodesk.AutoCAD.GraphicsInterface { internal static class NamespaceMarker { } }
namespace Autodesk.AutoCAD.Windows { internal static class NamespaceMarker { } }
