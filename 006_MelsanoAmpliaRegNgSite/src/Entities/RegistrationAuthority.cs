/*
 * Extends Authority for a registration authority that sits under one certification authority. It
 * takes its own subscription scope from Id and its parent scope from CertificationAuthorityId.
 * GetEvent turns a subscription action into the matching registration-authority event type.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Entities;

public class RegistrationAuthority : Authority
{
	public Guid CertificationAuthorityId { get; set; }
	public CertificationAuthority CertificationAuthority { get; set; }

	public bool AllowConfirmationAgents { get; set; }

	public bool AllowConfirmationHelp { get; set; }

	[NotMapped]
	public override List<Guid> PathToCA => [this.Id, CertificationAuthorityId];

	public List<ServicePlace> ServicePlaces { get; set; }

	[MaxLength(200)]
	public string? Note { get; set; } 

	public List<Order> Orders { get; set; }

	public override SubscriptionTypes SubType => SubscriptionTypes.RegistrationAuthority;

	public override SubscriptionSpecifier ParentSubscriptionSpecifier 
		=> new SubscriptionSpecifier(CertificationAuthorityId);

	public override EntityTypes EntityType => EntityTypes.RegistrationAuthority;

	public override SubscriptionSpecifier SubscriptionSpecifier => new SubscriptionSpecifier(Id);

	public override EventTypes GetEvent(SubscriptionActionTypes action)
	{
		// Each listed action maps to exactly one event; any other action value throws an
		// ArgumentException with no message.
		return action switch {
			SubscriptionActionTypes.Add => EventTypes.RegistrationAuthorityAdd,
			SubscriptionActionTypes.Update => EventTypes.RegistrationAuthorityUpdate,
			SubscriptionActionTypes.Enable => EventTypes.RegistrationAuthorityEnable,
			SubscriptionActionTypes.Disable => EventTypes.RegistrationAuthorityDisable,
			SubscriptionActionTypes.Remove => EventTypes.RegistrationAuthorityRemove,
			// The actions SubscriptionService also applies to an authority, under their events.
			SubscriptionActionTypes.Suspend => EventTypes.RegistrationAuthoritySuspended,
			SubscriptionActionTypes.ApproveAccreditation => EventTypes.RegistrationAuthorityAccreditationApproved,
			SubscriptionActionTypes.CancelAccreditation => EventTypes.RegistrationAuthorityAccreditationCanceled,
			_ => throw new ArgumentException(),
		};
	}

	/// <summary>
	/// A mapped flag with no logic in this class; RegistrationAgent has a property of the same
	/// name.
	/// </summary>
	public bool ConfirmationAlwaysRequired { get; set; }
}
