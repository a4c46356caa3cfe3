/*
 * Pairs a trust service's descriptive info with the URL used to authenticate.
 */
namespace Melsano.Cloudhub.Api
{
    public class TrustServiceAuthParametersModel
    {
        public TrustServiceInfoModel ServiceInfo { get; set; }
        public string AuthUrl { get; set; }
    }
}
