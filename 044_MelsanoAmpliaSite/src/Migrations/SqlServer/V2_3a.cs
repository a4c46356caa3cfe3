/*
 * Migrates the SigningKeys table from a KeyVaultName/KeyName layout with a Discriminator column to
 * one holding Name, KeyStore, a JSON parameter string and a soft-delete flag. Up adds the new
 * columns as nullable, fills them from the old ones with a single UPDATE, makes them NOT NULL,
 * drops the old columns and then adds a unique index filtered on IsDeleted. Down runs the same
 * steps in reverse, rebuilding KeyName by cutting it out of the JSON. BuildTargetModel describes
 * the whole entity model as it stands once Up has run.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Melsano.Amplia.Site.Entities;
using System;

namespace Melsano.Amplia.Site.Migrations.SqlServer
{
    /// <summary>
    /// The attributes bind this migration to SqlServerDbContext and give its ID; EF Core applies
    /// migrations in ID order, so the numeric prefix places this one after migrations with smaller
    /// IDs.
    /// </summary>
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20180528220814_V2_3a")]
    public class V2_3a : Migration
    {
        /// <summary>
        /// Order matters here: add the new columns, copy data into them while the old columns still
        /// exist, tighten the constraints, drop the old columns, and only then build the index over
        /// the finished Name and IsDeleted.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            #region Create new columns and make changes on existing ones
            // The new columns start nullable because existing rows have no value for them; NOT
            // NULL is applied only after the UPDATE below has filled every row.
            migrationBuilder.AddColumn<string>(
				name         : "Name",
				table        : "SigningKeys",
				maxLength    : 50,
				nullable     : true);

			migrationBuilder.AddColumn<string>(
				name         : "KeyStore",
				table        : "SigningKeys",
				maxLength    : 50,
				nullable     : true);

			// With no maxLength this becomes an unbounded nvarchar column, and it stays nullable
			// after this migration.
			migrationBuilder.AddColumn<string>(
				name         : "KeyStoreParametersJson",
				table        : "SigningKeys",
				nullable     : true);

			// IsDeleted is added nullable for the same reason as the string columns; the UPDATE
			// sets it to 0 on every row before it is made required.
			migrationBuilder.AddColumn<bool>(
				name         : "IsDeleted",
				table        : "SigningKeys",
				nullable     : true);

            // Update properties
			migrationBuilder.Sql(@"
				UPDATE [dbo].[SigningKeys]
				SET
					[Name]                    = [KeyName],
					[KeyStore]                = CASE [KeyVaultName] WHEN 'GTI' THEN 'AzureGTI' ELSE 'Azure' END,
					[KeyStoreParametersJson]  = '{""Type"":""AzureKeyVault"",""KeyName"":""' + [KeyName] + '""}',
					[IsDeleted]               = 0
			");

			// The UPDATE above has copied KeyName into Name, set KeyStore to 'AzureGTI' where
			// KeyVaultName was 'GTI' and 'Azure' otherwise, and wrapped KeyName in JSON, e.g.
			// KeyName abc gives {"Type":"AzureKeyVault","KeyName":"abc"}. Making Name NOT NULL
			// fails if any row still holds NULL here, as a row whose KeyName was NULL would.
			migrationBuilder.AlterColumn<string>(
				name         : "Name",
				table        : "SigningKeys",
				maxLength    : 50,
				nullable     : false,
				oldClrType   : typeof(string),
				oldMaxLength : 50,
				oldNullable  : true);

			migrationBuilder.AlterColumn<string>(
				name         : "KeyStore",
				table        : "SigningKeys",
				maxLength    : 50,
				nullable     : false,
				oldClrType   : typeof(string),
				oldMaxLength : 50,
				oldNullable  : true);

			// Every existing row was set to 0 above, so all keys present before this migration
			// count as not deleted.
			migrationBuilder.AlterColumn<bool>(
				name         : "IsDeleted",
				table        : "SigningKeys",
				nullable     : false,
				oldClrType   : typeof(bool),
				oldNullable  : true);

			#endregion


			#region Drop not used columns
			// The drops must come after the UPDATE, which reads KeyVaultName and KeyName; dropping
			// first would lose the values the new columns are built from.
			migrationBuilder.DropColumn(name : "KeyVaultName"  , table : "SigningKeys");
			migrationBuilder.DropColumn(name : "KeyName"       , table : "SigningKeys");
			// The target model's SigningKey has no discriminator, so the table now holds a single
			// entity type.
			migrationBuilder.DropColumn(name : "Discriminator" , table : "SigningKeys");
			#endregion


			#region Create indexes
			// Uniqueness holds only among rows with IsDeleted = 0, so a deleted key and a live key
			// in one subscription may share a name. Because the UPDATE marked every row as not
			// deleted, creating the index fails if any subscription already has two keys with the
			// same Name.
			migrationBuilder.CreateIndex(
				name      : "IX_SigningKeys_SubscriptionId_Name",
				table     : "SigningKeys",
				columns   : new[] { "SubscriptionId", "Name" },
				unique    : true,
				filter    : "[IsDeleted] = 0");
			#endregion
		}

		/// <summary>
		/// Down mirrors Up in reverse: drop the index, add back the old columns, rebuild their
		/// values from the new ones, then drop the new columns.
		/// </summary>
		protected override void Down(MigrationBuilder migrationBuilder)
		{
			#region Drop indexes
			// The index goes first because it covers Name and IsDeleted, which are dropped at the
			// end; SQL Server will not drop a column that an index still uses.
			migrationBuilder.DropIndex(
				name   : "IX_SigningKeys_SubscriptionId_Name",
				table  : "SigningKeys");
			#endregion

			#region Create new columns and make changes on existing ones
			// Discriminator is added nullable, filled by the UPDATE, and only then made required.
			migrationBuilder.AddColumn<string>(
				name       : "Discriminator",
				table      : "SigningKeys",
				nullable   : true);

			migrationBuilder.AddColumn<string>(
				name       : "KeyVaultName",
				table      : "SigningKeys",
				maxLength  : 50,
				nullable   : true);

			migrationBuilder.AddColumn<string>(
				name       : "KeyName",
				table      : "SigningKeys",
				maxLength  : 50,
				nullable   : true);

			// Update new properties
			migrationBuilder.Sql(@"
				UPDATE [dbo].[SigningKeys]
				SET
					[Discriminator] = 'AzureKeyVaultKey',
					[KeyVaultName]  = 'MelsanoDev',
					[KeyName]       = IIF(KeyStoreParametersJson like '{""Type"":""AzureKeyVault"",""KeyName"":""%""}', SUBSTRING([KeyStoreParametersJson], 36, LEN([KeyStoreParametersJson])-37), '?')
			");

			// The UPDATE above gives every row the same fixed Discriminator and KeyVaultName
			// without reading KeyStore. KeyName is cut from the JSON: the prefix up to the opening
			// quote of the name is 35 characters and the closing quote and brace add 2, so for
			// {"Type":"AzureKeyVault","KeyName":"abc"} (length 40) SUBSTRING starts at 36 and
			// takes 40 - 37 = 3 characters, giving abc. JSON that does not match the pattern
			// yields '?'.
			migrationBuilder.AlterColumn<string>(
				name       : "Discriminator",
				table      : "SigningKeys",
				nullable   : false,
				oldClrType : typeof(string),
				oldNullable: true);
			#endregion


			#region Drop columns
			// These drops follow the UPDATE, which reads KeyStoreParametersJson to rebuild
			// KeyName.
			migrationBuilder.DropColumn(name : "Name"                  , table : "SigningKeys");
			migrationBuilder.DropColumn(name : "KeyStore"              , table : "SigningKeys");
			migrationBuilder.DropColumn(name : "KeyStoreParametersJson", table : "SigningKeys");
			migrationBuilder.DropColumn(name : "IsDeleted"             , table : "SigningKeys");
			#endregion
		}


		/// <summary>
		/// Describes every entity, key, index and relationship as they stand after Up. It is
		/// metadata only; Up and Down do not read it.
		/// </summary>
		protected override void BuildTargetModel(ModelBuilder modelBuilder)
		{
			// With the identity-column strategy, integer keys marked ValueGeneratedOnAdd (Crl,
			// Event, SubscriptionAccess) map to SQL Server identity columns.
			modelBuilder
				.HasAnnotation("ProductVersion", "2.0.1-rtm-125")
				.HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

			// Agent is the base of a hierarchy: Application and User are attached below through
			// HasBaseType, and the Discriminator column records which type each row is.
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

					b.HasDiscriminator<string>("Discriminator")
						.HasValue("Agent");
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

					b.Property<Guid?>("RepositoryId");

					b.Property<Guid>("SigningKeyId");

					b.HasKey("Id");

					b.HasIndex("Name")
						.IsUnique();

					b.HasIndex("SigningKeyId");

					b.ToTable("CAs");
				});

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

			// This entry must agree with what Up leaves in the database: IsDeleted, KeyStore and
			// Name required, KeyStoreParametersJson optional, and no Discriminator.
			modelBuilder.Entity("Melsano.Amplia.Site.Entities.SigningKey", b =>
				{
					b.Property<Guid>("Id")
						.ValueGeneratedOnAdd();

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

					// This index and its filter match the one Up creates, so a later model change
					// to either is detected against this definition.
					b.HasIndex("SubscriptionId", "Name")
						.IsUnique()
						.HasFilter("[IsDeleted] = 0");

					b.ToTable("SigningKeys");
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

			// Application's unique name index also skips rows with a NULL SubscriptionId or Name,
			// so names need to be unique only among live applications within one subscription.
			modelBuilder.Entity("Melsano.Amplia.Site.Entities.Application", b =>
				{
					b.HasBaseType("Melsano.Amplia.Site.Entities.Agent");

					b.Property<bool>("IsDeleted");

					b.Property<Guid?>("SubscriptionId");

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

					// Subject is unique only among rows where it is not NULL.
					b.HasIndex("Subject")
						.IsUnique()
						.HasFilter("[Subject] IS NOT NULL");

					b.ToTable("User");

					b.HasDiscriminator().HasValue("User");
				});

			modelBuilder.Entity("Melsano.Amplia.Site.Entities.ApplicationKey", b =>
				{
					b.HasOne("Melsano.Amplia.Site.Entities.Application", "Application")
						.WithMany("Keys")
						.HasForeignKey("ApplicationId")
						.OnDelete(DeleteBehavior.Cascade);
				});

			// Restrict means deleting a SigningKey that any CA still references is refused rather
			// than cascading to the CAs.
			modelBuilder.Entity("Melsano.Amplia.Site.Entities.CA", b =>
				{
					b.HasOne("Melsano.Amplia.Site.Entities.SigningKey", "SigningKey")
						.WithMany("CAs")
						.HasForeignKey("SigningKeyId")
						.OnDelete(DeleteBehavior.Restrict);
				});

			// Certificates likewise block deletion of their CA, while Crls below are deleted along
			// with it.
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
					// WithMany() with no argument gives Certificate no collection of Orders; the
					// link is navigable from Order only.
					b.HasOne("Melsano.Amplia.Site.Entities.Certificate", "Certificate")
						.WithMany()
						.HasForeignKey("CertificateId");

					b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
						.WithMany("Orders")
						.HasForeignKey("SubscriptionId")
						.OnDelete(DeleteBehavior.Cascade);
				});

			// Deleting a Subscription cascades to its SigningKeys, but the Restrict rule from CA
			// to SigningKey still blocks it while any CA uses one of those keys.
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

			// Application's link to Subscription is optional (SubscriptionId is nullable), and
			// Restrict prevents deleting a Subscription that still has applications.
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
