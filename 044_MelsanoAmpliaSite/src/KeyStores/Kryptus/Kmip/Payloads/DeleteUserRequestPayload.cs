/*
 * Holds a username and user type and, on each read of Value, turns them into the two tagged KMIP
 * items of a delete-user request.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    public class DeleteUserRequestPayload : RequestPayload
    {
        [JsonIgnore]
        public string Username { get; set; }

        [JsonIgnore]
        public KmipUserTypes UserType { get; set; }

        public override List<Kmip.MessageObjects.KmipObject> Value
        {
            get
            {
                // Username goes first as a text string, then the user type as an enumeration.
                return new List<Kmip.MessageObjects.KmipObject>()
                {
                    new Kmip.MessageObjects.KmipTextStringItem(KmipTags.Username, Username),
                    new Kmip.MessageObjects.KmipEnumerationItem(KmipTags.UserType, UserType)
                };
            }
        }
    }
}
