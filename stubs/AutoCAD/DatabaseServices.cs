// Stand-in for AutoCAD's Autodesk.AutoCAD.DatabaseServices: an in-memory drawing database (symbol tables,
// entities, transactions) that is saved and read as DXF text (Dxf.cs), so drawings round-trip.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead = 0, ForWrite = 1 }
    public enum DwgVersion { Current = 33, Newest = 33 }
    public enum LineWeight { ByLayer = -1, ByLineWeightDefault = -3, LineWeight035 = 35 }

    public struct ObjectId : IEquatable<ObjectId>
    {
        internal readonly DBObject mObj;
        internal ObjectId(DBObject obj) { mObj = obj; }
        public static readonly ObjectId Null = new ObjectId(null);
        public bool IsNull => mObj == null;
        public bool IsValid => mObj != null;
        public bool IsErased => mObj != null && mObj.IsErased;
        public Database Database => mObj?.Database;
        /// <summary>
        /// Returns the object directly, with no transaction needed, unlike AutoCAD, where
        /// ObjectId.GetObject opens the object through the database's top transaction and throws
        /// when none is active.
        /// </summary>
        public DBObject GetObject(OpenMode mode) => mObj;
        public bool Equals(ObjectId other) => ReferenceEquals(mObj, other.mObj);
        public override bool Equals(object obj) => obj is ObjectId o && Equals(o);
        public override int GetHashCode() => mObj == null ? 0 : mObj.GetHashCode();
        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);
        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
        public override string ToString() => mObj == null ? "(0)" : $"({mObj.Handle})";
    }

    public abstract partial class DBObject : IDisposable
    {
        public Database Database { get; internal set; }
        public ObjectId ObjectId => Database == null ? ObjectId.Null : new ObjectId(this);
        public ObjectId Id => ObjectId;
        public ObjectId OwnerId { get; internal set; }
        /// <summary>
        /// Handle is a plain long counter in this stub, while AutoCAD uses a Handle struct.
        /// </summary>
        public long Handle { get; internal set; }
        public bool IsErased { get; private set; }
        public event EventHandler Modified;
        protected void OnModified() => Modified?.Invoke(this, EventArgs.Empty);
        public void Erase() => Erase(true);
        public void Erase(bool erasing) { IsErased = erasing; }
        public void UpgradeOpen() { }
        public void Dispose() { }
        public virtual DBObject Clone()
        {
            var copy = (DBObject)MemberwiseClone();
            copy.Database = null; copy.Handle = 0; copy.OwnerId = ObjectId.Null; copy.Modified = null;
            return copy;
        }
    }

    public partial class Transaction : IDisposable
    {
        private readonly TransactionManager mManager;
        internal Transaction(TransactionManager manager) { mManager = manager; }
        /// <summary>
        /// An erased id throws InvalidOperationException in this stub, whereas AutoCAD throws its
        /// own Autodesk.AutoCAD.Runtime.Exception with ErrorStatus.WasErased.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode) => id.IsErased ? throw new InvalidOperationException("eWasErased") : id.mObj;
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => id.mObj;
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }
        public void Commit() { }
        /// <summary>
        /// Commit and Abort do nothing here, so edits already made to objects stay and are never
        /// rolled back, unlike AutoCAD, where aborting or disposing without Commit undoes them.
        /// </summary>
        public void Abort() { }
        public void Dispose() { if (mManager.TopTransaction == this) mManager.TopTransaction = null; }
    }

    public partial class TransactionManager
    {
        public Transaction TopTransaction { get; internal set; }
        /// <summary>
        /// Each call replaces TopTransaction and disposing clears it, so a nested transaction does
        /// not restore the outer one, unlike AutoCAD, which keeps a stack of nested transactions.
        /// </summary>
        public Transaction StartTransaction() => TopTransaction = new Transaction(this);
    }

    public abstract partial class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public abstract partial class SymbolTable : DBObject, IEnumerable
    {
        internal readonly List<SymbolTableRecord> mRecords = new List<SymbolTableRecord>();
        public bool Has(string name) => mRecords.Any(r => !r.IsErased && string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
        public bool Has(ObjectId id) => mRecords.Any(r => r.ObjectId == id);
        public ObjectId this[string name] => mRecords.FirstOrDefault(r => !r.IsErased && string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase))?.ObjectId
            ?? throw new KeyNotFoundException(name);
        public ObjectId Add(SymbolTableRecord record)
        {
            // A duplicate name throws ArgumentException in this stub, whereas AutoCAD throws its
            // own Exception with eDuplicateRecordName.
            if (Has(record.Name)) throw new ArgumentException("eDuplicateRecordName");
            Database.Register(record);
            record.OwnerId = ObjectId;
            mRecords.Add(record);
            return record.ObjectId;
        }
        public IEnumerator GetEnumerator() => mRecords.Where(r => !r.IsErased).Select(r => r.ObjectId).ToList().GetEnumerator();
    }

    public partial class BlockTable : SymbolTable { }
    public partial class LayerTable : SymbolTable { }
    public partial class TextStyleTable : SymbolTable { }
    public partial class DimStyleTable : SymbolTable { }
    public partial class ViewportTable : SymbolTable { }

    public partial class BlockTableRecord : SymbolTableRecord, IEnumerable
    {
        public const string ModelSpace = "*Model_Space";
        public const string PaperSpace = "*Paper_Space";
        internal readonly List<Entity> Entities = new List<Entity>();
        public Point3d Origin { get; set; }
        public ObjectId AppendEntity(Entity entity)
        {
            Database.Register(entity);
            entity.OwnerId = ObjectId;
            Entities.Add(entity);
            return entity.ObjectId;
        }
        public IEnumerator GetEnumerator() => Entities.Where(e => !e.IsErased).Select(e => e.ObjectId).ToList().GetEnumerator();
    }

    public partial class LayerTableRecord : SymbolTableRecord
    {
        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByAci, 7);
        public LineWeight LineWeight { get; set; } = LineWeight.ByLineWeightDefault;
    }

    public partial class TextStyleTableRecord : SymbolTableRecord
    {
        public double TextSize { get; set; }
        public double PriorSize { get; set; }
    }

    public partial class DimStyleTableRecord : SymbolTableRecord
    {
        public int Dimadec { get; set; }
        public double Dimasz { get; set; }
        public int Dimatfit { get; set; }
        public int Dimazin { get; set; }
        public ObjectId Dimblk1 { get; set; }
        public ObjectId Dimblk2 { get; set; }
        public double Dimcen { get; set; }
        public Color Dimclrd { get; set; }
        public Color Dimclre { get; set; }
        public Color Dimclrt { get; set; }
        public int Dimdec { get; set; }
        public double Dimdli { get; set; }
        public double Dimexe { get; set; }
        public double Dimexo { get; set; }
        public double Dimgap { get; set; }
        public double Dimscale { get; set; }
        public int Dimtad { get; set; }
        public bool Dimtih { get; set; }
        public bool Dimtix { get; set; }
        public int Dimtmove { get; set; }
        public bool Dimtofl { get; set; }
        public bool Dimtoh { get; set; }
        public ObjectId Dimtxsty { get; set; }
        public double Dimtxt { get; set; }
        public int Dimzin { get; set; }
    }

    public partial class ViewTableRecord : SymbolTableRecord
    {
        public Point2d CenterPoint { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
    }

    public partial class ViewportTableRecord : SymbolTableRecord
    {
        public Point2d LowerLeftCorner { get; set; } = new Point2d(0, 0);
        public Point2d UpperRightCorner { get; set; } = new Point2d(1, 1);
        public Point2d CenterPoint { get; set; }
        public Vector3d ViewDirection { get; set; } = new Vector3d(0, 0, 1);
        public double Height { get; set; } = 100;
        public double Width { get; set; } = 100;
    }

    public partial class Database : IDisposable
    {
        private long mNextHandle = 1;
        public ObjectId BlockTableId { get; }
        public ObjectId LayerTableId { get; }
        public ObjectId TextStyleTableId { get; }
        public ObjectId DimStyleTableId { get; }
        public ObjectId ViewportTableId { get; }
        public TransactionManager TransactionManager { get; } = new TransactionManager();
        public string Filename { get; internal set; } = "";
        internal BlockTable Blocks => (BlockTable)BlockTableId.mObj;
        internal LayerTable Layers => (LayerTable)LayerTableId.mObj;
        internal BlockTableRecord ModelSpace => (BlockTableRecord)Blocks[BlockTableRecord.ModelSpace].mObj;

        /// <summary>
        /// Both arguments are ignored and the default tables and records are always built, unlike
        /// AutoCAD, where buildDefaultDrawing false gives a database without them.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            BlockTableId = Register(new BlockTable()).ObjectId;
            LayerTableId = Register(new LayerTable()).ObjectId;
            TextStyleTableId = Register(new TextStyleTable()).ObjectId;
            DimStyleTableId = Register(new DimStyleTable()).ObjectId;
            ViewportTableId = Register(new ViewportTable()).ObjectId;
            Blocks.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            Blocks.Add(new BlockTableRecord { Name = BlockTableRecord.PaperSpace });
            Layers.Add(new LayerTableRecord { Name = "0" });
            ((TextStyleTable)TextStyleTableId.mObj).Add(new TextStyleTableRecord { Name = "Standard" });
            ((DimStyleTable)DimStyleTableId.mObj).Add(new DimStyleTableRecord { Name = "Standard" });
            ((ViewportTable)ViewportTableId.mObj).Add(new ViewportTableRecord { Name = "*Active" });
        }

        internal T Register<T>(T obj) where T : DBObject
        {
            if (obj.Database == null) { obj.Database = this; obj.Handle = mNextHandle++; }
            return obj;
        }

        public void CloseInput(bool closeFile) { }
        public void Dispose() { }
    }

    public abstract partial class Entity : DBObject
    {
        private string mLayer = "0";
        public string Layer { get => mLayer; set { mLayer = value; OnModified(); } }
        public ObjectId LayerId
        {
            get => Database?.Layers.Has(mLayer) == true ? Database.Layers[mLayer] : ObjectId.Null;
            set => Layer = ((LayerTableRecord)value.mObj).Name;
        }
        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByLayer, 256);
        public int ColorIndex { get => Color.ColorIndex; set => Color = Color.FromColorIndex(value == 256 ? ColorMethod.ByLayer : ColorMethod.ByAci, (short)value); }
        public LineWeight LineWeight { get; set; } = LineWeight.ByLayer;
        public bool Visible { get; set; } = true;
        internal abstract IEnumerable<Point3d> Points { get; }
        public virtual Extents3d GeometricExtents
        {
            get
            {
                var ext = new Extents3d();
                foreach (var p in Points) ext.AddPoint(p);
                return ext;
            }
        }
        public abstract void TransformBy(Matrix3d transform);
    }
}
