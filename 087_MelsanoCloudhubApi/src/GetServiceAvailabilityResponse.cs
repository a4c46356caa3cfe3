/*
 * Reply telling whether discovery is available and, optionally, whether a certificate was found.
 */
namespace Melsano.Cloudhub.Api
{
    public class GetServiceAvailabilityResponse
    {
        public bool DiscoveryAvailable { get; set; }
        public bool? CertificateFound { get; set; }
    }
}
