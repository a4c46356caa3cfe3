#nullable disable

using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.AmpliaRegNg.Site.Entities;

public class SubscriptionAccess : EngineSubscriptionAccess<Subscription, Roles>, IContact {
	/// <summary>
	/// Vinculado ao agente. Caso seja null, o agente veio de um subs superior
	/// </summary>
	public Agent Agent { get; set; }

	public List<SubscriptionAccessItem> SubscriptionAccesItems { get; set; }

	[NotMapped]
	public Boolean IsAgent { get => (Util.IsAgent(this.Roles)); }

	[NotMapped]
	public Boolean IsCoordinator { get => (Util.IsCoordinator(this.Roles)); }

	[MaxLength(200)]
	public String EmailAddress { get; set; }

	[MaxLength(200)]
	public String AlternativeEmailAddress { get; set; }

	[MaxLength(25)]
	public String Phone { get; set; }

	[MaxLength(25)]
	public String AlternativePhone { get; set; }

	/// <summary>
	/// Coordinator and agent roles exclude each other. A coordinator cannot be given agent roles,
	/// and an agent cannot be given coordinator roles. Every other combination is allowed.
	/// </summary>
	public Boolean CanAddNewRoles(IEnumerable<Roles> roles) {
		if( this.IsCoordinator && Util.IsAgent(roles) ) {
			return (false);     // Esse assinante já é outorgado como coordenador, não pode ser como qualquer outro papel
		}

		if( this.IsAgent && Util.IsCoordinator(roles) ) {
			return (false);
		}
		return (true);
	}
}
