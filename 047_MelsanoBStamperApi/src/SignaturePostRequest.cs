using System.Collections.Generic;
using Newtonsoft.Json;

namespace Melsano.BStamper.Api
{
    public class SignaturePostRequest : HashPostRequest
    {
        /// <summary>
        /// Newtonsoft.Json rejects the request when this property is absent from the JSON.
        /// </summary>
        [JsonRequired]
        /// <summary>
        /// List with signer and timestamp authority certificates.
        /// </summary>
        public List<byte[]> SignerAndTsaCertificates { get; set; }
    }
}
