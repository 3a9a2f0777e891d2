/*
 * Drives the main tool through the shared host: creating and choosing the configuration file, the
 * batch run over a folder, and locking and unlocking a drawing. The tests share state that
 * outlives each test: the standard config file next to the assembly, the remembered LastConfigFile
 * setting and the active document, so each test sets these before it relies on them. Prompt
 * answers (Session.Current.Answer) and dialog answers (HostFixture.AnswerDialog) are always set up
 * before the call that asks for them. Drawings are compared through a handle-free text summary, so
 * a lock followed by an unlock can be checked by plain string equality.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Host;
using meldaNix.pxLayer;
using meldaNix.ToolMain;
using Xunit;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace meldaNix.Tests
{
    /// <summary>Main tool, batch run, configuration file, drawing lock and unlock (behind the licence check).</summary>
    [Collection("host")]
    public class MainToolTests
    {
        readonly HostFixture _host;
        public MainToolTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Folder of the assembly that holds Tool; the standard config file and the batch logs are
        /// expected there.
        /// </summary>
        static readonly string _DllDir = Path.GetDirectoryName(typeof(Tool).Assembly.Location);

        /// <summary>
        /// Depth-first search: returns the control itself if it matches, otherwise the first match
        /// found among its children in order, or null when nothing in the tree matches.
        /// </summary>
        static Control Finde(Control _c, Func<Control, bool> _passt) =>
            _passt(_c) ? _c : _c.Controls.Cast<Control>().Select(k => Finde(k, _passt)).FirstOrDefault(k => k != null);

        /// <summary>
        /// Answers the next message box with the given result; the form is matched by its type name
        /// only.
        /// </summary>
        static void MessageBoxAntwort(DialogResult _antwort) =>
            HostFixture.AnswerDialog(f => f.GetType().Name == "MessageBoxForm", f => f.DialogResult = _antwort);

        [Fact]
        public void MeldaNix_writes_the_missing_standard_config_then_offers_the_last_one()
        {
            // Removing the file and clearing the remembered name sets up the first-run case.
            File.Delete(ConfigTemplate.StandardConfigFullName);
            Properties.Settings.Default.LastConfigFile = "";
            // On the first run the tool finds no config, writes the standard one, reports it with
            // a "**" line and remembers it as the last config.
            string _erst = HostFixture.Capture(() => Tool.RunTool(false, false));
            Assert.Equal(Path.Combine(_DllDir, "meldaNix_config.xml"), ConfigTemplate.StandardConfigFullName);
            Assert.True(File.Exists(ConfigTemplate.StandardConfigFullName));
            Assert.Contains("** Die Konfiguration wurde nicht gefunden!", _erst);
            Assert.Equal(ConfigTemplate.StandardConfigFullName, Properties.Settings.Default.LastConfigFile);

            // With a remembered config the second run asks whether to reuse it; "Ja" accepts.
            Session.Current.Answer("Ja");
            string _dann = HostFixture.Capture(() => Tool.RunTool(false, false));
            Assert.Contains(ConfigTemplate.StandardConfigFullName, _dann);
            Assert.Contains("Möchten Sie die zuletzt gewählte Konfiguration erneut verwenden?", _dann);
            // No "**" marker this time means no error was reported.
            Assert.DoesNotContain("**", _dann);
            Session.Current.Answer("Ja");
            ConfigTemplate _conf = null;
            // With "Ja" the selection returns the remembered standard file instead of showing a
            // file dialog.
            HostFixture.Capture(() => _conf = ConfigTemplate.SelectConfig(AcApp.DocumentManager.MdiActiveDocument.Editor));
            Assert.Equal(ConfigTemplate.StandardConfigFullName, _conf.CurrentFileName);
        }

        [Fact]
        public void Config_selection_refuses_a_broken_file_and_a_cancelled_choice()
        {
            string _datei = Path.Combine(Path.GetTempPath(), "p8_kaputt_" + Guid.NewGuid().ToString("N") + ".xml");
            // An unterminated XML start tag, so loading this file must fail.
            File.WriteAllText(_datei, "<ConfigTemplate");
            Properties.Settings.Default.LastConfigFile = _datei;
            ConfigTemplate _conf = null;
            // "Ja" reuses the broken remembered file, which yields null and a load error message.
            Session.Current.Answer("Ja");
            string _aus = HostFixture.Capture(() => _conf = ConfigTemplate.SelectConfig(AcApp.DocumentManager.MdiActiveDocument.Editor));
            Assert.Null(_conf);
            Assert.Contains("beim Laden der Konfiguration!", _aus);

            // "Nein" leads to the file dialog, which is cancelled here.
            Session.Current.Answer("Nein");
            HostFixture.AnswerDialog(f => f.GetType().FullName.Contains("CommonDialog"), f => f.DialogResult = DialogResult.Cancel);
            HostFixture.Capture(() => _conf = ConfigTemplate.SelectConfig(AcApp.DocumentManager.MdiActiveDocument.Editor));
            Assert.Null(_conf);
            // A cancelled choice leaves the remembered file name as it was.
            Assert.Equal(_datei, Properties.Settings.Default.LastConfigFile);
            File.Delete(_datei);
        }

        [Fact]
        public void CreateStandardConfig_writes_the_standard_file()
        {
            File.Delete(ConfigTemplate.StandardConfigFullName);
            // Constructing with true writes the standard file on its own, without running the
            // tool.
            new ConfigTemplate(true);
            Assert.Contains("<ConfigTemplate", File.ReadAllText(Path.Combine(_DllDir, "meldaNix_config.xml")));
        }

        [Fact]
        public void Batch_runs_the_tool_over_the_chosen_drawings_and_logs_each()
        {
            string _ordner = Path.Combine(Path.GetTempPath(), "p8_batch_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_ordner);
            // The current drawing is saved twice, giving two readable drawings; c.dwg below is
            // plain text and cannot be read as a drawing.
            _host.Run("SAVEAS " + Path.Combine(_ordner, "a.dwg"), "SAVEAS " + Path.Combine(_ordner, "b.dwg"));
            File.WriteAllText(Path.Combine(_ordner, "c.dwg"), "keine Zeichnung");
            // Logs already present are recorded so the one written by this run can be found by
            // difference.
            var _alt = Directory.GetFiles(_DllDir, "pipeXPRESS_LOG_*.txt");

            // Fills the folder path into the directory dialog and presses OK; it must be
            // registered again before each batch run because every run asks for the folder.
            void OrdnerWaehlen() => HostFixture.AnswerDialog(f => f is frmsExtensions.DirectorySelector, f =>
            {
                Finde(f, c => c is TextBox).Text = _ordner;
                ((Button)Finde(f, c => c is Button && c.Text == "OK")).PerformClick();
            });
            OrdnerWaehlen();
            BatchTool.RunToolBatch();

            // Single requires exactly one new log from the first run.
            string _log = Directory.GetFiles(_DllDir, "pipeXPRESS_LOG_*.txt").Except(_alt).Single();
            string[] _zeilen = File.ReadAllLines(_log);
            // Each log line starts with the drawing path followed by a tab, one line per drawing
            // in a, b, c order.
            Assert.Equal(new[] { "a.dwg", "b.dwg", "c.dwg" }, _zeilen.Select(z => Path.GetFileName(z.Split('\t')[0])));
            Assert.DoesNotContain("*ERROR*", _zeilen[0] + _zeilen[1]);
            // The unreadable file is logged with error code 001 while the two real drawings carry
            // no error.
            Assert.Contains("*ERROR*[001]", _zeilen[2]);
            File.Delete(_log);

            // saving the drawings: one that could not be read is left as it was
            OrdnerWaehlen();
            // Passing true also saves the drawings; the unreadable file must keep its text content
            // unchanged.
            BatchTool.RunToolBatch(true);
            Assert.Equal("keine Zeichnung", File.ReadAllText(Path.Combine(_ordner, "c.dwg")));
            // Removes the logs of both runs, since the second run writes its own.
            foreach (string _l in Directory.GetFiles(_DllDir, "pipeXPRESS_LOG_*.txt").Except(_alt)) File.Delete(_l);
            Directory.Delete(_ordner, true);
        }

        /// <summary>New drawing: block FLANSCH (line, circle) inserted on line layer LTG01, a line on LTG01, a circle on ANDERE.</summary>
        static Autodesk.AutoCAD.ApplicationServices.Document SperrZeichnung()
        {
            // A fresh document for the lock tests; callers restore the previous active document
            // and rerun the init when they finish.
            var _doc = AcApp.DocumentManager.Add("");
            // Re-initialises the tool for the newly created document before the line layers are
            // saved into it.
            acMain.acMain._myInit();
            // Registers LTG01 as line layer number 1 in this drawing, which makes the entities on
            // LTG01 candidates for locking while ANDERE stays an ordinary layer.
            new clLeitungLayersCollection { new clLeitungLayer(1, "LTG01", 1, "Vorlauf") }.SaveToDrawing();
            Database _db = _doc.Database;
            using (Transaction _tr = _db.TransactionManager.StartTransaction())
            {
                AcObjectExtensions._Database.dtAddLayer(_db, _tr, "LTG01");
                AcObjectExtensions._Database.dtAddLayer(_db, _tr, "ANDERE");
                // Block FLANSCH with base point at the origin; its reference below sits at
                // (100,50,0) on LTG01.
                ObjectId _blk = AcObjectExtensions._BlockTable.dtAddBlock(_db, _tr, "FLANSCH",
                    new System.Collections.Generic.List<Entity> { new Line(new Point3d(0, 0, 0), new Point3d(10, 0, 0)), new Circle(new Point3d(5, 0, 0), Vector3d.ZAxis, 3) }, Point3d.Origin);
                BlockTableRecord _ms = AcObjectExtensions._Database.dtGetModelSpace(_db, _tr);
                AcObjectExtensions._BlockTableRecord.dtAppendEntity(_ms, _tr, new BlockReference(new Point3d(100, 50, 0), _blk) { Layer = "LTG01" });
                AcObjectExtensions._BlockTableRecord.dtAppendEntity(_ms, _tr, new Line(new Point3d(1, 2, 0), new Point3d(30, 2, 0)) { Layer = "LTG01" });
                AcObjectExtensions._BlockTableRecord.dtAppendEntity(_ms, _tr, new Circle(new Point3d(7, 7, 0), Vector3d.ZAxis, 2) { Layer = "ANDERE" });
                _tr.Commit();
            }
            return _doc;
        }

        /// <summary>Model space and block definitions as text, without handles.</summary>
        static string Inhalt(Database _db)
        {
            // Describes each entity as type, layer and geometry, groups them per block (anonymous
            // blocks as "*anonym"), and sorts both levels, so that creation order and handles do
            // not affect the result.
            using (Transaction _tr = _db.TransactionManager.StartTransaction())
            {
                string Ent(ObjectId id)
                {
                    var e = (Entity)_tr.GetObject(id, OpenMode.ForRead);
                    // For example, the LTG01 line gives "Line LTG01 (1,2,0)-(30,2,0)" and the
                    // FLANSCH reference gives "BlockReference LTG01 FLANSCH@(100,50,0)"; other
                    // entity types get only type and layer.
                    string _g = e is Line l ? l.StartPoint + "-" + l.EndPoint : e is Circle c ? c.Center + "r" + c.Radius : e is BlockReference b ? b.Name + "@" + b.Position : "";
                    // An MInsertBlock also gets its grid, e.g. " 1x1".
                    if (e is MInsertBlock m) _g += " " + m.Columns + "x" + m.Rows;
                    return e.GetType().Name + " " + e.Layer + " " + _g;
                }
                var _bt = (BlockTable)_tr.GetObject(_db.BlockTableId, OpenMode.ForRead);
                return string.Join("\n", _bt.Cast<ObjectId>().Select(id => (BlockTableRecord)_tr.GetObject(id, OpenMode.ForRead))
                    .Where(b => !b.IsLayout || b.Name == BlockTableRecord.ModelSpace)
                    .Select(b => (b.IsAnonymous ? "*anonym" : b.Name) + ": " + string.Join("; ", b.Cast<ObjectId>().Select(Ent).OrderBy(x => x))).OrderBy(x => x));
            }
        }

        [Fact]
        public void Lock_puts_blocks_and_line_layer_entities_into_a_minsert_and_unlock_restores_them()
        {
            // Remembered so the finally block can make it active again after the test drawing is
            // discarded.
            var _alt = AcApp.DocumentManager.MdiActiveDocument;
            var _doc = SperrZeichnung();
            try
            {
                Database _db = _doc.Database;
                // Snapshot taken before locking, to be compared with the state after unlocking.
                string _vorher = Inhalt(_db);

                // Locking asks twice, first at the prompt and then in a message box; both are
                // answered yes here.
                Session.Current.Answer("Ja");
                MessageBoxAntwort(DialogResult.Yes);
                HostFixture.Capture(Tool.LockDrawing);
                string _gesperrt = Inhalt(_db);
                // After locking, model space holds only the untouched ANDERE circle and a 1x1
                // MInsertBlock of anonymous block *X2 on layer 0 at the origin.
                Assert.Contains("*Model_Space: Circle ANDERE (7,7,0)r2; MInsertBlock 0 *X2@(0,0,0) 1x1", _gesperrt);
                Assert.DoesNotContain("FLANSCH", _gesperrt);
                // The anonymous block holds the LTG01 line and a reference to *X1 at the old
                // insertion point (100,50,0), so FLANSCH now lives on under an anonymous name.
                Assert.Contains("*anonym: BlockReference LTG01 *X1@(100,50,0); Line LTG01 (1,2,0)-(30,2,0)", _gesperrt);
                using (Transaction _tr = _db.TransactionManager.StartTransaction())
                {
                    var _nod = (DBDictionary)_tr.GetObject(_db.NamedObjectsDictionaryId, OpenMode.ForRead);
                    var _konv = (DBDictionary)_tr.GetObject(_nod.GetAt("PXLOCKCONVERT"), OpenMode.ForRead);
                    // The PXLOCKCONVERT dictionary holds exactly one Xrecord, whose first value is
                    // the original block name FLANSCH.
                    Assert.Equal("FLANSCH", ((Xrecord)_tr.GetObject(_konv.Cast<DBDictionaryEntry>().Single().Value, OpenMode.ForRead)).Data.AsArray()[0].Value);
                }

                HostFixture.Capture(Tool.UnLockDrawing);
                // Unlocking must give back exactly the earlier summary, so block name, layers,
                // positions and geometry all return.
                Assert.Equal(_vorher, Inhalt(_db));
            }
            finally { _doc.CloseAndDiscard(); AcApp.DocumentManager.MdiActiveDocument = _alt; acMain.acMain._myInit(); }
        }

        [Fact]
        public void Lock_changes_nothing_when_either_question_is_answered_no()
        {
            var _alt = AcApp.DocumentManager.MdiActiveDocument;
            var _doc = SperrZeichnung();
            try
            {
                string _vorher = Inhalt(_doc.Database);
                // Refusing at the prompt must leave the drawing unchanged.
                Session.Current.Answer("Nein");
                HostFixture.Capture(Tool.LockDrawing);
                Assert.Equal(_vorher, Inhalt(_doc.Database));

                // Accepting the prompt but refusing in the message box must also change nothing.
                Session.Current.Answer("Ja");
                MessageBoxAntwort(DialogResult.No);
                HostFixture.Capture(Tool.LockDrawing);
                Assert.Equal(_vorher, Inhalt(_doc.Database));
            }
            finally { _doc.CloseAndDiscard(); AcApp.DocumentManager.MdiActiveDocument = _alt; acMain.acMain._myInit(); }
        }
    }
}
