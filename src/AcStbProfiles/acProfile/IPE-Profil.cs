/*
 * Draws a parallel-flange I-section from the dimension data given to its constructor. The front
 * view is a closed polyline in which the four web-to-flange fillets are quarter-circle bulges. The
 * left/right and top/bottom views are rectangles of the given length, with lines marking the
 * flange or web faces. All dimension getters read through the stored data object. The anchor
 * displacements and the centre point assume the section's bottom-left corner is at the origin.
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
    class acIPE : acStbProfile
    {
        #region private
        /// <summary>
        /// Profile dimensions. This is null until the constructor runs, and every getter below
        /// dereferences it.
        /// </summary>
        private meldaNix.pxStahlbauprofile.acProfileData.acIPE _ipe = null;
        private double H { get { return _ipe.H; } }
        private double B { get { return _ipe.B; } }
        private double Ts { get { return _ipe.Ts; } }
        private double Tg { get { return _ipe.Tg; } }
        /// <summary>
        /// Only R1 of the data is used, as the radius of all four root fillets.
        /// </summary>
        private double R { get { return _ipe.R1; } }
        /// <summary>
        /// Bulge-Abschnitt im Polylienpunkt erzeugen
        /// </summary>
        private double Bulge
        {
            // Bulge is the tangent of a quarter of the included angle, so tan(π/8) gives a 90° arc
            // from the horizontal flange face to the vertical web face. With both flags set it
            // returns 0.0, and each fillet is drawn as a straight chord.
            get
            {
                if (Draw_AsSimple && _Draw_Is3dInProgress)
                    return 0.0;
                else
                    return Math.Tan(Math.PI / 8);
            }
        }
        #endregion

        public acIPE(meldaNix.pxStahlbauprofile.acProfileData.acIPE _cIPE)
        {
            // Assigned before AcProfilInit, so the dimension getters have data from then on.
            _ipe = _cIPE;
            AcProfilInit(_cIPE);
        }
        /// <summary>
        /// Vertices run counter-clockwise from _base at the bottom-left corner, and each bc value
        /// bends the segment leaving the vertex added with it, so pc and bc must stay in step. All
        /// four bulges are negative (clockwise) because the fillets are concave. With B = 100, Ts =
        /// 6 and R = 12, the lower right fillet runs from x = 65 on the flange face to x = 53, y =
        /// Tg + 12 on the web.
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

            pc.Add(_base.Add(new Vector3d(B, Tg, 0)));
            bc.Add(0.0);

            // The fillet starts on the bottom flange's inner face, R beyond the web face.
            pc.Add(_base.Add(new Vector3d(((B + Ts) / 2)+R, Tg, 0))); 
            bc.Add(-Bulge);//bulge #1

            pc.Add(_base.Add(new Vector3d((B + Ts) / 2, Tg+R, 0)));
            bc.Add(0.0);

            pc.Add(_base.Add(new Vector3d((B + Ts) / 2, H - Tg-R, 0)));
            bc.Add(-Bulge); //bulge #2

            // End of the upper right fillet, mirrored from the bottom: its height is H minus the
            // bottom value.
            pc.Add(_base.Add(new Vector3d(((B + Ts) / 2) + R, H - Tg, 0)));
            bc.Add(0.0);

            pc.Add(_base.Add(new Vector3d(B, H-Tg, 0)));
            bc.Add(0.0);

            pc.Add(_base.Add(new Vector3d(B, H, 0)));
            bc.Add(0.0);

            pc.Add(_base.Add(new Vector3d(0, H, 0)));
            bc.Add(0.0);

            pc.Add(_base.Add(new Vector3d(0, H - Tg, 0)));
            bc.Add(0.0);

            // The left half mirrors the right: the web face is at (B − Ts)/2, and the fillet
            // starts R further out.
            pc.Add(_base.Add(new Vector3d(((B - Ts) / 2)-R, H - Tg, 0)));
            bc.Add(-Bulge);//bulge #3

            pc.Add(_base.Add(new Vector3d((B - Ts) / 2, H - Tg - R, 0)));
            bc.Add(0.0);

            pc.Add(_base.Add(new Vector3d((B - Ts) / 2, Tg + R, 0)));
            bc.Add(-Bulge); //bulge #4

            pc.Add(_base.Add(new Vector3d(((B - Ts) / 2) - R, Tg, 0)));
            bc.Add(0.0);

            pc.Add(_base.Add(new Vector3d(0, Tg, 0)));
            bc.Add(0.0);

            Entity _pl = _PointCollection.dtCreatePolylineBy(pc, bc, true);
            _views.Add(_pl);
            return _views;
        }
        /// <summary>
        /// Builds a rectangle _length long by H high, with lines at Tg and H − Tg for the inner
        /// flange faces.
        /// </summary>
        private List<Entity> GetSideView1(Point3d _base, Vector3d _Richtung, double _length)
        {
            Vector3d _r = _Richtung.GetPerpendicularVector().GetNormal().MultiplyBy(H); //Richtung Höhe
            Vector3d _l = _Richtung.GetNormal().MultiplyBy(_length); //Richtung Länge

            Point3dCollection pc = new Point3dCollection();
            pc.Add(_base);
            pc.Add(_base.Add(_l));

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
        /// Same as GetSideView1, but B wide, with lines at the web faces (B − Ts)/2 and (B + Ts)/2.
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
        /// The left and right views share GetSideView1, and the top and bottom views share
        /// GetSideView2.
        /// </summary>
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
            List<Entity> _drawcol = new List<Entity>();


            return _drawcol;
        }

        /// <summary>
        /// Each entry is the translation that brings one point of the section (bottom-left corner
        /// at the origin) onto the origin. For example, "OL" shifts by (0, −H), moving the corner
        /// (0, H) there.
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
        /// Centre of the B × H bounding box; it is the same point the "Z" entry moves to the
        /// origin.
        /// </summary>
        public override Point3d GetCenterPoint()
        {
            return new Point3d(B / 2, H / 2, 0.0);
        }
    }
}
