/*
 * Approval request requiring a non-blank description of at most 500 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
	public class RegistrationAgentApproveCertificateRequest
	{
		[Required]
		[MaxLength(500)]
		public string Description { get; set; }
	}
}
