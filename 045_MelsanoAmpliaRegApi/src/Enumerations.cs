/*
 * Declares the enumerations shared across the API: agent and entity kinds, error codes, event
 * kinds, fingers, order states and transitions, paging direction, permissions, roles and Brazilian
 * states. Several enums tag their members with a Code attribute that holds a short text code, so
 * each of those members has both an integer value and a string form. Enums with explicit numbers
 * start at 0 or 1 as written. Enums without them count up from 0 in declaration order, so
 * reordering their members changes their values.
 */
using Melsano.DataAnnotations;

namespace Melsano.AmpliaReg.Api
{
    /// <summary>
    /// Numbered from 1, so default(AgentTypes), which is 0, names no member, and AgentModel.Type
    /// holds that unnamed value until it is set.
    /// </summary>
    public enum AgentTypes
    {
        User = 1,
        Application = 2,
    }

    /// <summary>
    /// RemoteAgreement has no explicit number, so it is 0, which is also the type's default value.
    /// </summary>
    public enum DocumentSpecialTypes
    {
        [Code("RA")]
        RemoteAgreement
    }

    /// <summary>
    /// Numbered 1 to 6, each with a distinct three-letter code, so 0, the default, names no entity.
    /// </summary>
    public enum EntityTypes
    {
        [Code("SUB")]
        Subscription = 1,
        [Code("USR")]
        User = 2,
        [Code("APP")]
        Application = 3,
        [Code("INV")]
        Invite = 4,
        [Code("ORD")]
        Order = 5,
        [Code("OTP")]
        OrderType = 6,
    }

    /// <summary>
    /// Unknown is 0, so an uninitialized ErrorCodes value reads as Unknown. Every other member has
    /// its own number from 1 to 76. C# accepts two names with the same value, so a new member needs
    /// a fresh number, or the two would become indistinguishable once converted to an integer.
    /// </summary>
    public enum ErrorCodes
    {
        Unknown              = 0,
        RepositoryNotFound   = 1,
        OrderNotFound        = 2,
        CertificateNotFound  = 3,
        TemplateNotFound     = 4,
        BadBase64String      = 5,
        BadAlgorithm         = 6,
        BadCertificate       = 7,
        CertificateAlreadyRevoked = 8,
        OrderAlreadyFulfilled= 9,
        AccessDeniedToOrder  = 10,
        AccessDeniedToCertificate = 11,
        AccessDeniedToApplication = 12,
        AccessDeniedToRepository  = 13,
        SubscriptionNotFound = 14,
        CANotFound = 15,
        AccessDeniedToCA = 16,
        SubscriptionRequired = 17,
        ApplicationNotFound = 18,
        BadSubscription = 19,
        NormalSubscriptionRequired = 20,
        NotRegistered = 21,
        AgentNotFound = 22,
        AgentIsNotUser = 23,
        InviteNotFound = 24,
        ApplicationKeyNotFound = 25,
        ApplicationDeleted = 26,
        ApplicationNameExists = 27,
        UserNotFound = 28,
        InvalidClaimCode = 29,
        SearchNotSupported = 30,
        EmailDisabled = 31,
        HttpsRequired = 32,
        KeyNotFound = 33,
        CannotDeleteKeyHavingCA = 34,
        BadKeyStore = 35,
        BadKeyStoreParameters = 36,
        KeyStoreParametersFailedValidation = 37,
        KeyDeleted = 38,
        KeyNameExists = 39,
        KeySizeNotSupported = 40,
        DigestAlgorithmNotSupported = 41,
        NameTypeStrategyNotSupported = 42,
        BadNameSpec = 43,
        BadRequest = 44,
        CertificateIncompatibleWithKey = 45,
        CsrRequired = 46,
        CannotChangeCAConfig = 47,
        CANameExists = 48,
        CANotActive = 49,
        CannotDeleteCA = 50,
        CAIsFinal = 51,
        KeyAlreadyAssociated = 52,
        SubscriptionMismatch = 53,
        CannotInferCertificate = 54,
        DocumentNotFound = 55,
        CertificateAlreadyIssued = 56,
        OrderAlreadyApproved = 57,
        MaxFileSizeExceeded = 58,
        CpfMismatch = 59,
        CertificateWithoutCpf = 60,
        NoApprovePermission = 61,
        OrderTypeNotFound = 62,
        RequiredDocumentsMissing = 63,
        OrderAlreadyIssued = 64,
        CannotSaveDocuments = 65,
        BadOrderTransition = 66,
        TransitionNotSupported = 67,
        SignatureTokenRequred = 68,
        SmsNotSent = 69,
        SmsDisabled = 70,
        OrderHasNoFingerprints = 71,
        RoleMissing = 72,
        SubscriptionNotReady = 73,
        BadAmpliaParameters = 74,
        OrderTypeNameExists = 75,
        AgreementAlreadySigned = 76,
    }

