using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature
{
    /// <summary>
    /// Second step of certificate signing: the signature bytes plus the Token that links them to
    /// the started signature. For the byte array, Required rejects only null, so an empty array
    /// passes.
    /// </summary>
    public class CompleteSignatureRequest
    {
        /// <summary>
        /// The digital signature to be added to the file.
        /// </summary>
        [Required]
        public byte[] Signature { get; set; }

        /// <summary>
        /// The token returned by the signature certificate service
        /// /api/restful/Certificates/StartSignature. 
        /// This token is used to complete the digital signature process.
        /// </summary>
        [Required]
        public string Token { get; set; }

        /// <summary>
        /// The signature evidences about the signer and his signing environment
        /// </summary>
        public SignatureEvidencesFromClientModel Evidences { get; set; }

        /// <summary>
        /// If true, no email notifications will be sent to the document owner or author.
        /// </summary>
        public bool DisableNotifications { get; set; }
    }
}
