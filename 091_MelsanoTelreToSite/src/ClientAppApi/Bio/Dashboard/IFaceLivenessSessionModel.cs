/*
 * Shared shape for session models that record a nullable face liveness provider.
 */
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard
{
    public interface IFaceLivenessSessionModel
    {
        FaceLivenessProviders? FaceLivenessProvider { get; set; }
    }
}
