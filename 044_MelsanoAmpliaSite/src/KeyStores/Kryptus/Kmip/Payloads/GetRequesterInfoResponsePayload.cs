/*
 * Reads the calling user's name, user type and active status from a GetRequesterInfo response. All
 * three are looked up as required items and are set once in the constructor, which leaves the
 * object read-only.
 */
using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    public class GetRequesterInfoResponsePayload
    {
        public string UserName { get; }
        public KmipUserTypes UserType { get; }
        public bool ActiveStatus { get; }

        public GetRequesterInfoResponsePayload(List<Kmip.MessageObjects.ResponseBatchItem> responseItems)
        {
            var getResponseBatchItem = KmipUtil.SelectItemByOperation(responseItems, KmipOperations.GetRequesterInfo);

            UserName = KmipUtil.SelectItemByTagRequired<Kmip.MessageObjects.KmipTextStringItem>(getResponseBatchItem.Payload.Value, KmipTags.UserName).Value;
            // The user type arrives as an enumeration item and is parsed into KmipUserTypes.
            UserType = KmipUtil.ParseEnumeration<KmipUserTypes>(KmipUtil.SelectItemByTagRequired<Kmip.MessageObjects.KmipEnumerationItem>(getResponseBatchItem.Payload.Value, KmipTags.UserType));
            ActiveStatus = KmipUtil.SelectItemByTagRequired<Kmip.MessageObjects.KmipBooleanItem>(getResponseBatchItem.Payload.Value, KmipTags.ActiveStatus).Value;

        }
    }
}
