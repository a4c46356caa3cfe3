namespace Melsano.Datavalid.Api.Validation.RequestFields
{
    /// <summary>
    /// Face image with its format. Formato is not nullable, so an unset value sends JPG, the first
    /// member.
    /// </summary>
    public class FaceAnswer
    {
        /// <summary>
        /// Descrição a ser utilizada no N52 do arquivo de integração da biometria com o NSEC para CIN.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Formatos permitidos: JPG, PDF e PNG
        /// </summary>
        public FaceAnswerFormats Formato { get; set; }
        /// <summary>
        /// Imagem da face codificada em base64
        /// </summary>
        public byte[] Base64 { get; set; }
    }
}
