/*
 * Moves the SQL Server schema forward by one step and back again. Up renames the SigningKeys table
 * to Keys, ties Certificates and CAs to it through KeyId columns, links each CA to at most one
 * certificate, adds bookkeeping columns to CAs, Certificates, Keys and Subscriptions, and then
 * fills Subscriptions.AccessDomainsJson with raw SQL. Down undoes these changes and drops the
 * added columns along with their data. BuildTargetModel describes the entity model as it stands
 * once Up has run, so its tables, columns, indexes and relationships must match what Up leaves
 * behind. In both directions, constraints that name a table or column are dropped before it is
 * renamed and are recreated afterwards under the new names.
 */
using Melsano.Amplia.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using System;

namespace Melsano.Amplia.Site.Migrations.SqlServer
{
    /// <summary>
    /// DbContext ties this migration to SqlServerDbContext, and the Migration id is the key EF
    /// sorts migrations by and records in its history table once Up has run.
    /// </summary>
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20180709190712_V2_3b")]
    public class V2_3b : Migration
    {
        /// <summary>
        /// Order matters here: constraints and indexes are dropped first, then the renames run,
        /// then columns are added, keys, indexes and foreign keys are rebuilt, and the data update
        /// comes last.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Both foreign keys touching SigningKeys are dropped before the rename because their
            // names embed the old table and column names; they come back under the new names
            // further down.
            migrationBuilder.DropForeignKey(
                name: "FK_CAs_SigningKeys_SigningKeyId",
                table: "CAs");

            migrationBuilder.DropForeignKey(
                name: "FK_SigningKeys_Subscriptions_SubscriptionId",
                table: "SigningKeys");

            // This non-unique index is dropped rather than renamed because it returns as a unique
            // index on KeyId.
            migrationBuilder.DropIndex(
                name: "IX_CAs_SigningKeyId",
                table: "CAs");

            // The primary key is dropped before the table rename so it can be recreated as
            // PK_Keys; renaming the table alone would leave the constraint under its old name.
            migrationBuilder.DropPrimaryKey(
                name: "PK_SigningKeys",
                table: "SigningKeys");

            migrationBuilder.RenameTable(
                name: "SigningKeys",
                newName: "Keys");

            // Only the column name changes, so every CA keeps the key reference it held in
            // SigningKeyId.
            migrationBuilder.RenameColumn(
                name: "SigningKeyId",
                table: "CAs",
                newName: "KeyId");

            // The index keeps its columns and any filter; it is addressed on Keys because the
            // table rename has already run.
            migrationBuilder.RenameIndex(
                name: "IX_SigningKeys_SubscriptionId",
                table: "Keys",
                newName: "IX_Keys_SubscriptionId");

            migrationBuilder.RenameIndex(
                name: "IX_SigningKeys_SubscriptionId_Name",
                table: "Keys",
                newName: "IX_Keys_SubscriptionId_Name");

            // Added as nullable so it can go onto a table that already has rows; the SQL at the
            // end of Up then gives every existing row a value.
            migrationBuilder.AddColumn<string>(
                name: "AccessDomainsJson",
                table: "Subscriptions",
                nullable: true);

            // A non-null column added to a table that may already hold rows needs a default, so
            // existing certificates get false here and the non-null CA and Keys columns below get
            // false, 0 or an empty string.
            migrationBuilder.AddColumn<bool>(
                name: "IsCA",
                table: "Certificates",
                nullable: false,
                defaultValue: false);

            // IsFinalCA, KeyId and Number are nullable, so existing certificates simply hold NULL
            // in them.
            migrationBuilder.AddColumn<bool>(
                name: "IsFinalCA",
                table: "Certificates",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "KeyId",
                table: "Certificates",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "Number",
                table: "Certificates",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "CertificateId",
                table: "CAs",
                nullable: true);

            // Capped at 32 characters, the same cap the model puts on the digest columns of
            // Certificates, Crls and Keys.
            migrationBuilder.AddColumn<string>(
                name: "ContentDigest",
                table: "CAs",
                maxLength: 32,
                nullable: false,
                defaultValue: "");

