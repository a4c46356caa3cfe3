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
    }
}
