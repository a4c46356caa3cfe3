using Microsoft.Extensions.Options;
using Melsano.Commons.SecurityHeaders.Configuration;

namespace Melsano.Commons.SecurityHeaders.Services
{
    /// <summary>
    /// A service for creating new <see cref="HeaderPolicySetOptions"/>
    /// </summary>
    internal class HeaderPolicySetOptionsProvider : IHeaderPolicySetOptionsProvider
    {
        private IOptionsSnapshot<HeaderPolicySetOptions> optionsSnapshot;

        /// <summary>
        /// Initializes a new <see cref="HeaderPolicySetOptionsProvider"/>.
        /// </summary>
        /// <param name="optionsSnapshot">An <see cref="IOptionsSnapshot{TOptions}"/> for <see cref="HeaderPolicySetOptions"/>.</param>
        public HeaderPolicySetOptionsProvider(IOptionsSnapshot<HeaderPolicySetOptions> optionsSnapshot)
        {
            this.optionsSnapshot = optionsSnapshot;
        }

        /// <inheritdoc/>
        public HeaderPolicySetOptions Get(string name)
        {
            // The snapshot caches per scope, so options are computed once per request for each
            // name. A name with no named configuration gives default options.
            return optionsSnapshot.Get(name);
        }
    }
}
