/*
 * Exposes static handlers that a JavaScript home page calls by name, each taking a string argument
 * and returning a JSON result built by ConverterUtils.ToJSONResult. Most handlers forward to one
 * shared HomePageInterop instance, to MRUTemplates or to the platform login utilities. Several of
 * them catch exceptions and return a ReturnCode with the exception message, so the page gets a
 * result instead of an exception. A test hook appends results to JSON files under the temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using CollaborationInterop;
using CollaborationJavaScript.Utils;
using CollaborationUtils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Exception = System.Exception;

namespace CollaborationJavaScript
{
    public class HomePageJS
    {
        /// <summary>
        /// Shared by every handler here and by syncIfFileInDocDrives; assigning a different
        /// instance redirects all of them at once.
        /// </summary>
        public static HomePageInterop Interop { get; set; } = new HomePageInterop();

        [JavaScriptCallback("bindHomePageEvents")]
        public static string BindHomePageEvents(string args)
        {
            try
            {
                Interop.BindEvents();
                return ConverterUtils.ToJSONResult(ReturnCode.Success);
            }
            catch (Exception ex)
            {
                return ConverterUtils.ToJSONResult(ReturnCode.InternalError, ex.Message);
            }
        }

        [JavaScriptCallback("unbindHomePageEvents")]
        public static string UnbindHomePageEvents(string args)
        {
            try
            {
                Interop.UnbindEvents();
                return ConverterUtils.ToJSONResult(ReturnCode.Success);
            }
            catch (Exception ex)
            {
                return ConverterUtils.ToJSONResult(ReturnCode.InternalError, ex.Message);
            }
        }

        [JavaScriptCallback("acLogin")]
        public static string AcLogin(string args)
        {
            try
            {
                // Prompts for a login only when the current one is not valid. If the prompt also
                // fails, the page gets InvalidLogonStatus rather than an error.
                bool bValidLogin = Autodesk.AutoCAD.Internal.WSUtils.IsLoginValid();
                if (!bValidLogin)
                {
                    bValidLogin = Autodesk.AutoCAD.Internal.WSUtils.Login();
                }
                return ConverterUtils.ToJSONResult(bValidLogin ? ReturnCode.Success : ReturnCode.InvalidLogonStatus);
            }
            catch (Exception ex)
            {
                return ConverterUtils.ToJSONResult(ReturnCode.InternalError, ex.Message);
            }
        }

        [JavaScriptCallback("openDrawing")]
        public static string OpenDrawing(string args)
        {
            try
            { 
                // Serves only as a type template for DeserializeAnonymousType. Fields missing from
                // args keep these defaults, an empty file name and false.
                var settings = new { fileName = "", forReadOnly = false };
                var parameters = JsonConvert.DeserializeAnonymousType(args, settings);
                return ConverterUtils.ToJSONResult(Interop.OpenDrawing(parameters.fileName, parameters.forReadOnly));
            }
            catch (Exception ex)
            {
                // Any failure here, including malformed JSON, is reported as FailedOpenFileError
                // rather than InternalError.
                return ConverterUtils.ToJSONResult(ReturnCode.FailedOpenFileError, ex.Message);
            }
        }

        [JavaScriptCallback("createDrawingFromTemplateDlg")]
        public static string CreateDrawingFromTemplateDlg(string argsMsg)
        {
            // Returns Success in both branches, so the page tells a created drawing from a
            // cancelled dialog only by the message text.
            if (Interop.CreateDrawingFromTemplate())
            {
                // Records the template just used. The JSON string this returns is discarded, so a
                // registry failure here does not change the reply.
                UpdateMRUTemplates();
                return ConverterUtils.ToJSONResult(ReturnCode.Success, "Drawing created.");
            }
            else
            {
                return ConverterUtils.ToJSONResult(ReturnCode.Success, "Aborted by user.");
            }
        }

        [JavaScriptCallback("getMRUTemplates")]
        public static string GetMRUTemplates(string argsMsg)
        {
            List<string> templates = MRUTemplates.GetList();
            // A null list means the read failed. An empty list still gives Success with an empty
            // array.
            if (templates == null)
            {
                return ConverterUtils.ToJSONResult(ReturnCode.RegistryOperationError, "Failed to read templates from MRU");
            }
            // Drops entries whose files no longer exist, so the page is only offered paths that
            // can be opened now. Each remaining path becomes {name, fullPath}, with name being
            // just the file name.
            templates = templates.Where(w => File.Exists(w)).ToList();
            var result = new JArray(templates.Select(s => new JObject(new JProperty("name", Path.GetFileName(s)), new JProperty("fullPath", s))));

            return ConverterUtils.ToJSONResult(ReturnCode.Success, result);
        }

         [JavaScriptCallback("getSharedMRUTemplates")]
        public static string GetSharedMRUTemplates(string argsMsg)
        {
            // Same filtering and shape as GetMRUTemplates, but built from the shared list.
            List<string> templates = MRUTemplates.GetSharedList();
            if (templates == null)
            {
                return ConverterUtils.ToJSONResult(ReturnCode.RegistryOperationError, "Failed to read templates from MRU");
            }
            templates = templates.Where(w => File.Exists(w)).ToList();
            var result = new JArray(templates.Select(s => new JObject(new JProperty("name", Path.GetFileName(s)), new JProperty("fullPath", s))));

            return ConverterUtils.ToJSONResult(ReturnCode.Success, result);
        }

        [JavaScriptCallback("updateMRUTemplates")]
        public static string UpdateMRUTemplates(string argsMsg = "")
        {
            string error;
            // On failure, error carries the text that TryUpdate returns, which is sent to the page
            // in place of the success message.
            ReturnCode code = MRUTemplates.TryUpdate(out error) ? ReturnCode.Success : ReturnCode.RegistryOperationError;
            return ConverterUtils.ToJSONResult(code, code == ReturnCode.Success ? "Template has been added to MRU List" : error);
        }

        [JavaScriptCallback("getHelpBaseUrl")]
        public static string GetHelpBaseUrl(string argsMsg)
        {
            string url = RegistryUtils.GetHelpBaseUrl();
            // Ensures relative help paths can be appended directly, for example a base ending in
            // "/help" becomes "/help/".
            if (!url.EndsWith("/"))
            {
                url += "/";
            }
            JObject json = new JObject();
            json.Add("url", url);
            return ConverterUtils.ToJSONResult(ReturnCode.Success, json);
        }

        [JavaScriptCallback("waypointReached")]
        public static string WaypointReached(string args)
        {
            try
            {
                string strError = null;
                // Parse reports problems through strError rather than by throwing, so reached is
                // called only when no error text came back.
                AdpWaypoint wp = WayPointUtils.Parse(args, out strError);
                if (string.IsNullOrEmpty(strError))
                {
                    wp.reached();
                }
                else
                {
                    return ConverterUtils.ToJSONResult(ReturnCode.InternalError, strError);
                }
                return ConverterUtils.ToJSONResult(ReturnCode.Success);
            }
            catch (Exception ex)
            {
                return ConverterUtils.ToJSONResult(ReturnCode.InternalError, ex.Message);
            }
        }
        [JavaScriptCallback("writeTestResult")]
        public static string WriteTestResult(string args)
        {
            dynamic jsonInput = JObject.Parse(args);
            // Results go to a fixed log folder under the user's temp path, created on first use.
            string logPath = Path.Combine(Path.GetTempPath(), "JSTestHomePage\\\\logs");
            if (!Directory.Exists(logPath))
                Directory.CreateDirectory(logPath);
            // GetFileName keeps only the last path segment of the requested name, so the file is
            // always placed inside logPath.
            var fileToWrite = Path.Combine(logPath, Path.GetFileName(jsonInput.fileName.ToString()));
            bool append = jsonInput.append;
            try
            {
                JArray logContents = null;
                // In append mode the existing file must hold a JSON array. The new result is added
                // to its end and the whole array is rewritten. Otherwise the file is replaced by a
                // one-item array.
                if (File.Exists(fileToWrite) && append)
                    logContents = JArray.Parse(File.ReadAllText(fileToWrite));
                else
                    logContents = new JArray();
                logContents.Add(JObject.FromObject(jsonInput.testResult));
                File.WriteAllText(fileToWrite, logContents.ToString());
            }
            catch (Exception ex)
            {
                return ConverterUtils.ToJSONResult(ReturnCode.InternalError, ex.Message);
            }
            return ConverterUtils.ToJSONResult(ReturnCode.Success);
        }
        /// <summary>
        /// Not registered as a page handler; a plain pass-through that C# callers use to reach the
        /// shared Interop.
        /// </summary>
        public static void syncIfFileInDocDrives(string fileName, bool forceSync)
        {
            Interop.syncIfFileInDocDrives(fileName, forceSync);
        }
    }
}
