using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Certificate order unlock reasons
    /// </summary>
    public enum OrderUnlockReasons
    {
        /// <summary>
        /// Other
        /// </summary>
        [Code("OTH")]
        Other = 100
    }
}
