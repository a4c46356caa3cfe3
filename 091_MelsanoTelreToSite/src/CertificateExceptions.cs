/*
 * Exceptions raised when a certificate fails a requirement, fails validation, or has no matching
 * attribute certificate. Each one keeps the certificate and the data that decided the failure, so
 * handlers can report both.
 */
using Melsano.Pki;
using Melsano.TelreTo.Api.SignatureSessions;
using Melsano.Spa.Engine;

namespace Melsano.TelreTo.Site; 

public class CertificateRequirementUnfulfilledException : Exception {

  public PKCertificate Certificate { get; }
  public CertificateRequirement Requirement { get; }

  public CertificateRequirementUnfulfilledException(PKCertificate certificate, CertificateRequirement requirement)
    : base("A certificate requirement was not fulfilled") {
    Certificate = certificate;
    Requirement = requirement;
  }

}

public class CertificateValidationException : Exception {

  public PKCertificate Certificate { get; }
  /// <summary>
  /// Details of the failed validation; the inner exception, if any, is the error raised while
  /// validating.
  /// </summary>
  public ValidationResults ValidationResults { get; }

  public CertificateValidationException(PKCertificate certificate,
                                        ValidationResults validationResults,
                                        Exception innerException = null)
      : base("The given certificate failed validation", innerException) {
    Certificate = certificate;
    ValidationResults = validationResults;
  }

}

public class NoSuitableAttributeCertificateAvailableException : Exception {

  public PKCertificate Certificate { get; }
  public string RelevantMetadata { get; }

  public NoSuitableAttributeCertificateAvailableException(PKCertificate certificate, string relevantMetadata, Exception innerException = null)
    : base($"No suitable attribute certificate is available for '{certificate.SubjectDisplayName}' ({certificate.ThumbprintSHA256.ConvertToHexString()}) with metadata '{relevantMetadata}'", innerException) {
    Certificate = certificate;
    RelevantMetadata = relevantMetadata;
  }

}
