/*
 * Drives the plug-in's layer handling inside the shared host. LISP functions are called through
 * the session with answers queued for their prompts, and the command classes behind
 * licence-checked commands are called directly. Most tests run on a new drawing and check the
 * current layer and colour, the drawing dump (layers, PXLEITUNGLAYERS and PXBASICLAYERS xrecords,
 * block references) and, once, the registry. A modal dialog is answered through the fixture's Idle
 * handler, and the palette's control is reached by reflection and clicked.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Host;
using AcObjectExtensions;
using meldaNix.LayerHandling.UI;
using meldaNix.pxLayer;
using meldaNix.pxRegistry;
using meldaNix.ToolMain;
using Xunit;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace meldaNix.Tests
{
    /// <summary>Line layers and basic layers, each job on a new drawing.</summary>
    [Collection("host")]
    public class LayerTests
    {
        readonly HostFixture _host;
        public LayerTests(HostFixture host) { _host = host; }

        /// <summary>Calls a LISP function in the host; the answers go to its prompts. Gives the printed result.</summary>
        string Lisp(string _expr, params string[] _antworten)
        {
            // Answers are queued before the call, so the prompts of that call read them in order.
            _host.Session.Answer(_antworten);
            string _ret = null;
            // The console output is discarded; only the value printed as the LISP result is
            // returned.
            HostFixture.Capture(() => _ret = _host.Session.CallLisp(_expr));
            return _ret;
        }

        static T Lesen<T>(Database _db, ObjectId _id) where T : DBObject
        {
            // Each read uses its own short transaction, so callers need no transaction of their
            // own.
            using (Transaction _tr = _db.TransactionManager.StartTransaction())
                return (T)_tr.GetObject(_id, OpenMode.ForRead);
        }

        /// <summary>
        /// The name of the layer whose id is the database's current layer.
        /// </summary>
        static string Clayer(Database _db) => Lesen<LayerTableRecord>(_db, _db.Clayer).Name;

        /// <summary>
        /// Text dump of the whole drawing that the assertions search for fixed lines.
        /// </summary>
        static string Zeichnung(Database _db) => Dump.Of(_db);

        /// <summary>Adds entities to a block definition (or model space when the name is null).</summary>
        static ObjectId Hinzufuegen(Database _db, string _block, params Entity[] _ents)
        {
            using (Transaction _tr = _db.TransactionManager.StartTransaction())
            {
                BlockTable _bt = (BlockTable)_tr.GetObject(_db.BlockTableId, OpenMode.ForWrite);
                BlockTableRecord _btr;
                // A null block name selects model space, an existing block is reused, and any
                // other name creates a new block definition.
                if (_block == null) _btr = (BlockTableRecord)_tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(_db), OpenMode.ForWrite);
                else if (_bt.Has(_block)) _btr = (BlockTableRecord)_tr.GetObject(_bt[_block], OpenMode.ForWrite);
                else { _btr = new BlockTableRecord { Name = _block }; _bt.Add(_btr); _tr.AddNewlyCreatedDBObject(_btr, true); }
                // Returns the id of the last entity appended, or ObjectId.Null when no entity is
                // given.
                ObjectId _id = ObjectId.Null;
                foreach (Entity _e in _ents) { _id = _btr.AppendEntity(_e); _tr.AddNewlyCreatedDBObject(_e, true); }
                // Committed so that later reads and LISP calls see the entities.
                _tr.Commit();
                return _id;
            }
        }

        [Fact]
        public void Line_layers_come_from_the_settings_and_are_picked_by_number_and_by_name()
        {
            HostFixture.InNewDrawing(_db =>
            {
                // The typed answer "3" picks line layer 3 and makes L-03 current.
                Assert.Equal("3", Lisp("(pxSelectLeitung)", "3"));
                Assert.Equal("L-03", Clayer(_db));
                // With the number given as an argument there is no prompt; L-05 becomes current
                // and the current colour becomes 5 as well.
                Assert.Equal("\"L-05\"", Lisp("(pxGetOrCreateLeitungLayer 5)"));
                Assert.Equal("L-05", Clayer(_db));
                Assert.Equal(5, _db.Cecolor.ColorIndex);
                // The result is L-06, the layer of the typed answer, not of the argument 4.
                Assert.Equal("\"L-06\"", Lisp("(pxSetLeitungLayer 4)", "6"));
                Assert.Equal("7", Lisp("(pxGetLeitungLayerByName \"L-07\")"));
                // The default settings hold 10 line layers, so a line layer created by name
                // becomes number 11.
                Assert.Equal("\"Neue Leitung\"", Lisp("(pxCreateLeitungLayerByName \"Neue Leitung\")"));
                // The lookup by name ignores case: "NEUE LEITUNG" finds "Neue Leitung".
                Assert.Equal("11", Lisp("(pxGetLeitungLayerByName \"NEUE LEITUNG\")"));

                // pxSetLtgLay (behind the licence check): lists the line layers, gives the layer of the number typed
                string _layer = null;
                _host.Session.Answer("2");
                // The captured output is the listing of line layers; the return value is the layer
                // picked.
                string _liste = HostFixture.Capture(() => _layer = clLayerManagement.cmdGetSetLeitungLay());
                Assert.Equal("L-02", _layer);
                // Listing lines take the form number, tab, name, then the description in
                // parentheses; the layer made by name has no description and shows only its name.
                Assert.Contains("10\tL-10(Leitung 10)", _liste);
                Assert.Contains("11\tNeue Leitung", _liste);

                // a cancelled number prompt
                Assert.Equal("-1", Lisp("(pxSelectLeitung)", "*CANCEL*"));
                Assert.Equal("nil", Lisp("(pxGetOrCreateLeitungLayer)", "*CANCEL*"));
                // Neither cancelled call changed the current layer set earlier.
                Assert.Equal("L-05", Clayer(_db));

                string _dump = Zeichnung(_db);
                Assert.Contains("Layer L-03 colour=3 on \"Leitung 03\"", _dump);
                Assert.Contains("Layer L-05 colour=5 on \"Leitung 05\"", _dump);
                // Each line-layer number has its own xrecord holding the name, the colour and the
                // description.
                Assert.Contains("Xrecord PXLEITUNGLAYERS/1 = (1 \"L-01\") (90 -65536) (1 \"Leitung 01\")", _dump);
                // The layer made by name is stored with colour 7 and an empty description.
                Assert.Contains("Xrecord PXLEITUNGLAYERS/11 = (1 \"Neue Leitung\") (90 7) (1 \"\")", _dump);
                Assert.Contains("Xrecord PXBASICLAYERS/Hilfspunkte = (1 \"PX-Hilfspunkte\") (90 1)", _dump);
            });
        }

        [Fact]
        public void PxSetLtgLay_makes_the_chosen_line_layer_current_with_its_colour()
        {
            // what the licensed branch of pxSetLtgLay does, on a new drawing whose layer settings were never written
            HostFixture.InNewDrawing(_db =>
            {
                // Run first, so the layer settings exist before the number prompt reads them.
                LispFunctions.CheckOrSetLayerVorgaben();
                string _layer = null;
                _host.Session.Answer("4");
                HostFixture.Capture(() => _layer = clLayerManagement.cmdGetSetLeitungLay());
                // Making the chosen layer current also sets the current colour to that layer's
                // number, 4.
                clLayerManagement.cmdGetLayer(_layer).SetToCurrentLayer(_db);
                Assert.Equal("L-04", Clayer(_db));
                Assert.Equal(4, _db.Cecolor.ColorIndex);
                Assert.Contains("Layer L-04 colour=4 on \"Leitung 04\"", Zeichnung(_db));

                // a cancelled number prompt gives no layer, even where a line layer number 0 exists
                Lisp("(pxGetOrCreateLeitungLayer 0)");
                _host.Session.Answer("*CANCEL*");
                HostFixture.Capture(() => _layer = clLayerManagement.cmdGetSetLeitungLay());
                Assert.Null(_layer);
            });
        }

        [Fact]
        public void Basic_layer_is_created_and_made_current_with_its_colour_and_saved_to_the_registry()
        {
            HostFixture.InNewDrawing(_db =>
            {
                // The use "ISO-Kreise" gives the layer PX-ISO-Kreise, which becomes current; the
                // current colour becomes 5 although the layer itself is created with colour 7, as
                // the dump below shows.
                Assert.Equal("\"PX-ISO-Kreise\"", Lisp("(pxGetOrCreateBasicLayer \"ISO-Kreise\")"));
                Assert.Equal("PX-ISO-Kreise", Clayer(_db));
                Assert.Equal(5, _db.Cecolor.ColorIndex);
                Assert.Equal("8", Lisp("(pxGetBasicLayerColor \"3D-Geometrie\")"));
                // Looking up a basic layer returns its name but leaves the current layer as it
                // was.
                Assert.Equal("\"PX-Hilfspunkte\"", Lisp("(pxGetBasicLayer \"Hilfspunkte\")"));
                Assert.Equal("PX-ISO-Kreise", Clayer(_db));
                // a use not yet known gets the name given, colour 7
                Assert.Equal("\"PX-Achsen\"", Lisp("(pxGetBasicLayer \"Achsen\" \"PX-Achsen\")"));
                string _dump = Zeichnung(_db);
                Assert.Contains("Layer PX-ISO-Kreise colour=7 on \"ISO-Kreise\"", _dump);
                Assert.Contains("Layer PX-Achsen colour=7 on \"Achsen\"", _dump);
                Assert.Contains("Xrecord PXBASICLAYERS/Achsen = (1 \"PX-Achsen\") (90 7)", _dump);

                // SaveToRegistry, under a version key of the test's own
                const string _version = "WS-PIPE-LAYERTEST";
                try
                {
                    clBasicLayersCollection _basis = new clBasicLayersCollection(true);
                    clBasicLayer _kreise = _basis.GetLeitungLayer("ISO-Kreise", "");
                    _kreise.LayerName = "Kreise"; _kreise.Color = 6;
                    // The changed name and colour are written under the test key and then read
                    // back through a new reader.
                    _basis.SaveToRegistry(new PX_RegistryRead(_version));
                    PX_RegistryRead _reg = new PX_RegistryRead(_version);
                    Assert.Equal("Kreise", _reg.CIRCLE_LAYER);
                    Assert.Equal(6, _reg.ColCIRCLE);
                    // An entry left unchanged is saved with its default name.
                    Assert.Equal("PX-3D-Geometrie", _reg.D3_LAYER);
                }
                finally { Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(PX_RegistryRead.RegistryBasis + _version, false); }
            });
        }

        [Fact]
        public void Block_entities_are_put_on_the_basic_layers_by_kind()
        {
            // a new drawing whose layer settings were never written: the function sets them up itself
            HostFixture.InNewDrawing(_db =>
            {
                using (Transaction _tr = _db.TransactionManager.StartTransaction())
                {
                    // _HELPPOINT is created and committed first, so the block line below can be
                    // placed on it.
                    LayerTable _lt = (LayerTable)_tr.GetObject(_db.LayerTableId, OpenMode.ForWrite);
                    LayerTableRecord _hp = new LayerTableRecord { Name = "_HELPPOINT" };
                    _lt.Add(_hp); _tr.AddNewlyCreatedDBObject(_hp, true); _tr.Commit();
                }
                // A solid with an explicit colour, ACI 1, to set against the plain solid added
                // after it.
                Solid3d _rot = new Solid3d { Layer = "0" }; _rot.Color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, 1);
                Hinzufuegen(_db, "BAUTEIL", new DBPoint(new Point3d(0, 0, 0)), new Line(Point3d.Origin, new Point3d(10, 0, 0)),
                    new Line(Point3d.Origin, new Point3d(0, 10, 0)) { Layer = "_HELPPOINT" }, new Arc(Point3d.Origin, 5, 0, Math.PI),
                    new Circle(Point3d.Origin, Vector3d.ZAxis, 3), new Solid3d(), _rot);

                Assert.Equal("nil", Lisp("(pxMnuBlockBauteilSetLayers \"BAUTEIL\")"));

                // Keeps only the dump text after the "Block BAUTEIL" heading, so matches come from
                // this block.
                string _block = Zeichnung(_db).Split(new[] { "Block BAUTEIL" }, StringSplitOptions.None)[1];
                // Points and entities on _HELPPOINT go to PX-Hilfspunkte with colour 1; lines and
                // arcs go to PX-ISO-Linien with 3; circles go to PX-ISO-Kreise with 5.
                Assert.Contains("DBPoint layer=PX-Hilfspunkte colour=1 ", _block);
                Assert.Contains("Line layer=PX-ISO-Linien colour=3 (0,0,0)-(10,0,0)", _block);
                Assert.Contains("Line layer=PX-Hilfspunkte colour=1 (0,0,0)-(0,10,0)", _block);
                Assert.Contains("Arc layer=PX-ISO-Linien colour=3 ", _block);
                Assert.Contains("Circle layer=PX-ISO-Kreise colour=5 ", _block);
                // Both solids go to PX-3D-Geometrie; the plain one shows colour 8 and the one set
                // to colour 1 keeps it.
                Assert.Contains("Solid3d layer=PX-3D-Geometrie colour=8", _block);
                Assert.Contains("Solid3d layer=PX-3D-Geometrie colour=1", _block);
            });
        }

        [Fact]
        public void Layer_dialog_changes_the_line_layer_assignment_and_renames_the_layer_in_the_drawing()
        {
            HostFixture.InNewDrawing(_db =>
            {
                Lisp("(pxGetOrCreateLeitungLayer 2)");
                ObjectId _linie = Hinzufuegen(_db, null, new Line(Point3d.Origin, new Point3d(5, 5, 0)) { Layer = "L-02" });
                // Hinzufuegen returns the entity id, so the line's OwnerId is used to get the id
                // of the ROHR block definition.
                ObjectId _rohr = Lesen<Line>(_db, Hinzufuegen(_db, "ROHR", new Line(Point3d.Origin, new Point3d(1, 0, 0)))).OwnerId;
                ObjectId _brId = Hinzufuegen(_db, null, new BlockReference(Point3d.Origin, _rohr));
                using (Transaction _tr = _db.TransactionManager.StartTransaction())
                {
                    BlockReference _ref = (BlockReference)_tr.GetObject(_brId, OpenMode.ForWrite);
                    AttributeReference _att = new AttributeReference { Tag = "LTGNR", TextString = "L-02" };
                    _ref.AttributeCollection.AppendAttribute(_att); _tr.AddNewlyCreatedDBObject(_att, true);
                    ((LayerTableRecord)_tr.GetObject(_db.dtGetLayerTableRecordId(_tr, "L-02"), OpenMode.ForWrite)).IsLocked = true;
                    _tr.Commit();
                }

                // pxLayerSettings (behind the licence check): the dialog edits number 2 and the colour of number 3
                int _zeilen = 0;
                // Registered before the command, because the dialog is modal and can only be
                // answered from the Idle loop while it shows.
                HostFixture.AnswerDialog(f => f is pxLayerNamenZuordnung, f =>
                {
                    DataGridView _grid = f.Controls.OfType<DataGridView>().First();
                    _zeilen = _grid.Rows.Count;
                    // Row 0 is number 1, so row 1 is number 2 and row 2 is number 3; cell 1 holds
                    // the name and cell 2 the colour.
                    _grid.Rows[1].Cells[1].Value = "L-02-Heizung";
                    _grid.Rows[2].Cells[2].Value = "6";
                    f.AcceptButton.PerformClick();
                });
                clLayerManagement.cmdLayerConfig(mInitialize._pipeVersion);

                // Checked only after the command returns, since the handler runs inside the
                // command.
                Assert.Equal(11, _zeilen);
                string _dump = Zeichnung(_db);
                Assert.Contains("Xrecord PXLEITUNGLAYERS/2 = (1 \"L-02-Heizung\") (90 2) (1 \"Leitung 02\")", _dump);
                Assert.Contains("Xrecord PXLEITUNGLAYERS/3 = (1 \"L-03\") (90 6) (1 \"Leitung 03\")", _dump);
                // The model-space line moved from L-02 to the new name.
                Assert.Equal("L-02-Heizung", Lesen<Line>(_db, _linie).Layer);
                // The LTGNR attribute holding the old layer name now holds the new one.
                Assert.Contains("LTGNR=L-02-Heizung", _dump);
                // The locked layer L-02 still exists with colour 2 and stays locked.
                Assert.Contains("Layer L-02 colour=2 on locked", _dump);
                Assert.Equal("2", Lisp("(pxGetLeitungLayerByName \"L-02-Heizung\")"));
            });
        }

        [Fact]
        public void Palette_lists_the_line_layers_and_its_button_inserts_the_legend_or_updates_it()
        {
            HostFixture.InNewDrawing(_db =>
            {
                Lisp("(pxGetOrCreateLeitungLayer 1)");
                Lisp("(pxGetOrCreateLeitungLayer 4)");

                // pxLeitungLayerPalette (behind the licence check)
                clLayerManagement.cmdLayerPalette(mInitialize._pipeVersion);
                // The palette's control is held in a private static field, so it is read by
                // reflection.
                ucLayerLeitungSelect _control = (ucLayerLeitungSelect)typeof(clLayerManagement)
                    .GetField("_control", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
                _control.Refresh();
                ListBox _liste = _control.Controls.OfType<ListBox>().First();
                // The list shows all 10 configured line layers, not only L-01 and L-04, which
                // exist in the drawing.
                Assert.Equal(10, _liste.Items.Count);
                // Item 3 is number 4, written as the number, two spaces, the name, then the
                // description in parentheses.
                Assert.Equal("4  L-04 (Leitung 04)", _liste.Items[3].ToString());

                // a click on a line layer, as the palette's event comes in AutoCAD, makes it current
                _liste.SelectedIndex = 0;
                // OnClick is protected, so it is invoked by reflection, and inside the application
                // context as the palette's event comes in AutoCAD.
                _host.Session.InApplicationContext(() => typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(_liste, new object[] { EventArgs.Empty }));
                Assert.Equal("L-01", Clayer(_db));

                // The answer is the insertion point of the legend.
                _host.Session.Answer("100,50");
                HostFixture.Capture(() => _control.cmd_LayerLeitungLegende.PerformClick());
                string _dump = Zeichnung(_db);
                // Inside the legend block, L-04 sits at the origin and L-01 ten units above it,
                // each carrying its name and description as attributes.
                Assert.Contains("BlockReference layer=L-04 colour=BYLAYER block=PX_LAYERLEGENDE at (0,0,0) rot=0 scale=1,1,1 normal=(0,0,1) LAYERNAME=L-04 LAYERBESCHREIBUNG=Leitung 04", _dump);
                Assert.Contains("BlockReference layer=L-01 colour=BYLAYER block=PX_LAYERLEGENDE at (0,10,0) rot=0 scale=1,1,1 normal=(0,0,1) LAYERNAME=L-01 LAYERBESCHREIBUNG=Leitung 01", _dump);
                // The legend is an anonymous block *L1 inserted at the picked point.
                Assert.Contains("block=*L1 at (100,50,0)", _dump);

                // a second legend with one more line layer updates the legend already inserted
                Lisp("(pxGetOrCreateLeitungLayer 7)");
                // "Ja" answers the prompt to update the legend already inserted.
                _host.Session.Answer("Ja");
                HostFixture.Capture(() => _control.cmd_LayerLeitungLegende.PerformClick());
                _dump = Zeichnung(_db);
                // The legend is rebuilt as *L2 at the same point, *L1 is no longer inserted, and
                // the new layer L-07 takes the row at the origin.
                Assert.Contains("block=*L2 at (100,50,0)", _dump);
                Assert.DoesNotContain("block=*L1 at", _dump);
                Assert.Contains("BlockReference layer=L-07 colour=BYLAYER block=PX_LAYERLEGENDE at (0,0,0)", _dump.Split(new[] { "Block *L2" }, StringSplitOptions.None)[1]);
            });
        }

        [Fact]
        public void Settings_list_from_WSP_GET_REGDATA()
        {
            // Runs on the session's active drawing, not a new one, and returns the settings as a
            // nested LISP association list.
            string _liste = Lisp("(WSP-GET-REGDATA)");
            Assert.StartsWith("((\"MKL\" . ((\"FILE\" . ", _liste);
            Assert.Contains("(\"LEITUNG\" . ((\"01\" . \"1\") (\"02\" . \"2\") (\"03\" . \"3\")", _liste);
            Assert.Contains("(\"ATTRIBUTE\" . ((\"BENENNUNG\" . \"BENENNUNG\") (\"LAENGE\" . \"LAENGE1\")", _liste);
            Assert.Contains("(\"E-NUMMER\" . \"E-NUMMER\")", _liste);
            Assert.Contains("(\"LAYER_OBJEKT\" . ((\"INSERT_LAYER\" . \"PX-Bloecke\") (\"INSERT_COLOR\" . \"7\")", _liste);
            // The line layer prefix "L-" is the prefix of the names L-01 to L-10 seen above.
            Assert.Contains("(\"LAYER_LEITUNG\" . ((\"PREFIX\" . \"L-\")))", _liste);
        }
    }
}
