/*
 * Fixes the generic application model to this API's subscription access model and role types,
 * adding no members.
 */
using Melsano.TelreTo.Api.Authorization;
using Melsano.Spa.Api.Applications;

namespace Melsano.TelreTo.Api.Applications
{
    public class ApplicationModel : Spa.Api.Applications.ApplicationModel<SubscriptionAccessModel, Roles, RootRoles>
    {

    }
}
