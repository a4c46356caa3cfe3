/*
 * Provides the data access for application users on top of the EF Core context: lookups by id,
 * identifier, subject and subscription, autocomplete searches, admin and organization reports, and
 * edits to user data and typed identifiers. Most user reads go through the shared users query,
 * which also loads non-deleted Identifiers when multiple identifiers per user are enabled.
 * Autocomplete methods share one base query that hides locked users and can narrow results to the
 * caller's contacts and subscription members. Only SetAuthenticatorAsync saves; the other write
 * methods change tracked entities or stage Identifier rows, so their changes persist only when the
 * caller saves the context.
 */
using Melsano.Commons;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Api.DsrRequests;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.Authenticator;
using Melsano.Signer.Site.Entities.Predicates;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using RT.Comb;
using System.Text.RegularExpressions;

using AppUser = Melsano.Signer.Site.Entities.User;
using AppAuthenticationProfile = Melsano.Signer.Site.Entities.AuthenticationProfile;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Business.Repositories;

public class UserRepository
{
    private readonly AppDbContext dbContext;
    private readonly ExceptionBuilder exception;
    private readonly IOptions<AppGeneralConfig> generalConfig;
    private readonly AuthenticatorService authenticatorService;
    private readonly IOptions<IdentifierScopeConfig> identifierConfig;
    private readonly ICombProvider combProvider;
    private readonly IdentifierHandlerProvider idHandlerProvider;
    private readonly IOptions<SocialNameConfig> socialNameConfig;
    /// <summary>
    /// Holds the unwrapped options value, read once in the constructor, unlike the other options
    /// fields, which are read through Value on each use.
    /// </summary>
    private readonly OidcConfig oidcConfig;

    public UserRepository(AppDbContext dbContext,
        ExceptionBuilder exception,
        IOptions<AppGeneralConfig> generalConfig,
        AuthenticatorService authenticatorService,
        IOptions<OidcConfig> oidcConfig,
        IOptions<IdentifierScopeConfig> identifierConfig,
        ICombProvider combProvider,
        IdentifierHandlerProvider idHandlerProvider,
        IOptions<SocialNameConfig> socialNameConfig)
    {
        this.dbContext = dbContext;
        this.exception = exception;
        this.generalConfig = generalConfig;
        this.authenticatorService = authenticatorService;
        this.identifierConfig = identifierConfig;
        this.combProvider = combProvider;
        this.idHandlerProvider = idHandlerProvider;
        this.socialNameConfig = socialNameConfig;
        this.oidcConfig = oidcConfig.Value;
    }

    /// <summary>
    /// Base query for user lookups; when multiple identifiers are disabled the Identifiers
    /// collection is not loaded here, which EnsureIdentifiersAreLoadedAsync can fill in later.
    /// </summary>
    private IQueryable<AppUser> users
    {
        get
        {
            if(!identifierConfig.Value.EnableMultipleIdentifiersPerUser)
                return this.dbContext.Users;
            
            // Filtered include loads only identifiers whose DeleteDateUtc is null, so deleted rows
            // never appear in user.Identifiers from this query.
            var allUsers = this.dbContext.Users
                .Include(u => u.Identifiers.Where(i => i.DeleteDateUtc == null));
                
            return allUsers;
        }
    }

    /// <summary>
    /// Ensures that the user's Identifiers collection is loaded.
    /// </summary>
    /// <param name="user">The user whose identifiers should be loaded.</param>
    /// <returns>The user with identifiers loaded.</returns>
    public async Task<AppUser> EnsureIdentifiersAreLoadedAsync(AppUser user)
    {
        // Skips the query when the collection is already loaded, whether by the users include or
        // an earlier call.
        if(dbContext.Entry(user).Collection(u => u.Identifiers).IsLoaded)
            return user;

        // Loads the same non-deleted subset the users include would, keeping both paths
        // consistent.
        await dbContext.Entry(user).Collection(u => u.Identifiers).Query().Where(i => !i.DeleteDateUtc.HasValue).LoadAsync();

        return user;
    }


