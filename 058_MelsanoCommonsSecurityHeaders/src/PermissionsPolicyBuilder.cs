namespace Melsano.Commons.SecurityHeaders
{
    /// <summary>
    /// A builder for the permissions policy HTTP header.
    /// </summary>
    internal class PermissionsPolicyBuilder
    {
        /// <summary>
        /// Keyed by directive name, so adding the same directive again replaces the earlier one.
        /// </summary>
        private readonly Dictionary<string, PermissionsPolicyDirectiveBuilderBase> directives = new();

        /// <summary>
        /// Adds a permissions policy directive to the builder.
        /// </summary>
        /// <typeparam name="T">The type of permissions policy directive to add.</typeparam>
        /// <param name="directive">The permissions policy directive to add.</param>
        /// <returns>The permissions policy directive.</returns>
        internal T AddDirective<T>(T directive) where T : PermissionsPolicyDirectiveBuilderBase
        {
            directives[directive.Directive] = directive;
            return directive;
        }

        /// <summary>
        /// Creates the permissions policy HTTP header value.
        /// </summary>
        internal string Build()
        { 
            // Directives with no value build an empty string and are dropped, so the header never
            // holds empty entries or stray separators.
            return string.Join(", ", directives.Values.Select(x =>
            {
                return x.Build();
            }).Where(x => !string.IsNullOrEmpty(x)));
        }
    }
}
