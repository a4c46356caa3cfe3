using System.ComponentModel.DataAnnotations;

namespace FendaVan.Servicos.Api
{
    /// <summary>
    /// IDocumentSignatureService.StartSignature Request Data, required by IDocumentService.StartSignature
    /// </summary>
    public class StartSignatureRequest
    {
        /// <summary>
        /// ICP-Brasil certificate to be used for the signature
        /// </summary>
        [Required]
        public byte[] Certificate { get; set; }

        /// <summary>
        /// Prevents the execution of custom post-operations, such as order processing appending travel permits, invoking carimbo-e Web and so on. Used for notary-client signatures.
        /// </summary>
        public bool ClientSignature { get; set; }
    }
}
