namespace Melsano.Commons.SecurityHeaders
{
    /// <summary>
    /// A type representing a policy for a particular permissions policy directive.
    /// </summary>
    public class PermissionsPolicyDirectiveBuilder : PermissionsPolicyDirectiveBuilderBase
    {
        /// <summary>
        /// Stored already formatted, with keywords bare and origins quoted.
        /// </summary>
        internal List<string> Sources { get; } = new List<string>();

        /// <summary>
        /// Initializes a new <see cref="PermissionsPolicyDirectiveBuilder"/>.
        /// </summary>
        /// <param name="directive">The <see cref="PermissionsPolicyDirective"/> to configure.</param>
        public PermissionsPolicyDirectiveBuilder(string directive) : base(directive) { }

        /// <summary>
        /// Gets or sets a user defined custom value for the directive.
        /// </summary>
        internal string CustomValue { get; set; }

        private bool blockResources { get; set; }

        private bool allowAllResources { get; set; }

        /// <summary>
        /// Gets whether a source has been defined for the directive.
        /// </summary>
        internal bool HasValue => Sources.Any()
            || blockResources
            || allowAllResources
            || !string.IsNullOrWhiteSpace(CustomValue);

        /// <summary>
        /// Creates the policy for the directive. 
        /// </summary>
        /// <returns>The policy.</returns>
        internal override string Build()
        {
            // The checks run in priority order: a custom value first, then all, then listed
            // sources, then none. For example, calling None after Self still gives "name=(self)".
            if(!string.IsNullOrWhiteSpace(CustomValue))
            {
                return getPolicy(CustomValue);
            }

            if (allowAllResources)
            {
                // Gives "name=*" with no parentheses.
                return getPolicy("*");
            }

            if(Sources.Any())
            {
                return getPolicy($"({string.Join(" ", Sources)})");
            }

            if(blockResources)
            {
                // An empty list blocks the feature in every context.
                return getPolicy($"()");
            }

            // Empty output tells the policy builder to leave this directive out.
            return string.Empty; 
        }

        private string getPolicy(string value)
        {
            return Directive + "=" + value;
        }

        /// <summary>
        /// Allows all resources of the type defined by the directive.
        /// </summary>
        public void All() => allowAllResources = true;

        /// <summary>
        /// Blocks all resources of the type defined by the directive.
        /// </summary>
        public void None() => blockResources = true;

        /// <summary>
        /// Adds <c>self</c> to the list of allowed domains. This keyword supersedes <c>*</c> wildcard declarations.
        /// </summary>
        /// <returns>The policy builder.</returns>
        public PermissionsPolicyDirectiveBuilder Self()
        {
            Sources.Add("self");
            return this;
        }

        /// <summary>
        /// Adds <c>src</c> to the list of allowed domains. This keyword supersedes <c>*</c> wildcard declarations and <see cref="Self"/>.
        /// The allowlist must only contain a single origin and can't contain multiple origins.
        /// </summary>
        /// <returns></returns>
        public PermissionsPolicyDirectiveBuilder Src()
        {
            Sources.Add("src");
            return this;
        }

        /// <summary>
        /// Adds the specified domain to the list of allowed domains.
        /// </summary>
        /// <param name="uri">The uri of the allowed domain.</param>
        /// <returns>The permissions policy directive builder.</returns>
        /// <exception cref="ArgumentException">The uri was null or whitespace.</exception>
        public PermissionsPolicyDirectiveBuilder For(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
            {
                throw new ArgumentException("Uri may not be null or empty", nameof(uri));
            }

            // Origins go in quotes, while keywords added by Self and Src stay bare.
            Sources.Add($"\"{uri}\"");
            return this;
        }

        /// <summary>
        /// Adds the specified domains to the list of allowed domains.
        /// </summary>
        /// <param name="uris">The uris of the allowed domains.</param>
        /// <returns>The permissions policy directive builder.</returns>
        public PermissionsPolicyDirectiveBuilder For(IEnumerable<string> uris)
        {
            // Throws on the first blank uri and keeps the ones added before it.
            foreach(var uri in uris)
            {
                For(uri);
            }
            return this;
        }
    }
}
