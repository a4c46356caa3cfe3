/*
 * Lists the KMIP result reason codes that explain a failed operation. Reasons run from 1 to 24
 * without gaps.
 */
namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip;

/// <summary>
/// Possible reasons of a failure
/// </summary>
public enum KmipResultReasons
{
    ItemNotFound = 1,

    ResponseTooLarge = 2,

    AuthenticationNotSuccessful = 3,

    InvalidMessage = 4,

    OperationNotSupported = 5,

    MissingData = 6,

    InvalidField = 7,

    FeatureNotSupported = 8,

    OperationCanceledByRequester = 9,

    CryptographicFailure = 10,

    IllegalOperation = 11,

    PermissionDenied = 12,

    ObjectArchived = 13,

    IndexOutOfBounds = 14,

    ApplicationNamespaceNotSupported = 15,

    KeyFormatTypeNotSupported = 16,

    KeyCompressionTypeNotSupported = 17,

    EncodingOptionError = 18,

    KeyValueNotPresent = 19,

    AttestationRequired = 20,

    AttestationFailed = 21,

    Sensitive = 22,

    NotExtractable = 23,

    ObjectAlreadyExists = 24,

    /// <summary>
    /// GeneralFailure stands apart at 0x100, which is 256, so the known reasons do not form a
    /// single contiguous range.
    /// </summary>
    GeneralFailure = 0x100,
}
