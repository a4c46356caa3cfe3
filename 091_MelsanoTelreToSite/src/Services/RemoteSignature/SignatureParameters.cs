using Melsano.Pki;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Signature;
using Melsano.TelreTo.Site.Classes;
using Newtonsoft.Json;

namespace Melsano.TelreTo.Site.Services.RemoteSignature;

/// <summary>
/// Carries everything needed to sign or to open a signature. The open helpers read TrustArbitrator
/// and Options.IgnoreRevocationStatusUnknown from it, so Options must not be null when it is passed
/// to them; the other members are not read there.
/// </summary>
public class SignatureParameters {
    /// <summary>
    /// The subject of the signature.
    /// </summary>
    public SignatureSubject Subject { get; set; }
    /// <summary>
    /// The certificate used in the signature.
    /// </summary>
    public PKCertificate Certificate { get; set; }
    /// <summary>
    /// The attribute certificate used in the signature.
    /// </summary>
    public AttributeCertificate AttributeCertificate { get; set; }
    /// <summary>
    /// The signature policy used.
    /// </summary>
    public SignaturePolicy Policy { get; set; }
    /// <summary>
    /// The object which is used attest trust for the signature.
    /// </summary>
    public SubscriptionTrustArbitrator TrustArbitrator { get; set; }
    /// <summary>
    /// A pseudo-URL for linking the user back to this call, or 
    /// null if context is unavailable.
    /// </summary>
    public string AccessLink { get; set; }
    /// <summary>
    /// Options for the signature.
    /// </summary>
    public SignatureOptions Options { get; set; }
}
