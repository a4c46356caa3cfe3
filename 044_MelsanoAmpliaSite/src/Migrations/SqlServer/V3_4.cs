/*
 * Moves the SQL Server schema to the V3_4 state by adding storage for agreement signatures: one
 * flag column on the shared Templates table and five optional columns on Certificates. Up adds the
 * columns first and then, in the same migration transaction, writes 0 into the new flag for every
 * existing PKTemplate row. Down drops all six columns again, discarding whatever they held.
 * BuildTargetModel never touches the database. It declares the full entity model expected once Up
 * has run, including the tables this migration leaves alone, their indexes and their foreign-key
 * delete rules.
 */
using System;
using Melsano.Amplia.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.Amplia.Site.Migrations.SqlServer
{
    /// <summary>
    /// Binds the migration to SqlServerDbContext. The migration id decides where it falls among the
    /// context's other migrations, which EF Core applies in ascending id order.
    /// </summary>
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20200319230706_V3_4")]
    public class V3_4 : Migration
    {
        /// <summary>
        /// The column additions must come before the data update, because the UPDATE names
        /// RequireAgreementSignature and fails if that column does not exist yet.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable in the database even though PKTemplate maps it as a
            // non-nullable bool. Templates holds both Template and PKTemplate rows, told apart by
            // Discriminator, and plain Template rows have no value for it. Without the UPDATE at
            // the end of Up, existing PKTemplate rows would carry NULL here.
            migrationBuilder.AddColumn<bool>(
                name: "RequireAgreementSignature",
                table: "Templates",
                nullable: true);

            // All five Certificate columns are nullable, so certificates stored before this
            // migration keep NULL in every agreement field and need no backfill. The digest length
            // of 32 matches the ContentDigest columns elsewhere in the model.
            migrationBuilder.AddColumn<string>(
                name: "AgreementContentDigest",
                table: "Certificates",
                maxLength: 32,
                nullable: true);

            // Stored as a 64-bit long rather than the int used by the other ContentLength columns,
            // so agreement content sizes are not capped at int.MaxValue (2,147,483,647).
            migrationBuilder.AddColumn<long>(
                name: "AgreementContentLength",
                table: "Certificates",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "AgreementContentType",
                table: "Certificates",
                maxLength: 50,
                nullable: true);

            // On SQL Server a byte[] with a max length maps to a varbinary column of that size.
            // The signature fits in 512 bytes and the hash below in 64; longer values do not fit
            // these columns.
            migrationBuilder.AddColumn<byte[]>(
                name: "AgreementSignature",
                table: "Certificates",
                maxLength: 512,
                nullable: true);

            migrationBuilder.AddColumn<byte[]>(
                name: "AgreementToSignHash",
                table: "Certificates",
                maxLength: 64,
                nullable: true);

            // Sets the flag to false (0) only on rows whose Discriminator is 'PKTemplate' and
            // leaves plain Template rows NULL. For example, a table with two PKTemplate rows and
            // one Template row ends with 0, 0 and NULL. Passing suppressTransaction: false keeps
            // the statement inside the migration's transaction, so a failure here is rolled back
            // together with the column additions.
            migrationBuilder.Sql(
              @"UPDATE [dbo].[Templates] SET [RequireAgreementSignature] = 0 WHERE [Discriminator] = 'PKTemplate'"
              , suppressTransaction: false);
        }

        /// <summary>
        /// Reverses Up by dropping the six columns. The UPDATE needs no undo because its column
        /// disappears with it. Any agreement data or flag values written since Up ran are lost, so
        /// running Down on a live database discards that data.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {

            migrationBuilder.DropColumn(
                name: "RequireAgreementSignature",
                table: "Templates");

            migrationBuilder.DropColumn(
                name: "AgreementContentDigest",
                table: "Certificates");

            migrationBuilder.DropColumn(
                name: "AgreementContentLength",
                table: "Certificates");

            migrationBuilder.DropColumn(
                name: "AgreementContentType",
                table: "Certificates");

            migrationBuilder.DropColumn(
                name: "AgreementSignature",
                table: "Certificates");

            migrationBuilder.DropColumn(
                name: "AgreementToSignHash",
                table: "Certificates");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Model-wide settings: identifiers may be up to 128 characters long, and integer keys
            // default to SQL Server IDENTITY columns unless a property states otherwise.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.6-servicing-10079")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Agents is a table-per-hierarchy table. Application and User rows, configured further
            // down, share it and are told apart by the Discriminator string, which is 'Agent' for
            // base rows.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Agent", b =>
                {
                    // Guid keys use ValueGeneratedOnAdd without an identity strategy, so EF Core
                    // generates the Guid on the client when the entity is added, before any insert
                    // runs.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid?>("DefaultCAId");

                    b.Property<Guid?>("DefaultTemplateId");

                    b.Property<string>("Discriminator")
                        .IsRequired();

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<int>("RootRoleFlags");

                    b.HasKey("Id");

                    b.HasIndex("DefaultCAId");

                    b.HasIndex("DefaultTemplateId");

                    b.ToTable("Agents");

                    b.HasDiscriminator<string>("Discriminator").HasValue("Agent");
                });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.ApplicationKey", b =>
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

                    // Each ApplicationKey belongs to one Application through ApplicationId. This
                    // index serves lookups of an application's keys, and the cascade rule below
                    // removes those keys when the application is deleted.
                    b.HasIndex("ApplicationId");

                    b.ToTable("ApplicationKeys");
                });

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

                    // KindCode gets a database default of 'PK'. An insert that leaves it unset
                    // receives 'PK' from SQL Server, and ValueGeneratedOnAdd makes EF Core treat
                    // the column as store-generated for that case.
                    b.Property<string>("KindCode")
                        .IsRequired()
                        .ValueGeneratedOnAdd()
                        .HasMaxLength(2)
                        .HasDefaultValue("PK");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<Guid?>("RepositoryId");

                    b.Property<string>("SubjectName")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.HasKey("Id");

                    // The IS NOT NULL filter lets any number of CAs have no certificate yet while
                    // still stopping two CAs from pointing at the same certificate. A plain unique
                    // index on SQL Server would allow only a single NULL.
                    b.HasIndex("CertificateId")
                        .IsUnique()
                        .HasFilter("[CertificateId] IS NOT NULL");

                    // KeyId is required and unique without a filter, so every CA has its own
                    // signing key and no key can serve two CAs. CA names are unique across the
                    // whole table.
                    b.HasIndex("KeyId")
                        .IsUnique();

                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("CAs");
                });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Certificate", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    // The five Agreement properties match the columns Up adds. None is marked
                    // IsRequired, which agrees with their nullable columns.
                    b.Property<string>("AgreementContentDigest")
                        .HasMaxLength(32);

                    b.Property<long?>("AgreementContentLength");

                    b.Property<string>("AgreementContentType")
                        .HasMaxLength(50);

                    b.Property<byte[]>("AgreementSignature")
                        .HasMaxLength(512);

                    b.Property<byte[]>("AgreementToSignHash")
                        .HasMaxLength(64);

                    b.Property<string>("Alias")
                        .HasMaxLength(200);

                    b.Property<Guid>("CAId");

                    b.Property<string>("ContentDigest")
                        .IsRequired()
                        .HasMaxLength(32);

                    b.Property<int>("ContentLength");

                    b.Property<DateTime>("DateExpiresUtc");

                    b.Property<DateTime>("DateIssuedUtc");

                    b.Property<DateTime?>("DateRevokedUtc");

                    b.Property<string>("FormatCode")
                        .HasMaxLength(8);

                    b.Property<bool>("IsCA");

                    b.Property<bool?>("IsFinalCA");

                    b.Property<Guid?>("KeyId");

                    b.Property<string>("KeywordsJson");

                    // Uses the same 'PK' database default as the CA kind code, applied when an
                    // insert leaves the value unset.
                    b.Property<string>("KindCode")
                        .IsRequired()
                        .ValueGeneratedOnAdd()
                        .HasMaxLength(2)
                        .HasDefaultValue("PK");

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

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Crl", b =>
                {
                    // This integer key is an IDENTITY column, as are the keys of
                    // SubscriptionAccess, Event, VerifiedChallenge and DataProtectionKey. The
                    // database assigns these keys on insert, so they are unknown until the row is
                    // saved.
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

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Order", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Alias")
                        .HasMaxLength(200);

                    b.Property<Guid>("CAId");

                    b.Property<Guid?>("CertificateId");

                    b.Property<int>("ConfirmAttempts");

                    b.Property<int>("ConfirmFailures");

                    b.Property<DateTime>("DateCreatedUtc");

                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200);

                    b.Property<string>("FormatCode")
                        .IsRequired()
                        .HasMaxLength(8);

                    b.Property<bool>("IsLocked");

                    b.Property<int>("IssueAttempts");

                    b.Property<string>("KeywordsJson");

                    b.Property<string>("KindCode")
                        .IsRequired()
                        .HasMaxLength(2);

                    b.Property<string>("ParametersJson");

                    b.Property<string>("PhoneNumber")
                        .HasMaxLength(20);

                    b.Property<string>("Secret")
                        .HasMaxLength(32);

                    b.Property<Guid?>("SubjectUserId");

                    b.Property<Guid>("SubscriptionId");

                    b.Property<Guid?>("TemplateId");

                    b.Property<DateTime?>("ValidityEndUtc");

                    b.HasKey("Id");

                    b.HasIndex("CAId");

                    b.HasIndex("CertificateId");

                    // Secret is unique only among non-NULL values, so many orders may have no
                    // secret, but no two orders may share the same one.
                    b.HasIndex("Secret")
                        .IsUnique()
                        .HasFilter("[Secret] IS NOT NULL");

                    b.HasIndex("SubjectUserId");

                    b.HasIndex("SubscriptionId");

                    b.HasIndex("TemplateId");

                    b.ToTable("Orders");
                });

            // The SigningKey entity is stored in a table named Keys, not SigningKeys.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.SigningKey", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CsrDigest")
                        .IsRequired()
                        .HasMaxLength(32);

                    b.Property<int>("CsrLength");

                    b.Property<bool>("IsDeleted");

                    b.Property<bool>("IsPinProtected");

                    b.Property<string>("KeyStore")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<string>("KeyStoreParametersJson");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<Guid>("SubscriptionId");

                    b.HasKey("Id");

                    // Name uniqueness applies only to rows with IsDeleted = 0. A soft-deleted key
                    // keeps its row but frees its name. For example, after key 'A' is marked
                    // deleted, a new 'A' in the same subscription is accepted, but two live 'A'
                    // keys are rejected.
                    b.HasIndex("SubscriptionId", "Name")
                        .IsUnique()
                        .HasFilter("[IsDeleted] = 0");

                    b.ToTable("Keys");
                });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Subscription", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("AccessDomainsJson");

                    b.Property<string>("Alias")
                        .HasMaxLength(300);

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("Name")
                        .HasMaxLength(300);

                    b.Property<Guid?>("OwnerId");

                    b.Property<Guid?>("ParentSubscriptionId");

                    b.HasKey("Id");

                    // OwnerId is unique among non-NULL values, which backs the one-to-one
                    // User.PersonalSubscription relationship configured below. A user owns at most
                    // one subscription, while any number of subscriptions may have no owner.
                    b.HasIndex("OwnerId")
                        .IsUnique()
                        .HasFilter("[OwnerId] IS NOT NULL");

                    // ParentSubscriptionId is likewise unique among non-NULL values, so no two
                    // subscriptions may name the same parent.
                    b.HasIndex("ParentSubscriptionId")
                        .IsUnique()
                        .HasFilter("[ParentSubscriptionId] IS NOT NULL");

                    b.ToTable("Subscriptions");
                });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.SubscriptionAccess", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<Guid>("AgentId");

                    b.Property<int>("RoleFlags");

                    b.Property<Guid>("SubscriptionId");

                    b.HasKey("Id");

                    // The composite index below starts with AgentId, so this separate
                    // SubscriptionId index serves queries that filter by subscription alone.
                    b.HasIndex("SubscriptionId");

                    // Allows at most one access row for each agent and subscription pair. A second
                    // row for the same pair is rejected by the database, so a change to RoleFlags
                    // has to update the existing row.
                    b.HasIndex("AgentId", "SubscriptionId")
                        .IsUnique();

                    b.ToTable("SubscriptionAccess");
                });

            // Templates is the table-per-hierarchy table for Template and the PKTemplate subtype
            // configured further down. Discriminator is 'Template' for base rows and 'PKTemplate'
            // for the subtype, which is the value the UPDATE in Up matches.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Template", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("AllowCustomValidity");

                    b.Property<string>("Discriminator")
                        .IsRequired();

                    b.Property<string>("FormatCode")
                        .IsRequired()
                        .HasMaxLength(8);

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("KindCode")
                        .IsRequired()
                        .HasMaxLength(2);

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(100);

                    b.Property<string>("ParametersJson");

                    b.Property<string>("PolicyOid")
                        .HasMaxLength(50);

                    b.Property<string>("PolicyStatementUrl")
                        .HasMaxLength(200);

                    b.Property<Guid>("SubscriptionId");

                    b.Property<string>("ValidityStr")
                        .HasMaxLength(20);

                    b.HasKey("Id");

                    // As with signing keys, template names must be unique only among non-deleted
                    // templates of a subscription, so a soft-deleted template's name can be
                    // reused.
                    b.HasIndex("SubscriptionId", "Name")
                        .IsUnique()
                        .HasFilter("[IsDeleted] = 0");

                    b.ToTable("Templates");

                    b.HasDiscriminator<string>("Discriminator").HasValue("Template");
                });

            // The entity name is the full closed generic type name, so both this block and the
            // relationship block for events further down must spell it exactly the same way.
            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Event<Melsano.Amplia.Site.Entities.Subscription, Melsano.Amplia.Site.Entities.Agent, Melsano.Amplia.Site.Entities.SubscriptionAccess, Melsano.Amplia.Api.EventTypes, Melsano.Amplia.Api.EntityTypes, Melsano.Amplia.Api.Roles, Melsano.Amplia.Api.RootRoles>", b =>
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

                    // EntityId has no foreign key, so the pair (EntityTypeCode, EntityId) is the
                    // only link from an event to the entity it concerns. This composite index
                    // serves lookups by that pair.
                    b.HasIndex("EntityTypeCode", "EntityId");

                    b.ToTable("Events");
                });

            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Invite<Melsano.Amplia.Site.Entities.Subscription, Melsano.Amplia.Site.Entities.Agent, Melsano.Amplia.Site.Entities.SubscriptionAccess, Melsano.Amplia.Api.Authorization.AuthorizationData, Melsano.Amplia.Api.Authorization.RootAuthorizationData, Melsano.Amplia.Api.EntityTypes, Melsano.Amplia.Api.Roles, Melsano.Amplia.Api.RootRoles>", b =>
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

                    // ClaimCode is unique across all invites, so each code resolves to at most one
                    // invite.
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

            // This table holds the keys of ASP.NET Core Data Protection's Entity Framework Core
            // key store, one row per key with its name and XML.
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

            // Application stores its extra columns in the Agents table. Columns that come from a
            // derived type in this hierarchy are nullable in the database, as Up's
            // RequireAgreementSignature column is, because the other row kinds leave them empty.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Application", b =>
                {
                    b.HasBaseType("Melsano.Amplia.Site.Entities.Agent");

                    b.Property<string>("GrantAppId")
                        .HasMaxLength(36);

                    b.Property<bool>("IsDeleted");

                    b.Property<Guid?>("SubscriptionId");

                    // GrantAppId must be unique only among live applications that have one. Once
                    // an application is marked IsDeleted, its GrantAppId can be used by another
                    // application.
                    b.HasIndex("GrantAppId")
                        .IsUnique()
                        .HasFilter("[GrantAppId] IS NOT NULL AND [IsDeleted] = 0");

                    // Within one subscription, live applications need distinct names. User rows
                    // share this table with a NULL SubscriptionId, so the filter keeps them out of
                    // this index.
                    b.HasIndex("SubscriptionId", "Name")
                        .IsUnique()
                        .HasFilter("[SubscriptionId] IS NOT NULL AND [Name] IS NOT NULL AND [IsDeleted] = 0");

                    b.HasDiscriminator().HasValue("Application");
                });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.User", b =>
                {
                    b.HasBaseType("Melsano.Amplia.Site.Entities.Agent");

                    b.Property<string>("Cpf")
                        .HasMaxLength(11);

                    b.Property<DateTime?>("DateOfBirth");

                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200);

                    b.Property<string>("Phone")
                        .HasMaxLength(20);

                    // Subject is required for User, but its column is shared with Application rows
                    // that have no Subject. The unique index therefore filters out NULLs; without
                    // the filter, the NULL Subjects of Application rows would collide.
                    b.Property<string>("Subject")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.HasIndex("Subject")
                        .IsUnique()
                        .HasFilter("[Subject] IS NOT NULL");

                    b.HasDiscriminator().HasValue("User");
                });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.PKTemplate", b =>
                {
                    b.HasBaseType("Melsano.Amplia.Site.Entities.Template");

                    b.Property<int>("DefaultKeySize");

                    b.Property<int?>("KeyMediaConstraints");

                    b.Property<int?>("MinimumKeySize");

                    // Mapped as a non-nullable bool while its column is nullable. Reading a
                    // PKTemplate row with NULL here would fail to materialize, which is why Up
                    // sets every existing PKTemplate row to 0.
                    b.Property<bool>("RequireAgreementSignature");

                    b.HasDiscriminator().HasValue("PKTemplate");
                });

            // Relationships are declared in a second pass, after every entity type has been
            // defined. Both defaults here are optional because their foreign keys are nullable
            // Guids.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Agent", b =>
                {
                    b.HasOne("Melsano.Amplia.Site.Entities.CA", "DefaultCA")
                        .WithMany()
                        .HasForeignKey("DefaultCAId");

                    b.HasOne("Melsano.Amplia.Site.Entities.Template", "DefaultTemplate")
                        .WithMany()
                        .HasForeignKey("DefaultTemplateId");
                });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.ApplicationKey", b =>
                {
                    // Deleting an Application also deletes its ApplicationKeys.
                    b.HasOne("Melsano.Amplia.Site.Entities.Application", "Application")
                        .WithMany()
                        .HasForeignKey("ApplicationId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.CA", b =>
                {
                    // One-to-one: a certificate can back at most one CA, which the filtered unique
                    // index on CertificateId enforces in the database.
                    b.HasOne("Melsano.Amplia.Site.Entities.Certificate", "Certificate")
                        .WithOne("AssociatedCA")
                        .HasForeignKey("Melsano.Amplia.Site.Entities.CA", "CertificateId");

                    // Restrict stops a SigningKey from being deleted while a CA still uses it. The
                    // CA has to be removed, or moved to another key, first.
                    b.HasOne("Melsano.Amplia.Site.Entities.SigningKey", "Key")
                        .WithOne("AssociatedCA")
                        .HasForeignKey("Melsano.Amplia.Site.Entities.CA", "KeyId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Certificate", b =>
                {
                    // Restrict blocks deleting a CA while any certificate still references it. The
                    // certificate's link to a SigningKey below is optional, because KeyId is
                    // nullable.
                    b.HasOne("Melsano.Amplia.Site.Entities.CA", "CA")
                        .WithMany("Certificates")
                        .HasForeignKey("CAId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Melsano.Amplia.Site.Entities.SigningKey", "Key")
                        .WithMany("Certificates")
                        .HasForeignKey("KeyId");
                });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Crl", b =>
                {
                    // CRLs cascade with their CA, but certificates and orders use Restrict.
                    // Deleting a CA therefore removes its CRLs only once no certificate or order
                    // still references it.
                    b.HasOne("Melsano.Amplia.Site.Entities.CA", "CA")
                        .WithMany("Crls")
                        .HasForeignKey("CAId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Order", b =>
                {
                    b.HasOne("Melsano.Amplia.Site.Entities.CA", "CA")
                        .WithMany("Orders")
                        .HasForeignKey("CAId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Melsano.Amplia.Site.Entities.Certificate", "Certificate")
                        .WithMany()
                        .HasForeignKey("CertificateId");

                    b.HasOne("Melsano.Amplia.Site.Entities.User", "SubjectUser")
                        .WithMany()
                        .HasForeignKey("SubjectUserId");

                    // Deleting a subscription cascades to its orders, and likewise to its signing
                    // keys and templates below. SubscriptionAccess, Events, Invites and
                    // Applications use Restrict, so any of their rows still pointing at the
                    // subscription block the delete.
                    b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Amplia.Site.Entities.Template", "Template")
                        .WithMany("Orders")
                        .HasForeignKey("TemplateId");
                });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.SigningKey", b =>
                {
                    b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Subscription", b =>
                {
                    // The dependent side is Subscription, through OwnerId, so a user can exist
                    // without a personal subscription, and the unique OwnerId index limits each
                    // user to one.
                    b.HasOne("Melsano.Amplia.Site.Entities.User", "Owner")
                        .WithOne("PersonalSubscription")
                        .HasForeignKey("Melsano.Amplia.Site.Entities.Subscription", "OwnerId");
                });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.SubscriptionAccess", b =>
                {
                    // There is no navigation on the SubscriptionAccess side; Agent reaches these
                    // rows through AppSubscriptions. Deleting an agent removes its access rows,
                    // while the subscription side below is Restrict.
                    b.HasOne("Melsano.Amplia.Site.Entities.Agent")
                        .WithMany("AppSubscriptions")
                        .HasForeignKey("AgentId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Template", b =>
                {
                    b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Event<Melsano.Amplia.Site.Entities.Subscription, Melsano.Amplia.Site.Entities.Agent, Melsano.Amplia.Site.Entities.SubscriptionAccess, Melsano.Amplia.Api.EventTypes, Melsano.Amplia.Api.EntityTypes, Melsano.Amplia.Api.Roles, Melsano.Amplia.Api.RootRoles>", b =>
                {
                    // AgentId is nullable, so an event can be recorded without an agent, and no
                    // delete rule is set for this relationship.
                    b.HasOne("Melsano.Amplia.Site.Entities.Agent", "Agent")
                        .WithMany()
                        .HasForeignKey("AgentId");

                    b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Invite<Melsano.Amplia.Site.Entities.Subscription, Melsano.Amplia.Site.Entities.Agent, Melsano.Amplia.Site.Entities.SubscriptionAccess, Melsano.Amplia.Api.Authorization.AuthorizationData, Melsano.Amplia.Api.Authorization.RootAuthorizationData, Melsano.Amplia.Api.EntityTypes, Melsano.Amplia.Api.Roles, Melsano.Amplia.Api.RootRoles>", b =>
                {
                    // Deleting an agent deletes its invites, while a subscription with pending
                    // invites cannot be deleted because of the Restrict rule below.
                    b.HasOne("Melsano.Amplia.Site.Entities.Agent", "Agent")
                        .WithMany()
                        .HasForeignKey("AgentId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Application", b =>
                {
                    // Restrict keeps a subscription from being deleted while any Application row
                    // still references it. Applications with a NULL SubscriptionId are not
                    // affected.
                    b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });
        }
    }
}
