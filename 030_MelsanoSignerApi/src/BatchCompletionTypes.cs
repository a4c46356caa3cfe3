namespace Melsano.Signer.Api
{
    /// <summary>
    /// Define the <see cref="Batch.CompletionType"/> field of a batch.
    /// </summary>
    public enum BatchCompletionTypes
    {
        /// <summary>
        /// Default batch.
        /// </summary>
        Standard,
        /// <summary>
        /// Batch to process and action on documents after they are signed with the Digital Signature as a Service (Cloud Signature Consortium)
        /// </summary>
        Csc
    }
}
