/*
 * Request and response for completing a file signature. The request adds a required upload to
 * CompleteSignatureRequest, and the response adds SignatureFileId.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature {
    public class CompleteFileSignatureRequest : CompleteSignatureRequest {
        [Required]
        public UploadModel File { get; set; }
    }

    public class CompleteFileSignatureResponse : CompleteSignatureResponse {
        public string SignatureFileId { get; set; }

        public CompleteFileSignatureResponse() {
        }

        /// <summary>
        /// Chains to the two-argument constructor with a null id, so SignatureFileId ends up null.
        /// </summary>
        public CompleteFileSignatureResponse(CompleteSignatureResponse response) : this(null, response) {
        }

        /// <summary>
        /// Takes Success and ValidationResults from response and leaves CloudSignatureSession null.
        /// </summary>
        public CompleteFileSignatureResponse(string signatureFileId, CompleteSignatureResponse response) {
            Success = response.Success;
            ValidationResults = response.ValidationResults;
            SignatureFileId = signatureFileId;
        }
    }
}
