/*
 * Exposes a session's face liveness provider, which may be null.
 */
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Classes.Bio
{
    public interface IFaceLivenessSession
    {
        FaceLivenessProviders? FaceLivenessProvider { get; set; }
    }
}
