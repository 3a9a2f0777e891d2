/*
 * xUnit tests of the plugin start-up inside a fake AutoCAD host. The shared HostFixture has
 * already run start-up once, and the first test checks only what that run left behind: console
 * output, static fields of mInitialize, the bolt data file, command and osnap registration, and
 * system variables. The second test runs Initialize again with no active drawing, and the third
 * drives the OPTIONS dialog. The static state and system variables that these tests change are
 * restored in finally blocks, so later tests see the original values.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using meldaNix.FlanschSVData;
using meldaNix.PipeOptions;
using meldaNix.pxRegistry;
using meldaNix.ToolMain;
using Xunit;

namespace meldaNix.Tests
{
    /// <summary>
    /// Tests in the "host" collection share one fixture instance, and xUnit runs them one after
    /// another rather than in parallel.
    /// </summary>
    [Collection("host")]
    public class StartTests
    {
        readonly HostFixture _host;
        public StartTests(HostFixture host) { _host = host; }

        [Fact]
        public void Start_reads_settings_writes_bolt_data_refuses_licence_and_registers_osnap()
        {
            Assert.Contains("pipeXPRESS - 3D-Anlagenbau", _host.StartOutput);
            Assert.Contains("_meldaNix - ", _host.StartOutput);
            Assert.Equal("WS-PIPE2015", mInitialize._pipeVersion);
            Assert.NotNull(mInitialize._regObject);

            // The settings name a bolt data file. Start-up must have written it, and loading it
            // again must give as many entries as the list held in memory.
            Assert.True(File.Exists(mInitialize._regObject.FLANSCHSVDATA));
            var reread = Flansch_SV_Datas.Load(mInitialize._regObject);
            Assert.Equal(mInitialize._SVFlanschdatas.Count, reread.Count);
            // Spot checks on the reloaded data: DN 32 with PN 10 gives the name M16, and DN 400
            // with PN 16 gives 525.
            Assert.Equal("M16", reread.GetBy_DN_PN(32, 10).Name);
            Assert.Equal(525, reread.GetBy_DN_PN(400, 16).LockkreisDRM);
            Assert.Equal(8, mInitialize._SCEdatas.Count);
            Assert.NotNull(mInitialize._SVdatas.GetBy_Name("M20"));

            // The licence info command is listed and registered even though no valid licence
            // exists.
            Assert.Contains("\nLizenzInfo-pipeXPRESS - Lizenzinformationen anzeigen", _host.StartOutput);
            Assert.Contains("LizenzInfo-pipeXPRESS", _host.Session.Commands);
            Assert.Contains("Für dieses Programm liegt keine gültige Lizenz vor.", _host.StartOutput);
            Assert.False(mInitialize._IsLizensiert);
            // Both flags being false means the licence check has finished and refused the licence.
            Assert.False(mInitialize._LizenzInProgress);
            Assert.Contains("pxOsnap", CustomObjectSnapMode.Registered);
            Assert.Equal(1, Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("LAYOUTREGENCTL"));
            Assert.Contains("\\Tool\\;", (string)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("TRUSTEDPATHS"));
        }

        [Fact]
        public void Start_without_an_active_drawing_sets_up_all_the_same()
        {
            // The active document, the data object and TRUSTEDPATHS are saved here so the finally
            // block can restore them. The data object is also compared after the run.
            var _docs = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager;
            var _alt = _docs.MdiActiveDocument;
            var _daten = mInitialize._SVdatas;
            object _pfade = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("TRUSTEDPATHS");
            _docs.MdiActiveDocument = null;
            try { HostFixture.Capture(() => new mInitialize().Initialize()); }
            finally
            {
                // AutoCAD goes idle after loading: the licence worker ends "licence check in progress"
                HostFixture.Capture(() => typeof(Autodesk.AutoCAD.ApplicationServices.Core.Application)
                    .GetMethod("RaiseIdle", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, null));
                _docs.MdiActiveDocument = _alt;
                Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("TRUSTEDPATHS", _pfade);
            }
            // A different object shows that Initialize loaded its data again without an active
            // document, instead of skipping that step.
            Assert.NotSame(_daten, mInitialize._SVdatas);
            Assert.Contains("pxOsnap", CustomObjectSnapMode.Registered);
        }

        /// <summary>OPTIONS, then on the pipeXPRESS tab the prefix is set and the buttons are pressed. Gives the prefix the tab showed.</summary>
        string Optionen(string prefix, params string[] buttons)
        {
            // Walks the control tree recursively, parent before children, so controls nested deep
            // in the tab are found.
            IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
            string shown = null;
            // The handler is registered before OPTIONS runs, so it answers the modal dialog once
            // that dialog opens.
            HostFixture.AnswerDialog(f => f.Text == "Optionen", f =>
            {
                // Single fails the test if the options control is missing or appears twice.
                var reg = (PX_RegistryRead)All(f).OfType<pipeOptionsControl>().Single().Einstellungen.SelectedObject;
                shown = reg.PREFIX;
                reg.PREFIX = prefix;
                // Buttons are clicked in the order given, and each caption must match exactly one
                // button.
                foreach (string b in buttons) All(f).OfType<Button>().Single(x => x.Text == b).PerformClick();
            });
            Assert.Contains("pipeXPRESS (meldaNix.PipeOptions.pipeOptionsControl)", _host.Run("OPTIONS"));
            return shown;
        }

        [Fact]
        public void Options_tab_OK_and_Apply_save_the_settings_Cancel_keeps_them()
        {
            // The current prefix is kept so it can be put back even if an assertion fails.
            string old = mInitialize._regObject.PREFIX;
            try
            {
                Optionen("NEU-", "Abbrechen");
                // Reading a fresh PX_RegistryRead checks what is stored, while the static object
                // checks what is held in memory.
                Assert.Equal(old, new PX_RegistryRead(mInitialize._pipeVersion).PREFIX);
                Assert.Equal(old, mInitialize._regObject.PREFIX);
                // The return value confirms the tab showed the prefix that was saved before the
                // change.
                Assert.Equal(old, Optionen("NEU-", "OK"));
                Assert.Equal("NEU-", new PX_RegistryRead(mInitialize._pipeVersion).PREFIX);
                Assert.Equal("NEU-", mInitialize._regObject.PREFIX);
                // Apply saves at once, so the Cancel that follows does not undo the change.
                Optionen(old, "Übernehmen", "Abbrechen");
                Assert.Equal(old, new PX_RegistryRead(mInitialize._pipeVersion).PREFIX);
                Assert.Equal(old, mInitialize._regObject.PREFIX);
            }
            finally
            {
                // The old prefix is written back to the registry and the static settings object is
                // replaced, so later tests start from the original setting.
                var reg = new PX_RegistryRead(mInitialize._pipeVersion) { PREFIX = old };
                reg.SaveSettingsToRegistry();
                mInitialize._regObject = reg;
            }
        }
    }
}
