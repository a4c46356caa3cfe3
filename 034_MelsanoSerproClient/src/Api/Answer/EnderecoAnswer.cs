using Newtonsoft.Json;

namespace Melsano.SerproClient.Api.Answer
{
    /// <summary>
    /// Every part is a string with no validation here, so Numero, Cep and Uf are sent exactly as
    /// set. For example, a CEP given with a hyphen keeps it. Under default settings, unset parts go
    /// out as JSON null.
    /// </summary>
    public class EnderecoAnswer
    {
        /// <summary>
        /// Logradouro do endereço.
        /// </summary>
        [JsonProperty("logradouro")]
        public string Logradouro { get; set; }
        /// <summary>
        /// Número do endereço.
        /// </summary>
        [JsonProperty("numero")]
        public string Numero { get; set; }
        /// <summary>
        /// Complemento do endereço.
        /// </summary>
        [JsonProperty("complemento")]
        public string Complemento { get; set; }
        /// <summary>
        /// Bairro do endereço.
        /// </summary>
        [JsonProperty("bairro")]
        public string Bairro { get; set; }
        /// <summary>
        /// Código de Endereçamento Postal do endereço.
        /// </summary>
        [JsonProperty("cep")]
        public string Cep { get; set; }
        /// <summary>
        /// Município do endereço.
        /// </summary>
        [JsonProperty("municipio")]
        public string Municipio { get; set; }
        /// <summary>
        /// Unidade da Federação do endereço (Ex.: SP, RJ e MG).
        /// </summary>
        [JsonProperty("uf")]
        public string Uf { get; set; }
    }
}
