// Stand-in for AutoCAD (not Autodesk's code): draw order, clip filters, dynamic-block parameters, fields, the current view, the progress meter,
// and the few application and document members the plug-in's helpers call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>The order in which a block's entities are drawn: a list of their ids, first drawn first.</summary>
    public partial class DrawOrderTable : DBObject
    {
        internal List<ObjectId> _order = new List<ObjectId>();
        internal BlockTableRecord Block => (BlockTableRecord)OwnerId.Target;

        /// <summary>
        /// The honorSortentsMask argument is ignored in this stub, while AutoCAD uses it to decide
        /// whether the SORTENTS setting applies.
        /// </summary>
        public ObjectIdCollection GetFullDrawOrder(byte honorSortentsMask)
        {
            var ids = Block._entities.Where(e => !e.IsErased).Select(e => e.ObjectId).ToList();
            var order = _order.Where(ids.Contains).Concat(ids.Where(i => !_order.Contains(i))).ToArray();
            return new ObjectIdCollection(order);
        }

        void Move(ObjectIdCollection ids, bool top)
        {
            Changing();
            var all = GetFullDrawOrder(0).Cast<ObjectId>().ToList();
            var moved = ids.Cast<ObjectId>().Where(all.Contains).ToList();
            all.RemoveAll(moved.Contains);
            _order = top ? all.Concat(moved).ToList() : moved.Concat(all).ToList();
        }
        public void MoveToTop(ObjectIdCollection ids) => Move(ids, true);
        public void MoveToBottom(ObjectIdCollection ids) => Move(ids, false);
    }

    public partial class BlockTableRecord
    {
        internal ObjectId _drawOrder;
        public ObjectId DrawOrderTableId
        {
            get
            {
                if (_drawOrder.IsNull || _drawOrder.IsErased || _drawOrder.Target.OwnerId != ObjectId)
                {
                    Changing();
                    _drawOrder = Database.AddObject(new DrawOrderTable(), ObjectId);
                }
                return _drawOrder;
            }
        }
    }
}

namespace Autodesk.AutoCAD.DatabaseServices.Filters
{
    public abstract partial class Filter : DBObject { }

    /// <summary>A block reference's clip boundary (kept under ACAD_FILTER/SPATIAL of its extension dictionary).</summary>
    public partial class SpatialFilter : Filter
    {
        public SpatialFilterDefinition Definition { get; set; }
        public Matrix3d OriginalInverseBlockTransform { get; set; } = Matrix3d.Identity;
        public Matrix3d ClipSpaceToWorldCoordinateSystemTransform =>
            Definition == null ? Matrix3d.Identity
            : Matrix3d.PlaneToWorld(Definition.Normal) * Matrix3d.Displacement(Vector3d.ZAxis * Definition.Elevation);
    }

    public partial class SpatialFilterDefinition
    {
        readonly Point2d[] _points;
        public SpatialFilterDefinition(Point2dCollection points, Vector3d normal, double elevation, double frontClip, double backClip, bool enabled)
        {
            _points = points.Cast<Point2d>().ToArray();
            Normal = normal; Elevation = elevation; FrontClip = frontClip; BackClip = backClip; Enabled = enabled;
        }
        public Vector3d Normal { get; }
        public double Elevation { get; }
        public double FrontClip { get; }
        public double BackClip { get; }
        public bool Enabled { get; }
        public Point2dCollection GetPoints()
        {
            var c = new Point2dCollection();
            foreach (var p in _points) c.Add(p);
            return c;
        }
    }
}

namespace Autodesk.AutoCAD.Internal.DatabaseServices
{
    using Autodesk.AutoCAD.DatabaseServices;

    /// <summary>A dynamic block's graph of parameters and actions (under ACAD_ENHANCEDBLOCK of the block's extension dictionary).</summary>
    public partial class EvalGraph : DBObject
    {
        internal List<ObjectId> _nodes = new List<ObjectId>();
        public int[] GetAllNodes() => Enumerable.Range(0, _nodes.Count).ToArray();
        public DBObject GetNode(uint nodeId, OpenMode mode, Transaction transaction) => transaction.GetObject(_nodes[(int)nodeId], mode);
    }

    public abstract partial class BlockParameter : DBObject
    {
        public BlockParameterPropertyDescriptorCollection PropertyDescription { get; } = new BlockParameterPropertyDescriptorCollection();
    }

    public abstract partial class Block1PointParameter : BlockParameter { }

    public partial class BlockParameterPropertyDescriptorCollection : ICollection
    {
        internal readonly List<BlockParameterPropertyDescriptor> _items = new List<BlockParameterPropertyDescriptor>();
        public int Count => _items.Count;
        public object SyncRoot => this;
        public bool IsSynchronized => false;
        public void CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public partial class BlockParameterPropertyDescriptor
    {
        public string PropertyName { get; set; } = "";
        public Array ValueSetValues { get; set; } = new object[0];
    }
}

namespace Autodesk.AutoCAD.Windows.Application
{
    /// <summary>Nothing of this namespace is called; the plug-in only names it in a using alias.</summary>
    internal static class NamespaceMarker { }
}

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>Prints the task and, when it stops, how many of its steps were done.</summary>
    public partial class ProgressMeter : DisposableWrapper
    {
        int _limit, _done;
        string _name = "";
        public void SetLimit(int max) => _limit = max;
        public void Start() => Start("");
        public void Start(string displayString) { _name = displayString; _done = 0; Console.WriteLine(displayString + " ..."); }
        public void MeterProgress() => _done++;
        public void Stop() => Console.WriteLine(_name + " " + _done + "/" + _limit);
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>A field: a code in the text of an object that is evaluated to the text shown.</summary>
    public partial class Field : DBObject
    {
        string _code;
        DBObject _owner;
        public Field() : this("") { }
        public Field(string value) { _code = value ?? ""; }
        public string GetFieldCode() => _code;
        public void SetFieldCode(string code) => _code = code ?? "";
        public string Value { get; private set; } = "";

