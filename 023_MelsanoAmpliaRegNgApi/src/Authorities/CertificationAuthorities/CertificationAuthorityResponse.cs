/*
 * Adds a nullable CertificationAuthorityFailure; null leaves no failure set.
 */
namespace Melsano.AmpliaRegNg.Api.Authorities.CertificationAuthorities
{
    public class CertificationAuthorityResponse : AuthorityBaseResponse
    {
        public CertificationAuthorityFailure? Failure { get; set; }
    }
}
