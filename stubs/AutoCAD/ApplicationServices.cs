// Stand-in for AutoCAD's Autodesk.AutoCAD.ApplicationServices: the application, its documents and system variables.
// Drawings are kept in memory (Database) and saved/opened as DXF text; the host example (stubs/AcadHost) drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static partial class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
        public static readonly Dictionary<string, object> SystemVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public static event EventHandler Idle;
        /// <summary>
        /// An unknown name gives null in this stub, unlike AutoCAD, which throws.
        /// </summary>
        public static object GetSystemVariable(string name) => SystemVariables.TryGetValue(name, out object v) ? v : null;
        /// <summary>
        /// This stub stores any name with a value of any type, whereas AutoCAD throws for unknown
        /// variables and values of the wrong type.
        /// </summary>
        public static void SetSystemVariable(string name, object value) => SystemVariables[name] = value;

        /// <summary>Raised by the host when it has nothing to do.</summary>
        public static void RaiseIdle() => Idle?.Invoke(null, EventArgs.Empty);
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static partial class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;
        public static event EventHandler Idle { add => Core.Application.Idle += value; remove => Core.Application.Idle -= value; }
        public static object GetSystemVariable(string name) => Core.Application.GetSystemVariable(name);
        public static void SetSystemVariable(string name, object value) => Core.Application.SetSystemVariable(name, value);
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public class DocumentCollectionEventArgs : EventArgs
    {
        public Document Document { get; }
        public DocumentCollectionEventArgs(Document doc) { Document = doc; }
    }

    public partial class DocumentCollection : IEnumerable
    {
        private readonly List<Document> mDocs = new List<Document>();
        public Document MdiActiveDocument { get => mActiveDocument; set => Activate(value); }
        public int Count => mDocs.Count;
        public event DocumentCollectionEventHandler DocumentCreated;
        public event DocumentCollectionEventHandler DocumentToBeDestroyed;
        public event DocumentDestroyedEventHandler DocumentDestroyed;
        /// <summary>Commands queued by Document.SendStringToExecute, run by the host.</summary>
        public readonly Queue<string> PendingCommands = new Queue<string>();

        public IEnumerator GetEnumerator() => mDocs.ToArray().GetEnumerator();

        /// <summary>A new drawing from a template (a DXF file) or an empty one.</summary>
        public Document AppContextNewDocument(string templateFileName)
        {
            var db = new Database(true, false);
            if (!string.IsNullOrEmpty(templateFileName) && File.Exists(templateFileName))
                db.ReadDxf(templateFileName);
            int n = 1;
            while (mDocs.Exists(d => Path.GetFileName(d.Name) == $"Drawing{n}.dwg")) n++;
            return Add(new Document(db, Path.Combine(Directory.GetCurrentDirectory(), $"Drawing{n}.dwg")));
        }

        private Document OpenFile(string fileName, bool readOnly)
        {
            if (!File.Exists(fileName)) throw new FileNotFoundException(fileName);
            var db = new Database(false, false);
            db.ReadDxf(fileName);
            db.Filename = fileName;
            return Add(new Document(db, fileName) { IsReadOnly = readOnly });
        }

        public Document Open(string fileName, bool forReadOnly = false) => OpenWithEvents(fileName, forReadOnly);

        private Document Add(Document doc)
        {
            mDocs.Add(doc);
            MdiActiveDocument = doc;
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs(doc));
            return doc;
        }

        internal void Close(Document doc)
        {
            DocumentToBeDestroyed?.Invoke(this, new DocumentCollectionEventArgs(doc));
            mDocs.Remove(doc);
            doc.IsDisposed = true;
            if (MdiActiveDocument == doc) MdiActiveDocument = mDocs.Count > 0 ? mDocs[mDocs.Count - 1] : null;
            Destroyed(doc);
        }
    }

    public partial class Document
    {
        public Database Database { get; }
        public Editor Editor { get; }
        public string Name { get; internal set; }
        public bool IsDisposed { get; internal set; }

        internal Document(Database db, string name)
        {
            Database = db; Name = name; Editor = new Editor(this);
        }

        /// <summary>
        /// The returned lock does nothing in this stub, unlike AutoCAD, where it locks the document
        /// until it is disposed.
        /// </summary>
        public DocumentLock LockDocument() => new DocumentLock();

        /// <summary>
        /// Only queues the command text for the host. The activate, wrapUpInactiveDoc and
        /// echoCommand flags are ignored, unlike in AutoCAD, which honours them.
        /// </summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            Application.DocumentManager.PendingCommands.Enqueue(command);
        }

        public void CloseAndSave(string fileName)
        {
            Database.SaveAs(fileName, DwgVersion.Current);
            Application.DocumentManager.Close(this);
        }

        public void CloseAndDiscard() => Application.DocumentManager.Close(this);
    }

    public class DocumentLock : IDisposable
    {
        public void Dispose() { }
    }
}
