using Melsano.Commons.TrustArbitrator.Pki;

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
}
