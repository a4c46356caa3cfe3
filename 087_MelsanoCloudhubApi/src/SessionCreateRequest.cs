/*
 * Session creation request that adds an optional identifier type to the base fields.
 */
namespace Melsano.Cloudhub.Api
{
    public class SessionCreateRequest : SessionCreateBaseRequest
    {
        public IdentifierTypes? IdentifierType { get; set; }
    }
}
