namespace Melsano.Commons.SecurityHeaders
{
    /// <summary>
    /// The base class for permissions policy directives.
    /// </summary>
    public abstract class PermissionsPolicyDirectiveBuilderBase
    {
        /// <summary>
        /// Builds the policy for the permissions policy directive. 
        /// </summary>
        /// <returns>The policy for the permissions policy directive. </returns>
        internal abstract string Build();

        /// <summary>
        /// Initializes a new <see cref="PermissionsPolicyDirectiveBuilderBase"/>.
        /// </summary>
        /// <param name="directive">The <see cref="PermissionsPolicyDirective"/> to configure.</param>
        public PermissionsPolicyDirectiveBuilderBase(string directive)
        {
            // The name is used as given, both as the dictionary key and as the output prefix.
            Directive = directive;
        }

        /// <summary>
        /// Gets the <see cref="PermissionsPolicyDirective"/> associated with the policy.
        /// </summary>
        internal string Directive { get; }
    }
}
