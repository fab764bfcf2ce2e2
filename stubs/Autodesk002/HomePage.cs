// Stand-in for the home page's side of AutoCAD (CollaborationInterop.HomePageInterop, CollaborationJavaScript.Utils):
// binding the events the home page hears (when the last drawing closes the home page is shown and its JavaScript
// function, named by the proxy, is called: printed on the console and raised as PageScript), opening a drawing, the
// Select Template dialog (the template is asked for on the host's console: a name in LOCALROOTPREFIX/Template or a
// full path, empty cancels), the template MRU lists in the registry, the JSON results and waypoints of the page.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using CollaborationJavaScript.Utils;
using CollaborationUtils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Registry = Microsoft.Win32.Registry;

namespace CollaborationInterop
{
    public class HomePageInterop
    {
        /// <summary>The JavaScript AutoCAD runs in the home page.</summary>
        public static event Action<string> PageScript;

        public void BindEvents()
        {
            Application.DocumentManager.DocumentDestroyed -= DocumentDestroyed;
            Application.DocumentManager.DocumentDestroyed += DocumentDestroyed;
        }

        public void UnbindEvents() => Application.DocumentManager.DocumentDestroyed -= DocumentDestroyed;

        private void DocumentDestroyed(object sender, DocumentDestroyedEventArgs e)
        {
            if (Application.DocumentManager.Count > 0) return;
            string script = Proxy.Instance.GetJSCallbackFuncName(JSCallbackIndex.HomePageActivated) + "()";
            Console.WriteLine("[home page] " + script);
            PageScript?.Invoke(script);
        }

        public ReturnCode OpenDrawing(string fileName, bool forReadOnly)
        {
            Application.DocumentManager.Open(fileName, forReadOnly);
            return ReturnCode.Success;
        }

        public bool CreateDrawingFromTemplate()
        {
            string folder = Path.Combine((string)Application.GetSystemVariable("LOCALROOTPREFIX"), "Template");
            Console.WriteLine($"Select template (in {folder}; empty to cancel):");
            if (!Editor.Input.TryTake(out string name, TimeSpan.FromMinutes(10)) || string.IsNullOrWhiteSpace(name)) return false;
            string template = Path.Combine(folder, name.Trim());
            if (!File.Exists(template))
            {
                Console.WriteLine($"{template} was not found.");
                return false;
            }
            Application.DocumentManager.AppContextNewDocument(template);
            MRUTemplates.LastUsed = template;
            return true;
        }

        public void syncIfFileInDocDrives(string fileName, bool forceSync)
        {
            if (DesktopConnectorInterop.DesktopConnectorDrive.IsFileInDrives(fileName)) new DesktopConnectorInterop.DocsDrive().SyncOnNextOpen(fileName);
        }
    }
}

namespace CollaborationJavaScript.Utils
{
    public static class ConverterUtils
    {
        /// <summary>The answer the home page's JavaScript gets: the code, and a message or a result.</summary>
        public static string ToJSONResult(ReturnCode code, object result = null)
        {
            var json = new JObject { ["returnCode"] = (int)code };
            if (result is JToken token) json["result"] = token;
            else if (result != null) json["message"] = result.ToString();
            return json.ToString(Formatting.None);
        }
    }

    public static class WayPointUtils
    {
        /// <summary>A waypoint from the page's JSON: {"name": "...", "attributes": {"key": value}}.</summary>
        public static AdpWaypoint Parse(string args, out string error)
        {
            error = null;
            JObject json;
            try { json = JObject.Parse(args); }
            catch (JsonException ex) { error = ex.Message; return null; }
            string name = json.Value<string>("name");
            if (string.IsNullOrEmpty(name))
            {
                error = "The waypoint has no name.";
                return null;
            }
            var wp = new AdpWaypoint(name);
            foreach (JProperty attribute in (json["attributes"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                if (attribute.Value.Type == JTokenType.Boolean) wp.addAttribute(attribute.Name, (bool)attribute.Value);
                else if (attribute.Value.Type == JTokenType.Integer) wp.addAttribute(attribute.Name, (int)attribute.Value);
                else wp.addAttribute(attribute.Name, attribute.Value.ToString());
            }
            return wp;
        }
    }

    /// <summary>The most recently used templates: the product's list and the list shared by all releases, in the registry.</summary>
    public static class MRUTemplates
    {
        private const int Size = 9;
        private const string SharedKey = @"Software\Autodesk\AutoCAD\Recent Template List";
        private static string ProductKey => HostApplicationServices.Current.UserRegistryProductRootKey + @"\Recent Template List";
        /// <summary>The template the last drawing was made from.</summary>
        internal static string LastUsed;

        public static List<string> GetList() => Read(ProductKey);

        public static List<string> GetSharedList() => Read(SharedKey);

        private static List<string> Read(string keyName)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(keyName))
                    return Enumerable.Range(1, Size).Select(i => key.GetValue("Template" + i) as string).Where(t => t != null).ToList();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool TryUpdate(out string error)
        {
            error = null;
            if (LastUsed == null)
            {
                error = "No drawing has been made from a template.";
                return false;
            }
            try
            {
                foreach (string keyName in new[] { ProductKey, SharedKey })
                {
                    var list = new[] { LastUsed }.Concat(Read(keyName).Where(t => !string.Equals(t, LastUsed, StringComparison.OrdinalIgnoreCase))).Take(Size).ToList();
                    using (var key = Registry.CurrentUser.CreateSubKey(keyName))
                        for (int i = 0; i < list.Count; i++) key.SetValue("Template" + (i + 1), list[i]);
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
    }
}
