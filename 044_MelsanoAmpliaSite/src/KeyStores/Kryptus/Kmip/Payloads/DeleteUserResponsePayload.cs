/*
 * Handles a delete-user response by looking up its DeleteUser batch item; no field is set from it.
 */
using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    public class DeleteUserResponsePayload
    {
        public DeleteUserResponsePayload(List<Kmip.MessageObjects.ResponseBatchItem> responseItems)
        {
            var deleteUserResponsePayload = KmipUtil.SelectItemByOperation(responseItems, KmipOperations.DeleteUser);
        }
    }
}
