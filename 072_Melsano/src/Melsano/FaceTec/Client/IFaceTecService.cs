using System.Threading.Tasks;
using Melsano.FaceTec.Api.Liveness;

namespace Melsano.FaceTec.Client;

/// <summary>
/// Both operations forward the end user's IP address and user agent alongside the request, so
/// callers must pass values from the initiating device rather than from this server.
/// </summary>
public interface IFaceTecService
{
    /// <summary>
    /// Generates a FaceScan Liveness Check Session Token.
    /// </summary>
    /// <param name="request">The <see cref="FaceTecBaseRequest"/>.</param>
    /// <param name="clientIpAddress">The X-Forwarded-For Client IP Address.</param>
    /// <param name="clientUserAgent">The X-User-Agent for this initiating Client Device.</param>
    /// <returns>The <see cref="FaceTecSessionTokenResponse"/>.</returns>
    Task<FaceTecSessionTokenResponse> SessionToken(FaceTecBaseRequest request, string clientIpAddress, string clientUserAgent);

    /// <summary>
    /// Sends/Sets any of the Ref Image, FaceScan, Audit Trail Images.
    /// </summary>
    /// <param name="request">The <see cref="FaceTecLiveness3DRequest"/>.</param>
    /// <param name="clientIpAddress">The X-Forwarded-For Client IP Address.</param>
    /// <param name="clientUserAgent">The X-User-Agent for this initiating Client Device.</param>
    /// <returns>The <see cref="FaceTecLiveness3DResponse"/>.</returns>
    Task<FaceTecLiveness3DResponse> Liveness3D(FaceTecLiveness3DRequest request, string clientIpAddress, string clientUserAgent);
}
