/*
 * Request payloads are KMIP structures tagged RequestPayload. Subclasses keep their fields in
 * properties marked JsonIgnore and expose them through a derived Value list, so only that list is
 * serialized. The sign request payload and the parser for its response sit beside the base class.
 */
namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads;

using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.StructureObjects;
using Newtonsoft.Json;

public abstract class RequestPayload : KmipStructureItem<KmipObject>
{
    protected RequestPayload() : base(KmipTags.RequestPayload) { }
}

/// <summary>
/// Adds no fields, so Value is the empty list inherited from KmipStructureItem and serializes as an
/// empty payload structure.
/// </summary>
public class EmptyRequestPayload : RequestPayload
{
}

public class SignRequestPayload : RequestPayload
{
    [JsonIgnore]
    public string? UniqueIdentifier { get; set; }

    [JsonIgnore]
    public CryptographicParameters? CryptographicParameters { get; set; }

    [JsonIgnore]
    public byte[]? Data { get; set; }

    [JsonIgnore]
    public byte[]? DigestedData { get; set; }

    [JsonIgnore]
    public bool? FinalIndicator { get; set; }

    public override List<KmipObject> Value
    {
        get
        {
            // UniqueIdentifier always comes first; each optional field is appended only when set,
            // in a fixed order, so unset fields never appear.
            List<KmipObject> fields = new()
            {
                new KmipTextStringItem(KmipTags.UniqueIdentifier, UniqueIdentifier!)
            };

            if (CryptographicParameters != null)
                fields.Add(CryptographicParameters);

            if (Data != null)
                fields.Add(new KmipByteStringItem(KmipTags.Data, Data));

            if (DigestedData != null)
                fields.Add(new KmipByteStringItem(KmipTags.DigestedData, DigestedData));

            if (FinalIndicator.HasValue)
                fields.Add(new KmipBooleanItem(KmipTags.FinalIndicator, FinalIndicator.Value));

            return fields;
        }
    }
}

public class SignHashResponsePayload
{
    public byte[] SignedHash { get; }

    public SignHashResponsePayload(List<ResponseBatchItem> responseItems)
    {
        var responseItem = KmipUtil.SelectItemByOperation(responseItems, KmipOperations.Sign);
        // Bytes decodes the returned SignatureData text back into raw bytes.
        SignedHash = KmipUtil.SelectItemByTagRequired<KmipByteStringItem>(responseItem.Payload!.Value, KmipTags.SignatureData).Bytes;
    }
}
