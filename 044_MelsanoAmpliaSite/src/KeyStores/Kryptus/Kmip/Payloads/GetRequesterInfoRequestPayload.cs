/*
 * Builds a GetRequesterInfo request that asks for three fields about the calling user: user name,
 * type and active status.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    public class GetRequesterInfoRequestPayload : RequestPayload
    {
        public override List<Kmip.MessageObjects.KmipObject> Value
        {
            get
            {
                // All three items share the RequesterInfo tag and differ only in their enumeration
                // value; no property feeds them, so the payload is constant.
                return new List<Kmip.MessageObjects.KmipObject>
                {
                    new Kmip.MessageObjects.KmipEnumerationItem(KmipTags.RequesterInfo, KmipRequesterInfo.UserName),
                    new Kmip.MessageObjects.KmipEnumerationItem(KmipTags.RequesterInfo, KmipRequesterInfo.Type),
                    new Kmip.MessageObjects.KmipEnumerationItem(KmipTags.RequesterInfo, KmipRequesterInfo.ActiveStatus),
                };
            }
        }
    }
}
