/*
 * Raw bytes to upload; a null or zero-length array fails validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Uploads
{
    public class UploadBytesRequest
    {
        [Required]
        [MinLength(1)]
        public byte[] Bytes { get; set; }
    }
}
