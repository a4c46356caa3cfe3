/*
 * Keeps local user records in step with accounts in the Grant identity provider. It resolves
 * document participants to users, reconciles ("rectifies") participant data against stored users,
 * and maintains profile data such as authentication profiles, identifiers, notification
 * preferences and welcome emails. Participant resolution runs FindOrCreateParticipantsAsync →
 * FindOrCreateParticipantAsync → FindOrCreateGrantUserAsync → GetOrCreateUserAsync.
 * FindOrCreateGrantUserAsync picks an email-only, alternative-claims or all-claims search from
 * IdentifierScopeConfig, and GetOrCreateUserAsync tolerates a concurrent insert of the same
 * subject. The rectify methods overwrite the caller's participant with stored values and return a
 * model only when something the caller sent differed. Many methods change tracked entities in the
 * shared scoped AppDbContext without saving them, and emails and blob deletions are handed to the
 * job scheduler.
 */
using Grant.Id.Api;
using Grant.Id.Api.Applications;
using Grant.Id.Api.Models;
using Grant.Id.Api.Users;
using Grant.Id.Client;
using UserModel = Grant.Id.Api.Models.UserModel;
using Hangfire;
using Melsano.Commons.EmailSender;
using Melsano.RestClient;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Api.AuthenticationProfile;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Api.Subscriptions;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Signer.Site.Services.NotificationSenders.Email;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RT.Comb;
using System.Linq.Expressions;
using System.Security.Authentication;
using System.Security.Claims;

namespace Melsano.Signer.Site.Business
{
    public partial class UserService
    {
        private readonly ILogger           logger;
        private readonly BusinessService   business;
        private readonly IGrantIdUserService grantIdUserService;
        private readonly AppGeneralConfig  appGeneralConfig;
        private readonly BlobStorage       blobStorage;
        private readonly AppDbContext      dbContext;
        private readonly ModelConverter    modelConverter;
        private readonly IdentifierHandlerProvider identifierHandlerProvider;
        private readonly OidcConfig        oidcConfig;
        private readonly UserRepository    userRepository;
        /// <summary>
        /// Builds the API exceptions thrown for identifier collisions and for failed
        /// identity-provider calls.
        /// </summary>
        private readonly ExceptionBuilder  exception;
        /// <summary>
        /// Kept as IOptions and read through Value at each use, unlike most configuration objects,
        /// which the constructor unwraps once.
        /// </summary>
        private readonly IOptions<GeneralConfig> generalConfig;
        private readonly IEmailNotificationSender    mailSender;
        private readonly IOptions<EmailConfig>    emailConfig;
        private readonly DatavalidIdentifierRepository datavalidIdentifierRepository;
        private readonly CustomLocalizerService    customLocalizerService;
        private readonly SignerMailFormatter       signerMailFormatter;
        private readonly FileValidatorService      fileValidatorService;
        private readonly SubscriptionService       subscriptionService;
        /// <summary>
        /// Enqueues background jobs (organization welcome emails, company image deletion) so that
        /// they run outside the current request.
        /// </summary>
        private readonly IJobScheduler             jobScheduler;
        private readonly FolderService             folderService;
        private readonly ICombProvider             combProvider;
        /// <summary>
        /// Its IsOpen flag decides which newly resolved participants qualify for a welcome message
        /// in FindOrCreateParticipantAsync.
        /// </summary>
        private readonly AccessControlConfig       accessControlConfig;
        /// <summary>
        /// Drives most identifier decisions in this class: the default identifier type, whether a
        /// user may hold several identifier types, the uniqueness mode per type, and whether
        /// identifiers are written to the identity provider.
        /// </summary>
        private readonly IdentifierScopeConfig     identifierScopeConfig;
        private readonly SocialNameFormatter       socialNameFormatter;

        /// <summary>
        /// Every options wrapper except generalConfig and emailConfig is unwrapped to its Value
        /// here, so later changes to those option values are not seen by this instance.
        /// </summary>
        public UserService(ILogger<UserService> logger, BusinessService business, UserRepository userRepository,
                           IGrantIdUserService grantIdUserService,
                           IOptions<OidcConfig> oidcConfig, BlobStorage blobStorage, AppDbContext dbContext,
                           ModelConverter modelConverter, IOptions<AppGeneralConfig> appGeneralConfig,
                           IdentifierHandlerProvider identifierHandlerProvider, ExceptionBuilder exception,
                           IOptions<GeneralConfig> generalConfig, IEmailNotificationSender mailSender, IOptions<EmailConfig> emailConfig,
                           DatavalidIdentifierRepository datavalidIdentifierRepository, CustomLocalizerService customLocalizerService,
                           SignerMailFormatter signerMailFormatter, FileValidatorService fileValidatorService,
                           IOptions<AccessControlConfig> accessControlConfig, SubscriptionService subscriptionService,
                           IJobScheduler jobScheduler, FolderService folderService, ICombProvider combProvider,
                           IOptions<IdentifierScopeConfig> identifierScopeConfig,
                           SocialNameFormatter socialNameFormatter)
        {
            this.logger                      = logger;
            this.business                    = business;
            this.userRepository              = userRepository;
            this.grantIdUserService          = grantIdUserService;
            this.appGeneralConfig            = appGeneralConfig.Value;
            this.blobStorage                 = blobStorage;
            this.dbContext                   = dbContext;
            this.modelConverter              = modelConverter;
            this.identifierHandlerProvider   = identifierHandlerProvider;
            this.exception                   = exception;
            this.generalConfig               = generalConfig;
            this.mailSender                  = mailSender;
            this.emailConfig                 = emailConfig;
            this.datavalidIdentifierRepository = datavalidIdentifierRepository;
            this.customLocalizerService      = customLocalizerService;
            this.signerMailFormatter         = signerMailFormatter;
            this.fileValidatorService        = fileValidatorService;
            this.subscriptionService         = subscriptionService;
            this.jobScheduler                = jobScheduler;
            this.folderService               = folderService;
            this.combProvider                = combProvider;
            this.oidcConfig                  = oidcConfig.Value;
            this.accessControlConfig         = accessControlConfig.Value;
            this.identifierScopeConfig       = identifierScopeConfig.Value;
            this.socialNameFormatter = socialNameFormatter;
        }

        /// <summary>
        /// Returns the local user for the identity subject and creates it when it is absent.
        /// Created is true only when this call inserted the row. A null input returns (null, false)
        /// without touching the database, which is how a participant that could not be found or
        /// created ends up with no user.
        /// </summary>
        public async Task<(User User, bool Created)> GetOrCreateUserAsync(GrantUserDto userData)
        {
            bool created = false;
    
            if (userData == null) return (null, created);

            User user = await userRepository.SelectBySubjectAsync(userData.Subject);
            if (user == null)
            {
                // Takes a snapshot of the entities already pending insertion. After a failed
                // create, only the entities added by this attempt are detached, and the caller's
                // own pending inserts stay in the context.
                var pendingBeforeCreation = dbContext.ChangeTracker.Entries()
                    .Where(e => e.State == EntityState.Added)
                    .Select(e => e.Entity)
                    .ToHashSet();
                
                // Another request can insert the same subject between the lookup above and this
                // insert. That shows up either as a unique-index violation from the database or as
                // an identifier-already-used API error, and both are handled below.
                try
                {
                    user = await CreateUserAsync(userData);
                    created = true;
                }
                catch (Exception ex) when (mayHaveLostTheCreationRace(ex))
                {
                    // The half-added entities must be detached first. Otherwise they would stay in
                    // the Added state, and the next SaveChangesAsync on this context would repeat
                    // the failing insert.
                    detachAddedSince(pendingBeforeCreation);
                    user = await userRepository.SelectBySubjectAsync(userData.Subject);
                    // If the second read still finds no user, the failure was not a lost race, so
                    // the original exception is rethrown unchanged.
                    if (user == null) throw;
                }
            }
            return (user, created);
        }

