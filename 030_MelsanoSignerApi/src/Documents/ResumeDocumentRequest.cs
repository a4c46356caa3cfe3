/*
 * Single-document resume request with one flag, RemoveExpirationDate, false unless set.
 */
namespace Melsano.Signer.Api.Documents
{
    public class ResumeDocumentRequest
    {
        public bool RemoveExpirationDate { get; set; }
    }
}
