/*
 * Talks to an online licence service over WCF and keeps the result for the running tools.
 * License.Call opens a new channel factory for each call, using the Connector binding and address,
 * and returns a fallback the caller supplies when the service is unreachable or times out; License
 * and Update build on it. LicenseInfo.licenseType holds the licence text from the last check, and
 * an empty string means not licensed. LicenseWorker runs the startup check once, on the first Idle
 * after loading, then clears the in-progress flag and loads the tool LISP files.
 */
using System;
using System.ServiceModel;
using Autodesk.AutoCAD.AcInfoCenterConn;
using meldaNix.Lizenz;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace meldaNix.PrisaLor
{
    /// <summary>Vertrag des Online-Lizenzdienstes (WCF, siehe Connector).</summary>
    [ServiceContract(Namespace = "http://services.example/OnlineService")]
    public interface IOnlineService
    {
        /// <summary>
        /// The service identifies tools by a numeric id from GetToolId and computers by name.
        /// </summary>
        [OperationContract] int GetToolId(string toolName, string acadVersion);
        [OperationContract] string CheckLicense(int toolId, string acadVersion, string toolName, string machine);
        [OperationContract] string UpdateLicense(string toolName, string acadVersion, string machine);
        [OperationContract] bool ActivateLicense(string toolName, string acadVersion, string machine);
        [OperationContract] void TerminateLicenseUsage(int toolId, string toolName, string acadVersion, string machine);
        [OperationContract] string CheckUpdate(int toolId, string toolVersion);
        [OperationContract] string GetUpdate(int toolId, string toolVersion, string toolName, string acadVersion);
    }

    /// <summary>Stand der Lizenz nach der letzten Prüfung.</summary>
    public static class LicenseInfo
    {
        /// <summary>
        /// Empty means no valid licence. checkLicense sets it, and updateLicense replaces it only
        /// with a non-empty value.
        /// </summary>
        public static string licenseType = "";
    }

    /// <summary>Lizenzprüfung, -aktivierung und -anzeige über den Online-Lizenzdienst.</summary>
    public static class License
    {
        /// <summary>
        /// Sent as the machine argument of each licence call.
        /// </summary>
        private static string Machine { get { return Environment.MachineName; } }

        internal static T Call<T>(Func<IOnlineService, T> _call, T _ohneDienst)
        {
            // Each call opens its own factory, which is closed after success and aborted after a
            // failure. FaultException derives from CommunicationException, so service faults also
            // return the fallback; other exceptions propagate.
            ChannelFactory<IOnlineService> _factory = new ChannelFactory<IOnlineService>(Connector.ConfigBinding(), Connector.Address());
            try
            {
                T _res = _call(_factory.CreateChannel());
                _factory.Close();
                return _res;
            }
            catch (CommunicationException) { _factory.Abort(); return _ohneDienst; }
            catch (TimeoutException) { _factory.Abort(); return _ohneDienst; }
        }

        public static int getToolId(string _tool, string _acadVersion)
        {
            // -1 is returned when the service cannot be reached.
            return Call(s => s.GetToolId(_tool, _acadVersion), -1);
        }

        public static bool checkLicense(int _toolId, string _acadVersion, string _tool)
        {
            // An unreachable service and a null answer both become "", which counts as unlicensed.
            LicenseInfo.licenseType = Call(s => s.CheckLicense(_toolId, _acadVersion, _tool, Machine), "") ?? "";
            return LicenseInfo.licenseType != "";
        }

        public static void updateLicense(string _tool, string _acadVersion)
        {
            string _typ = Call(s => s.UpdateLicense(_tool, _acadVersion, Machine), "") ?? "";
            Application.ShowAlertDialog(CommonRes.licenseUpdateTitle + "\n" + (_typ == "" ? CommonRes.noLicenseUpdateMsg : CommonRes.licenseUpdateMsg));
            // A failed update keeps the previous licence text.
            if (_typ != "") LicenseInfo.licenseType = _typ;
        }

        public static void showTestLicenseReminder(string _tool, string _acadVersion)
        {
            Application.ShowAlertDialog(CommonRes.ReminderTestwareTitle + " - " + _tool + "\n" + CommonRes.ReminderTestwareThankyou);
        }

        /// <summary>Aktivierung: der Dienst muss die Lizenz für diesen Rechner freigeben.</summary>
        public static bool doLicenseProcess(string _tool, string _acadVersion)
        {
            bool _ok = Call(s => s.ActivateLicense(_tool, _acadVersion, Machine), false);
            if (!_ok) Application.ShowAlertDialog(CommonRes.activationTitle + " - " + _tool + "\n" + CommonRes.licenseError);
            // The tool id is fetched and the licence checked only after a successful activation,
            // and that check also refreshes LicenseInfo.licenseType. A failed activation shows the
            // error and makes no further calls.
            return _ok && checkLicense(getToolId(_tool, _acadVersion), _acadVersion, _tool);
        }

        public static void terminateLicenseUsage(int _toolId, string _tool, string _acadVersion)
        {
            // The void operation is wrapped in a lambda that returns true so it fits Call; a
            // failure is ignored.
            Call(s => { s.TerminateLicenseUsage(_toolId, _tool, _acadVersion, Machine); return true; }, false);
        }

        public static void showLicenseError(string _tool)
        {
            Application.ShowAlertDialog(_tool + "\n" + CommonRes.licenseError);
        }

        public static void showLicenseInfo(string _tool)
        {
            Application.ShowAlertDialog(_tool + "\n" + (LicenseInfo.licenseType == "" ? CommonRes.licenseError : LicenseInfo.licenseType));
        }
    }

    /// <summary>Suche und Installation neuer Programmversionen.</summary>
    public static class Update
    {
        public static string checkUpdate(int _toolId, string _toolVersion)
        {
            // Returns "" when the service is unreachable or answers null.
            return Call(s => s.CheckUpdate(_toolId, _toolVersion)) ?? "";
        }

        public static void loadAndExecuteUpdate(int _toolId, string _toolVersion, string _tool, string _acadVersion)
        {
            string _setup = Call(s => s.GetUpdate(_toolId, _toolVersion, _tool, _acadVersion)) ?? "";
            // A non-empty answer is started with Process.Start; an empty one only shows the
            // no-update message.
            if (_setup == "") Application.ShowAlertDialog(CommonRes.UpdateTitle + "\n" + CommonRes.noUpdateMsg);
            else System.Diagnostics.Process.Start(_setup);
        }

        private static string Call(Func<IOnlineService, string> _call)
        {
            return License.Call(_call, "");
        }
    }

    /// <summary>
    /// Lizenzbehandlung beim Start: sobald AutoCAD nach dem Laden bereit ist (Idle), wird die Lizenz geprüft
    /// (acMain.DoLicenseHandling) und nach Updates gesucht; dann endet "Lizenzprüfung läuft" und die Werkzeug-LISP-Dateien werden geladen.
    /// </summary>
    public class LicenseWorker
    {
        private readonly InfoCenterManager _icm;

        public LicenseWorker(InfoCenterManager _infoCenterManager)
        {
            _icm = _infoCenterManager;
        }

        public void Show()
        {
            // The check waits for the first Idle event, so it runs once AutoCAD is ready.
            Application.Idle += Application_Idle;
        }

        private void Application_Idle(object sender, EventArgs e)
        {
            // Unsubscribing first makes the handler run only once.
            Application.Idle -= Application_Idle;
            Run();
        }

        public void Run()
        {
            try
            {
                acMain.acMain.DoLicenseHandling();
                if (!meldaNix.ToolMain.mInitialize._IsLizensiert)
                    License.showLicenseError(meldaNix.ToolMain.mInitialize._ToolName);
                acMain.acMain.ShowUpdateInfo(_icm);
            }
            finally
            {
                // The in-progress flag is cleared even when the check throws.
                meldaNix.ToolMain.mInitialize._LizenzInProgress = false;
            }
            // LISP loading comes after the finally block, so it is skipped when the check throws.
            meldaNix.ToolMain.mInitialize.LoadToolLisp();
        }
    }
}
