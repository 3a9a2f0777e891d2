/*
 * Checks that every licence and update call, run against the fixture's licence service, ends in a
 * refusal: tool id -1, no licence, an empty licence type and update text, a German alert, and the
 * tool left unlicensed.
 */
using meldaNix.PrisaLor;
using meldaNix.ToolMain;
using Xunit;

namespace meldaNix.Tests
{
    [Collection("host")]
    public class LicenseTests
    {
        readonly HostFixture _host;
        public LicenseTests(HostFixture host) { _host = host; }

        [Fact]
        public void Licence_client_gets_only_refusals_from_the_service()
        {
            int before = _host.Licence.Requests;
            Assert.Equal(-1, License.getToolId(mInitialize._ToolName, "R20.000"));
            Assert.False(License.checkLicense(1, "R20.000", mInitialize._ToolName));
            Assert.Equal("", LicenseInfo.licenseType);
            string alert = HostFixture.Capture(() => Assert.False(License.doLicenseProcess(mInitialize._ToolName, "R20.000")));
            Assert.Contains("keine gültige Lizenz", alert);
            Assert.Equal("", Update.checkUpdate(1, mInitialize._ToolVersion));
            // The four calls above are expected to make four requests between them; counting from
            // the earlier value keeps the check independent of requests that other tests in the
            // shared host collection already made.
            Assert.Equal(before + 4, _host.Licence.Requests);
            Assert.False(mInitialize._IsLizensiert);
        }
    }
}
