using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Entities;

/// <summary>
/// A customer account belongs to exactly one certification authority.
/// </summary>
public class CustomerAccount : IEntity, IHasId
{

    public Guid Id { get; set; }
    public Guid CertificationAuthorityId { get; set; }
    public CertificationAuthority CertificationAuthority { get; set; }

    private string name;
    [Required, MaxLength(100)]
    public string Name
    {
        get { return name; }
        set
        {
            name = value;
            // NormalizedName has a private setter, so it only changes through Name. The two stay
            // in sync, and a null Name clears both.
            NormalizedName = (value == null) ? null : value.DbNormalize();
        }
    }

    /// <summary>
    /// Nome da conta em minúsculas e sem acentuação para ser usado na comparação e e detecção de duplicação.
    /// </summary>
    [Required, MaxLength(100)]
    public string NormalizedName { get; private set; }

    [NotMapped]
    public DateTimeOffset CreationDate { get; set; }

    /// <summary>
    /// Data de criação do documento. Ajusta automaticamente a data para + ou -0:00 hora (UTC)
    /// </summary>
    public DateTime CreationDateUtc
    {
        get
        {
            // The value read back has Kind Utc.
            return CreationDate.UtcDateTime;
        }
        set
        {
            // An incoming DateTime is taken as UTC. Unspecified Kind is treated as UTC. Local Kind
            // throws ArgumentException unless the machine offset is zero.
            CreationDate = new DateTimeOffset(value, TimeSpan.Zero);
        }
    }

    [NotMapped]
    public DateTimeOffset UpdateDate { get; set; }

    /// <summary>
    /// Data de modificação do documento. Ajusta automaticamente a data para + ou -0:00 hora (UTC)
    /// </summary>
    public DateTime UpdateDateUtc
    {
        get
        {
            return UpdateDate.UtcDateTime;
        }
        set
        {
            UpdateDate = new DateTimeOffset(value, TimeSpan.Zero);
        }
    }

    /// <summary>
    /// Registro lógico está desabilitado e inacessível?
    /// </summary>
    public bool IsDisabled { get; set; }

    public List<Order> Orders { get; set; }

    public EntityTypes EntityType => EntityTypes.CustomerAccount;
    /// <summary>
    /// The account is scoped to its certification authority's subscription.
    /// </summary>
    public SubscriptionSpecifier SubscriptionSpecifier => new SubscriptionSpecifier(CertificationAuthorityId);

}
