/*
 * Resolves the people named in requests (participants, observers, sign-rule users) to local User
 * records, finding or creating the matching Grant Id account and database row when allowed, and
 * keeps the participant data in line with what the stored user already holds.
 * FindOrCreateParticipantsAsync calls FindOrCreateParticipantAsync for each entry. That method
 * either loads a user by Id, or picks a Grant lookup strategy in FindOrCreateGrantUserAsync and
 * then calls GetOrCreateUserAsync. The Rectify methods run afterwards and overwrite name,
 * identifier and email on the participant model in place. The same class also manages
 * authentication profiles and their images in blob storage, queues welcome emails and blob
 * deletions through the job scheduler, and validates and updates user data. Several methods change
 * tracked entities on the shared dbContext, and some of them leave the saving to whoever saves
 * that context next.
 */
using Grant.Id.Api;
using Grant.Id.Api.Applications;
using Grant.Id.Api.Models;
using Grant.Id.Client;
using Hangfire;
using Melsano.Datavalid.Client;
using Melsano.Pki;
using Melsano.Scanner.Client;
using Melsano.Signer.Api;
using Melsano.Signer.Api.AuthenticationProfile;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business
{
    /// <summary>
    /// Methods here mutate both request models (participant Id, Identifier and Email) and tracked
    /// User entities. Only some methods call SaveChangesAsync themselves. Changes made by
    /// rectifyIdentifierAsync and by the welcome flag in FindOrCreateParticipantAsync persist only
    /// when the context is saved later.
    /// </summary>
    public class UserService
    {
        private readonly Microsoft.Extensions.Logging.ILogger logger;
        private readonly BusinessService business;
        private readonly IGrantIdUserService grantIdUserService;
        
        private readonly Configuration.AppGeneralConfig appGeneralConfig;

        private readonly Services.BlobStorage blobStorage;
        private readonly AppDbContext dbContext;
        private readonly Services.ModelConverter modelConverter;
        private readonly Services.IdentifierHandlers.IdentifierHandlerProvider identifierHandlerProvider;
        /// <summary>
        /// Decides the shape of Grant lookups: IsUsernameCpf switches between finding users by
        /// username-identifier and by the claim named CpfClaim.
        /// </summary>
        private readonly Melsano.Spa.Engine.Configuration.OidcConfig oidcConfig;
        private readonly UserRepository userRepository;
        private readonly ExceptionBuilder exception;
        /// <summary>
        /// Kept as IOptions and read through .Value at each use, unlike the options unwrapped in
        /// the constructor.
        /// </summary>
        private readonly IOptions<Melsano.Spa.Engine.Configuration.GeneralConfig> generalConfig;
        private readonly IMailSender mailSender;
        private readonly IOptions<Melsano.Spa.Engine.Configuration.EmailConfig> emailConfig;
        private readonly DatavalidIdentifierRepository datavalidIdentifierRepository;
        private readonly CustomLocalizerService customLocalizerService;
        private readonly SignerMailFormatter signerMailFormatter;
        private readonly Services.FileValidatorService fileValidatorService;
        private readonly SubscriptionService subscriptionService;
        private readonly IJobScheduler jobScheduler;
        private readonly FolderService folderService;
        private readonly RT.Comb.ICombProvider combProvider;
        private readonly Configuration.AccessControlConfig accessControlConfig;
        /// <summary>
        /// Central switch for identifier behaviour: it sets the default identifier type, whether
        /// several identifiers per user are allowed, whether identifiers are synced to Grant, and
        /// the uniqueness mode of each type.
        /// </summary>
        private readonly Configuration.IdentifierScopeConfig identifierScopeConfig;

        public UserService(
            Microsoft.Extensions.Logging.ILogger<UserService> logger,
            BusinessService business,
            UserRepository userRepository,
            IGrantIdUserService grantIdUserService,
            IOptions<Melsano.Spa.Engine.Configuration.OidcConfig> oidcConfig,
            Services.BlobStorage blobStorage,
            AppDbContext dbContext,
            Services.ModelConverter modelConverter,
            IOptions<Configuration.AppGeneralConfig> appGeneralConfig,
            Services.IdentifierHandlers.IdentifierHandlerProvider identifierHandlerProvider,
            ExceptionBuilder exception,
            IOptions<Melsano.Spa.Engine.Configuration.GeneralConfig> generalConfig,
            IMailSender mailSender,
            IOptions<Melsano.Spa.Engine.Configuration.EmailConfig> emailConfig,
            DatavalidIdentifierRepository datavalidIdentifierRepository,
            CustomLocalizerService customLocalizerService,
            SignerMailFormatter signerMailFormatter,
            Services.FileValidatorService fileValidatorService,
            IOptions<Configuration.AccessControlConfig> accessControlConfig,
            SubscriptionService subscriptionService,
            IJobScheduler jobScheduler,
            FolderService folderService,
            RT.Comb.ICombProvider combProvider,
            IOptions<Configuration.IdentifierScopeConfig> identifierScopeConfig)
        {
            this.logger = logger;
            this.business = business;
            this.userRepository = userRepository;
            this.grantIdUserService = grantIdUserService;
            // Unwrapped once, so this instance keeps the configuration values read at
            // construction.
            this.appGeneralConfig = appGeneralConfig.Value;
            this.blobStorage = blobStorage;
            this.dbContext = dbContext;
            this.modelConverter = modelConverter;
            this.identifierHandlerProvider = identifierHandlerProvider;
            this.exception = exception;
            this.generalConfig = generalConfig;
            this.mailSender = mailSender;
            this.emailConfig = emailConfig;
            this.datavalidIdentifierRepository = datavalidIdentifierRepository;
            this.customLocalizerService = customLocalizerService;
            this.signerMailFormatter = signerMailFormatter;
            this.fileValidatorService = fileValidatorService;
            this.subscriptionService = subscriptionService;
            this.jobScheduler = jobScheduler;
            this.folderService = folderService;
            this.combProvider = combProvider;

            this.oidcConfig = oidcConfig.Value;
            this.accessControlConfig = accessControlConfig.Value;
            this.identifierScopeConfig = identifierScopeConfig.Value;
        }

        /// <summary>
        /// Looks the user up only by Grant subject. A null input returns (null, false), so callers
        /// can pass through the null that a Grant lookup with creation disabled produces. The flag
        /// is true only when a database row was created during this call.
        /// </summary>
        public async Task<(User, bool)> GetOrCreateUserAsync(GrantUserDto userData)
        {
            bool created = false;
            if (userData == null)
            {
                return (null, created);
            }

            var userDB = await userRepository.SelectBySubjectAsync(userData.Subject);
            if (userDB == null)
            {
                userDB = await CreateUserAsync(userData);
                created = true;
            }

            return (userDB, created);
        }

        /// <summary>
        /// Maps the Grant DTO to UserData and leaves persistence to business.CreateUserAsync.
        /// NormalizePhone is called with false here, while createGrantUserAsync passes true. The
        /// method is virtual, so the creation step can be overridden.
        /// </summary>
        public virtual async Task<User> CreateUserAsync(GrantUserDto data)
        {
            UserData userData = new UserData
            {
                EmailAddress = data.Email,
                Name = data.Name,
                Phone = data.Phone.NormalizePhone(false),
                Subject = data.Subject,
                Identifier = data.Identifier,
                IdentifierType = data.IdentifierType,
                CreatedBySubscriptionId = data.CreatedBySubscriptionId,
            };

            var user = await business.CreateUserAsync(userData);

            return user;
        }

        public async Task<Dictionary<Guid, User>> FindOrCreateParticipantsAsync(
            List<ParticipantUserModel> participants,
            bool disablePendingActionNotifications = false,
            Subscription subscription = null,
            bool createIfNotFoundOnGrant = true)
        {
            // Keyed by user Id, so the result holds each resolved user once, whatever the number
            // of entries that pointed to it.
            var usersDict = new Dictionary<Guid, User>();
            foreach (var participant in participants)
            {
                // Skips an entry whose Id was already resolved. For example, with two entries both
                // carrying Id X, the first adds X and the second is not looked up again. Entries
                // without an Id are always resolved, because the Id is only known afterwards.
                if (participant.Id != null && usersDict.ContainsKey(participant.Id.Value))
                {
                    continue;
                }

                // addedToOrganization is always false from here, so the organization welcome-email
                // path in FindOrCreateParticipantAsync is never taken by batch calls.
                var user = await FindOrCreateParticipantAsync(participant, subscription, disablePendingActionNotifications, false, createIfNotFoundOnGrant);

                if (user != null)
                {
                    // TryAdd rather than Add, because two entries with different emails or
                    // identifiers can resolve to the same user, and the second must not throw.
                    usersDict.TryAdd(user.Id, user);
                }
            }

            return usersDict;
        }

        /// <summary>
        /// Finds user by id, cpf or email.
        /// </summary>
        public async Task<User> FindOrCreateParticipantAsync(ParticipantUserModel participant, Subscription subscription = null, bool disablePendingActionNotifications = false, bool addedToOrganization = false, bool createIfNotFoundOnGrant = true)
        {
            User userDB = null;
            bool createdOnGrant = false;
            bool shouldCreatedOnDatabase = false;

            // Try to find by user id
            if (participant.Id != null)
            {
                // An explicit Id is taken as is: no Grant lookup or creation happens, and an Id
                // with no row yields null. The welcome logic below then sees both creation flags
                // as false.
                userDB = await userRepository.SelectByIdAsync(participant.Id.Value);
            }
            else
            {
                // Find by Grant Id claims and find on db or create one
                GrantUserDto grantUser;
                (grantUser, createdOnGrant) = await FindOrCreateGrantUserAsync(participant, subscription, createIfNotFoundOnGrant);
                (userDB, shouldCreatedOnDatabase) = await GetOrCreateUserAsync(grantUser);
            }

            // Load user access
            if (userDB != null)
            {
                // Loads AppSubscriptions explicitly so the returned user carries its subscription
                // access rows for callers such as AutocompleteUsersAndCheckOrganizationAccess.
                await dbContext.Entry<User>(userDB)
                    .Collection<SubscriptionAccess>(u => u.AppSubscriptions)
                    .LoadAsync();
                // Writing the resolved Id back into the participant is what lets
                // CheckRectifyParticipantsAsync and the duplicate check in
                // FindOrCreateParticipantsAsync match request entries to users.
                participant.Id = userDB.Id;

                // True when the user was created in Grant or in the database during this call.
                bool shouldCreatePendingAction = createdOnGrant || shouldCreatedOnDatabase;
                var subscriptionNameExists = !string.IsNullOrEmpty(subscription?.Name);
                // Combined with subscriptionNameExists, which needs a non-null subscription,
                // subscriptionAdding ends up requiring a named subscription with no owner, plus
                // addedToOrganization.
                var usingAllowUnregisteredWithOrganizationName = subscription is null || subscription?.OwnerId is null;
                var subscriptionAdding = subscriptionNameExists && usingAllowUnregisteredWithOrganizationName && addedToOrganization;
                // Queried only when subscriptionAdding holds. Access counts only for a row of this
                // user in this subscription with non-zero RoleFlags.
                var userHasAccess = subscriptionAdding ? await dbContext.SubscriptionAccess.AnyAsync(sa => sa.AgentId == userDB.Id && sa.SubscriptionId == subscription.Id && sa.RoleFlags != 0) : false;
                // Example: with IsOpen true and a user created now, the first clause is enough.
                // With IsOpen false, a named ownerless subscription, addedToOrganization true, and
                // an existing user who has no role in it and no root roles, the last clause fires.
                // An existing user who already has roles in the subscription gets no welcome.
                if ((this.accessControlConfig.IsOpen && shouldCreatePendingAction) ||
                    (subscriptionAdding &&
                    (shouldCreatePendingAction ||
                    (!this.accessControlConfig.IsOpen && !userHasAccess && !userDB.AllRootRoles.Any()))))
                {
                    if (!disablePendingActionNotifications)
                    {
                        if (subscriptionAdding)
                        {
                            // The organization welcome is queued as a job carrying only ids and
                            // the subscription name, so the email is built later from fresh data
                            // by SendWelcomeEmailAsync.
                            if (!appGeneralConfig.OrganizationUserWelcomeMessageDisabled)
                            {
                                jobScheduler.Enqueue<INotifyJob>(j => j.RunSendWelcomeEmailAsync(userDB.Id, subscription.Name, subscription.Id, JobCancellationToken.Null));
                            }
                        }
                        else
                        {
                            // Only sets the flag on the tracked entity. SendWelcomeEmailAsync
                            // later reads it and clears it.
                            userDB.ShouldReceiveWelcomeMessage = appGeneralConfig.ShouldSendParticipantWelcomeMessage();
                        }
                    }
                }
            }

            return userDB;
        }

        /// <summary>
        /// Finds or creates user in Grant Id by identifier (cpf/passport) or email.
        /// Creation only happens when identifier and email wasn't found.
        /// </summary>
        public async Task<(GrantUserDto, bool)> FindOrCreateGrantUserAsync(
            ParticipantUserModel participant,
            Subscription subscription = null,
            bool createIfNotFound = true)
        {
            // Normalizes with the handler for the participant's own type and writes the result
            // back, so the caller's participant is changed even though the lookups below use a
            // clone.
            var handler = this.identifierHandlerProvider.GetHandlerOfType(participant.IdentifierType);
            participant.Identifier = handler.NormalizeIdentifier(participant.Identifier);

            var tempParticipant = participant.Clone();

            // Strategy order matters: with identifier sync disabled, lookup is by email only, even
            // if multiple identifiers per user are enabled.
            if (identifierScopeConfig.DisableGrantIdIdentifierSync)
            {
                return await this.findOrCreateGrantUserByEmailOnlyAsync(subscription, createIfNotFound, tempParticipant);
            }

            if (identifierScopeConfig.EnableMultipleIdentifiersPerUser)
            {
                // A participant without a type is treated as the default type, and email search is
                // allowed after a failed identifier search.
                return await this.findOrCreateGrantUserByAlternativeClaimsOnlyAsync(
                    subscription,
                    createIfNotFound,
                    tempParticipant,
                    tempParticipant.IdentifierType ?? identifierScopeConfig.GetDefaultIdentifierType(),
                    fallBackToEmailSearch: true);
            }

            // Receives the original participant, not the clone; that method normalizes and clones
            // it again itself.
            return await findOrCreateGrantUserByAllClaimsAsync(participant, subscription, createIfNotFound);
        }

        private async Task<(GrantUserDto, bool)> findOrCreateGrantUserByEmailOnlyAsync(Subscription subscription, bool createIfNotFound, ParticipantUserModel tempParticipant)
        {
            // Searches Grant by email without requesting any claims, since with sync disabled no
            // identifier is read back from Grant.
            var emailUsers = await grantIdUserService.GetUsersAsync(true, 10, null, "email", tempParticipant.Email, null);
            // The search results are filtered again with a case-insensitive exact comparison, so a
            // returned user whose address is not equal to the participant's email is ignored.
            var emailUser = emailUsers.FirstOrDefault(u => u.Email.Equals(tempParticipant.Email, StringComparison.InvariantCultureIgnoreCase));

            if (emailUser != null)
            {
                // The identifier and type in the DTO come from the participant, not from Grant,
                // and the created flag is false.
                return (new GrantUserDto(emailUser, tempParticipant.Identifier, tempParticipant.IdentifierType, subscription?.Id), false);
            }

            if (!createIfNotFound)
            {
                return (null, false);
            }

            // Reached only when no email matched and creation is allowed. createGrantUserAsync can
            // throw an API error for an email or identifier already in use.
            var dto = await createGrantUserAsync(tempParticipant, subscription?.Id);

            return (dto, true);
        }

        /// <summary>
        /// Picks the identifier value that Grant should see for this participant.
        /// </summary>
        private string getGrantIdentifierValue(ParticipantUserModel participant)
        {
            if (!identifierScopeConfig.EnableMultipleIdentifiersPerUser)
            {
                return participant.Identifier;
            }
            
            // In multi-identifier mode, only the configured default identifier is sent to GrantId
            var defaultType = identifierScopeConfig.GetDefaultIdentifierType();
            // Example: in multi-identifier mode with default type T, and Identifiers holding types
            // U and T, the T value is returned. With no T entry, or no Identifiers list, it falls
            // back to participant.Identifier.
            return participant.Identifiers?.FirstOrDefault(i => i.Type == defaultType)?.Value ?? participant.Identifier;
        }

        /// <summary>
        /// First try to find user by it's id or email and then, if email doesn't exist, try to search by other data: CPF or PassportNumberCountry.
        /// </summary>
        private async Task<(GrantUserDto, bool)> findOrCreateGrantUserByAllClaimsAsync(
            ParticipantUserModel participant,
            Subscription subscription = null,
            bool createIfNotFound = true)
        {
            // Normalizes with the default handler, not the handler for the participant's type as
            // FindOrCreateGrantUserAsync does.
            var handler = this.identifierHandlerProvider.GetHandler();
            participant.Identifier = handler.NormalizeIdentifier(participant.Identifier);

            var tempParticipant = participant.Clone();
            // When the Grant username is the identifier, the user is fetched directly by it. An
            // InvalidCredentials error from that call is treated as "not found"; any other Grant
            // error propagates.
            if (this.oidcConfig.IsUsernameCpf())
            {
                GrantUserDto grantUserDto = null;
                bool createdNow = false;
                try
                {
                    var grantIdentifier = getGrantIdentifierValue(tempParticipant);
                    var grantUser = await grantIdUserService.GetUserByIdentifierAsync(grantIdentifier);
                    grantUserDto = new GrantUserDto(grantUser, grantIdentifier, tempParticipant.IdentifierType, subscription?.Id);
                }
                catch (GrantIdApiException e) when (e.Code == ErrorCode.InvalidCredentials)
                {
                    if (createIfNotFound)
                    {
                        grantUserDto = await this.createGrantUserAsync(tempParticipant, subscription?.Id);
                        createdNow = true;
                    }
                }
                // If the user is not found and creation is disabled, the result is (null, false),
                // which GetOrCreateUserAsync turns into a null user.
                return (grantUserDto, createdNow);
            }
            else
            {
                // Uses the default identifier type with no email fallback, so a participant whose
                // unique identifier is not found in Grant is created rather than matched by email.
                return await findOrCreateGrantUserByAlternativeClaimsOnlyAsync(subscription, createIfNotFound, tempParticipant, identifierScopeConfig.GetDefaultIdentifierType(), false);
            }
        }

        /// <summary>
        /// Returns the Grant user found by identifier claim or by email, or a newly created one.
        /// The flag, despite its name, is true only when the user was created in this call.
        /// </summary>
        private async Task<(GrantUserDto, bool)> findOrCreateGrantUserByAlternativeClaimsOnlyAsync(Subscription subscription,
            bool createIfNotFound,
            ParticipantUserModel tempParticipant,
            IdentifierTypes identifierType,
            bool fallBackToEmailSearch)
        {
            UserModel grantUser = null;
            string grantIdentifier = null;

            // Only the default type is synced to Grant in multi-identifier mode. In
            // single-identifier mode, every type counts as a Grant identifier.
            var isGrantIdentifierType =
                identifierType == identifierScopeConfig.GetDefaultIdentifierType() ||
                !identifierScopeConfig.EnableMultipleIdentifiersPerUser;
            var identifierMode = identifierScopeConfig.GetModeForType(identifierType);
            var shouldFindByIdentifier =
                isGrantIdentifierType &&
                !string.IsNullOrEmpty(tempParticipant.Identifier) &&
                identifierMode.IsUnique();
            // This setting replaces the earlier decision entirely, requiring the mode to be
            // exactly Unique; this expression does not check that the identifier is non-empty.
            if (appGeneralConfig.SearchByIdentifierOnlyForUniqueIdentifierMode)
            {
                shouldFindByIdentifier =
                    isGrantIdentifierType &&
                    identifierMode == CountryIdentifierModes.Unique;
            }

            if (shouldFindByIdentifier)
            {
                // Searches by the configured claim and takes the first match, so if several Grant
                // users share the value, which one is used depends on the order returned by the
                // service.
                var usersByClaimCpf = await grantIdUserService.GetUsersByClaimAsync(oidcConfig.CpfClaim, tempParticipant.Identifier);

                grantUser = usersByClaimCpf.FirstOrDefault();

                grantIdentifier = tempParticipant.Identifier;
            }

            // Email search runs when nothing was found and either the identifier search was
            // skipped or a fallback was requested. Example: with fallBackToEmailSearch false and
            // an identifier search that found nothing, email is not tried and creation follows if
            // allowed.
            if (grantUser == null && (!shouldFindByIdentifier || fallBackToEmailSearch))
            {
                var users = await grantIdUserService.GetUsersAsync(true, 10, null, "email", tempParticipant.Email, new List<string> { oidcConfig.CpfClaim });

                grantUser = users.FirstOrDefault(u => u.Email.Equals(tempParticipant.Email, StringComparison.InvariantCultureIgnoreCase));
                // For an email match, the identifier comes from the user's own claim in Grant, and
                // is null if the user has none; the participant's value is not used.
                grantIdentifier = grantUser?.Claims?.FirstOrDefault(c => c.Name == oidcConfig.CpfClaim)?.Value;
            }

            GrantUserDto data = null;
            bool declaredUser = false;
            if (grantUser != null)
            {
                data = new GrantUserDto(grantUser, grantIdentifier, identifierType, subscription?.Id);
            }

            // Creation happens only when both searches came up empty; a found user is never
            // updated here.
            if (data == null && createIfNotFound)
            {
                data = await createGrantUserAsync(tempParticipant, subscription?.Id);
                declaredUser = true;
            }

            return (data, declaredUser);
        }

        /// <exception cref="ApiException">30003: An account with same unique data already exists.</exception>
        private async Task<GrantUserDto> createGrantUserAsync(ParticipantUserModel participant, Guid? subscriptionId)
        {
            // No set-password email is requested from Grant; SendWelcomeEmailAsync later generates
            // a set-password link when the account has no password.
            var request = new ApplicationCreateUserRequest
            {
                Name = participant.Name,
                Email = participant.Email,
                SendSetPasswordEmail = false,
                Phone = participant.Phone.NormalizePhone(true),
                ReturnUrl = generalConfig.Value.SiteUrl,
            };

            // Only sends identifier claim for users of the same country (which can be determinated for just one identifier)
            if (identifierScopeConfig.GetDefaultIdentifierType() == participant.IdentifierType ||
                !identifierScopeConfig.EnableMultipleIdentifiersPerUser)
            {
                // Even for the default type, nothing identifying is sent when sync is disabled.
                // Otherwise the identifier becomes the username when the username is the
                // identifier, or is sent as the single CpfClaim claim, but only when it is
                // non-empty.
                if (!identifierScopeConfig.DisableGrantIdIdentifierSync)
                {
                    var grantIdentifier = getGrantIdentifierValue(participant);
                    if (oidcConfig.IsUsernameCpf())
                    {
                        request.Username = grantIdentifier;
                    }
                    else if (!string.IsNullOrEmpty(grantIdentifier))
                    {
                        request.Claims = new List<ClaimModel>(1)
                        {
                            new ClaimModel
                            {
                                Name = oidcConfig.CpfClaim,
                                Value = grantIdentifier
                            }
                        };
                    }
                }
            }

            try
            {
                var result = await grantIdUserService.CreateUserAsync(request);
                // The DTO is built from the participant data plus the new Grant id; the created
                // user is not fetched back.
                return new GrantUserDto(participant, result.Id, subscriptionId);
            }
            catch (GrantIdApiException ex) when (ex.Code == ErrorCode.CreateWithPasswordEmailAlreadyExists)
            {
                // Maps the Grant email conflict to this application's API error code, carrying the
                // email.
                throw exception.Api(ErrorCodes.EmailAlreadyBeingUsed, new { email = request.Email });
            }
            catch (GrantIdApiException ex) when (ex.Code == ErrorCode.ClaimAlreadyBeingUsed)
            {
                // Maps a claim conflict to the code of the participant's identifier type,
                // formatting the identifier with that type's handler.
                var handler = this.identifierHandlerProvider.GetHandlerOfType(participant.IdentifierType);
                throw exception.Api(handler.IdentifierAlreadyBeingUsedCode, new { identifier = handler.Format(participant.Identifier, false) });
            }
        }

        public async Task<RectifiedParticipantModel> RectifyParticipantAsync(User user, ParticipantUserModel participant, bool identifierTypeIsExplicit = true)
        {
            bool hasDiff = false;
            // Rectified points to the same participant object that is edited below, so it ends up
            // holding the corrected values, while Requested is a copy taken before any edit. The
            // identifier step in between can also add identifier rows to the user.
            var rectifiedParticipantModel = new RectifiedParticipantModel { UserId = user.Id, Rectified = participant, Requested = participant.Clone() };

            // Name controlled by user
            if (user.Name != participant.Name)
            {
                // The stored user's name always wins over the one in the request.
                participant.Name = user.Name;
                hasDiff = true;
            }

            // Identifier controlled by user
            hasDiff |= await rectifyIdentifierAsync(user, participant, identifierTypeIsExplicit);

            // Email controlled by flow action
            if (!appGeneralConfig.AllowSetFlowActionEmail)
            {
                // Email is only forced to the stored address when flow actions may not set their
                // own email; otherwise a different email is kept and does not count as a
                // difference.
                if (user.EmailAddress != participant.Email)
                {
                    participant.Email = user.EmailAddress;
                    hasDiff = true;
                }
            }

            // Null means nothing in the participant changed. Changes made to the user record alone
            // are not reported.
            return hasDiff ? rectifiedParticipantModel : null;
        }

        /// <summary>
        /// Returns true only when participant.Identifier was replaced with the stored value.
        /// Branches that change the user (legacy conversion, new identifier rows, copying the
        /// identifier into user.Identifier) return false or fall through. Uniqueness conflicts
        /// throw an API error.
        /// </summary>
        private async Task<bool> rectifyIdentifierAsync(User user, ParticipantUserModel participant, bool identifierTypeIsExplicit)
        {
            // This rectification case only applies when multiple identifiers per user are enabled.
            if (!identifierTypeIsExplicit && identifierScopeConfig.EnableMultipleIdentifiersPerUser)
            {
                // For callers that did not state a type, in multi-identifier mode, the identifier
                // is left untouched, since the type cannot be assumed.
                return false;
            }

            var idType = participant.IdentifierType ?? identifierScopeConfig.GetDefaultIdentifierType();
            // Only the default type is mirrored in the legacy user.Identifier field and in Grant;
            // other types live only in the identifier rows.
            bool syncWithGrantId = idType == identifierScopeConfig.GetDefaultIdentifierType() && !identifierScopeConfig.DisableGrantIdIdentifierSync;
            var idHandler = identifierHandlerProvider.GetHandlerOfType(idType);
            // Blank input is turned into null, and isDeliberateNoIdentifier treats it as "no
            // identifier given" rather than a conflicting value.
            var participantIdentifier = !string.IsNullOrWhiteSpace(participant.Identifier)
                ? idHandler.NormalizeIdentifier(participant.Identifier)
                : null;

            // Check current identifier
            bool userHasPassportIdentifier = user.TryGetIdentifierOfType(idType, out var identifierEntity);

            // Rectify identifier value
            if (syncWithGrantId && !string.IsNullOrEmpty(user.Identifier))
            {
                // The legacy user.Identifier has no matching row yet, so a row is added and used
                // by the comparisons below.
                if (!userHasPassportIdentifier)
                {
                    // Old accounts need to have their legacy identifier converted to the new Identifier table.
                    identifierEntity = userRepository.AddNewIdentifier(user, idType, user.Identifier);
                    userHasPassportIdentifier = true;
                }

                // Try to rectify participant CPF if user already has it valid
                if (!isDeliberateNoIdentifier(participantIdentifier) && 
                    !idHandler.AreEqualNormalized(participantIdentifier, user.Identifier))
                {
                    // Example: stored identifier A and request B (normalized, not equal) gives
                    // participant A and true. An empty request identifier is not rectified, and A
                    // stays only on the user.
                    participant.Identifier = user.Identifier;
                    return true;
                }
            }

            // Rectify user cpf when participant CPF is valid and user doesn't have one
            if (syncWithGrantId && string.IsNullOrEmpty(user.Identifier) && !userHasPassportIdentifier && !string.IsNullOrEmpty(participantIdentifier))
            {
                // Validates if there is an existing account with CPF
                if (identifierScopeConfig.GetModeForType(idType).IsUnique())
                {
                    // For unique modes, another account holding the value blocks adoption with an
                    // API error, formatted by the type's handler.
                    bool alreadyBeingUsed = await userRepository.IsIdentifierUsedAsync(participantIdentifier, idType);

                    if (alreadyBeingUsed)
                    {
                        throw exception.Api(idHandler.IdentifierAlreadyBeingUsedCode, new { identifier = idHandler.Format(participantIdentifier, false) });
                    }
                }

                // The user adopts the participant's identifier in both the legacy field and a new
                // row. This returns false because the participant already holds the value.
                user.Identifier = participantIdentifier;
                identifierEntity = userRepository.AddNewIdentifier(user, idType, participantIdentifier);
                return false;
            }
            
            // The user has a row but an empty legacy field, so the legacy field is filled from the
            // row, and the method continues to compare against that row.
            if (syncWithGrantId && string.IsNullOrEmpty(user.Identifier) && userHasPassportIdentifier)
            {
                // Old compatibility handling. Cpf is still read from User table.
                user.Identifier = identifierEntity.Value;                
            }
            
            // Rectify participant identifier when user has one
            if (userHasPassportIdentifier && !isDeliberateNoIdentifier(participantIdentifier) && !idHandler.AreEqualNormalized(identifierEntity.Value, participantIdentifier))
            {
                // Example: a row for this type with value A and a request of B gives participant A
                // and true. This also covers non-default types that are never synced with Grant.
                participant.Identifier = identifierEntity.Value;
                return true;
            }
            
            // Validates if there is an existing account with the new value for the claim
            // where there was no existing identifier in our system before.
            if (!userHasPassportIdentifier && !string.IsNullOrEmpty(participantIdentifier))
            {
                // For a user with no identifier of this type, the supplied value is checked for
                // uniqueness when the mode requires it, then stored as a new identifier row. It is
                // not copied into user.Identifier.
                if (identifierScopeConfig.GetModeForType(idType).IsUnique())
                {
                    bool alreadyBeingUsed = await userRepository.IsIdentifierUsedAsync(participantIdentifier, idType);

                    if (alreadyBeingUsed)
                    {
                        throw exception.Api(idHandler.IdentifierAlreadyBeingUsedCode, new { identifier = idHandler.Format(participantIdentifier, false) });
                    }
                }

                // Adds new identifier to user for claim types that doesn't sync with grant id
                identifierEntity = userRepository.AddNewIdentifier(user, idType, participantIdentifier);
            }
            
            return false;
        }

        private static bool isDeliberateNoIdentifier(string participantIdentifier)
        {
            // Null or empty means the caller supplied no identifier, so stored values are not
            // pushed onto it.
            return string.IsNullOrEmpty(participantIdentifier);
        }

        public async Task<RectifiedParticipantModel> RectifyFlowActionEditAsync(User user, FlowActionEditModel action)
        {
            // Builds the participant from the stored user, using the action's email and identifier
            // type.
            var participant = modelConverter.ToParticipantUserModel(user, action.ParticipantEmailAddress, recipientType: action.IdentifierType);
            // The type counts as explicit only when the action set one; otherwise identifier
            // rectification is skipped in multi-identifier mode.
            var rectificated = await this.RectifyParticipantAsync(user, participant, action.IdentifierType != null);
            if (rectificated != null)
            {
                // Only the email is copied back into the action; name and identifier corrections
                // stay in the returned model.
                action.ParticipantEmailAddress = rectificated.Rectified.Email;
            }

            return rectificated;
        }

        public async Task<RectifiedParticipantModel> RectifySignRuleUserEditAsync(User user, SignRuleUserEditModel signRuleUser)
        {
            // Same pattern as RectifyFlowActionEditAsync, with the sign-rule user's email and
            // type.
            var participant = modelConverter.ToParticipantUserModel(user, signRuleUser.EmailAddress, recipientType: signRuleUser.IdentifierType);
            var rectificated = await this.RectifyParticipantAsync(user, participant, signRuleUser.IdentifierType != null);
            if (rectificated != null)
            {
                signRuleUser.EmailAddress = rectificated.Rectified.Email;
            }

            return rectificated;
        }

        public async Task<RectifiedParticipantModel> RectifyObserverEditAsync(User user, ObserverEditModel observer)
        {
            // Observers carry no identifier type, so rectification runs with
            // identifierTypeIsExplicit false.
            var participant = modelConverter.ToParticipantUserModel(user, observer.EmailAddress);
            var rectificated = await this.RectifyParticipantAsync(user, participant, false);
            if (rectificated != null)
            {
                observer.EmailAddress = rectificated.Rectified.Email;
            }

            return rectificated;
        }

        public async Task<RectifyParticipantsResponse> CheckRectifyParticipantsAsync(RectifyParticipantsRequest request, ClaimsPrincipal claims)
        {
            var agent = this.business.CurrentAgent;
            var rectifiedParticipants = new List<IndexedRectifiedParticipantModel>();

            if (agent is Application app)
            {
                if (app.SubscriptionId != null)
                {
                    // An application bound to a subscription always uses that subscription,
                    // whatever organization the request named.
                    request.OrganizationId = app.SubscriptionId;
                }
            }

            // Resolves the subscription that FindOrCreateParticipantsAsync uses; the folder part
            // of the result is discarded.
            var (subscription, _) = await folderService.GetOrCreateFolderToAddDocAsync(
                    request.OrganizationId,
                    request.FolderId,
                    claims);

            // A dry run of resolution: pending-action notifications are off and Grant creation is
            // disabled, so unknown participants are not created and stay without an Id.
            var usersDict = await FindOrCreateParticipantsAsync(
                    request.Participants,
                    disablePendingActionNotifications: true,
                    subscription,
                    false);

            // Indexed so each correction reports the position of the request entry it belongs to.
            for (var index = 0; index < request.Participants.Count; index++)
            {
                var participant = request.Participants[index];
                // Relies on FindOrCreateParticipantsAsync having written the resolved Id into each
                // participant; unresolved entries are skipped.
                if (participant.Id != null && usersDict.ContainsKey(participant.Id.Value))
                {
                    var rectified = await this.RectifyParticipantAsync(usersDict[participant.Id.Value], participant, true);
                    if (rectified != null)
                    {
                        rectifiedParticipants.Add(IndexedRectifiedParticipantModel.FromRectifiedParticipantModel(rectified, index));
                    }
                }
            }

            return new RectifyParticipantsResponse()
            {
                RectifiedParticipants = rectifiedParticipants
            };
        }

        public List<UserDisplayModel> AutocompleteUsersAndCheckOrganizationAccess(List<User> users, Guid? organizationId)
        {
            // The access flag is null when no organization is given, or when the user's
            // AppSubscriptions is null; otherwise it tells whether any access row matches the
            // organization.
            return users.ConvertAll(u =>
            {
                if (organizationId.HasValue)
                {
                    return modelConverter.ToModel(u, u.AppSubscriptions?.Any(s => s.SubscriptionId == organizationId.Value));
                }

                return modelConverter.ToModel(u, null);
            });
        }

        public async Task<(byte[], string)> GetAuthenticationProfileCompanyImageAsync(AuthenticationProfile authenticationProfile)
        {
            // The image is read from the company-image folder, and the MIME type stored on the
            // profile is returned with it.
            var result = await blobStorage.GetAsync(BlobStorageFolders.AuthenticatorCompanyImage, authenticationProfile.ImageStorageId);
            return (result, authenticationProfile.MimeType);
        }

        private void validateProfileData(AuthenticationProfileData data)
        {
            // Only a supplied MIME type is checked; a profile without an image passes.
            if (!string.IsNullOrEmpty(data.MimeType)) {
                fileValidatorService.EnsureValidImage(nameof(data.MimeType), data.MimeType);
            }
        }

        public async Task<AuthenticationProfileModel> SetAuthenticationProfileAsync(Guid userId, AuthenticationProfileData data)
        {
            validateProfileData(data);
            // Each call inserts a new profile with a fresh Guid; an existing profile of the same
            // user is not replaced here.
            var authProfile = new AuthenticationProfile()
            {
                Id = Guid.NewGuid(),
                UserId = userId,
                CompanyName = data.CompanyName,
                CompanyIdentifier = data.CompanyIdentifier,
                Document = data.Document,
                DocumentEmissionDate = data.DocumentEmissionDate,
                ImageStorageId = data.ImageStorageId,
                MimeType = data.MimeType,
                Type = data.Type,
                Uf = data.Uf,
            };

            if (!string.IsNullOrEmpty(data.ImageStorageId))
            {
                // Copies the uploaded blob into the company-image folder under the same id before
                // the row is saved.
                await blobStorage.CopyAsync(BlobStorageFolders.Uploads, data.ImageStorageId, BlobStorageFolders.AuthenticatorCompanyImage, data.ImageStorageId);
            }

            this.dbContext.AuthenticationProfiles.Add(authProfile);
            await this.dbContext.SaveChangesAsync();
            return modelConverter.ToModel(authProfile);
        }

        public async Task<AuthenticationProfileModel> UpdateAuthenticationProfileAsync(AuthenticationProfile authenticationProfile, AuthenticationProfileData data)
        {
            validateProfileData(data);
            // Stays empty when the image is neither replaced nor removed, so no deletion is
            // queued.
            string imgToDelete = "";
            authenticationProfile.CompanyName = data.CompanyName;
            authenticationProfile.CompanyIdentifier = data.CompanyIdentifier;
            authenticationProfile.Document = data.Document;
            authenticationProfile.DocumentEmissionDate = data.DocumentEmissionDate;
            authenticationProfile.Type = data.Type;
            authenticationProfile.Uf = data.Uf;

            var oldImageStorageId = authenticationProfile.ImageStorageId;
            // A new image takes priority over RemoveImage; both set the old image for deletion.
            if (!string.IsNullOrEmpty(data.ImageStorageId))
            {
                authenticationProfile.ImageStorageId = data.ImageStorageId;
                authenticationProfile.MimeType = data.MimeType;
                await blobStorage.CopyAsync(BlobStorageFolders.Uploads, data.ImageStorageId, BlobStorageFolders.AuthenticatorCompanyImage, data.ImageStorageId);
                imgToDelete = oldImageStorageId;
            }
            else if (data.RemoveImage)
            {
                authenticationProfile.ImageStorageId = null;
                authenticationProfile.MimeType = null;
                imgToDelete = oldImageStorageId;
            }

            // Saved before the old blob is scheduled for deletion, so a failed save never removes
            // an image the stored profile still points to.
            await this.dbContext.SaveChangesAsync();

            if (!string.IsNullOrEmpty(imgToDelete))
            {
                this.deleteAuthenticatorCompanyImage(imgToDelete);
            }

            return modelConverter.ToModel(authenticationProfile);
        }

        private void deleteAuthenticatorCompanyImage(string imageName)
        {
            // The deletion runs as a queued job, not inline.
            if (!string.IsNullOrEmpty(imageName))
            {
                jobScheduler.Enqueue<IDeleteBlobJob>(j => j.RunAsync(BlobStorageFolders.AuthenticatorCompanyImage, imageName, JobCancellationToken.Null));
            }
        }

        public async Task<string> SetAuthenticatorAsync()
        {
            // Acts on the current user agent; the repository produces the secret that is returned.
            User user = this.business.UserAgent();
            var secret = await userRepository.SetAuthenticatorAsync(user);
            return secret;
        }

        /// <summary>
        /// Try to get the user email from Grant ID using a CPF as identifier.
        /// </summary>
        /// <returns>The user email or null if there was a error or was not found.</returns>
        public async Task<string> TryGetGrantUserEmailByIdentifierAsync(IdentifierTypes type, string identifier)
        {
            // Returns null without calling Grant when sync is disabled or the type is not the
            // default one, since only that type is kept in Grant.
            if (identifierScopeConfig.DisableGrantIdIdentifierSync)
            {
                return null;
            }

            if (type != identifierScopeConfig.GetDefaultIdentifierType())
            {
                return null;
            }
            
            string grantEmail;
            var handler = this.identifierHandlerProvider.GetHandler();
            // Normalizes with the default handler; a value that normalizes to empty returns null.
            identifier = handler.NormalizeIdentifier(identifier);
            if (string.IsNullOrEmpty(identifier))
            {
                return null;
            }

            if (oidcConfig.IsUsernameCpf())
            {
                try
                {
                    // In username mode, an InvalidCredentials error means no such user and gives
                    // null; other Grant errors propagate.
                    var userModel = await grantIdUserService.GetUserByIdentifierAsync(identifier);
                    return userModel.Email;
                }
                catch (GrantIdApiException e) when (e.Code == ErrorCode.InvalidCredentials)
                {
                    return null;
                }
            }

            // In claim mode, the first user holding the claim value supplies the email, or null if
            // none does.
            var userModels = await grantIdUserService.GetUsersByClaimAsync(oidcConfig.CpfClaim, identifier);
            var userModel2 = userModels.FirstOrDefault();
            grantEmail = userModel2?.Email;

            return grantEmail;
        }

        /// <summary>
        /// Add the user CPF when the user exists but has no CPF and no identifier in all the configurations we have.
        /// </summary>
        public async Task TryAddIdentifierToUserAsync(User user, CompletedDocumentSignatureDto completedSignature)
        {
            // Acts only when the feature is enabled and the user exists but has an empty legacy
            // identifier.
            if (appGeneralConfig.UpdatedUserWithoutIdentifierAfterSignature && user != null && string.IsNullOrEmpty(user.Identifier))
            {
                if (completedSignature.Certificate != null)
                {
                    var identifierHandler = this.identifierHandlerProvider.InferFromCertificate(completedSignature.Certificate);
                    var certificateIdentifier = identifierHandler.NormalizeIdentifier(identifierHandler.GetIdentifierFromPkCertificate(completedSignature.Certificate));
                    // The certificate identifier is used only when it is non-empty, the username
                    // is not the identifier, and the certificate's inferred type is the default
                    // type.
                    if (!string.IsNullOrEmpty(certificateIdentifier) &&
                        !oidcConfig.IsUsernameCpf() &&
                        identifierHandler.Type == identifierScopeConfig.GetDefaultIdentifierType())
                    {
                        try
                        {
                            if (!identifierScopeConfig.DisableGrantIdIdentifierSync)
                            {
                                // The Grant claim is created before the local save. If that call
                                // throws, the user is not changed locally.
                                await grantIdUserService.CreateUserClaimAsync(user.Subject, new ClaimModel() { Name = oidcConfig.CpfClaim, Value = certificateIdentifier });
                            }

                            user.Identifier = certificateIdentifier;
                            await dbContext.SaveChangesAsync();
                        }
                        catch (Exception e)
                        {
                            // Errors are logged and swallowed, so a failed identifier update never
                            // fails the caller's signature processing.
                            logger.LogError(e, "Error trying to add identifier {Identifier} to user {UserId}", certificateIdentifier, user.Id);
                        }
                    }
                }
            }
        }

        public async Task SendWelcomeEmailAsync(Guid userId, string subscriptionName, Guid? subscriptionId)
        {
            var user = await dbContext.Users.FirstOrDefaultAsync(u => u.Id == userId);
            var sendWithOrganizationName = !string.IsNullOrEmpty(subscriptionName);
            // An organization welcome is sent whatever the flag says. Example: no subscription
            // name and ShouldReceiveWelcomeMessage false means return with nothing changed.
            if (user == null || (!sendWithOrganizationName && !user.ShouldReceiveWelcomeMessage))
            {
                return;
            }
            // Example: no subscription name, flag true, and participant welcome messages now
            // disabled skips the email, but still clears the flag below.
            if (sendWithOrganizationName || appGeneralConfig.ShouldSendParticipantWelcomeMessage())
            {
                var grantIdUser = await grantIdUserService.GetUserAsync(user.Subject);

                string setPasswordUrl = null;
                // A set-password link is only generated for accounts without a password, returning
                // to the site's /private path, and expires as configured.
                if (!grantIdUser.HasPassword)
                {
                    var returnUrl = new Uri(new Uri(generalConfig.Value.SiteUrl), "/private").ToString();
                    setPasswordUrl = (await grantIdUserService.GenerateSetPasswordUrlAsync(user.Subject, returnUrl, appGeneralConfig.SetPasswordEmailExpiration)).Url;
                }

                // The mail is formatted under the default culture context, not the current
                // request's culture.
                using (generalConfig.Value.GetDefaultCultureInfo().CreateContext(null))
                {
                    var formatted = await signerMailFormatter.FormatWelcomeAsync(user, setPasswordUrl, subscriptionName, subscriptionId);

                    // With email disabled, the mail is formatted but not sent, and the flag is
                    // still cleared.
                    if (emailConfig.Value.Enabled)
                    {
                        await this.mailSender.SendAsync(user.EmailAddress, formatted.Subject, formatted.Content, true);
                    }
                }
            }
            // Cleared on every path past the early return, so the participant welcome is attempted
            // at most once.
            user.ShouldReceiveWelcomeMessage = false;
            await dbContext.SaveChangesAsync();
        }

        public bool ValidatePhoneNumber(string phoneNumber)
        {
            // An empty or null number counts as valid, since the phone is optional.
            return string.IsNullOrEmpty(phoneNumber) || ValidationsUtil.IsValidPhone(phoneNumber);
        }

        public async Task<DatavalidIdentifierModel> GetExistingDatavalidAsync(CheckDatavalidModel request)
        {
            var identifier = await datavalidIdentifierRepository.SelectByIdentifierAsync(request.Identifier);
            // An unknown identifier yields a model with status Unset instead of null.
            return identifier is null ?
                new DatavalidIdentifierModel { Status = DatavalidIdentifierStatus.Unset } :
                modelConverter.ToModel(identifier);
        }

        public async Task UpdateMobileDeviceTokenAsync(string token)
        {
            var user = business.UserAgent();
            // An empty token is ignored, and the save happens only when the token actually
            // changed.
            if (!string.IsNullOrEmpty(token) && user.MobileDeviceToken != token)
            {
                user.MobileDeviceToken = token;
                await this.dbContext.SaveChangesAsync();
            }
        }

        public void ValidateUserRequest(IUserBasicInformation user, bool validateIdentifier = true)
        {
            // Problems are reported through business model errors, so all missing fields in one
            // request are collected together.
            if (string.IsNullOrEmpty(user.Name))
            {
                this.business.AddRequiredPropertyModelError(nameof(user.Name));
            }

            if (validateIdentifier)
            {
                // The type comes from the request when its shape carries one, otherwise it is
                // null.
                IdentifierTypes? selectedIdentifierType = getSelectedIdentifierType(user);

                this.identifierHandlerProvider.ValidateRequestedIdentifier(selectedIdentifierType, user.Identifier);
                // The required-identifier check also looks at the Identifiers list when the
                // request provides one.
                if (identifierScopeConfig.IsRequiredIdentifierMissing(selectedIdentifierType, user.Identifier, ((user as IUserWithIdentifiers)?.Identifiers)))
                {
                    this.business.AddRequiredPropertyModelError(nameof(user.Identifier));
                }
                // Validity is checked with the handler for the selected type, and the error
                // message uses that handler's name.
                var handler = this.identifierHandlerProvider.GetHandlerOfType(selectedIdentifierType);
                if (!handler.IsValid(user.Identifier))
                {
                    this.business.AddModelError(nameof(user.Identifier), handler.Name + " is invalid");
                }
            }

            if (string.IsNullOrEmpty(user.Email))
            {
                this.business.AddRequiredPropertyModelError(nameof(user.Email));
            }
        }

        private static IdentifierTypes? getSelectedIdentifierType(IUserBasicInformation user)
        {
            // Arm order matters: a request implementing IUserWithIdentifiers is matched by the
            // first arm even if it is also a UserUpdateRequest.
            var selectedIdentifierType = user switch
            {
                IUserWithIdentifiers identifiersDto => identifiersDto.IdentifierType,
                UserUpdateRequest requestDto => requestDto.IdentifierType,
                _ => null,
            };
            return selectedIdentifierType;
        }

        public async Task UpdateUserInfoAsync(User user, Subscription subscription, UserUpdateRequest request)
        {
            await UpdateUserInfoAsync(user, new SubscriptionSpecifier(subscription.Id), request);
        }

        public async Task UpdateUserInfoAsync(User user, SubscriptionSpecifier specifier, UserUpdateRequest request)
        {
            // Case-insensitive comparisons, so "Ana" against "ANA" is not a change.
            bool nameDiff = !string.Equals(user.Name, request.Name, StringComparison.OrdinalIgnoreCase);
            bool emailDiff = !string.Equals(user.EmailAddress, request.Email, StringComparison.OrdinalIgnoreCase);
            var idType = request.IdentifierType ?? identifierScopeConfig.GetDefaultIdentifierType();
            // Missing type means the default type, matching how identifiers are rectified
            // elsewhere.
            var identifierDiff = isIdentifierDiff(user, idType, request.Identifier);

            // With nothing changed, the business context is not initialized and no update is sent.
            if (!nameDiff && !emailDiff && !identifierDiff)
            {
                return;
            }

            // The business context is initialized for the given subscription before
            // UpdateUserAsync, which receives the user data merged with the request.
            await this.business.InitializeAsync(this.business.CurrentAgent, specifier);
            await this.business.UpdateUserAsync(user.Subject, modelConverter.ToUserData(user, request));
        }

        private static bool isIdentifierDiff(User user, IdentifierTypes idType, string requestIdentifier)
        {
            // Also reports a difference when the typed row and the legacy field disagree. Example:
            // row X, legacy Y, request X gives true, so the update realigns them.
            if (user.TryGetIdentifierOfType(idType, out var identifier))
            {
                return !string.Equals(identifier.Value, requestIdentifier, StringComparison.OrdinalIgnoreCase)
                    || !string.Equals(identifier.Value, user.Identifier, StringComparison.OrdinalIgnoreCase);
            }
            // Without a row of this type, only the legacy field is compared.
            return !string.Equals(user.Identifier, requestIdentifier, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// If <see cref="AppGeneralConfig.AllowUserInfoUpdateBySubscription"/> is enabled, removes the edit permission of the subscription that created the user.
        /// </summary>
        public async Task RemoveSubscriptionEditPermissionAsync(User user, Subscription subscription)
        {
            if (appGeneralConfig.AllowUserInfoUpdateBySubscription && user.CreatedBySubscriptionId != null)
            {
                // The owner description is built only when the subscription has an owner, and
                // reads the owner's name from the Owner navigation.
                var ownerId = subscription.OwnerId != null ? $"User that had permission: {subscription.Owner.Name} ({subscription.OwnerId})" : null;
                // The event is recorded against the subscription that created the user, not
                // against the subscription passed in.
                business.AddEntityEvent(EventTypes.UserRemoveEditPermissionBySubscription,
                    EntityTypes.User, user.Id, new SubscriptionSpecifier(user.CreatedBySubscriptionId.Value), ownerId);
                // Clearing the creator link removes that subscription's edit permission, and it is
                // saved here.
                user.CreatedBySubscriptionId = null;
                await dbContext.SaveChangesAsync();
            }
        }

        public NotificationPreferencesModel GetNotificationPreferences(User user)
        {
            return new NotificationPreferencesModel
            {
                NotificationLanguage = user.NotificationLanguage ?? getNotificationLanguageFromCulture()
            };
        }

        public async Task<NotificationPreferencesModel> UpdateNotificationPreferencesAsync(User user, UpdateNotificationPreferencesRequest request)
        {
            bool hasChanges = false;

            // A request value different from the stored one replaces it, including a null value,
            // which makes the response fall back to the culture language.
            if (request.NotificationLanguage != user.NotificationLanguage)
            {
                user.NotificationLanguage = request.NotificationLanguage;
                hasChanges = true;
            }

            // Saves only when something changed.
            if (hasChanges)
            {
                await dbContext.SaveChangesAsync();
            }

            return new NotificationPreferencesModel
            {
                NotificationLanguage = user.NotificationLanguage ?? getNotificationLanguageFromCulture()
            };
        }

        private NotificationLanguage getNotificationLanguageFromCulture()
        {
            // Maps the culture name lowercased, so "PT" gives Portuguese; any other value, such as
            // "fr", gives English.
            return generalConfig.Value.DefaultCulture.ToLower() switch
            {
                "pt" => NotificationLanguage.Portuguese,
                "en" => NotificationLanguage.English,
                "es" => NotificationLanguage.Spanish,
                _ => NotificationLanguage.English
            };
        }
    }
}
