using Melsano.Commons.SecurityHeaders.Headers;

namespace Melsano.Commons.SecurityHeaders
{
    /// <summary>
    /// Defines information resulting from processing the configuration options.
    /// </summary>
    public class HeaderPolicySet : List<IHeaderPolicy>
    {
        /// <summary>
        /// The name of the default policy set.
        /// </summary>
        public const string DefaultName = "";
    }
}
