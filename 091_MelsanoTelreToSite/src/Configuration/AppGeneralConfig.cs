using System;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;

namespace Melsano.TelreTo.Site.Configuration;

/// <summary>
/// Each TimeSpan setting has a double companion in minutes or seconds (or MB for byte sizes). Both
/// read and write the same value, so setting either one updates the other, and whichever is
/// assigned last wins.
/// </summary>
public class AppGeneralConfig
{
    /// <summary>
    /// A flag that tells whether this TELRETO site is running on the TelreToCloud or not.
    /// </summary>
    public bool IsCloud { get; set; }
    /// <summary>
    /// Comma-separated names of the request headers written to the HTTP log.
    /// </summary>
    public string LogRequestHeaders { get; set; }
    /// <summary>
    /// Flavour of TELRETO that this site represents (Full or Base)
    /// </summary>
    public Flavours Flavour { get; set; }
    /// <summary>
    /// A flag indicating whether the "Powered by" link should be hidden.
    /// </summary>
    public bool HidePoweredBy { get; set; } = false;
    /// <summary>
    /// Define which signature policies should be shown by default on the Signature Step 1
    /// </summary>
    public SignaturePolicies DefaultSignaturePolicy { get; set; }
    /// <summary>
    /// Define whether the transactions should be registered
    /// </summary>
    public bool RegisterTransactions { get; set; } = true;
    /// <summary>
    /// A flag telling the app that it is the only one handling operations. If set to true, then
    /// operations can be cached in memory (instead of in a database or other centralized data store).
    /// If set to false, disable operation caches and assume another instance might be handling the
    /// operation. If instances are being run behind a load balancer this option should be set to false.
    /// </summary>
    public bool OptimizeForSingleInstance { get; set; }
    /// <summary>
    /// Defines root database schema.
    /// </summary>
    public string? DatabaseSchema { get; set; }
    /// <summary>
    /// Defines database schema containing Hangfire tables and special functions.
    /// </summary>
    public string? HangfireDatabaseSchema { get; set; }
    /// <summary>
    /// Defines whether signature timestamps are shown on the site
    /// </summary>
    public bool? ShowTimestamps { get; set; }
    /// <summary>
    /// Defines whether operation transaction IDs are shown in the site application
    /// </summary>
    public bool? ShowTransactions { get; set; }
    /// <summary>
    /// The default security context for anonymous authentications, defaults to 00000001-0000-0000-3000-000000000001 (Default)
    /// </summary>
    public Guid DefaultSecurityContext { get; set; } = Constants.DefaultSecurityContext;
    /// <summary>
    /// When a signature operation (PAdES, CAdES or XML) is opened and requires a encryption certificate, what
    /// document key type should be preselected on the view. Users might override this value.
    /// Defaults to Unencrypted.
    /// </summary>
    public DocumentKeyTypes DefaultDocumentKeyType { get; set; } = DocumentKeyTypes.Unencrypted;
    /// <summary>
    /// Read through GetDefaultDateTimeFormat so that SigningTimeFormat, when set, takes precedence
    /// over this value.
    /// </summary>
    [Obsolete("Use GetDefaultDateTimeFormat() instead")]
    public DateTimeFormats DefaultDateTimeFormat { get; set; } = DateTimeFormats.Long;
    [Obsolete("Use GetDefaultDateTimeFormat() instead")]
    public string? SigningTimeFormat { get; set; }
    /// <summary>
    /// Returns the default date/time format based on
    /// the DefaultDateTimeFormat or SigningTimeFormat settings.
    /// </summary>
    public DateTimeFormats GetDefaultDateTimeFormat()
    {
        // A non-empty SigningTimeFormat overrides DefaultDateTimeFormat. Null and empty both fall
        // back to the enum value.
        if (string.IsNullOrEmpty(SigningTimeFormat))
        {
            return DefaultDateTimeFormat;
        }
        // The raw format string is handed to Util.ParseNetFormat, and any failure it raises
        // surfaces here.
        return Util.ParseNetFormat(SigningTimeFormat);
    }
    /// <summary>
    /// Signature session validity time in minutes.
    /// </summary>
    public TimeSpan SignatureSessionValidity { get; set; } = TimeSpan.FromHours(4);
    /// <summary>
    /// Minutes view of SignatureSessionValidity. The 4-hour default reads as 240, and setting 90
    /// stores 1h30m.
    /// </summary>
    public double SignatureSessionValidityMinutes
    {
        get => SignatureSessionValidity.TotalMinutes;
        set => SignatureSessionValidity = TimeSpan.FromMinutes(value);
    }
    /// <summary>
    /// Blob token validity time in minutes. Defaults to 60 minutes.
    /// </summary>
    public TimeSpan BlobTokenValidity { get; set; } = TimeSpan.FromHours(1);
    /// <summary>
    /// Minutes view of BlobTokenValidity; the 1-hour default reads as 60.
    /// </summary>
    public double BlobTokenValidityMinutes
    {
        get => BlobTokenValidity.TotalMinutes;
        set => BlobTokenValidity = TimeSpan.FromMinutes(value);
    }
    /// <summary>
    /// Maximum time a document will be available for download. E.g. if set to 60, a document will be available
    /// up to 60 days after creation. Please note that some API methods allow overriding this setting, and the
    /// Signature API method also uses the signature session expiration to determine the availability of created
    /// signatures.
    /// </summary>
    public int? DocumentAvailabilityDays { get; set; }
    /// <summary>
    /// Only used when DocumentAvailabilityDays is null. AddYears is calendar-based, so 1 year from
    /// Feb 29 lands on Feb 28.
    /// </summary>
    public int? DocumentAvailabilityYears { get; set; }
    /// <summary>
    /// Guard for AddDocumentAvailability and GetDocumentAvailabilityFromNow, which throw when this
    /// is false.
    /// </summary>
    public bool HasDocumentAvailability =>
        DocumentAvailabilityDays != null || DocumentAvailabilityYears != null;
    /// <summary>
    /// Days take precedence: if both are set, DocumentAvailabilityYears is ignored. With neither
    /// set this throws InvalidOperationException, so callers must check HasDocumentAvailability
    /// first.
    /// </summary>
    public DateTimeOffset AddDocumentAvailability(DateTimeOffset date)
    {
        if (DocumentAvailabilityDays != null) return date.AddDays(DocumentAvailabilityDays.Value);
        if (DocumentAvailabilityYears != null) return date.AddYears(DocumentAvailabilityYears.Value);
        throw new InvalidOperationException();
    }
    /// <summary>
    /// Uses the local clock, so the result carries the server's local UTC offset rather than UTC.
    /// </summary>
    public DateTimeOffset GetDocumentAvailabilityFromNow()
    {
        return AddDocumentAvailability(DateTimeOffset.Now);
    }
    /// <summary>
    /// Duration of the cache for Brazilian attribute certificates.
    /// </summary>
    public TimeSpan AttributeCertificateCacheDuration { get; set; } = TimeSpan.FromMinutes(5);
    /// <summary>
    /// Minutes view of AttributeCertificateCacheDuration; the default reads as 5.
    /// </summary>
    public double AttributeCertificateCacheDurationMinutes
    {
        get => AttributeCertificateCacheDuration.TotalMinutes;
        set => AttributeCertificateCacheDuration = TimeSpan.FromMinutes(value);
    }
    /// <summary>
    /// Duration of the cache for end user certificates on the PadesFinish controller.
    /// </summary>
    public TimeSpan EndUserCertificateCacheDuration { get; set; } = TimeSpan.FromMinutes(5);
    /// <summary>
    /// Minutes view of EndUserCertificateCacheDuration; the default reads as 5.
    /// </summary>
    public double EndUserCertificateCacheDurationMinutes
    {
        get => EndUserCertificateCacheDuration.TotalMinutes;
        set => EndUserCertificateCacheDuration = TimeSpan.FromMinutes(value);
    }
    /// <summary>
    /// Duration of the cache for CA certificates.
    /// </summary>
    public TimeSpan CACertificateCacheDuration { get; set; } = TimeSpan.FromMinutes(60);
    /// <summary>
    /// Minutes view of CACertificateCacheDuration; the default reads as 60.
    /// </summary>
    public double CACertificateCacheDurationMinutes
    {
        get => CACertificateCacheDuration.TotalMinutes;
        set => CACertificateCacheDuration = TimeSpan.FromMinutes(value);
    }
    /// <summary>
    /// When fetching certificates from remote certificate stores, how long to keep
    /// cached results. Setting this value too low might cause requests to the store 
    /// provider API for each signature operation. Please note that some underlying 
    /// resources have individual cache settings, such as CAs.
    /// </summary>
    public TimeSpan CertificateStoreCacheDuration { get; set; } = TimeSpan.FromSeconds(60);
    /// <summary>
    /// Unlike the cache durations above, this companion is in seconds: the 60-second default reads
    /// as 60, not 1.
    /// </summary>
    public double CertificateStoreCacheDurationSeconds
    {
        get => CertificateStoreCacheDuration.TotalSeconds;
        set => CertificateStoreCacheDuration = TimeSpan.FromSeconds(value);
    }
    /// <summary>
    /// The timeout (in seconds) while waiting for a remote signature request to complete 
    /// before giving up and returning back to the application.
    /// </summary>
    public TimeSpan SignatureCompletionWaitTimeout { get; set; } = TimeSpan.FromSeconds(60);
    /// <summary>
    /// Seconds view of SignatureCompletionWaitTimeout; the default reads as 60.
    /// </summary>
    public double SignatureCompletionWaitTimeoutSeconds
    {
        get => SignatureCompletionWaitTimeout.TotalSeconds;
        set => SignatureCompletionWaitTimeout = TimeSpan.FromSeconds(value);
    }
    /// <summary>
    /// For sessions that are locked on the server by other requests running in parallel, timeout
    /// (in seconds) to wait for the lock to be released before failing.
    /// </summary>
    public TimeSpan SessionCompletionWaitTimeout { get; set; } = TimeSpan.FromSeconds(15);
    /// <summary>
    /// Seconds view of SessionCompletionWaitTimeout; the default reads as 15.
    /// </summary>
    public double SessionCompletionWaitTimeoutSeconds
    {
        get => SessionCompletionWaitTimeout.TotalSeconds;
        set => SessionCompletionWaitTimeout = TimeSpan.FromSeconds(value);
    }
    /// <summary>
    /// Timeout for calls to the PAdES Validation API. Defaults to 60 seconds.
    /// </summary>
    public TimeSpan FileValidationApiTimeout { get; set; } = TimeSpan.FromSeconds(60);
    /// <summary>
    /// Seconds view of FileValidationApiTimeout; the default reads as 60.
    /// </summary>
    public double FileValidationApiTimeoutSeconds
    {
        get => FileValidationApiTimeout.TotalSeconds;
        set => FileValidationApiTimeout = TimeSpan.FromSeconds(value);
    }
    /// <summary>
    /// An interval used in the "Page.waitUntil" call to monitor when a
    /// long running process ends (like a Remote Signature request). 
    /// Defaults to 5s.
    /// </summary>
    public TimeSpan EventMonitoringInterval { get; set; } = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Seconds view of EventMonitoringInterval; the default reads as 5.
    /// </summary>
    public double EventMonitoringIntervalSeconds
    {
        get => EventMonitoringInterval.TotalSeconds;
        set => EventMonitoringInterval = TimeSpan.FromSeconds(value);
    }
    /// <summary>
    /// Duration of the cache for subscribed core web assets.
    /// </summary>
    public TimeSpan SubscriptionAssetCacheDuration { get; set; } = TimeSpan.FromMinutes(60);
    /// <summary>
    /// Minutes view of SubscriptionAssetCacheDuration; the default reads as 60.
    /// </summary>
    public double SubscriptionAssetCacheDurationMinutes
    {
        get => SubscriptionAssetCacheDuration.TotalMinutes;
        set => SubscriptionAssetCacheDuration = TimeSpan.FromMinutes(value);
    }


