/*
 * Exception types for the KMIP client: a general one, one for enum values with no mapping, one for
 * items whose runtime type differs from the expected one, and a family that wraps a failed
 * ResponseBatchItem. The batch-item family derives from KryptusKmipException, so one catch of that
 * type handles general and response errors. The enum and deserialization exceptions derive
 * straight from Exception and escape such a catch. Subclasses of the batch-item exception add only
 * their own type, plus a Reason for invalid passwords, so callers can branch with separate catch
 * clauses.
 */
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip
{
    public class KryptusKmipException :
        Exception
    {
        public KryptusKmipException(string message, Exception? innerException = null) :
            base(message, innerException)
        {
        }
    }

    /// <summary>
    /// TEnum is limited to value types. Its Type is kept in EnumType and printed into the message:
    /// an unimplemented value of 42 gives "Value 42 is not implemented into" followed by the full
    /// type name.
    /// </summary>
    public class KryptusKmipEnumNotImplementedException<TEnum> :
        Exception
        where TEnum : struct
    {
        public string UnimplementedValue { get; }
        public Type EnumType { get; }

        public KryptusKmipEnumNotImplementedException(string unimplementedValue, Exception? innerException = null) :
            base($"Value {unimplementedValue} is not implemented into {typeof(TEnum)}", innerException)
        {
            UnimplementedValue = unimplementedValue;
            EnumType = typeof(TEnum);
        }
    }

    public class KryptusKmipDeserializationException :
        Exception
    {
        public KmipItemTypes ItemType { get; }
        public Type ExpectedType { get; }
        public Type ActualType { get; }

        /// <summary>
        /// The message names the KMIP item type and the expected and actual CLR types, which are
        /// also kept as properties.
        /// </summary>
        public KryptusKmipDeserializationException(KmipItemTypes itemType, Type expectedType, Type actualType,
            Exception? innerException = null) :
            base($"Item with type {itemType} is not a {expectedType}, but {actualType} instead", innerException)
        {
            ItemType = itemType;
            ExpectedType = expectedType;
            ActualType = actualType;
        }
    }

    public class KryptusKmipResponseBatchItemException :
        KryptusKmipException
    {
        public Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects.ResponseBatchItem Item { get; }

        /// <summary>
        /// The item's Message becomes the exception message. A null item throws
        /// NullReferenceException while the arguments of the base call are evaluated.
        /// </summary>
        public KryptusKmipResponseBatchItemException(
            Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects.ResponseBatchItem item,
            Exception? innerException = null) :
            base(item.Message, innerException)
        {
            Item = item;
        }
    }

    public class KryptusKmipUsernameLengthException :
        KryptusKmipResponseBatchItemException
    {
        public KryptusKmipUsernameLengthException(
            KeyStores.Kryptus.Kmip.MessageObjects.ResponseBatchItem item,
            Exception? innerException = null) :
            base(item, innerException)
        {
        }
    }

    public class KryptusKmipInvalidPasswordException :
        KryptusKmipResponseBatchItemException
    {
        public KmipInvalidPasswordReasons Reason { get; }

        public KryptusKmipInvalidPasswordException(
            KeyStores.Kryptus.Kmip.MessageObjects.ResponseBatchItem item,
            KmipInvalidPasswordReasons reason,
            Exception? innerException = null) :
            base(item, innerException)
        {
            Reason = reason;
        }
    }

    public class KryptusKmipInvalidUsernameOrPasswordException :
        KryptusKmipResponseBatchItemException
    {
        public KryptusKmipInvalidUsernameOrPasswordException(
            KeyStores.Kryptus.Kmip.MessageObjects.ResponseBatchItem item,
            Exception? innerException = null) :
            base(item, innerException)
        {
        }
    }

    public class KryptusKmipUserTemporarilyBlockedException :
        KryptusKmipResponseBatchItemException
    {
        public KryptusKmipUserTemporarilyBlockedException(
            KeyStores.Kryptus.Kmip.MessageObjects.ResponseBatchItem item,
            Exception? innerException = null) :
            base(item, innerException)
        {
        }
    }
}
