/*
 * Create User request body: Value always emits all three items in this order: UserName as a text
 * string, UserType as an enumeration and EnforceOtp as a boolean tagged EnforceOTP. EnforceOtp
 * defaults to false.
 */
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;
using Newtonsoft.Json;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    public class CreateUserRequestPayload :
        RequestPayload
    {
        [JsonIgnore]
        public string UserName { get; set; }
        [JsonIgnore]
        public KmipUserTypes UserType { get; set; }
        [JsonIgnore]
        public bool EnforceOtp { get; set; }

        public override List<KmipObject> Value => new List<KmipObject>
        {
            new KmipTextStringItem(KmipTags.UserName, UserName),
            new KmipEnumerationItem(KmipTags.UserType, UserType),
            new KmipBooleanItem(KmipTags.EnforceOTP, EnforceOtp)
        };
    }
}
