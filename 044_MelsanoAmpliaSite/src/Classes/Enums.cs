using Melsano.DataAnnotations;

namespace Melsano.Amplia.Site.Classes;

/// <summary>
/// Values are explicit and start at 1, so the default 0 never stands for a real type. Keep existing
/// numbers when adding members.
/// </summary>
public enum CACertificateTypes
{
    RootCA = 1,
    IntermediateCA = 2
}

/// <summary>
/// Specifies the encoding of the accessMethods values in CRL distribution point and AIA information accesses
/// </summary>
public enum AiaEncodings
{
    /// <summary>
    /// id-ad-caIssuers's URI comes first than id-ad-ocsp's URI and they alternate if there are more than one entry
    /// </summary>
    AlternatingStartingWithCAIssuers = 1,

    /// <summary>
    /// id-ad-ocsp's URI comes first than id-ad-caIssuers's URI and they alternate if there are more than one entry
    /// </summary>
    AlternatingStartingWithOcsp = 2,

    /// <summary>
    /// id-ad-caIssuers's URIs comes first then id-ad-ocsp's URIs are appended
    /// </summary>
    CAIssuersThenOcsp = 3,

    /// <summary>
    /// id-ad-ocsp's URIs comes first then id-ad-caIssuers's URIs are appended
    /// </summary>
    OcspThenCAIssuers = 4,

    /// <summary>
    /// Only id-ad-caIssuers's URIs generate entries 
    /// </summary>
    CAIssuersOnly = 5,

    /// <summary>
    /// If there are more than one entry, the first id-ad-caIssuers's URI is used then the first id-ad-ocsp's URI is appended   
    /// </summary>
    SingleCAIssuersThenSingleOcsp = 6,

    /// <summary>
    /// If there are more than one entry, the first id-ad-ocsp's URI is used then the first id-ad-caIssuers's URI is appended
    /// </summary>
    SingleOcspThenSingleCAIssuers = 7,

    /// <summary>
    /// If there are more than one entry, only the first id-ad-caIssuers's URI is used
    /// </summary>
    SingleCAIssuers = 8,
}
        
/// <summary>
/// Represents abstract storage folders
/// </summary>
public enum BlobStorageFolders
{
    /// <summary>
    /// These values start at 1 and are explicit. If they are persisted or used in paths,
    /// renumbering one would orphan the stored blobs.
    /// </summary>
    Uploads = 1,
    AppCerts = 2,
    Assets = 3,                                 
    Certificates = 4,
    Crls = 5,
    LatestCrls = 6,
    CACertificates = 7,
    KeyCsrs = 8,
    CustomImages = 9,
    AgreementsToSign = 10,
    AgreementsSigned = 11,
    Temp = 12,
    ManagedCertificates = 13,
    WebhookResponses = 14,
    CertificateChainItems = 15,
    BlobIntegrityCheckResults = 16
}

/// <summary>
/// Purposes for cryptographic protection with <see cref="Microsoft.AspNetCore.DataProtection.IDataProtectionProvider"/>
/// </summary>
public enum DataProtectionPurposes
{
    /// <summary>
    /// Each purpose isolates its protected payloads. Changing this value makes data protected
    /// earlier unreadable.
    /// </summary>
    CachedIdnProtection = 1,
}

/// <summary>
/// Lists standard OID values used throughout the application
/// </summary>
/// <remarks>
/// There are several OID-related enums in engine and amplia-api packages, but those are mostly targeted at business logic. This in site class is to be used with frameworks like BouncyCastle
/// </remarks>
public static class Oids
{
    /// <summary>
    /// These are dotted OID strings for frameworks such as BouncyCastle, so they must match the
    /// standard values exactly.
    /// </summary>
    public const string AuthenticationInfo = "1.3.6.1.5.5.7.10.1";
    public const string AccessIdentity = "1.3.6.1.5.5.7.10.2";

