namespace Melsano.AmpliaRegNg.Site
{
    /// <summary>
    /// Claim types the site adds to its principals.
    /// </summary>
    public static class AppClaimTypes
    {
        /// <summary>
        /// Id of the order an issuer session token is bound to.
        /// </summary>
        public const string Order = "order_id";
    }
}
