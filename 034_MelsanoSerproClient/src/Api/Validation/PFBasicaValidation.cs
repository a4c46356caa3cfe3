/*
 * Input for the basic person validation, sent as JSON by SerproService. It holds personal data
 * fields, enum-typed status, nationality and document type, plus nested Endereco and Cnh objects.
 * Most null fields are dropped by the shared settings.
 */
using Melsano.SerproClient.Api.Result;
using Newtonsoft.Json;
using System;

namespace Melsano.SerproClient.Api.Validation
{
    public class PFBasicaValidation
    {
        public string Nome { get; set; }
        public SituacaoCpf? SituacaoCpf { get; set; }
        public DateTime? DataNascimento { get; set; }
        public string Sexo { get; set; }
        public Nacionalidade? Nacionalidade { get; set; }
        public string NomeMae { get; set; }
        public string NomePai { get; set; }
        public TipoDocumento? TipoDocumentoOrigem { get; set; }
        /// <summary>
        /// Include overrides the settings-wide Ignore, so these three document fields are written
        /// as explicit JSON null when unset instead of being left out.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Include)]
        public string NumeroDocumentoOrigem { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Include)]
        public string OrgaoExpedidorDocumentoOrigem { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Include)]
        public string UfExpedidorDocumentoOrigem { get; set; }
        public EnderecoValidation Endereco { get; set; }
        public CNHValidation Cnh { get; set; }
    }
}
