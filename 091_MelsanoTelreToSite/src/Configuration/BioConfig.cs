/*
 * Binds the biometric settings. These cover per-subscription defaults, match thresholds for each
 * face provider, lifetimes, cleanup batching and session processor timing. Nested sections cover
 * pages, geolocation, identification, manual validation, enrollment batches, video identification
 * and FaceTec.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio.Settings;
using Melsano.TelreTo.Site.ClientAppApi.Settings;

namespace Melsano.TelreTo.Site.Configuration;

/// <summary>
/// The "Bio" section. A subscription's own setting, where it has one, wins over the default here.
/// </summary>
public class BioConfig
{
	/// <summary>
	/// The Default* values are the fallbacks used for a subscription that has no value of its own.
	/// </summary>
	public bool DefaultCanPerformBioSessions { get; set; }
	public bool DefaultCanUseVideoIdentifications { get; set; }
	public bool DefaultVerifyFaceIdentityExternally { get; set; }
	public FaceIdentityVerificationProviders DefaultFaceIdentityVerificationProvider { get; set; }
	public FaceCaptureProviders DefaultFaceCaptureProvider { get; set; }
	public BioSessionPlatformPreferences DefaultPlatformPreference { get; set; }
	public HashSet<BioSubjectIdentifierFormats> DefaultAllowedSubjectIdentifierFormats { get; set; }
	/// <summary>
	/// Nullable, so an absent interval stays distinct from zero.
	/// </summary>
	public TimeSpan? DefaultDeferrableOperationPollInterval { get; set; }

	/// <summary>
	/// FaceTec thresholds are integer match levels, with separate minimums for enrollment,
	/// authentication and document face matches.
	/// </summary>
	public int Enrollment2dValidationFaceTecMinMatchLevel { get; set; }
	public int AuthenticationFaceTecMatch2d2dMinMatchLevel { get; set; }
	public int AuthenticationFaceTecMatch3d2dMinMatchLevel { get; set; }
	public bool AuthenticationVerifyFaceIdentityExternallyOnNoMatch { get; set; }
	public bool AuthenticationUpdateSubjectFaceOnExternalFaceIdentityGoodMatch { get; set; }
	public bool UpdateSubjectFaceOnLiveness3dAuthentications { get; set; }
	public bool UseLowQualityFaceAuthentication { get; set; }
	public int DocumentFaceMatch2d2dMinMatchLevel { get; set; }
	public int DocumentFaceMatch3d2dMinMatchLevel { get; set; }
	/// <summary>
	/// Datavalid thresholds are floats, while FortFace uses integer ranks. Each pair gives one
	/// lower bound for a good match and one for an uncertain match.
	/// </summary>
	public float DatavalidGoodMatchMinLevel { get; set; }
	public float DatavalidUncertainMatchMinLevel { get; set; }
	public int FortFaceGoodMatchMinRank { get; set; }
	public int FortFaceUncertainMatchMinRank { get; set; }
	public int FortFaceLivenessAttemptLimit { get; set; }

	public bool StoreResultDataForEnrollmentSessions { get; set; }
	public bool StoreResultDataForAuthenticationSessions { get; set; }
	public bool EnableFaceTecRootProxy { get; set; }
	public int MaxAllowedSubjectListLimit { get; set; }
	public int MaxBioSessionReturnUrlWhitelistedAuthorities { get; set; }
	public string BioSubjectImageQualityCheckJobSubscriptions { get; set; }

	/// <summary>
	/// Lifetimes are TimeSpan values, so one left out of configuration is TimeSpan.Zero.
	/// </summary>
	public TimeSpan BioApiSessionExpiration { get; set; }
	public TimeSpan BioResultApiSessionExpiration { get; set; }
	public TimeSpan BioSensitiveDataTicketExpiration { get; set; }
	public TimeSpan BioSessionUrlExpiration { get; set; }
	public TimeSpan BioSessionQrCodeExpiration { get; set; }
	public TimeSpan CleanupExpirationGracePeriod { get; set; }
	public TimeSpan CleanupExpirationBatchDelay { get; set; }
	// The bio session cleanup reruns while a batch comes back full: unset (0), every run expired nothing and
	// rescheduled itself at once. The batch of the other cleanups (1000 rows).
	public int CleanupExpirationBatchSize { get; set; } = 1000;

	public LogLevel? BioSessionProcessorLogLevel { get; set; }
	public TimeSpan ProcessorPollCycle { get; set; }
	public TimeSpan ProcessorPingCycle { get; set; }
	public TimeSpan ProcessorMaxPingAge { get; set; }

	/// <summary>
	/// SessionPage and FaceTecIdScan have no initializer and stay null when their sections are
	/// missing. The other sections start as empty instances.
	/// </summary>
	public BioSessionPageSettings SessionPage { get; set; }
	public BioSessionGeolocationSettings Geolocation { get; set; } = new();
	public BioIdentificationConfig Identification { get; set; } = new();
	public BioManualValidationSettings ManualValidation { get; set; } = new();
	public BioEnrollmentBatchConfig EnrollmentBatch { get; set; } = new();
	public VideoIdentificationSessionSettings VideoIdentification { get; set; } = new();
	public FaceTecIdScanSettings FaceTecIdScan { get; set; }
	public FaceTecMongoMigrationConfig FaceTecMongoMigration { get; set; } = new();
}