        /// <summary>
        /// Decides whether a create failure looks like a concurrent creation of the same subject. A
        /// database failure qualifies only when its inner SqlException is a SQL Server
        /// duplicate-key error and names the subject index. An ApiException qualifies when the
        /// identifier handler provider recognises its code as identifier-already-in-use.
        /// </summary>
        private bool mayHaveLostTheCreationRace(Exception ex)
        {
            if (ex is DbUpdateException &&
                ex.InnerException is Microsoft.Data.SqlClient.SqlException sqlEx)
            {
                // Error 2601 is a duplicate in a unique index and 2627 a unique-constraint
                // violation. Checking the message for the subject index name keeps duplicates on
                // other unique indexes from being treated as a race and retried.
                return sqlEx.Number is 2601 or 2627
                    && sqlEx.Message.Contains(SubjectUniqueIndexName);
            }
            return ex is ApiException ae && identifierHandlerProvider.IsIdentifierAlreadyBeingUsedCode(ae.ErrorCode);
        }

        /// <summary>
        /// Detaches every entity that entered the Added state after the snapshot was taken.
        /// Entities that were already pending keep their state.
        /// </summary>
        private void detachAddedSince(HashSet<object> pendingBefore)
        {
            var added = dbContext.ChangeTracker.Entries()
                .Where(e => e.State == EntityState.Added && !pendingBefore.Contains(e.Entity))
                .ToList();                
            foreach (var entry in added)
            {
                entry.State = EntityState.Detached;
            }
        }
        
        /// <summary>
        /// Must equal the name of the database index on the subject column. If the names differ, a
        /// lost creation race is rethrown instead of recovered.
        /// </summary>
        private const string SubjectUniqueIndexName = "IX_Agents_Subject";
        
        /// <summary>
        /// Copies the identity data into UserData, normalising the phone number, and lets
        /// BusinessService persist the user. The method is virtual, so a subclass may replace it,
        /// and GetOrCreateUserAsync then calls the override.
        /// </summary>
        virtual public async Task<User> CreateUserAsync(GrantUserDto data)
        {
            UserData userData = new UserData()
            {
                EmailAddress           = data.Email,
                Name                   = data.Name,
                Phone                  = data.Phone.NormalizePhone(),
                Subject                = data.Subject,
                Identifier             = data.Identifier,
                IdentifierType         = data.IdentifierType,
                CreatedBySubscriptionId = data.CreatedBySubscriptionId
            };

            return await business.CreateUserAsync(userData);
        }

        /// <summary>
        /// Resolves each participant to a local user and returns the users keyed by user id.
        /// Participants that resolve to null are left out. Each resolved participant also gets its
        /// Id set by FindOrCreateParticipantAsync, which is how callers such as
        /// CheckRectifyParticipantsAsync match request entries back to the dictionary.
        /// </summary>
        public async Task<Dictionary<Guid,User>> FindOrCreateParticipantsAsync(List<ParticipantUserModel> participants, bool disablePendingActionNotifications = false, Subscription subscription = null,
            bool createIfNotFoundOnGrant = true)
        {
            var usersDict = new Dictionary<Guid, User>();

            foreach(ParticipantUserModel participant in participants)
            {
                // A participant whose Id is already a key is skipped, which avoids a second
                // lookup. Participants without an Id are always resolved.
                if (participant.Id.HasValue)
                {
                    if (usersDict.ContainsKey(participant.Id.Value))
                        continue;
                }
                // addedToOrganization is passed as false, so batch resolution never enqueues the
                // organization welcome job. The participant welcome flag can still be set.
                User user = await FindOrCreateParticipantAsync(participant, subscription, disablePendingActionNotifications, false, createIfNotFoundOnGrant);
                if (user != null)
                {
                    // TryAdd keeps the first entry when two participants, for example two entries
                    // with the same email and no Id, resolve to the same user.
                    usersDict.TryAdd(user.Id, user);
                }
            }
            return usersDict;
        }

        /// <summary>
        /// Loads the user by participant Id when one is given. Otherwise it finds or creates the
        /// identity-provider account and then the local user. It then decides on welcome
        /// notifications and writes the resolved user id back into participant.Id. It returns null
        /// when no identity account was found and creation was not allowed.
        /// </summary>
        public async Task<User> FindOrCreateParticipantAsync(ParticipantUserModel participant, Subscription subscription = null,
            bool disablePendingActionNotifications = false,bool addedToOrganization = false,
            bool createIfNotFoundOnGrant = true)
        {
            Subscription subscriptionDB = subscription;

            User userDB = null;
            // An Id that matches no row falls through to the identity-provider lookup below,
            // exactly as if no Id had been given.
            if (participant.Id.HasValue)
            {
                userDB = await userRepository.SelectByIdAsync(participant.Id.Value);
            }
            bool userCreatedNow = false;
            bool userRectifiedNow = false;
            if (userDB == null)
            {
                (GrantUserDto guser, bool grantCreatedNow) = await FindOrCreateGrantUserAsync(participant, subscriptionDB, createIfNotFoundOnGrant);
                // A newly created identity-provider account counts toward the welcome decision
                // below, even when the local user was found rather than created.
                userRectifiedNow = grantCreatedNow;
                (userDB, userCreatedNow) = await GetOrCreateUserAsync(guser);
            }

            if (userDB != null)
            {
                // Loads the AppSubscriptions collection explicitly on the tracked user so that it
                // is populated for the code that receives this user.
                await dbContext.Entry(userDB).Collection(u => u.AppSubscriptions).LoadAsync();
                participant.Id = userDB.Id;

                bool userWasCreatedNowOrRectified = userCreatedNow || userRectifiedNow;

                // The organization path applies only when the caller asks for it and the
                // subscription has a name and no OwnerId.
                bool userAddedToOrganization =
                    !string.IsNullOrEmpty(subscriptionDB?.Name) &&
                    subscriptionDB.OwnerId == null &&
                    addedToOrganization;

                // The check looks for any subscription access row of this user with non-zero role
                // flags. When the user is not being added to an organization, the &&
                // short-circuits and no query runs.
                bool participantHasAccessInSubscription = userAddedToOrganization && await dbContext.SubscriptionAccess.AnyAsync(sa =>
                    sa.AgentId == userDB.Id &&
                    sa.RoleFlags != 0);

                // A user is welcomed when access control is open and the user was created or
                // rectified now. A user is also welcomed when being added to an organization and
                // either new, or, under closed access control, holding no subscription roles and
                // no root roles. Example: closed control, an existing user with no roles added to
                // an organization → welcome. The same user holding a root role → no welcome.
                if (
                    //open access control: users created or rectified now are welcomed
                    (accessControlConfig.IsOpen && userWasCreatedNowOrRectified) ||

                    //in closed access control, users created manually in organizations have welcome email
                    (userAddedToOrganization && (userWasCreatedNowOrRectified ||
                    (!accessControlConfig.IsOpen && !participantHasAccessInSubscription && !userDB.AllRootRoles.Any()))))
                {
                    if(!disablePendingActionNotifications)
                    {
                        if (userAddedToOrganization)
                        {
                            if (!appGeneralConfig.OrganizationUserWelcomeMessageDisabled)
                            {
                                // The email is sent later by the job. The subscription name and id
                                // are captured now, and the OrganizationUserWelcomeMessageDisabled
                                // flag suppresses only this organization email.
                                jobScheduler.Enqueue<INotifyJob>(j => j.RunSendWelcomeEmailAsync(userDB.Id, subscriptionDB.Name, subscriptionDB.Id, JobCancellationToken.Null));
                            }
                        }
                        else
                        {
                            // Ordinary participants are only flagged here. The change stays
                            // pending in the context until some later save, and
                            // SendWelcomeEmailAsync reads and clears the flag.
                            userDB.ShouldReceiveWelcomeMessage = appGeneralConfig.ShouldSendParticipantWelcomeMessage();
                        }
                    }
                }
            }

            return userDB;
        }

