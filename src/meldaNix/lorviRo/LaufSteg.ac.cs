/*
 * Builds the 3D solids of an inclined walkway between a base point and an end point: a deck slab,
 * two side stringers trimmed to the slope, and, when the flags allow, a handrail, knee rails and
 * posts on the left and right sides. The constructor copies every dimension from the walkway and
 * railing data objects. DrawAsComplexBauteilByLength stores the height difference in _hoehe, and
 * GetBlockName reads it back, so the drawing call must come first for the name to carry the real
 * height. The railing sides are exposed as properties that GetOtherOptions hands out by reflection
 * under the keys "GL" and "GR".
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using System.Windows.Forms;

//Include for AutoCAD
using Autodesk.AutoCAD;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.BoundaryRepresentation;
using Autodesk.AutoCAD.Colors;

using System.Reflection;
using AcObjectExtensions;

namespace meldaNix.lorviRo
{
    /// <summary>
    /// Walkway component; all geometry is built in a local frame with X across the walkway width,
    /// and the solids are returned unplaced for the caller to position.
    /// </summary>
    class Bühne : acStbProfile
    {
        /// <summary>
        /// Master switch for the railing; the constructor always sets it to true, so in practice
        /// only the left and right flags decide what is drawn.
        /// </summary>
        bool _GeländerSelect;
        /// <summary>
        /// Both sides default to true, so a new instance gets railings on both sides until the
        /// options switch one off.
        /// </summary>
        bool _GeländerLinks = true;
        bool _GeländerRechts = true;
        /// <summary>
        /// Exposed by name through GetOtherOptions, so renaming this property or GeländerRechts
        /// breaks the reflection lookup there.
        /// </summary>
        public bool GeländerLinks
        {
            get { return _GeländerLinks; }
            set { _GeländerLinks = value; }
        }
        public bool GeländerRechts
        {
            get { return _GeländerRechts; }
            set { _GeländerRechts = value; }
        }
        PodestType _PodestCurveType;

        double TreppeBreite = 500;                      // Breite der Treppe
        /// <summary>
        /// Overwritten in DrawAsComplexBauteilByLength with the sloped length of the run, so this
        /// default never reaches the geometry.
        /// </summary>
        double StufenAbstand= 1000;                    // Stufenabstand
        double GeländerHoehe = 1100;                    // Höhe vom Handlauf vom Podest 
        double GeländerPfostenRad = 24;                 // Radius der Pfosten
        /// <summary>
        /// Upper limit for the post spacing; the actual spacing is recomputed in the post loop so
        /// that posts divide the run evenly.
        /// </summary>
        double GeländerPfostenAbstand = 1500;           // Abstand zwischen den Pfosten (bei der Schräge)
        /// <summary>
        /// Number of intermediate knee rails; they split the railing height into Anzahl+1 equal
        /// gaps.
        /// </summary>
        int GeländerKnielauf_Anzahl = 1;                // Anzahl der vertikalen Knielauf-Bereiche (nur Schräge)
        double GeländerHandlauf_Radius = 24;            // Radius des Handlaufs
        double GeländerKnielauf_Radius = 13;            // Radius des Knielaufs
        double PodestWangeHöhe = 200;                   // Höhe der Wange am Laufsteg
        double PodestWangeDicke = 20;                   // Dicke der Wange am Laufsteg
        /// <summary>
        /// Height difference between the base point and the end point, set by the last drawing call
        /// and used in the block name.
        /// </summary>
        double _hoehe;

        public Bühne(lorviRo.Bauteile.DataElements.LaufstegData _td, lorviRo.Bauteile.DataElements.GeländerData _gd)
        {
            // Runs the shared initialisation before any field is filled from the data objects.
            acMain.acMain._myInit();

            TreppeBreite = _td.TreppeBreite;                    //Breite
            PodestWangeHöhe = _td.WangenHöhe;                   //Wangenhöhe
            PodestWangeDicke = _td.WangenDicke;                 //Wangendicke
            // The railing is always enabled here; whether it is drawn per side is left to
            // GeländerLinks and GeländerRechts.
            _GeländerSelect = true;                             //Geländer zeichnen
            GeländerHoehe = _gd.Höhe;                           //Geländerhöhe
            GeländerKnielauf_Anzahl = _gd.Knielauf_Anzahl;      //Knielauf-Anzahl
            GeländerKnielauf_Radius = _gd.Knielauf_Radius;      //Knielauf-Radius
            GeländerHandlauf_Radius = _gd.Handlauf_Radius;      //Handlauf-Radius
            GeländerPfostenRad = _gd.Pfosten_Radius;              //Pfostenradius
            GeländerPfostenAbstand = _gd.Pfosten_MaxAbstand;      //Maximalabstand der Pfosten
        }

        //Abstraktes method für alle complex Bauteile
        public override List<Entity> DrawAsComplexBauteilByLength(List<object> _params)
        {
            #region Eingabe-Parameter
            
            //Base, ggf. in Zukunft --> BoundingBoxPoint
            Point3d _BoundingBoxPoint = (Point3d)_params[2];
            
            //EndPoint
            Point3d _Endpoint3d = (Point3d)_params[3];

            //Transformationsmatrix
            var _TransformMatrix = (Matrix3d)_params[1];
            
            //2d-points
            Point3d _BoundingBoxPoint2d = new Point3d(
                _BoundingBoxPoint.X,
                _BoundingBoxPoint.Y,
                0);
            // The end point is flattened to Z = 0 so that P2PLength measures only the horizontal
            // run, while the height goes separately into _hoehe.
            Point3d _Endpoint2d = new Point3d(
                _Endpoint3d.X,
                _Endpoint3d.Y,
                0);
            
            //Höhe
            _hoehe = _Endpoint3d.Z - _BoundingBoxPoint.Z;
            
            //Länge ohne Höhe
            double P2PLength = _BoundingBoxPoint2d.GetVectorTo(_Endpoint2d).Length;
            //Wenn 0, dann Funktion beenden
            if (P2PLength == 0)
                return new List<Entity>();

            var _matrix = Matrix3d.Identity;

            // Collects every solid produced below; on a zero horizontal run the method has already
            // returned an empty list.
            var _Solid3dList = new List<Entity>();

            //bei 0 als Stufenabstand wird die gesamte Länge verwendet
            StufenAbstand = 0;
            // StufenAbstand was just set to 0, so the else branch runs and the full 3D distance
            // becomes the extrusion length, e.g. a 4000 horizontal run with 3000 rise gives 5000.
            if (StufenAbstand > 0)
                StufenAbstand = Convert.ToInt16(Math.Floor(this._hoehe / StufenAbstand));
            else
                StufenAbstand = _BoundingBoxPoint.GetVectorTo(_Endpoint3d).Length;

            // Local copy of the run length, used for the deck, stringers and rails.
            var _StufenAbstand = StufenAbstand;

            //Rad des Pfostens
            var _PfostenRad = GeländerPfostenRad;
            #endregion
            #region Treppenbelag/Unterbau zeichnen

            // Deck cross-section: a rectangle TreppeBreite wide and one post radius thick, which
            // is extruded along the run.
            var _p0 = new Point3d(0,0,0);
            var _p1 = new Point3d(TreppeBreite, 0,0);
            var _p2 = new Point3d(TreppeBreite, _PfostenRad,0);
            var _p3 = new Point3d(0,_PfostenRad,0);


            var pointcollection = new Autodesk.AutoCAD.Geometry.Point3dCollection(new Point3d [] { _p0, _p1, _p2, _p3 } );

            // The closed polyline is only a profile and is disposed once the solid has been
            // extruded from it; a null extrusion result is simply skipped.
            using (var _pline = pointcollection.dtCreatePolylineBy(true))
            {

                var _sol3d = _pline.dtExtrude(_StufenAbstand);
                
                if (_sol3d != null)
                {
                    _Solid3dList.Add(_sol3d);
                }
            }

            #endregion
            #region Unterbau 
            //Wange : Höhe und Dicke
            double _WangeHöhe = this.PodestWangeHöhe;                    //WangenHöhe

            //Wannge zeichnen
            var _pp0 = new Point3d(0, 0, 0);
            // Stringer cross-section: PodestWangeDicke wide and PodestWangeHöhe high.
            var _pp1 = new Point3d(PodestWangeDicke, 0, 0);
            var _pp2 = new Point3d(PodestWangeDicke, _WangeHöhe, 0);
            var _pp3 = new Point3d(0, _WangeHöhe, 0);

            var _pppointcollection = new Autodesk.AutoCAD.Geometry.Point3dCollection(new Point3d[] { _pp0, _pp1, _pp2, _pp3 });

            using (var _pppline = _pppointcollection.dtCreatePolylineBy(true))
            {
                #region neigung bestimmen

                // Slope angle from rise over horizontal run, e.g. atan(3000 / 4000) ≈ 0.6435 rad
                // (about 36.9°); every rail offset and the post pitch below derive from it.
                var _theta = System.Math.Atan(this._hoehe / P2PLength);

                // Rotation about the X axis by the slope minus 90°, used to tilt the cutting plane
                // and the posts into the incline.
                var _maTr = Matrix3d.Rotation(_theta - (Math.PI / 2), Vector3d.XAxis, new Point3d(0, 0, 0));

                // Shift from the right-hand railing to the left-hand one: the walkway width plus
                // two post radii along X.
                var _maTrGe = Matrix3d.Displacement(new Vector3d(this.TreppeBreite + 2*GeländerPfostenRad,0,0));

                // A plane spanned by X and Z, i.e. with its normal along Y, which becomes the
                // first cutting plane once it is tilted by _maTr.
                var _plane = new Plane(new Point3d(0, 0, 0), Vector3d.XAxis, Vector3d.ZAxis);

                _plane.TransformBy(_maTr);
                #endregion
                #region Treppen-Unterseite

                // Extruded at twice the run length so that there is enough material for both
                // slicing cuts to trim the stringer to the slope.
                var _sol3d = _pppline.dtExtrude(_StufenAbstand*2);

                if (_sol3d != null)
                {
                    // The first cut trims the stringer at the start of the run along the tilted
                    // plane.
                    _sol3d.Slice(_plane);

                    // The second plane swaps its axes, which reverses the normal, so the cut below
                    // keeps the material on the other side.
                    _plane = new Plane(new Point3d(0,0,0), Vector3d.ZAxis, Vector3d.XAxis);
                    _plane.TransformBy(_maTr);

                    // Moves the second cutting plane up by the run length so that it trims the
                    // stringer at the far end.
                    var _disM = Matrix3d.Displacement(new Vector3d(0, 0, _StufenAbstand));
                    _plane.TransformBy(_disM);

                    _sol3d.Slice(_plane);

                    _Solid3dList.Add(_sol3d);

                   // The second stringer is a copy of the first one, shifted by the width minus
                   // one post radius to the opposite edge.
                   var _disM3 = Matrix3d.Displacement(new Vector3d(this.TreppeBreite - GeländerPfostenRad, 0, 0));
                   var _sol3d2 = (Solid3d)_sol3d.Clone();
                   if (_sol3d2 != null)
                   {
                       _sol3d2.TransformBy(_disM3);

                       _Solid3dList.Add(_sol3d2);
                   }

                #endregion

                #region Treppen-Geländer

                if (_GeländerSelect)
                {

                    // The rail, knee-rail and post geometry is built only when at least one side
                    // is enabled.
                    if (_GeländerLinks || _GeländerRechts)
                    {
                        #region Handlauf-Horizontal
                        //Handlauf
                        //Apply Displacement to Rail


                        //Creating Rail-MSXE
                        using (var _MSXE_Rail = new Circle(new Point3d(0 - GeländerPfostenRad, 0, 0), Vector3d.ZAxis, GeländerHandlauf_Radius))
                        {

                            // Offsets the rail perpendicular to the incline by GeländerHoehe, e.g.
                            // θ ≈ 36.9° and 1100 give a shift of (0, 880, 660).
                            var _MSXE_move_Rail = Matrix3d.Displacement(new Vector3d(0, Math.Cos(_theta) * GeländerHoehe, Math.Sin(_theta) * GeländerHoehe));

                            var _MSXE_Geom_Rail = _MSXE_Rail.dtExtrude(_StufenAbstand);
                            if (_MSXE_Geom_Rail != null)
                            {
                                _MSXE_Geom_Rail.TransformBy(_MSXE_move_Rail);
                                // The first extrusion serves the right side; when that side is
                                // off, the solid is disposed instead of being returned.
                                if (_GeländerRechts) _Solid3dList.Add(_MSXE_Geom_Rail); else _MSXE_Geom_Rail.Dispose();

                                //MSXE for left side
                                if (_GeländerLinks)
                                {
                                    //create 2nd MSXE
                                    var _MSXE_Geom_Rail2 = _MSXE_Rail.dtExtrude(_StufenAbstand);
                                    // The left side gets its own extrusion, because the right-side
                                    // solid may already be in the list or disposed.
                                    if (_MSXE_Geom_Rail2 != null)
                                    {
                                        _MSXE_Geom_Rail2.TransformBy(_MSXE_move_Rail);

                                        //left rail
                                        _MSXE_Geom_Rail2.TransformBy(_maTrGe);

                                        _Solid3dList.Add(_MSXE_Geom_Rail2);
                                    }
                                }
                            }
                        }
                        #endregion
                        #region Handlauf - Vertikal
                        //Treppen - Knielauf
                        double _KnielaufAnzahl = this.GeländerKnielauf_Anzahl;
                        double _KnielaufRad = this.GeländerKnielauf_Radius;

                        // Even spacing of the knee rails below the handrail, e.g. a height of 1100
                        // with one knee rail gives 550.
                        var _TreppenabsatzFüllFaktor = (1 * GeländerHoehe) / (_KnielaufAnzahl + 1);

                        // Knee rail c is placed at c times the spacing, so the top one stays one
                        // gap below the handrail.
                        for (var c = 1; c <= _KnielaufAnzahl; c++)
                        {
                            //Knielaufmatrix
                            var _KnielaufMatrix = Matrix3d.Displacement(new Vector3d(0, Math.Cos(_theta) * (_TreppenabsatzFüllFaktor * c), Math.Sin(_theta) * (_TreppenabsatzFüllFaktor * c)));

                            // The circle's centre sits one post radius outside the edge, the same
                            // as the handrail, so both line up over the posts.
                            using (var _MSXE_Knielauf = new Circle(new Point3d(0 - GeländerPfostenRad, 0, 0), Vector3d.ZAxis, _KnielaufRad))
                            {
                                var _MSXE_Geom_Knielauf = _MSXE_Knielauf.dtExtrude(_StufenAbstand);
                                if (_MSXE_Geom_Knielauf != null)
                                {
                                    _MSXE_Geom_Knielauf.TransformBy(_KnielaufMatrix);
                                    if (_GeländerRechts) _Solid3dList.Add(_MSXE_Geom_Knielauf); else _MSXE_Geom_Knielauf.Dispose();

                                    //MSXE
                                    if (_GeländerLinks)
                                    {
                                        var _MSXE_Geom_Knielauf2 = _MSXE_Knielauf.dtExtrude(_StufenAbstand);
                                        if (_MSXE_Geom_Knielauf2 != null)
                                        {
                                            _MSXE_Geom_Knielauf2.TransformBy(_KnielaufMatrix);

                                            _MSXE_Geom_Knielauf2.TransformBy(_maTrGe);

                                            _Solid3dList.Add(_MSXE_Geom_Knielauf2);
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                        #region Pfosten

                        //Pfosten

                        if (Math.Cos(_theta) != 0)
                        {
                            using (var _Cir = new Circle(new Point3d(0 - GeländerPfostenRad, 0 - GeländerPfostenRad, _WangeHöhe / 2), Vector3d.ZAxis, GeländerPfostenRad))
                            {
                                // Length along the slope of the run between the outer post radii,
                                // e.g. (4000 − 48) / 0.8 = 4940.
                                var _abstand = (P2PLength - 2 * GeländerPfostenRad) / Math.Cos(_theta);

                                //max. und min. Anzahl der Pfosten
                                var _max = Convert.ToInt16(Math.Floor(_abstand / GeländerPfostenAbstand)) + 1;

                                // The horizontal step divides the run evenly, e.g. max =
                                // floor(4940 / 1500) + 1 = 4 gives _x = 988, so the actual spacing
                                // never exceeds the maximum.
                                var _x = (P2PLength - 2 * GeländerPfostenRad) / _max;

                                // The rise per step follows from the slope, tan θ · _x, e.g. 0.75
                                // · 988 = 741.
                                var _z = Math.Sin(_theta) * _x / Math.Cos(_theta);

                                // The inclusive bound places max + 1 posts, so both ends of the
                                // run get one, e.g. 5 posts for max = 4.
                                for (int i = 0; i <= _max; i++)
                                {
                                    // Steps each post back along −Y and up along Z, then the tilt
                                    // below rotates the whole post row into the incline.
                                    var _mat = Matrix3d.Displacement(new Vector3d(
                                        0,
                                        0*P2PLength - i * _x,
                                        i * _z));

                                    // The post starts at half the stringer height, so its length
                                    // is reduced by that amount to end at the railing height.
                                    var _sol3d_pfosten = _Cir.dtExtrude(GeländerHoehe - (_WangeHöhe / 2));
                                    if (_sol3d_pfosten != null)
                                    {
                                        //Move to left side
                                        _sol3d_pfosten.TransformBy(_mat);

                                        //Rotate aloing with Block
                                        _sol3d_pfosten.TransformBy(_maTr);

                                        // As with the rails, the first solid belongs to the right
                                        // side and the left side gets a separate extrusion shifted
                                        // by _maTrGe.
                                        if (_GeländerRechts) _Solid3dList.Add(_sol3d_pfosten);
                                        else _sol3d_pfosten.Dispose();

                                        if (_GeländerLinks)
                                        {
                                            var _sol3d_pfosten_2 = _Cir.dtExtrude(GeländerHoehe - (_WangeHöhe / 2));
                                            if (_sol3d_pfosten_2 != null)
                                            {
                                                _sol3d_pfosten_2.TransformBy(_mat);
                                                _sol3d_pfosten_2.TransformBy(_maTr);

                                                _sol3d_pfosten_2.TransformBy(_maTrGe);
                                                _Solid3dList.Add(_sol3d_pfosten_2);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                }
                #endregion
                }
            }

            #endregion
            #region set Layer & return
            // Layer 0, a ByBlock linetype and the ByBlock colour let the block reference decide
            // the final appearance of every solid.
            var _Color = Color.FromColorIndex(ColorMethod.ByBlock, 0);
            foreach (Entity _ent in _Solid3dList)
            {
                _ent.LayerId = meldaNix.ToolMain.mInitialize._db.LayerZero;
                _ent.LinetypeId = meldaNix.ToolMain.mInitialize._db.ByBlockLinetype;
                _ent.Color = _Color;
            }
            return _Solid3dList;
            #endregion
        }

        #region Get-Keys
        /// <summary>
        /// Builds the block key from width, length, height and the railing settings, e.g.
        /// "LAUFSTEG_500.00x5000.00x3000.00_LRx1100x1500x1"; the height is 0 if no drawing call has
        /// run yet.
        /// </summary>
        public override string GetBlockName(double _Length)
        {
            var _Text = "LAUFSTEG";

            _Text += "_" + this.TreppeBreite.ToString("00.00", CultureInfo.InvariantCulture);

            _Text += "x" + _Length.ToString("00.00", CultureInfo.InvariantCulture);

            _Text += "x" + this._hoehe.ToString("00.00", CultureInfo.InvariantCulture);

            // The railing part, an underscore, the side letters, the floored height and spacing
            // and the knee-rail count, is added only when at least one side is enabled.
            _Text += (_GeländerRechts || _GeländerLinks) ? "_" : "";
            _Text += _GeländerLinks ? "L" : "";
            _Text += _GeländerRechts ? "R" : "";
            _Text += (_GeländerRechts || _GeländerLinks) ? "x" + Convert.ToInt32(Math.Floor(this.GeländerHoehe)).ToString() : "";
            _Text += (_GeländerRechts || _GeländerLinks) ? "x" + Convert.ToInt32(Math.Floor(this.GeländerPfostenAbstand)).ToString() : "";
            _Text += (_GeländerRechts || _GeländerLinks) ? "x" + this.GeländerKnielauf_Anzahl.ToString() : "";

            return _Text;
        }

        /// <summary>
        /// No 2D views are produced; each view method returns a new empty list.
        /// </summary>
        public override List<Entity> GetViewFront(Point3d _base)
        {
            var lst_Return = new List<Entity>();
            return lst_Return;
        }
        List<Entity> GetSideView1(Point3d _base, Vector3d _Richtung, double _length)
        {
            var lst_Return = new List<Entity>();
            return lst_Return;
        }

        public override List<Entity> GetViewLeft(Point3d _base, Vector3d _Richtung, double _length)
        {
            var lst_Return = new List<Entity>();
            return lst_Return;
        }

        public override List<Entity> GetViewRight(Point3d _base, Vector3d _Richtung, double _length)
        {
            var lst_Return = new List<Entity>();
            return lst_Return;
        }

        public override List<Entity> GetViewTop(Point3d _base, Vector3d _Richtung, double _length)
        {
            var lst_Return = new List<Entity>();
            return lst_Return;
        }

        public override List<Entity> GetViewBottom(Point3d _base, Vector3d _Richtung, double _length)
        {
            var lst_Return = new List<Entity>();
            return lst_Return;
        }

        /// <summary>
        /// Insertion offsets keyed by alignment: "Z" centres the width, "L" aligns the left edge,
        /// and "R" aligns the right edge; each one also shifts by the post radius in Y.
        /// </summary>
        public override Dictionary<string, Matrix3d> GetBaseVectors()
        {
            return new Dictionary<string, Matrix3d>
            {
                {"Z", Matrix3d.Displacement(new Vector3d(-this.TreppeBreite/2, -this.GeländerPfostenRad, 0))},
                {"L", Matrix3d.Displacement(new Vector3d(0, -GeländerPfostenRad, 0))},
                {"R", Matrix3d.Displacement(new Vector3d(-this.TreppeBreite, -GeländerPfostenRad, 0))},
            };
        }

        /// <summary>
        /// Maps the option keys to the side properties so that the caller can set them by
        /// reflection before drawing.
        /// </summary>
        public override Dictionary<string, PropertyInfo> GetOtherOptions()
        {
            var lst_Return = new Dictionary<string, PropertyInfo>();

            var _properties = typeof(Treppe).GetProperties();

            lst_Return.Add("GL", typeof(Bühne).GetProperty("GeländerLinks"));
            lst_Return.Add("GR", typeof(Bühne).GetProperty("GeländerRechts"));

            return lst_Return;
        }

        /// <summary>
        /// The midpoint of the walkway width at the local origin, matching the "Z" offset in
        /// GetBaseVectors.
        /// </summary>
        public override Point3d GetCenterPoint()
        {
            return new Point3d(this.TreppeBreite/2, 0,0);
        }
        #endregion
    }
}
