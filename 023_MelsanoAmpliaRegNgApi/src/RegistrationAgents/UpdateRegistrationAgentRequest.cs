/*
 * Agent update request: base agent fields plus required contact data.
 */
using Melsano.AmpliaRegNg.Api.Contact;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
	public class UpdateRegistrationAgentRequest : BaseRegistrationAgentRequest
	{
		[Required]
		public ContactData Contact { get; set; }
	}
}
