/*
 * Turns a failed permission check into a ForbiddenException. RequirePermissionAsync builds a
 * HasPermissionRequirement for the given permission with false as its second argument and runs it
 * through the authorization service against the user and resource. It returns normally only when
 * authorization succeeds.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;

namespace Melsano.Spa.Engine.Authorization;

public static class IAuthorizationServiceExtensions {

    public static async Task RequirePermissionAsync<TPermissions>(
            this IAuthorizationService authService,
            System.Security.Claims.ClaimsPrincipal user,
            object resource,
            TPermissions requiredPermission)
    {
        var authResult = await authService.AuthorizeAsync(user, resource, new HasPermissionRequirement<TPermissions>(requiredPermission, false));

        if (!authResult.Succeeded) {
            throw new ForbiddenException();
        }
    }
}
