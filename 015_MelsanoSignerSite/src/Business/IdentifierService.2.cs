/*
 * Keeps a user's identifiers: lists them, adds one, changes a value and deletes one. Each write
 * loads the identifiers through UserRepository first, checks the value with the handler for its
 * type, and saves through the shared AppDbContext at the end. When the identifier's type matches
 * the configured default type, the change is also passed to UserService.UpdateUserInfoAsync, under
 * the subscription that created the user, or the root subscription when none did.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Spa.Engine;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business
{
    public class IdentifierService
    {
        readonly AppDbContext dbContext;
        readonly RT.Comb.ICombProvider combProvider;
        /// <summary>
        /// Converts identifier entities to UserIdentifierModel in every read and write method.
        /// </summary>
        readonly ModelConverter mc;
        readonly ExceptionBuilder exception;
        readonly ITimeService timeService;
        readonly UserRepository ur;
        readonly IdentifierHandlerProvider identifierHandlerProvider;
        readonly IOptions<AppGeneralConfig> appGeneralConfig;
        readonly IdentifierScopeConfig identifierScopeConfig;
        readonly UserService userService;
        readonly SubscriptionRepository subscriptionRepository;
        readonly IAuthorizationService authService;
        readonly IHttpContextAccessor httpContextAccessor;
        readonly UserRepository userRepository;
        readonly BusinessService businessService;

        public IdentifierService(AppDbContext dbContext, RT.Comb.ICombProvider combProvider,
            ModelConverter modelConverter, ExceptionBuilder exception,
            ITimeService timeService, UserRepository ur,
            IdentifierHandlerProvider identifierHandlerProvider, IOptions<AppGeneralConfig> appGeneralConfig,
            UserService userService, SubscriptionRepository subscriptionRepository,
            IAuthorizationService authService, IHttpContextAccessor httpContextAccessor,
            IOptions<IdentifierScopeConfig> identifierScopeConfig, UserRepository userRepository,
            BusinessService businessService)
        {
            this.dbContext = dbContext;
            this.combProvider = combProvider;
            this.mc = modelConverter;
            this.exception = exception;
            this.timeService = timeService;
            this.ur = ur;
            this.identifierHandlerProvider = identifierHandlerProvider;
            this.appGeneralConfig = appGeneralConfig;
            this.identifierScopeConfig = identifierScopeConfig.Value;
            this.subscriptionRepository = subscriptionRepository;
            this.authService = authService;
            this.httpContextAccessor = httpContextAccessor;
            this.userService = userService;
            this.userRepository = userRepository;
            this.businessService = businessService;
        }

        /// <summary>
        /// Loads the identifiers if needed and converts each one, in list order, to a model.
        /// </summary>
        public async Task<List<UserIdentifierModel>> GetUserIdentifiersAsync(User user)
        {
            var userIdentifiers = await ur.EnsureIdentifiersAreLoadedAsync(user);

            return userIdentifiers.Identifiers.ConvertAll<UserIdentifierModel>(mc.ToModel);
        }

        /// <summary>
        /// The value is checked before identifiers are loaded, so a bad value fails without a
        /// database load. A user may hold only one identifier of each type; a second of the same
        /// type is refused, and both errors carry the value as formatted by the handler.
        /// </summary>
        public async Task<UserIdentifierModel> AddUserIdentifierAsync(User user, UserIdentifierModel identifierModel)
        {
            var validator = identifierHandlerProvider.GetHandlerOfType(identifierModel.Type);

            if (!validator.IsValid(identifierModel.Value))
            {
                throw exception.Api(ErrorCodes.InvalidIdentifierValue, new { identifier = validator.Format(identifierModel.Value) });
            }

            var subSpec = user.CreatedBySubscriptionId.HasValue ? new SubscriptionSpecifier(user.CreatedBySubscriptionId.Value) : SubscriptionSpecifier.Root;
            // The returned user, with identifiers loaded, replaces the parameter for the type
            // check and the addition below.
            user = await ur.EnsureIdentifiersAreLoadedAsync(user);
            var hasIdentifierOfType = user.HasIdentifierOfType(identifierModel.Type);
            if (hasIdentifierOfType)
            {
                throw exception.Api(ErrorCodes.IdentifierOfSameTypeAlreadyExists, new { identifier = validator.Format(identifierModel.Value) });
            }

            var identifier = userRepository.AddNewIdentifier(user, identifierModel.Type, identifierModel.Value);

            // Only an identifier of the default type is copied into the user info, together with
            // the user's current email and name.
            if (identifierScopeConfig.GetDefaultIdentifierType() == identifierModel.Type)
            {
                await userService.UpdateUserInfoAsync(user, subSpec, new UserUpdateRequest
                {
                    Email = user.EmailAddress,
                    Identifier = identifierModel.Value,
                    IdentifierType = identifierModel.Type,
                    Name = user.Name,
                });
            }
            // The new identifier is saved after any user info update has run.
            await dbContext.SaveChangesAsync();
            return mc.ToModel(identifier);
        }

        /// <summary>
        /// Throws IdentifierNotFound when the Id is not among the user's loaded identifiers; the
        /// new value is checked against the handler for the stored type, not the type sent in the
        /// model.
        /// </summary>
        public async Task<UserIdentifierModel> UpdateUserIdentifierAsync(User user, Guid identifierId, UserIdentifierModel identifierModel)
        {
            await ur.EnsureIdentifiersAreLoadedAsync(user);

            var identifier = user.TryGetIdentifierById(identifierId, out var identifierVal) ? identifierVal : null;

            if (identifier == null)
            {
                throw exception.Api(ErrorCodes.IdentifierNotFound);
            }

            var subSpec = user.CreatedBySubscriptionId.HasValue ? new SubscriptionSpecifier(user.CreatedBySubscriptionId.Value) : SubscriptionSpecifier.Root;
            var validator = identifierHandlerProvider.GetHandlerOfType(identifier.Type);

            if (!validator.IsValid(identifierModel.Value))
            {
                throw exception.Api(ErrorCodes.InvalidIdentifierValue, new { identifier = validator.Format(identifierModel.Value) });
            }

            // The identifier's own type is not changed; only the value and update time are. The
            // identifier's own type picks the validator and decides the sync below.
            identifier.Value = identifierModel.Value;
            identifier.UpdateDate = timeService.GetDateNow();

            if (identifierScopeConfig.GetDefaultIdentifierType() == identifier.Type)
            {
                await userService.UpdateUserInfoAsync(user, subSpec, new UserUpdateRequest
                {
                    Email = user.EmailAddress,
                    Identifier = identifierModel.Value,
                    IdentifierType = identifier.Type,
                    Name = user.Name,
                });
            }

            await dbContext.SaveChangesAsync();

            return mc.ToModel(identifier);
        }

        /// <summary>
        /// An unknown Id throws IdentifierNotFound before anything changes.
        /// </summary>
        public async Task DeleteUserIdentifierAsync(User user, Guid identifierId)
        {
            await ur.EnsureIdentifiersAreLoadedAsync(user);
            var identifier = user.TryGetIdentifierById(identifierId, out var identifierVal) ? identifierVal : null;

            if (identifier == null)
            {
                throw exception.Api(ErrorCodes.IdentifierNotFound);
            }

            // The default-type identifier can be deleted only when DisableGrantIdIdentifierSync is
            // set; otherwise IdentifierGrantIdIdentifierSyncMustBeDisabled is thrown and nothing
            // changes. When allowed, the user info identifier is cleared to null while the type,
            // email and name are passed unchanged.
            if (identifier.Type == identifierScopeConfig.GetDefaultIdentifierType())
            {
                if (!identifierScopeConfig.DisableGrantIdIdentifierSync)
                    throw exception.Api(ErrorCodes.IdentifierGrantIdIdentifierSyncMustBeDisabled);
                var subSpec = user.CreatedBySubscriptionId.HasValue ? new SubscriptionSpecifier(user.CreatedBySubscriptionId.Value) : SubscriptionSpecifier.Root;
                await userService.UpdateUserInfoAsync(user, subSpec, new UserUpdateRequest
                {
                    Email = user.EmailAddress,
                    Identifier = null,
                    IdentifierType = identifier.Type,
                    Name = user.Name,
                });
            }

            // The identifier is marked through MarkDeleted rather than removed from the context,
            // then saved.
            identifier.MarkDeleted();

            await dbContext.SaveChangesAsync();
        }
    }
}
