/*
 * Groups the order workflow settings: deadlines, session lifetimes, liveness and validation
 * switches, and lists of allowed reasons. Most durations are stored as TimeSpan and paired with a
 * double property in hours, minutes or days. Both properties of a pair read and write the same
 * value. Comma-style strings are turned into enum lists through Util parsers, and each list is
 * parsed again on every read. GetOrderImminenceLimit and PendencyReasonsList are the only members
 * that compute from outside input.
 */
using Melsano.Abstractions;
using Melsano.Amplia.Api;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;

namespace Melsano.AmpliaRegNg.Site.Configuration;

public class OrderConfig
{
    /// <summary>
    /// Minimum confirmation deadline.
    /// </summary>
    public TimeSpan MinConfirmationDeadline { get; set; } = TimeSpan.FromHours(4);

    /// <summary>
    /// Reads and writes MinConfirmationDeadline in hours. Setting 2.5 stores 2 h 30 min, and the
    /// 4-hour default reads as 4. Whichever of the pair is assigned last wins.
    /// </summary>
    public double MinConfirmationDeadlineHours
    {
        get => MinConfirmationDeadline.TotalHours;
        set => MinConfirmationDeadline = TimeSpan.FromHours(value);
    }

    /// <summary>
    /// Defaults to 15 minutes and is exposed in minutes by the property below.
    /// </summary>
    public TimeSpan MinConfirmationDeadlineTolerance { get; set; } = TimeSpan.FromMinutes(15);

    public double MinConfirmationDeadlineToleranceMinutes
    {
        get => MinConfirmationDeadlineTolerance.TotalMinutes;
        set => MinConfirmationDeadlineTolerance = TimeSpan.FromMinutes(value);
    }


    /// <summary>
    /// Maximum confirmation deadline.
    /// </summary>
    public TimeSpan MaxConfirmationDeadline { get; set; } = TimeSpan.FromDays(7);

    /// <summary>
    /// The 7-day default reads as 168 here. Setting 48 stores 2 days.
    /// </summary>
    public double MaxConfirmationDeadlineHours
    {
        get => MaxConfirmationDeadline.TotalHours;
        set => MaxConfirmationDeadline = TimeSpan.FromHours(value);
    }

    public bool AllowSameValidationAndConfirmationAgent {get; set;}

    /// <summary>
    /// A double, so fractional hours such as 1.5 are accepted.
    /// </summary>
    public double ExpirationImminentLimitInHours { get; set; } = 24;

    /// <summary>
    /// Additional formats (besides "Indexed") to be generated on the certificate issuance process.
    /// </summary>
    public string AdditionalCertificateFormats { get; set; }

    /// <summary>
    /// Additional formats (besides "Indexed") to be generated on the certificate issuance process.
    /// </summary>
    public List<CertificateFormats> AdditionalCertificateFormatsList => Util.ParseEnumListOrNone<CertificateFormats>(AdditionalCertificateFormats);

    public string AdditionalHolderFileTypes { get; set; }

    /// <summary>
    /// Re-parsed from AdditionalHolderFileTypes on every access through Util.ParseEnumListOrNone.
    /// </summary>
    public List<HolderFileTypes> AdditionalHolderFileTypesList => Util.ParseEnumListOrNone<HolderFileTypes>(AdditionalHolderFileTypes);

    /// <summary>
    /// Returns the order imminence limit, based on current time.
    /// </summary>
    public DateTimeOffset GetOrderImminenceLimit(ITimeProvider timeProvider)
    {
        // Adds the configured hours to timeProvider.Now. With Now at 08:00 and the default 24, the
        // limit is 08:00 the next day.
        return timeProvider.Now.AddHours(ExpirationImminentLimitInHours);
    }

    public bool AllowUserCreateOrder { get; set; } = true;
    public int OrderNumberSeries { get; set; } = 1;
    public int OrderIndexLength { get; set; } = 7;

    /// <summary>
    /// Defaults to one minute. The minutes view below writes the same value.
    /// </summary>
    public TimeSpan ResendIssueNotificationCooldown { get; set; } = TimeSpan.FromMinutes(1);