        /// <summary>
        /// Chooses how to search the identity provider. Email-only search is used when identifier
        /// sync is off. The requested type, or the default type, plus an email fallback is used
        /// when several identifier types per user are allowed. Otherwise the default-handler path
        /// is used. Created is true when a new identity account was made.
        /// </summary>
        public async Task<(GrantUserDto GrantUser, bool Created)> FindOrCreateGrantUserAsync(ParticipantUserModel participant, Subscription subscription = null, bool createIfNotFound = true)
        {
            // 1. Normalize identifier first
            // This is required for "By Local Claims" search
            // identifiers are stores normalized
            var identifierType = identifierHandlerProvider.GetHandlerOfType(participant.IdentifierType);
            // Normalisation happens in place, so the caller's participant keeps the normalised
            // identifier even though the searches below work on a clone.
            participant.Identifier = identifierType.NormalizeIdentifier(participant.Identifier);
            // 2. Clone it for safety
            ParticipantUserModel tempParticipant = participant.Clone();

            if (identifierScopeConfig.DisableGrantIdIdentifierSync)
            {
                return await findOrCreateGrantUserByEmailOnlyAsync(subscription, createIfNotFound, tempParticipant);
            }

            if (identifierScopeConfig.EnableMultipleIdentifiersPerUser)
            {
                // The fallback flag is true here, so an identifier search that finds nobody is
                // followed by an email search before any account is created.
                return await findOrCreateGrantUserByAlternativeClaimsOnlyAsync(
                    subscription, 
                    createIfNotFound, 
                    tempParticipant, 
                    participant.IdentifierType ?? identifierScopeConfig.GetDefaultIdentifierType(),
                    true);
            }
            // The original participant is passed, not the clone. That method normalises with the
            // default handler and clones again.
            return await findOrCreateGrantUserByAllClaimsAsync(participant, subscription, createIfNotFound);
        }
        
        /// <summary>
        /// Looks up the identity user by the identifier claim first, then by email. On an
        /// identifier hit, the returned identifier is the search value. On an email hit, it is read
        /// from the account's CPF claim. An account is created when nothing matches and creation is
        /// allowed, and Created reports that.
        /// </summary>
        private async Task<(GrantUserDto, bool)> findOrCreateGrantUserByAlternativeClaimsOnlyAsync(Subscription subscription,
            bool createIfNotFound,
            ParticipantUserModel tempParticipant,
            IdentifierTypes identifierType,
            bool fallBackToEmailSearch)
        {
            UserModel grantUser = null;
            string grantIdentifier = null;

            // With several identifier types per user, only the default type is mirrored to the
            // identity provider. With a single type, every type is.
            var isGrantIdentifierType =
                identifierType == identifierScopeConfig.GetDefaultIdentifierType() ||
                !identifierScopeConfig.EnableMultipleIdentifiersPerUser;
            var identifierMode = identifierScopeConfig.GetModeForType(identifierType);
            var shouldFindByIdentifier =
                isGrantIdentifierType &&
                !string.IsNullOrEmpty(tempParticipant.Identifier) &&
                identifierMode.IsUnique();
            // This flag replaces the IsUnique() test with an exact comparison against
            // CountryIdentifierModes.Unique, and the check no longer looks at whether the
            // identifier is empty.
            if (appGeneralConfig.SearchByIdentifierOnlyForUniqueIdentifierMode)
            {
                shouldFindByIdentifier =
                    isGrantIdentifierType &&
                    identifierMode == CountryIdentifierModes.Unique;
            }

            if (shouldFindByIdentifier)
            {
                // The search always uses the configured CPF claim name, whatever the identifier
                // type, and the first match wins.
                var usersByClaimCpf = await grantIdUserService.GetUsersByClaimAsync(oidcConfig.CpfClaim, tempParticipant.Identifier);

                grantUser = usersByClaimCpf.FirstOrDefault();

                grantIdentifier = tempParticipant.Identifier;
            }

            // Email search runs when the identifier search was skipped, or when it ran, found
            // nobody and the fallback is allowed. Example: the fallback is false and the
            // identifier search found nobody → no email search, so a new account is created if
            // creation is allowed.
            if (grantUser == null && (!shouldFindByIdentifier || fallBackToEmailSearch))
            {
                // The CPF claim is requested with the results so the matched account's identifier
                // can be read below.
                var users = await grantIdUserService.GetUsersAsync(true, 10, null, "email", tempParticipant.Email, new List<string> { oidcConfig.CpfClaim });

                // The provider search is not treated as exact, so only a case-insensitive exact
                // email match is accepted.
                grantUser = users.FirstOrDefault(u => u.Email.Equals(tempParticipant.Email, StringComparison.InvariantCultureIgnoreCase));
                grantIdentifier = grantUser?.Claims?.FirstOrDefault(c => c.Name == oidcConfig.CpfClaim)?.Value;
            }

            GrantUserDto data = null;
            bool declaredUser = false;
            if (grantUser != null)
            {
                data = new GrantUserDto(grantUser, grantIdentifier, identifierType, subscription?.Id);
            }

            if (data == null && createIfNotFound)
            {
                data = await createGrantUserAsync(tempParticipant, subscription?.Id);
                // Marks that a new identity account was made; the caller receives this as Created.
                declaredUser = true;
            }

            return (data, declaredUser);
        }

        /// <summary>
        /// Email-only variant for when identifiers are not synced to the provider. The
        /// participant's own identifier and type are carried into the DTO instead of being read
        /// from the account.
        /// </summary>
        private async Task<(GrantUserDto GrantUser, bool Created)> findOrCreateGrantUserByEmailOnlyAsync(
            Subscription subscription, bool createIfNotFound, ParticipantUserModel tempParticipant)
        {
            var users = await grantIdUserService.GetUsersAsync(
                true, 10, null, "email", tempParticipant.Email);

            // Permissive search in Grant: match email exactly but ignore case
            var user = users.FirstOrDefault(u => u.Email.Equals(tempParticipant.Email, StringComparison.InvariantCultureIgnoreCase));
            if (user != null)
            {
                return (new GrantUserDto(user, tempParticipant.Identifier, tempParticipant.IdentifierType, subscription?.Id), false);
            }

            // A miss without permission to create returns (null, false), which makes
            // GetOrCreateUserAsync return no user.
            if (!createIfNotFound)
            {
                return (null, false);
            }

            GrantUserDto result = await createGrantUserAsync(tempParticipant, subscription?.Id);
            return (result, true);
        }

