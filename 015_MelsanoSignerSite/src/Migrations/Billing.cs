/*
 * Schema migration that adds billing to the database, and a full description of the entity model
 * as it stands once the migration has run. Up removes the Settings Type column and makes
 * Settings.Value nullable. It adds eight billing columns to Subscriptions, creates the Invoices,
 * InvoiceTotals and Transactions tables, and replaces the Key indexes on Documents and
 * DocumentFiles with unique ones. Down undoes these steps in reverse dependency order. In both
 * methods a table is created before any table whose foreign key points at it and dropped after
 * them, and an index is dropped before another of the same name is created. BuildTargetModel
 * describes the entities, keys, indexes and relationships of the resulting model, which EF Core
 * exposes as this migration's target model.
 */
using System;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Melsano.Signer.Site.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20200131145429_Billing")]
    public class Billing : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The existing Key index allows duplicates. It is dropped first because the unique
            // replacement created near the end of Up reuses the name IX_Documents_Key, and SQL
            // Server rejects a second index with a name the table already has.
            migrationBuilder.DropIndex(
                name: "IX_Documents_Key",
                table: "Documents");

            // Dropped for the same reason as the Documents index above: the unique
            // IX_DocumentFiles_Key created later cannot coexist with this one under the same name.
            migrationBuilder.DropIndex(
                name: "IX_DocumentFiles_Key",
                table: "DocumentFiles");

            // Dropping the column discards every stored Type value. Down re-adds the column, but
            // it cannot bring those values back.
            migrationBuilder.DropColumn(
                name: "Type",
                table: "Settings");

            // Every column this migration adds to Subscriptions is either nullable or carries a
            // default, so existing subscription rows remain valid without any data step. The
            // nullable string and decimal columns simply read NULL on rows that existed before Up.
            migrationBuilder.AddColumn<string>(
                name: "BillingBlockModeCode",
                table: "Subscriptions",
                maxLength: 8,
                nullable: true);

            // The 200-character cap matches the other storage-id columns in this model, such as
            // FileStorageId, ImageStorageId and the Invoices DetailsJsonStorageId created below.
            migrationBuilder.AddColumn<string>(
                name: "BillingInformationJsonStorageId",
                table: "Subscriptions",
                maxLength: 200,
                nullable: true);

            // No precision is given, so the SQL Server provider maps this decimal to
            // decimal(18,2). A limit with three decimal places keeps only two of them once stored.
            // NULL leaves the subscription with no limit value at all.
            migrationBuilder.AddColumn<decimal>(
                name: "BillingLimit",
                table: "Subscriptions",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "BillingNotifiedEmailsJsonStorageId",
                table: "Subscriptions",
                maxLength: 200,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "BillingPriceTableJsonStorageId",
                table: "Subscriptions",
                maxLength: 200,
                nullable: true);

            // SQL Server can add a NOT NULL column to a populated table only when a default fills
            // the existing rows. Every existing subscription therefore starts with HasOwnPlan,
            // IsBillingDisabled and IsBlocked all false.
            migrationBuilder.AddColumn<bool>(
                name: "HasOwnPlan",
                table: "Subscriptions",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "IsBillingDisabled",
                table: "Subscriptions",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "IsBlocked",
                table: "Subscriptions",
                nullable: false,
                defaultValue: false);

            // Only nullability changes here; the 600-character length is restated unchanged. After
            // this step a Setting may hold a NULL Value, which Down has to account for before it
            // can restore NOT NULL.
            migrationBuilder.AlterColumn<string>(
                name: "Value",
                table: "Settings",
                maxLength: 600,
                nullable: true,
                oldClrType: typeof(string),
                oldMaxLength: 600);

            // Invoices must exist before InvoiceTotals and Transactions are created, because both
            // declare foreign keys to its Id. Id is an identity column, so SQL Server assigns
            // increasing integers on insert and EF reads the new value back when it saves.
            // CloseInvoiceJobId has no length, so it becomes nvarchar(max). Value, like
            // BillingLimit, defaults to decimal(18,2).
            migrationBuilder.CreateTable(
                name: "Invoices",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn),
                    Month = table.Column<int>(nullable: false),
                    Year = table.Column<int>(nullable: false),
                    StatusCode = table.Column<string>(maxLength: 6, nullable: false),
                    SubscriptionId = table.Column<Guid>(nullable: false),
                    Value = table.Column<decimal>(nullable: false),
                    DetailsJsonStorageId = table.Column<string>(maxLength: 200, nullable: true),
                    CloseInvoiceJobId = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Invoices", x => x.Id);
                    // With cascade delete, removing a subscription removes its invoices in the
                    // database. The cascades declared below then remove those invoices' totals and
                    // transactions as well.
                    table.ForeignKey(
                        name: "FK_Invoices_Subscriptions_SubscriptionId",
                        column: x => x.SubscriptionId,
                        principalTable: "Subscriptions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The Guid key has no database default and no identity. The value comes from EF, which
            // the target model marks as ValueGeneratedOnAdd, or from the code that inserts the
            // row.
            migrationBuilder.CreateTable(
                name: "InvoiceTotals",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    TransactionTypeCode = table.Column<string>(maxLength: 6, nullable: false),
                    InvoiceId = table.Column<int>(nullable: false),
                    Total = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InvoiceTotals", x => x.Id);
                    // An invoice total cannot outlive its invoice: deleting the invoice deletes
                    // its totals through this cascade.
                    table.ForeignKey(
                        name: "FK_InvoiceTotals_Invoices_InvoiceId",
                        column: x => x.InvoiceId,
                        principalTable: "Invoices",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each transaction row ties one document to one invoice, with a UTC date and a type
            // code of up to 6 characters. EntityId and EntityTypeCode are both optional, so a
            // transaction may name no further entity.
            migrationBuilder.CreateTable(
                name: "Transactions",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn),
                    DateUtc = table.Column<DateTime>(nullable: false),
                    TypeCode = table.Column<string>(maxLength: 6, nullable: false),
                    DocumentId = table.Column<Guid>(nullable: false),
                    EntityId = table.Column<Guid>(nullable: true),
                    EntityTypeCode = table.Column<string>(maxLength: 3, nullable: true),
                    InvoiceId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Transactions", x => x.Id);
                    // The row has two required parents, and both foreign keys cascade. Deleting
                    // either the document or the invoice therefore deletes the transaction.
                    table.ForeignKey(
                        name: "FK_Transactions_Documents_DocumentId",
                        column: x => x.DocumentId,
                        principalTable: "Documents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_Transactions_Invoices_InvoiceId",
                        column: x => x.InvoiceId,
                        principalTable: "Invoices",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // SQL Server unique indexes treat NULLs as equal, and this index has no filter, so
            // each Key can appear only once with a NULL AgentId. For example, two settings with
            // Key K and AgentId NULL collide, while Key K under agent A and under agent B can
            // coexist. Creating the index fails if existing rows already break this rule.
            migrationBuilder.CreateIndex(
                name: "IX_Settings_Key_AgentId",
                table: "Settings",
                columns: new[] { "Key", "AgentId" },
                unique: true);

            // Building the unique version fails if two documents already share a Key, so duplicate
            // keys have to be resolved before Up can complete.
            migrationBuilder.CreateIndex(
                name: "IX_Documents_Key",
                table: "Documents",
                column: "Key",
                unique: true);

            // As with Documents, any duplicate DocumentFiles.Key values make this unique index
            // fail to build.
            migrationBuilder.CreateIndex(
                name: "IX_DocumentFiles_Key",
                table: "DocumentFiles",
                column: "Key",
                unique: true);

            // Allows at most one invoice per subscription for each Month and Year pair: a second
            // invoice for the same subscription with Month 3 and the same Year is rejected.
            // SubscriptionId is the leading column, so this index also serves the foreign key to
            // Subscriptions, and no separate SubscriptionId index is created.
            migrationBuilder.CreateIndex(
                name: "IX_Invoices_SubscriptionId_Month_Year",
                table: "Invoices",
                columns: new[] { "SubscriptionId", "Month", "Year" },
                unique: true);

            // Each invoice can hold at most one total per transaction type code. The leading
            // InvoiceId column also covers the foreign key to Invoices.
            migrationBuilder.CreateIndex(
                name: "IX_InvoiceTotals_InvoiceId_TransactionTypeCode",
                table: "InvoiceTotals",
                columns: new[] { "InvoiceId", "TransactionTypeCode" },
                unique: true);

            // A plain index for the DocumentId foreign key. None of the composite Transactions
            // indexes starts with DocumentId, so this one is needed on its own.
            migrationBuilder.CreateIndex(
                name: "IX_Transactions_DocumentId",
                table: "Transactions",
                column: "DocumentId");

            // Serves queries over one invoice's transactions ordered or ranged by DateUtc. Because
            // InvoiceId leads, this index also covers the foreign key to Invoices, so no
            // standalone InvoiceId index exists.
            migrationBuilder.CreateIndex(
                name: "IX_Transactions_InvoiceId_DateUtc",
                table: "Transactions",
                columns: new[] { "InvoiceId", "DateUtc" });

            // Puts TypeCode between invoice and date, so a lookup by invoice and type followed by
            // a date range can seek directly. It shares its leading column with the previous
            // index, which handles the same query without a type filter.
            migrationBuilder.CreateIndex(
                name: "IX_Transactions_InvoiceId_TypeCode_DateUtc",
                table: "Transactions",
                columns: new[] { "InvoiceId", "TypeCode", "DateUtc" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The child tables go first. InvoiceTotals and Transactions both hold foreign keys to
            // Invoices, and SQL Server refuses to drop a table that a foreign key still
            // references, so Invoices is dropped last of the three. Dropping a table also drops
            // its indexes and keys, so the Invoice-related indexes need no DropIndex calls of
            // their own.
            migrationBuilder.DropTable(
                name: "InvoiceTotals");

            migrationBuilder.DropTable(
                name: "Transactions");

            migrationBuilder.DropTable(
                name: "Invoices");

            // With this index gone, duplicate Key and AgentId pairs are accepted in Settings
            // again.
            migrationBuilder.DropIndex(
                name: "IX_Settings_Key_AgentId",
                table: "Settings");

            // The unique Key indexes are dropped before non-unique indexes with the same names are
            // created at the end of Down, mirroring the order used in Up.
            migrationBuilder.DropIndex(
                name: "IX_Documents_Key",
                table: "Documents");

            migrationBuilder.DropIndex(
                name: "IX_DocumentFiles_Key",
                table: "DocumentFiles");

            // Each billing column dropped here loses its values. Running Up again restores the
            // columns only as NULL or false, not the earlier data.
            migrationBuilder.DropColumn(
                name: "BillingBlockModeCode",
                table: "Subscriptions");

            migrationBuilder.DropColumn(
                name: "BillingInformationJsonStorageId",
                table: "Subscriptions");

            migrationBuilder.DropColumn(
                name: "BillingLimit",
                table: "Subscriptions");

            migrationBuilder.DropColumn(
                name: "BillingNotifiedEmailsJsonStorageId",
                table: "Subscriptions");

            migrationBuilder.DropColumn(
                name: "BillingPriceTableJsonStorageId",
                table: "Subscriptions");

            migrationBuilder.DropColumn(
                name: "HasOwnPlan",
                table: "Subscriptions");

            migrationBuilder.DropColumn(
                name: "IsBillingDisabled",
                table: "Subscriptions");

            migrationBuilder.DropColumn(
                name: "IsBlocked",
                table: "Subscriptions");

            // SQL Server rejects changing a column to NOT NULL while any row holds NULL in it. Any
            // Settings row with a NULL Value has to be given a value before Down can pass this
            // step.
            migrationBuilder.AlterColumn<string>(
                name: "Value",
                table: "Settings",
                maxLength: 600,
                nullable: false,
                oldClrType: typeof(string),
                oldMaxLength: 600,
                oldNullable: true);

            // The column comes back with default 0, so every row present at this point gets Type
            // 0. The values removed by Up are not restored.
            migrationBuilder.AddColumn<int>(
                name: "Type",
                table: "Settings",
                nullable: false,
                defaultValue: 0);

            // Non-unique again, matching the schema as it was before Up. Duplicate keys become
            // possible once more.
            migrationBuilder.CreateIndex(
                name: "IX_Documents_Key",
                table: "Documents",
                column: "Key");

            migrationBuilder.CreateIndex(
                name: "IX_DocumentFiles_Key",
                table: "DocumentFiles",
                column: "Key");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // The model-wide annotations cap identifiers at 128 characters, the SQL Server limit.
            // They also make identity the default value-generation strategy for integer keys,
            // which the int keys below restate explicitly.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.3-servicing-35854")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Agent is the root of a table-per-hierarchy mapping. Agent, Application and User rows
            // all live in the Agents table, and the required Discriminator column holds "Agent",
            // "Application" or "User" so EF knows which type to build from each row.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Agent", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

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

            // The index on ApplicationId backs the cascading foreign key to Application declared
            // in the relationship section near the end of this method.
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

            // Certificates can be found by holder or by thumbprint. HolderIdentifier has a
            // non-unique index, so one holder may own many certificates.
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

                    b.Property<bool>("GeneratedBySigner");

                    b.Property<string>("HolderIdentifier")
                        .IsRequired()
                        .HasMaxLength(20);

                    b.Property<string>("HolderName")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<string>("HsmKeyId")
                        .HasMaxLength(50);

                    b.Property<string>("HsmUserId")
                        .HasMaxLength(20);

                    b.Property<DateTime?>("LastUsedDateUtc");

                    b.Property<string>("SerialNumber")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<Guid?>("SignatureImageId");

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

                    // Thumbprint is unique, so a second certificate row with a thumbprint already
                    // stored is rejected by the database.
                    b.HasIndex("Thumbprint")
                        .IsUnique();

                    b.ToTable("Certificates");
                });

            // Documents point to their subscription, creator, optional folder and signed document.
            // The relationship section below decides which of those parents can be deleted while
            // documents still reference them.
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

                    // Unique, matching the index Up rebuilds, so two documents can never share a
                    // Key.
                    b.HasIndex("Key")
                        .IsUnique();

                    // This unique index makes the Document–SignedDocument link one-to-one: no
                    // SignedDocument can be referenced by two documents. SignedDocumentId is a
                    // non-nullable Guid, so every document references exactly one signed document.
                    b.HasIndex("SignedDocumentId")
                        .IsUnique();

                    b.HasIndex("SubscriptionId");

                    b.ToTable("Documents");
                });

            // Files attached to a document keep their own checksum, size, storage id and a Key
            // that is unique across all DocumentFiles.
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

            // A mark is placed by its page number, top-left corner and size. PageNumber is
            // nullable, while the four coordinates are required doubles. FlowActionId and
            // SignRuleUserId are optional links.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.DocumentMark", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("DocumentId");

                    b.Property<Guid?>("FlowActionId");

                    b.Property<double>("Height");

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

            // DocumentUser relates one user to one document, with optional links to the approver,
            // sign rule or signer entry involved.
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

                    // Allows one DocumentUser row per document and user pair. Because DocumentId
                    // leads, this index also serves the DocumentId foreign key, while UserId gets
                    // its own index above.
                    b.HasIndex("DocumentId", "UserId")
                        .IsUnique();

                    b.ToTable("DocumentUsers");
                });

            // Code has no length, so it maps to nvarchar(max). NumberOfAttempts and
            // NumberOfSmsSent are plain counters with no database-side limit.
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

                    // The composite index leads with UserId, so it also serves the UserId foreign
                    // key. FlowActionId is not its leading column, which is why FlowActionId has
                    // its own index.
                    b.HasIndex("UserId", "FlowActionId");

                    b.ToTable("ElectronicSignatureAuthenticationCodes");
                });

            // FlowAction is the base of a second table-per-hierarchy mapping. Approver, SignRule
            // and Signer rows share the FlowActions table and are told apart by the Discriminator
            // column.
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

            // Folders form a tree through the nullable ParentFolderId; a null value leaves a
            // folder with no parent.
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

                    // Allows one access row per folder and user pair. FolderId leads, so the index
                    // also covers the FolderId foreign key.
                    b.HasIndex("FolderId", "UserId")
                        .IsUnique();

                    b.ToTable("FolderAccesses");
                });

            // Invoice mirrors the Invoices table that Up creates: an identity int key, a month and
            // year, a required status code and a value.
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

                    b.Property<decimal>("Value");

                    b.Property<int>("Year");

                    b.HasKey("Id");

                    b.HasIndex("SubscriptionId", "Month", "Year")
                        .IsUnique();

                    b.ToTable("Invoices");
                });

            // InvoiceTotal mirrors the InvoiceTotals table created in Up, keyed by a Guid rather
            // than an identity.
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

            // Content and Recipient are required but have no length, so both are nvarchar(max).
            // SendDateUtc is nullable and stays null until code sets it.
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

                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200);

                    b.Property<Guid>("UserId");

                    b.HasKey("Id");

                    b.HasIndex("DocumentId");

                    b.HasIndex("UserId");

                    b.ToTable("Observers");
                });

            // Setting reflects the state after Up: it no longer has a Type property, and Value is
            // optional with a 600-character cap.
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

            // SignRuleUser rows record one user's part in a sign rule. The signature and
            // notarization fields are all optional and are filled in separately.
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

            // SignatureInitialsImage has no owner column of its own. Users reach it through their
            // nullable SignatureInitialsImageId.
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

            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignedDocument", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CMSStorageId")
                        .HasMaxLength(200);

                    b.Property<DateTime>("DateUtc");

                    // A byte array marked as a concurrency token and generated on add or update is
                    // mapped by SQL Server as rowversion. EF puts the value it loaded into each
                    // UPDATE's WHERE clause; if another writer changed the row first, no row
                    // matches and SaveChanges throws DbUpdateConcurrencyException.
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

            // The billing properties here mirror the columns Up adds to Subscriptions, with the
            // same lengths and nullability.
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

                    // The filter limits uniqueness to rows that have an owner. A user can own at
                    // most one subscription, while any number of subscriptions can have a NULL
                    // OwnerId.
                    b.HasIndex("OwnerId")
                        .IsUnique()
                        .HasFilter("[OwnerId] IS NOT NULL");

                    // Among rows where it is set, a ParentSubscriptionId value can appear on at
                    // most one subscription. Rows with NULL are not constrained by this index.
                    b.HasIndex("ParentSubscriptionId")
                        .IsUnique()
                        .HasFilter("[ParentSubscriptionId] IS NOT NULL");

                    b.ToTable("Subscriptions");
                });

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

                    // Allows one access row per agent and subscription pair. AgentId leads, so the
                    // index also covers the AgentId foreign key, while SubscriptionId is indexed
                    // separately above.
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

            // Transaction mirrors the table Up creates, including both InvoiceId composite
            // indexes.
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

                    b.HasIndex("InvoiceId", "DateUtc");

                    b.HasIndex("InvoiceId", "TypeCode", "DateUtc");

                    b.ToTable("Transactions");
                });

            // Event is a generic entity, so EF identifies it by the full closed generic type name
            // and maps it to the Events table.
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

                    // Serves lookups of all events recorded for one entity, by type code and then
                    // id.
                    b.HasIndex("EntityTypeCode", "EntityId");

                    b.ToTable("Events");
                });

            // Invite is a generic entity identified by its closed generic type name. AccessJson
            // has no length and maps to nvarchar(max).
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

                    // A unique index, so a claim code identifies at most one invite.
                    b.HasIndex("ClaimCode")
                        .IsUnique();

                    b.HasIndex("SubscriptionId");

                    b.ToTable("Invites");
                });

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

            // ASP.NET Core Data Protection stores its key ring here, one row per key, with the key
            // stored as XML in the Xml column.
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

            // Application adds its columns to the shared Agents table. Because User and plain
            // Agent rows share that table, these columns must be nullable in the database, even
            // for IsDeleted.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Application", b =>
                {
                    b.HasBaseType("Melsano.Signer.Site.Entities.Agent");

                    b.Property<string>("GrantAppId")
                        .HasMaxLength(36);

                    b.Property<bool>("IsDeleted");

                    b.Property<Guid?>("SubscriptionId");

                    // Only rows that have a GrantAppId and are not deleted take part. A
                    // soft-deleted application (IsDeleted = 1) therefore keeps its GrantAppId
                    // without blocking a new application that uses the same value.
                    b.HasIndex("GrantAppId")
                        .IsUnique()
                        .HasFilter("[GrantAppId] IS NOT NULL AND [IsDeleted] = 0");

                    // Application names are unique within a subscription among live rows. Two
                    // non-deleted applications named X in subscription S collide, but a deleted X
                    // does not block a new X.
                    b.HasIndex("SubscriptionId", "Name")
                        .IsUnique()
                        .HasFilter("[SubscriptionId] IS NOT NULL AND [Name] IS NOT NULL AND [IsDeleted] = 0");

                    b.HasDiscriminator().HasValue("Application");
                });

            // User adds its columns to the shared Agents table. Identifier and Subject are
            // required for users, but they are nullable in the table because Application and Agent
            // rows leave them empty.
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

                    // The IS NOT NULL filter is needed because Application rows in the same table
                    // leave Identifier NULL. Without it, SQL Server would let only one such NULL
                    // exist, and a second application row would fail.
                    b.HasIndex("Identifier")
                        .IsUnique()
                        .HasFilter("[Identifier] IS NOT NULL");

                    b.HasIndex("MostRecentAcceptedTermsOfUseVersionId");

                    b.HasIndex("Name");

                    b.HasIndex("SignatureInitialsImageId");

                    // Filtered on IS NOT NULL for the same reason as Identifier: the uniqueness
                    // rule applies only to rows that are users.
                    b.HasIndex("Subject")
                        .IsUnique()
                        .HasFilter("[Subject] IS NOT NULL");

                    b.HasDiscriminator().HasValue("User");
                });

            // Approver stores its EmailAddress and UserId under plain column names in FlowActions.
            // Signer has to rename its own properties with the same names for that reason.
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

            // SignRule claims the plain AllowElectronicSignature and ShouldNotarize columns in
            // FlowActions.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignRule", b =>
                {
                    b.HasBaseType("Melsano.Signer.Site.Entities.FlowAction");

                    b.Property<bool>("AllowElectronicSignature");

                    b.Property<int>("NumberRequiredSignatures");

                    b.Property<bool>("ShouldNotarize");

                    b.ToTable("FlowActions");

                    b.HasDiscriminator().HasValue("SignRule");
                });

            // Signer shares the FlowActions table with SignRule and Approver. Its properties that
            // share names with theirs are mapped to Signer_-prefixed columns:
            // AllowElectronicSignature and ShouldNotarize would clash with SignRule, and
            // EmailAddress and UserId with Approver. The remaining Signer properties keep plain
            // column names because no sibling type uses those names.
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

            // Deleting an Application row deletes its keys through this cascade. ApplicationKey
            // has no navigation back from Application.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.ApplicationKey", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Application", "Application")
                        .WithMany()
                        .HasForeignKey("ApplicationId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // The relationship is optional and sets no OnDelete, so EF's default for optional
            // relationships applies. Tracked certificates get their SignatureImageId set to null
            // when the image is deleted, while the database itself takes no action.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Certificate", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.SignatureImage", "SignatureImage")
                        .WithMany()
                        .HasForeignKey("SignatureImageId");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Document", b =>
                {
                    // Restrict means the database refuses to delete an agent while any document
                    // still names it as creator.
                    b.HasOne("Melsano.Signer.Site.Entities.Agent", "CreatedBy")
                        .WithMany("CreatedDocuments")
                        .HasForeignKey("CreatedById")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Melsano.Signer.Site.Entities.Folder", "Folder")
                        .WithMany("Documents")
                        .HasForeignKey("FolderId");

                    // The foreign key sits on Document. Deleting a SignedDocument deletes its
                    // Document, and Document's own cascades then remove its files, marks, flow
                    // actions, document users and observers.
                    b.HasOne("Melsano.Signer.Site.Entities.SignedDocument", "SignedDocument")
                        .WithOne("Document")
                        .HasForeignKey("Melsano.Signer.Site.Entities.Document", "SignedDocumentId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Restrict here is why a subscription that still has documents cannot be
                    // deleted, even though its invoices and folders would cascade.
                    b.HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription")
                        .WithMany("Documents")
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.DocumentFile", b =>
                {
                    // Unlike Document's creator link, this one cascades: deleting the agent
                    // deletes the files it created.
                    b.HasOne("Melsano.Signer.Site.Entities.Agent", "CreatedBy")
                        .WithMany()
                        .HasForeignKey("CreatedById")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.Document", "Document")
                        .WithMany("Files")
                        .HasForeignKey("DocumentId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.DocumentMark", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Document", "Document")
                        .WithMany("DocumentMarks")
                        .HasForeignKey("DocumentId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // The link to a flow action is optional and sets no OnDelete, so the database
                    // takes no action when the flow action is deleted. Only marks that EF is
                    // tracking get their FlowActionId cleared.
                    b.HasOne("Melsano.Signer.Site.Entities.FlowAction", "FlowAction")
                        .WithMany("DocumentMarks")
                        .HasForeignKey("FlowActionId");

                    b.HasOne("Melsano.Signer.Site.Entities.SignRuleUser", "SignRuleUser")
                        .WithMany()
                        .HasForeignKey("SignRuleUserId");
                });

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

                    // Restrict keeps a user from being deleted while any DocumentUser row refers
                    // to them.
                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany("DocumentUsers")
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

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

            // Approver, SignRule and Signer rows live in the same table as FlowAction, so this
            // cascade removes them along with their document.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.FlowAction", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Document", "Document")
                        .WithMany("FlowActions")
                        .HasForeignKey("DocumentId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Folder", b =>
                {
                    // The parent link is optional with no OnDelete. Deleting a folder does not
                    // remove or detach its children in the database; only tracked child folders
                    // get ParentFolderId cleared.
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

            // Invoices are exposed from Subscription through its Invoices collection, and they are
            // deleted together with the subscription.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.Invoice", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription")
                        .WithMany("Invoices")
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // The InvoiceTotals collection on Invoice is the navigation side of the cascade that
            // Up declares in FK_InvoiceTotals_Invoices_InvoiceId.
            modelBuilder.Entity("Melsano.Signer.Site.Entities.InvoiceTotal", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Invoice", "Invoice")
                        .WithMany("InvoiceTotals")
                        .HasForeignKey("InvoiceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Both links are optional and set no OnDelete. Removing a document or user leaves its
            // notifications in the database, and only tracked notifications have the foreign key
            // cleared.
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
                    // SignRuleUsers go away with their sign rule, while Restrict on the user link
                    // blocks deleting a user who still has SignRuleUser rows.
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

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Subscription", b =>
                {
                    // WithOne() with no navigation on User makes this a one-to-one with only
                    // Subscription.Owner navigable. The filtered unique OwnerId index above
                    // enforces the one-to-one in the database.
                    b.HasOne("Melsano.Signer.Site.Entities.User", "Owner")
                        .WithOne()
                        .HasForeignKey("Melsano.Signer.Site.Entities.Subscription", "OwnerId");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.SubscriptionAccess", b =>
                {
                    // The dependent has no navigation to Agent, and AgentId is wired as the
                    // foreign key directly. Agent exposes these rows through AppSubscriptions, and
                    // deleting the agent deletes them.
                    b.HasOne("Melsano.Signer.Site.Entities.Agent")
                        .WithMany("AppSubscriptions")
                        .HasForeignKey("AgentId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Transaction", b =>
                {
                    // Document and Invoice expose no collection of transactions; only Transaction
                    // navigates to them. Both links cascade, which matches
                    // FK_Transactions_Documents_DocumentId and FK_Transactions_Invoices_InvoiceId
                    // in Up.
                    b.HasOne("Melsano.Signer.Site.Entities.Document", "Document")
                        .WithMany()
                        .HasForeignKey("DocumentId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.Invoice", "Invoice")
                        .WithMany()
                        .HasForeignKey("InvoiceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Event<Melsano.Signer.Site.Entities.Subscription, Melsano.Signer.Site.Entities.Agent, Melsano.Signer.Site.Entities.SubscriptionAccess, Melsano.Signer.Api.EventTypes, Melsano.Signer.Api.EntityTypes, Melsano.Signer.Api.Roles, Melsano.Signer.Api.RootRoles>", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Agent", "Agent")
                        .WithMany()
                        .HasForeignKey("AgentId");

                    // Restrict means a subscription that still has events recorded against it
                    // cannot be deleted.
                    b.HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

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

            // Restrict keeps a subscription from being deleted while applications still reference
            // it. The optional SubscriptionId lets an application exist with no subscription.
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

                    b.HasOne("Melsano.Signer.Site.Entities.SignatureInitialsImage", "SignatureInitialsImage")
                        .WithMany()
                        .HasForeignKey("SignatureInitialsImageId");
                });

            // Approver rows cascade when their user is deleted, while the Signer link below uses
            // Restrict. Deleting a user who is still a signer therefore fails.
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
