/*
 * Provides the site's data access over an EF Core context by extending the engine's generic
 * repository with queries for key store partitions, OTP clients, signing keys, CAs, certificates,
 * CRLs, orders, templates and related records, several of which preload the navigations later code
 * reads. For entities with soft delete, the plain property hides rows whose DateDeletedUtc is set,
 * the "All" property keeps them, and a selector chooses between the two from an includeDeleted
 * flag. Lookup methods build on these queries, and their "Required" variants throw when the lookup
 * yields null. The AddEvent overloads derive an event's entity type and subscription from the
 * entity before handing the event to AddEntity.
 */
namespace Melsano.Amplia.Site.Entities;

using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Authorization;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using RT.Comb;


public class EntitiesRepository : EngineEntitiesRepository<
    AppDbContext,
    Subscription,
    Agent,
    User,
    Application,
    SubscriptionAccess,
    ApplicationKey,
    AuthorizationData,
    RootAuthorizationData,
    EventTypes,
    EntityTypes,
    Roles,
    RootRoles>
{

    /// <summary>
    /// Generator for the COMB GUIDs used as ids by CreateId and by the root partition that
    /// GetOrCreateRootPartitionAsync creates.
    /// </summary>
    private readonly ICombProvider combProvider;

    public EntitiesRepository(AppDbContext dbContext, IOptions<ParentConfig> parentConfig, ICombProvider combProvider) : base(dbContext, parentConfig)
    {
        this.combProvider = combProvider;
    }

    public IQueryable<DataMigration> DataMigrationsHistory => DbContext.DataMigrationsHistory;

    /// <summary>
    /// Overrides the base query so that every subscription read through this repository, including
    /// GetUserPersonalSubscriptionAsync, comes with its Owner loaded.
    /// </summary>
    public override IQueryable<Subscription> Subscriptions => DbContext.Subscriptions.Include(s => s.Owner);

    #region KeyStorePartition queries

    public IQueryable<KeyStorePartition> AllKeyStorePartitions => DbContext.KeyStorePartitions;

    /// <summary>
    /// A partition counts as deleted once DateDeletedUtc has a value; this query keeps only the
    /// live ones.
    /// </summary>
    public IQueryable<KeyStorePartition> KeyStorePartitions => AllKeyStorePartitions.Where(c => c.DateDeletedUtc == null);

    /// <summary>
    /// Picks the live or full partition set, then adds the Keys collection only on request. For
    /// example, includeDeleted false and includeKeys true returns live partitions with their keys
    /// filled in.
    /// </summary>
    private IQueryable<KeyStorePartition> getKeyStorePartitions(bool includeDeleted, bool includeKeys)
    {
        var q = includeDeleted ? AllKeyStorePartitions : KeyStorePartitions;
        if (includeKeys)
        {
            q = q.Include(p => p.Keys);
        }
        return q;
    }

    #endregion

    #region OtpClient queries

    /// <summary>
    /// Partition is loaded because AddEvent for an OtpClient reads
    /// otpClient.Partition.SubscriptionSpecifier.
    /// </summary>
    public IQueryable<OtpClient> AllOtpClients => DbContext.OtpClients.Include(c => c.Partition);

    public IQueryable<OtpClient> OtpClients => AllOtpClients.Where(c => c.DateDeletedUtc == null);

    private IQueryable<OtpClient> getOtpClients(bool includeDeleted) => includeDeleted ? AllOtpClients : OtpClients;

    public IQueryable<UsedOtp> UsedOtps => DbContext.UsedOtps;

    #endregion

    #region Key queries

    public IQueryable<SigningKey> AllKeys => DbContext.Keys.Include(k => k.Partition);

    /// <summary>
    /// Same soft-delete rule as the other sets, written with HasValue instead of a null comparison.
    /// </summary>
    public IQueryable<SigningKey> Keys => AllKeys.Where(k => !k.DateDeletedUtc.HasValue);

    public IQueryable<SigningKey> GetKeysQuery(bool includeDeleted) => includeDeleted ? AllKeys : Keys;

    #endregion

    #region CA queries

    public IQueryable<CertificateChainItem> CertificateChainItems => DbContext.CertificateChainItens.Include(cci => cci.CA);

    #endregion

    #region Order queries

    public IQueryable<Order> AllOrders => DbContext.Orders.Include(o => o.Template);

    public IQueryable<Order> Orders => AllOrders.Where(o => o.DateDeletedUtc == null);

    private IQueryable<Order> getOrders(bool includeDeleted) => includeDeleted ? AllOrders : Orders;

    #endregion

    #region CA queries

    /// <summary>
    /// Loads the CA's key and that key's partition, because AddEvent for a CA reads
    /// ca.Key.SubscriptionSpecifier.
    /// </summary>
    public IQueryable<CA> CAs => DbContext.CAs.Include(ca => ca.Key).ThenInclude(k => k.Partition);

    #endregion

    #region Certificate queries

    /// <summary>
    /// The CA, Key, Partition chain is what AddEvent for a certificate reads through
    /// cert.CA.Key.SubscriptionSpecifier.
    /// </summary>
    public IQueryable<Certificate> Certificates => DbContext.Certificates.Include(c => c.CA).ThenInclude(c => c.Key).ThenInclude(k => k.Partition);

    #endregion

    #region Crl queries
    

    public IQueryable<Crl> Crls => DbContext.Crls.Include(c => c.CA).ThenInclude(ca => ca.Key).ThenInclude(k => k.Partition);

    #endregion

    #region Template queries
    
    
    /// <summary>
    /// Lookups here can return PKTemplate instances, which GetRequiredPKTemplateAsync depends on
    /// when it casts the result.
    /// </summary>
    public IQueryable<Template> Templates => DbContext.Templates;

    #endregion

    #region PKTemplate queries
    
    
    public IQueryable<PKTemplate> PKTemplates => DbContext.PKTemplates;

    #endregion

    #region ManagedCertificate queries
    

    public IQueryable<ManagedCertificate> ManagedCertificates => DbContext.ManagedCertificates.Include(c => c.Key).ThenInclude(k => k.Partition);

    #endregion

    #region WebhookNotification queries
    

    public IQueryable<WebhookNotification> WebhookNotifications => DbContext.WebhookNotifications;

    #endregion

    #region CachedIdn queries
    

    public IQueryable<CachedIdn> CachedIdns => DbContext.CachedIdns;

    #endregion

    public Guid CreateId() => this.combProvider.Create();

    /// <summary>
    /// Runs the parameterless SaveChangesAsync inside a transaction and then rolls it back. Errors
    /// raised by the database surface to the caller, but nothing is committed. If the save throws,
    /// disposing the transaction ends it without a commit.
    /// </summary>
    public async Task SimulateSaveChangesAsync()
    {
        using var transaction = await DbContext.Database.BeginTransactionAsync();
        await SaveChangesAsync();
        await transaction.RollbackAsync();
    }

    /// <summary>
    /// Treats the CRL with the highest Id for this CA as the latest one, and returns null when the
    /// CA has none.
    /// </summary>
    public async Task<Crl> GetLastCrlAsync(CA ca) => await Crls.Where(c => c.CAId == ca.Id).OrderByDescending(c => c.Id).FirstOrDefaultAsync();

    /// <summary>
    /// With tracking false the order is read without change tracking (for reads that save nothing).
    /// </summary>
    public async Task<Order> GetOrderAsync(Guid id, bool includeDeleted = false, bool tracking = true)
        => await (tracking ? getOrders(includeDeleted) : getOrders(includeDeleted).AsNoTracking()).FirstOrDefaultAsync(o => o.Id == id);

    /// <summary>
    /// trackResult is passed on as GetOrderAsync's tracking flag; a missing order raises an
    /// exception that includes the id.
    /// </summary>
    public async Task<Order> GetRequiredOrderAsync(Guid id, bool includeDeleted = false, bool trackResult = true) => await GetOrderAsync(id, includeDeleted, trackResult) ?? throw new Exception($"No order was found with id {id}");

    /// <summary>
    /// Matches the secret by equality and returns the first matching order, or null.
    /// </summary>
    public async Task<Order> GetOrderBySecretAsync(string secret, bool includeDeleted = false) => await getOrders(includeDeleted).FirstOrDefaultAsync(o => o.Secret == secret);

    public async Task<Certificate> GetCertificateAsync(Guid id) => await Certificates.FirstOrDefaultAsync(c => c.Id == id);

    public async Task<Certificate> GetRequiredCertificateAsync(Guid id) => await GetCertificateAsync(id) ?? throw new Exception($"Certificate not found: {id}");

    /// <summary>
    /// Returns every certificate issued for the key, or an empty list when there are none.
    /// </summary>
    public Task<List<Certificate>> GetCertificatesOfKeyAsync(SigningKey key) =>
       Certificates.Where(c => c.KeyId == key.Id).ToListAsync();

    public async Task<CA> GetCAAsync(Guid id) => await CAs.FirstOrDefaultAsync(ca => ca.Id == id);

    /// <summary>
    /// Returns the first CA with this exact name, or null.
    /// </summary>
    public async Task<CA> GetCAByNameAsync(string name) => await CAs.FirstOrDefaultAsync(ca => ca.Name == name);

    public async Task<CA> GetRequiredCAAsync(Guid id) => await GetCAAsync(id) ?? throw new Exception($"CA not found: {id}");

    /// <summary>
    /// includeKeys controls whether the partition's Keys are loaded here; otherwise
    /// LoadKeyStorePartitionKeysAsync can fill them later.
    /// </summary>
    public Task<KeyStorePartition> GetKeyStorePartitionAsync(Guid id, bool includeDeleted = false, bool includeKeys = false) => getKeyStorePartitions(includeDeleted, includeKeys).FirstOrDefaultAsync(p => p.Id == id);

    public async Task<KeyStorePartition> GetRequiredKeyStorePartitionAsync(Guid id, bool includeDeleted = false, bool includeKeys = false) => await GetKeyStorePartitionAsync(id, includeDeleted, includeKeys) ?? throw new Exception($"Key store partition not found: {id}");

    public async Task LoadKeyStorePartitionKeysAsync(KeyStorePartition keyStorePartition)
    {
        await DbContext.Entry(keyStorePartition).Collection(ksp => ksp.Keys).LoadAsync();
    }

    public async Task LoadKeyStorePartitionOtpClientsAsync(KeyStorePartition keyStorePartition)
    {
        await DbContext.Entry(keyStorePartition).Collection(ksp => ksp.OtpClients).LoadAsync();
    }

    /// <summary>
    /// The root partition of a key store is the live partition whose Name is null. If there is
    /// none, a new one is created with a COMB id and passed to AddEntity, but it is not saved.
    /// Because the lookup queries the database, later calls find the new partition only after a
    /// save. A root that has been soft-deleted is ignored, so it is replaced.
    /// </summary>
    public async Task<KeyStorePartition> GetOrCreateRootPartitionAsync(string keyStore)
    {
        var rootPartition = await KeyStorePartitions.FirstOrDefaultAsync(p => p.KeyStore == keyStore && p.Name == null);
        if (rootPartition == null)
        {
            rootPartition = new KeyStorePartition()
            {
                Id = this.combProvider.Create(),
                KeyStore = keyStore
            };
            AddEntity(rootPartition);
        }

        return rootPartition;
    }

    public Task<OtpClient> GetOtpClientAsync(Guid id, bool includeDeleted = false) =>
       getOtpClients(includeDeleted).FirstOrDefaultAsync(c => c.Id == id);

    public async Task<OtpClient> GetRequiredOtpClientAsync(Guid id, bool includeDeleted = false) =>
        await GetOtpClientAsync(id, includeDeleted) ?? throw new Exception($"OTP client not found: {id}");

    /// <summary>
    /// True if any recorded use of this value exists for the client. The query has no time window,
    /// so "recently" depends on which UsedOtps rows remain.
    /// </summary>
    public async Task<bool> CheckOtpUsedRecentlyAsync(Guid otpClientId, string otpValue) =>
        await UsedOtps.AnyAsync(o => o.OtpClientId == otpClientId && o.Value == otpValue);

    public async Task<SigningKey> GetKeyAsync(Guid id, bool includeDeleted = false) => await GetKeysQuery(includeDeleted).FirstOrDefaultAsync(k => k.Id == id);

    /// <summary>
    /// Result maps id to key. Ids with no matching key are left out, and repeated ids yield one
    /// entry: with ids [a, b, a] where only a exists, the result is {a}.
    /// </summary>
    public async Task<Dictionary<Guid, SigningKey>> GetKeysAsync(List<Guid> ids, bool includeDeleted = false) =>
        await GetKeysQuery(includeDeleted)
            .Where(k => ids.Contains(k.Id))
            .ToDictionaryAsync(k => k.Id);

    public async Task<SigningKey> GetRequiredKeyAsync(Guid id, bool includeDeleted = false) => await GetKeyAsync(id, includeDeleted) ?? throw new Exception($"Key not found: {id}");

    /// <summary>
    /// Returns the first CA that uses this key, or null when the key backs no CA.
    /// </summary>
    public async Task<CA> GetCAAssociatedToKeyAsync(SigningKey key) =>
        await CAs.Where(c => c.KeyId == key.Id).FirstOrDefaultAsync();

    public async Task<Crl> GetCrlAsync(int id) => await Crls.FirstOrDefaultAsync(c => c.Id == id);

    public async Task<Template> GetTemplateAsync(Guid id) => await Templates.FirstOrDefaultAsync(t => t.Id == id);

    public async Task<Template> GetRequiredTemplateAsync(Guid id) => await GetTemplateAsync(id) ?? throw new Exception($"Template not found: {id}");

    /// <summary>
    /// Throws one exception when the id is unknown and a different one when the template exists but
    /// is not a PKTemplate.
    /// </summary>
    public async Task<PKTemplate> GetRequiredPKTemplateAsync(Guid id) => await GetRequiredTemplateAsync(id) as PKTemplate ?? throw new Exception($"Template {id} is not a PKTemplate");

    /// <summary>
    /// Returns the first subscription owned by the user; the query sets no order.
    /// </summary>
    public async Task<Subscription> GetUserPersonalSubscriptionAsync(Guid userId) => await Subscriptions.FirstOrDefaultAsync(s => s.OwnerId == userId);

    public Task<ManagedCertificate> GetManagedCertificateAsync(Guid id) => ManagedCertificates.FirstOrDefaultAsync(c => c.Id == id);

    public async Task<ManagedCertificate> GetRequiredManagedCertificateAsync(Guid id) => await GetManagedCertificateAsync(id) ?? throw new Exception($"Managed certificate not found: {id}");

    public Task<WebhookNotification> GetWebhookNotificationAsync(Guid id) => WebhookNotifications.FirstOrDefaultAsync(n => n.Id == id);

    public async Task<WebhookNotification> GetRequiredWebhookNotificationAsync(Guid id) => await GetWebhookNotificationAsync(id) ?? throw new Exception($"Webhook notification not found: {id}");

    public async Task<List<CertificateChainItem>> GetCACertificateChainItemsAsync(Guid caId) => await this.CertificateChainItems.Where(cci => cci.CAId == caId).ToListAsync();

    #region Simplified event creation

    /// <summary>
    /// Every overload below funnels into this one, which builds the event through the engine's
    /// generic factory and hands it to AddEntity.
    /// </summary>
    public void AddEvent(Agent agent, EventTypes type, EntityTypes entityType, Guid entityId, SubscriptionSpecifier subscription, string details = null)
    {
        this.AddEntity(Event<Subscription, Agent, SubscriptionAccess, EventTypes, EntityTypes, Roles, RootRoles>.Create(agent, type, entityType, entityId, subscription, details));
    }


    public void AddEvent(Agent agent, EventTypes type, Order order, string details = null)
    {
        this.AddEvent(agent, type, EntityTypes.Order, order.Id, order.SubscriptionSpecifier, details);
    }
    /// <summary>
    /// isCA switches the entity type to CACertificate. The subscription comes from the issuing CA's
    /// key, so cert.CA.Key must be loaded, as the Certificates query does.
    /// </summary>
    public void AddEvent(Agent agent, EventTypes type, Certificate cert, bool isCA = false, string details = null)
    {
        this.AddEvent(agent, type, isCA ? EntityTypes.CACertificate : EntityTypes.Certificate, cert.Id, cert.CA.Key.SubscriptionSpecifier, details);
    }

    public void AddEvent(Agent agent, EventTypes type, SigningKey key, string details = null)
    {
        this.AddEvent(agent, type, EntityTypes.Key, key.Id, key.SubscriptionSpecifier, details);
    }

    public void AddEvent(Agent agent, EventTypes type, CA ca, string details = null)
    {
        this.AddEvent(agent, type, EntityTypes.CA, ca.Id, ca.Key.SubscriptionSpecifier, details);
    }

    public void AddEvent(Agent agent, EventTypes type, Template template, string details = null)
    {
        // IsPK picks between the PKTemplate and Template entity types.
        this.AddEvent(agent, type, template.IsPK ? EntityTypes.PKTemplate : EntityTypes.Template, template.Id, template.SubscriptionSpecifier, details);
    }

    public void AddEvent(Agent agent, EventTypes type, OtpClient otpClient, string details = null)
    {
        this.AddEvent(agent, type, EntityTypes.OtpClient, otpClient.Id, otpClient.Partition.SubscriptionSpecifier, details);
    }

    public void AddEvent(Agent agent, EventTypes type, KeyStorePartition keyStorePartition, string details = null)
    {
        this.AddEvent(agent, type, EntityTypes.KeyStorePartition, keyStorePartition.Id, keyStorePartition.SubscriptionSpecifier, details);
    }

    #endregion

    #region Save changes

    /// <summary>
    /// Passes the token straight to the context and returns the count of entries EF Core wrote.
    /// </summary>
    public async Task<int> SaveChangesAsync(CancellationToken ct)
    {
        return await DbContext.SaveChangesAsync(ct);
    }

    #endregion
}
