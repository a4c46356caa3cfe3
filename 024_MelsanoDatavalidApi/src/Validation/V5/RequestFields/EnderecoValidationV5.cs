using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Datavalid.Api.Validation.V5.RequestFields
{
    /// <summary>
    /// Address on the CNH. Every part is free text except Uf.
    /// </summary>
    public class EnderecoValidationV5
    {
        /// <summary>
        /// Logradouro
        /// </summary>
        public string Logradouro { get; set; }
        /// <summary>
        /// Número do endereço
        /// </summary>
        public string Numero { get; set; }
        /// <summary>
        /// Complemento
        /// </summary>
        public string Complemento { get; set; }
        /// <summary>
        /// Bairro
        /// </summary>
        public string Bairro { get; set; }
        /// <summary>
        /// CEP
        /// </summary>
        public string Cep { get; set; }
        /// <summary>
        /// Município
        /// </summary>
        public string Municipio { get; set; }
        /// <summary>
        /// Writes the state as its text name rather than its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public Uf? Uf { get; set; }
    }
}
