/*
 * Reads a Create User response: after selecting the CreateUser batch item, it takes the text
 * string tagged PIN from the payload and exposes it as TemporaryPin.
 */
using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    using MessageObjects;

    public class CreateUserResponsePayload
    {
        public string TemporaryPin { get; }

        public CreateUserResponsePayload(List<ResponseBatchItem> responseItems)
        {
            var item = KmipUtil.SelectItemByOperation(responseItems, KmipOperations.CreateUser);

            TemporaryPin = KmipUtil.SelectItemByTagRequired<KmipTextStringItem>(item.Payload.Value, KmipTags.PIN).Value;
        }
    }
}
