using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api
{
    /// <summary>
    /// References an image already uploaded by its Id and media type. Save is optional and defaults
    /// to false.
    /// </summary>
    public class ImageUploadModel
    {

        [Required]
        public string Id { get; set; }

        [Required]
        public string ContentType { get; set; }

        /// <summary>
        /// Indica se a imagem deve ser salva como padrão nas configurações da organização.
        /// </summary>
        public bool Save { get; set; }
    }

    /// <summary>
    /// Adds signature-only options on top of the base image: signer information overlay and centred
    /// text. Both default to false.
    /// </summary>
    public class SignatureImageUploadModel : ImageUploadModel
    {
        /// <summary>
        /// Indica se as informações do participante devem ser inseridas na imagem (nome, CPF e horário da assinatura).
        /// </summary>
        public bool ShowSignerInformation { get; set; }

        /// <summary>
        /// Centraliza o texto no centro da imagem caso o campo seja `true`.
        /// </summary>
        public bool AlignTextOnMiddle { get; set; }
    }

}
