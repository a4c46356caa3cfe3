/*
 * Agent creation request: base agent fields plus required user contact data.
 */
using Melsano.AmpliaRegNg.Api.Users;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
	public class CreateRegistrationAgentRequest : BaseRegistrationAgentRequest
	{
		[Required]
		public UserContactRequest UserContact { get; set; }
	}
}
