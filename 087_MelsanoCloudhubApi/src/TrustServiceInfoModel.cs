/*
 * Describes a trust service by name, provider and endpoint, with an optional badge URL.
 */
namespace Melsano.Cloudhub.Api
{
    public class TrustServiceInfoModel
    {
        public string ServiceName { get; set; }
        public string Provider { get; set; }
        public string Endpoint { get; set; }
        public string? BadgeUrl { get; set; }
    }
}
