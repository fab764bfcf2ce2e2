// Stand-in for AutoCAD's publishing and data-extraction services (AcPublishMgd, AcDxMgd) and the few application
// members the publish block-template module (006_PublishUi) calls. A data-extraction settings file (.dxe) is kept in
// this stand-in's own plain JSON format:
//   {"ExtractFlags":5,"DrawingList":{"Files":["a.dwg",...],"Folders":[{"Folder":"dir","SelectedFiles":["dir/b.dwg",...]}]}}
// (Files may be relative to the .dxe's folder; IDxFileReference.Resolve makes them whole.)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace Autodesk.AutoCAD.Publishing
{
    public delegate bool InvokePublishBlockTemplateDialog(StringCollection srcDwgList, string blkfile, bool bEdit, out string savedBlkFile);

    public static class AcPublishServices
    {
        /// <summary>The procedure publish calls to show the block-template dialog (set by the module; called by the host).</summary>
        public static InvokePublishBlockTemplateDialog InvokePublishBlockTemplateDialogProc { get; private set; }
        public static void SetInvokePublishBlockTemplateDialogProc(InvokePublishBlockTemplateDialog proc) => InvokePublishBlockTemplateDialogProc = proc;
    }
}

namespace Autodesk.AutoCAD.PlottingServices { internal static class NamespaceMarker { } }

namespace Autodesk.AutoCAD.DataExtraction
{
    /// <summary>
    /// Only None is named here, while AutoCAD's ExtractFlags names many flags; any number read from
    /// a settings file is cast to this type unchanged.
    /// </summary>
    [Flags]
    public enum ExtractFlags { None = 0 }

    public interface IDxFileReference { string Resolve(string rootPath); }
    public interface IDxFolder { IList<IDxFileReference> SelectedFiles { get; } }
    public interface IDxFileList { IList<IDxFileReference> Files { get; } IList<IDxFolder> Folders { get; } }

    public class DxFileReference : IDxFileReference
    {
        private readonly string mPath;
        public DxFileReference(string path) { mPath = path; }
        public string Resolve(string rootPath) => Path.IsPathRooted(mPath) ? mPath : Path.GetFullPath(Path.Combine(rootPath, mPath));
        public override string ToString() => mPath;
    }

    public class DxFolder : IDxFolder
    {
        public string Folder { get; set; }
        public IList<IDxFileReference> SelectedFiles { get; } = new List<IDxFileReference>();
    }

    public class DxFileList : IDxFileList
    {
        public IList<IDxFileReference> Files { get; } = new List<IDxFileReference>();
        public IList<IDxFolder> Folders { get; } = new List<IDxFolder>();
    }

    public class DxExtractorSettings
    {
        public ExtractFlags ExtractFlags { get; set; }
        public IDxFileList DrawingList { get; } = new DxFileList();
    }

    public class DxDrawingDataExtractor
    {
        public DxExtractorSettings Settings { get; } = new DxExtractorSettings();
    }

    public class DxExtractionSettings
    {
        public DxDrawingDataExtractor DrawingDataExtractor { get; } = new DxDrawingDataExtractor();

        /// <summary>Reads a settings file; throws when it is missing or not this format.</summary>
        public static DxExtractionSettings FromFile(string fileName, bool readOnly, bool resolvePaths)
        {
            var json = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(File.ReadAllText(fileName));
            var result = new DxExtractionSettings();
            DxExtractorSettings settings = result.DrawingDataExtractor.Settings;
            settings.ExtractFlags = (ExtractFlags)Convert.ToInt32(json["ExtractFlags"]);
            var list = (Dictionary<string, object>)json["DrawingList"];
            foreach (object file in (IEnumerable)list["Files"])
                settings.DrawingList.Files.Add(new DxFileReference((string)file));
            foreach (Dictionary<string, object> folder in (IEnumerable)list["Folders"])
            {
                var dxFolder = new DxFolder { Folder = (string)folder["Folder"] };
                foreach (object file in (IEnumerable)folder["SelectedFiles"])
                    dxFolder.SelectedFiles.Add(new DxFileReference((string)file));
                settings.DrawingList.Folders.Add(dxFolder);
            }
            return result;
        }

        public void Save(string fileName)
        {
            DxExtractorSettings settings = DrawingDataExtractor.Settings;
            var list = new Dictionary<string, object>
            {
                ["Files"] = settings.DrawingList.Files.Select(f => f.ToString()).ToArray(),
                ["Folders"] = settings.DrawingList.Folders.Cast<DxFolder>().Select(f => new Dictionary<string, object>
                    { ["Folder"] = f.Folder, ["SelectedFiles"] = f.SelectedFiles.Select(s => s.ToString()).ToArray() }).ToArray(),
            };
            File.WriteAllText(fileName, new JavaScriptSerializer().Serialize(new Dictionary<string, object>
                { ["ExtractFlags"] = (int)settings.ExtractFlags, ["DrawingList"] = list }));
        }
    }
}

namespace Autodesk.AutoCAD.Runtime
{
    public static class SystemObjects
    {
        public static DynamicLinker DynamicLinker { get; } = new DynamicLinker();
    }

    public class DynamicLinker
    {
        /// <summary>The language of the running product: here the UI culture's.</summary>
        public int ProductLcid => CultureInfo.CurrentUICulture.LCID;
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class HostApplicationServices
    {
        public string Product { get; set; } = "AutoCAD";
    }
}

namespace Autodesk.AutoCAD.Windows
{
    /// <summary>A drawing's window: its caption is the drawing's file name (Drawing1.dwg for a new one).</summary>
    public class Window
    {
        private readonly ApplicationServices.Document mDoc;
        internal Window(ApplicationServices.Document doc) { mDoc = doc; }
        public string Text => Path.GetFileName(mDoc.Name);
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public partial class Document
    {
        public Windows.Window Window => new Windows.Window(this);
    }

    public static partial class Application
    {
        /// <summary>Shows a form modally over the application (here: over the host's UI thread).</summary>
        public static DialogResult ShowModalDialog(Form formToShow) => formToShow.ShowDialog();
    }
}
