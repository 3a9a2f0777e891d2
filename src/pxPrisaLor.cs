/*
 * Supplies the address and binding that a WCF client channel uses for the license service. Address
 * reads the URI from application settings on every call. ConfigBinding builds a fresh basic HTTP
 * binding with fixed limits.
 */
namespace meldaNix.PrisaLor
{
    using System.ServiceModel;

    internal static class Connector
    {
        private const string ServiceAddress = @"http://services.example/OnlineService.svc";

        public static EndpointAddress Address()
        {
            // An empty or malformed settings value makes System.Uri throw UriFormatException.
            return new EndpointAddress(new System.Uri(meldaNix.Properties.Settings.Default.LicenseServiceAddress));
        }

        public static System.ServiceModel.Channels.Binding ConfigBinding()
        {
            BasicHttpBinding    binding = new BasicHttpBinding();

            binding.Name                    = "CyveLioBinding";
            // All four timeouts are 30 seconds, so a slow open, send or reply fails after that
            // time.
            binding.CloseTimeout            = System.TimeSpan.FromSeconds(30);
            binding.OpenTimeout             = System.TimeSpan.FromSeconds(30);
            binding.ReceiveTimeout          = System.TimeSpan.FromSeconds(30);
            binding.SendTimeout             = System.TimeSpan.FromSeconds(30);
            binding.BypassProxyOnLocal      = false;
            binding.HostNameComparisonMode  = HostNameComparisonMode.StrongWildcard;
            binding.MaxBufferPoolSize       = ((System.Int64)(524288));
            // Replies larger than 65536 bytes (64 KiB) are rejected.
            binding.MaxReceivedMessageSize  = ((System.Int64)(65536));
            binding.MessageEncoding         = WSMessageEncoding.Text;
            binding.TextEncoding            = System.Text.Encoding.UTF8;
            binding.UseDefaultWebProxy      = true;
            binding.AllowCookies            = false;
            // The reader quotas cap XML nesting at 32 levels, strings at 8192 characters and
            // arrays at 16384 elements.
            binding.ReaderQuotas.MaxDepth                   = 32;
            binding.ReaderQuotas.MaxArrayLength             = 16384;
            binding.ReaderQuotas.MaxStringContentLength     = 8192;
            binding.ReaderQuotas.MaxBytesPerRead            = 4096;
            binding.ReaderQuotas.MaxNameTableCharCount      = 16384;
            // With mode None, no transport or message security is applied, so the HTTP scheme in
            // the settings address fits this binding.
            binding.Security.Mode                           = BasicHttpSecurityMode.None;

            return binding;
        }
    }
}