    /// <summary>
    /// Selects the user with the given ID.
    /// </summary>
    /// <param name="id">The user ID.</param>
    /// <returns>Null when not found, otherwise the database user instance.</returns>
    public async Task<AppUser?> SelectByIdAsync(Guid id)
        => await users.FirstOrDefaultAsync(u => u.Id == id);

    /// <summary>
    /// An empty ids sequence gives an empty list.
    /// </summary>
    public async Task<List<AppUser>> SelectByIdsAsync(IEnumerable<Guid> ids)
        => await users.Where(u => ids.Contains(u.Id)).ToListAsync();

    public async Task<AppUser?> SelectByIdentifierAsync(string identifier)
        => await users.FirstOrDefaultAsync(u => u.Identifier == identifier);

    /// <summary>
    /// Projects straight from dbContext.Users, so no include is needed; users without a social name
    /// are left out, so the result can be shorter than ids.
    /// </summary>
    public async Task<List<UserSocialNameItemModel>> SelectSocialNamesAsync(List<Guid> ids)
        => await dbContext.Users.Where(u => ids.Contains(u.Id) && u.SocialName != null)
            .Select(u => new UserSocialNameItemModel
            {
                Id = u.Id,
                SocialName = u.SocialName,
            })
            .ToListAsync();

    /// <summary>
    /// Selects the user with the given ID.
    /// </summary>
    /// <param name="id">The user ID.</param>
    /// <returns>The database user instance; throws when not found.</returns>
    public async Task<AppUser> SelectByIdRequiredAsync(Guid id)
        => await SelectByIdAsync(id) ?? throw exception.Api(ErrorCodes.UserNotFound, new { id });

    /// <summary>
    /// Builds the shared autocomplete base: unlocked users with AppSubscriptions loaded, restricted
    /// for non-admins when the setting is on, ordered by name.
    /// </summary>
    private IQueryable<AppUser> selectUsersAutocomplete(AppUser currentUser)
    {
        var query = users.Include(u => u.AppSubscriptions)
            .Where(u => !u.IsLocked);

        var restrictAutocomplete = generalConfig.Value.RestrictedUserAutocomplete;
        var isNotAdmin = !currentUser.AllRootRoles.Contains(RootRoles.Administrator);

        if(restrictAutocomplete && isNotAdmin)
        {
            // Left as an unexecuted query so it becomes a subquery inside the final filter.
            var queryContacts = dbContext.Contacts.Where(c => c.OwnerId == currentUser.Id).Select(c => c.UserId);

            // Reads the current user's in-memory AppSubscriptions, keeping only subscriptions
            // where that user holds at least one role.
            var subscriptionIds = currentUser
                .AppSubscriptions
                .Where(s => s.Roles.Any())
                .Select(s => s.SubscriptionId);

            // Users with any nonzero role flags in those subscriptions become visible to the
            // caller.
            var subscriptionsAgentIds = dbContext.SubscriptionAccess
                .Where(sa => subscriptionIds.Contains(sa.SubscriptionId) && sa.RoleFlags != 0)
                .Select(sa => sa.AgentId);

            // A user is kept when they share such a subscription or appear in the caller's
            // contacts; with neither, a restricted caller sees no one.
            query = query.Where(u => subscriptionsAgentIds.Contains(u.Id) || queryContacts.Contains(u.Id));
        }
        // Sorting by name gives Take(10) in the callers a stable alphabetical cut.
        return query.OrderBy(u => u.Name);
    }

    /// <summary>
    /// Returns null when the id exists but falls outside what the caller may see in autocomplete.
    /// </summary>
    public async Task<AppUser?> GetUserByIdForAutocompleteAsync(Guid id, AppUser currentUser)
        => await selectUsersAutocomplete(currentUser).FirstOrDefaultAsync(u => u.Id == id);

