/*
 * Drives interactive placement of a block reference. Sampler only tracks whether the cursor point
 * changed. Update positions and orients the block from whatever snap result pxBlockRefOsnapInfo
 * currently holds. The point passed to the snap computation comes from the shared
 * ToolMain.mInitialize._ByMouseComputedPoint, not from the sampled point. So the snap callbacks
 * and that shared value must already be current when Update runs.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System;

namespace meldaNix
{
    class BlockRefAlignedPositionJig : EntityJig
    {
        public Entity _Entity;
        public Vector3d _UsedNormalVector;
        public Point3d _UsedPoint;
        private Func<double, double, double, double, Surface> _CreatorFunction;
        Point3d _ComputedPoint;
        Point3d _ActualPoint;

        public BlockRefAlignedPositionJig(BlockReference br)
            : base(br)
        {
            _ActualPoint = new Point3d(0, 0, 0);
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions jigOpts = new JigPromptPointOptions();
            jigOpts.UserInputControls =
                   UserInputControls.NoZeroResponseAccepted;
            jigOpts.Message = "\nEinfügepunkt: ";
            PromptPointResult res = prompts.AcquirePoint(jigOpts);

            if (res.Status == PromptStatus.Cancel)
            {
                return SamplerStatus.Cancel;
            }
            else
            {
                // Returning NoChange for an identical point avoids a needless redraw. _ActualPoint
                // serves only this comparison; Update never reads it.
                if (_ActualPoint == res.Value)
                    return SamplerStatus.NoChange;
                else
                {
                    _ActualPoint = res.Value;
                    return SamplerStatus.OK;
                }
            }
        }
        protected override bool Update()
        {
            try
            {
                _ComputedPoint = ToolMain.mInitialize._ByMouseComputedPoint;

                // The type checks are exact, so a subclass of these snap results falls through to
                // the else branch. For a two-lines snap, the block sits at the base point, faces
                // opposite Target and is turned by the angle between Target and Target2.
                if (ToolMain.pxBlockRefOsnapInfo.CurrentSnap.GetType() == typeof(ToolMain.SnapPX2LinesResult))
                {
                    var CurrentSnap = (ToolMain.SnapPX2LinesResult)ToolMain.pxBlockRefOsnapInfo.CurrentSnap;
                    CurrentSnap.ComputeSnapPoints(_ComputedPoint);
                    ((BlockReference)Entity).Position = CurrentSnap.BasePoint;
                    ((BlockReference)Entity).Normal = CurrentSnap.Target.Negate();
                    ((BlockReference)Entity).Rotation =
                    (CurrentSnap.Target.GetAngleTo(CurrentSnap.Target2));
                }
                else if (ToolMain.pxBlockRefOsnapInfo.CurrentSnap.GetType() == typeof(ToolMain.SnapPXLineResult)
                        || ToolMain.pxBlockRefOsnapInfo.CurrentSnap.GetType() == typeof(ToolMain.SnapPXBauteilResult))
                {
                    // A single-line or component snap sets position and normal but keeps the
                    // block's current rotation.
                    var CurrentSnap = ToolMain.pxBlockRefOsnapInfo.CurrentSnap;
                    CurrentSnap.ComputeSnapPoints(_ComputedPoint);
                    ((BlockReference)Entity).Position = CurrentSnap.BasePoint;
                    ((BlockReference)Entity).Normal = CurrentSnap.Target.Negate();
                }
                else
                {
                    // With no recognised snap type the entity is left as it was, and false reports
                    // that nothing was updated.
                    return false;
                }
            }
            catch (Exception)
            {
                // A null CurrentSnap makes GetType throw, so the case with no snap at all also
                // ends here and returns false.
                return false;
            }
            return true;
        }
    }
}
