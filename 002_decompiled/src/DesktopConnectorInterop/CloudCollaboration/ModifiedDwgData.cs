using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace CollaborationInterop
{
    /// <summary>
    /// Which cloud drawings were saved (so must be synced back) and which of them were closed so.
    /// </summary>
    public class ModifiedDwgData
    {
        private Dictionary<string, Database> modified = new Dictionary<string, Database>(StringComparer.OrdinalIgnoreCase);
        private HashSet<string> toBeDestroyed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public Database ActivatedDb { get; set; }

        public void Add(string filePath, Database db)
        {
            modified[filePath] = db;
        }

        public bool IsModified(Database db)
        {
            return modified.ContainsValue(db);
        }

        public void Remove(string filePath)
        {
            modified.Remove(filePath);
            toBeDestroyed.Remove(filePath);
        }

        /// <summary>
        /// The drawing is about to close: keep whether it was modified until it is destroyed.
        /// </summary>
        public void ToBeDestroyed(Database db)
        {
            if (IsModified(db))
            {
                toBeDestroyed.Add(db.Filename);
            }
        }

        public bool IsTobeDestroyed(string filePath)
        {
            return toBeDestroyed.Contains(filePath);
        }

        /// <summary>
        /// Modified, but closed without passing through DocumentToBeDestroyed.
        /// </summary>
        public bool IsBreakDown(string filePath)
        {
            return modified.ContainsKey(filePath) && !toBeDestroyed.Contains(filePath);
        }
    }
}
