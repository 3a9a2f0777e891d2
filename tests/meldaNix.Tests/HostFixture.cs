using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Autodesk.AutoCAD.Host;
using LicenseService;
using Xunit;

namespace meldaNix.Tests
{
    /// <summary>One host session for all tests: the refusing licence service, then the plug-in started in the host.</summary>
    public class HostFixture : IDisposable
    {
        /// <summary>
        /// Counts the requests the service answered. Tests read it before and after a call to see
        /// how many requests that call made.
        /// </summary>
        public RefusingService Licence { get; } = new RefusingService();
        public Session Session { get; }
        public string StartOutput { get; }
        readonly ServiceHost _service;

        public HostFixture()
        {
            // A free port of this machine for this run's service, so that runs side by side do not meet on one port.
            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            // The listener is stopped so that the service can bind the port. The port is only
            // known to be free at this moment.
            free.Stop();
            var settings = meldaNix.Properties.Settings.Default;
            // This is written before the service opens and before the plug-in starts, so both use
            // the port chosen above.
            settings["LicenseServiceAddress"] = new UriBuilder(settings.LicenseServiceAddress) { Port = port }.Uri.ToString();
            _service = RefusingService.Open(settings.LicenseServiceAddress, Licence);
            var output = new StringWriter();
            var old = Console.Out;
            // The host's start-up output goes into StartOutput rather than into the output of the
            // first test.
            Console.SetOut(output);
            try { Session = Session.Start(typeof(meldaNix.ToolMain.mInitialize).Assembly.Location); }
            finally { Console.SetOut(old); }
            StartOutput = output.ToString();
        }

        /// <summary>Runs script lines in the host and gives what it printed.</summary>
        public string Run(params string[] lines)
        {
            // All lines run as one script, joined with "\n".
            return Capture(() => Session.Run(string.Join("\n", lines)));
        }

        public static string Capture(Action action)
        {
            var output = new StringWriter();
            var old = Console.Out;
            Console.SetOut(output);
            // The finally restores Console.Out even when the action throws, so later output is not
            // captured by mistake.
            try { action(); }
            finally { Console.SetOut(old); }
            return output.ToString();
        }

        /// <summary>Runs the test on a new drawing, then closes it and points the plug-in at the active drawing again.</summary>
        public static void InNewDrawing(Action<Autodesk.AutoCAD.DatabaseServices.Database> test)
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.Add("");
            // The finally points the plug-in back at the active drawing even when the test fails.
            try { test(doc.Database); }
            finally { doc.CloseAndDiscard(); acMain.acMain._myInit(); }
        }

        /// <summary>Answers the next Windows Forms dialog that shows and matches, as a user would (the modal loop runs Idle).</summary>
        public static void AnswerDialog(Func<System.Windows.Forms.Form, bool> matches, Action<System.Windows.Forms.Form> answer)
        {
            EventHandler handler = null;
            handler = (s, e) =>
            {
                // Idle fires many times. Until a visible form matches, each call does nothing and
                // the handler stays attached.
                var form = System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().FirstOrDefault(f => f.Visible && matches(f));
                if (form == null) return;
                // The handler is removed before answering, so one registration answers exactly one
                // dialog.
                System.Windows.Forms.Application.Idle -= handler;
                answer(form);
            };
            // Register this before the call that shows the dialog. That call blocks in the modal
            // loop until the dialog is answered.
            System.Windows.Forms.Application.Idle += handler;
        }

        public void Dispose() => _service.Close();
    }

    /// <summary>
    /// All classes in the "host" collection share one HostFixture, one host session, and do not run
    /// in parallel.
    /// </summary>
    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<HostFixture> { }
}