        /// <summary>
        /// Finds or creates the Grant user of the participant by the default identifier.<br />
        /// When the username is the CPF, the user is searched by its identifier;
        /// otherwise delegates to findOrCreateGrantUserByAlternativeClaimsOnlyAsync.
        /// </summary>
        private async Task<(GrantUserDto GrantUser, bool Created)> findOrCreateGrantUserByAllClaimsAsync(ParticipantUserModel participant, Subscription subscription = null, bool createIfNotFound = true)
        {
            // When called from FindOrCreateGrantUserAsync, this runs only with a single identifier
            // type per user, so the default handler does the normalising.
            IIdentifierHandler identifierType = identifierHandlerProvider.GetHandler();
            participant.Identifier = identifierType.NormalizeIdentifier(participant.Identifier);

            // 2. Clone it for safety
            ParticipantUserModel tempParticipant = participant.Clone();

            if (oidcConfig.IsUsernameCpf())
            {
                GrantUserDto grantUserDto = null;
                bool createdNow = false;

                // A lookup by identifier signals a miss by throwing UserNotFound. That case is
                // handled below, and any other provider error propagates to the caller.
                try
                {
                    string grantIdentifier = getGrantIdentifierValue(tempParticipant);
                    UserModel user = await grantIdUserService.GetUserByIdentifierAsync(grantIdentifier);
                    grantUserDto = new GrantUserDto(user, grantIdentifier, tempParticipant.IdentifierType, subscription?.Id);

                }
                catch (GrantIdApiException gaex) when (gaex.Code == ErrorCode.UserNotFound)
                {
                    if (createIfNotFound)
                    {
                        grantUserDto = await createGrantUserAsync(tempParticipant, subscription?.Id);
                        createdNow = true;
                    }
                }
                // Returns (null, false) when the account was not found and creation was not
                // allowed.
                return (grantUserDto, createdNow);
            }
            else
            {
                // The fallback is false: if the identifier search runs and misses, no email search
                // is tried and a new account is created when allowed.
                return await findOrCreateGrantUserByAlternativeClaimsOnlyAsync(
                    subscription, 
                    createIfNotFound, 
                    tempParticipant, 
                    identifierScopeConfig.GetDefaultIdentifierType(),
                    false);
            }
        }

        /// <summary>
        /// Returns a DTO reusing the Grant user that owns the participant email only when:<br />
        /// • exactly one Grant user has that email (case-insensitive);<br />
        /// • its username is that email and it has no identifier claim;<br />
        /// • the identifier stored for it locally matches the participant identifier, or none is
        ///   stored and the participant identifier is not used by anyone else.<br />
        /// Otherwise returns null.
        /// </summary>
        private async Task<GrantUserDto> findEmailOwnerReusableAfterCollisionAsync(
            ParticipantUserModel participant,
            IdentifierTypes identifierType,
            Subscription subscription)
        {
            IEnumerable<UserModel> users = await grantIdUserService.GetUsersAsync(
                true, 10, null, "email", participant.Email, new List<string>{ oidcConfig.CpfClaim });

            List<UserModel> sameMailUsers = users
                .Where(u => string.Equals(u.Email, participant.Email, StringComparison.InvariantCultureIgnoreCase))
                .ToList();
            if (sameMailUsers.Count != 1) return null;

            UserModel emailOwner = sameMailUsers[0];
            bool usernameIsMail = string.Equals(emailOwner.Username, participant.Email, StringComparison.InvariantCultureIgnoreCase);
            bool ownerHasAnyClaim = emailOwner.Claims?.Any(c => c.Name == oidcConfig.CpfClaim && !string.IsNullOrEmpty(c.Value)) ?? false;
            if (!usernameIsMail || ownerHasAnyClaim) return null;

            string storedIdentifier = await userRepository.SelectGrantIdentifierBySubjectAsync(emailOwner.Id, identifierType);
            if (string.IsNullOrEmpty(storedIdentifier))
            {
                //no identifier of this type bound: reuse only if nobody else holds this identifier
                if (await userRepository.IsIdentifierUsedAsync(participant.Identifier, identifierType)) return null;
            }
            else if (identifierHandlerProvider.GetHandler().NormalizeIdentifier(storedIdentifier) != participant.Identifier)
            {
                //stored identifier belongs to a different person
                return null;
            }

            logger.LogInformation("Reusing Grant user {Subject} that owns the participant email after the create collided with it", emailOwner.Id);

            return new GrantUserDto(emailOwner, participant.Identifier, identifierType, subscription?.Id);
        }

        /// <summary>
        /// Creates the identity account and returns a DTO built from the participant's data plus
        /// the new subject id. No set-password email is sent here. SendWelcomeEmailAsync generates
        /// a set-password link for users who have no password.
        /// </summary>
        private async Task<GrantUserDto> createGrantUserAsync(ParticipantUserModel participant,
            Guid? subscriptionId)
        {
            var request = new ApplicationCreateUserRequest()
            {
                Name               = participant.Name,
                Email              = participant.Email,
                SendSetPasswordEmail = false,
                Phone              = participant.Phone.NormalizePhone(true),
                ReturnUrl          = generalConfig.Value.SiteUrl,
            };

            // The identifier is written to the new account only for the default type, or for any
            // type when a single type is used, and only when sync is enabled. Depending on the
            // OIDC configuration it goes into the username or into the CPF claim.
            if (identifierScopeConfig.GetDefaultIdentifierType() == participant.IdentifierType || !identifierScopeConfig.EnableMultipleIdentifiersPerUser)
            {
                //add cpf to username or claims only if sync is enabled
                if(!identifierScopeConfig.DisableGrantIdIdentifierSync)
                {
                    string identifierClaim = getGrantIdentifierValue(participant);

                    // Option 1 (Recommended): Taxpayer Registration (CPF) as Grant user.Username
                    if (oidcConfig.IsUsernameCpf())
                    {
                        request.Username = identifierClaim;
                    }
                    else
                    {
                        // Option 2: Taxpayer Registration (CPF) as custom claim
                        if (!string.IsNullOrEmpty(identifierClaim))
                        {
                            request.Claims = new List<ClaimModel>(1)
                            {
                                new ClaimModel()
                                {
                                    Name  = oidcConfig.CpfClaim,
                                    Value = identifierClaim
                                }
                            };
                        }
                    }
                }
            }

            try
            {
                ApplicationCreateUserResponse user = await grantIdUserService.CreateUserAsync(request);
                return new GrantUserDto(participant, user.Id, subscriptionId);
            }
            catch (GrantIdApiException ex) when (ex.Code == ErrorCode.EmailAlreadyTaken)
            {
                var identifierHandler = identifierHandlerProvider.GetHandlerOfType(participant.IdentifierType);
                throw exception.Api(ex, identifierHandler.IdentifierAlreadyBeingUsedCode, new { Identifier = identifierHandler.Format(participant.Identifier, false) });
            }
            catch (GrantIdApiException ex)
            {
                // Any other provider error is converted into an API exception that carries the
                // create request.
                throw exception.FromGrantId(ex, request);
            }
        }

        /// <summary>
        /// Rectification service layer responsible for syncing participant information with the
        /// database information, returning the data that should be updated in the action.<br />
        /// </summary>
        /// <param name="user">User to be rectified.</param>
        /// <param name="participant">Participant information to be rectified.</param>
        /// <param name="identifierTypeIsExplicit">True when the request explicitly chose the identifier type.</param>
        /// <returns>Returns the <see cref="RectifiedParticipantModel"/> if data was modified, or null if not.</returns>
        public async Task<RectifiedParticipantModel> RectifyParticipantAsync(User user, ParticipantUserModel participant,
            bool identifierTypeIsExplicit = true)
        {
            bool changed = false;

            // Requested is a clone of the input as it was sent. Rectified is the caller's own
            // participant object, which the following steps overwrite, so the caller's instance
            // changes in place.
            var rectified = new RectifiedParticipantModel()
            {
                UserId = user.Id,
                Rectified = participant,
                Requested = participant.Clone(),
            };

            // some times the name is updated in Grant in other ways, but not reflected in the user table
            if (user.Name != participant.Name)
            {
                // A differing name counts as a change only when the participant name is not the
                // user's shown name according to socialNameFormatter. The stored name replaces it
                // either way.
                changed |= !socialNameFormatter.IsShownNameOf(user, participant.Name);
                participant.Name = user.Name;
            }

            // Identifier rectification may also add identifier records or set user.Identifier
            // without saving. Only replacing the participant's identifier counts as a change.
            bool identifierRectified = await rectifyIdentifierAsync(user,participant, identifierTypeIsExplicit);
            changed |= identifierRectified;

            // When flow actions may carry their own email, the participant's email is left alone.
            // Otherwise it is forced to the stored address, and that counts as a change.
            if (!appGeneralConfig.AllowSetFlowActionEmail)
            {
                if (user.EmailAddress != participant.Email)
                {
                    participant.Email = user.EmailAddress;
                    changed = true;
                }
            }

            // The social name is always refreshed from the user and never counts as a change.
            participant.SocialName = socialNameFormatter.GetSocialName(user);

            // Null means nothing the caller sent needed correcting, although the participant
            // object may still have been updated, for example with the social name.
            return changed ? rectified : null;
        }

