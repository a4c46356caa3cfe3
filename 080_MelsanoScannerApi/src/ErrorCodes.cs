/*
 * Numeric API error codes running without gaps from Unknown at 0 to FilePageImageNotFound at 54.
 */
namespace Melsano.Scanner.Api;

public enum ErrorCodes
{
    /// <summary>
    /// Zero is the enum default, so an unset ErrorCodes field reads as Unknown.
    /// </summary>
    Unknown = 0,
    /// <summary>
    /// Every value is explicit, so reordering lines doesn't renumber members; changing a number
    /// changes which member an existing integer maps to.
    /// </summary>
    BadCertificate = 1,
    SubscriptionNotFound = 2,
    SubscriptionRequired = 3,
    ApplicationNotFound = 4,
    BadSubscription = 5,
    NormalSubscriptionRequired = 6,
    NotRegistered = 7,
    AgentNotFound = 8,
    AgentIsNotUser = 9,
    InviteNotFound = 10,
    ApplicationKeyNotFound = 11,
    ApplicationDeleted = 12,
    ApplicationNameExists = 13,
    UserNotFound = 14,
    InvalidClaimCode = 15,
    SearchNotSupported = 16,
    EmailDisabled = 17,
    HttpsRequired = 18,
    RoleMissing = 19,
    UploadNotFound = 20,
    PublicKeyAuthenticationExpired = 21,
    NonceReused = 22,
    InvalidNonceSignature = 23,
    PublicKeyAuthenticationSessionMissing = 24,
    InvalidPublicKeyAuthenticationSession = 25,
    ChildNamespaceNotFound = 26,
    OidcDisabled = 27,
    RootPasswordHashNotFound = 28,
    GrantIdError = 29,
    PublicUploadDisabled = 30,
    InvalidScanSessionTicket = 31,
    ScanSessionNotFound = 32,
    DocumentNotFound = 33,
    ScanSessionStateMissing = 34,
    ScanSessionStateExpired = 35,
    ScanSessionCompleted = 36,
    ScanSessionExpired = 37,
    InvalidScanSessionState = 38,
    InvalidIso8601Date = 39,
    NoSegmentsUploaded = 40,
    ScannedDocumentNotUploaded = 41,
    MetadataNotSubmitted = 42,
    DocumentSignatureNotStarted = 43,
    DocumentSignatureNotSubmitted = 44,
    KeywordsRequired = 45,
    KeywordTooLong = 46,
    InvalidMetadataPresets = 47,
    InvalidCaptcha = 48,
    NoMetadataFile = 49,
    BadPdfPage = 50,
    ExistingDefaultSubscription = 51,
    SubscriptionIdentifierDuplicate = 52,
    ScanSessionFileUploadNotAllowed = 53,
    /// <summary>
    /// The trailing comma is legal, so a new member can go below in a one-line change; the next
    /// free number is 55.
    /// </summary>
    FilePageImageNotFound = 54,
}
