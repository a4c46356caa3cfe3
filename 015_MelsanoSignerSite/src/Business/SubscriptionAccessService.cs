/*
 * Manages a user's access to a subscription: creating or updating the user with a role set,
 * removing all roles, queuing background access updates and sending welcome mail.
 * CreateOrUpdateUserAsync rejects owned subscriptions, validates the request, and finds or creates
 * the participant. It rewrites user info only when this subscription created that user, then
 * applies the roles. DeleteAsync guards against removing the last administrator and clears roles
 * and records an event in one transaction; it enqueues an IUpdateUsersAccessJob only after commit.
 */
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Notifications;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;

using Microsoft.EntityFrameworkCore;

using Microsoft.Extensions.Options;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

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
    private readonly SocialNameFormatter socialNameFormatter;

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
        IJobScheduler jobScheduler,
        SocialNameFormatter socialNameFormatter)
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
        this.socialNameFormatter = socialNameFormatter;
    }

    private async Task validateUserAsync(OrganizationUserPostRequest user, Subscription subscription)
    {
        // A null request records a model error and calls EnsureValidModel before returning.
        if (user == null)
        {
            business.AddModelError("User", "User information is required");
            business.EnsureValidModel();
            return;
        }

        // Identifier fields are validated unless multiple identifiers per user is enabled and the
        // request gives no identifier type.
        var validateIdentifier = !identifierScopeConfig.Value.EnableMultipleIdentifiersPerUser
            || user.IdentifierType != null;
        if (user.Id != null)
        {
            var existingUser = await userRepository.SelectByIdAsync(user.Id.Value)
                ?? throw exception.Api(ErrorCodes.UserNotFound, new { userId = user.Id });

            // An existing user's details are validated only in the case where
            // CreateOrUpdateUserAsync later writes them: updates by subscription are allowed and
            // this subscription created the user.
            if (appGeneralConfig.Value.AllowUserInfoUpdateBySubscription
                && existingUser.CreatedBySubscriptionId == subscription.Id)
            {
                userService.ValidateUserRequest(user, validateIdentifier);
            }
        }
        else
        {
            userService.ValidateUserRequest(user, validateIdentifier);
        }

        business.EnsureValidModel();
    }

    public async Task<User> CreateOrUpdateUserAsync(Subscription subscription, OrganizationUserPostRequest request, bool allowRemoveLastAdmin = false)
    {
        // Subscriptions with an owner reject user changes before any validation or lookup.
        if (subscription.OwnerId != null)
        {
            throw exception.Api(ErrorCodes.ProhibitedUserModification);
        }

        await validateUserAsync(request, subscription);

        var user = await userService.FindOrCreateParticipantAsync(request, subscription,
            disablePendingActionNotifications: false, addedToOrganization: true, createIfNotFoundOnGrant: true);

        // When the formatter reports the requested name as the name shown for this user, it is
        // swapped for the stored user.Name, so the info update below writes back the stored name.
        if (socialNameFormatter.IsShownNameOf(user, request.Name))
        {
            request.Name = user.Name;
        }
        // Signer is always granted, and each AccessProfile flag adds one role; Administrator plus
        // Operator gives [Signer, Administrator, Operator].
        var roles = new List<Roles> { Roles.Signer };
        if (request.AccessProfile != null)
        {
            if (request.AccessProfile.Administrator)
                roles.Add(Roles.Administrator);
            if (request.AccessProfile.Manager)
                roles.Add(Roles.Manager);
            if (request.AccessProfile.Operator)
                roles.Add(Roles.Operator);
        }

        if (appGeneralConfig.Value.AllowUserInfoUpdateBySubscription
            && user.CreatedBySubscriptionId == subscription.Id)
        {
            var userUpdateRequest = modelConverter.ToUserUpdate(request);
            // With multiple identifiers per user, the update carries the user's current identifier
            // and a null type instead of the request's values.
            if (identifierScopeConfig.Value.EnableMultipleIdentifiersPerUser)
            {
                userUpdateRequest.Identifier = user.Identifier;
                userUpdateRequest.IdentifierType = null;
            }
            await userService.UpdateUserInfoAsync(user, subscription, userUpdateRequest);
        }

        // Roles are applied for every user, whether or not their info was updated.
        await business.UpdateSubscriptionAccessAsync(user, subscription, roles, allowRemoveLastAdmin);

        return user;
    }

    public async Task DeleteAsync(Guid subscriptionId, Guid userId, bool allowRemoveLastAdmin = false)
    {
        var sa = await subscriptionAccessRepository.SelectBySubscriptionAndUserIdAsync(subscriptionId, userId);
        if (sa == null)
            throw exception.Api(ErrorCodes.UserNotFound, new { userId });

        // Only removing an administrator triggers the last-admin check, and callers can skip it
        // with allowRemoveLastAdmin.
        if (!allowRemoveLastAdmin
            && sa.Roles.Contains(Roles.Administrator))
        {
            await ensureNotLastAdministratorAsync(subscriptionId, userId);
        }

        // The access record is emptied of roles, not deleted, and the removal hook, audit event
        // and save share one transaction.
        using var transaction = await dbContext.Database.BeginTransactionAsync();
        sa.Roles = new List<Roles>();
        await business.OnSubscriptionAccessRemovedAsync(userId, subscriptionId);

        business.AddEntityEvent(EventTypes.SubscriptionAccessUpdate, EntityTypes.User, userId,
            new SubscriptionSpecifier(subscriptionId), "Removed all roles");

        await dbContext.SaveChangesAsync();

        await transaction.CommitAsync();
        // Queued after commit, so no job is queued when any earlier step throws.
        jobScheduler.Enqueue<IUpdateUsersAccessJob>(j => j.RunUpdateSubscriptionAccess(subscriptionId, userId, JobCancellationToken.Null));
    }

    public async Task UpdateSubscriptionAccessAsync(Guid subscriptionId, List<Guid> usersIds)
    {
        // Queues one access update job per id in the list, duplicates included; nothing is saved
        // here.
        usersIds.ForEach(id =>
        {
            jobScheduler.Enqueue<IUpdateUsersAccessJob>(j => j.RunUpdateSubscriptionAccess(subscriptionId, id, JobCancellationToken.Null));
        });
    }

    private async Task ensureNotLastAdministratorAsync(Guid subscriptionId, Guid userId)
    {
        // The count is given the user being removed, and zero refuses the removal with
        // SubscriptionMustContinueHaveAdminAccount.
        var administratorsCount = await subscriptionAccessRepository.CountAdministratorsAsync(subscriptionId, userId);
        if (administratorsCount == 0)
        {
            throw exception.Api(ErrorCodes.SubscriptionMustContinueHaveAdminAccount);
        }
    }

    public async Task SendWelcomeNotificationAsync(Subscription subscription, Guid userId)
    {
        SubscriptionAccess accessSubscription =
            await subscriptionAccessRepository.SelectBySubscriptionAndUserIdAsync(subscription.Id, userId);

        // An access record whose RoleFlags is 0 is reported the same way as a missing one.
        if (accessSubscription == null || accessSubscription.RoleFlags == 0)
        {
            throw exception.Api(ErrorCodes.UserNotFound);
        }

        await userService.SendWelcomeEmailAsync(userId, subscription.Name, subscription.Id);
    }
}
