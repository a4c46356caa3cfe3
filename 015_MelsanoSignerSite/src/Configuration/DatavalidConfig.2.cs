using Melsano.Signer.Integrations.Melsano;
using Microsoft.AspNetCore;

namespace Melsano.Signer.Site.Configuration
{
    /// <summary>
    /// API configs for DataValid
    /// </summary>
    public class DatavalidConfig
    {
        /// <summary>
        /// Defaults to v3.
        /// </summary>
        public DatavalidApiVersions ApiVersion { get; set; } = DatavalidApiVersions.v3; // v3 as default API
        /// <summary>
        /// Facial-only validation is on by default; request tags are off by default.
        /// </summary>
        public bool UseFacialOnlyValidation { get; set; } = true;
        public bool AddSubscriptionIdAsRequestTag { get; set; } = false;
        public bool AddFlowActionIdAsRequestTag { get; set; } = false;
    }
}
