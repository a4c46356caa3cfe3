namespace Melsano.Signer.Api.Documents
{
    /// <summary>
    /// Common base for batch signing through a public ticket rather than an authenticated user.
    /// </summary>
    public abstract class BaseCreatePublicSignatureBatchRequest
    {
        /// <summary>
        /// Unique identifier of public signature
        /// </summary>
        public string Ticket { get; set; }
    }
}
