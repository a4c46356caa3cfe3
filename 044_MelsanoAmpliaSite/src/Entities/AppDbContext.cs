/*
 * Entity Framework Core model for the site. It extends the engine's generic context with sets for
 * keys, CAs, certificates, CRLs, orders, templates, OTP tracking and webhook notifications.
 * OnModelCreating builds the base model first and then adds column defaults, unique and filtered
 * indexes, and relationships on top of it. The query that picks CAs due for a new CRL is left
 * abstract, and each provider-specific subclass implements it in its own SQL dialect.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Authorization;
using Melsano.Amplia.Site.Classes;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;

namespace Melsano.Amplia.Site.Entities
{
	public abstract class AppDbContext : EngineDbContext<Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey, AuthorizationData, RootAuthorizationData, EventTypes, EntityTypes, Roles, RootRoles>
	{
		public AppDbContext(DbContextOptions options) : base(options)
		{
		}

		public DbSet<KeyStorePartition> KeyStorePartitions { get; set; }

		// Used OTPs of each client (with time expiration to reset OTPs)
		public DbSet<OtpClient> OtpClients { get; set; }
		public DbSet<UsedOtp> UsedOtps { get; set; }

		// External entities
		public DbSet<SigningKey> Keys { get; set; }
		public DbSet<Order> Orders { get; set; }
		public DbSet<CA> CAs { get; set; }
		public DbSet<Certificate> Certificates { get; set; }
		public DbSet<CertificateChainItem> CertificateChainItens { get; set; }
		public DbSet<Crl> Crls { get; set; }
		public DbSet<Template> Templates { get; set; }
		public DbSet<PKTemplate> PKTemplates { get; set; }
		public DbSet<DataMigration> DataMigrationsHistory { get; set; }
		public DbSet<ManagedCertificate> ManagedCertificates { get; set; }
		public DbSet<WebhookNotification> WebhookNotifications { get; set; }
		public DbSet<CachedIdn> CachedIdns { get; set; }

		protected override void OnModelCreating(ModelBuilder modelBuilder)
		{
			// The engine's configuration must exist before the site-specific settings below are
			// layered onto the same builder.
			base.OnModelCreating(modelBuilder);

			// Rows inserted without a kind code get the code that EnumEncoding produces for
			// SelfSigned, computed once when the model is built.
			modelBuilder.Entity<Certificate>()
				.Property(c => c.KindCode)
				.HasDefaultValue(EnumEncoding.GetCode(CertificateKinds.SelfSigned));

			modelBuilder.Entity<CA>()
				.Property(c => c.KindCode)
				.HasDefaultValue(EnumEncoding.GetCode(CertificateKinds.SelfSigned));

			modelBuilder.Entity<ManagedCertificate>()
				.Property(mc => mc.DateExpiresUtc)
				.HasDefaultValue(Constants.BogusFutureDate.UtcDateTime); // Need to set default so that SQL Server can create normal index on this field

			modelBuilder.Entity<CA>()
				.HasIndex(e => e.Name)
				.IsUnique(true);

			// The filter limits uniqueness to keys with no deletion date, so a deleted key's name
			// can be reused within the same subscription.
			modelBuilder.Entity<SigningKey>()
				.HasIndex(e => new { e.SubscriptionId, e.Name })
				.IsUnique(true)
				.HasFilter($"\"{nameof(SigningKey.DateDeletedUtc)}\" IS NULL");

			modelBuilder.Entity<Order>()
				.HasIndex(e => e.Secret)
				.IsUnique(true);

			// Template names only need to be unique among templates whose IsDeleted column is '0'.
			// This lets a soft-deleted template's name be taken again.
			modelBuilder.Entity<Template>()
				.HasIndex(e => new { e.SubscriptionId, e.Name })
				.IsUnique(true)
				.HasFilter($"\"{nameof(Template.IsDeleted)}\" = '0'");

			// A given OTP value can be recorded only once per client, so inserting the same value
			// again for that client fails at the database.
			modelBuilder.Entity<UsedOtp>()
				.HasIndex(e => new { e.OtpClientId, e.Value })
				.IsUnique(true);

			modelBuilder.Entity<CachedIdn>()
				.HasIndex(e => e.Cpf)
				.IsUnique(true);

			modelBuilder.Entity<Order>()
				.HasIndex(o => o.DateCreatedUtc);

			modelBuilder.Entity<Certificate>()
				.HasIndex(o => o.DateIssuedUtc);

			modelBuilder.Entity<ManagedCertificate>()
				.HasIndex(o => o.DateCreatedUtc);

			modelBuilder.Entity<ManagedCertificate>()
				.HasIndex(o => o.DateExpiresUtc);

			// One-to-one link between a CA and its own certificate, with the foreign key on the CA
			// side. CertificateId is nullable, so a CA can exist before it has a certificate.
			modelBuilder.Entity<CA>()
				.HasOne(ca => ca.Certificate)
				.WithOne(c => c.AssociatedCA)
				.HasForeignKey<CA>(ca => ca.CertificateId);

			// Every certificate must belong to a CA. Restrict blocks deleting a CA that still has
			// issued certificates instead of cascading the delete.
			modelBuilder.Entity<Certificate>()
				.HasOne(c => c.CA)
				.WithMany(r => r.Certificates)
				.IsRequired()
				.OnDelete(DeleteBehavior.Restrict);

			modelBuilder.Entity<Subscription>()
				.HasOne(s => s.Owner)
				.WithOne(u => u.PersonalSubscription)
				.HasForeignKey<Subscription>(s => s.OwnerId);

			// A CA has two separate links to CRLs: this one-to-many history, and the LatestCrl
			// pointer configured next, which has no inverse navigation.
			modelBuilder.Entity<Crl>()
				.HasOne(crl => crl.CA)
				.WithMany(ca => ca.Crls)
				.HasForeignKey(crl => crl.CAId);

			modelBuilder.Entity<CA>()
				.HasOne(ca => ca.LatestCrl)
				.WithMany()
				.HasForeignKey(ca => ca.LatestCrlId);

			// Each CA owns exactly one signing key. Restrict keeps a key from being deleted while
			// a CA still references it.
			modelBuilder.Entity<CA>()
				.HasOne(c => c.Key)
				.WithOne(sk => sk.AssociatedCA)
				.HasForeignKey<CA>(ca => ca.KeyId)
				.OnDelete(DeleteBehavior.Restrict);

			// Orders require their CA to stay in place; a CA with orders cannot be deleted through
			// a cascade.
			modelBuilder.Entity<Order>()
				.HasOne(o => o.CA)
				.WithMany(t => t.Orders)
				.OnDelete(DeleteBehavior.Restrict);

		}

		/// <summary>
		/// Returns active CAs whose CRL should be issued, given the current time and the time of
		/// the next check. Each subclass writes it as raw SQL for its provider.
		/// </summary>
		public abstract IQueryable<CA> SelectCAsDueToIssueCrl(DateTimeOffset now, DateTimeOffset nextCheck);
	}
}
