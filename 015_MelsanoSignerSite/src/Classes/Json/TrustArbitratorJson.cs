using Melsano.Commons.TrustArbitrator.Pki;
using Melsano.Pki;

namespace Melsano.Signer.Site.Classes.Json;

/// <summary>
/// Trust arbitrator of a security context: the standard PKIs it trusts and the extra trusted roots
/// (stored in the trust arbitrator factory's format).
/// </summary>
public class TrustArbitratorJson
{
    public TrustArbitratorJson() { }

    public TrustArbitratorJson(List<string> trustedRoots, List<JsonStandardPkis> standardPkis)
    {
        TrustedRoots = trustedRoots;
        StandardPkis = standardPkis;
    }

    public List<JsonStandardPkis> StandardPkis { get; set; } = [];

    public List<string> TrustedRoots { get; set; } = [];

    /// <summary>
    /// Roots are kept as Base64 DER; a certificate already among them (same SHA-256 thumbprint)
    /// is not added twice.
    /// </summary>
    public void AddTrustedRootIfNotAdded(PKCertificate root)
    {
        var thumbprint = Convert.ToBase64String(root.ThumbprintSHA256);
        if (!TrustedRoots.Any(tr => thumbprintOf(tr) == thumbprint))
        {
            TrustedRoots.Add(Convert.ToBase64String(root.EncodedValue));
        }
    }

    public void RemoveTrustedRoot(PKCertificate root)
        => RemoveTrustedRootByThumbprint(Convert.ToBase64String(root.ThumbprintSHA256));

    /// <summary>
    /// The thumbprint is the Base64 SHA-256 thumbprint the security context model gives each
    /// trusted root as its id.
    /// </summary>
    public void RemoveTrustedRootByThumbprint(string thumbprint)
        => TrustedRoots.RemoveAll(tr => thumbprintOf(tr) == thumbprint);

    private static string thumbprintOf(string trustedRoot)
        => Convert.ToBase64String(PKCertificate.Decode(trustedRoot).ThumbprintSHA256);
}