    /// <summary>
    /// Search term matching may include the default identifier and the social name, depending on
    /// configuration; at most 10 users return.
    /// </summary>
    public async Task<List<AppUser>> SelectUsersAutocompleteAsync(string searchTerm, AppUser currentUser)
        => await selectUsersAutocomplete(currentUser)
        .WithSearchTerm(searchTerm, identifierConfig.Value.IsDefaultIdentifierSearchable(), socialNameConfig.Value.Enabled)
            .Take(10)
            .ToListAsync();

    /// <summary>
    /// Each non-null filter field adds another condition, so all given fields must match; with
    /// every field null it returns the first 10 visible users.
    /// </summary>
    public async Task<List<AppUser>> SelectUsersAutocompleteAsync(UserQueryFilter filter, AppUser currentUser)
    {
        var users = selectUsersAutocomplete(currentUser);

        if(filter.Name != null)
            users = users.Where(UserPredicates.NameMatcher(filter.Name, socialNameConfig.Value.Enabled));

        if(filter.EmailAddress != null)
            users = users.Where(u => u.EmailAddress.Contains(filter.EmailAddress));

        // The identifier matcher also receives the email filter, which may be null.
        if (filter.Identifier != null)
            users = users.Where(this.idHandlerProvider.ParticipantIdentifierMatcher(filter.Identifier, filter.EmailAddress));

        return await users.Take(10).ToListAsync();
    }

    /// <summary>
    /// Gets a user by the external subject identifier.
    /// </summary>
    public virtual async Task<AppUser?> SelectBySubjectAsync(string subject)
        => await users.FirstOrDefaultAsync(u => u.Subject == subject);

    /// <summary>
    /// Prefers the scalar Identifier column and falls back to the first non-deleted identifier row
    /// of the requested type.
    /// </summary>
    public virtual async Task<string?> SelectGrantIdentifierBySubjectAsync(string subject, IdentifierTypes grantIdentifierType)
    {
        // Converts the enum to its stored type code so the comparison is done in the database.
        var typeCode = EnumEncoding.GetCode(grantIdentifierType)!;
        // Note: .Users directly works because subject is globally unique
        var identifiers = await this.dbContext
            .Users
            .Where(u => u.Subject == subject)
            .Select(u => new
            {
                Scalar = u.Identifier,
                Typed = u.Identifiers.Where(i => i.TypeCode == typeCode && i.DeleteDateUtc == null).Select(i => i.Value).FirstOrDefault(),
            })
            .FirstOrDefaultAsync();
        
        // For example, a user with an empty scalar and a typed row "X" returns "X"; an unknown
        // subject returns null.
        if (!string.IsNullOrEmpty(identifiers?.Scalar))
            return identifiers.Scalar;

        return identifiers?.Typed;
    }

    /// <summary>
    /// Projects only the Id to avoid loading the entity; throws UserNotFound instead of returning
    /// an empty Guid.
    /// </summary>
    public async Task<Guid> SelectUserIdBySubjectAsync(string subject)
    {
        var user = await this.users
            .Where(u => u.Subject == subject)
            .Select(u => new { u.Id })
            .FirstOrDefaultAsync();

        if(user == null)
            throw this.exception.Api(ErrorCodes.UserNotFound, new { subject });

        return user.Id;
    }

    /// <summary>
    /// Gets the subscription that the user owns personally, not an organization's subscription.
    /// </summary>
    /// <param name="ignoreQueryFilters">When true, will get the subscription even if it has been deleted.</param>
    public async Task<Subscription?> GetUserPersonalSubscriptionAsync(Guid userId, bool throwIfNotFound = true, bool ignoreQueryFilters = false)
    {
        // Ignoring query filters also drops any other global filters on Subscriptions, not just
        // the deleted one.
        var subscriptions = ignoreQueryFilters ?
            this.dbContext.Subscriptions.IgnoreQueryFilters()
            : this.dbContext.Subscriptions;


        // The personal subscription is identified only by OwnerId matching the user.
        Subscription? subscription = await subscriptions
            .FirstOrDefaultAsync(s => s.OwnerId == userId);

        // With throwIfNotFound false the method returns null for a missing subscription.
        if(throwIfNotFound && subscription == null)
            throw exception.Api(ErrorCodes.SubscriptionNotFound, new { id = userId });

        return subscription;
    }

