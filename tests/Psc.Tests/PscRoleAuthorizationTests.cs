/*
 * Checks RoleAuthorizationService.GetSubscriptionPermissions through a shared service instance.
 * Root roles go through onRoot with no subscription accesses against the root subscription.
 * Per-subscription roles come as SubscriptionAccessModel entries and are expected to grant nothing
 * outside the subscription they name.
 */
using Melsano.Psc.Api;
using Melsano.Psc.Api.Authorization;
using Melsano.Psc.Site.Services;
using Melsano.Spa.Engine;

namespace Psc.Tests;

/// <summary>
/// The admin endpoints of 031 ask for permissions on the root subscription (accounts: ManageUsers,
/// PSC applications: AdminRead, certificate reports: ApplicationReport/SubscriptionReport).
/// </summary>
public class PscRoleAuthorizationTests
{
    /// <summary>
    /// Built with a null argument and shared by every test; the permission lookups below run
    /// without it.
    /// </summary>
    private static readonly RoleAuthorizationService service = new(null!);

    /// <summary>
    /// With an empty access list, whatever the result holds comes from rootRoles alone, and no
    /// roles at all gives an empty result.
    /// </summary>
    private static IEnumerable<Permissions> onRoot(params RootRoles[] rootRoles)
        => service.GetSubscriptionPermissions(new List<SubscriptionAccessModel>(), rootRoles, SubscriptionSpecifier.Root);

    [Fact]
    public void RootRolesGrantTheAdminEndpointsByRank()
    {
        Assert.Contains(Permissions.ManageUsers, onRoot(RootRoles.Owner));
        Assert.DoesNotContain(Permissions.ManageUsers, onRoot(RootRoles.Contributor));
        Assert.Contains(Permissions.AdminRead, onRoot(RootRoles.Reader));
        Assert.DoesNotContain(Permissions.Write, onRoot(RootRoles.Reader));
        Assert.Empty(onRoot());
    }

    [Fact]
    public void SubscriptionRolesCountOnlyInTheirSubscription()
    {
        var sub = Guid.NewGuid();
        var accesses = new List<SubscriptionAccessModel> { new() { SubscriptionId = sub, Roles = new[] { Roles.Admin } } };
        Assert.Contains(Permissions.ManageUsers, service.GetSubscriptionPermissions(accesses, new RootRoles[0], new SubscriptionSpecifier(sub)));
        Assert.Empty(service.GetSubscriptionPermissions(accesses, new RootRoles[0], SubscriptionSpecifier.Root));
        Assert.Empty(service.GetSubscriptionPermissions(accesses, new RootRoles[0], new SubscriptionSpecifier(Guid.NewGuid())));
    }
}
