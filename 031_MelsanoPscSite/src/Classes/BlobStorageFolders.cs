/*
 * Gives each blob storage folder an explicit number from 1 to 13, so each number stays the same if
 * members are reordered.
 */
namespace Melsano.Psc.Site.Classes;

public enum BlobStorageFolders {

    Uploads = 1,
    AppCerts = 2,
    Assets = 3,
    RegistrationCertificates = 4,
    AuthorizationRequest = 5,
    AccountRecoverySessions = 6,
    CertificateIssueSessions = 7,
    SmsAuthenticationSessions = 8,
    CertificateUsageSessions = 9,
    CertificateAuthorizationSessions = 10,
    MobileDiagnostics = 11,
    AgreementsToSign = 12,
    PendingSignatureDocuments = 13,
}