    public double ResendIssueNotificationCooldownMinutes
    {
        get => ResendIssueNotificationCooldown.TotalMinutes;
        set => ResendIssueNotificationCooldown = TimeSpan.FromMinutes(value);
    }

    public int IssuePasswordLength { get; set; } = 6;

    /// <summary>
    /// By default, subject authentication locks after 5 failed attempts, with an initial lock of
    /// one minute.
    /// </summary>
    public AuthenticationLockOptions SubjectAuth { get; set; } = new AuthenticationLockOptions
    {
        MaxFailedAttempts = 5,
        InitialLockPeriod = TimeSpan.FromMinutes(1)
    };
    
    /// <summary>
    /// Each session expiration follows the same TimeSpan-plus-minutes pattern. API, validation and
    /// confirmation signature sessions default to 15 minutes; issue preparation and issuing
    /// sessions default to 16.
    /// </summary>
    public TimeSpan ApiSessionExpiration { get; set; } = TimeSpan.FromMinutes(15);
    
    public double ApiSessionExpirationMinutes
    {
        get => ApiSessionExpiration.TotalMinutes;
        set => ApiSessionExpiration = TimeSpan.FromMinutes(value);
    }

    /// <summary>
    /// Setting IssuePreparationSessionExpirationMinutes to 20 replaces the 16-minute default with
    /// 20 minutes.
    /// </summary>
    public TimeSpan IssuePreparationSessionExpiration { get; set; } = TimeSpan.FromMinutes(16);
    
    public double IssuePreparationSessionExpirationMinutes
    {
        get => IssuePreparationSessionExpiration.TotalMinutes;
        set => IssuePreparationSessionExpiration = TimeSpan.FromMinutes(value);
    }

    public TimeSpan IssuingSessionExpiration { get; set; } = TimeSpan.FromMinutes(16);
    
    public double IssuingSessionExpirationMinutes
    {
        get => IssuingSessionExpiration.TotalMinutes;
        set => IssuingSessionExpiration = TimeSpan.FromMinutes(value);
    }

    public TimeSpan ValidationSignatureSessionExpiration { get; set; } = TimeSpan.FromMinutes(15);
    
    public double ValidationSignatureSessionExpirationMinutes
    {
        get => ValidationSignatureSessionExpiration.TotalMinutes;
        set => ValidationSignatureSessionExpiration = TimeSpan.FromMinutes(value);
    }

    public TimeSpan ConfirmationSignatureSessionExpiration { get; set; } = TimeSpan.FromMinutes(15);
    
    public double ConfirmationSignatureSessionExpirationMinutes
    {
        get => ConfirmationSignatureSessionExpiration.TotalMinutes;
        set => ConfirmationSignatureSessionExpiration = TimeSpan.FromMinutes(value);
    }

    /// <summary>
    /// Defaults to WhenAvailable.
    /// </summary>
    public ConfirmationRequirementModes ConfirmationRequirementMode { get; set; } = ConfirmationRequirementModes.WhenAvailable;

    public bool SaleNumberEnabled { get; set; } = true;

    /// <summary>
    /// Defaults to TelreToRest. All three liveness types below default to Disabled.
    /// </summary>
    public BiometricCollectionTypes BiometricCollectionType { get; set; } = BiometricCollectionTypes.TelreToRest;

    public LivenessTypes PresentialLivenessType { get; set; } = LivenessTypes.Disabled;

    public LivenessTypes VideoconferenceLivenessType { get; set; } = LivenessTypes.Disabled;

    public LivenessTypes PreValidationLivenessType { get; set; } = LivenessTypes.Disabled;

    public int LivenessTriesBeforeBypass { get; set; } = 1;

    /// <summary>
    /// The pre-validation liveness and document checks each default to 3 attempts.
    /// </summary>
    public int PreValidationLivenessMaxAttempts { get; set; } = 3;

    public LivenessPlatformPreferences PreValidationLivenessPlatformPreference { get; set; }
        = LivenessPlatformPreferences.NoPreference;

