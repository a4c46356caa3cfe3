/*
 * Reads a Create Key Pair response. The batch item for CreateKeyPair is selected first, then the
 * public and private key identifiers are pulled by tag from its payload as text strings. Both
 * lookups run in the constructor, so both properties are set when construction finishes.
 */
using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    using MessageObjects;

    public class CreateKeyPairResponsePayload
    {
        public string PublicKeyUniqueIdentifier { get; }
        public string PrivateKeyUniqueIdentifier { get; }

        public CreateKeyPairResponsePayload(List<ResponseBatchItem> responseItems)
        {
            var item = KmipUtil.SelectItemByOperation(responseItems, KmipOperations.CreateKeyPair);

            PublicKeyUniqueIdentifier =
                KmipUtil.SelectItemByTagRequired<KmipTextStringItem>(item.Payload.Value,
                    KmipTags.PublicKeyUniqueIdentifier).Value;
            PrivateKeyUniqueIdentifier =
                KmipUtil.SelectItemByTagRequired<KmipTextStringItem>(item.Payload.Value,
                    KmipTags.PrivateKeyUniqueIdentifier).Value;
        }
    }
}
