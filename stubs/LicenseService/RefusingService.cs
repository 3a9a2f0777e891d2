// Stand-in for the vendor's online licence service (not the vendor's code): the same contract as the plug-in's client,
// answering every request with a refusal: no tool id, not licensed, activation refused, no update.
using System;
using System.ServiceModel;

namespace LicenseService
{
    [ServiceContract(Namespace = "http://services.example/OnlineService")]
    public interface IOnlineService
    {
        [OperationContract] int GetToolId(string toolName, string acadVersion);
        [OperationContract] string CheckLicense(int toolId, string acadVersion, string toolName, string machine);
        [OperationContract] string UpdateLicense(string toolName, string acadVersion, string machine);
        [OperationContract] bool ActivateLicense(string toolName, string acadVersion, string machine);
        [OperationContract] void TerminateLicenseUsage(int toolId, string toolName, string acadVersion, string machine);
        [OperationContract] string CheckUpdate(int toolId, string toolVersion);
        [OperationContract] string GetUpdate(int toolId, string toolVersion, string toolName, string acadVersion);
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class RefusingService : IOnlineService
    {
        public int Requests { get; private set; }
        void Log(string what) { Requests++; Console.WriteLine("licence service: " + what + " refused"); }
        public int GetToolId(string toolName, string acadVersion) { Log("tool id of " + toolName); return -1; }
        public string CheckLicense(int toolId, string acadVersion, string toolName, string machine) { Log("licence check"); return ""; }
        public string UpdateLicense(string toolName, string acadVersion, string machine) { Log("licence update"); return ""; }
        public bool ActivateLicense(string toolName, string acadVersion, string machine) { Log("activation of " + toolName); return false; }
        public void TerminateLicenseUsage(int toolId, string toolName, string acadVersion, string machine) { Log("end of use"); }
        public string CheckUpdate(int toolId, string toolVersion) { Log("update check"); return ""; }
        public string GetUpdate(int toolId, string toolVersion, string toolName, string acadVersion) { Log("update download"); return ""; }

        /// <summary>Hosts the service at the address (on this machine) until the returned host is closed.</summary>
        public static ServiceHost Open(string address, RefusingService service)
        {
            var host = new ServiceHost(service, new Uri(address));
            host.AddServiceEndpoint(typeof(IOnlineService), new BasicHttpBinding(), "");
            host.Open();
            return host;
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "http://localhost:8731/OnlineService.svc";
            using (var host = RefusingService.Open(address, new RefusingService()))
            {
                Console.WriteLine("licence service stand-in at " + address + " (refuses everything) until it is stopped");
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
            return 0;
        }
    }
}
