/*
 * Response answering the bio enrollment check with a single flag.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
	public class CheckBioEnrollmentResponse
	{
		public bool IsEnrolled { get; set; }
	}
}
