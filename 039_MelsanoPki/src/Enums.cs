/*
 * Declares the enumerations the PKI library is configured with and reports through: certificate
 * and policy types, requirement and failure levels, log levels, OCSP and revocation codes, and
 * validation item types, plus internal keys naming messages for each validation area. Several
 * public enums give one value more than one name. Such aliases are equal values, so Enum.Parse on
 * any alias and a comparison with any alias behave the same. Where no member is 0, default(T) and
 * an unset field hold an unnamed value; where 0 is named, that member is the default.
 */
using System;

namespace Melsano.Pki {

/// <summary>
/// CAIssuer is 0, so an unset AuthorityInfoAccessTypes field reads as CAIssuer rather than Ocsp.
/// </summary>
public enum AuthorityInfoAccessTypes {
    CAIssuer = 0,
    Ocsp = 1,
}

/// <summary>
/// These internal keys have consecutive values 0 to 27, so inserting a member in the middle shifts
/// the value of every member after it, which matters wherever a value is stored or cast from an
/// int.
/// </summary>
internal enum CadesMessageKeys {
    CouldNotAddUAttr = 0,
    CantAddSignatureTs = 1,
    CantAddCadesCTs = 2,
    CantAddArchiveTs = 3,
    RequiredSignedAttrPresent = 4,
    ForbiddenSignedAttrNotPresent = 5,
    NoUnknownSignedAttrPresent = 6,
    RequiredUnsignedAttrPresent = 7,
    ForbiddenUnsignedAttrNotPresent = 8,
    NoUnknownUnsignedAttrPresent = 9,
    NoRequiredUnsignedAttrMissing = 10,
    ContentTypeAndMessageDisgetValid = 11,
    SignatureValueValid = 12,
    SigningCertificateDigestValid = 13,
    SigningTimeAttrCoherent = 14,
    TimestampMessageImprintValid = 15,
    TimestampValidProceedWithDate = 16,
    TimestampNotValidIgnoreAndProceed = 17,
    Date = 18,
    CurrentDate = 19,
    ArchiveTimestamp = 20,
    CadesCTimestamp = 21,
    SignatureTimestamp = 22,
    SigningTime = 23,
    CompleteCertificateReferences = 24,
    CompleteRevocationReferences = 25,
    CertificateValues = 26,
    RevocationValues = 27,
}

/// <summary>
/// The members alternate valid then invalid, so for nonce, nonce signature and certificate the even
/// value is the passing outcome and the next odd one the failing outcome, as with 4
/// CertificateValid and 5 CertificateInvalid.
/// </summary>
internal enum CertificateAuthenticationMessageKeys {
    NonceValid = 0,
    NonceInvalid = 1,
    NonceSignatureValid = 2,
    NonceSignatureInvalid = 3,
    CertificateValid = 4,
    CertificateInvalid = 5,
}

internal enum CertificateMessageKeys {
    Revoked = 0,
    RevocationUnknown = 1,
    NotCurrentlyRevoked = 2,
    NotRevokedAs = 3,
    RevocationNotYetValid = 4,
    RevocationExpired = 5,
    WasInsideValidity = 6,
    WasExpired = 7,
    WasNotYetValid = 8,
    IsInsideValidity = 9,
    IsExpired = 10,
    IsNotYetValid = 11,
    InvalidSignature = 12,
    InvalidSignatureIssuer = 13,
    ValidSignature = 14,
    IssuerNotFound = 15,
    RootTrusted = 16,
    RootNotTrusted = 17,
    UnauthorizedIssuer = 18,
    OcspNotSupported = 19,
    Subject = 20,
    Issuer = 21,
    Expires = 22,
    InvalidCertificationPathLen = 23,
    UnauthorizedACIssuer = 24,
    IsNotYetValidWithReferenceDate = 25,
    IsExpiredWithReferenceDate = 26,
    RevocationWarning = 27,
}

/// <summary>
/// Numbering starts at 1, so 0, the default, names no qualifier type.
/// </summary>
public enum CertificatePolicyQualifierTypes {
    Cps = 1,
    UserNotice = 2,
}

internal enum CrlMessageKeys {
    CouldNotGetCrl = 0,
    NoCrlBasedOnDate = 1,
    CrlIssuedAfterCertExpiration = 2,
    CrlIssuedBeforeGracePeriodEnd = 3,
    CrlExpiresBeforeGracePeriodEnd = 4,
    IssuerNameMismatch = 5,
    NoMatchForDistributionPointFullName = 6,
    CrlOnlyForUserCerts = 7,
    CrlOnlyForCas = 8,
    CrlOnlyForAttributeCerts = 9,
    UnknownReasonsPresent = 10,
    CrlIssuerNotFound = 11,
    CrlIssuerTrustAnchorNotFound = 12,
    TrustAnchorsMismatch = 13,
    UnauthorizedIssuer = 14,
    CrlIssuerIsTheValidatingCertificate = 15,
    CertificateUnderValidationPresentInCrlIssuersChain = 16,
    InvalidCrlSignature = 17,
    Passed = 18,
}

/// <summary>
/// Numbering also starts at 1, so a zero value, the default, matches none of the three constraints.
/// </summary>
public enum DistributionPointConstraints {
    OnlyContainsUserCerts = 1,
    OnlyContainsCACerts = 2,
    OnlyContainsAttributeCerts = 3,
}

/// <summary>
/// Each usage is its own bit, so usages combine with |: ServerAuth | ClientAuth is 2 + 1 = 3, and
/// (value &amp; CodeSigning) != 0 tests a single usage. None, 0, is the empty combination, and
/// DocumentSigning at 1024 is the highest bit in use.
/// </summary>
[Flags]
public enum ExtendedKeyUsage {
    None = 0,
    // Name other versions of the SDK give; declared first so that ClientAuth stays the name shown.
    ClientAuthentication = 1,
    ClientAuth = 1,
    ServerAuth = 2,
    CodeSigning = 4,
    EmailProtection = 8,
    TimeStamping = 16,
    OcspSigning = 32,
    IpsecEndSystem = 64,
    IpsecTunnel = 128,
    IpsecUser = 256,
    Any = 512,
    DocumentSigning = 1024,
}

/// <summary>
/// The values are BouncyCastle's key-usage bits, so a value converts to and from
/// Org.BouncyCastle.Asn1.X509.KeyUsage.IntValue unchanged.
/// </summary>
[Flags]
public enum KeyUsage {
    /// <summary>
    /// None is 0, the empty set, so (usage &amp; KeyCertSign) == 0 holds for None and for any set
    /// that lacks that bit.
    /// </summary>
    None = 0,
    EncipherOnly = 1,
    CrlSign = 2,
    KeyCertSign = 4,
    KeyAgreement = 8,
    DataEncipherment = 16,
    KeyEncipherment = 32,
    NonRepudiation = 64,
    DigitalSignature = 128,
    /// <summary>
    /// 32768 is 0x8000, the only bit outside the low byte; the other eight usages fit within 0 to
    /// 255, so DigitalSignature | KeyEncipherment is 128 + 32 = 160.
    /// </summary>
    DecipherOnly = 32768,
}

/// <summary>
/// The values are the CRLReason codes of RFC 5280 (7 is not used), so a code casts to this enum.
/// </summary>
public enum RevocationReasons {
    Unspecified = 0,
    KeyCompromise = 1,
    CACompromise = 2,
    AffiliationChanged = 3,
    Superseded = 4,
    CessationOfOperation = 5,
    CertificateHold = 6,
    /// <summary>
    /// Because 7 is skipped, casting 7 gives an unnamed value for which Enum.IsDefined returns
    /// false.
    /// </summary>
    RemoveFromCRL = 8,
    PrivilegeWithdrawn = 9,
    AACompromise = 10,
}

/// <summary>
/// Values rise with strength, Must 2 over Should 1 over 0, so one level compares numerically
/// against another.
/// </summary>
public enum GenerationRequirementLevels {
    Must = 2,
    Should = 1,
    DontInclude = 0,
    /// <summary>
    /// Names of DontInclude in other versions of the library.
    /// </summary>
    NotAdd = 0,
    /// <summary>
    /// Never, No and NoNeed, like NotAdd, equal DontInclude at 0, which is also the default, so an
    /// unset field reads as DontInclude.
    /// </summary>
    Never = 0,
    No = 0,
    NoNeed = 0,
}

/// <summary>
/// Get is 0 and therefore the default method.
/// </summary>
internal enum HttpMethods {
    Get = 0,
    Post = 1,
}

/// <summary>
/// None and No are both 0, the default; the three inclusion choices follow as 1 to 3.
/// </summary>
public enum InclusionLevel {
    None = 0,
    /// <summary>
    /// Name of None in other versions of the library.
    /// </summary>
    No = 0,
    WholeChain = 1,
    SigningCertificateOnly = 2,
    CertificateAuthoritiesOnly = 3,
}

/// <summary>
/// Levels rise from Trace 0 to Error 3, so level &gt;= Warning holds for Warning and Error only.
/// </summary>
public enum LogLevels {
    Trace = 0,
    Info = 1,
    Warning = 2,
    Error = 3,
    // Names other versions of the SDK give the four levels, in the same order.
    TraceVerb = Trace,
    /// <summary>
    /// TraceErr has the value of Info, 1, and LogErr has the value of Error, 3.
    /// </summary>
    TraceErr = Info,
    LogWarn = Warning,
    LogErr = Error,
}

/// <summary>
/// No member is 0, so default(NameGeneratorTypePolicies) names no policy; named values run 1 to 4.
/// </summary>
public enum NameGeneratorTypePolicies {
    PrintableStringsOnly = 1,
    [Obsolete("Use Utf8StringsWhenPossible instead. If still being used, policy will actually behave like Utf8StringsWhenPossible.")]
    Utf8StringsOnly = 2,
    Utf8StringsWhenNecessary = 3,
    Utf8StringsWhenPossible = 4,
    /// <summary>
    /// Name of Utf8StringsWhenNecessary in other versions of the library.
    /// </summary>
    PreferPrintableString = 3,
}

/// <summary>
/// Good is 0, so an unset status reads as Good.
/// </summary>
public enum OcspCertificateStatus {
    Good = 0,
    Revoked = 1,
    Unknown = 2,
}

/// <summary>
/// Values run 0 to 14 without gaps; the Current and Reference pairs at 11 to 14 mirror each other
/// for the present moment and for a reference date.
/// </summary>
internal enum OcspMessageKeys {
    WrongSN = 0,
    IssuerNotFound = 1,
    InvalidSignature = 2,
    IssuerNameDoesNotMatch = 3,
    IssuerKeyDoesNotMatch = 4,
    IssuerExtKeyUsageUnauthorized = 5,
    ResponseIsNotYetValid = 6,
    ResponseIsExpired = 7,
    ResponseWasNotYetValid = 8,
    ResponseWasExpired = 9,
    UnauthorizedResponder = 10,
    CurrentDateBeforeReported = 11,
    CurrentDateExceedsNextUpdate = 12,
    ReferenceDateBeforeReported = 13,
    ReferenceDateExceedsNextUpdate = 14,
}

/// <summary>
/// No member has the value 4, so a status of 4 cast to this enum is an unnamed value; Successful is
/// 0 and the default.
/// </summary>
public enum OcspStatus {
    Successful = 0,
    MalformedRequest = 1,
    InternalError = 2,
    TryLater = 3,
    SigRequired = 5,
    Unauthorized = 6,
    Unknown = 7,
}

internal enum PadesMessageKeys {
    Name = 0,
    DigitallySignedBy = 1,
    NationalId = 2,
    Role = 3,
    Reason = 4,
    Location = 5,
    Date = 6,
    DssEntriesMissing = 7,
    DocumentTimestampMissing = 8,
    DocTimestampMessageImprintValid = 9,
}

/// <summary>
/// PKCertificate is 0, so the default PEM object kind is a certificate.
/// </summary>
public enum PemObjects {
    PKCertificate = 0,
    Crl = 1,
    Csr = 2,
    Pkcs7 = 3,
    Cms = 4,
    PrivateKey = 5,
    EncryptedPrivateKey = 6,
    AttributeCertificate = 7,
    PublicKey = 8,
}

public enum SignatureFinisherStates {
    AllSignatures = 0,
    CompletedSignaturessOnly = 1,
    SignaturesWithoutErrorsOnly = 2,
}

internal enum TslMessageKeys {
    InvalidTslSignature = 0,
    TslIsValid = 1,
    CouldNotValidateTslSignature = 2,
    TslNotYetValid = 3,
    TslExpired = 4,
    CaNotValid = 5,
    CaWasNotYetValid = 6,
    CaWasNotValid = 7,
    CaWasValid = 8,
    CaHasNoValidServiceHistory = 9,
    TspNotFound = 10,
    TslNotAvailable = 11,
}

/// <summary>
/// Error is 0, so an unset failure level is Error, the same value NotAllowed holds; Warning 1 and
/// Ignore 2 follow, so a higher value is a milder outcome.
/// </summary>
public enum ValidationFailureLevels {
    Error = 0,
    Warning = 1,
    Ignore = 2,
    // Name other versions of the SDK give.
    NotAllowed = Error,
}

/// <summary>
/// Values run 0 to 66 without gaps, and Success at 0 is the default. Only some members carry a
/// Message attribute, so a lookup of that attribute on any other member finds none.
/// </summary>
public enum ValidationItemTypes {
    Success = 0,
    [Message("The certificate is not yet valid")]
    CertificateNotYetValid = 1,
    [Message("The certificate is expired")]
    CertificateExpired = 2,
    [Message("The certificate was revoked")]
    CertificateRevoked = 3,
    [Message("The certificate's issuer could not be found")]
    CertificateIssuerNotFound = 4,
    [Message("The certificate's revocation status could not be verified")]
    CertificateRevocationStatusUnknown = 5,
    [Message("The certificate chain root is not trusted")]
    CertificateChainRootNotTrusted = 6,
    [Message("The certificate's signature not valid")]
    InvalidCertificateSignature = 7,
    [Message("Could not decode a part of the object being validated")]
    DecodeError = 8,
    [Message("A required signed attribute is missing")]
    RequiredSignedAttributeMissing = 9,
    ForbiddenSignedAttributePresent = 10,
    RequiredUnsignedAttributeMissing = 11,
    ForbiddenUnsignedAttributePresent = 12,
    [Message("The content-type attribute specifies a different content-type than that of the CMS")]
    ContentTypeMismatch = 13,
    [Message("The message digest attribute specifies a digest that does not match the digest of the signed data")]
    MessageDigestMismatch = 14,
    [Message("The signing certificate attribute specifies a certificate digest that does not match the digest of the signer's certificate")]
    SigningCertificateDigestMismatch = 15,
    [Message("The signature algorithm validation failed")]
    SignatureAlgorithmValidationFailed = 16,
    RevocationDataIssuedBeforeGracePeriod = 17,
    [Message("The date reference used to validate the signature is not certified")]
    UncertifiedDateReference = 18,
    SignaturePolicyMismatch = 19,
    SigningTimeOutOfCertificateValidity = 20,
    UnknownSignedAttributesPresent = 21,
    UnknownUnsignedAttributesPresent = 22,
    TimestampWithMoreThanOneSigner = 23,
    [Message("The timestamp message-imprint is not the same as the computed message-imprint")]
    TimestampMessageImprintMismatch = 24,
    TimestampValidationException = 25,
    CompleteReferencesMismatch = 26,
    InvalidSignatureTimestamp = 27,
    InvalidReferencesTimestamp = 28,
    InvalidSigAndRefsTimestamp = 29,
    InvalidArchiveTimestamp = 30,
    InvalidKeyUsage = 31,
    InvalidOcspResponse = 32,
    UnauthorizedIssuer = 33,
    UnknownRootTrustStatus = 34,
    InvalidTsl = 35,
    InvalidCrl = 36,
    CertificateIssuerValid = 37,
    CertificateIssuerInvalid = 38,
    CertificateValidationFailed = 39,
    SignatureVulnerableToSignerSubstitution = 40,
    InvalidXmlSignatureSchema = 41,
    XmlDSigCoreValidationFailed = 42,
    SignatureTimestampIgnored = 43,
    InvalidCertificationPathLen = 44,
    SigningCertificateNotFound = 45,
    UnauthorizedACIssuer = 46,
    AlgorithmNotAllowed = 47,
    UnacceptableSignaturePolicy = 48,
    TslNotAvailable = 49,
    SigningCertificateIssuerMismatch = 50,
    SigningCertificateSerialNumberMismatch = 51,
    PdfAnnotationChangesAfterSignature = 52,
    InvalidPdfByteRange = 53,
    RequiredDssEntryMissing = 54,
    InvalidDocumentTimestamp = 55,
    CannotValidateArchiveTimestampPrecedence = 56,
    CannotValidateSigAndRefsTimestampPrecedence = 57,
    CannotValidateSignatureTimestampPrecedence = 58,
    // Items other versions of the SDK report apart, which policies set levels for; this version
    // raises none of them (a chain certificate's revocation is its issuer's
    // CertificateRevocationStatusUnknown, and a CRL's chain is a warning of InvalidCrl).
    ChainRevocationUnknown = 59,
    UntrustedCrlChain = 60,
    SignatureTimestampRequiredAttributeAbsent = 61,
    SignatureTimestampForbiddenAttributePresent = 62,
    UnknownAttributeInSignatureTimestamp = 63,
    // ICP-Brasil items other versions report (the signer site ignores them for electronic signatures).
    RubricVerified = 64,
    PkiItiCertificateVerified = 65,
    TimestampPoliceVerification = 66,
}

internal enum ValidationMessageKeys {
    Results = 0,
    NoChecks = 1,
    NChecks = 2,
    NErrors = 3,
    NWarnings = 4,
    AllPassed = 5,
    NPassed = 6,
    Errors = 7,
    Warnings = 8,
    PassedChecks = 9,
    NoRootTrustArbitrator = 10,
    AlgorithmNotAllowed = 11,
}

/// <summary>
/// The values do not follow strictness: Must 2, Should 1, May 0, then ShouldNot 3 and MustNot 4. So
/// level &gt; Should holds for Must, ShouldNot and MustNot alike, and numeric comparison cannot
/// rank these levels.
/// </summary>
public enum ValidationRequirementLevels {
    Must = 2,
    Should = 1,
    /// <summary>
    /// May is 0, the default, so an unset requirement reads as May and as every alias set equal to
    /// it.
    /// </summary>
    May = 0,
    ShouldNot = 3,
    MustNot = 4,
    // Names other versions of the SDK give the same levels, as the parts built on them call them.
    Required = Must,
    Mandatory = Must,
    Allowed = May,
    Optional = May,
    // "Not checked": the attribute may be present or not.
    NotPresent = May,
    Disabled = May,
    Ignore = May,
    NoCheck = May,
}
}
