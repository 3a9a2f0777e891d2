/*
 * A small framework for multi-step jigs. Each Phase supplies one prompt and holds the value it
 * acquired plus its keyword choices; Phase.Durchlaufen drags the jig once per phase in list order,
 * setting the active phase through a callback before each drag. EntityJigFramework updates one
 * entity through a caller-supplied function, DrawJigFramework draws whatever entities its function
 * returns; both pass the whole phase list, so later phases and the drawing can use earlier values.
 * After the last phase they run the function once more and commit the caller's transaction.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;

using AcObjectExtensions;

namespace meldaNix.lorviRo.JigFrameworks
{
    /// <summary>Ein Schritt eines Jigs: Eingabeaufforderung, Stichworte (Basispunkte, andere Optionen) und der erfasste Wert.</summary>
    internal abstract class Phase
    {
        protected string _Prompt;
        protected Dictionary<string, Matrix3d> _Kombinationen;
        protected Dictionary<string, PropertyInfo> _Andere;

        public object Value { get; set; }
        public Matrix3d CurrentPositionMatrix { get; set; }
        public bool OtherOptionIsSelected { get; set; }
        public PropertyInfo CurrentOtherOption { get; set; }

        /// <summary>Holt den nächsten Wert; _basisWCS ist der Gummiband-Punkt, _ucs das BKS (Werte in BKS-Koordinaten).</summary>
        internal abstract SamplerStatus Abtasten(JigPrompts _prompts, List<Phase> _vals, Point3d _basisWCS, Matrix3d _ucs);

        /// <summary>Stichwort übernehmen: Basispunkt-Matrix oder andere Option.</summary>
        internal bool Stichwort(string _kw)
        {
            // A placement keyword switches the matrix; an other-option keyword sets the flag and
            // remembers the property. An unknown keyword changes nothing and returns false.
            if (_Kombinationen.ContainsKey(_kw)) { CurrentPositionMatrix = _Kombinationen[_kw]; return true; }
            if (!_Andere.ContainsKey(_kw)) return false;
            OtherOptionIsSelected = true;
            CurrentOtherOption = _Andere[_kw];
            return true;
        }

        /// <summary>Zieht den Jig Phase für Phase, bis jede einen Punkt hat (Enter behält den Wert); Stichworte aktualisieren sofort.</summary>
        internal static PromptStatus Durchlaufen(Editor _ed, Jig _jig, List<Phase> _Phasen, Action<Phase> _Aktiv, Action _Aktualisieren)
        {
            foreach (Phase _ph in _Phasen)
            {
                _Aktiv(_ph);
                while (true)
                {
                    PromptResult _res = _ed.Drag(_jig);
                    if (_res.Status == PromptStatus.Keyword)
                    {
                        if (_ph.Stichwort(_res.StringResult)) _Aktualisieren();
                        // The flag is reset right after the refresh, so it is true only while that
                        // callback runs; the same phase is then dragged again.
                        _ph.OtherOptionIsSelected = false;
                        continue;
                    }
                    // OK or Enter finishes the phase, keeping its current value; cancel or any
                    // other status ends all phases and is returned.
                    if (_res.Status == PromptStatus.OK || _res.Status == PromptStatus.None) break;
                    return _res.Status;
                }
            }
            return PromptStatus.OK;
        }
    }

    internal class PointPhase : Phase
    {
        private Func<List<Phase>, Point3d, Vector3d> _func;

        public PointPhase(string _prompt, Dictionary<string, Matrix3d> _combination, Dictionary<string, PropertyInfo> _other
            , Point3d valueDefault, Func<List<Phase>, Point3d, Vector3d> func)
        {
            _Prompt = _prompt;
            _Kombinationen = _combination ?? new Dictionary<string, Matrix3d>();
            _Andere = _other ?? new Dictionary<string, PropertyInfo>();
            _func = func;
            Value = valueDefault;
            CurrentPositionMatrix = Matrix3d.Identity;
            // The default matrix is the first one the dictionary enumerates, or identity when
            // there is none.
            foreach (Matrix3d _m in _Kombinationen.Values) { CurrentPositionMatrix = _m; break; }
        }

        internal override SamplerStatus Abtasten(JigPrompts _prompts, List<Phase> _vals, Point3d _basisWCS, Matrix3d _ucs)
        {
            JigPromptPointOptions _jpo = new JigPromptPointOptions(_Prompt) { BasePoint = _basisWCS, UseBasePoint = true };
            _jpo.UserInputControls = UserInputControls.Accept3dCoordinates;
            foreach (string _k in _Kombinationen.Keys) _jpo.Keywords.Add(_k);
            foreach (string _k in _Andere.Keys) _jpo.Keywords.Add(_k);
            PromptPointResult _res = _prompts.AcquirePoint(_jpo);
            if (_res.Status == PromptStatus.Cancel) return SamplerStatus.Cancel;
            // Keywords and Enter leave Value untouched; only a cancel stops the drag.
            if (_res.Status != PromptStatus.OK) return SamplerStatus.OK;
            // The picked WCS point is mapped into UCS coordinates, and the optional function adds
            // an offset computed from all phases, e.g. a point (5,0,0) with offset (0,2,0) stores
            // (5,2,0).
            Point3d _pt = _res.Value.TransformBy(_ucs.Inverse());
            Value = _pt + (_func == null ? new Vector3d() : _func(_vals, _pt));
            return SamplerStatus.OK;
        }
    }

    /// <summary>Jig, der eine Entität über eine Funktion nachführt; bei OK letzter Aufruf mit CreateBlockName = true und Commit.</summary>
    internal class EntityJigFramework : EntityJig
    {
        private Matrix3d _UCS;
        private Point3d _ptDef;
        private List<Phase> _Phasen;
        private Phase _Aktiv;
        private bool _BlockName;
        private Func<Entity, List<Phase>, Point3d, Matrix3d, bool, bool> _Funktion;

        public EntityJigFramework(Matrix3d _cUCS, Entity _e, Point3d _pt_Def, List<Phase> _Phases
            , Func<Entity, List<Phase>, Point3d, Matrix3d, bool, bool> _func) : base(_e)
        {
            _UCS = _cUCS; _ptDef = _pt_Def; _Phasen = _Phases; _Funktion = _func;
        }

        protected override SamplerStatus Sampler(JigPrompts _prompts)
        {
            // The rubber band starts at the default point converted to WCS. _Aktiv is set only
            // through RunTillComplete's callback, so the drag must go through it.
            return _Aktiv.Abtasten(_prompts, _Phasen, _ptDef.TransformBy(_UCS), _UCS);
        }

        protected override bool Update()
        {
            return _Funktion(Entity, _Phasen, _ptDef, _UCS, _BlockName);
        }

        public PromptStatus RunTillComplete(Editor _ed, Transaction _tr)
        {
            // A keyword refresh calls Update at once so the entity shows the new option before the
            // next drag.
            PromptStatus _st = Phase.Durchlaufen(_ed, this, _Phasen, _ph => _Aktiv = _ph, () => Update());
            if (_st != PromptStatus.OK) return _st;
            // The last Update runs with the flag set, which the function receives as its final
            // argument, and then the transaction is committed; on other statuses it is left to the
            // caller.
            _BlockName = true;
            Update();
            _tr.Commit();
            return _st;
        }
    }

    /// <summary>Jig, der Entitäten aus einer Funktion zeichnet; bei OK kommen sie in den aktuellen Bereich.</summary>
    internal class DrawJigFramework : DrawJig
    {
        private Matrix3d _UCS;
        private Point3d _Start;
        private List<Phase> _Phasen;
        private Phase _Aktiv;
        private Func<List<Phase>, Point3d, Matrix3d, List<Entity>> _Funktion;

        public DrawJigFramework(Matrix3d _cUCS, Point3d _startPt, List<Phase> _Phases
            , Func<List<Phase>, Point3d, Matrix3d, List<Entity>> _funcEntities)
        {
            _UCS = _cUCS; _Start = _startPt; _Phasen = _Phases; _Funktion = _funcEntities;
        }

        protected override SamplerStatus Sampler(JigPrompts _prompts)
        {
            return _Aktiv.Abtasten(_prompts, _Phasen, _Start.TransformBy(_UCS), _UCS);
        }

        protected override bool WorldDraw(WorldDraw _draw)
        {
            // The function runs on every redraw and its entities serve only for display, so each
            // is disposed after drawing.
            foreach (Entity _e in _Funktion(_Phasen, _Start, _UCS))
            {
                _draw.Geometry.Draw(_e);
                _e.Dispose();
            }
            return true;
        }

        public PromptStatus RunTillCompleteWithCreateObjectsinCurrentSpace(Editor _ed, Transaction _tr, BlockTableRecord _btr)
        {
            PromptStatus _st = Phase.Durchlaufen(_ed, this, _Phasen, _ph => _Aktiv = _ph, () => { });
            if (_st != PromptStatus.OK) return _st;
            // A fresh set from the function is appended to the given block table record, since the
            // preview entities were disposed.
            foreach (Entity _e in _Funktion(_Phasen, _Start, _UCS))
            {
                _btr.dtAppendEntity(_tr, _e);
            }
            _tr.Commit();
            return _st;
        }
    }
}
