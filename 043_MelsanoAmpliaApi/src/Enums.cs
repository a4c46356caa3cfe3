using Melsano.DataAnnotations;

namespace Melsano.Amplia.Api
{
    /// <summary>
    /// IssuerOnly is 0, the default, so an unset CertificateChainType reads as IssuerOnly. The Code
    /// strings are separate identifiers from names and numbers.
    /// </summary>
    public enum CertificateChainTypes
    {
        [Code("ISO")]
        IssuerOnly = 0,
        [Code("CHN")]
        EntireChain = 1,
        // Names used by the site and the clients of other versions; aliases share the value of the name they repeat.
        [Code("P7B")] PKCS7 = 2,
    }

    /// <summary>
    /// Numbering starts at 1, so default(CertificateFormats) is not a member.
    /// TemplateParameters.Encode writes the member name, not the Code, so renaming a member changes
    /// the JSON even though the Code stays the same.
    /// </summary>
    public enum CertificateFormats
    {
        [Code("BR")]
        PkiBrazil = 1,
        [Code("SSL")]
        Ssl = 2,
        [Code("DALTALIN")]
        Daltalin = 3,
        [Code("CNBCA")]
        DaltalinCA = 4,
        [Code("CIE")]
        Cie = 5,
        [Code("DALVANEX")]
        Dalvanex = 6,
        [Code("CUST")]
        Custom = 7,
        [Code("PRID")]
        PrivateID = 8,
        [Code("CYDETOR")]
        EcuadorCydetor = 9,
        [Code("IXNOTO")]
        Ixnoto = 10,
        [Code("PY")]
        PkiParaguay = 11,
        [Code("BRLBR")]
        BRLaboral = 12,
        [Code("CV")]
        PkiCaboVerde = 13,
        // Names used by the site and the clients of other versions; aliases share the value of the name they repeat.
        [Code("ICPEDU")] ICPEdu = 14,
        [Code("NG_A1")] NewGroup_A1 = 15,
        [Code("NG_A1P")] NewGroup_A1_Plus = 16,
        [Code("NG_A3")] NewGroup_A3 = 17,
        [Code("NG_A3P")] NewGroup_A3_Plus = 18,
        [Code("NG_CD")] NewGroup_CD = 19,
        [Code("NG_CF")] NewGroup_CF = 20,
        [Code("NG_IOT")] NewGroup_IOT = 21,
        [Code("BR_V1")] PkiBrasil_v1 = 22,
        [Code("BR_V2HRW")] PkiBrasil_v2_HighRisk_Web = 23,
        [Code("BR_P10")] PkiBrazilP10 = 24,
        [Code("BRLBR")] BR_LABORAL = BRLaboral,
        [Code("BRLBR")] BrLaboral = BRLaboral,
        [Code("CV")] CA_PKI_CABO_VERDE = PkiCaboVerde,
        [Code("CIE")] CIE = Cie,
        [Code("CNBCA")] CNBCA = DaltalinCA,
        [Code("CUST")] CUSTOM = Custom,
        [Code("CYDETOR")] Cydetor = EcuadorCydetor,
        [Code("DALTALIN")] DALTALIN = Daltalin,
        [Code("CNBCA")] DALTALIN_CA = DaltalinCA,
        [Code("DALVANEX")] DALVANEX = Dalvanex,
        [Code("CYDETOR")] ECUADOR_CYDETOR = EcuadorCydetor,
        [Code("CYDETOR")] EcuadorCYDETOR = EcuadorCydetor,
        [Code("IXNOTO")] IXNOTO = Ixnoto,
        [Code("BR")] PKIBrazil = PkiBrazil,
        [Code("CV")] PKICaboVerde = PkiCaboVerde,
        [Code("PY")] PKIParaguay = PkiParaguay,
        [Code("PY")] PKI_PARAGUAY = PkiParaguay,
        [Code("PRID")] PRIVATE_ID = PrivateID,
        [Code("SSL")] SSL = Ssl,
    }

    /// <summary>
    /// Numbering starts at 1, so 0 is not a member. This is why CreateCARequest and
    /// IssueRootCARequest initialize Kind to PublicKey explicitly.
    /// </summary>
    public enum CertificateKinds
    {
        [Code("PK")]
        PublicKey = 1,
        [Code("AT")]
        Attribute = 2,
        // Names used by the site and the clients of other versions; aliases share the value of the name they repeat.
        [Code("ID")] Identity = 3,
        [Code("BR")] PkiBrazil = 4,
        [Code("SM")] SelfManaged = 5,
        [Code("SS")] SelfSigned = 6,
        [Code("SIG")] Signature = 7,
        [Code("SID")] SubjectIdentity = 8,
        [Code("TS")] TimestampCertificate = 9,
        [Code("UNSPECIFIED")] Unspecified = 0,
        [Code("AT")] AttributeCertificate = Attribute,
        [Code("PK")] PK = PublicKey,
        [Code("PK")] PKCertificate = PublicKey,
        [Code("PK")] PrimitiveCertificate = PublicKey,
        [Code("PK")] PublicKeyCertificate = PublicKey,
    }

