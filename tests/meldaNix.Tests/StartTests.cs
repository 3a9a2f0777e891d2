using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using meldaNix.FlanschSVData;
using meldaNix.ToolMain;
using Xunit;

namespace meldaNix.Tests
{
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

            Assert.True(File.Exists(mInitialize._regObject.FLANSCHSVDATA));
            var reread = Flansch_SV_Datas.Load(mInitialize._regObject);
            Assert.Equal(mInitialize._SVFlanschdatas.Count, reread.Count);
            Assert.Equal("M16", reread.GetBy_DN_PN(32, 10).Name);
            Assert.Equal(8, mInitialize._SCEdatas.Count);
            Assert.NotNull(mInitialize._SVdatas.GetBy_Name("M20"));

            Assert.Contains("Für dieses Programm liegt keine gültige Lizenz vor.", _host.StartOutput);
            Assert.False(mInitialize._IsLizensiert);
            Assert.False(mInitialize._LizenzInProgress);
            Assert.Contains("pxOsnap", CustomObjectSnapMode.Registered);
            Assert.Equal(1, Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("LAYOUTREGENCTL"));
            Assert.Contains("\\Tool\\;", (string)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("TRUSTEDPATHS"));
        }

        [Fact]
        public void Options_dialog_shows_the_pipeXPRESS_tab()
        {
            Assert.Contains("pipeXPRESS (meldaNix.PipeOptions.pipeOptionsControl)", _host.Run("OPTIONS"));
        }
    }
}
