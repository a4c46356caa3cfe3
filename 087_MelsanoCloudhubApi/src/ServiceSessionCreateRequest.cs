/*
 * Request for creating a service session, with only the fields inherited from
 * SessionCreateBaseRequest.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Cloudhub.Api
{
    public class ServiceSessionCreateRequest : SessionCreateBaseRequest
    {
    }
}
