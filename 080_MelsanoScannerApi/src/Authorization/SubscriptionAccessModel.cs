/*
 * Binds the shared subscription access model to this API's Roles enum and adds nothing.
 */
using Melsano.Spa.Api.Authorization;

namespace Melsano.Scanner.Api.Authorization;

public class SubscriptionAccessModel : EngineSubscriptionAccessModel<Roles>
{
}
