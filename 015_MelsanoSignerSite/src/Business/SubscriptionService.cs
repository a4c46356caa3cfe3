/*
 * Manages organizations (subscriptions): creating, renaming and deleting them, storing their
 * billing information, checking who may add documents or folders, and reading and writing
 * per-organization settings. Most settings are JSON blobs whose storage ids are kept through
 * SettingService under the subscription id. Each update method reuses an existing id or mints a
 * GUID, records it, and then writes the JSON through JsonService. Flags kept on the Subscription
 * entity are resolved in layers: a document value first where one applies, then the subscription
 * override, then instance configuration. Many updaters take a saveChanges flag so
 * UpdateOrganizationSettingsAsync can batch them into one SaveChangesAsync. Deletion checks
 * payment debt, cancels gateway invoices and then removes or moves the content inside a database
 * transaction.
 */
using Hangfire;
using Melsano.Commons.BlobStorage;
using Melsano.PgccService;
using Melsano.Pki.BrazilTrustServices;
using Melsano.Scanner.Client;
using Document = Melsano.Signer.Site.Entities.Document;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Api.Webhooks;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Error;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Signer.Site.Services.Payments;
using Melsano.Signer.Site.Services.Payments.Settings;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business
{
    /// <summary>
    /// Holds no state of its own beyond injected services and configuration snapshots. Changes to
    /// tracked Subscription objects build up in the shared AppDbContext until one of these methods,
    /// or its caller, runs SaveChangesAsync.
    /// </summary>
    public class SubscriptionService
    {
        /// <summary>
        /// Creates the exceptions thrown for ErrorCodes values across the validation, update and
        /// delete methods.
        /// </summary>
        private readonly ExceptionBuilder exception;
        /// <summary>
        /// Shared unit of work. Bulk ExecuteDelete and ExecuteUpdate calls hit the database at
        /// once, while property changes on tracked Subscription objects wait for a
        /// SaveChangesAsync.
        /// </summary>
        private readonly AppDbContext dbContext;
        private readonly SubscriptionRepository subscriptionRepository;
        private readonly SubscriptionAccessRepository subscriptionAccessRepository;
        private readonly Microsoft.AspNetCore.Authorization.IAuthorizationService authService;
        private readonly UserRepository userRepository;
        private readonly AppGeneralConfig appGeneralConfig;
        private readonly IBlobStorage<BlobStorageFolders> blobStorage;
        private readonly IdentifierHandlerProvider identifierHandlerProvider;
        private readonly FolderRepository folderRepository;
        private readonly DocumentRepository documentRepository;
        private readonly EventRepository eventRepository;
        private readonly Melsano.Spa.Engine.Services.ICustomizableAssetLoader customizableAssetLoader;
        private readonly SettingService settingService;
        private readonly ModelConverter mc;
        private readonly JsonService jsonService;
        private readonly FileValidatorService fileValidatorService;
        private readonly RoleAuthorizationService roleAuthorizationService;
        private readonly BusinessService businessService;
        private readonly DocumentDownloadConfig documentDownloadConfig;
        private readonly IStringLocalizer<ErrorModelResource> errorLocalizer;
        private readonly IJobScheduler jobScheduler;
        private readonly WebhookService webhookService;
        private readonly IPaymentGatewaySettingsProvider paymentGatewaySettings;
        private readonly BillingService billingService;
        private readonly ITimeService timeService;
        private readonly PaymentGatewayService paymentGatewayService;
        private readonly ILogger<SubscriptionService> logger;
        /// <summary>
        /// Configuration snapshots taken in the constructor. They supply the instance-wide switches
        /// and defaults that the Check methods fall back to when a subscription or document has no
        /// override.
        /// </summary>
        private readonly BillingConfig billingConfig;
        private readonly PrinterFriendlyConfig printerFriendlyConfig;
        private readonly ValidationStampConfig validationStampConfig;
        private readonly VisualRepresentationConfig visualRepresentationConfig;
        private readonly AccessControlConfig accessControlConfig;
        private readonly TimestamperConfig timestamperConfig;
        private readonly ElectronicSignatureConfig electronicSignatureConfig;
        private readonly CloudSignatureSessionConfig cloudSignatureSessionConfig;

        /// <summary>
        /// Unwraps each IOptions argument once with .Value, so the methods below read plain
        /// configuration objects; the other arguments are stored as given.
        /// </summary>
        public SubscriptionService(ExceptionBuilder exception, AppDbContext dbContext, SubscriptionRepository subscriptionRepository,
            SubscriptionAccessRepository subscriptionAccessRepository, UserRepository userRepository,
            Microsoft.AspNetCore.Authorization.IAuthorizationService authService, IOptions<AppGeneralConfig> appGeneralConfig,
            BusinessService businessService, IBlobStorage<BlobStorageFolders> blobStorage, IdentifierHandlerProvider identifierHandlerProvider,
            FolderRepository folderRepository, DocumentRepository documentRepository, EventRepository eventRepository,
            Melsano.Spa.Engine.Services.ICustomizableAssetLoader customizableAssetLoader, SettingService settingService, ModelConverter mc,
            JsonService jsonService, FileValidatorService fileValidatorService, RoleAuthorizationService roleAuthorizationService,
            IOptions<VisualRepresentationConfig> visualRepresentationConfig, IOptions<AccessControlConfig> accessControlConfig,
            IOptions<TimestamperConfig> timestamperConfig, IOptions<PrinterFriendlyConfig> printerFriendlyConfig, IOptions<ValidationStampConfig> validationStampConfig,
            IStringLocalizer<ErrorModelResource> errorLocalizer, IJobScheduler jobScheduler, WebhookService webhookService,
            IPaymentGatewaySettingsProvider paymentGatewaySettings, BillingService billingService, ITimeService timeService,
            PaymentGatewayService paymentGatewayService, IOptions<BillingConfig> billingConfig, ILogger<SubscriptionService> logger,
            IOptions<DocumentDownloadConfig> documentDownloadConfig, IOptions<ElectronicSignatureConfig> electronicSignatureConfig,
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
            this.eventRepository = eventRepository;
            this.customizableAssetLoader = customizableAssetLoader;
            this.settingService = settingService;
            this.mc = mc;
            this.jsonService = jsonService;
            this.fileValidatorService = fileValidatorService;
            this.roleAuthorizationService = roleAuthorizationService;
            this.errorLocalizer = errorLocalizer;
            this.jobScheduler = jobScheduler;
            this.webhookService = webhookService;
            this.paymentGatewaySettings = paymentGatewaySettings;
            this.billingService = billingService;
            this.timeService = timeService;
            this.paymentGatewayService = paymentGatewayService;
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

        public async Task<Subscription> CreateAsync(OrganizationPostRequest request, Guid? userIdToAddAsAdmin)
        {
            // The handler supplies both the company identifier check and its normalization, so
            // what is validated and what is stored follow the same rules.
            var identifierHandler = identifierHandlerProvider.GetHandler();

            // The error is only recorded here; EnsureValidModel below is where recorded errors are
            // acted on, before anything is created.
            if (!identifierHandler.IsValidCompanyIdentifier(request.Identifier))
            {
                businessService.AddModelError(nameof(request.Identifier), identifierHandler.CompanyIdentifierName + " is not valid");
            }

            businessService.EnsureValidModel();

            // The identifier is stored in normalized form, which is the stored value UpdateAsync
            // later compares against.
            var sub = subscriptionRepository.Create(request.Name, identifierHandler.NormalizeCompanyIdentifier(request.Identifier), true);

            sub.CreationDate = DateTimeOffset.Now;

            // Without a user id the organization is created with no admin access entry.
            if (userIdToAddAsAdmin.HasValue)
            {
                var subAccessAdmin = subscriptionAccessRepository.CreateAsAdmin(sub, userIdToAddAsAdmin.Value);

                dbContext.SubscriptionAccess.Add(subAccessAdmin);
            }

            // The only save in this method comes next, so the subscription changes, the optional
            // access entry and whatever the event call adds to the context are written together.
            businessService.AddSubEvent(EventTypes.OrganizationCreated, sub);

            await dbContext.SaveChangesAsync();

            return sub;
        }

        public async Task UpdateAsync(Subscription subscription, string name, string identifier)
        {
            // A subscription with an OwnerId is rejected before any field changes, using the
            // CannotUpdatePersonalAccount error.
            if (subscription.OwnerId != null)
                throw exception.Api(ErrorCodes.CannotUpdatePersonalAccount);

            var identifierHandler = identifierHandlerProvider.GetHandler();
            // The comparison ignores case, so an identifier that differs only in letter case
            // counts as unchanged and skips validation. For example, stored "ab12" and input
            // "AB12" skip the check, though the normalized input is still written below.
            var documentIdentifierChanged = !string.Equals(identifier, subscription.Identifier, StringComparison.OrdinalIgnoreCase);

            if (documentIdentifierChanged && !identifierHandler.IsValidCompanyIdentifier(identifier))
            {
                businessService.AddModelError(nameof(subscription.Identifier), identifierHandler.CompanyIdentifierName + " is not valid");
            }

            businessService.EnsureValidModel();

            // Captured before the assignments below overwrite the fields, so the event records the
            // old name and identifier, separated by a pipe.
            var oldInfo = "previous name: " + subscription.Name + "|previous identifier: " + subscription.Identifier;

            subscription.Name = name;
            subscription.Identifier = identifierHandler.NormalizeCompanyIdentifier(identifier);
            subscription.UpdateDate = DateTimeOffset.Now;

            businessService.AddSubEvent(EventTypes.OrganizationUpdated, subscription, oldInfo);

            await dbContext.SaveChangesAsync();
        }

        public async Task<BillingInformationModel> GetBillingInformationAsync(Subscription subscription)
        {
            // No storage id means there is no billing blob to read, and callers get null rather
            // than an empty model.
            if (string.IsNullOrEmpty(subscription.BillingInformationJsonStorageId))
            {
                return null;
            }

            var encoding = Encoding.UTF8;

            // UpdateBillingInformationAsync writes this blob as UTF-8 JSON under the same folder
            // and id, so it is decoded the same way here.
            var jsonBytes = await blobStorage.GetAsync(BlobStorageFolders.BillingInformationJson, subscription.BillingInformationJsonStorageId);

            var json = encoding.GetString(jsonBytes);

            var result = JsonConvert.DeserializeObject<BillingInformationModel>(json);

            // A stored model without a city code has its address cleared before it is returned.
            // ValidateBillingAddress requires CityCode, so such a model would not pass the current
            // checks.
            if (string.IsNullOrEmpty(result.CityCode))
            {
                result.ClearAddressInformation();
            }

            return result;
        }

        public void ValidateBillingInformation(BillingInformationModel request)
        {
            // Passing false defers EnsureValidModel. The company-only checks below then add their
            // errors first, and the single EnsureValidModel at the end covers identification,
            // address and company fields together.
            ValidateBillingIdentification(request, false);

            if (request.Type == BillingInformationTypes.Company)
            {
                // A missing Company object is replaced by an empty one, so each required-field
                // check records an error instead of dereferencing null.
                var company = request.Company ?? new CompanyBillingInformationModel();

                // A registration is required only when its exempt flag is false. For example,
                // StateRegistrationExempt true with an empty StateRegistration passes.
                if (!company.StateRegistrationExempt && string.IsNullOrEmpty(company.StateRegistration))
                {
                    businessService.AddModelError("Company.StateRegistration", $"The company state registration is required if it is not exempt");
                }

                if (!company.MunicipalRegistrationExempt && string.IsNullOrEmpty(company.MunicipalRegistration))
                {
                    businessService.AddModelError("Company.MunicipalRegistration", $"The company municipal registration is required if it is not exempt");
                }

                // ContactName is checked only for company billing; individual billing has no such
                // rule here.
                if (string.IsNullOrEmpty(request.ContactName))
                {
                    businessService.AddModelError("ContactName", $"The contact name is required");
                }
            }

            businessService.EnsureValidModel();
        }

        public void ValidateBillingIdentification(BillingIdentificationModel billingIdentification, bool ensureValidModel = true)
        {
            var identifierHandler = identifierHandlerProvider.GetHandler();

            // Any Type other than Individual, including Company, takes the company branch below.
            if (billingIdentification.Type == BillingInformationTypes.Individual)
            {
                // A null Individual becomes an empty model, so the name and identifier errors are
                // recorded instead of failing on null.
                var individual = billingIdentification.Individual ?? new IndividualBillingInformationModel();

                if (string.IsNullOrEmpty(individual.Name))
                {
                    businessService.AddModelError("Individual.Name", $"The individual name is required");
                }

                if (string.IsNullOrEmpty(individual.Identifier))
                {
                    businessService.AddModelError("Individual.Identifier", $"The individual identifier is required");
                }

                // This format check runs whether or not the emptiness check above fired, and both
                // add errors under the same key.
                if (!identifierHandler.IsValid(individual.Identifier))
                {
                    businessService.AddModelError("Individual.Identifier", $"The individual {identifierHandler.Name} is invalid");
                }
            }
            else
            {
                // As with individuals, a null Company is replaced by an empty model so each check
                // can record its error.
                var company = billingIdentification.Company ?? new CompanyBillingInformationModel();

                if (string.IsNullOrEmpty(company.Name))
                {
                    businessService.AddModelError("Company.Name", $"The company name is required");
                }

                if (string.IsNullOrEmpty(company.Identifier))
                {
                    businessService.AddModelError("Company.Identifier", $"The company identifier is required");
                }

                // Company identifiers use the company-specific validator, the same one CreateAsync
                // and UpdateAsync apply.
                if (!identifierHandler.IsValidCompanyIdentifier(company.Identifier))
                {
                    businessService.AddModelError("Company.Identifier", $"The individual {identifierHandler.CompanyIdentifierName} is invalid");
                }
            }

            // ensureValidModel is passed on, so with false the address errors also wait for the
            // caller's EnsureValidModel. The identification model is passed as a
            // BillingAddressModel, so it carries the address fields itself.
            ValidateBillingAddress(billingIdentification, ensureValidModel);
        }



        /// <summary>
        /// The street-level fields are required only when the single Address field is empty. For
        /// example, Address "Main St 10" with no StreetAddress passes, while an empty Address
        /// requires StreetAddress, AddressNumber, AdditionalAddressInfo and Neighborhood.
        /// </summary>
        public void ValidateBillingAddress(BillingAddressModel billingAddress, bool ensureValidModel = true)
        {
            if (string.IsNullOrEmpty(billingAddress.Address))
            {
                if (string.IsNullOrEmpty(billingAddress.StreetAddress))
                {
                    businessService.AddModelError("StreetAddress", $"The street address is required");
                }

                if (string.IsNullOrEmpty(billingAddress.AddressNumber))
                {
                    businessService.AddModelError("AddressNumber", $"The address number is required");
                }

                if (string.IsNullOrEmpty(billingAddress.AdditionalAddressInfo))
                {
                    businessService.AddModelError("AdditionalAddressInfo", $"The additional address information is required");
                }

                if (string.IsNullOrEmpty(billingAddress.Neighborhood))
                {
                    businessService.AddModelError("Neighborhood", $"The neighborhood is required");
                }
            }

            // CityCode is required with either form of address; GetBillingInformationAsync treats
            // a stored model without it as having no address.
            if (string.IsNullOrEmpty(billingAddress.CityCode))
            {
                businessService.AddModelError("CityCode", $"The city code is required");
            }

            // With false the caller owns the EnsureValidModel call, as
            // ValidateBillingIdentification does when it is called from
            // ValidateBillingInformation.
            if (ensureValidModel)
            {
                businessService.EnsureValidModel();
            }
        }

        public async Task UpdateBillingInformationAsync(Subscription subscription, BillingInformationModel request, bool validateRequest = true, bool saveChanges = true)
        {
            // With validateRequest false, the request is stored as given without any of the checks
            // above.
            if (validateRequest)
            {
                ValidateBillingInformation(request);
            }

            // Only the section that matches Type is kept and the other is nulled, so the JSON
            // written below holds at most one of the two.
            if (request.Type == BillingInformationTypes.Individual)
            {
                request.Company = null;
            }
            else
            {
                request.Individual = null;

                if (request.Company != null)
                {
                    // The company identifier is normalized before storage, the same way the
                    // subscription identifier is in CreateAsync.
                    request.Company.Identifier = identifierHandlerProvider.GetHandler()
                        .NormalizeCompanyIdentifier(request.Company.Identifier);
                }
            }

            // The storage id is created on the first save and reused after that, so later updates
            // overwrite the same blob. A newly assigned id reaches the database only when
            // SaveChangesAsync runs.
            if (string.IsNullOrEmpty(subscription.BillingInformationJsonStorageId))
            {
                subscription.BillingInformationJsonStorageId = Guid.NewGuid().ToString();
            }

            var json = JsonConvert.SerializeObject(request);

            // The blob is written before any database save, so it already exists by the time its
            // storage id is persisted.
            await blobStorage.PutAsync(BlobStorageFolders.BillingInformationJson, subscription.BillingInformationJsonStorageId, Encoding.UTF8.GetBytes(json));

            var agent = businessService.CurrentAgent;

            // The audit event is added only when there is a current agent; without one the update
            // is stored with no event.
            if (agent != null)
            {
                businessService.AddEntityEvent(EventTypes.BillingInformationUpdated, EntityTypes.Subscription, subscription.Id, new Melsano.Spa.Engine.SubscriptionSpecifier(subscription.Id),
                    $"Billing info updated by {agent.Name} (Id = {agent.Id})");
            }

            // Without saveChanges the caller's later SaveChangesAsync persists it.
            if (saveChanges)
                await dbContext.SaveChangesAsync();
        }

        public async Task DeleteAsync(Subscription sub, OrganizationDeleteRequest request, ClaimsPrincipal claims, bool ignoreValidationUnpaidDebt = false)
        {
            // Short-circuits: with ignoreValidationUnpaidDebt true the debt check does not run at
            // all.
            var unpaidInvoices = !ignoreValidationUnpaidDebt && await HasPaymentDebtAsync(sub);
            
            if (unpaidInvoices)
            {
                throw exception.Api(ErrorCodes.SubscriptionNotPaid);
            }

            // Gateway invoices still in Created status are cancelled one at a time. A failure is
            // logged with its gateway key and the loop goes on, so a gateway error does not stop
            // the deletion. sub.Invoices and their GatewayInvoices must be loaded on the entity
            // for this to see them.
            if (paymentGatewaySettings.Get().General.Enabled)
            {
                var gatewayInvoices = sub.Invoices
                    .SelectMany(invoice => invoice.GatewayInvoices)
                    .Where(gatewayInvoice => gatewayInvoice.Status == Api.GatewayInvoiceStatus.Created);

                foreach (var gatewayInvoice in gatewayInvoices)
                {
                    try
                    {
                        await paymentGatewayService.CancelInvoiceAsync(gatewayInvoice);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex, "Error cancelling invoice with key {GatewayInvoiceKey}", gatewayInvoice.GatewayInvoiceKey);
                    }
                }
            }

            // These property changes are only tracked. They are written by the SaveChangesAsync
            // inside the chosen helper, within its transaction, together with the event added just
            // before it. If the switch throws before a helper runs, nothing from this method has
            // been saved yet.
            sub.IsDeleted = true;
            sub.UpdateDate = timeService.GetDateNow();

            switch (request.DeleteAction)
            {
                // Cascade soft-deletes documents and templates and removes folders and accesses.
                // It needs a current agent, whose Id is recorded on the document-deleted events.
                case DeleteAction.Cascade:
                    businessService.AddSubEvent(EventTypes.OrganizationDeleted, sub,
                        $"All documents and folders were deleted");
                    await deleteSubscriptionWithContentAsync(request.OrganizationId, businessService.CurrentAgent.Id);
                    break;

                // The destination has to pass the same checks as adding a document there,
                // including the caller's permission. Its name and id go into the event text before
                // the content is moved.
                case DeleteAction.MoveToAnotherOrganization:
                    var destinationOrganization = await ValidateAddDocumentAsync(request.DestinationOrganizationId, claims);
                    businessService.AddSubEvent(EventTypes.OrganizationDeleted, sub,
                        $"All documents and folders were moved to the organization {destinationOrganization.Name} ({destinationOrganization.Id})");
                    await deleteSubscriptionAndMoveContentAsync(request.OrganizationId, destinationOrganization.Id);
                    break;

                default:
                    // Any other DeleteAction stops the deletion after IsDeleted was set in memory
                    // but before any save.
                    throw new NotSupportedException($"Unsupported delete action: {request.DeleteAction}");
            }
        }

        #region Delete documents

        /// <summary>
        /// Marks the documents and templates of the organization as deleted, removes its folders and accesses
        /// and notifies the deleted documents through webhooks
        /// </summary>
        private async Task deleteSubscriptionWithContentAsync(Guid subId, Guid agentId)
        {
            // One timestamp is shared by the document update and the inserted events, so both
            // record the same deletion time.
            var deletedAtUtc = timeService.GetUtcNow();

            // The bulk statements below run against the database at once. The explicit transaction
            // makes them and the final SaveChangesAsync commit or roll back as one.
            var transaction = await dbContext.Database.BeginTransactionAsync();

            List<Guid> documentsIds;

            try
            {
                // The ids are read before the documents are updated, ordered by Id and capped at
                // 100. This list is what goes to webhook processing after the commit.
                documentsIds = await dbContext.Documents.Where(d => d.SubscriptionId == subId)
                    .OrderBy(d => d.Id)
                    .Take(100)
                    .Select(d => d.Id)
                    .ToListAsync();

                // Document-user links are deleted outright by joining through
                // Document.SubscriptionId, while the documents themselves are only flagged as
                // deleted below.
                await dbContext.DocumentUsers
                    .Where(du => du.Document.SubscriptionId == subId)
                    .ExecuteDeleteAsync();

                // FolderId is cleared in the same update, so no document still points at the
                // folder rows deleted a few steps later.
                await documentRepository.BatchUpdateAsync(
                d => d.SubscriptionId == subId,
                setters => setters
                    .SetProperty(d => d.UpdateDateUtc, deletedAtUtc)
                    .SetProperty(d => d.IsDeleted, true)
                    .SetProperty(d => d.FolderId, (Guid?)null)
                );

                // Events are inserted in bulk rather than one by one; the repository receives the
                // organization, the agent, the shared timestamp and a message naming the
                // organization id.
                await eventRepository.InsertDocumentDeletedEventsAsync(
                    subId,
                    agentId,
                    deletedAtUtc,
                    $"Document deleted with the organization {subId}"
                );

                // Templates are soft-deleted, disabled and detached from folders for the same
                // reason as documents; this step takes a fresh GetUtcNow rather than deletedAtUtc.
                await dbContext.Templates
                    .Where(t => t.SubscriptionId == subId)
                    .ExecuteUpdateAsync(setters => setters
                        .SetProperty(t => t.UpdateDateUtc, timeService.GetUtcNow())
                        .SetProperty(t => t.IsDeleted, true)
                        .SetProperty(t => t.IsEnabled, false)
                        .SetProperty(t => t.FolderId, (Guid?)null)
                    );

                await dbContext.DocumentGenerations
                    .Where(dg => dg.SubscriptionId == subId)
                    .ExecuteDeleteAsync();

                // Folders are hard-deleted only after documents and templates no longer reference
                // them.
                await dbContext.Folders
                    .Where(d => d.SubscriptionId == subId)
                    .ExecuteDeleteAsync();

                await dbContext.SubscriptionAccess
                    .Where(sa => sa.SubscriptionId == subId)
                    .ExecuteDeleteAsync();

                // Flushes the tracked changes from DeleteAsync, namely IsDeleted, UpdateDate and
                // whatever AddSubEvent added to the context, inside the same transaction before it
                // commits.
                await dbContext.SaveChangesAsync();
                await transaction.CommitAsync();
            }
            finally
            {
                // Disposing a transaction that was not committed rolls it back, so an exception in
                // any step above undoes all of them.
                await transaction.DisposeAsync();
            }

            // Webhooks run only after a successful commit; an exception in the try block skips
            // them, so nothing is sent for a rolled-back deletion.
            var subscription = await subscriptionRepository.SelectByIdAsync(subId, true);
            
            await webhookService.ProcessDeletedDocumentWebhookAsync(documentsIds, DocumentsDeletedAction.MarkedAsDeleted, subscription);
        }

        /// <summary>
        /// Move documents from one sub to other sub
        /// </summary>
        /// <param name="subId">Origin</param>
        /// <param name="destinationSubId">Destination</param>
        /// <returns></returns>
        private async Task deleteSubscriptionAndMoveContentAsync(Guid subId, Guid destinationSubId)
        {
            // As in the cascade path, the transaction ties the immediate bulk statements and the
            // final SaveChangesAsync together.
            var transaction = await dbContext.Database.BeginTransactionAsync();

            try
            {
                // Pending document generations are deleted rather than moved.
                await dbContext.DocumentGenerations
                    .Where(dg => dg.SubscriptionId == subId)
                    .ExecuteDeleteAsync();

                // Only folder accesses with FolderRoleFlags equal to 0 are deleted; those with any
                // flag set stay attached to their folders, which move below.
                await dbContext.FolderAccesses
                    .Where(fa => fa.Folder.SubscriptionId == subId && fa.FolderRoleFlags == 0)
                    .ExecuteDeleteAsync();

                // Document users who take part in the document flow are kept, so moved documents
                // keep their participants; other document-user links are removed.
                await dbContext.DocumentUsers
                    .Where(du => du.Document.SubscriptionId == subId && !du.UserHasFlowAction)
                    .ExecuteDeleteAsync();

                // Documents keep their FolderId, and their folders move to the destination in the
                // next step, so the folder structure stays consistent.
                await documentRepository.BatchUpdateAsync(
                    d => d.SubscriptionId == subId,
                    setters => setters
                        .SetProperty(b => b.UpdateDateUtc, timeService.GetUtcNow())
                        .SetProperty(b => b.SubscriptionId, destinationSubId)
                );

                await dbContext.Folders
                    .Where(d => d.SubscriptionId == subId)
                    .ExecuteUpdateAsync(setters => setters
                    .SetProperty(b => b.UpdateDateUtc, timeService.GetUtcNow())
                    .SetProperty(b => b.SubscriptionId, destinationSubId)
                );

                // Access rows of the deleted organization are removed; members of the origin gain
                // no access to the destination through this method.
                await dbContext.SubscriptionAccess
                    .Where(sa => sa.SubscriptionId == subId)
                    .ExecuteDeleteAsync();

                await dbContext.SaveChangesAsync();
                await transaction.CommitAsync();
            }
            finally
            {
                await transaction.DisposeAsync();
            }

            // Enqueued only after the commit, so the job recomputes destination accesses against
            // the moved data. JobCancellationToken.Null is the Hangfire placeholder for the token
            // supplied when the job runs.
            jobScheduler.Enqueue<IUpdateUsersAccessJob>(j => j.RunUpdateSubscriptionAccesses(destinationSubId, JobCancellationToken.Null));
        }

        #endregion

        #region Validations

        public async Task<Subscription> ValidateAddDocumentAsync(Guid? subscriptionId, ClaimsPrincipal claims)
        {
            // The organization is resolved first, so an absent id can still be inferred from the
            // current agent.
            var subscription = await GetOrInferOrganizationAsync(subscriptionId);

            try
            {
                // ForbiddenException becomes the specific InsufficientRightsToAddDocument API
                // error; other exceptions pass through unchanged.
                await authService.RequirePermissionAsync(claims, subscription, Permissions.AddDocument);
            }
            catch (ForbiddenException)
            {
                throw exception.Api(ErrorCodes.InsufficientRightsToAddDocument);
            }

            // When access control is not open, documents can only be created in subscriptions
            // without an OwnerId.
            if (!accessControlConfig.IsOpen)
            {
                if (subscription.OwnerId.HasValue)
                {
                    throw exception.Api(ErrorCodes.CannotCreateDocumentOutsideOfCompany);
                }
            }

            return subscription;
        }

        public async Task<Subscription> ValidateAddFolderAsync(Guid? subscriptionId, Guid? parentFolderId, ClaimsPrincipal claims)
        {
            // Resolves or infers the organization, then applies the same checks as the overload
            // that takes a Subscription.
            var subscription = await GetOrInferOrganizationAsync(subscriptionId);

            await ValidateAddFolderAsync(subscription, parentFolderId, claims);

            return subscription;
        }

        public async Task ValidateAddFolderAsync(Subscription subscription, Guid? parentFolderId, ClaimsPrincipal claims)
        {
            // A missing parentFolderId means a top-level folder. The parent is loaded before the
            // permission check because a subfolder permission on it can stand in for the
            // organization-level one.
            var parentFolder = parentFolderId.HasValue
                ? await folderRepository.SelectByIdAsync(parentFolderId.Value, true)
                : null;

            // Organization-wide AddFolder is enough on its own. Otherwise the caller needs
            // AddSubfolder on an existing parent, so a top-level folder without AddFolder is
            // rejected.
            if (!roleAuthorizationService.HasPermission(claims, Permissions.AddFolder, subscription))
            {
                if (parentFolder == null || !roleAuthorizationService.HasPermission(claims, Permissions.AddSubfolder, parentFolder))
                {
                    throw exception.Api(ErrorCodes.ParentFolderAccessIsRestricted);
                }
            }

            // The same closed-access rule as for documents: no folder creation in a subscription
            // with an OwnerId.
            if (!accessControlConfig.IsOpen)
            {
                if (subscription.OwnerId.HasValue)
                {
                    throw exception.Api(ErrorCodes.CannotCreateDocumentOutsideOfCompany);
                }
            }

            // Even with permission, the parent must belong to the same organization, so a folder
            // cannot be nested under another organization's tree.
            if (parentFolder != null && parentFolder.SubscriptionId != subscription.Id)
            {
                throw exception.Api(ErrorCodes.FolderInAnotherSubscription);
            }
        }

        #endregion

        #region Get

        public async Task<Subscription> GetOrInferOrganizationAsync(Guid? subscriptionId)
        {
            // An explicit id takes priority, and whatever the repository returns for it is passed
            // back.
            if (subscriptionId != null)
            {
                return await subscriptionRepository.SelectByIdAsync(subscriptionId.Value);
            }

            // A user falls back to their personal subscription only when access control is open
            // and personal accounts are not blocked; otherwise a user reaches the error below.
            if (businessService.CurrentAgent is User user && accessControlConfig.IsOpen && !accessControlConfig.BlockPersonalAccounts)
            {
                return await userRepository.GetUserPersonalSubscriptionAsync(user.Id, true);
            }

            // An application bound to an organization uses it; an application with no
            // SubscriptionId cannot have one inferred.
            if (businessService.CurrentAgent is Application application && application.SubscriptionId != null)
            {
                return await subscriptionRepository.SelectByIdAsync(application.SubscriptionId.Value);
            }

            throw exception.Api(ErrorCodes.CannotInferOrganization);
        }

        public async Task<OrganizationSettingsModel> GetOrganizationSettingsAsync(Subscription sub)
        {
            // The five storage ids are looked up first. A section whose id is absent stays null
            // and is passed to the model as null.
            var printerFriendlySettingsStorageId = await settingService.GetValueAsync(Classes.Constants.Settings.PrinterFriendlySettingsJsonStorageId, null, sub.Id);
            var mailSettingsStorageId = await settingService.GetValueAsync(Classes.Constants.Settings.MailSettingsJsonStorageId, null, sub.Id);
            var reminderSettingsStorageId = await settingService.GetValueAsync(Classes.Constants.Settings.ReminderSettingsJsonStorageId, null, sub.Id);
            var signatureImageSettingsStorageId = await settingService.GetValueAsync(Classes.Constants.Settings.SignatureImageSettingsJsonStorageId, null, sub.Id);
            var validationStampSettingsStorageId = await settingService.GetValueAsync(Classes.Constants.Settings.ValidationStampSettingsJsonStorageId, null, sub.Id);

            PrinterFriendlySettingsJson printerFriendlySettings = null;
            MailSettingsJson mailSettings = null;
            ReminderSettingsJson reminderSettings = null;
            SignatureImageSettingsJson signatureImageSettings = null;
            ValidationStampSettingsJson validationStampSettings = null;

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

            // General and tags settings come from their own helpers; the entity flags and the
            // effective timestamper value complete the model.
            var organizationGeneralSettings = await GetOrganizationGeneralSettingsAsync(sub);
            var organizationTagsSettings = await GetOrganizationTagsSettingsAsync(sub);

            return mc.ToModel(sub.Id, printerFriendlySettings, mailSettings, reminderSettings, signatureImageSettings, checkTimestamperEnabled(sub), sub.ElectronicSignatureEnabled, sub.CustomAuthenticationEnabled, validationStampSettings, organizationGeneralSettings, organizationTagsSettings, sub.RequireFolderOnDocumentCreation, sub.SignerPositioningEnabled, sub.AutomaticSignaturePositioning, sub.DatavalidEnabled);
        }

        public Task<OrganizationGeneralSettingsJson> GetOrganizationGeneralSettingsAsync(Subscription sub)
        {
            return settingService.GetOrganizationGeneralSettingsAsync(sub.Id);
        }

        public async Task<OrganizationTagsSettingsJson> GetOrganizationTagsSettingsAsync(Subscription sub)
        {
            var tagsSettingsStorageId = await settingService.GetValueAsync(Classes.Constants.Settings.OrganizationTagsSettingsJsonStorageId, null, sub.Id);

            OrganizationTagsSettingsJson tagsSettings = null;

            // Returns null when the organization has no tags settings storage id.
            if (!string.IsNullOrEmpty(tagsSettingsStorageId))
            {
                tagsSettings = await jsonService.GetOrganizationTagsSettingsAsync(tagsSettingsStorageId);
            }

            return tagsSettings;
        }

        #endregion

        #region Electronic Signature

        /// <summary>
        /// Verifies whether electronic signature is enabled in the subscription
        /// </summary>
        /// <param name="subscription">Subscription</param>
        /// <returns>Returns true if electronic signature is enabled in the subscription</returns>
        public bool CheckElectronicSignatureEnabled(Subscription subscription)
        {
            // With the instance feature off the result is false whatever the subscription says,
            // and a null subscription gets the instance value. The last line is reached only when
            // the config is enabled, so a null override resolves to true.
            if (!electronicSignatureConfig.Enabled || subscription == null)
            {
                return electronicSignatureConfig.Enabled;
            }

            return subscription.ElectronicSignatureEnabled ?? electronicSignatureConfig.Enabled;
        }

        /// <summary>
        /// Informs if electronic signature is enabled in the subscription
        /// </summary>
        /// <param name="subscriptionId">Subscription id</param>
        /// <returns>Returns true if electronic signature is enabled in the subscription</returns>
        public async Task<bool> IsOrganizationElectronicSignatureEnabledAsync(Guid subscriptionId)
        {
            var subscription = await subscriptionRepository.SelectByIdAsync(subscriptionId);
            return CheckElectronicSignatureEnabled(subscription);
        }

        /// <summary>
        /// Update the electronic signature option of the subscription
        /// </summary>
        /// <param name="subscription">Subscription</param>
        /// <param name="electronicSignatureEnabled">Electronic signature option</param>
        /// <param name="customAuthenticationEnabled">Permission to use external authentication in sessions created for open collaboration</param>
        /// <param name="saveChanges">Indicates whether the function will execute the operations in the database</param>
        public async Task UpdateOrganizationElectronicSignatureSettingsAsync(Subscription subscription, bool? electronicSignatureEnabled, bool? customAuthenticationEnabled, bool saveChanges = true)
        {
            // Both values are overrides; null on ElectronicSignatureEnabled makes
            // CheckElectronicSignatureEnabled fall back to the instance value.
            subscription.ElectronicSignatureEnabled = electronicSignatureEnabled;
            subscription.CustomAuthenticationEnabled = customAuthenticationEnabled;
            if (saveChanges)
            {
                await dbContext.SaveChangesAsync();
            }
        }

        #endregion

        #region Datavalid authentication

        /// <summary>
        /// Verifies whether subscription can use datavalid authentication
        /// </summary>
        /// <param name="subscription">Subscription</param>
        /// <returns>Returns true if subscription can use datavalid authentication</returns>
        public bool CheckDatavalidEnabled(Subscription subscription)
        {
            // The instance switch overrides everything: when it is off, no subscription can use
            // datavalid.
            if (!electronicSignatureConfig.EnableDatavalidAuthentication)
            {
                return false;
            }

            // With the switch on, a null subscription or a null override allows datavalid; only an
            // explicit false turns it off.
            var setting = subscription?.DatavalidEnabled;

            return setting ?? true;
        }
        /// <summary>
        /// Informs if subscription can use datavalid authentication
        /// </summary>
        /// <param name="subscriptionId">Subscription id</param>
        /// <returns>Returns true if subscription can use datavalid authentication</returns>
        public async Task<bool> IsOrganizationDatavalidEnabledAsync(Guid subscriptionId)
        {
            var subscription = await subscriptionRepository.SelectByIdAsync(subscriptionId);
            return CheckDatavalidEnabled(subscription);
        }
        /// <summary>
        /// Sets datavalid authentication setting for this subscription
        /// </summary>
        /// <param name="subscription">Subscription</param>
        /// <param name="datavalidEnabled">Whether or not the subscription can use datavalid authentication</param>
        /// <param name="saveChanges">Indicates whether the function will execute the operations in the database</param>
        public async Task UpdateOrganizationDatavalidSettingsAsync(Subscription subscription, bool? datavalidEnabled, bool saveChanges = true)
        {
            subscription.DatavalidEnabled = datavalidEnabled;
            if (saveChanges)
            {
                await dbContext.SaveChangesAsync();
            }
        }

        #endregion

        #region Cloud signature session

        public bool CheckCloudSignatureSessionEnabled(Subscription subscription)
        {
            // Unlike electronic signature, a null subscription gives false here. Subscriptions
            // without an override use a separate default, OrganizationAllowsSessionsByDefault.
            if (!cloudSignatureSessionConfig.Enabled || subscription == null)
            {
                return false;
            }

            return subscription.CloudSignatureSessionEnabled ?? cloudSignatureSessionConfig.OrganizationAllowsSessionsByDefault;
        }

        public int GetCloudSignatureSessionDurationMinutes(Subscription subscription)
        {
            // The duration does not depend on the enabled flag: the subscription override comes
            // first, otherwise the effective default, which a null subscription also gets.
            return subscription?.CloudSignatureSessionDurationMinutes
                ?? cloudSignatureSessionConfig.EffectiveDefaultSessionExpirationMinutes;
        }

        public async Task UpdateOrganizationCloudSignatureSessionSettingsAsync(Subscription subscription, bool? enabled, int? durationMinutes, bool saveChanges = true)
        {
            // The accepted range is 1 to 10080 minutes inclusive, which is seven days. For
            // example, 0 or 10081 throws, 10080 is stored, and null clears the override so the
            // default applies.
            if (durationMinutes != null
                && (durationMinutes < 1 || durationMinutes > 10080))
            {
                throw exception.Api(ErrorCodes.InvalidCloudSignatureSessionDuration);
            }

            // Validation happens before either property is assigned, so a rejected duration also
            // leaves the enabled flag unchanged.
            subscription.CloudSignatureSessionEnabled = enabled;
            subscription.CloudSignatureSessionDurationMinutes = durationMinutes;

            if (saveChanges)
            {
                await dbContext.SaveChangesAsync();
            }
        }

        #endregion

        #region Update Settings

        private async Task updateOrganizationPrinterFriendlySettingsAsync(Guid subId, OrganizationVersionSettingsData request)
        {
            // When the printer-friendly download or its customization is switched off, nothing is
            // written and the request section is not read.
            if (documentDownloadConfig.EnablePrinterFriendlyDownload && printerFriendlyConfig.AllowCustomization)
            {
                var printerFriendlySettingsStorageId = await settingService.GetValueAsync(Classes.Constants.Settings.PrinterFriendlySettingsJsonStorageId, null, subId);
                var existsPrinterFriendlySettings = !string.IsNullOrEmpty(printerFriendlySettingsStorageId);

                // The new object is built entirely from the request; bottom placement is the
                // negation of right placement, so exactly one of them is set.
                var printerFriendlySettings = new PrinterFriendlySettingsJson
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
                    LogoMimeType = request.Logo?.ContentType
                };

                // The first save mints a GUID storage id; later saves overwrite the JSON under the
                // existing id.
                if (!existsPrinterFriendlySettings)
                {
                    printerFriendlySettingsStorageId = Guid.NewGuid().ToString();
                }

                // The id is recorded before the JSON and logo are written. The same id also names
                // the logo blob in the PrinterFriendlyLogo folder.
                await settingService.SetSettingAsync(Classes.Constants.Settings.PrinterFriendlySettingsJsonStorageId, printerFriendlySettingsStorageId, null, subId);

                // A new upload is copied from Uploads into the logo folder under the settings id,
                // replacing any earlier logo stored under that id.
                if (request.Logo != null)
                {
                    printerFriendlySettings.HasLogo = true;
                    await blobStorage.CopyAsync(BlobStorageFolders.Uploads, request.Logo.Id, BlobStorageFolders.PrinterFriendlyLogo, printerFriendlySettingsStorageId);
                }
                else if (existsPrinterFriendlySettings)
                {
                    // With no new logo, the logo fields are carried over from the stored JSON, so
                    // saving other options keeps the current logo. With no stored settings and no
                    // upload, HasLogo keeps the new object's value.
                    var existingSettings = await jsonService.GetPrinterFriendlySettingsAsync(printerFriendlySettingsStorageId);

                    printerFriendlySettings.HasLogo = existingSettings.HasLogo;
                    printerFriendlySettings.LogoMimeType = existingSettings.LogoMimeType;
                    printerFriendlySettings.LogoName = existingSettings.LogoName;
                }

                // Writes the complete object, replacing the previous JSON rather than merging into
                // it.
                await jsonService.UpdateSettingsAsync(printerFriendlySettingsStorageId, printerFriendlySettings);
            }
        }

        private async Task updateOrganizationMailSettingsAsync(Guid subId, OrganizationMailSettingsData request)
        {
            var mailSettingsStorageId = await settingService.GetValueAsync(Classes.Constants.Settings.MailSettingsJsonStorageId, null, subId);
            var existsMailSettings = !string.IsNullOrEmpty(mailSettingsStorageId);

            // Empty support address, subject prefix and extra content are stored as null rather
            // than as empty strings.
            var mailSettings = new MailSettingsJson
            {
                ThemeColor = request.ThemeColor,
                ButtonBackgroundColor = request.ButtonBackgroundColor,
                ButtonTextColor = request.ButtonTextColor,
                LogoName = request.Logo?.Name,
                LogoMimeType = request.Logo?.ContentType,
                SupportEmailAddress = string.IsNullOrEmpty(request.SupportEmailAddress) ? null : request.SupportEmailAddress,
                ThemeLinkColor = request.ThemeLinkColor,
                EmailSubjectPrefix = string.IsNullOrEmpty(request.EmailSubjectPrefix) ? null : request.EmailSubjectPrefix,
                EmailExtraContent = string.IsNullOrEmpty(request.EmailExtraContent) ? null : request.EmailExtraContent
            };

            if (!existsMailSettings)
            {
                mailSettingsStorageId = Guid.NewGuid().ToString();
            }

            await settingService.SetSettingAsync(Classes.Constants.Settings.MailSettingsJsonStorageId, mailSettingsStorageId, null, subId);

            if (request.Logo != null)
            {
                // The logo blob name is the upload id plus the original file extension. For
                // example, upload id "u1" named "brand.png" is stored in Assets as "logo-u1.png",
                // so unlike the printer-friendly logo the name changes with each upload.
                var ext = Path.GetExtension(request.Logo.Name);

                mailSettings.LogoStorageId = $"logo-{request.Logo.Id}{ext}";

                await blobStorage.CopyAsync(BlobStorageFolders.Uploads, request.Logo.Id, BlobStorageFolders.Assets, mailSettings.LogoStorageId);

            }
            else if (existsMailSettings)
            {
                // With no new logo, the stored logo name, type and blob name are kept, so the
                // current logo survives other mail changes.
                var existingSettings = await jsonService.GetMailSettingsAsync(mailSettingsStorageId);

                mailSettings.LogoMimeType = existingSettings.LogoMimeType;
                mailSettings.LogoName = existingSettings.LogoName;
                mailSettings.LogoStorageId = existingSettings.LogoStorageId;
            }

            await jsonService.UpdateSettingsAsync(mailSettingsStorageId, mailSettings);
        }

        private async Task updateOrganizationReminderSettingsAsync(Guid subId, OrganizationReminderSettingsModel request)
        {
            var reminderSettingsStorageId = await settingService.GetValueAsync(Classes.Constants.Settings.ReminderSettingsJsonStorageId, null, subId);
            var existsReminderSettings = !string.IsNullOrEmpty(reminderSettingsStorageId);

            // Only the period is stored, and the whole reminder JSON is replaced on each call.
            var reminderSettings = new ReminderSettingsJson
            {
                PeriodInDays = request.PeriodInDays
            };

            if (!existsReminderSettings)
            {
                reminderSettingsStorageId = Guid.NewGuid().ToString();
            }

            await settingService.SetSettingAsync(Classes.Constants.Settings.ReminderSettingsJsonStorageId, reminderSettingsStorageId, null, subId);

            await jsonService.UpdateSettingsAsync(reminderSettingsStorageId, reminderSettings);
        }

        private async Task updateOrganizationGeneralSettingsAsync(Subscription sub, OrganizationGeneralSettingsModel request)
        {
            var generalSettingsStorageId = await settingService.GetValueAsync(Classes.Constants.Settings.OrganizationGeneralSettingsJsonStorageId, null, sub.Id);
            var existsGeneralSettings = !string.IsNullOrEmpty(generalSettingsStorageId);

            // The stored settings are read only to compare old and new values for audit events; a
            // missing blob counts as every value being null.
            var generalSettings = existsGeneralSettings ? await jsonService.GetOrganizationGeneralSettingsAsync(generalSettingsStorageId) : null;

            // Each of these three settings gets its own OrganizationUpdated event when it changes,
            // with null shown as "inherited". For example, a first save with ShowSignerIdentifier
            // true logs previous inherited and new True. Other general fields are replaced without
            // an event.
            if (generalSettings?.ShowSignerIdentifier != request.ShowSignerIdentifier)
            {
                businessService.AddSubEvent(EventTypes.OrganizationUpdated, sub,
                    $"previous show signer identifier: {formatOverride(generalSettings?.ShowSignerIdentifier)}" +
                    $"|new show signer identifier: {formatOverride(request.ShowSignerIdentifier)}"
                    );
            }

            if (generalSettings?.CentralizedLinkRequiresDigitalSignature != request.CentralizedLinkRequiresDigitalSignature)
            {
                businessService.AddSubEvent(EventTypes.OrganizationUpdated, sub,
                    $"previous centralized link requires digital signature: {formatOverride(generalSettings?.CentralizedLinkRequiresDigitalSignature)}" +
                    $"|new centralized link requires digital signature: {formatOverride(request.CentralizedLinkRequiresDigitalSignature)}"
                    );
            }

            if (generalSettings?.CentralizedLinkAllowsRefusal != request.CentralizedLinkAllowsRefusal)
            {
                businessService.AddSubEvent(EventTypes.OrganizationUpdated, sub,
                    $"previous centralized link allows refusal: {formatOverride(generalSettings?.CentralizedLinkAllowsRefusal)}" +
                    $"|new centralized link allows refusal: {formatOverride(request.CentralizedLinkAllowsRefusal)}"
                    );
            }

            // The new object replaces the old JSON, so any field the request leaves null is stored
            // as null.
            var newGeneralSettings = new OrganizationGeneralSettingsJson
            {
                HideDownloadOptionForPendingDocuments = request.HideDownloadOptionForPendingDocuments,
                ShowSignerIdentifier = request.ShowSignerIdentifier,
                CentralizedLinkRequiresDigitalSignature = request.CentralizedLinkRequiresDigitalSignature,
                CentralizedLinkAllowsRefusal = request.CentralizedLinkAllowsRefusal,
                ParticipantTitles = request?.ParticipantTitles
            };

            if (!existsGeneralSettings)
            {
                generalSettingsStorageId = Guid.NewGuid().ToString();
            }

            await settingService.SetSettingAsync(Classes.Constants.Settings.OrganizationGeneralSettingsJsonStorageId, generalSettingsStorageId, null, sub.Id);

            await jsonService.UpdateSettingsAsync(generalSettingsStorageId, newGeneralSettings);
        }

        private async Task updateOrganizationTagsSettingsAsync(Guid subId, OrganizationTagsSettingsModel request)
        {
            // Labels are trimmed before validation and storage. Null entries stay null so the
            // validation below reports them, and a null TagLabels list stays null.
            var tagLabels = request?.TagLabels?.Select(t => t?.Trim()).ToList();

            // Validation runs before any storage id is read or written, so an invalid list changes
            // nothing in this section.
            validationUpdateOrganizationTagsSettings(tagLabels, request?.RequireRegisteredTagLabels ?? false);

            var tagsSettingsStorageId = await settingService.GetValueAsync(Classes.Constants.Settings.OrganizationTagsSettingsJsonStorageId, null, subId);
            var existsTagsSettings = !string.IsNullOrEmpty(tagsSettingsStorageId);

            // A null request stores an empty configuration with both requirement flags false.
            var tagsSettings = new OrganizationTagsSettingsJson
            {
                TagLabels = tagLabels,
                RequireTagOnDocumentCreation = request?.RequireTagOnDocumentCreation ?? false,
                RequireRegisteredTagLabels = request?.RequireRegisteredTagLabels ?? false
            };

            if (!existsTagsSettings)
            {
                tagsSettingsStorageId = Guid.NewGuid().ToString();
            }

            await settingService.SetSettingAsync(Classes.Constants.Settings.OrganizationTagsSettingsJsonStorageId, tagsSettingsStorageId, null, subId);

            await jsonService.UpdateSettingsAsync(tagsSettingsStorageId, tagsSettings);
        }

        private void validationUpdateOrganizationTagsSettings(List<string> tagLabels, bool requireRegisteredTagLabels)
        {
            if (tagLabels != null)
            {
                // The blank check comes first, so null entries never reach the Length call below.
                if (tagLabels.Any(string.IsNullOrWhiteSpace))
                {
                    throw exception.Api(ErrorCodes.EmptyTagLabel);
                }

                // The 150-character limit applies after trimming; a 151-character label is
                // rejected.
                if (tagLabels.Any(t => t.Length > 150))
                {
                    throw exception.Api(ErrorCodes.TagLabelTooLong);
                }

                // Duplicates are found ignoring case after trimming; for example, "Urgent" and "
                // urgent " collide.
                if (tagLabels.Distinct(StringComparer.OrdinalIgnoreCase).Count() != tagLabels.Count)
                {
                    throw exception.Api(ErrorCodes.DuplicatedTagLabels);
                }
            }

            if (requireRegisteredTagLabels)
            {
                // Requiring registered labels needs at least one label, so a null or empty list
                // fails here even though it passed the checks above.
                if (tagLabels == null || tagLabels.Count == 0)
                {
                    throw exception.Api(ErrorCodes.RegisteredTagLabelsRequired);
                }
            }
        }

        private async Task updateOrganizationSignatureImageSettingsAsync(Guid subId, OrganizationSignatureImageSettingsData request)
        {
            // Nothing is stored while visual representation is disabled at instance level.
            if (visualRepresentationConfig.Enabled)
            {
                var signatureImageSettingsStorageId = await settingService.GetValueAsync(Classes.Constants.Settings.SignatureImageSettingsJsonStorageId, null, subId);
                var existsSignatureImageSettings = !string.IsNullOrEmpty(signatureImageSettingsStorageId);

                // StorageId is the upload id itself, because the image is copied under that same
                // name into SignatureImages below.
                var signatureImageSettings = new SignatureImageSettingsJson
                {
                    VisualRepresentationEnabled = request.VisualRepresentationEnabled,
                    AlignTextOnMiddle = request.AlignTextOnMiddle,
                    AllowSignerCustomization = request.AllowSignerCustomization,
                    ImageName = request.Image?.Name,
                    MimeType = request.Image?.ContentType,
                    StorageId = request.Image?.Id
                };

                if (!existsSignatureImageSettings)
                {
                    signatureImageSettingsStorageId = Guid.NewGuid().ToString();
                }

                await settingService.SetSettingAsync(Classes.Constants.Settings.SignatureImageSettingsJsonStorageId, signatureImageSettingsStorageId, null, subId);

                if (request.Image != null)
                {
                    await blobStorage.CopyAsync(BlobStorageFolders.Uploads, request.Image.Id, BlobStorageFolders.SignatureImages, request.Image.Id);

                }
                else if (existsSignatureImageSettings)
                {
                    // With no new image, the stored name, type and storage id are kept, while the
                    // alignment and customization flags still come from the request.
                    var existingSettings = await jsonService.GetSignatureImageSettingsAsync(signatureImageSettingsStorageId);

                    signatureImageSettings.MimeType = existingSettings.MimeType;
                    signatureImageSettings.ImageName = existingSettings.ImageName;
                    signatureImageSettings.StorageId = existingSettings.StorageId;
                }

                await jsonService.UpdateSettingsAsync(signatureImageSettingsStorageId, signatureImageSettings);
            }
        }

        private async Task updateOrganizationValidationStampSettingsAsync(Guid subId, OrganizationVersionSettingsData request)
        {
            // Written only while the validation stamp and its customization are both enabled.
            if (validationStampConfig.Enabled && validationStampConfig.AllowCustomization)
            {
                var validationStampSettingsStorageId = await settingService.GetValueAsync(Classes.Constants.Settings.ValidationStampSettingsJsonStorageId, null, subId);
                var existsValidationStampSettings = !string.IsNullOrEmpty(validationStampSettingsStorageId);

                // Reads the same OrganizationVersionSettingsData shape as the printer-friendly
                // settings and maps its Summary fields to the stamp's own names; bottom is again
                // the negation of right.
                var validationStampSettings = new ValidationStampSettingsJson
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
                    LogoMimeType = request.Logo?.ContentType
                };

                if (!existsValidationStampSettings)
                {
                    validationStampSettingsStorageId = Guid.NewGuid().ToString();
                }

                await settingService.SetSettingAsync(Classes.Constants.Settings.ValidationStampSettingsJsonStorageId, validationStampSettingsStorageId, null, subId);

                if (request.Logo != null)
                {
                    validationStampSettings.HasLogo = true;
                    // The logo is stored under the stamp settings id in ValidationStampLogo, the
                    // key that GetValidationStampLogoAsync and DeleteJsonSettingAsync use.
                    await blobStorage.CopyAsync(BlobStorageFolders.Uploads, request.Logo.Id, BlobStorageFolders.ValidationStampLogo, validationStampSettingsStorageId);


                }
                else if (existsValidationStampSettings)
                {
                    // With no new logo, HasLogo, type and name are carried over from the stored
                    // stamp settings.
                    var existingSettings = await jsonService.GetValidationStampSettingsAsync(validationStampSettingsStorageId);

                    validationStampSettings.HasLogo = existingSettings.HasLogo;
                    validationStampSettings.LogoMimeType = existingSettings.LogoMimeType;
                    validationStampSettings.LogoName = existingSettings.LogoName;
                }

                await jsonService.UpdateSettingsAsync(validationStampSettingsStorageId, validationStampSettings);
            }
        }

        public async Task UpdateOrganizationSettingsAsync(Subscription sub, UpdateOrganizationSettingsRequest request)
        {
            // All request validation runs before the first write.
            ValidateUpdateOrganizationSettingsRequest(request);

            await updateOrganizationPrinterFriendlySettingsAsync(sub.Id, request.PrinterFriendly);
            await updateOrganizationMailSettingsAsync(sub.Id, request.Mail);
            await updateOrganizationReminderSettingsAsync(sub.Id, request.Reminder);
            await updateOrganizationSignatureImageSettingsAsync(sub.Id, request.SignatureImage);

            // The timestamper is updated only when the request names a value that differs from the
            // current effective one. A null Enabled never reaches the update, so this path cannot
            // reset the override to inherited.
            if (request.Timestamper != null && IsExplicitTimestamperChange(sub, request.Timestamper.Enabled))
            {
                // saveChanges is false for each entity-level updater here, so the SaveChangesAsync
                // at the end persists their property changes and events together.
                await UpdateOrganizationTimestamperSettingsAsync(sub, request.Timestamper.Enabled, false);
            }

            if (request.ElectronicSignature != null)
            {
                await UpdateOrganizationElectronicSignatureSettingsAsync(sub, request.ElectronicSignature.Enabled, request.ElectronicSignature.CustomAuthenticationEnabled, false);
            }

            if (request.CloudSignatureSession != null)
            {
                await UpdateOrganizationCloudSignatureSessionSettingsAsync(sub, request.CloudSignatureSession.Enabled, request.CloudSignatureSession.DurationMinutes, false);
            }

            if (request.Datavalid != null)
            {
                await UpdateOrganizationDatavalidSettingsAsync(sub, request.Datavalid.Enabled, false);
            }

            await updateOrganizationValidationStampSettingsAsync(sub.Id, request.ValidationStamp);
            await updateOrganizationGeneralSettingsAsync(sub, request.General);
            await updateOrganizationTagsSettingsAsync(sub.Id, request.Tags);

            // The folder requirement is applied on every call. A missing RequireFolder section
            // stores null, which CheckRequireFolderOnDocumentCreation resolves to the instance
            // default.
            await UpdateOrganizationRequireFolderSettingsAsync(sub, request.RequireFolder?.Enabled, false);
            if (request.SignerPositioning != null)
            {
                await UpdateOrganizationSignerPositioningSettingsAsync(sub, request.SignerPositioning.Enabled, request.SignerPositioning.AutomaticPositioning, false);
            }

            // Writes the tracked subscription properties and events from the updaters above.
            await dbContext.SaveChangesAsync();
        }

        public void ValidateUpdateOrganizationSettingsRequest(UpdateOrganizationSettingsRequest request)
        {
            // Uploaded images are checked by content type. The error key is a dotted path built
            // with nameof, for example "Mail.Logo.ContentType".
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

            // The support address is validated only when it is present.
            if (!string.IsNullOrEmpty(request?.Mail?.SupportEmailAddress) && !Api.Attributes.Validations.IsValidEmail(request.Mail.SupportEmailAddress))
            {
                businessService.AddModelError(nameof(request.Mail.SupportEmailAddress), $"The email is invalid");
            }

            // Collected model errors are acted on here, before the bounds and color checks, which
            // throw API errors directly.
            businessService.EnsureValidModel();

            // These calls dereference request.PrinterFriendly and request.ValidationStamp, and the
            // color checks read request.Mail, so all three sections must be present once this
            // point is reached.
            validateSummaryAndLogoBounds(request.PrinterFriendly, nameof(ErrorModelResource.PrinterFriendlyType));
            validateSummaryAndLogoBounds(request.ValidationStamp, nameof(ErrorModelResource.ValidationStampType));

            // Colors are 3 or 6 hex digits without a leading '#'. For example, "fff" and "1A2B3C"
            // match, while "#fff" and "abcd" do not.
            var htmlValue = @"^([\dA-Fa-f]{3}){1,2}$";

            // One bad color fails the whole request with a single InvalidColor error;
            // Regex.IsMatch throws on null input, so each color must be set.
            if (!Regex.IsMatch(request.Mail.ButtonBackgroundColor, htmlValue) ||
                !Regex.IsMatch(request.Mail.ButtonTextColor, htmlValue) ||
                !Regex.IsMatch(request.Mail.ThemeColor, htmlValue) ||
                !Regex.IsMatch(request.Mail.ThemeLinkColor, htmlValue))
            {
                throw exception.Api(ErrorCodes.InvalidColor);
            }
        }

        private void validateSummaryAndLogoBounds(OrganizationVersionSettingsData data, string translateKey)
        {
            // Each error carries the localized name of the section under TranslatedModel.
            var errorTranslate = new { TranslatedModel = errorLocalizer[translateKey] };

            // The limits swap with placement. On the right, margin plus height must stay within 21
            // and leading plus trailing within 29.7; at the bottom it is the reverse. For example,
            // right placement with margin 3 and height 19 gives 22 > 21 and throws.
            if (data.ShowSummaryRight)
            {
                if (data.SummaryMarginToPageCentimeters + data.SummaryHeightCentimeters > 21d)
                    throw exception.Api(ErrorCodes.InvalidSummaryCoordinates, errorTranslate);

                if (data.SummaryLeadingCentimeters + data.SummaryTrailingCentimeters > 29.7)
                    throw exception.Api(ErrorCodes.InvalidSummaryCoordinates, errorTranslate);
            }
            else
            {
                if (data.SummaryMarginToPageCentimeters + data.SummaryHeightCentimeters > 29.7)
                    throw exception.Api(ErrorCodes.InvalidSummaryCoordinates, errorTranslate);

                if (data.SummaryLeadingCentimeters + data.SummaryTrailingCentimeters > 21d)
                    throw exception.Api(ErrorCodes.InvalidSummaryCoordinates, errorTranslate);
            }

            // Logo limits do not depend on placement: height plus bottom margin up to 29.7, and
            // width plus right margin up to 21. For example, width 15 with margin 6 is exactly 21
            // and passes.
            if (data.LogoHeightCentimeters + data.LogoMarginBottomCentimeters > 29.7)
                throw exception.Api(ErrorCodes.InvalidLogoCoordinates, errorTranslate);

            if (data.LogoWidthCentimeters + data.LogoMarginRightCentimeters > 21d)
                throw exception.Api(ErrorCodes.InvalidLogoCoordinates, errorTranslate);
        }

        public async Task DeleteJsonSettingAsync(Subscription sub, SettingKey<string> settingKey)
        {
            var jsonSettingStorageId = await settingService.GetValueAsync(settingKey, null, sub.Id);

            // Nothing happens when the setting has no storage id.
            if (!string.IsNullOrEmpty(jsonSettingStorageId))
            {
                // The setting is cleared and saved before the blobs go, so a failed blob deletion
                // leaves an unused blob rather than a setting pointing at a missing one.
                await settingService.SetSettingAsync(settingKey, null, null, sub.Id);
                await dbContext.SaveChangesAsync();

                // The JSON blob is removed from the Settings folder under the same storage id.
                await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.Settings, jsonSettingStorageId);

                // Printer-friendly and validation stamp logos are keyed by the settings storage
                // id, so they are removed along with it.
                if (settingKey == Classes.Constants.Settings.PrinterFriendlySettingsJsonStorageId)
                {
                    await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.PrinterFriendlyLogo, jsonSettingStorageId);
                }

                if (settingKey == Classes.Constants.Settings.ValidationStampSettingsJsonStorageId)
                {
                    await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.ValidationStampLogo, jsonSettingStorageId);
                }
            }
        }

        public async Task<(byte[] content, string mimetype)> GetPrinterFriendlyLogoAsync(Guid subscriptionId)
        {
            // The stored logo is used only while customization is enabled and the stored settings
            // report HasLogo.
            if (documentDownloadConfig.EnablePrinterFriendlyDownload && printerFriendlyConfig.AllowCustomization)
            {
                var printerFriendlySettingsStorageId = await settingService.GetValueAsync(Classes.Constants.Settings.PrinterFriendlySettingsJsonStorageId, null, subscriptionId);

                if (!string.IsNullOrEmpty(printerFriendlySettingsStorageId))
                {
                    var printerFriendlySettings = await jsonService.GetPrinterFriendlySettingsAsync(printerFriendlySettingsStorageId);

                    if (printerFriendlySettings.HasLogo)
                    {
                        var logoBytes = await blobStorage.GetAsync(BlobStorageFolders.PrinterFriendlyLogo, printerFriendlySettingsStorageId);
                        return (logoBytes, printerFriendlySettings.LogoMimeType);
                    }
                }
            }

            // In every other case, with the feature off, no settings or no logo, the built-in
            // stamp-logo.png asset is returned.
            return await customizableAssetLoader.GetRequiredAssetAsync("stamp-logo.png");
        }

        public async Task<(byte[] content, string mimetype)> GetValidationStampLogoAsync(Guid subscriptionId)
        {
            // Same rule as the printer-friendly logo, gated by the validation stamp switches.
            if (validationStampConfig.Enabled && validationStampConfig.AllowCustomization)
            {
                var validationStampSettingsStorageId = await settingService.GetValueAsync(Classes.Constants.Settings.ValidationStampSettingsJsonStorageId, null, subscriptionId);

                if (!string.IsNullOrEmpty(validationStampSettingsStorageId))
                {
                    var validationStampSettings = await jsonService.GetValidationStampSettingsAsync(validationStampSettingsStorageId);
                    if (validationStampSettings.HasLogo)
                    {
                        var logoBytes = await blobStorage.GetAsync(BlobStorageFolders.ValidationStampLogo, validationStampSettingsStorageId);
                        return (logoBytes, validationStampSettings.LogoMimeType);
                    }
                }
            }

            // The fallback for the validation stamp is its own built-in asset.
            return await customizableAssetLoader.GetRequiredAssetAsync("val-stamp-logo.png");
        }

        #endregion

        #region Signature image

        /// <summary>
        /// Get the signature image from blob storage
        /// </summary>
        /// <returns>Returns the file content and mime type</returns>
        public async Task<(byte[] content, string mimetype)> GetSignatureImageAsync(Guid? subscriptionId)
        {
            // The customization flag is discarded because serving the image bytes does not need
            // it.
            var (signatureImage, _) = await GetOrganizationSignatureImageAsync(subscriptionId);

            // No stored image becomes an explicit API error. This also covers a null id and visual
            // representation switched off, since no settings are read then.
            if (signatureImage == null)
                throw exception.Api(ErrorCodes.SubscriptionDoesNotHaveSignatureImage);

            var imageBytes = await blobStorage.GetAsync(BlobStorageFolders.SignatureImages, signatureImage.ImageStorageId);

            return (imageBytes, signatureImage.MimeType);
        }

        /// <summary>
        /// Gets the signature image settings of organization
        /// </summary>
        public async Task<(SignatureImage signatureImage, bool allowCustomization)> GetOrganizationSignatureImageAsync(Guid? subscriptionId)
        {
            var signatureImageSettings = await GetSignatureImageSettingsAsync(subscriptionId);

            // A settings blob without StorageId counts as no image, and the customization flag is
            // then reported as false too.
            if (string.IsNullOrEmpty(signatureImageSettings?.StorageId))
            {
                return (null, false);
            }

            // Organization images are built with ShowSignerInformation fixed to true.
            var signatureImage = new SignatureImage
            {
                Name = signatureImageSettings.ImageName,
                ImageStorageId = signatureImageSettings.StorageId,
                MimeType = signatureImageSettings.MimeType,
                AlignTextOnMiddle = signatureImageSettings.AlignTextOnMiddle,
                ShowSignerInformation = true
            };

            return (signatureImage, signatureImageSettings.AllowSignerCustomization);
        }

        /// <summary>
        /// Get the json and settings contained in the signature image
        /// </summary>
        /// <returns>Returns the signature image settings</returns>
        public async Task<SignatureImageSettingsJson> GetSignatureImageSettingsAsync(Guid? subscriptionId)
        {
            // A null subscription or disabled visual representation returns null without touching
            // storage.
            if (visualRepresentationConfig.Enabled && subscriptionId != null)
            {
                var signatureImageSettingsStorageId = await settingService.GetValueAsync(Classes.Constants.Settings.SignatureImageSettingsJsonStorageId, null, subscriptionId);

                if (!string.IsNullOrEmpty(signatureImageSettingsStorageId))
                {
                    var signatureImageSettings = await jsonService.GetSignatureImageSettingsAsync(signatureImageSettingsStorageId);


                    return signatureImageSettings;
                }
            }

            return null;
        }

        /// <summary>
        /// Verifies if the signature image represents the signer
        /// </summary>
        /// <returns>Returns the signature image settings</returns>
        public async Task<bool> GetVisualRepresentationEnabledAsync(Guid? subscriptionId)
        {
            var signatureImageSettings = await GetSignatureImageSettingsAsync(subscriptionId);

            // An explicit value in the stored settings wins; otherwise the instance switch
            // decides. While the switch is off no settings are read, so the result is false.
            if (signatureImageSettings != null && signatureImageSettings.VisualRepresentationEnabled != null)
            {
                return (bool)signatureImageSettings.VisualRepresentationEnabled;
            }

            return visualRepresentationConfig.Enabled;
        }

        #endregion

        public async Task UpdateOrganizationTimestamperSettingsAsync(Subscription subscription, bool? timestamperEnabled, bool saveChanges = true)
        {
            // With the instance timestamper off the call changes nothing, not even the stored
            // override.
            if (timestamperConfig.Enabled)
            {
                // Compared against the raw override, not the effective value, so going from
                // inherited (null) to an explicit value logs an event even when the effective
                // state stays the same.
                if (subscription.TimestamperEnabled != timestamperEnabled)
                {
                    businessService.AddSubEvent(EventTypes.OrganizationUpdated, subscription,
                        "previous timestamper enabled: " + formatTimestamperOverride(subscription.TimestamperEnabled) +
                        "|new timestamper enabled: " + formatTimestamperOverride(timestamperEnabled));
                }

                // Null is stored as given and means the organization inherits the configured
                // default again.
                subscription.TimestamperEnabled = timestamperEnabled;

                if (saveChanges)
                {
                    await dbContext.SaveChangesAsync();
                }
            }
        }

        private static string formatTimestamperOverride(bool? value)
            => value?.ToString() ?? "inherited";

        private bool checkTimestamperEnabled(Subscription subscription)
        {
            if (!timestamperConfig.Enabled)
            {
                return false;
            }

            // No subscription or no override falls back to the organization default from
            // configuration.
            if (subscription is null || subscription.TimestamperEnabled is null)
            {
                return timestamperConfig.Organization.EnabledByDefault;
            }

            return (bool)subscription.TimestamperEnabled;
        }

        public bool IsExplicitTimestamperChange(Subscription subscription, bool? requestedEnabled)
        {
            // Example: default enabled and no override, so the effective value is true. A request
            // of true is not a change, false is a change, and null is never a change.
            return requestedEnabled != null && requestedEnabled != checkTimestamperEnabled(subscription);
        }

        public bool CheckTimestamperEnabled(Subscription subscription, bool? documentTimestampEnabled)
        {
            // A document value overrides the organization only while the instance timestamper is
            // on. Otherwise the organization rule applies, and it then returns false.
            if (timestamperConfig.Enabled && documentTimestampEnabled != null)
            {
                return (bool)documentTimestampEnabled;
            }

            return checkTimestamperEnabled(subscription);
        }

        public bool IsTimestamperInstanceEnabled() => timestamperConfig.Enabled;

        /// <summary>
        /// Used for audit text: null prints as "inherited", other values via ToString, such as True
        /// or an enum member name.
        /// </summary>
        private static string formatOverride(object value) => value?.ToString() ?? "inherited";

        public bool CheckSignerPositioningEnabled(Subscription subscription, bool? documentSignerPositioningEnabled)
        {
            // Resolved document first, then subscription, then instance config. For example, a
            // null document value with a subscription value of false gives false whatever the
            // config says.
            return documentSignerPositioningEnabled ?? subscription?.SignerPositioningEnabled ?? visualRepresentationConfig.SignerPositioningEnabled;
        }

        /// <summary>
        /// Reads only the document: a null value counts as enabled, without consulting the
        /// subscription or configuration.
        /// </summary>
        public bool IsSignerPositioningEnabled(Document doc) => doc.SignerPositioningEnabled ?? true;

        public Api.AutomaticSignaturePositioningModes ResolveAutomaticSignaturePositioning(Subscription subscription, AutomaticSignaturePositioningModes? documentAutomaticSignaturePositioning)
        {
            return documentAutomaticSignaturePositioning ?? subscription?.AutomaticSignaturePositioning ?? visualRepresentationConfig.AutomaticSignaturePositioning;
        }

        public Api.AutomaticSignaturePositioningModes CheckAutomaticSignaturePositioning(Subscription subscription, AutomaticSignaturePositioningModes? documentAutomaticSignaturePositioning)
        {
            // The instance switch forces Disabled over any document or organization value.
            if (visualRepresentationConfig.DisableAutomaticSignaturePositioning)
            {
                return AutomaticSignaturePositioningModes.Disabled;
            }

            return ResolveAutomaticSignaturePositioning(subscription, documentAutomaticSignaturePositioning);
        }

        public async Task<Api.AutomaticSignaturePositioningModes> GetAutomaticSignaturePositioningAsync(Document doc)
        {
            // When the switch is on or the document has its own mode, the subscription does not
            // affect the result, so it is not loaded.
            if (visualRepresentationConfig.DisableAutomaticSignaturePositioning || doc.AutomaticSignaturePositioning != null)
            {
                return CheckAutomaticSignaturePositioning(null, doc.AutomaticSignaturePositioning);
            }

            // Uses the loaded navigation when present and queries by SubscriptionId only
            // otherwise.
            var sub = doc.Subscription ?? await subscriptionRepository.SelectByIdAsync(doc.SubscriptionId);
            return CheckAutomaticSignaturePositioning(sub, null);
        }

        public async Task<Api.AutomaticSignaturePositioningModes> GetAutomaticSignaturePositioningAsync(Guid? subscriptionId, AutomaticSignaturePositioningModes? documentAutomaticSignaturePositioning)
        {
            // Same shortcut as the document overload; a null subscription id also skips the lookup
            // and resolves against configuration.
            if (visualRepresentationConfig.DisableAutomaticSignaturePositioning || documentAutomaticSignaturePositioning != null || subscriptionId == null)
            {
                return CheckAutomaticSignaturePositioning(null, documentAutomaticSignaturePositioning);
            }

            var sub = await subscriptionRepository.SelectByIdAsync(subscriptionId.Value);
            return CheckAutomaticSignaturePositioning(sub, null);
        }

        public void ValidateSignerPositioningSettings(Subscription subscription, bool? signerPositioningEnabled, AutomaticSignaturePositioningModes? automaticSignaturePositioning)
        {
            // Enum.IsDefined catches numeric values with no named member, such as a mode cast from
            // 99.
            if (automaticSignaturePositioning is not null
                && !Enum.IsDefined(typeof(AutomaticSignaturePositioningModes), automaticSignaturePositioning.Value))
            {
                throw new ModelValidationException(new Dictionary<string, List<string>>
                {
                    ["AutomaticSignaturePositioning"] = new List<string>
                    {
                        $"The automatic signature positioning '{automaticSignaturePositioning.Value}' is not valid"
                    }
                });
            }

            // The combination of signer positioning off and automatic positioning Disabled is
            // rejected. Both values go through the usual fallbacks, so a null argument takes the
            // subscription or instance value.
            if (!CheckSignerPositioningEnabled(subscription, signerPositioningEnabled)
                && CheckAutomaticSignaturePositioning(subscription, automaticSignaturePositioning) == AutomaticSignaturePositioningModes.Disabled)
            {
                throw exception.Api(ErrorCodes.CannotDisableAutomaticSignaturePositioningWithSignerPositioningDisabled);
            }
        }

        public async Task UpdateOrganizationSignerPositioningSettingsAsync(Subscription subscription, bool? enabled, AutomaticSignaturePositioningModes? automaticPositioning, bool saveChanges = true)
        {
            // Validates with a null subscription, so null arguments resolve against instance
            // configuration only, not against the values stored on this subscription. For example,
            // enabled false with automaticPositioning null fails when the configured automatic
            // mode is Disabled.
            ValidateSignerPositioningSettings(null, enabled, automaticPositioning);

            // As with the timestamper, the raw overrides are compared, so a change between null
            // and an explicit value is logged even if the effective result is unchanged.
            if (subscription.SignerPositioningEnabled != enabled)
            {
                businessService.AddSubEvent(EventTypes.OrganizationUpdated, subscription,
                    "previous signer positioning enabled: " + formatOverride(subscription.SignerPositioningEnabled) +
                    "|new signer positioning enabled: " + formatOverride(enabled));
            }

            if (subscription.AutomaticSignaturePositioning != automaticPositioning)
            {
                businessService.AddSubEvent(EventTypes.OrganizationUpdated, subscription,
                    "previous automatic signature positioning: " + formatOverride(subscription.AutomaticSignaturePositioning) +
                    "|new automatic signature positioning: " + formatOverride(automaticPositioning));
            }

            // Nulls are stored as given and mean inheriting from the next level.
            subscription.SignerPositioningEnabled = enabled;
            subscription.AutomaticSignaturePositioning = automaticPositioning;

            if (saveChanges)
            {
                await dbContext.SaveChangesAsync();
            }
        }

        public async Task UpdateOrganizationRequireFolderSettingsAsync(Subscription subscription, bool? enabled, bool saveChanges = true)
        {
            // Null clears the override, so CheckRequireFolderOnDocumentCreation uses the instance
            // setting.
            subscription.RequireFolderOnDocumentCreation = enabled;

            if (saveChanges)
            {
                await dbContext.SaveChangesAsync();
            }
        }

        public bool CheckRequireFolderOnDocumentCreation(Subscription subscription)
        {
            // The subscription override comes first; a null subscription or a null override uses
            // the instance setting.
            return subscription?.RequireFolderOnDocumentCreation ?? appGeneralConfig.RequireFolderSelectionWhenCreatingDocuments;
        }

        public bool CheckHideDownloadOptionForPendingDocuments(OrganizationGeneralSettingsJson organizationGeneralSettings)
        {
            // Takes general settings the caller already loaded; null settings or a null field fall
            // back to the instance value.
            return organizationGeneralSettings?.HideDownloadOptionForPendingDocuments ?? appGeneralConfig.HideDownloadOptionForPendingDocuments;
        }
        
        public async Task<bool> HasPaymentDebtAsync(Subscription subscription)
        {
            // Reports no debt whenever billing or the deletion block is switched off, so
            // DeleteAsync goes ahead.
            if (!billingConfig.Enabled || !billingConfig.BlockSubscriptionDeletionIfHasPaymentDebt)
                return false;

            var currentDate = timeService.GetDateNow();
            var billingPlanActive = await billingService.GetSubscriptionActiveBillingPlanAsync(subscription);
            // The current invoice is the first one whose Month and Year match today's date from
            // timeService.
            var currentInvoice = subscription.Invoices?.FirstOrDefault(i =>
                                i.Month == currentDate.Month &&
                                i.Year == currentDate.Year);
            
            // An Open invoice from any month counts as debt; a null Invoices collection counts as
            // none.
            var hasOpenInvoice = subscription.Invoices?.Exists(s => s.Status == InvoiceStatus.Open) ?? false;

            // Prepaid plans are in debt when the current invoice is paid below its value, for
            // example value 100 with 60 paid. With no current invoice the lifted comparison gives
            // false.
            var hasAmountPaidLessThanInvoiceValue = billingPlanActive.IsPrepaid &&
                            currentInvoice?.TotalPaid < currentInvoice?.Value;

            // Plans that are not prepaid count any current invoice with a positive value as debt,
            // whatever has been paid toward it; a value of 0 or no current invoice does not count.
            var hasUnpaidInvoice = !billingPlanActive.IsPrepaid &&
                                              currentInvoice?.Value > 0;

            return hasOpenInvoice || hasAmountPaidLessThanInvoiceValue || hasUnpaidInvoice;
        }
    }
}
