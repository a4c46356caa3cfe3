/*
 * Derives a password key of a requested length, and later rederives it from stored parameters,
 * returning false on failure.
 */
using Melsano.Amplia.Site.Utils;
namespace Melsano.Amplia.Site.Services
{
    public interface IRepeatablePasswordKeyDerivator {
        KeyDerivationResult DeriveKey(string password, int keyByteLength);
        bool TryRederiveKey(string password, string keyDerivationParams, out byte[] key);
    }
}
