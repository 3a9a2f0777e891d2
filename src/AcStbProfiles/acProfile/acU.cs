/*
 * Builds AutoCAD geometry for a U-shaped steel section from the wrapped dimension record.
 * GetViewFront draws the cross-section as one closed polyline, with the web on the left, sloped
 * flange inner faces and arc-rounded corners. The side views are plain rectangles with lines
 * marking the wall thicknesses. Every derived dimension is recomputed from _U on each read, and
 * nothing is cached.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using meldaNix.lorviRo;
using System;
using System.Collections.Generic;

namespace AcStbProfiles.acProfile
{
    class acU : acStbProfile
    {
        /// <summary>
        /// All dimension getters read through this record, so a null record throws on the first
        /// property access.
        /// </summary>
        meldaNix.pxStahlbauprofile.acProfileData.acU _U;

        double H
        {
            get
            {
                return _U.H;
            }
        }
        double B
        {
            get
            {
                return _U.B;
            }
        }
        double Ts
        {
            get
            {
                return _U.Ts;
            }
        }
        double Tg
        {
            get
            {
                return _U.Tg;
            }
        }
        double R1
        {
            get
            {
                return _U.R1;
            }
        }
        double R2
        {
            get
            {
                return _U.R2;
            }
        }

        /// <summary>
        /// Horizontal distance from the outer edge B back to where the flange inner face has height
        /// Tg. It switches on section height: with H = 200 it is B/2, and with H = 400 it is (B -
        /// Ts)/2.
        /// </summary>
        double B1
        {
            get
            {
                if (H > 300)
                    return ((B - Ts) / 2);
                else
                    return B / 2;
            }
        }
        /// <summary>
        /// Slope angle of the flange inner face, in radians, from a gradient of 0.05 or 0.08. With
        /// 0.08 it is about 4.57 degrees.
        /// </summary>
        double W
        {
            get
            {
                if (H > 300)
                    return Math.Atan(0.05);
                else
                    return Math.Atan(0.08);
            }
        }
        /// <summary>
        /// X1/Y1 and X2/Y2 all lie on the line y = Tg + tan(W)·((B - B1) - x). X1 is where the root
        /// fillet R1 meets it, and X2 is where the toe rounding R2 meets it.
        /// </summary>
        double X1
        {
            get
            {
                return (Ts + R1 * (1 - Math.Sin(W)));
            }
        }
        double Y1
        {
            get
            {
                return Tg + Math.Tan(W) * (B - B1 - X1);
            }
        }
        double X2
        {
            get
            {
                return B + R2 * (Math.Sin(W) - 1);
            }
        }
        double Y2
        {
            get
            {
                return Tg - Math.Tan(W) * (X2 - B + B1);
            }
        }

        /// <summary>
        /// Polyline bulge is the tangent of a quarter of the arc's included angle. Each rounding
        /// turns 90° minus W, so W = atan(0.08) gives tan(21.36°), about 0.391. The value is 0 when
        /// both simple-drawing flags are set, which turns every arc into a straight chord.
        /// </summary>
        double Bulge
        {
            get
            {
                if (Draw_AsSimple && _Draw_Is3dInProgress)
                    return 0;
                return (Math.Tan((90 * Math.PI / 180 - W) / 4));
            }
        }

        public acU( meldaNix.pxStahlbauprofile.acProfileData.acU _cU)
        {
            // _U is assigned before AcProfilInit runs, so the dimension properties are already
            // backed if the base initialisation reads them.
            _U = _cU;

            AcProfilInit(_cU);
        }

        public override List<Entity> GetViewFront(Point3d _base)
        {
            // Bulge i applies to the segment from point i to point i + 1, so both collections must
            // stay in step.
            var _pnts = new Point3dCollection();
            var _bulges = new DoubleCollection();

            _pnts.Add(_base);
            _bulges.Add(0);
            _pnts.Add(_base.Add(new Vector3d(B, 0, 0)));
            _bulges.Add(0);
            // This is the start of the toe rounding. A positive bulge arcs counterclockwise to
            // (X2, Y2), and the next straight segment runs down the slope to (X1, Y1).
            _pnts.Add(_base.Add(new Vector3d(B, Math.Abs(Y2 - (Math.Cos(W)) * R2), 0)));
            _bulges.Add(Bulge);
            _pnts.Add(_base.Add(new Vector3d(X2, Y2, 0)));
            _bulges.Add(0);
            _pnts.Add(_base.Add(new Vector3d(X1, Y1, 0)));
            // A negative bulge means a clockwise arc, which gives the concave root fillet into the
            // web face at x = Ts.
            _bulges.Add(0 - Bulge);
            _pnts.Add(_base.Add(new Vector3d(Ts, Y1 + (Math.Cos(W)) * R1, 0)));
            _bulges.Add(0);
            // The top half mirrors the bottom through y = H - y. The arc signs are reversed in
            // order so the outline keeps its winding.
            _pnts.Add(_base.Add(new Vector3d(Ts, H - (Y1 + (Math.Cos(W)) * R1), 0)));
            _bulges.Add(0 - Bulge);
            _pnts.Add(_base.Add(new Vector3d(X1, H - Y1, 0)));
            _bulges.Add(0);
            _pnts.Add(_base.Add(new Vector3d(X2, H - Y2, 0)));
            _bulges.Add(Bulge);
            _pnts.Add(_base.Add(new Vector3d(B, H - (Math.Abs(Y2 - (Math.Cos(W)) * R2)), 0)));
            _bulges.Add(0);
            _pnts.Add(_base.Add(new Vector3d(B, H, 0)));
            _bulges.Add(0);
            _pnts.Add(_base.Add(new Vector3d(0, H, 0)));
            _bulges.Add(0);
            // The last argument closes the polyline from (0, H) back to _base, which forms the
            // back of the web.
            var _p = AcObjectExtensions._PointCollection.dtCreatePolylineBy(_pnts, _bulges, true);
            return new List<Entity> { _p };
        }

        private List<Entity> GetSideView1(Point3d _base,Vector3d _Richtung, double _length)
        {
            // Height runs along whichever perpendicular GetPerpendicularVector picks, and length
            // runs along _Richtung.
            var _v1 = _Richtung.GetPerpendicularVector().GetNormal().MultiplyBy(H);
            var _v2 = _Richtung.GetNormal().MultiplyBy(_length);

            var _pnts = new Point3dCollection();
            _pnts.Add(_base);
            _pnts.Add(_base.Add(_v2));
            _pnts.Add(_pnts[1].Add(_v1));
            _pnts.Add(_base.Add(_v1));
            var _p = AcObjectExtensions._PointCollection.dtCreatePolylineBy(_pnts, true);
            // These lines mark the flange inner faces at Tg and H - Tg across the full length.
            var _l1 = new Line( _base.Add( _Richtung.GetPerpendicularVector().GetNormal().MultiplyBy(Tg)), _pnts[1].Add(_Richtung.GetPerpendicularVector().GetNormal().MultiplyBy(Tg)));
            var _l2 = new Line(_base.Add(_Richtung.GetPerpendicularVector().GetNormal().MultiplyBy(H - Tg)), _pnts[1].Add(_Richtung.GetPerpendicularVector().GetNormal().MultiplyBy(H - Tg)));
            return new List<Entity> { _p, _l1, _l2 };
        }

        private List<Entity> GetSideView2(Point3d _base, Vector3d _Richtung, double _length)
        {
            var _v1 = _Richtung.GetPerpendicularVector().GetNormal().MultiplyBy(B);
            var _v2 = _Richtung.GetNormal().MultiplyBy(_length);

            var _pnts = new Point3dCollection();
            _pnts.Add(_base);
            _pnts.Add(_base.Add(_v2));
            _pnts.Add(_pnts[1].Add(_v1));
            _pnts.Add(_base.Add(_v1));
            var _p = AcObjectExtensions._PointCollection.dtCreatePolylineBy(_pnts, true);
            // This single line at Ts marks the inner face of the web.
            var _l1 = new Line(_base.Add(_Richtung.GetPerpendicularVector().GetNormal().MultiplyBy(Ts)), _pnts[1].Add(_Richtung.GetPerpendicularVector().GetNormal().MultiplyBy(Ts)));
            return new List<Entity> { _p, _l1 };
        }

        public override List<Entity> GetViewLeft(Point3d _base, Vector3d _Richtung, double _length)
        {
            return GetSideView1(_base, _Richtung, _length);
        }

        public override List<Entity> GetViewRight(Point3d _base, Vector3d _Richtung, double _length)
        {
            return GetSideView1(_base, _Richtung, _length);
        }

        public override List<Entity> GetViewTop(Point3d _base, Vector3d _Richtung, double _length)
        {
            return GetSideView2(_base, _Richtung, _length);
        }

        public override List<Entity> GetViewBottom(Point3d _base, Vector3d _Richtung, double _length)
        {
            return GetSideView2(_base, _Richtung, _length);
        }

        public override List<Entity> DrawAsComplexBauteilByLength(List<object> _params)
        {
            return new List<Entity>();
        }

        /// <summary>
        /// Each translation moves a point of the front outline, as drawn with its base at the
        /// origin, onto the origin. For example, "UR" moves (B, 0), "ML" moves (0, H/2), and "Z"
        /// moves the box centre (B/2, H/2).
        /// </summary>
        public override Dictionary<string, Matrix3d> GetBaseVectors()
        {
            return new Dictionary<string, Matrix3d>()
            {
                {"Z",Matrix3d.Displacement( new Vector3d(0-B/2, 0-H/2, 0))},
                {"UL",Matrix3d.Displacement( new Vector3d(0, 0, 0))},
                {"UR",Matrix3d.Displacement( new Vector3d(0-B,0,0))},
                {"OL",Matrix3d.Displacement( new Vector3d(0,0-H,0))},
                {"OR",Matrix3d.Displacement( new Vector3d(0-B,0-H,0))},
                {"ML",Matrix3d.Displacement( new Vector3d(0,0-H/2,0))},
                {"MR",Matrix3d.Displacement( new Vector3d(0-B,0-H/2,0))}
            };
        }

        public override Dictionary<string, System.Reflection.PropertyInfo> GetOtherOptions()
        {
            return new Dictionary<string, System.Reflection.PropertyInfo>();
        }

        public override Point3d GetCenterPoint()
        {
            // This is the centre of the bounding box, not the area centroid. It matches the "Z"
            // translation.
            return new Point3d( B / 2, H / 2, 0);
        }
    }
}
