/*
 * Defines a user discovery body that adds two CPF/CNPJ fields to the client id and secret it
 * inherits from ClientAuthenticatedRequest.
 */
using Newtonsoft.Json;

namespace Melsano.Pki.BrazilTrustServices.Models
{
    internal class UserDiscoveryRequest : ClientAuthenticatedRequest
    {
        [JsonProperty("user_cpf_cnpj")]
        public string UserCpfCnpj { get; set; }

        [JsonProperty("val_cpf_cnpj")]
        public string ValCpfCnpj { get; set; }
    }
}
