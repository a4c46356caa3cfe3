/*
 * Adds four nullable e-mail address columns and records the full entity model as it stands once
 * those columns exist. The columns go to the sign-rule participant table, the observer table and,
 * twice, the flow-action table. Up adds the four columns and Down drops the same four, so rolling
 * back discards any addresses stored since. FlowActions gets two columns because it holds several
 * flow-action subtypes in one table: Approver maps its EmailAddress to EmailAddress, while Signer
 * maps its own to Signer_EmailAddress. BuildTargetModel restates every entity, key, index and
 * relationship of the context as strings, and EF Core exposes that as this migration's target
 * model.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Migrations
{
    /// <summary>
    /// Ties the migration to AppDbContext, so EF Core lists and applies it only when migrating that
    /// context's database.
    /// </summary>
    [DbContext(typeof(Melsano.Signer.Site.Entities.AppDbContext))]
    [Migration("20191113142453_ParticipantEmail")]
    public class ParticipantEmail : Migration
    {
        /// <summary>
        /// Each column is nullable, so rows already in these tables simply hold NULL and no default
        /// value has to be supplied. maxLength 200 makes the SQL Server column nvarchar(200) rather
        /// than nvarchar(max). It matches the HasMaxLength(200) calls in BuildTargetModel; if the
        /// two drifted apart, the next generated migration would contain an AlterColumn.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Backs the optional EmailAddress property of SignRuleUser shown in the target model.
            migrationBuilder.AddColumn<string>(
                name: "EmailAddress",
                table: "SignRuleUsers",
                maxLength: 200,
                nullable: true);

            // Backs the optional EmailAddress property of Observer.
            migrationBuilder.AddColumn<string>(
                name: "EmailAddress",
                table: "Observers",
                maxLength: 200,
                nullable: true);

            // FlowActions stores FlowAction, Approver, SignRule and Signer rows together, told
            // apart by Discriminator. This column backs Approver.EmailAddress, so rows of the
            // other types carry NULL here.
            migrationBuilder.AddColumn<string>(
                name: "EmailAddress",
                table: "FlowActions",
                maxLength: 200,
                nullable: true);

            // Signer has its own EmailAddress property, and the target model maps it to this
            // prefixed column with HasColumnName. Approver and Signer addresses therefore sit in
            // separate columns of the same rows. Renaming either column without changing that
            // mapping would leave a subtype reading the wrong column.
            migrationBuilder.AddColumn<string>(
                name: "Signer_EmailAddress",
                table: "FlowActions",
                maxLength: 200,
                nullable: true);
        }

        /// <summary>
        /// Undoes Up column by column. None of the four columns is part of an index or key in the
        /// target model, so no index has to be dropped first and the order of the drops does not
        /// matter.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "EmailAddress",
                table: "SignRuleUsers");

            migrationBuilder.DropColumn(
                name: "EmailAddress",
                table: "Observers");

            migrationBuilder.DropColumn(
                name: "EmailAddress",
                table: "FlowActions");

            // Removes the storage behind Signer.EmailAddress; after rollback, the model of the
            // previous migration applies again.
            migrationBuilder.DropColumn(
                name: "Signer_EmailAddress",
                table: "FlowActions");
        }

        /// <summary>
        /// Describes the whole model after this migration, naming entity types by string. This copy
        /// is what EF Core uses as the migration's target model; it is not read from the current
        /// entity classes, so later edits to those classes leave it unchanged. The first run of
        /// Entity calls sets properties, keys, indexes, tables and discriminators. A second run,
        /// starting again at ApplicationKey, adds the relationships. An entity name that appears
        /// twice configures the same entity type in two passes.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Model-wide settings. When EF Core builds key and index names, it shortens any name
            // longer than 128 characters. Integer keys generated on add default to SQL Server
            // IDENTITY columns.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.3-servicing-35854")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Root of a table-per-hierarchy mapping. Agent, Application and User rows all live in
            // Agents, and Discriminator holds "Agent", "Application" or "User" to pick the CLR
            // type each row is loaded as. The properties declared by Application and User further
            // down are therefore also columns of Agents.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Agent", b =>
                {
                    // Guid keys are marked generated on add but carry no identity annotation. EF
                    // Core assigns the value itself when an entity is added; the database does not
                    // generate it.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    // Required and unbounded. EF Core writes it from the entity's type on insert
                    // and filters on it when querying a subtype.
                    b.Property<string>("Discriminator")
                        .IsRequired();

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<int>("RootRoleFlags");

                    b.HasKey("Id");

                    b.ToTable("Agents");

                    b.HasDiscriminator<string>("Discriminator").HasValue("Agent");
                });

            // A key belongs to one Application through ApplicationId. The relationship is declared
            // in the second run with cascade delete, and this table's index on ApplicationId
            // serves that foreign key.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.ApplicationKey", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("ApplicationId");

                    // Optional and capped at 40 characters; Hash is optional too, so a key row may
                    // hold either, both or neither.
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

                    b.HasIndex("ApplicationId");

                    b.ToTable("ApplicationKeys");
                });

            // The only link to another table is the optional SignatureImageId, so a certificate
            // can exist without an image.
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

                    // Nullable, so a certificate that has not been used yet can carry no date.
                    b.Property<DateTime?>("LastUsedDateUtc");

                    b.Property<string>("SerialNumber")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<Guid?>("SignatureImageId");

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

            // FolderId is nullable, so a document can sit outside any folder. CreatedById,
            // SignedDocumentId and SubscriptionId are required. Each foreign key has its own
            // index, and Key is indexed for lookups by that string.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Document", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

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

                    // Being unique, this index turns the SignedDocument link into one-to-one: two
                    // documents cannot reference the same signed document, and a second insert
                    // with an already-used SignedDocumentId fails.
                    b.HasIndex("SignedDocumentId")
                        .IsUnique();

                    b.HasIndex("SubscriptionId");

                    b.ToTable("Documents");
                });

            // Each file row belongs to one Document and one creating Agent, both required.
            // Deleting either one deletes the file row through the cascades declared further down.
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

            // Links a user to a document. The three nullable ids each point at a FlowActions row
            // of one subtype (Approver, SignRule or Signer), per the relationships further down,
            // and any of them may be NULL.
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

                    // Allows at most one row per document and user. Adding the same user to the
                    // same document twice fails at the database.
                    b.HasIndex("DocumentId", "UserId")
                        .IsUnique();

                    b.ToTable("DocumentUsers");
                });

            // Code has no length and is not required, so it becomes a nullable nvarchar(max). The
            // counters and the expiry date are plain columns with no constraint on their values.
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

                    // Serves lookups by user and flow action together. The separate FlowActionId
                    // index serves the foreign key alone.
                    b.HasIndex("UserId", "FlowActionId");

                    b.ToTable("ElectronicSignatureAuthenticationCodes");
                });

            // Root of the second table-per-hierarchy mapping: FlowAction, Approver, SignRule and
            // Signer share FlowActions. Approver and Signer both declare EmailAddress and UserId,
            // and SignRule and Signer both declare AllowElectronicSignature and ShouldNotarize.
            // The Signer mapping further down gives those four Signer properties columns with a
            // Signer_ prefix.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.FlowAction", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("CreationDateUtc");

                    b.Property<string>("Discriminator")
                        .IsRequired();

                    b.Property<Guid>("DocumentId");

                    b.Property<DateTime?>("PendingDateUtc");

                    // Required and capped at 3 characters; the model sets no check on which codes
                    // are allowed.
                    b.Property<string>("StatusCode")
                        .IsRequired()
                        .HasMaxLength(3);

                    b.Property<int>("Step");

                    b.Property<DateTime>("UpdateDateUtc");

                    b.HasKey("Id");

                    b.HasIndex("DocumentId");

                    b.ToTable("FlowActions");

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

                    b.Property<Guid?>("ParentFolderId");

                    b.Property<Guid>("SubscriptionId");

                    b.Property<DateTime>("UpdateDateUtc");

                    b.HasKey("Id");

                    b.HasIndex("ParentFolderId");

                    b.HasIndex("SubscriptionId");

                    b.ToTable("Folders");
                });

            // Stores a user's role flags for one folder.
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

                    // Allows at most one access row per folder and user, so changing a user's
                    // rights means updating that row rather than adding a second one.
                    b.HasIndex("FolderId", "UserId")
                        .IsUnique();

                    b.ToTable("FolderAccesses");
                });

            // Content and Recipient are required but unbounded, giving nvarchar(max) NOT NULL.
            // DocumentId, UserId and SendDateUtc are nullable, so a notification need not belong
            // to a document or user, and it can exist before it is sent.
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

            // Ties a user to a document. Deleting the document cascades to this row; deleting the
            // user is refused while the row exists.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Observer", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("DocumentId");

                    // Column added by this migration: optional and capped at 200 characters,
                    // matching AddColumn in Up.
                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200);

                    b.Property<Guid>("UserId");

                    b.HasKey("Id");

                    b.HasIndex("DocumentId");

                    b.HasIndex("UserId");

                    b.ToTable("Observers");
                });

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

            // One participant of a SignRule, with optional evidence, notarization and signature
            // details that stay NULL until set.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignRuleUser", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    // Column added by this migration, matching AddColumn in Up.
                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200);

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

            // Principal side of the one-to-one link with Document; the foreign key sits on
            // Document.SignedDocumentId.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignedDocument", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CMSStorageId")
                        .HasMaxLength(200);

                    b.Property<DateTime>("DateUtc");

                    // A byte array that is both a concurrency token and regenerated on every
                    // insert and update is EF Core's row-version shape, filled in by SQL Server.
                    // EF Core adds the loaded value to the WHERE of its updates and deletes. If
                    // another writer changed the row in between, zero rows match and SaveChanges
                    // throws DbUpdateConcurrencyException.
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

            // Alias, Identifier and Name are all optional. OwnerId and ParentSubscriptionId are
            // nullable links, each held unique by a filtered index.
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

                    // SQL Server treats NULLs as equal in a unique index, so without the filter
                    // only one subscription could have no owner. The filter limits uniqueness to
                    // rows that have an owner. The same index backs the one-to-one Owner
                    // relationship declared later.
                    b.HasIndex("OwnerId")
                        .IsUnique()
                        .HasFilter("[OwnerId] IS NOT NULL");

                    // Any number of subscriptions may have no parent, but no two may name the same
                    // parent.
                    b.HasIndex("ParentSubscriptionId")
                        .IsUnique()
                        .HasFilter("[ParentSubscriptionId] IS NOT NULL");

                    b.ToTable("Subscriptions");
                });

            // Uses an int IDENTITY key, unlike the Guid-keyed site entities.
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

                    // Allows at most one access row per agent and subscription. SubscriptionId
                    // also has its own index for the foreign key.
                    b.HasIndex("AgentId", "SubscriptionId")
                        .IsUnique();

                    b.ToTable("SubscriptionAccess");
                });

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

            // A closed generic entity from the engine library. The full type name, with all its
            // type arguments, is the entity's name in this model.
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

                    // EntityTypeCode and TypeCode are required short codes (3 and 8 characters).
                    // AgentId and SubscriptionId are nullable, so an event can be recorded without
                    // either.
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

                    // Serves finding all events for one entity by its type code and id, in that
                    // column order.
                    b.HasIndex("EntityTypeCode", "EntityId");

                    b.ToTable("Events");
                });

            // AccessJson is unbounded and optional. EmailAddress and ClaimCode are required.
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

                    // A claim code identifies at most one invite; inserting a duplicate code
                    // fails.
                    b.HasIndex("ClaimCode")
                        .IsUnique();

                    b.HasIndex("SubscriptionId");

                    b.ToTable("Invites");
                });

            // Stores one row per verified nonce digest with its verification time. There is no
            // index on NonceDigest, so lookups by digest scan the table.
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

            // Entity from ASP.NET Core Data Protection's EF Core store; each row holds one key as
            // XML.
            modelBuilder.Entity("Microsoft.AspNetCore.DataProtection.EntityFrameworkCore.DataProtectionKey", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("FriendlyName");

                    b.Property<string>("Xml");

                    b.HasKey("Id");

                    b.ToTable("DataProtectionKeys");
                });

            // Subtype of Agent, stored in Agents with Discriminator "Application". GrantAppId,
            // IsDeleted and SubscriptionId become Agents columns that User rows leave empty.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Application", b =>
                {
                    b.HasBaseType("Melsano.Signer.Site.Entities.Agent");

                    b.Property<string>("GrantAppId");

                    b.Property<bool>("IsDeleted");

                    b.Property<Guid?>("SubscriptionId");

                    // Names must be unique within a subscription, but only among rows that have a
                    // subscription and are not deleted. For example, two applications called "A"
                    // in one subscription conflict; if one has IsDeleted = 1, the pair is allowed,
                    // so a deleted name can be reused.
                    b.HasIndex("SubscriptionId", "Name")
                        .IsUnique()
                        .HasFilter("[SubscriptionId] IS NOT NULL AND [Name] IS NOT NULL AND [IsDeleted] = 0");

                    b.HasDiscriminator().HasValue("Application");
                });

            // Subtype of Agent with Discriminator "User". Its columns also sit in Agents, where
            // Application rows hold NULL.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.User", b =>
                {
                    b.HasBaseType("Melsano.Signer.Site.Entities.Agent");

                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200);

                    b.Property<string>("Identifier")
                        .IsRequired()
                        .HasMaxLength(11);

                    b.Property<int?>("MostRecentAcceptedTermsOfUseVersionId");

                    b.Property<string>("Subject")
                        .IsRequired()
                        .HasMaxLength(200);

                    // Non-unique index on the user's address; this column already existed and is
                    // not touched by Up.
                    b.HasIndex("EmailAddress");

                    // Identifier is required on User, but Agents also holds Application rows with
                    // NULL there. The filter keeps uniqueness to rows that have a value, so any
                    // number of applications can coexist.
                    b.HasIndex("Identifier")
                        .IsUnique()
                        .HasFilter("[Identifier] IS NOT NULL");

                    b.HasIndex("MostRecentAcceptedTermsOfUseVersionId");

                    b.HasIndex("Name");

                    // Same filtered uniqueness as Identifier: one user per Subject, with
                    // Application rows excluded by their NULL.
                    b.HasIndex("Subject")
                        .IsUnique()
                        .HasFilter("[Subject] IS NOT NULL");

                    b.HasDiscriminator().HasValue("User");
                });

            // Subtype of FlowAction. Its EmailAddress and UserId use the unprefixed column names,
            // which is why Signer's same-named properties are renamed.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Approver", b =>
                {
                    b.HasBaseType("Melsano.Signer.Site.Entities.FlowAction");

                    // Backed by the FlowActions.EmailAddress column added in Up.
                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200);

                    // Declared as a non-nullable Guid, but SignRule and Signer rows in the same
                    // table carry no value for this column.
                    b.Property<Guid>("UserId");

                    b.HasIndex("UserId");

                    // Subtypes repeat the root's table name: a single table for the whole
                    // hierarchy.
                    b.ToTable("FlowActions");

                    b.HasDiscriminator().HasValue("Approver");
                });

            // SignRule's AllowElectronicSignature and ShouldNotarize keep their plain column
            // names; Signer's copies are renamed.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignRule", b =>
                {
                    b.HasBaseType("Melsano.Signer.Site.Entities.FlowAction");

                    b.Property<bool>("AllowElectronicSignature");

                    b.Property<int>("NumberRequiredSignatures");

                    b.Property<bool>("ShouldNotarize");

                    b.ToTable("FlowActions");

                    b.HasDiscriminator().HasValue("SignRule");
                });

            // Subtype of FlowAction whose properties clashing with sibling types are moved to
            // Signer_-prefixed columns. IsElectronic, the evidence and notarization fields and the
            // other unshared properties keep their own names.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Signer", b =>
                {
                    b.HasBaseType("Melsano.Signer.Site.Entities.FlowAction");

                    // Separate from SignRule's AllowElectronicSignature column, so the two
                    // subtypes never read each other's value.
                    b.Property<bool>("AllowElectronicSignature")
                        .HasColumnName("Signer_AllowElectronicSignature");

                    // Backed by the FlowActions.Signer_EmailAddress column added in Up.
                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200)
                        .HasColumnName("Signer_EmailAddress");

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

                    // Separate from Approver's UserId column. The index below is therefore on
                    // Signer_UserId.
                    b.Property<Guid>("UserId")
                        .HasColumnName("Signer_UserId");

                    b.HasIndex("UserId");

                    b.ToTable("FlowActions");

                    b.HasDiscriminator().HasValue("Signer");
                });

            // Relationships start here. Cascade adds ON DELETE CASCADE to the foreign key.
            // Restrict makes the database refuse to delete a principal while dependents still
            // point at it. Optional links with no OnDelete get EF Core's default behavior for
            // optional relationships.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.ApplicationKey", b =>
                {
                    // Deleting an Application deletes its keys.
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

            // Deleting a User who created documents, or a Subscription that still holds documents,
            // is refused while those documents exist. Deleting a Folder is not cascaded, because
            // FolderId is optional and no OnDelete is set.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Document", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.User", "CreatedBy")
                        .WithMany("CreatedDocuments")
                        .HasForeignKey("CreatedById")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Melsano.Signer.Site.Entities.Folder", "Folder")
                        .WithMany("Documents")
                        .HasForeignKey("FolderId");

                    // Document holds the foreign key, so SignedDocument is the principal. Deleting
                    // a SignedDocument deletes its Document, which in turn cascades to that
                    // document's files, document users, flow actions and observers.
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
                    // Deleting the creating Agent deletes its document files.
                    b.HasOne("Melsano.Signer.Site.Entities.Agent", "CreatedBy")
                        .WithMany()
                        .HasForeignKey("CreatedById")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.Document", "Document")
                        .WithMany("Files")
                        .HasForeignKey("DocumentId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // The three flow-action links are optional with no OnDelete. The document link
            // cascades, while the user link is restricted, so a user cannot be removed while still
            // listed on a document.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.DocumentUser", b =>
                {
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

            // Codes go with their flow action, so deleting a document removes them too, through
            // Document to FlowAction to code. Deleting a user who still has codes is refused.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.ElectronicSignatureAuthenticationCode", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.FlowAction", "FlowAction")
                        .WithMany()
                        .HasForeignKey("FlowActionId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            // Every flow action of every subtype is owned by one document and deleted with it.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.FlowAction", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Document", "Document")
                        .WithMany("FlowActions")
                        .HasForeignKey("DocumentId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Optional self-reference: a folder may have a parent folder, and the model sets no
            // delete behavior for it.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Folder", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Folder", "ParentFolder")
                        .WithMany()
                        .HasForeignKey("ParentFolderId");

                    // Deleting a subscription deletes its folders, and through them their folder
                    // accesses.
                    b.HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Access rows go with their folder, but a user who still has folder access cannot be
            // deleted.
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

            // Both links are optional with no OnDelete, so a notification can outlive
            // neither-nor-both of its targets only as EF Core's optional-relationship default
            // allows.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Notification", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Document", "Document")
                        .WithMany("Notifications")
                        .HasForeignKey("DocumentId");

                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany("Notifications")
                        .HasForeignKey("UserId");
                });

            // Observers go with their document, while a user who still observes a document cannot
            // be deleted.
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

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Setting", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Agent", "Agent")
                        .WithMany()
                        .HasForeignKey("AgentId");
                });

            // Participants go with their SignRule, while a user still named as a participant
            // cannot be deleted.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignRuleUser", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.SignRule", "SignRule")
                        .WithMany("SignRuleUsers")
                        .HasForeignKey("SignRuleId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany("SignRuleUsers")
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            // Deleting a user deletes that user's signature images. A Certificate pointing at such
            // an image has an optional link with no OnDelete.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignatureImage", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Both links cascade, so removing either the terms version or the user removes the
            // signed record.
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

            // One-to-one with no navigation back from User. The foreign key lives on
            // Subscription.OwnerId, whose filtered unique index keeps each user owning at most one
            // subscription.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Subscription", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.User", "Owner")
                        .WithOne()
                        .HasForeignKey("Melsano.Signer.Site.Entities.Subscription", "OwnerId");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.SubscriptionAccess", b =>
                {
                    // No navigation on SubscriptionAccess for this link; Agent reaches these rows
                    // through its AppSubscriptions collection. Deleting an agent deletes its
                    // access rows.
                    b.HasOne("Melsano.Signer.Site.Entities.Agent")
                        .WithMany("AppSubscriptions")
                        .HasForeignKey("AgentId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // A subscription that still has access rows cannot be deleted.
                    b.HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            // AgentId is optional with no OnDelete. A subscription that still has events cannot be
            // deleted.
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

            // Invites go with their inviting agent, while a subscription that still has invites
            // cannot be deleted.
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

            // Declared on the Application subtype but stored in Agents.SubscriptionId. A
            // subscription that still has applications cannot be deleted.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Application", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            // Optional link to the terms version a user last accepted; NULL means none is
            // recorded.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.User", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.TermsOfUseVersion", "MostRecentAcceptedTermsOfUseVersion")
                        .WithMany()
                        .HasForeignKey("MostRecentAcceptedTermsOfUseVersionId");
                });

            // Approver rows cascade from their user. Compare Signer below, whose link is
            // restricted.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Approver", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany("Approvers")
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Uses the Signer_UserId column. A user with signer rows cannot be deleted, whereas
            // that user's approver rows would be removed.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Signer", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany("Signers")
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Restrict);
                });
        }
    }
}
