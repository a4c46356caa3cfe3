using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature
{
    /// <summary>
    /// Like CompleteSignatureRequest, but with the file to sign supplied as an UploadModel.
    /// </summary>
    public class CompleteFileSignatureRequest : CompleteSignatureRequest
    {
        /// <summary>
        /// The file to be signed.
        /// </summary>
        [Required]
        public UploadModel File { get; set; }
    }
}
