namespace Melsano.Amplia.Api.Certificates
{
    /// <summary>
    /// Response from start request. If successful, the response data will not be null, and the completion request can be sent afterwards.
    /// Otherwise, some error returns from the start and completion requests.
    /// </summary>
    public class StartAgreementSignatureResponse
    {
        /// <summary>
        /// The session handle for the agreement signature operation.
        /// The completion operation will reference this session handle when requesting the completion of the signature operation.
        /// </summary>
        public string Session { get; set; }

        /// <summary>
        /// The model of the agreement document.
        /// </summary>
        public ToSignDocumentModel Model { get; set; }
    }
}
