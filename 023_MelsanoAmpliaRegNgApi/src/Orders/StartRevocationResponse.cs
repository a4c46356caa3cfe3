/*
 * Revocation start result with failures, the next State, a revocation request letter URL, a
 * nullable ExpiresIn and the subject authentication result.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class StartRevocationResponse: FailableResponse<StartRevocationFailures>
    {
        public string State { get; set; }
        public string RevocationRequestLetterUrl { get; set; }
        public int? ExpiresIn { get; set; }
        public SubjectAuthenticationResult AuthenticationResult { get; set; }
    }
}
