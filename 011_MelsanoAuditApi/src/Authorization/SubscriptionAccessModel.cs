/*
 * Engine subscription access entry, typed with this API's Roles enum.
 */
using Melsano.Spa.Api.Authorization;

namespace Melsano.Audit.Api.Authorization
{
    public class SubscriptionAccessModel : EngineSubscriptionAccessModel<Roles>
    {
    }
}
