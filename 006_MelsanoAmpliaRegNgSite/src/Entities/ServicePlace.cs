/*
 * A service place subscription that belongs to a registration authority, adding location, IBGE
 * code, service hours, regulation details and enum-backed type fields stored as short codes. It
 * fits into the subscription hierarchy in three ways: its parent and own specifiers point at the
 * registration authority, PathToCA lists the ids up to the certification authority, and GetEvent
 * maps subscription actions to service place events.
 */
#nullable disable

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Entities;

public class ServicePlace : Subscription {
	public Guid RegistrationAuthorityId { get; set; }

	public RegistrationAuthority RegistrationAuthority { get; set; }

	public double? Latitude { get; set; }

	public double? Longitude { get; set; }

	[MaxLength(10)]
	public String IbgeCode { get; set; }

	[NotMapped]
	public ServicePlaceTypes Type { get; set; }

	[Required]
	[MaxLength(3)]
	public String TypeCode {
		get => Type.GetCode();
		set => Type = value.GetValue<ServicePlaceTypes>();
	}

	[NotMapped]
	public ServicePlaceAmbientTypes AmbientType { get; set; }

	[Required]
	[MaxLength(10)]
	public String AmbientTypeCode {
		get => AmbientType.GetCode();
		set => AmbientType = value.GetValue<ServicePlaceAmbientTypes>();
	}

	/// <summary>
	/// Horário inicial de atendimento
	/// </summary>
	public Int32? StartTimeMinutes { get; set; }

	/// <summary>
	/// Horária final de atendimento
	/// </summary>
	public Int32? EndTimeMinutes { get; set; }

	/// <summary>
	/// Observação
	/// </summary>
	[MaxLength(300)]
	public String ServiceNote { get; set; }

	/// <summary>
	/// Permite que o local de atendimento seja mostrado para a API externa
	/// </summary>
	public Boolean AllowApiVisualization { get; set; }

	[MaxLength(20)]
	public String RegulationOfficeNumber { get; set; }

	public DateTime? RegulationDate { get; set; }

	[NotMapped]
	public RegulationSenderEntityTypes? RegulationSenderEntity { get; set; }

	[MaxLength(3)]
	public String RegulationSenderEntityCode {
		get => RegulationSenderEntity?.GetCode();
		set => RegulationSenderEntity = value?.GetValue<RegulationSenderEntityTypes>();
	}

	[MaxLength(20)]
	public String RegulationProcessNumber { get; set; }

	public Boolean? IsRegulationDeferred { get; set; }

	[MaxLength(300)]
	public String RegulationNote { get; set; }
	/// <summary>
	/// Ordered from this place upward: its own Id, its registration authority, then that
	/// authority's certification authority. RegistrationAuthority must be loaded, or the getter
	/// throws a NullReferenceException.
	/// </summary>
	[NotMapped]
	public override List<Guid> PathToCA => new(){
		this.Id, RegistrationAuthorityId, this.RegistrationAuthority.CertificationAuthorityId
	};

	public override SubscriptionTypes SubType => SubscriptionTypes.ServicePlace;

	public override SubscriptionSpecifier ParentSubscriptionSpecifier => new SubscriptionSpecifier(RegistrationAuthorityId);

	public override EntityTypes EntityType => EntityTypes.ServicePlace;

	/// <summary>
	/// Equals the parent specifier, so the place is addressed through its registration authority's
	/// id.
	/// </summary>
	public override SubscriptionSpecifier SubscriptionSpecifier => ParentSubscriptionSpecifier;

	/// <summary>
	/// Maps the five lifecycle actions to their ServicePlace events; any other action value throws
	/// an ArgumentException.
	/// </summary>
	public override EventTypes GetEvent(SubscriptionActionTypes action) {
		switch (action) {
			case SubscriptionActionTypes.Create: return EventTypes.ServicePlaceCreated;
			case SubscriptionActionTypes.Update: return EventTypes.ServicePlaceUpdated;
			case SubscriptionActionTypes.Activation: return EventTypes.ServicePlaceActivated;
			case SubscriptionActionTypes.Deactivation: return EventTypes.ServicePlaceDeactivated;
			case SubscriptionActionTypes.Suspension: return EventTypes.ServicePlaceSuspended;
			default: throw new ArgumentException();
		}
	}

	/// <summary>
	/// Dispensar a verificação de pendências, sempre exigindo a confirmação do solicitante (checkbox de 'Requisitar Confirmação do Solicitante').
	/// </summary>
	public Boolean ConfirmationAlwaysRequired { get; set; }
}
