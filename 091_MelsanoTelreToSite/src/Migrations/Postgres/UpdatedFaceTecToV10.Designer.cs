using System;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.Extensions.DependencyInjection;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.Postgres
{
    partial class UpdatedFaceTecToV10
    {

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "8.0.13")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Agent", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("DefaultDocumentMetadataJson")
                        .HasColumnType("text");

                    b.Property<string>("Discriminator")
                        .IsRequired()
                        .HasMaxLength(13)
                        .HasColumnType("character varying(13)");

                    b.Property<bool>("IsLocked")
                        .HasColumnType("boolean");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("NormalizedName")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<int>("RootRoleFlags")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.ToTable("Agents", (string)null);

                    b.HasDiscriminator().HasValue("Agent");

                    b.UseTphMappingStrategy();
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.ApplicationKey", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<Guid>("ApplicationId")
                        .HasColumnType("uuid");

                    b.Property<string>("CertificateThumbprint")
                        .HasMaxLength(40)
                        .HasColumnType("character varying(40)");

                    b.Property<DateTime>("DateCreatedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("DateExpiresUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("Hash")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<bool>("IsDeleted")
                        .HasColumnType("boolean");

                    b.HasKey("Id");

                    b.HasIndex("ApplicationId");

                    b.ToTable("ApplicationKeys", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioEnrollmentBatch", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("AbortReasonCode")
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.Property<bool>("CheckLiveness2d")
                        .HasColumnType("boolean");

                    b.Property<Guid>("CreatedById")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("CsvReportBlobDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("CsvReportBlobId")
                        .HasColumnType("uuid");

                    b.Property<string>("CsvReportJobId")
                        .HasMaxLength(36)
                        .HasColumnType("character varying(36)");

                    b.Property<DateTime>("DateCreatedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("DateEndedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("FileDigest")
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    b.Property<long>("FileLength")
                        .HasColumnType("bigint");

                    b.Property<string>("FileName")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<bool>("OverrideIfAlreadyEnrolled")
                        .HasColumnType("boolean");

                    b.Property<string>("StateCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.Property<Guid>("SubscriptionId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.HasIndex("CreatedById");

                    b.HasIndex("DateCreatedUtc");

                    b.HasIndex("FileName");

                    b.HasIndex("SubscriptionId", "DateCreatedUtc");

                    b.HasIndex("SubscriptionId", "FileName");

                    b.ToTable("BioEnrollmentBatches", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioEnrollmentBatchEntry", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<Guid>("BatchId")
                        .HasColumnType("uuid");

                    b.Property<string>("ContentType")
                        .HasMaxLength(256)
                        .HasColumnType("character varying(256)");

                    b.Property<DateTime>("DateModifiedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("DateProcessedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("EnrollmentId")
                        .HasColumnType("uuid");

                    b.Property<long>("Length")
                        .HasColumnType("bigint");

                    b.Property<string>("Path")
                        .HasMaxLength(1024)
                        .HasColumnType("character varying(1024)");

                    b.Property<string>("PathDigest")
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    b.Property<string>("SubjectIdentifier")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.HasKey("Id");

                    b.HasIndex("EnrollmentId");

                    b.HasIndex("BatchId", "DateProcessedUtc");

                    b.HasIndex("BatchId", "SubjectIdentifier");

                    b.ToTable("BioEnrollmentBatchEntries", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioEnrollmentBatchEntryFailure", b =>
                {
                    b.Property<Guid>("EntryId")
                        .HasColumnType("uuid");

                    b.Property<string>("Details")
                        .HasMaxLength(1024)
                        .HasColumnType("character varying(1024)");

                    b.Property<string>("ErrorCode")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("FailureCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.HasKey("EntryId");

                    b.ToTable("BioEnrollmentBatchEntriesFailures", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioIdentificationDocument", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("DateEnrolledUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("EnrollmentId")
                        .HasColumnType("uuid");

                    b.Property<bool>("MatchedSubjectFace")
                        .HasColumnType("boolean");

                    b.Property<Guid>("SubjectId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.HasIndex("EnrollmentId");

                    b.HasIndex("SubjectId");

                    b.ToTable("BioIdentificationDocuments", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioSession", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("AbortReasonCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("character(8)")
                        .IsFixedLength(true);

                    b.Property<Guid?>("AgentId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("DateCompletedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("DateCreatedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("DateEndedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("DateExpiredUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("DateStartedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("GeolocationCapturePolicyCode")
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.Property<string>("GeolocationCaptureTypeCode")
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.Property<string>("IdentificationDocumentProviderCode")
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    b.Property<string>("InteractionMethodCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    b.Property<bool?>("MatchFaceToDocument")
                        .HasColumnType("boolean");

                    b.Property<int?>("MatchFaceToDocumentMatchedLevel")
                        .HasColumnType("integer");

                    b.Property<int?>("MatchFaceToDocumentMinLevel")
                        .HasColumnType("integer");

                    b.Property<string>("PlatformPreferenceCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("character(3)")
                        .IsFixedLength(true);

                    b.Property<int>("ResultBlobVersion")
                        .HasColumnType("integer");

                    b.Property<string>("ReturnUrl")
                        .HasMaxLength(1024)
                        .HasColumnType("character varying(1024)");

                    b.Property<string>("SubjectIdentifier")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<Guid>("SubscriptionId")
                        .HasColumnType("uuid");

                    b.Property<bool>("Success")
                        .HasColumnType("boolean");

                    b.Property<string>("TrustedOrigin")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    b.HasKey("Id");

                    b.HasIndex("AgentId");

                    b.HasIndex("DateCreatedUtc");

                    b.HasIndex("DateStartedUtc")
                        .HasDatabaseName("IX_BioSessions_DateStartedUtc_Open")
                        .HasFilter("\"DateExpiredUtc\" <= '0001-01-01' AND \"DateEndedUtc\" <= '0001-01-01' AND \"DateStartedUtc\" > '0001-01-01'");

                    b.HasIndex("DateCreatedUtc", "Id")
                        .HasDatabaseName("IX_BioSessions_DateCreatedUtc_Open")
                        .HasFilter("\"DateExpiredUtc\" <= '0001-01-01' AND \"DateEndedUtc\" <= '0001-01-01' AND \"DateStartedUtc\" <= '0001-01-01'");

                    b.HasIndex("SubscriptionId", "DateCreatedUtc");

                    b.HasIndex("SubscriptionId", "SubjectIdentifier");

                    b.HasIndex("TypeCode", "DateCreatedUtc");

                    b.HasIndex("SubscriptionId", "SubjectIdentifier", "DateCreatedUtc");

                    b.HasIndex("SubscriptionId", "TypeCode", "DateCreatedUtc");

                    b.HasIndex("SubscriptionId", "SubjectIdentifier", "TypeCode", "DateCreatedUtc");

                    b.ToTable("BioSessions", (string)null);

                    b.HasDiscriminator<string>("TypeCode").HasValue("BioSession");

                    b.UseTphMappingStrategy();
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioSessionConnection", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("GeolocationCaptureJson")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<bool>("Initialized")
                        .HasColumnType("boolean");

                    b.Property<string>("IPAddress")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)")
                        .HasColumnName("IpAddress");

                    b.Property<DateTime>("LastHeartbeatUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("PlatformCode")
                        .HasMaxLength(4)
                        .HasColumnType("character varying(4)");

                    b.Property<Guid>("SessionId")
                        .HasColumnType("uuid");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.HasKey("Id");

                    b.HasIndex("SessionId");

                    b.ToTable("BioSessionConnections", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioSessionDataBlob", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("ContentType")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("character varying(255)");

                    b.Property<DateTime>("DateCreatedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("EncryptedContentDigest")
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    b.Property<int?>("EncryptedContentLength")
                        .HasColumnType("integer");

                    b.Property<bool?>("Liveness2dPass")
                        .HasColumnType("boolean");

                    b.Property<int?>("MatchLevel")
                        .HasColumnType("integer");

                    b.Property<string>("RawContentDigest")
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    b.Property<int?>("RawContentLength")
                        .HasColumnType("integer");

                    b.Property<Guid>("SessionId")
                        .HasColumnType("uuid");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.HasIndex("SessionId");

                    b.ToTable("BioSessionDataBlobs", (string)null);
                });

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

                    b.Property<DateTime?>("DateDeletedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Identifier")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("IdentifierFormatCode")
                        .HasMaxLength(5)
                        .HasColumnType("character varying(5)");

                    b.Property<Guid>("SubscriptionId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.HasIndex("CurrentFaceId");

                    b.HasIndex("CurrentIdentificationDocumentId");

                    b.HasIndex("SubscriptionId", "Identifier")
                        .IsUnique()
                        .HasFilter("\"DateDeletedUtc\" IS NULL");

                    b.ToTable("BioSubjects", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioSubjectFaceImage", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("BlobContentType")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("character varying(255)");

                    b.Property<int>("BlobVersion")
                        .HasColumnType("integer");

                    b.Property<DateTime>("DateCreatedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int?>("LowQualitySelfMatchLevel")
                        .HasColumnType("integer");

                    b.Property<Guid?>("OriginSessionId")
                        .HasColumnType("uuid");

                    b.Property<int?>("SelfMatchLevel")
                        .HasColumnType("integer");

                    b.Property<Guid>("SubjectId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.HasIndex("OriginSessionId");

                    b.HasIndex("SubjectId");

                    b.ToTable("BioSubjectFaceImages", (string)null);
                });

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

                    b.Property<DateTime>("ValidityEndUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("ValidityStartUtc")
                        .HasColumnType("timestamp with time zone");

                    b.HasKey("Id");

                    b.HasIndex("ThumbprintSha256")
                        .IsUnique();

                    b.ToTable("Certificates", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.DataMigrationLog", b =>
                {
                    b.Property<string>("MigrationId")
                        .HasMaxLength(150)
                        .HasColumnType("character varying(150)");

                    b.Property<string>("ProductVersion")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)");

                    b.HasKey("MigrationId");

                    b.ToTable("DataMigrationsHistory", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.DatavalidSession", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<Guid>("BioSessionId")
                        .HasColumnType("uuid");

                    b.Property<string>("Cpf")
                        .IsRequired()
                        .HasMaxLength(11)
                        .HasColumnType("character varying(11)");

                    b.Property<bool?>("FaceBiometricsAvailable")
                        .HasColumnType("boolean");

                    b.Property<float?>("FaceBiometricsSimilarity")
                        .HasColumnType("real");

                    b.Property<int?>("HttpErrorCode")
                        .HasColumnType("integer");

                    b.Property<Guid?>("PreparedImageId")
                        .HasColumnType("uuid");

                    b.Property<bool>("Processed")
                        .HasColumnType("boolean");

                    b.Property<bool>("TimedOut")
                        .HasColumnType("boolean");

                    b.Property<Guid?>("TransactionId")
                        .HasColumnType("uuid");

                    b.Property<string>("Violations")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.HasKey("Id");

                    b.HasIndex("BioSessionId");

                    b.HasIndex("PreparedImageId")
                        .IsUnique();

                    b.HasIndex("TransactionId");

                    b.ToTable("DatavalidSessions", (string)null);
                });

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

                    b.Property<Guid?>("LastSignatureId")
                        .IsConcurrencyToken()
                        .HasColumnType("uuid");

                    b.Property<long>("Length")
                        .HasColumnType("bigint");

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

                    b.Property<string>("SignatureTypeCode")
                        .IsRequired()
                        .HasMaxLength(1)
                        .HasColumnType("character varying(1)");

                    b.Property<long>("SignedFileLength")
                        .HasColumnType("bigint");

                    b.Property<int>("SignerModelsVersion")
                        .HasColumnType("integer");

                    b.Property<Guid>("SubscriptionId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.HasIndex("DateCreatedUtc");

                    b.HasIndex("LastSignatureId");

                    b.HasIndex("MarkedFileDigest")
                        .IsUnique();

                    b.HasIndex("SubscriptionId");

                    b.HasIndex("SubscriptionId", "DateCreatedUtc");

                    b.ToTable("Documents", (string)null);
                });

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

                    b.Property<string>("Value")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)");

                    b.HasKey("Id");

                    b.HasIndex("DocumentId")
                        .IsUnique();

                    b.HasIndex("SubscriptionId");

                    b.HasIndex("Value")
                        .IsUnique();

                    b.ToTable("DocumentKeys", (string)null);
                });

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

                    b.HasKey("Id");

                    b.HasIndex("DocumentKeyId");

                    b.HasIndex("Name");

                    b.ToTable("DocumentKeyProvisionalMetadata", (string)null);
                });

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

                    b.HasKey("Id");

                    b.HasIndex("DocumentId");

                    b.HasIndex("Name");

                    b.ToTable("DocumentMetadata", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.EventNotification", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<DateTime>("DateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Name")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.HasKey("Id");

                    b.ToTable("EventNotifications", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecAbisDatabase", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("DateCreatedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime?>("DateInitializedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("SubscriptionId")
                        .HasColumnType("uuid");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    b.HasKey("Id");

                    b.HasAlternateKey("SubscriptionId", "TypeCode");

                    b.ToTable("FaceTecAbisDatabases", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecAbisMatch", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<Guid>("BioSessionId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("DateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("MatchLevel")
                        .HasColumnType("integer");

                    b.Property<Guid>("RecordId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.HasIndex("BioSessionId");

                    b.HasIndex("RecordId");

                    b.ToTable("FaceTecAbisMatches", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecAbisRecord", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("BioSubjectId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("DatabaseId")
                        .HasColumnType("uuid");

                    b.Property<DateTime?>("DateEnrolledUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("EnrollmentSessionId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.HasIndex("BioSubjectId");

                    b.HasIndex("DatabaseId");

                    b.HasIndex("EnrollmentSessionId");

                    b.ToTable("FaceTecAbisRecords", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecAttempt", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("DateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<byte[]>("FaceScanHash")
                        .HasMaxLength(32)
                        .HasColumnType("bytea")
                        .IsFixedLength(true);

                    b.Property<bool>("HasLegacyRawResponseBlob")
                        .HasColumnType("boolean");

                    b.Property<byte[]>("IdScanHash")
                        .HasMaxLength(32)
                        .HasColumnType("bytea")
                        .IsFixedLength(true);

                    b.Property<int>("JsonStorageBlobVersion")
                        .HasColumnType("integer");

                    b.Property<Guid?>("ServerSessionId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("SessionId")
                        .HasColumnType("uuid");

                    b.Property<bool>("Success")
                        .HasColumnType("boolean");

                    b.Property<Guid?>("TransactionId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.HasIndex("FaceScanHash")
                        .IsUnique()
                        .HasFilter("\"FaceScanHash\" IS NOT NULL");

                    b.HasIndex("IdScanHash")
                        .IsUnique()
                        .HasFilter("\"IdScanHash\" IS NOT NULL");

                    b.HasIndex("SessionId");

                    b.HasIndex("TransactionId");

                    b.ToTable("FaceTecAttempts", (string)null);
                });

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

                    b.HasKey("Id");

                    b.HasIndex("Thumbprint")
                        .IsUnique();

                    b.ToTable("FaceTecEncryptionKeys", (string)null);
                });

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

                    b.Property<int>("SdkMajorVersion")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasDefaultValue(9);

                    b.Property<Guid>("SubjectId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.HasIndex("EncryptionKeyId");

                    b.HasIndex("SubjectId");

                    b.ToTable("FaceTecFaceMaps", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecLaunchInfo", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("ActionCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.Property<Guid>("BioSessionId")
                        .HasColumnType("uuid");

                    b.Property<bool>("HasHistoryData")
                        .HasColumnType("boolean");

                    b.Property<Guid?>("LaunchId")
                        .HasColumnType("uuid");

                    b.Property<int>("RoundTrips")
                        .HasColumnType("integer");

                    b.Property<Guid?>("SessionId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.HasIndex("BioSessionId");

                    b.HasIndex("SessionId")
                        .IsUnique();

                    b.ToTable("FaceTecLaunchInfos", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecMongoSession", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("CallDataDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("CallDataPath")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<DateTime>("DateLoadedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("DateMigratedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("ExternalDatabaseRefId")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<Guid?>("MigratedAttemptId")
                        .HasColumnType("uuid");

                    b.Property<string>("MongoIdStr")
                        .IsRequired()
                        .HasMaxLength(24)
                        .HasColumnType("character(24)")
                        .IsFixedLength(true);

                    b.Property<Guid>("SubscriptionId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.HasIndex("MigratedAttemptId");

                    b.HasIndex("SubscriptionId", "ExternalDatabaseRefId");

                    b.HasIndex("SubscriptionId", "MongoIdStr")
                        .IsUnique();

                    b.HasIndex("SubscriptionId", "MigratedAttemptId", "CallDataPath", "MongoIdStr");

                    b.ToTable("FaceTecMongoSessions", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecReplayCheck", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("DateCreatedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("LaunchInfoId")
                        .HasColumnType("uuid");

                    b.Property<string>("Sha256Hash")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    b.HasKey("Id");

                    b.HasIndex("LaunchInfoId");

                    b.HasIndex("Sha256Hash")
                        .IsUnique();

                    b.ToTable("FaceTecReplayChecks", (string)null);
                });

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

                    b.Property<string>("DeviceModel")
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<string>("DeviceSdkVersion")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<Guid?>("EncryptionKeyId")
                        .HasColumnType("uuid");

                    b.Property<string>("IdScanFailureCode")
                        .IsRequired()
                        .HasMaxLength(5)
                        .HasColumnType("character(5)")
                        .IsFixedLength(true);

                    b.Property<string>("InstallationId")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<Guid?>("Liveness3dMonthlyUserTransactionId")
                        .HasColumnType("uuid");

                    b.Property<bool>("MigratedFromMongo")
                        .HasColumnType("boolean");

                    b.Property<Guid?>("ParentId")
                        .HasColumnType("uuid");

                    b.Property<string>("Platform")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<int>("SdkMajorVersion")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasDefaultValue(9);

                    b.Property<Guid?>("TransactionId")
                        .HasColumnType("uuid");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    b.Property<string>("UserAgent")
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.HasKey("Id");

                    b.HasIndex("AuthenticationSubjectId");

                    b.HasIndex("BioSessionId");

                    b.HasIndex("EncryptionKeyId");

                    b.HasIndex("Liveness3dMonthlyUserTransactionId");

                    b.HasIndex("ParentId");

                    b.HasIndex("TransactionId");

                    b.ToTable("FaceTecSessions", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecSubject", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<Guid>("BioSubjectId")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("CurrentFaceMapId")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("CurrentLiveness3dMonthlyUserTransactionId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("DateUpdatedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("EnrollmentId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.HasIndex("BioSubjectId")
                        .IsUnique();

                    b.HasIndex("CurrentFaceMapId");

                    b.HasIndex("CurrentLiveness3dMonthlyUserTransactionId");

                    b.HasIndex("EnrollmentId")
                        .IsUnique();

                    b.ToTable("FaceTecSubjects", (string)null);
                });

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

                    b.HasKey("Id");

                    b.HasIndex("SubscriptionId");

                    b.ToTable("FileValidationLog", (string)null);
                });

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

                    b.Property<bool?>("FaceOcclusionDetected")
                        .HasColumnType("boolean");

                    b.Property<int?>("FaceSelfMatchLevel")
                        .HasColumnType("integer");

                    b.Property<bool?>("FaceSelfMatchSuccess")
                        .HasColumnType("boolean");

                    b.Property<bool>("Forbidden")
                        .HasColumnType("boolean");

                    b.Property<int?>("IdentityRank")
                        .HasColumnType("integer");

                    b.Property<int>("JsonStorageBlobVersion")
                        .HasColumnType("integer");

                    b.Property<Guid?>("PreparedFaceIdentityVerificationImageId")
                        .HasColumnType("uuid");

                    b.Property<string>("ProtectedSessionToken")
                        .HasMaxLength(1024)
                        .HasColumnType("character varying(1024)");

                    b.Property<string>("ProviderSessionId")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<bool>("Success")
                        .HasColumnType("boolean");

                    b.Property<Guid?>("TransactionId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.HasIndex("BioSessionId");

                    b.HasIndex("PreparedFaceIdentityVerificationImageId")
                        .IsUnique();

                    b.HasIndex("TransactionId");

                    b.ToTable("FortFaceSessions", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Invoice", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<int>("EndDateOffsetMinutes")
                        .HasColumnType("integer");

                    b.Property<DateTime>("EndDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int?>("OneLiveness3dPerMonth")
                        .IsConcurrencyToken()
                        .HasColumnType("integer");

                    b.Property<string>("ProcessingStateCode")
                        .IsConcurrencyToken()
                        .IsRequired()
                        .HasMaxLength(5)
                        .HasColumnType("character varying(5)");

                    b.Property<int>("StartDateOffsetMinutes")
                        .HasColumnType("integer");

                    b.Property<DateTime>("StartDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("SubscriptionId")
                        .HasColumnType("uuid");

                    b.Property<int>("TotalTransactions")
                        .IsConcurrencyToken()
                        .HasColumnType("integer");

                    b.Property<string>("TransactionCountsJson")
                        .HasColumnType("text");

                    b.Property<int?>("TwoOrMoreLiveness3dPerMonth")
                        .IsConcurrencyToken()
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.HasIndex("SubscriptionId", "EndDateUtc");

                    b.HasIndex("SubscriptionId", "StartDateUtc");

                    b.HasIndex("SubscriptionId", "ProcessingStateCode", "EndDateUtc");

                    b.HasIndex("SubscriptionId", "ProcessingStateCode", "StartDateUtc");

                    b.ToTable("Invoices", (string)null);
                });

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

                    b.Property<byte[]>("Signature")
                        .HasMaxLength(512)
                        .HasColumnType("bytea");

                    b.Property<Guid>("SubscriptionId")
                        .HasColumnType("uuid");

                    b.Property<byte[]>("ToSignHash")
                        .HasMaxLength(64)
                        .HasColumnType("bytea");

                    b.HasKey("Id");

                    b.HasIndex("CertificateId");

                    b.HasIndex("SubscriptionId");

                    b.ToTable("RemoteSignatureStates", (string)null);

                    b.HasDiscriminator().HasValue("RemoteSignatureState");

                    b.UseTphMappingStrategy();
                });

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

                    b.HasKey("Id");

                    b.HasIndex("SubscriptionId");

                    b.HasIndex("TimestampTierId");

                    b.ToTable("SecurityContexts", (string)null);
                });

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

                    b.HasKey("Id");

                    b.HasIndex("CertificateId");

                    b.HasIndex("SecurityContextId");

                    b.ToTable("SecurityContextItems", (string)null);
                });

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

                    b.HasKey("Id");

                    b.HasIndex("CertificateId");

                    b.HasIndex("DocumentId");

                    b.HasIndex("FileDigest")
                        .IsUnique();

                    b.HasIndex("SessionId");

                    b.ToTable("Signatures", (string)null);
                });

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

                    b.HasKey("Id");

                    b.HasIndex("SignatureId");

                    b.ToTable("SignaturePendencies", (string)null);
                });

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

                    b.Property<DateTime?>("DateSignaturesStartedUtc")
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

                    b.Property<string>("StatusCode")
                        .HasMaxLength(1)
                        .HasColumnType("character varying(1)");

                    b.Property<Guid>("SubscriptionId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.HasIndex("CertificateId");

                    b.HasIndex("SecurityContextId");

                    b.HasIndex("SubscriptionId");

                    b.HasIndex("DateCompletedUtc", "DateSignaturesStartedUtc");

                    b.HasIndex("DateCreatedUtc", "DateCompletedUtc");

                    b.HasIndex("StatusCode", "DateCreatedUtc");

                    b.HasIndex("SubscriptionId", "DateCreatedUtc");

                    b.HasIndex("SubscriptionId", "StatusCode", "DateCreatedUtc");

                    b.ToTable("SignatureSessions", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.SubCA", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<Guid>("CertificateId")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("SubscriptionId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.HasIndex("CertificateId");

                    b.HasIndex("SubscriptionId");

                    b.ToTable("SubCAs", (string)null);
                });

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

                    b.Property<string>("AllowedBioSubjectIdentifierFormatsStr")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<int>("AssetsVersion")
                        .HasColumnType("integer");

                    b.Property<int?>("AuthenticationFaceTecMatch2d2dMinMatchLevel")
                        .HasColumnType("integer");

                    b.Property<int?>("AuthenticationFaceTecMatch3d2dMinMatchLevel")
                        .HasColumnType("integer");

                    b.Property<bool?>("AuthenticationVerifyFaceIdentityExternallyOnNoMatch")
                        .HasColumnType("boolean");

                    b.Property<bool?>("BioIdentificationsEnabled")
                        .HasColumnType("boolean");

                    b.Property<string>("BioSessionGeolocationCapturePolicyCode")
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.Property<string>("BioSessionGeolocationCaptureTypeCode")
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.Property<string>("BioSessionPageSettingsJson")
                        .HasColumnType("text");

                    b.Property<string>("BioSessionPlatformPreferenceCode")
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.Property<string>("BioSessionReturnUrlAuthorityWhitelist")
                        .HasColumnType("text");

                    b.Property<bool?>("CanPerformBioSessions")
                        .HasColumnType("boolean");

                    b.Property<bool>("CanUseFaceTecProxy")
                        .HasColumnType("boolean");

                    b.Property<bool?>("CanUseVideoIdentifications")
                        .HasColumnType("boolean");

                    b.Property<string>("DarkLogoJson")
                        .HasColumnType("text");

                    b.Property<float?>("DatavalidGoodMatchMinLevel")
                        .HasColumnType("real");

                    b.Property<float?>("DatavalidUncertainMatchMinLevel")
                        .HasColumnType("real");

                    b.Property<string>("DateTimeSettingsJson")
                        .HasColumnType("text");

                    b.Property<string>("DefaultDocumentMetadataJson")
                        .HasColumnType("text");

                    b.Property<Guid?>("DefaultSecurityContextId")
                        .HasColumnType("uuid");

                    b.Property<bool?>("DefaultVerifyFaceIdentityExternally")
                        .HasColumnType("boolean");

                    b.Property<int?>("DocumentFaceMatch2d2dMinMatchLevel")
                        .HasColumnType("integer");

                    b.Property<int?>("DocumentFaceMatch3d2dMinMatchLevel")
                        .HasColumnType("integer");

                    b.Property<string>("DocumentKeyTypeCode")
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    b.Property<int?>("Enrollment2dValidationFaceTecMinMatchLevel")
                        .HasColumnType("integer");

                    b.Property<bool?>("EnrollmentIdentifyDuplicates")
                        .HasColumnType("boolean");

                    b.Property<string>("FaceIdentityVerificationProviderCode")
                        .HasMaxLength(5)
                        .HasColumnType("character varying(5)");

                    b.Property<string>("FileValidationApiSettingsJson")
                        .HasColumnType("text");

                    b.Property<int?>("FortFaceGoodMatchMinRank")
                        .HasColumnType("integer");

                    b.Property<int?>("FortFaceUncertainMatchMinRank")
                        .HasColumnType("integer");

                    b.Property<bool?>("IgnoreRevocationStatusUnknownByDefault")
                        .HasColumnType("boolean");

                    b.Property<DateTime?>("InvoicingStartDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<bool>("IsDeleted")
                        .HasColumnType("boolean");

                    b.Property<DateTime>("LastInvoicingCompleteDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("LastInvoicingLockDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("LastInvoicingLockId")
                        .IsConcurrencyToken()
                        .HasColumnType("uuid");

                    b.Property<string>("LightLogoJson")
                        .HasColumnType("text");

                    b.Property<int?>("MinDaysToExtendArchivalSignature")
                        .HasColumnType("integer");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<string>("NormalizedName")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<Guid?>("ParentSubscriptionId")
                        .HasColumnType("uuid");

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

                    b.Property<string>("PdfWatermarkImageJson")
                        .HasColumnType("text");

                    b.Property<double?>("PdfWhiteOverlayOpacity")
                        .HasColumnType("double precision");

                    b.Property<string>("PreferredFaceCaptureProviderCode")
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    b.Property<string>("RestrictedTimestampTiersAllowedStr")
                        .HasColumnType("text");

                    b.Property<string>("Theme")
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.Property<string>("TransactionLimitsJson")
                        .HasColumnType("text");

                    b.Property<bool?>("UseLowQualityFaceAuthentication")
                        .HasColumnType("boolean");

                    b.Property<string>("WebhookSettingsJson")
                        .HasColumnType("text");

                    b.HasKey("Id");

                    b.HasIndex("DefaultSecurityContextId");

                    b.HasIndex("LastInvoicingCompleteDateUtc");

                    b.HasIndex("ParentSubscriptionId")
                        .IsUnique();

                    b.ToTable("Subscriptions", (string)null);
                });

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

                    b.HasKey("Id");

                    b.HasIndex("SubscriptionId");

                    b.HasIndex("AgentId", "SubscriptionId")
                        .IsUnique();

                    b.ToTable("SubscriptionAccess", (string)null);
                });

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

                    b.HasKey("Id");

                    b.ToTable("TimestampProviders", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.TimestampProviderCall", b =>
                {
                    b.Property<Guid>("RequestId")
                        .HasColumnType("uuid");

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

                    b.HasKey("RequestId", "Index");

                    b.HasIndex("ProviderId", "DateUtc");

                    b.ToTable("TimestampProviderCalls", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.TimestampRequest", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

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

                    b.Property<Guid>("TierId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.HasIndex("SubscriptionId", "DateUtc");

                    b.HasIndex("TierId", "DateUtc");

                    b.ToTable("TimestampRequests", (string)null);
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

                    b.Property<bool>("Restricted")
                        .HasColumnType("boolean");

                    b.HasKey("Id");

                    b.ToTable("TimestampTiers", (string)null);
                });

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

                    b.Property<string>("FaceTecLiveness3dMonthlyUserLatestInstallationId")
                        .HasMaxLength(40)
                        .HasColumnType("character varying(40)");

                    b.Property<Guid?>("FaceTecLiveness3dMonthlyUserSubjectId")
                        .HasColumnType("uuid");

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

                    b.HasKey("Id");

                    b.HasIndex("AgentId");

                    b.HasIndex("DateUtc");

                    b.HasIndex("FaceTecLiveness3dMonthlyUserSubjectId");

                    b.HasIndex("InvoiceId", "DateUtc");

                    b.HasIndex("SubscriptionId", "DateUtc");

                    b.HasIndex("TypeCode", "DateUtc");

                    b.HasIndex("InvoiceId", "TypeCode", "DateUtc");

                    b.HasIndex("SubscriptionId", "AgentId", "DateUtc");

                    b.HasIndex("SubscriptionId", "FaceTecLiveness3dMonthlyUserLatestInstallationId", "DateUtc")
                        .HasFilter("\"FaceTecLiveness3dMonthlyUserLatestInstallationId\" IS NOT NULL");

                    b.HasIndex("SubscriptionId", "TypeCode", "DateUtc");

                    b.HasIndex("InvoiceId", "TypeCode", "TypeDiscriminator", "DateUtc")
                        .HasFilter("\"InvoiceId\" != '00000000-0000-0000-0000-000000000000'");

                    b.HasIndex("SubscriptionId", "AgentId", "TypeCode", "DateUtc");

                    b.ToTable("Transactions", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.TransactionMetadata", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<Guid>("TransactionId")
                        .HasColumnType("uuid");

                    b.Property<string>("Value")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.HasKey("Id");

                    b.HasIndex("Name");

                    b.HasIndex("TransactionId");

                    b.ToTable("TransactionMetadata", (string)null);
                });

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

                    b.HasKey("Id");

                    b.HasIndex("Value")
                        .IsUnique();

                    b.ToTable("UsedNonces", (string)null);
                });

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

                    b.HasKey("Id");

                    b.HasIndex("SubscriptionId");

                    b.ToTable("WebhookNotifications", (string)null);
                });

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

                    b.Property<string>("RemoteIPAddress")
                        .HasMaxLength(40)
                        .HasColumnType("character varying(40)");

                    b.Property<int?>("RemotePort")
                        .HasColumnType("integer");

                    b.Property<Guid?>("SubscriptionId")
                        .HasColumnType("uuid");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    b.HasKey("Id");

                    b.HasIndex("AgentId");

                    b.HasIndex("SubscriptionId");

                    b.HasIndex("EntityTypeCode", "EntityId");

                    b.ToTable("Events", (string)null);
                });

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

                    b.HasKey("Id");

                    b.HasIndex("AgentId");

                    b.HasIndex("ClaimCode")
                        .IsUnique();

                    b.HasIndex("SubscriptionId");

                    b.ToTable("Invites", (string)null);
                });

            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Server", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("FailedHealthCheck")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("character(100)")
                        .IsFixedLength(true);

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

                    b.HasKey("Id");

                    b.HasIndex("LastHeartbeatUtc");

                    b.ToTable("Servers", (string)null);
                });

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

                    b.HasKey("Id");

                    b.ToTable("VerifiedChallenges", (string)null);
                });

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

                    b.HasKey("Id");

                    b.ToTable("DataProtectionKeys", (string)null);
                });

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

                    b.HasIndex("GrantAppId")
                        .IsUnique()
                        .HasFilter("\"GrantAppId\" IS NOT NULL AND \"IsDeleted\" = '0'");

                    b.HasIndex("SubscriptionId", "NormalizedName")
                        .IsUnique()
                        .HasFilter("\"SubscriptionId\" IS NOT NULL AND \"NormalizedName\" IS NOT NULL AND \"IsDeleted\" = '0'");

                    b.HasDiscriminator().HasValue("Application");
                });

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

                    b.HasIndex("Subject")
                        .IsUnique();

                    b.HasDiscriminator().HasValue("User");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioAuthenticationSession", b =>
                {
                    b.HasBaseType("Melsano.TelreTo.Site.Entities.BioSession");

                    b.Property<string>("FaceAuthenticationProviderCode")
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    b.Property<string>("FaceIdentityVerificationProviderCode")
                        .ValueGeneratedOnUpdateSometimes()
                        .HasMaxLength(5)
                        .HasColumnType("character varying(5)")
                        .HasColumnName("FaceIdentityVerificationProviderCode");

                    b.Property<string>("FaceIdentityVerificationResultCode")
                        .ValueGeneratedOnUpdateSometimes()
                        .HasMaxLength(8)
                        .HasColumnType("character(8)")
                        .HasColumnName("FaceIdentityVerificationResultCode")
                        .IsFixedLength(true);

                    b.Property<string>("FaceLivenessProviderCode")
                        .ValueGeneratedOnUpdateSometimes()
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)")
                        .HasColumnName("FaceLivenessProviderCode");

                    b.Property<string>("FailureCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("character(8)")
                        .HasColumnName("AuthenticationFailureCode")
                        .IsFixedLength(true);

                    b.Property<Guid>("SubjectId")
                        .HasColumnType("uuid")
                        .HasColumnName("AuthenticationSubjectId");

                    b.Property<bool>("UsedLowQualityMatching")
                        .HasColumnType("boolean");

                    b.Property<int?>("UsedLowerMatchLevel")
                        .HasColumnType("integer");

                    b.Property<bool>("VerifyFaceIdentityExternallyOnNoMatch")
                        .HasColumnType("boolean");

                    b.HasIndex("SubjectId");

                    b.HasDiscriminator().HasValue("BIO_AUTH");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioEnrollmentSession", b =>
                {
                    b.HasBaseType("Melsano.TelreTo.Site.Entities.BioSession");

                    b.Property<Guid?>("EnrolledSubjectId")
                        .HasColumnType("uuid");

                    b.Property<string>("FaceIdentityVerificationProviderCode")
                        .ValueGeneratedOnUpdateSometimes()
                        .HasMaxLength(5)
                        .HasColumnType("character varying(5)")
                        .HasColumnName("FaceIdentityVerificationProviderCode");

                    b.Property<string>("FaceIdentityVerificationResultCode")
                        .ValueGeneratedOnUpdateSometimes()
                        .HasMaxLength(8)
                        .HasColumnType("character(8)")
                        .HasColumnName("FaceIdentityVerificationResultCode")
                        .IsFixedLength(true);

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
                        .IsFixedLength(true);

                    b.Property<bool>("OverrideIfAlreadyEnrolled")
                        .HasColumnType("boolean");

                    b.Property<string>("SubjectIdentifierFormatCode")
                        .HasMaxLength(5)
                        .HasColumnType("character varying(5)");

                    b.HasIndex("EnrolledSubjectId");

                    b.HasDiscriminator().HasValue("BIO_ENRL");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioIdentificationDocumentCaptureSession", b =>
                {
                    b.HasBaseType("Melsano.TelreTo.Site.Entities.BioSession");

                    b.HasDiscriminator().HasValue("BIO_IDCP");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioIdentificationDocumentFaceMatchingSession", b =>
                {
                    b.HasBaseType("Melsano.TelreTo.Site.Entities.BioSession");

                    b.Property<Guid?>("FaceMapId")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("IdentificationDocumentId")
                        .HasColumnType("uuid");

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

                    b.HasIndex("FaceMapId");

                    b.HasIndex("IdentificationDocumentId");

                    b.HasIndex("SubjectFaceImageId");

                    b.HasDiscriminator().HasValue("BIO_IDFM");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioIdentificationSession", b =>
                {
                    b.HasBaseType("Melsano.TelreTo.Site.Entities.BioSession");

                    b.Property<Guid?>("BestMatchId")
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
                        .HasColumnName("IdentificationFailureCode")
                        .IsFixedLength(true);

                    b.Property<Guid?>("IdentifiedSubjectId")
                        .HasColumnType("uuid");

                    b.Property<int?>("MatchLevel")
                        .HasColumnType("integer");

                    b.HasIndex("BestMatchId");

                    b.HasIndex("IdentifiedSubjectId");

                    b.HasDiscriminator().HasValue("BIO_IDFN");
                });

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
                        .IsFixedLength(true);

                    b.HasDiscriminator().HasValue("BIO_LVNS");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.VideoIdentificationSession", b =>
                {
                    b.HasBaseType("Melsano.TelreTo.Site.Entities.BioSession");

                    b.Property<DateTime>("DateVideoProcessedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("ExpectedIdCaptureParamsJson")
                        .HasMaxLength(1024)
                        .HasColumnType("character varying(1024)");

                    b.Property<string>("FaceLivenessProviderCode")
                        .ValueGeneratedOnUpdateSometimes()
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)")
                        .HasColumnName("FaceLivenessProviderCode");

                    b.Property<string>("FailureCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("character(8)")
                        .HasColumnName("VideoIdentificationFailureCode")
                        .IsFixedLength(true);

                    b.Property<int?>("FramesAnalyzedCount")
                        .HasColumnType("integer");

                    b.Property<double?>("FramesAverageLiveness")
                        .HasColumnType("double precision");

                    b.Property<double>("FramesAverageLivenessThreshold")
                        .HasColumnType("double precision");

                    b.Property<double?>("FramesAverageMatchLevel")
                        .HasColumnType("double precision");

                    b.Property<double?>("FramesAverageNormalizedMatchLevel")
                        .HasColumnType("double precision");

                    b.Property<double>("FramesAverageNormalizedMatchLevelThreshold")
                        .HasColumnType("double precision");

                    b.Property<bool>("FramesCheckLiveness2d")
                        .HasColumnType("boolean");

                    b.Property<int>("FramesExpectedMatchLevel")
                        .HasColumnType("integer");

                    b.Property<bool>("IdScanComplete")
                        .HasColumnType("boolean");

                    b.Property<string>("IdScanFailureCode")
                        .HasMaxLength(8)
                        .HasColumnType("character(8)")
                        .IsFixedLength(true);

                    b.Property<string>("QualityCheckFailureCode")
                        .IsRequired()
                        .HasMaxLength(5)
                        .HasColumnType("character(5)")
                        .HasColumnName("VideoQualityCheckFailureCode")
                        .IsFixedLength(true);

                    b.Property<Guid?>("QualityCheckVideoId")
                        .HasColumnType("uuid");

                    b.Property<bool>("RecordedVideo")
                        .HasColumnType("boolean");

                    b.Property<string>("RecordedVideoContentType")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<string>("RecordedVideoDigest")
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    b.Property<long?>("RecordedVideoDurationMillis")
                        .HasColumnType("bigint");

                    b.Property<Guid?>("RecordedVideoId")
                        .HasColumnType("uuid");

                    b.Property<int?>("RecordedVideoLength")
                        .HasColumnType("integer");

                    b.Property<string>("RecordedVideoRawContentType")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<Guid?>("RecordedVideoRawId")
                        .HasColumnType("uuid");

                    b.Property<int>("RecordedVideoVersion")
                        .HasColumnType("integer");

                    b.HasIndex("QualityCheckVideoId");

                    b.HasDiscriminator().HasValue("BIO_VIDF");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.AuthenticationState", b =>
                {
                    b.HasBaseType("Melsano.TelreTo.Site.Entities.RemoteSignatureState");

                    b.Property<string>("Nonce")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)");

                    b.HasIndex("Nonce")
                        .IsUnique();

                    b.HasDiscriminator().HasValue("AuthenticationState");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.DocumentSignatureState", b =>
                {
                    b.HasBaseType("Melsano.TelreTo.Site.Entities.RemoteSignatureState");

                    b.HasDiscriminator().HasValue("DocumentSignatureState");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.ApplicationKey", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.Application", "Application")
                        .WithMany()
                        .HasForeignKey("ApplicationId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Application");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioEnrollmentBatch", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.Agent", "CreatedBy")
                        .WithMany()
                        .HasForeignKey("CreatedById")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("CreatedBy");

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioEnrollmentBatchEntry", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.BioEnrollmentBatch", "Batch")
                        .WithMany("Entries")
                        .HasForeignKey("BatchId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.TelreTo.Site.Entities.BioEnrollmentSession", "Enrollment")
                        .WithMany()
                        .HasForeignKey("EnrollmentId");

                    b.Navigation("Batch");

                    b.Navigation("Enrollment");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioEnrollmentBatchEntryFailure", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.BioEnrollmentBatchEntry", "Entry")
                        .WithOne("Failure")
                        .HasForeignKey("Melsano.TelreTo.Site.Entities.BioEnrollmentBatchEntryFailure", "EntryId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Entry");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioIdentificationDocument", b =>
                {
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
                    b.HasOne("Melsano.TelreTo.Site.Entities.Agent", "Agent")
                        .WithMany()
                        .HasForeignKey("AgentId");

                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Agent");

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

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.DatavalidSession", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSession", "BioSession")
                        .WithMany("DatavalidSessions")
                        .HasForeignKey("BioSessionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSessionDataBlob", "PreparedImage")
                        .WithOne("OfDatavalidSession")
                        .HasForeignKey("Melsano.TelreTo.Site.Entities.DatavalidSession", "PreparedImageId");

                    b.HasOne("Melsano.TelreTo.Site.Entities.Transaction", "Transaction")
                        .WithMany()
                        .HasForeignKey("TransactionId");

                    b.Navigation("BioSession");

                    b.Navigation("PreparedImage");

                    b.Navigation("Transaction");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Document", b =>
                {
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

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecAbisDatabase", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany("FaceTecAbisDatabases")
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecAbisMatch", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSession", "BioSession")
                        .WithMany("FaceTecAbisMatches")
                        .HasForeignKey("BioSessionId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Melsano.TelreTo.Site.Entities.FaceTecAbisRecord", "Record")
                        .WithMany("Matches")
                        .HasForeignKey("RecordId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("BioSession");

                    b.Navigation("Record");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecAbisRecord", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSubject", "BioSubject")
                        .WithMany("FaceTecAbisRecords")
                        .HasForeignKey("BioSubjectId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Melsano.TelreTo.Site.Entities.FaceTecAbisDatabase", "Database")
                        .WithMany("Records")
                        .HasForeignKey("DatabaseId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSession", "EnrollmentSession")
                        .WithMany()
                        .HasForeignKey("EnrollmentSessionId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("BioSubject");

                    b.Navigation("Database");

                    b.Navigation("EnrollmentSession");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecAttempt", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.FaceTecSession", "Session")
                        .WithMany("Attempts")
                        .HasForeignKey("SessionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.TelreTo.Site.Entities.Transaction", "Transaction")
                        .WithMany("FaceTecAttempts")
                        .HasForeignKey("TransactionId");

                    b.Navigation("Session");

                    b.Navigation("Transaction");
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

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecLaunchInfo", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSession", "BioSession")
                        .WithMany()
                        .HasForeignKey("BioSessionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.TelreTo.Site.Entities.FaceTecSession", "Session")
                        .WithOne("LaunchInfo")
                        .HasForeignKey("Melsano.TelreTo.Site.Entities.FaceTecLaunchInfo", "SessionId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.Navigation("BioSession");

                    b.Navigation("Session");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecMongoSession", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.FaceTecAttempt", "MigratedAttempt")
                        .WithMany()
                        .HasForeignKey("MigratedAttemptId");

                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("MigratedAttempt");

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecReplayCheck", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.FaceTecLaunchInfo", "LaunchInfo")
                        .WithMany()
                        .HasForeignKey("LaunchInfoId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("LaunchInfo");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecSession", b =>
                {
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

                    b.HasOne("Melsano.TelreTo.Site.Entities.Transaction", "Liveness3dMonthlyUserTransaction")
                        .WithMany("FaceTecLiveness3dMonthlySessions")
                        .HasForeignKey("Liveness3dMonthlyUserTransactionId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Melsano.TelreTo.Site.Entities.Transaction", "Transaction")
                        .WithMany("FaceTecSessions")
                        .HasForeignKey("TransactionId");

                    b.Navigation("AuthenticationSubject");

                    b.Navigation("BioSession");

                    b.Navigation("EncryptionKey");

                    b.Navigation("Liveness3dMonthlyUserTransaction");

                    b.Navigation("Transaction");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecSubject", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSubject", "BioSubject")
                        .WithOne("FaceTecSubject")
                        .HasForeignKey("Melsano.TelreTo.Site.Entities.FaceTecSubject", "BioSubjectId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.TelreTo.Site.Entities.FaceTecFaceMap", "CurrentFaceMap")
                        .WithMany("CurrentOf")
                        .HasForeignKey("CurrentFaceMapId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Melsano.TelreTo.Site.Entities.Transaction", "CurrentLiveness3dMonthlyUserTransaction")
                        .WithMany()
                        .HasForeignKey("CurrentLiveness3dMonthlyUserTransactionId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Melsano.TelreTo.Site.Entities.FaceTecSession", "Enrollment")
                        .WithOne("EnrollmentSubject")
                        .HasForeignKey("Melsano.TelreTo.Site.Entities.FaceTecSubject", "EnrollmentId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("BioSubject");

                    b.Navigation("CurrentFaceMap");

                    b.Navigation("CurrentLiveness3dMonthlyUserTransaction");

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

                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSessionDataBlob", "PreparedFaceIdentityVerificationImage")
                        .WithOne("OfFortFaceSession")
                        .HasForeignKey("Melsano.TelreTo.Site.Entities.FortFaceSession", "PreparedFaceIdentityVerificationImageId");

                    b.HasOne("Melsano.TelreTo.Site.Entities.Transaction", "Transaction")
                        .WithMany()
                        .HasForeignKey("TransactionId");

                    b.Navigation("BioSession");

                    b.Navigation("PreparedFaceIdentityVerificationImage");

                    b.Navigation("Transaction");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Invoice", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId");

                    b.Navigation("Subscription");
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
                    b.HasOne("Melsano.TelreTo.Site.Entities.Agent", null)
                        .WithMany("AppSubscriptions")
                        .HasForeignKey("AgentId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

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

                    b.HasOne("Melsano.TelreTo.Site.Entities.FaceTecSubject", "FaceTecLiveness3dMonthlyUserSubject")
                        .WithMany()
                        .HasForeignKey("FaceTecLiveness3dMonthlyUserSubjectId");

                    b.HasOne("Melsano.TelreTo.Site.Entities.Invoice", "Invoice")
                        .WithMany("Transactions")
                        .HasForeignKey("InvoiceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Agent");

                    b.Navigation("FaceTecLiveness3dMonthlyUserSubject");

                    b.Navigation("Invoice");

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.TransactionMetadata", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.Transaction", "Transaction")
                        .WithMany()
                        .HasForeignKey("TransactionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Transaction");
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
                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioAuthenticationSession", b =>
                {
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

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioIdentificationSession", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.FaceTecAbisMatch", "BestMatch")
                        .WithMany()
                        .HasForeignKey("BestMatchId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSubject", "IdentifiedSubject")
                        .WithMany("Identifications")
                        .HasForeignKey("IdentifiedSubjectId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.Navigation("BestMatch");

                    b.Navigation("IdentifiedSubject");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.VideoIdentificationSession", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSessionDataBlob", "QualityCheckVideo")
                        .WithMany()
                        .HasForeignKey("QualityCheckVideoId");

                    b.Navigation("QualityCheckVideo");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Agent", b =>
                {
                    b.Navigation("AppSubscriptions");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioEnrollmentBatch", b =>
                {
                    b.Navigation("Entries");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioEnrollmentBatchEntry", b =>
                {
                    b.Navigation("Failure");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioIdentificationDocument", b =>
                {
                    b.Navigation("CurrentOf");

                    b.Navigation("FaceMatchingSessions");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioSession", b =>
                {
                    b.Navigation("Connections");

                    b.Navigation("DataBlobs");

                    b.Navigation("DatavalidSessions");

                    b.Navigation("FaceTecAbisMatches");

                    b.Navigation("FaceTecSessions");

                    b.Navigation("FortFaceSessions");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioSessionDataBlob", b =>
                {
                    b.Navigation("OfDatavalidSession");

                    b.Navigation("OfFortFaceSession");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioSubject", b =>
                {
                    b.Navigation("Authentications");

                    b.Navigation("Enrollments");

                    b.Navigation("FaceImages");

                    b.Navigation("FaceTecAbisRecords");

                    b.Navigation("FaceTecSubject");

                    b.Navigation("IdentificationDocuments");

                    b.Navigation("Identifications");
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

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecAbisDatabase", b =>
                {
                    b.Navigation("Records");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecAbisRecord", b =>
                {
                    b.Navigation("Matches");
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

                    b.Navigation("LaunchInfo");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecSubject", b =>
                {
                    b.Navigation("Authentications");

                    b.Navigation("FaceMaps");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Invoice", b =>
                {
                    b.Navigation("Transactions");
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
                    b.Navigation("FaceTecAbisDatabases");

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

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Transaction", b =>
                {
                    b.Navigation("FaceTecAttempts");

                    b.Navigation("FaceTecLiveness3dMonthlySessions");

                    b.Navigation("FaceTecSessions");
                });
#pragma warning restore 612, 618
        }
    }
}
