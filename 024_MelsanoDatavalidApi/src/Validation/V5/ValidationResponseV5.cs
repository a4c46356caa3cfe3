using Melsano.Datavalid.Api.Validation.V5.ResponseFields;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.Datavalid.Api.Validation.V5
{
    /// <summary>
    /// Top-level V5 result. Every member is nullable, so a section the request did not cover stays
    /// null. The QrCode key is fixed as "qrcode" whatever naming settings the serializer uses.
    /// </summary>
    public class ValidationResponseV5
    {
        /// <summary>
        /// Indica se o CPF informado está disponível na RFB.
        /// </summary>
        public bool? RfbExiste { get; set; }

        /// <summary>
        /// Indica se o número de registro da CNH está cadastrado na Senatran.
        /// Se esse campo for falso, todos os campos de Senatran./senatran.cnh serão nulos.
        /// </summary>
        public bool? CnhExiste { get; set; }

        /// <summary>
        /// Informações obtidas e validadas com a Receita Federal do Brasil
        /// </summary>
        public RfbResultV5 Rfb { get; set; }

        /// <summary>
        /// Informações obtidas e validadas com a Carteira Nacional de Habilitação (CNH)
        /// </summary>
        public CnhResultV5 Cnh { get; set; }

        /// <summary>
        /// Informações obtidas e validadas com a biometria facial
        /// </summary>
        public FaceLivenessResultV5 BiometriaFacial { get; set; }

        /// <summary>
        /// Informações obtidas e validadas com as digitais biométricas.
        /// </summary>
        public List<BiometryDigitalResultV5> BiometriaDigital { get; set; }

        /// <summary>
        /// Informações obtidas e validadas com o código QR da CNH.
        /// </summary>
        [JsonProperty("qrcode")]
        public QrCodeResultV5 QrCode { get; set; }

    }
}
