// Stand-in for the AutoCAD .NET API members AutoCAD's home-page and cloud-collaboration modules (002_decompiled) call:
// TryGetSystemVariable, document activation/destruction and read-only state (DowngradeDocOpen), the file operation
// events (Autodesk.AutoCAD.Runtime.FileOperations: FileWillOpen may veto read-write, so the drawing opens read-only),
// a database's save events, the product's registry root, [JavaScriptCallback] and AutoCAD's own exception type.
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static partial class Application
    {
        /// <summary>The variable's value, or null when this product has no such variable.</summary>
        public static object TryGetSystemVariable(string name) => GetSystemVariable(name);
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public delegate void DocumentDestroyedEventHandler(object sender, DocumentDestroyedEventArgs e);

    public class DocumentDestroyedEventArgs : EventArgs
    {
        public string FileName { get; }
        public DocumentDestroyedEventArgs(string fileName) { FileName = fileName; }
    }

    public partial class DocumentCollection
    {
        private Document mActiveDocument;
        public event DocumentCollectionEventHandler DocumentActivated;

        private void Activate(Document doc)
        {
            mActiveDocument = doc;
            if (doc != null) DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(doc));
        }

        public Document AppContextOpenDocument(string fileName) => Open(fileName);

        /// <summary>The document of the database, or null when no open document holds it.</summary>
        public Document GetDocument(Database db) => mDocs.Find(d => d.Database == db);

        /// <summary>Opens a drawing as AutoCAD does: FileWillOpen first (a veto of read-write opens it read-only),
        /// FileOpenAborted when it cannot be read.</summary>
        private Document OpenWithEvents(string fileName, bool forReadOnly)
        {
            var e = new FileOperationsEventArgs(fileName, forReadOnly);
            FileOperations.Raise(FileOperations.sWillOpen, e);
            try
            {
                return OpenFile(fileName, forReadOnly || e.VetoStatus != FileOperationsEventArgs.VetoStatusType.NoVeto);
            }
            catch (System.Exception)
            {
                FileOperations.Raise(FileOperations.sOpenAborted, e);
                throw;
            }
        }

        private void Destroyed(Document doc)
        {
            DocumentDestroyed?.Invoke(this, new DocumentDestroyedEventArgs(doc.Database.Filename));
            FileOperations.Raise(FileOperations.sHasClosed, new FileOperationsEventArgs(doc.Database.Filename, doc.IsReadOnly));
        }
    }

    public partial class Document
    {
        public bool IsReadOnly { get; internal set; }

        /// <summary>Turns the drawing read-only (AutoCAD does so when another holds the file).</summary>
        public void DowngradeDocOpen(bool bPromptForSave) { IsReadOnly = true; }
    }
}

namespace Autodesk.AutoCAD.Runtime
{
    public delegate void FileOperationsEventHandler(FileOperationsEventArgs e);

    public class FileOperationsEventArgs : EventArgs
    {
        public enum VetoStatusType { NoVeto = 0, VetoReadWrite = 1 }
        public string FilePath { get; }
        public bool ReadOnly { get; }
        /// <summary>Drawings are opened as drawings here, never as references.</summary>
        public bool ReferenceFile => false;
        public bool ReloadPrimary => false;
        /// <summary>The stand-in's drawings do not track changes, so a closed drawing is never known to be unmodified.</summary>
        public bool KnownToBeUnmodified => false;
        public VetoStatusType VetoStatus { get; private set; }
        public FileOperationsEventArgs(string filePath, bool readOnly) { FilePath = filePath; ReadOnly = readOnly; }
        public void Veto(VetoStatusType status) { VetoStatus = status; }
    }

    /// <summary>AutoCAD's file operation events: every instance hears every file.</summary>
    public class FileOperations
    {
        internal static FileOperationsEventHandler sWillOpen, sOpenAborted, sHasClosed;
        public event FileOperationsEventHandler FileWillOpen { add => sWillOpen += value; remove => sWillOpen -= value; }
        public event FileOperationsEventHandler FileOpenAborted { add => sOpenAborted += value; remove => sOpenAborted -= value; }
        public event FileOperationsEventHandler FileHasClosed { add => sHasClosed += value; remove => sHasClosed -= value; }
        internal static void Raise(FileOperationsEventHandler handler, FileOperationsEventArgs e) => handler?.Invoke(e);
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavaScriptCallbackAttribute : Attribute
    {
        public string Name { get; }
        public JavaScriptCallbackAttribute(string name) { Name = name; }
    }

    public class Exception : System.Exception { }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public delegate void DatabaseIOEventHandler(object sender, DatabaseIOEventArgs e);

    public class DatabaseIOEventArgs : EventArgs
    {
        public string FileName { get; }
        public DatabaseIOEventArgs(string fileName) { FileName = fileName; }
    }

    public partial class Database
    {
        public event DatabaseIOEventHandler BeginSave;
        public event DatabaseIOEventHandler SaveComplete;
        public event EventHandler AbortSave;

        public void SaveAs(string fileName, DwgVersion version)
        {
            BeginSave?.Invoke(this, new DatabaseIOEventArgs(fileName));
            try
            {
                WriteDxf(fileName, version);
            }
            catch (System.Exception)
            {
                AbortSave?.Invoke(this, EventArgs.Empty);
                throw;
            }
            SaveComplete?.Invoke(this, new DatabaseIOEventArgs(fileName));
        }
    }

    public partial class HostApplicationServices
    {
        public static HostApplicationServices Current { get; } = new HostApplicationServices();
        /// <summary>The product's key under HKEY_CURRENT_USER (AutoCAD 2024, English).</summary>
        public string UserRegistryProductRootKey => @"Software\Autodesk\AutoCAD\R24.3\ACAD-7101:409";
    }
}

namespace Autodesk.AutoCAD.DatabaseServices.Internal { internal static class NamespaceMarker { } }
