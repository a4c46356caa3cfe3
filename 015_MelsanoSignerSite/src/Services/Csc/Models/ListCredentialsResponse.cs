/*
 * Reply to the credential list call; CredentialIds is null if the credentialIDs field is absent.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.Signer.Site.Services.Csc.Models
{
    public class ListCredentialsResponse
    {
        [JsonProperty("credentialIDs")]
        public List<string> CredentialIds { get; set; }
    }
}
