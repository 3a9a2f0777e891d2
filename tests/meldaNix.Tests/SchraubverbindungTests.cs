/*
 * Exercises the bolt-joint tooling against the active drawing. A joint is stored as a name plus a
 * set of block references. The joints are read back, marked on screen, labelled in layout
 * viewports, summed into a parts list and exported to GAEB XML. Each scenario first calls Blöcke,
 * which drops the pxSV dictionary entry so only that scenario's joints exist. It then registers
 * joints through SVTool.AddToDictionary before reading them or running host commands. Layout
 * scenarios switch TILEMODE to 0, then return to model space and erase their paper-space additions
 * in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using meldaNix.pxGAEB.GAEB_StlWriter;
using meldaNix.Schraubverbindung;
using meldaNix.ToolMain;
using Xunit;

namespace meldaNix.Tests
{
    /// <summary>
    /// Every class in the host collection shares one HostFixture, and xUnit runs them one after
    /// another; this matters because they all work on the same active drawing and the same
    /// settings.
    /// </summary>
    [Collection("host")]
    public class SchraubverbindungTests
    {
        readonly HostFixture _host;
        /// <summary>
        /// xUnit injects the shared fixture, whose Run sends command lines to the host and returns
        /// the text it printed.
        /// </summary>
        public SchraubverbindungTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Read on every use, so it always refers to whichever document is active at that moment.
        /// </summary>
        static Database Db => Application.DocumentManager.MdiActiveDocument.Database;

        /// <summary>Empties the joint dictionary and inserts one 10 x 4 block per point in model space.</summary>
        static ObjectIdCollection Blöcke(params Point3d[] punkte)
        {
            var ids = new ObjectIdCollection();
            using (var t = Db.TransactionManager.StartTransaction())
            {
                var nod = (DBDictionary)t.GetObject(Db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                // Dropping the pxSV entry clears joints left by earlier scenarios, so that
                // ReadFromDictionary later sees only the joints added here.
                if (nod.Contains("pxSV")) nod.Remove("pxSV");
                var bt = (BlockTable)t.GetObject(Db.BlockTableId, OpenMode.ForWrite);
                // The definition is built once per drawing and reused on later calls, so
                // references from several scenarios share it.
                if (!bt.Has("SVTEST"))
                {
                    var def = new BlockTableRecord { Name = "SVTEST" };
                    bt.Add(def); t.AddNewlyCreatedDBObject(def, true);
                    // A single line from (0,0) to (10,4) gives every reference a 10 by 4 extent
                    // from its insertion point; a block inserted at (100,0) spans (100,0) to
                    // (110,4).
                    var l = new Line(new Point3d(0, 0, 0), new Point3d(10, 4, 0));
                    def.AppendEntity(l); t.AddNewlyCreatedDBObject(l, true);
                }
                var ms = (BlockTableRecord)t.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                foreach (var p in punkte)
                {
                    // Each point becomes one reference, and ids keeps them in argument order so
                    // Teil can slice them by position.
                    var br = new BlockReference(p, bt["SVTEST"]);
                    ids.Add(ms.AppendEntity(br)); t.AddNewlyCreatedDBObject(br, true);
                }
                // Without the commit, both the new references and the dictionary removal would be
                // rolled back when the transaction is disposed.
                t.Commit();
            }
            return ids;
        }

        /// <summary>
        /// Takes anzahl ids starting at index von; for example, Teil(ids, 2, 1) yields only the
        /// third reference, and a range past the end yields an empty collection.
        /// </summary>
        static ObjectIdCollection Teil(ObjectIdCollection ids, int von, int anzahl) => new ObjectIdCollection(ids.Cast<ObjectId>().Skip(von).Take(anzahl).ToArray());

        /// <summary>Erases what a test added to paper space after the given handle and returns to model space.</summary>
        static void PapierbereichZurück(long vorher)
        {
            using (var t = Db.TransactionManager.StartTransaction())
            {
                // Only entities with a handle above vorher are erased, so paper-space objects that
                // existed before the scenario remain.
                foreach (ObjectId i in (BlockTableRecord)t.GetObject(SymbolUtilityServices.GetBlockPaperSpaceId(Db), OpenMode.ForRead))
                    if (i.Handle.Value > vorher) t.GetObject(i, OpenMode.ForWrite).Erase();
                t.Commit();
            }
            // TILEMODE 1 switches back to model space for the scenarios that follow.
            Application.SetSystemVariable("TILEMODE", 1);
        }

        [Fact]
        public void SvAdd_stores_two_joints_that_read_back()
        {
            // Three blocks at (0,0), (100,0) and (0,50): the first two form one joint and the
            // third forms another.
            var ids = Blöcke(new Point3d(0, 0, 0), new Point3d(100, 0, 0), new Point3d(0, 50, 0));
            SVTool.AddToDictionary("8xM16x65", Teil(ids, 0, 2));
            SVTool.AddToDictionary("4xM12x50", Teil(ids, 2, 1));

            // Sorting by name fixes the order, so 4xM12x50 comes first.
            var svs = SVTool.ReadFromDictionary().OrderBy(s => s.Name).ToList();
            Assert.Equal(new[] { "4xM12x50", "8xM16x65" }, svs.Select(s => s.Name));
            // Oids keeps the references in the order they were added.
            Assert.Equal(new[] { ids[0], ids[1] }, svs[1].Oids.Cast<ObjectId>());
            // The text position is the middle of the joint's combined block extents: (0,0) to
            // (110,4) gives (55,2), and the single block spanning (0,50) to (10,54) gives (5,52).
            Assert.Equal(new Point3d(55, 2, 0), svs[1].TextPosition);
            Assert.Equal(new Point3d(5, 52, 0), svs[0].TextPosition);
        }

        [Fact]
        public void SvShow_marks_each_joint_at_the_middle_of_its_blocks_and_SvHide_removes_it()
        {
            var ids = Blöcke(new Point3d(0, 0, 0), new Point3d(100, 0, 0), new Point3d(0, 50, 0));
            SVTool.AddToDictionary("8xM16x65", Teil(ids, 0, 2));
            SVTool.AddToDictionary("4xM12x50", Teil(ids, 2, 1));

            // The host prints one line per drawn text, giving its string and its position.
            string show = _host.Run("px-SV-Show");
            Assert.Contains("text \"8xM16x65\" at (55,2,0)", show);
            Assert.Contains("text \"4xM12x50\" at (5,52,0)", show);
            // REGEN must redraw the markers exactly once each, which gives two text lines for two
            // joints.
            string regen = _host.Run("REGEN");
            Assert.Contains("text \"8xM16x65\" at (55,2,0)", regen);
            Assert.Equal(2, regen.Split('\n').Count(z => z.Contains("text")));
            // Hiding the markers and then regenerating must leave no text at all.
            Assert.DoesNotContain("text", _host.Run("px-SV-Hide", "REGEN"));
            // The LISP form of the command shows the markers the same way the typed command does.
            Assert.Contains("text \"4xM12x50\" at (5,52,0)", _host.Run("(px-SV-Show)"));
            Assert.DoesNotContain("text", _host.Run("px-SV-Hide", "REGEN"));
        }

        [Fact]
        public void SvGet_gives_the_bolting_of_DN100_PN16_and_nothing_for_an_unknown_DN()
        {
            // DN 100 at PN 16 resolves to eight M16 bolts on a 180 bolt circle, and its Name then
            // keys the bolt and washer tables.
            var flansch = mInitialize._SVFlanschdatas.GetBy_DN_PN(100, 16);
            Assert.Equal(("M16", 8, 180.0), (flansch.Name, flansch.Anzahl, flansch.LockkreisDRM));
            var sv = mInitialize._SVdatas.GetBy_Name(flansch.Name);
            Assert.Equal((15.0, 5.0, 190.0, 2.0, "DIN 934"), (sv.Mutter_Länge, sv.Schraube_Länge_delta, sv.Schraube_Länge_max, sv.Steigung, sv.DIN_Mutter));
            var scheibe = mInitialize._SCEdatas.GetBy_Name(flansch.Name);
            Assert.Equal((3.0, "DIN 125 Form A"), (scheibe.Dicke, scheibe.DIN));
            // A DN missing from the table gives null rather than throwing.
            Assert.Null(mInitialize._SVFlanschdatas.GetBy_DN_PN(99, 16));
        }

        [Fact]
        public void Default_bolting_of_PN100_and_PN65_flanges_and_the_M20_washer_follow_EN_1092_1_and_DIN_125()
        {
            // Both data file paths are redirected into the temp folder; the files there are
            // deleted once the two tables are in memory, so the asserts check what the tables hold
            // after construction with true.
            var reg = new meldaNix.pxRegistry.PX_RegistryRead(mInitialize._pipeVersion)
                { FLANSCHSVDATA = Path.Combine(Path.GetTempPath(), "f20flansch.xml"), SCHEIBENDATAFILE = Path.Combine(Path.GetTempPath(), "f20scheibe.xml") };
            var flansch = new meldaNix.FlanschSVData.Flansch_SV_Datas(true, reg);
            var scheibe = new meldaNix.ScheibeData.Scheibe_Datas(true, reg).GetBy_Name("M20");
            File.Delete(reg.FLANSCHSVDATA); File.Delete(reg.SCHEIBENDATAFILE);
            // F formats one record as count x name followed by the bolt circle; for example, DN
            // 100 at PN 100 gives "8xM24 180".
            Func<int, int, string> F = (dn, pn) => { var d = flansch.GetBy_DN_PN(dn, pn); return d.Anzahl + "x" + d.Name + " " + d.LockkreisDRM; };
            Assert.Equal(new[] { "4xM16 90", "4xM16 100", "4xM20 110", "4xM20 125", "4xM24 145", "8xM24 170", "8xM24 180", "8xM27 210", "8xM30 250", "12xM30 290", "12xM33 360", "12xM36 430" },
                new[] { 20, 25, 32, 40, 50, 65, 80, 100, 125, 150, 200, 250 }.Select(dn => F(dn, 100)));
            // At PN 65 only DN 50 to 150 are checked.
            Assert.Equal(new[] { "4xM20 135", "8xM20 160", "8xM20 170", "8xM24 200", "8xM27 240", "8xM30 280" }, new[] { 50, 65, 80, 100, 125, 150 }.Select(dn => F(dn, 65)));
            // The M20 washer has inner diameter 21, outer diameter 37 and thickness 3.
            Assert.Equal((21.0, 37.0, 3.0), (scheibe.DI, scheibe.DA, scheibe.Dicke));
        }

        [Fact]
        public void SvStk_sums_washers_nuts_and_bolts_of_all_joints()
        {
            // Three joints with one block each: two M16 joints with 8 and 4 bolts, and one M20
            // joint with 4.
            var ids = Blöcke(new Point3d(0, 0, 0), new Point3d(100, 0, 0), new Point3d(200, 0, 0));
            SVTool.AddToDictionary("8xM16x65", Teil(ids, 0, 1));
            SVTool.AddToDictionary("4xM20x80", Teil(ids, 1, 1));
            SVTool.AddToDictionary("4xM16x65", Teil(ids, 2, 1));

            meldaNix.SVdata.SV_Stückliste stk = null;
            // Capture returns the printed text, while the returned list is kept separately so that
            // both can be compared.
            string text = HostFixture.Capture(() => stk = SVTool.CreateStückliste(true));
            // Each row is count, type and name, with the length appended for bolts, then DIN; rows
            // are sorted so creation order does not matter, and 8 + 4 M16 bolts give 12 of each
            // M16 part.
            var zeilen = stk.Select(d => d.Anzahl + " " + d.TypeName + " " + d.Name + (d is meldaNix.SVdata.stkSchraube b ? "x" + b.Länge : "") + " " + d.DIN).OrderBy(z => z);
            Assert.Equal(new[] { "12 Mutter M16 DIN 934", "12 Scheibe M16 DIN 125 Form A", "12 Schraube M16x65 DIN 934",
                "4 Mutter M20 DIN 934", "4 Scheibe M20 DIN 125 Form A", "4 Schraube M20x80 DIN 934" }, zeilen);
            // The printed table separates its columns with tabs.
            Assert.Contains("12\tSchraube\tM16x65\tDIN 934", text);
        }

        [Fact]
        public void SvBeschriften_labels_each_joint_in_each_viewport_of_the_layout()
        {
            // The second joint holds two blocks, at (100,0) and (100,40); the expected labels sit
            // at its first block's insertion point.
            var ids = Blöcke(new Point3d(0, 0, 0), new Point3d(100, 0, 0), new Point3d(100, 40, 0));
            SVTool.AddToDictionary("8xM16x65", Teil(ids, 0, 1));
            SVTool.AddToDictionary("4xM20x80", Teil(ids, 1, 2));
            // This is the handle of the last block made, so anything in paper space newer than it
            // is removed afterwards.
            long vorher = ids[2].Handle.Value;
            // TILEMODE 0 switches to the layout, where the viewports are added.
            Application.SetSystemVariable("TILEMODE", 0);
            try
            {
                using (var t = Db.TransactionManager.StartTransaction())
                {
                    var ps = (BlockTableRecord)t.GetObject(SymbolUtilityServices.GetBlockPaperSpaceId(Db), OpenMode.ForWrite);
                    // Both viewports use scale 0.5 (80/160 and 60/120); the first views (50,20)
                    // and the second views the origin.
                    foreach (var vp in new[] {
                        new Viewport { CenterPoint = new Point3d(100, 100, 0), Width = 100, Height = 80, ViewCenter = new Point2d(50, 20), ViewHeight = 160 },
                        new Viewport { CenterPoint = new Point3d(250, 100, 0), Width = 60, Height = 60, ViewHeight = 120 } })
                    { ps.AppendEntity(vp); t.AddNewlyCreatedDBObject(vp, true); }
                    t.Commit();
                }
                // Each joint gets one MLeader per viewport; in the first viewport the block at
                // (0,0) maps to (100 + (0−50)·0.5, 100 + (0−20)·0.5) = (75,90).
                SVTool.Beschriftung();
                using (var t = Db.TransactionManager.StartTransaction())
                {
                    var ps = (BlockTableRecord)t.GetObject(SymbolUtilityServices.GetBlockPaperSpaceId(Db), OpenMode.ForRead);
                    var objekte = ps.Cast<ObjectId>().Select(i => t.GetObject(i, OpenMode.ForRead)).ToList();
                    // The fixed 17.6777 is subtracted from both coordinates of each text location
                    // before rounding to three places, leaving the mapped insertion point.
                    var labels = objekte.OfType<MLeader>()
                        .Select(m => m.MText.Contents + " " + Math.Round(m.TextLocation.X - 17.6777, 3) + "," + Math.Round(m.TextLocation.Y - 17.6777, 3)).ToList();
                    // With two joints there must be two labels for each viewport found in paper
                    // space.
                    Assert.Equal(2 * objekte.OfType<Viewport>().Count(), labels.Count);
                    // Subset requires each produced label to be one of these four
                    // name-and-position strings.
                    Assert.Subset(new HashSet<string>(labels), new HashSet<string> { "4xM20x80 125,90", "4xM20x80 300,100", "8xM16x65 250,100", "8xM16x65 75,90" });
                }
            }
            finally { PapierbereichZurück(vorher); }
        }

        [Fact]
        public void SvBeschriften_labels_the_joints_whose_first_object_is_a_block_and_skips_the_others()
        {
            var ids = Blöcke(new Point3d(0, 0, 0), new Point3d(100, 0, 0));
            var linie = new ObjectIdCollection();
            using (var t = Db.TransactionManager.StartTransaction())
            {
                var l = new Line(new Point3d(0, 0, 0), new Point3d(10, 0, 0));
                linie.Add(((BlockTableRecord)t.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(Db), OpenMode.ForWrite)).AppendEntity(l));
                t.AddNewlyCreatedDBObject(l, true);
                // Erasing the first block leaves 8xM16x65 with a dead first object, 4xM12x50 gets
                // no objects, and 4xM24x90 gets only a line.
                t.GetObject(ids[0], OpenMode.ForWrite).Erase();
                t.Commit();
            }
            SVTool.AddToDictionary("8xM16x65", Teil(ids, 0, 1));
            SVTool.AddToDictionary("4xM20x80", Teil(ids, 1, 1));
            SVTool.AddToDictionary("4xM12x50", new ObjectIdCollection());
            SVTool.AddToDictionary("4xM24x90", linie);
            // The line is the newest object made here, so its handle bounds the cleanup.
            long vorher = linie[0].Handle.Value;
            Application.SetSystemVariable("TILEMODE", 0);
            try
            {
                SVTool.Beschriftung();
                using (var t = Db.TransactionManager.StartTransaction())
                {
                    var objekte = ((BlockTableRecord)t.GetObject(SymbolUtilityServices.GetBlockPaperSpaceId(Db), OpenMode.ForRead)).Cast<ObjectId>().Select(i => t.GetObject(i, OpenMode.ForRead)).ToList();
                    // Only 4xM20x80, whose first object is a live block reference, is labelled,
                    // once per viewport.
                    Assert.Equal(Enumerable.Repeat("4xM20x80", objekte.OfType<Viewport>().Count()), objekte.OfType<MLeader>().Select(m => m.MText.Contents));
                }
            }
            finally { PapierbereichZurück(vorher); }
        }

        [Fact]
        public void ExportGAEB_keeps_ampersands_and_angle_brackets_of_the_texts_and_the_settings()
        {
            // Settings.Default is shared by every scenario, so each GAEB scenario sets the values
            // it checks.
            var st = meldaNix.Properties.Settings.Default;
            st.Auftraggeber = "Müller & Söhne"; st.ProjektName = "Pumpwerk <Nord>";
            // The detail line, the outline text and the settings all carry &, < and >, which must
            // come back as literal characters after the XML is loaded.
            var items = new GAEB_Items { new GAEB_Item(new List<string> { "BENENNUNG: Flansch & Dichtung <DN100>" }, "Flansch & Dichtung, DN100()", 2, 1, 11) };
            string datei = Path.Combine(Path.GetTempPath(), "f20gaeb.x81");
            items.WriteTo(datei, "ANLAGE.dwg");
            var x = XDocument.Load(datei);
            File.Delete(datei);
            // Elements are looked up in the GAEB DA XML 3.2 namespace for exchange phase 81.
            XNamespace g = "http://www.gaeb.de/GAEB_DA_XML/DA81/3.2";
            Assert.Equal(("Müller & Söhne", "Pumpwerk <Nord>"), (x.Descendants(g + "Name1").Single().Value, x.Descendants(g + "LblPrj").Single().Value));
            Assert.Equal("BENENNUNG: Flansch & Dichtung <DN100>", x.Descendants(g + "DetailTxt").Descendants(g + "span").Single().Value);
            Assert.Equal("Flansch & Dichtung, DN100()", x.Descendants(g + "TextOutlTxt").Single().Value);
        }

        [Fact]
        public void GAEB_sample_writer_without_a_file_name_writes_into_the_temp_folder()
        {
            string datei = Path.Combine(Path.GetTempPath(), "GeabTest.x81");
            // Deleting the file first ensures that the file read below comes from this
            // construction.
            File.Delete(datei);
            // The parameterless constructor writes the sample file itself.
            new GAEB_Writer();
            Assert.Equal(2, XDocument.Load(datei).Descendants(XName.Get("Item", "http://www.gaeb.de/GAEB_DA_XML/DA81/3.2")).Count());
            File.Delete(datei);
        }

        [Fact]
        public void ExportGAEB_writes_an_X81_file_with_one_position_per_record_and_the_project_settings()
        {
            var st = meldaNix.Properties.Settings.Default;
            st.Auftraggeber = "Stadtwerke Nord"; st.ProjektName = "Pumpwerk 3"; st.ProjektNummer = "P-4711"; st.LVName = "Rohrleitungen"; st.LVNummer = "LV-01";
            // After the texts come quantity, position number and ID, as the Item asserts show: 12,
            // 1, 11 becomes RNoPart 1, ID ID11 and Qty 12.
            var items = new GAEB_Items
            {
                new GAEB_Item(new List<string> { "BENENNUNG: Schraube, M16x65", "NORM: DIN 934" }, "Schraube, M16x65, DN()", 12, 1, 11),
                new GAEB_Item(new List<string> { "BENENNUNG: Mutter, M16", "NORM: DIN 934" }, "Mutter, M16, DN()", 12, 2, 12)
            };
            string datei = Path.Combine(Path.GetTempPath(), "p4gaeb.x81");
            items.WriteTo(datei, "ANLAGE.dwg");

            var x = XDocument.Load(datei);
            File.Delete(datei);
            XNamespace g = "http://www.gaeb.de/GAEB_DA_XML/DA81/3.2";
            // DP carries the exchange phase 81.
            Assert.Equal("81", x.Descendants(g + "DP").Single().Value);
            // Project number, name and client go to NamePrj, LblPrj and Name1, and the
            // bill-of-quantities number and name go to BoQInfo Name and LblTx.
            Assert.Equal(("P-4711", "Pumpwerk 3", "Stadtwerke Nord", "LV-01", "Rohrleitungen"), (x.Descendants(g + "NamePrj").Single().Value, x.Descendants(g + "LblPrj").Single().Value,
                x.Descendants(g + "Name1").Single().Value, x.Descendants(g + "BoQInfo").Single().Element(g + "Name").Value, x.Descendants(g + "BoQInfo").Single().Element(g + "LblTx").Value));
            var pos = x.Descendants(g + "Item").ToList();
            Assert.Equal(new[] { "1 ID11 12", "2 ID12 12" }, pos.Select(p => p.Attribute("RNoPart").Value + " " + p.Attribute("ID").Value + " " + p.Element(g + "Qty").Value));
            // Each detail line becomes its own span, in order.
            Assert.Equal(new[] { "BENENNUNG: Mutter, M16", "NORM: DIN 934" }, pos[1].Descendants(g + "DetailTxt").Descendants(g + "span").Select(e => e.Value));
            Assert.Equal("Schraube, M16x65, DN()", pos[0].Descendants(g + "TextOutlTxt").Single().Value);
        }

        [Fact]
        public void Without_licence_the_gated_jobs_store_read_and_write_nothing()
        {
            var ids = Blöcke(new Point3d(0, 0, 0));
            // The gated commands run in a row in one session: add by handle, get, the typed and
            // LISP parts lists, and export.
            string aus = _host.Run("(px-SV-Add \"8xM16x65\" (list <" + ids[0].Handle + ">))", "(px-SV-Get 100 16)", "px-SV-Stk", "(px-SV-Stk)",
                "(pxExportGAEB (((\"ANZ\" . \"4\") (\"BENENNUNG\" . \"Mutter, M16\") (\"DN1\" . \"\") (\"HERSTELLER\" . \"\"))))");
            // Blöcke cleared the dictionary, so an empty result means px-SV-Add stored nothing.
            Assert.Empty(SVTool.ReadFromDictionary());
            // Carriage returns are stripped so the expected transcript matches on any platform.
            aus = aus.Replace("\r", "");
            // Get returns nil, the typed parts list prints nothing, and its LISP form returns an
            // empty list.
            Assert.Contains("Command: (px-SV-Get 100 16)\nnil\nCommand: px-SV-Stk\nCommand: (px-SV-Stk)\n()\n", aus);
            // The export prints the licence message and then returns nil.
            Assert.Contains("** pipeXPRESS\nFür dieses Programm liegt keine gültige Lizenz vor.\nnil", aus);
        }

        [Fact]
        public void SvShow_draws_the_joint_blocks_themselves_besides_the_name()
        {
            var ids = Blöcke(new Point3d(0, 0, 0), new Point3d(100, 0, 0));
            SVTool.AddToDictionary("8xM16x65", Teil(ids, 0, 2));
            try
            {
                // REGEN is needed to get the host's per-entity regen lines.
                string regen = _host.Run("px-SV-Show", "REGEN");
                // Each joint block must be among the drawables, besides the name text.
                foreach (ObjectId id in ids) Assert.Contains("regen " + id.Handle + ": drawable BlockReference", regen);
            }
            finally { _host.Run("px-SV-Hide"); }
        }

        [Fact]
        public void Marking_applies_only_to_the_blocks_of_joints()
        {
            var ids = Blöcke(new Point3d(0, 0, 0), new Point3d(100, 0, 0));
            SVTool.AddToDictionary("8xM16x65", Teil(ids, 0, 1));
            // Showing the joints applies the marking, and hiding them in finally leaves later
            // scenarios unmarked.
            _host.Run("px-SV-Show");
            try
            {
                using (var t = Db.TransactionManager.StartTransaction())
                {
                    Assert.True(Markierung.GetInstance.IsApplicable(t.GetObject(ids[0], OpenMode.ForRead)));
                    // The second block belongs to no joint, so the marking does not apply to it.
                    Assert.False(Markierung.GetInstance.IsApplicable(t.GetObject(ids[1], OpenMode.ForRead)));
                }
            }
            finally { _host.Run("px-SV-Hide"); }
        }
    }
}
