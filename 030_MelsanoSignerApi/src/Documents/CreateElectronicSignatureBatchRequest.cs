/*
 * Electronic-signature batch request that adds nothing to the shared document selection.
 */
namespace Melsano.Signer.Api.Documents
{
    public class CreateElectronicSignatureBatchRequest : BaseCreateSignatureBatchRequest
    {
    }
}
