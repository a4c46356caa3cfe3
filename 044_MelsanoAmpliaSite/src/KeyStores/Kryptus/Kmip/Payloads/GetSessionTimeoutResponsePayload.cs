/*
 * Reads the session timeout from a GetSessionTimeout response; the value arrives as a KMIP
 * interval item and is exposed directly as a TimeSpan that is fixed after construction.
 */
using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    public class GetSessionTimeoutResponsePayload
    {
        public System.TimeSpan SessionTimeout { get; }

        public GetSessionTimeoutResponsePayload(List<Kmip.MessageObjects.ResponseBatchItem> responseItems)
        {
            var getSessionTimeoutReponse = KmipUtil.SelectItemByOperation(responseItems, KmipOperations.GetSessionTimeout);

            SessionTimeout = KmipUtil.SelectItemByTagRequired<Kmip.MessageObjects.KmipIntervalItem>(getSessionTimeoutReponse.Payload.Value, KmipTags.SessionTimeout).Value;
        }
    }
}
