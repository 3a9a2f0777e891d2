using System;
using System.IO;
using System.ServiceModel;
using Autodesk.AutoCAD.Host;
using LicenseService;
using Xunit;

namespace meldaNix.Tests
{
    /// <summary>One host session for all tests: the refusing licence service, then the plug-in started in the host.</summary>
    public class HostFixture : IDisposable
    {
        public RefusingService Licence { get; } = new RefusingService();
        public Session Session { get; }
        public string StartOutput { get; }
        readonly ServiceHost _service;

        public HostFixture()
        {
            _service = RefusingService.Open(meldaNix.Properties.Settings.Default.LicenseServiceAddress, Licence);
            var output = new StringWriter();
            var old = Console.Out;
            Console.SetOut(output);
            try { Session = Session.Start(typeof(meldaNix.ToolMain.mInitialize).Assembly.Location); }
            finally { Console.SetOut(old); }
            StartOutput = output.ToString();
        }

        /// <summary>Runs script lines in the host and gives what it printed.</summary>
        public string Run(params string[] lines)
        {
            return Capture(() => Session.Run(string.Join("\n", lines)));
        }

        public static string Capture(Action action)
        {
            var output = new StringWriter();
            var old = Console.Out;
            Console.SetOut(output);
            try { action(); }
            finally { Console.SetOut(old); }
            return output.ToString();
        }

        public void Dispose() => _service.Close();
    }

    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<HostFixture> { }
}
