using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Site.Classes;

/// <summary>
/// Values start at 1, so an unassigned BiometricSource (0) matches no member. The [Code] strings
/// are a second identifier, so keep them stable.
/// </summary>
public enum BiometricSource
{
    /// <summary>
    /// Reference to a file holder file.
    /// </summary>
    /// <remarks>
    /// Not currently supported in this website, but a future version of this API could support it.
    /// </remarks>
    [Code("HF")]
    HolderFile = 1,

    [Code("PS")]
    NorletraPSBio = 2,
    // Members the site (006) uses.
    [Code("BRA_ORD")] BrazilOrder = 3,
    [Code("NOR_BIO_DAT")] NorletraBioData = 4,
}

/// <summary>
/// Only Uploads has an explicit value. Later members count up from it, so SafSearchByQuery is 34
/// and Pep is 38. Inserting or reordering members shifts every number after that point, so add new
/// folders at the end.
/// </summary>
public enum BlobStorageFolders
{
    Uploads = 1,
    AppCerts,
    Assets,
    HolderFiles,
    Temp,
    SignedValidationAgreements,
    RegistationAuthorityLogos,
    DeviceCsrs,
    OrderDossier,
    OrderAdditionalDossier,
    Agreements,
    AgreementSignatures,
    VideoConferences,
    VideoConferenceSubtitles,
    AgentRevokeDocuments,
    OrderCsrs,
    CsrDecodeFailures,
    Reports,
    HolderFileSources,
    HolderFileSourceSignatures,
    NorletraPSBioData,
    SuspectFaceBiometrics,
    OrderSuspectedFaceBiometrics,
    WebhookResponses,
    LivenessImages,
    LivenessTrail,
    SafOccurence,
    DailyReports,
    DocumentValidationData,
    RegistrationAgentsBiometrics,
    RegistrationAgentsCertificates,
    VideoIdentifications,
    VideoIdentificationReports,
    SafSearchByQuery,
    SafSearchByOrderData,
    videoIdentificationResponses,
    CertificationAuthorityLogos,
    Pep,
    VideoConferenceRecordings,
    VideoConferenceRecordingSubtitles,
    VideoIdentificationResultFiles,
    VideoIdentificationVideos,
    RevocationRequestLetters,
}

public enum CertificateSources
{
    /// <summary>
    /// Manual, user-signed certificate.
    /// </summary>
    [Code("USER")]
    User = 1,

    /// <summary>
    /// Remote, automatic certificate.
    /// </summary>
    [Code("AMPLIA")]
    Amplia = 2,

    /// <summary>
    /// The certificate was imported from an HSM
    /// </summary>
    [Code("HSM_IMPORT")]
    HsmImport = 3,
}

/// <summary>
/// Standard is 0, so an unassigned generator value selects Standard.
/// </summary>
public enum DocumentGenerators
{
    /// <summary>
    /// The default, standard document generator.
    /// </summary>
    Standard = 0,

    /// <summary>
    /// The document generator used by Caldenia.
    /// </summary>
    Caldenia = 1,

    /// <summary>
    /// The document generator used by ALLADEX.
    /// </summary>
    Alladex = 2,
}

/// <summary>
/// Each id is written out explicitly. Keep them unique and do not reuse a number for a different
/// event.
/// </summary>
public enum EventIds
{
    InvalidCaptcha = 1,
    SyncSubscriptionRecoveryFailed = 2,
    DossierGenerationFailed = 3,
    CsrDecodeFailed = 4,
    RfbQueryServerCertificateRejected = 5,
    NorletraPSBioServerCertificateRejected = 6,
    RasServerCertificateRejected = 7,
    SafServerCertificateRejected = 8,
    AcertpixServerCertificateRejected = 9,
    HolderEmailValidationInstructionEmailSkipped = 10,
    DatavalidAuthorizationFailure = 11,
    PgccHashFailure = 12,
    DatavalidUnmappedIssuerUf = 13,
    PortalTransparenciaPepQueryFailed = 14,
    PortalTransparenciaNotConfigured = 15,
}

/// <summary>
/// None is 0, so an unassigned value means no face validation provider.
/// </summary>
public enum FaceValidationProviders
{
    None = 0,
    Serpro = 1,
}

/// <summary>
/// There are no explicit values: PKCS1 is 0 (and therefore the default) and PKCS8 is 1.
/// </summary>
public enum PKType
{
    PKCS1,
    PKCS8
}

/// <summary>
/// Codes start at 1, so 0 matches no quiz question.
/// </summary>
public enum QuizCodes
{
    BirthMonth = 1,
    BirthDay = 2,
    BirthYear = 3,
    FirstName = 4,
    MiddleName = 5,
    HolderIdentifier = 6,
}

public enum UpdateOrderHolderTypes
{
    Validation = 1,
    Prefill = 2,
    PreVideoIdentification = 3,
}

/// <summary>
/// Values start at 1. An unassigned value is 0, which matches none of these members.
/// </summary>
public enum LivenessPlatformPreferences
{
    /// <summary>
    /// Do not update the liveness platform of the remote operation to Web or Mobile. Instead, use the default preferences based on the device type and platform in the request.
    /// </summary>
    NoPreference = 1,

    /// <summary>
    /// Prefer the mobile platform when the device type is mobile. This is the default.
    /// </summary>
    PreferMobile = 2,

    /// <summary>
    /// Require the mobile liveness platform.
    /// </summary>
    /// <remarks>
    /// Not recommended.
    /// </remarks>
    RequireMobile = 3,
}
