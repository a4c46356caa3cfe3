using System;
using Melsano.Amplia.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.Amplia.Site.Migrations.SqlServer
{
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20180719165412_V2_4")]
    partial class V2_4
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.1-rtm-30846")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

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

                b.Property<string>("Name")
                    .IsRequired()
                    .HasMaxLength(50);

                b.Property<Guid?>("RepositoryId");

                b.Property<string>("SubjectName")
                    .IsRequired()
                    .HasMaxLength(200);

                b.HasKey("Id");

                b.HasIndex("CertificateId")
                    .IsUnique()
                    .HasFilter("[CertificateId] IS NOT NULL");

                b.HasIndex("KeyId")
                    .IsUnique();

                b.HasIndex("Name")
                    .IsUnique();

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

                b.Property<bool>("IsCA");

                b.Property<bool?>("IsFinalCA");

                b.Property<Guid?>("KeyId");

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

                b.Property<string>("Secret")
                    .HasMaxLength(32);

                b.Property<Guid>("SubscriptionId");

                b.HasKey("Id");

                b.HasIndex("CertificateId");

                b.HasIndex("Secret")
                    .IsUnique()
                    .HasFilter("[Secret] IS NOT NULL");

                b.HasIndex("SubscriptionId");

                b.ToTable("Orders");
            });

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

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.CA", b =>
            {
                b.HasOne("Melsano.Amplia.Site.Entities.Certificate", "Certificate")
                    .WithOne("AssociatedCA")
                    .HasForeignKey("Melsano.Amplia.Site.Entities.CA", "CertificateId");

                b.HasOne("Melsano.Amplia.Site.Entities.SigningKey", "Key")
                    .WithOne("AssociatedCA")
                    .HasForeignKey("Melsano.Amplia.Site.Entities.CA", "KeyId")
                    .OnDelete(DeleteBehavior.Restrict);
            });

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Certificate", b =>
            {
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
                    .WithMany("Keys")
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

            modelBuilder.Entity("Melsano.Amplia.Site.Entities.Application", b =>
            {
                b.HasOne("Melsano.Amplia.Site.Entities.Subscription", "Subscription")
                    .WithMany("Applications")
                    .HasForeignKey("SubscriptionId")
                    .OnDelete(DeleteBehavior.Restrict);
            });
#pragma warning restore 612, 618
        }
    }
}
