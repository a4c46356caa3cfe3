/*
 * Key derivation settings that default to the HMAC-SHA256 PRF, 10000 iterations and a 16-byte
 * salt.
 */
using Microsoft.AspNetCore.Cryptography.KeyDerivation;

namespace Melsano.Amplia.Site.Utils;

public class RepeatablePasswordKeyDerivatorOptions {
    public KeyDerivationPrf Prf { get; set; } = KeyDerivationPrf.HMACSHA256;
    public int IterationCount { get; set; } = 10000;
    public int SaltByteLength { get; set; } = 16;
}
