/*
 * Reads and updates user records through an EF Core context, and keeps each user's scalar
 * Identifier in step with the rows of its Identifiers collection. One shared users query decides
 * from identifier configuration whether non-deleted identifiers are loaded eagerly, and most
 * lookups build on it. Autocomplete queries start from a common base that drops locked users and,
 * when restricted autocomplete is configured, limits non-admins to their contacts and the members
 * of their subscriptions. Update methods change tracked entities or queue additions without
 * saving; SetAuthenticatorAsync is the one method here that calls SaveChangesAsync. Every
 * identifier addition first passes a validity check by the handler for its type.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.DsrRequests;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.Authenticator;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.General;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business.Repositories
{
	public class UserRepository
	{
		private AppDbContext dbContext;
		private ExceptionBuilder exceptionBuilder;
		private IOptions<AppGeneralConfig> generalConfig;
		private AuthenticatorService authenticatorService;
		private IOptions<IdentifierScopeConfig> identifierConfig;
		/// <summary>
		/// Produces the Id of each identifier row created in AddNewIdentifier.
		/// </summary>
		private RT.Comb.ICombProvider combProvider;
		private IdentifierHandlerProvider idHandlerProvider;
		/// <summary>
		/// Unwrapped once here; SelectByDsrSubjectIdentitiesAsync uses it to choose between
		/// matching by CPF or by email.
		/// </summary>
		private readonly OidcConfig oidcConfig;
		public UserRepository(AppDbContext dbContext, ExceptionBuilder exception, Microsoft.Extensions.Options.IOptions<AppGeneralConfig> generalConfig, AuthenticatorService authenticatorService, IOptions<OidcConfig> oidcConfig, IOptions<IdentifierScopeConfig> identifierConfig, RT.Comb.ICombProvider combProvider, IdentifierHandlerProvider idHandlerProvider) : base()
		{
			this.dbContext = dbContext;
			exceptionBuilder = exception;
			this.generalConfig = generalConfig;
			this.authenticatorService = authenticatorService;
			this.identifierConfig = identifierConfig;
			this.combProvider = combProvider;
			this.idHandlerProvider = idHandlerProvider;
			this.oidcConfig = oidcConfig.Value;
		}
		/// <summary>
		/// When multiple identifiers per user are disabled the Identifiers collection is not loaded
		/// by this query, so callers that need it go through EnsureIdentifiersAreLoadedAsync;
		/// otherwise only identifiers without a DeleteDateUtc are included.
		/// </summary>
		private IQueryable<Entities.User> users
		{
			get
			{
				if (!identifierConfig.Value.EnableMultipleIdentifiersPerUser)
					return dbContext.Users;
				else
					return dbContext.Users.Include(u => u.Identifiers.Where(i => !i.DeleteDateUtc.HasValue));
			}
		}
		/// <summary>
		/// Issues a query only when the collection is not yet loaded, and then loads only
		/// non-deleted identifiers, so calling it twice costs one round trip at most.
		/// </summary>
		public async Task<Entities.User> EnsureIdentifiersAreLoadedAsync(Entities.User user)
		{
			// If the user's Identifiers collection is already loaded, return the user as is
			if (dbContext.Entry(user).Collection(u => u.Identifiers).IsLoaded)
			{
				return user;
			}
			// Otherwise, eagerly load the user's non-deleted identifiers data
			await dbContext.Entry(user).Collection(u => u.Identifiers)
				.Query()
				.Where(i => !i.DeleteDateUtc.HasValue)
				.LoadAsync();

			return user;


		}
		public async Task<Entities.User> SelectByIdAsync(Guid id)
		=> await users.FirstOrDefaultAsync(u => u.Id == id);
		public async Task<List<Entities.User>> SelectByIdsAsync(IEnumerable<Guid> ids)
		=> await users.Where(u => ids.Contains(u.Id)).ToListAsync();
		public async Task<Entities.User> SelectByIdentifierAsync(string identifier)
		=> await users.FirstOrDefaultAsync(u => u.Identifier == identifier);
		/// <summary>
		/// Same lookup as SelectByIdAsync, but a missing user raises an API UserNotFound error
		/// carrying the id instead of returning null.
		/// </summary>
		public async Task<Entities.User> SelectByIdRequiredAsync(Guid id)
		=> await SelectByIdAsync(id) ?? throw exceptionBuilder.Api(ErrorCodes.UserNotFound, new { id });
		private IQueryable<Entities.User> selectUsersAutocomplete(Entities.User currentUser)
		{

			// Locked users never appear in autocomplete, and AppSubscriptions is included for
			// every candidate.
			IQueryable<Entities.User> query = users.Include(u => u.AppSubscriptions).Where(u => !u.IsLocked);

			// apply this filter optionally by configuration value
			if (generalConfig.Value.RestrictedUserAutocomplete && !currentUser.AllRootRoles.Contains(RootRoles.Admin))
			{
				// These subqueries stay IQueryable, so they are composed into the main query and
				// run as a single SQL statement.
				var queryContacts = dbContext.Contacts.Where(c => c.OwnerId == currentUser.Id)
					.Select(c => c.UserId);

				// Built from the in-memory AppSubscriptions of currentUser, which must already be
				// loaded; only subscriptions where the caller holds at least one role count.
				var subscriptionIds = currentUser.AppSubscriptions.Where(s => s.Roles.Any()).Select(s => s.SubscriptionId);
				var subscriptionsAgentIds = dbContext.SubscriptionAccess.Where(sa => subscriptionIds.Contains(sa.SubscriptionId) && sa.RoleFlags != 0)
					.Select(sa => sa.AgentId);

				// A candidate is kept if they hold a nonzero role in one of those subscriptions or
				// appear among the caller's contacts.
				query = query.Where(u => subscriptionsAgentIds.Contains(u.Id) || queryContacts.Contains(u.Id));
			}

			// Sorting by name makes the Take(10) of the callers return the first ten matches
			// alphabetically.
			return query.OrderBy(u => u.Name);

		}

		public async Task<Entities.User> GetUserByIdForAutocompleteAsync(Guid id, Entities.User currentUser)
		=> await selectUsersAutocomplete(currentUser).FirstOrDefaultAsync(u => u.Id == id);
		public async Task<List<Entities.User>> SelectUsersAutocompleteAsync(string searchTerm, Entities.User currentUser)
		=> await selectUsersAutocomplete(currentUser).WithSearchTerm(searchTerm).Take(10).ToListAsync();
		public async Task<List<Entities.User>> SelectUsersAutocompleteAsync(UserQueryFilter filter, Entities.User currentUser)
		{
			var query = selectUsersAutocomplete(currentUser);

			// Each non-null field adds a substring filter and the filters combine with AND; a null
			// field is skipped.
			if (filter.Name != null)
			{
				query = query.Where(u => u.Name.Contains(filter.Name));
			}
			if (filter.EmailAddress != null)
			{
				query = query.Where(u => u.EmailAddress.Contains(filter.EmailAddress));
			}
			if (filter.Identifier != null)
			{
				query = query.Where(u => u.Identifier.Contains(filter.Identifier));
			}
			return await query.Take(10).ToListAsync();
		}

		public async Task<Entities.User> SelectBySubjectAsync(string subject)
		=> await users.FirstOrDefaultAsync(u => u.Subject == subject);
		public async Task<Guid> SelectUserIdBySubjectAsync(string subject)
		{
			// Projects only the Id so the full user is not materialized; no match raises
			// UserNotFound with the subject.
			var user = await users.Where(u => u.Subject == subject).Select(u => new { u.Id }).FirstOrDefaultAsync();
			if (user is null) throw exceptionBuilder.Api(ErrorCodes.UserNotFound, new { Subject = subject });
			return user.Id;
		}

		/// <summary>
		/// With ignoreQueryFilters the global query filters on Subscriptions are bypassed; with
		/// throwIfNotFound false a missing subscription yields null instead of a
		/// SubscriptionNotFound error.
		/// </summary>
		public async Task<Entities.Subscription> GetUserPersonalSubscriptionAsync(Guid userId, bool throwIfNotFound = true, bool ignoreQueryFilters = false)
		{
			var subscriptions = ignoreQueryFilters ? dbContext.Subscriptions.IgnoreQueryFilters() : dbContext.Subscriptions;
			var subscription = await subscriptions.FirstOrDefaultAsync(s => s.OwnerId == userId);

			if (throwIfNotFound && subscription is null)
			{
				throw exceptionBuilder.Api(ErrorCodes.SubscriptionNotFound, new { UserId = userId });
			}
			return subscription;
		}

		/// <summary>
		/// Returns null when no subscription has the given id.
		/// </summary>
		public async Task<Entities.User> GetOwnerOfPersonalSubscriptionAsync(Guid subscriptionId)
		=> await dbContext.Subscriptions.Include(s => s.Owner).Where(s => s.Id == subscriptionId).Select(s => s.Owner).FirstOrDefaultAsync();

		/// <summary>
		/// Overwrites any earlier secret and saves it before building the URI, so an authenticator
		/// set up with the previous secret no longer matches the stored one.
		/// </summary>
		public async Task<string> SetAuthenticatorAsync(Entities.User user)
		{
			user.AuthenticatorSecret = authenticatorService.GenerateSecret();
			await dbContext.SaveChangesAsync();
			return authenticatorService.GetUri(user.Identifier, user.EmailAddress, user.AuthenticatorSecret);
		}
		public async Task<AuthenticationProfile> SelectAuthenticationProfileByUserIdAsync(Guid id)
		=> await dbContext.AuthenticationProfiles.FirstOrDefaultAsync(u => u.UserId == id);

		public async Task<AuthenticationProfile> SelectAuthenticationProfileByIdAsync(Guid id)
		=> await dbContext.AuthenticationProfiles.FirstOrDefaultAsync(u => u.Id == id);

		/// <summary>
		/// Returns null without querying when the field used for matching is empty, so a blank CPF
		/// or email never matches a user.
		/// </summary>
		public async Task<Entities.User> SelectByDsrSubjectIdentitiesAsync(SubjectIdentitiesData subjectIdentities)
		{
			IQueryable<User> query = users.AsQueryable();
			if (oidcConfig.IsUsernameCpf())
			{
				if (string.IsNullOrEmpty(subjectIdentities.IdCpf)) return null;
				query = query.Where(u => u.Identifier == subjectIdentities.IdCpf);
			}
			else
			{
				if (string.IsNullOrEmpty(subjectIdentities.ContactEmail)) return null;
				query = query.Where(u => u.EmailAddress == subjectIdentities.ContactEmail);
			}
			return await query.FirstOrDefaultAsync();
		}
		/// <summary>
		/// Gives the diff text a visible placeholder for null or empty values.
		/// </summary>
		private string getValueOrEmptyString(string str)
		{
			return (string.IsNullOrEmpty(str) ? "(empty)" : str);
		}
		/// <summary>
		/// True when a non-deleted identifier of another type holds the same value as the scalar
		/// Identifier, ignoring case; for example a scalar "123" with a non-default-type identifier
		/// "123" stops a second, default-type row from being created.
		/// </summary>
		private static bool scalarValueBelongsToAnotherType(Entities.User user, IdentifierTypes defaultType)
		{
			return user.Identifiers.Any(i => !i.IsDeleted && i.Type != defaultType && string.Equals(i.Value, user.Identifier, StringComparison.OrdinalIgnoreCase));
		}
		/// <summary>
		/// Comparisons ignore case, so a change only in letter case is neither recorded nor
		/// applied; returns null when nothing changed, otherwise one comma-separated summary.
		/// Nothing is saved here.
		/// </summary>
		public string UpdateUserAndReturnDiff(Entities.User user, UserData data)
		{
			List<string> changedFields = new List<string>();
			if (!string.Equals(user.Name, data.Name, StringComparison.OrdinalIgnoreCase))
			{
				changedFields.Add($"Name: {user.Name} to {data.Name}");
				user.Name = data.Name;
			}
			if (!string.Equals(user.EmailAddress, data.EmailAddress, StringComparison.OrdinalIgnoreCase))
			{
				changedFields.Add($"Email: {user.EmailAddress} to {data.EmailAddress}");
				user.EmailAddress = data.EmailAddress;
			};

			// A null IdentifierType means the configured default type; data for any other type
			// leaves the identifier untouched in this method.
			var normalizedIdentifierType = data.IdentifierType ?? identifierConfig.Value.GetDefaultIdentifierType();
			if (normalizedIdentifierType == identifierConfig.Value.GetDefaultIdentifierType())
			{
				string normalizedIdentifer = data.Identifier;
				if (!string.Equals(user.Identifier, normalizedIdentifer, StringComparison.OrdinalIgnoreCase))
				{
					changedFields.Add($"Identifier: {getValueOrEmptyString(user.Identifier)} to {getValueOrEmptyString(normalizedIdentifer)}");
					// An empty identifier is stored as null, and clearing it marks the user's
					// existing default-type identifier row as deleted.
					user.Identifier = (!string.IsNullOrEmpty(normalizedIdentifer) ? normalizedIdentifer : null);
					if (string.IsNullOrEmpty(user.Identifier) && user.TryGetIdentifierOfType(normalizedIdentifierType, out var existingIdentifier))
					{
						existingIdentifier.MarkDeleted();
					}
				}

				// Runs even when the scalar did not change, so a missing or stale default-type row
				// is brought in line; an invalid value throws InvalidOperationException from the
				// validity check.
				if (!string.IsNullOrEmpty(user.Identifier) && !scalarValueBelongsToAnotherType(user, normalizedIdentifierType))
				{
					AddOrUpdateIdentifierOfUser(user, normalizedIdentifierType, user.Identifier);
				}
			}

			// Keeps only digits, '+' and '.'; for example "+55 (11) 9999-0000" becomes
			// "+551199990000", and an empty phone becomes null.
			var normalizedPhone = !string.IsNullOrEmpty(data.Phone) ?
				Regex.Replace(data.Phone, @"[^.0-9+]", "") :
				null;
			if (!string.Equals(user.Phone, normalizedPhone, StringComparison.OrdinalIgnoreCase))
			{
				changedFields.Add($"Phone: {getValueOrEmptyString(user.Phone)} to {getValueOrEmptyString(normalizedPhone)}");
				user.Phone = normalizedPhone;
			};

			if (!changedFields.Any()) return null;
			return $"Modified user data: {changedFields.ToCommaSeparatedString()}";

		}
		/// <summary>
		/// When filterAdmins is true only users whose RootRoleFlags contain the admin bit are kept;
		/// otherwise every user is returned.
		/// </summary>
		public async Task<List<Melsano.Signer.Site.Classes.Dto.UserReportDto>> SelectByAdminRoleAsync(bool filterAdmins)
		{
			var query = users.AsQueryable();


			if (filterAdmins)
			{
				var adminFlag = EnumFlags.ToFlag(RootRoles.Admin);
				query = query.Where(user => (user.RootRoleFlags & adminFlag) == adminFlag);
			}

			// The projection runs in SQL without tracking and loads only non-deleted identifiers
			// for each user.
			var resultUsers = await query.Select(u => new
			{
				u.Id,
				u.Name,
				u.EmailAddress,
				u.Identifier,
				Identifiers = u.Identifiers.Where(i => !i.DeleteDateUtc.HasValue).ToList(),
				u.Phone,
				u.RootRoleFlags,
				u.NotificationLanguageCode
			}).AsNoTracking().ToListAsync();

			// The language code is turned into a nullable enum here, after the query, in memory.
			return resultUsers.Select(u => new Melsano.Signer.Site.Classes.Dto.UserReportDto
			{
				Id = u.Id,
				Name = u.Name,
				EmailAddress = u.EmailAddress,
				Identifier = u.Identifier,
				Identifiers = u.Identifiers,
				Phone = u.Phone,
				RootRoleFlags = u.RootRoleFlags,
				NotificationLanguage = u.NotificationLanguageCode.ToNullableEnum<NotificationLanguage>()
			}).ToList();
		}

		/// <summary>
		/// Produces one entry per user and subscription pair with positive role flags, so a user
		/// holding roles in three subscriptions appears three times; non-user agents are skipped.
		/// </summary>
		public async Task<List<UserSubscriptionRolesDto>> SelectAllByOrganizationAsync()
		{
			// Query subscriptions where the user is a direct member (via subscription_access)
			var query = dbContext.SubscriptionAccess.AsNoTracking()
				.Join(dbContext.Agents, sa => sa.AgentId, a => a.Id, (sa, a) => new { SubscriptionAccess = sa, Agent = a })
				.Where(q => q.Agent is User && q.SubscriptionAccess.RoleFlags > 0)
				.Select(result => new UserSubscriptionRolesDto
				{
					Id = result.Agent.Id,
					Name= result.Agent.Name,
					Identifier = (result.Agent as User).Identifier,
					Identifiers = (result.Agent as User).Identifiers,
					EmailAddress = (result.Agent as User).EmailAddress,
					Phone = (result.Agent as User).Phone,
					SubscriptionId = result.SubscriptionAccess.Subscription.Id,
					SubscriptionName = result.SubscriptionAccess.Subscription.Name,
					Roles = result.SubscriptionAccess.Roles
				});
			
			return await query.ToListAsync();
		}
		public async Task<bool> IsIdentifierUsedAsync(string identifier, IdentifierTypes type)
		{
			// Identifier rows store the type as a code, so the enum is converted before comparing;
			// the value match is exact.
			var typeCode = type.GetCode();
			return await dbContext.Identifiers.AnyAsync(i => i.Value == identifier && i.TypeCode == typeCode);
		}


		/// <summary>
		/// Adds an identifier to a user, or updates the existing one of the same type
		/// </summary>
		/// <param name="user">The user that receives the identifier</param>
		/// <param name="type">The identifier type that has to be added</param>
		/// <param name="value">The value identifier (RG, CPF)</param>
		public Entities.Identifier AddOrUpdateIdentifierOfUser(Entities.User user, IdentifierTypes type, string value)
		{
			// Validation comes first, so an invalid value throws before the user's identifiers are
			// touched.
			ensureValidIdentifier(type, value);
			if (user.TryGetIdentifierOfType(type, out var existing))
			{
				// The value comparison here is ordinal, so a change only in case still updates the
				// row and its UpdateDateUtc.
				if (existing.Value != value)
				{
					existing.Value = value;
					existing.UpdateDateUtc = DateTime.UtcNow;
					dbContext.Identifiers.Update(existing);
				}
				return existing;
			}
			else
			{
				return AddNewIdentifier(user, type, value);
			}
		}
		/// <summary>
		/// Throws InvalidOperationException if the user already has an identifier of this type;
		/// otherwise the new row is added both to the user's collection and to the context, and is
		/// inserted on the next save.
		/// </summary>
		public Entities.Identifier AddNewIdentifier(Entities.User user, IdentifierTypes type, string value)
		{
			ensureValidIdentifier(type, value);
			if (user.TryGetIdentifierOfType(type, out var existing))
			{
				throw new System.InvalidOperationException($"User {user.Id} already has an identifier of type {type} with value {existing.Value}. Cannot add another identifier of the same type.");
			}
			else
			{
				var identifier = new Entities.Identifier
				{
					Id = combProvider.Create(),
					UserId = user.Id,
					CreationDateUtc = DateTime.UtcNow,
					UpdateDateUtc = DateTime.UtcNow,
					Type = type,
					Value = value
				};
				user.Identifiers.Add(identifier);
				dbContext.Identifiers.Add(identifier);
				return identifier;
			}
		}

		private void ensureValidIdentifier(IdentifierTypes type, string value)
		{
			// The handler is looked up by type, so the validity rule depends on the identifier
			// type; a failing value raises InvalidOperationException naming the value and type.
			var identifierHandler = idHandlerProvider.GetHandlerOfType(type);
			if (!identifierHandler.IsValid(value))
			{
				throw new System.InvalidOperationException($"Received an invalid identifier {value} of type {type}. Operation is forbidden.");
			}
		}
	}
}
