namespace Melsano.Datavalid.Api.Validation.V5.RequestFields
{
    /// <summary>
    /// Face to check. Vivacidade true asks for a liveness test. Essencial true marks the face as
    /// essential for validating the CPF. The image bytes are written as base64 text.
    /// </summary>
    public class BiometryFaceLivenessValidationV5
    {
        /// <summary>
        /// true: significa que a biometria é essencial para validação dos dados do CPF informado; false indica que a biometria facial não é essencial para validação dos dados do CPF informado.
        /// </summary>
        public bool? Essencial { get; set; }
        /// <summary>
        /// true: Verificar vivacidade da face; false: Não verifica vivacidade da face.
        /// </summary>
        public bool? Vivacidade { get; set; }
        /// <summary>
        /// Formato do arquivo a ser enviado para biometria de vivacidade.
        /// As mídias possuem restrições de tamanho de arquivo, listadas a seguir:
        /// * JPG: 5MB
        /// * PDF: 5MB
        /// </summary>
        public FaceAnswerFormats? Formato { get; set; }
        /// <summary>
        /// A imagem deve ser codificada em Base64. Ex: Imagem convertida em base64.
        /// </summary>
        public byte[] Base64 { get; set; }
    }
}
