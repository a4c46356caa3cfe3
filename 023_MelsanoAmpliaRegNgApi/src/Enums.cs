/*
 * Enumerations shared across the API root namespace for service places, subscriptions,
 * authentication, CSR uploads, videoconference steps, webhooks and related failures. Most enums
 * start at 1 and let later members count up implicitly. The site's members are then appended,
 * either with explicit numbers or as aliases that reuse an earlier member's value. An alias is the
 * same value under another name, so a stored number maps back to one value whichever name the code
 * used, and a switch cannot list both names as separate cases. Many members carry a Code attribute
 * from Melsano.DataAnnotations holding a short string, and an alias repeats the code of the member
 * it aliases.
 */
using System;
using Melsano.DataAnnotations;

// ReSharper disable once CheckNamespace
namespace Melsano.AmpliaRegNg.Api
{
    public enum ServicePlaceAmbientTypes
    {
        [Code("SHARED")]
        Shared = 1,
        [Code("DEDICATED")]
        Dedicated = 2,
        // Members the site (006) uses.
        [Code("FIXED")] Fixed = 3,
        [Code("HA")] HomologationAmbient = 4,
    }

    /// <summary>
    /// Values 1 to 6 are all explicit, so reordering these members changes no stored number.
    /// </summary>
    public enum ServicePlaceTypes
    {
        [Code("TI")]
        TechnicalInstallation = 1,
        [Code("STI")]
        SecundaryTechnicalInstallation = 2,
        [Code("PP")]
        ProvisionalPost = 3,
        [Code("SP")]
        ServicePlace = 4,
        // Members the site (006) uses.
        [Code("CD")] CertificateDesk = 5,
        [Code("NA")] NotAssigned = 6,
    }

    /// <summary>
    /// Implicit numbering gives AlreadyRevoked 2 and NotIssued 3; inserting a member before them
    /// would shift both.
    /// </summary>
    public enum StartRevocationFailures
    {
        AuthenticationFailed = 1,
        AlreadyRevoked,
        NotIssued
    }

    /// <summary>
    /// WrongSecret and OrderLocked take 2 and 3 implicitly, which leaves 4 to 8 for the site's
    /// explicit members.
    /// </summary>
    public enum SubjectAuthenticationFailures
    {
        WrongNumberOrSecrets = 1,
        WrongSecret,
        OrderLocked,
        // Members the site (006) uses.
        Blocked = 4,
        IssueCodeIncorrect = 5,
        IssueCodeIncorrectKeepTrying = 6,
        OrderNotFoundOrNotWaitingIssue = 7,
        TooManyAttempts = 8,
        // Names Amplia's (044) issuing client uses.
        WrongKey = IssueCodeIncorrectKeepTrying,
        WrongOrExpiredKey = IssueCodeIncorrect,
        KeyExpired = 9,
    }

    /// <summary>
    /// All 23 members are numbered explicitly. User_ and Dashboard_ are separate values (19 and
    /// 21), and their codes differ from User's and Dashboard's only by the trailing underscore.
    /// </summary>
    public enum SubscriptionAccesItemTypes
    {
        [Code("R_AUTH")]
        RegistrationAuthority = 1,
        [Code("SP")]
        ServicePlace = 2,
        [Code("R_AGENT")]
        RegistrationAgent = 3,
        [Code("USER")]
        User = 4,
        [Code("EQUIPMENT")]
        Equipment = 5,
        [Code("CR")]
        ComplianceReport = 6,
        [Code("STB")]
        SignatoryTradeBoard = 7,
        [Code("EA")]
        ExpirationAlert = 8,
        [Code("DASHBOARD")]
        Dashboard = 9,
        [Code("ACI_R")]
        AciReport = 10,
        [Code("REQUEST_R")]
        RequestReport = 11,
        [Code("EMISSION_R")]
        EmissionReport = 12,
        [Code("QUANTITY_R")]
        QuantityReport = 13,
        [Code("REVOCATION_R")]
        RevocationReport = 14,
        [Code("MC")]
        ManualCapture = 15,
        [Code("EVENT_N")]
        EventNotification = 16,
        [Code("EV")]
        ExternalValidation = 17,
        [Code("FD")]
        FiscalDocument = 18,
        [Code("USER_")]
        User_ = 19,
        [Code("RENOVATION")]
        Renovation = 20,
        [Code("DASHBOARD_")]
        Dashboard_ = 21,
        [Code("OC")]
        OrderControl = 22,
        [Code("SALES_R")]
        SalesReport = 23,
    }

