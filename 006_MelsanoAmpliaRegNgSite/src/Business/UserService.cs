using System.Security.Principal;
using System.Threading.Tasks;
using Grant.Id.Api.Applications;
using Grant.Id.Client;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Authorization;
using Melsano.AmpliaRegNg.Api.Users;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Validators;
using Melsano.Spa.Api.Authorization;
using Microsoft.EntityFrameworkCore;


namespace Melsano.AmpliaRegNg.Site.Business;

public class UserService
{
    private readonly GrantIdUserService grantIdUserService;
    private readonly AppDbContext dbContext;
    private readonly BusinessService business;
    private readonly SubscriptionAccessRepository subscriptionAccessRepository;
    private readonly BusinessService businessService;
    private readonly RequestContext requestContext;
    private readonly UserRepository userRepository;
    private readonly EntitiesRepository entitiesRepository;
    private readonly ModelConverter mc;
    private readonly RoleAuthorizationService roleAuthorizationService;


    public UserService(
        GrantIdUserService grantIdUserService,
        AppDbContext dbContext,
        BusinessService business,
        SubscriptionAccessRepository subscriptionAccessRepository,
        BusinessService businessService,
        RequestContext requestContext,
        UserRepository userRepository,
        EntitiesRepository entitiesRepository,
        ModelConverter mc,
        RoleAuthorizationService roleAuthorizationService)
    {
        this.grantIdUserService = grantIdUserService;
        this.dbContext = dbContext;
        this.business = business;
        this.subscriptionAccessRepository = subscriptionAccessRepository;
        this.businessService = businessService;
        this.requestContext = requestContext;
        this.userRepository = userRepository;
        this.entitiesRepository = entitiesRepository;
        this.mc = mc;
        this.roleAuthorizationService = roleAuthorizationService;
    }

    /// <summary>
    /// Only a root request subscription may carry RootRoles. With no request subscription, the
    /// pattern does not match and the check passes.
    /// </summary>
    private void validateBaseUserRequest(BaseUserRequest request)
    {
        if (requestContext.RequestSubscription is {IsRoot: false} && request.RootRoles != null)
        {
            throw new ApiException(ErrorCodes.SubscriptionIsNotRoot,
                "Subscription must be root to specify RootRoles");
        }
    }

    /// <summary>
    /// Creates a new user with the specified information and associates it with the given subscription, if provided.
    /// </summary>
    /// <remarks>If a subscription is specified in <paramref name="request"/>, the user is created with
    /// access to that subscription. If not, the user is created with no subscription access. All user information is
    /// validated before creation, and the operation ensures that the user is properly linked to the relevant Grant.Id
    /// account.</remarks>
    /// <param name="request">The request containing the details of the user to create, including identifier, name, birth date, contact
    /// information, subscription, and an optional predefined user. Cannot be null.</param>
    /// <returns>The newly created user entity.</returns>
    public async Task<User> CreateUserAsync(CreateUserRequest request)
    {
        validateBaseUserRequest(request);

        // The identifier is matched against both existing Grant.Id users and pending invitations.
        // Null means neither exists.
        var grantUser = await grantIdUserService.FindUserOrInvitationByUsernameAsync(request.Identifier);

        if (grantUser == null)
        {
            throw new ApiException(ErrorCodes.UserNotFoundInGrantId, $"User {request.Identifier} not found in Grant.Id");
        }

        // This saves the user row and an Activated event right away, because the confirmed path
        // needs user.Subject. Any linking failure below must therefore delete the row explicitly.
        var user = await createUserAsync(request, grantUser);

        try
        {
            GrantIdResult<bool> result;
            // An unconfirmed entry gets a new application user, created from name and identifier.
            // A confirmed one has its subject linked by email. Both outcomes become a
            // GrantIdResult<bool>.
            if (!grantUser.Confirmed)
            {
                var createRequest = createApplicationCreateUserRequest(request);
                var createUserResult = await grantIdUserService.CreateUserAsync(createRequest);
                result = createUserResult.Success ? GrantIdResult.Ok(true) : GrantIdResult.Fail<bool>(createUserResult.Error!);
            }
            else
            {
                result = await grantIdUserService.SetSubjectToUserEmailAsync(grantUser.Email, user.Subject);
            }

            if (!result.Success)
            {
                // The ApiException thrown here is also caught by the catch below, which runs the
                // delete a second time before rethrowing.
                await dbContext.Users.Where(u => u.Id == user.Id).ExecuteDeleteAsync();
                throw new ApiException(ErrorCodes.GrantIdError,
                    $"Error linking Grant.Id user {grantUser.Id} to user {user.Id}. User removed from database with success.",
                    new Exception(result.Error!.Message));
            }
        }
        catch (Exception ex)
        {
            await dbContext.Users.Where(u => u.Id == user.Id).ExecuteDeleteAsync();
            // An ApiException from the failure branch is rethrown unchanged. Any other exception
            // is wrapped as GrantIdError with the original as its inner exception.
            if (ex is ApiException)
                throw;
            
            throw new ApiException(ErrorCodes.GrantIdError,
                $"Error linking Grant.Id user {grantUser.Id} to user {user.Id}. User removed from database with success.",
                ex);
        }

        // Access and contact are handled only after Grant.Id linking has succeeded.
        var access = await setUserAccessAsync(user, request);

        if (access != null)
        {
            if (request.Contact != null)
            {
                access.FillContact(request.Contact);
            }
        }

        if (requestContext.RequestSubscription != null)
        {
            entitiesRepository.AddEvent(requestContext.Agent, EventTypes.Activated, user);
        }

        await dbContext.SaveChangesAsync();

        return user;
    }

