/*
 * Lists the kinds of event the signer API can name. Each member has a fixed integer and, through
 * the Code attribute imported here, a short text code. Integer values are written out from 0 to
 * 226. The two final members have no explicit value, so they take 227 and 228. Codes are
 * underscore-separated up to 125, four characters long from 126 to 215 and on the last two
 * members, and underscore-separated again from 216 to 226. Two members, Expired and Update, carry
 * no Code attribute.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{

  /// <summary>
  /// Every member except the last two states its integer, so moving such a member within the list
  /// does not change its number. The two trailing members are numbered by position, each one above
  /// the member before it.
  /// </summary>
  public enum EventTypes
  {
    /// <summary>
    /// The attribute argument is the text code for the member, and the integer after the equals
    /// sign is separate from it. Neither is derived from the other: SubscriptionCreated is 0, but
    /// its code is SUB_C.
    /// </summary>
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

    /// <summary>
    /// Download events here use a _DOW suffix and the viewed events below use _VIW. For the same
    /// target the two suffixes tell download from view, as with ATT_DOW at 21 and ATT_VIW at 22.
    /// </summary>
    [Code("SF_DOW")]
    SignedFileDownloaded = 13,

    [Code("PV_DOW")]
    PrinterFriendlyVersionDownloaded = 14,

    [Code("ST_DOW")]
    SigningTagsDownloaded = 15,

    [Code("SM_DOW")]
    SignatureMarksDownloaded = 16,

    [Code("OF_DOW")]
    OriginalFileDownloaded = 17,

    [Code("OWM_DOW")]
    OriginalWithMarksDownloaded = 18,

    [Code("VAD_DWC")]
    ValidatedDocumentWithCode = 19,

    [Code("DOC_VIW")]
    DocumentViewed = 20,

    [Code("ATT_DOW")]
    AttachmentDownloaded = 21,

    [Code("ATT_VIW")]
    AttachmentViewed = 22,

    [Code("EVP_DOW")]
    EnvelopePartDownloaded = 23,

    [Code("EVP_VIW")]
    EnvelopePartViewed = 24,

    [Code("DRF_DOW")]
    DocumentResultFileDownloaded = 25,

    [Code("DRF_VIW")]
    DocumentResultFileViewed = 26,

    [Code("USR_UP")]
    UserUpdated = 27,

    [Code("USR_RSP")]
    UserRemovedSubscriptionEditPermission = 28,

    [Code("USR_LCK")]
    UserLocked = 29,

    [Code("APP_LCK")]
    ApplicationLocked = 30,

    [Code("USR_UNL")]
    UserUnlocked = 31,

    [Code("APP_UNL")]
    ApplicationUnlocked = 32,

    [Code("DOC_C_FA")]
    DocumentCreatedFromFastSignature = 33,

    [Code("DOC_CRE")]
    DocumentCreated = 34,

    [Code("DOC_IMP")]
    DocumentImported = 35,

    [Code("DOC_DEL")]
    DocumentDeleted = 36,

    [Code("DOC_RES")]
    DocumentRestored = 37,

    [Code("DOC_MOV")]
    DocumentMoved = 38,

    [Code("DOC_SIG")]
    DocumentSigned = 39,

    [Code("DOC_APP")]
    DocumentApproved = 40,

    /// <summary>
    /// DOF_CON (flow concluded, 41) and DOC_CON (document concluded, 42) differ by one letter of
    /// the prefix. The DOF_ prefix is also used by the flow create, update and delete codes at 74
    /// to 76.
    /// </summary>
    [Code("DOF_CON")]
    DocumentFlowConcluded = 41,

    [Code("DOC_CON")]
    DocumentConcluded = 42,

    [Code("DOC_REF")]
    DocumentRefused = 43,

    [Code("DOC_CAN")]
    DocumentCanceled = 44,

    [Code("DOC_SRE")]
    DocumentStatusRestored = 45,

    [Code("DOC_EXP")]
    DocumentExpired = 46,

    [Code("DOC_EDR")]
    DocumentExpirationDateRemoved = 47,

    [Code("DOC_IED")]
    DocumentInformationEdited = 48,

    [Code("DOC_VAD")]
    DocumentVersionAdded = 49,

    [Code("NOT_COM")]
    NotarizationCompleted = 50,

    [Code("FLOW_ED")]
    FlowEdited = 51,

    [Code("FLOW_RT")]
    FlowRestarted = 52,

    [Code("SUB_IU")]
    SubscriptionIntegrationsUpdated = 53,

    [Code("SETT_UP")]
    SettingUpdated = 54,

    /// <summary>
    /// INV_ here starts invoice codes (55 to 58), while INV_C, INV_U, INV_D and INV_F at 9 to 12
    /// are invite codes. The prefix alone does not tell the two groups apart.
    /// </summary>
    [Code("INV_CLS")]
    InvoiceClosed = 55,

    [Code("INV_PAID")]
    InvoicePaid = 56,

    [Code("INV_P_RE")]
    InvoicePaymentRevoked = 57,

    [Code("INV_BCU")]
    InvoiceBillingCreditsUsed = 58,

    [Code("SUB_BIU")]
    SubscriptionBillingInfoUpdated = 59,

    [Code("SUB_BSU")]
    SubscriptionBillingSettingsUpdated = 60,

    [Code("SUB_BPC")]
    SubscriptionBillingPlanChanged = 61,

    [Code("FOL_MOV")]
    FolderMoved = 62,

    [Code("FOL_DEL")]
    FolderDeleted = 63,

    [Code("ATC_CRE")]
    AttachmentCreated = 64,

    [Code("ATC_DEL")]
    AttachmentDeleted = 65,

    [Code("ATC_ED")]
    AttachmentEdited = 66,

    [Code("REC_ISS")]
    ReceiptIssued = 67,

    [Code("REC_CAN")]
    ReceiptCancelled = 68,

    [Code("TOU_ACC")]
    TermsOfUseAccepted = 69,

    [Code("CON_REM")]
    ConsentRemoved = 70,

    /// <summary>
    /// MeetingCreated is 71 with code MEET_C. A separate member, MeetingCreated71, is 199 with code
    /// MC71. They are distinct values, so a comparison against one never matches the other; the
    /// same holds for MeetingDeleted (72) and MeetingDeleted72 (200).
    /// </summary>
    [Code("MEET_C")]
    MeetingCreated = 71,

    [Code("MEET_DEL")]
    MeetingDeleted = 72,

    /// <summary>
    /// The code reads SING_RMD. SIGNATURE_REMOVED at 133, with code SREM, is a different member
    /// with its own number.
    /// </summary>
    [Code("SING_RMD")]
    SignatureRemoved = 73,

    [Code("DOF_CRE")]
    DocumentFlowCreated = 74,

    [Code("DOF_UP")]
    DocumentFlowUpdated = 75,

    [Code("DOF_DEL")]
    DocumentFlowDeleted = 76,

    [Code("USIM_UP")]
    UserSignatureImageUpdated = 77,

    [Code("USIM_DEL")]
    UserSignatureImageDeleted = 78,

    [Code("USII_UP")]
    UserSignatureInitialsImageUpdated = 79,

    [Code("USII_DEL")]
    UserSignatureInitialsImageDeleted = 80,

    [Code("CSIM_UP")]
    CertificateSignatureImageUpdated = 81,

    [Code("CSIM_DEL")]
    CertificateSignatureImageDeleted = 82,

    [Code("CERT_DEL")]
    CertificateDeleted = 83,

    [Code("BP_CRE")]
    BillingPlanCreated = 84,

    [Code("BP_UP")]
    BillingPlanUpdated = 85,

    [Code("BP_DEL")]
    BillingPlanDeleted = 86,

    [Code("BP_HIR")]
    BillingPlanHired = 87,

    [Code("BP_PAP")]
    BillingPlanPaymentApproved = 88,

    [Code("BP_HCN")]
    BillingPlanHireCanceled = 89,

    [Code("BRC_DEL")]
    BlockedRecipientDeleted = 90,

    [Code("SCX_C")]
    SecurityContextCreated = 91,

    [Code("SCX_U")]
    SecurityContextUpdated = 92,

    [Code("SCX_D")]
    SecurityContextDeleted = 93,

    [Code("TPL_C")]
    TemplateCreated = 94,

    [Code("TPL_U")]
    TemplateUpdated = 95,

    [Code("TPL_D")]
    TemplateDeleted = 96,

    [Code("TPL_FC")]
    TemplateFormCreated = 97,

    [Code("TPL_FD")]
    TemplateFormDeleted = 98,

    [Code("GEN_SHL")]
    GenerateShareLink = 99,

    [Code("TOU_UPD")]
    TermsOfUseUpdated = 100,

    [Code("TOU_DWN")]
    SignedTermsOfUseDownloaded = 101,

    [Code("SC_C")]
    SubscriptionContactCreated = 102,

    [Code("SC_U")]
    SubscriptionContactUpdated = 103,

    [Code("SC_D")]
    SubscriptionContactDeleted = 104,

    [Code("CSS_O")]
    CloudSignatureSessionOpened = 105,

    [Code("CSS_R")]
    CloudSignatureSessionReused = 106,

    [Code("DOC_SPU")]
    DocumentSignerPositioningUpdated = 107,

    [Code("DOC_PSD")]
    DocumentPaused = 108,

    [Code("DOC_RSM")]
    DocumentResumed = 109,

    /// <summary>
    /// Codes 110 to 115 share the SIGC_ prefix. This includes ElectronicSignatureModeChanged at
    /// 114, whose name lacks the Instance word the others carry.
    /// InstanceElectronicSignatureModeChanged at 215 is a separate member coded IESM.
    /// </summary>
    [Code("SIGC_REP")]
    InstanceSignatureCertificateReplaced = 110,

    [Code("SIGC_RJT")]
    InstanceSignatureCertificateReplacementRejected = 111,

    [Code("SIGC_RAC")]
    InstanceSignatureCertificateReactivated = 112,

    [Code("SIGC_RMV")]
    InstanceSignatureCertificateRemoved = 113,

    [Code("SIGC_MOD")]
    ElectronicSignatureModeChanged = 114,

    [Code("SIGC_NTF")]
    InstanceSignatureCertificateNotificationRecipientsChanged = 115,

    [Code("NPE_C")]
    NotificationProviderCreated = 116,

    [Code("NPE_U")]
    NotificationProviderUpdated = 117,

    [Code("NPE_D")]
    NotificationProviderDeleted = 118,

    [Code("NPE_R")]
    NotificationProviderReverted = 119,

    [Code("NPE_T")]
    NotificationProviderTested = 120,

    [Code("DOC_CLG")]
    CentralizedLinkGenerated = 121,

    [Code("DOC_CLS")]
    CentralizedLinkSent = 122,

    [Code("DOC_CLU")]
    CentralizedLinkUsed = 123,

    [Code("PGS_UP")]
    PaymentGatewaySettingsUpdated = 124,

    [Code("DOC_BCA")]
    BiometricConsentAccepted = 125,
    // Members the site uses that this version lacked (values appended).
    [Melsano.DataAnnotations.Code("UUPD")]
    UserUpdate = 126,
    /// <summary>
    /// From 126 on, codes are four characters with no underscore, and the attribute is written with
    /// its namespace prefix instead of the short form used above.
    /// </summary>
    [Melsano.DataAnnotations.Code("TSPT")]
    TRUST_SERVICE_PROVIDER_TEMPORARY_ACCESS_ISSUED = 127,
    [Melsano.DataAnnotations.Code("TSPS")]
    TRUST_SERVICE_PROVIDER_SESSION_OPENED = 128,
    /// <summary>
    /// Some members in this block, such as USER_SIGNED, use upper-case names with underscores.
    /// Enum.ToString returns exactly this spelling and Enum.Parse expects it, so it cannot be
    /// changed without changing every text form of the value.
    /// </summary>
    [Melsano.DataAnnotations.Code("USIG")]
    USER_SIGNED = 129,
    [Melsano.DataAnnotations.Code("DFED")]
    DocumentFlowEdited = 130,
    /// <summary>
    /// SubscriptionAccessUpdate (131, SAUP) and SubscriptionAccessUpdated (7, SUA_U) are two
    /// members, each with its own number and code.
    /// </summary>
    [Melsano.DataAnnotations.Code("SAUP")]
    SubscriptionAccessUpdate = 131,
    [Melsano.DataAnnotations.Code("FARE")]
    FlowActionRejected = 132,
    [Melsano.DataAnnotations.Code("SREM")]
    SIGNATURE_REMOVED = 133,
    [Melsano.DataAnnotations.Code("DAEF")]
    DocumentAscendedEndingFlow = 134,
    [Melsano.DataAnnotations.Code("CLRE")]
    CentralizedLinksRequested = 135,
    [Melsano.DataAnnotations.Code("DEIE")]
    DocumentEventInformationEdited = 136,
    [Melsano.DataAnnotations.Code("OCRE")]
    OrganizationCreated = 137,
    [Melsano.DataAnnotations.Code("OUPD")]
    OrganizationUpdated = 138,
    [Melsano.DataAnnotations.Code("BIUP")]
    BillingInformationUpdated = 139,
    [Melsano.DataAnnotations.Code("ODEL")]
    OrganizationDeleted = 140,
    [Melsano.DataAnnotations.Code("UATT")]
    UserAgreedToTheBiometricConsent = 141,
    [Melsano.DataAnnotations.Code("AADD")]
    AttachmentAdded = 142,
    [Melsano.DataAnnotations.Code("AREM")]
    AttachmentRemoved = 143,
    [Melsano.DataAnnotations.Code("APRE")]
    AttachmentPreview = 144,
    [Melsano.DataAnnotations.Code("AREA")]
    AttachmentRead = 145,
    /// <summary>
    /// Three members name edits to document information: DocumentInformationEdited (48, DOC_IED),
    /// DocumentEditedInformation (146, DEIN) and DocumentInformationsUpdated (169, DIUP). Each has
    /// its own number and code.
    /// </summary>
    [Melsano.DataAnnotations.Code("DEIN")]
    DocumentEditedInformation = 146,
    [Melsano.DataAnnotations.Code("DEFL")]
    DocumentEditedFlow = 147,
    [Melsano.DataAnnotations.Code("DPAU")]
    DocumentPreviewAuthorized = 148,
    [Melsano.DataAnnotations.Code("PFDD")]
    PrinterFriendlyDocumentDownloadAuthorized = 149,
    [Melsano.DataAnnotations.Code("SMDD")]
    SignedMarksDocumentDownloadAuthorized = 150,
    [Melsano.DataAnnotations.Code("SDDA")]
    SignedDocumentDownloadAuthorized = 151,
    [Melsano.DataAnnotations.Code("OWMD")]
    OriginalWithMarksDocumentDownloadAuthorized = 152,
    [Melsano.DataAnnotations.Code("STDD")]
    SigningTagsDocumentDownloadAuthorized = 153,
    [Melsano.DataAnnotations.Code("ODDA")]
    OriginalDocumentDownloadAuthorized = 154,
    [Melsano.DataAnnotations.Code("DFPA")]
    DocumentFilePreviewAuthorized = 155,
    [Melsano.DataAnnotations.Code("DFDA")]
    DocumentFileDownloadAuthorized = 156,
    [Melsano.DataAnnotations.Code("EFPA")]
    EnvelopeFilePreviewAuthorized = 157,
    [Melsano.DataAnnotations.Code("EFDA")]
    EnvelopeFileDownloadAuthorized = 158,
    [Melsano.DataAnnotations.Code("IRBC")]
    InvoiceReceiveBillingCredits = 159,
    [Melsano.DataAnnotations.Code("IPPA")]
    InvoicePendingPayment = 160,
    [Melsano.DataAnnotations.Code("SPCH")]
    ScheduledPlanChanged = 161,
    [Melsano.DataAnnotations.Code("ELUS")]
    ExternalLinkUsed = 162,
    /// <summary>
    /// DOCUMENT_CREATED (163, DCRE) and DOCUMENT_IMPORTED (164, DIMP) exist alongside
    /// DocumentCreated (34) and DocumentImported (35). Enum.Parse is case-sensitive by default and
    /// the spellings also differ by underscores, so each name resolves only to its own value.
    /// </summary>
    [Melsano.DataAnnotations.Code("DCRE")]
    DOCUMENT_CREATED = 163,
    [Melsano.DataAnnotations.Code("DIMP")]
    DOCUMENT_IMPORTED = 164,
    [Melsano.DataAnnotations.Code("DSVA")]
    DocumentSignaturesValidation = 165,
    [Melsano.DataAnnotations.Code("UIIC")]
    UserInitialsImageChanged = 166,
    [Melsano.DataAnnotations.Code("UIID")]
    UserInitialsImageDeleted = 167,
    [Melsano.DataAnnotations.Code("NCON")]
    NotarizationConcluded = 168,
    [Melsano.DataAnnotations.Code("DIUP")]
    DocumentInformationsUpdated = 169,
    [Melsano.DataAnnotations.Code("TRCR")]
    TemplateRecipientCreated = 170,
    [Melsano.DataAnnotations.Code("TRUP")]
    TemplateRecipientUpdated = 171,
    [Melsano.DataAnnotations.Code("TRDE")]
    TemplateRecipientDeleted = 172,
    [Melsano.DataAnnotations.Code("RBPP")]
    RequestBillingPlanPayment = 173,
    [Melsano.DataAnnotations.Code("BPOU")]
    BillingPlanOrgUpdated = 174,
    [Melsano.DataAnnotations.Code("BPCA")]
    BillingPlanCanceled = 175,
    [Melsano.DataAnnotations.Code("UBOS")]
    UpdateBillingOrgSettings = 176,
    [Melsano.DataAnnotations.Code("RDOC")]
    RefusedDocument = 177,
    [Melsano.DataAnnotations.Code("UIUP")]
    UserInfoUpdatePermissionRevoked = 178,
    [Melsano.DataAnnotations.Code("NSEN")]
    NotificationSent = 179,
    /// <summary>
    /// DocumentRestoration (180) and DocumentStatusRestoration (181) sit beside DocumentRestored
    /// (37) and DocumentStatusRestored (45). They are four separate members with four different
    /// codes.
    /// </summary>
    [Melsano.DataAnnotations.Code("DRES")]
    DocumentRestoration = 180,
    [Melsano.DataAnnotations.Code("DSRE")]
    DocumentStatusRestoration = 181,
    [Melsano.DataAnnotations.Code("SEDA")]
    SetExpirationDate = 182,
    [Melsano.DataAnnotations.Code("REDF")]
    RemoveExpirationDateFromExpiredDoc = 183,
    [Melsano.DataAnnotations.Code("CCRE")]
    ContactCreate = 184,
    [Melsano.DataAnnotations.Code("CEDI")]
    ContactEdit = 185,
    [Melsano.DataAnnotations.Code("CDEL")]
    ContactDelete = 186,
    [Melsano.DataAnnotations.Code("UCRE")]
    UserCreated = 187,
    [Melsano.DataAnnotations.Code("URGR")]
    UserRoleGranted = 188,
    [Melsano.DataAnnotations.Code("ONCR")]
    OperatorNotificationCreated = 189,
    [Melsano.DataAnnotations.Code("NPAD")]
    NotificationProviderAdded = 190,
    [Melsano.DataAnnotations.Code("ACWF")]
    AlteracaoConfigWebhookFaturamento = 191,
    [Melsano.DataAnnotations.Code("ACWO")]
    AlteracaoConfigWebhookOrganizacao = 192,
    [Melsano.DataAnnotations.Code("NCRE")]
    NotificationCreated = 193,
    [Melsano.DataAnnotations.Code("ECHA")]
    EntityChanged = 194,
    [Melsano.DataAnnotations.Code("USIC")]
    UserSignatureImageChanged = 195,
    [Melsano.DataAnnotations.Code("SICH")]
    SignatureImageChanged = 196,
    [Melsano.DataAnnotations.Code("DSID")]
    DefaultSignatureImageDeleted = 197,
    /// <summary>
    /// Expired has no Code attribute, unlike its neighbours. It still has the value 198, so the
    /// numbering around it stays contiguous.
    /// </summary>
    Expired = 198,
    [Melsano.DataAnnotations.Code("MC71")]
    MeetingCreated71 = 199,
    [Melsano.DataAnnotations.Code("MD72")]
    MeetingDeleted72 = 200,
    [Melsano.DataAnnotations.Code("GSCH")]
    GatewaySettingsChanged = 201,
    [Melsano.DataAnnotations.Code("FLCH")]
    FolderLocationChanged = 202,
    [Melsano.DataAnnotations.Code("TOUD")]
    TermsOfUseDownload = 203,
    [Melsano.DataAnnotations.Code("TOUU")]
    TermsOfUseUpdate = 204,
    [Melsano.DataAnnotations.Code("STER")]
    SignTerms = 205,
    [Melsano.DataAnnotations.Code("STRE")]
    SignTermsRemoval = 206,
    [Melsano.DataAnnotations.Code("DNVC")]
    DocumentNewVersionCreated = 207,
    [Melsano.DataAnnotations.Code("BRRE")]
    BlockedRecipientRemoved = 208,
    [Melsano.DataAnnotations.Code("BCAR")]
    BillingCreditsAddRemove = 209,
    [Melsano.DataAnnotations.Code("DCGU")]
    DocumentCentralizedGroupUrlGeneratedViaApi = 210,
    [Melsano.DataAnnotations.Code("BDCO")]
    BulkDeleteConcluded = 211,
    [Melsano.DataAnnotations.Code("SDWL")]
    SignDocumentWithLimitedTicket = 212,
    [Melsano.DataAnnotations.Code("ADWL")]
    ApproveDocumentWithLimitedTicket = 213,
    /// <summary>
    /// Update, like Expired, is declared with a value but without a Code attribute.
    /// </summary>
    Update = 214,
    /// <summary>
    /// This is the last member of the four-character block and of the explicit values set within
    /// it; the next block starts at 216.
    /// </summary>
    [Melsano.DataAnnotations.Code("IESM")]
    InstanceElectronicSignatureModeChanged = 215,

    // Events the engine records by these names (its CommonEventTypes), with the engine's codes.
    [Code("APP_DEL")]
    AppDeleted = 216,
    /// <summary>
    /// From 216 to 226, codes go back to the underscore-separated form and the short attribute
    /// spelling. Several sit close to earlier codes without matching them: APP_DEL just above at
    /// 216 against APP_D at 6, and SUB_CRE at 220 against SUB_C at 0.
    /// </summary>
    [Code("APP_SC")]
    AppSecretCreated = 217,
    [Code("APP_SD")]
    AppSecretDeleted = 218,
    [Code("APP_CRE")]
    CreateApplication = 219,
    [Code("SUB_CRE")]
    CreateSubscription = 220,
    [Code("USR_CRE")]
    CreateUser = 221,
    [Code("ROOT_GRA")]
    GrantRootAccess = 222,
    /// <summary>
    /// INV_MOD belongs to InviteModified at 223, which is separate from InviteUpdated at 10 with
    /// code INV_U.
    /// </summary>
    [Code("INV_MOD")]
    InviteModified = 223,
    [Code("ROOT_GG")]
    RootGrantGranted = 224,
    [Code("SUB_GG")]
    SubGrantGranted = 225,
    /// <summary>
    /// This is the last value written out. The two members after it get 227 and 228 from their
    /// position, one more than the member before each. A member inserted between here and them
    /// would shift both numbers up by one. A member added after the final one leaves them
    /// unchanged.
    /// </summary>
    [Code("SUB_UPD")]
    UpdateSubscription = 226,
    // Members the site uses that this version lacked (appended).
    [Melsano.DataAnnotations.Code("UREP")]
    UserRemoveEditPermissionBySubscription,
    // Members the site uses that this version lacked (appended).
    [Melsano.DataAnnotations.Code("DESI")]
    DocumentElectronicallySigned
  }
}
