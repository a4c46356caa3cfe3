/*
 * Summary view of a registration agent. It holds the user, the confirmation and validation role
 * flags, the registration authority and service place, the creation time and status, the allowed
 * actions, the contact, and the fraud prevention and authority confirmation flags.
 */
using Melsano.AmpliaRegNg.Api.Authorities;
using Melsano.AmpliaRegNg.Api.Contact;
using Melsano.AmpliaRegNg.Api.ServicePlaces;
using Melsano.AmpliaRegNg.Api.Users;
using System;

namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
	public class RegistrationAgentInfo
	{
		public Guid Id { get; set; }
		public UserDisplayModel User { get; set; }
		/// <summary>
		/// The two role flags are independent booleans, so an agent can hold both or neither.
		/// </summary>
		public bool IsConfirmationAgent { get; set; }
		public bool IsValidationAgent { get; set; }
		public AuthoritySummary RegistrationAuthority { get; set; }
		public ServicePlaceSummary ServicePlace { get; set; }
		public DateTimeOffset CreationDate { get; set; }
		public RegistrationAgentStatus Status { get; set; }
		public RegistrationAgentPermissions Permissions { get; set; }
		public ContactModel Contact { get; set; }
		public bool FraudPrevention { get; set; }
		public bool AllowCertificationAuthorityConfirmation { get; set; }
	}
}
