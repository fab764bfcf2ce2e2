// Stand-in for AutoCAD's ribbon (Autodesk.Windows in AdWindows.dll, Autodesk.AutoCAD.Ribbon): plain item
// classes whose fields hold no WPF types (images, orientation are kept as object) so they load under Mono.
// The host has no ribbon: ComponentManager.Ribbon and RibbonServices.RibbonPaletteSet stay null.
using System;
using System.Collections.ObjectModel;

namespace Autodesk.Windows
{
    public enum RibbonItemSize { Standard = 0, Large = 1 }

    public class RibbonItemEventArgs : EventArgs { }

    public static class ComponentManager
    {
        public static RibbonControl Ribbon { get; set; }
        public static event EventHandler<RibbonItemEventArgs> ItemInitialized;
        /// <summary>
        /// Public only in this stub so the host can raise ItemInitialized, whereas in AutoCAD the
        /// ComponentManager raises it itself as ribbon items are created.
        /// </summary>
        public static void RaiseItemInitialized() => ItemInitialized?.Invoke(null, new RibbonItemEventArgs());
    }

    public class RibbonItem
    {
        public string Id { get; set; }
        public object Tag { get; set; }
        public string Text { get; set; }
        public bool ShowText { get; set; }
        public bool ShowImage { get; set; }
        public bool IsEnabled { get; set; } = true;
        public RibbonItemSize Size { get; set; }
        public object LargeImage { get; set; }
    }

    public class RibbonLabel : RibbonItem { }

    public class RibbonButton : RibbonItem
    {
        public object Orientation { get; set; }
        public object CommandParameter { get; set; }
        public System.Windows.Input.ICommand CommandHandler { get; set; }
    }

    public class RibbonItemCollection : Collection<RibbonItem> { }
    public class RibbonPanelCollection : Collection<RibbonPanel> { }
    public class RibbonTabCollection : Collection<RibbonTab> { }

    public class RibbonPanelSource
    {
        public string Id { get; set; }
        public object Tag { get; set; }
        public string Title { get; set; }
        public RibbonItemCollection Items { get; } = new RibbonItemCollection();
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
    }

    public class RibbonTab
    {
        public string Id { get; set; }
        public object Tag { get; set; }
        public string Title { get; set; }
        public bool IsActive { get; set; }
        public RibbonPanelCollection Panels { get; } = new RibbonPanelCollection();
    }

    public class RibbonControl
    {
        public RibbonTabCollection Tabs { get; } = new RibbonTabCollection();
    }
}

namespace Autodesk.AutoCAD.Ribbon
{
    public class RibbonPaletteSet
    {
        public Autodesk.Windows.RibbonControl RibbonControl { get; set; }
    }

    public static class RibbonServices
    {
        public static RibbonPaletteSet RibbonPaletteSet { get; set; }
    }
}
