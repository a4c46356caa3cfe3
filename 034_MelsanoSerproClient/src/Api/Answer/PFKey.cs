using Newtonsoft.Json;

namespace Melsano.SerproClient.Api.Answer
{
    /// <summary>
    /// Cpf is a string so that leading zeros in the 11 digits survive.
    /// </summary>
    public class PFKey
    {
        /// <summary>
        /// O número do CPF. Este campo deve conter somente números e ter 11 dígitos (com zeros não-significativos).
        /// </summary>
        [JsonProperty("cpf")]
        public string Cpf { get; set; }
    }
}
