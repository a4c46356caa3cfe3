/*
 * Extension helpers for reading parsed KMIP message trees. They find child items by tag and cast
 * them to the expected item type, split a ResponseMessage into its batch items after checking the
 * header's count, and map raw tag, type and enumeration strings to enums. They also turn failed
 * batch items into exceptions. The response helpers can be chained: get the batch items, ensure
 * every status is Success, then pick the item for one operation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;
using Melsano.Pki;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip;

public static class KmipUtil
{
    /// <summary>
    /// A failed cast, including a null object, becomes a KryptusKmipException rather than an
    /// InvalidCastException.
    /// </summary>
    public static T Cast<T>(this KmipObject obj) where T : KmipObject
    {
        if (obj is T castedObj)
        {
            return castedObj;
        }

        throw new KryptusKmipException($"KmipObject cannot be cast to {typeof(T)}");
    }

    public static T SelectItemByTag<T>(this List<KmipObject> objs, KmipTags tag) where T : KmipObject
    {
        // Only the first item with the tag counts, and later duplicates are ignored.
        var obj = objs.FirstOrDefault(o => o.Tag == tag);

        if (obj == null)
        {
            // A missing tag yields null, but a present item of the wrong type still throws in
            // Cast.
            return default(T);
        }

        return obj.Cast<T>();
    }

    public static T SelectItemByTagRequired<T>(this List<KmipObject> objs, KmipTags tag) where T : KmipObject
    {
        var item = objs.SelectItemByTag<T>(tag);
        if (item == null)
        {
            throw new KryptusKmipException($"No item found with a {tag} tag.");
        }

        return item;
    }

    public static List<T> SelectItemsByTag<T>(this List<KmipObject> objs, KmipTags tag) where T : KmipObject
    {
        // Returns an empty list when nothing matches, and throws if any matching item has another
        // type.
        return objs.FindAll(o => o.Tag == tag).ConvertAll(o => o.Cast<T>());
    }

    public static KmipStructureItem<KmipObject> SelectStructureByTagStringValue(this List<KmipStructureItem<KmipObject>> objs, KmipTags tag, string value)
    {
        // Each structure checked must hold the tag as a text string, or the lookup throws before
        // reaching a later match. Returns null when no value is equal.
        return objs.Find(o => o.Value.SelectItemByTagRequired<KmipTextStringItem>(tag).Value == value);
    }

    public static List<ResponseBatchItem> GetBatchItemsFromResponseMessage(this KmipObject responseMessageObject)
    {
        if(responseMessageObject.Tag != KmipTags.ResponseMessage)
        {
            throw new KryptusKmipException("Object is not a ResponseMessage");
        }

        var response  = responseMessageObject.Cast<KmipStructureItem<KmipObject>>();
        var header = response.Value.SelectItemByTagRequired<KmipStructureItem<KmipObject>>(KmipTags.ResponseHeader);
        var batchCount = header.Value.SelectItemByTagRequired<KmipIntegerItem>(KmipTags.BatchCount);
        // Batch items are siblings of the header at the top level of the response, not children of
        // the header.
        var batchItems = response.Value.FindAll(o => o.Tag == KmipTags.BatchItem);

        // For example, a header BatchCount of 2 with 3 BatchItem children throws here.
        if(batchItems.Count != batchCount.Value)
        {
            throw new KryptusKmipException($"Header specified {batchCount.Value} batch items, but {batchItems.Count} were found");
        }

        return batchItems.ConvertAll(o => new ResponseBatchItem(o));
    }

    public static KmipItemTypes GetKmipType(this KmipRawObject rawObj)
    {
        // Enum.TryParse also accepts numeric strings, so a number such as "5" parses even if no
        // member has that value.
        if (!Enum.TryParse(rawObj.Type, out KmipItemTypes type))
        {
            throw new KryptusKmipEnumNotImplementedException<KmipItemTypes>(rawObj.Type);
        }

        return type;
    }

    public static KmipTags GetKmipTag(this KmipRawObject rawObj)
    {
        if (!Enum.TryParse(rawObj.Tag, out KmipTags tag))
        {
            throw new KryptusKmipEnumNotImplementedException<KmipTags>(rawObj.Tag);
        }

        return tag;
    }

    public static TEnum ParseEnumeration<TEnum>(this KmipEnumerationItem item) where TEnum : struct, IConvertible
    {
        // Tries the member name first, then falls back to reading the value as a hex number.
        if (Enum.TryParse<TEnum>(item.Value, out var value))
        {
            return value;
        }

        if (TryParseUint(item.Value, out var uintValue))
        {
            // Compares the numeric value of each member, and the first member with that number
            // wins.
            foreach (TEnum enumValue in Enum.GetValues(typeof(TEnum)))
            {
                if (enumValue.ToUInt32(null) == uintValue)
                {
                    return enumValue;
                }
            }
        }

        throw new KryptusKmipEnumNotImplementedException<TEnum>(item.Value);
    }

    public static bool TryParseUint(string s, out uint value)
    {
        try
        {
            // The hex bytes are reversed before BitConverter reads them. For example, "0000000A"
            // becomes 0A 00 00 00, which is 10 on a little-endian machine. Fewer than four bytes,
            // or any decoding error, gives false. With more than four, only the last four hex
            // bytes are used.
            value = BitConverter.ToUInt32(PkiUtil.DecodeHexString(s).Reverse().ToArray());
            return true;
        }
        catch
        {
            value = 0;
            return false;
        }
    }

    public static string AggregateMessages(this IEnumerable<ResponseBatchItem> items)
    {
        // Aggregate without a seed throws on an empty sequence. EnsureResponseStatusSuccess only
        // calls it after Any() returned true.
        return items.Select(i => $"Operation: {i.Operation} -- Status: {i.Status} -- Reason: {i.Reason} -- Message: \"{i.Message}\"").Aggregate((a,b) => a + "\r\n" + b);
    }

    public static void EnsureResponseStatusSuccess(this List<ResponseBatchItem> responseItems)
    {
        var notSuccessfulItems = responseItems.Where(i => i.Status != KmipResultStatus.Success);

        if (!notSuccessfulItems.Any())
        {
            return;
        }
        
        // The first failed item whose message is recognised decides the exception, and other
        // failures are not reported.
        var exception = notSuccessfulItems.Select(i => MatchWithKnownException(i)).FirstOrDefault(e => e != null);

        if (exception != null)
        {
            throw exception;
        }
        else
        {
            // Runs when no failed item's message is recognised, so every failed item is listed in
            // one message.
            throw new KryptusKmipException("Some operations weren't succesful:\r\n" + notSuccessfulItems.AggregateMessages());
        }
   }

    public static ResponseBatchItem SelectItemByOperation(this List<ResponseBatchItem> responseItems, KmipOperations operation)
    {
        // Throws instead of returning null when no item has the operation.
        return responseItems.FirstOrDefault(i => i.Operation == operation) ?? throw new KryptusKmipException($"No response item found for operation: {operation}.");
    }

    /// <summary>
    /// Matches the whole message text exactly, so any other wording returns null and leads to the
    /// generic exception.
    /// </summary>
    public static KryptusKmipException MatchWithKnownException(ResponseBatchItem item) => item.Message switch
    {
        "OperationFailed, GeneralFailure: The username length does not follow the policy" => new KryptusKmipUsernameLengthException(item),
        "OperationFailed, IllegalOperation: Invalid password length" => new KryptusKmipInvalidPasswordException(item, KmipInvalidPasswordReasons.InvalidLength, null),
        "OperationFailed, IllegalOperation: Invalid number of special characters" => new KryptusKmipInvalidPasswordException(item, KmipInvalidPasswordReasons.InvalidNumberOfSpecialCharacters, null),
        "OperationFailed, IllegalOperation: Invalid number of uppercase characters" => new KryptusKmipInvalidPasswordException(item, KmipInvalidPasswordReasons.InvalidNumberOfUppercaseCharacters, null),
        "OperationFailed, IllegalOperation: Invalid number of lowercase characters" => new KryptusKmipInvalidPasswordException(item, KmipInvalidPasswordReasons.InvalidNumberOfLowercaseCharacters, null),
        "OperationFailed, IllegalOperation: Invalid number of digit characters" => new KryptusKmipInvalidPasswordException(item, KmipInvalidPasswordReasons.InvalidNumberOfDigitCharacters, null), 
        "OperationFailed, AuthenticationNotSuccessful: Invalid user or password" => new KryptusKmipInvalidUsernameOrPasswordException(item),
        "OperationFailed, AuthenticationNotSuccessful: The user is blocked for a while" => new KryptusKmipUserTemporarilyBlockedException(item),
        _ => null
    };
}
