/*
 * Reads the session token string from a GetSessionCredential response; the token is looked up as a
 * required item and set once in the constructor, after which it cannot change.
 */
using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    public class GetSessionCredentialResponsePayload
    {
        public string SessionToken { get; }

        public GetSessionCredentialResponsePayload(List<Kmip.MessageObjects.ResponseBatchItem> responseItems)
        {
            var fetchReponse = KmipUtil.SelectItemByOperation(responseItems, KmipOperations.GetSessionCredential);

            SessionToken = KmipUtil.SelectItemByTagRequired<Kmip.MessageObjects.KmipTextStringItem>(fetchReponse.Payload.Value, KmipTags.SessionToken).Value;
        }
    }
}
