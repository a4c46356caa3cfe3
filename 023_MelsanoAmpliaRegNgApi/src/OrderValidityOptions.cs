namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Filter orders by validity
    /// </summary>
    public enum OrderValidityOptions
    {
        /// <summary>
        /// Filter by any validity option
        /// </summary>
        Any = 0,
        /// <summary>
        /// Filter only expired period orders
        /// </summary>
        Expired = 1,
        /// <summary>
        /// Filter only non expired period orders
        /// </summary>
        NotExpired = 2
    }
}
