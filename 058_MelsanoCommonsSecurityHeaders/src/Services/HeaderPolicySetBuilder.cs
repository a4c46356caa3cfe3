/*
 * Turns one set of header options into an ordered list of header policies. Each header option
 * group is checked in turn, and only a group that reports a value adds a policy, which that
 * header's own static builder creates. The order set here is the order in which the custom headers
 * provider applies the policies.
 */
using Melsano.Commons.SecurityHeaders.Configuration;
using Melsano.Commons.SecurityHeaders.Headers;

namespace Melsano.Commons.SecurityHeaders.Services
{
    /// <summary>
    /// The default HeaderPolicySet builder service for security headers.
    /// </summary>
    internal class HeaderPolicySetBuilder : IHeaderPolicySetBuilder
    {
        /// <summary>
        /// Builds a <see cref="HeaderPolicySet"/>.
        /// </summary>
        /// <param name="securityHeaders">The security headers configuration.</param>
        /// <returns>The header policy set configuration.</returns>
        public HeaderPolicySet Build(HeaderPolicySetOptions securityHeaders)
        {
            var headerPolicySet = new HeaderPolicySet();

            // When disabled, the set stays empty, so the provider returns an empty result and the
            // middleware neither sets nor removes any header.
            if (securityHeaders.Enabled)
            {
                addPolicy(headerPolicySet, securityHeaders.Csp, ContentSecurityPolicyHeader.Build);
                addPolicy(headerPolicySet, securityHeaders.ReferrerPolicy, ReferrerPolicyHeader.Build);
                addPolicy(headerPolicySet, securityHeaders.RemoveHeaders, RemoveHeadersPolicy.Build);
                addPolicy(headerPolicySet, securityHeaders.StrictTransportSecurity, StrictTransportSecurityHeader.Build);
                addPolicy(headerPolicySet, securityHeaders.PermissionsPolicy, PermissionsPolicyHeader.Build);
                addPolicy(headerPolicySet, securityHeaders.XContentTypeOptions, XContentTypeOptionsHeader.Build);
                addPolicy(headerPolicySet, securityHeaders.XFrameOptions, XFrameOptionsHeader.Build);
                addPolicy(headerPolicySet, securityHeaders.CrossOriginEmbedder, CrossOriginEmbedderPolicyHeader.Build);
                addPolicy(headerPolicySet, securityHeaders.CrossOriginResource, CrossOriginResourcePolicyHeader.Build);
                addPolicy(headerPolicySet, securityHeaders.CrossOriginOpener, CrossOriginOpenerPolicyHeader.Build);
            }
            
            return headerPolicySet;
        }

        /// <summary>
        /// The builder delegate is called only when the options report a value, so a header that
        /// has no configuration never produces a policy.
        /// </summary>
        private static void addPolicy<T>(HeaderPolicySet policySet, T options, Func<T, IHeaderPolicy> policyBuilder)
            where T : IHeaderOptions
        {
            if (options.HasValue)
            {
                policySet.Add(policyBuilder(options));
            }
        }
    }
}
