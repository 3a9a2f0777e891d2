// Stand-in for AutoCAD's drawing database (not Autodesk's code): an in-memory store of the objects the plug-in writes,
// with transactions that keep or roll back the changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.GraphicsInterface;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead = 0, ForWrite = 1, ForNotify = 2 }

    public partial struct Handle : IEquatable<Handle>
    {
        public Handle(long value) { Value = value; }
        public long Value { get; }
        public bool Equals(Handle other) => Value == other.Value;
        public override bool Equals(object obj) => obj is Handle h && Equals(h);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString("X");
        public static bool operator ==(Handle a, Handle b) => a.Value == b.Value;
        public static bool operator !=(Handle a, Handle b) => a.Value != b.Value;
    }

    public partial struct ObjectId : IEquatable<ObjectId>, IComparable<ObjectId>
    {
        internal readonly DBObject Target;
        internal ObjectId(DBObject target) { Target = target; }
        public static readonly ObjectId Null = new ObjectId(null);
        public bool IsNull => Target == null;
        public bool IsValid => Target != null;
        public bool IsErased => Target != null && Target.IsErased;
        /// <summary>
        /// In this stub this is the same as IsErased. AutoCAD also counts an object whose owner is
        /// erased as effectively erased.
        /// </summary>
        public bool IsEffectivelyErased => IsErased;
        public Handle Handle => Target?.Handle ?? new Handle(0);
        public Database Database => Target?.Database;
        public RXClass ObjectClass => Target == null ? null : RXClass.Of(Target.GetType());
        /// <summary>
        /// This is the handle value, not the native object pointer it is in AutoCAD.
        /// </summary>
        public long OldIdPtr => Handle.Value;
        public DBObject GetObject(OpenMode mode) => Database.TransactionManager.GetObject(this, mode);
        /// <summary>
        /// openErased is ignored, because the call goes through GetObject(mode). Inside a
        /// transaction an erased object therefore throws eWasErased, where AutoCAD would open it.
        /// </summary>
        public DBObject GetObject(OpenMode mode, bool openErased) => GetObject(mode);
        public DBObject Open(OpenMode mode) => GetObject(mode);
        public DBObject Open(OpenMode mode, bool openErased) => GetObject(mode);
        public DBObject Open(OpenMode mode, bool openErased, bool forceOpenOnLockedLayer) => GetObject(mode);
        public bool Equals(ObjectId other) => ReferenceEquals(Target, other.Target);
        public override bool Equals(object obj) => obj is ObjectId o && Equals(o);
        public override int GetHashCode() => Target == null ? 0 : Target.GetHashCode();
        public int CompareTo(ObjectId other) => Handle.Value.CompareTo(other.Handle.Value);
        public override string ToString() => "(" + Handle.Value + ")";
        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);
        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
        public static bool operator <(ObjectId a, ObjectId b) => a.CompareTo(b) < 0;
        public static bool operator >(ObjectId a, ObjectId b) => a.CompareTo(b) > 0;
    }

    public partial class ObjectIdCollection : IEnumerable
    {
        readonly List<ObjectId> _ids = new List<ObjectId>();
        public ObjectIdCollection() { }
        public ObjectIdCollection(ObjectId[] ids) { _ids.AddRange(ids); }
        public int Count => _ids.Count;
        public ObjectId this[int index] { get => _ids[index]; set => _ids[index] = value; }
        public int Add(ObjectId id) { _ids.Add(id); return _ids.Count - 1; }
        public void Remove(ObjectId id) => _ids.Remove(id);
        public void RemoveAt(int index) => _ids.RemoveAt(index);
        public bool Contains(ObjectId id) => _ids.Contains(id);
        public int IndexOf(ObjectId id) => _ids.IndexOf(id);
        public void Insert(int index, ObjectId id) => _ids.Insert(index, id);
        public void Clear() => _ids.Clear();
        public void CopyTo(ObjectId[] array, int index) => _ids.CopyTo(array, index);
        public IEnumerator<ObjectId> GetEnumerator() => _ids.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class DBObjectCollection : IEnumerable, IDisposable
    {
        readonly List<DBObject> _items = new List<DBObject>();
        public int Count => _items.Count;
        public DBObject this[int index] { get => _items[index]; set => _items[index] = value; }
        public int Add(DBObject o) { _items.Add(o); return _items.Count - 1; }
        public void Remove(DBObject o) => _items.Remove(o);
        public void RemoveAt(int index) => _items.RemoveAt(index);
        public bool Contains(DBObject o) => _items.Contains(o);
        public int IndexOf(DBObject o) => _items.IndexOf(o);
        public void Clear() => _items.Clear();
        public IEnumerator<DBObject> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }

    public abstract partial class DBObject : Drawable
    {
        internal Database _db;
        internal long _handle;
        internal ObjectId _ownerId;
        internal bool _erased;
        internal ResultBuffer _xdata;
        internal ObjectId _extDict;

        public ObjectId ObjectId => _db == null ? ObjectId.Null : new ObjectId(this);
        public override ObjectId Id => ObjectId;
        public Handle Handle => new Handle(_handle);
        public Database Database => _db;
        public ObjectId OwnerId { get => _ownerId; set => _ownerId = value; }
        public bool IsErased => _erased;
        public bool IsNewObject => _db == null;
        /// <summary>
        /// These three are always true in this stub, whatever mode the object was opened in.
        /// AutoCAD reports the object's actual open and modified state.
        /// </summary>
        public bool IsWriteEnabled => true;
        public bool IsReadEnabled => true;
        public bool IsModified => true;
        public bool IsPersistent => _db != null;
        public ObjectId ExtensionDictionary => _extDict;

        public void Erase() => Erase(true);
        public virtual void Erase(bool erasing)
        {
            Changing();
            _erased = erasing;
        }
        public void UpgradeOpen() => Changing();
        /// <summary>Records the object in the top transaction before a change, so that an abort restores it; nothing for objects not in a database.</summary>
        internal void Changing() => _db?.RecordChange(this);
        public void DowngradeOpen() { }
        public void UpgradeFromNotify() { }
        public void DowngradeToNotify(bool wasWritten) { }
        public void Close() { }
        /// <summary>
        /// Cancel does nothing here, so no changes are undone. In AutoCAD it abandons the changes
        /// made since the object was opened.
        /// </summary>
        public void Cancel() { }

        public ResultBuffer XData
        {
            get => _xdata == null ? null : new ResultBuffer(_xdata.AsArray());
            // The setter replaces all xdata and accepts any application name. AutoCAD replaces
            // only the xdata of the applications named in the buffer and throws eRegappIdNotFound
            // for a name missing from the RegApp table.
            set { Changing(); _xdata = value == null ? null : new ResultBuffer(value.AsArray()); }
        }

        public ResultBuffer GetXDataForApplication(string appName)
        {
            if (_xdata == null) return null;
            var vals = _xdata.AsArray();
            var result = new List<TypedValue>();
            bool inApp = false;
            foreach (var tv in vals)
            {
                if (tv.TypeCode == (short)DxfCode.ExtendedDataRegAppName) inApp = string.Equals((string)tv.Value, appName, StringComparison.OrdinalIgnoreCase);
                if (inApp) result.Add(tv);
            }
            return result.Count == 0 ? null : new ResultBuffer(result.ToArray());
        }

        public void CreateExtensionDictionary()
        {
            if (!_extDict.IsNull) return;
            var dict = new DBDictionary();
            _db.AddObject(dict, ObjectId);
            _extDict = dict.ObjectId;
        }

        public virtual DBObject Clone()
        {
            var copy = (DBObject)MemberwiseClone();
            foreach (var f in Database.FieldsOf(copy.GetType()))
                f.SetValue(copy, Database.CopyValue(f.GetValue(copy)));
            copy._db = null; copy._handle = 0; copy._ownerId = ObjectId.Null; copy._erased = false; copy._extDict = ObjectId.Null;
            return copy;
        }

        /// <summary>
        /// Both ignore the owner, the mapping and isPrimary and return an unplaced copy with no
        /// database. AutoCAD adds the clone under the owner and records it in the mapping.
        /// </summary>
        public DBObject DeepClone(DBObject owner, IdMapping map, bool isPrimary) => Clone();
        public DBObject WblockClone(RXObject owner, IdMapping map, bool isPrimary) => Clone();

        /// <summary>Objects this object owns in the database (erased or listed with it).</summary>
        internal virtual IEnumerable<DBObject> OwnedObjects() { yield break; }
        internal virtual void OnAddedToDatabase() { }
    }

    public partial class IdMapping : IEnumerable, IDisposable
    {
        readonly Dictionary<ObjectId, ObjectId> _map = new Dictionary<ObjectId, ObjectId>();
        public IdPair this[ObjectId key] => new IdPair(key, _map[key], true);
        public bool Contains(ObjectId key) => _map.ContainsKey(key);
        internal void Add(ObjectId key, ObjectId value) => _map[key] = value;
        public IEnumerator GetEnumerator() => _map.Select(p => new IdPair(p.Key, p.Value, true)).GetEnumerator();
        public void Dispose() { }
    }

    public partial struct IdPair
    {
        /// <summary>
        /// IsPrimary and IsOwnerXlated are always true in this stub, however the pair arose.
        /// </summary>
        public IdPair(ObjectId key, ObjectId value, bool isCloned) { Key = key; Value = value; IsCloned = isCloned; IsPrimary = true; IsOwnerXlated = true; }
        public ObjectId Key { get; }
        public ObjectId Value { get; }
        public bool IsCloned { get; }
        public bool IsPrimary { get; }
        public bool IsOwnerXlated { get; }
    }

    public enum DuplicateRecordCloning { NotApplicable = 0, Ignore = 1, Replace = 2, XrefMangleName = 3, MangleName = 4, Merge = 5 }

    public partial class TransactionManager
    {
        readonly Database _db;
        internal readonly List<Transaction> Stack = new List<Transaction>();
        internal TransactionManager(Database db) { _db = db; }
        public Transaction StartTransaction()
        {
            var tr = new Transaction(_db, this);
            Stack.Add(tr);
            return tr;
        }
        /// <summary>
        /// This gives an ordinary transaction, with the same rollback on Abort.
        /// </summary>
        public Transaction StartOpenCloseTransaction() => StartTransaction();
        public Transaction TopTransaction => Stack.Count == 0 ? null : Stack[Stack.Count - 1];
        public int NumberOfActiveTransactions => Stack.Count;
        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false);
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            if (TopTransaction != null) return TopTransaction.GetObject(id, mode, openErased);
            // With no transaction open, this returns the object directly and throws only for a
            // null id. AutoCAD's TransactionManager.GetObject throws eNoActiveTransactions in that
            // case.
            if (id.IsNull) throw new Runtime.Exception(ErrorStatus.NullObjectId);
            return id.Target;
        }
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) => TopTransaction?.AddNewlyCreatedDBObject(obj, add);
        public void QueueForGraphicsFlush() { }
        public void FlushGraphics() { }
        public void EnableGraphicsFlush(bool doEnable) { }
    }

    public partial class Transaction : RXObject
    {
        readonly Database _db;
        readonly TransactionManager _tm;
        readonly List<KeyValuePair<DBObject, object[]>> _changes = new List<KeyValuePair<DBObject, object[]>>();
        readonly HashSet<DBObject> _saved = new HashSet<DBObject>();
        bool _ended;

        internal Transaction(Database db, TransactionManager tm) { _db = db; _tm = tm; }
        public TransactionManager TransactionManager => _tm;

        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false, false);
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => GetObject(id, mode, openErased, false);
        /// <summary>
        /// forceOpenOnLockedLayer is ignored and layer locks are never checked. AutoCAD throws
        /// eOnLockedLayer when an entity on a locked layer is opened for write unless that flag is
        /// true.
        /// </summary>
        public virtual DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            if (id.IsNull) throw new Runtime.Exception(ErrorStatus.NullObjectId);
            if (id.IsErased && !openErased) throw new Runtime.Exception(ErrorStatus.WasErased);
            if (mode == OpenMode.ForWrite) { ApplicationServices.Core.Application.DocumentManager.CheckLock(_db); Record(id.Target); }
            return id.Target;
        }

        /// <summary>
        /// This does nothing, and add=false changes nothing. New objects are tracked instead when
        /// AddObject hands them to the top transaction's RecordNew. In AutoCAD this call ties the
        /// object to the transaction.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }

        internal void Record(DBObject obj)
        {
            if (obj == null || _saved.Contains(obj)) return;
            _saved.Add(obj);
            _changes.Add(new KeyValuePair<DBObject, object[]>(obj, Database.SaveState(obj)));
        }

        internal void RecordNew(DBObject obj)
        {
            if (_saved.Contains(obj)) return;
            _saved.Add(obj);
            _changes.Add(new KeyValuePair<DBObject, object[]>(obj, null));
        }

        public void Commit()
        {
            if (_ended) return;
            End();
            var outer = _tm.TopTransaction;
            if (outer != null)
                foreach (var c in _changes)
                {
                    if (outer._saved.Contains(c.Key)) continue;
                    outer._saved.Add(c.Key);
                    outer._changes.Add(c);
                }
        }

        public void Abort()
        {
            if (_ended) return;
            End();
            for (int i = _changes.Count - 1; i >= 0; i--)
            {
                var c = _changes[i];
                if (c.Value == null) _db.Unregister(c.Key);
                else Database.RestoreState(c.Key, c.Value);
            }
        }

        void End()
        {
            _ended = true;
            _tm.Stack.Remove(this);
        }

        protected override bool DisposeWrapper()
        {
            if (!_ended) Abort();
            return true;
        }
    }

    public partial class Database : RXObject
    {
        readonly Dictionary<long, DBObject> _objects = new Dictionary<long, DBObject>();
        long _nextHandle = 1;
        ObjectId _clayer;
        ObjectId _textStyle;
        ObjectId _celtype;

        public Database() : this(true, true) { }
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager(this);
            if (!buildDefaultDrawing) return;
            BlockTableId = AddObject(new BlockTable(), ObjectId.Null);
            LayerTableId = AddObject(new LayerTable(), ObjectId.Null);
            TextStyleTableId = AddObject(new TextStyleTable(), ObjectId.Null);
            LinetypeTableId = AddObject(new LinetypeTable(), ObjectId.Null);
            RegAppTableId = AddObject(new RegAppTable(), ObjectId.Null);
            DimStyleTableId = AddObject(new DimStyleTable(), ObjectId.Null);
            ViewTableId = AddObject(new ViewTable(), ObjectId.Null);
            ViewportTableId = AddObject(new ViewportTable(), ObjectId.Null);
            UcsTableId = AddObject(new UcsTable(), ObjectId.Null);
            NamedObjectsDictionaryId = AddObject(new DBDictionary(), ObjectId.Null);
            DrawingDefaults.Build(this);
        }


        public TransactionManager TransactionManager { get; }
        public ObjectId BlockTableId { get; internal set; }
        public ObjectId LayerTableId { get; internal set; }
        public ObjectId TextStyleTableId { get; internal set; }
        public ObjectId LinetypeTableId { get; internal set; }
        public ObjectId RegAppTableId { get; internal set; }
        public ObjectId DimStyleTableId { get; internal set; }
        public ObjectId ViewTableId { get; internal set; }
        public ObjectId ViewportTableId { get; internal set; }
        public ObjectId UcsTableId { get; internal set; }
        public ObjectId NamedObjectsDictionaryId { get; internal set; }
        public ObjectId LayoutDictionaryId { get; internal set; }
        public ObjectId CurrentSpaceId { get; internal set; }
        public ObjectId Clayer { get => _clayer; set => _clayer = value; }
        public ObjectId Textstyle { get => _textStyle; set => _textStyle = value; }
        public ObjectId Celtype { get => _celtype; set => _celtype = value; }
        public Colors.Color Cecolor { get; set; } = Colors.Color.FromColorIndex(Colors.ColorMethod.ByLayer, 256);
        public string Filename { get; internal set; } = "";
        public string OriginalFileName => Filename;
        public bool TileMode { get; set; } = true;
        public double Ltscale { get; set; } = 1.0;
        public double Pdsize { get; set; }
        public int Pdmode { get; set; }
        public UnitsValue Insunits { get; set; } = UnitsValue.Millimeters;
        public bool Measurement => true;
        public Point3d Insbase { get; set; }
        Point3d _extmin, _extmax;
        /// <summary>EXTMIN/EXTMAX: the extents of model space's entities (as AutoCAD keeps them while entities are added); the stored value while model space is empty.</summary>
        public Point3d Extmin { get => ModelExtents()?.MinPoint ?? _extmin; internal set => _extmin = value; }
        public Point3d Extmax { get => ModelExtents()?.MaxPoint ?? _extmax; internal set => _extmax = value; }
        Extents3d? ModelExtents()
        {
            var pts = ((BlockTableRecord)((BlockTable)BlockTableId.Target)[BlockTableRecord.ModelSpace].Target)._entities.Where(e => !e.IsErased).SelectMany(e => e.ExtentPoints()).ToList();
            return pts.Count == 0 ? (Extents3d?)null : Extents3d.Of(pts);
        }

        internal ObjectId AddObject(DBObject obj, ObjectId owner)
        {
            if (obj._db != null) return obj.ObjectId;
            obj._db = this;
            obj._handle = _nextHandle++;
            obj._ownerId = owner;
            obj._erased = false;
            _objects[obj._handle] = obj;
            TransactionManager.TopTransaction?.RecordNew(obj);
            obj.OnAddedToDatabase();
            return obj.ObjectId;
        }

        internal void Unregister(DBObject obj)
        {
            _objects.Remove(obj._handle);
            obj._db = null;
        }

        internal void RecordChange(DBObject obj) => TransactionManager.TopTransaction?.Record(obj);

        internal IEnumerable<DBObject> AllObjects => _objects.Values.ToList();

        public bool TryGetObjectId(Handle handle, out ObjectId id)
        {
            id = _objects.TryGetValue(handle.Value, out DBObject o) ? o.ObjectId : ObjectId.Null;
            return !id.IsNull;
        }

        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            // createIfNotFound and identifier are ignored, so an unknown handle always throws
            // eKeyNotFound, where AutoCAD can create an id for it.
            if (_objects.TryGetValue(objHandle.Value, out DBObject o)) return o.ObjectId;
            throw new Runtime.Exception(ErrorStatus.KeyNotFound);
        }

        internal static readonly Dictionary<Type, FieldInfo[]> _fieldCache = new Dictionary<Type, FieldInfo[]>();
        internal static FieldInfo[] FieldsOf(Type type)
        {
            lock (_fieldCache)
            {
                if (_fieldCache.TryGetValue(type, out FieldInfo[] fs)) return fs;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
                return _fieldCache[type] = list.ToArray();
            }
        }

        internal static object CopyValue(object value)
        {
            switch (value)
            {
                case null: return null;
                case Array a: return a.Clone();
                case ResultBuffer rb: return new ResultBuffer(rb.AsArray());
                case ICollection c when value.GetType().IsGenericType:
                    return Activator.CreateInstance(value.GetType(), value);
                default: return value;
            }
        }

        internal static object[] SaveState(DBObject obj)
        {
            var fs = FieldsOf(obj.GetType());
            var state = new object[fs.Length];
            for (int i = 0; i < fs.Length; i++) state[i] = CopyValue(fs[i].GetValue(obj));
            return state;
        }

        internal static void RestoreState(DBObject obj, object[] state)
        {
            var fs = FieldsOf(obj.GetType());
            for (int i = 0; i < fs.Length; i++) fs[i].SetValue(obj, state[i]);
        }

        public void CloseInput(bool closeFile) { }
        protected override bool DisposeWrapper() => true;
    }

    public enum UnitsValue { Undefined = 0, Inches = 1, Feet = 2, Millimeters = 4, Centimeters = 5, Meters = 6 }

    public abstract partial class HostApplicationServices
    {
        public static HostApplicationServices Current { get; set; }
        public static Database WorkingDatabase { get; set; }
        public abstract string RegistryProductRootKey { get; }
        /// <summary>
        /// This only checks the name as given. AutoCAD also searches the drawing's folder and its
        /// support paths.
        /// </summary>
        public virtual string FindFile(string fileName, Database database, FindFileHint hint)
        {
            if (System.IO.File.Exists(fileName)) return fileName;
            throw new Runtime.Exception(ErrorStatus.FileNotFound);
        }
    }

    public enum FindFileHint { Default = 0, FontFile = 1, CompiledShapeFile = 2, TrueTypeFontFile = 3, EmbeddedImageFile = 4, XRefDrawing = 5, PatternFile = 6, ArxApplication = 7 }
}
