/*
 * Builds AutoCAD drawing entities for an L-shaped steel angle profile from its dimensions: leg
 * heights H and B, thickness Ts, inner fillet radius R1 and edge radius R2. The front view is a
 * single polyline outline of the cross-section, with quarter-circle arcs that can be flattened to
 * straight segments. The four side views are rectangles over a given length, with one extra line
 * where the leg thickness ends. GetBaseVectors and GetCenterPoint express reference positions in
 * the same local frame as the front view, whose origin is the outer corner of the angle.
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
    class acL : acStbProfile
    {
        /// <summary>
        /// Profile data; the dimension properties below read straight through to it, so every view
        /// is computed from its values at call time.
        /// </summary>
        private meldaNix.pxStahlbauprofile.acProfileData.acL _L;
        double H { get { return _L.H; } }
        double B { get { return _L.B; } }
        double Ts { get { return _L.Ts; } }
        double R1 { get { return _L.R1; } }
        double R2 { get { return _L.R2; } }

        /// <summary>
        /// Bulge tan(PI/8) is the polyline bulge for a 90 degree arc, since bulge is the tangent of
        /// a quarter of the included angle. While a simple drawing is being made as part of 3D work
        /// it drops to 0, so every fillet becomes a straight chamfer between the same two points.
        /// </summary>
        double Bulge { get { if (Draw_AsSimple && _Draw_Is3dInProgress) { return 0; } else { return Math.Tan(Math.PI / 8); } } }

        public acL(meldaNix.pxStahlbauprofile.acProfileData.acL _cL)
        {
            // Stored before AcProfilInit runs, so the dimension properties can already be read
            // from that point on.
            _L = _cL;
            AcProfilInit(_cL);
        }

        /// <summary>
        /// Traces the outline counterclockwise from the outer corner at _base, along leg B, up the
        /// thin end, back along the inside and up leg H. Each bulge belongs to the segment that
        /// starts at the vertex it was added with. Example with B=60, Ts=6, R2=3: the points
        /// (60,0), (60,3) and (57,6) give a quarter arc of radius 3 around (57,3).
        /// </summary>
        public override List<Entity> GetViewFront(Point3d _base)
        {
            Point3dCollection pc_Front = new Point3dCollection();
            DoubleCollection dc_Front = new DoubleCollection();
            pc_Front.Add(_base);
            dc_Front.Add(0);
            pc_Front.Add(_base + new Vector3d(B, 0, 0));
            dc_Front.Add(0);
            pc_Front.Add(_base + new Vector3d(B, Ts - R2, 0));
            dc_Front.Add(Bulge);
            pc_Front.Add(_base + new Vector3d(B - R2, Ts, 0));
            dc_Front.Add(0);
            pc_Front.Add(_base + new Vector3d(Ts + R1, Ts, 0));
            // The inner fillet turns the other way, clockwise around centre (Ts+R1, Ts+R1), so its
            // bulge is negative.
            dc_Front.Add(-Bulge);
            pc_Front.Add(_base + new Vector3d(Ts, Ts + R1, 0));
            dc_Front.Add(0);
            pc_Front.Add(_base + new Vector3d(Ts, H - R2, 0));
            // End of leg H: a quarter arc of radius R2 from (Ts, H-R2) to (Ts-R2, H), centred at
            // (Ts-R2, H-R2).
            dc_Front.Add(Bulge);
            pc_Front.Add(_base + new Vector3d(Ts - R2, H, 0));
            dc_Front.Add(0);
            pc_Front.Add(_base + new Vector3d(0, H, 0));
            dc_Front.Add(0);
            Entity _FrontEntity = _PointCollection.dtCreatePolylineBy(pc_Front, dc_Front, true);
            return new List<Entity> { _FrontEntity };
        }

        /// <summary>
        /// Rectangle of _length along _Richtung and H across it, using the perpendicular that
        /// AutoCAD picks for _Richtung. pts[1] is the far end of the base edge and is reused for
        /// the far corners.
        /// </summary>
        private List<Entity> GetSideView1(Point3d _base, Vector3d _Richtung, double _length)
        {
            Vector3d vectH = _Richtung.GetPerpendicularVector().GetNormal().MultiplyBy(H);
            Vector3d vectLength = _Richtung.GetNormal().MultiplyBy(_length);
            Point3dCollection pts = new Point3dCollection();
            pts.Add(_base);
            pts.Add(_base + vectLength);
            pts.Add(pts[1] + vectH);
            pts.Add(_base + vectH);
            Entity _SideViewEntity = _PointCollection.dtCreatePolylineBy(pts, true);
            // Line parallel to the length at distance Ts from the base edge, marking where the leg
            // thickness ends.
            Line _Wand1 = new Line(_base + _Richtung.GetPerpendicularVector().GetNormal().MultiplyBy(Ts), pts[1] + _Richtung.GetPerpendicularVector().GetNormal().MultiplyBy(Ts));
            return new List<Entity> { _SideViewEntity, _Wand1 };
        }

        /// <summary>
        /// Same construction as GetSideView1, but the width across the length is B instead of H.
        /// </summary>
        private List<Entity> GetSideView2(Point3d _base, Vector3d _Richtung, double _length)
        {
            Vector3d vectB = _Richtung.GetPerpendicularVector().GetNormal().MultiplyBy(B);
            Vector3d vectLength = _Richtung.GetNormal().MultiplyBy(_length);
            Point3dCollection pts = new Point3dCollection();
            pts.Add(_base);
            pts.Add(_base + vectLength);
            pts.Add(pts[1] + vectB);
            pts.Add(_base + vectB);
            Entity _SideViewEntity = _PointCollection.dtCreatePolylineBy(pts, true);
            Line _Wand1 = new Line(_base + _Richtung.GetPerpendicularVector().GetNormal().MultiplyBy(Ts), pts[1] + _Richtung.GetPerpendicularVector().GetNormal().MultiplyBy(Ts));
            return new List<Entity> { _SideViewEntity, _Wand1 };
        }

        /// <summary>
        /// Left and right views share GetSideView1, so both show leg H across the length.
        /// </summary>
        public override List<Entity> GetViewLeft(Point3d _base, Vector3d _Richtung, double _length)
        {
            return GetSideView1(_base, _Richtung, _length);
        }

        public override List<Entity> GetViewRight(Point3d _base, Vector3d _Richtung, double _length)
        {
            return GetSideView1(_base, _Richtung, _length);
        }

        /// <summary>
        /// Top and bottom views share GetSideView2, so both show leg B across the length.
        /// </summary>
        public override List<Entity> GetViewTop(Point3d _base, Vector3d _Richtung, double _length)
        {
            return GetSideView2(_base, _Richtung, _length);
        }

        public override List<Entity> GetViewBottom(Point3d _base, Vector3d _Richtung, double _length)
        {
            return GetSideView2(_base, _Richtung, _length);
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
        /// Each entry moves a named reference point of the front-view frame to the origin. Example
        /// with B=60, H=100: "OR" displaces by (-60,-100,0), so the point (B,H) lands on the
        /// origin. "Z" uses the bounding-box middle, the same point GetCenterPoint returns.
        /// </summary>
        public override Dictionary<string, Matrix3d> GetBaseVectors()
        {
            return new Dictionary<string, Matrix3d>{
                {"Z" , Matrix3d.Displacement ( new Vector3d(-B/2, -H/2 ,0))},
                {"UL", Matrix3d.Displacement ( new Vector3d(0, 0 ,0))},
                {"UR", Matrix3d.Displacement ( new Vector3d(-B, 0 ,0))},
                {"OL", Matrix3d.Displacement ( new Vector3d(0, -H ,0))},
                {"OR", Matrix3d.Displacement ( new Vector3d(-B, -H ,0))},
                {"ML", Matrix3d.Displacement ( new Vector3d(0, -H/2, 0))},
                {"MR", Matrix3d.Displacement ( new Vector3d(-B, -H/2, 0))}
            };
        }

        public override Dictionary<string, PropertyInfo> GetOtherOptions()
        {
            return new Dictionary<string, PropertyInfo>();
        }

        /// <summary>
        /// Middle of the B by H bounding box, not of the L-shaped area itself.
        /// </summary>
        public override Point3d GetCenterPoint()
        {
            return new Point3d(B / 2, H / 2, 0);
        }
    }
}
