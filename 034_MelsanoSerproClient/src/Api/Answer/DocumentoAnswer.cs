using Newtonsoft.Json;

namespace Melsano.SerproClient.Api.Answer
{
    /// <summary>
    /// Unless TipoDocumento or the serializer settings add a string enum converter, Tipo is written
    /// as its underlying number. Null is written as JSON null.
    /// </summary>
    public class DocumentoAnswer
    {
        /// <summary>
        /// Tipo de documento informado.
        /// </summary>
        [JsonProperty("tipo")]
        public TipoDocumento? Tipo { get; set; }
        /// <summary>
        /// Número do documento informado.
        /// </summary>
        [JsonProperty("numero")]
        public string Numero { get; set; }
        /// <summary>
        /// Orgão expedidor do documento informado.
        /// </summary>
        [JsonProperty("orgaoExpedidor")]
        public string OrgaoExpedidor { get; set; }
        /// <summary>
        /// Unidade da Federação expedidora do documento (Ex.: SP, RJ e MG).
        /// </summary>
        [JsonProperty("ufExpedidor")]
        public string UfExpedidor { get; set; }
    }
}
