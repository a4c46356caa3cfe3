/*
 * Outcome of completing authentication; Failure is nullable, so it can stay empty when Success is
 * true.
 */
namespace Melsano.TelreTo.Api.Authentication
{
    public class CompleteAuthenticationResponse
    {
        public bool Success { get; set; }
        public AuthenticationFailures? Failure { get; set; }
        public CertificateModel Certificate { get; set; }
        public ValidationResultsModel ValidationResults { get; set; }
    }
}
