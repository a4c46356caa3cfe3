/*
 * Maps the registration domain (orders, holders, authorities, devices, fraud occurrences, events
 * and webhook notifications) on top of the engine's generic EF Core context, adding relationships,
 * delete rules, indexes and a seeded row. It also wraps saving so that side effects follow a
 * successful write. Both SaveChanges overloads funnel into one private routine. That routine first
 * records which Event/EventData pairs and WebhookNotifications are in the Added state, then calls
 * the base save, and only after it returns passes each event to the injected IEventLogger and
 * enqueues a send job per notification. If the base save throws, nothing is logged or enqueued.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Jobs;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Engine.Entities;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Threading.Tasks;
using Event = Melsano.Spa.Engine.Entities.Event<Melsano.AmpliaRegNg.Site.Entities.Subscription, Melsano.AmpliaRegNg.Site.Entities.Agent, Melsano.AmpliaRegNg.Site.Entities.SubscriptionAccess, Melsano.AmpliaRegNg.Api.EventTypes, Melsano.AmpliaRegNg.Api.EntityTypes, Melsano.AmpliaRegNg.Api.Roles, Melsano.AmpliaRegNg.Api.RootRoles>;

namespace Melsano.AmpliaRegNg.Site.Entities
{
    /// <summary>
    /// Abstract, so it is used through a derived context that supplies the options; the long
    /// argument list binds the engine base context to this application's entity, authorization and
    /// enum types.
    /// </summary>
    public abstract class AppDbContext : EngineDbContext<Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey, Melsano.AmpliaRegNg.Api.Authorization.AuthorizationData, Melsano.AmpliaRegNg.Api.Authorization.RootAuthorizationData, Melsano.AmpliaRegNg.Api.EventTypes, Melsano.AmpliaRegNg.Api.EntityTypes, Melsano.AmpliaRegNg.Api.Roles, Melsano.AmpliaRegNg.Api.RootRoles>, IAppDbContext
    {
        /// <summary>
        /// Receives every Event found in the Added state once a save has gone through.
        /// </summary>
        private readonly IEventLogger eventLogger;
        /// <summary>
        /// The options go straight to the engine base; the logger is only used after saves.
        /// </summary>
        public AppDbContext(DbContextOptions options, IEventLogger eventLogger) : base(options)
        {
            this.eventLogger = eventLogger;
        }

        /// <summary>
        /// Stops tracking every entity and drops pending changes, including added events and
        /// notifications, so a later save will neither write, log nor enqueue them.
        /// </summary>
        public void ClearChanges()
        {
            this.ChangeTracker.Clear();
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Runs first so the engine's own mappings exist before the rules below add to them.
            base.OnModelCreating(modelBuilder);

            // Order points at the same related type twice (confirmation and validation), so each
            // navigation is paired with its own inverse collection; Restrict makes deleting a
            // referenced row fail instead of cascading to orders.
            modelBuilder.Entity<Order>()
                .HasOne(o => o.ConfirmationAgent)
                .WithMany(u => u.ConfirmationOrders)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<Order>()
                .HasOne(o => o.ValidationAgent)
                .WithMany(u => u.ValidationOrders)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<ServicePlace>()
                .HasOne(sp => sp.RegistrationAuthority)
                .WithMany(ra => ra.ServicePlaces)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<RegistrationAuthority>()
                .HasOne(ra => ra.CertificationAuthority)
                .WithMany(ca => ca.RegistrationAuthorities)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<Order>()
                .HasOne(o => o.RegistrationAuthority)
                .WithMany(ra => ra.Orders)
                .OnDelete(DeleteBehavior.Restrict);

            // Unlike RegistrationAuthority above, this second link to an authority has no inverse
            // collection and names its foreign key explicitly, keeping it a separate relationship.
            modelBuilder.Entity<Order>().HasOne(o => o.OriginalRegistrationAuthority)
                .WithMany()
                .HasForeignKey(o => o.OriginalRegistrationAuthorityId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<RegistrationAgent>()
                .HasOne(ra => ra.ServicePlace)
                .WithMany()
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<Device>()
                .HasOne(rad => rad.RegistrationAgent)
                .WithMany()
                .OnDelete(DeleteBehavior.Restrict);

            // One-to-one with the key on EventData.EventId; getAddedEvents depends on each Event
            // having at most one EventData. No delete rule is set, so the provider default
            // applies.
            modelBuilder.Entity<EventData>()
                .HasOne(e => e.Event).
                WithOne()
                .HasForeignKey<EventData>(e => e.EventId);

            modelBuilder.Entity<HolderType>()
                .HasOne(ht => ht.CertificationAuthority)
                .WithMany(ca => ca.HolderTypes)
                .OnDelete(DeleteBehavior.Restrict);

            // The collection of video conferences uses VideoConference.OrderId.
            modelBuilder.Entity<Order>()
                .HasMany(o => o.VideoConferences)
                .WithOne(vc => vc.Order)
                .HasForeignKey(vc => vc.OrderId);

            // A separate one-to-one whose key sits on Order (ActiveVideoConferenceId); WithOne()
            // has no inverse, so it does not merge with the VideoConferences collection.
            modelBuilder.Entity<Order>()
                .HasOne(o => o.ActiveVideoConference)
                .WithOne()
                .HasForeignKey<Order>(o => o.ActiveVideoConferenceId);

            // Two orders can never share a normalized number; the indexes that follow are
            // non-unique and only speed lookups and date filtering.
            modelBuilder.Entity<Order>()
                .HasIndex(o => o.NormalizedNumber)
                .IsUnique(true);

            modelBuilder.Entity<Order>()
                .HasIndex(o => o.NormalizedSaleNumber);

            modelBuilder.Entity<Order>()
                .HasIndex(o => o.CertificateValidityEndDateUtc);

            modelBuilder.Entity<Order>()
                .HasIndex(o => o.IssueDateUtc);

            modelBuilder.Entity<Order>()
                .HasIndex(o => o.ConfirmationDateUtc);

            modelBuilder.Entity<Order>()
                .HasIndex(o => o.ValidationDateUtc);

            modelBuilder.Entity<Order>()
                .HasIndex(o => o.RevocationDateUtc);

            modelBuilder.Entity<Order>()
                .HasIndex(o => o.ApprovalDateUtc);

            modelBuilder.Entity<Order>()
                .HasIndex(o => o.CreationDateUtc);

            modelBuilder.Entity<Order>()
                .HasIndex(o => o.SchemeVersion);


            modelBuilder.Entity<BrazilOrder>()
                .HasIndex(bo => bo.NorletraPSBioTcn);

            modelBuilder.Entity<BrazilOrder>()
                .HasIndex(bo => bo.NorletraPSBioRelatedTransactionTcn);

            modelBuilder.Entity<ParaguayHolder>()
                .HasIndex(h => new { h.NormalizedIdentification, h.IdentificationTypeCode });


            modelBuilder.Entity<BrazilHolder>()
                .HasIndex(h => h.Cpf);

            modelBuilder.Entity<Holder>()
                .HasIndex(h => h.NormalizedEmailAddress);

            // Filtered index: only rows with a non-null alternative address are indexed; the
            // filter is raw SQL with double-quoted column names.
            modelBuilder.Entity<Holder>()
                .HasIndex(h => h.NormalizedAlternativeEmailAddress)
                .HasFilter("\"NormalizedAlternativeEmailAddress\" IS NOT NULL");

            // Composite key order matters: the index serves queries on NormalizedIdentification
            // alone or with the country code, not the country code alone.
            modelBuilder.Entity<CaboVerdeHolder>()
                .HasIndex(h => new { h.NormalizedIdentification, h.IdentificationCountryCode });

            modelBuilder.Entity<CaboVerdeHolder>()
                .HasIndex(h => h.NormalizedNif);

            modelBuilder.Entity<SslHolder>()
                .HasIndex(h => h.PrimaryDnsName);

            modelBuilder.Entity<SafOccurrence>()
                .HasIndex(sro => sro.PendingSync);

            modelBuilder.Entity<SafOccurrence>()
                .HasIndex(sro => sro.PendingProcess);

            modelBuilder.Entity<RegistrationAgentReportTransaction>()
                .HasIndex(rt => new { rt.RegistrationAgentId, rt.DateUtc });

            // Non-unique composite index; the unique index on EmailAddress alone further down
            // separately limits each address to one row.
            modelBuilder.Entity<IdentifierEmailAddress>()
                .HasIndex(iea => new { iea.EmailAddress, iea.Identifier });


            modelBuilder.Entity<CertificationAuthority>()
                .HasIndex(ca => ca.AmpliaCaId)
                .IsUnique(true);

            // Explicitly non-unique, so one user can back several registration agents.
            modelBuilder.Entity<RegistrationAgent>()
                .HasIndex(rau => rau.UserId)
                .IsUnique(false);

            // Both thumbprints are unique, so one CSR or certificate cannot be bound to two
            // devices.
            modelBuilder.Entity<Device>()
                .HasIndex(rad => rad.CsrThumbprint)
                .IsUnique(true);

            modelBuilder.Entity<Device>()
                .HasIndex(rad => rad.CertificateThumbprint)
                .IsUnique(true);

            // Codes are unique per certification authority only among enabled rows with a code.
            // Example: two types coded X under authority 1 are allowed while one is disabled, but
            // enabling it breaks the index.
            modelBuilder.Entity<CertificateType>()
                .HasIndex(ct => new { ct.CertificationAuthorityId, ct.NormalizedCode })
                .HasFilter("\"NormalizedCode\" IS NOT NULL AND \"IsDisabled\" = '0'")
                .IsUnique(true);

            // Same filtered uniqueness rule as certificate types, applied to holder types.
            modelBuilder.Entity<HolderType>()
                .HasIndex(ht => new { ht.CertificationAuthorityId, ht.NormalizedCode })
                .HasFilter("\"NormalizedCode\" IS NOT NULL AND \"IsDisabled\" = '0'")
                .IsUnique(true);

            modelBuilder.Entity<CustomerAccount>()
                .HasIndex(ca => new { ca.CertificationAuthorityId, ca.NormalizedName })
                .IsUnique(true);

            // Each order numbers its video conferences without repeats: (order 5, index 0) can
            // exist only once.
            modelBuilder.Entity<VideoConference>()
                .HasIndex(vc => new { vc.OrderId, vc.Index })
                .IsUnique(true);

            modelBuilder.Entity<EmailUnsubscribeRequest>()
                .HasIndex(eur => new { eur.NormalizedEmailAddress, eur.TypeCode })
                .IsUnique(true);

            modelBuilder.Entity<SafOccurrence>()
                .HasIndex(sro => sro.Number)
                .IsUnique(true);

            modelBuilder.Entity<SafEntity>()
                .HasIndex(sro => new { sro.TypeCode, sro.Code })
                .IsUnique(true);

            modelBuilder.Entity<SafFeatureType>()
                .HasIndex(sft => sft.Code)
                .IsUnique(true);

            modelBuilder.Entity<SafFeatureValue>()
                .HasIndex(sfv => new { sfv.TypeId, sfv.Code })
                .IsUnique(true);

            modelBuilder.Entity<OrderStatusTransition>()
                .HasIndex(ost => new { ost.OrderCreatorId, ost.DateUtc });

            // Each applied sequence value maps to at most one OrderNumber row.
            modelBuilder.Entity<OrderNumber>()
                .HasIndex(on => on.AppliedSeq)
                .IsUnique(true);

            // At most one daily report per authority per date.
            modelBuilder.Entity<PkiBrazilDailyReport>()
                .HasIndex(dr => new { dr.CertificationAuthorityId, dr.Date })
                .IsUnique(true);

            modelBuilder.Entity<IdentifierEmailAddress>()
                .HasIndex(iea => iea.EmailAddress)
                .IsUnique();

			// Seeds exactly one RootConfiguration row with the fixed id through migrations, so
			// code can load it by that id without creating it.
			modelBuilder.Entity<RootConfiguration>()
				.HasData(new RootConfiguration { Id = RootConfiguration.FixedId });

            // A person with the same CPF and name can be stored only once.
            modelBuilder.Entity<Pep>()
                .HasIndex(p => new {p.Cpf, p.Name})
                .IsUnique(true);

            modelBuilder.Entity<PepImport>()
                .HasOne(pi => pi.Agent)
                .WithMany()
                .OnDelete(DeleteBehavior.Restrict);
        }

        /// <summary>
        /// Async entry point; the token travels inside RunOption to the base save.
        /// </summary>
        public override async Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, System.Threading.CancellationToken cancellationToken = default)
        {
            return await saveChangesAsync(acceptAllChangesOnSuccess, RunOption.Async(cancellationToken));
        }

        /// <summary>
        /// Runs the shared routine with RunOption.Sync; on that branch the routine never awaits, so
        /// its task has finished when it returns and EnsureCompleted reads the count from it.
        /// </summary>
        public override int SaveChanges(bool acceptAllChangesOnSuccess)
        {
            return saveChangesAsync(acceptAllChangesOnSuccess, RunOption.Sync).EnsureCompleted();
        }

        /// <summary>
        /// Order of steps matters: collect added items, save, then act on them, so a failed save
        /// causes no logging or queued job.
        /// </summary>
        private async Task<int> saveChangesAsync(bool acceptAllChangesOnSuccess, RunOption runop)
        {
            // Must run before the base save: with acceptAllChangesOnSuccess true a successful save
            // turns Added entries into Unchanged, and the Added filter would then find nothing.
            var addedEvents = getAddedEvents();
            var addedWebhookNotifications = getAddedWebhookNotifications();

            int numChanges;
            // Picks the matching base overload so the synchronous path never blocks on an async
            // call.
            if (runop.IsAsync)
            {
                numChanges = await base.SaveChangesAsync(acceptAllChangesOnSuccess, runop.CancellationToken);
            } else
            {
                numChanges = base.SaveChanges(acceptAllChangesOnSuccess);
            }

            // Runs only after the base save returned; an exception from the logger or the enqueue
            // step surfaces after the data is already written.
            addedEvents.ForEach(e =>
            {
                eventLogger.LogEvent(e.Event, e.EventData);
            });
            // Only the Id reaches the job, read after the save when any store-generated key has
            // been assigned.
            addedWebhookNotifications.ForEach(wn =>
            {
                SendWebhookNotificationJob.Enqueue(wn.Id);
            });

            return numChanges;
        }

        /// <summary>
        /// Scans only the tracked Local view; notifications that are modified, deleted or untracked
        /// are ignored.
        /// </summary>
        private System.Collections.Generic.List<WebhookNotification> getAddedWebhookNotifications()
        {
            var addedWebhookNotifications = WebhookNotifications.Local
                .Where(n => Entry(n).State == EntityState.Added)
                .ToList();
            return addedWebhookNotifications;
        }

        /// <summary>
        /// Pairs each added Event with its tracked EventData, or null when there is none.
        /// </summary>
        private System.Collections.Generic.List<(Event Event, EventData? EventData)> getAddedEvents()
        {
            // Deferred query: it is evaluated by ToList below, still inside this call and so still
            // before the base save.
            var addedEvents = this.Events.Local
                .Where(e => Entry(e).State == EntityState.Added);

            // EventData is keyed by its Event reference, so each Event must have at most one
            // tracked EventData (the one-to-one mapping below); a second one for the same Event
            // makes ToDictionary throw. Rows whose Event is not loaded are skipped.
            var datas = this.EventData.Local
                .Where(d => d.Event != null)
                .ToDictionary(d => d.Event!);

            // Example: events e1, e2 and e3 are added and only e2 has tracked data d2; the result
            // is (e1, null), (e2, d2), (e3, null).
            var events = addedEvents
                .Select(e => (Event: e, EventData: datas.TryGetValue(e, out var v) ? v : null))
                .ToList();

            return events;
        }

        /// <summary>
        /// Initialised with null! only to satisfy nullable analysis; EF Core assigns DbSet
        /// properties when the context is created.
        /// </summary>
        public DbSet<Authority> Authorities { get; set; } = null!;
        public DbSet<CertificationAuthority> CertificationAuthorities { get; set; } = null!;
        public DbSet<Device> Devices { get; set; } = null!;
        public DbSet<Holder> Holders { get; set; } = null!;
        public DbSet<BrazilHolder> BrazilHolders { get; set; } = null!;
        public DbSet<ParaguayHolder> ParaguayHolders { get; set; } = null!;
        public DbSet<CaboVerdeHolder> CaboVerdeHolders { get; set; } = null!;
        public DbSet<SslHolder> SslHolders { get; set; } = null!;
        public DbSet<HolderFile> HolderFiles { get; set; } = null!;
        public DbSet<LegalRepresentant> LegalRepresentants { get; set; } = null!;
        public DbSet<CertificateType> CertificateTypes { get; set; } = null!;
        public DbSet<Order> Orders { get; set; } = null!;
        public DbSet<BrazilOrder> BrazilOrders { get; set; } = null!;
        public DbSet<ParaguayOrder> ParaguayOrders { get; set; } = null!;
        public DbSet<CaboVerdeOrder> CaboVerdeOrders { get; set; } = null!;
        public DbSet<SslOrder> SslOrders { get; set; } = null!;
        public DbSet<RegistrationAuthority> RegistrationAuthorities { get; set; } = null!;
        public DbSet<Responsible> Responsibles { get; set; } = null!;
        public DbSet<ServicePlace> ServicePlaces { get; set; } = null!;
        public DbSet<UserExtraInformation> UserExtrasInformations { get; set; } = null!;
        public DbSet<OrderNumber> OrderNumbers { get; set; } = null!;
        public DbSet<RegistrationAgent> RegistrationAgents { get; set; } = null!;
        public DbSet<Notification> Notifications { get; set; } = null!;
        public DbSet<UsedNonce> UsedNonces { get; set; } = null!;
        public DbSet<BrazilCertificateType> BrazilCertificateTypes { get; set; } = null!;
        public DbSet<ParaguayCertificateType> ParaguayCertificateTypes { get; set; } = null!;
        public DbSet<CaboVerdeCertificateType> CaboVerdeCertificateTypes { get; set; } = null!;
        public DbSet<SslCertificateType> SslCertificateTypes { get; set; } = null!;
        /// <summary>
        /// Named like its entity type; getAddedEvents reads its Local view to find each event's
        /// data.
        /// </summary>
        public DbSet<EventData> EventData { get; set; } = null!;
        public DbSet<VideoConference> VideoConferences { get; set; } = null!;
        public DbSet<HolderType> HolderTypes { get; set; } = null!;
        public DbSet<AllowedHolderType> AllowedHolderTypes { get; set; } = null!;
        public DbSet<CustomerAccount> CustomerAccounts { get; set; } = null!;
        public DbSet<Setting> Settings { get; set; } = null!;
        public DbSet<EmailUnsubscribeRequest> EmailUnsubscribeRequests { get; set; } = null!;
        public DbSet<OrderStatusTransition> OrderStatusTransitions { get; set; } = null!;
        public DbSet<OrderTransaction> OrderTransactions { get; set; } = null!;
        /// <summary>
        /// Its Local view is scanned on every save to enqueue send jobs.
        /// </summary>
        public DbSet<WebhookNotification> WebhookNotifications { get; set; } = null!;
        public DbSet<SafOccurrence> SafOccurrences { get; set; } = null!;
        public DbSet<StateEntry> StateEntries { get; set; } = null!;
        public DbSet<SafEntity> SafEntities { get; set; } = null!;
        public DbSet<SafOccurrenceFeature> SafOccurrenceFeatures { get; set; } = null!;
        public DbSet<SafFeatureType> SafFeatureTypes { get; set; } = null!;
        public DbSet<SafFeatureValue> SafFeatureValues { get; set; } = null!;
        public DbSet<PkiBrazilDailyReport> PkiBrazilDailyReports { get; set; } = null!;
        public DbSet<DocumentValidation> DocumentValidations { get; set; } = null!;
        public DbSet<OrderOtp> OrderOtps { get; set; } = null!;
        public DbSet<RootConfiguration> RootConfigurations { get; set; } = null!;
        public DbSet<RegistrationAgentReportTransaction> RegistrationAgentReportTransactions { get; set; } = null!;
        public DbSet<IdentifierEmailAddress> IdentifierEmailAddresses { get; set; } = null!;
        public DbSet<Pep> Peps { get; set; } = null!;
        public DbSet<PepImport> PepImports { get; set; } = null!;
        public DbSet<Suspect> Suspects { get; set; } = null!;
        public DbSet<OrderSuspect> OrderSuspects { get; set; } = null!;

        /// <summary>
        /// Stops tracking one entity: later changes to it are not saved, and an Added entity is not
        /// inserted, logged or enqueued.
        /// </summary>
        public void SetDetached(object entity)
        {
            this.Entry(entity).State = EntityState.Detached;
        }
    }
}
