using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Signature;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Users
{

    /// <summary>
    /// Stored initials image, referenced by its storage id and mime type; both are required.
    /// </summary>
    public class SignatureInitialsImagePostRequest
    {

        /// <summary>
        /// Id do arquivo salvo no blob.
        /// </summary>
        [Required]
        public string ImageStorageId { get; set; }

        /// <summary>
        /// MimeType da imagem salva no blob.
        /// </summary>
        [Required]
        public string MimeType { get; set; }

    }

}
