/*
 * Carries the result of completing a file signature and adds the id of the signature file it
 * produced.
 */
namespace Melsano.Signer.Api.Signature
{
    public class CompleteFileSignatureResponse : CompleteSignatureResponse
    {
        /// <summary>
        /// The id of the signature file generated.
        /// </summary>
        public string SignatureFileId { get; set; }

        public CompleteFileSignatureResponse() : base() { }
        /// <summary>
        /// Passes null as the signature file id to the two-argument constructor.
        /// </summary>
        public CompleteFileSignatureResponse(CompleteSignatureResponse response): this(null, response) { }
        /// <summary>
        /// Copies Success and ValidationResults from the given response, so response must not be
        /// null.
        /// </summary>
        public CompleteFileSignatureResponse(string signatureFileId, CompleteSignatureResponse response)
        {
            Success = response.Success;
            ValidationResults = response.ValidationResults;
            SignatureFileId = signatureFileId;
        }
    }
}
