/*
 * Change-password request body: Value emits OldPassword then NewPassword as text strings, in that
 * fixed order. The list is rebuilt on every read, so later property changes show up.
 */
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;
using Newtonsoft.Json;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    public class ChangePasswordRequestPayload :
        RequestPayload
    {
        [JsonIgnore]
        public string OldPassword { get; set; }
        [JsonIgnore]
        public string NewPassword { get; set; }

        public override List<KmipObject> Value => new List<KmipObject>
        {
            new KmipTextStringItem(KmipTags.OldPassword, OldPassword),
            new KmipTextStringItem(KmipTags.NewPassword, NewPassword)
        };
    }
}
