using Melsano.Signer.Integrations.Telrivik.Abstractions.DTOs;

namespace Melsano.Signer.Integrations.Telrivik.LocalProxy.Infrastructure
{
    /// <summary>
    /// Defines a method for protecting and unprotecting TELRIVIK session data.
    /// </summary>
    public interface ITelrivikDataProtector
    {
        /// <summary>
        /// Protects the TELRIVIK data.
        /// </summary>
        /// <param name="data">Takes a serialized <see cref="TelrivikSessionData"/> object.</param>
        /// <returns>A protected version of the TELRIVIK data.</returns>
        public Task<string> ProtectAsync(string data);
    
        /// <summary>
        /// Unprotects the TELRIVIK data.
        /// </summary>
        /// <param name="protectedData">Data previously protected by <see cref="ProtectAsync"/>.</param>
        /// <returns>The unprotected TELRIVIK data.</returns>
        public Task<string> UnprotectAsync(string protectedData);
    }
}
