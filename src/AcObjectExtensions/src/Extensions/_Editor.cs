/*
 * Wraps Editor prompts: a yes/no keyword question, single and nested picks limited to one object
 * type, selections filtered by DXF name, and conversion of selection results into
 * ObjectIdCollections. The two collection helpers differ on failure: dtToObjectIdCollection
 * returns an empty collection, while dtSelectWindow returns null.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace AcObjectExtensions
{
    internal static class _Editor
    {
        /// <summary>Ja/Nein-Frage; StringResult ist "Ja" oder "Nein".</summary>
        internal static PromptResult dtGetYesNo(this Editor _ed, string _Message, bool _DefaultJa)
        {
            PromptKeywordOptions _pko = new PromptKeywordOptions(_Message);
            _pko.Keywords.Add("Ja");
            _pko.Keywords.Add("Nein");
            _pko.Keywords.Default = _DefaultJa ? "Ja" : "Nein";
            // AllowNone lets the user answer with Enter alone; the caller reads Status and
            // StringResult.
            _pko.AllowNone = true;
            return _ed.GetKeywords(_pko);
        }

        /// <summary>Wählt ein Objekt des Typs.</summary>
        internal static PromptEntityResult dtEntsel(Editor _ed, string _Message, Type _Type)
        {
            PromptEntityOptions _peo = new PromptEntityOptions(_Message);
            // The reject message is set before AddAllowedClass, as the Editor API requires.
            // Passing false also accepts classes derived from the given type.
            _peo.SetRejectMessage("\nFalscher Objekttyp.");
            _peo.AddAllowedClass(_Type, false);
            return _ed.GetEntity(_peo);
        }

        /// <summary>Wählt ein verschachteltes Objekt; ein Objekt eines anderen Typs wird abgelehnt.</summary>
        internal static PromptNestedEntityResult dtNentsel(Editor _ed, string _Message, Type _Type)
        {
            // The nested prompt has no class filter, so the type is checked here and the prompt
            // repeats until a matching object is picked.
            while (true)
            {
                PromptNestedEntityResult _res = _ed.GetNestedEntity(new PromptNestedEntityOptions(_Message));
                // Any status other than OK, such as a cancel, is returned at once and ends the
                // loop.
                if (_res.Status != PromptStatus.OK || _res.ObjectId.ObjectClass.IsDerivedFrom(Autodesk.AutoCAD.Runtime.RXObject.GetClass(_Type))) return _res;
                _ed.WriteMessage("\nFalscher Objekttyp.");
            }
        }

        /// <summary>Objektwahl mit Filter auf die DXF-Namen (z.B. "*", "INSERT,LINE").</summary>
        internal static PromptSelectionResult dtSelectObjects(this Editor _ed, string _DxfNames, string _Message, bool _RejectObjectsOnLockedLayers)
        {
            PromptSelectionOptions _pso = new PromptSelectionOptions { MessageForAdding = _Message, RejectObjectsOnLockedLayers = _RejectObjectsOnLockedLayers };
            // DxfCode.Start filters on the entity type name; the string may hold a comma-separated
            // list or wildcards.
            return _ed.GetSelection(_pso, new SelectionFilter(new[] { new TypedValue((int)DxfCode.Start, _DxfNames) }));
        }

        /// <summary>Ids der gewählten Objekte (leer, wenn nichts gewählt wurde).</summary>
        internal static ObjectIdCollection dtToObjectIdCollection(this PromptSelectionResult _res)
        {
            return _res.Status == PromptStatus.OK ? new ObjectIdCollection(_res.Value.GetObjectIds()) : new ObjectIdCollection();
        }

        /// <summary>Objekte im Fenster (oder kreuzend); null, wenn keins gefunden wurde.</summary>
        internal static ObjectIdCollection dtSelectWindow(this Editor _ed, Point3d _p1, Point3d _p2, bool _Crossing)
        {
            PromptSelectionResult _res = _Crossing ? _ed.SelectCrossingWindow(_p1, _p2) : _ed.SelectWindow(_p1, _p2);
            // Callers must check for null here, unlike with dtToObjectIdCollection.
            return _res.Status == PromptStatus.OK ? new ObjectIdCollection(_res.Value.GetObjectIds()) : null;
        }
    }
}
