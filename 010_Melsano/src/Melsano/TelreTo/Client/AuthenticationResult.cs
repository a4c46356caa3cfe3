using Melsano.TelreTo.Api.Authentication;

namespace Melsano.TelreTo.Client
{
    /// <summary>
    /// The result of a certificate-based authentication.
    /// </summary>
    public class AuthenticationResult
    {
        /// <summary>
        /// Indicates whether the authentication was successful.
        /// </summary>
        public bool Success { get; }

        /// <summary>
        /// Code indicating which failure occurred in the authentication. If the authentication was successful, this property is null.
        /// </summary>
        public AuthenticationFailures? Failure { get; }

        /// <summary>
        /// The certificate used in the authentication. If the authentication failed, this property is null.
        /// </summary>
        public PKCertificate Certificate { get; }

        /// <summary>
        /// The certificate path validation results.
        /// </summary>
        public ValidationResults ValidationResults { get; }

        /// <summary>
        /// Certificate and ValidationResults stay null when the response omits them, so callers
        /// must check before use.
        /// </summary>
        internal AuthenticationResult(CompleteAuthenticationResponse response)
        {
            Success = response.Success;
            Failure = response.Failure;
            if (response.Certificate != null)
            {
                // Wraps the returned certificate model in a PKCertificate.
                Certificate = new PKCertificate(response.Certificate);
            }
            if (response.ValidationResults != null)
            {
                ValidationResults = new ValidationResults(response.ValidationResults);
            }
        }
    }
}
