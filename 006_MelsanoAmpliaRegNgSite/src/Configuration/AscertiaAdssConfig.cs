/*
 * Connection settings for an HTTP service client, plus IsConfigured. IsConfigured treats the
 * client as configured only when Endpoint is neither null nor empty, and it does not check the
 * other fields.
 */
using System.ComponentModel.DataAnnotations;
using System.Net.Http;

namespace Melsano.AmpliaRegNg.Site.Configuration
{
    public class AscertiaAdssConfig : IHttpClientOptions
    {
        public string Endpoint { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }

        public string ServerCertificateThumbprint { get; set; }
        public bool DangerousAcceptAnyServerCertificate { get; set; }
    }

    public static class AscertiaAdssConfigExtensions
    {
        public static bool IsConfigured(this AscertiaAdssConfig config)
            => !string.IsNullOrEmpty(config.Endpoint);
    }

}
