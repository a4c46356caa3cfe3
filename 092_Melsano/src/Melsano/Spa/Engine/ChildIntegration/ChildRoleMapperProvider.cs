/*
 * Chooses how a parent site's users, subscriptions and roles are translated for a child site. The
 * provider returns the injected mapper whose ChildNamespace equals the requested one, returns the
 * built-in mapper when no namespace is given, and otherwise fails with a NotFound API error. The
 * built-in mapper copies subscription and user fields across and turns each typed role into its
 * ToString text.
 */
using Melsano.Spa.Api;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;

namespace Melsano.Spa.Engine.ChildIntegration;

/// <summary>
/// The mapper for a child site's namespace: a registered <see cref="IChildMapper{TSubscriptionModel,TSubscriptionAccessModel,TUserModel,TRoles,TRootRoles}"/>
/// with that namespace, or, for no namespace, <see cref="ChildRoleMapper{TSubscriptionModel,TSubscriptionAccessModel,TUserModel,TRoles,TRootRoles}"/>
/// which passes the roles on by name. An unknown namespace is an API error.
/// </summary>
public class ChildRoleMapperProvider<TSubscriptionModel, TSubscriptionAccessModel, TUserModel, TErrorCodes, TRoles, TRootRoles>
    : IChildMapperProvider<TSubscriptionModel, TSubscriptionAccessModel, TUserModel, TRoles, TRootRoles>
    where TSubscriptionModel : EngineSubscriptionModel
    where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>
    where TUserModel : EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
{
    private readonly IEnumerable<IChildMapper<TSubscriptionModel, TSubscriptionAccessModel, TUserModel, TRoles, TRootRoles>> mappers;
    /// <summary>
    /// One instance per provider, returned for every null or empty namespace and created here
    /// rather than injected with the others.
    /// </summary>
    private readonly ChildRoleMapper<TSubscriptionModel, TSubscriptionAccessModel, TUserModel, TRoles, TRootRoles> defaultMapper = new();

    public ChildRoleMapperProvider(IEnumerable<IChildMapper<TSubscriptionModel, TSubscriptionAccessModel, TUserModel, TRoles, TRootRoles>> mappers)
    {
        this.mappers = mappers;
    }

    public IChildMapper<TSubscriptionModel, TSubscriptionAccessModel, TUserModel, TRoles, TRootRoles> GetRequiredMapper(string? childNamespace)
    {
        // Null and empty both select the default mapper, so no injected mapper can be reached with
        // an empty namespace.
        if (string.IsNullOrEmpty(childNamespace))
        {
            return defaultMapper;
        }
        // The match is an exact, case-sensitive string comparison; if two mappers share a
        // namespace, the first in the enumeration wins.
        return mappers.FirstOrDefault(m => m.ChildNamespace == childNamespace)
            ?? throw new ApiException<TErrorCodes>(CommonErrorCodes.NotFound.Cast<TErrorCodes>(), $"No child mapper for namespace '{childNamespace}'");
    }
}

/// <summary>
/// Passes roles to the child by their names.
/// </summary>
public class ChildRoleMapper<TSubscriptionModel, TSubscriptionAccessModel, TUserModel, TRoles, TRootRoles>
    : IChildMapper<TSubscriptionModel, TSubscriptionAccessModel, TUserModel, TRoles, TRootRoles>
    where TSubscriptionModel : EngineSubscriptionModel
    where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>
    where TUserModel : EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
{
    /// <summary>
    /// The provider hands this mapper out directly for a missing namespace rather than finding it
    /// through this value.
    /// </summary>
    public string ChildNamespace => null!;

    /// <summary>
    /// Roles are converted to strings, while ParentRoles are copied as they are, not recomputed.
    /// </summary>
    public EngineSubscriptionAccessModel<string> GetChildSubscriptionAccessModel(TSubscriptionAccessModel subAccess) => new()
    {
        SubscriptionId = subAccess.SubscriptionId,
        Roles = GetChildRoles(subAccess).ToList(),
        ParentRoles = subAccess.ParentRoles,
    };

    /// <summary>
    /// Returns the same instance unchanged.
    /// </summary>
    public EngineSubscriptionModel GetChildSubscriptionModel(TSubscriptionModel subscription) => subscription;

    /// <summary>
    /// A null RootRoles or a null subAccesses becomes an empty list instead of throwing; each
    /// access is converted by GetChildSubscriptionAccessModel.
    /// </summary>
    public EngineUserModel<EngineSubscriptionAccessModel<string>, string> GetChildUserModel(TUserModel userModel, IEnumerable<TSubscriptionAccessModel> subAccesses) => new()
    {
        Id = userModel.Id,
        Subject = userModel.Subject,
        Name = userModel.Name,
        EmailAddress = userModel.EmailAddress,
        IsLocked = userModel.IsLocked,
        ParentId = userModel.ParentId,
        RootRoles = GetChildRootRoles(userModel.RootRoles ?? Enumerable.Empty<TRootRoles>()).ToList(),
        ParentRootRoles = userModel.ParentRootRoles,
        Subscriptions = (subAccesses ?? Enumerable.Empty<TSubscriptionAccessModel>()).Select(GetChildSubscriptionAccessModel).ToList(),
    };

    /// <summary>
    /// Each root role becomes its ToString text: an enum member Admin becomes "Admin", so the child
    /// must know roles by these names.
    /// </summary>
    public IEnumerable<string> GetChildRootRoles(IEnumerable<TRootRoles> rootRoles) => rootRoles.Select(r => r!.ToString()!);

    public IEnumerable<string> GetChildRoles(TSubscriptionAccessModel subAccess) => (subAccess.Roles ?? Enumerable.Empty<TRoles>()).Select(r => r!.ToString()!);

    /// <summary>
    /// Null parent roles are shown as an empty sequence.
    /// </summary>
    public IEnumerable<string> GetParentRolesToDisplay(TSubscriptionAccessModel subAccess) => subAccess.ParentRoles ?? Enumerable.Empty<string>();
}
