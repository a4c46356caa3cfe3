/*
 * Adds four non-nullable tracking columns to the Orders table and records the model snapshot that
 * the next migration is compared against. Up adds ConfirmAttempts, ConfirmFailures and
 * IssueAttempts as int columns defaulting to 0, and IsLocked as a bit defaulting to false, so
 * existing order rows get those values without a separate data step. Down drops the same four
 * columns and discards whatever they held. BuildTargetModel issues no SQL; it first declares each
 * entity's scalar properties, keys and indexes, then in a second pass declares the foreign keys
 * between the entities.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Melsano.Amplia.Site.Entities;

namespace Melsano.Amplia.Site.Migrations.SqlServer
{
    /// <summary>
    /// The DbContext attribute ties this migration to SqlServerDbContext, so only that context's
    /// migration history picks it up. The Migration attribute string is the identifier written to
    /// the history table once Up has run, and migrations are applied in the order of these
    /// identifiers; changing it makes the tool treat this migration as not yet applied.
    /// </summary>
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20180908021225_V2_7")]
    public class V2_7 : Migration
    {
        /// <summary>
        /// Each column is added as NOT NULL with a default, because SQL Server refuses a NOT NULL
        /// column without a default on a table that already has rows. For example, an order created
        /// before this migration reads ConfirmAttempts 0, ConfirmFailures 0, IsLocked false and
        /// IssueAttempts 0 afterwards.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A plain int with no check constraint, so the database accepts negative values; any
            // lower bound is left to the application.
            migrationBuilder.AddColumn<int>(
                name: "ConfirmAttempts",
                table: "Orders",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "ConfirmFailures",
                table: "Orders",
                nullable: false,
                defaultValue: 0);

            // Stored as a SQL Server bit; the false default becomes 0 in existing rows.
            migrationBuilder.AddColumn<bool>(
                name: "IsLocked",
                table: "Orders",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<int>(
                name: "IssueAttempts",
                table: "Orders",
                nullable: false,
                defaultValue: 0);
        }

        /// <summary>
        /// Reverses Up by dropping the four columns. No index or foreign key refers to them, so
        /// their order does not matter, but the values are lost: running Up again resets every row
        /// to 0 and false.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "ConfirmAttempts",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "ConfirmFailures",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "IsLocked",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "IssueAttempts",
                table: "Orders");
        }

        /// <summary>
        /// Describes the whole schema as it stands after Up. The Order entity below must list the
        /// four new properties, or the next scaffolded migration would try to add them again.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // The 128-character identifier limit matches SQL Server's. The model-wide
            // IdentityColumn strategy makes int keys marked ValueGeneratedOnAdd become IDENTITY
            // columns, as on Crl, Event and SubscriptionAccess.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.1-rtm-30846")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Agent is the root of a table-per-hierarchy mapping: Application and User derive from
            // it, and the required Discriminator column holds "Agent", "Application" or "User" to
            // tell the row's type on load.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Agent", b =>
                {
                    // A Guid key marked ValueGeneratedOnAdd is filled in by EF Core on insert when
                    // left at Guid.Empty, not by the database.
                    b.Property<System.Guid>("Id")
                        .ValueGeneratedOnAdd();

                    // Both defaults are optional foreign keys, wired to CA and Template in the
                    // relationship pass below; the indexes that follow back those lookups.
                    b.Property<System.Guid?>("DefaultCAId");

                    b.Property<System.Guid?>("DefaultTemplateId");

                    b.Property<string>("Discriminator")
                        .IsRequired();

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.HasKey("Id");

                    b.HasIndex("DefaultCAId");

                    b.HasIndex("DefaultTemplateId");

                    b.ToTable("Agents");

                    b.HasDiscriminator<string>("Discriminator").HasValue("Agent");
                });

            // ApplicationKey rows belong to one Application through ApplicationId; the
            // relationship pass makes them cascade-delete with it.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.ApplicationKey", b =>
                {
                    b.Property<System.Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<System.Guid>("ApplicationId");

                    b.Property<System.DateTime>("DateCreatedUtc");

                    b.Property<System.DateTime>("DateExpiresUtc");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(100);

                    // Hash is required, so a key row can't be saved without one, and it is capped
                    // at 200 characters.
                    b.Property<string>("Hash")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.HasKey("Id");

                    b.HasIndex("ApplicationId");

                    b.ToTable("ApplicationKeys");
                });

            // A CA points to one signing key and at most one certificate, and owns many
            // certificates, CRLs and orders through the relationships declared later.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.CA", b =>
                {
                    b.Property<System.Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<System.Guid?>("CertificateId");

                    b.Property<string>("ContentDigest")
                        .IsRequired()
                        .HasMaxLength(32);

                    b.Property<int>("ContentLength");

                    // These two strings are required, with a 20-character limit on their text
                    // form.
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

                    b.Property<System.Guid>("KeyId");

                    // With HasDefaultValue the database column defaults to "PK";
                    // ValueGeneratedOnAdd makes EF omit the column on insert when the property is
                    // still null, so the database supplies "PK".
                    b.Property<string>("KindCode")
                        .IsRequired()
                        .ValueGeneratedOnAdd()
                        .HasMaxLength(2)
                        .HasDefaultValue("PK");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<System.Guid?>("RepositoryId");

                    b.Property<string>("SubjectName")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.HasKey("Id");

                    // A unique index on a nullable column would allow only one NULL in SQL Server,
                    // so the filter leaves NULL rows out: any number of CAs may lack a
                    // certificate, but two CAs can't point to the same one.
                    b.HasIndex("CertificateId")
                        .IsUnique()
                        .HasFilter("[CertificateId] IS NOT NULL");

                    // KeyId is a non-nullable Guid, so no filter is needed; every CA has its own
                    // key and no key serves two CAs.
                    b.HasIndex("KeyId")
                        .IsUnique();

                    // CA names are unique across the whole table, not per subscription.
                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("CAs");
                });

            // Certificate rows carry a required CAId and an optional KeyId; Number and IsFinalCA
            // are nullable, so rows may leave them empty.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Certificate", b =>
                {
                    b.Property<System.Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Alias")
                        .HasMaxLength(200);

                    b.Property<System.Guid>("CAId");

                    b.Property<string>("ContentDigest")
                        .IsRequired()
                        .HasMaxLength(32);

                    b.Property<int>("ContentLength");

                    b.Property<System.DateTime>("DateExpiresUtc");

                    b.Property<System.DateTime>("DateIssuedUtc");

                    b.Property<System.DateTime?>("DateRevokedUtc");

                    b.Property<string>("FormatCode")
                        .HasMaxLength(8);

                    b.Property<bool>("IsCA");

                    b.Property<bool?>("IsFinalCA");

                    b.Property<System.Guid?>("KeyId");

                    b.Property<string>("KeywordsJson");

                    // Same database default as CA.KindCode: an insert with a null KindCode is
                    // stored as "PK".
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

            // Crl uses an int identity key instead of a Guid, so the database assigns Id on
            // insert; Number is a separate required int column and is not generated.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Crl", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<System.Guid>("CAId");

                    b.Property<string>("ContentDigest")
                        .IsRequired()
                        .HasMaxLength(32);

                    b.Property<int>("ContentLength");

                    b.Property<System.DateTime>("DateExpiresUtc");

                    b.Property<System.DateTime>("DateIssuedUtc");

                    b.Property<int>("Number");

                    b.Property<int>("RevokedCount");

                    b.HasKey("Id");

                    b.HasIndex("CAId");

                    b.ToTable("Crls");
                });

            // Event has no foreign key on EntityId; the pair EntityTypeCode and EntityId names the
            // entity the event concerns, and nothing in this model checks that it exists.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Event", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<System.Guid?>("AgentId");

                    b.Property<System.DateTime>("DateUtc");

                    b.Property<string>("Details")
                        .HasMaxLength(1024);

                    b.Property<System.Guid>("EntityId");

                    b.Property<string>("EntityTypeCode")
                        .IsRequired()
                        .HasMaxLength(3);

                    b.Property<System.Guid?>("SubscriptionId");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(8);

                    b.HasKey("Id");

                    b.HasIndex("AgentId");

                    b.HasIndex("SubscriptionId");

                    // The composite index puts EntityTypeCode first, so it serves lookups by type
                    // code alone as well as by type code and id together.
                    b.HasIndex("EntityTypeCode", "EntityId");

                    b.ToTable("Events");
                });

            // Invite belongs to one Agent and optionally to a Subscription; ClaimCode is required
            // and unique, so two invites can't share a code.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Invite", b =>
                {
                    b.Property<System.Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("AccessJson");

                    b.Property<System.Guid>("AgentId");

                    b.Property<string>("ClaimCode")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<string>("EmailAddress")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<System.Guid?>("SubscriptionId");

                    b.HasKey("Id");

                    b.HasIndex("AgentId");

                    b.HasIndex("ClaimCode")
                        .IsUnique();

                    b.HasIndex("SubscriptionId");

                    b.ToTable("Invites");
                });

            // Order's four new properties appear here without HasDefaultValue, so EF writes the
            // entity's own value on every insert; the database defaults added in Up only fill rows
            // that existed when the columns were created.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Order", b =>
                {
                    b.Property<System.Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Alias")
                        .HasMaxLength(200);

                    b.Property<System.Guid>("CAId");

                    b.Property<System.Guid?>("CertificateId");

                    b.Property<int>("ConfirmAttempts");

                    b.Property<int>("ConfirmFailures");

                    b.Property<System.DateTime>("DateCreatedUtc");

                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200);

                    b.Property<string>("FormatCode")
                        .IsRequired()
                        .HasMaxLength(8);

                    b.Property<bool>("IsLocked");

                    b.Property<int>("IssueAttempts");

                    b.Property<string>("KeywordsJson");

                    // Unlike CA and Certificate, Order's KindCode has no database default, so
                    // every insert must set it.
                    b.Property<string>("KindCode")
                        .IsRequired()
                        .HasMaxLength(2);

                    b.Property<string>("ParametersJson");

                    b.Property<string>("PhoneNumber")
                        .HasMaxLength(20);

                    b.Property<string>("Secret")
                        .HasMaxLength(32);

                    b.Property<System.Guid>("SubscriptionId");

                    b.Property<System.Guid?>("TemplateId");

                    b.Property<System.DateTime?>("ValidityEndUtc");

                    b.HasKey("Id");

                    b.HasIndex("CAId");

                    b.HasIndex("CertificateId");

                    // Filtered on NOT NULL so any number of orders may have no Secret, while each
                    // non-null Secret stays unique.
                    b.HasIndex("Secret")
                        .IsUnique()
                        .HasFilter("[Secret] IS NOT NULL");

                    b.HasIndex("SubscriptionId");

                    b.HasIndex("TemplateId");

                    b.ToTable("Orders");
                });

            // The SigningKey entity is stored in the table named Keys, not SigningKeys.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.SigningKey", b =>
                {
                    b.Property<System.Guid>("Id")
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

                    b.Property<System.Guid>("SubscriptionId");

                    b.HasKey("Id");

                    // Names are unique per subscription only among rows with IsDeleted = 0.
                    // Example: with a deleted key "main" (IsDeleted 1) a new live "main" may be
                    // added, but a second live "main" in the same subscription is rejected.
                    b.HasIndex("SubscriptionId", "Name")
                        .IsUnique()
                        .HasFilter("[IsDeleted] = 0");

                    b.ToTable("Keys");
                });

            // Subscription holds only a name and a JSON column here; its links to orders, keys,
            // agents, invites, events and applications are declared from the other side in the
            // relationship pass.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Subscription", b =>
                {
                    b.Property<System.Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("AccessDomainsJson");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(100);

                    b.HasKey("Id");

                    b.ToTable("Subscriptions");
                });

            // SubscriptionAccess links an Agent to a Subscription, with the Access value stored as
            // an int; SubscriptionId is nullable, so a row may name no subscription.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.SubscriptionAccess", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<int>("Access");

                    b.Property<System.Guid>("AgentId");

                    b.Property<System.Guid?>("SubscriptionId");

                    b.HasKey("Id");

                    b.HasIndex("AgentId");

                    b.HasIndex("SubscriptionId");

                    b.ToTable("SubscriptionAccess");
                });

            // Template is the root of a second table-per-hierarchy mapping; PKTemplate derives
            // from it and the Discriminator column holds "Template" or "PKTemplate".
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Template", b =>
                {
                    b.Property<System.Guid>("Id")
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

                    b.Property<System.Guid>("SubscriptionId");

                    b.Property<string>("ValidityStr")
                        .HasMaxLength(20);

                    b.HasKey("Id");

                    // Same rule as for signing keys: a template name can be reused in a
                    // subscription once the earlier template is marked deleted.
                    b.HasIndex("SubscriptionId", "Name")
                        .IsUnique()
                        .HasFilter("[IsDeleted] = 0");

                    b.ToTable("Templates");

                    b.HasDiscriminator<string>("Discriminator").HasValue("Template");
                });

            // Application derives from Agent and adds a soft-delete flag and an optional
            // subscription; its rows carry "Application" in the Discriminator column.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Application", b =>
                {
                    b.HasBaseType("Melsano.Amplia.Site.Entities.Agent");

                    b.Property<bool>("IsDeleted");

                    b.Property<System.Guid?>("SubscriptionId");

                    // Uniqueness applies only to live applications with a subscription and a name;
                    // rows where SubscriptionId is null, or that are marked deleted, are not
                    // checked against each other.
                    b.HasIndex("SubscriptionId", "Name")
                        .IsUnique()
                        .HasFilter("[SubscriptionId] IS NOT NULL AND [Name] IS NOT NULL AND [IsDeleted] = 0");

                    b.ToTable("Application");

                    b.HasDiscriminator().HasValue("Application");
                });

            // User derives from Agent; Subject is required for a User and its rows carry "User" in
            // the Discriminator column.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.User", b =>
                {
                    b.HasBaseType("Melsano.Amplia.Site.Entities.Agent");

                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200);

                    b.Property<string>("Subject")
                        .IsRequired()
                        .HasMaxLength(200);

                    // The NOT NULL filter leaves rows without a Subject out of the index, so they
                    // never clash, while two users with the same Subject are rejected.
                    b.HasIndex("Subject")
                        .IsUnique()
                        .HasFilter("[Subject] IS NOT NULL");

                    b.ToTable("User");

                    b.HasDiscriminator().HasValue("User");
                });

            // PKTemplate adds key-size settings to Template: DefaultKeySize is required, while
            // MinimumKeySize and KeyMediaConstraints may be null.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.PKTemplate", b =>
                {
                    b.HasBaseType("Melsano.Amplia.Site.Entities.Template");

                    b.Property<int>("DefaultKeySize");

                    b.Property<int?>("KeyMediaConstraints");

                    b.Property<int?>("MinimumKeySize");

                    b.ToTable("PKTemplate");

                    b.HasDiscriminator().HasValue("PKTemplate");
                });

            // Second pass: foreign keys. Relationships with no OnDelete call here are optional
            // ones, and EF Core's default for those sets the key to null on tracked dependents
            // instead of a database cascade.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Agent", b =>
                {
                    b.HasOne("Melsano.Amplia.Site.Entities.CA", "DefaultCA")
                        .WithMany()
                        .HasForeignKey("DefaultCAId");

                    b.HasOne("Melsano.Amplia.Site.Entities.Template", "DefaultTemplate")
                        .WithMany()
                        .HasForeignKey("DefaultTemplateId");
                });

            // Deleting an Application deletes its keys in the database as well.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.ApplicationKey", b =>
                {
                    b.HasOne("Melsano.Amplia.Site.Entities.Application", "Application")
                        .WithMany("Keys")
                        .HasForeignKey("ApplicationId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Both links are one-to-one, keyed on the CA side. The Restrict on KeyId means a
            // signing key with a CA can't be deleted until that CA is gone.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.CA", b =>
                {
                    b.HasOne("Melsano.Amplia.Site.Entities.Certificate", "Certificate")
                        .WithOne("AssociatedCA")
                        .HasForeignKey("Melsano.Amplia.Site.Entities.CA", "CertificateId");

                    b.HasOne("Melsano.Amplia.Site.Entities.SigningKey", "Key")
                        .WithOne("AssociatedCA")
                        .HasForeignKey("Melsano.Amplia.Site.Entities.CA", "KeyId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            // Restrict on CAId blocks deleting a CA while certificates still refer to it; KeyId is
            // optional and has no database action.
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

            // CRLs have no life apart from their CA: deleting the CA deletes its CRLs.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Crl", b =>
                {
                    b.HasOne("Melsano.Amplia.Site.Entities.CA", "CA")
                        .WithMany("Crls")
                        .HasForeignKey("CAId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // AgentId is optional, so events may have no agent; Restrict blocks deleting a
            // subscription that still has events.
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

            // An Invite is deleted along with its Agent, while a subscription with invites can't
            // be deleted.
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

            // Orders cascade with their subscription, but Restrict on CAId blocks deleting a CA
            // that has orders; the certificate and template links are optional.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Order", b =>
                {
                    b.HasOne("Melsano.Amplia.Site.Entities.CA", "CA")
                        .WithMany("Orders")
                        .HasForeignKey("CAId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Melsano.Amplia.Site.Entities.Certificate", "Certificate")
                        .WithMany()
                        .HasForeignKey("CertificateId");

                    b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
                        .WithMany("Orders")
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Amplia.Site.Entities.Template", "Template")
                        .WithMany("Orders")
                        .HasForeignKey("TemplateId");
                });

            // Deleting a subscription cascades to its signing keys.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.SigningKey", b =>
                {
                    b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
                        .WithMany("Keys")
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Access rows go with their Agent but block deleting a subscription they refer to.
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

            // WithMany() with no name means Subscription has no navigation back to its templates;
            // templates are still cascade-deleted with it.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Template", b =>
                {
                    b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Restrict blocks deleting a subscription while applications still refer to it.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Application", b =>
                {
                    b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
                        .WithMany("Applications")
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });
        }
    }
}
