using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace Melsano.Datavalid.Api.Validation.V5.RequestFields
{
    /// <summary>
    /// One fingerprint to check. Base64 holds raw bytes, and Newtonsoft.Json writes them as base64
    /// text. Size limits depend on Formato: WSQ up to 700 kB, JPG and PNG up to 5 MB.
    /// </summary>
    public class BiometryDigitalValidationV5
    {
        /// <summary>
        /// true: significa que a biometria é essencial para validação dos dados do CPF informado; false indica que a biometria facial não é essencial para validação dos dados do CPF informado.
        /// </summary>
        public bool? Essencial { get; set; }
        /// <summary>
        /// Posição da digital biométrica.
        /// </summary>
        public PosicaoV5? Posicao { get; set; }
        /// <summary>
        /// Formato do arquivo a ser enviado para biometria facial.
        /// As mídias possuem restrições de tamanho de arquivo, listadas a seguir:
        /// * WSQ: 700kb
        /// * JPG: 5MB
        /// * PNG: 5MB
        /// </summary>
        public FormatoBiometriaDigitalV5? Formato { get; set; }
        /// <summary>
        /// A imagem deve ser codificada em Base64. Ex: Imagem convertida em base64.
        /// </summary>
        public byte[] Base64 { get; set; }
    }
}
