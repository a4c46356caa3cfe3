using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Finer kind of a logged order transaction. Numbers 1 to 43 and their codes are fixed once
    /// stored, so new members take 44 onward and need a code not used in this enum. Most codes
    /// start with OR_, but the liveness members use FT_ and FF_ and the Serpro query uses SER_, so
    /// a code prefix cannot be used to pick out order members. Email and SMS variants sit side by
    /// side: issue instructions (1 and 2, 5 and 6, 32 and 33), key 2 warnings (7 and 8) and OTP,
    /// where the order is reversed (13 is SMS, 14 is email). Liveness start and completion come in
    /// pairs per provider: FaceTec 19 and 20, FortFace 21 and 22. Document checks are grouped by
    /// provider: ACERTPIX 25 to 28 and DATAVALID 29 to 31. PreValidationIdCaptureStarted (41) and
    /// PreValidationIdCaptureCompleted (42) are obsolete but keep their numbers and codes so stored
    /// values still map. The attribute only raises a compile-time warning and does not stop new
    /// use.
    /// </summary>
    public enum OrderTransactionSubtype
    {
        /// <summary>
        /// Send certificate issue instructions via email
        /// </summary>
        [Code("OR_SCIIM")]
        CertificateIssueInstructionsEmail = 1,
        /// <summary>
        /// Send certificate issue instructions via SMS
        /// </summary>
        [Code("OR_SCIIS")]
        CertificateIssueInstructionsSms = 2,
        /// <summary>
        /// Order holder issues the certificate
        /// </summary>
        [Code("OR_HICMS")]
        OrderHolderIssuesCertificateEmail = 3,
        /// <summary>
        /// Order revocation notification email
        /// </summary>
        [Code("OR_RCMSE")]
        OrderRevokeCertificateEmail = 4,
        /// <summary>
        /// Send agent certificate issue instructions via email
        /// </summary>
        [Code("OR_SACIM")]
        AgentCertificateIssueInstructionsEmail = 5,
        /// <summary>
        /// Send agent certificate issue instructions via SMS
        /// </summary>
        [Code("OR_SACIS")]
        AgentCertificateIssueInstructionsSms = 6,
        /// <summary>
        /// Early issue key 2 email
        /// </summary>
        [Code("OR_EIK2E")]
        EarlyIssueKey2Email = 7,
        /// <summary>
        /// Early issue key 2 SMS
        /// </summary>
        [Code("OR_EIK2S")]
        EarlyIssueKey2Sms = 8,
        /// <summary>
        /// Order approved notification email
        /// </summary>
        [Code("OR_AEMSE")]
        OrderApprovedEmail = 9,
        /// <summary>
        /// Order pendency notification email
        /// </summary>
        [Code("OR_PEMSE")]
        OrderPendencyEmail = 10,
        /// <summary>
        /// Order video conference invite notification email
        /// </summary>
        [Code("OR_VCIMS")]
        OrderVideoConferenceInviteEmail = 11,
        /// <summary>
        /// Order video identification notification email
        /// </summary>
        [Code("OR_VIMSE")]
        OrderVideoIdentificationEmail = 12,
        /// <summary>
        /// Order OTP Sms
        /// </summary>
        [Code("OR_OTPSS")]
        OrderOtpSms = 13,
        /// <summary>
        /// Order OTP Email
        /// </summary>
        [Code("OR_OTPES")]
        OrderOtpEmail = 14,
        /// <summary>
        /// Order certificate near renewal alert email
        /// </summary>
        [Code("OR_CRAES")]
        OrderCertificateRenewalAlertEmail = 15,
        /// <summary>
        /// Order direct BioPS enrollment (No Liveness)
        /// </summary>
        [Code("OR_ERLL")]
        NorletraPSBioEnroll = 16,
        /// <summary>
        /// Order direct BioPS verification (No Liveness)
        /// </summary>
        [Code("OR_VRFY")]
        NorletraPSBioVerify = 17,
        /// <summary>
        /// Order BioPS tax-id (CPF) was changed but still had associated enrollment
        /// </summary>
        [Code("OR_CEWS")]
        NorletraPSBioCpfExistsWithSource = 18,
        /// <summary>
        /// Liveness process, including active, passive or hybrid, was started on a 
        /// FaceTec device or third party application.
        /// </summary>
        [Code("FT_ST")]
        FaceTecLivenessStarted = 19,
        /// <summary>
        /// Liveness process, including active, passive or hybrid, was completed on 
        /// a FaceTec device or third party application.
        /// </summary>
        [Code("FT_CP")]
        FaceTecLivenessCompleted = 20,
        /// <summary>
        /// Liveness process, including active, passive or hybrid, was started on a 
        /// FortFace device or third party application.
        /// </summary>
        [Code("FF_ST")]
        FortFaceLivenessStarted = 21,
        /// <summary>
        /// Liveness process, including active, passive or hybrid, was completed on 
        /// FortFace device or third party application.
        /// </summary>
        [Code("FF_CP")]
        FortFaceLivenessCompleted = 22,
        /// <summary>
        /// CNPJ entreprise was queried to Serpro
        /// </summary>
        [Code("SER_CNPJ")]
        SerproCnpjEnterpriseQueried = 23,
        /// <summary>
        /// A document validation request has been requested
        /// </summary>
        [Code("OR_DVREQ")]
        DocumentValidationRequested = 24,
        /// <summary>
        /// ACERTPIX document authentication SCORE (2.0)
        /// </summary>
        [Code("OR_ADSC")]
        AcertpixDocumentoscopiaScore = 25,
        /// <summary>
        /// ACERTPIX document validation LITE
        /// </summary>
        [Code("OR_ADLC")]
        AcertpixDocumentoscopiaLite = 26,
        /// <summary>
        /// ACERTPIX document validation PRO
        /// </summary>
        [Code("OR_ADPC")]
        AcertpixDocumentoscopiaPro = 27,
        /// <summary>
        /// ACERTPIX facematch
        /// </summary>
        [Code("OR_ADFM")]
        AcertpixFacematch = 28,
        /// <summary>
        /// DATAVALID: Only document validation
        /// </summary>
        [Code("OR_BSVLD")]
        DatavalidBasic = 29,
        /// <summary>
        /// DATAVALID: Document validation + Facial Compare
        /// </summary>
        [Code("OR_FCVLD")]
        DatavalidFacial = 30,
        /// <summary>
        /// DATAVALID: Document validation on QRCode 
        /// </summary>
        [Code("OR_FCQVD")]
        DatavalidQRCode = 31,
        /// <summary>
        /// Order online issuance instructions email
        /// </summary>
        [Code("OR_OIIE")]
        OnlineIssuanceInstructionsEmail = 32,
        /// <summary>
        /// Order online issuance instructions SMS
        /// </summary>
        [Code("OR_OIIS")]
        OnlineIssuanceInstructionsSms = 33,
        /// <summary>
        /// Order video identification started
        /// </summary>
        [Code("OR_VIST")]
        OrderVideoIdentificationStarted = 34,
        /// <summary>
        /// Order video identification completed
        /// </summary>
        [Code("OR_VICP")]
        OrderVideoIdentificationCompleted = 35,
        /// <summary>
        /// Holder email validation requested notification email
        /// </summary>
        [Code("OR_HEVEM")]
        OrderHolderEmailValidationEmail = 36,
        /// <summary>
        /// Pre-validation completed alert email
        /// </summary>
        [Code("OR_PCAEM")]
        OrderPreValidationCompletedAlertEmail = 37,
        /// <summary>
        /// Pre-validation redo requested email
        /// </summary>
        [Code("OR_PRREM")]
        OrderPreValidationRedoRequestedEmail = 38,
        /// <summary>
        /// Pre-validation attempts released email
        /// </summary>
        [Code("OR_PATEM")]
        OrderPreValidationAttemptsReleasedEmail = 39,
        /// <summary>
        /// Order video conference face authentication
        /// </summary>
        [Code("OR_VCFA")]
        OrderVideoConferenceFaceAuthentication = 40,
        /// <summary>
        /// Order pre-validation id capture started
        /// </summary>
        [Code("OR_PICST")]
        [System.Obsolete("The pre-validation no longer performs an id capture session")]
        PreValidationIdCaptureStarted = 41,
        /// <summary>
        /// Order pre-validation id capture completed
        /// </summary>
        [Code("OR_PICCP")]
        [System.Obsolete("The pre-validation no longer performs an id capture session")]
        PreValidationIdCaptureCompleted = 42,
        /// <summary>
        /// Performing document face matching
        /// </summary>
        [Code("OR_PDFM")]
        PreValidationDocumentFaceMatching = 43,
        // Members the site (006) uses.
        [Code("ACE_DOC_VAL")] AcertpixDocumentValidation = 44,
        [Code("AGE_ISS_EMA")] AgentIssuanceEmail = 45,
        [Code("AGE_ISS_SMS")] AgentIssuanceSms = 46,
        [Code("APP_SCH")] AppointmentScheduled = 47,
        [Code("BAN_ORD_REC")] BankOrderReceived = 48,
        [Code("BOL_REC")] BoletoReceived = 49,
        [Code("CER_ISS_EMA")] CertificateIssuedEmail = 50,
        [Code("CER_PUR_A_1")] CertificatePurchaseA1 = 51,
        [Code("CER_PUR_A_3")] CertificatePurchaseA3 = 52,
        [Code("CER_REN_ALE_EMA")] CertificateRenewalAlertEmail = 53,
        [Code("CER_REV_EMA")] CertificateRevokedEmail = 54,
        [Code("CRE_CAR_INV")] CreditCardInvalidated = 55,
        [Code("CRE_CAR_REC")] CreditCardReceived = 56,
        [Code("CRE_ORD_TOK_CRE")] CreditedOrderTokenCreated = 57,
        [Code("DAT_GEN_REP")] DatavalidGenerateReport = 58,
        [Code("DOC_VAL")] DocumentValidation = 59,
        [Code("EMA_AGE_CER_ISS_INS")] EmailAgentCertificateIssueInstructions = 60,
        [Code("EMA_CER_ISS_INS")] EmailCertificateIssueInstructions = 61,
        [Code("EMA_EAR_ISS_KEY")] EmailEarlyIssueKey2 = 62,
        [Code("EMA_HOL_ISS_CER")] EmailHolderIssuesCertificate = 63,
        [Code("EMA_ONL_ISS_INS")] EmailOnlineIssuanceInstructions = 64,
        [Code("EMA_ORD_APP")] EmailOrderApproved = 65,
        [Code("EMA_ORD_CER_REN_ALE")] EmailOrderCertificateRenewalAlert = 66,
        [Code("EMA_ORD_OTP")] EmailOrderOtp = 67,
        [Code("EMA_ORD_PEN")] EmailOrderPendency = 68,
        [Code("EMA_ORD_VID_CON_INV")] EmailOrderVideoConferenceInvite = 69,
        [Code("EMA_ORD_VID_IDE")] EmailOrderVideoIdentification = 70,
        [Code("EMA_REV_CER")] EmailRevokeCertificate = 71,
        [Code("FAC_AUT")] FaceAuthentication = 72,
        [Code("FAC_MAT")] FaceMatch = 73,
        [Code("FAC_DOC_VAL")] FacematchDocumentValidation = 74,
        [Code("FAI_NOR_PS_BIO_CHE")] FailedNorletraPSBioCheck = 75,
        [Code("HEL_SES")] HelpdeskSession = 76,
        [Code("HOL_EMA_VAL")] HolderEmailValidation = 77,
        [Code("ISS_EMA")] IssuanceEmail = 78,
        [Code("ISS_SMS")] IssuanceSms = 79,
        [Code("ISS")] Issued = 80,
        [Code("ONL_ISS_EMA")] OnlineIssuanceEmail = 81,
        [Code("ONL_ISS_SMS")] OnlineIssuanceSms = 82,
        [Code("ORD_APP_ALE")] OrderApprovedAlert = 83,
        [Code("ORD_DOC_ADD")] OrderDocumentAdded = 84,
        [Code("ORD_DOC_VAL")] OrderDocumentValidation = 85,
        [Code("ORD_PEN_ALE")] OrderPendencyAlert = 86,
        [Code("OTP_EMA_SEN")] OtpEmailSent = 87,
        [Code("OTP_SMS_SEN")] OtpSmsSent = 88,
        [Code("PIX_REC")] PixReceived = 89,
        [Code("PRE_VAL_ATT_REL")] PreValidationAttemptsReleased = 90,
        [Code("PRE_VAL_COM_ALE")] PreValidationCompletedAlert = 91,
        [Code("PRE_VAL_RED_REQ")] PreValidationRedoRequested = 92,
        [Code("PS_BIO_CPF_EXI_WIT_SOU")] PsBioCpfExistsWithSource = 93,
        [Code("PS_BIO_ENR")] PsBioEnroll = 94,
        [Code("PS_BIO_VER")] PsBioVerify = 95,
        [Code("PUR_CON_FRO_MAN")] PurchaseConsumedFromManager = 96,
        [Code("PUR_REL_IN_MAN")] PurchaseReleasedInManager = 97,
        [Code("RED_CNP_SEA")] RedesimCnpjSearch = 98,
        [Code("REF_ERR")] RefundError = 99,
        [Code("REF_ORD_CRE")] RefundOrderCreated = 100,
        [Code("REF_REC")] RefundReceived = 101,
        [Code("REF")] Refused = 102,
        [Code("REV")] Revoked = 103,
        [Code("SER_DAT_VAL_BAS")] SerproDataValidBasic = 104,
        [Code("SER_DAT_VAL_FAC")] SerproDataValidFacial = 105,
        [Code("SIG_COL")] SignatoryCollected = 106,
        [Code("SIG_REQ")] SignatoryRequested = 107,
        [Code("SMS_AGE_CER_ISS_INS")] SmsAgentCertificateIssueInstructions = 108,
        [Code("SMS_CER_ISS_INS")] SmsCertificateIssueInstructions = 109,
        [Code("SMS_EAR_ISS_KEY")] SmsEarlyIssueKey2 = 110,
        [Code("SMS_ONL_ISS_INS")] SmsOnlineIssuanceInstructions = 111,
        [Code("SMS_ORD_OTP")] SmsOrderOtp = 112,
        [Code("VAL_ADD_PRO")] ValidateAddressProof = 113,
        [Code("VAL_DAC")] ValidateDactiloscopic = 114,
        [Code("VAL_FAC")] ValidateFacial = 115,
        [Code("VAL_NOT_MAT")] ValidateNotMatch = 116,
        [Code("VAL_REG")] ValidateRegistration = 117,
        [Code("VID_CON_INV")] VideoConferenceInvite = 118,
        [Code("VID_ID_CHA_REQ")] VideoIdChargeRequest = 119,
        [Code("VID_IDE_COM")] VideoIdentificationCompleted = 120,
        [Code("VID_IDE_EMA")] VideoIdentificationEmail = 121,
        [Code("VID_IDE_SES")] VideoIdentificationSession = 122,
        [Code("NOR_PS_ENR")] NorletraPSEnroll = 123,
        [Code("NOR_PS_VER")] NorletraPSVerify = 124,
    }
}
