/*
 * Revocation start request that adds nothing to SubjectOperationRequest's order number and issue
 * keys.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class StartRevocationRequest: SubjectOperationRequest
    {
    }
}
