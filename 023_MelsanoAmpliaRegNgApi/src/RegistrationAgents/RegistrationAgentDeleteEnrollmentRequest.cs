/*
 * Enrollment deletion request with a required description capped at 500 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
	public class RegistrationAgentDeleteEnrollmentRequest
	{
		[Required]
		[MaxLength(500)]
		public string Description { get; set; }
	}
}
