/*
 * Certificate deletion request requiring a non-blank description of up to 500 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
	public class RegistrationAgentDeleteCertificateRequest
	{
		[Required]
		[MaxLength(500)]
		public string Description { get; set; }
	}
}
