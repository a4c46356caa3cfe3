/*
 * Adds a DataProtectionKeys table to a SQL Server database as one step in an Entity Framework Core
 * migration chain, and removes it again on rollback. Up creates the table with an identity integer
 * key and two nullable text columns. Down drops that table, so running Up and then Down leaves the
 * schema as it was. BuildTargetModel never touches the database: it records, by entity name, the
 * whole model as it stands once this step has run. That model includes a DataProtectionKey entity
 * whose columns match the table built in Up.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Melsano.Amplia.Site.Entities;

namespace Melsano.Amplia.Site.Migrations.SqlServer;

/// <summary>
/// These attributes bind the migration to SqlServerDbContext and give it its ID. EF Core sorts
/// migrations by that ID and records it in its history table once applied, so renaming it makes an
/// applied migration look new.
/// </summary>
[DbContextAttribute(typeof(SqlServerDbContext))]
[MigrationAttribute("20190709230016_V2_15")]
public class V2_15 : Microsoft.EntityFrameworkCore.Migrations.Migration
{
	protected override void Up(MigrationBuilder migrationBuilder)
	{
		// Id becomes an identity column because of the annotation. FriendlyName and Xml have no
		// max length, so SQL Server stores them as nvarchar(max). The constraint name
		// PK_DataProtectionKeys is removed along with the table in Down.
		migrationBuilder.CreateTable(
			name: "DataProtectionKeys",
			columns: table => new
				{
					Id = table.Column<int>(nullable: false)
						.Annotation(
							"SqlServer:ValueGenerationStrategy",
							SqlServerValueGenerationStrategy.IdentityColumn),
					FriendlyName = table.Column<string>(nullable: true),
					Xml = table.Column<string>(nullable: true)
				},
			constraints: table => { table.PrimaryKey("PK_DataProtectionKeys", x => x.Id); });
	}

	protected override void Down(MigrationBuilder migrationBuilder)
	{
		// Dropping the table also discards every row stored in it; Down restores only the schema,
		// not the data.
		migrationBuilder.DropTable(
			name: "DataProtectionKeys");
	}

	/// <summary>
	/// Entities here are named by string rather than by CLR type, so this model stays readable even
	/// if the entity classes later change shape.
	/// </summary>
	protected override void BuildTargetModel(ModelBuilder modelBuilder)
	{
		// Model-wide settings: identifiers are capped at 128 characters, SQL Server's limit, and
		// integer keys default to identity columns.
		modelBuilder
			.HasAnnotation("ProductVersion", "2.2.1-servicing-10028")
			.HasAnnotation("Relational:MaxIdentifierLength", 128)
			.HasAnnotation("SqlServer:ValueGenerationStrategy",
				SqlServerValueGenerationStrategy.IdentityColumn);

		// Agent is the root of a single-table hierarchy. Application and User, declared further
		// down with HasBaseType, share the Agents table, and Discriminator holds "Agent",
		// "Application" or "User" to tell the rows apart.
		modelBuilder.Entity("Melsano.Amplia.Site.Entities.Agent",
			b =>
			{
				// For Guid keys marked ValueGeneratedOnAdd, EF Core creates the value on the
				// client when an entity is added without one.
				b.Property<Guid>("Id")
					.ValueGeneratedOnAdd();

				b.Property<Guid?>("DefaultCAId");

				b.Property<Guid?>("DefaultTemplateId");

				b.Property<string>("Discriminator")
					.IsRequired();

				b.Property<string>("Name")
					.IsRequired()
					.HasMaxLength(200);

				b.HasKey("Id");

				// These two indexes back the optional foreign keys to CA and Template declared in
				// the relationship section below.
				b.HasIndex("DefaultCAId");

				b.HasIndex("DefaultTemplateId");

				b.ToTable("Agents");

				b.HasDiscriminator<string>("Discriminator").HasValue("Agent");
			});

		modelBuilder.Entity("Melsano.Amplia.Site.Entities.ApplicationKey",
			b =>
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

		// A certificate authority row. It points at an optional certificate and a required signing
		// key, both enforced one-to-one by the unique indexes below.
		modelBuilder.Entity("Melsano.Amplia.Site.Entities.CA",
			b =>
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

				// The database default "PK" fills KindCode when an insert omits it.
				// ValueGeneratedOnAdd tells EF Core that the store may supply this value.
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

				// SQL Server counts NULLs as equal in a unique index. Filtering out NULL lets many
				// CAs have no certificate, while any one certificate can still back only one CA.
				b.HasIndex("CertificateId")
					.IsUnique()
					.HasFilter("[CertificateId] IS NOT NULL");

				// KeyId is a non-nullable Guid, so no filter is needed: every CA has a key, and no
				// two CAs share one.
				b.HasIndex("KeyId")
					.IsUnique();

				b.HasIndex("Name")
					.IsUnique();

				b.ToTable("CAs");
			});

		// KindCode uses the same "PK" database default as on CA. Number and IsFinalCA are
		// nullable, so rows may leave them unset.
		modelBuilder.Entity("Melsano.Amplia.Site.Entities.Certificate",
			b =>
			{
				b.Property<Guid>("Id")
					.ValueGeneratedOnAdd();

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

		modelBuilder.Entity("Melsano.Amplia.Site.Entities.Crl",
			b =>
			{
				// Crl, Event, SubscriptionAccess and DataProtectionKey use identity integer keys,
				// unlike the Guid keys of the other entities.
				b.Property<int>("Id")
					.ValueGeneratedOnAdd()
					.HasAnnotation("SqlServer:ValueGenerationStrategy",
						SqlServerValueGenerationStrategy.IdentityColumn);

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

		// EntityId is not tied to any table by a relationship in this model. It is located through
		// the composite index below, together with EntityTypeCode.
		modelBuilder.Entity("Melsano.Amplia.Site.Entities.Event",
			b =>
			{
				b.Property<int>("Id")
					.ValueGeneratedOnAdd()
					.HasAnnotation("SqlServer:ValueGenerationStrategy",
						SqlServerValueGenerationStrategy.IdentityColumn);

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

				// Column order matters: the index serves lookups by EntityTypeCode alone or by
				// EntityTypeCode plus EntityId, but not by EntityId alone.
				b.HasIndex("EntityTypeCode", "EntityId");

				b.ToTable("Events");
			});

		modelBuilder.Entity("Melsano.Amplia.Site.Entities.Invite",
			b =>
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

				// ClaimCode is required, so its unique index needs no NULL filter.
				b.HasIndex("ClaimCode")
					.IsUnique();

				b.HasIndex("SubscriptionId");

				b.ToTable("Invites");
			});

		modelBuilder.Entity("Melsano.Amplia.Site.Entities.Order",
			b =>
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

				// Unlike on CA and Certificate, KindCode here has no database default and must be
				// supplied on insert.
				b.Property<string>("KindCode")
					.IsRequired()
					.HasMaxLength(2);

				b.Property<string>("ParametersJson");

				b.Property<string>("PhoneNumber")
					.HasMaxLength(20);

				b.Property<string>("Secret")
					.HasMaxLength(32);

				b.Property<Guid>("SubscriptionId");

				b.Property<Guid?>("TemplateId");

				b.Property<DateTime?>("ValidityEndUtc");

				b.HasKey("Id");

				b.HasIndex("CAId");

				b.HasIndex("CertificateId");

				// The filter lets any number of orders have no Secret, while every non-null Secret
				// must be unique across orders.
				b.HasIndex("Secret")
					.IsUnique()
					.HasFilter("[Secret] IS NOT NULL");

				b.HasIndex("SubscriptionId");

				b.HasIndex("TemplateId");

				b.ToTable("Orders");
			});

		// The SigningKey entity maps to a table named "Keys", not "SigningKeys".
		modelBuilder.Entity("Melsano.Amplia.Site.Entities.SigningKey",
			b =>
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

				// With the IsDeleted = 0 filter, names are unique per subscription only among live
				// rows. For subscription S, one deleted and one live row named "a" may coexist,
				// but a second live "a" is rejected.
				b.HasIndex("SubscriptionId", "Name")
					.IsUnique()
					.HasFilter("[IsDeleted] = 0");

				b.ToTable("Keys");
			});

		modelBuilder.Entity("Melsano.Amplia.Site.Entities.Subscription",
			b =>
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

		modelBuilder.Entity("Melsano.Amplia.Site.Entities.SubscriptionAccess",
			b =>
			{
				b.Property<int>("Id")
					.ValueGeneratedOnAdd()
					.HasAnnotation("SqlServer:ValueGenerationStrategy",
						SqlServerValueGenerationStrategy.IdentityColumn);

				// Access is stored as a plain integer; its meaning is set by the entity code, not
				// by this model.
				b.Property<int>("Access");

				b.Property<Guid>("AgentId");

				b.Property<Guid?>("SubscriptionId");

				b.HasKey("Id");

				b.HasIndex("AgentId");

				b.HasIndex("SubscriptionId");

				b.ToTable("SubscriptionAccess");
			});

		// Template is the root of a second single-table hierarchy, with PKTemplate as its subtype
		// in the Templates table.
		modelBuilder.Entity("Melsano.Amplia.Site.Entities.Template",
			b =>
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

				b.Property<Guid>("SubscriptionId");

				b.Property<string>("ValidityStr")
					.HasMaxLength(20);

				b.HasKey("Id");

				// This uses the same soft-delete uniqueness rule as signing keys: a deleted
				// template's name can be reused within its subscription.
				b.HasIndex("SubscriptionId", "Name")
					.IsUnique()
					.HasFilter("[IsDeleted] = 0");

				b.ToTable("Templates");

				b.HasDiscriminator<string>("Discriminator").HasValue("Template");
			});

		// This entity describes the same table that Up creates, so the model and the schema agree
		// after the migration.
		modelBuilder.Entity("Microsoft.AspNetCore.DataProtection.EntityFrameworkCore.DataProtectionKey",
			b =>
			{
				b.Property<int>("Id")
					.ValueGeneratedOnAdd()
					.HasAnnotation("SqlServer:ValueGenerationStrategy",
						SqlServerValueGenerationStrategy.IdentityColumn);

				b.Property<string>("FriendlyName");

				b.Property<string>("Xml");

				b.HasKey("Id");

				b.ToTable("DataProtectionKeys");
			});

		modelBuilder.Entity("Melsano.Amplia.Site.Entities.Application",
			b =>
			{
				b.HasBaseType("Melsano.Amplia.Site.Entities.Agent");

				// In a shared table, properties of a subtype become nullable columns. Agent and
				// User rows therefore hold NULL in IsDeleted and SubscriptionId.
				b.Property<bool>("IsDeleted");

				b.Property<Guid?>("SubscriptionId");

				// The filter keeps User rows, whose SubscriptionId and IsDeleted are NULL, out of
				// this index. Unique names are then enforced only among live Applications of one
				// subscription.
				b.HasIndex("SubscriptionId", "Name")
					.IsUnique()
					.HasFilter("[SubscriptionId] IS NOT NULL AND [Name] IS NOT NULL AND [IsDeleted] = 0");

				b.HasDiscriminator().HasValue("Application");
			});

		modelBuilder.Entity("Melsano.Amplia.Site.Entities.User",
			b =>
			{
				b.HasBaseType("Melsano.Amplia.Site.Entities.Agent");

				b.Property<string>("EmailAddress")
					.HasMaxLength(200);

				b.Property<string>("Subject")
					.IsRequired()
					.HasMaxLength(200);

				// Subject is required for User but NULL for Application rows in the shared table.
				// Without the filter, those NULLs would collide in the unique index.
				b.HasIndex("Subject")
					.IsUnique()
					.HasFilter("[Subject] IS NOT NULL");

				b.HasDiscriminator().HasValue("User");
			});

		modelBuilder.Entity("Melsano.Amplia.Site.Entities.PKTemplate",
			b =>
			{
				b.HasBaseType("Melsano.Amplia.Site.Entities.Template");

				// DefaultKeySize is non-nullable on PKTemplate, while the two other key settings
				// are optional.
				b.Property<int>("DefaultKeySize");

				b.Property<int?>("KeyMediaConstraints");

				b.Property<int?>("MinimumKeySize");

				b.HasDiscriminator().HasValue("PKTemplate");
			});

		// Relationships are declared in a second pass, after every entity exists, so each HasOne
		// can name any entity. Both foreign keys are optional and no OnDelete is given, so EF
		// Core's default for optional relationships applies.
		modelBuilder.Entity("Melsano.Amplia.Site.Entities.Agent",
			b =>
			{
				b.HasOne("Melsano.Amplia.Site.Entities.CA", "DefaultCA")
					.WithMany()
					.HasForeignKey("DefaultCAId");

				b.HasOne("Melsano.Amplia.Site.Entities.Template", "DefaultTemplate")
					.WithMany()
					.HasForeignKey("DefaultTemplateId");
			});

		modelBuilder.Entity("Melsano.Amplia.Site.Entities.ApplicationKey",
			b =>
			{
				// Deleting an Application cascades to all of its keys.
				b.HasOne("Melsano.Amplia.Site.Entities.Application", "Application")
					.WithMany("Keys")
					.HasForeignKey("ApplicationId")
					.OnDelete(DeleteBehavior.Cascade);
			});

		modelBuilder.Entity("Melsano.Amplia.Site.Entities.CA",
			b =>
			{
				// In a one-to-one relationship neither side is the obvious dependent, so
				// HasForeignKey names CA as the side holding the key.
				b.HasOne("Melsano.Amplia.Site.Entities.Certificate", "Certificate")
					.WithOne("AssociatedCA")
					.HasForeignKey("Melsano.Amplia.Site.Entities.CA", "CertificateId");

				// Restrict blocks deleting a signing key while a CA still refers to it.
				b.HasOne("Melsano.Amplia.Site.Entities.SigningKey", "Key")
					.WithOne("AssociatedCA")
					.HasForeignKey("Melsano.Amplia.Site.Entities.CA", "KeyId")
					.OnDelete(DeleteBehavior.Restrict);
			});

		modelBuilder.Entity("Melsano.Amplia.Site.Entities.Certificate",
			b =>
			{
				// A CA cannot be deleted while certificates refer to it, yet its CRLs, declared
				// next, are removed with it.
				b.HasOne("Melsano.Amplia.Site.Entities.CA", "CA")
					.WithMany("Certificates")
					.HasForeignKey("CAId")
					.OnDelete(DeleteBehavior.Restrict);

				b.HasOne("Melsano.Amplia.Site.Entities.SigningKey", "Key")
					.WithMany("Certificates")
					.HasForeignKey("KeyId");
			});

		modelBuilder.Entity("Melsano.Amplia.Site.Entities.Crl",
			b =>
			{
				b.HasOne("Melsano.Amplia.Site.Entities.CA", "CA")
					.WithMany("Crls")
					.HasForeignKey("CAId")
					.OnDelete(DeleteBehavior.Cascade);
			});

		modelBuilder.Entity("Melsano.Amplia.Site.Entities.Event",
			b =>
			{
				// AgentId is optional here, and events are not deleted when their agent is.
				b.HasOne("Melsano.Amplia.Site.Entities.Agent", "Agent")
					.WithMany("Events")
					.HasForeignKey("AgentId");

				b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
					.WithMany("Events")
					.HasForeignKey("SubscriptionId")
					.OnDelete(DeleteBehavior.Restrict);
			});

		modelBuilder.Entity("Melsano.Amplia.Site.Entities.Invite",
			b =>
			{
				// Deleting an agent removes its invites, but a subscription with invites cannot be
				// deleted.
				b.HasOne("Melsano.Amplia.Site.Entities.Agent", "Agent")
					.WithMany("Invites")
					.HasForeignKey("AgentId")
					.OnDelete(DeleteBehavior.Cascade);

				b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
					.WithMany("Invites")
					.HasForeignKey("SubscriptionId")
					.OnDelete(DeleteBehavior.Restrict);
			});

		modelBuilder.Entity("Melsano.Amplia.Site.Entities.Order",
			b =>
			{
				// Orders block deleting their CA, but are removed along with their subscription.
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

		modelBuilder.Entity("Melsano.Amplia.Site.Entities.SigningKey",
			b =>
			{
				// Deleting a subscription removes its signing keys. A key still used by a CA
				// blocks that delete because of the Restrict rule on CA.
				b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
					.WithMany("Keys")
					.HasForeignKey("SubscriptionId")
					.OnDelete(DeleteBehavior.Cascade);
			});

		modelBuilder.Entity("Melsano.Amplia.Site.Entities.SubscriptionAccess",
			b =>
			{
				// Access rows go away with their agent, but block deleting the subscription they
				// point to.
				b.HasOne("Melsano.Amplia.Site.Entities.Agent", "Agent")
					.WithMany("Subscriptions")
					.HasForeignKey("AgentId")
					.OnDelete(DeleteBehavior.Cascade);

				b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
					.WithMany("Agents")
					.HasForeignKey("SubscriptionId")
					.OnDelete(DeleteBehavior.Restrict);
			});

		modelBuilder.Entity("Melsano.Amplia.Site.Entities.Template",
			b =>
			{
				// Templates are deleted together with their subscription, and Subscription has no
				// navigation back to them.
				b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
					.WithMany()
					.HasForeignKey("SubscriptionId")
					.OnDelete(DeleteBehavior.Cascade);
			});

		modelBuilder.Entity("Melsano.Amplia.Site.Entities.Application",
			b =>
			{
				// A subscription that still owns applications cannot be deleted.
				b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
					.WithMany("Applications")
					.HasForeignKey("SubscriptionId")
					.OnDelete(DeleteBehavior.Restrict);
			});
	}
}
