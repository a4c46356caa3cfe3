/*
 * Produces the headers for one response. The selector picks a policy set name from the request,
 * the policy set provider builds that set, and every policy then writes into one shared result,
 * which the middleware later applies to the response.
 */
using Melsano.Commons.SecurityHeaders.Services;
using Melsano.Commons.SecurityHeaders.Headers;
using Microsoft.AspNetCore.Http;

namespace Melsano.Commons.SecurityHeaders.Services
{
    /// <summary>
    /// The default provider for custom headers.
    /// </summary>
    internal class CustomHeadersProvider : ICustomHeadersProvider
    {
        private readonly IHeaderPolicySetSelector headerPolicySetSelector;
        private readonly IHeaderPolicySetProvider headerPolicySetProvider;

        /// <summary>
        /// Initializes a new <see cref="CustomHeadersProvider"/>
        /// </summary>
        /// <param name="headerPolicySetSelector">The service for selection a header policy set.</param>
        /// <param name="headerPolicySetProvider">The service for getting header policy sets.</param>
        public CustomHeadersProvider(IHeaderPolicySetSelector headerPolicySetSelector, IHeaderPolicySetProvider headerPolicySetProvider)
        {
            this.headerPolicySetSelector = headerPolicySetSelector;
            this.headerPolicySetProvider = headerPolicySetProvider;
        }

        /// <inheritdoc/>
        public virtual CustomHeadersResult GetCustomHeaders(HttpContext context)
        {
            ArgumentNullException.ThrowIfNull(context);

            // With no name stored in the request items, the selector returns the default name,
            // which is the empty string.
            var policySetName = headerPolicySetSelector.GetPolicySetName(context);

            var policySet = headerPolicySetProvider.GetHeaderPolicySet(policySetName);

            var customHeaders = new CustomHeadersResult();

            // Policies run in the list order that the policy set builder gave them.
            foreach (var policy in policySet)
            {
                // Scoped policies also get the HTTP context, so they can use data from the current
                // request; the other policies see only the result.
                if (policy is IScopedHeaderPolicy scopedHeaderPolicy)
                {
                    scopedHeaderPolicy.Apply(customHeaders, context);
                }
                else
                {
                    policy.Apply(customHeaders);
                }
            }

            return customHeaders;
        }
    }
}
