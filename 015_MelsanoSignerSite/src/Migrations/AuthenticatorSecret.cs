/*
 * Adds a nullable AuthenticatorSecret text column of at most 120 characters to the Agents table,
 * and removes it again when the migration is rolled back. Up and Down are exact inverses on that
 * one column, so rolling back throws away any secrets stored in it. BuildTargetModel records the
 * entity model as it stands once the column exists: tables, keys, indexes, inheritance mappings
 * and foreign keys with their delete rules. The two attributes tie the class to AppDbContext and
 * give it the identifier that EF sorts migrations by and writes to its history table once the
 * migration has run.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Migrations
{
    /// <summary>
    /// DbContext makes migration tooling apply this class only for AppDbContext. The Migration
    /// identifier is what a database records as applied, so changing it after deployment would make
    /// an updated database treat the migration as new and try to add the column a second time.
    /// </summary>
    [DbContext(typeof(AppDbContext))]
    [Migration("20191213195909_AuthenticatorSecret")]
    public class AuthenticatorSecret : Migration
    {
        /// <summary>
        /// The column goes on Agents because User, the type that owns AuthenticatorSecret in the
        /// model below, shares that table with Agent and Application through a Discriminator
        /// column. It has to be nullable: Application rows never carry a value, and rows that
        /// already exist when Up runs receive NULL instead of needing a default.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The length 120 matches HasMaxLength(120) on User.AuthenticatorSecret in
            // BuildTargetModel. If the entity configuration and this value drift apart, the next
            // model comparison will produce another migration to reconcile them.
            migrationBuilder.AddColumn<string>(
                name: "AuthenticatorSecret",
                table: "Agents",
                maxLength: 120,
                nullable: true);

        }

        /// <summary>
        /// Drops the column Up added, restoring the Agents shape the previous migration expects;
        /// any authenticator secrets written in the meantime are lost with it.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "AuthenticatorSecret",
                table: "Agents");

        }

        /// <summary>
        /// Builds the model from entity names given as strings rather than CLR types, so it
        /// describes the schema after this migration even if entity classes change later. Migration
        /// tooling compares against this model; nothing in this method runs against the database.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Warnings 612 and 618 concern obsolete members and are silenced for the whole method.
            // 128 is SQL Server's identifier length limit. The IdentityColumn strategy makes
            // integer keys that ask for generated values into database IDENTITY columns; the
            // int-keyed entities further down repeat it on their Id.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.4-servicing-10062")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Root of a table-per-hierarchy mapping. Application and User, declared later with
            // HasBaseType, add their own columns to this same Agents table, and Discriminator
            // holds "Agent", "Application" or "User" to tell the row types apart.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Agent", b =>
                {
                    // A Guid key marked ValueGeneratedOnAdd gets no database default here; EF
                    // generates the value on the client when the entity is added. The same pattern
                    // repeats on the other Guid keys below.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Discriminator")
                        .IsRequired();

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200);

                    // RootRoleFlags is a plain int column; any meaning of its individual bits
                    // lives outside the schema.
                    b.Property<int>("RootRoleFlags");

                    b.HasKey("Id");

                    b.ToTable("Agents");

                    b.HasDiscriminator<string>("Discriminator").HasValue("Agent");
                });

            // Each key row belongs to one Application through ApplicationId. The cascade declared
            // in the relationship section deletes the keys when their application row is deleted.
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

                    // Indexes the foreign key so finding, or cascading over, the keys of one
                    // application does not scan the whole table.
                    b.HasIndex("ApplicationId");

                    b.ToTable("ApplicationKeys");
                });

            // A certificate can point at an optional SignatureImage through SignatureImageId. That
            // relationship gets no delete rule, so the database does not cascade from
            // SignatureImages into this table.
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

            // Document refers to its creating User, an optional Folder, a Subscription and exactly
            // one SignedDocument. Those links and their delete rules are declared in the second
            // half of this method, once every entity and its properties have been set up.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Document", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    // 32 characters is the length of an MD5 digest written as hexadecimal, one
                    // character per four bits (128 / 4 = 32).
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

                    // FolderId is nullable, so a document may sit outside any folder;
                    // Folder.Documents lists only the documents that set it.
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

                    // Key is indexed for lookups but the index is not unique, so the database
                    // allows two documents with the same Key.
                    b.HasIndex("Key");

                    // The unique index on SignedDocumentId turns the relationship to
                    // SignedDocument into one-to-one: inserting a second document that points at
                    // an already-used signed document fails.
                    b.HasIndex("SignedDocumentId")
                        .IsUnique();

                    b.HasIndex("SubscriptionId");

                    b.ToTable("Documents");
                });

            // Mirrors most of Document's file columns, but each row hangs off one Document through
            // DocumentId and carries its own IsSigned flag. Its creator is an Agent rather than
            // specifically a User.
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

                    // Unlike Document.TypeCode, this TypeCode is required, so every file row must
                    // carry a code of up to three characters.
                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(3);

                    b.HasKey("Id");

                    b.HasIndex("CreatedById");

                    b.HasIndex("DocumentId");

                    b.HasIndex("Key");

                    b.ToTable("DocumentFiles");
                });

            // Links a user to a document, with optional references to an Approver, a SignRule and
            // a Signer, plus boolean flags stored as plain columns.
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

                    // Allows at most one row per (DocumentId, UserId) pair; a duplicate insert
                    // fails at the database. The leading DocumentId column also serves lookups by
                    // document, while UserId, which is not leading, has its own index above.
                    b.HasIndex("DocumentId", "UserId")
                        .IsUnique();

                    b.ToTable("DocumentUsers");
                });

            // Stores a code per user and flow action, with expiry time and counters for attempts
            // and SMS messages sent. Code has no length limit, so the column is unbounded.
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

                    // The composite index answers lookups by user, or by user and flow action
                    // together. FlowActionId is indexed separately because it is not the leading
                    // column.
                    b.HasIndex("UserId", "FlowActionId");

                    b.ToTable("ElectronicSignatureAuthenticationCodes");
                });

            // Base of a second table-per-hierarchy mapping: Approver, SignRule and Signer,
            // declared later, store their rows in FlowActions, and Discriminator tells them apart.
            // DocumentId, Step, StatusCode and the date columns are shared by all of them.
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

                    b.HasDiscriminator<string>("Discriminator").HasValue("FlowAction");
                });

            // ParentFolderId refers back to Folders, so folders form a tree. A null value means
            // the folder has no parent.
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

                    // Allows at most one access row per (folder, user). Lookups by folder use this
                    // index's leading column; lookups by user use the separate UserId index.
                    b.HasIndex("FolderId", "UserId")
                        .IsUnique();

                    b.ToTable("FolderAccesses");
                });

            // Content and Recipient are required and unbounded. DocumentId and UserId are both
            // nullable, so a notification can exist tied to neither a document nor a user.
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

            // Observer has a required UserId and an optional EmailAddress. Deleting its document
            // removes the observer, while its user cannot be deleted as long as the observer
            // exists.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Observer", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("DocumentId");

                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200);

                    b.Property<Guid>("UserId");

                    b.HasKey("Id");

                    b.HasIndex("DocumentId");

                    b.HasIndex("UserId");

                    b.ToTable("Observers");
                });

            // Settings are key/value pairs, optionally tied to an Agent. Key is not indexed or
            // unique here, so nothing in the schema stops duplicate keys for the same agent.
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

            // Carries the same signature, evidence and notarization columns as Signer, but in its
            // own table and always under a SignRule. Deleting the SignRule deletes these rows.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignRuleUser", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200);

                    // 44 characters is exactly the Base64 length of a 32-byte SHA-256 digest. 32
                    // bytes form 11 three-byte groups, the last one padded, and each group becomes
                    // 4 characters, giving 11 × 4 = 44.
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

            // SignatureInitialsImage has no owner column of its own. Users reach it through
            // User.SignatureInitialsImageId, and marks reach it through
            // SignatureInitialsMark.SignatureInitialsImageId.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignatureInitialsImage", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("ImageStorageId")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<string>("MimeType")
                        .IsRequired()
                        .HasMaxLength(255);

                    b.HasKey("Id");

                    b.ToTable("SignatureInitialsImages");
                });

            // Places an initials image on a document as a rectangle given by its top-left corner,
            // width and height as doubles. The unit of these numbers is not fixed by the schema.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignatureInitialsMark", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("DocumentId");

                    b.Property<double>("Height");

                    b.Property<bool>("IsStampedOnCMS");

                    b.Property<Guid>("SignatureInitialsImageId");

                    b.Property<double>("TopLeftX");

                    b.Property<double>("TopLeftY");

                    b.Property<double>("Width");

                    b.HasKey("Id");

                    b.HasIndex("DocumentId");

                    b.HasIndex("SignatureInitialsImageId");

                    b.ToTable("SignatureInitialsMarks");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignedDocument", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CMSStorageId")
                        .HasMaxLength(200);

                    b.Property<DateTime>("DateUtc");

                    // A byte[] that is both a concurrency token and regenerated on every add and
                    // update is EF's row-version pattern. EF puts the original value in the WHERE
                    // clause of updates, so if another write changed the row first, no row matches
                    // and SaveChanges throws a concurrency exception instead of overwriting.
                    b.Property<byte[]>("Timestamp")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    b.HasKey("Id");

                    b.ToTable("SignedDocuments");
                });

            // TermsOfUseVersionId is an int because TermsOfUseVersion uses an int IDENTITY key.
            // Each row records one user's acceptance together with a required StorageId.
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

                    // SQL Server counts NULL as a value in a unique index, so without the IS NOT
                    // NULL filter only one subscription could have no owner. With the filter, any
                    // number may have a NULL OwnerId, while a given User can own at most one
                    // subscription.
                    b.HasIndex("OwnerId")
                        .IsUnique()
                        .HasFilter("[OwnerId] IS NOT NULL");

                    b.HasIndex("ParentSubscriptionId")
                        .IsUnique()
                        .HasFilter("[ParentSubscriptionId] IS NOT NULL");

                    b.ToTable("Subscriptions");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.SubscriptionAccess", b =>
                {
                    // An int IDENTITY key, unlike the Guid keys on most other entities, so the
                    // database assigns the value when the row is inserted.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<Guid>("AgentId");

                    b.Property<int>("RoleFlags");

                    b.Property<Guid>("SubscriptionId");

                    b.HasKey("Id");

                    b.HasIndex("SubscriptionId");

                    // At most one access row per agent and subscription; the leading AgentId
                    // column also serves lookups by agent alone.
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

            // A generic entity configured with this program's types. Its name is the full closed
            // generic type name, so changing any type argument makes the next model comparison see
            // a different entity.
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

                    // Serves queries for the events of one entity: first by the three-character
                    // type code, then by the entity's Guid.
                    b.HasIndex("EntityTypeCode", "EntityId");

                    b.ToTable("Events");
                });

            // Stores invitations by email, with AccessJson held as unbounded text. The Agent and
            // Subscription links and their delete rules come in the relationship section below.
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

                    // ClaimCode must be unique across all invites, so an invite can be looked up
                    // by its code alone and two invites cannot share one.
                    b.HasIndex("ClaimCode")
                        .IsUnique();

                    b.HasIndex("SubscriptionId");

                    b.ToTable("Invites");
                });

            // Records NonceDigest values with the time they were verified. The table has no index
            // on NonceDigest, so nothing in the schema enforces uniqueness of a digest.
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

            // Entity type from the ASP.NET Core Data Protection EF Core package. Its rows hold
            // Data Protection keys as XML, which places that key ring in this database.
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

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Application", b =>
                {
                    // Application adds GrantAppId, IsDeleted and SubscriptionId as columns of the
                    // shared Agents table. They are NULL on User rows, which is one reason both
                    // filters below test for NULL.
                    b.HasBaseType("Melsano.Signer.Site.Entities.Agent");

                    b.Property<string>("GrantAppId")
                        .HasMaxLength(36);

                    b.Property<bool>("IsDeleted");

                    b.Property<Guid?>("SubscriptionId");

                    // The filter leaves out soft-deleted rows. For example, if an application with
                    // GrantAppId X is marked IsDeleted = 1, a new application may use X again, but
                    // two live applications with X are rejected.
                    b.HasIndex("GrantAppId")
                        .IsUnique()
                        .HasFilter("[GrantAppId] IS NOT NULL AND [IsDeleted] = 0");

                    // Name comes from the Agent base. Among live applications, a name may appear
                    // only once per subscription. Applications without a subscription fall outside
                    // the filter, so their names need not be unique.
                    b.HasIndex("SubscriptionId", "Name")
                        .IsUnique()
                        .HasFilter("[SubscriptionId] IS NOT NULL AND [Name] IS NOT NULL AND [IsDeleted] = 0");

                    b.HasDiscriminator().HasValue("Application");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.User", b =>
                {
                    b.HasBaseType("Melsano.Signer.Site.Entities.Agent");

                    // The property the new column serves. It has no IsRequired, which matches the
                    // nullable column Up creates.
                    b.Property<string>("AuthenticatorSecret")
                        .HasMaxLength(120);

                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200);

                    // Identifier and Subject are required on User. Because they share the Agents
                    // table with Application rows, though, the columns themselves must allow NULL.
                    b.Property<string>("Identifier")
                        .IsRequired()
                        .HasMaxLength(11);

                    b.Property<int?>("MostRecentAcceptedTermsOfUseVersionId");

                    b.Property<Guid?>("SignatureInitialsImageId");

                    b.Property<string>("Subject")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.HasIndex("EmailAddress");

                    // The IS NOT NULL filter lets Application rows, whose Identifier is NULL,
                    // coexist, while any two users with the same Identifier are rejected. The
                    // Subject index below works the same way.
                    b.HasIndex("Identifier")
                        .IsUnique()
                        .HasFilter("[Identifier] IS NOT NULL");

                    b.HasIndex("MostRecentAcceptedTermsOfUseVersionId");

                    // Indexes the inherited Name column for user lookups; the index is not unique,
                    // so users may share a name.
                    b.HasIndex("Name");

                    b.HasIndex("SignatureInitialsImageId");

                    b.HasIndex("Subject")
                        .IsUnique()
                        .HasFilter("[Subject] IS NOT NULL");

                    b.HasDiscriminator().HasValue("User");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Approver", b =>
                {
                    // Approver lives in FlowActions with plain column names for EmailAddress and
                    // UserId. Signer declares properties with the same names, which is why Signer
                    // renames its own columns.
                    b.HasBaseType("Melsano.Signer.Site.Entities.FlowAction");

                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200);

                    b.Property<Guid?>("SignatureInitialsMarkId");

                    b.Property<Guid>("UserId");

                    b.HasIndex("SignatureInitialsMarkId");

                    b.HasIndex("UserId");

                    b.ToTable("FlowActions");

                    b.HasDiscriminator().HasValue("Approver");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignRule", b =>
                {
                    b.HasBaseType("Melsano.Signer.Site.Entities.FlowAction");

                    // SignRule adds AllowElectronicSignature, NumberRequiredSignatures and
                    // ShouldNotarize as FlowActions columns. They are meaningful only on rows
                    // whose Discriminator is SignRule.
                    b.Property<bool>("AllowElectronicSignature");

                    b.Property<int>("NumberRequiredSignatures");

                    b.Property<bool>("ShouldNotarize");

                    b.ToTable("FlowActions");

                    b.HasDiscriminator().HasValue("SignRule");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Signer", b =>
                {
                    b.HasBaseType("Melsano.Signer.Site.Entities.FlowAction");

                    // AllowElectronicSignature, EmailAddress, ShouldNotarize and UserId also exist
                    // on SignRule or Approver in the same table. The Signer_ column names keep
                    // Signer's values in separate columns instead of sharing theirs. Signer's
                    // other properties have no such clash here and keep their default names.
                    b.Property<bool>("AllowElectronicSignature")
                        .HasColumnName("Signer_AllowElectronicSignature");

                    b.Property<string>("EmailAddress")
                        .HasColumnName("Signer_EmailAddress")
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

                    b.Property<bool>("ShouldNotarize")
                        .HasColumnName("Signer_ShouldNotarize");

                    b.Property<string>("SignatureFieldName")
                        .HasMaxLength(100);

                    b.Property<string>("SigningCertificateThumbprint")
                        .HasMaxLength(44);

                    b.Property<Guid>("UserId")
                        .HasColumnName("Signer_UserId");

                    // This index is on the Signer_UserId column, separate from Approver's index on
                    // UserId.
                    b.HasIndex("UserId");

                    b.ToTable("FlowActions");

                    b.HasDiscriminator().HasValue("Signer");
                });

            // The remaining blocks add foreign keys to entities already declared above. Cascade
            // makes the database delete dependents together with their principal, and Restrict
            // makes the delete fail while dependents exist. Blocks with no OnDelete keep EF's
            // default for optional relationships: EF nulls the key only on tracked dependents, and
            // the database does not cascade.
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
                    // Restrict on both CreatedBy and Subscription means a user or subscription
                    // with documents cannot be deleted until those documents are removed or
                    // reassigned.
                    b.HasOne("Melsano.Signer.Site.Entities.User", "CreatedBy")
                        .WithMany("CreatedDocuments")
                        .HasForeignKey("CreatedById")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Melsano.Signer.Site.Entities.Folder", "Folder")
                        .WithMany("Documents")
                        .HasForeignKey("FolderId");

                    // The key sits on Document, so SignedDocument is the principal. Deleting a
                    // SignedDocument deletes its Document, and that in turn cascades into the
                    // document's files, flow actions, observers and document users.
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
                    // Unlike Document.CreatedBy, which restricts, this link cascades: deleting the
                    // creating Agent row also deletes the files it created.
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
                    // The Approver, SignRule and Signer links are optional with no delete rule.
                    // Deleting a flow action that a DocumentUser still points at succeeds only if
                    // EF is tracking that row and nulls the reference first; otherwise the
                    // database refuses.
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

            // Codes go away with their flow action, but a user who still has codes cannot be
            // deleted.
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

            modelBuilder.Entity("Melsano.Signer.Site.Entities.FlowAction", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Document", "Document")
                        .WithMany("FlowActions")
                        .HasForeignKey("DocumentId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Folder", b =>
                {
                    // The parent link has no delete rule, so the database refuses to delete a
                    // folder that still has child folders unless EF first nulls the ParentFolderId
                    // of tracked children. Deleting the subscription, below, cascades to its
                    // folders.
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

            // Neither link has a delete rule, so deleting a document or user with notifications
            // depends on EF nulling those keys on tracked rows.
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

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Setting", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Agent", "Agent")
                        .WithMany()
                        .HasForeignKey("AgentId");
                });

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

            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignatureImage", b =>
                {
                    // Signature images are deleted together with their user, whereas Certificate's
                    // optional link to them, above, does not cascade.
                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignatureInitialsMark", b =>
                {
                    // Both links restrict: a document or initials image cannot be deleted while a
                    // mark still refers to it.
                    b.HasOne("Melsano.Signer.Site.Entities.Document", "Document")
                        .WithMany()
                        .HasForeignKey("DocumentId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Melsano.Signer.Site.Entities.SignatureInitialsImage", "SignatureInitialsImage")
                        .WithMany()
                        .HasForeignKey("SignatureInitialsImageId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignedTermsOfUse", b =>
                {
                    // Acceptance rows are deleted when either their terms version or their user is
                    // deleted.
                    b.HasOne("Melsano.Signer.Site.Entities.TermsOfUseVersion", "TermsOfUseVersion")
                        .WithMany()
                        .HasForeignKey("TermsOfUseVersionId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Subscription", b =>
                {
                    // A one-to-one link with the foreign key on Subscription. Together with the
                    // filtered unique index on OwnerId, it lets each user own at most one
                    // subscription.
                    b.HasOne("Melsano.Signer.Site.Entities.User", "Owner")
                        .WithOne()
                        .HasForeignKey("Melsano.Signer.Site.Entities.Subscription", "OwnerId");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.SubscriptionAccess", b =>
                {
                    // The dependent side has no navigation back to the agent; from Agent the rows
                    // are reached through AppSubscriptions. Deleting the agent removes its access
                    // rows.
                    b.HasOne("Melsano.Signer.Site.Entities.Agent")
                        .WithMany("AppSubscriptions")
                        .HasForeignKey("AgentId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Event<Melsano.Signer.Site.Entities.Subscription, Melsano.Signer.Site.Entities.Agent, Melsano.Signer.Site.Entities.SubscriptionAccess, Melsano.Signer.Api.EventTypes, Melsano.Signer.Api.EntityTypes, Melsano.Signer.Api.Roles, Melsano.Signer.Api.RootRoles>", b =>
                {
                    // AgentId is optional with no delete rule, while the subscription link
                    // restricts, so a subscription with recorded events cannot be deleted.
                    b.HasOne("Melsano.Signer.Site.Entities.Agent", "Agent")
                        .WithMany()
                        .HasForeignKey("AgentId");

                    b.HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Invite<Melsano.Signer.Site.Entities.Subscription, Melsano.Signer.Site.Entities.Agent, Melsano.Signer.Site.Entities.SubscriptionAccess, Melsano.Signer.Api.Authorization.AuthorizationData, Melsano.Signer.Api.Authorization.RootAuthorizationData, Melsano.Signer.Api.EntityTypes, Melsano.Signer.Api.Roles, Melsano.Signer.Api.RootRoles>", b =>
                {
                    // Invites are deleted with their agent, but an invite that names a
                    // subscription blocks deleting that subscription.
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
                    // Both links are optional with no delete rule, so deleting a terms version or
                    // an initials image still referenced by a user depends on EF nulling the key
                    // first.
                    b.HasOne("Melsano.Signer.Site.Entities.TermsOfUseVersion", "MostRecentAcceptedTermsOfUseVersion")
                        .WithMany()
                        .HasForeignKey("MostRecentAcceptedTermsOfUseVersionId");

                    b.HasOne("Melsano.Signer.Site.Entities.SignatureInitialsImage", "SignatureInitialsImage")
                        .WithMany()
                        .HasForeignKey("SignatureInitialsImageId");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Approver", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.SignatureInitialsMark", "SignatureInitialsMark")
                        .WithMany()
                        .HasForeignKey("SignatureInitialsMarkId");

                    // Approver rows cascade from their user, while the Signer link below
                    // restricts. Deleting a user therefore removes their approvals but fails while
                    // they are still a signer.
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
