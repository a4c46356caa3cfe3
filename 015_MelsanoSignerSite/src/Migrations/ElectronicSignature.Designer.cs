using System;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.Signer.Site.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20190827184303_ElectronicSignature")]
    partial class ElectronicSignature
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.3-servicing-35854")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Agent", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Discriminator")
                        .IsRequired();

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<int>("RootRoleFlags");

                    b.HasKey("Id");

                    b.ToTable("Agents");

                    b.HasDiscriminator<string>("Discriminator").HasValue("Agent");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.ApplicationKey", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("ApplicationId");

                    b.Property<string>("CertificateThumbprint")
                        .HasMaxLength(40);

                    b.Property<DateTime>("DateCreatedUtc");

                    b.Property<DateTime>("DateExpiresUtc");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(100);

                    b.Property<string>("Hash")
                        .HasMaxLength(200);

                    b.HasKey("Id");

                    b.HasIndex("ApplicationId");

                    b.ToTable("ApplicationKeys");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Certificate", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CertificateAuthority")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<string>("HolderIdentifier")
                        .IsRequired()
                        .HasMaxLength(20);

                    b.Property<string>("HolderName")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<DateTime?>("LastUsedDateUtc");

                    b.Property<string>("SerialNumber")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<Guid?>("SignatureImageId");

                    b.Property<string>("Thumbprint")
                        .IsRequired()
                        .HasMaxLength(44);

                    b.Property<int>("TotalUses");

                    b.Property<DateTime>("ValidityEndDateUtc");

                    b.Property<DateTime>("ValidityStartDateUtc");

                    b.HasKey("Id");

                    b.HasIndex("SignatureImageId");

                    b.ToTable("Certificates");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Document", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("ChecksumMd5")
                        .IsRequired()
                        .HasMaxLength(32);

                    b.Property<Guid>("CreatedById");

                    b.Property<DateTime>("CreationDateUtc");

                    b.Property<long>("FileSize");

                    b.Property<string>("FileStorageId")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<string>("Filename")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<Guid?>("FolderId");

                    b.Property<bool>("HasExternalFlow");

                    b.Property<bool>("IsConcluded");

                    b.Property<bool>("IsDeleted");

                    b.Property<bool>("IsFlowConcluded");

                    b.Property<string>("Key")
                        .IsRequired()
                        .HasMaxLength(20);

                    b.Property<string>("MimeType")
                        .IsRequired()
                        .HasMaxLength(255);

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<Guid>("SignedDocumentId");

                    b.Property<Guid>("SubscriptionId");

                    b.Property<string>("TypeCode")
                        .HasMaxLength(3);

                    b.Property<DateTime>("UpdateDateUtc");

                    b.HasKey("Id");

                    b.HasIndex("CreatedById");

                    b.HasIndex("FolderId");

                    b.HasIndex("Key");

                    b.HasIndex("SignedDocumentId")
                        .IsUnique();

                    b.HasIndex("SubscriptionId");

                    b.ToTable("Documents");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.DocumentFile", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("ChecksumMd5")
                        .IsRequired()
                        .HasMaxLength(32);

                    b.Property<Guid>("CreatedById");

                    b.Property<DateTime>("CreationDateUtc");

                    b.Property<Guid>("DocumentId");

                    b.Property<long>("FileSize");

                    b.Property<string>("FileStorageId")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<string>("Filename")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<bool>("IsSigned");

                    b.Property<string>("Key")
                        .IsRequired()
                        .HasMaxLength(20);

                    b.Property<string>("MimeType")
                        .IsRequired()
                        .HasMaxLength(255);

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<string>("TypeCode")
                        .IsRequired()
                        .HasMaxLength(3);

                    b.HasKey("Id");

                    b.HasIndex("CreatedById");

                    b.HasIndex("DocumentId");

                    b.HasIndex("Key");

                    b.ToTable("DocumentFiles");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.DocumentUser", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid?>("ApproverId");

                    b.Property<Guid>("DocumentId");

                    b.Property<bool>("IsPending");

                    b.Property<Guid?>("SignRuleId");

                    b.Property<Guid?>("SignerId");

                    b.Property<bool>("UserHasFlowAction");

                    b.Property<bool>("UserHasFolderAccess");

                    b.Property<bool>("UserHasSubscriptionAccess");

                    b.Property<Guid>("UserId");

                    b.HasKey("Id");

                    b.HasIndex("ApproverId");

                    b.HasIndex("SignRuleId");

                    b.HasIndex("SignerId");

                    b.HasIndex("UserId");

                    b.HasIndex("DocumentId", "UserId")
                        .IsUnique();

                    b.ToTable("DocumentUsers");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.ElectronicSignatureAuthenticationCode", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Code");

                    b.Property<DateTime>("ExpirationDateUtc");

                    b.Property<Guid>("FlowActionId");

                    b.Property<int>("NumberOfAttempts");

                    b.Property<int>("NumberOfSmsSent");

                    b.Property<Guid>("UserId");

                    b.HasKey("Id");

                    b.HasIndex("FlowActionId");

                    b.HasIndex("UserId", "FlowActionId");

                    b.ToTable("ElectronicSignatureAuthenticationCodes");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.FlowAction", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("CreationDateUtc");

                    b.Property<string>("Discriminator")
                        .IsRequired();

                    b.Property<Guid>("DocumentId");

                    b.Property<DateTime?>("PendingDateUtc");

                    b.Property<string>("StatusCode")
                        .IsRequired()
                        .HasMaxLength(3);

                    b.Property<int>("Step");

                    b.Property<DateTime>("UpdateDateUtc");

                    b.HasKey("Id");

                    b.HasIndex("DocumentId");

                    b.ToTable("FlowActions");

                    b.HasDiscriminator<string>("Discriminator").HasValue("FlowAction");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Folder", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("CreationDateUtc");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<Guid?>("ParentFolderId");

                    b.Property<Guid>("SubscriptionId");

                    b.Property<DateTime>("UpdateDateUtc");

                    b.HasKey("Id");

                    b.HasIndex("ParentFolderId");

                    b.HasIndex("SubscriptionId");

                    b.ToTable("Folders");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.FolderAccess", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("CreationDateUtc");

                    b.Property<Guid>("FolderId");

                    b.Property<int>("FolderRoleFlags");

                    b.Property<int>("SubscriptionRoleFlags");

                    b.Property<DateTime>("UpdateDateUtc");

                    b.Property<Guid>("UserId");

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    b.HasIndex("FolderId", "UserId")
                        .IsUnique();

                    b.ToTable("FolderAccesses");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Notification", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Content")
                        .IsRequired();

                    b.Property<DateTime>("CreationDateUtc");

                    b.Property<Guid?>("DocumentId");

                    b.Property<bool>("IsContentHtml");

                    b.Property<string>("Recipient")
                        .IsRequired();

                    b.Property<int>("RecipientType");

                    b.Property<DateTime?>("SendDateUtc");

                    b.Property<string>("Subject");

                    b.Property<int>("Type");

                    b.Property<Guid?>("UserId");

                    b.HasKey("Id");

                    b.HasIndex("DocumentId");

                    b.HasIndex("UserId");

                    b.ToTable("Notifications");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Observer", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("DocumentId");

                    b.Property<Guid>("UserId");

                    b.HasKey("Id");

                    b.HasIndex("DocumentId");

                    b.HasIndex("UserId");

                    b.ToTable("Observers");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Setting", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid?>("AgentId");

                    b.Property<string>("Key")
                        .IsRequired()
                        .HasMaxLength(100);

                    b.Property<int>("Type");

                    b.Property<string>("Value")
                        .IsRequired()
                        .HasMaxLength(600);

                    b.HasKey("Id");

                    b.HasIndex("AgentId");

                    b.ToTable("Settings");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignRuleUser", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("IsElectronic");

                    b.Property<Guid>("SignRuleId");

                    b.Property<DateTime?>("SignatureDateUtc");

                    b.Property<string>("SignatureFieldName")
                        .HasMaxLength(100);

                    b.Property<string>("SigningCertificateThumbprint")
                        .HasMaxLength(44);

                    b.Property<Guid>("UserId");

                    b.HasKey("Id");

                    b.HasIndex("SignRuleId");

                    b.HasIndex("UserId");

                    b.ToTable("SignRuleUsers");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignatureImage", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("ImageStorageId")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<string>("MimeType")
                        .IsRequired()
                        .HasMaxLength(255);

                    b.Property<string>("Name")
                        .HasMaxLength(200);

                    b.Property<Guid>("UserId");

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    b.ToTable("SignatureImages");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignedDocument", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CMSStorageId")
                        .HasMaxLength(200);

                    b.Property<DateTime>("DateUtc");

                    b.Property<byte[]>("Timestamp")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    b.HasKey("Id");

                    b.ToTable("SignedDocuments");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignedTermsOfUse", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("CreationDateUtc");

                    b.Property<string>("StorageId")
                        .IsRequired();

                    b.Property<int>("TermsOfUseVersionId");

                    b.Property<Guid>("UserId");

                    b.HasKey("Id");

                    b.HasIndex("TermsOfUseVersionId");

                    b.HasIndex("UserId");

                    b.ToTable("SignedTermsOfUse");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Subscription", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Alias")
                        .HasMaxLength(300);

                    b.Property<DateTime>("CreationDateUtc");

                    b.Property<string>("Identifier")
                        .HasMaxLength(50);

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("Name")
                        .HasMaxLength(300);

                    b.Property<Guid?>("OwnerId");

                    b.Property<Guid?>("ParentSubscriptionId");

                    b.Property<DateTime>("UpdateDateUtc");

                    b.HasKey("Id");

                    b.HasIndex("OwnerId")
                        .IsUnique()
                        .HasFilter("[OwnerId] IS NOT NULL");

                    b.HasIndex("ParentSubscriptionId")
                        .IsUnique()
                        .HasFilter("[ParentSubscriptionId] IS NOT NULL");

                    b.ToTable("Subscriptions");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.SubscriptionAccess", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<Guid>("AgentId");

                    b.Property<int>("RoleFlags");

                    b.Property<Guid>("SubscriptionId");

                    b.HasKey("Id");

                    b.HasIndex("SubscriptionId");

                    b.HasIndex("AgentId", "SubscriptionId")
                        .IsUnique();

                    b.ToTable("SubscriptionAccess");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.TermsOfUseVersion", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<DateTime>("CreationDateUtc");

                    b.Property<string>("StorageId");

                    b.HasKey("Id");

                    b.ToTable("TermsOfUseVersions");
                });

            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Event<Melsano.Signer.Site.Entities.Subscription, Melsano.Signer.Site.Entities.Agent, Melsano.Signer.Site.Entities.SubscriptionAccess, Melsano.Signer.Api.EventTypes, Melsano.Signer.Api.EntityTypes, Melsano.Signer.Api.Roles, Melsano.Signer.Api.RootRoles>", b =>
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

                    b.HasIndex("EntityTypeCode", "EntityId");

                    b.ToTable("Events");
                });

            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Invite<Melsano.Signer.Site.Entities.Subscription, Melsano.Signer.Site.Entities.Agent, Melsano.Signer.Site.Entities.SubscriptionAccess, Melsano.Signer.Api.Authorization.AuthorizationData, Melsano.Signer.Api.Authorization.RootAuthorizationData, Melsano.Signer.Api.EntityTypes, Melsano.Signer.Api.Roles, Melsano.Signer.Api.RootRoles>", b =>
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

            modelBuilder.Entity("Melsano.Spa.Engine.Entities.VerifiedChallenge", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<DateTime>("DateVerifiedUtc");

                    b.Property<string>("NonceDigest")
                        .IsRequired()
                        .HasMaxLength(32);

                    b.HasKey("Id");

                    b.ToTable("VerifiedChallenges");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Application", b =>
                {
                    b.HasBaseType("Melsano.Signer.Site.Entities.Agent");

                    b.Property<string>("GrantAppId");

                    b.Property<bool>("IsDeleted");

                    b.Property<Guid?>("SubscriptionId");

                    b.HasIndex("SubscriptionId", "Name")
                        .IsUnique()
                        .HasFilter("[SubscriptionId] IS NOT NULL AND [Name] IS NOT NULL AND [IsDeleted] = 0");

                    b.HasDiscriminator().HasValue("Application");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.User", b =>
                {
                    b.HasBaseType("Melsano.Signer.Site.Entities.Agent");

                    b.Property<string>("EmailAddress")
                        .HasMaxLength(200);

                    b.Property<string>("Identifier")
                        .IsRequired()
                        .HasMaxLength(11);

                    b.Property<int?>("MostRecentAcceptedTermsOfUseVersionId");

                    b.Property<string>("Subject")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.HasIndex("EmailAddress");

                    b.HasIndex("Identifier")
                        .IsUnique()
                        .HasFilter("[Identifier] IS NOT NULL");

                    b.HasIndex("MostRecentAcceptedTermsOfUseVersionId");

                    b.HasIndex("Name");

                    b.HasIndex("Subject")
                        .IsUnique()
                        .HasFilter("[Subject] IS NOT NULL");

                    b.HasDiscriminator().HasValue("User");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Approver", b =>
                {
                    b.HasBaseType("Melsano.Signer.Site.Entities.FlowAction");

                    b.Property<Guid>("UserId");

                    b.HasIndex("UserId");

                    b.ToTable("FlowActions");

                    b.HasDiscriminator().HasValue("Approver");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignRule", b =>
                {
                    b.HasBaseType("Melsano.Signer.Site.Entities.FlowAction");

                    b.Property<bool>("AllowElectronicSignature");

                    b.Property<int>("NumberRequiredSignatures");

                    b.Property<bool>("ShouldNotarize");

                    b.ToTable("FlowActions");

                    b.HasDiscriminator().HasValue("SignRule");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Signer", b =>
                {
                    b.HasBaseType("Melsano.Signer.Site.Entities.FlowAction");

                    b.Property<bool>("AllowElectronicSignature")
                        .HasColumnName("Signer_AllowElectronicSignature");

                    b.Property<bool>("IsElectronic");

                    b.Property<bool>("ShouldNotarize")
                        .HasColumnName("Signer_ShouldNotarize");

                    b.Property<string>("SignatureFieldName")
                        .HasMaxLength(100);

                    b.Property<string>("SigningCertificateThumbprint")
                        .HasMaxLength(44);

                    b.Property<Guid>("UserId")
                        .HasColumnName("Signer_UserId");

                    b.HasIndex("UserId");

                    b.ToTable("FlowActions");

                    b.HasDiscriminator().HasValue("Signer");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.ApplicationKey", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Application", "Application")
                        .WithMany()
                        .HasForeignKey("ApplicationId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Certificate", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.SignatureImage", "SignatureImage")
                        .WithMany()
                        .HasForeignKey("SignatureImageId");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Document", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.User", "CreatedBy")
                        .WithMany("CreatedDocuments")
                        .HasForeignKey("CreatedById")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Melsano.Signer.Site.Entities.Folder", "Folder")
                        .WithMany("Documents")
                        .HasForeignKey("FolderId");

                    b.HasOne("Melsano.Signer.Site.Entities.SignedDocument", "SignedDocument")
                        .WithOne("Document")
                        .HasForeignKey("Melsano.Signer.Site.Entities.Document", "SignedDocumentId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription")
                        .WithMany("Documents")
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.DocumentFile", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Agent", "CreatedBy")
                        .WithMany()
                        .HasForeignKey("CreatedById")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.Document", "Document")
                        .WithMany("Files")
                        .HasForeignKey("DocumentId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.DocumentUser", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Approver", "Approver")
                        .WithMany()
                        .HasForeignKey("ApproverId");

                    b.HasOne("Melsano.Signer.Site.Entities.Document", "Document")
                        .WithMany("DocumentUsers")
                        .HasForeignKey("DocumentId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.SignRule", "SignRule")
                        .WithMany()
                        .HasForeignKey("SignRuleId");

                    b.HasOne("Melsano.Signer.Site.Entities.Signer", "Signer")
                        .WithMany()
                        .HasForeignKey("SignerId");

                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany("DocumentUsers")
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.ElectronicSignatureAuthenticationCode", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.FlowAction", "FlowAction")
                        .WithMany()
                        .HasForeignKey("FlowActionId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.FlowAction", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Document", "Document")
                        .WithMany("FlowActions")
                        .HasForeignKey("DocumentId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Folder", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Folder", "ParentFolder")
                        .WithMany()
                        .HasForeignKey("ParentFolderId");

                    b.HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.FolderAccess", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Folder", "Folder")
                        .WithMany("FolderAccesses")
                        .HasForeignKey("FolderId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany("FolderAccesses")
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Notification", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Document", "Document")
                        .WithMany("Notifications")
                        .HasForeignKey("DocumentId");

                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany("Notifications")
                        .HasForeignKey("UserId");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Observer", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Document", "Document")
                        .WithMany("Observers")
                        .HasForeignKey("DocumentId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany("Observers")
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Setting", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Agent", "Agent")
                        .WithMany()
                        .HasForeignKey("AgentId");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignRuleUser", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.SignRule", "SignRule")
                        .WithMany("SignRuleUsers")
                        .HasForeignKey("SignRuleId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany("SignRuleUsers")
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignatureImage", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.SignedTermsOfUse", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.TermsOfUseVersion", "TermsOfUseVersion")
                        .WithMany()
                        .HasForeignKey("TermsOfUseVersionId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Subscription", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.User", "Owner")
                        .WithOne()
                        .HasForeignKey("Melsano.Signer.Site.Entities.Subscription", "OwnerId");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.SubscriptionAccess", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Agent")
                        .WithMany("AppSubscriptions")
                        .HasForeignKey("AgentId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Event<Melsano.Signer.Site.Entities.Subscription, Melsano.Signer.Site.Entities.Agent, Melsano.Signer.Site.Entities.SubscriptionAccess, Melsano.Signer.Api.EventTypes, Melsano.Signer.Api.EntityTypes, Melsano.Signer.Api.Roles, Melsano.Signer.Api.RootRoles>", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Agent", "Agent")
                        .WithMany()
                        .HasForeignKey("AgentId");

                    b.HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Melsano.Spa.Engine.Entities.Invite<Melsano.Signer.Site.Entities.Subscription, Melsano.Signer.Site.Entities.Agent, Melsano.Signer.Site.Entities.SubscriptionAccess, Melsano.Signer.Api.Authorization.AuthorizationData, Melsano.Signer.Api.Authorization.RootAuthorizationData, Melsano.Signer.Api.EntityTypes, Melsano.Signer.Api.Roles, Melsano.Signer.Api.RootRoles>", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Agent", "Agent")
                        .WithMany()
                        .HasForeignKey("AgentId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Application", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.Subscription", "Subscription")
                        .WithMany()
                        .HasForeignKey("SubscriptionId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.User", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.TermsOfUseVersion", "MostRecentAcceptedTermsOfUseVersion")
                        .WithMany()
                        .HasForeignKey("MostRecentAcceptedTermsOfUseVersionId");
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Approver", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany("Approvers")
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Melsano.Signer.Site.Entities.Signer", b =>
                {
                    b.HasOne("Melsano.Signer.Site.Entities.User", "User")
                        .WithMany("Signers")
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Restrict);
                });
#pragma warning restore 612, 618
        }
    }
}
