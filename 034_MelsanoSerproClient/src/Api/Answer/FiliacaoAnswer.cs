using Newtonsoft.Json;

namespace Melsano.SerproClient.Api.Answer
{
    /// <summary>
    /// Both names are optional strings. Under default settings, an unset one is serialized as JSON
    /// null.
    /// </summary>
    public class FiliacaoAnswer
    {
        /// <summary>
        /// Nome informado da mãe do titular do CPF consultado.
        /// </summary>
        [JsonProperty("nomeMae")]
        public string NomeMae { get; set; }
        /// <summary>
        /// Nome informado do pai do titular do CPF consultado.
        /// </summary>
        [JsonProperty("nomePai")]
        public string NomePai { get; set; }
    }
}
