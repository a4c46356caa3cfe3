/*
 * Credential id list from the CSC list call, read from the camelCase credentialIDs field.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Services.Ascertia.Models
{
    public class ListCredentialsResponse
    {
        [JsonProperty("credentialIDs")]
        public List<string> CredentialIds { get; set; }
    }
}