    /// <summary>
    /// Associates the specified user with the request subscription, updating access information as needed.
    /// </summary>
    /// <remarks>If the request subscription is root and the request specifies root roles, the user's root
    /// roles are updated. If the subscription is not root and has a database identifier, the method associates the user
    /// with the subscription and ensures access information exists. If neither subscription context applies, no access
    /// information is created or updated.</remarks>
    /// <param name="user">The user to associate with the request subscription. Cannot be null.</param>
    /// <param name="request">The request containing subscription and role information used to update user access. Cannot be null.</param>
    /// <returns>A task that represents the asynchronous operation. The task result is the <see cref="SubscriptionAccess"/>
    /// object representing the user's access to the subscription, or null if the request subscription is not valid for
    /// access creation.</returns>
    private async Task<SubscriptionAccess?> setUserAccessAsync(User user, BaseUserRequest request)
    {
        // A root subscription without RootRoles falls through to the DbSubscriptionId branch. With
        // no request subscription at all, nothing is created and null is returned.
        if (requestContext.RequestSubscription.HasValue)
        {
            if (requestContext.RequestSubscription.Value.IsRoot && request.RootRoles != null)
            {
                user.RootRoles = request.RootRoles;
            }
            else if (requestContext.RequestSubscription.Value.DbSubscriptionId.HasValue)
            {
                var subscription = await businessService.GetSubscriptionAsync(requestContext.RequestSubscription.Value.DbSubscriptionId.Value);

                // An existing access row is reused, so repeated calls do not create duplicates.
                var access = await subscriptionAccessRepository.SelectBySubscriptionAndUserIdAsync(subscription.Id, user.Id);
                if (access == null)
                {
                    access = subscriptionAccessRepository.CreateEmpty(subscription, user);
                }

                return access;
            }
        }

        return null;
    }

    private async Task<User> createUserAsync(CreateUserRequest userRequest, GrantUserModel grantUser)
    {
        // RootRoles come from the request only when the request subscription is root. Otherwise,
        // or when the request omits them, the list is empty.
        var rootRoles =
            (requestContext.RequestSubscription?.IsRoot == true)
                ? userRequest.RootRoles ?? new List<RootRoles>()
                : new List<RootRoles>();

        var user = new User
        {
            Id = Guid.NewGuid(),
            EmailAddress = grantUser.Email,
            Name = userRequest.Name,
            Subject = grantUser.Id,
            Identifier = userRequest.Identifier,
            BirthDate = userRequest.BirthDate,
            RootRoles = rootRoles
        };
        dbContext.Users.Add(user);

        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.Activated, user);

