/*
 * Defines the key store exception hierarchy. Every type derives from KeyStoreException, which
 * records the name of the store that failed. Subclasses add the detail a caller needs to react to
 * one kind of failure, such as the offending parameters, the unsupported size, the PIN status, the
 * partition name or the reported lock state.
 */
using Melsano.Amplia.Api.Keys;

namespace Melsano.Amplia.Site.KeyStores;

public class KeyStoreException : Exception {
    public string KeyStoreName { get; private set; }

    /// <summary>
    /// innerException is optional and is passed to the base Exception so the underlying cause is
    /// kept.
    /// </summary>
    public KeyStoreException(string message, string keyStoreName, Exception innerException = null) : base(message, innerException) {
        KeyStoreName = keyStoreName;
    }
}

public class KeyStoreKeyNotFoundException : KeyStoreException {
    /// <summary>
    /// The parameters of the key that could not be found, so the caller can tell which stored key
    /// is gone.
    /// </summary>
    public KeyStoreParameters KeyStoreParameters { get; private set; }

    public KeyStoreKeyNotFoundException(string message, string keyStoreName, KeyStoreParameters keyStoreParameters, Exception innerException = null) : base(message, keyStoreName, innerException) {
        KeyStoreParameters = keyStoreParameters;
    }
}

public class BadKeyStoreParametersException : KeyStoreException {
    public KeyStoreParameters KeyStoreParameters { get; private set; }

    public BadKeyStoreParametersException(string message, string keyStoreName, KeyStoreParameters keyStoreParameters, Exception innerException = null) : base(message, keyStoreName, innerException) {
        KeyStoreParameters = keyStoreParameters;
    }
}

public class KeySizeNotSupportedException : KeyStoreException {
    /// <summary>
    /// The requested size that the store rejected, in the same unit the caller asked for.
    /// </summary>
    public int KeySize { get; private set; }

    public KeySizeNotSupportedException(string message, string keyStoreName, int keySize, Exception innerException = null) : base(message, keyStoreName, innerException) {
        KeySize = keySize;
    }
}

public class KeyStoreIncorrectPinException : KeyStoreException {
    public PinStatus PinStatus { get; }

    public KeyStoreIncorrectPinException(string keyStoreName, PinStatus pinStatus = null, Exception innerException = null) : base("Wrong PIN", keyStoreName, innerException) {
        // PinStatus is never null: when none is given, a default PinStatus is created.
        PinStatus = pinStatus ?? new PinStatus();
    }
}

/// <summary>
/// The partition's token was refused; the lock state is what the key store reported, if anything.
/// </summary>
public class KeyStoreBadAuthenticationTokenException : KeyStoreException {
    public string PartitionName { get; }
    public bool? PartitionLocked { get; }
    public int? FailedLoginAttempts { get; }

    public KeyStoreBadAuthenticationTokenException(string keyStoreName, string partitionName, bool? partitionLocked, int? failedLoginAttempts, Exception innerException = null)
        : base("Bad authentication token", keyStoreName, innerException) {
        PartitionName = partitionName;
        PartitionLocked = partitionLocked;
        FailedLoginAttempts = failedLoginAttempts;
    }
}

public class KeyStorePinRequiredException : KeyStoreException {
    public KeyStorePinRequiredException(string message, string keyStoreName, Exception innerException = null) : base(message, keyStoreName, innerException) { }
}

public class KeyStorePinValidationFailedException : KeyStoreException {
    public string ValidationError { get; private set; }

    /// <summary>
    /// The validation text becomes both the property and the end of the message.
    /// </summary>
    public KeyStorePinValidationFailedException(string validationError, string keyStoreName, Exception innerException = null) : base("The given PIN failed validation: " + validationError, keyStoreName, innerException) {
        ValidationError = validationError;
    }
}

public class KeyStoreOtpRequiredException : KeyStoreException {
    /// <summary>
    /// Raised when a partition has OTP seeds and a connection offers only a PIN.
    /// </summary>
    public KeyStoreOtpRequiredException(string message, string keyStoreName, Exception innerException = null) : base(message, keyStoreName, innerException) { }
}

public class KeyStoreNoSuchOtpSeedException : KeyStoreException {
    /// <summary>
    /// Raised when a PIN-plus-OTP connection names a seed the partition does not hold.
    /// </summary>
    public KeyStoreNoSuchOtpSeedException(string message, string keyStoreName, Exception innerException = null) : base(message, keyStoreName, innerException) { }
}

public class KeyStorePartitionLockedException : KeyStoreException {
    public KeyStorePartitionLockedException(string message, string keyStoreName, Exception innerException = null) : base(message, keyStoreName, innerException) { }
}

public class KeyStoreIncorrectOtpValueException : KeyStoreException {
    /// <summary>
    /// Raised after the PIN succeeded but the TOTP code did not verify; the message is fixed.
    /// </summary>
    public KeyStoreIncorrectOtpValueException(string keyStoreName, Exception innerException = null) : base("Wrong OTP value", keyStoreName, innerException) { }
}

public class KeyStorePartitionNotFoundException : KeyStoreException {
    /// <summary>
    /// The message names both the partition and the store, and the partition name is also kept as a
    /// property.
    /// </summary>
    public KeyStorePartitionNotFoundException(string keyStorePartitionName, string keyStoreName, Exception innerException = null) : base("No partition with name " + keyStorePartitionName + " was found on key store " + keyStoreName, keyStoreName, innerException) {
        KeyStorePartitionName = keyStorePartitionName;
    }
    public string KeyStorePartitionName { get; }
}
