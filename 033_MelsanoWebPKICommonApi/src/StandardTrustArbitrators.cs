namespace Melsano.WebPki.CommonApi
{
    /// <summary>
    /// Define the standard trust arbitrators accepted by Web PKI.
    /// </summary>
    public enum StandardTrustArbitrators
    {
        /// <summary>
        /// The Brazilian PKI (ICP-Brasil) trust arbitrator.
        /// </summary>
        PkiBrazil = 1,
        /// <summary>
        /// The Italian PKI (Infocert) trust arbitrator.
        /// </summary>
        PkiItaly = 2,
        /// <summary>
        /// The Peruvian PKI trust arbitrator.
        /// </summary>
        PkiPeru = 3,
        /// <summary>
        /// The Microsoft Windows trust arbitrator.
        /// </summary>
        Windows = 4
    }
}