    /// <summary>
    /// Numbering starts at 1, so a default value is not a valid algorithm. IssueRootCARequest uses
    /// a nullable field to express "not given".
    /// </summary>
    public enum DigestAlgorithms
    {
        SHA1 = 1,
        SHA256 = 2,
        SHA384 = 3,
        SHA512 = 4,
    }

    /// <summary>
    /// Numbering starts at 0, so an unset value means RsaOaepSha1.
    /// </summary>
    public enum EncryptionAlgorithms
    {
        RsaOaepSha1 = 0,
        RsaOaepSha256 = 1,
        RsaOaepSha384 = 2,
        RsaOaepSha512 = 3,
        // Names used by the site and the clients of other versions; aliases share the value of the name they repeat.
        [Code("RsaOaepSha1")] RSA_OAEP_SHA1 = RsaOaepSha1,
        [Code("RsaOaepSha256")] RSA_OAEP_SHA256 = RsaOaepSha256,
        [Code("RsaOaepSha1")] RsaOaep_Sha1 = RsaOaepSha1,
        [Code("RsaOaepSha256")] RsaOaep_Sha256 = RsaOaepSha256,
        [Code("RsaOaepSha384")] RsaOaep_Sha384 = RsaOaepSha384,
        [Code("RsaOaepSha512")] RsaOaep_Sha512 = RsaOaepSha512,
    }

