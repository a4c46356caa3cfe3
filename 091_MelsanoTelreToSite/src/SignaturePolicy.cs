/*
 * Identifies a signature policy by id, signature type and name, with an optional trust arbitrator
 * that may be null.
 */
using Melsano.Pki;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;

namespace Melsano.TelreTo.Site;

public class SignaturePolicy {

  public SignaturePolicy(Guid id, SignatureTypes type, string name, ITrustArbitrator trustArbitrator = null) {
    Id               = id;
    Type             = type;
    Name             = name;
    TrustArbitrator  = trustArbitrator;
  }

  public Guid              Id              { get; }
  public SignatureTypes    Type            { get; }
  public string            Name            { get; }
  public ITrustArbitrator  TrustArbitrator { get; }

  /// <summary>
  /// Throws an ApiException with a type-mismatch code, naming both types, when the policy's type
  /// differs; otherwise returns without effect.
  /// </summary>
  public void EnsureIsOfType(SignatureTypes expected) {
    if (Type != expected) {
      throw new ApiException(ErrorCodesV2.SIGNATURE_POLICY_TYPE_MISMATCH, $"Signature policy type mismatch (expected: {expected}, actual: {Type})");
    }
  }

}
