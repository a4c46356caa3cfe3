using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Datavalid.Api.Validation.V5.RequestFields
{
    /// <summary>
    /// QR code image from the CNH, written as base64 text. Each listed format is limited to 5 MB.
    /// Essencial true marks the QR code as essential for validating the CPF.
    /// </summary>
    public class QrCodeValidationV5
    {
        /// <summary>
        /// true: significa que o QrCode é essencial para validação dos dados do CPF informado; false: indica que o QrCode não é essencial para validação dos dados do CPF informado.
        /// </summary>
        public bool? Essencial { get; set; }
        /// <summary>
        /// Formato do arquivo a ser enviado para validação com o código QR.
        /// As mídias possuem restrições de tamanho de arquivo, listadas a seguir:
        /// JPG: 5MB
        /// PDF: 5MB
        /// PNG: 5MB
        /// RAW: 5MB
        /// </summary>
        public FormatoQrCodeV5? Formato { get; set; }
        /// <summary>
        /// A imagem deve ser codificada em Base64. Ex: Imagem convertida em base64
        /// </summary>
        public byte[] Base64 { get; set; }
    }
}
