/*
 * Parses one batch item of a KMIP response: it reads the result status and the optional operation,
 * and then either the failure reason and message or, on success, the response payload.
 */
namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;

public class ResponseBatchItem
{
    public KmipResultStatus Status { get; }

    public KmipOperations? Operation { get; }

    public KmipResultReasons? Reason { get; }

    public string? Message { get; }

    public KmipStructureItem<KmipObject>? Payload { get; }

    public ResponseBatchItem(KmipObject batchItemObj)
    {
        // The cast lets child items be searched by tag; results of SelectItemByTag may be null and
        // are checked, while ResultStatus and the success payload use the Required lookup.
        var batchItem = KmipUtil.Cast<KmipStructureItem<KmipObject>>(batchItemObj);

        var statusItem = KmipUtil.SelectItemByTagRequired<KmipEnumerationItem>(batchItem.Value, KmipTags.ResultStatus);
        Status = KmipUtil.ParseEnumeration<KmipResultStatus>(statusItem);

        var operationItem = KmipUtil.SelectItemByTag<KmipEnumerationItem>(batchItem.Value, KmipTags.Operation);
        Operation = operationItem == null ? null : KmipUtil.ParseEnumeration<KmipOperations>(operationItem);

        if (Status != KmipResultStatus.Success)
        {
            var reasonItem = KmipUtil.SelectItemByTag<KmipEnumerationItem>(batchItem.Value, KmipTags.ResultReason);
            Reason = reasonItem == null ? null : KmipUtil.ParseEnumeration<KmipResultReasons>(reasonItem);

            var messageItem = KmipUtil.SelectItemByTag<KmipTextStringItem>(batchItem.Value, KmipTags.ResultMessage);
            Message = messageItem?.Value;
        }
        else
        {
            // Payload stays null for every non-success status, so callers must check Status before
            // reading it.
            Payload = KmipUtil.SelectItemByTagRequired<KmipStructureItem<KmipObject>>(batchItem.Value, KmipTags.ResponsePayload);
        }
    }
}
