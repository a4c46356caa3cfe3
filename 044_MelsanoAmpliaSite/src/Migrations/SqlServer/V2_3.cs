/*
 * Moves certificates and CRLs from pointing at Repositories to pointing at CAs directly. It then
 * folds each repository's Id, name and CRL validity into its CA and drops the Repositories table.
 * Up works in stages: add a nullable column, fill it with a raw SQL join, tighten it to NOT NULL,
 * then index and link it, and only after that remove the old keys, indexes, columns and table.
 * Down reverses this by rebuilding one repository per CA that reuses the CA's Id, so RepositoryId
 * can be copied straight from CAId. BuildTargetModel records the entity model that Up leaves
 * behind.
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
	/// The DbContext attribute ties this migration to SqlServerDbContext, and the Migration id sets
	/// its place in the sequence of migrations for that context.
	/// </summary>
	[DbContext(typeof(SqlServerDbContext))]
	[Migration("20180520190024_V2_3")]
	public class V2_3 : Migration
	{
		protected override void Up(MigrationBuilder migrationBuilder)
		{
			// add new CAId column to Certificates and Crls as nullable 
			// so that we can populate it with a simple SQL script

			migrationBuilder.AddColumn<Guid>(
				name: "CAId",
				table: "Certificates",
				nullable: true);

			migrationBuilder.AddColumn<Guid>(
				name: "CAId",
				table: "Crls",
				nullable: true);

			// Each certificate takes the CA of the repository it pointed to. For example, a
			// certificate with RepositoryId R, where repository R has CAId C, ends with CAId C.
			// Every row must find its repository here, because the column becomes NOT NULL two
			// steps later.
			migrationBuilder.Sql(@"
				UPDATE [dbo].[Certificates]
				SET [CAId] = [Repositories].[CAId]
				FROM [dbo].[Certificates]
					INNER JOIN [dbo].[Repositories] on [Certificates].[RepositoryId] = [Repositories].[Id]
			");

			migrationBuilder.Sql(@"
				UPDATE [dbo].[Crls]
				SET [CAId] = [Repositories].[CAId]
				FROM [dbo].[Crls]
					INNER JOIN [dbo].[Repositories] on [Crls].[RepositoryId] = [Repositories].[Id]
			");

			// The column is tightened only after both backfills have run. Any row still holding
			// null makes this ALTER fail and stops the migration.
			migrationBuilder.AlterColumn<Guid>(
				name: "CAId",
				table: "Certificates",
				nullable: false,
				oldClrType: typeof(Guid),
				oldNullable: true);

			migrationBuilder.AlterColumn<Guid>(
				name: "CAId",
				table: "Crls",
				nullable: false,
				oldClrType: typeof(Guid),
				oldNullable: true);

			// Indexes on the new CAId columns take over the role of the RepositoryId indexes
			// dropped below.
			migrationBuilder.CreateIndex(
				name: "IX_Certificates_CAId",
				table: "Certificates",
				column: "CAId");

			migrationBuilder.CreateIndex(
				name: "IX_Crls_CAId",
				table: "Crls",
				column: "CAId");

			// Restrict refuses to delete a CA while certificates still reference it. The Crls key
			// below cascades instead, so a CA's CRLs are deleted with it.
			migrationBuilder.AddForeignKey(
				name: "FK_Certificates_CAs_CAId",
				table: "Certificates",
				column: "CAId",
				principalTable: "CAs",
				principalColumn: "Id",
				onDelete: ReferentialAction.Restrict);

			migrationBuilder.AddForeignKey(
				name: "FK_Crls_CAs_CAId",
				table: "Crls",
				column: "CAId",
				principalTable: "CAs",
				principalColumn: "Id",
				onDelete: ReferentialAction.Cascade);

			// The old foreign keys go first, then their indexes, then the columns. SQL Server will
			// not drop a column that an index or constraint still uses.
			migrationBuilder.DropForeignKey(
				name: "FK_Certificates_Repositories_RepositoryId",
				table: "Certificates");

			migrationBuilder.DropForeignKey(
				name: "FK_Crls_Repositories_RepositoryId",
				table: "Crls");

			migrationBuilder.DropIndex(
				name: "IX_Certificates_RepositoryId",
				table: "Certificates");

			migrationBuilder.DropIndex(
				name: "IX_Crls_RepositoryId",
				table: "Crls");

			migrationBuilder.DropColumn(
				name: "RepositoryId",
				table: "Certificates");

			migrationBuilder.DropColumn(
				name: "RepositoryId",
				table: "Crls");

			// CAs gains the repository's Id, name and CRL validity before Repositories is dropped.
			// These columns are also added nullable so they can be backfilled and then tightened.
			migrationBuilder.AddColumn<Guid>(
				name: "RepositoryId",
				table: "CAs",
				nullable: true);

			migrationBuilder.AddColumn<string>(
				name: "Name",
				table: "CAs",
				maxLength: 50,
				nullable: true);

			migrationBuilder.AddColumn<string>(
				name: "CrlIssueValidityStr",
				table: "CAs",
				maxLength: 20,
				nullable: true);

			// Joins each CA to the repository whose CAId points at it. A CA with no repository
			// keeps a null Name and CrlIssueValidityStr, and the NOT NULL changes below then fail
			// on it.
			migrationBuilder.Sql(@"
				UPDATE [dbo].[CAs]
				SET
					[RepositoryId]         = [Repositories].[Id],
					[Name]                 = [Repositories].[Name],
					[CrlIssueValidityStr]  = [Repositories].[CrlValidityStr]
				FROM [dbo].[CAs]
					INNER JOIN [dbo].[Repositories] on [CAs].[Id] = [Repositories].[CAId]
			");

			migrationBuilder.AlterColumn<string>(
				name: "Name",
				table: "CAs",
				maxLength: 50,
				nullable: false,
				oldClrType: typeof(string),
				oldMaxLength: 50,
				oldNullable: true);

			migrationBuilder.AlterColumn<string>(
				name: "CrlIssueValidityStr",
				table: "CAs",
				maxLength: 20,
				nullable: false,
				oldClrType: typeof(string),
				oldMaxLength: 20,
				oldNullable: true);

			// The index is unique, so the copied repository names must already differ between CAs,
			// or creating it fails.
			migrationBuilder.CreateIndex(
				name: "IX_CAs_Name",
				table: "CAs",
				column: "Name",
				unique: true);

			// The table is dropped only after its data has been copied into CAs and the two
			// foreign keys pointing into it have been removed.
			migrationBuilder.DropTable(
				name: "Repositories");

			// The column is added after CrlIssueValidityStr has been filled, because the next
			// UPDATE derives its value from that column.
			migrationBuilder.AddColumn<string>(
				name: "CrlIssuePeriodStr",
				table: "CAs",
				maxLength: 20,
				nullable: true);

			// Maps each known validity string to an issue period; most entries halve it. For
			// example, '4:00:00' gives '2:00:00' and '5.08:00:00' gives '2.16:00:00'.
			// '45.00:00:00' gives '30.00:00:00' instead, and any unlisted value, including null,
			// falls to '00:30:00', so no row is left null before the next ALTER.
			migrationBuilder.Sql(@"
				UPDATE [dbo].[CAs]
				SET [CrlIssuePeriodStr] = CASE [CrlIssueValidityStr]
					WHEN '01:00:00' THEN '00:30:00'
					WHEN '1:00:00' THEN '00:30:00'
					WHEN '2:00:00' THEN '1:00:00'
					WHEN '4:00:00' THEN '2:00:00'
					WHEN '8:00:00' THEN '4:00:00'
					WHEN '16:00:00' THEN '8:00:00'
					WHEN '1.00:00:00' THEN '12:00:00'
					WHEN '1.08:00:00' THEN '16:00:00'
					WHEN '2.16:00:00' THEN '1.08:00:00'
					WHEN '5.08:00:00' THEN '2.16:00:00'
					WHEN '45.00:00:00' THEN '30.00:00:00'
					ELSE '00:30:00'
				END
			");

			// Every CA row received a value from the CASE above, so this NOT NULL change has
			// nothing left to reject.
			migrationBuilder.AlterColumn<string>(
				name: "CrlIssuePeriodStr",
				table: "CAs",
				maxLength: 20,
				nullable: false,
				oldClrType: typeof(string),
				oldMaxLength: 20,
				oldNullable: true);
		}

		/// <summary>
		/// Runs Up's steps backwards, but not every value comes back. Each CA regains exactly one
		/// repository, and the repository's cron schedule and last CRL number are refilled with
		/// fixed values.
		/// </summary>
		protected override void Down(MigrationBuilder migrationBuilder)
		{
			// Dropped first, since it has no counterpart in the older schema and nothing below
			// reads it.
			migrationBuilder.DropColumn(
				name: "CrlIssuePeriodStr",
				table: "CAs");

			// The table is recreated before any RepositoryId column exists, so the foreign keys
			// added later have rows to point at.
			migrationBuilder.CreateTable(
				name: "Repositories",
				columns: table => new
				{
					Id = table.Column<Guid>(nullable: false),
					CAId = table.Column<Guid>(nullable: false),
					CrlCheckCronSchedule = table.Column<string>(maxLength: 20, nullable: false),
					CrlValidityStr = table.Column<string>(maxLength: 20, nullable: false),
					LastCrlNumber = table.Column<int>(nullable: false),
					Name = table.Column<string>(maxLength: 50, nullable: false)
				},
				constraints: table =>
				{
					table.PrimaryKey("PK_Repositories", x => x.Id);
					table.ForeignKey(
						name: "FK_Repositories_CAs_CAId",
						column: x => x.CAId,
						principalTable: "CAs",
						principalColumn: "Id",
						onDelete: ReferentialAction.Cascade);
				});

			migrationBuilder.CreateIndex(
				name: "IX_Repositories_Name",
				table: "Repositories",
				column: "Name",
				unique: true);

			migrationBuilder.CreateIndex(
				name: "IX_Repositories_CAId",
				table: "Repositories",
				column: "CAId");

			// Inserts one repository per CA using the CA's own Id as the repository Id, copying
			// the name and validity. The cron column is filled with '* * * * *' and LastCrlNumber
			// with 0, because CAs hold no such values. This must run before the CA columns it
			// reads are dropped at the end.
			migrationBuilder.Sql(@"
				INSERT [dbo].[Repositories] ([Id], [CAId], [Name], [CrlValidityStr],      [CrlCheckCronSchedule], [LastCrlNumber])
				SELECT                       [Id], [Id],   [Name], [CrlIssueValidityStr], '* * * * *',            0
				FROM [dbo].[CAs]
			");

			migrationBuilder.AddColumn<Guid>(
				name: "RepositoryId",
				table: "Certificates",
				nullable: true);

			migrationBuilder.AddColumn<Guid>(
				name: "RepositoryId",
				table: "Crls",
				nullable: true);

			// Because each repository reuses its CA's Id, copying CAId into RepositoryId makes
			// every row point at the repository created for its CA.
			migrationBuilder.Sql(@"UPDATE [dbo].[Certificates] SET [RepositoryId] = [CAId]");
			migrationBuilder.Sql(@"UPDATE [dbo].[Crls] SET [RepositoryId] = [CAId]");

			migrationBuilder.AlterColumn<Guid>(
				name: "RepositoryId",
				table: "Certificates",
				nullable: false,
				oldClrType: typeof(Guid),
				oldNullable: true);

			migrationBuilder.AlterColumn<Guid>(
				name: "RepositoryId",
				table: "Crls",
				nullable: false,
				oldClrType: typeof(Guid),
				oldNullable: true);

			migrationBuilder.CreateIndex(
				name: "IX_Certificates_RepositoryId",
				table: "Certificates",
				column: "RepositoryId");

			migrationBuilder.CreateIndex(
				name: "IX_Crls_RepositoryId",
				table: "Crls",
				column: "RepositoryId");

			// Unlike Up, both old keys come back as Restrict, so Crls no longer cascade from their
			// parent.
			migrationBuilder.AddForeignKey(
				name: "FK_Certificates_Repositories_RepositoryId",
				table: "Certificates",
				column: "RepositoryId",
				principalTable: "Repositories",
				principalColumn: "Id",
				onDelete: ReferentialAction.Restrict);

			migrationBuilder.AddForeignKey(
				name: "FK_Crls_Repositories_RepositoryId",
				table: "Crls",
				column: "RepositoryId",
				principalTable: "Repositories",
				principalColumn: "Id",
				onDelete: ReferentialAction.Restrict);

			// The CA links are removed in the same order as in Up: foreign keys, then indexes,
			// then columns.
			migrationBuilder.DropForeignKey(
				name: "FK_Certificates_CAs_CAId",
				table: "Certificates");

			migrationBuilder.DropForeignKey(
				name: "FK_Crls_CAs_CAId",
				table: "Crls");

			migrationBuilder.DropIndex(
				name: "IX_Certificates_CAId",
				table: "Certificates");

			migrationBuilder.DropIndex(
				name: "IX_Crls_CAId",
				table: "Crls");

			migrationBuilder.DropColumn(
				name: "CAId",
				table: "Certificates");

			migrationBuilder.DropColumn(
				name: "CAId",
				table: "Crls");

			// The unique index on Name must go before the Name column can be dropped.
			migrationBuilder.DropIndex(
				name: "IX_CAs_Name",
				table: "CAs");

			migrationBuilder.DropColumn(
				name: "RepositoryId",
				table: "CAs");

			migrationBuilder.DropColumn(
				name: "Name",
				table: "CAs");

			migrationBuilder.DropColumn(
				name: "CrlIssueValidityStr",
				table: "CAs");
		}

		/// <summary>
		/// Describes the model as it stands after Up. It issues no SQL; EF Core reads it as this
		/// migration's snapshot of the schema.
		/// </summary>
		protected override void BuildTargetModel(ModelBuilder modelBuilder)
		{
			// With IdentityColumn as the strategy, integer keys marked ValueGeneratedOnAdd, such
			// as Crls.Id and Events.Id, map to SQL Server identity columns.
			modelBuilder
				.HasAnnotation("ProductVersion", "2.0.1-rtm-125")
				.HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

			// Agent is the base of a hierarchy told apart by the Discriminator column. Application
			// and User further down store the values "Application" and "User" in it.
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

			// After Up, a CA carries its own unique name and both CRL strings, all required.
			modelBuilder.Entity("Melsano.Amplia.Site.Entities.CA", b =>
				{
					b.Property<Guid>("Id")
						.ValueGeneratedOnAdd();

					b.Property<string>("CrlIssuePeriodStr")
						.IsRequired()
						.HasMaxLength(20);

					b.Property<string>("CrlIssueValidityStr")
						.IsRequired()
						.HasMaxLength(20);

					b.Property<string>("Name")
						.IsRequired()
						.HasMaxLength(50);

					// Stays nullable, and no relationship is configured for it anywhere in this
					// model.
					b.Property<Guid?>("RepositoryId");

					b.Property<Guid>("SigningKeyId");

					b.HasKey("Id");

					b.HasIndex("Name")
						.IsUnique();

					b.HasIndex("SigningKeyId");

					b.ToTable("CAs");
				});

			// CAId is a required Guid here, and its index replaces the one on RepositoryId that Up
			// dropped.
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

					b.Property<string>("SerialNumber")
						.IsRequired()
						.HasMaxLength(40);

					b.Property<string>("SubjectName")
						.IsRequired()
						.HasMaxLength(200);

					b.HasKey("Id");

					b.HasIndex("CAId");

					b.ToTable("Certificates");
				});

			modelBuilder.Entity("Melsano.Amplia.Site.Entities.Crl", b =>
				{
					// Unlike Certificates, CRLs use an int key generated by the database.
					b.Property<int>("Id")
						.ValueGeneratedOnAdd();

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

			modelBuilder.Entity("Melsano.Amplia.Site.Entities.Event", b =>
				{
					b.Property<int>("Id")
						.ValueGeneratedOnAdd();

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

					// The composite index serves lookups of events by entity type code and entity
					// id together.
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

					b.HasIndex("ClaimCode")
						.IsUnique();

					b.HasIndex("SubscriptionId");

					b.ToTable("Invites");
				});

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

			modelBuilder.Entity("Melsano.Amplia.Site.Entities.SigningKey", b =>
				{
					b.Property<Guid>("Id")
						.ValueGeneratedOnAdd();

					b.Property<string>("Discriminator")
						.IsRequired();

					b.Property<Guid>("SubscriptionId");

					b.HasKey("Id");

					b.HasIndex("SubscriptionId");

					b.ToTable("SigningKeys");

					b.HasDiscriminator<string>("Discriminator").HasValue("SigningKey");
				});

			modelBuilder.Entity("Melsano.Amplia.Site.Entities.Subscription", b =>
				{
					b.Property<Guid>("Id")
						.ValueGeneratedOnAdd();

					b.Property<string>("Name")
						.IsRequired()
						.HasMaxLength(100);

					b.HasKey("Id");

					b.ToTable("Subscriptions");
				});

			modelBuilder.Entity("Melsano.Amplia.Site.Entities.SubscriptionAccess", b =>
				{
					b.Property<int>("Id")
						.ValueGeneratedOnAdd();

					b.Property<int>("Access");

					b.Property<Guid>("AgentId");

					b.Property<Guid?>("SubscriptionId");

					b.HasKey("Id");

					b.HasIndex("AgentId");

					b.HasIndex("SubscriptionId");

					b.ToTable("SubscriptionAccess");
				});

			// Application and User extend Agent; each subtype's properties are added alongside the
			// base ones.
			modelBuilder.Entity("Melsano.Amplia.Site.Entities.Application", b =>
				{
					b.HasBaseType("Melsano.Amplia.Site.Entities.Agent");

					b.Property<bool>("IsDeleted");

					b.Property<Guid?>("SubscriptionId");

					// Names are unique within a subscription only among applications that are not
					// deleted. Setting IsDeleted frees the name, and rows with a null
					// SubscriptionId fall outside the index.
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

					// The filter leaves null subjects out of the uniqueness check.
					b.HasIndex("Subject")
						.IsUnique()
						.HasFilter("[Subject] IS NOT NULL");

					b.ToTable("User");

					b.HasDiscriminator().HasValue("User");
				});

			// A SigningKey subtype told apart by the "AzureKeyVaultKey" discriminator value.
			modelBuilder.Entity("Melsano.Amplia.Site.Entities.AzureKeyVaultKey", b =>
				{
					b.HasBaseType("Melsano.Amplia.Site.Entities.SigningKey");

					b.Property<string>("KeyName")
						.IsRequired()
						.HasMaxLength(50);

					b.Property<string>("KeyVaultName")
						.IsRequired()
						.HasMaxLength(50);

					b.ToTable("AzureKeyVaultKey");

					b.HasDiscriminator().HasValue("AzureKeyVaultKey");
				});

			modelBuilder.Entity("Melsano.Amplia.Site.Entities.ApplicationKey", b =>
				{
					b.HasOne("Melsano.Amplia.Site.Entities.Application", "Application")
						.WithMany("Keys")
						.HasForeignKey("ApplicationId")
						.OnDelete(DeleteBehavior.Cascade);
				});

			modelBuilder.Entity("Melsano.Amplia.Site.Entities.CA", b =>
				{
					b.HasOne("Melsano.Amplia.Site.Entities.SigningKey", "SigningKey")
						.WithMany("CAs")
						.HasForeignKey("SigningKeyId")
						.OnDelete(DeleteBehavior.Restrict);
				});

			// These delete rules match the foreign keys Up creates: Restrict for certificates
			// here, Cascade for CRLs below.
			modelBuilder.Entity("Melsano.Amplia.Site.Entities.Certificate", b =>
				{
					b.HasOne("Melsano.Amplia.Site.Entities.CA", "CA")
						.WithMany("Certificates")
						.HasForeignKey("CAId")
						.OnDelete(DeleteBehavior.Restrict);
				});

			modelBuilder.Entity("Melsano.Amplia.Site.Entities.Crl", b =>
				{
					b.HasOne("Melsano.Amplia.Site.Entities.CA", "CA")
						.WithMany("Crls")
						.HasForeignKey("CAId")
						.OnDelete(DeleteBehavior.Cascade);
				});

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

			modelBuilder.Entity("Melsano.Amplia.Site.Entities.Order", b =>
				{
					// WithMany() with no name means Certificate has no collection of its orders.
					// CertificateId is a Guid?, so an order can exist without a certificate.
					b.HasOne("Melsano.Amplia.Site.Entities.Certificate", "Certificate")
						.WithMany()
						.HasForeignKey("CertificateId");

					b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
						.WithMany("Orders")
						.HasForeignKey("SubscriptionId")
						.OnDelete(DeleteBehavior.Cascade);
				});

			modelBuilder.Entity("Melsano.Amplia.Site.Entities.SigningKey", b =>
				{
					b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
						.WithMany("SigningKeys")
						.HasForeignKey("SubscriptionId")
						.OnDelete(DeleteBehavior.Cascade);
				});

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

			// Applications are linked to subscriptions with Restrict, so a subscription that still
			// has applications cannot be deleted.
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
