using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Entities;

/// <summary>
/// A certification authority is the root of its own hierarchy. PathToCA holds only its own Id.
/// </summary>
public class CertificationAuthority : Authority
{
    /// <summary>
    /// Indica se permite usar o mesmo número de celular do titular, em duas ou mais solicitações que estejam com status diferentes de "Concluída" ou "Cancelada".
    /// </summary>
    public bool AllowConfirmationSegregation { get; set; }

    /// <summary>
    /// Taxonomia completa de ACs neste sistema, no caso de uma AC, contém apenas o Id dela mesma.
    /// </summary>
    [NotMapped]
    public override List<Guid> PathToCA => new() { base.Id };

    /// <summary>
    /// These collections hold the entities registered under this authority.
    /// </summary>
    public List<RegistrationAuthority> RegistrationAuthorities { get; set; }
    public List<HolderType> HolderTypes { get; set; }
    public List<CertificateType> CertificateTypes { get; set; }
    public List<CustomerAccount> CustomerAccounts { get; set; }

    /// <summary>
    /// Referência à conta desta AC.
    /// </summary>
    public Guid? AmpliaCaId { get; set; }

    /// <summary>
    /// It subscribes directly under the root. Its own specifier uses its Id, which is the key
    /// children use through CertificationAuthorityId.
    /// </summary>
    public override SubscriptionTypes SubType => SubscriptionTypes.CertificationAuthority;
    public override SubscriptionSpecifier ParentSubscriptionSpecifier => SubscriptionSpecifier.Root;
    public override EntityTypes EntityType => EntityTypes.CertificationAuthority;
    public override SubscriptionSpecifier SubscriptionSpecifier => new SubscriptionSpecifier(this.Id);

    /// <summary>
    /// Obtém o código numérico do evento correspondente à ação informada, para registrar no log.
    /// </summary>
    /// <param name="action">A ação desejada.</param>
    public override EventTypes GetEvent(SubscriptionActionTypes action) => action switch
    {
        SubscriptionActionTypes.Select => EventTypes.CertificationAuthority_Select,
        SubscriptionActionTypes.Create => EventTypes.CertificationAuthority_Create,
        SubscriptionActionTypes.Update => EventTypes.CertificationAuthority_Update,
        SubscriptionActionTypes.Disable => EventTypes.CertificationAuthority_Disable,
        SubscriptionActionTypes.Enable => EventTypes.CertificationAuthority_Enable,
        _ => throw new ArgumentException()
    };
}
