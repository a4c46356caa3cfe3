/*
 * Wraps one request operation and its payload as a KMIP BatchItem structure.
 */
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads;
using Newtonsoft.Json;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;

public class RequestBatchItem : KmipStructureItem<KmipObject>
{
    [JsonIgnore]
    public KmipOperations Operation { get; set; }

    [JsonIgnore]
    public RequestPayload? Payload { get; set; }


    /// <summary>
    /// Built fresh on each read, with Operation before Payload, so later changes to either property
    /// show up in the serialized output.
    /// </summary>
    public override List<KmipObject> Value => new()
        {
            new KmipEnumerationItem(KmipTags.Operation, Operation),
            Payload!
        };

    public RequestBatchItem(KmipOperations operation, RequestPayload payload) : base(KmipTags.BatchItem)
    {
        Operation = operation;
        Payload = payload;
    }
}
