/*
 * Manages registration agents within a registration authority: creation, edits, status actions,
 * biometric enrollment, certificate upload and approval, and certificate-based challenge
 * authentication. Most public methods change a RegistrationAgent entity, add an audit event
 * through entitiesRepository and sometimes a report transaction, then call SaveChangesAsync on the
 * shared AppDbContext so all of these are stored in one save. Status actions and updates of
 * enabled agents also rewrite the user's subscription access roles through
 * SubscriptionAccessService, so the roles follow the agent's status. Enrollment requests and
 * certificate files live in blob storage under Guids kept on the agent. Certificate authentication
 * takes two calls: the start call issues a challenge held in a session token, and the complete
 * call checks a signature over that challenge with the stored certificate and returns a
 * data-protected token.
 */
using Melsano.Pki;
using Melsano.Spa.Engine.Services;
using System.Text.Json;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.NorletraPSBio;
using Melsano.AmpliaRegNg.Api.RegistrationAgents;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Services.NorletraBioServices;
using Melsano.AmpliaRegNg.Site.Services.Flavours;
using Melsano.Commons.BlobStorage;
using Melsano.Commons.TrustArbitrator;
using Melsano.Abstractions;
using Melsano.Spa.Engine;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using RT.Comb;

namespace Melsano.AmpliaRegNg.Site.Business;

/// <summary>
/// Holds only injected collaborators. Every per-call value is read from or written to the
/// RegistrationAgent and request passed in, so nothing is carried between calls except pending
/// changes in the shared dbContext.
/// </summary>
public class RegistrationAgentService
{
    /// <summary>
    /// Collects model errors. EnsureValidModel is called right after errors may have been added so
    /// that validation is checked before any state changes.
    /// </summary>
    private readonly BusinessService business;
    /// <summary>
    /// Unit of work shared by all methods. Entity changes, events and report transactions added
    /// during a call are written only when SaveChangesAsync runs.
    /// </summary>
    private readonly AppDbContext dbContext;
    private readonly SubscriptionAccessService subscriptionAccessService;
    private readonly UserRepository userRepository;
    private readonly ServicePlaceRepository servicePlaceRepository;
    private readonly IFlavourService flavourService;
    private readonly SubscriptionAccessRepository subscriptionAccessRepository;
    private readonly EntitiesRepository entitiesRepository;
    private readonly RequestContext requestContext;
    private readonly ITimeProvider timeProvider;
    private readonly NorletraBioService norletraBioService;
    private readonly BlobStorage blobStorage;
    private readonly ApiSessionProvider apiSessionProvider;
    private readonly IOptions<AppGeneralConfig> appGeneralConfig;
    private readonly IDataProtectionProvider dataProtectionProvider;
    private readonly ITrustArbitratorService trustArbitratorService;
    private readonly ReportsService reportsService;
    /// <summary>
    /// Supplies ids for report transactions. Agents themselves get ids from Guid.NewGuid.
    /// </summary>
    private readonly ICombProvider combProvider;

    public RegistrationAgentService(BusinessService business, AppDbContext dbContext,
        SubscriptionAccessService subscriptionAccessService, UserRepository userRepository,
        ServicePlaceRepository servicePlaceRepository, IFlavourService flavourService,
        SubscriptionAccessRepository subscriptionAccessRepository, EntitiesRepository entitiesRepository,
        RequestContext requestContext, ITimeProvider timeProvider, NorletraBioService norletraBioService,
        BlobStorage blobStorage, ApiSessionProvider apiSessionProvider, IOptions<AppGeneralConfig> appGeneralConfig,
        IDataProtectionProvider dataProtectionProvider, ITrustArbitratorService trustArbitratorService,
        ReportsService reportsService, ICombProvider combProvider)
    {
        this.business = business;
        this.dbContext = dbContext;
        this.subscriptionAccessService = subscriptionAccessService;
        this.userRepository = userRepository;
        this.servicePlaceRepository = servicePlaceRepository;
        this.flavourService = flavourService;
        this.subscriptionAccessRepository = subscriptionAccessRepository;
        this.entitiesRepository = entitiesRepository;
        this.requestContext = requestContext;
        this.timeProvider = timeProvider;
        this.norletraBioService = norletraBioService;
        this.blobStorage = blobStorage;
        this.apiSessionProvider = apiSessionProvider;
        this.appGeneralConfig = appGeneralConfig;
        this.dataProtectionProvider = dataProtectionProvider;
        this.trustArbitratorService = trustArbitratorService;
        this.reportsService = reportsService;
        this.combProvider = combProvider;
    }


