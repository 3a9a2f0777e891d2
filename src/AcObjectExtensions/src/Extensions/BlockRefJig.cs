/*
 * Two entity jigs that preview a block reference while the user picks a value: one drags its
 * insertion point, the other turns it about that point. Each Sampler stores the acquired value in
 * a field and answers NoChange when it matches the previous one, so no redraw is needed, and
 * Update copies the field onto the reference. A prompt that is not OK cancels the drag.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace AcObjectExtensions
{
    /// <summary>Zieht eine Blockreferenz an ihre Einfügeposition.</summary>
    internal class BlockRefJig : EntityJig
    {
        /// <summary>
        /// Starts at the reference's own position, so a first sample at that same point counts as
        /// no change.
        /// </summary>
        private Point3d _Position;

        internal BlockRefJig(BlockReference _br) : base(_br) { _Position = _br.Position; }

        protected override SamplerStatus Sampler(JigPrompts _prompts)
        {
            PromptPointResult _res = _prompts.AcquirePoint(new JigPromptPointOptions("\nEinfügepunkt: "));
            if (_res.Status != PromptStatus.OK) return SamplerStatus.Cancel;
            if (_res.Value.IsEqualTo(_Position)) return SamplerStatus.NoChange;
            _Position = _res.Value;
            return SamplerStatus.OK;
        }

        protected override bool Update()
        {
            ((BlockReference)Entity).Position = _Position;
            return true;
        }
    }

    /// <summary>Dreht eine Blockreferenz um ihre Einfügeposition; der Winkel steht danach in mActualRotation.</summary>
    internal class BlockJigRotate : EntityJig
    {
        private readonly string _Prompt;
        internal double mActualRotation;

        internal BlockJigRotate(BlockReference _br, string _prompt) : base(_br) { _Prompt = _prompt; mActualRotation = _br.Rotation; }

        protected override SamplerStatus Sampler(JigPrompts _prompts)
        {
            // The rubber band starts at the insertion point, so the angle is measured around it.
            JigPromptAngleOptions _jpo = new JigPromptAngleOptions(_Prompt) { BasePoint = ((BlockReference)Entity).Position, UseBasePoint = true };
            PromptDoubleResult _res = _prompts.AcquireAngle(_jpo);
            if (_res.Status != PromptStatus.OK) return SamplerStatus.Cancel;
            if (_res.Value == mActualRotation) return SamplerStatus.NoChange;
            mActualRotation = _res.Value;
            return SamplerStatus.OK;
        }

        protected override bool Update()
        {
            ((BlockReference)Entity).Rotation = mActualRotation;
            return true;
        }
    }
}
