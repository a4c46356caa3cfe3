/*
 * Response wrapper for ChangePassword that holds no data; its constructor only runs the operation
 * lookup on the batch items and ignores the result.
 */
using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    using MessageObjects;

    public class ChangePasswordResponsePayload
    {
        public ChangePasswordResponsePayload(List<ResponseBatchItem> responseItems)
        {
            KmipUtil.SelectItemByOperation(responseItems, KmipOperations.ChangePassword); //throw if error
        }
    }
}
