// Stand-in for AutoCAD (not Autodesk's code): copying objects within and between drawings (Wblock, Insert, WblockCloneObjects,
// DeepCloneObjects, AttachXref), with the ids of the copies in an IdMapping.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// Copies objects with everything they own (entities of a block, attributes, dictionary entries, extension dictionaries)
    /// into a database. Ids in the copies are translated: to the copy where the target was copied too; in another drawing
    /// to the same-named symbol table record there (copied over when it is missing, like layers, blocks and styles); else to Null.
    /// </summary>
    internal sealed class Cloner
    {
        readonly Database _dest;
        readonly IdMapping _map;
        readonly DuplicateRecordCloning _drc;
        readonly Dictionary<DBObject, DBObject> _copies = new Dictionary<DBObject, DBObject>();
        readonly Dictionary<DBObject, DBObject> _sources = new Dictionary<DBObject, DBObject>();
        readonly Dictionary<DBObject, DBObject> _parents = new Dictionary<DBObject, DBObject>();
        readonly List<KeyValuePair<DBObject, DBObject>> _extDicts = new List<KeyValuePair<DBObject, DBObject>>();
        readonly List<DBObject> _made = new List<DBObject>();

        internal Cloner(Database dest, IdMapping map, DuplicateRecordCloning drc)
        {
            _dest = dest; _map = map ?? new IdMapping(); _drc = drc;
            _map.DestinationDatabase = dest;
        }

        internal void Run(ObjectIdCollection ids, ObjectId ownerId)
        {
            var owner = ownerId.Target ?? throw new Runtime.Exception(ErrorStatus.NullObjectId);
            foreach (ObjectId id in ids)
            {
                var src = id.Target;
                if (src == null || src.IsErased || _copies.ContainsKey(src)) continue;
                string name = NameOf(src);
                var existing = owner is SymbolTable st ? st.Find(name) : owner is DBDictionary d && d.Contains(name) ? d.GetAt(name).Target : null;
                if (existing != null && !IsAnonymous(name) && _drc != DuplicateRecordCloning.Replace) { _copies[src] = existing; continue; }
                existing?.Erase();
                var copy = Copy(src);
                Place(copy, owner, name);
                if (src is Layout lay && !lay.BlockTableRecordId.IsNull)
                    Place(Copy(lay.BlockTableRecordId.Target), _dest.BlockTableId.Target, BlockTableRecord.PaperSpace);
            }
            Register();
            for (int i = 0; i < _made.Count; i++) Translate(_made[i]);
            foreach (var p in _copies) _map.Add(p.Key.ObjectId, p.Value.ObjectId);
        }

        static bool IsAnonymous(string name) => name.StartsWith("*") && !string.Equals(name, BlockTableRecord.ModelSpace, StringComparison.OrdinalIgnoreCase);

        static string NameOf(DBObject o)
        {
            switch (o)
            {
                case Layout l: return l.LayoutName;
                case SymbolTableRecord r: return r.Name;
                default: return o.OwnerId.Target is DBDictionary d ? d.NameAt(o.ObjectId) : "";
            }
        }

        /// <summary>A copy of the object and of everything it owns, not yet in a database.</summary>
        DBObject Copy(DBObject src)
        {
            var copy = src.Clone();
            _copies[src] = copy; _sources[copy] = src;
            if (!src._extDict.IsNull && !src._extDict.IsErased)
                _extDicts.Add(new KeyValuePair<DBObject, DBObject>(copy, Own(copy, src._extDict.Target)));
            return Adopt(copy);
        }

        /// <summary>Takes a fresh copy in, with copies of what it owns (objects that Clone() already copied are taken as they are).</summary>
        DBObject Adopt(DBObject copy)
        {
            _made.Add(copy);
            foreach (var f in Database.FieldsOf(copy.GetType()))
            {
                var v = f.GetValue(copy);
                if (v is DBObject o) f.SetValue(copy, Own(copy, o));
                else if (v is IList l && !(v is Array))
                {
                    var items = l.Cast<object>().ToList();
                    l.Clear();
                    foreach (var x in items)
                    {
                        if (x is DBObject e) { if (!e.IsErased) l.Add(Own(copy, e)); }
                        else if (x is KeyValuePair<string, DBObject> kv) { if (!kv.Value.IsErased) l.Add(new KeyValuePair<string, DBObject>(kv.Key, Own(copy, kv.Value))); }
                        else l.Add(x);
                    }
                }
            }
            return copy;
        }

        DBObject Own(DBObject parent, DBObject child)
        {
            var c = child._db == null ? Adopt(child) : Copy(child);
            _parents[c] = parent;
            return c;
        }

        void Place(DBObject copy, DBObject owner, string name)
        {
            switch (owner)
            {
                case SymbolTable table:
                    var rec = (SymbolTableRecord)copy;
                    if (IsAnonymous(name) && table.Has(name))
                    {
                        int n = 0;
                        while (table.Has(name + n)) n++;
                        rec._name = name + n;
                    }
                    table.Add(rec);
                    break;
                case DBDictionary dict: dict.SetAt(name, copy); break;
                case BlockTableRecord btr:
                    btr.Changing();
                    btr._entities.Add((Entity)copy);
                    _dest.AddObject(copy, btr.ObjectId);
                    break;
                default: throw new Runtime.Exception(ErrorStatus.InvalidInput);
            }
        }

        /// <summary>Puts the owned copies into the database, each under its owner.</summary>
        void Register()
        {
            foreach (var c in _made.ToList())
                if (c._db == null) _dest.AddObject(c, _parents[c].ObjectId);
            foreach (var p in _extDicts) p.Key._extDict = p.Value.ObjectId;
            _extDicts.Clear();
        }

        void Translate(DBObject copy)
        {
            foreach (var f in Database.FieldsOf(copy.GetType()))
            {
                if (f.Name == "_ownerId") continue;
                var v = f.GetValue(copy);
                if (v is ObjectId id) f.SetValue(copy, Translate(id));
                else if (v is List<ObjectId> l)
                    for (int i = 0; i < l.Count; i++) l[i] = Translate(l[i]);
            }
            if (copy is Entity e && e._layerName != null && !((LayerTable)_dest.LayerTableId.Target).Has(e._layerName)
                && _sources.TryGetValue(copy, out DBObject src) && src.Database != null && src.Database != _dest)
            {
                var layer = ((LayerTable)src.Database.LayerTableId.Target).Find(e._layerName);
                if (layer != null) Translate(layer.ObjectId);
            }
        }

        ObjectId Translate(ObjectId id)
        {
            if (id.IsNull) return id;
            if (_copies.TryGetValue(id.Target, out DBObject c)) return c.ObjectId;
            if (id.Database == _dest) return id;
            if (!(id.Target is SymbolTableRecord rec) || !(rec.OwnerId.Target is SymbolTable srcTable)) return ObjectId.Null;
            var table = (SymbolTable)_dest.AllObjects.First(o => o.GetType() == srcTable.GetType() && o.OwnerId.IsNull);
            var same = table.Find(rec.Name);
            if (same != null) return same.ObjectId;
            var copy = Copy(rec);
            Place(copy, table, rec.Name);
            Register();
            return copy.ObjectId;
        }
    }

    public partial class IdMapping
    {
        public Database DestinationDatabase { get; set; }
    }

    public partial class Database
    {
        /// <summary>Called on the drawing the objects come from (else eWrongDatabase); the owner id names the destination.</summary>
        public void WblockCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, DuplicateRecordCloning cloning, bool deferTranslation)
        {
            // deferTranslation is ignored: ids are always translated before this returns, whereas
            // AutoCAD leaves that step to the caller when it is true.
            foreach (ObjectId i in identifiers) if (!i.IsNull && i.Database != this) throw new Runtime.Exception(ErrorStatus.WrongDatabase);
            new Cloner(id.Database, mapping, cloning).Run(identifiers, id);
        }

        /// <summary>
        /// deferXlation is ignored in the same way, so the copies' ids are translated before this
        /// returns.
        /// </summary>
        public void DeepCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, bool deferXlation)
            => new Cloner(id.Database, mapping, DuplicateRecordCloning.Ignore).Run(identifiers, id);

        ObjectId ModelSpaceId => ((BlockTable)BlockTableId.Target)[BlockTableRecord.ModelSpace];

        /// <summary>A new drawing whose model space holds copies of the objects; the base point becomes its INSBASE.</summary>
        public Database Wblock(ObjectIdCollection identifiers, Point3d basePoint)
        {
            var db = new Database(true, true);
            WblockCloneObjects(identifiers, db.ModelSpaceId, new IdMapping(), DuplicateRecordCloning.Ignore, false);
            db.Insbase = basePoint;
            return db;
        }

        /// <summary>A new drawing whose model space holds the entities of the block.</summary>
        public Database Wblock(ObjectId blockId)
        {
            var btr = (BlockTableRecord)blockId.Target;
            var ids = new ObjectIdCollection(btr._entities.Where(e => !e.IsErased).Select(e => e.ObjectId).ToArray());
            return Wblock(ids, btr.Origin);
        }

        /// <summary>Copies the model space of the other drawing into the block definition of that name (made or redefined).</summary>
        public ObjectId Insert(string blockName, Database dataBase, bool preserveSourceDatabase)
        {
            var bt = (BlockTable)BlockTableId.Target;
            var btr = (BlockTableRecord)bt.Find(blockName);
            if (btr == null) bt.Add(btr = new BlockTableRecord { Name = blockName });
            else foreach (var e in btr._entities.Where(x => !x.IsErased)) e.Erase();
            btr.Origin = dataBase.Insbase;
            var ms = (BlockTableRecord)dataBase.ModelSpaceId.Target;
            var ids = new ObjectIdCollection(ms._entities.Where(e => !e.IsErased).Select(e => e.ObjectId).ToArray());
            new Cloner(this, new IdMapping(), DuplicateRecordCloning.Ignore).Run(ids, btr.ObjectId);
            return btr.ObjectId;
        }

        /// <summary>A block definition that refers to a drawing file, holding what the file's model space holds.</summary>
        public ObjectId AttachXref(string fileName, string blockName)
        {
            if (((BlockTable)BlockTableId.Target).Has(blockName)) throw new Runtime.Exception(ErrorStatus.DuplicateRecordName);
            var src = new Database(false, true);
            src.ReadDwgFile(fileName, System.IO.FileShare.Read, true, "");
            var id = Insert(blockName, src, false);
            ((BlockTableRecord)id.Target)._xrefPath = fileName;
            return id;
        }

        public ObjectId LayerZero => ((LayerTable)LayerTableId.Target)["0"];
        public ObjectId ByBlockLinetype => ((LinetypeTable)LinetypeTableId.Target)["ByBlock"];
    }

    public static partial class SymbolUtilityServices
    {
        public static ObjectId GetBlockModelSpaceId(Database database) => ((BlockTable)database.BlockTableId.Target)[BlockTableRecord.ModelSpace];
    }
}
