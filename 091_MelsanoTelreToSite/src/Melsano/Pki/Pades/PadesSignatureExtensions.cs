/*
 * Validates the signers of a PAdES signature and returns each signer's results keyed by signer.
 */
namespace Melsano.Pki.Pades;

public static class PadesSignatureExtensions {

  public static Dictionary<PadesSignerInfo, ValidationResults>
  ValidateSignatures(this PadesSignature signature,
                     IPadesPolicyMapperBySignerInfo policyMapper,
                     bool trustUncertifiedSigningTime,
                     int? maxSignaturesToValidate = null) {

    var results = new Dictionary<PadesSignerInfo, ValidationResults>();
    // When a limit is given and is below the signer count, only the first signers up to that limit
    // are validated; otherwise all signers are.
    IEnumerable<PadesSignerInfo> toValidate = (maxSignaturesToValidate != null && signature.Signers.Count > maxSignaturesToValidate.Value)
                                                ? signature.Signers.Take(maxSignaturesToValidate.Value)
                                                : signature.Signers;
    foreach (PadesSignerInfo signer in toValidate) {
      // When uncertified signing time is trusted, the signer's own claimed time is used as the
      // validation date; otherwise null is passed.
      results[signer] = signature.ValidateSignature(signer, policyMapper, trustUncertifiedSigningTime ? signer.SigningTime : null);
    }
    return results;
  }

}
