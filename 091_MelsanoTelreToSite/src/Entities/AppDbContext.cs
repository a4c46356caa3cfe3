/*
 * Entity Framework Core context for the site: it maps signature, document, timestamp, invoice,
 * FaceTec and biometric session entities on top of the engine's generic EngineDbContext, and
 * exposes one DbSet per table. OnModelCreating runs the engine's configuration first, then adds
 * keys, a type-code discriminator for BioSession subtypes, indexes (several filtered or unique),
 * relationships with their delete behavior, and column settings. Both SaveChanges overrides funnel
 * into one private method that takes a RunOption, so the sync and async paths share the same
 * steps. Actions queued with AddPostSaveChangesAction run between two saves inside a single
 * transaction, and the queue is emptied after every such save, whether it commits or fails.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Authorization;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Entities;

/// <summary>
/// Abstract, so it is used only through derived contexts; it binds the engine base's twelve type
/// parameters to this site's subscription, user, application, authorization and enum types, and
/// also implements IAppDbContext.
/// </summary>
public abstract class AppDbContext
    : EngineDbContext<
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
        RootRoles
    >,
    IAppDbContext
{
    /// <summary>
    /// Per-context queue read by saveChangesAsync; it is a plain List, so it holds no guard against
    /// concurrent callers on the same context.
    /// </summary>
    private readonly List<Action> postSaveChangesActions = new();

    /// <summary>
    /// Options, including the provider, come from the caller and pass straight to the engine base.
    /// </summary>
    public AppDbContext(DbContextOptions options) : base(options) { }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Runs first so that types shared with the engine, such as Subscription, are already
        // configured before the site-specific indexes and relationships below are added to them.
        base.OnModelCreating(modelBuilder);

        // Composite key: a call row is identified by its request plus Index, so one request can
        // own several provider calls.
        modelBuilder
            .Entity<TimestampProviderCall>()
            .HasKey(c => new { c.RequestId, c.Index });

        // The alternate key makes each SubscriptionId and TypeCode pair unique and lets other
        // entities reference the pair as a principal key.
        modelBuilder
            .Entity<FaceTecAbisDatabase>()
            .HasAlternateKey(s => new { s.SubscriptionId, s.TypeCode });

        // Every BioSession subtype is stored in one table, and TypeCode selects which CLR type a
        // row is read as; EnumEncoding.GetCode turns each enum value into the stored code. A new
        // subtype needs its own HasValue entry here, or rows carrying its code cannot be mapped to
        // a type.
        modelBuilder
            .Entity<BioSession>()
            .HasDiscriminator(bs => bs.TypeCode)
            .HasValue<BioLivenessSession>(EnumEncoding.GetCode(BioSessionTypes.Liveness))
            .HasValue<BioEnrollmentSession>(EnumEncoding.GetCode(BioSessionTypes.Enrollment))
            .HasValue<BioAuthenticationSession>(EnumEncoding.GetCode(BioSessionTypes.Authentication))
            .HasValue<BioIdentificationSession>(EnumEncoding.GetCode(BioSessionTypes.Identification))
            .HasValue<BioIdentificationDocumentCaptureSession>(EnumEncoding.GetCode(BioSessionTypes.IdentificationDocumentCapture))
            .HasValue<BioIdentificationDocumentFaceMatchingSession>(EnumEncoding.GetCode(BioSessionTypes.IdentificationDocumentFaceMatching))
            .HasValue<VideoIdentificationSession>(EnumEncoding.GetCode(BioSessionTypes.VideoIdentification));

        // Unique indexes let the database reject a second row with the same thumbprint, key value
        // or digest; the conflict surfaces as an exception from SaveChanges, even when two
        // requests race.
        modelBuilder.Entity<Certificate>().HasIndex(c => c.ThumbprintSha256).IsUnique();
        modelBuilder.Entity<DocumentKey>().HasIndex(c => c.Value).IsUnique();
        modelBuilder.Entity<Signature>().HasIndex(c => c.FileDigest).IsUnique();
        modelBuilder.Entity<Document>().HasIndex(c => c.MarkedFileDigest).IsUnique();
        // Non-unique indexes that support lookups of metadata entries by name.
        modelBuilder.Entity<DocumentMetadata>().HasIndex(dm => dm.Name);
        modelBuilder.Entity<TransactionMetadata>().HasIndex(m => m.Name);
        modelBuilder.Entity<DocumentKeyProvisionalMetadata>().HasIndex(m => m.Name);
        // A second insert of the same nonce value fails at save time, so the database refuses a
        // repeated nonce regardless of what the calling code checked beforehand.
        modelBuilder.Entity<UsedNonce>().HasIndex(n => n.Value).IsUnique();
        modelBuilder.Entity<AuthenticationState>().HasIndex(c => c.Nonce).IsUnique();
        // Date-ordered indexes for range queries on timestamp requests, one led by tier and one by
        // subscription, plus one on provider calls by provider.
        modelBuilder.Entity<TimestampRequest>().HasIndex(r => new { r.TierId, r.DateUtc });
        modelBuilder.Entity<TimestampRequest>().HasIndex(r => new { r.SubscriptionId, r.DateUtc });
        modelBuilder.Entity<TimestampProviderCall>().HasIndex(c => new { c.ProviderId, c.DateUtc });
        // The filter limits uniqueness to rows that have a hash, so any number of attempts may
        // leave FaceScanHash or IdScanHash null.
        modelBuilder.Entity<FaceTecAttempt>().HasIndex(fta => fta.FaceScanHash).HasFilter("\"FaceScanHash\" IS NOT NULL").IsUnique();
        modelBuilder.Entity<FaceTecAttempt>().HasIndex(fta => fta.IdScanHash).HasFilter("\"IdScanHash\" IS NOT NULL").IsUnique();
        // Index set covering the common filter prefixes (subscription, subject, type) each
        // followed by the creation date, for date-sorted listing of sessions.
        modelBuilder.Entity<BioSession>().HasIndex(bs => new { bs.DateCreatedUtc });
        modelBuilder.Entity<BioSession>().HasIndex(bs => new { bs.TypeCode, bs.DateCreatedUtc });
        modelBuilder.Entity<BioSession>().HasIndex(bs => new { bs.SubscriptionId, bs.DateCreatedUtc });
        modelBuilder.Entity<BioSession>().HasIndex(bs => new { bs.SubscriptionId, bs.TypeCode, bs.DateCreatedUtc });
        modelBuilder.Entity<BioSession>().HasIndex(bs => new { bs.SubscriptionId, bs.SubjectIdentifier });
        modelBuilder.Entity<BioSession>().HasIndex(bs => new { bs.SubscriptionId, bs.SubjectIdentifier, bs.DateCreatedUtc });
        modelBuilder.Entity<BioSession>().HasIndex(bs => new { bs.SubscriptionId, bs.SubjectIdentifier, bs.TypeCode, bs.DateCreatedUtc });
        // The filter treats a date at or below the minimum value as unset, so this index holds
        // only sessions that have started but have not expired or ended. Because the filter is raw
        // SQL with quoted column names, renaming these columns means editing the string too.
        modelBuilder.Entity<BioSession>().HasIndex(bs => new { bs.DateStartedUtc }).HasDatabaseName("IX_BioSessions_DateStartedUtc_Open").HasFilter("\"DateExpiredUtc\" <= '0001-01-01' AND \"DateEndedUtc\" <= '0001-01-01' AND \"DateStartedUtc\" > '0001-01-01'");
        // Holds sessions that have not yet started, expired or ended; Id follows the creation date
        // so that paging in creation order stays stable when dates tie.
        modelBuilder.Entity<BioSession>().HasIndex(bs => new { bs.DateCreatedUtc, bs.Id }).HasDatabaseName("IX_BioSessions_DateCreatedUtc_Open").HasFilter("\"DateExpiredUtc\" <= '0001-01-01' AND \"DateEndedUtc\" <= '0001-01-01' AND \"DateStartedUtc\" <= '0001-01-01'");
        // Identifiers must be unique only among subjects with no deletion date, so a deleted
        // subject's identifier can be reused; the unfiltered index on the next line serves queries
        // that include deleted rows.
        modelBuilder.Entity<BioSubject>().HasIndex(bs => new { bs.SubscriptionId, bs.Identifier }).HasFilter("\"DateDeletedUtc\" IS NULL").IsUnique();
        modelBuilder.Entity<BioSubject>().HasIndex(bs => new { bs.SubscriptionId, bs.Identifier });
        // A Mongo id string may appear once per subscription; the two indexes after it support
        // lookups by migration state and by external database reference.
        modelBuilder.Entity<FaceTecMongoSession>().HasIndex(fms => new { fms.SubscriptionId, fms.MongoIdStr }).IsUnique();
        modelBuilder.Entity<FaceTecMongoSession>().HasIndex(fms => new { fms.SubscriptionId, fms.MigratedAttemptId, fms.CallDataPath, fms.MongoIdStr });
        modelBuilder.Entity<FaceTecMongoSession>().HasIndex(fms => new { fms.SubscriptionId, fms.ExternalDatabaseRefId });
        // Each encryption key thumbprint can be stored only once.
        modelBuilder.Entity<FaceTecEncryptionKey>().HasIndex(bs => bs.Thumbprint).IsUnique();
        modelBuilder.Entity<FaceTecSession>().HasIndex(fts => fts.ParentId);
        // Invoice lookups by subscription and period bounds, with or without the processing state
        // in between.
        modelBuilder.Entity<Invoice>().HasIndex(i => new { i.SubscriptionId, i.StartDateUtc });
        modelBuilder.Entity<Invoice>().HasIndex(i => new { i.SubscriptionId, i.EndDateUtc });
        modelBuilder.Entity<Invoice>().HasIndex(i => new { i.SubscriptionId, i.ProcessingStateCode, i.StartDateUtc });
        modelBuilder.Entity<Invoice>().HasIndex(i => new { i.SubscriptionId, i.ProcessingStateCode, i.EndDateUtc });
        // Index on the last completed invoicing date, used to find subscriptions by that date.
        modelBuilder.Entity<Subscription>().HasIndex(s => s.LastInvoicingCompleteDateUtc);
        // Batch entries are looked up within a batch by processing date or by subject identifier;
        // batches themselves by creation date or file name, globally or per subscription.
        modelBuilder.Entity<BioEnrollmentBatchEntry>().HasIndex(e => new { e.BatchId, e.DateProcessedUtc });
        modelBuilder.Entity<BioEnrollmentBatchEntry>().HasIndex(e => new { e.BatchId, e.SubjectIdentifier });
        modelBuilder.Entity<BioEnrollmentBatch>().HasIndex(b => new { b.DateCreatedUtc });
        modelBuilder.Entity<BioEnrollmentBatch>().HasIndex(b => new { b.FileName });
        modelBuilder.Entity<BioEnrollmentBatch>().HasIndex(b => new { b.SubscriptionId, b.DateCreatedUtc });
        modelBuilder.Entity<BioEnrollmentBatch>().HasIndex(b => new { b.SubscriptionId, b.FileName });
        // A repeated Sha256Hash fails at save time, so each hash can be recorded as checked only
        // once.
        modelBuilder.Entity<FaceTecReplayCheck>().HasIndex(b => b.Sha256Hash).IsUnique();

        // SecurityContext points to its Subscription, and on the next relationship Subscription
        // points back to a default SecurityContext; neither has an inverse collection, and
        // together they form a reference cycle between the two tables.
        modelBuilder
            .Entity<SecurityContext>()
            .HasOne(c => c.Subscription)
            .WithMany()
            .HasForeignKey(c => c.SubscriptionId);

        modelBuilder
            .Entity<Subscription>()
            .HasOne(s => s.DefaultSecurityContext)
            .WithMany()
            .HasForeignKey(s => s.DefaultSecurityContextId);

        // Signature belongs to a Document through the Signatures collection, while LastSignature
        // below is a separate pointer from Document to one Signature, so the two tables reference
        // each other.
        modelBuilder
            .Entity<Signature>()
            .HasOne(s => s.Document)
            .WithMany(d => d.Signatures)
            .HasForeignKey(s => s.DocumentId);

        modelBuilder
            .Entity<Document>()
            .HasOne(d => d.LastSignature)
            .WithMany()
            .HasForeignKey(d => d.LastSignatureId);

        // Restrict means deleting a subject that still has authentication sessions is rejected
        // instead of cascading to those sessions.
        modelBuilder
            .Entity<FaceTecSession>()
            .HasOne(fta => fta.AuthenticationSubject)
            .WithMany(fts => fts.Authentications)
            .HasForeignKey(fta => fta.AuthenticationSubjectId)
            .OnDelete(DeleteBehavior.Restrict);

        // Optional link: a FaceTec session may exist without a BioSession, and a BioSession still
        // referenced by one cannot be deleted.
        modelBuilder
            .Entity<FaceTecSession>()
            .HasOne(fts => fts.BioSession)
            .WithMany(bs => bs.FaceTecSessions)
            .HasForeignKey(fts => fts.BioSessionId)
            .IsRequired(false)
            .OnDelete(DeleteBehavior.Restrict);

        // One-to-one with the foreign key held by FaceTecSubject, which points to the session that
        // enrolled it.
        modelBuilder
            .Entity<FaceTecSubject>()
            .HasOne(fts => fts.Enrollment)
            .WithOne(fta => fta.EnrollmentSubject)
            .HasForeignKey<FaceTecSubject>(fts => fts.EnrollmentId)
            .OnDelete(DeleteBehavior.Restrict);

        // One-to-one with the foreign key on the launch info row, which cannot outlive a deleted
        // session because of Restrict.
        modelBuilder
            .Entity<FaceTecLaunchInfo>()
            .HasOne(ftl => ftl.Session)
            .WithOne(fts => fts.LaunchInfo)
            .HasForeignKey<FaceTecLaunchInfo>(ftl => ftl.SessionId)
            .OnDelete(DeleteBehavior.Restrict);

        // CurrentFaceMap is a pointer to one face map, kept apart from the owned FaceMaps
        // collection configured below; Restrict blocks deleting a face map that is still current
        // for some subject.
        modelBuilder
            .Entity<FaceTecSubject>()
            .HasOne(fts => fts.CurrentFaceMap)
            .WithMany(fm => fm.CurrentOf)
            .HasForeignKey(fe => fe.CurrentFaceMapId)
            .OnDelete(DeleteBehavior.Restrict);

        // One-to-one link to the generic BioSubject, with the key on FaceTecSubject; no OnDelete
        // is given, so EF's default delete behavior for this relationship applies.
        modelBuilder
            .Entity<FaceTecSubject>()
            .HasOne(fts => fts.BioSubject)
            .WithOne(bs => bs.FaceTecSubject)
            .HasForeignKey<FaceTecSubject>(fts => fts.BioSubjectId);

        // Cascade: deleting a FaceTec subject also deletes all of its face maps.
        modelBuilder
            .Entity<FaceTecFaceMap>()
            .HasOne(fm => fm.Subject)
            .WithMany(fts => fts.FaceMaps)
            .HasForeignKey(fm => fm.SubjectId)
            .OnDelete(DeleteBehavior.Cascade);

        // Database default for new rows; if the property still holds its CLR default at insert, EF
        // leaves the column out and the database stores 9, so for an int property an explicit 0
        // would also end up as 9.
        modelBuilder
            .Entity<FaceTecSession>()
            .Property(fts => fts.SdkMajorVersion)
            .HasDefaultValue(9);

        modelBuilder
            .Entity<FaceTecFaceMap>()
            .Property(fm => fm.SdkMajorVersion)
            .HasDefaultValue(9);

        // An authentication session references the subject it checked; the subject's
        // Authentications collection is the inverse, and Restrict keeps subjects with sessions
        // from being deleted.
        modelBuilder
            .Entity<BioAuthenticationSession>()
            .HasOne(bs => bs.Subject)
            .WithMany(bsb => bsb.Authentications)
            .HasForeignKey(bs => bs.SubjectId)
            .OnDelete(DeleteBehavior.Restrict);

        // An authentication has at most one manual validation.
        modelBuilder
            .Entity<BioManualValidation>()
            .HasOne(v => v.Session)
            .WithOne(bs => bs.ManualValidation)
            .HasForeignKey<BioManualValidation>(v => v.BioSessionId)
            .OnDelete(DeleteBehavior.Restrict);
        // One analyst record per user (a concurrent first visit loses on this index), and an
        // analyst slot of a validation held by one open analysis at a time (released ones clear it).
        modelBuilder.Entity<BioManualValidationAnalyst>().HasIndex(a => a.UserId).IsUnique();
        modelBuilder.Entity<BioManualValidationAnalysis>().HasIndex(a => new { a.ValidationId, a.Slot }).IsUnique();

        // An enrollment session references the subject it enrolled, with the Enrollments
        // collection as the inverse.
        modelBuilder
            .Entity<BioEnrollmentSession>()
            .HasOne(bs => bs.EnrolledSubject)
            .WithMany(bsb => bsb.Enrollments)
            .HasForeignKey(bs => bs.EnrolledSubjectId)
            .OnDelete(DeleteBehavior.Restrict);

        // A subject owns many identification documents, and the CurrentIdentificationDocument
        // relationship below picks one of them; both use Restrict, so documents in use block
        // deletion.
        modelBuilder
            .Entity<BioSubject>()
            .HasMany(bsj => bsj.IdentificationDocuments)
            .WithOne(bid => bid.Subject)
            .HasForeignKey(bid => bid.SubjectId)
            .OnDelete(DeleteBehavior.Restrict);

        modelBuilder
            .Entity<BioSubject>()
            .HasOne(bsj => bsj.CurrentIdentificationDocument)
            .WithMany(bid => bid.CurrentOf)
            .HasForeignKey(bsj => bsj.CurrentIdentificationDocumentId)
            .OnDelete(DeleteBehavior.Restrict);

        // Same pattern for faces: CurrentFace picks one image, while the FaceImages collection
        // below cascades, so deleting a subject removes its images.
        modelBuilder
            .Entity<BioSubject>()
            .HasOne(bsj => bsj.CurrentFace)
            .WithMany(bf => bf.CurrentOf)
            .HasForeignKey(bsj => bsj.CurrentFaceId)
            .OnDelete(DeleteBehavior.Restrict);

        modelBuilder
            .Entity<BioSubject>()
            .HasMany(bsj => bsj.FaceImages)
            .WithOne(bf => bf.Subject)
            .HasForeignKey(bf => bf.SubjectId)
            .OnDelete(DeleteBehavior.Cascade);

        // Each face image records the session it came from; that session cannot be deleted while
        // the image references it.
        modelBuilder
            .Entity<BioSubjectFaceImage>()
            .HasOne(bf => bf.OriginSession)
            .WithMany()
            .HasForeignKey(bf => bf.OriginSessionId)
            .OnDelete(DeleteBehavior.Restrict);

        // Sessions and attempts reference the Transaction they belong to; the monthly-user
        // transaction links below are separate relationships with Restrict.
        modelBuilder
            .Entity<FaceTecSession>()
            .HasOne(fts => fts.Transaction)
            .WithMany(t => t.FaceTecSessions)
            .HasForeignKey(fts => fts.TransactionId);

        modelBuilder
            .Entity<FaceTecSession>()
            .HasOne(fts => fts.Liveness3dMonthlyUserTransaction)
            .WithMany(t => t.FaceTecLiveness3dMonthlySessions)
            .HasForeignKey(fts => fts.Liveness3dMonthlyUserTransactionId)
            .OnDelete(DeleteBehavior.Restrict);

        modelBuilder
            .Entity<FaceTecSubject>()
            .HasOne(fts => fts.CurrentLiveness3dMonthlyUserTransaction)
            .WithMany()
            .HasForeignKey(fts => fts.CurrentLiveness3dMonthlyUserTransactionId)
            .OnDelete(DeleteBehavior.Restrict);

        modelBuilder
            .Entity<FaceTecAttempt>()
            .HasOne(fts => fts.Transaction)
            .WithMany(t => t.FaceTecAttempts)
            .HasForeignKey(fts => fts.TransactionId);

        // One-to-one with the key on the failure row, so an entry has at most one failure record.
        modelBuilder
            .Entity<BioEnrollmentBatchEntry>()
            .HasOne(e => e.Failure)
            .WithOne(f => f.Entry)
            .HasForeignKey<BioEnrollmentBatchEntryFailure>(f => f.EntryId);

        // An ABIS record belongs to a database, may reference a BioSubject and the enrollment
        // session that created it; each match references a record and the BioSession that produced
        // it, all with Restrict.
        modelBuilder
            .Entity<FaceTecAbisRecord>()
            .HasOne(ar => ar.Database)
            .WithMany(ad => ad.Records)
            .HasForeignKey(ar => ar.DatabaseId)
            .OnDelete(DeleteBehavior.Restrict);

        modelBuilder
            .Entity<FaceTecAbisRecord>()
            .HasOne(ar => ar.BioSubject)
            .WithMany(ad => ad.FaceTecAbisRecords)
            .HasForeignKey(ar => ar.BioSubjectId)
            .OnDelete(DeleteBehavior.Restrict);

        modelBuilder
            .Entity<FaceTecAbisRecord>()
            .HasOne(ar => ar.EnrollmentSession)
            .WithMany()
            .HasForeignKey(ar => ar.EnrollmentSessionId)
            .OnDelete(DeleteBehavior.Restrict);

        modelBuilder
            .Entity<FaceTecAbisMatch>()
            .HasOne(ar => ar.Record)
            .WithMany(ad => ad.Matches)
            .HasForeignKey(ar => ar.RecordId)
            .OnDelete(DeleteBehavior.Restrict);

        modelBuilder
            .Entity<FaceTecAbisMatch>()
            .HasOne(ar => ar.BioSession)
            .WithMany(ad => ad.FaceTecAbisMatches)
            .HasForeignKey(ar => ar.BioSessionId)
            .OnDelete(DeleteBehavior.Restrict);

        // An identification session points to its best match and to the identified subject, which
        // lists these sessions in Identifications.
        modelBuilder
            .Entity<BioIdentificationSession>()
            .HasOne(bis => bis.BestMatch)
            .WithMany()
            .HasForeignKey(bis => bis.BestMatchId)
            .OnDelete(DeleteBehavior.Restrict);

        modelBuilder
            .Entity<BioIdentificationSession>()
            .HasOne(bis => bis.IdentifiedSubject)
            .WithMany(bs => bs.Identifications)
            .HasForeignKey(bis => bis.IdentifiedSubjectId)
            .OnDelete(DeleteBehavior.Restrict);

        // Marked fixed-length so these code and hash columns use a fixed-size character type; the
        // database may pad values that are shorter than the column length.
        modelBuilder.Entity<BioAuthenticationSession>().Property(bs => bs.FailureCode).IsFixedLength();
        modelBuilder.Entity<BioAuthenticationSession>().Property(bs => bs.FaceIdentityVerificationResultCode).IsFixedLength();
        modelBuilder.Entity<BioEnrollmentSession>().Property(bs => bs.FailureCode).IsFixedLength();
        modelBuilder.Entity<BioLivenessSession>().Property(bs => bs.FailureCode).IsFixedLength();
        modelBuilder.Entity<BioEnrollmentSession>().Property(bs => bs.FaceIdentityVerificationResultCode).IsFixedLength();
        modelBuilder.Entity<VideoIdentificationSession>().Property(bs => bs.FailureCode).IsFixedLength();
        modelBuilder.Entity<VideoIdentificationSession>().Property(bs => bs.QualityCheckFailureCode).IsFixedLength();
        modelBuilder.Entity<BioSession>().Property(bs => bs.AbortReasonCode).IsFixedLength();
        modelBuilder.Entity<BioSession>().Property(bs => bs.PlatformPreferenceCode).IsFixedLength();
        modelBuilder.Entity<FaceTecMongoSession>().Property(s => s.MongoIdStr).IsFixedLength();
        modelBuilder.Entity<FaceTecAttempt>().Property(a => a.FaceScanHash).IsFixedLength();
        modelBuilder.Entity<FaceTecAttempt>().Property(a => a.IdScanHash).IsFixedLength();
        modelBuilder.Entity<VideoIdentificationSession>().Property(bs => bs.IdScanFailureCode).IsFixedLength();
        modelBuilder.Entity<FaceTecSession>().Property(bs => bs.IdScanFailureCode).IsFixedLength();

        // Global query filter: every LINQ query on invoices excludes rows whose Id equals
        // Guid.Empty, unless the query calls IgnoreQueryFilters.
        modelBuilder.Entity<Invoice>().HasQueryFilter(i => i.Id != Guid.Empty);
        // Stored through EF's built-in conversion to string, so the column holds text and reading
        // it back relies on that same conversion.
        modelBuilder.Entity<BioEnrollmentBatchEntryFailure>().Property(e => e.ErrorCode).HasConversion<string>();
        modelBuilder.Entity<BioIdentificationSession>().Property(bs => bs.FailureCode).IsFixedLength();
    }

    /// <summary>
    /// EF discovers these DbSet properties by convention and sets them when the context is created,
    /// so each one gives direct query access to its table.
    /// </summary>
    public DbSet<DataMigrationLog> DataMigrationsHistory { get; set; }

    public DbSet<Certificate> Certificates { get; set; }

    public DbSet<SecurityContext> SecurityContexts { get; set; }
    public DbSet<SecurityContextItem> SecurityContextItems { get; set; }

    public DbSet<SignatureSession> SignatureSessions { get; set; }

    public DbSet<SignaturePendency> SignaturePendencies { get; set; }

    public DbSet<Document> Documents { get; set; }

    public DbSet<DocumentKey> DocumentKeys { get; set; }

    public DbSet<Signature> Signatures { get; set; }

    public DbSet<DocumentMetadata> DocumentMetadata { get; set; }

    public DbSet<DocumentKeyProvisionalMetadata> DocumentKeyProvisionalMetadata { get; set; }

    public DbSet<EventNotification> EventNotifications { get; set; }

    public DbSet<WebhookNotification> WebhookNotifications { get; set; }

    public DbSet<FileValidationEvent> FileValidationLog { get; set; }

    public DbSet<UsedNonce> UsedNonces { get; set; }

    public DbSet<RemoteSignatureState> RemoteSignatureStates { get; set; }

    public DbSet<AuthenticationState> AuthenticationStates { get; set; }

    public DbSet<DocumentSignatureState> DocumentSignatureStates { get; set; }

    public DbSet<TimestampTier> TimestampTiers { get; set; }

    public DbSet<TimestampProvider> TimestampProviders { get; set; }

    public DbSet<TimestampRequest> TimestampRequests { get; set; }

    public DbSet<TimestampProviderCall> TimestampProviderCalls { get; set; }

    public DbSet<SubCA> SubCAs { get; set; }

    public DbSet<Transaction> Transactions { get; set; }

    public DbSet<TransactionMetadata> TransactionMetadata { get; set; }

    public DbSet<Invoice> Invoices { get; set; }

    public DbSet<FaceTecSession> FaceTecSessions { get; set; }

    public DbSet<FaceTecAttempt> FaceTecAttempts { get; set; }

    public DbSet<FaceTecReplayCheck> FaceTecReplayChecks { get; set; }

    public DbSet<FaceTecLaunchInfo> FaceTecLaunchInfos { get; set; }

    public DbSet<FaceTecSubject> FaceTecSubjects { get; set; }

    public DbSet<FaceTecEncryptionKey> FaceTecEncryptionKeys { get; set; }

    public DbSet<FaceTecFaceMap> FaceTecFaceMaps { get; set; }

    public DbSet<FaceTecMongoSession> FaceTecMongoSessions { get; set; }

    public DbSet<BioSession> BioSessions { get; set; }

    public DbSet<BioSessionConnection> BioSessionConnections { get; set; }

    public DbSet<BioSessionDataBlob> BioSessionDataBlobs { get; set; }

    public DbSet<BioSubject> BioSubjects { get; set; }

    public DbSet<BioSubjectFaceImage> BioSubjectFaceImages { get; set; }

    public DbSet<BioIdentificationDocument> BioIdentificationDocuments { get; set; }

    /// <summary>
    /// BioSession subtypes share one table, so this set reads only rows whose TypeCode maps to the
    /// face-matching subtype.
    /// </summary>
    public DbSet<BioIdentificationDocumentFaceMatchingSession> BioIdentificationDocumentFaceMatchSessions { get; set; }

    public DbSet<DatavalidSession> DatavalidSessions { get; set; }

    public DbSet<FortFaceSession> FortFaceSessions { get; set; }

    public DbSet<BioEnrollmentBatch> BioEnrollmentBatches { get; set; }

    public DbSet<BioEnrollmentBatchEntry> BioEnrollmentBatchEntries { get; set; }

    public DbSet<BioEnrollmentBatchEntryFailure> BioEnrollmentBatchEntriesFailures { get; set; }

    public DbSet<BioManualValidation> BioManualValidations { get; set; }

    public DbSet<BioManualValidationAnalysis> BioManualValidationAnalyses { get; set; }

    public DbSet<BioManualValidationAnalyst> BioManualValidationAnalysts { get; set; }

    public DbSet<BioManualValidationAnalystStatusChange> BioManualValidationAnalystStatusChanges { get; set; }

    public DbSet<FaceTecAbisDatabase> FaceTecAbisDatabases { get; set; }

    public DbSet<FaceTecAbisRecord> FaceTecAbisRecords { get; set; }

    public DbSet<FaceTecAbisMatch> FaceTecAbisMatches { get; set; }

    /// <summary>
    /// Adds an anonymous function to be executed after the next save of changes, inside the same database transaction.
    /// Useful in cases where unexpected errors could happen during a transaction, causing the database commit to fail and all database-related updates to be lost.
    /// </summary>
    public void AddPostSaveChangesAction(Action a)
    {
        // The action does not run here; it waits for the next SaveChanges or SaveChangesAsync on
        // this context, runs once, and is then removed from the queue.
        postSaveChangesActions.Add(a);
    }

    public override async Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
    {
        // The token travels inside RunOption, so every inner step receives it.
        return await saveChangesAsync(acceptAllChangesOnSuccess, RunOption.Async(cancellationToken));
    }

    public override int SaveChanges(bool acceptAllChangesOnSuccess)
    {
        // Runs the same method with RunOption.Sync, where each inner step takes its synchronous
        // branch, and EnsureCompleted returns the result of the task it produces.
        return saveChangesAsync(acceptAllChangesOnSuccess, RunOption.Sync).EnsureCompleted();
    }

    /// <summary>
    /// With an empty queue it performs a single plain save. Otherwise it opens a transaction,
    /// saves, runs the actions, saves again, commits and returns the total entry count.
    /// </summary>
    private async Task<int> saveChangesAsync(bool acceptAllChangesOnSuccess, RunOption runop)
    {
        if (postSaveChangesActions.Count == 0)
        {
            // No queued actions, so no explicit transaction is opened here and the base save runs
            // on its own.
            var t = baseSaveChangesAsync(acceptAllChangesOnSuccess, runop);
            // Task implements IDisposable, and the using block disposes it once its result has
            // been read.
            using (t)
            {
                if (runop.IsAsync)
                {
                    return await t.ConfigureAwait(false);
                }
                else
                {
                    return t.EnsureCompleted();
                }
            }
        }
        else
        {
            // Nested transactions are refused because this method must begin and commit its own;
            // the throw happens before the try block, so in that case the queued actions stay
            // queued.
            if (this.Database.CurrentTransaction != null)
            {
                throw new InvalidOperationException();
            }

            // Running total across both saves; for example, if the first save writes 3 entries and
            // the actions cause 1 more, the method returns 4.
            var entryCount = 0;
            try
            {
                // Disposing a transaction that was never committed rolls it back, so any exception
                // before Commit discards both saves.
                using var transaction = runop.IsAsync
                    ? await this.Database.BeginTransactionAsync(runop.CancellationToken)
                    : this.Database.BeginTransaction();

                {
                    // First save writes the pending changes so that the actions run against
                    // persisted rows, still uncommitted, inside this transaction.
                    var t = baseSaveChangesAsync(acceptAllChangesOnSuccess, runop);
                    using (t)
                    {
                        if (runop.IsAsync)
                        {
                            entryCount += await t.ConfigureAwait(false);
                        }
                        else
                        {
                            entryCount += t.EnsureCompleted();
                        }
                    }
                }

                // Actions run in the order they were queued; if one throws, the transaction is
                // rolled back on disposal and the first save is undone along with everything else.
                foreach (var a in postSaveChangesActions)
                {
                    a();
                }

                {
                    // Second save persists any changes the actions made to tracked entities; it
                    // contributes 0 to the count if they made none.
                    var t = baseSaveChangesAsync(acceptAllChangesOnSuccess, runop);
                    using (t)
                    {
                        if (runop.IsAsync)
                        {
                            entryCount += await t.ConfigureAwait(false);
                        }
                        else
                        {
                            entryCount += t.EnsureCompleted();
                        }
                    }
                }

                // Commit is the only point at which the changes become durable; up to this line
                // everything can still roll back.
                if (runop.IsAsync)
                {
                    await transaction.CommitAsync(runop.CancellationToken);
                }
                else
                {
                    transaction.Commit();
                }

                return entryCount;
            }
            finally
            {
                // Clearing in finally drops the queue after success or failure, so actions from a
                // failed save are not retried on the next one.
                postSaveChangesActions.Clear();
            }
        }
    }

    /// <summary>
    /// Bridges to the engine's save; in sync mode it calls the blocking base method, so the task it
    /// returns is already complete.
    /// </summary>
    private async Task<int> baseSaveChangesAsync(bool acceptAllChangesOnSuccess, RunOption runop)
    {
        if (runop.IsAsync)
        {
            return await base.SaveChangesAsync(acceptAllChangesOnSuccess, runop.CancellationToken);
        }
        else
        {
            return base.SaveChanges(acceptAllChangesOnSuccess);
        }
    }
}