    /// <summary>
    /// Numbered 0 to 28, so the default value is SubscriptionCreated. Each code is an entity
    /// prefix, an underscore and a one- to three-letter action suffix, as in ORD_SB. Several
    /// prefixes (SUB, USR, APP, INV, ORD, OTP) match the EntityTypes codes.
    /// </summary>
    public enum EventTypes
    {
        [Code("SUB_C")]
        SubscriptionCreated = 0,
        [Code("SUB_U")]
        SubscriptionUpdated = 1,
        [Code("SUB_D")]
        SubscriptionDeleted = 2,
        [Code("APK_C")]
        ApplicationKeyCreated = 3,
        [Code("APK_D")]
        ApplicationKeyDeleted = 4,
        [Code("APP_C")]
        ApplicationCreated = 5,
        [Code("APP_D")]
        ApplicationDeleted = 6,
        [Code("SUA_U")]
        SubscriptionAccessUpdated = 7,
        [Code("USR_R")]
        UserRegistered = 8,
        [Code("INV_C")]
        InviteCreated = 9,
        [Code("INV_U")]
        InviteUpdated = 10,
        [Code("INV_D")]
        InviteDeleted = 11,
        [Code("INV_F")]
        InviteFulfilled = 12,
        [Code("ORD_C")]
        OrderCreated = 13,
        [Code("ORD_U")]
        OrderUpdated = 14,
        [Code("ORD_SB")]
        OrderSubmitted = 15,
        [Code("ORD_WD")]
        OrderWithdrawn = 16,
        [Code("ORD_TK")]
        OrderTaken = 17,
        [Code("ORD_RU")]
        OrderReviewerUnassigned = 18,
        [Code("ORD_AP")]
        OrderApproved = 19,
        [Code("ORD_RP")]
        OrderReproved = 20,
        [Code("ORD_OU")]
        OrderOwnerUpdated = 21,
        [Code("DOC_S")]
        DocumentsSaved = 22,
        [Code("OTP_C")]
        OrderTypeCreated = 23,
        [Code("OTP_U")]
        OrderTypeUpdated = 24,
        [Code("ORD_BDC")]
        OrderBioDataCreated = 25,
        [Code("OAG_G")]
        OrderAgreementGenerated = 26,
        [Code("CER_RVK")]
        CertificateRevoked = 27,
        [Code("ORD_RSR")]
        OrderRemoteSigRequested = 28
    }

    /// <summary>
    /// The left hand takes 1 to 5 and the right hand 6 to 10, each from thumb to little finger, so
    /// a right finger is the matching left one plus 5: LeftIndex 2 plus 5 gives RightIndex 7. Codes
    /// are a hand letter followed by a finger letter, and 0 names no finger.
    /// </summary>
    public enum Fingers
    {
        [Code("LT")]
        LeftThumb = 1,
        [Code("LI")]
        LeftIndex = 2,
        [Code("LM")]
        LeftMiddle = 3,
        [Code("LR")]
        LeftRing = 4,
        [Code("LL")]
        LeftLittle = 5,
        [Code("RT")]
        RightThumb = 6,
        [Code("RI")]
        RightIndex = 7,
        [Code("RM")]
        RightMiddle = 8,
        [Code("RR")]
        RightRing = 9,
        [Code("RL")]
        RightLittle = 10,
    }

