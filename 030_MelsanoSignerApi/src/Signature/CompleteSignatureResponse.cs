/*
 * Holds the result of completing a signature: a success flag, validation results and an optional
 * handle to a cloud signature session.
 */
namespace Melsano.Signer.Api.Signature
{
    public class CompleteSignatureResponse : IDocumentProcessingResult
    {
        public bool Success { get; set; }
        public ValidationResultsModel ValidationResults { get; set; }
        public CloudSignatureSessionHandleModel CloudSignatureSession { get; set; }

    }

    /// <summary>
    /// Identifies a cloud signature session by id and key, with its expiry time and duration.
    /// </summary>
    public class CloudSignatureSessionHandleModel
    {
        public string SessionId { get; set; }
        public string Key { get; set; }
        public System.DateTime ExpiresAtUtc { get; set; }
        public int DurationMinutes { get; set; }
    }
}
