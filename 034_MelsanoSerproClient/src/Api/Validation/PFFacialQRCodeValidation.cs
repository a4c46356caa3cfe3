/*
 * Input for the facial validation with QR code. It has the same person, address and license fields
 * as the other validation inputs, plus a QRCode block and a face block. Here Nacionalidade is a
 * plain string rather than an enum.
 */
using Newtonsoft.Json;
using System;

namespace Melsano.SerproClient.Api.Validation
{
    public class PFFacialQRCodeValidation
    {
        public string Nome { get; set; }
        public SituacaoCpf? SituacaoCpf { get; set; }
        public DateTime? DataNascimento { get; set; }
        public string Sexo { get; set; }
        public string Nacionalidade { get; set; }
        public string NomeMae { get; set; }
        public string NomePai { get; set; }
        public TipoDocumento? TipoDocumentoOrigem { get; set; }
        /// <summary>
        /// Include overrides the settings-wide Ignore, so these three fields appear as explicit
        /// null when unset.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Include)]
        public string NumeroDocumentoOrigem { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Include)]
        public string OrgaoExpedidorDocumentoOrigem { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Include)]
        public string UfExpedidorDocumentoOrigem { get; set; }
        public EnderecoValidation Endereco { get; set; }
        public CNHValidation Cnh { get; set; }
        /// <summary>
        /// An explicit JsonProperty name is kept as given, because the default naming strategies do
        /// not override specified names, so this is always sent as "qrcode".
        /// </summary>
        [JsonProperty("qrcode")]
        public QRCodeValidation QRCode { get; set; }
        public BiometryFaceLivenessValidation BiometriaFacial { get; set; }
    }
}
