/*
 * Input for the facial validation. It matches the basic validation's fields and adds a
 * BiometriaFacial block carrying the face image bytes. Nullable and reference fields left unset
 * are dropped from the JSON, except the three marked Include.
 */
using Melsano.SerproClient.Api.Result;
using Newtonsoft.Json;
using System;

namespace Melsano.SerproClient.Api.Validation
{
    public class PFFacialValidation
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
        /// Include overrides the settings-wide Ignore, so these document fields are sent as
        /// explicit null when unset.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Include)]
        public string NumeroDocumentoOrigem { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Include)]
        public string OrgaoExpedidorDocumentoOrigem { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Include)]
        public string UfExpedidorDocumentoOrigem { get; set; }
        public EnderecoValidation Endereco { get; set; }
        public CNHValidation Cnh { get; set; }
        public BiometryFaceLivenessValidation BiometriaFacial { get; set; }
    }
}
