/*
 * Drags a surface built by a caller-supplied creator function onto the axis end nearest the
 * cursor. The constructor subscribes to the active editor's PointMonitor, whose handler keeps the
 * latest computed point. Sampler only tracks whether the accepted point changed. Update reads the
 * shared pxSnappedBauteilPoints state and picks the nearest axis endpoint. It then builds a fresh
 * surface sized from DNN, aligns it there, copies it into the jig entity and publishes the used
 * point, direction and entity in public fields.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices.Core;
using meldaNix.ToolMain;

namespace meldaNix.Daten.Jigs
{
    class SweptSurfaceInsertJig : EntityJig
    {
        public Entity _Entity;
        public Vector3d _UsedNormalVector;
        public Point3d _UsedPoint;

        Func<double, double, double,double, Surface> _CreatorFunction;
        Point3d _ComputedPoint;
        Point3d _ActualPoint;

        public SweptSurfaceInsertJig(Surface br, Func<double, double, double,double, Surface> _cf) : base(br)
        {
            _CreatorFunction = _cf;
            _ActualPoint = new Point3d(0, 0, 0);
            Autodesk.AutoCAD.EditorInput.Editor _ED = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            _ED.PointMonitor += new PointMonitorEventHandler(ed_PointMonitor);
        }

        private void ed_PointMonitor(object sender, PointMonitorEventArgs e)
        {
            // Update measures against this point, not the sampler's value; until the monitor first
            // fires it is the origin.
            _ComputedPoint = e.Context.ComputedPoint;
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions Jigopts = new JigPromptPointOptions();
            Jigopts.UserInputControls = UserInputControls.Accept3dCoordinates | UserInputControls.AcceptMouseUpAsPoint;
            Jigopts.Message = "\nEinfügepunkt: ";
            PromptPointResult ppr = prompts.AcquirePoint(Jigopts);
            var _ED = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            var _ActualComputedPoint = ppr.Value;
            _ActualComputedPoint.Add(new Vector3d(5, 5, 0));
            _ActualComputedPoint.Add(new Vector3d(-5, -5, 0));

            if (ppr.Status == PromptStatus.Cancel)
                return SamplerStatus.Cancel;
            if (_ActualPoint == ppr.Value)
                return SamplerStatus.NoChange;
            _ActualPoint = ppr.Value;
            return SamplerStatus.OK;
        }

        protected override bool Update()
        {
            try
            {
                // Without a valid snapped part, Update returns false and the entity is left
                // unchanged.
                if (pxSnappedBauteilPoints.IsValid)
                {
                    pxAxis _PX = pxSnappedBauteilPoints.BauteilAxen;
                    var _Line = new KeyValuePair<Point3d, Point3d>();
                    var _MinDist = double.MaxValue;
                    // Scans both endpoints of every axis for the one nearest the monitored point;
                    // the strict comparison keeps the earlier axis on ties, and an empty Axen
                    // leaves _Line as two origin points.
                    foreach (var _Axe in _PX.Axen)
                    {
                        var _PointDist = _Axe.Key.DistanceTo(_ComputedPoint);
                        if(_Axe.Key.DistanceTo(_ComputedPoint) <  _MinDist)
                        {
                            _Line = _Axe;
                            _MinDist = _PointDist;
                        }
                        _PointDist = _Axe.Value.DistanceTo(_ComputedPoint);
                        if (_Axe.Value.DistanceTo(_ComputedPoint) < _MinDist)
                        {
                            _Line = _Axe;
                            _MinDist = _Axe.Value.DistanceTo(_ComputedPoint);
                        }
                    }
                    var _Point1 = _Line.Key;
                    var _Point2 = _Line.Value;

                    var _LinkerPunkt = _Point1;
                    var _RechtePunkt = _Point2;

                    // Orders the chosen axis so that _LinkerPunkt is the endpoint nearer the
                    // monitored point; e.g. axis (0,0,0)-(100,0,0) and point (90,5,0) give
                    // _LinkerPunkt (100,0,0).
                    if(_ComputedPoint.DistanceTo(_Point2) < _ComputedPoint.DistanceTo(_Point1))
                    {
                        _LinkerPunkt = _Point2;
                        _RechtePunkt = _Point1;
                    }

                    var _Kegel = _CreatorFunction.Invoke(pxSnappedBauteilPoints.DNN / 2,pxSnappedBauteilPoints.DNN / 2 + 5, 150,Math.PI / 2);
                    _Kegel.Layer = pxSnappedBauteilPoints.LayerName;

                    // Runs from the far endpoint to the near one, so in that example
                    // _UsedNormalVector is (1,0,0), pointing out past the nearer end.
                    var _Vec = _RechtePunkt.GetVectorTo(_LinkerPunkt);
                    var _Vecn = _Vec.GetNormal();
                    _UsedNormalVector = _Vecn;
                    _UsedPoint = _LinkerPunkt;

                    var _Plane = new Plane(_LinkerPunkt, _UsedNormalVector);
                    var _Plcs = _Plane.GetCoordinateSystem();
                    // Maps world X and Z onto the plane's X and Y axes and world Y onto the axis
                    // direction, with the surface origin at the nearer endpoint.
                    var _Matrix = Matrix3d.AlignCoordinateSystem(new Point3d(0, 0, 0), Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis, _LinkerPunkt, _Plcs.Xaxis, _RechtePunkt.GetVectorTo(_LinkerPunkt).GetNormal(), _Plcs.Yaxis);
                    _Kegel.TransformBy(_Matrix);

                    // The temporary surface is copied into the jig's entity and then disposed,
                    // since it is not added to any database here.
                    base.Entity.CopyFrom(_Kegel);
                    _Kegel.Dispose();
                    _Entity = base.Entity;
                }
                else return false;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
