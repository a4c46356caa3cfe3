/*
 * Moves the SQL Server schema to version V2_6. It renames two Orders columns and adds kind,
 * format, keyword and template columns to Orders, Certificates, CAs and Agents. It also creates
 * the Templates table and links orders and agents to CAs and templates. Up works in a fixed order:
 * it adds columns, backfills existing rows with raw SQL, tightens Orders.CAId to NOT NULL, and
 * only then creates indexes and foreign keys. Down reverses the schema changes, dropping
 * constraints before the tables and columns they involve, but does not bring back data held in
 * dropped columns. BuildTargetModel gives the complete entity model after Up, which Entity
 * Framework tooling compares against when it generates the next migration.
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
    /// The DbContext attribute ties this migration to SqlServerDbContext. Entity Framework sorts
    /// migrations by the identifier in the Migration attribute and records it in its history table
    /// once applied, so changing the identifier makes the migration look unapplied.
    /// </summary>
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20180827233559_V2_6")]
    public class V2_6 : Migration
    {
        /// <summary>
        /// The steps are ordered so each one holds against existing data. NOT NULL columns get an
        /// empty-string default so current rows pass, CAId starts nullable until it is backfilled,
        /// and constraints come last so they are checked against final values.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Positional form of RenameColumn: column name, then table, then new name. Renaming
            // keeps the stored JSON in place instead of dropping and re-adding the column.
            migrationBuilder.RenameColumn("PkiBrazilFieldsJson", "Orders", "ParametersJson");
            // Existing order names carry over unchanged as Alias values; Down renames the column
            // back to Name.
            migrationBuilder.RenameColumn(
                table: "Orders",
                name: "Name",
                newName: "Alias");

            // Existing orders get an empty string here. The UPDATE further down overwrites
            // FormatCode on every order, so the empty value lasts only until then.
            migrationBuilder.AddColumn<string>(
                name: "FormatCode",
                table: "Orders",
                maxLength: 8,
                nullable: false,
                defaultValue: "");

            // Nullable with no default, so existing rows get NULL. No length is given, so SQL
            // Server creates it as nvarchar(max).
            migrationBuilder.AddColumn<string>(
                name: "KeywordsJson",
                table: "Orders",
                nullable: true);

            // Two characters at most. As with FormatCode, existing rows hold an empty string until
            // the backfill below sets them.
            migrationBuilder.AddColumn<string>(
                name: "KindCode",
                table: "Orders",
                maxLength: 2,
                nullable: false,
                defaultValue: "");

            migrationBuilder.AddColumn<string>(
                name: "PhoneNumber",
                table: "Orders",
                maxLength: 20,
                nullable: true);

            // Left nullable because an order may have no template. The foreign key to Templates
            // added at the end of Up accepts NULL.
            migrationBuilder.AddColumn<Guid>(
                name: "TemplateId",
                table: "Orders",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "ValidityEndUtc",
                table: "Orders",
                nullable: true);


            // Nullable, with the same 200-character limit that Orders.Alias has in the target
            // model.
            migrationBuilder.AddColumn<string>(
                name: "Alias",
                table: "Certificates",
                maxLength: 200,
                nullable: true);

            // Unlike Orders.FormatCode, this column is nullable and no UPDATE below fills it, so
            // existing certificates keep NULL.
            migrationBuilder.AddColumn<string>(
                name: "FormatCode",
                table: "Certificates",
                maxLength: 8,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "KeywordsJson",
                table: "Certificates",
                nullable: true);

            // Existing certificates hold an empty string until the UPDATE below sets KindCode on
            // every row.
            migrationBuilder.AddColumn<string>(
                name: "KindCode",
                table: "Certificates",
                maxLength: 2,
                nullable: false,
                defaultValue: "");

            // Same pattern for CAs: an empty string first, then the UPDATE below sets the value on
            // every row.
            migrationBuilder.AddColumn<string>(
                name: "KindCode",
                table: "CAs",
                maxLength: 2,
                nullable: false,
                defaultValue: "");
        
            // Nullable so existing agents need no value. The index and the Restrict foreign key to
            // CAs are added at the end of Up.
            migrationBuilder.AddColumn<Guid>(
                name: "DefaultCAId",
                table: "Agents",
                nullable: true);

            // Refers to Templates, which does not exist yet at this step. That is fine because the
            // foreign key is created only after the CreateTable below.
            migrationBuilder.AddColumn<Guid>(
                name: "DefaultTemplateId",
                table: "Agents",
                nullable: true);

            // One table holds every template kind, and Discriminator tells the rows apart. The
            // three key-size columns at the bottom are nullable because base Template rows share
            // the table and store no key size.
            migrationBuilder.CreateTable(
                name: "Templates",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    AllowCustomValidity = table.Column<bool>(nullable: false),
                    Discriminator = table.Column<string>(nullable: false),
                    FormatCode = table.Column<string>(maxLength: 8, nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    KindCode = table.Column<string>(maxLength: 2, nullable: false),
                    Name = table.Column<string>(maxLength: 100, nullable: false),
                    ParametersJson = table.Column<string>(nullable: true),
                    SubscriptionId = table.Column<Guid>(nullable: false),

                    ValidityStr = table.Column<string>(maxLength: 20, nullable: true),

                    DefaultKeySize = table.Column<int>(nullable: true),
                    KeyMediaConstraints = table.Column<int>(nullable: true),
                    MinimumKeySize = table.Column<int>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Templates", x => x.Id);
                    // Cascade: deleting a subscription also deletes its templates.
                    table.ForeignKey(
                        name: "FK_Templates_Subscriptions_SubscriptionId",
                        column: x => x.SubscriptionId,
                        principalTable: "Subscriptions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Added as nullable first so the join below can fill existing orders before the column
            // becomes NOT NULL. Adding it as NOT NULL directly would need one default value for
            // every row, which matches no particular CA.
            migrationBuilder.AddColumn<Guid>(
                name: "CAId",
                table: "Orders",
                nullable: true);
        
            // Backfills CAId for existing orders by joining each order to the CAs whose key
            // belongs to the same subscription. Every existing order needs a match, because a NULL
            // left behind makes the next step fail. If a subscription has several such CAs, the
            // statement does not define which one an order receives.
            migrationBuilder.Sql("\r\n\t\t\t\tUPDATE [dbo].[Orders]\r\n\t\t\t\tSET\r\n\t\t\t\t\t[CAId] = [CAs].[Id]\r\n\t\t\t\tFROM\r\n\t\t\t\t\t[dbo].[Orders]\r\n\t\t\t\t\tinner join [dbo].[Keys] on [Orders].[SubscriptionId] = [Keys].[SubscriptionId]\r\n\t\t\t\t\tinner join [dbo].[CAs] on [Keys].[Id] = [CAs].[KeyId]\r\n\t\t\t");
            // Must run after the backfill, because SQL Server rejects the change to NOT NULL while
            // any row still holds NULL.
            migrationBuilder.AlterColumn<Guid>(
                name: "CAId",
                table: "Orders",
                nullable: false,
                oldClrType: typeof(Guid),
                oldNullable: true);
        
            // No WHERE clause, so every order gets the same KindCode and FormatCode, replacing the
            // empty strings that the AddColumn steps left.
            migrationBuilder.Sql("\r\n\t\t\t\tUPDATE [dbo].[Orders]\r\n\t\t\t\tSET\r\n\t\t\t\t\t[KindCode] = 'PK',\r\n\t\t\t\t\t[FormatCode] = 'BR'\r\n\t\t\t");
            // Only KindCode is set for certificates; their FormatCode stays NULL.
            migrationBuilder.Sql("\r\n\t\t\t\tUPDATE [dbo].[Certificates]\r\n\t\t\t\tSET\r\n\t\t\t\t\t[KindCode] = 'PK'\r\n\t\t\t");
            migrationBuilder.Sql("\r\n\t\t\t\tUPDATE [dbo].[CAs]\r\n\t\t\t\tSET\r\n\t\t\t\t\t[KindCode] = 'PK'\r\n\t\t\t");

            // SQL Server does not index foreign key columns by itself. These plain indexes on each
            // new reference column support joins and the delete checks of the constraints added
            // below.
            migrationBuilder.CreateIndex(
                name: "IX_Orders_CAId",
                table: "Orders",
                column: "CAId");

            migrationBuilder.CreateIndex(
                name: "IX_Orders_TemplateId",
                table: "Orders",
                column: "TemplateId");

            migrationBuilder.CreateIndex(
                name: "IX_Agents_DefaultCAId",
                table: "Agents",
                column: "DefaultCAId");

            migrationBuilder.CreateIndex(
                name: "IX_Agents_DefaultTemplateId",
                table: "Agents",
                column: "DefaultTemplateId");

            // Template names are unique per subscription only among rows with IsDeleted = 0. For
            // example, a subscription may hold a deleted template and a live one both named Basic,
            // but not two live ones.
            migrationBuilder.CreateIndex(
                name: "IX_Templates_SubscriptionId_Name",
                table: "Templates",
                columns: new[] { "SubscriptionId", "Name" },
                unique: true,
                filter: "[IsDeleted] = 0");

            // Restrict: a CA cannot be deleted while any agent names it as its default; that
            // reference must be cleared first.
            migrationBuilder.AddForeignKey(
                name: "FK_Agents_CAs_DefaultCAId",
                table: "Agents",
                column: "DefaultCAId",
                principalTable: "CAs",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Likewise, a template cannot be deleted while an agent names it as its default.
            migrationBuilder.AddForeignKey(
                name: "FK_Agents_Templates_DefaultTemplateId",
                table: "Agents",
                column: "DefaultTemplateId",
                principalTable: "Templates",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Added after CAId was backfilled from the CAs table itself, so every existing order
            // already points at a real CA when SQL Server checks the constraint.
            migrationBuilder.AddForeignKey(
                name: "FK_Orders_CAs_CAId",
                table: "Orders",
                column: "CAId",
                principalTable: "CAs",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Orders with a NULL TemplateId satisfy the constraint, and a template that still has
            // orders cannot be deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_Orders_Templates_TemplateId",
                table: "Orders",
                column: "TemplateId",
                principalTable: "Templates",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <summary>
        /// Undoes Up roughly in reverse dependency order. Values in the dropped columns, including
        /// the backfilled CAId and the kind and format codes, are lost.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Foreign keys go first: SQL Server will not drop Templates or the referencing columns
            // while constraints still point from or to them.
            migrationBuilder.DropForeignKey(
                name: "FK_Agents_CAs_DefaultCAId",
                table: "Agents");

            migrationBuilder.DropForeignKey(
                name: "FK_Agents_Templates_DefaultTemplateId",
                table: "Agents");

            migrationBuilder.DropForeignKey(
                name: "FK_Orders_CAs_CAId",
                table: "Orders");

            migrationBuilder.DropForeignKey(
                name: "FK_Orders_Templates_TemplateId",
                table: "Orders");

            // Dropping the table also removes its primary key, its foreign key to Subscriptions
            // and its unique name index, so IX_Templates_SubscriptionId_Name needs no separate
            // DropIndex.
            migrationBuilder.DropTable(
                name: "Templates");

            // Indexes are dropped before their columns, since SQL Server refuses to drop a column
            // that an index still uses.
            migrationBuilder.DropIndex(
                name: "IX_Orders_CAId",
                table: "Orders");

            migrationBuilder.DropIndex(
                name: "IX_Orders_TemplateId",
                table: "Orders");

            migrationBuilder.DropIndex(
                name: "IX_Agents_DefaultCAId",
                table: "Agents");

            migrationBuilder.DropIndex(
                name: "IX_Agents_DefaultTemplateId",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "CAId",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "FormatCode",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "KeywordsJson",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "KindCode",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "PhoneNumber",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "TemplateId",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "ValidityEndUtc",
                table: "Orders");
            
            migrationBuilder.DropColumn(
                name: "Alias",
                table: "Certificates");
        
            migrationBuilder.DropColumn(
                name: "FormatCode",
                table: "Certificates");
        
            migrationBuilder.DropColumn(
                name: "KeywordsJson",
                table: "Certificates");
        
            migrationBuilder.DropColumn(
                name: "KindCode",
                table: "Certificates");

            migrationBuilder.DropColumn(
                name: "KindCode",
                table: "CAs");

            migrationBuilder.DropColumn(
                name: "DefaultCAId",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "DefaultTemplateId",
                table: "Agents");

            // The renames run last and reverse the two renames in Up. The Orders columns get their
            // earlier names back and keep their current values.
            migrationBuilder.RenameColumn("ParametersJson", "Orders", "PkiBrazilFieldsJson");
            migrationBuilder.RenameColumn(
                table: "Orders",
                name: "Alias",
                newName: "Name");
        }

        /// <summary>
        /// Describes the whole model as it stands after Up, using string type names so it does not
        /// depend on the current entity classes. It only builds metadata and changes nothing in the
        /// database.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // A MaxIdentifierLength of 128 matches SQL Server's identifier limit. IdentityColumn
            // makes integer keys database-generated by default, and the int keys below also state
            // this explicitly.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.1-rtm-30846")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Root of a hierarchy stored in the single Agents table. Application and User, further
            // down, share it and are told apart by Discriminator.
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

                    b.HasKey("Id");

                    b.HasIndex("DefaultCAId");

                    b.HasIndex("DefaultTemplateId");

                    b.ToTable("Agents");

                    b.HasDiscriminator<string>("Discriminator").HasValue("Agent");
                });

            // Each key belongs to one application through ApplicationId. The relationship section
            // below makes these rows cascade-delete with their application.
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

                    // A new CA saved without a KindCode gets PK from the column default.
                    // ValueGeneratedOnAdd marks the value as one the database may supply on
                    // insert.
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

                    // Each certificate is linked to at most one CA. The IS NOT NULL filter lets
                    // any number of CAs have no certificate, which a plain unique index would
                    // limit to one NULL.
                    b.HasIndex("CertificateId")
                        .IsUnique()
                        .HasFilter("[CertificateId] IS NOT NULL");

                    // Each signing key backs at most one CA, matching the one-to-one link declared
                    // in the relationship section.
                    b.HasIndex("KeyId")
                        .IsUnique();

                    // No subscription column is part of this index, so CA names are unique across
                    // the whole table, not per subscription.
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

                    // Same database default as CA.KindCode. Certificates inserted without a value
                    // take PK.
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
                    // Integer identity key assigned by SQL Server, unlike the Guid keys of most
                    // other entities here.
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

                    // Composite index for lookups by entity type code and id together. A query on
                    // EntityId alone gets little from it, because EntityId is the second column.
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

                    // Claim codes are unique across all invites, so one code identifies exactly
                    // one invite.
                    b.HasIndex("ClaimCode")
                        .IsUnique();

                    b.HasIndex("SubscriptionId");

                    b.ToTable("Invites");
                });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Order", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Alias")
                        .HasMaxLength(200);

                    // Non-nullable, matching the AlterColumn in Up that tightened the column after
                    // the backfill.
                    b.Property<Guid>("CAId");

                    b.Property<Guid?>("CertificateId");

                    b.Property<DateTime>("DateCreatedUtc");

                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200);

                    b.Property<string>("FormatCode")
                        .IsRequired()
                        .HasMaxLength(8);

                    b.Property<string>("KeywordsJson");

                    // No database default here, unlike CAs and Certificates, so every new order
                    // must supply its own KindCode.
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

                    // Each non-null secret belongs to one order only; the filter lets any number
                    // of orders have no secret.
                    b.HasIndex("Secret")
                        .IsUnique()
                        .HasFilter("[Secret] IS NOT NULL");

                    b.HasIndex("SubscriptionId");

                    b.HasIndex("TemplateId");

                    b.ToTable("Orders");
                });

            // Mapped to the Keys table, which the CAId backfill in Up joins through.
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

                    // The same soft-delete rule as templates: names repeat within a subscription
                    // only when all but one of the rows are deleted.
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

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(100);

                    b.HasKey("Id");

                    b.ToTable("Subscriptions");
                });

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

                    // Matches the filtered unique index that Up creates on the new table.
                    b.HasIndex("SubscriptionId", "Name")
                        .IsUnique()
                        .HasFilter("[IsDeleted] = 0");

                    b.ToTable("Templates");

                    b.HasDiscriminator<string>("Discriminator").HasValue("Template");
                });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Application", b =>
                {
                    b.HasBaseType("Melsano.Amplia.Site.Entities.Agent");

                    b.Property<bool>("IsDeleted");

                    b.Property<Guid?>("SubscriptionId");

                    // Application names are unique per subscription among live rows. Rows without
                    // a subscription or name are left out, because those columns are empty for
                    // User rows in the shared Agents table.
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

                    // User rows share the Agents table with Application rows, which have no
                    // Subject. SQL Server allows only one NULL under a plain unique index, so the
                    // filter is needed for more than one application to exist.
                    b.HasIndex("Subject")
                        .IsUnique()
                        .HasFilter("[Subject] IS NOT NULL");

                    b.ToTable("User");

                    b.HasDiscriminator().HasValue("User");
                });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.PKTemplate", b =>
                {
                    b.HasBaseType("Melsano.Amplia.Site.Entities.Template");

                    // Non-nullable on PKTemplate, yet Up creates the column as nullable, because
                    // base Template rows in the same table have no key size.
                    b.Property<int>("DefaultKeySize");

                    b.Property<int?>("KeyMediaConstraints");

                    b.Property<int?>("MinimumKeySize");

                    b.ToTable("PKTemplate");

                    b.HasDiscriminator().HasValue("PKTemplate");
                });

            // The relationships come after all entities so every property they name is already
            // declared; each entity is opened a second time to add its foreign keys.
            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Agent", b =>
                {
                    // WithMany with no argument: a CA has no navigation collection for the agents
                    // that use it as their default.
                    b.HasOne("Melsano.Amplia.Site.Entities.CA", "DefaultCA")
                        .WithMany()
                        .HasForeignKey("DefaultCAId");

                    b.HasOne("Melsano.Amplia.Site.Entities.Template", "DefaultTemplate")
                        .WithMany()
                        .HasForeignKey("DefaultTemplateId");
                });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.ApplicationKey", b =>
                {
                    // Cascade: deleting an application deletes its keys with it.
                    b.HasOne("Melsano.Amplia.Site.Entities.Application", "Application")
                        .WithMany("Keys")
                        .HasForeignKey("ApplicationId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.CA", b =>
                {
                    // One-to-one with the foreign key on the CA side, backed by the filtered
                    // unique CertificateId index above.
                    b.HasOne("Melsano.Amplia.Site.Entities.Certificate", "Certificate")
                        .WithOne("AssociatedCA")
                        .HasForeignKey("Melsano.Amplia.Site.Entities.CA", "CertificateId");

                    // Restrict: a signing key cannot be deleted while a CA uses it.
                    b.HasOne("Melsano.Amplia.Site.Entities.SigningKey", "Key")
                        .WithOne("AssociatedCA")
                        .HasForeignKey("Melsano.Amplia.Site.Entities.CA", "KeyId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Certificate", b =>
                {
                    // Restrict: a CA that has issued certificates cannot be deleted while they
                    // remain.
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
                    // Cascade: a CA's revocation lists are deleted along with it.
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

                    // Restrict: a subscription with events cannot be deleted until those events
                    // are removed or detached.
                    b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
                        .WithMany("Events")
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Invite", b =>
                {
                    // Cascade: deleting an agent deletes the invites it sent.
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
                    // Restrict: a CA with orders cannot be deleted, matching FK_Orders_CAs_CAId in
                    // Up.
                    b.HasOne("Melsano.Amplia.Site.Entities.CA", "CA")
                        .WithMany("Orders")
                        .HasForeignKey("CAId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Melsano.Amplia.Site.Entities.Certificate", "Certificate")
                        .WithMany()
                        .HasForeignKey("CertificateId");

                    // Cascade: deleting a subscription deletes its orders.
                    b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
                        .WithMany("Orders")
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Optional reference; Template's Orders collection lists the orders created
                    // from it.
                    b.HasOne("Melsano.Amplia.Site.Entities.Template", "Template")
                        .WithMany("Orders")
                        .HasForeignKey("TemplateId");
                });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.SigningKey", b =>
                {
                    b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
                        .WithMany("Keys")
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.SubscriptionAccess", b =>
                {
                    // Cascade: an agent's subscription access rows go with the agent.
                    b.HasOne("Melsano.Amplia.Site.Entities.Agent", "Agent")
                        .WithMany("Subscriptions")
                        .HasForeignKey("AgentId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
                        .WithMany("Agents")
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Template", b =>
                {
                    // WithMany with no argument: Subscription has no navigation collection for
                    // templates, although the database still cascades the delete as set up in
                    // CreateTable.
                    b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Application", b =>
                {
                    // Restrict: a subscription cannot be deleted while applications still point to
                    // it; their SubscriptionId must be cleared or the applications removed first.
                    b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
                        .WithMany("Applications")
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });
        }
    }
}
