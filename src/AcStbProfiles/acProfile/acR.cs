/*
 * Builds AutoCAD drawing entities for a round tube profile from its outer diameter Da and wall
 * thickness S. The front view is two circles, each drawn as a closed polyline of two semicircular
 * arcs. The side views are one rectangle over a given length with two lines for the walls. Because
 * the section is round, all four side views are identical. GetBaseVectors and GetCenterPoint work
 * in the front-view frame, whose origin is the lower-left corner of the Da by Da bounding square.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System.Reflection;
using meldaNix.lorviRo;
using AcObjectExtensions;

namespace AcStbProfiles.acProfile
{
    class acR : acStbProfile
    {
        private meldaNix.pxStahlbauprofile.acProfileData.acR _R;
        double Da { get { return _R.Da; } }
        double S { get { return _R.S; } }

        public acR(meldaNix.pxStahlbauprofile.acProfileData.acR _cR)
        {
            _R = _cR;
            AcProfilInit(_cR);
        }

        /// <summary>
        /// Outer circle: two vertices at the bottom (Da/2, 0) and the top (Da/2, Da) of the square,
        /// centred at (Da/2, Da/2). Example with Da=100 and S=5: outer radius 50 and inner radius
        /// 45, both centred at (50,50).
        /// </summary>
        public override List<Entity> GetViewFront(Point3d _base)
        {
            List<Entity> FrontViews = new List<Entity>();
            Point3dCollection pc_Front = new Point3dCollection();
            DoubleCollection dc_Front = new DoubleCollection();
            pc_Front.Add(_base + new Vector3d(Da / 2, 0, 0));
            // Bulge 1 is the tangent of 180/4 degrees, so each of the two segments is a half
            // circle and together they close into a full circle.
            dc_Front.Add(1);
            pc_Front.Add(_base + new Vector3d(Da / 2, Da, 0));
            dc_Front.Add(1);
            Entity _FrontEntity = _PointCollection.dtCreatePolylineBy(pc_Front, dc_Front, true);

            Point3dCollection pc_FrontInner = new Point3dCollection();
            DoubleCollection dc_FrontInner = new DoubleCollection();
            // Inner circle between (Da/2, S) and (Da/2, Da-S), giving diameter Da-2S on the same
            // centre.
            pc_FrontInner.Add(_base + new Vector3d(Da / 2, S, 0));
            dc_FrontInner.Add(1);
            pc_FrontInner.Add(_base + new Vector3d(Da / 2, Da - S, 0));
            dc_FrontInner.Add(1);
            Entity _FrontInnerEntity = _PointCollection.dtCreatePolylineBy(pc_FrontInner, dc_FrontInner, true);
            FrontViews.Add(_FrontEntity);
            FrontViews.Add(_FrontInnerEntity);
            return FrontViews;
        }

        /// <summary>
        /// Rectangle of _length along _Richtung and Da across it, along the perpendicular AutoCAD
        /// picks for _Richtung. pts[1] is the far end of the base edge.
        /// </summary>
        private List<Entity> GetSideView1(Point3d _base, Vector3d _Richtung, double _length)
        {
            Vector3d vectH = _Richtung.GetPerpendicularVector().GetNormal().MultiplyBy(Da);
            Vector3d vectLength = _Richtung.GetNormal().MultiplyBy(_length);
            Point3dCollection pts = new Point3dCollection();
            pts.Add(_base);
            pts.Add(_base + vectLength);
            pts.Add(pts[1] + vectH);
            pts.Add(_base + vectH);
            Entity _SideViewEntity = _PointCollection.dtCreatePolylineBy(pts, true);
            // Inner wall faces at distances S and Da-S from the base edge, parallel to the length.
            Line _Wand1 = new Line(_base + _Richtung.GetPerpendicularVector().GetNormal().MultiplyBy(S), pts[1] + _Richtung.GetPerpendicularVector().GetNormal().MultiplyBy(S));
            Line _Wand2 = new Line(_base + _Richtung.GetPerpendicularVector().GetNormal().MultiplyBy(Da - S), pts[1] + _Richtung.GetPerpendicularVector().GetNormal().MultiplyBy(Da - S));
            return new List<Entity> { _SideViewEntity, _Wand1, _Wand2 };
        }
        public override List<Entity> GetViewLeft(Point3d _base, Vector3d _Richtung, double _length)
        {            
            return GetSideView1(_base, _Richtung, _length);
        }

        public override List<Entity> GetViewRight(Point3d _base, Vector3d _Richtung, double _length)
        {           
            return GetSideView1(_base, _Richtung, _length);
        }

        /// <summary>
        /// Top and bottom reuse the same side view as left and right, since a round section looks
        /// the same from every side.
        /// </summary>
        public override List<Entity> GetViewTop(Point3d _base, Vector3d _Richtung, double _length)
        {
            return GetSideView1(_base, _Richtung, _length);
        }

        public override List<Entity> GetViewBottom(Point3d _base, Vector3d _Richtung, double _length)
        {
            return GetSideView1(_base, _Richtung, _length);
        }

        /// <summary>
        /// No complex component geometry is produced for this profile; the result is always an
        /// empty list.
        /// </summary>
        public override List<Entity> DrawAsComplexBauteilByLength(List<object> _params)
        {
            return new List<Entity>();
        }

        /// <summary>
        /// Each entry moves a named point of the bounding square to the origin: "Z" its centre, and
        /// "L", "U", "O" and "R" the midpoints of its left, bottom, top and right edges. Example
        /// with Da=100: "O" displaces by (-50,-100,0).
        /// </summary>
        public override Dictionary<string, Matrix3d> GetBaseVectors()
        {
            return new Dictionary<string, Matrix3d>{
                {"Z", Matrix3d.Displacement ( new Vector3d(-Da/2,-Da/2 ,0))},
                {"L", Matrix3d.Displacement ( new Vector3d(0,-Da/2,0))},
                {"U", Matrix3d.Displacement ( new Vector3d(-Da/2,0 ,0))},
                {"O", Matrix3d.Displacement ( new Vector3d(-Da/2,-Da ,0))},
                 {"R", Matrix3d.Displacement ( new Vector3d(-Da,-Da/2 ,0))}
            };
        }

        public override Dictionary<string, PropertyInfo> GetOtherOptions()
        {
            return new Dictionary<string, PropertyInfo>();
        }

        /// <summary>
        /// Centre of both circles, the same point that the "Z" base vector moves to the origin.
        /// </summary>
        public override Point3d GetCenterPoint()
        {
            return new Point3d(Da / 2, Da / 2, 0);
        }
    }
}
