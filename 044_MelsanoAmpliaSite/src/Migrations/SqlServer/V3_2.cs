/*
 * Changes the SQL Server schema through EF Core migrations. Up links subscriptions to an owning
 * agent and orders to a subject agent, adds a PIN flag to signing keys and three personal-data
 * columns to agents, and lets subscription names be null. Down undoes these steps in reverse
 * dependency order: foreign keys first, then indexes, then columns, and finally the Name column is
 * made required again. BuildTargetModel describes the whole model as it stands once Up has run,
 * for the migrations tooling to compare against.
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
	/// The DbContext attribute ties this migration to SqlServerDbContext. EF sorts migrations by
	/// the id's leading digits, applies them in that order, and records the id in its history table
	/// once Up succeeds.
	/// </summary>
	[DbContext(typeof(SqlServerDbContext))]
	[Migration("20200309224500_V3_2")]
	public class V3_2 : Migration
	{
		protected override void Up(MigrationBuilder migrationBuilder)
		{
			// Only nullability changes here. Max length is 300 on both sides, and the omitted
			// oldNullable defaults to false, so the column goes from NOT NULL to NULL. Existing
			// names stay as they are.
			migrationBuilder.AlterColumn<string>(
				name: "Name",
				table: "Subscriptions",
				maxLength: 300,
				nullable: true,
				oldClrType: typeof(string),
				oldMaxLength: 300);

			// The column is nullable, so every existing subscription gets NULL. Nothing here
			// backfills an owner.
			migrationBuilder.AddColumn<Guid>(
				name: "OwnerId",
				table: "Subscriptions",
				nullable: true);

			migrationBuilder.AddColumn<Guid>(
				name: "SubjectUserId",
				table: "Orders",
				nullable: true);

			// A NOT NULL column added to a table that already has rows needs a default. With it,
			// every existing key reads as not protected (0). Without it, SQL Server rejects the
			// ALTER on a populated table.
			migrationBuilder.AddColumn<bool>(
				name: "IsPinProtected",
				table: "Keys",
				nullable: false,
				defaultValue: false);

			// Agents is the shared table for Agent and its derived types, told apart by the
			// Discriminator column. These three columns belong to User in the target model and
			// stay nullable, because Application rows in the same table have no value for them.
			migrationBuilder.AddColumn<string>(
				name: "Cpf",
				table: "Agents",
				maxLength: 11,
				nullable: true);

			migrationBuilder.AddColumn<DateTime>(
				name: "DateOfBirth",
				table: "Agents",
				nullable: true);

			migrationBuilder.AddColumn<string>(
				name: "Phone",
				table: "Agents",
				maxLength: 20,
				nullable: true);

			// The filter matters because SQL Server's unique index treats NULLs as equal. Without
			// it, only one subscription could have no owner. With it, any number of ownerless rows
			// are allowed, but two subscriptions with the same non-null OwnerId are rejected.
			migrationBuilder.CreateIndex(
				name: "IX_Subscriptions_OwnerId",
				table: "Subscriptions",
				column: "OwnerId",
				unique: true,
				filter: "[OwnerId] IS NOT NULL");

			// Not unique, so one agent may be the subject of many orders.
			migrationBuilder.CreateIndex(
				name: "IX_Orders_SubjectUserId",
				table: "Orders",
				column: "SubjectUserId");

			// The constraint points at Agents.Id. Because users are stored in that shared table,
			// this is how Order.SubjectUser reaches User. The database itself does not check that
			// the referenced row's discriminator is User. Restrict makes deleting an agent fail
			// while any order still names it.
			migrationBuilder.AddForeignKey(
				name: "FK_Orders_Agents_SubjectUserId",
				table: "Orders",
				column: "SubjectUserId",
				principalTable: "Agents",
				principalColumn: "Id",
				onDelete: ReferentialAction.Restrict);

			// Also Restrict: an agent that owns a subscription cannot be deleted until OwnerId is
			// cleared or the subscription is gone.
			migrationBuilder.AddForeignKey(
				name: "FK_Subscriptions_Agents_OwnerId",
				table: "Subscriptions",
				column: "OwnerId",
				principalTable: "Agents",
				principalColumn: "Id",
				onDelete: ReferentialAction.Restrict);
		}

		protected override void Down(MigrationBuilder migrationBuilder)
		{
			// SQL Server refuses to drop a column that a constraint or index still uses. Foreign
			// keys therefore go first, then the indexes on the new columns, and only then the
			// columns themselves.
			migrationBuilder.DropForeignKey(
				name: "FK_Orders_Agents_SubjectUserId",
				table: "Orders");

			migrationBuilder.DropForeignKey(
				name: "FK_Subscriptions_Agents_OwnerId",
				table: "Subscriptions");

			migrationBuilder.DropIndex(
				name: "IX_Subscriptions_OwnerId",
				table: "Subscriptions");

			migrationBuilder.DropIndex(
				name: "IX_Orders_SubjectUserId",
				table: "Orders");

			migrationBuilder.DropColumn(
				name: "OwnerId",
				table: "Subscriptions");

			migrationBuilder.DropColumn(
				name: "SubjectUserId",
				table: "Orders");

			// The stored PIN flags are lost. Running Up again resets every key to false.
			migrationBuilder.DropColumn(
				name: "IsPinProtected",
				table: "Keys");

			migrationBuilder.DropColumn(
				name: "Cpf",
				table: "Agents");

			migrationBuilder.DropColumn(
				name: "DateOfBirth",
				table: "Agents");

			migrationBuilder.DropColumn(
				name: "Phone",
				table: "Agents");

			// Reverts Name to NOT NULL, since nullable is not given and defaults to false. If any
			// subscription saved after Up has a null Name, SQL Server rejects this step and the
			// rollback stops here.
			migrationBuilder.AlterColumn<string>(
				name: "Name",
				table: "Subscriptions",
				maxLength: 300,
				oldClrType: typeof(string),
				oldMaxLength: 300,
				oldNullable: true);
		}

		/// <summary>
		/// Entities and relationships are named by string rather than by CLR type, so this model
		/// does not depend on the current entity classes. It covers every table, not only the ones
		/// Up touches.
		/// </summary>
		protected override void BuildTargetModel(ModelBuilder modelBuilder)
		{
			// 128 is SQL Server's identifier length limit. IdentityColumn is the default strategy,
			// so int keys marked ValueGeneratedOnAdd below become IDENTITY columns.
			modelBuilder
				.HasAnnotation("ProductVersion", "2.2.6-servicing-10079")
				.HasAnnotation("Relational:MaxIdentifierLength", 128)
				.HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

			// Root of the hierarchy that shares one table. The Discriminator holds "Agent" here
			// and "Application" or "User" for the derived types declared further down.
			modelBuilder.Entity("Melsano.Amplia.Site.Entities.Agent", b =>
				{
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

					b.HasIndex("ApplicationId");

					b.ToTable("ApplicationKeys");
				});

			// Name is unique across all CAs, and KeyId is unique, so a signing key backs at most
			// one CA.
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

					// ValueGeneratedOnAdd with HasDefaultValue means EF leaves the column out of
					// the INSERT when the property still holds its CLR default. For example, a CA
					// saved with KindCode null is stored as "PK" by the database.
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

					// Filtered unique: at most one CA per certificate, while any number of CAs can
					// have no certificate yet.
					b.HasIndex("CertificateId")
						.IsUnique()
						.HasFilter("[CertificateId] IS NOT NULL");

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

					// Same database default as CA.KindCode: a certificate inserted with a null
					// KindCode is stored as "PK".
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

			// Int key with the IDENTITY strategy, unlike the Guid keys used elsewhere.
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

					// Matches the nullable column Up adds to Orders.
					b.Property<Guid?>("SubjectUserId");

					b.Property<Guid>("SubscriptionId");

					b.Property<Guid?>("TemplateId");

					b.Property<DateTime?>("ValidityEndUtc");

					b.HasKey("Id");

					b.HasIndex("CAId");

					b.HasIndex("CertificateId");

					// Each non-null Secret may appear on one order only. Orders without a secret
					// are not limited by the index.
					b.HasIndex("Secret")
						.IsUnique()
						.HasFilter("[Secret] IS NOT NULL");

					b.HasIndex("SubjectUserId");

					b.HasIndex("SubscriptionId");

					b.HasIndex("TemplateId");

					b.ToTable("Orders");
				});

			// Maps to the Keys table. IsPinProtected is the column Up adds with a false default.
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

					// Names are unique per subscription among keys not soft-deleted. For example,
					// once key "a" has IsDeleted = 1, a new key "a" can be added to the same
					// subscription.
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

					// No IsRequired here, which matches the nullable Name that Up produces.
					b.Property<string>("Name")
						.HasMaxLength(300);

					b.Property<Guid?>("OwnerId");

					b.Property<Guid?>("ParentSubscriptionId");

					b.HasKey("Id");

					b.HasIndex("OwnerId")
						.IsUnique()
						.HasFilter("[OwnerId] IS NOT NULL");

					// Unique when set, so each subscription can be ParentSubscriptionId for at
					// most one other subscription.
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

					// The composite index below leads with AgentId, so it cannot serve lookups
					// filtered by SubscriptionId alone. This separate index covers those lookups.
					b.HasIndex("SubscriptionId");

					// One access row per agent per subscription. A second grant for the same pair
					// must update the existing row, or the insert fails.
					b.HasIndex("AgentId", "SubscriptionId")
						.IsUnique();

					b.ToTable("SubscriptionAccess");
				});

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

					b.Property<Guid>("SubscriptionId");

					b.Property<string>("ValidityStr")
						.HasMaxLength(20);

					b.HasKey("Id");

					// Same soft-delete rule as signing keys: a deleted template frees its name
					// within the subscription.
					b.HasIndex("SubscriptionId", "Name")
						.IsUnique()
						.HasFilter("[IsDeleted] = 0");

					b.ToTable("Templates");

					b.HasDiscriminator<string>("Discriminator").HasValue("Template");
				});

			// The entity name is the full closed generic type, so any change to the type arguments
			// makes it a different entity to EF.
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

					// Composite index for finding events about one entity: first by
					// EntityTypeCode, then by EntityId.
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

					// Each claim code may belong to one invite only, so a duplicate code makes the
					// insert fail.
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

			// Storage table for ASP.NET Core Data Protection keys kept through its EF Core
			// integration.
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

			// Application's columns live in the Agents table. On User rows they are null, and on
			// Application rows the User columns are null.
			modelBuilder.Entity("Melsano.Amplia.Site.Entities.Application", b =>
				{
					b.HasBaseType("Melsano.Amplia.Site.Entities.Agent");

					b.Property<string>("GrantAppId")
						.HasMaxLength(36);

					b.Property<bool>("IsDeleted");

					b.Property<Guid?>("SubscriptionId");

					b.HasIndex("GrantAppId")
						.IsUnique()
						.HasFilter("[GrantAppId] IS NOT NULL AND [IsDeleted] = 0");

					// Among applications not soft-deleted, names are unique within a subscription.
					// User rows have a null SubscriptionId, so the filter leaves them out.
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

					// Required in the model, but its column sits in the shared Agents table. The
					// index filter on non-null Subject lets the many Application rows with no
					// Subject coexist, while two users can never share one.
					b.Property<string>("Subject")
						.IsRequired()
						.HasMaxLength(200);

					b.HasIndex("Subject")
						.IsUnique()
						.HasFilter("[Subject] IS NOT NULL");

					b.HasDiscriminator().HasValue("User");
				});

			// Stored in the Templates table with the discriminator value "PKTemplate".
			modelBuilder.Entity("Melsano.Amplia.Site.Entities.PKTemplate", b =>
				{
					b.HasBaseType("Melsano.Amplia.Site.Entities.Template");

					b.Property<int>("DefaultKeySize");

					b.Property<int?>("KeyMediaConstraints");

					b.Property<int?>("MinimumKeySize");

					b.HasDiscriminator().HasValue("PKTemplate");
				});

			// Relationships are declared in a second pass, once all entity types exist, because
			// many of them point at types declared later.
			modelBuilder.Entity("Melsano.Amplia.Site.Entities.Agent", b =>
				{
					b.HasOne("Melsano.Amplia.Site.Entities.CA", "DefaultCA")
						.WithMany()
						.HasForeignKey("DefaultCAId");

					b.HasOne("Melsano.Amplia.Site.Entities.Template", "DefaultTemplate")
						.WithMany()
						.HasForeignKey("DefaultTemplateId");
				});

			// Deleting an application also deletes its keys.
			modelBuilder.Entity("Melsano.Amplia.Site.Entities.ApplicationKey", b =>
				{
					b.HasOne("Melsano.Amplia.Site.Entities.Application", "Application")
						.WithMany()
						.HasForeignKey("ApplicationId")
						.OnDelete(DeleteBehavior.Cascade);
				});

			modelBuilder.Entity("Melsano.Amplia.Site.Entities.CA", b =>
				{
					b.HasOne("Melsano.Amplia.Site.Entities.Certificate", "Certificate")
						.WithOne("AssociatedCA")
						.HasForeignKey("Melsano.Amplia.Site.Entities.CA", "CertificateId");

					// One-to-one through the unique KeyId index. Restrict makes deleting a signing
					// key fail while a CA uses it.
					b.HasOne("Melsano.Amplia.Site.Entities.SigningKey", "Key")
						.WithOne("AssociatedCA")
						.HasForeignKey("Melsano.Amplia.Site.Entities.CA", "KeyId")
						.OnDelete(DeleteBehavior.Restrict);
				});

			modelBuilder.Entity("Melsano.Amplia.Site.Entities.Certificate", b =>
				{
					// Restrict: a CA with issued certificates cannot be deleted. Its CRLs, by
					// contrast, cascade with it.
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

					// No delete behavior is named, so EF's default for an optional relationship
					// applies. In the database that default becomes the Restrict constraint that
					// Up creates.
					b.HasOne("Melsano.Amplia.Site.Entities.User", "SubjectUser")
						.WithMany()
						.HasForeignKey("SubjectUserId");

					// Deleting a subscription deletes its orders. Orders that reference a CA block
					// deletion of that CA.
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
					// One-to-one to User, backed by the filtered unique index on OwnerId. It takes
					// the same default delete behavior as SubjectUser, which Up turns into
					// Restrict.
					b.HasOne("Melsano.Amplia.Site.Entities.User", "Owner")
						.WithOne("PersonalSubscription")
						.HasForeignKey("Melsano.Amplia.Site.Entities.Subscription", "OwnerId");
				});

			modelBuilder.Entity("Melsano.Amplia.Site.Entities.SubscriptionAccess", b =>
				{
					// Deleting an agent removes its access rows. Deleting a subscription fails
					// while any access row still refers to it.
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
					// Templates, signing keys and orders all cascade from their subscription.
					b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
						.WithMany()
						.HasForeignKey("SubscriptionId")
						.OnDelete(DeleteBehavior.Cascade);
				});

			modelBuilder.Entity("Melsano.Spa.Engine.Entities.Event<Melsano.Amplia.Site.Entities.Subscription, Melsano.Amplia.Site.Entities.Agent, Melsano.Amplia.Site.Entities.SubscriptionAccess, Melsano.Amplia.Api.EventTypes, Melsano.Amplia.Api.EntityTypes, Melsano.Amplia.Api.Roles, Melsano.Amplia.Api.RootRoles>", b =>
				{
					b.HasOne("Melsano.Amplia.Site.Entities.Agent", "Agent")
						.WithMany()
						.HasForeignKey("AgentId");

					// Events, invites and applications all block deletion of their subscription
					// while they exist.
					b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
						.WithMany()
						.HasForeignKey("SubscriptionId")
						.OnDelete(DeleteBehavior.Restrict);
				});

			modelBuilder.Entity("Melsano.Spa.Engine.Entities.Invite<Melsano.Amplia.Site.Entities.Subscription, Melsano.Amplia.Site.Entities.Agent, Melsano.Amplia.Site.Entities.SubscriptionAccess, Melsano.Amplia.Api.Authorization.AuthorizationData, Melsano.Amplia.Api.Authorization.RootAuthorizationData, Melsano.Amplia.Api.EntityTypes, Melsano.Amplia.Api.Roles, Melsano.Amplia.Api.RootRoles>", b =>
				{
					// Deleting an agent deletes the invites tied to it.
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
					b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
						.WithMany()
						.HasForeignKey("SubscriptionId")
						.OnDelete(DeleteBehavior.Restrict);
				});
		}
	}
}
