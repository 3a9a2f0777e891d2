/*
 * Drags a block reference and, when a custom object snap is active, aligns it to that snap instead
 * of just following the cursor. Sampler records the cursor point and reports whether it moved.
 * Update resets the parts through PXBauteilDaten, places the block at the cursor and inspects the
 * shared pxBlockRefOsnapInfo.CurrentSnap. For the three recognised snap result types it recomputes
 * the snap's base point and direction from PXBauteilDaten._ByMouseComputedPoint and transforms the
 * block into a frame built from them. For any other snap the block stays at the cursor.
 */
using System;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using meldaNix.ToolMain;
using AcObjectExtensions;

namespace meldaNix.Daten.Jigs
{
    class BlockRefAlignedPositionJig : EntityJig
    {
        /// <summary>
        /// Supplies the SetBlockEntsByDN1 calls made on each update and, for the two-line snap, the
        /// MoveToLineLineVector offset.
        /// </summary>
        PXBauteilDaten _BauteileDaten;
        public Entity _Entity;
        public Vector3d _UsedNormalVector;
        public Point3d _UsedPoint;

        Func<double, double, double, double, Surface> _CreatorFunction;
        Point3d _ComputedPoint;
        /// <summary>
        /// Last cursor point from Sampler; it starts at the origin, so a first sample exactly at
        /// the origin is reported as NoChange.
        /// </summary>
        Point3d _ActualPoint;

        public BlockRefAlignedPositionJig(BlockReference br, PXBauteilDaten _CurrentBauteileDaten) : base(br)
        {
            _BauteileDaten = _CurrentBauteileDaten;
            _ActualPoint = new Point3d(0, 0, 0);
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions Jigopts = new JigPromptPointOptions();
            Jigopts.UserInputControls = UserInputControls.Accept3dCoordinates;
            Jigopts.Message = "\nEinfügepunkt: ";
            PromptPointResult ppr = prompts.AcquirePoint(Jigopts);
            if (ppr.Status == PromptStatus.Cancel)
                return SamplerStatus.Cancel;
            // Returning NoChange for an unchanged point spares the Update pass that OK would
            // cause.
            if (_ActualPoint == ppr.Value)
                return SamplerStatus.NoChange;
            _ActualPoint = ppr.Value;
            return SamplerStatus.OK;
        }

