/*
 * Adds site-specific behaviour to the engine's business service. It lists subscriptions filtered
 * by the caller's View permission, packs a certificate's signed agreement into a zip, and checks a
 * CA or a subscription's domains before issuance. It also approves certificates, reads and pages
 * CRLs, and resolves and names entities by their EntityTypes value. The private addEvent overloads
 * map each entity to its EntityTypes value and owning subscription specifier before calling the
 * base AddEvent. getEntityEventsAsync reads those events back by the same type code and entity id.
 */
using Grant.Id.Client;
using Melsano.Abstractions;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Authorization;
using Melsano.Amplia.Api.Certificates;
using Melsano.Amplia.Api.Subscriptions;
using Melsano.Amplia.Api.Users;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.CertificateFormatting;
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Amplia.Site.ParentIntegration;
using Melsano.Amplia.Site.Services;
using Melsano.Amplia.Site.Services.Documents;
using Melsano.Commons.BlobStorage;
using Melsano.Pki.Stores;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.ChildIntegration;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RT.Comb;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

using SubscriptionDataRes = Melsano.Amplia.Api.Subscriptions.SubscriptionData;
using SubscriptionModelRes = Melsano.Amplia.Api.Subscriptions.SubscriptionModel;

using UserDataRes = Melsano.Amplia.Api.Users.UserData;
using UserModelRes = Melsano.Amplia.Api.Users.UserModel;

using AuthorizationDataRes = Melsano.Amplia.Api.Authorization.AuthorizationData;
using RootAuthorizationDataRes = Melsano.Amplia.Api.Authorization.RootAuthorizationData;
using SubscriptionAccessModelRes = Melsano.Amplia.Api.Authorization.SubscriptionAccessModel;
using SubscriptionAccessDetailedModelRes = Melsano.Amplia.Api.Authorization.SubscriptionAccessDetailedModel;

using EventEntity = Melsano.Spa.Engine.Entities.Event<Melsano.Amplia.Site.Entities.Subscription, Melsano.Amplia.Site.Entities.Agent, Melsano.Amplia.Site.Entities.SubscriptionAccess, Melsano.Amplia.Api.EventTypes, Melsano.Amplia.Api.EntityTypes, Melsano.Amplia.Api.Roles, Melsano.Amplia.Api.RootRoles>;

using Melsano.Pki;
using System.IO.Compression;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Cryptography.KeyDerivation;
using Melsano.Pki.Cades;
using Melsano.DataAnnotations;
using Microsoft.Extensions.Primitives;
using Microsoft.Extensions.DependencyInjection;
using Crl = Melsano.Amplia.Site.Entities.Crl;
using ICertificateStore = Melsano.Amplia.Site.Services.ICertificateStore;

namespace Melsano.Amplia.Site.Business;

