/*
 * Defines the Entity Framework Core schema for the engine: subscriptions, agents, users,
 * applications and their keys, invites, events, access grants, verified challenges, servers, and
 * data protection keys. The context also implements the ASP.NET Core data protection key store
 * interface, so data protection keys are persisted through the DataProtectionKeys set.
 * OnModelCreating wires the foreign keys between these sets and adds soft-delete query filters. It
 * also creates unique and lookup indexes. Several of the unique indexes carry raw SQL filters that
 * skip soft-deleted application rows.
 */
using System;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Melsano.Spa.Engine.Entities;

/// <summary>
/// Abstract, so a derived context must close every type parameter. The constraints bind
/// TApplicationKey to the same TApplication and TAgent used by the Applications and Agents sets.
/// This lets the lambdas in OnModelCreating refer to those relationships with matching types.
/// </summary>
public abstract class EngineDbContext<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    : DbContext, Microsoft.AspNetCore.DataProtection.EntityFrameworkCore.IDataProtectionKeyContext

    where TSubscription : EngineSubscription, ISubscription
    where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
    where TUser : class, TAgent, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
    where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TAuthorizationData : Melsano.Spa.Api.Authorization.EngineAuthorizationData<TRoles>, new()
    where TRootAuthorizationData : Melsano.Spa.Api.Authorization.EngineRootAuthorizationData<TRootRoles>, new()
{
    /// <summary>
    /// Takes the non-generic DbContextOptions, so a derived context can pass its own typed options
    /// straight through to the base DbContext.
    /// </summary>
    public EngineDbContext(DbContextOptions options)
        : base(options)
    {
    }

    /// <summary>
    ///     DataSet of subscriptions
    /// </summary>
    public DbSet<TSubscription> Subscriptions { get; set; }

    /// <summary>
    ///     DataSet of agents
    /// </summary>   
    public DbSet<TAgent> Agents { get; set; }

    /// <summary>
    ///     DataSet of applications
    /// </summary>
    public DbSet<TApplication> Applications { get; set; }

    /// <summary>
    ///     DataSet of application keys
    /// </summary>
    public DbSet<TApplicationKey> ApplicationKeys { get; set; }

    /// <summary>
    ///     DataSet of users
    /// </summary>
    public DbSet<TUser> Users { get; set; }

    /// <summary>
    ///     DateSet of invites
    /// </summary>
    public DbSet<Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>> Invites { get; set; }

    /// <summary>
    ///     DataSet of events
    /// </summary>
    public DbSet<Event<TSubscription, TAgent, TSubscriptionAccess, TEventTypes, TEntityTypes, TRoles, TRootRoles>> Events { get; set; }

    /// <summary>
    ///     DataSet of accesses
    /// </summary>
    public DbSet<TSubscriptionAccess> SubscriptionAccess { get; set; }

    /// <summary>
    ///     DataSet of host verified challenges
    /// </summary>
    public DbSet<VerifiedChallenge> VerifiedChallenges { get; set; }

    /// <summary>
    ///     DataSet of data protection keys
    /// </summary>
    public DbSet<Microsoft.AspNetCore.DataProtection.EntityFrameworkCore.DataProtectionKey> DataProtectionKeys { get; set; }

    /// <summary>
    ///     DataSet of servers
    /// </summary>
    public DbSet<Server> Servers { get; set; }

    /// <summary>
    ///     Configure model and relationships
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Links each key to one application through ApplicationId. WithMany() is called without a
        // collection, so applications have no navigation back to their keys.
        modelBuilder.Entity<TApplicationKey>()
                    .HasOne<TApplication>(a => a.Application)
                    .WithMany()
                    .HasForeignKey(x => x.ApplicationId);

        // Links each event to the agent that produced it, using AgentId as the foreign key. No
        // collection of events is exposed on the agent.
        modelBuilder.Entity<Event<TSubscription, TAgent, TSubscriptionAccess, TEventTypes, TEntityTypes, TRoles, TRootRoles>>()
                    .HasOne<TAgent>(a => a.Agent)
                    .WithMany()
                    .HasForeignKey(x => x.AgentId);

        // Links each invite to an agent through AgentId. As with events, the agent side has no
        // navigation collection.
        modelBuilder.Entity<Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>>()
                    .HasOne<TAgent>(a => a.Agent)
                    .WithMany()
                    .HasForeignKey(x => x.AgentId);

        // Soft delete for subscriptions. Every query on this set, and every include through a
        // navigation to it, leaves out rows whose IsDeleted is true unless IgnoreQueryFilters is
        // used. Deleted subscriptions stay in the table and still count toward the unique
        // ParentSubscriptionId index.
        modelBuilder.Entity<TSubscription>()
                    .HasQueryFilter(s => !s.IsDeleted);

        // Soft delete for keys. This filter checks only the key's own IsDeleted flag, so keys that
        // belong to a soft-deleted application still appear in queries unless the key itself is
        // flagged.
        modelBuilder.Entity<TApplicationKey>()
                    .HasQueryFilter(ak => !ak.IsDeleted);
        
        // max length for applications
        modelBuilder.Entity<TApplication>()
                    .Property(a => a.GrantAppId)
                    .HasMaxLength(36);

        // fixed length for server
        modelBuilder.Entity<Server>()
                    .Property(s => s.FailedHealthCheck)
                    .IsFixedLength(true);

        // user subject must be unique
        modelBuilder.Entity<TUser>()
                    .HasIndex(e => e.Subject)
                    .IsUnique();

        // subscriptionid - appname must be unique when appname != null (only applicable to applications)
        modelBuilder.Entity<TApplication>()
                    .HasIndex(e => new { e.SubscriptionId, e.NormalizedName })
                    .IsUnique()
                    .HasFilter($"\"{nameof(IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>.SubscriptionId)}\" IS NOT NULL" +
                               $" AND \"{nameof(IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>.NormalizedName)}\" IS NOT NULL" +
                               $" AND \"{nameof(IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>.IsDeleted)}\" = '0'");


        // grant app id must be unique (only applicable to applications)
        modelBuilder.Entity<TApplication>()
                    .HasIndex(e => e.GrantAppId)
                    .IsUnique()
                    .HasFilter($"\"{nameof(IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>.GrantAppId)}\" IS NOT NULL" +
                               $" AND \"{nameof(IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>.IsDeleted)}\" = '0'");


        // invite claim code must be unique
        modelBuilder.Entity<Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>>()
                    .HasIndex(e => e.ClaimCode).IsUnique();

        // event by subject
        modelBuilder.Entity<Event<TSubscription, TAgent, TSubscriptionAccess, TEventTypes, TEntityTypes, TRoles, TRootRoles>>()
                    .HasIndex(e => new { e.EntityTypeCode, e.EntityId });

        // access must be unique by tenant/user/agent
        modelBuilder.Entity<TSubscriptionAccess>()
                    .HasIndex(e => new { e.AgentId, e.SubscriptionId }).IsUnique();

        // subscription parent id must be unique if not null
        modelBuilder.Entity<TSubscription>()
                    .HasIndex(s => s.ParentSubscriptionId).IsUnique();

        // server by last heartbeat
        modelBuilder.Entity<Server>()
                    .HasIndex(s => s.LastHeartbeatUtc);

        // event by subscription
        modelBuilder.Entity<Event<TSubscription, TAgent, TSubscriptionAccess, TEventTypes, TEntityTypes, TRoles, TRootRoles>>()
                    .HasOne(e => e.Subscription)
                    .WithMany()
                    .OnDelete(DeleteBehavior.Restrict);

        // invites by subscription
        modelBuilder.Entity<Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>>()
                    .HasOne(i => i.Subscription)
                    .WithMany()
                    .OnDelete(DeleteBehavior.Restrict);

        // Application to subscription uses an explicit SubscriptionId foreign key, and that column
        // also appears in the filtered unique name index above. Restrict makes a hard delete of a
        // subscription fail while applications still reference it, instead of cascading the delete
        // to them.
        modelBuilder.Entity<TApplication>()
                    .HasOne(a => a.Subscription)
                    .WithMany()
                    .HasForeignKey(a => a.SubscriptionId)
                    .OnDelete(DeleteBehavior.Restrict);

        // No foreign key is named here, so EF Core picks one by convention on the access type.
        // Restrict blocks a hard delete of a subscription while access rows still point to it. The
        // unique AgentId and SubscriptionId index allows at most one access row per agent per
        // subscription.
        modelBuilder.Entity<TSubscriptionAccess>()
                    .HasOne(a => a.Subscription)
                    .WithMany()
                    .OnDelete(DeleteBehavior.Restrict);
    }
}