    /// <summary>
    /// Applies a status action (cancel, disable, enable, suspend, approve, approve regulation). It
    /// checks the agent's Can* flag for that action, sets the new status, and for every action
    /// except cancel recomputes the user's subscription roles. A role-update failure is returned in
    /// the response, not thrown.
    /// </summary>
    public async Task<CreateRegistrationAgentActionResponse> CreateRegistrationAgentActionAsync(
        RegistrationAgent registrationAgent,
        RegistrationAgentActionRequest request)
    {
        // A reason is required for every action unless the agent is still PendingValidation. So
        // the first approval of a new agent may omit it, and any later action must give one.
        if (string.IsNullOrEmpty(request.Reason) && registrationAgent.Status != RegistrationAgentStatus.PendingValidation)
        {
            business.AddModelError(nameof(request.Reason),
                $"The action reason is required for {request.Type} action");
            business.EnsureValidModel();
        }

        UpdateUserSubAccessFailure? updateUserSubAccessFailure = null;

        // Set in memory before the action runs. It is saved only if the method reaches
        // SaveChangesAsync.
        registrationAgent.UpdateDate = timeProvider.Now;

        // The user's current roles in this authority are the base from which each branch below
        // builds the new role set.
        var subscriptionAccess = await subscriptionAccessRepository
            .SelectBySubscriptionAndUserIdAsync(registrationAgent.RegistrationAuthorityId, registrationAgent.User.Id);

        switch (request.Type)
        {
            // Cancel only changes the status. It leaves subscription roles untouched and adds no
            // report transaction, so updateUserSubAccessFailure stays null.
            case RegistrationAgentActionTypes.Cancel:
                if (!registrationAgent.CanCancel)
                {
                    throw new ApiException(ErrorCodes.InvalidRequest,
                        $"Cannot cancel registration agent with status {registrationAgent.Status}");
                }

                registrationAgent.Status = RegistrationAgentStatus.Canceled;
                break;
            case RegistrationAgentActionTypes.Disable:
            {
                if (!registrationAgent.CanDisable)
                {
                    throw new ApiException(ErrorCodes.InvalidRequest,
                        $"Cannot disable registration agent with status {registrationAgent.Status}");
                }

                // Keeps every role not listed in Constants.AgentRoles. For example, existing roles
                // {A, B}, where only B is an agent role, become {A}.
                var rolesNotAgent = subscriptionAccess.Roles.Where(r => !Constants.AgentRoles.Contains(r));
                updateUserSubAccessFailure = await subscriptionAccessService.UpdateAgentSubscriptionAccessAsync(
                        registrationAgent.User,
                        registrationAgent.RegistrationAuthority,
                        rolesNotAgent);
                // The status is set after the role update. If that update reports a failure, the
                // early return below skips the save, so the new status is not stored by this call.
                registrationAgent.Status = RegistrationAgentStatus.Disabled;

                // Adds the report row to the context only. It is saved together with the rest, or
                // not at all.
                CreateReportTransaction(registrationAgent, RegistrationAgentReportEventTypes.AgentDisabled);
                break;
            }
            case RegistrationAgentActionTypes.Enable:
            {
                if (!registrationAgent.CanEnable)
                {
                    throw new ApiException(ErrorCodes.InvalidRequest,
                        $"Cannot enable registration agent with status {registrationAgent.Status}");
                }

                registrationAgent.Status = RegistrationAgentStatus.Enabled;
                // Union keeps the user's existing roles and adds the agent's configured roles
                // without duplicates. For example, {A, B} ∪ {B, C} gives {A, B, C}.
                var userRolesUnion = subscriptionAccess.Roles.Union(registrationAgent.Roles);
                updateUserSubAccessFailure = await subscriptionAccessService.UpdateAgentSubscriptionAccessAsync(
                    registrationAgent.User,
                    registrationAgent.RegistrationAuthority,
                    userRolesUnion);

                break;
            }
            case RegistrationAgentActionTypes.Suspend:
                if (!registrationAgent.CanSuspend)
                {
                    throw new ApiException(ErrorCodes.InvalidRequest,
                        $"Cannot suspend registration agent with status {registrationAgent.Status}");
                }

                // Suspend strips agent roles exactly as Disable does, but records no report
                // transaction.
                var rolesNotAgent2 = subscriptionAccess.Roles.Where(r => !Constants.AgentRoles.Contains(r));
                updateUserSubAccessFailure = await subscriptionAccessService.UpdateAgentSubscriptionAccessAsync(
                    registrationAgent.User,
                    registrationAgent.RegistrationAuthority,
                    rolesNotAgent2);
                registrationAgent.Status = RegistrationAgentStatus.Suspended;
                break;
            case RegistrationAgentActionTypes.Approve:
            {
                if (!registrationAgent.CanApprove)
                {
                    throw new ApiException(ErrorCodes.InvalidRequest,
                        $"Cannot approve registration agent with status {registrationAgent.Status}");
                }

                // With regulation on, approval is a two-stage process. The agent waits in
                // PendingRegulatoryApproval holding only the AgentPendingRegulatoryApproval marker
                // role, and its own roles are granted later by the ApproveRegulation action.
                if (appGeneralConfig.Value.EnableRegistrationAgentRegulation)
                {
                    registrationAgent.Status = RegistrationAgentStatus.PendingRegulatoryApproval;
                    var rolesNotAgent3 = subscriptionAccess.Roles.Where(r => !Constants.AgentRoles.Contains(r));
                    // Append adds the single pending marker role to the non-agent roles. For
                    // example, {A, B} with B an agent role becomes {A,
                    // AgentPendingRegulatoryApproval}.
                    var rolesWithoutRegulatoryRole = rolesNotAgent3.Append(Roles.AgentPendingRegulatoryApproval);
                    updateUserSubAccessFailure = await subscriptionAccessService.UpdateAgentSubscriptionAccessAsync(
                        registrationAgent.User,
                        registrationAgent.RegistrationAuthority,
                        rolesWithoutRegulatoryRole);
                }
                else
                {
                    registrationAgent.Status = RegistrationAgentStatus.Enabled;
                    var userRolesUnion = subscriptionAccess.Roles.Union(registrationAgent.Roles);
                    updateUserSubAccessFailure = await subscriptionAccessService.UpdateAgentSubscriptionAccessAsync(
                        registrationAgent.User,
                        registrationAgent.RegistrationAuthority,
                        userRolesUnion);
                }

                // The AgentCreated report row is written when the agent is approved, in both
                // branches, not when CreateRegistrationAgentAsync inserts it.
                CreateReportTransaction(registrationAgent, RegistrationAgentReportEventTypes.AgentCreated);
                break;
            }
            case RegistrationAgentActionTypes.ApproveRegulation:
            {
                // Checked first, so with regulation off this action fails with a dedicated error
                // code whatever the agent's status.
                if (!appGeneralConfig.Value.EnableRegistrationAgentRegulation)
                {
                    throw new ApiException(ErrorCodes.RegistrationAgentRegulationDisabled,
                        "Registration agent regulation is disabled");
                }

                if (!registrationAgent.CanApproveRegulation)
                {
                    throw new ApiException(ErrorCodes.InvalidRequest,
                        $"Cannot approve registration agent with status {registrationAgent.Status}");
                }

                // The AgentCertificateEnabled setting is passed along so the
                // initial-authentication check can take the certificate option into account.
                if (!Util.HasCompletedInitialAuthentication(registrationAgent,
                        appGeneralConfig.Value.AgentCertificateEnabled))
                {
                    throw new ApiException(ErrorCodes.RegistrationAgentUserMustCompleteInitialAuthentication,
                        "Registration agent has not completed its initial authentication");
                }

                registrationAgent.Status = RegistrationAgentStatus.Enabled;
                // First removes the pending marker role, then merges in the agent's roles. For
                // example, {A, AgentPendingRegulatoryApproval} with agent roles {C} becomes {A,
                // C}.
                var rolesWithoutPendingRole = subscriptionAccess.Roles.Where(r => r != Roles.AgentPendingRegulatoryApproval);
                var userRolesUnion = rolesWithoutPendingRole.Union(registrationAgent.Roles);
                updateUserSubAccessFailure = await subscriptionAccessService.UpdateAgentSubscriptionAccessAsync(
                    registrationAgent.User,
                    registrationAgent.RegistrationAuthority,
                    userRolesUnion);

                break;
            }
            default:
                throw new ApiException(ErrorCodes.InvalidRequest,
                    $"Invalid registration agent action type {request.Type}");
        }

        // Success is true exactly when no failure value came back. Cancel never sets one, so it
        // reaches this point as a success.
        var response = new CreateRegistrationAgentActionResponse
        {
            Success = !updateUserSubAccessFailure.HasValue,
            Failure = updateUserSubAccessFailure
        };

        // Returning here skips the event and the save. The status, UpdateDate and any report
        // transaction added above stay unsaved by this call.
        if (!response.Success)
        {
            return response;
        }

        // The event type is mapped from the action type. The reason may be null or empty when the
        // agent was PendingValidation.
        entitiesRepository.AddEvent(requestContext.Agent, request.Type.GetEventType(),
            registrationAgent, request.Reason);

        await dbContext.SaveChangesAsync();

        return response;
    }


