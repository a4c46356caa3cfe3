/*
 * Reply to a service session creation, carrying service info and an authentication URL.
 */
namespace Melsano.Cloudhub.Api
{
    public class ServiceSessionCreateResponse : TrustServiceAuthParametersModel
    {
    }
}