public partial class BusinessService : EngineBusinessService<EntitiesRepository, AppDbContext, RoleAuthorizationService, SubscriptionMapper, SubscriptionCache, MailFormatter, ModelConverter, ParentIntegrationHelper, Subscription, Agent, User, Amplia.Site.Entities.Application, SubscriptionAccess, Amplia.Site.Entities.ApplicationKey, SubscriptionDataRes, SubscriptionModelRes, UserDataRes, UserModelRes, AuthorizationDataRes, RootAuthorizationDataRes, SubscriptionAccessModelRes, SubscriptionAccessDetailedModelRes, EventTypes, EntityTypes, ErrorCodes, Roles, RootRoles, Permissions, BlobStorageFolders>
{
    /// <summary>
    /// Passes the collaborators the engine base needs to its constructor and keeps the site-only
    /// ones, such as key, CA, store and formatter services, in this class's fields for the
    /// site-specific methods.
    /// </summary>
    public BusinessService(
        Amplia.Site.Entities.EntitiesRepository entitiesRepository,
        Amplia.Site.Services.KeyService keyService,
        ILogger<BusinessService> logger,
        IApiKeyHasher apiKeyHasher,
        IOptions<OidcConfig> oidcConfig,
        IOptions<EmailConfig> emailConfigAccessor,
        SubscriptionCache subscriptionCache,
        MailFormatter mailFormatter,
        IMailSender mailSender,
        IOptions<GeneralConfig> generalConfig,
        ParentIntegrationHelper parentIntegrationHelper,
        ModelConverter modelConverter,
        Amplia.Site.Services.BlobStorage blobStorage,
        RoleAuthorizationService roleAuthorizationService,
        IChildMapperProvider<SubscriptionModelRes, SubscriptionAccessModelRes, UserModelRes, Roles, RootRoles> childRoleMapperProvider,
        IGrantIdUserService grantIdUserService,
        IStringLocalizerHelper stringLocalizerHelper,
        Amplia.Site.Services.ICAServiceFactory caServiceFactory,
        IOptions<AmpliaConfig> ampliaConfig,
        IOptionsMonitor<CACertificateTemplateOptions> caCertTemplateOptionsMonitor,
        IKeyStoreProvider keyStoreProvider,
        ICertificateFormatterProvider certificateFormatterProvider,
        ICertificateStore certificateStore,
        ICACertificateStore caCertificateStore,
        IKeyCsrStore keyCsrStore,
        Amplia.Site.Services.ISmsFormatter smsFormatter,
        IStringLocalizer<BusinessService> stringLocalizer,
        DocumentGeneratorProvider documentGeneratorProvider,
        ExtensionProvider extensionProvider,
        ICombProvider combProvider,
        WebhookService webhookService,
        ITimeProvider timeProvider,
        IJobScheduler jobScheduler,
        NotificationService notificationService,
        IHttpContextAccessor httpContextAccessor
    ) : base(
        entitiesRepository, logger, apiKeyHasher, oidcConfig, emailConfigAccessor, subscriptionCache, mailFormatter, mailSender, generalConfig, parentIntegrationHelper, modelConverter, blobStorage, roleAuthorizationService, childRoleMapperProvider, grantIdUserService, stringLocalizerHelper, httpContextAccessor)
    {
        this.keyService = keyService;
        this.caServiceFactory = caServiceFactory;
        this.ampliaConfig = ampliaConfig;
        this.caCertTemplateOptionsMonitor = caCertTemplateOptionsMonitor;
        this.keyStoreProvider = keyStoreProvider;
        this.certificateFormatterProvider = certificateFormatterProvider;
        this.certificateStore = certificateStore;
        this.caCertificateStore = caCertificateStore;
        this.keyCsrStore = keyCsrStore;
        this.smsFormatter = smsFormatter;
        this.stringLocalizer = stringLocalizer;
        this.documentGeneratorProvider = documentGeneratorProvider;
        this.extensionProvider = extensionProvider;
        this.combProvider = combProvider;
        this.webhookService = webhookService;
        this.timeProvider = timeProvider;
        this.jobScheduler = jobScheduler;
        this.notificationService = notificationService;
        // The accessor is kept here even though the base also receives it, because
        // GetSubscriptionsAsync reads the current user through this private field.
        this.httpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// GetSubscriptionsAsync reads HttpContext through this field with the null-forgiving operator,
    /// so it relies on being called during an HTTP request.
    /// </summary>
    private readonly IHttpContextAccessor httpContextAccessor;

    /// <summary>
    /// GET api/subscriptions asks View on the request's subscription, which a subscription's member administrators hold
    /// there (its invites): each caller gets the subscriptions it holds View on, all of them only with View on every one
    /// (the root Owner).
    /// </summary>
    public override async Task<List<Subscription>> GetSubscriptionsAsync()
        => (await base.GetSubscriptionsAsync()).Where(s => RoleAuthorizationService.HasPermission(httpContextAccessor.HttpContext!.User, Permissions.View, s)).ToList();

    /// <summary>
    /// Writes a zip into outStream with two entries: the stored signed agreement and a generated
    /// signature text file.
    /// </summary>
    public async Task GenerateSignedAgreementPackageAsync(Stream outStream, Site.Entities.Certificate certificate)
    {
        // Only certificates marked as having a signed agreement can be packaged; any other gets an
        // ApiException before any blob is opened or any zip bytes are written.
        if (!certificate.HasSignedAgreement)
            throw new ApiException(ErrorCodes.CertificateDoesNotHaveSignedAgreement, $"The certificate of {certificate.Alias} ({certificate.Id}) does not have a signed agreement");

        // The agreement blob is looked up by certificate id in the signed-agreements folder.
        // leaveOpen keeps the caller's stream usable after the archive is disposed, and the zip in
        // outStream is complete only once this using block ends.
        using (var agreementStream = await BlobStorage.OpenReadAsync(BlobStorageFolders.AgreementsSigned, certificate.Id))
        using (var zip = new ZipArchive(outStream, ZipArchiveMode.Create, leaveOpen: true))
        {
            // The entry name is the localized base name followed by the extension the provider
            // derives from the stored content type, so a base name "Agreement" and an extension
            // ".pdf" give "Agreement.pdf".
            var agreementEntry = zip.CreateEntry($"{stringLocalizer["AgreementFileName"]}{extensionProvider.GetExtension(certificate.AgreementContentType)}");
            using (var agreementEntryStream = agreementEntry.Open())
                await agreementStream.CopyToAsync(agreementEntryStream);

            // The signature entry always gets a ".txt" extension, whatever the agreement's content
            // type.
            var signatureEntry = zip.CreateEntry($"{stringLocalizer["SignatureFileName"]}.txt");

            // The default document generator writes the signature description for this certificate
            // straight into the open zip entry.
            using (var agreementEntryStream = signatureEntry.Open())
                await documentGeneratorProvider.GetDefaultDocumentGenerator().GenerateAgreementSignatureFileAsync(agreementEntryStream, certificate);
        }
    }

    /// <summary>
    /// Returns silently for an active CA and throws an ApiException naming the CA's id and name
    /// otherwise.
    /// </summary>
    private void checkCAIsActive(Amplia.Site.Entities.CA ca)
    {
        if (!ca.IsActive)
            throw new ApiException(
                ErrorCodes.CannotIssueCertificateWithInactiveCA,
                $"Cannot issue certificate with CA {ca.Id} ({ca.Name}) because it is not active"
            );
    }

    /// <summary>
    /// A non-empty subscription list wins; a null or empty one falls back to the configured
    /// defaults. If those are empty too, this throws InvalidOperationException rather than an
    /// ApiException.
    /// </summary>
    private List<string> getAccessDomains(Subscription subscription)
    {
        if (subscription.AccessDomains?.Any() == true)
            return subscription.AccessDomains;

        var defaultDomains = ampliaConfig.Value.GetAccessDomains();
        if (defaultDomains.Any())
            return defaultDomains;

        throw new InvalidOperationException($"Cannot issue certificate because the subscription {subscription.Id} has no access domains and no default access domains are configured");
    }

    /// <summary>
    /// Same precedence as getAccessDomains, but it never throws: with no subscription list it
    /// returns whatever the configuration gives, even an empty list.
    /// </summary>
    private List<string> getOcspDomains(Subscription subscription)
    {
        if (subscription.OcspDomains?.Any() == true)
            return subscription.OcspDomains;

        return ampliaConfig.Value.GetOcspDomains();
    }

    /// <summary>
    /// Approves a certificate pending approval
    /// </summary>
    public async Task ApproveCertificateAsync(Site.Entities.Certificate certificate)
    {
        // The revocation check runs first, so anything ensureNotRevoked rejects fails before the
        // pending-approval test is reached.
        ensureNotRevoked(certificate);

        if (!certificate.IsPendingApproval)
            throw new ApiException(ErrorCodes.CannotApproveCertificateNotPendingApproval, $"Cannot approve a certificate that is not pending approval");

        // Clearing the flag is the whole approval; the change is only persisted by the
        // SaveChangesAsync call below.
        certificate.IsPendingApproval = false;

        // The event is queued before saving, and it reads cert.CA.Key, so that navigation chain
        // must be loaded on the certificate.
        addEvent(Amplia.Api.EventTypes.CertificateApproved, certificate);
        await EntitiesRepository.SaveChangesAsync();
    }

    /// <summary>
    /// Get a CRL by id
    /// </summary>
    public async Task<Crl> GetCrlAsync(int id)
    {
        // A missing CRL becomes an ApiException with CrlNotFound, so callers never get null back.
        var crl = await EntitiesRepository.GetCrlAsync(id);
        if (crl is null)
            throw new ApiException(ErrorCodes.CrlNotFound, $"Crl not found: {id}");
        return crl;
    }

    /// <summary>
    /// Returns one page of the CA's CRLs plus the total number of matches.
    /// </summary>
    public async Task<PaginatedSearchResponse<Crl>> GetCrlsFromCAAsync(CA ca, PaginatedSearchParams searchParams)
    {
        // Includes each CRL's CA and that CA's key so they come back loaded with the results.
        var query = EntitiesRepository.Crls
            .Include(c => c.CA).ThenInclude(c => c.Key)
            .Where(c => c.CAId == ca.Id);
        // With no request subscription, every CRL of the CA is returned. With one,
        // EnsureNormalSubscriptionSpecified runs first, and only CRLs whose CA key belongs to that
        // normal subscription are kept.
        if (RequestSubscription != null)
        {
            EnsureNormalSubscriptionSpecified();
            query = query.Where(c => c.CA.Key.SubscriptionId == RequestSubscription.Value.NormalSubscriptionId);
        }
        // Ordering by id before Skip and Take keeps page boundaries consistent between requests.
        query = query.OrderBy(a => a.Id, searchParams.Order);

        // The count runs on the filtered query before paging, so it is the total: 45 matches with
        // Offset 40 and Limit 20 give a list of 5 and a count of 45.
        int count = await query.CountAsync();
        var list = await query.Skip(searchParams.Offset).Take(searchParams.Limit).ToListAsync();
        return new PaginatedSearchResponse<Crl>(list, count);
    }

    /// <summary>
    /// Only Name and Alias are copied from the request data.
    /// </summary>
    protected override void FillSubscriptionFromData(Subscription sub, SubscriptionDataRes data)
    {
        sub.Name = data.Name;
        sub.Alias = data.Alias;
    }

    /// <summary>
    /// New subscriptions get their values through the same FillSubscriptionFromData, so create and
    /// update set the same fields.
    /// </summary>
    protected override Subscription CreateInstanceFromSubscriptionData(SubscriptionDataRes data)
    {
        var sub = new Subscription();
        FillSubscriptionFromData(sub, data);
        return sub;
    }

    /// <summary>
    /// Builds one line per change, joined with "; ", and returns "" for null or empty input. A Name
    /// change from "A" to null becomes: Name changed from "A" to (null).
    /// </summary>
    private string encodeChanges(IEnumerable<EntityChange> changes)
    {
        if (changes == null || !changes.Any())
            return "";

        return string.Join("; ", changes.Select(c => string.Format("{0} changed from {1} to {2}",
            c.PropertyName,
            c.OldValue == null ? "(null)" : "\"" + c.OldValue + "\"",
            c.NewValue == null ? "(null)" : "\"" + c.NewValue + "\"")));
    }

    /// <summary>
    /// Each addEvent overload picks the EntityTypes value and the subscription specifier for its
    /// entity; an order uses its own specifier.
    /// </summary>
    private void addEvent(EventTypes type, Site.Entities.Order order, string details = null)
    {
        AddEvent(type, EntityTypes.Order, order.Id, order.SubscriptionSpecifier, details);
    }

    /// <summary>
    /// A certificate's subscription is taken from its CA's key, so cert.CA and CA.Key must be
    /// loaded. isCA records it as a CACertificate instead of a Certificate.
    /// </summary>
    private void addEvent(EventTypes type, Site.Entities.Certificate cert, bool isCA = false, string details = null)
    {
        AddEvent(type, isCA ? EntityTypes.CACertificate : EntityTypes.Certificate, cert.Id, cert.CA.Key.SubscriptionSpecifier, details);
    }

    private void addEvent(EventTypes type, Site.Entities.SigningKey key, string details = null)
    {
        AddEvent(type, EntityTypes.Key, key.Id, key.SubscriptionSpecifier, details);
    }

    /// <summary>
    /// A CA has no specifier of its own here; it uses its key's, so ca.Key must be loaded.
    /// </summary>
    private void addEvent(EventTypes type, Site.Entities.CA ca, string details = null)
    {
        AddEvent(type, EntityTypes.CA, ca.Id, ca.Key.SubscriptionSpecifier, details);
    }

    /// <summary>
    /// IsPK chooses PKTemplate over Template, the same split that GetEntityAsync and GetName treat
    /// together.
    /// </summary>
    private void addEvent(EventTypes type, Site.Entities.Template template, string details = null)
    {
        AddEvent(type, template.IsPK ? EntityTypes.PKTemplate : EntityTypes.Template, template.Id, template.SubscriptionSpecifier, details);
    }

    /// <summary>
    /// Maps an entity type to the matching repository lookup. Certificate and CACertificate share
    /// one lookup, as do Template and PKTemplate. Types not listed here go to the base
    /// implementation.
    /// </summary>
    public override async Task<object> GetEntityAsync(EntityTypes type, Guid id)
    {
        switch (type)
        {
            case EntityTypes.CA:
                return await EntitiesRepository.GetCAAsync(id);
            case EntityTypes.Certificate:
            case EntityTypes.CACertificate:
                return await EntitiesRepository.GetCertificateAsync(id);
            case EntityTypes.Order:
                return await EntitiesRepository.GetOrderAsync(id, true);
            case EntityTypes.Key:
                return await EntitiesRepository.GetKeyAsync(id, true);
            case EntityTypes.Template:
            case EntityTypes.PKTemplate:
                return await EntitiesRepository.GetTemplateAsync(id);
            case EntityTypes.OtpClient:
                return await EntitiesRepository.GetOtpClientAsync(id, true);
            case EntityTypes.KeyStorePartition:
                return await EntitiesRepository.GetKeyStorePartitionAsync(id, true, false);
            default:
                return await base.GetEntityAsync(type, id);
        }
    }

    /// <summary>
    /// Each case casts entity to the class for its type, so a mismatched pair throws
    /// InvalidCastException. Types not listed here go to the base implementation.
    /// </summary>
    public override string GetName(EntityTypes type, object entity)
    {
        switch (type)
        {
            case EntityTypes.Subscription:
                var sub = (Subscription)entity;
                // A subscription without an owner shows its Alias, or its Name when the Alias is
                // null or empty. An owned one shows the owner's name with a localized suffix, such
                // as "Owner Name (Personal)".
                if (sub.Owner is null)
                    return string.IsNullOrEmpty(sub.Alias) ? sub.Name : sub.Alias;
                return $"{sub.Owner.Name} ({stringLocalizer["Personal"]})";
            case EntityTypes.Order:
                return ((Site.Entities.Order)entity).Alias;
            case EntityTypes.Certificate:
            case EntityTypes.CACertificate:
                return ((Site.Entities.Certificate)entity).SubjectName;
            case EntityTypes.CA:
                return ((Site.Entities.CA)entity).Name;
            case EntityTypes.Key:
                return ((Site.Entities.SigningKey)entity).Name;
            case EntityTypes.Template:
            case EntityTypes.PKTemplate:
                return ((Site.Entities.Template)entity).Name;
            case EntityTypes.OtpClient:
                return ((Site.Entities.OtpClient)entity).Name;
            case EntityTypes.KeyStorePartition:
                var partition = (Site.Entities.KeyStorePartition)entity;
                // A partition is named "KeyStore:Name", for example "Main:Partition1".
                return partition.KeyStore + ":" + partition.Name;
            default:
                return base.GetName(type, entity);
        }
    }

    /// <summary>
    /// Each Get...EventsAsync method passes the EntityTypes value its entity's events were recorded
    /// under, plus the entity's id.
    /// </summary>
    public Task<List<EventEntity>> GetOrderEventsAsync(Site.Entities.Order order)
        => getEntityEventsAsync(EntityTypes.Order, order.Id);

    public Task<List<EventEntity>> GetCertificateEventsAsync(Site.Entities.Certificate cert)
        => getEntityEventsAsync(EntityTypes.Certificate, cert.Id);

    public Task<List<EventEntity>> GetKeyEventsAsync(Site.Entities.SigningKey key)
        => getEntityEventsAsync(EntityTypes.Key, key.Id);

    public Task<List<EventEntity>> GetCAEventsAsync(Site.Entities.CA ca)
        => getEntityEventsAsync(EntityTypes.CA, ca.Id);

    /// <summary>
    /// CA certificates are queried as CACertificate, matching addEvent calls made with isCA set to
    /// true.
    /// </summary>
    public Task<List<EventEntity>> GetCACertificateEventsAsync(Site.Entities.Certificate caCert)
        => getEntityEventsAsync(EntityTypes.CACertificate, caCert.Id);

    /// <summary>
    /// Chooses PKTemplate from Kind being PublicKey, while addEvent chooses it from IsPK.
    /// </summary>
    public Task<List<EventEntity>> GetTemplateEventsAsync(Site.Entities.Template template)
        => getEntityEventsAsync(template.Kind == CertificateKinds.PublicKey ? EntityTypes.PKTemplate : EntityTypes.Template, template.Id);

    /// <summary>
    /// Returns every event stored for one entity, with no ordering applied, so the list comes back
    /// in whatever order the database returns.
    /// </summary>
    private async Task<List<EventEntity>> getEntityEventsAsync(EntityTypes entityType, Guid id)
    {
        // Events store the entity type as an encoded code, so the enum is converted first and the
        // query compares against that stored value.
        var entityTypeCode = EnumEncoding.GetCode(entityType);
        return await EntitiesRepository.Events
            .Where(e => e.EntityTypeCode == entityTypeCode && e.EntityId == id)
            .ToListAsync();
    }
}
