using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Extensions;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;

using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System.Linq.Expressions;

namespace Melsano.Signer.Site.Business;

public class SubscriptionAccessService
{
    private readonly AppDbContext dbContext;
    private readonly SubscriptionAccessRepository subscriptionAccessRepository;
    private readonly UserRepository userRepository;
    private readonly UserService userService;
    private readonly BusinessService business;
    private readonly ExceptionBuilder exception;
    private readonly IdentifierHandlerProvider identifierHandlerProvider;
    private readonly IOptions<AppGeneralConfig> appGeneralConfig;
    private readonly IOptions<IdentifierScopeConfig> identifierScopeConfig;
    private readonly ModelConverter modelConverter;
    private readonly IJobScheduler jobScheduler;

    public SubscriptionAccessService(
        AppDbContext dbContext,
        SubscriptionAccessRepository subscriptionAccessRepository,
        UserRepository userRepository,
        UserService userService,
        BusinessService business,
        ExceptionBuilder exception,
        IdentifierHandlerProvider identifierHandlerProvider,
        IOptions<AppGeneralConfig> appGeneralConfig,
        IOptions<IdentifierScopeConfig> identifierScopeConfig,
        ModelConverter modelConverter,
        IJobScheduler jobScheduler)
    {
        this.dbContext = dbContext;
        this.subscriptionAccessRepository = subscriptionAccessRepository;
        this.userRepository = userRepository;
        this.userService = userService;
        this.business = business;
        this.exception = exception;
        this.identifierHandlerProvider = identifierHandlerProvider;
        this.appGeneralConfig = appGeneralConfig;
        this.identifierScopeConfig = identifierScopeConfig;
        this.modelConverter = modelConverter;
        this.jobScheduler = jobScheduler;
    }

    /// <summary>
    /// Throws for an unknown user id and for invalid request data.
    /// </summary>
    private async Task validateUserAsync(OrganizationUserPostRequest user, Subscription subscription)
    {
        if (user == null)
        {
            business.AddModelError("User", "User information is required");
        }
        else
        {
            // Identifier validation is skipped when users may hold several identifiers.
            var validateIdentifier = !identifierScopeConfig.Value.EnableMultipleIdentifiersPerUser;

            if (user.Id != null)
            {
                var userEntity = await userRepository.SelectByIdAsync(user.Id.Value);
                if (userEntity == null)
                {
                    // An unknown id is an error, not a request to create a new user.
                    throw exception.Api(ErrorCodes.UserIdNotExists, new { Id = user.Id });
                }

                // An existing user's fields are validated only when they will be written, which is
                // under the same condition used later in CreateOrUpdateUserAsync; otherwise the
                // request only assigns roles.
                if (appGeneralConfig.Value.AllowUserInfoUpdateBySubscription &&
                    userEntity.CreatedBySubscriptionId == subscription.Id)
                {
                    userService.ValidateUserRequest(user, validateIdentifier);
                }
            }
            else
            {
                userService.ValidateUserRequest(user, validateIdentifier);
            }
        }

        // A null request records a model error instead of throwing, so the error is raised here
        // together with any other validation errors.
        business.EnsureValidModel();
    }

    public async Task<User> CreateOrUpdateUserAsync(Subscription subscription, OrganizationUserPostRequest request, bool allowRemoveLastAdmin = false)
    {
        // Ensures that this is not a subscription owner. Users associated with this specific subscription
        // only will be created themed as participants (Agents).
        if (subscription.OwnerId != null)
        {
            throw exception.Api(ErrorCodes.InvalidSubscriptionOwnerInvitation);
        }

        await validateUserAsync(request, subscription);

        var user = await userService.FindOrCreateParticipantAsync(request, subscription, false, true, true);

        // Every member gets Viewer, and the access profile flags only add roles on top of it. A
        // null profile or all flags false gives Viewer alone, which replaces any roles the user
        // held before.
        var roles = new List<Roles> { Roles.Viewer };

        if (request.AccessProfile != null)
        {
            if (request.AccessProfile.Administrator) roles.Add(Roles.Administrator);
            if (request.AccessProfile.Manager) roles.Add(Roles.Manager);
            if (request.AccessProfile.Operator) roles.Add(Roles.Operator);
        }        

        // Personal data is changed only for users this same subscription created, so a
        // subscription cannot edit people who came from elsewhere.
        if (appGeneralConfig.Value.AllowUserInfoUpdateBySubscription &&
            user.CreatedBySubscriptionId == subscription.Id)
        {
            var updateRequest = modelConverter.ToUserUpdate(request);

            if (identifierScopeConfig.Value.EnableMultipleIdentifiersPerUser)
            {
                // From documentation:
                // If empty, uses the existent identifier, not being possible to fully change the identifier assigned to the user, 
                // and this property can contain a new CPF, email or phone number.
                // If null, also uses the existent identifier and its respective type, where the existent identifier is kept but URL is changed.
                updateRequest.Identifier = user.Identifier;
                // With multiple identifiers enabled, the current identifier is kept and the type
                // is cleared, so this update never replaces the user's identifier.
                updateRequest.IdentifierType = null;
            }

            await userService.UpdateUserInfoAsync(user, subscription, updateRequest);
        }

        await business.UpdateSubscriptionAccessAsync(user, subscription, roles, allowRemoveLastAdmin);

        return user;
    }    

