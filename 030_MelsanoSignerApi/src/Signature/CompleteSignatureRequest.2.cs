using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature {
    /// <summary>
    /// Second step of a signature: the client returns the signed hash and the start token.
    /// </summary>
    public class CompleteSignatureRequest {

        /// <summary>
        /// Signed hash / Hash assinado
        /// </summary>
        [Required]
        public byte[] Signature { get; set; }

        /// <summary>
        /// Token obtained from method StartFastSignature
        /// </summary>
        [Required]
        public string Token { get; set; }

        /// <summary>
        /// Signature evidencies
        /// </summary>
        public SignatureEvidencesFromClientModel Evidences { get; set; }
        /// <summary>
        /// Defaults to false, so notifications are sent unless the client turns them off.
        /// </summary>
        public bool DisableNotifications { get; set; }
    }

    /// <summary>
    /// Result of completing a signature.
    /// </summary>
    public class CompleteSignatureResponse : IDocumentProcessingResult {
        /// <summary>
        /// Indicates if the signature was successful
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Indicates the validations performed during the signature process
        /// </summary>
        public ValidationResultsModel ValidationResults { get; set; }
        /// <summary>
        /// CloudSignatureSession is null unless a cloud signature session is returned.
        /// </summary>
        public CloudSignatureSessionHandleModel CloudSignatureSession { get; set; }
    }
}
