#pragma warning disable 0618

using System;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    public partial class VideoconferenceEncryptedStorageId : Migration
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "8.0.10")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);
            NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Agent", b =>
            {
                _ = b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("uuid");
                _ = b.Property<string>("Discriminator")
                    .IsRequired()
                    .HasMaxLength(13)
                    .HasColumnType("character varying(13)");
                _ = b.Property<bool>("IsLocked")
                    .HasColumnType("boolean");
                _ = b.Property<string>("Name")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("NormalizedName")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<int>("RootRoleFlags")
                    .HasColumnType("integer");
                _ = b.HasKey("Id");
                _ = b.ToTable("Agents");
                _ = b.HasDiscriminator()
                    .HasValue("Agent");
                _ = b.UseTphMappingStrategy();
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.AllowedHolderType", b =>
            {
                _ = b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("uuid");
                _ = b.Property<Guid>("CertificateTypeId")
                    .HasColumnType("uuid");
                _ = b.Property<Guid>("HolderTypeId")
                    .HasColumnType("uuid");
                _ = b.Property<int>("Position")
                    .HasColumnType("integer");
                _ = b.HasKey("Id");
                _ = b.HasIndex("CertificateTypeId");
                _ = b.HasIndex("HolderTypeId");
                _ = b.ToTable("AllowedHolderTypes");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.ApplicationKey", b =>
            {
                _ = b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("uuid");
                _ = b.Property<Guid>("ApplicationId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("CertificateThumbprint")
                    .HasMaxLength(40)
                    .HasColumnType("character varying(40)");
                _ = b.Property<DateTime>("DateCreatedUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<DateTime>("DateExpiresUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<string>("Description")
                    .IsRequired()
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<string>("Hash")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<bool>("IsDeleted")
                    .HasColumnType("boolean");
                _ = b.HasKey("Id");
                _ = b.HasIndex("ApplicationId");
                _ = b.ToTable("ApplicationKeys");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.CertificateType", b =>
            {
                _ = b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("uuid");
                _ = b.Property<bool>("AllowVideoConference")
                    .HasColumnType("boolean");
                _ = b.Property<bool>("BiometricsStepEnabled")
                    .HasColumnType("boolean");
                _ = b.Property<bool>("CanIssueByAgentBeforeApproval")
                    .HasColumnType("boolean");
                _ = b.Property<Guid>("CertificationAuthorityId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("Code")
                    .HasMaxLength(50)
                    .HasColumnType("character varying(50)");
                _ = b.Property<DateTime>("CreationDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<string>("DigestAlgorithmName")
                    .HasMaxLength(10)
                    .HasColumnType("character varying(10)");
                _ = b.Property<string>("Discriminator")
                    .IsRequired()
                    .HasMaxLength(34)
                    .HasColumnType("character varying(34)");
                _ = b.Property<bool>("DocumentsStepEnabled")
                    .HasColumnType("boolean");
                _ = b.Property<bool>("IsDisabled")
                    .HasColumnType("boolean");
                _ = b.Property<bool>("IssueByCsr")
                    .HasColumnType("boolean");
                _ = b.Property<string>("KeyMediaTypeCode")
                    .IsRequired()
                    .HasMaxLength(2)
                    .HasColumnType("character varying(2)");
                _ = b.Property<int>("KeySize")
                    .HasColumnType("integer");
                _ = b.Property<string>("Name")
                    .IsRequired()
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<bool>("NonExportableKey")
                    .HasColumnType("boolean");
                _ = b.Property<string>("NormalizedCode")
                    .HasMaxLength(50)
                    .HasColumnType("character varying(50)");
                _ = b.Property<string>("NormalizedName")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<string>("PoliciesJson")
                    .HasColumnType("text");
                _ = b.Property<DateTime>("UpdateDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<bool>("ValidationsStepEnabled")
                    .HasColumnType("boolean");
                _ = b.Property<string>("ValidityOptionsJson")
                    .HasColumnType("text");
                _ = b.HasKey("Id");
                _ = b.HasIndex("CertificationAuthorityId", "NormalizedCode")
                    .IsUnique()
                    .HasFilter("\"NormalizedCode\" IS NOT NULL AND \"IsDisabled\" = '0'");
                _ = b.ToTable("CertificateTypes");
                _ = b.HasDiscriminator()
                    .HasValue("CertificateType");
                _ = b.UseTphMappingStrategy();
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.CustomerAccount", b =>
            {
                _ = b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("uuid");
                _ = b.Property<Guid>("CertificationAuthorityId")
                    .HasColumnType("uuid");
                _ = b.Property<DateTime>("CreationDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<bool>("IsDisabled")
                    .HasColumnType("boolean");
                _ = b.Property<string>("Name")
                    .IsRequired()
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<string>("NormalizedName")
                    .IsRequired()
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<DateTime>("UpdateDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.HasKey("Id");
                _ = b.HasIndex("CertificationAuthorityId", "NormalizedName")
                    .IsUnique();
                _ = b.ToTable("CustomerAccounts");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Device", b =>
            {
                _ = b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("uuid");
                _ = b.Property<double>("Accuracy")
                    .HasColumnType("double precision");
                _ = b.Property<string>("Alias")
                    .IsRequired()
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<Guid?>("AmpliaCertificateId")
                    .HasColumnType("uuid");
                _ = b.Property<DateTime?>("AuditDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<DateTime?>("CertificateImportDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<string>("CertificateThumbprint")
                    .HasMaxLength(64)
                    .HasColumnType("character varying(64)");
                _ = b.Property<DateTime>("CreationDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<string>("CsrThumbprint")
                    .IsRequired()
                    .HasMaxLength(64)
                    .HasColumnType("character varying(64)");
                _ = b.Property<string>("IpAddress")
                    .IsRequired()
                    .HasMaxLength(50)
                    .HasColumnType("character varying(50)");
                _ = b.Property<double>("Latitude")
                    .HasColumnType("double precision");
                _ = b.Property<double>("Longitude")
                    .HasColumnType("double precision");
                _ = b.Property<string>("NormalizedAlias")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<Guid>("RegistrationAgentId")
                    .HasColumnType("uuid");
                _ = b.Property<Guid>("RegistrationAuthorityId")
                    .HasColumnType("uuid");
                _ = b.Property<Guid?>("ServicePlaceId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("StatusCode")
                    .HasMaxLength(3)
                    .HasColumnType("character varying(3)");
                _ = b.Property<DateTime>("UpdateDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<string>("UserAgent")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.HasKey("Id");
                _ = b.HasIndex("CertificateThumbprint")
                    .IsUnique();
                _ = b.HasIndex("CsrThumbprint")
                    .IsUnique();
                _ = b.HasIndex("RegistrationAgentId");
                _ = b.HasIndex("RegistrationAuthorityId");
                _ = b.HasIndex("ServicePlaceId");
                _ = b.ToTable("Devices");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.DocumentValidation", b =>
            {
                _ = b.Property<Guid>("Id")
                    .HasColumnType("uuid");
                _ = b.Property<Guid?>("BiometricReferenceId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("BiometricSourceCode")
                    .HasMaxLength(10)
                    .HasColumnType("character varying(10)");
                _ = b.Property<DateTime?>("CompletedDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<Guid?>("DataBlobId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("Details")
                    .HasMaxLength(500)
                    .HasColumnType("character varying(500)");
                _ = b.Property<Guid?>("DocumentBackId")
                    .HasColumnType("uuid");
                _ = b.Property<Guid?>("DocumentFrontId")
                    .HasColumnType("uuid");
                _ = b.Property<Guid>("OrderId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("StatusCode")
                    .HasMaxLength(10)
                    .HasColumnType("character varying(10)");
                _ = b.Property<string>("TypeCode")
                    .IsRequired()
                    .HasMaxLength(10)
                    .HasColumnType("character varying(10)");
                _ = b.HasKey("Id");
                _ = b.HasIndex("DocumentBackId");
                _ = b.HasIndex("DocumentFrontId");
                _ = b.HasIndex("OrderId");
                _ = b.ToTable("DocumentValidations");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.EmailUnsubscribeRequest", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("integer");
                _ = NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));
                _ = b.Property<DateTime>("DateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<string>("NormalizedEmailAddress")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("TypeCode")
                    .IsRequired()
                    .HasMaxLength(2)
                    .HasColumnType("character varying(2)");
                _ = b.HasKey("Id");
                _ = b.HasIndex("NormalizedEmailAddress", "TypeCode")
                    .IsUnique();
                _ = b.ToTable("EmailUnsubscribeRequests");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.EventData", b =>
            {
                _ = b.Property<int>("EventId")
                    .HasColumnType("integer");
                _ = b.Property<int?>("AcertpixAnaliseId")
                    .HasColumnType("integer");
                _ = b.Property<float?>("AcertpixDocumentoscopiaScore")
                    .HasColumnType("real");
                _ = b.Property<string>("AcertpixMotivoTexto")
                    .HasMaxLength(500)
                    .HasColumnType("character varying(500)");
                _ = b.Property<string>("AcertpixProduct")
                    .HasMaxLength(50)
                    .HasColumnType("character varying(50)");
                _ = b.Property<float?>("AcertpixSimilarity")
                    .HasColumnType("real");
                _ = b.Property<int?>("AcertpixStatus")
                    .HasColumnType("integer");
                _ = b.Property<string>("AcertpixStatusName")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<string>("NorletraPSBioStatusJson")
                    .HasColumnType("text");
                _ = b.Property<Guid?>("DeviceId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("FaceValidationProbability")
                    .HasMaxLength(50)
                    .HasColumnType("character varying(50)");
                _ = b.Property<bool?>("FaceValidationResponseAvailable")
                    .HasColumnType("boolean");
                _ = b.Property<float?>("FaceValidationSimilarity")
                    .HasColumnType("real");
                _ = b.Property<Guid?>("LivenessAttemptId")
                    .HasColumnType("uuid");
                _ = b.Property<Guid?>("LivenessImageBlobId")
                    .HasColumnType("uuid");
                _ = b.Property<bool?>("LivenessSuccess")
                    .HasColumnType("boolean");
                _ = b.Property<string>("OrderDeclineReasonCode")
                    .HasMaxLength(10)
                    .HasColumnType("character varying(10)");
                _ = b.Property<bool?>("OrderFromQueue")
                    .HasColumnType("boolean");
                _ = b.Property<string>("OrderPendencyReasonCode")
                    .HasMaxLength(10)
                    .HasColumnType("character varying(10)");
                _ = b.Property<string>("OrderRevocationReasonCode")
                    .HasMaxLength(10)
                    .HasColumnType("character varying(10)");
                _ = b.Property<string>("OrderUnlockReasonCode")
                    .HasMaxLength(8)
                    .HasColumnType("character varying(8)");
                _ = b.Property<float?>("QRCodeValidationNameSimilarity")
                    .HasColumnType("real");
                _ = b.Property<bool?>("QRCodeValidationSuccess")
                    .HasColumnType("boolean");
                _ = b.Property<string>("ReasonDesc")
                    .HasMaxLength(50)
                    .HasColumnType("character varying(50)");
                _ = b.Property<string>("SafQueryJson")
                    .HasColumnType("text");
                _ = b.Property<Guid?>("SuspectedFaceBiometricsBlobId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("SuspectedFaceBiometricsMimeType")
                    .HasColumnType("text");
                _ = b.Property<string>("UserAgent")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.HasKey("EventId");
                _ = b.HasIndex("DeviceId");
                _ = b.ToTable("EventData");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Holder", b =>
            {
                _ = b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("uuid");
                _ = b.Property<string>("AddressComplement")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("AddressNumber")
                    .HasMaxLength(50)
                    .HasColumnType("character varying(50)");
                _ = b.Property<string>("AlternativeEmailAddress")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("AlternativePhone")
                    .HasMaxLength(25)
                    .HasColumnType("character varying(25)");
                _ = b.Property<DateTime>("BirthDate")
                    .HasColumnType("timestamp without time zone");
                _ = b.Property<string>("City")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<string>("Country")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<string>("Discriminator")
                    .IsRequired()
                    .HasMaxLength(21)
                    .HasColumnType("character varying(21)");
                _ = b.Property<string>("District")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("EmailAddress")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<bool>("IsPristine")
                    .HasColumnType("boolean");
                _ = b.Property<string>("NormalizedEmailAddress")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("NormalizedOrganizationIdentifier")
                    .HasMaxLength(20)
                    .HasColumnType("character varying(20)");
                _ = b.Property<string>("NormalizedOrganizationName")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("OrganizationIdentifier")
                    .HasMaxLength(20)
                    .HasColumnType("character varying(20)");
                _ = b.Property<string>("OrganizationName")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("Phone")
                    .HasMaxLength(25)
                    .HasColumnType("character varying(25)");
                _ = b.Property<string>("StateCode")
                    .HasMaxLength(30)
                    .HasColumnType("character varying(30)");
                _ = b.Property<string>("Street")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<DateTime>("UpdateDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<string>("ZipCode")
                    .HasMaxLength(16)
                    .HasColumnType("character varying(16)");
                _ = b.HasKey("Id");
                _ = b.ToTable("Holders");
                _ = b.HasDiscriminator()
                    .HasValue("Holder");
                _ = b.UseTphMappingStrategy();
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.HolderFile", b =>
            {
                _ = b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("uuid");
                _ = b.Property<DateTime>("CreationDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<string>("FileName")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<Guid>("HolderId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("MimeType")
                    .IsRequired()
                    .HasMaxLength(255)
                    .HasColumnType("character varying(255)");
                _ = b.Property<Guid?>("SourceSignatureStorageId")
                    .HasColumnType("uuid");
                _ = b.Property<Guid?>("SourceStorageId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("SubtypeCode")
                    .HasMaxLength(8)
                    .HasColumnType("character varying(8)");
                _ = b.Property<string>("TypeCode")
                    .IsRequired()
                    .HasMaxLength(16)
                    .HasColumnType("character varying(16)");
                _ = b.HasKey("Id");
                _ = b.HasIndex("HolderId");
                _ = b.ToTable("HolderFiles");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.HolderType", b =>
            {
                _ = b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("uuid");
                _ = b.Property<Guid>("CertificationAuthorityId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("Code")
                    .HasMaxLength(50)
                    .HasColumnType("character varying(50)");
                _ = b.Property<bool>("ConfirmationRequired")
                    .HasColumnType("boolean");
                _ = b.Property<DateTime>("CreationDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<bool>("IsDisabled")
                    .HasColumnType("boolean");
                _ = b.Property<string>("Name")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("NormalizedCode")
                    .HasMaxLength(50)
                    .HasColumnType("character varying(50)");
                _ = b.Property<string>("NormalizedName")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("OptionalDocumentTypeCodes")
                    .HasColumnType("text");
                _ = b.Property<string>("RequiredDocumentTypeCodes")
                    .HasColumnType("text");
                _ = b.Property<DateTime>("UpdateDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.HasKey("Id");
                _ = b.HasIndex("CertificationAuthorityId", "NormalizedCode")
                    .IsUnique()
                    .HasFilter("\"NormalizedCode\" IS NOT NULL AND \"IsDisabled\" = '0'");
                _ = b.ToTable("HolderTypes");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.LegalRepresentant", b =>
            {
                _ = b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("uuid");
                _ = b.Property<string>("AlternativeEmailAddress")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("AlternativePhone")
                    .HasMaxLength(25)
                    .HasColumnType("character varying(25)");
                _ = b.Property<DateTime>("BirthDate")
                    .HasColumnType("timestamp without time zone");
                _ = b.Property<string>("EmailAddress")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("Identification")
                    .IsRequired()
                    .HasMaxLength(20)
                    .HasColumnType("character varying(20)");
                _ = b.Property<string>("IdentificationExpediter")
                    .IsRequired()
                    .HasMaxLength(10)
                    .HasColumnType("character varying(10)");
                _ = b.Property<string>("IdentificationFederativeUnit")
                    .IsRequired()
                    .HasMaxLength(10)
                    .HasColumnType("character varying(10)");
                _ = b.Property<string>("Identifier")
                    .IsRequired()
                    .HasMaxLength(11)
                    .HasColumnType("character varying(11)");
                _ = b.Property<string>("Name")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("Phone")
                    .IsRequired()
                    .HasMaxLength(25)
                    .HasColumnType("character varying(25)");
                _ = b.Property<string>("Responsability")
                    .IsRequired()
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.HasKey("Id");
                _ = b.ToTable("LegalRepresentants");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Notification", b =>
            {
                _ = b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("uuid");
                _ = b.Property<Guid?>("AgentId")
                    .HasColumnType("uuid");
                _ = b.Property<DateTime>("CreationDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<DateTime?>("EmailSentDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<bool>("IsCompleted")
                    .HasColumnType("boolean");
                _ = b.Property<Guid?>("OrderId")
                    .HasColumnType("uuid");
                _ = b.Property<DateTime?>("SmsSentDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<string>("TypeCode")
                    .IsRequired()
                    .HasMaxLength(2)
                    .HasColumnType("character varying(2)");
                _ = b.HasKey("Id");
                _ = b.HasIndex("AgentId");
                _ = b.HasIndex("OrderId");
                _ = b.ToTable("Notifications");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Order", b =>
            {
                _ = b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("uuid");
                _ = b.Property<Guid?>("ActiveVideoConferenceId")
                    .HasColumnType("uuid");
                _ = b.Property<Guid?>("AdditionalDossierStorageId")
                    .HasColumnType("uuid");
                _ = b.Property<Guid?>("AgreementSignatureStorageId")
                    .HasColumnType("uuid");
                _ = b.Property<Guid?>("AgreementStorageId")
                    .HasColumnType("uuid");
                _ = b.Property<Guid?>("AmpliaCertificateId")
                    .IsConcurrencyToken()
                    .HasColumnType("uuid");
                _ = b.Property<DateTime?>("CertificateValidityEndDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<DateTime?>("CertificateValidityStartDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<string>("Comment")
                    .HasColumnType("text");
                _ = b.Property<int>("CompletedValidationStepsFlags")
                    .HasColumnType("integer");
                _ = b.Property<Guid?>("ConfirmationAgentId")
                    .IsConcurrencyToken()
                    .HasColumnType("uuid");
                _ = b.Property<DateTime?>("ConfirmationDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<DateTime?>("ConfirmationQueueEnterDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<int>("ConfirmationRequirementReasonsFlags")
                    .HasColumnType("integer");
                _ = b.Property<DateTime>("CreationDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<Guid?>("CreatorId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("CryptoDeviceManufacturer")
                    .HasMaxLength(255)
                    .HasColumnType("character varying(255)");
                _ = b.Property<string>("CryptoDeviceModel")
                    .HasMaxLength(255)
                    .HasColumnType("character varying(255)");
                _ = b.Property<string>("CryptoDeviceProviderCode")
                    .HasMaxLength(10)
                    .HasColumnType("character varying(10)");
                _ = b.Property<string>("CryptoDeviceSerialNumber")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<string>("CsrFileName")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<bool>("CsrPreUploaded")
                    .HasColumnType("boolean");
                _ = b.Property<Guid?>("CsrStorageId")
                    .HasColumnType("uuid");
                _ = b.Property<Guid?>("CustomerAccountId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("Discriminator")
                    .IsRequired()
                    .HasMaxLength(21)
                    .HasColumnType("character varying(21)");
                _ = b.Property<Guid?>("DossierStorageId")
                    .HasColumnType("uuid");
                _ = b.Property<Guid?>("EvidencesStorageId")
                    .HasColumnType("uuid");
                _ = b.Property<bool>("HasChangesAfterDossierSignature")
                    .HasColumnType("boolean");
                _ = b.Property<Guid>("HolderId")
                    .HasColumnType("uuid");
                _ = b.Property<Guid?>("HolderTypeId")
                    .HasColumnType("uuid");
                _ = b.Property<bool>("IsArchived")
                    .HasColumnType("boolean");
                _ = b.Property<DateTime?>("IssueDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<string>("IssueTypeCode")
                    .IsRequired()
                    .HasMaxLength(2)
                    .HasColumnType("character varying(2)");
                _ = b.Property<string>("IssuerIpAddress")
                    .HasMaxLength(50)
                    .HasColumnType("character varying(50)");
                _ = b.Property<DateTime?>("LastResendIssueNotificationDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<bool>("LivenessBypassed")
                    .HasColumnType("boolean");
                _ = b.Property<int>("LivenessCount")
                    .HasColumnType("integer");
                _ = b.Property<Guid?>("LivenessLastAttemptId")
                    .HasColumnType("uuid");
                _ = b.Property<Guid?>("LivenessLastImageStorageId")
                    .HasColumnType("uuid");
                _ = b.Property<int>("LivenessSessionCount")
                    .HasColumnType("integer");
                _ = b.Property<Guid?>("LivenessSessionId")
                    .HasColumnType("uuid");
                _ = b.Property<bool>("LivenessSucceeded")
                    .HasColumnType("boolean");
                _ = b.Property<Guid?>("LivenessTrailStorageId")
                    .HasColumnType("uuid");
                _ = b.Property<DateTime?>("MaxConfirmationDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<string>("NormalizedNumber")
                    .HasMaxLength(50)
                    .HasColumnType("character varying(50)");
                _ = b.Property<string>("NormalizedSaleNumber")
                    .HasMaxLength(50)
                    .HasColumnType("character varying(50)");
                _ = b.Property<string>("Number")
                    .IsRequired()
                    .HasMaxLength(50)
                    .HasColumnType("character varying(50)");
                _ = b.Property<string>("PaymentTypeCode")
                    .HasMaxLength(8)
                    .HasColumnType("character varying(8)");
                _ = b.Property<string>("ProtectedIssueKey1")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("ProtectedIssueKey2")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<Guid>("RegistrationAuthorityId")
                    .HasColumnType("uuid");
                _ = b.Property<Guid?>("ReusedOrderId")
                    .HasColumnType("uuid");
                _ = b.Property<DateTime?>("RevocationDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<Guid?>("RevocationDocumentStorageId")
                    .HasColumnType("uuid");
                _ = b.Property<byte[]>("RowVersion")
                    .IsConcurrencyToken()
                    .IsRequired()
                    .ValueGeneratedOnAddOrUpdate()
                    .HasColumnType("bytea");
                _ = b.Property<string>("SaleNumber")
                    .HasMaxLength(50)
                    .HasColumnType("character varying(50)");
                _ = b.Property<int>("SchemeVersion")
                    .HasColumnType("integer");
                _ = b.Property<string>("SerialNumber")
                    .HasMaxLength(40)
                    .HasColumnType("character varying(40)");
                _ = b.Property<Guid?>("SignedValidationAgreementStorageId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("StatusCode")
                    .HasMaxLength(10)
                    .HasColumnType("character varying(10)")
                    .IsConcurrencyToken()
                    .IsRequired();
                _ = b.Property<bool>("Suspected")
                    .HasColumnType("boolean");
                _ = b.Property<Guid>("TypeId")
                    .HasColumnType("uuid");
                _ = b.Property<DateTime>("UpdateDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<Guid?>("ValidationAgentId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("ValidationAgentIpAddress")
                    .HasMaxLength(50)
                    .HasColumnType("character varying(50)");
                _ = b.Property<DateTime?>("ValidationDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<string>("ValidationIbgeCode")
                    .HasMaxLength(10)
                    .HasColumnType("character varying(10)");
                _ = b.Property<string>("Validity")
                    .IsRequired()
                    .HasMaxLength(10)
                    .HasColumnType("character varying(10)");
                _ = b.HasKey("Id");
                _ = b.HasIndex("ActiveVideoConferenceId")
                    .IsUnique();
                _ = b.HasIndex("ConfirmationAgentId");
                _ = b.HasIndex("CreatorId");
                _ = b.HasIndex("CustomerAccountId");
                _ = b.HasIndex("HolderId")
                    .IsUnique();
                _ = b.HasIndex("HolderTypeId");
                _ = b.HasIndex("NormalizedNumber")
                    .IsUnique();
                _ = b.HasIndex("NormalizedSaleNumber");
                _ = b.HasIndex("RegistrationAuthorityId");
                _ = b.HasIndex("ReusedOrderId");
                _ = b.HasIndex("SchemeVersion");
                _ = b.HasIndex("TypeId");
                _ = b.HasIndex("ValidationAgentId");
                _ = b.ToTable("Orders");
                _ = b.HasDiscriminator()
                    .HasValue("Order");
                _ = b.UseTphMappingStrategy();
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.OrderNumber", b =>
            {
                _ = b.Property<int>("Seq")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("integer");
                _ = NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Seq"));
                _ = b.Property<int>("AppliedSeq")
                    .HasColumnType("integer");
                _ = b.Property<DateTime>("CreationDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<Guid>("OrderId")
                    .HasColumnType("uuid");
                _ = b.HasKey("Seq");
                _ = b.HasIndex("AppliedSeq")
                    .IsUnique();
                _ = b.ToTable("OrderNumbers");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.OrderStatusTransition", b =>
            {
                _ = b.Property<Guid>("Id")
                    .HasColumnType("uuid");
                _ = b.Property<Guid?>("AgentId")
                    .HasColumnType("uuid");
                _ = b.Property<Guid?>("ConfirmationAgentId")
                    .HasColumnType("uuid");
                _ = b.Property<DateTime>("DateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<string>("DeclineReasonCode")
                    .HasMaxLength(10)
                    .HasColumnType("character varying(10)");
                _ = b.Property<string>("Description")
                    .HasMaxLength(500)
                    .HasColumnType("character varying(500)");
                _ = b.Property<Guid?>("OrderCreatorId")
                    .HasColumnType("uuid");
                _ = b.Property<Guid>("OrderId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("PendencyReasonCode")
                    .HasMaxLength(10)
                    .HasColumnType("character varying(10)");
                _ = b.Property<string>("PreviousStatusCode")
                    .HasMaxLength(10)
                    .HasColumnType("character varying(10)");
                _ = b.Property<string>("ReasonDesc")
                    .HasMaxLength(50)
                    .HasColumnType("character varying(50)");
                _ = b.Property<string>("RevocationReasonCode")
                    .HasMaxLength(10)
                    .HasColumnType("character varying(10)");
                _ = b.Property<string>("StatusCode")
                    .IsRequired()
                    .HasMaxLength(10)
                    .HasColumnType("character varying(10)");
                _ = b.Property<Guid?>("ValidationAgentId")
                    .HasColumnType("uuid");
                _ = b.HasKey("Id");
                _ = b.HasIndex("AgentId");
                _ = b.HasIndex("ConfirmationAgentId");
                _ = b.HasIndex("OrderId");
                _ = b.HasIndex("ValidationAgentId");
                _ = b.HasIndex("OrderCreatorId", "DateUtc");
                _ = b.ToTable("OrderStatusTransitions");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.PkiBrazilDailyReport", b =>
            {
                _ = b.Property<Guid>("Id")
                    .HasColumnType("uuid");
                _ = b.Property<Guid?>("BlobId")
                    .HasColumnType("uuid");
                _ = b.Property<Guid>("CertificationAuthorityId")
                    .HasColumnType("uuid");
                _ = b.Property<DateTime>("Date")
                    .HasColumnType("timestamp without time zone");
                _ = b.Property<DateTime?>("DateGeneratedUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<bool>("Pending")
                    .HasColumnType("boolean");
                _ = b.HasKey("Id");
                _ = b.HasIndex("CertificationAuthorityId", "Date")
                    .IsUnique();
                _ = b.ToTable("PkiBrazilDailyReports");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.RegistrationAgent", b =>
            {
                _ = b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("uuid");
                _ = b.Property<string>("AddressComplement")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<string>("AddressNumber")
                    .HasMaxLength(50)
                    .HasColumnType("character varying(50)");
                _ = b.Property<bool>("AllowPresentialIssue")
                    .HasColumnType("boolean");
                _ = b.Property<bool>("AllowVideoConferenceIssue")
                    .HasColumnType("boolean");
                _ = b.Property<string>("AlternativeEmailAddress")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("AlternativePhone")
                    .HasMaxLength(25)
                    .HasColumnType("character varying(25)");
                _ = b.Property<string>("City")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<bool>("ConfirmationAlwaysRequired")
                    .HasColumnType("boolean");
                _ = b.Property<string>("Country")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<DateTime>("CreationDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<string>("District")
                    .HasMaxLength(150)
                    .HasColumnType("character varying(150)");
                _ = b.Property<int>("EducationConclusionYear")
                    .HasColumnType("integer");
                _ = b.Property<int?>("EducationLevel")
                    .HasColumnType("integer");
                _ = b.Property<string>("EducationalInstitution")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("EmailAddress")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<DateTime?>("GraphoscopyConclusionDate")
                    .HasColumnType("timestamp without time zone");
                _ = b.Property<string>("GraphoscopyEntityName")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("Identification")
                    .HasMaxLength(20)
                    .HasColumnType("character varying(20)");
                _ = b.Property<string>("IdentificationExpediter")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<string>("IdentificationFederativeUnit")
                    .HasMaxLength(2)
                    .HasColumnType("character varying(2)");
                _ = b.Property<string>("MotherName")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("Phone")
                    .IsRequired()
                    .HasMaxLength(25)
                    .HasColumnType("character varying(25)");
                _ = b.Property<Guid>("RegistrationAuthorityId")
                    .HasColumnType("uuid");
                _ = b.Property<int>("RoleFlags")
                    .HasColumnType("integer");
                _ = b.Property<Guid>("ServicePlaceId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("SocialName")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<string>("StateCode")
                    .HasMaxLength(2)
                    .HasColumnType("character varying(2)");
                _ = b.Property<string>("StatusCode")
                    .IsRequired()
                    .HasMaxLength(6)
                    .HasColumnType("character varying(6)");
                _ = b.Property<string>("Street")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<DateTime?>("TrainingConclusionDate")
                    .HasColumnType("timestamp without time zone");
                _ = b.Property<string>("TrainingEntityName")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<int?>("TrainingType")
                    .HasColumnType("integer");
                _ = b.Property<DateTime>("UpdateDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<Guid>("UserId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("VoterTitleCity")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<string>("VoterTitleNumber")
                    .HasMaxLength(20)
                    .HasColumnType("character varying(20)");
                _ = b.Property<string>("VoterTitleSection")
                    .HasMaxLength(20)
                    .HasColumnType("character varying(20)");
                _ = b.Property<string>("VoterTitleState")
                    .HasMaxLength(2)
                    .HasColumnType("character varying(2)");
                _ = b.Property<int?>("VoterTitleType")
                    .HasColumnType("integer");
                _ = b.Property<string>("VoterTitleZone")
                    .HasMaxLength(20)
                    .HasColumnType("character varying(20)");
                _ = b.Property<string>("WorkCardNumber")
                    .HasMaxLength(20)
                    .HasColumnType("character varying(20)");
                _ = b.Property<string>("WorkCardSeries")
                    .HasMaxLength(20)
                    .HasColumnType("character varying(20)");
                _ = b.Property<string>("ZipCode")
                    .HasMaxLength(8)
                    .HasColumnType("character varying(8)");
                _ = b.HasKey("Id");
                _ = b.HasIndex("RegistrationAuthorityId");
                _ = b.HasIndex("ServicePlaceId");
                _ = b.HasIndex("UserId");
                _ = b.ToTable("RegistrationAgents");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Responsible", b =>
            {
                _ = b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("uuid");
                _ = b.Property<string>("AlternativeEmailAddress")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("AlternativePhone")
                    .HasMaxLength(25)
                    .HasColumnType("character varying(25)");
                _ = b.Property<DateTime>("BirthDate")
                    .HasColumnType("timestamp without time zone");
                _ = b.Property<string>("EmailAddress")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("Identifier")
                    .IsRequired()
                    .HasMaxLength(11)
                    .HasColumnType("character varying(11)");
                _ = b.Property<string>("Name")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("Phone")
                    .IsRequired()
                    .HasMaxLength(25)
                    .HasColumnType("character varying(25)");
                _ = b.HasKey("Id");
                _ = b.ToTable("Responsibles");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SafEntity", b =>
            {
                _ = b.Property<Guid>("Id")
                    .HasColumnType("uuid");
                _ = b.Property<int>("Code")
                    .HasColumnType("integer");
                _ = b.Property<string>("Name")
                    .HasMaxLength(500)
                    .HasColumnType("character varying(500)");
                _ = b.Property<string>("TypeCode")
                    .IsRequired()
                    .HasMaxLength(8)
                    .HasColumnType("character varying(8)");
                _ = b.HasKey("Id");
                _ = b.HasIndex("TypeCode", "Code")
                    .IsUnique();
                _ = b.ToTable("SafEntities");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SafFeatureType", b =>
            {
                _ = b.Property<Guid>("Id")
                    .HasColumnType("uuid");
                _ = b.Property<int>("Code")
                    .HasColumnType("integer");
                _ = b.Property<string>("Name")
                    .IsRequired()
                    .HasMaxLength(255)
                    .HasColumnType("character varying(255)");
                _ = b.HasKey("Id");
                _ = b.HasIndex("Code")
                    .IsUnique();
                _ = b.ToTable("SafFeatureTypes");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SafFeatureValue", b =>
            {
                _ = b.Property<Guid>("Id")
                    .HasColumnType("uuid");
                _ = b.Property<int>("Code")
                    .HasColumnType("integer");
                _ = b.Property<string>("Name")
                    .IsRequired()
                    .HasMaxLength(255)
                    .HasColumnType("character varying(255)");
                _ = b.Property<Guid>("TypeId")
                    .HasColumnType("uuid");
                _ = b.HasKey("Id");
                _ = b.HasIndex("TypeId", "Code")
                    .IsUnique();
                _ = b.ToTable("SafFeatureValues");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SafOccurrence", b =>
            {
                _ = b.Property<Guid>("Id")
                    .HasColumnType("uuid");
                _ = b.Property<Guid?>("BlobId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("Cpf")
                    .HasMaxLength(11)
                    .HasColumnType("character varying(11)");
                _ = b.Property<DateTime?>("Date")
                    .HasColumnType("timestamp without time zone");
                _ = b.Property<string>("EmailAddress")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("Identification")
                    .HasMaxLength(20)
                    .HasColumnType("character varying(20)");
                _ = b.Property<string>("Identification2")
                    .HasMaxLength(20)
                    .HasColumnType("character varying(20)");
                _ = b.Property<int?>("IdentificationExpediterCode")
                    .HasColumnType("integer");
                _ = b.Property<string>("IdentificationFederativeUnit")
                    .HasMaxLength(2)
                    .HasColumnType("character varying(2)");
                _ = b.Property<DateTime?>("LastSyncDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<string>("Number")
                    .IsRequired()
                    .HasMaxLength(255)
                    .HasColumnType("character varying(255)");
                _ = b.Property<bool>("PendingProcess")
                    .HasColumnType("boolean");
                _ = b.Property<bool>("PendingSync")
                    .HasColumnType("boolean");
                _ = b.Property<string>("Phone")
                    .HasMaxLength(25)
                    .HasColumnType("character varying(25)");
                _ = b.Property<int?>("PhotoCount")
                    .HasColumnType("integer");
                _ = b.Property<bool>("Top")
                    .HasColumnType("boolean");
                _ = b.HasKey("Id");
                _ = b.HasIndex("Number")
                    .IsUnique();
                _ = b.HasIndex("PendingProcess");
                _ = b.HasIndex("PendingSync");
                _ = b.ToTable("SafOccurrences");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SafOccurrenceFeature", b =>
            {
                _ = b.Property<Guid>("Id")
                    .HasColumnType("uuid");
                _ = b.Property<Guid>("FeatureId")
                    .HasColumnType("uuid");
                _ = b.Property<Guid>("OccurenceId")
                    .HasColumnType("uuid");
                _ = b.HasKey("Id");
                _ = b.HasIndex("FeatureId");
                _ = b.HasIndex("OccurenceId");
                _ = b.ToTable("SafOccurrenceFeatures");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Setting", b =>
            {
                _ = b.Property<string>("Name")
                    .HasMaxLength(50)
                    .HasColumnType("character varying(50)");
                _ = b.Property<string>("Value")
                    .IsRequired()
                    .HasColumnType("text");
                _ = b.HasKey("Name");
                _ = b.ToTable("Settings");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.StateEntry", b =>
            {
                _ = b.Property<string>("Key")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<string>("Value")
                    .HasMaxLength(255)
                    .HasColumnType("character varying(255)");
                _ = b.HasKey("Key");
                _ = b.ToTable("StateEntries");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Subscription", b =>
            {
                _ = b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("uuid");
                _ = b.Property<string>("AddressComplement")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("AddressNumber")
                    .IsRequired()
                    .HasMaxLength(50)
                    .HasColumnType("character varying(50)");
                _ = b.Property<string>("Alias")
                    .HasMaxLength(300)
                    .HasColumnType("character varying(300)");
                _ = b.Property<string>("AlternativeEmailAddress")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("AlternativePhone")
                    .HasMaxLength(25)
                    .HasColumnType("character varying(25)");
                _ = b.Property<string>("City")
                    .IsRequired()
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<string>("CorporateName")
                    .IsRequired()
                    .HasMaxLength(300)
                    .HasColumnType("character varying(300)");
                _ = b.Property<string>("Country")
                    .IsRequired()
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<DateTime>("CreationDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<string>("Discriminator")
                    .IsRequired()
                    .HasMaxLength(34)
                    .HasColumnType("character varying(34)");
                _ = b.Property<DateTime?>("DispatchDate")
                    .HasColumnType("timestamp without time zone");
                _ = b.Property<string>("District")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("EmailAddress")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<bool>("IsDeleted")
                    .HasColumnType("boolean");
                _ = b.Property<string>("Name")
                    .IsRequired()
                    .HasMaxLength(300)
                    .HasColumnType("character varying(300)");
                _ = b.Property<string>("NormalizedCity")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<string>("NormalizedCorporateName")
                    .HasMaxLength(300)
                    .HasColumnType("character varying(300)");
                _ = b.Property<string>("NormalizedName")
                    .HasMaxLength(300)
                    .HasColumnType("character varying(300)");
                _ = b.Property<Guid?>("ParentSubscriptionId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("Phone")
                    .IsRequired()
                    .HasMaxLength(25)
                    .HasColumnType("character varying(25)");
                _ = b.Property<Guid>("ResponsibleId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("StateCode")
                    .IsRequired()
                    .HasMaxLength(30)
                    .HasColumnType("character varying(30)");
                _ = b.Property<string>("StatusCode")
                    .IsRequired()
                    .HasMaxLength(3)
                    .HasColumnType("character varying(3)");
                _ = b.Property<string>("Street")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<DateTime>("UpdateDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<string>("ZipCode")
                    .HasMaxLength(16)
                    .HasColumnType("character varying(16)");
                _ = b.HasKey("Id");
                _ = b.HasIndex("ParentSubscriptionId")
                    .IsUnique();
                _ = b.HasIndex("ResponsibleId");
                _ = b.ToTable("Subscriptions");
                _ = b.HasDiscriminator()
                    .HasValue("Subscription");
                _ = b.UseTphMappingStrategy();
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SubscriptionAccess", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("integer");
                _ = NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));
                _ = b.Property<Guid>("AgentId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("AlternativeEmailAddress")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("AlternativePhone")
                    .HasMaxLength(25)
                    .HasColumnType("character varying(25)");
                _ = b.Property<string>("EmailAddress")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("Phone")
                    .HasMaxLength(25)
                    .HasColumnType("character varying(25)");
                _ = b.Property<int>("RoleFlags")
                    .HasColumnType("integer");
                _ = b.Property<Guid>("SubscriptionId")
                    .HasColumnType("uuid");
                _ = b.HasKey("Id");
                _ = b.HasIndex("SubscriptionId");
                _ = b.HasIndex("AgentId", "SubscriptionId")
                    .IsUnique();
                _ = b.ToTable("SubscriptionAccess");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SubscriptionAccessItem", b =>
            {
                _ = b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("uuid");
                _ = b.Property<int>("PermissionFlags")
                    .HasColumnType("integer");
                _ = b.Property<Guid>("SubscriptionAccesId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("SubscriptionAccesItemTypeCode")
                    .IsRequired()
                    .HasMaxLength(15)
                    .HasColumnType("character varying(15)");
                _ = b.Property<int?>("SubscriptionAccessId")
                    .HasColumnType("integer");
                _ = b.HasKey("Id");
                _ = b.HasIndex("SubscriptionAccessId");
                _ = b.ToTable("SubscriptionAccessItem");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.UsedNonce", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("integer");
                _ = NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));
                _ = b.Property<DateTime>("KeepUntilUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<string>("Value")
                    .IsRequired()
                    .HasMaxLength(32)
                    .HasColumnType("character varying(32)");
                _ = b.HasKey("Id");
                _ = b.ToTable("UsedNonces");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.UserExtraInformation", b =>
            {
                _ = b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("uuid");
                _ = b.Property<string>("AddressComplement")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("AddressNumber")
                    .IsRequired()
                    .HasMaxLength(50)
                    .HasColumnType("character varying(50)");
                _ = b.Property<string>("City")
                    .IsRequired()
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<string>("Country")
                    .IsRequired()
                    .HasMaxLength(50)
                    .HasColumnType("character varying(50)");
                _ = b.Property<string>("District")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("EducationCode")
                    .HasMaxLength(2)
                    .HasColumnType("character varying(2)");
                _ = b.Property<int>("GraduationYear")
                    .HasColumnType("integer");
                _ = b.Property<DateTime?>("GraphoscopyDate")
                    .HasColumnType("timestamp without time zone");
                _ = b.Property<string>("GraphoscopyEntity")
                    .HasColumnType("text");
                _ = b.Property<string>("Identification")
                    .HasMaxLength(20)
                    .HasColumnType("character varying(20)");
                _ = b.Property<string>("IdentificationExpediter")
                    .HasMaxLength(10)
                    .HasColumnType("character varying(10)");
                _ = b.Property<string>("IdentificationFederativeUnit")
                    .IsRequired()
                    .HasMaxLength(10)
                    .HasColumnType("character varying(10)");
                _ = b.Property<string>("MotherName")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("SchoolName")
                    .HasColumnType("text");
                _ = b.Property<string>("SocialName")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("StateCode")
                    .HasMaxLength(30)
                    .HasColumnType("character varying(30)");
                _ = b.Property<string>("Street")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<DateTime?>("TrainingDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<string>("TrainingEntity")
                    .HasColumnType("text");
                _ = b.Property<string>("VoterCity")
                    .HasColumnType("text");
                _ = b.Property<string>("VoterFederativeUnit")
                    .IsRequired()
                    .HasMaxLength(10)
                    .HasColumnType("character varying(10)");
                _ = b.Property<int>("VoterSection")
                    .HasColumnType("integer");
                _ = b.Property<string>("VoterTitle")
                    .HasMaxLength(15)
                    .HasColumnType("character varying(15)");
                _ = b.Property<int>("VoterZone")
                    .HasColumnType("integer");
                _ = b.Property<string>("WorkerPermit")
                    .HasMaxLength(10)
                    .HasColumnType("character varying(10)");
                _ = b.Property<string>("WorkerPermitSerie")
                    .HasMaxLength(10)
                    .HasColumnType("character varying(10)");
                _ = b.Property<string>("ZipCode")
                    .IsRequired()
                    .HasMaxLength(16)
                    .HasColumnType("character varying(16)");
                _ = b.HasKey("Id");
                _ = b.ToTable("UserExtrasInformations");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.VideoConference", b =>
            {
                _ = b.Property<Guid>("Id")
                    .HasColumnType("uuid");
                _ = b.Property<string>("ActionStepCode")
                    .HasMaxLength(5)
                    .HasColumnType("character varying(5)");
                _ = b.Property<DateTime?>("AgreementAcceptanceDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<Guid?>("AgreementPreviewStorageId")
                    .HasColumnType("uuid");
                _ = b.Property<DateTime>("CreationDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<Guid?>("EncryptedRecordingStorageId")
                    .HasColumnType("uuid");
                _ = b.Property<DateTime?>("EndDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<int>("Index")
                    .HasColumnType("integer");
                _ = b.Property<Guid>("OrderId")
                    .HasColumnType("uuid");
                _ = b.Property<DateTime?>("RecordingEndDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<DateTime?>("RecordingStartDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<Guid?>("RecordingStorageId")
                    .HasColumnType("uuid");
                _ = b.Property<Guid?>("SubtitlesStorageId")
                    .HasColumnType("uuid");
                _ = b.Property<DateTime?>("UserAcceptanceDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<Guid>("UserId")
                    .HasColumnType("uuid");
                _ = b.HasKey("Id");
                _ = b.HasIndex("UserId");
                _ = b.HasIndex("OrderId", "Index")
                    .IsUnique();
                _ = b.ToTable("VideoConferences");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.WebhookNotification", b =>
            {
                _ = b.Property<Guid>("Id")
                    .HasColumnType("uuid");
                _ = b.Property<Guid>("ApplicationId")
                    .HasColumnType("uuid");
                _ = b.Property<int>("Attempts")
                    .HasColumnType("integer");
                _ = b.Property<DateTime>("DateEmittedUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<DateTime>("DateLastAttemptUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<Guid>("EntityId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("EntityTypeCode")
                    .IsRequired()
                    .HasMaxLength(3)
                    .HasColumnType("character varying(3)");
                _ = b.Property<Guid>("LastErrorResponseBlobId")
                    .HasColumnType("uuid");
                _ = b.Property<int>("LastResponseStatusCode")
                    .HasColumnType("integer");
                _ = b.Property<int>("LastResponseTimeMilliseconds")
                    .HasColumnType("integer");
                _ = b.Property<bool>("Notified")
                    .HasColumnType("boolean");
                _ = b.Property<string>("TypeCode")
                    .IsRequired()
                    .HasMaxLength(8)
                    .HasColumnType("character varying(8)");
                _ = b.HasKey("Id");
                _ = b.HasIndex("ApplicationId");
                _ = b.ToTable("WebhookNotifications");
            });
            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Event<Melsano.AmpliaRegNg.Site.Entities.Subscription, Melsano.AmpliaRegNg.Site.Entities.Agent, Melsano.AmpliaRegNg.Site.Entities.SubscriptionAccess, Melsano.AmpliaRegNg.Api.EventTypes, Melsano.AmpliaRegNg.Api.EntityTypes, Melsano.AmpliaRegNg.Api.Roles, Melsano.AmpliaRegNg.Api.RootRoles>", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("integer");
                _ = NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));
                _ = b.Property<Guid?>("AgentId")
                    .HasColumnType("uuid");
                _ = b.Property<DateTime>("DateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<string>("Details")
                    .HasMaxLength(1024)
                    .HasColumnType("character varying(1024)");
                _ = b.Property<Guid>("EntityId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("EntityTypeCode")
                    .IsRequired()
                    .HasMaxLength(3)
                    .HasColumnType("character varying(3)");
                _ = b.Property<string>("RemoteIPAddress")
                    .HasMaxLength(40)
                    .HasColumnType("character varying(40)");
                _ = b.Property<int?>("RemotePort")
                    .HasColumnType("integer");
                _ = b.Property<Guid?>("SubscriptionId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("TypeCode")
                    .IsRequired()
                    .HasMaxLength(8)
                    .HasColumnType("character varying(8)");
                _ = b.HasKey("Id");
                _ = b.HasIndex("AgentId");
                _ = b.HasIndex("SubscriptionId");
                _ = b.HasIndex("EntityTypeCode", "EntityId");
                _ = b.ToTable("Events");
            });
            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Invite<Melsano.AmpliaRegNg.Site.Entities.Subscription, Melsano.AmpliaRegNg.Site.Entities.Agent, Melsano.AmpliaRegNg.Site.Entities.SubscriptionAccess, Melsano.AmpliaRegNg.Api.Authorization.AuthorizationData, Melsano.AmpliaRegNg.Api.Authorization.RootAuthorizationData, Melsano.AmpliaRegNg.Api.EntityTypes, Melsano.AmpliaRegNg.Api.Roles, Melsano.AmpliaRegNg.Api.RootRoles>", b =>
            {
                _ = b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("uuid");
                _ = b.Property<string>("AccessJson")
                    .HasColumnType("text");
                _ = b.Property<Guid>("AgentId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("ClaimCode")
                    .IsRequired()
                    .HasMaxLength(50)
                    .HasColumnType("character varying(50)");
                _ = b.Property<string>("EmailAddress")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<Guid?>("SubscriptionId")
                    .HasColumnType("uuid");
                _ = b.HasKey("Id");
                _ = b.HasIndex("AgentId");
                _ = b.HasIndex("ClaimCode")
                    .IsUnique();
                _ = b.HasIndex("SubscriptionId");
                _ = b.ToTable("Invites");
            });
            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Server", b =>
            {
                _ = b.Property<Guid>("Id")
                    .HasColumnType("uuid");
                _ = b.Property<string>("FailedHealthCheck")
                    .IsFixedLength()
                    .IsRequired()
                    .HasMaxLength(100)
                    .HasColumnType("character(100)");
                _ = b.Property<bool>("IsHealthy")
                    .HasColumnType("boolean");
                _ = b.Property<DateTime>("LastHeartbeatUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<string>("Name")
                    .IsRequired()
                    .HasMaxLength(300)
                    .HasColumnType("character varying(300)");
                _ = b.Property<DateTime>("StartDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.HasKey("Id");
                _ = b.HasIndex("LastHeartbeatUtc");
                _ = b.ToTable("Servers");
            });
            modelBuilder.Entity("Melsano.Spa.Engine.Entities.VerifiedChallenge", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("integer");
                _ = NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));
                _ = b.Property<DateTime>("DateVerifiedUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<string>("NonceDigest")
                    .IsRequired()
                    .HasMaxLength(32)
                    .HasColumnType("character varying(32)");
                _ = b.HasKey("Id");
                _ = b.ToTable("VerifiedChallenges");
            });
            modelBuilder.Entity("Microsoft.AspNetCore.DataProtection.EntityFrameworkCore.DataProtectionKey", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("integer");
                _ = NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));
                _ = b.Property<string>("FriendlyName")
                    .HasColumnType("text");
                _ = b.Property<string>("Xml")
                    .HasColumnType("text");
                _ = b.HasKey("Id");
                _ = b.ToTable("DataProtectionKeys");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Application", b =>
            {
                _ = b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Agent");
                _ = b.Property<string>("GrantAppId")
                    .HasMaxLength(36)
                    .HasColumnType("character varying(36)");
                _ = b.Property<bool>("IsDeleted")
                    .HasColumnType("boolean");
                _ = b.Property<Guid?>("SubscriptionId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("WebhookProtectedSecret")
                    .HasColumnType("text");
                _ = b.Property<string>("WebhookSettingsJson")
                    .HasColumnType("text");
                _ = b.HasIndex("GrantAppId")
                    .IsUnique()
                    .HasFilter("\"GrantAppId\" IS NOT NULL AND \"IsDeleted\" = '0'");
                _ = b.HasIndex("SubscriptionId", "NormalizedName")
                    .IsUnique()
                    .HasFilter("\"SubscriptionId\" IS NOT NULL AND \"NormalizedName\" IS NOT NULL AND \"IsDeleted\" = '0'");
                _ = b.HasDiscriminator()
                    .HasValue("Application");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.User", b =>
            {
                _ = b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Agent");
                _ = b.Property<DateTime?>("BirthDate")
                    .HasColumnType("timestamp without time zone");
                _ = b.Property<string>("EmailAddress")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<Guid?>("ExtraInformationId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("Identifier")
                    .IsRequired()
                    .HasMaxLength(20)
                    .HasColumnType("character varying(20)");
                _ = b.Property<bool>("IsAuthenticationLocked")
                    .HasColumnType("boolean");
                _ = b.Property<DateTime?>("LastAccessDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<string>("NormalizedEmailAddress")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("NormalizedIdentifier")
                    .HasMaxLength(20)
                    .HasColumnType("character varying(20)");
                _ = b.Property<DateTime>("ProfileUpdateDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<string>("Subject")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.HasIndex("ExtraInformationId")
                    .IsUnique();
                _ = b.HasIndex("Subject")
                    .IsUnique();
                _ = b.HasDiscriminator()
                    .HasValue("User");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.BrazilCertificateType", b =>
            {
                _ = b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.CertificateType");
                _ = b.Property<bool>("AppendIdentifierToCommonName")
                    .HasColumnType("boolean");
                _ = b.Property<bool>("AppendLocality")
                    .HasColumnType("boolean");
                _ = b.Property<string>("AppendStateNameTypeCode")
                    .IsRequired()
                    .HasMaxLength(4)
                    .HasColumnType("character varying(4)");
                _ = b.Property<string>("BrazilTypeCode")
                    .IsRequired()
                    .HasMaxLength(2)
                    .HasColumnType("character varying(2)");
                _ = b.Property<string>("DNOrganization")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("OrganizationalUnitsJson")
                    .HasColumnType("text");
                _ = b.HasDiscriminator()
                    .HasValue("BrazilCertificateType");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.CaboVerdeCertificateType", b =>
            {
                _ = b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.CertificateType");
                _ = b.Property<string>("CaboVerdeTypeCode")
                    .IsRequired()
                    .HasMaxLength(2)
                    .HasColumnType("character varying(2)");
                _ = b.Property<string>("CustomTypeDenominator")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<bool>("IsFaturaEletronica")
                    .HasColumnType("boolean");
                _ = b.HasDiscriminator()
                    .HasValue("CaboVerdeCertificateType");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.ParaguayCertificateType", b =>
            {
                _ = b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.CertificateType");
                _ = b.Property<string>("ParaguayTypeCode")
                    .IsRequired()
                    .HasMaxLength(1)
                    .HasColumnType("character varying(1)");
                _ = b.HasDiscriminator()
                    .HasValue("ParaguayCertificateType");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SslCertificateType", b =>
            {
                _ = b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.CertificateType");
                _ = b.Property<string>("EVCountryModeCode")
                    .IsRequired()
                    .HasMaxLength(3)
                    .HasColumnType("character varying(3)");
                _ = b.Property<string>("ExtendedKeyUsagesJson")
                    .HasColumnType("text");
                _ = b.Property<bool>("IncludeComplianceStatement")
                    .HasColumnType("boolean");
                _ = b.Property<string>("KeyUsagesJson")
                    .HasColumnType("text");
                _ = b.Property<string>("LegislationCountryCode")
                    .HasMaxLength(2)
                    .HasColumnType("character varying(2)");
                _ = b.Property<int>("MaxAlternativeDnsNames")
                    .HasColumnType("integer");
                _ = b.Property<string>("QualifiedTypeCode")
                    .HasMaxLength(2)
                    .HasColumnType("character varying(2)");
                _ = b.Property<string>("RegistrationSchemeIdentifier")
                    .HasMaxLength(3)
                    .HasColumnType("character varying(3)");
                _ = b.Property<string>("SerialNumberModeCode")
                    .IsRequired()
                    .HasMaxLength(3)
                    .HasColumnType("character varying(3)");
                _ = b.HasDiscriminator()
                    .HasValue("SslCertificateType");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.BrazilHolder", b =>
            {
                _ = b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Holder");
                _ = b.Property<string>("Annotation")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<string>("Caepf")
                    .HasMaxLength(14)
                    .HasColumnType("character varying(14)");
                _ = b.Property<string>("Cei")
                    .HasMaxLength(12)
                    .HasColumnType("character varying(12)");
                _ = b.Property<string>("Cpf")
                    .IsRequired()
                    .HasMaxLength(11)
                    .HasColumnType("character varying(11)");
                _ = b.Property<string>("FullName")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("Identification")
                    .HasMaxLength(20)
                    .HasColumnType("character varying(20)")
                    .HasColumnName("Identification");
                _ = b.Property<string>("IdentificationExpediter")
                    .HasMaxLength(10)
                    .HasColumnType("character varying(10)");
                _ = b.Property<string>("IdentificationFederativeUnit")
                    .HasMaxLength(10)
                    .HasColumnType("character varying(10)");
                _ = b.Property<string>("IdentificationTypeCode")
                    .HasMaxLength(3)
                    .HasColumnType("character varying(3)");
                _ = b.Property<string>("Nis")
                    .HasMaxLength(11)
                    .HasColumnType("character varying(11)");
                _ = b.Property<string>("NormalizedFullName")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.HasIndex("Cpf");
                _ = b.HasDiscriminator()
                    .HasValue("BrazilHolder");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.CaboVerdeHolder", b =>
            {
                _ = b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Holder");
                _ = b.Property<string>("BirthCountryCode")
                    .IsRequired()
                    .HasMaxLength(2)
                    .HasColumnType("character varying(2)");
                _ = b.Property<string>("GivenNames")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)")
                    .HasColumnName("CaboVerdeHolder_GivenNames");
                _ = b.Property<string>("Identification")
                    .HasMaxLength(20)
                    .HasColumnType("character varying(20)")
                    .HasColumnName("CaboVerdeHolder_Identification");
                _ = b.Property<string>("IdentificationCountryCode")
                    .HasMaxLength(2)
                    .HasColumnType("character varying(2)");
                _ = b.Property<string>("Locality")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<string>("Nif")
                    .HasMaxLength(20)
                    .HasColumnType("character varying(20)");
                _ = b.Property<string>("NormalizedGivenNames")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)")
                    .HasColumnName("CaboVerdeHolder_NormalizedGivenNames");
                _ = b.Property<string>("NormalizedIdentification")
                    .HasMaxLength(20)
                    .HasColumnType("character varying(20)")
                    .HasColumnName("CaboVerdeHolder_NormalizedIdentification");
                _ = b.Property<string>("NormalizedNif")
                    .HasMaxLength(20)
                    .HasColumnType("character varying(20)");
                _ = b.Property<string>("NormalizedSurnames")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)")
                    .HasColumnName("CaboVerdeHolder_NormalizedSurnames");
                _ = b.Property<string>("OrganizationTradeName")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("OrganizationUnit")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)")
                    .HasColumnName("CaboVerdeHolder_OrganizationUnit");
                _ = b.Property<string>("State")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<string>("Surnames")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)")
                    .HasColumnName("CaboVerdeHolder_Surnames");
                _ = b.Property<string>("Title")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.HasIndex("NormalizedNif");
                _ = b.HasIndex("NormalizedIdentification", "IdentificationCountryCode");
                _ = b.HasDiscriminator()
                    .HasValue("CaboVerdeHolder");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.ParaguayHolder", b =>
            {
                _ = b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Holder");
                _ = b.Property<string>("Application")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("GenderCode")
                    .HasMaxLength(1)
                    .HasColumnType("character varying(1)");
                _ = b.Property<string>("GivenNames")
                    .IsRequired()
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<string>("Identification")
                    .IsRequired()
                    .HasMaxLength(20)
                    .HasColumnType("character varying(20)")
                    .HasColumnName("ParaguayHolder_Identification");
                _ = b.Property<string>("IdentificationTypeCode")
                    .IsRequired()
                    .HasMaxLength(3)
                    .HasColumnType("character varying(3)");
                _ = b.Property<string>("NormalizedGivenNames")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<string>("NormalizedIdentification")
                    .HasMaxLength(20)
                    .HasColumnType("character varying(20)");
                _ = b.Property<string>("NormalizedOrganizationTitle")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<string>("NormalizedSurnames")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<string>("OrganizationTitle")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<string>("OrganizationUnit")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<string>("Surnames")
                    .IsRequired()
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.HasIndex("NormalizedIdentification", "IdentificationTypeCode");
                _ = b.ToTable("Holders", t =>
                    {
                        t.Property("IdentificationTypeCode")
                            .HasColumnName("ParaguayHolder_IdentificationTypeCode");
                    });
                _ = b.HasDiscriminator()
                    .HasValue("ParaguayHolder");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SslHolder", b =>
            {
                _ = b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Holder");
                _ = b.Property<string>("AlternativeDnsNames")
                    .HasColumnType("text");
                _ = b.Property<string>("BusinessCategoryCode")
                    .HasMaxLength(6)
                    .HasColumnType("character varying(6)");
                _ = b.Property<string>("CountryCode")
                    .HasMaxLength(2)
                    .HasColumnType("character varying(2)");
                _ = b.Property<string>("EVCountryCode")
                    .HasMaxLength(2)
                    .HasColumnType("character varying(2)");
                _ = b.Property<string>("Locality")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("NormalizedPrimaryDnsName")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("NormalizedSerialNumber")
                    .HasMaxLength(20)
                    .HasColumnType("character varying(20)");
                _ = b.Property<string>("OrganizationUnit")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<string>("PrimaryDnsName")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("SerialNumber")
                    .HasMaxLength(20)
                    .HasColumnType("character varying(20)");
                _ = b.Property<string>("State")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<string>("StreetAddress")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.HasIndex("PrimaryDnsName");
                _ = b.ToTable("Holders", t =>
                    {
                        t.Property("Locality")
                            .HasColumnName("SslHolder_Locality");
                        t.Property("OrganizationUnit")
                            .HasColumnName("SslHolder_OrganizationUnit");
                        t.Property("State")
                            .HasColumnName("SslHolder_State");
                    });
                _ = b.HasDiscriminator()
                    .HasValue("SslHolder");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.BrazilOrder", b =>
            {
                _ = b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Order");
                _ = b.Property<Guid?>("NorletraPSBioDataBlobId")
                    .HasColumnType("uuid");
                _ = b.Property<DateTime?>("NorletraPSBioDateUtc")
                    .HasColumnType("timestamp with time zone");
                _ = b.Property<string>("NorletraPSBioIdn")
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)");
                _ = b.Property<string>("NorletraPSBioOperationCode")
                    .HasMaxLength(4)
                    .HasColumnType("character varying(4)");
                _ = b.Property<string>("NorletraPSBioRelatedTransactionOperationCode")
                    .HasMaxLength(4)
                    .HasColumnType("character varying(4)");
                _ = b.Property<string>("NorletraPSBioRelatedTransactionStatusJson")
                    .HasColumnType("text");
                _ = b.Property<string>("NorletraPSBioRelatedTransactionTcn")
                    .HasMaxLength(50)
                    .HasColumnType("character varying(50)");
                _ = b.Property<string>("NorletraPSBioSourceCode")
                    .HasMaxLength(2)
                    .HasColumnType("character varying(2)");
                _ = b.Property<string>("NorletraPSBioStatusJson")
                    .HasColumnType("text");
                _ = b.Property<string>("NorletraPSBioTcn")
                    .HasMaxLength(50)
                    .HasColumnType("character varying(50)");
                _ = b.Property<string>("DataValidResponseTypeCode")
                    .HasMaxLength(8)
                    .HasColumnType("character varying(8)");
                _ = b.Property<bool>("TcnCancellationStarted")
                    .HasColumnType("boolean");
                _ = b.HasIndex("NorletraPSBioRelatedTransactionTcn");
                _ = b.HasIndex("NorletraPSBioTcn");
                _ = b.HasDiscriminator()
                    .HasValue("BrazilOrder");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.CaboVerdeOrder", b =>
            {
                _ = b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Order");
                _ = b.HasDiscriminator()
                    .HasValue("CaboVerdeOrder");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.ParaguayOrder", b =>
            {
                _ = b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Order");
                _ = b.HasDiscriminator()
                    .HasValue("ParaguayOrder");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SslOrder", b =>
            {
                _ = b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Order");
                _ = b.HasDiscriminator()
                    .HasValue("SslOrder");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Authority", b =>
            {
                _ = b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Subscription");
                _ = b.Property<string>("CertificateRenewalLink")
                    .HasMaxLength(300)
                    .HasColumnType("character varying(300)");
                _ = b.Property<string>("CloudEmissionLink")
                    .HasMaxLength(300)
                    .HasColumnType("character varying(300)");
                _ = b.Property<string>("Cnpj")
                    .IsRequired()
                    .HasMaxLength(14)
                    .HasColumnType("character varying(14)");
                _ = b.Property<Guid>("LegalRepresentantId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("OnlineEmissionLink")
                    .HasMaxLength(300)
                    .HasColumnType("character varying(300)");
                _ = b.Property<string>("ProcessNumber")
                    .IsRequired()
                    .HasMaxLength(20)
                    .HasColumnType("character varying(20)");
                _ = b.Property<string>("RepositoryLink")
                    .HasMaxLength(300)
                    .HasColumnType("character varying(300)");
                _ = b.Property<string>("RevocationLink")
                    .HasMaxLength(300)
                    .HasColumnType("character varying(300)");
                _ = b.Property<string>("SiteLink")
                    .HasMaxLength(300)
                    .HasColumnType("character varying(300)");
                _ = b.HasIndex("LegalRepresentantId");
                _ = b.HasDiscriminator()
                    .HasValue("Authority");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.ServicePlace", b =>
            {
                _ = b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Subscription");
                _ = b.Property<bool>("AllowApiVisualization")
                    .HasColumnType("boolean");
                _ = b.Property<string>("AmbientTypeCode")
                    .IsRequired()
                    .HasMaxLength(10)
                    .HasColumnType("character varying(10)");
                _ = b.Property<bool>("ConfirmationAlwaysRequired")
                    .HasColumnType("boolean");
                _ = b.Property<int?>("EndTimeMinutes")
                    .HasColumnType("integer");
                _ = b.Property<bool?>("IsRegulationDeferred")
                    .HasColumnType("boolean");
                _ = b.Property<double?>("Latitude")
                    .HasColumnType("double precision");
                _ = b.Property<double?>("Longitude")
                    .HasColumnType("double precision");
                _ = b.Property<Guid>("RegistrationAuthorityId")
                    .HasColumnType("uuid");
                _ = b.Property<DateTime?>("RegulationDate")
                    .HasColumnType("timestamp without time zone");
                _ = b.Property<string>("RegulationNote")
                    .HasMaxLength(300)
                    .HasColumnType("character varying(300)");
                _ = b.Property<string>("RegulationOfficeNumber")
                    .HasMaxLength(20)
                    .HasColumnType("character varying(20)");
                _ = b.Property<string>("RegulationProcessNumber")
                    .HasMaxLength(20)
                    .HasColumnType("character varying(20)");
                _ = b.Property<string>("RegulationSenderEntityCode")
                    .HasMaxLength(3)
                    .HasColumnType("character varying(3)");
                _ = b.Property<string>("ServiceNote")
                    .HasMaxLength(300)
                    .HasColumnType("character varying(300)");
                _ = b.Property<int?>("StartTimeMinutes")
                    .HasColumnType("integer");
                _ = b.Property<string>("TypeCode")
                    .IsRequired()
                    .HasMaxLength(3)
                    .HasColumnType("character varying(3)");
                _ = b.HasIndex("RegistrationAuthorityId");
                _ = b.HasDiscriminator()
                    .HasValue("ServicePlace");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.CertificationAuthority", b =>
            {
                _ = b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Authority");
                _ = b.Property<bool>("AllowConfirmationSegregation")
                    .HasColumnType("boolean");
                _ = b.Property<Guid?>("AmpliaCaId")
                    .HasColumnType("uuid");
                _ = b.HasIndex("AmpliaCaId")
                    .IsUnique();
                _ = b.HasDiscriminator()
                    .HasValue("CertificationAuthority");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.RegistrationAuthority", b =>
            {
                _ = b.HasBaseType("Melsano.AmpliaRegNg.Site.Entities.Authority");
                _ = b.Property<bool>("AllowConfirmationAgents")
                    .HasColumnType("boolean");
                _ = b.Property<bool>("AllowConfirmationHelp")
                    .HasColumnType("boolean");
                _ = b.Property<Guid?>("AuditOrganizationId")
                    .HasColumnType("uuid");
                _ = b.Property<Guid>("CertificationAuthorityId")
                    .HasColumnType("uuid");
                _ = b.Property<bool>("ConfirmationAlwaysRequired")
                    .HasColumnType("boolean");
                _ = b.Property<bool>("DeviceAuditEnabled")
                    .HasColumnType("boolean");
                _ = b.Property<string>("LogoMimeType")
                    .HasMaxLength(255)
                    .HasColumnType("character varying(255)");
                _ = b.Property<string>("LogoName")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.Property<Guid?>("LogoStorageId")
                    .HasColumnType("uuid");
                _ = b.Property<string>("Note")
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)");
                _ = b.HasIndex("CertificationAuthorityId");
                _ = b.ToTable("Subscriptions", t =>
                    {
                        t.Property("ConfirmationAlwaysRequired")
                            .HasColumnName("RegistrationAuthority_ConfirmationAlwaysRequired");
                    });
                _ = b.HasDiscriminator()
                    .HasValue("RegistrationAuthority");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.AllowedHolderType", b =>
            {
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.CertificateType", "CertificateType")
                    .WithMany("AllowedHolderTypes")
                    .HasForeignKey("CertificateTypeId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.HolderType", "HolderType")
                    .WithMany("AllowingCertificateTypes")
                    .HasForeignKey("HolderTypeId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
                _ = b.Navigation("CertificateType");
                _ = b.Navigation("HolderType");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.ApplicationKey", b =>
            {
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Application", "Application")
                    .WithMany()
                    .HasForeignKey("ApplicationId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
                _ = b.Navigation("Application");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.CertificateType", b =>
            {
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.CertificationAuthority", "CertificationAuthority")
                    .WithMany("CertificateTypes")
                    .HasForeignKey("CertificationAuthorityId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
                _ = b.Navigation("CertificationAuthority");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.CustomerAccount", b =>
            {
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.CertificationAuthority", "CertificationAuthority")
                    .WithMany("CustomerAccounts")
                    .HasForeignKey("CertificationAuthorityId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
                _ = b.Navigation("CertificationAuthority");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Device", b =>
            {
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.RegistrationAgent", "RegistrationAgent")
                    .WithMany()
                    .HasForeignKey("RegistrationAgentId")
                    .OnDelete(DeleteBehavior.Restrict)
                    .IsRequired();
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.RegistrationAuthority", "RegistrationAuthority")
                    .WithMany()
                    .HasForeignKey("RegistrationAuthorityId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.ServicePlace", "ServicePlace")
                    .WithMany()
                    .HasForeignKey("ServicePlaceId");
                _ = b.Navigation("RegistrationAgent");
                _ = b.Navigation("RegistrationAuthority");
                _ = b.Navigation("ServicePlace");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.DocumentValidation", b =>
            {
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.HolderFile", "DocumentBack")
                    .WithMany()
                    .HasForeignKey("DocumentBackId")
                    .OnDelete(DeleteBehavior.Cascade);
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.HolderFile", "DocumentFront")
                    .WithMany()
                    .HasForeignKey("DocumentFrontId")
                    .OnDelete(DeleteBehavior.Cascade);
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Order", "Order")
                    .WithMany("DocumentValidations")
                    .HasForeignKey("OrderId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
                _ = b.Navigation("DocumentBack");
                _ = b.Navigation("DocumentFront");
                _ = b.Navigation("Order");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.EventData", b =>
            {
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Device", "Device")
                    .WithMany()
                    .HasForeignKey("DeviceId");
                _ = b.HasOne("Melsano.Spa.Engine.Entities.Event<Melsano.AmpliaRegNg.Site.Entities.Subscription, Melsano.AmpliaRegNg.Site.Entities.Agent, Melsano.AmpliaRegNg.Site.Entities.SubscriptionAccess, Melsano.AmpliaRegNg.Api.EventTypes, Melsano.AmpliaRegNg.Api.EntityTypes, Melsano.AmpliaRegNg.Api.Roles, Melsano.AmpliaRegNg.Api.RootRoles>", "Event")
                    .WithOne()
                    .HasForeignKey("Melsano.AmpliaRegNg.Site.Entities.EventData", "EventId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
                _ = b.Navigation("Device");
                _ = b.Navigation("Event");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.HolderFile", b =>
            {
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Holder", "Holder")
                    .WithMany("Files")
                    .HasForeignKey("HolderId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
                _ = b.OwnsOne("Melsano.AmpliaRegNg.Site.Entities.Geolocation", "Geolocation", b1 =>
                    {
                        _ = b1.Property<Guid>("HolderFileId")
                            .HasColumnType("uuid");
                        _ = b1.Property<double>("Accuracy")
                            .HasColumnType("double precision");
                        _ = b1.Property<double>("Latitude")
                            .HasColumnType("double precision");
                        _ = b1.Property<double>("Longitude")
                            .HasColumnType("double precision");
                        _ = b1.HasKey("HolderFileId");
                        _ = b1.ToTable("HolderFiles");
                        _ = b1.WithOwner()
                            .HasForeignKey("HolderFileId");
                    });
                _ = b.Navigation("Geolocation");
                _ = b.Navigation("Holder");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.HolderType", b =>
            {
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.CertificationAuthority", "CertificationAuthority")
                    .WithMany("HolderTypes")
                    .HasForeignKey("CertificationAuthorityId")
                    .OnDelete(DeleteBehavior.Restrict)
                    .IsRequired();
                _ = b.Navigation("CertificationAuthority");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Notification", b =>
            {
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Agent", "Agent")
                    .WithMany()
                    .HasForeignKey("AgentId");
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Order", "Order")
                    .WithMany("Notifications")
                    .HasForeignKey("OrderId");
                _ = b.Navigation("Agent");
                _ = b.Navigation("Order");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Order", b =>
            {
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.VideoConference", "ActiveVideoConference")
                    .WithOne()
                    .HasForeignKey("Melsano.AmpliaRegNg.Site.Entities.Order", "ActiveVideoConferenceId");
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.User", "ConfirmationAgent")
                    .WithMany("ConfirmationOrders")
                    .HasForeignKey("ConfirmationAgentId")
                    .OnDelete(DeleteBehavior.Restrict);
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Agent", "Creator")
                    .WithMany()
                    .HasForeignKey("CreatorId");
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.CustomerAccount", "CustomerAccount")
                    .WithMany("Orders")
                    .HasForeignKey("CustomerAccountId");
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Holder", "Holder")
                    .WithOne("Order")
                    .HasForeignKey("Melsano.AmpliaRegNg.Site.Entities.Order", "HolderId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.HolderType", "HolderType")
                    .WithMany("Orders")
                    .HasForeignKey("HolderTypeId");
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.RegistrationAuthority", "RegistrationAuthority")
                    .WithMany("Orders")
                    .HasForeignKey("RegistrationAuthorityId")
                    .OnDelete(DeleteBehavior.Restrict)
                    .IsRequired();
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Order", "ReusedOrder")
                    .WithMany()
                    .HasForeignKey("ReusedOrderId");
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.CertificateType", "Type")
                    .WithMany()
                    .HasForeignKey("TypeId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.User", "ValidationAgent")
                    .WithMany("ValidationOrders")
                    .HasForeignKey("ValidationAgentId")
                    .OnDelete(DeleteBehavior.Restrict);
                _ = b.OwnsOne("Melsano.AmpliaRegNg.Site.AuthenticationLock", "SubjectLock", b1 =>
                    {
                        _ = b1.Property<Guid>("OrderId")
                            .HasColumnType("uuid");
                        _ = b1.Property<int>("FailedAttempts")
                            .HasColumnType("integer");
                        _ = b1.Property<int>("LockCount")
                            .HasColumnType("integer");
                        _ = b1.Property<DateTime>("LockedUntilUtc")
                            .HasColumnType("timestamp with time zone");
                        _ = b1.HasKey("OrderId");
                        _ = b1.ToTable("Orders");
                        _ = b1.WithOwner()
                            .HasForeignKey("OrderId");
                    });
                _ = b.Navigation("ActiveVideoConference");
                _ = b.Navigation("ConfirmationAgent");
                _ = b.Navigation("Creator");
                _ = b.Navigation("CustomerAccount");
                _ = b.Navigation("Holder");
                _ = b.Navigation("HolderType");
                _ = b.Navigation("RegistrationAuthority");
                _ = b.Navigation("ReusedOrder");
                _ = b.Navigation("SubjectLock");
                _ = b.Navigation("Type");
                _ = b.Navigation("ValidationAgent");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.OrderStatusTransition", b =>
            {
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Agent", "Agent")
                    .WithMany()
                    .HasForeignKey("AgentId");
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.User", "ConfirmationAgent")
                    .WithMany()
                    .HasForeignKey("ConfirmationAgentId");
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Agent", "OrderCreator")
                    .WithMany()
                    .HasForeignKey("OrderCreatorId");
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Order", "Order")
                    .WithMany("OrderStatusTransitions")
                    .HasForeignKey("OrderId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.User", "ValidationAgent")
                    .WithMany()
                    .HasForeignKey("ValidationAgentId");
                _ = b.Navigation("Agent");
                _ = b.Navigation("ConfirmationAgent");
                _ = b.Navigation("Order");
                _ = b.Navigation("OrderCreator");
                _ = b.Navigation("ValidationAgent");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.PkiBrazilDailyReport", b =>
            {
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.CertificationAuthority", "CertificationAuthority")
                    .WithMany()
                    .HasForeignKey("CertificationAuthorityId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
                _ = b.Navigation("CertificationAuthority");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.RegistrationAgent", b =>
            {
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.RegistrationAuthority", "RegistrationAuthority")
                    .WithMany()
                    .HasForeignKey("RegistrationAuthorityId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.ServicePlace", "ServicePlace")
                    .WithMany()
                    .HasForeignKey("ServicePlaceId")
                    .OnDelete(DeleteBehavior.Restrict)
                    .IsRequired();
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.User", "User")
                    .WithMany("RegistrationAgent")
                    .HasForeignKey("UserId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
                _ = b.Navigation("RegistrationAuthority");
                _ = b.Navigation("ServicePlace");
                _ = b.Navigation("User");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SafFeatureValue", b =>
            {
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.SafFeatureType", "Type")
                    .WithMany("Values")
                    .HasForeignKey("TypeId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
                _ = b.Navigation("Type");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SafOccurrenceFeature", b =>
            {
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.SafFeatureValue", "Feature")
                    .WithMany()
                    .HasForeignKey("FeatureId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.SafOccurrence", "Occurence")
                    .WithMany("Features")
                    .HasForeignKey("OccurenceId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
                _ = b.Navigation("Feature");
                _ = b.Navigation("Occurence");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Subscription", b =>
            {
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Responsible", "Responsible")
                    .WithMany("Subscriptions")
                    .HasForeignKey("ResponsibleId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
                _ = b.Navigation("Responsible");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SubscriptionAccess", b =>
            {
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Agent", "Agent")
                    .WithMany("AppSubscriptions")
                    .HasForeignKey("AgentId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Subscription", "Subscription")
                    .WithMany()
                    .HasForeignKey("SubscriptionId")
                    .OnDelete(DeleteBehavior.Restrict)
                    .IsRequired();
                _ = b.Navigation("Agent");
                _ = b.Navigation("Subscription");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SubscriptionAccessItem", b =>
            {
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.SubscriptionAccess", "SubscriptionAccess")
                    .WithMany("SubscriptionAccesItems")
                    .HasForeignKey("SubscriptionAccessId");
                _ = b.Navigation("SubscriptionAccess");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.VideoConference", b =>
            {
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Order", "Order")
                    .WithMany("VideoConferences")
                    .HasForeignKey("OrderId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.User", "User")
                    .WithMany()
                    .HasForeignKey("UserId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
                _ = b.Navigation("Order");
                _ = b.Navigation("User");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.WebhookNotification", b =>
            {
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Application", "Application")
                    .WithMany("WebhookNotifications")
                    .HasForeignKey("ApplicationId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
                _ = b.Navigation("Application");
            });
            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Event<Melsano.AmpliaRegNg.Site.Entities.Subscription, Melsano.AmpliaRegNg.Site.Entities.Agent, Melsano.AmpliaRegNg.Site.Entities.SubscriptionAccess, Melsano.AmpliaRegNg.Api.EventTypes, Melsano.AmpliaRegNg.Api.EntityTypes, Melsano.AmpliaRegNg.Api.Roles, Melsano.AmpliaRegNg.Api.RootRoles>", b =>
            {
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Agent", "Agent")
                    .WithMany()
                    .HasForeignKey("AgentId");
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Subscription", "Subscription")
                    .WithMany()
                    .HasForeignKey("SubscriptionId")
                    .OnDelete(DeleteBehavior.Restrict);
                _ = b.Navigation("Agent");
                _ = b.Navigation("Subscription");
            });
            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Invite<Melsano.AmpliaRegNg.Site.Entities.Subscription, Melsano.AmpliaRegNg.Site.Entities.Agent, Melsano.AmpliaRegNg.Site.Entities.SubscriptionAccess, Melsano.AmpliaRegNg.Api.Authorization.AuthorizationData, Melsano.AmpliaRegNg.Api.Authorization.RootAuthorizationData, Melsano.AmpliaRegNg.Api.EntityTypes, Melsano.AmpliaRegNg.Api.Roles, Melsano.AmpliaRegNg.Api.RootRoles>", b =>
            {
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Agent", "Agent")
                    .WithMany()
                    .HasForeignKey("AgentId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Subscription", "Subscription")
                    .WithMany()
                    .HasForeignKey("SubscriptionId")
                    .OnDelete(DeleteBehavior.Restrict);
                _ = b.Navigation("Agent");
                _ = b.Navigation("Subscription");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Application", b =>
            {
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.Subscription", "Subscription")
                    .WithMany()
                    .HasForeignKey("SubscriptionId")
                    .OnDelete(DeleteBehavior.Restrict);
                _ = b.Navigation("Subscription");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.User", b =>
            {
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.UserExtraInformation", "ExtraInformation")
                    .WithOne("User")
                    .HasForeignKey("Melsano.AmpliaRegNg.Site.Entities.User", "ExtraInformationId");
                _ = b.Navigation("ExtraInformation");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Authority", b =>
            {
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.LegalRepresentant", "LegalRepresentant")
                    .WithMany("Authorities")
                    .HasForeignKey("LegalRepresentantId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
                _ = b.Navigation("LegalRepresentant");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.ServicePlace", b =>
            {
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.RegistrationAuthority", "RegistrationAuthority")
                    .WithMany("ServicePlaces")
                    .HasForeignKey("RegistrationAuthorityId")
                    .OnDelete(DeleteBehavior.Restrict)
                    .IsRequired();
                _ = b.Navigation("RegistrationAuthority");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.RegistrationAuthority", b =>
            {
                _ = b.HasOne("Melsano.AmpliaRegNg.Site.Entities.CertificationAuthority", "CertificationAuthority")
                    .WithMany("RegistrationAuthorities")
                    .HasForeignKey("CertificationAuthorityId")
                    .OnDelete(DeleteBehavior.Restrict)
                    .IsRequired();
                _ = b.Navigation("CertificationAuthority");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Agent", b =>
            {
                _ = b.Navigation("AppSubscriptions");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.CertificateType", b =>
            {
                _ = b.Navigation("AllowedHolderTypes");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.CustomerAccount", b =>
            {
                _ = b.Navigation("Orders");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Holder", b =>
            {
                _ = b.Navigation("Files");
                _ = b.Navigation("Order");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.HolderType", b =>
            {
                _ = b.Navigation("AllowingCertificateTypes");
                _ = b.Navigation("Orders");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.LegalRepresentant", b =>
            {
                _ = b.Navigation("Authorities");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Order", b =>
            {
                _ = b.Navigation("DocumentValidations");
                _ = b.Navigation("Notifications");
                _ = b.Navigation("OrderStatusTransitions");
                _ = b.Navigation("VideoConferences");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Responsible", b =>
            {
                _ = b.Navigation("Subscriptions");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SafFeatureType", b =>
            {
                _ = b.Navigation("Values");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SafOccurrence", b =>
            {
                _ = b.Navigation("Features");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.SubscriptionAccess", b =>
            {
                _ = b.Navigation("SubscriptionAccesItems");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.UserExtraInformation", b =>
            {
                _ = b.Navigation("User");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.Application", b =>
            {
                _ = b.Navigation("WebhookNotifications");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.User", b =>
            {
                _ = b.Navigation("ConfirmationOrders");
                _ = b.Navigation("RegistrationAgent");
                _ = b.Navigation("ValidationOrders");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.CertificationAuthority", b =>
            {
                _ = b.Navigation("CertificateTypes");
                _ = b.Navigation("CustomerAccounts");
                _ = b.Navigation("HolderTypes");
                _ = b.Navigation("RegistrationAuthorities");
            });
            modelBuilder.Entity("Melsano.AmpliaRegNg.Site.Entities.RegistrationAuthority", b =>
            {
                _ = b.Navigation("Orders");
                _ = b.Navigation("ServicePlaces");
            });
#pragma warning restore 612, 618
        }
    }
}
