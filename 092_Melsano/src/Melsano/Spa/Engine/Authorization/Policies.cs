/*
 * Holds the engine's fixed authorization policy names and builds per-permission policy names. Also
 * defines an attribute that picks one of the two parent-integration policies.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;

namespace Melsano.Spa.Engine.Authorization;

public static class Policies {

    public const string HasBasicPermissions = "HasBasicPermissions";

    public const string EnsureParentIntegrationDisabledForAgents = "EnsureParentIntegrationDisabledForAgents";
    public const string EnsureParentIntegrationDisabledForUsers = "EnsureParentIntegrationDisabledForUsers";

    public static string FormatPolicyName<TPermissions>(HasPermissionRequirement<TPermissions> requirement) {
        return FormatPolicyName(requirement.RequiredPermission, requirement.OnRoot);
    }

    public static string FormatPolicyName<TPermissions>(TPermissions permission, bool onRoot) {
        var adminOrEmpty = onRoot ? "Admin" : "";
        // Example: a permission that formats as Read gives "HasReadPermission", or
        // "HasAdminReadPermission" when onRoot is true.
        return $"Has{adminOrEmpty}{permission}Permission";
    }
}

public class RequireParentIntegrationDisabledAttribute : AuthorizeAttribute {
    /// <summary>
    /// Passing true selects the EnsureParentIntegrationDisabledForAgents policy. Passing false, the
    /// default, selects EnsureParentIntegrationDisabledForUsers.
    /// </summary>
    public RequireParentIntegrationDisabledAttribute(bool requireAlsoForApplications = false)
        : base(requireAlsoForApplications ? Policies.EnsureParentIntegrationDisabledForAgents : Policies.EnsureParentIntegrationDisabledForUsers)
    {
    }
}
