/*
 * Adds a nullable RegistrationAuthorityFailure to the shared authority response.
 */
namespace Melsano.AmpliaRegNg.Api.Authorities.RegistrationAuthorities
{
    public class RegistrationAuthorityResponse : AuthorityBaseResponse
    {
        public RegistrationAuthorityFailure? Failure { get; set; }
    }
}
