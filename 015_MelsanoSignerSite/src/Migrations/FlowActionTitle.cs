/*
 * Adds a nullable Title column of at most 200 characters to the FlowActions table, and drops it
 * again when the migration is rolled back. EF Core runs Up when the database moves forward past
 * this migration and Down when it moves back below it; both touch only that one column.
 * BuildTargetModel describes the entity model as it stands once Up has run. It lists the entity
 * types with their columns, keys and indexes first, then the subtypes that share the Agents and
 * FlowActions tables, and last the relationships and their delete rules. The FlowAction entry
 * there carries the same Title length and optionality that Up creates.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using System;

namespace Melsano.Signer.Site.Migrations
{
    using Entities;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Migrations;

    /// <summary>
    /// Binds the migration to AppDbContext so tooling aimed at that context finds it. EF Core sorts
    /// migrations by the ID in the Migration attribute and writes that ID into the history table
    /// once Up succeeds. Changing the ID makes a database that already applied this migration treat
    /// it as new.
    /// </summary>
    [DbContext(typeof(AppDbContext))]
    [Migration("20200312142904_FlowActionTitle")]
    public class FlowActionTitle : Migration
    {
        /// <summary>
        /// Moves the schema forward. Title is nullable, so rows already in FlowActions get NULL and
        /// need no default value or backfill. A non-nullable column here would need a default for
        /// those existing rows.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // On SQL Server a string with a max length becomes an nvarchar of that length, here
            // nvarchar(200). FlowAction is the base of a table-per-hierarchy mapping, so this one
            // column serves Approver, SignRule and Signer rows alike.
            migrationBuilder.AddColumn<string>(
                name: "Title",
                table: "FlowActions",
                maxLength: 200,
                nullable: true);
        }

        /// <summary>
        /// Reverses Up by dropping the column. Any titles stored since the migration ran are
        /// discarded, and running Up again brings back only an empty column.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "Title",
                table: "FlowActions");
        }

        /// <summary>
        /// Supplies the model as of this migration, independent of the current entity classes,
        /// which may have changed since. The entity types are named by strings rather than CLR
        /// types for that reason. EF Core reads this through the migration's TargetModel when it
        /// needs the model at this point. The lengths, indexes and delete rules below should match
        /// what Up leaves in the database.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Model-wide settings. 128 is the longest identifier EF Core will produce for this
            // model, and longer generated names for keys or indexes are shortened to fit. Integer
            // keys that are generated on add default to SQL Server IDENTITY columns.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.2-servicing-10034")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Agent is the root of a table-per-hierarchy mapping: Agent, Application and User rows
            // all live in Agents. The Discriminator column holds "Agent", "Application" or "User"
            // and tells EF Core which type to build when reading a row. Columns that only a
            // subtype declares are nullable in the shared table.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Agent", b =>
                {
                    // Guid keys marked ValueGeneratedOnAdd get their value from EF Core when the
                    // entity is added, unless one is already set. They are not IDENTITY columns,
                    // unlike the int keys of Invoice, SubscriptionAccess and the other identity
                    // tables further down.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Discriminator")
                        .IsRequired();

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200);

                    // Stored as a plain int with no check constraint, so the schema accepts any
                    // value, including zero and negative numbers.
                    b.Property<int>("RootRoleFlags");

                    b.HasKey("Id");

                    b.ToTable("Agents");

                    b.HasDiscriminator<string>("Discriminator").HasValue("Agent");
                });

            // ApplicationKey rows need an ApplicationId, which is indexed. The relationship
            // defined later cascades, so deleting an Application deletes its keys.
            // CertificateThumbprint and Hash are both optional, and a key may carry either, both
            // or neither.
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

                    b.HasIndex("ApplicationId");

                    b.ToTable("ApplicationKeys");
                });

            // Certificate: the unique index on Thumbprint stops two rows from sharing one, and
            // inserting a duplicate fails in the database rather than in EF Core. HolderIdentifier
            // has a plain, non-unique index, so one holder can have many certificates.
            // SignatureImageId is an optional link to a SignatureImage row.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Certificate", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CertificateAuthority")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<string>("CompanyIdentifier")
                        .HasMaxLength(50);

                    b.Property<string>("CompanyName")
                        .HasMaxLength(200);

                    b.Property<string>("HolderIdentifier")
                        .IsRequired()
                        .HasMaxLength(20);

                    b.Property<string>("HolderName")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<string>("HsmKeyId")
                        .HasMaxLength(50);

                    b.Property<string>("HsmUserId")
                        .HasMaxLength(50);

                    // LastUsedDateUtc is nullable and TotalUses is a required int. The schema does
                    // not tie the two together, so a row can have a use count with no last-used
                    // date.
                    b.Property<DateTime?>("LastUsedDateUtc");

                    b.Property<string>("SerialNumber")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<Guid?>("SignatureImageId");

                    b.Property<string>("SourceTypeCode")
                        .IsRequired()
                        .HasMaxLength(10);

                    b.Property<string>("StorageId")
                        .HasMaxLength(200);

                    b.Property<string>("Thumbprint")
                        .IsRequired()
                        .HasMaxLength(44);

                    b.Property<int>("TotalUses");

                    b.Property<DateTime>("ValidityEndDateUtc");

                    b.Property<DateTime>("ValidityStartDateUtc");

                    b.HasKey("Id");

                    b.HasIndex("HolderIdentifier");

                    b.HasIndex("SignatureImageId");

                    b.HasIndex("Thumbprint")
                        .IsUnique();

                    b.ToTable("Certificates");
                });

            // Document: Key and SignedDocumentId each have their own unique index. The second
            // index makes the link to SignedDocument one-to-one, so no two documents can point at
            // the same signed document. FolderId is nullable, so a document can sit outside any
            // folder.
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

                    // Nullable int, so a missing value and a stored 0 read back differently and
                    // are not interchangeable.
                    b.Property<int?>("NumberOfExtraPagesToNotarize");

                    b.Property<Guid>("SignedDocumentId");

                    b.Property<Guid>("SubscriptionId");

                    b.Property<string>("TypeCode")
                        .HasMaxLength(3);

                    b.Property<DateTime>("UpdateDateUtc");

                    b.HasKey("Id");

                    b.HasIndex("CreatedById");

                    b.HasIndex("FolderId");

                    b.HasIndex("Key")
                        .IsUnique();

                    b.HasIndex("SignedDocumentId")
                        .IsUnique();

                    b.HasIndex("SubscriptionId");

                    b.ToTable("Documents");
                });

            // DocumentFile rows belong to a Document and carry their own Key, which has a unique
            // index of its own. TypeCode is required here, while Document's TypeCode is optional.
            // The cascades defined later remove these rows when either their Document or their
            // creating Agent is deleted.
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

                    b.HasIndex("Key")
                        .IsUnique();

                    b.ToTable("DocumentFiles");
                });

            // DocumentMark: position and size are four doubles, and the schema enforces no unit or
            // range on them. PageNumber is nullable. FlowActionId and SignRuleUserId are optional,
            // so a mark may be tied to its document alone.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.DocumentMark", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("DocumentId");

                    b.Property<Guid?>("FlowActionId");

                    b.Property<double>("Height");

                    // ImageBlobStorageFolderCode, ImageMimeType and ImageStorageId are independent
                    // optional columns. The schema does not require them to be filled together.
                    b.Property<string>("ImageBlobStorageFolderCode")
                        .HasMaxLength(15);

                    b.Property<string>("ImageMimeType")
                        .HasMaxLength(255);

                    b.Property<string>("ImageStorageId")
                        .HasMaxLength(200);

                    b.Property<bool>("IsPrePositioned");

                    b.Property<bool>("IsReadyToBeStamped");

                    b.Property<bool>("IsStampedOnCMS");

                    b.Property<int?>("PageNumber");

                    b.Property<Guid?>("SignRuleUserId");

                    b.Property<double>("TopLeftX");

                    b.Property<double>("TopLeftY");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(15);

                    b.Property<double>("Width");

                    b.HasKey("Id");

                    b.HasIndex("DocumentId");

                    b.HasIndex("FlowActionId");

                    b.HasIndex("SignRuleUserId");

                    b.ToTable("DocumentMarks");
                });

            // DocumentUser: the unique index on (DocumentId, UserId) allows one row per user per
            // document, and a second insert for the same pair fails. ApproverId, SignRuleId and
            // SignerId are separate optional links into FlowActions rows of the matching subtype.
            // The three UserHas flags are stored per row.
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

                    // This single-column UserId index exists alongside the composite index. The
                    // composite index leads with DocumentId, so it cannot serve a seek on UserId
                    // alone.
                    b.HasIndex("UserId");

                    b.HasIndex("DocumentId", "UserId")
                        .IsUnique();

                    b.ToTable("DocumentUsers");
                });

            // ElectronicSignatureAuthenticationCode: the (UserId, FlowActionId) index is not
            // unique, so several codes can exist for the same user and flow action.
            // NumberOfAttempts and NumberOfSmsSent are plain counters with no limit in the schema.
            // Code is an optional string with no length limit.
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

                    b.HasIndex("UserId", "FlowActionId");

                    b.ToTable("ElectronicSignatureAuthenticationCodes");
                });

            // FlowAction is the root of the second hierarchy here: Approver, SignRule and Signer
            // rows share FlowActions, and Discriminator names the type of each row. Step is a
            // required int and StatusCode a required code of up to 3 characters. PendingDateUtc is
            // nullable, while CreationDateUtc and UpdateDateUtc are required.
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

                    // Title is the only entry in this model that Up changes. Its 200-character
                    // limit and optionality match the column added in Up, and every subtype in the
                    // table inherits it.
                    b.Property<string>("Title")
                        .HasMaxLength(200);

                    b.Property<DateTime>("UpdateDateUtc");

                    b.HasKey("Id");

                    b.HasIndex("DocumentId");

                    b.ToTable("FlowActions");

                    b.HasDiscriminator<string>("Discriminator").HasValue("FlowAction");
                });

            // Folder: ParentFolderId is an optional reference to another Folder row, so folders
            // form a tree whose roots have a null parent. SubscriptionId is required, and the
            // relationship defined later cascades from Subscription.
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

            // FolderAccess: the unique index on (FolderId, UserId) allows one access row per user
            // per folder, and that row holds two int flag sets. The separate UserId index serves
            // lookups by user, which the composite index, leading with FolderId, cannot seek on.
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

                    b.HasIndex("FolderId", "UserId")
                        .IsUnique();

                    b.ToTable("FolderAccesses");
                });

            // Invoice has an int IDENTITY key, and its annotation repeats the model-wide default.
            // The unique index on (SubscriptionId, Month, Year) allows one invoice per
            // subscription for each Month and Year pair. For example, a second row with Month 3
            // and the same Year as an existing one fails, while Month 4 is accepted.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Invoice", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("CloseInvoiceJobId");

                    b.Property<string>("DetailsJsonStorageId")
                        .HasMaxLength(200);

                    b.Property<int>("Month");

                    b.Property<string>("StatusCode")
                        .IsRequired()
                        .HasMaxLength(6);

                    b.Property<Guid>("SubscriptionId");

                    // No precision is configured, so EF Core maps this decimal to SQL Server's
                    // default decimal(18,2). Fractional digits beyond the second do not survive a
                    // round trip. Subscription.BillingLimit uses the same mapping.
                    b.Property<decimal>("Value");

                    b.Property<int>("Year");

                    b.HasKey("Id");

                    b.HasIndex("SubscriptionId", "Month", "Year")
                        .IsUnique();

                    b.ToTable("Invoices");
                });

            // InvoiceTotal: the unique index on (InvoiceId, TransactionTypeCode) keeps a single
            // Total per transaction type per invoice. Changing a total means updating that row,
            // because inserting a second row for the same pair fails.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.InvoiceTotal", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("InvoiceId");

                    b.Property<int>("Total");

                    b.Property<string>("TransactionTypeCode")
                        .IsRequired()
                        .HasMaxLength(6);

                    b.HasKey("Id");

                    b.HasIndex("InvoiceId", "TransactionTypeCode")
                        .IsUnique();

                    b.ToTable("InvoiceTotals");
                });

            // Notification: DocumentId and UserId are both optional, so a notification can be tied
            // to neither. Recipient and Content are required strings with no length limit. Subject
            // may be null. SendDateUtc is nullable and independent of the required
            // CreationDateUtc.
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

            // Observer: unlike DocumentUser, there is no unique index on (DocumentId, UserId), so
            // the database accepts the same user as an observer of one document more than once.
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

            // Setting: the unique index on (Key, AgentId) has no filter. SQL Server treats NULLs
            // as equal in a unique index, so each Key can have at most one row with a null
            // AgentId. Each agent can still hold its own row for that same Key.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Setting", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid?>("AgentId");

                    b.Property<string>("Key")
                        .IsRequired()
                        .HasMaxLength(100);

                    b.Property<string>("Value")
                        .HasMaxLength(600);

                    b.HasKey("Id");

                    b.HasIndex("AgentId");

                    b.HasIndex("Key", "AgentId")
                        .IsUnique();

                    b.ToTable("Settings");
                });

            // SignRuleUser carries the same signature and notarization columns as the Signer
            // subtype: evidence hash and storage id, electronic flag, dates, notarization status
            // and description, field name and certificate thumbprint. It keeps them in its own
            // table tied to a SignRule and a User.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignRuleUser", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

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

            // SignatureImage rows belong to a User and are removed with that user by the cascade
            // defined later. Certificate refers to them through an optional link.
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

            // SignatureInitialsImage has no owner column. A User points at it through
            // SignatureInitialsImageId, so the reference runs the opposite way from
            // SignatureImage.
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

            // SignedDocument: the byte[] Timestamp is generated on add or update and marked as a
            // concurrency token, so it maps to a SQL Server rowversion. EF Core adds its original
            // value to the WHERE clause of each UPDATE and DELETE. If another writer changed the
            // row in between, no row matches and SaveChanges throws DbUpdateConcurrencyException
            // instead of overwriting.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignedDocument", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CMSStorageId")
                        .HasMaxLength(200);

                    b.Property<DateTime>("DateUtc");

                    b.Property<byte[]>("Timestamp")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    b.HasKey("Id");

                    b.ToTable("SignedDocuments");
                });

            // SignedTermsOfUse links a User to a TermsOfUseVersion, and both links cascade. There
            // is no unique index on the pair, so a user can hold several rows for the same
            // version.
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

            // Subscription: OwnerId and ParentSubscriptionId have filtered unique indexes. The IS
            // NOT NULL filter lets any number of rows leave the column empty, while no two rows
            // may share a non-null value. The result is at most one subscription per owning User
            // and at most one per ParentSubscriptionId value.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Subscription", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Alias")
                        .HasMaxLength(300);

                    b.Property<string>("BillingBlockModeCode")
                        .HasMaxLength(8);

                    b.Property<string>("BillingInformationJsonStorageId")
                        .HasMaxLength(200);

                    // Nullable decimal, so a missing limit is stored differently from a limit of 0
                    // and the two read back as different values.
                    b.Property<decimal?>("BillingLimit");

                    b.Property<string>("BillingNotifiedEmailsJsonStorageId")
                        .HasMaxLength(200);

                    b.Property<string>("BillingPriceTableJsonStorageId")
                        .HasMaxLength(200);

                    b.Property<DateTime>("CreationDateUtc");

                    b.Property<bool>("HasOwnPlan");

                    b.Property<string>("Identifier")
                        .HasMaxLength(50);

                    b.Property<bool>("IsBillingDisabled");

                    b.Property<bool>("IsBlocked");

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("Name")
                        .HasMaxLength(300);

                    b.Property<Guid?>("OwnerId");

                    b.Property<Guid?>("ParentSubscriptionId");

                    b.Property<DateTime>("UpdateDateUtc");

                    b.Property<string>("WebhookSettingsJsonStorageId")
                        .HasMaxLength(150);

                    b.HasKey("Id");

                    b.HasIndex("OwnerId")
                        .IsUnique()
                        .HasFilter("[OwnerId] IS NOT NULL");

                    b.HasIndex("ParentSubscriptionId")
                        .IsUnique()
                        .HasFilter("[ParentSubscriptionId] IS NOT NULL");

                    b.ToTable("Subscriptions");
                });

            // SubscriptionAccess: the unique index on (AgentId, SubscriptionId) gives one
            // RoleFlags value per agent per subscription. AgentId points at the Agent base type,
            // so Users and Applications can both hold access rows.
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

                    b.HasIndex("AgentId", "SubscriptionId")
                        .IsUnique();

                    b.ToTable("SubscriptionAccess");
                });

            // TermsOfUseVersion has an int IDENTITY key and an optional StorageId.
            // SignedTermsOfUse refers to these rows, and so does User through
            // MostRecentAcceptedTermsOfUseVersionId.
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

            // Transaction: EntityId and EntityTypeCode form a pair with no foreign key, so the
            // database does not check that the row they name exists. DocumentId and InvoiceId, in
            // contrast, are both required foreign keys.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Transaction", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<DateTime>("DateUtc");

                    b.Property<Guid>("DocumentId");

                    b.Property<Guid?>("EntityId");

                    b.Property<string>("EntityTypeCode")
                        .HasMaxLength(3);

                    b.Property<int>("InvoiceId");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(6);

                    b.HasKey("Id");

                    b.HasIndex("DocumentId");

                    // Both composite indexes lead with InvoiceId. The first lets the database seek
                    // by invoice and read rows in DateUtc order. The second does the same within a
                    // single TypeCode.
                    b.HasIndex("InvoiceId", "DateUtc");

                    b.HasIndex("InvoiceId", "TypeCode", "DateUtc");

                    b.ToTable("Transactions");
                });

            // XadesOptions: the unique FlowActionId index together with the WithOne link defined
            // later makes these options one-to-one with a FlowAction. They are deleted along with
            // it. Every option code is an optional short string.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.XadesOptions", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("DisableXPathTransformation");

                    b.Property<string>("ElementToSignIdentifier");

                    b.Property<string>("ElementToSignIdentifierTypeCode")
                        .HasMaxLength(5);

                    b.Property<Guid>("FlowActionId");

                    b.Property<string>("InsertionOptionCode")
                        .HasMaxLength(8);

                    b.Property<string>("SignatureTypeCode")
                        .HasMaxLength(4);

                    b.HasKey("Id");

                    b.HasIndex("FlowActionId")
                        .IsUnique();

                    b.ToTable("XadesOptions");
                });

            // XmlNamespace: the unique DocumentId index and the WithOne link defined later allow
            // at most one row per Document, and it is removed with that document.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.XmlNamespace", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("DocumentId");

                    b.Property<string>("StorageId")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.HasKey("Id");

                    b.HasIndex("DocumentId")
                        .IsUnique();

                    b.ToTable("XmlNamespaces");
                });

            // The entity name is the full name of a generic type, including all of its type
            // arguments, and EF Core matches the entity by that whole string. Rows go to Events
            // with an int IDENTITY key. EntityId has no foreign key, and the (EntityTypeCode,
            // EntityId) index lets one entity's events be found by seeking on the pair.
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

                    b.HasIndex("EntityTypeCode", "EntityId");

                    b.ToTable("Events");
                });

            // Invite: ClaimCode is unique, so two invites cannot share a code. AccessJson is an
            // optional string with no length limit, and SubscriptionId may be null.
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

                    b.HasIndex("ClaimCode")
                        .IsUnique();

                    b.HasIndex("SubscriptionId");

                    b.ToTable("Invites");
                });

            // VerifiedChallenge has an int IDENTITY key. NonceDigest is required, but it has no
            // index, so nothing in the schema stops two rows from sharing a digest.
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

            // The ASP.NET Core Data Protection EF Core store, which keeps one key per row as XML
            // with an int IDENTITY key.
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

            // Application derives from Agent, so its columns are added to Agents and stay null on
            // User rows. Both unique indexes filter on IsDeleted = 0, so soft-deleted applications
            // drop out of them. For example, once an application named Reports is marked deleted,
            // a new Reports can be created in the same subscription, while two live ones cannot.
            // Rows with a null SubscriptionId are outside the name rule.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Application", b =>
                {
                    b.HasBaseType("Melsano.Signer.Site.Entities.Agent");

                    b.Property<string>("GrantAppId")
                        .HasMaxLength(36);

                    b.Property<bool>("IsDeleted");

                    b.Property<Guid?>("SubscriptionId");

                    b.HasIndex("GrantAppId")
                        .IsUnique()
                        .HasFilter("[GrantAppId] IS NOT NULL AND [IsDeleted] = 0");

                    b.HasIndex("SubscriptionId", "Name")
                        .IsUnique()
                        .HasFilter("[SubscriptionId] IS NOT NULL AND [Name] IS NOT NULL AND [IsDeleted] = 0");

                    b.HasDiscriminator().HasValue("Application");
                });

            // User: Identifier and Subject are required on User, but their columns sit in Agents
            // and must stay nullable for the other row types. The IS NOT NULL filters keep those
            // other rows out of the unique indexes, so the uniqueness applies among values that
            // are present. EmailAddress and Name have only plain, non-unique indexes.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.User", b =>
                {
                    b.HasBaseType("Melsano.Signer.Site.Entities.Agent");

                    b.Property<string>("AuthenticatorSecret")
                        .HasMaxLength(120);

                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200);

                    b.Property<string>("Identifier")
                        .IsRequired()
                        .HasMaxLength(11);

                    b.Property<int?>("MostRecentAcceptedTermsOfUseVersionId");

                    b.Property<Guid?>("SignatureInitialsImageId");

                    b.Property<string>("Subject")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.HasIndex("EmailAddress");

                    b.HasIndex("Identifier")
                        .IsUnique()
                        .HasFilter("[Identifier] IS NOT NULL");

                    b.HasIndex("MostRecentAcceptedTermsOfUseVersionId");

                    b.HasIndex("Name");

                    b.HasIndex("SignatureInitialsImageId");

                    b.HasIndex("Subject")
                        .IsUnique()
                        .HasFilter("[Subject] IS NOT NULL");

                    b.HasDiscriminator().HasValue("User");
                });

            // Approver is stored in FlowActions with Discriminator "Approver" and keeps the plain
            // EmailAddress and UserId column names.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Approver", b =>
                {
                    b.HasBaseType("Melsano.Signer.Site.Entities.FlowAction");

                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200);

                    b.Property<Guid>("UserId");

                    b.HasIndex("UserId");

                    b.ToTable("FlowActions");

                    b.HasDiscriminator().HasValue("Approver");
                });

            // SignRule is stored in FlowActions with Discriminator "SignRule" and keeps the plain
            // AllowElectronicSignature and ShouldNotarize column names. NumberRequiredSignatures
            // is an int with no range in the schema.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignRule", b =>
                {
                    b.HasBaseType("Melsano.Signer.Site.Entities.FlowAction");

                    b.Property<bool>("AllowElectronicSignature");

                    b.Property<int>("NumberRequiredSignatures");

                    b.Property<string>("RuleName");

                    b.Property<bool>("ShouldNotarize");

                    b.ToTable("FlowActions");

                    b.HasDiscriminator().HasValue("SignRule");
                });

            // Signer shares FlowActions with its siblings, and four of its properties use a
            // Signer_ prefix. AllowElectronicSignature and ShouldNotarize share names with
            // SignRule's properties, and EmailAddress and UserId with Approver's. With the prefix,
            // each subtype keeps its own column: a Signer row's user lands in Signer_UserId and an
            // Approver row's in UserId, each with its own foreign key and delete rule.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Signer", b =>
                {
                    b.HasBaseType("Melsano.Signer.Site.Entities.FlowAction");

                    b.Property<bool>("AllowElectronicSignature")
                        .HasColumnName("Signer_AllowElectronicSignature");

                    b.Property<string>("EmailAddress")
                        .HasColumnName("Signer_EmailAddress")
                        .HasMaxLength(200);

                    b.Property<string>("EvidencesSha256")
                        .HasMaxLength(44);

                    b.Property<string>("EvidencesStorageId");

                    // These columns keep plain names because no sibling subtype in FlowActions
                    // declares properties with the same names.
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

                    b.HasIndex("UserId");

                    b.ToTable("FlowActions");

                    b.HasDiscriminator().HasValue("Signer");
                });

            // Relationships follow. ApplicationKey rows are deleted along with their Application.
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

            // Document: deleting the creating Agent or the Subscription is refused while documents
            // still refer to them (Restrict). The Folder link is optional and sets no delete rule,
            // so it uses EF Core's default for optional links: tracked dependents have the key set
            // to null, and the database constraint itself takes no action.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Document", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Agent", "CreatedBy")
                        .WithMany("CreatedDocuments")
                        .HasForeignKey("CreatedById")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Melsano.Signer.Site.Entities.Folder", "Folder")
                        .WithMany("Documents")
                        .HasForeignKey("FolderId");

                    // The foreign key sits on Document, so SignedDocument is the principal. The
                    // cascade runs from SignedDocument to Document and, through Document's own
                    // cascades, on to its files, marks, document users, flow actions, observers,
                    // transactions and XML namespace.
                    b.HasOne("Melsano.Signer.Site.Entities.SignedDocument", "SignedDocument")
                        .WithOne("Document")
                        .HasForeignKey("Melsano.Signer.Site.Entities.Document", "SignedDocumentId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription")
                        .WithMany("Documents")
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            // Unlike Document's Restrict, this link to the creating Agent cascades. Deleting an
            // Agent would remove the files it created, but Document's Restrict still blocks that
            // delete whenever the same agent also created documents.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.DocumentFile", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Agent", "CreatedBy")
                        .WithMany()
                        .HasForeignKey("CreatedById")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.Document", "Document")
                        .WithMany("Files")
                        .HasForeignKey("DocumentId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // The FlowAction and SignRuleUser links are optional and set no delete rule, so they
            // use the same optional default as Document's Folder link. Deleting a flow action with
            // marks still pointing at it fails in the database unless those marks are tracked and
            // cleared first.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.DocumentMark", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Document", "Document")
                        .WithMany("DocumentMarks")
                        .HasForeignKey("DocumentId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.FlowAction", "FlowAction")
                        .WithMany("DocumentMarks")
                        .HasForeignKey("FlowActionId");

                    b.HasOne("Melsano.Signer.Site.Entities.SignRuleUser", "SignRuleUser")
                        .WithMany()
                        .HasForeignKey("SignRuleUserId");
                });

            // Three optional keys point into FlowActions rows of the Approver, SignRule and Signer
            // subtypes, each using the optional default. Only the Document link cascades, and a
            // User who still has DocumentUser rows cannot be deleted.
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

            // Authentication codes are removed with their FlowAction, but they block deletion of
            // the User they belong to.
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

            // Flow actions are deleted with their Document. XadesOptions and authentication codes
            // cascade from FlowAction in turn, so deleting a document reaches them as well.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.FlowAction", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Document", "Document")
                        .WithMany("FlowActions")
                        .HasForeignKey("DocumentId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // The parent-folder link is optional with no delete rule, so it falls back to the
            // optional default. Folders cascade from their Subscription.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Folder", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Folder", "ParentFolder")
                        .WithMany()
                        .HasForeignKey("ParentFolderId");

                    b.HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // FolderAccess rows go with their Folder but block deletion of their User.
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

            // Deleting a Subscription cascades to its Invoices, and through them to InvoiceTotals
            // and Transactions. Restrict links from Document, SubscriptionAccess, Application,
            // Event and Invite still block that delete while such rows exist.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Invoice", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription")
                        .WithMany("Invoices")
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.InvoiceTotal", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Invoice", "Invoice")
                        .WithMany("InvoiceTotals")
                        .HasForeignKey("InvoiceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Both links are optional with no delete rule, so notifications are not removed by the
            // database when their document or user is deleted.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Notification", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Document", "Document")
                        .WithMany("Notifications")
                        .HasForeignKey("DocumentId");

                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany("Notifications")
                        .HasForeignKey("UserId");
                });

            // Observers are deleted with their Document, but they block deletion of the User they
            // name.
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

            // The optional Agent link leaves room for rows with a null AgentId, which sit outside
            // the relationship entirely.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Setting", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Agent", "Agent")
                        .WithMany()
                        .HasForeignKey("AgentId");
                });

            // SignRuleUser rows are deleted with their SignRule, but they block deletion of their
            // User.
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

            // Signature images are removed along with the User they belong to.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignatureImage", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // SignedTermsOfUse rows cascade from both parents, so deleting either the
            // TermsOfUseVersion or the User removes them.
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

            // WithOne without an inverse navigation, with the foreign key on Subscription,
            // combines with the filtered unique OwnerId index to give each User at most one owned
            // subscription. No delete rule is set, so the optional default applies.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Subscription", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.User", "Owner")
                        .WithOne()
                        .HasForeignKey("Melsano.Signer.Site.Entities.Subscription", "OwnerId");
                });

            // HasOne names no navigation because SubscriptionAccess has none pointing back to
            // Agent, while Agent exposes these rows as AppSubscriptions. Rows cascade from the
            // Agent and block deletion of their Subscription.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.SubscriptionAccess", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Agent")
                        .WithMany("AppSubscriptions")
                        .HasForeignKey("AgentId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            // Transactions have two cascading parents, so deleting either the Document or the
            // Invoice removes them.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Transaction", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Document", "Document")
                        .WithMany()
                        .HasForeignKey("DocumentId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.Invoice", "Invoice")
                        .WithMany()
                        .HasForeignKey("InvoiceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Options are deleted with their FlowAction, and the unique index keeps the link
            // one-to-one.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.XadesOptions", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.FlowAction", "FlowAction")
                        .WithOne()
                        .HasForeignKey("Melsano.Signer.Site.Entities.XadesOptions", "FlowActionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // The namespace row is deleted with its Document, and the unique index keeps the link
            // one-to-one.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.XmlNamespace", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Document", "Document")
                        .WithOne()
                        .HasForeignKey("Melsano.Signer.Site.Entities.XmlNamespace", "DocumentId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // The Agent link is optional with no delete rule. The Subscription link is Restrict,
            // so a subscription that has events cannot be deleted.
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

            // Invites are deleted with their Agent, but they block deletion of their Subscription.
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

            // A Subscription that still has Applications cannot be deleted.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Application", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            // Both links are optional with no delete rule, so deleting a terms version or an
            // initials image still referenced by users is refused by the database unless the
            // tracked users are cleared first.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.User", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.TermsOfUseVersion", "MostRecentAcceptedTermsOfUseVersion")
                        .WithMany()
                        .HasForeignKey("MostRecentAcceptedTermsOfUseVersionId");

                    b.HasOne("Melsano.Signer.Site.Entities.SignatureInitialsImage", "SignatureInitialsImage")
                        .WithMany()
                        .HasForeignKey("SignatureInitialsImageId");
                });

            // Approver rows are deleted with their User. Other Restrict links, such as
            // DocumentUser or Signer, can still block that delete.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Approver", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany("Approvers")
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Restrict on Signer_UserId, in contrast to Approver, means a User who still has
            // Signer rows cannot be deleted.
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
