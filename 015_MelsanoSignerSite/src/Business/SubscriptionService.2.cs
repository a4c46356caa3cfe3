/*
 * Manages organizations, which are stored as Subscription entities: creating, renaming and
 * soft-deleting them, storing their billing details, checking whether a caller may add documents
 * or folders, and reading or writing their per-organization settings. Billing details and most
 * settings are kept as JSON blobs. The blob's storage id lives on the subscription for billing,
 * and in the setting store, keyed by organization, for settings. Validation methods report field
 * errors through businessService and stop only at EnsureValidModel, so callers can batch several
 * checks before one throw. Feature checks combine an instance-wide config switch with a nullable
 * per-subscription override, where null means "inherit". Many update methods stage changes on the
 * shared dbContext and take a saveChanges flag, so UpdateOrganizationSettingsAsync can commit them
 * in one SaveChangesAsync call.
 */
using Hangfire;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Site.Business.Management;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;
using Melsano.Signer.Site.Error;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.IO;
using Melsano.Signer.Site.Classes.Json;
using Microsoft.Extensions.Localization;
using Melsano.Spa.Engine.Authorization;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Commons.BlobStorage;
using Melsano.Signer.Site.Infrastructure.Jobs;
using Melsano.Spa.Engine.Services;
using Melsano.Signer.Site.Services.Payments.Iugu;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Business
{
    public partial class SubscriptionService
    {
        /// <summary>
        /// Builds the API exceptions thrown throughout as "throw this.exception.Api(code)"; the
        /// localized-argument overload is used by the page-bounds checks.
        /// </summary>
        private readonly ExceptionBuilder exception;
        /// <summary>
        /// Shared unit of work: entity changes made by several methods are staged here and
        /// committed by whichever method ends with SaveChangesAsync, so methods called with
        /// saveChanges false rely on their caller to commit.
        /// </summary>
        private readonly AppDbContext dbContext;
        private readonly SubscriptionRepository subscriptionRepository;
        private readonly SubscriptionAccessRepository subscriptionAccessRepository;
        private readonly IAuthorizationService authService;
        private readonly UserRepository userRepository;
        /// <summary>
        /// Config objects are unwrapped from IOptions once in the constructor, so every method
        /// reads the same values for the lifetime of this service instance.
        /// </summary>
        private readonly AppGeneralConfig appGeneralConfig;
        private readonly DocumentDownloadConfig documentDownloadConfig;
        private readonly AccessControlConfig accessControlConfig;
 
        /// <summary>
        /// Collects model errors through AddModelError until EnsureValidModel throws, records
        /// organization and entity events, and exposes CurrentAgent, which is the user or
        /// application behind the request.
        /// </summary>
        private readonly BusinessService businessService;
        /// <summary>
        /// Holds billing JSON, printer-friendly and validation-stamp logos, mail logos and
        /// signature images; uploaded files are copied from the Uploads folder into these folders.
        /// </summary>
        private readonly IBlobStorage<BlobStorageFolders> blobStorage;
        /// <summary>
        /// Supplies the handler that validates personal and company identifiers and gives their
        /// display names for error messages.
        /// </summary>
        private readonly IdentifierHandlerProvider identifierHandlerProvider;
        private readonly FolderRepository folderRepository;
        private readonly DocumentRepository documentRepository;
        private readonly ICustomizableAssetLoader customizableAssetLoader;
        /// <summary>
        /// Maps organization-scoped setting keys to the storage ids of JSON settings blobs; an
        /// empty or null value means the organization never saved that section.
        /// </summary>
        private readonly SettingService settingService;
        private readonly ModelConverter mc;
        /// <summary>
        /// Reads and writes the settings JSON documents addressed by the storage ids that
        /// settingService returns.
        /// </summary>
        private readonly JsonService jsonService;
        private readonly FileValidatorService fileValidatorService;
        private readonly RoleAuthorizationService roleAuthorizationService;
        private readonly IStringLocalizer<ErrorModelResource> errorLocalizer;
        private readonly IJobScheduler jobScheduler;
        private readonly WebhookService webhookService;
        private readonly PaymentGatewayConfig paymentGatewayConfig;
        private readonly BillingService billingService;
        private readonly ITimeService timeService;
        /// <summary>
        /// Payment gateway client, used here only to cancel pending gateway invoices when an
        /// organization is deleted.
        /// </summary>
        private readonly IIuguService iuguService;
        private readonly ILogger<SubscriptionService> logger;
        /// <summary>
        /// Its Enabled and BlockSubscriptionDeletionIfHasPaymentDebt flags must both be on before
        /// HasPaymentDebtAsync computes anything.
        /// </summary>
        private readonly BillingConfig billingConfig;
        private readonly PrinterFriendlyConfig printerFriendlyConfig;
        private readonly ValidationStampConfig validationStampConfig;
        private readonly VisualRepresentationConfig visualRepresentationConfig;
        /// <summary>
        /// Instance-wide timestamper switch and the organization default; when Enabled is false,
        /// every timestamper check here returns false and updates are ignored.
        /// </summary>
        private readonly TimestamperConfig timestamperConfig;
        private readonly ElectronicSignatureConfig electronicSignatureConfig;
        /// <summary>
        /// Supplies the instance switch, the organization default and the effective default
        /// duration for cloud signature sessions.
        /// </summary>
        private readonly CloudSignatureSessionConfig cloudSignatureSessionConfig;

        /// <summary>
        /// Receives every collaborator through dependency injection; IOptions wrappers are
        /// unwrapped with .Value so the fields hold plain config objects.
        /// </summary>
        public SubscriptionService(ExceptionBuilder exception,
                                   AppDbContext dbContext,
                                   SubscriptionRepository subscriptionRepository,
                                   SubscriptionAccessRepository subscriptionAccessRepository,
                                   UserRepository userRepository,
                                   IAuthorizationService authService,
                                   IOptions<AppGeneralConfig> appGeneralConfig,
                                   BusinessService businessService,
                                   IBlobStorage<BlobStorageFolders> blobStorage,
                                   IdentifierHandlerProvider identifierHandlerProvider,
                                   FolderRepository folderRepository,
                                   DocumentRepository documentRepository,
                                   ICustomizableAssetLoader customizableAssetLoader,
                                   SettingService settingService,
                                   ModelConverter mc,
                                   JsonService jsonService,
                                   FileValidatorService fileValidatorService,
                                   RoleAuthorizationService roleAuthorizationService,
                                   IOptions<VisualRepresentationConfig> visualRepresentationConfig,
                                   IOptions<AccessControlConfig> accessControlConfig,
                                   IOptions<TimestamperConfig> timestamperConfig,
                                   IOptions<PrinterFriendlyConfig> printerFriendlyConfig,
                                   IOptions<ValidationStampConfig> validationStampConfig,
                                   IStringLocalizer<ErrorModelResource> errorLocalizer,
                                   IJobScheduler jobScheduler,
                                   WebhookService webhookService,
                                   IOptions<PaymentGatewayConfig> paymentGatewayConfig,
                                   BillingService billingService,
                                   ITimeService timeService,
                                   IIuguService iuguService,
                                   IOptions<BillingConfig> billingConfig,
                                   ILogger<SubscriptionService> logger,
                                   IOptions<DocumentDownloadConfig> documentDownloadConfig,
                                   IOptions<ElectronicSignatureConfig> electronicSignatureConfig,
                                   IOptions<CloudSignatureSessionConfig> cloudSignatureSessionConfig)
        {
            this.exception = exception;
            this.dbContext = dbContext;
            this.subscriptionRepository = subscriptionRepository;
            this.subscriptionAccessRepository = subscriptionAccessRepository;
            this.authService = authService;
            this.userRepository = userRepository;
            this.appGeneralConfig = appGeneralConfig.Value;
            this.documentDownloadConfig = documentDownloadConfig.Value;
            this.businessService = businessService;
            this.blobStorage = blobStorage;
            this.identifierHandlerProvider = identifierHandlerProvider;
            this.folderRepository = folderRepository;
            this.documentRepository = documentRepository;
            this.customizableAssetLoader = customizableAssetLoader;
            this.settingService = settingService;
            this.mc = mc;
            this.jsonService = jsonService;
            this.fileValidatorService = fileValidatorService;
            this.roleAuthorizationService = roleAuthorizationService;
            this.errorLocalizer = errorLocalizer;
            this.jobScheduler = jobScheduler;
            this.webhookService = webhookService;
            this.paymentGatewayConfig = paymentGatewayConfig.Value;
            this.billingService = billingService;
            this.timeService = timeService;
            this.iuguService = iuguService;
            this.logger = logger;
            this.billingConfig = billingConfig.Value;
            this.printerFriendlyConfig = printerFriendlyConfig.Value;
            this.validationStampConfig = validationStampConfig.Value;
            this.visualRepresentationConfig = visualRepresentationConfig.Value;
            this.accessControlConfig = accessControlConfig.Value;
            this.timestamperConfig = timestamperConfig.Value;
            this.electronicSignatureConfig = electronicSignatureConfig.Value;
            this.cloudSignatureSessionConfig = cloudSignatureSessionConfig.Value;
        }


        /// <summary>
        /// Validates the company identifier first and throws through EnsureValidModel before
        /// anything is created, so an invalid identifier leaves no entity behind. Otherwise it
        /// creates the subscription, optionally grants one user admin access, records an
        /// OrganizationCreated event and commits everything with a single SaveChangesAsync.
        /// </summary>
        public async Task<Subscription> CreateAsync(OrganizationPostRequest request, Guid? userIdToAddAsAdmin)
        {
            var handler = this.identifierHandlerProvider.GetHandler();
            // The error is keyed by the property name "Identifier", and the handler supplies the
            // identifier's display name for the message.
            if (!handler.IsValidCompanyIdentifier(request.Identifier))
            {
                this.businessService.AddModelError(nameof(request.Identifier), handler.CompanyIdentifierName + " is not valid");
            }
            // Throws here if this or any earlier error was added to the model, so the repository
            // is never reached with bad input.
            this.businessService.EnsureValidModel();

            var sub = subscriptionRepository.Create(request.Name, request.Identifier, true);
            // The creation date is set from DateTimeOffset.Now, while DeleteAsync takes its time
            // from timeService.
            sub.CreationDate = DateTimeOffset.Now;

            // When no user id is given, the organization is created without any access record, so
            // no user is its admin yet.
            if (userIdToAddAsAdmin.HasValue)
            {
                var access = subscriptionAccessRepository.CreateAsAdmin(sub, userIdToAddAsAdmin.Value);
                // The access row is added to the context explicitly, so the single
                // SaveChangesAsync below stores it together with the subscription.
                this.dbContext.SubscriptionAccess.Add(access);
            }

            businessService.AddSubEvent(EventTypes.OrganizationCreated, sub);

            // One save commits the subscription, the optional access record and whatever the event
            // call staged.
            await this.dbContext.SaveChangesAsync();
            return sub;
        }

        /// <summary>
        /// Renames an organization and changes its identifier. A subscription with an OwnerId set
        /// is refused with CantChangeCredentials before any field changes. The old values are kept
        /// in the event changelog, and the change is saved at once.
        /// </summary>
        public async Task UpdateAsync(Subscription subscription, string name, string identifier)
        {
            if (subscription.OwnerId != null)
            {
                throw this.exception.Api(ErrorCodes.CantChangeCredentials);
            }

            // Captured before the fields are overwritten, e.g. name "Acme" and identifier "123"
            // give "previous name: Acme|previous identifier: 123".
            var changelog = "previous name: " + subscription.Name + "|previous identifier: " + subscription.Identifier;

            subscription.Name = name;
            subscription.Identifier = identifier;
            subscription.UpdateDate = DateTimeOffset.Now;

            businessService.AddSubEvent(EventTypes.OrganizationUpdate, subscription, changelog);

            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Returns null when no billing blob was ever stored. Otherwise it reads the blob as UTF-8
        /// JSON and deserializes it. When the stored CityCode is empty, the address fields are
        /// cleared before returning, so callers never see an address without a city code.
        /// </summary>
        public async Task<Api.Billing.BillingInformationModel?> GetBillingInformationAsync(Subscription subscription)
        {
            if (string.IsNullOrEmpty(subscription.BillingInformationJsonStorageId))
            {
                return null;
            }

            // UTF-8 matches the encoding UpdateBillingInformationAsync uses when it writes the
            // blob.
            var contentEncoding = Encoding.UTF8;
            var contentString = contentEncoding.GetString(
                await this.blobStorage.GetAsync(
                    BlobStorageFolders.BillingInformationJson,
                    subscription.BillingInformationJsonStorageId));

            var billingInformationModel = JsonConvert.DeserializeObject<Api.Billing.BillingInformationModel>(contentString);

            // The null-forgiving operator assumes the blob holds a JSON object rather than the
            // literal null.
            if (string.IsNullOrEmpty((billingInformationModel!).CityCode))
            {
                // If there is no CityCode, we clear the address information
                billingInformationModel.ClearAddressInformation();
            }

            return billingInformationModel;
        }

        /// <summary>
        /// Runs the identification and address checks with ensureValidModel false, so their errors
        /// are held back. It then adds the company-only rules and throws once through
        /// EnsureValidModel, reporting every problem together. For example, a company request
        /// missing both its state registration and its city code gets both errors in one response.
        /// </summary>
        public void ValidateBillingInformation(Api.Billing.BillingInformationModel request)
        {
            this.ValidateBillingIdentification(request, false);

            if (request.Type == BillingInformationTypes.Company)
            {
                // A missing Company object is treated as an empty one, so each required-field
                // error is reported instead of a null dereference.
                var company = request.Company ?? new ();
                // The registration is required only when its exempt flag is false; an exempt
                // company may leave it empty.
                if (!company.StateRegistrationExempt && string.IsNullOrEmpty(company.StateRegistration))
                {
                    this.businessService.AddModelError("Company.StateRegistration", "The company state registration is required if it is not exempt");
                }
                if (!company.MunicipalRegistrationExempt && string.IsNullOrEmpty(company.MunicipalRegistration))
                {
                    this.businessService.AddModelError("Company.MunicipalRegistration", "The company municipal registration is required if it is not exempt");
                }
                if (string.IsNullOrEmpty(request.ContactName))
                {
                    this.businessService.AddModelError("ContactName", "The contact name is required");
                }
            }
            this.businessService.EnsureValidModel();
        }

        /// <summary>
        /// Checks the name and identifier of either an individual or a company. Any Type other than
        /// Individual takes the company branch. Address validation always follows, and the
        /// ensureValidModel flag is passed through, so this method throws only when the caller lets
        /// it.
        /// </summary>
        public void ValidateBillingIdentification(BillingIdentificationModel billingIdentification, bool ensureValidModel = true) {
            var handler = this.identifierHandlerProvider.GetHandler();
            if(billingIdentification.Type == BillingInformationTypes.Individual) {
                // A missing Individual object is replaced by an empty one, so the presence checks
                // report errors rather than throw.
                var individual = billingIdentification.Individual ?? new ();
                if (string.IsNullOrEmpty(individual.Name))
                {
                    this.businessService.AddModelError("Individual.Name", "The individual name is required");
                }
                if (string.IsNullOrEmpty(individual.Identifier))
                {
                    this.businessService.AddModelError("Individual.Identifier", "The individual identifier is required");
                }
                // The format check is separate from the presence check above, so one field key can
                // collect more than one message.
                if (!handler.IsValid(individual.Identifier))
                {
                    this.businessService.AddModelError("Individual.Identifier", "The individual " + handler.Name + " is invalid");
                }
            } else {
                // Any Type other than Individual is validated as a company, including values other
                // than Company.
                var company = billingIdentification.Company ?? new ();
                if (string.IsNullOrEmpty(company.Name))
                {
                    this.businessService.AddModelError("Company.Name", "The company name is required");
                }

                if (string.IsNullOrEmpty(company.Identifier))
                {
                    this.businessService.AddModelError("Company.Identifier", "The company identifier is required");
                }

                // Company identifiers use the handler's company rule and company identifier name,
                // not the individual rule used above.
                if (!handler.IsValidCompanyIdentifier(company.Identifier))
                {
                    this.businessService.AddModelError("Company.Identifier", "The individual " + handler.CompanyIdentifierName + " is invalid");
                }
            }
            this.ValidateBillingAddress(billingIdentification, ensureValidModel);
        }

        /// <summary>
        /// When the single Address field is empty, the four structured parts become required.
        /// CityCode is required in every case. For example, Address "Main St 10" with no
        /// StreetAddress adds no structured-part errors, but an empty CityCode still does.
        /// </summary>
        public void ValidateBillingAddress(BillingAddressModel billingAddress, bool ensureValidModel = true) {
            if(string.IsNullOrEmpty(billingAddress.Address)) {
                if (string.IsNullOrEmpty(billingAddress.StreetAddress))
                {
                    this.businessService.AddModelError("StreetAddress", "The street address is required");
                }
                if (string.IsNullOrEmpty(billingAddress.AddressNumber))
                {
                    this.businessService.AddModelError("AddressNumber", "The address number is required");
                }
                if (string.IsNullOrEmpty(billingAddress.AdditionalAddressInfo))
                {
                    this.businessService.AddModelError("AdditionalAddressInfo", "The additional address information is required");
                }
                if (string.IsNullOrEmpty(billingAddress.Neighborhood))
                {
                    this.businessService.AddModelError("Neighborhood", "The neighborhood is required");
                }
            }

            if (string.IsNullOrEmpty(billingAddress.CityCode))
            {
                this.businessService.AddModelError("CityCode", "The city code is required");
            }

            // Passing false lets the caller add more errors before a single EnsureValidModel call.
            if (ensureValidModel)
            {
                this.businessService.EnsureValidModel();
            }
        }

        /// <summary>
        /// Optionally validates the request, keeps only the branch matching Type, and writes the
        /// whole model as JSON to a blob. The blob is named by the subscription's storage id, which
        /// is created on first use. An event is recorded when a current agent exists, and the
        /// change is then saved. The blob write happens before SaveChangesAsync, so on a first save
        /// the new storage id reaches the database only at the end of this method.
        /// </summary>
        public async Task UpdateBillingInformationAsync(Subscription subscription, Api.Billing.BillingInformationModel request, bool validateRequest = true)
        {
            // Callers that already ran ValidateBillingInformation can pass false to skip a second
            // pass.
            if (validateRequest)
            {
                this.ValidateBillingInformation(request);
            }

            // Clean unused object
            if (request.Type == BillingInformationTypes.Individual)
            {
                // Nulling the unused branch means the stored JSON holds only the individual or
                // only the company data, never both.
                request.Company = null;
            }
            else
            {
                request.Individual = null;
            }

            // The id is created once and then reused, so later updates overwrite the same blob
            // instead of creating new ones.
            if (string.IsNullOrEmpty(subscription.BillingInformationJsonStorageId))
            {
                subscription.BillingInformationJsonStorageId = Guid.NewGuid().ToString();
            }

            var serializedJson = JsonConvert.SerializeObject(request);
            await this.blobStorage.PutAsync(
                BlobStorageFolders.BillingInformationJson,
                subscription.BillingInformationJsonStorageId,
                Encoding.UTF8.GetBytes(serializedJson));

            // With no current agent, the billing change is still stored, just without a
            // BillingUpdated event.
            var user = this.businessService.CurrentAgent;
            if (user != null)
            {
                businessService.AddEntityEvent(EventTypes.BillingUpdated, EntityTypes.Organization, subscription.Id,
                    new SubscriptionSpecifier(subscription.Id),
                    $"Billing info updated by {user.Name} (Id = {user.Id})");
            }

            await this.dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Soft-deletes an organization. Unless told to skip it, the method refuses when
        /// HasPaymentDebtAsync reports debt. It then tries to cancel every pending gateway invoice,
        /// marks the subscription deleted and either deletes or moves its documents and folders.
        /// The content step is keyed by request.OrganizationId, while the deleted flag and the
        /// event are set on sub. This method calls no SaveChangesAsync itself.
        /// </summary>
        public async Task DeleteAsync(Subscription sub, Api.Organizations.OrganizationDeleteRequest request, ClaimsPrincipal claims, bool ignoreValidationUnpaidDebt = false)
        {
            // For a non-nullable bool this is the same as !ignoreValidationUnpaidDebt.
            if (ignoreValidationUnpaidDebt != true)
            {
                if(await HasPaymentDebtAsync(sub))
                {
                    throw this.exception.Api(ErrorCodes.SubscriptionHasPaymentDebt);
                }
            }

            //Cancel all opened invoices in the gateway
            if (this.paymentGatewayConfig.Enabled)
            {
                // The query is lazy and walks the loaded Invoices and their GatewayInvoices,
                // taking only the keys of Pending gateway invoices; paid or canceled ones are left
                // alone.
                var gatewayKeysToCancel = sub.Invoices
                    .SelectMany(invoice => invoice.GatewayInvoices)
                    .Where(gatewayInvoice => gatewayInvoice.Status == GatewayInvoiceStatus.Pending)
                    .Select(g => g.GatewayInvoiceKey);
                
                // Each cancellation is tried separately, and a failure is only logged, so one
                // gateway error neither stops the other cancellations nor blocks the deletion.
                foreach (var gatewayInvoiceKey in gatewayKeysToCancel)
                {
                    try
                    {
                        await this.iuguService.CancelInvoiceAsync(gatewayInvoiceKey!);
                    }
                    catch (Exception e)
                    {
                        logger.LogError(e, "Error cancelling invoice with key {GatewayInvoiceKey}", gatewayInvoiceKey);
                    }
                }
            }

            // Only a flag is set here; the row itself is kept, and UpdateDate records when the
            // deletion happened.
            sub.IsDeleted = true;
            sub.UpdateDate = this.timeService.GetDateNow();

            switch (request.DeleteAction)
            {
                case DeleteAction.DeleteDocumentsAndFolders:
                    businessService.AddSubEvent(EventTypes.OrganizationDelete, sub, "All documents and folders were deleted");
                    await deleteSubscriptionWithContentAsync(request.OrganizationId);
                    break;

                case DeleteAction.MoveDocumentsAndFoldersToAnotherOrganization:
                    // The destination is resolved and checked for AddDocument permission before
                    // any content moves; a null DestinationOrganizationId falls back to
                    // GetOrInferOrganizationAsync's inference rules.
                    var anotherSubscription = await ValidateAddDocumentAsync(request.DestinationOrganizationId, claims);
                    businessService.AddSubEvent(EventTypes.OrganizationDelete, sub, $"All documents and folders were moved to the organization {anotherSubscription.Name} ({anotherSubscription.Id})");
                    await deleteSubscriptionAndMoveContentAsync(request.OrganizationId, anotherSubscription.Id);
                    break;

                default:
                    // An unknown DeleteAction throws after IsDeleted was already set on the
                    // tracked entity; this method does not save that change.
                    throw new NotSupportedException("Unsupported delete action: " + request.DeleteAction);
            }
        }

        /// <summary>
        /// Resolves the target organization, explicitly or by inference, and checks that the caller
        /// holds AddDocument on it. A ForbiddenException becomes the API error
        /// RequiredPermissionOnOrganization. When access control is not open, a subscription with
        /// an OwnerId set is rejected as if it were not found.
        /// </summary>
        public async Task<Subscription> ValidateAddDocumentAsync(Guid? subscriptionId, ClaimsPrincipal claims)
        {
            var subscription = await GetOrInferOrganizationAsync(subscriptionId);
            try
            {
                await authService.RequirePermissionAsync(claims, subscription, Permissions.AddDocument);
            }
            catch (ForbiddenException)
            {
                throw this.exception.Api(ErrorCodes.RequiredPermissionOnOrganization);
            }

            if(this.accessControlConfig.IsOpen == false)
            {
                // Only open systems allow tho creation of a document outside an organization
                if (subscription.OwnerId != null)
                {
                    // The not-found code is used here even though the subscription was loaded.
                    throw this.exception.Api(ErrorCodes.OrganizationNotFoundError);
                }
            }

            return subscription;
        }

        /// <summary>
        /// Resolves the organization the same way as for documents, runs the folder checks below
        /// and returns the resolved subscription for the caller to use.
        /// </summary>
        public async Task<Subscription> ValidateAddFolderAsync(Guid? subscriptionId, Guid? parentFolderId, ClaimsPrincipal claims)
        {
            var subscription = await GetOrInferOrganizationAsync(subscriptionId);
            await ValidateAddFolderAsync(subscription, parentFolderId, claims);
            return subscription;
        }

        /// <summary>
        /// Allows folder creation when the caller has AddFolderAtRootLevel on the organization, or
        /// AddFolderAtAnyLevel on the given parent folder. For example, a caller holding only
        /// AddFolderAtAnyLevel on folder F passes with parentFolderId F but fails with no parent.
        /// The closed-system owner rule and the parent-organization match are checked after the
        /// permission.
        /// </summary>
        public async Task ValidateAddFolderAsync(Subscription subscription, Guid? parentFolderId, ClaimsPrincipal claims)
        {
            // The folder is loaded only when an id is given; a null id means the folder goes at
            // root level, where only the organization permission counts.
            var parentFolder = parentFolderId == null ? null : (await folderRepository.SelectByIdAsync(parentFolderId.Value));
            var canCreate = 
                roleAuthorizationService.HasPermission(claims, Permissions.AddFolderAtRootLevel, subscription) ||
                (parentFolder != null && roleAuthorizationService.HasPermission(claims, Permissions.AddFolderAtAnyLevel, parentFolder));
            if (!canCreate)
            {
                throw this.exception.Api(ErrorCodes.RequiredPermissionOnFolderOrOrganization);
            }

            if (this.accessControlConfig.IsOpen == false)
            {
                // Only open systems allow tho creation of a folder outside an organization
                if (subscription.OwnerId != null)
                {
                    throw this.exception.Api(ErrorCodes.OrganizationNotFoundError);
                }
            }

            // Stops a folder from being created under a parent that belongs to a different
            // organization, even when the caller holds permission on both.
            if (parentFolder != null && parentFolder.SubscriptionId != subscription.Id)
            {
                throw this.exception.Api(ErrorCodes.ParentFolderMismatch);
            }
        }

        /// <summary>
        /// An explicit id always wins. Without one, a user agent gets their personal subscription
        /// only when access control is open and personal accounts are not blocked. An application
        /// agent gets the organization it is bound to. Every other case, including a user in a
        /// closed system, ends in CannotInferOrganization.
        /// </summary>
        public async Task<Subscription> GetOrInferOrganizationAsync(Guid? subscriptionId)
        {
            if (subscriptionId != null)
            {
                return await subscriptionRepository.SelectByIdAsync(subscriptionId.Value);
            }

            // All three conditions must hold; a user who fails any of them falls through to the
            // application check, which does not match a user, and then throws.
            if (this.businessService.CurrentAgent is User user &&
                accessControlConfig.IsOpen == true &&
                accessControlConfig.BlockPersonalAccounts == false)
            {
                return await userRepository.GetUserPersonalSubscriptionAsync(user.Id);
            }

            if (this.businessService.CurrentAgent is Application application)
            {
                // An application with no SubscriptionId falls through to the exception below.
                if (application.SubscriptionId != null)
                {
                    return await subscriptionRepository.SelectByIdAsync(application.SubscriptionId.Value);
                }
            }

            throw exception.Api(ErrorCodes.CannotInferOrganization);
        }

        /// <summary>
        /// Loads each stored settings section whose storage id is set and leaves the others null,
        /// then passes them to the model builder. The timestamper value passed is the resolved
        /// effective one, while ElectronicSignatureEnabled and RequireFolderOnDocumentCreation are
        /// passed as their raw nullable overrides. The lookups are awaited one after another.
        /// </summary>
        public async Task<OrganizationSettingsModel> GetOrganizationSettingsAsync(Subscription sub)
        {
            var printerFriendlySettingsStorageId = await settingService.GetValueAsync(Constants.Settings.PrinterFriendlySettingsJsonStorageId, organizationId: sub.Id);
            var mailSettingsStorageId = await settingService.GetValueAsync(Constants.Settings.MailSettingsJsonStorageId, organizationId: sub.Id);
            var reminderSettingsStorageId = await settingService.GetValueAsync(Constants.Settings.ReminderSettingsJsonStorageId, organizationId: sub.Id);
            var signatureImageSettingsStorageId = await settingService.GetValueAsync(Constants.Settings.SignatureImageSettingsJsonStorageId, organizationId: sub.Id);
            var validationStampSettingsStorageId = await settingService.GetValueAsync(Constants.Settings.ValidationStampSettingsJsonStorageId, organizationId: sub.Id);

            PrinterFriendlySettingsJson? printerFriendlySettings = null;
            MailSettingsJson? mailSettings = null;
            ReminderSettingsJson? reminderSettings = null;
            SignatureImageSettingsJson? signatureImageSettings = null;
            ValidationStampSettingsJson? validationStampSettings = null;

            // An empty storage id means the organization never saved this section, so the model
            // gets null for it instead of a blob read.
            if (!string.IsNullOrEmpty(printerFriendlySettingsStorageId))
            {
                printerFriendlySettings = await jsonService.GetPrinterFriendlySettingsAsync(printerFriendlySettingsStorageId);
            }
            if (!string.IsNullOrEmpty(mailSettingsStorageId))
            {
                mailSettings = await jsonService.GetMailSettingsAsync(mailSettingsStorageId);
            }
            if (!string.IsNullOrEmpty(reminderSettingsStorageId))
            {
                reminderSettings = await jsonService.GetReminderSettingsAsync(reminderSettingsStorageId);
            }
            if (!string.IsNullOrEmpty(signatureImageSettingsStorageId))
            {
                signatureImageSettings = await jsonService.GetSignatureImageSettingsAsync(signatureImageSettingsStorageId);
            }
            if (!string.IsNullOrEmpty(validationStampSettingsStorageId))
            {
                validationStampSettings = await jsonService.GetValidationStampSettingsAsync(validationStampSettingsStorageId);
            }
            // These two sections use the shared helpers below, which follow the same empty-id
            // rule.
            var organizationGeneralSettings = await GetOrganizationGeneralSettingsAsync(sub);
            var organizationTagsSettings = await GetOrganizationTagsSettingsAsync(sub);

            return mc.ToModel(
                sub.Id, 
                printerFriendlySettings, 
                mailSettings, 
                reminderSettings, 
                signatureImageSettings, 
                this.checkTimestamperEnabled(sub), 
                sub.ElectronicSignatureEnabled, 
                validationStampSettings, 
                organizationGeneralSettings, 
                organizationTagsSettings,
                sub.RequireFolderOnDocumentCreation);
        }

        /// <summary>
        /// Returns null when the organization has no general-settings blob; otherwise returns the
        /// deserialized JSON.
        /// </summary>
        public async Task<OrganizationGeneralSettingsJson?> GetOrganizationGeneralSettingsAsync(Subscription sub)
        {
            var organizationGeneralSettingsStorageId = await settingService.GetValueAsync(Constants.Settings.OrganizationGeneralSettingsJsonStorageId, organizationId: sub.Id);
            OrganizationGeneralSettingsJson? organizationGeneralSettings = null;
            if (!string.IsNullOrEmpty(organizationGeneralSettingsStorageId))
            {
                organizationGeneralSettings = await jsonService.GetOrganizationGeneralSettingsAsync(organizationGeneralSettingsStorageId);
            }
            return organizationGeneralSettings;
        }

        /// <summary>
        /// Returns null when the organization has no tags-settings blob; otherwise returns the
        /// deserialized JSON.
        /// </summary>
        public async Task<OrganizationTagsSettingsJson?> GetOrganizationTagsSettingsAsync(Subscription sub)
        {
            var organizationTagsSettingsStorageId = await settingService.GetValueAsync(Constants.Settings.OrganizationTagsSettingsJsonStorageId, organizationId: sub.Id);
            OrganizationTagsSettingsJson? organizationTagsSettings = null;
            if (!string.IsNullOrEmpty(organizationTagsSettingsStorageId))
            {
                organizationTagsSettings = await jsonService.GetOrganizationTagsSettingsAsync(organizationTagsSettingsStorageId);
            }
            return organizationTagsSettings;
        }

        /// <summary>
        /// Retorna se a assinatura eletrônica está habilitada para a organização.
        /// Se o subscription não tiver override, usa o padrão do ElectronicSignatureConfig.
        /// </summary>
        public bool CheckElectronicSignatureEnabled(Subscription? subscription)
        {
            // The instance switch overrides everything: when it is off, even an organization
            // override of true gives false.
            if (!this.electronicSignatureConfig.Enabled)
            {
                return false;
            }

            // A null subscription or a null override skips this step and falls through to the
            // final return.
            if (subscription != null && subscription.ElectronicSignatureEnabled.HasValue)
            {
                return subscription.ElectronicSignatureEnabled.Value;
            }

            // Reached only when the instance switch is on, so an organization with no override
            // gets true. For example, config on and override false give false; config on and
            // override null give true.
            return this.electronicSignatureConfig.Enabled;
        }

        /// <summary>
        /// Verifica se a assinatura eletrônica está habilitada para a organização (por ID).
        /// </summary>
        public async Task<bool> IsOrganizationElectronicSignatureEnabledAsync(Guid subscriptionId)
        {
            // The loaded subscription is passed straight on, and CheckElectronicSignatureEnabled
            // accepts null.
            var subscription = await this.subscriptionRepository.SelectByIdAsync(subscriptionId);
            return CheckElectronicSignatureEnabled(subscription);
        }

        /// <summary>
        /// Habilita ou desabilita a assinatura eletrônica para uma organização específica.
        /// Se electronicSignatureEnabled for null, usa o valor padrão do ElectronicSignatureConfig.
        /// </summary>
        public async Task UpdateOrganizationElectronicSignatureSettingsAsync(Subscription subscription, bool? electronicSignatureEnabled, bool saveChanges = true)
        {
            // Stores the override as given, null meaning "inherit". There is no instance check and
            // no event here, unlike the timestamper update.
            subscription.ElectronicSignatureEnabled = electronicSignatureEnabled;

            if (saveChanges)
            {
                await this.dbContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Retorna se o fechamento de sessão de assinatura em nuvem está habilitado para a organização.
        /// Usa o override da subscription quando existir, caso contrário usa o padrão da configuração ACSS.
        /// </summary>
        public bool CheckCloudSignatureSessionEnabled(Subscription? subscription)
        {
            // Unlike the electronic signature check, a null subscription gives false here rather
            // than the config default.
            if (!this.cloudSignatureSessionConfig.Enabled || subscription == null)
            {
                return false;
            }

            if (subscription.CloudSignatureSessionEnabled != null)
            {
                return subscription.CloudSignatureSessionEnabled.Value;
            }

            // Used only when the organization has no override, e.g. override null and
            // OrganizationAllowsSessionsByDefault true give true.
            return this.cloudSignatureSessionConfig.OrganizationAllowsSessionsByDefault;
        }

        /// <summary>
        /// Retorna a duração em minutos da sessão para a organização.
        /// Usa o override da subscription quando existir, caso contrário usa o padrão efetivo da ACSS.
        /// </summary>
        public int GetCloudSignatureSessionDurationMinutes(Subscription? subscription)
        {
            // Ignores whether sessions are enabled: a subscription override of 30 gives 30, and a
            // null subscription or null override gives the effective default.
            return subscription?.CloudSignatureSessionDurationMinutes
                ?? this.cloudSignatureSessionConfig.EffectiveDefaultSessionExpirationMinutes;
        }

        /// <summary>
        /// Habilita ou desabilita o fechamento de sessão de assinatura em nuvem para a organização.
        /// Se enabled for null, usa o valor padrão do CloudSignatureSessionConfig.OrganizationAllowsSessionsByDefault.
        /// Se durationMinutes for null, usa o padrão da organização (ACSS ou EffectiveDefaultSessionExpirationMinutes).
        /// Quando a feature está desligada na instância, o campo é persistido de qualquer forma (valor efetivo é tratado em API/serviço).
        /// </summary>
        public async Task UpdateOrganizationCloudSignatureSessionSettingsAsync(Subscription subscription, bool? enabled, int? durationMinutes, bool saveChanges = true)
        {
            // Only a non-null duration is range-checked, from 1 to 10080 inclusive: 0 or 10081
            // throw InvalidDurationMinutes, and null clears the override.
            if (durationMinutes != null && (durationMinutes.Value < 1 || durationMinutes.Value > 10080))
            {
                throw this.exception.Api(ErrorCodes.InvalidDurationMinutes);
            }

            // Both overrides are stored even when the instance feature is off.
            subscription.CloudSignatureSessionEnabled = enabled;
            subscription.CloudSignatureSessionDurationMinutes = durationMinutes;

            if (saveChanges)
            {
                await this.dbContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Runs only when printer-friendly download is enabled and customization is allowed.
        /// Otherwise the request section is ignored without error. The JSON is rebuilt wholesale
        /// from the request, not merged, except for the logo fields, which carry over from the
        /// stored JSON when no new logo is sent. The logo blob is named by the settings storage id,
        /// so each organization has one printer-friendly logo.
        /// </summary>
        private async Task updateOrganizationPrinterFriendlySettingsAsync(Guid subId, OrganizationVersionSettingsData request)
        {
            if (documentDownloadConfig.EnablePrinterFriendlyDownload &&
                printerFriendlyConfig.AllowCustomization)
            {
                var printerFriendlySettingsStorageId = await settingService.GetValueAsync(Constants.Settings.PrinterFriendlySettingsJsonStorageId, organizationId: subId);
                var existsPrinterFriendlySettings = !string.IsNullOrEmpty(printerFriendlySettingsStorageId);
                var printerFriendlySettings = new PrinterFriendlySettingsJson()
                {
                    ShowSummaryRight = request.ShowSummaryRight,
                    ShowSummaryBottom = !request.ShowSummaryRight,
                    SummaryHeightCentimeters = request.SummaryHeightCentimeters,
                    SummaryTrailingCentimeters = request.SummaryTrailingCentimeters,
                    SummaryMarginToPageCentimeters = request.SummaryMarginToPageCentimeters,
                    SummaryLeadingCentimeters = request.SummaryLeadingCentimeters,
                    ShowLogo = request.ShowLogo,
                    LogoWidthCentimeters = request.LogoWidthCentimeters,
                    LogoHeightCentimeters = request.LogoHeightCentimeters,
                    LogoMarginBottomCentimeters = request.LogoMarginBottomCentimeters,
                    LogoMarginRightCentimeters = request.LogoMarginRightCentimeters,
                    LogoName = request.Logo?.Name,
                    LogoMimeType = request.Logo?.ContentType,
                };
                // A new storage id is created only on first save; later saves reuse it, so the
                // JSON blob and the logo blob keep the same name.
                if (!existsPrinterFriendlySettings)
                {
                    printerFriendlySettingsStorageId = Guid.NewGuid().ToString();
                }
                // The id is stored before the blobs are written, and it is written again with the
                // same value when it already existed.
                await settingService.SetSettingAsync(Constants.Settings.PrinterFriendlySettingsJsonStorageId, printerFriendlySettingsStorageId, organizationId: subId);

                // A new upload is copied from Uploads into the logo folder under the settings id,
                // which is the key GetPrinterFriendlyLogoAsync reads.
                if (request.Logo != null)
                {
                    printerFriendlySettings.HasLogo = true;
                    await blobStorage.CopyAsync(
                        BlobStorageFolders.Uploads,
                        request.Logo.Id,
                        BlobStorageFolders.PrinterFriendlyLogo,
                        printerFriendlySettingsStorageId!);
                }
                else if (existsPrinterFriendlySettings)
                {
                    var existingPrinterFriendlySettings = await jsonService.GetPrinterFriendlySettingsAsync(printerFriendlySettingsStorageId!);
                    printerFriendlySettings.HasLogo = existingPrinterFriendlySettings.HasLogo;
                    printerFriendlySettings.LogoMimeType = existingPrinterFriendlySettings.LogoMimeType;
                    printerFriendlySettings.LogoName = existingPrinterFriendlySettings.LogoName;
                }

                await jsonService.UpdateSettingsAsync(printerFriendlySettingsStorageId!, printerFriendlySettings);
            }
        }

        /// <summary>
        /// Always runs, with no config gate. The method rebuilds the mail JSON from the request,
        /// turns empty optional strings into null, and either copies a new logo into Assets or
        /// keeps the stored logo fields. Unlike the printer-friendly logo, the blob name comes from
        /// the upload id, so each upload gets its own asset name.
        /// </summary>
        private async Task updateOrganizationMailSettingsAsync(Guid subId, OrganizationMailSettingsData request)
        {
            var mailSettingsStorageId = await settingService.GetValueAsync(Constants.Settings.MailSettingsJsonStorageId, organizationId: subId);
            var existsMailSettings = !string.IsNullOrEmpty(mailSettingsStorageId);
            var mailSettings = new MailSettingsJson()
            {
                ThemeColor = request.ThemeColor,
                ButtonBackgroundColor = request.ButtonBackgroundColor,
                ButtonTextColor = request.ButtonTextColor,
                LogoName = request.Logo?.Name,
                LogoMimeType = request.Logo?.ContentType,
                SupportEmailAddress = string.IsNullOrEmpty(request.SupportEmailAddress) ? null : request.SupportEmailAddress,
                ThemeLinkColor = request.ThemeLinkColor,
                EmailSubjectPrefix = string.IsNullOrEmpty(request.EmailSubjectPrefix) ? null : request.EmailSubjectPrefix,
                EmailExtraContent = string.IsNullOrEmpty(request.EmailExtraContent) ? null : request.EmailExtraContent,
            };
            if (!existsMailSettings)
            {
                mailSettingsStorageId = Guid.NewGuid().ToString();
            }
            await settingService.SetSettingAsync(Constants.Settings.MailSettingsJsonStorageId, mailSettingsStorageId, organizationId: subId);

            if (request.Logo != null)
            {
                // GetExtension includes the leading dot, e.g. upload id "abc" named "brand.png"
                // gives "logo-abc.png"; a name with no extension gives "logo-abc".
                var extension = Path.GetExtension(request.Logo.Name);
                mailSettings.LogoStorageId = "logo-" + request.Logo.Id + extension;
                await blobStorage.CopyAsync(
                        BlobStorageFolders.Uploads,
                        request.Logo.Id,
                        BlobStorageFolders.Assets,
                        mailSettings.LogoStorageId);
            }
            else if (existsMailSettings)
            {
                var existingMailSettings = await jsonService.GetMailSettingsAsync(mailSettingsStorageId!);
                mailSettings.LogoMimeType = existingMailSettings.LogoMimeType;
                mailSettings.LogoName = existingMailSettings.LogoName;
                mailSettings.LogoStorageId = existingMailSettings.LogoStorageId;
            }

            await jsonService.UpdateSettingsAsync(mailSettingsStorageId!, mailSettings);
        }


        /// <summary>
        /// Stores only PeriodInDays, with no range check in this method; the storage id is created
        /// on first save and reused afterwards.
        /// </summary>
        private async Task updateOrganizationReminderSettingsAsync(Guid subId, OrganizationReminderSettingsModel request)
        {
            var reminderSettingsStorageId = await settingService.GetValueAsync(Constants.Settings.ReminderSettingsJsonStorageId, organizationId: subId);
            var existsReminderSettings = !string.IsNullOrEmpty(reminderSettingsStorageId);
            var reminderSettings = new ReminderSettingsJson()
            {
                PeriodInDays = request.PeriodInDays,
            };
            if (!existsReminderSettings)
            {
                reminderSettingsStorageId = Guid.NewGuid().ToString();
            }
            await settingService.SetSettingAsync(Constants.Settings.ReminderSettingsJsonStorageId, reminderSettingsStorageId, organizationId: subId);
            await jsonService.UpdateSettingsAsync(reminderSettingsStorageId!, reminderSettings);
        }

        /// <summary>
        /// Rebuilds the general-settings JSON from the request, replacing any stored values, and
        /// reuses or creates its storage id like the other sections.
        /// </summary>
        private async Task updateOrganizationGeneralSettingsAsync(Guid subId, OrganizationGeneralSettingsModel request)
        {
            var organizationGeneralSettingsStorageId = await settingService.GetValueAsync(Constants.Settings.OrganizationGeneralSettingsJsonStorageId, organizationId: subId);
            var existsOrganizationGeneralSettings = !string.IsNullOrEmpty(organizationGeneralSettingsStorageId);
            var organizationGeneralSettings = new OrganizationGeneralSettingsJson()
            {
                HideDownloadOptionForPendingDocuments = request.HideDownloadOptionForPendingDocuments,
                ParticipantTitles = request?.ParticipantTitles,
            };

            if (!existsOrganizationGeneralSettings)
            {
                organizationGeneralSettingsStorageId = Guid.NewGuid().ToString();
            }
            await settingService.SetSettingAsync(Constants.Settings.OrganizationGeneralSettingsJsonStorageId, organizationGeneralSettingsStorageId, organizationId: subId);
            await jsonService.UpdateSettingsAsync(organizationGeneralSettingsStorageId!, organizationGeneralSettings);

        }

        /// <summary>
        /// Trims every label before it is validated and stored. The rules are checked before any
        /// storage is touched, so a rejected tag list writes nothing from this step. In
        /// UpdateOrganizationSettingsAsync, though, the earlier section updates have already run by
        /// then. For example, [" Finance ", "finance"] trims to two labels that differ only by case
        /// and fails the uniqueness rule.
        /// </summary>
        private async Task updateOrganizationTagsSettingsAsync(Guid subId, OrganizationTagsSettingsModel request)
        {
            // A null request or a null list gives null labels, and a null element stays null after
            // trimming, so the emptiness rule below catches it.
            var tagLabels = request?.TagLabels?.Select(t => t?.Trim()).ToList();
            // A missing request counts as not requiring registered labels.
            validationUpdateOrganizationTagsSettings(tagLabels, request?.RequireRegisteredTagLabels ?? false);
            var organizationTagsSettingsStorageId = await settingService.GetValueAsync(Constants.Settings.OrganizationTagsSettingsJsonStorageId, organizationId: subId);

            var existsOrganizationTagsSettings = !string.IsNullOrEmpty(organizationTagsSettingsStorageId);

            var organizationTagsSettings = new OrganizationTagsSettingsJson()
            {
                TagLabels = tagLabels,
                RequireTagOnDocumentCreation = request?.RequireTagOnDocumentCreation ?? false,
                RequireRegisteredTagLabels = request?.RequireRegisteredTagLabels ?? false,
            };

            if (!existsOrganizationTagsSettings)
            {
                organizationTagsSettingsStorageId = Guid.NewGuid().ToString();
            }

            await settingService.SetSettingAsync(Constants.Settings.OrganizationTagsSettingsJsonStorageId, organizationTagsSettingsStorageId, organizationId: subId);
            await jsonService.UpdateSettingsAsync(organizationTagsSettingsStorageId!, organizationTagsSettings);
        }

        /// <summary>
        /// Checks in a fixed order: blank labels, labels over 150 characters, case-insensitive
        /// duplicates, then at least one label when registration is required. A null list passes
        /// the first three checks, and an empty list fails only when registration is required.
        /// </summary>
        private void validationUpdateOrganizationTagsSettings(List<string>? tagLabels, bool requireRegisteredTagLabels)
        {
            if (tagLabels != null)
            {
                if (tagLabels.Any(string.IsNullOrWhiteSpace))
                {
                    throw this.exception.Api(ErrorCodes.TagLabelCannotBeEmpty);
                }

                // Measured after trimming, so a 150-character label passes and a 151-character one
                // throws TagLabelTooLong.
                if (tagLabels.Any(t => t.Length > 150))
                {
                    throw this.exception.Api(ErrorCodes.TagLabelTooLong);
                }

                // OrdinalIgnoreCase counts "Tag" and "TAG" as one label, so the distinct count
                // drops below the list count and the request is refused.
                if (tagLabels.Distinct(StringComparer.OrdinalIgnoreCase).Count() != tagLabels.Count)
                {
                    throw this.exception.Api(ErrorCodes.TagLabelsMustBeUnique);
                }
            }

            if (requireRegisteredTagLabels)
            {
                if (tagLabels == null || !tagLabels.Any())
                {
                    throw this.exception.Api(ErrorCodes.AtLeastOneTagLabelMustBeRegisteredWhenOptionIsEnabled);
                }
            }
        }

        /// <summary>
        /// Runs only when visual representation is enabled. The image's upload id becomes its
        /// storage id in the SignatureImages folder, which is the key GetSignatureImageAsync later
        /// reads. Without a new image, the stored image fields are kept, while the two flags always
        /// come from the request.
        /// </summary>
        private async Task updateOrganizationSignatureImageSettingsAsync(Guid subId, OrganizationSignatureImageSettingsData request)
        {
            if (visualRepresentationConfig.Enabled)
            {
                var signatureImageSettingsStorageId = await settingService.GetValueAsync(Constants.Settings.SignatureImageSettingsJsonStorageId, organizationId: subId);

                var existsSignatureImageSettings = !string.IsNullOrEmpty(signatureImageSettingsStorageId);
                var signatureImageSettings = new SignatureImageSettingsJson()
                {
                    VisualRepresentationEnabled = request.VisualRepresentationEnabled,
                    AlignTextOnMiddle = request.AlignTextOnMiddle,
                    ImageName = request.Image?.Name,
                    MimeType = request.Image?.ContentType,
                    StorageId = request.Image?.Id,
                };
                if (!existsSignatureImageSettings)
                {
                    signatureImageSettingsStorageId = Guid.NewGuid().ToString();
                }
                await settingService.SetSettingAsync(Constants.Settings.SignatureImageSettingsJsonStorageId, signatureImageSettingsStorageId, organizationId: subId);
                // The image is copied under the same id it had in Uploads, which matches the
                // StorageId written into the JSON above.
                if (request.Image != null)
                {
                    await blobStorage.CopyAsync(
                        BlobStorageFolders.Uploads,
                        request.Image.Id,
                        BlobStorageFolders.SignatureImages,
                        request.Image.Id);
                }
                else if (existsSignatureImageSettings)
                {
                    var existingSignatureImageSettings = await jsonService.GetSignatureImageSettingsAsync(signatureImageSettingsStorageId!);
                    signatureImageSettings.MimeType = existingSignatureImageSettings.MimeType;
                    signatureImageSettings.ImageName = existingSignatureImageSettings.ImageName;
                    signatureImageSettings.StorageId = existingSignatureImageSettings.StorageId;
                }

                await jsonService.UpdateSettingsAsync(signatureImageSettingsStorageId!, signatureImageSettings);
            }
        }

        /// <summary>
        /// Runs only when validation stamps are enabled and customizable. The method maps the same
        /// OrganizationVersionSettingsData shape that printer-friendly settings use onto the
        /// stamp's field names. It handles the storage id, logo copy and logo carry-over the same
        /// way, using the ValidationStampLogo folder.
        /// </summary>
        private async Task updateOrganizationValidationStampSettingsAsync(Guid subId, OrganizationVersionSettingsData request)
        {
            if (validationStampConfig.Enabled && validationStampConfig.AllowCustomization)
            {
                var validationStampSettingsStorageId = await settingService.GetValueAsync(Constants.Settings.ValidationStampSettingsJsonStorageId, organizationId: subId);
                var existsValidationStampSettings = !string.IsNullOrEmpty(validationStampSettingsStorageId);
                var validationStampSettings = new ValidationStampSettingsJson()
                {
                    ShowOnRight = request.ShowSummaryRight,
                    ShowOnBottom = !request.ShowSummaryRight,
                    HeightCentimeters = request.SummaryHeightCentimeters,
                    TrailingCentimeters = request.SummaryTrailingCentimeters,
                    MarginToPageCentimeters = request.SummaryMarginToPageCentimeters,
                    LeadingCentimeters = request.SummaryLeadingCentimeters,
                    ShowLogo = request.ShowLogo,
                    LogoWidthCentimeters = request.LogoWidthCentimeters,
                    LogoHeightCentimeters = request.LogoHeightCentimeters,
                    LogoMarginBottomCentimeters = request.LogoMarginBottomCentimeters,
                    LogoMarginRightCentimeters = request.LogoMarginRightCentimeters,
                    LogoName = request.Logo?.Name,
                    LogoMimeType = request.Logo?.ContentType,
                };
                if (!existsValidationStampSettings)
                {
                    validationStampSettingsStorageId = Guid.NewGuid().ToString();
                }
                await settingService.SetSettingAsync(Constants.Settings.ValidationStampSettingsJsonStorageId, validationStampSettingsStorageId, organizationId: subId);

                if (request.Logo != null)
                {
                    validationStampSettings.HasLogo = true;
                    await blobStorage.CopyAsync(
                        BlobStorageFolders.Uploads,
                        request.Logo.Id,
                        BlobStorageFolders.ValidationStampLogo,
                        validationStampSettingsStorageId!);
                }
                else if (existsValidationStampSettings)
                {
                    var existingValidationStampSettings = await jsonService.GetValidationStampSettingsAsync(validationStampSettingsStorageId!);
                    validationStampSettings.HasLogo = existingValidationStampSettings.HasLogo;
                    validationStampSettings.LogoMimeType = existingValidationStampSettings.LogoMimeType;
                    validationStampSettings.LogoName = existingValidationStampSettings.LogoName;
                }

                await jsonService.UpdateSettingsAsync(validationStampSettingsStorageId!, validationStampSettings);
            }
        }

        /// <summary>
        /// Validates the whole request first, then updates each section in a fixed order. The
        /// subscription overrides are staged with saveChanges false, and a single SaveChangesAsync
        /// at the end commits them. A section method that throws part way stops the remaining
        /// sections, but blob writes already done are not undone.
        /// </summary>
        public async Task UpdateOrganizationSettingsAsync(Subscription sub, Api.Organizations.UpdateOrganizationSettingsRequest request)
        {
            
            ValidateUpdateOrganizationSettingsRequest(request);

            await updateOrganizationPrinterFriendlySettingsAsync(sub.Id, request.PrinterFriendly);
            await updateOrganizationMailSettingsAsync(sub.Id, request.Mail);
            await updateOrganizationReminderSettingsAsync(sub.Id, request.Reminder);
            await updateOrganizationSignatureImageSettingsAsync(sub.Id, request.SignatureImage);
            // The timestamper override is written only when the requested value differs from the
            // current effective value, so re-sending the effective value leaves an inherited
            // override null.
            if (request.Timestamper != null && this.IsExplicitTimestamperChange(sub, request.Timestamper.Enabled))
            {
                await this.UpdateOrganizationTimestamperSettingsAsync(sub, request.Timestamper.Enabled, false);
            }
            // A missing electronic signature or cloud session section leaves that override
            // unchanged.
            if (request.ElectronicSignature != null)
            {
                await this.UpdateOrganizationElectronicSignatureSettingsAsync(sub, request.ElectronicSignature.Enabled, false);
            }
            if (request.CloudSignatureSession != null)
            {
                await this.UpdateOrganizationCloudSignatureSessionSettingsAsync(sub, request.CloudSignatureSession.Enabled, request.CloudSignatureSession.DurationMinutes, false);
            }
            await updateOrganizationValidationStampSettingsAsync(sub.Id, request.ValidationStamp);
            await updateOrganizationGeneralSettingsAsync(sub.Id, request.General);
            await updateOrganizationTagsSettingsAsync(sub.Id, request.Tags);
            // Unlike the sections above, a missing RequireFolder section passes null, which resets
            // the override to inherit the app default.
            await UpdateOrganizationRequireFolderSettingsAsync(sub, request.RequireFolder?.Enabled, false);
            await this.dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Checks the content type of every image the request uploads and the support email format,
        /// and throws once for those errors. It then checks page bounds for printer-friendly and
        /// validation-stamp layouts, and finally the four mail colors. The last two groups throw
        /// directly with their own error codes.
        /// </summary>
        public void ValidateUpdateOrganizationSettingsRequest(Api.Organizations.UpdateOrganizationSettingsRequest request)
        {
            // Only a logo that comes with a content type is checked; sections without a new upload
            // skip image validation.
            if (!string.IsNullOrEmpty(request?.PrinterFriendly?.Logo?.ContentType))
            {
                fileValidatorService.ValidateImage($"{nameof(request.PrinterFriendly)}.{nameof(request.PrinterFriendly.Logo)}.{nameof(request.PrinterFriendly.Logo.ContentType)}", request.PrinterFriendly.Logo.ContentType);
            }
            if (!string.IsNullOrEmpty(request?.Mail?.Logo?.ContentType))
            {
                fileValidatorService.ValidateImage($"{nameof(request.Mail)}.{nameof(request.Mail.Logo)}.{nameof(request.Mail.Logo.ContentType)}", request.Mail.Logo.ContentType);
            }
            if (!string.IsNullOrEmpty(request?.SignatureImage?.Image?.ContentType))
            {
                fileValidatorService.ValidateImage($"{nameof(request.SignatureImage)}.{nameof(request.SignatureImage.Image)}.{nameof(request.SignatureImage.Image.ContentType)}", request.SignatureImage.Image.ContentType);
            }
            if (!string.IsNullOrEmpty(request?.ValidationStamp?.Logo?.ContentType))
            {
                fileValidatorService.ValidateImage($"{nameof(request.ValidationStamp)}.{nameof(request.ValidationStamp.Logo)}.{nameof(request.ValidationStamp.Logo.ContentType)}", request.ValidationStamp.Logo.ContentType);
            }

            // An empty address is allowed, and it is stored as null by the mail update.
            if (!string.IsNullOrEmpty(request?.Mail?.SupportEmailAddress))
            {
                var emailValidator = new System.ComponentModel.DataAnnotations.EmailAddressAttribute();
                if (!emailValidator.IsValid(request.Mail.SupportEmailAddress))
                {
                    this.businessService.AddModelError(nameof(request.Mail.SupportEmailAddress), "The email is invalid");
                }
            }

            // The image and email errors throw here, before any bounds or color checks run.
            this.businessService.EnsureValidModel();

            // The key names which layout failed, and it is localized into the error's arguments by
            // validateSummaryAndLogoBounds.
            validateSummaryAndLogoBounds(request.PrinterFriendly, "PrinterFriendlyType");
            validateSummaryAndLogoBounds(request.ValidationStamp, "ValidationStampType");

            // Matches three or six hex digits with no leading '#', e.g. "FFF" and "1A2B3C" pass,
            // while "#FFF" and "FFFF" fail.
            const string HEX_CODE_REGEX = @"^([\dA-Fa-f]{3}){1,2}$";
            if(!Regex.IsMatch(request.Mail.ButtonBackgroundColor, HEX_CODE_REGEX) ||
                !Regex.IsMatch(request.Mail.ButtonTextColor, HEX_CODE_REGEX) ||
                !Regex.IsMatch(request.Mail.ThemeColor, HEX_CODE_REGEX) ||
                !Regex.IsMatch(request.Mail.ThemeLinkColor, HEX_CODE_REGEX)) {
                    throw this.exception.Api(ErrorCodes.InvalidColorCodePattern);
            }
        }

        /// <summary>
        /// Checks that the summary and the logo fit an A4 page in centimeters. For right placement,
        /// the margin plus height sum is compared with the page width, and the leading plus
        /// trailing sum with the page height. The second block runs for every placement and
        /// compares the same sums with the opposite dimensions. With right placement both blocks
        /// apply, so each sum must fit the smaller page dimension.
        /// </summary>
        private void validateSummaryAndLogoBounds(OrganizationVersionSettingsData data, string translateKey)
        {
            // Wraps the localized layout name as the single argument passed to the error, so the
            // message can say which layout is too large.
            IEnumerable<LocalizedString> fieldToLocalize = [errorLocalizer[translateKey]];
            if (data.ShowSummaryRight)
            {
                if (data.SummaryMarginToPageCentimeters + data.SummaryHeightCentimeters > PrinterFriendlyData.A4_WIDTH_CENTIMETERS ||
                    data.SummaryLeadingCentimeters + data.SummaryTrailingCentimeters > PrinterFriendlyData.A4_HEIGHT_CENTIMETERS)
                {
                    throw this.exception.Api(ErrorCodes.SummarySizeExceedsThePage, fieldToLocalize);
                }
            }

            if (data.SummaryMarginToPageCentimeters + data.SummaryHeightCentimeters > PrinterFriendlyData.A4_HEIGHT_CENTIMETERS ||
                data.SummaryLeadingCentimeters + data.SummaryTrailingCentimeters > PrinterFriendlyData.A4_WIDTH_CENTIMETERS)
            {
                throw this.exception.Api(ErrorCodes.SummarySizeExceedsThePage, fieldToLocalize);
            }

            // The logo must fit vertically with its bottom margin and horizontally with its right
            // margin.
            if (data.LogoHeightCentimeters + data.LogoMarginBottomCentimeters > PrinterFriendlyData.A4_HEIGHT_CENTIMETERS ||
                data.LogoWidthCentimeters + data.LogoMarginRightCentimeters > PrinterFriendlyData.A4_WIDTH_CENTIMETERS)
            {
                throw this.exception.Api(ErrorCodes.LogoSizeExceedsThePage, fieldToLocalize);
            }
        }

        /// <summary>
        /// Removes one organization JSON setting. The setting value is cleared and saved first,
        /// then the blob is deleted. Only the printer-friendly and validation-stamp keys also
        /// remove a logo blob, which shares the settings storage id. Nothing happens when the
        /// setting has no storage id.
        /// </summary>
        public async Task DeleteJsonSettingAsync(Subscription sub, SettingKey<string> settingKey)
        {
            var jsonSettingStorageId = await settingService.GetValueAsync(settingKey, organizationId: sub.Id);
            if (!string.IsNullOrEmpty(jsonSettingStorageId))
            {
                // Clearing and saving before the deletes means that if a delete fails, the setting
                // no longer points at the blob.
                await settingService.SetSettingAsync(settingKey, null, organizationId: sub.Id);
                await this.dbContext.SaveChangesAsync();

                await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.Settings, jsonSettingStorageId);
                if (settingKey == Constants.Settings.PrinterFriendlySettingsJsonStorageId)
                {
                    await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.PrinterFriendlyLogo, jsonSettingStorageId);
                }
                if (settingKey == Constants.Settings.ValidationStampSettingsJsonStorageId)
                {
                    await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.ValidationStampLogo, jsonSettingStorageId);
                }
            }
        }

        /// <summary>
        /// Returns the organization's printer-friendly logo only when the feature is on, the
        /// settings exist and HasLogo is set. Every other case gets the built-in "stamp-logo.png"
        /// asset.
        /// </summary>
        public async Task<(byte[] fileContent, string mimeType)> GetPrinterFriendlyLogoAsync(Guid subscriptionId)
        {
            if (documentDownloadConfig.EnablePrinterFriendlyDownload &&
                printerFriendlyConfig.AllowCustomization)
            {
                var printerFriendlySettingsStorageId = await settingService.GetValueAsync(Constants.Settings.PrinterFriendlySettingsJsonStorageId, organizationId: subscriptionId);
                if (!string.IsNullOrEmpty(printerFriendlySettingsStorageId))
                {
                    var printerFriendlySettings = await jsonService.GetPrinterFriendlySettingsAsync(printerFriendlySettingsStorageId);
                    if (printerFriendlySettings.HasLogo)
                    {
                        // The blob name is the settings storage id, matching where
                        // updateOrganizationPrinterFriendlySettingsAsync copies uploads.
                        var fileContent = await blobStorage.GetAsync(BlobStorageFolders.PrinterFriendlyLogo, printerFriendlySettingsStorageId);
                        return (fileContent, printerFriendlySettings.LogoMimeType!);
                    }
                }
            }

            return await customizableAssetLoader.GetRequiredAssetAsync("stamp-logo.png");
        }

        /// <summary>
        /// Same fallback chain as the printer-friendly logo, using the validation stamp switches
        /// and folder, with "val-stamp-logo.png" as the built-in asset.
        /// </summary>
        public async Task<(byte[] fileContent, string mimeType)> GetValidationStampLogoAsync(Guid subscriptionId)
        {
            if (validationStampConfig.Enabled && validationStampConfig.AllowCustomization)
            {
                var validationStampSettingsStorageId = await settingService.GetValueAsync(Constants.Settings.ValidationStampSettingsJsonStorageId, organizationId: subscriptionId);
                if (!string.IsNullOrEmpty(validationStampSettingsStorageId))
                {
                    var validationStampSettings = await jsonService.GetValidationStampSettingsAsync(validationStampSettingsStorageId);
                    if (validationStampSettings.HasLogo)
                    {
                        var fileContent = await blobStorage.GetAsync(BlobStorageFolders.ValidationStampLogo, validationStampSettingsStorageId);
                        return (fileContent, validationStampSettings.LogoMimeType!);
                    }
                }
            }

            return await customizableAssetLoader.GetRequiredAssetAsync("val-stamp-logo.png");
        }

        /// <summary>
        /// Unlike the logo getters, there is no built-in fallback: a missing image throws
        /// SignatureImageNotFoundForSubscription.
        /// </summary>
        public async Task<(byte[] fileContent, string mimeType)> GetSignatureImageAsync(Guid? subscriptionId)
        {
            var signatureImage = await this.GetDefaultSignatureImageAsync(subscriptionId);
            if (signatureImage == null)
            {
                throw exception.Api(ErrorCodes.SignatureImageNotFoundForSubscription);
            }
            var fileContent = await blobStorage.GetAsync(BlobStorageFolders.SignatureImages, signatureImage.ImageStorageId);
            return (fileContent, signatureImage.MimeType);
        }

        /// <summary>
        /// Builds a SignatureImage from the stored settings only when a storage id is present, so
        /// settings saved without an image return null. ShowSignerInformation is always true for
        /// the organization default.
        /// </summary>
        public async Task<SignatureImage?> GetDefaultSignatureImageAsync(Guid? subscriptionId)
        {
            var signatureImageSettings = await GetSignatureImageSettingsAsync(subscriptionId);
            if (!String.IsNullOrEmpty(signatureImageSettings?.StorageId))
            {
                return new SignatureImage()
                {
                    Name = signatureImageSettings.ImageName,
                    ImageStorageId = signatureImageSettings.StorageId,
                    MimeType = signatureImageSettings.MimeType,
                    AlignTextOnMiddle = signatureImageSettings.AlignTextOnMiddle,
                    ShowSignerInformation = true,
                };
            }

            return null;
        }

        /// <summary>
        /// Returns null when visual representation is disabled, when no subscription id is given,
        /// or when the organization has no stored settings.
        /// </summary>
        public async Task<SignatureImageSettingsJson?> GetSignatureImageSettingsAsync(Guid? subscriptionId)
        {
            if (visualRepresentationConfig.Enabled && subscriptionId != null)
            {
                var signatureImageSettingsStorageId = await settingService.GetValueAsync(Constants.Settings.SignatureImageSettingsJsonStorageId, organizationId: subscriptionId.Value);
                if (!string.IsNullOrEmpty(signatureImageSettingsStorageId))
                {
                    var signatureImageSettings = await jsonService.GetSignatureImageSettingsAsync(signatureImageSettingsStorageId);
                    return signatureImageSettings;
                }
            }
            return null;
        }

        public async Task<bool> GetVisualRepresentationEnabledAsync(Guid? subscriptionId)
        {
            var signatureImageSettings = await GetSignatureImageSettingsAsync(subscriptionId);
            // The stored flag wins when settings exist; otherwise the config value is used, e.g.
            // config on with no settings gives true, and config off gives false because the lookup
            // above returns null.
            return signatureImageSettings?.VisualRepresentationEnabled ?? visualRepresentationConfig.Enabled;
        }


        /// <summary>
        /// Does nothing at all while the instance timestamper is disabled: no override is stored,
        /// no event is recorded and nothing is saved. Otherwise it logs an event only when the
        /// override actually changes and stores the new value, null meaning inherit. For example,
        /// moving from null to true logs "previous timestamper enabled: inherited|new timestamper
        /// enabled: True".
        /// </summary>
        public async Task UpdateOrganizationTimestamperSettingsAsync(Subscription subscription, bool? timestamperEnabled, bool saveChanges = true)
        {
            if (this.timestamperConfig.Enabled)
            {
                if (subscription.TimestamperEnabled != timestamperEnabled)
                {
                    businessService.AddSubEvent(
                        EventTypes.OrganizationUpdate,
                        subscription,
                        "previous timestamper enabled: " + formatTimestamperOverride(subscription.TimestamperEnabled) +
                        "|new timestamper enabled: " + formatTimestamperOverride(timestamperEnabled));
                }

                subscription.TimestamperEnabled = timestamperEnabled;
                
                if (saveChanges)
                {
                    await this.dbContext.SaveChangesAsync();
                }
            }
        }

        private static string formatTimestamperOverride(bool? value)
        {
            // A null override prints as "inherited"; true and false print as "True" and "False".
            return value?.ToString() ?? "inherited";
        }

        /// <summary>
        /// Gives the organization's effective timestamper value: false when the instance switch is
        /// off, the override when one is set, and otherwise the organization default from config.
        /// </summary>
        private bool checkTimestamperEnabled(Subscription? subscription)
        {
            if (!this.timestamperConfig.Enabled)
            {
                return false;
            }

            if (subscription == null || subscription.TimestamperEnabled == null)
            {
                return this.timestamperConfig.Organization.EnabledByDefault;
            }
            else
            {
                return subscription.TimestamperEnabled.Value;
            }
        }

        public bool IsExplicitTimestamperChange(Subscription? subscription, bool? requestedEnabled)
        {
            // A null request is never a change. For example, with the default on and no override,
            // a request of true returns false, while a request of false returns true.
            return requestedEnabled.HasValue && requestedEnabled.Value != this.checkTimestamperEnabled(subscription);
        }

        /// <summary>
        /// A document-level value wins only while the instance timestamper is enabled; otherwise
        /// the organization check returns false anyway.
        /// </summary>
        public bool CheckTimestamperEnabled(Subscription? subscription, bool? documentTimestampEnabled)
        {
            if (this.timestamperConfig.Enabled && documentTimestampEnabled is not null)
            {
                return documentTimestampEnabled.Value;
            }
            return this.checkTimestamperEnabled(subscription);
        }

        public bool IsTimestamperInstanceEnabled()
        {
            return this.timestamperConfig.Enabled;
        }

        public async Task UpdateOrganizationRequireFolderSettingsAsync(Subscription subscription, bool? enabled, bool saveChanges = true)
        {
            // Stores the override as given, and null makes CheckRequireFolderOnDocumentCreation
            // fall back to the app config.
            subscription.RequireFolderOnDocumentCreation = enabled;
            
            if (saveChanges)
            {
                await this.dbContext.SaveChangesAsync();
            }
        }

        public bool CheckRequireFolderOnDocumentCreation(Subscription? subscription)
        {
            // A null subscription or a null override gives the app-wide
            // RequireFolderSelectionWhenCreatingDocuments value.
            return subscription?.RequireFolderOnDocumentCreation ?? appGeneralConfig.RequireFolderSelectionWhenCreatingDocuments;
        }

        /// <summary>
        /// The organization's stored value wins even when it is false; only a missing id, a missing
        /// setting or unreadable settings fall back to the app config.
        /// </summary>
        public async Task<bool> CheckHideDownloadOptionForPendingDocumentsAsync(Guid? subscriptionId)
        {
            if(subscriptionId.HasValue) 
            {
                var organizationGeneralSettingsStorageId = await settingService.GetValueAsync(Constants.Settings.OrganizationGeneralSettingsJsonStorageId, organizationId: subscriptionId.Value);

                if (!string.IsNullOrEmpty(organizationGeneralSettingsStorageId))
                {
                    var organizationGeneralSettings = await jsonService.GetOrganizationGeneralSettingsAsync(organizationGeneralSettingsStorageId);
                    if (organizationGeneralSettings != null)
                    {
                        return organizationGeneralSettings.HideDownloadOptionForPendingDocuments;
                    }
                }
            }
            return appGeneralConfig.HideDownloadOptionForPendingDocuments;
        }

        /// <summary>
        /// Reports debt only when billing is enabled and deletion blocking is on. Debt means any
        /// pending invoice, or a prepaid plan whose current-month invoice is underpaid, or a
        /// non-prepaid plan with a current-month invoice above zero. For example, a prepaid plan
        /// with this month's Value 100 and TotalPaid 60 has debt.
        /// </summary>
        public async Task<bool> HasPaymentDebtAsync(Subscription subscription)
        {
            var config = this.billingConfig;

            if (config.Enabled && config.BlockSubscriptionDeletionIfHasPaymentDebt)
            {
                var currentDate = this.timeService.GetDateNow();
                var subscriptionBillingPlan = await this.billingService.GetSubscriptionActiveBillingPlanAsync(subscription);

                // The current month and year come from timeService, so the check follows that
                // service's clock.
                var currentMonthInvoice = subscription.Invoices?.FirstOrDefault(i => i.Month == currentDate.Month && i.Year == currentDate.Year);
                // A null invoice collection counts as having no pending invoice.
                var hasInvoiceNotPaid = subscription.Invoices?.Exists(s => s.Status == InvoiceStatus.Pending) ?? false;
                // The lifted comparison returns false when there is no current-month invoice, so
                // missing invoices never count as outstanding.
                var outstandingValue = (subscriptionBillingPlan.IsPrepaid && currentMonthInvoice?.TotalPaid < currentMonthInvoice?.Value);

                // For non-prepaid plans, the amount paid is not considered: any current-month
                // invoice with a positive Value counts as debt.
                var hasInvoiceTotalGreaterThanZero = (!subscriptionBillingPlan.IsPrepaid && currentMonthInvoice?.Value > 0);

                return hasInvoiceNotPaid || outstandingValue || hasInvoiceTotalGreaterThanZero;
            }
            return false;
        }
    }
}
