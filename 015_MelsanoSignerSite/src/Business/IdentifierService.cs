/*
 * Manages the identifiers attached to a user by listing, adding, updating and marking them
 * deleted. Each write first loads the user's identifiers through the repository. It then checks
 * the submitted value with the handler registered for that identifier type and stores the
 * normalized form. When the identifier's type equals the configured default type, the change is
 * also sent through UserService.UpdateUserInfoAsync under the subscription that created the user,
 * or the root subscription when there is none. Each write method calls SaveChangesAsync once at
 * its end, so a throw earlier in the method never reaches that save.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using System;
using Melsano.Spa.Engine;
using Melsano.Signer.Api;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using MsOptions = Microsoft.Extensions.Options;
using Melsano.Signer.Site.Business.Repositories;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business
{
	public class IdentifierService
	{
		private readonly AppDbContext dbContext;
		private readonly RT.Comb.ICombProvider combProvider;
		private readonly ModelConverter mc;
		private readonly ExceptionBuilder exception;
		private readonly ITimeService timeService;
		/// <summary>
		/// Both this field and userRepository hold a UserRepository. Loading goes through this one,
		/// and the new identifier row is created through the other.
		/// </summary>
		private readonly UserRepository ur;
		private readonly IdentifierHandlerProvider identifierHandlerProvider;
		private readonly IOptions<AppGeneralConfig> appGeneralConfig;
		private readonly IdentifierScopeConfig identifierScopeConfig;
		private readonly UserService userService;
		private readonly SubscriptionRepository subscriptionRepository;
		private readonly IAuthorizationService authService;
		private readonly IHttpContextAccessor httpContextAccessor;
		private readonly UserRepository userRepository;
		private readonly BusinessService businessService;

		public IdentifierService(AppDbContext dbContext, RT.Comb.ICombProvider combProvider, ModelConverter modelConverter, ExceptionBuilder exception, ITimeService timeService, UserRepository ur, IdentifierHandlerProvider identifierHandlerProvider, IOptions<AppGeneralConfig> appGeneralConfig, UserService userService, SubscriptionRepository subscriptionRepository, IAuthorizationService authService, IHttpContextAccessor httpContextAccessor, MsOptions.IOptions<IdentifierScopeConfig> identifierScopeConfig, UserRepository userRepository, BusinessService businessService)
		{
			this.dbContext = dbContext;
			this.combProvider = combProvider;
			this.mc = modelConverter;
			this.exception = exception;
			this.timeService = timeService;
			this.ur = ur;
			this.identifierHandlerProvider = identifierHandlerProvider;
			this.appGeneralConfig = appGeneralConfig;
			// The options value is read once here and kept for the lifetime of this service
			// instance.
			this.identifierScopeConfig = identifierScopeConfig.Value;
			this.subscriptionRepository = subscriptionRepository;
			this.authService = authService;
			this.httpContextAccessor = httpContextAccessor;
			this.userService = userService;
			this.userRepository = userRepository;
			this.businessService = businessService;
		}

		public async Task<List<UserIdentifierModel>> GetUserIdentifiersAsync(User user)
		{
			// The user returned by the repository replaces the argument, so the mapping below
			// reads that instance's Identifiers.
			user = await ur.EnsureIdentifiersAreLoadedAsync(user);
			return user.Identifiers.ConvertAll(mc.ToModel);
		}

		/// <summary>
		/// Add a new identifier for a user.
		/// </summary>
		/// <param name="user"></param>
		/// <param name="identifierModel"></param>
		/// <returns></returns>
		public async Task<UserIdentifierModel> AddUserIdentifierAsync(User user, UserIdentifierModel identifierModel)
		{
			// Validation runs before any identifier loading. The provider first checks the
			// type/value request, then the type's handler checks the value. On failure the error
			// carries the handler's Format of the submitted value as an example.
			identifierHandlerProvider.ValidateRequestedIdentifier(identifierModel.Type, identifierModel.Value);
			var validator = identifierHandlerProvider.GetHandlerOfType(identifierModel.Type);

			if (!validator.IsValid(identifierModel.Value))
				throw this.exception.Api(ErrorCodes.InvalidIdentifier, new { example = validator.Format(identifierModel.Value) });

			// first we need to load the subscription of the user.
			SubscriptionSpecifier subSpec = user.CreatedBySubscriptionId.HasValue ? new SubscriptionSpecifier(user.CreatedBySubscriptionId.Value) : SubscriptionSpecifier.Root;

			// The duplicate check below reads user.Identifiers, so they must be loaded first.
			user = await ur.EnsureIdentifiersAreLoadedAsync(user);
			//Ensure that the identifiervalidator has not been previously added E.G. cpf or email or telephone
			bool identifierExists = user.HasIdentifierOfType(identifierModel.Type);
			// Only one identifier per type is allowed. A second identifier of the same type is
			// rejected even when its value differs.
			if (identifierExists)
				throw this.exception.Api(ErrorCodes.IdentifierExistsAlready, new { example = validator.Format(identifierModel.Value) });

			// we should normalize before saving
			var normalizedIdentifier = validator.NormalizeIdentifier(identifierModel.Value);

			// The new identifier is attached to the user but is not written until the
			// SaveChangesAsync call at the end.
			var identifier = userRepository.AddNewIdentifier(user, identifierModel.Type, normalizedIdentifier);

			// Only the configured default type is mirrored into the user's info. Other types are
			// stored as identifiers only.
			if (identifierScopeConfig.GetDefaultIdentifierType() == identifierModel.Type)
			{
				// Update user info with new identifier. It will perform uniqueness verification.
				await userService.UpdateUserInfoAsync(user, subSpec,
					new UserUpdateRequest()
					{
						Email = user.EmailAddress,
						Identifier = normalizedIdentifier,
						IdentifierType = identifierModel.Type,
						Name = user.Name
					});
			}

			// This one call persists the new identifier together with any other changes tracked by
			// the context.
			await dbContext.SaveChangesAsync();

			return mc.ToModel(identifier);
		}

		/// <summary>
		/// Update an identifier for a user.
		/// </summary>
		/// <param name="user"></param>
		/// <param name="identifierId">The id of the identifier</param>
		/// <param name="identifierModel">The model with new identifier</param>
		/// <returns></returns>
		public async Task<UserIdentifierModel> UpdateUserIdentifierAsync(User user, Guid identifierId, UserIdentifierModel identifierModel)
		{
			// first we need to load the subscription of the user.
			SubscriptionSpecifier subSpec = user.CreatedBySubscriptionId.HasValue ? new SubscriptionSpecifier(user.CreatedBySubscriptionId.Value) : SubscriptionSpecifier.Root;

			// The returned user is not kept here, unlike in AddUserIdentifierAsync, so the lookup
			// below uses the instance that was passed in.
			await ur.EnsureIdentifiersAreLoadedAsync(user);

			// The id is looked up only among this user's identifiers. An id belonging to another
			// user, or an unknown id, yields IdentifierNotFound.
			Identifier? identifier = user.TryGetIdentifierById(identifierId, out Identifier i) ? i : null;
			if (identifier == null)
				throw this.exception.Api(ErrorCodes.IdentifierNotFound);

			// Type comes from the stored identifier, not from the model, so an update can change
			// only the value and never the type.
			identifierHandlerProvider.ValidateRequestedIdentifier(identifier.Type, identifierModel.Value);
			var validator = identifierHandlerProvider.GetHandlerOfType(identifier.Type);

			if (!validator.IsValid(identifierModel.Value))
				throw this.exception.Api(ErrorCodes.InvalidIdentifier, new { example = validator.Format(identifierModel.Value) });

			// we should normalize before saving
			identifier.Value = validator.NormalizeIdentifier(identifierModel.Value);
			// The stored value is overwritten with the normalized form, and the update time comes
			// from the time service.
			identifier.UpdateDate = timeService.GetDateNow();

			if (identifierScopeConfig.GetDefaultIdentifierType() == identifier.Type)
			{
				// Update user info with new identifier. It will perform uniqueness verification.
				await userService.UpdateUserInfoAsync(user, subSpec,
					new UserUpdateRequest()
					{
						Email = user.EmailAddress,
						Identifier = identifier.Value,
						IdentifierType = identifier.Type,
						Name = user.Name
					});
			}

			// Persists the changed value and date along with any other changes tracked by the
			// context.
			await dbContext.SaveChangesAsync();

			return mc.ToModel(identifier);
		}

		/// <summary>
		/// Delete an identifier for a user.
		/// </summary>
		/// <param name="user"></param>
		/// <param name="identifierId">The id of the identifier</param>
		/// <returns></returns>
		public async Task DeleteUserIdentifierAsync(User user, Guid identifierId)
		{
			await ur.EnsureIdentifiersAreLoadedAsync(user);

			// The id is looked up only among this user's loaded identifiers. An id that is not
			// found yields IdentifierNotFound.
			var identifier = user.TryGetIdentifierById(identifierId, out var i) ? i : null;
			if (identifier == null)
				throw this.exception.Api(ErrorCodes.IdentifierNotFound);

			// Identifiers of non-default types skip this block and go straight to being marked
			// deleted.
			if (identifier.Type == identifierScopeConfig.GetDefaultIdentifierType())
			{
				// Deleting the default-type identifier is refused unless
				// DisableGrantIdIdentifierSync is true. When that flag is true, the user's info is
				// first updated with a null Identifier.
				if (!identifierScopeConfig.DisableGrantIdIdentifierSync)
				{
					throw this.exception.Api(ErrorCodes.CannotDeleteDefaultIdentifier);
				}
				else
				{
					SubscriptionSpecifier subSpec = user.CreatedBySubscriptionId.HasValue ? new SubscriptionSpecifier(user.CreatedBySubscriptionId.Value) : SubscriptionSpecifier.Root;
					await userService.UpdateUserInfoAsync(user, subSpec,
						new UserUpdateRequest()
						{
							Email = user.EmailAddress,
							Identifier = null,
							IdentifierType = identifier.Type,
							Name = user.Name
						});
				}
			}

			// The identifier is marked through MarkDeleted instead of being removed from the
			// collection. The save below persists that mark.
			identifier.MarkDeleted();
			await dbContext.SaveChangesAsync();
		}

	}
}
