/*
 * Builds the drawing entities for a pipe bend with a socket at each end from a component data row.
 * Both constructors derive pipe and socket diameters, angle, socket length and bend radius from
 * base-class values. Draw lays out an arc centreline ending at the origin, tangent legs through
 * their intersection, cross-section circles and helper points. It then unites a swept pipe with
 * two socket cylinders into one solid, setting BasePoint and LineLinePosition along the way.
 * DrawALT builds the same set in another orientation, on layer 0.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using AcObjectExtensions;

using meldaNix;

namespace meldaNix.Daten.Bauteil
{
	class PxMuffenbogen : PXBauteilDatenSatz
	{
		double _WinkelGrad;
		[pxRegistry.Filter(1, "\nÖffnungswinkel des Bogens mit Muffen?", false)]
		[pxRegistry.LispParameterPosition(3)]
		[BlockName(3)]
		public double WinkelGrad { get { return _WinkelGrad; } set { _WinkelGrad = value; } }

		/// <summary>
		/// Degrees to radians: 90 gives π/2.
		/// </summary>
		double _winkel { get { return _WinkelGrad * (2 * Math.PI / 360); } }

		double _BiegeRadius;
		double _lengthMuffe;
		double _DNrohr;
		double _DNmuffe;
		public PxMuffenbogen(string _BMKZ
							, string _mkl
							, string _DatenZeile)
			: base(_BMKZ, _mkl, _DatenZeile)
		{
			_DNrohr = this.DA1;
			// The socket diameter adds 2·s1 to the pipe diameter; 110 with s1 = 5 gives 120.
			_DNmuffe = _DNrohr + 2.0 * s1;
			_WinkelGrad = c;
			_lengthMuffe = Länge2;
			// The tangent length of an arc is R·tan(θ/2), so this radius makes both tangents meet
			// Länge1 from each arc end. At 90° R equals Länge1, and at 60° R is about
			// 1.732·Länge1. At 0° the division by tan 0 gives an infinite double rather than an
			// exception.
			_BiegeRadius = Länge1 / Math.Tan(_winkel / 2.0);
		}

		/// <summary>
		/// Same derivation as the other constructor, with "BM" passed as the first base argument.
		/// </summary>
		public PxMuffenbogen(string _mkl
							, string _DatenZeile)
			: base("BM", _mkl, _DatenZeile)
		{
			_DNrohr = this.DA1;
			_DNmuffe = _DNrohr + 2.0 * s1;
			_WinkelGrad = c;
			_lengthMuffe = Länge2;
			_BiegeRadius = Länge1 / Math.Tan(_winkel / 2.0);
		}

		public override List<Autodesk.AutoCAD.DatabaseServices.Entity> Draw()
		{
			//rohrmittellinie
			var _BauTeilLagePunkt = new Autodesk.AutoCAD.Geometry.Point3d(_BiegeRadius * 1, 0, 0);
			// With the centre at (R,0,0) and angles π−θ to π, the arc ends at the origin and
			// starts at (R−R·cosθ, R·sinθ), which is (R,R) for 90°.
			var _Arc = new Autodesk.AutoCAD.DatabaseServices.Arc(_BauTeilLagePunkt, _BiegeRadius, Math.PI - _winkel, Math.PI);
			SetBasicLayer(_Arc, ISOLinien);
			//die tangenten erstellen
			Autodesk.AutoCAD.Geometry.Vector3d _StartNormal = _Arc.GetFirstDerivative(_Arc.StartParam).GetNormal().Negate();
			// The start tangent is negated so both end directions point away from the arc. At 90°
			// the start direction is (1,0,0) and the end direction is (0,−1,0).
			Autodesk.AutoCAD.Geometry.Point3d _StartPoint = _Arc.StartPoint;
			Autodesk.AutoCAD.Geometry.Vector3d _EndNormal = _Arc.GetFirstDerivative(_Arc.EndParam).GetNormal();
			Autodesk.AutoCAD.Geometry.Point3d _EndPoint = _Arc.EndPoint;
			// The end at the origin becomes the insertion base point.
			BasePoint = _EndPoint;
			//Linien am Arc
			var _Line1 = new Autodesk.AutoCAD.DatabaseServices.Line(_StartPoint, _StartPoint.Add(_StartNormal.MultiplyBy(_lengthMuffe)));
			SetLayerIsoLine(_Line1);
			var _Line2 = new Autodesk.AutoCAD.DatabaseServices.Line(_EndPoint, _EndPoint.Add(_EndNormal.MultiplyBy(_lengthMuffe)));
			SetLayerIsoLine(_Line2);

			// Stepping Länge1 back along the start tangent reaches the tangent intersection. At
			// 90° with R = L this is (0,L), which also lies on the end tangent x = 0.
			var _LinienEnde = _Line1.StartPoint.Add(_StartNormal.Negate().MultiplyBy(this.Länge1));
			LineLinePosition = _LinienEnde;

			// Moving only the start points turns each line into a leg from the intersection to its
			// socket's outer end, for example (0,L) to (L + socket length, L).
			_Line1.StartPoint = _LinienEnde;
			_Line2.StartPoint = _LinienEnde;

			var _Hilfspunkt = new DBPoint(_LinienEnde);
			SetLayerHilfspunkt(_Hilfspunkt);
			var _Ab1Punkt = new DBPoint(_StartPoint);
			SetLayerHilfspunkt(_Ab1Punkt);
			var _Ab2Punkt = new DBPoint(_EndPoint);
			SetLayerHilfspunkt(_Ab2Punkt);

			//rohrquerschnitte
			var _RohrQuerschnitt1 = new Autodesk.AutoCAD.DatabaseServices.Circle(_StartPoint, _StartNormal, _DNrohr / 2.0);
			SetLayerIsoKreise(_RohrQuerschnitt1);
			var _RohrQuerschnitt2 = new Autodesk.AutoCAD.DatabaseServices.Circle(_EndPoint, _EndNormal, _DNrohr / 2.0);
			SetLayerIsoKreise(_RohrQuerschnitt2);


			// Larger socket circles mark each socket's inner end, and their copies below mark the
			// outer end, one socket length further along the outward direction.
			var _MuffenQuerschnitt1 = new Autodesk.AutoCAD.DatabaseServices.Circle(_StartPoint, _StartNormal, _DNmuffe / 2.0);
			SetLayerIsoKreise(_MuffenQuerschnitt1);
			var _MuffenQuerschnitt1Ende = new Autodesk.AutoCAD.DatabaseServices.Circle(_StartPoint.Add(_StartNormal.MultiplyBy(this._lengthMuffe))
																					 , _StartNormal
																					 , _DNmuffe / 2.0);
			SetLayerIsoKreise(_MuffenQuerschnitt1Ende);
			var _MuffenQuerschnitt2 = new Autodesk.AutoCAD.DatabaseServices.Circle(_EndPoint, _EndNormal, _DNmuffe / 2.0);
			SetLayerIsoKreise(_MuffenQuerschnitt2);
			var _MuffenQuerschnitt2Ende = new Autodesk.AutoCAD.DatabaseServices.Circle(_EndPoint.Add(_EndNormal.MultiplyBy(this._lengthMuffe))
																					 , _EndNormal
																					 , _DNmuffe / 2.0);
			SetLayerIsoKreise(_MuffenQuerschnitt2Ende);


			//3d
			var _Muffe1 = _MuffenQuerschnitt1.dtExtrude(this._lengthMuffe);
			SetLayer3DGeometrie(_Muffe1);
			var _Muffe2 = _MuffenQuerschnitt2.dtExtrude(this._lengthMuffe);
			SetLayer3DGeometrie(_Muffe2);

			// The start pipe profile is swept along the arc, and both unions accumulate into
			// _Muffe1. The other two solids are then disposed because they are not returned.
			var _Rohr = _RohrQuerschnitt1.dtExtrudeAlongPath(_Arc);
			_Muffe1.BooleanOperation(BooleanOperationType.BoolUnite, _Rohr);
			_Muffe1.BooleanOperation(BooleanOperationType.BoolUnite, _Muffe2);

			_Rohr.Dispose();
			_Muffe2.Dispose();

			// Thirteen entities are returned, with the combined solid last.
			return new List<Entity>()
			{_Hilfspunkt,_Ab1Punkt ,_Ab2Punkt
			,_RohrQuerschnitt1, _RohrQuerschnitt2
			,_Line1, _Line2
			,_MuffenQuerschnitt1, _MuffenQuerschnitt2, _MuffenQuerschnitt1Ende, _MuffenQuerschnitt2Ende
			,_Arc,_Muffe1      };
		}

		/// <summary>
		/// Builds the same set from an arc centred at (−R,0,0) spanning 0 to θ, so this arc starts
		/// at the origin. Every entity except the three points is put on layer 0 directly instead
		/// of through the layer helpers.
		/// </summary>
		public List<Entity> DrawALT()
		{
			Autodesk.AutoCAD.Geometry.Point3d _BauTeilLagePunkt = new Autodesk.AutoCAD.Geometry.Point3d(_BiegeRadius * -1, 0, 0);
			Autodesk.AutoCAD.DatabaseServices.Arc _Arc = new Autodesk.AutoCAD.DatabaseServices.Arc(_BauTeilLagePunkt, _BiegeRadius, 0, _winkel);
			//transformiermatrix
			Autodesk.AutoCAD.Geometry.Matrix3d trans = Autodesk.AutoCAD.Geometry.Matrix3d.AlignCoordinateSystem(new Autodesk.AutoCAD.Geometry.Point3d(0, 0, 0), //ursprung von
																											   Autodesk.AutoCAD.Geometry.Vector3d.XAxis,//x- von
																											  Autodesk.AutoCAD.Geometry.Vector3d.ZAxis,//y - von
																											  Autodesk.AutoCAD.Geometry.Vector3d.YAxis,//z- von
																											  new Autodesk.AutoCAD.Geometry.Point3d(0, 0, 0),//ursprung nach
																											   Autodesk.AutoCAD.Geometry.Vector3d.XAxis,//X- nach
																											   Autodesk.AutoCAD.Geometry.Vector3d.YAxis,//Y- nach
																											   Autodesk.AutoCAD.Geometry.Vector3d.ZAxis//Z- nach
																											  );

			// The matrix swaps world Y and Z, moving the XY-plane arc into the XZ plane before its
			// tangents are read.
			_Arc.TransformBy(trans);
			_Arc.Layer = "0";//force Arc to Layer 0

			//die tangenten erstellen	
			Autodesk.AutoCAD.Geometry.Vector3d _StartNormal = _Arc.GetFirstDerivative(_Arc.StartParam).GetNormal().Negate();
			Autodesk.AutoCAD.Geometry.Point3d _StartPoint = _Arc.StartPoint;
			Autodesk.AutoCAD.Geometry.Vector3d _EndNormal = _Arc.GetFirstDerivative(_Arc.EndParam).GetNormal();
			Autodesk.AutoCAD.Geometry.Point3d _EndPoint = _Arc.EndPoint;

			// Here BasePoint is the arc end away from the origin, because this arc starts at the
			// origin.
			BasePoint = _EndPoint;

			Autodesk.AutoCAD.DatabaseServices.Line _Line1 = new Autodesk.AutoCAD.DatabaseServices.Line(_StartPoint, _StartPoint.Add(_StartNormal.MultiplyBy(_lengthMuffe)));
			_Line1.Layer = "0";

			Autodesk.AutoCAD.DatabaseServices.Line _Line2 = new Autodesk.AutoCAD.DatabaseServices.Line(_EndPoint, _EndPoint.Add(_EndNormal.MultiplyBy(_lengthMuffe)));
			_Line2.Layer = "0";

			// Same tangent-intersection step as in Draw.
			Autodesk.AutoCAD.Geometry.Point3d _LinienEnde = _Line1.StartPoint.Add(_StartNormal.Negate().MultiplyBy(this.Länge1));
			LineLinePosition = _LinienEnde;

			_Line1.StartPoint = _LinienEnde;
			_Line2.StartPoint = _LinienEnde;

			var _Hilfspunkt = new DBPoint(_LinienEnde);
			var _Ab1Punkt = new DBPoint(_StartPoint);
			var _Ab2Punkt = new DBPoint(_EndPoint);

			Autodesk.AutoCAD.DatabaseServices.Circle _Kreis1 = new Autodesk.AutoCAD.DatabaseServices.Circle(_StartPoint, _StartNormal, _DNrohr / 2.0);
			_Kreis1.Layer = "0";
			Autodesk.AutoCAD.DatabaseServices.Circle _Kreis2 = new Autodesk.AutoCAD.DatabaseServices.Circle(_EndPoint, _EndNormal, _DNrohr / 2.0);
			_Kreis2.Layer = "0";

			Autodesk.AutoCAD.DatabaseServices.Circle _Kreis1A = new Autodesk.AutoCAD.DatabaseServices.Circle(_StartPoint, _StartNormal, _DNmuffe / 2.0);
			_Kreis1A.Layer = "0";
			Autodesk.AutoCAD.DatabaseServices.Circle _Kreis1A2 = new Autodesk.AutoCAD.DatabaseServices.Circle(_StartPoint.Add(_StartNormal.MultiplyBy(_lengthMuffe))
																					, _StartNormal
																					, _DNmuffe / 2.0);
			_Kreis1A2.Layer = "0";

			Autodesk.AutoCAD.DatabaseServices.Circle _Kreis2B = new Autodesk.AutoCAD.DatabaseServices.Circle(_EndPoint, _EndNormal, _DNmuffe / 2.0);
			_Kreis2B.Layer = "0";
			Autodesk.AutoCAD.DatabaseServices.Circle _Kreis2C = new Autodesk.AutoCAD.DatabaseServices.Circle(_EndPoint.Add(_EndNormal.MultiplyBy(_lengthMuffe))
																					, _EndNormal
																					, _DNmuffe / 2.0);
			_Kreis2C.Layer = "0";

			// The socket solids and the swept pipe are united into _Solid3D1, as in Draw.
			Autodesk.AutoCAD.DatabaseServices.Solid3d _Solid3D1 = _Kreis1A.dtExtrude(_lengthMuffe);
			_Solid3D1.Layer = "0";
			Autodesk.AutoCAD.DatabaseServices.Solid3d _Solid3D2 = _Kreis2B.dtExtrude(_lengthMuffe);
			_Solid3D2.Layer = "0";
			Autodesk.AutoCAD.DatabaseServices.Solid3d _Solid3D3 = _Kreis1.dtExtrudeAlongPath(_Arc);
			_Solid3D1.BooleanOperation(BooleanOperationType.BoolUnite, _Solid3D3);
			_Solid3D1.BooleanOperation(BooleanOperationType.BoolUnite, _Solid3D2);

			_Solid3D3.Dispose();
			_Solid3D2.Dispose();

			// Same thirteen entities in the same order as Draw.
			return new List<Entity>()            {  _Hilfspunkt
							,_Ab1Punkt
							,_Ab2Punkt
							,_Kreis1
							, _Kreis2
							,_Line1
							, _Line2
							, _Kreis1A
							, _Kreis2B
							, _Kreis1A2
							, _Kreis2C
							,_Arc
							,_Solid3D1
        };
		}
	}
}
