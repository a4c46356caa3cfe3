/*
 * Security context input: a user id, a name and extra standard arbitrator flags.
 */
namespace Melsano.TelreTo.Api.SecurityContext
{
	public class SecurityContextData
	{
		public string UserId { get; set; }
		public string Name { get; set; }
		public StandardArbitratorsModel AdditionalStandardArbitrators { get; set; }
	}
}