        protected override bool Update()
        {
            try
            {
                // Runs with 0 on every update; only the SnapPXBauteilResult branch below then
                // passes the snap's attributes instead.
                _BauteileDaten.SetBlockEntsByDN1(0d);
                (base.Entity as BlockReference).Position = this._ActualPoint;
                 _ComputedPoint = PXBauteilDaten._ByMouseComputedPoint;

                // Exact type match via GetType, so a subclass of a snap result type falls to the
                // final else; a null CurrentSnap throws here and ends in the outer catch with
                // false.
                if (pxBlockRefOsnapInfo.CurrentSnap.GetType() == typeof(SnapPXBauteilResult))
                {
                    var _PXSNAP = (SnapPXBauteilResult)pxBlockRefOsnapInfo.CurrentSnap;
                    if (_PXSNAP.Attributes != null && _PXSNAP.Attributes.Count > 0)
                        _BauteileDaten.SetBlockEntsByDN1(_PXSNAP.Attributes);
                    var _LayerId = _PXSNAP.LayerId;
                    base.Entity.LayerId = _PXSNAP.LayerId;
                    pxBlockRefOsnapInfo.CurrentSnap.ComputeSnapPoints(_ComputedPoint);
                    pxBlockRefOsnapInfo.CurrentSnap.ComputeSnapPoints(_ComputedPoint);
                    var _AS = (SnapPXBauteilResult)pxBlockRefOsnapInfo.CurrentSnap;

                    // VecX points against the snap direction, VecY is perpendicular to VecX and to
                    // a perpendicular of it, and VecZ completes the right-handed frame.
                    var VecX = _AS.Target.Negate();
                    var Vec1 = _AS.Target.GetPerpendicularVector();
                    var VecY = VecX.CrossProduct(Vec1).Negate();
                    var VecZ = VecX.CrossProduct(VecY);

                    // Maps block X, Y, Z onto VecZ, VecX, VecY with the block origin at BasePoint,
                    // so the block's Y axis points against the snap direction.
                    var _Matrix = Matrix3d.AlignCoordinateSystem(new Point3d(0, 0, 0), Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis, _AS.BasePoint, VecZ, VecX, VecY);
                    _Matrix = _Matrix.dtToUniformScaledMatrix();
                    (base.Entity as BlockReference).ScaleFactors = new Scale3d(1, 1, 1);
                    (base.Entity as BlockReference).Position = new Point3d(0, 0, 0);
                    (base.Entity as BlockReference).Rotation = 0;
                    (base.Entity as BlockReference).Normal = Vector3d.ZAxis;
                    // Scale, position, rotation and normal were just reset, so the matrix acts on
                    // a fresh placement instead of compounding with the previous update's
                    // transform.
                    try
                    {
                        (base.Entity as BlockReference).TransformBy(_Matrix);
                    }
                    catch
                    {
                        // When TransformBy throws, the block is only moved from the origin to
                        // BasePoint and keeps its unrotated placement.
                        var _P = new Point3d();
                        _Matrix = Matrix3d.Displacement(_P.GetVectorTo(_AS.BasePoint));
                        (base.Entity as BlockReference).TransformBy(_Matrix);
                    }
                }
                else
                    if (pxBlockRefOsnapInfo.CurrentSnap.GetType() == typeof(SnapPX2LinesResult))
                    {
                        var _SNAP = (SnapPX2LinesResult)pxBlockRefOsnapInfo.CurrentSnap;
                        _SNAP.ComputeSnapPoints(_ComputedPoint);
                        var _LayerId = _SNAP.LayerId;
                        base.Entity.LayerId = _SNAP.LayerId;

                        // VecY is the negated cross product of both directions; e.g. Target
                        // (1,0,0) and Target2 (0,1,0) give VecX (-1,0,0), VecY (0,0,1), VecZ
                        // (0,1,0).
                        var VecX = _SNAP.Target.Negate();
                        var _Vec2 = _SNAP.Target2;
                        var Vec1 = VecX.CrossProduct(_Vec2);
                        var VecY = Vec1.Negate();
                        var VecZ = VecX.CrossProduct(VecY);

                        // Shifting the source origin by the negated MoveToLineLineVector lands
                        // block point -MoveToLineLineVector on BasePoint, so the block origin sits
                        // that offset away in the aligned frame.
                        var _Matrix = Matrix3d.AlignCoordinateSystem(new Point3d(0, 0, 0).Add(_BauteileDaten.MoveToLineLineVector.Negate()), Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis, _SNAP.BasePoint, VecZ, VecX, VecY);
                        _Matrix = _Matrix.dtToUniformScaledMatrix();
                        (base.Entity as BlockReference).ScaleFactors = new Scale3d(1, 1, 1);
                        (base.Entity as BlockReference).Position = new Point3d(0, 0, 0);
                        (base.Entity as BlockReference).Rotation = 0;
                        (base.Entity as BlockReference).Normal = Vector3d.ZAxis;
                        try
                        {
                            (base.Entity as BlockReference).TransformBy(_Matrix);
                        }
                        catch
                        {
                            var _P = new Point3d();
                            _Matrix = Matrix3d.Displacement(_P.GetVectorTo(_SNAP.BasePoint));
                            (base.Entity as BlockReference).TransformBy(_Matrix);
                        }
                    }
                    else
                    if (pxBlockRefOsnapInfo.CurrentSnap.GetType() == typeof(SnapPXLineResult))
                    {
                        // BasePoint becomes the line end nearer the mouse point and Target runs
                        // from it along the line, so VecX points outward past that end.
                        pxBlockRefOsnapInfo.CurrentSnap.ComputeSnapPoints(_ComputedPoint);
                        var _SNAP = (SnapPXLineResult)pxBlockRefOsnapInfo.CurrentSnap;

                        var VecX = _SNAP.Target.Negate();
                        var Vec1 = _SNAP.Target.GetPerpendicularVector();
                        var VecY = VecX.CrossProduct(Vec1).Negate();
                        var VecZ = VecX.CrossProduct(VecY);
                        var _LayerId = _SNAP.LayerId;
                        base.Entity.LayerId = _SNAP.LayerId;

                        var _Matrix = Matrix3d.AlignCoordinateSystem(new Point3d(0, 0, 0), Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis, _SNAP.BasePoint, VecZ, VecX, VecY);
                        _Matrix = _Matrix.dtToUniformScaledMatrix();

                        (base.Entity as BlockReference).ScaleFactors = new Scale3d(1, 1, 1);
                        (base.Entity as BlockReference).Position = new Point3d(0, 0, 0);
                        (base.Entity as BlockReference).Rotation = 0;
                        (base.Entity as BlockReference).Normal = Vector3d.ZAxis;
                        try
                        {
                            (base.Entity as BlockReference).TransformBy(_Matrix);
                        }
                        catch
                        {
                            var _P = new Point3d();
                            _Matrix = Matrix3d.Displacement(_P.GetVectorTo(_SNAP.BasePoint));
                            (base.Entity as BlockReference).TransformBy(_Matrix);
                        }
                    }
                    else (base.Entity as BlockReference).Position = _ActualPoint;
            }
            catch (System.Exception)
            {
                return false;
            }

            return true;
        }
    }
}
