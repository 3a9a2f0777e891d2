/*
 * Looks up and creates block definitions in a drawing's block table inside a transaction the
 * caller supplies. dtAddBlock does the creating: dtAddNamedBlock forwards to it unchanged, and the
 * anonymous-block helpers in _Database call it with a name that starts with "*".
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace AcObjectExtensions
{
    internal static class _BlockTable
    {
        internal static BlockTableRecord dtGetBlockTableRecord(BlockTable _bt, Transaction _tr, string _BlockName)
        {
            // Returns null for a missing name; the found record is opened read-only.
            return _bt.Has(_BlockName) ? (BlockTableRecord)_tr.GetObject(_bt[_BlockName], OpenMode.ForRead) : null;
        }

        /// <summary>Neue Blockdefinition mit den Elementen (ein Name mit "*" am Anfang ergibt einen anonymen Block); gibt es den Block schon, dessen Id.</summary>
        internal static ObjectId dtAddBlock(this Database _db, Transaction _tr, string _BlockName, List<Entity> _Entities, Point3d _BasePoint)
        {
            BlockTable _bt = (BlockTable)_tr.GetObject(_db.BlockTableId, OpenMode.ForWrite);
            // Names starting with "*" skip the lookup, so each such call adds a new record. Any
            // other name that already exists returns the existing id and leaves the passed
            // entities unappended.
            if (!_BlockName.StartsWith("*") && _bt.Has(_BlockName)) return _bt[_BlockName];
            BlockTableRecord _btr = new BlockTableRecord { Name = _BlockName, Origin = _BasePoint };
            ObjectId _id = _bt.Add(_btr);
            // The new record is added to the table and registered with the transaction before the
            // entities are appended to it.
            _tr.AddNewlyCreatedDBObject(_btr, true);
            foreach (Entity _ent in _Entities) _btr.dtAppendEntity(_tr, _ent);
            return _id;
        }

        internal static ObjectId dtAddNamedBlock(this Database _db, Transaction _tr, string _BlockName, List<Entity> _Entities, Point3d _BasePoint)
        {
            return dtAddBlock(_db, _tr, _BlockName, _Entities, _BasePoint);
        }
    }
}