        /// <summary>
        /// Syncs the identifier of the user with the requested participant identifier.<br />
        /// Returns true when the participant identifier was replaced by the user identifier.
        /// </summary>
        private async Task<bool> rectifyIdentifierAsync(User user, ParticipantUserModel participant, bool identifierTypeIsExplicit)
        {
            // participant flow cannot choose the type (user just typed the raw identifier value)
            if (!identifierTypeIsExplicit && identifierScopeConfig.EnableMultipleIdentifiersPerUser)
                return false;

            // falls back to the default type when no type was chosen
            IdentifierTypes idType = participant.IdentifierType ?? identifierScopeConfig.GetDefaultIdentifierType();
            // the mirror and the reconciliation with Grant only apply to the default type
            bool grantSyncIdentifier = idType == identifierScopeConfig.GetDefaultIdentifierType() && !identifierScopeConfig.DisableGrantIdIdentifierSync;

            // The participant identifier is normalised for the comparisons below. A blank value
            // becomes null, which means no identifier was given.
            IIdentifierHandler idHandler = identifierHandlerProvider.GetHandlerOfType(idType);
            string participantIdentifier = !string.IsNullOrWhiteSpace(participant.Identifier)
                ? idHandler.NormalizeIdentifier(participant.Identifier)
                : null;

            // userIdentifier is the user's typed identifier record for this type, if one exists.
            // It is reassigned below whenever a new record is added.
            bool userIdentifierFound = user.TryGetIdentifierOfType(idType, out Identifier userIdentifier);

            // Sync case with an existing mirrored identifier. A typed record is created for the
            // mirror if missing, so the two agree. Then the participant is forced to the mirror
            // unless it left the identifier blank. Example: mirror "A", participant "B" → the
            // participant becomes "A" and true is returned.
            if (grantSyncIdentifier && !string.IsNullOrEmpty(user.Identifier))
            {
                if (!userIdentifierFound)
                {
                    userIdentifier = userRepository.AddNewIdentifier(user, idType, user.Identifier);
                    userIdentifierFound = true;
                }

                if (!isDeliberateNoIdentifier(participantIdentifier)
                 && !idHandler.AreEqualNormalized(participantIdentifier, user.Identifier))
                {
                    participant.Identifier = user.Identifier;
                    return true;
                }
            }

            // Sync case where the user has no identifier at all yet. The participant's identifier
            // is claimed for the user, after a uniqueness check when the type's mode requires one.
            if (grantSyncIdentifier && string.IsNullOrEmpty(user.Identifier) && !userIdentifierFound && !string.IsNullOrEmpty(participantIdentifier))
            {
                if (identifierScopeConfig.GetModeForType(idType).IsUnique())
                {
                    bool found = await userRepository.IsIdentifierUsedAsync(participantIdentifier, idType);
                    // Throws instead of binding an identifier that another user already holds.
                    if (found)
                        throw exception.Api(idHandler.IdentifierAlreadyBeingUsedCode, new { Identifier = idHandler.Format(participantIdentifier, false) });
                }

                user.Identifier = participantIdentifier;
                userIdentifier  = userRepository.AddNewIdentifier(user, idType, participantIdentifier);
                return false; // flow action data didn't change
            }

            // mirror the identifier of the default type into the local Identifier
            if (grantSyncIdentifier && string.IsNullOrEmpty(user.Identifier) && userIdentifierFound)
                user.Identifier = userIdentifier.Value;

            if (userIdentifierFound && !isDeliberateNoIdentifier(participantIdentifier)
             && !idHandler.AreEqualNormalized(userIdentifier.Value, participantIdentifier))
            {
                // the participant identifier differs from the user identifier:
                // the flow action identifier is rectified with the user identifier
                participant.Identifier = userIdentifier.Value;
                return true; // flow action data changed
            }

            // Non-synced or non-default types with no record yet: the participant's identifier is
            // stored as a new typed record, with the same uniqueness check first.
            if (!userIdentifierFound && !string.IsNullOrEmpty(participantIdentifier))
            {
                if (identifierScopeConfig.GetModeForType(idType).IsUnique())
                {
                    bool found = await userRepository.IsIdentifierUsedAsync(participantIdentifier, idType);
                    if (found)
                        throw exception.Api(idHandler.IdentifierAlreadyBeingUsedCode, new { Identifier = idHandler.Format(participantIdentifier, false) });
                }
                // the user has no identifier of this type: save the participant identifier
                // for future flows, the flow action data didn't change
                userIdentifier = userRepository.AddNewIdentifier(user, idType, participantIdentifier);
            }

            return false; // flow action data didn't change
        }

        /// <summary>
        /// An empty participant identifier means no identifier was informed; it must not
        /// replace the known identifier of the user.
        /// </summary>
        private static bool isDeliberateNoIdentifier(string participantIdentifier)
        {
            return string.IsNullOrEmpty(participantIdentifier);
        }

        /// <summary>
        /// Rectify service layer responsible for syncing edited action participant information.<br />
        /// </summary>
        /// <param name="user">User to be rectified.</param>
        /// <param name="action">Flow action edit data to be rectified.</param>
        /// <returns>Returns the <see cref="RectifiedParticipantModel"/> if data was modified, or null if not.</returns>
        public async Task<RectifiedParticipantModel> RectifyFlowActionEditAsync(User user, FlowActionEditModel action)
        {
            // Builds a participant from the stored user with the edited email and type.
            // identifierTypeIsExplicit is true only when the edit chose a type, so with several
            // identifiers enabled, an edit without a type skips identifier rectification.
            ParticipantUserModel participant = modelConverter.ToParticipantUserModel(user, action.ParticipantEmailAddress, null, null, action.IdentifierType);

            RectifiedParticipantModel rectified = await RectifyParticipantAsync(user, participant, action.IdentifierType.HasValue);
            if (rectified != null)
            {
                // Only the email is copied back into the edit model. The other corrected fields
                // are reported through the returned model.
                action.ParticipantEmailAddress = rectified.Rectified.Email;
            }

            return rectified;
        }

        /// <summary>
        /// Rectify service layer responsible for syncing edited signrule participant information.<br />
        /// </summary>
        /// <param name="user">User to be rectified.</param>
        /// <param name="signRuleUser">Signrule user edit data to be rectified.</param>
        /// <returns>Returns the <see cref="RectifiedParticipantModel"/> if data was modified, or null if not.</returns>
        public async Task<RectifiedParticipantModel> RectifySignRuleUserEditAsync(User user, SignRuleUserEditModel signRuleUser)
        {
            ParticipantUserModel participant = modelConverter.ToParticipantUserModel(user, signRuleUser.EmailAddress, null, null, signRuleUser.IdentifierType);

            // As with flow actions, identifier rectification depends on whether the sign rule edit
            // chose an identifier type.
            RectifiedParticipantModel rectified = await RectifyParticipantAsync(user, participant, signRuleUser.IdentifierType.HasValue);
            if (rectified != null)
            {
                signRuleUser.EmailAddress = rectified.Rectified.Email;
            }

            return rectified;
        }

