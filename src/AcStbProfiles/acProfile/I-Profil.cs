/*
 * Draws an I-section whose inner flange faces slope, using the dimension data passed to its
 * constructor. The front view is one closed polyline of the cross-section, with its arcs given as
 * bulges. The side and top views are rectangles of the given length, with lines marking the flange
 * or web faces. Every dimension getter reads through the stored data object. The derived points
 * X1/Y1 and X2/Y2 lie on an inner flange face that is Tg high at a quarter of the width from each
 * edge and slopes with tangent 0.14. The anchor displacements and the centre point assume the
 * section's bottom-left corner sits at the origin.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using AcObjectExtensions;
using meldaNix;
using meldaNix.lorviRo;
using meldaNix.pxStahlbauprofile;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace AcStbProfiles.acProfile
{
    class acI : acStbProfile
    {
        #region private
        /// <summary>
        /// Profile dimensions. This is null until the constructor runs, and every dimension getter
        /// below reads through it, so it must be set before any geometry is built.
        /// </summary>
        private meldaNix.pxStahlbauprofile.acProfileData.acI _i = null;
        private double H { get { return _i.H; } }
        private double B { get { return _i.B; } }
        private double Ts { get { return _i.Ts; } }
        private double Tg { get { return _i.Tg; } }
        private double R2 { get { return _i.R2; } }
        private double R1 { get { return _i.R1; } }
        /// <summary>
        /// Quarter width: the distance from each outer edge at which the sloped inner flange face
        /// is exactly Tg high.
        /// </summary>
        private double B1 { get { return B / 4; } }
        /// <summary>
        /// Angle whose tangent is 0.14, so Math.Tan(W) gives back the slope 0.14 that Y1 and Y2
        /// apply along the inner flange faces.
        /// </summary>
        private double W { get { return Math.Atan(0.14); } }

        /// <summary>
        /// Horizontal distance from the web centre line to where the root fillet of radius R1 meets
        /// the sloped face. For example, Ts = 6 and R1 = 10 give 3 + 10 · (1 − 0.1386) ≈ 11.61.
        /// </summary>
        private double X1 { get { return Ts / 2 + (R1 * (1 - Math.Sin(W))); } }
        /// <summary>
        /// Height of that fillet end point. The face is Tg high at B1 from the edge and rises 0.14
        /// per unit towards the web, so B = 100 and X1 ≈ 11.61 give Tg + 0.14 · (25 − 11.61) ≈ Tg +
        /// 1.87.
        /// </summary>
        private double Y1 { get { return Tg + Math.Tan(W) * (B / 2 - B1 - X1); } }

        /// <summary>
        /// Horizontal distance from the outer flange edge to where the toe radius R2 meets the
        /// sloped face.
        /// </summary>
        private double X2 { get { return R2 * (1 - Math.Sin(W)); } }
        /// <summary>
        /// Height of that point. It lies B1 − X2 nearer the edge than the quarter point, so the
        /// face has dropped by 0.14 per unit below Tg.
        /// </summary>
        private double Y2 { get { return Tg - Math.Tan(W) * (B1 - X2); } }
        /// <summary>
        /// Bulge-Abschnitt im Polylienpunkt erzeugen
        /// </summary>
        private double Bulge
        {
            // A polyline bulge is the tangent of a quarter of the arc's included angle. These arcs
            // turn between a vertical face and a face sloped by W, so each spans π/2 − W. When
            // both flags are set it returns 0.0, which turns every rounded corner into a straight
            // chord.
            get
            {
                if (Draw_AsSimple && _Draw_Is3dInProgress)
                    return 0.0;
                else
                    return Math.Tan((Math.PI / 2 - W) / 4);
            }
        }
        #endregion

        public acI(meldaNix.pxStahlbauprofile.acProfileData.acI _cI)
        {
            // Assigned before AcProfilInit, so the dimension getters have data from then on.
            _i = _cI;
            AcProfilInit(_cI);
        }
        /// <summary>
        /// The outline runs counter-clockwise from _base at the bottom-left corner. Each bc value
        /// bends the segment leaving the vertex added with it, so pc and bc must stay in step.
        /// Positive bulges are the convex toe arcs; negative ones are the concave root fillets. The
        /// top half repeats the bottom heights as H − y, and the left half repeats the right x
        /// values as B − x.
        /// </summary>
        public override List<Entity> GetViewFront(Point3d _base)
        {
            List<Entity> _views = new List<Entity>();
            Point3dCollection pc = new Point3dCollection();
            DoubleCollection bc = new DoubleCollection();

            pc.Add(_base);
            bc.Add(0.0);

            pc.Add(_base.Add(new Vector3d(B, 0, 0)));
            bc.Add(0.0);

            // Where the toe arc meets the vertical edge. Y2 − cos(W)·R2 is taken as a magnitude,
            // and the bulge on this vertex bends the segment to (B − X2, Y2) into the toe arc.
            pc.Add(_base.Add(new Vector3d(B, Math.Abs(Y2 - Math.Cos(W) * R2), 0))); //liegt auf einer Linie mit Hilfspunkt X1,Y1
            bc.Add(Bulge);//bulge #1

            pc.Add(_base.Add(new Vector3d(B - X2, Y2, 0)));
            bc.Add(0.0);

            // The segment from (B − X2, Y2) to here runs straight along the sloped face. The
            // negative bulge then turns clockwise into the root fillet, which ends on the web face
            // at x = (B + Ts)/2.
            pc.Add(_base.Add(new Vector3d((B / 2) + X1, Y1, 0)));
            bc.Add(-Bulge); //bulge #2

            pc.Add(_base.Add(new Vector3d((B + Ts) / 2, Y1 + (Math.Cos(W) * R1), 0)));
            bc.Add(0.0);

            // The same fillet height mirrored onto the top flange as H minus the bottom value.
            pc.Add(_base.Add(new Vector3d((B + Ts) / 2, H - (Y1 + (Math.Cos(W) * R1)), 0)));
            bc.Add(-Bulge);//bulge #3

            pc.Add(_base.Add(new Vector3d((B / 2) + X1, H-Y1, 0)));
            bc.Add(0.0);

            pc.Add(_base.Add(new Vector3d(B - X2, H - Y2, 0)));
            bc.Add(Bulge); //bulge #4
            
            pc.Add(_base.Add(new Vector3d(B,H - Math.Abs(Y2 - Math.Cos(W) * R2), 0)));
            bc.Add(0.0);

            pc.Add(_base.Add(new Vector3d(B, H, 0)));
            bc.Add(0.0);

            pc.Add(_base.Add(new Vector3d(0, H, 0)));
            bc.Add(0.0);

            // Left flange tip, mirrored from the right side: the same heights, at x = 0 instead of
            // B.
            pc.Add(_base.Add(new Vector3d(0, H-Math.Abs(Y2 - Math.Cos(W) * R2), 0)));
            bc.Add(Bulge);//bulge #5

            pc.Add(_base.Add(new Vector3d(X2, H - Y2, 0)));
            bc.Add(0.0);

            pc.Add(_base.Add(new Vector3d((B/2)-X1, H - Y1, 0)));
            bc.Add(-Bulge);//bulge #6

            pc.Add(_base.Add(new Vector3d((B - Ts) / 2, H - (Y1 + (Math.Cos(W) * R1)), 0)));
            bc.Add(0.0);

            pc.Add(_base.Add(new Vector3d((B - Ts) / 2, Y1 + (Math.Cos(W) * R1), 0)));
            bc.Add(-Bulge); //bulge #7

            pc.Add(_base.Add(new Vector3d((B / 2) - X1, Y1, 0)));
            bc.Add(0.0);

            pc.Add(_base.Add(new Vector3d(X2, Y2, 0)));
            bc.Add(Bulge);//bulge #8

            pc.Add(_base.Add(new Vector3d(0, Math.Abs(Y2 - Math.Cos(W) * R2), 0)));
            bc.Add(0.0);

            Entity _pl = _PointCollection.dtCreatePolylineBy(pc, bc, true);
            _views.Add(_pl);
            return _views;
        }
        /// <summary>
        /// Builds a rectangle _length long along _Richtung and H high along a unit vector
        /// perpendicular to it. Two lines at Tg and H − Tg run its full length to mark the inner
        /// flange faces.
        /// </summary>
        private List<Entity> GetSideView1(Point3d _base, Vector3d _Richtung, double _length)
        {
            Vector3d _r = _Richtung.GetPerpendicularVector().GetNormal().MultiplyBy(H); //Richtung Höhe
            Vector3d _l = _Richtung.GetNormal().MultiplyBy(_length); //Richtung Länge

            Point3dCollection pc = new Point3dCollection();
            pc.Add(_base);
            pc.Add(_base.Add(_l));

            // pc[1] is the far end on the base line, so pc[2] is its upper corner and pc[3] lies
            // above _base.
            pc.Add(pc[1].Add(_r));
            pc.Add(_base.Add(_r));

            Entity _pl = _PointCollection.dtCreatePolylineBy(pc, true);
            Line _lu = new Line(_base.Add(_Richtung.GetPerpendicularVector().GetNormal().MultiplyBy(Tg)),
                                pc[1].Add(_Richtung.GetPerpendicularVector().GetNormal().MultiplyBy(Tg)));
            Line _lo = new Line(_base.Add(_Richtung.GetPerpendicularVector().GetNormal().MultiplyBy(H - Tg)),
                                pc[1].Add(_Richtung.GetPerpendicularVector().GetNormal().MultiplyBy(H - Tg)));

            return new List<Entity>() { _pl,_lu,_lo };
        }
        /// <summary>
        /// Same rectangle, but B wide, with lines at (B − Ts)/2 and (B + Ts)/2 marking the web
        /// faces.
        /// </summary>
        private List<Entity> GetSideView2(Point3d _base, Vector3d _Richtung, double _length)
        {
            //erstmal die gleiche Ansichts
            Vector3d _r = _Richtung.GetPerpendicularVector().GetNormal().MultiplyBy(B); //Richtung Höhe
            Vector3d _l = _Richtung.GetNormal().MultiplyBy(_length); //Richtung Länge

            Point3dCollection pc = new Point3dCollection();
            pc.Add(_base);
            pc.Add(_base.Add(_l));

            pc.Add(pc[1].Add(_r));
            pc.Add(_base.Add(_r));

            Entity _pl = _PointCollection.dtCreatePolylineBy(pc, true);

            //die ansichten sind verschoben!
            Line _lu = new Line(_base.Add(_Richtung.GetPerpendicularVector().GetNormal().MultiplyBy((B-Ts)/2)),
                                pc[1].Add(_Richtung.GetPerpendicularVector().GetNormal().MultiplyBy((B-Ts)/2)));
            Line _lo = new Line(_base.Add(_Richtung.GetPerpendicularVector().GetNormal().MultiplyBy((B+Ts) / 2)),
                                pc[1].Add(_Richtung.GetPerpendicularVector().GetNormal().MultiplyBy((B + Ts) / 2)));

            return new List<Entity>() { _pl, _lu, _lo };
        }

        /// <summary>
        /// The left and right views show the same outline, so both call GetSideView1.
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
        /// The top and bottom views share GetSideView2 in the same way.
        /// </summary>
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
            List<Entity> _drawcol = new List<Entity>(); 


            return _drawcol;
        }

        /// <summary>
        /// Each entry translates the section, as drawn by GetViewFront with _base at the origin, so
        /// that one point lands on the origin. For example, "UR" shifts by (−B, 0), moving the
        /// corner (B, 0) there, and "Z" moves the centre (B/2, H/2).
        /// </summary>
        public override System.Collections.Generic.Dictionary<string, Matrix3d> GetBaseVectors()
        {
            return new System.Collections.Generic.Dictionary<string, Matrix3d>()
            {
                {"Z",Matrix3d.Displacement(new Vector3d(-B / 2, -H / 2, 0))}, //fuer die Rotation/Move normal
                {"UL",Matrix3d.Displacement(new Vector3d(0, 0, 0))}, //fuer die Rotation/Move normal
                {"UR",Matrix3d.Displacement(new Vector3d(-B, 0, 0))}, //fuer die Rotation/Move normal
                {"OL",Matrix3d.Displacement(new Vector3d(0, -H, 0))}, //fuer die Rotation/Move normal
                {"OR",Matrix3d.Displacement(new Vector3d(-B, -H, 0))}, //fuer die Rotation/Move normal
                {"ML",Matrix3d.Displacement(new Vector3d(0, -H / 2, 0))}, //fuer die Rotation/Move normal
                {"MR",Matrix3d.Displacement(new Vector3d(-B, -H / 2, 0))} //fuer die Rotation/Move normal
            };
        }
        public override System.Collections.Generic.Dictionary<string, PropertyInfo> GetOtherOptions()
        {
            //Optionen im acDrawForm
            return new System.Collections.Generic.Dictionary<string, PropertyInfo>()
            {
            };
        }

        /// <summary>
        /// Centre of the B × H bounding box in the same coordinates; it is the point the "Z" entry
        /// moves to the origin.
        /// </summary>
        public override Point3d GetCenterPoint()
        {
            return new Point3d(B / 2, H / 2, 0.0);
        }
    }
}