    /// <summary>
    /// Returns null when no subscription has that id.
    /// </summary>
    public async Task<AppUser?> GetOwnerOfPersonalSubscriptionAsync(Guid subscriptionId)
        => await dbContext.Subscriptions
            .Include(s => s.Owner)
            .Where(s => s.Id == subscriptionId)
            .Select(s => s.Owner)
            .FirstOrDefaultAsync();

    /// <summary>
    /// Replaces any previous secret, saves it immediately, then builds the enrollment URI from the
    /// user's identifier, email and new secret.
    /// </summary>
    public async Task<string> SetAuthenticatorAsync(AppUser user)
    {
        user.AuthenticatorSecret = authenticatorService.GenerateSecret();

        await dbContext.SaveChangesAsync();

        return authenticatorService.GetUri(user.Identifier, user.EmailAddress, user.AuthenticatorSecret);
    }

    public async Task<AppAuthenticationProfile?> SelectAuthenticationProfileByUserIdAsync(Guid id)
        => await this.dbContext.AuthenticationProfiles.FirstOrDefaultAsync(u => u.UserId == id);

    public async Task<AppAuthenticationProfile?> SelectAuthenticationProfileByIdAsync(Guid id)
        => await this.dbContext.AuthenticationProfiles.FirstOrDefaultAsync(u => u.Id == id);

    /// <summary>
    /// For example, with CPF usernames and an empty IdCpf it returns null without querying.
    /// </summary>
    public async Task<AppUser?> SelectByDsrSubjectIdentitiesAsync(SubjectIdentitiesData subjectIdentities)
    {
        var query = this.users.AsQueryable();

        // Match by CPF identifier when the login username is a CPF, otherwise by contact email.
        // Returns null when neither matches or the value to match is missing.
        if (this.oidcConfig.IsUsernameCpf())
        {
            if (string.IsNullOrEmpty(subjectIdentities.IdCpf)) return null;
            query = query.Where(u => u.Identifier == subjectIdentities.IdCpf);
        }
        else
        {
            if (string.IsNullOrEmpty(subjectIdentities.ContactEmail)) return null;
            query = query.Where(u => u.EmailAddress == subjectIdentities.ContactEmail);
        }

        AppUser? user = await query.FirstOrDefaultAsync();        

        return user;
    }

    /// <summary>
    /// Gives diff text a visible "(empty)" marker in place of null or blank values.
    /// </summary>
    private string getValueOrEmptyString(string? str)
    {
        if (string.IsNullOrEmpty(str)) 
            return "(empty)";

        return str;
    }

