/*
 * Extends a security context summary with a description and standard arbitrator flags.
 */
namespace Melsano.TelreTo.Api.SecurityContext
{
	public class SecurityContextModel : SecurityContextSummary
	{
		public string Description { get; set; }
		public StandardArbitratorsModel AdditionalStandardArbitrators { get; set; }
	}
}
