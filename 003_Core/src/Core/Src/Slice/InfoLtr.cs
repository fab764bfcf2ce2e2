using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;

namespace Core.Src.Slice
{
    /// <summary>
    /// Adds and erases named layers, locking the document for each change. A null document does
    /// nothing.
    /// </summary>
    public class InfoLtr
    {
        public static string mSec_LtrName = "Sec_Ltr";
        public static string mSecPs_LtrName = "SecPs_Ltr";
        public static string mSliceRecord_LtrName = "SliceRecord_Ltr";

        public InfoLtr()
        {
        }

        /// <summary>
        /// Adds each missing layer with its given ACI color. Layers that already exist keep their
        /// current color.
        /// </summary>
        public void AddLtr(Document doc, Dictionary<string, short> ltrName2Color_Dic)
        {
            if (doc != null)
            {
                using (doc.LockDocument())
                {
                    Database db = doc.Database;
                    using (Transaction txl = db.TransactionManager.StartTransaction())
                    {
                        LayerTable lt = txl.GetObject(db.LayerTableId, OpenMode.ForWrite) as LayerTable;
                        foreach (KeyValuePair<string, short> item in ltrName2Color_Dic)
                        {
                            string ltrName = item.Key;
                            short clrIndex = item.Value;
                            if (!lt.Has(ltrName))
                            {
                                LayerTableRecord ltr = new LayerTableRecord();
                                ltr.Name = ltrName;
                                ltr.Color = Color.FromColorIndex(ColorMethod.ByAci, clrIndex);
                                // A layer that cannot be added is skipped, so the remaining layers
                                // are still added and the transaction still commits.
                                try
                                {
                                    lt.Add(ltr);
                                    txl.AddNewlyCreatedDBObject(ltr, true);
                                }
                                catch (System.Exception)
                                {
                                }
                            }
                        }

                        txl.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Erases every layer whose name is in the set, using the set's own comparer. Names not
        /// found are ignored.
        /// </summary>
        public void RemoveLtr(Document doc, HashSet<string> ltrNames)
        {
            if (doc != null)
            {
                using (doc.LockDocument())
                {
                    Database db = doc.Database;
                    using (Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        LayerTable lt = trans.GetObject(db.LayerTableId, OpenMode.ForWrite) as LayerTable;
                        foreach (ObjectId tableId in lt)
                        {
                            if (tableId != ObjectId.Null)
                            {
                                LayerTableRecord ltr = trans.GetObject(tableId, OpenMode.ForWrite) as LayerTableRecord;
                                if (ltr != null)
                                {
                                    if (ltrNames.Contains(ltr.Name))
                                    {
                                        // If an erase throws, the transaction is disposed without
                                        // commit, so none of the erasures in this call take
                                        // effect.
                                        ltr.Erase();
                                    }
                                }
                            }
                        }

                        trans.Commit();
                    }
                }
            }
        }
    }
}
