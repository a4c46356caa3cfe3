namespace Melsano.WebPki.CommonApi
{
    /// <summary>
    /// Error codes
    /// </summary>
    public enum ErrorCodes
    {
        /// <summary>
        /// Undefined error.
        /// </summary>
        Undefined,
        /// <summary>
        /// An internal error occurred. <see cref="BaseException.InternalExceptionType"/> may provide valuable debugging information in these circumstances.
        /// </summary>
        Internal,
        /// <summary>
        /// User cancelled the operation (e.g. closed a modal box or did not provided a PIN).
        /// </summary>
        UserCancelled,
        /// <summary>
        /// The operating system is not supported by the add-on.
        /// </summary>
        OsNotSupported,
        /// <summary>
        /// The add-on didn’t respond within the timeout period, which usually means that it’s not installed.
        /// </summary>
        AddonTimeout,
        /// <summary>
        ///  The add-on is not installed.
        /// </summary>
        AddonNotDetected,
        /// <summary>
        /// The client was not able to send a command to the plugin. This may be an indication that the add-on is not installed.
        /// </summary>
        AddonSendCommandFailure,
        /// <summary>
        /// No valid certificate was found.
        /// </summary>
        CertificateNotFound,
        /// <summary>
        /// The command parameter isn’t a valid JSON object.
        /// </summary>
        CommandUnknown,
        /// <summary>
        /// The command is not supported by the add-on, possibly because the installed version is outdated.
        /// </summary>
        CommandNotSupported,
        /// <summary>
        /// The command requires a parameter, which was not given.
        /// </summary>
        CommandParameterNotSet,
        /// <summary>
        /// The command parameter is invalid. This usually indicates a programming error, such as giving the wrong kind of parameter.
        /// </summary>
        CommandInvalidParameter,
        /// <summary>
        /// Unable to reach the native host app, which is required for the add-on to function in browsers other than Internet Explorer. Please close and reopen the browser and try again.
        /// </summary>
        NativeConnectFailure,
        /// <summary>
        /// The connection with native host was dropped.
        /// </summary>
        NativeDisconnected,
        /// <summary>
        /// The native host didn’t respond, perhaps because it was upgraded and isn’t running. Please close and reopen the browser and try again.
        /// </summary>
        NativeNoResponse,
        /// <summary>
        /// Indicates an invalid state on the TelreTo pending signature.
        /// </summary>
        TelreToGetPendingSignature,
        /// <summary>
        /// An unexpected error happened when trying to sign the TelreTo pending signature.
        /// </summary>
        TelreToPostSignature,
        /// <summary>
        /// The current certificate is invalid on the TelreTo pending signature.
        /// </summary>
        TelreToInvalidCertificate,
        /// <summary>
        /// No license for Web PKI was set.
        /// </summary>
        LicenseNotSet,
        /// <summary>
        /// Indicates that the license defined in WebPkiLicense.xml isn’t properly formatted or is not valid for the current usage.
        /// </summary>
        LicenseInvalid,
        /// <summary>
        /// The desktop's license doesn't provide the needed feature.
        /// </summary>
        LicenseRestricted,
        /// <summary>
        /// The license has expired.
        /// </summary>
        LicenseExpired,
        /// <summary>
        /// The originating domain isn’t allowed by this license.
        /// </summary>
        LicenseDomainNotAllowed,
        /// <summary>
        /// An error occurred when validating the certificate.
        /// </summary>
        ValidationError,
        /// <summary>
        /// Unknown error occurred when accessing the smart card.
        /// </summary>
        P11Error,
        /// <summary>
        /// The smart card provider was not found on this system.
        /// </summary>
        P11TokenNotFound,
        /// <summary>
        /// The smart card provider doesn’t support the requested method.
        /// </summary>
        P11NotSupported,
        /// <summary>
        /// A keyset with the provided name was not found on the current user scope (e.g. The MY store in the Windows certificate store).
        /// </summary>
        KeysetNotFound,
        /// <summary>
        /// Invalid algorithm.
        /// </summary>
        AlgorithmNotSupported,
        /// <summary>
        /// The PDF has been already signed, and cannot accept new marks without breaking the signature. Please mark the PDF before it is signed.
        /// </summary>
        SignedPdfToMark,
        /// <summary>
        /// Indicates that there was a problem serializing the operation result.
        /// </summary>
        JsonError,
        /// <summary>
        /// An IO Error occurred (e.g. the add-on’s do not have write permission to the target folder when trying to save a file).
        /// </summary>
        IoError,
        /// <summary>
        /// An error occurred while trying to read Keychain the Mac certificate store.
        /// </summary>
        KeychainError,
        /// <summary>
        /// An error occurred while trying to sign with a Mac keyset.
        /// </summary>
        KeychainSignError,
        /// <summary>
        /// An error occurred while decoding data received (e.g. a certificate, a CMS signature, etc.).
        /// </summary>
        DecodeError,
        /// <summary>
        /// The CSP keyset to be used was not defined.
        /// </summary>
        CspKeysetNotDefined,
        /// <summary>
        /// The CSP does not support the required algorithm for hashing,
        /// </summary>
        CspInvalidAlgorithm,
        /// <summary>
        /// A valid CSP provider with the given name and type could not be found.
        /// </summary>
        CspInvalidProviderType,
        /// <summary>
        /// No response was received for the request in the expected time.
        /// </summary>
        MobileTimeout,
        /// <summary>
        /// The user did not authorize the operation in the mobile device.
        /// </summary>
        MobileNotAuthorized,
        /// <summary>
        /// It wasn't possible to send a message to the user's mobile device.
        /// </summary>
        MobileSendMessage,
        /// <summary>
        /// Could not decrypt the request
        /// </summary>
        CommandDecryptError,
        /// <summary>
        /// This domain is blocked. Usually this happens if the certificate is issued by a non-reputable source.
        /// </summary>
        BlockedDomain,
        /// <summary>
        /// This Platform does not support a command with the given parameter. This usually indicates a programming error.
        /// </summary>
        CommandParameterNotSupported,
        /// <summary>
        /// The requested operation is not supported by the current connection type or signature service.
        /// </summary>
        InvalidOperation,

        // Codes of the native components (the hosts 014/019 and 093 and their commands),
        // reported to the add-on by name (snake case).
        BadRequest,
        CERTIFICATE_NOT_FOUND,
        COMMAND_NOT_FOUND,
        CONTENT_ENCODING_ERROR,
        ChosenCertificateCspNoPssSupport,
        ChosenCertificateCspNoSha256,
        ChosenCertificateNoPrivateKeyStore,
        ChosenCertificateNoPrivateKeyWithCsp,
        CommonApiInternalError,
        ConnectionWithMobileTimeout,
        ContentTypeCharsetInvalid,
        DeserializationError,
        EXPIRED_PRODUCT_LICENSE,
        INVALID_PARAMETER,
        INVALID_PARAM_VALUE,
        INVALID_PATH,
        INVALID_PRODUCT_FEATURE,
        INVALID_PRODUCT_LICENSE,
        INVALID_PRODUCT_LICENSE_DOMAIN,
        InternalError,
        InvalidParameter,
        MARK_TO_SIGNED_PDF,
        MacOSKeychainError,
        NO_ERROR,
        NO_PRODUCT_LICENSE,
        NativeCommandDeserializingError,
        NativeInternalError,
        NotBase64,
        PRIVATE_KEY_NOT_EXPORTABLE,
        PRIVATE_KEY_NOT_FOUND,
        Pkcs11CkrPinIncorrect,
        Pkcs11Error,
        Pkcs11NoMechanismException,
        RequestTimeout,
        SAVING_UNSUPPORTED_KEY_TYPE,
        TOKEN_NOT_FOUND,
        UNEXPECTED_EXCEPTION,
        UNSUPPORTED_DIGEST_ALGORITHM,
        USER_CANCELED_OPERATION,
        UnexpectedError,
        UnhandledException,
        UnknownError,
        WEBEXTENSIONS_FILE_OPEN_ERROR,
        action_cancelled,
        bad_keyset,
        bad_providertype,
        cryptographicException,
        exception,
        generic_p11_error,
        internal_error,
        io_error,
        keyNotFound,
        must_configure_local_machine_profile_en_windows_registry,
        noCertificateFound,
        not_found_digest_algorithm,
        not_found_requested_certififcate,
        not_found_requested_token,
        not_pkcs12_file,
        select_cancelled,
        syntax_error,
        token_not_supported,
        unsupportedEncryptionAlgorithm,

        // Codes of the mobile app's commands (085).
        SdkBadArgument,
        SdkCommandUnknown,
        AuthorizeNegativeCount,
        SdkNoCertValidForKey,
        SdkDomainWhitelistViolation,
        SdkGeoLocationPermissionRequired,
        SdkTelreToReadPendingSigFail,
        SdkTelreToSigValidationFail,
        SdkTelreToPostSigFail,
        ActionCanceledByUser,
        UserAuthenticationFailed,
        SessionNotAuthorizedDevice
    }
}
