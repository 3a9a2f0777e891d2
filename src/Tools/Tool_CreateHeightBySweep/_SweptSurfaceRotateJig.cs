/*
 * Rotates a surface interactively about a fixed base point. Sampler asks for an angle measured
 * from that point and stores it only when it changes. The constructor also subscribes to the
 * active editor's PointMonitor, so each cursor move records the computed point in _ComputedPoint.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Geometry;
using System;

namespace meldaNix
{
    class SweptSurfaceRotateJig : EntityJig
    {
        public Entity _Entity;
        Matrix3d _LastTm;
        Vector3d _DrehAchse;
        Point3d _BasePoint;
        double _ActualRotation;
        Point3d _ComputedPoint;

        /// <summary>
        /// A new plane through the base point, with the rotation axis as its normal, is built on
        /// every read.
        /// </summary>
        Plane _Plane { get { return new Plane(_BasePoint, _DrehAchse); } }

        public SweptSurfaceRotateJig(Surface br, Vector3d _RotationAxis, Point3d _Einfügepunkt)
            : base(br)
        {
            _DrehAchse = _RotationAxis;
            _BasePoint = _Einfügepunkt;
            _ActualRotation = 0;
            // The editor comes from the active document at construction time, so the jig must be
            // created while that document is current.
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
            jigOpts.BasePoint = _BasePoint;
            jigOpts.UseBasePoint = true;
            jigOpts.Message = "\nDrehung: ";
            PromptDoubleResult res = prompts.AcquireAngle(jigOpts);

            if (res.Status == PromptStatus.Cancel) return SamplerStatus.Cancel;

            // An unchanged angle returns NoChange, so the jig skips Update for that sample.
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
                var rot = _ActualRotation;

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
