namespace Melsano.Commons.SecurityHeaders.Services
{
    /// <summary>
    /// A service for creating new <see cref="HeaderPolicySet"/>
    /// </summary>
    internal class HeaderPolicySetProvider : IHeaderPolicySetProvider
    {
        private IHeaderPolicySetOptionsProvider optionsProvider;
        private IHeaderPolicySetBuilder policyBuilder;

        /// <summary>
        /// Initializes a new <see cref="HeaderPolicySetProvider"/>.
        /// </summary>
        /// <param name="optionsProvider">A <see cref="IHeaderPolicySetOptionsProvider"/> for <see cref="Configuration.HeaderPolicySetOptions"/>.</param>
        /// <param name="policyBuilder">A <see cref="IHeaderPolicySetBuilder"/> for <see cref="HeaderPolicySet"/>.</param>
        public HeaderPolicySetProvider(IHeaderPolicySetOptionsProvider optionsProvider, IHeaderPolicySetBuilder policyBuilder)
        {
            this.optionsProvider = optionsProvider;
            this.policyBuilder = policyBuilder;
        }

        /// <inheritdoc/>
        public HeaderPolicySet GetHeaderPolicySet(string name)
        {
            // The set is rebuilt on every call and is not cached across requests.
            var options = optionsProvider.Get(name);
            return policyBuilder.Build(options);
        }
    }
}
