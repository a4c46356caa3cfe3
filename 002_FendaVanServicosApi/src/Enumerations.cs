/*
 * Declares the API's shared enumerations: entity, event, role, permission, error, status and type
 * sets. Many members carry a short code through the Code attribute, and the role enums carry
 * display labels through DescriptionAttribute. Enums that start at 1 leave 0, the default of any
 * unset enum field, without a named member. Enums without explicit values start at 0 and number
 * their members in declaration order. Codes are distinct within each enum, but some repeat across
 * enums.
 */
using Melsano.DataAnnotations;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace FendaVan.Servicos.Api
{
    /// <summary>
    /// Each entity kind has an explicit number from 1 to 15 and a code of two or three letters, so
    /// members can be reordered or appended without changing existing numbers.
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

        [Code("WSB")]
        ServiceBundle = 5,

        [Code("REC")]
        NotaryRecord = 6,

        [Code("NTZ")]
        Notarization = 7,

        [Code("BP")]
        BlockchainPeer = 8,

        [Code("WS")]
        WebSignature = 9,

        [Code("BR")]
        BlockchainRegistry = 10,

        [Code("ST")]
        Stamp = 11,

        [Code("STI")]
        StampImport = 12,

        [Code("STE")]
        StampExport = 13,

        [Code("NTP")]
        NotarizationProcedure = 14,

        [Code("NTS")]
        NotarizationSignature = 15,
    }

    /// <summary>
    /// Values are implicit, so SubscriptionCreated is 0 and StampImportCreated is 35; inserting a
    /// member anywhere but the end renumbers every later one. Most codes begin with an EntityTypes
    /// code and end with an underscore suffix, such as SUB_C on SubscriptionCreated.
    /// </summary>
    public enum EventTypes
    {
        [Code("SUB_C")]
        SubscriptionCreated,
        [Code("SUB_U")]
        SubscriptionUpdated,
        [Code("SUB_D")]
        SubscriptionDeleted,
        [Code("CA_AR")]
        CAActivationRequested,
        [Code("APK_C")]
        ApplicationKeyCreated,
        [Code("APK_D")]
        ApplicationKeyDeleted,
        [Code("APP_C")]
        ApplicationCreated,
        [Code("APP_D")]
        ApplicationDeleted,
        [Code("SUA_U")]
        SubscriptionAccessUpdated,
        [Code("USR_R")]
        UserRegistered,
        [Code("USR_SPA")]
        UserServiceProviderAssigned,
        [Code("INV_C")]
        InviteCreated,
        [Code("INV_U")]
        InviteUpdated,
        [Code("INV_D")]
        InviteDeleted,
        [Code("INV_F")]
        InviteFulfilled,
        [Code("REC_C")]
        NotaryRecordCreated,
        [Code("WSB_C")]
        ServiceBundleCreated,
        [Code("SVC_QTD")]
        NotaryServiceQuoted,
        [Code("SVC_PYMS")]
        NotaryServicePaymentStarted,
        [Code("SVC_PAID")]
        NotaryServicePaid,
        [Code("SVC_DFSB")]
        NotaryServiceDraftSubmitted,
        [Code("SVC_FFLD")]
        NotaryServiceFulfilled,
        [Code("SVC_APVC")]
        NotaryServiceApprovedByClient,
        [Code("SVC_SBN")]
        NotaryServiceSignedByNotary,
        [Code("SVC_ERQC")]
        NotaryServiceEditRequestedByClient,
        [Code("SVC_RBCS")]
        NotaryServiceRolledbackClientSignature,
        [Code("SVC_RBDA")]
        NotaryServiceRolledbackDraftApproval,
        [Code("SVC_SBC")]
        NotaryServiceSignedByClient,
        [Code("SVC_COMP")]
        NotaryServiceCompleted,
        [Code("BP_ENR")]
        BlockchainPeerEnrolled,
        [Code("BP_AUTH")]
        BlockchainPeerAuthorized,
        [Code("SUB_PRFU")]
        SubscriptionPreferencesUpdated,
        [Code("WS_DONE")]
        WebSignaturePerformed,
        [Code("BR_DONE")]
        BlockchainRegistryPerformed,
        [Code("SUB_OWNU")]
        SubscriptionOwnerUpdated,
        [Code("STI_C")]
        StampImportCreated
    }

    /// <summary>
    /// Values start at 1, and each Description holds a Portuguese display label; for Tabeliao the
    /// label adds the accent.
    /// </summary>
    public enum Roles
    {
        [Description("Tabelião")]
        Tabeliao = 1,
        [Description("Substituto")]
        Substituto = 2,
        [Description("Escrevente")]
        Escrevente = 3
    }

    /// <summary>
    /// Unspecified is 0, so an unset Genders value reads as Unspecified.
    /// </summary>
    public enum Genders
    {
        Unspecified,
        Male,
        Female
    }

    /// <summary>
    /// Explicit values 1 to 5; no member has the value 0.
    /// </summary>
    public enum KnownPortalServices
    {
        Portal = 1,
        AN = 2,
        Backup = 3,
        Censec = 4,
        EscrituraSimples = 5
    }
    /// <summary>
    /// The 27 Brazilian federative units, numbered 1 to 27 in declaration order from AC to TO, so
    /// SP is 25. Only AC has an explicit value, so inserting a member shifts every later number.
    /// </summary>
    public enum States
    {
        AC = 1,
        AL,
        AP,
        AM,
        BA,
        CE,
        DF,
        ES,
        GO,
        MA,
        MT,
        MS,
        MG,
        PA,
        PB,
        PR,
        PE,
        PI,
        RJ,
        RN,
        RS,
        RO,
        RR,
        SC,
        SP,
        SE,
        TO
    }
    /// <summary>
    /// Each permission has an explicit number from 1 to 41 with no gaps, so a new permission can
    /// take 42 without renumbering the others.
    /// </summary>
    public enum Permissions
    {
        Read = 1,
        Write = 2,
        ManageAgents = 3,
        HangfireAccess = 4,
        ManageSubscriptions = 5,
        ViewSubscriptionNotaryServices = 6,
        ViewNotaryService = 7,
        UpdateNotaryServiceAttachments = 8,
        UpdateNotaryServiceProducts = 9,
        UpdateNotaryServiceDrafts = 10,
        ViewNotaryQuote = 11,
        ViewTotalCost = 12,
        SubmitNotaryQuote = 13,
        PayNotaryService = 14,
        ViewCAActivationState = 15,
        RequestCAActivation = 16,
        DemandNotaryRecordDocuments = 17,
        AddServiceNotes = 18,
        SubmitServiceForNotaryApproval = 19,
        ApproveService = 20,
        ViewPriceTables = 21,
        ManagePriceTables = 22,
        PerformAdhocSignatures = 23,
        GetVoucher = 24,
        UpdateNotaryServiceReceipts = 25,
        ViewInvoices = 26,
        PerformAdminTasks = 27,
        SubmitServiceForClientApproval = 28,
        CancelNotaryService = 29,
        ViewBlockchainPeers = 30,
        AuthorizeBlockchainPeers = 31,
        UpdateSubscriptionPreferences = 32,
        PerformAdhocBlockchainRegistries = 33,
        ViewBlockchainRegistry = 34,
        ViewWebSignature = 35,
        NotifyCertOrderApproved = 36,
        RegisterUser = 37,
        SubmitServiceDraftForClientReview = 38,
        ManageStamps = 39,
        NotarizeSignatures = 40,
        RequestNotarization = 41
    }
    /// <summary>
    /// Values are implicit, so Unknown is 0, which is also the default of an unset ErrorCodes
    /// field, and RepositoryNotFound is 1. Existing numbers stay the same only if new codes are
    /// appended at the end.
    /// </summary>
    public enum ErrorCodes
    {
        Unknown,
        RepositoryNotFound,
        TemplateNotFound,
        BadBase64String,
        BadAlgorithm,
        AccessDeniedToApplication,
        AccessDeniedToRepository,
        SubscriptionNotFound,
        SubscriptionRequired,
        ApplicationNotFound,
        BadSubscription,
        NormalSubscriptionRequired,
        NotRegistered,
        AgentNotFound,
        AgentIsNotUser,
        InviteNotFound,
        ApplicationKeyNotFound,
        ApplicationDeleted,
        ApplicationNameExists,
        UserNotFound,
        InvalidClaimCode,
        SearchNotSupported,
        DocumentNotFound,
        SignerNotFound,
        SignAgain,
        SignatureValidationFailed,
        SignatureNotFound,
        SignerHasSigned,
        AgentHasSigned,
        DocumentHasPendingSignatures,
        EmailDisabled,
        RoleMissing,
        SubscriptionAlreadyExists,
        NotaryServiceNotFound,
        NotaryQuoteNotSubmitted,
        BadNotaryServiceTransition,
        CertificateNotAcceptable,
        CAActivationAlreadyAuthorized,
        CAActivationNotAuthorized,
        BadCertificate,
        BadVoucher,
        ServiceProviderNotReady,
        UserHasNoServiceProvider,
        MissingDocumentsRequired,
        ServiceFileNotFound,
        InvalidOperation,
        BadFileContentType,
        NoProducts,
        NoDrafts,
        UnsignedProducts,
        ServiceFileAlreadySigned,
        CpfMismatch,
        NoWebSignaturesRemaining,
        BadSignatureToken,
        HttpsRequired,
        PriceTableNotFound,
        InvalidPrice,
        PriceTableNameExists,
        NoConvenienceReceipts,
        NoNotaryReceipts,
        BlockchainPeerNotFound,
        BlockchainPeerAlreadyAuthorized,
        NoBlockchainRegistriesRemaining,
        WebSignatureNotFound,
        BlockchainRegistryNotFound,
        BlockchainPeerNotAuthorized,
        UserNotSpecified,
        BadCns,
        CannotAssignRole,
        CannotGenerateReceipt,
        NotaryServiceHasNoSubscription,
        WebSignatureNotStored,
        InvalidNotarizationSignatureImageDimensions,
        InvalidNotarizationLogoImageDimensions,
        NotarizationImagesRequired,
        NotaryRecordDraftOutdated,
        NotaryServiceFilesOutdated,
        NoStampsToExport,
        InvalidFileToImportStamps,
        NotarizationNotFound,
        NotarizationSignatureNotFound,
        NoAvailableStamps,
        NoNotarizationLogoDefined,
        NoHandSignatureDefined,
        InvalidReservedStamp,
        StampNotFound,
        SignatureIsNotPending,
        DocumentAlreadyHasNotarizationProcedure
    }

    /// <summary>
    /// Asc is 0, so it is the default order when none is set.
    /// </summary>
    public enum PaginationOrders
    {
        Asc,
        Desc
    }

    /// <summary>
    /// The single payment type has value 1, so 0 names no member.
    /// </summary>
    public enum PaymentTypes
    {
        PagSeguro = 1
    }

    public enum DocumentType
    {
        Escritura = 1,
        Procuracao = 2,
        TravelPermit = 3
    }

    /// <summary>
    /// User is 1 and Application is 2; AgentModel.Type uses these values.
    /// </summary>
    public enum AgentTypes
    {
        User = 1,
        Application = 2
    }

    /// <summary>
    /// Explicit values 1 to 3, each with a Portuguese label in its Description.
    /// </summary>
    public enum RootRoles
    {
        [Description("Administrador")]
        Owner = 1,
        [Description("Contribuidor")]
        Contributor = 2,
        [Description("Observador")]
        Reader = 3
    }

    /// <summary>
    /// Unspecified is 0, the default, and the other custodian kinds follow as 1 to 4.
    /// </summary>
    public enum CustodianTypes
    {
        Unspecified,
        Father,
        Mother,
        Tutor,
        Guardian
    }

    public enum QuoteSubmissionFailReasons
    {
        ClientBlockedQuoting = 1
    }

    /// <summary>
    /// Statuses 1 to 3, each with a three-letter code; 0 names no status.
    /// </summary>
    public enum NotarizationSignatureStatus
    {
        [Code("PEN")]
        Pending = 1,
        [Code("NTD")]
        Notarized = 2,
        [Code("REJ")]
        Rejected = 3
    }

    /// <summary>
    /// All is explicitly 0, the default, and WaitingNotaryAction follows as 1.
    /// </summary>
    public enum NotaryServiceStatusFilters
    {
        All = 0,
        WaitingNotaryAction
    }

    /// <summary>
    /// Only WaitingQuote is explicit at 1, and the rest follow in declaration order up to Canceled
    /// at 10, so inserting a member renumbers the ones after it. The code CCL on Canceled also
    /// appears in StampStatus and StampExportTypes.
    /// </summary>
    public enum NotaryServiceStatus
    {
        [Code("WQT")]
        WaitingQuote = 1,
        [Code("WPY")]
        WaitingPayment,
        [Code("CPY")]
        CheckingPayment,
        [Code("WDF")]
        WaitingDraft,
        [Code("WDR")]
        WaitingDraftReview,
        [Code("WFF")]
        WaitingFulfill,
        [Code("WCS")]
        WaitingClientSignature,
        [Code("WNS")]
        WaitingNotarySignature,
        [Code("CMP")]
        Completed,
        [Code("CCL")]
        Canceled
    }

    public enum BlockQuoteFailReasons
    {
        QuoteChange = 1
    }

    public enum QRCodeTypes
    {
        Document = 1,
        TravelPermitCertificate
    }

    public enum NotaryServiceTypes
    {
        ServiceBundle = 1,
        NotaryRecord,
        Notarization
    }

    /// <summary>
    /// WS and BR repeat the EntityTypes codes for WebSignature and BlockchainRegistry, but the
    /// numbers differ: 1 and 2 here versus 9 and 10 there.
    /// </summary>
    public enum ProductTypes
    {
        [Code("WS")]
        WebSignature = 1,
        [Code("BR")]
        BlockchainRegistry
    }

    public enum StampExportTypes
    {
        [Code("USD")]
        Use = 1,
        [Code("CCL")]
        Cancel
    }

    /// <summary>
    /// Stamp states numbered 1 to 4 with three-letter codes; USD and CCL match the StampExportTypes
    /// codes, but the numbers differ, 3 and 4 here versus 1 and 2 there.
    /// </summary>
    public enum StampStatus
    {
        [Code("AVL")]
        Available = 1,
        [Code("RES")]
        Reserved,
        [Code("USD")]
        Used,
        [Code("CCL")]
        Canceled
    }
}
