/*
 * Runs an interactive rotation jig for a block reference. Each sample reads an angle measured from
 * the block's insertion point. Update rebuilds the block from a neutral pose by rotating it about
 * the Y axis and then reapplying the block transform captured at construction. A point-monitor
 * handler, subscribed in the constructor, stores the editor's computed cursor point.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Geometry;
using System;

namespace meldaNix
{
    class BlockRefAlignedRotateJig : EntityJig
    {
        public Entity _Entity;
        Matrix3d _LastTm;
        Vector3d _DrehAchse;
        Point3d _BasePoint;
        double _ActualRotation;
        Point3d _ComputedPoint;

        Plane _Plane { get { return new Plane(_BasePoint, _DrehAchse); } }

        public BlockRefAlignedRotateJig(BlockReference br)
            : base(br)
        {
            _DrehAchse = br.Normal;
            _BasePoint = br.Position;
            // Captured once, so every Update starts from the original placement and rotations do
            // not pile up from sample to sample.
            _LastTm = br.BlockTransform;
            _ActualRotation = 0;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            ed.PointMonitor += ed_PointMonitor;
        }

        private void ed_PointMonitor(object sender, PointMonitorEventArgs e)
        {
            _ComputedPoint = e.Context.ComputedPoint;
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptAngleOptions jigOpts = new JigPromptAngleOptions();
            jigOpts.UserInputControls =
                UserInputControls.NoZeroResponseAccepted;
            jigOpts.BasePoint = _BasePoint;
            jigOpts.Cursor = CursorType.RubberBand;
            jigOpts.UseBasePoint = true;
            jigOpts.Message = "\nDrehung: ";
            PromptDoubleResult res = prompts.AcquireAngle(jigOpts);

            if (res.Status == PromptStatus.Cancel) return SamplerStatus.Cancel;

            // An exactly equal angle returns NoChange, which skips Update for that sample.
            if (_ActualRotation == res.Value)
                return SamplerStatus.NoChange;
            else
            {

                _ActualRotation = res.Value;
                return SamplerStatus.OK;
            }
        }
        protected override bool Update()
        {

            try
            {
                Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
                var v1 = ed.GetCurrentView().ViewDirection;
                var rot = _ActualRotation;
                var normaltemp = _DrehAchse;
                ed.GetCurrentView().ViewDirection = normaltemp;

                // When the current view direction is more than 90 degrees from the block normal,
                // the angle is mirrored. For example, π/6 becomes 2π − π/6, which is 330 degrees.
                if (v1.GetAngleTo(normaltemp) > Math.PI / 2)
                {
                    rot = (Math.PI * 2) - _ActualRotation;
                }

                var tm = _LastTm;
                // After the reset below, rotating about world Y through the origin and then
                // applying the saved transform turns the block about its own Y axis at its
                // insertion point.
                var rotationMatrix3d = Matrix3d.Rotation(rot, Vector3d.YAxis, Point3d.Origin);
                ((BlockReference)(Entity)).ScaleFactors = new Scale3d(1, 1, 1);
                ((BlockReference)(Entity)).Position = new Point3d(0, 0, 0);
                ((BlockReference)(Entity)).Rotation = 0;
                ((BlockReference)(Entity)).Normal = Vector3d.ZAxis;
                Entity.TransformBy(rotationMatrix3d);
                Entity.TransformBy(tm);
            }
            catch (Exception)
            {
                // Any exception makes Update report failure instead of propagating.
                return false;
            }
            return true;
        }
    }
}
