/*
 * Moves the database schema one step and records the model that results, for an Entity Framework
 * Core context that stores its data in SQL Server. Up adds two nullable evidence columns, one
 * string of up to 44 characters and one of unbounded length, to both SignRuleUsers and
 * FlowActions, and Down drops exactly those four columns again. BuildTargetModel does not touch
 * the database. It describes every entity, key, index and relationship as they stand once Up has
 * run, and the migrations tooling reads that description through the migration's target model. Up
 * and Down must stay exact mirrors, so a column added in one has to be removed in the other, and
 * the target model has to list the same columns with the same lengths.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Migrations
{
    /// <summary>
    /// DbContext ties the migration to AppDbContext, so only that context applies it. The Migration
    /// id is the key recorded in the history table, and migrations run in ascending order of their
    /// ids.
    /// </summary>
    [DbContext(typeof(AppDbContext))]
    [Migration("20190927203521_SignatureEvidences")]
    public class SignatureEvidences : Migration
    {
        /// <summary>
        /// Adds the columns as nullable, so rows already in both tables take NULL and no default
        /// value or backfill is needed for the ALTER to succeed on populated tables.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // 44 characters is exactly the Base64 length of a 32-byte value: 32 bytes make 11
            // groups of 3, the last one padded, and 11 × 4 = 44. The target model below sets the
            // same limit on SignRuleUser and Signer.
            migrationBuilder.AddColumn<string>(
                name: "EvidencesSha256",
                table: "SignRuleUsers",
                maxLength: 44,
                nullable: true);

            // No maxLength is given, so on SQL Server the column becomes nvarchar(max) rather than
            // a bounded nvarchar.
            migrationBuilder.AddColumn<string>(
                name: "EvidencesStorageId",
                table: "SignRuleUsers",
                nullable: true);

            // FlowActions is the one table shared by FlowAction, Approver, SignRule and Signer,
            // told apart by Discriminator. Only Signer maps these two columns, so Approver and
            // SignRule rows keep them NULL.
            migrationBuilder.AddColumn<string>(
                name: "EvidencesSha256",
                table: "FlowActions",
                maxLength: 44,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "EvidencesStorageId",
                table: "FlowActions",
                nullable: true);
        }

        /// <summary>
        /// Reverses Up by dropping the four columns. Any values stored in them are lost, and
        /// running Up again brings them back empty.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "EvidencesSha256",
                table: "SignRuleUsers");

            migrationBuilder.DropColumn(
                name: "EvidencesStorageId",
                table: "SignRuleUsers");

            migrationBuilder.DropColumn(
                name: "EvidencesSha256",
                table: "FlowActions");

            migrationBuilder.DropColumn(
                name: "EvidencesStorageId",
                table: "FlowActions");
        }

        /// <summary>
        /// Describes the full model after this migration, entity by entity. Scalar properties, keys
        /// and indexes come first, and then, from the ApplicationKey block onward, the
        /// relationships. Properties are named by string, so they must match the entity members and
        /// column names that AppDbContext maps.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // MaxIdentifierLength 128 matches SQL Server's limit on identifier length. The
            // IdentityColumn strategy makes int keys that are generated on add into IDENTITY
            // columns, as with SubscriptionAccess, TermsOfUseVersion, Event and VerifiedChallenge.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.4-servicing-10062")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Agent is the root of a table-per-hierarchy mapping: Agent, Application and User rows
            // all live in Agents. Discriminator holds "Agent", "Application" or "User" and decides
            // which type EF Core materializes.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Agent", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Discriminator")
                        .IsRequired();

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200);

                    // Stored as a plain int. Any combining of flag values into this number happens
                    // in code outside this model.
                    b.Property<int>("RootRoleFlags");

                    b.HasKey("Id");

                    b.ToTable("Agents");

                    b.HasDiscriminator<string>("Discriminator").HasValue("Agent");
                });

            // Keys belong to an Application through ApplicationId. The relationship section makes
            // them cascade-delete with it.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.ApplicationKey", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("ApplicationId");

                    b.Property<string>("CertificateThumbprint")
                        .HasMaxLength(40);

                    b.Property<DateTime>("DateCreatedUtc");

                    b.Property<DateTime>("DateExpiresUtc");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(100);

                    b.Property<string>("Hash")
                        .HasMaxLength(200);

                    b.HasKey("Id");

                    // Indexes the foreign key, so loading the keys of one application can seek
                    // rather than scan.
                    b.HasIndex("ApplicationId");

                    b.ToTable("ApplicationKeys");
                });

            // SignatureImageId is nullable, so a certificate may exist with no image. The
            // relationship below gives it no delete behavior, which is the default for optional
            // links.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Certificate", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CertificateAuthority")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<string>("HolderIdentifier")
                        .IsRequired()
                        .HasMaxLength(20);

                    b.Property<string>("HolderName")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<string>("HsmKeyId")
                        .HasMaxLength(50);

                    b.Property<DateTime?>("LastUsedDateUtc");

                    b.Property<string>("SerialNumber")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<Guid?>("SignatureImageId");

                    // Same 44-character limit as the evidence hash columns, enough for a 32-byte
                    // value in Base64.
                    b.Property<string>("Thumbprint")
                        .IsRequired()
                        .HasMaxLength(44);

                    b.Property<int>("TotalUses");

                    b.Property<DateTime>("ValidityEndDateUtc");

                    b.Property<DateTime>("ValidityStartDateUtc");

                    b.HasKey("Id");

                    b.HasIndex("SignatureImageId");

                    b.ToTable("Certificates");
                });

            // Central record that folders, files, flow actions, users, observers and notifications
            // point to. Its own links to CreatedBy, Subscription and SignedDocument are set in the
            // relationship section.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Document", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    // 32 characters holds a 16-byte value written as hexadecimal, two characters
                    // per byte. DocumentFile uses the same limit.
                    b.Property<string>("ChecksumMd5")
                        .IsRequired()
                        .HasMaxLength(32);

                    b.Property<Guid>("CreatedById");

                    b.Property<DateTime>("CreationDateUtc");

                    b.Property<long>("FileSize");

                    b.Property<string>("FileStorageId")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<string>("Filename")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<Guid?>("FolderId");

                    b.Property<bool>("HasExternalFlow");

                    b.Property<bool>("IsConcluded");

                    b.Property<bool>("IsDeleted");

                    b.Property<bool>("IsFlowConcluded");

                    b.Property<string>("Key")
                        .IsRequired()
                        .HasMaxLength(20);

                    b.Property<string>("MimeType")
                        .IsRequired()
                        .HasMaxLength(255);

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<string>("NotaryTypeCode")
                        .HasMaxLength(3);

                    b.Property<int?>("NumberOfExtraPagesToNotarize");

                    b.Property<Guid>("SignedDocumentId");

                    b.Property<Guid>("SubscriptionId");

                    b.Property<string>("TypeCode")
                        .HasMaxLength(3);

                    b.Property<DateTime>("UpdateDateUtc");

                    b.HasKey("Id");

                    b.HasIndex("CreatedById");

                    b.HasIndex("FolderId");

                    b.HasIndex("Key");

                    // The unique index on SignedDocumentId makes the link to SignedDocument
                    // one-to-one: no two documents can share a signed document.
                    b.HasIndex("SignedDocumentId")
                        .IsUnique();

                    b.HasIndex("SubscriptionId");

                    b.ToTable("Documents");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.DocumentFile", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("ChecksumMd5")
                        .IsRequired()
                        .HasMaxLength(32);

                    b.Property<Guid>("CreatedById");

                    b.Property<DateTime>("CreationDateUtc");

                    b.Property<Guid>("DocumentId");

                    b.Property<long>("FileSize");

                    b.Property<string>("FileStorageId")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<string>("Filename")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<bool>("IsSigned");

                    b.Property<string>("Key")
                        .IsRequired()
                        .HasMaxLength(20);

                    b.Property<string>("MimeType")
                        .IsRequired()
                        .HasMaxLength(255);

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(3);

                    b.HasKey("Id");

                    b.HasIndex("CreatedById");

                    b.HasIndex("DocumentId");

                    b.HasIndex("Key");

                    b.ToTable("DocumentFiles");
                });

            // Per-user view of a document that records whether the user has pending work and how
            // access was granted. ApproverId, SignRuleId and SignerId are nullable, so any of the
            // three may be absent.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.DocumentUser", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid?>("ApproverId");

                    b.Property<Guid>("DocumentId");

                    b.Property<bool>("IsPending");

                    b.Property<Guid?>("SignRuleId");

                    b.Property<Guid?>("SignerId");

                    b.Property<bool>("UserHasFlowAction");

                    b.Property<bool>("UserHasFolderAccess");

                    b.Property<bool>("UserHasSubscriptionAccess");

                    b.Property<Guid>("UserId");

                    b.HasKey("Id");

                    b.HasIndex("ApproverId");

                    b.HasIndex("SignRuleId");

                    b.HasIndex("SignerId");

                    b.HasIndex("UserId");

                    // Unique on the pair, so each user has at most one DocumentUser row per
                    // document. A second insert for the same pair fails in the database.
                    b.HasIndex("DocumentId", "UserId")
                        .IsUnique();

                    b.ToTable("DocumentUsers");
                });

            // Holds a code with an expiry, an attempt count and a count of SMS sends, tied to one
            // user and one flow action.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.ElectronicSignatureAuthenticationCode", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Code");

                    b.Property<DateTime>("ExpirationDateUtc");

                    b.Property<Guid>("FlowActionId");

                    b.Property<int>("NumberOfAttempts");

                    b.Property<int>("NumberOfSmsSent");

                    b.Property<Guid>("UserId");

                    b.HasKey("Id");

                    b.HasIndex("FlowActionId");

                    // The composite index serves lookups by user and flow action together. It is
                    // not unique, so several codes can exist for the same pair.
                    b.HasIndex("UserId", "FlowActionId");

                    b.ToTable("ElectronicSignatureAuthenticationCodes");
                });

            // Base type stored in FlowActions. Step is an int ordering value, and StatusCode is a
            // code of up to 3 characters that every subtype must fill.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.FlowAction", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("CreationDateUtc");

                    b.Property<string>("Discriminator")
                        .IsRequired();

                    b.Property<Guid>("DocumentId");

                    b.Property<DateTime?>("PendingDateUtc");

                    b.Property<string>("StatusCode")
                        .IsRequired()
                        .HasMaxLength(3);

                    b.Property<int>("Step");

                    b.Property<DateTime>("UpdateDateUtc");

                    b.HasKey("Id");

                    b.HasIndex("DocumentId");

                    b.ToTable("FlowActions");

                    // Rows saved as the base type carry "FlowAction". The Approver, SignRule and
                    // Signer blocks below set their own values in the same column.
                    b.HasDiscriminator<string>("Discriminator").HasValue("FlowAction");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Folder", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("CreationDateUtc");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200);

                    // Nullable self-reference: a folder with no parent sits at the top level of
                    // its subscription.
                    b.Property<Guid?>("ParentFolderId");

                    b.Property<Guid>("SubscriptionId");

                    b.Property<DateTime>("UpdateDateUtc");

                    b.HasKey("Id");

                    b.HasIndex("ParentFolderId");

                    b.HasIndex("SubscriptionId");

                    b.ToTable("Folders");
                });

            // One user's role flags on one folder. Both FolderRoleFlags and SubscriptionRoleFlags
            // are plain ints.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.FolderAccess", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("CreationDateUtc");

                    b.Property<Guid>("FolderId");

                    b.Property<int>("FolderRoleFlags");

                    b.Property<int>("SubscriptionRoleFlags");

                    b.Property<DateTime>("UpdateDateUtc");

                    b.Property<Guid>("UserId");

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    // Unique on (FolderId, UserId), so a user has at most one access row per
                    // folder.
                    b.HasIndex("FolderId", "UserId")
                        .IsUnique();

                    b.ToTable("FolderAccesses");
                });

            // DocumentId and UserId are both optional, so a notification may point to neither.
            // Recipient and Content are required but have no length limit, so both become
            // nvarchar(max).
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Notification", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Content")
                        .IsRequired();

                    b.Property<DateTime>("CreationDateUtc");

                    b.Property<Guid?>("DocumentId");

                    b.Property<bool>("IsContentHtml");

                    b.Property<string>("Recipient")
                        .IsRequired();

                    b.Property<int>("RecipientType");

                    b.Property<DateTime?>("SendDateUtc");

                    b.Property<string>("Subject");

                    b.Property<int>("Type");

                    b.Property<Guid?>("UserId");

                    b.HasKey("Id");

                    b.HasIndex("DocumentId");

                    b.HasIndex("UserId");

                    b.ToTable("Notifications");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Observer", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("DocumentId");

                    b.Property<Guid>("UserId");

                    b.HasKey("Id");

                    b.HasIndex("DocumentId");

                    b.HasIndex("UserId");

                    b.ToTable("Observers");
                });

            // AgentId is nullable, so a setting may belong to no agent. Key and Value are not
            // unique, so nothing in the schema stops two settings with the same Key.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Setting", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid?>("AgentId");

                    b.Property<string>("Key")
                        .IsRequired()
                        .HasMaxLength(100);

                    b.Property<int>("Type");

                    b.Property<string>("Value")
                        .IsRequired()
                        .HasMaxLength(600);

                    b.HasKey("Id");

                    b.HasIndex("AgentId");

                    b.ToTable("Settings");
                });

            // Evidence columns match those added by Up: EvidencesSha256 is capped at 44 characters
            // and EvidencesStorageId is unbounded. Both are nullable.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignRuleUser", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("EvidencesSha256")
                        .HasMaxLength(44);

                    b.Property<string>("EvidencesStorageId");

                    b.Property<bool>("IsElectronic");

                    b.Property<DateTime?>("NotarizationDateUtc");

                    b.Property<string>("NotarizationDescription")
                        .HasMaxLength(250);

                    b.Property<string>("NotarizationStatusCode")
                        .HasMaxLength(3);

                    b.Property<Guid>("SignRuleId");

                    b.Property<DateTime?>("SignatureDateUtc");

                    b.Property<string>("SignatureFieldName")
                        .HasMaxLength(100);

                    b.Property<string>("SigningCertificateThumbprint")
                        .HasMaxLength(44);

                    b.Property<Guid>("UserId");

                    b.HasKey("Id");

                    b.HasIndex("SignRuleId");

                    b.HasIndex("UserId");

                    b.ToTable("SignRuleUsers");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignatureImage", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("ImageStorageId")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<string>("MimeType")
                        .IsRequired()
                        .HasMaxLength(255);

                    b.Property<string>("Name")
                        .HasMaxLength(200);

                    b.Property<Guid>("UserId");

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    b.ToTable("SignatureImages");
                });

            // Linked one-to-one from Document through Document.SignedDocumentId. Deleting a
            // SignedDocument cascades to its Document.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignedDocument", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CMSStorageId")
                        .HasMaxLength(200);

                    b.Property<DateTime>("DateUtc");

                    // A byte[] concurrency token whose value the database sets on every insert and
                    // update maps to SQL Server rowversion. An update built on a stale Timestamp
                    // matches no row, and EF Core then throws DbUpdateConcurrencyException.
                    b.Property<byte[]>("Timestamp")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    b.HasKey("Id");

                    b.ToTable("SignedDocuments");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignedTermsOfUse", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("CreationDateUtc");

                    b.Property<string>("StorageId")
                        .IsRequired();

                    b.Property<int>("TermsOfUseVersionId");

                    b.Property<Guid>("UserId");

                    b.HasKey("Id");

                    b.HasIndex("TermsOfUseVersionId");

                    b.HasIndex("UserId");

                    b.ToTable("SignedTermsOfUse");
                });

            // OwnerId and ParentSubscriptionId are nullable, so a subscription may have no owner
            // and no parent.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Subscription", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Alias")
                        .HasMaxLength(300);

                    b.Property<DateTime>("CreationDateUtc");

                    b.Property<string>("Identifier")
                        .HasMaxLength(50);

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("Name")
                        .HasMaxLength(300);

                    b.Property<Guid?>("OwnerId");

                    b.Property<Guid?>("ParentSubscriptionId");

                    b.Property<DateTime>("UpdateDateUtc");

                    b.HasKey("Id");

                    // Unique only where OwnerId is not NULL, so one user owns at most one
                    // subscription, while any number of unowned subscriptions can coexist.
                    b.HasIndex("OwnerId")
                        .IsUnique()
                        .HasFilter("[OwnerId] IS NOT NULL");

                    // Unique only where the parent is set, so at most one subscription can name a
                    // given ParentSubscriptionId. Top-level rows with NULL are unaffected.
                    b.HasIndex("ParentSubscriptionId")
                        .IsUnique()
                        .HasFilter("[ParentSubscriptionId] IS NOT NULL");

                    b.ToTable("Subscriptions");
                });

            // Uses an int IDENTITY key, unlike the Guid keys of most entities here. RoleFlags
            // stores the agent's roles in the subscription as an int.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.SubscriptionAccess", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<Guid>("AgentId");

                    b.Property<int>("RoleFlags");

                    b.Property<Guid>("SubscriptionId");

                    b.HasKey("Id");

                    b.HasIndex("SubscriptionId");

                    // Unique on (AgentId, SubscriptionId), so an agent holds a single access row
                    // per subscription.
                    b.HasIndex("AgentId", "SubscriptionId")
                        .IsUnique();

                    b.ToTable("SubscriptionAccess");
                });

            // Int IDENTITY key. Both SignedTermsOfUse and
            // User.MostRecentAcceptedTermsOfUseVersionId point to it.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.TermsOfUseVersion", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<DateTime>("CreationDateUtc");

                    b.Property<string>("StorageId");

                    b.HasKey("Id");

                    b.ToTable("TermsOfUseVersions");
                });

            // Closed generic Event type stored in Events. The long type name is how EF Core
            // identifies the entity. AgentId and SubscriptionId are optional, so an event can
            // record neither.
            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Event<Melsano.Signer.Site.Entities.Subscription, Melsano.Signer.Site.Entities.Agent, Melsano.Signer.Site.Entities.SubscriptionAccess, Melsano.Signer.Api.EventTypes, Melsano.Signer.Api.EntityTypes, Melsano.Signer.Api.Roles, Melsano.Signer.Api.RootRoles>", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<Guid?>("AgentId");

                    b.Property<DateTime>("DateUtc");

                    b.Property<string>("Details")
                        .HasMaxLength(1024);

                    b.Property<Guid>("EntityId");

                    b.Property<string>("EntityTypeCode")
                        .IsRequired()
                        .HasMaxLength(3);

                    b.Property<Guid?>("SubscriptionId");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(8);

                    b.HasKey("Id");

                    b.HasIndex("AgentId");

                    b.HasIndex("SubscriptionId");

                    // Composite index on (EntityTypeCode, EntityId), so the events of one entity
                    // can be found without scanning the table.
                    b.HasIndex("EntityTypeCode", "EntityId");

                    b.ToTable("Events");
                });

            // Closed generic Invite stored in Invites. AccessJson is an unbounded string, and
            // SubscriptionId is optional.
            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Invite<Melsano.Signer.Site.Entities.Subscription, Melsano.Signer.Site.Entities.Agent, Melsano.Signer.Site.Entities.SubscriptionAccess, Melsano.Signer.Api.Authorization.AuthorizationData, Melsano.Signer.Api.Authorization.RootAuthorizationData, Melsano.Signer.Api.EntityTypes, Melsano.Signer.Api.Roles, Melsano.Signer.Api.RootRoles>", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("AccessJson");

                    b.Property<Guid>("AgentId");

                    b.Property<string>("ClaimCode")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<string>("EmailAddress")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<Guid?>("SubscriptionId");

                    b.HasKey("Id");

                    b.HasIndex("AgentId");

                    // The unique ClaimCode means a code identifies exactly one invite. Creating an
                    // invite with a code already in use fails.
                    b.HasIndex("ClaimCode")
                        .IsUnique();

                    b.HasIndex("SubscriptionId");

                    b.ToTable("Invites");
                });

            // Records verified nonce digests of up to 32 characters with the time they were
            // verified. There is no index on NonceDigest, so lookups by digest scan the table.
            modelBuilder.Entity("Melsano.Spa.Engine.Entities.VerifiedChallenge", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<DateTime>("DateVerifiedUtc");

                    b.Property<string>("NonceDigest")
                        .IsRequired()
                        .HasMaxLength(32);

                    b.HasKey("Id");

                    b.ToTable("VerifiedChallenges");
                });

            // Application shares the Agents table, so GrantAppId, IsDeleted and SubscriptionId are
            // nullable columns there, left NULL in User rows.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Application", b =>
                {
                    b.HasBaseType("Melsano.Signer.Site.Entities.Agent");

                    b.Property<string>("GrantAppId");

                    b.Property<bool>("IsDeleted");

                    b.Property<Guid?>("SubscriptionId");

                    // Filtered unique index: only live applications, IsDeleted = 0, compete for a
                    // name within a subscription. For example, after app "A" is marked deleted, a
                    // new "A" can be added to the same subscription.
                    b.HasIndex("SubscriptionId", "Name")
                        .IsUnique()
                        .HasFilter("[SubscriptionId] IS NOT NULL AND [Name] IS NOT NULL AND [IsDeleted] = 0");

                    b.HasDiscriminator().HasValue("Application");
                });

            // User also lives in Agents. Its required properties are enforced by EF Core for User
            // objects, but the shared columns are nullable, because Application and Agent rows
            // leave them empty.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.User", b =>
                {
                    b.HasBaseType("Melsano.Signer.Site.Entities.Agent");

                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200);

                    // Capped at 11 characters. Required for User objects, yet NULL in non-user
                    // rows of Agents.
                    b.Property<string>("Identifier")
                        .IsRequired()
                        .HasMaxLength(11);

                    b.Property<int?>("MostRecentAcceptedTermsOfUseVersionId");

                    b.Property<string>("Subject")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.HasIndex("EmailAddress");

                    // The filter [Identifier] IS NOT NULL keeps the many Application rows with
                    // NULL here from clashing, while still forbidding two users with the same
                    // Identifier.
                    b.HasIndex("Identifier")
                        .IsUnique()
                        .HasFilter("[Identifier] IS NOT NULL");

                    b.HasIndex("MostRecentAcceptedTermsOfUseVersionId");

                    b.HasIndex("Name");

                    // Unique in the same filtered way as Identifier, so Subject identifies at most
                    // one user.
                    b.HasIndex("Subject")
                        .IsUnique()
                        .HasFilter("[Subject] IS NOT NULL");

                    b.HasDiscriminator().HasValue("User");
                });

            // Approver's UserId maps to the plain UserId column of FlowActions, because it is the
            // first subtype to use that name.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Approver", b =>
                {
                    b.HasBaseType("Melsano.Signer.Site.Entities.FlowAction");

                    b.Property<Guid>("UserId");

                    b.HasIndex("UserId");

                    b.ToTable("FlowActions");

                    b.HasDiscriminator().HasValue("Approver");
                });

            // SignRule keeps the unprefixed AllowElectronicSignature and ShouldNotarize columns.
            // Its SignRuleUsers collection is linked in the relationship section.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignRule", b =>
                {
                    b.HasBaseType("Melsano.Signer.Site.Entities.FlowAction");

                    b.Property<bool>("AllowElectronicSignature");

                    b.Property<int>("NumberRequiredSignatures");

                    b.Property<bool>("ShouldNotarize");

                    b.ToTable("FlowActions");

                    b.HasDiscriminator().HasValue("SignRule");
                });

            // Signer shares FlowActions with Approver and SignRule, so the properties whose names
            // clash with theirs get a Signer_ prefix to keep separate columns.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Signer", b =>
                {
                    b.HasBaseType("Melsano.Signer.Site.Entities.FlowAction");

                    // Renamed to Signer_AllowElectronicSignature because SignRule already maps a
                    // column called AllowElectronicSignature.
                    b.Property<bool>("AllowElectronicSignature")
                        .HasColumnName("Signer_AllowElectronicSignature");

                    // Unprefixed, because no other type in the hierarchy maps these names. These
                    // are the FlowActions columns that Up adds.
                    b.Property<string>("EvidencesSha256")
                        .HasMaxLength(44);

                    b.Property<string>("EvidencesStorageId");

                    b.Property<bool>("IsElectronic");

                    b.Property<DateTime?>("NotarizationDateUtc");

                    b.Property<string>("NotarizationDescription")
                        .HasMaxLength(250);

                    b.Property<string>("NotarizationStatusCode")
                        .HasMaxLength(3);

                    b.Property<bool>("ShouldNotarize")
                        .HasColumnName("Signer_ShouldNotarize");

                    b.Property<string>("SignatureFieldName")
                        .HasMaxLength(100);

                    b.Property<string>("SigningCertificateThumbprint")
                        .HasMaxLength(44);

                    // Mapped to Signer_UserId so a Signer's user is kept apart from an Approver's
                    // UserId column.
                    b.Property<Guid>("UserId")
                        .HasColumnName("Signer_UserId");

                    b.HasIndex("UserId");

                    b.ToTable("FlowActions");

                    b.HasDiscriminator().HasValue("Signer");
                });

            // Relationships start here. A Cascade delete removes dependents along with the
            // principal. Restrict makes the database refuse the delete while dependents exist.
            // Optional links with no OnDelete use EF Core's default, which leaves the database
            // constraint without cascade.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.ApplicationKey", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Application", "Application")
                        .WithMany()
                        .HasForeignKey("ApplicationId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Certificate", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.SignatureImage", "SignatureImage")
                        .WithMany()
                        .HasForeignKey("SignatureImageId");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Document", b =>
                {
                    // Restrict: a user who still has created documents cannot be deleted until
                    // those documents are gone. The same pattern recurs for other User and
                    // Subscription links below.
                    b.HasOne("Melsano.Signer.Site.Entities.User", "CreatedBy")
                        .WithMany("CreatedDocuments")
                        .HasForeignKey("CreatedById")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Melsano.Signer.Site.Entities.Folder", "Folder")
                        .WithMany("Documents")
                        .HasForeignKey("FolderId");

                    // One-to-one with the foreign key on Document: deleting the SignedDocument
                    // deletes the Document, and the cascades from Document then remove its files,
                    // flow actions, document users and observers.
                    b.HasOne("Melsano.Signer.Site.Entities.SignedDocument", "SignedDocument")
                        .WithOne("Document")
                        .HasForeignKey("Melsano.Signer.Site.Entities.Document", "SignedDocumentId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription")
                        .WithMany("Documents")
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.DocumentFile", b =>
                {
                    // A file's creator is any Agent, not only a User. Deleting that agent cascades
                    // to the file row.
                    b.HasOne("Melsano.Signer.Site.Entities.Agent", "CreatedBy")
                        .WithMany()
                        .HasForeignKey("CreatedById")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.Document", "Document")
                        .WithMany("Files")
                        .HasForeignKey("DocumentId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.DocumentUser", b =>
                {
                    // Optional links to specific flow-action subtypes: ApproverId, SignRuleId and
                    // SignerId may point to rows in FlowActions, but nothing here requires any of
                    // them to be set.
                    b.HasOne("Melsano.Signer.Site.Entities.Approver", "Approver")
                        .WithMany()
                        .HasForeignKey("ApproverId");

                    b.HasOne("Melsano.Signer.Site.Entities.Document", "Document")
                        .WithMany("DocumentUsers")
                        .HasForeignKey("DocumentId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.SignRule", "SignRule")
                        .WithMany()
                        .HasForeignKey("SignRuleId");

                    b.HasOne("Melsano.Signer.Site.Entities.Signer", "Signer")
                        .WithMany()
                        .HasForeignKey("SignerId");

                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany("DocumentUsers")
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.ElectronicSignatureAuthenticationCode", b =>
                {
                    // Deleting a flow action removes its authentication codes. The link to User is
                    // Restrict, so a user who still has codes cannot be deleted.
                    b.HasOne("Melsano.Signer.Site.Entities.FlowAction", "FlowAction")
                        .WithMany()
                        .HasForeignKey("FlowActionId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.FlowAction", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Document", "Document")
                        .WithMany("FlowActions")
                        .HasForeignKey("DocumentId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Folder", b =>
                {
                    // Optional self-reference with no cascade. Removing a folder does not remove
                    // its child folders in the database.
                    b.HasOne("Melsano.Signer.Site.Entities.Folder", "ParentFolder")
                        .WithMany()
                        .HasForeignKey("ParentFolderId");

                    b.HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.FolderAccess", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Folder", "Folder")
                        .WithMany("FolderAccesses")
                        .HasForeignKey("FolderId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany("FolderAccesses")
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Notification", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Document", "Document")
                        .WithMany("Notifications")
                        .HasForeignKey("DocumentId");

                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany("Notifications")
                        .HasForeignKey("UserId");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Observer", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Document", "Document")
                        .WithMany("Observers")
                        .HasForeignKey("DocumentId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany("Observers")
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            // Optional link to Agent with no OnDelete, so deleting the agent gets no database-side
            // cascade here.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Setting", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Agent", "Agent")
                        .WithMany()
                        .HasForeignKey("AgentId");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignRuleUser", b =>
                {
                    // Deleting a SignRule cascades to its SignRuleUsers, so the evidence columns
                    // stored on those rows go with it.
                    b.HasOne("Melsano.Signer.Site.Entities.SignRule", "SignRule")
                        .WithMany("SignRuleUsers")
                        .HasForeignKey("SignRuleId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany("SignRuleUsers")
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignatureImage", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignedTermsOfUse", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.TermsOfUseVersion", "TermsOfUseVersion")
                        .WithMany()
                        .HasForeignKey("TermsOfUseVersionId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // One-to-one, paired with the filtered unique index on OwnerId. There is no navigation
            // back from User.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Subscription", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.User", "Owner")
                        .WithOne()
                        .HasForeignKey("Melsano.Signer.Site.Entities.Subscription", "OwnerId");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.SubscriptionAccess", b =>
                {
                    // No navigation property on SubscriptionAccess points to the agent. The link
                    // is reached only through Agent.AppSubscriptions, and removing the agent
                    // cascades to its access rows.
                    b.HasOne("Melsano.Signer.Site.Entities.Agent")
                        .WithMany("AppSubscriptions")
                        .HasForeignKey("AgentId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            // The Agent link is optional with no cascade. The Subscription link is Restrict, so a
            // subscription that still has events cannot be deleted.
            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Event<Melsano.Signer.Site.Entities.Subscription, Melsano.Signer.Site.Entities.Agent, Melsano.Signer.Site.Entities.SubscriptionAccess, Melsano.Signer.Api.EventTypes, Melsano.Signer.Api.EntityTypes, Melsano.Signer.Api.Roles, Melsano.Signer.Api.RootRoles>", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Agent", "Agent")
                        .WithMany()
                        .HasForeignKey("AgentId");

                    b.HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            // Invites cascade away with their Agent, but they block deletion of the subscription
            // they point to.
            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Invite<Melsano.Signer.Site.Entities.Subscription, Melsano.Signer.Site.Entities.Agent, Melsano.Signer.Site.Entities.SubscriptionAccess, Melsano.Signer.Api.Authorization.AuthorizationData, Melsano.Signer.Api.Authorization.RootAuthorizationData, Melsano.Signer.Api.EntityTypes, Melsano.Signer.Api.Roles, Melsano.Signer.Api.RootRoles>", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Agent", "Agent")
                        .WithMany()
                        .HasForeignKey("AgentId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Application", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.User", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.TermsOfUseVersion", "MostRecentAcceptedTermsOfUseVersion")
                        .WithMany()
                        .HasForeignKey("MostRecentAcceptedTermsOfUseVersionId");
                });

            // Approver uses Cascade on UserId while Signer, below, uses Restrict: deleting a user
            // removes their Approver rows but fails while any Signer row still points to them.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Approver", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany("Approvers")
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Signer", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany("Signers")
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Restrict);
                });
#pragma warning restore 612, 618
        }
    }
}
