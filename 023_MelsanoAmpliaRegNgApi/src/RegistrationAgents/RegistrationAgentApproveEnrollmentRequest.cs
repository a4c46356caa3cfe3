/*
 * Enrollment approval request: a non-blank description of at most 500 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
	public class RegistrationAgentApproveEnrollmentRequest
	{
		[Required]
		[MaxLength(500)]
		public string Description { get; set; }
	}
}
