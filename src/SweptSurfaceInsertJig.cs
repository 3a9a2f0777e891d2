/*
 * Previews a surface made by a creator function at the snapped component axis end nearest the
 * cursor, while an insertion point is picked. The constructor hooks the editor's PointMonitor,
 * which stores each computed cursor point. Sampler returns NoChange for a repeated point, so
 * Update rebuilds only after the cursor moves. Update aligns a new surface at the nearest axis
 * end, copies it into the jig entity and publishes the entity, point and normal in public fields.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using meldaNix;
using meldaNix.ToolMain;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace meldaNix
{
	internal class SweptSurfaceInsertJig : EntityJig
	{
		public Entity _Entity;

		public Vector3d _UsedNormalVector;
		public Point3d _UsedPoint;

		private Func<double, double, double, double, Surface> _CreatorFunction;

		private Point3d _ComputedPoint;
		private Point3d _ActualPoint;

		public SweptSurfaceInsertJig(Surface ent, Func<double, double, double, double, Surface> _cf) : base(ent)
		{
			_CreatorFunction = _cf;
			_ActualPoint = new Point3d(0, 0, 0);
			var acDocEditor = Application.DocumentManager.MdiActiveDocument.Editor;
			acDocEditor.PointMonitor +=
				ed_PointMonitor;
		}

		private void ed_PointMonitor(object sender, PointMonitorEventArgs e)
		{
			_ComputedPoint = e.Context.ComputedPoint;
		}

		protected override SamplerStatus Sampler(JigPrompts prompts)
		{
			var pr = new JigPromptPointOptions();
			pr.UserInputControls = UserInputControls.Accept3dCoordinates |
								   UserInputControls.AcceptMouseUpAsPoint;
			pr.Message = "\nEinfügepunkt: ";
			var ppr = prompts.AcquirePoint(pr);
			var acCurEd = Application.DocumentManager.MdiActiveDocument.Editor;
			var pt1 = ppr.Value;
			pt1.Add(new Vector3d(5, 5, 0));
			pt1.Add(new Vector3d(-5, -5, 0));
			if (ppr.Status == PromptStatus.Cancel) return SamplerStatus.Cancel;
			// Comparing with the last accepted point stops Update from rebuilding geometry for a
			// cursor that has not moved.
			if (_ActualPoint == ppr.Value) return SamplerStatus.NoChange;
			_ActualPoint = ppr.Value;
			return SamplerStatus.OK;
		}

		protected override bool Update()
		{
			try
			{
				if (pxSnappedBauteilPoints.IsValid)
				{
					#region Nächstgelegenes Rohrende suchen
					pxAxis _ax = pxSnappedBauteilPoints.BauteilAxen;
					KeyValuePair<Point3d, Point3d> _ax1 = new KeyValuePair<Point3d, Point3d>();
					double _FMIN = double.MaxValue;
					// Both ends of each pair are tested, so a pair wins if either end is nearer.
					// For example, pair (0,0,0)-(100,0,0) with the cursor at (90,0,0) leaves a
					// minimum of 10.
					foreach (KeyValuePair<Point3d, Point3d> _pt in _ax.Axen)
					{
						if (_pt.Key.DistanceTo(_ComputedPoint) < _FMIN)
						{
							_ax1 = _pt;
							_FMIN = _pt.Key.DistanceTo(_ComputedPoint);
						}

						if (_pt.Value.DistanceTo(_ComputedPoint) < _FMIN)
						{
							_ax1 = _pt;
							_FMIN = _pt.Value.DistanceTo(_ComputedPoint);
						}
					}

					Point3d _p1 = _ax1.Key;
					Point3d _p2 = _ax1.Value;

					Point3d _Pback = _p1;
					Point3d _Pforward = _p2;
					// The nearer end becomes the back point. In that example the back point is
					// (100,0,0) and the normal below is (1,0,0), pointing out past that end.
					if (_ComputedPoint.DistanceTo(_p2) < _ComputedPoint.DistanceTo(_p1))
					{
						_Pback = _p2;
						_Pforward = _p1;
					}
					#endregion


					// A fresh surface is built on each update; DNN 100 gives 50 and 55 as its
					// first two arguments.
					var _flänsch = _CreatorFunction(pxSnappedBauteilPoints.DNN / 2
													, pxSnappedBauteilPoints.DNN / 2 + 5
													, 150
													, Math.PI / 2);



					_flänsch.Layer = pxSnappedBauteilPoints.LayerName;


					_UsedNormalVector = _Pforward.GetVectorTo(_Pback).GetNormal();
					_UsedPoint = _Pback;
					Plane pl = new Plane(_Pback, _UsedNormalVector);

					var _Plcs = pl.GetCoordinateSystem();
					// Maps the surface's Y axis onto the outward axis direction and its origin
					// onto the back point.
					var _Matbs1 = Matrix3d.AlignCoordinateSystem(new Point3d(0, 0, 0)//ursprung von
																		, Vector3d.XAxis//x- von
																		, Vector3d.YAxis ////y - von
																		, Vector3d.ZAxis//z- von
																		, _Pback//ursprung Nach
																		, _Plcs.Xaxis
																		, _Pforward.GetVectorTo(_Pback).GetNormal()
																		, _Plcs.Yaxis);

					_flänsch.TransformBy(_Matbs1);
					// The jig entity takes the new geometry; the temporary surface is disposed
					// because nothing else holds it.
					Entity.CopyFrom(_flänsch);
					_flänsch.Dispose();

					_Entity = Entity;

				}
				else return false;

				return true;
			}
			catch (Exception)
			{
				// Any exception while building is reported as false instead of leaving the jig.
				return false;
			}
		}
	}

}