    /// <summary>
    /// Limit of the body size (in megabytes) of each request processed by the TELRETO site.
    /// Defaults to 136 MB.
    /// </summary>
    private const int Mega = 1024*1024;
    /// <summary>
    /// Holds bytes, not megabytes: 136 * 1,048,576 = 142,606,336. The product is computed in int
    /// and still fits before widening to long.
    /// </summary>
    public long MaxRequestBodySize { get; set; } = 136 * Mega;
    public double MaxRequestBodySizeMB
    {
        // Dividing by a double keeps fractions, so 1,572,864 bytes reads as 1.5 MB rather than 1.
        get => MaxRequestBodySize / (double)Mega;
        // The cast truncates fractional bytes, so 0.5 MB becomes 524,288 bytes.
        set => MaxRequestBodySize = (long)(value * Mega);
    }
    /// <summary>
    /// If true, disable enforcement of minimum data rates in the server
    /// Defaults to false.
    /// </summary>
    public bool DisableMinRequestBodyDataRate { get; set; } = false;
    /// <summary>
    /// How often the background job queue is polled for jobs to process.
    /// </summary>
    public TimeSpan BackgroundJobQueuePollInterval { get; set; } = TimeSpan.FromSeconds(3);
    /// <summary>
    /// Seconds view of BackgroundJobQueuePollInterval; the default reads as 3.
    /// </summary>
    public double BackgroundJobQueuePollIntervalSeconds
    {
        get => BackgroundJobQueuePollInterval.TotalSeconds;
        set => BackgroundJobQueuePollInterval = TimeSpan.FromSeconds(value);
    }
    /// <summary>
    /// (For sites hosted on TelreToCloud): how many worker threads to run to process background jobs.
    /// If no value is informed, it defaults to 4.
    /// </summary>
    public int? BackgroundWorkerCount { get; set; }
    /// <summary>
    /// Number of signature inspection operations per validation.
    /// </summary>
    public int SignatureInspectionMaxValidations { get; set; } = 10;
    /// <summary>
    /// Defines whether the biometrics sessions are enabled.
    /// If enabled, signature sessions may require biometric authentication.
    /// </summary>
    public bool BioSessionsEnabled { get; set; } = false;
    /// <summary>
    /// Defines whether the home page is enabled.
    /// </summary>
    public bool UseCustomStaticHomePage { get; set; } = false;
    /// <summary>
    /// Controls how long a remote first stage can take, in minutes.
    /// </summary>
    public TimeSpan RemoteSignatureTimeout { get; set; } = TimeSpan.FromMinutes(60);
    /// <summary>
    /// Minutes view of RemoteSignatureTimeout; the default reads as 60.
    /// </summary>
    public double RemoteSignatureTimeoutMinutes
    {
        get => RemoteSignatureTimeout.TotalMinutes;
        set => RemoteSignatureTimeout = TimeSpan.FromMinutes(value);
    }
    /// <summary>
    /// For uploads still not processed, the duration in minutes to keep them in upload directory.
    /// </summary>
    public TimeSpan UploadKeepUntil { get; set; } = TimeSpan.FromMinutes(60);
    /// <summary>
    /// Minutes view of UploadKeepUntil; the default reads as 60.
    /// </summary>
    public double UploadKeepUntilMinutes
    {
        get => UploadKeepUntil.TotalMinutes;
        set => UploadKeepUntil = TimeSpan.FromMinutes(value);
    }
    /// <summary>
    /// If true, an unknown revocation status is ignored by default on signature validation. Off
    /// by default.
    /// </summary>
    public bool IgnoreRevocationStatusUnknownByDefault { get; set; } = false;
    /// <summary>
    /// Default number of days bonus days to apply to the calculated revocation data fetching time when extending signatures
    /// </summary>
    public int DefaultMinDaysToExtendArchivalSignature { get; set; } = 0;
    /// <summary>
    /// Defines whether PDF signing policies should use a indirect reference to the policy
    /// identification (OID) string.
    /// </summary>
    public bool UseBrazilianPdfSigningPolicies { get; set; } = false;
    public bool EnableRequestTags { get; set; }
    /// <summary>
    /// For sites hosted on TelreToCloud: define whether processes should ignore the 
    /// Accept-Language header sent by clients and use only the values configured on
    /// the TELRETO site (e.g. DefaultCulture).
    /// </summary>
    public bool IgnoreAcceptLanguageHeader { get; set; } = false;
    /// <summary>
    /// If a file exceeds this size (in megabytes), do not return it directly on AJAX calls
    /// (thus avoiding the browser's "Ajax memory limit"), but save it to a blob and send its id
    /// instead.
    /// </summary>
    public int DirectFileReturnLimit { get; set; } = 5 * Mega;
    /// <summary>
    /// Holds bytes: 5 * 1,048,576 = 5,242,880. DirectFileReturnLimitMB is the megabyte view.
    /// </summary>
    public double DirectFileReturnLimitMB
    {
        get => DirectFileReturnLimit / (double)Mega;
        // The result must fit in an int, so values must stay below 2048 MB (2,147,483,648 bytes
        // would exceed int.MaxValue). Fractional bytes are truncated.
        set => DirectFileReturnLimit = (int)(value * Mega);
    }
    /// <summary>
    /// For all remote resources, how long to keep cached results from the remote source.
    /// </summary>
    public TimeSpan RemoteResourceCacheDuration { get; set; } = TimeSpan.FromMinutes(5);
    /// <summary>
    /// Minutes view of RemoteResourceCacheDuration; the default reads as 5.
    /// </summary>
    public double RemoteResourceCacheDurationMinutes
    {
        get => RemoteResourceCacheDuration.TotalMinutes;
        set => RemoteResourceCacheDuration = TimeSpan.FromMinutes(value);
    }
    /// <summary>
    /// For resources fetched with the "zip export" functionality, defines how long to wait before retrying to delete something that somehow wasn't removed the first time.
    /// E.g.: still open file handles.
    /// </summary>
    public TimeSpan ResourceCleanupRetryDelay { get; set; } = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Seconds view of ResourceCleanupRetryDelay; the default reads as 5.
    /// </summary>
    public double ResourceCleanupRetryDelaySeconds
    {
        get => ResourceCleanupRetryDelay.TotalSeconds;
        set => ResourceCleanupRetryDelay = TimeSpan.FromSeconds(value);
    }
    /// <summary>
    /// Defines whether identifiers shown on the site application should be masked.
    /// E.g.: instead of 42897024070, 42897****70
    /// </summary>
    public bool MaskIdentifiers { get; set; } = true;
    /// <summary>
    /// Defines whether email addresses shown on the site application should be masked.
    /// E.g.: instead of foo@example.com, f***@e******.com
    /// </summary>
    public bool MaskEmailAddresses { get; set; } = true;
    /// <summary>
    /// Configuration for attribute certificates inclusion.
    /// </summary>
    public AttributeCertificateInclusionOptions AttributeCertificateInclusion { get; set; }
    public bool ReturnExceptionsToApplications { get; set; }
    /// <summary>
    /// Defines whether file model URL are complete or just relative paths.
    /// </summary>
    public bool UseAbsoluteFileModelUrl { get; set; } = false;
    /// <summary>
    /// Cache duration for PAdES signature and validation presets.
    /// </summary>
    public TimeSpan PadesPresetCacheDuration { get; set; } = TimeSpan.FromSeconds(60);
    /// <summary>
    /// Seconds view of PadesPresetCacheDuration, even though the two names differ in
    /// "Preset"/"Presets". The default reads as 60.
    /// </summary>
    public double PadesPresetsCacheDurationSeconds
    {
        get => PadesPresetCacheDuration.TotalSeconds;
        set => PadesPresetCacheDuration = TimeSpan.FromSeconds(value);
    }
    /// <summary>
    /// Default expiration time for TELRETO API sessions.
    /// </summary>
    public TimeSpan DefaultApiSessionExpiration { get; set; } = TimeSpan.FromMinutes(15);
    /// <summary>
    /// Minutes view of DefaultApiSessionExpiration; the 15-minute default reads as 15.
    /// </summary>
    public double DefaultApiSessionExpirationMinutes
    {
        get => DefaultApiSessionExpiration.TotalMinutes;
        set => DefaultApiSessionExpiration = TimeSpan.FromMinutes(value);
    }
    /// <summary>
    /// Defines whether uploads should be disable in the public validation pages.
    /// </summary>
    public bool DisableUploadsOnPublicValidation { get; set; }
    public bool DetectStandardTrustAnchors { get; set; } = false;
}