    /// <summary>
    /// Enable through AccreditationCancel count 1 to 5 implicitly. The site's aliases reuse those
    /// values, and its new verbs take 6 to 10.
    /// </summary>
    public enum SubscriptionActionTypes
    {
        Enable = 1,
        Disable,
        Suspend,
        AccreditationApprove,
        AccreditationCancel,
        // Members the site (006) uses.
        [global::Melsano.DataAnnotations.Code("Enable")] Activation = Enable,
        Add = 6,
        [global::Melsano.DataAnnotations.Code("AccreditationApprove")] ApproveAccreditation = AccreditationApprove,
        [global::Melsano.DataAnnotations.Code("AccreditationCancel")] CancelAccreditation = AccreditationCancel,
        Create = 7,
        [global::Melsano.DataAnnotations.Code("Disable")] Deactivation = Disable,
        Remove = 8,
        Select = 9,
        [global::Melsano.DataAnnotations.Code("Suspend")] Suspension = Suspend,
        Update = 10,
    }

    /// <summary>
    /// Disabled through Accreditation take 2 to 5 implicitly.
    /// </summary>
    public enum SubscriptionStatus
    {
        [Code("ENE")]
        Enabled = 1,
        [Code("DIS")]
        Disabled,
        [Code("SUS")]
        Suspended,
        [Code("ACA")]
        AccreditationCanceled,
        [Code("ACC")]
        Accreditation,
        // Members the site (006) uses. An authority enabled or approved (init data, accreditation
        // approval) is the active one its users' accesses require: one status under four names.
        [Code("ENE")] Active = Enabled,
        [Code("ENE")] Approved = Enabled,
        /// <summary>
        /// Blocked, Cancelled, Locked and LockedForFix are new values from 7 to 10 with codes of
        /// their own, unlike the aliases around them.
        /// </summary>
        [Code("BLO")] Blocked = 7,
        [Code("CAN")] Cancelled = 8,
        [Code("ACA")] CancelledAccreditation = AccreditationCanceled,
        [Code("DIS")] Deactivated = Disabled,
        [Code("DIS")] Inactive = Disabled,
        [Code("LOC")] Locked = 9,
        [Code("LFF")] LockedForFix = 10,
        [Code("ENE")] Released = Enabled,
        // A new authority (its creation's status) is the one in accreditation the approval and cancellation read.
        [Code("ACC")] Starting = Accreditation,
        /// <summary>
        /// Starting and WaitingApproval both equal Accreditation (5), so an authority created as
        /// Starting also reads as WaitingApproval or Accreditation.
        /// </summary>
        [Code("ACC")] WaitingApproval = Accreditation,
    }
    
    /// <summary>
    /// ServicePlace is 0, the default of any unassigned SubscriptionTypes field, so a value never
    /// set reads as a service place.
    /// </summary>
    public enum SubscriptionTypes
    {
        ServicePlace = 0,
        RegistrationAuthority = 1,
        CertificationAuthority = 2,
        // Members the site (006) uses.
        POSTPAID_SUBSCRIPTION = 3,
    }
    
    /// <summary>
    /// Online follows Presential implicitly, so it is 2.
    /// </summary>
    public enum TrainingType
    {
        [Code("PRESENTIAL")]
        Presential = 1,
        [Code("Online")]
        Online
    }
    
    /// <summary>
    /// HasRoleConflict is 0, the default value, so an unset failure of this type reads as a role
    /// conflict. The next two members are 1 and 2, before the site's 3 to 9.
    /// </summary>
    public enum UpdateUserSubAccessFailure
    {
        HasRoleConflict = 0,
        CannotRemoveLastCoordinator,
        CannotHaveMultipleCoordinators,
        // Members the site (006) uses.
        AgentIsUniqueCoordinator = 3,
        AuthorityMustHaveCoordinator = 4,
        CoordinatorMissing = 5,
        CoordinatorSwap = 6,
        RoleConflict = 7,
        RolesConflict = 8,
        UserWithoutClearance = 9,
    }

