/*
 * Manages DBDictionary entries. dtGetOrCreateDictionary finds or adds a named entry under the
 * drawing's named-objects dictionary, and dtRemoveAll empties a dictionary key by key, using
 * dtGetKeys.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace AcObjectExtensions
{
    internal static class _DbDictionary
    {
        /// <summary>Eintrag des Named-Object-Dictionary; wird angelegt, wenn er fehlt.</summary>
        internal static ObjectId dtGetOrCreateDictionary(this Database _db, Transaction _tr, string _Key)
        {
            DBDictionary _nod = (DBDictionary)_tr.GetObject(_db.NamedObjectsDictionaryId, OpenMode.ForRead);
            // The named-objects dictionary stays read-only when the key exists and is upgraded to
            // write only when a new entry has to be added.
            if (_nod.Contains(_Key)) return _nod.GetAt(_Key);
            _nod.UpgradeOpen();
            DBDictionary _dict = new DBDictionary();
            ObjectId _id = _nod.SetAt(_Key, _dict);
            _tr.AddNewlyCreatedDBObject(_dict, true);
            return _id;
        }

        internal static List<string> dtGetKeys(DBDictionary _dict)
        {
            List<string> _ret = new List<string>();
            foreach (DBDictionaryEntry _e in _dict) _ret.Add(_e.Key);
            return _ret;
        }

        internal static void dtRemoveAll(this DBDictionary _dict)
        {
            // The keys are copied first, so the dictionary is not changed while it is enumerated;
            // the dictionary must be open for write.
            foreach (string _key in dtGetKeys(_dict)) _dict.Remove(_key);
        }
    }
}