    /// <summary>
    /// Each entity type has a three-letter Code, except CA, which has two.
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
        [Code("CA")]
        CA = 5,
        [Code("CER")]
        Certificate = 6,
        [Code("CAC")]
        CACertificate = 7,
        [Code("ORD")]
        Order = 8,
        [Code("KEY")]
        Key = 9,
        [Code("TEM")]
        Template = 10,
        [Code("PKT")]
        PKTemplate = 11,
        [Code("OTP")]
        OtpClient = 12,
        [Code("KSP")]
        KeyStorePartition = 13,
    }

    /// <summary>
    /// Unknown is 0, the default. The values are contiguous from 0 to 159, so new codes go at the
    /// end without reusing a number.
    /// </summary>
    public enum ErrorCodes
    {
        Unknown = 0,
        BadCertificate = 1,
        SubscriptionNotFound = 2,
        SubscriptionRequired = 3,
        ApplicationNotFound = 4,
        BadSubscription = 5,
        NormalSubscriptionRequired = 6,
        NotRegistered = 7,
        AgentNotFound = 8,
        AgentIsNotUser = 9,
        InviteNotFound = 10,
        ApplicationKeyNotFound = 11,
        ApplicationDeleted = 12,
        ApplicationNameExists = 13,
        UserNotFound = 14,
        InvalidClaimCode = 15,
        SearchNotSupported = 16,
        EmailDisabled = 17,
        HttpsRequired = 18,
        RoleMissing = 19,
        UploadNotFound = 20,
        PublicKeyAuthenticationExpired = 21,
        NonceReused = 22,
        InvalidNonceSignature = 23,
        PublicKeyAuthenticationSessionMissing = 24,
        InvalidPublicKeyAuthenticationSession = 25,
        ChildNamespaceNotFound = 26,
        OidcDisabled = 27,
        RootPasswordHashNotFound = 28,
        GrantIdError = 29,
        PublicUploadDisabled = 30,
        CaptchaTicketHeaderMissing = 31,
        CaptchaTicketHeaderEmpty = 32,
        CaptchaDisabled = 33,
        InvalidCaptcha = 34,
        RepositoryNotFound = 35,
        OrderNotFound = 36,
        OrderDeleted = 37,
        CertificateNotFound = 38,
        TemplateNotFound = 39,
        BadBase64String = 40,
        BadAlgorithm = 41,
        CertificateAlreadyRevoked = 42,
        OrderAlreadyFulfilled = 43,
        AccessDeniedToOrder = 44,
        AccessDeniedToCertificate = 45,
        AccessDeniedToApplication = 46,
        AccessDeniedToRepository = 47,
        CANotFound = 48,
        AccessDeniedToCA = 49,
        KeyNotFound = 50,
        CannotDeleteKeyHavingCA = 51,
        BadKeyStore = 52,
        BadKeyStoreParameters = 53,
        KeyStoreParametersFailedValidation = 54,
        KeyDeleted = 55,
        KeyNameExists = 56,
        KeySizeNotSupported = 57,
        DigestAlgorithmNotSupported = 58,
        NameTypeStrategyNotSupported = 59,
        BadNameSpec = 60,
        BadRequest = 61,
        CertificateIncompatibleWithKey = 62,
        CsrRequired = 63,
        CannotChangeCAConfig = 64,
        CANameExists = 65,
        CANotActive = 66,
        CannotDeleteCA = 67,
        CAIsFinal = 68,
        KeyAlreadyAssociated = 69,
        SubscriptionMismatch = 70,
        CannotInferCertificate = 71,
        IssueSessionMissing = 72,
        IssueSessionExpired = 73,
        InvalidIssueSession = 74,
        NoMoreConfirmAttemptsRemaining = 75,
        ExpiresAfterIssuer = 76,
        CrlNotFound = 77,
        InvalidCsr = 78,
        CARequired = 79,
        NoSuitableTemplateFound = 80,
        KindRequired = 81,
        BadDate = 82,
        OrderHasNoCA = 83,
        OrderHasNoTemplate = 84,
        TemplateForbidsCustomValidity = 85,
        ValidityRequired = 86,
        CopyingFromCertificateNotSupported = 87,
        DnsNamesRequired = 88,
        BadDnsName = 89,
        CertificateFormatMismatch = 90,
        BadCsr = 91,
        KeyTypeNotSupported = 92,
        BadKeySize = 93,
        BadKeyMedia = 94,
        TemplateDeleted = 95,
        TemplateNameExists = 96,
        BadTemplateParameters = 97,
        TemplateForbidsParameter = 98,
        CertificateKindNotSupported = 99,
        CsrNotExpected = 100,
        TemplateKindMismatch = 101,
        NotPKCertificateOrder = 102,
        BadOrderParameters = 103,
        FormatRequired = 104,
        InvalidCpf = 105,
        InvalidCnpj = 106,
        InvalidPhoneNumber = 107,
        InvalidEmailAddress = 108,
        OrderLocked = 109,
        AlreadyConfirmed = 110,
        NotConfirmed = 111,
        AgreementNotGenerated = 112,
        SmsDisabled = 113,
        NoEmailAddress = 114,
        NoPhoneNumber = 115,
        ECNotSupported = 116,
        CurveRequired = 117,
        CurveNotSupported = 118,
        BadKeyType = 119,
        PinProtectionNotSupported = 120,
        PinRequired = 121,
        IncorrectPin = 122,
        EmailAddressAlreadyUsed = 123,
        CpfAlreadyUsed = 124,
        CpfNotSupported = 125,
        AgreementSignatureRequired = 126,
        InvalidAgreementSignature = 127,
        SignedAgreementNotAvailable = 128,
        InvalidAgreementSignatureSession = 129,
        PinValidationFailed = 130,
        CannotActivateCAWithDeletedKey = 131,
        ConfirmationModeMistmatch = 132,
        ValidityStartRequired = 133,
        BadValidityStart = 134,
        CertificateNotPendingApproval = 135,
        ApiSessionMissing = 136,
        InvalidApiSession = 137,
        ExpiredApiSession = 138,
        ManagedCertificateNotFound = 139,
        OtpClientNotFound = 140,
        BadOtpClient = 141,
        InvalidSessionOperation = 142,
        SmsAuthenticationLocked = 143,
        PukValidationFailed = 144,
        BadCertificateParameters = 145,
        KeySizeRequired = 146,
        BadCountryCode = 147,
        ManagedCertificateAuthenticationFailed = 148,
        WebhookNotificationNotFound = 149,
        WebhookNotificationResponseNotAvailable = 150,
        CertificateChainItemNotFound = 151,
        BadPemOrBase64 = 152,
        BadPkcs8OrPassword = 153,
        InvalidCryptographicParameters = 154,
        KeyStoreOperationNotSupported = 155,
        BadMobileNumber = 156,
        CannotPurgeKey = 157,
        CertificateValidityStartOutOfRange = 158,
        CertificateValidityEndOutOfRange = 159,
        // Names used by the site and the clients of other versions; aliases share the value of the name they repeat.
        AccessDenied = 160,
        AccessTicketLinkLocked = 161,
        AgentHasNoDefaultCA = 162,
        AlreadyDeleted = 163,
        BadEmail = 164,
        BadInput = 165,
        BadKeyStoreType = 166,
        BadPhoneNumber = 167,
        BadQualifiedCertificateType = 168,
        BadUsername = 169,
        CAActivationStateInvalid = 170,
        CACannotBeDeleted = 171,
        CAIsFinalCannotIssueCACertificates = 172,
        CANNOT_SPECIFY_ROOT_SUBSCRIPTION = 173,
        CANameInUse = 174,
        CAandKeyNotSameSubscription = 175,
        CannotApproveCertificateNotPendingApproval = 176,
        CannotDeleteKeyOfActiveCA = 177,
        CannotIssueCertificateWithInactiveCA = 178,
        CannotPurgeDueKeyStoreNotSupportsDeletion = 179,
        CertificateDoesNotHaveSignedAgreement = 180,
        CertificateFormattingError = 181,
        CertificateParameterValueRestrictedByTemplate = 182,
        CertificateParametersInvalid = 183,
        CpfClaimNotAvailable = 184,
        CsrNotProvided = 185,
        EmailSendingDisabled = 186,
        ForbiddenOperation = 187,
        INVALID_DNSNAMES = 188,
        INVALID_LEGISLATION_COUNTRY_CODE = 189,
        ImportedKeyInvalidFormat = 190,
        ImportedKeyIsNotPem = 191,
        IncorrectAgreementSignature = 192,
        IncorrectCertificatePublicKey = 193,
        InternalError = 194,
        InvalidAgreementIssueSession = 195,
        InvalidCertificateExpirationDuration = 196,
        InvalidCertificateParameters = 197,
        InvalidCpfCnpj = 198,
        InvalidExpirationFromIssuer = 199,
        InvalidKeyMediaForTemplate = 200,
        InvalidKeyStore = 201,
        InvalidOperation = 202,
        InvalidOperationForKind = 203,
        InvalidPostBody = 204,
        InvalidRequest = 205,
        InvalidResourceUsage = 206,
        InvalidSessionHeader = 207,
        InvalidState = 208,
        InvalidTemplateFormat = 209,
        IssueProcedureCannotBeStartedHasExpired = 210,
        IssueProcedureCannotBeStartedInvalidStatus = 211,
        IssueProcedureCannotBeStartedMobileNumberNotInformed = 212,
        IssueProcedureConfirmationAlreadyPerformed = 213,
        IssueProcedureConfirmationNoAttemptsRemainingLeft = 214,
        IssueProcedureConfirmationNotConfirmed = 215,
        IssueProcedureInvalidState = 216,
        IssueProcedureSessionExpired = 217,
        IssueProcedureStateMissing = 218,
        IssueSessionAgreementNotGenerated = 219,
        IssueSessionAgreementRequired = 220,
        IssuingKeyDeleted = 221,
        KEY_INVALID_PARAMETERS = 222,
        KEY_SIZE_INVALID = 223,
        KEY_USER_PIN_PROBE_FAILED = 224,
        KEY_VALUE_EMPTY = 225,
        KeyAlreadyAssociatedWithCA = 226,
        KeyCurveNotSupported = 227,
        KeyCurveRequired = 228,
        KeyDoesNotExist = 229,
        KeyIsDeleted = 230,
        KeyIsNotAes = 231,
        KeyIsPinProtected = 232,
        KeyNameAlreadyUsed = 233,
        KeySizeDoesNotMatchMinRequirements = 234,
        KeyStoreNotSupportsCurves = 235,
        KeyStoreNotSupportsPartition = 236,
        KeyStoreParametersTestFailed = 237,
        KeyStorePartitionOtpClientNotFound = 238,
        KeyStorePinValidationFailed = 239,
        KeyStorePukValidationFailed = 240,
        KeyWithoutCACertificates = 241,
        MISSING_DNSNAMES = 242,
        NoTemplateFound = 243,
        NotFound = 244,
        OPERATION_CAN_ONLY_BE_PERFORMED_BY_USERS = 245,
        OrderAlreadyDeleted = 246,
        OrderAlreadyIssued = 247,
        OrderFulfilled = 248,
        OrderMissingEmailAddress = 249,
        OrderMissingPhoneNumber = 250,
        OtpNotLinkedTo = 251,
        RequestOrderCAKindMismatch = 252,
        RequestOrderCANotFromSubscription = 253,
        RequestOrderForbidsCustomValidity = 254,
        RequestOrderInvalidValidityStartIssuePendingApproval = 255,
        RequestOrderMissingValidityEnd = 256,
        RequestOrderMissingValidityStartIssuePendingApproval = 257,
        RequestOrderTemplateFormatMismatch = 258,
        RequestOrderWithoutCANoDefaultCA = 259,
        RequestOrderWithoutTemplateMissingKind = 260,
        RequestedOrderIsLocked = 261,
        SUBSCRIPTION_IS_MANDATORY = 262,
        SessionExpired = 263,
        SessionHeaderMissing = 264,
        SmsAuthenticationPermanentlyLocked = 265,
        SmsSendingDisabled = 266,
        SubjectNotFound = 267,
        TemplateNameAlreadyExists = 268,
        TemplateRestriction = 269,
        UnexpectedCsrOrKeyInRequest = 270,
        UserNotFoundInGrantId = 271,
        ValidationError = 272,
        ValidityEndPosteriorToIssuerCert = 273,
        ValidityStartAnteriorToIssuerCert = 274,
    }
}
