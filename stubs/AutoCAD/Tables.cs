// Stand-in for AutoCAD's symbol tables, dictionaries and result buffers (not Autodesk's code).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public abstract partial class SymbolTable : DBObject, IEnumerable
    {
        internal List<SymbolTableRecord> _records = new List<SymbolTableRecord>();

        public bool Has(string name) => Find(name) != null;
        public bool Has(ObjectId id) => _records.Any(r => r.ObjectId == id && !r.IsErased);
        public ObjectId this[string name] => Find(name)?.ObjectId ?? throw new Runtime.Exception(ErrorStatus.KeyNotFound);

        internal SymbolTableRecord Find(string name) =>
            _records.FirstOrDefault(r => !r.IsErased && string.Equals(r._name, name, StringComparison.OrdinalIgnoreCase));

        public ObjectId Add(SymbolTableRecord record)
        {
            if (record._name != null && record._name.StartsWith("*") && record._name.Length == 2 && this is BlockTable)
            {
                int n = 1;
                while (Has(record._name + n)) n++;
                record._name += n;
            }
            if (string.IsNullOrEmpty(record._name)) throw new Runtime.Exception(ErrorStatus.InvalidInput);
            if (Has(record._name)) throw new Runtime.Exception(ErrorStatus.DuplicateRecordName);
            Changing();
            _records.Add(record);
            return Database.AddObject(record, ObjectId);
        }

        public IEnumerator<ObjectId> GetEnumerator() => _records.Where(r => !r.IsErased).Select(r => r.ObjectId).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        /// <summary>
        /// Enumerating this still skips erased records, while AutoCAD's IncludingErased view also
        /// yields erased ones.
        /// </summary>
        public SymbolTable IncludingErased => this;
        internal override IEnumerable<DBObject> OwnedObjects() => _records;
    }

    public abstract partial class SymbolTableRecord : DBObject
    {
        internal string _name;
        public string Name
        {
            get => _name;
            set
            {
                // As in AutoCAD, a name with a character that symbol names may not hold is refused.
                if (value != null && value.IndexOfAny("<>/\\\":;?,=`".ToCharArray()) >= 0) throw new Runtime.Exception(ErrorStatus.InvalidInput);
                Changing();
                _name = value;
            }
        }
        public bool IsDependent => _name != null && _name.Contains("|");
        /// <summary>
        /// Always true here. In AutoCAD, an xref-dependent record whose reference is unresolved
        /// reports false.
        /// </summary>
        public bool IsResolved => true;
    }

    public partial class BlockTable : SymbolTable { }
    public partial class LayerTable : SymbolTable { }
    public partial class TextStyleTable : SymbolTable { }
    public partial class LinetypeTable : SymbolTable { }
    public partial class RegAppTable : SymbolTable { }
    public partial class DimStyleTable : SymbolTable { }
    public partial class ViewTable : SymbolTable { }
    public partial class ViewportTable : SymbolTable { }
    public partial class UcsTable : SymbolTable { }

    public partial class RegAppTableRecord : SymbolTableRecord { }
    public partial class DimStyleTableRecord : SymbolTableRecord { }
    public partial class UcsTableRecord : SymbolTableRecord { }
    public partial class LinetypeTableRecord : SymbolTableRecord
    {
        public string AsciiDescription { get; set; } = "";
    }
    public partial class TextStyleTableRecord : SymbolTableRecord
    {
        public string FileName { get; set; } = "txt";
        public double TextSize { get; set; }
        public double XScale { get; set; } = 1;
    }

    public partial class LayerTableRecord : SymbolTableRecord
    {
        internal Colors.Color _color = Colors.Color.FromColorIndex(Colors.ColorMethod.ByAci, 7);
        public Colors.Color Color { get => _color; set { Changing(); _color = value; } }
        public bool IsFrozen { get; set; }
        public bool IsOff { get; set; }
        public bool IsLocked { get; set; }
        public bool IsHidden { get; set; }
        public bool IsPlottable { get; set; } = true;
        /// <summary>
        /// Always true here. AutoCAD reports whether the layer is in use, from usage data that
        /// Database.GenerateUsageData produces.
        /// </summary>
        public bool IsUsed => true;
        public bool ViewportVisibilityDefault { get; set; }
        public string Description { get; set; } = "";
        public ObjectId LinetypeObjectId { get; set; }
        public LineWeight LineWeight { get; set; } = LineWeight.ByLineWeightDefault;
        public bool IsErasedLayer => IsErased;
    }

    public partial class BlockTableRecord : SymbolTableRecord, IEnumerable
    {
        public const string ModelSpace = "*Model_Space";
        public const string PaperSpace = "*Paper_Space";
        internal List<Entity> _entities = new List<Entity>();

        public Point3d Origin { get; set; }
        public string Comments { get; set; } = "";
        public bool Explodable { get; set; } = true;
        public UnitsValue Units { get; set; }
        public ObjectId LayoutId { get; set; }
        public bool IsLayout => !LayoutId.IsNull || string.Equals(Name, ModelSpace, StringComparison.OrdinalIgnoreCase);
        public bool IsAnonymous => Name != null && Name.StartsWith("*") && !IsLayout;
        internal string _xrefPath;
        public bool IsFromExternalReference => _xrefPath != null;
        /// <summary>
        /// Always false here. In AutoCAD, a block of an overlaid xref reports true, so here
        /// attached and overlaid xrefs are not told apart.
        /// </summary>
        public bool IsFromOverlayReference => false;
        public string PathName => _xrefPath ?? "";
        public bool IsAProxy => false;
        /// <summary>A dynamic block keeps its parameter graph under ACAD_ENHANCEDBLOCK in its extension dictionary.</summary>
        public bool IsDynamicBlock => !_extDict.IsNull && _extDict.Target is DBDictionary d && d.Contains("ACAD_ENHANCEDBLOCK");
        public bool HasAttributeDefinitions => _entities.Any(e => !e.IsErased && e is AttributeDefinition);

        public ObjectId AppendEntity(Entity entity)
        {
            if (Database == null) throw new Runtime.Exception(ErrorStatus.NotInDatabase);
            Changing();
            _entities.Add(entity);
            if (string.IsNullOrEmpty(entity._layerName)) entity.SetDatabaseDefaults(Database);
            return Database.AddObject(entity, ObjectId);
        }

        public IEnumerator<ObjectId> GetEnumerator() => _entities.Where(e => !e.IsErased).Select(e => e.ObjectId).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        /// <summary>
        /// As with SymbolTable.IncludingErased here, erased entities are still skipped, while
        /// AutoCAD yields them too.
        /// </summary>
        public BlockTableRecord IncludingErased => this;

        /// <summary>
        /// Both flags are ignored. Only live references that have an owner and point straight at
        /// this block are returned, so the nested references AutoCAD adds when directOnly is false
        /// never appear.
        /// </summary>
        public ObjectIdCollection GetBlockReferenceIds(bool directOnly, bool forceValidity)
        {
            var ids = new ObjectIdCollection();
            foreach (var o in Database.AllObjects)
                if (o is BlockReference br && !br.IsErased && br._btr == ObjectId && !br.OwnerId.IsNull)
                    ids.Add(br.ObjectId);
            return ids;
        }
        /// <summary>The anonymous blocks that references of this dynamic block use.</summary>
        public ObjectIdCollection GetAnonymousBlockIds()
        {
            var ids = new ObjectIdCollection();
            foreach (var o in Database.AllObjects)
                if (o is BlockReference br && !br.IsErased && br._dynBtr == ObjectId && br._btr != ObjectId && !ids.Contains(br._btr)) ids.Add(br._btr);
            return ids;
        }
        /// <summary>
        /// Empty here. In AutoCAD it rebuilds the anonymous blocks of a dynamic block's references
        /// after the definition has changed.
        /// </summary>
        public void UpdateAnonymousBlocks() { }
        internal override IEnumerable<DBObject> OwnedObjects() => _entities;

        public override void Erase(bool erasing)
        {
            base.Erase(erasing);
        }
    }

    public partial class DBDictionary : DBObject, IEnumerable
    {
        internal List<KeyValuePair<string, DBObject>> _entries = new List<KeyValuePair<string, DBObject>>();
        public int Count => _entries.Count(e => !e.Value.IsErased);
        public bool Contains(string key) => Find(key) != null;
        public bool Contains(ObjectId id) => _entries.Any(e => e.Value.ObjectId == id && !e.Value.IsErased);
        DBObject Find(string key) => _entries.FirstOrDefault(e => !e.Value.IsErased && string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase)).Value;

        public ObjectId GetAt(string key) => Find(key)?.ObjectId ?? throw new Runtime.Exception(ErrorStatus.KeyNotFound);

        public ObjectId SetAt(string key, DBObject value)
        {
            Changing();
            var old = Find(key);
            if (old != null)
            {
                old.Erase();
                _entries.RemoveAll(e => ReferenceEquals(e.Value, old));
            }
            _entries.Add(new KeyValuePair<string, DBObject>(key, value));
            if (value._db == null) Database.AddObject(value, ObjectId);
            else value._ownerId = ObjectId;
            return value.ObjectId;
        }

        public void Remove(string key)
        {
            var old = Find(key) ?? throw new Runtime.Exception(ErrorStatus.KeyNotFound);
            Changing();
            _entries.RemoveAll(e => ReferenceEquals(e.Value, old));
        }

        public void Remove(ObjectId id)
        {
            Changing();
            _entries.RemoveAll(e => e.Value.ObjectId == id);
        }

        public string NameAt(ObjectId id) => _entries.FirstOrDefault(e => e.Value.ObjectId == id).Key;

        public IEnumerator<DBDictionaryEntry> GetEnumerator() =>
            _entries.Where(e => !e.Value.IsErased).Select(e => new DBDictionaryEntry(e.Key, e.Value.ObjectId)).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        internal IEnumerable<KeyValuePair<string, DBObject>> Live => _entries.Where(e => !e.Value.IsErased);
        internal override IEnumerable<DBObject> OwnedObjects() => _entries.Select(e => e.Value);
    }

    public partial struct DBDictionaryEntry
    {
        public DBDictionaryEntry(string key, ObjectId value) { Key = key; Value = value; }
        public string Key { get; }
        public ObjectId Value { get; }
        public ObjectId m_value => Value;
    }

    public partial class Xrecord : DBObject
    {
        ResultBuffer _data;
        public ResultBuffer Data
        {
            get => _data == null ? null : new ResultBuffer(_data.AsArray());
            set { Changing(); _data = value == null ? null : new ResultBuffer(value.AsArray()); }
        }
        public bool XlateReferences { get; set; } = true;
    }

    public enum LispDataType
    {
        None = 5000, Double = 5001, Point2d = 5002, Int16 = 5003, Angle = 5004, Text = 5005, ObjectId = 5006,
        SelectionSet = 5007, Orientation = 5008, Point3d = 5009, Int32 = 5010, Void = 5014, ListBegin = 5016,
        ListEnd = 5017, DottedPair = 5018, Nil = 5019, DxfCode = 5020, T_atom = 5021
    }

    public enum DxfCode
    {
        Invalid = -9999, Start = 0, Text = 1, XRefPath = 1, ShapeName = 2, BlockName = 2, AttributeTag = 2,
        SymbolTableName = 2, MlineStyleName = 2, SymbolTableRecordName = 2, AttributePrompt = 3, DimStyleName = 3,
        LinetypeProse = 3, TextFontFile = 3, Description = 3, DimPostString = 3, TextBigFontFile = 4,
        DimensionAlternativePrefixSuffix = 4, CLShapeName = 4, SymbolTableRecordComments = 4, Handle = 5,
        DimensionBlock = 5, LinetypeName = 6, DimBlk1 = 6, TextStyleName = 7, DimBlk2 = 7, LayerName = 8,
        CLShapeText = 9, XCoordinate = 10, YCoordinate = 20, ZCoordinate = 30, Elevation = 38, Thickness = 39,
        Real = 40, TxtSize = 40, ViewportHeight = 40, TxtStyleXScale = 41, ViewWidth = 41, Angle = 50,
        LinetypeScale = 48, Color = 62, Visibility = 60, Int16 = 70, Int32 = 90, ExtendedDataAsciiString = 1000,
        ExtendedDataRegAppName = 1001, ExtendedDataControlString = 1002, ExtendedDataLayerName = 1003,
        ExtendedDataBinaryChunk = 1004, ExtendedDataHandle = 1005, ExtendedDataXCoordinate = 1010,
        ExtendedDataReal = 1040, ExtendedDataInteger16 = 1070, ExtendedDataInteger32 = 1071,
        SoftPointerId = 330, HardPointerId = 340, SoftOwnershipId = 350, HardOwnershipId = 360, Bool = 290,
        Int8 = 280, Int64 = 160, Operator = -4, XTextString = 300, BinaryChunk = 310, ArbitraryHandle = 320,
        ExtendedDataWorldXCoordinate = 1011, ExtendedDataScale = 1042, ExtendedDataDist = 1041
    }

    public partial struct TypedValue : IEquatable<TypedValue>
    {
        public TypedValue(int typeCode) { TypeCode = (short)typeCode; Value = null; }
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public short TypeCode { get; }
        public object Value { get; }
        public bool Equals(TypedValue other) => TypeCode == other.TypeCode && Equals(Value, other.Value);
        public override bool Equals(object obj) => obj is TypedValue t && Equals(t);
        public override int GetHashCode() => TypeCode ^ (Value?.GetHashCode() ?? 0);
        public override string ToString() => "(" + TypeCode + "," + Value + ")";
        public static bool operator ==(TypedValue a, TypedValue b) => a.Equals(b);
        public static bool operator !=(TypedValue a, TypedValue b) => !a.Equals(b);
    }

    public partial class ResultBuffer : DisposableWrapper, IEnumerable
    {
        readonly List<TypedValue> _values = new List<TypedValue>();
        public ResultBuffer() { }
        public ResultBuffer(params TypedValue[] values) { if (values != null) _values.AddRange(values); }
        public void Add(TypedValue value) => _values.Add(value);
        public void Add(object value) => _values.Add((TypedValue)value);
        public TypedValue[] AsArray() => _values.ToArray();
        public IEnumerator<TypedValue> GetEnumerator() => _values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => string.Join("", _values);
    }
}
