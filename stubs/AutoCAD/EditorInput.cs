// Stand-in for AutoCAD's Autodesk.AutoCAD.EditorInput: prompts are answered by lines the host reads from its console.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { OK = 5100, Cancel = -5002, Error = -5001 }

    public partial class Editor
    {
        /// <summary>Lines typed at the host's console; prompts take their answers from here.</summary>
        public static readonly BlockingCollection<string> Input = new BlockingCollection<string>();
        private readonly Document mDoc;
        internal Editor(Document doc) { mDoc = doc; }

        public void WriteMessage(string message, params object[] parameter) => Console.Write(parameter.Length > 0 ? string.Format(message, parameter) : message);

        private static string ReadAnswer(string prompt)
        {
            Console.WriteLine(prompt);
            // Waits at most ten minutes for a line and then answers as a cancel, whereas an
            // AutoCAD prompt has no such timeout.
            return Input.TryTake(out string line, TimeSpan.FromMinutes(10)) ? line : null;
        }

        public PromptResult GetString(PromptStringOptions options)
        {
            string line = ReadAnswer(options.Message);
            if (line == null) return new PromptResult(PromptStatus.Cancel, null);
            return new PromptResult(PromptStatus.OK, line);
        }

        private ViewTableRecord mView = new ViewTableRecord { Height = 100, Width = 100 };
        public ViewTableRecord GetCurrentView() => (ViewTableRecord)mView.Clone();
        public void SetCurrentView(ViewTableRecord view) { mView = view; }
        public void UpdateTiledViewportsFromDatabase() { }
        public void UpdateTiledViewportsInDatabase() { }
        /// <summary>
        /// These view updates do nothing here, whereas AutoCAD syncs the viewports and redraws the
        /// screen.
        /// </summary>
        public void UpdateScreen() { }

        public PromptSelectionResult GetSelection() => GetSelection(new PromptSelectionOptions());

        /// <summary>Selection by typing: "all", or a layer name, selects those entities of model space.</summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options)
        {
            string line = ReadAnswer(options.MessageForAdding ?? "Select objects (all | layer name):");
            if (string.IsNullOrWhiteSpace(line)) return new PromptSelectionResult(PromptStatus.Cancel, null);
            var ids = mDoc.Database.ModelSpace.Entities
                .Where(e => !e.IsErased && (line.Trim() == "all" || e.Layer == line.Trim())).Select(e => e.ObjectId).ToArray();
            return new PromptSelectionResult(ids.Length > 0 ? PromptStatus.OK : PromptStatus.Error, ids.Length > 0 ? new SelectionSet(ids) : null);
        }
    }

    public class PromptOptions
    {
        public string Message { get; set; }
        public PromptOptions(string message) { Message = message; }
    }

    public class PromptStringOptions : PromptOptions
    {
        public PromptStringOptions(string message) : base(message) { }
    }

    public class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; }
    }

    public class PromptResult
    {
        public PromptStatus Status { get; }
        public string StringResult { get; }
        internal PromptResult(PromptStatus status, string s) { Status = status; StringResult = s; }
    }

    public class PromptSelectionResult
    {
        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) { Status = status; Value = value; }
    }

    public class SelectedObject
    {
        public ObjectId ObjectId { get; }
        internal SelectedObject(ObjectId id) { ObjectId = id; }
    }

    public class SelectionSet : IEnumerable<SelectedObject>
    {
        private readonly ObjectId[] mIds;
        internal SelectionSet(ObjectId[] ids) { mIds = ids; }
        public int Count => mIds.Length;
        public SelectedObject this[int index] => new SelectedObject(mIds[index]);
        public ObjectId[] GetObjectIds() => (ObjectId[])mIds.Clone();
        public IEnumerator<SelectedObject> GetEnumerator() => mIds.Select(i => new SelectedObject(i)).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
