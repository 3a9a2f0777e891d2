using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using meldaNix.Daten;
using meldaNix.Daten.Bauteil;
using meldaNix.pxLayer;
using meldaNix.ToolMain;
using Xunit;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace meldaNix.Tests
{
    /// <summary>Issue 5: catalogue pipe bends (drag and snap), simple socket bend, pxOsnap, pump dialog, LISP geometry helpers.</summary>
    [Collection("host")]
    public class RohrbogenTests
    {
        readonly HostFixture _host;
        public RohrbogenTests(HostFixture host) { _host = host; }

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

        static Database Db => AcApp.DocumentManager.MdiActiveDocument.Database;

        /// <summary>The drawing's basic layers (dictionary PXBASICLAYERS), as the pipe-line layer set-up leaves them.</summary>
        static void Basislayer()
        {
            using (var _tr = Db.TransactionManager.StartTransaction())
            {
                var _nod = (DBDictionary)_tr.GetObject(Db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                DBDictionary _d;
                if (_nod.Contains("PXBASICLAYERS")) _d = (DBDictionary)_tr.GetObject(_nod.GetAt("PXBASICLAYERS"), OpenMode.ForWrite);
                else { _d = new DBDictionary(); _nod.SetAt("PXBASICLAYERS", _d); _tr.AddNewlyCreatedDBObject(_d, true); }
                foreach (var _l in new[] { ("ISO-Linien", 3), ("ISO-Kreise", 5), ("3D-Geometrie", 8), ("Hilfspunkte", 1) })
                    if (!_d.Contains(_l.Item1))
                    {
                        var _x = new Xrecord { Data = new ResultBuffer(new TypedValue(1, _l.Item1), new TypedValue(90, _l.Item2)) };
                        _d.SetAt(_l.Item1, _x); _tr.AddNewlyCreatedDBObject(_x, true);
                    }
                _tr.Commit();
            }
        }

        static ObjectId Zeichne(Entity _e)
        {
            using (var _tr = Db.TransactionManager.StartTransaction())
            {
                var _ms = (BlockTableRecord)_tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(Db), OpenMode.ForWrite);
                var _id = _ms.AppendEntity(_e); _tr.AddNewlyCreatedDBObject(_e, true); _tr.Commit();
                return _id;
            }
        }

        static List<BlockReference> Bloecke(string _name)
        {
            using (var _tr = Db.TransactionManager.StartTransaction())
            {
                var _ms = (BlockTableRecord)_tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(Db), OpenMode.ForRead);
                return _ms.Cast<ObjectId>().Select(i => _tr.GetObject(i, OpenMode.ForRead)).OfType<BlockReference>().Where(b => b.Name == _name).ToList();
            }
        }

        /// <summary>What the licensed branch of px-DrawMuffenBogenDynamic does: basic layers, the part data, the filters, InsertJig.</summary>
        static PXBauteilDaten Einfuegen(string _art, object _dn, object _winkel, params string[] _antworten)
        {
            Database _db = Db;
            var _l = new[] { "ISO-Linien", "Hilfspunkte", "3D-Geometrie", "ISO-Kreise" }.Select(k => clLayerManagement.cmdGetBasicLayer(k, "")).ToArray();
            foreach (var _bl in _l) _bl.CreateLayer(_db, false);
            var _daten = new PXBauteilDaten(_art, Tabelle(_art), mInitialize._regObject.PARTS_ATTSATZ, ref _db, _l[0], _l[1], _l[2], _l[3]);
            Type _t = _art == "BS" ? typeof(PxSegmentbogen) : typeof(PxMuffenbogen);
            var _filter = new Dictionary<PropertyInfo, object> { { _t.GetProperty("DN1"), _dn }, { _t.GetProperty("WinkelGrad"), _winkel } };
            Session.Answer(_antworten);
            _daten.InsertJig(AcApp.DocumentManager.MdiActiveDocument, _filter);
            return _daten;
        }

        static Autodesk.AutoCAD.Host.Session Session => Autodesk.AutoCAD.Host.Session.Current;

        static Matrix3d Lage(BlockReference _br) => _br.BlockTransform;

        static List<Entity> Inhalt(string _block)
        {
            using (var _tr = Db.TransactionManager.StartTransaction())
            {
                var _bt = (BlockTable)_tr.GetObject(Db.BlockTableId, OpenMode.ForRead);
                var _btr = (BlockTableRecord)_tr.GetObject(_bt[_block], OpenMode.ForRead);
                return _btr.Cast<ObjectId>().Select(i => (Entity)_tr.GetObject(i, OpenMode.ForRead)).ToList();
            }
        }

        static string Attribut(BlockReference _br, string _tag)
        {
            using (var _tr = Db.TransactionManager.StartTransaction())
                return _br.AttributeCollection.Cast<ObjectId>().Select(i => (AttributeReference)_tr.GetObject(i, OpenMode.ForRead)).First(a => a.Tag == _tag).TextString;
        }

        static void Nahe(Point3d _soll, Point3d _ist) => Assert.True(_soll.DistanceTo(_ist) < 1e-6, "erwartet " + _soll + ", ist " + _ist);
        static void Nahe(Vector3d _soll, Vector3d _ist) => Assert.True(_soll.IsEqualTo(_ist, new Tolerance(1e-6, 1e-6)), "erwartet " + _soll + ", ist " + _ist);

        /// <summary>Answers the next WinForms dialog that shows, as a user would (the modal loop runs Idle).</summary>
        static void Dialog(Action<System.Windows.Forms.Form> _aktion)
        {
            EventHandler _h = null;
            _h = (s, e) =>
            {
                var _f = System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().FirstOrDefault(f => f.Visible);
                if (_f == null) return;
                System.Windows.Forms.Application.Idle -= _h;
                _aktion(_f);
            };
            System.Windows.Forms.Application.Idle += _h;
        }

        [Fact]
        public void Muffenbogen_am_Linienende_folgt_der_Linie_und_fuellt_die_Attribute()
        {
            Basislayer();
            Zeichne(new Line(new Point3d(1000, 500, 0), new Point3d(1000, 800, 0)));
            string _out = HostFixture.Capture(() => Einfuegen("BM", 100.0, 45.0, "1001,502", ""));

            Assert.Contains("snap pxOsnap: circle (1000,500,0)", _out);
            var _br = Assert.Single(Bloecke("TST_BM_100_45"), b => b.Position.DistanceTo(new Point3d(1000, 500, 0)) < 1e-6);
            Nahe(new Vector3d(0, -1, 0), Lage(_br).CoordinateSystem3d.Yaxis);   // the socket leg lies on the line
            Assert.Equal("100", Attribut(_br, "DN1"));
            Assert.Equal("TST", Attribut(_br, "MKL"));
            Assert.Equal("Bogen 45 Grad mit Muffen", Attribut(_br, "BENENNUNG"));
            Assert.Equal("BM-110-45", Attribut(_br, "BESTELLNR"));
            var _ents = Inhalt("TST_BM_100_45").Where(e => !(e is AttributeDefinition)).ToList();
            Assert.Equal(13, _ents.Count);
            Assert.All(_ents, e => Assert.Equal(e is DBPoint ? "Hilfspunkte" : e is Circle ? "ISO-Kreise" : e is Solid3d ? "3D-Geometrie" : "ISO-Linien", e.Layer));
            Nahe(new Point3d(0, 24, 0), ((DBPoint)_ents[0]).Position);         // corner of the bend, Bindemass 24
        }
    }
}
