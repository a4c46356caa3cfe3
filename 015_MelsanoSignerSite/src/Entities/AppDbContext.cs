/*
 * Declares the site's EF Core context. The abstract AppDbContext closes the engine context's
 * generic parameters over the site's subscription, agent, user, application, authorization and
 * role types and adds the site's tables. Two empty subclasses give each database provider its own
 * context type. The relationship setup lives in the other part of the partial class, and this part
 * also offers helpers that drop entities from the change tracker.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Spa.Engine.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Melsano.Signer.Site.Entities;

/// <summary>
/// The site's model over the engine's (subscriptions, agents, events...). Each database engine has
/// its own concrete context below, as the engine's database providers register them.
/// </summary>
public abstract partial class AppDbContext
    : EngineDbContext<Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey,
        AuthorizationData, RootAuthorizationData, EventTypes, EntityTypes, Roles, RootRoles>
{
    /// <summary>
    /// Takes untyped options so each provider subclass can pass its own typed options through to
    /// the engine context.
    /// </summary>
    public AppDbContext(DbContextOptions options) : base(options) { }

    /// <summary>
    /// Querying Approvers or Signers returns only rows of that type, even though both share the
    /// FlowActions table with FlowAction.
    /// </summary>
    public DbSet<Approver> Approvers { get; set; }
    public DbSet<ApproverRule> ApproverRules { get; set; }
    public DbSet<ApproverRuleUser> ApproverRuleUsers { get; set; }
    public DbSet<Attachment> Attachments { get; set; }
    public DbSet<BlockedRecipient> BlockedRecipients { get; set; }
    public DbSet<BillingPlan> BillingPlans { get; set; }
    public DbSet<TemplateFieldValue> TemplateFieldValues { get; set; }
    public DbSet<AuthenticationProfile> AuthenticationProfiles { get; set; }
    public DbSet<Certificate> Certificates { get; set; }
    public DbSet<CertificateUser> CertificateUsers { get; set; }
    public DbSet<Charge> Charges { get; set; }
    public DbSet<Contact> Contacts { get; set; }
    public DbSet<CloudSignatureSessionBlob> CloudSignatureSessionBlobs { get; set; }
    public DbSet<Creditcard> Creditcards { get; set; }
    public DbSet<DatavalidIdentifier> DatavalidIdentifiers { get; set; }
    public DbSet<BiometricConsent> BiometricConsents { get; set; }
    public DbSet<DocumentBatch> DocumentBatches { get; set; }
    public DbSet<ElectronicSignatureBatch> ElectronicSignatureBatches { get; set; }
    public DbSet<SignatureBatch> SignatureBatches { get; set; }
    public DbSet<RestorationBatch> RestorationBatches { get; set; }
    public DbSet<DocumentFile> DocumentFiles { get; set; }
    public DbSet<DocumentFlow> DocumentFlows { get; set; }
    public DbSet<DocumentGeneration> DocumentGenerations { get; set; }
    public DbSet<DocumentGroupDocument> DocumentGroupDocuments { get; set; }
    public DbSet<DocumentGroup> DocumentGroups { get; set; }
    public DbSet<DocumentMark> DocumentMarks { get; set; }
    public DbSet<DocumentTag> DocumentTags { get; set; }
    public DbSet<DocumentUser> DocumentUsers { get; set; }
    public DbSet<DocumentVersion> DocumentVersions { get; set; }
    public DbSet<Document> Documents { get; set; }
    public DbSet<ElectronicSignatureAuthenticationCode> ElectronicSignatureAuthenticationCodes { get; set; }
    public DbSet<ElectronicSignatureBioSession> ElectronicSignatureBioSessions { get; set; }
    public DbSet<ElectronicSignaturePixAuthentication> ElectronicSignaturePixAuthentications { get; set; }
    public DbSet<FlowAction> FlowActions { get; set; }
    public DbSet<FolderAccess> FolderAccesses { get; set; }
    public DbSet<Folder> Folders { get; set; }
    public DbSet<GatewayCustomer> GatewayCustomers { get; set; }
    public DbSet<GatewayInvoice> GatewayInvoices { get; set; }
    public DbSet<Identifier> Identifiers { get; set; }
    public DbSet<Invoice> Invoices { get; set; }
    public DbSet<MeetingExternalUserAssignment> MeetingExternalUserAssignments { get; set; }
    public DbSet<Meeting> Meetings { get; set; }
    public DbSet<NotificationAttempt> NotificationAttempts { get; set; }
    public DbSet<NotificationDocument> NotificationDocuments { get; set; }
    public DbSet<NotificationEvidence> NotificationEvidences { get; set; }
    public DbSet<NotificationProviderEntry> NotificationProviderEntries { get; set; }
    public DbSet<Notification> Notifications { get; set; }
    public DbSet<Observer> Observers { get; set; }
    public DbSet<PaymentGatewayOperation> PaymentGatewayOperations { get; set; }
    public DbSet<Payment> Payments { get; set; }
    public DbSet<Receipt> Receipts { get; set; }
    public DbSet<Reminder> Reminders { get; set; }
    public DbSet<SecurityContext> SecurityContexts { get; set; }
    public DbSet<Setting> Settings { get; set; }
    public DbSet<SignRuleUser> SignRuleUsers { get; set; }
    public DbSet<SignRule> SignRules { get; set; }
    public DbSet<SignatureImage> SignatureImages { get; set; }
    public DbSet<SignatureInitialsImage> SignatureInitialsImages { get; set; }
    public DbSet<SignedDocument> SignedDocuments { get; set; }
    public DbSet<SignedTermsOfUse> SignedTermsOfUse { get; set; }
    public DbSet<SignerTelrivikSession> SignerTelrivikSessions { get; set; }
    public DbSet<Signer> Signers { get; set; }
    public DbSet<SubscriptionContact> SubscriptionContacts { get; set; }
    public DbSet<Template> Templates { get; set; }
    public DbSet<TermsOfUseVersion> TermsOfUseVersions { get; set; }
    public DbSet<Transaction> Transactions { get; set; }
    public DbSet<WebhookDelivery> WebhookDeliveries { get; set; }
    public DbSet<Webhook> Webhooks { get; set; }
    public DbSet<XadesOptions> XadesOptions { get; set; }
    public DbSet<XmlNamespace> XmlNamespaces { get; set; }

    /// <summary>
    /// Stops tracking the entries the predicate selects, so a later SaveChanges leaves them alone.
    /// </summary>
    public void DetachEntities(Func<EntityEntry, bool> predicate)
    {
        // ToList copies the selected entries first, because setting State to Detached changes the
        // tracker that Entries() reads from during the loop.
        foreach (var entry in ChangeTracker.Entries().Where(predicate).ToList())
        {
            // A detached entity keeps its property values, but later changes to it go unseen. It
            // must be attached again before this context can save or delete it.
            entry.State = EntityState.Detached;
        }
    }

    /// <summary>
    /// Detaches every tracked entry, so the next SaveChanges has nothing pending from before.
    /// </summary>
    public void DetachAllEntities() => DetachEntities(_ => true);
}

/// <summary>
/// The typed DbContextOptions&lt;SqlServerDbContext&gt; lets dependency injection keep a separate
/// option set per provider, so each context resolves the configuration meant for it.
/// </summary>
public class SqlServerDbContext : AppDbContext
{
    public SqlServerDbContext(DbContextOptions<SqlServerDbContext> options) : base(options) { }
}

/// <summary>
/// Same shape as the SQL Server context, differing only in its options type.
/// </summary>
public class PostgresDbContext : AppDbContext
{
    public PostgresDbContext(DbContextOptions<PostgresDbContext> options) : base(options) { }
}
