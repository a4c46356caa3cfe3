namespace Melsano.WebPki.CommonApi
{
    /// <summary>
    /// Define the trust arbitrator type accepted by Web PKI.
    /// </summary>
    public enum TrustArbitratorTypes
    {
        /// <summary>
        /// Uses the current OS platform resource that defines the trust arbitrator.
        /// </summary>
        TrustedRoot = 1,
        /// <summary>
        /// Uses a TSL defined by the url parameter to define the trust arbitrator.
        /// </summary>
        Tsl = 2,
        /// <summary>
        /// The provided trust arbitrator.
        /// </summary>
        Standard = 3
    }
}
