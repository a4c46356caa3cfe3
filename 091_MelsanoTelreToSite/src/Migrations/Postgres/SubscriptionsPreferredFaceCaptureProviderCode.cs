/*
 * Defines a PostgreSQL schema migration. Up adds a nullable PreferredFaceCaptureProviderCode
 * column to Subscriptions and a nullable fixed-width LivenessFailureCode column to BioSessions,
 * and Down drops both columns again. BuildTargetModel describes the whole entity model as it
 * stands once Up has run, and EF Core exposes that description as the migration's target model.
 * The description makes four passes over the same ModelBuilder: scalar properties, keys, indexes
 * and tables for each entity; then the derived types of the table-per-hierarchy families; then
 * relationships and their delete rules; and finally the inverse navigations. Up and Down change
 * only the two new columns, and the other entities are described here without being altered.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Melsano.TelreTo.Site.Entities;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.Postgres
{
    /// <summary>
    /// The DbContext attribute binds this migration to PostgresDbContext, so the tooling applies it
    /// only for that context. The Migration attribute supplies the id that EF Core writes to its
    /// migrations history table once Up succeeds. EF Core also sorts this id against the other
    /// migration ids to decide the order in which migrations run.
    /// </summary>
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20250930112708_SubscriptionsPreferredFaceCaptureProviderCode")]
    /// <inheritdoc />
    public class SubscriptionsPreferredFaceCaptureProviderCode : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The new Subscriptions column is nullable, so PostgreSQL can add it to existing rows
            // without a default; each of those rows reads as NULL until something writes a value.
            // The character varying(8) type makes the database reject any longer value, so a
            // nine-character code fails on insert or update. This matches the Subscription
            // property that the target model declares further down.
            migrationBuilder.AddColumn<string>(
                name: "PreferredFaceCaptureProviderCode",
                table: "Subscriptions",
                type: "character varying(8)",
                maxLength: 8,
                nullable: true);

            // The column is character(8), so PostgreSQL pads shorter values with spaces to eight
            // characters; a three-character code is stored with five trailing spaces.
            // BioLivenessSession maps its required FailureCode onto this column later in the
            // model, yet the column is nullable here. That is because every BioSession subtype
            // shares the BioSessions table, and rows of the other subtypes have no value for it.
            // Existing rows get NULL.
            migrationBuilder.AddColumn<string>(
                name: "LivenessFailureCode",
                table: "BioSessions",
                type: "character(8)",
                fixedLength: true,
                maxLength: 8,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored provider code, and nothing copies the
            // values elsewhere first. Running Down and then Up again leaves the column NULL in
            // every Subscriptions row.
            migrationBuilder.DropColumn(
                name: "PreferredFaceCaptureProviderCode",
                table: "Subscriptions");

            // Once this column is dropped, the BioLivenessSession FailureCode mapping has no
            // column behind it. Any query that selects from BioSessions with that property in its
            // projection would fail until Up runs again. The stored liveness failure codes are
            // lost.
            migrationBuilder.DropColumn(
                name: "LivenessFailureCode",
                table: "BioSessions");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // The ProductVersion annotation records which EF Core build produced this model
            // description. A maximum identifier length of 63 matches PostgreSQL's limit, and EF
            // Core shortens any constraint or index name that would exceed it. For example,
            // IX_Transactions_SubscriptionId_AgentId_TypeCode_DateUtc is 55 characters long, so it
            // fits unchanged.
            modelBuilder
                .HasAnnotation("ProductVersion", "8.0.10")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            // Every integer key marked for identity below becomes GENERATED BY DEFAULT AS
            // IDENTITY. The database assigns the next number when an insert supplies none, and BY
            // DEFAULT still lets an explicit value through. Guid keys are not affected by this
            // setting.
            NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

            // Agent is the root of a table-per-hierarchy family: Agent, Application and User rows
            // all live in the Agents table. A string discriminator tells their rows apart. Columns
            // declared only by a subtype are nullable in this table because rows of the other
            // types leave them empty.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Agent", b =>
                {
                    // Because this Guid key is marked ValueGeneratedOnAdd, EF Core supplies a new
                    // value when an entity is added with the key still at Guid.Empty. The
                    // application therefore does not need to assign Agent ids itself.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("DefaultDocumentMetadataJson")
                        .HasColumnType("text");

                    // The discriminator holds the type names set further down: Agent, Application
                    // and User. The longest of these, Application, has 11 characters and fits
                    // within the 13-character limit. A new subtype whose name is longer than 13
                    // characters would need this column widened.
                    b.Property<string>("Discriminator")
                        .IsRequired()
                        .HasMaxLength(13)
                        .HasColumnType("character varying(13)");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    // NormalizedName is nullable for every Agent row. Application's filtered
                    // unique index leaves rows where NormalizedName is NULL out of its uniqueness
                    // check.
                    b.Property<string>("NormalizedName")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<int>("RootRoleFlags")
                        .HasColumnType("integer");

                    // Unlike the derived types further down, the Agent definition is the only
                    // place where the key and table of the hierarchy are set. Application and User
                    // inherit both.
                    b.HasKey(new string[] { "Id" });
                    b.ToTable("Agents");
                    // The no-argument HasDiscriminator call uses a shadow column named
                    // Discriminator. Rows created from the base Agent type itself store the value
                    // Agent in that column.
                    b.HasDiscriminator().HasValue("Agent");
                    // UseTphMappingStrategy keeps the whole hierarchy in the single Agents table
                    // rather than one table per type. This is why the Application and User blocks
                    // add columns here instead of declaring a table of their own.
                    b.UseTphMappingStrategy();
                });

            // Each ApplicationKey belongs to one Application through ApplicationId, and that
            // relationship cascades on delete. Because Application shares the Agents table, the
            // foreign key references Agents.Id.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.ApplicationKey", b =>
                {
                    // The key is generated on add, so a new ApplicationKey left at Guid.Empty
                    // receives a fresh Guid from EF Core.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<Guid>("ApplicationId")
                        .HasColumnType("uuid");

                    b.Property<string>("CertificateThumbprint")
                        .HasMaxLength(40)
                        .HasColumnType("character varying(40)");

                    // Npgsql maps DateTime to timestamp with time zone and, by default, accepts
                    // only values whose Kind is Utc for that column type. Local or Unspecified
                    // values are rejected when written. This applies to every UTC date column in
                    // this model.
                    b.Property<DateTime>("DateCreatedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("DateExpiresUtc")
                        .HasColumnType("timestamp with time zone");

                    // Description is NOT NULL and limited to 100 characters; an empty string
                    // satisfies the constraint where NULL does not.
                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("Hash")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    // The index on ApplicationId backs the foreign key, so loading all keys of one
                    // application, or the cascade when that application is deleted, does not scan
                    // the whole table.
                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "ApplicationId" });
                    b.ToTable("ApplicationKeys");
                });

            // BioIdentificationDocument's Id is not marked as generated, so the application must
            // assign it before insert. A row left at Guid.Empty would be stored with that value,
            // and a second such row would then collide on the primary key.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioIdentificationDocument", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("DateEnrolledUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("EnrollmentId")
                        .HasColumnType("uuid");

                    // MatchedSubjectFace is a non-nullable boolean, so every stored document
                    // carries an explicit true or false.
                    b.Property<bool>("MatchedSubjectFace")
                        .HasColumnType("boolean");

                    b.Property<Guid>("SubjectId")
                        .HasColumnType("uuid");

                    // The two indexes back the document's required links. EnrollmentId points to a
                    // BioSession and cascades on delete. SubjectId points to a BioSubject with
                    // Restrict, so a subject cannot be deleted while documents still reference it.
                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "EnrollmentId" });
                    b.HasIndex(new string[] { "SubjectId" });
                    b.ToTable("BioIdentificationDocuments");
                });

            // BioSession is the root of a second table-per-hierarchy family in BioSessions. Its
            // subtypes (authentication, enrollment, document capture, document face matching and
            // liveness) are declared after the main entity list. Ids are not generated, so each
            // session needs its Guid assigned before insert.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioSession", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    // AbortReasonCode is NOT NULL and stored as character(8), so every session
                    // row, aborted or not, must carry a value. Shorter codes are padded with
                    // spaces to eight characters when stored.
                    b.Property<string>("AbortReasonCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("character(8)")
                        .IsFixedLength();

                    // The four session dates are all non-nullable. Every row therefore carries a
                    // value for each one, even a session that has not yet reached that stage.
                    b.Property<DateTime>("DateCompletedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("DateCreatedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("DateEndedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("DateStartedUtc")
                        .HasColumnType("timestamp with time zone");

                    // This provider code is optional and variable-width, unlike the fixed-width
                    // failure codes. A NULL value here is distinct from an empty string.
                    b.Property<string>("IdentificationDocumentProviderCode")
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    // InteractionMethodCode is required on every session row, whatever its
                    // subtype, and its length is capped at eight characters.
                    b.Property<string>("InteractionMethodCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    // The nullable boolean gives three states: NULL, false and true. Code reading
                    // it has to handle NULL separately from false.
                    b.Property<bool?>("MatchFaceToDocument")
                        .HasColumnType("boolean");

                    // The platform preference is a required, fixed three-character code. A
                    // one-character value would come back padded with two spaces.
                    b.Property<string>("PlatformPreferenceCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("character(3)")
                        .IsFixedLength();

                    b.Property<int>("ResultBlobVersion")
                        .HasColumnType("integer");

                    // SubjectIdentifier is optional free text of up to 200 characters. It is the
                    // second column of the non-unique composite index on BioSessions.
                    b.Property<string>("SubjectIdentifier")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<Guid>("SubscriptionId")
                        .HasColumnType("uuid");

                    b.Property<bool>("Success")
                        .HasColumnType("boolean");

                    // TrustedOrigin is nullable and limited to 200 characters. Longer values are
                    // rejected by PostgreSQL rather than truncated.
                    b.Property<string>("TrustedOrigin")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    // TypeCode doubles as the hierarchy's discriminator. The subtype values
                    // BIO_AUTH, BIO_ENRL, BIO_IDCP, BIO_IDFM and BIO_LVNS are each exactly eight
                    // characters, which fills this column. Changing a value means rewriting
                    // existing rows, or they no longer map to their type.
                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    b.HasKey(new string[] { "Id" });
                    // Because SubscriptionId leads this composite index, it serves lookups by
                    // subscription alone as well as by subscription plus subject identifier. It is
                    // not unique, so one subject may have many sessions in a subscription.
                    b.HasIndex(new string[] { "SubscriptionId", "SubjectIdentifier" });
                    b.ToTable("BioSessions");
                    // HasDiscriminator with a named property reuses the mapped TypeCode column as
                    // the discriminator, instead of the shadow Discriminator column that Agent
                    // uses.
                    b.HasDiscriminator<string>("TypeCode").HasValue("BioSession");
                    b.UseTphMappingStrategy();
                });

            // Each BioSessionConnection belongs to one BioSession, and the relationship cascades,
            // so deleting a session removes its connections. Ids are assigned by the application.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioSessionConnection", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<bool>("Initialized")
                        .HasColumnType("boolean");

                    // IpAddress is optional and capped at 50 characters.
                    b.Property<string>("IpAddress")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    // LastHeartbeatUtc is a required UTC timestamp. Its value is written by code
                    // outside this file.
                    b.Property<DateTime>("LastHeartbeatUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("PlatformCode")
                        .HasMaxLength(4)
                        .HasColumnType("character varying(4)");

                    b.Property<Guid>("SessionId")
                        .HasColumnType("uuid");

                    // The connection's TypeCode is a plain three-character column here, not a
                    // discriminator; BioSessionConnection has no subtypes in this model.
                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "SessionId" });
                    b.ToTable("BioSessionConnections");
                });

            // Data blobs hang off a BioSession with a cascading relationship, so they disappear
            // along with their session. Each row records a content type, a type code and an
            // integer version.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioSessionDataBlob", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    // ContentType is required and allows up to 255 characters.
                    b.Property<string>("ContentType")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("character varying(255)");

                    b.Property<DateTime>("DateCreatedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("SessionId")
                        .HasColumnType("uuid");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "SessionId" });
                    b.ToTable("BioSessionDataBlobs");
                });

            // BioSubject is keyed per subscription by Identifier and carries optional pointers to
            // its current face image and current identification document. Both pointers use
            // Restrict, so a face image or document cannot be deleted while some subject still has
            // it as current.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioSubject", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("CurrentFaceId")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("CurrentIdentificationDocumentId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("DateCreatedUtc")
                        .HasColumnType("timestamp with time zone");

                    // A non-NULL DateDeletedUtc marks the subject as deleted without removing the
                    // row. The filtered unique index below treats such rows differently from live
                    // ones.
                    b.Property<DateTime?>("DateDeletedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Identifier")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<Guid>("SubscriptionId")
                        .HasColumnType("uuid");

                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "CurrentFaceId" });
                    b.HasIndex(new string[] { "CurrentIdentificationDocumentId" });
                    // Uniqueness applies only to rows whose DateDeletedUtc is NULL. For example,
                    // subscription S can hold one live subject with identifier 42 and any number
                    // of deleted rows with identifier 42. Adding a second live row with that pair
                    // fails with a unique violation.
                    b.HasIndex(new string[] { "SubscriptionId", "Identifier" })
                        .IsUnique()
                        .HasFilter("\"DateDeletedUtc\" IS NULL");
                    b.ToTable("BioSubjects");
                });

            // BioSubjectFaceImage rows cascade from their subject. The optional link to the
            // session they came from uses Restrict, so that session cannot be deleted while images
            // still reference it.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioSubjectFaceImage", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("BlobContentType")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("character varying(255)");

                    // BlobVersion is a required integer stored alongside the blob's content type.
                    b.Property<int>("BlobVersion")
                        .HasColumnType("integer");

                    b.Property<DateTime>("DateCreatedUtc")
                        .HasColumnType("timestamp with time zone");

                    // OriginSessionId is nullable, so a face image can exist without a recorded
                    // origin session.
                    b.Property<Guid?>("OriginSessionId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("SubjectId")
                        .HasColumnType("uuid");

                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "OriginSessionId" });
                    b.HasIndex(new string[] { "SubjectId" });
                    b.ToTable("BioSubjectFaceImages");
                });

            // Certificate stores identity fields, two thumbprints and a validity window. SHA-256
            // thumbprint values are unique across the table, while the SHA-1 thumbprint has no
            // index.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Certificate", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("Email")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("Issuer")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    // The distinguished-name columns allow up to 1024 characters, while the
                    // display forms Issuer and Subject stop at 200.
                    b.Property<string>("IssuerDN")
                        .IsRequired()
                        .HasMaxLength(1024)
                        .HasColumnType("character varying(1024)");

                    b.Property<string>("Organization")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("OrganizationIdentifier")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("Subject")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("SubjectDN")
                        .IsRequired()
                        .HasMaxLength(1024)
                        .HasColumnType("character varying(1024)");

                    b.Property<string>("SubjectIdentifier")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("ThumbprintSha1")
                        .IsRequired()
                        .HasMaxLength(40)
                        .HasColumnType("character varying(40)");

                    b.Property<string>("ThumbprintSha256")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    // ValidityStartUtc and ValidityEndUtc are required UTC timestamps for each
                    // certificate.
                    b.Property<DateTime>("ValidityEndUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("ValidityStartUtc")
                        .HasColumnType("timestamp with time zone");

                    b.HasKey(new string[] { "Id" });
                    // Because of this unique index, storing a second certificate with the same
                    // ThumbprintSha256 fails at the database. Callers need to look up an existing
                    // row before inserting.
                    b.HasIndex(new string[] { "ThumbprintSha256" })
                        .IsUnique();
                    b.ToTable("Certificates");
                });

            // DataMigrationLog is keyed by its string MigrationId, which the application supplies;
            // nothing is generated. Recording the same id twice violates the primary key. The rows
            // live in DataMigrationsHistory.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.DataMigrationLog", b =>
                {
                    b.Property<string>("MigrationId")
                        .HasMaxLength(150)
                        .HasColumnType("character varying(150)");

                    b.Property<string>("ProductVersion")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)");

                    b.HasKey(new string[] { "MigrationId" });
                    b.ToTable("DataMigrationsHistory");
                });

            // Document holds file details for one subscription, an optional pointer to its last
            // signature, and JSON option blobs stored as unbounded text. Deleting the subscription
            // cascades to its documents.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Document", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<DateTime?>("AvailableUntilUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("CmsSignatureOptionsJson")
                        .HasColumnType("text");

                    b.Property<string>("ContentType")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<DateTime>("DateCreatedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("FileName")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    // Because LastSignatureId is a concurrency token, EF Core adds its original
                    // value to the WHERE clause of every UPDATE and DELETE on a Document. If
                    // another writer has changed it in the meantime, no row matches, and
                    // SaveChanges throws DbUpdateConcurrencyException instead of overwriting.
                    b.Property<Guid?>("LastSignatureId")
                        .IsConcurrencyToken()
                        .HasColumnType("uuid");

                    // The file lengths are bigint. An int column would stop at 2,147,483,647
                    // bytes, roughly 2 GiB, while bigint holds far larger sizes.
                    b.Property<long>("Length")
                        .HasColumnType("bigint");

                    // MarkedFileDigest is optional, and its unique index allows many NULL rows,
                    // because PostgreSQL treats NULLs as distinct in unique indexes. Two documents
                    // with the same non-NULL digest cannot both be stored.
                    b.Property<string>("MarkedFileDigest")
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    b.Property<long?>("MarkedFileLength")
                        .HasColumnType("bigint");

                    b.Property<string>("PdfSignatureOptionsJson")
                        .HasColumnType("text");

                    b.Property<string>("PdfSignatureVisualRepImageThumbprint")
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    // SignatureTypeCode is a required single character.
                    b.Property<string>("SignatureTypeCode")
                        .IsRequired()
                        .HasMaxLength(1)
                        .HasColumnType("character varying(1)");

                    b.Property<long>("SignedFileLength")
                        .HasColumnType("bigint");

                    // SignerModelsVersion is a required integer stored with every document.
                    b.Property<int>("SignerModelsVersion")
                        .HasColumnType("integer");

                    b.Property<Guid>("SubscriptionId")
                        .HasColumnType("uuid");

                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "LastSignatureId" });
                    b.HasIndex(new string[] { "MarkedFileDigest" })
                        .IsUnique();
                    b.HasIndex(new string[] { "SubscriptionId" });
                    b.ToTable("Documents");
                });

            // A DocumentKey belongs to a subscription and may point to at most one document. The
            // unique index on DocumentId makes the link one-to-one, while any number of keys can
            // leave DocumentId NULL.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.DocumentKey", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<DateTime>("DateCreatedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("DocumentId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("SubscriptionId")
                        .HasColumnType("uuid");

                    // Value is required and globally unique through the index below, so two keys
                    // can never share the same value, even across subscriptions.
                    b.Property<string>("Value")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)");

                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "DocumentId" })
                        .IsUnique();
                    b.HasIndex(new string[] { "SubscriptionId" });
                    b.HasIndex(new string[] { "Value" })
                        .IsUnique();
                    b.ToTable("DocumentKeys");
                });

            // Provisional metadata holds name and value pairs for a DocumentKey and cascades with
            // it. The index on Name is not unique, so the same name may appear more than once,
            // including under one key.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.DocumentKeyProvisionalMetadata", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<Guid>("DocumentKeyId")
                        .HasColumnType("uuid");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<string>("Value")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "DocumentKeyId" });
                    b.HasIndex(new string[] { "Name" });
                    b.ToTable("DocumentKeyProvisionalMetadata");
                });

            // DocumentMetadata follows the same name and value layout as the provisional table,
            // but hangs off Document and cascades when the document is deleted. Names are indexed
            // for lookup, not made unique.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.DocumentMetadata", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<Guid>("DocumentId")
                        .HasColumnType("uuid");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<string>("Value")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "DocumentId" });
                    b.HasIndex(new string[] { "Name" });
                    b.ToTable("DocumentMetadata");
                });

            // EventNotification uses an integer identity key rather than a Guid. The database
            // assigns ids in increasing order up to int's maximum of 2,147,483,647.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.EventNotification", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    // The Id property is referenced again so that the identity setting attaches to
                    // it; the earlier ValueGeneratedOnAdd alone does not choose the identity
                    // strategy.
                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<DateTime>("DateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Name")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.HasKey(new string[] { "Id" });
                    b.ToTable("EventNotifications");
                });

            // FaceTecAttempt rows belong to a FaceTecSession and cascade with it. Each row records
            // an outcome, a timestamp and two optional 32-byte hashes.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecAttempt", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("DateUtc")
                        .HasColumnType("timestamp with time zone");

                    // The hash is bytea with a maximum length of 32 bytes. The filtered unique
                    // index below keeps any non-NULL hash from being stored twice.
                    b.Property<byte[]>("FaceScanHash")
                        .HasMaxLength(32)
                        .HasColumnType("bytea")
                        .IsFixedLength();

                    b.Property<bool>("HasLegacyRawResponseBlob")
                        .HasColumnType("boolean");

                    b.Property<byte[]>("IdScanHash")
                        .HasMaxLength(32)
                        .HasColumnType("bytea")
                        .IsFixedLength();

                    b.Property<int>("JsonStorageBlobVersion")
                        .HasColumnType("integer");

                    b.Property<Guid>("SessionId")
                        .HasColumnType("uuid");

                    b.Property<bool>("Success")
                        .HasColumnType("boolean");

                    b.HasKey(new string[] { "Id" });
                    // The filter leaves NULL hashes outside the index, so any number of attempts
                    // can omit a hash, while a repeated non-NULL hash fails on insert.
                    b.HasIndex(new string[] { "FaceScanHash" })
                        .IsUnique()
                        .HasFilter("\"FaceScanHash\" IS NOT NULL");
                    b.HasIndex(new string[] { "IdScanHash" })
                        .IsUnique()
                        .HasFilter("\"IdScanHash\" IS NOT NULL");
                    b.HasIndex(new string[] { "SessionId" });
                    b.ToTable("FaceTecAttempts");
                });

            // FaceTecEncryptionKey stores a required public key of up to 300 bytes and a unique
            // thumbprint. Face maps and FaceTec sessions refer to it through optional links.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecEncryptionKey", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<byte[]>("PublicKey")
                        .IsRequired()
                        .HasMaxLength(300)
                        .HasColumnType("bytea");

                    b.Property<string>("Thumbprint")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "Thumbprint" })
                        .IsUnique();
                    b.ToTable("FaceTecEncryptionKeys");
                });

            // A FaceTecFaceMap belongs to one FaceTecSubject and cascades with it. Its
            // EncryptionKeyId is optional with no delete behavior set, so EF Core's default for
            // optional relationships applies.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecFaceMap", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("DateCreatedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("EncryptionKeyId")
                        .HasColumnType("uuid");

                    b.Property<bool>("HasBlob")
                        .HasColumnType("boolean");

                    b.Property<Guid>("SubjectId")
                        .HasColumnType("uuid");

                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "EncryptionKeyId" });
                    b.HasIndex(new string[] { "SubjectId" });
                    b.ToTable("FaceTecFaceMaps");
                });

            // FaceTecSession references its BioSession, an optional authentication subject, an
            // optional encryption key and an optional transaction. The BioSession link uses
            // Restrict, so a BioSession that still has FaceTec sessions cannot be deleted until
            // those are removed.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecSession", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("AppId")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<Guid?>("AuthenticationSubjectId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("BioSessionId")
                        .HasColumnType("uuid");

                    b.Property<string>("ClientIpAddress")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<string>("CoreServerSdkVersion")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("CustomServerSdkVersion")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<DateTime>("DateStartedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("DateSucceededUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("DeviceSdkVersion")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<Guid?>("EncryptionKeyId")
                        .HasColumnType("uuid");

                    b.Property<string>("InstallationId")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    // ParentId is a nullable Guid with no relationship configured in this model,
                    // so the database does not enforce it.
                    b.Property<Guid?>("ParentId")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("TransactionId")
                        .HasColumnType("uuid");

                    // TypeCode here is a required code of at most eight characters and is not a
                    // discriminator, since FaceTecSession declares no subtypes.
                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "AuthenticationSubjectId" });
                    b.HasIndex(new string[] { "BioSessionId" });
                    b.HasIndex(new string[] { "EncryptionKeyId" });
                    b.HasIndex(new string[] { "TransactionId" });
                    b.ToTable("FaceTecSessions");
                });

            // FaceTecSubject is one-to-one with a BioSubject through a unique BioSubjectId and
            // cascades with it. It is also one-to-one with the enrollment FaceTecSession through a
            // unique EnrollmentId that uses Restrict.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecSubject", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<Guid>("BioSubjectId")
                        .HasColumnType("uuid");

                    // CurrentFaceMapId is optional and uses Restrict. A face map that is current
                    // for some subject cannot be deleted until the pointer is cleared or moved.
                    b.Property<Guid?>("CurrentFaceMapId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("DateUpdatedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("EnrollmentId")
                        .HasColumnType("uuid");

                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "BioSubjectId" })
                        .IsUnique();
                    b.HasIndex(new string[] { "CurrentFaceMapId" });
                    b.HasIndex(new string[] { "EnrollmentId" })
                        .IsUnique();
                    b.ToTable("FaceTecSubjects");
                });

            // FileValidationEvent rows go to the FileValidationLog table and cascade with their
            // subscription. Response and Exception text is limited to 500 characters.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FileValidationEvent", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<DateTime>("DateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("DurationMs")
                        .HasColumnType("integer");

                    b.Property<string>("Exception")
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<string>("Response")
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<int>("ResponseStatusCode")
                        .HasColumnType("integer");

                    b.Property<Guid>("SubscriptionId")
                        .HasColumnType("uuid");

                    b.Property<bool>("Success")
                        .HasColumnType("boolean");

                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "SubscriptionId" });
                    b.ToTable("FileValidationLog");
                });

            // FortFaceSession rows hang off a BioSession and cascade with it. ProviderSessionId is
            // required, while the protected token of up to 1024 characters may be NULL.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FortFaceSession", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("ActionCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.Property<Guid>("BioSessionId")
                        .HasColumnType("uuid");

                    b.Property<string>("ContextCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.Property<DateTime>("DateCompletedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("DateStartedUtc")
                        .HasColumnType("timestamp with time zone");

                    // FaceOcclusionDetected is a nullable boolean, so NULL is kept distinct from
                    // false.
                    b.Property<bool?>("FaceOcclusionDetected")
                        .HasColumnType("boolean");

                    b.Property<bool>("Forbidden")
                        .HasColumnType("boolean");

                    b.Property<int>("JsonStorageBlobVersion")
                        .HasColumnType("integer");

                    b.Property<string>("ProtectedSessionToken")
                        .HasMaxLength(1024)
                        .HasColumnType("character varying(1024)");

                    b.Property<string>("ProviderSessionId")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<bool>("Success")
                        .HasColumnType("boolean");

                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "BioSessionId" });
                    b.ToTable("FortFaceSessions");
                });

            // Invoice has only an Id. Its transactions reference it with a cascading relationship,
            // so deleting an invoice deletes every transaction that points to it.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Invoice", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.HasKey(new string[] { "Id" });
                    b.ToTable("Invoices");
                });

            // RemoteSignatureState is a third table-per-hierarchy root; AuthenticationState and
            // DocumentSignatureState share its table. The discriminator holds type names up to 34
            // characters, and the longest value set here, DocumentSignatureState, has 22.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.RemoteSignatureState", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("CertificateId")
                        .HasColumnType("uuid");

                    b.Property<bool>("CertificateIsPredetermined")
                        .HasColumnType("boolean");

                    b.Property<string>("DigestAlgorithmName")
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<string>("Discriminator")
                        .IsRequired()
                        .HasMaxLength(34)
                        .HasColumnType("character varying(34)");

                    b.Property<DateTime>("KeepUntilUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("SerializedData")
                        .HasColumnType("text");

                    // Signature and ToSignHash are optional byte arrays capped at 512 and 64
                    // bytes.
                    b.Property<byte[]>("Signature")
                        .HasMaxLength(512)
                        .HasColumnType("bytea");

                    b.Property<Guid>("SubscriptionId")
                        .HasColumnType("uuid");

                    b.Property<byte[]>("ToSignHash")
                        .HasMaxLength(64)
                        .HasColumnType("bytea");

                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "CertificateId" });
                    b.HasIndex(new string[] { "SubscriptionId" });
                    b.ToTable("RemoteSignatureStates");
                    b.HasDiscriminator().HasValue("RemoteSignatureState");
                    b.UseTphMappingStrategy();
                });

            // A SecurityContext may belong to a subscription and may name a timestamp tier; both
            // links are optional with default delete behavior. A non-NULL DateDeletedUtc marks a
            // context as deleted without removing the row.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.SecurityContext", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<int>("AdditionalStandardArbitrators")
                        .HasColumnType("integer");

                    b.Property<DateTime>("DateCreatedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime?>("DateDeletedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<bool>("IgnoreRevocationStatusUnknown")
                        .HasColumnType("boolean");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<Guid?>("SubscriptionId")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("TimestampTierId")
                        .HasColumnType("uuid");

                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "SubscriptionId" });
                    b.HasIndex(new string[] { "TimestampTierId" });
                    b.ToTable("SecurityContexts");
                });

            // Each SecurityContextItem ties a certificate to a security context, and both
            // relationships cascade. Deleting either the certificate or the context removes the
            // item.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.SecurityContextItem", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<Guid>("CertificateId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("SecurityContextId")
                        .HasColumnType("uuid");

                    b.Property<string>("TslUrl")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(1)
                        .HasColumnType("character varying(1)");

                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "CertificateId" });
                    b.HasIndex(new string[] { "SecurityContextId" });
                    b.ToTable("SecurityContextItems");
                });

            // Signature rows belong to a Document through a cascading relationship and may also
            // reference a certificate and a SignatureSession. FileDigest is unique when present.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Signature", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<Guid?>("CertificateId")
                        .HasColumnType("uuid");

                    b.Property<DateTime?>("DateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("DocumentId")
                        .HasColumnType("uuid");

                    b.Property<string>("FileDigest")
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    b.Property<long>("FileLength")
                        .HasColumnType("bigint");

                    b.Property<Guid?>("SessionId")
                        .HasColumnType("uuid");

                    b.Property<string>("StatusCode")
                        .IsRequired()
                        .HasMaxLength(1)
                        .HasColumnType("character varying(1)");

                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "CertificateId" });
                    b.HasIndex(new string[] { "DocumentId" });
                    // The unique index rejects a second signature carrying the same non-NULL
                    // FileDigest, while rows without a digest are not constrained by it.
                    b.HasIndex(new string[] { "FileDigest" })
                        .IsUnique();
                    b.HasIndex(new string[] { "SessionId" });
                    b.ToTable("Signatures");
                });

            // SignaturePendency uses an integer identity key. Each row holds a required signature
            // value of up to 512 bytes and serialized state of up to 4096 characters.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.SignaturePendency", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<DateTime>("DateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("SignatureId")
                        .HasColumnType("uuid");

                    b.Property<byte[]>("SignatureValue")
                        .IsRequired()
                        .HasMaxLength(512)
                        .HasColumnType("bytea");

                    b.Property<string>("State")
                        .IsRequired()
                        .HasMaxLength(4096)
                        .HasColumnType("character varying(4096)");

                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "SignatureId" });
                    b.ToTable("SignaturePendencies");
                });

            // SignatureSession collects per-session options as JSON text, together with protected
            // return and callback values of up to 2048 characters. It cascades from both its
            // subscription and its required security context.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.SignatureSession", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("AccessLinkFormat")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<Guid?>("CertificateId")
                        .HasColumnType("uuid");

                    b.Property<string>("CertificateRequirementsJson")
                        .HasColumnType("text");

                    b.Property<string>("CmsSignatureOptionsJson")
                        .HasColumnType("text");

                    b.Property<DateTime?>("DateCompletedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("DateCreatedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("DateExpiresUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<bool>("DisableDownloads")
                        .HasColumnType("boolean");

                    b.Property<bool>("DisableUploads")
                        .HasColumnType("boolean");

                    b.Property<string>("DocumentMetadataJson")
                        .HasColumnType("text");

                    b.Property<bool>("EnableBackgroundProcessing")
                        .HasColumnType("boolean");

                    b.Property<string>("PdfSignatureOptionsJson")
                        .HasColumnType("text");

                    b.Property<string>("PdfSignatureVisualRepImageThumbprint")
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    b.Property<string>("ProtectedCallbackArgument")
                        .HasMaxLength(2048)
                        .HasColumnType("character varying(2048)");

                    b.Property<string>("ProtectedReturnUrl")
                        .HasMaxLength(2048)
                        .HasColumnType("character varying(2048)");

                    b.Property<Guid>("SecurityContextId")
                        .HasColumnType("uuid");

                    // StatusCode is nullable and one character long, unlike Signature's
                    // StatusCode, which is required.
                    b.Property<string>("StatusCode")
                        .HasMaxLength(1)
                        .HasColumnType("character varying(1)");

                    b.Property<Guid>("SubscriptionId")
                        .HasColumnType("uuid");

                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "CertificateId" });
                    b.HasIndex(new string[] { "SecurityContextId" });
                    b.HasIndex(new string[] { "SubscriptionId" });
                    b.ToTable("SignatureSessions");
                });

            // SubCA links a certificate to an optional subscription. Deleting the certificate
            // cascades to its SubCA rows.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.SubCA", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<Guid>("CertificateId")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("SubscriptionId")
                        .HasColumnType("uuid");

                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "CertificateId" });
                    b.HasIndex(new string[] { "SubscriptionId" });
                    b.ToTable("SubCAs");
                });

            // Subscription carries branding, PDF layout, match-level thresholds and other
            // settings. Most columns are nullable, so NULL means no value set for the
            // subscription.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Subscription", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("AcceptableFileNamePatternsJson")
                        .HasColumnType("text");

                    b.Property<string>("Alias")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<int>("AssetsVersion")
                        .HasColumnType("integer");

                    // The match-level thresholds are nullable integers, so a NULL threshold is
                    // distinct from a threshold of zero.
                    b.Property<int?>("AuthenticationFaceTecMatch2d2dMinMatchLevel")
                        .HasColumnType("integer");

                    b.Property<int?>("AuthenticationFaceTecMatch3d2dMinMatchLevel")
                        .HasColumnType("integer");

                    b.Property<string>("DarkLogoJson")
                        .HasColumnType("text");

                    b.Property<string>("DateTimeSettingsJson")
                        .HasColumnType("text");

                    b.Property<string>("DefaultDocumentMetadataJson")
                        .HasColumnType("text");

                    b.Property<Guid?>("DefaultSecurityContextId")
                        .HasColumnType("uuid");

                    b.Property<int?>("DocumentFaceMatch2d2dMinMatchLevel")
                        .HasColumnType("integer");

                    b.Property<int?>("DocumentFaceMatch3d2dMinMatchLevel")
                        .HasColumnType("integer");

                    b.Property<string>("DocumentKeyTypeCode")
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    b.Property<int?>("Enrollment2dValidationFaceTecMinMatchLevel")
                        .HasColumnType("integer");

                    b.Property<string>("FileValidationApiSettingsJson")
                        .HasColumnType("text");

                    b.Property<bool?>("IgnoreRevocationStatusUnknownByDefault")
                        .HasColumnType("boolean");

                    b.Property<bool>("IsDeleted")
                        .HasColumnType("boolean");

                    b.Property<bool>("IsFaceTecEnabled")
                        .HasColumnType("boolean");

                    b.Property<string>("LightLogoJson")
                        .HasColumnType("text");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<string>("NormalizedName")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<Guid?>("ParentSubscriptionId")
                        .HasColumnType("uuid");

                    // The PDF layout numbers are nullable double precision values, stored as
                    // entered with no range constraint in the schema.
                    b.Property<double?>("PdfLeftMargin")
                        .HasColumnType("double precision");

                    b.Property<string>("PdfMarkingPolicyCode")
                        .HasMaxLength(1)
                        .HasColumnType("character varying(1)");

                    b.Property<double?>("PdfQRCodeMargin")
                        .HasColumnType("double precision");

                    b.Property<double?>("PdfQRCodeSize")
                        .HasColumnType("double precision");

                    b.Property<double?>("PdfTopMargin")
                        .HasColumnType("double precision");

                    b.Property<string>("PdfWatermarkBackgroundColor")
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    b.Property<double?>("PdfWatermarkBackgroundOpacity")
                        .HasColumnType("double precision");

                    b.Property<double?>("PdfWhiteOverlayOpacity")
                        .HasColumnType("double precision");

                    // This is the property behind the column that Up adds. It is nullable and at
                    // most eight characters, matching the AddColumn call exactly.
                    b.Property<string>("PreferredFaceCaptureProviderCode")
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    b.Property<string>("Theme")
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.Property<string>("WebhookSettingsJson")
                        .HasColumnType("text");

                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "DefaultSecurityContextId" });
                    // The unique index on ParentSubscriptionId lets each parent id appear on at
                    // most one subscription, so a parent has no more than one child row. NULLs are
                    // exempt, because PostgreSQL treats them as distinct.
                    b.HasIndex(new string[] { "ParentSubscriptionId" })
                        .IsUnique();
                    b.ToTable("Subscriptions");
                });

            // SubscriptionAccess joins an agent to a subscription with integer RoleFlags and an
            // identity key. Deleting the agent cascades, while deleting a subscription that still
            // has access rows is blocked by Restrict.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.SubscriptionAccess", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<Guid>("AgentId")
                        .HasColumnType("uuid");

                    b.Property<int>("RoleFlags")
                        .HasColumnType("integer");

                    b.Property<Guid>("SubscriptionId")
                        .HasColumnType("uuid");

                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "SubscriptionId" });
                    // The unique pair keeps each agent to one access row per subscription, so
                    // granting access again must update the existing row rather than insert
                    // another.
                    b.HasIndex(new string[] { "AgentId", "SubscriptionId" })
                        .IsUnique();
                    b.ToTable("SubscriptionAccess");
                });

            // TimestampProvider has a required name of at most 50 characters and an optional
            // display name. Its Id is assigned by the application.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.TimestampProvider", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("DisplayName")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.HasKey(new string[] { "Id" });
                    b.ToTable("TimestampProviders");
                });

            // TimestampProviderCall is keyed by RequestId together with Index, so one request can
            // record several provider calls numbered 0, 1, 2 and so on. A repeated pair violates
            // the key.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.TimestampProviderCall", b =>
                {
                    b.Property<Guid>("RequestId")
                        .HasColumnType("uuid");

                    // The byte Index is stored as smallint because PostgreSQL has no one-byte
                    // integer type. The byte range 0 to 255 fits easily within smallint's range.
                    b.Property<byte>("Index")
                        .HasColumnType("smallint");

                    b.Property<DateTime>("DateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("DurationMS")
                        .HasColumnType("integer");

                    b.Property<string>("Exception")
                        .HasMaxLength(1024)
                        .HasColumnType("character varying(1024)");

                    b.Property<int?>("HttpStatusCode")
                        .HasColumnType("integer");

                    b.Property<Guid>("ProviderId")
                        .HasColumnType("uuid");

                    b.Property<bool>("RawResponseStored")
                        .HasColumnType("boolean");

                    b.Property<bool>("Success")
                        .HasColumnType("boolean");

                    b.Property<int?>("TspFailure")
                        .HasColumnType("integer");

                    b.Property<int?>("TspStatusCode")
                        .HasColumnType("integer");

                    b.Property<string>("TspStatusString")
                        .HasMaxLength(1024)
                        .HasColumnType("character varying(1024)");

                    b.HasKey(new string[] { "RequestId", "Index" });
                    // The index on ProviderId and DateUtc serves queries for one provider's calls
                    // ordered or filtered by date.
                    b.HasIndex(new string[] { "ProviderId", "DateUtc" });
                    b.ToTable("TimestampProviderCalls");
                });

            // TimestampRequest records a required digest of up to 64 bytes for a tier and an
            // optional subscription. It cascades with its tier, while the subscription link has no
            // delete rule set.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.TimestampRequest", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    // BlobDateTag is a nullable bigint.
                    b.Property<long?>("BlobDateTag")
                        .HasColumnType("bigint");

                    b.Property<DateTime>("DateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<byte[]>("DigestValue")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("bytea");

                    b.Property<int>("DurationMS")
                        .HasColumnType("integer");

                    b.Property<Guid?>("SubscriptionId")
                        .HasColumnType("uuid");

                    b.Property<bool>("Success")
                        .HasColumnType("boolean");

                    // TierId is required, and deleting the tier cascades to its requests and,
                    // through them, to their provider calls.
                    b.Property<Guid>("TierId")
                        .HasColumnType("uuid");

                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "SubscriptionId", "DateUtc" });
                    b.HasIndex(new string[] { "TierId", "DateUtc" });
                    b.ToTable("TimestampRequests");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.TimestampTier", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("DisplayName")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.HasKey(new string[] { "Id" });
                    b.ToTable("TimestampTiers");
                });

            // Transaction rows reference an invoice and a subscription with cascading
            // relationships, and an optional agent.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Transaction", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("AgentId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("DateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Details")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<Guid>("InvoiceId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("SubscriptionId")
                        .HasColumnType("uuid");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    b.Property<string>("TypeDiscriminator")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    // Each composite index ends with DateUtc, so a B-tree lookup can match the
                    // leading columns exactly and then range or order by date. For example, the
                    // index on SubscriptionId, TypeCode and DateUtc serves one subscription's
                    // transactions of a single type within a date window.
                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "AgentId" });
                    b.HasIndex(new string[] { "DateUtc" });
                    b.HasIndex(new string[] { "InvoiceId", "DateUtc" });
                    b.HasIndex(new string[] { "SubscriptionId", "DateUtc" });
                    b.HasIndex(new string[] { "TypeCode", "DateUtc" });
                    b.HasIndex(new string[] { "InvoiceId", "TypeCode", "DateUtc" });
                    b.HasIndex(new string[] { "SubscriptionId", "AgentId", "DateUtc" });
                    b.HasIndex(new string[] { "SubscriptionId", "TypeCode", "DateUtc" });
                    b.HasIndex(new string[] { "SubscriptionId", "AgentId", "TypeCode", "DateUtc" });
                    b.ToTable("Transactions");
                });

            // UsedNonce stores values of up to 32 characters with a KeepUntilUtc time and a unique
            // index on Value. Inserting a value that is already present fails with a unique
            // violation.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.UsedNonce", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<DateTime>("KeepUntilUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Value")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)");

                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "Value" })
                        .IsUnique();
                    b.ToTable("UsedNonces");
                });

            // WebhookNotification tracks delivery attempts for one entity in a subscription and
            // cascades with the subscription. Attempts, last status code and last response time
            // are all non-nullable integers.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.WebhookNotification", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<int>("Attempts")
                        .HasColumnType("integer");

                    b.Property<DateTime>("DateEmittedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("DateLastAttemptUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("EntityId")
                        .HasColumnType("uuid");

                    b.Property<string>("EntityTypeCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    // LastErrorResponseBlobId is a non-nullable Guid, so even a notification with
                    // no error response stores a value here, Guid.Empty if none is set.
                    b.Property<Guid>("LastErrorResponseBlobId")
                        .HasColumnType("uuid");

                    b.Property<int>("LastResponseStatusCode")
                        .HasColumnType("integer");

                    b.Property<int>("LastResponseTimeMilliseconds")
                        .HasColumnType("integer");

                    b.Property<bool>("Notified")
                        .HasColumnType("boolean");

                    b.Property<Guid>("SubscriptionId")
                        .HasColumnType("uuid");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "SubscriptionId" });
                    b.ToTable("WebhookNotifications");
                });

            // The entity type is named by its full closed generic type name, which is how EF Core
            // identifies this shared Event type. Its rows go to the Events table under an integer
            // identity key.
            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Event<Melsano.TelreTo.Site.Entities.Subscription, Melsano.TelreTo.Site.Entities.Agent, Melsano.TelreTo.Site.Entities.SubscriptionAccess, Melsano.TelreTo.Api.EventTypes, Melsano.TelreTo.Api.EntityTypes, Melsano.TelreTo.Api.Roles, Melsano.TelreTo.Api.RootRoles>", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<Guid?>("AgentId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("DateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Details")
                        .HasMaxLength(1024)
                        .HasColumnType("character varying(1024)");

                    b.Property<Guid>("EntityId")
                        .HasColumnType("uuid");

                    b.Property<string>("EntityTypeCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.Property<Guid?>("SubscriptionId")
                        .HasColumnType("uuid");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "AgentId" });
                    b.HasIndex(new string[] { "SubscriptionId" });
                    // The pair of EntityTypeCode and EntityId indexes events by the entity they
                    // concern, so one entity's history can be read without scanning the table.
                    b.HasIndex(new string[] { "EntityTypeCode", "EntityId" });
                    b.ToTable("Events");
                });

            // Invite is keyed by the full closed generic name as well. Its ClaimCode is required
            // and unique, so no two invites can share a claim code.
            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Invite<Melsano.TelreTo.Site.Entities.Subscription, Melsano.TelreTo.Site.Entities.Agent, Melsano.TelreTo.Site.Entities.SubscriptionAccess, Melsano.TelreTo.Api.Authorization.AuthorizationData, Melsano.TelreTo.Api.Authorization.RootAuthorizationData, Melsano.TelreTo.Api.EntityTypes, Melsano.TelreTo.Api.Roles, Melsano.TelreTo.Api.RootRoles>", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("AccessJson")
                        .HasColumnType("text");

                    b.Property<Guid>("AgentId")
                        .HasColumnType("uuid");

                    b.Property<string>("ClaimCode")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<string>("EmailAddress")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<Guid?>("SubscriptionId")
                        .HasColumnType("uuid");

                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "AgentId" });
                    b.HasIndex(new string[] { "ClaimCode" })
                        .IsUnique();
                    b.HasIndex(new string[] { "SubscriptionId" });
                    b.ToTable("Invites");
                });

            // Server rows record health and heartbeat data; Id is assigned by the application. The
            // index on LastHeartbeatUtc supports queries by heartbeat time.
            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Server", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    // FailedHealthCheck is NOT NULL and character(100), so even a short or empty
                    // value is stored padded with spaces to 100 characters.
                    b.Property<string>("FailedHealthCheck")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("character(100)")
                        .IsFixedLength();

                    b.Property<bool>("IsHealthy")
                        .HasColumnType("boolean");

                    b.Property<DateTime>("LastHeartbeatUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<DateTime>("StartDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.HasKey(new string[] { "Id" });
                    b.HasIndex(new string[] { "LastHeartbeatUtc" });
                    b.ToTable("Servers");
                });

            // VerifiedChallenge uses an integer identity key and a required digest of at most 32
            // characters, which has no index in this model.
            modelBuilder.Entity("Melsano.Spa.Engine.Entities.VerifiedChallenge", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<DateTime>("DateVerifiedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("NonceDigest")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)");

                    b.HasKey(new string[] { "Id" });
                    b.ToTable("VerifiedChallenges");
                });

            // This entity is the key ring storage used by ASP.NET Core Data Protection with EF
            // Core. Each key is an XML text row under an integer identity key.
            modelBuilder.Entity("Microsoft.AspNetCore.DataProtection.EntityFrameworkCore.DataProtectionKey", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<string>("FriendlyName")
                        .HasColumnType("text");

                    b.Property<string>("Xml")
                        .HasColumnType("text");

                    b.HasKey(new string[] { "Id" });
                    b.ToTable("DataProtectionKeys");
                });

            // Application is a subtype of Agent stored in the Agents table with discriminator
            // Application. Its extra columns are nullable in that table because User and plain
            // Agent rows leave them empty.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Application", b =>
                {
                    b.HasBaseType("Melsano.TelreTo.Site.Entities.Agent");

                    b.Property<string>("GrantAppId")
                        .HasMaxLength(36)
                        .HasColumnType("character varying(36)");

                    b.Property<bool>("IsDeleted")
                        .HasColumnType("boolean");

                    b.Property<Guid?>("SubscriptionId")
                        .HasColumnType("uuid");

                    // The filter covers only rows with a non-NULL GrantAppId that are not deleted,
                    // so a deleted application's GrantAppId can be reused by a live one.
                    // PostgreSQL reads the literal '0' as boolean false.
                    b.HasIndex(new string[] { "GrantAppId" })
                        .IsUnique()
                        .HasFilter("\"GrantAppId\" IS NOT NULL AND \"IsDeleted\" = '0'");
                    // Within one subscription, live applications must have distinct normalized
                    // names. Rows with no subscription, no normalized name, or IsDeleted set fall
                    // outside the check.
                    b.HasIndex(new string[] { "SubscriptionId", "NormalizedName" })
                        .IsUnique()
                        .HasFilter("\"SubscriptionId\" IS NOT NULL AND \"NormalizedName\" IS NOT NULL AND \"IsDeleted\" = '0'");
                    b.HasDiscriminator().HasValue("Application");
                });

            // User is the other Agent subtype, with discriminator User. Subject is required for
            // User entities, but its column in Agents is nullable because Application rows have
            // none.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.User", b =>
                {
                    b.HasBaseType("Melsano.TelreTo.Site.Entities.Agent");

                    b.Property<string>("Cpf")
                        .HasMaxLength(11)
                        .HasColumnType("character varying(11)");

                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("NormalizedEmailAddress")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("Subject")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    // Subject is unique, but Application rows store NULL there. PostgreSQL treats
                    // NULLs as distinct in a unique index, so those rows do not collide with each
                    // other.
                    b.HasIndex(new string[] { "Subject" })
                        .IsUnique();
                    b.HasDiscriminator().HasValue("User");
                });

            // BioAuthenticationSession rows live in BioSessions with TypeCode BIO_AUTH. Its
            // properties are renamed onto columns that do not clash with the other subtypes.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioAuthenticationSession", b =>
                {
                    b.HasBaseType("Melsano.TelreTo.Site.Entities.BioSession");

                    b.Property<string>("FaceAuthenticationProviderCode")
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    // FaceLivenessProviderCode is mapped to one column that the authentication,
                    // enrollment and liveness subtypes all share. Marking it
                    // ValueGeneratedOnUpdateSometimes is how EF Core configures a property whose
                    // column is shared with sibling types.
                    b.Property<string>("FaceLivenessProviderCode")
                        .ValueGeneratedOnUpdateSometimes()
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)")
                        .HasColumnName("FaceLivenessProviderCode");

                    // Each subtype's FailureCode property maps to its own column; here it is
                    // AuthenticationFailureCode. The column is fixed at eight characters and
                    // nullable for other session types.
                    b.Property<string>("FailureCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("character(8)")
                        .HasColumnName("AuthenticationFailureCode")
                        .IsFixedLength();

                    // SubjectId is stored in the AuthenticationSubjectId column and is required
                    // for authentication sessions. It is indexed for the Restrict relationship to
                    // BioSubject.
                    b.Property<Guid>("SubjectId")
                        .HasColumnType("uuid")
                        .HasColumnName("AuthenticationSubjectId");

                    b.HasIndex(new string[] { "SubjectId" });
                    b.HasDiscriminator().HasValue("BIO_AUTH");
                });

            // BioEnrollmentSession uses TypeCode BIO_ENRL. Its optional EnrolledSubjectId points
            // to a BioSubject with Restrict, and its FailureCode goes to EnrollmentFailureCode.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioEnrollmentSession", b =>
                {
                    b.HasBaseType("Melsano.TelreTo.Site.Entities.BioSession");

                    b.Property<Guid?>("EnrolledSubjectId")
                        .HasColumnType("uuid");

                    b.Property<string>("FaceLivenessProviderCode")
                        .ValueGeneratedOnUpdateSometimes()
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)")
                        .HasColumnName("FaceLivenessProviderCode");

                    b.Property<string>("FailureCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("character(8)")
                        .HasColumnName("EnrollmentFailureCode")
                        .IsFixedLength();

                    // OverrideIfAlreadyEnrolled is a non-nullable boolean in the model, but its
                    // column in BioSessions stays nullable for rows of the other subtypes.
                    b.Property<bool>("OverrideIfAlreadyEnrolled")
                        .HasColumnType("boolean");

                    b.HasIndex(new string[] { "EnrolledSubjectId" });
                    b.HasDiscriminator().HasValue("BIO_ENRL");
                });

            // The document capture subtype adds no columns of its own; rows differ from a plain
            // session only by TypeCode BIO_IDCP.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioIdentificationDocumentCaptureSession", b =>
                {
                    b.HasBaseType("Melsano.TelreTo.Site.Entities.BioSession");

                    b.HasDiscriminator().HasValue("BIO_IDCP");
                });

            // BioIdentificationDocumentFaceMatchingSession links optionally to a face map, an
            // identification document and a subject face image, all with default delete behavior.
            // It also stores a required minimum match level and a nullable result level.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioIdentificationDocumentFaceMatchingSession", b =>
                {
                    b.HasBaseType("Melsano.TelreTo.Site.Entities.BioSession");

                    b.Property<Guid?>("FaceMapId")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("IdentificationDocumentId")
                        .HasColumnType("uuid");

                    // Unlike the fixed character(8) failure codes of the other subtypes,
                    // IdfmFailureCode is variable-width, so its values come back without padding.
                    b.Property<string>("IdfmFailureCode")
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    b.Property<string>("IdfmProviderCode")
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    b.Property<int>("MinMatchLevel")
                        .HasColumnType("integer");

                    b.Property<int?>("ResultMatchLevel")
                        .HasColumnType("integer");

                    b.Property<Guid?>("SubjectFaceImageId")
                        .HasColumnType("uuid");

                    b.HasIndex(new string[] { "FaceMapId" });
                    b.HasIndex(new string[] { "IdentificationDocumentId" });
                    b.HasIndex(new string[] { "SubjectFaceImageId" });
                    b.HasDiscriminator().HasValue("BIO_IDFM");
                });

            // BioLivenessSession, with TypeCode BIO_LVNS, maps its FailureCode to
            // LivenessFailureCode, the column that Up adds to BioSessions. This is the model side
            // of that schema change.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioLivenessSession", b =>
                {
                    b.HasBaseType("Melsano.TelreTo.Site.Entities.BioSession");

                    b.Property<string>("FaceLivenessProviderCode")
                        .ValueGeneratedOnUpdateSometimes()
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)")
                        .HasColumnName("FaceLivenessProviderCode");

                    b.Property<string>("FailureCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("character(8)")
                        .HasColumnName("LivenessFailureCode")
                        .IsFixedLength();

                    b.HasDiscriminator().HasValue("BIO_LVNS");
                });

            // AuthenticationState adds a required Nonce to the RemoteSignatureStates table. A
            // unique index keeps any nonce from being stored twice, while other subtypes leave the
            // column NULL.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.AuthenticationState", b =>
                {
                    b.HasBaseType("Melsano.TelreTo.Site.Entities.RemoteSignatureState");

                    b.Property<string>("Nonce")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)");

                    b.HasIndex(new string[] { "Nonce" })
                        .IsUnique();
                    b.HasDiscriminator().HasValue("AuthenticationState");
                });

            // DocumentSignatureState adds no columns; only its discriminator value distinguishes
            // it in RemoteSignatureStates.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.DocumentSignatureState", b =>
                {
                    b.HasBaseType("Melsano.TelreTo.Site.Entities.RemoteSignatureState");

                    b.HasDiscriminator().HasValue("DocumentSignatureState");
                });

            // From here the model declares relationships, each as a HasOne with its inverse, the
            // foreign key, and the delete rule PostgreSQL enforces. Cascade deletes dependents
            // with the principal, Restrict blocks the delete while dependents exist, and no rule
            // means EF Core's default for an optional relationship.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.ApplicationKey", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.Application", "Application")
                        .WithMany()
                        .HasForeignKey("ApplicationId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Application");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioIdentificationDocument", b =>
                {
                    // A document's enrollment session cascades, while its subject uses Restrict.
                    // So deleting the session removes the document, but deleting the subject is
                    // refused while the document exists.
                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSession", "Enrollment")
                        .WithMany()
                        .HasForeignKey("EnrollmentId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSubject", "Subject")
                        .WithMany("IdentificationDocuments")
                        .HasForeignKey("SubjectId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Enrollment");

                    b.Navigation("Subject");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioSession", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioSessionConnection", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSession", "Session")
                        .WithMany("Connections")
                        .HasForeignKey("SessionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Session");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioSessionDataBlob", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSession", "Session")
                        .WithMany("DataBlobs")
                        .HasForeignKey("SessionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Session");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioSubject", b =>
                {
                    // BioSubject and BioSubjectFaceImage point at each other: images cascade from
                    // their subject, and the subject's current face pointer uses Restrict. The
                    // pointer must be cleared before deleting an image that some subject uses as
                    // its current face.
                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSubjectFaceImage", "CurrentFace")
                        .WithMany("CurrentOf")
                        .HasForeignKey("CurrentFaceId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Melsano.TelreTo.Site.Entities.BioIdentificationDocument", "CurrentIdentificationDocument")
                        .WithMany("CurrentOf")
                        .HasForeignKey("CurrentIdentificationDocumentId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("CurrentFace");

                    b.Navigation("CurrentIdentificationDocument");

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioSubjectFaceImage", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSession", "OriginSession")
                        .WithMany()
                        .HasForeignKey("OriginSessionId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSubject", "Subject")
                        .WithMany("FaceImages")
                        .HasForeignKey("SubjectId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("OriginSession");

                    b.Navigation("Subject");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Document", b =>
                {
                    // Document and Signature also form a cycle. Signatures cascade from their
                    // document, while LastSignatureId has no delete rule set, so the optional
                    // default applies when that signature goes away.
                    b.HasOne("Melsano.TelreTo.Site.Entities.Signature", "LastSignature")
                        .WithMany()
                        .HasForeignKey("LastSignatureId");

                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("LastSignature");

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.DocumentKey", b =>
                {
                    // WithOne together with the unique DocumentId index makes Key a one-to-one
                    // link. DocumentId is optional, so a key can exist before it is attached to a
                    // document.
                    b.HasOne("Melsano.TelreTo.Site.Entities.Document", "Document")
                        .WithOne("Key")
                        .HasForeignKey("Melsano.TelreTo.Site.Entities.DocumentKey", "DocumentId");

                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Document");

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.DocumentKeyProvisionalMetadata", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.DocumentKey", "DocumentKey")
                        .WithMany("ProvisionalMetadata")
                        .HasForeignKey("DocumentKeyId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("DocumentKey");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.DocumentMetadata", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.Document", "Document")
                        .WithMany("Metadata")
                        .HasForeignKey("DocumentId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Document");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecAttempt", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.FaceTecSession", "Session")
                        .WithMany("Attempts")
                        .HasForeignKey("SessionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Session");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecFaceMap", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.FaceTecEncryptionKey", "EncryptionKey")
                        .WithMany()
                        .HasForeignKey("EncryptionKeyId");

                    b.HasOne("Melsano.TelreTo.Site.Entities.FaceTecSubject", "Subject")
                        .WithMany("FaceMaps")
                        .HasForeignKey("SubjectId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("EncryptionKey");

                    b.Navigation("Subject");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecSession", b =>
                {
                    // FaceTecSession's links to its authentication subject and to its BioSession
                    // both use Restrict. Neither principal can be deleted while sessions still
                    // reference it.
                    b.HasOne("Melsano.TelreTo.Site.Entities.FaceTecSubject", "AuthenticationSubject")
                        .WithMany("Authentications")
                        .HasForeignKey("AuthenticationSubjectId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSession", "BioSession")
                        .WithMany("FaceTecSessions")
                        .HasForeignKey("BioSessionId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Melsano.TelreTo.Site.Entities.FaceTecEncryptionKey", "EncryptionKey")
                        .WithMany()
                        .HasForeignKey("EncryptionKeyId");

                    b.HasOne("Melsano.TelreTo.Site.Entities.Transaction", "Transaction")
                        .WithMany()
                        .HasForeignKey("TransactionId");

                    b.Navigation("AuthenticationSubject");

                    b.Navigation("BioSession");

                    b.Navigation("EncryptionKey");

                    b.Navigation("Transaction");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecSubject", b =>
                {
                    // Deleting a BioSubject cascades to its single FaceTecSubject, which in turn
                    // cascades to that subject's face maps.
                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSubject", "BioSubject")
                        .WithOne("FaceTecSubject")
                        .HasForeignKey("Melsano.TelreTo.Site.Entities.FaceTecSubject", "BioSubjectId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.TelreTo.Site.Entities.FaceTecFaceMap", "CurrentFaceMap")
                        .WithMany("CurrentOf")
                        .HasForeignKey("CurrentFaceMapId")
                        .OnDelete(DeleteBehavior.Restrict);

                    // The enrollment link is one-to-one and uses Restrict, so the FaceTecSession
                    // that enrolled a subject cannot be deleted while the subject exists.
                    b.HasOne("Melsano.TelreTo.Site.Entities.FaceTecSession", "Enrollment")
                        .WithOne("EnrollmentSubject")
                        .HasForeignKey("Melsano.TelreTo.Site.Entities.FaceTecSubject", "EnrollmentId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("BioSubject");

                    b.Navigation("CurrentFaceMap");

                    b.Navigation("Enrollment");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FileValidationEvent", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FortFaceSession", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSession", "BioSession")
                        .WithMany("FortFaceSessions")
                        .HasForeignKey("BioSessionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("BioSession");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.RemoteSignatureState", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.Certificate", "Certificate")
                        .WithMany()
                        .HasForeignKey("CertificateId");

                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Certificate");

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.SecurityContext", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId");

                    b.HasOne("Melsano.TelreTo.Site.Entities.TimestampTier", "TimestampTier")
                        .WithMany()
                        .HasForeignKey("TimestampTierId");

                    b.Navigation("Subscription");

                    b.Navigation("TimestampTier");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.SecurityContextItem", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.Certificate", "Certificate")
                        .WithMany()
                        .HasForeignKey("CertificateId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.TelreTo.Site.Entities.SecurityContext", "SecurityContext")
                        .WithMany("Items")
                        .HasForeignKey("SecurityContextId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Certificate");

                    b.Navigation("SecurityContext");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Signature", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.Certificate", "Certificate")
                        .WithMany("Signatures")
                        .HasForeignKey("CertificateId");

                    b.HasOne("Melsano.TelreTo.Site.Entities.Document", "Document")
                        .WithMany("Signatures")
                        .HasForeignKey("DocumentId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.TelreTo.Site.Entities.SignatureSession", "Session")
                        .WithMany("Signatures")
                        .HasForeignKey("SessionId");

                    b.Navigation("Certificate");

                    b.Navigation("Document");

                    b.Navigation("Session");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.SignaturePendency", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.Signature", "Signature")
                        .WithMany()
                        .HasForeignKey("SignatureId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Signature");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.SignatureSession", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.Certificate", "Certificate")
                        .WithMany("SignatureSessions")
                        .HasForeignKey("CertificateId");

                    b.HasOne("Melsano.TelreTo.Site.Entities.SecurityContext", "SecurityContext")
                        .WithMany()
                        .HasForeignKey("SecurityContextId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Certificate");

                    b.Navigation("SecurityContext");

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.SubCA", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.Certificate", "Certificate")
                        .WithMany()
                        .HasForeignKey("CertificateId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany("SubCAs")
                        .HasForeignKey("SubscriptionId");

                    b.Navigation("Certificate");

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Subscription", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.SecurityContext", "DefaultSecurityContext")
                        .WithMany()
                        .HasForeignKey("DefaultSecurityContextId");

                    b.Navigation("DefaultSecurityContext");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.SubscriptionAccess", b =>
                {
                    // The Agent side has no navigation on SubscriptionAccess, only the
                    // AppSubscriptions collection on Agent. Deleting an agent cascades to its
                    // access rows.
                    b.HasOne("Melsano.TelreTo.Site.Entities.Agent", null)
                        .WithMany("AppSubscriptions")
                        .HasForeignKey("AgentId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Restrict here means a subscription that still has access rows cannot be
                    // deleted; those rows must be removed first.
                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.TimestampProviderCall", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.TimestampProvider", "Provider")
                        .WithMany("Calls")
                        .HasForeignKey("ProviderId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.TelreTo.Site.Entities.TimestampRequest", "Request")
                        .WithMany("ProviderCalls")
                        .HasForeignKey("RequestId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Provider");

                    b.Navigation("Request");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.TimestampRequest", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId");

                    b.HasOne("Melsano.TelreTo.Site.Entities.TimestampTier", "Tier")
                        .WithMany("Requests")
                        .HasForeignKey("TierId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Subscription");

                    b.Navigation("Tier");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Transaction", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.Agent", "Agent")
                        .WithMany()
                        .HasForeignKey("AgentId");

                    // Transactions cascade with both their invoice and their subscription. The
                    // optional agent link has no delete rule set.
                    b.HasOne("Melsano.TelreTo.Site.Entities.Invoice", "Invoice")
                        .WithMany("Transaction")
                        .HasForeignKey("InvoiceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Agent");

                    b.Navigation("Invoice");

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.WebhookNotification", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Event<Melsano.TelreTo.Site.Entities.Subscription, Melsano.TelreTo.Site.Entities.Agent, Melsano.TelreTo.Site.Entities.SubscriptionAccess, Melsano.TelreTo.Api.EventTypes, Melsano.TelreTo.Api.EntityTypes, Melsano.TelreTo.Api.Roles, Melsano.TelreTo.Api.RootRoles>", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.Agent", "Agent")
                        .WithMany()
                        .HasForeignKey("AgentId");

                    // Events and invites keep their subscription link optional with Restrict, so a
                    // subscription that any event or invite still references cannot be deleted.
                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.Navigation("Agent");

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Invite<Melsano.TelreTo.Site.Entities.Subscription, Melsano.TelreTo.Site.Entities.Agent, Melsano.TelreTo.Site.Entities.SubscriptionAccess, Melsano.TelreTo.Api.Authorization.AuthorizationData, Melsano.TelreTo.Api.Authorization.RootAuthorizationData, Melsano.TelreTo.Api.EntityTypes, Melsano.TelreTo.Api.Roles, Melsano.TelreTo.Api.RootRoles>", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.Agent", "Agent")
                        .WithMany()
                        .HasForeignKey("AgentId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.Navigation("Agent");

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Application", b =>
                {
                    // An application's optional subscription uses Restrict, so the subscription
                    // cannot be deleted while applications still point to it.
                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioAuthenticationSession", b =>
                {
                    // Authentication sessions require a subject and use Restrict, so a BioSubject
                    // with authentication history cannot be deleted until those sessions are gone.
                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSubject", "Subject")
                        .WithMany("Authentications")
                        .HasForeignKey("SubjectId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Subject");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioEnrollmentSession", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSubject", "EnrolledSubject")
                        .WithMany("Enrollments")
                        .HasForeignKey("EnrolledSubjectId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.Navigation("EnrolledSubject");
                });

            // The three optional links of a face-matching session carry no delete rule, so EF
            // Core's default for optional relationships applies to each of them.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioIdentificationDocumentFaceMatchingSession", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.FaceTecFaceMap", "FaceMap")
                        .WithMany("DocumentMatchingSessions")
                        .HasForeignKey("FaceMapId");

                    b.HasOne("Melsano.TelreTo.Site.Entities.BioIdentificationDocument", "IdentificationDocument")
                        .WithMany("FaceMatchingSessions")
                        .HasForeignKey("IdentificationDocumentId");

                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSubjectFaceImage", "SubjectFaceImage")
                        .WithMany("DocumentMatchingSessions")
                        .HasForeignKey("SubjectFaceImageId");

                    b.Navigation("FaceMap");

                    b.Navigation("IdentificationDocument");

                    b.Navigation("SubjectFaceImage");
                });

            // This last pass only names the inverse collection and reference navigations on the
            // principal types. It adds no columns or constraints, and it ties each navigation to a
            // relationship declared above.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Agent", b =>
                {
                    b.Navigation("AppSubscriptions");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioIdentificationDocument", b =>
                {
                    b.Navigation("CurrentOf");

                    b.Navigation("FaceMatchingSessions");
                });

            // BioSession lists its connections, data blobs, FaceTec sessions and FortFace
            // sessions, matching the WithMany names used in the relationships above.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioSession", b =>
                {
                    b.Navigation("Connections");

                    b.Navigation("DataBlobs");

                    b.Navigation("FaceTecSessions");

                    b.Navigation("FortFaceSessions");
                });

            // BioSubject's navigations match the relationships from authentication sessions,
            // enrollment sessions, face images, identification documents and its one
            // FaceTecSubject.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioSubject", b =>
                {
                    b.Navigation("Authentications");

                    b.Navigation("Enrollments");

                    b.Navigation("FaceImages");

                    b.Navigation("FaceTecSubject");

                    b.Navigation("IdentificationDocuments");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioSubjectFaceImage", b =>
                {
                    b.Navigation("CurrentOf");

                    b.Navigation("DocumentMatchingSessions");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Certificate", b =>
                {
                    b.Navigation("SignatureSessions");

                    b.Navigation("Signatures");
                });

            // Document's Key is the single reference side of the one-to-one DocumentKey link,
            // while Metadata and Signatures are collections.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Document", b =>
                {
                    b.Navigation("Key");

                    b.Navigation("Metadata");

                    b.Navigation("Signatures");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.DocumentKey", b =>
                {
                    b.Navigation("ProvisionalMetadata");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecFaceMap", b =>
                {
                    b.Navigation("CurrentOf");

                    b.Navigation("DocumentMatchingSessions");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecSession", b =>
                {
                    b.Navigation("Attempts");

                    b.Navigation("EnrollmentSubject");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecSubject", b =>
                {
                    b.Navigation("Authentications");

                    b.Navigation("FaceMaps");
                });

            // Invoice names its collection Transaction, the singular name used in the WithMany
            // call of the Transaction relationship.
            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Invoice", b =>
                {
                    b.Navigation("Transaction");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.SecurityContext", b =>
                {
                    b.Navigation("Items");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.SignatureSession", b =>
                {
                    b.Navigation("Signatures");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Subscription", b =>
                {
                    b.Navigation("SubCAs");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.TimestampProvider", b =>
                {
                    b.Navigation("Calls");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.TimestampRequest", b =>
                {
                    b.Navigation("ProviderCalls");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.TimestampTier", b =>
                {
                    b.Navigation("Requests");
                });
#pragma warning restore 612, 618
        }
    }
}
