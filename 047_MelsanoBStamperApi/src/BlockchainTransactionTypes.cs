namespace Melsano.BStamper.Api
{
    /// <summary>
    /// Maps to the BlockchainTransactionTypes entity in the DBC
    /// </summary>
    public enum BlockchainTransactionTypes
    {
        /// <summary>
        /// Numbers must match the stored entity rows; do not renumber.
        /// </summary>
        DocumentStamp = 1,
        DocumentBatchStamp = 2,
        SignatureStamp = 3
    }
}