        /// <summary>
        /// Rectify service layer responsible for syncing observer information.<br />
        /// </summary>
        /// <param name="user">User to be rectified.</param>
        /// <param name="observer">Observer data to be rectified.</param>
        /// <returns>Returns the <see cref="RectifiedParticipantModel"/> if data was modified, or null if not.</returns>
        public async Task<RectifiedParticipantModel> RectifyObserverEditAsync(User user, ObserverEditModel observer)
        {
            ParticipantUserModel participant = modelConverter.ToParticipantUserModel(user, observer.EmailAddress);

            // Observers carry no identifier type. Passing false skips identifier rectification
            // whenever several identifiers per user are enabled.
            RectifiedParticipantModel rectified = await RectifyParticipantAsync(user, participant, false);
            if (rectified != null)
            {
                observer.EmailAddress = rectified.Rectified.Email;
            }

            return rectified;
        }
 

        /// <summary>
        /// Resolves the participants without creating identity accounts and without notifications.
        /// It then reports each participant whose data would be corrected, together with its index
        /// in the request. Participants that resolve to no user are not reported.
        /// </summary>
        public async Task<RectifyParticipantsResponse> CheckRectifyParticipantsAsync(RectifyParticipantsRequest request, ClaimsPrincipal claims)
        {
            var authProfile = business.CurrentAgent;
            List<IndexedRectifiedParticipantModel> rectifiedParticipants = new List<IndexedRectifiedParticipantModel>();

            if (authProfile is Application mobileApp)
            {
                // An application bound to a subscription overrides whatever organization the
                // request named.
                if (mobileApp.SubscriptionId != null)
                    request.OrganizationId = mobileApp.SubscriptionId.Value; // organization marked at app
            }

            (Subscription subscriptionDB, Folder folder) = await folderService.GetOrCreateFolderToAddDocAsync(request.OrganizationId, request.FolderId, claims);

            // With createIfNotFoundOnGrant false, people unknown to the identity provider are not
            // created there. They resolve to null and get no rectification, although local users
            // may still be created for accounts that already exist.
            Dictionary<Guid,User> usersDict = await FindOrCreateParticipantsAsync(request.Participants, disablePendingActionNotifications:true, subscriptionDB, false);

            for (int index = 0; index < request.Participants.Count; index++)
            {
                ParticipantUserModel participant = request.Participants[index];

                // participant.Id is set during resolution, so only participants that resolved to a
                // user get here with a matching key.
                if (participant.Id.HasValue)
                {
                    if (usersDict.ContainsKey(participant.Id.Value))
                    {
                        // identifierTypeIsExplicit keeps its default of true, so identifiers are
                        // rectified for every resolved participant.
                        RectifiedParticipantModel rectifiedModel = await RectifyParticipantAsync(usersDict[participant.Id.Value], participant);
                        if (rectifiedModel != null)
                        {
                            rectifiedParticipants.Add(IndexedRectifiedParticipantModel.FromRectifiedParticipantModel(rectifiedModel, index));
                        }
                    }
                }
            }

            RectifyParticipantsResponse response = new RectifyParticipantsResponse()
            {
                RectifiedParticipants = rectifiedParticipants
            };

            return response;
        }

        public List<UserDisplayModel> AutocompleteUsersAndCheckOrganizationAccess(List<User> users, Guid? organizationId)
        {
            return users.ConvertAll(u =>
            {
                if (organizationId != null)
                {
                    // The access flag is null when AppSubscriptions is not loaded and true or
                    // false otherwise. Without an organization, the plain model is returned.
                    var hasAccessInSubscription = u.AppSubscriptions?.Any(s => s.SubscriptionId == organizationId.Value);
                    return modelConverter.ToModel(u, hasAccessInSubscription);
                }
                return modelConverter.ToModel(u);
            });
        }

        public async Task<(byte[] Image, string MimeType)> GetAuthenticationProfileCompanyImageAsync(AuthenticationProfile authenticationProfile)
        {
            byte[] image = await blobStorage.GetAsync(BlobStorageFolders.AuthenticatorCompanyImage, authenticationProfile.ImageStorageId);
            return (image, authenticationProfile.MimeType);
        }

        /// <summary>
        /// Only the image MIME type is validated, and only when one is given; the other profile
        /// fields pass through unchecked.
        /// </summary>
        private void validateProfileData(AuthenticationProfileData data)
        {
            if (!string.IsNullOrEmpty(data.MimeType))
            {
                fileValidatorService.EnsureValidImage(nameof(AuthenticationProfileData.MimeType), data.MimeType);
            }
        }

        /// <summary>
        /// Creates a profile with a new random id and a company identifier normalised by the
        /// default handler. The image is copied from the uploads folder under the same storage id
        /// before the row is saved, so if the copy throws, no profile row is saved.
        /// </summary>
        public async Task<AuthenticationProfileModel> SetAuthenticationProfileAsync(Guid userId, AuthenticationProfileData data)
        {
            validateProfileData(data);

            var authProfile = new AuthenticationProfile()
            {
                Id = Guid.NewGuid(),
                UserId = userId,
                CompanyName = data.CompanyName,
                CompanyIdentifier = identifierHandlerProvider.GetHandler().NormalizeCompanyIdentifier(data.CompanyIdentifier),
                Document = data.Document,
                DocumentEmissionDate = data.DocumentEmissionDate,
                ImageStorageId = data.ImageStorageId,
                MimeType = data.MimeType,
                Type = data.Type,
                Uf = data.Uf,
            };

            // Copy the image from the uploads folder to the company image folder
            if (!string.IsNullOrEmpty(data.ImageStorageId))
            {
                await blobStorage.CopyAsync(BlobStorageFolders.Uploads, data.ImageStorageId, BlobStorageFolders.AuthenticatorCompanyImage, data.ImageStorageId);
            }

            dbContext.AuthenticationProfiles.Add(authProfile);
            await dbContext.SaveChangesAsync();

            return modelConverter.ToModel(authProfile);
        }

        public async Task<AuthenticationProfileModel> UpdateAuthenticationProfileAsync(AuthenticationProfile authenticationProfile, AuthenticationProfileData data)
        {
            validateProfileData(data);

            // The old image is deleted only after the save succeeds, so a failed save leaves the
            // previous blob in place.
            string imgToDelete = "";

            authenticationProfile.CompanyName          = data.CompanyName;
            authenticationProfile.CompanyIdentifier    = identifierHandlerProvider.GetHandler().NormalizeCompanyIdentifier(data.CompanyIdentifier);
            authenticationProfile.Document             = data.Document;
            authenticationProfile.DocumentEmissionDate = data.DocumentEmissionDate;
            authenticationProfile.Type                 = data.Type;
            authenticationProfile.Uf                   = data.Uf;

            var oldImageStorageId = authenticationProfile.ImageStorageId;

            // A new image takes precedence over RemoveImage. When neither is set, the current
            // image and MIME type are kept.
            if(!string.IsNullOrEmpty(data.ImageStorageId))
            {
                // add new image and copy
                authenticationProfile.ImageStorageId = data.ImageStorageId;
                authenticationProfile.MimeType       = data.MimeType;
                await blobStorage.CopyAsync(BlobStorageFolders.Uploads, data.ImageStorageId,  BlobStorageFolders.AuthenticatorCompanyImage, data.ImageStorageId);
                imgToDelete = oldImageStorageId;
            }
            else if(data.RemoveImage)
            {
                // remove img
                authenticationProfile.ImageStorageId = null;
                authenticationProfile.MimeType       = null;
                imgToDelete = oldImageStorageId;
            }

            await dbContext.SaveChangesAsync();

            if (!string.IsNullOrEmpty(imgToDelete))
            {
                deleteAuthenticatorCompanyImage(imgToDelete);
            }

            return modelConverter.ToModel(authenticationProfile);
        }


        /// <summary>
        /// The blob is removed in a background job. Empty names are ignored, so the guard in the
        /// caller and this one are both harmless on an empty value.
        /// </summary>
        private void deleteAuthenticatorCompanyImage(string imageName)
        {
            if (!string.IsNullOrEmpty(imageName))
            {
                jobScheduler.Enqueue<IDeleteBlobJob>(j => j.RunAsync(BlobStorageFolders.AuthenticatorCompanyImage, imageName, JobCancellationToken.Null));
            }
        }

