/*
 * Tests inserting pipe bends from small part tables written to a temporary folder, building the
 * part data the way the licensed command does and then running InsertJig with scripted pick points
 * and angles. The results are checked through the block references in model space, their
 * attributes, the layers of the block contents and the snap result kept in the static
 * pxBlockRefOsnapInfo.CurrentSnap. Further tests cover the rotation jig on its own, the pxOsnap
 * callbacks, the simple socket bend, the pump dialog and the geometry functions called from LISP.
 * Apart from the first test, which uses a new drawing, everything is drawn into the shared active
 * drawing, and each test places its lines in its own X range so that pick points do not land near
 * another test's geometry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using meldaNix.Daten;
using meldaNix.Daten.Bauteil;
using meldaNix.pxLayer;
using meldaNix.ToolMain;
using Xunit;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace meldaNix.Tests
{
    /// <summary>Catalogue pipe bends (drag and snap), simple socket bend, pxOsnap, pump dialog, LISP geometry helpers.</summary>
    [Collection("host")]
    public class RohrbogenTests
    {
        readonly HostFixture _host;
        public RohrbogenTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Folder for the test part tables; it is created on demand and reused across tests.
        /// </summary>
        static readonly string _Ordner = Path.Combine(Path.GetTempPath(), "meldaNix-p5");

        /// <summary>A part table of our own: two DNs, two angles.</summary>
        static string Tabelle(string _art)
        {
            Directory.CreateDirectory(_Ordner);
            string _datei = Path.Combine(_Ordner, "TST_" + _art + ".dat");
            var _zeilen = _art == "BS"
                ? new[] { "(\"Segmentbogen 45 Grad\" 100 100 3.6 114.3 114.3 \"DIN EN 13480-3\" 123 \"PN16\" \"\" \"P235TR1\" \"BS-100-45\" 2.35 3.6 60 \"\" 45 152 1)",
                          "(\"Segmentbogen 90 Grad\" 100 100 3.6 114.3 114.3 \"DIN EN 13480-3\" 212 \"PN16\" \"\" \"P235TR1\" \"BS-100-90\" 3.1 3.6 60 \"\" 90 152 2)",
                          "(\"Segmentbogen 45 Grad\" 150 150 4.5 168.3 168.3 \"DIN EN 13480-3\" 174.9 \"PN16\" \"\" \"P235TR1\" \"BS-150-45\" 6.19 4.5 80 \"\" 45 229 1)",
                          "(\"Segmentbogen 90 Grad\" 150 150 4.5 168.3 168.3 \"DIN EN 13480-3\" 309 \"PN16\" \"\" \"P235TR1\" \"BS-150-90\" 8.4 4.5 80 \"\" 90 229 2)" }
                : new[] { "(\"Bogen 45 Grad mit Muffen\" 100 100 5.3 110 110 \"DIN EN ISO 1452-3\" 24 \"PN10\" \"\" \"PVC-U\" \"BM-110-45\" 0.52 5.3 61 \"\" 45 0 0)",
                          "(\"Bogen 90 Grad mit Muffen\" 100 100 5.3 110 110 \"DIN EN ISO 1452-3\" 59 \"PN10\" \"\" \"PVC-U\" \"BM-110-90\" 0.71 5.3 61 \"\" 90 0 0)",
                          "(\"Bogen 45 Grad mit Muffen\" 150 150 7.7 160 160 \"DIN EN ISO 1452-3\" 34 \"PN10\" \"\" \"PVC-U\" \"BM-160-45\" 1.47 7.7 86 \"\" 45 0 0)",
                          "(\"Bogen 90 Grad mit Muffen\" 150 150 7.7 160 160 \"DIN EN ISO 1452-3\" 84 \"PN10\" \"\" \"PVC-U\" \"BM-160-90\" 2.1 7.7 86 \"\" 90 0 0)" };
            File.WriteAllLines(_datei, _zeilen);
            return _datei;
        }

        /// <summary>
        /// Read afresh on each use, so it always follows the document that is active at that
        /// moment.
        /// </summary>
        static Database Db => AcApp.DocumentManager.MdiActiveDocument.Database;

        /// <summary>
        /// Resolves a basic layer key to its layer name, e.g. "ISO-Linien" gives "PX-ISO-Linien"
        /// with the default settings.
        /// </summary>
        static string Layer(string _key) => clLayerManagement.cmdGetBasicLayer(_key, "").LayerName;

        /// <summary>
        /// Adds the entity to model space in its own committed transaction, so later lookups and
        /// snaps can see it.
        /// </summary>
        static ObjectId Zeichne(Entity _e)
        {
            using (var _tr = Db.TransactionManager.StartTransaction())
            {
                var _ms = (BlockTableRecord)_tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(Db), OpenMode.ForWrite);
                var _id = _ms.AppendEntity(_e); _tr.AddNewlyCreatedDBObject(_e, true); _tr.Commit();
                return _id;
            }
        }

        /// <summary>
        /// A null name returns every block reference in model space.
        /// </summary>
        static List<BlockReference> Bloecke(string _name)
        {
            using (var _tr = Db.TransactionManager.StartTransaction())
            {
                var _ms = (BlockTableRecord)_tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(Db), OpenMode.ForRead);
                return _ms.Cast<ObjectId>().Select(i => _tr.GetObject(i, OpenMode.ForRead)).OfType<BlockReference>().Where(b => _name == null || b.Name == _name).ToList();
            }
        }

        /// <summary>What the licensed branch of px-DrawMuffenBogenDynamic does: the drawing's layer settings, basic layers, the part data, the filters, InsertJig.</summary>
        static PXBauteilDaten Einfuegen(string _art, object _dn, object _winkel, params string[] _antworten)
        {
            // The order matters: the layer defaults are settled first, then the basic layers exist
            // before the part data refers to them, and the answers are set before InsertJig asks
            // for them.
            Database _db = Db;
            LispFunctions.CheckOrSetLayerVorgaben();
            // The array order fixes the roles in the PXBauteilDaten constructor: lines, helper
            // points, 3D geometry, circles.
            var _l = new[] { "ISO-Linien", "Hilfspunkte", "3D-Geometrie", "ISO-Kreise" }.Select(k => clLayerManagement.cmdGetBasicLayer(k, "")).ToArray();
            foreach (var _bl in _l) _bl.CreateLayer(_db, false);
            var _daten = new PXBauteilDaten(_art, Tabelle(_art), mInitialize._regObject.PARTS_ATTSATZ, ref _db, _l[0], _l[1], _l[2], _l[3]);
            Type _t = _art == "BS" ? typeof(PxSegmentbogen) : typeof(PxMuffenbogen);
            // Selects the table row by DN1 and WinkelGrad on the part type that matches the kind,
            // e.g. 100.0 and 45.0.
            var _filter = new Dictionary<PropertyInfo, object> { { _t.GetProperty("DN1"), _dn }, { _t.GetProperty("WinkelGrad"), _winkel } };
            // Read by the prompts inside InsertJig in order: first the placement point as "x,y",
            // then the answer for the turning step.
            Session.Answer(_antworten);
            _daten.InsertJig(AcApp.DocumentManager.MdiActiveDocument, _filter);
            return _daten;
        }

        static Autodesk.AutoCAD.Host.Session Session => Autodesk.AutoCAD.Host.Session.Current;

        /// <summary>
        /// Its CoordinateSystem3d axes give the block's X, Y and Z directions in world coordinates.
        /// </summary>
        static Matrix3d Lage(BlockReference _br) => _br.BlockTransform;

        /// <summary>
        /// Entities of a block definition in definition order; the tests rely on that order when
        /// they index the list.
        /// </summary>
        static List<Entity> Inhalt(string _block)
        {
            using (var _tr = Db.TransactionManager.StartTransaction())
            {
                var _bt = (BlockTable)_tr.GetObject(Db.BlockTableId, OpenMode.ForRead);
                var _btr = (BlockTableRecord)_tr.GetObject(_bt[_block], OpenMode.ForRead);
                return _btr.Cast<ObjectId>().Select(i => (Entity)_tr.GetObject(i, OpenMode.ForRead)).ToList();
            }
        }

        /// <summary>
        /// First throws if the reference has no attribute with that tag.
        /// </summary>
        static string Attribut(BlockReference _br, string _tag)
        {
            using (var _tr = Db.TransactionManager.StartTransaction())
                return _br.AttributeCollection.Cast<ObjectId>().Select(i => (AttributeReference)_tr.GetObject(i, OpenMode.ForRead)).First(a => a.Tag == _tag).TextString;
        }

        /// <summary>
        /// Both overloads compare within 1e-6 and print the expected and actual values on failure.
        /// </summary>
        static void Nahe(Point3d _soll, Point3d _ist) => Assert.True(_soll.DistanceTo(_ist) < 1e-6, "erwartet " + _soll + ", ist " + _ist);
        static void Nahe(Vector3d _soll, Vector3d _ist) => Assert.True(_soll.IsEqualTo(_ist, new Tolerance(1e-6, 1e-6)), "erwartet " + _soll + ", ist " + _ist);

        [Fact]
        public void Muffenbogen_am_Linienende_folgt_der_Linie_und_fuellt_die_Attribute()
        {
            // a new drawing whose layer settings were never written: the default basic layers
            HostFixture.InNewDrawing(_db =>
            {
                // A vertical line from (1000,500) up to (1000,800); the pick at (1001,502) lies
                // next to its lower end.
                Zeichne(new Line(new Point3d(1000, 500, 0), new Point3d(1000, 800, 0)));
                string _out = HostFixture.Capture(() => Einfuegen("BM", 100.0, 45.0, "1001,502", ""));

                // The snap at the line end is shown as a circle glyph in the output.
                Assert.Contains("snap pxOsnap: circle (1000,500,0)", _out);
                var _br = Assert.Single(Bloecke("TST_BM_100_45"), b => b.Position.DistanceTo(new Point3d(1000, 500, 0)) < 1e-6);
                Nahe(new Vector3d(0, -1, 0), Lage(_br).CoordinateSystem3d.Yaxis);   // the socket leg lies on the line
                Assert.Equal("100", Attribut(_br, "DN1"));
                Assert.Equal("TST", Attribut(_br, "MKL"));
                Assert.Equal("Bogen 45 Grad mit Muffen", Attribut(_br, "BENENNUNG"));
                Assert.Equal("BM-110-45", Attribut(_br, "BESTELLNR"));
                var _ents = Inhalt("TST_BM_100_45").Where(e => !(e is AttributeDefinition)).ToList();
                // Thirteen entities besides the attribute definitions, each on the basic layer for
                // its type.
                Assert.Equal(13, _ents.Count);
                Assert.All(_ents, e => Assert.Equal(Layer(e is DBPoint ? "Hilfspunkte" : e is Circle ? "ISO-Kreise" : e is Solid3d ? "3D-Geometrie" : "ISO-Linien"), e.Layer));
                Nahe(new Point3d(0, 24, 0), ((DBPoint)_ents[0]).Position);         // corner of the bend, Bindemass 24
                // The default layer name proves that the new drawing had no layer settings of its
                // own.
                Assert.Equal("PX-ISO-Linien", Layer("ISO-Linien"));
            });
        }

        [Fact]
        public void Drehung_des_Bogens_gilt_bei_jedem_Zug_ab_der_Ausgangslage()
        {
            // A reference with no block definition is enough to test the jig's rotation alone.
            var _br = new BlockReference(new Point3d(10, 20, 0), ObjectId.Null);
            var _jig = new BlockRefAlignedRotateJig(_br);
            // Two drags, 30 then 45: the result is a 45-degree turn about Y, not 75, so each drag
            // starts again from the starting position.
            foreach (string _winkel in new[] { "30", "45" })
            {
                Session.Answer(_winkel);
                HostFixture.Capture(() => AcApp.DocumentManager.MdiActiveDocument.Editor.Drag(_jig));
            }
            var _soll = Matrix3d.Displacement(new Vector3d(10, 20, 0)) * Matrix3d.Rotation(Math.PI / 4, Vector3d.YAxis, Point3d.Origin);
            Assert.True(_soll.IsEqualTo(_br.BlockTransform, new Tolerance(1e-6, 1e-6)), "ist " + _br.BlockTransform);
        }

        [Fact]
        public void Segmentbogen_in_der_Ecke_zweier_Linien_legt_die_Schenkel_auf_die_Linien()
        {
            // Two lines meeting at (2000,0), one going up and one going right; the pick at
            // (2001,1) lies at their corner.
            Zeichne(new Line(new Point3d(2000, 0, 0), new Point3d(2000, 300, 0)));
            Zeichne(new Line(new Point3d(2000, 0, 0), new Point3d(2300, 0, 0)));
            HostFixture.Capture(() => Einfuegen("BS", 150.0, 90.0, "2001,1"));

            Assert.IsType<SnapPX2LinesResult>(pxBlockRefOsnapInfo.CurrentSnap);
            var _br = Assert.Single(Bloecke("TST_BS_150_90"));
            Assert.Equal("Segmentbogen 90 Grad", Attribut(_br, "BENENNUNG"));
            var _ents = Inhalt("TST_BS_150_90").Where(e => !(e is AttributeDefinition)).ToList();
            // The helper points are brought into world coordinates through the block transform.
            var _punkte = _ents.OfType<DBPoint>().Select(p => p.Position.TransformBy(Lage(_br))).ToList();
            Nahe(new Point3d(2000, 0, 0), _punkte[0]);                          // the corner of the bend on the corner of the lines
            Assert.True(Math.Abs(_punkte[1].X - 2000) < 1e-6 && _punkte[1].Y > 0, "Schenkel 1 auf Linie 1: " + _punkte[1]);
            Assert.True(Math.Abs(_punkte[2].Y) < 1e-6 && _punkte[2].X > 2000, "Schenkel 2 auf Linie 2: " + _punkte[2]);
            Assert.Equal(Layer("3D-Geometrie"), Assert.Single(_ents.OfType<Solid3d>()).Layer);
            Assert.Equal(2, _ents.OfType<Circle>().Count(c => c.Layer == Layer("ISO-Kreise")));
        }

        [Fact]
        public void Bogen_am_Bauteil_uebernimmt_dessen_DN_und_dreht_um_den_Schenkel()
        {
            Zeichne(new Line(new Point3d(4000, 0, 0), new Point3d(4300, 0, 0)));
            // First bend at the end (4000,0) of a horizontal line.
            HostFixture.Capture(() => Einfuegen("BM", 100.0, 45.0, "4001,1", ""));
            var _erster = Assert.Single(Bloecke("TST_BM_100_45"), b => b.Position.DistanceTo(new Point3d(4000, 0, 0)) < 1e-6);
            // the free end of the first bend: the end of its leg line farthest from the line end
            var _c = new DBObjectCollection(); _erster.Explode(_c);
            Point3d _ende = _c.OfType<Line>().Select(l => l.EndPoint).OrderBy(p => p.DistanceTo(new Point3d(4000, 0, 0))).Last();

            // The second insert asks for DN 150 and is picked 2 units from the first bend's free
            // end; "90" is the answer for the turning step.
            string _out = HostFixture.Capture(() => Einfuegen("BM", 150.0, 90.0, (_ende.X + 2) + "," + (_ende.Y + 2), "90"));

            // Rounded to four places in invariant culture to match how the snap output prints
            // coordinates.
            Assert.Contains("snap pxOsnap: circle (" + Math.Round(_ende.X, 4).ToString(System.Globalization.CultureInfo.InvariantCulture), _out);
            Assert.IsType<SnapPXBauteilResult>(pxBlockRefOsnapInfo.CurrentSnap);
            // No DN 150 bend appears, because snapping onto a part replaces the requested DN with
            // the part's DN 100.
            Assert.Empty(Bloecke("TST_BM_150_90"));
            var _zweiter = Assert.Single(Bloecke("TST_BM_100_90"));                  // DN taken from the snapped part
            Nahe(_ende, _zweiter.Position);
            // The Y axis (-√0.5, √0.5, 0) points at 135 degrees in the XY plane.
            Nahe(new Vector3d(-Math.Sqrt(0.5), Math.Sqrt(0.5), 0), Lage(_zweiter).CoordinateSystem3d.Yaxis);   // its socket leg continues the part's leg
            Assert.True(Math.Abs(_zweiter.Normal.Z) < 1e-6, "um den Schenkel gedreht: " + _zweiter.Normal);     // the second drag rolled it by 90 degrees
        }

        [Fact]
        public void Fehlendes_Bauteil_meldet_sich_und_fuegt_nichts_ein()
        {
            int _vorher = Bloecke(null).Count;
            string _meldung = null;
            // Reads the message text from the form's private field msgbox_text by reflection, then
            // closes the box.
            HostFixture.AnswerDialog(f => f.GetType().Name == "MessageBoxForm", f => { _meldung = Convert.ToString(f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f)); f.Close(); });
            PXBauteilDaten _daten = null;
            // DN 125 is not in the table, so no answers are needed: the lookup fails before any
            // prompt.
            HostFixture.Capture(() => _daten = Einfuegen("BM", 125.0, 45.0));
            Assert.False(_daten.Exist());
            Assert.Equal("Bauteil nicht gefunden!", _meldung);
            Assert.Equal(_vorher, Bloecke(null).Count);
            Assert.Empty(Bloecke("TST_BM_125_45"));
        }

        [Fact]
        public void Abbruch_beim_Ziehen_fuegt_keinen_Bogen_ein()
        {
            Zeichne(new Line(new Point3d(7000, 0, 0), new Point3d(7300, 0, 0)));
            int _vorher = Bloecke(null).Count;
            // Cancels the prompt of the simple socket bend.
            Session.Answer("*CANCEL*");
            HostFixture.Capture(() => meldaNix.Bauteile.Tool.DrawMuffenbogen(5.0, 8.0, 50.0, Math.PI / 2));
            // The answer "30" is meant for the turning step; because placement is cancelled it
            // stays unread.
            HostFixture.Capture(() => Einfuegen("BM", 100.0, 45.0, "*CANCEL*", "30"));         // Esc while placing: no turning asked
            // The leftover "30" is still there to be read, which proves that the turning step was
            // never reached.
            Assert.Equal("30", AcApp.DocumentManager.MdiActiveDocument.Editor.GetString("\nRest: ").StringResult);
            HostFixture.Capture(() => Einfuegen("BM", 100.0, 45.0, "7001,1", "*CANCEL*"));     // Esc while turning
            // None of the three cancelled inserts added a block reference.
            Assert.Equal(_vorher, Bloecke(null).Count);
        }

        [Fact]
        public void Rohrteilwahl_endet_bei_Abbruch()
        {
            var _ed = AcApp.DocumentManager.MdiActiveDocument.Editor;
            using (var _tr = Db.TransactionManager.StartTransaction())
            {
                // Cancelling the pick must end the part selection with the Cancel status.
                Session.Answer("*CANCEL*");
                PromptEntityResult _per = null;
                HostFixture.Capture(() => _per = meldaNix.pxHelper.pxObjectHelper.EntselPipeObject(_tr, ref _ed, "\nRohrteil: "));
                Assert.Equal(PromptStatus.Cancel, _per.Status);
            }
        }

        [Fact]
        public void Segmentbogen_liest_Dezimalpunkte_unabhaengig_von_der_Kultur_und_setzt_den_Startkreis_an_den_Rohranfang()
        {
            var _kultur = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Under de-DE the comma is the decimal separator, so "3.6" reads as 3.6 only if the
            // parser does not use the thread culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            PxSegmentbogen _sb;
            try { _sb = new PxSegmentbogen("BS", "TST", File.ReadAllLines(Tabelle("BS"))[0]); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = _kultur; }
            Assert.Equal(3.6, _sb.s1);
            Assert.Equal(114.3, _sb.DA1);

            // Entity 1 of the drawn list is the helper point at the start of the pipe, where the
            // first circle must be centred.
            var _ents = _sb.Draw();
            Nahe(((DBPoint)_ents[1]).Position, _ents.OfType<Circle>().First().Center);   // the start point of the pipe
        }

        [Fact]
        public void Filterwerte_aus_leerer_Tabelle_und_als_Int32()
        {
            // Equal compares the value as a boxed object, so the result must be an Int32; a long
            // or double 40000 would not be equal.
            Assert.Equal(40000, meldaNix.Daten.FilterAttributeHelper.ConvertTo("40000", typeof(int)));
            string _leer = Path.Combine(_Ordner, "TST_LEER.dat");
            File.WriteAllText(_leer, "");
            Database _db = Db;
            // With an empty table the part data finds no rows; the layers are not needed for this
            // lookup.
            var _daten = new PXBauteilDaten("BM", _leer, mInitialize._regObject.PARTS_ATTSATZ, ref _db, null, null, null, null);
            Assert.Null(meldaNix.Daten.FilterAttributeHelper.FilterAttributeGetValue(typeof(PxMuffenbogen).GetProperty("DN1"), _daten));
        }

        [Fact]
        public void AutoCAD_Version_des_Hosts_ist_bekannt()
        {
            Assert.True(meldaNix.pxHelper.PipeHelperClass.GetAcadVersion(out string _version));
            Assert.Equal("2015", _version);
        }

        [Fact]
        public void Drehung_des_Bogens_folgt_der_Blickrichtung()
        {
            var _br = new BlockReference(new Point3d(10, 20, 0), ObjectId.Null);
            var _jig = new BlockRefAlignedRotateJig(_br);
            // Seen from below, the same input turns the other way: "30" gives -π/6 about Y.
            AcApp.SetSystemVariable("VIEWDIR", new Point3d(0, 0, -1));                // seen from below
            try
            {
                Session.Answer("30");
                HostFixture.Capture(() => AcApp.DocumentManager.MdiActiveDocument.Editor.Drag(_jig));
            }
            finally { AcApp.SetSystemVariable("VIEWDIR", new Point3d(0, 0, 1)); }
            var _soll = Matrix3d.Displacement(new Vector3d(10, 20, 0)) * Matrix3d.Rotation(-Math.PI / 6, Vector3d.YAxis, Point3d.Origin);
            Assert.True(_soll.IsEqualTo(_br.BlockTransform, new Tolerance(1e-6, 1e-6)), "ist " + _br.BlockTransform);

            // Back to viewing from above; the final answer 150 gives 5π/6, so angles past a right
            // angle are applied as given.
            foreach (string _winkel in new[] { "120", "150" })                          // seen from above, past a right angle
            {
                Session.Answer(_winkel);
                HostFixture.Capture(() => AcApp.DocumentManager.MdiActiveDocument.Editor.Drag(_jig));
            }
            _soll = Matrix3d.Displacement(new Vector3d(10, 20, 0)) * Matrix3d.Rotation(Math.PI * 5 / 6, Vector3d.YAxis, Point3d.Origin);
            Assert.True(_soll.IsEqualTo(_br.BlockTransform, new Tolerance(1e-6, 1e-6)), "ist " + _br.BlockTransform);
        }

        static ObjectSnapInfo Fang(Action<ObjectSnapContext, ObjectSnapInfo> _callback, Entity _e, Point3d _cursor)
        {
            // Creates the context through its first non-public instance constructor, passing the
            // entity and the cursor as both points; this depends on that constructor's parameter
            // order.
            var _ctx = (ObjectSnapContext)typeof(ObjectSnapContext).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance)[0].Invoke(new object[] { _e, _cursor, _cursor });
            var _info = new ObjectSnapInfo();
            _callback(_ctx, _info);
            return _info;
        }

        [Fact]
        public void PxOsnap_bietet_Linienenden_und_Bauteilpunkte_mit_Glyphe()
        {
            var _osnap = new pxBlockRefOsnapInfo();
            // Clears the static current snap so that it comes only from the callbacks below.
            pxBlockRefOsnapInfo.ResetOsnapInfo();
            var _linie = new Line(new Point3d(5000, 0, 0), new Point3d(5000, 100, 0));
            Zeichne(_linie);
            var _li = Fang(_osnap.SnapInfoLine, _linie, new Point3d(5001, 99, 0));
            // A line offers both of its ends in start, end order.
            Assert.Equal(new[] { new Point3d(5000, 0, 0), new Point3d(5000, 100, 0) }, _li.SnapPoints.Cast<Point3d>());
            // With the cursor near the upper end, the base point is (5000,100,0) and the target
            // (0,-1,0) points from that end along the line.
            pxBlockRefOsnapInfo.CurrentSnap.ComputeSnapPoints(new Point3d(5001, 99, 0));
            Nahe(new Point3d(5000, 100, 0), pxBlockRefOsnapInfo.CurrentSnap.BasePoint);
            Nahe(new Vector3d(0, -1, 0), pxBlockRefOsnapInfo.CurrentSnap.Target);

            // a part: a block with a helper point and a leg line, turned by 90 degrees
            ObjectId _btr;
            using (var _tr = Db.TransactionManager.StartTransaction())
            {
                _btr = AcObjectExtensions._Database.dtAddUnnamedBlock(Db, _tr, "X", new List<Entity> { new DBPoint(new Point3d(0, 25, 0)), new Line(new Point3d(0, 0, 0), new Point3d(0, 50, 0)) });
                _tr.Commit();
            }
            // Rotated by 90 degrees at (5200,0): the helper point (0,25) maps to (5175,0), and the
            // line ends (0,0) and (0,50) map to (5200,0) and (5150,0).
            var _br = new BlockReference(new Point3d(5200, 0, 0), _btr) { Rotation = Math.PI / 2 };
            Zeichne(_br);
            var _bi = Fang(_osnap.SnapInfoBlockReference, _br, new Point3d(5151, 1, 0));
            // Snap points come in the order helper point, line start, line end.
            Assert.Equal(3, _bi.SnapPoints.Count);
            Nahe(new Point3d(5175, 0, 0), _bi.SnapPoints[0]);
            Nahe(new Point3d(5200, 0, 0), _bi.SnapPoints[1]);
            Nahe(new Point3d(5150, 0, 0), _bi.SnapPoints[2]);
            Assert.IsType<SnapPXBauteilResult>(pxBlockRefOsnapInfo.CurrentSnap);
            pxBlockRefOsnapInfo.CurrentSnap.ComputeSnapPoints(new Point3d(5151, 1, 0));
            // Near the free leg end (5150,0) the target (1,0,0) points back along the leg into the
            // part.
            Nahe(new Point3d(5150, 0, 0), pxBlockRefOsnapInfo.CurrentSnap.BasePoint);
            Nahe(new Vector3d(1, 0, 0), pxBlockRefOsnapInfo.CurrentSnap.Target);

            // a part turned out of the drawing plane (a bend rolled about its leg): its points stay where they are in the drawing
            var _gekippt = new BlockReference(new Point3d(5400, 0, 0), _btr) { Normal = Vector3d.XAxis };
            Zeichne(_gekippt);
            var _wcs = new DBObjectCollection(); _gekippt.Explode(_wcs);
            var _ki = Fang(_osnap.SnapInfoBlockReference, _gekippt, new Point3d(5400, 0, 1));
            Nahe(((DBPoint)_wcs[0]).Position, _ki.SnapPoints[0]);
            Nahe(((Line)_wcs[1]).EndPoint, _ki.SnapPoints[2]);
            Nahe(new Point3d(5400, 0, 50), _ki.SnapPoints[2]);

            var _glyphe = new pxBlockRefGlyph();
            _glyphe.SetLocation(new Point3d(5150, 0, 0));
            // The glyph draws a circle at its location, in colour 1.
            Assert.Contains(_glyphe.ViewportDraw(), l => l.StartsWith("circle (5150,0,0)") && l.Contains("colour 1"));
        }

        [Fact]
        public void Einfacher_Muffenbogen_wird_an_das_Linienende_gezogen()
        {
            Zeichne(new Line(new Point3d(6000, 0, 0), new Point3d(6300, 0, 0)));
            // The pick near the line's start at (6000,0) is the only answer the simple socket bend
            // asks for.
            Session.Answer("6001,1");
            string _out = HostFixture.Capture(() => meldaNix.Bauteile.Tool.DrawMuffenbogen(5.0, 8.0, 50.0, Math.PI / 2));

            Assert.Contains("snap pxOsnap: circle (6000,0,0)", _out);
            var _br = Assert.Single(Bloecke(null), b => b.Position.DistanceTo(new Point3d(6000, 0, 0)) < 1e-6);
            // The simple bend is put into an anonymous block, named with the *U prefix.
            Assert.StartsWith("*U", _br.Name);
            Nahe(new Vector3d(-1, 0, 0), _br.Normal);                           // the socket axis (block Z) along the line
            var _ents = Inhalt(_br.Name);
            // The block contents, in definition order.
            Assert.Equal(new[] { "Circle", "Line", "Circle", "Arc", "Solid3d" }, _ents.Select(e => e.GetType().Name));
        }

        [Fact]
        public void Pumpendialog_gibt_die_Masse_als_Paare_und_nil_bei_Abbruch()
        {
            HostFixture.AnswerDialog(f => f is meldaNix.pxPumpe.Pumpe_MassEingabe, f =>
            {
                // Fields are filled in control-tree order with 10, 20, 30 and so on, so the first
                // gets 10, the seventh 70 and the fifteenth 150.
                var _felder = Alle(f).OfType<System.Windows.Forms.NumericUpDown>().ToList();
                for (int i = 0; i < _felder.Count; i++) _felder[i].Value = 10 * (i + 1);
                ((System.Windows.Forms.Button)f.AcceptButton).PerformClick();
            });
            System.Collections.Hashtable _daten = meldaNix.pxPumpe.pxPumpeDialog.PumpeDoit();
            // Fifteen values come back; b1, DN1 and a are the first, seventh and fifteenth fields.
            Assert.Equal(15, _daten.Count);
            Assert.Equal(10.0, _daten["b1"]);
            Assert.Equal(70.0, _daten["DN1"]);
            Assert.Equal(150.0, _daten["a"]);
            var _rb = meldaNix.pxHelper.PipeHelperClass._DatenToResultBuffer(_daten).AsArray();
            // The result buffer holds 77 values for the 15 entries, and the names appear as
            // strings in it.
            Assert.Equal(15 * 5 + 2, _rb.Length);
            Assert.Contains(_rb, t => (t.Value as string) == "DN2");

            // Cancelling the dialog makes PumpeDoit return null, which is nil on the LISP side.
            HostFixture.AnswerDialog(f => f is meldaNix.pxPumpe.Pumpe_MassEingabe, f => ((System.Windows.Forms.Button)f.CancelButton).PerformClick());
            Assert.Null(meldaNix.pxPumpe.pxPumpeDialog.PumpeDoit());
        }

        /// <summary>
        /// All descendants depth-first, each parent before its children, without the starting
        /// control.
        /// </summary>
        static IEnumerable<System.Windows.Forms.Control> Alle(System.Windows.Forms.Control _c) =>
            _c.Controls.Cast<System.Windows.Forms.Control>().SelectMany(k => new[] { k }.Concat(Alle(k)));

        [Fact]
        public void Geometriehelfer_aus_LISP()
        {
            // A line through the cylinder's axis at height 25; the second line runs 50 units away
            // and misses the radius-10 cylinder.
            var _linie = new Line(new Point3d(-100, 0, 25), new Point3d(100, 0, 25));
            var _daneben = new Line(new Point3d(-100, 50, 25), new Point3d(100, 50, 25));
            var _koerper = AcObjectExtensions._Circle.dtExtrude(new Circle(new Point3d(0, 0, 0), Vector3d.ZAxis, 10), 50);
            // The handles are passed to LISP as <handle> entity references.
            string _l = Zeichne(_linie).Handle.ToString(), _d = Zeichne(_daneben).Handle.ToString(), _k = Zeichne(_koerper).Handle.ToString();

            // The line enters the solid at x = -10, and its direction (1,0,0) is returned with the
            // point.
            Assert.Contains("((-10.0 0.0 25.0) . (1.0 0.0 0.0))", _host.Run("(pxGetIntersectSolidLine <" + _k + "> <" + _l + ">)"));
            // For the missed line, with the arguments in the other order, nil is returned.
            Assert.Contains("\nnil", _host.Run("(pxGetIntersectSolidLine <" + _d + "> <" + _k + ">)"));

            // Without the flag, the start point moves from -100 to -110 in X; the same call with T
            // moves it back to -100.
            _host.Run("(pxTransObjectToWCS <" + _l + "> (10 0 0) (10 0 1))");
            Nahe(new Point3d(-110, 0, 25), Lesen<Line>(_l).StartPoint);
            _host.Run("(pxTransObjectToWCS <" + _l + "> (10 0 0) (10 0 1) T)");
            Nahe(new Point3d(-100, 0, 25), Lesen<Line>(_l).StartPoint);

            Assert.Contains("\"12\"", _host.Run("(pxToString 12)"));
            Assert.Contains("\"\"", _host.Run("(meldaNix-LispFunktion \"a\")"));
        }

        /// <summary>
        /// Turns the hex handle text back into an ObjectId and opens that object for reading.
        /// </summary>
        static T Lesen<T>(string _handle) where T : DBObject
        {
            using (var _tr = Db.TransactionManager.StartTransaction())
                return (T)_tr.GetObject(Db.GetObjectId(false, new Handle(Convert.ToInt64(_handle, 16)), 0), OpenMode.ForRead);
        }

    }
}
