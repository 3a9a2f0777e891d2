/*
 * Builds a straight staircase as a list of 3D solids for its acStbProfile base: two sloped
 * stringers, treads between them, and optionally handrails, knee rails and posts on either side.
 * The constructor copies stair and railing sizes from two data objects, then asks the user for a
 * start point and, through a drag jig, a direction, and stores both as foot points.
 * DrawAsComplexBauteilByLength takes the total height from its parameter list and derives the
 * slope from the rise per tread and the net going. It builds every solid around the origin and
 * records the height and tread count in fields. GetBlockName reads those fields, so it gives full
 * values only after a draw call. The side flags are exposed through GetOtherOptions and must be
 * set before drawing to have any effect.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

#region Namespaces
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.EditorInput;
using meldaNix.ToolMain;
#endregion

namespace meldaNix.lorviRo
{
    /// <summary>
    /// Stair generator implementing the acStbProfile overrides below for geometry, block naming,
    /// insertion offsets and extra options.
    /// </summary>
    internal class Treppe : acStbProfile
    {
        #region Treppe - Variablen

        /// <summary>
        /// The constructor overwrites every dimension field below from TreppeData or GeländerData,
        /// so these initial values have no effect once it runs.
        /// </summary>
        private double TreppeBreite = 500;
        private double WangeHöhe = 200;
        /// <summary>
        /// Stringer thickness along X: the stringer profile spans x 0..WangeStärke, so each
        /// stringer sits just outside the tread width.
        /// </summary>
        private double WangeStärke = 20; // halbe Stärke
        private double StufenAbstand = 280;
        private double StufeHöhe = 13;
        private double StufeTiefe = 250;
        private double StufeÜberstand = 50;
        /// <summary>
        /// Master switch for all railing geometry; the constructor sets it to true, after which
        /// only the two side flags decide which railings are built.
        /// </summary>
        private bool _GeländerSelect = false;
        private double GeländerHoehe = 1100;
        private double GeländerPfostenRad = 24;
        /// <summary>
        /// Largest allowed post spacing along the slope; the post count is chosen so that no gap
        /// exceeds it.
        /// </summary>
        private double GeländerPfostenAbstand = 1500;
        /// <summary>
        /// Number of knee rails spaced evenly below the handrail; 0 skips the knee-rail loop.
        /// </summary>
        private int GeländerKnielauf_Anzahl = 1;
        private double GeländerHandlauf_Radius = 24;
        private double GeländerKnielauf_Radius = 13;
        
        /// <summary>
        /// Foot points set by the constructor's prompts; they stay at the origin if the user
        /// cancels.
        /// </summary>
        private Point3d _fp1;
        private Point3d _fp2;
        
        /// <summary>
        /// Total height from the last DrawAsComplexBauteilByLength call; it is 0 until then and is
        /// read again by GetBlockName.
        /// </summary>
        private double _hoehe;

        /// <summary>
        /// Tread count from the last draw call, appended to the block name.
        /// </summary>
        private int StufenAnzahl;

        /// <summary>
        /// Rechts controls the railing on the x ≤ 0 side; Links controls the copy shifted past the
        /// far stringer. Both default to true.
        /// </summary>
        private bool _GeländerLinks = true;
        private bool _GeländerRechts = true;
        #endregion

        #region Treppen - Eigenschaften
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

        public Point3d Fusspunkt_1 
        {
            get { return _fp1; }
            set { _fp1 = value; }
        }

        public Point3d Fusspunkt_2
        {
            get { return _fp2; }
            set { _fp2 = value; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Copies the dimensions and then runs two prompts. A cancel at the first prompt, or any
        /// non-OK result from the drag, returns early and leaves the foot points at the origin, but
        /// the object is still constructed.
        /// </summary>
        public Treppe(Bauteile.DataElements.TreppeData _td, Bauteile.DataElements.GeländerData _gd) : base()
        {
            // initialisiere AutoCAD - Variablen
            acMain.acMain._myInit();

            // Lese Bauteiel Variablen
            TreppeBreite = _td.TreppeBreite;
            StufenAbstand = _td.StufenAbstand;
            StufeTiefe = _td.StufeTiefe;
            StufeÜberstand = _td.StufeÜberstand;
            StufeHöhe = _td.StufeHöhe;
            WangeHöhe = _td.WangenHöhe;
            WangeStärke = _td.WangenDicke;

            // Lese auch Geländervariablen, auch wenn später nicht benutzt
            _GeländerSelect = true;
            GeländerHoehe = _gd.Höhe;
            GeländerKnielauf_Anzahl = _gd.Knielauf_Anzahl;
            GeländerKnielauf_Radius = _gd.Knielauf_Radius;
            GeländerHandlauf_Radius = _gd.Handlauf_Radius;
            GeländerPfostenRad = _gd.Pfosten_Radius;
            GeländerPfostenAbstand = _gd.Pfosten_MaxAbstand;

            // Frage Normalen-Richtung ab
            PromptPointOptions Prompt = new PromptPointOptions("\nTreppe - Startpunkt: ");

            // GetPoint reports the picked point in UCS coordinates; only a Cancel status ends
            // construction here.
            PromptPointResult Result = mInitialize._ed.GetPoint(Prompt);
            if (Result.Status == PromptStatus.Cancel) { return; }               // FRAGE 1: Wurde Vorgang abgebrochen ?
            
            Point3d RichtungsPoint = Result.Value;       // Erfolgreiche Punkteingabe, wird aktuell ausgewählter Punkt-Editor-Input
            // The point is converted to WCS with the current UCS matrix before it seeds the jig as
            // the base of the direction drag.
            RichtungsPoint = RichtungsPoint.TransformBy(mInitialize._ed.CurrentUserCoordinateSystem);


            Bauteile.AufstiegAusRichtung_Jigg nJig = new Bauteile.AufstiegAusRichtung_Jigg(RichtungsPoint, mInitialize._ed, "\nTreppe - Aufstieg aus Richtung: ");
            // Drag runs the jig until the user picks or cancels, and the jig's Position then holds
            // the chosen direction point.
            PromptResult DirectionResult = mInitialize._ed.Drag(nJig);

            if (DirectionResult.Status != PromptStatus.OK) { return; }  // FRAGE 2: Wurde Eingabe abgebrochen ?

            // _fp1 is the dragged position taken through the inverse UCS matrix, and _fp2 is the
            // start point exactly as GetPoint returned it, in UCS.
            _fp1 = nJig.Position.TransformBy(mInitialize._ed.CurrentUserCoordinateSystem.Inverse());
            _fp2 = Result.Value;      // Erfolgreiche Punkteingabe, wird aktuell ausgewählter Punkt-Editor-Input
            
        }
        #endregion

        #region Abstrakte Methoden der Basisklasse
        /// <summary>
        /// Builds the stair for the height in _params[0], which must be a boxed double or the cast
        /// throws. The treads span x 0..TreppeBreite and the run lies along +Y, with the top tread
        /// at y=0 and the foot near y equal to the total run; z is the height above the floor.
        /// Parts are appended in this order: stringers, rails, posts, treads. All of them get layer
        /// 0 and ByBlock style before they are returned.
        /// </summary>
        public override List<Entity> DrawAsComplexBauteilByLength(List<object> _params)
        {
            _hoehe = (double)_params[0];

            // Stair slope is the rise per tread over the net going (tread depth minus nosing).
            // Example: 280 / (250 − 50) = 1.4, so angle = atan 1.4 ≈ 0.95 rad, about 54.5°. A net
            // going of 0 gives an infinite ratio and atan returns π/2.
            double angle = Math.Atan(StufenAbstand / (StufeTiefe - StufeÜberstand));
            
            // Anzahl Stufen ausrechnen
            int numStufen = Convert.ToInt16(Math.Floor(_hoehe / StufenAbstand)) + 1;
            // Total horizontal run is the unrounded number of rises times the net going: 2800 /
            // 280 × 200 = 2000. As faktor, it is the Y offset where the stringers, rails and first
            // post start.
            double StufenGesamtTiefe = _hoehe / StufenAbstand * (StufeTiefe - StufeÜberstand);
            double faktor = StufenGesamtTiefe;

            // normiert_Richtungsvektor = Normale k.P2P1 -> Vetor zwichen beiden Punkten
            Vector3d normiert_Richtungsvektor = _fp1.GetVectorTo(_fp2);
            normiert_Richtungsvektor = normiert_Richtungsvektor.GetNormal();      // Normieren auf Länge 1

            // Fußpukt der Treppe definieren
            Point3d fp = _fp1;
            fp.Add(normiert_Richtungsvektor.MultiplyBy(faktor));

            double absulute_HöheStufen = _hoehe / numStufen;
            double absulute_LängeStufen = StufeTiefe - StufeÜberstand;
           
            // Plane zum Schneiden der Wangen erzeugen
            Plane newPane = new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);

            // Liste aller Einzelteile, die dann alle vereinigt werden
            List<Entity> complexBauteil = new List<Entity>();

            // Feste Variablen berechnen
            double länge = Math.Sqrt(Math.Pow(_hoehe, 2) + Math.Pow(faktor, 2));
            // Negative stringer depth, e.g. −200; half of it (−100) sets the post positions and
            // heights below. länge above is the sloped length, √(2800² + 2000²) ≈ 3441, which is
            // the extrusion length for the rails and, plus 1000, for the stringers.
            double WangenTiefe_absolute = 0 - WangeHöhe;
           
            // Wangen
            // Punkteliste zum Ausrichten an Ursprung
            Point3dCollection WangenPointCollection = new Point3dCollection();

            // Stringer cross-section: x from 0 to WangeStärke and y from 0 down to −WangeHöhe, 20
            // × 200 with the default sizes.
            Point3d WangenPunkt1 = new Point3d(0, 0, -1000); // Allgemeine Absenkung
            Point3d WangenPunkt2 = new Point3d(WangeStärke, 0, 0);
            Point3d WangenPunkt3 = new Point3d(WangeStärke, WangenTiefe_absolute, 0);
            Point3d WangenPunkt4 = new Point3d(0, WangenTiefe_absolute, 0);
            
            WangenPointCollection.Add(WangenPunkt1);
            WangenPointCollection.Add(WangenPunkt2);
            WangenPointCollection.Add(WangenPunkt3);
            WangenPointCollection.Add(WangenPunkt4);
            
            // Rotating about X by π/2 − angle turns the +Z axis into (0, −cos angle, sin angle). A
            // solid extruded along Z therefore rises at the stair angle while running toward −Y,
            // from the foot at y=faktor up toward y=0.
            Matrix3d WangeMatrix = Matrix3d.Rotation(Math.PI / 2 - angle, Vector3d.XAxis, new Point3d(0, 0, 0));
            // The −WangeStärke in X puts the near stringer at x −20..0, just outside the treads;
            // faktor in Y moves it to the foot of the run.
            Matrix3d _moveW1 = Matrix3d.Displacement(new Vector3d(-1 * WangeStärke, faktor, 0));
            // Used with _moveGW2 (+WangeStärke) for the far stringer: it moves x from −20..0 to
            // 500..520, the other side of a 500 tread width.
            Matrix3d _moveW2 = Matrix3d.Displacement(new Vector3d(TreppeBreite + 0*WangeStärke, 0, 0));        // 2x Stufen !!!
            // Mirrors a near-side railing part to the far side by adding TreppeBreite +
            // 2·PfostenRad + 2·WangeStärke. A rail at x = −24 − 20 = −44 lands at 544, so both
            // rails sit 44 outside the tread edges at 0 and 500.
            Matrix3d _moveGW1 = Matrix3d.Displacement(new Vector3d(TreppeBreite + 2 * GeländerPfostenRad + 2 * WangeStärke, 0, 0));        // 2x Stufen !!!
            Matrix3d _moveGW2 = Matrix3d.Displacement(new Vector3d(1 * WangeStärke, 0, 0));
            
            // Trennflächen definieren
            Plane cutPlaneUnten = new Plane(new Point3d(0,0,0), Vector3d.ZAxis, Vector3d.XAxis);

            // Polyline als Umrandung
            using (Polyline WangenPoly = AcObjectExtensions._PointCollection.dtCreatePolylineBy(WangenPointCollection, true))
            {
                // The extrusion is 1000 longer than the sloped length, so with the first corner
                // dropped to z=−1000 the solid overshoots at both ends. The two slices below trim
                // it at z=0 (newPane, spanned by X and Y) and at y=0 (cutPlaneUnten, spanned by Z
                // and X).
                Solid3d WangenPolyRahmen = AcObjectExtensions._Polyline.dtExtrude(WangenPoly, länge + 1000);
                // If the extrusion returns null, this stringer is left out while the rest of the
                // stair is still built.
                if (WangenPolyRahmen == null) { WangenPolyRahmen?.Dispose(); } else
                {
                 
                    // Alles
                    WangenPolyRahmen.TransformBy(WangeMatrix);

                    WangenPolyRahmen.TransformBy(_moveW1);

                    // Schneider
                    WangenPolyRahmen.Slice(newPane);

                    // Unterkante
                    WangenPolyRahmen.Slice(cutPlaneUnten);

                    // Add Wangen:
                    complexBauteil.Add(WangenPolyRahmen);
                }

                // Gegenseite
                Solid3d WangenPolyRahmen2 = AcObjectExtensions._Polyline.dtExtrude(WangenPoly, länge + 1000);

                // The far stringer comes from the same profile with the same rotation and foot
                // move, is shifted across by _moveW2 and _moveGW2, and then gets the same two
                // cuts.
                if (WangenPolyRahmen2 == null) { WangenPolyRahmen2?.Dispose(); } else
                {
                    // Alles
                    WangenPolyRahmen2.TransformBy(WangeMatrix);

                    WangenPolyRahmen2.TransformBy(_moveW1);
                    WangenPolyRahmen2.TransformBy(_moveW2);
                    WangenPolyRahmen2.TransformBy(_moveGW2);

                    // Schneider
                    WangenPolyRahmen2.Slice(newPane);

                    // Unterkante
                    WangenPolyRahmen2.Slice(cutPlaneUnten);

                    // Add Wangen:
                    complexBauteil.Add(WangenPolyRahmen2);
                }
            }

            #region Geländerpfosten
            // Railing parts are built only inside this block, and after construction the side
            // flags decide which of them appear.
            if (_GeländerSelect == true)
            {
                if (_GeländerLinks || _GeländerRechts)
                {
                    // Geländerhandlauf
                    using (Circle circleGH = new Circle(new Point3d(0 - GeländerPfostenRad, 0, 0), Vector3d.ZAxis, GeländerHandlauf_Radius))
                    {
                        // Geländerhandlauf - Moves
                        Matrix3d _movegh = Matrix3d.Displacement(new Vector3d(0, 0, GeländerHoehe));

                        // Solid
                        Solid3d HandlaufGH = AcObjectExtensions._Circle.dtExtrude(circleGH, länge);

                        // The handrail is a circle of Handlauf_Radius centred at x = −PfostenRad,
                        // extruded to the sloped length. It is tilted and moved like the stringer
                        // and raised by GeländerHoehe, so it runs parallel to the stringer at rail
                        // height. The near-side solid is built even when only the far side is
                        // wanted, and is then disposed.
                        if (HandlaufGH == null) { HandlaufGH?.Dispose(); } else
                        {
                            // Move
                            HandlaufGH.TransformBy(WangeMatrix);
                            HandlaufGH.TransformBy(_moveW1);
                            HandlaufGH.TransformBy(_movegh);


                            // Add Solid
                            if (_GeländerRechts)
                            {
                                complexBauteil.Add(HandlaufGH);
                            } else
                            {
                                HandlaufGH.Dispose();
                            }
                        }

                        // The far-side handrail is a new extrusion of the same circle with the
                        // same moves plus _moveGW1.
                        if (_GeländerLinks)
                        {
                            Solid3d HandlaufGH2 = AcObjectExtensions._Circle.dtExtrude(circleGH, länge);

                            if (HandlaufGH2 == null) { HandlaufGH2?.Dispose(); } else
                            {
                                // Move
                                HandlaufGH2.TransformBy(WangeMatrix);
                                HandlaufGH2.TransformBy(_moveW1);
                                HandlaufGH2.TransformBy(_movegh);

                                HandlaufGH2.TransformBy(_moveGW1);
                                // Add Solid
                                complexBauteil.Add(HandlaufGH2);
                            }
                        }
                    }
                        

                    // Geländerkniaelauf
                    double KnielaufAbstand_absolute = 1*GeländerHoehe / (GeländerKnielauf_Anzahl + 1);

                    // Knee rails sit at equal spacing of GeländerHoehe / (Anzahl + 1). With a
                    // height of 1100, one rail sits at 550; two rails sit at about 366.7 and
                    // 733.3. Each is built like the handrail from a circle of Knielauf_Radius.
                    for (int i = 1; i <= GeländerKnielauf_Anzahl; i++)
                    {
                        using (Circle circleGH = new Circle(new Point3d(0 - GeländerPfostenRad, 0, 0), Vector3d.ZAxis, GeländerKnielauf_Radius))
                        {
                            // Geländerhandlauf - Moves
                            Matrix3d _movegh = Matrix3d.Displacement(new Vector3d(0, 0, KnielaufAbstand_absolute * i));

                            // Solid
                            Solid3d HandlaufGH = AcObjectExtensions._Circle.dtExtrude(circleGH, länge);

                            if (HandlaufGH == null) { HandlaufGH?.Dispose(); } else
                            {
                                // Move
                                HandlaufGH.TransformBy(WangeMatrix);
                                HandlaufGH.TransformBy(_moveW1);
                                HandlaufGH.TransformBy(_movegh);

                                // Add Solid
                                if (_GeländerRechts)
                                {
                                    complexBauteil.Add(HandlaufGH);
                                } else
                                {
                                    HandlaufGH.Dispose();
                                }
                            }

                            // Geländerhandlauf - Moves
                            if (_GeländerLinks)
                            {
                                Solid3d HandlaufGH2 = AcObjectExtensions._Circle.dtExtrude(circleGH, länge);

                                if (HandlaufGH2 == null) { HandlaufGH2?.Dispose(); } else
                                {
                                    // Move
                                    HandlaufGH2.TransformBy(WangeMatrix);
                                    HandlaufGH2.TransformBy(_moveW1);
                                    HandlaufGH2.TransformBy(_movegh);
                                    HandlaufGH2.TransformBy(_moveGW1);

                                    // Add Solid
                                    complexBauteil.Add(HandlaufGH2);

                                }
                            }
                        }


                    }
                        
                        // Schiefe Pfosten
                        if (angle != 0)
                        {
                            // Berechnen: Verschiebung in "X"-Richtung um die "schiefe" für Handlauf und Knielauf zu kompensieren!
                            double VerschiebungX = Math.Cos(angle) * (WangenTiefe_absolute / 2) / Math.Sin(angle);


                            // VerschiebungX is applied in Y and equals (−WangeHöhe / 2) /
                            // tan(angle), the horizontal distance along the slope for a rise of
                            // half the stringer depth: −100 / 1.4 ≈ −71.4. The first post
                            // therefore stands at x = −44, y ≈ 2000 − 71.4 = 1928.6.
                            Point3d centerOfHandlaufBase = new Point3d(0 - GeländerPfostenRad - WangeStärke, faktor + VerschiebungX, 0);
                            using (Circle circleGH = new Circle(centerOfHandlaufBase, Vector3d.ZAxis, GeländerPfostenRad))
                            {
                                // Extrudieren bis auf ca. Geländerhöhe .... soeben Schnittbereich!
                                using (Solid3d HandlaufGH = AcObjectExtensions._Circle.dtExtrude(circleGH, GeländerHoehe + (WangenTiefe_absolute / -2)))
                                {

                                    // Each post is extruded GeländerHoehe plus half the stringer
                                    // depth, 1100 + 100 = 1200 high from z=0. Only clones go into
                                    // the list, because the using block disposes the extruded
                                    // solid when it ends.
                                    if (HandlaufGH == null) { HandlaufGH?.Dispose(); } else
                                    {

                                        // Add Solid (damit immer 2 x bei 2x Treppen)
                                        if (_GeländerRechts)
                                        {
                                            complexBauteil.Add((Solid3d)HandlaufGH.Clone());
                                        }
                                        else
                                        {
                                            HandlaufGH.Dispose();
                                        }
                                        
                                        // 2x Stufen
                                        if (_GeländerLinks)
                                        {
                                            using (Solid3d HandlaufGH2 = AcObjectExtensions._Circle.dtExtrude(circleGH, GeländerHoehe + (WangenTiefe_absolute / -2)))
                                            {

                                                if (HandlaufGH2 == null) { HandlaufGH2?.Dispose(); } else
                                                {


                                                    // The far-side post is a separate extrusion moved by
                                                    // _moveGW1 to x = 544.
                                                    HandlaufGH2.TransformBy(_moveGW1);

                                                    // Add Solid
                                                    complexBauteil.Add((Solid3d)HandlaufGH2.Clone());
                                                }
                                            }

                                        }

                                        
                                    }
                                }
                            }

                            // Guards the divisions by cos(angle) below; cos(angle) is 0 only at a
                            // right angle.
                            if (Math.Cos(angle) != 0)
                            {
                            // Erstesmal Verschiebung diese Axe nach unten (Berechnung) minus radius
                            double newRad = Math.Sin(angle) * GeländerPfostenRad / Math.Cos(angle);

                            // newRad = tan(angle) · PfostenRad, which is 1.4 × 24 = 33.6 here, and
                            // this base circle sits at z = −100 − 33.6. The displacement in the
                            // loop subtracts exactly that z and adds VerschiebungX − PfostenRad to
                            // y. Each post base therefore lands at y = faktor + VerschiebungX −
                            // i·YAbstand, z = i·ZAbstand.
                            Point3d centerOfHandlaufBase2 = new Point3d(0 - GeländerPfostenRad - WangeStärke, faktor + GeländerPfostenRad, (WangenTiefe_absolute / 2 ) - newRad);
                            using (Circle circleGH = new Circle(centerOfHandlaufBase2, Vector3d.ZAxis, GeländerPfostenRad))
                            {
                                // Extrudieren bis auf ca. Geländerhöhe .... soeben Schnittbereich!
                                using (Solid3d HandlaufGH = AcObjectExtensions._Circle.dtExtrude(circleGH, GeländerHoehe + (WangenTiefe_absolute / -2)))
                                {

                                    if (HandlaufGH == null) { HandlaufGH?.Dispose(); } else
                                    {
                                        // Eigentlich .... Schiefe der Axe berechnen.... für ermittlung der Einzelwege!
                                        double HypoVerlängerung = ((faktor + VerschiebungX - GeländerPfostenRad) / (Math.Cos(angle)));
                                        // The horizontal stretch from the first post to y =
                                        // PfostenRad, divided by cos(angle), gives the sloped
                                        // length: (2000 − 71.4 − 24) / 0.581 ≈ 3277. The post
                                        // count is floor(3277 / 1500) + 1 = 3, which keeps each
                                        // sloped gap (about 1092) below Pfosten_MaxAbstand.
                                        // Convert.ToInt16 throws above 32767.
                                        int AnzPfosten = Convert.ToInt16(Math.Floor(HypoVerlängerung / GeländerPfostenAbstand)) + 1;

                                        // The horizontal step is 1904.6 / 3 ≈ 634.9, and the
                                        // matching rise is 1.4 × 634.9 ≈ 888.8 per post.
                                        double absulute_YAbstand = (faktor + VerschiebungX - GeländerPfostenRad) / AnzPfosten;
                                        double absulute_ZAbstand = Math.Sin(angle) * absulute_YAbstand /Math.Cos(angle);

                                        // Posts i = 1..AnzPfosten climb the slope from the first
                                        // post. In the example their bases sit at (y, z) ≈
                                        // (1293.7, 888.8), (658.9, 1777.6) and (24, 2666.4), so
                                        // the last one stops PfostenRad short of y=0.
                                        for (int i = 1; i <= AnzPfosten; i++)
                                        {
                                            Matrix3d HandlaufVerschiebung = Matrix3d.Displacement(new Vector3d(0, VerschiebungX - GeländerPfostenRad - (i * absulute_YAbstand), (i * absulute_ZAbstand) - ((WangenTiefe_absolute / 2) - newRad) ));

                                            using (Solid3d HandlaufSolid = AcObjectExtensions._Circle.dtExtrude(circleGH, GeländerHoehe + (WangenTiefe_absolute / -2)))
                                            {

                                                if (HandlaufSolid == null) { HandlaufSolid?.Dispose(); } else
                                                {
                                                    // MOVE in Position
                                                    HandlaufSolid.TransformBy(HandlaufVerschiebung);


                                                    // Add Solid
                                                    if (_GeländerRechts)
                                                    {
                                                        // Cloned for the same reason as the first post:
                                                        // HandlaufSolid is disposed when its using block
                                                        // ends.
                                                        complexBauteil.Add((Solid3d)HandlaufSolid.Clone());
                                                    }
                                                    else
                                                    {
                                                        HandlaufSolid.Dispose();
                                                    }



                                                    // 2x Stufen
                                                    if (_GeländerLinks)
                                                    {
                                                        // The far-side post is a new extrusion with the same
                                                        // displacement plus _moveGW1.
                                                        using (Solid3d HandlaufGH2 = AcObjectExtensions._Circle.dtExtrude(circleGH, GeländerHoehe + (WangenTiefe_absolute / -2)))
                                                        {

                                                            if (HandlaufGH2 == null) { HandlaufGH2?.Dispose(); } else
                                                            {
                                                                HandlaufGH2.TransformBy(HandlaufVerschiebung);
                                                                HandlaufGH2.TransformBy(_moveGW1);

                                                                // Add Solid
                                                                complexBauteil.Add((Solid3d)HandlaufGH2.Clone());
                                                            }
                                                        }

                                                    }

                                                }

                                          
                                            }

                                        
                                         
                                        }
                                    }
                                }
                            }
                            }

                        }
                        
                    
                }
            }
            #endregion

            // Hier werden alle Stufen erzeugt
            double StufenTemp = _hoehe - StufenAbstand;
            int StufenZähler = 0;

            // StufenTemp is the top of the current tread. It starts one rise below the total
            // height and drops by StufenAbstand while it stays above StufeHöhe. Each lower tread
            // moves one net going further along +Y. For 2800 and 280, treads sit at 2520, 2240, …
            // 280 with y offsets 0, 200, … 1600, which makes 9 treads. No tread is drawn when
            // _hoehe ≤ StufenAbstand + StufeHöhe.
            while (StufenTemp > StufeHöhe)
            {
                // Punkteliste zum Ausrichten der Stufen im 1. Quadranten!
                Point3d pointStufe1 = new Point3d(0, 0, 0);
                // Tread profile: StufeTiefe deep along Y and StufeHöhe thick along X. With a depth
                // of 250 and a net going of 200, neighbouring treads overlap by the 50 nosing.
                Point3d pointStufe2 = new Point3d(0, StufeTiefe, 0);
                Point3d pointStufe3 = new Point3d(StufeHöhe, StufeTiefe, 0);
                Point3d pointStufe4 = new Point3d(StufeHöhe, 0, 0);

                Point3dCollection StufenPointCollection = new Point3dCollection();
                StufenPointCollection.Add(pointStufe1);
                StufenPointCollection.Add(pointStufe2);
                StufenPointCollection.Add(pointStufe3);
                StufenPointCollection.Add(pointStufe4);
                // Nach View Top schauen ! -> Fläche in den 1. Kadranden
                using (Polyline StufenPoly = AcObjectExtensions._PointCollection.dtCreatePolylineBy(StufenPointCollection, true))
                {
                    // Stufe horizontal ausrichten
                    Matrix3d StufenMatrix = Matrix3d.Rotation((Math.PI / 2), Vector3d.YAxis, pointStufe1);
                    // Rotating +90° about Y maps (x, y, 0) to (0, y, −x). The profile now lies in
                    // the YZ plane with its top at z=0 and its thickness below, and a +Z normal
                    // becomes +X. The extrusion by TreppeBreite then covers x 0..500.
                    StufenPoly.TransformBy(StufenMatrix);

                    // Stufe in die HÖHE bringen
                    Matrix3d StufenMatrixHöhe = Matrix3d.Displacement(new Vector3d(0, StufenZähler * absulute_LängeStufen, StufenTemp));
                    // Raises the profile so its top face sits at StufenTemp, and shifts it
                    // StufenZähler net goings along +Y.
                    StufenPoly.TransformBy(StufenMatrixHöhe);

                    Solid3d Stufe = AcObjectExtensions._Polyline.dtExtrude(StufenPoly, TreppeBreite);
                    if (Stufe == null) { Stufe?.Dispose(); } else
                    {
                        // Add Stufe:
                        complexBauteil.Add(Stufe);
                    }
                }

                // Move to next Stufe
                StufenTemp -= StufenAbstand;
                StufenZähler++;
            }

            // Stored for GetBlockName. It counts every tread that passed the loop test, including
            // any whose extrusion returned null.
            StufenAnzahl = StufenZähler;

            // Post-Processing: Set all Colors, Layers, LinetTypes
            Color color = Color.FromColorIndex(ColorMethod.ByBlock, 0);

            // Layer 0, ByBlock linetype and ByBlock colour let the block reference's own settings
            // decide how the stair is displayed.
            foreach (Entity profile in complexBauteil)
            {
                profile.LayerId = mInitialize._db.LayerZero;
                profile.LinetypeId = mInitialize._db.ByBlockLinetype;
                profile.Color = color;
            }


            // Return Bauteil list
            return complexBauteil;
        }

        /// <summary>
        /// This override and the other view overrides below each return a new empty list, so the
        /// stair supplies no 2D views.
        /// </summary>
        public override List<Entity> GetViewFront(Point3d _base)
        {
            List<Entity> mView = new List<Entity>();
            return mView;
        }

        private List<Entity> GetSideView1(Point3d _base, Vector3d _Richtung, double _length)
        {
            List<Entity> SideView = new List<Entity>();
            return SideView;
        }

        public override List<Entity> GetViewLeft(Point3d _base, Vector3d _Richtung, double _length)
        {
            List<Entity> SideView = new List<Entity>();
            return SideView;
        }

        public override List<Entity> GetViewRight(Point3d _base, Vector3d _Richtung, double _length)
        {
            List<Entity> SideView = new List<Entity>();
            return SideView;
        }

        public override List<Entity> GetViewTop(Point3d _base, Vector3d _Richtung, double _length)
        {
            List<Entity> SideView = new List<Entity>();
            return SideView;
        }
        
        public override List<Entity> GetViewBottom(Point3d _base, Vector3d _Richtung, double _length)
        {
            List<Entity> SideView = new List<Entity>();
            return SideView;
        }

        /// <summary>
        /// Joins the dimensions using invariant culture and the 00.00 format (500 → 500.00, 5 →
        /// 05.00), e.g. TREPPE_500.00x200.00x…x2800.00x280.00x50.00x9_LRx1100x1500x1. _hoehe and
        /// StufenAnzahl come from the last draw call, so calling this earlier puts 00.00 and 0 in
        /// the name.
        /// </summary>
        public override string GetBlockName(double _Length)
        {
            String blockname = "TREPPE";
            blockname = blockname + "_" + TreppeBreite.ToString("00.00", CultureInfo.InvariantCulture);
            blockname = blockname + "x" + WangeHöhe.ToString("00.00", CultureInfo.InvariantCulture);
            blockname = blockname + "x" + _Length.ToString("00.00", CultureInfo.InvariantCulture);
            blockname = blockname + "x" + _hoehe.ToString("00.00", CultureInfo.InvariantCulture);
            blockname = blockname + "x" + StufenAbstand.ToString("00.00", CultureInfo.InvariantCulture);
            blockname = blockname + "x" + StufeÜberstand.ToString("00.00", CultureInfo.InvariantCulture);
            blockname = blockname + "x" + StufenAnzahl.ToString();

            // The railing suffix appears only when a side is enabled: L and/or R, then the floored
            // rail height, the floored maximum post spacing and the knee-rail count.
            blockname = blockname + (_GeländerRechts || _GeländerLinks ? "_" : "");
            blockname = blockname + (_GeländerLinks ? "L" : "");
            blockname = blockname + (_GeländerRechts ? "R" : "");

            blockname = blockname + ( _GeländerRechts || _GeländerLinks ? "x" + Convert.ToInt32(Math.Floor(GeländerHoehe)).ToString() : "");
            blockname = blockname + (_GeländerRechts || _GeländerLinks ? "x" + Convert.ToInt32(Math.Floor(GeländerPfostenAbstand)).ToString() : "");
            blockname = blockname + (_GeländerRechts || _GeländerLinks ? "x" + GeländerKnielauf_Anzahl.ToString() : "");

            return blockname;
        }

        public override Dictionary<string, Matrix3d> GetBaseVectors()
        {
#region BaseDict

            // Insertion offsets by key, for a width of 500: Z moves the tread centre (x =
            // TreppeBreite / 2, as in GetCenterPoint) to the origin, giving −250. L keeps the x=0
            // edge there, giving 0. R brings the x=TreppeBreite edge to the origin, giving −500.
            Dictionary<String, Matrix3d> returnDict = new Dictionary<string, Matrix3d>
            {
                { "Z", Matrix3d.Displacement(new Vector3d(0 - TreppeBreite / 2, 0, 0)) },
                { "L", Matrix3d.Displacement(new Vector3d(0, 0, 0)) },
                { "R", Matrix3d.Displacement(new Vector3d(0- TreppeBreite, 0, 0)) }
            };

            return returnDict;
            #endregion
        }

        /// <summary>
        /// Maps the short keys GL and GR to the PropertyInfo of GeländerLinks and GeländerRechts,
        /// so a caller can read or set the side flags on an instance by reflection before drawing.
        /// </summary>
        public override Dictionary<string, PropertyInfo> GetOtherOptions()
        {
            Dictionary<String, PropertyInfo> returnDict = new Dictionary<string, PropertyInfo>();

            // Get all Propertys:
            PropertyInfo[] PI = typeof( Treppe ).GetProperties();

            returnDict.Add("GL", typeof( Treppe ).GetProperty("GeländerLinks")); 
            returnDict.Add("GR", typeof( Treppe ).GetProperty("GeländerRechts"));

            return returnDict;
        }

        /// <summary>
        /// The midpoint of the tread width on the X axis, the point that the Z base vector moves to
        /// the origin.
        /// </summary>
        public override Point3d GetCenterPoint()
        {
            return new Point3d(TreppeBreite / 2, 0, 0); 
        }

        #endregion
    }
}
