using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Uploads
{
    /// <summary>
    /// Describes an upload: its id, its size in bytes and its digest.
    /// </summary>
    public class UploadBytesModel
    {

        /// <summary>
        /// Upload ID
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Quantidade de bytes no Upload
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Hash do Upload calculado
        /// </summary>
        public string Digest { get; set; }

    }


    /// <summary>
    /// Raw bytes to upload; there must be at least one byte.
    /// </summary>
    public class UploadBytesRequest
    {

        /// <summary>
        /// Bytes da requisição
        /// </summary>
        [Required]
        [MinLength(1)]
        public byte[] Bytes { get; set; }

    }

}
