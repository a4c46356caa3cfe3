/*
 * Response that adds nothing beyond its failable base, typed by its failure enum.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
	public class AcceptHolderEmailValidationResponse : FailableResponse<AcceptHolderEmailValidationFailures> { }
}