    public async Task DeleteAsync(Guid subscriptionId, Guid userId, bool allowRemoveLastAdmin = false)
    {
        var sa = await subscriptionAccessRepository.SelectBySubscriptionAndUserIdAsync(subscriptionId, userId);
        if (sa == null)
        {
            throw exception.Api(ErrorCodes.UserIdNotExists, new { Id = userId });
        }

        // The last-administrator check runs only when the removed access holds the Administrator
        // role; a non-admin removal never needs it.
        if (!allowRemoveLastAdmin && sa.Roles.Contains(Roles.Administrator))
        {
            await ensureNotLastAdministratorAsync(subscriptionId, userId);
        }
        // Users are not physically removed since they may have participated in documents.
        // Therefore roles are just removed, so the user is not able to access the subscription.
        // Since the user is still present in database, the email will remain unavailable (unique), which is the expectation
        using var transaction = await dbContext.Database.BeginTransactionAsync();

        // Roles are cleared rather than the row deleted, so an access with an empty role list
        // counts as removed; SendWelcomeNotificationAsync treats RoleFlags == 0 the same way.
        sa.Roles = new List<Roles>(); // This will make it soft deleted

        await business.OnSubscriptionAccessRemovedAsync(userId, subscriptionId);
        business.AddEntityEvent(EventTypes.SubscriptionAccessRemoved, EntityTypes.User, userId, new SubscriptionSpecifier(subscriptionId), "Removed all roles");

        await dbContext.SaveChangesAsync();        
        await transaction.CommitAsync();

        // Accesses the subscriptions to determine if there are 0 subscriptions assigned.
        // In this case, the user will be automatically requested to create a subscription
        // when signing in from now on
        // Done after the commitment, since the job might be immediate, so the changes must be there
        jobScheduler.Enqueue<IUpdateUsersAccessJob>(j => j.RunUpdateSubscriptionAccess(subscriptionId, userId, JobCancellationToken.Null));
    }

    public async Task UpdateSubscriptionAccessAsync(Guid subscriptionId, List<Guid> usersIds)
    {
        // Each user gets its own job. An empty list queues nothing.
        usersIds.ForEach(id => jobScheduler.Enqueue<IUpdateUsersAccessJob>(j => j.RunUpdateSubscriptionAccess(subscriptionId, id, JobCancellationToken.Null)));
    }    

    private async Task ensureNotLastAdministratorAsync(Guid subscriptionId, Guid userId)
    {
        // The count excludes the given user, so zero means this user is the only administrator
        // left and removing them would leave the subscription with none.
        var administratorsCount = await subscriptionAccessRepository.CountAdministratorsAsync(subscriptionId, userId);
        if (administratorsCount == 0)
        {
            throw exception.Api(ErrorCodes.CannotRemoveLastSubscriptionAdministrator);
        }
    }

    public async Task SendWelcomeNotificationAsync(Subscription subscription, Guid userId)
    {
        var subscriptionAccess = await subscriptionAccessRepository.SelectBySubscriptionAndUserIdAsync(subscription.Id, userId);
        // An access with no roles has been removed, so it is reported as if the user did not
        // exist.
        if (subscriptionAccess == null || subscriptionAccess.RoleFlags == 0)
        {
            throw exception.Api(ErrorCodes.UserIdNotExists);
        }

        await userService.SendWelcomeEmailAsync(userId, subscription.Name, subscription.Id);
    }
}