    /// <summary>
    /// BadKeySize and CertificateAlreadyIssued are 2 and 3 by implicit numbering, ahead of the
    /// site's 4 and 5.
    /// </summary>
    public enum UploadCsrFailures
    {
        InvalidCsr = 1,
        BadKeySize,
        CertificateAlreadyIssued,
        // Members the site (006) uses.
        BadCsr = 4,
        KeySizeMismatch = 5,
    }

    public enum VideoConferenceActionSteps
    {
        /// <summary>
        /// Because this member is obsolete with the error flag set, any source reference to it
        /// fails to compile. A stored 1 still casts to it at run time, and it keeps ImageCapture,
        /// Liveness and Key at 2, 3 and 4.
        /// </summary>
        [Obsolete("The videoconference no longer has an agreement step. Use Key instead", true)]
        [Code("AGREE")]
        Agreement = 1,

        [Code("IMGC")]
        ImageCapture,

        [Code("LIVEN")]
        Liveness,

        [Code("KEY")]
        Key,
        // Members the site (006) uses.
        [Code("AAR")] AgreementAcceptanceRequired = 5,
        [Code("LR")] LivenessRequired = 6,
    }

    /// <summary>
    /// NoTitleForeigner and NoTitleBrazilianArt91 follow Brazilian as 2 and 3.
    /// </summary>
    public enum VoterTitleTypes
    {
        [Code("BR")]
        Brazilian = 1,
        [Code("NTF")]
        NoTitleForeigner,
        [Code("NTBRA91")]
        NoTitleBrazilianArt91
    }

    /// <summary>
    /// There is no explicit start, so Videoconference is 0 (the default), PSBio is 1 and
    /// DocumentValidation is 2. PSBioEnrollmentValidation aliases 1 and VideoConference aliases 0.
    /// </summary>
    public enum WaitingResourcesReasons
    {
        Videoconference,
        PSBio,
        DocumentValidation,
        // Members the site (006) uses.
        BiometricsAnalysis = 3,
        PSBioEnrollmentValidation = PSBio, // the PS-Bio wait, set under this name
        ToFlags = 5,
        [global::Melsano.DataAnnotations.Code("Videoconference")] VideoConference = Videoconference,
    }

    /// <summary>
    /// NoAuth is 0, so webhook settings whose type was never set read as no authentication. The
    /// site's four names alias Bearer, ApiKey, Basic and CustomAuthorizationHeader.
    /// </summary>
    public enum WebhookAuthenticationTypes
    {
        NoAuth,
        Basic,
        Bearer,
        ApiKey,
        CustomAuthorizationHeader,
        // Members the site (006) uses.
        ApiKeyBearerToken = Bearer, // the contract's types (WebhookSettingsRequest.AuthType) under the names the webhook sender switches on
        ApiKeyHeader = ApiKey,
        BasicAuth = Basic,
        StaticHeader = CustomAuthorizationHeader,
    }

    /// <summary>
    /// The four originals run 1 to 4. The site's aliases repeat both the value and the code of
    /// their targets, while ConfirmOrder, ExpireOrder, RejectOrder and SendSmsFailure are new
    /// values 5, 6, 8 and 9.
    /// </summary>
    public enum WebhookEventTypes
    {
        [Code("ORD_SCH")]
        OrderStatusChanged = 1,
        [Code("OR_VIC")]
        OrderVideoIdentificationCompleted,
        [Code("OR_PVC")]
        OrderPreValidationCompleted,
        [Code("OR_VCA")]
        OrderVideoConferenceAllowed,
        // Members the site (006) uses.
        [Code("CON_ORD")] ConfirmOrder = 5,
        [Code("EXP_ORD")] ExpireOrder = 6,
        [Code("OR_VCA")] OrderAllowedVideoConference = OrderVideoConferenceAllowed,
        [Code("OR_PVC")] OrderPendingSafCheck = OrderPreValidationCompleted, // the same event under its other name: the pre-validation completion notifies and looks for OrderPendingSafCheck, the webhook job sends OrderPreValidationCompleted
        [Code("ORD_SCH")] OrderStatusTransition = OrderStatusChanged,
        [Code("REJ_ORD")] RejectOrder = 8,
        [Code("SEN_SMS_FAI")] SendSmsFailure = 9,
        [Code("OR_VIC")] VideoIdConcluded = OrderVideoIdentificationCompleted,
    }
}