        public async Task<string> SetAuthenticatorAsync()
        {
            return await userRepository.SetAuthenticatorAsync(business.UserAgent());
        }

        /// <summary>
        /// Queries Grant for the email of a pre existent user with the given identifier
        /// </summary>
        /// <param name="type">Identifier type</param>
        /// <param name="identifier">Identifier value</param>
        /// <returns>The email of the user, or null if not found</returns>
        public async Task<string> TryGetGrantUserEmailByIdentifierAsync(IdentifierTypes type, string identifier)
        {
            // Only default-type identifiers synced to the provider can be looked up there. Every
            // other case returns null without calling the provider.
            if (identifierScopeConfig.DisableGrantIdIdentifierSync)
                return null;

            if (type != identifierScopeConfig.GetDefaultIdentifierType())
                return null;

            IIdentifierHandler identifierType = identifierHandlerProvider.GetHandler();

            identifier = identifierType.NormalizeIdentifier(identifier);

            if (string.IsNullOrEmpty(identifier))
                return null;

            string email;
            // A lookup with the identifier as username signals a miss with UserNotFound. A claim
            // lookup returns an empty list, and the null-conditional turns that into a null email.
            if (oidcConfig.IsUsernameCpf())
            {
                try
                {
                    UserModel user = await grantIdUserService.GetUserByIdentifierAsync(identifier);
                    return user.Email;
                }
                catch (GrantIdApiException ex) when (ex.Code == ErrorCode.UserNotFound)
                {
                    return null;
                }
            }
            else
            {
                List<UserModel> users = await grantIdUserService.GetUsersByClaimAsync(oidcConfig.CpfClaim, identifier);
                UserModel user = users.FirstOrDefault();
                email = user?.Email;
            }
            return email;
        }
        /// <summary>
        /// Try to add the identifier to the user if there is a change
        /// </summary>
        /// <param name="user">User without identifier</param>
        /// <param name="completedSignature">Completed signature holding the signer certificate</param>
        /// <returns></returns>
        public async Task TryAddIdentifierToUserAsync(User user, CompletedDocumentSignatureDto completedSignature)
        {
            // Acts only when the feature is enabled, the user exists and has no identifier, and
            // the signature carries a certificate.
            if (appGeneralConfig.UpdatedUserWithoutIdentifierAfterSignature
             && user != null
             && string.IsNullOrEmpty(user.Identifier)
             && completedSignature.Certificate != null)
            {
                // The identifier type is inferred from the certificate. The identifier is written
                // only when it is the default type and the provider keeps identifiers in a claim
                // rather than in the username.
                IIdentifierHandler idType = identifierHandlerProvider.InferFromCertificate(completedSignature.Certificate);

                string certificateIdentifier = idType
                    .NormalizeIdentifier(idType.GetIdentifierFromPkCertificate(completedSignature.Certificate));

                if (!string.IsNullOrEmpty(certificateIdentifier)
                    && !oidcConfig.IsUsernameCpf()
                    && idType.Type == identifierScopeConfig.GetDefaultIdentifierType())
                {
                    try
                    {
                        if(!identifierScopeConfig.DisableGrantIdIdentifierSync)
                        {
                            // The claim is added to the provider before the local save. If the
                            // provider call throws, user.Identifier is never assigned. Every error
                            // in this block is logged and swallowed, so the caller sees none of
                            // them.
                            await grantIdUserService.CreateUserClaimAsync(user.Subject, new ClaimModel()
                            {
                                Name = oidcConfig.CpfClaim,
                                Value = certificateIdentifier,
                            });
                        }

                        user.Identifier = certificateIdentifier;
                        await dbContext.SaveChangesAsync();
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex, "Error trying to add identifier {Identifier} to user {UserId}", certificateIdentifier, user.Id);
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Asynchronously send welcome email to user
        /// </summary>
        /// <param name="userId">Unique identifier of user to send email</param>
        /// <param name="subscriptionName">Subscription name</param>
        /// <param name="subscriptionId">Subscription id</param>
        /// <param name="ct">Send cancellation token</param>
        /// <returns></returns>
        public async Task SendWelcomeEmailAsync(Guid userId, string subscriptionName, Guid? subscriptionId, CancellationToken ct = default)
        {
            var user = await dbContext.Users.FirstOrDefaultAsync(u => u.Id == userId, ct);

            // A subscription name marks the organization welcome, which is sent whatever the
            // user's flag says. Otherwise the user's ShouldReceiveWelcomeMessage flag is required.
            bool shouldSendOrganizationWelcomeMessage = !string.IsNullOrEmpty(subscriptionName);

            if (user == null || (!shouldSendOrganizationWelcomeMessage && !user.ShouldReceiveWelcomeMessage))
            {
                return;
            }

            // The participant welcome also requires the configuration to still allow it. If it
            // does not, nothing is sent and the flag is simply cleared below.
            if (shouldSendOrganizationWelcomeMessage || appGeneralConfig.ShouldSendParticipantWelcomeMessage())
            {
                UserInfoModel userInfo = await grantIdUserService.GetUserAsync(user.Subject);

                string setPasswordUrl = null;

                if (!userInfo.HasPassword)
                {
                    string returnUrl = new Uri(new Uri(generalConfig.Value.SiteUrl), "/private").ToString();
                    var passwordModel = await grantIdUserService.GenerateSetPasswordUrlAsync(user.Subject, returnUrl, appGeneralConfig.SetPasswordEmailExpiration);
                    setPasswordUrl = passwordModel.Url;
                }

                // Formatting runs under the default culture of the general configuration, whatever
                // culture the current request has.
                using (generalConfig.Value.GetDefaultCultureInfo().CreateContext())
                {
                    FormattedMailMessage formattedMailMessage = await signerMailFormatter.FormatWelcomeAsync(user, setPasswordUrl, subscriptionName, subscriptionId);

                    // When email is disabled, the message is formatted but not sent, and the flag
                    // is still cleared below.
                    if (emailConfig.Value.Enabled)
                    {
                        await mailSender.SendAsync(new EmailMessage
                        {
                            To = new EmailAddress(user.EmailAddress),
                            Subject = formattedMailMessage.Subject,
                            Body = formattedMailMessage.Content,
                            IsBodyHtml = true
                        }, isResend: false, ct: ct);
                    }
                }
            }

            // Cleared on every path that reaches here, so a later run for the same user does not
            // send the participant welcome again.
            user.ShouldReceiveWelcomeMessage = false;

            await dbContext.SaveChangesAsync(ct);
        }

        public bool ValidatePhoneNumber(string phoneNumber)
        {
            // An empty or null number counts as valid because the phone number is optional. Only a
            // supplied value is parsed.
            return string.IsNullOrEmpty(phoneNumber) || PhoneNumberParser.IsValid(phoneNumber);
        }

        public async Task<DatavalidIdentifierModel> GetExistingDatavalidAsync(CheckDatavalidModel request)
        {
            DatavalidIdentifier datavalid = await datavalidIdentifierRepository.SelectByIdentifierAsync(request.Identifier);
            // When no record exists for the identifier, the status SubmissionAvailable is returned
            // instead of null.
            return (datavalid != null) ? modelConverter.ToModel(datavalid) : new DatavalidIdentifierModel() { Status = DatavalidIdentifierStatus.SubmissionAvailable };
        }

        public async Task UpdateMobileDeviceTokenAsync(String token)
        {
            User user = business.UserAgent();

            // Empty tokens are ignored, and the context is saved only when the token actually
            // changes.
            if (!string.IsNullOrEmpty(token) && user.MobileDeviceToken != token)
            {
                user.MobileDeviceToken = token;
                await dbContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Collects model errors through BusinessService instead of throwing. Name and email are
        /// required. Identifier checks use the selected type and can be turned off with
        /// validateIdentifier.
        /// </summary>
        public void ValidateUserRequest(IUserBasicInformation user, bool validateIdentifier = true)
        {
            if (string.IsNullOrEmpty(user.Name))
            {
                business.AddRequiredPropertyModelError(nameof(IUserBasicInformation.Name));
            }

            if (validateIdentifier)
            {
                IdentifierTypes? selectedType = getSelectedIdentifierType(user);

                List<UserIdentifierModel> identifiers =
                    (user as IUserWithIdentifiers)?.Identifiers;

                identifierHandlerProvider.ValidateRequestedIdentifier(selectedType, user.Identifier);

                // The required-identifier rule also considers the request's identifier list when
                // the request carries one.
                if (identifierScopeConfig.IsRequiredIdentifierMissing(selectedType, user.Identifier, identifiers))
                    business.AddRequiredPropertyModelError(nameof(IUserBasicInformation.Identifier));

                IIdentifierHandler identifierType = identifierHandlerProvider.GetHandlerOfType(selectedType);
                // Validity is checked even after the required check has added an error, so the
                // identifier field can receive two errors.
                if (!identifierType.IsValid(user.Identifier))
                    business.AddModelError(nameof(IUserBasicInformation.Identifier),
                        identifierType.Name + " is invalid");
            }

            if (string.IsNullOrEmpty(user.Email))
            {
                business.AddRequiredPropertyModelError(nameof(IUserBasicInformation.Email));
            }
        }

        /// <summary>
        /// The identifier type comes from IUserWithIdentifiers or UserUpdateRequest. Any other
        /// request gives null, meaning no type was selected.
        /// </summary>
        private static IdentifierTypes? getSelectedIdentifierType(IUserBasicInformation user) => user switch
        {
            IUserWithIdentifiers d => d.IdentifierType,
            UserUpdateRequest u => u.IdentifierType,
            _ => null
        };

        public async Task UpdateUserInfoAsync(User user, Subscription subscription, UserUpdateRequest request)
        {
            await UpdateUserInfoAsync(user, new SubscriptionSpecifier(subscription.Id), request);
        }

        /// <summary>
        /// Returns without calling the business layer when name, email and identifier are
        /// unchanged, ignoring case. Otherwise it initialises the business context for the
        /// subscription and pushes the merged user data.
        /// </summary>
        public async Task UpdateUserInfoAsync(User user, SubscriptionSpecifier specifier, UserUpdateRequest request)
        {
            preserveIdentifierWhenNotRequested(user, request);

            bool nameDiff = !string.Equals(user.Name, request.Name, StringComparison.OrdinalIgnoreCase);
            bool emailDiff = !string.Equals(user.EmailAddress, request.Email, StringComparison.OrdinalIgnoreCase);
            // compares with the user identifier of the requested type, or of the default type when absent
            bool identifierDiff = isIdentifierDiff(user, request.IdentifierType ?? identifierScopeConfig.GetDefaultIdentifierType(), request.Identifier);

            if (!nameDiff && !emailDiff && !identifierDiff)
            {
                return;
            }

            // initializes as organization user because the user might not have any access yet besides his own
            await business.InitializeAsync(business.CurrentAgent, specifier);
            await business.UpdateUserAsync(user.Subject, modelConverter.ToUserData(user, request));
        }

        /// <summary>
        /// The identifier field of the user profile request is optional and valued only when the
        /// identifier type is chosen (multiple identifiers per user layout). An update that does
        /// not select the type is an edit of the other fields and must not wipe the identifier.
        /// </summary>
        private void preserveIdentifierWhenNotRequested(User user, UserUpdateRequest request)
        {
            if (identifierScopeConfig.EnableMultipleIdentifiersPerUser && request.IdentifierType == null)
                request.Identifier = user.Identifier;
        }

        /// <summary>
        /// With a typed record, the result is true when the request differs from the record or the
        /// record differs from the mirror, so a stale mirror triggers an update even when the
        /// request matches. Example: record "A", empty mirror, request "A" → true.
        /// </summary>
        private static bool isIdentifierDiff(User user, IdentifierTypes idType, string requestIdentifier)
        {
            if (user.TryGetIdentifierOfType(idType, out Identifier existing))
                return !string.Equals(existing.Value, requestIdentifier, StringComparison.OrdinalIgnoreCase)
                    || !string.Equals(existing.Value, user.Identifier, StringComparison.OrdinalIgnoreCase);
            // legacy user with no typed identifier values yet, falls back to the mirror
            return !string.Equals(user.Identifier, requestIdentifier, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only users created by a subscription can lose that edit permission. The method records
        /// the event, naming the owner when there is one, then clears the link and saves.
        /// </summary>
        public async Task RemoveSubscriptionEditPermissionAsync(User user, Subscription subscription)
        {
            if (appGeneralConfig.AllowUserInfoUpdateBySubscription && user.CreatedBySubscriptionId != null)
            {
                // subscription.Owner is read whenever OwnerId is set, so the owner must be loaded
                // before this call.
                string userData = subscription.OwnerId != null
                    ? $"User that had permission: {subscription.Owner.Name} ({subscription.OwnerId})"
                    : null;

                business.AddEntityEvent(EventTypes.UserInfoUpdatePermissionRevoked, EntityTypes.User, user.Id,
                    new SubscriptionSpecifier(user.CreatedBySubscriptionId.Value), userData);

                user.CreatedBySubscriptionId = null;

                await dbContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Return notifications preferences
        /// </summary>
        /// <param name="user">User to be returned from token</param>
        /// <returns></returns>
        public NotificationPreferencesModel GetNotificationPreferences(User user)
        {
            var model = new NotificationPreferencesModel
            {
                NotificationLanguage = user.NotificationLanguage ?? getNotificationLanguageFromCulture()
            };

            return model;
        }

        public async Task<NotificationPreferencesModel> UpdateNotificationPreferencesAsync(User user, UpdateNotificationPreferencesRequest request)
        {
            bool updates = false;

            // Null is a valid request value, which clears the stored preference and makes the
            // culture default apply again.
            if (request.NotificationLanguage != user.NotificationLanguage)
            {
                user.NotificationLanguage = request.NotificationLanguage;
                updates = true;
            }

            if (updates)
            {
                await dbContext.SaveChangesAsync();
            }

            var model = new NotificationPreferencesModel
            {
                NotificationLanguage = user.NotificationLanguage ?? getNotificationLanguageFromCulture()
            };

            return model;
        }

        /// <summary>
        /// Maps the configured default culture to a notification language. The whole string is
        /// compared in lower case, so "PT" gives Portuguese while "pt-BR" falls through to English.
        /// </summary>
        private NotificationLanguage getNotificationLanguageFromCulture()
        {
            switch (generalConfig.Value.DefaultCulture.ToLower())
            {
                case "pt": return NotificationLanguage.Portuguese;
                case "en": return NotificationLanguage.English;
                case "es": return NotificationLanguage.Spanish;
                default : return NotificationLanguage.English;
            }
        }

        /// <summary>
        /// With a single identifier type, the participant's Identifier is used as is. Otherwise the
        /// value of the default type is taken from Identifiers, falling back to Identifier when the
        /// list is missing or has no such entry.
        /// </summary>
        private string getGrantIdentifierValue(ParticipantUserModel participant)
        {
            if (!identifierScopeConfig.EnableMultipleIdentifiersPerUser)
                return participant.Identifier;

            IdentifierTypes defaultType = identifierScopeConfig.GetDefaultIdentifierType();
            return participant.Identifiers?.FirstOrDefault(i => i.Type == defaultType)?.Value
                ?? participant.Identifier;
        }
    }
}
