using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Xam.Biometrics
{
    /// <summary>
    /// The device's user authentication (fingerprint, face or, when allowed, the screen lock).
    /// </summary>
    public interface IBiometrics
    {
        /// <summary>
        /// Whether the device has any lock (biometrics, PIN, pattern or password) to authenticate with.
        /// </summary>
        Task<bool> IsDeviceSecuredAsync();

        Task<BiometricsAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration configuration, CancellationToken cancellationToken = default);
    }
}
