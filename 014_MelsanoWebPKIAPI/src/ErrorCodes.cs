namespace Melsano.WebPKI.API {
    /// <summary>
    /// Values are explicit. Renumbering changes the codes that callers compare against, so append
    /// new codes instead of reordering. Undefined = 0 is what an unset field reads as. The three
    /// TELRETO codes share one comment, but each value names a different step: getting the pending
    /// signature, posting the signature, or an invalid certificate. SignedPdfToMark is the code for
    /// an already-signed PDF that was asked to get marks. The add-on codes and the native codes
    /// cover two separate channels.
    /// </summary>
    public enum ErrorCodes {
        Undefined = 0,

        /* COMPONENT INTERNAL ERROR */
        Internal = 1,

        /* USER CANCELS THE OPERATION */
        UserCancelled = 2,

        /* OS NOT SUPPORTED */
        OsNotSupported = 3,

        /* TIMEOUT WAITING FOR ADDON */
        AddonTimeout = 4,

        /* ADD-ON NOT DETECTED */
        AddonNotDetected = 5,

        /* ADD-ON COULD NOT SEND COMMAND */
        AddonSendCommandFailure = 6,

        /* USER CERTIFICATE COULD NOT BE FOUND */
        CertificateNotFound = 7,

        /* ADD-ON DOES NOT SUPPORT COMMAND */
        CommandUnknown = 8,

        /* COMMAND NOT SUPPORTED */
        CommandNotSupported = 9,

        /* REQUIRED PARAMETER NOT SET */
        CommandParameterNotSet = 10,

        /* INVALID PARAMETER */
        CommandInvalidParameter = 11,

        /* COULD NOT CONNECT TO NATIVE APP */
        NativeConnectFailure = 12,

        /* NATIVE APP DISCONNECTED */
        NativeDisconnected = 13,

        /* TIMEOUT WAITING FOR RESPONSE FROM NATIVE APP */
        NativeNoResponse = 14,

        /* TELRETO API ERROR */
        TelreToGetPendingSignature = 15,

        /* TELRETO API ERROR */
        TelreToPostSignature = 16,

        /* TELRETO API ERROR */
        TelreToInvalidCertificate = 17,

        /* MELSANO PKI LICENSE NOT SET */
        LicenseNotSet = 18,

        /* MELSANO PKI LICENSE INVALID */
        LicenseInvalid = 19,

        /* MELSANO PKI LICENSE ERROR */
        LicenseRestricted = 20,

        /* MELSANO PKI LICENSE EXPIRED */
        LicenseExpired = 21,

        /* MELSANO PKI DOMAIN NOT ALLOWED */
        LicenseDomainNotAllowed = 22,

        /* MELSANO PKI VALIDATION ERROR */
        ValidationError = 23,

        /* MELSANO PKI P11 ERROR */
        P11Error = 24,

        /* MELSANO PKI TOKEN NOT FOUND */
        P11TokenNotFound = 25,

        /* MELSANO PKI P11 OPERATION NOT SUPPORTED */
        P11NotSupported = 26,

        /* MELSANO PKI KEYSET ERROR */
        KeysetNotFound = 27,

        /* MELSANO PKI ALGORITHM NOT SUPPORTED */
        AlgorithmNotSupported = 28,

        /* MELSANO PKI DOCUMENT ALREADY SIGNED */
        SignedPdfToMark = 29,

        /* MELSANO PKI JSON ERROR */
        JsonError = 30,

        /* MELSANO PKI IO ERROR */
        IoError = 31,

        /* MELSANO PKI KEYCHAIN ERROR */
        KeychainError = 32,

        /* MELSANO PKI KEYCHAIN SIGN ERROR */
        KeychainSignError = 33,

        /* MELSANO PKI DECODE ERROR */
        DecodeError = 34,

        /* MELSANO PKI CSP KEYSET NOT DEFINED */
        CspKeysetNotDefined = 35,

        /* MELSANO PKI CSP INVALID ALGORITHM */
        CspInvalidAlgorithm = 36,

        /* MELSANO PKI CSP INVALID PROVIDER TYPE */
        CspInvalidProviderType = 37
    }
}