            migrationBuilder.AddColumn<int>(
                name: "ContentLength",
                table: "CAs",
                nullable: false,
                defaultValue: 0);

            // Existing CAs get 0 as both starting numbers; nothing in Up derives these values from
            // certificates or CRLs already stored.
            migrationBuilder.AddColumn<int>(
                name: "InitialCertificateNumber",
                table: "CAs",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "InitialCrlNumber",
                table: "CAs",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<bool>(
                name: "IsActive",
                table: "CAs",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "IsFinal",
                table: "CAs",
                nullable: false,
                defaultValue: false);

            // Existing CAs get an empty subject name, which still meets the NOT NULL rule the
            // model sets with IsRequired.
            migrationBuilder.AddColumn<string>(
                name: "SubjectName",
                table: "CAs",
                maxLength: 200,
                nullable: false,
                defaultValue: "");

            // Added after the rename, so this column and CsrLength are addressed on Keys, not
            // SigningKeys.
            migrationBuilder.AddColumn<string>(
                name: "CsrDigest",
                table: "Keys",
                maxLength: 32,
                nullable: false,
                defaultValue: "");

            migrationBuilder.AddColumn<int>(
                name: "CsrLength",
                table: "Keys",
                nullable: false,
                defaultValue: 0);

            // The key on Id must exist before the foreign keys below can point at Keys.Id.
            migrationBuilder.AddPrimaryKey(
                name: "PK_Keys",
                table: "Keys",
                column: "Id");

            migrationBuilder.CreateIndex(
                name: "IX_Certificates_KeyId",
                table: "Certificates",
                column: "KeyId");

            // A plain unique index in SQL Server allows only one NULL, so the NOT NULL filter lets
            // any number of CAs have no certificate while each non-null CertificateId belongs to
            // at most one CA. For example, two CAs with NULL pass, but two CAs with the same
            // certificate Id are rejected.
            migrationBuilder.CreateIndex(
                name: "IX_CAs_CertificateId",
                table: "CAs",
                column: "CertificateId",
                unique: true,
                filter: "[CertificateId] IS NOT NULL");

            // This index has no filter because KeyId is non-null in the model, and it makes each
            // key back at most one CA. Creating it fails if existing CA rows already share a
            // SigningKeyId value.
            migrationBuilder.CreateIndex(
                name: "IX_CAs_KeyId",
                table: "CAs",
                column: "KeyId",
                unique: true);

            // With Restrict, a certificate that a CA points at cannot be deleted while that CA row
            // exists.
            migrationBuilder.AddForeignKey(
                name: "FK_CAs_Certificates_CertificateId",
                table: "CAs",
                column: "CertificateId",
                principalTable: "Certificates",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Keys now have two dependents, CAs and Certificates, both with Restrict. A key cannot
            // be deleted while either still refers to it, and certificates whose KeyId is NULL
            // take no part in the check.
            migrationBuilder.AddForeignKey(
                name: "FK_CAs_Keys_KeyId",
                table: "CAs",
                column: "KeyId",
                principalTable: "Keys",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_Certificates_Keys_KeyId",
                table: "Certificates",
                column: "KeyId",
                principalTable: "Keys",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // With Cascade, deleting a subscription deletes its keys. Because CAs and Certificates
            // reference keys with Restrict, that delete fails while any of those keys is still in
            // use.
            migrationBuilder.AddForeignKey(
                name: "FK_Keys_Subscriptions_SubscriptionId",
                table: "Keys",
                column: "SubscriptionId",
                principalTable: "Subscriptions",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // This runs after the schema changes so that AccessDomainsJson already exists. The two
            // Ids named in the CASE get their own JSON arrays of strings, and every other row gets
            // an empty array '[]', so no existing row is left NULL. The doubled quotes are the
            // verbatim-string escape, so SQL receives plain double quotes inside the JSON.
            // Subscriptions inserted after this migration get no value from it.
            migrationBuilder.Sql(@"
				UPDATE [dbo].[Subscriptions]
				SET [AccessDomainsJson] = CASE [Id]
					WHEN '88a6926a-027f-4aa0-ae0d-af287ee59f07' THEN '[""ac.client-one.example"",""ac2.client-one.example"",""ac3.client-two.example""]'
					WHEN 'ef2e1c21-2b59-4ab6-922a-149613ca41a1' THEN '[""ac.client-three.example"",""ac.client-three-alt.example""]'
					ELSE '[]' END
			");
        }

        /// <summary>
        /// Reverses Up. Constraints and indexes that use the new names go first, then the added
        /// columns are dropped, the table and column are renamed back, and the old key, index and
        /// foreign keys are recreated. Values in the dropped columns are lost, and running Up again
        /// refills only AccessDomainsJson, through its SQL.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // All four foreign keys go before anything else, since a column or primary key that a
            // constraint still references cannot be dropped.
            migrationBuilder.DropForeignKey(
                name: "FK_CAs_Certificates_CertificateId",
                table: "CAs");

            migrationBuilder.DropForeignKey(
                name: "FK_CAs_Keys_KeyId",
                table: "CAs");

            migrationBuilder.DropForeignKey(
                name: "FK_Certificates_Keys_KeyId",
                table: "Certificates");

            migrationBuilder.DropForeignKey(
                name: "FK_Keys_Subscriptions_SubscriptionId",
                table: "Keys");

            migrationBuilder.DropIndex(
                name: "IX_Certificates_KeyId",
                table: "Certificates");

            migrationBuilder.DropIndex(
                name: "IX_CAs_CertificateId",
                table: "CAs");

            migrationBuilder.DropIndex(
                name: "IX_CAs_KeyId",
                table: "CAs");

            // Dropped before the rename so it can return as PK_SigningKeys.
            migrationBuilder.DropPrimaryKey(
                name: "PK_Keys",
                table: "Keys");

            // Columns are dropped while the table is still named Keys, which is why the CsrDigest
            // and CsrLength drops below address Keys.
            migrationBuilder.DropColumn(
                name: "AccessDomainsJson",
                table: "Subscriptions");

            migrationBuilder.DropColumn(
                name: "IsCA",
                table: "Certificates");

            migrationBuilder.DropColumn(
                name: "IsFinalCA",
                table: "Certificates");

            migrationBuilder.DropColumn(
                name: "KeyId",
                table: "Certificates");

            migrationBuilder.DropColumn(
                name: "Number",
                table: "Certificates");

            migrationBuilder.DropColumn(
                name: "CertificateId",
                table: "CAs");

            migrationBuilder.DropColumn(
                name: "ContentDigest",
                table: "CAs");

            migrationBuilder.DropColumn(
                name: "ContentLength",
                table: "CAs");

            migrationBuilder.DropColumn(
                name: "InitialCertificateNumber",
                table: "CAs");

            migrationBuilder.DropColumn(
                name: "InitialCrlNumber",
                table: "CAs");

            migrationBuilder.DropColumn(
                name: "IsActive",
                table: "CAs");

            migrationBuilder.DropColumn(
                name: "IsFinal",
                table: "CAs");

            migrationBuilder.DropColumn(
                name: "SubjectName",
                table: "CAs");

            migrationBuilder.DropColumn(
                name: "CsrDigest",
                table: "Keys");

            migrationBuilder.DropColumn(
                name: "CsrLength",
                table: "Keys");

            // The index renames below address SigningKeys because this table rename runs first.
            migrationBuilder.RenameTable(
                name: "Keys",
                newName: "SigningKeys");

            // KeyId values carry back into SigningKeyId unchanged.
            migrationBuilder.RenameColumn(
                name: "KeyId",
                table: "CAs",
                newName: "SigningKeyId");

            migrationBuilder.RenameIndex(
                name: "IX_Keys_SubscriptionId_Name",
                table: "SigningKeys",
                newName: "IX_SigningKeys_SubscriptionId_Name");

            migrationBuilder.RenameIndex(
                name: "IX_Keys_SubscriptionId",
                table: "SigningKeys",
                newName: "IX_SigningKeys_SubscriptionId");

            // The primary key is restored before the foreign keys that point at SigningKeys.Id are
            // recreated.
            migrationBuilder.AddPrimaryKey(
                name: "PK_SigningKeys",
                table: "SigningKeys",
                column: "Id");

            // The index comes back non-unique, as it was before Up, so after Down several CAs may
            // again share one signing key.
            migrationBuilder.CreateIndex(
                name: "IX_CAs_SigningKeyId",
                table: "CAs",
                column: "SigningKeyId");

            migrationBuilder.AddForeignKey(
                name: "FK_CAs_SigningKeys_SigningKeyId",
                table: "CAs",
                column: "SigningKeyId",
                principalTable: "SigningKeys",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Recreated with the same Cascade rule that Up applies to the renamed key table.
            migrationBuilder.AddForeignKey(
                name: "FK_SigningKeys_Subscriptions_SubscriptionId",
                table: "SigningKeys",
                column: "SubscriptionId",
                principalTable: "Subscriptions",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }

        /// <summary>
        /// Entities are named by their full type name as strings. Each entity is declared once with
        /// its properties and indexes, and again further down with its relationships, so every
        /// foreign key refers to properties already declared.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // The 128-character identifier limit matches SQL Server's. The IdentityColumn strategy
            // makes integer keys marked ValueGeneratedOnAdd into IDENTITY columns; it does not
            // apply to the Guid keys.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.0-rtm-30799")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Base type for Application and User. The required Discriminator column records which
            // of the three types a row is, with the value set by HasDiscriminator in each type's
            // block.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Agent", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Discriminator")
                        .IsRequired();

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.HasKey("Id");

                    b.ToTable("Agents");

                    b.HasDiscriminator<string>("Discriminator").HasValue("Agent");
                });

            // Each application key belongs to one Application through ApplicationId, which is
            // indexed for lookup by application; its delete rule is set in the relationship blocks
            // further down.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.ApplicationKey", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("ApplicationId");

                    b.Property<DateTime>("DateCreatedUtc");

                    b.Property<DateTime>("DateExpiresUtc");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(100);

                    b.Property<string>("Hash")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.HasKey("Id");

                    b.HasIndex("ApplicationId");

                    b.ToTable("ApplicationKeys");
                });

            // Matches CAs as Up leaves them: KeyId is a non-null Guid, so every CA needs a key,
            // while CertificateId and RepositoryId are nullable.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.CA", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid?>("CertificateId");

                    b.Property<string>("ContentDigest")
                        .IsRequired()
                        .HasMaxLength(32);

                    b.Property<int>("ContentLength");

                    b.Property<string>("CrlIssuePeriodStr")
                        .IsRequired()
                        .HasMaxLength(20);

                    b.Property<string>("CrlIssueValidityStr")
                        .IsRequired()
                        .HasMaxLength(20);

                    b.Property<int>("InitialCertificateNumber");

                    b.Property<int>("InitialCrlNumber");

                    b.Property<bool>("IsActive");

                    b.Property<bool>("IsFinal");

                    b.Property<Guid>("KeyId");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<Guid?>("RepositoryId");

                    b.Property<string>("SubjectName")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.HasKey("Id");

                    b.HasIndex("CertificateId")
                        .IsUnique()
                        .HasFilter("[CertificateId] IS NOT NULL");

                    b.HasIndex("KeyId")
                        .IsUnique();

                    // The index covers Name alone, so CA names are unique across the whole table.
                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("CAs");
                });