    /// <summary>
    /// No explicit numbers, so NotApproved is 0 and the default value, and Issued is 3.
    /// </summary>
    public enum OrderIssueStatus { NotApproved, Pending, Locked, Issued }

    /// <summary>
    /// Implicit values run from 0 for New to 5 for Issued, so New is the default value. Each member
    /// also carries a three-letter code.
    /// </summary>
    public enum OrderStatus {
        [Code("NEW")]
        New,
        [Code("WRV")]
        WaitingRevision,
        [Code("IRV")]
        InRevision,
        [Code("WCR")]
        WaitingCorrection,
        [Code("APR")]
        Approved,
        [Code("ISS")]
        Issued,
    }

    /// <summary>
    /// Numbered 1 to 6, so the default value 0 names no transition.
    /// </summary>
    public enum OrderTransitions {
        Submit                  = 1,
        Withdraw                = 2,
        Take                    = 3,
        UnassignReviewer        = 4,
        Approve                 = 5,
        Reprove                 = 6
    }

    /// <summary>
    /// Asc is 0, which makes it the default, and Desc is 1.
    /// </summary>
    public enum PaginationOrders { Asc, Desc }

    /// <summary>
    /// Numbered 1 to 18 without gaps, and 0 names no permission.
    /// </summary>
    public enum Permissions
    {
        ManageAgents                = 1,
        HangfireAccess              = 2,
        ReviewSubscriptionOrders    = 3,
        ReviewOrder                 = 4,
        CreateOrders                = 5,
        ValidateSubscriptionOrders  = 6,
        ValidateOrder               = 7,
        ViewSubscriptionOrders      = 8,
        ViewOrder                   = 9,
        ChangeOrderOwner            = 10,
        UnlockOrder                 = 11,
        UnassingOrderReviewer       = 12,
        ManageOrderTypes            = 13,
        DashboardVisualization      = 14,
        DashboardContribution       = 15,
        ViewMySubscriptionOrders    = 16,
        ManageOrderCertificate      = 17,
        RevokeOrderCertificate      = 18
    }

    /// <summary>
    /// Numbered 1 to 5. RootRoles reuses 1 to 3 for other names, so a bare integer doesn't show
    /// which of the two enums it belongs to.
    /// </summary>
    public enum Roles
    {
        Administrator               = 1,
        Validator                   = 2,
        Reviewer                    = 3,
        Manager                     = 4,
        Monitor                     = 5
    }

    public enum RootRoles
    {
        Owner                       = 1,
        Contributor                 = 2,
        Reader                      = 3
    }

    /// <summary>
    /// Numbered 1 to 27, and 0 names no state. No Code attribute is used here, so ToString yields
    /// the two-letter member name.
    /// </summary>
    public enum States {
        AC = 1,  // Acre
        AL = 2,  // Alagoas
        AP = 3,  // Amapá
        AM = 4,  // Amazonas
        BA = 5,  // Bahia
        CE = 6,  // Ceará
        DF = 7,  // Distrito Federal
        ES = 8,  // Espirito Santo
        GO = 9,  // Goiás
        MA = 10, // Maranhão
        MT = 11, // Mato Grosso
        MS = 12, // Mato Grosso do Sul
        MG = 13, // Minas Gerais
        PA = 14, // Pará
        PB = 15, // Paraíba
        PR = 16, // Paraná
        PE = 17, // Pernambuco
        PI = 18, // Piauí
        RJ = 19, // Rio de Janeiro 
        RN = 20, // Rio Grande do Norte
        RS = 21, // Rio Grande do Sul
        RO = 22, // Rondônia
        RR = 23, // Roraima
        SC = 24, // Santa Catarina
        SP = 25, // São Paulo
        SE = 26, // Sergipe
        TO = 27  // Tocantins
    }
}
