// Host commands for AutoCAD's home-page and cloud-collaboration modules (002): JS <callback> <JSON> calls a loaded
// module's [JavaScriptCallback] by name with the JSON, as AutoCAD's home page does, and prints the JSON it returns;
// SAVE and SAVEAS <file> save the active drawing as a drawing file (AutoCAD's SAVE/SAVEAS; a read-only drawing is not
// saved over its file); SETVAR <name> <value> sets a system variable (whole numbers as short); NETLOAD <file> loads a
// plug-in assembly as the command line's are (for variables a module reads when it starts, set them first).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace AcadHost
{
    public static partial class Program
    {
        private static readonly bool jsCommand = Register("JS", line =>
        {
            string[] parts = line.Split(new[] { ' ' }, 2);
            MethodInfo callback = AppDomain.CurrentDomain.GetAssemblies().SelectMany(LoadableTypes)
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(m => m.GetCustomAttribute<JavaScriptCallbackAttribute>()?.Name == parts[0]);
            if (callback == null)
                Console.WriteLine($"No JavaScript callback \"{parts[0]}\".");
            else
                Console.WriteLine(callback.Invoke(null, new object[] { parts.Length > 1 ? parts[1] : "" }));
        });

        private static readonly bool saveCommand = Register("SAVE", arg => Save(null));
        private static readonly bool saveAsCommand = Register("SAVEAS", arg => Save(Path.GetFullPath(arg)));

        private static readonly bool setvarCommand = Register("SETVAR", arg =>
        {
            string[] parts = arg.Split(new[] { ' ' }, 2);
            Application.SetSystemVariable(parts[0], short.TryParse(parts[1], out short number) ? (object)number : parts[1]);
        });

        private static readonly bool netloadCommand = Register("NETLOAD", arg => Load(Path.GetFullPath(arg)));

        private static Type[] LoadableTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
        }

        private static void Save(string fileName)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            string current = doc.Database.Filename;
            if (string.IsNullOrEmpty(fileName ?? current))
                Console.WriteLine("The drawing has no file yet: use SAVEAS <file>.");
            else if (doc.IsReadOnly && (fileName == null || fileName == current))
                Console.WriteLine("The drawing is open read-only: use SAVEAS <file>.");
            else
            {
                doc.Database.SaveAs(fileName ?? current, DwgVersion.Current);
                Console.WriteLine($"Saved {fileName ?? current}");
            }
        }
    }
}
