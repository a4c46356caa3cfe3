/*
 * Response telling whether a validation step is completed.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
	public class CheckValidationStepCompletionResponse
	{
		public bool Completed { get; set; }
	}
}
