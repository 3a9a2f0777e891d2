/*
 * Builds a vertical ladder from AutoCAD 3D solids: two round posts and round rungs, plus a cage of
 * hoops and vertical bars when the ladder is taller than BackBogBeginn. The constructor copies
 * sizes from a LeiterData, then asks for a start point and, with a jig, a direction.
 * DrawAsComplexBauteilByLength builds everything in a local frame, with post 1 at the origin, post
 * 2 on +X and the cage on −Y, and stores the height it was given. GetBlockName reads that stored
 * height, so it only reflects a ladder after the draw call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using meldaNix.lorviRo.Bauteile;
using meldaNix.lorviRo.Bauteile.DataElements;
using meldaNix.ToolMain;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Colors;
using AcObjectExtensions;

namespace meldaNix.lorviRo
{
    /// <summary>
    /// Ladder part on acStbProfile; the field values below are defaults that the constructor
    /// overwrites from LeiterData.
    /// </summary>
    class Leiter : acStbProfile
           
    {
        /// <summary>
        /// Distance along X between the post centres; rungs are extruded exactly this long and the
        /// hoop centre sits at half of it.
        /// </summary>
        private double PfostAbstand = 500;
        /// <summary>
        /// Extra height above the ladder height that posts, hoops and vertical bars reach when a
        /// cage is drawn.
        /// </summary>
        private double PfostHoehe = 1100;
        private double SprossenAbstand = 280;

        private double PfostenRad = 24;
        private double SprossenRad = 13;

        /// <summary>
        /// A cage is drawn only when this height is below the ladder height, and hoops start here.
        /// </summary>
        private double BackBogBeginn = 3000;
        private double BackBogAbstand = 1500;
        private double BackBogRad = 350;

        /// <summary>
        /// Height from the last DrawAsComplexBauteilByLength call; it stays 0 until then.
        /// </summary>
        private double _hoehe;

        private Point3d _fp1;
        /// <summary>
        /// Set by the constructor from the jig position with the inverse of the current UCS
        /// applied.
        /// </summary>
        public Point3d Fusspunkt_1
        {
            get
            {
                return _fp1;
            }
            set
            {
                _fp1 = value;
            }
        }

        private Point3d _fp2;
        /// <summary>
        /// Set by the constructor to the picked point as the prompt returned it, not the
        /// WCS-converted pkt1.
        /// </summary>
        public Point3d Fusspunkt_2
        {
            get
            {
                return _fp2;
            }
            set
            {
                _fp2 = value;
            }
        }
        
        
        /// <summary>
        /// If the first prompt is cancelled or the jig does not end with OK, it returns early and
        /// both Fusspunkt values keep their default.
        /// </summary>
        public Leiter(LeiterData _ld)
        {
            acMain.acMain._myInit();


            this.PfostAbstand = _ld.PfostAbstand;
            this.PfostHoehe = _ld.PfostHoehe;
            this.SprossenAbstand = _ld.SprossenAbstand;

            this.PfostenRad = _ld.PfostenRad;
            this.SprossenRad = _ld.SprossenRad;

            this.BackBogBeginn = _ld.BackBogBeginn;
            this.BackBogAbstand = _ld.BackBogAbstand;
            this.BackBogRad = _ld.BackBogRad;

            //nehme 2 Punkte. Punkt 1 ist auch das Startde des Rückenbügels. Punkt 2 gibt die Richtung an.
            PromptPointOptions ppr1 = new PromptPointOptions("\nLeiter - Startpunkt: ");
            PromptPointResult per1 = mInitialize._ed.GetPoint(ppr1);

            if (per1.Status == PromptStatus.Cancel) return;

            Point3d pkt1 = per1.Value;

            //Übersetze Punkt 1 aus den aktuellen Anwenderkoordinaten ins WCS.
            pkt1 = pkt1.TransformBy(mInitialize._ed.CurrentUserCoordinateSystem);

            // The jig is anchored at the WCS start point, so the dragged direction is taken from
            // there.
            AufstiegAusRichtung_Jigg jgg = new AufstiegAusRichtung_Jigg(pkt1, mInitialize._ed, "\nLeiter - Aufstieg aus Richtung: ");
            PromptResult jres = mInitialize._ed.Drag(jgg);

            if (jres.Status != PromptStatus.OK) return;

            _fp1 = jgg.Position.TransformBy(mInitialize._ed.CurrentUserCoordinateSystem.Inverse());
            _fp2 = per1.Value;

        }

        
        /// <summary>
        /// The height comes from _params[0], which must be a boxed double or the cast throws. The
        /// returned list holds the two foot circles as well as all solids.
        /// </summary>
        public override List<Entity> DrawAsComplexBauteilByLength(List<object> _params)
        {
            _hoehe = (double)_params[0];

            // Only a height of exactly 0 returns early.
            if (_hoehe == 0)
            {
                return new List<Entity>();
            }

            Plane _plane = new Plane(
                                      Autodesk.AutoCAD.Geometry.Point3d.Origin,
                                      Autodesk.AutoCAD.Geometry.Vector3d.XAxis, 
                                      Autodesk.AutoCAD.Geometry.Vector3d.YAxis
                                    );

            List<Entity> all = new List<Entity>();

            //1. Fußpunkt Pfosten
            Autodesk.AutoCAD.DatabaseServices.Circle _pfostenFuss_1 = new Autodesk.AutoCAD.DatabaseServices.Circle(new Point3d(0,0,0), Vector3d.ZAxis, PfostenRad);
            all.Add(_pfostenFuss_1);

            //Fußpunkt Pfosten
            Autodesk.AutoCAD.DatabaseServices.Circle _pfostenFuss_2 = new Autodesk.AutoCAD.DatabaseServices.Circle(new Point3d(PfostAbstand, 0, 0), Vector3d.ZAxis, PfostenRad);
            all.Add(_pfostenFuss_2);

            //Erhöhung für Rückenbügel
            double _erhoehung = 0;
            // With a cage, posts reach PfostHoehe + SprossenRad above the height, e.g. 4000 + 1100
            // + 13 = 5113, one rung radius above the top hoop at 5100.
            if (BackBogBeginn < _hoehe)
            {
                _erhoehung += PfostHoehe + SprossenRad;
            }

            Solid3d _solid_1 = _pfostenFuss_1.dtExtrude(_hoehe + _erhoehung);

            if (_solid_1 != null)
            {
                all.Add(_solid_1);
            }
            else
            {
                _solid_1?.Dispose();
            }

            Solid3d _solid_2 = _pfostenFuss_2.dtExtrude(_hoehe + _erhoehung);

            if (_solid_2 != null)
            {
                all.Add(_solid_2);
            }
            else
            {
                _solid_2?.Dispose();
            }

            //Sprossen - rund
            double _h = _hoehe - SprossenAbstand;
            // Rungs start one SprossenAbstand below the top and stop above 0, e.g. height 1000 and
            // spacing 280 give rungs at 720, 440 and 160.
            while (_h > 0)
            {
                // The circle's normal is X, so extruding by PfostAbstand spans post to post; the
                // profile circle is disposed and only the solid is kept.
                using (Circle _sprosse = new Circle(new Point3d(0, 0, _h), Vector3d.XAxis, SprossenRad))
                {
                    Solid3d _solid_3 = _sprosse.dtExtrude(PfostAbstand);
                    
                    if (_solid_3 != null)
                    {
                        all.Add(_solid_3);
                    }
                    else
                    {
                        _solid_3?.Dispose();
                    }
                }
                                
                _h -= SprossenAbstand;
            }

            _h = BackBogBeginn;


            if (_h < _hoehe)
            {
                    // Hoop centre: half way between the posts and BackBogRad behind them, so the
                    // circle touches y = 0 at x = PfostAbstand/2.
                    Point3d _ptxmitte = new Point3d(PfostAbstand / 2, BackBogRad * -1, 0);

                    double _l = _ptxmitte.DistanceTo(new Point3d(0, 0, 0));
                    double _hx = BackBogRad;

                    // Tangent length from post 1 to the hoop circle; with PfostAbstand 500 and
                    // BackBogRad 350 the centre is (250,−350), _l = √185000 ≈ 430.1 and _br =
                    // √(185000 − 122500) = 250.
                    double _br = Math.Sqrt(Math.Pow(_l, 2) - Math.Pow(_hx, 2));

                    // The angle to the centre minus asin(r/l) picks the outward tangent. In the
                    // example this is about 305.5° − 54.5° ≈ 251°; the other tangent would run
                    // along +X.
                    double _win = new Point3d(0, 0, 0).GetVectorTo(_ptxmitte).AngleOnPlane(_plane) - Math.Asin(_hx / _l);

                    Vector3d _v1 = new Vector3d(_br, 0, 0);

                    // Rotating by 2π − _win mirrors _v1 about X, and negating it gives the tangent
                    // from post 2. In the example pt11 ≈ (−81,−236) and pt22 ≈ (581,−236),
                    // mirrored about x = 250. _v2 needs the unrotated _v1, so it is built before
                    // the next line.
                    Vector3d _v2 = _v1.RotateBy(System.Math.PI*2 - _win, Vector3d.ZAxis).Negate();

                    _v1 = _v1.RotateBy(_win,Vector3d.ZAxis);

                        Point3d pt1 = new Point3d (0,0,0);
                        Point3d pt11 = pt1.Add(_v1);

                        Point3d pt2 = new Point3d (PfostAbstand,0,0);
                        Point3d pt22 = pt2.Add(_v2);

                        // The arc runs counter-clockwise from _wp1 (about 161° in the example) to
                        // _wp2 (about 19°), so it passes round the back of the ladder.
                        double _wp1 = _ptxmitte.GetVectorTo(pt11).AngleOnPlane(_plane);
                        double _wp2 = _ptxmitte.GetVectorTo(pt22).AngleOnPlane(_plane);
                        
                        // The arc, the first circle and _bogen are nested usings and are disposed
                        // after use; only clones of _bogen are returned.
                        using (Arc _arc = new Arc(_ptxmitte,BackBogRad,_wp1,_wp2))

                        //Bögen
                        using (Circle _c1 = new Circle(pt1, _v1, SprossenRad))
                        {   
                            
                            using (Solid3d _bogen = _c1.dtExtrude(_br))
                            {

                                if (_bogen != null)
                                {
                                    
                                    // The sweep profile sits at pt11 normal to the first bar,
                                    // which is tangent to the arc there.
                                    using (Circle _csweep = new Circle(pt11, _v1, SprossenRad))
                                    {
                                        using (Solid3d _ssweep = _csweep.dtExtrudeAlongPath(_arc))
                                        {


                                            if (_ssweep != null)
                                            {
                                                _bogen.BooleanOperation(BooleanOperationType.BoolUnite, _ssweep);
                                            }

                                        }
                                    }

                                    using (Circle _c12 = new Circle(pt2, _v2, SprossenRad))
                                    {
                                        using (Solid3d _solid_12 = _c12.dtExtrude(_br))
                                        {

                                            if (_solid_12 != null)
                                            {
                                                _bogen.BooleanOperation(BooleanOperationType.BoolUnite, _solid_12);
                                            }


                                        }
                                    }

                                    // Hoops go at BackBogBeginn and every BackBogAbstand while
                                    // below height + PfostHoehe, then one is placed exactly at
                                    // that top. Height 4000 gives 3000, 4500 and 5100.
                                    while (_h < _hoehe+PfostHoehe)
                                    {
                                        Solid3d _bogenKopie = (Solid3d)_bogen.Clone();
                                        _bogenKopie.TransformBy(Matrix3d.Displacement(new Vector3d(0, 0, _h)));
                                        
                                        all.Add(_bogenKopie);

                                        _h = _h + BackBogAbstand;

                                    }

                                    Solid3d _bogenAbschluss = (Solid3d)_bogen.Clone();
                                    _bogenAbschluss.TransformBy(Matrix3d.Displacement(new Vector3d(0, 0, _hoehe + PfostHoehe)));
                                    
                                    all.Add(_bogenAbschluss);

                                }
                                else
                                {
                                    _bogen?.Dispose();
                                }



                            }
                        }
                

                //Punkte für die Sprossenabdeckungen

                //Pfosten 1
                
                Point3d ptAuflage1;
                    // Normalising the direction from the centre to this point and scaling it by
                    // BackBogRad puts ptAuflage1 on the hoop between pt11 and the rearmost point;
                    // ptAuflage2 is built the same way from pt22.
                    Point3d pta1_1 = AcObjectExtensions._Point.dtGetMidPointTo(pt11, new Point3d(PfostAbstand/2, BackBogRad*-2, 0));
                    
                    Vector3d val1_1 = _ptxmitte.GetVectorTo(pta1_1);
                    
                    Vector3d val1_2 = val1_1.GetNormal();
                    
                    ptAuflage1 = _ptxmitte.Add(val1_2.MultiplyBy(BackBogRad));
                
                //Pfosten 2
                Point3d ptAuflage2;
                    Point3d pta2_1 = AcObjectExtensions._Point.dtGetMidPointTo(pt22, new Point3d(PfostAbstand / 2, BackBogRad * -2, 0));

                    Vector3d val2_1 = _ptxmitte.GetVectorTo(pta2_1);

                    Vector3d val2_2 = val2_1.GetNormal();

                    ptAuflage2 = _ptxmitte.Add(val2_2.MultiplyBy(BackBogRad));


                // Five vertical bars: ptAuflage1, ptAuflage2, pt11, pt22 and the rearmost point.
                // Each is extruded height + PfostHoehe − BackBogBeginn and lifted by
                // BackBogBeginn, so it spans from the first hoop to the top hoop, e.g. 3000 to
                // 5100.
                using (Circle _c2 = new Circle(ptAuflage1, Vector3d.ZAxis, SprossenRad))
                {
                    Solid3d _s2 = _c2.dtExtrude(_hoehe + PfostHoehe - BackBogBeginn);

                    if (_s2 != null)
                    {
                        _s2.TransformBy(Matrix3d.Displacement(new Vector3d(0, 0, BackBogBeginn)));
                        all.Add(_s2);
                    }
                    else { _s2?.Dispose(); }
                    
                }

                using (Circle _c2 = new Circle(ptAuflage2, Vector3d.ZAxis, SprossenRad))
                {
                    Solid3d _s2 = _c2.dtExtrude(_hoehe + PfostHoehe - BackBogBeginn);

                    if (_s2 != null)
                    {
                        _s2.TransformBy(Matrix3d.Displacement(new Vector3d(0, 0, BackBogBeginn)));
                        all.Add(_s2);
                    }
                    else { _s2?.Dispose(); }

                }

                using (Circle _c2 = new Circle(pt11, Vector3d.ZAxis, SprossenRad))
                {
                    Solid3d _s2 = _c2.dtExtrude(_hoehe + PfostHoehe - BackBogBeginn);

                    if (_s2 != null)
                    {
                        _s2.TransformBy(Matrix3d.Displacement(new Vector3d(0, 0, BackBogBeginn)));
                        all.Add(_s2);
                    }
                    else { _s2?.Dispose(); }

                }
                using (Circle _c2 = new Circle(pt22, Vector3d.ZAxis, SprossenRad))
                {
                    Solid3d _s2 = _c2.dtExtrude(_hoehe + PfostHoehe - BackBogBeginn);

                    if (_s2 != null)
                    {
                        _s2.TransformBy(Matrix3d.Displacement(new Vector3d(0, 0, BackBogBeginn)));
                        all.Add(_s2);
                    }
                    else { _s2?.Dispose(); }

                }

                using (Circle _circle = new Circle(new Point3d(PfostAbstand / 2, BackBogRad * -2, 0), Vector3d.ZAxis, SprossenRad))
                {
                    Solid3d _solidB = _circle.dtExtrude(_hoehe + PfostHoehe - BackBogBeginn);

                    if (_solidB != null)
                    {
                        _solidB.TransformBy(Matrix3d.Displacement(new Vector3d(0, 0, BackBogBeginn)));
                        all.Add(_solidB);
                    }
                    else
                    {
                        _solidB?.Dispose();
                    }

                }
            }

            // Layer 0 with ByBlock linetype and colour lets a block reference built from these
            // entities show its own colour and linetype.
            Color _color = Color.FromColorIndex(ColorMethod.ByBlock, 0);


            foreach (Entity e in all)
            {
                e.LayerId = mInitialize._db.LayerZero;
                e.LinetypeId = mInitialize._db.ByBlockLinetype;
                e.Color = _color;
            }

            return all;
        }
        
        /// <summary>
        /// Like the other view methods below, this returns a new empty list, so no 2D view geometry
        /// is produced.
        /// </summary>
        public override List<Entity> GetViewFront(Point3d _base)
        {
            List<Entity> views = new List<Entity>();

            return views;
        }

        private List<Entity> GetSideView1(Point3d _base, Vector3d _Richtung, double _length)
        {
            List<Entity> views = new List<Entity>();
                        
            return views;
            
        }

        public override List<Entity> GetViewLeft(Point3d _base, Vector3d _Richtung, double _length)
        {
            List<Entity> views = new List<Entity>();

            return views;
        }
        public override List<Entity> GetViewRight(Point3d _base, Vector3d _Richtung, double _length)
        {
            List<Entity> views = new List<Entity>();

            return views;
        }
        public override List<Entity> GetViewTop(Point3d _base, Vector3d _Richtung, double _length)
        {
            List<Entity> views = new List<Entity>();
            
            return views;
        }

        public override List<Entity> GetViewBottom(Point3d _base, Vector3d _Richtung, double _length)
        {
            List<Entity> views = new List<Entity>();

            return views;
        }

        /// <summary>
        /// _Length is ignored; _hoehe from the last draw call is used instead. Example:
        /// LEITERx500.00x4000.00x280.00_1000.00X350.00X1500.00 for a cage from 3000 with radius 350
        /// and spacing 1500.
        /// </summary>
        public override string GetBlockName(double _Length)
        {
            string _name = "LEITER";

            _name = _name + "x" + PfostAbstand.ToString("00.00", CultureInfo.InvariantCulture);
            _name = _name + "x" + _hoehe.ToString("00.00", CultureInfo.InvariantCulture);
            _name = _name + "x" + SprossenAbstand.ToString("00.00", CultureInfo.InvariantCulture);

            // This is the same condition as the cage in the draw method, so the suffix appears
            // exactly when a cage was built.
            if(_hoehe > BackBogBeginn)
            {
                _name = _name + "_" + (_hoehe - BackBogBeginn).ToString("00.00", CultureInfo.InvariantCulture);
                _name = _name + "X" + BackBogRad.ToString("00.00", CultureInfo.InvariantCulture);
                _name = _name + "X" + BackBogAbstand.ToString("00.00", CultureInfo.InvariantCulture);
            }

            return _name;
        }

        
        /// <summary>
        /// Z moves the midpoint between the posts to the origin, L leaves post 1 there and R moves
        /// post 2 there.
        /// </summary>
        public override Dictionary<string, Matrix3d> GetBaseVectors()
        {
            return new Dictionary<string, Matrix3d>()
            {
                {"Z", Matrix3d.Displacement(new Vector3d(-PfostAbstand/2,0,0))},
                {"L", Matrix3d.Displacement(new Vector3d(0,0,0))},
                {"R", Matrix3d.Displacement(new Vector3d(-PfostAbstand,0,0))}
            };

        }
        public override Dictionary<string, System.Reflection.PropertyInfo> GetOtherOptions()
        {
            return new Dictionary<string, System.Reflection.PropertyInfo>();
        }
        /// <summary>
        /// Midpoint between the two post feet in the local frame.
        /// </summary>
        public override Point3d GetCenterPoint()
        {
            return new Point3d(PfostAbstand / 2, 0, 0);
        }
        
    }
}