        await dbContext.SaveChangesAsync();
        return user;
    }

    /// <summary>
    /// Only the name and username are sent, and the username is the local Identifier.
    /// </summary>
    private ApplicationCreateUserRequest createApplicationCreateUserRequest(CreateUserRequest userRequest)
    {
        return new ApplicationCreateUserRequest
        {
            Name = userRequest.Name,
            Username = userRequest.Identifier
        };
    }

    /// <summary>
    /// Null or empty counts as valid. Only a non-empty number is checked.
    /// </summary>
    public bool ValidatePhoneNumber(string phoneNumber)
    {
        if (!String.IsNullOrEmpty(phoneNumber))
        {
            if (!Validations.IsValidPhoneNumber(phoneNumber))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Updates the specified user's profile information.
    /// </summary>
    /// <remarks>
    /// If the request includes contact information, a valid subscription context is required. 
    /// 
    /// After the update, an event is recorded, and all changes are saved to the database.
    /// </remarks>
    /// <param name="user">The user entity to be updated. Must not be null.</param>
    /// <param name="request">The update request containing new property values, including name, birth date, and optional subscription details. Must not be null.</param>
    /// <returns>A task that represents the asynchronous update operation.</returns>
    /// <exception cref="ApiException">Thrown if contact information is provided but the request context does not specify a subscription.</exception>
    public async Task UpdateUserAsync(User user, UpdateUserRequest request)
    {
        // The contact rules are checked before any Grant.Id call, so a rejected request changes
        // nothing remotely.
        if (request.Contact != null)
        {
            if (requestContext.RequestSubscription == null)
            {
                throw new ApiException(ErrorCodes.SubscriptionAccessNotFound, "You must specify a subscription to set Contact");
            }

            // Rule: if the accessing subscription is root, then cannot set Contact, because root subscription type is not a entity that can have a contact
            if (requestContext.RequestSubscription.Value.IsRoot)
            {
                throw new ApiException(ErrorCodes.CannotSetContactForRootSubscription, "You cannot set Contact for root subscription");
            }
        }

        validateBaseUserRequest(request);

        // The Grant.Id name is changed before local changes are saved. If the save below fails,
        // the remote name has already been updated.
        await grantIdUserService.UpdateNameAsync(request.Name, user.Subject);

        var access = await setUserAccessAsync(user, request);
        if (access != null && request.Contact != null)
        {
            access.FillContact(request.Contact);
        }

        user.Name = request.Name;
        // Name is always replaced, but BirthDate only when the request supplies one.
        if (request.BirthDate.HasValue)
        {
            user.BirthDate = request.BirthDate.Value;
        }

        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.Updated, user);
        await dbContext.SaveChangesAsync();
    }
    
    /// <summary>
    /// Permissions come from the roles of the first subscription in the converted model. With no
    /// subscriptions the role list is empty. RequestSubscription must be set, since Nullable.Value
    /// throws InvalidOperationException otherwise.
    /// </summary>
    public async Task<PermissionsDescriptionResponse> GetUserPermissionsDescriptionOnRequestSubscriptionAsync(User user)
    {
        // Gets all subscription 
        var subscriptions = await businessService.GetAgentSubscriptionsAsync(user);
        var accessedSubscription = mc.ToModel(user, requestContext.RequestSubscription, subscriptions);

        var roles = accessedSubscription.Subscriptions.FirstOrDefault()?.Roles ?? new List<Roles>();

        var response = new PermissionsDescriptionResponse
        {
            Permissions = roleAuthorizationService.GetPermissionsDescription(roles, requestContext.RequestSubscription.Value).ToList()
        };

        return response;
    }
    
    /// <summary>
    /// RequestSubscription must be set, since Nullable.Value throws InvalidOperationException
    /// otherwise.
    /// </summary>
    public PermissionsDescriptionResponse GetPermissionsDescriptionForRequestSubscription(IEnumerable<Roles> roles)
    {
        var response = new PermissionsDescriptionResponse
        {
            Permissions = roleAuthorizationService.GetPermissionsDescription(roles, requestContext.RequestSubscription.Value).ToList()
        };

        return response;
    }
}
