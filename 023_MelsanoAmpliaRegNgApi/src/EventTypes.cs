using Melsano.DataAnnotations;
using System;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Each member carries both a numeric value and a Code string, and either may be what gets
    /// stored or sent, so neither may be changed or reused once in use. New events are appended
    /// with the next number, 185 after the last.
    /// </summary>
    public enum EventTypes
    {
        /// <summary>
        /// Codes follow an entity prefix plus an action suffix, such as C for created, U for
        /// updated and D for deleted. Suffixes are not uniform across prefixes, so check the
        /// existing codes before adding one.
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
        /// Lock and unlock codes use longer suffixes (LCK, UNL), so code lengths vary and must not
        /// be assumed fixed.
        /// </summary>
        [Code("USR_LCK")]
        UserLocked = 13,
        [Code("APP_LCK")]
        ApplicationLocked = 14,

        [Code("USR_UNL")]
        UserUnlocked = 15,
        [Code("APP_UNL")]
        ApplicationUnlocked = 16,

        [Code("SUA_C")]
        SubscriptionAccessCreated = 17,

        [Code("USR_U")]
        UserUpdated = 18,

        /// <summary>
        /// Order events share the OR_ prefix. The suffix is often an abbreviation of the member
        /// name, though not always.
        /// </summary>
        [Code("OR_C")]
        OrderCreated = 19,
        [Code("OR_CPA")]
        OrderCreatedPreApproved = 20,

        [Code("OR_D")]
        OrderDeclined = 21,

        [Code("OR_A")]
        OrderApproved = 22,

        [Code("OR_P")]
        OrderPending = 23,
        [Code("OR_R")]
        OrderRevoked = 24,
        [Code("OR_U")]
        OrderUnlocked = 25,

        [Code("OR_HIC")]
        OrderHolderIssuesCertificate = 26,
        [Code("OR_HICMC")]
        OrderHolderIssuesCertificateEmailScheduled = 27,
        [Code("OR_HICMS")]
        OrderHolderIssuesCertificateEmailSent = 28,

        [Code("OR_MAL")]
        OrderMaxAttemptLock = 29,

        [Code("OR_VS")]
        OrderValidationSubmitted = 30,
        [Code("OR_HECK")]
        OrderHolderEnteredTheCorrectKeys = 31,
        [Code("OR_HFOIK")]
        OrderHolderMissedOneIssueKey = 32,
        [Code("OR_SVAL")]
        OrderStartValidation = 33,
        [Code("OR_SCON")]
        OrderStartConfirmation = 34,

        /// <summary>
        /// The old member keeps its value and code so that existing records still map to it. New
        /// events should use one of the two replacements named in the Obsolete message.
        /// </summary>
        [Obsolete("Use EventTypes.OrderConfirmationUnlinked or EventTypes.OrderValidationUnlinked instead")]
        [Code("OR_UNLK")]
        OrderUnlinked = 35,

        /// <summary>
        /// Validation and confirmation unlinks are separate events, so a consumer can tell which
        /// step the order left.
        /// </summary>
        [Code("OR_VUNLK")]
        OrderValidationUnlinked = 36,
        [Code("OR_CUNLK")]
        OrderConfirmationUnlinked = 37,

        [Code("OR_CUPD")]
        OrderCommentaryUpdated = 38,

        [Code("OR_HIUPD")]
        OrderUpdatedHolderInformation = 39,
        [Code("OR_ISSUI")]
        OrderIssuerUpdatedHolderInformation = 40,

        [Code("OR_ISSUD")]
        OrderIssuerUpdatedHolderDocuments = 41,
        [Code("OR_HDUPD")]
        OrderUpdatedHolderDocuments = 42,

        [Code("OR_HPUPD")]
        OrderUpdatedHolderPhoto = 43,

        [Code("OR_AGACC")]
        OrderAgreementAccepted = 44,

        [Code("OR_PSLVD")]
        OrderPendingSolved = 45,

        // CSR ORDERS ONLY
        [Code("OR_CSRDE")]
        OrderCsrDeleted = 46,

        [Code("OR_CSRFI")]
        OrderHolderFilledWithCsrInfo = 47,

        [Code("OR_CSRUP")]
        OrderCsrUploaded = 48,

        // [CERTIFICATE_ISSUE_INSTRUCTIONS] Informação de o que o usuário deve fazer para emitir o certificado digital
        [Code("OR_SCII")]
        CertificateIssueInstructionsNotificationScheduled = 49,
        [Code("OR_SCIIM")]
        CertificateIssueInstructionsEmailSent = 50,
        [Code("OR_SCIIS")]
        CertificateIssueInstructionsSmsSent = 51,

        // [EARLY_ISSUE_KEY2] Envio da chave de emissão 2 da ordem com antecedência
        [Code("OR_SEIK2")]
        EarlyIssueKey2NotificationScheduled = 52,
        [Code("OR_EIK2")]
        EarlyIssueKey2EmailSent = 53,
        [Code("OR_EIK2S")]
        EarlyIssueKey2SmsSent = 54,

        // [AGENT_CERTIFICATE_ISSUE_INSTRUCTIONS] Informação de o que o agente deve fazer para emitir o certificado digital
        [Code("OR_SACI")]
        AgentCertificateIssueInstructionsNotificationScheduled = 55,
        [Code("OR_SACIM")]
        AgentCertificateIssueInstructionsEmailSent = 56,
        [Code("OR_SACIS")]
        AgentCertificateIssueInstructionsSmsSent = 57,

        // [FETCHED_ORDER_ISSUE_KEY_1] Registro de que a ordem teve sua primeira chave de emissão buscada
        [Code("OR_FIK1")]
        FetchedOrderIssueKeyOne = 58,

        // [CUSTOMER_ACCOUNT_EDIT] Registro que o cliente fez a edição de dados da conta como endereço, total de funcionários, etc
        [Code("OR_CAED")]
        CustomerAccountEdit = 59,

        [Code("OR_FCVLD")]
        OrderFaceValidation = 60,
        [Code("OR_FCQVD")]
        OrderFacialQRCodeValidation = 61,

        /// <summary>
        /// The member stays obsolete but is not removed, so the value 62 and code OR_VCUA keep
        /// resolving for stored events.
        /// </summary>
        [Code("OR_VCUA")]
        [Obsolete("Currently there isn't an actual user acceptance in videoconferences")]
        OrderVideoConferenceUserAccepted = 62,

        [Code("OR_VCIMC")]
        OrderVideoConferenceInviteEmailScheduled = 63,
        [Code("OR_VCIMS")]
        OrderVideoConferenceInviteEmailSent = 64,

        [Code("OR_VCST")]
        OrderVideoConferenceStarted = 65,

        [Code("OR_DCRE")]
        OrderDocumentsReused = 66,

        /// <summary>
        /// OR_TCNC, OR_ERLL and OR_VRFY do not follow the shape of the member names. Look values up
        /// through the attribute, never by deriving them from the name.
        /// </summary>
        [Code("OR_TCNC")]
        OrderNorletraPSBioTcnCanceled = 67,
        [Code("OR_ERLL")]
        OrderNorletraPSBioEnroll = 68,
        [Code("OR_VRFY")]
        OrderNorletraPSBioVerify = 69,

        /// <summary>
        /// OrderNotSuspected, OrderUnsuspected and OrderAutomaticSafUnsuspected are separate events
        /// with separate codes, OR_NOTS, OR_UNSUS and OR_ASUNS.
        /// </summary>
        [Code("OR_NOTS")]
        OrderNotSuspected = 70,
        [Code("OR_SUS")]
        OrderSuspected = 71,
        [Code("OR_UNSUS")]
        OrderUnsuspected = 72,
        [Code("OR_ASUNS")]
        OrderAutomaticSafUnsuspected = 73,
        [Code("OR_SAFQ")]
        OrderSafQuery = 74,
        [Code("OR_SAFT")]
        OrderSafTop = 75,
        [Code("OR_SAFD")]
        OrderSafData = 76,
        [Code("OR_RFBA")]
        OrderRfbQueryApproved = 77,
        [Code("OR_BIOSU")]
        OrderBiometricTransactionStatusUpdated = 78,
        [Code("OR_BIOSD")]
        OrderBiometricTransactionStatusDuplicated = 79,

        [Code("OR_CNCLD")]
        OrderCanceled = 80,

        [Code("OR_PACER")]
        OrderPrePrepareAgentCertificateIssuanceRequested = 81,

        [Code("OR_HFADD")]
        OrderHolderFileAdded = 82,

        [Code("OR_DVC")]
        OrderDocumentValidationCompleted = 83,
        [Code("OR_DVF")]
        OrderDocumentValidationFailed = 84,
        [Code("OR_MVR")]
        OrderDocumentManualValidationRequested = 85,

        [Code("OR_VISTA")]
        OrderVideoIdentificationStarted = 86,
        [Code("OR_VIVST")]
        OrderVideoIdentificationValidationStarted = 87,
        [Code("OR_VIAPP")]
        OrderVideoIdentificationApproved = 88,
        [Code("OR_VIDEC")]
        OrderVideoIdentificationDeclined = 89,
        [Code("OR_VIMSC")]
        OrderVideoIdentificationEmailScheduled = 90,
        [Code("OR_VIMSE")]
        OrderVideoIdentificationEmailSent = 91,
        [Code("OR_IAVIT")]
        OrderIssuerAcceptedVideoIdentificationTerms = 92,

        [Code("OR_PEMSC")]
        OrderPendencyEmailScheduled = 93,
        [Code("OR_PEMSE")]
        OrderPendencyEmailSent = 94,

        [Code("OR_RCMSC")]
        OrderRevokeCertificateEmailScheduled = 95,
        [Code("OR_RCMSE")]
        OrderRevokeCertificateEmailSent = 96,

        [Code("OR_OTPSS")]
        OrderOtpSmsSent = 97,
        [Code("OR_OTPES")]
        OrderOtpEmailSent = 98,
        [Code("OR_OTPS")]
        OrderOtpSucceeded = 99,
        [Code("OR_OTPF")]
        OrderOtpFailed = 100,

        [Code("OR_WRCK")]
        OrderWaitingResourcesChecked = 101,

        /// <summary>
        /// The BSVLD and DVCV suffixes are not derived the same way, so never build codes from
        /// member names.
        /// </summary>
        [Code("OR_BSVLD")]
        OrderDatavalidBasicValidation = 102,

        [Code("OR_DVCV")]
        OrderDataValidCheckValidation = 103,

        [Code("OR_CEWS")]
        OrderNorletraPSBioCpfExistsWithSource = 104,

        [Code("OR_MALT")]
        OrderMarkedAsAlert = 105,
        [Code("OR_UALT")]
        OrderUnmarkedAsAlert = 106,

        [Code("OR_ADSC")]
        OrderAcertpixDocumentoscopiaScoreCalled = 107,
        [Code("OR_ADLC")]
        OrderAcertpixDocumentoscopiaLiteCalled = 108,
        [Code("OR_ADPC")]
        OrderAcertpixDocumentoscopiaProCalled = 109,

        [Code("OR_RSAF")]
        OrderRedoSafRequested = 110,

        [Code("OR_DVREQ")]
        OrderDocumentValidationRequested = 111,

        [Code("OR_DVRES")]
        OrderDocumentValidationReset = 112,

        // [CA] Claim that [R] create an AC record
        [Code("CA_C")]
        CertificationAuthorityCreated = 113,
        // [CA] Claim that [R] update an AC record
        [Code("CA_U")]
        CertificationAuthorityUpdated = 114,
        // [CA] Claim that [R] en AC record
        [Code("CA_E")]
        CertificationAuthorityEnabled = 115,
        // [CA] Claim that [R] disable an AC record
        [Code("CA_D")]
        CertificationAuthorityDisabled = 116,
        // [CA] Claims that [R] suspended the AC record
        [Code("CA_S")]
        CertificationAuthoritySuspended = 117,
        // [CA] Claims that [R] approved the AC record accreditation
        [Code("CA_AP")]
        CertificationAuthorityAccreditationApproved = 118,
        // [CA] Claims that [R] canceled the AC record accreditation
        [Code("CA_AC")]
        CertificationAuthorityAccreditationCanceled = 119,

        // [REA] Claim that [R] create an RegAgt record
        [Code("REA_C")]
        RegistrationAgentCreated = 120,

        // [REA] Claims that [R] approved an RegAgt record
        [Code("REA_APP")]
        RegistrationAgentApproved = 121,
        // [REA] Claims that [R] canceled an RegAgt record
        [Code("REA_CAN")]
        RegistrationAgentCanceled = 122,
        // [REA] Claims that [R] enabled an RegAgt record
        [Code("REA_E")]
        RegistrationAgentEnabled = 123,
        // [REA] Claims that [R] disabled an RegAgt record
        [Code("REA_D")]
        RegistrationAgentDisabled = 124,
        // [REA] Claims that [R] suspended an RegAgt record
        [Code("REA_S")]
        RegistrationAgentSuspended = 125,
        /// <summary>
        /// The code namespace spans groups: RA_AUDE and RA_AUDD belong to device audit events but
        /// use the RA_ prefix. Check all prefixes for clashes when adding a code.
        /// </summary>
        [Code("REA_U")]
        RegistrationAgentUpdated = 126,

        // [REA] Claims that [R] authorized biometrics
        [Code("REA_BA")]
        RegistrationAgentBiometricsAuthorized = 127,

        // [REA] Claims that [R] failed to authorize biometrics
        [Code("REA_BAF")]
        RegistrationAgentBiometricsAuthorizationFailed = 128,

        // [REA] Claims that [R] Enrolled Biometrics
        [Obsolete("Use EventTypes.RegistrationAgentBiometricsEnrollmentRequested or EventTypes.RegistrationAgentBiometricsEnrollmentApproved instead")]
        [Code("REA_BEN")]
        RegistrationAgentBiometricsEnrolled = 129,

        // [REA] Claims that [R] requested an Enrollment
        [Code("REA_BER")]
        RegistrationAgentBiometricsEnrollmentRequested = 130,

        // [REA] Claims that [R] approved an Enrollment
        [Code("REA_BEA")]
        RegistrationAgentBiometricsEnrollmentApproved = 131,

        // [REA] Claims that [R] deleted an Enrollment
        [Code("REA_BED")]
        RegistrationAgentBiometricsEnrollmentDeleted = 132,

        /// <summary>
        /// A certificate can be updated, approved, deleted, authorized and fail a challenge, and
        /// each of these has its own REA_CER code.
        /// </summary>
        [Code("REA_CERU")]
        RegistrationAgentCertificateUpdated = 133,

        // [REA] Claims that [R] approved an RegAgt Certificate
        [Code("REA_CERA")]
        RegistrationAgentCertificateApproved = 134,

        // [REA] Claims that [R] deleted an RegAgt Certificate
        [Code("REA_CERD")]
        RegistrationAgentCertificateDeleted = 135,

        // [REA] Claims that [R] authorized with an RegAgt Certificate
        [Code("REA_CERS")]
        RegistrationAgentCertificateAuthorized = 136,

        // [REA] Claims that [R] failed a CERTIFICATE Challenge
        [Code("REA_CERF")]
        RegistrationAgentCertificateFailedChallenge = 137,

        // [RA] Claim that [R] create an RA record
        [Code("RA_C")]
        RegistrationAuthorityCreated = 138,
        // [RA] Claim that [R] update an RA record
        [Code("RA_U")]
        RegistrationAuthorityUpdated = 139,
        // [RA] Claim that [R] en RA record
        [Code("RA_E")]
        RegistrationAuthorityEnabled = 140,
        // [RA] Claim that [R] disable an RA record
        [Code("RA_D")]
        RegistrationAuthorityDisabled = 141,
        // [RA] Claims that [R] suspended the RA record
        [Code("RA_S")]
        RegistrationAuthoritySuspended = 142,
        // [RA] Claims that [R] approved the RA record accreditation
        [Code("RA_AP")]
        RegistrationAuthorityAccreditationApproved = 143,
        // [RA] Claims that [R] canceled the RA record accreditation
        [Code("RA_AC")]
        RegistrationAuthorityAccreditationCanceled = 144,

        /// <summary>
        /// Device audit toggles take the RA_ prefix, while DEV_AUDR uses DEV_. Filtering by prefix
        /// therefore splits the audit events across two groups.
        /// </summary>
        [Code("RA_AUDE")]
        DeviceAuditEnabled = 145,
        [Code("RA_AUDD")]
        DeviceAuditDisabled = 146,

        // [SP] Claims that [R] created an SP record
        [Code("SP_C")]
        ServicePlaceCreated = 147,
        // [SP] Claims that [R] Updated an SP record
        [Code("SP_U")]
        ServicePlaceUpdated = 148,
        // [SP] Claims that [R] Enabled an SP record
        [Code("SP_E")]
        ServicePlaceEnabled = 149,
        // [SP] Claims that [R] Disabled an SP record
        [Code("SP_D")]
        ServicePlaceDisabled = 150,
        // [SP] Claims that [R] Suspended an SP record
        [Code("SP_S")]
        ServicePlaceSuspended = 151,

        // [SP] Claims that [R] approved the SP record accreditation
        [Code("SP_AP")]
        ServicePlaceAccreditationApproved = 152,
        // [SP] Claims that [R] canceled the SP record accreditation
        [Code("SP_AC")]
        ServicePlaceAccreditationCanceled = 153,

        // [DEV] Claims that [R] created a DVC record
        [Code("DEV_C")]
        DeviceCreated = 154,

        // [DEV] Claims that [R] enabled a DVC record
        [Code("DEV_E")]
        DeviceEnabled = 155,
        // [DEV] Claims that [R] disabled a DVC record
        [Code("DEV_D")]
        DeviceDisabled = 156,
        // [DEV] Claims that [R] suspended a DVC record
        [Code("DEV_S")]
        DeviceSuspended = 157,
        // [DEV] Claims that [R] canceled a DVC record
        [Code("DEV_CAN")]
        DeviceCanceled = 158,
        // [DEV] Claims that [R] approved a DVC record csr
        [Code("DEV_A")]
        DeviceApproved = 159,

        // [DEV] Claims that [R] imported a DVC certificate
        [Code("DEV_IC")]
        DeviceImportedCertificate = 160,

        // [DVC] Claims that [R] authenticated the device
        [Code("DEV_AUT")]
        DeviceAuthenticated = 161,

        /// <summary>
        /// Refresh is logged under DEV_, unlike enable and disable, which are logged under RA_.
        /// </summary>
        [Code("DEV_AUDR")]
        DeviceAuditRefreshed = 162,

        // [CT] Claims that [R] created a CT record
        [Code("CT_C")]
        CertificateTypeCreated = 163,
        // [CT] Claims that [R] updated a CT record
        [Code("CT_U")]
        CertificateTypeUpdated = 164,
        // [CT] Claims that [R] disabled a CT record
        [Code("CT_D")]
        CertificateTypeDisabled = 165,
        // [CT] Claims that [R] enabled a CT record
        [Code("CT_E")]
        CertificateTypeEnabled = 166,

        // [HT] Claims that [R] created a HT record
        [Code("HT_C")]
        HolderTypeCreated = 167,
        // [HT] Claims that [R] updated a HT record
        [Code("HT_U")]
        HolderTypeUpdated = 168,
        // [HT] Claims that [R] disabled a HT record
        [Code("HT_D")]
        HolderTypeDisabled = 169,
        // [HT] Claims that [R] enabled a HT record
        [Code("HT_E")]
        HolderTypeEnabled = 170,

        // [CAC] Claims that [R] enabled a CAC record
        [Code("CAC_E")]
        CustomerAccountEnabled = 171,
        // [CAC] Claims that [R] disabled a CAC record
        [Code("CAC_D")]
        CustomerAccountDisabled = 172,
        // [CAC] Claims that [R] updated a CAC record
        [Code("CAC_U")]
        CustomerAccountUpdated = 173,
        // [CAC] Claims that [R] created a CAC record
        [Code("CAC_C")]
        CustomerAccountCreated = 174,

        // [SER] Claims that [R] consulted PJ Serpro API
        [Code("SER_CNPJ")]
        SerproCnpjEnterpriseQueried = 175,

        /// <summary>
        /// Liveness codes have no underscore separator, unlike most other codes here.
        /// </summary>
        [Code("LVNSCK")]
        LivenessChecked = 176,
        [Code("LVNSBP")]
        LivenessBypassed = 177,

        [Code("LIVSTART")]
        LivenessStarted = 178,
        [Code("LIVEND")]
        LivenessCompleted = 179,

        [Code("SAFO_U")]
        SafOccurrenceUpdated = 180,

        [Code("DRP_C")]
        DailyReportCreated = 181,
        [Code("DRP_RR")]
        DailyReportRegeneratedRequested = 182,
        [Code("DRP_G")]
        DailyReportGenerated = 183,

        /// <summary>
        /// The last member has no trailing comma. Add one when appending, so the value 184 is not
        /// changed by accident.
        /// </summary>
        [Code("APP_WSRT")]
        ApplicationWebhookSecretRetrieved = 184
    };
}
