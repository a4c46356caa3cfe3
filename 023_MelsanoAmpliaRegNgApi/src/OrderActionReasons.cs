using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Order action reasons
    /// </summary>
    public enum OrderActionReasons
    {
        /// <summary>
        /// Other
        /// </summary>
        [Code("OTH")]
        Other = 1,
    }
}
