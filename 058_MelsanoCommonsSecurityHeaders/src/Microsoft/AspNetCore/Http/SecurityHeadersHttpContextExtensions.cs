namespace Microsoft.AspNetCore.Http
{
    /// <summary>
    /// Extensions for the HTTP context class.
    /// </summary>
    public static class SecurityHeadersHttpContextExtensions
    {
        /// <summary>
        /// Sets the name of header policy set for the request.
        /// </summary>
        /// <param name="httpContext">The HTTP context of the request.</param>
        /// <param name="policySetName">The name of header policy set to apply to the request.</param>
        public static void SetHeaderPolicySet([System.Diagnostics.CodeAnalysis.NotNull] this HttpContext httpContext, [System.Diagnostics.CodeAnalysis.NotNull] string policySetName)
        {
            ArgumentNullException.ThrowIfNull(httpContext);
            ArgumentNullException.ThrowIfNull(policySetName);
            // Overwrites any earlier choice, so the last caller before the response starts decides
            // the policy set.
            httpContext.Items["Melsano.Commons.SecurityHeaders.PolicySetName"] = policySetName;
        }

        /// <summary>
        /// Gets the nam of the header policy set for the request, which is defined by the attribute.
        /// </summary>
        /// <param name="httpContext">The HTTP context of the request.</param>
        /// <returns>The name of the header policy set, if defined.</returns>
        public static string GetHeaderPolicySet([System.Diagnostics.CodeAnalysis.NotNull] this HttpContext httpContext)
        {
            ArgumentNullException.ThrowIfNull(httpContext);

            // A missing key means no endpoint picked a set and the caller falls back to the
            // default.
            if (!httpContext.Items.TryGetValue("Melsano.Commons.SecurityHeaders.PolicySetName", out object nonceObj))
            {
                return null;
            }

            // A value of another type gives null instead of throwing.
            return nonceObj as string;
        }

        /// <summary>
        /// Gets or generates a cryptographically secure nonce.
        /// </summary>
        /// <param name="httpContext">The HTTP context of the request.</param>
        /// <returns>The cryptographically secure nonce for insertion into the response contents and headers.</returns>
        public static string GetOrGenerateCspNonce(this HttpContext httpContext)
        {
            // Reuses the nonce so the header and every inline tag in the same response carry the
            // same value.
            if (httpContext.Items.TryGetValue("Melsano.Commons.SecurityHeaders.CspNonce", out var nonceObj)
                && nonceObj is string cachedNonce)
            {
                return cachedNonce;
            }

            // Generate a cryptographically secure random number for the nonce as a lowercase hex string
            // https://developer.mozilla.org/en-US/docs/Web/HTTP/CSP
            byte[] nonceBytes = new byte[16];
            // A cryptographic generator, because a predictable nonce would let injected scripts
            // guess it.
            using (var nonceRandom = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                nonceRandom.GetBytes(nonceBytes);
                // 16 bytes become 32 lowercase hex characters.
                var cspNonce = Convert.ToHexString(nonceBytes).ToLower();
                httpContext.Items["Melsano.Commons.SecurityHeaders.CspNonce"] = cspNonce;

                return cspNonce;
            }
        }
    }
}
