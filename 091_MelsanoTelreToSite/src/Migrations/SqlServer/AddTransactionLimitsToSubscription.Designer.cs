#pragma warning disable 168
#pragma warning disable 169
#pragma warning disable 219
#pragma warning disable 1591

using Microsoft.EntityFrameworkCore;

namespace Melsano.TelreTo.Site.Migrations.SqlServer
{
    public partial class AddTransactionLimitsToSubscription : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(Microsoft.EntityFrameworkCore.ModelBuilder modelBuilder)
        {
modelBuilder
                .HasAnnotation("ProductVersion", "8.0.13")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            Microsoft.EntityFrameworkCore.SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder, 1L, 1);

modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Agent", b =>
                {
                    b.Property<System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("DefaultDocumentMetadataJson")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Discriminator")
                        .IsRequired()
                        .HasMaxLength(13)
                        .HasColumnType("nvarchar(13)");

                    b.Property<bool>("IsLocked")
                        .HasColumnType("bit");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("NormalizedName")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<int>("RootRoleFlags")
                        .HasColumnType("int");

                    b.HasKey("Id");

                    b.ToTable("Agents", (string)null);

                    b.HasDiscriminator().HasValue("Agent");

                    b.UseTphMappingStrategy();
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.ApplicationKey", b =>
                {
                    b.Property<System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.Guid>("ApplicationId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("CertificateThumbprint")
                        .HasMaxLength(40)
                        .HasColumnType("nvarchar(40)");

                    b.Property<System.DateTime>("DateCreatedUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.DateTime>("DateExpiresUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("Hash")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<bool>("IsDeleted")
                        .HasColumnType("bit");

                    b.HasKey("Id");

                    b.HasIndex("ApplicationId");

                    b.ToTable("ApplicationKeys", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioEnrollmentBatch", b =>
                {
                    b.Property<System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("AbortReasonCode")
                        .HasMaxLength(3)
                        .HasColumnType("nvarchar(3)");

                    b.Property<bool>("CheckLiveness2d")
                        .HasColumnType("bit");

                    b.Property<System.Guid>("CreatedById")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.DateTime>("CsvReportBlobDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.Guid?>("CsvReportBlobId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("CsvReportJobId")
                        .HasMaxLength(36)
                        .HasColumnType("nvarchar(36)");

                    b.Property<System.DateTime>("DateCreatedUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.DateTime>("DateEndedUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("FileDigest")
                        .HasMaxLength(64)
                        .HasColumnType("nvarchar(64)");

                    b.Property<long>("FileLength")
                        .HasColumnType("bigint");

                    b.Property<string>("FileName")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<bool>("OverrideIfAlreadyEnrolled")
                        .HasColumnType("bit");

                    b.Property<string>("StateCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("nvarchar(3)");

                    b.Property<System.Guid>("SubscriptionId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("CreatedById");

                    b.HasIndex("DateCreatedUtc");

                    b.HasIndex("FileName");

                    b.HasIndex(new[] { "SubscriptionId", "DateCreatedUtc" });

                    b.HasIndex(new[] { "SubscriptionId", "FileName" });

                    b.ToTable("BioEnrollmentBatches", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioEnrollmentBatchEntry", b =>
                {
                    b.Property<System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.Guid>("BatchId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("ContentType")
                        .HasMaxLength(256)
                        .HasColumnType("nvarchar(256)");

                    b.Property<System.DateTime>("DateModifiedUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.DateTime>("DateProcessedUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.Guid?>("EnrollmentId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<long>("Length")
                        .HasColumnType("bigint");

                    b.Property<string>("Path")
                        .HasMaxLength(1024)
                        .HasColumnType("nvarchar(1024)");

                    b.Property<string>("PathDigest")
                        .HasMaxLength(64)
                        .HasColumnType("nvarchar(64)");

                    b.Property<string>("SubjectIdentifier")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.HasKey("Id");

                    b.HasIndex("EnrollmentId");

                    b.HasIndex(new[] { "BatchId", "DateProcessedUtc" });

                    b.HasIndex(new[] { "BatchId", "SubjectIdentifier" });

                    b.ToTable("BioEnrollmentBatchEntries", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioEnrollmentBatchEntryFailure", b =>
                {
                    b.Property<System.Guid>("EntryId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Details")
                        .HasMaxLength(1024)
                        .HasColumnType("nvarchar(1024)");

                    b.Property<string>("ErrorCode")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("FailureCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("nvarchar(3)");

                    b.HasKey("EntryId");

                    b.ToTable("BioEnrollmentBatchEntriesFailures", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioIdentificationDocument", b =>
                {
                    b.Property<System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.DateTime>("DateEnrolledUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.Guid>("EnrollmentId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<bool>("MatchedSubjectFace")
                        .HasColumnType("bit");

                    b.Property<System.Guid>("SubjectId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("EnrollmentId");

                    b.HasIndex("SubjectId");

                    b.ToTable("BioIdentificationDocuments", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioSession", b =>
                {
                    b.Property<System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("AbortReasonCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("nchar(8)")
                        .IsFixedLength();

                    b.Property<System.Guid?>("AgentId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.DateTime>("DateCompletedUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.DateTime>("DateCreatedUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.DateTime>("DateEndedUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.DateTime>("DateExpiredUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.DateTime>("DateStartedUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("IdentificationDocumentProviderCode")
                        .HasMaxLength(8)
                        .HasColumnType("nvarchar(8)");

                    b.Property<string>("InteractionMethodCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("nvarchar(8)");

                    b.Property<bool?>("MatchFaceToDocument")
                        .HasColumnType("bit");

                    b.Property<int?>("MatchFaceToDocumentMatchedLevel")
                        .HasColumnType("int");

                    b.Property<int?>("MatchFaceToDocumentMinLevel")
                        .HasColumnType("int");

                    b.Property<string>("PlatformPreferenceCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("nchar(3)")
                        .IsFixedLength();

                    b.Property<int>("ResultBlobVersion")
                        .HasColumnType("int");

                    b.Property<string>("ReturnUrl")
                        .HasMaxLength(1024)
                        .HasColumnType("nvarchar(1024)");

                    b.Property<string>("SubjectIdentifier")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<System.Guid>("SubscriptionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<bool>("Success")
                        .HasColumnType("bit");

                    b.Property<string>("TrustedOrigin")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("nvarchar(8)");

                    b.HasKey("Id");

                    b.HasIndex("AgentId");

                    b.HasIndex("DateCreatedUtc");

                    b.HasIndex("DateStartedUtc")
                        .HasDatabaseName("IX_BioSessions_DateStartedUtc_Open")
                        .HasFilter("\"DateExpiredUtc\" <= '0001-01-01' AND \"DateEndedUtc\" <= '0001-01-01' AND \"DateStartedUtc\" > '0001-01-01'");

                    b.HasIndex("DateCreatedUtc", "Id")
                        .HasDatabaseName("IX_BioSessions_DateCreatedUtc_Open")
                        .HasFilter("\"DateExpiredUtc\" <= '0001-01-01' AND \"DateEndedUtc\" <= '0001-01-01' AND \"DateStartedUtc\" <= '0001-01-01'");

                    b.HasIndex(new[] { "SubscriptionId", "DateCreatedUtc" });

                    b.HasIndex(new[] { "SubscriptionId", "SubjectIdentifier" });

                    b.HasIndex(new[] { "TypeCode", "DateCreatedUtc" });

                    b.HasIndex(new[] { "SubscriptionId", "SubjectIdentifier", "DateCreatedUtc" });

                    b.HasIndex(new[] { "SubscriptionId", "TypeCode", "DateCreatedUtc" });

                    b.HasIndex(new[] { "SubscriptionId", "SubjectIdentifier", "TypeCode", "DateCreatedUtc" });

                    b.ToTable("BioSessions", (string)null);

                    b.HasDiscriminator<string>("TypeCode").HasValue("BioSession");

                    b.UseTphMappingStrategy();
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioSessionConnection", b =>
                {
                    b.Property<System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("IPAddress")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)")
                        .HasColumnName("IpAddress");

                    b.Property<bool>("Initialized")
                        .HasColumnType("bit");

                    b.Property<System.DateTime>("LastHeartbeatUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("PlatformCode")
                        .HasMaxLength(4)
                        .HasColumnType("nvarchar(4)");

                    b.Property<System.Guid>("SessionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("nvarchar(3)");

                    b.HasKey("Id");

                    b.HasIndex("SessionId");

                    b.ToTable("BioSessionConnections", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioSessionDataBlob", b =>
                {
                    b.Property<System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("ContentType")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("nvarchar(255)");

                    b.Property<System.DateTime>("DateCreatedUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("EncryptedContentDigest")
                        .HasMaxLength(64)
                        .HasColumnType("nvarchar(64)");

                    b.Property<int?>("EncryptedContentLength")
                        .HasColumnType("int");

                    b.Property<bool?>("Liveness2dPass")
                        .HasColumnType("bit");

                    b.Property<int?>("MatchLevel")
                        .HasColumnType("int");

                    b.Property<string>("RawContentDigest")
                        .HasMaxLength(64)
                        .HasColumnType("nvarchar(64)");

                    b.Property<int?>("RawContentLength")
                        .HasColumnType("int");

                    b.Property<System.Guid>("SessionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("nvarchar(8)");

                    b.Property<int>("Version")
                        .HasColumnType("int");

                    b.HasKey("Id");

                    b.HasIndex("SessionId");

                    b.ToTable("BioSessionDataBlobs", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioSubject", b =>
                {
                    b.Property<System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.Guid?>("CurrentFaceId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.Guid?>("CurrentIdentificationDocumentId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.DateTime>("DateCreatedUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.DateTime?>("DateDeletedUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("Identifier")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("IdentifierFormatCode")
                        .HasMaxLength(5)
                        .HasColumnType("nvarchar(5)");

                    b.Property<System.Guid>("SubscriptionId")
                        .HasColumnType("uniqueidentifier");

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
                    b.Property<System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("BlobContentType")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("nvarchar(255)");

                    b.Property<int>("BlobVersion")
                        .HasColumnType("int");

                    b.Property<System.DateTime>("DateCreatedUtc")
                        .HasColumnType("datetime2");

                    b.Property<int?>("LowQualitySelfMatchLevel")
                        .HasColumnType("int");

                    b.Property<System.Guid?>("OriginSessionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<int?>("SelfMatchLevel")
                        .HasColumnType("int");

                    b.Property<System.Guid>("SubjectId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("OriginSessionId");

                    b.HasIndex("SubjectId");

                    b.ToTable("BioSubjectFaceImages", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Certificate", b =>
                {
                    b.Property<System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Email")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("Issuer")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("IssuerDN")
                        .IsRequired()
                        .HasMaxLength(1024)
                        .HasColumnType("nvarchar(1024)");

                    b.Property<string>("Organization")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("OrganizationIdentifier")
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)");

                    b.Property<string>("Subject")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("SubjectDN")
                        .IsRequired()
                        .HasMaxLength(1024)
                        .HasColumnType("nvarchar(1024)");

                    b.Property<string>("SubjectIdentifier")
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)");

                    b.Property<string>("ThumbprintSha1")
                        .IsRequired()
                        .HasMaxLength(40)
                        .HasColumnType("nvarchar(40)");

                    b.Property<string>("ThumbprintSha256")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("nvarchar(64)");

                    b.Property<System.DateTime>("ValidityEndUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.DateTime>("ValidityStartUtc")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("ThumbprintSha256")
                        .IsUnique();

                    b.ToTable("Certificates", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.DataMigrationLog", b =>
                {
                    b.Property<string>("MigrationId")
                        .HasMaxLength(150)
                        .HasColumnType("nvarchar(150)");

                    b.Property<string>("ProductVersion")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("nvarchar(32)");

                    b.HasKey("MigrationId");

                    b.ToTable("DataMigrationsHistory", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.DatavalidSession", b =>
                {
                    b.Property<System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.Guid>("BioSessionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Cpf")
                        .IsRequired()
                        .HasMaxLength(11)
                        .HasColumnType("nvarchar(11)");

                    b.Property<bool?>("FaceBiometricsAvailable")
                        .HasColumnType("bit");

                    b.Property<float?>("FaceBiometricsSimilarity")
                        .HasColumnType("real");

                    b.Property<int?>("HttpErrorCode")
                        .HasColumnType("int");

                    b.Property<System.Guid?>("PreparedImageId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<bool>("Processed")
                        .HasColumnType("bit");

                    b.Property<bool>("TimedOut")
                        .HasColumnType("bit");

                    b.Property<System.Guid?>("TransactionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Violations")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.HasKey("Id");

                    b.HasIndex("BioSessionId");

                    b.HasIndex("PreparedImageId")
                        .IsUnique()
                        .HasFilter("[PreparedImageId] IS NOT NULL");

                    b.HasIndex("TransactionId");

                    b.ToTable("DatavalidSessions", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Document", b =>
                {
                    b.Property<System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.DateTime?>("AvailableUntilUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("CmsSignatureOptionsJson")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("ContentType")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<System.DateTime>("DateCreatedUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("FileName")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<System.Guid?>("LastSignatureId")
                        .IsConcurrencyToken()
                        .HasColumnType("uniqueidentifier");

                    b.Property<long>("Length")
                        .HasColumnType("bigint");

                    b.Property<string>("MarkedFileDigest")
                        .HasMaxLength(64)
                        .HasColumnType("nvarchar(64)");

                    b.Property<long?>("MarkedFileLength")
                        .HasColumnType("bigint");

                    b.Property<string>("PdfSignatureOptionsJson")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("PdfSignatureVisualRepImageThumbprint")
                        .HasMaxLength(64)
                        .HasColumnType("nvarchar(64)");

                    b.Property<string>("SignatureTypeCode")
                        .IsRequired()
                        .HasMaxLength(1)
                        .HasColumnType("nvarchar(1)");

                    b.Property<long>("SignedFileLength")
                        .HasColumnType("bigint");

                    b.Property<int>("SignerModelsVersion")
                        .HasColumnType("int");

                    b.Property<System.Guid>("SubscriptionId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("DateCreatedUtc");

                    b.HasIndex("LastSignatureId");

                    b.HasIndex("MarkedFileDigest")
                        .IsUnique()
                        .HasFilter("[MarkedFileDigest] IS NOT NULL");

                    b.HasIndex("SubscriptionId");

                    b.HasIndex(new[] { "SubscriptionId", "DateCreatedUtc" });

                    b.ToTable("Documents", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.DocumentKey", b =>
                {
                    b.Property<System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.DateTime>("DateCreatedUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.Guid?>("DocumentId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.Guid>("SubscriptionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Value")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("nvarchar(32)");

                    b.HasKey("Id");

                    b.HasIndex("DocumentId")
                        .IsUnique()
                        .HasFilter("[DocumentId] IS NOT NULL");

                    b.HasIndex("SubscriptionId");

                    b.HasIndex("Value")
                        .IsUnique();

                    b.ToTable("DocumentKeys", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.DocumentKeyProvisionalMetadata", b =>
                {
                    b.Property<System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.Guid>("DocumentKeyId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("Value")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("nvarchar(500)");

                    b.HasKey("Id");

                    b.HasIndex("DocumentKeyId");

                    b.HasIndex("Name");

                    b.ToTable("DocumentKeyProvisionalMetadata", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.DocumentMetadata", b =>
                {
                    b.Property<System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.Guid>("DocumentId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("Value")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("nvarchar(500)");

                    b.HasKey("Id");

                    b.HasIndex("DocumentId");

                    b.HasIndex("Name");

                    b.ToTable("DocumentMetadata", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.EventNotification", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    Microsoft.EntityFrameworkCore.SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"), 1L, 1);

                    b.Property<System.DateTime>("DateUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("Name")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.HasKey("Id");

                    b.ToTable("EventNotifications", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecAbisDatabase", b =>
                {
                    b.Property<System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.DateTime>("DateCreatedUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.DateTime?>("DateInitializedUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.Guid>("SubscriptionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("nvarchar(8)");

                    b.HasKey("Id");

                    b.HasAlternateKey("SubscriptionId", "TypeCode");

                    b.ToTable("FaceTecAbisDatabases", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecAbisMatch", b =>
                {
                    b.Property<System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.Guid>("BioSessionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.DateTime>("DateUtc")
                        .HasColumnType("datetime2");

                    b.Property<int>("MatchLevel")
                        .HasColumnType("int");

                    b.Property<System.Guid>("RecordId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("BioSessionId");

                    b.HasIndex("RecordId");

                    b.ToTable("FaceTecAbisMatches", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecAbisRecord", b =>
                {
                    b.Property<System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.Guid?>("BioSubjectId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.Guid>("DatabaseId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.DateTime?>("DateEnrolledUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.Guid>("EnrollmentSessionId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("BioSubjectId");

                    b.HasIndex("DatabaseId");

                    b.HasIndex("EnrollmentSessionId");

                    b.ToTable("FaceTecAbisRecords", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecAttempt", b =>
                {
                    b.Property<System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.DateTime>("DateUtc")
                        .HasColumnType("datetime2");

                    b.Property<byte[]>("FaceScanHash")
                        .IsFixedLength()
                        .HasMaxLength(32)
                        .HasColumnType("binary(32)");

                    b.Property<bool>("HasLegacyRawResponseBlob")
                        .HasColumnType("bit");

                    b.Property<byte[]>("IdScanHash")
                        .IsFixedLength()
                        .HasMaxLength(32)
                        .HasColumnType("binary(32)");

                    b.Property<int>("JsonStorageBlobVersion")
                        .HasColumnType("int");

                    b.Property<System.Guid?>("ServerSessionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.Guid>("SessionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<bool>("Success")
                        .HasColumnType("bit");

                    b.Property<System.Guid?>("TransactionId")
                        .HasColumnType("uniqueidentifier");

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
                    b.Property<System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<byte[]>("PublicKey")
                        .IsRequired()
                        .HasMaxLength(300)
                        .HasColumnType("varbinary(300)");

                    b.Property<string>("Thumbprint")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("nvarchar(64)");

                    b.HasKey("Id");

                    b.HasIndex("Thumbprint")
                        .IsUnique();

                    b.ToTable("FaceTecEncryptionKeys", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecFaceMap", b =>
                {
                    b.Property<System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.DateTime>("DateCreatedUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.Guid?>("EncryptionKeyId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<bool>("HasBlob")
                        .HasColumnType("bit");

                    b.Property<System.Guid>("SubjectId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("EncryptionKeyId");

                    b.HasIndex("SubjectId");

                    b.ToTable("FaceTecFaceMaps", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecMongoSession", b =>
                {
                    b.Property<System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.DateTime>("CallDataDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("CallDataPath")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<System.DateTime>("DateLoadedUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.DateTime>("DateMigratedUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("ExternalDatabaseRefId")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<System.Guid?>("MigratedAttemptId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("MongoIdStr")
                        .IsRequired()
                        .HasMaxLength(24)
                        .HasColumnType("nchar(24)")
                        .IsFixedLength();

                    b.Property<System.Guid>("SubscriptionId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("MigratedAttemptId");

                    b.HasIndex("SubscriptionId", "ExternalDatabaseRefId");

                    b.HasIndex("SubscriptionId", "MongoIdStr")
                        .IsUnique();

                    b.HasIndex("SubscriptionId", "MigratedAttemptId", "CallDataPath", "MongoIdStr");

                    b.ToTable("FaceTecMongoSessions", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecSession", b =>
                {
                    b.Property<System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("AppId")
                        .HasMaxLength(300)
                        .HasColumnType("nvarchar(300)");

                    b.Property<System.Guid?>("AuthenticationSubjectId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.Guid>("BioSessionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("ClientIpAddress")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("CoreServerSdkVersion")
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)");

                    b.Property<string>("CustomServerSdkVersion")
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)");

                    b.Property<System.DateTime>("DateStartedUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.DateTime>("DateSucceededUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("DeviceModel")
                        .HasMaxLength(500)
                        .HasColumnType("nvarchar(500)");

                    b.Property<string>("DeviceSdkVersion")
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)");

                    b.Property<System.Guid?>("EncryptionKeyId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("IdScanFailureCode")
                        .IsRequired()
                        .HasMaxLength(5)
                        .HasColumnType("nchar(5)")
                        .IsFixedLength();

                    b.Property<string>("InstallationId")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<System.Guid?>("Liveness3dMonthlyUserTransactionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<bool>("MigratedFromMongo")
                        .HasColumnType("bit");

                    b.Property<System.Guid?>("ParentId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Platform")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<System.Guid?>("TransactionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("nvarchar(8)");

                    b.Property<string>("UserAgent")
                        .HasMaxLength(500)
                        .HasColumnType("nvarchar(500)");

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
                    b.Property<System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.Guid>("BioSubjectId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.Guid?>("CurrentFaceMapId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.Guid?>("CurrentLiveness3dMonthlyUserTransactionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.DateTime>("DateUpdatedUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.Guid>("EnrollmentId")
                        .HasColumnType("uniqueidentifier");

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
                    b.Property<System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.DateTime>("DateUtc")
                        .HasColumnType("datetime2");

                    b.Property<int>("DurationMs")
                        .HasColumnType("int");

                    b.Property<string>("Exception")
                        .HasMaxLength(500)
                        .HasColumnType("nvarchar(500)");

                    b.Property<string>("Response")
                        .HasMaxLength(500)
                        .HasColumnType("nvarchar(500)");

                    b.Property<int>("ResponseStatusCode")
                        .HasColumnType("int");

                    b.Property<System.Guid>("SubscriptionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<bool>("Success")
                        .HasColumnType("bit");

                    b.HasKey("Id");

                    b.HasIndex("SubscriptionId");

                    b.ToTable("FileValidationLog", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FortFaceSession", b =>
                {
                    b.Property<System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("ActionCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("nvarchar(3)");

                    b.Property<System.Guid>("BioSessionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("ContextCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("nvarchar(3)");

                    b.Property<System.DateTime>("DateCompletedUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.DateTime>("DateStartedUtc")
                        .HasColumnType("datetime2");

                    b.Property<bool?>("FaceOcclusionDetected")
                        .HasColumnType("bit");

                    b.Property<int?>("FaceSelfMatchLevel")
                        .HasColumnType("int");

                    b.Property<bool?>("FaceSelfMatchSuccess")
                        .HasColumnType("bit");

                    b.Property<bool>("Forbidden")
                        .HasColumnType("bit");

                    b.Property<int?>("IdentityRank")
                        .HasColumnType("int");

                    b.Property<int>("JsonStorageBlobVersion")
                        .HasColumnType("int");

                    b.Property<System.Guid?>("PreparedFaceIdentityVerificationImageId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("ProtectedSessionToken")
                        .HasMaxLength(1024)
                        .HasColumnType("nvarchar(1024)");

                    b.Property<string>("ProviderSessionId")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<bool>("Success")
                        .HasColumnType("bit");

                    b.Property<System.Guid?>("TransactionId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("BioSessionId");

                    b.HasIndex("PreparedFaceIdentityVerificationImageId")
                        .IsUnique()
                        .HasFilter("[PreparedFaceIdentityVerificationImageId] IS NOT NULL");

                    b.HasIndex("TransactionId");

                    b.ToTable("FortFaceSessions", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Invoice", b =>
                {
                    b.Property<System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<int>("EndDateOffsetMinutes")
                        .HasColumnType("int");

                    b.Property<System.DateTime>("EndDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<int?>("OneLiveness3dPerMonth")
                        .IsConcurrencyToken()
                        .HasColumnType("int");

                    b.Property<string>("ProcessingStateCode")
                        .IsConcurrencyToken()
                        .IsRequired()
                        .HasMaxLength(5)
                        .HasColumnType("nvarchar(5)");

                    b.Property<int>("StartDateOffsetMinutes")
                        .HasColumnType("int");

                    b.Property<System.DateTime>("StartDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.Guid?>("SubscriptionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<int>("TotalTransactions")
                        .IsConcurrencyToken()
                        .HasColumnType("int");

                    b.Property<string>("TransactionCountsJson")
                        .HasColumnType("nvarchar(max)");

                    b.Property<int?>("TwoOrMoreLiveness3dPerMonth")
                        .IsConcurrencyToken()
                        .HasColumnType("int");

                    b.HasKey("Id");

                    b.HasIndex("SubscriptionId", "EndDateUtc");

                    b.HasIndex("SubscriptionId", "StartDateUtc");

                    b.HasIndex("SubscriptionId", "ProcessingStateCode", "EndDateUtc");

                    b.HasIndex("SubscriptionId", "ProcessingStateCode", "StartDateUtc");

                    b.ToTable("Invoices", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.RemoteSignatureState", b =>
                {
                    b.Property<System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.Guid?>("CertificateId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<bool>("CertificateIsPredetermined")
                        .HasColumnType("bit");

                    b.Property<string>("DigestAlgorithmName")
                        .HasMaxLength(10)
                        .HasColumnType("nvarchar(10)");

                    b.Property<string>("Discriminator")
                        .IsRequired()
                        .HasMaxLength(34)
                        .HasColumnType("nvarchar(34)");

                    b.Property<System.DateTime>("KeepUntilUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("SerializedData")
                        .HasColumnType("nvarchar(max)");

                    b.Property<byte[]>("Signature")
                        .HasMaxLength(512)
                        .HasColumnType("varbinary(512)");

                    b.Property<System.Guid>("SubscriptionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<byte[]>("ToSignHash")
                        .HasMaxLength(64)
                        .HasColumnType("varbinary(64)");

                    b.HasKey("Id");

                    b.HasIndex("CertificateId");

                    b.HasIndex("SubscriptionId");

                    b.ToTable("RemoteSignatureStates", (string)null);

                    b.HasDiscriminator().HasValue("RemoteSignatureState");

                    b.UseTphMappingStrategy();
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.SecurityContext", b =>
                {
                    b.Property<System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<int>("AdditionalStandardArbitrators")
                        .HasColumnType("int");

                    b.Property<System.DateTime>("DateCreatedUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.DateTime?>("DateDeletedUtc")
                        .HasColumnType("datetime2");

                    b.Property<bool>("IgnoreRevocationStatusUnknown")
                        .HasColumnType("bit");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<System.Guid?>("SubscriptionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.Guid?>("TimestampTierId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("SubscriptionId");

                    b.HasIndex("TimestampTierId");

                    b.ToTable("SecurityContexts", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.SecurityContextItem", b =>
                {
                    b.Property<System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.Guid>("CertificateId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.Guid>("SecurityContextId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("TslUrl")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(1)
                        .HasColumnType("nvarchar(1)");

                    b.HasKey("Id");

                    b.HasIndex("CertificateId");

                    b.HasIndex("SecurityContextId");

                    b.ToTable("SecurityContextItems", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Signature", b =>
                {
                    b.Property<System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.Guid?>("CertificateId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.DateTime?>("DateUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.Guid>("DocumentId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("FileDigest")
                        .HasMaxLength(64)
                        .HasColumnType("nvarchar(64)");

                    b.Property<long>("FileLength")
                        .HasColumnType("bigint");

                    b.Property<System.Guid?>("SessionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("StatusCode")
                        .IsRequired()
                        .HasMaxLength(1)
                        .HasColumnType("nvarchar(1)");

                    b.HasKey("Id");

                    b.HasIndex("CertificateId");

                    b.HasIndex("DocumentId");

                    b.HasIndex("FileDigest")
                        .IsUnique()
                        .HasFilter("[FileDigest] IS NOT NULL");

                    b.HasIndex("SessionId");

                    b.ToTable("Signatures", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.SignaturePendency", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    Microsoft.EntityFrameworkCore.SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"), 1L, 1);

                    b.Property<System.DateTime>("DateUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.Guid>("SignatureId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<byte[]>("SignatureValue")
                        .IsRequired()
                        .HasMaxLength(512)
                        .HasColumnType("varbinary(512)");

                    b.Property<string>("State")
                        .IsRequired()
                        .HasMaxLength(4096)
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("Id");

                    b.HasIndex("SignatureId");

                    b.ToTable("SignaturePendencies", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.SignatureSession", b =>
                {
                    b.Property<System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("AccessLinkFormat")
                        .HasMaxLength(300)
                        .HasColumnType("nvarchar(300)");

                    b.Property<System.Guid?>("CertificateId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("CertificateRequirementsJson")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("CmsSignatureOptionsJson")
                        .HasColumnType("nvarchar(max)");

                    b.Property<System.DateTime?>("DateCompletedUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.DateTime>("DateCreatedUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.DateTime>("DateExpiresUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.DateTime?>("DateSignaturesStartedUtc")
                        .HasColumnType("datetime2");

                    b.Property<bool>("DisableDownloads")
                        .HasColumnType("bit");

                    b.Property<bool>("DisableUploads")
                        .HasColumnType("bit");

                    b.Property<string>("DocumentMetadataJson")
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool>("EnableBackgroundProcessing")
                        .HasColumnType("bit");

                    b.Property<string>("PdfSignatureOptionsJson")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("PdfSignatureVisualRepImageThumbprint")
                        .HasMaxLength(64)
                        .HasColumnType("nvarchar(64)");

                    b.Property<string>("ProtectedCallbackArgument")
                        .HasMaxLength(2048)
                        .HasColumnType("nvarchar(2048)");

                    b.Property<string>("ProtectedReturnUrl")
                        .HasMaxLength(2048)
                        .HasColumnType("nvarchar(2048)");

                    b.Property<System.Guid>("SecurityContextId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("StatusCode")
                        .HasMaxLength(1)
                        .HasColumnType("nvarchar(1)");

                    b.Property<System.Guid>("SubscriptionId")
                        .HasColumnType("uniqueidentifier");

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
                    b.Property<System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.Guid>("CertificateId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.Guid?>("SubscriptionId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("CertificateId");

                    b.HasIndex("SubscriptionId");

                    b.ToTable("SubCAs", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Subscription", b =>
                {
                    b.Property<System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("AcceptableFileNamePatternsJson")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Alias")
                        .HasMaxLength(300)
                        .HasColumnType("nvarchar(300)");

                    b.Property<string>("AllowedBioSubjectIdentifierFormatsStr")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<int>("AssetsVersion")
                        .HasColumnType("int");

                    b.Property<int?>("AuthenticationFaceTecMatch2d2dMinMatchLevel")
                        .HasColumnType("int");

                    b.Property<int?>("AuthenticationFaceTecMatch3d2dMinMatchLevel")
                        .HasColumnType("int");

                    b.Property<bool?>("AuthenticationVerifyFaceIdentityExternallyOnNoMatch")
                        .HasColumnType("bit");

                    b.Property<bool?>("BioIdentificationsEnabled")
                        .HasColumnType("bit");

                    b.Property<string>("BioSessionPageSettingsJson")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("BioSessionPlatformPreferenceCode")
                        .HasMaxLength(3)
                        .HasColumnType("nvarchar(3)");

                    b.Property<string>("BioSessionReturnUrlAuthorityWhitelist")
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool?>("CanPerformBioSessions")
                        .HasColumnType("bit");

                    b.Property<bool>("CanUseFaceTecProxy")
                        .HasColumnType("bit");

                    b.Property<bool?>("CanUseVideoIdentifications")
                        .HasColumnType("bit");

                    b.Property<string>("DarkLogoJson")
                        .HasColumnType("nvarchar(max)");

                    b.Property<float?>("DatavalidGoodMatchMinLevel")
                        .HasColumnType("real");

                    b.Property<float?>("DatavalidUncertainMatchMinLevel")
                        .HasColumnType("real");

                    b.Property<string>("DateTimeSettingsJson")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("DefaultDocumentMetadataJson")
                        .HasColumnType("nvarchar(max)");

                    b.Property<System.Guid?>("DefaultSecurityContextId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<bool?>("DefaultVerifyFaceIdentityExternally")
                        .HasColumnType("bit");

                    b.Property<int?>("DocumentFaceMatch2d2dMinMatchLevel")
                        .HasColumnType("int");

                    b.Property<int?>("DocumentFaceMatch3d2dMinMatchLevel")
                        .HasColumnType("int");

                    b.Property<string>("DocumentKeyTypeCode")
                        .HasMaxLength(8)
                        .HasColumnType("nvarchar(8)");

                    b.Property<int?>("Enrollment2dValidationFaceTecMinMatchLevel")
                        .HasColumnType("int");

                    b.Property<bool?>("EnrollmentIdentifyDuplicates")
                        .HasColumnType("bit");

                    b.Property<string>("FaceIdentityVerificationProviderCode")
                        .HasMaxLength(5)
                        .HasColumnType("nvarchar(5)");

                    b.Property<string>("FileValidationApiSettingsJson")
                        .HasColumnType("nvarchar(max)");

                    b.Property<int?>("FortFaceGoodMatchMinRank")
                        .HasColumnType("int");

                    b.Property<int?>("FortFaceUncertainMatchMinRank")
                        .HasColumnType("int");

                    b.Property<bool?>("IgnoreRevocationStatusUnknownByDefault")
                        .HasColumnType("bit");

                    b.Property<System.DateTime?>("InvoicingStartDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<bool>("IsDeleted")
                        .HasColumnType("bit");

                    b.Property<System.DateTime>("LastInvoicingCompleteDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.DateTime>("LastInvoicingLockDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.Guid?>("LastInvoicingLockId")
                        .IsConcurrencyToken()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("LightLogoJson")
                        .HasColumnType("nvarchar(max)");

                    b.Property<int?>("MinDaysToExtendArchivalSignature")
                        .HasColumnType("int");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(300)
                        .HasColumnType("nvarchar(300)");

                    b.Property<string>("NormalizedName")
                        .HasMaxLength(300)
                        .HasColumnType("nvarchar(300)");

                    b.Property<System.Guid?>("ParentSubscriptionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<double?>("PdfLeftMargin")
                        .HasColumnType("float");

                    b.Property<string>("PdfMarkingPolicyCode")
                        .HasMaxLength(1)
                        .HasColumnType("nvarchar(1)");

                    b.Property<double?>("PdfQRCodeMargin")
                        .HasColumnType("float");

                    b.Property<double?>("PdfQRCodeSize")
                        .HasColumnType("float");

                    b.Property<double?>("PdfTopMargin")
                        .HasColumnType("float");

                    b.Property<string>("PdfWatermarkBackgroundColor")
                        .HasMaxLength(8)
                        .HasColumnType("nvarchar(8)");

                    b.Property<double?>("PdfWatermarkBackgroundOpacity")
                        .HasColumnType("float");

                    b.Property<string>("PdfWatermarkImageJson")
                        .HasColumnType("nvarchar(max)");

                    b.Property<double?>("PdfWhiteOverlayOpacity")
                        .HasColumnType("float");

                    b.Property<string>("PreferredFaceCaptureProviderCode")
                        .HasMaxLength(8)
                        .HasColumnType("nvarchar(8)");

                    b.Property<string>("RestrictedTimestampTiersAllowedStr")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Theme")
                        .HasMaxLength(3)
                        .HasColumnType("nvarchar(3)");

                    b.Property<string>("TransactionLimitsJson")
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool?>("UseLowQualityFaceAuthentication")
                        .HasColumnType("bit");

                    b.Property<string>("WebhookSettingsJson")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("Id");

                    b.HasIndex("DefaultSecurityContextId");

                    b.HasIndex("LastInvoicingCompleteDateUtc");

                    b.HasIndex("ParentSubscriptionId")
                        .IsUnique()
                        .HasFilter("[ParentSubscriptionId] IS NOT NULL");

                    b.ToTable("Subscriptions", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.SubscriptionAccess", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    Microsoft.EntityFrameworkCore.SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"), 1L, 1);

                    b.Property<System.Guid>("AgentId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<int>("RoleFlags")
                        .HasColumnType("int");

                    b.Property<System.Guid>("SubscriptionId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("SubscriptionId");

                    b.HasIndex("AgentId", "SubscriptionId")
                        .IsUnique();

                    b.ToTable("SubscriptionAccess", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.TimestampProvider", b =>
                {
                    b.Property<System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("DisplayName")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.HasKey("Id");

                    b.ToTable("TimestampProviders", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.TimestampProviderCall", b =>
                {
                    b.Property<System.Guid>("RequestId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<byte>("Index")
                        .HasColumnType("tinyint");

                    b.Property<System.DateTime>("DateUtc")
                        .HasColumnType("datetime2");

                    b.Property<int>("DurationMS")
                        .HasColumnType("int");

                    b.Property<string>("Exception")
                        .HasMaxLength(1024)
                        .HasColumnType("nvarchar(1024)");

                    b.Property<int?>("HttpStatusCode")
                        .HasColumnType("int");

                    b.Property<System.Guid>("ProviderId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<bool>("RawResponseStored")
                        .HasColumnType("bit");

                    b.Property<bool>("Success")
                        .HasColumnType("bit");

                    b.Property<int?>("TspFailure")
                        .HasColumnType("int");

                    b.Property<int?>("TspStatusCode")
                        .HasColumnType("int");

                    b.Property<string>("TspStatusString")
                        .HasMaxLength(1024)
                        .HasColumnType("nvarchar(1024)");

                    b.HasKey("RequestId", "Index");

                    b.HasIndex("ProviderId", "DateUtc");

                    b.ToTable("TimestampProviderCalls", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.TimestampRequest", b =>
                {
                    b.Property<System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<long?>("BlobDateTag")
                        .HasColumnType("bigint");

                    b.Property<System.DateTime>("DateUtc")
                        .HasColumnType("datetime2");

                    b.Property<byte[]>("DigestValue")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("varbinary(64)");

                    b.Property<int>("DurationMS")
                        .HasColumnType("int");

                    b.Property<System.Guid?>("SubscriptionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<bool>("Success")
                        .HasColumnType("bit");

                    b.Property<System.Guid>("TierId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("SubscriptionId", "DateUtc");

                    b.HasIndex("TierId", "DateUtc");

                    b.ToTable("TimestampRequests", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.TimestampTier", b =>
                {
                    b.Property<System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("DisplayName")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<bool>("Restricted")
                        .HasColumnType("bit");

                    b.HasKey("Id");

                    b.ToTable("TimestampTiers", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Transaction", b =>
                {
                    b.Property<System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.Guid?>("AgentId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.DateTime>("DateUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("Details")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("FaceTecLiveness3dMonthlyUserLatestInstallationId")
                        .HasMaxLength(40)
                        .HasColumnType("nvarchar(40)");

                    b.Property<System.Guid?>("FaceTecLiveness3dMonthlyUserSubjectId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.Guid>("InvoiceId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.Guid>("SubscriptionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("nvarchar(8)");

                    b.Property<string>("TypeDiscriminator")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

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
                    b.Property<System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<System.Guid>("TransactionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Value")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("nvarchar(500)");

                    b.HasKey("Id");

                    b.HasIndex("Name");

                    b.HasIndex("TransactionId");

                    b.ToTable("TransactionMetadata", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.UsedNonce", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    Microsoft.EntityFrameworkCore.SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"), 1L, 1);

                    b.Property<System.DateTime>("KeepUntilUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("Value")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("nvarchar(32)");

                    b.HasKey("Id");

                    b.HasIndex("Value")
                        .IsUnique();

                    b.ToTable("UsedNonces", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.WebhookNotification", b =>
                {
                    b.Property<System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<int>("Attempts")
                        .HasColumnType("int");

                    b.Property<System.DateTime>("DateEmittedUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.DateTime>("DateLastAttemptUtc")
                        .HasColumnType("datetime2");

                    b.Property<System.Guid>("EntityId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("EntityTypeCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("nvarchar(3)");

                    b.Property<System.Guid>("LastErrorResponseBlobId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<int>("LastResponseStatusCode")
                        .HasColumnType("int");

                    b.Property<int>("LastResponseTimeMilliseconds")
                        .HasColumnType("int");

                    b.Property<bool>("Notified")
                        .HasColumnType("bit");

                    b.Property<System.Guid>("SubscriptionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("nvarchar(8)");

                    b.HasKey("Id");

                    b.HasIndex("SubscriptionId");

                    b.ToTable("WebhookNotifications", (string)null);
                });

            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Event<Melsano.TelreTo.Site.Entities.Subscription, Melsano.TelreTo.Site.Entities.Agent, Melsano.TelreTo.Site.Entities.SubscriptionAccess, Melsano.TelreTo.Api.EventTypes, Melsano.TelreTo.Api.EntityTypes, Melsano.TelreTo.Api.Roles, Melsano.TelreTo.Api.RootRoles>", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    Microsoft.EntityFrameworkCore.SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"), 1L, 1);

                    b.Property<System.Guid?>("AgentId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.DateTime>("DateUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("Details")
                        .HasMaxLength(1024)
                        .HasColumnType("nvarchar(1024)");

                    b.Property<System.Guid>("EntityId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("EntityTypeCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("nvarchar(3)");

                    b.Property<string>("RemoteIPAddress")
                        .HasMaxLength(40)
                        .HasColumnType("nvarchar(40)");

                    b.Property<int?>("RemotePort")
                        .HasColumnType("int");

                    b.Property<System.Guid?>("SubscriptionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("nvarchar(8)");

                    b.HasKey("Id");

                    b.HasIndex("AgentId");

                    b.HasIndex("SubscriptionId");

                    b.HasIndex("EntityTypeCode", "EntityId");

                    b.ToTable("Events", (string)null);
                });

            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Invite<Melsano.TelreTo.Site.Entities.Subscription, Melsano.TelreTo.Site.Entities.Agent, Melsano.TelreTo.Site.Entities.SubscriptionAccess, Melsano.TelreTo.Api.Authorization.AuthorizationData, Melsano.TelreTo.Api.Authorization.RootAuthorizationData, Melsano.TelreTo.Api.EntityTypes, Melsano.TelreTo.Api.Roles, Melsano.TelreTo.Api.RootRoles>", b =>
                {
                    b.Property<System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("AccessJson")
                        .HasColumnType("nvarchar(max)");

                    b.Property<System.Guid>("AgentId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("ClaimCode")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("EmailAddress")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<System.Guid?>("SubscriptionId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("AgentId");

                    b.HasIndex("ClaimCode")
                        .IsUnique();

                    b.HasIndex("SubscriptionId");

                    b.ToTable("Invites", (string)null);
                });

            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Server", b =>
                {
                    b.Property<System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("FailedHealthCheck")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("nchar(100)")
                        .IsFixedLength();

                    b.Property<bool>("IsHealthy")
                        .HasColumnType("bit");

                    b.Property<System.DateTime>("LastHeartbeatUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(300)
                        .HasColumnType("nvarchar(300)");

                    b.Property<System.DateTime>("StartDateUtc")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("LastHeartbeatUtc");

                    b.ToTable("Servers", (string)null);
                });

            modelBuilder.Entity("Melsano.Spa.Engine.Entities.VerifiedChallenge", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    Microsoft.EntityFrameworkCore.SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"), 1L, 1);

                    b.Property<System.DateTime>("DateVerifiedUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("NonceDigest")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("nvarchar(32)");

                    b.HasKey("Id");

                    b.ToTable("VerifiedChallenges", (string)null);
                });

            modelBuilder.Entity("Microsoft.AspNetCore.DataProtection.EntityFrameworkCore.DataProtectionKey", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    Microsoft.EntityFrameworkCore.SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"), 1L, 1);

                    b.Property<string>("FriendlyName")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Xml")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("Id");

                    b.ToTable("DataProtectionKeys", (string)null);
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Application", b =>
                {
                    b.HasBaseType("Melsano.TelreTo.Site.Entities.Agent");

                    b.Property<string>("GrantAppId")
                        .HasMaxLength(36)
                        .HasColumnType("nvarchar(36)");

                    b.Property<bool>("IsDeleted")
                        .HasColumnType("bit");

                    b.Property<System.Guid?>("SubscriptionId")
                        .HasColumnType("uniqueidentifier");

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
                        .HasColumnType("nvarchar(11)");

                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("NormalizedEmailAddress")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("Subject")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.HasIndex("Subject")
                        .IsUnique()
                        .HasFilter("[Subject] IS NOT NULL");

                    b.HasDiscriminator().HasValue("User");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioAuthenticationSession", b =>
                {
                    b.HasBaseType("Melsano.TelreTo.Site.Entities.BioSession");

                    b.Property<string>("FaceAuthenticationProviderCode")
                        .HasMaxLength(8)
                        .HasColumnType("nvarchar(8)");

                    b.Property<string>("FaceIdentityVerificationProviderCode")
                        .ValueGeneratedOnUpdateSometimes()
                        .HasMaxLength(5)
                        .HasColumnType("nvarchar(5)")
                        .HasColumnName("FaceIdentityVerificationProviderCode");

                    b.Property<string>("FaceIdentityVerificationResultCode")
                        .ValueGeneratedOnUpdateSometimes()
                        .HasMaxLength(8)
                        .HasColumnType("nchar(8)")
                        .HasColumnName("FaceIdentityVerificationResultCode")
                        .IsFixedLength();

                    b.Property<string>("FaceLivenessProviderCode")
                        .ValueGeneratedOnUpdateSometimes()
                        .HasMaxLength(8)
                        .HasColumnType("nvarchar(8)")
                        .HasColumnName("FaceLivenessProviderCode");

                    b.Property<string>("FailureCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("nchar(8)")
                        .HasColumnName("AuthenticationFailureCode")
                        .IsFixedLength();

                    b.Property<System.Guid>("SubjectId")
                        .HasColumnType("uniqueidentifier")
                        .HasColumnName("AuthenticationSubjectId");

                    b.Property<bool>("UsedLowQualityMatching")
                        .HasColumnType("bit");

                    b.Property<int?>("UsedLowerMatchLevel")
                        .HasColumnType("int");

                    b.Property<bool>("VerifyFaceIdentityExternallyOnNoMatch")
                        .HasColumnType("bit");

                    b.HasIndex("SubjectId");

                    b.HasDiscriminator().HasValue("BIO_AUTH");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioEnrollmentSession", b =>
                {
                    b.HasBaseType("Melsano.TelreTo.Site.Entities.BioSession");

                    b.Property<System.Guid?>("EnrolledSubjectId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("FaceIdentityVerificationProviderCode")
                        .ValueGeneratedOnUpdateSometimes()
                        .HasMaxLength(5)
                        .HasColumnType("nvarchar(5)")
                        .HasColumnName("FaceIdentityVerificationProviderCode");

                    b.Property<string>("FaceIdentityVerificationResultCode")
                        .ValueGeneratedOnUpdateSometimes()
                        .HasMaxLength(8)
                        .HasColumnType("nchar(8)")
                        .HasColumnName("FaceIdentityVerificationResultCode")
                        .IsFixedLength();

                    b.Property<string>("FaceLivenessProviderCode")
                        .ValueGeneratedOnUpdateSometimes()
                        .HasMaxLength(8)
                        .HasColumnType("nvarchar(8)")
                        .HasColumnName("FaceLivenessProviderCode");

                    b.Property<string>("FailureCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("nchar(8)")
                        .HasColumnName("EnrollmentFailureCode")
                        .IsFixedLength();

                    b.Property<bool>("OverrideIfAlreadyEnrolled")
                        .HasColumnType("bit");

                    b.Property<string>("SubjectIdentifierFormatCode")
                        .HasMaxLength(5)
                        .HasColumnType("nvarchar(5)");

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

                    b.Property<System.Guid?>("FaceMapId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<System.Guid?>("IdentificationDocumentId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("IdfmFailureCode")
                        .HasMaxLength(8)
                        .HasColumnType("nvarchar(8)");

                    b.Property<string>("IdfmProviderCode")
                        .HasMaxLength(8)
                        .HasColumnType("nvarchar(8)");

                    b.Property<int>("MinMatchLevel")
                        .HasColumnType("int");

                    b.Property<int?>("ResultMatchLevel")
                        .HasColumnType("int");

                    b.Property<System.Guid?>("SubjectFaceImageId")
                        .HasColumnType("uniqueidentifier");

                    b.HasIndex("FaceMapId");

                    b.HasIndex("IdentificationDocumentId");

                    b.HasIndex("SubjectFaceImageId");

                    b.HasDiscriminator().HasValue("BIO_IDFM");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioIdentificationSession", b =>
                {
                    b.HasBaseType("Melsano.TelreTo.Site.Entities.BioSession");

                    b.Property<System.Guid?>("BestMatchId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("FaceLivenessProviderCode")
                        .ValueGeneratedOnUpdateSometimes()
                        .HasMaxLength(8)
                        .HasColumnType("nvarchar(8)")
                        .HasColumnName("FaceLivenessProviderCode");

                    b.Property<string>("FailureCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("nchar(8)")
                        .HasColumnName("IdentificationFailureCode")
                        .IsFixedLength();

                    b.Property<System.Guid?>("IdentifiedSubjectId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<int?>("MatchLevel")
                        .HasColumnType("int");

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
                        .HasColumnType("nvarchar(8)")
                        .HasColumnName("FaceLivenessProviderCode");

                    b.Property<string>("FailureCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("nchar(8)")
                        .HasColumnName("LivenessFailureCode")
                        .IsFixedLength();

                    b.HasDiscriminator().HasValue("BIO_LVNS");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.VideoIdentificationSession", b =>
                {
                    b.HasBaseType("Melsano.TelreTo.Site.Entities.BioSession");

                    b.Property<System.DateTime>("DateVideoProcessedUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("ExpectedIdCaptureParamsJson")
                        .HasMaxLength(1024)
                        .HasColumnType("nvarchar(1024)");

                    b.Property<string>("FaceLivenessProviderCode")
                        .ValueGeneratedOnUpdateSometimes()
                        .HasMaxLength(8)
                        .HasColumnType("nvarchar(8)")
                        .HasColumnName("FaceLivenessProviderCode");

                    b.Property<string>("FailureCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("nchar(8)")
                        .HasColumnName("VideoIdentificationFailureCode")
                        .IsFixedLength();

                    b.Property<int?>("FramesAnalyzedCount")
                        .HasColumnType("int");

                    b.Property<double?>("FramesAverageLiveness")
                        .HasColumnType("float");

                    b.Property<double>("FramesAverageLivenessThreshold")
                        .HasColumnType("float");

                    b.Property<double?>("FramesAverageMatchLevel")
                        .HasColumnType("float");

                    b.Property<double?>("FramesAverageNormalizedMatchLevel")
                        .HasColumnType("float");

                    b.Property<double>("FramesAverageNormalizedMatchLevelThreshold")
                        .HasColumnType("float");

                    b.Property<bool>("FramesCheckLiveness2d")
                        .HasColumnType("bit");

                    b.Property<int>("FramesExpectedMatchLevel")
                        .HasColumnType("int");

                    b.Property<bool>("IdScanComplete")
                        .HasColumnType("bit");

                    b.Property<string>("IdScanFailureCode")
                        .HasMaxLength(8)
                        .HasColumnType("nchar(8)")
                        .IsFixedLength();

                    b.Property<string>("QualityCheckFailureCode")
                        .IsRequired()
                        .HasMaxLength(5)
                        .HasColumnType("nchar(5)")
                        .HasColumnName("VideoQualityCheckFailureCode")
                        .IsFixedLength();

                    b.Property<System.Guid?>("QualityCheckVideoId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<bool>("RecordedVideo")
                        .HasColumnType("bit");

                    b.Property<string>("RecordedVideoContentType")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("RecordedVideoDigest")
                        .HasMaxLength(64)
                        .HasColumnType("nvarchar(64)");

                    b.Property<long?>("RecordedVideoDurationMillis")
                        .HasColumnType("bigint");

                    b.Property<System.Guid?>("RecordedVideoId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<int?>("RecordedVideoLength")
                        .HasColumnType("int");

                    b.Property<string>("RecordedVideoRawContentType")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<System.Guid?>("RecordedVideoRawId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<int>("RecordedVideoVersion")
                        .HasColumnType("int");

                    b.HasIndex("QualityCheckVideoId");

                    b.HasDiscriminator().HasValue("BIO_VIDF");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.AuthenticationState", b =>
                {
                    b.HasBaseType("Melsano.TelreTo.Site.Entities.RemoteSignatureState");

                    b.Property<string>("Nonce")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("nvarchar(32)");

                    b.HasIndex("Nonce")
                        .IsUnique()
                        .HasFilter("[Nonce] IS NOT NULL");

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
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Application");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioEnrollmentBatch", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.Agent", "CreatedBy")
                        .WithMany()
                        .HasForeignKey("CreatedById")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("CreatedBy");

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioEnrollmentBatchEntry", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.BioEnrollmentBatch", "Batch")
                        .WithMany("Entries")
                        .HasForeignKey("BatchId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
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
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Entry");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioIdentificationDocument", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSession", "Enrollment")
                        .WithMany()
                        .HasForeignKey("EnrollmentId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSubject", "Subject")
                        .WithMany("IdentificationDocuments")
                        .HasForeignKey("SubjectId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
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
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Agent");

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioSessionConnection", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSession", "Session")
                        .WithMany("Connections")
                        .HasForeignKey("SessionId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Session");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioSessionDataBlob", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSession", "Session")
                        .WithMany("DataBlobs")
                        .HasForeignKey("SessionId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Session");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioSubject", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSubjectFaceImage", "CurrentFace")
                        .WithMany("CurrentOf")
                        .HasForeignKey("CurrentFaceId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

                    b.HasOne("Melsano.TelreTo.Site.Entities.BioIdentificationDocument", "CurrentIdentificationDocument")
                        .WithMany("CurrentOf")
                        .HasForeignKey("CurrentIdentificationDocumentId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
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
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSubject", "Subject")
                        .WithMany("FaceImages")
                        .HasForeignKey("SubjectId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("OriginSession");

                    b.Navigation("Subject");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.DatavalidSession", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSession", "BioSession")
                        .WithMany("DatavalidSessions")
                        .HasForeignKey("BioSessionId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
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
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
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
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Document");

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.DocumentKeyProvisionalMetadata", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.DocumentKey", "DocumentKey")
                        .WithMany("ProvisionalMetadata")
                        .HasForeignKey("DocumentKeyId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("DocumentKey");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.DocumentMetadata", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.Document", "Document")
                        .WithMany("Metadata")
                        .HasForeignKey("DocumentId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Document");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecAbisDatabase", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany("FaceTecAbisDatabases")
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecAbisMatch", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSession", "BioSession")
                        .WithMany("FaceTecAbisMatches")
                        .HasForeignKey("BioSessionId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Melsano.TelreTo.Site.Entities.FaceTecAbisRecord", "Record")
                        .WithMany("Matches")
                        .HasForeignKey("RecordId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("BioSession");

                    b.Navigation("Record");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecAbisRecord", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSubject", "BioSubject")
                        .WithMany("FaceTecAbisRecords")
                        .HasForeignKey("BioSubjectId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

                    b.HasOne("Melsano.TelreTo.Site.Entities.FaceTecAbisDatabase", "Database")
                        .WithMany("Records")
                        .HasForeignKey("DatabaseId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSession", "EnrollmentSession")
                        .WithMany()
                        .HasForeignKey("EnrollmentSessionId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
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
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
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
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("EncryptionKey");

                    b.Navigation("Subject");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecMongoSession", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.FaceTecAttempt", "MigratedAttempt")
                        .WithMany()
                        .HasForeignKey("MigratedAttemptId");

                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("MigratedAttempt");

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FaceTecSession", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.FaceTecSubject", "AuthenticationSubject")
                        .WithMany("Authentications")
                        .HasForeignKey("AuthenticationSubjectId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSession", "BioSession")
                        .WithMany("FaceTecSessions")
                        .HasForeignKey("BioSessionId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

                    b.HasOne("Melsano.TelreTo.Site.Entities.FaceTecEncryptionKey", "EncryptionKey")
                        .WithMany()
                        .HasForeignKey("EncryptionKeyId");

                    b.HasOne("Melsano.TelreTo.Site.Entities.Transaction", "Liveness3dMonthlyUserTransaction")
                        .WithMany("FaceTecLiveness3dMonthlySessions")
                        .HasForeignKey("Liveness3dMonthlyUserTransactionId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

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
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.TelreTo.Site.Entities.FaceTecFaceMap", "CurrentFaceMap")
                        .WithMany("CurrentOf")
                        .HasForeignKey("CurrentFaceMapId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

                    b.HasOne("Melsano.TelreTo.Site.Entities.Transaction", "CurrentLiveness3dMonthlyUserTransaction")
                        .WithMany()
                        .HasForeignKey("CurrentLiveness3dMonthlyUserTransactionId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

                    b.HasOne("Melsano.TelreTo.Site.Entities.FaceTecSession", "Enrollment")
                        .WithOne("EnrollmentSubject")
                        .HasForeignKey("Melsano.TelreTo.Site.Entities.FaceTecSubject", "EnrollmentId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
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
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.FortFaceSession", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSession", "BioSession")
                        .WithMany("FortFaceSessions")
                        .HasForeignKey("BioSessionId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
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
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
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
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.TelreTo.Site.Entities.SecurityContext", "SecurityContext")
                        .WithMany("Items")
                        .HasForeignKey("SecurityContextId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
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
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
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
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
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
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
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
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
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
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.TimestampProviderCall", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.TimestampProvider", "Provider")
                        .WithMany("Calls")
                        .HasForeignKey("ProviderId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.TelreTo.Site.Entities.TimestampRequest", "Request")
                        .WithMany("ProviderCalls")
                        .HasForeignKey("RequestId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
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
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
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
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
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
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Transaction");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.WebhookNotification", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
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
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

                    b.Navigation("Agent");

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Invite<Melsano.TelreTo.Site.Entities.Subscription, Melsano.TelreTo.Site.Entities.Agent, Melsano.TelreTo.Site.Entities.SubscriptionAccess, Melsano.TelreTo.Api.Authorization.AuthorizationData, Melsano.TelreTo.Api.Authorization.RootAuthorizationData, Melsano.TelreTo.Api.EntityTypes, Melsano.TelreTo.Api.Roles, Melsano.TelreTo.Api.RootRoles>", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.Agent", "Agent")
                        .WithMany()
                        .HasForeignKey("AgentId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

                    b.Navigation("Agent");

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.Application", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioAuthenticationSession", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSubject", "Subject")
                        .WithMany("Authentications")
                        .HasForeignKey("SubjectId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Subject");
                });

            modelBuilder.Entity("Melsano.TelreTo.Site.Entities.BioEnrollmentSession", b =>
                {
                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSubject", "EnrolledSubject")
                        .WithMany("Enrollments")
                        .HasForeignKey("EnrolledSubjectId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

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
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

                    b.HasOne("Melsano.TelreTo.Site.Entities.BioSubject", "IdentifiedSubject")
                        .WithMany("Identifications")
                        .HasForeignKey("IdentifiedSubjectId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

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