            // IsCA always has a value, while IsFinalCA, KeyId and Number may be NULL, as they are
            // for rows that existed before Up.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Certificate", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("CAId");

                    b.Property<string>("ContentDigest")
                        .IsRequired()
                        .HasMaxLength(32);

                    b.Property<int>("ContentLength");

                    b.Property<DateTime>("DateExpiresUtc");

                    b.Property<DateTime>("DateIssuedUtc");

                    b.Property<DateTime?>("DateRevokedUtc");

                    b.Property<bool>("IsCA");

                    b.Property<bool?>("IsFinalCA");

                    b.Property<Guid?>("KeyId");

                    b.Property<int?>("Number");

                    b.Property<string>("SerialNumber")
                        .IsRequired()
                        .HasMaxLength(40);

                    b.Property<string>("SubjectName")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.HasKey("Id");

                    b.HasIndex("CAId");

                    b.HasIndex("KeyId");

                    b.ToTable("Certificates");
                });

            // Crls, Events and SubscriptionAccess use int identity keys, unlike the Guid keys
            // elsewhere, so SQL Server assigns their Ids on insert.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Crl", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<Guid>("CAId");

                    b.Property<string>("ContentDigest")
                        .IsRequired()
                        .HasMaxLength(32);

                    b.Property<int>("ContentLength");

                    b.Property<DateTime>("DateExpiresUtc");

                    b.Property<DateTime>("DateIssuedUtc");

                    b.Property<int>("Number");

                    b.Property<int>("RevokedCount");

                    b.HasKey("Id");

                    b.HasIndex("CAId");

                    b.ToTable("Crls");
                });

            // AgentId and SubscriptionId are optional, so an event need not name an agent or a
            // subscription.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Event", b =>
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

                    // Ordered EntityTypeCode then EntityId, this index serves lookups of all
                    // events for one entity; a search by EntityId alone cannot seek on it.
                    b.HasIndex("EntityTypeCode", "EntityId");

                    b.ToTable("Events");
                });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Invite", b =>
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

                    // Unique, so a claim code identifies exactly one invite.
                    b.HasIndex("ClaimCode")
                        .IsUnique();

                    b.HasIndex("SubscriptionId");

                    b.ToTable("Invites");
                });

            // CertificateId is optional, so an order can exist before any certificate is linked to
            // it.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Order", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid?>("CertificateId");

                    b.Property<DateTime>("DateCreatedUtc");

                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200);

                    b.Property<string>("Name")
                        .HasMaxLength(200);

                    b.Property<string>("PkiBrazilFieldsJson");

                    b.Property<Guid>("SubscriptionId");

                    b.HasKey("Id");

                    b.HasIndex("CertificateId");

                    b.HasIndex("SubscriptionId");

                    b.ToTable("Orders");
                });

            // The entity keeps the class name SigningKey while mapping to the renamed table Keys,
            // so code refers to SigningKey and SQL refers to Keys.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.SigningKey", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CsrDigest")
                        .IsRequired()
                        .HasMaxLength(32);

                    b.Property<int>("CsrLength");

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("KeyStore")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<string>("KeyStoreParametersJson");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<Guid>("SubscriptionId");

                    b.HasKey("Id");

                    // Filtered on IsDeleted = 0, so a name is unique within a subscription only
                    // among keys not marked deleted. For example, with key a marked deleted, a new
                    // key a in the same subscription passes, but two live keys named a do not.
                    b.HasIndex("SubscriptionId", "Name")
                        .IsUnique()
                        .HasFilter("[IsDeleted] = 0");

                    b.ToTable("Keys");
                });

            // AccessDomainsJson is a nullable string with no length cap, matching the column Up
            // adds.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Subscription", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("AccessDomainsJson");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(100);

                    b.HasKey("Id");

                    b.ToTable("Subscriptions");
                });

            // Links agents to subscriptions with an int Access value. SubscriptionId is nullable,
            // so a row may exist without a subscription.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.SubscriptionAccess", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<int>("Access");

                    b.Property<Guid>("AgentId");

                    b.Property<Guid?>("SubscriptionId");

                    b.HasKey("Id");

                    b.HasIndex("AgentId");

                    b.HasIndex("SubscriptionId");

                    b.ToTable("SubscriptionAccess");
                });

            // Application adds IsDeleted and an optional SubscriptionId to the Agent columns.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Application", b =>
                {
                    b.HasBaseType("Melsano.Amplia.Site.Entities.Agent");

                    b.Property<bool>("IsDeleted");

                    b.Property<Guid?>("SubscriptionId");

                    // Names are unique per subscription among applications not marked deleted; the
                    // filter also leaves out rows with no subscription or no name, so those never
                    // clash.
                    b.HasIndex("SubscriptionId", "Name")
                        .IsUnique()
                        .HasFilter("[SubscriptionId] IS NOT NULL AND [Name] IS NOT NULL AND [IsDeleted] = 0");

                    b.ToTable("Application");

                    b.HasDiscriminator().HasValue("Application");
                });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.User", b =>
                {
                    b.HasBaseType("Melsano.Amplia.Site.Entities.Agent");

                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200);

                    b.Property<string>("Subject")
                        .IsRequired()
                        .HasMaxLength(200);

                    // The NOT NULL filter keeps rows without a Subject out of the index, so any
                    // number of them can coexist while each non-null Subject belongs to one row.
                    b.HasIndex("Subject")
                        .IsUnique()
                        .HasFilter("[Subject] IS NOT NULL");

                    b.ToTable("User");

                    b.HasDiscriminator().HasValue("User");
                });

            // Deleting an application deletes its keys.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.ApplicationKey", b =>
                {
                    b.HasOne("Melsano.Amplia.Site.Entities.Application", "Application")
                        .WithMany("Keys")
                        .HasForeignKey("ApplicationId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Both links are one-to-one: Certificate.AssociatedCA and SigningKey.AssociatedCA each
            // point back to at most one CA, which the unique indexes on CertificateId and KeyId
            // enforce in the database.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.CA", b =>
                {
                    b.HasOne("Melsano.Amplia.Site.Entities.Certificate", "Certificate")
                        .WithOne("AssociatedCA")
                        .HasForeignKey("Melsano.Amplia.Site.Entities.CA", "CertificateId");

                    // Restrict matches FK_CAs_Keys_KeyId in Up: a key cannot be deleted while a CA
                    // uses it.
                    b.HasOne("Melsano.Amplia.Site.Entities.SigningKey", "Key")
                        .WithOne("AssociatedCA")
                        .HasForeignKey("Melsano.Amplia.Site.Entities.CA", "KeyId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            // A CA cannot be deleted while certificates refer to it; the link from a certificate
            // to its key is optional, and no delete rule is set for it here.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Certificate", b =>
                {
                    b.HasOne("Melsano.Amplia.Site.Entities.CA", "CA")
                        .WithMany("Certificates")
                        .HasForeignKey("CAId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Melsano.Amplia.Site.Entities.SigningKey", "Key")
                        .WithMany("Certificates")
                        .HasForeignKey("KeyId");
                });

            // Deleting a CA removes its CRLs, but the Restrict rule on Certificates.CAId still
            // blocks that delete while the CA has certificates.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Crl", b =>
                {
                    b.HasOne("Melsano.Amplia.Site.Entities.CA", "CA")
                        .WithMany("Crls")
                        .HasForeignKey("CAId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Restrict on SubscriptionId means a subscription that has events cannot be deleted;
            // no delete rule is set here for the agent link.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Event", b =>
                {
                    b.HasOne("Melsano.Amplia.Site.Entities.Agent", "Agent")
                        .WithMany("Events")
                        .HasForeignKey("AgentId");

                    b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
                        .WithMany("Events")
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            // Deleting an agent deletes its invites, while a subscription that still has invites
            // cannot be deleted.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Invite", b =>
                {
                    b.HasOne("Melsano.Amplia.Site.Entities.Agent", "Agent")
                        .WithMany("Invites")
                        .HasForeignKey("AgentId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
                        .WithMany("Invites")
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            // WithMany with no argument gives Certificate no navigation back to its orders;
            // deleting a subscription deletes its orders.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Order", b =>
                {
                    b.HasOne("Melsano.Amplia.Site.Entities.Certificate", "Certificate")
                        .WithMany()
                        .HasForeignKey("CertificateId");

                    b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
                        .WithMany("Orders")
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Cascade here matches FK_Keys_Subscriptions_SubscriptionId, which Up recreates on the
            // renamed table.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.SigningKey", b =>
                {
                    b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
                        .WithMany("Keys")
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Deleting an agent removes its access rows, while a subscription that still has
            // access rows cannot be deleted.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.SubscriptionAccess", b =>
                {
                    b.HasOne("Melsano.Amplia.Site.Entities.Agent", "Agent")
                        .WithMany("Subscriptions")
                        .HasForeignKey("AgentId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
                        .WithMany("Agents")
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            // A subscription with applications cannot be deleted. Together with the rules above,
            // deleting a subscription first requires removing its events, invites, access rows and
            // applications, while its orders and keys are deleted with it.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Application", b =>
                {
                    b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
                        .WithMany("Applications")
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });
#pragma warning restore 612, 618
        }
    }
}
