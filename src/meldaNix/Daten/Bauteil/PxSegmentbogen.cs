/*
 * Builds the drawing entities for a segmented pipe bend from a component data row. The
 * constructors read diameters, angle, straight length, segment count and bend radius from
 * base-class values. Draw approximates the bend with a polyline of straight segments, computing
 * every vertex with the inlet end at (0,−le,0). It then shifts everything by le along Y so the
 * inlet sits at the origin. It sweeps a pipe circle along the polyline and stores the hinge
 * between the two tangent lines in LineLinePosition.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using AcObjectExtensions;

using meldaNix;

namespace meldaNix.Daten.Bauteil
{
	class PxSegmentbogen : PXBauteilDatenSatz
	{
		double _WinkelGrad;
		[pxRegistry.LispParameterPosition(3)]
		[BlockName(3)]
		[pxRegistry.Filter(1, "\nÖffnungswinkel des Segmentbogens?", false)]
		public double WinkelGrad { get { return _WinkelGrad; } set { _WinkelGrad = value; } }

		double _winkel { get { return _WinkelGrad * (2 * Math.PI / 360); } }

		double _BiegeRadius;
		double _le;
		double _DNrohr;
		double _DNmuffe;
		int _Segmentanzahl = 1;
		public PxSegmentbogen(string _BMKZ
							, string _mkl
							, string _DatenZeile)
			: base(_BMKZ, _mkl, _DatenZeile)
		{
			_DNrohr = this.DA1;
			_DNmuffe = _DNrohr + 2.0 * s1;
			_WinkelGrad = c;
			_le = Länge2;
			// Only a segment count of exactly 2 changes the polyline in Draw; any other value
			// draws the same shape.
			_Segmentanzahl = Convert.ToInt16(e);
			_BiegeRadius = d3;

		}

		public PxSegmentbogen(string _mkl
							, string _DatenZeile)
			: base("BS", _mkl, _DatenZeile)
		{
			_DNrohr = this.DA1;
			_DNmuffe = _DNrohr + 2.0 * s1;
			_WinkelGrad = c;
			_le = Länge2;
			_Segmentanzahl = Convert.ToInt16(e);
			_BiegeRadius = d3;

		}

		public override List<Autodesk.AutoCAD.DatabaseServices.Entity> Draw()
		{
			var _BauTeilLagePunkt = new Autodesk.AutoCAD.Geometry.Point3d(0, -1 * _le, 0);

			var _StartPoint = new Point3d(1 * _BiegeRadius, 0, 0);
			// With a quarter of the bend angle, R·tan(θ/4) gives the Y of the first vertex after
			// the inlet leg, about 0.414·R for 90°.
			var _Winkel2 = _winkel / 4;
			var _Rad2 = _BiegeRadius / (Math.Cos(_Winkel2));
			var _Gegenkath = _Rad2 * (Math.Sin(_Winkel2));
			var _midPoint = new Point3d(0, _Gegenkath, 0);
			var _Vektor = _StartPoint.GetVectorTo(_midPoint);


			// R·tan(θ/2) is where the inlet and outlet tangents meet on the Y axis; for 90° this
			// hinge is (0,R).
			var _Rad1 = _BiegeRadius / (Math.Cos(_winkel / 2));
			var _GegenkathEnde = _Rad1 * (Math.Sin(_winkel / 2));

			var _ArcScharnier1a = new Point3d(0, _GegenkathEnde, 0);

			var _VektorNeu = _Vektor.RotateBy(-1 * (_winkel / 2), Autodesk.AutoCAD.Geometry.Vector3d.ZAxis);

			var _VektorNeu2 = _VektorNeu.RotateBy(2 * Math.PI - _Winkel2, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis);



			// For 90° this vertex is about (0.586·R, R), the start of the outlet leg.
			var _StartPoint1 = _StartPoint.Add(_VektorNeu);


			var _EndPointM = _StartPoint.Add(_Vektor.RotateBy(2 * Math.PI - _Winkel2, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis));


			var _EndVector = _VektorNeu2.GetNormal();

			var _BasisPunkt = _StartPoint.Add(_EndVector.MultiplyBy(_BiegeRadius));

			Vector3d _V = new Vector3d(_le, 0, 0);
			// The outlet leg of length le runs at angle π/2−θ from X, so at 90° it runs along +X.
			Vector3d _VE = _V.RotateBy(Math.PI / 2 - _winkel, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis);

			var _EndPoint = _BasisPunkt.Add(_VE);

			// Shifts by (0, le, 0) so the inlet end lands on the origin. The polyline is moved
			// before the sweep so the profile circle at the origin sits at the path start.
			Autodesk.AutoCAD.Geometry.Matrix3d mat2
									   = Autodesk.AutoCAD.Geometry.Matrix3d
												 .Displacement(_BauTeilLagePunkt.GetVectorTo(Point3d.Origin));
			var _TheNewStartPunkt = new DBPoint(_BauTeilLagePunkt);
			SetLayerHilfspunkt(_TheNewStartPunkt);
			var _TheNewEndPunkt = new DBPoint(_EndPoint);
			SetLayerHilfspunkt(_TheNewEndPunkt);
			var _TheNewScharnierPunkt = new DBPoint(_ArcScharnier1a);
			SetLayerHilfspunkt(_TheNewScharnierPunkt);

			_TheNewStartPunkt.TransformBy(mat2);
			_TheNewScharnierPunkt.TransformBy(mat2);
			_TheNewEndPunkt.TransformBy(mat2);

			LineLinePosition = _TheNewScharnierPunkt.Position;

			var _PointCol = new Point3dCollection();

			_PointCol.Add(_BauTeilLagePunkt);
			_PointCol.Add(_midPoint);
			// The polyline gets four vertices, or five when the segment count is 2.
			if (_Segmentanzahl == 2)
			{
				_PointCol.Add(_EndPointM);
			}
			_PointCol.Add(_StartPoint1);
			_PointCol.Add(_EndPoint);

			Polyline _Polyline = _PointCol.dtCreatePolylineBy();

			_Polyline.TransformBy(mat2);

			var _Kreis = new Autodesk.AutoCAD.DatabaseServices.Circle(new Point3d(0, 0, 0)
																	, Vector3d.YAxis
																	, _DNrohr / 2);
			var _Solid = _Kreis.dtExtrudeAlongPath(_Polyline);

			_Polyline.Dispose();
			_Kreis.Dispose();
			SetLayer3DGeometrie(_Solid);

			var _Kr = new Autodesk.AutoCAD.DatabaseServices.Circle(_BauTeilLagePunkt
																	, Vector3d.YAxis
																	, _DNrohr / 2);
			SetLayerIsoKreise(_Kr);
			_Kr.TransformBy(mat2);
			// The outlet circle's normal points back toward the previous vertex, along the outlet
			// leg.
			var _Kr2 = new Autodesk.AutoCAD.DatabaseServices.Circle(_EndPoint, _EndPoint.GetVectorTo(_StartPoint1), _DNrohr / 2);
			SetLayerIsoKreise(_Kr2);
			_Kr2.TransformBy(mat2);
			var _Line = new Autodesk.AutoCAD.DatabaseServices.Line(_BauTeilLagePunkt, _ArcScharnier1a);

			SetLayerIsoLine(_Line);
			_Line.TransformBy(mat2);
			var _Line2 = new Autodesk.AutoCAD.DatabaseServices.Line(_EndPoint, _ArcScharnier1a);
			SetLayerIsoLine(_Line2);
			_Line2.TransformBy(mat2);

			// Eight entities are returned, with the hinge point first and the solid last.
			return new List<Entity>()            {             _TheNewScharnierPunkt
							,_TheNewStartPunkt
							, _TheNewEndPunkt
							, _Kr
							,_Kr2
							,_Line
							,_Line2
							,_Solid
							     };
			}
		}

	}