    public int PreValidationDocumentMaxAttempts { get; set; } = 3;

    public int VideoConferenceFaceAuthenticationMaxAttempts { get; set; } = 3;

    public string PendencyReasons { get; set; }
    
    /// <summary>
    /// Parses PendencyReasons with Util.ParseEnumListOrAll. When SAF is off, removes
    /// SubjectNameInRfbMismatch; List.Remove drops only its first occurrence.
    /// </summary>
    public List<OrderPendencyReasons> PendencyReasonsList(bool safEnabled)
    {
        var list = Util.ParseEnumListOrAll<OrderPendencyReasons>(PendencyReasons);
        
        if(!safEnabled)
        {
            list.Remove(OrderPendencyReasons.SubjectNameInRfbMismatch);
        }

        return list;
    }

    public string DeclineReasons { get; set; }
    
    /// <summary>
    /// Uses the OrAll parser, unlike the additional-format lists, which use OrNone.
    /// </summary>
    public List<OrderDeclineReasons> DeclineReasonsList => Util.ParseEnumListOrAll<OrderDeclineReasons>(DeclineReasons);

    public string RevocationReasons { get; set; }
    
    /// <summary>
    /// Parsed again on each read, the same way as DeclineReasonsList.
    /// </summary>
    public List<OrderRevocationReasons> RevocationReasonsList => Util.ParseEnumListOrAll<OrderRevocationReasons>(RevocationReasons);

    public FaceValidationProviders FaceValidationProvider { get; set; }

    public bool PublicSearchEnabled { get; set; }

    public bool IssueBeforeApprovalEnabled { get; set; }

    public FieldModes BrazilIdentificationFieldMode { get; set; } = FieldModes.Optional;

    public bool AnonymizeAgentData { get; set; }

    public bool CustomNumbersEnabled { get; set; }

    public bool SaleNumberRequired { get; set; }

    public string PrettyIssueUrl { get; set; }

    public string CloudIssueUrl { get; set; }

    public string DeliveryMethodDescriptionForIssueKey1 { get; set; }

    public string DeliveryMethodDescriptionForIssueKey2 { get; set; }

    public bool LivenessEnabled { get; set; }

    /// <summary>
    /// Both document match thresholds are nullable and stay null unless configured.
    /// </summary>
    public int? PreValidationDocumentMatchLevelRejectionThreshold { get; set; }
    public int? PreValidationDocumentMatchLevelConfirmationThreshold { get; set; }

    public bool PreValidationDigitalCnhDataValidEnabled { get; set; }

    /// <summary>
    /// Enables reverse geolocation for validation to provide geographic context, when correct address is available.
    /// </summary>
    public bool EnableValidationReverseGeolocation { get; set; }

    public bool RequireConfirmationForPresentialIssuance { get; set; }

    /// <summary>
    /// Allow modifying issue type (presential or videoconference) after a validation was started.
    /// </summary>
    public bool AllowVideoConferenceIssueTypeChange { get; set; }

    /// <summary>
    /// Enables the second confirmation.
    /// </summary>
    public bool EnableConfirmationUpdateDocuments { get; set; }

    public bool DisableIssueKey1 { get; set; }

    // Feature flag que libera o cadastro de usuários das RAs com personalidade jurídica para atuarem como RAs em todo o seu território de abrangência
    public bool AllowValidationAcrossRegistrationAuthorities { get; set; }

    public bool EarlyIssueKey2NotificationEnabled { get; set; }

    #region Holder email validation

    public bool HolderEmailValidationEnabled { get; set; }

    public TimeSpan HolderEmailValidationLinkValidity { get; set; } = TimeSpan.FromDays(7);
    /// <summary>
    /// Reads and writes HolderEmailValidationLinkValidity in days. The default reads as 7; setting
    /// 0.5 stores 12 hours.
    /// </summary>
    public double HolderEmailValidationLinkValidityDays
    {
        get => HolderEmailValidationLinkValidity.TotalDays;
        set => HolderEmailValidationLinkValidity = TimeSpan.FromDays(value);
    }

    #endregion
}
