using System.ComponentModel.DataAnnotations;

namespace FendaVan.Servicos.Api
{
    /// <summary>
    /// IDocumentSignatureService.FinishSignature Request Data, required by IDocumentService.FinishSignature
    /// </summary>
    public class CompleteSignatureRequest
    {
        /// <summary>
        /// Signed hash PKCS#7
        /// </summary>
        [Required]
        public byte[] Signature { get; set; }

        /// <summary>
        /// Prevents the execution of custom post-operations, such as order processing appending travel permits, invoking carimbo-e Web and so on. Used for notary-client signatures.
        /// </summary>
        public bool ClientSignature { get; set; }
    }
}
