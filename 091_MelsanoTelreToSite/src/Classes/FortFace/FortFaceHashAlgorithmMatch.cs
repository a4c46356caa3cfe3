namespace Melsano.TelreTo.Site.Classes.FortFace;

/// <summary>
/// Result of matching a FortFace context hash against a known context hash.
/// </summary>
public enum FortFaceHashAlgorithmMatch {
    /// <summary>
    /// None means no algorithm reproduced the known hash.
    /// </summary>
    None = 0,
    Sha512OverBase64,
    Sha256OverBase64,
    Sha256OverDecodedBytes
}
