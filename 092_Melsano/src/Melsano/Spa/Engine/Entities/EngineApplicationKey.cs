using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Melsano.DataAnnotations;
using Melsano.Spa.Api;

namespace Melsano.Spa.Engine.Entities;

/// <summary>
///     Represents an application key in engine.
///     This class is used for persistence. Converted to a dto before being returned to a client.
/// </summary>
public class EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
    where TSubscription : EngineSubscription, ISubscription
    where TAgent        : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
    where TApplication  : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()

{
    /// <summary>
    ///     The uid of the key. The key itself.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    ///     The uid of the application that the key belongs to
    /// </summary>
    public Guid ApplicationId { get; set; }

    /// <summary>
    ///     The type of application key
    /// </summary>
    [NotMapped]
    public virtual ApplicationKeyTypes Type
    {
        // Computed on every read and never stored: the key's kind follows only from
        // CertificateThumbprint, so setting or clearing the thumbprint changes the type of an
        // existing key.
        get
        {
            if (String.IsNullOrEmpty(CertificateThumbprint))
            {
                // A null or empty thumbprint makes this a secret key, checked against Hash.
                return ApplicationKeyTypes.Secret;
            }
            else
            {
                // Any non-empty thumbprint makes it a certificate key, whatever Hash holds.
                return ApplicationKeyTypes.JwtBearer;
            }
        }
    }

    /// <summary>
    ///     The application that this key belongs to
    /// </summary>
    public virtual TApplication Application { get; set; }

    /// <summary>
    ///     Describes the key for easy identification on a listing
    /// </summary>
    [Required, MaxLength(100)]
    public virtual String Description { get; set; }

    /// <summary>
    ///     The date when the key was created.
    /// </summary>
    [NotMapped]
    public virtual DateTimeOffset DateCreated { get; set; }

    /// <summary>
    ///     Use DateCreated instead
    /// </summary>
    [Obsolete("Use DateCreated instead")]
    public virtual DateTime DateCreatedUtc { get => DateCreated.UtcDateTime; set => DateCreated = new DateTimeOffset(value, TimeSpan.Zero); }


    /// <summary>
    ///     The date and time the key expires, i.e. it cannot be used after that point.
    /// </summary>
    [NotMapped]
    public virtual DateTimeOffset DateExpires { get; set; }

    /// <summary>
    ///     Use DateExpires instead
    /// </summary>
    [Obsolete("Use DateExpires instead")]
    public virtual DateTime DateExpiresUtc { get => DateExpires.UtcDateTime; set => DateExpires = new DateTimeOffset(value, TimeSpan.Zero); }

    /// <summary>
    ///     The hash made of the key. Used at verification time.
    ///     Is null if the application key type is <see cref="ApplicationKeyTypes.JwtBearer"/>
    /// </summary>
    [MaxLength(200)]
    public virtual String Hash { get; set; }

    /// <summary>
    ///     If the Type of key is <see cref="ApplicationKeyTypes.JwtBearer"/> then this holds the thumbprint of the certificate that must be used with it.    
    /// </summary>
    [MaxLength(40)]
    public virtual String CertificateThumbprint { get; set; }

    /// <summary>
    /// Soft-delete flag. The context's query filter hides keys with this set, so a deleted key
    /// stays in the table but is skipped by ordinary queries, including lookups by Id, unless
    /// filters are ignored.
    /// </summary>
    public bool IsDeleted { get; set; }
}