        /// <summary>Resolves object-property codes (%&lt;\AcObjProp Object(%&lt;\_ObjId n&gt;%).Property&gt;%) of the owner's drawing;
        /// every other code shows "####", as AutoCAD shows a field it cannot evaluate.</summary>
        public void Evaluate()
        {
            var db = _owner?.Database ?? HostApplicationServices.WorkingDatabase;
            var text = System.Text.RegularExpressions.Regex.Replace(_code, @"%<\\AcObjProp(?:\.\d+)? Object\(%<\\_ObjId (\d+)>%\)\.(\w+)[^>]*>%", m =>
            {
                if (db == null || !db.TryGetObjectId(new Handle(long.Parse(m.Groups[1].Value)), out ObjectId id)) return "####";
                return Convert.ToString(id.Target.GetType().GetProperty(m.Groups[2].Value)?.GetValue(id.Target), System.Globalization.CultureInfo.InvariantCulture) ?? "####";
            });
            Value = System.Text.RegularExpressions.Regex.Replace(text, "%<[^%]*>%", "####");
            if (_owner is DBText t && t._fieldCode == _code) { t.Changing(); t.TextString = Value; }
        }

        internal Field Bind(DBObject owner) { _owner = owner; return this; }
    }

    public abstract partial class DBObject
    {
        internal string _fieldCode;
        public bool HasFields => _fieldCode != null;
        public ObjectId GetField() => GetField("TEXT");
        /// <summary>
        /// This stub always returns ObjectId.Null, while AutoCAD returns the id of the field
        /// attached to that property.
        /// </summary>
        public ObjectId GetField(string propertyName) => ObjectId.Null;
        /// <summary>
        /// This stub keeps only the field's code and returns ObjectId.Null, while AutoCAD adds the
        /// field to the object and returns its new id.
        /// </summary>
        public ObjectId SetField(Field field)
        {
            Changing();
            _fieldCode = field.GetFieldCode();
            field.Bind(this);
            return ObjectId.Null;
        }
        public void RemoveField() { Changing(); _fieldCode = null; }
    }

    public partial class DBText
    {
        public string getTextWithFieldCodes() => _fieldCode ?? TextString;
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public partial class Document
    {
        public DatabaseServices.Database TryGetDatabase() => Database;
    }

    public partial class DocumentCollection
    {
        /// <summary>
        /// The password is ignored in this stub, while AutoCAD uses it to open a protected drawing.
        /// </summary>
        public Document Open(string fileName, bool forReadOnly, string password) => Open(fileName, forReadOnly);
    }

    public static partial class Application
    {
        internal static readonly List<KeyValuePair<RXClass, Windows.ContextMenuExtension>> ContextMenus = new List<KeyValuePair<RXClass, Windows.ContextMenuExtension>>();
        /// <summary>
        /// These calls only record the menu extensions in this stub, while AutoCAD adds them to its
        /// shortcut menus.
        /// </summary>
        public static void AddDefaultContextMenuExtension(Windows.ContextMenuExtension extension) => ContextMenus.Add(new KeyValuePair<RXClass, Windows.ContextMenuExtension>(null, extension));
        public static void AddObjectContextMenuExtension(RXClass runtimeClass, Windows.ContextMenuExtension extension) => ContextMenus.Add(new KeyValuePair<RXClass, Windows.ContextMenuExtension>(runtimeClass, extension));
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class Database
    {
        /// <summary>Leaves in the collection only the ids that nothing uses: layers no entity is on (not 0, Defpoints or the
        /// current one), blocks no reference inserts (not layouts or xrefs), linetypes no entity or layer names.</summary>
        public void Purge(ObjectIdCollection ids)
        {
            var live = AllObjects.Where(o => !o.IsErased).ToList();
            var ents = live.OfType<Entity>().Where(e => !e.OwnerId.IsNull).ToList();
            bool Used(DBObject o)
            {
                switch (o)
                {
                    case LayerTableRecord l:
                        return l.ObjectId == Clayer || l.Name == "0" || string.Equals(l.Name, "Defpoints", StringComparison.OrdinalIgnoreCase)
                            || ents.Any(e => string.Equals(e.Layer, l.Name, StringComparison.OrdinalIgnoreCase));
                    case BlockTableRecord b:
                        return b.IsLayout || b.IsFromExternalReference || live.OfType<BlockReference>().Any(r => r._btr == b.ObjectId && !r.OwnerId.IsNull);
                    case LinetypeTableRecord t:
                        return new[] { "ByLayer", "ByBlock", "Continuous" }.Any(n => string.Equals(n, t.Name, StringComparison.OrdinalIgnoreCase))
                            || ents.Any(e => string.Equals(e.Linetype, t.Name, StringComparison.OrdinalIgnoreCase)) || live.OfType<LayerTableRecord>().Any(l => l.LinetypeObjectId == t.ObjectId);
                    // Any other kind of record counts as used here, so unused text styles or
                    // dimension styles never stay in the collection, while AutoCAD's Purge checks
                    // those as well.
                    default: return true;
                }
            }
            foreach (ObjectId id in ids.Cast<ObjectId>().Where(i => Used(i.Target)).ToList()) ids.Remove(id);
        }
    }
}
