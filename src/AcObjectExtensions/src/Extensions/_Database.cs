/*
 * Reads and edits a drawing database through a transaction the caller opens and commits. It covers
 * model and current space, layer lookup, creation and locking, block definition queries and
 * anonymous blocks, DWG import, purging and handle lookup. Lookups by name return ObjectId.Null or
 * null when the name is missing, and creators look up first, so repeated calls return the existing
 * id. dtLayerUnlockAll and dtLayerLock work as a pair: the names returned by the first can be
 * passed to the second to relock exactly the layers that were unlocked.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace AcObjectExtensions
{
    internal static class _Database
    {
        internal static BlockTableRecord dtGetModelSpace(this Database _db, Transaction _tr)
        {
            // Both space getters open the record for write, so entities can be appended to it
            // straight away.
            return (BlockTableRecord)_tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(_db), OpenMode.ForWrite);
        }

        internal static BlockTableRecord dtGetCurrentSpace(this Database _db, Transaction _tr)
        {
            return (BlockTableRecord)_tr.GetObject(_db.CurrentSpaceId, OpenMode.ForWrite);
        }

        /// <summary>Layer-Id oder ObjectId.Null, wenn der Layer fehlt.</summary>
        internal static ObjectId dtGetLayerTableRecordId(this Database _db, Transaction _tr, string _LayerName)
        {
            LayerTable _lt = (LayerTable)_tr.GetObject(_db.LayerTableId, OpenMode.ForRead);
            return _lt.Has(_LayerName) ? _lt[_LayerName] : ObjectId.Null;
        }

        internal static ObjectId dtGetLayerTableRecord(this Database _db, Transaction _tr, string _LayerName, bool _CreateIfNotExists)
        {
            ObjectId _id = dtGetLayerTableRecordId(_db, _tr, _LayerName);
            // Creates the layer only when it is missing and creation is asked for; otherwise the
            // found id or ObjectId.Null is returned.
            return _id.IsNull && _CreateIfNotExists ? dtAddLayer(_db, _tr, _LayerName) : _id;
        }

        internal static ObjectId dtAddLayer(this Database _db, Transaction _tr, string _LayerName)
        {
            ObjectId _id = dtGetLayerTableRecordId(_db, _tr, _LayerName);
            // An existing layer returns its id, so the layer table is opened for write only when a
            // record really has to be added.
            if (!_id.IsNull) return _id;
            LayerTable _lt = (LayerTable)_tr.GetObject(_db.LayerTableId, OpenMode.ForWrite);
            LayerTableRecord _ltr = new LayerTableRecord { Name = _LayerName };
            _id = _lt.Add(_ltr);
            _tr.AddNewlyCreatedDBObject(_ltr, true);
            return _id;
        }

        internal static bool dtLayerExists(this Database _db, Transaction _tr, string _LayerName, bool _IgnoreCase)
        {
            // Builds the full name dictionary and compares each key with string.Compare, so the
            // ignore-case flag decides whether names match; the name is not passed to
            // LayerTable.Has.
            return dtGetLayers(_db, _tr).Keys.Any(k => string.Compare(k, _LayerName, _IgnoreCase) == 0);
        }

        /// <summary>Alle Layer nach Namen; mit _OhneXRefLayer ohne die Layer externer Referenzen.</summary>
        internal static Dictionary<string, ObjectId> dtGetLayers(this Database _db, Transaction _tr, bool _OhneXRefLayer = false)
        {
            Dictionary<string, ObjectId> _ret = new Dictionary<string, ObjectId>();
            foreach (ObjectId _id in (LayerTable)_tr.GetObject(_db.LayerTableId, OpenMode.ForRead))
            {
                LayerTableRecord _ltr = (LayerTableRecord)_tr.GetObject(_id, OpenMode.ForRead);
                // IsDependent marks layers that come from external references; with the flag off,
                // every layer is kept. Keys are names, so a later record with an equal name
                // overwrites an earlier one.
                if (!_OhneXRefLayer || !_ltr.IsDependent) _ret[_ltr.Name] = _id;
            }
            return _ret;
        }

        /// <summary>Entsperrt alle Layer und gibt die Namen der zuvor gesperrten zurück.</summary>
        internal static List<string> dtLayerUnlockAll(this Database _db, Transaction _tr)
        {
            List<string> _ret = new List<string>();
            foreach (ObjectId _id in dtGetLayers(_db, _tr).Values)
            {
                LayerTableRecord _ltr = (LayerTableRecord)_tr.GetObject(_id, OpenMode.ForRead);
                // Unlocked layers stay open for read; only locked ones are upgraded to write
                // before their flag is changed.
                if (!_ltr.IsLocked) continue;
                _ltr.UpgradeOpen();
                _ltr.IsLocked = false;
                _ret.Add(_ltr.Name);
            }
            return _ret;
        }

        internal static void dtLayerLock(this Database _db, Transaction _tr, List<string> _LayerNames)
        {
            foreach (string _name in _LayerNames)
            {
                ObjectId _id = dtGetLayerTableRecordId(_db, _tr, _name);
                // Names that no longer exist are skipped silently.
                if (!_id.IsNull) ((LayerTableRecord)_tr.GetObject(_id, OpenMode.ForWrite)).IsLocked = true;
            }
        }

        /// <summary>Blockdefinitionen ohne Layouts und externe Referenzen: die benannten oder die anonymen.</summary>
        internal static ObjectIdCollection dtGetBlockTableRecords(this Database _db, Transaction _tr, bool _Unnamed)
        {
            ObjectIdCollection _ret = new ObjectIdCollection();
            foreach (ObjectId _id in (BlockTable)_tr.GetObject(_db.BlockTableId, OpenMode.ForRead))
            {
                BlockTableRecord _btr = (BlockTableRecord)_tr.GetObject(_id, OpenMode.ForRead);
                // Layouts (model and paper space) and external-reference blocks are never
                // returned. The flag then picks anonymous blocks when true and named blocks when
                // false.
                if (!_btr.IsLayout && !_btr.IsFromExternalReference && _btr.IsAnonymous == _Unnamed) _ret.Add(_id);
            }
            return _ret;
        }

        internal static List<string> dtGetBlockNames(this Database _db, Transaction _tr, bool _Unnamed)
        {
            return dtGetBlockTableRecords(_db, _tr, _Unnamed).Cast<ObjectId>().Select(id => ((BlockTableRecord)_tr.GetObject(id, OpenMode.ForRead)).Name).ToList();
        }

        internal static bool dtBlockExists(this Database _db, Transaction _tr, string _BlockName, bool _IgnoreCase)
        {
            // Only named definitions are searched, so anonymous blocks and layouts never match.
            return dtGetBlockNames(_db, _tr, false).Any(n => string.Compare(n, _BlockName, _IgnoreCase) == 0);
        }

        /// <summary>Blockdefinition-Id oder ObjectId.Null, wenn der Block fehlt.</summary>
        internal static ObjectId dtGetBlockTableRecordId(this Database _db, Transaction _tr, string _BlockName)
        {
            BlockTable _bt = (BlockTable)_tr.GetObject(_db.BlockTableId, OpenMode.ForRead);
            return _bt.Has(_BlockName) ? _bt[_BlockName] : ObjectId.Null;
        }

        internal static DBObject dtGetBlockTableRecord(this Database _db, Transaction _tr, string _BlockName)
        {
            // Returns null when the name is missing.
            return _BlockTable.dtGetBlockTableRecord((BlockTable)_tr.GetObject(_db.BlockTableId, OpenMode.ForRead), _tr, _BlockName);
        }

        internal static ObjectId dtAddUnnamedBlock(this Database _db, Transaction _tr, string _Prefix)
        {
            return dtAddUnnamedBlock(_db, _tr, _Prefix, new List<Entity>(), Point3d.Origin);
        }

        internal static ObjectId dtAddUnnamedBlock(this Database _db, Transaction _tr, string _Prefix, List<Entity> _Entities)
        {
            return dtAddUnnamedBlock(_db, _tr, _Prefix, _Entities, Point3d.Origin);
        }

        /// <summary>Anonymer Block "*&lt;Prefix&gt;n" mit den Elementen.</summary>
        internal static ObjectId dtAddUnnamedBlock(this Database _db, Transaction _tr, string _Prefix, List<Entity> _Entities, Point3d _BasePoint)
        {
            // The "*" turns the prefix into an anonymous-block name, e.g. prefix "U" gives "*U",
            // so dtAddBlock always adds a new record.
            return _BlockTable.dtAddBlock(_db, _tr, "*" + _Prefix, _Entities, _BasePoint);
        }

        /// <summary>Liest eine Zeichnung als Blockdefinition (Name = Dateiname) ein.</summary>
        internal static void dtImportBlockDWG(this Database _db, Transaction _tr, string _DwgFile, out ObjectId _BlockId)
        {
            // An empty database with no document holds the source drawing and is disposed once the
            // block has been inserted.
            using (Database _src = new Database(false, true))
            {
                _src.ReadDwgFile(_DwgFile, System.IO.FileShare.Read, true, "");
                // The block is named after the file, e.g. a path ending in Schraube.dwg gives the
                // block "Schraube"; the source database is not preserved.
                _BlockId = _db.Insert(System.IO.Path.GetFileNameWithoutExtension(_DwgFile), _src, false);
            }
        }

        /// <summary>Löscht alle unbenutzten Blockdefinitionen, Layer und Linientypen.</summary>
        internal static void dtPurge(Database _db, Transaction _tr)
        {
            ObjectIdCollection _ids = new ObjectIdCollection();
            // Every record of the block, layer and linetype tables is collected first.
            foreach (ObjectId _tbl in new[] { _db.BlockTableId, _db.LayerTableId, _db.LinetypeTableId })
                foreach (ObjectId _id in (SymbolTable)_tr.GetObject(_tbl, OpenMode.ForRead)) _ids.Add(_id);
            // Purge removes every id still in use from the collection, so only unreferenced
            // records are left to be erased.
            _db.Purge(_ids);
            foreach (ObjectId _id in _ids) _tr.GetObject(_id, OpenMode.ForWrite).Erase();
        }

        internal static ObjectId dtHandleToObjectId(Database _db, string _Handle)
        {
            // The handle string is parsed as hexadecimal, e.g. "1A3" becomes 419. GetObjectId is
            // told not to create an id for an unknown handle.
            return _db.GetObjectId(false, new Handle(System.Convert.ToInt64(_Handle, 16)), 0);
        }
    }
}