    /// <summary>
    /// Creates an agent in PendingValidation. The user gets no agent roles in subscription access
    /// yet; those come with the Approve action. An existing active agent and a role conflict come
    /// back as response failures, while a bad request or a mismatched service place throws.
    /// </summary>
    public async Task<CreateRegistrationAgentResponse> CreateRegistrationAgentAsync(
        RegistrationAuthority registrationAuthority, CreateRegistrationAgentRequest request)
    {
        // Starts as a failure so each early return only needs to set Failure.
        var response = new CreateRegistrationAgentResponse { Success = false };

        // Validates the request and builds the role list. It throws if neither agent type is
        // selected.
        var roles = validateBaseRequestAndGetRoles(request);

        var user = await userRepository.SelectByIdAsync(request.UserContact.UserId);

        var servicePlace = await servicePlaceRepository.SelectByIdAsync(request.ServicePlaceId);

        // The service place must belong to the authority the call was made for. The agent's
        // RegistrationAuthorityId is then taken from the service place.
        if (registrationAuthority.Id != servicePlace.RegistrationAuthorityId)
        {
            throw new ApiException(ErrorCodes.ServicePlaceRaNotMatch,
                $"Service place {servicePlace.Id} does not belongs to Registration authority {registrationAuthority.Id}");
        }

        // Only one active agent per user and authority is allowed. Records that WhereIsActive
        // filters out do not block a new one.
        var anyActiveRegistrationAgent = await dbContext.RegistrationAgents
            .Where(rau => rau.UserId == user.Id && rau.RegistrationAuthorityId == registrationAuthority.Id)
            .WhereIsActive()
            .AnyAsync();
        if (anyActiveRegistrationAgent)
        {
            response.Failure = CreateRegistrationAgentFailures.AlreadyExists;
            return response;
        }

        // Checked against the roles the agent would receive, before anything is added to the
        // context.
        var hasRolesConflict = await subscriptionAccessService
            .HasRolesConflictAsync(user, registrationAuthority, roles);
        if (hasRolesConflict)
        {
            response.Failure = CreateRegistrationAgentFailures.RoleConflict;
            return response;
        }

        // PendingValidation lets the first approval go through without a reason, as checked in
        // CreateRegistrationAgentActionAsync.
        var registrationAgent = new RegistrationAgent()
        {
            Id = Guid.NewGuid(),
            CreationDate = timeProvider.Now,
            UpdateDate = timeProvider.Now,
            Status = RegistrationAgentStatus.PendingValidation,
            User = user,
            RegistrationAuthorityId = servicePlace.RegistrationAuthorityId,
            EmailAddress = request.UserContact.Contact.EmailAddress,
            AlternativeEmailAddress = request.UserContact.Contact.AlternativeEmailAddress,
            Phone = request.UserContact.Contact.Phone,
            AlternativePhone = request.UserContact.Contact.AlternativePhone,
            Roles = roles
        };

        var subscriptionAccess = await subscriptionAccessRepository
            .SelectBySubscriptionAndUserIdAsync(registrationAgent.RegistrationAuthorityId, registrationAgent.User.Id);
        // Makes sure a subscription access row exists, so the later status actions can read its
        // Roles for this user and authority.
        if (subscriptionAccess == null)
        {
            subscriptionAccessRepository.CreateEmpty(registrationAuthority, user);
        }

        // Copies the shared request options and runs the flavour-specific fill after the contact
        // fields are set.
        fillBaseAgent(registrationAgent, request);

        dbContext.RegistrationAgents.Add(registrationAgent);

        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.RegistrationAgentCreated, registrationAgent);

