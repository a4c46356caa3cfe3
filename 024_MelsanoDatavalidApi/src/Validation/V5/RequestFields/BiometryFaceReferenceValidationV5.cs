namespace Melsano.Datavalid.Api.Validation.V5.RequestFields
{
    /// <summary>
    /// Reference face to compare against. Unlike the liveness object, it has no Essencial or
    /// Vivacidade flags.
    /// </summary>
    public class BiometryFaceReferenceValidationV5
    {
        /// <summary>
        /// Formato do arquivo a ser enviado para biometria de face referência.        
        /// As mídias possuem restrições de tamanho de arquivo, listadas a seguir:
        /// * WSQ: 700kb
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
