/*
 * Holds a derived key together with its derivation parameters string.
 */
namespace Melsano.Amplia.Site.Utils;

public class KeyDerivationResult {
    public byte[] Key { get; set; } = default!;
    public string KeyDerivationParams { get; set; } = default!;
}
