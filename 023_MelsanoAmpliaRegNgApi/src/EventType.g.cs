namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    ///   Describes all possible event types
    /// </summary>
    public enum EventTypes
    {
        /// <summary>
        ///   Subscription created
        ///   <para>
        ///     Code: SUB_C
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("SUB_C")]
        SubscriptionCreated = 0,
        /// <summary>
        ///   Subscription updated
        ///   <para>
        ///     Code: SUB_U
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("SUB_U")]
        SubscriptionUpdated = 1,
        /// <summary>
        ///   Subscription deleted
        ///   <para>
        ///     Code: SUB_D
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("SUB_D")]
        SubscriptionDeleted = 2,
        /// <summary>
        ///   Application key created
        ///   <para>
        ///     Code: APK_C
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("APK_C")]
        ApplicationKeyCreated = 3,
        /// <summary>
        ///   Application key deleted
        ///   <para>
        ///     Code: APK_D
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("APK_D")]
        ApplicationKeyDeleted = 4,
        /// <summary>
        ///   Application created
        ///   <para>
        ///     Code: APP_C
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("APP_C")]
        ApplicationCreated = 5,
        /// <summary>
        ///   Application deleted
        ///   <para>
        ///     Code: APP_D
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("APP_D")]
        ApplicationDeleted = 6,
        /// <summary>
        ///   Subscription access updated
        ///   <para>
        ///     Code: SUA_U
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("SUA_U")]
        SubscriptionAccessUpdated = 7,
        /// <summary>
        ///   User registered
        ///   <para>
        ///     Code: USR_R
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("USR_R")]
        UserRegistered = 8,
        /// <summary>
        ///   Invite created
        ///   <para>
        ///     Code: INV_C
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("INV_C")]
        InviteCreated = 9,
        /// <summary>
        ///   Invite updated
        ///   <para>
        ///     Code: INV_U
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("INV_U")]
        InviteUpdated = 10,
        /// <summary>
        ///   Invite deleted
        ///   <para>
        ///     Code: INV_D
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("INV_D")]
        InviteDeleted = 11,
        /// <summary>
        ///   Invite fulfilled
        ///   <para>
        ///     Code: INV_F
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("INV_F")]
        InviteFulfilled = 12,
        /// <summary>
        ///   User locked
        ///   <para>
        ///     Code: USR_LCK
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("USR_LCK")]
        UserLocked = 13,
        /// <summary>
        ///   Application locked
        ///   <para>
        ///     Code: APP_LCK
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("APP_LCK")]
        ApplicationLocked = 14,
        /// <summary>
        ///   User unlocked
        ///   <para>
        ///     Code: USR_UNL
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("USR_UNL")]
        UserUnlocked = 15,
        /// <summary>
        ///   Application unlocked
        ///   <para>
        ///     Code: APP_UNL
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("APP_UNL")]
        ApplicationUnlocked = 16,
        /// <summary>
        ///   Subscription access created
        ///   <para>
        ///     Code: SUA_C
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("SUA_C")]
        SubscriptionAccessCreated = 17,
        /// <summary>
        ///   User updated
        ///   <para>
        ///     Code: USR_U
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("USR_U")]
        UserUpdated = 18,
        /// <summary>
        ///   OrderCreated
        ///   <para>
        ///     Code: OR_C
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_C")]
        OrderCreated = 19,
        /// <summary>
        ///   Order Created Pre-Approved
        ///   <para>
        ///     Code: OR_CPA
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_CPA")]
        OrderCreatedPreApproved = 20,
        /// <summary>
        ///   OrderDeclined
        ///   <para>
        ///     Code: OR_D
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_D")]
        OrderDeclined = 21,
        /// <summary>
        ///   OrderApproved
        ///   <para>
        ///     Code: OR_A
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_A")]
        OrderApproved = 22,
        /// <summary>
        ///   OrderPending
        ///   <para>
        ///     Code: OR_P
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_P")]
        OrderPending = 23,
        /// <summary>
        ///   Forced pendency
        ///   <para>
        ///     Code: OR_FPEN
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_FPEN")]
        OrderForcedPendency = 24,
        /// <summary>
        ///   OrderRevoked
        ///   <para>
        ///     Code: OR_R
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_R")]
        OrderRevoked = 25,
        /// <summary>
        ///   OrderUnlocked
        ///   <para>
        ///     Code: OR_U
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_U")]
        OrderUnlocked = 26,
        /// <summary>
        ///   OrderHolderIssuesCertificate
        ///   <para>
        ///     Code: OR_HIC
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_HIC")]
        OrderHolderIssuesCertificate = 27,
        /// <summary>
        ///   Order Holder Issues Certificate Email Scheduled
        ///   <para>
        ///     Code: OR_HICMC
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_HICMC")]
        OrderHolderIssuesCertificateEmailScheduled = 28,
        /// <summary>
        ///   Order Holder Issues Certificate Email Sent
        ///   <para>
        ///     Code: OR_HICMS
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_HICMS")]
        OrderHolderIssuesCertificateEmailSent = 29,
        /// <summary>
        ///   OrderMaxAttemptLock
        ///   <para>
        ///     Code: OR_MAL
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_MAL")]
        OrderMaxAttemptLock = 30,
        /// <summary>
        ///   Order validation submitted
        ///   <para>
        ///     Code: OR_VS
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_VS")]
        OrderValidationSubmitted = 31,
        /// <summary>
        ///   OrderHolderEnteredTheCorrectKeys
        ///   <para>
        ///     Code: OR_HECK
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_HECK")]
        OrderHolderEnteredTheCorrectKeys = 32,
        /// <summary>
        ///   OrderHolderMissedOneIssueKey
        ///   <para>
        ///     Code: OR_HFOIK
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_HFOIK")]
        OrderHolderMissedOneIssueKey = 33,
        /// <summary>
        ///   OrderStartValidation
        ///   <para>
        ///     Code: OR_SVAL
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_SVAL")]
        OrderStartValidation = 34,
        /// <summary>
        ///   OrderStartConfirmation
        ///   <para>
        ///     Code: OR_SCON
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_SCON")]
        OrderStartConfirmation = 35,
        /// <summary>
        ///   Obsolete event code: The unlinking action was replaced by specialized unlinking events for validation phase and for confirmation phase
        ///   <para>
        ///     Code: OR_UNLK
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_UNLK")]
        [System.Obsolete("Use EventTypes.OrderConfirmationUnlinked or EventTypes.OrderValidationUnlinked instead")]
        OrderUnlinked = 36,
        /// <summary>
        ///   Order Validation Unlinked
        ///   <para>
        ///     Code: OR_VUNLK
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_VUNLK")]
        OrderValidationUnlinked = 37,
        /// <summary>
        ///   Order registration authority transferred for validation
        ///   <para>
        ///     Code: OR_RATRV
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_RATRV")]
        OrderRegistrationAuthorityTransferredForValidation = 38,
        /// <summary>
        ///   Order registration authority restored
        ///   <para>
        ///     Code: OR_RARES
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_RARES")]
        OrderRegistrationAuthorityRestored = 39,
        /// <summary>
        ///   Order Confirmation Unlinked
        ///   <para>
        ///     Code: OR_CUNLK
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_CUNLK")]
        OrderConfirmationUnlinked = 40,
        /// <summary>
        ///   OrderCommentaryUpdated
        ///   <para>
        ///     Code: OR_CUPD
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_CUPD")]
        OrderCommentaryUpdated = 41,
        /// <summary>
        ///   OrderUpdatedHolderInformation
        ///   <para>
        ///     Code: OR_HIUPD
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_HIUPD")]
        OrderUpdatedHolderInformation = 42,
        /// <summary>
        ///   OrderIssuerUpdatedHolderInformation
        ///   <para>
        ///     Code: OR_ISSUI
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_ISSUI")]
        OrderIssuerUpdatedHolderInformation = 43,
        /// <summary>
        ///   OrderIssuerUpdatedHolderDocuments
        ///   <para>
        ///     Code: OR_ISSUD
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_ISSUD")]
        OrderIssuerUpdatedHolderDocuments = 44,
        /// <summary>
        ///   OrderUpdatedHolderDocuments
        ///   <para>
        ///     Code: OR_HDUPD
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_HDUPD")]
        OrderUpdatedHolderDocuments = 45,
        /// <summary>
        ///   OrderUpdatedHolderPhoto
        ///   <para>
        ///     Code: OR_HPUPD
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_HPUPD")]
        OrderUpdatedHolderPhoto = 46,
        /// <summary>
        ///   OrderAgreementAccepted
        ///   <para>
        ///     Code: OR_AGACC
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_AGACC")]
        OrderAgreementAccepted = 47,
        /// <summary>
        ///   OrderPendingSolved
        ///   <para>
        ///     Code: OR_PSLVD
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_PSLVD")]
        OrderPendingSolved = 48,
        /// <summary>
        ///   OrderCsrDeleted
        ///   <para>
        ///     Code: OR_CSRDE
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_CSRDE")]
        OrderCsrDeleted = 49,
        /// <summary>
        ///   OrderHolderFilledWithCsrInfo
        ///   <para>
        ///     Code: OR_CSRFI
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_CSRFI")]
        OrderHolderFilledWithCsrInfo = 50,
        /// <summary>
        ///   OrderCsrUploaded
        ///   <para>
        ///     Code: OR_CSRUP
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_CSRUP")]
        OrderCsrUploaded = 51,
        /// <summary>
        ///   Certificate issue instructions notification scheduled
        ///   <para>
        ///     Code: OR_SCII
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_SCII")]
        CertificateIssueInstructionsNotificationScheduled = 52,
        /// <summary>
        ///   Certificate issue instructions email sent
        ///   <para>
        ///     Code: OR_SCIIM
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_SCIIM")]
        CertificateIssueInstructionsEmailSent = 53,
        /// <summary>
        ///   Certificate issue instructions SMS sent
        ///   <para>
        ///     Code: OR_SCIIS
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_SCIIS")]
        CertificateIssueInstructionsSmsSent = 54,
        /// <summary>
        ///   Early issue key 2 notification scheduled
        ///   <para>
        ///     Code: OR_SEIK2
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_SEIK2")]
        EarlyIssueKey2NotificationScheduled = 55,
        /// <summary>
        ///   Early issue key 2 email sent
        ///   <para>
        ///     Code: OR_EIK2
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_EIK2")]
        EarlyIssueKey2EmailSent = 56,
        /// <summary>
        ///   Early issue key 2 sms sent
        ///   <para>
        ///     Code: OR_EIK2S
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_EIK2S")]
        EarlyIssueKey2SmsSent = 57,
        /// <summary>
        ///   Order issue key 2 reset
        ///   <para>
        ///     Code: OR_RIK2
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_RIK2")]
        OrderIssueKey2Reset = 58,
        /// <summary>
        ///   Agent certificate issue instructions notification scheduled
        ///   <para>
        ///     Code: OR_SACI
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_SACI")]
        AgentCertificateIssueInstructionsNotificationScheduled = 59,
        /// <summary>
        ///   Agent certificate issue instructions email sent
        ///   <para>
        ///     Code: OR_SACIM
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_SACIM")]
        AgentCertificateIssueInstructionsEmailSent = 60,
        /// <summary>
        ///   Agent certificate issue instructions SMS sent
        ///   <para>
        ///     Code: OR_SACIS
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_SACIS")]
        AgentCertificateIssueInstructionsSmsSent = 61,
        /// <summary>
        ///   Fetched Order Issue Key One
        ///   <para>
        ///     Code: OR_FIK1
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_FIK1")]
        FetchedOrderIssueKeyOne = 62,
        /// <summary>
        ///   CustomerAccountEdit
        ///   <para>
        ///     Code: OR_CAED
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_CAED")]
        CustomerAccountEdit = 63,
        /// <summary>
        ///   Order Face validation
        ///   <para>
        ///     Code: OR_FCVLD
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_FCVLD")]
        OrderFaceValidation = 64,
        /// <summary>
        ///   Order Facial Qr Code validation
        ///   <para>
        ///     Code: OR_FCQVD
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_FCQVD")]
        OrderFacialQRCodeValidation = 65,
        /// <summary>
        ///   Obsolete event code: Currently there isn't an actual user acceptance in videoconferences
        ///   <para>
        ///     Code: OR_VCUA
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_VCUA")]
        [System.Obsolete("Currently there isn't an actual user acceptance in videoconferences")]
        OrderVideoConferenceUserAccepted = 66,
        /// <summary>
        ///   Order Video conference invite email scheduled
        ///   <para>
        ///     Code: OR_VCIMC
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_VCIMC")]
        OrderVideoConferenceInviteEmailScheduled = 67,
        /// <summary>
        ///   Order Video conference invite email sent
        ///   <para>
        ///     Code: OR_VCIMS
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_VCIMS")]
        OrderVideoConferenceInviteEmailSent = 68,
        /// <summary>
        ///   Order Video conference started
        ///   <para>
        ///     Code: OR_VCST
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_VCST")]
        OrderVideoConferenceStarted = 69,
        /// <summary>
        ///   OrderDocumentsReused
        ///   <para>
        ///     Code: OR_DCRE
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_DCRE")]
        OrderDocumentsReused = 70,
        /// <summary>
        ///   OrderNorletraPsBio tcn canceled
        ///   <para>
        ///     Code: OR_TCNC
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_TCNC")]
        OrderNorletraPSBioTcnCanceled = 71,
        /// <summary>
        ///   OrderNorletraPsBio expirated and reset
        ///   <para>
        ///     Code: OR_BEXR
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_BEXR")]
        OrderNorletraPSBioExpiredAndReset = 72,
        /// <summary>
        ///   OrderNorletraPsBio enroll
        ///   <para>
        ///     Code: OR_ERLL
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_ERLL")]
        OrderNorletraPSBioEnroll = 73,
        /// <summary>
        ///   OrderNorletraPsBio verify
        ///   <para>
        ///     Code: OR_VRFY
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_VRFY")]
        OrderNorletraPSBioVerify = 74,
        /// <summary>
        ///   OrderNotSuspected
        ///   <para>
        ///     Code: OR_NOTS
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_NOTS")]
        OrderNotSuspected = 75,
        /// <summary>
        ///   OrderSuspected
        ///   <para>
        ///     Code: OR_SUS
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_SUS")]
        OrderSuspected = 76,
        /// <summary>
        ///   OrderUnsuspected
        ///   <para>
        ///     Code: OR_UNSUS
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_UNSUS")]
        OrderUnsuspected = 77,
        /// <summary>
        ///   OrderAutomaticSafUnsuspected
        ///   <para>
        ///     Code: OR_ASUNS
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_ASUNS")]
        OrderAutomaticSafUnsuspected = 78,
        /// <summary>
        ///   OrderSafQuery
        ///   <para>
        ///     Code: OR_SAFQ
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_SAFQ")]
        OrderSafQuery = 79,
        /// <summary>
        ///   OrderSafTop
        ///   <para>
        ///     Code: OR_SAFT
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_SAFT")]
        OrderSafTop = 80,
        /// <summary>
        ///   OrderSafData
        ///   <para>
        ///     Code: OR_SAFD
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_SAFD")]
        OrderSafData = 81,
        /// <summary>
        ///   OrderPepQuery
        ///   <para>
        ///     Code: OR_PEPQ
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_PEPQ")]
        OrderPepQuery = 82,
        /// <summary>
        ///   OrderRfbQueryApproved
        ///   <para>
        ///     Code: OR_RFBA
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_RFBA")]
        OrderRfbQueryApproved = 83,
        /// <summary>
        ///   Order biometric transaction status updated
        ///   <para>
        ///     Code: OR_BIOSU
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_BIOSU")]
        OrderBiometricTransactionStatusUpdated = 84,
        /// <summary>
        ///   Order biometric transaction status duplicated
        ///   <para>
        ///     Code: OR_BIOSD
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_BIOSD")]
        OrderBiometricTransactionStatusDuplicated = 85,
        /// <summary>
        ///   OrderCancelled
        ///   <para>
        ///     Code: OR_CNCLD
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_CNCLD")]
        OrderCanceled = 86,
        /// <summary>
        ///   OrderPrePrepareAgentCertificateIssuanceRequested
        ///   <para>
        ///     Code: OR_PACER
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_PACER")]
        OrderPrePrepareAgentCertificateIssuanceRequested = 87,
        /// <summary>
        ///   OrderHolderFileAdded
        ///   <para>
        ///     Code: OR_HFADD
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_HFADD")]
        OrderHolderFileAdded = 88,
        /// <summary>
        ///   Order document validation completed
        ///   <para>
        ///     Code: OR_DVC
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_DVC")]
        OrderDocumentValidationCompleted = 89,
        /// <summary>
        ///   Order document validation failed
        ///   <para>
        ///     Code: OR_DVF
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_DVF")]
        OrderDocumentValidationFailed = 90,
        /// <summary>
        ///   Order document manual validation requested
        ///   <para>
        ///     Code: OR_MVR
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_MVR")]
        OrderDocumentManualValidationRequested = 91,
        /// <summary>
        ///   Order video identification started
        ///   <para>
        ///     Code: OR_VISTA
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_VISTA")]
        OrderVideoIdentificationStarted = 92,
        /// <summary>
        ///   Order video identification completed
        ///   <para>
        ///     Code: OR_VICO
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_VICO")]
        OrderVideoIdentificationCompleted = 93,
        /// <summary>
        ///   Validation of the order video identification has started
        ///   <para>
        ///     Code: OR_VIVST
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_VIVST")]
        OrderVideoIdentificationValidationStarted = 94,
        /// <summary>
        ///   Order video identification approved
        ///   <para>
        ///     Code: OR_VIAPP
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_VIAPP")]
        OrderVideoIdentificationApproved = 95,
        /// <summary>
        ///   Order video identification declined
        ///   <para>
        ///     Code: OR_VIDEC
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_VIDEC")]
        OrderVideoIdentificationDeclined = 96,
        /// <summary>
        ///   Order video identification email scheduled
        ///   <para>
        ///     Code: OR_VIMSC
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_VIMSC")]
        OrderVideoIdentificationEmailScheduled = 97,
        /// <summary>
        ///   Order video identification email sent
        ///   <para>
        ///     Code: OR_VIMSE
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_VIMSE")]
        OrderVideoIdentificationEmailSent = 98,
        /// <summary>
        ///   Issuer accepted video identification terms
        ///   <para>
        ///     Code: OR_IAVIT
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_IAVIT")]
        OrderIssuerAcceptedVideoIdentificationTerms = 99,
        /// <summary>
        ///   Order pendency email scheduled
        ///   <para>
        ///     Code: OR_PEMSC
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_PEMSC")]
        OrderPendencyEmailScheduled = 100,
        /// <summary>
        ///   Order pendency email sent
        ///   <para>
        ///     Code: OR_PEMSE
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_PEMSE")]
        OrderPendencyEmailSent = 101,
        /// <summary>
        ///   Order approved email scheduled
        ///   <para>
        ///     Code: OR_AEMSC
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_AEMSC")]
        OrderApprovedEmailScheduled = 102,
        /// <summary>
        ///   Order approved email sent
        ///   <para>
        ///     Code: OR_AEMSE
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_AEMSE")]
        OrderApprovedEmailSent = 103,
        /// <summary>
        ///   Order revoke certificate email scheduled
        ///   <para>
        ///     Code: OR_RCMSC
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_RCMSC")]
        OrderRevokeCertificateEmailScheduled = 104,
        /// <summary>
        ///   Order revoke certificate email sent
        ///   <para>
        ///     Code: OR_RCMSE
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_RCMSE")]
        OrderRevokeCertificateEmailSent = 105,
        /// <summary>
        ///   Order certificate renewal alert email sent
        ///   <para>
        ///     Code: OR_CRAES
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_CRAES")]
        OrderCertificateRenewalAlertEmailSent = 106,
        /// <summary>
        ///   Order otp sms sent
        ///   <para>
        ///     Code: OR_OTPSS
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_OTPSS")]
        OrderOtpSmsSent = 107,
        /// <summary>
        ///   Order otp email sent
        ///   <para>
        ///     Code: OR_OTPES
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_OTPES")]
        OrderOtpEmailSent = 108,
        /// <summary>
        ///   Order otp succeeded
        ///   <para>
        ///     Code: OR_OTPS
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_OTPS")]
        OrderOtpSucceeded = 109,
        /// <summary>
        ///   Order otp failed
        ///   <para>
        ///     Code: OR_OTPF
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_OTPF")]
        OrderOtpFailed = 110,
        /// <summary>
        ///   OrderWaitingResourcesChecked
        ///   <para>
        ///     Code: OR_WRCK
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_WRCK")]
        OrderWaitingResourcesChecked = 111,
        /// <summary>
        ///   Order datavalid basic validation
        ///   <para>
        ///     Code: OR_BSVLD
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_BSVLD")]
        OrderDatavalidBasicValidation = 112,
        /// <summary>
        ///   Order Datavalid Check Validation
        ///   <para>
        ///     Code: OR_DVCV
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_DVCV")]
        OrderDataValidCheckValidation = 113,
        /// <summary>
        ///   OrderNorletraPsBio cpf exists with source
        ///   <para>
        ///     Code: OR_CEWS
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_CEWS")]
        OrderNorletraPSBioCpfExistsWithSource = 114,
        /// <summary>
        ///   OrderMarkedAsAlert
        ///   <para>
        ///     Code: OR_MALT
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_MALT")]
        OrderMarkedAsAlert = 115,
        /// <summary>
        ///   OrderUnmarkedAsAlert
        ///   <para>
        ///     Code: OR_UALT
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_UALT")]
        OrderUnmarkedAsAlert = 116,
        /// <summary>
        ///   OrderAcertpixDocumentoscopiaScoreCalled
        ///   <para>
        ///     Code: OR_ADSC
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_ADSC")]
        OrderAcertpixDocumentoscopiaScoreCalled = 117,
        /// <summary>
        ///   OrderAcertpixDocumentoscopiaLiteCalled
        ///   <para>
        ///     Code: OR_ADLC
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_ADLC")]
        OrderAcertpixDocumentoscopiaLiteCalled = 118,
        /// <summary>
        ///   OrderAcertpixDocumentoscopiaProCalled
        ///   <para>
        ///     Code: OR_ADPC
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_ADPC")]
        OrderAcertpixDocumentoscopiaProCalled = 119,
        /// <summary>
        ///   OrderRedoSafRequested
        ///   <para>
        ///     Code: OR_RSAF
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_RSAF")]
        OrderRedoSafRequested = 120,
        /// <summary>
        ///   OrderDocumentValidationRequested
        ///   <para>
        ///     Code: OR_DVREQ
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_DVREQ")]
        OrderDocumentValidationRequested = 121,
        /// <summary>
        ///   OrderDocumentValidationReset
        ///   <para>
        ///     Code: OR_DVRES
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_DVRES")]
        OrderDocumentValidationReset = 122,
        /// <summary>
        ///   Online issuance instructions notification scheduled
        ///   <para>
        ///     Code: OR_OII
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_OII")]
        OnlineIssuanceInstructionsNotificationScheduled = 123,
        /// <summary>
        ///   Online issuance instructions email sent
        ///   <para>
        ///     Code: OR_OIIM
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_OIIM")]
        OnlineIssuanceInstructionsEmailSent = 124,
        /// <summary>
        ///   Online issuance instructions sms sent
        ///   <para>
        ///     Code: OR_OIIS
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_OIIS")]
        OnlineIssuanceInstructionsSmsSent = 125,
        /// <summary>
        ///   Online issuance holder certificate validated
        ///   <para>
        ///     Code: OR_OIHV
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_OIHV")]
        OnlineIssuanceHolderCertificateValidated = 126,
        /// <summary>
        ///   Online issuance holder certificate rejected
        ///   <para>
        ///     Code: OR_OIHR
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_OIHR")]
        OnlineIssuanceHolderCertificateRejected = 127,
        /// <summary>
        ///   Online issuance order issued
        ///   <para>
        ///     Code: OR_OIOI
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_OIOI")]
        OnlineIssuanceOrderIssued = 128,
        /// <summary>
        ///   Order holder email verified
        ///   <para>
        ///     Code: OR_HOEV
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_HOEV")]
        OrderHolderEmailVerified = 129,
        /// <summary>
        ///   Order holder email validation scheduled
        ///   <para>
        ///     Code: OR_HOEVS
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_HOEVS")]
        OrderHolderEmailValidationScheduled = 130,
        /// <summary>
        ///   Order holder email validation email sent
        ///   <para>
        ///     Code: OR_HEVSE
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_HEVSE")]
        OrderHolderEmailValidationSent = 131,
        /// <summary>
        ///   Order holder photo captured in pre-validation
        ///   <para>
        ///     Code: OR_HPCPA
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_HPCPA")]
        OrderHolderPhotoCapturedInPreValidation = 132,
        /// <summary>
        ///   Order pre-validation completed
        ///   <para>
        ///     Code: OR_PATCO
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_PATCO")]
        OrderPreValidationCompleted = 133,
        /// <summary>
        ///   Order pre-validation completed alert scheduled
        ///   <para>
        ///     Code: OR_PCASC
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_PCASC")]
        OrderPreValidationCompletedAlertScheduled = 134,
        /// <summary>
        ///   Order pre-validation completed alert sent
        ///   <para>
        ///     Code: OR_PCASE
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_PCASE")]
        OrderPreValidationCompletedAlertSent = 135,
        /// <summary>
        ///   Order holder liveness started in pre-validation
        ///   <para>
        ///     Code: OR_HLSPA
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_HLSPA")]
        OrderHolderLivenessStartedInPreValidation = 136,
        /// <summary>
        ///   Order holder liveness completed in pre-validation
        ///   <para>
        ///     Code: OR_HLCPA
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_HLCPA")]
        OrderHolderLivenessCompletedInPreValidation = 137,
        /// <summary>
        ///   Order pre-validation biometrics reset
        ///   <para>
        ///     Code: OR_PABRE
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_PABRE")]
        OrderPreValidationBiometricsReset = 138,
        /// <summary>
        ///   Order pre-validation biometrics submission failed
        ///   <para>
        ///     Code: OR_PABSF
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_PABSF")]
        OrderPreValidationBiometricsSubmissionFailed = 139,
        /// <summary>
        ///   Obsolete event code: The pre-validation no longer performs an id capture session
        ///   <para>
        ///     Code: OR_HDSPA
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_HDSPA")]
        [System.Obsolete("The pre-validation no longer performs an id capture session")]
        OrderHolderDocumentStartedInPreValidation = 140,
        /// <summary>
        ///   Order holder document matched in pre-validation
        ///   <para>
        ///     Code: OR_HDCPA
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_HDCPA")]
        OrderHolderDocumentMatchedInPreValidation = 141,
        /// <summary>
        ///   Order holder document captured in pre-validation
        ///   <para>
        ///     Code: OR_HDCAP
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_HDCAP")]
        OrderHolderDocumentCapturedInPreValidation = 142,
        /// <summary>
        ///   Order video conference face authentication completed
        ///   <para>
        ///     Code: OR_VCFAC
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_VCFAC")]
        OrderVideoConferenceFaceAuthenticationCompleted = 143,
        /// <summary>
        ///   Order video conference face authentication attempts released
        ///   <para>
        ///     Code: OR_VCFAR
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_VCFAR")]
        OrderVideoConferenceFaceAuthenticationAttemptsReleased = 144,
        /// <summary>
        ///   Order issue type changed
        ///   <para>
        ///     Code: OR_ITCH
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_ITCH")]
        OrderIssueTypeChanged = 145,
        /// <summary>
        ///   Order holder reusable document matched in pre-validation
        ///   <para>
        ///     Code: OR_HDRMA
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_HDRMA")]
        OrderHolderReusableDocumentMatchedInPreValidation = 146,
        /// <summary>
        ///   Order holder document reused in pre-validation
        ///   <para>
        ///     Code: OR_HDREU
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_HDREU")]
        OrderHolderDocumentReusedInPreValidation = 147,
        /// <summary>
        ///   Order pre-validation redo requested
        ///   <para>
        ///     Code: OR_PARRQ
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_PARRQ")]
        OrderPreValidationRedoRequested = 148,
        /// <summary>
        ///   Order pre-validation redo requested email scheduled
        ///   <para>
        ///     Code: OR_PARSC
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_PARSC")]
        OrderPreValidationRedoRequestedEmailScheduled = 149,
        /// <summary>
        ///   Order pre-validation redo requested email sent
        ///   <para>
        ///     Code: OR_PARSE
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_PARSE")]
        OrderPreValidationRedoRequestedEmailSent = 150,
        /// <summary>
        ///   Order pre-validation attempts released email scheduled
        ///   <para>
        ///     Code: OR_PATSC
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_PATSC")]
        OrderPreValidationAttemptsReleasedEmailScheduled = 151,
        /// <summary>
        ///   Order pre-validation attempts released email sent
        ///   <para>
        ///     Code: OR_PATSE
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("OR_PATSE")]
        OrderPreValidationAttemptsReleasedEmailSent = 152,
        /// <summary>
        ///   Certification authority created
        ///   <para>
        ///     Code: CA_C
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("CA_C")]
        CertificationAuthorityCreated = 153,
        /// <summary>
        ///   Certification authority updated
        ///   <para>
        ///     Code: CA_U
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("CA_U")]
        CertificationAuthorityUpdated = 154,
        /// <summary>
        ///   Certification authority enabled
        ///   <para>
        ///     Code: CA_E
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("CA_E")]
        CertificationAuthorityEnabled = 155,
        /// <summary>
        ///   Certification authority disabled
        ///   <para>
        ///     Code: CA_D
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("CA_D")]
        CertificationAuthorityDisabled = 156,
        /// <summary>
        ///   Certification authority suspended
        ///   <para>
        ///     Code: CA_S
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("CA_S")]
        CertificationAuthoritySuspended = 157,
        /// <summary>
        ///   Certification authority accreditation apppoved
        ///   <para>
        ///     Code: CA_AP
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("CA_AP")]
        CertificationAuthorityAccreditationApproved = 158,
        /// <summary>
        ///   Certification authority accreditation canceled
        ///   <para>
        ///     Code: CA_AC
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("CA_AC")]
        CertificationAuthorityAccreditationCanceled = 159,
        /// <summary>
        ///   Registration agent created
        ///   <para>
        ///     Code: REA_C
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("REA_C")]
        RegistrationAgentCreated = 160,
        /// <summary>
        ///   Registration agent approved
        ///   <para>
        ///     Code: REA_APP
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("REA_APP")]
        RegistrationAgentApproved = 161,
        /// <summary>
        ///   Registration agent canceled
        ///   <para>
        ///     Code: REA_CAN
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("REA_CAN")]
        RegistrationAgentCanceled = 162,
        /// <summary>
        ///   Registration agent enabled
        ///   <para>
        ///     Code: REA_E
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("REA_E")]
        RegistrationAgentEnabled = 163,
        /// <summary>
        ///   Registration agent disabled
        ///   <para>
        ///     Code: REA_D
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("REA_D")]
        RegistrationAgentDisabled = 164,
        /// <summary>
        ///   Registration agent suspended
        ///   <para>
        ///     Code: REA_S
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("REA_S")]
        RegistrationAgentSuspended = 165,
        /// <summary>
        ///   Registration agent regulation approved
        ///   <para>
        ///     Code: REA_RAPP
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("REA_RAPP")]
        RegistrationAgentRegulationApproved = 166,
        /// <summary>
        ///   Registration agent updated
        ///   <para>
        ///     Code: REA_U
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("REA_U")]
        RegistrationAgentUpdated = 167,
        /// <summary>
        ///   Registration agent biometrics authorized
        ///   <para>
        ///     Code: REA_BA
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("REA_BA")]
        RegistrationAgentBiometricsAuthorized = 168,
        /// <summary>
        ///   Registration agent biometrics authorization failed
        ///   <para>
        ///     Code: REA_BAF
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("REA_BAF")]
        RegistrationAgentBiometricsAuthorizationFailed = 169,
        /// <summary>
        ///   Obsolete event code: Use RegistrationAgentBiometricsEnrollmentRequested and/or RegistrationAgentBiometricsEnrollmentApproved instead
        ///   <para>
        ///     Code: REA_BEN
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("REA_BEN")]
        [System.Obsolete("Use EventTypes.RegistrationAgentBiometricsEnrollmentRequested or EventTypes.RegistrationAgentBiometricsEnrollmentApproved instead")]
        RegistrationAgentBiometricsEnrolled = 170,
        /// <summary>
        ///   Registration agent biometrics enrollment requested
        ///   <para>
        ///     Code: REA_BER
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("REA_BER")]
        RegistrationAgentBiometricsEnrollmentRequested = 171,
        /// <summary>
        ///   Registration agent biometrics enrollment approved
        ///   <para>
        ///     Code: REA_BEA
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("REA_BEA")]
        RegistrationAgentBiometricsEnrollmentApproved = 172,
        /// <summary>
        ///   Registration agent biometrics enrollment deleted
        ///   <para>
        ///     Code: REA_BED
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("REA_BED")]
        RegistrationAgentBiometricsEnrollmentDeleted = 173,
        /// <summary>
        ///   Registration agent certificate updated
        ///   <para>
        ///     Code: REA_CERU
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("REA_CERU")]
        RegistrationAgentCertificateUpdated = 174,
        /// <summary>
        ///   Registration agent certificate approved
        ///   <para>
        ///     Code: REA_CERA
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("REA_CERA")]
        RegistrationAgentCertificateApproved = 175,
        /// <summary>
        ///   Registration agent certificate deleted
        ///   <para>
        ///     Code: REA_CERD
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("REA_CERD")]
        RegistrationAgentCertificateDeleted = 176,
        /// <summary>
        ///   Registration agent certificate authorized
        ///   <para>
        ///     Code: REA_CERS
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("REA_CERS")]
        RegistrationAgentCertificateAuthorized = 177,
        /// <summary>
        ///   Registration agent certificate failed challenge
        ///   <para>
        ///     Code: REA_CERF
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("REA_CERF")]
        RegistrationAgentCertificateFailedChallenge = 178,
        /// <summary>
        ///   Registration authority created
        ///   <para>
        ///     Code: RA_C
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("RA_C")]
        RegistrationAuthorityCreated = 179,
        /// <summary>
        ///   Registration authority updated
        ///   <para>
        ///     Code: RA_U
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("RA_U")]
        RegistrationAuthorityUpdated = 180,
        /// <summary>
        ///   Registration authority enabled
        ///   <para>
        ///     Code: RA_E
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("RA_E")]
        RegistrationAuthorityEnabled = 181,
        /// <summary>
        ///   Registration authority disabled
        ///   <para>
        ///     Code: RA_D
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("RA_D")]
        RegistrationAuthorityDisabled = 182,
        /// <summary>
        ///   Registration authority suspended
        ///   <para>
        ///     Code: RA_S
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("RA_S")]
        RegistrationAuthoritySuspended = 183,
        /// <summary>
        ///   Registration authority accreditation apppoved
        ///   <para>
        ///     Code: RA_AP
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("RA_AP")]
        RegistrationAuthorityAccreditationApproved = 184,
        /// <summary>
        ///   Registration authority accreditation canceled
        ///   <para>
        ///     Code: RA_AC
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("RA_AC")]
        RegistrationAuthorityAccreditationCanceled = 185,
        /// <summary>
        ///   Device audit enabled
        ///   <para>
        ///     Code: RA_AUDE
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("RA_AUDE")]
        DeviceAuditEnabled = 186,
        /// <summary>
        ///   Device audit disabled
        ///   <para>
        ///     Code: RA_AUDD
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("RA_AUDD")]
        DeviceAuditDisabled = 187,
        /// <summary>
        ///   ServicePlace created
        ///   <para>
        ///     Code: SP_C
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("SP_C")]
        ServicePlaceCreated = 188,
        /// <summary>
        ///   ServicePlace updated
        ///   <para>
        ///     Code: SP_U
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("SP_U")]
        ServicePlaceUpdated = 189,
        /// <summary>
        ///   ServicePlace enabled
        ///   <para>
        ///     Code: SP_E
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("SP_E")]
        ServicePlaceEnabled = 190,
        /// <summary>
        ///   ServicePlace disabled
        ///   <para>
        ///     Code: SP_D
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("SP_D")]
        ServicePlaceDisabled = 191,
        /// <summary>
        ///   ServicePlace suspended
        ///   <para>
        ///     Code: SP_S
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("SP_S")]
        ServicePlaceSuspended = 192,
        /// <summary>
        ///   ServicePlace accreditation approved
        ///   <para>
        ///     Code: SP_AP
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("SP_AP")]
        ServicePlaceAccreditationApproved = 193,
        /// <summary>
        ///   ServicePlace accreditation canceled
        ///   <para>
        ///     Code: SP_AC
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("SP_AC")]
        ServicePlaceAccreditationCanceled = 194,
        /// <summary>
        ///   Device created
        ///   <para>
        ///     Code: DEV_C
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("DEV_C")]
        DeviceCreated = 195,
        /// <summary>
        ///   Device enabled
        ///   <para>
        ///     Code: DEV_E
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("DEV_E")]
        DeviceEnabled = 196,
        /// <summary>
        ///   Device disabled
        ///   <para>
        ///     Code: DEV_D
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("DEV_D")]
        DeviceDisabled = 197,
        /// <summary>
        ///   Device suspended
        ///   <para>
        ///     Code: DEV_S
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("DEV_S")]
        DeviceSuspended = 198,
        /// <summary>
        ///   Device canceled
        ///   <para>
        ///     Code: DEV_CAN
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("DEV_CAN")]
        DeviceCanceled = 199,
        /// <summary>
        ///   Device approved
        ///   <para>
        ///     Code: DEV_A
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("DEV_A")]
        DeviceApproved = 200,
        /// <summary>
        ///   Device imported certificate
        ///   <para>
        ///     Code: DEV_IC
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("DEV_IC")]
        DeviceImportedCertificate = 201,
        /// <summary>
        ///   Device authenticated
        ///   <para>
        ///     Code: DEV_AUT
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("DEV_AUT")]
        DeviceAuthenticated = 202,
        /// <summary>
        ///   Device audit refreshed
        ///   <para>
        ///     Code: DEV_AUDR
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("DEV_AUDR")]
        DeviceAuditRefreshed = 203,
        /// <summary>
        ///   CertificateType created
        ///   <para>
        ///     Code: CT_C
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("CT_C")]
        CertificateTypeCreated = 204,
        /// <summary>
        ///   CertificateType updated
        ///   <para>
        ///     Code: CT_U
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("CT_U")]
        CertificateTypeUpdated = 205,
        /// <summary>
        ///   CertificateType disabled
        ///   <para>
        ///     Code: CT_D
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("CT_D")]
        CertificateTypeDisabled = 206,
        /// <summary>
        ///   CertificateType enabled
        ///   <para>
        ///     Code: CT_E
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("CT_E")]
        CertificateTypeEnabled = 207,
        /// <summary>
        ///   HolderType created
        ///   <para>
        ///     Code: HT_C
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("HT_C")]
        HolderTypeCreated = 208,
        /// <summary>
        ///   HolderType updated
        ///   <para>
        ///     Code: HT_U
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("HT_U")]
        HolderTypeUpdated = 209,
        /// <summary>
        ///   HolderType disabled
        ///   <para>
        ///     Code: HT_D
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("HT_D")]
        HolderTypeDisabled = 210,
        /// <summary>
        ///   HolderType enabled
        ///   <para>
        ///     Code: HT_E
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("HT_E")]
        HolderTypeEnabled = 211,
        /// <summary>
        ///   Customer Account enabled
        ///   <para>
        ///     Code: CAC_E
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("CAC_E")]
        CustomerAccountEnabled = 212,
        /// <summary>
        ///   Customer Account disabled
        ///   <para>
        ///     Code: CAC_D
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("CAC_D")]
        CustomerAccountDisabled = 213,
        /// <summary>
        ///   Customer Account updated
        ///   <para>
        ///     Code: CAC_U
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("CAC_U")]
        CustomerAccountUpdated = 214,
        /// <summary>
        ///   Customer Account created
        ///   <para>
        ///     Code: CAC_C
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("CAC_C")]
        CustomerAccountCreated = 215,
        /// <summary>
        ///   Serpro CNPJ Enterprise queried
        ///   <para>
        ///     Code: SER_CNPJ
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("SER_CNPJ")]
        SerproCnpjEnterpriseQueried = 216,
        /// <summary>
        ///   Liveness checked after captures
        ///   <para>
        ///     Code: LVNSCK
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("LVNSCK")]
        LivenessChecked = 217,
        /// <summary>
        ///   Liveness bypassed
        ///   <para>
        ///     Code: LVNSBP
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("LVNSBP")]
        LivenessBypassed = 218,
        /// <summary>
        ///   Liveness session started
        ///   <para>
        ///     Code: LIVSTART
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("LIVSTART")]
        LivenessStarted = 219,
        /// <summary>
        ///   Liveness session completed
        ///   <para>
        ///     Code: LIVEND
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("LIVEND")]
        LivenessCompleted = 220,
        /// <summary>
        ///   Saf occurrence updated
        ///   <para>
        ///     Code: SAFO_U
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("SAFO_U")]
        SafOccurrenceUpdated = 221,
        /// <summary>
        ///   Daily report created
        ///   <para>
        ///     Code: DRP_C
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("DRP_C")]
        DailyReportCreated = 222,
        /// <summary>
        ///   Daily report regeneration requested
        ///   <para>
        ///     Code: DRP_RR
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("DRP_RR")]
        DailyReportRegeneratedRequested = 223,
        /// <summary>
        ///   Daily report generated
        ///   <para>
        ///     Code: DRP_G
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("DRP_G")]
        DailyReportGenerated = 224,
        /// <summary>
        ///   ApplicationWebhookSecret retrieved
        ///   <para>
        ///     Code: APP_WSRT
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("APP_WSRT")]
        ApplicationWebhookSecretRetrieved = 225,
        /// <summary>
        ///   Pep imported
        ///   <para>
        ///     Code: PEP_IMP
        ///   </para>
        /// </summary>
        [DataAnnotations.Code("PEP_IMP")]
        PepImported = 226,
        // Members the site (006) uses.
        [DataAnnotations.Code("E227")] AcertpixDocumentValidationFailed = 227,
        [DataAnnotations.Code("E228")] AcertpixDocumentValidationSuccess = 228,
        [DataAnnotations.Code("E229")] AcertpixDocumentoscopiaLiteAttempt = 229,
        [DataAnnotations.Code("E230")] AcertpixDocumentoscopiaProAttempt = 230,
        [DataAnnotations.Code("E231")] ActivateHolderType = 231,
        [DataAnnotations.Code("ACT")] Activated = 232,
        [DataAnnotations.Code("ADD_REL")] AddRelationship = 233,
        [DataAnnotations.Code("APP_SCH")] AppointmentScheduled = 234,
        [DataAnnotations.Code("E235")] BoletoPaymentCreated = 235,
        [DataAnnotations.Code("E236")] CertificateAutomaticallyIssued = 236,
        [DataAnnotations.Code("E237")] CertificatePurchaseA3Started = 237,
        [DataAnnotations.Code("E238")] CertificatePurchaseStarted = 238,
        [DataAnnotations.Code("E239")] CertificationAuthorityCreate = 239,
        [DataAnnotations.Code("E240")] CertificationAuthorityUpdate = 240,
        [DataAnnotations.Code("E241")] CertificationAuthority_Create = 241,
        [DataAnnotations.Code("E242")] CertificationAuthority_Disable = 242,
        [DataAnnotations.Code("E243")] CertificationAuthority_Enable = 243,
        [DataAnnotations.Code("E244")] CertificationAuthority_Select = 244,
        [DataAnnotations.Code("E245")] CertificationAuthority_Update = 245,
        [DataAnnotations.Code("E246")] CheckCompletedOrder = 246,
        [DataAnnotations.Code("E247")] CnpjEnterpriseV2ValidationQuery = 247,
        [DataAnnotations.Code("CRE_AUT")] CreateAuthority = 248,
        [DataAnnotations.Code("E249")] CreateHolderType = 249,
        [DataAnnotations.Code("E250")] CreditCardInvalidated = 250,
        [DataAnnotations.Code("E251")] CreditCardPaymentCreated = 251,
        [DataAnnotations.Code("E252")] CreditedOrderPurchaseTokenCreated = 252,
        [DataAnnotations.Code("E253")] CustomerAccountCreate = 253,
        [DataAnnotations.Code("E254")] CustomerAccountDisable = 254,
        [DataAnnotations.Code("E255")] CustomerAccountEnable = 255,
        [DataAnnotations.Code("E256")] CustomerAccountUpdate = 256,
        [DataAnnotations.Code("E257")] DailyReportIcpCreate = 257,
        [DataAnnotations.Code("E258")] DailyReportIcpRegenerate = 258,
        [DataAnnotations.Code("E259")] DatavalidValidationResult = 259,
        [DataAnnotations.Code("E260")] DeactivateHolderType = 260,
        [DataAnnotations.Code("DOC_VAL")] DocumentValidation = 261,
        [DataAnnotations.Code("E262")] DocumentValidationApproved = 262,
        [DataAnnotations.Code("E263")] DocumentValidationDeclined = 263,
        [DataAnnotations.Code("E264")] DocumentValidationQueued = 264,
        [DataAnnotations.Code("E265")] DocumentValidationReset = 265,
        [DataAnnotations.Code("E266")] EarlyIssueKey2AlertEmailed = 266,
        [DataAnnotations.Code("E267")] EarlyIssueKey2AlertSmsSent = 267,
        [DataAnnotations.Code("EDI_REL")] EditRelationship = 268,
        [DataAnnotations.Code("E269")] EditedCustomerAccount = 269,
        [DataAnnotations.Code("E270")] GetWebhookSecret = 270,
        [DataAnnotations.Code("E271")] HelpdeskSessionStarted = 271,
        [DataAnnotations.Code("E272")] HolderEmailAddressValidated = 272,
        [DataAnnotations.Code("E273")] HolderEmailValidationSending = 273,
        [DataAnnotations.Code("E274")] HolderEmailValidationSent = 274,
        [DataAnnotations.Code("E275")] HolderFileUploaded = 275,
        [DataAnnotations.Code("E276")] HolderPhotoUploaded = 276,
        [DataAnnotations.Code("E277")] HolderValidatedConcludedByPreValidation = 277,
        [DataAnnotations.Code("E278")] IbgeCodeUpdated = 278,
        [DataAnnotations.Code("E279")] IssuanceAlertAgentEmailed = 279,
        [DataAnnotations.Code("E280")] IssuanceAlertAgentSmsSent = 280,
        [DataAnnotations.Code("E281")] IssuanceAlertTranpsortServicesEmailed = 281,
        [DataAnnotations.Code("E282")] IssuanceAlertTransportServicesSmsSent = 282,
        [DataAnnotations.Code("E283")] IssueCommentSet = 283,
        [DataAnnotations.Code("E284")] IssuedAlertSent = 284,
        [DataAnnotations.Code("E446")] LivenessSessionCompleted = OrderLivenessSessionCompleted, // the same events under their other names: RestBio records OrderLivenessSession*, the fill-order-transactions command reads LivenessSession*
        [DataAnnotations.Code("E445")] LivenessSessionStarted = OrderLivenessSessionCreated,
        [DataAnnotations.Code("E287")] MarkedAsSuspect = 287,
        [DataAnnotations.Code("E288")] NorletraPSBioCpfExists = 288,
        [DataAnnotations.Code("E289")] NorletraPSBioOrderTcnReset = 289,
        [DataAnnotations.Code("E290")] NorletraPSBioTransactionCancelled = 290,
        [DataAnnotations.Code("OBJ_CRE")] ObjectCreation = 291,
        [DataAnnotations.Code("E292")] OnlineIssuanceAlertEmailed = 292,
        [DataAnnotations.Code("E293")] OnlineIssuanceAlertSmsSent = 293,
        [DataAnnotations.Code("E294")] OperacaoAprovadaAlertaEnviado = 294,
        [DataAnnotations.Code("E295")] OrderAlertUnflagged = 295,
        [DataAnnotations.Code("E296")] OrderApprovedHolderNotification = 296,
        [DataAnnotations.Code("E297")] OrderCanceledByApi = 297,
        [DataAnnotations.Code("E298")] OrderCsrDeletedByAgent = 298,
        [DataAnnotations.Code("E299")] OrderCsrUploadedByAgent = 299,
        [DataAnnotations.Code("E300")] OrderDocumentAdded = 300,
        [DataAnnotations.Code("E301")] OrderDocumentValidationStarted = 301,
        [DataAnnotations.Code("E302")] OrderFilledFromCsr = 302,
        [DataAnnotations.Code("E303")] OrderForcePendencyExecuted = 303,
        [DataAnnotations.Code("E304")] OrderIssuanceCodeOneRevealed = 304,
        [DataAnnotations.Code("E305")] OrderIssuanceCodesIncorrectEntry = 305,
        [DataAnnotations.Code("E306")] OrderIssuanceCodesSuccessfulEntry = 306,
        [DataAnnotations.Code("E307")] OrderIssuanceCodesThresholdExceeded = 307,
        [DataAnnotations.Code("E308")] OrderLivenessTest = 308,
        [DataAnnotations.Code("E309")] OrderPendencyNotified = 309,
        [DataAnnotations.Code("E310")] OrderPendencyRequested = 310,
        [DataAnnotations.Code("E311")] OrderPendingGenerationNotified = 311,
        [DataAnnotations.Code("E312")] OrderPendingValidationWithAgentNotified = 312,
        [DataAnnotations.Code("E313")] OrderPreValidationFaceAuthenticationReset = 313,
        [DataAnnotations.Code("E314")] OrderSignatoryNameCollected = 314,
        [DataAnnotations.Code("E315")] OrderSignatoryNameRequested = 315,
        [DataAnnotations.Code("E316")] OrderTransferedToAnotherRegistrationAuthority = 316,
        [DataAnnotations.Code("E317")] OrderValidateAddressProof = 317,
        [DataAnnotations.Code("E318")] OrderValidateCheckDactiloscopic = 318,
        [DataAnnotations.Code("E319")] OrderValidateFacial = 319,
        [DataAnnotations.Code("E320")] OrderValidateNotMatched = 320,
        [DataAnnotations.Code("E321")] OrderValidateRegistered = 321,
        [DataAnnotations.Code("E322")] OrderValidationStarted = 322,
        [DataAnnotations.Code("OR_VICO")] OrderVideoIdentificationSessionCompleted = OrderVideoIdentificationCompleted, // the same event under its other name: the video identification completion records it, the fill-video-identification-transactions command looks for OrderVideoIdentificationCompleted
        [DataAnnotations.Code("E324")] OtpEmailSent = 324,
        [DataAnnotations.Code("OTP_FAI")] OtpFailure = 325,
        [DataAnnotations.Code("E326")] OtpSmsSent = 326,
        [DataAnnotations.Code("OTP_SUC")] OtpSuccess = 327,
        [DataAnnotations.Code("PAY_ISS")] PaymentIssued = 328,
        [DataAnnotations.Code("E329")] PaymentOrderReceived = 329,
        [DataAnnotations.Code("E330")] PaymentRefundError = 330,
        [DataAnnotations.Code("E331")] PaymentRefundOrderCreated = 331,
        [DataAnnotations.Code("E332")] PaymentRefundReceived = 332,
        [DataAnnotations.Code("PAY_REF")] PaymentRefused = 333,
        [DataAnnotations.Code("PAY_REV")] PaymentRevoked = 334,
        [DataAnnotations.Code("E335")] PendenciaAlertaEnviado = 335,
        [DataAnnotations.Code("PEP_IMPO")] PepImport = 336,
        [DataAnnotations.Code("E337")] PixPaymentCreated = 337,
        [DataAnnotations.Code("E338")] PkiBrazilDailyReportCreated = 338,
        [DataAnnotations.Code("PKN_SEA")] PknSearch = 339,
        [DataAnnotations.Code("E340")] PreRevisaoConcluidaAlertaEnviado = 340,
        [DataAnnotations.Code("E341")] PreValidationHolderPhotoCaptured = 341,
        [DataAnnotations.Code("E342")] PreValidationLinkAccessFailedNotified = 342,
        [DataAnnotations.Code("E343")] PreValidationRedoRequestNotified = 343,
        [DataAnnotations.Code("E344")] PurchaseConsumedFromManager = 344,
        [DataAnnotations.Code("E345")] PurchaseReleasedInManager = 345,
        [DataAnnotations.Code("E346")] RedoSafStepRequested = 346,
        [DataAnnotations.Code("E347")] RegistrationAgentBiometricAuthenticationFailure = 347,
        [DataAnnotations.Code("E348")] RegistrationAgentBiometricAuthenticationSuccess = 348,
        [DataAnnotations.Code("E349")] RegistrationAgentBiometryDeleted = 349,
        [DataAnnotations.Code("E350")] RegistrationAgentBiometryEnrolled = 350,
        [DataAnnotations.Code("E351")] RegistrationAgentBiometryEnrollmentApproved = 351,
        [DataAnnotations.Code("E352")] RegistrationAgentCertificateChanged = 352,
        [DataAnnotations.Code("E353")] RegistrationAgentConfigurationChanged = 353,
        [DataAnnotations.Code("E354")] RegistrationAgentInitialBiometricAuthenticationCertificateFailed = 354,
        [DataAnnotations.Code("E355")] RegistrationAgentInitialCertificateAuthenticationSucceeded = 355,
        [DataAnnotations.Code("E356")] RegistrationAgentInstructorChanged = 356,
        [DataAnnotations.Code("E357")] RegistrationAgentModulesChanged = 357,
        [DataAnnotations.Code("E358")] RegistrationAuthorityAdd = 358,
        [DataAnnotations.Code("E359")] RegistrationAuthorityCreate = 359,
        [DataAnnotations.Code("E360")] RegistrationAuthorityDisable = 360,
        [DataAnnotations.Code("E361")] RegistrationAuthorityEnable = 361,
        [DataAnnotations.Code("E362")] RegistrationAuthorityRemove = 362,
        [DataAnnotations.Code("E363")] RegistrationAuthorityUpdate = 363,
        [DataAnnotations.Code("REN_ALE")] RenewalAlert = 364,
        [DataAnnotations.Code("E365")] RequerimentoRevisaoValidacaoFeitoAlertaEnviado = 365,
        [DataAnnotations.Code("E366")] RequireExpertReviewValidation = 366,
        [DataAnnotations.Code("E367")] ResendIssueKeyInvalidatedByEdit = 367,
        [DataAnnotations.Code("ROV_ALE")] RovocationAlert = 368,
        [DataAnnotations.Code("E369")] SafOccurrenceMarkingMarked = 369,
        [DataAnnotations.Code("SAF_SEA")] SafSearch = 370,
        [DataAnnotations.Code("E371")] SafSearchByOrderData = 371,
        [DataAnnotations.Code("SAF_TES")] SafTest = 372,
        [DataAnnotations.Code("E373")] SerproDataValidBasicValidationPerformed = 373,
        [DataAnnotations.Code("E374")] SerproDataValidFacialValidationPerformed = 374,
        [DataAnnotations.Code("E375")] ServicePlaceActivated = 375,
        [DataAnnotations.Code("E376")] ServicePlaceDeactivated = 376,
        [DataAnnotations.Code("SP_C")] ServicePlace_Created = ServicePlaceCreated,
        [DataAnnotations.Code("SP_U")] ServicePlace_Updated = ServicePlaceUpdated,
        [DataAnnotations.Code("STA_ORD")] StartOrder = 377,
        [DataAnnotations.Code("E378")] SubjectAgreementSigned = 378,
        [DataAnnotations.Code("SUS_CRE")] SuspectCreated = 379,
        [DataAnnotations.Code("SUS_UPD")] SuspectUpdated = 380,
        [DataAnnotations.Code("E381")] TentativasLiberadasAlertaEnviado = 381,
        [DataAnnotations.Code("E382")] UnflaggedAutomaticSafSuspect = 382,
        [DataAnnotations.Code("E383")] UnmarkAsSuspect = 383,
        [DataAnnotations.Code("E384")] UpdateHolderType = 384,
        [DataAnnotations.Code("UPD")] Updated = 385,
        [DataAnnotations.Code("E386")] ValidacaoEmailTitularAlertaEnviado = 386,
        [DataAnnotations.Code("E387")] ValidatePfCadastroV3AfterVideoconferenceCallEnded = 387,
        [DataAnnotations.Code("E388")] VideoConferenceEmailInviteCreated = 388,
        [DataAnnotations.Code("E389")] VideoConferenciaAlertaEnviado = 389,
        [DataAnnotations.Code("E390")] VideoIdentificationAlertEmailed = 390,
        [DataAnnotations.Code("E391")] VideoIdentificationInviteResent = 391,
        [DataAnnotations.Code("APP_DEL")] AppDeleted = 392,
        [DataAnnotations.Code("APP_SC")] AppSecretCreated = 393,
        [DataAnnotations.Code("APP_SD")] AppSecretDeleted = 394,
        [DataAnnotations.Code("APP_CRE")] CreateApplication = 395,
        [DataAnnotations.Code("SUB_CRE")] CreateSubscription = 396,
        [DataAnnotations.Code("USR_CRE")] CreateUser = 397,
        [DataAnnotations.Code("ROOT_GRA")] GrantRootAccess = 398,
        [DataAnnotations.Code("INV_MOD")] InviteModified = 399,
        [DataAnnotations.Code("ROOT_GG")] RootGrantGranted = 400,
        [DataAnnotations.Code("SUB_GG")] SubGrantGranted = 401,
        [DataAnnotations.Code("SUB_UPD")] UpdateSubscription = 402,
        [DataAnnotations.Code("E403")] AlertSetOrder = 403,
        [DataAnnotations.Code("AUD_DIS")] AuditDisabled = 404,
        [DataAnnotations.Code("AUD_ENA")] AuditEnabled = 405,
        [DataAnnotations.Code("CER_ISS")] CertificateIssued = 406,
        [DataAnnotations.Code("E407")] CertificatePresentialIssuance = 407,
        [DataAnnotations.Code("E408")] CertificatePresentialIssuancePreparation = 408,
        [DataAnnotations.Code("E409")] CertificateTypeCreation = 409,
        [DataAnnotations.Code("E410")] CertificateTypesCreated = 410,
        [DataAnnotations.Code("E411")] ChangeOrderIssueTypeInValidationSuccess = 411,
        [DataAnnotations.Code("E412")] CpfQueryApproved = 412,
        [DataAnnotations.Code("E413")] DeviceAuditUpdate = 413,
        [DataAnnotations.Code("DEV_AUT2")] DeviceAuthentication = 414,
        [DataAnnotations.Code("E415")] DeviceCertificateGenerated = 415,
        [DataAnnotations.Code("DEV_REG")] DeviceRegistered = 416,
        [DataAnnotations.Code("E417")] ExternalBiometricStatusChanged = 417,
        [DataAnnotations.Code("E418")] HolderEmailValidationInstructionRequested = 418,
        [DataAnnotations.Code("E419")] HolderInfoUpdated = 419,
        [DataAnnotations.Code("E420")] HolderInfoUpdatedIssuer = 420,
        [DataAnnotations.Code("E421")] IssueWaitingHolder = 421,
        [DataAnnotations.Code("E422")] IssuerUpdateOrderHolderSuccess = 422,
        [DataAnnotations.Code("E423")] OnlineIssuanceNotificationEmailRequested = 423,
        [DataAnnotations.Code("E424")] OrderFaceAuthenticationAttemptsLimitReleased = 424,
        [DataAnnotations.Code("E425")] OrderLivenessBypass = 425,
        [DataAnnotations.Code("E426")] OrderOnlineIssuanceStartFailed = 426,
        [DataAnnotations.Code("E427")] OrderOnlineIssuanceStarted = 427,
        [DataAnnotations.Code("E428")] OrderPhysicalDocumentsDescriptionAdded = 428,
        [DataAnnotations.Code("E429")] OrderValidationFinished = 429,
        [DataAnnotations.Code("E430")] OrderValidationSignatured = 430,
        [DataAnnotations.Code("E431")] PSBioEnroll = 431,
        [DataAnnotations.Code("E432")] PSBioVerify = 432,
        [DataAnnotations.Code("E433")] ReusedHolderDocuments = 433,
        [DataAnnotations.Code("E434")] StartOrderConfirmation = 434,
        [DataAnnotations.Code("E435")] StartVideoIdentificationValidation = 435,
        [DataAnnotations.Code("E436")] UnlinkOrderConfirmationAgent = 436,
        [DataAnnotations.Code("E437")] UnlinkOrderValidationAgent = 437,
        [DataAnnotations.Code("E438")] UnlinkOrderValidationResetOriginalRegistrationAuthorityId = 438,
        [DataAnnotations.Code("E439")] UpdateOrderHolderSuccess = 439,
        [DataAnnotations.Code("VAL_REQ")] ValidationRequested = 440,
        [DataAnnotations.Code("E441")] VideoConferenceStarted = 441,
        [DataAnnotations.Code("E442")] VideoIdentificationNotificationEmailRequested = 442,
        [DataAnnotations.Code("DEV_REJ")] DeviceRejected = 443,
        [DataAnnotations.Code("DEV_REA")] DeviceReactivated = 444,
        [DataAnnotations.Code("E445")] OrderLivenessSessionCreated = 445,
        [DataAnnotations.Code("E446")] OrderLivenessSessionCompleted = 446,
        [DataAnnotations.Code("E447")] OrderPreValidationLivenessSessionCreated = 447,
        [DataAnnotations.Code("E448")] OrderPreValidationLivenessSessionCompleted = 448,
        [DataAnnotations.Code("E449")] OrderPreValidationDocumentMatchCompleted = 449,
        [DataAnnotations.Code("E450")] OrderPreValidationReusableDocumentMatched = 450,
        [DataAnnotations.Code("E451")] OrderPreValidationDocumentReused = 451,
        [DataAnnotations.Code("E452")] OrderVideoIdentityVerificationSessionCreated = 452,
    }
}