    /// <summary>
    /// This is the standard X.509 subjectAltName extension OID.
    /// </summary>
    public const string SubjectAlternativeName = "2.5.29.17";
}
        
/// <summary>
/// Error codes for SQL server exceptions
/// </summary>
public enum SqlExceptionNumbers
{
    /// <summary>
    /// Both duplicate numbers signal a uniqueness violation, one from a unique index and one from a
    /// primary or unique key constraint. Handlers should treat them alike.
    /// </summary>
    DuplicateRow = 2601,
    DuplicateKey = 2627,
    /// <summary>
    /// Numbers raised by user code start at this value on SQL Server.
    /// </summary>
    UserDefined = 50000
}

/// <summary>
/// These are logging event ids, so log filters and alerts depend on them. Keep existing numbers and
/// append new ones at the end.
/// </summary>
public enum EventIds
{
    ApplicationStartError = 1,          // Application initialization error
    UnhandledException = 2,
    RequestedCrlForInexistentRepository = 3,
    NoCrlIssuedForRepository = 4,
    CrlDownloadError = 5,
    CrlCacheHit = 6,
    CrlCacheMiss = 7,
    CrlCacheExpired = 8,
    IssuingCrl = 9,
    NewCrlNotNeeded = 10,
    JobStarted = 11,
    JobCompleted = 12,
    JobError = 13,
    ApiExceptionCaught = 14,
    CertificateDecodeError = 15,
    InvalidClaims = 16,
    InvalidHeader = 17,
    CrlTriggeredLate = 18,
    CrlTriggeredTimely = 19,
    CrlTriggeredEarly = 20,
    KeyStoreParametersTestFailed = 21,
    AdminTaskFailed = 22,
    CAActivated = 23,
    CAActivationError = 24,
    CADeactivated = 25,
    CADeactivationError = 26,
    CheckCrlJobRunnedForInactiveCA = 27,
    SmsSendError = 28,
    ForbiddenExceptionCaught = 29,
    CertificateDiscarded = 30,
    CommandLineToolError = 31,
    IssueCrlJobRunnedForInactiveCA = 32,
    CrlIssueDeadlineMissed = 33,
    CACertCacheHit = 34,
    CACertCacheMiss = 35,
    CACertCacheExpired = 36,
    CrlIssueEnqueueFailed = 37,
    KryptusUserDeleteError = 38,
    DanglingBlob = 39,
    KeyUsedForSignature = 40,
    KeyUsedForDecryption = 41,
    KeyUsedForBatchDecryption = 42,
    InvalidCiphersOnBatch = 43,
    KeyUsedForEncryption = 44,
    UsingUnhealthyKeyStoreClusterNode = 45,
    KeyStoreClusterNodeMonitorStarted = 46,
    KeyStoreClusterNodeMonitorStopped = 47,
    KeyStoreClusterNodeDown = 48,
    KeyStoreClusterNodeUp = 49,
    RecurringJobsScheduleFailed = 50,
    BlobStorageIntegrityCheckFailed = 51,
    CrlBlobRepaired = 52,
    HsmAuthTokenRejected = 53,
    KeyStorePartitionSetLockStatusFailed = 54,
    KeyStorePartitionUndulyLocked = 55,
}

/// <summary>
/// Enumerates the different portable media flags for a client's key.
/// </summary>
[Flags()]
public enum KeyMediaFlags
{
    /// <summary>
    /// Flags combine with bitwise OR, so every new member must be a fresh power of two. For
    /// example, PC | Mobile = 5. None means no medium is allowed.
    /// </summary>
    None = 0,
    PC = 1,
    CryptoDevice = 2,
    Mobile = 4,
    Cloud = 8
}

/// <summary>
/// Enumerates the possible key store health checks
/// </summary>
public enum KeyStoreHealthCheckTypes
{
    /// <summary>
    /// Names the operation used to probe a key store node.
    /// </summary>
    SignHash = 1,
    GetKeyInfo = 2
}
