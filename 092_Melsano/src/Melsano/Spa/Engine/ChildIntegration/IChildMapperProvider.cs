/*
 * Declares a lookup that returns the child mapper for a child namespace string, with model types
 * constrained to the engine's subscription, access and user model bases.
 */
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;

namespace Melsano.Spa.Engine.ChildIntegration;

public interface IChildMapperProvider<TSubscriptionModel, TSubscriptionAccessModel, TUserModel, TRoles, TRootRoles>
    where TSubscriptionModel : EngineSubscriptionModel
    where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>
    where TUserModel : EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
{
    IChildMapper<TSubscriptionModel, TSubscriptionAccessModel, TUserModel, TRoles, TRootRoles> GetRequiredMapper(string childNamespace);
}
