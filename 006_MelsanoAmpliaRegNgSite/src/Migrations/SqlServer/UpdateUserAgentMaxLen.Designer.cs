#pragma warning disable 1591
using Microsoft.EntityFrameworkCore;

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    public partial class UpdateUserAgentMaxLen : global::Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(global::Microsoft.EntityFrameworkCore.ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "8.0.10")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            global::Microsoft.EntityFrameworkCore.SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder, 1L, 1);

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Agent", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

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

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.AllowedHolderType", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("CertificateTypeId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("HolderTypeId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<int>("Position")
                        .HasColumnType("int");

                    b.HasKey("Id");

                    b.HasIndex("CertificateTypeId");

                    b.HasIndex("HolderTypeId");

                    b.ToTable("AllowedHolderTypes", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.ApplicationKey", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("ApplicationId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("CertificateThumbprint")
                        .HasMaxLength(40)
                        .HasColumnType("nvarchar(40)");

                    b.Property<global::System.DateTime>("DateCreatedUtc")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime>("DateExpiresUtc")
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

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.CertificateType", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<bool>("AllowVideoConference")
                        .HasColumnType("bit");

                    b.Property<bool>("AllowVideoIdentification")
                        .HasColumnType("bit");

                    b.Property<bool>("BiometricsStepEnabled")
                        .HasColumnType("bit");

                    b.Property<bool>("CanIssueByAgentBeforeApproval")
                        .HasColumnType("bit");

                    b.Property<global::System.Guid>("CertificationAuthorityId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Code")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<global::System.DateTime>("CreationDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("DigestAlgorithmName")
                        .HasMaxLength(10)
                        .HasColumnType("nvarchar(10)");

                    b.Property<string>("Discriminator")
                        .IsRequired()
                        .HasMaxLength(34)
                        .HasColumnType("nvarchar(34)");

                    b.Property<bool>("DocumentsStepEnabled")
                        .HasColumnType("bit");

                    b.Property<bool>("IsDisabled")
                        .HasColumnType("bit");

                    b.Property<bool>("IssueByCsr")
                        .HasColumnType("bit");

                    b.Property<string>("KeyMediaTypeCode")
                        .IsRequired()
                        .HasMaxLength(2)
                        .HasColumnType("nvarchar(2)");

                    b.Property<int>("KeySize")
                        .HasColumnType("int");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<bool>("NonExportableKey")
                        .HasColumnType("bit");

                    b.Property<string>("NormalizedCode")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("NormalizedName")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("PoliciesJson")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdateDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<bool>("ValidationsStepEnabled")
                        .HasColumnType("bit");

                    b.Property<string>("ValidityOptionsJson")
                        .HasColumnType("nvarchar(max)");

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
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("CertificationAuthorityId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreationDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<bool>("IsDisabled")
                        .HasColumnType("bit");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("NormalizedName")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<global::System.DateTime>("UpdateDateUtc")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("CertificationAuthorityId", "NormalizedName")
                        .IsUnique();

                    b.ToTable("CustomerAccounts", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Device", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<double?>("Accuracy")
                        .HasColumnType("float");

                    b.Property<string>("Alias")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<global::System.Guid?>("AmpliaCertificateId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime?>("AuditDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime?>("CertificateImportDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("CertificateThumbprint")
                        .HasMaxLength(64)
                        .HasColumnType("nvarchar(64)");

                    b.Property<global::System.DateTime>("CreationDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("CsrThumbprint")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("nvarchar(64)");

                    b.Property<string>("IpAddress")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<double?>("Latitude")
                        .HasColumnType("float");

                    b.Property<double?>("Longitude")
                        .HasColumnType("float");

                    b.Property<string>("NormalizedAlias")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<global::System.Guid>("RegistrationAgentId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("RegistrationAuthorityId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("ServicePlaceId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("StatusCode")
                        .HasMaxLength(3)
                        .HasColumnType("nvarchar(3)");

                    b.Property<global::System.DateTime>("UpdateDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("UserAgent")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("nvarchar(500)");

                    b.HasKey("Id");

                    b.HasIndex("CertificateThumbprint")
                        .IsUnique()
                        .HasFilter("[CertificateThumbprint] IS NOT NULL");

                    b.HasIndex("CsrThumbprint")
                        .IsUnique();

                    b.HasIndex("RegistrationAgentId");

                    b.HasIndex("RegistrationAuthorityId");

                    b.HasIndex("ServicePlaceId");

                    b.ToTable("Devices", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.DocumentValidation", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("BiometricReferenceId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("BiometricSourceCode")
                        .HasMaxLength(10)
                        .HasColumnType("nvarchar(10)");

                    b.Property<global::System.DateTime?>("CompletedDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("DataBlobId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Details")
                        .HasMaxLength(500)
                        .HasColumnType("nvarchar(500)");

                    b.Property<global::System.Guid?>("DocumentBackId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("DocumentFrontId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("DocumentQRCodeId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("OrderId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<bool>("RequiresExpertReview")
                        .HasColumnType("bit");

                    b.Property<bool>("RequiresManualApproval")
                        .HasColumnType("bit");

                    b.Property<string>("StatusCode")
                        .HasMaxLength(10)
                        .HasColumnType("nvarchar(10)");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("nvarchar(10)");

                    b.HasKey("Id");

                    b.HasIndex("DocumentBackId");

                    b.HasIndex("DocumentFrontId");

                    b.HasIndex("DocumentQRCodeId");

                    b.HasIndex("OrderId");

                    b.ToTable("DocumentValidations", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.EmailUnsubscribeRequest", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    global::Microsoft.EntityFrameworkCore.SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<global::System.DateTime>("DateUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("NormalizedEmailAddress")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(2)
                        .HasColumnType("nvarchar(2)");

                    b.HasKey("Id");

                    b.HasIndex("NormalizedEmailAddress", "TypeCode")
                        .IsUnique();

                    b.ToTable("EmailUnsubscribeRequests", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.EventData", b =>
                {
                    b.Property<int>("EventId")
                        .HasColumnType("int");

                    b.Property<int?>("AcertpixAnaliseId")
                        .HasColumnType("int");

                    b.Property<float?>("AcertpixDocumentoscopiaScore")
                        .HasColumnType("real");

                    b.Property<string>("AcertpixMotivoTexto")
                        .HasMaxLength(500)
                        .HasColumnType("nvarchar(500)");

                    b.Property<string>("AcertpixProduct")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<float?>("AcertpixSimilarity")
                        .HasColumnType("real");

                    b.Property<int?>("AcertpixStatus")
                        .HasColumnType("int");

                    b.Property<string>("AcertpixStatusName")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<float?>("BasicValidationNameSimilarityCNH")
                        .HasColumnType("real");

                    b.Property<float?>("BasicValidationNameSimilarityRFB")
                        .HasColumnType("real");

                    b.Property<bool?>("BasicValidationSuccess")
                        .HasColumnType("bit");

                    b.Property<string>("NorletraPSBioAgencyId")
                        .HasMaxLength(500)
                        .HasColumnType("nvarchar(500)");

                    b.Property<string>("NorletraPSBioAgencyType")
                        .HasMaxLength(500)
                        .HasColumnType("nvarchar(500)");

                    b.Property<string>("NorletraPSBioSourceCode")
                        .HasMaxLength(2)
                        .HasColumnType("nvarchar(2)");

                    b.Property<string>("NorletraPSBioStatusJson")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.Guid?>("DeviceId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("FaceValidationProbability")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<bool?>("FaceValidationResponseAvailable")
                        .HasColumnType("bit");

                    b.Property<float?>("FaceValidationSimilarity")
                        .HasColumnType("real");

                    b.Property<global::System.Guid?>("LivenessAttemptId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("LivenessImageBlobId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<bool?>("LivenessSuccess")
                        .HasColumnType("bit");

                    b.Property<string>("OrderDeclineReasonCode")
                        .HasMaxLength(10)
                        .HasColumnType("nvarchar(10)");

                    b.Property<bool?>("OrderFromQueue")
                        .HasColumnType("bit");

                    b.Property<string>("OrderPendencyReasonCode")
                        .HasMaxLength(10)
                        .HasColumnType("nvarchar(10)");

                    b.Property<string>("OrderRevocationReasonCode")
                        .HasMaxLength(10)
                        .HasColumnType("nvarchar(10)");

                    b.Property<string>("OrderUnlockReasonCode")
                        .HasMaxLength(8)
                        .HasColumnType("nvarchar(8)");

                    b.Property<string>("OtpPurposeCode")
                        .HasMaxLength(3)
                        .HasColumnType("nvarchar(3)");

                    b.Property<float?>("QRCodeValidationNameSimilarity")
                        .HasColumnType("real");

                    b.Property<bool?>("QRCodeValidationSuccess")
                        .HasColumnType("bit");

                    b.Property<string>("ReasonDesc")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("SafQueryJson")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.Guid?>("SuspectedFaceBiometricsBlobId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("SuspectedFaceBiometricsMimeType")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("UserAgent")
                        .HasMaxLength(500)
                        .HasColumnType("nvarchar(500)");

                    b.HasKey("EventId");

                    b.HasIndex("DeviceId");

                    b.ToTable("EventData", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Holder", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("AddressComplement")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("AddressNumber")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("AlternativeEmailAddress")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("AlternativePhone")
                        .HasMaxLength(25)
                        .HasColumnType("nvarchar(25)");

                    b.Property<global::System.DateTime>("BirthDate")
                        .HasColumnType("datetime2");

                    b.Property<string>("City")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("Country")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("Discriminator")
                        .IsRequired()
                        .HasMaxLength(21)
                        .HasColumnType("nvarchar(21)");

                    b.Property<string>("District")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<bool>("IsPristine")
                        .HasColumnType("bit");

                    b.Property<string>("NormalizedEmailAddress")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("NormalizedOrganizationIdentifier")
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)");

                    b.Property<string>("NormalizedOrganizationName")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("OrganizationIdentifier")
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)");

                    b.Property<string>("OrganizationName")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("Phone")
                        .HasMaxLength(25)
                        .HasColumnType("nvarchar(25)");

                    b.Property<string>("StateCode")
                        .HasMaxLength(30)
                        .HasColumnType("nvarchar(30)");

                    b.Property<string>("Street")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<global::System.DateTime>("UpdateDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("ZipCode")
                        .HasMaxLength(16)
                        .HasColumnType("nvarchar(16)");

                    b.HasKey("Id");

                    b.ToTable("Holders", (string)null);

                    b.HasDiscriminator().HasValue("Holder");

                    b.UseTphMappingStrategy();
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.HolderFile", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreationDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("DocumentPartCode")
                        .HasMaxLength(3)
                        .HasColumnType("nvarchar(3)");

                    b.Property<string>("FileName")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<global::System.Guid>("HolderId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("MimeType")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("nvarchar(255)");

                    b.Property<global::System.Guid?>("SourceSignatureStorageId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("SourceStorageId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("SubtypeCode")
                        .HasMaxLength(8)
                        .HasColumnType("nvarchar(8)");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("nvarchar(16)");

                    b.HasKey("Id");

                    b.HasIndex("HolderId");

                    b.ToTable("HolderFiles", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.HolderType", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("CertificationAuthorityId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Code")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<bool>("ConfirmationRequired")
                        .HasColumnType("bit");

                    b.Property<global::System.DateTime>("CreationDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<bool>("IsDisabled")
                        .HasColumnType("bit");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("NormalizedCode")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("NormalizedName")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("OptionalDocumentTypeCodes")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("RequiredDocumentTypeCodes")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdateDateUtc")
                        .HasColumnType("datetime2");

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
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("AlternativeEmailAddress")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("AlternativePhone")
                        .HasMaxLength(25)
                        .HasColumnType("nvarchar(25)");

                    b.Property<global::System.DateTime>("BirthDate")
                        .HasColumnType("datetime2");

                    b.Property<string>("EmailAddress")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("Identification")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)");

                    b.Property<string>("IdentificationExpediter")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("nvarchar(10)");

                    b.Property<string>("IdentificationFederativeUnit")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("nvarchar(10)");

                    b.Property<string>("Identifier")
                        .IsRequired()
                        .HasMaxLength(11)
                        .HasColumnType("nvarchar(11)");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("Phone")
                        .IsRequired()
                        .HasMaxLength(25)
                        .HasColumnType("nvarchar(25)");

                    b.Property<string>("Responsability")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.HasKey("Id");

                    b.ToTable("LegalRepresentants", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Notification", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("AgentId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreationDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime?>("EmailSentDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<bool>("IsCompleted")
                        .HasColumnType("bit");

                    b.Property<global::System.Guid?>("OrderId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime?>("SmsSentDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(2)
                        .HasColumnType("nvarchar(2)");

                    b.HasKey("Id");

                    b.HasIndex("AgentId");

                    b.HasIndex("OrderId");

                    b.ToTable("Notifications", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Order", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("ActiveVideoConferenceId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("AdditionalDossierStorageId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("AgreementSignatureStorageId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("AgreementStorageId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("AmpliaCertificateId")
                        .IsConcurrencyToken()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime?>("ApprovalDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("CertificatePrivateKeyId")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<global::System.DateTime?>("CertificateValidityEndDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime?>("CertificateValidityStartDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("Comment")
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("CompletedValidationStepsFlags")
                        .HasColumnType("int");

                    b.Property<global::System.Guid?>("ConfirmationAgentId")
                        .IsConcurrencyToken()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime?>("ConfirmationDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime?>("ConfirmationQueueEnterDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<int>("ConfirmationRequirementReasonsFlags")
                        .HasColumnType("int");

                    b.Property<global::System.DateTime>("CreationDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("CreatorId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("CryptoDeviceManufacturer")
                        .HasMaxLength(255)
                        .HasColumnType("nvarchar(255)");

                    b.Property<string>("CryptoDeviceModel")
                        .HasMaxLength(255)
                        .HasColumnType("nvarchar(255)");

                    b.Property<string>("CryptoDeviceProviderCode")
                        .HasMaxLength(10)
                        .HasColumnType("nvarchar(10)");

                    b.Property<string>("CryptoDeviceSerialNumber")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("CsrFileName")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<bool>("CsrPreUploaded")
                        .HasColumnType("bit");

                    b.Property<global::System.Guid?>("CsrStorageId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("CustomerAccountId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Discriminator")
                        .IsRequired()
                        .HasMaxLength(21)
                        .HasColumnType("nvarchar(21)");

                    b.Property<global::System.Guid?>("DossierStorageId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("EvidencesStorageId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<bool>("HasChangesAfterDossierSignature")
                        .HasColumnType("bit");

                    b.Property<global::System.Guid>("HolderId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("HolderTypeId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<bool>("IgnoreAutomaticSafMatch")
                        .HasColumnType("bit");

                    b.Property<bool>("IsArchived")
                        .HasColumnType("bit");

                    b.Property<global::System.DateTime?>("IssueDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("IssueTypeCode")
                        .IsRequired()
                        .HasMaxLength(2)
                        .HasColumnType("nvarchar(2)");

                    b.Property<bool>("IssuerAcceptedVideoIdentificationTerms")
                        .HasColumnType("bit");

                    b.Property<string>("IssuerIpAddress")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<global::System.DateTime?>("LastResendIssueNotificationDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime?>("LastResourceUpdateDateUtc")
                        .IsConcurrencyToken()
                        .HasColumnType("datetime2");

                    b.Property<bool>("LivenessBypassed")
                        .HasColumnType("bit");

                    b.Property<int>("LivenessCount")
                        .HasColumnType("int");

                    b.Property<global::System.Guid?>("LivenessLastAttemptId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("LivenessLastImageStorageId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<int>("LivenessSessionCount")
                        .HasColumnType("int");

                    b.Property<global::System.Guid?>("LivenessSessionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<bool>("LivenessSucceeded")
                        .HasColumnType("bit");

                    b.Property<global::System.Guid?>("LivenessTrailStorageId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("MachineName")
                        .HasMaxLength(15)
                        .HasColumnType("nvarchar(15)");

                    b.Property<string>("MachineUserName")
                        .HasMaxLength(32)
                        .HasColumnType("nvarchar(32)");

                    b.Property<global::System.DateTime?>("MaxConfirmationDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("NormalizedNumber")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("NormalizedSaleNumber")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("Number")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("PaymentTypeCode")
                        .HasMaxLength(8)
                        .HasColumnType("nvarchar(8)");

                    b.Property<string>("ProtectedIssueKey1")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("ProtectedIssueKey2")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<global::System.Guid>("RegistrationAuthorityId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("ReusedOrderId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime?>("RevocationDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("RevocationDocumentStorageId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<byte[]>("RowVersion")
                        .IsConcurrencyToken()
                        .IsRequired()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    b.Property<global::System.Guid?>("SafSearchByOrderDataStorageId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("SafSearchByQueryStorageId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("SaleNumber")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<int>("SchemeVersion")
                        .HasColumnType("int");

                    b.Property<string>("SerialNumber")
                        .HasMaxLength(40)
                        .HasColumnType("nvarchar(40)");

                    b.Property<global::System.Guid?>("SignedValidationAgreementStorageId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("StatusCode")
                        .IsConcurrencyToken()
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("nvarchar(10)");

                    b.Property<bool>("Suspected")
                        .HasColumnType("bit");

                    b.Property<global::System.Guid>("TypeId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("UpdateDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("ValidationAgentId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("ValidationAgentIpAddress")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<global::System.DateTime?>("ValidationDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("ValidationIbgeCode")
                        .HasMaxLength(10)
                        .HasColumnType("nvarchar(10)");

                    b.Property<string>("Validity")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("nvarchar(10)");

                    b.Property<global::System.Guid?>("VideoIdentificationBlobId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("VideoIdentificationReportBlobId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("VideoIdentificationResponseBlobId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("VideoIdentificationSessionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime?>("VideoIdentificationValidationQueueEnterDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<int>("WaitingResourcesReasonsFlags")
                        .HasColumnType("int");

                    b.Property<bool>("WasEverPending")
                        .HasColumnType("bit");

                    b.HasKey("Id");

                    b.HasIndex("ActiveVideoConferenceId")
                        .IsUnique()
                        .HasFilter("[ActiveVideoConferenceId] IS NOT NULL");

                    b.HasIndex("ConfirmationAgentId");

                    b.HasIndex("CreatorId");

                    b.HasIndex("CustomerAccountId");

                    b.HasIndex("HolderId")
                        .IsUnique();

                    b.HasIndex("HolderTypeId");

                    b.HasIndex("NormalizedNumber")
                        .IsUnique()
                        .HasFilter("[NormalizedNumber] IS NOT NULL");

                    b.HasIndex("NormalizedSaleNumber");

                    b.HasIndex("RegistrationAuthorityId");

                    b.HasIndex("ReusedOrderId");

                    b.HasIndex("SchemeVersion");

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
                        .HasColumnType("int");

                    global::Microsoft.EntityFrameworkCore.SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Seq"));

                    b.Property<int>("AppliedSeq")
                        .HasColumnType("int");

                    b.Property<global::System.DateTime>("CreationDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("OrderId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Seq");

                    b.HasIndex("AppliedSeq")
                        .IsUnique();

                    b.ToTable("OrderNumbers", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.OrderOtp", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("DateCreatedUtc")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime>("DateSentUtc")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime>("DateSucceededUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("DeliveryMethodCode")
                        .IsRequired()
                        .HasMaxLength(2)
                        .HasColumnType("nvarchar(2)");

                    b.Property<string>("Hash")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("MessageId")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<global::System.Guid>("OrderId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("PurposeCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("nvarchar(3)");

                    b.Property<string>("SenderName")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("nvarchar(32)");

                    b.HasKey("Id");

                    b.HasIndex("OrderId");

                    b.ToTable("OrderOtps", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.OrderStatusTransition", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("AgentId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("ConfirmationAgentId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("DateUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("DeclineReasonCode")
                        .HasMaxLength(10)
                        .HasColumnType("nvarchar(10)");

                    b.Property<string>("Description")
                        .HasMaxLength(500)
                        .HasColumnType("nvarchar(500)");

                    b.Property<global::System.Guid?>("OrderCreatorId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("OrderId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("PendencyReasonCode")
                        .HasMaxLength(10)
                        .HasColumnType("nvarchar(10)");

                    b.Property<string>("PreviousStatusCode")
                        .HasMaxLength(10)
                        .HasColumnType("nvarchar(10)");

                    b.Property<string>("ReasonDesc")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("RevocationReasonCode")
                        .HasMaxLength(10)
                        .HasColumnType("nvarchar(10)");

                    b.Property<string>("StatusCode")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("nvarchar(10)");

                    b.Property<global::System.Guid?>("ValidationAgentId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("AgentId");

                    b.HasIndex("ConfirmationAgentId");

                    b.HasIndex("OrderId");

                    b.HasIndex("ValidationAgentId");

                    b.HasIndex("OrderCreatorId", "DateUtc");

                    b.ToTable("OrderStatusTransitions", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.PkiBrazilDailyReport", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("BlobId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("CertificationAuthorityId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("Date")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime?>("DateGeneratedUtc")
                        .HasColumnType("datetime2");

                    b.Property<bool>("Pending")
                        .HasColumnType("bit");

                    b.HasKey("Id");

                    b.HasIndex("CertificationAuthorityId", "Date")
                        .IsUnique();

                    b.ToTable("PkiBrazilDailyReports", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.RegistrationAgent", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("AddressComplement")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("AddressNumber")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<bool>("AllowCertificationAuthorityConfirmation")
                        .HasColumnType("bit");

                    b.Property<bool>("AllowPresentialIssue")
                        .HasColumnType("bit");

                    b.Property<bool>("AllowVideoConferenceIssue")
                        .HasColumnType("bit");

                    b.Property<string>("AlternativeEmailAddress")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("AlternativePhone")
                        .HasMaxLength(25)
                        .HasColumnType("nvarchar(25)");

                    b.Property<bool>("CertificateApproved")
                        .HasColumnType("bit");

                    b.Property<global::System.Guid?>("CertificateBlobId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("CertificateIssuerCommonName")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("CertificateSerialNumber")
                        .HasMaxLength(40)
                        .HasColumnType("nvarchar(40)");

                    b.Property<string>("City")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<bool>("ConfirmationAlwaysRequired")
                        .HasColumnType("bit");

                    b.Property<string>("Country")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<global::System.DateTime>("CreationDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("District")
                        .HasMaxLength(150)
                        .HasColumnType("nvarchar(150)");

                    b.Property<int>("EducationConclusionYear")
                        .HasColumnType("int");

                    b.Property<int?>("EducationLevel")
                        .HasColumnType("int");

                    b.Property<string>("EducationalInstitution")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("EmailAddress")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("EnrolledFingersJson")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<bool>("EnrollmentApproved")
                        .HasColumnType("bit");

                    b.Property<string>("EnrollmentId")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<global::System.Guid?>("EnrollmentRequestBlobId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime?>("GraphoscopyConclusionDate")
                        .HasColumnType("datetime2");

                    b.Property<string>("GraphoscopyEntityName")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("Identification")
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)");

                    b.Property<string>("IdentificationExpediter")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("IdentificationFederativeUnit")
                        .HasMaxLength(2)
                        .HasColumnType("nvarchar(2)");

                    b.Property<string>("MotherName")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("Phone")
                        .IsRequired()
                        .HasMaxLength(25)
                        .HasColumnType("nvarchar(25)");

                    b.Property<global::System.Guid>("RegistrationAuthorityId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<int>("RoleFlags")
                        .HasColumnType("int");

                    b.Property<global::System.Guid>("ServicePlaceId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("SocialName")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("StateCode")
                        .HasMaxLength(2)
                        .HasColumnType("nvarchar(2)");

                    b.Property<string>("StatusCode")
                        .IsRequired()
                        .HasMaxLength(6)
                        .HasColumnType("nvarchar(6)");

                    b.Property<string>("Street")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<global::System.DateTime?>("TrainingConclusionDate")
                        .HasColumnType("datetime2");

                    b.Property<string>("TrainingEntityName")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<int?>("TrainingType")
                        .HasColumnType("int");

                    b.Property<global::System.DateTime>("UpdateDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("VoterTitleCity")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("VoterTitleNumber")
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)");

                    b.Property<string>("VoterTitleSection")
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)");

                    b.Property<string>("VoterTitleState")
                        .HasMaxLength(2)
                        .HasColumnType("nvarchar(2)");

                    b.Property<int?>("VoterTitleType")
                        .HasColumnType("int");

                    b.Property<string>("VoterTitleZone")
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)");

                    b.Property<string>("WorkCardNumber")
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)");

                    b.Property<string>("WorkCardSeries")
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)");

                    b.Property<string>("ZipCode")
                        .HasMaxLength(8)
                        .HasColumnType("nvarchar(8)");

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
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("AlternativeEmailAddress")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("AlternativePhone")
                        .HasMaxLength(25)
                        .HasColumnType("nvarchar(25)");

                    b.Property<global::System.DateTime>("BirthDate")
                        .HasColumnType("datetime2");

                    b.Property<string>("EmailAddress")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("Identifier")
                        .IsRequired()
                        .HasMaxLength(11)
                        .HasColumnType("nvarchar(11)");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("Phone")
                        .IsRequired()
                        .HasMaxLength(25)
                        .HasColumnType("nvarchar(25)");

                    b.HasKey("Id");

                    b.ToTable("Responsibles", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SafEntity", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<int>("Code")
                        .HasColumnType("int");

                    b.Property<string>("Name")
                        .HasMaxLength(500)
                        .HasColumnType("nvarchar(500)");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("nvarchar(8)");

                    b.HasKey("Id");

                    b.HasIndex("TypeCode", "Code")
                        .IsUnique();

                    b.ToTable("SafEntities", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SafFeatureType", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<int>("Code")
                        .HasColumnType("int");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("nvarchar(255)");

                    b.HasKey("Id");

                    b.HasIndex("Code")
                        .IsUnique();

                    b.ToTable("SafFeatureTypes", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SafFeatureValue", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<int>("Code")
                        .HasColumnType("int");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("nvarchar(255)");

                    b.Property<global::System.Guid>("TypeId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("TypeId", "Code")
                        .IsUnique();

                    b.ToTable("SafFeatureValues", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SafOccurrence", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("BlobId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Cpf")
                        .HasMaxLength(11)
                        .HasColumnType("nvarchar(11)");

                    b.Property<global::System.DateTime?>("Date")
                        .HasColumnType("datetime2");

                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("Identification")
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)");

                    b.Property<string>("Identification2")
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)");

                    b.Property<int?>("IdentificationExpediterCode")
                        .HasColumnType("int");

                    b.Property<string>("IdentificationFederativeUnit")
                        .HasMaxLength(2)
                        .HasColumnType("nvarchar(2)");

                    b.Property<global::System.DateTime?>("LastSyncDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("Number")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("nvarchar(255)");

                    b.Property<bool>("PendingProcess")
                        .HasColumnType("bit");

                    b.Property<bool>("PendingSync")
                        .HasColumnType("bit");

                    b.Property<string>("Phone")
                        .HasMaxLength(25)
                        .HasColumnType("nvarchar(25)");

                    b.Property<int?>("PhotoCount")
                        .HasColumnType("int");

                    b.Property<bool>("Top")
                        .HasColumnType("bit");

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
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("FeatureId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("OccurenceId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("FeatureId");

                    b.HasIndex("OccurenceId");

                    b.ToTable("SafOccurrenceFeatures", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Setting", b =>
                {
                    b.Property<string>("Name")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("Value")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("Name");

                    b.ToTable("Settings", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.StateEntry", b =>
                {
                    b.Property<string>("Key")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("Value")
                        .HasMaxLength(255)
                        .HasColumnType("nvarchar(255)");

                    b.HasKey("Key");

                    b.ToTable("StateEntries", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Subscription", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("AddressComplement")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("AddressNumber")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("Alias")
                        .HasMaxLength(300)
                        .HasColumnType("nvarchar(300)");

                    b.Property<string>("AlternativeEmailAddress")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("AlternativePhone")
                        .HasMaxLength(25)
                        .HasColumnType("nvarchar(25)");

                    b.Property<string>("City")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("CorporateName")
                        .IsRequired()
                        .HasMaxLength(300)
                        .HasColumnType("nvarchar(300)");

                    b.Property<string>("Country")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<global::System.DateTime>("CreationDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("Discriminator")
                        .IsRequired()
                        .HasMaxLength(34)
                        .HasColumnType("nvarchar(34)");

                    b.Property<global::System.DateTime?>("DispatchDate")
                        .HasColumnType("datetime2");

                    b.Property<string>("District")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("EmailAddress")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<bool>("IsDeleted")
                        .HasColumnType("bit");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(300)
                        .HasColumnType("nvarchar(300)");

                    b.Property<string>("NormalizedCity")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("NormalizedCorporateName")
                        .HasMaxLength(300)
                        .HasColumnType("nvarchar(300)");

                    b.Property<string>("NormalizedName")
                        .HasMaxLength(300)
                        .HasColumnType("nvarchar(300)");

                    b.Property<global::System.Guid?>("ParentSubscriptionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Phone")
                        .IsRequired()
                        .HasMaxLength(25)
                        .HasColumnType("nvarchar(25)");

                    b.Property<global::System.Guid>("ResponsibleId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("StateCode")
                        .IsRequired()
                        .HasMaxLength(30)
                        .HasColumnType("nvarchar(30)");

                    b.Property<string>("StatusCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("nvarchar(3)");

                    b.Property<string>("Street")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<global::System.DateTime>("UpdateDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("ZipCode")
                        .HasMaxLength(16)
                        .HasColumnType("nvarchar(16)");

                    b.HasKey("Id");

                    b.HasIndex("ParentSubscriptionId")
                        .IsUnique()
                        .HasFilter("[ParentSubscriptionId] IS NOT NULL");

                    b.HasIndex("ResponsibleId");

                    b.ToTable("Subscriptions", (string)null);

                    b.HasDiscriminator().HasValue("Subscription");

                    b.UseTphMappingStrategy();
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SubscriptionAccess", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    global::Microsoft.EntityFrameworkCore.SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<global::System.Guid>("AgentId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("AlternativeEmailAddress")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("AlternativePhone")
                        .HasMaxLength(25)
                        .HasColumnType("nvarchar(25)");

                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("Phone")
                        .HasMaxLength(25)
                        .HasColumnType("nvarchar(25)");

                    b.Property<int>("RoleFlags")
                        .HasColumnType("int");

                    b.Property<global::System.Guid>("SubscriptionId")
                        .HasColumnType("uniqueidentifier");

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
                        .HasColumnType("uniqueidentifier");

                    b.Property<int>("PermissionFlags")
                        .HasColumnType("int");

                    b.Property<global::System.Guid>("SubscriptionAccesId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("SubscriptionAccesItemTypeCode")
                        .IsRequired()
                        .HasMaxLength(15)
                        .HasColumnType("nvarchar(15)");

                    b.Property<int?>("SubscriptionAccessId")
                        .HasColumnType("int");

                    b.HasKey("Id");

                    b.HasIndex("SubscriptionAccessId");

                    b.ToTable("SubscriptionAccessItem", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.UsedNonce", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    global::Microsoft.EntityFrameworkCore.SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<global::System.DateTime>("KeepUntilUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("Value")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("nvarchar(32)");

                    b.HasKey("Id");

                    b.ToTable("UsedNonces", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.UserExtraInformation", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("AddressComplement")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("AddressNumber")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("City")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("Country")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("District")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("EducationCode")
                        .HasMaxLength(2)
                        .HasColumnType("nvarchar(2)");

                    b.Property<int>("GraduationYear")
                        .HasColumnType("int");

                    b.Property<global::System.DateTime?>("GraphoscopyDate")
                        .HasColumnType("datetime2");

                    b.Property<string>("GraphoscopyEntity")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Identification")
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)");

                    b.Property<string>("IdentificationExpediter")
                        .HasMaxLength(10)
                        .HasColumnType("nvarchar(10)");

                    b.Property<string>("IdentificationFederativeUnit")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("nvarchar(10)");

                    b.Property<string>("MotherName")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("SchoolName")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("SocialName")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("StateCode")
                        .HasMaxLength(30)
                        .HasColumnType("nvarchar(30)");

                    b.Property<string>("Street")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<global::System.DateTime?>("TrainingDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("TrainingEntity")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("VoterCity")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("VoterFederativeUnit")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("nvarchar(10)");

                    b.Property<int>("VoterSection")
                        .HasColumnType("int");

                    b.Property<string>("VoterTitle")
                        .HasMaxLength(15)
                        .HasColumnType("nvarchar(15)");

                    b.Property<int>("VoterZone")
                        .HasColumnType("int");

                    b.Property<string>("WorkerPermit")
                        .HasMaxLength(10)
                        .HasColumnType("nvarchar(10)");

                    b.Property<string>("WorkerPermitSerie")
                        .HasMaxLength(10)
                        .HasColumnType("nvarchar(10)");

                    b.Property<string>("ZipCode")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("nvarchar(16)");

                    b.HasKey("Id");

                    b.ToTable("UserExtrasInformations", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.VideoConference", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("ActionStepCode")
                        .HasMaxLength(5)
                        .HasColumnType("nvarchar(5)");

                    b.Property<global::System.DateTime?>("AgreementAcceptanceDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("AgreementPreviewStorageId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreationDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("EncryptedRecordingStorageId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime?>("EndDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<int>("Index")
                        .HasColumnType("int");

                    b.Property<global::System.Guid>("OrderId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime?>("RecordingEndDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime?>("RecordingStartDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("RecordingStorageId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("SubtitlesStorageId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime?>("UserAcceptanceDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    b.HasIndex("OrderId", "Index")
                        .IsUnique();

                    b.ToTable("VideoConferences", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.WebhookNotification", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("ApplicationId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<int>("Attempts")
                        .HasColumnType("int");

                    b.Property<global::System.DateTime>("DateEmittedUtc")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime>("DateLastAttemptUtc")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("EntityId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("EntityTypeCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("nvarchar(3)");

                    b.Property<global::System.Guid>("LastErrorResponseBlobId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<int>("LastResponseStatusCode")
                        .HasColumnType("int");

                    b.Property<int>("LastResponseTimeMilliseconds")
                        .HasColumnType("int");

                    b.Property<bool>("Notified")
                        .HasColumnType("bit");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("nvarchar(8)");

                    b.HasKey("Id");

                    b.HasIndex("ApplicationId");

                    b.ToTable("WebhookNotifications", (string)null);
                });

            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Event<Melsano.AmpliaRegNg.Site.Entities.Subscription, Melsano.AmpliaRegNg.Site.Entities.Agent, Melsano.AmpliaRegNg.Site.Entities.SubscriptionAccess, Melsano.AmpliaRegNg.Api.EventTypes, Melsano.AmpliaRegNg.Api.EntityTypes, Melsano.AmpliaRegNg.Api.Roles, Melsano.AmpliaRegNg.Api.RootRoles>", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    global::Microsoft.EntityFrameworkCore.SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<global::System.Guid?>("AgentId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("DateUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("Details")
                        .HasMaxLength(1024)
                        .HasColumnType("nvarchar(1024)");

                    b.Property<global::System.Guid>("EntityId")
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

                    b.Property<global::System.Guid?>("SubscriptionId")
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

            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Invite<Melsano.AmpliaRegNg.Site.Entities.Subscription, Melsano.AmpliaRegNg.Site.Entities.Agent, Melsano.AmpliaRegNg.Site.Entities.SubscriptionAccess, Melsano.AmpliaRegNg.Api.Authorization.AuthorizationData, Melsano.AmpliaRegNg.Api.Authorization.RootAuthorizationData, Melsano.AmpliaRegNg.Api.EntityTypes, Melsano.AmpliaRegNg.Api.Roles, Melsano.AmpliaRegNg.Api.RootRoles>", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("AccessJson")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.Guid>("AgentId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("ClaimCode")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("EmailAddress")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<global::System.Guid?>("SubscriptionId")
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
                    b.Property<global::System.Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("FailedHealthCheck")
                        .IsRequired()
                        .HasMaxLength(100)
                        .IsFixedLength(true)
                        .HasColumnType("nchar(100)");

                    b.Property<bool>("IsHealthy")
                        .HasColumnType("bit");

                    b.Property<global::System.DateTime>("LastHeartbeatUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(300)
                        .HasColumnType("nvarchar(300)");

                    b.Property<global::System.DateTime>("StartDateUtc")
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

                    global::Microsoft.EntityFrameworkCore.SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<global::System.DateTime>("DateVerifiedUtc")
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

                    global::Microsoft.EntityFrameworkCore.SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<string>("FriendlyName")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Xml")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("Id");

                    b.ToTable("DataProtectionKeys", (string)null);
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Application", b =>
                {
                    b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Agent");

                    b.Property<string>("GrantAppId")
                        .HasMaxLength(36)
                        .HasColumnType("nvarchar(36)");

                    b.Property<bool>("IsDeleted")
                        .HasColumnType("bit");

                    b.Property<global::System.Guid?>("SubscriptionId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("WebhookProtectedSecret")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("WebhookSettingsJson")
                        .HasColumnType("nvarchar(max)");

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
                        .HasColumnType("datetime2");

                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<global::System.Guid?>("ExtraInformationId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Identifier")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)");

                    b.Property<bool>("IsAuthenticationLocked")
                        .HasColumnType("bit");

                    b.Property<global::System.DateTime?>("LastAccessDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("NormalizedEmailAddress")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("NormalizedIdentifier")
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)");

                    b.Property<global::System.DateTime>("ProfileUpdateDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("Subject")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.HasIndex("ExtraInformationId")
                        .IsUnique()
                        .HasFilter("[ExtraInformationId] IS NOT NULL");

                    b.HasIndex("Subject")
                        .IsUnique()
                        .HasFilter("[Subject] IS NOT NULL");

                    b.HasDiscriminator().HasValue("User");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.BrazilCertificateType", b =>
                {
                    b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.CertificateType");

                    b.Property<bool>("AppendIdentifierToCommonName")
                        .HasColumnType("bit");

                    b.Property<bool>("AppendLocality")
                        .HasColumnType("bit");

                    b.Property<string>("AppendStateNameTypeCode")
                        .IsRequired()
                        .HasMaxLength(4)
                        .HasColumnType("nvarchar(4)");

                    b.Property<string>("BrazilTypeCode")
                        .IsRequired()
                        .HasMaxLength(2)
                        .HasColumnType("nvarchar(2)");

                    b.Property<string>("DNOrganization")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("OrganizationalUnitsJson")
                        .HasColumnType("nvarchar(max)");

                    b.HasDiscriminator().HasValue("BrazilCertificateType");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.CaboVerdeCertificateType", b =>
                {
                    b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.CertificateType");

                    b.Property<string>("CaboVerdeTypeCode")
                        .IsRequired()
                        .HasMaxLength(2)
                        .HasColumnType("nvarchar(2)");

                    b.Property<string>("CustomTypeDenominator")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<bool>("IsFaturaEletronica")
                        .HasColumnType("bit");

                    b.HasDiscriminator().HasValue("CaboVerdeCertificateType");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.ParaguayCertificateType", b =>
                {
                    b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.CertificateType");

                    b.Property<string>("ParaguayTypeCode")
                        .IsRequired()
                        .HasMaxLength(1)
                        .HasColumnType("nvarchar(1)");

                    b.HasDiscriminator().HasValue("ParaguayCertificateType");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SslCertificateType", b =>
                {
                    b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.CertificateType");

                    b.Property<string>("EVCountryModeCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("nvarchar(3)");

                    b.Property<string>("ExtendedKeyUsagesJson")
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool>("IncludeComplianceStatement")
                        .HasColumnType("bit");

                    b.Property<string>("KeyUsagesJson")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("LegislationCountryCode")
                        .HasMaxLength(2)
                        .HasColumnType("nvarchar(2)");

                    b.Property<int>("MaxAlternativeDnsNames")
                        .HasColumnType("int");

                    b.Property<string>("QualifiedTypeCode")
                        .HasMaxLength(2)
                        .HasColumnType("nvarchar(2)");

                    b.Property<string>("RegistrationSchemeIdentifier")
                        .HasMaxLength(3)
                        .HasColumnType("nvarchar(3)");

                    b.Property<string>("SerialNumberModeCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("nvarchar(3)");

                    b.HasDiscriminator().HasValue("SslCertificateType");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.BrazilHolder", b =>
                {
                    b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Holder");

                    b.Property<string>("Annotation")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("Caepf")
                        .HasMaxLength(14)
                        .HasColumnType("nvarchar(14)");

                    b.Property<string>("Cei")
                        .HasMaxLength(12)
                        .HasColumnType("nvarchar(12)");

                    b.Property<string>("Cpf")
                        .IsRequired()
                        .HasMaxLength(11)
                        .HasColumnType("nvarchar(11)");

                    b.Property<string>("FullName")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("Identification")
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)")
                        .HasColumnName("Identification");

                    b.Property<string>("IdentificationExpediter")
                        .HasMaxLength(10)
                        .HasColumnType("nvarchar(10)");

                    b.Property<string>("IdentificationFederativeUnit")
                        .HasMaxLength(10)
                        .HasColumnType("nvarchar(10)");

                    b.Property<string>("IdentificationTypeCode")
                        .HasMaxLength(3)
                        .HasColumnType("nvarchar(3)");

                    b.Property<string>("Nis")
                        .HasMaxLength(11)
                        .HasColumnType("nvarchar(11)");

                    b.Property<string>("NormalizedFullName")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.HasIndex("Cpf");

                    b.HasDiscriminator().HasValue("BrazilHolder");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.CaboVerdeHolder", b =>
                {
                    b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Holder");

                    b.Property<string>("BirthCountryCode")
                        .IsRequired()
                        .HasMaxLength(2)
                        .HasColumnType("nvarchar(2)");

                    b.Property<string>("GivenNames")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)")
                        .HasColumnName("CaboVerdeHolder_GivenNames");

                    b.Property<string>("Identification")
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)")
                        .HasColumnName("CaboVerdeHolder_Identification");

                    b.Property<string>("IdentificationCountryCode")
                        .HasMaxLength(2)
                        .HasColumnType("nvarchar(2)");

                    b.Property<string>("Locality")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("Nif")
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)");

                    b.Property<string>("NormalizedGivenNames")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)")
                        .HasColumnName("CaboVerdeHolder_NormalizedGivenNames");

                    b.Property<string>("NormalizedIdentification")
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)")
                        .HasColumnName("CaboVerdeHolder_NormalizedIdentification");

                    b.Property<string>("NormalizedNif")
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)");

                    b.Property<string>("NormalizedSurnames")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)")
                        .HasColumnName("CaboVerdeHolder_NormalizedSurnames");

                    b.Property<string>("OrganizationTradeName")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("OrganizationUnit")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)")
                        .HasColumnName("CaboVerdeHolder_OrganizationUnit");

                    b.Property<string>("State")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("Surnames")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)")
                        .HasColumnName("CaboVerdeHolder_Surnames");

                    b.Property<string>("Title")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.HasIndex("NormalizedNif");

                    b.HasIndex("NormalizedIdentification", "IdentificationCountryCode");

                    b.HasDiscriminator().HasValue("CaboVerdeHolder");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.ParaguayHolder", b =>
                {
                    b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Holder");

                    b.Property<string>("Application")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("GenderCode")
                        .HasMaxLength(1)
                        .HasColumnType("nvarchar(1)");

                    b.Property<string>("GivenNames")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("Identification")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)")
                        .HasColumnName("ParaguayHolder_Identification");

                    b.Property<string>("IdentificationTypeCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("nvarchar(3)");

                    b.Property<string>("NormalizedGivenNames")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("NormalizedIdentification")
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)");

                    b.Property<string>("NormalizedOrganizationTitle")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("NormalizedSurnames")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("OrganizationTitle")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("OrganizationUnit")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("Surnames")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.HasIndex("NormalizedIdentification", "IdentificationTypeCode");

                    b.ToTable("Holders", t =>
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
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("BusinessCategoryCode")
                        .HasMaxLength(6)
                        .HasColumnType("nvarchar(6)");

                    b.Property<string>("CountryCode")
                        .HasMaxLength(2)
                        .HasColumnType("nvarchar(2)");

                    b.Property<string>("EVCountryCode")
                        .HasMaxLength(2)
                        .HasColumnType("nvarchar(2)");

                    b.Property<string>("Locality")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("NormalizedPrimaryDnsName")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("NormalizedSerialNumber")
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)");

                    b.Property<string>("OrganizationUnit")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("PrimaryDnsName")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("SerialNumber")
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)");

                    b.Property<string>("State")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("StreetAddress")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.HasIndex("PrimaryDnsName");

                    b.ToTable("Holders", t =>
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

                    b.Property<global::System.Guid?>("NorletraPSBioCpfExistsDataBlobId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("NorletraPSBioDataBlobId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime?>("NorletraPSBioDateUtc")
                        .HasColumnType("datetime2");

                    b.Property<string>("NorletraPSBioIdn")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("NorletraPSBioOperationCode")
                        .HasMaxLength(4)
                        .HasColumnType("nvarchar(4)");

                    b.Property<string>("NorletraPSBioRelatedTransactionOperationCode")
                        .HasMaxLength(4)
                        .HasColumnType("nvarchar(4)");

                    b.Property<string>("NorletraPSBioRelatedTransactionStatusJson")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("NorletraPSBioRelatedTransactionTcn")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("NorletraPSBioSourceCode")
                        .HasMaxLength(2)
                        .HasColumnType("nvarchar(2)");

                    b.Property<string>("NorletraPSBioStatusJson")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("NorletraPSBioTcn")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("DataValidResponseTypeCode")
                        .HasMaxLength(8)
                        .HasColumnType("nvarchar(8)");

                    b.Property<bool>("HolderHasCnh")
                        .HasColumnType("bit");

                    b.Property<bool>("TcnCancellationStarted")
                        .HasColumnType("bit");

                    b.HasIndex("NorletraPSBioRelatedTransactionTcn");

                    b.HasIndex("NorletraPSBioTcn");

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

                    b.Property<global::System.Guid?>("AuditOrganizationId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("CertificateRenewalLink")
                        .HasMaxLength(300)
                        .HasColumnType("nvarchar(300)");

                    b.Property<string>("CloudEmissionLink")
                        .HasMaxLength(300)
                        .HasColumnType("nvarchar(300)");

                    b.Property<string>("Cnpj")
                        .IsRequired()
                        .HasMaxLength(14)
                        .HasColumnType("nvarchar(14)");

                    b.Property<bool>("DeviceAuditEnabled")
                        .HasColumnType("bit");

                    b.Property<global::System.Guid>("LegalRepresentantId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("LogoMimeType")
                        .HasMaxLength(255)
                        .HasColumnType("nvarchar(255)");

                    b.Property<string>("LogoName")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<global::System.Guid?>("LogoStorageId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("OnlineEmissionLink")
                        .HasMaxLength(300)
                        .HasColumnType("nvarchar(300)");

                    b.Property<string>("ProcessNumber")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)");

                    b.Property<string>("RepositoryLink")
                        .HasMaxLength(300)
                        .HasColumnType("nvarchar(300)");

                    b.Property<string>("RevocationLink")
                        .HasMaxLength(300)
                        .HasColumnType("nvarchar(300)");

                    b.Property<string>("SiteLink")
                        .HasMaxLength(300)
                        .HasColumnType("nvarchar(300)");

                    b.HasIndex("LegalRepresentantId");

                    b.HasDiscriminator().HasValue("Authority");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.ServicePlace", b =>
                {
                    b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Subscription");

                    b.Property<bool>("AllowApiVisualization")
                        .HasColumnType("bit");

                    b.Property<string>("AmbientTypeCode")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("nvarchar(10)");

                    b.Property<bool>("ConfirmationAlwaysRequired")
                        .HasColumnType("bit");

                    b.Property<int?>("EndTimeMinutes")
                        .HasColumnType("int");

                    b.Property<string>("IbgeCode")
                        .HasMaxLength(10)
                        .HasColumnType("nvarchar(10)");

                    b.Property<bool?>("IsRegulationDeferred")
                        .HasColumnType("bit");

                    b.Property<double?>("Latitude")
                        .HasColumnType("float");

                    b.Property<double?>("Longitude")
                        .HasColumnType("float");

                    b.Property<global::System.Guid>("RegistrationAuthorityId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime?>("RegulationDate")
                        .HasColumnType("datetime2");

                    b.Property<string>("RegulationNote")
                        .HasMaxLength(300)
                        .HasColumnType("nvarchar(300)");

                    b.Property<string>("RegulationOfficeNumber")
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)");

                    b.Property<string>("RegulationProcessNumber")
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)");

                    b.Property<string>("RegulationSenderEntityCode")
                        .HasMaxLength(3)
                        .HasColumnType("nvarchar(3)");

                    b.Property<string>("ServiceNote")
                        .HasMaxLength(300)
                        .HasColumnType("nvarchar(300)");

                    b.Property<int?>("StartTimeMinutes")
                        .HasColumnType("int");

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("nvarchar(3)");

                    b.HasIndex("RegistrationAuthorityId");

                    b.HasDiscriminator().HasValue("ServicePlace");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.CertificationAuthority", b =>
                {
                    b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Authority");

                    b.Property<bool>("AllowConfirmationSegregation")
                        .HasColumnType("bit");

                    b.Property<global::System.Guid?>("AmpliaCaId")
                        .HasColumnType("uniqueidentifier");

                    b.HasIndex("AmpliaCaId")
                        .IsUnique()
                        .HasFilter("[AmpliaCaId] IS NOT NULL");

                    b.HasDiscriminator().HasValue("CertificationAuthority");
                });

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.RegistrationAuthority", b =>
                {
                    b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Authority");

                    b.Property<bool>("AllowConfirmationAgents")
                        .HasColumnType("bit");

                    b.Property<bool>("AllowConfirmationHelp")
                        .HasColumnType("bit");

                    b.Property<global::System.Guid>("CertificationAuthorityId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<bool>("ConfirmationAlwaysRequired")
                        .HasColumnType("bit");

                    b.Property<string>("Note")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.HasIndex("CertificationAuthorityId");

                    b.ToTable("Subscriptions", t =>
                        {
                            t.Property("ConfirmationAlwaysRequired")
                                .HasColumnName("RegistrationAuthority_ConfirmationAlwaysRequired");
                        });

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

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.DocumentValidation", b =>
                {
                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.HolderFile", "DocumentBack")
                        .WithMany()
                        .HasForeignKey("DocumentBackId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.HolderFile", "DocumentFront")
                        .WithMany()
                        .HasForeignKey("DocumentFrontId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.HolderFile", "DocumentQRCode")
                        .WithMany()
                        .HasForeignKey("DocumentQRCodeId");

                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Order", "Order")
                        .WithMany("DocumentValidations")
                        .HasForeignKey("OrderId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("DocumentBack");

                    b.Navigation("DocumentFront");

                    b.Navigation("DocumentQRCode");

                    b.Navigation("Order");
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
                                .HasColumnType("uniqueidentifier");

                            b1.Property<double>("Accuracy")
                                .HasColumnType("float");

                            b1.Property<double>("Latitude")
                                .HasColumnType("float");

                            b1.Property<double>("Longitude")
                                .HasColumnType("float");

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
                                .HasColumnType("uniqueidentifier");

                            b1.Property<int>("FailedAttempts")
                                .HasColumnType("int");

                            b1.Property<int>("LockCount")
                                .HasColumnType("int");

                            b1.Property<global::System.DateTime>("LockedUntilUtc")
                                .HasColumnType("datetime2");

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

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.OrderOtp", b =>
                {
                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Order", "Order")
                        .WithMany("Otps")
                        .HasForeignKey("OrderId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Order");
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

            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.PkiBrazilDailyReport", b =>
                {
                    b.HasOne("Melsano.AmpliaRegNg.Site.Entities.CertificationAuthority", "CertificationAuthority")
                        .WithMany()
                        .HasForeignKey("CertificationAuthorityId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("CertificationAuthority");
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
                    b.Navigation("DocumentValidations");

                    b.Navigation("Notifications");

                    b.Navigation("OrderStatusTransitions");

                    b.Navigation("Otps");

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
