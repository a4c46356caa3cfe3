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
        // Names the site (006) uses: where one names an original subtype, it is that subtype (its code too);
        // the others are subtypes of their own.
        [Code("OR_ADSC")] AcertpixDocumentValidation = AcertpixDocumentoscopiaScore,
        [Code("OR_SACIM")] AgentIssuanceEmail = AgentCertificateIssueInstructionsEmail,
        [Code("OR_SACIS")] AgentIssuanceSms = AgentCertificateIssueInstructionsSms,
        [Code("APP_SCH")] AppointmentScheduled = 47,
        [Code("BAN_ORD_REC")] BankOrderReceived = 48,
        [Code("BOL_REC")] BoletoReceived = 49,
        [Code("OR_HICMS")] CertificateIssuedEmail = OrderHolderIssuesCertificateEmail,
        [Code("CER_PUR_A_1")] CertificatePurchaseA1 = 51,
        [Code("CER_PUR_A_3")] CertificatePurchaseA3 = 52,
        [Code("OR_CRAES")] CertificateRenewalAlertEmail = OrderCertificateRenewalAlertEmail,
        [Code("OR_RCMSE")] CertificateRevokedEmail = OrderRevokeCertificateEmail,
        [Code("CRE_CAR_INV")] CreditCardInvalidated = 55,
        [Code("CRE_CAR_REC")] CreditCardReceived = 56,
        [Code("CRE_ORD_TOK_CRE")] CreditedOrderTokenCreated = 57,
        [Code("OR_FCQVD")] DatavalidGenerateReport = DatavalidQRCode,
        [Code("OR_DVREQ")] DocumentValidation = DocumentValidationRequested,
        [Code("OR_SACIM")] EmailAgentCertificateIssueInstructions = AgentCertificateIssueInstructionsEmail,
        [Code("OR_SCIIM")] EmailCertificateIssueInstructions = CertificateIssueInstructionsEmail,
        [Code("OR_EIK2E")] EmailEarlyIssueKey2 = EarlyIssueKey2Email,
        [Code("OR_HICMS")] EmailHolderIssuesCertificate = OrderHolderIssuesCertificateEmail,
        [Code("OR_OIIE")] EmailOnlineIssuanceInstructions = OnlineIssuanceInstructionsEmail,
        [Code("OR_AEMSE")] EmailOrderApproved = OrderApprovedEmail,
        [Code("OR_CRAES")] EmailOrderCertificateRenewalAlert = OrderCertificateRenewalAlertEmail,
        [Code("OR_OTPES")] EmailOrderOtp = OrderOtpEmail,
        [Code("OR_PEMSE")] EmailOrderPendency = OrderPendencyEmail,
        [Code("OR_VCIMS")] EmailOrderVideoConferenceInvite = OrderVideoConferenceInviteEmail,
        [Code("OR_VIMSE")] EmailOrderVideoIdentification = OrderVideoIdentificationEmail,
        [Code("OR_RCMSE")] EmailRevokeCertificate = OrderRevokeCertificateEmail,
        [Code("OR_VCFA")] FaceAuthentication = OrderVideoConferenceFaceAuthentication,
        [Code("OR_PDFM")] FaceMatch = PreValidationDocumentFaceMatching,
        [Code("OR_ADFM")] FacematchDocumentValidation = AcertpixFacematch,
        [Code("OR_CEWS")] FailedNorletraPSBioCheck = NorletraPSBioCpfExistsWithSource,
        [Code("HEL_SES")] HelpdeskSession = 76,
        [Code("OR_HEVEM")] HolderEmailValidation = OrderHolderEmailValidationEmail,
        [Code("OR_SCIIM")] IssuanceEmail = CertificateIssueInstructionsEmail,
        [Code("OR_SCIIS")] IssuanceSms = CertificateIssueInstructionsSms,
        [Code("ISS")] Issued = 80,
        [Code("OR_OIIE")] OnlineIssuanceEmail = OnlineIssuanceInstructionsEmail,
        [Code("OR_OIIS")] OnlineIssuanceSms = OnlineIssuanceInstructionsSms,
        [Code("OR_AEMSE")] OrderApprovedAlert = OrderApprovedEmail,
        [Code("ORD_DOC_ADD")] OrderDocumentAdded = 84,
        [Code("ORD_DOC_VAL")] OrderDocumentValidation = 85,
        [Code("OR_PEMSE")] OrderPendencyAlert = OrderPendencyEmail,
        [Code("OR_OTPES")] OtpEmailSent = OrderOtpEmail,
        [Code("OR_OTPSS")] OtpSmsSent = OrderOtpSms,
        [Code("PIX_REC")] PixReceived = 89,
        [Code("OR_PATEM")] PreValidationAttemptsReleased = OrderPreValidationAttemptsReleasedEmail,
        [Code("OR_PCAEM")] PreValidationCompletedAlert = OrderPreValidationCompletedAlertEmail,
        [Code("OR_PRREM")] PreValidationRedoRequested = OrderPreValidationRedoRequestedEmail,
        [Code("OR_CEWS")] PsBioCpfExistsWithSource = NorletraPSBioCpfExistsWithSource,
        [Code("OR_ERLL")] PsBioEnroll = NorletraPSBioEnroll,
        [Code("OR_VRFY")] PsBioVerify = NorletraPSBioVerify,
        [Code("PUR_CON_FRO_MAN")] PurchaseConsumedFromManager = 96,
        [Code("PUR_REL_IN_MAN")] PurchaseReleasedInManager = 97,
        [Code("SER_CNPJ")] RedesimCnpjSearch = SerproCnpjEnterpriseQueried,
        [Code("REF_ERR")] RefundError = 99,
        [Code("REF_ORD_CRE")] RefundOrderCreated = 100,
        [Code("REF_REC")] RefundReceived = 101,
        [Code("REF")] Refused = 102,
        [Code("REV")] Revoked = 103,
        [Code("OR_BSVLD")] SerproDataValidBasic = DatavalidBasic,
        [Code("OR_FCVLD")] SerproDataValidFacial = DatavalidFacial,
        [Code("SIG_COL")] SignatoryCollected = 106,
        [Code("SIG_REQ")] SignatoryRequested = 107,
        [Code("OR_SACIS")] SmsAgentCertificateIssueInstructions = AgentCertificateIssueInstructionsSms,
        [Code("OR_SCIIS")] SmsCertificateIssueInstructions = CertificateIssueInstructionsSms,
        [Code("OR_EIK2S")] SmsEarlyIssueKey2 = EarlyIssueKey2Sms,
        [Code("OR_OIIS")] SmsOnlineIssuanceInstructions = OnlineIssuanceInstructionsSms,
        [Code("OR_OTPSS")] SmsOrderOtp = OrderOtpSms,
        [Code("VAL_ADD_PRO")] ValidateAddressProof = 113,
        [Code("VAL_DAC")] ValidateDactiloscopic = 114,
        [Code("VAL_FAC")] ValidateFacial = 115,
        [Code("VAL_NOT_MAT")] ValidateNotMatch = 116,
        [Code("VAL_REG")] ValidateRegistration = 117,
        [Code("OR_VCIMS")] VideoConferenceInvite = OrderVideoConferenceInviteEmail,
        [Code("OR_VICP")] VideoIdChargeRequest = OrderVideoIdentificationCompleted,
        [Code("OR_VICP")] VideoIdentificationCompleted = OrderVideoIdentificationCompleted,
        [Code("OR_VIMSE")] VideoIdentificationEmail = OrderVideoIdentificationEmail,
        [Code("OR_VIST")] VideoIdentificationSession = OrderVideoIdentificationStarted,
        [Code("OR_ERLL")] NorletraPSEnroll = NorletraPSBioEnroll,
        [Code("OR_VRFY")] NorletraPSVerify = NorletraPSBioVerify,
    }
}
