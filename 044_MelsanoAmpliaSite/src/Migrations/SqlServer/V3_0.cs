/*
 * Moves a SQL Server schema between two states of the SqlServerDbContext model and records the
 * later state for EF Core's future model diffs. Up widens and extends Subscriptions,
 * ApplicationKeys and Agents and creates VerifiedChallenges. It then rewrites access data:
 * SubscriptionAccess rows that have a subscription get renumbered role flags, and rows without one
 * are folded into Agents.RootRoleFlags and deleted. Only after that cleanup is SubscriptionId made
 * required and indexed uniquely together with AgentId. Down reverses the schema changes in
 * near-reverse order, dropping each index before the column it covers. BuildTargetModel describes
 * the entities as they stand after Up: properties and indexes first, then relationships.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Melsano.Amplia.Site.Entities;

namespace Melsano.Amplia.Site.Migrations.SqlServer
{
	/// <summary>
	/// The DbContext attribute binds this migration to SqlServerDbContext, and the Migration id is
	/// the key EF Core sorts by and records in its migrations history table once Up has run.
	/// </summary>
	[DbContext(typeof(SqlServerDbContext))]
	[Migration("20200107205957_V3_0")]
	public class V3_0 : Migration
	{
		/// <summary>
		/// The steps run in a fixed order. New columns are added before the SQL that writes them.
		/// Subscriptionless access rows are copied into Agents.RootRoleFlags and deleted before
		/// SubscriptionId becomes NOT NULL, which would fail while nulls remain. The unique
		/// (AgentId, SubscriptionId) index comes last, once no null rows can collide. Codes are
		/// renumbered as follows: on a subscription row, 10 becomes 8, 20 becomes 2 and 30 becomes
		/// 1. On a root row, 10 sets the agent's RootRoleFlags to 4, 20 to 2 and 30 to 1. Any other
		/// value becomes 0, and agents with no root row keep the default 0.
		/// </summary>
		protected override void Up(MigrationBuilder migrationBuilder)
		{
			// Drop the existing index and encure index name for the soon to be renamed access table
			migrationBuilder.DropIndex(name: "IX_SubscriptionAccess_AgentId", table: "SubscriptionAccess");

			// Rename Access to RoleFlags
			migrationBuilder.RenameColumn(name: "Access", table: "SubscriptionAccess", newName: "RoleFlags");
			// Widens Subscriptions.Name from 100 to 300 characters, matching the new Alias column
			// and the model below. Widening keeps existing values intact, and Down narrows it
			// back.
			migrationBuilder.AlterColumn<string>(name: "Name", table: "Subscriptions", maxLength: 300, nullable: false, oldClrType: typeof(string), oldMaxLength: 100);

			// Add subscription columns
			migrationBuilder.AddColumn<string>(name: "Alias", table: "Subscriptions", maxLength: 300, nullable: true);
			// Mark subscription as deleted
			migrationBuilder.AddColumn<bool>(name: "IsDeleted", table: "Subscriptions", nullable: false, defaultValue: false);
			// Add self referencing column for the parent subscription Id
			migrationBuilder.AddColumn<Guid>(name: "ParentSubscriptionId", table: "Subscriptions", nullable: true);

			// Key changes
			// Make the hash optional
			migrationBuilder.AlterColumn<string>(name: "Hash", table: "ApplicationKeys", maxLength: 200, nullable: true, oldClrType: typeof(string), oldMaxLength: 200);
			// Add the certificate thumprint property
			migrationBuilder.AddColumn<string>(name: "CertificateThumbprint", table: "ApplicationKeys", maxLength: 40, nullable: true);

			// Agents changes
			// Add the new RoleFlags property to Agents
			migrationBuilder.AddColumn<int>(name: "RootRoleFlags", table: "Agents", nullable: false, defaultValue: 0);
			//Add a string field to associate an application with a grant application record
			migrationBuilder.AddColumn<string>(name: "GrantAppId", table: "Agents", maxLength: 36, nullable: true);

			// Create the table for verified challenges
			migrationBuilder.CreateTable(
				name: "VerifiedChallenges",
				columns: table => new
				{
					Id = table.Column<int>(nullable: false).Annotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn),
					NonceDigest = table.Column<string>(maxLength: 32, nullable: false),
					DateVerifiedUtc = table.Column<DateTime>(nullable: false)
				},
				constraints: table =>
				{
					// VerifiedChallenges gets only this identity primary key; no other index is
					// created for it here or in the model.
					table.PrimaryKey("PK_VerifiedChallenges", x => x.Id);
				});

			// Update the new role flags to align
			// 1. For application access
			migrationBuilder.Sql(@"
				UPDATE [dbo].[SubscriptionAccess]
				SET [RoleFlags] = CASE [RoleFlags]
					WHEN 10 THEN 8
					WHEN 20 THEN 2
					WHEN 30 THEN 1
					ELSE 0
				END
				WHERE [SubscriptionId] IS NOT NULL
			");
			// 2. For user access - set RootRoleFlags and clear the SubscriptionAccess row
			migrationBuilder.Sql(@"
				UPDATE [dbo].[Agents]
				SET [RootRoleFlags] = CASE [SubscriptionAccess].[RoleFlags]
					WHEN 10 THEN 4
					WHEN 20 THEN 2
					WHEN 30 THEN 1
					ELSE 0
				END
				FROM
					[dbo].[Agents]
					INNER JOIN [dbo].[SubscriptionAccess] ON [Agents].[Id] = [SubscriptionAccess].[AgentId] AND [SubscriptionAccess].[SubscriptionId] IS NULL
			");
			// Delete the old subscriptionless access
			migrationBuilder.Sql("DELETE [dbo].[SubscriptionAccess] WHERE [SubscriptionId] IS NULL");

			// Change access.subscriptionid to non-nullable
			migrationBuilder.AlterColumn<Guid>(
				name: "SubscriptionId",
				table: "SubscriptionAccess",
				nullable: false,
				oldClrType: typeof(Guid),
				oldNullable: true);

			// Create a ParentSubscriptionId index on subscriptions, ensures only one child subscription per parent
			migrationBuilder.CreateIndex(
				name: "IX_Subscriptions_ParentSubscriptionId",
				table: "Subscriptions",
				column: "ParentSubscriptionId",
				unique: true,
				filter: "[ParentSubscriptionId] IS NOT NULL");

			// Recreate the index on SubscriptionAccess that was dropped at the top of this migration
			migrationBuilder.CreateIndex(
				name: "IX_SubscriptionAccess_AgentId_SubscriptionId",
				table: "SubscriptionAccess",
				columns: new[] { "AgentId", "SubscriptionId" },
				unique: true);

			// Create an index for GrantAppId to ensure a single agent per GrantAppId
			migrationBuilder.CreateIndex(
				name: "IX_Agents_GrantAppId",
				table: "Agents",
				column: "GrantAppId",
				unique: true,
				filter: "[GrantAppId] IS NOT NULL AND [IsDeleted] = 0");
		}

		/// <summary>
		/// Down contains only schema operations, no SQL, so RoleFlags values keep the numbering Up
		/// gave them once the column is named Access again. Indexes are dropped before the columns
		/// and alterations they depend on, and the plain AgentId index is recreated last.
		/// </summary>
		protected override void Down(MigrationBuilder migrationBuilder)
		{
			// Drop table for verified challenges
			migrationBuilder.DropTable(
				name: "VerifiedChallenges");

			// Drop the indexes made by migrate-up
			migrationBuilder.DropIndex(name: "IX_Subscriptions_ParentSubscriptionId", table: "Subscriptions");
			// This index has to be gone before SubscriptionId is altered back to nullable further
			// down, because SQL Server refuses to alter a column that an index still uses.
			migrationBuilder.DropIndex(name: "IX_SubscriptionAccess_AgentId_SubscriptionId", table: "SubscriptionAccess");
			// Removed ahead of the GrantAppId column, since an index that references a column
			// blocks DropColumn on it.
			migrationBuilder.DropIndex(name: "IX_Agents_GrantAppId", table: "Agents");

			// Drop subscription properties
			migrationBuilder.DropColumn(name: "Alias", table: "Subscriptions");
			// Up gave this column a default of false; EF's SQL Server migration SQL removes that
			// default constraint together with the column.
			migrationBuilder.DropColumn(name: "IsDeleted", table: "Subscriptions");
			// Its filtered unique index was dropped above, which has to happen before the column
			// can go.
			migrationBuilder.DropColumn(name: "ParentSubscriptionId", table: "Subscriptions");

			// Drop the certificate thumbprint
			migrationBuilder.DropColumn(name: "CertificateThumbprint", table: "ApplicationKeys");

			// Rollback: access properties
			migrationBuilder.DropColumn(name: "RootRoleFlags", table: "Agents");

			// App properties
			migrationBuilder.DropColumn(name: "GrantAppId", table: "Agents");

			// Rename RoleFlags to Access
			migrationBuilder.RenameColumn(name: "RoleFlags", table: "SubscriptionAccess", newName: "Access");
			// Truncate the subscription name
			migrationBuilder.AlterColumn<string>(name: "Name", table: "Subscriptions", maxLength: 100, nullable: false, oldClrType: typeof(string), oldMaxLength: 300);
			// Runs after the composite index drop above; it restores nullability, but the rows Up
			// deleted are not brought back.
			migrationBuilder.AlterColumn<Guid>(
				name: "SubscriptionId",
				table: "SubscriptionAccess",
				nullable: true,
				oldClrType: typeof(Guid));

			// Key properties
			// Restore hash as required
			migrationBuilder.AlterColumn<string>(name: "Hash", table: "ApplicationKeys", maxLength: 200, nullable: false, oldClrType: typeof(string), oldMaxLength: 200, oldNullable: true);
			// Recreates the non-unique AgentId index under the same name that Up dropped first,
			// returning SubscriptionAccess indexing to its earlier shape.
			migrationBuilder.CreateIndex(
				name: "IX_SubscriptionAccess_AgentId",
				table: "SubscriptionAccess",
				column: "AgentId");
		}

		/// <summary>
		/// The model snapshot after Up; EF Core compares it with the next migration's model rather
		/// than running it against the database. Relationships come in a second set of Entity calls
		/// after all types are registered, so HasOne targets such as Application resolve.
		/// </summary>
		protected override void BuildTargetModel(ModelBuilder modelBuilder)
		{
			// 128 is SQL Server's identifier length limit, and IdentityColumn makes integer keys
			// database-generated identities unless stated otherwise.
			modelBuilder
				.HasAnnotation("ProductVersion", "2.2.6-servicing-10079")
				.HasAnnotation("Relational:MaxIdentifierLength", 128)
				.HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

			// Base of a table-per-hierarchy: Agent, Application and User rows share the Agents
			// table, and the Discriminator column tells them apart. A Guid key with
			// ValueGeneratedOnAdd gets its value from EF on insert.
			modelBuilder.Entity("Melsano.Amplia.Site.Entities.Agent", b =>
				{
					b.Property<Guid>("Id").ValueGeneratedOnAdd();

					b.Property<Guid?>("DefaultCAId");

					b.Property<Guid?>("DefaultTemplateId");

					// Holds "Agent", "Application" or "User", according to the HasValue calls on
					// the three types.
					b.Property<string>("Discriminator").IsRequired();

					b.Property<string>("Name")
						.IsRequired()
						.HasMaxLength(200);

					// Non-nullable and defaulted to 0 by Up, then filled from the old
					// subscriptionless access rows, e.g. an old 20 becomes 2.
					b.Property<int>("RootRoleFlags");

					b.HasKey("Id");

					b.HasIndex("DefaultCAId");

					b.HasIndex("DefaultTemplateId");

					b.ToTable("Agents");

					b.HasDiscriminator<string>("Discriminator").HasValue("Agent");
				});

			// Matches Up's key changes: Hash loses IsRequired, and CertificateThumbprint is new.
			modelBuilder.Entity("Melsano.Amplia.Site.Entities.ApplicationKey", b =>
				{
					b.Property<Guid>("Id").ValueGeneratedOnAdd();

					b.Property<Guid>("ApplicationId");

					b.Property<string>("CertificateThumbprint")
						.HasMaxLength(40);

					b.Property<DateTime>("DateCreatedUtc");

					b.Property<DateTime>("DateExpiresUtc");

					b.Property<string>("Description")
						.IsRequired()
						.HasMaxLength(100);

					// Nullable after Up. Down makes it NOT NULL again, which SQL Server only
					// accepts if every row has a Hash at that point.
					b.Property<string>("Hash")
						.HasMaxLength(200);

					b.HasKey("Id");

					b.HasIndex("ApplicationId");

					b.ToTable("ApplicationKeys");
				});

			// Three unique indexes apply: Name, KeyId, and CertificateId (the last only where it
			// is not null).
			modelBuilder.Entity("Melsano.Amplia.Site.Entities.CA", b =>
				{
					b.Property<Guid>("Id").ValueGeneratedOnAdd();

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

					// ValueGeneratedOnAdd plus HasDefaultValue lets EF omit a null KindCode on
					// insert so the database supplies "PK".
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

					// The filter lets any number of CAs lack a certificate while each certificate
					// belongs to at most one CA, backing the one-to-one relationship declared
					// further down.
					b.HasIndex("CertificateId")
						.IsUnique()
						.HasFilter("[CertificateId] IS NOT NULL");

					// No filter is needed because KeyId is a non-nullable Guid; each signing key
					// serves at most one CA.
					b.HasIndex("KeyId")
						.IsUnique();

					b.HasIndex("Name")
						.IsUnique();

					b.ToTable("CAs");
				});

			modelBuilder.Entity("Melsano.Amplia.Site.Entities.Certificate", b =>
				{
					b.Property<Guid>("Id").ValueGeneratedOnAdd();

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

					// FormatCode is optional here, while Order and Template require it.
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

			modelBuilder.Entity("Melsano.Amplia.Site.Entities.Crl", b =>
				{
					// An integer identity key, unlike the Guid keys of most other entities.
					b.Property<int>("Id").ValueGeneratedOnAdd()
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

			// Orders cascade away with their Subscription, but a CA with orders can't be deleted
			// (Restrict further down).
			modelBuilder.Entity("Melsano.Amplia.Site.Entities.Order", b =>
				{
					b.Property<Guid>("Id").ValueGeneratedOnAdd();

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

					b.Property<Guid>("SubscriptionId");

					b.Property<Guid?>("TemplateId");

					b.Property<DateTime?>("ValidityEndUtc");

					b.HasKey("Id");

					b.HasIndex("CAId");

					b.HasIndex("CertificateId");

					// Unique only among non-null values: many orders may have no Secret, but two
					// orders can't share the same one.
					b.HasIndex("Secret")
						.IsUnique()
						.HasFilter("[Secret] IS NOT NULL");

					b.HasIndex("SubscriptionId");

					b.HasIndex("TemplateId");

					b.ToTable("Orders");
				});

			// The SigningKey entity maps to the table named Keys.
			modelBuilder.Entity("Melsano.Amplia.Site.Entities.SigningKey", b =>
				{
					b.Property<Guid>("Id").ValueGeneratedOnAdd();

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

					// The IsDeleted = 0 filter means a deleted key named "A" doesn't block a new
					// live "A" in the same subscription, but two live keys named "A" collide.
					b.HasIndex("SubscriptionId", "Name")
						.IsUnique()
						.HasFilter("[IsDeleted] = 0");

					b.ToTable("Keys");
				});

			// Alias, IsDeleted and ParentSubscriptionId were added by Up, and Name was widened to
			// 300.
			modelBuilder.Entity("Melsano.Amplia.Site.Entities.Subscription", b =>
				{
					b.Property<Guid>("Id").ValueGeneratedOnAdd();

					b.Property<string>("AccessDomainsJson");

					b.Property<string>("Alias")
						.HasMaxLength(300);

					b.Property<bool>("IsDeleted");

					b.Property<string>("Name")
						.IsRequired()
						.HasMaxLength(300);

					b.Property<Guid?>("ParentSubscriptionId");

					b.HasKey("Id");

					// Each non-null parent id may appear once, so a parent has at most one child
					// subscription. No foreign key on this column is declared here or in Up.
					b.HasIndex("ParentSubscriptionId")
						.IsUnique()
						.HasFilter("[ParentSubscriptionId] IS NOT NULL");

					b.ToTable("Subscriptions");
				});

			// SubscriptionId is now a required Guid, so every access row belongs to a
			// subscription. Root-level rights live in Agents.RootRoleFlags.
			modelBuilder.Entity("Melsano.Amplia.Site.Entities.SubscriptionAccess", b =>
				{
					b.Property<int>("Id").ValueGeneratedOnAdd()
						.HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

					b.Property<Guid>("AgentId");

					// Renamed from Access by Up; values follow the renumbering done there, e.g. an
					// old 30 is now 1.
					b.Property<int>("RoleFlags");

					b.Property<Guid>("SubscriptionId");

					b.HasKey("Id");

					b.HasIndex("SubscriptionId");

					// One access row per agent per subscription. SQL Server would also treat nulls
					// as equal here, which is why nulls had to be removed first.
					b.HasIndex("AgentId", "SubscriptionId")
						.IsUnique();

					b.ToTable("SubscriptionAccess");
				});

			// Template is the base of a hierarchy with PKTemplate, sharing the Templates table.
			modelBuilder.Entity("Melsano.Amplia.Site.Entities.Template", b =>
				{
					b.Property<Guid>("Id").ValueGeneratedOnAdd();

					b.Property<bool>("AllowCustomValidity");

					b.Property<string>("Discriminator").IsRequired();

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

					// Like SigningKey, names must be unique per subscription among templates that
					// are not deleted.
					b.HasIndex("SubscriptionId", "Name")
						.IsUnique()
						.HasFilter("[IsDeleted] = 0");

					b.ToTable("Templates");

					b.HasDiscriminator<string>("Discriminator").HasValue("Template");
				});

			// Entity names in this model are strings, so the generic type name must match exactly
			// what the context registers.
			modelBuilder.Entity("Melsano.Spa.Engine.Entities.Event<Melsano.Amplia.Site.Entities.Subscription, Melsano.Amplia.Site.Entities.Agent, Melsano.Amplia.Site.Entities.SubscriptionAccess, Melsano.Amplia.Api.EventTypes, Melsano.Amplia.Api.EntityTypes, Melsano.Amplia.Api.Roles, Melsano.Amplia.Api.RootRoles>", b =>
				{
					b.Property<int>("Id").ValueGeneratedOnAdd()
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

					// A composite index serving lookups of events by entity type code and entity
					// id together.
					b.HasIndex("EntityTypeCode", "EntityId");

					b.ToTable("Events");
				});

			// Invites cascade away with their agent, but they block deletion of their subscription
			// (Restrict further down).
			modelBuilder.Entity("Melsano.Spa.Engine.Entities.Invite<Melsano.Amplia.Site.Entities.Subscription, Melsano.Amplia.Site.Entities.Agent, Melsano.Amplia.Site.Entities.SubscriptionAccess, Melsano.Amplia.Api.Authorization.AuthorizationData, Melsano.Amplia.Api.Authorization.RootAuthorizationData, Melsano.Amplia.Api.EntityTypes, Melsano.Amplia.Api.Roles, Melsano.Amplia.Api.RootRoles>", b =>
				{
					b.Property<Guid>("Id").ValueGeneratedOnAdd();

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

					// Each ClaimCode identifies at most one invite.
					b.HasIndex("ClaimCode")
						.IsUnique();

					b.HasIndex("SubscriptionId");

					b.ToTable("Invites");
				});

			// Mirrors the table Up creates: an identity Id, a required 32-character NonceDigest
			// and DateVerifiedUtc.
			modelBuilder.Entity("Melsano.Spa.Engine.Entities.VerifiedChallenge", b =>
				{
					b.Property<int>("Id").ValueGeneratedOnAdd()
						.HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

					b.Property<DateTime>("DateVerifiedUtc");

					b.Property<string>("NonceDigest")
						.IsRequired()
						.HasMaxLength(32);

					b.HasKey("Id");

					b.ToTable("VerifiedChallenges");
				});

			// The ASP.NET Core Data Protection key store entity, kept in the DataProtectionKeys
			// table; Xml holds each stored key's XML.
			modelBuilder.Entity("Microsoft.AspNetCore.DataProtection.EntityFrameworkCore.DataProtectionKey", b =>
				{
					b.Property<int>("Id").ValueGeneratedOnAdd()
						.HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

					b.Property<string>("FriendlyName");

					b.Property<string>("Xml");

					b.HasKey("Id");

					b.ToTable("DataProtectionKeys");
				});

			// Application's columns live in the Agents table and are null on User and plain Agent
			// rows, so its unique indexes are filtered.
			modelBuilder.Entity("Melsano.Amplia.Site.Entities.Application", b =>
				{
					b.HasBaseType("Melsano.Amplia.Site.Entities.Agent");

					b.Property<string>("GrantAppId")
						.HasMaxLength(36);

					b.Property<bool>("IsDeleted");

					b.Property<Guid?>("SubscriptionId");

					// A GrantAppId is unique only among applications that are not deleted;
					// deleting an application frees its GrantAppId for another agent.
					b.HasIndex("GrantAppId")
						.IsUnique()
						.HasFilter("[GrantAppId] IS NOT NULL AND [IsDeleted] = 0");

					// Application names are unique per subscription among live applications; rows
					// without a subscription are exempt.
					b.HasIndex("SubscriptionId", "Name")
						.IsUnique()
						.HasFilter("[SubscriptionId] IS NOT NULL AND [Name] IS NOT NULL AND [IsDeleted] = 0");

					b.HasDiscriminator().HasValue("Application");
				});

			modelBuilder.Entity("Melsano.Amplia.Site.Entities.User", b =>
				{
					b.HasBaseType("Melsano.Amplia.Site.Entities.Agent");

					b.Property<string>("EmailAddress")
						.HasMaxLength(200);

					// IsRequired holds for User objects, but in the shared Agents table the column
					// still takes nulls for other agent kinds.
					b.Property<string>("Subject")
						.IsRequired()
						.HasMaxLength(200);

					// The IS NOT NULL filter keeps Application rows, whose Subject is null, from
					// colliding in this unique index.
					b.HasIndex("Subject")
						.IsUnique()
						.HasFilter("[Subject] IS NOT NULL");

					b.HasDiscriminator().HasValue("User");
				});

			// PKTemplate adds its key size fields as columns of the Templates table.
			modelBuilder.Entity("Melsano.Amplia.Site.Entities.PKTemplate", b =>
				{
					b.HasBaseType("Melsano.Amplia.Site.Entities.Template");

					b.Property<int>("DefaultKeySize");

					b.Property<int?>("KeyMediaConstraints");

					b.Property<int?>("MinimumKeySize");

					b.HasDiscriminator().HasValue("PKTemplate");
				});

			// This second pass adds relationships: the default CA and template are optional and
			// declare no delete behavior.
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
					// Deleting an Application deletes its keys.
					b.HasOne("Melsano.Amplia.Site.Entities.Application", "Application")
						.WithMany()
						.HasForeignKey("ApplicationId")
						.OnDelete(DeleteBehavior.Cascade);
				});

			modelBuilder.Entity("Melsano.Amplia.Site.Entities.CA", b =>
				{
					// One-to-one relationship with the foreign key on the CA side; the filtered
					// unique CertificateId index above enforces it.
					b.HasOne("Melsano.Amplia.Site.Entities.Certificate", "Certificate")
						.WithOne("AssociatedCA")
						.HasForeignKey("Melsano.Amplia.Site.Entities.CA", "CertificateId");

					// Restrict means a signing key referenced by a CA can't be deleted while that
					// CA exists.
					b.HasOne("Melsano.Amplia.Site.Entities.SigningKey", "Key")
						.WithOne("AssociatedCA")
						.HasForeignKey("Melsano.Amplia.Site.Entities.CA", "KeyId")
						.OnDelete(DeleteBehavior.Restrict);
				});

			modelBuilder.Entity("Melsano.Amplia.Site.Entities.Certificate", b =>
				{
					// Restrict keeps a CA from being deleted while certificates still point at it.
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
					// CRLs are removed together with their CA.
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

					// Deleting a subscription cascades to its orders.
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
					// Keys cascade with their subscription, but a key used by a CA still hits the
					// Restrict rule declared above.
					b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
						.WithMany()
						.HasForeignKey("SubscriptionId")
						.OnDelete(DeleteBehavior.Cascade);
				});

			// Access rows are deleted with their agent. Agent reaches them through
			// AppSubscriptions, and this side has no navigation back.
			modelBuilder.Entity("Melsano.Amplia.Site.Entities.SubscriptionAccess", b =>
				{
					b.HasOne("Melsano.Amplia.Site.Entities.Agent")
						.WithMany("AppSubscriptions")
						.HasForeignKey("AgentId")
						.OnDelete(DeleteBehavior.Cascade);

					// Restrict means a subscription that still has access rows can't be deleted
					// until those rows are removed.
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

			// An event's agent is optional and declares no delete behavior, while its subscription
			// uses Restrict.
			modelBuilder.Entity("Melsano.Spa.Engine.Entities.Event<Melsano.Amplia.Site.Entities.Subscription, Melsano.Amplia.Site.Entities.Agent, Melsano.Amplia.Site.Entities.SubscriptionAccess, Melsano.Amplia.Api.EventTypes, Melsano.Amplia.Api.EntityTypes, Melsano.Amplia.Api.Roles, Melsano.Amplia.Api.RootRoles>", b =>
				{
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
					// Invites cascade when their agent is deleted.
					b.HasOne("Melsano.Amplia.Site.Entities.Agent", "Agent")
						.WithMany()
						.HasForeignKey("AgentId")
						.OnDelete(DeleteBehavior.Cascade);

					b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
						.WithMany()
						.HasForeignKey("SubscriptionId")
						.OnDelete(DeleteBehavior.Restrict);
				});

			// An application's subscription is optional but, while set, keeps that subscription
			// from being deleted.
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
