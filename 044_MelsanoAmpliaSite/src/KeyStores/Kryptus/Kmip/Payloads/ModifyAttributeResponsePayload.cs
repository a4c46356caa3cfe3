using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    /// <summary>
    /// Nothing from the ModifyAttribute response payload is read.
    /// </summary>
    public class ModifyAttributeResponsePayload
    {
        public ModifyAttributeResponsePayload(List<Kmip.MessageObjects.ResponseBatchItem> responseItems)
        {
        }
    }
}
