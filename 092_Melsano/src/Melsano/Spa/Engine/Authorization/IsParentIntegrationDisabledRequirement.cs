/*
 * Blocks some APIs while parent integration is enabled. The requirement carries a flag. The
 * handler reads ParentConfig once at construction and succeeds whenever integration is disabled.
 * When integration is enabled, it fails if the flag is set or the user has a "sub" claim, and
 * succeeds otherwise. For example, with Enabled true, the flag false and no "sub" claim, the
 * requirement still succeeds.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.Spa.Engine.Configuration;

namespace Melsano.Spa.Engine.Authorization;

public class IsParentIntegrationDisabledRequirement : IAuthorizationRequirement
{
    public bool RequireAlsoForApplications { get; private set; }

    public IsParentIntegrationDisabledRequirement(bool requireAlsoForApplications = false) {
        RequireAlsoForApplications = requireAlsoForApplications;
    }
}
public class IsParentIntegrationDisabledRequirementHandler : AuthorizationHandler<IsParentIntegrationDisabledRequirement> {

    ILogger<IsParentIntegrationDisabledRequirementHandler> logger;
    ParentConfig parentConfig;

    public IsParentIntegrationDisabledRequirementHandler(
            ILogger<IsParentIntegrationDisabledRequirementHandler> logger,
            IOptions<ParentConfig> parentConfig)
    {
        this.logger = logger;
        this.parentConfig = parentConfig.Value;
    }

    protected override Task HandleRequirementAsync(
            AuthorizationHandlerContext context,
            IsParentIntegrationDisabledRequirement requirement) {
        try {
            if (handleRequirement(context, requirement)) {
                context.Succeed(requirement);
            }
        } catch (System.Exception ex) {
            // The exception is logged but not rethrown, so an error leaves this requirement unmet
            // and the request is not failed with the exception.
            logger.LogError(ex, "Error handling IsParentIntegrationDisabledRequirementHandler requirement");
        }

        return Task.CompletedTask;
    }

    bool handleRequirement(
            AuthorizationHandlerContext context,
            IsParentIntegrationDisabledRequirement requirement) {

        if (parentConfig.Enabled) {
            // Setting the flag blocks every caller. Without it, only principals that carry a "sub"
            // claim are blocked.
            bool isApplicationScenario = requirement.RequireAlsoForApplications || context.User.HasClaim(c => c.Type == "sub");

            if (isApplicationScenario) {
                logger.LogInformation("This API cannot be used when parent integration is enabled");
                return false;
            }
        }

        return true;
    }
}