        // The agent, the possible new subscription access and the creation event are saved
        // together.
        await dbContext.SaveChangesAsync();

        response.Success = true;
        response.Id = registrationAgent.Id;
        return response;
    }


    /// <summary>
    /// Edits an agent's options, roles and contacts. Only an Enabled agent has its subscription
    /// roles rewritten right away. For other statuses the new roles are stored on the agent and are
    /// granted by a later Enable or Approve action.
    /// </summary>
    public async Task UpdateRegistrationAgentAsync(RegistrationAgent registrationAgent,
        UpdateRegistrationAgentRequest request)
    {
        var agentRoles = validateBaseRequestAndGetRoles(request);
        if (registrationAgent.Status == RegistrationAgentStatus.Enabled)
        {
            var subscriptionAccess = await subscriptionAccessRepository.SelectBySubscriptionAndUserIdWithIncludesAsync(
                registrationAgent.RegistrationAuthorityId, registrationAgent.UserId);

            // An enabled agent is expected to always have a subscription access row.
            if (subscriptionAccess == null)
                throw new Exception("Enabled registration agent without subscription access");

            var nonAgentUserRoles = subscriptionAccess.Roles.Where(r => !Constants.AgentRoles.Contains(r));
            // Concat does not remove duplicates. Because roles in Constants.AgentRoles are
            // filtered out first, agent roles come only from agentRoles. For example, {A, B} with
            // B an agent role and agentRoles [C] gives [A, C].
            var roles = nonAgentUserRoles.Concat(agentRoles);
            var updateUserSubAccessFailure = await subscriptionAccessService.UpdateAgentSubscriptionAccessAsync(
                subscriptionAccess.Agent,
                subscriptionAccess.Subscription,
                roles);
            // Here a role-update failure throws, unlike CreateRegistrationAgentActionAsync, which
            // returns it. Nothing from this call has been saved yet.
            if (updateUserSubAccessFailure.HasValue)
            {
                throw new ApiException(ErrorCodes.AddOrUpdRoleFailed,
                    $"Failed to update subscription access: {updateUserSubAccessFailure.Value}");
            }
        }

        registrationAgent.UpdateDate = timeProvider.Now;

        // The options are filled before Roles and contacts are replaced. All these changes are
        // saved together below.
        fillBaseAgent(registrationAgent, request);
        registrationAgent.Roles = agentRoles;
        registrationAgent.EmailAddress = request.Contact.EmailAddress;
        registrationAgent.AlternativeEmailAddress = request.Contact.AlternativeEmailAddress;
        registrationAgent.Phone = request.Contact.Phone;
        registrationAgent.AlternativePhone = request.Contact.AlternativePhone;

        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.RegistrationAgentUpdated,
            registrationAgent, null, null, true);

        // Written for every update, whatever the agent's status.
        CreateReportTransaction(registrationAgent, RegistrationAgentReportEventTypes.RegistrationAgentUpdated);

        await dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Runs flavour validation, then maps the two request flags to roles. For example,
    /// IsConfirmationAgent true with IsValidationAgent false gives [AgentLegalRepresentative], both
    /// true gives both roles, and both false throws.
    /// </summary>
    private List<Roles> validateBaseRequestAndGetRoles(BaseRegistrationAgentRequest request)
    {
        flavourService.ValidateBaseRegistrationAgentRequest(request, business);
        business.EnsureValidModel();

        var roles = new List<Roles>();
        if (request.IsConfirmationAgent)
        {
            roles.Add(Roles.AgentLegalRepresentative);
        }

        if (request.IsValidationAgent)
        {
            roles.Add(Roles.AgentValidator);
        }

        if (roles.Count == 0)
        {
            throw new ApiException(ErrorCodes.RegistrationAgentWithoutRoles,
                $"Registration agent needs at least 1 role (validation agent or confirmation agent)");
        }

        return roles;
    }

    /// <summary>
    /// Copies the options shared by create and update. Dependent options are forced off when their
    /// prerequisites are off. For example, IsConfirmationAgent false with
    /// AllowCertificationAuthorityConfirmation true and FraudPrevention true stores false for both.
    /// </summary>
    private void fillBaseAgent(RegistrationAgent registrationAgent, BaseRegistrationAgentRequest request)
    {
        registrationAgent.ServicePlaceId = request.ServicePlaceId;
        registrationAgent.AllowPresentialIssue = request.AllowPresentialIssue;
        registrationAgent.AllowVideoConferenceIssue = request.AllowVideoConferenceIssue;
        registrationAgent.ConfirmationAlwaysRequired = request.ConfirmationAlwaysRequired;
        registrationAgent.AllowCertificationAuthorityConfirmation =
            request.IsConfirmationAgent && request.AllowCertificationAuthorityConfirmation;
        registrationAgent.FraudPrevention =
            request.IsConfirmationAgent && request.AllowCertificationAuthorityConfirmation &&
            request.FraudPrevention;
        // Runs last, so flavour-specific logic sees the values already set above.
        flavourService.FillBaseRegistrationAgent(registrationAgent, request);
    }

    /// <summary>
    /// Sends the biometrics to the enrollment service, keeps the returned enrollment id, stores the
    /// full request in blob storage for later reading, and resets approval.
    /// </summary>
    public async Task EnrollRegistrationAgentAsync(RegistrationAgent registrationAgent,
        EnrollRegistrationAgentRequest request)
    {
        var norletraPsBioEnrollResponse = await norletraBioService.EnrollAsync(registrationAgent, request);

        // Keeps distinct non-face body parts whose status is Enrolled or NewFingerEnrolled. For
        // example, a face, a right thumb Enrolled and the right thumb again NewFingerEnrolled give
        // [right thumb].
        registrationAgent.EnrolledFingers = request.Biometrics
            .Where(b => b.BodyPart != BodyPartTypes.Face && (b.Status == BodyPartStatus.Enrolled ||
                                                             b.Status == BodyPartStatus.NewFingerEnrolled))
            .Select(b => b.BodyPart).Distinct().ToList();

        // At least one finger must qualify. A request with only a face or only other statuses is
        // rejected.
        if (!registrationAgent.EnrolledFingers.Any())
        {
            throw new ApiException(ErrorCodes.RegistrationAgentInvalidBiometricsDataProvided,
                "Biometrics is not valid");
        }

        registrationAgent.EnrollmentId = norletraPsBioEnrollResponse.Uuid;
        registrationAgent.UpdateDate = timeProvider.Now;
        // Each new enrollment has to be approved again through
        // ApproveRegistrationAgentEnrollmentAsync.
        registrationAgent.EnrollmentApproved = false;
        registrationAgent.EnrollmentRequestBlobId = Guid.NewGuid();
        // Serialized with Newtonsoft JsonConvert, the same serializer GetBiometricsDataAsync uses
        // to read it back, under a fresh Guid kept on the agent.
        await blobStorage.PutStringAsync(BlobStorageFolders.RegistrationAgentsBiometrics,
            registrationAgent.EnrollmentRequestBlobId.Value, JsonConvert.SerializeObject(request));

        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.RegistrationAgentBiometryEnrolled,
            registrationAgent);

        await dbContext.SaveChangesAsync();
    }


    public async Task ApproveRegistrationAgentEnrollmentAsync(RegistrationAgent registrationAgent,
        RegistrationAgentApproveEnrollmentRequest request)
    {
        // Approval needs an enrollment id from EnrollRegistrationAgentAsync. The description is
        // stored with the event.
        if (string.IsNullOrEmpty(registrationAgent.EnrollmentId))
        {
            throw new ApiException(ErrorCodes.NoBiometricDataEnrolledForRegistrationAgent,
                $"Registration agent {registrationAgent.Id} has no enrollment request");
        }

        registrationAgent.EnrollmentApproved = true;
        registrationAgent.UpdateDate = timeProvider.Now;

        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.RegistrationAgentBiometryEnrollmentApproved,
            registrationAgent, request.Description);

        await dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Reads back the enrollment request stored by EnrollRegistrationAgentAsync, or returns null
    /// when the agent has no enrollment blob id.
    /// </summary>
    public async Task<EnrollRegistrationAgentRequest?> GetBiometricsDataAsync(RegistrationAgent registrationAgent)
    {
        if (!registrationAgent.EnrollmentRequestBlobId.HasValue)
            return null;

        var serializedRegistrationAgentEnrollmentRequest = await blobStorage.GetStringAsync(
            BlobStorageFolders.RegistrationAgentsBiometrics, registrationAgent.EnrollmentRequestBlobId.Value);
        var enrollmentRequest =
            JsonConvert.DeserializeObject<EnrollRegistrationAgentRequest>(serializedRegistrationAgentEnrollmentRequest);

        return enrollmentRequest;
    }


    /// <summary>
    /// Removes the enrollment from the biometric service and the stored request from blob storage,
    /// then clears every enrollment field so the agent looks never enrolled.
    /// </summary>
    public async Task DeleteRegistrationAgentEnrollmentAsync(RegistrationAgent registrationAgent,
        RegistrationAgentDeleteEnrollmentRequest request)
    {
        // Uses the same precondition as approval. Without an enrollment id nothing is deleted.
        if (string.IsNullOrEmpty(registrationAgent.EnrollmentId))
        {
            throw new ApiException(ErrorCodes.NoBiometricDataEnrolledForRegistrationAgent,
                $"Registration agent {registrationAgent.Id} has no enrollment request");
        }

        await norletraBioService.DeleteAsync(registrationAgent);

        await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.RegistrationAgentsBiometrics,
            registrationAgent.EnrollmentRequestBlobId.Value);
        registrationAgent.EnrollmentId = null;
        registrationAgent.EnrollmentApproved = false;
        registrationAgent.EnrolledFingers = null;
        registrationAgent.EnrollmentRequestBlobId = null;

        registrationAgent.UpdateDate = timeProvider.Now;

        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.RegistrationAgentBiometryDeleted,
            registrationAgent, request.Description);

        await dbContext.SaveChangesAsync();
    }


    /// <summary>
    /// Accepts an uploaded certificate only if it validates against the current trust arbitrator.
    /// It then records the issuer name, serial and SHA-256 thumbprint, moves the file from Uploads
    /// into the certificates folder, and marks the certificate unapproved.
    /// </summary>
    public async Task<UpdateRegistrationAgentCertificateResponse> UpdateCertificateAsync(
        RegistrationAgent registrationAgent, UpdateRegistrationAgentCertificateRequest request)
    {
        var certificateContent = await blobStorage.GetAsync(BlobStorageFolders.Uploads, request.File.Id);

        var pkCertificate = PKCertificate.Decode(certificateContent);

        var trustArbitrator = await trustArbitratorService.GetTrustArbitratorAsync();
        var validationResults = pkCertificate.Validate(trustArbitrator);
        // On an invalid certificate the agent is unchanged and the uploaded file stays in Uploads.
        if (!validationResults.IsValid)
        {
            return new UpdateRegistrationAgentCertificateResponse
            {
                Failure = UpdateRegistrationAgentCertificateFailures.InvalidCertificate
            };
        }

        registrationAgent.CertificateIssuerCommonName = pkCertificate.Issuer.SubjectName.CommonName;
        registrationAgent.CertificateSerialNumber =
            pkCertificate.SerialNumber.ToString("X"); // convert serial number to hexadecimal string
        // Cached here so getAgentCertificateThumbprintAsync can skip decoding the blob when the
        // authentication start compares thumbprints.
        registrationAgent.CertificateThumbprint = EngineUtil.ConvertToHexString(pkCertificate.ThumbprintSHA256);
        registrationAgent.UpdateDate = timeProvider.Now;
        // A newly uploaded certificate must be approved before StartCertificateAuthenticationAsync
        // accepts it.
        registrationAgent.CertificateApproved = false;
        registrationAgent.CertificateBlobId = Guid.NewGuid();

        // Copied under a new Guid before the upload is deleted, so the file exists in at least one
        // folder at every step.
        await blobStorage.CopyAsync(BlobStorageFolders.Uploads, request.File.Id,
            BlobStorageFolders.RegistrationAgentsCertificates, registrationAgent.CertificateBlobId.Value);

        await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.Uploads, request.File.Id);

        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.RegistrationAgentCertificateUpdated,
            registrationAgent);

        CreateReportTransaction(registrationAgent, RegistrationAgentReportEventTypes.RegistrationAgentCertificateAdded);
        
        await dbContext.SaveChangesAsync();

        return new UpdateRegistrationAgentCertificateResponse();
    }


    /// <summary>
    /// First step of certificate authentication. It checks that a certificate exists, is approved
    /// and matches the caller's thumbprint, then returns a random challenge and a session token
    /// that holds it for the complete step.
    /// </summary>
    public async Task<StartRegistrationAgentCertificateAuthenticationResponse> StartCertificateAuthenticationAsync(
        RegistrationAgent registrationAgent, string requestCertificateThumbprint)
    {
        if (!registrationAgent.CertificateBlobId.HasValue)
        {
            return new StartRegistrationAgentCertificateAuthenticationResponse
            {
                Failure = StartRegistrationAgentCertificateAuthenticationFailures.NoCertificate
            };
        }

        if (!registrationAgent.CertificateApproved)
        {
            return new StartRegistrationAgentCertificateAuthenticationResponse
            {
                Failure = StartRegistrationAgentCertificateAuthenticationFailures.CertificateNotApproved
            };
        }

        var agentCertificateThumbprint = await getAgentCertificateThumbprintAsync(registrationAgent);

        // The C# string != operator compares ordinally and is case-sensitive, so the caller's
        // thumbprint must use the same hex format as EngineUtil.ConvertToHexString.
        if (agentCertificateThumbprint != requestCertificateThumbprint)
        {
            return new StartRegistrationAgentCertificateAuthenticationResponse
            {
                Failure = StartRegistrationAgentCertificateAuthenticationFailures.AgentCertificateNotMatch
            };
        }

        var challenge = Util.GenerateChallenge(16);

        // Only the second item of the returned tuple, the session token, is sent to the client as
        // State. The challenge itself is kept in the session.
        var sessionToken = apiSessionProvider.CreateRegistrationAgentCertificateAuthenticationStartSession(
            registrationAgent.Id, challenge).Item2;

        return new StartRegistrationAgentCertificateAuthenticationResponse
        {
            State = sessionToken,
            Challenge = new DigestAlgorithmAndValueModel
            {
                Algorithm = Constants.RegistrationAgentCertificateAuthenticationDigestAlgorithm.Oid,
                Value = challenge
            }
        };
    }


    /// <summary>
    /// Second step of certificate authentication. It checks the client's signature over the session
    /// challenge against the stored certificate's key using SHA-256. On success it returns a
    /// protected token that expires after the configured duration. On failure it throws.
    /// </summary>
    public async Task<CompleteRegistrationAgentCertificateAuthenticationResponse?> CompleteCertificateAuthenticationAsync(
        RegistrationAgentCertificateAuthenticationStartSession session,
        RegistrationAgent registrationAgent,
        CompleteRegistrationAgentCertificateAuthenticationRequest request)
    {
        var certificateContent =
            await blobStorage.GetAsync(BlobStorageFolders.RegistrationAgentsCertificates,
                registrationAgent.CertificateBlobId!
                    .Value);
        var pkCertificate = PKCertificate.Decode(certificateContent);

        var signatureVerified =
            pkCertificate.GetSignatureCsp(DigestAlgorithm.SHA256).VerifyData(session.Challenge,
                request.ChallengeSignature);

        // The failure event is saved before throwing, so rejected attempts stay recorded even
        // though the request fails.
        if (!signatureVerified)
        {
            entitiesRepository.AddEvent(requestContext.Agent,
                EventTypes.RegistrationAgentInitialBiometricAuthenticationCertificateFailed, registrationAgent);

            await dbContext.SaveChangesAsync();

            throw new ApiException(ErrorCodes.RegistrationAgentInvalidCertificateSignatureChallenge,
                "Invalid challenge signature");
        }

        // The expiry is the current time plus the configured duration. For example, 10:00 plus a
        // 5-minute setting gives 10:05.
        var token = new CertificateToken
        {
            RegistrationAgentId = registrationAgent.Id,
            ExpiresOn = timeProvider.Now + appGeneralConfig.Value.BiometricTokenExpiration
        };

        // Protected with a purpose string. Only a protector created for the same purpose can
        // unprotect it.
        var response = new CompleteRegistrationAgentCertificateAuthenticationResponse
        {
            Token = dataProtectionProvider.CreateProtector(DataProtectionPurposes.CertificateAuthenticationTokenProtection)
                .Protect(token.Serialize())
        };

        entitiesRepository.AddEvent(requestContext.Agent,
            EventTypes.RegistrationAgentInitialCertificateAuthenticationSucceeded, registrationAgent);

        await dbContext.SaveChangesAsync();
        return response;
    }


    /// <summary>
    /// Marks the stored certificate as approved, which StartCertificateAuthenticationAsync
    /// requires. It throws if no certificate was uploaded.
    /// </summary>
    public async Task ApproveRegistrationAgentCertificateAsync(RegistrationAgent registrationAgent,
        RegistrationAgentApproveCertificateRequest request)
    {
        if (!registrationAgent.CertificateBlobId.HasValue)
        {
            throw new ApiException(ErrorCodes.NoCertificateForApproval,
                $"Registration agent {registrationAgent.Id} has no certificate");
        }

        registrationAgent.CertificateApproved = true;
        registrationAgent.UpdateDate = timeProvider.Now;

        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.RegistrationAgentCertificateApproved,
            registrationAgent, request.Description);

        await dbContext.SaveChangesAsync();
    }


    /// <summary>
    /// Deletes the stored certificate file and clears the blob id, the approval and the cached
    /// thumbprint. After this, authentication start returns NoCertificate.
    /// </summary>
    public async Task DeleteRegistrationAgentCertificateAsync(RegistrationAgent registrationAgent,
        RegistrationAgentDeleteCertificateRequest request)
    {
        if (!registrationAgent.CertificateBlobId.HasValue)
        {
            throw new ApiException(ErrorCodes.NoCertificateForApproval,
                $"Registration agent {registrationAgent.Id} has no certificate");
        }

        await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.RegistrationAgentsCertificates,
            registrationAgent.CertificateBlobId.Value);
        registrationAgent.CertificateApproved = false;
        registrationAgent.CertificateBlobId = null;
        registrationAgent.CertificateThumbprint = null;
        registrationAgent.UpdateDate = timeProvider.Now;

        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.RegistrationAgentCertificateDeleted,
            registrationAgent, request.Description);


        await dbContext.SaveChangesAsync();
    }


    /// <summary>
    /// Returns the stored certificate bytes with a download name built from the subject and issuer
    /// display names. For example, "Subject (Issuer).cer", with colons turned into spaces before
    /// sanitizing.
    /// </summary>
    public async Task<(byte[] content, string filename, string contentType)> GetCertificateFileAsync(
        RegistrationAgent registrationAgent)
    {
        if (!registrationAgent.CertificateBlobId.HasValue)
        {
            throw new ApiException(ErrorCodes.NoCertificateForApproval,
                $"Registration agent {registrationAgent.Id} has no certificate");
        }

        var content =
            await blobStorage.GetAsync(BlobStorageFolders.RegistrationAgentsCertificates,
                registrationAgent.CertificateBlobId.Value);
        var pkCertificate = PKCertificate.Decode(content);

        var filename = Util.SanitizeFileName(
            $"{pkCertificate.SubjectDisplayName} ({pkCertificate.IssuerDisplayName}).cer"
                .Replace(":", " "));
        var contentType = "application/pkix-cert";
        return (content, filename, contentType);
    }


    /// <summary>
    /// Delegates straight to the reports service for the given list.
    /// </summary>
    public async Task<string> ExportRegistrationAgentsReportAsync(List<RegistrationAgent> registrationAgents)
    {
        return await reportsService.ExportRegistrationAgentsReportAsync(registrationAgents);
    }


    /// <summary>
    /// Uses the thumbprint cached by UpdateCertificateAsync when present. Otherwise it decodes the
    /// stored certificate and computes the SHA-256 thumbprint in the same hex format.
    /// </summary>
    private async Task<string> getAgentCertificateThumbprintAsync(RegistrationAgent registrationAgent)
    {
        if (registrationAgent.CertificateThumbprint != null)
            return registrationAgent.CertificateThumbprint;

        var certificateContent =
            await blobStorage.GetAsync(BlobStorageFolders.RegistrationAgentsCertificates,
                registrationAgent.CertificateBlobId!.Value);
        var pkCertificate = PKCertificate.Decode(certificateContent);
        return EngineUtil.ConvertToHexString(pkCertificate.ThumbprintSHA256);
    }
    
    /// <summary>
    /// Adds a report row to the context without saving. The caller's later SaveChangesAsync writes
    /// it together with the agent changes. The id comes from the comb provider rather than
    /// Guid.NewGuid.
    /// </summary>
    public void CreateReportTransaction(RegistrationAgent registrationAgent,
        RegistrationAgentReportEventTypes type)
    {
        var transaction = new RegistrationAgentReportTransaction
        {
            Id = combProvider.Create(),
            Date = timeProvider.Now,
            RegistrationAgent = registrationAgent,
            Type = type
        };
        dbContext.RegistrationAgentReportTransactions.Add(transaction);
    }

}
