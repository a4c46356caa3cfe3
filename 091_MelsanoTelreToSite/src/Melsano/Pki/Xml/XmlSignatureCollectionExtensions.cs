/*
 * Validates XML signatures one by one and returns the results keyed by signature, optionally
 * validating only the first few.
 */
namespace Melsano.Pki.Xml;

public static class XmlSignatureCollectionExtensions {

  public static Dictionary<XmlSignature, ValidationResults> ValidateSignatures(this IEnumerable<XmlSignature> signatures,
    IXmlPolicyMapperBySignature policyMapper, bool trustUncertifiedSigningTime, int? maxSignaturesToValidate = null) {

    var results = new Dictionary<XmlSignature, ValidationResults>();
    // Count() walks the sequence once, and validation then walks it again.
    IEnumerable<XmlSignature> toValidate = (maxSignaturesToValidate != null && signatures.Count() > maxSignaturesToValidate.Value)
                                             ? signatures.Take(maxSignaturesToValidate.Value)
                                             : signatures;
    foreach (XmlSignature signature in toValidate) {
      // The signature's claimed signing time is passed as the reference only when
      // trustUncertifiedSigningTime is true.
      results[signature] = signature.Validate(policyMapper, trustUncertifiedSigningTime ? signature.SigningTime : null);
    }
    return results;
  }

}
