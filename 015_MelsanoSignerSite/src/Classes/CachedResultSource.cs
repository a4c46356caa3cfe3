namespace Melsano.Signer.Site.Classes;

/// <summary>
/// Where a cached identification document check came from: the document scan session itself, or
/// a selfie session whose result is reused (its selfie evidences are then written too).
/// </summary>
public enum CachedResultSource
{
    IdDocumentScan,
    Selfie,
}
