using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services.Payments.Iugu;

/// <summary>
/// Serializes outbound calls to Iugu's API at a configurable rate.
/// </summary>
public interface IIuguRequestThrottle
{
    /// <summary>
    /// Await this before each Iugu call; the token can cancel the wait.
    /// </summary>
    Task WaitAsync(CancellationToken ct = default);
}
