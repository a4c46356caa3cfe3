#pragma warning disable 1591

using Microsoft.EntityFrameworkCore;

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    partial class AddedSafEntities
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(global::Microsoft.EntityFrameworkCore.ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder.HasAnnotation("ProductVersion", "8.0.10")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            global::Microsoft.EntityFrameworkCore.NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Agent", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("Discriminator")
                        .IsRequired()
                        .HasMaxLength(13)
                        .HasColumnType("character varying(13)");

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

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.AllowedHolderType", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<global::System.Guid>("CertificateTypeId")
                        .HasColumnType("uuid");

                    b.Property<global::System.Guid>("HolderTypeId")
                        .HasColumnType("uuid");

                    b.Property<int>("Position")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.HasIndex("CertificateTypeId");

                    b.HasIndex("HolderTypeId");

                    b.ToTable("AllowedHolderTypes", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.ApplicationKey", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<global::System.Guid>("ApplicationId")
                        .HasColumnType("uuid");

                    b.Property<string>("CertificateThumbprint")
                        .HasMaxLength(40)
                        .HasColumnType("character varying(40)");

                    b.Property<global::System.DateTime>("DateCreatedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<global::System.DateTime>("DateExpiresUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("Hash")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.HasKey("Id");

                    b.HasIndex("ApplicationId");

                    b.ToTable("ApplicationKeys", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.CertificateType", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<bool>("AllowVideoConference")
                        .HasColumnType("boolean");

                    b.Property<bool>("BiometricsStepEnabled")
                        .HasColumnType("boolean");

                    b.Property<bool>("CanIssueByAgentBeforeApproval")
                        .HasColumnType("boolean");

                    b.Property<global::System.Guid>("CertificationAuthorityId")
                        .HasColumnType("uuid");

                    b.Property<string>("Code")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<global::System.DateTime>("CreationDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("DigestAlgorithmName")
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<string>("Discriminator")
                        .IsRequired()
                        .HasMaxLength(34)
                        .HasColumnType("character varying(34)");

                    b.Property<bool>("DocumentsStepEnabled")
                        .HasColumnType("boolean");

                    b.Property<bool>("IsDisabled")
                        .HasColumnType("boolean");

                    b.Property<bool>("IssueByCsr")
                        .HasColumnType("boolean");

                    b.Property<string>("KeyMediaTypeCode")
                        .IsRequired()
                        .HasMaxLength(2)
                        .HasColumnType("character varying(2)");

                    b.Property<int>("KeySize")
                        .HasColumnType("integer");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<bool>("NonExportableKey")
                        .HasColumnType("boolean");

                    b.Property<string>("NormalizedCode")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<string>("NormalizedName")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("PoliciesJson")
                        .HasColumnType("text");

                    b.Property<global::System.DateTime>("UpdateDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("ValidityOptionsJson")
                        .HasColumnType("text");

                    b.HasKey("Id");

                    b.HasIndex("CertificationAuthorityId", "NormalizedCode")
                        .IsUnique()
                        .HasFilter("\"NormalizedCode\" IS NOT NULL AND \"IsDisabled\" = '0'");

                    b.ToTable("CertificateTypes", (string)null);

                    b.HasDiscriminator().HasValue("CertificateType");

                    b.UseTphMappingStrategy();
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.CustomerAccount", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<global::System.Guid>("CertificationAuthorityId")
                        .HasColumnType("uuid");

                    b.Property<global::System.DateTime>("CreationDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<bool>("IsDisabled")
                        .HasColumnType("boolean");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("NormalizedName")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<global::System.DateTime>("UpdateDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.HasKey("Id");

                    b.HasIndex("CertificationAuthorityId", "NormalizedName")
                        .IsUnique();

                    b.ToTable("CustomerAccounts", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Device", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<double>("Accuracy")
                        .HasColumnType("double precision");

                    b.Property<string>("Alias")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<global::System.Guid?>("AmpliaCertificateId")
                        .HasColumnType("uuid");

                    b.Property<global::System.DateTime?>("CertificateImportDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("CertificateThumbprint")
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    b.Property<global::System.DateTime>("CreationDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("CsrThumbprint")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    b.Property<string>("IpAddress")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<double>("Latitude")
                        .HasColumnType("double precision");

                    b.Property<double>("Longitude")
                        .HasColumnType("double precision");

                    b.Property<string>("NormalizedAlias")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<global::System.Guid>("RegistrationAgentId")
                        .HasColumnType("uuid");

                    b.Property<global::System.Guid>("RegistrationAuthorityId")
                        .HasColumnType("uuid");

                    b.Property<global::System.Guid?>("ServicePlaceId")
                        .HasColumnType("uuid");

                    b.Property<string>("StatusCode")
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.Property<global::System.DateTime>("UpdateDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("UserAgent")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.HasKey("Id");

                    b.HasIndex("CertificateThumbprint")
                        .IsUnique();

                    b.HasIndex("CsrThumbprint")
                        .IsUnique();

                    b.HasIndex("RegistrationAgentId");

                    b.HasIndex("RegistrationAuthorityId");

                    b.HasIndex("ServicePlaceId");

                    b.ToTable("Devices", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.EmailUnsubscribeRequest", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    global::Microsoft.EntityFrameworkCore.NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<global::System.DateTime>("DateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("NormalizedEmailAddress")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(2)
                        .HasColumnType("character varying(2)");

                    b.HasKey("Id");

                    b.HasIndex("NormalizedEmailAddress", "TypeCode")
                        .IsUnique();

                    b.ToTable("EmailUnsubscribeRequests", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.EventData", b =>
                {
                    b.Property<int>("EventId")
                        .HasColumnType("integer");

                    b.Property<string>("NorletraPSBioStatusJson")
                        .HasColumnType("text");

                    b.Property<global::System.Guid?>("DeviceId")
                        .HasColumnType("uuid");

                    b.Property<string>("FaceValidationProbability")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<bool?>("FaceValidationResponseAvailable")
                        .HasColumnType("boolean");

                    b.Property<float?>("FaceValidationSimilarity")
                        .HasColumnType("real");

                    b.Property<global::System.Guid?>("LivenessAttemptId")
                        .HasColumnType("uuid");

                    b.Property<global::System.Guid?>("LivenessImageBlobId")
                        .HasColumnType("uuid");

                    b.Property<bool?>("LivenessSuccess")
                        .HasColumnType("boolean");

                    b.Property<string>("OrderDeclineReasonCode")
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<bool?>("OrderFromQueue")
                        .HasColumnType("boolean");

                    b.Property<string>("OrderPendencyReasonCode")
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<string>("OrderRevocationReasonCode")
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<string>("OrderUnlockReasonCode")
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    b.Property<string>("ReasonDesc")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<string>("RemoteIPAddress")
                        .HasMaxLength(40)
                        .HasColumnType("character varying(40)");

                    b.Property<int?>("RemotePort")
                        .HasColumnType("integer");

                    b.Property<string>("SafQueryJson")
                        .HasColumnType("text");

                    b.Property<global::System.Guid?>("SuspectedFaceBiometricsBlobId")
                        .HasColumnType("uuid");

                    b.Property<string>("SuspectedFaceBiometricsMimeType")
                        .HasColumnType("text");

                    b.Property<string>("UserAgent")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.HasKey("EventId");

                    b.HasIndex("DeviceId");

                    b.ToTable("EventData", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Holder", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("AddressComplement")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("AddressNumber")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<string>("AlternativeEmailAddress")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("AlternativePhone")
                        .HasMaxLength(25)
                        .HasColumnType("character varying(25)");

                    b.Property<global::System.DateTime>("BirthDate")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("City")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("Country")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("Discriminator")
                        .IsRequired()
                        .HasMaxLength(21)
                        .HasColumnType("character varying(21)");

                    b.Property<string>("District")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<bool>("IsPristine")
                        .HasColumnType("boolean");

                    b.Property<string>("NormalizedEmailAddress")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("NormalizedOrganizationIdentifier")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("NormalizedOrganizationName")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("OrganizationIdentifier")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("OrganizationName")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("Phone")
                        .HasMaxLength(25)
                        .HasColumnType("character varying(25)");

                    b.Property<string>("StateCode")
                        .HasMaxLength(30)
                        .HasColumnType("character varying(30)");

                    b.Property<string>("Street")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<global::System.DateTime>("UpdateDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("ZipCode")
                        .HasMaxLength(16)
                        .HasColumnType("character varying(16)");

                    b.HasKey("Id");

                    b.ToTable("Holders", (string)null);

                    b.HasDiscriminator().HasValue("Holder");

                    b.UseTphMappingStrategy();
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.HolderFile", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<global::System.DateTime>("CreationDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("FileName")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<global::System.Guid>("HolderId")
                        .HasColumnType("uuid");

                    b.Property<string>("MimeType")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("character varying(255)");

                    b.Property<global::System.Guid?>("SourceSignatureStorageId")
                        .HasColumnType("uuid");

                    b.Property<global::System.Guid?>("SourceStorageId")
                        .HasColumnType("uuid");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("character varying(16)");

                    b.HasKey("Id");

                    b.HasIndex("HolderId");

                    b.ToTable("HolderFiles", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.HolderType", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<global::System.Guid>("CertificationAuthorityId")
                        .HasColumnType("uuid");

                    b.Property<string>("Code")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<bool>("ConfirmationRequired")
                        .HasColumnType("boolean");

                    b.Property<global::System.DateTime>("CreationDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<bool>("IsDisabled")
                        .HasColumnType("boolean");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("NormalizedCode")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<string>("NormalizedName")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("OptionalDocumentTypeCodes")
                        .HasColumnType("text");

                    b.Property<string>("RequiredDocumentTypeCodes")
                        .HasColumnType("text");

                    b.Property<global::System.DateTime>("UpdateDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.HasKey("Id");

                    b.HasIndex("CertificationAuthorityId", "NormalizedCode")
                        .IsUnique()
                        .HasFilter("\"NormalizedCode\" IS NOT NULL AND \"IsDisabled\" = '0'");

                    b.ToTable("HolderTypes", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.LegalRepresentant", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("AlternativeEmailAddress")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("AlternativePhone")
                        .HasMaxLength(25)
                        .HasColumnType("character varying(25)");

                    b.Property<global::System.DateTime>("BirthDate")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("EmailAddress")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("Identification")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("IdentificationExpediter")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<string>("IdentificationFederativeUnit")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<string>("Identifier")
                        .IsRequired()
                        .HasMaxLength(11)
                        .HasColumnType("character varying(11)");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("Phone")
                        .IsRequired()
                        .HasMaxLength(25)
                        .HasColumnType("character varying(25)");

                    b.Property<string>("Responsability")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.HasKey("Id");

                    b.ToTable("LegalRepresentants", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Notification", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<global::System.Guid?>("AgentId")
                        .HasColumnType("uuid");

                    b.Property<global::System.DateTime>("CreationDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<global::System.DateTime?>("EmailSentDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<bool>("IsCompleted")
                        .HasColumnType("boolean");

                    b.Property<global::System.Guid?>("OrderId")
                        .HasColumnType("uuid");

                    b.Property<global::System.DateTime?>("SmsSentDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(2)
                        .HasColumnType("character varying(2)");

                    b.HasKey("Id");

                    b.HasIndex("AgentId");

                    b.HasIndex("OrderId");

                    b.ToTable("Notifications", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Order", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<global::System.Guid?>("ActiveVideoConferenceId")
                        .HasColumnType("uuid");

                    b.Property<global::System.Guid?>("AgreementSignatureStorageId")
                        .HasColumnType("uuid");

                    b.Property<global::System.Guid?>("AgreementStorageId")
                        .HasColumnType("uuid");

                    b.Property<global::System.Guid?>("AmpliaCertificateId")
                        .IsConcurrencyToken()
                        .HasColumnType("uuid");

                    b.Property<global::System.DateTime?>("CertificateValidityEndDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<global::System.DateTime?>("CertificateValidityStartDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Comment")
                        .HasColumnType("text");

                    b.Property<int>("CompletedValidationStepsFlags")
                        .HasColumnType("integer");

                    b.Property<global::System.Guid?>("ConfirmationAgentId")
                        .IsConcurrencyToken()
                        .HasColumnType("uuid");

                    b.Property<global::System.DateTime?>("ConfirmationQueueEnterDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<global::System.DateTime>("CreationDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<global::System.Guid?>("CreatorId")
                        .HasColumnType("uuid");

                    b.Property<string>("CryptoDeviceManufacturer")
                        .HasMaxLength(255)
                        .HasColumnType("character varying(255)");

                    b.Property<string>("CryptoDeviceModel")
                        .HasMaxLength(255)
                        .HasColumnType("character varying(255)");

                    b.Property<string>("CryptoDeviceProviderCode")
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<string>("CryptoDeviceSerialNumber")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("CsrFileName")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<bool>("CsrPreUploaded")
                        .HasColumnType("boolean");

                    b.Property<global::System.Guid?>("CsrStorageId")
                        .HasColumnType("uuid");

                    b.Property<global::System.Guid?>("CustomerAccountId")
                        .HasColumnType("uuid");

                    b.Property<string>("Discriminator")
                        .IsRequired()
                        .HasMaxLength(21)
                        .HasColumnType("character varying(21)");

                    b.Property<global::System.Guid?>("DossierStorageId")
                        .HasColumnType("uuid");

                    b.Property<global::System.Guid?>("EvidencesStorageId")
                        .HasColumnType("uuid");

                    b.Property<global::System.Guid>("HolderId")
                        .HasColumnType("uuid");

                    b.Property<global::System.Guid?>("HolderTypeId")
                        .HasColumnType("uuid");

                    b.Property<bool>("IsArchived")
                        .HasColumnType("boolean");

                    b.Property<string>("IssueTypeCode")
                        .IsRequired()
                        .HasMaxLength(2)
                        .HasColumnType("character varying(2)");

                    b.Property<global::System.DateTime?>("LastResendIssueNotificationDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<bool>("LivenessBypassed")
                        .HasColumnType("boolean");

                    b.Property<int>("LivenessCount")
                        .HasColumnType("integer");

                    b.Property<global::System.Guid?>("LivenessLastAttemptId")
                        .HasColumnType("uuid");

                    b.Property<string>("LivenessLastErrorCode")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<global::System.Guid?>("LivenessLastImageStorageId")
                        .HasColumnType("uuid");

                    b.Property<bool>("LivenessSucceeded")
                        .HasColumnType("boolean");

                    b.Property<global::System.Guid?>("LivenessTrailStorageId")
                        .HasColumnType("uuid");

                    b.Property<global::System.DateTime?>("MaxConfirmationDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("NormalizedNumber")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<string>("NormalizedSaleNumber")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<string>("Number")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<string>("ProtectedIssueKey1")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("ProtectedIssueKey2")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<global::System.Guid>("RegistrationAuthorityId")
                        .HasColumnType("uuid");

                    b.Property<global::System.Guid?>("ReusedOrderId")
                        .HasColumnType("uuid");

                    b.Property<global::System.DateTime?>("RevocationDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<global::System.Guid?>("RevocationDocumentStorageId")
                        .HasColumnType("uuid");

                    b.Property<byte[]>("RowVersion")
                        .IsConcurrencyToken()
                        .IsRequired()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("bytea");

                    b.Property<string>("SaleNumber")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<string>("SerialNumber")
                        .HasMaxLength(40)
                        .HasColumnType("character varying(40)");

                    b.Property<global::System.Guid?>("SignedValidationAgreementStorageId")
                        .HasColumnType("uuid");

                    b.Property<string>("StatusCode")
                        .IsConcurrencyToken()
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<bool>("Suspected")
                        .HasColumnType("boolean");

                    b.Property<global::System.Guid>("TypeId")
                        .HasColumnType("uuid");

                    b.Property<global::System.DateTime>("UpdateDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<global::System.Guid?>("ValidationAgentId")
                        .HasColumnType("uuid");

                    b.Property<string>("ValidationCity")
                        .HasColumnType("text");

                    b.Property<string>("ValidationState")
                        .HasColumnType("text");

                    b.Property<string>("Validity")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.HasKey("Id");

                    b.HasIndex("ActiveVideoConferenceId")
                        .IsUnique();

                    b.HasIndex("ConfirmationAgentId");

                    b.HasIndex("CreatorId");

                    b.HasIndex("CustomerAccountId");

                    b.HasIndex("HolderId")
                        .IsUnique();

                    b.HasIndex("HolderTypeId");

                    b.HasIndex("NormalizedNumber")
                        .IsUnique();

                    b.HasIndex("NormalizedSaleNumber");

                    b.HasIndex("RegistrationAuthorityId");

                    b.HasIndex("ReusedOrderId");

                    b.HasIndex("TypeId");

                    b.HasIndex("ValidationAgentId");

                    b.ToTable("Orders", (string)null);

                    b.HasDiscriminator().HasValue("Order");

                    b.UseTphMappingStrategy();
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.OrderNumber", b =>
                {
                    b.Property<int>("Seq")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    global::Microsoft.EntityFrameworkCore.NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Seq"));

                    b.Property<global::System.DateTime>("CreationDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<global::System.Guid>("OrderId")
                        .HasColumnType("uuid");

                    b.HasKey("Seq");

                    b.ToTable("OrderNumbers", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.OrderStatusTransition", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<global::System.Guid?>("AgentId")
                        .HasColumnType("uuid");

                    b.Property<global::System.Guid?>("ConfirmationAgentId")
                        .HasColumnType("uuid");

                    b.Property<global::System.DateTime>("DateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<global::System.Guid?>("OrderCreatorId")
                        .HasColumnType("uuid");

                    b.Property<global::System.Guid>("OrderId")
                        .HasColumnType("uuid");

                    b.Property<string>("PreviousStatusCode")
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<string>("StatusCode")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<global::System.Guid?>("ValidationAgentId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.HasIndex("AgentId");

                    b.HasIndex("ConfirmationAgentId");

                    b.HasIndex("OrderId");

                    b.HasIndex("ValidationAgentId");

                    b.HasIndex("OrderCreatorId", "DateUtc");

                    b.ToTable("OrderStatusTransitions", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.RegistrationAgent", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("AddressComplement")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("AddressNumber")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<bool>("AllowPresentialIssue")
                        .HasColumnType("boolean");

                    b.Property<bool>("AllowVideoConferenceIssue")
                        .HasColumnType("boolean");

                    b.Property<string>("AlternativeEmailAddress")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("AlternativePhone")
                        .HasMaxLength(25)
                        .HasColumnType("character varying(25)");

                    b.Property<string>("City")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("Country")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<global::System.DateTime>("CreationDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("District")
                        .HasMaxLength(150)
                        .HasColumnType("character varying(150)");

                    b.Property<int>("EducationConclusionYear")
                        .HasColumnType("integer");

                    b.Property<int?>("EducationLevel")
                        .HasColumnType("integer");

                    b.Property<string>("EducationalInstitution")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("EmailAddress")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<global::System.DateTime?>("GraphoscopyConclusionDate")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("GraphoscopyEntityName")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("Identification")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("IdentificationExpediter")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("IdentificationFederativeUnit")
                        .HasMaxLength(2)
                        .HasColumnType("character varying(2)");

                    b.Property<string>("MotherName")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("Phone")
                        .IsRequired()
                        .HasMaxLength(25)
                        .HasColumnType("character varying(25)");

                    b.Property<global::System.Guid>("RegistrationAuthorityId")
                        .HasColumnType("uuid");

                    b.Property<int>("RoleFlags")
                        .HasColumnType("integer");

                    b.Property<global::System.Guid>("ServicePlaceId")
                        .HasColumnType("uuid");

                    b.Property<string>("SocialName")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("StateCode")
                        .HasMaxLength(2)
                        .HasColumnType("character varying(2)");

                    b.Property<string>("StatusCode")
                        .IsRequired()
                        .HasMaxLength(6)
                        .HasColumnType("character varying(6)");

                    b.Property<string>("Street")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<global::System.DateTime?>("TrainingConclusionDate")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("TrainingEntityName")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<int?>("TrainingType")
                        .HasColumnType("integer");

                    b.Property<global::System.DateTime>("UpdateDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uuid");

                    b.Property<string>("VoterTitleCity")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("VoterTitleNumber")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("VoterTitleSection")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("VoterTitleState")
                        .HasMaxLength(2)
                        .HasColumnType("character varying(2)");

                    b.Property<int?>("VoterTitleType")
                        .HasColumnType("integer");

                    b.Property<string>("VoterTitleZone")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("WorkCardNumber")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("WorkCardSeries")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("ZipCode")
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    b.HasKey("Id");

                    b.HasIndex("RegistrationAuthorityId");

                    b.HasIndex("ServicePlaceId");

                    b.HasIndex("UserId");

                    b.ToTable("RegistrationAgents", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Responsible", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("AlternativeEmailAddress")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("AlternativePhone")
                        .HasMaxLength(25)
                        .HasColumnType("character varying(25)");

                    b.Property<global::System.DateTime>("BirthDate")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("EmailAddress")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("Identifier")
                        .IsRequired()
                        .HasMaxLength(11)
                        .HasColumnType("character varying(11)");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("Phone")
                        .IsRequired()
                        .HasMaxLength(25)
                        .HasColumnType("character varying(25)");

                    b.HasKey("Id");

                    b.ToTable("Responsibles", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SafEntity", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<int>("Code")
                        .HasColumnType("integer");

                    b.Property<string>("Name")
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    b.HasKey("Id");

                    b.HasIndex("TypeCode", "Code")
                        .IsUnique();

                    b.ToTable("SafEntities", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SafFeatureType", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<int>("Code")
                        .HasColumnType("integer");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("character varying(255)");

                    b.HasKey("Id");

                    b.HasIndex("Code")
                        .IsUnique();

                    b.ToTable("SafFeatureTypes", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SafFeatureValue", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<int>("Code")
                        .HasColumnType("integer");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("character varying(255)");

                    b.Property<global::System.Guid>("TypeId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.HasIndex("TypeId", "Code")
                        .IsUnique();

                    b.ToTable("SafFeatureValues", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SafOccurrence", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<global::System.Guid?>("BlobId")
                        .HasColumnType("uuid");

                    b.Property<global::System.DateTime?>("Date")
                        .HasColumnType("timestamp without time zone");

                    b.Property<global::System.DateTime?>("LastSyncDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Number")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("character varying(255)");

                    b.Property<bool>("PendingProcess")
                        .HasColumnType("boolean");

                    b.Property<bool>("PendingSync")
                        .HasColumnType("boolean");

                    b.Property<int?>("PhotoCount")
                        .HasColumnType("integer");

                    b.Property<bool>("Top")
                        .HasColumnType("boolean");

                    b.HasKey("Id");

                    b.HasIndex("Number")
                        .IsUnique();

                    b.HasIndex("PendingProcess");

                    b.HasIndex("PendingSync");

                    b.ToTable("SafOccurrences", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SafOccurrenceFeature", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<global::System.Guid>("FeatureId")
                        .HasColumnType("uuid");

                    b.Property<global::System.Guid>("OccurenceId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.HasIndex("FeatureId");

                    b.HasIndex("OccurenceId");

                    b.ToTable("SafOccurrenceFeatures", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Setting", b =>
                {
                    b.Property<string>("Name")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<string>("Value")
                        .IsRequired()
                        .HasColumnType("text");

                    b.HasKey("Name");

                    b.ToTable("Settings", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.StateEntry", b =>
                {
                    b.Property<string>("Key")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("Value")
                        .HasMaxLength(255)
                        .HasColumnType("character varying(255)");

                    b.HasKey("Key");

                    b.ToTable("StateEntries", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Subscription", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("AddressComplement")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("AddressNumber")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<string>("Alias")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<string>("AlternativeEmailAddress")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("AlternativePhone")
                        .HasMaxLength(25)
                        .HasColumnType("character varying(25)");

                    b.Property<string>("City")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("CorporateName")
                        .IsRequired()
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<string>("Country")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<global::System.DateTime>("CreationDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Discriminator")
                        .IsRequired()
                        .HasMaxLength(34)
                        .HasColumnType("character varying(34)");

                    b.Property<global::System.DateTime?>("DispatchDate")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("District")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("EmailAddress")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<bool>("IsDeleted")
                        .HasColumnType("boolean");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<string>("NormalizedCity")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("NormalizedCorporateName")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<string>("NormalizedName")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<global::System.Guid?>("ParentSubscriptionId")
                        .HasColumnType("uuid");

                    b.Property<string>("Phone")
                        .IsRequired()
                        .HasMaxLength(25)
                        .HasColumnType("character varying(25)");

                    b.Property<global::System.Guid>("ResponsibleId")
                        .HasColumnType("uuid");

                    b.Property<string>("StateCode")
                        .IsRequired()
                        .HasMaxLength(30)
                        .HasColumnType("character varying(30)");

                    b.Property<string>("StatusCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.Property<string>("Street")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<global::System.DateTime>("UpdateDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("ZipCode")
                        .HasMaxLength(16)
                        .HasColumnType("character varying(16)");

                    b.HasKey("Id");

                    b.HasIndex("ParentSubscriptionId")
                        .IsUnique();

                    b.HasIndex("ResponsibleId");

                    b.ToTable("Subscriptions", (string)null);

                    b.HasDiscriminator().HasValue("Subscription");

                    b.UseTphMappingStrategy();
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SubscriptionAccess", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    global::Microsoft.EntityFrameworkCore.NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<global::System.Guid>("AgentId")
                        .HasColumnType("uuid");

                    b.Property<string>("AlternativeEmailAddress")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("AlternativePhone")
                        .HasMaxLength(25)
                        .HasColumnType("character varying(25)");

                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("Phone")
                        .HasMaxLength(25)
                        .HasColumnType("character varying(25)");

                    b.Property<int>("RoleFlags")
                        .HasColumnType("integer");

                    b.Property<global::System.Guid>("SubscriptionId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.HasIndex("SubscriptionId");

                    b.HasIndex("AgentId", "SubscriptionId")
                        .IsUnique();

                    b.ToTable("SubscriptionAccess", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SubscriptionAccessItem", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<int>("PermissionFlags")
                        .HasColumnType("integer");

                    b.Property<global::System.Guid>("SubscriptionAccesId")
                        .HasColumnType("uuid");

                    b.Property<string>("SubscriptionAccesItemTypeCode")
                        .IsRequired()
                        .HasMaxLength(15)
                        .HasColumnType("character varying(15)");

                    b.Property<int?>("SubscriptionAccessId")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.HasIndex("SubscriptionAccessId");

                    b.ToTable("SubscriptionAccessItem", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.UsedNonce", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    global::Microsoft.EntityFrameworkCore.NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<global::System.DateTime>("KeepUntilUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Value")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)");

                    b.HasKey("Id");

                    b.ToTable("UsedNonces", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.UserExtraInformation", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("AddressComplement")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("AddressNumber")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<string>("City")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("Country")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<string>("District")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("EducationCode")
                        .HasMaxLength(2)
                        .HasColumnType("character varying(2)");

                    b.Property<int>("GraduationYear")
                        .HasColumnType("integer");

                    b.Property<global::System.DateTime?>("GraphoscopyDate")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("GraphoscopyEntity")
                        .HasColumnType("text");

                    b.Property<string>("Identification")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("IdentificationExpediter")
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<string>("IdentificationFederativeUnit")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<string>("MotherName")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("SchoolName")
                        .HasColumnType("text");

                    b.Property<string>("SocialName")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("StateCode")
                        .HasMaxLength(30)
                        .HasColumnType("character varying(30)");

                    b.Property<string>("Street")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<global::System.DateTime?>("TrainingDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("TrainingEntity")
                        .HasColumnType("text");

                    b.Property<string>("VoterCity")
                        .HasColumnType("text");

                    b.Property<string>("VoterFederativeUnit")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<int>("VoterSection")
                        .HasColumnType("integer");

                    b.Property<string>("VoterTitle")
                        .HasMaxLength(15)
                        .HasColumnType("character varying(15)");

                    b.Property<int>("VoterZone")
                        .HasColumnType("integer");

                    b.Property<string>("WorkerPermit")
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<string>("WorkerPermitSerie")
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<string>("ZipCode")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("character varying(16)");

                    b.HasKey("Id");

                    b.ToTable("UserExtrasInformations", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.VideoConference", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("ActionStepCode")
                        .HasMaxLength(5)
                        .HasColumnType("character varying(5)");

                    b.Property<global::System.DateTime?>("AgreementAcceptanceDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<global::System.Guid?>("AgreementPreviewStorageId")
                        .HasColumnType("uuid");

                    b.Property<global::System.DateTime>("CreationDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<global::System.DateTime?>("EndDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("Index")
                        .HasColumnType("integer");

                    b.Property<global::System.Guid>("OrderId")
                        .HasColumnType("uuid");

                    b.Property<global::System.DateTime?>("RecordingEndDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<global::System.DateTime?>("RecordingStartDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<global::System.Guid?>("RecordingStorageId")
                        .HasColumnType("uuid");

                    b.Property<string>("SessionId")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<global::System.Guid?>("SubtitlesStorageId")
                        .HasColumnType("uuid");

                    b.Property<global::System.DateTime?>("UserAcceptanceDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    b.HasIndex("OrderId", "Index")
                        .IsUnique();

                    b.ToTable("VideoConferences", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.WebhookNotification", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<global::System.Guid>("ApplicationId")
                        .HasColumnType("uuid");

                    b.Property<int>("Attempts")
                        .HasColumnType("integer");

                    b.Property<global::System.DateTime>("DateEmittedUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<global::System.DateTime>("DateLastAttemptUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<global::System.Guid>("EntityId")
                        .HasColumnType("uuid");

                    b.Property<string>("EntityTypeCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.Property<global::System.Guid>("LastErrorResponseBlobId")
                        .HasColumnType("uuid");

                    b.Property<int>("LastResponseStatusCode")
                        .HasColumnType("integer");

                    b.Property<int>("LastResponseTimeMilliseconds")
                        .HasColumnType("integer");

                    b.Property<bool>("Notified")
                        .HasColumnType("boolean");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    b.HasKey("Id");

                    b.HasIndex("ApplicationId");

                    b.ToTable("WebhookNotifications", (string)null);
                });

            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Event<Melsano.AmpliaRegNg.Site.Entities.Subscription, Melsano.AmpliaRegNg.Site.Entities.Agent, Melsano.AmpliaRegNg.Site.Entities.SubscriptionAccess, Melsano.AmpliaRegNg.Api.EventTypes, Melsano.AmpliaRegNg.Api.EntityTypes, Melsano.AmpliaRegNg.Api.Roles, Melsano.AmpliaRegNg.Api.RootRoles>", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    global::Microsoft.EntityFrameworkCore.NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<global::System.Guid?>("AgentId")
                        .HasColumnType("uuid");

                    b.Property<global::System.DateTime>("DateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Details")
                        .HasMaxLength(1024)
                        .HasColumnType("character varying(1024)");

                    b.Property<global::System.Guid>("EntityId")
                        .HasColumnType("uuid");

                    b.Property<string>("EntityTypeCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.Property<global::System.Guid?>("SubscriptionId")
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

            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Invite<Melsano.AmpliaRegNg.Site.Entities.Subscription, Melsano.AmpliaRegNg.Site.Entities.Agent, Melsano.AmpliaRegNg.Site.Entities.SubscriptionAccess, Melsano.AmpliaRegNg.Api.Authorization.AuthorizationData, Melsano.AmpliaRegNg.Api.Authorization.RootAuthorizationData, Melsano.AmpliaRegNg.Api.EntityTypes, Melsano.AmpliaRegNg.Api.Roles, Melsano.AmpliaRegNg.Api.RootRoles>", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("AccessJson")
                        .HasColumnType("text");

                    b.Property<global::System.Guid>("AgentId")
                        .HasColumnType("uuid");

                    b.Property<string>("ClaimCode")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<string>("EmailAddress")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<global::System.Guid?>("SubscriptionId")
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
                    b.Property<global::System.Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("FailedHealthCheck")
                        .IsRequired()
                        .HasMaxLength(100)
                        .IsFixedLength()
                        .HasColumnType("character(100)");

                    b.Property<bool>("IsHealthy")
                        .HasColumnType("boolean");

                    b.Property<global::System.DateTime>("LastHeartbeatUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<global::System.DateTime>("StartDateUtc")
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

                    global::Microsoft.EntityFrameworkCore.NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<global::System.DateTime>("DateVerifiedUtc")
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

                    global::Microsoft.EntityFrameworkCore.NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<string>("FriendlyName")
                        .HasColumnType("text");

                    b.Property<string>("Xml")
                        .HasColumnType("text");

                    b.HasKey("Id");

                    b.ToTable("DataProtectionKeys", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Application", b =>
                {
                    b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Agent");

                    b.Property<string>("GrantAppId")
                        .HasMaxLength(36)
                        .HasColumnType("character varying(36)");

                    b.Property<bool>("IsDeleted")
                        .HasColumnType("boolean");

                    b.Property<global::System.Guid?>("SubscriptionId")
                        .HasColumnType("uuid");

                    b.Property<string>("WebhookProtectedSecret")
                        .HasColumnType("text");

                    b.Property<string>("WebhookSettingsJson")
                        .HasColumnType("text");

                    b.HasIndex("GrantAppId")
                        .IsUnique()
                        .HasFilter("\"GrantAppId\" IS NOT NULL AND \"IsDeleted\" = '0'");

                    b.HasIndex("SubscriptionId", "NormalizedName")
                        .IsUnique()
                        .HasFilter("\"SubscriptionId\" IS NOT NULL AND \"NormalizedName\" IS NOT NULL AND \"IsDeleted\" = '0'");

                    b.HasDiscriminator().HasValue("Application");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.User", b =>
                {
                    b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Agent");

                    b.Property<global::System.DateTime?>("BirthDate")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<global::System.Guid?>("ExtraInformationId")
                        .HasColumnType("uuid");

                    b.Property<string>("Identifier")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<bool>("IsAuthenticationLocked")
                        .HasColumnType("boolean");

                    b.Property<global::System.DateTime?>("LastAccessDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("NormalizedEmailAddress")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("NormalizedIdentifier")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<global::System.DateTime>("ProfileUpdateDateUtc")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Subject")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.HasIndex("ExtraInformationId")
                        .IsUnique();

                    b.HasIndex("Subject")
                        .IsUnique();

                    b.HasDiscriminator().HasValue("User");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.BrazilCertificateType", b =>
                {
                    b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.CertificateType");

                    b.Property<bool>("AppendIdentifierToCommonName")
                        .HasColumnType("boolean");

                    b.Property<bool>("AppendLocality")
                        .HasColumnType("boolean");

                    b.Property<string>("AppendStateNameTypeCode")
                        .IsRequired()
                        .HasMaxLength(4)
                        .HasColumnType("character varying(4)");

                    b.Property<string>("BrazilTypeCode")
                        .IsRequired()
                        .HasMaxLength(2)
                        .HasColumnType("character varying(2)");

                    b.Property<string>("DNOrganization")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("OrganizationalUnitsJson")
                        .HasColumnType("text");

                    b.HasDiscriminator().HasValue("BrazilCertificateType");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.CaboVerdeCertificateType", b =>
                {
                    b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.CertificateType");

                    b.Property<string>("CaboVerdeTypeCode")
                        .IsRequired()
                        .HasMaxLength(2)
                        .HasColumnType("character varying(2)");

                    b.Property<string>("CustomTypeDenominator")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<bool>("IsFaturaEletronica")
                        .HasColumnType("boolean");

                    b.HasDiscriminator().HasValue("CaboVerdeCertificateType");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.ParaguayCertificateType", b =>
                {
                    b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.CertificateType");

                    b.Property<string>("ParaguayTypeCode")
                        .IsRequired()
                        .HasMaxLength(1)
                        .HasColumnType("character varying(1)");

                    b.HasDiscriminator().HasValue("ParaguayCertificateType");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SslCertificateType", b =>
                {
                    b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.CertificateType");

                    b.Property<string>("EVCountryModeCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.Property<string>("ExtendedKeyUsagesJson")
                        .HasColumnType("text");

                    b.Property<bool>("IncludeComplianceStatement")
                        .HasColumnType("boolean");

                    b.Property<string>("KeyUsagesJson")
                        .HasColumnType("text");

                    b.Property<string>("LegislationCountryCode")
                        .HasMaxLength(2)
                        .HasColumnType("character varying(2)");

                    b.Property<int>("MaxAlternativeDnsNames")
                        .HasColumnType("integer");

                    b.Property<string>("OrganizationIdentifierAutoFormat")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("QualifiedTypeCode")
                        .HasMaxLength(2)
                        .HasColumnType("character varying(2)");

                    b.Property<string>("SerialNumberModeCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.HasDiscriminator().HasValue("SslCertificateType");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.BrazilHolder", b =>
                {
                    b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Holder");

                    b.Property<string>("Annotation")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("Caepf")
                        .HasMaxLength(14)
                        .HasColumnType("character varying(14)");

                    b.Property<string>("Cei")
                        .HasMaxLength(12)
                        .HasColumnType("character varying(12)");

                    b.Property<string>("Cpf")
                        .IsRequired()
                        .HasMaxLength(11)
                        .HasColumnType("character varying(11)");

                    b.Property<string>("FullName")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("Identification")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)")
                        .HasColumnName("Identification");

                    b.Property<string>("IdentificationExpediter")
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<string>("IdentificationFederativeUnit")
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<string>("IdentificationTypeCode")
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.Property<string>("Nis")
                        .HasMaxLength(11)
                        .HasColumnType("character varying(11)");

                    b.Property<string>("NormalizedFullName")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("VoterCity")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("VoterFederativeUnit")
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<int?>("VoterSection")
                        .HasColumnType("integer");

                    b.Property<string>("VoterTitle")
                        .HasMaxLength(15)
                        .HasColumnType("character varying(15)");

                    b.Property<int?>("VoterZone")
                        .HasColumnType("integer");

                    b.HasIndex("Cpf");

                    b.HasDiscriminator().HasValue("BrazilHolder");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.CaboVerdeHolder", b =>
                {
                    b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Holder");

                    b.Property<string>("BirthCountryCode")
                        .IsRequired()
                        .HasMaxLength(2)
                        .HasColumnType("character varying(2)");

                    b.Property<string>("GivenNames")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)")
                        .HasColumnName("CaboVerdeHolder_GivenNames");

                    b.Property<string>("Identification")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)")
                        .HasColumnName("CaboVerdeHolder_Identification");

                    b.Property<string>("IdentificationCountryCode")
                        .HasMaxLength(2)
                        .HasColumnType("character varying(2)");

                    b.Property<string>("Locality")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("Nif")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("NormalizedGivenNames")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)")
                        .HasColumnName("CaboVerdeHolder_NormalizedGivenNames");

                    b.Property<string>("NormalizedIdentification")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)")
                        .HasColumnName("CaboVerdeHolder_NormalizedIdentification");

                    b.Property<string>("NormalizedNif")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("NormalizedSurnames")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)")
                        .HasColumnName("CaboVerdeHolder_NormalizedSurnames");

                    b.Property<string>("OrganizationTradeName")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("OrganizationUnit")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)")
                        .HasColumnName("CaboVerdeHolder_OrganizationUnit");

                    b.Property<string>("State")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("Surnames")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)")
                        .HasColumnName("CaboVerdeHolder_Surnames");

                    b.Property<string>("Title")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.HasIndex("NormalizedNif");

                    b.HasIndex("NormalizedIdentification", "IdentificationCountryCode");

                    b.HasDiscriminator().HasValue("CaboVerdeHolder");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.ParaguayHolder", b =>
                {
                    b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Holder");

                    b.Property<string>("Application")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("GenderCode")
                        .HasMaxLength(1)
                        .HasColumnType("character varying(1)");

                    b.Property<string>("GivenNames")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("Identification")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)")
                        .HasColumnName("ParaguayHolder_Identification");

                    b.Property<string>("IdentificationTypeCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.Property<string>("NormalizedGivenNames")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("NormalizedIdentification")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("NormalizedOrganizationTitle")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("NormalizedSurnames")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("OrganizationTitle")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("OrganizationUnit")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("Surnames")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.HasIndex("NormalizedIdentification", "IdentificationTypeCode");

                    b.ToTable("Holders", null, t =>
                        {
                            t.Property("IdentificationTypeCode")
                                .HasColumnName("ParaguayHolder_IdentificationTypeCode");
                        });

                    b.HasDiscriminator().HasValue("ParaguayHolder");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SslHolder", b =>
                {
                    b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Holder");

                    b.Property<string>("AlternativeDnsNames")
                        .HasColumnType("text");

                    b.Property<string>("BusinessCategoryCode")
                        .HasMaxLength(6)
                        .HasColumnType("character varying(6)");

                    b.Property<string>("CountryCode")
                        .HasMaxLength(2)
                        .HasColumnType("character varying(2)");

                    b.Property<string>("EVCountryCode")
                        .HasMaxLength(2)
                        .HasColumnType("character varying(2)");

                    b.Property<string>("Locality")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("NormalizedPrimaryDnsName")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("NormalizedSerialNumber")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("OrganizationUnit")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("PrimaryDnsName")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("SerialNumber")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("State")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("StreetAddress")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.HasIndex("PrimaryDnsName");

                    b.ToTable("Holders", null, t =>
                        {
                            t.Property("Locality")
                                .HasColumnName("SslHolder_Locality");

                            t.Property("OrganizationUnit")
                                .HasColumnName("SslHolder_OrganizationUnit");

                            t.Property("State")
                                .HasColumnName("SslHolder_State");
                        });

                    b.HasDiscriminator().HasValue("SslHolder");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.BrazilOrder", b =>
                {
                    b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Order");

                    b.Property<global::System.Guid?>("NorletraPSBioDataBlobId")
                        .HasColumnType("uuid");

                    b.Property<string>("NorletraPSBioOperationCode")
                        .HasMaxLength(4)
                        .HasColumnType("character varying(4)");

                    b.Property<string>("NorletraPSBioSourceCode")
                        .HasMaxLength(2)
                        .HasColumnType("character varying(2)");

                    b.Property<string>("NorletraPSBioStatusJson")
                        .HasColumnType("text");

                    b.Property<string>("NorletraPSBioTcn")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<bool>("TcnCancellationStarted")
                        .HasColumnType("boolean");

                    b.HasDiscriminator().HasValue("BrazilOrder");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.CaboVerdeOrder", b =>
                {
                    b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Order");

                    b.HasDiscriminator().HasValue("CaboVerdeOrder");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.ParaguayOrder", b =>
                {
                    b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Order");

                    b.HasDiscriminator().HasValue("ParaguayOrder");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SslOrder", b =>
                {
                    b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Order");

                    b.HasDiscriminator().HasValue("SslOrder");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Authority", b =>
                {
                    b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Subscription");

                    b.Property<string>("CertificateRenewalLink")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<string>("CloudEmissionLink")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<string>("Cnpj")
                        .IsRequired()
                        .HasMaxLength(14)
                        .HasColumnType("character varying(14)");

                    b.Property<global::System.Guid>("LegalRepresentantId")
                        .HasColumnType("uuid");

                    b.Property<string>("OnlineEmissionLink")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<string>("ProcessNumber")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("RepositoryLink")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<string>("RevocationLink")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<string>("SiteLink")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.HasIndex("LegalRepresentantId");

                    b.HasDiscriminator().HasValue("Authority");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.ServicePlace", b =>
                {
                    b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Subscription");

                    b.Property<bool>("AllowApiVisualization")
                        .HasColumnType("boolean");

                    b.Property<string>("AmbientTypeCode")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<int?>("EndTimeMinutes")
                        .HasColumnType("integer");

                    b.Property<bool?>("IsRegulationDeferred")
                        .HasColumnType("boolean");

                    b.Property<double?>("Latitude")
                        .HasColumnType("double precision");

                    b.Property<double?>("Longitude")
                        .HasColumnType("double precision");

                    b.Property<global::System.Guid>("RegistrationAuthorityId")
                        .HasColumnType("uuid");

                    b.Property<global::System.DateTime?>("RegulationDate")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("RegulationNote")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<string>("RegulationOfficeNumber")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("RegulationProcessNumber")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("RegulationSenderEntityCode")
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.Property<string>("ServiceNote")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<int?>("StartTimeMinutes")
                        .HasColumnType("integer");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.HasIndex("RegistrationAuthorityId");

                    b.HasDiscriminator().HasValue("ServicePlace");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.CertificationAuthority", b =>
                {
                    b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Authority");

                    b.Property<bool>("AllowConfirmationSegregation")
                        .HasColumnType("boolean");

                    b.Property<global::System.Guid?>("AmpliaCaId")
                        .HasColumnType("uuid");

                    b.HasIndex("AmpliaCaId")
                        .IsUnique();

                    b.HasDiscriminator().HasValue("CertificationAuthority");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.RegistrationAuthority", b =>
                {
                    b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Authority");

                    b.Property<bool>("AllowConfirmationAgents")
                        .HasColumnType("boolean");

                    b.Property<bool>("AllowConfirmationHelp")
                        .HasColumnType("boolean");

                    b.Property<global::System.Guid>("CertificationAuthorityId")
                        .HasColumnType("uuid");

                    b.Property<string>("LogoMimeType")
                        .HasMaxLength(255)
                        .HasColumnType("character varying(255)");

                    b.Property<string>("LogoName")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<global::System.Guid?>("LogoStorageId")
                        .HasColumnType("uuid");

                    b.Property<string>("Note")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.HasIndex("CertificationAuthorityId");

                    b.HasDiscriminator().HasValue("RegistrationAuthority");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.AllowedHolderType", b =>
                {
                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.CertificateType", "CertificateType")
                        .WithMany("AllowedHolderTypes")
                        .HasForeignKey("CertificateTypeId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.HolderType", "HolderType")
                        .WithMany("AllowingCertificateTypes")
                        .HasForeignKey("HolderTypeId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("CertificateType");

                    b.Navigation("HolderType");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.ApplicationKey", b =>
                {
                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Application", "Application")
                        .WithMany()
                        .HasForeignKey("ApplicationId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Application");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.CertificateType", b =>
                {
                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.CertificationAuthority", "CertificationAuthority")
                        .WithMany("CertificateTypes")
                        .HasForeignKey("CertificationAuthorityId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("CertificationAuthority");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.CustomerAccount", b =>
                {
                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.CertificationAuthority", "CertificationAuthority")
                        .WithMany("CustomerAccounts")
                        .HasForeignKey("CertificationAuthorityId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("CertificationAuthority");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Device", b =>
                {
                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.RegistrationAgent", "RegistrationAgent")
                        .WithMany()
                        .HasForeignKey("RegistrationAgentId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.RegistrationAuthority", "RegistrationAuthority")
                        .WithMany()
                        .HasForeignKey("RegistrationAuthorityId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.ServicePlace", "ServicePlace")
                        .WithMany()
                        .HasForeignKey("ServicePlaceId");

                    b.Navigation("RegistrationAgent");

                    b.Navigation("RegistrationAuthority");

                    b.Navigation("ServicePlace");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.EventData", b =>
                {
                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Device", "Device")
                        .WithMany()
                        .HasForeignKey("DeviceId");

                    b.HasOne("Melsano.Spa.Engine.Entities.Event<Melsano.AmpliaRegNg.Site.Entities.Subscription, Melsano.AmpliaRegNg.Site.Entities.Agent, Melsano.AmpliaRegNg.Site.Entities.SubscriptionAccess, Melsano.AmpliaRegNg.Api.EventTypes, Melsano.AmpliaRegNg.Api.EntityTypes, Melsano.AmpliaRegNg.Api.Roles, Melsano.AmpliaRegNg.Api.RootRoles>", "Event")
                        .WithOne()
                        .HasForeignKey("Melsano.AmpliaRegNg.Site.Entities.EventData", "EventId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Device");

                    b.Navigation("Event");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.HolderFile", b =>
                {
                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Holder", "Holder")
                        .WithMany("Files")
                        .HasForeignKey("HolderId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.OwnsOne("Melsano.AmpliaRegNg.Site.Entities.Geolocation", "Geolocation", b1 =>
                        {
                            b1.Property<global::System.Guid>("HolderFileId")
                                .HasColumnType("uuid");

                            b1.Property<double>("Accuracy")
                                .HasColumnType("double precision");

                            b1.Property<double>("Latitude")
                                .HasColumnType("double precision");

                            b1.Property<double>("Longitude")
                                .HasColumnType("double precision");

                            b1.HasKey("HolderFileId");

                            b1.ToTable("HolderFiles");

                            b1.WithOwner()
                                .HasForeignKey("HolderFileId");
                        });

                    b.Navigation("Geolocation");

                    b.Navigation("Holder");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.HolderType", b =>
                {
                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.CertificationAuthority", "CertificationAuthority")
                        .WithMany("HolderTypes")
                        .HasForeignKey("CertificationAuthorityId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("CertificationAuthority");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Notification", b =>
                {
                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Agent", "Agent")
                        .WithMany()
                        .HasForeignKey("AgentId");

                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Order", "Order")
                        .WithMany("Notifications")
                        .HasForeignKey("OrderId");

                    b.Navigation("Agent");

                    b.Navigation("Order");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Order", b =>
                {
                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.VideoConference", "ActiveVideoConference")
                        .WithOne()
                        .HasForeignKey("Melsano.AmpliaRegNg.Site.Entities.Order", "ActiveVideoConferenceId");

                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.User", "ConfirmationAgent")
                        .WithMany("ConfirmationOrders")
                        .HasForeignKey("ConfirmationAgentId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Agent", "Creator")
                        .WithMany()
                        .HasForeignKey("CreatorId");

                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.CustomerAccount", "CustomerAccount")
                        .WithMany("Orders")
                        .HasForeignKey("CustomerAccountId");

                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Holder", "Holder")
                        .WithOne("Order")
                        .HasForeignKey("Melsano.AmpliaRegNg.Site.Entities.Order", "HolderId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.HolderType", "HolderType")
                        .WithMany("Orders")
                        .HasForeignKey("HolderTypeId");

                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.RegistrationAuthority", "RegistrationAuthority")
                        .WithMany("Orders")
                        .HasForeignKey("RegistrationAuthorityId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Order", "ReusedOrder")
                        .WithMany()
                        .HasForeignKey("ReusedOrderId");

                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.CertificateType", "Type")
                        .WithMany()
                        .HasForeignKey("TypeId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.User", "ValidationAgent")
                        .WithMany("ValidationOrders")
                        .HasForeignKey("ValidationAgentId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

                    b.OwnsOne("Melsano.AmpliaRegNg.Site.AuthenticationLock", "SubjectLock", b1 =>
                        {
                            b1.Property<global::System.Guid>("OrderId")
                                .HasColumnType("uuid");

                            b1.Property<int>("FailedAttempts")
                                .HasColumnType("integer");

                            b1.Property<int>("LockCount")
                                .HasColumnType("integer");

                            b1.Property<global::System.DateTime>("LockedUntilUtc")
                                .HasColumnType("timestamp with time zone");

                            b1.HasKey("OrderId");

                            b1.ToTable("Orders");

                            b1.WithOwner()
                                .HasForeignKey("OrderId");
                        });

                    b.Navigation("ActiveVideoConference");

                    b.Navigation("ConfirmationAgent");

                    b.Navigation("Creator");

                    b.Navigation("CustomerAccount");

                    b.Navigation("Holder");

                    b.Navigation("HolderType");

                    b.Navigation("RegistrationAuthority");

                    b.Navigation("ReusedOrder");

                    b.Navigation("SubjectLock");

                    b.Navigation("Type");

                    b.Navigation("ValidationAgent");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.OrderStatusTransition", b =>
                {
                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Agent", "Agent")
                        .WithMany()
                        .HasForeignKey("AgentId");

                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.User", "ConfirmationAgent")
                        .WithMany()
                        .HasForeignKey("ConfirmationAgentId");

                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Agent", "OrderCreator")
                        .WithMany()
                        .HasForeignKey("OrderCreatorId");

                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Order", "Order")
                        .WithMany("OrderStatusTransitions")
                        .HasForeignKey("OrderId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.User", "ValidationAgent")
                        .WithMany()
                        .HasForeignKey("ValidationAgentId");

                    b.Navigation("Agent");

                    b.Navigation("ConfirmationAgent");

                    b.Navigation("Order");

                    b.Navigation("OrderCreator");

                    b.Navigation("ValidationAgent");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.RegistrationAgent", b =>
                {
                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.RegistrationAuthority", "RegistrationAuthority")
                        .WithMany()
                        .HasForeignKey("RegistrationAuthorityId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.ServicePlace", "ServicePlace")
                        .WithMany()
                        .HasForeignKey("ServicePlaceId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.User", "User")
                        .WithMany("RegistrationAgent")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("RegistrationAuthority");

                    b.Navigation("ServicePlace");

                    b.Navigation("User");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SafFeatureValue", b =>
                {
                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.SafFeatureType", "Type")
                        .WithMany("Values")
                        .HasForeignKey("TypeId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Type");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SafOccurrenceFeature", b =>
                {
                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.SafFeatureValue", "Feature")
                        .WithMany()
                        .HasForeignKey("FeatureId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.SafOccurrence", "Occurence")
                        .WithMany("Features")
                        .HasForeignKey("OccurenceId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Feature");

                    b.Navigation("Occurence");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Subscription", b =>
                {
                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Responsible", "Responsible")
                        .WithMany("Subscriptions")
                        .HasForeignKey("ResponsibleId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Responsible");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SubscriptionAccess", b =>
                {
                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Agent", "Agent")
                        .WithMany("AppSubscriptions")
                        .HasForeignKey("AgentId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Agent");

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SubscriptionAccessItem", b =>
                {
                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.SubscriptionAccess", "SubscriptionAccess")
                        .WithMany("SubscriptionAccesItems")
                        .HasForeignKey("SubscriptionAccessId");

                    b.Navigation("SubscriptionAccess");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.VideoConference", b =>
                {
                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Order", "Order")
                        .WithMany("VideoConferences")
                        .HasForeignKey("OrderId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.User", "User")
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Order");

                    b.Navigation("User");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.WebhookNotification", b =>
                {
                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Application", "Application")
                        .WithMany("WebhookNotifications")
                        .HasForeignKey("ApplicationId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Application");
                });

            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Event<Melsano.AmpliaRegNg.Site.Entities.Subscription, Melsano.AmpliaRegNg.Site.Entities.Agent, Melsano.AmpliaRegNg.Site.Entities.SubscriptionAccess, Melsano.AmpliaRegNg.Api.EventTypes, Melsano.AmpliaRegNg.Api.EntityTypes, Melsano.AmpliaRegNg.Api.Roles, Melsano.AmpliaRegNg.Api.RootRoles>", b =>
                {
                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Agent", "Agent")
                        .WithMany()
                        .HasForeignKey("AgentId");

                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

                    b.Navigation("Agent");

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Invite<Melsano.AmpliaRegNg.Site.Entities.Subscription, Melsano.AmpliaRegNg.Site.Entities.Agent, Melsano.AmpliaRegNg.Site.Entities.SubscriptionAccess, Melsano.AmpliaRegNg.Api.Authorization.AuthorizationData, Melsano.AmpliaRegNg.Api.Authorization.RootAuthorizationData, Melsano.AmpliaRegNg.Api.EntityTypes, Melsano.AmpliaRegNg.Api.Roles, Melsano.AmpliaRegNg.Api.RootRoles>", b =>
                {
                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Agent", "Agent")
                        .WithMany()
                        .HasForeignKey("AgentId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

                    b.Navigation("Agent");

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Application", b =>
                {
                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.User", b =>
                {
                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.UserExtraInformation", "ExtraInformation")
                        .WithOne("User")
                        .HasForeignKey("Melsano.AmpliaRegNg.Site.Entities.User", "ExtraInformationId");

                    b.Navigation("ExtraInformation");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Authority", b =>
                {
                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.LegalRepresentant", "LegalRepresentant")
                        .WithMany("Authorities")
                        .HasForeignKey("LegalRepresentantId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("LegalRepresentant");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.ServicePlace", b =>
                {
                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.RegistrationAuthority", "RegistrationAuthority")
                        .WithMany("ServicePlaces")
                        .HasForeignKey("RegistrationAuthorityId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("RegistrationAuthority");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.RegistrationAuthority", b =>
                {
                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.CertificationAuthority", "CertificationAuthority")
                        .WithMany("RegistrationAuthorities")
                        .HasForeignKey("CertificationAuthorityId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("CertificationAuthority");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Agent", b =>
                {
                    b.Navigation("AppSubscriptions");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.CertificateType", b =>
                {
                    b.Navigation("AllowedHolderTypes");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.CustomerAccount", b =>
                {
                    b.Navigation("Orders");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Holder", b =>
                {
                    b.Navigation("Files");

                    b.Navigation("Order");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.HolderType", b =>
                {
                    b.Navigation("AllowingCertificateTypes");

                    b.Navigation("Orders");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.LegalRepresentant", b =>
                {
                    b.Navigation("Authorities");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Order", b =>
                {
                    b.Navigation("Notifications");

                    b.Navigation("OrderStatusTransitions");

                    b.Navigation("VideoConferences");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Responsible", b =>
                {
                    b.Navigation("Subscriptions");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SafFeatureType", b =>
                {
                    b.Navigation("Values");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SafOccurrence", b =>
                {
                    b.Navigation("Features");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SubscriptionAccess", b =>
                {
                    b.Navigation("SubscriptionAccesItems");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.UserExtraInformation", b =>
                {
                    b.Navigation("User");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Application", b =>
                {
                    b.Navigation("WebhookNotifications");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.User", b =>
                {
                    b.Navigation("ConfirmationOrders");

                    b.Navigation("RegistrationAgent");

                    b.Navigation("ValidationOrders");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.CertificationAuthority", b =>
                {
                    b.Navigation("CertificateTypes");

                    b.Navigation("CustomerAccounts");

                    b.Navigation("HolderTypes");

                    b.Navigation("RegistrationAuthorities");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.RegistrationAuthority", b =>
                {
                    b.Navigation("Orders");

                    b.Navigation("ServicePlaces");
                });
#pragma warning restore 612, 618
        }
    }
}