    /// <summary>
    /// True when the scalar Identifier value, compared case-insensitively, is already held by a
    /// non-deleted identifier of another type, so it is not copied into a default-type row.
    /// </summary>
    private static bool scalarValueBelongsToAnotherType(AppUser user, IdentifierTypes defaultType)
        => user.Identifiers.Any(i => !i.IsDeleted && i.Type != defaultType && string.Equals(i.Value, user.Identifier, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Updates the user with the given data and describes the changes made.
    /// </summary>
    /// <param name="user">The user to be updated.</param>
    /// <param name="data">The new user data.</param>
    /// <returns>The difference text, or null when nothing changed.</returns>
    public string? UpdateUserAndReturnDiff(AppUser user, UserData data)
    {
        // Collects one entry per changed field; changes are applied to the tracked entity but not
        // saved here.
        var diff = new List<string>();

        // Comparisons ignore case, so "ana" to "Ana" is neither recorded nor applied.
        if(!string.Equals(user.Name, data.Name, StringComparison.OrdinalIgnoreCase))
        {
            diff.Add($"Name: {user.Name} to {data.Name}");
            user.Name = data.Name;
        }

        if(!string.Equals(user.EmailAddress, data.EmailAddress, StringComparison.OrdinalIgnoreCase))
        {
            diff.Add($"Email: {user.EmailAddress} to {data.EmailAddress}");
            user.EmailAddress = data.EmailAddress;
        }

        // A missing IdentifierType is treated as the default type, so the scalar Identifier path
        // runs.
        var type = data.IdentifierType ?? this.identifierConfig.Value.GetDefaultIdentifierType();

        // Only update the Identifier field if the type is the default one
        if(type == this.identifierConfig.Value.GetDefaultIdentifierType())
        {
            // Identifier changes of non-default types are not handled in this method.
            var identifier = data.Identifier;
            if(!string.Equals(user.Identifier, identifier, StringComparison.OrdinalIgnoreCase))
            {
                diff.Add($"Identifier: {this.getValueOrEmptyString(user.Identifier)} to {this.getValueOrEmptyString(identifier)}");
                // Blank values are stored as null rather than an empty string.
                user.Identifier = !string.IsNullOrEmpty(identifier) ? identifier : null;

                // Clearing the scalar also soft-deletes the matching typed identifier row.
                if (string.IsNullOrEmpty(user.Identifier) && user.TryGetIdentifierOfType(type, out var existing))
                {
                    existing.MarkDeleted();
                }
            }

            // Runs even when the scalar is unchanged, so a missing default-type row is created or
            // an outdated one is synced; validation in AddOrUpdateIdentifierOfUser can throw here.
            if (!string.IsNullOrEmpty(user.Identifier) && !scalarValueBelongsToAnotherType(user, type))
                AddOrUpdateIdentifierOfUser(user, type, user.Identifier);
        }

        // Keeps only digits, '+' and '.'; for example "+55 (11) 9876-5432" becomes
        // "+551198765432".
        string? phone = !string.IsNullOrEmpty(data.Phone) ? Regex.Replace(data.Phone, @"[^.0-9+]", "") : null;
        if(!string.Equals(user.Phone, phone, StringComparison.OrdinalIgnoreCase))
        {
            diff.Add($"Phone: {this.getValueOrEmptyString(user.Phone)} to {this.getValueOrEmptyString(phone)}");
            user.Phone = phone;
        }

        // Entries are joined into one line, for example "Modified user data: Name: A to B, Phone:
        // (empty) to 123".
        return diff.Any() ? $"Modified user data: {diff.ToCommaSeparatedString()}" : null;
    }

    public async Task<List<UserReportDto>> SelectByAdminRoleAsync(bool filterAdmins)
    {
        var queryBase = this.users.AsQueryable();

        if(filterAdmins)
        {
            // Bitwise test so users with other root roles as well as Administrator still match.
            var adminFlag = RootRoles.Administrator.ToFlag();
            queryBase = queryBase.Where(user => (user.RootRoleFlags & adminFlag) == adminFlag);
        }

        // Projects only the report fields with non-deleted identifiers and without tracking.
        var query =
        (
            from u in queryBase
            select new { u.Id, u.Name, u.SocialName, u.EmailAddress, u.Identifier, Identifiers = u.Identifiers.Where(i => i.DeleteDateUtc == null).ToList(), u.Phone, u.RootRoleFlags, u.NotificationLanguageCode }
        ).AsNoTracking();

        var items = await query.ToListAsync();

        // The language code is converted to an enum after ToListAsync, so that conversion runs in
        // memory.
        return items.Select(u => new UserReportDto
        {
            Id = u.Id,
            Name = u.Name,
            SocialName = u.SocialName,
            EmailAddress = u.EmailAddress,
            Identifier = u.Identifier,
            Identifiers = u.Identifiers,
            Phone = u.Phone,
            RootRoleFlags = u.RootRoleFlags,
            NotificationLanguage = u.NotificationLanguageCode.ToNullableEnum<NotificationLanguage>()
        }).ToList();
    }

    /// <summary>
    /// Yields one row per user and subscription where the user has any role flags, so a user in
    /// several subscriptions appears several times.
    /// </summary>
    public async Task<List<UserSubscriptionRolesDto>> SelectAllByOrganizationAsync()
    {
        var query =
        (
            from sa in this.dbContext.SubscriptionAccess.AsNoTracking()
            join a in this.dbContext.Agents on sa.AgentId equals a.Id
            where a is AppUser && sa.RoleFlags > 0
            select new UserSubscriptionRolesDto()
            {
                // Agents are narrowed to AppUser by the where clause, so the casts here pick
                // user-only columns.
                Id = a.Id,
                Name = a.Name,
                SocialName = (a as AppUser)!.SocialName,
                Identifier = (a as AppUser)!.Identifier,
                Identifiers = (a as AppUser)!.Identifiers,
                EmailAddress = (a as AppUser)!.EmailAddress,
                Phone = (a as AppUser)!.Phone,
                SubscriptionId = sa.Subscription.Id,
                SubscriptionName = sa.Subscription.Name,
                Roles = sa.Roles,
            }
        );

        return await query.ToListAsync();
    }

    public virtual async Task<bool> IsIdentifierUsedAsync(string identifier, IdentifierTypes type)
    {
        // Compares on the stored type code because the value is matched against the Identifiers
        // table across all users.
        var typeCode = EnumEncoding.GetCode(type);
        var identifiers = this.dbContext.Identifiers;
        // Value comparison is exact here, unlike the case-insensitive checks in
        // UpdateUserAndReturnDiff.
        return await identifiers.AnyAsync(i => i.Value == identifier && i.TypeCode == typeCode);
    }

    public Identifier AddOrUpdateIdentifierOfUser(AppUser user, IdentifierTypes type, string value)
    {
        // Validation runs before any change, so an invalid value throws without touching the user.
        this.ensureValidIdentifier(type, value);

        if (user.TryGetIdentifierOfType(type, out var identifier))
        {
            // An unchanged value leaves the row and its UpdateDateUtc untouched.
            if (identifier.Value != value)
            {
                identifier.Value = value;
                identifier.UpdateDateUtc = DateTime.UtcNow;
                this.dbContext.Identifiers.Update(identifier);
            }
            return identifier;
        }
        else
        {
            // No identifier of this type exists yet, so a new row is staged.
            return this.AddNewIdentifier(user, type, value);
        }
    }

    public Identifier AddNewIdentifier(AppUser user, IdentifierTypes type, string value)
    {
        this.ensureValidIdentifier(type, value);

        // Enforces at most one identifier per type on the loaded collection, so a caller with
        // unloaded Identifiers would not see existing rows.
        if (user.TryGetIdentifierOfType(type, out _))
        {
            throw new InvalidOperationException($"User {user.Id} already has an identifier of type {type}. Cannot add another identifier of the same type.");
        }

        // Id comes from the COMB provider; creation and update times both start at the current UTC
        // time.
        var identifier = new Identifier
        {
            Id = this.combProvider.Create(),
            UserId = user.Id,
            CreationDateUtc = DateTime.UtcNow,
            UpdateDateUtc = DateTime.UtcNow,
            Type = type,
            Value = value,
        };

        // Adding to both the navigation collection and the DbSet keeps the in-memory user
        // consistent before the caller saves.
        user.Identifiers.Add(identifier);
        this.dbContext.Identifiers.Add(identifier);
        return identifier;
    }

    private void ensureValidIdentifier(IdentifierTypes type, string value)
    {
        // Each identifier type has its own handler deciding validity; an invalid value throws
        // InvalidOperationException.
        var handler = this.idHandlerProvider.GetHandlerOfType(type);
        if (!handler.IsValid(value))
        {
            throw new InvalidOperationException($"Received an invalid identifier of type {type}. Operation is forbidden.");
        }
    }
}
