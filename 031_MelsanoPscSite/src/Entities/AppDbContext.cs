/*
 * Builds the EF Core model for the site on top of the engine's generic context. It sets table
 * names, relationships with their delete behaviours, indexes, one key and one column default for
 * the site's entities. Each entity gets a DbSet. The two concrete subclasses differ only in the
 * typed options they accept, which lets each database provider be registered as its own context
 * type.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Melsano.Spa.Engine.Entities;
using Melsano.Psc.Api;
using Melsano.Psc.Api.Authorization;

namespace Melsano.Psc.Site.Entities;

/// <summary>
/// The engine base is closed over the site's own subscription, agent, user, application, key,
/// authorization and role types, so the engine's repository code works on these entities.
/// </summary>
public abstract class AppDbContext : EngineDbContext<Subscription, Agent, User, Application,
    SubscriptionAccess, ApplicationKey, AuthorizationData, RootAuthorizationData, EventTypes, EntityTypes,
    Roles, RootRoles>
{
    public AppDbContext(DbContextOptions options) : base(options)
    {
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // The engine's model configuration runs first, and the site's table names, relationships
        // and indexes are then layered on top of it.
        base.OnModelCreating(modelBuilder);

        // PscApplication

        modelBuilder.Entity<PscApplication>().ToTable("PscApplications");

        // One-to-one with Application, with Restrict: deleting an Application that still has a
        // PscApplication row is refused by the database rather than cascading.
        modelBuilder.Entity<PscApplication>()
            .HasOne(a => a.Application)
            .WithOne().OnDelete(DeleteBehavior.Restrict);

        // PscAuthorization

        modelBuilder.Entity<PscAuthorization>().ToTable("PscAuthorizations");

        // The property named ApplicationId is stored in a column called PscApplicationId, so the
        // column name says which application table it refers to.
        modelBuilder.Entity<PscAuthorization>().Property<Guid>("ApplicationId")
            .HasColumnName("PscApplicationId");

        // SetNull means deleting a User keeps its authorizations and only clears their user
        // reference.
        modelBuilder.Entity<PscAuthorization>()
            .HasOne(a => a.User)
            .WithMany().OnDelete(DeleteBehavior.SetNull);

        // PscScope

        modelBuilder.Entity<PscScope>().ToTable("PscScopes");

        // PscToken

        modelBuilder.Entity<PscToken>().ToTable("PscTokens");

        // Same column renaming as for PscAuthorization.
        modelBuilder.Entity<PscToken>().Property<Guid>("ApplicationId")
            .HasColumnName("PscApplicationId");

        // Device

        modelBuilder.Entity<Device>()
            .HasOne(d => d.User)
            .WithMany(u => u.Devices).OnDelete(DeleteBehavior.Cascade);

        // PairedDevice

        modelBuilder.Entity<PairedDevice>()
            .HasOne(p => p.Certificate)
            .WithMany(d => d.PairedDevices).OnDelete(DeleteBehavior.Cascade);
        // Pairings cascade from both sides, so deleting either the certificate or the device
        // removes the pairing row.
        modelBuilder.Entity<PairedDevice>()
            .HasOne(p => p.Device)
            .WithMany(d => d.Pairings).OnDelete(DeleteBehavior.Cascade);

        // PairedUser

        modelBuilder.Entity<PairedUser>()
            .HasOne(p => p.Certificate)
            .WithMany(d => d.PairedUsers).OnDelete(DeleteBehavior.Cascade);
        // As with devices, deleting either the certificate or the user removes the pairing.
        modelBuilder.Entity<PairedUser>()
            .HasOne(p => p.User)
            .WithMany(u => u.Pairings).OnDelete(DeleteBehavior.Cascade);

        // Notifications

        modelBuilder.Entity<Notification>()
            .HasOne(n => n.User)
            .WithMany().OnDelete(DeleteBehavior.Cascade);

        // Certificate

        modelBuilder.Entity<Certificate>()
            .HasMany(c => c.CertificateNotifications)
            .WithOne(n => n.Certificate)
            .OnDelete(DeleteBehavior.Cascade);

        // PendingSignature

        modelBuilder.Entity<PendingSignature>()
            .HasOne(ps => ps.CertificateNotification)
            .WithOne().OnDelete(DeleteBehavior.Cascade);

        // Indexes

        modelBuilder.Entity<Certificate>()
            .HasIndex(c => c.SubjectIdentifier);
        // Unique index: saving a second certificate with the same thumbprint fails in SaveChanges.
        modelBuilder.Entity<Certificate>()
            .HasIndex(c => c.Thumbprint).IsUnique();
        // Uniqueness is on the normalized form kept in sync by Certificate.OrderNumber, so two
        // order numbers that normalize alike collide even if their raw text differs.
        modelBuilder.Entity<Certificate>()
            .HasIndex(c => c.NormalizedOrderNumber).IsUnique();
        modelBuilder.Entity<Certificate>()
            .HasIndex(c => c.ManagedCertificateId).IsUnique();
        // The column also gets a database default of Constants.BogusPastDate, the same sentinel
        // that Certificate uses for a missing check date, so rows inserted without a value read
        // back as never checked.
        modelBuilder.Entity<Certificate>()
            .HasIndex(c => c.DateOfLastKeyDeletionCheckUtc);

        // Composite unique index: a given user can be paired with a given certificate at most
        // once.
        modelBuilder.Entity<PairedUser>()
            .HasIndex(p => new { p.CertificateId, p.UserId }).IsUnique();
        modelBuilder.Entity<PairedDevice>()
            .HasIndex(p => new { p.CertificateId, p.DeviceId }).IsUnique();
        // Each pairing's OTP client id is unique across all device pairings.
        modelBuilder.Entity<PairedDevice>()
            .HasIndex(p => p.OtpClientId).IsUnique();

        // TypeCode is the primary key, so there is at most one Secret row per type code.
        modelBuilder.Entity<Secret>()
            .HasKey(s => s.TypeCode);

        // These non-unique indexes cover the status, expiry, action id and action type columns.
        modelBuilder.Entity<CertificateNotification>()
            .HasIndex(c => c.StatusCode);
        modelBuilder.Entity<CertificateNotification>()
            .HasIndex(c => c.ExpirationDateUtc);
        modelBuilder.Entity<CertificateNotification>()
            .HasIndex(c => c.ActionId);
        modelBuilder.Entity<CertificateNotification>()
            .HasIndex(c => c.ActionTypeCode);

        // Non-unique index on the nullable signature date column.
        modelBuilder.Entity<PendingSignature>()
            .HasIndex(c => c.SignatureDateUtc);

        // Defaults

        modelBuilder.Entity<Certificate>().Property(c => c.DateOfLastKeyDeletionCheckUtc)
            .HasDefaultValue(Classes.Constants.BogusPastDate.UtcDateTime);

    }

    // PSC

    public DbSet<Device> Devices { get; set; }

    public DbSet<PairedUser> PairedUsers { get; set; }
    public DbSet<PairedDevice> PairedDevices { get; set; }
    public DbSet<Certificate> Certificates { get; set; }

    public DbSet<PscApplication> PscApplications { get; set; }
    public DbSet<PscAuthorization> PscAuthorizations { get; set; }
    public DbSet<PscToken> PscTokens { get; set; }

    public DbSet<Notification> Notifications { get; set; }
    public DbSet<Secret> Secrets { get; set; }

    public DbSet<CertificateNotification> CertificateNotifications { get; set; }
    public DbSet<PendingSignature> PendingSignatures { get; set; }
}

/// <summary>
/// Concrete context for SQL Server. Its typed DbContextOptions keeps its configuration apart from
/// the Postgres context's.
/// </summary>
public class SqlServerDbContext : AppDbContext
{
    public SqlServerDbContext(DbContextOptions<SqlServerDbContext> options) : base(options)
    {
    }
}

/// <summary>
/// Concrete context for PostgreSQL with its own typed options. It shares the whole model with the
/// SQL Server context through AppDbContext.
/// </summary>
public class PostgresDbContext : AppDbContext
{
    public PostgresDbContext(DbContextOptions<PostgresDbContext> options) : base(options)
    {
    }
}
