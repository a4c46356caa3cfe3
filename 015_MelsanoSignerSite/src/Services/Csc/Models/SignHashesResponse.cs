/*
 * Signing reply; with no JsonProperty, Json.NET matches a property named signatures in any letter
 * case and reads each entry from a Base64 string.
 */
using System.Collections.Generic;

namespace Melsano.Signer.Site.Services.Csc.Models
{
    public class SignHashesResponse
    {
        public List<byte[]> Signatures { get; set; }
    }
}
